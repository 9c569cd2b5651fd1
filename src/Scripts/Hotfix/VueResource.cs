using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using VeryFS.Framework.Web.Browser;

namespace Scripts.Hotfix
{
    /// <summary>Holds the data-bound web window (a page whose variables the app feeds).</summary>
    public static class VueResource
    {
        /// <summary>The web window whose page variables the app sets.</summary>
        public static readonly VueWindowData VueWindow = new VueWindowData();
    }

    /// <summary>
    /// Page variables bound to getters (and optional setters) on the app side; <see cref="Update"/>
    /// reads every getter and hands the values to the page as the object window.vueData.
    /// </summary>
    public class VueWindowData
    {
        private readonly Dictionary<string, Func<string>> _getters = new Dictionary<string, Func<string>>();
        private readonly Dictionary<string, Action<string>> _setters = new Dictionary<string, Action<string>>();
        private readonly Dictionary<string, string> _lastValues = new Dictionary<string, string>();

        /// <summary>
        /// Runs <paramref name="bind"/>, which binds the variables (with <see cref="SetDataVar"/>);
        /// <paramref name="order"/> is the binding's order among others (unused: bindings run at once).
        /// </summary>
        public void SetData(Action bind, int order)
        {
            if (bind != null)
            {
                bind();
            }
        }

        /// <summary>
        /// Binds the page variable <paramref name="name"/> to a getter and, if given, a setter
        /// (kept for writes from the page).
        /// </summary>
        public void SetDataVar(string name, Func<string> getter, Action<string> setter)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            _getters[name] = getter;
            _setters[name] = setter;
        }

        /// <summary>
        /// Reads every bound getter and hands the values to the page; without
        /// <paramref name="force"/>, nothing is sent when no value changed.
        /// </summary>
        public void Update(bool force)
        {
            bool changed = false;
            foreach (var pair in _getters)
            {
                string value = pair.Value != null ? pair.Value() : null;
                string old;
                if (!_lastValues.TryGetValue(pair.Key, out old) || old != value)
                {
                    changed = true;
                }

                _lastValues[pair.Key] = value;
            }

            if (!changed && !force)
            {
                return;
            }

            string json = JsonConvert.SerializeObject(_lastValues);
            WebBrowserModule.SharedWebBrowser.EvalJS("window.vueData = " + json + ";");
        }
    }
}

using System.Collections.Generic;
using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Shows and hides popup tutorial tips: a tip is the child of a view named by its key.
    /// </summary>
    public class PopupTutorialUtil
    {
        /// <summary>The one instance.</summary>
        public static readonly PopupTutorialUtil instance = new PopupTutorialUtil();

        private readonly Dictionary<string, bool> _shown = new Dictionary<string, bool>();

        /// <summary>
        /// Toggles the tip <paramref name="key"/> in <paramref name="view"/>: shows it when hidden,
        /// hides it when shown. A view without such a child only records the state.
        /// </summary>
        public void ToggleTutorial(GComponent view, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            bool shown;
            _shown.TryGetValue(key, out shown);
            shown = !shown;
            _shown[key] = shown;
            GObject tip = view != null ? view.GetChild(key) : null;
            if (tip != null)
            {
                tip.visible = shown;
            }
        }
    }
}

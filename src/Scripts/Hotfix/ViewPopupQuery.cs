using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The controllers of the popups open now, by popup view name.</summary>
    public static class ViewPopupQuery
    {
        private static readonly Dictionary<string, object> _controllers = new Dictionary<string, object>();

        /// <summary>The popup's controller; a blank one when the popup is not open.</summary>
        public static T QuerySingle<T>(string viewName) where T : class, new()
        {
            return _controllers.TryGetValue(viewName, out object controller) && controller is T found ? found : new T();
        }
    }
}

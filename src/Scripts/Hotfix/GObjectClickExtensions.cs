using System;
using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Short forms for hanging one click handler on a FairyGUI object (buttons, items, whole components).
    /// Each call replaces the handler set before, so a view that is refreshed does not stack handlers.
    /// </summary>
    public static class GObjectClickExtensions
    {
        /// <summary>Sets the click handler and, when given, the cursor shown over the object (e.g. "clickhand").</summary>
        public static void RegisterClick(this GObject obj, Action callback, string cursor = null)
        {
            obj.SetClick(callback, cursor);
        }

        /// <summary>Sets the click handler and, when given, the cursor shown over the object.</summary>
        public static void SetClick(this GObject obj, Action callback, string cursor = null)
        {
            if (cursor != null)
            {
                obj.cursor = cursor;
            }
            if (callback == null)
            {
                obj.onClick.Clear();
                return;
            }
            obj.onClick.Set(callback.Invoke);
        }

        /// <summary>Sets the click handler (the older name).</summary>
        public static void SetClickCallback(this GObject obj, Action callback)
        {
            obj.SetClick(callback);
        }
    }
}

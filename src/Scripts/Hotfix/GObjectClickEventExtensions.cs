using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The form of <see cref="GObjectClickExtensions.RegisterClick"/> for a handler that takes the
    /// click event. Like it, the call replaces the handler set before.
    /// </summary>
    public static class GObjectClickEventExtensions
    {
        /// <summary>Sets the click handler and, when given, the cursor shown over the object (e.g. "clickhand").</summary>
        public static void RegisterClick(this GObject obj, EventCallback1 callback, string cursor = null)
        {
            if (cursor != null)
            {
                obj.cursor = cursor;
            }
            obj.onClick.Set(callback);
        }
    }
}

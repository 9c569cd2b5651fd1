using FairyGUI;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// Click helpers for display objects: a click handler plus, when given, the name of the mouse
    /// cursor shown over the object (a cursor registered on the stage, e.g. "clickhand").
    /// </summary>
    public static class GObjectClickExtensions
    {
        /// <summary>Adds a click handler to the object.</summary>
        public static void RegisterClick(this GObject obj, EventCallback0 callback, string cursor = null)
        {
            SetCursor(obj, cursor);
            obj.onClick.Add(callback);
        }

        /// <summary>Adds a click handler that gets the event to the object.</summary>
        public static void RegisterClick(this GObject obj, EventCallback1 callback, string cursor = null)
        {
            SetCursor(obj, cursor);
            obj.onClick.Add(callback);
        }

        /// <summary>Makes this handler the object's only click handler.</summary>
        public static void SetClick(this GObject obj, EventCallback0 callback, string cursor = null)
        {
            SetCursor(obj, cursor);
            obj.onClick.Set(callback);
        }

        /// <summary>Makes this handler, which gets the event, the object's only click handler.</summary>
        public static void SetClick(this GObject obj, EventCallback1 callback, string cursor = null)
        {
            SetCursor(obj, cursor);
            obj.onClick.Set(callback);
        }

        /// <summary>Makes this callback the button's only click handler.</summary>
        public static void SetClickCallback(this GButton button, EventCallback0 callback)
        {
            button.onClick.Set(callback);
        }

        private static void SetCursor(GObject obj, string cursor)
        {
            if (!string.IsNullOrEmpty(cursor))
            {
                obj.cursor = cursor;
            }
        }
    }
}

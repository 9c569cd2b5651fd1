// Stand-in for the app's FairyGUI extension ComponentProxy (the UI library is not here): a
// placeholder component of a layout that holds another object in its place (a loader, a web view,
// a capture surface, ...), made by code at run time.
namespace FairyGUI
{
    /// <summary>
    /// A layout placeholder that wraps an object made at run time. <see cref="GetWrappedComponent"/>
    /// gives the wrapped display object; <see cref="Component"/> the wrapped non-display part
    /// (e.g. a <see cref="WebView"/>).
    /// </summary>
    public class ComponentProxy : GComponent
    {
        /// <summary>A wrapped web view; <see cref="BaseComponent"/> is the browser behind it.</summary>
        public class WebView
        {
            public object BaseComponent { get; set; }
        }

        private GObject _wrapped;

        /// <summary>The wrapped non-display part, or null.</summary>
        public object Component { get; set; }

        /// <summary>The wrapped display object: the one set, else the first child, else null.</summary>
        public GObject GetWrappedComponent()
        {
            if (_wrapped != null)
                return _wrapped;
            return numChildren > 0 ? GetChildAt(0) : null;
        }
    }
}

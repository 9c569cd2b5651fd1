using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Hands messages from web pages to the screens that listen: a page's iframe reports where
    /// its elements stand (<see cref="IframeDomInfo"/>) and the screens re-lay their views.
    /// </summary>
    public class JsBrowserBridge
    {
        private static JsBrowserBridge _instance;

        /// <summary>The one bridge of the app.</summary>
        public static JsBrowserBridge Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new JsBrowserBridge();
                }
                return _instance;
            }
        }

        /// <summary>Raised with the page's JSON description of its iframe elements.</summary>
        public event Action<string> IframeDomInfo;
    }
}

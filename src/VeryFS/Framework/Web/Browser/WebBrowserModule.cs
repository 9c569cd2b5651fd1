using System;

namespace VeryFS.Framework.Web.Browser
{
    /// <summary>
    /// Holds the one web browser that the app's web windows share (login verification and other
    /// web pages shown in a window).
    /// </summary>
    public static class WebBrowserModule
    {
        private static ZenFulcrum.EmbeddedBrowser.Browser _sharedWebBrowser;

        /// <summary>The shared browser, made on first use.</summary>
        public static ZenFulcrum.EmbeddedBrowser.Browser SharedWebBrowser
        {
            get
            {
                if (_sharedWebBrowser == null)
                {
                    _sharedWebBrowser = new UnityEngine.GameObject("SharedWebBrowser").AddComponent<ZenFulcrum.EmbeddedBrowser.Browser>();
                }

                return _sharedWebBrowser;
            }
        }
    }
}

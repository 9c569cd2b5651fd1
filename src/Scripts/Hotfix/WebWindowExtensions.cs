using System;
using FairyGUI;
using VeryFS.Framework.Web.Browser;

namespace Scripts.Hotfix
{
    /// <summary>Web-page calls on a window that shows the shared web browser.</summary>
    public static class WebWindowExtensions
    {
        /// <summary>
        /// Loads <paramref name="url"/> into the shared browser that the window shows;
        /// <paramref name="force"/> reloads even when the address is the same.
        /// </summary>
        public static void Reload(this Window window, string url, bool force)
        {
            if (window == null || string.IsNullOrEmpty(url))
            {
                return;
            }

            WebBrowserModule.SharedWebBrowser.LoadURL(url, force);
        }
    }
}

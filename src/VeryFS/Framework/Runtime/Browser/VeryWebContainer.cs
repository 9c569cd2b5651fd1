using System;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// A web page shown inside a view (an IDE's code editor or terminal), reached through its
    /// <see cref="EmbeddedBrowser"/>.
    /// </summary>
    public class VeryWebContainer
    {
        /// <summary>Wraps <paramref name="browser"/> (may be null: then calls do nothing).</summary>
        public VeryWebContainer(EmbeddedBrowser browser)
        {
            Browser = browser;
        }

        /// <summary>The browser that shows the page, or null.</summary>
        public EmbeddedBrowser Browser { get; }

        /// <summary>Asks the page to show its dark (or light) colours through its SetEditorTheme script.</summary>
        public void SetColorScheme(bool isDark)
        {
            var theme = isDark ? "dark" : "light";
            Browser?.EvaluateJavaScript("SetEditorTheme(\"" + theme + "\")");
        }
    }
}

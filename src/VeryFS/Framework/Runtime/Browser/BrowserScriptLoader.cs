using System;
using System.Text;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// The script side of an <see cref="EmbeddedBrowser"/>'s page: script files sent to it
    /// (<see cref="Execute"/>) and its parser (<see cref="parser"/>). There is no JS engine: the
    /// scripts are recorded in the browser's evaluated scripts.
    /// </summary>
    public class BrowserScriptLoader
    {
        private readonly EmbeddedBrowser _browser;

        public BrowserScriptLoader(EmbeddedBrowser browser)
        {
            _browser = browser;
            parser = new BrowserScriptParser(browser);
        }

        /// <summary>The page's parser, whose functions the IDE calls once each.</summary>
        public BrowserScriptParser parser { get; }
    }
}

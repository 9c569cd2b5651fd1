using System.Text;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime
{
    /// <summary>Calls into the browser page that wait for the page's answer.</summary>
    public static class EmbeddedBrowserScriptExtensions
    {
        /// <summary>
        /// Calls the page function <paramref name="function"/> with <paramref name="content"/> (as
        /// UTF-8 text) and gives the page's answer; null, since the stand-in page runs no script.
        /// </summary>
        public static FSTask<object> ExecuteScriptAsync(this EmbeddedBrowser browser, string function, byte[] content)
        {
            browser.CallFunction(function, content != null ? Encoding.UTF8.GetString(content) : string.Empty);
            return FSTask.FromResult<object>(null);
        }
    }
}

using System;
using System.Collections.Generic;
using LitJson;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// The parser functions of a browser page. With no JS engine here, a function answers only
    /// when the page side has been played; otherwise the answer is null.
    /// </summary>
    public class BrowserScriptParser
    {
        private readonly EmbeddedBrowser _browser;
        private readonly Dictionary<string, Func<JsonData, string>> _functions = new Dictionary<string, Func<JsonData, string>>();

        public BrowserScriptParser(EmbeddedBrowser browser)
        {
            _browser = browser;
        }

        /// <summary>
        /// Calls the page function <paramref name="functionName"/> once with
        /// <paramref name="args"/> and gives its answer (null when the page has no such
        /// function); <paramref name="callback"/>, if given, gets the answer too.
        /// </summary>
        public string RunFuncOnce(Action<string> callback, bool log, string functionName, JsonData args)
        {
            Func<JsonData, string> function;
            string answer = null;
            if (functionName != null && _functions.TryGetValue(functionName, out function))
            {
                answer = function(args);
            }
            if (log)
            {
                IL2Log.Log("RunFuncOnce " + functionName + " -> " + (answer ?? "null"), "BrowserScriptParser");
            }
            callback?.Invoke(answer);
            return answer;
        }
    }
}

// Stand-in for the block IDE's ScratchIDE.Proxy.SystemError (the block IDE is not here): the table
// of Python error-message patterns and the friendlier tips that replace them.
using System.Collections.Generic;

namespace ScratchIDE.Proxy
{
    /// <summary>Python error-message patterns (regular expressions) and the tips that replace them.</summary>
    public static class SystemError
    {
        /// <summary>One pattern and its tip.</summary>
        public class ErrorItem
        {
            public string pattern;
            public string tip;

            public ErrorItem(string pattern, string tip)
            {
                this.pattern = pattern;
                this.tip = tip;
            }
        }

        /// <summary>The patterns applied to every message. Starts empty; the app may fill it.</summary>
        public static readonly List<ErrorItem> errorList = new List<ErrorItem>();

        /// <summary>Patterns applied before <see cref="errorList"/>. Starts empty; the app may fill it.</summary>
        public static readonly List<ErrorItem> errorListEx = new List<ErrorItem>();
    }
}

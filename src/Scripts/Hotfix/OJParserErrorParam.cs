namespace Scripts.Hotfix
{
    /// <summary>
    /// Settings and output of one pass that groups compiler lines into <see cref="ParsedError"/>s.
    /// </summary>
    public class OJParserErrorParam
    {
        /// <summary>The prefix that opens a located line, e.g. "main.c:".</summary>
        public string warningErrorPrex = string.Empty;

        /// <summary>Where the parsed errors and the printable text are collected.</summary>
        public OJParserErrorResult errorResult = new OJParserErrorResult();

        /// <summary>In JS-to-OJ mode line numbers are shifted back by <see cref="lineCount"/>.</summary>
        public bool isJsToOJMode;

        public int lineCount;

        /// <summary>Put after each error in the printable text.</summary>
        public string splitChar = "\n";
    }
}

namespace Scripts.Hotfix
{
    /// <summary>
    /// The code of one run as the judge checks it: the source text and the name of the file it
    /// was run from.
    /// </summary>
    public class RunCodes
    {
        /// <summary>The source code that was run.</summary>
        public string srcstr;

        /// <summary>The name of the file the code came from.</summary>
        public string outstr;
    }
}

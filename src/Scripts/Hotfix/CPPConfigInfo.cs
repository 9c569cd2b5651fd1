using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// OJ limits of a C++ question, sent along with the code to the judge.
    /// </summary>
    [Serializable]
    public class CPPConfigInfo
    {
        /// <summary>The language the judge compiles with, e.g. "cpp".</summary>
        public string language = string.Empty;

        /// <summary>Time limit of one case, in milliseconds; 0 means the judge's default.</summary>
        public int timeLimit;
    }
}

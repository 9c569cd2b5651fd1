using System.Text.RegularExpressions;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One rule that turns an interpreter's or compiler's error text into a tip for the learner:
    /// text matching pattern (with options) is replaced by tip, which may use the pattern's
    /// groups ($1, ...).
    /// </summary>
    public class ErrorRegex
    {
        public readonly string pattern;
        public readonly string tip;
        public readonly RegexOptions options;

        public ErrorRegex(string pattern, string tip, RegexOptions options = RegexOptions.None)
        {
            this.pattern = pattern;
            this.tip = tip;
            this.options = options;
        }
    }
}

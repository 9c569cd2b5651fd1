namespace VeryFS.Framework.App
{
    /// <summary>A code-checking rule: a regular expression and the tip shown when it matches (or not).</summary>
    public class CodeCommonRegItem
    {
        /// <summary>The tip shown for this rule.</summary>
        public string tip;

        /// <summary>The regular expression the code is matched against.</summary>
        public string regExp;
    }
}

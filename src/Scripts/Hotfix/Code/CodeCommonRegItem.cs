namespace Scripts.Hotfix
{
    /// <summary>
    /// One rule of a code question's rule config: a regular expression over the learner's code
    /// (written as "/.../" with optional flags) and the tip shown when it matches or fails to.
    /// </summary>
    public class CodeCommonRegItem
    {
        public string regExp;
        public string tip;
        /// <summary>The .NET pattern the regExp was converted to when it was last matched.</summary>
        public string newPattern;
    }
}

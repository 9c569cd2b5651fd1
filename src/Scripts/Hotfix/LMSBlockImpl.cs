namespace Scripts.Hotfix
{
    /// <summary>Settings of the block (LMS) implementation that the code IDEs share.</summary>
    public static class LMSBlockImpl
    {
        /// <summary>The alias of the grammar whose rules are looked up (e.g. "CppScratchEx").</summary>
        public static string GrammaticalAlias = string.Empty;
    }
}

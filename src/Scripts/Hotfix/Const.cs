namespace Scripts.Hotfix
{
    /// <summary>Constant codes shared by the IDEs.</summary>
    public static class Const
    {
        /// <summary>Hardware codes of courses.</summary>
        public static class HardwareType
        {
            public const string dog111 = "dog111";
            public const string dog102 = "dog102";
        }
    }
}

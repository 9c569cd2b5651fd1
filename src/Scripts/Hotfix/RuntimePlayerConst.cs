namespace Scripts.Hotfix
{
    /// <summary>Names of the player's runtime items.</summary>
    public static class RuntimePlayerConst
    {
        /// <summary>Type name of a hidden code line item.</summary>
        public const string Line = "line";
    }
}

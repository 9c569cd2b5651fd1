namespace Scripts.Hotfix
{
    /// <summary>What the app knows of the user and privacy agreements' versions.</summary>
    public static class AgreementData
    {
        /// <summary>A hash of the two agreements' current versions (changes when either changes; valid within a run).</summary>
        public static int AgreementHash;
    }
}

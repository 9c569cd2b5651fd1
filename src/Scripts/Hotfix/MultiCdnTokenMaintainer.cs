namespace Scripts.Hotfix
{
    /// <summary>Keeps upload tokens fresh.</summary>
    public static class MultiCdnTokenMaintainer
    {
        /// <summary>
        /// How long before its expiry a token is fetched anew, in ms, so that an upload never
        /// starts with a token about to run out.
        /// </summary>
        public const long TokenExpireTimeMS = 5 * 60 * 1000;
    }
}

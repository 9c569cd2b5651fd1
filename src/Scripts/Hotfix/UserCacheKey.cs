namespace Scripts.Hotfix
{
    /// <summary>Keys of the per-user caches (<see cref="VeryFS.Framework.Utility.UserCacheUtil"/>).</summary>
    public static class UserCacheKey
    {
        /// <summary>Whether the hardware scan has run for this user (false: scan again on the next visit).</summary>
        public const string HARDWARE_SCAN_COMPLETED = "HARDWARE_SCAN_COMPLETED";
    }
}

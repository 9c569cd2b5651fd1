namespace Scripts.Hotfix
{
    /// <summary>Debug switches of the API calls; all off in a player build.</summary>
    public static class DEBUG_SETTING
    {
        /// <summary>Whether the API calls log the answers they got.</summary>
        public static bool API_DEBUG;
    }
}

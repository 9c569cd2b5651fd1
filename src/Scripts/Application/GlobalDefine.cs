namespace Scripts.Application
{
    /// <summary>
    /// Switches of the app itself (the hot-update assembly keeps its own copy in
    /// <c>Scripts.Hotfix.GlobalDefine</c>).
    /// </summary>
    public static class GlobalDefine
    {
        /// <summary>Whether the start-up result event (time to the first screen) is reported.</summary>
        public static bool SendStartupResult = true;
    }
}

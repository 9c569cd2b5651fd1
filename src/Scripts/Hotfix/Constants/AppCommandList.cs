namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class AppCommandList
    {
        public const string APP_PAUSE = "APP_PAUSE";
        public const string APP_RESUME = "APP_RESUME";
        public const string APP_STATE_PAUSE = "APP_STATE_PAUSE";
    }
}

namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class MVCConst
    {
        public const string EVT_MODIFY_CPP_CODE_CLICK = HotEvents.EVT_MODIFY_CPP_CODE_CLICK;
        public const string IDE_QUIT = Scratch2DEvents.IDE_QUIT;
    }
}

namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class HintIDEEvent
    {
        public const string CMD_LOCK_SCREEN = HotEvents.CMD_LOCK_SCREEN;
        public const string ESCAPEKEYDOWN = "ESCAPEKEYDOWN";
        public const string ESCAPEKEYDOWNANYWAY = "ESCAPEKEYDOWNANYWAY";
        public const string EVT_IDE_SHOW_MSG_BOX = Scratch2DEvents.EVT_IDE_SHOW_MSG_BOX;
    }
}

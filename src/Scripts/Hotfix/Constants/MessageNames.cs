namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class MessageNames
    {
        public const string CLOSE_IM_VIEW = HotEvents.CLOSE_IM_VIEW;
        public const string CLOSE_JUMP_WINDOW = HotEvents.CLOSE_JUMP_WINDOW;
        public const string EVENT_MORTON_STAGE_VISIABLE = "EVENT_MORTON_STAGE_VISIABLE";
    }
}

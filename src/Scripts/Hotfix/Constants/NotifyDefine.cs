namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class NotifyDefine
    {
        public const string CMD_ENTER_MORTON_UNIT = HotEvents.CMD_ENTER_MORTON_UNIT;
        public const string CMD_START_UNIT = Scratch2DEvents.CMD_START_UNIT;
        public const string ESCAPEKEYDOWN = "ESCAPEKEYDOWN";
        public const string EVENT_LIVE_CLASSES_UPDATED = HotEvents.EVENT_LIVE_CLASSES_UPDATED;
        public const string EVENT_QUESTION_SHOW = HotEvents.EVENT_QUESTION_SHOW;
        public const string EVT_COURSE_LEVEL_CHANGED = HotEvents.EVT_COURSE_LEVEL_CHANGED;
        public const string EVT_LIVE_UNIT_LIST_UPDATED = HotEvents.EVT_LIVE_UNIT_LIST_UPDATED;
        public const string EVT_NETWORK_ERROR_VIEW_SHOW = HotEvents.EVT_NETWORK_ERROR_VIEW_SHOW;
        public const string EVT_POPUP_LIVE_REPLAY_CLOSED = HotEvents.EVT_POPUP_LIVE_REPLAY_CLOSED;
        public const string EVT_RELATED_EXTENDED_LESSON_UPDATED = HotEvents.EVT_RELATED_EXTENDED_LESSON_UPDATED;
    }
}

namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class ApplicationKey
    {
        public const string EVENT_LIVE_ROOM_HIDEPOPUPCHAT = HotEvents.EVENT_LIVE_ROOM_HIDEPOPUPCHAT;
        public const string EVENT_LIVE_ROOM_INIT_CHATLIST = HotEvents.EVENT_LIVE_ROOM_INIT_CHATLIST;
        public const string EVENT_LIVE_ROOM_LEAVE = HotEvents.EVENT_LIVE_ROOM_LEAVE;
        public const string EVENT_LIVE_ROOM_SHOWPOPUPCHATLIST = HotEvents.EVENT_LIVE_ROOM_SHOWPOPUPCHATLIST;
        public const string EVENT_LIVE_ROOM_UPDATE_CHATLIST = HotEvents.EVENT_LIVE_ROOM_UPDATE_CHATLIST;
        public const string EVENT_LIVE_ROOM_UPDATE_CHATSILENCE = HotEvents.EVENT_LIVE_ROOM_UPDATE_CHATSILENCE;
        public const string EVENT_LIVE_ROOM_UPDATE_CHATUSERS = HotEvents.EVENT_LIVE_ROOM_UPDATE_CHATUSERS;
        public const string EVENT_LIVE_ROOT_CHAT_BANNED = HotEvents.EVENT_LIVE_ROOT_CHAT_BANNED;
        public const string EVT_LIVE_COURSE_SET_STAGE_VIEW_ENABLE = HotEvents.EVT_LIVE_COURSE_SET_STAGE_VIEW_ENABLE;
        public const string EVT_LIVE_COURSE_START_QUIZ = HotEvents.EVT_LIVE_COURSE_START_QUIZ;
        public const string EVT_LIVE_COURSE_STOP_QUIZ = HotEvents.EVT_LIVE_COURSE_STOP_QUIZ;
        public const string EVT_QUICK_HAND_UP_STATUS_CHANGE = HotEvents.EVT_QUICK_HAND_UP_STATUS_CHANGE;
    }
}

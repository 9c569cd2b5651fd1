namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class LiveRoomNotify
    {
        public const string EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME = HotEvents.EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME;
        public const string EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE = HotEvents.EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE;
        public const string EVENT_LIVE_ROOM_MAIN_SCREEN = HotEvents.EVENT_LIVE_ROOM_MAIN_SCREEN;
        public const string EVENT_LIVE_ROOM_UPDATE_DEVICE = HotEvents.EVENT_LIVE_ROOM_UPDATE_DEVICE;
        public const string EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE = HotEvents.EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE;
        public const string EVENT_LIVE_ROOM_UPDATE_TEACHER_NET_STATE = HotEvents.EVENT_LIVE_ROOM_UPDATE_TEACHER_NET_STATE;
    }
}

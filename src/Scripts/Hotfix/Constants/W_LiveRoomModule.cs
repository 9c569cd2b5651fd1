namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class W_LiveRoomModule
    {
        public const string EVENT_LIVE_ROOM_ClOSE_PPT = HotEvents.EVENT_LIVE_ROOM_ClOSE_PPT;
        public const string EVENT_LIVE_ROOM_ENTER = HotEvents.EVENT_LIVE_ROOM_ENTER;
        public const string EVENT_LIVE_ROOM_LEAVE = HotEvents.EVENT_LIVE_ROOM_LEAVE;
        public const string EVENT_LIVE_ROOM_OPEN_PPT0 = HotEvents.EVENT_LIVE_ROOM_OPEN_PPT0;
        public const string EVENT_LIVE_ROOM_OPEN_PPT1 = HotEvents.EVENT_LIVE_ROOM_OPEN_PPT1;
        public const string EVENT_LIVE_ROOM_OPEN_QUESTION = HotEvents.EVENT_LIVE_ROOM_OPEN_QUESTION;
        public const string EVENT_LIVE_ROOM_OPEN_REDENVELOPE = HotEvents.EVENT_LIVE_ROOM_OPEN_REDENVELOPE;
        public const string EVENT_LIVE_ROOM_UPDATE_WHITEBOARD = HotEvents.EVENT_LIVE_ROOM_UPDATE_WHITEBOARD;
        public const string EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE = HotEvents.EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE;
    }
}

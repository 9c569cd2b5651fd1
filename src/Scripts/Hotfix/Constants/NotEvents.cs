namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class NotEvents
    {
        public const string EVENT_LIVE_ROOM_LEAVE = HotEvents.EVENT_LIVE_ROOM_LEAVE;
        public const string EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE = HotEvents.EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE;
        public const string EVENT_LIVE_ROOM_RECONNECT_SUCCESS = HotEvents.EVENT_LIVE_ROOM_RECONNECT_SUCCESS;
        public const string EVENT_LIVE_ROOM_UPDATE_STUDENT = HotEvents.EVENT_LIVE_ROOM_UPDATE_STUDENT;
        public const string EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE = HotEvents.EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE;
        public const string EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE = HotEvents.EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE;
        public const string EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE = HotEvents.EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE;
        public const string EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE = HotEvents.EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE;
        public const string EVENT_STUDENT_CAMERA_PLAY = HotEvents.EVENT_STUDENT_CAMERA_PLAY;
        public const string EVENT_STUDENT_CAMERA_STOP = HotEvents.EVENT_STUDENT_CAMERA_STOP;
        public const string EVT_GIFT_PLAY_SHAKE_ANIM = HotEvents.EVT_GIFT_PLAY_SHAKE_ANIM;
        public const string EVT_HAND_UP_STATUS_CHANGE = HotEvents.EVT_HAND_UP_STATUS_CHANGE;
        public const string EVT_QUICK_HAND_UP_RECONNECTED = HotEvents.EVT_QUICK_HAND_UP_RECONNECTED;
        public const string EVT_QUICK_HAND_UP_STATUS_CHANGE = HotEvents.EVT_QUICK_HAND_UP_STATUS_CHANGE;
        public const string EVT_RECEIVE_GIFT = HotEvents.EVT_RECEIVE_GIFT;
        public const string EVT_REFRESH_GIFT = HotEvents.EVT_REFRESH_GIFT;
        public const string EVT_STUDENT_PARTAKE_HAND_UP = HotEvents.EVT_STUDENT_PARTAKE_HAND_UP;
        public const string EVT_VOTE_COMMIT_ANSWER = HotEvents.EVT_VOTE_COMMIT_ANSWER;
        public const string EVT_VOTE_START = HotEvents.EVT_VOTE_START;
        public const string EVT_VOTE_STOP = HotEvents.EVT_VOTE_STOP;
        public const string EVT_VOTE_UPDATE_ANSWER_INFO = HotEvents.EVT_VOTE_UPDATE_ANSWER_INFO;
    }
}

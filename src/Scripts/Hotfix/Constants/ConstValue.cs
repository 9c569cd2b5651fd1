namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class ConstValue
    {
        public const string APP_SHUTDOWN = "APP_SHUTDOWN";
        public const string APP_STATE_PAUSE = "APP_STATE_PAUSE";
        public const string EVENT_BEGIN_CONNECTMICROPHONE = HotEventsEx.EVENT_BEGIN_CONNECTMICROPHONE;
        public const string EVENT_END_CONNECTMICROPHONE = HotEventsEx.EVENT_END_CONNECTMICROPHONE;
        public const string EVENT_ENTER_SCRATCH_EXAM = "EVENT_ENTER_SCRATCH_EXAM";
        public const string EVENT_LIVE_ROOM_HIDE_MIC_MEDIATOR = HotEvents.EVENT_LIVE_ROOM_HIDE_MIC_MEDIATOR;
        public const string EVENT_LIVE_ROOM_JOIN_CHANNEL_SUCCESS = HotEvents.EVENT_LIVE_ROOM_JOIN_CHANNEL_SUCCESS;
        public const string EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME = HotEvents.EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME;
        public const string EVENT_LIVE_ROOM_MIC_ERROR = HotEvents.EVENT_LIVE_ROOM_MIC_ERROR;
        public const string EVENT_LIVE_ROOM_SHOW_MIC_MEDIATOR = HotEvents.EVENT_LIVE_ROOM_SHOW_MIC_MEDIATOR;
        public const string EVENT_LIVE_ROOM_TEACHER_LEAVE = HotEvents.EVENT_LIVE_ROOM_TEACHER_LEAVE;
        public const string EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE = HotEvents.EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE;
        public const string EVENT_MORTONG_SHUT_DOWN = "EVENT_MORTONG_SHUT_DOWN";
        public const string EVT_BRING_CLOUD_VIEW_TO_FRONT = HotEvents.EVT_BRING_CLOUD_VIEW_TO_FRONT;
        public const string EVT_EXIT_CLASSROOM = HotEvents.EVT_EXIT_CLASSROOM;
        public const string EVT_GENE_SCREENSHOT = HotEvents.EVT_GENE_SCREENSHOT;
        public const string EVT_HIDE_POPUP_LOADING = HotEvents.EVT_HIDE_POPUP_LOADING;
        public const string EVT_PYTHON_SOFT_CLASSVIEW_INITED = HotEvents.EVT_PYTHON_SOFT_CLASSVIEW_INITED;
        public const string EVT_PYTHON_SOFT_IDE_WEB_LOADED = HotEvents.EVT_PYTHON_SOFT_IDE_WEB_LOADED;
        public const string EVT_VIDEO_PLAYED = HotEvents.EVT_VIDEO_PLAYED;
        public const string TECH_KEY_ENTER = HotEvents.TECH_KEY_ENTER;
    }
}

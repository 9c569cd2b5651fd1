namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this older name; each constant is the same string as the one in
    /// HotEvents, Scratch2DEvents or the const.define classes where those hold it, so senders and
    /// listeners using either name meet. The rest are their own names as strings.
    /// </summary>
    public static class NotifyConst
    {
        public const string APP_PAUSE = "APP_PAUSE";
        public const string CLOSE_IM_VIEW = HotEvents.CLOSE_IM_VIEW;
        public const string CMD_IDE_READY = HotEvents.CMD_IDE_READY;
        public const string CMD_MISSION_READY = HotEvents.CMD_MISSION_READY;
        public const string EVENT_BEGIN_CONNECTMICROPHONE = HotEventsEx.EVENT_BEGIN_CONNECTMICROPHONE;
        public const string EVENT_LIVE_ROOM_TEACHER_JOIN = HotEvents.EVENT_LIVE_ROOM_TEACHER_JOIN;
        public const string EVT_AUDIO_STOPPED = HotEvents.EVT_AUDIO_STOPPED;
        public const string EVT_BROADCAST_AUDIO = HotEvents.EVT_BROADCAST_AUDIO;
        public const string EVT_CHANGE_IDE_FRONT_SIZE = HotEvents.EVT_CHANGE_IDE_FRONT_SIZE;
        public const string EVT_HIDE_POPUP_LOADING = HotEvents.EVT_HIDE_POPUP_LOADING;
        public const string EVT_ON_IM_AUDIO_PLAY = HotEvents.EVT_ON_IM_AUDIO_PLAY;
        public const string EVT_POPUP_VIDEO_VIEW_CLOSED = HotEvents.EVT_POPUP_VIDEO_VIEW_CLOSED;
        public const string EVT_POPUP_VIDEO_VIEW_OPEN = HotEvents.EVT_POPUP_VIDEO_VIEW_OPEN;
        public const string EVT_VIDEO_PLAYED = HotEvents.EVT_VIDEO_PLAYED;
        public const string EVT_WEB_SIZE_CHANGE = HotEvents.EVT_WEB_SIZE_CHANGE;
        public const string EVT_WEB_SIZE_CHANGE_TWEEN_END = HotEvents.EVT_WEB_SIZE_CHANGE_TWEEN_END;
        public const string IDE_QUIT_FROM_ERR = Scratch2DEvents.IDE_QUIT_FROM_ERR;
    }
}

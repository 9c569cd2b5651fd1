namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class NameEvent
    {
        public const string APP_PAUSE = "APP_PAUSE";
        public const string ESCAPEKEYDOWN = "ESCAPEKEYDOWN";
        public const string EVENT_LEAVE_QUESTION = "EVENT_LEAVE_QUESTION";
        public const string EVENT_UPLOAD_END = HotEvents.EVENT_UPLOAD_END;
        public const string EVT_ADDBROADCAST_AUDIO = HotEvents.EVT_ADDBROADCAST_AUDIO;
        public const string EVT_AUDIO_PLAYED = HotEvents.EVT_AUDIO_PLAYED;
        public const string EVT_POPUP_VIDEO_VIEW_CLOSED = HotEvents.EVT_POPUP_VIDEO_VIEW_CLOSED;
        public const string EVT_POPUP_VIDEO_VIEW_OPEN = HotEvents.EVT_POPUP_VIDEO_VIEW_OPEN;
        public const string EVT_POPUP_WINDOW_HIDE = HotEvents.EVT_POPUP_WINDOW_HIDE;
        public const string EVT_POPUP_WINDOW_SHOW = HotEvents.EVT_POPUP_WINDOW_SHOW;
        public const string EVT_WALKIETALKIE_PLAY = HotEvents.EVT_WALKIETALKIE_PLAY;
    }
}

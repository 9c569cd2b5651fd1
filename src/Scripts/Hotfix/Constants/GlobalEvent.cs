namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class GlobalEvent
    {
        public const string APP_PAUSE = "APP_PAUSE";
        public const string APP_RESUME = "APP_RESUME";
        public const string EVENT_FREE_CREATION_REUPLOAD = HotEvents.EVENT_FREE_CREATION_REUPLOAD;
        public const string EVT_ADDBROADCAST_AUDIO = HotEvents.EVT_ADDBROADCAST_AUDIO;
        public const string EVT_AUDIO_PLAYED = HotEvents.EVT_AUDIO_PLAYED;
        public const string EVT_AUDIO_STOPPED = HotEvents.EVT_AUDIO_STOPPED;
        public const string EVT_EXIT_CLASSROOM = HotEvents.EVT_EXIT_CLASSROOM;
        public const string EVT_HIDE_SCRATCH_MORTON_POPUP = Scratch2DEvents.EVT_HIDE_SCRATCH_MORTON_POPUP;
        public const string EVT_IDE_EXITCOURSE_STATE = Scratch2DEvents.EVT_IDE_EXITCOURSE_STATE;
        public const string EVT_IM_RECORD_BEGIN = HotEvents.EVT_IM_RECORD_BEGIN;
        public const string EVT_IM_RECORD_END = HotEvents.EVT_IM_RECORD_END;
        public const string EVT_LIVE_COURSE_JUMP_TO_SCENE = MultiWindowMainEventDef.EVT_LIVE_COURSE_JUMP_TO_SCENE;
        public const string EVT_POPUP_MSGBOX_CLOSE = HotEvents.EVT_POPUP_MSGBOX_CLOSE;
        public const string EVT_POPUP_MSGBOX_OPEN = HotEvents.EVT_POPUP_MSGBOX_OPEN;
        public const string EVT_PROMPT_AUDIO_VIEW_CLOSED = HotEvents.EVT_PROMPT_AUDIO_VIEW_CLOSED;
        public const string EVT_PROMPT_IMAGE_VIEW_CLOSED = HotEvents.EVT_PROMPT_IMAGE_VIEW_CLOSED;
        public const string EVT_VIDEO_PLAYED = HotEvents.EVT_VIDEO_PLAYED;
        public const string EVT_VIDEO_TIPS_CHANGED = Scratch2DEvents.EVT_VIDEO_TIPS_CHANGED;
        public const string PROJECT_PROMPT_REQUESTED = Scratch2DEvents.PROJECT_PROMPT_REQUESTED;
    }
}

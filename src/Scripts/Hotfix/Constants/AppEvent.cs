namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class AppEvent
    {
        public const string APP_PAUSE = "APP_PAUSE";
        public const string APP_RESUME = "APP_RESUME";
        public const string CMD_CHAPTER_DOWNLOAD_FAILD = HotEvents.CMD_CHAPTER_DOWNLOAD_FAILD;
        public const string CMD_CHAPTER_DOWNLOAD_PROGRESS = HotEvents.CMD_CHAPTER_DOWNLOAD_PROGRESS;
        public const string CMD_CHAPTER_DOWNLOAD_RETRY = HotEvents.CMD_CHAPTER_DOWNLOAD_RETRY;
        public const string CMD_CHAPTER_NEWDOWNLOAD_INFO = "CMD_CHAPTER_NEWDOWNLOAD_INFO";
        public const string CMD_LOCK_SCREEN = HotEvents.CMD_LOCK_SCREEN;
        public const string EVENT_CHANGE_SCENE = "EVENT_CHANGE_SCENE";
        public const string EVENT_MORTONG_SHUT_DOWN = "EVENT_MORTONG_SHUT_DOWN";
        public const string EVT_AUDIO_PLAYED = HotEvents.EVT_AUDIO_PLAYED;
        public const string EVT_CHAPTER_DOWNLOAD_END = HotEvents.EVT_CHAPTER_DOWNLOAD_END;
        public const string EVT_EYE_CARE_END = HotEvents.EVT_EYE_CARE_END;
        public const string EVT_HIDE_CLOUD_POPUP_VIEW = HotEvents.EVT_HIDE_CLOUD_POPUP_VIEW;
        public const string EVT_HIDE_EYE_CARE_VIEW = HotEvents.EVT_HIDE_EYE_CARE_VIEW;
        public const string MistakeShowNetError = "MistakeShowNetError";
    }
}

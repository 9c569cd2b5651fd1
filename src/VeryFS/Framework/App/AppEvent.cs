namespace VeryFS.Framework.App
{
    /// <summary>
    /// Notification names of the app's life and downloads. Each is its own name as text, the same
    /// string the hot-update assembly's event classes use, so senders and listeners of either meet
    /// (AppModule sends APP_PAUSE and APP_RESUME).
    /// </summary>
    public static class AppEvent
    {
        public const string APP_PAUSE = "APP_PAUSE";
        public const string APP_RESUME = "APP_RESUME";
        public const string CMD_CHAPTER_DOWNLOAD_FAILD = "CMD_CHAPTER_DOWNLOAD_FAILD";
        public const string CMD_CHAPTER_DOWNLOAD_PROGRESS = "CMD_CHAPTER_DOWNLOAD_PROGRESS";
        public const string CMD_CHAPTER_DOWNLOAD_RETRY = "CMD_CHAPTER_DOWNLOAD_RETRY";
        public const string CMD_LOCK_SCREEN = "CMD_LOCK_SCREEN";
        public const string EVENT_CHANGE_SCENE = "EVENT_CHANGE_SCENE";
        public const string EVENT_MORTONG_SHUT_DOWN = "EVENT_MORTONG_SHUT_DOWN";
        public const string EVT_AUDIO_PLAYED = "EVT_AUDIO_PLAYED";
        public const string EVT_CHAPTER_DOWNLOAD_END = "EVT_CHAPTER_DOWNLOAD_END";
        public const string EVT_EYE_CARE_END = "EVT_EYE_CARE_END";
        public const string EVT_HIDE_CLOUD_POPUP_VIEW = "EVT_HIDE_CLOUD_POPUP_VIEW";
        public const string EVT_HIDE_EYE_CARE_VIEW = "EVT_HIDE_EYE_CARE_VIEW";
    }
}

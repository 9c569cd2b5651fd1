namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class EventNames
    {
        public const string CMD_IDE_READY = HotEvents.CMD_IDE_READY;
        public const string CMD_SHOW_MISSION_WEB = HotEvents.CMD_SHOW_MISSION_WEB;
        public const string EVT_HIDE_POPUP_LOADING = HotEvents.EVT_HIDE_POPUP_LOADING;
        public const string EVT_IDE_LOAD_SUCCESS = HotEvents.EVT_IDE_LOAD_SUCCESS;
        public const string EVT_PYTHON_IDE_LOAD_SUCCESS = HotEvents.EVT_PYTHON_IDE_LOAD_SUCCESS;
        public const string EVT_PYTHON_SOFT_IDE_WEB_LOADED = HotEvents.EVT_PYTHON_SOFT_IDE_WEB_LOADED;
        public const string IDE_QUIT_FROM_ERR = Scratch2DEvents.IDE_QUIT_FROM_ERR;
        public const string TECH_KEY_ENTER = HotEvents.TECH_KEY_ENTER;
        public const string UI_LOADING_PROGRESS = "UI_LOADING_PROGRESS";
        public const string UI_LOADING_TEXT = "UI_LOADING_TEXT";
    }
}

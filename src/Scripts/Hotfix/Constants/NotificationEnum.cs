namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class NotificationEnum
    {
        public const string EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE = HotEvents.EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE;
        public const string EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD = HotEvents.EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD;
        public const string EVT_PYTHON_SOFT_START_RUN = HotEvents.EVT_PYTHON_SOFT_START_RUN;
        public const string EVT_PYTHON_SOFT_STOP_RUN = HotEvents.EVT_PYTHON_SOFT_STOP_RUN;
    }
}

namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names the code IDEs send under this name; each constant is the same string as
    /// the one in HotEvents, so senders and listeners using either name meet.
    /// </summary>
    public static class PythonNotifications
    {
        public const string CLOSE_IM_VIEW = HotEvents.CLOSE_IM_VIEW;
        public const string CLOSE_JUMP_WINDOW = HotEvents.CLOSE_JUMP_WINDOW;
        public const string EVENT_UPLOAD_END = HotEvents.EVENT_UPLOAD_END;
        public const string EVT_PYTHON_HIDE_FILESYSTEM_TREE = HotEvents.EVT_PYTHON_HIDE_FILESYSTEM_TREE;
    }
}

namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this short name; each constant is the same string as the one in
    /// HotEvents, so senders and listeners using either name meet.
    /// </summary>
    public static class EVT
    {
        public const string EVENT_UPLOAD_END = HotEvents.EVENT_UPLOAD_END;
        public const string EVT_PYTHON_HIDE_FILESYSTEM_TREE = HotEvents.EVT_PYTHON_HIDE_FILESYSTEM_TREE;
    }
}

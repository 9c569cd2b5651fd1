namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class NotificationEvents
    {
        public const string CMD_ENTER_FREE_CREATION = HotEvents.CMD_ENTER_FREE_CREATION;
        public const string EVENT_ON_UNLOCK_COLLECT_ROLE = "EVENT_ON_UNLOCK_COLLECT_ROLE";
        public const string EVT_MYWORKS_LEVEL_CHANGED = HotEvents.EVT_MYWORKS_LEVEL_CHANGED;
    }
}

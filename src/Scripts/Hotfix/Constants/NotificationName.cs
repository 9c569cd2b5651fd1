namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class NotificationName
    {
        public const string EVENT_LEAVE_QUICK_ANSWER = "EVENT_LEAVE_QUICK_ANSWER";
        public const string EVENT_MORTONG_SHUT_DOWN = "EVENT_MORTONG_SHUT_DOWN";
        public const string EVT_AUDIO_STOPPED = HotEvents.EVT_AUDIO_STOPPED;
    }
}

namespace Scripts.Hotfix
{
    /// <summary>Notification names of the mistakes book.</summary>
    public static class EventID
    {
        /// <summary>Sent when a mistakes-book request failed, so the page shows its network error.</summary>
        public const string EVT_MISTAKE_SHOW_NET_ERROR = "EVT_MISTAKE_SHOW_NET_ERROR";
    }
}

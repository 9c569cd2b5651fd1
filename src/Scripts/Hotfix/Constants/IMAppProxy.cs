namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class IMAppProxy
    {
        public const string EVT_IM_MESSAGE_IMAGE_RECALL = HotEvents.EVT_IM_MESSAGE_IMAGE_RECALL;
        public const string EVT_IM_MESSAGE_REMOVE_BUBBLES = HotEvents.EVT_IM_MESSAGE_REMOVE_BUBBLES;
        public const string EVT_IM_MESSAGE_STOP_AUDIO_BY_MSGID = HotEvents.EVT_IM_MESSAGE_STOP_AUDIO_BY_MSGID;
        public const string EVT_IM_MESSAGE_UPDATE = HotEvents.EVT_IM_MESSAGE_UPDATE;
    }
}

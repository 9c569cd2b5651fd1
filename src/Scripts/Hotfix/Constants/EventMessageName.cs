namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names under this name; each constant is the same string as the one in HotEvents,
    /// Scratch2DEvents or the const.define classes where those hold it, so senders and listeners using
    /// either name meet. The rest are their own names as strings.
    /// </summary>
    public static class EventMessageName
    {
        public const string APP_PAUSE = "APP_PAUSE";
        public const string CMD_LOCK_SCREEN = HotEvents.CMD_LOCK_SCREEN;
        public const string EVT_ADDBROADCAST_AUDIO = HotEvents.EVT_ADDBROADCAST_AUDIO;
        public const string EVT_AUDIO_PLAYED = HotEvents.EVT_AUDIO_PLAYED;
        public const string EVT_WALKIETALKIE_PLAY = HotEvents.EVT_WALKIETALKIE_PLAY;
    }
}

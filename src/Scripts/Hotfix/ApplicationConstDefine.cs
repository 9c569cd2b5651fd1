namespace Scripts.Hotfix
{
    /// <summary>Notification names of the application layer used by the live-room data classes.</summary>
    public static class ApplicationConstDefine
    {
        /// <summary>Sent when a simulated classmate starts (1) or stops (0) speaking.</summary>
        public const string EVENT_LIVE_ROOM_FAKE_SPEECH_STATE = "EVENT_LIVE_ROOM_FAKE_SPEECH_STATE";
    }
}

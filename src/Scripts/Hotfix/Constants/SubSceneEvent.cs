namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names of the sub-scenes (the live class's connected microphone); each is the
    /// same string that its senders use.
    /// </summary>
    public static class SubSceneEvent
    {
        /// <summary>Sent when the student starts talking on the connected microphone.</summary>
        public const string EVENT_BEGIN_CONNECTMICROPHONE = "EVENT_BEGIN_CONNECTMICROPHONE";

        /// <summary>Sent when the connected microphone ends.</summary>
        public const string EVENT_END_CONNECTMICROPHONE = "EVENT_END_CONNECTMICROPHONE";
    }
}

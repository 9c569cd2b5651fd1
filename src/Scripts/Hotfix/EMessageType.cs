namespace Scripts.Hotfix
{
    /// <summary>The kinds of message sent over the live class's socket.</summary>
    public enum EMessageType
    {
        /// <summary>A message of the live class.</summary>
        LiveMsg = 1,

        /// <summary>A heartbeat of a live class's replay.</summary>
        ReplayMsg = 2,
    }
}

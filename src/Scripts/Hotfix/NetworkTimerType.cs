namespace Scripts.Hotfix
{
    /// <summary>The kinds of timed network policy that the log service keeps for a device.</summary>
    public enum NetworkTimerType
    {
        /// <summary>The timer of the log uploads.</summary>
        Upload = 1,
    }
}

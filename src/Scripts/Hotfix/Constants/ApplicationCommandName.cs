namespace Scripts.Hotfix
{
    /// <summary>
    /// Notification names of the application as a whole; each is its own name as a string.
    /// </summary>
    public static class ApplicationCommandName
    {
        /// <summary>Body: object[] { BehaviorCollect kind, extra data, success flag }.</summary>
        public const string BEHAVIOR_COLLECT = "BEHAVIOR_COLLECT";
    }
}

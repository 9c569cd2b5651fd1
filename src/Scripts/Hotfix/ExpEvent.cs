namespace Scripts.Hotfix
{
    /// <summary>Names of the experience-class events fired through <see cref="AppProxy.Event"/>.</summary>
    public static class ExpEvent
    {
        /// <summary>The work-URL request parameters are ready (argument: the JsonData parameters).</summary>
        public const string FireGetWorkUrl = "ExpEvent.FireGetWorkUrl";

        /// <summary>The number of users who left the live class (argument: int).</summary>
        public const string FireOnlineUsers = "ExpEvent.FireOnlineUsers";

        /// <summary>The total number of live classes (argument: string).</summary>
        public const string FireOnlineTotalCount = "ExpEvent.FireOnlineTotalCount";
    }
}

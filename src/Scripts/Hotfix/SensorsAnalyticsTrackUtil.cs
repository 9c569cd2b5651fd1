using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Tracking helpers around the analytics and crash-report services.
    /// </summary>
    public static class SensorsAnalyticsTrackUtil
    {
        /// <summary>Whether crash reports are marked as coming from a staff user.</summary>
        public static bool IsBuglyStaffUser { get; private set; }

        /// <summary>
        /// Marks this user as staff for crash reports (the staff-tracking experiment is hit).
        /// </summary>
        public static FSTask BuglyStaffUserInit()
        {
            IsBuglyStaffUser = true;
            HotLog.Info("SensorsAnalyticsTrackUtil: crash reports marked as staff user");
            return FSTask.CompletedTask;
        }
    }
}

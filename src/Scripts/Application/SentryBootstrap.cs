using System;

namespace Scripts.Application
{
    /// <summary>
    /// Holds the crash reporter's state for the session: whether reporting is off (the
    /// DisableSentry A/B batch), and the user and version that reports are tagged with. The crash
    /// reporting service itself is not part of this assembly; it reads this state.
    /// </summary>
    public static class SentryBootstrap
    {
        /// <summary>True when the A/B test turned crash reporting off.</summary>
        public static bool IsDisabled { get; private set; }

        /// <summary>The user id that reports are tagged with; null before login.</summary>
        public static string UserId { get; private set; }

        /// <summary>The app version and identification that reports are tagged with.</summary>
        public static string ReportVersion { get; private set; }

        /// <summary>Raised after the state changes.</summary>
        public static event Action StateChanged;

        /// <summary>
        /// Sets whether crash reporting is off and the user and version that reports carry.
        /// </summary>
        public static void SetSentryState(bool disabled, string userId, string reportVersion)
        {
            IsDisabled = disabled;
            UserId = userId;
            ReportVersion = reportVersion;
            StateChanged?.Invoke();
        }
    }
}

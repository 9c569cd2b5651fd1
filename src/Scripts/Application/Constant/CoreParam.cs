namespace Scripts.Application.Constant
{
    /// <summary>
    /// The app's core switches: keys of the server-side version switchers and local settings, and
    /// the flags that the A/B test results set at start-up.
    /// </summary>
    public static class CoreParam
    {
        /// <summary>Version switcher holding the soft-Python white lists (classes, units, chapters).</summary>
        public const string PYTHON_SWITCHER = "PYTHON_SWITCHER";

        /// <summary>Prefix of the white-list keys inside the Python switcher, followed by "classes", "units" or "chapters".</summary>
        public const string PYTHON_SOFT_WHITE_LIST = "PYTHON_SOFT_WHITE_LIST_";

        /// <summary>Local setting: whether the soft (in-app) Python runner is chosen.</summary>
        public const string KEY_PYTHON_SOFT = "KEY_PYTHON_SOFT";

        /// <summary>Version switcher that forces the old OSS SDK.</summary>
        public const string SWITCH_USE_OLD_OSS_SDK = "SWITCH_USE_OLD_OSS_SDK";

        /// <summary>Whether the old OSS SDK is used (A/B test result).</summary>
        public static bool IsUseOldOssSdk;

        /// <summary>Whether the online-judge practice is on (A/B test result).</summary>
        public static bool IsPracticeOJ;

        /// <summary>Whether the typing practice is on (A/B test result).</summary>
        public static bool IsPracticeTyping;
    }
}

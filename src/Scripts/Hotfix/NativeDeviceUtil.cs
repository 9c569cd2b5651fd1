using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Device settings the app changes while it runs.
    /// </summary>
    public static class NativeDeviceUtil
    {
        /// <summary>Keeps the screen on (never sleeps) or gives it back to the system setting.</summary>
        public static void SetKeepScreenOn(bool keepOn)
        {
            Screen.sleepTimeout = keepOn ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
        }
    }
}

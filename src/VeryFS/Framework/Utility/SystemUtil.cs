using System;
using UnityEngine;

namespace VeryFS.Framework.Utility
{
    /// <summary>Facts about the machine the app runs on: local time and whether the app was installed properly.</summary>
    public static class SystemUtil
    {
        /// <summary>
        /// The time in the device's time zone. A time without a kind is taken as UTC (as
        /// <c>new DateTime(1970, 1, 1)</c>, the start of server timestamps).
        /// </summary>
        public static DateTime GetLocalTime(DateTime time)
        {
            return time.Kind == DateTimeKind.Local ? time : DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>
        /// Whether the app runs from where it was installed. A Mac app that was started straight
        /// from the disk image (not dragged into the applications folder) runs from a read-only
        /// translocated copy; every other launch is valid.
        /// </summary>
        public static bool IsValidLaunch()
        {
            if (Application.platform != RuntimePlatform.OSXPlayer)
            {
                return true;
            }
            string path = Application.dataPath ?? string.Empty;
            return path.IndexOf("/AppTranslocation/", StringComparison.Ordinal) < 0
                && !path.StartsWith("/Volumes/", StringComparison.Ordinal);
        }
    }
}

using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>Writes tracking lines for the app's diagnosis ("radar") log.</summary>
    public static class AppTrackReportHelper
    {
        /// <summary>Logs one radar record: an event, its step, and the details.</summary>
        public static void RadarLog(string eventName, string step, string detail)
        {
            Debug.Log("[Radar] " + eventName + " " + step + " " + detail);
        }
    }
}

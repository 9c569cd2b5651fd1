/*
 * Builds a property dictionary for each of two IDE analytics events and hands it to
 * SensorsDataAPI.Track under a fixed event name; neither method keeps state or flushes.
 */
using System.Collections.Generic;
using SensorsAnalytics;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>Sends the IDE's analytics events (through the analytics stand-in).</summary>
    public static class SensorDataReporter
    {
        /// <summary>Reports that a class's code run finished.</summary>
        public static void TrackClassRunCodeFinishSensorNLearn_success(bool isRunning, CourseProxy courseProxy, bool isHomework, bool hardwareConnected, CodeCommonInfo info)
        {
            // The info argument adds no property, and a null courseProxy reports chapter 0 instead
            // of throwing.
            var properties = new Dictionary<string, object>
            {
                { "is_running", isRunning },
                { "is_homework", isHomework },
                { "hardware_connected", hardwareConnected },
                { "chapter_id", courseProxy != null ? courseProxy.CurChapterId : 0 },
            };
            SensorsDataAPI.Track("ClassRunCodeFinish", properties);
        }

        /// <summary>Reports a Python IDE event.</summary>
        public static void TrackIdePythonEvent(bool success)
        {
            // No Flush call follows, unlike Sensors.push with flush set.
            SensorsDataAPI.Track("IdePythonEvent", new Dictionary<string, object> { { "success", success } });
        }
    }
}

using System.Collections.Generic;
using LitJson;
using SensorsAnalytics;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Short calls for analytics events: each one goes to <see cref="SensorsDataAPI.Track(string, Dictionary{string, object})"/>
    /// with the JSON's keys as the event's properties.
    /// </summary>
    public static class Sensors
    {
        /// <summary>
        /// Sends one JSON payload as the event <paramref name="eventName"/>, under the property
        /// "data"; <paramref name="flush"/> sends the queue at once.
        /// </summary>
        public static void push(string json, string eventName, bool flush = false)
        {
            SensorsDataAPI.Track(eventName, new Dictionary<string, object> { ["data"] = json });
            if (flush)
            {
                SensorsDataAPI.Flush();
            }
        }

        /// <summary>Tracks an event whose properties are the keys of <paramref name="properties"/>.</summary>
        public static void track(string eventName, JsonData properties, bool flush = false)
        {
            var dict = new Dictionary<string, object>();
            if (properties != null && properties.IsObject)
            {
                foreach (var key in properties.Keys)
                {
                    var value = properties[key];
                    dict[key] = value == null ? null : value.IsString ? (object)(string)value : value.ToJson();
                }
            }
            SensorsDataAPI.Track(eventName, dict);
            if (flush)
            {
                SensorsDataAPI.Flush();
            }
        }
    }
}

using System.Collections.Generic;
using LitJson;
using SensorsAnalytics;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// Sends tracking records to the analytics service: an error record goes out as the app's
    /// technical error event (the one MortonLearningProxy.TrackError sends), with the record's
    /// fields as the event's properties.
    /// </summary>
    public class TrackManager
    {
        private const string ErrorEvent = "u3d_tech_key_error";

        /// <summary>
        /// Sends <paramref name="data"/> as a <paramref name="type"/> record; with
        /// <paramref name="immediately"/> the analytics queue is flushed at once.
        /// </summary>
        public void Track(TrackType type, JsonData data, bool immediately)
        {
            var properties = new Dictionary<string, object>();
            if (data != null && data.IsObject)
            {
                foreach (string key in data.Keys)
                {
                    properties[key] = ToValue(data[key]);
                }
            }
            SensorsDataAPI.Track(ErrorEvent, properties);
            if (immediately)
            {
                SensorsDataAPI.Flush();
            }
        }

        private static object ToValue(JsonData value)
        {
            if (value == null) return null;
            if (value.IsString) return (string)value;
            if (value.IsBoolean) return (bool)value;
            if (value.IsInt) return (int)value;
            if (value.IsLong) return (long)value;
            if (value.IsDouble) return (double)value;
            return value.ToJson();
        }
    }
}

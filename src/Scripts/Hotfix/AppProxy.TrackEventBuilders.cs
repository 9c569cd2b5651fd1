using LitJson;
using Newtonsoft.Json;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The track-event builders that the C++ hardware IDE calls in longer forms: one with the
    /// run's course context, one with any object as event info.
    /// </summary>
    public partial class AppProxy
    {
        /// <summary>
        /// As <see cref="BuildTrackU3DData(string, string, int)"/>, with the retry count and the
        /// course, session, level and unit of the run added to the event's properties.
        /// </summary>
        public JsonData BuildTrackU3DData(string eventType, string eventInfo, int res, int retryTimes,
            object courseId, object sessionId, string courseName, object levelId, object extra1,
            object extra2, string unitName, object courseMode)
        {
            JsonData eventList = BuildTrackU3DData(eventType, eventInfo, res);
            JsonData properties = eventList[0];
            properties["retry_times"] = retryTimes;
            properties["course_id"] = courseId?.ToString() ?? string.Empty;
            properties["session_id"] = sessionId?.ToString() ?? string.Empty;
            properties["course_name"] = courseName ?? string.Empty;
            properties["level_id"] = levelId?.ToString() ?? string.Empty;
            if (extra1 != null)
            {
                properties["extra1"] = extra1.ToString();
            }
            if (extra2 != null)
            {
                properties["extra2"] = extra2.ToString();
            }
            properties["unit_name"] = unitName ?? string.Empty;
            properties["course_mode"] = courseMode?.ToString() ?? string.Empty;
            return eventList;
        }

        /// <summary>
        /// As <see cref="BuildTrackU3DData(string, JsonData, int)"/>, with any object (e.g. an
        /// anonymous one) as event info, turned into JSON first.
        /// </summary>
        public JsonData BuildTrackU3DData(string eventType, object eventInfo, int res = 0)
        {
            JsonData info = eventInfo == null ? null : JsonMapper.ToObject(JsonConvert.SerializeObject(eventInfo));
            return BuildTrackU3DData(eventType, info, res);
        }
    }
}

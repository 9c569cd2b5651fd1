using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Records code-service call events (alarms) to the online log.
    /// </summary>
    public static class CodeCallEventHelper
    {
        /// <summary>The business an event belongs to.</summary>
        public enum CppBusiness
        {
            Common,
        }

        /// <summary>
        /// Records an event of kind <paramref name="eventType"/> with its data, experiment,
        /// business and alarm id.
        /// </summary>
        public static void RegisterEvent(object sender, int eventType, JsonData data, string experimentName,
            object extra, string business, string alarmId)
        {
            IL2Log.LogOnline($"code_call_event type={eventType} exp={experimentName} biz={business} alarm={alarmId} data={(data == null ? "" : data.ToJson())}",
                "CodeCallEventHelper");
        }
    }
}

using LitJson;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Sends the app's own analytics events ("u3d" events): built like
    /// <see cref="AppProxy.BuildTrackU3DData(string, JsonData, int)"/> and queued with the web API's
    /// batches (<see cref="WebAPI.TrackU3D"/>).
    /// </summary>
    public class U3DTracker
    {
        /// <summary>The one tracker.</summary>
        public static U3DTracker Instance { get; } = new U3DTracker();

        /// <summary>Whether events go to the testing environment (kept in step with <see cref="WebAPI.IsTesting"/>).</summary>
        public static bool IsTesting { get; set; }

        /// <summary>
        /// An event list of one event: the app's common fields (once the app's proxy is there),
        /// the type, its details and the result (0: normal).
        /// </summary>
        public static JsonData BuildTrackU3DData(string eventType, JsonData eventInfo, int res = 0)
        {
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.Name) as AppProxy;
            if (appProxy != null)
            {
                return appProxy.BuildTrackU3DData(eventType, eventInfo, res);
            }
            JsonData properties = new JsonData();
            properties["event_type"] = eventType;
            properties["event_info"] = eventInfo;
            properties["event_result"] = res;
            JsonData eventList = new JsonData();
            eventList.SetJsonType(JsonType.Array);
            eventList.Add(properties);
            return eventList;
        }

        /// <summary>Queues the events of <paramref name="eventList"/> to be sent.</summary>
        public void TrackU3D(JsonData eventList)
        {
            WebAPI.Instance.TrackU3D(eventList);
        }
    }
}

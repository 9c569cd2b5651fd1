using LitJson;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The app's event tracker: events go to the API's batched report (<see cref="WebAPI.TrackU3D"/>).
    /// </summary>
    public class U3DTracker
    {
        private static U3DTracker instance;

        public static U3DTracker Instance
        {
            get { return instance ?? (instance = new U3DTracker()); }
        }

        /// <summary>Whether events go to the test environment (kept in step with <see cref="WebAPI.IsTesting"/>).</summary>
        public static bool IsTesting { get; set; }

        /// <summary>An event record of the given type and details, as the app builds them.</summary>
        public static JsonData BuildTrackU3DData(string eventType, JsonData eventInfo, int res = 0)
        {
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            return appProxy != null ? appProxy.BuildTrackU3DData(eventType, eventInfo, res) : null;
        }

        /// <summary>Queues an event record for the report (none for null).</summary>
        public void TrackU3D(JsonData eventJson)
        {
            if (eventJson != null)
            {
                WebAPI.Instance.TrackU3D(eventJson);
            }
        }
    }
}

using System;
using UnityEngine;

namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy
    {
        /// <summary>
        /// Tracks a homework event of the current class: the event's name is
        /// <paramref name="eventId"/>, with the school and class ids beside the common properties.
        /// </summary>
        public void SendHomework(int schoolId, int classId, UniversalEventTrack.Event_ID eventId)
        {
            try
            {
                if (IsDebug) return;
                var props = AppProxyHandle.BuildCommonTrackProperties();
                props["schoolId"] = schoolId;
                props["classId"] = classId;
                SensorsAnalytics.SensorsDataAPI.Track(eventId.ToString(), props);
            }
            catch (Exception)
            {
                Debug.LogError(" " + eventId + " Failed");
            }
        }
    }
}

// Stand-in for the SensorsAnalytics SDK's SensorsDataAPI (the analytics service is not here):
// events, logins and super properties are kept in memory and never sent anywhere; each event is
// written to the console ("[SensorsData] <event> <properties as JSON>"), as the SDK's log does.
using System;
using System.Collections.Generic;

namespace SensorsAnalytics
{
    /// <summary>
    /// The analytics entry point. <see cref="Track(string, Dictionary{string, object})"/> records each
    /// event in <see cref="RecordedEvents"/>; nothing leaves the process.
    /// </summary>
    public static class SensorsDataAPI
    {
        private static readonly object gate = new object();
        private static readonly List<SensorsEvent> events = new List<SensorsEvent>();
        private static readonly Dictionary<string, object> superProperties = new Dictionary<string, object>();
        private static string anonymousId = Guid.NewGuid().ToString("N");
        private static string loginId;

        /// <summary>The server address given to <see cref="Init"/> (kept, never contacted).</summary>
        public static string ServerUrl { get; private set; }

        /// <summary>How many times <see cref="Flush"/> was called.</summary>
        public static int FlushCount { get; private set; }

        /// <summary>A copy of every event recorded so far, oldest first.</summary>
        public static IList<SensorsEvent> RecordedEvents
        {
            get
            {
                lock (gate)
                {
                    return events.ToArray();
                }
            }
        }

        /// <summary>Points the SDK at a server address; the stand-in only remembers it.</summary>
        public static void Init(string serverUrl)
        {
            ServerUrl = serverUrl;
        }

        /// <summary>Records an event without properties.</summary>
        public static void Track(string eventName)
        {
            Track(eventName, null);
        }

        /// <summary>Records an event with a copy of its properties and the super properties.</summary>
        public static void Track(string eventName, Dictionary<string, object> properties)
        {
            Record(eventName, properties);
        }

        /// <summary>Records the app-install event ($AppInstall).</summary>
        public static void TrackAppInstall(Dictionary<string, object> properties, bool disableCallback)
        {
            Record("$AppInstall", properties);
        }

        /// <summary>Uploads pending events: there is no server, so this only counts the call.</summary>
        public static void Flush()
        {
            FlushCount++;
        }

        /// <summary>Sets the login id that later events carry as their distinct id.</summary>
        public static void Login(string id)
        {
            loginId = id;
        }

        /// <summary>Forgets the login id and starts a new anonymous id.</summary>
        public static void Logout()
        {
            loginId = null;
            anonymousId = Guid.NewGuid().ToString("N");
        }

        /// <summary>The login id when logged in, else the anonymous id.</summary>
        public static string DistinctId()
        {
            return string.IsNullOrEmpty(loginId) ? anonymousId : loginId;
        }

        /// <summary>The properties added to every event (a copy).</summary>
        public static Dictionary<string, object> GetSuperProperties()
        {
            lock (gate)
            {
                return new Dictionary<string, object>(superProperties);
            }
        }

        /// <summary>Forgets every recorded event (for tests).</summary>
        public static void ClearRecordedEvents()
        {
            lock (gate)
            {
                events.Clear();
            }
        }

        private static void Record(string eventName, Dictionary<string, object> properties)
        {
            Dictionary<string, object> all;
            lock (gate)
            {
                all = new Dictionary<string, object>(superProperties);
            }
            if (properties != null)
            {
                foreach (KeyValuePair<string, object> p in properties)
                {
                    all[p.Key] = p.Value;
                }
            }
            SensorsEvent e = new SensorsEvent(eventName, DistinctId(), DateTime.UtcNow, all);
            lock (gate)
            {
                events.Add(e);
            }
            UnityEngine.Debug.Log("[SensorsData] " + eventName + " " + Newtonsoft.Json.JsonConvert.SerializeObject(properties ?? new Dictionary<string, object>()));
        }
    }
}

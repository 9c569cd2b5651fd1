// Stand-in for an event of the SensorsAnalytics SDK (the analytics service is not here): one event
// as SensorsDataAPI recorded it in memory.
using System;
using System.Collections.Generic;

namespace SensorsAnalytics
{
    /// <summary>One recorded analytics event.</summary>
    public sealed class SensorsEvent
    {
        public SensorsEvent(string name, string distinctId, DateTime time, Dictionary<string, object> properties)
        {
            Name = name;
            DistinctId = distinctId;
            Time = time;
            Properties = properties;
        }

        /// <summary>The event name given to Track.</summary>
        public string Name { get; private set; }

        /// <summary>The login or anonymous id at the time of the event.</summary>
        public string DistinctId { get; private set; }

        /// <summary>When the event was recorded (UTC).</summary>
        public DateTime Time { get; private set; }

        /// <summary>The super properties and the event's own properties.</summary>
        public Dictionary<string, object> Properties { get; private set; }
    }
}

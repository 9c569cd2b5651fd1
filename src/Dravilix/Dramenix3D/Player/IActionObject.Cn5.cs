using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Dravilix.Morton3D.Player
{
    public partial interface IActionObject
    {
        /// <summary>Least time between two tracked module actions of one object.</summary>
        static readonly TimeSpan ActionThrottle = TimeSpan.FromSeconds(1);

        private static readonly ConditionalWeakTable<IActionObject, StrongBox<DateTime>> LastActionTimes =
            new ConditionalWeakTable<IActionObject, StrongBox<DateTime>>();

        /// <summary>
        /// Whether an action of this object may be tracked now: true at most once per
        /// <see cref="ActionThrottle"/>; a true answer starts the next wait.
        /// </summary>
        bool CheckForThrottle()
        {
            StrongBox<DateTime> last = LastActionTimes.GetValue(this, _ => new StrongBox<DateTime>(DateTime.MinValue));
            DateTime now = DateTime.UtcNow;
            if (now - last.Value < ActionThrottle)
            {
                return false;
            }
            last.Value = now;
            return true;
        }

        /// <summary>Tracks one action of the learner on this object.</summary>
        void TrackModuleActionEvent(string type, string action, string code, string data)
        {
            var properties = new Dictionary<string, object>
            {
                ["type"] = type,
                ["action"] = action,
                ["code"] = code,
                ["data"] = data,
                ["source_id"] = SourceId,
                ["business_key"] = BusinessKey,
            };
            SensorsAnalytics.SensorsDataAPI.Track("module_action_event", properties);
        }
    }
}

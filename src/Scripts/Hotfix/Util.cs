using System;
using Dravilix.Morton3D.Player;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>Small helpers of the code IDEs: texts by key and commit kinds by name.</summary>
    public static class Util
    {

        /// <summary>
        /// The commit kind named <paramref name="name"/> (e.g. "Save"), or None when no kind has
        /// that name.
        /// </summary>
        public static EventBuilder.EventType GetEventBuilderEnumByString(string name)
        {
            EventBuilder.EventType eventType;
            if (!string.IsNullOrEmpty(name) && Enum.TryParse(name, false, out eventType))
            {
                return eventType;
            }
            return EventBuilder.EventType.None;
        }
    }
}

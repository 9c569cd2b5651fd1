/*
 * A value type that pairs an action id string with a dictionary of extra values keyed by string.
 */
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public struct QuestActionParams
    {
        public string ActionId { get; set; }
        
        public Dictionary<string, object> Extra { get; set; }
    }
}

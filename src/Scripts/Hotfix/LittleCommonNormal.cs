using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The learner's saved answers of the little-code lessons, by unit id.
    /// </summary>
    public static class LittleCommonNormal
    {
        /// <summary>The answers collected for each unit.</summary>
        public static Dictionary<int, JsonData> CollectAnswerMapDict { get; } = new Dictionary<int, JsonData>();

        /// <summary>The answers last sent for each unit.</summary>
        public static Dictionary<int, JsonData> LastAnswerMapDict { get; } = new Dictionary<int, JsonData>();
    }
}

using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Holds what the analytics events need to know about the app's state, such as the VIP
    /// entries of the subjects.
    /// </summary>
    public static class SensorsAnalyticsAgent
    {
        private static Dictionary<int, VIPEntryItem> _vipEntryConfigs = new Dictionary<int, VIPEntryItem>();

        /// <summary>Replaces the VIP entries with those just received (null clears them).</summary>
        public static void SetVIPEntryConfigs(Dictionary<int, VIPEntryItem> configs)
        {
            _vipEntryConfigs = configs ?? new Dictionary<int, VIPEntryItem>();
        }
    }
}

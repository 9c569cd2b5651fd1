using UnityEngine;

namespace Scripts.Application.Settings
{
    /// <summary>
    /// The learner's local settings on this device, kept in the player prefs.
    /// </summary>
    public class SettingsManager
    {
        private static SettingsManager s_inst;

        /// <summary>The single instance.</summary>
        public static SettingsManager Inst
        {
            get
            {
                if (s_inst == null)
                {
                    s_inst = new SettingsManager();
                }
                return s_inst;
            }
        }

        /// <summary>The switch under the key, or the default when it was never set (stored as
        /// 1 or 0).</summary>
        public bool GetBool(string key, bool defaultValue)
        {
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
        }
    }
}

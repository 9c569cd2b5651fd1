// Stand-in for the SensorsAnalyticsSDK manager of the analytics plugin (the analytics service is
// not here): holds the current scene name that the plugin's events would carry.
namespace SensorsAnalyticsSDK
{
    /// <summary>The plugin's manager singleton.</summary>
    public sealed class SensorsDataAnalyticsManager
    {
        private static readonly SensorsDataAnalyticsManager instance = new SensorsDataAnalyticsManager();

        /// <summary>The single manager.</summary>
        public static SensorsDataAnalyticsManager get()
        {
            return instance;
        }

        /// <summary>The scene name that later events are tagged with.</summary>
        public string SqScene { get; set; }
    }
}

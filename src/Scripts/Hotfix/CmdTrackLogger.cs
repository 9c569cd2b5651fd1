using SensorsAnalytics;

namespace Scripts.Hotfix
{
    /// <summary>Tracks a command event (a sensors analytics event name) and logs it to the online log.</summary>
    public static class CmdTrackLogger
    {
        public static void Track(string eventName)
        {
            SensorsDataAPI.Track(eventName);
            IL2Log.LogOnline("track " + eventName, "CmdTrackLogger");
        }
    }
}

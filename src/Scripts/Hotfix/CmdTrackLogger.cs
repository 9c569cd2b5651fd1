namespace Scripts.Hotfix
{
    /// <summary>Logs a command-track event to the online log.</summary>
    public static class CmdTrackLogger
    {
        public static void Track(string eventName)
        {
            IL2Log.LogOnline("track " + eventName, "CmdTrackLogger");
        }
    }
}

namespace Scripts.Hotfix
{
    /// <summary>Log lines of the course player, written to the engine's log.</summary>
    public static class DravilixLogger
    {
        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
}

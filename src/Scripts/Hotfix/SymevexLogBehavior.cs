namespace Scripts.Hotfix
{
    /// <summary>Writes the live lessons' error lines to the log, marked as theirs.</summary>
    public static class SymevexLogBehavior
    {
        /// <summary>Logs <paramref name="message"/> as an error of the live lessons.</summary>
        public static void Log_SymevexLog_Error(string message)
        {
            UnityEngine.Debug.LogError("[SymevexLog] " + message);
        }
    }
}

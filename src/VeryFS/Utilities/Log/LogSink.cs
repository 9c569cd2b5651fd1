namespace VeryFS.Utilities.Log
{
    /// <summary>
    /// Where the framework's loggers write: the engine console (UnityEngine.Debug), warnings as
    /// warnings and errors and worse as errors.
    /// </summary>
    internal static class LogSink
    {
        public static void Write(LogLevel level, string line)
        {
            if (level >= LogLevel.Error)
            {
                UnityEngine.Debug.LogError(line);
            }
            else if (level == LogLevel.Warn)
            {
                UnityEngine.Debug.LogWarning(line);
            }
            else
            {
                UnityEngine.Debug.Log(line);
            }
        }
    }
}

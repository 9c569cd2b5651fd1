namespace VeryFS.Utilities.Log
{
    /// <summary>The severity of a log message, lowest first; Off silences a logger.</summary>
    public enum LogLevel
    {
        Trace = 0,
        Debug = 1,
        Info = 2,
        Warn = 3,
        Error = 4,
        Fatal = 5,
        Off = 6,
    }
}

using VeryFS.Utilities.Log;

/// <summary>
/// The hot-update code's short log calls, each with an optional tag that names the caller. The
/// "online" calls are the lines meant for the remote log collection: like every line they go to
/// the console and so into the game log (<see cref="VeryFS.Utilities.Logger.GetGameLog"/>), which
/// the app's log upload sends to its server. Lives in the global namespace, as its callers name
/// it (<c>global::IL2Log</c>).
/// </summary>
public static class IL2Log
{
    private static Logger _logger;

    /// <summary>Whether the C++ IDE writes its extra remote log lines (off unless switched on).</summary>
    public static bool EnableHCOnlineLog = false;

    private static Logger Logger
    {
        get { return _logger ?? (_logger = LogManager.GetLogger("IL2Log")); }
    }

    public static void Log(string message, string tag = null)
    {
        Logger.Info(Line(message, tag));
    }

    /// <summary>A warning that heads a report (written as a warning).</summary>
    public static void LogWaringTitle(string message, string tag = null)
    {
        Logger.Warn(Line(message, tag));
    }

    public static void LogError(string message, string tag = null)
    {
        Logger.Error(Line(message, tag));
    }

    /// <summary>An error built from a format and its arguments.</summary>
    public static void LogErrorFormat(string format, params object[] args)
    {
        Logger.Error(format, args);
    }

    /// <summary>An exception's message (written as an error).</summary>
    public static void LogExcept(string message, string tag = null)
    {
        Logger.Error(Line(message, tag));
    }

    /// <summary>A line meant for the remote log as well as the local one.</summary>
    public static void LogOnline(string message, string tag = null)
    {
        Logger.Info(Line(message, tag));
    }

    /// <summary>A tagged line meant for the remote log as well as the local one.</summary>
    public static void LogOnlineTag(string message, string tag = null)
    {
        Logger.Info(Line(message, tag));
    }

    private static string Line(string message, string tag)
    {
        return string.IsNullOrEmpty(tag) ? message : "[" + tag + "] " + message;
    }
}

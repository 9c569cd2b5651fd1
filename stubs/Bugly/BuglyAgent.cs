// Stand-in for the Bugly crash-reporting SDK's BuglyAgent (the SDK is not here): reported
// exceptions are written to the console instead of being sent.
using System;

/// <summary>The crash reporter's entry point.</summary>
public static class BuglyAgent
{
    /// <summary>Reports a caught exception under a message (here: writes both to the console).</summary>
    public static void ReportException(Exception e, string message)
    {
        UnityEngine.Debug.LogError("[Bugly] " + message + ": " + e);
    }
}

/*
 * Static logging facade for the Morton category. Each Trace, Debug, Info, Warn, Error, Fatal and
 * Write call checks LogManager.IsInitialized at call time. It sends the message to a lazily
 * fetched named logger when that is true, or to UnityEngine.Debug when it is not. Because the
 * check runs on every call, messages logged before the log system starts still reach the Unity
 * console, and the same call site moves to the logger once initialization completes. The
 * Is*Enabled members skip that check and always read the logger.
 */
using System;

namespace Dravilix.Morton3D.Runtime
{
    public static class MortonLog
    {
        /// <summary>
        /// Cached logger; null until the Logger property is first read.
        /// </summary>
        private static VeryFS.Utilities.Log.Logger sLogger;
        /// <summary>
        /// The logging methods read this only after IsInitialized is true, so their first lookup
        /// happens once the log system is up; the Is*Enabled members read it without that check.
        /// </summary>
        private static VeryFS.Utilities.Log.Logger Logger
        {
            get
            {
                // Looks up the logger named "Morton" once and keeps it; if the lookup returned
                // null, the next read would ask again.
                return sLogger = sLogger ?? VeryFS.Utilities.Log.LogManager.GetLogger("Morton");
            }
        }

        /// <summary>
        /// Asks the logger directly, with no fallback when LogManager is not initialized.
        /// </summary>
        public static bool IsEnabled(VeryFS.Utilities.Log.LogLevel level)
        {
            return Logger.IsEnabled(level);
        }

        /// <summary>
        /// Each of these six properties reads one flag of the logger; none of them has a Unity
        /// fallback.
        /// </summary>
        public static bool IsTraceEnabled
        {
            get { return Logger.IsTraceEnabled; }
        }

        public static bool IsDebugEnabled
        {
            get { return Logger.IsDebugEnabled; }
        }

        public static bool IsInfoEnabled
        {
            get { return Logger.IsInfoEnabled; }
        }

        public static bool IsWarnEnabled
        {
            get { return Logger.IsWarnEnabled; }
        }

        public static bool IsErrorEnabled
        {
            get { return Logger.IsErrorEnabled; }
        }

        public static bool IsFatalEnabled
        {
            get { return Logger.IsFatalEnabled; }
        }

        #region editor LogManager
        /// <summary>
        /// DebuggerHidden keeps the debugger from stepping into or stopping inside these wrappers,
        /// so breaks land at the caller.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Trace(object message)
        {
            // In the fallback, Trace, Debug and Info all go to Debug.Log, so the Unity console
            // does not tell these three levels apart.
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Trace(message);
            else
                UnityEngine.Debug.Log(message);
        }

        /// <summary>
        /// The argument overloads pass the format string and values to the logger unformatted. The
        /// fallback formats them with LogFormat using composite placeholders; for example, ("Loaded
        /// {0}", "intro") prints "Loaded intro".
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Trace(string message, object arg1)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Trace(message, arg1);
            else
                UnityEngine.Debug.LogFormat(message, arg1);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Trace(string message, object arg1, object arg2)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Trace(message, arg1, arg2);
            else
                UnityEngine.Debug.LogFormat(message, arg1, arg2);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Trace(string message, object arg1, object arg2, object arg3)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Trace(message, arg1, arg2, arg3);
            else
                UnityEngine.Debug.LogFormat(message, arg1, arg2, arg3);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Trace(string message, object arg1, object arg2, object arg3, object arg4)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Trace(message, arg1, arg2, arg3, arg4);
            else
                UnityEngine.Debug.LogFormat(message, arg1, arg2, arg3, arg4);
        }

        /// <summary>
        /// Five arguments is the largest fixed overload; more values need the params form of Write.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Trace(string message, object arg1, object arg2, object arg3, object arg4, object arg5)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Trace(message, arg1, arg2, arg3, arg4, arg5);
            else
                UnityEngine.Debug.LogFormat(message, arg1, arg2, arg3, arg4, arg5);
        }

        /// <summary>
        /// These Debug methods sit in a class that also calls UnityEngine.Debug, so the fallback
        /// names the Unity class in full rather than resolving to MortonLog.Debug itself.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Debug(object message)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Debug(message);
            else
                UnityEngine.Debug.Log(message);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Debug(string message, object arg1)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Debug(message, arg1);
            else
                UnityEngine.Debug.LogFormat(message, arg1);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Debug(string message, object arg1, object arg2)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Debug(message, arg1, arg2);
            else
                UnityEngine.Debug.LogFormat(message, arg1, arg2);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Debug(string message, object arg1, object arg2, object arg3)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Debug(message, arg1, arg2, arg3);
            else
                UnityEngine.Debug.LogFormat(message, arg1, arg2, arg3);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Debug(string message, object arg1, object arg2, object arg3, object arg4)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Debug(message, arg1, arg2, arg3, arg4);
            else
                UnityEngine.Debug.LogFormat(message, arg1, arg2, arg3, arg4);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Debug(string message, object arg1, object arg2, object arg3, object arg4, object arg5)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Debug(message, arg1, arg2, arg3, arg4, arg5);
            else
                UnityEngine.Debug.LogFormat(message, arg1, arg2, arg3, arg4, arg5);
        }

        /// <summary>
        /// Info has the same shape: the logger when initialized, plain Debug.Log otherwise.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Info(object message)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Info(message);
            else
                UnityEngine.Debug.Log(message);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Info(string message, object arg1)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Info(message, arg1);
            else
                UnityEngine.Debug.LogFormat(message, arg1);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Info(string message, object arg1, object arg2)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Info(message, arg1, arg2);
            else
                UnityEngine.Debug.LogFormat(message, arg1, arg2);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Info(string message, object arg1, object arg2, object arg3)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Info(message, arg1, arg2, arg3);
            else
                UnityEngine.Debug.LogFormat(message, arg1, arg2, arg3);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Info(string message, object arg1, object arg2, object arg3, object arg4)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Info(message, arg1, arg2, arg3, arg4);
            else
                UnityEngine.Debug.LogFormat(message, arg1, arg2, arg3, arg4);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Info(string message, object arg1, object arg2, object arg3, object arg4, object arg5)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Info(message, arg1, arg2, arg3, arg4, arg5);
            else
                UnityEngine.Debug.LogFormat(message, arg1, arg2, arg3, arg4, arg5);
        }

        /// <summary>
        /// Warn is the only level whose fallback uses LogWarning, so it shows as a warning in the
        /// Unity console.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Warn(object message)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Warn(message);
            else
                UnityEngine.Debug.LogWarning(message);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Warn(string message, object arg1)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Warn(message, arg1);
            else
                UnityEngine.Debug.LogWarningFormat(message, arg1);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Warn(string message, object arg1, object arg2)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Warn(message, arg1, arg2);
            else
                UnityEngine.Debug.LogWarningFormat(message, arg1, arg2);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Warn(string message, object arg1, object arg2, object arg3)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Warn(message, arg1, arg2, arg3);
            else
                UnityEngine.Debug.LogWarningFormat(message, arg1, arg2, arg3);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Warn(string message, object arg1, object arg2, object arg3, object arg4)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Warn(message, arg1, arg2, arg3, arg4);
            else
                UnityEngine.Debug.LogWarningFormat(message, arg1, arg2, arg3, arg4);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Warn(string message, object arg1, object arg2, object arg3, object arg4, object arg5)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Warn(message, arg1, arg2, arg3, arg4, arg5);
            else
                UnityEngine.Debug.LogWarningFormat(message, arg1, arg2, arg3, arg4, arg5);
        }

        /// <summary>
        /// Error falls back to LogError, and its argument overloads to LogErrorFormat.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Error(object message)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Error(message);
            else
                UnityEngine.Debug.LogError(message);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Error(string message, object arg1)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Error(message, arg1);
            else
                UnityEngine.Debug.LogErrorFormat(message, arg1);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Error(string message, object arg1, object arg2)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Error(message, arg1, arg2);
            else
                UnityEngine.Debug.LogErrorFormat(message, arg1, arg2);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Error(string message, object arg1, object arg2, object arg3)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Error(message, arg1, arg2, arg3);
            else
                UnityEngine.Debug.LogErrorFormat(message, arg1, arg2, arg3);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Error(string message, object arg1, object arg2, object arg3, object arg4)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Error(message, arg1, arg2, arg3, arg4);
            else
                UnityEngine.Debug.LogErrorFormat(message, arg1, arg2, arg3, arg4);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Error(string message, object arg1, object arg2, object arg3, object arg4, object arg5)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Error(message, arg1, arg2, arg3, arg4, arg5);
            else
                UnityEngine.Debug.LogErrorFormat(message, arg1, arg2, arg3, arg4, arg5);
        }

        /// <summary>
        /// Fatal has no separate Unity severity and shares LogError with Error in the fallback.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Fatal(object message)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Fatal(message);
            else
                UnityEngine.Debug.LogError(message);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Fatal(string message, object arg1)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Fatal(message, arg1);
            else
                UnityEngine.Debug.LogErrorFormat(message, arg1);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Fatal(string message, object arg1, object arg2)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Fatal(message, arg1, arg2);
            else
                UnityEngine.Debug.LogErrorFormat(message, arg1, arg2);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Fatal(string message, object arg1, object arg2, object arg3)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Fatal(message, arg1, arg2, arg3);
            else
                UnityEngine.Debug.LogErrorFormat(message, arg1, arg2, arg3);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Fatal(string message, object arg1, object arg2, object arg3, object arg4)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Fatal(message, arg1, arg2, arg3, arg4);
            else
                UnityEngine.Debug.LogErrorFormat(message, arg1, arg2, arg3, arg4);
        }

        [System.Diagnostics.DebuggerHidden]
        public static void Fatal(string message, object arg1, object arg2, object arg3, object arg4, object arg5)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Fatal(message, arg1, arg2, arg3, arg4, arg5);
            else
                UnityEngine.Debug.LogErrorFormat(message, arg1, arg2, arg3, arg4, arg5);
        }

        /// <summary>
        /// The level reaches only the logger. The fallback always uses Debug.Log, so a Write at an
        /// error level before initialization shows as a plain message.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Write(VeryFS.Utilities.Log.LogLevel level, string message)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized)
            {
                Logger.Log(level, message);
            }
            else
            {
                UnityEngine.Debug.Log(message);
            }
        }

        /// <summary>
        /// The params array goes to the logger as one array and is expanded into LogFormat in the
        /// fallback. This removes the five-value limit of the level methods.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Write(VeryFS.Utilities.Log.LogLevel level, string message, params object[] args)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized)
            {
                Logger.Log(level, message, args);
            }
            else
            {
                UnityEngine.Debug.LogFormat(message, args);
            }
        }

        /// <summary>
        /// In the fallback the exception is appended after a colon and always logged with LogError,
        /// whatever the level. For example, "Save failed" with an IOException prints "Save failed:
        /// " followed by the exception's ToString text.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Write(VeryFS.Utilities.Log.LogLevel level, Exception exception, string message)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Log(level, exception, message);
            else
                UnityEngine.Debug.LogError($"{message}: {exception}");
        }

        /// <summary>
        /// The logger receives level, exception, message and args as separate values; only the
        /// fallback joins them into one string.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Write(VeryFS.Utilities.Log.LogLevel level, Exception exception, string message, params object[] args)
        {
            if (VeryFS.Utilities.Log.LogManager.IsInitialized) 
                Logger.Log(level, exception, message, args);
            else
            {
                // Formatting runs before the exception text is joined, so braces inside the
                // exception text are never read as placeholders. For example, "Load {0} failed"
                // with "a.png" becomes "Load a.png failed: " plus the exception.
                message = string.Format(message, args);
                UnityEngine.Debug.LogError($"{message}: {exception}");
            }
        }
        #endregion
    }
}

/*
 * Routes logging from the hotfix scripts to one named logger from VeryFS.Utilities.Log, which is
 * created on first use and then kept in a static field. The level checks, the per-level methods
 * with up to five arguments and the Write overloads all pass their input to that logger unchanged,
 * so any filtering by level and any formatting happen there. LogTrack and LogTrackError skip that
 * logger and write straight to the Unity console with an "[AppTrack]" prefix, and no level check
 * is made for them here. No setup call is needed before using any member.
 */
using System;
using VeryFS.Utilities.Log;

namespace Scripts.Hotfix
{
    public static class HotLog
    {
        /// <summary>
        /// Holds the cached logger. It stays null until the first member that reads the Logger
        /// property runs.
        /// </summary>
        static Logger sLogger;
        static Logger Logger {
            // On first access, ?? finds the field null, asks LogManager for the logger named
            // "Scripts.Hotfix" and stores it. Every later access returns the stored instance
            // without calling GetLogger again.
            get{ return sLogger ?? (sLogger = LogManager.GetLogger ("Scripts.Hotfix")); }
        }

        // 判断日志是否可以输出
        public static bool IsEnabled (LogLevel level)
        {
            // Lets a caller skip building a costly message when the logger would drop that level
            // anyway.
            return Logger.IsEnabled (level);
        }

        /// <summary>
        /// Like every Is*Enabled property below, this reads through Logger, so checking a level is
        /// enough to create and cache the logger.
        /// </summary>
        public static bool IsTraceEnabled
        {
            get{ return Logger.IsTraceEnabled; }
        }

        public static bool IsDebugEnabled {
            get{ return Logger.IsDebugEnabled; }
        }

        public static bool IsInfoEnabled {
            get{ return Logger.IsInfoEnabled; }
        }

        public static bool IsWarnEnabled {
            get{ return Logger.IsWarnEnabled; }
        }

        public static bool IsErrorEnabled {
            get{ return Logger.IsErrorEnabled; }
        }

        public static bool IsFatalEnabled {
            get{ return Logger.IsFatalEnabled; }
        }

        /// <summary>
        /// DebuggerHidden keeps the debugger from stopping inside these one-line wrappers. Every
        /// per-level and Write method below carries it; the LogTrack methods do not.
        /// </summary>
        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Trace (object message)
        {
            // The object overload passes the message as it is. Turning it into text is left to
            // Logger.
            Logger.Trace (message);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Trace (string message, object arg1)
        {
            // The format string and its arguments go to Logger as separate parameters. Any
            // substitution of the arguments, and whether it happens at all for a disabled level,
            // is decided there.
            Logger.Trace (message, arg1);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Trace (string message, object arg1, object arg2)
        {
            Logger.Trace (message, arg1, arg2);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Trace (string message, object arg1, object arg2, object arg3)
        {
            Logger.Trace (message, arg1, arg2, arg3);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Trace (string message, object arg1, object arg2, object arg3, object arg4)
        {
            Logger.Trace (message, arg1, arg2, arg3, arg4);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Trace (string message, object arg1, object arg2, object arg3, object arg4, object arg5)
        {
            // Five arguments is the widest fixed overload at every level. More arguments need
            // Write with its params array.
            Logger.Trace (message, arg1, arg2, arg3, arg4, arg5);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Debug (object message)
        {
            // Same pattern as Trace, at Debug level. The message object is passed through
            // unchanged.
            Logger.Debug (message);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Debug (string message, object arg1)
        {
            Logger.Debug (message, arg1);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Debug (string message, object arg1, object arg2)
        {
            Logger.Debug (message, arg1, arg2);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Debug (string message, object arg1, object arg2, object arg3)
        {
            Logger.Debug (message, arg1, arg2, arg3);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Debug (string message, object arg1, object arg2, object arg3, object arg4)
        {
            Logger.Debug (message, arg1, arg2, arg3, arg4);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Debug (string message, object arg1, object arg2, object arg3, object arg4, object arg5)
        {
            Logger.Debug (message, arg1, arg2, arg3, arg4, arg5);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Info (object message)
        {
            // Same pattern as Trace, at Info level.
            Logger.Info (message);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Info (string message, object arg1)
        {
            Logger.Info (message, arg1);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Info (string message, object arg1, object arg2)
        {
            Logger.Info (message, arg1, arg2);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Info (string message, object arg1, object arg2, object arg3)
        {
            Logger.Info (message, arg1, arg2, arg3);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Info (string message, object arg1, object arg2, object arg3, object arg4)
        {
            Logger.Info (message, arg1, arg2, arg3, arg4);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Info (string message, object arg1, object arg2, object arg3, object arg4, object arg5)
        {
            Logger.Info (message, arg1, arg2, arg3, arg4, arg5);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Warn (object message)
        {
            // Same pattern as Trace, at Warn level.
            Logger.Warn (message);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Warn (string message, object arg1)
        {
            Logger.Warn (message, arg1);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Warn (string message, object arg1, object arg2)
        {
            Logger.Warn (message, arg1, arg2);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Warn (string message, object arg1, object arg2, object arg3)
        {
            Logger.Warn (message, arg1, arg2, arg3);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Warn (string message, object arg1, object arg2, object arg3, object arg4)
        {
            Logger.Warn (message, arg1, arg2, arg3, arg4);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Warn (string message, object arg1, object arg2, object arg3, object arg4, object arg5)
        {
            Logger.Warn (message, arg1, arg2, arg3, arg4, arg5);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Error (object message)
        {
            // Same pattern as Trace, at Error level. No overload here takes an Exception, so use
            // the Write overloads to log one.
            Logger.Error (message);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Error (string message, object arg1)
        {
            Logger.Error (message, arg1);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Error (string message, object arg1, object arg2)
        {
            Logger.Error (message, arg1, arg2);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Error (string message, object arg1, object arg2, object arg3)
        {
            Logger.Error (message, arg1, arg2, arg3);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Error (string message, object arg1, object arg2, object arg3, object arg4)
        {
            Logger.Error (message, arg1, arg2, arg3, arg4);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Error (string message, object arg1, object arg2, object arg3, object arg4, object arg5)
        {
            Logger.Error (message, arg1, arg2, arg3, arg4, arg5);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Fatal (object message)
        {
            // Same pattern as Trace, at Fatal level.
            Logger.Fatal (message);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Fatal (string message, object arg1)
        {
            Logger.Fatal (message, arg1);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Fatal (string message, object arg1, object arg2)
        {
            Logger.Fatal (message, arg1, arg2);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Fatal (string message, object arg1, object arg2, object arg3)
        {
            Logger.Fatal (message, arg1, arg2, arg3);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Fatal (string message, object arg1, object arg2, object arg3, object arg4)
        {
            Logger.Fatal (message, arg1, arg2, arg3, arg4);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Fatal (string message, object arg1, object arg2, object arg3, object arg4, object arg5)
        {
            Logger.Fatal (message, arg1, arg2, arg3, arg4, arg5);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Write (LogLevel level, string message)
        {
            // Write takes the level as a value, for callers that pick the level at run time.
            Logger.Log (level, message);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Write (LogLevel level, string message, params object[] args)
        {
            // The args array is passed on as one array. A call such as Write(level, "x") with no
            // extra arguments binds to the overload above, because C# prefers the non-expanded
            // form over an empty params expansion.
            Logger.Log (level, message, args);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Write (LogLevel level, Exception exception, string message)
        {
            // Passes the exception to Logger separately from the message text, so Logger decides
            // how to render it.
            Logger.Log (level, exception, message);
        }

        [System.Diagnostics.DebuggerHiddenAttribute ()]
        public static void Write (LogLevel level, Exception exception, string message, params object[] args)
        {
            // This is the only overload that combines an exception, a format string and any number
            // of arguments.
            Logger.Log (level, exception, message, args);
        }

        /// <summary>
        /// Track方式打印日志
        /// </summary>
        /// <param name="tag">日志Tag</param>
        /// <param name="arg1">参数1</param>
        public static void LogTrack(string tag, string arg1)
        {
            // Unity formats this with string.Format. For example, LogTrack("login", "ok") prints
            // "[AppTrack]-login:ok", and a null argument is rendered as empty text.
            UnityEngine.Debug.LogFormat("[AppTrack]-{0}:{1}", tag, arg1);
        }

        /// <summary>
        /// Track方式打印日志
        /// </summary>
        /// <param name="tag">日志Tag</param>
        /// <param name="arg1">参数1</param>
        /// <param name="arg2">参数2</param>
        public static void LogTrack(string tag, string arg1, string arg2)
        {
            // Arguments are joined with commas and not escaped. With "shop", "buy" and "3" the
            // line is "[AppTrack]-shop:buy,3", and a comma inside an argument looks the same as a
            // separator.
            UnityEngine.Debug.LogFormat("[AppTrack]-{0}:{1},{2}", tag, arg1, arg2);
        }

        /// <summary>
        /// Track方式打印日志
        /// </summary>
        /// <param name="tag">日志Tag</param>
        /// <param name="arg1">参数1</param>
        /// <param name="arg2">参数2</param>
        /// <param name="arg3">参数3</param>
        public static void LogTrack(string tag, string arg1, string arg2, string arg3)
        {
            // With "a", "1", "2" and "3" the output is "[AppTrack]-a:1,2,3". The tag is always
            // followed by a colon and the arguments by commas.
            UnityEngine.Debug.LogFormat("[AppTrack]-{0}:{1},{2},{3}", tag, arg1, arg2, arg3);
        }

        /// <summary>
        /// Track方式打印日志
        /// </summary>
        /// <param name="tag">日志Tag</param>
        /// <param name="arg1">参数1</param>
        /// <param name="arg2">参数2</param>
        /// <param name="arg3">参数3</param>
        /// <param name="arg4">参数4</param>
        public static void LogTrack(string tag, string arg1, string arg2, string arg3, string arg4)
        {
            // Four arguments is the most any LogTrack overload accepts. There is no params form.
            UnityEngine.Debug.LogFormat("[AppTrack]-{0}:{1},{2},{3},{4}", tag, arg1, arg2, arg3, arg4);
        }

        /// <summary>
        /// Track方式打印错误日志
        /// </summary>
        /// <param name="tag">日志Tag</param>
        /// <param name="arg1">参数1</param>
        public static void LogTrackError(string tag, string arg1)
        {
            // Same text layout as LogTrack, but sent through LogErrorFormat, so the Unity console
            // flags the line as an error.
            UnityEngine.Debug.LogErrorFormat("[AppTrack]-{0}:{1}", tag, arg1);
        }

        /// <summary>
        /// Track方式打印错误日志
        /// </summary>
        /// <param name="tag">日志Tag</param>
        /// <param name="arg1">参数1</param>
        /// <param name="arg2">参数2</param>
        public static void LogTrackError(string tag, string arg1, string arg2)
        {
            // With "pay", "fail" and "timeout" the error line reads "[AppTrack]-pay:fail,timeout".
            UnityEngine.Debug.LogErrorFormat("[AppTrack]-{0}:{1},{2}", tag, arg1, arg2);
        }

        /// <summary>
        /// Track方式打印错误日志
        /// </summary>
        /// <param name="tag">日志Tag</param>
        /// <param name="arg1">参数1</param>
        /// <param name="arg2">参数2</param>
        /// <param name="arg3">参数3</param>
        public static void LogTrackError(string tag, string arg1, string arg2, string arg3)
        {
            // Arguments are comma-joined without escaping, as in LogTrack, and null arguments
            // become empty text.
            UnityEngine.Debug.LogErrorFormat("[AppTrack]-{0}:{1},{2},{3}", tag, arg1, arg2, arg3);
        }

        /// <summary>
        /// Track方式打印错误日志
        /// </summary>
        /// <param name="tag">日志Tag</param>
        /// <param name="arg1">参数1</param>
        /// <param name="arg2">参数2</param>
        /// <param name="arg3">参数3</param>
        /// <param name="arg4">参数4</param>
        public static void LogTrackError(string tag, string arg1, string arg2, string arg3, string arg4)
        {
            // The widest error form, with four arguments, mirroring the widest LogTrack overload.
            UnityEngine.Debug.LogErrorFormat("[AppTrack]-{0}:{1},{2},{3},{4}", tag, arg1, arg2, arg3, arg4);
        }
    }
}

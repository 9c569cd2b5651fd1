// Stand-in for Unity's UnityEngine.Debug (the engine is not here): log messages go to the console
// (warnings and errors to standard error), each line tagged with its level.
using System;

namespace UnityEngine
{
    /// <summary>Logging to the console.</summary>
    public static class Debug
    {
        private static readonly object writeLock = new object();

        /// <summary>Raised for every message written (the host may show or collect them).</summary>
        public static event Action<string, string, LogType> MessageLogged;

        private static string Text(object message)
        {
            if (message == null)
            {
                return "Null";
            }
            return message.ToString();
        }

        private static void Write(LogType type, string text, string stackTrace)
        {
            lock (writeLock)
            {
                switch (type)
                {
                    case LogType.Log:
                        Console.Out.WriteLine("[Log] " + text);
                        break;
                    case LogType.Warning:
                        Console.Error.WriteLine("[Warning] " + text);
                        break;
                    case LogType.Assert:
                        Console.Error.WriteLine("[Assert] " + text);
                        break;
                    case LogType.Exception:
                        Console.Error.WriteLine("[Exception] " + text);
                        if (!string.IsNullOrEmpty(stackTrace))
                        {
                            Console.Error.WriteLine(stackTrace);
                        }
                        break;
                    default:
                        Console.Error.WriteLine("[Error] " + text);
                        break;
                }
            }
            Action<string, string, LogType> handler = MessageLogged;
            if (handler != null)
            {
                handler(text, stackTrace ?? string.Empty, type);
            }
            Application.RaiseLogMessage(text, stackTrace ?? string.Empty, type);
        }

        /// <summary>
        /// Plain messages, warnings and errors carry no stack trace here, so MessageLogged and
        /// Application get an empty one. Unity records a stack trace for them by default.
        /// </summary>
        public static void Log(object message) { Write(LogType.Log, Text(message), null); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), null); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), null); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null); }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception == null ? "Null" : exception.GetType().FullName + ": " + exception.Message,
                exception == null ? null : exception.StackTrace);
        }

        public static void LogException(Exception exception, Object context)
        {
            // The context object is ignored here. In the Unity Editor it is the object that gets
            // highlighted when the message is selected.
            LogException(exception);
        }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed", null);
            }
        }
    }

    /// <summary>The kind of a log message.</summary>
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }
}

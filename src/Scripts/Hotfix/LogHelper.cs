using System.Text;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Collects the app's log lines (from the first use on) for the log upload: <see cref="Log"/>
    /// hands out what came since it was last read, and <see cref="HasError"/> tells whether an
    /// error or exception came in the meantime.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object Gate = new object();
        private static readonly StringBuilder Lines = new StringBuilder();
        private static bool hasError;

        static LogHelper()
        {
            UnityEngine.Application.logMessageReceivedThreaded += OnLog;
        }

        /// <summary>The lines logged since the last read (empty when none); reading takes them.</summary>
        public static string Log
        {
            get
            {
                lock (Gate)
                {
                    string text = Lines.ToString();
                    Lines.Clear();
                    hasError = false;
                    return text;
                }
            }
        }

        /// <summary>Whether an error or exception was logged since <see cref="Log"/> was last read.</summary>
        public static bool HasError
        {
            get
            {
                lock (Gate)
                {
                    return hasError;
                }
            }
        }

        private static void OnLog(string condition, string stackTrace, LogType type)
        {
            lock (Gate)
            {
                Lines.Append('[').Append(type).Append("] ").AppendLine(condition);
                if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                {
                    hasError = true;
                    if (!string.IsNullOrEmpty(stackTrace))
                    {
                        Lines.AppendLine(stackTrace);
                    }
                }
            }
        }
    }
}

using System;
using System.Text;
using UnityEngine;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// The framework's log, written through the engine's console. A message with "{0}" places is
    /// formatted with the arguments; otherwise the arguments are appended after it.
    /// </summary>
    public static class Log
    {
        /// <summary>The names of the app's log events, by kind, for <c>VeryFS.Utilities.Log.LogMan</c>.</summary>
        public static class Event
        {
            /// <summary>Events of the app's normal running.</summary>
            public static class Natural
            {
                /// <summary>The web requests and their answers.</summary>
                public const string Requests = "Requests";
            }
        }

        public static void Debug(object message, params object[] args)
        {
            UnityEngine.Debug.Log(Compose(message, args));
        }

        public static void Info(object message, params object[] args)
        {
            UnityEngine.Debug.Log(Compose(message, args));
        }

        public static void Warn(object message, params object[] args)
        {
            UnityEngine.Debug.LogWarning(Compose(message, args));
        }

        public static void Warning(object message, params object[] args)
        {
            UnityEngine.Debug.LogWarning(Compose(message, args));
        }

        public static void Error(object message, params object[] args)
        {
            UnityEngine.Debug.LogError(Compose(message, args));
        }

        /// <summary>Logs an error with <paramref name="message"/> when <paramref name="condition"/> is false.</summary>
        public static void Assert(bool condition, object message = null, params object[] args)
        {
            if (!condition)
            {
                UnityEngine.Debug.LogError("Assertion failed: " + Compose(message, args));
            }
        }

        private static string Compose(object message, object[] args)
        {
            string text = message != null ? message.ToString() : "null";
            if (args == null || args.Length == 0)
            {
                return text;
            }
            if (text.Contains("{0"))
            {
                try
                {
                    return string.Format(text, args);
                }
                catch (FormatException)
                {
                }
            }
            StringBuilder builder = new StringBuilder(text);
            foreach (object arg in args)
            {
                builder.Append(' ').Append(arg != null ? arg.ToString() : "null");
            }
            return builder.ToString();
        }
    }
}

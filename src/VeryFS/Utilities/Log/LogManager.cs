using System;
using System.Collections.Generic;

namespace VeryFS.Utilities.Log
{
    /// <summary>
    /// Hands out one named <see cref="Logger"/> per name. The log system counts as set up once
    /// <see cref="Initialize"/> has run; until then facades such as MortonLog write straight to
    /// the engine console.
    /// </summary>
    public static class LogManager
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, Logger> Loggers = new Dictionary<string, Logger>();
        private static LogLevel _level = LogLevel.Debug;

        /// <summary>Whether <see cref="Initialize"/> has run.</summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>The lowest level that every logger writes.</summary>
        public static LogLevel Level
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>Writes <paramref name="message"/> as an error of the app's default logger.</summary>
        public static void LogError(string message)
        {
            GetLogger(DefaultLoggerName).Error(message);
        }

        /// <summary>Writes an app event (its number and text) as information of the default logger.</summary>
        public static void LogEventy(int eventId, string message)
        {
            GetLogger(DefaultLoggerName).Info("[" + eventId + "] " + message);
        }

        /// <summary>Writes an app event of a source; <paramref name="isError"/> writes it as an error.</summary>
        public static void LogEventy(string message, int eventId, string source, bool isError)
        {
            string line = "[" + eventId + "] " + source + ": " + message;
            if (isError)
            {
                GetLogger(DefaultLoggerName).Error(line);
            }
            else
            {
                GetLogger(DefaultLoggerName).Info(line);
            }
        }

        /// <summary>The name of the logger that the static shortcuts write to.</summary>
        public const string DefaultLoggerName = "App";

        /// <summary>The logger of that name, made on first request.</summary>
        public static Logger GetLogger(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            VeryFS.Utilities.Logger.StartCollecting();
            lock (Gate)
            {
                Logger logger;
                if (!Loggers.TryGetValue(name, out logger))
                {
                    logger = new Logger(name);
                    Loggers.Add(name, logger);
                }
                return logger;
            }
        }
    }
}

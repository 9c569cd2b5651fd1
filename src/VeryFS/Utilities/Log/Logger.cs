/*
 * Filters and formats messages for one named source, then hands each finished line to LogSink
 * together with its level. Every public method funnels into Write, which reads the shared
 * threshold from LogManager on each call, so a change to that threshold applies at once to all
 * loggers. Only code in the same assembly can create instances.
 */
using System;
using System.Globalization;

namespace VeryFS.Utilities.Log
{
    /// <summary>
    /// A named logger: writes messages at or above the <see cref="LogManager.Level"/> as
    /// "[level] name: text" lines, errors and worse to the error stream. A message with format
    /// arguments is formatted with them; one without is written as it is.
    /// </summary>
    public sealed class Logger
    {
        private readonly string _name;

        internal Logger(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        public bool IsEnabled(LogLevel level)
        {
            // Off is never a level at which a message is written, whatever the threshold.
            return level != LogLevel.Off && level >= LogManager.Level;
        }

        /// <summary>
        /// These checks let callers skip building costly messages when the level is filtered out.
        /// </summary>
        public bool IsTraceEnabled
        {
            get { return IsEnabled(LogLevel.Trace); }
        }

        public bool IsDebugEnabled
        {
            get { return IsEnabled(LogLevel.Debug); }
        }

        public bool IsInfoEnabled
        {
            get { return IsEnabled(LogLevel.Info); }
        }

        public bool IsWarnEnabled
        {
            get { return IsEnabled(LogLevel.Warn); }
        }

        public bool IsErrorEnabled
        {
            get { return IsEnabled(LogLevel.Error); }
        }

        public bool IsFatalEnabled
        {
            get { return IsEnabled(LogLevel.Fatal); }
        }

        /// <summary>
        /// The object overloads pass no arguments, so their text is never formatted.
        /// </summary>
        public void Trace(object message)
        {
            Write(LogLevel.Trace, null, message, null);
        }

        /// <summary>
        /// A call with just a string picks this overload with an empty array; Write's length check
        /// then leaves braces in the text untouched.
        /// </summary>
        public void Trace(string message, params object[] args)
        {
            Write(LogLevel.Trace, null, message, args);
        }

        public void Debug(object message)
        {
            Write(LogLevel.Debug, null, message, null);
        }

        public void Debug(string message, params object[] args)
        {
            Write(LogLevel.Debug, null, message, args);
        }

        public void Info(object message)
        {
            Write(LogLevel.Info, null, message, null);
        }

        public void Info(string message, params object[] args)
        {
            Write(LogLevel.Info, null, message, args);
        }

        public void Warn(object message)
        {
            Write(LogLevel.Warn, null, message, null);
        }

        public void Warn(string message, params object[] args)
        {
            Write(LogLevel.Warn, null, message, args);
        }

        public void Error(object message)
        {
            Write(LogLevel.Error, null, message, null);
        }

        public void Error(string message, params object[] args)
        {
            Write(LogLevel.Error, null, message, args);
        }

        public void Fatal(object message)
        {
            Write(LogLevel.Fatal, null, message, null);
        }

        public void Fatal(string message, params object[] args)
        {
            Write(LogLevel.Fatal, null, message, args);
        }

        /// <summary>
        /// Never formats, so braces in the message are written as they are.
        /// </summary>
        public void Log(LogLevel level, string message)
        {
            Write(level, null, message, null);
        }

        public void Log(LogLevel level, string message, params object[] args)
        {
            Write(level, null, message, args);
        }

        /// <summary>
        /// The exception is added after the message on its own line.
        /// </summary>
        public void Log(LogLevel level, Exception exception, string message)
        {
            Write(level, exception, message, null);
        }

        public void Log(LogLevel level, Exception exception, string message, params object[] args)
        {
            Write(level, exception, message, args);
        }

        private void Write(LogLevel level, Exception exception, object message, object[] args)
        {
            if (!IsEnabled(level))
            {
                return;
            }
            // A null message is written as the word null.
            string text = message == null ? "null" : message.ToString();
            // Only string messages with at least one argument are formatted.
            if (args != null && args.Length > 0 && message is string)
            {
                try
                {
                    // Invariant culture keeps output the same on every device: 1.5 is written as
                    // "1.5", never "1,5".
                    text = string.Format(CultureInfo.InvariantCulture, text, args);
                }
                catch (FormatException)
                {
                    // A bad format string never throws to the caller: "a {x}" with arguments 1 and
                    // 2 becomes "a {x} 1, 2".
                    text = text + " " + string.Join(", ", args);
                }
            }
            if (exception != null)
            {
                // The exception's text, which includes its type, message and stack trace, follows
                // the message.
                text = text + Environment.NewLine + exception;
            }
            // For level Warn, name Net and text "slow", the line is "[Warn] Net: slow".
            LogSink.Write(level, "[" + level + "] " + _name + ": " + text);
        }
    }
}

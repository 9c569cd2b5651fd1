using System;

namespace VeryFS.Utilities.Log
{
    /// <summary>
    /// Where the framework's loggers write: the process console, errors and worse to the error
    /// stream. One lock keeps lines from different threads whole.
    /// </summary>
    internal static class LogSink
    {
        private static readonly object Gate = new object();

        public static void Write(LogLevel level, string line)
        {
            lock (Gate)
            {
                if (level >= LogLevel.Error)
                {
                    Console.Error.WriteLine(line);
                }
                else
                {
                    Console.Out.WriteLine(line);
                }
            }
        }
    }
}

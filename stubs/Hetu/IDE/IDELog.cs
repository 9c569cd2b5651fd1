// Stand-in for the block IDE's Hetu.IDE.IDELog (the block IDE is not here): the IDE's log, written
// to the console.
using System;

namespace Hetu.IDE
{
    /// <summary>The IDE's log. Lines go to the console; Debug lines only when <see cref="EnableDebug"/>.</summary>
    public static class IDELog
    {
        /// <summary>Whether Debug lines are written.</summary>
        public static bool EnableDebug = true;

        public static void Debug(string format, params object[] args)
        {
            if (EnableDebug)
            {
                Write("DEBUG", format, args);
            }
        }

        public static void Info(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public static void Warning(string format, params object[] args)
        {
            Write("WARN", format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        private static void Write(string level, string format, object[] args)
        {
            var text = args == null || args.Length == 0 ? format : string.Format(format, args);
            Console.WriteLine("[IDE][" + level + "] " + text);
        }
    }
}

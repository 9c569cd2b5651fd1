using System;

namespace VeryFS.Utilities
{
    /// <summary>The device clock as Unix time (UTC).</summary>
    public static class TimeSource
    {
        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public static long UnixTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public static long UnixTimeMilliseconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>The local device clock in Unix seconds, as opposed to server-adjusted time.</summary>
        public static long UtcLoacalTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}

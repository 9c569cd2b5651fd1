using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Time stamps the save and report code writes.
    /// </summary>
    public static class DateTimeUtils
    {
        /// <summary>Now, as Unix time in milliseconds.</summary>
        public static long GetDateTimeNow()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}

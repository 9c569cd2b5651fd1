using System;
using System.Globalization;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Time text for logs, in China Standard Time (UTC+8, no daylight saving).
    /// </summary>
    public static class DateTimeUtil
    {
        /// <summary>Now in UTC+8, as "yyyy-MM-dd HH:mm:ss.fff".</summary>
        public static string GetChinaTimestamp()
        {
            return DateTime.UtcNow.AddHours(8).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}

using System;
using System.Globalization;

namespace Scripts.Hotfix
{
    /// <summary>Conversions between the server's date-time text and timestamps (local time).</summary>
    public static partial class TimeUtil
    {
        /// <summary>The server's form of a date-time text.</summary>
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// The millisecond timestamp of a local date-time text (as the server writes it, or any
        /// form DateTime parses); 0 for an empty or unreadable text.
        /// </summary>
        public static long ConvertFromDateTimeToLong(string dateTime)
        {
            if (string.IsNullOrEmpty(dateTime))
            {
                return 0;
            }
            DateTime dt;
            if (!DateTime.TryParseExact(dateTime, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)
                && !DateTime.TryParse(dateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                return 0;
            }
            return DateTimeToTimeStampSeconds(dt) * 1000 + dt.Millisecond;
        }
    }
}

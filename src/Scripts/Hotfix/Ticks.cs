using System;

namespace Scripts.Hotfix
{
    /// <summary>Time as 100-nanosecond ticks (see <see cref="TimeSpan.TicksPerSecond"/>), for measuring short intervals.</summary>
    public static class Ticks
    {
        /// <summary>The current time in ticks (UTC, so intervals are not broken by clock-zone changes).</summary>
        public static long Now
        {
            get { return DateTime.UtcNow.Ticks; }
        }
    }
}

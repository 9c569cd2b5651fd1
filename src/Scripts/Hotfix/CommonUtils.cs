using System;

namespace Scripts.Hotfix
{
    /// <summary>Small shared helpers.</summary>
    public static class CommonUtils
    {
        /// <summary>The current Unix time in seconds.</summary>
        public static long GetTimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}

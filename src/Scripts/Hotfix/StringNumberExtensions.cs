using System;

namespace Scripts.Hotfix
{
    /// <summary>Numbers written as text.</summary>
    public static class StringNumberExtensions
    {
        /// <summary>The whole number <paramref name="text"/> holds, or 0 when it holds none that fits.</summary>
        public static int ToInt32(this string text)
        {
            int value;
            return int.TryParse(text, out value) ? value : 0;
        }
    }
}

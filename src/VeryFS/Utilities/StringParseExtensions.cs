using System.Globalization;

namespace VeryFS.Utilities
{
    /// <summary>
    /// Reads a number out of a string, with a fallback for null, empty or malformed text.
    /// For example, "42".ParseInt(0) gives 42 and "4x".ParseInt(0) gives 0.
    /// </summary>
    public static class StringParseExtensions
    {
        public static int ParseInt(this string text, int defaultValue)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public static long ParseLong(this string text, long defaultValue)
        {
            return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }
    }
}

using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Text helpers for student code.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Counts the lines that hold code: blank lines and lines that are only a "//" comment
        /// do not count.
        /// </summary>
        public static int GetAvailableCodeLineNum(string code)
        {
            if (string.IsNullOrEmpty(code)) return 0;
            var count = 0;
            foreach (var raw in code.Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("//", StringComparison.Ordinal)) continue;
                count++;
            }
            return count;
        }
    }
}

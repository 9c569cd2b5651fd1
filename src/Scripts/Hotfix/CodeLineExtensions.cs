using System;

namespace Scripts.Hotfix
{
    /// <summary>Splitting code into lines the way the OJ analysis counts them.</summary>
    public static class CodeLineExtensions
    {
        private static readonly string[] AnyLineFeed = { "\r\n", "\r", "\n" };

        /// <summary>
        /// The lines of <paramref name="text"/>: mode 0 splits on CRLF, CR or LF; any other mode
        /// splits on LF only and drops a trailing CR from each line. A null text has no lines.
        /// </summary>
        public static string[] GetLines(this string text, int mode)
        {
            if (text == null)
            {
                return new string[0];
            }
            if (mode == 0)
            {
                return text.Split(AnyLineFeed, StringSplitOptions.None);
            }
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].EndsWith("\r", StringComparison.Ordinal))
                {
                    lines[i] = lines[i].Substring(0, lines[i].Length - 1);
                }
            }
            return lines;
        }
    }
}

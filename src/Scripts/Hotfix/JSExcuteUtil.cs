using System;
using System.Text;

namespace Scripts.Hotfix
{
    /// <summary>Helpers for code handed to the IDE's JS parser.</summary>
    public static class JSExcuteUtil
    {
        /// <summary>
        /// Puts <paramref name="extraIndentCount"/> more spaces in front of every non-empty line of
        /// <paramref name="code"/> (the student's code sits inside a wrapping block); a count of
        /// zero or less leaves the code as it is.
        /// </summary>
        public static string AddExtraIndent(string code, int extraIndentCount)
        {
            if (string.IsNullOrEmpty(code) || extraIndentCount <= 0)
            {
                return code;
            }
            string indent = new string(' ', extraIndentCount);
            string[] lines = code.Split('\n');
            StringBuilder sb = new StringBuilder(code.Length + lines.Length * extraIndentCount);
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append('\n');
                }
                if (lines[i].Trim().Length > 0)
                {
                    sb.Append(indent);
                }
                sb.Append(lines[i]);
            }
            return sb.ToString();
        }
    }
}

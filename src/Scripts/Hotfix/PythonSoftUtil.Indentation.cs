using System;
using System.Text;

namespace Scripts.Hotfix
{
    public static partial class PythonSoftUtil
    {
        /// <summary>
        /// Makes code ready for the JS parser: each leading tab becomes
        /// <paramref name="spaceIndentCount"/> spaces (4 when the count is not set) and the lines
        /// are joined with "\n" (<paramref name="lineFeedMode"/> 0) or "\r\n" (any other mode).
        /// </summary>
        public static string AddIndentation(string code, int lineFeedMode, int spaceIndentCount)
        {
            if (string.IsNullOrEmpty(code))
            {
                return code ?? string.Empty;
            }
            string indent = new string(' ', spaceIndentCount > 0 ? spaceIndentCount : 4);
            string lineFeed = lineFeedMode == 0 ? "\n" : "\r\n";
            string[] lines = code.GetLines(0);
            StringBuilder sb = new StringBuilder(code.Length);
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(lineFeed);
                }
                string line = lines[i];
                int tabs = 0;
                while (tabs < line.Length && line[tabs] == '\t')
                {
                    tabs++;
                }
                for (int t = 0; t < tabs; t++)
                {
                    sb.Append(indent);
                }
                sb.Append(line, tabs, line.Length - tabs);
            }
            return sb.ToString();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Syntax facts of the code IDE: whether the latest click was a run or a debug run
    /// (<see cref="BreakPointOrRunCode"/>: 2 run, 3 debug jump), a plain keyword analysis of the
    /// code, the files' code kept for error parsing, and a counter of consecutive errors for the
    /// error notices.
    /// </summary>
    public class CodeSyntaxProxy
    {
        private static readonly string[] Keywords =
        {
            "if", "else", "for", "while", "do", "switch", "case", "return", "break", "continue",
            "cin", "cout", "scanf", "printf", "int", "long", "double", "char", "string", "bool", "struct", "class",
        };

        private static readonly Regex WordRegex = new Regex(@"[A-Za-z_]\w*");

        private int _errorCount;

        public CodeSyntaxResult PraseSyntax(string code)
        {
            if (code == null)
            {
                return null;
            }
            CodeSyntaxResult result = new CodeSyntaxResult();
            foreach (string line in code.Split('\n'))
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    result.lineCount++;
                }
            }
            foreach (Match match in WordRegex.Matches(code))
            {
                if (Array.IndexOf(Keywords, match.Value) >= 0)
                {
                    result.keywordCounts.TryGetValue(match.Value, out int count);
                    result.keywordCounts[match.Value] = count + 1;
                }
            }
            return result;
        }

        public void AddError()
        {
            _errorCount++;
        }

        public void ResetErrorCounter()
        {
            _errorCount = 0;
        }

        public int GetCurrentErrorCount()
        {
            return _errorCount;
        }
    }
}

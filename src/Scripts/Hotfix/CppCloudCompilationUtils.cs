/*
 * Rewrites C++ source line by line, starting at the first line containing int __userMain__(). From
 * there on, each line that mentions cin has every input target wrapped in REFLECT(...), or in
 * REFLECT_ELEM(name, index) for a subscripted element. Lines before that point pass through
 * unchanged. ProcessCppCode drives the loop, ReplaceLine selects the lines to rewrite, and
 * ProcessCin does the rewriting, with IsConstant keeping literals as they are.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Scripts.Hotfix
{
    public static class CppCloudCompilationUtils
    {
        /// <summary>
        /// Matches cin or wcin as a whole word, then &gt;&gt;, and captures everything to the end
        /// of the line, including the semicolon and any further &gt;&gt; operators.
        /// </summary>
        private static readonly Regex cinRegex = new Regex(@"(?<stream>\b(?:cin|wcin))\s*>>\s*(?<expr>.+)",
            RegexOptions.Compiled);

        private static readonly Regex coutRegex = new Regex(@"(?<stream>\b(?:cout|wcout))\s*(?<ops>(?:<<\s*[^;]+)+)",
            RegexOptions.Compiled);

        // 辅助判断是否是常量或需排除的内容
        private static bool IsConstant(string expr)
        {
            // Quoted strings, char literals, anything starting with std:: and plain decimal
            // numbers like 42 or 3.5 count as constants; negative or hex numbers do not.
            expr = expr.Trim();
            // 字符串字面量检测
            if (expr.StartsWith("\"") && expr.EndsWith("\"")) return true;
            // 字符常量（如 'A'）
            if (expr.StartsWith("'") && expr.EndsWith("'")) return true;
            // std 命名空间下的内容
            if (expr.StartsWith("std::")) return true; // 覆盖 std::endl、std::setw 等
            //数字
            if (Regex.IsMatch(expr, @"^[0-9]+(\.[0-9]+)?$")) return true;
            return false;
        }

        // 处理 cin 语句（输入流）
        private static string ProcessCin(string line)
        {
            return cinRegex.Replace(line, match =>
            {
                var stream = match.Groups["stream"].Value;
                var expr = match.Groups["expr"].Value;

                // An identifier with its bracket subscripts forms one token, so names inside a
                // subscript are not wrapped separately: "cin >> a >> b[i];" becomes "cin >>
                // REFLECT(a) >> REFLECT_ELEM(b, i);".
                var newExpr = Regex.Replace(expr, @"([_a-zA-Z]\w*(\s*\[[^\]]+\])*)", m =>
                {
                    string value = m.Value.Trim();
                    if (IsConstant(value)) return value;
                    // 处理数组元素
                    if (value.Contains("["))
                    {
                        var arrMatch = Regex.Match(value, @"^([_a-zA-Z]\w*)\s*\[\s*(.+)\s*\]$");
                        if (arrMatch.Success)
                        {
                            return $"REFLECT_ELEM({arrMatch.Groups[1].Value}, {arrMatch.Groups[2].Value})";
                        }
                    }

                    return $"REFLECT({value})";
                });

                return $"{stream} >> {newExpr}";
            });
        }

        // 处理 cout 语句（输出流）
        private static string ProcessCout(string line)
        {
            return coutRegex.Replace(line, match =>
            {
                var stream = match.Groups["stream"].Value;
                var ops = match.Groups["ops"].Value;

                // 输出变量正则表达式
                var newOps = Regex.Replace(ops, @"<<\s*([^<]+)", m =>
                {
                    var expr = m.Groups[1].Value.Trim();
                    if (IsConstant(expr)) return $"<< {expr}";
                    // 格式符号检测（endl/flush等）
                    if (Regex.IsMatch(expr, @"\b(endl|flush|setw|setprecision|hex|dec|oct)\b")) return $"<< {expr}";
                    // 处理数组元素
                    if (expr.Contains("["))
                    {
                        var arrMatch = Regex.Match(expr, @"^([_a-zA-Z]\w*)\s*\[\s*(.+)\s*\]$");
                        if (arrMatch.Success)
                        {
                            return $"<< REFLECT_ELEM({arrMatch.Groups[1].Value}, {arrMatch.Groups[2].Value})";
                        }
                    }
                    return $"<< REFLECT({expr})";

                });
                return $"{stream} {newOps}";
            });
        }

        // 替换输入格式
        private static string ReplaceLine(string line)
        {
            var newLine = line;
            // A plain substring test; a line where cin only appears inside a longer word reaches
            // ProcessCin but is left unchanged, because the regex needs a word boundary before
            // cin.
            if (newLine.Contains("cin")) //命令行输入
            {
                newLine = ProcessCin(newLine);
            }

            return newLine;
        }

        //---------------------cpp替换开始
        public static string ProcessCppCode(string cppCode)
        {
            bool isMainBegin = false;
            var res = new StringBuilder();
            // Splits on CRLF or LF, while AppendLine joins lines with Environment.NewLine, so line
            // endings may change and the result always ends with a newline.
            var lineColle = cppCode.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.None);
            foreach (var line in lineColle)
            {
                // Rewriting starts on the marker line itself and stays on for every later line,
                // including code after that function ends.
                if (line.Contains("int __userMain__()"))
                {
                    isMainBegin = true;
                }
                
                res.AppendLine(isMainBegin ? ReplaceLine(line) : line);
            }

            return res.ToString();
        }
    }
}

using Scripts.Hotfix;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Rules for the student's code text before it runs: C++ sent to the cloud runner has its
    /// input variables wrapped, and Chinese punctuation typed into Python becomes ASCII.
    /// </summary>
    public class CodeTextTests
    {
        [Fact]
        public void CloudRunWrapsInputVariablesOnlyInTheUsersMain()
        {
            string code = "int helper() { cin >> t; }\r\nint __userMain__() {\n    cin >> a >> b[i];\n    cout << a;\n}";

            string[] lines = CppCloudCompilationUtils.ProcessCppCode(code).Split(System.Environment.NewLine);

            Assert.Equal("int helper() { cin >> t; }", lines[0]);
            Assert.Equal("int __userMain__() {", lines[1]);
            Assert.Equal("    cin >> REFLECT(a) >> REFLECT_ELEM(b, i);", lines[2]);
            Assert.Equal("    cout << a;", lines[3]);
        }

        [Fact]
        public void ChinesePunctuationInPythonCodeBecomesAscii()
        {
            Assert.Equal("if a == 1:\n    print(\"你好\", 'x', [1, 2])",
                PythonSoftUtil.ReplaceChineseSymbol("if a ＝＝ １：\n　　　　print（“你好”，　‘x’， 【1， 2】）"));
        }
    }
}

using InGameCodeEditor;
using InGameCodeEditor.Lexer;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The in-game code editor's colouring of C++ code, as the code screens show it (rich text with
    /// a font colour a token).
    /// </summary>
    public class CodeHighlightTests
    {
        private static string Highlight(string code)
        {
            var lexer = new InputStringLexer();
            lexer.UseMatchers(DefaultConfigs.LanguageTheme.DelimiterSymbols, DefaultConfigs.LanguageTheme.Matchers);
            return CodeEditorFGUI.SyntaxHighlightContent(lexer, code);
        }

        [Fact]
        public void KeywordsStringsAndCommentsEachGetTheirColourAndNothingInsideAStringOrCommentIsAKeyword()
        {
            Assert.Equal(
                "<font color=#0000FF>int</font> n <font color=#687687>=</font> <font color=#0000FF>10</font>; "
                + "<font color=#4C886B>// int count</font>\n"
                + "<font color=#0000FF>return</font> <font color=#036A07>\"int\"</font>;",
                Highlight("int n = 10; // int count\nreturn \"int\";"));
            // A block comment runs over lines; a name that only starts like a keyword is plain.
            Assert.Equal("<font color=#4C886B>/* if\nelse */</font> interval",
                Highlight("/* if\nelse */ interval"));
        }
    }
}

/*
 * Declares a character lexer that can read, roll back and commit over its input and check special
 * symbols at a start or end position, plus match info carrying indices and an HTML color.
 */
namespace InGameCodeEditor.Lexer
{
    public interface ILexer
    {
        bool EndOfStream { get; }
        char Previous { get; }
        MatchLexer LastMatcher { get; }

        char ReadNext();
        void Rollback(int amount = -1);
        void Commit();
        bool IsSpecialSymbol(char character, SpecialCharacterPosition position = SpecialCharacterPosition.Start);
    }

    public struct InputStringMatchInfo
    {
        public int startIndex;
        public int endIndex;
        public string htmlColor;
    }

    public enum SpecialCharacterPosition
    {
        Start = 0,
        End = 1
    }
}

/*
 * Declares a highlight range by start and end line and column, and an indent offset.
 */
namespace InGameCodeEditor
{
    public struct HighlightData
    {
        public int startLine;
        public int endLine;
        public int startColumn;
        public int endColumn;
    }

    internal struct IndentPos
    {
        public int offset;
    }
}

using System;

namespace InGameCodeEditor
{
    /// <summary>How the editor indents new lines: by the braces before the caret.</summary>
    [Serializable]
    public class AutoIndent
    {
        public enum IndentMode
        {
            None,
            CopyPreviousLine,
            AutoTabContextual
        }

        public IndentMode autoIndentMode = IndentMode.AutoTabContextual;
        public bool allowAutoIndent = true;
        /// <summary>The character after which lines are indented one step more.</summary>
        public char indentIncreaseCharacter = '{';
        /// <summary>The character after which lines are indented one step less.</summary>
        public char indentDecreaseCharacter = '}';
    }
}

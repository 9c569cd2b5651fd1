using System;
using System.Collections.Generic;
using InGameCodeEditor.Lexer;

namespace InGameCodeEditor
{
    /// <summary>
    /// How one language is highlighted: its word delimiters, its token groups (comments,
    /// literals, includes, keywords, numbers, symbols) and how it indents.
    /// </summary>
    [Serializable]
    public class CodeLanguageTheme
    {
        public string languageName;
        /// <summary>Characters (white-space separated) that end a word besides white space.</summary>
        public string delimiterSymbols = string.Empty;
        public CommentGroupMatch commentGroup;
        public LiteralGroupMatch literalGroup;
        public IncludeGroupMatch includeGroup;
        public KeywordGroupMatch[] keywordGroups;
        public NumberGroupMatch numberGroup;
        public SymbolGroupMatch symbolGroup;
        public AutoIndent autoIndent = new AutoIndent();

        /// <summary>The delimiter characters.</summary>
        public char[] DelimiterSymbols
        {
            get
            {
                var chars = new List<char>();
                foreach (var part in (delimiterSymbols ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    chars.AddRange(part);
                }
                return chars.ToArray();
            }
        }

        /// <summary>
        /// The groups in the order they are tried: comments and literals first (nothing inside
        /// them is anything else), then includes, keywords, numbers and symbols.
        /// </summary>
        public MatchLexer[] Matchers
        {
            get
            {
                var list = new List<MatchLexer>();
                if (commentGroup != null) list.Add(commentGroup);
                if (literalGroup != null) list.Add(literalGroup);
                if (includeGroup != null) list.Add(includeGroup);
                if (keywordGroups != null)
                {
                    foreach (var group in keywordGroups)
                    {
                        if (group != null) list.Add(group);
                    }
                }
                if (numberGroup != null) list.Add(numberGroup);
                if (symbolGroup != null) list.Add(symbolGroup);
                return list.ToArray();
            }
        }
    }
}

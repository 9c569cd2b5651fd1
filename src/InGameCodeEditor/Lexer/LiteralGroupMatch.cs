/*
 * Matches a string or character literal that begins at the current position, and matches nothing
 * when highlightLiterals is false. After the opening quote it reads until the same quote, so a '"'
 * inside '...' does not close it.
 */
using System;
using UnityEngine;

namespace InGameCodeEditor.Lexer
{
    /// <summary>String and character literals ("..." and '...', with backslash escapes) in one colour.</summary>
    [Serializable]
    public sealed class LiteralGroupMatch : MatchLexer
    {
        public bool highlightLiterals = true;
        public Color highlightColor = Color.black;

        [NonSerialized] private string _htmlColor;

        public override string HTMLColor => _htmlColor ?? (_htmlColor = ColorTag(highlightColor));

        public override void Invalidate()
        {
            _htmlColor = null;
        }

        /// <summary>A literal up to its closing quote, or to the end of its line when it is not closed.</summary>
        public override bool IsImplicitMatch(ILexer lexer)
        {
            if (!highlightLiterals)
            {
                return false;
            }
            char quote = lexer.ReadNext();
            if (lexer.EndOfStream || (quote != '"' && quote != '\''))
            {
                return false;
            }
            while (true)
            {
                char c = lexer.ReadNext();
                if (lexer.EndOfStream)
                {
                    break;
                }
                // A backslash consumes the next character whatever it is, so in "a\"b" the escaped
                // quote does not close the literal. A backslash right before a line break carries
                // the literal onto the next line.
                if (c == '\\')
                {
                    lexer.ReadNext();
                    if (lexer.EndOfStream)
                    {
                        break;
                    }
                    continue;
                }
                // The line break is handed back and not kept in the literal.
                if (c == '\n' || c == '\r')
                {
                    lexer.Rollback(1);
                    break;
                }
                if (c == quote)
                {
                    break;
                }
            }
            return true;
        }
    }
}

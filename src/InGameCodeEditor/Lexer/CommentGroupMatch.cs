/*
 * Matches a line comment or a block comment at the lexer's current position. IsImplicitMatch tries
 * the two kinds in the order lineCommentHasPresedence sets. Each attempt first calls Rollback() so
 * both start from the same place, and a failed attempt rolls back again before the other runs. A
 * match consumes every character of the comment, and HTMLColor caches the tag for highlightColor
 * until Invalidate clears it.
 */
using System;
using UnityEngine;

namespace InGameCodeEditor.Lexer
{
    /// <summary>Line comments (to the end of the line) and block comments in one colour.</summary>
    [Serializable]
    public sealed class CommentGroupMatch : MatchLexer
    {
        public string lineCommentStart = "//";
        public string blockCommentStart = "/*";
        public string blockCommentEnd = "*/";
        /// <summary>When both kinds could start at a position, the line comment is tried first.</summary>
        public bool lineCommentHasPresedence = true;
        public Color highlightColor = Color.black;

        [NonSerialized] private string _htmlColor;

        public override string HTMLColor => _htmlColor ?? (_htmlColor = ColorTag(highlightColor));

        public override void Invalidate()
        {
            _htmlColor = null;
        }

        public override bool IsImplicitMatch(ILexer lexer)
        {
            if (lineCommentHasPresedence)
            {
                return MatchLine(lexer) || MatchBlock(lexer);
            }
            return MatchBlock(lexer) || MatchLine(lexer);
        }

        /// <summary>
        /// Reads text one character at a time and fails at the first mismatch or at the end of
        /// input. An empty or null text always fails, which turns that comment kind off.
        /// </summary>
        private static bool ReadExactly(ILexer lexer, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            foreach (char expected in text)
            {
                char c = lexer.ReadNext();
                if (lexer.EndOfStream || c != expected)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The comment runs to just before the next '\n' or '\r', which Rollback(1) hands back.
        /// With no line break it runs to the end of input.
        /// </summary>
        private bool MatchLine(ILexer lexer)
        {
            lexer.Rollback();
            if (!ReadExactly(lexer, lineCommentStart))
            {
                lexer.Rollback();
                return false;
            }
            while (true)
            {
                char c = lexer.ReadNext();
                if (lexer.EndOfStream)
                {
                    break;
                }
                if (c == '\n' || c == '\r')
                {
                    lexer.Rollback(1);
                    break;
                }
            }
            return true;
        }

        private bool MatchBlock(ILexer lexer)
        {
            lexer.Rollback();
            if (!ReadExactly(lexer, blockCommentStart))
            {
                lexer.Rollback();
                return false;
            }
            string end = string.IsNullOrEmpty(blockCommentEnd) ? "*/" : blockCommentEnd;
            int matchedEnd = 0;
            // An unclosed block still matches and runs to the end of input.
            while (matchedEnd < end.Length)
            {
                char c = lexer.ReadNext();
                if (lexer.EndOfStream)
                {
                    break;
                }
                matchedEnd = c == end[matchedEnd] ? matchedEnd + 1 : (c == end[0] ? 1 : 0);
            }
            return true;
        }
    }
}

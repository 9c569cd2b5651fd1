/*
 * Matches a numeric literal at the current position unless it continues a word, so the "1" in "x1"
 * is left alone. Turning highlightNumbers off disables it.
 */
using System;
using UnityEngine;

namespace InGameCodeEditor.Lexer
{
    /// <summary>Numbers (decimal with fraction and exponent, hexadecimal, with type suffixes) in one colour.</summary>
    [Serializable]
    public sealed class NumberGroupMatch : MatchLexer
    {
        public bool highlightNumbers = true;
        public Color highlightColor = Color.black;

        [NonSerialized] private string _htmlColor;

        public override string HTMLColor => _htmlColor ?? (_htmlColor = ColorTag(highlightColor));

        public override void Invalidate()
        {
            _htmlColor = null;
        }

        /// <summary>A number that does not continue a word: "12", "3.5e-2", "0x1F", "10u".</summary>
        public override bool IsImplicitMatch(ILexer lexer)
        {
            if (!highlightNumbers || IsWordChar(lexer.Previous))
            {
                return false;
            }
            char c = lexer.ReadNext();
            if (lexer.EndOfStream || !char.IsDigit(c))
            {
                return false;
            }
            bool hex = false;
            // A leading '0' followed by 'x' or 'X' switches to hex digits. Any other character
            // after the 0 is handed back and read again by the loop.
            if (c == '0')
            {
                char x = lexer.ReadNext();
                if (!lexer.EndOfStream && (x == 'x' || x == 'X'))
                {
                    hex = true;
                }
                else
                {
                    lexer.Rollback(1);
                }
            }
            char prev = c;
            while (true)
            {
                c = lexer.ReadNext();
                if (lexer.EndOfStream)
                {
                    break;
                }
                // In decimal, a sign counts only right after 'e' or 'E': "3.5e-2" is read whole,
                // but "1+2" stops before '+'. Suffix letters are accepted anywhere in the run, as
                // in "10u"; in hex, 'f' and 'F' are digits already.
                bool part = hex
                    ? Uri.IsHexDigit(c)
                    : char.IsDigit(c) || c == '.' || c == 'e' || c == 'E' || ((c == '-' || c == '+') && (prev == 'e' || prev == 'E'));
                bool suffix = c == 'u' || c == 'U' || c == 'l' || c == 'L' || c == 'f' || c == 'F';
                // The first character that is neither part nor suffix is handed back, and what was
                // read up to it is the match.
                if (!part && !suffix)
                {
                    lexer.Rollback(1);
                    break;
                }
                prev = c;
            }
            return true;
        }
    }
}

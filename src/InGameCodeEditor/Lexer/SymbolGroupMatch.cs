/*
 * Matches one of the listed symbols at the current position. On first use the list is split on
 * white space and sorted longest first, so with "= ==" the text "==" is taken whole instead of as
 * two "=". Invalidate drops the list and the colour cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InGameCodeEditor.Lexer
{
    /// <summary>Operator symbols (white-space separated) in one colour; the longest symbol at a position wins.</summary>
    [Serializable]
    public sealed class SymbolGroupMatch : MatchLexer
    {
        public string symbols = string.Empty;
        public Color highlightColor = Color.black;

        [NonSerialized] private List<string> _list;
        [NonSerialized] private string _htmlColor;

        public override string HTMLColor => _htmlColor ?? (_htmlColor = ColorTag(highlightColor));

        public override void Invalidate()
        {
            _list = null;
            _htmlColor = null;
        }

        private List<string> Symbols
        {
            get
            {
                if (_list == null)
                {
                    _list = new List<string>((symbols ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                    _list.Sort((a, b) => b.Length.CompareTo(a.Length));
                }
                return _list;
            }
        }

        public override bool IsImplicitMatch(ILexer lexer)
        {
            foreach (var symbol in Symbols)
            {
                // Each symbol is tried from the same starting point, and the first full match ends
                // the search.
                lexer.Rollback();
                bool ok = true;
                foreach (char expected in symbol)
                {
                    char c = lexer.ReadNext();
                    if (lexer.EndOfStream || c != expected)
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                {
                    return true;
                }
            }
            // When nothing matches, including when the list is empty, the lexer is rolled back
            // before reporting no match.
            lexer.Rollback();
            return false;
        }
    }
}

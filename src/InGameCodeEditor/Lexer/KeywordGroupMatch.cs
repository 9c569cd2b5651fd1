/*
 * Matches a whole word that is in the keyword list. The list is split on white space into a set,
 * built on first use with an ordinal comparer that ignores case when caseSensitive is false.
 * Invalidate drops the set and the cached colour, so edits to keywords, caseSensitive or
 * highlightColor take effect on the next match. GetMatchColor gives a keyword's own tag from
 * specialColors, else the group's tag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InGameCodeEditor.Lexer
{
    /// <summary>A group of keywords (white-space separated) shown in one colour, some in their own.</summary>
    [Serializable]
    public sealed class KeywordGroupMatch : MatchLexer
    {
        public string keywords = string.Empty;
        public Color highlightColor = Color.black;
        public bool caseSensitive = true;
        /// <summary>Keywords with a colour tag of their own.</summary>
        public Dictionary<string, string> specialColors;

        [NonSerialized] private HashSet<string> _set;
        [NonSerialized] private string _htmlColor;

        public override string HTMLColor => _htmlColor ?? (_htmlColor = ColorTag(highlightColor));

        public override void Invalidate()
        {
            _set = null;
            _htmlColor = null;
        }

        public override string GetMatchColor(string matched)
        {
            if (specialColors != null && specialColors.TryGetValue(matched, out var color))
            {
                return color;
            }
            return HTMLColor;
        }

        private HashSet<string> Keywords
        {
            get
            {
                if (_set == null)
                {
                    _set = new HashSet<string>(caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
                    // Repeated keywords collapse into one set entry, and runs of white space give
                    // no empty entries.
                    foreach (var k in (keywords ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        _set.Add(k);
                    }
                }
                return _set;
            }
        }

        /// <summary>A whole word (letters, digits, '_', or a leading '#') that is one of the keywords.</summary>
        public override bool IsImplicitMatch(ILexer lexer)
        {
            // A word that starts right after a word character or '#' is the tail of a longer word,
            // so "int" inside "print" never matches.
            char before = lexer.Previous;
            if (IsWordChar(before) || before == '#')
            {
                return false;
            }
            var sb = new System.Text.StringBuilder();
            // '#' may only lead the word, so "#region" is read whole, while after 'a' in "a#b" the
            // '#' ends the word.
            char c = lexer.ReadNext();
            if (!(IsWordChar(c) || c == '#') || lexer.EndOfStream)
            {
                return false;
            }
            sb.Append(c);
            while (true)
            {
                c = lexer.ReadNext();
                if (lexer.EndOfStream)
                {
                    break;
                }
                // The first non-word character ends the word and is handed back with Rollback(1),
                // so it is not part of the match.
                if (!IsWordChar(c))
                {
                    lexer.Rollback(1);
                    break;
                }
                sb.Append(c);
            }
            return Keywords.Contains(sb.ToString());
        }
    }
}

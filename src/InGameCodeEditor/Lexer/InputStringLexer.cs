using System.Collections.Generic;

namespace InGameCodeEditor.Lexer
{
    /// <summary>
    /// Splits text into the tokens its matchers recognise. At every position each matcher is
    /// offered the text in turn; the first that matches gives a token (start, end, colour tag)
    /// and the lexer goes on after it, otherwise it moves on by one character.
    /// </summary>
    public class InputStringLexer : ILexer
    {
        /// <summary>HTML tags the text field parses (the rest of "&lt;...&gt;" is shown as text).</summary>
        public static List<string> careTags = new List<string>();

        private string _input = string.Empty;
        private int _start;
        private int _position;
        private readonly HashSet<char> _delimiters = new HashSet<char>();
        private MatchLexer[] _matchers = new MatchLexer[0];

        public bool EndOfStream { get; private set; }

        /// <summary>The character before the read position ('\0' at the start of the text).</summary>
        public char Previous => _position > 0 && _position - 1 < _input.Length ? _input[_position - 1] : '\0';

        public MatchLexer LastMatcher { get; private set; }

        /// <summary>The characters (besides white space) that separate words, and the matchers in the order they are tried.</summary>
        public void UseMatchers(char[] delimiters, MatchLexer[] matchers)
        {
            _delimiters.Clear();
            if (delimiters != null)
            {
                foreach (char c in delimiters)
                {
                    _delimiters.Add(c);
                }
            }
            _matchers = matchers ?? new MatchLexer[0];
        }

        /// <summary>The tokens of input, in order.</summary>
        public IEnumerable<InputStringMatchInfo> LexInputString(string input)
        {
            _input = input ?? string.Empty;
            _start = 0;
            _position = 0;
            LastMatcher = null;
            while (_start < _input.Length)
            {
                bool matched = false;
                foreach (var matcher in _matchers)
                {
                    if (matcher == null)
                    {
                        continue;
                    }
                    _position = _start;
                    EndOfStream = false;
                    if (matcher.IsImplicitMatch(this) && _position > _start)
                    {
                        int end = System.Math.Min(_position, _input.Length);
                        string text = _input.Substring(_start, end - _start);
                        matcher.MatchedContext = text;
                        var info = new InputStringMatchInfo
                        {
                            startIndex = _start,
                            endIndex = end,
                            htmlColor = matcher.GetMatchColor(text),
                        };
                        LastMatcher = matcher;
                        _start = end;
                        matched = true;
                        yield return info;
                        break;
                    }
                }
                if (!matched)
                {
                    if (!char.IsWhiteSpace(_input[_start]))
                    {
                        LastMatcher = null;
                    }
                    _start++;
                }
            }
            _position = _start;
        }

        public char ReadNext()
        {
            if (_position >= _input.Length)
            {
                EndOfStream = true;
                _position = _input.Length + 1;
                return '\0';
            }
            return _input[_position++];
        }

        /// <summary>Moves the read position back by amount characters; -1 goes back to the token's start.</summary>
        public void Rollback(int amount = -1)
        {
            if (amount < 0)
            {
                _position = _start;
            }
            else
            {
                _position = System.Math.Max(_start, _position - amount);
            }
            EndOfStream = _position > _input.Length;
        }

        /// <summary>Accepts what was read: the next token starts at the read position.</summary>
        public void Commit()
        {
            _start = System.Math.Min(_position, _input.Length);
        }

        /// <summary>White space, a delimiter, the text's start or end ('\0') separate words.</summary>
        public bool IsSpecialSymbol(char character, SpecialCharacterPosition position = SpecialCharacterPosition.Start)
        {
            return character == '\0' || char.IsWhiteSpace(character) || _delimiters.Contains(character);
        }
    }
}

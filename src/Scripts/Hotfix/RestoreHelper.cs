using System.Text.RegularExpressions;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Puts the student's present code back into an earlier report text: the report text is cut
    /// at the first match of a marker pattern and everything after the marker is replaced by the
    /// present code. When the marker is missing (or the result would exceed the buffer size) the
    /// restore stops and <see cref="OnStop"/> is set.
    /// </summary>
    public class RestoreHelper
    {
        private readonly string _front;
        private readonly string _pattern;
        private readonly string _content;
        private readonly int _bufferType;

        /// <summary>True when the last restore stopped early; its result is then not to be used.</summary>
        public bool OnStop { get; private set; }

        private RestoreHelper(string front, string pattern, string content, int bufferType)
        {
            _front = front ?? string.Empty;
            _pattern = pattern ?? string.Empty;
            _content = content ?? string.Empty;
            _bufferType = bufferType;
        }

        /// <param name="front">The earlier report text.</param>
        /// <param name="pattern">Regular expression of the marker after which the code stands.</param>
        /// <param name="content">The present code.</param>
        /// <param name="bufferType">Largest length of the result, or -1 (or less) for no limit.</param>
        public static RestoreHelper Create(string front, string pattern, string content, int bufferType)
        {
            return new RestoreHelper(front, pattern, content, bufferType);
        }

        /// <summary>Returns the report text up to and with the marker, followed by the present code.</summary>
        public string massRestore()
        {
            OnStop = false;
            Match match = string.IsNullOrEmpty(_pattern) ? Match.Empty : Regex.Match(_front, _pattern);
            if (!match.Success)
            {
                OnStop = true;
                return _front;
            }

            string result = _front.Substring(0, match.Index + match.Length) + _content;
            if (_bufferType > 0 && result.Length > _bufferType)
            {
                OnStop = true;
                return _front;
            }
            return result;
        }
    }
}

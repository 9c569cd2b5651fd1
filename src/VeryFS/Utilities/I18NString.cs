namespace VeryFS.Utilities
{
    /// <summary>
    /// A translated text as <see cref="I18NEx.Str"/> gives it: <see cref="Value"/> is the text,
    /// and it converts to string wherever a string is expected.
    /// </summary>
    public struct I18NString
    {
        private readonly string _value;

        public I18NString(string value)
        {
            _value = value;
        }

        /// <summary>The text (never null).</summary>
        public string Value
        {
            get { return _value ?? string.Empty; }
        }

        /// <summary>The text used as a format, filled with the arguments ("{0}" and so on).</summary>
        public string Format(params object[] args)
        {
            return string.Format(Value, args);
        }

        public static implicit operator string(I18NString text)
        {
            return text.Value;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}

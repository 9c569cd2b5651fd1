namespace Scripts.Hotfix
{
    /// <summary>An error's type and text; used as text it is the text.</summary>
    public class PyConfigErrorText
    {
        public string ErrorType { get; }
        public string Text { get; }

        public PyConfigErrorText(string errorType, string text)
        {
            ErrorType = errorType ?? string.Empty;
            Text = text ?? string.Empty;
        }

        /// <summary>The text to show.</summary>
        public string Print()
        {
            return Text;
        }

        public override string ToString()
        {
            return Text;
        }

        public static implicit operator string(PyConfigErrorText errorText)
        {
            return errorText == null ? null : errorText.Text;
        }
    }
}

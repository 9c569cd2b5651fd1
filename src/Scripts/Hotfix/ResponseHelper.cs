namespace Scripts.Hotfix
{
    /// <summary>The outcome of an HTTP request: whether it succeeded and the parsed answer.</summary>
    public class ResponseHelper
    {
        /// <summary>True when the server answered and the answer could be read.</summary>
        public bool isSucceeded;

        /// <summary>The answer, parsed into the type the caller asked for; null on failure.</summary>
        public object response;

        /// <summary>The raw answer text, or the error message on failure.</summary>
        public string text;
    }
}

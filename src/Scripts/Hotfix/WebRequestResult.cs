namespace Scripts.Hotfix
{
    /// <summary>How a sent web request ended: whether it went through, and the body as text.</summary>
    public class WebRequestResult
    {
        /// <summary>True when the request got a response without a transport error.</summary>
        public bool success;

        /// <summary>The response body as text (empty when there is none).</summary>
        public string responseText = string.Empty;

        /// <summary>The transport error (null when there was none).</summary>
        public string error;
    }
}

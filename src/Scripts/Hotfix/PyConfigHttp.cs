namespace Scripts.Hotfix
{
    /// <summary>Reads the text of an error that the code page reports.</summary>
    public static class PyConfigHttp
    {
        /// <summary>The error's text: the message built so far, else the page's data.</summary>
        public static PyConfigErrorText ReadFromErrorText(string errorType, string jsonData, string message)
        {
            return new PyConfigErrorText(errorType, string.IsNullOrEmpty(message) ? jsonData : message);
        }
    }
}

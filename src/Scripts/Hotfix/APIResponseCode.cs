namespace Scripts.Hotfix
{
    /// <summary>Error codes of the API's answers.</summary>
    public enum APIResponseCode
    {
        /// <summary>Success.</summary>
        Code0 = 0,

        /// <summary>A general failure.</summary>
        Code1 = 1,

        /// <summary>The server refused the request (code 12950).</summary>
        Code12950 = 12950,
    }
}

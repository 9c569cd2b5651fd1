namespace VeryFS.Utilities.Network
{
    /// <summary>The HTTP methods a request helper takes, as the method text it sends.</summary>
    public static class WebRequestType
    {
        public const string GET = "GET";
        public const string POST = "POST";
    }
}

namespace Scripts.Hotfix
{
    /// <summary>HTTP verbs, as the request helpers take them.</summary>
    public static class RequestType
    {
        public const string GET = "GET";
        public const string POST = "POST";
    }
}

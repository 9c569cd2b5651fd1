namespace Scripts.Hotfix
{
    /// <summary>
    /// The HTTP methods of the game server calls (AppWebAPI.RequestAsync).
    /// </summary>
    public enum HttpMethodType
    {
        GET,
        POST,
        PUT,
        DELETE,
    }
}

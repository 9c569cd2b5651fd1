namespace Scripts.Hotfix
{
    /// <summary>
    /// The outcome of saving a user resource (e.g. the profile's name and face) to the server;
    /// the profile screen takes 1 for success, as the save-result codes (1, -1, 2) go.
    /// </summary>
    public enum ResourceError
    {
        Success = 1,

        /// <summary>No answer, or any failure other than the ones below.</summary>
        NetworkingError = -1,

        /// <summary>The server refused the content (e.g. a name or picture that is not allowed).</summary>
        InappropriateContent = 2,
    }
}

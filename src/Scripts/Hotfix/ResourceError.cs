namespace Scripts.Hotfix
{
    /// <summary>The outcome of saving a user resource (e.g. the profile's name and face) to the server.</summary>
    public enum ResourceError
    {
        Success = 0,

        /// <summary>No answer, or any failure other than the ones below.</summary>
        NetworkingError = 1,

        /// <summary>The server refused the content (e.g. a name or picture that is not allowed).</summary>
        InappropriateContent = 2,
    }
}

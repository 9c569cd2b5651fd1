namespace VeryFS.Framework.App
{
    /// <summary>The kinds of record that <see cref="TrackManager"/> sends.</summary>
    public enum TrackType
    {
        /// <summary>Something went wrong in a lesson; the record says what and where.</summary>
        Error,
    }
}

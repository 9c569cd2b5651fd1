namespace VeryFS.Utilities
{
    /// <summary>Something that records named info events (see <see cref="Logger.infoUploader"/>).</summary>
    public interface ILogger
    {
        /// <summary>Records the event with one key and value.</summary>
        void Track(string eventName, string key, string value);
    }
}

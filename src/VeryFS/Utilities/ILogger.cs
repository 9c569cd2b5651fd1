namespace VeryFS.Utilities
{
    /// <summary>Something that records named info events (see <see cref="Logger.infoUploader"/>).</summary>
    public interface ILogger
    {
    }
}

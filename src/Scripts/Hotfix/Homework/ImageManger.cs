namespace Scripts.Hotfix
{
    /// <summary>
    /// Keeps the snapshot of the stage that goes with an exported answer.
    /// </summary>
    public class ImageManger
    {
        /// <summary>The one manager.</summary>
        public static ImageManger Default { get; } = new ImageManger();

        /// <summary>The last stage snapshot (PNG bytes); null when none was taken.</summary>
        public byte[] ImageSnapshot { get; set; }
    }
}

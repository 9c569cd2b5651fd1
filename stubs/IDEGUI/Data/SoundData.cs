// Stand-in for the block IDE's IDEGUI.Data.SoundData (the block IDE is not here): a sound of a
// target (sprite or stage).
using Storage;

namespace IDEGUI.Data
{
    /// <summary>A sound of a target: its name, md5 file name and, once loaded, its asset.</summary>
    public class SoundData
    {
        /// <summary>The sound's name.</summary>
        public string name;

        /// <summary>The md5 file name ("&lt;md5&gt;.wav" or ".mp3").</summary>
        public string md5;

        /// <summary>The id of the loaded asset (empty until loaded).</summary>
        public string assetId = string.Empty;

        /// <summary>The loaded asset, or null.</summary>
        public Asset asset;
    }
}

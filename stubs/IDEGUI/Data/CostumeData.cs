// Stand-in for the block IDE's IDEGUI.Data.CostumeData (the block IDE is not here): a costume of a
// sprite or a backdrop of the stage.
using Storage;

namespace IDEGUI.Data
{
    /// <summary>A costume (or backdrop): its name, md5 file name, image and file bytes.</summary>
    public class CostumeData
    {
        /// <summary>The costume's name.</summary>
        public string name;

        /// <summary>The md5 file name ("&lt;md5&gt;.png" or ".svg").</summary>
        public string md5;

        /// <summary>The id of the image asset.</summary>
        public string assetId = string.Empty;

        /// <summary>Whether it is a backdrop of the stage rather than a sprite's costume.</summary>
        public bool isBackdrop;

        /// <summary>The decoded image, or null.</summary>
        public TextureAsset textureAsset;

        /// <summary>The image file's bytes, or null.</summary>
        public byte[] bytes;
    }
}

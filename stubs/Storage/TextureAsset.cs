// Stand-in for the block IDE's Storage.TextureAsset (the block IDE is not here): an image asset of
// the IDE's storage, decoded to a texture.
using UnityEngine;

namespace Storage
{
    /// <summary>An image asset: its id and decoded texture.</summary>
    public class TextureAsset
    {
        public TextureAsset(string assetId, Texture2D texture)
        {
            this.assetId = assetId;
            this.texture = texture;
        }

        /// <summary>The asset's id (its md5).</summary>
        public readonly string assetId;

        /// <summary>The decoded image.</summary>
        public readonly Texture2D texture;

        public int width => texture != null ? texture.width : 0;
        public int height => texture != null ? texture.height : 0;
    }
}

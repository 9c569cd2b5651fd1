// Stand-in for the block IDE's Storage.TextureAsset (the block IDE is not here): an image asset of
// the IDE's storage, decoded to a texture.
using System;
using UnityEngine;

namespace Storage
{
    /// <summary>An image asset: its decoded texture, the part of it that is drawn, and its id.</summary>
    public class TextureAsset : IDisposable
    {
        public TextureAsset(Texture2D texture)
            : this(texture, texture != null ? new Rect(0, 0, texture.width, texture.height) : default)
        {
        }

        /// <summary>An asset drawn from the <paramref name="rect"/> part of <paramref name="texture"/> (as for vector images).</summary>
        public TextureAsset(Texture2D texture, Rect rect)
        {
            this.texture = texture;
            this.rect = rect;
        }

        /// <summary>The asset's id (its md5), when known.</summary>
        public string assetId { get; set; } = string.Empty;

        /// <summary>The decoded image (null once disposed).</summary>
        public Texture2D texture { get; private set; }

        /// <summary>The part of the texture that is drawn.</summary>
        public Rect rect { get; }

        /// <summary>Frees the texture.</summary>
        public void Dispose()
        {
            if (texture != null)
            {
                UnityEngine.Object.Destroy(texture);
                texture = null;
            }
        }
    }
}

// Stand-in for FairyGUI's NTexture (the UI library is not here): a texture (or a region of one)
// that loaders and images show.
using System;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A texture as the UI uses it.</summary>
    public class NTexture
    {

        public Texture nativeTexture { get; private set; }
        public Texture alphaTexture;
        public DestroyMethod destroyMethod;
        public Rect uvRect;
        public bool rotated;
        public int refCount;

        public NTexture(Texture texture)
        {
            nativeTexture = texture;
            uvRect = new Rect(0, 0, 1, 1);
        }

        /// <summary>The part of the sprite's texture that the sprite covers.</summary>
        public NTexture(Sprite sprite)
        {
            nativeTexture = sprite != null ? sprite.texture : null;
            uvRect = new Rect(0, 0, 1, 1);
            if (sprite != null && sprite.texture != null && sprite.texture.width > 0 && sprite.texture.height > 0)
            {
                Rect r = sprite.textureRect;
                float w = sprite.texture.width;
                float h = sprite.texture.height;
                uvRect = new Rect(r.x / w, r.y / h, r.width / w, r.height / h);
            }
        }

        public NTexture(Texture texture, Texture alphaTexture, float xScale, float yScale)
        {
            nativeTexture = texture;
            this.alphaTexture = alphaTexture;
            uvRect = new Rect(0, 0, xScale, yScale);
        }

        /// <summary>
        /// Here the region becomes uvRect as given, whereas FairyGUI takes it in pixels.
        /// </summary>
        public NTexture(Texture texture, Rect region)
        {
            nativeTexture = texture;
            uvRect = region;
        }

        public NTexture(NTexture root, Rect region, bool rotated)
        {
            nativeTexture = root != null ? root.nativeTexture : null;
            uvRect = region;
            this.rotated = rotated;
        }

        /// <summary>
        /// Here this is the native texture's size, whereas FairyGUI reports the region's size, so
        /// sub-textures differ.
        /// </summary>
        public int width
        {
            get { return nativeTexture != null ? nativeTexture.width : 0; }
        }

        public int height
        {
            get { return nativeTexture != null ? nativeTexture.height : 0; }
        }

        /// <summary>Puts another native texture in.</summary>
        public void Reload(Texture nativeTexture, Texture alphaTexture)
        {
            this.nativeTexture = nativeTexture;
            this.alphaTexture = alphaTexture;
        }

        public void AddRef()
        {
            refCount++;
        }

        public void ReleaseRef()
        {
            refCount--;
        }

        /// <summary>
        /// Here this only drops the references, whereas FairyGUI also destroys or unloads a root
        /// texture according to destroyMethod.
        /// </summary>
        public void Dispose()
        {
            nativeTexture = null;
            alphaTexture = null;
        }
    }
}

// Stand-in for the MediaPipe Unity plugin's Mediapipe.Unity.Experimental.TextureFrame (the plugin is not
// here): a frame buffer of a pool; reading a texture into it ends at once (it keeps only its size).
using UnityEngine;

namespace Mediapipe.Unity.Experimental
{
    /// <summary>A pooled frame buffer.</summary>
    public class TextureFrame
    {
        private readonly TextureFramePool pool;

        internal TextureFrame(TextureFramePool pool, int width, int height)
        {
            this.pool = pool;
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Reads <paramref name="src"/> into the frame: done at once, failed without a texture.</summary>
        public TextureFrameReadRequest ReadTextureAsync(Texture src, bool flipHorizontally, bool flipVertically)
        {
            return new TextureFrameReadRequest(src == null);
        }

        /// <summary>The frame as an image for a task.</summary>
        public Image BuildCPUImage()
        {
            return new Image(Width, Height);
        }

        /// <summary>Gives the frame back to its pool.</summary>
        public void Release()
        {
            pool.Return(this);
        }
    }
}

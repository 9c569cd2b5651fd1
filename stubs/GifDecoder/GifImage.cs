// Stand-in for the GifDecoder library's GifDecoder.GifImage (the library is not here): one decoded
// frame of a GIF, as the whole canvas in the engine's bottom-up pixel order.
using UnityEngine;

namespace GifDecoder
{
    /// <summary>A decoded GIF frame.</summary>
    public class GifImage
    {
        /// <summary>Canvas pixels, bottom row first (ready for Texture2D.SetPixels32).</summary>
        public Color32[] colors;

        /// <summary>How long the frame shows, in seconds.</summary>
        public float DelaySeconds;
    }
}

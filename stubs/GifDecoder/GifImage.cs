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

        /// <summary>The delay, with the browsers' rule for too-short delays: under 0.02 s counts as 0.1 s.</summary>
        public float SafeDelaySeconds
        {
            get { return DelaySeconds < 0.02f ? 0.1f : DelaySeconds; }
        }
    }
}

// Stand-in for AVPro Video's frame resampler, RenderHeads.Media.AVProVideo.ResampleBuffer (the
// plugin is not here): the resampled output frames (none: nothing is decoded).
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>Resampled video frames.</summary>
    public class ResampleBuffer
    {
        /// <summary>The resampled frames, one texture per buffer slot (null: nothing is decoded).</summary>
        public RenderTexture[] OutputTexture
        {
            get { return null; }
        }
    }
}

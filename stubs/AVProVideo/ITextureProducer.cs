// Stand-in for AVPro Video's RenderHeads.Media.AVProVideo.ITextureProducer (the plugin is not
// here): the decoded video frames as textures.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>Gives the current video frame.</summary>
    public interface ITextureProducer
    {
        Texture GetTexture(int index = 0);

        bool RequiresVerticalFlip();
    }
}

// Stand-in for AVPro Video's RenderHeads.Media.AVProVideo.IMediaInfo (the plugin is not here):
// facts about the opened media.
namespace RenderHeads.Media.AVProVideo
{
    /// <summary>Facts about the opened media.</summary>
    public interface IMediaInfo
    {
        /// <summary>Length in seconds (0 when nothing is open).</summary>
        double GetDuration();
    }
}

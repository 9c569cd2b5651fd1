// Stand-in for AVPro Video's RenderHeads.Media.AVProVideo.IMediaControl (the plugin is not here):
// playback state and seeking of a media player.
namespace RenderHeads.Media.AVProVideo
{
    /// <summary>Playback control of a media player.</summary>
    public interface IMediaControl
    {
        bool IsPlaying();

        bool IsPaused();

        bool IsSeeking();

        double GetCurrentTime();

        void Seek(double time);

        void SeekFast(double time);
    }
}

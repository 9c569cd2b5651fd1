// Stand-in for AVPro Video's RenderHeads.Media.AVProVideo.MediaPlayerEvent (the plugin is not
// here): the event a media player raises with its player, event type and error code.
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>A media player's event.</summary>
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        /// <summary>What happened.</summary>
        public enum EventType
        {
            MetaDataReady,
            ReadyToPlay,
            Started,
            FirstFrameReady,
            FinishedPlaying,
            Closing,
            Error,
            SubtitleChange,
            Stalled,
            Unstalled,
            ResolutionChanged,
            StartedSeeking,
            FinishedSeeking,
            StartedBuffering,
            FinishedBuffering
        }
    }
}

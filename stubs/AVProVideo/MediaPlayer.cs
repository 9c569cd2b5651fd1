// Stand-in for AVPro Video's RenderHeads.Media.AVProVideo.MediaPlayer (the plugin and its decoders
// are not here): the component keeps its settings, but no media can be decoded: OpenMedia raises
// an Error event with ErrorCode.LoadFailed on the next frame, and playback state stays stopped.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>A video player component (no decoder here).</summary>
    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo, ITextureProducer
    {
        private readonly MediaPlayerEvent events = new MediaPlayerEvent();
        private readonly ResampleBuffer resampler = new ResampleBuffer();

        /// <summary>Windows-only options.</summary>
        public class OptionsWindows
        {
            public bool useHardwareDecoding = true;
        }

        /// <summary>Apple-only options.</summary>
        public class OptionsApple
        {
            /// <summary>Largest video resolution to pick from an adaptive stream.</summary>
            public enum Resolution
            {
                NoPreference,
                _480p,
                _720p,
                _1080p,
                _1440p,
                _2160p
            }

            public Resolution preferredMaximumResolution = Resolution.NoPreference;
        }

        public OptionsWindows PlatformOptionsWindows { get; } = new OptionsWindows();

        public OptionsApple PlatformOptionsIOS { get; } = new OptionsApple();

        /// <summary>The player's events.</summary>
        public MediaPlayerEvent Events
        {
            get { return events; }
        }

        /// <summary>The media opened last.</summary>
        public MediaPath MediaPath { get; private set; } = new MediaPath();

        public IMediaControl Control
        {
            get { return this; }
        }

        public IMediaInfo Info
        {
            get { return this; }
        }

        public ITextureProducer TextureProducer
        {
            get { return this; }
        }

        public ResampleBuffer FrameResampler
        {
            get { return UseResampler ? resampler : null; }
        }

        public bool UseResampler { get; set; }

        public bool Loop { get; set; }

        public bool AutoOpen { get; set; } = true;

        public bool AutoStart { get; set; } = true;

        public float PlaybackRate { get; set; } = 1f;

        public float AudioVolume { get; set; } = 1f;

        public bool PauseMediaOnAppPause { get; set; } = true;

        public bool PlayMediaOnAppUnpause { get; set; } = true;

        /// <summary>Opens media: accepted, then reported as failed to load on the next frame.</summary>
        public bool OpenMedia(MediaPath path, bool autoPlay = true)
        {
            MediaPath = path ?? new MediaPath();
            EngineLoop.Post(() => events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed));
            return true;
        }

        public void Play()
        {
        }

        public void Pause()
        {
        }

        public void Stop()
        {
        }

        public bool IsPlaying()
        {
            return false;
        }

        public bool IsPaused()
        {
            return false;
        }

        public bool IsSeeking()
        {
            return false;
        }

        public double GetCurrentTime()
        {
            return 0;
        }

        public void Seek(double time)
        {
        }

        public void SeekFast(double time)
        {
        }

        public double GetDuration()
        {
            return 0;
        }

        public Texture GetTexture(int index = 0)
        {
            return null;
        }

        public bool RequiresVerticalFlip()
        {
            return false;
        }
    }
}

// Stand-in for AVPro Video's RenderHeads.Media.AVProVideo.MediaPlayer (the plugin and its decoders
// are not here): OpenMedia opens a file or URL that is there (MediaClock) and reports, on a later
// frame, MetaDataReady, ReadyToPlay, Started (when asked to play) and FirstFrameReady with a blank
// frame; it then plays on the frame clock for the set length and reports FinishedPlaying, or
// starts over when looping. Media that is not there reports an Error with ErrorCode.LoadFailed.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>A video player component (no decoder here: the picture stays blank).</summary>
    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo, ITextureProducer
    {
        private readonly MediaPlayerEvent events = new MediaPlayerEvent();
        private readonly ResampleBuffer resampler = new ResampleBuffer();
        private readonly MediaClock clock;
        private Texture2D frame;
        private int opens;
        private bool opened;
        private bool paused;
        private bool seeking;

        public MediaPlayer()
        {
            clock = new MediaClock(() => PlaybackRate, () => Loop, OnFinished);
        }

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

        /// <summary>Opens media; what follows is reported through <see cref="Events"/> on a later frame.</summary>
        public bool OpenMedia(MediaPath path, bool autoPlay = true)
        {
            MediaPath = path ?? new MediaPath();
            clock.Pause();
            clock.Seek(0f);
            opened = false;
            paused = false;
            int open = ++opens;
            MediaClock.Open(MediaPath.Path, error =>
            {
                if (open != opens)
                {
                    return;
                }
                if (error != null)
                {
                    Debug.LogWarning("[MediaPlayer] cannot open " + error);
                    events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                    return;
                }
                frame = frame ?? new Texture2D(16, 9);
                opened = true;
                events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
                events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                if (autoPlay)
                {
                    Play();
                }
                events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
            });
            return true;
        }

        /// <summary>Plays the opened media (nothing before it is open); Started follows.</summary>
        public void Play()
        {
            if (!opened || clock.Playing)
            {
                return;
            }
            paused = false;
            clock.Play();
            events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
        }

        public void Pause()
        {
            if (clock.Playing)
            {
                clock.Pause();
                paused = true;
            }
        }

        public void Stop()
        {
            clock.Pause();
            paused = false;
        }

        public bool IsPlaying()
        {
            return clock.Playing;
        }

        public bool IsPaused()
        {
            return paused;
        }

        public bool IsSeeking()
        {
            return seeking;
        }

        public double GetCurrentTime()
        {
            return clock.Position;
        }

        /// <summary>Moves the play position; FinishedSeeking follows on the next frame.</summary>
        public void Seek(double time)
        {
            clock.Seek((float)time);
            seeking = true;
            EngineLoop.Post(() =>
            {
                seeking = false;
                events.Invoke(this, MediaPlayerEvent.EventType.FinishedSeeking, ErrorCode.None);
            });
        }

        public void SeekFast(double time)
        {
            Seek(time);
        }

        public double GetDuration()
        {
            return opened ? MediaClock.Duration : 0;
        }

        /// <summary>The current frame (blank) once media is open, else null.</summary>
        public Texture GetTexture(int index = 0)
        {
            return opened ? frame : null;
        }

        public bool RequiresVerticalFlip()
        {
            return false;
        }

        private void OnFinished()
        {
            events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
        }
    }
}

using System.Diagnostics;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// A playing of a <see cref="SoundClip"/> on a channel. Nothing is heard (there is no audio
    /// device); it plays for the clip's length by the clock, pausing with its channel or the mixer.
    /// </summary>
    public class SoundInstance : ISoundInstance
    {
        private readonly Stopwatch _clock = new Stopwatch();
        private bool _paused;
        private bool _stopped;

        public SoundInstance(SoundClip clip, AudioChannel channel)
        {
            Clip = clip;
            Channel = channel;
            _clock.Start();
        }

        public SoundClip Clip { get; }

        public AudioChannel Channel { get; }

        public bool Loop { get; set; }

        public bool Paused
        {
            get { return _paused; }
            set
            {
                _paused = value;
                UpdateClock();
            }
        }

        public bool IsPlaying
        {
            get
            {
                if (_stopped)
                {
                    return false;
                }
                if (Loop || _paused)
                {
                    return true;
                }
                if (Clip == null || _clock.Elapsed.TotalSeconds >= Clip.Duration)
                {
                    _stopped = true;
                    return false;
                }
                return true;
            }
        }

        public float GetDuration()
        {
            return Clip != null ? Clip.Duration : 0f;
        }

        public uint GetPositionMS()
        {
            double ms = _clock.Elapsed.TotalMilliseconds;
            double length = GetDuration() * 1000.0;
            if (length <= 0)
            {
                return 0;
            }
            if (Loop)
            {
                ms %= length;
            }
            return (uint)System.Math.Min(ms, length);
        }

        public void Stop()
        {
            _stopped = true;
            _clock.Stop();
        }

        /// <summary>Runs the clock only while neither this, its channel nor the mixer is paused.</summary>
        internal void UpdateClock()
        {
            if (_stopped)
            {
                return;
            }
            bool running = !_paused && !AudioModule.IsPaused(Channel);
            if (running && !_clock.IsRunning)
            {
                _clock.Start();
            }
            else if (!running && _clock.IsRunning)
            {
                _clock.Stop();
            }
        }
    }
}

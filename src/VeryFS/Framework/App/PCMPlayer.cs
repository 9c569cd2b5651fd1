using System;
using System.Diagnostics;
using UnityEngine;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// Plays a stream of mono PCM audio fed in pieces (16-bit little-endian bytes or float
    /// samples) at <see cref="SourceSampleRate"/>. There is no audio device: the audio "plays"
    /// by the clock for as long as the fed samples last; once feeding is marked complete and
    /// that time has passed, <see cref="OnPlaybackComplete"/> is raised (in the behaviour's
    /// Update).
    /// </summary>
    public class PCMPlayer : MonoBehaviour
    {
        private readonly Stopwatch _clock = new Stopwatch();
        private long _samplesFed;
        private bool _feedingComplete;
        private bool _completeRaised;

        /// <summary>The sample rate of the fed audio, in Hz.</summary>
        public int SourceSampleRate { get; set; } = 16000;

        /// <summary>Raised once when all fed audio has played after feeding was marked complete.</summary>
        public event Action OnPlaybackComplete;

        /// <summary>Whether feeding was marked complete and all fed audio has played.</summary>
        public bool IsPlaybackComplete
        {
            get { return _feedingComplete && PlayedSeconds >= FedSeconds; }
        }

        /// <summary>Whether fed audio is playing now.</summary>
        public bool IsPlaying()
        {
            return _samplesFed > 0 && _clock.IsRunning && _clock.Elapsed.TotalSeconds < FedSeconds;
        }

        /// <summary>How long the fed audio lasts, in seconds.</summary>
        public double FedSeconds
        {
            get { return SourceSampleRate > 0 ? (double)_samplesFed / SourceSampleRate : 0; }
        }

        /// <summary>How long the audio has played, in seconds.</summary>
        public double PlayedSeconds
        {
            get { return Math.Min(_clock.Elapsed.TotalSeconds, FedSeconds); }
        }

        /// <summary>Starts a new stream (what was fed before is dropped).</summary>
        public void BeginFeeding()
        {
            _clock.Reset();
            _samplesFed = 0;
            _feedingComplete = false;
            _completeRaised = false;
        }

        /// <summary>Adds 16-bit little-endian samples.</summary>
        public void FeedByteAudio(byte[] pcm)
        {
            if (pcm != null)
            {
                Feed(pcm.Length / 2);
            }
        }

        /// <summary>Adds float samples (-1 to 1).</summary>
        public void FeedFloatAudio(float[] samples)
        {
            if (samples != null)
            {
                Feed(samples.Length);
            }
        }

        /// <summary>No more audio follows: playback completes when what was fed has played.</summary>
        public void MarkFeedingComplete()
        {
            _feedingComplete = true;
        }

        /// <summary>Stops playing and drops what was fed.</summary>
        public void Stop()
        {
            _clock.Reset();
            _samplesFed = 0;
            _feedingComplete = false;
            _completeRaised = false;
        }

        private void Feed(int samples)
        {
            if (samples <= 0)
            {
                return;
            }
            // A stream that ran dry restarts its clock where the new audio begins.
            if (_clock.Elapsed.TotalSeconds > FedSeconds)
            {
                _clock.Reset();
                _samplesFed = 0;
            }
            _samplesFed += samples;
            _completeRaised = false;
            if (!_clock.IsRunning)
            {
                _clock.Start();
            }
        }

        private void Update()
        {
            if (!_completeRaised && IsPlaybackComplete)
            {
                _completeRaised = true;
                _clock.Stop();
                OnPlaybackComplete?.Invoke();
            }
        }
    }
}

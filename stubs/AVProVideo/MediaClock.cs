// Helper of the video player stand-ins (AVPro Video's MediaPlayer and the app's VLC player; no
// decoder is here). A file or URL opens when it can be fetched like any cloud file: a local file
// (a path or a file:// URL), or an http(s) URL that answers 2xx (this machine, or the server
// stand-in that LoopbackGuard sends other hosts to). An opened video has no picture and lasts
// HOTFIX_VIDEO_SECONDS seconds (3 by default); its play position moves on the frame loop, real
// frame time times the play rate.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Hetu.IDE;
using UnityEngine;
using VeryFS.Creation.Common;

namespace RenderHeads.Media.AVProVideo
{
    /// <summary>Opens media by checking that it is there, and plays it as a clock of its length.</summary>
    internal sealed class MediaClock
    {
        private const float DefaultSeconds = 3f;

        private readonly Func<float> rate;
        private readonly Func<bool> loop;
        private readonly Action ended;

        /// <param name="rate">The play rate, read each frame.</param>
        /// <param name="loop">Whether the end starts the video again, read at the end.</param>
        /// <param name="ended">Called on the frame the video reaches its end without looping.</param>
        public MediaClock(Func<float> rate, Func<bool> loop, Action ended)
        {
            this.rate = rate;
            this.loop = loop;
            this.ended = ended;
        }

        /// <summary>The length of every opened video in seconds (HOTFIX_VIDEO_SECONDS, else 3).</summary>
        public static float Duration
        {
            get
            {
                float seconds;
                string setting = Environment.GetEnvironmentVariable("HOTFIX_VIDEO_SECONDS");
                return float.TryParse(setting, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds > 0f
                    ? seconds
                    : DefaultSeconds;
            }
        }

        /// <summary>The play position in seconds.</summary>
        public float Position { get; private set; }

        /// <summary>Whether the clock runs.</summary>
        public bool Playing { get; private set; }

        /// <summary>
        /// Checks that <paramref name="path"/> is there; <paramref name="opened"/> follows on the
        /// frame loop with null, or with why it cannot be opened.
        /// </summary>
        public static void Open(string path, Action<string> opened)
        {
            CloudFile media = CloudStorage.Instance.Create<CloudFile>(path);
            Task.Run(() => media.LoadFromCloud()).ContinueWith(_ => EngineLoop.Post(() =>
                opened(media.state == StorageState.Completed ? null : path + ": " + media.Error)));
        }

        /// <summary>Runs the clock (from the start when it stands at the end).</summary>
        public void Play()
        {
            if (Playing)
            {
                return;
            }
            if (Position >= Duration)
            {
                Position = 0f;
            }
            Playing = true;
            EngineLoop.FrameStarted += OnFrame;
        }

        /// <summary>Stops the clock where it is.</summary>
        public void Pause()
        {
            Playing = false;
            EngineLoop.FrameStarted -= OnFrame;
        }

        /// <summary>Moves the position to <paramref name="seconds"/>, kept within the length.</summary>
        public void Seek(float seconds)
        {
            Position = Mathf.Clamp(seconds, 0f, Duration);
        }

        private void OnFrame()
        {
            Position += Time.unscaledDeltaTime * rate();
            float duration = Duration;
            if (Position < duration)
            {
                return;
            }
            if (loop())
            {
                Position = 0f;
                return;
            }
            Position = duration;
            Pause();
            ended();
        }
    }
}

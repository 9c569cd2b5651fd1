using System;
using System.IO;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Read-aloud audio of a chat message: either a URL of the audio or its bytes, which are
    /// written to the cache folder. The chat view drives it: it sets IsLoading while fetching,
    /// calls PrepareAudio, waits for IsPrepared, plays localUrl with the clip and asks IsPlaying
    /// through isPlayingDelegate.
    /// </summary>
    public class AudioRes
    {
        public string ossUrl;
        /// <summary>Where the audio is played from: the cached file, or the URL.</summary>
        public string localUrl;
        public bool IsLoading { get; set; }
        public bool IsPrepared { get; private set; }

        /// <summary>Asks the player whether it is playing this audio's clip.</summary>
        public Func<AudioClip, bool> isPlayingDelegate;
        public Action onStateChanged;
        public Action onStopCallBack;

        private bool _playing;
        private byte[] _data;
        private string _fileName;
        private AudioClip _clip;

        public bool IsPlaying => _playing && (isPlayingDelegate == null || isPlayingDelegate(GetAudioClip()));

        public AudioRes()
        {
        }

        public AudioRes(string url)
        {
            ossUrl = url;
        }

        /// <summary>Keeps the audio's bytes; PrepareAudio writes them to the cache.</summary>
        public void SetAudioData(byte[] data, string fileName)
        {
            _data = data;
            _fileName = fileName;
            IsPrepared = false;
        }

        /// <summary>
        /// Makes the audio ready to play: caches the bytes, or plays from the URL, and loads its
        /// clip; IsPrepared is set once the load has ended (the clip is null when it failed).
        /// </summary>
        public async void PrepareAudio()
        {
            if (_data != null && _data.Length > 0 && !string.IsNullOrEmpty(_fileName))
            {
                string dir = Path.Combine(UnityEngine.Application.temporaryCachePath, "im_audio");
                Directory.CreateDirectory(dir);
                localUrl = Path.Combine(dir, Path.GetFileName(_fileName));
                File.WriteAllBytes(localUrl, _data);
            }
            else
            {
                localUrl = ossUrl;
            }
            _clip = string.IsNullOrEmpty(localUrl) ? null
                : await WebRequestUtil.GetAudioClip(File.Exists(localUrl) ? new Uri(Path.GetFullPath(localUrl)).AbsoluteUri : localUrl, AudioType.MPEG, false, null, false);
            IsPrepared = !string.IsNullOrEmpty(localUrl);
            onStateChanged?.Invoke();
        }

        /// <summary>The clip that <see cref="PrepareAudio"/> loaded (null before, or when it failed).</summary>
        public AudioClip GetAudioClip()
        {
            return _clip;
        }

        public void Play()
        {
            _playing = true;
            onStateChanged?.Invoke();
        }

        public void Stop()
        {
            bool wasPlaying = _playing;
            _playing = false;
            onStateChanged?.Invoke();
            if (wasPlaying)
            {
                onStopCallBack?.Invoke();
            }
        }
    }
}

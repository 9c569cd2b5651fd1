/*
 * Plays remote voice clips one after another on a single AudioSource and lowers the other game
 * sounds while they play. Play drops a URL during a mic session, a phone call or a class
 * broadcast; otherwise it starts the download or queues the URL if the manager is busy. The owner
 * must call Update every frame: Update notices a finished clip, counts down the pause between
 * clips and starts the next queued URL. _playToken marks which download is current, so StopAll can
 * discard a download that is still in flight. Native interphone status and the play/stop
 * notifications are sent once per run of clips, not once per clip.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public partial class WalkieTalkieManager
    {
        private const string TAG = "[WalkieTalkieManager]";

        /// <summary>
        /// Static, so IsPlaying and CurrentUrl are shared by every instance. IsPlaying stays true
        /// during the pause between queued clips.
        /// </summary>
        public static bool IsPlaying { get; private set; }
        public static string CurrentUrl { get; private set; }
        public int QueueCount => _playQueue.Count;

        /// <summary>
        /// Holds distinct URLs only; Enqueue skips a URL that is already waiting.
        /// </summary>
        private readonly Queue<string> _playQueue = new Queue<string>();

        private AudioSource _audioSource;
        private AudioClip _audioClip;
        private bool _isDead;
        private bool _isLoading;
        /// <summary>
        /// True from the first clip of a run until SendInterphoneOff, so the ON call and the play
        /// event go out once per run.
        /// </summary>
        private bool _hadSentPlay;
        /// <summary>
        /// Seconds left before the next queued clip starts; zero means no pause is running.
        /// </summary>
        private float _intervalTimer;
        /// <summary>
        /// Each PlayInternal and StopAll increments this, so a download that finishes after a newer
        /// one started can tell that it is stale.
        /// </summary>
        private int _playToken;

        /// <summary>
        /// Pause in seconds that StopCurrent sets between two queued clips.
        /// </summary>
        public float PlayInterval { get; set; } = 1f;

        private bool _volumeDucked;
        /// <summary>
        /// Keyed by source, so RestoreVolume gives each ducked source its own earlier volume.
        /// </summary>
        private Dictionary<AudioSource, float> _savedVolumes = new Dictionary<AudioSource, float>();
        private float _savedVideoVolume = 1f;
        private const float DUCK_FACTOR = 0.25f;

        public WalkieTalkieManager()
        {
            InitAudioSource();
        }

        private void InitAudioSource()
        {
            // An existing object with this name is reused, so several managers share one
            // AudioSource. Only an object created here is marked to survive scene loads.
            var go = GameObject.Find("WalkieTalkieAudioSource");
            if (go == null)
            {
                go = new GameObject("WalkieTalkieAudioSource");
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            _audioSource = go.GetComponent<AudioSource>();
            if (_audioSource == null)
                _audioSource = go.AddComponent<AudioSource>();
            _audioSource.playOnAwake = false;
        }

        public void Play(string url)
        {
            // A null or empty URL is ignored and is never queued.
            if (string.IsNullOrEmpty(url)) return;
            HotLog.LogTrack(TAG, "Play", url);

            // 避让1：手机通话/连麦中
            var micState = ConnectMicphoneMediator.CurreUserConnectMicphoneState;
            var isPhoneCall = NativeViewController.Instance.IsPhoneCallOngoing();
            // A blocked URL is dropped, not queued.
            if (micState == UserConnectMicphoneState.Calling || isPhoneCall)
            {
                HotLog.Debug($"{TAG} Play abort: mic is Calling, micState={micState}, isPhoneCallOngoing={isPhoneCall}");
                return;
            }

            // 避让2：课堂中（有视频/音频在播放）
            var onlineClassInstance = IMHelper.Instance?.OnlineClassInstance;
            var isVoicePlaying = onlineClassInstance != null
                              && onlineClassInstance.BroadcastVoiceInstance != null
                              && onlineClassInstance.BroadcastVoiceInstance.IsBroadcasting;
            var isVideoPlaying = onlineClassInstance != null
                              && onlineClassInstance.BroadcastVideoInstance != null
                              && onlineClassInstance.BroadcastVideoInstance.IsPlaying;
            if (isVoicePlaying || isVideoPlaying)
            {
                return;
            }

            // A gap between clips counts as busy, so a new URL waits its turn instead of cutting
            // in.
            if (IsPlaying || _isLoading || _intervalTimer > 0)
            {
                Enqueue(url);
            }
            else
            {
                PlayInternal(url);
            }
        }

        /// <summary>
        /// A URL that is already waiting is not added again. The URL now playing is not in the
        /// queue, so it can be queued again.
        /// </summary>
        private void Enqueue(string url, string reason = "")
        {
            if (!_playQueue.Contains(url))
            {
                _playQueue.Enqueue(url);
                var eventName = string.IsNullOrEmpty(reason) ? "Enqueue" : $"Enqueue({reason})";
                HotLog.LogTrack(TAG, eventName, url, $"queueSize={_playQueue.Count}");
            }
        }

        private async void PlayInternal(string url)
        {
            // The token is taken before the await. If StopAll or a newer PlayInternal changes
            // _playToken while the download runs, the check after the await fails and the clip is
            // released.
            var token = ++_playToken;
            try
            {
                _isLoading = true;
                // The type is chosen only by the extension. For example, "a.wav" gives WAV, while
                // "a.WAV" or "a.ogg" gives MPEG.
                var audioType = url.EndsWith(".wav") ? AudioType.WAV : AudioType.MPEG;
                var clip = await WebRequestUtil.GetAudioClip(url, audioType);
                if (token != _playToken)
                {
                    if (clip != null) UnityEngine.Object.Destroy(clip);
                    return;
                }
                _isLoading = false;

                // A manager destroyed during the download ends here without touching playback
                // state or the queue; a null clip ends like a failed download.
                if (_isDead) { _isLoading = false; return; }
                if (clip == null) { EndFailedClip(); return; }

                _audioClip = clip;
                IsPlaying = true;
                CurrentUrl = url;

                _audioSource.clip = clip;
                _audioSource.Play();

                // DuckVolume does nothing after the first clip of a run, so the saved volumes stay
                // the ones from before the run.
                DuckVolume();
                if (!_hadSentPlay)
                {
                    _hadSentPlay = true;
                    HotLog.Debug($"[WalkieTalkieManager] [Native Interphone] SetInterphoneStatus ON, url={url}");
                    NativeViewController.Instance.SetInterphoneStatus(true);
                    VeryFacade.Instance.SendNotificationImmediately("EVT_WALKIETALKIE_PLAY", url);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("{0} PlayInternal exception: {1} url={2}", TAG, e, url);
                // A stale request that throws only logs the error, because a newer request now
                // owns the state.
                if (token != _playToken) return;
                _isLoading = false;
                EndFailedClip();
            }
        }

        private void StopCurrent()
        {
            if (!IsPlaying) return;
            HotLog.LogTrack(TAG, "StopCurrent");
            _audioSource.Stop();
            _audioSource.clip = null;
            if (_audioClip != null)
            {
                UnityEngine.Object.Destroy(_audioClip);
                _audioClip = null;
            }
            CurrentUrl = null;

            // When more clips are waiting, IsPlaying, the ducking and the ON status are kept. Only
            // the timer starts, and Update plays the next clip when it runs out.
            if (_playQueue.Count > 0)
            {
                _intervalTimer = PlayInterval;
            }
            else
            {
                IsPlaying = false;
                SendInterphoneOff();
                RestoreVolume();
            }
        }

        private void TryPlayNext()
        {
            if (_playQueue.Count > 0)
            {
                var url = _playQueue.Dequeue();
                PlayInternal(url);
            }
        }

        /// <summary>
        /// A failed clip moves straight to the next queued URL with no pause. The run ends only
        /// when the queue is empty.
        /// </summary>
        private void EndFailedClip()
        {
            IsPlaying = false;
            CurrentUrl = null;
            if (_playQueue.Count > 0)
            {
                TryPlayNext();
                return;
            }
            if (_hadSentPlay)
            {
                SendInterphoneOff();
            }
            RestoreVolume();
        }

        private void SendInterphoneOff()
        {
            _hadSentPlay = false;
            HotLog.Debug($"[WalkieTalkieManager] [Native Interphone] SetInterphoneStatus OFF");
            NativeViewController.Instance.SetInterphoneStatus(false);
            VeryFacade.Instance.SendNotificationImmediately("EVT_WALKIETALKIE_STOP");
        }

        public void Update()
        {
            // The end of a clip is found by polling. The source stops playing on its own once the
            // clip is over.
            if (IsPlaying && _audioSource != null && _audioClip != null && !_audioSource.isPlaying)
            {
                StopCurrent();
            }

            // 间隔播放计时器
            if (_intervalTimer > 0)
            {
                // With PlayInterval 1 and frames of about 0.016 s, the timer crosses zero after
                // about 63 frames, and then TryPlayNext starts the queued URL.
                _intervalTimer -= Time.deltaTime;
                if (_intervalTimer <= 0)
                {
                    _intervalTimer = 0;
                    TryPlayNext();
                }
            }

            // 统一处理 Calling 检查
            if (!IsPlaying && !_isLoading && _intervalTimer <= 0 && _playQueue.Count > 0
                && ConnectMicphoneMediator.CurreUserConnectMicphoneState != UserConnectMicphoneState.Calling
                && !NativeViewController.Instance.IsPhoneCallOngoing())
            {
                var url = _playQueue.Dequeue();
                PlayInternal(url);
            }
        }

        /// <summary>
        /// The current clip keeps playing. When it ends with the queue empty, the run closes as
        /// usual.
        /// </summary>
        public void ClearQueue()
        {
            _playQueue.Clear();
        }

        public void StopAll()
        {
            _playQueue.Clear();
            _isLoading = false;
            // Invalidates any download still running, so its clip is destroyed when it arrives
            // instead of being played.
            _playToken++;
            // The queue is already empty, so a playing clip takes the idle branch of StopCurrent.
            // StopCurrent returns at once if nothing is playing.
            StopCurrent();
        }

        /// <summary>
        /// Lowers every other sound (the other audio sources and the course video) to
        /// <see cref="DUCK_FACTOR"/> of its volume while the clips play; once, until
        /// <see cref="RestoreVolume"/>.
        /// </summary>
        private void DuckVolume()
        {
            if (_volumeDucked)
            {
                return;
            }
            _volumeDucked = true;
            _savedVolumes.Clear();
            // The manager's own source is skipped so the voice clip keeps full volume.
            foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
            {
                if (source == null || source == _audioSource)
                {
                    continue;
                }
                _savedVolumes[source] = source.volume;
                // For example, a source at 0.8 goes down to 0.2 and 0.8 is saved.
                source.volume = source.volume * DUCK_FACTOR;
            }
            var video = UINewVideoPlayer.Current;
            if (video != null && video.mPlayer != null)
            {
                _savedVideoVolume = video.mPlayer.volume;
                video.mPlayer.volume = _savedVideoVolume * DUCK_FACTOR;
            }
        }

        /// <summary>Gives the sounds lowered by <see cref="DuckVolume"/> their volume back (nothing if none was lowered).</summary>
        private void RestoreVolume()
        {
            if (!_volumeDucked)
            {
                return;
            }
            _volumeDucked = false;
            foreach (var pair in _savedVolumes)
            {
                // The null test skips sources that were destroyed while ducked.
                if (pair.Key != null)
                {
                    pair.Key.volume = pair.Value;
                }
            }
            _savedVolumes.Clear();
            var video = UINewVideoPlayer.Current;
            if (video != null && video.mPlayer != null)
            {
                video.mPlayer.volume = _savedVideoVolume;
            }
        }

        public void Destroy()
        {
            HotLog.LogTrack(TAG, "Destroy");
            // Setting _isDead makes a download that is still pending return without starting
            // playback.
            _isDead = true;
            _isLoading = false;
            _hadSentPlay = false;
            _playQueue.Clear();

            if (IsPlaying)
            {
                _audioSource.Stop();
                _audioSource.clip = null;
                if (_audioClip != null)
                {
                    UnityEngine.Object.Destroy(_audioClip);
                    _audioClip = null;
                }
                IsPlaying = false;
                CurrentUrl = null;
            }
            RestoreVolume();

            if (_audioSource != null)
            {
                // This destroys the shared object that InitAudioSource found or created, so other
                // instances lose their source as well.
                UnityEngine.Object.Destroy(_audioSource.gameObject);
                _audioSource = null;
            }
        }
    }
}

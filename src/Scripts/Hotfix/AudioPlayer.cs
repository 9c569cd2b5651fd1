/*
 * Wraps one Unity AudioSource to play named clips, with resume from a position, pause and unpause,
 * and stopping by name or by file name. Play and Stop post EVT_AUDIO_PLAYED and EVT_AUDIO_STOPPED
 * through the facade, so views can follow the current voice by its name. _lastAudioName identifies
 * what is playing. _audioOpened and _paused let the per-frame Update spot a clip that ended by
 * itself and run Stop for it. That end-of-clip stop event only fires if the owner calls Update
 * every frame.
 */
using System.IO;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class AudioPlayer
    {
        public string PlayingVoiceName => _lastAudioName;
        
        private AudioSource _audioSource;
        private string _lastAudioName;
        private bool _audioOpened;
        private bool _paused;

        /// <summary>
        /// Builds the listener and the AudioSource through OnlineClass's static find-or-create
        /// helpers, so every player built this way shares the same named AudioSource.
        /// </summary>
        public AudioPlayer()
        {
            OnlineClass.InitAudioLisener();
            _audioSource = OnlineClass.InitAudioSource();
        }

        public AudioPlayer(AudioSource audioSource)
        {
            _audioSource = audioSource;
        }

        /// <summary>
        /// 播放音频，支持播放进度续播
        /// </summary>
        /// <param name="audioName">音频名（用于中断当前播放）</param>
        /// <param name="clip"></param>
        /// <param name="time">播放进度</param>
        public void Play(string audioName, AudioClip clip, float time = 0)
        {
            // A different name stops the current audio first and posts its stop event; the same
            // name restarts playback without a stop event. The stop runs before the null check, so
            // Play(otherName, null) acts as a plain stop.
            if (audioName != _lastAudioName)
                Stop();

            if (clip == null)
                return;

            _lastAudioName = audioName;
            // Time is reset before the new clip is assigned so an old position can't carry over.
            // An offset of 0.01 s or less starts from zero; for example, time = 12.5 starts at
            // 12.5 s.
            _audioSource.time = 0;
            _audioSource.clip = clip;
            if (time > 0.01f)
                _audioSource.time = time;
            _audioSource.Play();

            VeryFacade.Instance.SendNotification("EVT_AUDIO_PLAYED", audioName);
            _paused = false;
        }

        /// <summary>
        /// 暂停当前播放
        /// </summary>
        public void Pause()
        {
            if (_audioSource != null && _audioSource.isPlaying)
            {
                _audioSource?.Pause();
                _paused = true;
            }
        }
        /// <summary>
        /// 继续播放
        /// </summary>
        public void UnPause()
        {
            if (_paused)
            {
                _audioSource?.UnPause();
                _paused = false;
            }
        }

        /// <summary>
        /// 是否正在播放
        /// </summary>
        public bool IsPlaying => _audioSource.isPlaying;

        public AudioClip Clip => _audioSource.clip;
        
        public float time {
            get => _audioSource.time;
            set => _audioSource.time = value;
        }

        /// <summary>
        /// 立即结束音频播放
        /// </summary>
        public void Stop()
        {
            // The event is sent only when a name is set, and the name is cleared at the end, so
            // repeated Stop calls post it once. It is sent immediately so listeners receive the
            // old name before it is cleared.
            if (!string.IsNullOrEmpty(_lastAudioName))
                VeryFacade.Instance.SendNotificationImmediately("EVT_AUDIO_STOPPED", _lastAudioName);
            _paused = false;
            _audioOpened = false;
            _audioSource.Stop();
            _audioSource.clip = null;
            _lastAudioName = null;
        }

        public void StopSound(string audioName)
        {
            // Only the file-name parts are compared, so "a/b/voice.mp3" matches "c/voice.mp3".
            if (Path.GetFileName(audioName) == Path.GetFileName(_lastAudioName))
            {
                Stop();
            }
        }

        /// <summary>
        /// 通过匹配音频完整路径名，判断是否要终止音频播放
        /// </summary>
        /// <param name="audioName"></param>
        /// <param name="isDisposable">是否销毁AudioCilp</param>
        public void StopSoundByAudioName(string audioName, bool isDisposable)
        {
            if (Path.GetFileName(audioName) == Path.GetFileName(_lastAudioName))
            {
                // The clip is captured before Stop clears it from the source, so it can still be
                // destroyed afterwards when isDisposable is true.
                var clip = _audioSource.clip;
                Stop();
                if (isDisposable)
                {
                    if (clip != null)
                    {
                        UnityEngine.Object.DestroyImmediate(clip);
                    }
                }
            }
        }

        public void Update()
        {
            if (_audioSource != null)
            {
                // _audioOpened records that playback actually started, so the check below can't
                // stop a clip that was assigned but has not begun playing.
                if (_audioSource.clip != null && _audioSource.isPlaying)
                {
                    if (!_audioOpened)
                    {
                        _audioOpened = true;
                    }
                }

                // A clip that ends by itself clears isPlaying without setting _paused, so it is
                // stopped here to post the stop event. The check is skipped while the app is
                // unfocused.
                if (UnityEngine.Application.isFocused && _audioOpened && !_audioSource.isPlaying && !_paused)
                {
                    Stop();
                }
            }
        }
    }
}

/*
 * Plays queued broadcast audio URLs one at a time, driven by the app's per-frame update.
 * AddBroadVoice and AddPresetVoice fill two FIFO queues. Update takes broadcast entries before
 * preset ones, and only when no audio or video is playing, no clip is loading and the last played
 * clip has been released. Each cycle downloads the clip, plays a chime, checks again that nothing
 * else has started, and plays the clip only while the app is in the IDE. Destroy removes the
 * update hook and sets _isDead so that pending awaits stop before they reach the player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class BroadcastVoice
    {
        private const string TAG = "BroadcastVoice";

        /// <summary>
        /// True while a clip is being fetched or while its chime plays, and while the player is
        /// playing the clip this object last gave it; any other clip in the same player does not
        /// count.
        /// </summary>
        public bool IsBroadcasting => _loadingClip || _audioPlayer.IsPlaying && _audioPlayer.Clip == _audioClip;

        private AppProxy _appProxy;
        private AudioPlayer _audioPlayer;

        /// <summary>
        /// Set by Destroy and checked after each await in Update, because an async call already in
        /// flight keeps running after the hook is removed.
        /// </summary>
        private bool _isDead = false;
        private Queue<string> _broadVoiceQueue = new Queue<string>();
        private Queue<string> _presetVoiceQueue = new Queue<string>();

        /// <summary>
        /// Keeps only one download-and-play cycle in flight. Every exit after it is set clears it
        /// again, except the _isDead returns, which leave it set after Destroy.
        /// </summary>
        private bool _loadingClip = false;
        /// <summary>
        /// The clip last handed to the player. It is kept until the player moves on so
        /// IsBroadcasting can compare against it, and while it is non-null no new URL is dequeued.
        /// </summary>
        private AudioClip _audioClip;

        private ISoundInstance _soundBeforePlay;
        public BroadcastVoice(AppProxy appProxy, AudioPlayer audioPlayer)
        {
            _appProxy = appProxy;
            _audioPlayer = audioPlayer;
            AudioModule.LoadSound(OnlineClassConst.BroadcastVoiceBefore);
            // Picks the IDE mediator whose restart box or tutorial state can hold broadcasts back.
            // For CPPNew with any other CppIdeType it stays null, and that check is skipped.
            if (appProxy.CodeIdeType == CodeIDEType.PythonSoft)
            {
                _pythonSoftMediator = VeryFacade.Instance.RetrieveMediator("PopupPythonIDESoftMediator") as PopupPythonIDESoftMediator;
            }
            else if (appProxy.CodeIdeType == CodeIDEType.CPP)
            {
                _pythonSoftMediator = VeryFacade.Instance.RetrieveMediator("PopupCppCodeIDEMediator") as PopupCppCodeIDEMediator;
            }
            else if (appProxy.CodeIdeType == CodeIDEType.CPPNew)
            {
                if (appProxy.CppIdeType == CppIDEType.CppNewSoft)
                {
                    _pythonSoftMediator = VeryFacade.Instance.RetrieveMediator("PopupCppNewCodeIDEMediator") as PopupCppNewCodeIDEMediator;
                }
                else if (appProxy.CppIdeType == CppIDEType.CppNewHard)
                {
                    _pythonSoftMediator = VeryFacade.Instance.RetrieveMediator("PopupCppNewHardwareIDEMediator") as PopupCppNewHardwareIDEMediator;
                }
            }
            else
            {
                _pythonSoftMediator = VeryFacade.Instance.RetrieveMediator("PopupPythonIDESoftMediator") as PopupPythonIDESoftMediator;
            }
            
            // From here Update runs every frame until Destroy removes it.
            AppModule.onUpdate += Update;
        }

        private bool _avPlaying;
        private ICodeIdeMediator _pythonSoftMediator;

        public async void Update()
        {
            BroadcastVideo broadCastVideo = IMHelper.Instance.OnlineClassInstance.BroadcastVideoInstance;
            bool isVideoPlaying = false;
            if (broadCastVideo != null)
            {
                isVideoPlaying = broadCastVideo.IsPlaying;
            }

            // Update is async void and is called every frame, so frames that arrive while an
            // earlier call is still downloading or waiting for the chime stop here.
            if (_loadingClip) return;

            if (WalkieTalkieManager.IsPlaying) return;
            //如果已经显示连接蓝牙键盘的话就不播放
            if (PopupLoadingMediator.IsVisible && PopupBluetoothKeyboardTipsMediator.IsVisible)
                return;

            if(_pythonSoftMediator != null && _pythonSoftMediator.ViewController != null && (_pythonSoftMediator.ViewController.RestartBoxShow || _pythonSoftMediator.ViewController.tutorialIndex > 0))
            {
                return;
            }

            // Frees the previous clip only once the player is idle and no longer holds it.
            // Clearing the field is what lets the next queued URL start.
            if (_audioClip != null && !_audioPlayer.IsPlaying && _audioPlayer.Clip != _audioClip)
            {
                UnityEngine.Object.Destroy(_audioClip);
                _audioClip = null;
            }

            // avPlayingExtension lets other code report playback of its own; it is asked only when
            // the player and the current video are both idle.
            _avPlaying = _audioPlayer.IsPlaying || (VideoPlayerControl.Current != null && VideoPlayerControl.Current.IsPlaying);
            if (!_avPlaying && avPlayingExtension != null)
            {
                _avPlaying = avPlayingExtension();
            }

            if (!_avPlaying && (_broadVoiceQueue.Count > 0 || _presetVoiceQueue.Count > 0) && !_loadingClip && _audioClip == null)
            {
                string url = "";
                // Broadcast entries always come first. Preset entries also wait while the
                // broadcast video plays; if only presets are queued during a video, url stays
                // empty and nothing is dequeued.
                if (_broadVoiceQueue.Count > 0)
                {
                    url = _broadVoiceQueue.Dequeue();
                }
                else if (_presetVoiceQueue.Count > 0&&!isVideoPlaying)
                {
                    url = _presetVoiceQueue.Dequeue();
                }
                if (!string.IsNullOrEmpty(url))
                {
                    try
                    {
                        _loadingClip = true;
                        
                        // Example: "x/intro.wav" loads as WAV; any other ending is requested as
                        // MPEG.
                        AudioType audioType = url.EndsWith(".wav") ? AudioType.WAV : AudioType.MPEG;
                        var clip = await WebRequestUtil.GetAudioClip(url,audioType);
                        if (clip == null)
                            throw new Exception("clip is null");

                        if (_isDead) return;

                        _soundBeforePlay = AudioModule.PlaySound(OnlineClassConst.BroadcastVoiceBefore);
                        // During the chime _loadingClip is still true, so IsBroadcasting reports
                        // true and later frames return early.
                        await FSTask.When(() => !_soundBeforePlay.IsPlaying);
                        if (_isDead) return;
                        // Checked again because other audio or video may have started during the
                        // download and chime; in that case the URL is dropped, not requeued.
                        _avPlaying = _audioPlayer.IsPlaying || (VideoPlayerControl.Current != null && VideoPlayerControl.Current.IsPlaying);
                        if (!_avPlaying && avPlayingExtension != null)
                        {
                            _avPlaying = avPlayingExtension();
                        }
                        if (_avPlaying)
                        {
                            _loadingClip = false;
                            return;
                        }

                        // Outside the IDE state the URL is used up without being played.
                        if (_appProxy.Status == AppStatus.InIDE)
                        {
                            _audioClip = clip;
                            _audioPlayer.Play(url, clip);
                            _loadingClip = false;
                            VeryFacade.Instance.SendNotificationImmediately("EVT_BROADCAST_AUDIO", url);
                        }
                        else
                        {
                            _loadingClip = false;
                        }
                    }
                    catch (Exception e)
                    {
                        _loadingClip = false;
                        Debug.LogErrorFormat("BroadcastVoice Update exception {0}  url= {1}", e.ToString(), url);
                    }
                }
            }
        }

        public void Destroy()
        {
            HotLog.LogTrack(TAG, "Destroy");
            // The hook is removed before the queues are cleared, so no later frame can dequeue
            // from them.
            AppModule.onUpdate -= Update;
            _isDead = true;
            Clear();
        }

        /// <summary>
        /// 添加广播音频
        /// </summary>
        /// <param name="audioUrl"></param>
        public void AddBroadVoice(string audioUrl)
        {
            HotLog.LogTrack(TAG, "AddBroadVoice", audioUrl);
            if (string.IsNullOrEmpty(audioUrl)) return;
            // Only URLs still waiting count as duplicates; a URL that was already dequeued can be
            // queued again.
            if (_broadVoiceQueue.Contains(audioUrl)) return;

            // The first broadcast into an empty queue stops current audio, pauses video and sends
            // a notification, even when the check below then drops the URL because a call is
            // active.
            if (_broadVoiceQueue.Count == 0)
            {
                _audioPlayer?.Stop();
                VideoPlayerControl.Current?.Pause();
                VeryFacade.Instance.SendNotification("EVT_ADDBROADCAST_AUDIO");
            }
            
            //通话中，丢弃广播相关
            if (ConnectMicphoneMediator.CurreUserConnectMicphoneState == UserConnectMicphoneState.Calling)
            {
                return;
            }
            
            _broadVoiceQueue.Enqueue(audioUrl);
            
        }
        
        /// <summary>
        /// 添加预设音频
        /// </summary>
        /// <param name="audioUrl"></param>
        public void AddPresetVoice(string audioUrl)
        {
            HotLog.LogTrack(TAG, "AddPresetVoice", audioUrl);

            if (string.IsNullOrEmpty(audioUrl)) return;
            if (_presetVoiceQueue.Contains(audioUrl)) return;

            //通话中，丢弃广播相关
            if (ConnectMicphoneMediator.CurreUserConnectMicphoneState == UserConnectMicphoneState.Calling)
            {
                return;
            }
            
            _presetVoiceQueue.Enqueue(audioUrl);
        }




        /// <summary>
        /// 清除所有数据
        /// </summary>
        public void Clear()
        {
            _broadVoiceQueue.Clear();
            _presetVoiceQueue.Clear();
        }

        /// <summary>
        /// Static, so one callback is shared by every BroadcastVoice instance.
        /// </summary>
        public static Func<bool> avPlayingExtension;
    }
}

/*
 * Stage element that wraps a UINewVideoPlayer inside a FairyGUI component. It forwards play, stop,
 * pause and query calls to the player and re-raises the player's completion as an onComplete
 * event. The owner must call UpdateVideoPlayer every frame: it polls a hidden S+K+P key chord,
 * tells the app facade when playback starts or stops, records which whole seconds have been
 * watched, and fires playDuration and end events. A load error is retried once against a fallback
 * URL, which must be set after Setup because Setup clears it. Adding the element to the stage or
 * removing it notifies the facade and clears the delayed-hide flag.
 */
using FairyGUI;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Runtime
{
    /// <summary>
    /// 只为视频服务
    /// </summary>
    public class NewVideoPlayerElement : GUIElement, IPlayable
    {
        public readonly EventListener onComplete;
        public UINewVideoPlayer VideoPlayer => _videoPlayer;

        /// <summary>
        /// This counts the distinct whole seconds sampled during playback, not elapsed time, so
        /// seeking back over watched parts adds nothing.
        /// </summary>
        public int watchedSecondsLength => _watchedSeconds.Count;

        public string fallbackVideoUrl
        {
            get => _videoPlayer.fallbackUrl;
            set => _videoPlayer.fallbackUrl = value;
        }
        
        private UINewVideoPlayer _videoPlayer;
        /// <summary>
        /// _watchTimer accumulates frame time while the video plays and is drained in steps of
        /// _watchDelta, so the position is sampled about four times a second.
        /// </summary>
        private float _watchTimer = 0f;
        private float _watchDelta = 0.25f;

        private System.Collections.Generic.List<int> _watchedSeconds = new System.Collections.Generic.List<int>();

        public string videoName;
        public bool canFastForward = false;
        public int videoId;
        public bool isInDelayHide = false;
        private bool _skipBanFastForward = false;
        private bool _prevPlaying = false;
        /// <summary>
        /// There is one flag per key of the S, K, P chord; each is set on key down and cleared on
        /// key up.
        /// </summary>
        private bool[] _skipStates = new bool[3];

        public NewVideoPlayerElement(string resName, string packageName) : base(UIPackage.CreateObject(packageName, UINewVideoPlayer.FixResName(resName)))
        {
            _videoPlayer = new UINewVideoPlayer(go.asCom, false);
            _videoPlayer.enableExceptionRecover = true;
            _videoPlayer.scene = 1;
            _videoPlayer.canDragForwardFunc = CanDragFowardFunctor;
            onComplete = GetEventListener("onComplete");
            id = -99;
            name = resName;
            _videoPlayer.OnCompleteAction += HandleVideoComplete;
            _videoPlayer.OnPreparedFinished += OnPrepareFinish;
            _videoPlayer.OnErrorReceivedCallback += HandleVideoError;
        }

        private void OnPrepareFinish()
        {
            EventManager.FireEvent("video.event", "begin");
        }

        private void HandleVideoError(string errorMsg)
        {
            HotLog.Info($"[NewVideoPlayerElement] HandleVideoError:{errorMsg}");
            // Errors that arrive after more than one second of playback, or while a seek is
            // pending, are ignored, so the fallback only covers failures at startup.
            if (VideoPlayer?.mPlayer?.time > 1f || VideoPlayer.pendingSeekTime > -1f)
            {
                HotLog.Info("[NewVideoPlayerElement] 视频播放中出错直接不处理");
                return;
            }
            // hasUsedFallback limits the retry to one switch per Setup. It is set before
            // switching, so a second error coming from the fallback source falls through to the
            // else branch.
            if (!_videoPlayer.hasUsedFallback && !string.IsNullOrEmpty(fallbackVideoUrl))
            {
                HotLog.Info($"[NewVideoPlayerElement] 原视频加载失败，尝试使用备用资源重试: {fallbackVideoUrl}");
                _videoPlayer.hasUsedFallback = true;
                _videoPlayer.isErrorHandledInternally = true;
                _videoPlayer.SwitchToFallbackSource(fallbackVideoUrl);
            }
            else
            {
                // 如果是备用资源失败了，或者没有备用资源，则上报错误
                if (errorMsg.Contains(_videoPlayer.CurrentKey) && !string.IsNullOrEmpty(fallbackVideoUrl))
                {
                    // 刚触发原资源失败，等待备选资源成功/失败，暂不上报最终失败
                    return; 
                }
                
                HotLog.Error($"[NewVideoPlayerElement] 视频播放彻底失败: {errorMsg}");
            }
        }

        private async void ShowErrorPopup()
        {
            await UIModule.MsgBox($"播放失败", "视频加载失败，请检查网络设置后重试！", MsgBoxType.Default);
        }

        public bool Paused
        {
            get => _videoPlayer.Paused;
            set => _videoPlayer.Paused = value;
        }
        /// <summary>
        /// Call this before setting fallbackVideoUrl and before Play, because it clears the
        /// fallback state and the watched-seconds list. Windowed sizes are given in design pixels
        /// and are multiplied by AVGStage.DesignScale; for example, 1334 by 750 at a scale of 0.5
        /// becomes 667 by 375.
        /// </summary>
        public void Setup(bool isStayEnd = true, bool isWindowed = false, float x = 0, float y = 0, float width = 1334, float height = 750)
        {
            _videoPlayer.hasUsedFallback = false;
            fallbackVideoUrl = string.Empty;
            _videoPlayer.Setup(isStayEnd, isWindowed);
            if (isWindowed)
            {
                SetXY(x, y);
                SetSize(width * AVGStage.DesignScale, height * AVGStage.DesignScale);
            }
            else
            {
                MakeFullScreen();
            }

            _watchedSeconds.Clear();
        }

        public void UpdateVideoPlayer()
        {
            UpdateSkipFastForward();
            var playingState = _videoPlayer.playing;
            if (playingState)
            {
                _watchTimer += Time.deltaTime;
                // Comparing against the previous frame's state makes each notification fire once
                // per transition: it sends false when playback starts and true when it stops.
                if (playingState != _prevPlaying)
                {
                    VeryFacade.Instance.SendNotification("EVT_CHECK_NO_INPUT", false);
                }
            }
            else if (playingState != _prevPlaying)
            {
                VeryFacade.Instance.SendNotification("EVT_CHECK_NO_INPUT", true);
            }

            _prevPlaying = playingState;
            _videoPlayer.UpdateVideoPlayer();
            // With the 0.25 s step, an accumulated 0.3 s fires once and leaves 0.05 s behind. The
            // truncated position is added to the watched list only if it is not already there.
            if (playingState && _watchTimer > _watchDelta)
            {
                _watchTimer -= _watchDelta;
                int timeInt = (int)_videoPlayer.TimeNow;
                if (!_watchedSeconds.Contains(timeInt))
                {
                    _watchedSeconds.Add(timeInt);
                }
                int intTime = Mathf.FloorToInt(_videoPlayer.TimeNow);
                EventManager.FireEvent("video.playDuration", intTime.ToString());
            }

            // This fires on every playing frame within the last half second, so a single video can
            // raise several end events.
            if (playingState && _videoPlayer.totalLen > 0 && _videoPlayer.totalLen - _videoPlayer.TimeNow < 0.5f)
            {
                EventManager.FireEvent("video.event", "end");
            }
        }

        private void HandleVideoComplete(string url)
        {
            DispatchEvent("onComplete", this, url);
        }

        /// <summary>
        /// Forward dragging is allowed when AppDefines.IsAirTest is set, when canFastForward is
        /// set, or after the hidden key chord has turned the override on.
        /// </summary>
        private bool CanDragFowardFunctor()
        {
            if (AppDefines.IsAirTest)
            {
                return true;
            }
            return canFastForward || _skipBanFastForward;
        }

        public override void AddToStage()
        {
            base.AddToStage();
            isInDelayHide = false;
            VeryFacade.Instance.SendNotification("EVT_ENTER_VIDEOPLAYERELEMENT", this);
            VeryFacade.Instance.SendNotification("TECH_KEY_ENTER", null);
            _videoPlayer.AddToStage();
        }

        /// <summary>
        /// isInDelayHide is cleared first, so a pending delayed hide will not remove the element a
        /// second time. The facade is then told that no video element is active.
        /// </summary>
        public override void RemoveFromStage()
        {
            isInDelayHide = false;
            VeryFacade.Instance.SendNotification("EVT_ENTER_VIDEOPLAYERELEMENT", null);
            VeryFacade.Instance.SendNotification("EVT_CHECK_NO_INPUT", false);
            _videoPlayer.RemoveFromStage();
            base.RemoveFromStage();
        }

        public override void Dispose()
        {
            _videoPlayer.OnCompleteAction -= HandleVideoComplete;
            _videoPlayer.OnPreparedFinished -= OnPrepareFinish;
            _videoPlayer.OnErrorReceivedCallback -= HandleVideoError;
            _videoPlayer.Dispose();
            base.Dispose();
        }

        public bool IsPlaying => _videoPlayer.IsPlaying;
        public string CurrentKey => _videoPlayer.CurrentKey;
        public bool IsLoop => _videoPlayer.IsLoop;

        public float VideoTime => _videoPlayer.TimeNow;

        public float Speed { get; set; }
        
        public bool Playing
        {
            get => _videoPlayer.playing;
        }
        public void Play(string key, bool loop)
        {
            _videoPlayer.Play(key, loop);
        }

        public void Stop()
        {
            _videoPlayer.Stop();
        }

        /// <summary>
        /// All three keys must be held at once: when one of them goes down while the other two
        /// flags are still set, the override flips. Releasing any key clears its flag, so one pass
        /// through the chord toggles the override only once.
        /// </summary>
        private void UpdateSkipFastForward()
        {
            if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.K) || Input.GetKeyDown(KeyCode.P))
            {
                if (Input.GetKeyDown(KeyCode.S))
                {
                    _skipStates[0] = true;
                }

                if (Input.GetKeyDown(KeyCode.K))
                {
                    _skipStates[1] = true;
                }

                if (Input.GetKeyDown(KeyCode.P))
                {
                    _skipStates[2] = true;
                }

                if (_skipStates[0] && _skipStates[1] && _skipStates[2])
                {
                    _skipBanFastForward = !_skipBanFastForward;
                    HotLog.Debug($"[Video]Change state to {_skipBanFastForward}");
                }
            }

            if (Input.GetKeyUp(KeyCode.S))
            {
                _skipStates[0] = false;
            }

            if (Input.GetKeyUp(KeyCode.K))
            {
                _skipStates[1] = false;
            }

            if (Input.GetKeyUp(KeyCode.P))
            {
                _skipStates[2] = false;
            }
        }
    }
}

/*
 * Wraps a Unity VideoPlayer in a FairyGUI component that shows the rendered frames, a seek slider,
 * elapsed and total time, and replay and exit buttons. The constructor wires UI input and player
 * events. Play sets the URL and prepares it, prepareCompleted starts playback from zero, and
 * started sends a page_show notification. Per-frame work runs in the frameReady handler, which
 * throttles progress updates, applies seeks made on the slider and hides the pause overlay after a
 * delay. Two controllers hold the shared display state: mState for the main component and
 * mCtrlState for the control bar.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using UnityEngine.Video;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Runtime
{
    public class VideoPlayerElement : GUIElement, IPlayable
    {
        private readonly VideoPlayer mPlayer;
        private readonly GLoader mView;
        private readonly Controller mState;
        private readonly Controller mCtrlState;
        private readonly GSlider mProgress;
        private readonly GTextField mTxtProgress;

        private float mLastUpdateTime;
        /// <summary>
        /// Set when a slider touch begins so that OnPlaying stops moving the slider, and cleared by
        /// OnPlaying once it has applied the seek.
        /// </summary>
        private bool mSeekMode = false;
        /// <summary>
        /// True while the finger is down; the seek waits until it is released.
        /// </summary>
        private bool mIsSeeking = false;

        /// <summary>
        /// Raised through DispatchEvent with the player URL as data, both at the loop point and
        /// when exit is pressed.
        /// </summary>
        public readonly EventListener onComplete;

        /// <summary>
        /// Set by the exit button and cleared in AddToStage; while it is set, each delivered frame
        /// stops the player.
        /// </summary>
        private bool mIsFinish = false;
        private GTextField mErrorTextField;

        /// <summary>
        /// Indices for mState. mCtrlState reuses 0 and 1: it is set to StatePause while the player
        /// is playing and to StateNormal otherwise.
        /// </summary>
        private const int StateNormal = 0;
        private const int StatePause = 1;
        private const int StateEnd = 2;
        private const int StateWaiting = 3;
        private const int StateError = 4;

        private float startTime;

        public VideoPlayerElement(VideoPlayer player, string resName, string packageName)
            : base(UIPackage.CreateObject(packageName, resName))
        {
            onComplete = GetEventListener("onComplete");
        
            var com = go.asCom;
            mPlayer = player;
            mPlayer.aspectRatio = VideoAspectRatio.FitInside;
            mState = com.GetController("state");
            mState.selectedIndex = StateNormal;
            mView = com.GetChild("view").asLoader;
            mView.texture = new NTexture(mPlayer.targetTexture);

            mErrorTextField = com.GetChild("txtError").asTextField;
            mErrorTextField.text = "";
            var controlBar = com.GetChild("controlBar").asCom;
            mCtrlState = controlBar.GetController("state");
            mCtrlState.selectedIndex = StateNormal;

            var btnPlay = controlBar.GetChild("btnPlay").asButton;
            btnPlay.onClick.Add(PlayOrPause);
            // A double click toggles playback. A single click flips mState between Normal and
            // Pause, leaves End, Waiting and Error alone, and restarts the 5 s hide timer that
            // OnPlaying checks.
            mView.onClick.Add((context) =>
            {
                if (context.inputEvent.isDoubleClick)
                    PlayOrPause();
                else
                {
                    if (mState.selectedIndex == StateNormal) {
                        mState.selectedIndex = StatePause;
                    } else if (mState.selectedIndex == StatePause) {
                        mState.selectedIndex = StateNormal;
                    }
                    
                    mCtrlState.selectedIndex = mPlayer.isPlaying ? StatePause : StateNormal;
                    mShowStatePauseTime = Time.time;
                }
            });

            // On any entry into Pause, resyncs the control bar with the player and restarts the
            // hide timer.
            mState.onChanged.Add(() =>
            {
                if (mState.selectedIndex == StatePause)
                {

                    mCtrlState.selectedIndex = mPlayer.isPlaying ? StatePause : StateNormal;
                    mShowStatePauseTime = Time.time;
                }
            });

            mProgress = controlBar.GetChild("progress").asSlider;
            mProgress.value = 0;
            // The slider works in percent, from 0 to 100; seek times are derived as length * value
            // * 0.01.
            mProgress.max = 100;

            // Maps touch x to a clamped 0..1 fraction of the slider width: on a 200-wide slider
            // touched at local x 50, the value becomes 25, and a 120 s video shows 30 s. Capturing
            // the touch keeps move and end events coming to the slider.
            mProgress.onTouchBegin.Add((context) =>
            {
                mSeekMode = true;
                mIsSeeking = true;
                var input = context.inputEvent;
                Vector2 mousePositionInComponentLocal = mProgress.GlobalToLocal(new Vector2(input.x, input.y));
                var witdh = mProgress.width;
                float positionPercent = Mathf.Clamp01((float)(mousePositionInComponentLocal.x / witdh));
                mProgress.value = positionPercent * 100;
                context.CaptureTouch();
            
                // Skipped while length is 0, which also avoids a division by zero in
                // SetProgressText.
                if (mPlayer.length > 0)
                {
                    var totalLength = mPlayer.length;
                    var needSetTime = totalLength * mProgress.value * 0.01f;
                    SetProgressText(totalLength, needSetTime);
                }
            });
            mProgress.onTouchMove.Add((context) =>
            {
                var input = context.inputEvent;
                Vector2 mousePositionInComponentLocal = mProgress.GlobalToLocal(new Vector2(input.x, input.y));
                var witdh = mProgress.width;
                float positionPercent = Mathf.Clamp01((float)(mousePositionInComponentLocal.x / witdh));
                mProgress.value = positionPercent * 100;
                
                if (mPlayer.length > 0)
                {
                    var totalLength = mPlayer.length;
                    var needSetTime = totalLength * mProgress.value * 0.01f;
                    SetProgressText(totalLength, needSetTime);
                }
            });
            // Release keeps mSeekMode but clears mIsSeeking, so OnPlaying applies the seek on a
            // later frame once canSetTime allows it.
            mProgress.onTouchEnd.Add(() =>
            {
                mSeekMode = true;
                mIsSeeking = false;
                mShowStatePauseTime = Time.time;
            });
            // The time label is optional; SetProgressText returns early when it is null.
            mTxtProgress = controlBar.GetChild("txtProgress")?.asTextField;

            var btnReplay = com.GetChild("btnReplay").asButton;
            // Rewinds to zero and restarts, moving the view out of End or Error back to Normal.
            btnReplay.onClick.Add(() =>
            {
                mState.selectedIndex = StateNormal;
                mPlayer.time = 0;
                mPlayer.Play();
            });

            var btnExit = com.GetChild("btnExit").asButton;
            // Marks the element finished, which makes OnPlaying stop the player on its next frame,
            // and raises onComplete immediately.
            btnExit.onClick.Add(() =>
            {
                mIsFinish = true;
                DispatchEvent("onComplete", this, mPlayer.url);
            });

            mPlayer.loopPointReached += OnComplete;
            mPlayer.prepareCompleted += OnPlayPrepared;
            mPlayer.started += OnStarted;

            // Frame-ready events must be enabled for OnPlaying to run at all, and OnPlaying drives
            // progress, seeking and the overlay timer.
            mPlayer.sendFrameReadyEvents = true;
            mPlayer.frameReady += OnPlaying;
            mPlayer.errorReceived += OnErrorReceived;
            // Playback starts only through Play, Prepare and OnPlayPrepared.
            mPlayer.playOnAwake = false;
            
            id = -99;
            name = resName;
        }

        /// <summary>
        /// Shows the message in the Error state and stops the player; the Paused setter leaves this
        /// state in place.
        /// </summary>
        private void OnErrorReceived(VideoPlayer source, string message) {
            mState.selectedIndex = StateError;
            mErrorTextField.text = message;
            mPlayer.Stop();
        }
        
        /// <summary>
        /// Second step of Play: once the URL is prepared, it leaves Waiting, rewinds to zero and
        /// starts playback.
        /// </summary>
        private void OnPlayPrepared(VideoPlayer player)
        {
            mState.selectedIndex = StateNormal;
            mPlayer.time = 0;
            mPlayer.Play();
        }

        /// <summary>
        /// Runs when playback actually begins. It shows the playing control bar, records the start
        /// time, and sends page_show with fixed page and referrer names through the facade.
        /// </summary>
        private void OnStarted(VideoPlayer player)
        {
            mCtrlState.selectedIndex = StatePause;
            
            startTime = Time.time;
            var p = new Dictionary<string, object>();
            p["page_name"] = "视频";
            p["refer_name"] = "章节选择页面";
            VeryFacade.Instance.SendNotification("page_show", p, null);
        }

        /// <summary>
        /// Shows the End state and dispatches onComplete with the URL; loopPointReached also fires
        /// on each pass of a looping video.
        /// </summary>
        private void OnComplete(VideoPlayer source)
        {
            mCtrlState.selectedIndex = StateNormal;
            mState.selectedIndex = StateEnd;
            DispatchEvent("onComplete", this, mPlayer.url);
        }

        /// <summary>
        /// Also moves the slider to current/total percent. Hours appear only when the total's hour
        /// component is nonzero: 65 of 125 seconds gives "01:05/02:05", and 65 of 3725 gives
        /// "00:01:05/01:02:05".
        /// </summary>
        private void SetProgressText(double totalLen, double currentLen)
        {
            var ts = TimeSpan.FromSeconds(totalLen);
            var cts = TimeSpan.FromSeconds(currentLen);
            mProgress.value = (currentLen / totalLen) * 100;
            if (mTxtProgress == null)
                return;
            if (ts.Hours == 0)
            {
                mTxtProgress.text = $"{cts.Minutes:D2}:{cts.Seconds:D2}/{ts.Minutes:D2}:{ts.Seconds:D2}";
            }
            else
            {
                mTxtProgress.text = $"{cts.Hours:D2}:{cts.Minutes:D2}:{cts.Seconds:D2}/{ts.Hours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}";
            }
        }

        /// <summary>
        /// Time.time when the pause overlay was last shown or touched; OnPlaying returns mState to
        /// Normal 5 s later if the player is still playing.
        /// </summary>
        private float mShowStatePauseTime = 0;
        /// <summary>
        /// Runs once per delivered frame, so it runs only while the player produces frames. Without
        /// a pending seek, it refreshes progress once more than 0.2 s has passed, and checks the 5
        /// s overlay timeout only on the frames in between.
        /// </summary>
        private void OnPlaying(VideoPlayer vp, long frameindex)
        {
            if (mIsFinish)
            {
                mPlayer.Stop();
            }
            else
            {
                if (!mSeekMode)
                {
                    var dt = Time.time - mLastUpdateTime;
                    if (dt > 0.2f)
                    {
                        mLastUpdateTime = Time.time;
                        SetProgressText(mPlayer.length, mPlayer.time);
                    }
                    else if (mState.selectedIndex == StatePause && Time.time - mShowStatePauseTime >= 5f && mPlayer.isPlaying)
                        mState.selectedIndex = StateNormal;
       
                }
                else if (mPlayer.canSetTime && !mIsSeeking)
                {
                    // A slider at 25 on a 120 s video seeks to 30 s; clearing mSeekMode lets
                    // progress refreshes resume.
                    mPlayer.time = mPlayer.length * mProgress.value * 0.01f;
                    mSeekMode = false;
                    mCtrlState.selectedIndex = mPlayer.isPlaying ? StatePause : StateNormal;
                }
                
                // Keeps the control bar in step with play or pause while the overlay is visible.
                if (mState.selectedIndex == StatePause)
                    mCtrlState.selectedIndex = mPlayer.isPlaying ? StatePause : StateNormal;
            }
        }

        /// <summary>
        /// Binds the target texture as the active render target, clears its colour to black and its
        /// depth, then restores the previous target so other rendering is unaffected. This keeps an
        /// earlier video's last frame from showing in the view.
        /// </summary>
        public void ClearVideoPlayerBuffer()
        {
            if (mPlayer != null && mPlayer.targetTexture)
            {
                var current = RenderTexture.active;
                RenderTexture.active = mPlayer.targetTexture;
                GL.Clear(true, true, Color.black);
                GL.Flush();
                RenderTexture.active = current;
            }
        }
        
        /// <summary>
        /// Clearing before showing hides any stale frame, and resetting mIsFinish stops OnPlaying
        /// from halting the next video.
        /// </summary>
        public override void AddToStage()
        {
            ClearVideoPlayerBuffer();
            base.AddToStage();

            mIsFinish = false;
        }

        /// <summary>
        /// Starts an asynchronous load. It shows Waiting, stops current playback, resets the slider
        /// and stops any drag on it; playback begins later in OnPlayPrepared.
        /// </summary>
        public void Play(string key, bool loop)
        {
            mState.selectedIndex = StateWaiting;
            mPlayer.Stop();
            mPlayer.url = key;
            mPlayer.isLooping = loop;
            mProgress.value = 0;
            mProgress.StopDrag();
            mPlayer.Prepare();
        }

        public bool Paused
        {
            get { return mPlayer.isPaused; }
            // Pausing leaves End and Error in place and otherwise shows Pause with the control bar
            // at Normal. Unpausing calls Play without changing mState.
            set
            {
                if (value)
                {
                    if (mPlayer.isPlaying)
                        mPlayer.Pause();

                    if (mState.selectedIndex != StateEnd && mState.selectedIndex != StateError)
                    {
                        mCtrlState.selectedIndex = StateNormal;
                        mState.selectedIndex = StatePause;
                    }
                }
                else
                {
                    mPlayer.Play();
                }
            }
        }

        public void PlayOrPause()
        {
            if (mPlayer.isPlaying)
            {
                mPlayer.Pause();
                mCtrlState.selectedIndex = StateNormal;
            }
            else
                mPlayer.Play();
        }

        public void Stop()
        {
            mPlayer.Stop();
        }

        /// <summary>
        /// Reports the element, not the player: true until exit is pressed, then false until the
        /// next AddToStage.
        /// </summary>
        public bool IsPlaying { get { return !mIsFinish; } }
        public string CurrentKey { get { return mPlayer.url; } }
        public bool IsLoop { get { return mPlayer.isLooping; } }
        public float Speed { get; set; }
    }
}

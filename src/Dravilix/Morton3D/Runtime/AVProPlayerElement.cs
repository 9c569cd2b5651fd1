/*
 * Wraps an AVPro MediaPlayer in a FairyGUI component that shows its video frames, a control bar
 * with play/pause, a seek slider with a time label, and replay and exit buttons. A second class
 * drives a dialogue box that shows a speaker name, text, an icon and optional voice audio. The
 * player element reacts to MediaPlayer events through a listener that the constructor registers
 * and Dispose removes. Update must be called every frame. It refreshes progress every 0.2 s, hides
 * the pause overlay after 5 s and applies a pending seek once the slider is released. Play opens
 * new media, AddToStage resets the picture and enables Update, and both natural completion and the
 * exit button raise "onComplete" with the media path.
 */
using System;

using System.Collections.Generic;
using FairyGUI;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Logger = VeryFS.Utilities.Logger;
using ILogger = VeryFS.Utilities.ILogger;
using VeryFS.Utilities;
// ReSharper disable once CheckNamespace

namespace Dravilix.Morton3D.Runtime
{
    public class AVProPlayerElement : GUIElement, IPlayable
    {
        /// <summary>
        /// The player supplied by the caller; the element subscribes to its Events and drives
        /// playback through Control, Play, Pause and Stop.
        /// </summary>
        readonly MediaPlayer mPlayer;
        readonly GLoader mView;
        /// <summary>
        /// Controller "state" on the root component, set to one of the StateNormal..StateError
        /// indices below.
        /// </summary>
        readonly Controller mState;
        /// <summary>
        /// Controller "state" on the control bar; only StateNormal and StatePause are used, with
        /// StatePause meaning the player is currently playing.
        /// </summary>
        readonly Controller mCtrlState;
        readonly GSlider mProgress;
        readonly GTextField mTxtProgress;
        /// <summary>
        /// Time.time of the last progress refresh in Update, used to limit refreshes to one per 0.2
        /// s.
        /// </summary>
        float mLastUpdateTime;
        /// <summary>
        /// True from the moment the slider is touched until Update applies the seek; while set,
        /// Update stops writing playback time into the slider so the dragged value is kept.
        /// </summary>
        bool mSeekMode;
        /// <summary>
        /// True only while a finger or mouse is held on the slider; Update waits for this to clear
        /// before seeking.
        /// </summary>
        bool mIsSeeking;
        public readonly EventListener onComplete;
        /// <summary>
        /// Set by the exit button; Update then stops the player whenever it is playing, and
        /// IsPlaying reports false. AddToStage resets it.
        /// </summary>
        bool mIsFinish;
        GTextField mErrorTextField;

        /// <summary>
        /// Indices shared by both controllers; StateEnd, StateWaiting and StateError are only
        /// applied to mState.
        /// </summary>
        const int StateNormal = 0;
        const int StatePause = 1;
        const int StateEnd = 2;
        const int StateWaiting = 3;
        const int StateError = 4;
        /// <summary>
        /// Kept in a field so Dispose can remove the same delegate from mPlayer.Events.
        /// </summary>
        UnityAction<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode> videoEventListener;

        /// <summary>
        /// The package resource must contain a loader "view", a text "txtError", buttons
        /// "btnReplay" and "btnExit", a controller "state" and a component "controlBar" with its
        /// own "state" controller, "btnPlay" and "progress"; all of these are dereferenced without
        /// null checks, unlike "txtProgress".
        /// </summary>
        public AVProPlayerElement(MediaPlayer player, string resName, string packageName) : base(
            UIPackage.CreateObject(packageName, resName))
        {
            // Created through the inherited dispatcher so behaviour trees can listen for
            // completion.
            onComplete = GetEventListener("onComplete");

            var com = go.asCom;
            mPlayer = player;

            mState = com.GetController("state");
            mState.selectedIndex = StateNormal;

            mView = com.GetChild("view").asLoader;
            mErrorTextField = com.GetChild("txtError").asTextField;
            mErrorTextField.text = "";

            var controlBar = com.GetChild("controlBar").asCom;
            mCtrlState = controlBar.GetController("state");
            mCtrlState.selectedIndex = StateNormal;

            var btnPlay = controlBar.GetChild("btnPlay").asButton;
            btnPlay.onClick.Add(PlayOrPause);

            // A double click toggles playback. A single click toggles the overlay between
            // StateNormal and StatePause, leaving End, Waiting and Error untouched. It also syncs
            // the play button and restarts the 5 s hide timer.
            mView.onClick.Add(context =>
            {
                if(context.inputEvent.isDoubleClick)
                {
                    PlayOrPause();
                }
                else
                {
                    if(mState.selectedIndex == StateNormal)
                    {
                        mState.selectedIndex = StatePause;
                    }
                    else if(mState.selectedIndex == StatePause)
                    {
                        mState.selectedIndex = StateNormal;
                    }

                    mCtrlState.selectedIndex = mPlayer.Control.IsPlaying() ? StatePause : StateNormal;

                    mShowStatePauseTime = Time.time;
                }
            });
            // Releasing over the video or the control bar background cancels seek mode without
            // seeking, because Update only seeks while mSeekMode is set.
            mView.onTouchEnd.Add(() =>
            {
                mSeekMode = false;
                mIsSeeking = false;
            });
            controlBar.GetChild("bg").onTouchEnd.Add(() =>
            {
                mSeekMode = false;
                mIsSeeking = false;
            });

            // Whenever the pause overlay is shown, by any path, the play button is synced and the
            // hide timer restarts.
            mState.onChanged.Add(() =>
            {
                if(mState.selectedIndex == StatePause)
                {
                    mCtrlState.selectedIndex = mPlayer.Control.IsPlaying() ? StatePause : StateNormal;

                    mShowStatePauseTime = Time.time;
                }
            });

            mProgress = controlBar.GetChild("progress").asSlider;
            mProgress.value = 0.0;
            // The slider range is 0 to 100, a percentage of the duration.
            mProgress.max = 100;
            // Touching enters seek mode and maps the touch x to a percentage. For example, x = 150
            // on a 300-wide slider gives 0.5 and value 50. Values outside the slider are clamped
            // to 0..100.
            mProgress.onTouchBegin.Add(
                context =>
                {
                    mSeekMode = true;
                    mIsSeeking = true;
                    InputEvent evt = context.inputEvent;
                    Vector2 val = mProgress.GlobalToLocal(new Vector2(evt.x, evt.y));
                    var seekValue = mProgress.width;
                    var v = Mathf.Clamp01((float)val.x / seekValue);

                    mProgress.value = v * 100;

                    // Capturing keeps move and end events routed to the slider even after the
                    // finger leaves it.
                    context.CaptureTouch();

                    if(mPlayer.Info != null)
                    {
                        var totalLen = mPlayer.Info.GetDuration();
                        // Previews the target time. A 120 s duration at value 50 gives 60 s, shown
                        // as "01:00/02:00". SetProgressText also writes the same percentage back
                        // into the slider.
                        var currentLen = totalLen * mProgress.value * 0.01f;
                        SetProgressText(totalLen, currentLen);
                    }
                });
            mProgress.onTouchMove.Add(context =>
            {
                InputEvent evt = context.inputEvent;

                Vector2 val = mProgress.GlobalToLocal(new Vector2(evt.x, evt.y));
                var seekValue = mProgress.width;
                var v = Mathf.Clamp01((float)val.x / seekValue);

                mProgress.value = v * 100;

                if(mPlayer.Info != null)
                {
                    var totalLen = mPlayer.Info.GetDuration();
                    var currentLen = totalLen * mProgress.value * 0.01f;
                    SetProgressText(totalLen, currentLen);
                }
            });
            // On release mSeekMode stays true while mIsSeeking clears; that combination tells
            // Update to perform the seek on its next call.
            mProgress.onTouchEnd.Add(() =>
            {
                mSeekMode = true;
                mIsSeeking = false;
                mShowStatePauseTime = Time.time;
            });
            // Optional child; SetProgressText skips the label when it is missing.
            mTxtProgress = controlBar.GetChild("txtProgress")?.asTextField;

            var btnReplay = com.GetChild("btnReplay").asButton;
            // Replay hides the end overlay and restarts from time zero.
            btnReplay.onClick.Add(() =>
            {
                mState.selectedIndex = StateNormal;
                mPlayer.Control.Seek(0);
                mPlayer.Play();
            });

            var btnExit = com.GetChild("btnExit").asButton;
            // Exit marks the element finished and raises the same onComplete event as natural
            // completion.
            btnExit.onClick.Add(() =>
            {
                mIsFinish = true;
                DispatchEvent("onComplete", this, mPlayer.MediaPath.Path);
            });

            // Translates player events into UI state; ReadyToPlay, ResolutionChanged and any other
            // events are ignored.
            videoEventListener = (r, eventType, errCode) =>
            {
                switch(eventType)
                {
                    case MediaPlayerEvent.EventType.MetaDataReady:
                        OnPlayPrepared(r);
                        break;
                    case MediaPlayerEvent.EventType.FinishedPlaying:
                        OnComplete(r);
                        break;
                    case MediaPlayerEvent.EventType.Started:
                        OnStarted(r);
                        break;
                    case MediaPlayerEvent.EventType.FirstFrameReady:
                        // With the resampler enabled, the first resampled output texture is shown;
                        // otherwise the texture producer's first texture is used. A new NTexture
                        // wrapper is built only when the underlying texture differs from the last
                        // one shown.
                        var outputTexture = mPlayer.FrameResampler != null && mPlayer.FrameResampler.OutputTexture != null ? mPlayer.FrameResampler.OutputTexture[0] : null;
                        var texture = mPlayer.UseResampler ? outputTexture : mPlayer.TextureProducer.GetTexture(0);

                        if(texture != null && lastTexture != texture)
                        {
                            lastTexture = texture;

                            mView.texture = new NTexture(texture);
                        }
                        break;
                    case MediaPlayerEvent.EventType.Error:
                        // Starts from a generic message key and replaces it with a decode- or
                        // load-specific key for those two error codes.
                        string message = I18NEx.Str("VideoPlayError");
                        if(errCode == ErrorCode.DecodeFailed)
                        {
                            message = I18NEx.Str("VideoDecodeError");
                        }
                        else if(errCode == ErrorCode.LoadFailed)
                        {
                            message = I18NEx.Str("VideoLoadError");
                        }

                        OnErrorReceived(r, message);
                        break;
                    case MediaPlayerEvent.EventType.ReadyToPlay:
                    case MediaPlayerEvent.EventType.ResolutionChanged:
                    default:
                        break;
                }
            };
            mPlayer.Events.AddListener(videoEventListener);
            id = -99;
            name = resName;
        }
        /// <summary>
        /// On platforms whose UV origin is at the top, mirrors the view vertically around its
        /// centre so the video appears upright.
        /// </summary>
        public void CheckFlipVertical()
        {
            if(SystemInfo.graphicsUVStartsAtTop)
            {
                mView.SetPivot(0.5f, 0.5f);
                mView.SetScale(1f, -1f);
            }
        }

        /// <summary>
        /// The last texture wrapped into mView, compared on FirstFrameReady; it is cleared with the
        /// buffer so the next video's first frame is always applied.
        /// </summary>
        private Texture lastTexture = null;

        /// <summary>
        /// Unsubscribes before base disposal so the player no longer calls into a disposed
        /// component.
        /// </summary>
        public override void Dispose()
        {
            mPlayer.Events.RemoveListener(videoEventListener);
            base.Dispose();
        }

        /// <summary>
        /// Shows the error overlay with the localized message and stops the player.
        /// </summary>
        void OnErrorReceived(MediaPlayer source, string message)
        {
            mState.selectedIndex = StateError;
            mErrorTextField.text = message;
            mPlayer.Stop();
        }

        /// <summary>
        /// Metadata ready clears the waiting overlay set by Play and starts playback from zero.
        /// </summary>
        void OnPlayPrepared(MediaPlayer player)
        {
            mState.selectedIndex = StateNormal;
            mPlayer.Control.Seek(0);
            mPlayer.Play();
        }

        void OnStarted(MediaPlayer player)
        {
            mCtrlState.selectedIndex = StatePause;
        }

        /// <summary>
        /// Natural end: the control bar returns to the play state, the end overlay with replay and
        /// exit appears, and onComplete is raised with the media path.
        /// </summary>
        void OnComplete(MediaPlayer source)
        {
            mCtrlState.selectedIndex = StateNormal;
            mState.selectedIndex = StateEnd;
            DispatchEvent("onComplete", this, mPlayer.MediaPath.Path);
        }

        /// <summary>
        /// Replaces the view with Unity's gray texture so a previous video's last frame is not
        /// shown while the next one loads.
        /// </summary>
        public void ClearVideoPlayerBuffer()
        {
            mView.texture = new NTexture(Texture2D.grayTexture);
            lastTexture = null;
        }
        /// <summary>
        /// Clears the old frame before attaching, then enables Update and resets the finished flag.
        /// </summary>
        public override void AddToStage()
        {
            ClearVideoPlayerBuffer();
            base.AddToStage();

            mIsFinish = false;
            mActive = true;
        }

        bool mActive = false;
        public override void RemoveFromStage()
        {
            mActive = false;
            base.RemoveFromStage();
        }

        /// <summary>
        /// Sets the slider to currentLen/totalLen as a percentage. When the label exists, it writes
        /// "mm:ss/mm:ss", or "hh:mm:ss/hh:mm:ss" once the duration reaches an hour. For example,
        /// 3725 s total and 65 s current give "00:01:05/01:02:05".
        /// </summary>
        void SetProgressText(double totalLen, double currentLen)
        {
            var total = TimeSpan.FromSeconds(totalLen);
            var current = TimeSpan.FromSeconds(currentLen);
            mProgress.value = currentLen / totalLen * 100;
            if(mTxtProgress == null) return;

            if(total.Hours == 0)
            {
                mTxtProgress.text = $"{current.Minutes:D2}:{current.Seconds:D2}/{total.Minutes:D2}:{total.Seconds:D2}";
            }
            else
            {
                mTxtProgress.text =
                    $"{current.Hours:D2}:{current.Minutes:D2}:{current.Seconds:D2}/{total.Hours:D2}:{total.Minutes:D2}:{total.Seconds:D2}";
            }
        }

        /// <summary>
        /// Does nothing until AddToStage has run or after RemoveFromStage. A player that is playing
        /// after exit was pressed is stopped here.
        /// </summary>
        public void Update()
        {
            if(!mActive) return;
            if(mPlayer == null || mPlayer.Control == null) return;
            if(mPlayer.Control.IsPlaying() && mIsFinish)
            {
                mPlayer.Stop();
                return;
            }

            // In normal mode, every 0.2 s the slider and label are refreshed from the current time
            // while playing. On the calls in between, the pause overlay is hidden once 5 s have
            // passed since it was last shown, provided playback continues.
            if(!mSeekMode)
            {
                var dt = Time.time - mLastUpdateTime;
                if(dt > 0.2f)
                {
                    mLastUpdateTime = Time.time;

                    if(mPlayer.Info != null && mPlayer.Control.IsPlaying())
                    {
                        var totalLen = mPlayer.Info.GetDuration();
                        var currentLen = mPlayer.Control.GetCurrentTime();
                        SetProgressText(totalLen, currentLen);
                    }
                }
                else
                {
                    // 5秒移开鼠标或手指后隐藏
                    if(mState.selectedIndex == StatePause && Time.time - mShowStatePauseTime >= 5 && mPlayer.Control.IsPlaying())
                    {
                        mState.selectedIndex = StateNormal;
                    }
                }
            }
            else if(!mIsSeeking)
            {
                mPlayer.Control.Seek(mPlayer.Info.GetDuration() * (float)mProgress.value * 0.01f);
                mSeekMode = false;
                mCtrlState.selectedIndex = mPlayer.Control.IsPlaying() ? StatePause : StateNormal;
            }
            // Keeps the play button in step with the player while the overlay is visible.
            if(mState.selectedIndex == StatePause)
                mCtrlState.selectedIndex = mPlayer.Control.IsPlaying() ? StatePause : StateNormal;
        }

        /// <summary>
        /// Shows the waiting overlay, stops the current media and opens key as an absolute path or
        /// URL with autoplay requested. The MetaDataReady event later clears the overlay and
        /// restarts from zero.
        /// </summary>
        public void Play(string key, bool loop)
        {
            mSeekMode = false;
            mState.selectedIndex = StateWaiting;
            mPlayer.Stop();
            var path = new MediaPath(key, MediaPathType.AbsolutePathOrURL);
            mPlayer.OpenMedia(path, true);
            mPlayer.Loop = loop;
            mProgress.value = 0.0;
            mProgress.StopDrag();
        }

        #region IPlayable

        /// <summary>
        /// Pausing leaves the end and error overlays in place; otherwise it shows the pause overlay
        /// with the play button in its paused state. Unpausing only calls Play and leaves the
        /// overlay to its timer.
        /// </summary>
        public bool Paused
        {
            get => mPlayer.Control.IsPaused();
            set
            {
                if(value)
                {
                    if(mPlayer.Control.IsPlaying())
                    {
                        mPlayer.Pause();
                    }

                    if(mState.selectedIndex != StateEnd && mState.selectedIndex != StateError)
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

        /// <summary>
        /// Time.time when the pause overlay was last shown or touched; Update hides the overlay 5 s
        /// after this.
        /// </summary>
        float mShowStatePauseTime = 0;

        /// <summary>
        /// Pausing switches the control bar immediately; starting relies on the Started event to
        /// switch it to StatePause.
        /// </summary>
        public void PlayOrPause()
        {
            if(mPlayer.Control.IsPlaying())
            {
                mPlayer.Pause();
                mCtrlState.selectedIndex = StateNormal;
            }
            else
            {
                mPlayer.Play();
            }
        }

        public void Stop()
        {
            mPlayer.Stop();
        }

        /// <summary>
        /// Reports false only after the exit button was used, regardless of actual playback.
        /// </summary>
        public bool IsPlaying => !mIsFinish;

        public string CurrentKey => mPlayer.MediaPath.Path;

        public bool IsLoop => mPlayer.Loop;

        public float Speed { get; set; }

        #endregion
    }


    /// <summary>
    /// Drives one dialogue box inside a FairyGUI component whose "style" controller selects a skin
    /// child. Each line is shown with Start and finished with Complete.
    /// </summary>
    public class DialogueUI
    {
        private GComponent mCom;
        private GLoader[] mIcons = new GLoader[3];
        private GTextField mWho;
        private GRichTextField mContent;
        private GButton mBtnReturn;
        private GButton mBtnVoice;
        private GObject mNameBg;
        private GComponent mDialogCom;
        public bool interact;

        /// <summary>
        /// True when no line is active. The constructor sets it false only so that its own Complete
        /// call runs and hides the box.
        /// </summary>
        private bool _completed = true;
        private bool _playing = false;
        private int _currentDialogueId = 0;
        /// <summary>
        /// Also completes the line on read once its voice has stopped, unless playback was paused
        /// through OnClickPause. A line without voice stays incomplete until Complete is called.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                if(_completed)
                    return true;
                else if(!_completed && _sound != null && !_sound.IsPlaying && _playing)
                {
                    Complete();
                    return true;
                }
                return false;
            }
        }
        public bool IsPlaying
        {
            get
            {
                return _sound != null && _sound.IsPlaying;
            }
        }
        /// <summary>
        /// Maps known skin names to a background texture base name; unknown skins give an empty
        /// string, which SetSkin treats as no background.
        /// </summary>
        private string GetResName(string skin)
        {
            switch(skin)
            {
                case "Python_原始人": return "python_yuanshiren";
                case "Python_科技风": return "python_kejifeng";
                case "S低": return "sdi";
                case "S高_穿越前": return "sgao_chuanyueqian";
                case "S高_穿越后": return "sgao_chuanyuehou";
                case "PrePython_大喵朝": return "prePython_damiaochao";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Falls back to the "default" child when the name is empty or matches no child. It then
        /// rebinds every widget reference to the chosen skin's children, so it must run before
        /// Start uses them.
        /// </summary>
        public void SetSkin(string skin)
        {
            if(string.IsNullOrEmpty(skin))
            {
                skin = "default";
            }
            if(mCom.GetChild(skin) == null)
            {
                skin = "default";
            }

            mCom.GetController("style").SetSelectedPage(skin);

            var skinGo = mCom.GetChild(skin).asCom;
            mDialogCom = skinGo;
            mIcons[0] = skinGo.GetChild("iconLeft").asLoader;
            mIcons[1] = skinGo.GetChild("iconMiddle").asLoader;
            mIcons[2] = skinGo.GetChild("iconRight").asLoader;
            mWho = skinGo.GetChild("txtWho").asTextField;
            mContent = skinGo.GetChild("txtContent").asRichTextField;
            mBtnReturn = skinGo.GetChild("btnReturn").asButton;
            mBtnVoice = skinGo.GetChild("btnVoice").asButton;
            mNameBg = skinGo.GetChild("nameBg");

            // Clearing first stops repeated SetSkin calls from stacking handlers. The first
            // handler sends an "element_click" notification with fixed page data through
            // VeryFacade before the line is completed.
            mBtnReturn.onClick.Clear();
            mBtnReturn.onClick.Add(() =>
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data["page_name"] = "课程页面";
                data["refer_name"] = "章节选择页面";
                data["block_name"] = "对白";
                data["element_name"] = "单句对白快进";
                VeryFacade.Instance.SendNotification("element_click", data, null);
            });

            mBtnReturn.onClick.Add(OnClickReturn);

            var resName = GetResName(skin);
            if(skin != "default" && skin != "3D_大喵朝" && !string.IsNullOrEmpty(resName))
            {
                string bgUrl = resName;

                // Low-memory devices load the "_low" variant; for example, base name "sdi" becomes
                // "texture/dialogbg/sdi_low.png".
                if(VeryFS.Framework.App.DeviceInfo.LowMemoryDevice)
                {
                    bgUrl = resName + "_low";
                }

                string url = "texture/dialogbg/" + bgUrl + ".png";

                var bgLoader = mDialogCom.GetChild("bgLoader").asLoader;
                bgLoader.url = url;

                SetBgScale9Grid(bgLoader, skin);
            }
        }

        /// <summary>
        /// Sets a scale9 grid for one skin only, and only when the loader already has an image.
        /// </summary>
        private void SetBgScale9Grid(GLoader bgLoader, string skinName)
        {
            if(bgLoader == null || bgLoader.image == null)
                return;

            switch(skinName)
            {
                case "PrePython_大喵朝":
                    bgLoader.image.scale9Grid = new Rect(612, 85, 9, 172);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Selects the default skin and hides the box straight away.
        /// </summary>
        public DialogueUI(GComponent go)
        {
            mCom = go;
            SetSkin("");
            HideIcons();
            _completed = false;
            Complete();
        }

        bool _isLast = true;
        ISoundInstance _sound;
        /// <summary>
        /// Completes any unfinished line first, which stops its voice, then shows the new one.
        /// iconPos indexes mIcons (0 left, 1 middle, 2 right) and must be in 0..2 whenever icon is
        /// given.
        /// </summary>
        public void Start(string who, string content, string icon, int iconPos, string voice, int dialogueId, bool masking = false, bool last = false)
        {
            if(!_completed)
            {
                Complete();
            }
            _completed = false;
            _playing = true;
            _currentDialogueId = dialogueId;
            mContent.text = content;
            _isLast = last;

            // The name field and plate are reset to their initial widths before the text is
            // autosized.
            mWho.autoSize = AutoSizeType.None;
            mWho.width = mWho.initWidth;
            mNameBg.width = mNameBg.initWidth;
            if(masking)
            {
                mCom.GetController("mask").SetSelectedPage("true");
            }
            else
            {
                mCom.GetController("mask").SetSelectedPage("false");
            }

            mWho.autoSize = AutoSizeType.Both;
            mWho.text = who;
            if(!string.IsNullOrEmpty(who?.Trim()))
            {
                mDialogCom.GetController("name").SetSelectedPage("true");
            }
            else
            {
                mDialogCom.GetController("name").SetSelectedPage("false");
            }

            // If the name plate ends up narrower than its initial width after autosizing, the text
            // field goes back to its fixed initial width. The text is then reassigned so the
            // layout is recomputed at that width.
            if(mNameBg.width < mNameBg.initWidth)
            {
                mWho.width = mWho.initWidth;
                mWho.autoSize = AutoSizeType.None;
                mWho.text = "";
                mWho.text = who;
                mNameBg.width = mNameBg.initWidth;
            }

            for(int i = 0; i < mIcons.Length; i++)
            {
                mIcons[i].visible = false;
            }
            HideIcons();
            if(!string.IsNullOrEmpty(icon))
            {
                mIcons[iconPos].visible = true;
                mIcons[iconPos].url = icon;
            }

            mBtnReturn.visible = true;

            // _sound is set only when a voice is given; otherwise it stays null, so IsCompleted
            // cannot finish the line on its own.
            if(!string.IsNullOrEmpty(voice))
            {
                _sound = AudioModule.PlaySound(voice, AudioChannel.Voice);
            }
            mBtnVoice.visible = false;
            mCom.visible = true;
        }

        private void OnClickReturn()
        {
            Complete();
        }

        /// <summary>
        /// Ignores requests for a line that was already replaced or completed, because Complete
        /// resets the id to -1.
        /// </summary>
        public void CompleteWithId(int dialogueId)
        {
            if(_currentDialogueId == dialogueId)
            {
                Complete();
            }
        }

        /// <summary>
        /// The id is reset even when the line is already completed. The voice is stopped and
        /// dropped. The box is hidden only for the last line of a sequence or when forced, so
        /// intermediate lines stay visible until the next Start.
        /// </summary>
        public void Complete(bool force = false)
        {
            _currentDialogueId = -1;

            if(_completed)
                return;

            _completed = true;

            if(_sound != null)
            {
                _sound.Stop();
                _sound = null;
            }

            if(_isLast | force)
            {
                mCom.visible = false;
            }
        }

        private void HideIcons()
        {
            for(int i = 0; i < mIcons.Length; i++)
            {
                mIcons[i].visible = false;
            }
        }

        /// <summary>
        /// Clears the icon of each of the three loaders; the box and skin references are left as
        /// they are.
        /// </summary>
        public void Dispose()
        {
            for(int i = 0; i < mIcons.Length; i++)
            {
                mIcons[i].icon = string.Empty;
            }
        }

        public void Cleanup()
        {
            for(int i = 0; i < mIcons.Length; i++)
            {
                mIcons[i].icon = string.Empty;
            }
        }

        public void PauseAudio()
        {
            if(_sound != null)
            {
                _sound.Paused = true;
            }
        }

        /// <summary>
        /// Resumes only when the user has not paused through OnClickPause, so that pause survives a
        /// resume from elsewhere.
        /// </summary>
        public void ResumeAudio()
        {
            if(_playing)
            {
                if(_sound != null)
                {
                    _sound.Paused = false;
                }
            }
        }

        /// <summary>
        /// Toggles the user pause flag and always pauses the voice; resuming goes through
        /// ResumeAudio, which checks the flag.
        /// </summary>
        public void OnClickPause()
        {
            _playing = !_playing;

            PauseAudio();
        }
    }
}

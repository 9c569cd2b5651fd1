/*
 * Shows queued teacher videos in a full-screen popup while the app is in the IDE. OnCreate builds
 * the view, picks this unit's unread preset videos and hooks OnUpdate. OnUpdate then moves each
 * preset into _videoPlayQueue once its offset time has passed, and starts one queued item whenever
 * nothing is playing or blocking it. Enter plays an entrance, then a muted looping preview; auto
 * items enlarge themselves, and manual items wait for a click or time out into the tips list.
 * HandleNotification sets blocking flags from other popups and audio, Leave tears playback down,
 * and OnRemove must run to unhook the update.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using FairyGUI.Utils;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using PureMVC.Interfaces;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Time = UnityEngine.Time;

namespace Scripts.Hotfix;

public class BroadcastVideo
{
    /// <summary>
    /// Items waiting to be shown; filled by EnqueueVideoToPlay and drained one at a time by
    /// OnUpdate only while idle.
    /// </summary>
    private Queue<PresetVideoItem> _videoPlayQueue = new Queue<PresetVideoItem>();
    /// <summary>
    /// Preset videos for the current unit and scene that are not yet queued; stays null until
    /// GetCurrentPresetVideo succeeds, and PushPresetVideo removes items as it queues them.
    /// </summary>
    private List<PresetVideoItem> presetVideosOfThisUnit;
    private GComponent root;
    private Transition enter;
    private Transition leave;
    private Transition connected;
    private Transition enlarge;
    private Transition fadeOut;
    private Transition fadeIn;
    private Transition scaleOut;
    private GComponent teacher;
    private GComponent student;
    private GLoader video;
    private GLoader btnRetry;
    private GLoader btnClose;
    private GTextField teacherName;
    private GGroup repeatPlayEffect;
    private GImage nameBg;
    private GGroup clickTextGroup;
    private GImage playIcon;
    private Controller mPlayStateCtrl;
    private GGraph mask;
    private GGraph python_end_pos;
    private GGraph morton_end_pos;

    /// <summary>
    /// The one player bound to the video loader; CreateVideoPlayer replaces it and Leave sets it to
    /// null.
    /// </summary>
    private IVideoPlayer videoPlayer;
    private PresetVideoItem mCurrentVideoData;
    /// <summary>
    /// True from the start of Enter or PlayTips until Leave's 500 ms timer fires; while true,
    /// OnUpdate starts no new item.
    /// </summary>
    private bool mIsPlaying;
    private bool mIsAudioPlaying;
    private bool mIsJumpSceneOpen;
    private bool mIsTaskVideoOpen;
    private bool mIsManulOpenTaskVideo;
    private bool mIsMsgboxOpen;
    private bool mIsOtherVideoPlaying;
    /// <summary>
    /// Set by EnlargeWindow and PlayTips and cleared by Leave; audio and jump-scene notifications
    /// assign it to IsPaused, so only an enlarged video pauses.
    /// </summary>
    private bool mIsLargeWindowPlaying;

    private const string enterAudio = "audio/video_enter.mp3";
    private AppProxy _appProxy;

    private Scratch2DProxy _scratchProxy;

    /// <summary>
    /// Any of these conditions keeps a new item from starting and makes a prepared or enlarged
    /// video start paused; mIsTaskVideoOpen is not part of it.
    /// </summary>
    private bool NeedWaiting => (mIsAudioPlaying || mIsOtherVideoPlaying || mIsJumpSceneOpen || mIsManulOpenTaskVideo) ||
                                mIsMsgboxOpen;

    private ICodeIdeMediator _pythonSoftMediator;

    private ISoundInstance enterSound = null;

    /// <summary>
    /// Seconds spent in the IDE since OnCreate; it is compared with each preset's offsetTime.
    /// </summary>
    private float _timeInIde = 0;

    /// <summary>
    /// Holds at most one pending FSTimer per instance; a timer that completes clears the field
    /// before running its callback, so the callback can start the next timer on the same wrapper,
    /// as Enter's 700 ms step does.
    /// </summary>
    internal class VideoBroadcastTimer
    {
        private FSTimer mTimer;

        public void CreateTimer(int milliSeconds, Action onComplete)
        {
            if (mTimer != null) Debug.LogError("timer not null");

            mTimer = FSTimer.Create(milliSeconds, (cancelled) =>
            {
                // A cancelled timer runs nothing and leaves the field to Cancel.
                if (!cancelled)
                {
                    mTimer = null;
                    onComplete?.Invoke();
                }
            });
        }

        public void Cancel()
        {
            mTimer?.Cancel();
            mTimer = null;
        }
    }

    /// <summary>
    /// enterTimer drives the entrance chain (700 ms, then 500 ms or 30 s), leaveTimer ends the
    /// fade-out, and enlargeTimer finishes the enlargement.
    /// </summary>
    private VideoBroadcastTimer enterTimer = new();
    private VideoBroadcastTimer leaveTimer = new();
    private VideoBroadcastTimer enlargeTimer = new();

    private bool IsPythonOrCpp
    {
        get
        {
            var currentUnitItem = _appProxy.GetLearningUnit();
            // A null learning unit gives false; only subject ids 19 and 21 give true.
            return (currentUnitItem != null && currentUnitItem.subjectId == 19) ||
                   ((currentUnitItem != null && currentUnitItem.subjectId == 21));
        }
    }

    /// <summary>
    /// Write-only. True shows the paused state, pauses the player and adds OnPlayClick to root; the
    /// handler is removed first so it is never added twice. False plays and shows the playing
    /// state.
    /// </summary>
    private bool IsPaused
    {
        set
        {
            if (value)
            {
                SetState(PlayState.Paused);
                root.onClick.Remove(OnPlayClick);
                root.onClick.Add(OnPlayClick);
                videoPlayer?.Pause();
            }
            else
            {
                videoPlayer?.Play();
                SetState(PlayState.Playing);
            }
        }
    }


    private GComponent ViewComponent { get; set; }
    /// <summary>
    /// Reads mCurrentVideoData, so it needs a current item; displayType 0 plays without a click,
    /// and any other value waits for one.
    /// </summary>
    private bool IsAutoPlay => mCurrentVideoData.displayType == 0;
    public bool IsPlaying => mIsPlaying;

    /// <summary>
    /// Must run before OnUpdate or HandleNotification, because it sets the proxies, the view
    /// references and the preset list they use.
    /// </summary>
    public void OnCreate()
    {
        var view = UIPackage.CreateObjectFromURL("ui://Main/PopupBroadcastVideo");
        GRoot.inst.AddChild(view);
        ViewComponent = view.asCom;
        ViewComponent.MakeFullScreen();

        _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
        mask = ViewComponent.GetChild("mask").asGraph;
        // The clipping mask keeps its size for Python/C++ units and is doubled for other units.
        mask.scale = IsPythonOrCpp ? Vector2.one : Vector2.one * 2f;

        root = ViewComponent.GetChild("broadcastVideo").asCom;
        enlarge = ViewComponent.GetTransition("enlarge");
        fadeOut = ViewComponent.GetTransition("fadeout");
        python_end_pos = ViewComponent.GetChild("python_end_pos").asGraph;
        morton_end_pos = ViewComponent.GetChild("morton_end_pos").asGraph;

        string transName = IsPythonOrCpp ? "enter_python" : "enter";
        if (root != null)
        {
            enter = ViewComponent.GetTransition(transName);
            fadeIn = ViewComponent.GetTransition("fadein");
            scaleOut = ViewComponent.GetTransition("scaleout");
            leave = root.GetTransition("leave");
            connected = root.GetTransition("connected");
            teacher = root.GetChild("teacher").asCom;
            student = root.GetChild("student").asCom;
            video = root.GetChild("video").asLoader;
            teacherName = root.GetChild("teacherName").asTextField;
            repeatPlayEffect = root.GetChild("repeat_play").asGroup;
            nameBg = root.GetChild("name_bg").asImage;
            clickTextGroup = root.GetChild("click_text_grop").asGroup;
            playIcon = root.GetChild("play_icon").asImage;

            root.visible = false;
            mPlayStateCtrl = root.GetController("play_state");

            btnRetry = root.GetChild("retry").asLoader;
            btnClose = root.GetChild("close").asLoader;
            // These handlers stay attached for the life of the view; both act on whatever
            // videoPlayer is current.
            btnClose.onClick.Add(OnCloseClick);
            btnRetry.onClick.Add(OnRetryClick);
        }

        // Must be fetched before GetCurrentPresetVideo, which prefers this proxy's selected unit.
        _scratchProxy = (Scratch2DProxy)VeryFacade.Instance.RetrieveProxy("Scratch2DProxy");

        root.visible = false;
        teacher.visible = false;
        student.visible = false;

        ViewComponent popupTaskView = VeryFacade.Instance.GetView("PopupTaskTextImg.Morton");
        // A task popup already open at creation is hidden when Enter shows a video.
        mIsTaskVideoOpen = popupTaskView != null;

        // Both clocks restart here, so preset offsets count from this popup's creation.
        _timeInIde = 0;
        _oneSecond = 0;
        LoadSounds();
        // Tips from an earlier popup are dropped, and the notification below lets listeners
        // refresh.
        _appProxy.mVideoTips.Clear();

        GetCurrentPresetVideo();
        AppModule.onUpdate += this.OnUpdate;

        VeryFacade.Instance.SendNotification("EVT_VIDEO_TIPS_CHANGED");

        // Picks the IDE mediator used for positioning and blocking checks; with CPPNew and any
        // other CppIdeType it stays null, and every type not listed falls back to the Python soft
        // IDE.
        if (_appProxy.CodeIdeType == CodeIDEType.PythonSoft)
        {
            _pythonSoftMediator = VeryFacade.Instance.RetrieveMediator("PopupPythonIDESoftMediator") as
                PopupPythonIDESoftMediator;
        }
        else if (_appProxy.CodeIdeType == CodeIDEType.CPP)
        {
            _pythonSoftMediator =
                VeryFacade.Instance.RetrieveMediator("PopupCppCodeIDEMediator") as PopupCppCodeIDEMediator;
        }
        else if (_appProxy.CodeIdeType == CodeIDEType.CPPNew)
        {
            if (_appProxy.CppIdeType == CppIDEType.CppNewSoft)
            {
                _pythonSoftMediator =
                    VeryFacade.Instance.RetrieveMediator("PopupCppNewCodeIDEMediator") as
                        PopupCppNewCodeIDEMediator;
            }
            else if (_appProxy.CppIdeType == CppIDEType.CppNewHard)
            {
                _pythonSoftMediator =
                    VeryFacade.Instance.RetrieveMediator("PopupCppNewHardwareIDEMediator") as
                        PopupCppNewHardwareIDEMediator;
            }
        }
        else
        {
            _pythonSoftMediator = VeryFacade.Instance.RetrieveMediator("PopupPythonIDESoftMediator") as
                PopupPythonIDESoftMediator;
        }

        // Re-anchors the video whenever the IDE changes mode or stage size, so it stays on the
        // IDE's video_enter_pos point.
        if (_pythonSoftMediator != null)
        {
            var controller = (_pythonSoftMediator.ViewCom as PopupWindow)?.contentPane.GetController("ideMode");
            controller?.onChanged.Add(OnPythonSoftViewSizeChange);
            _pythonSoftMediator.ViewController.OnStageSizeChange = OnPythonSoftViewSizeChange;
        }
    }

    /// <summary>
    /// Ends web-view capture, cancels enterTimer, empties the queue and unhooks the update; it
    /// restores the player's volume before disposing it, then removes and disposes the view.
    /// </summary>
    public void OnRemove()
    {
        UIUtil.EndCaptureWebView(this);
        enterTimer.Cancel();

        _videoPlayQueue.Clear();

        AppModule.onUpdate -= this.OnUpdate;
        DestroySounds();
        if (videoPlayer != null)
        {
            videoPlayer.volume = _defaultVolume;
            videoPlayer.Dispose();
            videoPlayer = null;
        }

        root.visible = false;
        GRoot.inst.RemoveChild(ViewComponent, true);
    }

    private int originalChildIndex;

    private float _oneSecond = 0;
    private float _defaultVolume = 1f;

    public void OnUpdate()
    {
        // Outside the IDE nothing advances: no time, no player update, no preset push, no dequeue.
        if (!(_appProxy.Status == AppStatus.InIDE)) return;
        _timeInIde += Time.deltaTime;
        _oneSecond += Time.deltaTime;

        videoPlayer?.Update();

        // Subtracting one instead of resetting keeps the remainder, for example 0.98 + 0.05 = 1.03
        // leaves 0.03, so pushes stay close to once per second.
        if (_oneSecond >= 1f)
        {
            _oneSecond--;
            PushPresetVideo();
        }

        // A walkie-talkie session blocks new items only; time and the current player have already
        // advanced above.
        if (WalkieTalkieManager.IsPlaying) return;
        PresetVideoItem videoItem = default;
        // A new item starts only when nothing is playing, NeedWaiting is false and neither the
        // loading popup nor the keyboard tips popup is visible.
        if (!mIsPlaying && !NeedWaiting && !PopupLoadingMediator.IsVisible &&
            !PopupBluetoothKeyboardTipsMediator.IsVisible)
        {
            if (_pythonSoftMediator != null && _pythonSoftMediator.ViewController != null &&
                (_pythonSoftMediator.ViewController.RestartBoxShow || _pythonSoftMediator.ViewController.tutorialIndex > 0))
            {
                //讯飞重启框或引导时，视频暂时不进入队列
                return;
            }

            // An empty queue leaves videoItem null and nothing starts; an item held back by the
            // check above stays queued for a later frame.
            _videoPlayQueue.TryDequeue(out videoItem);
            if (videoItem != null)
            {
                mCurrentVideoData = videoItem;
                // Enter is started without awaiting it; the catch logs any exception raised by the
                // call itself.
                try
                {
                    Enter();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }

    /// <summary>
    /// False saves the current index and moves the view just under the jump-scene popup, clamped to
    /// 0..5; for example, a jump scene at 8 gives min(7, 5) = 5, and at 0 gives 0. True restores
    /// the saved index, so a close must follow its open.
    /// </summary>
    private void SetChildIndex(bool bringFront)
    {
        if (bringFront)
        {
            GRoot.inst.SetChildIndex(ViewComponent, originalChildIndex);
        }
        else
        {
            originalChildIndex = GRoot.inst.GetChildIndex(ViewComponent);
            var popupScratchJumpSceneView = VeryFacade.Instance.GetView("PopupScratchJumpScene.Main");
            var jumpIndex = GRoot.inst.GetChildIndex(popupScratchJumpSceneView.Object.Component);
            GRoot.inst.SetChildIndex(ViewComponent, Mathf.Clamp(jumpIndex - 1, 0, 5));
        }
    }

    /// <summary>
    /// Turns external events into the blocking flags that NeedWaiting reads. Stop and close events
    /// only clear flags; a video paused here waits for a click on root, which runs OnPlayClick.
    /// </summary>
    public void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case "EVT_AUDIO_PLAYED":
            case "EVT_BROADCAST_AUDIO":
            case "EVT_ON_IM_AUDIO_PLAY":
            case "EVT_IM_RECORD_BEGIN":
                mIsAudioPlaying = true;
                // Pauses an enlarged video; otherwise the IsPaused setter calls Play on the
                // player, if there is one.
                IsPaused = mIsLargeWindowPlaying;
                break;

            case "EVT_AUDIO_STOPPED":
            case "EVT_IM_RECORD_END":
                mIsAudioPlaying = false;
                break;
            case "EVT_POPUP_VIDEO_VIEW_OPEN":
            case "EVT_SHOW_HISTORYVIDEO":
                // Hides the popup but keeps a VLCVideoPlayer undisposed, while
                // mIsOtherVideoPlaying holds back new items.
                Leave(true);
                mIsOtherVideoPlaying = true;
                break;

            case "EVT_POPUP_VIDEO_VIEW_CLOSED":
            case "EVT_HISTORYVIDEO_HIDE":
                mIsOtherVideoPlaying = false;
                break;

            case "EVT_ON_JUMP_SCENE_OPEN":
                mIsJumpSceneOpen = true;
                IsPaused = mIsLargeWindowPlaying;
                SetChildIndex(false);
                break;

            case "EVT_ON_JUMP_SCENE_CLOSE":
                mIsJumpSceneOpen = false;
                SetChildIndex(true);
                break;

            case "CMD_IMG_TXT_MIXED_POPUP":
                mIsTaskVideoOpen = true;
                // Hides the popup as above; mIsTaskVideoOpen is not in NeedWaiting, so it only
                // makes Enter hide the task popup.
                Leave(true);
                break;

            case "EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN":
                mIsManulOpenTaskVideo = true;
                break;

            case "EVT_ON_POPUP_TASK_CLOSE":
                mIsTaskVideoOpen = false;
                mIsManulOpenTaskVideo = false;
                break;

            case "EVT_POPUP_MSGBOX_OPEN":
                mIsMsgboxOpen = true;
                // A message box disposes the player whatever its type and blocks new items until
                // it closes.
                Leave(false);
                break;

            case "EVT_POPUP_MSGBOX_CLOSE":
                mIsMsgboxOpen = false;
                break;
        }
    }

    /// <summary>
    /// Shows an item at once in the large window, without the queue, preview or entrance. The log
    /// runs before mCurrentVideoData is replaced, so it names the previous item. Leave runs first,
    /// and after the await its timers and fade-out are stopped so the pending hide does not undo
    /// this showing.
    /// </summary>
    public async void PlayTips(PresetVideoItem data)
    {
        // 立即执行
        HotLog.Info("[BroadcastVideo] PlayTips url=" + mCurrentVideoData.localVideoUrl);
        scaleOut.Stop();

        root.scale = Vector2.one;
        TryStopAudio();
        Leave(false);
        await UIUtil.BeginCaptureWebView(this);
        // 定时器
        root.onClick.Clear();
        enterTimer.Cancel();
        leaveTimer.Cancel();
        enlargeTimer.Cancel();
        fadeOut.Stop();
        enter.Stop();
        enlarge.Stop();
        leave.Stop();
        fadeIn.Play();
        // Python/C++ units anchor the video to the IDE's point when a mediator exists, else to
        // python_end_pos; other units use morton_end_pos.
        if (IsPythonOrCpp)
        {
            if (_pythonSoftMediator != null)
            {
                root.position = GetPythonSoftVideoEnterPosition();
            }
            else
            {
                root.position = python_end_pos.position;
            }
        }
        else
        {
            root.position = morton_end_pos.position;
        }

        mCurrentVideoData = data;
        mIsLargeWindowPlaying = true;
        mIsPlaying = true;
        TriggerTeacherName(true);
        repeatPlayEffect.visible = false;
        root.visible = true;
        video.visible = true;

        SetState(PlayState.Loading);
        // Leave has just set videoPlayer to null, so a new player is normally created here.
        if (videoPlayer != null)
        {
            videoPlayer.Stop();
            videoPlayer.volume = _defaultVolume;
            videoPlayer.IsLooping = false;
            videoPlayer.url = data.localVideoUrl;
        }
        else
        {
            CreateVideoPlayer(data.localVideoUrl, false);
        }

        // Prepare leads to OnPlayPrepared, which plays the video and pauses it again while
        // NeedWaiting is true.
        videoPlayer.Prepare();
    }

    /// <summary>
    /// Runs the entrance of a queued item: report it as read, hide the task popup, play the enter
    /// sound and transition, then build a muted looping preview 700 ms later.
    /// </summary>
    private async FSTask Enter()
    {
        HotLog.Info("[BroadcastVideo] enter url=" + mCurrentVideoData.localVideoUrl);
        mIsPlaying = true;
        await UIUtil.BeginCaptureWebView(this);
        //上报视频已读
        if (mCurrentVideoData.id != 0)
        {
            WebAPI.Instance.PostVideoRead(mCurrentVideoData.id, _appProxy.UserId);
            mCurrentVideoData.IsRead = true;
        }

        if (mIsTaskVideoOpen)
        {
            var popupTaskView = VeryFacade.Instance.GetView("PopupTaskTextImg.Morton");
            if (popupTaskView != null)
            {
                (popupTaskView.Object.Component as PopupWindow)?.Hide();
            }
        }

        //视频进入语音
        enterSound = AudioModule.PlaySound(enterAudio, AudioChannel.Voice);

        SetState(PlayState.Loading);
        TriggerTeacherName(false);
        repeatPlayEffect.visible = false;
        scaleOut.Stop();
        root.scale = Vector2.one;
        root.visible = true; //这个要在设置播放位置完成之后才可见，否则动画会插值错误
        video.visible = false; //loading状态需要渐变，此处需要设为false
        // Other units keep the transition's own end position and leave the mask unchanged.
        if (IsPythonOrCpp)
        {
            if (_pythonSoftMediator != null)
            {
                TriggerMask(false);
                var endPos = GetPythonSoftVideoEnterPosition();
                enter.SetValue("enter_end_pos",
                    endPos.x,
                    endPos.y
                );
            }
            else
            {
                TriggerMask(true);
                enter.SetValue("enter_end_pos", python_end_pos.x,
                    python_end_pos.y);
            }
        }

        enter.Play();
        // The preview starts only after the 700 ms entrance, so the loader is shown once the
        // transition has finished moving it.
        enterTimer.CreateTimer(700, () =>
        {
            repeatPlayEffect.visible = true;
            video.visible = true;

            CreateVideoPlayer(mCurrentVideoData.localVideoUrl, true);
            videoPlayer.volume = 0;
            videoPlayer.Prepare();
            //播放视频时推送提示框
            if (!IsAutoPlay)
            {
                root.onClick.Add(OnManualClick);

                // A manual item left unclicked for 30 s goes to the tips list, flies toward the
                // tips button and leaves.
                enterTimer.CreateTimer(30000, () =>
                {
                    _appProxy.mVideoTips.Add(mCurrentVideoData);
                    VeryFacade.Instance.SendNotification("EVT_VIDEO_TIPS_CHANGED");
                    TryGotoButton();
                    Leave(false);
                    HotLog.Info("[BroadcastVideo] preset video timeup");
                });
            }
            else
            {
                // For an auto item, volume is restored while the window is paused 500 ms after the
                // preview starts; EnlargeWindow's own 500 ms timer then resumes it unless
                // NeedWaiting is true.
                enterTimer.CreateTimer(500, () =>
                {
                    EnlargeWindow();
                    videoPlayer.volume = _defaultVolume;
                    videoPlayer.Pause();
                });
            }
        });
    }

    /// <summary>
    /// Runs the same steps as Enter's delayed callback, without the entrance sound or transition.
    /// </summary>
    private void StartPreviewPlay()
    {
        repeatPlayEffect.visible = true;
        video.visible = true;

        CreateVideoPlayer(mCurrentVideoData.localVideoUrl, true);
        videoPlayer.volume = 0;
        videoPlayer.Prepare();
        if (!IsAutoPlay)
        {
            root.onClick.Add(OnManualClick);

            enterTimer.CreateTimer(30000, () =>
            {
                _appProxy.mVideoTips.Add(mCurrentVideoData);
                VeryFacade.Instance.SendNotification("EVT_VIDEO_TIPS_CHANGED");
                TryGotoButton();
                Leave(false);
                HotLog.Info("[BroadcastVideo] preset video timeup");
            });
        }
        else
        {
            enterTimer.CreateTimer(500, () =>
            {
                EnlargeWindow();
                videoPlayer.volume = _defaultVolume;
                videoPlayer.Pause();
            });
        }
    }

    /// <summary>
    /// Falls back to root's current position unless the IDE popup has a video_enter_pos child; that
    /// child's global origin is converted into this view's local space.
    /// </summary>
    private Vector2 GetPythonSoftVideoEnterPosition()
    {
        var enterPos = (Vector2)root.position;
        if (_pythonSoftMediator != null)
        {
            if (_pythonSoftMediator != null)
            {
                var pos = (_pythonSoftMediator.ViewCom as PopupWindow)?.contentPane.GetChild("video_enter_pos");
                if (pos != null)
                {
                    var globalPos = pos.LocalToGlobal(Vector2.zero);
                    enterPos = ViewComponent.GlobalToLocal(globalPos);
                }
            }
        }

        return enterPos;
    }

    private void OnPythonSoftViewSizeChange()
    {
        root.position = GetPythonSoftVideoEnterPosition();
    }

    /// <summary>
    /// True clips the whole view to the mask graph and shows it; false removes the clipping.
    /// </summary>
    private void TriggerMask(bool trigger)
    {
        ViewComponent.mask = trigger ? mask.displayObject : null;
        mask.visible = trigger;
    }

    /// <summary>
    /// Finds the video tips list in whichever IDE is open and flies the video there, 100 px to its
    /// right, over 0.5 s while scaleOut plays. For example, a list mapping to (400, 300) gives a
    /// target of (500, 300). If no list is found, or it maps exactly to (0, 0), nothing moves.
    /// </summary>
    private void TryGotoButton()
    {
        var localPos = Vector2.zero;

        // The Python IDE mediator is checked first; the robot and soft IDE mediators are tried
        // only when it is missing.
        var pythonIDE = VeryFacade.Instance.RetrieveMediator("PopupPythonIDEMediator") as PopupPythonIDEMediator;
        if (pythonIDE != null)
        {
            var scratchVC = pythonIDE.ViewController;

            PromptTipsView promptTipsView = null;

            if (scratchVC is PythonMortonViewController)
            {
                promptTipsView = ((PythonMortonViewController)scratchVC).tipsView;
            }
            else if (scratchVC is CppHardwareViewController)
            {
                promptTipsView = ((CppHardwareViewController)scratchVC).tipsView;
            }

            if (promptTipsView != null)
            {
                var videoTask = promptTipsView.VideoTipsList;
                if (videoTask != null)
                {
                    var pos = (Vector3)videoTask.LocalToGlobal(Vector2.zero); //世界坐标
                    localPos = root.parent.GlobalToLocal((Vector2)pos); //获取这个世界坐标相对于某个对象的坐标
                }
            }
        }
        else
        {
            //机器人IDE
            var robotIDEMediator =
                VeryFacade.Instance.RetrieveMediator("PopupScratch2DMorton") as PopupScratch2DMorton;
            if (robotIDEMediator != null)
            {
                var videoTask = robotIDEMediator.IDEViewController._classViewController.PromptTipsView.VideoTipsList;
                if (videoTask != null)
                {
                    var pos = (Vector3)videoTask.LocalToGlobal(Vector2.zero); //世界坐标
                    localPos = root.parent.GlobalToLocal((Vector2)pos); //获取这个世界坐标相对于某个对象的坐标
                }
            }
            else if (_pythonSoftMediator != null)
            {
                var videoTask = _pythonSoftMediator.ViewController.ClassViewController.PromptTipsView.VideoTipsList;
                if (videoTask != null)
                {
                    var pos = (Vector3)videoTask.LocalToGlobal(Vector2.zero); //世界坐标
                    localPos = root.parent.GlobalToLocal((Vector2)pos); //获取这个世界坐标相对于某个对象的坐标
                }
            }
        }

        if (localPos != Vector2.zero)
        {
            Vector2 pos = new Vector2(100, 0);
            localPos += pos;
            TriggerMask(false);
            // The mask is off during the move and comes back when the move completes.
            root.TweenMove(localPos, 0.5f).OnComplete(() =>
            {
                root.scale = Vector2.one;
                TriggerMask(true);
            });

            scaleOut.Play();
        }
    }

    /// <summary>
    /// The controller's page index is the enum value, so play_state pages must follow the order
    /// Playing, Paused, Error, Loading.
    /// </summary>
    private void SetState(PlayState state)
    {
        mPlayStateCtrl.SetSelectedIndex((int)state);
    }

    /// <summary>
    /// Hides the repeat effect and plays the enlarge transition; 500 ms later it shows the teacher
    /// name, pauses or resumes according to NeedWaiting, and stops looping so OnComplete can fire.
    /// </summary>
    private void EnlargeWindow()
    {
        mIsLargeWindowPlaying = true;
        repeatPlayEffect.visible = false;
        enlarge.Play();

        enlargeTimer.CreateTimer(500, () =>
        {
            HotLog.Info($"BroadcastVideo: large window play,url={mCurrentVideoData.localVideoUrl}");
            TriggerTeacherName(true);
            IsPaused = NeedWaiting;
            videoPlayer.IsLooping = false;
        });
    }

    /// <summary>
    /// Restores the volume, stops the timers and transitions, and fades out; 500 ms later it hides
    /// root and clears mIsPlaying so the next queued item may start. It also ends the web-view
    /// capture begun by Enter or PlayTips.
    /// </summary>
    private async FSTask Leave(bool keepVLC = false)
    {
        mIsLargeWindowPlaying = false;
        HotLog.Info("[BroadcastVideo] leave url=" + mCurrentVideoData.localVideoUrl);
        if (videoPlayer != null)
        {
            videoPlayer.volume = _defaultVolume;
            // Disposes every player except a VLCVideoPlayer when keepVLC is true; the reference is
            // dropped in both cases.
            if (!(videoPlayer is VLCVideoPlayer) || (videoPlayer is VLCVideoPlayer && !keepVLC))
                videoPlayer.Dispose();
            videoPlayer = null;
        }

        root.onClick.Clear();
        enterTimer.Cancel();
        leaveTimer.Cancel();
        enlargeTimer.Cancel();

        enter.Stop();
        enlarge.Stop();
        leave.Stop();

        fadeOut.Play();
        leaveTimer.CreateTimer(500, () =>
        {
            root.visible = false;
            mIsPlaying = false;
            HotLog.Info("[BroadcastVideo] leave end");
        });

        UIUtil.EndCaptureWebView(this);
    }

    private enum PlayState
    {
        Playing,
        Paused,
        Error,
        Loading
    }

    /// <summary>
    /// Keeps unread, valid presets whose unitId matches the unit, taken from the scratch proxy's
    /// selection if set and else the app's learning unit, and whose chapterId matches the scene's
    /// first CalculusBoard object. With no such object, objectId stays 0. An exception is logged
    /// and leaves the earlier list in place.
    /// </summary>
    public void GetCurrentPresetVideo()
    {
        try
        {
            CourseProxy proxy = (CourseProxy)VeryFacade.Instance.RetrieveProxy("CourseProxy");
            // Without a course player the list is left as it was, null on a first call, so
            // PushPresetVideo queues nothing.
            if (proxy.Player == null)
            {
                return;
            }

            var learningUnit = _scratchProxy.SelectedUnit != null
                ? _scratchProxy.SelectedUnit
                : _appProxy.GetLearningUnit();
            int unitId = learningUnit.unitId;
            var curScene = proxy.Player.Course.GetScene(proxy.Player.CurrentSceneId);
            int objectId = 0;
            foreach (var obj in curScene.objects)
            {
                if (obj.type == "CalculusBoard")
                {
                    objectId = obj.id;
                    break;
                }
            }

            HotLog.Info($"[BroadcastVideo] GetCurrentPresetVideo unitId = {unitId}, objectId = {objectId}");

            //chapterId表示objectId
            List<PresetVideoItem> videos = new List<PresetVideoItem>();
            foreach (var video in _appProxy.PresetVideos)
            {
                if (video.unitId == unitId && video.chapterId == objectId
                                           && !video.IsRead && video.IsValid)
                {
                    videos.Add(video);
                }
            }

            HotLog.Info("[BroadcastVideo] GetCurrentPresetVideo count " + videos.Count);
            presetVideosOfThisUnit = videos;
        }
        catch (Exception ex)
        {
            HotLog.Error("[BroadcastVideo] GetPresetVideo Exception: " + ex.Message);
        }
    }

    /// <summary>
    /// A click during a manual item's preview cancels its 30 s timeout and swaps the muted looping
    /// preview for a non-looping player at full volume, then enlarges it.
    /// </summary>
    private void OnManualClick()
    {
        if (!IsAutoPlay)
        {
            TryStopAudio();

            root.onClick.Remove(OnManualClick);
            enterTimer.Cancel();

            videoPlayer.Stop();
            CreateVideoPlayer(mCurrentVideoData.localVideoUrl, false);
            videoPlayer.Prepare();

            EnlargeWindow();
        }
    }

    /// <summary>
    /// Resumes a paused video after stopping class audio, and sends EVT_VIDEO_PLAYED with the url.
    /// </summary>
    private void OnPlayClick()
    {
        TryStopAudio();
        VeryFacade.Instance.SendNotification("EVT_VIDEO_PLAYED", mCurrentVideoData?.localVideoUrl);
        root.onClick.Remove(OnPlayClick);
        IsPaused = false;
    }

    /// <summary>
    /// Re-prepares the current player after an error; OnPlayPrepared then plays it.
    /// </summary>
    private void OnRetryClick()
    {
        SetState(PlayState.Loading);
        videoPlayer.Prepare();
    }

    private void OnCloseClick()
    {
        Leave(false);
    }

    private void TryStopAudio()
    {
        // Stops live-class audio so it does not overlap the video.
        AudioPlayer audioPlayer = IMHelper.Instance.OnlineClassInstance.AudioPlayer;
        if (audioPlayer.IsPlaying)
        {
            audioPlayer.Stop();
        }
    }

    private void LoadSounds()
    {
        AudioModule.LoadSound(enterAudio);
    }

    /// <summary>
    /// Stops the enter sound if it is still held, then unloads the clip loaded by LoadSounds.
    /// </summary>
    private void DestroySounds()
    {
        if (enterSound != null)
        {
            enterSound.Stop();
            enterSound = null;
        }

        AudioModule.UnloadSound(enterAudio);
    }

    /// <summary>
    /// Shows the teacher name, falling back to the live class nickname; if both are missing, the
    /// old text stays. The "click" hint shows only while the name is hidden and the item needs a
    /// click.
    /// </summary>
    private void TriggerTeacherName(bool trigger)
    {
        if (trigger)
        {
            if (!string.IsNullOrEmpty(_appProxy.TeacherName))
            {
                teacherName.text = _appProxy.TeacherName;
            }
            else if (_appProxy.CurLiveClassInfo != null)
            {
                teacherName.text = _appProxy.CurLiveClassInfo.nickName;
            }
        }

        teacherName.visible = trigger;
        nameBg.visible = trigger;
        clickTextGroup.visible = !trigger && !IsAutoPlay;
    }

    /// <summary>
    /// Copies video into localVideoUrl, and drops an item whose url is null or empty.
    /// </summary>
    public void EnqueueVideoToPlay(PresetVideoItem videoData)
    {
        videoData.localVideoUrl = videoData.video;
        if (!string.IsNullOrEmpty(videoData.localVideoUrl))
        {
            _videoPlayQueue.Enqueue(videoData);
        }
    }

    /// <summary>
    /// Disposes any previous player before creating one. Completion calls Leave, an error shows the
    /// Error state with the retry button, and preparation plays the video, pausing it when
    /// NeedWaiting is true. The callbacks read the videoPlayer field; if it is null by preparation
    /// time, they call Leave instead.
    /// </summary>
    private void CreateVideoPlayer(string videoUrl, bool loop = false)
    {
        SetState(PlayState.Loading);

        videoPlayer?.Dispose();

        videoPlayer = VideoPlayerType.GetPlayer(video, true, VideoPlayers.Default);
        videoPlayer.url = videoUrl;
        videoPlayer.IsLooping = loop;
        videoPlayer.volume = _defaultVolume;
        videoPlayer.OnComplete = () =>
        {
            Leave(false);
        };
        videoPlayer.OnErrorReceived = (msg, isSwitch) =>
        {
            HotLog.Error("videoPlayer error: " + msg);
            SetState(PlayState.Error);
        };
        videoPlayer.OnPlayPrepared = () =>
        {
            if (videoPlayer != null)
            {
                videoPlayer.Play();
                IsPaused = NeedWaiting;
            }
            else
            {
                Leave(false);
            }
        };
    }

    /// <summary>
    /// Called about once a second; it queues every preset whose offsetTime is at or below
    /// _timeInIde. For example, with offsets 5 and 12 at time 6, only the first is queued. Removal
    /// happens after the loop, because removing from a List during foreach throws.
    /// </summary>
    private void PushPresetVideo()
    {
        if (presetVideosOfThisUnit != null && presetVideosOfThisUnit.Count > 0)
        {
            List<PresetVideoItem> removeList = new List<PresetVideoItem>();
            foreach (var presetVideoItem in presetVideosOfThisUnit)
            {
                if (_timeInIde >= presetVideoItem.offsetTime)
                {
                    HotLog.Info(
                        $"[BroadcastVideo] PushPresetVideo id={presetVideoItem.id} url={presetVideoItem.video}");
                    EnqueueVideoToPlay(presetVideoItem);
                    removeList.Add(presetVideoItem);
                }
            }

            foreach (var presetVideoItem in removeList)
            {
                presetVideosOfThisUnit.Remove(presetVideoItem);
            }
        }
    }
}

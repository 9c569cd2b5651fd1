/*
 * Runs a full-screen speaking-question popup. The learner records an audio-only or audio-and-video
 * answer, it is optionally checked by speech-to-text, and it is then submitted. OnCreate wires the
 * widgets and must run before OnRegister, which reads the current question's
 * RecordQuestionTemplate, builds the question content, restores a saved draft and starts the
 * device step that creates the LivePlayerAgoraRecord. Record start, cancel and complete all pass
 * through OnRecordState, whether they come from the audio-only AudioComponent, the content's
 * VideoFrame or recorder notifications. The videoFrameAllow flag picks which of those two panels
 * is driven. The flags mAppProxy.IsRQRecording, the static inTxtTransfer and mPauseAudioFlags are
 * shared across these paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agora.Rtc;
using FairyGUI;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;
using Newtonsoft.Json;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using ScratchIDE;
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Time = UnityEngine.Time;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Besides mediating the popup, the class answers IQuestionGold and IQuestionBehaviorInfo
    /// queries. The gold and difficulty helpers called in OnRegister and ShowGetGold (UpdateGold,
    /// UpdateDifficulty, CheckAndShowGold) are invoked on this instance and reach the widgets
    /// through the methods in the IQuestionGold region.
    /// </summary>
    [View("PopupSpeaking.Morton")]
    public class PopupRecordMediator : VeryMediator, IQuestionGold, IQuestionBehaviorInfo
    {
        /// <summary>
        /// Base interest list. ListNotificationInterests adds ClassViewController's list and drops
        /// duplicates. Two entries are bare string literals rather than constants, so
        /// HandleNotification must match them with the same literal text.
        /// </summary>
        private static readonly string[] notificationInterests = new[]
    {
        NotificationNames.CMD_LOCK_SCREEN,
        NotificationNames.EVENT_MORTONG_SHUT_DOWN,
        NotificationNames.EVENT_LEAVE_QUESTION,
        NotificationNames.EVENT_BEGIN_CONNECTMICROPHONE,  //开始讲话连接麦克风
        NotificationNames.EVENT_END_CONNECTMICROPHONE,       // 结束讲话连接麦克风
        "EVT_BROADCAST_AUDIO",                    /// 播放音频文件
        NotificationNames.EVT_AUDIO_PLAYED,
        "APP_RESUME",
        NotificationNames.APP_PAUSE,

        NotificationNames.EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE, /// object[2]
        NotificationNames.EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME, /// object[2]

        NotificationNames.EVENT_LIVE_ROOM_MIC_ERROR, /// 麦克风异常,  channel(RtcEngine cannot access the microphone) error(-7)
        NotificationNames.EVENT_LIVE_ROOM_VIDEO_ERROR, /// 摄像头异常,  channel(Video Device Manager: no camera) error(-7)

        NotificationNames.EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE,
        NotificationNames.EVENT_LIVE_ROOM_AUDIO_DEVICE_CHANGE,

        NotificationNames.EVENT_RECORD_STATE_CHANGE,
        NotificationNames.EVT_AUDIO_STOPPED,

        NotificationNames.EVENT_EXIT_RECORDCLASS,
        NotificationNames.EVT_SKIP_QUESTION,

        NotificationNames.EVT_VIDEO_PLAYED,

        NotificationNames.EVT_POPUP_VIDEO_VIEW_CLOSED

    };

        /// <summary>
        /// Bit flags OR-ed into mPauseAudioFlags. Stem audio resumes only when no reason is left.
        /// Example: a microphone call (1) and an app pause (2) give flags 3; resuming the app
        /// clears bit 2, leaving 1, so the audio stays paused until the call ends.
        /// </summary>
        private enum PauseAudioReason
        {
            ConnectMicrophone = 1 << 0,
            AppPause = 1 << 1,
        }

        /// <summary>
        /// Static so other code can tell the popup is up without a reference to it. OnRegister sets
        /// it true and OnRemove sets it false.
        /// </summary>
        public static bool IsVisible = false;

        /// <summary>
        /// Used as this mediator's registration name, as the log tag and as the key for the
        /// lock-node click areas.
        /// </summary>
        public override string MediatorName
        {
            get { return nameof(PopupRecordMediator); }
        }

        /// <summary>
        /// The view component seen as a PopupWindow. Most call sites cast it further to FairyGUI's
        /// Window to reach contentPane.
        /// </summary>
        private PopupWindow Window
        {
            get { return base.ViewComponent as PopupWindow; }
        }

        /// <summary>
        /// Active-time seconds stamped when recording actually begins, after any countdown.
        /// TrackAudioQuestionAudioRecordFinishClick measures the record duration from it.
        /// </summary>
        private float mStartRecordTime;
        /// <summary>
        /// Page indices of the content pane's "state" controller. HandleNotification and
        /// PrepareDeviceUpdate branch on them.
        /// </summary>
        private const int StateNormal = 0;
        private const int StatePrepareDevice = 1;
        /// <summary>
        /// Page indices of the "type" controller, chosen in OnRegister from videoFrameAllow and
        /// separateRecordBtn.
        /// </summary>
        private const int TypeAV = 0;
        private const int TypeAudioOnly = 1;
        private const int TypeAVSeparate = 2;

        /// <summary>
        /// Sound key under which AudioComponent plays the recorded clip. An EVT_AUDIO_STOPPED
        /// notification carrying this name resets the play button.
        /// </summary>
        private const string RecordAudioName = "record_audio";
        private CourseProxy mProxy;
        private AppProxy mAppProxy;
        private PopupRecordMediator.AudioComponent mAudioComponent;
        /// <summary>
        /// Bitmask of PauseAudioReason values. It is zeroed in OnRegister, so pause reasons never
        /// carry over between openings.
        /// </summary>
        int mPauseAudioFlags;
        private RecordQuestionTemplate mTemplate;
        private RecordQuestionContent mQuestionContent = null;
        /// <summary>
        /// Gets every notification after this class's own switch has run, including ones already
        /// handled here.
        /// </summary>
        private QuestionClassViewController mClassViewController;

        private Controller mStateCtrl;
        private Controller mTypeCtrl;
        private GComponent mClassView;
        private GComponent mCanvas;
        private RecordTopBar mTopBar;
        private PrepareDevice mPrepareDevice;
        private RTTModel mRttModel;
        private GComponent mTimeTips;

        /// <summary>
        /// Full-screen blocker shown while an upload is in flight. SubmitAnswer hides it again in
        /// its finally block, so a failed upload cannot leave it up.
        /// </summary>
        private GGraph maskAll;

        /// <summary>
        /// Created lazily in _initAgora and handed to PrepareDevice, VideoFrame and AudioComponent
        /// through SetAgora. OnRemove and Shutdown call UnInit and null it.
        /// </summary>
        private LivePlayerAgoraRecord m_agora = null;

        /// 抓屏缓存
        private GLoader mScreenCapture;
        //timer 录音开始
        private FSTimer m_start_record_timer = null;

        /// <summary>
        /// Called once when the view is built. It finds named children of the content pane and
        /// creates the helper objects. It must precede OnRegister, because AudioRecordOnCreate
        /// creates the mAudioComponent that OnRegister configures.
        /// </summary>
        public override void OnCreate()
        {
            // An empty handler, so nothing runs from this hook when the window shows; the popup
            // simply appears.
            Window.onShowAnimation = (pop) =>
            {
            };

            PopupWindow pw = base.ViewComponent as PopupWindow;
            ((Window)pw).bringToFontOnClick = false;
            Window.MakeFullScreen();

            mStateCtrl = ((Window)Window).contentPane.GetController("state");
            // OnStateChanged mirrors the selected page into lastState on every change.
            mStateCtrl.onChanged.Add(OnStateChanged);
            mTypeCtrl = ((Window)Window).contentPane.GetController("type");

            mClassView = ((Window)Window).contentPane.GetChild("classView").asCom;
            mCanvas = ((Window)Window).contentPane.GetChild("canvas").asCom;

            mTimeTips = ((Window)Window).contentPane.GetChild("timeTips").asCom;
            maskAll = ((Window)Window).contentPane.GetChild("maskAll").asGraph;
            GComponent top = ((Window)Window).contentPane.GetChild("topBar").asCom;
            // The top bar and the separate "click" area share OnClickAreaClicked, which only acts
            // in mobile mode.
            top.onClick.Add(OnClickAreaClicked);
            mTopBar = new RecordTopBar(top);
            mTopBar.btnChooseStage.onClick.Add(OnChooseStageClicked);
            mTopBar.btnSkip.onClick.Add(OnSkipButtonClicked);
            mTopBar.btnExit.onClick.Add(OnBackClick);

            GObject click = ((Window)Window).contentPane.GetChild("click");
            click.onClick.Add(OnClickAreaClicked);

            // 视频设备检查
            mPrepareDevice = new PrepareDevice(((Window)Window).contentPane.GetChild("prepareDevice").asCom);
            // PrepareDevice's start button hides the panel first and then invokes this.
            // HandlePrepareDeviceEnded continues to the stem-audio step the first time only.
            mPrepareDevice.OnStartAction = HandlePrepareDeviceEnded;

            // TipOnCreate runs first because it binds the tip widgets and preloads the preset hint
            // sounds. AudioRecordOnCreate builds the audio panel and points its three callbacks at
            // this mediator.
            TipOnCreate();
            ConflictsOnCreate();
            AudioRecordOnCreate();
            MyWorksOnCreate();
        }

        /// <summary>
        /// Async void, so the framework continues as soon as the first await is hit. The method
        /// does not end until the draft has loaded. Anything thrown inside, before or after the
        /// await, is logged by the catch below and not rethrown, which leaves the popup partly set
        /// up.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            try
            {
                maskAll.visible = false;
                HotLog.LogTrack(MediatorName, "OnRegister");
                mProxy = Facade.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
                mAppProxy = Facade.RetrieveProxy(nameof(AppProxy)) as AppProxy;
                // Marks the learner as inside a record question. OnRemove clears the flag.
                mAppProxy.IsInRQRecordQuestion = true;
                UIMsgBox.WindowInstance?.Hide();
                IsVisible = true;
                mPauseAudioFlags = 0;
                // Start of the skip-button timer. HandleUpdate shows btnSkip once skipSeconds have
                // passed since this moment.
                enterTime = Time.realtimeSinceStartup;
                mStateCtrl.selectedIndex = StateNormal;
                lastState = StateNormal;
                MyWorksOnRegister();

                // Assumes the current question's template is a RecordQuestionTemplate. Every later
                // member access depends on that cast succeeding.
                mTemplate = mProxy.CurQuestion.template as RecordQuestionTemplate;

                // Always constructed at 960 by 540 so OnRemove can dispose it unconditionally.
                // CreateModel runs only when the template allows a video frame.
                mRttModel = new RTTModel(960, 540);
                if (mTemplate.videoFrameAllow)
                { mRttModel.CreateModel(); }

                ((Window)Window).contentPane.GetController("uiStyle")
                    .SetSelectedPage(UnityEngine.Application.isMobilePlatform ? "mobile" : "pc");

                // Hides the 3-2-1 countdown overlay. OnRecordStateStart shows it again only when
                // show321 is set.
                mTimeTips.visible = false;

                // Per-frame hook; OnRemove removes it. HandleUpdate reads mQuestionContent and
                // mTemplate, so both must be set before a frame passes.
                VeryFS.Framework.App.AppModule.onUpdate += HandleUpdate;

                mClassViewController = new QuestionClassViewController(mClassView, this);

                // State 0 of the top bar. HandleUpdate moves it to 3 while the screen is locked.
                mTopBar.ChangeState(0);

                // 恢复到末状态
                mTemplate.answer.SetQuestion(mProxy.CurQuestion);
                // This first assignment is replaced by the branch below. The outcome: audio-only
                // when no video frame is allowed; otherwise AVSeparate if separateRecordBtn is
                // set, else AV. Example: videoFrameAllow true with separateRecordBtn false selects
                // page 0.
                mTypeCtrl.selectedIndex = mTemplate.videoFrameAllow ? TypeAV : TypeAudioOnly;
                if (!mTemplate.videoFrameAllow)
                {
                    mTypeCtrl.selectedIndex = TypeAudioOnly;
                }
                else
                {
                    mTypeCtrl.selectedIndex = (mTemplate.separateRecordBtn) ? TypeAVSeparate : TypeAV;
                }
                // The audio panel stays hidden with its button group visible until stem audio
                // finishes. OnStemAudioState then shows it for audio-only templates.
                mAudioComponent.SetTemplate(mTemplate);
                mAudioComponent.Hide();
                mAudioComponent.HideSumbitAndRedo(true);

                // Builds mQuestionContent, which the lines below and _initAgora dereference, so it
                // must run before them.
                RefreshQuestion();
                SendNotification(NotificationNames.EVT_CHECK_NO_INPUT, true);
                SendNotification("TECH_KEY_ENTER");

                var updatedQuestionState = QuestionState.Start;

                // Content is hidden while the draft loads and shown again once the restored state
                // has been applied.
                mQuestionContent.ShowContent(false);

                await mTemplate.RequestDraft();

                // A valid saved answer restores the panels to state 2 instead of Start.
                // QuestionState documents 2 as the replay state.
                updatedQuestionState = mTemplate.IsAnswerValid() ? 2 : QuestionState.Start;
                mQuestionContent.VideoFrame?.SetQuestionState(updatedQuestionState);
                // Page "false" of HideSubmitCtrl keeps the submit button shown. UpdateTxtPassed
                // switches it to "true" after the first failed check.
                mQuestionContent.VideoFrame?.HideSubmitCtrl?.SetSelectedPage("false");
                mAudioComponent.SetQuestionState(updatedQuestionState);
                mAudioComponent.HideSubmitCtrl?.SetSelectedPage("false");
                mQuestionContent.ShowContent(true);
                mQuestionContent.VideoFrame?.HideSumbitAndRedo(true);

                // enter a validQuestion;
                /// 录制视频相关初始化（包含参考视屏初始化）
                EnterNextStep(EnterSteps.CheckPrepareDevice);

                // A microphone call that is already active pauses stem audio at once, exactly as a
                // later EVENT_BEGIN_CONNECTMICROPHONE would.
                if (IDEProxy.IsConnectMicphone)
                {
                    HandleConnectMicrophone(true);
                }

                // Registers the choose-stage button as a click area with the lock-node popup under
                // this mediator's name. OnRemove removes it under the same name.
                PopupLockNodeMediator.AddClickAreas(MediatorName, new List<GObject>() { mTopBar.btnChooseStage });

                // A scene jump requested from outside marks the examination finished and forces
                // its end report. It then jumps with forceEnd true, which skips the eye-protection
                // view in Jump2Scene.
                mProxy.LearningProxy.offlineClassData.JumpToSceneAction = (sid) =>
                {
                    mProxy.CurQuestion.examination.IsFinish = true;
                    mProxy.Player.ForceReportEndEvent(mProxy.CurQuestion.examination);
                    Jump2Scene(sid, true);
                };

                this.UpdateGold(mProxy.CurQuestion);
                this.UpdateDifficulty(mProxy.CurQuestion);

                mTemplate.OnQuestionViewAppear();

                // Receives the restored state, so a previously answered question re-displays its
                // last check result without animation.
                TipOnRegister(updatedQuestionState);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("PopupRecordMediator OnRegister Exception {0} {1}", e.ToString(),
                    e.StackTrace);
            }
        }

        /// <summary>
        /// NeedShowGold also writes question.gameData as a side effect. The optional delay applies
        /// only when gold will show. SubmitAnswer calls this with 1000 without awaiting it, so the
        /// gold popup runs alongside the submit animation.
        /// </summary>
        private async FSTask ShowGetGold(int delayMilliseconds = 0)
        {
            if (NeedShowGold(mProxy.CurQuestion))
            {
                if (delayMilliseconds > 0)
                {
                    await FSTask.Delay(delayMilliseconds);
                }

                await this.CheckAndShowGold(mProxy.CurQuestion, this);
            }
        }

        /// <summary>
        /// Tears down in an order that keeps callbacks from touching released objects. The
        /// per-frame hook is removed first. Any pending countdown is cancelled, then the recorder
        /// is uninitialised, the question content disposed and tip resources released.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.Trace("{0}.OnRemove()", MediatorName);
            mAppProxy.IsInRQRecordQuestion = false;
            VeryFS.Framework.App.AppModule.onUpdate -= HandleUpdate;
            SetGoldVisible(false);
            PopupLockNodeMediator.RemoveClickAreas(MediatorName);
            // Cancelling marks the timer canceled. Its callback in OnRecordStateStart checks that
            // flag, so no recording starts after the popup is gone.
            if (m_start_record_timer != null)
                m_start_record_timer.Cancel();
            m_start_record_timer = null;
            if (mPrepareDevice.Visible)
                mPrepareDevice.Hide();
            mTimeTips.visible = false;

            if (m_agora != null)
                m_agora.UnInit();

            m_agora = null;
            // Cleared here as well, because UnInit bypasses OnRecordStateCancel and the flag would
            // otherwise survive into the next question.
            mAppProxy.IsRQRecording = false;
            mRttModel.Dispose();
            mRttModel = null;

            maskAll.visible = false;
            IsVisible = false;
            lastState = StateNormal;
            mClassViewController?.OnRemove();
            /// 参考视频
            mQuestionContent?.Dispose();
            mClassViewController = null;
            mQuestionContent = null;

            mAudioComponent.Dispose();
            SafeDestroyAudio2TxtTipView();

            // Sent immediately rather than queued, so the IM view closes during removal.
            Facade.SendNotificationImmediately(NotificationNames.CLOSE_IM_VIEW);

            SendNotification(NotificationNames.EVT_CHECK_NO_INPUT, false);
        }

        /// <summary>
        /// Merges the static list with ClassViewController's interests and keeps only the first
        /// copy of each name, preserving order. Example: if both lists contain APP_PAUSE, the
        /// result contains it once, at its position in the static list.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            List<string> list = new List<string>();
            list.AddRange(notificationInterests);
            list.AddRange(ClassViewController.ListNotificationInterests());

            List<string> finalList = new List<string>();
            foreach (var item in list)
            {
                if (!finalList.Contains(item))
                {
                    finalList.Add(item);
                }
            }

            return finalList.ToArray();
        }

        /// <summary>
        /// The switch handles this popup's own reactions. The last line then forwards the same
        /// notification to the class-view controller whether or not it matched a case here.
        /// </summary>
        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            switch (notification.Name)
            {
                case NotificationNames.EVENT_EXIT_RECORDCLASS:
                    OnBackClick();
                    break;

                // Both shutdown and leave-question run Shutdown. It freezes a snapshot of the
                // window and hides it, and OnRemove does the real cleanup.
                case NotificationNames.EVENT_MORTONG_SHUT_DOWN:
                case NotificationNames.EVENT_LEAVE_QUESTION:
                    Shutdown();
                    break;

                case NotificationNames.EVENT_BEGIN_CONNECTMICROPHONE:
                    HandleConnectMicrophone(true);
                    break;

                case NotificationNames.EVENT_END_CONNECTMICROPHONE:
                    HandleConnectMicrophone(false);
                    break;

                // The body is the URL of the audio that started. Passing it lets StopTipAudio
                // leave the tip playing when the tip itself is that audio, while stem audio is
                // always stopped.
                case NotificationNames.EVT_AUDIO_PLAYED:
                    {
                        var url = notification.Body as string;
                        StopTipAudio(url);
                        StopCurAudio();
                    }
                    break;

                case NotificationNames.EVT_VIDEO_PLAYED:
                    {
                        StopTipAudio();
                        StopCurAudio();
                    }
                    break;
                case NotificationNames.EVT_POPUP_VIDEO_VIEW_CLOSED:
                    {
                        HandlePopupVideoViewClosed((string)notification.Body);
                    }
                    break;

                case "EVT_BROADCAST_AUDIO":
                    {
                        StopCurAudio();
                        StopTipAudio();
                    }
                    break;

                // Pausing the app also cancels a recording in progress (see HandleAppPause).
                // Resuming does not restart it.
                case NotificationNames.APP_PAUSE:
                    HandleAppPause(true);
                    break;

                case "APP_RESUME":
                    HandleAppPause(false);
                    break;

                /// 录制视频状态回调
                case NotificationNames.EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE:
                    {
                        // The body is read as a bool. It is routed to the question's video frame
                        // in the normal state, or to the device-check panel in the prepare state.
                        bool is_open = (bool)notification.Body;
                        if (mStateCtrl.selectedIndex == StateNormal)
                        {
                            if (mTemplate.videoFrameAllow)
                            {
                                mQuestionContent.VideoFrame?.OnVideo(is_open);
                            }
                        }
                        else if (mStateCtrl.selectedIndex == StatePrepareDevice)
                        {
                            mPrepareDevice.OnVideo(is_open);
                        }
                    }
                    break;
                // A microphone error only refreshes the device labels, which then show the
                // no-microphone text if AudioWork is false.
                case NotificationNames.EVENT_LIVE_ROOM_MIC_ERROR:
                    mPrepareDevice.UpdateDevice();
                    break;
                case NotificationNames.EVENT_LIVE_ROOM_VIDEO_ERROR:
                    {
                        mPrepareDevice.UpdateDevice();
                        if (mTemplate.videoFrameAllow)
                        {
                            mQuestionContent?.VideoFrame?.UpdateDevice();
                            mQuestionContent?.VideoFrame?.RefreshCameraOrAvatar();
                        }
                    }
                    break;
                // Device hot-plug events re-run device selection only while the check panel is
                // visible.
                case NotificationNames.EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE:
                case NotificationNames.EVENT_LIVE_ROOM_AUDIO_DEVICE_CHANGE:
                    {
                        if (mPrepareDevice.Visible)
                        {
                            mPrepareDevice.CheckDevice();
                        }
                    }
                    break;
                /// 录制视频状态回调

                case NotificationNames.EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME:
                    {
                        // Volume is drawn as 16 bars in PrepareDevice.OnVolume, each step covering
                        // 15 units.
                        int _volume = (int)notification.Body;
                        mPrepareDevice.OnVolume(_volume);
                    }
                    break;

                case NotificationNames.EVENT_RECORD_STATE_CHANGE:
                    {
                        // The body is an object array: element 0 is the RecorderState, element 1
                        // the RecorderReasonCode.
                        object[] body = notification.Body as object[];
                        RecorderState state = (RecorderState)body[0];
                        RecorderReasonCode reasonCode = (RecorderReasonCode)body[1];

                        switch (state)
                        {
                            // A START report needs no action, because OnRecordStateStart2 has
                            // already set IsRQRecording.
                            case RecorderState.RECORDER_STATE_START:
                                break;
                            case RecorderState.RECORDER_STATE_ERROR:
                                {
                                    /// 处理
                                    if (reasonCode == RecorderReasonCode.RECORDER_REASON_WRITE_FAILED)
                                    {
                                        /// 存读文件失败, 弹框提示
                                        Facade.ShowHint("存取音视频文件失败，请检查磁盘大小", false);
                                    }
                                    else if (reasonCode == RecorderReasonCode.RECORDER_REASON_NO_STREAM)
                                    {
                                        /// 无数据
                                        if (mTemplate.videoFrameAllow)
                                        {
                                            Facade.ShowHint("没有视频流数据，请检查摄像头是否可用", false);
                                        }
                                        else
                                        {
                                            Facade.ShowHint("没有音频流数据，请检查麦克风是否可用", false);
                                        }
                                    }
                                    else if (reasonCode == RecorderReasonCode.RECORDER_REASON_OVER_MAX_DURATION)
                                    {
                                        /// 超过最长录制时长
                                        if (mAppProxy.IsRQRecording)
                                        {
                                            OnRecordState(2);
                                        }
                                    }
                                }
                                // Every ERROR ends here with a cancel. If the over-duration branch
                                // already completed the answer, IsRQRecording is false by now, so
                                // the cancel only clears a pending countdown timer.
                                OnRecordState(1);
                                break;
                            // A recorder stop while still marked as recording is treated as a
                            // normal completion. A stop caused by the mediator's own cancel or
                            // complete finds the flag already false and does nothing.
                            case RecorderState.RECORDER_STATE_STOP:
                                {
                                    if (mAppProxy.IsRQRecording)
                                    {
                                        OnRecordState(2);
                                    }
                                }
                                break;
                        }
                    }
                    break;
                case NotificationNames.EVT_AUDIO_STOPPED:
                    {
                        // Only the recorded-answer clip resets the play button. Other sounds
                        // stopping are ignored.
                        string name = (string)notification.Body;
                        if (name == RecordAudioName)
                        {
                            mAudioComponent.StopPlayAnim();
                        }
                    }
                    break;
                case NotificationNames.CMD_LOCK_SCREEN:
                    {
                        HandleLockScreen();
                    }
                    break;
                case NotificationNames.EVT_SKIP_QUESTION:
                    {
                        // The same path as the skip button: track, mark skipped, finish.
                        OnSkipButtonClicked();//练习题录音 快速跳过
                    }
                    break;

            }

            mClassViewController?.HandleNotification(notification);
        }

        /// <summary>
        /// Ends any active microphone call by announcing the teacher has left, creates the recorder
        /// once and initialises it. It then joins the record room for this user and hands the
        /// recorder to all three views. It reads mQuestionContent, so RefreshQuestion must have
        /// run.
        /// </summary>
        private void _initAgora()
        {
            if (IDEProxy.IsConnectMicphone)
            {
                Facade.SendNotificationImmediately(NotificationNames.EVENT_LIVE_ROOM_TEACHER_LEAVE);
            }

            if (m_agora == null) m_agora = new LivePlayerAgoraRecord();

            /// 客户端ping
            m_agora.Init();

            // Recording cap in milliseconds with half a second added. Example: durationSeconds 60
            // gives 60500. AudioComponent passes this to RecordAudioButton.PlayAnim, which trims
            // 200 ms, so the on-screen bar ends at 60.3 s.
            m_agora.MaxRecordTime = mTemplate.durationSeconds * 1000 + 500;

            /// 加入房间
            /// uid + 完全限制 + 真实uid
            m_agora.JoinLiveRoom(string.Empty, "rc_" + mAppProxy.UserId, (uint)mAppProxy.UserId, mTemplate.videoFrameAllow);
            /// 授权
            m_agora.CheckDeviceWork();

            mPrepareDevice.SetAgora(m_agora);
            mQuestionContent.VideoFrame?.SetAgora(m_agora);
            mAudioComponent.SetAgora(m_agora);

            Debug.Log("_initAgora end");
        }

        /// <summary>
        /// Runs _initAgora, refreshes device state and then picks the next step. The first visit to
        /// a video question (RecordPrepareIsChecked false) opens the device-check panel. Every
        /// other case goes straight to playing stem audio.
        /// </summary>
        private async void _checkPermissionAsync(bool _check_camera)
        {
            _initAgora();

            if (m_agora != null)
            {
                /// 授权摄像头
                m_agora.CheckDeviceWork();

                // The panel's device list and camera preview are refreshed only if it is already
                // the visible state, for example on a replay started while it is open.
                if (mStateCtrl.selectedIndex == StatePrepareDevice)
                {
                    mPrepareDevice.CheckDevice();

                    /// 视频添加
                    if (mTemplate.videoFrameAllow)
                        mPrepareDevice.EnabledCamera(m_agora.SelfStudentData.VideoWork);
                }

                if (mTemplate.videoFrameAllow)
                {
                    // For video templates the content is expected to have a VideoFrame; these two
                    // calls do not null-check it.
                    mQuestionContent.VideoFrame.UpdateDevice();
                    mQuestionContent.VideoFrame.RefreshCameraOrAvatar();
                }

                // RecordPrepareIsChecked lives on CourseProxy and is set in
                // HandlePrepareDeviceEnded. The check panel therefore appears once per course
                // session, not once per question.
                if (!mProxy.RecordPrepareIsChecked && mTemplate.videoFrameAllow)
                {
                    ShowPrepareDeviceWindow(true);
                }
                else
                {
                    EnterNextStep(EnterSteps.AutoStemAudio);
                }
            }
        }

        /// <summary>
        /// Gives the audio-only panel the same three callbacks RefreshQuestion gives the
        /// VideoFrame, so both panels feed the same record and submit logic.
        /// </summary>
        private void AudioRecordOnCreate()
        {
            var content = ((Window)Window).contentPane.GetChild("audio").asCom;

            mAudioComponent = new AudioComponent(content);
            mAudioComponent.OnRecordState = OnRecordState;
            mAudioComponent.OnQuestionAction = OnQuestionAction;
            mAudioComponent.OnQuestionState = OnQuestionState;
        }


        /// <summary>
        /// Reads the whole recorded audio file into memory with its extension, the current local
        /// time and the stored duration. It returns null when no file exists at the answer's URL,
        /// for example after a video answer or a cleared URL.
        /// </summary>
        public AVUploadInfo BuildAudioUploadInfo()
        {
            if (File.Exists(mTemplate.answer.audio.url))
            {
                return new AVUploadInfo
                {
                    bytes = File.ReadAllBytes(mTemplate.answer.audio.url),
                    ext = Path.GetExtension(mTemplate.answer.audio.url),
                    time = DateTime.Now,
                    duration = mTemplate.answer.audio.duration
                };
            }

            return null;
        }

        private void ConflictsOnCreate()
        {

        }

        private void HandleConnectMicrophone(bool begin)
        {
            PauseOrResumeCurAudio(begin, PauseAudioReason.ConnectMicrophone);
        }

        /// <summary>
        /// Besides pausing or resuming audio, a pause cancels any recording under way so the
        /// recorder does not keep running while the app is in the background.
        /// </summary>
        private void HandleAppPause(bool pause)
        {
            PauseOrResumeCurAudio(pause, PauseAudioReason.AppPause);
            mQuestionContent.OnAppPause(pause);
            if (pause)
            {
                OnRecordStateCancel();
            }
        }

        /// <summary>
        /// Stops only when the content has a current audio, so calling it with nothing playing is
        /// harmless.
        /// </summary>
        private void StopCurAudio()
        {
            if (mQuestionContent.curAudio != null)
            {
                mQuestionContent.StopCurAudio();
            }
        }

        /// <summary>
        /// Updates the flag bit first and then acts. A pause always pauses. A resume is applied
        /// only when no other reason is still set, so the last reason to clear is the one that
        /// restarts playback.
        /// </summary>
        private void PauseOrResumeCurAudio(bool pause, PauseAudioReason reason)
        {
            if (pause)
            {
                mPauseAudioFlags |= (int)reason;
            }
            else
            {
                mPauseAudioFlags &= ~(int)reason;
            }

            if (pause)
            {
                mQuestionContent.PauseCurAudio(true);
            }
            else
            {
                if (mPauseAudioFlags > 0)
                {
                    return;
                }

                mQuestionContent.PauseCurAudio(false);
            }
        }

        /// <summary>
        /// lastState only mirrors the selected page. It is reset to StateNormal in OnRegister and
        /// OnRemove.
        /// </summary>
        private void OnStateChanged()
        {
            if (lastState != mStateCtrl.selectedIndex)
            {
                lastState = mStateCtrl.selectedIndex;
            }
        }

        /// <summary>
        /// Runs every frame while registered: device-panel upkeep, tip-audio timing, content and
        /// top-bar updates, and the skip-button rule. Example: with skipSeconds 30 and enterTime
        /// 100, btnSkip becomes visible once realtime exceeds 130, but only while questionState is
        /// Start.
        /// </summary>
        private void HandleUpdate()
        {
            PrepareDeviceUpdate();
            UpdateTipView();
            mQuestionContent?.Update();
            mTopBar.Update();
            mTopBar.btnSkip.visible = questionState == QuestionState.Start && Time.realtimeSinceStartup - enterTime > mTemplate.skipSeconds;

            // The state-3 check stops the lock state from being re-applied every frame. Nothing
            // here switches the bar back when the lock lifts.
            if (mProxy.lockScreenData.LockScreen && mTopBar.GetState() != 3)
            {
                mTopBar.ChangeState(3);
            }
        }

        /// <summary>
        /// On mobile, a tap on the content or top bar toggles the top bar.
        /// </summary>
        private void OnClickAreaClicked()
        {
            if (UINewVideoPlayer.MobileMode)
            {
                mTopBar.ShowAndHide(2);
            }
        }


        #region Question

        // preview

        private void OnQuestionAction(int action)
        {
            // Any action hides the guiding hand. Action 2 is next, 0 is redo, and any other value
            // (the panels send 1) submits.
            HideHandAnim();
            switch (action)
            {
                case 2:
                    OnMyWorksNextButtonClicked();
                    break;
                case 0:
                    OnMyWorksReplayButtonClicked();
                    break;
                default:
                    OnMyWorksSubmitButtonClicked();
                    break;
            }
        }

        private void OnQuestionState(int state)
        {
            // Panels report state changes here. questionState drives the skip button and the exit
            // confirmations. Answered counts a finished attempt and snapshots the upload data.
            // Every other state, including the restored state 2, clears the snapshot.
            questionState = state;
            switch (state)
            {
                case QuestionState.Answered:
                    mTemplate.answer.finishTimes++;
                    BuildAVUploadInfo();
                    break;
                default:
                    ClearAVUploadInfo();
                    break;
            }
        }

        #endregion

        #region Record

        /// <summary>
        /// Last selected page of the "state" controller, kept by OnStateChanged.
        /// </summary>
        private int lastState;
        /// <summary>
        /// Last state reported by a panel, compared with QuestionState.Start and Answered.
        /// </summary>
        private int questionState;

        /// <summary>
        /// Single entry point for recorder transitions from the panels, the over-time timer and
        /// recorder notifications: 0 starts, 1 cancels, any other value completes.
        /// </summary>
        private void OnRecordState(int state)
        {
            switch (state)
            {
                case 0:
                    OnRecordStateStart();
                    break;
                case 1:
                    OnRecordStateCancel();
                    break;
                default:
                    OnRecordStateComplete();
                    break;
            }
        }

        /// <summary>
        /// Refuses to start without a recorder, while already recording, or during a microphone
        /// call. Otherwise it silences stem and tip audio, then either starts at once or after the
        /// 3-second countdown when show321 is set.
        /// </summary>
        private void OnRecordStateStart()
        {
            if (m_agora == null) return;
            /// 已经在录制
            if (mAppProxy.IsRQRecording)
            {
                return;
            }

            HideHandAnim();

            if (IDEProxy.IsConnectMicphone)
            {
                VeryFacade.Instance.ShowHint("请先挂断通话再进行回答");
                return;
            }

            StopCurAudio();
            StopTipAudio();
            Debug.LogFormat("OnRecordStateStart 1");

            /// timer
            if (mTemplate.show321)
            {
                mTimeTips.visible = true;
                mTimeTips.GetTransition("t0").Play();
                if (m_start_record_timer != null)
                    m_start_record_timer.Cancel();

                AudioUtil.PlaySound("audio/321.mp3");
                // Only the latest timer may start recording. A tap during a countdown replaces
                // m_start_record_timer, so the older callback sees a mismatch and returns. A
                // cancel during the countdown sets canceled, which also stops it.
                m_start_record_timer = FSTimer.CreateEx(3000, (t) =>
                {
                    if (t != m_start_record_timer)
                        return;

                    /// 已经回车取消录制
                    if (t.canceled)
                    {
                        /// 上面也会stop
                        return;
                    }

                    OnRecordStateStart2();
                });
            }
            else
            {
                OnRecordStateStart2();
            }
        }

        /// <summary>
        /// Re-checks the recording flag because the countdown gives a window in which another start
        /// could have run. It sets IsRQRecording before starting the panel's recorder, so any start
        /// that arrives while this one is under way returns early.
        /// </summary>
        private void OnRecordStateStart2()
        {
            try
            {
                Debug.LogFormat("OnRecordStateStart 2");
                if (mAppProxy.IsRQRecording)
                {
                    return;
                }
                Debug.LogFormat("OnRecordStateStart 3");
                m_start_record_timer = null;
                mTimeTips.visible = false;
                mProxy.LearningProxy.TrackAudioQuestionAudioRecordStartClick(m_agora.SelfStudentData.AudioWork);
                mStartRecordTime = TimeUtil.GetActiveTimeSecond();
                mAppProxy.IsRQRecording = true;

                if (mTemplate.videoFrameAllow)
                {
                    mQuestionContent.VideoFrame.StartRecord();
                }
                else
                {
                    mAudioComponent.StartRecord();
                }
            }
            catch (Exception e)
            {
                mAppProxy.IsRQRecording = false;
                Debug.LogErrorFormat("OnRecordStateStart error {0} {1}", e.ToString(), e.StackTrace);
            }
            finally
            {
                mTimeTips.visible = false;
            }
        }

        /// <summary>
        /// Cancels a pending countdown even when not recording, which is how a cancel during 3-2-1
        /// prevents the start. Stopping the panel's recorder happens only if recording was actually
        /// under way.
        /// </summary>
        private void OnRecordStateCancel()
        {
            m_start_record_timer?.Cancel();

            if (!mAppProxy.IsRQRecording)
            {
                return;
            }

            mAppProxy.IsRQRecording = false;

            if (mTemplate.videoFrameAllow)
            {
                mQuestionContent.VideoFrame.CancelRecord();
            }
            else
            {
                mAudioComponent.CancelRecord();
            }
        }

        /// <summary>
        /// Ends a recording and records the result in the answer. Both paths stop the recorder
        /// through CancelRecord. A URL and duration are stored only when the microphone worked. A
        /// speech check starts when needSaveUrl is set, the file exists and tips are configured.
        /// Without a working microphone the answer is submitted at once.
        /// </summary>
        private void OnRecordStateComplete()
        {
            if (!mAppProxy.IsRQRecording)
            {
                return;
            }
            bool checkTxt = false;
            bool checkCom = false;
            mAppProxy.IsRQRecording = false;
            // Pass state and transcript are reset before a new check, so a previous attempt's
            // result cannot leak into this one.
            mTemplate.answer.IsPasssed = false;
            mTemplate.answer.txtContent = string.Empty;
            if (mTemplate.videoFrameAllow)
            {
                mQuestionContent.VideoFrame?.HideSubmitCtrl?.SetSelectedPage("false");
                byte[] bt = null;
                mQuestionContent.VideoFrame.CancelRecord();
                if (m_agora.SelfStudentData.AudioWork)
                {
                    if (mTemplate.needSaveUrl && File.Exists(m_agora.RecordFileName) && NeedCheckTipTxt())
                    {
                        // CheckTxtPassed is started without being awaited, so the rest of this
                        // method runs while recognition is pending. The static inTxtTransfer
                        // blocks the audio panel's submit until it finishes.
                        bt = ShareModeReadFile(m_agora.RecordFileName);
                        string extension = System.IO.Path.GetExtension(m_agora.RecordFileName);
                        checkTxt = true;
                        CheckTxtPassed(bt, true, extension);
                    }
                    checkCom = true;
                    mTemplate.answer.video.url = m_agora.RecordFileName;
                    mTemplate.answer.video.duration = (int)m_agora.RecordTime;
                }
            }
            else
            {
                mAudioComponent.HideSubmitCtrl?.SetSelectedPage("false");
                mAudioComponent.CancelRecord();

                if (m_agora.SelfStudentData.AudioWork)
                {
                    checkCom = true;
                    mTemplate.answer.audio.url = m_agora.RecordFileName;
                    mTemplate.answer.audio.duration = (int)m_agora.RecordTime;

                    if (mTemplate.needSaveUrl && File.Exists(mTemplate.answer.audio.url) && NeedCheckTipTxt())
                    {
                        byte[] bt = ShareModeReadFile(mTemplate.answer.audio.url);

                        checkTxt = true;
                        CheckTxtPassed(bt, true, "wav");
                    }
                }
            }

            // Device statuses saved with the answer: 1 when the device worked during this
            // recording, 0 otherwise.
            mTemplate.answer.label.audioStatus = m_agora.SelfStudentData.AudioWork ? 1 : 0;
            mTemplate.answer.label.videoStatus = m_agora.SelfStudentData.VideoWork ? 1 : 0;
            // Without a file to keep, the submit and redo group is hidden; HideSumbitAndRedo's
            // default argument sets visibility to false.
            if (!mTemplate.needSaveUrl)
            {
                if (mTemplate.videoFrameAllow)
                {
                    mQuestionContent.VideoFrame?.HideSumbitAndRedo(false);
                }
                else
                {
                    mAudioComponent?.HideSumbitAndRedo();
                }
            }

            // When a speech check was started, CheckTxtPassed reports the finish event itself, so
            // it is tracked here only when no check ran.
            if (!checkTxt)
            {
                TrackAudioQuestionAudioRecordFinishClick();
            }

            if (!checkCom)
            {
                SubmitAnswer(null, true);
            }
            else
            {
                if (mTemplate.videoFrameAllow)
                {
                    mQuestionContent.VideoFrame.SetQuestionState(QuestionState.Answered);
                }
                else
                {
                    mAudioComponent.SetQuestionState(QuestionState.Answered);
                }
                // 自动下一题
                if (!mTemplate.needSaveUrl || (!NeedCheckTipTxt() && mTemplate.autoNext))
                    FSTimer.CreateEx(1000, t =>
                    {
                        if (t.canceled)
                        {
                            return;
                        }
                        AutoNext();
                    });
            }

        }

        /// <summary>
        /// Opens with FileShare.ReadWrite, so a file that another handle still holds open for
        /// writing can be read. The buffer is sized to the current length and filled with one Read
        /// call. Any exception is logged and yields null, which CheckTxtPassed treats as an empty
        /// recording.
        /// </summary>
        private byte[] ShareModeReadFile(string path)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] byteArray = new byte[fs.Length];
                    int count = fs.Read(byteArray, 0, (int)fs.Length);
                    return byteArray;
                }
            }
            catch
                (Exception e)
            {
                Debug.LogErrorFormat("ShareModeReadFile error {0} {1}", e.ToString(), e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Reports one finished recording: active seconds since mStartRecordTime, whether this is
        /// the first attempt (finishTimes at most 1), how many tips were shown and whether the
        /// speech check passed.
        /// </summary>
        private void TrackAudioQuestionAudioRecordFinishClick()
        {
            int sec = TimeUtil.GetActiveTimeCostSecond(mStartRecordTime);
            bool firstAnswer = mTemplate.answer.finishTimes <= 1;
            mProxy.LearningProxy.TrackAudioQuestionAudioRecordFinishClick(m_agora.SelfStudentData.AudioWork, sec, firstAnswer, showTipCount, mTemplate.answer.IsPasssed);
        }

        #endregion

        #region Maneuver

        /// <summary>
        /// Blocked while recording. A scene id above zero means the learner picked one. An answered
        /// question asks for confirmation first, then discards the answer (needSumbit false) before
        /// jumping. An unanswered one jumps directly.
        /// </summary>
        private async void OnChooseStageClicked()
        {
            HotLog.LogTrack(MediatorName, "OnChooseStageClick");
            if (mAppProxy.IsRQRecording)
            {
                Facade.ShowHint("请先完成录音");
                return;
            }

            // 选择阶段
            var sceneId = await Facade.ShowWindowAsync("PopupScratchJumpScene.Main", null, true);
            if (sceneId > 0)
            {
                if (questionState == QuestionState.Answered)
                {
                    var result = await UIUtil.MsgBox("MsgBoxStyle6.Common", string.Empty,
                        "现在退出课程作品将丢失，确定要退出吗？",
                        "确定", "取消", MsgBoxType.ConfirmCancel);
                    if (result == 1)
                    {
                        SubmitAnswer(() =>
                        {
                            Jump2Scene(sceneId);
                        }, false);
                    }
                }
                else
                {
                    Jump2Scene(sceneId);
                }
            }
        }

        /// <summary>
        /// Tracks exit reason 0, marks the answer skipped and finishes the question without a
        /// result.
        /// </summary>
        private void OnSkipButtonClicked()
        {
            mProxy.LearningProxy.TrackAudioQuestionExit(0);
            mTemplate.SkipAnswer();
            mProxy.FinishQuestion(false);
        }

        /// <summary>
        /// 跳转流程
        /// 离开当前练习题-离开课中AB点
        /// </summary>
        /// <param name="sceneId"></param>
        /// <param name="forceEnd"></param>
        private async void Jump2Scene(int sceneId, bool forceEnd = false, bool isSubmitJump = false)
        {
            // Leaves the question and the class point in order: notify the offline class data,
            // finish the question, optionally show eye protection, wait a frame, then jump. No
            // caller here passes isSubmitJump, so FinishQuestion always receives true.
            mProxy.LearningProxy.offlineClassData.OnJump2Scene(sceneId);
            var actionObject = mProxy.LearningProxy.ActionObject;
            mProxy.FinishQuestion(!isSubmitJump);

            // Eye protection is shown only when it is active and the jump is not forced. The
            // scene-jump action from OnRegister passes forceEnd true and skips it.
            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active && !forceEnd)
            {
                await EyeProtection.Instance.ShowEyeProtectionView(true, true, actionObject);
            }

            // Waits for the end of the current frame before the scene jump.
            await new WaitForEndOfFrame().AsTask();
            mProxy.JumpScene(sceneId, forceEnd, true);
        }

        /// <summary>
        /// Blocked while recording. An answered question confirms and then shuts down without
        /// uploading. Otherwise CheckLeaveClassUnit decides: -1 aborts, 0 counts as leave (1), and
        /// -2 asks AskExitCourse. A final 1 quits the application for a non-preview
        /// PrepareCourseArgument launch and shuts the course down in every other case.
        /// </summary>
        private async void OnBackClick()
        {
            HotLog.LogTrack(MediatorName, "OnBackClick");
            if (mAppProxy.IsRQRecording)
            {
                Facade.ShowHint("请先完成录音");
                return;
            }
            // any question and state is Answered
            else if (questionState == QuestionState.Answered)
            {
                var result = await UIUtil.MsgBox("MsgBoxStyle6.Common", string.Empty,
                    "现在退出课程作品将丢失，确定要退出吗？",
                    "确定", "取消", MsgBoxType.ConfirmCancel);
                if (result == 1)
                {
                    SubmitAnswer(async () =>
                    {
                        await mProxy.Shutdown(false);
                    }, false);
                }
            }
            else
            {
                int ret = await mProxy.CheckLeaveClassUnit(false);
                if (ret == -1)
                    return;
                if (ret == 0)
                    ret = 1;
                if (ret == -2)
                    ret = await mProxy.AskExitCourse();
                if (ret == 1)
                {
                    var arg = VeryFS.Framework.App.AppModule.LaunchArgument as Scripts.Application.PrepareCourseArgument;
                    if (arg != null && !arg.data.IsPreviewUnit())
                    {
                        UnityEngine.Application.Quit();
                        return;
                    }
                    await mProxy.Shutdown(false);
                }
            }
        }

        /// <summary>
        /// Rebuilds the question content from scratch, disposing any previous one, and rewires the
        /// VideoFrame callbacks and shared objects. m_agora may still be null on the first call
        /// from OnRegister; _initAgora passes the recorder to the VideoFrame afterwards.
        /// </summary>
        private void RefreshQuestion()
        {
            if (mQuestionContent != null)
            {
                mQuestionContent.Dispose();
                mQuestionContent = null;
            }

            var question = mProxy.CurQuestion;
            if (question != null)
            {
                mQuestionContent = mTemplate.CreateExamQuestionContent(mCanvas, question, EQuestionContentMode.Question) as RecordQuestionContent;
                mQuestionContent.RegisterClickAction(OnClickAreaClicked);
                mQuestionContent.OnStemAudioState = OnStemAudioState;
                mQuestionContent.Render();

                if (mQuestionContent.VideoFrame != null)
                {
                    mQuestionContent.VideoFrame.OnQuestionAction = OnQuestionAction;
                    mQuestionContent.VideoFrame.OnQuestionState = OnQuestionState;
                    mQuestionContent.VideoFrame.OnRecordState = OnRecordState;

                    mQuestionContent.VideoFrame.SetAgora(m_agora);
                    mQuestionContent.VideoFrame.SetRttModel(mRttModel);

                    mQuestionContent.VideoFrame.SetQuestionState(mTemplate.IsAnswerValid()
                        ? 2 : QuestionState.Start);
                }
            }

            // Both panels receive the same state. AudioComponent.SetQuestionState returns at once
            // for video templates, so only the active panel reacts.
            mAudioComponent.SetQuestionState(mTemplate.IsAnswerValid()
                ? 2 : QuestionState.Start);
        }

        /// <summary>
        /// Acts only when stem audio has finished, and only for audio-only templates. The record
        /// panel animates in when the question has stem audio, no valid answer yet, and playback
        /// was automatic. Example: no stem audio, or a restored valid answer, shows it without the
        /// animation.
        /// </summary>
        private void OnStemAudioState(bool isAuto, bool isFinished)
        {
            if (isFinished == true)
            {
                if (mQuestionContent.GetQuestion().stemAudio == null || mTemplate.IsAnswerValid())
                {
                    if(!mTemplate.videoFrameAllow)
                    mAudioComponent.Show(false);
                }
                else
                {
                    if (!mTemplate.videoFrameAllow)
                        mAudioComponent.Show(isAuto);
                }
            }
        }

        /// <summary>
        /// Releases the recorder, then captures the window into a temporary 960 by 540 render
        /// texture. It shows that as a full-screen loader on GRoot while the window hides, waits
        /// one millisecond and disposes the loader.
        /// </summary>
        private async void Shutdown()
        {
            if (m_agora != null)
                m_agora.UnInit();
            m_agora = null;

            RenderTexture rt = RenderTexture.GetTemporary(960, 540);
            CaptureCamera.Capture(Window.displayObject, rt, GRoot.inst.height, Vector2.zero);
            mScreenCapture?.Dispose();
            mScreenCapture = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
            mScreenCapture.fill = FillType.ScaleFree;
            mScreenCapture.texture = new NTexture(rt);
            // ReleaseTemp hands the render texture back to Unity's temporary pool when the texture
            // is disposed, instead of destroying it.
            mScreenCapture.texture.destroyMethod = DestroyMethod.ReleaseTemp;
            GRoot.inst.AddChild(mScreenCapture);
            mScreenCapture.MakeFullScreen();
            ((Window)Window).Hide();

            await FSTask.Delay(1);

            mScreenCapture?.texture?.Dispose();
            mScreenCapture?.Dispose();
            mScreenCapture = null;
        }

        /// <summary>
        /// Reads the lock state from a freshly retrieved CourseProxy. When the screen is locked it
        /// cancels any recording or countdown and stops the current stem audio.
        /// </summary>
        private void HandleLockScreen()
        {
            var courseProxy = Facade.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
            if (courseProxy.lockScreenData.LockScreen)
            {
                OnRecordStateCancel();
                mQuestionContent.curAudio?.Stop();
            }
        }

        #endregion

        #region IQuestionGold

        /// <summary>
        /// IQuestionGold lookups resolve fixed child names on the content pane. The visibility
        /// setters tolerate a missing controller through the null-conditional call.
        /// </summary>
        public GComponent GetDifficultyCom()
        {
            return ((Window)Window).contentPane.GetChild("difficulty").asCom;
        }

        public GComponent GetGoldLabel()
        {
            return ((Window)Window).contentPane.GetChild("gold").asCom;
        }

        public void SetDifficultyVisible(bool visible)
        {
            Controller controller = ((Window)Window).contentPane.GetController("showDifficulty");
            controller?.SetSelectedPage(visible ? "true" : "false");
        }

        public void SetGoldVisible(bool visible)
        {
            Controller controller = ((Window)Window).contentPane.GetController("showGold");
            controller?.SetSelectedPage(visible ? "true" : "false");
        }

        /// <summary>
        /// Switches the gold label's "type" controller to its "record" page when the label exists.
        /// </summary>
        public void UpdateGoldLabelType(Question question)
        {
            var goldLabel = GetGoldLabel();
            if (goldLabel != null)
            {
                goldLabel.GetController("type")?.SetSelectedPage("record");
            }
        }

        public double GetGoldTargetCount(Question question)
        {
            var goldProxy = VeryFacade.Instance.RetrieveProxy(nameof(GoldProxy)) as GoldProxy;
            return goldProxy.GetGoldTargetCount(question);
        }

        /// <summary>
        /// isFirstTry is 1 only when the question is right and ErrorCount2 is below 1. Example:
        /// IsRight 1 with ErrorCount2 0 gives 1; IsRight 1 with ErrorCount2 2 gives 0.
        /// </summary>
        public void FillBehaviourInfo(Question question)
        {
            var behaviorInfo = new BehaviorInfo();
            behaviorInfo.isFirstTry = question.IsRight == 1 && question.ErrorCount2 < 1 ? 1 : 0;
            question.behaviorInfo = behaviorInfo;
        }

        /// <summary>
        /// The answers judged wrong since the question opened: each shows a tip and commits a
        /// wrong answer.
        /// </summary>
        public int GetWrongTimes()
        {
            return showTipCount;
        }

        /// <summary>
        /// Gold requires GoldProxy's approval, non-empty keywords, a kept recording and a
        /// configured tip check. Each call overwrites question.gameData with the outcome.
        /// </summary>
        public bool NeedShowGold(Question question)
        {
            var proxy = Facade.RetrieveProxy(nameof(GoldProxy)) as GoldProxy;
            bool hasKeyword = mTemplate.keyWords != null && mTemplate.keyWords.Length > 0;
            var hasGold = proxy.NeedShowGold(question) && hasKeyword && mTemplate.needSaveUrl && NeedCheckTipTxt();
            question.gameData = new QuestionGameDataGold { hasGold = hasGold };
            return hasGold;
        }

        /// <summary>
        /// The same conditions as NeedShowGold without GoldProxy's approval, and it has no side
        /// effect.
        /// </summary>
        public bool NeedShowDifficulty(Question question)
        {
            bool hasKeyword = mTemplate.keyWords != null && mTemplate.keyWords.Length > 0;
            var hasGold = hasKeyword && mTemplate.needSaveUrl && NeedCheckTipTxt();
            return hasGold;
        }

        #endregion

        #region 提交结果

        /// <summary>
        /// 我的作品
        /// </summary>
        private FairyGUI.Transition _submitAnim;

        /// <summary>
        /// Re-entrancy guard for SubmitAnswer. It is reset in MyWorksOnRegister and in
        /// SubmitAnswer's finally block.
        /// </summary>
        private bool _isSubmitting;
        /// <summary>
        /// Upload snapshots built when a panel reports Answered and cleared on any other state.
        /// SubmitAnswer passes them to the template as they are.
        /// </summary>
        private AVUploadInfo _videoInfo;
        private AVUploadInfo _audioInfo;

        private void MyWorksOnCreate()
        {
            _submitAnim = ((Window)Window).contentPane.GetTransition("submit");
        }

        private void MyWorksOnRegister()
        {
            _isSubmitting = false;
        }

        /// <summary>
        /// Waits for any gold popup, tracks exit reason 2, then finishes the question.
        /// </summary>
        private async void OnMyWorksNextButtonClicked()
        {
            await ShowGetGold();
            mProxy.LearningProxy.TrackAudioQuestionExit(2);
            mProxy.FinishQuestion(false);
        }

        /// <summary>
        /// After confirmation, discards the answer and playback and returns to the normal state. It
        /// rebuilds the content and re-runs the device step, which calls _initAgora again on the
        /// existing recorder.
        /// </summary>
        private async void OnMyWorksReplayButtonClicked()
        {
            mProxy.LearningProxy.TrackAudioQuestionTryAgainClick(mTemplate.answer.finishTimes <= 1, mTemplate.answer.IsPasssed);
            var ret = await UIModule.MsgBox("确认重新录制作品吗", "重新录制后会丢失当前作品", MsgBoxType.ConfirmCancelCompact,
                    "default");
            if (ret == 1)
            {
                mTemplate.InvalidateAnswer();
                mAudioComponent.StopPlaying();
                mQuestionContent.VideoFrame?.StopPlaying();
                mStateCtrl.selectedIndex = StateNormal;
                RefreshQuestion();
                EnterNextStep(EnterSteps.CheckPrepareDevice);
            }
        }

        private void OnMyWorksSubmitButtonClicked()
        {
            CloseAudio2TxtTipView();
            SubmitAnswer(null, true);
        }

        private void BuildAVUploadInfo()
        {
            _videoInfo = mQuestionContent.BuildVideoUploadInfo();
            _audioInfo = BuildAudioUploadInfo();
        }

        private void ClearAVUploadInfo()
        {
            _videoInfo = null;
            _audioInfo = null;
        }

        /// <summary>
        /// Stops playback on both panels. With needSumbit it uploads under the mask; without it,
        /// the answer URLs are cleared. With no quitAction it plays the praise sound and ends via
        /// the animation or after gold; otherwise it runs quitAction. On failure it shows a network
        /// dialog or the upload-result window and restores the panels.
        /// </summary>
        private async void SubmitAnswer(Action quitAction = null, bool needSumbit = true)
        {
            if (_isSubmitting)
                return;

            _isSubmitting = true;
            try
            {
                {
                    mAudioComponent.StopPlaying();
                    mQuestionContent.VideoFrame?.StopPlaying();
                    if (needSumbit)
                    {
                        maskAll.visible = true;
                        if (mTemplate.videoFrameAllow)
                        {
                            mQuestionContent.VideoFrame.SetSubmittingState(true);
                        }
                        else
                        {
                            mAudioComponent.SetSubmittingState(true);
                        }
                        await mTemplate.Submit(_videoInfo, _audioInfo);
                        if (mTemplate.videoFrameAllow)
                        {
                            mQuestionContent.VideoFrame.SetSubmittingState(false);
                        }
                        else
                        {
                            mAudioComponent.SetSubmittingState(false);
                        }

                        maskAll.visible = false;
                    }
                    else
                    {
                        mTemplate.answer.video.url = string.Empty;
                        mTemplate.answer.audio.url = string.Empty;
                    }

                    if (quitAction == null)
                    {
                        if (!mTemplate.disableGreatAudio)
                        {
                            AudioUtil.PlaySound("audio/record/YouAreGreat.mp3");
                        }
                        if (mTemplate.disableGreatAnim == false)
                        {
                            // Started without awaiting, so the gold popup, after its one-second
                            // delay, overlaps the submit animation. The question finishes in the
                            // animation's completion callback.
                            ShowGetGold(1000);
                            _submitAnim.Play(() =>
                            {
                                mProxy.FinishQuestion(false);
                                mProxy.LearningProxy.TrackAudioQuestionExit(1);
                            });
                        }
                        else
                        {
                            await ShowGetGold();
                            mProxy.FinishQuestion(false);
                            mProxy.LearningProxy.TrackAudioQuestionExit(1);
                        }
                    }
                    else
                    {
                        quitAction?.Invoke();
                    }
                }
            }
            catch (Exception e)
            {
                /// 发生错误
                Facade.SendNotification(NotificationNames.EVENT_UPLOAD_END);
                // With no network a confirm box is awaited. Otherwise the upload-result window
                // opens with failure arguments and is not awaited.
                if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
                {
                    /// 提交网络未联网
                    await UIModule.MsgBox(I18NEx.Str("NetworkError").Value, I18NEx.Str("NetworkErrorMsg").Value,
                        MsgBoxType.ConfirmCompact, "networkError");
                }
                else
                {
                    Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 1, "" }, true);
                }

                if (mTemplate.videoFrameAllow)
                {
                    mQuestionContent.VideoFrame.SetSubmittingState(false);
                }
                else
                {
                    mAudioComponent.SetSubmittingState(false);
                }
                maskAll.visible = false;
            }
            finally
            {
                // Always runs, so the guard and the mask are cleared after a success, a failure or
                // a quitAction.
                _isSubmitting = false;
                maskAll.visible = false;
            }
        }

        #endregion

        #region PrepareDevice

        /// <summary>
        /// Loaded once in PrepareDevice's constructor and played from the check panel's audio
        /// button.
        /// </summary>
        private const string ReadyGoAudio = "audio/record/ReadyGo.mp3";

        /// <summary>
        /// Active-time stamp taken when the check panel opens. HandlePrepareDeviceEnded reports the
        /// elapsed seconds.
        /// </summary>
        private float showPrepareDeviceTime;

        private enum EnterSteps
        {
            /// 检查音视频设备授权状态
            CheckPrepareDevice,
            /// 第一步录题目
            AutoStemAudio
        }

        /// <summary>
        /// CheckPrepareDevice always goes through _checkPermissionAsync; the decision to show the
        /// check panel is taken inside it. AutoStemAudio returns to the normal state and autoplays
        /// stem audio only on the first attempt (finishTimes 0).
        /// </summary>
        private void EnterNextStep(EnterSteps step)
        {
            switch (step)
            {
                case EnterSteps.CheckPrepareDevice:
                    {
                        if (!mProxy.RecordPrepareIsChecked && mTemplate.videoFrameAllow)
                        {
                            _checkPermissionAsync(true);
                        }
                        else
                        {
                            _checkPermissionAsync(false);
                        }
                    }
                    break;
                case EnterSteps.AutoStemAudio:
                    {
                        mStateCtrl.selectedIndex = StateNormal;
                        mQuestionContent?.StartStemAudio(mTemplate.answer.finishTimes == 0);
                        mQuestionContent.VideoFrame?.RefreshCameraOrAvatar();
                    }
                    break;
            }
        }

        /// <summary>
        /// The panel's per-frame work runs only while the prepare page is selected.
        /// </summary>
        private void PrepareDeviceUpdate()
        {
            if (mStateCtrl.selectedIndex != StatePrepareDevice)
            {
                return;
            }

            mPrepareDevice.Update();
        }

        /// <summary>
        /// begin or not
        /// </summary>
        /// <param name="isStart"></param>
        private void ShowPrepareDeviceWindow(bool isStart)
        {
            // Selecting the prepare page first lets recorder video-state notifications route to
            // the panel. isStart additionally stamps the time, tracks the panel view and hides the
            // question content.
            mStateCtrl.selectedIndex = StatePrepareDevice;
            mPrepareDevice.AttachAvatar(mRttModel);
            mPrepareDevice.Show(isStart);
            if (isStart)
            {
                showPrepareDeviceTime = TimeUtil.GetActiveTimeSecond();
                mProxy.LearningProxy.TrackAudioQuestionPreparationShow(m_agora.SelfStudentData.AudioWork, m_agora.SelfStudentData.SoundWork, m_agora.SelfStudentData.VideoWork);
                mQuestionContent?.ShowContent(false);
            }
        }

        /// <summary>
        /// Shows the content again. The first completion per course session marks the check done,
        /// starts stem audio and reports device states with the seconds spent. Later completions do
        /// nothing more.
        /// </summary>
        private void HandlePrepareDeviceEnded()
        {
            mQuestionContent?.ShowContent(true);

            if (!mProxy.RecordPrepareIsChecked)
            {
                mProxy.RecordPrepareIsChecked = true;
                EnterNextStep(EnterSteps.AutoStemAudio);

                mProxy.LearningProxy.TrackAudioQuestionStartAnsweringClick(m_agora.SelfStudentData.AudioWork, m_agora.SelfStudentData.SoundWork, m_agora.SelfStudentData.VideoWork, TimeUtil.GetActiveTimeCostSecond(showPrepareDeviceTime));
            }
        }

        #endregion

        #region 提示

        /// <summary>
        /// The two preset hint texts. IsPresetTipAudioText compares the tip label against them to
        /// choose between the bundled sounds below and a downloaded tip clip.
        /// </summary>
        const string SpeakAgainHint = "大点声，再说一遍吧";
        const string SpeakHasDirtyWordsHint = "在知识分享中要使用规范得体的语言，组织好语言后再试试吧";
        const string SpeakAgainAudio = "audio/record/SpeakAgain.mp3";
        const string SpeakHasDirtyWordsAudio = "audio/record/SpeakHasDirtyWords.mp3";
        private const int picBgShowTop = 1;
        private const int picBgShowBottom = 2;
        private GButton mBtnAudio2TxtTips;
        private GComponent mAudio2TxtTipsView;
        private GComponent mAudio2TxtTipsViewItem;
        private Controller mAudio2TxtCtrl;
        private float _timePlaying = 0;
        /// <summary>
        /// Each failed check is passed this value as hideSubmit. The first failure therefore hides
        /// the submit button, and UpdateTxtPassed clears the flag so later failures leave it as is.
        /// </summary>
        private bool isFirstUnPass = true;
        private GTextField mTxtTipsContent;
        private GButton mBtnAudiotips;
        private Controller mTipItemTypeCtrl;
        private Controller mvideoTipCtrl;
        /// <summary>
        /// Count of failed checks since TipOnRegister reset it. It is reported in tracking and
        /// returned by GetWrongTimes.
        /// </summary>
        private int showTipCount = 0;

        /// <summary>
        /// Taken from the online-class instance in TipOnRegister. Tip clips play and stop through
        /// it by URL.
        /// </summary>
        protected AudioPlayer _tipAudioPlayer;

        /// <summary>
        /// Handle of the preset hint sound. UpdateTipView polls IsPlaying on it to notice the end.
        /// </summary>
        ISoundInstance speakAudioInstance;
        /// <summary>
        /// The last clip downloaded by LoadAudio. SafeDestroyAudio2TxtTipView destroys it.
        /// </summary>
        protected AudioClip _tipAudioClip = null;
        private Controller _tipAudioStateCtl;
        protected bool _isTipAudioPlaying = false;
        /// <summary>
        /// True only after LoadAudio has downloaded a clip. PlayTipAudio refuses to play non-preset
        /// tips until then.
        /// </summary>
        protected bool _tipAudioReady = false;

        private GList _tipList;
        private bool _isUseDefaultTip = true;
        protected GLoader3D tipAudioLoader;
        protected UISpineLoader tipAudioSpine;

        /// <summary>
        /// Feedback entry whose tip is shown. Null means the template's own tipContent and
        /// tipAudioUrl, or a preset hint, apply.
        /// </summary>
        private RecordQustionFeedBack _currentFeedBack = null;
        private GList _tipPicList;
        /// <summary>
        /// Binds the tip panel. A single fixed list item is reused for every tip rather than one
        /// item per tip. The two preset sounds are preloaded, and scrolling re-checks whether the
        /// playing animation should be visible.
        /// </summary>
        private void TipOnCreate()
        {
            mBtnAudio2TxtTips = ((Window)Window).contentPane.GetChild("btnTips").asButton;
            mAudio2TxtTipsView = ((Window)Window).contentPane.GetChild("audio2txtTipView").asCom;
            mAudio2TxtCtrl = ((Window)Window).contentPane.GetController("tipsState");
            mvideoTipCtrl = ((Window)Window).contentPane.GetController("showVideoTip");
            _tipList = mAudio2TxtTipsView.GetChild("list").asList;
            GButton btnClose = mAudio2TxtTipsView.GetChild("btnClose")?.asButton;
            btnClose.onClick.Set(CloseAudio2TxtTipView);

            mAudio2TxtTipsViewItem = _tipList.GetChildAt(0).asCom; //改成固定的一个item
            mTipItemTypeCtrl = mAudio2TxtTipsViewItem.GetController("type");
            _tipAudioStateCtl = mAudio2TxtTipsViewItem.GetController("audioPlaying");
            mTxtTipsContent = mAudio2TxtTipsViewItem.GetChild("txtTips")?.asTextField;
            mTxtTipsContent.text = "";
            mBtnAudiotips = mAudio2TxtTipsViewItem.GetChild("btnAudio")?.asButton;
            tipAudioLoader = mAudio2TxtTipsViewItem.GetChild("eff_audio").asLoader3D;
            _tipPicList = mAudio2TxtTipsViewItem.GetChild("picList").asList;

            mBtnAudiotips.onClick.Set(OnClickPlayTxtAduio);
            AudioModule.LoadSound(SpeakAgainAudio);
            AudioModule.LoadSound(SpeakHasDirtyWordsAudio);
            mBtnAudio2TxtTips.onClick.Set(OnBtnAudio2TxtTipsClicked);
            _tipList.scrollPane.onScroll.Set(ResetAudioAnimAndPicBgShow);
        }

        /// <summary>
        /// Runs only once the spine effect has been loaded. The audio animation is shown only while
        /// tip audio plays and its bottom edge is at or below the list's top. Example: list top at
        /// y 200, loader top 150 and height 40 gives a bottom of 190, so it is hidden.
        /// </summary>
        private void ResetAudioAnimAndPicBgShow()
        {
            if (_tipPicList == null || _tipList == null)
                return;
            Vector2 vector = _tipList.LocalToGlobal(Vector2.zero);
            //解决弹窗动画被遮罩问题
            if (tipAudioSpine != null)
            {
                Vector2 audioGlobalPostion = tipAudioLoader.LocalToGlobal(Vector2.zero);
                float audioEndPosition = audioGlobalPostion.y + tipAudioLoader.height;
                if (audioEndPosition >= vector.y && _isTipAudioPlaying)
                {
                    tipAudioLoader.visible = true;
                }
                else
                {
                    tipAudioLoader.visible = false;
                }
            }
        }

        /// <summary>
        /// Loads the playing-animation prefab into tipAudioLoader the first time tip audio plays,
        /// and never again while it exists.
        /// </summary>
        private void LoadAudioEffect()
        {
            if (tipAudioSpine != null)
                return;
            tipAudioSpine = UISpineLoader.LoadSpine(tipAudioLoader, "prefab/RQ_tip_audio.prefab");
        }

        /// <summary>
        /// Closes the tip view, hides the hand guide, destroys the downloaded clip and disposes the
        /// spine effect. A failure while disposing the effect is only logged.
        /// </summary>
        private void SafeDestroyAudio2TxtTipView()
        {
            CloseAudio2TxtTipView();

            HideHandAnim();

            if (_tipAudioClip != null)
                UnityEngine.Object.Destroy(_tipAudioClip);

            try
            {
                if (tipAudioSpine != null)
                {
                    tipAudioSpine.Dispose();
                    tipAudioSpine = null;
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("SafeDestroySpine {0}", e.Message);
            }
        }

        /// <summary>
        /// Reads the state from whichever panel is active. Playback is refused while still in
        /// Start, i.e. before a recording exists. The "audioPlaying" controller's page 0 means
        /// idle, so a tap starts playback; otherwise it stops.
        /// </summary>
        private void OnClickPlayTxtAduio()
        {
            int state = 0;
            if (mTemplate.videoFrameAllow && mQuestionContent != null)
            {
                state = mQuestionContent.VideoFrame.GetQuestionState();

            }
            else if (mAudioComponent != null)
            {
                state = mAudioComponent.GetQuestionState();
            }

            if (state == QuestionState.Start)
            {
                Facade.ShowHint("请先录制完成");
                return;
            }
            if (_tipAudioStateCtl.selectedIndex == 0)
            {
                PlayTipAudio(true);
            }
            else
            {
                StopTipAudio();
            }
        }

        /// <summary>
        /// w为检查提示音
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        bool IsPresetTipAudioText(string txt)
        {
            return txt == SpeakAgainHint || txt == SpeakHasDirtyWordsHint;
        }

        /// <summary>
        /// Three independent stops. The preset hint sound stops whenever the label shows a preset
        /// text. The template tip and the feedback tip each stop unless name is their own URL.
        /// Example: EVT_AUDIO_PLAYED carrying the tip URL leaves that tip playing.
        /// </summary>
        public virtual void StopTipAudio(string name = "")
        {
            if (IsPresetTipAudioText(mTxtTipsContent.text))
            {
                _isTipAudioPlaying = false;
                _tipAudioStateCtl?.SetSelectedPage("false");
                _timePlaying = 0;
                speakAudioInstance?.Stop();
                if (tipAudioLoader != null) tipAudioLoader.visible = false;
            }
            if (_currentFeedBack == null && (String.IsNullOrEmpty(name) || name != mTemplate.tipAudioUrl))
            {
                if (!string.IsNullOrEmpty(mTemplate.tipAudioUrl))
                {
                    _isTipAudioPlaying = false;
                    _tipAudioStateCtl?.SetSelectedPage("false");
                    _timePlaying = 0;
                    _tipAudioPlayer?.StopSound(mTemplate.tipAudioUrl);
                    if (tipAudioLoader != null) tipAudioLoader.visible = false;
                }
            }
            if (_currentFeedBack != null && !string.IsNullOrEmpty(_currentFeedBack.audioUrl) && (String.IsNullOrEmpty(name) || name != _currentFeedBack.audioUrl))
            {
                _isTipAudioPlaying = false;
                _tipAudioStateCtl?.SetSelectedPage("false");
                _timePlaying = 0;
                _tipAudioPlayer?.StopSound(_currentFeedBack.audioUrl);
                if (tipAudioLoader != null) tipAudioLoader.visible = false;
            }
        }

        /// <summary>
        /// Does nothing if tip audio is already playing. A preset text plays the matching bundled
        /// sound. Otherwise the feedback URL is used, falling back to the template URL, and
        /// playback needs a downloaded clip; showHint decides whether to say it is still loading.
        /// </summary>
        protected virtual void PlayTipAudio(bool showHint = false)
        {
            if (_isTipAudioPlaying)
                return;
            //用来播放 大点声再说一遍了
            if (IsPresetTipAudioText(mTxtTipsContent.text))
            {
                var url = mTxtTipsContent.text == SpeakHasDirtyWordsHint ? SpeakHasDirtyWordsAudio : SpeakAgainAudio;
                speakAudioInstance = AudioModule.PlaySound(url);
            }
            else
            {
                string url = _currentFeedBack == null || string.IsNullOrEmpty(_currentFeedBack.audioUrl) ? mTemplate.tipAudioUrl : _currentFeedBack.audioUrl;
                if (string.IsNullOrEmpty(url))
                    return;
                if (!_tipAudioReady)
                {
                    if (showHint) Facade.ShowHint("音频加载中，请稍后再试");
                    return;
                }
                _tipAudioPlayer?.Play(url, _tipAudioClip);
            }

            // Marks playback, flips the controller, loads the animation if needed and resets the
            // playing timer that UpdateTipView advances.
            _isTipAudioPlaying = true;
            _tipAudioStateCtl.SetSelectedPage("true");
            LoadAudioEffect();
            ResetAudioAnimAndPicBgShow();
            _timePlaying = 0;
        }

        private void CloseAudio2TxtTipView()
        {
            mAudio2TxtTipsView.visible = false;
            StopTipAudio();
        }

        /// <summary>
        /// Resets tip playback state, then tries the download up to three times and marks the clip
        /// ready on the first success. An empty URL leaves it not ready. Callers do not await it,
        /// so a play attempt before it finishes gets the loading hint.
        /// </summary>
        protected async void LoadAudio(string audioUrl = "")
        {
            _tipAudioReady = false;
            _isTipAudioPlaying = false;
            _timePlaying = 0;
            _tipAudioStateCtl.SetSelectedPage("false");

            if (string.IsNullOrEmpty(audioUrl))
                return;
            int time = 3;
            while (time > 0)
            {
                _tipAudioClip = await WebRequestUtil.GetAudioClip(audioUrl, AudioType.MPEG, false);
                if (_tipAudioClip != null)
                {
                    _tipAudioReady = true;
                    break;
                }
                time--;
            }
        }

        /// <summary>
        /// Ends tip playback. A preset sound stops when its instance reports it is no longer
        /// playing. A downloaded clip is timed by adding frame time, taking the player's own time
        /// when that is ahead, and stopping at the clip's length. Example: a 4 s clip stops on the
        /// first frame where the count reaches 4.
        /// </summary>
        protected void UpdateTipView()
        {
            if (IsPresetTipAudioText(mTxtTipsContent.text))
            {
                //用来播放 大点声再说一遍了
                if (_isTipAudioPlaying && speakAudioInstance != null && !speakAudioInstance.IsPlaying)
                {
                    StopTipAudio();
                }
            }
            else
            {
                if (!_isTipAudioPlaying || _tipAudioClip == null || !_tipAudioReady)
                    return;
                _timePlaying += Time.deltaTime;
                if (_tipAudioPlayer.time > _timePlaying)
                    _timePlaying = _tipAudioPlayer.time;

                if (_timePlaying >= _tipAudioClip.length)
                {
                    StopTipAudio();
                }
            }
        }

        /// <summary>
        /// A speech check is configured when the template has tip audio, tip text or at least one
        /// feedback entry. It is false only when all three are absent.
        /// </summary>
        private bool NeedCheckTipTxt()
        {
            if (string.IsNullOrEmpty(mTemplate.tipAudioUrl) && string.IsNullOrEmpty(mTemplate.tipContent) && mTemplate.feedBacks.Length == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Hides every tip view, takes the audio player and loads the pass-condition tip as the
        /// default. For a restored answer (state 2) with checks configured, it re-shows the saved
        /// result without animation. The wrong-answer count restarts at 0.
        /// </summary>
        private void TipOnRegister(int questionState)
        {
            mAudio2TxtCtrl.SetSelectedPage("hide");
            mvideoTipCtrl.SetSelectedPage("false");
            mAudio2TxtTipsView.visible = false;
            isFirstUnPass = true;
            _tipAudioPlayer = IMHelper.Instance.OnlineClassInstance.AudioPlayer;
            UpdateTipContent(true, mTemplate.passConditionIndex);

            if (questionState == 2 && NeedCheckTipTxt())
            {
                ShowTipOnRegister(mTemplate.answer.txtContent, false, mTemplate.answer.IsPasssed);
            }
            showTipCount = 0;
        }

        /// <summary>
        /// Fills the single tip item and sets its "type" page from a bitmask: audio 1, text 2,
        /// picture 4, video 8. An in-range index uses that feedback entry; any other index uses the
        /// template's tip text and audio. useCfg false selects audio plus text (3) for a preset
        /// hint. Example: text and pictures give 6.
        /// </summary>
        private void UpdateTipContent(bool useCfg, int feedBackIndex = -1) //默认需要展示录制提示
        {
            _isUseDefaultTip = !useCfg;
            _currentFeedBack = null;
            if (useCfg)
            {
                var checkTypes = 0;
                mTxtTipsContent.text = string.Empty;

                // -1 and out-of-range indices fall through to the template-level tip below.
                if (feedBackIndex >= 0 && feedBackIndex < mTemplate.feedBacks.Length)// 期望借助反馈类型
                {
                    var record = mTemplate.feedBacks[feedBackIndex];
                    _currentFeedBack = record;
                    bool hasPic = record.picUrls != null && record.picUrls.Length != 0;
                    bool hasAudio = !string.IsNullOrEmpty(record.audioUrl);
                    bool hasTxt = !string.IsNullOrEmpty(record.content);
                    bool hasVideo = !string.IsNullOrEmpty(record.videoUrl);

                    // A video feedback excludes the other kinds. The tip view is hidden and the
                    // video opens from OnBtnAudio2TxtTipsClicked or UpdateTxtPassed.
                    if (hasVideo)
                    {
                        checkTypes |= RecordTipTypeVideo;
                        mAudio2TxtTipsView.visible = false;
                    }
                    else
                    {
                        if (hasTxt)
                        {
                            checkTypes |= RecordTipTypeTxt;
                            mTxtTipsContent.text = record.content;
                        }
                        if (hasAudio)
                        {
                            checkTypes |= RecordTipTypeAudio;
                            LoadAudio(record.audioUrl);
                        }
                        if (hasPic)
                        {
                            checkTypes |= RecordTipTypePicture;
                            // Items go back to the pool first, so each call shows only this
                            // feedback's pictures.
                            _tipPicList.RemoveChildrenToPool();

                            foreach (var url in record.picUrls)
                            {
                                GComponent item = _tipPicList.AddItemFromPool().asCom;
                                CustomGLoader loader = item.GetChild("icon") as CustomGLoader;
                                Controller loadingStateCtrl = item.GetController("loadingState");
                                Transition t = item.GetTransition("t0");

                                // Tapping a picture opens the image viewer with the full picture
                                // list and this URL as the starting image.
                                item.onClick.Set(async () =>
                                {
                                    await VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { record.picUrls, url }, true);
                                });

                                // A pooled item that already holds this URL keeps its loaded
                                // image, and its size and download callback are not set up again.
                                if (loader.url == url)
                                {
                                    continue;
                                }

                                loader.SetSize(360, 210);
                                loadingStateCtrl?.SetSelectedPage("loading");
                                t?.Play(-1, 0);
                                loader.DownloadCallback = (isOK, texture) =>
                                {
                                    if (isOK && texture != null)
                                    {
                                        loadingStateCtrl?.SetSelectedPage("over");

                                        float w = texture.width;
                                        float h = texture.height;
                                        // Wide images are narrowed to 360 with the aspect ratio
                                        // kept; since the width already exceeds 360, the clamp
                                        // always yields 360. Example: 720 by 420 becomes 360 by
                                        // 210. Narrower images keep their natural size unscaled.
                                        if (w > 360)
                                        {
                                            float newW = Mathf.Clamp(w, 210f, 360);
                                            float newH = h * (newW / w);
                                            loader.SetSize(newW, newH);
                                            loader.fill = FillType.ScaleFree;
                                        }
                                        else
                                        {
                                            loader.SetSize(w, h);
                                            loader.fill = FillType.None;
                                        }

                                        // Defers the list resize to the next timer tick so the new
                                        // loader size is in place when the lists refit.
                                        FairyGUI.Timers.inst.Add(0, 1, (p) =>
                                        {
                                            _tipPicList.ResizeToFit();
                                            _tipList.ResizeToFit();
                                            ResetAudioAnimAndPicBgShow();
                                        });
                                    }
                                };
                                loader.url = url;
                            }
                            _tipPicList.ResizeToFit();
                        }
                    }

                    mTipItemTypeCtrl.SetSelectedIndex(checkTypes);
                }
                else
                {
                    if (!string.IsNullOrEmpty(mTemplate.tipContent))
                    {
                        checkTypes |= RecordTipTypeTxt;
                        mTxtTipsContent.text = mTemplate.tipContent;
                    }
                    if (!string.IsNullOrEmpty(mTemplate.tipAudioUrl))
                    {
                        checkTypes |= RecordTipTypeAudio;
                        LoadAudio(mTemplate.tipAudioUrl);
                    }
                }
                mTipItemTypeCtrl.SetSelectedIndex(checkTypes);
            }
            else
            {
                mTipItemTypeCtrl.SetSelectedIndex(RecordTipTypeAudio | RecordTipTypeTxt);
            }
            // Same deferral for the whole item, which bounds-checks its content before the list
            // refits.
            FairyGUI.Timers.inst.Add(0, 1, (p) =>
            {
                mAudio2TxtTipsViewItem.EnsureBoundsCorrect();
                _tipList.ResizeToFit();
                ResetAudioAnimAndPicBgShow();
            });
        }
        /// <summary>
        /// Bits combined into checkTypes. The resulting number is used directly as the tip item's
        /// "type" controller page index.
        /// </summary>
        const int RecordTipTypeAudio = 1 << 0;
        const int RecordTipTypeTxt = 1 << 1;
        const int RecordTipTypePicture = 1 << 2;
        const int RecordTipTypeVideo = 1 << 3;

        /// <summary>
        /// Blocked while recording. A video feedback opens the video popup. Otherwise the tip view
        /// toggles, opening without autoplay.
        /// </summary>
        private void OnBtnAudio2TxtTipsClicked()
        {
            if (mAppProxy.IsRQRecording) //这里和 CheckAudio 有冲突状态
            {
                Facade.ShowHint("结束录制后再点击");
                return;
            }
            else if (_currentFeedBack != null && !string.IsNullOrEmpty(_currentFeedBack.videoUrl))
            {
                VeryFacade.Instance.ShowWindowAsync("PopupVideo.Morton", new object[] { _currentFeedBack.videoUrl }, true);
            }
            else if (mAudio2TxtTipsView.visible)
            {
                CloseAudio2TxtTipView();
            }
            else
            {
                OpenAudio2TxtTipView(false);
            }
        }

        /// <summary>
        /// Refits the list and optionally starts tip audio before making the view visible. A second
        /// call while open only replays.
        /// </summary>
        private void OpenAudio2TxtTipView(bool autoPlay = true)
        {
            _tipList.ResizeToFit();

            if (autoPlay) PlayTipAudio();

            if (mAudio2TxtTipsView.visible)
                return;

            mAudio2TxtTipsView.visible = true;
        }

        /// <summary>
        /// Hides the guiding hand and stops its two animations on whichever panel the template
        /// uses. Nothing happens before a template is set. The video path checks each object for
        /// null; the audio path expects both transitions to exist.
        /// </summary>
        public void HideHandAnim()
        {
            if (mTemplate == null) return;
            if (mTemplate.videoFrameAllow && mQuestionContent != null && mQuestionContent.VideoFrame != null && mQuestionContent.VideoFrame.tipHandCtrl != null)
            {
                mQuestionContent.VideoFrame.tipHandCtrl.SetSelectedPage("hide");
                if (mQuestionContent.VideoFrame.submitHandAnim != null && mQuestionContent.VideoFrame.submitHandAnim.playing)
                    mQuestionContent.VideoFrame.submitHandAnim.Stop();

                if (mQuestionContent.VideoFrame.retryHandAnim != null && mQuestionContent.VideoFrame.retryHandAnim.playing)
                    mQuestionContent.VideoFrame.retryHandAnim.Stop();
            }
            else if (mAudioComponent != null && mAudioComponent.tipHandCtrl != null)
            {
                mAudioComponent.tipHandCtrl.SetSelectedPage("hide");
                if (mAudioComponent.submitHandAnim.playing)
                    mAudioComponent.submitHandAnim.Stop();

                if (mAudioComponent.retryHandAnim.playing)
                    mAudioComponent.retryHandAnim.Stop();
            }
        }

        #endregion

        #region 提交检查

        /// <summary>
        /// Re-displays a saved result without a new speech check. Empty text hides the tips. A pass
        /// shows the passed state. A failure loads the last feedback index if it is in range,
        /// otherwise the pass-condition tip, then shows the failed state.
        /// </summary>
        private async FSTask ShowTipOnRegister(string txt, bool playAnim, bool isPassded)
        {
            if (string.IsNullOrEmpty(txt))
            {
                CloseAudio2TxtTipView();
                mAudio2TxtCtrl.SetSelectedPage("hide");
            }
            else
            {
                // 检测过
                if (isPassded)
                {
                    UpdateTxtPassed(true, playAnim);
                }
                else
                {
                    if (mTemplate.feedBacks != null && mTemplate.feedBacks.Length != 0)
                    {
                        if (mTemplate.answer.lastfeedbackIndex >= 0 && mTemplate.answer.lastfeedbackIndex < mTemplate.feedBacks.Length)
                        {
                            UpdateTipContent(true, mTemplate.answer.lastfeedbackIndex);
                        }
                        else
                        {
                            UpdateTipContent(true, mTemplate.passConditionIndex);
                        }
                    }

                    UpdateTxtPassed(false, playAnim);
                }
            }
        }
        /// <summary>
        /// True while a speech check runs. AudioComponent.OnSubmitButtonClicked refuses to submit
        /// while it is set.
        /// </summary>
        public static bool inTxtTransfer = false;
        /// <summary>
        /// Checks a recording by speech-to-text and marks the answer passed or failed, updating
        /// tips, tip count and wrong-answer events. Empty input only tracks. A missing token or
        /// failed service may auto-advance. Otherwise the transcript is checked by a service using
        /// feedback categories when the template has them, or the older check when it has none.
        /// </summary>
        private async FSTask CheckTxtPassed(byte[] bt, bool playAnim = true, string format = "wav")
        {
            inTxtTransfer = true;
            if (bt == null || bt.Length == 0)
            {
                inTxtTransfer = false;
                TrackAudioQuestionAudioRecordFinishClick();
                return;
            }
            else
            {
                Facade.ShowHint("录制完成，正在识别，请稍后...");
            }

            // Without a token the check is abandoned: tips are hidden, the question may
            // auto-advance, and the finish is tracked before returning.
            var token = await WebAPI.Instance.GetAliAudio2TxtToken();
            if (string.IsNullOrEmpty(token))
            {
                Debug.LogErrorFormat("[46013] 获取阿里云语音转文字Token失败");
                CloseAudio2TxtTipView();
                mAudio2TxtCtrl.SetSelectedPage("hide");
                if (mTemplate.autoNext && playAnim)
                {
                    AutoNext();
                }
                inTxtTransfer = false;
                TrackAudioQuestionAudioRecordFinishClick();
                return;
            }

            // Null and empty results are handled differently. Null with autoNext and playAnim
            // advances. An empty result, or null without auto-advance, shows the speak-again hint
            // and counts a wrong answer.
            var result = await WebAPI.Instance.GetAliAudio2Txt(bt, token, format);
            if (string.IsNullOrEmpty(result))
            {
                inTxtTransfer = false;
                // 语音识别错误，超时，网络错误，不上传录音文件
                if (result == null && mTemplate.autoNext && playAnim)
                {
                    AutoNext();
                }
                else
                {
                    UpdateTipContent(false);
                    mTxtTipsContent.text = SpeakAgainHint;
                    showTipCount += 1;
                    mProxy.LearningProxy.TrackAudioQuestionTipShow(1);
                    UpdateTxtPassed(false, playAnim, isFirstUnPass);
                    mTemplate.WrongAnswer(EventBuilder.EventType.None);
                }
            }
            else if (result.Contains("*"))
            {
                inTxtTransfer = false;
                mTemplate.answer.txtContent = result;
                UpdateTipContent(false);
                mTxtTipsContent.text = SpeakHasDirtyWordsHint;
                showTipCount += 1;
                mProxy.LearningProxy.TrackAudioQuestionTipShow(2);
                UpdateTxtPassed(false, playAnim, isFirstUnPass);
                mTemplate.WrongAnswer(EventBuilder.EventType.None);
            }
            else
            {
                mTemplate.answer.txtContent = result;
                Debug.Log(string.Concat("[46013] 语音转文字结果：", result));
                var appProxy = VeryFacade.Instance.RetrieveProxy(nameof(AppProxy)) as AppProxy;
                if (mTemplate.feedBacks != null && mTemplate.feedBacks.Length != 0)
                {
                    int value = await WebAPI.Instance.GetAudioTxtPassedNew(mTemplate.commonConfig.questionId, appProxy.UserId.ToString(), result, mTemplate.passConditionIndex);
                    Debug.Log(string.Format("[46013] 语音转文字结果是否通过：{0}", value));
                    inTxtTransfer = false;
                    // The service code packs two digits: tens are an error type, units a feedback
                    // index. Example: 3 gives error 0 and feedback 3; 12 gives error 1. With C#
                    // truncation, -1 gives error 0 and feedback -1, which falls to the default-tip
                    // branch.
                    var errorType = value / 10;
                    var feedbackType = value % 10;
                    mTemplate.answer.IsPasssed = false;
                    if (errorType == 0)
                    {
                        mTemplate.answer.lastfeedbackIndex = feedbackType;
                        // Passing requires the returned feedback to equal passConditionIndex. Any
                        // other in-range index shows that feedback as the tip; an out-of-range
                        // index shows the pass-condition tip.
                        if ((feedbackType >= 0) && feedbackType == mTemplate.passConditionIndex) //反馈类型有效
                        {
                            //passd
                            mTemplate.answer.IsPasssed = true;
                            if (mTemplate.autoNext && playAnim)
                            {
                                AutoNext();
                            }
                            else
                            {
                                UpdateTipContent(true, feedbackType);
                                UpdateTxtPassed(true, playAnim);
                            }

                        }
                        else if (feedbackType >= 0 && feedbackType < mTemplate.feedBacks.Length)
                        {
                            UpdateTipContent(true, feedbackType);
                            showTipCount += 1;
                            mProxy.LearningProxy.TrackAudioQuestionTipShow(2);
                            UpdateTxtPassed(false, playAnim, isFirstUnPass);
                            mTemplate.WrongAnswer(EventBuilder.EventType.None);

                        }
                        else
                        {
                            UpdateTipContent(true, mTemplate.passConditionIndex);
                            showTipCount += 1;
                            mProxy.LearningProxy.TrackAudioQuestionTipShow(2);
                            UpdateTxtPassed(false, playAnim, isFirstUnPass);
                            mTemplate.WrongAnswer(EventBuilder.EventType.None);
                        }
                    }
                    else
                    {
                        UpdateTipContent(true, -1);
                        CloseAudio2TxtTipView();
                        mAudio2TxtCtrl.SetSelectedPage("hide");
                        if (mTemplate.autoNext && playAnim)
                        {
                            AutoNext();
                        }
                    }
                }
                else
                {
                    // Without feedback entries the older check is used: 0 passes, 1 fails with the
                    // default tip, and any other value hides tips and may auto-advance.
                    int value = await WebAPI.Instance.GetAudioTxtPassedOld(mTemplate.commonConfig.questionId, appProxy.UserId.ToString(), result);
                    inTxtTransfer = false;
                    mTemplate.answer.IsPasssed = value == 0; //语音检测结果
                    if (value == 0)
                    {
                        if (mTemplate.autoNext && playAnim)
                        {
                            AutoNext();
                        }
                        else
                        {
                            UpdateTipContent(true, -1);
                            UpdateTxtPassed(true, playAnim);
                        }
                    }
                    else if (value == 1)
                    {
                        UpdateTipContent(true, -1);
                        showTipCount += 1;
                        mProxy.LearningProxy.TrackAudioQuestionTipShow(2);
                        UpdateTxtPassed(false, playAnim, isFirstUnPass);
                        mTemplate.WrongAnswer(EventBuilder.EventType.None);
                    }
                    else
                    {
                        UpdateTipContent(true, -1);
                        CloseAudio2TxtTipView();
                        mAudio2TxtCtrl.SetSelectedPage("hide");
                        if (mTemplate.autoNext && playAnim)
                        {
                            AutoNext();
                        }
                    }
                }
            }
            // Reached by every path past the token and empty-input checks, so each completed check
            // is tracked exactly once here.
            TrackAudioQuestionAudioRecordFinishClick();
        }


        /// <summary>
        /// 视频电话动画时 自动下一题
        /// </summary>
        public void AutoNext()
        {
            if (mTemplate.videoFrameAllow)
            {
                if (mQuestionContent != null && mQuestionContent.VideoFrame != null)
                {
                    mQuestionContent.VideoFrame.OnSubmitButtonClicked();
                }
            }
            else
            {
                if (mAudioComponent != null)
                {
                    mAudioComponent.OnSubmitButtonClicked();
                }
            }
        }

        /// <summary>
        /// When the video popup closes on the current feedback's own video, the video-tip page is
        /// shown; other videos are ignored.
        /// </summary>
        public void HandlePopupVideoViewClosed(string videoUrl)
        {
            if (_currentFeedBack != null && !string.IsNullOrEmpty(_currentFeedBack.videoUrl) && _currentFeedBack.videoUrl == videoUrl)
            {
                mvideoTipCtrl.SetSelectedPage("true");
            }
        }

        /// <summary>
        /// Applies a check result to the UI. A pass closes the tips and, with playAnim, points the
        /// hand at submit. A failure opens the tips: the feedback video if there is one, otherwise
        /// the tip view with autoplay. The hand points at retry, and hideSubmit hides submit and
        /// clears isFirstUnPass.
        /// </summary>
        public void UpdateTxtPassed(bool passed, bool playAnim = true, bool hideSubmit = false)
        {
            mvideoTipCtrl.SetSelectedPage("false");
            if (passed)
            {
                CloseAudio2TxtTipView();
                mAudio2TxtCtrl.SetSelectedPage("hide");
                if (playAnim)
                {
                    if (mTemplate.videoFrameAllow)
                    {
                        mQuestionContent.VideoFrame.tipHandCtrl.SetSelectedPage("submit");
                        mQuestionContent.VideoFrame.submitHandAnim.Play(-1, 0);
                    }
                    else
                    {
                        mAudioComponent.tipHandCtrl.SetSelectedPage("submit");
                        mAudioComponent.submitHandAnim.Play(-1, 0);
                    }
                }
            }
            else
            {
                mAudio2TxtCtrl.SetSelectedPage("open");
                if (_currentFeedBack != null && !string.IsNullOrEmpty(_currentFeedBack.videoUrl))
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupVideo.Morton", new object[] { _currentFeedBack.videoUrl }, true);
                }
                else
                {
                    OpenAudio2TxtTipView();
                }
                if (mTemplate.videoFrameAllow)
                {
                    mQuestionContent.VideoFrame.tipHandCtrl.SetSelectedPage("retry");
                    if (hideSubmit)
                    {
                        mQuestionContent.VideoFrame.HideSubmitCtrl.SetSelectedPage("true");
                        isFirstUnPass = false;
                    }
                    mQuestionContent.VideoFrame.retryHandAnim.Play(-1, 0);
                }
                else
                {
                    mAudioComponent.tipHandCtrl.SetSelectedPage("retry");
                    if (hideSubmit)
                    {
                        mAudioComponent.HideSubmitCtrl.SetSelectedPage("true");
                        isFirstUnPass = false;
                    }
                    mAudioComponent.retryHandAnim.Play(-1, 0);
                }
            }
        }

        #endregion


        /// <summary>
        /// States of a record question as RecordQuestionContent numbers them: 0 recording (start),
        /// 1 answered; 2 is the replay state.
        /// </summary>
        private static class QuestionState
        {
            public const int Start = RecordQuestionContent.QuestionStateRecord;
            public const int Answered = RecordQuestionContent.QuestionStateComplete;
        }

        /// <summary>
        /// Widgets of the audio panel's record button plus a polling loop that fills the progress
        /// image and raises OverTimeAction when time runs out.
        /// </summary>
        private class RecordAudioButton
        {
            public readonly GButton btnCancel;
            public readonly GButton btnRecord;
            public readonly GComponent comEndRecord;
            public readonly Controller recordCtrl;
            public readonly Controller firstCtrl;
            public readonly GImage anim;
            public readonly Controller tipsCtrl;
            public readonly GTextField txtTips;
            private bool recording;
            private float curTime;
            public readonly Transition btnRecordAnim;
            public Action OverTimeAction;

            public RecordAudioButton(GComponent component)
            {
                btnCancel = component.GetChild("btnCancel").asButton;
                btnRecord = component.GetChild("btnRecord").asButton;
                comEndRecord = component.GetChild("comEndRecord").asCom;
                recordCtrl = component.GetController("state");
                firstCtrl = component.GetController("first");
                anim = component.GetChildByPath("comEndRecord.anim").asImage;
                tipsCtrl = component.GetController("tips");
                txtTips = component.GetChild("tips").asTextField;
                btnRecordAnim = component.GetTransition("t0");
            }

            /// <summary>
            /// Polls every 30 ms while recording, filling the image by elapsed over the trimmed
            /// limit. For limits over 60 s the last ten seconds show a countdown. Example: limit
            /// 90300 and elapsed 85000 leave 5300 ms, shown as 5 s.
            /// </summary>
            public async void PlayAnim(int _max)
            {
                recording = true;
                curTime = Time.realtimeSinceStartup;
                _max -= 200;
                tipsCtrl.selectedIndex = 0;
                while (recording)
                {
                    float time = (Time.realtimeSinceStartup - curTime) * 1000;
                    anim.fillAmount = time / _max;
                    if (time >= _max && OverTimeAction != null)
                    {
                        recording = false;
                        OverTimeAction();
                        break;
                    }

                    if (_max > 60000 && (_max - time < 10000)) /// 1分钟大于一分钟提示剩余时间
                    {
                        tipsCtrl.selectedIndex = 1;
                        txtTips.text = string.Format("还有{0}s结束录音", (int)(_max - time) / 1000);
                    }

                    await FSTask.Delay(30);
                }
            }

            /// <summary>
            /// Clearing the flag ends the loop on its next pass, up to 30 ms later.
            /// </summary>
            public void StopAnim()
            {
                recording = false;
                tipsCtrl.selectedIndex = 0;
            }
        }

        /// <summary>
        /// Audio-only answer panel. It drives the recorder for audio streams, loads the recorded
        /// clip for replay and reports record, question-state and action events through the three
        /// callbacks.
        /// </summary>
        private class AudioComponent
        {
            private GComponent root;
            private RecordAudioButton recordButton;
            private Transition showAnim;
            private Transition initAnim;
            public Transition retryHandAnim;
            public Transition submitHandAnim;
            public Controller HideSubmitCtrl;
            private Controller qstateCtrl;
            private Controller playStateCtrl;
            public Controller tipHandCtrl;

            private Controller submitingCtrl;
            private Transition summitingAnim;

            private AppProxy mAppProxy;

            private AudioClip mAudioClip;

            private LivePlayerAgoraRecord m_agora = null;
            private RecordQuestionTemplate m_template;

            public Action<int> OnRecordState;
            public Action<int> OnQuestionAction;
            public Action<int> OnQuestionState;

            public GComponent component
            {
                get { return root; }
            }

            /// <summary>
            /// Binds buttons by name, ties the record button's time-out to completion (2) and
            /// fetches AppProxy for the user id used in recording.
            /// </summary>
            public AudioComponent(GComponent root)
            {
                this.root = root;
                recordButton = new RecordAudioButton(root.GetChild("btnRecord").asCom);
                recordButton.OverTimeAction = _overTimeRecord;
                showAnim = root.GetTransition("show");
                showAnim.invalidateBatchingEveryFrame = true;
                initAnim = root.GetTransition("init");
                retryHandAnim = root.GetTransition("retryHandMove");
                submitHandAnim = root.GetTransition("submitHandMove");
                qstateCtrl = root.GetController("state");
                tipHandCtrl = component.GetController("tipHand");
                recordButton.btnRecord.onClick.Add(OnRecordButtonClicked);
                recordButton.btnCancel.onClick.Add(OnCancelRecordButtonClicked);
                recordButton.comEndRecord.onClick.Add(OnEndRecordButtonClicked);
                root.GetChild("btnRedo").onClick.Add(OnRedoButtonClicked);
                HideSubmitCtrl = root.GetController("hideSubmit");
                root.GetChild("btnSubmit").onClick.Add(OnSubmitButtonClicked);
                root.GetChild("btnNext").onClick.Add(OnNextButtonClicked);
                root.GetChild("btnPlay").onClick.Add(OnPlayButtonClicked);
                submitingCtrl = root.GetChild("btnSubmit").asCom.GetController("submit");
                summitingAnim = root.GetChild("btnSubmit").asCom.GetTransition("submitting");
                playStateCtrl = root.GetChild("btnPlay").asButton.GetController("state");
                mAppProxy = VeryFacade.Instance.RetrieveProxy(nameof(AppProxy)) as AppProxy;
            }

            /// <summary>
            /// Sets the button group's visibility to the argument, so the default false hides
            /// submit and redo.
            /// </summary>
            public void HideSumbitAndRedo(bool visible = false)
            {
                root.GetChild("btnGroups").asGroup.visible = visible;
            }

            public void SetSubmittingState(bool submitting)
            {
                if (submitting)
                {
                    submitingCtrl.SetSelectedIndex(1);
                    summitingAnim.Play(-1, 0);
                }
                else
                {
                    summitingAnim.Stop();
                    submitingCtrl.SetSelectedIndex(0);
                }
            }

            public void SetTemplate(RecordQuestionTemplate template)
            {
                m_template = template;
            }

            /// <summary>
            /// A no-op when already visible. First-time guidance comes from a PlayerPrefs flag that
            /// defaults to 1 and is set to 0 on the first record tap; while it is 1 the record
            /// button's hint animation loops.
            /// </summary>
            public void Show(bool anim)
            {
                if (root.visible)
                    return;

                root.visible = true;
                playStateCtrl.selectedIndex = 0;
                if (anim)
                {
                    showAnim.Play();
                }
                else
                {
                    initAnim.Play();
                }

                var firstCtrlIndex = PlayerPrefs.GetInt("first_enter_audio_speaking", 1);
                recordButton.firstCtrl.SetSelectedIndex(firstCtrlIndex);
                if (firstCtrlIndex == 1)
                {
                    recordButton.btnRecordAnim.Play(-1, 0);
                }
            }

            public void Hide()
            {
                root.visible = false;
            }

            public void SetAgora(LivePlayerAgoraRecord _agora)
            {
                m_agora = _agora;
            }

            public int GetQuestionState()
            {
                return qstateCtrl.selectedIndex;
            }

            /// <summary>
            /// Ignored for video templates. It reports the state to the mediator through
            /// OnQuestionState. Start drops the replay clip; 1 and 2 load the answer file, prefixed
            /// with the file protocol when it exists locally.
            /// </summary>
            public async void SetQuestionState(int state)
            {
                if (m_template.videoFrameAllow)
                    return;

                qstateCtrl.selectedIndex = state;
                playStateCtrl.selectedIndex = 0;
                OnQuestionState?.Invoke(state);
                switch (state)
                {
                    case QuestionState.Start:
                        {
                            DestroyAudioClip();
                        }
                        break;
                    case 1:
                    case 2:
                        {
                            string url = m_template.answer.audio.url;
                            if (File.Exists(url))
                            {
                                url = ResourceModule.FileProtocol + url;
                            }
                            mAudioClip = await WebRequestUtil.GetAudioClip(url, audioType: AudioType.WAV, streamAudio: false);
                            // The load is asynchronous. If the state went back to Start meanwhile,
                            // the freshly loaded clip is destroyed instead of kept.
                            if (qstateCtrl.selectedIndex == QuestionState.Start)
                            {
                                DestroyAudioClip();
                            }
                        }
                        break;
                }
            }

            public void Dispose()
            {
                DestroyAudioClip();
            }

            /// <summary>
            /// A non-zero result from the recorder shows the error code and reports a cancel (1) so
            /// the mediator clears its recording flag. On success the button switches to recording
            /// and its timer starts from MaxRecordTime.
            /// </summary>
            public void StartRecord()
            {
                var ret = m_agora.StartRecording(MediaRecorderStreamType.STREAM_TYPE_AUDIO, string.Format("{0}", mAppProxy.UserId));
                if (ret != 0)
                {
                    VeryFacade.Instance.ShowHint(string.Format("音频录制失败错误码{0}", ret));
                    OnRecordState?.Invoke(1);
                    return;
                }

                recordButton.recordCtrl.selectedIndex = 1;
                recordButton.PlayAnim(m_agora.MaxRecordTime);
            }

            /// <summary>
            /// Also used on completion: it stops the recorder and resets the button, while
            /// OnRecordStateComplete reads the file afterwards.
            /// </summary>
            public void CancelRecord()
            {
                m_agora.StopRecording();
                recordButton.recordCtrl.selectedIndex = 0;
                recordButton.StopAnim();
            }

            private void _overTimeRecord()
            {
                OnRecordState?.Invoke(2);
            }

            public void StopPlaying()
            {
                if (playStateCtrl.selectedIndex == 1)
                {
                    IMHelper.Instance?.OnlineClassInstance?.AudioPlayer.StopSound(RecordAudioName);
                    playStateCtrl.selectedIndex = 0;
                }
            }

            public void StopPlayAnim()
            {
                playStateCtrl.selectedIndex = 0;
            }

            /// <summary>
            /// Clears the first-time guidance permanently before asking the mediator to start.
            /// </summary>
            private void OnRecordButtonClicked()
            {
                recordButton.firstCtrl.SetSelectedIndex(0);
                recordButton.btnRecordAnim.Stop();
                PlayerPrefs.SetInt("first_enter_audio_speaking", 0);
                OnRecordState?.Invoke(0);
            }

            private void OnCancelRecordButtonClicked()
            {
                OnRecordState?.Invoke(1);
            }

            private void OnEndRecordButtonClicked()
            {
                OnRecordState?.Invoke(2);
            }

            /// <summary>
            /// Does nothing until a clip is loaded. Page 0 starts playback under RecordAudioName;
            /// any other page stops it.
            /// </summary>
            private void OnPlayButtonClicked()
            {
                if (null == mAudioClip)
                {
                    return;
                }
                else if (playStateCtrl.selectedIndex == 0)
                {
                    playStateCtrl.selectedIndex = 1;
                    IMHelper.Instance?.OnlineClassInstance?.AudioPlayer.Play(RecordAudioName, mAudioClip);
                    return;
                }

                IMHelper.Instance?.OnlineClassInstance?.AudioPlayer.StopSound(RecordAudioName);
                playStateCtrl.selectedIndex = 0;
            }

            /// <summary>
            /// Refused while a speech check is under way; otherwise it sends action 1, which the
            /// mediator treats as submit.
            /// </summary>
            public void OnSubmitButtonClicked()
            {
                if (inTxtTransfer)
                {
                    VeryFacade.Instance.ShowHint("正在识别文字，请稍后提交");
                    return;
                }
                else
                { 
                    OnQuestionAction?.Invoke(1);
                }
                
            }

            private void OnRedoButtonClicked()
            {
                OnQuestionAction?.Invoke(0);
            }

            private void OnNextButtonClicked()
            {
                OnQuestionAction?.Invoke(2);
            }

            private void DestroyAudioClip()
            {
                if (null != mAudioClip)
                {
                    UnityEngine.Object.Destroy(mAudioClip);
                    mAudioClip = null;
                }
            }
        }


        /// <summary>
        /// Device-check panel. It shows the camera preview through a VideoSurface, microphone
        /// volume bars and the selected device names, and offers a test sound. Its start button
        /// hides it and invokes OnStartAction. SetAgora must run before Show, because Hide clears
        /// the recorder reference.
        /// </summary>
        private class PrepareDevice
        {
            private GComponent root;
            private Controller stateCtrl;
            private RTTComponent rttComponent;
            private GLoader video;
            private VideoSurface m_mine_camera;
            private LivePlayerAgoraRecord m_agora;
            private Transition handGuideAnim;

            private GButton btnAudio;
            private Transition audioAnim;
            private Controller audioCtrl;
            private ISoundInstance audioInstance;

            public bool Visible
            {
                get { return root.visible; }
            }

            public Action OnStartAction;
            Controller showBigCtrl;
            GGraph btnOpen;
            /// <summary>
            /// Binds widgets, places an RTT component at the video loader's index in its parent and
            /// aligns it there. The device buttons open the device picker with kind 1 for camera
            /// and 2 for microphone, or show a hint when that device does not work.
            /// </summary>
            public PrepareDevice(GComponent root)
            {
                this.root = root;
                stateCtrl = root.GetController("state");
                video = root.GetChildByPath("camera.screen").asLoader;
                showBigCtrl = root.GetChild("camera").asCom.GetController("showBIgIcon");
                btnOpen = root.GetChild("camera").asCom.GetChild("imgOpen").asGraph;
                btnOpen.onClick.Add(() =>
                {
                    Debug.Log("PopupRecordMediator btnOpen Click");
                    _cameraJump();
                });

                handGuideAnim = root.GetChild("btnStart").asCom.GetTransition("guide");

                btnAudio = this.root.GetChild("btnAudio").asButton;
                btnAudio.onClick.Set(() =>
                {
                    if (audioInstance != null && audioInstance.IsPlaying)
                    {
                        StopAudio();
                    }
                    else
                    {
                        PlayAudio();
                    }
                });

                audioAnim = btnAudio.GetTransition("playing");
                audioCtrl = btnAudio.GetController("playing");

                root.GetChild("btnStart").onClick.Add(OnStartButtonClicked);

                rttComponent = new RTTComponent();
                rttComponent.AddAsChild(video.parent, video.parent.GetChildIndex(video));
                rttComponent.AlignWith(video);

                AudioModule.LoadSound(ReadyGoAudio);

                root.GetChildByPath("camera.cameraDevice.btnChangeDevice").onClick.Add(() =>
                {
                    if (!m_agora.SelfStudentData.VideoWork)
                    {
                        _cameraJump();
                        return;
                    }

                    VeryFacade.Instance.ShowWindowAsync(
                    "PopupRecordDevice.Morton", new object[] { 1, root.GetChildByPath("camera.cameraDevice").asCom, m_agora }, false);
                });

                root.GetChildByPath("micDevice.btnChangeDevice").onClick.Add(() =>
                {
                    if (!m_agora.SelfStudentData.AudioWork)
                    {
                        _micJump();
                        return;
                    }

                    VeryFacade.Instance.ShowWindowAsync(
                    "PopupRecordDevice.Morton", new object[] { 2, root.GetChild("micDevice").asCom, m_agora }, false);
                });
            }

            /// <summary>
            /// Lit and dim colours for the volume bars.
            /// </summary>
            UnityEngine.Color color1 = new UnityEngine.Color(1f, 0.3137255f, 0f);
            UnityEngine.Color color2 = new UnityEngine.Color(0.84705883f, 0.84705883f, 0.84705883f);

            /// <summary>
            /// Needs m_agora. It resets the panel, starts the guide animation, re-checks device
            /// work and selection, starts the microphone test if the microphone works and starts
            /// the camera preview. The test sound plays only when both devices work.
            /// </summary>
            public void Show(bool isStart = true)
            {
                root.visible = true;
                stateCtrl.SetSelectedPage(isStart ? "start" : "continue");
                showBigCtrl.selectedIndex = 0;

                OnVolume(0);

                root.GetChild("micDevice").asCom.GetController("mobile").selectedIndex = 0;
                root.GetChildByPath("camera.cameraDevice").asCom.GetController("mobile").selectedIndex = 0;

                rttComponent.SetVisible(true);

                handGuideAnim.Play(-1, 0);

                m_agora.CheckDeviceWork();
                CheckDevice();

                if (m_agora.SelfStudentData.AudioWork)
                    m_agora.StartRecordingDeviceTest();

                EnabledCamera(true);

                if (m_agora.SelfStudentData.AudioWork && m_agora.SelfStudentData.VideoWork)
                {
                    PlayAudio();
                    btnAudio.visible = true;
                }
                else
                {
                    btnAudio.visible = false;
                }
                Debug.Log("PopupRecordMediator PrepareDevice Show");
            }

            private void PlayAudio()
            {
                audioInstance = AudioModule.PlaySound(ReadyGoAudio);
                audioCtrl.selectedIndex = 1;
                audioAnim.Play(-1, 0);
            }

            private void StopAudio()
            {
                audioAnim.Stop();
                audioCtrl.selectedIndex = 0;
                audioInstance?.Stop();
            }

            /// <summary>
            /// Stops animations, the test sound and the microphone test, then drops the recorder
            /// reference and destroys the VideoSurface. A later Show therefore needs a fresh
            /// SetAgora.
            /// </summary>
            public void Hide()
            {
                root.visible = false;
                rttComponent.SetVisible(false);

                handGuideAnim?.Stop();

                StopAudio();
                showBigCtrl.selectedIndex = 0;

                if (m_agora != null)
                    m_agora.StopRecordingDeviceTest();

                m_agora = null;

                if (m_mine_camera != null)
                {
                    m_mine_camera.SetEnable(false);
                    UnityEngine.Object.Destroy(m_mine_camera);
                    m_mine_camera = null;
                }
            }

            /// <summary>
            /// Starts or stops the preview and broadcasts the local video state. In the prepare
            /// state HandleNotification routes that back to OnVideo.
            /// </summary>
            public void EnabledCamera(bool _enable)
            {
                if (!_enable)
                {
                    m_agora.StopPreview();
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", false);
                }
                else
                {
                    m_agora.StartPreview();
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", true);
                }
            }

            /// <summary>
            /// Finds or adds a VideoSurface on the loader's GameObject once. It is then enabled for
            /// uid 0, which Agora uses for the local user, or disabled.
            /// </summary>
            public void OnVideo(bool _visible)
            {
                if (m_mine_camera == null)
                {
                    m_mine_camera = video.displayObject.gameObject.GetComponent<VideoSurface>();
                    if (m_mine_camera == null)
                        m_mine_camera = video.displayObject.gameObject.AddComponent<VideoSurface>();

                    m_mine_camera.SetFGUILoader(video);
                }
                if (_visible)
                {
                    m_mine_camera.SetForUser(0);
                    m_mine_camera.SetEnable(true);
                }
                else
                {
                    m_mine_camera.SetEnable(false);
                }
            }

            /// <summary>
            /// Lights 16 bars in steps of 15, lighting bar i when i times 15 is below the volume.
            /// Example: volume 50 lights bars 0 to 3 (0, 15, 30, 45); volume 0 lights none.
            /// </summary>
            public void OnVolume(int _volume)
            {
                GComponent m_mine_volume_data = root.GetChild("micDevice").asCom;

                int _interval = 15;

                for (int i = 0; i < 16; ++i)
                {
                    GGraph _node = m_mine_volume_data.GetChild(string.Format("volume{0}", i)).asGraph;
                    if (i * _interval < _volume)
                        _node.color = color1; /// 赋值亮色
                    else
                        _node.color = color2; /// 赋值暗色
                }
            }

            public void AttachAvatar(RTTModel model)
            {
                rttComponent.BindRTTModel(model, true);
            }

            /// <summary>
            /// Resets the audio button when the test sound ends, updates the RTT view, and shows
            /// the audio button (playing the sound) once both devices work or hides it otherwise.
            /// </summary>
            public void Update()
            {
                if (audioInstance != null && audioCtrl.selectedIndex == 1 && !audioInstance.IsPlaying)
                {
                    StopAudio();
                }
                rttComponent.Update();

                if (!btnAudio.visible)
                {
                    if (m_agora != null && m_agora.SelfStudentData.AudioWork && m_agora.SelfStudentData.VideoWork)
                    {
                        btnAudio.visible = true;
                        PlayAudio();
                    }
                }
                else
                {
                    if (m_agora == null || !m_agora.SelfStudentData.AudioWork || !m_agora.SelfStudentData.VideoWork)
                    {
                        btnAudio.visible = false;
                    }
                }
            }

            /// <summary>
            /// Starting is refused during a microphone call. Otherwise the panel hides before the
            /// mediator continues.
            /// </summary>
            private void OnStartButtonClicked()
            {
                if (IDEProxy.IsConnectMicphone)
                {
                    VeryFacade.Instance.ShowHint("请先挂断通话再进行操作");
                    return;
                }

                Hide();
                OnStartAction?.Invoke();
            }

            public void SetAgora(LivePlayerAgoraRecord _agora)
            {
                m_agora = _agora;
            }

            /// <summary>
            /// Slot 1 of the selection arrays is the camera and slot 2 the microphone. An empty
            /// selection takes the first camera or the default microphone. An existing one
            /// refreshes its name from the current list. An empty device list leaves the selection
            /// untouched.
            /// </summary>
            public void CheckDevice()
            {
                if (m_agora == null)
                    return;
                Debug.Log("PrepareDevice CheckDevice");
                var _video_device_list = m_agora.GetVideoDevice();

                if (_video_device_list.Length == 0)
                {
                    /// 没有找到设备
                }
                else
                {
                    string _id = m_agora.CurSelectDevice[1];
                    if (string.IsNullOrEmpty(_id))
                    {
                        m_agora.CurSelectDevice[1] = _video_device_list[0].deviceId;
                        m_agora.CurSelectDeviceName[1] = _video_device_list[0].deviceName;
                    }
                    else
                    {
                        foreach (var item in _video_device_list)
                        {
                            if (_id == item.deviceId)
                            {
                                m_agora.CurSelectDeviceName[1] = item.deviceName;
                                break;
                            }
                        }
                        /// 有设备，验证存在
                    }
                }

                var _audio_device_list = m_agora.GetMicDevice();
                if (_audio_device_list.Length == 0)
                {
                    /// 没有找到设备
                }
                else
                {
                    if (string.IsNullOrEmpty(m_agora.CurSelectDevice[2]))
                    {
                        string id = string.Empty;
                        string name = string.Empty;
                        m_agora.GetDefaultMicDevice(ref id, ref name);
                        m_agora.CurSelectDevice[2] = id;
                        m_agora.CurSelectDeviceName[2] = name;
                    }
                    else
                    {
                        foreach (var item in _audio_device_list)
                        {
                            if (m_agora.CurSelectDevice[2] == item.deviceId)
                            {
                                m_agora.CurSelectDeviceName[2] = item.deviceName;
                                break;
                            }
                        }
                        /// 有设备，验证存在
                    }
                }

                UpdateDevice();
            }

            /// <summary>
            /// Shows the selected device names, or the no-device text and error state for any
            /// device whose work flag is false.
            /// </summary>
            public void UpdateDevice()
            {
                if (m_agora == null)
                    return;

                if (!m_agora.SelfStudentData.AudioWork)
                {
                    root.GetChild("micDevice").asCom.GetController("micState").selectedIndex = 1;
                    root.GetChildByPath("micDevice.deviceName").asTextField.text = "识别到没有麦克风";
                }
                else
                {
                    root.GetChild("micDevice").asCom.GetController("micState").selectedIndex = 0;
                    root.GetChildByPath("micDevice.deviceName").asTextField.text = m_agora.CurSelectDeviceName[2];
                }

                if (!m_agora.SelfStudentData.VideoWork)
                {
                    root.GetChildByPath("camera.cameraDevice").asCom.GetController("cameraState").selectedIndex = 1;
                    showBigCtrl.selectedIndex = 0;
                    root.GetChildByPath("camera.cameraDevice.deviceName").asTextField.text = "识别到没有摄像头";
                }
                else
                {
                    showBigCtrl.selectedIndex = 0;
                    root.GetChildByPath("camera.cameraDevice").asCom.GetController("cameraState").selectedIndex = 0;
                    root.GetChildByPath("camera.cameraDevice.deviceName").asTextField.text = m_agora.CurSelectDeviceName[1];
                }
            }

            /// <summary>
            /// Shows the no-camera hint; the microphone counterpart below does the same for the
            /// microphone.
            /// </summary>
            private async void _cameraJump()
            {
                VeryFacade.Instance.ShowHint("没有找到摄像头设备！");
            }

            private async void _micJump()
            {
                VeryFacade.Instance.ShowHint("没有找到麦克风设备！");
            }
        }

        /// <summary>
        /// Realtime seconds when OnRegister ran, used by HandleUpdate's skip rule.
        /// </summary>
        private float enterTime;
    }
}

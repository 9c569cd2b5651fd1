/*
 * Runs the small-class live replay screen. It wires the view's play button, progress slider, speed
 * list, camera control and IM entry to the replay manager, then keeps those controls in step
 * through the notifications it handles. OnCreate binds widgets once, and OnRegister loads the
 * class passed in args, starts the manager and subscribes the per-frame update. OnRemove reverses
 * that, saving progress before the manager is uninitialised. When playback completes or the user
 * presses back, a context is built from unit and progress requests and resolved into a decision:
 * show an end-panel state, show an exit dialog, or record a chapter to enter and leave through
 * _navigateBack. Leaving may first wait for the quiz controller to report an IDE save through
 * onIdeSaveResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using SensorsAnalytics;
using VeryFS.Framework.App;
using DeviceInfo = VeryFS.Framework.App.DeviceInfo;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.LiveCourseMorton;


using Agora.Rtc;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Mediator for the replay view; Facade, ViewComponent, the register/remove lifecycle and
    /// notification routing come from its base class.
    /// </summary>
    public class LiveReplaySmallClassMediator : VeryMediator
    {
        public override string MediatorName => "LiveReplaySmallClassMediator";

        private const string TAG = "[LiveReplay]";

        protected AppProxy m_proxy;

        protected LiveReplayManager m_replay_mgr;

        private LiveClassInfo m_live_info;

        private GButton m_btn_ctrl;
        private GSlider m_video_slider;
        private GButton m_btn_speed;
        private GList m_list_speed;
        private GComponent m_speed_panel;
        /// <summary>
        /// True while the slider is pressed or dragged. POS_CHANGE notifications are ignored while
        /// it is set, so playback updates do not pull the thumb away from the pointer before the
        /// seek on touch end.
        /// </summary>
        private bool m_is_draging = false;
        /// <summary>
        /// Exit mode read by _trackLeaveLog: 0 is reported as pop_exit and anything else as
        /// other_exit. It becomes 1 when playback completes and returns to 0 on restart from the
        /// end, on register and on room quit.
        /// </summary>
        private int m_quite_mode = 0;
        private GTextField m_txt_time;
        /// <summary>
        /// Speed labels, indexed the same way as the speed list items. The chosen label is parsed
        /// and multiplied by 100 before it reaches the replay manager, so "1.25" is sent as 125 and
        /// "0.75" as 75.
        /// </summary>
        private string[] m_speed_array = { "2.0", "1.5", "1.25", "1.0", "0.75" };
        /// <summary>
        /// Index into m_speed_array of the active speed; 3 selects "1.0", the value OnRegister
        /// resets to.
        /// </summary>
        private int m_cur_speed = 3;
        private List<GObject> m_show_inweb_ui = new List<GObject>();
        /// <summary>
        /// Marker components that _fillEventNode places on the slider. They are kept so they can be
        /// disposed before a refill and re-coloured by _updateEventNodeState as playback passes
        /// them.
        /// </summary>
        private List<GComponent> m_com_event_nodes = new List<GComponent>();

        private GImage m_mic_sound_teacher;

        /// <summary>
        /// VideoSurface on the student screen loader's game object. It is found or added on the
        /// first local-video notification and destroyed in OnRemove, so each registration builds it
        /// again.
        /// </summary>
        private VideoSurface m_mine_camera;
        private GComponent m_mine_video_ctrl;

        private float m_last_update_time = 0;

        /// <summary>
        /// Realtime of the last online-status request; _getOnlineStatus compares against it to send
        /// at most one request per six seconds.
        /// </summary>
        private float m_last_online_status_update_time = 0;

        /// <summary>
        /// Realtime at the end of OnRegister; _trackLeaveLog reports the whole seconds since then
        /// as the watch duration.
        /// </summary>
        private float startTime;

        private Controller m_ctrl_morton;

        private GObject m_loading;

        private LiveStudentData m_self_data;

        /// <summary>
        /// Set while leaving waits for the IDE to report a save. onBack refuses to start a new exit
        /// while it is true, and onIdeSaveResult clears it before quitting.
        /// </summary>
        private bool m_wait_ide_saving_result = false;

        private GiftItem m_GiftItem;

        private VotePanel m_VotePanel;

        #region 跳转

        /// <summary>
        /// Index 1 of "end" shows the end-of-replay panel and 0 hides it. The panel is hidden on
        /// register and on every resume, and shown by ShowReplayCompleteState.
        /// </summary>
        private Controller m_ctrl_end;
        /// <summary>
        /// Picks the end panel's layout, 0, 1 or 2, from the ReplayCompleteActionType chosen when
        /// playback completes.
        /// </summary>
        private Controller m_ctrl_end_state;
        /// <summary>
        /// Visibility follows onMortonStatusChange and the prepared-end notification; OnRemove
        /// forces it back to visible.
        /// </summary>
        private GGroup learningGroup;

        /// <summary>
        /// Facts gathered by BuildReplayExitContextAsync when the user presses back;
        /// ResolveReplayExitDecision maps them to a dialog type.
        /// </summary>
        private struct ReplayExitContext
        {
            public bool isRegularClassLive;
            public bool hasGoLearn;
            public bool needCheckReplayFinished;
            public bool replayFinished;
            /// <summary>
            /// Next incomplete chapter of the unit, or null; HandleReplayExitResult enters it when
            /// the dialog returns 2.
            /// </summary>
            public MortonUnitChapter jumpChapter;
            public bool needJump2NextChapter;
        }

        /// <summary>
        /// Exit dialog variants. Style8 entries use PopStyle8Async, Style9 entries use
        /// PopStyle9Async with different prompts, and Style10 uses PopMsgBox10Async, whose result
        /// is remapped.
        /// </summary>
        private enum ReplayExitDialogType
        {
            Style8Exit,
            Style8Unfinished,
            Style9OnlyAI,
            Style9LiveAndAI,
            Style10
        }

        private struct ReplayExitDecision
        {
            public ReplayExitDialogType dialogType;
            /// <summary>
            /// Defaults to None, the first member, so a decision that never sets it sends no show
            /// event.
            /// </summary>
            public TrackEventShowElementStatus trackShow;
        }

        /// <summary>
        /// What to do once playback completes. KeepEndState does nothing, AutoNavigate enters an AI
        /// chapter at once, and ShowState0/1/2 open the end panel with that end_state index.
        /// </summary>
        private enum ReplayCompleteActionType
        {
            KeepEndState,
            AutoNavigate,
            ShowState0,
            ShowState1,
            ShowState2
        }

        /// <summary>
        /// Facts gathered by BuildReplayCompleteContextAsync when playback completes. It is stored
        /// in _completeContext so the end panel's go-learn and keep-learn buttons can read
        /// goLearnTargetChapter later.
        /// </summary>
        private struct ReplayCompleteContext
        {
            /// <summary>
            /// True when there is nothing to offer after the replay; the decision then keeps the
            /// end state untouched.
            /// </summary>
            public bool shouldStop;
            public bool isRegularClassLive;
            public bool hasGoLearn;
            public bool needCheckReplayFinished;
            public bool replayFinished;
            /// <summary>
            /// First chapter after the live chapter that the progress request reports as
            /// incomplete, or null.
            /// </summary>
            public MortonUnitChapter nextIncompleteChapter;
            /// <summary>
            /// Set only when nextIncompleteChapter is a LEARNING_LINK chapter; otherwise null.
            /// </summary>
            public MortonUnitChapter autoEnterAIChapter;
            /// <summary>
            /// Chapter the end panel's learn buttons jump to. It starts as the plain next chapter
            /// and is replaced by nextIncompleteChapter whenever that is not null.
            /// </summary>
            public MortonUnitChapter goLearnTargetChapter;
            /// <summary>
            /// True only when ResolveAutoEnterAIChapter accepted a LEARNING_LINK chapter, which
            /// makes the completion decision navigate on its own.
            /// </summary>
            public bool needAutoEnterAIChapter => autoEnterAIChapter != null;
        }

        private struct ReplayCompleteDecision
        {
            public ReplayCompleteActionType actionType;
            public TrackEventShowElementStatus trackShow;
        }

        #endregion

        private FSTimer delayCheckTimer;

        /// <summary>
        /// Quiz controller for interactive segments. It shares this view and is called in every
        /// lifecycle step after this mediator's own work, and HandleNotification forwards
        /// notifications to it after the switch.
        /// </summary>
        private ReplayLiveCourseMortonQuizController mortonController;

        //--------------------

        /// <summary>
        /// 重放模式不需要检查ide保存情况， 为了兼容 Controller 接口 才需要提供这个回调
        /// </summary>
        private bool waitIDESaveRestult() => this.m_wait_ide_saving_result;

        /// <summary>
        /// Binds widgets and handlers once for the mediator's life. Data that depends on the class
        /// being replayed is filled later in OnRegister.
        /// </summary>
        public override void OnCreate()
        {
            // The controller is built first and handed callbacks into this mediator: it can read
            // the IDE-wait flag, report morton status changes and IDE save results, and trigger
            // onBack.
            mortonController = new ReplayLiveCourseMortonQuizController(ViewComponent,
                                                                        this,
                                                                        waitIDESaveRestult,
                                                                        onMortonStatusChange,
                                                                        onIdeSaveResult,
                                                                        onBack);

            mortonController?.OnCreate();

            m_proxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            m_replay_mgr = LiveReplayManager.Instance;

            // Shared singleton data for the local student; the camera button toggles its
            // VideoMute, and the audio and video state methods read it.
            m_self_data = LivePlayerManager.Instance.SelfStudentData;

            GLoader bgLoader = this.ViewComponent.GetChild("bgLoader").asLoader;
            // Low-memory devices load the smaller background texture variant.
            if (DeviceInfo.LowMemoryDevice)
                bgLoader.url = "texture/background/12_low.png";
            else
                bgLoader.url = "texture/background/12.png";

            // Asks LessonProxy to check the next chapter, records the current course as the one to
            // keep learning from, then leaves through _navigateBack, which may still refuse or
            // wait for an IDE save.
            this.ViewComponent.GetChild("btnGotoLearn").asButton.onClick.Add(()=>
            {
                LessonProxy m_lesson_proxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                m_lesson_proxy.CheckNextChapterWhenLiveUnitFinish();
                m_lesson_proxy.model.keepLearnAILiveInfo = m_live_info?.courseInfo;
                _navigateBack();
            });

            try
            {
                this.ViewComponent.GetChild("btnGotoLearn").visible = false;
                this.ViewComponent.GetChild("leave").visible = false;

                this.ViewComponent.GetChild("leave1").visible = false;
                this.ViewComponent.GetChild("gototips").visible = false;
            }
            catch (Exception)
            {
                Debug.LogError($"[46013] 隐藏UI时发生错误，需要去掉这段代码");
            }

            m_ctrl_end = this.ViewComponent.GetController("end");
            m_ctrl_end_state = this.ViewComponent.GetController("end_state");

            this.ViewComponent.GetChild("btnBack").asButton.onClick.Add(onBack);
            m_btn_ctrl = this.ViewComponent.GetChild("btnPlay").asButton;
            // The button is a toggle: selected means the user wants playback. Its selected state
            // is also driven by the pause, complete and app-pause notifications.
            m_btn_ctrl.onClick.Add(() =>
            {
                if (m_btn_ctrl.selected)
                {
                    m_replay_mgr.Play();
                    // A value equal to max means the completion handler parked the thumb at the
                    // end. It then seeks back to 0, resets the exit mode to the pop state, and
                    // restores slider touch, which completion disabled.
                    if (m_video_slider.value == m_video_slider.max)
                    {
                        m_quite_mode = 0;
                        m_replay_mgr.Seek(0);

                        m_video_slider.touchable = true;
                        m_video_slider.GetChild("p").visible = true;
                    }
                }
                else
                {
                    m_replay_mgr.Pause();
                }
            });
            m_video_slider = this.ViewComponent.GetChild("slider").asSlider;
            // Maps the press point to a slider value without seeking. With width 800 and a local x
            // of 200 the rate is 0.25, so the value becomes a quarter of max; x outside the bar is
            // clamped to 0..1.
            m_video_slider.onTouchBegin.Set((context) =>
            {
                m_is_draging = true;
                var evt = context.inputEvent;
                var pt = m_video_slider.GlobalToLocal(new Vector2(evt.x, evt.y));
                var width = m_video_slider.width;
                var rate = Mathf.Clamp01((float)(pt.x / width));
                m_video_slider.value = rate * m_video_slider.max;
                // Capturing the touch keeps the move and end events reaching the slider even when
                // the pointer leaves it.
                context.CaptureTouch();
            });
            // During an interactive morton segment, dragging is cancelled so position
            // notifications resume and no seek happens on release.
            m_video_slider.onTouchMove.Set((context) =>
            {
                if (mortonController.isInMortonCourseStatus)
                {
                    m_is_draging = false;
                    return;
                }
                m_is_draging = true;
                var evt = context.inputEvent;
                var pt = m_video_slider.GlobalToLocal(new Vector2(evt.x, evt.y));
                var width = m_video_slider.width;
                var rate = Mathf.Clamp01((float)(pt.x / width));
                m_video_slider.value = rate * m_video_slider.max;

                {
                    // Slider values are milliseconds. For 125000 the text shows 125000/1000/60 = 2
                    // and 125000/1000%60 = 5, giving "02:05" before the slash and the total after
                    // it.
                    var cur_time = (long)m_video_slider.value;
                    var all_time = (long)m_video_slider.max;
                    m_txt_time.text = $"{cur_time / 1000 / 60:D2}:{cur_time / 1000 % 60:D2}/{all_time / 1000 / 60:D2}:{all_time / 1000 % 60:D2}";
                }
            });

            // Seeking happens only here, once per release, to the value set by the press and drag
            // handlers. The drag flag is cleared first so position notifications take over again.
            m_video_slider.onTouchEnd.Set((context) =>
            {
                m_is_draging = false;
                if (mortonController.isInMortonCourseStatus) return;
                m_replay_mgr.Seek((long)m_video_slider.value);
                _trackClickLog("bar_click");
            });

            { // 倍速
                // The click handler uses m_speed_panel and m_list_speed, which are assigned just
                // below; that works because the handler only runs on a later click.
                m_btn_speed = this.ViewComponent.GetChild("btnSpeed").asButton;
                m_btn_speed.onClick.Add(() =>
                {
                    // Toggles the panel. Refreshing the virtual list on open re-renders items so
                    // the selection mark matches m_cur_speed.
                    m_speed_panel.visible = !m_speed_panel.visible;
                    if (m_speed_panel.visible)
                        m_list_speed.RefreshVirtualList();

                });
                m_speed_panel = this.ViewComponent.GetChild("speedList").asCom;
                m_list_speed = m_speed_panel.GetChild("list").asList;
                // Virtual mode creates only the visible items and recycles them, rendering each
                // through _renderListItem.
                m_list_speed.SetVirtual();
                m_list_speed.itemRenderer = _renderListItem;
            }

            m_loading = this.ViewComponent.GetChild("loading");

            m_txt_time = this.ViewComponent.GetChild("labTime").asTextField;


            m_mic_sound_teacher = this.ViewComponent.GetChildByPath("teacher.sound").asImage;
            var image1 = this.ViewComponent.GetChildByPath("student.sound").asImage;
            image1.fillAmount = 0;

            m_ctrl_morton = this.ViewComponent.GetController("in_morton");

            { // 控制
                m_mine_video_ctrl = this.ViewComponent.GetChildByPath("student.video_ctrl").asCom;
                // The camera button has three outcomes. Big-class small-group lives forbid turning
                // the camera off, a non-working camera shows a no-camera hint, and otherwise the
                // mute flag flips and _updateVideoState starts or stops the preview.
                m_mine_video_ctrl.GetChild("btn").asGraph.onClick.Add(() =>
                {
                    if (m_live_info.isBigClassSmallGroup)
                    {
                        Facade.ShowHint("当前直播不能关闭摄像头", true);
                    }
                    else if (!m_self_data.VideoWork)
                    {
                        _cameraJump();
                    }
                    else
                    {
                        m_self_data.VideoMute = !m_self_data.VideoMute;
                        _updateVideoState();
                    }
                });
                var student = this.ViewComponent.GetChild("student").asCom;
                // The camera control is shown only while the pointer is over the student tile;
                // OnRegister and REINIT hide it again.
                student.onRollOver.Add(() =>
                {
                    m_mine_video_ctrl.visible = true;
                });
                student.onRollOut.Add(() =>
                {
                    m_mine_video_ctrl.visible = false;
                });
            }

            m_proxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            // The gift and vote widgets are built once here and entered and exited with each
            // register and remove.
            m_GiftItem = new GiftItem();
            m_GiftItem.OnCreate(this.ViewComponent.GetChild("btnGift").asCom);

            m_VotePanel = new VotePanel();
            m_VotePanel.OnCreate(this.ViewComponent.GetChild("votePanel").asCom);

            // Wires the end-of-replay panel's four buttons; they read _completeContext, which is
            // filled when playback completes.
            OnCreate_EndReplay();
            // The IM button is moved between this view and the quiz popup; OnRemove and the quiz
            // toggle put it back.
            _btnIm = this.ViewComponent.GetChild("imEntry").asButton;
            learningGroup = this.ViewComponent.GetChild("learning").asGroup;
        }

        /// <summary>
        /// Prepares the view for the class passed as args[0]: it fills names, starts the replay
        /// manager and binds its players to the loaders, resets the playback controls, then starts
        /// tracking, the per-frame update and the IM entry.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);

            // Saved so OnRemove and the quiz-toggle hide branch can return the IM button to this
            // starting place.
            _imEntryOriginalPos = _btnIm.position;

            // Hides the end panel in case it was left open by a previous registration.
            m_ctrl_end.selectedIndex = 0;
            m_ctrl_end_state.selectedIndex = 0;

            // The inline note gives the two meanings: 0 is the dialog exit and 1 is leaving.
            m_quite_mode = 0;//0弹框  1离开

            m_GiftItem.OnEnter();
            m_VotePanel.OnEnter();
            m_VotePanel.SetVisible(false, false);

            // Runs before args are read. It uses m_proxy.CurLiveClassInfo rather than m_live_info,
            // and it clears the cached unit detail so the new class refetches it.
            OnRegister_EndReplay();

            // args[0] is taken as the LiveClassInfo; the code below reads m_live_info without a
            // null check.
            if (args != null && args.Length > 0)
            {
                m_live_info = args[0] as LiveClassInfo;

                LivePlayerManager.Instance.CurLiveClassInfo = m_live_info;

                LivePlayerManager.Instance.SelfStudentData.UserId = $"{m_proxy.UserId}";
                // Empty nicknames fall back to a default display name and empty avatars to the
                // proxy's default head icon; the student tile below uses the same fallbacks.
                LivePlayerManager.Instance.SelfStudentData.Name = !string.IsNullOrEmpty(m_proxy.UserInfo.nickname) ? m_proxy.UserInfo.nickname : "小创客";
                LivePlayerManager.Instance.SelfStudentData.Avatar = !string.IsNullOrEmpty(m_proxy.UserInfo.childAvatar) ? m_proxy.UserInfo.childAvatar : m_proxy.DefaultHeadIcon;
            }
            m_wait_ide_saving_result = false;

            { // self info 
                this.ViewComponent.GetChildByPath("teacher.name").asTextField.text = m_live_info.nickName;
                this.ViewComponent.GetChildByPath("student.name").asTextField.text = !string.IsNullOrEmpty(m_proxy.UserInfo.nickname) ? m_proxy.UserInfo.nickname : "小创客";
                this.ViewComponent.GetChildByPath("student.icon").asLoader.url = !string.IsNullOrEmpty(m_proxy.UserInfo.childAvatar) ? m_proxy.UserInfo.childAvatar : m_proxy.DefaultHeadIcon;

                this.ViewComponent.GetChild("title").asTextField.text = m_live_info.liveName;
            }

            m_mic_sound_teacher.fillAmount = 0;
            // The manager is initialised before its MainPlayer and CameraPlayer are bound to
            // loaders and before _updateVideoState touches ReplayPlayer.
            m_replay_mgr.Init();

            // Besides setting the camera control's state, this starts or stops the local preview
            // according to the mute flag.
            _updateVideoState();
            _updateAudioState();

            {
                var video_loader = this.ViewComponent.GetChild("videoLoader").asLoader;
                m_replay_mgr.MainPlayer.SetLoader(video_loader);

                // The same main video loader is also handed to the multi-window helper with the
                // class info.
                MortonMultiWindowUtils.SetSubwindowTeacherLiveScreen(m_proxy.CurLiveClassInfo, video_loader);
            }
            {
                var video_loader = this.ViewComponent.GetChildByPath("teacher.screen2.screen2").asLoader;
                m_replay_mgr.CameraPlayer.SetLoader(video_loader);
            }

            m_mine_video_ctrl.visible = false;

            // Playback controls stay hidden until LOAD_COMPLETE reports the total length and shows
            // them.
            m_btn_ctrl.visible = false;
            m_video_slider.visible = false;
            m_txt_time.visible = false;
            // Speed goes back to 1.0x. The button label uses the array entry, and numItems makes
            // the virtual list render one item per entry, five in total.
            m_cur_speed = 3;
            ((m_btn_speed.GetChild("title")).asTextField).text = $"{m_speed_array[m_cur_speed]}x";
            m_list_speed.numItems = m_speed_array.Length;

            mortonController?.OnRegister(args);

            m_proxy.RequestGotGiftInfo();

            _trackEnterLog();

            startTime = Time.realtimeSinceStartup;

            // Per-frame callback, removed in OnRemove; it throttles online-status requests and
            // updates the IM widget.
            AppModule.onUpdate += _onUpdate;

            // Marks the app as being in replay until OnRemove clears the flag.
            m_proxy.IsInLiveReplay = true;

            // InitIMEntry is async and not awaited, so the lines below run while it waits for
            // class info and IM requests.
            InitIMEntry();

            // The teacher camera loader keeps scale 1 when the class's videoCloud string contains
            // the given provider marker; otherwise scaleX -1 mirrors it horizontally.
            if (m_live_info.videoCloud.Contains("Tencent"))
            {
                this.ViewComponent.GetChildByPath("teacher.screen2.screen2").asLoader.scaleX = 1;
            }
            else
            {
                this.ViewComponent.GetChildByPath("teacher.screen2.screen2").asLoader.scaleX = -1;
            }
        }

        /// <summary>
        /// Tears down what OnRegister set up. It unsubscribes the update first, then returns shared
        /// UI to its default state, stops the camera and replay manager, sends the leave tracking
        /// and exits the IM class.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            
            m_proxy.IsInLiveReplay = false;
            AppModule.onUpdate -= _onUpdate;
            // The IM button may still sit in the quiz popup, so it is re-parented here, placed
            // just below speedList and moved back to its original position.
            ViewComponent.AddChild(_btnIm);
            ViewComponent.SetChildIndexForce(_btnIm, ViewComponent.GetChildIndex(ViewComponent.GetChild("speedList")) - 1);
            SetIMBtnPosition(_imEntryOriginalPos);
            
            // Cleared so a pending resume from IM audio cannot carry into the next registration.
            m_pause_by_audio = false;

            mortonController?.OnRemove();

            base.OnRemove();

            m_proxy.LiveRoomId = null;
            m_proxy.LiveGroupId = null;

            m_loading.visible = false;
            m_show_inweb_ui.Clear();

            // Resets morton-related UI in case the view is removed mid-segment: the morton
            // controller, learning group and slider touch all go back to defaults.
            m_ctrl_morton.selectedIndex = 0;
            learningGroup.visible = true;
            m_video_slider.touchable = true;
            m_video_slider.GetChild("p").visible = true;

            // The VideoSurface component is disabled and destroyed so the next local-video
            // notification creates a fresh one.
            if (m_mine_camera != null)
            {
                m_mine_camera.SetEnable(false);
                UnityEngine.Object.Destroy(m_mine_camera);
                m_mine_camera = null;
            }
            
            // Tells the IM service this replay session has stopped, mirroring the "start" call in
            // InitIMEntry.
            m_proxy.RefreshIMIdentity(m_proxy.UserId, m_proxy._classInfo.teacherId, m_proxy.CourseData.LearningSubjectId, "stop");
            // Progress is saved while the manager is still initialised, before UnInit.
            m_replay_mgr.SaveProgress();
            m_replay_mgr.UnInit();

            ViewComponent.GetChildByPath("student.screen").asLoader.texture = null;
            // Eye protection is initialised again only when it reports no status.
            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.None)
            {
                EyeProtection.Instance.Init();
            }

            // Must run before CurLiveClassInfo is cleared below, because it reads liveId from it;
            // the exit mode decides its close method.
            _trackLeaveLog();

            m_proxy.CurLiveClassInfo = null;
            
            m_GiftItem.OnExit();
            m_VotePanel.OnExit();
            // Leaves the IM class and IDE session and destroys the IM helper, which InitIMEntry
            // rebuilds on the next registration.
            IMHelper.Instance.OnlineClassInstance.ExitClass();
            IMHelper.Instance.OnlineClassInstance.ExitIDE();
            IMHelper.Instance.Destroy();
            _imEntryWidget?.Dispose();
        }

        /// <summary>
        /// Called every frame while registered.
        /// </summary>
        private void _onUpdate()
        {
            _getOnlineStatus();
            
            _imEntryWidget?.OnUpdate();
        }

        /// <summary>
        /// Builds the notification names once into a static cache shared by all instances. The
        /// first call unions the static list with the quiz controller's names. Every call then
        /// appends IM widget names that are not already present, so repeated calls do not grow the
        /// list.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            if (notificationInterestsMerged == null)
            {
                notificationInterestsMerged = notificationInterests.Union(mortonController?.ListNotificationInterests() ?? new string[] { }).ToArray();
            }
            var ret = new List<string>();
            ret.AddRange(notificationInterestsMerged);
            foreach (var item in IMEntryWidget.notificationInterests)
            {
                if (ret.Contains(item))
                {
                    continue;
                }
                ret.Add(item);
            }
            notificationInterestsMerged = ret.ToArray();
            return notificationInterestsMerged;
        }

        /// <summary>
        /// Notifications this mediator handles itself; several cases in HandleNotification only
        /// exist so these are received and forwarded.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]{
                                                                            "EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE",

                                                                            "EVENT_LIVE_REPLAY_VIDEO_LOAD_COMPLETE",
                                                                            "EVENT_LIVE_REPLAY_VIDEO_STOP",
                                                                            "EVENT_LIVE_REPLAY_VIDEO_PAUSE",
                                                                            "EVENT_LIVE_REPLAY_VIDEO_POS_CHANGE",
                                                                            "EVENT_LIVE_REPLAY_VIDEO_PLAY_COMPLETE",


                                                                            "EVENT_LIVE_ROOM_QUIT",
                                                                            "EVENT_LIVE_REPLAY_REINIT",
                                                                            "APP_STATE_PAUSE",

                                                                            "EVENT_LIVE_ROOM_TOGGLE_WINDOW",

                                                                            "EVT_PYTHON_SOFT_IDE_WEB_LOADED",

                                                                            "EVENT_LIVE_REPLAY_LOADING",
                                                                            "BEGIN_LOAD_FILE_FROM_DISK",


                                                                            "EVT_RECEIVE_GIFT",
                                                                            "EVT_REFRESH_GIFT",
                                                                            "EVT_GIFT_PLAY_SHAKE_ANIM",

                                                                            "EVT_VOTE_START",
                                                                            "EVT_VOTE_STOP",
                                                                            "EVT_VOTE_COMMIT_ANSWER",
                                                                            "EVT_VOTE_UPDATE_ANSWER_INFO",

                                                                            "EVENT_LIVE_ROOM_LEAVE",

                                                                            "EVT_LIVE_COURSE_QUIZ_TOGGLE",

                                                                            "EVT_ON_IM_AUDIO_PLAY",
                                                                            "EVT_ON_IM_AUDIO_PLAY_END",

                                                                            "EVT_IM_POPUPVIEW_CLOSED",
                                                                            "EVT_IM_POPUPVIEW_OPEN",
            
                                                                            "EVT_IM_RECORD_BEGIN",
                                                                            "EVT_IM_RECORD_END",

                                                                            "switch_teacher",
                                                                            "EVT_LIVE_COURSE_PREPARED_END",

                                                                            "EVT_IM_NATIVE_VIEW_MESSAGE_ARRIVED"
                                                                        };

        /// <summary>
        /// Static, so the first instance's quiz-controller interests are reused by every later
        /// instance.
        /// </summary>
        private static string[] notificationInterestsMerged;

        /// <summary>
        /// Dispatches by name. Vote panel handling runs before the switch, and quiz-controller and
        /// IM-widget handling run after it, unless a case returns early.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            // Runs before the switch, so the vote panel sees every notification, including ones
            // that return early below.
            m_VotePanel.HandleNotification(notification);

            switch (notification.Name)
            {
                case "EVENT_LIVE_ROOM_TOGGLE_WINDOW":
                    {
                        break;
                    }
                case "EVT_PYTHON_SOFT_IDE_WEB_LOADED":
                    {
                        break;
                    }
                case "EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE":
                    {
                        // Body is a bool: true enables the local camera surface and false disables
                        // it.
                        var state = (bool)notification.Body;
                        // The surface is reused if the loader's game object already has one;
                        // otherwise it is added and tied to the FairyGUI loader.
                        if (m_mine_camera == null)
                        {
                            var view = this.ViewComponent.GetChildByPath("student.screen").asLoader;
                            m_mine_camera = view.displayObject.gameObject.GetComponent<VideoSurface>();
                            if (m_mine_camera == null)
                                m_mine_camera = view.displayObject.gameObject.AddComponent<VideoSurface>();
                            m_mine_camera.SetFGUILoader(view);
                        }
                        if (state)
                        {
                            // Binds the surface to user 0 with an empty channel before enabling
                            // it.
                            m_mine_camera.SetForUser(0, "");
                            m_mine_camera.SetEnable(true);
                        }
                        else
                        {
                            m_mine_camera.SetEnable(false);
                        }
                        break;
                    }
                case "EVENT_LIVE_REPLAY_VIDEO_LOAD_COMPLETE":
                    {
                        // Body is the total length in milliseconds; it becomes the slider max.
                        var total = (long)notification.Body;

                        m_btn_ctrl.visible = true;
                        // Selected marks the button as playing, matching a replay that starts as
                        // soon as it is loaded.
                        m_btn_ctrl.selected = true;
                        m_video_slider.visible = true;
                        m_txt_time.visible = true;

                        m_video_slider.max = total;
                        m_video_slider.value = 0;
                        m_txt_time.text = $"{0:D2}:{0:D2}/{total / 1000 / 60:D2}:{total / 1000 % 60:D2}";

                        // Runs after max is set, because marker x positions divide each event
                        // offset by m_video_slider.max.
                        _fillEventNode();
                    }
                    break;
                case "EVENT_LIVE_REPLAY_VIDEO_STOP":
                    break;
                case "EVENT_LIVE_REPLAY_VIDEO_PAUSE":
                    {
                        // Body is true when paused. Any resume also hides the end panel, so
                        // restarting from a completed state clears it.
                        var isPause = (bool)notification.Body;
                        m_btn_ctrl.selected = !isPause;
                        if (!isPause)
                        {
                            m_ctrl_end.selectedIndex = 0;
                            m_ctrl_end_state.selectedIndex = 0;
                        }
                    }
                    break;
                case "EVENT_LIVE_REPLAY_VIDEO_PLAY_COMPLETE":
                    {
                        // Parks the thumb at max. The play and replay buttons test for this value
                        // to restart from 0.
                        m_btn_ctrl.selected = false;
                        m_video_slider.value = m_video_slider.max;

                        // Switches the exit mode to 1 (other_exit) and pauses, then starts the
                        // completion check without awaiting it.
                        m_quite_mode = 1;
                        m_replay_mgr.Pause();

                        HandleReplayVideoPlayCompleteCheckAsync();
                    }
                    break;
                case "EVENT_LIVE_REPLAY_LOADING":
                    {
                        var state = (bool)notification.Body;
                        // Body is a bool that shows or hides the loading indicator.
                        m_loading.visible = state;
                    }
                    break;
                case "APP_STATE_PAUSE":
                    {
                        // Pauses when the app is paused but never resumes on return; the user
                        // restarts playback with the play button.
                        var isPause = (bool)notification.Body;
                        Debug.LogFormat("livereplay APP_STATE_PAUSE {0}", isPause);
                        if (isPause)
                        {
                            LiveReplayManager.Instance.Pause();
                            m_btn_ctrl.selected = false;
                        }
                    }
                    break;
                case "BEGIN_LOAD_FILE_FROM_DISK":
                    {
                        LiveReplayManager.Instance.Pause();
                        m_btn_ctrl.selected = false;
                    }
                    break;
                case "EVENT_LIVE_ROOM_QUIT":
                    {
                        // Room quit counts as a dialog-style exit for tracking and leaves through
                        // the normal navigate-back checks.
                        m_quite_mode = 0;
                        _navigateBack();
                    }
                    break;
                case "EVENT_LIVE_REPLAY_REINIT":
                    {
                        // Rebinds both players to their loaders and hides the controls until the
                        // next LOAD_COMPLETE. It also clears morton state and re-enables the
                        // slider.
                        var video_loader = this.ViewComponent.GetChild("videoLoader").asLoader;
                        m_replay_mgr.MainPlayer.SetLoader(video_loader);

                        video_loader = this.ViewComponent.GetChildByPath("teacher.screen2.screen2").asLoader;
                        m_replay_mgr.CameraPlayer.SetLoader(video_loader);

                        m_mine_video_ctrl.visible = false;

                        m_btn_ctrl.visible = false;
                        m_video_slider.visible = false;
                        m_txt_time.visible = false;
                        mortonController.isInMortonCourseStatus = false;
                        m_ctrl_morton.selectedIndex = 0;

                        m_video_slider.touchable = true;
                        m_video_slider.GetChild("p").visible = true;
                    }
                    break;
                case "EVENT_LIVE_REPLAY_VIDEO_POS_CHANGE":
                    {
                        // Returning here, rather than breaking, also skips forwarding this
                        // notification to the quiz controller and IM widget.
                        if (m_is_draging)
                            return;
                        var pos = (long)notification.Body;
                        m_video_slider.value = pos;
                        // Body is the position in milliseconds, formatted as in the drag handler,
                        // for example 65000 as "01:05". The markers are then re-coloured for the
                        // new position.
                        m_txt_time.text = $"{pos / 1000 / 60:D2}:{pos / 1000 % 60:D2}/{(long)m_video_slider.max / 1000 / 60:D2}:{(long)m_video_slider.max / 1000 % 60:D2}";
                        _updateEventNodeState();
                    }
                    break;
                case "EVT_RECEIVE_GIFT":
                    // A gift popup that is already open only refreshes the gift item; otherwise a
                    // popup window opens with the gift item as an argument.
                    if (VeryFacade.Instance.HasMediator("PopupOpenGiftMediator"))
                        m_GiftItem.RefreshView();
                    else
                        VeryFacade.Instance.ShowWindowAsync("PopupOpenGift.Main", args: new object[] { null, m_GiftItem, false });
                    break;
                case "EVT_REFRESH_GIFT":
                    m_GiftItem.RefreshView();
                    break;
                case "EVT_GIFT_PLAY_SHAKE_ANIM":
                    m_GiftItem.PlayShakeAnim();
                    break;
                case "EVT_LIVE_COURSE_QUIZ_TOGGLE":
                    // Body is true when the quiz view is shown. On mobile only hiding does
                    // anything, making the native chat view visible, and the early return skips
                    // forwarding.
                    bool show = (bool)notification.Body;
                    
                    Debug.Log($"EVT_LIVE_COURSE_QUIZ_TOGGLE {show}");
                    
                    if (UnityEngine.Application.isMobilePlatform)
                    {
                        if (!show)
                        {
                            NativeViewController.Instance.SetChatViewVisible(true);
                        }
                        return;
                    }
                    else
                    {
                        if (show)
                        {
                            // On desktop the IM button is moved into the quiz popup at the
                            // imEntryPos spot. Dragging is turned off while an IDE question is
                            // active.
                            var popupLiveCourseQuizMediator = VeryFacade.Instance.RetrieveMediator("PopupLiveCourseQuizMediator") as PopupLiveCourseQuizMediator;
                            popupLiveCourseQuizMediator.ViewComponent.AddChild(_btnIm);
                            SetIMBtnPosition(ViewComponent.GetChild("imEntryPos").position);

                            if (LiveReplayManager.Instance.CurInteractiveQuestionEvent != null && LiveReplayManager.Instance.CurInteractiveQuestionEvent.IsIdeQuestion())
                            {
                                _btnIm.draggable = false;
                            }
                        }
                        else
                        {
                            // Hiding returns the IM button to this view below speedList and to its
                            // original position. It also restores dragging, drag bounds and the
                            // drag handlers.
                            ViewComponent.AddChild(_btnIm);
                            ViewComponent.SetChildIndexForce(_btnIm, ViewComponent.GetChildIndex(ViewComponent.GetChild("speedList")) - 1);
                            SetIMBtnPosition(_imEntryOriginalPos);
                            _btnIm.draggable = true;
                            // Bounds run from minus the avatar's x to the root's full width. With
                            // an avatar at x 20 and a root 1920 wide the rectangle spans
                            // -20..1920.
                            _btnIm.dragBounds = new Rect(-(_btnIm.GetChild("avatar").position.x), 0, GRoot.inst.width + ((_btnIm.GetChild("avatar")).position.x), GRoot.inst.height);
                            _btnIm.onDragStart.Set(OnImDragStart);
                            _btnIm.onDragEnd.Set(OnImDragEnd);
                        }
                    }
                    break;
                case "EVT_ON_IM_AUDIO_PLAY":
                case "EVT_IM_RECORD_BEGIN":
                    // IM audio or recording pauses the replay only when it is playing and not in a
                    // morton segment. m_pause_by_audio records that this code did the pausing.
                    if (!m_btn_ctrl.selected || LiveReplayManager.Instance.MortonStatus)
                        return;
                    m_replay_mgr.Pause();
                    m_pause_by_audio = true;
                    break;
                case "EVT_ON_IM_AUDIO_PLAY_END":
                case "EVT_IM_RECORD_END":
                    // Resumes only a pause this code made. It skips the resume if the user has
                    // already restarted playback or a morton segment is running; the early returns
                    // also skip forwarding.
                    if (!m_pause_by_audio)
                        return;
                    m_pause_by_audio = false;
                    if (m_btn_ctrl.selected || LiveReplayManager.Instance.MortonStatus)
                        return;
                    m_replay_mgr.Play();
                    break;
                case "EVT_IM_POPUPVIEW_CLOSED":
                    // The IM button is hidden while the IM popup is open and shown again when it
                    // closes; on mobile it stays hidden.
                    SetIMBtnVisible(true, "EVT_IM_POPUPVIEW_CLOSED");
                    break;
                case "EVT_IM_POPUPVIEW_OPEN":
                    SetIMBtnVisible(false, "EVT_IM_POPUPVIEW_OPEN");
                    break;
                case "switch_teacher":
                    UpdateIMEntry();
                    break;
                case "EVT_LIVE_COURSE_PREPARED_END":
                    // The learning group is shown unless the current quiz node allows video
                    // publishing; a missing node counts as not allowed.
                    var node = m_proxy.GetLiveCourseNode(m_proxy.currentQuizNodeId);
                    var canPublishVideo = node != null && node.isCanPublishVideo;
                    learningGroup.visible = canPublishVideo == false;
                    break;
                case "EVT_IM_NATIVE_VIEW_MESSAGE_ARRIVED":
                    break;
            }
            // 互动课处理
            mortonController?.HandleNotification(notification);
            // The IM widget receives each notification after the quiz controller.
            _imEntryWidget?.HandleNotification(notification);
        }

        private async void _toggleWindow(object[] _array)
        {
            bool show = (bool)_array[0];
            var window = (GObject)_array[1];

            if (show && !m_show_inweb_ui.Contains(window)) m_show_inweb_ui.Add(window);
            else if (!show) m_show_inweb_ui.Remove(window);

            Debug.LogFormat("EVENT_LIVE_ROOM_TOGGLE_WINDOW {0} {1} {2}", show, window.gameObjectName, window.name);
            if (show)
            {
                window.alpha = 0;
                await UIUtil.BeginCaptureWebView(window, true);
                window.alpha = 1;
            }
            else UIUtil.EndCaptureWebView(window);
        }

        /// <summary>
        /// Precedence is not working (3), then locked (1), then muted (2), else normal (0); a
        /// locked and muted microphone shows 1.
        /// </summary>
        private void _updateAudioState()
        {
            var stu = this.ViewComponent.GetChild("student").asCom;
            var audio_state = stu.GetController("audioState");
            if (!m_self_data.AudioWork) audio_state.selectedIndex = 3;
            else if (m_self_data.AudioLock) audio_state.selectedIndex = 1;
            else if (m_self_data.AudioMute) audio_state.selectedIndex = 2;
            else audio_state.selectedIndex = 0;
        }

        /// <summary>
        /// Not working (3) takes precedence over muted (2). The preview follows only the mute flag,
        /// stopping when muted and starting otherwise.
        /// </summary>
        private void _updateVideoState()
        {
            var video_state = m_mine_video_ctrl.GetController("state");
            if (!m_self_data.VideoWork) video_state.selectedIndex = 3;
            else if (m_self_data.VideoMute) video_state.selectedIndex = 2;
            else video_state.selectedIndex = 0;

            if ( m_self_data.VideoMute )
            {
                m_replay_mgr.ReplayPlayer?.StopPreview();
            }
            else
            {
                m_replay_mgr.ReplayPlayer?.StartPreview();
            }
        }

        private async void _cameraJump()
        {
            Facade.ShowHint("没有找到摄像头设备！", true);
        }

        /// <summary>
        /// 填充事件节点
        /// </summary>
        private void _fillEventNode()
        {
            // Previous markers are disposed before refilling, so a reload does not stack
            // duplicates.
            foreach (var item in m_com_event_nodes)
            {
                item.Dispose();
            }
            m_com_event_nodes.Clear();
            var data = LiveReplayManager.Instance.EventDatas;
            foreach (var item in data)
            {
                // Only important events get a marker, placed at child index 3 of the slider.
                if (item.IsImportantEvent())
                {
                    var com = UIPackage.CreateObjectFromURL("ui://Main/LiveReplayNodeComponent") as GComponent;
                    com.data = item;
                    m_video_slider.AddChildAt(com, 3);
                    // Offset is in the slider's milliseconds. An offset of 30000 on a 120000 max
                    // gives 0.25, placing the marker a quarter of the way along.
                    var rate = item.Offset / (float)m_video_slider.max;
                    // Centres the marker vertically: a 20-high marker on a 40-high slider gets y
                    // 10.
                    com.SetXY(rate * m_video_slider.width, (m_video_slider.height - com.height) / 2);
                    m_com_event_nodes.Add(com);
                    com.onRollOver.Add(() =>
                    {
                        com.GetController("hover").selectedIndex = 1;
                        com.GetChild("tips").visible = true;
                    });
                    com.onRollOut.Add(() =>
                    {
                        com.GetController("hover").selectedIndex = 0;
                        com.GetChild("tips").visible = false;
                    });
                    com.onClick.Add(() =>
                    {
                        // Clicking a marker only sends a tracking event named after the event; it
                        // does not seek.
                        _trackClickLog((com.data as LiveReplayEventData).GetEventTrackName());
                    });
                    var pnTips = com.GetChild("tips").asGroup;
                    pnTips.visible = false;
                    ((com.GetChildInGroup(pnTips, "title"))).asTextField.text = item.GetEventName();
                }
            }
        }

        /// <summary>
        /// 更新事件节点
        /// </summary>
        private void _updateEventNodeState()
        {
            // Markers switch to state 1 once the slider value reaches their offset and back to 0
            // when it is before it, such as after seeking backwards.
            foreach (var item in m_com_event_nodes)
            {
                if (item.data != null)
                {
                    var evt = item.data as LiveReplayEventData;
                    if (m_video_slider.value >= evt.Offset)
                        item.GetController("state").selectedIndex = 1;
                    else
                        item.GetController("state").selectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// 进入回放track
        /// </summary>
        private void _trackEnterLog()
        {
            try
            {
                var properties = m_proxy.BuildLiveTrackProperties();
                // Entry modes 0, 1 and 2 map to popup, list and course; any other mode sends no
                // source property.
                if (m_proxy.EnterLiveMode == 0)
                {
                    properties["source"] = "popup";
                }
                else if (m_proxy.EnterLiveMode == 1)
                {
                    properties["source"] = "list";
                }
                else if (m_proxy.EnterLiveMode == 2)
                {
                    properties["source"] = "course";
                }
                // Seconds from the proxy's recorded entry time to this call.
                properties["enter_take_time"] = Time.realtimeSinceStartup - m_proxy.EnterLiveTime;
                SensorsDataAPI.Track("coding_live_watch_replay_start", properties);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("send replay _trackEnterLog track error {0}", e.ToString());
            }
        }

        /// <summary>
        /// 离开回放track
        /// </summary>
        private void _trackLeaveLog()
        {
            try
            {
                var properties = m_proxy.BuildLiveTrackProperties();
                // Exit mode 0 reports pop_exit and anything else other_exit. The same value feeds
                // close_method in the duration event below.
                properties["end_type"] = m_quite_mode == 0 ? "pop_exit" : "other_exit";
                SensorsDataAPI.Track("coding_live_watch_replay_end", properties);
                // Cast truncates: 125.8 seconds since registration is reported as 125.
                var duration = (int)(Time.realtimeSinceStartup - startTime);
                var properties2 = m_proxy.BuildCommonTrackProperties();
                properties2["liveId"] = m_proxy.CurLiveClassInfo.liveId;
                properties2["duration"] = duration;
                properties2["close_method"] = m_quite_mode == 0 ? "pop_exit" : "other_exit";
                SensorsAnalytics.SensorsDataAPI.Track("learning_live_watchreplay_time", properties2);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("send replay _trackLeaveLog track error {0}", e.ToString());
            }
        }

        /// <summary>
        /// 播放器控制点击track
        /// </summary>
        /// <param name="_name"></param>
        private void _trackClickLog(string _name)
        {
            try
            {
                // Empty names are skipped; the speed list, slider and markers all call this.
                if (string.IsNullOrEmpty(_name)) return;
                var properties = m_proxy.BuildLiveTrackProperties();
                properties["button"] = _name;
                SensorsDataAPI.Track("coding_live_watch_replay_click", properties);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("send replay _trackClickLog track error {0}", e.ToString());
            }
        }

        private void _trackImShow()
        {
            try
            {
                var properties = m_proxy.BuildLiveTrackProperties();
                SensorsAnalytics.SensorsDataAPI.Track("im_exposure", properties);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("send replay _trackImShow track error {0}", e.ToString());
            }
        }

        private void _trackImClick()
        {
            try
            {
                var properties = m_proxy.BuildLiveTrackProperties();
                // Entry reason depends on whether there were unread messages when the button was
                // clicked.
                properties["reason_entry"] = m_proxy.UnreadMessageCount > 0 ? "enter_upon_receiving_message" : "active_entry";
                SensorsAnalytics.SensorsDataAPI.Track("open_im_interface", properties);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("send replay _trackImClick track error {0}", e.ToString());
            }
        }

        /// <summary>
        /// Called for each visible item and again on every refresh. It marks the item matching
        /// m_cur_speed as selected.
        /// </summary>
        private void _renderListItem(int index, GObject item)
        {
            var com = item.asCom;
            ((com.GetChild("title")).asTextField).text = $"{m_speed_array[index]}x";
            com.GetController("selected").selectedIndex = index == m_cur_speed ? 1 : 0;
            // Items are recycled, so handlers are replaced with Set rather than added; Add would
            // stack one more handler on each render.
            com.onRollOver.Set(() =>
            {
                com.GetController("hover").selectedIndex = (index == m_cur_speed) ? 0 : 1;
            });
            com.onRollOut.Set(() =>
            {
                com.GetController("hover").selectedIndex = 0;
            });
            com.onClick.Set(() =>
            {
                // Clicking the active speed does nothing, so the speed is not re-sent and no click
                // is tracked.
                if (index == m_cur_speed)
                    return;
                m_cur_speed = index;
                m_list_speed.RefreshVirtualList();
                m_speed_panel.visible = false;
                ((m_btn_speed.GetChild("title")).asTextField).text = $"{m_speed_array[index]}x";

                // The label is turned into hundredths: "2.0" gives 200 and "0.75" gives 75.
                LiveReplayManager.Instance.SetPlaybackSpeed((int)(float.Parse(m_speed_array[index]) * 100f));
                _trackClickLog($"{m_speed_array[index]}x");
            });
        }
        #region 返回到学习界面逻辑,目前原则是必须先结束直播回放

        /// <summary>
        /// Central exit path. It asks the quiz controller whether leaving is allowed, then quits at
        /// once or waits for an IDE save before quitting.
        /// </summary>
        private async void _navigateBack()
        {
            Debug.LogFormat("call _navigateBack");
            var enableQuit = await mortonController.EnableQuitLiveRoom();
            if (!enableQuit) return;

            // A quiz node is looked up only while the proxy is in quiz status; otherwise curNode
            // is null and the exit is immediate.
            var curNode = this.m_proxy.isInQuizStatus ? this.m_proxy.GetLiveCourseNode(this.m_proxy.currentQuizNodeId) : null;
            var isCommit = false;
            // The exit waits for an IDE save only when there is a quiz node with an IDE type other
            // than NONE, the app is in the IDE state and no loading popup is up; every other case
            // quits at once.
            var quitImmediately = (curNode == null || curNode.node == null || isCommit == true) || this.m_proxy.Status != AppStatus.InIDE || curNode.liveCourseIDEType == LiveCourseIDEType.NONE || PopupLoadingMediator.IsVisible;

            if (quitImmediately)
            {
                // Immediate exits are refused while the app is still in the lobby state, or while
                // a live IDE is loading.
                if ((this.m_proxy.Status == AppStatus.Lobby) || (curNode != null && curNode.isLiveIDE && PopupLoadingMediator.IsVisible))
                {
                    Facade.ShowHint("初始化课程中，无法退出，请稍后再试...");
                    return;
                }

                quitLiveRoom();
            }
            else
            {
                waitSavingIDE();
            }
        }

        /// <summary>
        /// Back-button entry point, also given to the quiz controller. It ignores presses while an
        /// IDE save is pending, otherwise runs the async exit-dialog flow.
        /// </summary>
        public async void onBack()
        {
            if (this.m_wait_ide_saving_result)
            {
                this.Facade.ShowHint("正在等待IDE保存结束");
                return;
            }

            OnBackCheckAsync();
        }

        /// <summary>
        /// Sets the wait flag before asking the IDE to save, so onIdeSaveResult will accept the
        /// reply.
        /// </summary>
        private async void waitSavingIDE()
        {
            Debug.Log("[Replay Course Class] Quit live class after IDE saving end.");
            this.m_wait_ide_saving_result = true;


            // Sent immediately so save handlers start before the timeout delay begins.
            this.Facade.SendNotificationImmediately("EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT", null);

            await FSTask.Delay(200000);

            // If no result cleared the flag during the delay, a timeout hint is shown. A Failed
            // result is then pushed through onIdeSaveResult so the exit still completes.
            if (this.m_wait_ide_saving_result)
            {

                this.Facade.ShowHint("保存超时，直接退出");

                onIdeSaveResult(LiveCourseIDESaveStatus.Failed);
            }
        }

        /// <summary>
        /// 当 ide 保存结束后，再继续停止直播课程推流 流程
        /// </summary>
        /// <param name="status"></param>
        private void onIdeSaveResult(LiveCourseIDESaveStatus status)
        {
            // Results that arrive when no save is awaited are ignored, as are Saving progress
            // updates; any other status ends the wait.
            if (this.m_wait_ide_saving_result == false || status == LiveCourseIDESaveStatus.Saving) return;

            // The flag is cleared before quitting, so the timeout path or a late duplicate result
            // cannot quit a second time.
            this.m_wait_ide_saving_result = false;

            quitLiveRoom();
        }

        /// <summary>
        /// 退出直播间
        /// </summary>
        private void quitLiveRoom()
        {
            Debug.Log("[Replay Course Class] Quit live class.");

            // The controller is told the course is being left before the exit command is sent.
            mortonController.isLeaveLiveCourse = true;
            this.Facade.SendNotificationImmediately("CMD_LIVE_COURSE_EXIT_LIVE_COURSE", new object[] { false });
        }

        /// <summary>
        /// Callback from the quiz controller when an interactive segment starts or ends.
        /// </summary>
        private void onMortonStatusChange(bool isInMorton)
        {
            var node = m_proxy.GetLiveCourseNode(m_proxy.currentQuizNodeId);
            var canPublishVideo = node != null && node.isCanPublishVideo;

            m_ctrl_morton.selectedIndex = isInMorton ? 1 : 0;
            // The learning group shows only inside a segment whose node cannot publish video.
            learningGroup.visible = isInMorton == true && canPublishVideo == false;
            // The slider and its "p" child are locked during a segment. The play and replay
            // buttons and REINIT restore them.
            m_video_slider.touchable = !isInMorton;
            m_video_slider.GetChild("p").visible = !isInMorton;

            // Informs the replay manager so its MortonStatus can guard the IM audio pause and
            // resume logic.
            LiveReplayManager.Instance.OnMortonStatusChange(isInMorton);
        }
        #endregion
        private async void InitMobileIM()
        {

        }

        #region 站内IM

        private string GetHeaderJson()
        {
            var map = (Dictionary<string, string>)(HttpRequest.Instance.GetCachedHeader());
            var json = JsonMapper.ToJson(map);
            return json;
        }

        private Vector2 GetBtnIMPosition()
        {
            var scale = 0f;
            var pos = _btnIm.LocalToGlobal(Vector2.zero);
            return new Vector2(Screen.width - (100 * scale), pos.y);
        }

        private void SetNativeIMVisible(bool visible)
        {
        }

        /// <summary>
        /// On mobile platforms the button is always hidden, whatever is requested.
        /// </summary>
        protected void SetIMBtnVisible(bool visible, string from = "")
        {
            if (UnityEngine.Application.isMobilePlatform)
            {
                _btnIm.visible = false;
                return;
            }

            Debug.Log($"SetIMBtnVisible:{visible} " + from);
            _btnIm.visible = visible;
        }

        public void SetIMBtnPosition(Vector3 pos)
        {
            Debug.Log("SetIMBtnPosition " + $"{pos.x}, {pos.y}");
            _btnIm.position = pos;
        }

        private GButton _btnIm;

        private Vector3 _imEntryOriginalPos;

        protected IMEntryWidget _imEntryWidget;

        /// <summary>
        /// Set only when IM audio or recording paused the replay, so the matching end event resumes
        /// only that pause.
        /// </summary>
        private bool m_pause_by_audio = false;

        /// <summary>
        /// Refreshes the IM entry for the current teacher type. A human teacher shows the class
        /// info's avatar and name; otherwise the default AI avatar is used, and the name is set
        /// only for subject 19 or 21, so other subjects keep the previous name.
        /// </summary>
        private void UpdateIMEntry()
        {
            if (_imEntryWidget != null)
            {
                if (IMHelper.Instance.GetTeacherType() == IMTeacherType.HumanTeacher)
                {
                    _imEntryWidget.SetTeacherAvatar(m_proxy._classInfo.teacherAvatarUrl);
                    _imEntryWidget.SetTeacherName(m_proxy._classInfo.teacherNickName);
                    _imEntryWidget.SetOnline(IMHelper.Instance.IsTeacherOnline);
                }
                else
                {
                    _imEntryWidget.SetTeacherAvatar(OnlineClassConst.DefaultAIAvatarUrl);
                    if( m_proxy.CourseData.LearningSubjectId == 19 ) {
                        _imEntryWidget.SetTeacherName("Python小助手");
                    }
                    else if( m_proxy.CourseData.LearningSubjectId == 21) 
                    {
                        _imEntryWidget.SetTeacherName("C++小助手");
                    }
                    _imEntryWidget.SetOnline(IMHelper.Instance.IsTeacherOnline);
                }
            }
        }

        /// <summary>
        /// The static IMViewOpen flag is set before the await, so a second click while the window
        /// opens returns early.
        /// </summary>
        protected virtual async void OnClickBtnIM()
        {
            if (IMMainView.IMViewOpen)
                return;
            IMMainView.IMViewOpen = true;
            Debug.Log("OnClickBtnIM");
            _trackImClick();
            await this.Facade.ShowWindowAsync("PopupIMView.PCIM", args: new object[] { false });
        }

        /// <summary>
        /// Rebuilds the IM entry for this class. It resets the IM helper and class session, creates
        /// the entry widget and button behaviour, then resolves the class id, fetches class info
        /// and refreshes identity, online status and unread count.
        /// </summary>
        protected virtual async VeryFS.Utilities.Async.FSTask InitIMEntry()
        {
            // Destroying before Init lets repeated registrations start from a fresh helper.
            IMHelper.Instance.Destroy();
            IMHelper.Instance.Init(m_proxy);
            IMHelper.Instance.Ready = true;

            //老的单课设计上课期间只有IM注入了进来，没有IDE注入，所以走IM的退出IM流程就可以了
            //新的设计上课期间IM和IDE都注入了，退出时候掉SDK退房的时候也会同时退掉IM和IDE，采用退出上课模式这样更容易管理几个系统之间的关联回调
            IMHelper.Instance.OnlineClassInstance.ExitClass();
            IMHelper.Instance.OnlineClassInstance.EnterClass();

            // The IM button is layered just below the speed list.
            ViewComponent.SetChildIndexForce(_btnIm, ViewComponent.GetChildIndex(ViewComponent.GetChild("speedList")) - 1);
            SetIMBtnVisible(true, "InitIMEntry1");
            _btnIm.onClick.Set(OnClickBtnIM);
            var learningUnit = m_proxy.GetLearningUnit();
            // Low-age units get the low-age widget variant; a missing unit falls back to the
            // standard one.
            if (learningUnit?.IsLowAge() ?? false)
                _imEntryWidget = new IMEntryWidget_LowAge(m_proxy, _btnIm, true);
            else
                _imEntryWidget = new IMEntryWidget(m_proxy, _btnIm, true);
            // Anchors the button to the left or right of mortonArea from its current x before it
            // is moved to the saved position.
            UpdateBtnIMRelations();
            SetIMBtnPosition(_imEntryOriginalPos);
            _btnIm.draggable = true;
            _btnIm.dragBounds = new Rect(-(_btnIm.GetChild("avatar").position.x), 0, GRoot.inst.width + ((_btnIm.GetChild("avatar")).position.x), GRoot.inst.height);
            _btnIm.onDragStart.Set(OnImDragStart);
            _btnIm.onDragEnd.Set(OnImDragEnd);

            // Uses the course's class id when course info exists, otherwise the live class's own
            // id.
            IMHelper.Instance.ClassId = m_proxy?.CurLiveClassInfo?.courseInfo?.classId ?? m_proxy.CurLiveClassInfo.classId;

            Debug.LogFormat("LiveReplaySmallClass InitIMEntry {0} {1}", IMHelper.Instance.ClassId,m_proxy.CurLiveClassInfo.courseInfo != null);
            // 获取老师的id
            ClassInfo classInfo = await m_proxy.GetClassInfo(IMHelper.Instance.ClassId, true);
            // Only when class info arrives does it turn on heartbeats, fetch IM history and
            // refresh the identity with the teacher id. Teacher avatar and name are set from the
            // class info in the same step.
            if (classInfo != null)
            {
                IMHelper.Instance.SendHeartBeat = true;

                m_proxy.GetHistoryIMMessage(1, 15, "", 0, 0);
                {
                    // The subject comes from the course info when present, otherwise from the
                    // proxy's learning subject.
                    if (m_proxy.CurLiveClassInfo.courseInfo != null)
                        await m_proxy.RefreshIMIdentity(m_proxy.UserId, classInfo.teacherId, m_proxy.CurLiveClassInfo.courseInfo.subject, "start");
                    else
                        await m_proxy.RefreshIMIdentity(m_proxy.UserId, classInfo.teacherId, m_proxy.CourseData.LearningSubjectId, "start");
                }
                _imEntryWidget.SetTeacherAvatar(classInfo.teacherAvatarUrl);
                _imEntryWidget.SetTeacherName(classInfo.teacherNickName);
            }
            // Online status and unread count are requested even if class info was not found.
            _getOnlineStatus();
            await m_proxy.GetUnreadMsgCount(null, null);
            _trackImShow();
        }

        /// <summary>
        /// Throttled to one request per six seconds of realtime. At 10.0 s a request is sent, and
        /// nothing more until after 16.0 s.
        /// </summary>
        private void _getOnlineStatus()
        {
            if (Time.realtimeSinceStartup - m_last_online_status_update_time > 6)
            {
                m_last_online_status_update_time = Time.realtimeSinceStartup;
                m_proxy.GetOnlineStatus(IMHelper.Instance.ClassId, null, null);
            }
        }

        private void OnImDragStart()
        {
            _isDragging = true;
        }

        /// <summary>
        /// Snaps the button to the nearer screen edge in 0.25 seconds: left of half the root width
        /// goes to minus the avatar's x, otherwise to the root width minus the button width.
        /// </summary>
        private void OnImDragEnd()
        {
            if (_btnIm.x < GRoot.inst.width / 2)
            {
                _btnIm.TweenMoveX(-_btnIm.GetChild("avatar").position.x, 0.25f).OnComplete(() => { _isDragging = false; });
            }
            else
            {
                _btnIm.TweenMoveX(GRoot.inst.width - _btnIm.width, 0.25f).OnComplete(() => { _isDragging = false; });
            }
            // Relations are reset right away, using the pre-tween x, which is on the same side of
            // centre as the snap target.
            UpdateBtnIMRelations();
        }

        /// <summary>
        /// Clears every relation, then ties the button to mortonArea's left or right edge depending
        /// on which half of the root it is in.
        /// </summary>
        private void UpdateBtnIMRelations()
        {
            _btnIm.relations.ClearAll();
            var egArea = ViewComponent.GetChild("mortonArea");
            if (_btnIm.x < GRoot.inst.width / 2)
            {
                _btnIm.AddRelation(egArea, RelationType.Left_Left);
            }
            else
            {
                _btnIm.AddRelation(egArea, RelationType.Right_Right);
            }
        }

        private bool _isDragging;
        
        #endregion

        #region 跳转逻辑

        private GComponent _btnGoLearn;
        private GComponent _btnEndLearn;
        private GComponent _btnReplay;
        private GComponent _btnKeepLearn;

        /// <summary>
        /// Filled by HandleReplayVideoPlayCompleteCheckAsync; the go-learn and keep-learn buttons
        /// read its goLearnTargetChapter.
        /// </summary>
        private ReplayCompleteContext _completeContext;

        /// <summary>
        /// Wires the end panel's buttons. Go-learn and keep-learn jump to the chapter from
        /// _completeContext, end-learn clears the keep-learn info and leaves, and replay restarts
        /// playback.
        /// </summary>
        private void OnCreate_EndReplay()
        {
            Debug.Log($"{TAG} OnCreate_EndReplay");

            var end = this.ViewComponent.GetChild("replayEnd").asCom;
            end.visible = true;
            _btnGoLearn = end.GetChild("btnGoLearn").asButton;
            _btnEndLearn = end.GetChild("btnEndLearn").asButton;
            _btnReplay = end.GetChild("btnReplay").asButton;
            _btnKeepLearn = end.GetChild("btnKeepLearn").asButton;

            _btnGoLearn.onClick.Add(() =>
            {
                this.TrackElementClick(TrackEventClickElementStatus.KeepLearnButton);

                Debug.Log($"{TAG} 去学习 CLICKED!!!");

                // When the proxy reports the live-over flow for this course, go-learn leaves
                // directly without choosing a chapter.
                if (this.m_proxy.LiveOverGoBtcCourse())
                {
                    _navigateBack();
                    return;
                }

                HandlePlayCompleteAndClickButtonJump2Chapter();
            });

            _btnEndLearn.onClick.Add(() =>
            {
                ResetKeepLearnInfo();
                this.TrackElementClick(TrackEventClickElementStatus.EndLearn);

                Debug.Log($"{TAG} 结束学习 CLICKED!!!");
                _navigateBack();
            });

            _btnReplay.onClick.Add(() =>
            {
                this.TrackElementClick(TrackEventClickElementStatus.Replay);

                Debug.Log($"{TAG} 重新观看 CLICKED!!!");
                // Same restart rule as the play button: at max it seeks to 0, resets the exit mode
                // and unlocks the slider.
                m_replay_mgr.Play();
                if (m_video_slider.value == m_video_slider.max)
                {
                    m_quite_mode = 0;
                    m_replay_mgr.Seek(0);

                    this.m_video_slider.touchable = true;
                    m_video_slider.GetChild("p").visible = true;
                }
            });

            _btnKeepLearn.onClick.Add(() =>
            {
                this.TrackElementClick(TrackEventClickElementStatus.KeepLearnButton);

                Debug.Log($"{TAG} 继续学习 CLICKED!!!");

                HandlePlayCompleteAndClickButtonJump2Chapter();
            });
        }


        /// <summary>
        /// Clears both places that tell the next screen what to continue with: the lesson model's
        /// keep-learn course and the proxy's auto-enter chapter.
        /// </summary>
        private void ResetKeepLearnInfo()
        {
            var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            lessonProxy.model.keepLearnAILiveInfo = null;

            m_proxy.AutoEnterChapter = null;
        }

        /// <summary>
        /// Uses the go-learn target stored at completion. With no target it clears the keep-learn
        /// info, shows a hint and stays. Practice chapters are entered directly; other chapters are
        /// recorded for auto-entry. Both cases then leave.
        /// </summary>
        private void HandlePlayCompleteAndClickButtonJump2Chapter()
        {
            Debug.Log($"{TAG} m_proxy.Status： {m_proxy.Status}");

            var m_LearningChapter = _completeContext.goLearnTargetChapter;
            if (m_LearningChapter == null)
            {
                ResetKeepLearnInfo();
                Debug.LogError($"{TAG} 去学习目标chapter为空");
                Facade.ShowHint("未找到可学习章节");
                return;
            }

            // 实操课单独处理，不进AI课 直接进入章节
            if (m_LearningChapter.itemType == ChapterLearningType.PRACTICE_AFTER_CLASS)
            {
                // Not awaited, so _navigateBack below starts at once while the practice entry runs
                // on its own.
                JumpToPracticeChapter(m_LearningChapter);
            }
            else
            {
                var m_LessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                m_LessonProxy.model.keepLearnAILiveInfo = m_live_info?.courseInfo;
                m_proxy.AutoEnterChapter = m_LearningChapter;
                Debug.Log($"{TAG} c即将去学习chapter：[{m_LearningChapter.name}]");
            }
            _navigateBack();
        }
        #region 直播课回跳
        /// <summary>
        /// Resets the cached unit detail for this registration and logs class and chapter data.
        /// Exceptions in the logging are caught, but the checks after the try are not guarded.
        /// </summary>
        private void OnRegister_EndReplay()
        {
            try
            {
                _unitItemDetailInfo = null;

                //没法判定哪个unit的
                Debug.Log($"{TAG} OnRegister_EndReplay isRegularClassLive: [{m_proxy.CurLiveClassInfo.isRegularClassLive}]");
                Debug.Log($"{TAG} OnRegister_EndReplay isSmallClassLive: [{m_proxy.CurLiveClassInfo.isSmallClassLive}]");
                Debug.Log($"{TAG} OnRegister_EndReplay courseInfo.unitId: [{m_proxy.CurLiveClassInfo.courseInfo.unitId}]");
                Debug.Log($"{TAG} OnRegister_EndReplay Chapter: [{m_proxy.CurLiveClassInfo.Chapter?.name}]");
                Debug.Log($"{TAG} OnRegister_EndReplay Chapter: [{m_proxy.CurLiveClassInfo.Chapter?.id}]");
                Debug.Log($"{TAG} OnRegister_EndReplay Chapter: [{m_proxy.CurLiveClassInfo.Chapter?.itemType}]");
                Debug.Log($"{TAG} OnRegister_EndReplay NextChapter: [{m_proxy.CurLiveClassInfo.NextChapter?.name}]");
                Debug.Log($"{TAG} OnRegister_EndReplay NextChapter: [{m_proxy.CurLiveClassInfo.NextChapter?.id}]");
                Debug.Log($"{TAG} OnRegister_EndReplay NextChapter: [{m_proxy.CurLiveClassInfo.NextChapter?.itemType}]");
            }
            catch (Exception e)
            {
                Debug.Log($"{TAG} OnRegister_EndReplay log has exception: " + e.Message);
            }

            // The result is only logged here; the exit and completion contexts call HasGoLearn
            // again.
            bool hasGoLearn = HasGoLearn();

            if (hasGoLearn)
            {
                Debug.Log($"{TAG} OnRegister_EndReplay 关联了Unit");
            }
            else
            {
                Debug.Log($"{TAG} OnRegister_EndReplay 没有关联Unit");
            }

            // Return value unused here; the call logs whether completion is tracked for this unit.
            GetUnitDetailInfoOfLiveStreamChapterIgnore();

            m_proxy.CheckNeedRequestBtcCourseData();
        }

        /// <summary>
        /// Back-button flow. It starts the web-view capture, builds the exit context, resolves and
        /// shows the dialog, ends the capture, then acts on the returned index.
        /// </summary>
        private async void OnBackCheckAsync()
        {
            // 弹窗前截屏
            await UIUtil.BeginCaptureWebView("ReplayLiveClass", true);

            var context = await BuildReplayExitContextAsync();
            var decision = ResolveReplayExitDecision(context);

            var ret = await ShowReplayExitDialogAsync(decision);

            UIUtil.EndCaptureWebView("ReplayLiveClass");

            Debug.Log($"{TAG} msgbox ret: {ret}");

            HandleReplayExitResult(ret, context.jumpChapter);
        }

        /// <summary>
        /// Regular class lives always look up the next incomplete chapter and, when completion is
        /// tracked, ask the server whether the replay was finished. Other lives look up a chapter
        /// only if linked to a unit, and never check completion.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<ReplayExitContext> BuildReplayExitContextAsync()
        {
            var context = new ReplayExitContext
            {
                isRegularClassLive = m_proxy.CurLiveClassInfo.isRegularClassLive,
                hasGoLearn = this.HasGoLearn()
            };

            if (context.isRegularClassLive)
            {
                context.jumpChapter = await CheckNeedJump2NextChapterAsync();
                context.needJump2NextChapter = context.jumpChapter != null;
                // When the unit's ignore flag cannot be read the method returns false, so
                // completion is then checked.
                context.needCheckReplayFinished = !GetUnitDetailInfoOfLiveStreamChapterIgnore();
                var needCheckReplayFinished = context.needCheckReplayFinished;
                if (needCheckReplayFinished)
                {
                    needCheckReplayFinished = await CheckReplayFinishedAsync();
                }
                context.replayFinished = needCheckReplayFinished;
                return context;
            }

            context.needCheckReplayFinished = false;
            context.replayFinished = false;

            if (!context.hasGoLearn)
            {
                context.jumpChapter = null;
                context.needJump2NextChapter = false;
                return context;
            }

            context.jumpChapter = await CheckNeedJump2NextChapterAsync();
            context.needJump2NextChapter = context.jumpChapter != null;
            return context;
        }

        /// <summary>
        /// For regular class lives: no completion tracking gives Style10 or Style8Exit; a finished
        /// replay gives Style9OnlyAI or Style8Exit; an unfinished one gives Style9LiveAndAI or
        /// Style8Unfinished. In each pair the first applies when a next chapter exists. Other lives
        /// get Style10 only when linked and a chapter exists.
        /// </summary>
        private ReplayExitDecision ResolveReplayExitDecision(ReplayExitContext context)
        {
            var decision = new ReplayExitDecision();

            Debug.Log($"{TAG} ResolveReplay context needCheckReplayFinished: {context.needCheckReplayFinished}");
            Debug.Log($"{TAG} ResolveReplay context replayFinished: {context.replayFinished}");
            Debug.Log($"{TAG} ResolveReplay context needJump2NextChapter: {context.needJump2NextChapter} [{context.jumpChapter?.name}] [{context.jumpChapter?.itemType}]");

            if (context.isRegularClassLive)
            {
                //直播课
                if (!context.needCheckReplayFinished)
                {
                    //回放没有完成标志
                    decision.dialogType = context.needJump2NextChapter ? ReplayExitDialogType.Style10 : ReplayExitDialogType.Style8Exit;
                    return decision;
                }

                if (context.replayFinished)
                {
                    //① 回放已完成 -> 判断1
                    decision.dialogType = context.needJump2NextChapter ? ReplayExitDialogType.Style9OnlyAI : ReplayExitDialogType.Style8Exit;
                    decision.trackShow = context.needJump2NextChapter ? TrackEventShowElementStatus.OnlyAI : TrackEventShowElementStatus.None;
                    return decision;
                }

                //② 直播已经完成 -> 判断2
                decision.dialogType = context.needJump2NextChapter ? ReplayExitDialogType.Style9LiveAndAI : ReplayExitDialogType.Style8Unfinished;
                decision.trackShow = context.needJump2NextChapter ? TrackEventShowElementStatus.LiveAndAI : TrackEventShowElementStatus.OnlyLive;
                return decision;
            }

            // 关联属性为直播，非直播课的情况
            decision.dialogType = (context.hasGoLearn && context.needJump2NextChapter) ? ReplayExitDialogType.Style10 : ReplayExitDialogType.Style8Exit;
            return decision;
        }

        /// <summary>
        /// Sends the show tracking for the decision, then awaits the chosen dialog; the default
        /// branch handles Style8Exit.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<int> ShowReplayExitDialogAsync(ReplayExitDecision decision)
        {
            if (decision.trackShow != TrackEventShowElementStatus.None)
            {
                TrackElementShow(decision.trackShow);
            }

            switch (decision.dialogType)
            {
                case ReplayExitDialogType.Style8Unfinished:
                    return await PopStyle8Async("直播课程未完成，是否继续学习");
                case ReplayExitDialogType.Style9OnlyAI:
                    return await PopStyle9Async("是否退出直播间");
                case ReplayExitDialogType.Style9LiveAndAI:
                    return await PopStyle9Async("直播课程未完成，是否继续学习");
                case ReplayExitDialogType.Style10:
                    return await PopMsgBox10Async();
                default:
                    return await PopStyle8Async("是否退出直播间");
            }
        }

        /// <summary>
        /// Result 0 leaves after clearing the continuation data, 1 closes the dialog and keeps
        /// watching, and 2 continues into jumpChapter and leaves. Any other value does nothing.
        /// </summary>
        private void HandleReplayExitResult(int ret, MortonUnitChapter jumpChapter)
        {
            switch (ret)
            {
                case 0:
                    //①a 只弹出 离开 按钮
                    m_proxy.ResetLiveOverGoBtcLessonData();
                    ResetKeepLearnInfo();
                    this.TrackElementClick(TrackEventClickElementStatus.EndLearn);
                    _navigateBack();
                    break;
                case 1:
                    //①b 只弹出 继续学习 按钮
                    ResetKeepLearnInfo();
                    this.TrackElementClick(TrackEventClickElementStatus.KeepLearnPopup);
                    break;
                // Practice chapters are entered directly. Others record the course for keep-learn
                // and set the auto-enter chapter, which may be null when no next chapter was
                // found.
                case 2:
                    //② 弹出 离开 继续学习 按钮

                    m_proxy.ResetLiveOverGoBtcLessonData();

                    if (jumpChapter != null && jumpChapter.itemType == ChapterLearningType.PRACTICE_AFTER_CLASS)
                    {
                        JumpToPracticeChapter(jumpChapter);
                    }
                    else
                    {
                        // Inside a morton segment the course is recorded in the replay-specific
                        // keep-learn fields instead of keepLearnAILiveInfo.
                        var m_LessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;

                        // 进入莫顿课 记录的是回放过去的信息，因为 keepLearnAILiveInfo属性没准备要监听关卡开始关卡结束
                        if (!m_proxy.isInMortonCourse)
                        {
                            m_LessonProxy.model.keepLearnAILiveInfo = m_live_info?.courseInfo;
                            Debug.Log($"{TAG} 没有在莫顿课中，可以更新keepLearnAILiveInfo");
                        }
                        else
                        {
                            m_LessonProxy.model.replayKeepLearnAILiveInfo = m_live_info?.courseInfo;
                            m_LessonProxy.model.replayKeepLearnIsRegularClassLive = m_proxy.CurLiveClassInfo.isRegularClassLive;
                        }
                        

                        m_proxy.AutoEnterChapter = jumpChapter;
                        Debug.Log($"{TAG} b即将去学习chapter：[{jumpChapter?.name}]");
                    }
                    _navigateBack();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Enters a practice chapter according to its business type, using the learning unit's
        /// subject id. Typing games wait first. OJ chapters are entered on desktop only, and other
        /// types are only logged.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask JumpToPracticeChapter(MortonUnitChapter m_LearningChapter)
        {
            MortonUnitChapter taskChapter = m_LearningChapter;

            AppProxy _serverTime = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            LessonProxy m_lesson_proxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;

            if (taskChapter != null)
            {
                var m_UnitItemMoton = _serverTime.GetLearningUnit();

                //判断是习题还是编程
                switch (taskChapter.refBusinessType)
                {
                    // Callers do not await this method, so navigation back starts first and the
                    // typing-game entry follows after the delay.
                    case RefBusinessType.TYPING_GAME:
                        {
                            // 因为点击 课后习题 在回调中，异步位置不一致，特加的
                            await FSTask.Delay(3000);
                            m_lesson_proxy.EnterPracticeChapter(m_UnitItemMoton.subjectId, taskChapter);
                        }
                        break;
                    case RefBusinessType.OJ:
                        if (UnityEngine.Application.isMobilePlatform)
                        {
                            //这类章节已经换成跳转H5落地页
                        }
                        else
                        {
                            //这类章节还是跳转到NormalContentMediator
                            m_lesson_proxy.EnterPracticeChapter(m_UnitItemMoton.subjectId, taskChapter);
                        }
                        break;
                    default:
                        Debug.Log($"{TAG} 未支持的PRACTICE_AFTER_CLASS类型：{taskChapter.refBusinessType}");
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the style-8 box with the given prompt and returns the raw index, which
        /// HandleReplayExitResult reads as 0, 1 or 2.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<int> PopStyle8Async(string prompt)
        {
            var ret = await UIUtil.MsgBox(new UIUtil.MsgBoxOptions
            {
                //style8
                ViewName = "MsgBoxStyle8.MultiWindowMain",
                Title = string.Empty,
                Prompt = prompt,
                Ok = "继续",
                Cancel = "离开",
                BoxType = MsgBoxType.BigCancelOnLeft
            });

            return ret;
        }

        /// <summary>
        /// Like PopStyle8Async with the style-9 view. When shown it also fills the option2Text
        /// label, if present, with a fixed note.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<int> PopStyle9Async(string prompt)
        {
            var ret = await UIUtil.MsgBox(new UIUtil.MsgBoxOptions
            {
                //style9
                ViewName = "MsgBoxStyle9.MultiWindowMain",
                Title = string.Empty,
                Prompt = prompt,
                Ok = "继续",
                Cancel = "离开",
                BoxType = MsgBoxType.BigOptionOnRight,
                OnPopupShow = win =>
                {
                    var optionLabel = ((MsgBoxWindow)win).contentPane.GetChild("option2Text")?.asTextField;
                    if (optionLabel != null) optionLabel.text = "实操课学习未达成";
                }
            });

            return ret;
        }

        /// <summary>
        /// Sends the OnlyAI show event, then shows the style-10 box and relabels its result2Button,
        /// if present.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<int> PopMsgBox10Async()
        {
            this.TrackElementShow(TrackEventShowElementStatus.OnlyAI);

            var ret = await UIUtil.MsgBox(new UIUtil.MsgBoxOptions
            {
                //style10
                ViewName = "MsgBoxStyle10.MultiWindowMain",
                Title = string.Empty,
                Prompt = "直接进入闯关模式？",
                Ok = "准备好了！立即开始",
                Cancel = "继续观看",
                BoxType = MsgBoxType.BigOptionOnRight,
                OnPopupShow = win =>
                {
                    var optionLabel = ((MsgBoxWindow)win).contentPane.GetChild("result2Button")?.asButton;
                    if (optionLabel != null) optionLabel.title = "退出回放";
                }
            });

            Debug.Log($"{TAG} PopMsgBox10Async ret {ret}");

            // Remaps the box's indices to HandleReplayExitResult's meanings: raw 0 becomes 1 (keep
            // watching), 1 becomes 2 (jump to chapter) and 2 becomes 0 (leave). Other values pass
            // through.
            switch (ret)
            {
                case 0:
                    ret = 1;
                    break;
                case 1:
                    ret = 2;
                    break;
                case 2:
                    ret = 0;
                    break;
                default:
                    break;
            }

            Debug.Log($"{TAG} PopMsgBox10Async convert ret {ret}");

            return ret;
        }

        /// <summary>
        /// Fire-and-forget handler for playback completion. It locks the slider, builds and
        /// resolves the completion context, stores it for the end-panel buttons, then applies the
        /// decision.
        /// </summary>
        private async void HandleReplayVideoPlayCompleteCheckAsync()
        {
            Debug.Log($"{TAG} 开始处理回放结束状态");

            // The slider stays locked until playback restarts from the end or the view is
            // reinitialised.
            this.m_video_slider.touchable = false;
            m_video_slider.GetChild("p").visible = false;

            var context = await BuildReplayCompleteContextAsync();
            var decision = ResolveReplayCompleteDecision(context);

            // Stored before any branch so every later button press sees this completion's target
            // chapter.
            _completeContext = context;

            // In the live-over flow the end panel always opens in state 2, overriding the resolved
            // action.
            if (m_proxy.LiveOverGoBtcCourse())
            {
                this.ShowReplayCompleteState(2, decision.trackShow);
                return;
            }

            this.ApplyReplayCompleteDecision(decision, context.autoEnterAIChapter);
        }

        /// <summary>
        /// Fills a ReplayCompleteContext. goLearnTargetChapter starts as the plain next chapter and
        /// is replaced by the next incomplete one when found. Regular class lives also check
        /// completion; shouldStop marks the cases where nothing follows.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<ReplayCompleteContext> BuildReplayCompleteContextAsync()
        {
            var currentChapter = m_live_info.Chapter;
            // The chapter right after the live chapter, whatever its completion state.
            var nextInCompleteChapter = await GetNextChapter(currentChapter);

            var context = new ReplayCompleteContext
            {
                isRegularClassLive = m_proxy.CurLiveClassInfo.isRegularClassLive,
                hasGoLearn = this.HasGoLearn(),
                goLearnTargetChapter = nextInCompleteChapter
            };

            if (context.isRegularClassLive)
            {
                var nextIncompleteChapter = await CheckNeedJump2NextChapterAsync();
                context.needCheckReplayFinished = !GetUnitDetailInfoOfLiveStreamChapterIgnore();
                context.nextIncompleteChapter = nextIncompleteChapter;
                context.autoEnterAIChapter = ResolveAutoEnterAIChapter(nextIncompleteChapter);
                context.goLearnTargetChapter = nextIncompleteChapter ?? context.goLearnTargetChapter;

                // Stops when the live info has no NextChapter, no chapter follows in the unit, and
                // completion is not tracked.
                if (m_proxy.CurLiveClassInfo.NextChapter == null && nextInCompleteChapter == null && !context.needCheckReplayFinished)
                {
                    Debug.Log($"{TAG} NextChapter is null 并且不需要判定完课，保持结束状态");
                    context.shouldStop = true;
                    return context;
                }

                // The finished check runs here even when completion is not tracked; the decision
                // then ignores it.
                var replayFinished = await CheckReplayFinishedAsync();
                context.replayFinished = replayFinished;
                // A finished replay with no following chapter also keeps the end state.
                if (nextInCompleteChapter == null && replayFinished)
                {
                    Debug.Log($"{TAG} 回放完成，但是没有nextChapter，保持结束状态");
                    context.shouldStop = true;
                }
                return context;
            }

            // Non-regular lives without a linked unit have nothing to continue into.
            if (!context.hasGoLearn)
            {
                Debug.Log($"{TAG} NextChapter is null 保持结束状态");
                context.shouldStop = true;
                return context;
            }

            context.needCheckReplayFinished = false;
            context.replayFinished = false;

            var nextIncompleteChapterFromProxy = await CheckNeedJump2NextChapterAsync();
            context.nextIncompleteChapter = nextIncompleteChapterFromProxy;
            context.autoEnterAIChapter = ResolveAutoEnterAIChapter(nextIncompleteChapterFromProxy);
            context.goLearnTargetChapter = nextIncompleteChapterFromProxy ?? context.goLearnTargetChapter;
            return context;
        }

        /// <summary>
        /// Only a LEARNING_LINK chapter may be entered automatically; any other next chapter is
        /// logged and yields null.
        /// </summary>
        private MortonUnitChapter ResolveAutoEnterAIChapter(MortonUnitChapter nextIncompleteChapter)
        {
            if (nextIncompleteChapter != null && nextIncompleteChapter.itemType == ChapterLearningType.LEARNING_LINK)
            {
                return nextIncompleteChapter;
            }

            if (nextIncompleteChapter != null)
            {
                Debug.Log($"{TAG} 后续未完成chapter不是AI，不自动跳转：[{nextIncompleteChapter.id}] [{nextIncompleteChapter.name}] [{nextIncompleteChapter.itemType}]");
            }
            return null;
        }

        /// <summary>
        /// Maps the completion context to an action. shouldStop keeps the end state. Otherwise an
        /// AI chapter navigates automatically, except when a regular class replay is unfinished,
        /// which shows state 0. Without an AI chapter it shows state 2, or state 1 for an
        /// unfinished regular replay.
        /// </summary>
        private ReplayCompleteDecision ResolveReplayCompleteDecision(ReplayCompleteContext context)
        {
            var decision = new ReplayCompleteDecision();

            if (context.shouldStop)
            {
                decision.actionType = ReplayCompleteActionType.KeepEndState;
                return decision;
            }

            if (context.isRegularClassLive)
            {
                if (!context.needCheckReplayFinished)
                {
                    decision.actionType = context.needAutoEnterAIChapter ? ReplayCompleteActionType.AutoNavigate : ReplayCompleteActionType.ShowState2;
                    return decision;
                }

                if (context.replayFinished)
                {
                    decision.actionType = context.needAutoEnterAIChapter ? ReplayCompleteActionType.AutoNavigate : ReplayCompleteActionType.ShowState2;
                    decision.trackShow = context.needAutoEnterAIChapter ? TrackEventShowElementStatus.None : TrackEventShowElementStatus.OnlyAI;
                    return decision;
                }

                decision.actionType = context.needAutoEnterAIChapter ? ReplayCompleteActionType.ShowState0 : ReplayCompleteActionType.ShowState1;
                decision.trackShow = context.needAutoEnterAIChapter ? TrackEventShowElementStatus.LiveAndAI : TrackEventShowElementStatus.OnlyLive;
                return decision;
            }

            decision.actionType = context.needAutoEnterAIChapter ? ReplayCompleteActionType.AutoNavigate : ReplayCompleteActionType.ShowState2;
            decision.trackShow = context.needAutoEnterAIChapter ? TrackEventShowElementStatus.None : TrackEventShowElementStatus.OnlyAI;
            return decision;
        }

        /// <summary>
        /// Executes the action; KeepEndState leaves the panel as it is.
        /// </summary>
        private void ApplyReplayCompleteDecision(ReplayCompleteDecision decision, MortonUnitChapter autoEnterAIChapter)
        {
            Debug.Log($"{TAG} ApplyReplayCompleteDecision：{decision.actionType} {decision.trackShow}");
            switch (decision.actionType)
            {
                case ReplayCompleteActionType.KeepEndState:
                    break;
                case ReplayCompleteActionType.AutoNavigate:
                    NavigateBackToAIChapter(autoEnterAIChapter);
                    break;
                case ReplayCompleteActionType.ShowState0:
                    ShowReplayCompleteState(0, decision.trackShow);
                    break;
                case ReplayCompleteActionType.ShowState1:
                    ShowReplayCompleteState(1, decision.trackShow);
                    break;
                case ReplayCompleteActionType.ShowState2:
                    ShowReplayCompleteState(2, decision.trackShow);
                    break;
            }
        }

        /// <summary>
        /// Re-checks the target. A null or non-LEARNING_LINK chapter falls back to end state 2 with
        /// the OnlyAI show event.
        /// </summary>
        private void NavigateBackToAIChapter(MortonUnitChapter autoEnterAIChapter)
        {
            if (autoEnterAIChapter == null || autoEnterAIChapter.itemType != ChapterLearningType.LEARNING_LINK)
            {
                Debug.LogError($"{TAG} 自动跳转目标不是AI：[{autoEnterAIChapter?.id}] [{autoEnterAIChapter?.itemType}]");
                ShowReplayCompleteState(2, TrackEventShowElementStatus.OnlyAI);
                return;
            }

            var m_LessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            // Records the course for keep-learn and the chapter for auto-entry before leaving.
            m_LessonProxy.model.keepLearnAILiveInfo = m_live_info?.courseInfo;
            m_proxy.AutoEnterChapter = autoEnterAIChapter;

            Debug.Log($"{TAG} a即将去学习chapter：[{autoEnterAIChapter.name}]");

            _navigateBack();
        }

        /// <summary>
        /// Opens the end panel at the given layout and sends the show event unless it is None.
        /// </summary>
        private void ShowReplayCompleteState(int stateIndex, TrackEventShowElementStatus trackShow)
        {
            m_ctrl_end.selectedIndex = 1;
            m_ctrl_end_state.selectedIndex = stateIndex;

            if (trackShow != TrackEventShowElementStatus.None)
            {
                TrackElementShow(trackShow);
            }
        }

        /// <summary>
        /// Wraps the server request with logging; any failure inside it yields false.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<bool> CheckReplayFinishedAsync()
        {
            var ret = await RequestReplayFinishedAsync();

            if (ret)
            {
                Debug.Log($"{TAG} 回放真的完成了");
            }
            else
            {
                Debug.Log($"{TAG} 回放还没有完成");
            }

            return ret;
        }

        /// <summary>
        /// Both branches search for the next incomplete chapter after the live chapter. Regular
        /// class lives always search; others search only when linked to a unit.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<MortonUnitChapter> CheckNeedJump2NextChapterAsync()
        {
            if (m_proxy.CurLiveClassInfo.isRegularClassLive)
            {
                var chapter = m_live_info.Chapter;
                var nextUnCompleteChapter = await GetNextUnCompleteChapter(chapter);

                if (nextUnCompleteChapter != null)
                {
                    Debug.Log($"{TAG} 下一个未完成的chapter: [{nextUnCompleteChapter.unitId}] [{nextUnCompleteChapter.id}] [{nextUnCompleteChapter.name}] [{nextUnCompleteChapter.itemType}]");
                }
                else
                {
                    Debug.Log($"{TAG} 没有未完成的chapter了！");
                }

                return nextUnCompleteChapter;
            }

            if (!this.HasGoLearn())
            {
                Debug.Log($"{TAG} 没有关联的unit");
                return null;
            }

            var nextUnCompleteChapter2 = await GetNextUnCompleteChapter(m_live_info.Chapter);
            if (nextUnCompleteChapter2 != null)
            {
                Debug.Log($"{TAG} 下一个未完成的chapter: [{nextUnCompleteChapter2.unitId}] [{nextUnCompleteChapter2.id}] [{nextUnCompleteChapter2.name}] [{nextUnCompleteChapter2.itemType}] unlocked:[{nextUnCompleteChapter2.unlocked}]");
            }
            else
            {
                Debug.Log($"{TAG} 没有未完成的chapter了！");
            }
            return nextUnCompleteChapter2;
        }

        /// <summary>
        /// 获取下一个chapter
        /// </summary>
        /// <param name="currentChapter"></param>
        /// <returns></returns>
        private async VeryFS.Utilities.Async.FSTask<MortonUnitChapter> GetNextChapter(MortonUnitChapter currentChapter)
        {
            // A null current chapter is allowed and only logged; the method then picks the first
            // chapter instead of the next.
            if (currentChapter == null)
            {
                Debug.Log($"{TAG} 当前currentChapter为空!!! 课前直播可能为空");
            }

            var unitItemDetailInfo = await this.UnitItemDetailInfoAsync();

            if (unitItemDetailInfo == null)
            {
                Debug.Log($"{TAG} unitItemDetailInfo is null.");
                return null;
            }

            // Prefers the first LEARNING_LINK chapter, then the first practice chapter, then null.
            if (currentChapter == null)
            {
                //在直播中 direct to 第一个
                var chapters = unitItemDetailInfo.GetChapters(ChapterLearningType.LEARNING_LINK);
                if (chapters.Count > 0)
                {
                    return chapters[0];
                }

                var pracChapters = unitItemDetailInfo.GetPracticeChapters();

                if (pracChapters.Count > 0)
                {
                    return pracChapters[0];
                }

                return null;
            }

            //课前直播进来 找到一个chapter的index
            var totalChapters = unitItemDetailInfo.GetTotalChapters();

            // For chapters [A, B, C] with current B the index is 1 and C is returned. An id not in
            // the list gives -1, so the first chapter is returned.
            var curIndex = totalChapters.FindIndex(match =>
            {
                return match.id == currentChapter.id;
            });

            Debug.Log($"{TAG} 找到当前chapter index: {curIndex}");

            var nextIndex = curIndex + 1;

            if (nextIndex < totalChapters.Count)
            {
                return totalChapters[nextIndex];
            }

            Debug.Log($"{TAG} no more chapters.");

            return null;
        }

        /// <summary>
        /// Fetches the unit's progress and the cached unit detail and returns the first incomplete
        /// chapter after the current one. With no current chapter it returns the first incomplete
        /// chapter overall. Either fetch failing gives null.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<MortonUnitChapter> GetNextUnCompleteChapter(MortonUnitChapter currentChapter)
        {
            if (currentChapter == null)
            {
                Debug.Log($"{TAG} 当前currentChapter为空!!! 课前直播可能为空");
            }

            var retJson = await RequestUnitInfo();


            if (retJson == null)
            {
                Debug.Log($"{TAG} RequestUnitInfo失败，因此获取不到chapter的完成状态");
                return null;
            }

            // Progress comes from the unitInfo request's data object and is read by
            // ChapterComplete.
            var unitChapterProgress = new UnitChapterProgress();
            unitChapterProgress.FromJson(retJson);

            Debug.Log($"{TAG} RequestUnitDetailConfig: {m_live_info.courseInfo.subject}, {m_live_info.courseInfo.unitId}");

            var unitDetailInfo = await this.UnitItemDetailInfoAsync();
            
            if (unitDetailInfo == null)
            {
                Debug.Log($"{TAG} unitDetailInfo is null.");
                return null;
            }

            if (unitDetailInfo != null)
            {
                // Chapters in the first part that progress marks complete are set finished and
                // unlocked on the cached detail, so later readers of that cache see the flags.
                foreach (var chapter in unitDetailInfo.parts[0].chapters)
                {
                    if (ChapterComplete(unitChapterProgress, chapter))
                    {
                        Debug.Log($"{TAG} update chapter status：{chapter.id} {chapter.itemType} {chapter.unlocked} {chapter.finished}");
                        chapter.finished = true;//设置为完成 之前已经解锁设置为完成
                        chapter.unlocked = true;
                    }
                }
            }
            else
            {
                Debug.Log($"{TAG} ludItem is null");
            }

            if (currentChapter == null)
            {
                var chapters = unitDetailInfo.GetTotalChapters();

                if (chapters.Count > 0)
                {
                    foreach (var chapter in chapters)
                    {
                        if (!ChapterComplete(unitChapterProgress, chapter))
                        {
                            return chapter;
                        }
                    }
                }

                return null;
            }

            var totalChapters = unitDetailInfo.GetTotalChapters();
            // An id missing from the list gives -1, so the scan starts at index 0 and covers every
            // chapter.
            var curIndex = totalChapters.FindIndex(match =>
            {
                return match.id == currentChapter.id;
            });


            Debug.Log($"{TAG} 找到当前chapter index: {curIndex}");

            var nextIndex = curIndex + 1;

            // For [A, B, C, D] with current A, where B is complete and C is not, the loop returns
            // C.
            for (; nextIndex < totalChapters.Count; nextIndex++)
            {
                var item = totalChapters[nextIndex];

                if (!ChapterComplete(unitChapterProgress, item))
                {
                    return item;
                }
            }

            Debug.Log($"{TAG} 所有chapter都已完成");

            return null;
        }

        /// <summary>
        /// 请求unitInfo接口
        /// </summary>
        /// <returns></returns>
        private async VeryFS.Utilities.Async.FSTask<JsonData> RequestUnitInfo()
        {
            // Requests the unit info for the current course. It returns the response's data
            // object, or null on a non-zero error code, a missing data key or an exception.
            try
            {
                var userId = m_proxy.UserId;
                var courseId = m_proxy.CurLiveClassInfo.courseInfo.classId;
                var unitID = m_proxy.CurLiveClassInfo.courseInfo.unitId;
                var templateId = m_proxy.CurLiveClassInfo.courseInfo.templateId;
                var m_subjectId = m_proxy.CurLiveClassInfo.courseInfo.subject;

                Debug.Log($"{TAG} RequestUnitInfo Begin unitId:[{unitID}]");

                var webApi = WebAPI.Instance;
                await webApi.RequestUnitInfo(userId, m_subjectId, templateId, unitID);

                if (webApi.errorCode != 0)
                {
                    Debug.LogError($"{TAG} RequestUnitInfo with error code: {webApi.errorCode} {webApi.errorMsg}");
                    return null;
                }

                if (webApi.requestedData.ContainsKey("data"))
                {
                    var retJson = webApi.requestedData["data"];
                    Debug.Log($"{TAG} RequestUnitInfo: " + retJson.ToJson());
                    return retJson;
                }
                else
                {
                    Debug.Log($"{TAG} RequestUnitInfo error data not exists!");
                }
            }
            catch (Exception e)
            {
                Debug.Log($"{TAG} RequestUnitInfo has exception: " + e.Message);
            }
            Debug.Log($"{TAG} RequestUnitInfo null");
            return null;
        }

        /// <summary>
        /// Returns the cached unit detail, or requests it and logs its chapters.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<UnitItemDetailInfo> UnitItemDetailInfoAsync()
        {
            if (_unitItemDetailInfo != null)
            {
                return _unitItemDetailInfo;
            }

            var unitItemDetailInfoData = await RequestUnitItemDetailInfoAsync();

            //这里捕获后目的是无论结果是什么，都缓存
            try
            {
                //打印chapters
                if (unitItemDetailInfoData != null)
                {
                    var totalChapters = unitItemDetailInfoData.GetTotalChapters();

                    Debug.Log($"{TAG} ....................↓print chapters begin↓....................");

                    if (totalChapters?.Count > 0)
                    {
                        foreach (var chapter in totalChapters)
                        {
                            Debug.Log($"{TAG} ***chapter>>> [{chapter.name}] [{chapter.id}] [{chapter.itemType}] [{chapter.refBusiness}]");
                        }
                    }

                    Debug.Log($"{TAG} ....................↑print chapters begin↑....................");
                }
            }
            catch (Exception e)
            {
                Debug.Log($"{TAG} print chapters error: " + e.Message);
            }

            // The result is stored even when null, so a null result makes the next call request
            // again.
            _unitItemDetailInfo = unitItemDetailInfoData;

            return _unitItemDetailInfo;
        }
        #region note 任务数据表

        /// <summary>
        /// Per-registration cache of the unit detail, cleared in OnRegister_EndReplay.
        /// </summary>
        private UnitItemDetailInfo _unitItemDetailInfo;
        #endregion
        /// <summary>
        /// 请求任务接口
        /// </summary>
        /// <returns></returns>
        private async VeryFS.Utilities.Async.FSTask<UnitItemDetailInfo> RequestUnitItemDetailInfoAsync()
        {
            // Walks the lesson cache from subject and category to level, then to unit by sequence.
            // Any missing link returns null; otherwise it requests the detail with the unit user's
            // ids.
            var m_proxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            var m_LessonProxy = (LessonProxy)VeryFacade.Instance.RetrieveProxy("LessonProxy");
            var m_homepageProxy = (HomepageProxy)VeryFacade.Instance.RetrieveProxy("HomepageProxy");

            var courseInfo = m_proxy.CurLiveClassInfo.courseInfo;

            if (courseInfo == null)
            {
                return null;
            }

            NormalLessonLevelsModel normal = m_LessonProxy.model.lessonDataCache.GetDetail(courseInfo.subject, courseInfo.courseCategoryId);

            if (normal == null)
            {
                return null;
            }

            LessonLevel level = normal.GetLevelByCourseLevel(courseInfo.templateId, courseInfo.courseLevel);

            if (level == null)
            {
                return null;
            }

            LessonLevelUnitData data = level.GetUnitByUnitSequence(courseInfo.unitSequence);

            if (data == null)
            {
                return null;
            }

            var item = data.unitUser;
            var unitItemDetailInfoData = await m_proxy.GetUnitItemDetailInfoV2(item.subjectId, item.templateId, item.courseId, item.unitId, item.courseCategoryId);

            return unitItemDetailInfoData;
        }

        /// <summary>
        /// 判断Chapter是否完成
        /// </summary>
        /// <param name="unitChapterProgress"></param>
        /// <param name="chapter"></param>
        /// <returns></returns>
        private bool ChapterComplete(UnitChapterProgress unitChapterProgress, MortonUnitChapter chapter)
        {
            // Practice-after-class chapters use the unit-wide OJ or typing status, where 1 means
            // complete, and any other business type throws. All other chapters are complete when
            // their own progress entry is 1.
            if (chapter.itemType == ChapterLearningType.PRACTICE_AFTER_CLASS)
            {
                //这类判断完成的是编程
                switch (chapter.refBusinessType)
                {
                    case RefBusinessType.OJ:
                        return unitChapterProgress.OjInfo.status == 1;
                    case RefBusinessType.TYPING_GAME:
                        return unitChapterProgress.TypingInfo.status == 1;
                    default:
                        throw new Exception($"[LiveReplay] chapter.refBusinessType: {chapter.refBusinessType} current is not support!");
                }
            }
            else if (unitChapterProgress.ChapterComplete(chapter.id) == 1)
            {
                return true;
            }

            return false;
        }


        #endregion

        // PM貌似需要判定一个直播课是否关联Unit
        private bool HasGoLearn()
        {
            // A live counts as linked to a unit according to the class-list mediator's static
            // check on the current class info.
            return LiveClassListMediator.HasGoLearn(m_proxy.CurLiveClassInfo);
        }

        /// <summary>
        /// Reads the unit's liveStreamChapterIgnore flag from the lesson cache without a request.
        /// Callers treat true as "completion not tracked"; a missing course info, level or unit is
        /// logged and returns false.
        /// </summary>
        private bool GetUnitDetailInfoOfLiveStreamChapterIgnore()
        {
            var m_proxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            var m_LessonProxy = (LessonProxy)VeryFacade.Instance.RetrieveProxy("LessonProxy");
            UnitItemMoton m_UnitItemMoton = null;

            List<MortonUnitChapter> chapters = null;
            MortonUnitChapter chapter = null;

            var courseInfo = m_proxy.CurLiveClassInfo.courseInfo;

            if (courseInfo == null)
            {
                Debug.LogError($"[LiveReplay] courseInfo is null");
                return false;
            }

            NormalLessonLevelsModel normal = m_LessonProxy.model.lessonDataCache.GetDetail(courseInfo.subject, courseInfo.courseCategoryId);

            var level = normal?.GetLevelByCourseLevel(courseInfo.templateId, courseInfo.courseLevel);

            if (level == null)
            {
                Debug.LogError($"[LiveReplay] level is null");
                return false;
            }

            LessonLevelUnitData lud = level.GetUnitByUnitSequence(courseInfo.unitSequence);
            if (lud == null)
            {
                Debug.LogError($"[LiveReplay] lud is null");
                return false;
            }

            Debug.Log($"[LiveReplay] lud.unitInfo.liveStreamChapterIgnore: {lud.unitInfo.liveStreamChapterIgnore}");

            Debug.Log(lud.unitInfo.liveStreamChapterIgnore ? $"[LiveReplay] 不计算是否完课" : $"[LiveReplay] 需要计算是否完课");

            return lud.unitInfo.liveStreamChapterIgnore;
        }


        /// <summary>
        /// 请求用户回放是否完成
        /// </summary>
        /// <returns></returns>
        private async VeryFS.Utilities.Async.FSTask<bool> RequestReplayFinishedAsync()
        {
            // Asks the server for the user's live info on this course. The replay counts as
            // finished only when firstFinishTime is above 0; a missing field, an error code, a
            // missing data key or an exception gives false.
            try
            {
                var userId = m_proxy.UserId;
                var courseId = m_proxy.CurLiveClassInfo.courseInfo.classId;
                var unitID = m_proxy.CurLiveClassInfo.courseInfo.unitId;
                var templateId = m_proxy.CurLiveClassInfo.courseInfo.templateId;
                var m_subjectId = m_proxy.CurLiveClassInfo.courseInfo.subject;

                var webApi = WebAPI.Instance;
                await webApi.RequestUserLiveInfoWithLiveInfo(userId, courseId, unitID, templateId, m_subjectId);

                if (webApi.errorCode != 0)
                {
                    Debug.LogError($"[LiveReplay] RequestUserLiveInfoWithLiveInfo with error code: {webApi.errorCode} {webApi.errorMsg}");
                    return false;
                }

                if (webApi.requestedData.ContainsKey("data"))
                {
                    var retJson = webApi.requestedData["data"];
                    Debug.Log($"[LiveReplay] RequestUserLiveInfoWithLiveInfo: " + retJson.ToJson());
                        
                    if(VeryFS.Framework.App.JsonDataExtension.ReadLong(retJson, "firstFinishTime", 0) > 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.Log($"[LiveReplay] RequestUserLiveInfoWithLiveInfo has exception: " + e.Message);
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Button identities for the click tracking event; TrackElementClick maps each to its fixed
        /// name.
        /// </summary>
        private enum TrackEventClickElementStatus
        {
            KeepLearnPopup,
            KeepLearnButton,
            EndLearn,
            Replay,
        }

        /// <summary>
        /// Panel and dialog variants for the show tracking event; None sends nothing.
        /// </summary>
        private enum TrackEventShowElementStatus
        {
            None,
            OnlyLive,
            LiveAndAI,
            OnlyAI,
        }

        /// <summary>
        /// Maps the button to its fixed name, adds the proxy's common properties and sends the
        /// click event. Undefined values are logged and not sent.
        /// </summary>
        private void TrackElementClick(TrackEventClickElementStatus clickEventDef)
        {
            string clickEvent;

            switch (clickEventDef)
            {
                case TrackEventClickElementStatus.KeepLearnPopup:
                    clickEvent = "jxxx_pop";
                    break;
                case TrackEventClickElementStatus.KeepLearnButton:
                    clickEvent = "jxxx_an";
                    break;
                case TrackEventClickElementStatus.EndLearn:
                    clickEvent = "end_xx";
                    break;
                case TrackEventClickElementStatus.Replay:
                    clickEvent = "re_watch";
                    break;
                default:
                    Debug.LogError($"[LiveReplay] UnDefine TrackEventClickElementStatus: {clickEventDef}");
                    return;
            }

            var properties = new Dictionary<string, object>
            {
                ["an_name"] = clickEvent
            };

            m_proxy.FillCommonTrackProperties(properties);

            SensorsDataAPI.Track("hfjxxx_click", properties);
        }

        /// <summary>
        /// Maps the variant to its fixed content name and sends the show event with the common
        /// properties. None and undefined values return without sending.
        /// </summary>
        private void TrackElementShow(TrackEventShowElementStatus showEventDef)
        {
            string showEvent;

            switch (showEventDef)
            {
                case TrackEventShowElementStatus.None:
                    return;
                case TrackEventShowElementStatus.OnlyLive:
                    showEvent = "live";
                    break;
                case TrackEventShowElementStatus.LiveAndAI:
                    showEvent = "live_ai";
                    break;
                case TrackEventShowElementStatus.OnlyAI:
                    showEvent = "jxxx_an";
                    break;
                default:
                    Debug.LogError($"[LiveReplay] UnDefine TrackEventShowElementStatus: {showEventDef}");
                    return;
            }

            var properties = new Dictionary<string, object>
            {
                ["bg_nr"] = showEvent
            };

            m_proxy.FillCommonTrackProperties(properties);

            SensorsDataAPI.Track("hfjxxx_bg", properties);
        }
    }
}

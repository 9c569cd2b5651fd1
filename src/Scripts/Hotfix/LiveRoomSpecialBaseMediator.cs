/*
 * Runs the screen of a live class room as a PureMVC mediator over a FairyGUI view. OnCreate looks
 * up the view's children and wires its buttons. OnRegister takes the LiveClassInfo from its
 * arguments and awaits _connect, which starts the player, joins the rooms and retries the enter
 * request. OnRemove tracks the leave and tears the session down. In between, HandleNotification
 * reacts to live-room events by switching the page controller, the embedded slide browser, the
 * student slots and the device buttons, while message boxes pass through one queue so only one is
 * open at a time. Many branches test for LiveRoomSmallClassBaseMediator and behave differently for
 * it, above all in how leaving works.
 */
using System.Collections.Generic;

using UnityEngine.SceneManagement;
using Common;
using PureMVC.Interfaces;
using Guid = System.Guid;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using System;
using Hetu;
using FairyGUI;
using LitJson;
using SensorsAnalytics;
using UnityEngine;
using Scripts.Hotfix.LiveCourseMorton;
using System.Globalization;
using static Scripts.Hotfix.HotEvents;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Several branches ask whether this instance is a LiveRoomSmallClassBaseMediator; the
    /// protected members (m_controller_state, setControllerState, onIdeSaveResult, quitLiveRoom and
    /// the button helpers at the end) are the ones that type can reach.
    /// </summary>
    public class LiveRoomSpecialBaseMediator : VeryMediator
    {
        /// <summary>
        /// Fetched in OnCreate and read by nearly every handler afterwards for app status, user id,
        /// live class info and the tracking helpers, so OnCreate must have run before any of them.
        /// </summary>
        protected AppProxy mProxy;
        /// <summary>
        /// The local student's record from LivePlayerManager; the device buttons read and flip its
        /// Work, Lock and Mute flags, and _refreshStudentItem compares against it by reference to
        /// mark the self slot.
        /// </summary>
        private LiveStudentData m_self_data;

        /// <summary>
        /// Container the embedded browser is created inside; its visibility follows the browser's
        /// life in _initWeb and _destoryWeb.
        /// </summary>
        private GImage m_webview_container;
        private GLoader3D m_webview_loader;
        /// <summary>
        /// Starting size of the browser container, captured by the delayed timer at the end of
        /// OnCreate and restored by _onUpdateWebPosSize when the screens are not swapped.
        /// </summary>
        private Vector2 m_webview_size;
        private Vector3 m_webview_pos;
        /// <summary>
        /// Child index of the browser container in its parent at capture time, restored together
        /// with the size and position.
        /// </summary>
        private int m_webview_index;
        /// <summary>
        /// Non-null only between _initWeb and _destoryWeb; every wait loop on it rechecks for null
        /// afterwards, which is how closing the slides or a reset stops pending slide work.
        /// </summary>
        private EmbeddedBrowser m_webview;
        /// <summary>
        /// Page state of the whole view. The code sets 0 for the normal live page, 1 for the leave
        /// countdown, 2 for leaving when a valid courseInfo exists, 3 on a network error, 4 while
        /// the teacher is absent and 5 for the small-class room outside a Morton course.
        /// </summary>
        protected Controller m_controller_state;
        /// <summary>
        /// Teacher camera indicator: 0 when the teacher camera is on, 1 when off, 2 while the
        /// teacher is absent (set at registration and on leave).
        /// </summary>
        private Controller m_controller_teacher_camera;
        private Controller m_controller_teacher_state;
        private Controller m_controller_teacher_net;
        private Controller m_controller_mine_net;
        private GLoader m_bg_loader;
        private GLoader m_main_screen;
        /// <summary>
        /// Starting geometry of the main screen, captured with the browser's; _changeScreen hands
        /// it to the sub-screen holder when swapped.
        /// </summary>
        private Vector2 m_screen1_size;
        private Vector3 m_screen1_pos;
        private int m_screen1_index;
        private GComponent m_sub_screen_parent;
        private GLoader m_sub_screen;
        /// <summary>
        /// Starting geometry of the sub-screen holder (teacher.screen2), not of its inner loader,
        /// so swapping moves the whole holder.
        /// </summary>
        private Vector2 m_screen2_size;
        private Vector3 m_screen2_pos;
        private int m_screen2_index;
        private GComponent m_self_screen;
        /// <summary>
        /// The four slots pc_student1..pc_student4; slot i shows
        /// LivePlayerManager.GetStudentData(i) for the current page, and the slot count is what
        /// page and index checks compare against.
        /// </summary>
        private List<GComponent> m_student_screens = new List<GComponent>();
        private GButton m_btn_back;
        private GButton m_btn_leave;
        private GTextField m_text_leave;
        private GImage m_mic_sound;
        private GImage m_mic_sound_teacher;
        private GComponent m_tips_box;
        private GLabel m_device_box;
        private GComponent m_quality_box;
        private GComponent m_toast_tips;
        private GTextField m_text_toast;
        private GTextField m_text_live_time;
        /// <summary>
        /// Set when EVENT_LIVE_ROOM_TEACHER_STATE reports a non-zero state and cleared by the next
        /// zero state; enableMortonCourse reads it to pick state 4 over 5.
        /// </summary>
        private bool m_teacher_leave = false;
        /// <summary>
        /// When true, _changeScreen swaps main screen and sub-screen holder, and
        /// _onUpdateWebPosSize puts the browser into the sub-screen slot.
        /// </summary>
        private bool m_is_change_screen;
        /// <summary>
        /// True from OnRegister until OnRemove; async paths recheck it after their awaits so work
        /// started before removal stops instead of touching a torn-down room.
        /// </summary>
        private bool m_is_visible;
        private float m_enter_live_time = 0;
        /// <summary>
        /// Set at the start of each _connect; _trackLeaveLog divides freeze totals by the time
        /// since this, so a reconnect restarts the base of those percentages.
        /// </summary>
        private float m_live_connect_time = 0;
        /// <summary>
        /// Set only on Android; it keeps the phone back button visible and makes _onWebLoaded
        /// unswap the screens and close overlay UI once the page has loaded.
        /// </summary>
        private bool m_force_web_view = false;
        /// <summary>
        /// Leave reason for _trackLeaveLog: 0 is reported as live_end (leave button, countdown,
        /// ExitLive) and 1 as pop_exit (confirmed exit prompt).
        /// </summary>
        private int m_quite_mode = 0;
        /// <summary>
        /// One timestamp shared by the camera and microphone buttons, so a click on either within
        /// one second of the last accepted click on either is refused.
        /// </summary>
        private float m_click_time = 0;
        /// <summary>
        /// True while waitSavingIDE waits for the IDE to save; back handlers refuse to act while it
        /// is set, and onIdeSaveResult clears it before quitting so only one quit runs.
        /// </summary>
        protected bool m_wait_ide_saving_result = false;

        /// <summary>
        /// Progress of the embedded page in WebState values, 0 after _destoryWeb; the slide handler
        /// polls it to learn that loadPPT finished via OnPPTLoaded or that the browser was torn
        /// down.
        /// </summary>
        private int m_web_state = 0;
        private float m_web_load_time = 0;
        /// <summary>
        /// Queue of message boxes that arrived while another was open, in arrival order; entries
        /// with the same text are not queued twice, and _checkHasTips replays the oldest when a box
        /// closes.
        /// </summary>
        private List<LiveRoomTipsData> m_tips_data = new List<LiveRoomTipsData>();
        /// <summary>
        /// True while a box from EVENT_LIVE_ROOM_TIPS or _requestOpenDevice is open; tips that
        /// arrive meanwhile are queued instead of shown.
        /// </summary>
        private bool m_tips_show = false;
        /// <summary>
        /// Overlay objects that _clearInWebUI hides and announces as closed before emptying the
        /// list.
        /// </summary>
        private List<GObject> m_show_inweb_ui = new List<GObject>();

        /// <summary>
        /// Last value of EVENT_LIVE_ROOM_MAIN_SCREEN; while true the browser stays hidden,
        /// including right after a new page finishes loading.
        /// </summary>
        private bool m_main_screen_visible = false;
        /// <summary>
        /// Static, so shared by all instances of this type and its subclasses; it decides whether a
        /// message box is bracketed by BeginCaptureWebView and EndCaptureWebView.
        /// </summary>
        public static bool m_webview_visible = false;
        /// <summary>
        /// Cause code from the last EVENT_LIVE_ROOM_NET_ERROR body, 0 when the body is null,
        /// reported again as causes when the user presses refresh.
        /// </summary>
        private int m_net_error_type = 0;

        /// <summary>
        /// Number of toast timers still counting; the toast hides when it reaches zero.
        /// </summary>
        private int m_toast_count = 0;
        /// <summary>
        /// Text of the box now open, used to drop repeats of it while it is showing.
        /// </summary>
        private string m_cur_tips;
        /// <summary>
        /// Slide URL last passed to loadPPT; an equal URL skips the reload and only plays the
        /// animation step.
        /// </summary>
        private string m_cur_ppt_url;
        /// <summary>
        /// Pending hide timer of the toast; _showToastTips cancels it before starting a new one.
        /// </summary>
        private FSTimer m_toast_timer;
        #region Mediator
        /// <summary>
        /// Returned by ListNotificationInterests; PureMVC only delivers listed names, so a new case
        /// in HandleNotification needs its name added here.
        /// </summary>
        private static readonly string[] notificationInterests = new string[] {
            EVENT_LIVE_ROOM_TOGGLE_WINDOW,
            EVENT_LIVE_ROOM_OPEN_PPT0,
            EVENT_LIVE_ROOM_OPEN_PPT1,
            EVENT_LIVE_ROOM_ClOSE_PPT,
            EVENT_LIVE_ROOM_UPDATE_WHITEBOARD,
            EVENT_LIVE_ROOM_LEAVE,
            EVENT_LIVE_ROOM_ENTER,
            EVENT_LIVE_ROOM_MAIN_SCREEN,
            EVENT_LIVE_ROOM_CAMERA,
            EVENT_LIVE_ROOM_TEACHER_STATE,
            EVENT_LIVE_ROOM_NET_ERROR,
            EVENT_LIVE_ROOM_NET_ERROR_REFRESH,
            EVENT_LIVE_ROOM_EMPTY,
            EVENT_LIVE_ROOM_QUIT,
            NotificationConst.APP_STATE_PAUSE,
            EVENT_LIVE_ROOM_UPDATE_STUDENT,
            EVENT_LIVE_ROOM_UPDATE_STATE,
            EVENT_LIVE_ROOM_TIPS,
            EVENT_LIVE_ROOM_TOAST_TIPS,
            EVENT_LIVE_ROOM_UPDATE_DEVICE,
            EVENT_LIVE_ROOM_REMOTE_MIC_VOLUME,
            EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME,
            EVENT_LIVE_ROOM_TEACHER_MIC_VOLUME,
            EVENT_LIVE_ROOM_UPDATE_TEACHER_NET_STATE,
            EVENT_LIVE_ROOM_TEACHER_MIC_STATE,
            EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE,
            EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME,
            EVT_PYTHON_SOFT_IDE_WEB_LOADED,
            EVENT_LIVE_ROOM_PRAISE_UPDATE,
            EVT_LIVE_COURSE_START_QUIZ,
            EVT_QUICK_HAND_UP_STATUS_CHANGE,
            EVT_STUDENT_PARTAKE_HAND_UP,
            EVT_QUICK_HAND_UP_STUDENT_LIST_CHANGE
        };

        public override string MediatorName { get { return "LiveRoomSpecialBaseMediator"; } }

        /// <summary>
        /// Assigned from args[0] in OnRegister and null until then; the quality, camera, mic,
        /// net-error and leave handlers read liveId or courseInfo from it without a null check.
        /// </summary>
        protected LiveClassInfo m_live_info { get; private set; }
        /// <summary>
        /// Runs once for the view: resolves children by name or path and attaches handlers. The
        /// handlers only capture fields, so they read whatever state is current when clicked.
        /// </summary>
        public override void OnCreate() {
            HotLog.LogTrack(MediatorName, "OnCreate");
            m_self_data = LivePlayerManager.Instance.SelfStudentData;
            // Android forces the browser path, which drives the phone back button and the reset in
            // _onWebLoaded.
            if (UnityEngine.Application.platform == RuntimePlatform.Android) {
                m_force_web_view = true;
            }
            mProxy = Facade.RetrieveProxy(AppProxy.NAME) as AppProxy;
			m_bg_loader = ViewComponent.GetChild("bgLoader").asLoader;
            // Low-memory devices get the reduced background texture.
            if (DeviceInfo.LowMemoryDevice)
                m_bg_loader.url = "texture/background/12_low.png";
            else
                m_bg_loader.url = "texture/background/12.png";

			m_webview_container = ViewComponent.GetChild("web_view").asImage;
			m_webview_loader = ViewComponent.GetChild("web_loader").asLoader3D;
			m_controller_state = ViewComponent.GetController("state");
			m_controller_teacher_camera = ViewComponent.GetChild("teacher").asCom.GetController("camera_state");
			m_controller_teacher_state = ViewComponent.GetController("teacher_state");
			m_main_screen = ViewComponent.GetChild("screen1").asLoader;
            m_sub_screen_parent = ViewComponent.GetChildByPath("teacher.screen2").asCom;
            m_sub_screen = ViewComponent.GetChildByPath("teacher.screen2.screen2").asLoader;
            m_mic_sound_teacher = ViewComponent.GetChildByPath("teacher.sound").asImage;
            m_btn_back = ViewComponent.GetChild("btnNavBack").asButton;
            // Both back buttons share this flow: refuse while an IDE save is pending, then drop
            // queued and open boxes so the exit prompt is shown at once instead of being queued
            // behind them. Confirming records the leave as mode 1 (pop_exit) before navigating.
            m_btn_back.onClick.Add(() => {
                if (m_wait_ide_saving_result)
                {
                    Facade.ShowHint("正在等待IDE保存结束");
                    return;
                }
                Action onConfirm = () => {
                    m_quite_mode = 1;
                    mProxy.ResetLiveOverGoBtcLessonData();
                    _navigateBack();
                };
                m_tips_data.Clear();
                m_tips_show = false;
                UIMsgBox.WindowInstance?.Hide();
                // Follows the EVENT_LIVE_ROOM_TIPS layout [text, action on OK, first button,
                // second button]; a non-empty second button makes an OK/Cancel box.
                VeryFacade.Instance.SendNotificationImmediately(EVENT_LIVE_ROOM_TIPS, new object[] { "是否退出直播间？", onConfirm, "确定", "取消" });
            });
            // Phone back button with the same flow as btnNavBack; it stays visible only when
            // m_force_web_view is set.
            var btn_back = ViewComponent.GetChild("btnNavBackPhone").asGraph;
            btn_back.onClick.Add(() => {
                if (m_wait_ide_saving_result)
                {
                    Facade.ShowHint("正在等待IDE保存结束");
                    return;
                }
                Action onConfirm = () => {
                    m_quite_mode = 1;
                    mProxy.ResetLiveOverGoBtcLessonData();
                    _navigateBack();
                };
                m_tips_data.Clear();
                m_tips_show = false;
                UIMsgBox.WindowInstance?.Hide();
                VeryFacade.Instance.SendNotificationImmediately(EVENT_LIVE_ROOM_TIPS, new object[] { "是否退出直播间？", onConfirm, "确定", "取消" });
            });
            if (!m_force_web_view)
                btn_back.visible = false;
            var btn_learn = ViewComponent.GetChild("btnGotoLearn").asButton;
            btn_learn.onClick.Add(GoLearnBtnClicked);
            
            var btn_refresh = ViewComponent.GetChild("btnRefreshNet").asButton;
            btn_refresh.onClick.Add(() => {
                _onRefreshBtnClick();
            });
            var btn_copy = ViewComponent.GetChild("btnCopyLink").asButton;
            // Opens the live link externally only when one exists; otherwise the click does
            // nothing.
            btn_copy.onClick.Add(() => {
                if(m_live_info != null && !string.IsNullOrEmpty(m_live_info.liveUrl)) UnityEngine.Application.OpenURL(m_live_info.liveUrl);
            });

			m_text_leave = ViewComponent.GetChild("leave2").asTextField;
			m_btn_leave = ViewComponent.GetChild("btnLeaveLive").asButton;
			// Leave button on the countdown page: leaves as mode 0 (live_end) without a prompt.
			m_btn_leave.onClick.Add(() => {
				m_quite_mode = 0;
				_navigateBack();
			});

			m_controller_mine_net = ViewComponent.GetController("mine_net_state");
			m_controller_teacher_net = ViewComponent.GetChild("teacher").asCom.GetController("teacher_net_state");

			m_text_live_time = ViewComponent.GetChild("live_time").asTextField;
            var btnHelp = ViewComponent.GetChild("btnHelp").asButton;
            // Toggles the device help box and broadcasts its new visibility with the box itself;
            // this mediator's own handler ignores EVENT_LIVE_ROOM_TOGGLE_WINDOW, so the broadcast
            // is only for other listeners.
            btnHelp.onClick.Add(() => {
                m_device_box.visible = !m_device_box.visible;
                Facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { m_device_box.visible, m_device_box });
            });
            var btnSwitch = ViewComponent.GetChild("btnChangeQuality").asButton;
            // Opens the quality chooser and sets the button's state controller to 1; each close
            // path below puts it back to 0.
            btnSwitch.onClick.Add(() => {
                m_quality_box.visible = true;
                ViewComponent.GetChild("btnChangeQuality").asButton.GetController("state").selectedIndex = 1;
                Facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { true, m_quality_box });
            });
            
            m_quality_box = ViewComponent.GetChild("liveBoxQualty").asCom;
            m_quality_box.visible = false;
            GGraph bg = m_quality_box.GetChild("bgclick").asGraph;
            // Tapping the backdrop closes the chooser without changing the mode.
            bg.onClick.Add(() => {
                m_quality_box.visible = false;
                ViewComponent.GetChild("btnChangeQuality").asButton.GetController("state").selectedIndex = 0;
                Facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { false, m_quality_box });
            });
            // index0 is normal mode: unmute all video streams, relabel the button, close the
            // chooser, toast and track audio_mode → normal_mode. The tracked current_mode is fixed
            // here, so picking the mode already active still records this switch.
            m_quality_box.GetChild("index0").asButton.onClick.Add(() => {
                LivePlayerManager.Instance.MuteAllVideoStreams(false);
                ViewComponent.GetChildByPath("btnChangeQuality.title").asTextField.text = "正常模式";
                m_quality_box.visible = false;
                ViewComponent.GetChild("btnChangeQuality").asButton.GetController("state").selectedIndex = 0;
                Facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { false, m_quality_box });
                _showToastTips("正常模式可以观看所有视频画面");

                JsonData track_data = new JsonData();
                track_data["liveId"] = m_live_info.liveId;
                track_data["current_mode"] = "audio_mode";
                track_data["after_mode"] = "normal_mode";
                track_data["live_type"] = "stove_class_live";
                mProxy.TrackSensorsEvent("u3d_live_mode_switch", track_data);
            });
            // index1 is audio mode: mute all video streams, so teacher and student video stop
            // showing, then the same close, toast and tracking steps with the modes reversed.
            m_quality_box.GetChild("index1").asButton.onClick.Add(() => {
                LivePlayerManager.Instance.MuteAllVideoStreams(true);
                ViewComponent.GetChildByPath("btnChangeQuality.title").asTextField.text = "音频模式";
                m_quality_box.visible = false;
                ViewComponent.GetChild("btnChangeQuality").asButton.GetController("state").selectedIndex = 0;
                Facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { false, m_quality_box });
                _showToastTips("音频模式下不展示老师及同学视频画面哦~");

                JsonData track_data = new JsonData();
                track_data["liveId"] = m_live_info.liveId;
                track_data["current_mode"] = "normal_mode";
                track_data["after_mode"] = "audio_mode";
                track_data["live_type"] = "stove_class_live";
                mProxy.TrackSensorsEvent("u3d_live_mode_switch", track_data);
            });
            // Shared toast; hidden until _showToastTips sets its text and starts the hide timer.
            m_toast_tips = ViewComponent.GetChild("toastTips").asCom;
            m_toast_tips.visible = false;
            m_text_toast = m_toast_tips.GetChild("title").asTextField;

            // Class info box, opened by OnRegister once arguments arrive; its close button and its
            // backdrop both hide it and announce the change.
            m_tips_box = ViewComponent.GetChild("liveBoxTips").asCom;
            m_tips_box.visible = false;
            m_tips_box.GetChild("closeBtn").asButton.onClick.Add(() => {
                m_tips_box.visible = false;
                Facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { false, m_tips_box });
            });
            bg = m_tips_box.GetChild("bgclick").asGraph;
            bg.onClick.Add(() => {
                m_tips_box.visible = false;
                Facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { false, m_tips_box });
            });
            
            // Device help box toggled by btnHelp; its close button hides it and announces the
            // change.
            m_device_box = ViewComponent.GetChild("liveBoxDevice").asLabel;
            m_device_box.visible = false;
            m_device_box.GetChild("closeBtn").asButton.onClick.Add(() => {
                m_device_box.visible = false;
                Facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { false, m_device_box });
            });
            // Speaker toggle flips CurSound between 0 and 100 and applies it; with no working
            // speaker it only toasts. _updateBottomSoundState then maps 0 to button state 2 and
            // 100 to state 0.
            var sound = ViewComponent.GetChild("btnSound").asButton;
            var soundbg =  sound.GetChild("bg").asGraph;
            soundbg.onClick.Add(() => {
                if (!m_self_data.SoundWork) {
                    _showToastTips("没有找到扬声器设备！");
                    return;
                }
                if(LivePlayerManager.Instance.CurSound == 0) {
                    LivePlayerManager.Instance.CurSound = 100;
                    _showToastTips("扬声器开启");
                } else {
                    LivePlayerManager.Instance.CurSound = 0;
                    _showToastTips("扬声器关闭");
                }
                _updateBottomSoundState();
                LivePlayerManager.Instance.AdjustVolume(LivePlayerManager.Instance.CurSound);
            });
            // The popup arrow opens the device window with selector 0 for the speaker; the camera
            // arrow passes 1 and the mic arrow 2.
            var soundow = sound.GetChild("popup").asGraph;
            soundow.onClick.Add(() => {
                if (!m_self_data.SoundWork) {
                    _showToastTips("没有找到扬声器设备！");
                    return;
                }

                VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main", new object[] { 0, ViewComponent.GetChild("btnSound").asButton });
            });
            var camera = ViewComponent.GetChild("btnCamera").asButton;
            var camerabg = camera.GetChild("bg").asGraph;
            camerabg.onClick.Add(() => { 
                // Shared throttle: an accepted click at t=10.0 sets m_click_time, and a camera or
                // mic click at t=10.6 is refused with a toast because 0.6 < 1.0.
                if(Time.realtimeSinceStartup - m_click_time < 1.0f) {
                    _showToastTips("不要快速点击哦~");
                    return;
                }
                m_click_time = Time.realtimeSinceStartup;
                // No working camera: toast, track a no_permissions click and stop.
                if (!m_self_data.VideoWork) {
                    _cameraJump();

                    JsonData track_data = new JsonData();
                    track_data["liveId"] = m_live_info.liveId;
                    track_data["uid"] = mProxy.UserId;
                    track_data["live_type"] = "stove_class_live";
                    track_data["page"] = "live_room_page";
                    track_data["status"] = "no_permissions";
                    mProxy.TrackSensorsEvent("u3d_live_camera_click", track_data);
                    return;
                }
                // The class-wide static AllVideoLock refuses before the student's own lock is
                // considered.
                if(LiveStudentData.AllVideoLock) {
                    _showToastTips("老师已开启全员摄像头关闭，不能打开！");
                    return;
                }
                // Student lock: clear the mute flag and ask the teacher for permission instead of
                // switching the device.
                if(m_self_data.VideoLock) {
                    m_self_data.VideoMute = false;
                    _requestOpenDevice("video");
                } else {
                    // Unlocked: flip the mute flag, let the player apply it, refresh the button,
                    // recheck whether local video should run, then track start or end.
                    m_self_data.VideoMute = !m_self_data.VideoMute;
                    LivePlayerManager.Instance.OnCameraSwitch();
                    if(m_self_data.VideoMute) {
                        _showToastTips("摄像头关闭");
                    } else {
                        _showToastTips("摄像头开启");
                    }
                    _updateBottomVideoState();
                    LivePlayerManager.Instance.CheckSelfVideoEnable();
                
                    if (m_self_data.VideoMute)
                    {
                        Dictionary<String, object> properties = mProxy.BuildLiveTrackProperties();
                        properties["end_type"] = "self_end";
                        mProxy.FillCommonTrackProperties(properties);
                        SensorsDataAPI.Track("coding_live_camera_end", properties);
                    }
                    else
                    {
                        Dictionary<String, object> properties = mProxy.BuildLiveTrackProperties();
                        mProxy.FillCommonTrackProperties(properties);
                        SensorsDataAPI.Track("coding_live_camera_start", properties);
                    }
                }
            });
            // The camera arrow only opens the device window when the camera works; otherwise it
            // shows the same missing-device toast as the button.
            var cameraow = camera.GetChild("popup").asGraph;
            cameraow.onClick.Add(() => {
                if(!m_self_data.VideoWork) {
                    _cameraJump();
                    return;
                }
                VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main", new object[] { 1, ViewComponent.GetChild("btnCamera").asButton });
            });
            var mic = ViewComponent.GetChild("btnMic").asButton;
            var micbg = mic.GetChild("bg").asGraph;
            // Mic button follows the camera flow with AudioWork, AudioLock and AudioMute, sharing
            // the same one-second throttle.
            micbg.onClick.Add(() => {
                if(Time.realtimeSinceStartup - m_click_time < 1.0f) {
                    _showToastTips("不要快速点击哦~");
                    return;
                }
                m_click_time = Time.realtimeSinceStartup;
                
                if (!m_self_data.AudioWork) {
                    _micJump();
                    
                    JsonData track_data = new JsonData();
                    track_data["liveId"] = m_live_info.liveId;
                    track_data["uid"] = mProxy.UserId;
                    track_data["live_type"] = "stove_class_live";
                    track_data["page"] = "live_room_page";
                    track_data["status"] = "no_permissions";
                    mProxy.TrackSensorsEvent("u3d_live_mic_click", track_data);
                    return;
                }

                if(m_self_data.AudioLock) {
                    m_self_data.AudioMute = false;
                    _requestOpenDevice("audio");
                } else {
                    m_self_data.AudioMute = !m_self_data.AudioMute;
                    LivePlayerManager.Instance.OnMicSwitch();
                    if(m_self_data.AudioMute) {
                        _showToastTips("麦克风关闭");
                        // Muting clears the level bar at once; after that the local volume handler
                        // keeps it at zero while muted.
                        m_mic_sound.fillAmount = 0;
                    }  else  {
                        _showToastTips("麦克风开启");
                    }
                    _updateBottomAudioState();
                    LivePlayerManager.Instance.CheckSelfAudioEnable();
                    // Broadcasting the self data makes HandleNotification refresh the self slot's
                    // audio icon.
                    VeryFacade.Instance.SendNotificationImmediately(EVENT_LIVE_ROOM_UPDATE_STUDENT, m_self_data);

                    if (m_self_data.AudioMute)
                    {
                        Dictionary<String, object> properties = mProxy.BuildLiveTrackProperties();
                        properties["end_type"] = "self_end";
                        SensorsDataAPI.Track("coding_live_mic_end", properties);
                    }
                    else
                    {
                        Dictionary<String, object> properties = mProxy.BuildLiveTrackProperties();
                        SensorsDataAPI.Track("coding_live_mic_start", properties);
                    }
                }
            });
            var micow = mic.GetChild("popup").asGraph;
            // The mic arrow only opens the device window when the microphone works; otherwise it
            // shows the missing-device toast.
            micow.onClick.Add(() => {
                if(!m_self_data.AudioWork) {
                    _micJump();
                    return;
                }
                VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main", new object[] { 2, ViewComponent.GetChild("btnMic").asButton });
            });

            m_mic_sound = ViewComponent.GetChild("btnMic").asButton.GetChild("sound").asImage;

            // Captures the starting geometry of the browser container, main screen and sub-screen
            // holder a short delay after creation. _changeScreen and _onUpdateWebPosSize only ever
            // move these objects to the saved values, so the capture has to happen before any
            // swap.
            FSTimer.Create(50, (_) =>{
                m_webview_size = m_webview_container.size;
                m_webview_pos = m_webview_container.position;
                m_webview_index = m_webview_container.parent.GetChildIndex(m_webview_container);

                m_screen1_size = m_main_screen.size;
                m_screen1_pos = m_main_screen.position;
                m_screen1_index = m_main_screen.parent.GetChildIndex(m_main_screen);
                
                m_screen2_size = m_sub_screen_parent.size;
                m_screen2_pos = m_sub_screen_parent.position;
                m_screen2_index = m_sub_screen_parent.parent.GetChildIndex(m_sub_screen_parent);
            });

            m_self_screen = ViewComponent.GetChild("pc_student_self").asCom;
            // Page arrows move the student page by one step; their enabled and grayed state is
            // recomputed in the full-page branch of EVENT_LIVE_ROOM_UPDATE_STUDENT.
            ViewComponent.GetChild("student_last").asButton.onClick.Add(() => {
                LivePlayerManager.Instance.TurnStudentPage(-1);
            });
            ViewComponent.GetChild("student_next").asButton.onClick.Add(() => {
                LivePlayerManager.Instance.TurnStudentPage(1);
            });

            // Cleared first so the list holds pc_student1..pc_student4 in slot order, matching
            // GetStudentData(0..3).
            m_student_screens.Clear();
            for (int i = 1; i<= 4; i++) {
                m_student_screens.Add(ViewComponent.GetChild($"pc_student{i}").asCom);
            }

            ViewComponent.GetChild("btnChat").onClick.Add(() => {
                Facade.SendNotification(EVENT_LIVE_ROOM_SHOWPOPUPCHATLIST, null);
            });
        }

        /// <summary>
        /// async void, so exceptions from _connect end in the catch below instead of reaching the
        /// caller. The update hook and status are set before any await; the view starts in the
        /// teacher-absent state (4) with camera indicator 2 and every slot empty, and a connection
        /// only starts when args[0] is given.
        /// </summary>
        public override async void OnRegister(object[] args) {
            try {
                AppModule.onUpdate += _onUpdate;
                if((this as LiveRoomSmallClassBaseMediator) == null) NavigateUICommand.RemoveLastView();

                HotLog.LogTrack(MediatorName, "OnRegister");
                base.OnRegister(args);
                mProxy.Status = AppStatus.LivingClass;
                // Hands the main-screen loader to the multi-window helper together with the
                // proxy's current class info.
                MortonMultiWindowUtils.SetSubwindowTeacherLiveScreen(mProxy.CurLiveClassInfo, m_main_screen);

                m_bg_loader.visible = true;
                setControllerState(4);
                m_controller_teacher_camera.selectedIndex = 2;
                m_webview_container.visible = false;
                m_is_visible = true;
                // Syncs the chooser index and button label with the player's MuteAllVideoStream so
                // they show the mode already in effect.
                if (LivePlayerManager.Instance.MuteAllVideoStream ) {
                    m_quality_box.GetController("index").selectedIndex = 1;
                    ViewComponent.GetChildByPath("btnChangeQuality.title").asTextField.text = "音频模式";
                } else {
                    m_quality_box.GetController("index").selectedIndex = 0;
                    ViewComponent.GetChildByPath("btnChangeQuality.title").asTextField.text = "正常模式";
                }
                // A zero base makes the first _onUpdate after registration redraw the clock at
                // once.
                m_last_update_time = 0;

                m_mic_sound.fillAmount = 0;
                m_mic_sound_teacher.fillAmount = 0;
                _updateBottomSoundState();
                _updateBottomVideoState();
                _updateBottomAudioState();
                ViewComponent.GetChild("btnChangeQuality").asButton.GetController("state").selectedIndex = 0;
                if (LivePlayerManager.Instance.MuteAllVideoStream) {
                    ViewComponent.GetChildByPath("btnChangeQuality.title").asTextField.text = "音频模式";
                } else {
                    ViewComponent.GetChildByPath("btnChangeQuality.title").asTextField.text = "正常模式";
                }
                // Passing null puts each slot in its empty state; real students arrive through
                // EVENT_LIVE_ROOM_UPDATE_STUDENT.
                _refreshStudentItem(m_self_screen, null);
                for(int i = 0; i < m_student_screens.Count; i++) {
                    _refreshStudentItem(m_student_screens[i], null);
                }
                // Without arguments the room stays in state 4 with no connection.
                if (args != null && args.Length > 0) {
                    m_tips_box.visible = true;
                    Facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { true, m_tips_box });
                    m_live_info = args[0] as LiveClassInfo;
                    LivePlayerManager.Instance.CurLiveClassInfo = m_live_info;
                    Debug.LogFormat("当前直播数据 {0}", m_live_info);
                    ViewComponent.GetChildByPath("teacher.name").asTextField.text = m_live_info.nickName;
                    ViewComponent.GetChild("title").asTextField.text = m_live_info.liveName;
                    // Parsed only when present, with a yyyy.MM.dd HH:mm:ss pattern; _onUpdate
                    // shows the time elapsed since it.
                    if(!string.IsNullOrEmpty(m_live_info.stime)) {
                        DateTimeFormatInfo dtformat = new DateTimeFormatInfo();
                        dtformat.ShortDatePattern = "yyyy.MM.dd HH:mm:ss";
                        m_live_start_time = Convert.ToDateTime(m_live_info.stime,dtformat);
                    }
                    if (m_live_info.isPreSmallClassLive) {
                        IMHelper.Instance.Destroy();
                    }
                    
                    // If OnRemove runs during this await, m_is_visible is false and the rest,
                    // enter tracking included, is skipped.
                    await _connect();

                    if (!m_is_visible) return;
                    m_enter_live_time = Time.realtimeSinceStartup;
                    m_wait_ide_saving_result = false;
                    Debug.LogFormat("liveroomspecial OnRegister end");
                    
                    _trackEnterLog();
                }
            } catch(Exception e) {
                Debug.LogErrorFormat("liveroomspecial OnRegister error {0} {1}", e.ToString(), e.StackTrace);
            }
        }

        /// <summary>
        /// Leave tracking runs first, before _reset calls LivePlayerManager.UnInit. The rest closes
        /// dialogs, unhooks the update, drops the tip queue and clears the flags, the static
        /// m_webview_visible included.
        /// </summary>
        public override void OnRemove() {

            HotLog.LogTrack(MediatorName, "OnRemove");
            _trackLeaveLog();

            mProxy.CurLiveClassInfo = null;

            UIMsgBox.WindowInstance?.Hide();
            GRoot.inst.CloseModalWait();

            AppModule.onUpdate -= _onUpdate;
            m_tips_data.Clear();
            m_tips_show = false;
            m_cur_tips = string.Empty;

            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                VeryFS.Framework.Runtime.Utils.SetResolution(0.75f);
            // Clearing m_is_visible is what stops pending awaits in OnRegister, _connect and the
            // leave countdown from continuing.
            m_is_visible = false;
            m_teacher_leave = false;
            m_webview_visible = false;
            m_main_screen_visible = false;
            m_controller_teacher_state.selectedIndex = 0;
            _reset();
            mProxy.ClearRealTimeLiveData();
            mProxy.SetLastLiveRequestTime(int.MinValue + 1);

            // Cancelling the pending timer and zeroing the count keeps a toast from this session
            // from hiding or counting against the next one.
            if (m_toast_timer != null) m_toast_timer.Cancel();
            m_toast_timer = null;
            m_toast_tips.visible = false;
            m_toast_count = 0;
            m_wait_ide_saving_result = false;
            Facade.SendNotification(EVENT_LIVE_ROOM_HIDEPOPUPCHAT, true); 
            Facade.SendNotification(EVENT_QUESTION_STATE, 1);
            base.OnRemove();
        }

        /// <summary>
        /// Maps EnterLiveMode 0, 1, 2 to source popup, list, course; any other value sends no
        /// source. enter_take_time is seconds since mProxy.EnterLiveTime: entering at 100.0 and
        /// tracking at 103.5 gives 3.5. Errors are logged, not thrown.
        /// </summary>
        private void _trackEnterLog()
        {
            try
            {
                Dictionary<String, object> properties = mProxy.BuildLiveTrackProperties();
                if (mProxy.EnterLiveMode == 0) {
                    properties["source"] = "popup";
                } else if (mProxy.EnterLiveMode == 1) {
                    properties["source"] = "list";
                } else if (mProxy.EnterLiveMode == 2) {
                    properties["source"] = "course";
                }
                properties["enter_take_time"] = Time.realtimeSinceStartup - mProxy.EnterLiveTime;
                DeviceStateHelper.FillMicAndCamState(properties);
                SensorsDataAPI.Track("coding_live_enter", properties);
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("send _trackEnterLog track error {0}", e.ToString());
            }
        }

        /// <summary>
        /// Sends nothing when LiveReport is null. Each stuck value is freeze time over session time
        /// as a percent rounded to two places, so 3 frozen against a liveTime of 240 gives the
        /// string 1.25%. end_type comes from m_quite_mode.
        /// </summary>
        private void _trackLeaveLog()
        {
            try
            {
                // Measured from the last _connect, so after a reconnect the percentages cover only
                // the time since it.
                float liveTime = Time.realtimeSinceStartup - m_live_connect_time;
                if (LivePlayerManager.Instance.LiveReport != null)
                {
                    LivePlayerManager.Instance.LiveReport.OnLiveEnd();
                    Dictionary<String, object> properties = mProxy.BuildLiveTrackProperties();
                    properties["end_type"] = m_quite_mode == 0 ? "live_end" : "pop_exit";
                    properties["coding_live_open_mic_start"] = LivePlayerManager.Instance.LiveReport.OpenMicTime;
                    properties["coding_live_speak_start"] = LivePlayerManager.Instance.LiveReport.SpeakTime;
                    properties["coding_live_audio_stuck_teacher"] = String.Format("{0}%", Math.Round(LivePlayerManager.Instance.LiveReport.TeacherAudioTotalFrozenTime / liveTime * 100, 2));
                    properties["coding_live_video_stuck_teacher"] = String.Format("{0}%", Math.Round(LivePlayerManager.Instance.LiveReport.TeacherVideoTotalFrozenTime / liveTime * 100, 2));
                    properties["coding_live_audio_stuck_student"] = String.Format("{0}%", Math.Round(LivePlayerManager.Instance.LiveReport.GetStudentAudioTotalFrozenTime() / liveTime * 100, 2));
                    properties["coding_live_video_stuck_student"] = String.Format("{0}%", Math.Round(LivePlayerManager.Instance.LiveReport.GetStudentVideoTotalFrozenTime() / liveTime * 100, 2));
                    Debug.LogFormat("coding_live_leave SpeakTime {0}", LivePlayerManager.Instance.LiveReport.SpeakTime);
                    Debug.LogFormat("coding_live_leave teacher {0} {1} {2}", liveTime, LivePlayerManager.Instance.LiveReport.TeacherAudioTotalFrozenTime, properties["coding_live_audio_stuck_teacher"]);
                    Debug.LogFormat("coding_live_leave student {0} {1} {2}", liveTime, LivePlayerManager.Instance.LiveReport.GetStudentAudioTotalFrozenTime(), properties["coding_live_audio_stuck_student"]);
                    SensorsDataAPI.Track("coding_live_leave", properties);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("send _trackLeaveLog track error {0}", e.ToString());
            }
        }
        /// <summary>
        /// Hides the info and device boxes, unswaps the screens, drops both textures, destroys the
        /// browser and uninitialises the player. Used on leave, network error, empty room and
        /// removal; only a new _connect brings video back.
        /// </summary>
        private void _reset() {
            m_tips_box.visible = false;
            m_device_box.visible = false;
            m_is_change_screen = false;
            m_main_screen.texture = null;
            m_sub_screen.texture = null;
            _destoryWeb();
            LivePlayerManager.Instance.UnInit();
        }
        /// <summary>
        /// Connects in a fixed order: pause, init the player and check devices, send ENTER, bind
        /// video surfaces, retry ENTER, join the RTC room, connect messaging and join its rooms.
        /// Each m_is_visible check returns early, so the reconnect success event goes out only when
        /// every step ran.
        /// </summary>
        private async FSTask _connect(bool _reconnect = false) {
            if(_reconnect)
                VeryFacade.Instance.SendNotification(EVENT_LIVE_ROOM_BEGIN_RECONNECT);
            
            LivePlayerManager.Instance.CurLiveClassInfo = m_live_info;
            
            await FSTask.Delay(200);
            if(!m_is_visible) return;
            m_tips_data.Clear();
            m_tips_show = false;
            m_live_connect_time = Time.realtimeSinceStartup;
            LivePlayerManager.Instance.InitAll(eLivePlayerType.eLivePlayerTypeSpecial);
            LivePlayerManager.Instance.CheckDeviceWork();
            VeryFacade.Instance.SendNotificationImmediately(EVENT_LIVE_ROOM_UPDATE_DEVICE);
            // ENTER payload carries the local device flags as 0 or 1; videoSwitch mirrors
            // videoMute.
            var sLiveMsgData = new JsonData();
            sLiveMsgData["status"] = "ENTER";
            sLiveMsgData["audioMute"] = m_self_data.AudioMute ? (int)1 : (int)0;
            sLiveMsgData["videoMute"] = m_self_data.VideoMute ? (int)1 : (int)0;
            sLiveMsgData["audioWork"] = m_self_data.AudioWork ? (int)1 : (int)0;
            sLiveMsgData["videoWork"] = m_self_data.VideoWork ? (int)1 : (int)0;
            sLiveMsgData["videoSwitch"] = m_self_data.VideoMute ? (int)1 : (int)0;
            sLiveMsgData["deviceUniqueIdentifier"] = SystemInfo.deviceUniqueIdentifier;
            LivePlayerManager.Instance.SendLiveMsg(ConversationType.ConversationType_GROUP, MsgType.MSG_TYPE_LIVE_REQ, sLiveMsgData, "");

            // Surfaces are bound after InitAll; student loaders go in slot order, matching
            // GetStudentData(i).
            LivePlayerManager.Instance.SetVideoSurface(m_main_screen, m_sub_screen);
            List<GLoader> students = new List<GLoader>();
            for (int i = 0; i < m_student_screens.Count;i++) {
                students.Add(m_student_screens[i].GetChild("screen").asLoader);
            }
            LivePlayerManager.Instance.SetStudentVideoSurface(m_self_screen.GetChild("screen").asLoader, students);
            LivePlayerManager.Instance.AdjustVolume(LivePlayerManager.Instance.CurSound);
            if (m_live_info.courseInfo != null) {
                Debug.LogFormat("当前直播数据 courseInfo {0}", m_live_info.courseInfo);
            }
            
            // Retries ENTER up to five more times with a 200 pause each, stopping early when
            // IsEnterLiveRoom becomes true or the room is removed; with no answer that makes six
            // sends counting the first.
            await FSTask.Delay(200);
            for(int i = 0; i < 5; i++) {
                if(!m_is_visible) break;
                LivePlayerManager.Instance.SendLiveMsg(ConversationType.ConversationType_GROUP, MsgType.MSG_TYPE_LIVE_REQ, sLiveMsgData, "");
                await FSTask.Delay(200);
                if(LivePlayerManager.Instance.IsEnterLiveRoom) break;
            }
            if (!m_is_visible) return;
            LivePlayerManager.Instance.SendGetAllStudentPraiseMsg();

            // The RTC uid is the user id with a leading 5, so 1234 becomes 51234. uint.Parse
            // throws when the result exceeds the uint range, which any ten-digit id does, and the
            // exception leaves _connect.
            string liveUID = "5" + mProxy.UserId.ToString();
            LivePlayerManager.Instance.JoinLiveRoom(m_live_info.liveId, uint.Parse(liveUID));

            await LivePlayerManager.Instance.MsgConnect(m_live_info.liveId, m_live_info.group);
            if (!m_is_visible) return;
            LivePlayerManager.Instance.JoinLiveMsgRoom(m_live_info.liveId);
            // Joins the group channel too, but only when it is set and differs from liveId, so the
            // same room is not joined twice.
            if (!string.IsNullOrEmpty(m_live_info.group) && m_live_info.group != m_live_info.liveId) {
                LivePlayerManager.Instance.JoinLiveMsgRoom(m_live_info.group);
            }
            if(_reconnect)
                VeryFacade.Instance.SendNotificationImmediately(EVENT_LIVE_ROOM_RECONNECT_SUCCESS);
        }

        /// <summary>
        /// Small class: ends the net-error capture started by setControllerState when leaving state
        /// 3, then goes to 0 in a Morton course or 5 otherwise; the base class goes to 0. After
        /// reconnecting it tracks the click with the last net error cause.
        /// </summary>
        private async void _onRefreshBtnClick() {
            if ((this as LiveRoomSmallClassBaseMediator) != null) {
                if (m_controller_state.selectedIndex == 3) {
                    UIUtil.EndCaptureWebView("live_room_net_error");
                }
                if(mProxy.isInMortonCourse)
                    setControllerState(0);
                else
                    setControllerState(5);
            } else {
                setControllerState(0);
            }
            m_controller_teacher_state.selectedIndex = 0;
            await _connect(true);

            JsonData track_data = new JsonData();
            track_data["liveId"] = m_live_info.liveId;
            track_data["uid"] = mProxy.UserId;
            track_data["type"] = (int)m_live_info.btype;
            track_data["causes"] = m_net_error_type;
            track_data["live_type"] = "stove_class_live";
            mProxy.TrackSensorsEvent("u3d_live_browser_click", track_data);
        }

        /// <summary>
        /// Hides and drops the browser and resets m_web_state to 0, which also releases any slide
        /// handler waiting in its poll loop. With no browser it only resets the fields.
        /// </summary>
        private void _destoryWeb() {
            Debug.LogFormat("_destoryWeb");
            if (m_webview != null) {
                m_webview.Hide();
                m_webview = null;
            }
            m_web_state = 0;
            m_web_load_time = 0;
            m_cur_ppt_url = string.Empty;
            m_webview_container.visible = false;
            m_webview_visible = false;
        }
        /// <summary>
        /// Does nothing on the leave pages (states 1 and 2) or when a browser already exists, so
        /// repeated slide events reuse one page. The millisecond timestamp makes each created URL
        /// distinct.
        /// </summary>
        private void _initWeb() {
            if(m_controller_state.selectedIndex == 1 || m_controller_state.selectedIndex == 2) return;
            if (m_webview == null) {
                m_web_state = (int)WebState.evt_load;
                m_web_load_time = 0;
                string url = string.Format("https://cdn-live.example/u3d-live/class/index.html?t={0}", TimeSource.UnixTimeMilliseconds());
                Debug.LogFormat("直播 url server {0}", url);
                m_webview_container.visible = false;
                m_webview = EmbeddedBrowser.Create(url, m_webview_container, false, false, false);
                m_webview_container.visible = true;
                m_webview_visible = true;
                // _onWebLoaded runs detached and finishes setup once IsLoaded turns true;
                // OnRPPTLoaded is registered right after.
                _onWebLoaded();
                // The page calls OnPPTLoaded when a slide deck is ready, which ends the wait loops
                // in the slide handler.
                m_webview.RegisterFunction("OnPPTLoaded", (args) => {
                    Debug.Log("OnPPTLoaded");
                    m_web_state = (int)WebState.evt_ppt_load;
                });
            }
        }
        /// <summary>
        /// Polls until the page has loaded or the browser was dropped. It keeps the browser hidden
        /// while the main screen is shown, and only raises m_web_state to evt_loaded when it is
        /// lower in WebState order, so a later state set meanwhile is kept.
        /// </summary>
        private async void _onWebLoaded() {
            while (m_webview != null && !m_webview.IsLoaded) {
                await FSTask.Delay(200);
            }
            if (m_webview == null) return;
            if (m_main_screen_visible) {
                m_webview.SetVisible(false);
                m_webview_visible = false;
            }
            if (m_web_state < (int)WebState.evt_loaded)
                m_web_state = (int)WebState.evt_loaded;
            // On Android a loaded page also unswaps the screens and closes overlay UI.
            if(m_force_web_view) {
                m_is_change_screen = false;
                _clearInWebUI();
            }
        }
        /// <summary>
        /// Puts the browser container either in the sub-screen slot, one child index below the
        /// saved sub-screen index, or back in its own starting slot; it does nothing until the page
        /// has loaded.
        /// </summary>
        private void _onUpdateWebPosSize() {
            if (m_webview == null) return;
            if (!m_webview.IsLoaded) return;
            GObject obj = null;
            obj = m_webview_container;
            if(m_is_change_screen) {
                obj.size = m_screen2_size;
                obj.position = m_screen2_pos;
                obj.parent.SetChildIndex(obj, m_screen2_index - 1);
            } else {
                obj.size = m_webview_size;
                obj.position = m_webview_pos;
                obj.parent.SetChildIndex(obj, m_webview_index);
            }
        }

        /// <summary>
        /// Calls a page function once loaded and gives up silently if the browser is destroyed
        /// first.
        /// </summary>
        private async void _callWebFunction(string _func) {
            while (m_webview != null && !m_webview.IsLoaded) {
                await FSTask.Delay(200);
            }
            if (m_webview == null) return;
            m_webview.CallFunction(_func);
        }

        /// <summary>
        /// Clears the tip queue, hides the open box and the chat popup, then hides each tracked
        /// overlay and announces it closed before emptying the list.
        /// </summary>
        private void _clearInWebUI() {
            Debug.Log("_clearInWebUI");
            m_tips_data.Clear();
            m_tips_show = false;
            UIMsgBox.WindowInstance?.Hide();
            Facade.SendNotification(EVENT_LIVE_ROOM_HIDEPOPUPCHAT, false); 
            if(m_show_inweb_ui.Count == 0) return;
            List<GObject> backup = new List<GObject>();
            backup.AddRange(m_show_inweb_ui);
            foreach (var child in backup) {
                child.visible = false;
                Facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { false, child });
            }
            m_show_inweb_ui.Clear();
        }

        /// <summary>
        /// Swaps geometry using the values captured in OnCreate: when swapped, the main screen
        /// takes the sub-screen holder's size, position and index and the holder takes the main
        /// screen's; otherwise both return to their own values.
        /// </summary>
        private void _changeScreen() {
            if(m_is_change_screen) {
                m_main_screen.size = m_screen2_size;
                m_main_screen.position = m_screen2_pos;
                m_main_screen.parent.SetChildIndex(m_main_screen, m_screen2_index);

                m_sub_screen_parent.size = m_screen1_size;
                m_sub_screen_parent.position = m_screen1_pos;
                m_sub_screen_parent.parent.SetChildIndex(m_sub_screen_parent, m_screen1_index);
            } else {
                m_main_screen.size = m_screen1_size;
                m_main_screen.position = m_screen1_pos;
                m_main_screen.parent.SetChildIndex(m_main_screen, m_screen1_index);

                m_sub_screen_parent.size = m_screen2_size;
                m_sub_screen_parent.position = m_screen2_pos;
                m_sub_screen_parent.parent.SetChildIndex(m_sub_screen_parent, m_screen2_index);
            }
        }

        /// <summary>
        /// Replays only the oldest queued box through the same TIPS path; that box's own close
        /// calls this again, so the queue drains one box at a time in arrival order.
        /// </summary>
        private void _checkHasTips() {
            if(m_tips_data.Count > 0) {
                var data = m_tips_data[0];
                m_tips_data.RemoveAt(0);
                VeryFacade.Instance.SendNotificationImmediately(EVENT_LIVE_ROOM_TIPS, new object[] { data.tips, data.action, data.btn1, data.btn2, data.icon, data.action1 });
            }
        }

        /// <summary>
        /// Matches on text only, so two tips with the same text but different actions count as one.
        /// </summary>
        private bool _hasSameTips(string _tips) {
            foreach (var data in m_tips_data) {
                if (data.tips == _tips) return true;
            }
            return false;
        }

        public override string[] ListNotificationInterests() {
            return notificationInterests;
        }

        /// <summary>
        /// async void: a case that awaits returns to the sender at its first await and resumes
        /// later, so several notifications can be in progress at once. The m_is_visible and null
        /// checks after awaits guard against removal or teardown in between.
        /// </summary>
        public override async void HandleNotification(INotification notification) {
            switch (notification.Name) {
                // Both are listened to but need no action here.
                case EVENT_LIVE_ROOM_TOGGLE_WINDOW:
                case EVT_PYTHON_SOFT_IDE_WEB_LOADED:
                    break;
                // Opens the slide page if needed and returns to the live page.
                case EVENT_LIVE_ROOM_OPEN_PPT0:
                    _initWeb();
                    setControllerState(0);
                    break;
                case EVENT_LIVE_ROOM_OPEN_PPT1:
                    // Body is [url, JsonData with pptIndex and animation]. pptIndex is 1-based, so
                    // pptIndex 3 calls ExecAnim with index 2. A new URL loads the deck and waits,
                    // polling every 500, until OnPPTLoaded or teardown; an equal URL only waits
                    // out any load in progress before animating.
                    var webbody = notification.Body as object[];
                    _initWeb();
                    while (m_webview != null && !m_webview.IsLoaded) {
                        await FSTask.Delay(200);
                    }
                    if (m_webview == null) return;
                    {
                        JsonData track_azureData = webbody[1] as JsonData;
                        int index = (int)track_azureData["pptIndex"]-1;
                        int animation =(int)track_azureData["animation"];
                        if (m_cur_ppt_url != (string)webbody[0]) {
                            m_cur_ppt_url = (string)webbody[0];
                            Debug.LogFormat("切换PPT {0} {1} {2} {3}", (string)webbody[0], index, animation, -1);
                            m_web_state = (int)WebState.evt_load_ppt;
                            m_webview.CallFunction("loadPPT", null, (string)webbody[0]);
                            // Leaves on evt_ppt_load, or on 0 after _destoryWeb, in which case the
                            // null check below stops the handler.
                            while (true) {
                                if (m_web_state == (int)WebState.evt_ppt_load || m_web_state == 0) {
                                    break;
                                }
                                await FSTask.Delay(500);
                            }
                            if (m_webview == null) return;
                            Debug.LogFormat("播动画 {0} {1} {2}", index, animation, -1);
                            m_webview.CallFunction("ExecAnim", null, index.ToString(), animation.ToString(), "-1");
                        } else {
                            // Same wait for the current URL, so an animation never runs before a
                            // pending load has finished.
                            while (true) {
                                if (m_web_state == (int)WebState.evt_ppt_load || m_web_state == 0) {
                                    break;
                                }
                                await FSTask.Delay(500);
                            }
                            if (m_webview == null) return;
                            Debug.LogFormat("播动画 {0} {1} {2}", index, animation, -1);
                            m_webview.CallFunction("ExecAnim", null, index.ToString(), animation.ToString(), "-1");
                        }
                    }
                    setControllerState(0);
                    break;
                case EVENT_LIVE_ROOM_ClOSE_PPT:
                    _destoryWeb();
                    break;
                // Skipped when the stored whiteboard data is missing or has no slides; otherwise
                // the two string arguments go to the page's onReceiveNewAction once it has loaded.
                case EVENT_LIVE_ROOM_UPDATE_WHITEBOARD:
                    {
                        var data = LivePlayerManager.Instance.GetLiveData<LiveDataPPT>(MsgType.MSG_TYPE_WHITE_BOARD_MSG, false);
                        if(data == null || data.IsPptNull()) return;
                    }
                    var args = notification.Body as object[];
                    _initWeb();
                    while (m_webview != null && !m_webview.IsLoaded) {
                        await FSTask.Delay(200);
                    }
                    if (m_webview == null) return ;
                    Debug.LogFormat("onReceiveNewAction {0} {1}", (string)args[0], (string)args[1]);
                    m_webview.CallFunction("onReceiveNewAction", null, (string)args[0], (string)args[1]);
                    break;
                // True hides the browser for the main screen, false shows it again and closes
                // overlays; the value is kept so a page that loads later stays hidden.
                case EVENT_LIVE_ROOM_MAIN_SCREEN:
                    var toggle = (bool)notification.Body;
                    if (toggle) {
                        if (m_webview != null) {
                            m_webview.SetVisible(false);
                            m_webview_visible = false;
                        }
                    } else {
                        if (m_webview != null) {
                            m_webview.SetVisible(true);
                            m_webview_visible = true;
                            _clearInWebUI();
                        }
                    }
                    m_main_screen_visible = toggle;
                    break;
                // True sets the teacher camera indicator to 0, false to 1.
                case EVENT_LIVE_ROOM_CAMERA:
                    var toggle1 = (bool)notification.Body;
                    m_controller_teacher_camera.selectedIndex = (toggle1) ? 0 : 1;
                    break;
                // Only the base class moves to the live page here.
                case EVENT_LIVE_ROOM_ENTER:
                    if((this as LiveRoomSmallClassBaseMediator) != null) return;
                    setControllerState(0);
                    break;
                // Shows pending question data, then either state 2 when a valid courseInfo exists
                // (base class only) or state 1 with a countdown: labels read 10, 9 … 1 one second
                // apart, and after the last step the room is left as mode 0 if still open.
                case EVENT_LIVE_ROOM_LEAVE:
                    m_controller_teacher_camera.selectedIndex = 2;
                    _destoryWeb();
                    if(mProxy.LiveQuestionData != null) VeryFacade.Instance.ShowMediators("LiveRoomQuestion.Main", new object[] { mProxy.LiveQuestionData });
                    if (m_live_info.courseInfo != null && m_live_info.courseInfo.IsValid() && !((this as LiveRoomSmallClassBaseMediator) != null)) {
                        setControllerState(2);
                    } else {
                        setControllerState(1);
                        int time = 10;
                        while(time > 0) {
                            m_btn_leave.title = string.Format("退出直播间{0}S", time);
                            m_text_leave.text = string.Format("{0}S后将自动退出直播间", time);
                            time--;
                            await FSTask.Delay(1000);
                        }
                        if(m_is_visible) {
                            m_quite_mode = 0;
                            _navigateBack();
                        }
                    }
                    break;
                // Pause silences output with volume 0 without touching CurSound, so resuming
                // restores the user's last setting.
                case NotificationConst.APP_STATE_PAUSE:
                    var pause = (bool)notification.Body;
                    Debug.LogFormat("liveroom APP_STATE_PAUSE {0}", pause);
                    if(pause) {
                        LivePlayerManager.Instance.AdjustVolume(0);
                    } else {
                        LivePlayerManager.Instance.AdjustVolume(LivePlayerManager.Instance.CurSound);
                    }
                    break;
                // State 0 means the teacher is present; any other value marks the teacher as gone.
                case EVENT_LIVE_ROOM_TEACHER_STATE:
                    var state = (int)notification.Body;
                    if(state == 0) {
                        // A return after a leave skips the guard below; otherwise teacher_state 2
                        // blocks the change entirely.
                        if(m_teacher_leave) {
                            m_teacher_leave = false;
                        } else {
                            if(m_controller_teacher_state.selectedIndex == 2) return;
                            m_controller_teacher_state.selectedIndex = 0;
                        }
                        // Moves the camera indicator off 2 (absent) to 1 unless it is already 0
                        // (on).
                        if(m_controller_teacher_camera.selectedIndex != 0)
                            m_controller_teacher_camera.selectedIndex = 1;
                        // The small class keeps locked and error states, then picks 0 inside a
                        // Morton course and 5 outside it.
                        if((this as LiveRoomSmallClassBaseMediator) != null) {
                            if (_isNeedOptState()) return;
                            if (mProxy.isInMortonCourse) {
                                setControllerState(0);
                            } else {
                                setControllerState(5);
                            }
                        } else
                            setControllerState(0);
                    } else {
                        // The base class only switches to state 4 from the live page; the small
                        // class does so outside a Morton course unless it is in a locked or error
                        // state.
                        m_teacher_leave = true;
                        if((this as LiveRoomSmallClassBaseMediator) != null) {
                            if(!mProxy.isInMortonCourse) {
                                if(!_isNeedOptState()) setControllerState(4);
                            }
                        } else {
                            if(m_controller_state.selectedIndex == 0) setControllerState(4);
                        }
                    }
                    break;
                // Ignored while already showing the error, so the leave is tracked and the player
                // reset once per error.
                case EVENT_LIVE_ROOM_NET_ERROR:
                    if(m_controller_state.selectedIndex == 3) {
                        return;
                    }
                    setControllerState(3);
                    _trackLeaveLog();
                    _reset();

                    JsonData track_data = new JsonData();
                    track_data["liveId"] = m_live_info.liveId;
                    track_data["uid"] = mProxy.UserId;
                    track_data["type"] = (int)m_live_info.btype;
                    // The body is an optional int cause, kept for the refresh click tracking.
                    if(notification.Body == null)
                        m_net_error_type = 0;
                    else {
                        m_net_error_type = (int)notification.Body;
                    }
                    track_data["causes"] = m_net_error_type;
                    track_data["live_type"] = "stove_class_live";
                    mProxy.TrackSensorsEvent("u3d_live_browser_show", track_data);
                    break;
                // Same path as the refresh button.
                case EVENT_LIVE_ROOM_NET_ERROR_REFRESH:
                    _onRefreshBtnClick();
                    break;
                // The account entered from another device: stop the room, clear any boxes, wait
                // for the user to dismiss the notice, then leave.
                case EVENT_LIVE_ROOM_EMPTY:
                    setControllerState(0);
                    _reset();
                    m_tips_data.Clear();
                    m_tips_show = false;
                    UIMsgBox.WindowInstance?.Hide();
                    // Sub-window mode picks the multi-window box style, here and in the other
                    // boxes.
                    if(UIModule.IsSubWindowMode)
                        await UIUtil.MsgBox("MsgBoxStyle4.MultiWindowMain", string.Empty, "该账号已通过其他设备进入直播间，如非本人登录请及时修改密码。", "我知道了", string.Empty, MsgBoxType.Ok);
                    else
                        await UIUtil.MsgBox("MsgBoxStyle4.Common", string.Empty, "该账号已通过其他设备进入直播间，如非本人登录请及时修改密码。", "我知道了", string.Empty, MsgBoxType.Ok);
                    _navigateBack();
                    break;
                // Closes any box without running its actions before leaving.
                case EVENT_LIVE_ROOM_QUIT:
                    m_tips_data.Clear();
                    m_tips_show = false;
                    UIMsgBox.WindowInstance?.Hide();
                    _navigateBack();
                    break;
                // A null body refreshes the whole page and arrows; a LiveStudentData body
                // refreshes only that student's slot.
                case EVENT_LIVE_ROOM_UPDATE_STUDENT:
                    if (notification.Body == null) {
                        for (int i = 0; i < m_student_screens.Count; i++) {
                            LiveStudentData data = LivePlayerManager.Instance.GetStudentData(i);                       
                            _refreshStudentItem(m_student_screens[i], data);
                            // With this RTC type each slot owns a video view: empty slots are
                            // disabled, and a view is rebound only when its uid differs from the
                            // student now in that slot.
                            if (LivePlayerManager.Instance.StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent) {
                                var studentVideo = (LivePlayerManager.Instance.CurLivePlayer as LivePlayerTencentSpecial).StudentVideos[i] ;
                                if (data == null) {
                                    studentVideo.SetEnable(false);
                                } else if (studentVideo.Uid != data.Uid) {
                                    studentVideo.SetForUser(data.Uid, mProxy.CurLiveClassInfo.liveId);
                                    studentVideo.SetEnable(true);
                                }
                            }
                        }
                        _refreshStudentItem(m_self_screen, LivePlayerManager.Instance.SelfStudentData);
                        var go_btn = ViewComponent.GetChild("student_last").asButton;
                        // The previous arrow is off on the first page. Next is on while students
                        // remain beyond this page: 9 students at first index 4 gives 9 > 8, on; at
                        // first index 8 gives 9 > 12, off.
                        if (LivePlayerManager.Instance.StudentPageFirstIndex == 0) {
                            go_btn.enabled = false;
                            go_btn.grayed = true;
                        } else {
                            go_btn.enabled = true;
                            go_btn.grayed = false;
                        }
                        var next_btn = ViewComponent.GetChild("student_next").asButton;
                        next_btn.enabled = LivePlayerManager.Instance.LiveStudentDatas.Count > LivePlayerManager.Instance.StudentPageFirstIndex + 4;
                        next_btn.grayed = !next_btn.enabled;
                    } else {
                        // The self record is matched by reference; other students are placed by
                        // their index on the current page.
                        LiveStudentData data = notification.Body as LiveStudentData;
                        if (data == LivePlayerManager.Instance.SelfStudentData) {
                            _refreshStudentItem(m_self_screen, data);
                        } else {
                            // An index at or past the slot count means the student is not on this
                            // page and is skipped.
                            int index = LivePlayerManager.Instance.GetStudentInCurPageIndex(data.Uid);
                            if (index < m_student_screens.Count) {
                                _refreshStudentItem(m_student_screens[index], data);
                            }
                        }
                    }                   
                    break;

                // Redraws praise counts for every slot and the self slot without touching the rest
                // of the slot.
                case EVENT_LIVE_ROOM_PRAISE_UPDATE:
                    for (int i = 0; i < m_student_screens.Count; i++)
                    {
                        LiveStudentData data = LivePlayerManager.Instance.GetStudentData(i);
                        _refreshStudentPraise(m_student_screens[i], data);
                    }
                    _refreshStudentPraise(m_self_screen, LivePlayerManager.Instance.SelfStudentData);
                    break;

                case EVENT_LIVE_ROOM_UPDATE_STATE:
                    _updateBottomVideoState();
                    _updateBottomAudioState();
                    break;

                // Body layout: [text, action on OK, first button, second button, icon, action on
                // other result]; missing tail entries default to empty or null, and only a
                // non-empty second button makes an OK/Cancel box.
                case EVENT_LIVE_ROOM_TIPS:
                    var tipsInfo = notification.Body as object[];
                    var tips = tipsInfo[0] as string;
                    string btn1 = string.Empty;
                    string btn2 = string.Empty;
                    MsgBoxType type = MsgBoxType.Ok;
                    Action action = null;
                    Action action1 = null;
                    string icon = string.Empty;
                    if (tipsInfo.Length > 1) {
                        action = tipsInfo[1] as Action;
                    }
                    if (tipsInfo.Length > 2) {
                        btn1 = tipsInfo[2] as string;
                        type = MsgBoxType.Ok;
                    }
                    if (tipsInfo.Length > 3) {
                        btn2 = tipsInfo[3] as string;
                        if (!string.IsNullOrEmpty(btn2)) type = MsgBoxType.OKCancel;
                    }
                    if (tipsInfo.Length > 4) {
                        icon = tipsInfo[4] as string;
                    }
                    if (tipsInfo.Length > 5) {
                        action1 = tipsInfo[5] as Action;
                    }
                    // While a box is open, repeats of the open text or of a queued text are
                    // dropped and anything else is queued.
                    if (m_tips_show) {
                        if (m_cur_tips == tips) return;
                        if (_hasSameTips(tips)) return;
                        LiveRoomTipsData data = new LiveRoomTipsData();
                        data.tips = tips;
                        data.action = action;
                        data.action1 = action1;
                        data.icon = icon;
                        data.btn1 = btn1;
                        data.btn2 = btn2;
                        m_tips_data.Add(data);
                        return;
                    }

                    // The capture brackets the box only if the browser is visible at each check;
                    // the flag is read again after the box, so a change while it is open decides
                    // whether EndCaptureWebView runs.
                    if (m_webview_visible) {
                        await UIUtil.BeginCaptureWebView(this, true, true);
                    }
                    m_tips_show = true;
                    m_cur_tips = tips;
                    int ret;
                    if (string.IsNullOrEmpty(icon)) {
                        if (UIModule.IsSubWindowMode)
                            ret = await UIUtil.MsgBox("MsgBoxStyle3.MultiWindowMain", string.Empty, tips, btn1, btn2, type);
                        else
                            ret = await UIUtil.MsgBox("MsgBoxStyle3.Common", string.Empty, tips, btn1, btn2, type);
                    } else {
                        if (UIModule.IsSubWindowMode)
                            ret = await UIUtil.MsgBox("MsgBoxStyle5.MultiWindowMain", tips, btn1, btn2, icon);
                        else
                            ret = await UIUtil.MsgBox("MsgBoxStyle5.Common", tips, btn1, btn2, icon);
                    }
                    m_tips_show = false;
                    if (m_webview_visible)
                        UIUtil.EndCaptureWebView(this);
                    // A result of 1 runs the OK action and 0 runs the other action; any other
                    // result runs neither.
                    if (ret == 1 && action != null) {
                        action();
                    }
                    if (ret == 0 && action1 != null) {
                        action1();
                    }
                    // Shows the next queued box, if any, now that this one is closed.
                    _checkHasTips();
                    break;
                case EVENT_LIVE_ROOM_TOAST_TIPS:
                    string tips1 = notification.Body as string;
                    _showToastTips(tips1);
                    break;

                // Quality levels map onto three icons: up to 2 is good (0), 3 is medium (1), 4 and
                // above is poor (2).
                case EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE:
                    var minetype = (int)notification.Body;
                    if(minetype <= 2)
                        m_controller_mine_net.selectedIndex = 0;
                    else if(minetype == 3)
                        m_controller_mine_net.selectedIndex = 1;
                    else if(minetype >= 4)
                        m_controller_mine_net.selectedIndex = 2;
                    break;

                case EVENT_LIVE_ROOM_UPDATE_TEACHER_NET_STATE:
                    var teachertype = (int)notification.Body;
                    if(teachertype <= 2)
                        m_controller_teacher_net.selectedIndex = 0;
                    else if(teachertype == 3)
                        m_controller_teacher_net.selectedIndex = 1;
                    else if(teachertype >= 4)
                        m_controller_teacher_net.selectedIndex = 2;
                    break;
                // A teacher without a working mic shows icon 2 whatever the mute value; the mute
                // value is stored either way.
                case EVENT_LIVE_ROOM_TEACHER_MIC_STATE:
                    var mute = (bool)notification.Body;
                    if(LivePlayerManager.Instance.TeacherData.AudioWork)
                        ViewComponent.GetChild("teacher").asCom.GetController("audioState").selectedIndex = (mute) ? 1 : 0;
                    else
                        ViewComponent.GetChild("teacher").asCom.GetController("audioState").selectedIndex = 2;
                    LivePlayerManager.Instance.TeacherData.AudioMute = mute;
                    break;
                case EVENT_LIVE_ROOM_UPDATE_DEVICE:
                    _updateBottomVideoState();
                    _updateBottomAudioState();
                    m_mic_sound.fillAmount = 0;
                    break;
                // Volume is scaled over 255, so a volume of 51 fills 20% of the slot's bar;
                // students not on this page give an index at or past the slot count and are
                // skipped.
                case EVENT_LIVE_ROOM_REMOTE_MIC_VOLUME: {
                    var remoteVolume = notification.Body as Agora.Rtc.AudioVolumeInfo;
                    int index = LivePlayerManager.Instance.GetStudentInCurPageIndex(remoteVolume.uid);
                    if(index < m_student_screens.Count) {
                        m_student_screens[index].GetChild("sound").asImage.fillAmount = (float)remoteVolume.volume/255;
                    }
                } break;
                // Muted or locked, both bars stay empty whatever level arrives; otherwise level
                // 255 fills the bottom and self-slot bars.
                case EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME:
                    if (m_self_data.AudioMute || m_self_data.AudioLock) {
                        m_mic_sound.fillAmount = 0;
                        return;
                    }
                    var micVolume = (int)notification.Body;
                    m_mic_sound.fillAmount = (float)micVolume / 255;
                    m_self_screen.GetChild("sound").asImage.fillAmount = (float)micVolume / 255;
                    break;
                case EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME:
                    _updateBottomSoundState();
                    break;
                // Same scale over 255 for the teacher's bar.
                case EVENT_LIVE_ROOM_TEACHER_MIC_VOLUME:
                    var teacherMicVolume = (int)notification.Body;
                    m_mic_sound_teacher.fillAmount = (float)teacherMicVolume / 255;
                    break;
                // A starting quiz closes the class info box.
                case EVT_LIVE_COURSE_START_QUIZ:
                    m_tips_box.visible = false;
                    break;
                // Hand-up changes redraw every slot so each hand icon matches the current list.
                case EVT_QUICK_HAND_UP_STATUS_CHANGE:
                case EVT_QUICK_HAND_UP_STUDENT_LIST_CHANGE:
                    for (int i = 0; i < m_student_screens.Count; i++) {
                        LiveStudentData data = LivePlayerManager.Instance.GetStudentData(i);
                        _refreshStudentItem(m_student_screens[i], data);
                    }
                    _refreshStudentItem(m_self_screen, LivePlayerManager.Instance.SelfStudentData);
                    break;
                // Redraws only while a hand-up round is running.
                case EVT_STUDENT_PARTAKE_HAND_UP: {
                    var engagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.MSG_TYPE_ENGAGEMENT);
                    var handUpData = engagement.QuickHandUpData;
                    if (handUpData.IsInHandUp) {
                        for (int i = 0; i < m_student_screens.Count; i++) {
                            LiveStudentData data = LivePlayerManager.Instance.GetStudentData(i);
                            _refreshStudentItem(m_student_screens[i], data);
                        }
                        _refreshStudentItem(m_self_screen, LivePlayerManager.Instance.SelfStudentData);
                    }
                } break;
            }
        }

        /// <summary>
        /// Null data or an empty name puts the slot in its empty state. Otherwise it fills name
        /// (with the self marker), sticker or avatar, drag-state and audio icon, praise and hand
        /// icon; in both cases the level bar is reset.
        /// </summary>
        private void _refreshStudentItem(GComponent _com, LiveStudentData _data) {
            var handUpIcon = _com.GetChild("handUpIcon");
            if (handUpIcon != null) {
                handUpIcon.visible = false;
            }
            if (_data == null || string.IsNullOrEmpty(_data.Name)) {
                _com.GetController("empty").selectedIndex = 1;
                _com.GetChild("showInDrag").visible = false;
                _com.GetChild("screen").alpha = 1;
            } else {
                _com.GetController("empty").selectedIndex = 0;
                if (_data == m_self_data) _com.GetChild("name").asTextField.text = _data.Name + "(我)";
                else _com.GetChild("name").asTextField.text = _data.Name;
                LiveDataEngagement engagementData = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.MSG_TYPE_ENGAGEMENT, true);
                string stickerUrl = engagementData.StickerData.GetStudentStickerUrl(_data.UserId);
                _com.GetChild("sticker").asLoader.url = stickerUrl;
                _com.GetChild("icon").asLoader.url = _data.Avatar;
                // The avatar shows only when the student has no sticker, so the sticker replaces
                // it.
                _com.GetChild("icon").visible = string.IsNullOrEmpty(stickerUrl);
                _com.GetChild("showInDrag").visible = _data.IsShowInDrag;
                // While the student is shown elsewhere by drag, the slot's video is made fully
                // transparent and the drag marker shows instead.
                _com.GetChild("screen").alpha = _data.IsShowInDrag ? 0 : 1;
                Controller audio = _com.GetController("audioState");
                // Audio icon priority: no working device 3, teacher lock 1, self mute 2, otherwise
                // 0.
                if(!_data.AudioWork) {
                    audio.selectedIndex = 3;
                } else if(_data.AudioLock) {
                    audio.selectedIndex = 1;
                } else if(_data.AudioMute) {
                    audio.selectedIndex = 2;
                } else {
                    audio.selectedIndex = 0;
                }
                _refreshStudentPraise(_com, _data);

                // The hand icon shows only during a hand-up round and only for a student with at
                // least one hand-up.
                if (handUpIcon != null) {
                    var handUpEngagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.MSG_TYPE_ENGAGEMENT);
                    var handUpData = handUpEngagement.QuickHandUpData;
                    handUpIcon.visible = handUpData.IsInHandUp && handUpData.GetHandUpTimes(_data.UserId) > 0;
                }
            }
            _com.GetChild("sound").asImage.fillAmount = 0;
        }

        /// <summary>
        /// Shows the coin count, 0 without a record, only in the small-class room and only when the
        /// student is not shown by drag; the base class hides the praise part. Slots without a
        /// praise child are left alone.
        /// </summary>
        private void _refreshStudentPraise(GComponent _com, LiveStudentData _data)
        {
            if (_data == null) return;
            var chatData = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.MSG_TYPE_CHAT, true);
            PraiseInfo info = chatData.Chat.GetUserPraiseInfo(_data.UserId);

            if (_com.GetChild("praise") == null)
                return;

            var praiseCom = _com.GetChild("praise").asCom;
            if ((this as LiveRoomSmallClassBaseMediator) != null) {
                praiseCom.GetChild("num").asTextField.text = info == null ? "0" : info.CoinNum.ToString();
                praiseCom.visible = !_data.IsShowInDrag;
            }else
                praiseCom.visible = false;
        }

        /// <summary>
        /// Speaker icon: no device 3, volume 0 gives 2, any other volume 0.
        /// </summary>
        private void _updateBottomSoundState() {
            Controller state = ViewComponent.GetChild("btnSound").asButton.GetController("state");
            if(!m_self_data.SoundWork) {
                state.selectedIndex = 3;
            } else if(LivePlayerManager.Instance.CurSound == 0)
                state.selectedIndex = 2;
            else
                state.selectedIndex = 0;
        }

        /// <summary>
        /// The class-wide lock shows state 1 ahead of every per-student check; then no device 3,
        /// own lock 1, mute 2, otherwise 0.
        /// </summary>
        private void _updateBottomVideoState() {
            Controller state = ViewComponent.GetChild("btnCamera").asButton.GetController("state");
            if(LiveStudentData.AllVideoLock) {
                state.selectedIndex = 1;
            } else {
                if(!m_self_data.VideoWork) {
                    state.selectedIndex = 3;
                } else if(m_self_data.VideoLock) {
                    state.selectedIndex = 1;
                } else if(m_self_data.VideoMute) {
                    state.selectedIndex = 2;
                } else {
                    state.selectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Mic icon uses the same priority as the slot icons in _refreshStudentItem, without a
        /// class-wide lock.
        /// </summary>
        private void _updateBottomAudioState() {
            Controller state = ViewComponent.GetChild("btnMic").asButton.GetController("state");
            if(!m_self_data.AudioWork)
                state.selectedIndex = 3;
            else if(m_self_data.AudioLock)
                state.selectedIndex = 1;
            else if(m_self_data.AudioMute)
                state.selectedIndex = 2;
            else
                state.selectedIndex = 0;
        }

        /// <summary>
        /// A confirmed request starts a 180-second cooldown kept in LiveStudentData statics, 0
        /// meaning no request yet: a request at 100.0 refuses another at 250.0 (150 &lt; 180) but
        /// allows one at 281.0. Only confirming sets the time.
        /// </summary>
        private async void _requestOpenDevice(string _type) {
            if(_type == "video") {
                if(LiveStudentData.CameraRequestTime != 0 && Time.realtimeSinceStartup - LiveStudentData.CameraRequestTime < 180.0f) {
                    _showToastTips("请于三分钟后再次申请");
                    return;
                }
            } else {
                if(LiveStudentData.MicRequestTime != 0 && Time.realtimeSinceStartup - LiveStudentData.MicRequestTime < 180.0f) {
                    _showToastTips("请于三分钟后再次申请");
                    return;
                }
            }
            string msg = string.Format("是否向指导师申请打开{0}", _type == "video" ? "摄像头？" : "麦克风？");
            if (m_webview_visible)
                await UIUtil.BeginCaptureWebView(this, true, true);
            // Marking a box as open makes tips that arrive meanwhile queue behind this one.
            m_tips_show = true;
            m_cur_tips = msg;
            int ret;
            if (UIModule.IsSubWindowMode)
                ret = await UIUtil.MsgBox("MsgBoxStyle5.MultiWindowMain", msg, "申请", "取消", _type);
            else
                ret = await UIUtil.MsgBox("MsgBoxStyle5.Common", msg, "申请", "取消", _type);
            m_tips_show = false;

            if (m_webview_visible)
                UIUtil.EndCaptureWebView(this);
            // The lock is read again after the box closes, so if the teacher lifted it meanwhile
            // only the cooldown is started and no request is sent.
            if(ret == 1) {
                bool need = true;
                if(_type == "video") {
                    LiveStudentData.CameraRequestTime = Time.realtimeSinceStartup;
                    need = m_self_data.VideoLock;
                } else {
                    LiveStudentData.MicRequestTime = Time.realtimeSinceStartup;
                    need = m_self_data.AudioLock;
                }
                if(need) {
                    JsonData data = new JsonData();
                    data["status"] = "handUp";
                    data["type"] = _type;
                    data["user"] = LivePlayerManager.Instance.SelfStudentData.UserId;
                    LivePlayerManager.Instance.SendLiveMsg(ConversationType.ConversationType_GROUP, MsgType.MSG_TYPE_LIVE_REQ, data, "");
                    _showToastTips("已向指导师发送申请");
                }
            }
            // Shows the next queued box, if any.
            _checkHasTips();
        }


        /// <summary>
        /// Only toasts the missing camera; the mic variant below works the same way.
        /// </summary>
        private async void _cameraJump() {
            _showToastTips("没有找到摄像头设备！");
        }

        private async void _micJump() {
            _showToastTips("没有找到麦克风设备！");
        }

        /// <summary>
        /// At most one hide timer counts at a time: showing A sets the count to 1; showing B 0.5
        /// later cancels A's timer, takes 1 off and adds 1; B's timer then hides the toast 2000
        /// after B. The &lt;= 0 test also resets the count to 0.
        /// </summary>
        private void _showToastTips(string _tips) {
            m_text_toast.text = _tips;
            m_toast_tips.visible = true;
            if (m_toast_timer != null)
            {
                m_toast_timer.Cancel();
                m_toast_count--;
            }
            m_toast_count++;
            m_toast_timer = null; // 每次显示 toast 都开一个新的计时器
            m_toast_timer = FSTimer.Create(2000, (t) =>
            {
                // Cancel runs the callback at once (t true); that timer's share is removed above.
                if (t) return;
                m_toast_count--;
                if (m_toast_count <= 0) { 
                    m_toast_tips.visible = false;
                    m_toast_count = 0;
                }
            });
        }

        /// <summary>
        /// Last time the clock was redrawn; zeroed in OnRegister.
        /// </summary>
        private float m_last_update_time = 0;
        /// <summary>
        /// Start of the live session parsed from stime in OnRegister.
        /// </summary>
        private DateTime m_live_start_time;
        /// <summary>
        /// Redraws at most once per second as hours:minutes:seconds since the live start, so 3725
        /// seconds reads 01:02:05.
        /// </summary>
        private void _onUpdate() {
            if (Time.realtimeSinceStartup - m_last_update_time >= 1) {
                m_last_update_time = Time.realtimeSinceStartup;
                int sec = (int)(DateTime.Now - m_live_start_time).TotalSeconds;
                m_text_live_time.text = string.Format("{0:D2}:{1:D2}:{2:D2}", sec / 3600, sec % 3600 / 60, sec % 60);
            }
        }

        /// <summary>
        /// True in the locked, locked-over and network error states, which callers leave untouched
        /// when the teacher state or Morton course changes.
        /// </summary>
        private bool _isNeedOptState() {
            return m_controller_state.selectedIndex == (int)LiveUIState.eLiveUIState_Locked
                || m_controller_state.selectedIndex == (int)LiveUIState.eLiveUIState_LockedOver
                || m_controller_state.selectedIndex == (int)LiveUIState.eLiveUIState_NetError;
        }
        #endregion

        /// <summary>
        /// Virtual, so subclasses can add to every state change. For the small class, entering the
        /// network error state closes the modal wait and starts the live_room_net_error capture
        /// that the refresh click ends, and the locked states start the live_room_end capture.
        /// </summary>
        protected virtual void setControllerState(int _index) {
            Debug.LogFormat("setControllerState {0}", _index);
            m_controller_state.selectedIndex = _index;
            if ((this as LiveRoomSmallClassBaseMediator) != null) {
                if (m_controller_state.selectedIndex == (int)LiveUIState.eLiveUIState_NetError) {
                    GRoot.inst.CloseModalWait();
                    UIUtil.BeginCaptureWebView("live_room_net_error", true, true);
                } else if (m_controller_state.selectedIndex == (int)LiveUIState.eLiveUIState_Locked 
                        || m_controller_state.selectedIndex == (int)LiveUIState.eLiveUIState_LockedOver) {
                    UIUtil.BeginCaptureWebView("live_room_end", true, true);
                }
            }
        }

        /// <summary>
        /// Enabling moves to the live page unless locked or in error and mutes the teacher's
        /// screen-capture stream and all video; disabling picks 4 when the teacher is gone or 5
        /// otherwise, with the same guard, and unmutes them.
        /// </summary>
        protected void enableMortonCourse(bool _enable) {
            if(_enable) {
                Debug.LogFormat("禁用老师屏幕共享");
                if(!_isNeedOptState())
                    setControllerState(0);
                LivePlayerManager.Instance.MuteRemoteVideoStream(LivePlayerManager.Instance.TeacherScreenCaptureId, true);
                LivePlayerManager.Instance.MuteRemoteAudioStream(LivePlayerManager.Instance.TeacherScreenCaptureId, true);
                LivePlayerManager.Instance.MuteAllVideoStreams(true);
            } else {
                Debug.LogFormat("打开老师屏幕共享");
                if (!_isNeedOptState()) {
                    if (m_teacher_leave)
                        setControllerState(4);
                    else
                        setControllerState(5);
                }
                LivePlayerManager.Instance.MuteRemoteVideoStream(LivePlayerManager.Instance.TeacherScreenCaptureId, false);
                LivePlayerManager.Instance.MuteRemoteAudioStream(LivePlayerManager.Instance.TeacherScreenCaptureId, false);
                LivePlayerManager.Instance.MuteAllVideoStreams(false);
            }
        }

        /// <summary>
        /// The base class simply navigates back. The small class first asks EnableQuitLiveRoom and
        /// then either quits at once or waits for the IDE to save.
        /// </summary>
        private async void _navigateBack() {
            Debug.LogFormat("call _navigateBack");
            m_tips_data.Clear();
            m_tips_show = false;

            var smallClassMediator = this as LiveRoomSmallClassBaseMediator;
            if (smallClassMediator != null)
            {
                bool enableQuit = await smallClassMediator.EnableQuitLiveRoom();
                if (!enableQuit)
                {
                    return;
                }

                // The quiz node is looked up only while a quiz is running; isCommit tells whether
                // the quiz was already submitted.
                var curNode = mProxy.isInQuizStatus ? mProxy.GetLiveCourseNode(mProxy.currentQuizNodeId) : null;
                bool isCommit = mProxy.IsCommitQuiz(mProxy.currentQuizNodeId, m_live_info.userId);
                // Quitting at once is allowed when there is no quiz node, the quiz was submitted,
                // the app is not in the IDE, the node has no IDE type, or the loading popup is
                // showing; otherwise the IDE gets to save first.
                bool quitImmediately = (curNode == null || curNode.node == null || isCommit || mProxy.Status != AppStatus.InIDE || curNode.liveCourseIDEType == LiveCourseIDEType.NONE)
                                       || PopupLoadingMediator.IsVisible;
                if (quitImmediately)
                {
                    // Even then quitting is refused while the app is loading or a live IDE is
                    // still loading under the popup.
                    bool isIDELoading = curNode != null && curNode.isLiveIDE && PopupLoadingMediator.IsVisible;
                    if (mProxy.Status == AppStatus.LOADING || isIDELoading)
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
            else
            {
                VeryFacade.Instance.NavigateBack();
            }
        }
        
        /// <summary>
        /// Flags the wait, asks the IDE to save, and after 200000 (200 seconds of FSTask.Delay)
        /// forces a failed result if none arrived; a real result that comes first clears the flag
        /// and makes the timeout a no-op.
        /// </summary>
        private async void waitSavingIDE()
        {
            Debug.Log("[Live Course Class] Quit live class after IDE saving end.");
            m_wait_ide_saving_result = true;
            Facade.SendNotificationImmediately("EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT");
            
            await FSTask.Delay(200000);
            if (m_wait_ide_saving_result)
            {
                Facade.ShowHint("保存超时，直接退出");
                onIdeSaveResult(LiveCourseIDESaveStatus.Failed);
            }
        }

        /// <summary>
        /// Ignored unless a save is awaited and the status is final; clearing the flag first makes
        /// the real result and the timeout quit only once between them.
        /// </summary>
        protected void onIdeSaveResult(LiveCourseIDESaveStatus status)
        {
            if (!m_wait_ide_saving_result || status == LiveCourseIDESaveStatus.Saving) return;
            m_wait_ide_saving_result = false;
            quitLiveRoom();
        }

        /// <summary>
        /// Virtual exit step for the small-class path; this version asks for the live course to be
        /// left.
        /// </summary>
        protected virtual void quitLiveRoom()
        {
            Debug.Log("[Live Course Class] Quit live class.");
            Facade.SendNotificationImmediately(CMD_LIVE_COURSE_EXIT_LIVE_COURSE, new object[] { true });
        }

        /// <summary>
        /// Same exit prompt as the back buttons, but sent through the queued SendNotification and
        /// without clearing the tip queue, so while another box is open the prompt is queued, or
        /// dropped if the same text is already waiting.
        /// </summary>
        protected void onBackClick() {
            Debug.LogFormat("_onBackClick");
            if (m_wait_ide_saving_result)
            {
                Facade.ShowHint("正在等待IDE保存结束");
                return;
            }
            VeryFacade.Instance.SendNotification(EVENT_LIVE_ROOM_TIPS, new object[] { "是否退出直播间？", new Action(() => {
                m_quite_mode = 1;
                mProxy.ResetLiveOverGoBtcLessonData();
                _navigateBack(); } ), "确定", "取消" });
        }

        /// <summary>
        /// Marks the leave as mode 0; only the small class actually navigates back here.
        /// </summary>
        protected void ExitLive()
        {
            m_quite_mode = 0;
            if ((this as LiveRoomSmallClassBaseMediator) != null)
            {
                _navigateBack();
            }
        }
        /// <summary>
        /// Asks to enter the related unit with this class info; in the base class ExitLive does not
        /// leave the room first.
        /// </summary>
        protected void GoLearnBtnClicked()
        {
            ExitLive();
            Facade.SendNotification(CMD_ENTER_LIVE_RELATED_UNIT, m_live_info);
        }

        /// <summary>
        /// Stores the course info in the lesson model before leaving, so the lesson side can read
        /// it after the room closes.
        /// </summary>
        protected void LiveEndGoLearnBtnClicked()
        {
            LessonProxy lessonProxy = (LessonProxy)VeryFacade.Instance.RetrieveProxy(LessonProxy.NAME);
            lessonProxy.model.keepLearnAILiveInfo = m_live_info.courseInfo;
            ExitLive();
        }
    }
}

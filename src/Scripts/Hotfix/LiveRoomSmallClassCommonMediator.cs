/*
 * Runs the small-class live room screen. OnCreate binds widgets from the view by name and wires
 * the speaker, camera, mic, quality, help and back buttons to LivePlayerManager and the self
 * student data. OnRegister loads the live info and awaits _connect, which initialises the player,
 * announces entry and joins the media and message rooms. From then on, HandleNotification moves
 * the main "state" controller, and dialogs share one queue kept in m_tips_show and m_tips_data.
 * _onUpdate drives the elapsed clock and the start countdown, and m_is_visible stops async work
 * after OnRemove. Leaving goes through _navigateBack, which can wait for an IDE save before
 * sending the exit command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Agora.Rtc;
using Common;
using SensorsAnalytics;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using DeviceInfo = VeryFS.Framework.App.DeviceInfo;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using static Scripts.Hotfix.LiveCourseMorton.LiveCourseIDESaveStatus;
using FSTask = VeryFS.Utilities.Async.FSTask;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Base mediator for small-class rooms. setControllerState and quitLiveRoom are virtual, and
    /// _navigateBack only goes on when the instance is a LiveRoomAdaptSmallClass whose
    /// EnableQuitLiveRoom returns true.
    /// </summary>
    public class LiveRoomSmallClassCommonMediator : VeryMediator
    {
        /// <summary>
        /// Returned as-is by ListNotificationInterests; each of these names has a matching case in
        /// HandleNotification, so adding a name here needs a case there as well.
        /// </summary>
        static readonly string[] notificationInterests = new string[]
{
            "EVENT_LIVE_ROOM_ENTER",
            "EVENT_LIVE_ROOM_LEAVE",
            "EVENT_LIVE_ROOM_MAIN_SCREEN",
            "EVENT_LIVE_ROOM_CAMERA",
            "EVENT_LIVE_ROOM_TEACHER_STATE",
            "EVENT_LIVE_ROOM_NET_ERROR",
            "EVENT_LIVE_ROOM_NET_ERROR_REFRESH",
            "EVENT_LIVE_ROOM_EMPTY",
            "EVENT_LIVE_ROOM_QUIT",
            "APP_STATE_PAUSE",
            "EVENT_LIVE_ROOM_UPDATE_STATE",
            "EVENT_LIVE_ROOM_TIPS",
            "EVENT_LIVE_ROOM_TOAST_TIPS",
            "EVENT_LIVE_ROOM_UPDATE_DEVICE",
            "EVENT_LIVE_ROOM_REMOTE_MIC_VOLUME",
            "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME",
            "EVENT_LIVE_ROOM_TEACHER_MIC_VOLUME",
            "EVENT_LIVE_ROOM_UPDATE_TEACHER_NET_STATE",
            "EVENT_LIVE_ROOM_TEACHER_MIC_STATE",
            "EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE",
            "EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME",
            "EVENT_LIVE_ROOM_PRAISE_UPDATE",
            "EVT_LIVE_COURSE_PREPARED_END",
            "EVT_LIVE_COURSE_START_QUIZ",
            "EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE",
            "EVT_QUICK_HAND_UP_STATUS_CHANGE",
            "EVT_STUDENT_PARTAKE_HAND_UP",
            "EVT_QUICK_HAND_UP_STUDENT_LIST_CHANGE",
        };

        public override string MediatorName { get { return nameof(LiveRoomSmallClassCommonMediator); } }

        /// <summary>
        /// Student slot components, where index i pairs with LivePlayerManager.GetStudentData(i)
        /// and with GetStudentInCurPageIndex. While the list is empty, every loop over it does
        /// nothing and the volume handlers break at their bounds test.
        /// </summary>
        protected List<GComponent> m_student_screens = new List<GComponent>();

        /// <summary>
        /// Assigned only in OnRegister from args[0]; it stays null until then, and handlers that
        /// read liveId dereference it.
        /// </summary>
        protected LiveClassInfo m_live_info { get; private set; }
        protected AppProxy mProxy;

        /// <summary>
        /// Taken from LivePlayerManager in OnCreate and compared by reference in
        /// _refreshStudentItem to append "(我)" to the local student's name.
        /// </summary>
        protected LiveStudentData m_self_data;

        /// <summary>
        /// Main page controller whose selectedIndex is the screen state; it is written through
        /// setControllerState and read by _isNeedOptState and _checkWaitTime.
        /// </summary>
        protected Controller m_controller_state;
        private Controller m_controller_teacher_camera;
        private Controller m_controller_teacher_state;
        private Controller m_controller_teacher_net;
        private Controller m_controller_mine_net;
        protected GComponent m_com_teacher;

        private GLoader m_bg_loader;
        private GLoader m_main_screen;
        private GLoader m_sub_screen;

        GButton m_btn_back;
        GButton m_btn_leave;
        GTextField m_text_leave;
        GImage m_mic_sound;
        GImage m_mic_sound_teacher;
        GComponent m_tips_box;

        GLabel m_device_box;
        GComponent m_quality_box;

        GComponent m_toast_tips;
        GTextField m_text_toast;

        GTextField m_text_live_time;
        GTextField m_text_wait_time;
        GTextField m_text_wait_time_m;
        GTextField m_text_wait_time_s;

        /// <summary>
        /// True from OnRegister until OnRemove; async code tests it after each await so a removed
        /// room stops connecting, counting down or tracking.
        /// </summary>
        private bool m_is_visible;
        /// <summary>
        /// Set when the teacher-state notification reports anything other than EXIST, cleared on
        /// the next EXIST. enableMortonCourse(false) reads it to pick NORMAL over REFRESH.
        /// </summary>
        private bool m_teacher_leave = false;
        /// <summary>
        /// default(DateTime), whose Year is 1, means the live has not started; _isLiveBegin and the
        /// ENTER handler test Year for exactly this.
        /// </summary>
        private DateTime m_live_start_time;
        private float m_enter_live_time = 0f;
        /// <summary>
        /// Reset at the start of each _connect, so after a reconnect the leave log's percentages
        /// cover only the latest connection.
        /// </summary>
        private float m_live_connect_time = 0f;
        /// <summary>
        /// Read only by _trackLeaveLog, which reports 0 as "live_end" and any other value as
        /// "pop_exit".
        /// </summary>
        private int m_quite_mode = 0; //0直播结束 1 退出直播间
        /// <summary>
        /// Shared by the camera and mic buttons, so a click on either within 1 second of the last
        /// accepted click on either is refused.
        /// </summary>
        private float m_click_time = 0f;
        /// <summary>
        /// Text of the dialog now on screen; an incoming tip with the same text is dropped instead
        /// of queued.
        /// </summary>
        private string m_cur_tips;

        /// <summary>
        /// True while leaving waits for the IDE to save. The back buttons refuse to act while it is
        /// set, and onIdeSaveResult, the end of OnRegister and OnRemove clear it.
        /// </summary>
        protected bool m_wait_ide_saving_result = false;

        /// <summary>
        /// First-in first-out queue of tips that arrived while a dialog was open; _checkHasTips
        /// shows the head once the current dialog closes.
        /// </summary>
        private List<LiveRoomTipsData> m_tips_data = new List<LiveRoomTipsData>();
        private bool m_tips_show = false;

        private bool m_main_screen_visible = false;
        /// <summary>
        /// Cause code from the last NET_ERROR body, 0 when the body is null; it is sent again with
        /// the refresh-click event.
        /// </summary>
        private int m_net_error_type = 0;

        private FSTimer m_toast_timer;
        private int m_toast_count = 0;

        /// <summary>
        /// Last time the elapsed clock was redrawn; 0 makes the first frame after OnRegister redraw
        /// at once.
        /// </summary>
        private float m_last_update_time = 0;

        /// <summary>
        /// Must run before OnRegister, which reads m_quality_box, m_mic_sound, m_mic_sound_teacher
        /// and the controllers bound here.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            m_self_data = LivePlayerManager.Instance.SelfStudentData;
            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            m_bg_loader = ViewComponent.GetChild("bgLoader").asLoader;
            // Low-memory devices get the lighter background texture; both paths point at the same
            // loader.
            if (DeviceInfo.LowMemoryDevice)
                m_bg_loader.url = "texture/background/12_low.png";
            else
                m_bg_loader.url = "texture/background/12.png";
            m_controller_state = ViewComponent.GetController("state");

            m_com_teacher = ViewComponent.GetChild("teacher").asCom;

            m_controller_teacher_camera = m_com_teacher.GetController("camera_state");
            m_controller_teacher_state = ViewComponent.GetController("teacher_state");

            m_main_screen = ViewComponent.GetChild("screen1").asLoader;
            // Main and sub loaders are later handed to SetVideoSurface in _connect and have their
            // textures cleared by _reset.
            m_sub_screen = ViewComponent.GetChildByPath("teacher.screen2.screen2").asLoader;

            m_mic_sound_teacher = ViewComponent.GetChildByPath("teacher.sound").asImage;

            m_btn_back = ViewComponent.GetChild("btnNavBack").asButton;
            // Back button: refused while an IDE save is awaited. Otherwise it asks for
            // confirmation, and only on confirm sets quit mode 1, resets the lesson-over data and
            // navigates back.
            m_btn_back.onClick.Add(() =>
            {
                if (m_wait_ide_saving_result)
                {
                    Facade.ShowHint("正在等待IDE保存结束", false);
                    return;
                }

                Action sure = () =>
                {
                    m_quite_mode = 1;
                    mProxy.ResetLiveOverGoBtcLessonData();
                    _navigateBack();
                };

                // Emptying the queue and clearing m_tips_show first makes the TIPS handler show
                // this prompt at once instead of queuing it or dropping it as a duplicate.
                m_tips_data.Clear();
                m_tips_show = false;
                UIMsgBox.WindowInstance?.Hide();
                // Body layout [text, confirm action, first button, second button]; the non-empty
                // second label makes the TIPS handler pick a two-button box.
                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TIPS", new object[] { "是否退出直播间？", sure, "确定", "取消" });
            });

            GButton btnGotoLearn = ViewComponent.GetChild("btnGotoLearn").asButton;
            btnGotoLearn.onClick.Add(GoLearnBtnClicked);

            // The btnGotoLearn variable is reused here for the refresh button, whose click goes
            // through the same path as a NET_ERROR_REFRESH notification.
            btnGotoLearn = ViewComponent.GetChild("btnRefreshNet").asButton;
            btnGotoLearn.onClick.Add(() =>
            {
                _onRefreshBtnClick();
            });
            m_text_leave = ViewComponent.GetChild("leave2").asTextField;
            m_btn_leave = ViewComponent.GetChild("btnLeaveLive").asButton;
            // Leave button on the end screen: quit mode 0, so the leave log reports "live_end".
            m_btn_leave.onClick.Add(() =>
            {
                m_quite_mode = 0;
                _navigateBack();
            });

            m_controller_mine_net = ViewComponent.GetController("mine_net_state");
            m_controller_teacher_net = m_com_teacher.GetController("teacher_net_state");

            m_text_live_time = ViewComponent.GetChild("live_time").asTextField;
            m_text_wait_time = ViewComponent.GetChild("waitTimeMS").asTextField;
            m_text_wait_time_m = ViewComponent.GetChild("waitTimeM").asTextField;
            m_text_wait_time_s = ViewComponent.GetChild("waitTimeS").asTextField;

            GButton btn = ViewComponent.GetChild("btnHelp").asButton;
            btn.onClick.Add(() =>
            {
                m_device_box.visible = !m_device_box.visible;
            });

            // Opening the quality picker sets the button's own state controller to 1; closing it
            // by the background or by a choice puts it back to 0.
            btn = ViewComponent.GetChild("btnChangeQuality").asButton;
            btn.onClick.Add(() =>
            {
                m_quality_box.visible = true;
                ViewComponent.GetChild("btnChangeQuality").asButton.GetController("state").selectedIndex = 1;
            });

            m_quality_box = ViewComponent.GetChild("liveBoxQualty").asCom;
            m_quality_box.visible = false;
            m_quality_box.GetChild("bgclick").asGraph.onClick.Add(() =>
            {
                m_quality_box.visible = false;
                ViewComponent.GetChild("btnChangeQuality").asButton.GetController("state").selectedIndex = 0;
            });

            // Normal mode: unmutes all remote video, renames the button, shows a toast and tracks
            // a switch from audio_mode to normal_mode. The tracked current mode is fixed, not read
            // from state.
            m_quality_box.GetChild("index0").asButton.onClick.Add(() =>
            {
                LivePlayerManager.Instance.MuteAllVideoStreams(false);
                ViewComponent.GetChildByPath("btnChangeQuality.title").asTextField.text = "正常模式";
                m_quality_box.visible = false;
                ViewComponent.GetChild("btnChangeQuality").asButton.GetController("state").selectedIndex = 0;
                _showToastTips("正常模式可以观看所有视频画面");
                var json = new JsonData();
                json["liveId"] = m_live_info.liveId;
                json["current_mode"] = "audio_mode";
                json["after_mode"] = "normal_mode";
                json["live_type"] = "stove_class_live";
                mProxy.TrackSensorsEvent("u3d_live_mode_switch", json);
            });
            // Audio mode: mutes all remote video streams; the mode survives re-entry because
            // OnRegister reads MuteAllVideoStream.
            m_quality_box.GetChild("index1").asButton.onClick.Add(() =>
            {
                LivePlayerManager.Instance.MuteAllVideoStreams(true);
                ViewComponent.GetChildByPath("btnChangeQuality.title").asTextField.text = "音频模式";
                m_quality_box.visible = false;
                ViewComponent.GetChild("btnChangeQuality").asButton.GetController("state").selectedIndex = 0;
                _showToastTips("音频模式下不展示老师及同学视频画面哦~");
                var json = new JsonData();
                json["liveId"] = m_live_info.liveId;
                json["current_mode"] = "normal_mode";
                json["after_mode"] = "audio_mode";
                json["live_type"] = "stove_class_live";
                mProxy.TrackSensorsEvent("u3d_live_mode_switch", json);
            });

            m_toast_tips = ViewComponent.GetChild("toastTips").asCom;
            m_toast_tips.visible = false;
            m_text_toast = m_toast_tips.GetChild("title").asTextField;

            m_tips_box = ViewComponent.GetChild("liveBoxTips").asCom;
            m_tips_box.visible = false;
            m_tips_box.GetChild("closeBtn").asButton.onClick.Add(() =>
            {
                m_tips_box.visible = false;
            });
            m_tips_box.GetChild("bgclick").asGraph.onClick.Add(() =>
            {
                m_tips_box.visible = false;
            });

            m_device_box = ViewComponent.GetChild("liveBoxDevice").asLabel;
            m_device_box.visible = false;
            m_device_box.GetChild("closeBtn").asButton.onClick.Add(() =>
            {
                m_device_box.visible = false;
            });

            // Speaker toggle: CurSound 0 becomes 100, and any other value becomes 0, so a level of
            // 40 set elsewhere switches off. The icon is refreshed before the volume is applied.
            GGraph bg = ViewComponent.GetChild("btnSound").asButton.GetChild("bg").asGraph;
            bg.onClick.Add(() =>
            {
                if (!m_self_data.SoundWork)
                {
                    _showToastTips("没有找到扬声器设备！");
                    return;
                }
                if (LivePlayerManager.Instance.CurSound == 0)
                {
                    LivePlayerManager.Instance.CurSound = 100;
                    _showToastTips("扬声器开启");
                }
                else
                {
                    LivePlayerManager.Instance.CurSound = 0;
                    _showToastTips("扬声器关闭");
                }
                _updateBottomSoundState();
                LivePlayerManager.Instance.AdjustVolume(LivePlayerManager.Instance.CurSound);

            });
            // The popup arrows open the same device window with a selector: 0 for speaker, 1 for
            // camera, 2 for mic, plus the button to anchor to.
            bg = ViewComponent.GetChild("btnSound").asButton.GetChild("popup").asGraph;
            bg.onClick.Add(() =>
            {
                if (!m_self_data.SoundWork) {
                    _showToastTips("没有找到扬声器设备！");
                    return;
                }
                VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main",new object[] { 0, ViewComponent.GetChild("btnSound").asButton }, false);
            });

            // Camera click, checked in this order: live begun, 1-second throttle, device present,
            // class-wide lock, own lock, then toggle. The throttle time is stored before the
            // device check, so a click refused for a missing camera still restarts the 1-second
            // window.
            bg = ViewComponent.GetChild("btnCamera").asButton.GetChild("bg").asGraph;
            bg.onClick.Add(() =>
            {
                if (!_isLiveBegin())
                {
                    _showToastTips("请等待老师开播");
                    return;
                }
                if (Time.realtimeSinceStartup - m_click_time < 1f) {
                    _showToastTips("不要快速点击哦~");
                    return;
                }
                m_click_time = Time.realtimeSinceStartup;
                if (!m_self_data.VideoWork)
                {
                    _cameraJump();
                    var json = new JsonData();
                    json["liveId"] = m_live_info.liveId;
                    json["uid"] = mProxy.UserId;
                    json["live_type"] = "stove_class_live";
                    json["page"] = "live_room_page";
                    json["status"] = "no_permissions";
                    mProxy.TrackSensorsEvent("u3d_live_camera_click", json);
                    return;
                }
                // The class-wide lock is a static flag on LiveStudentData and beats the
                // per-student state.
                if (LiveStudentData.AllVideoLock)
                {
                    _showToastTips("老师已开启全员摄像头关闭，不能打开！");
                    return;
                }
                // When the student's own camera is locked, VideoMute is cleared before the request
                // dialog, whatever the user answers there.
                if (m_self_data.VideoLock)
                {
                    m_self_data.VideoMute = false;
                    _requestOpenDevice("video");
                    return;
                }
                // Flips the mute flag and then lets the player apply it; the toast and icon follow
                // the new value.
                m_self_data.VideoMute = !m_self_data.VideoMute;
                LivePlayerManager.Instance.OnCameraSwitch();
                if (m_self_data.VideoMute)
                {
                    _showToastTips("摄像头关闭");
                }
                else
                {
                    _showToastTips("摄像头开启");
                }
                _updateBottomVideoState();
                LivePlayerManager.Instance.CheckSelfVideoEnable();
                // Tracks camera end with end_type "self_end" when turned off and camera start
                // otherwise; both fill the common properties, unlike the mic events.
                if (m_self_data.VideoMute)
                {
                    Dictionary<string, object> track_data = mProxy.BuildLiveTrackProperties();
                    track_data["end_type"] = "self_end";
                    mProxy.FillCommonTrackProperties(track_data, true);
                    SensorsDataAPI.Track("coding_live_camera_end", track_data);
                }
                else
                {
                    Dictionary<string, object> track_data = mProxy.BuildLiveTrackProperties();
                    mProxy.FillCommonTrackProperties(track_data, true);
                    SensorsDataAPI.Track("coding_live_camera_start", track_data);
                }
            });
            bg = ViewComponent.GetChild("btnCamera").asButton.GetChild("popup").asGraph;
            bg.onClick.Add(() =>
            {
                if (!m_self_data.VideoWork)
                {
                    _cameraJump();
                    return;
                }
                VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main", new object[] { 1, ViewComponent.GetChild("btnCamera").asButton }, false);
            });

            // Mic click mirrors the camera flow without a class-wide lock check. Muting also
            // zeroes the level meter, and every toggle broadcasts EVENT_LIVE_ROOM_UPDATE_STUDENT
            // with the self data.
            bg = ViewComponent.GetChild("btnMic").asButton.GetChild("bg").asGraph;
            bg.onClick.Add(() =>
            {
                if (!_isLiveBegin())
                {
                    _showToastTips("请等待老师开播");
                    return;
                }
                if (Time.realtimeSinceStartup - m_click_time < 1f) {
                    _showToastTips("不要快速点击哦~");
                    return;
                }
                m_click_time = Time.realtimeSinceStartup;
                if (!m_self_data.AudioWork)
                {
                    _micJump();
                    var json = new JsonData();
                    json["liveId"] = m_live_info.liveId;
                    json["uid"] = mProxy.UserId;
                    json["live_type"] = "stove_class_live";
                    json["page"] = "live_room_page";
                    json["status"] = "no_permissions";
                    mProxy.TrackSensorsEvent("u3d_live_mic_click", json);
                    return;
                }
                if (m_self_data.AudioLock)
                {
                    m_self_data.AudioMute = false;
                    _requestOpenDevice("audio");
                    return;
                }
                m_self_data.AudioMute = !m_self_data.AudioMute;
                LivePlayerManager.Instance.OnMicSwitch();
                if (m_self_data.AudioMute)
                {
                    _showToastTips("麦克风关闭");
                    m_mic_sound.fillAmount = 0;
                }
                else
                {
                    _showToastTips("麦克风开启");
                }
                _updateBottomAudioState();
                LivePlayerManager.Instance.CheckSelfAudioEnable();
                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT", m_self_data);
                if (m_self_data.AudioMute) {
                    Dictionary<string, object> track_data = mProxy.BuildLiveTrackProperties();
                    track_data["end_type"] = "self_end";
                    SensorsDataAPI.Track("coding_live_mic_end", track_data);
                } else {
                    Dictionary<string, object> track_data = mProxy.BuildLiveTrackProperties();
                    SensorsDataAPI.Track("coding_live_mic_start", track_data);
                }
            });

            bg = ViewComponent.GetChild("btnMic").asButton.GetChild("popup").asGraph;
            bg.onClick.Add(() =>
            {
                if (!m_self_data.AudioWork) {
                    _micJump();
                    return;
                }
                VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main", new object[] { 2, ViewComponent.GetChild("btnMic").asButton }, false);
            });
            // Bound after the handlers that use it; those handlers read the field only when
            // clicked, after OnCreate has finished.
            m_mic_sound = ViewComponent.GetChild("btnMic").asButton.GetChild("sound").asImage;

            ViewComponent.GetChild("btnChat").onClick.Add(()=>
            {
                Facade.SendNotification("EVENT_LIVE_ROOM_SHOWPOPUPCHATLIST");
            });
        }

        /// <summary>
        /// async void, so its caller does not wait: _connect continues in the background and any
        /// exception is only logged by the catch below.
        /// </summary>
        public override async void OnRegister(params object[] args)
        {
            try
            {
                // Subscribed before the live info is set, so the first frames of _onUpdate and
                // _checkWaitTime see a null m_live_info and show no clock or countdown.
                AppModule.onUpdate += _onUpdate;

                HotLog.LogTrack(MediatorName, "OnRegister");

                base.OnRegister(args);
                mProxy.Status = AppStatus.LivingClass;

                MortonMultiWindowUtils.SetSubwindowTeacherLiveScreen(mProxy.CurLiveClassInfo, m_main_screen);

                m_bg_loader.visible = true;

                setControllerState((int)CommonControllerState.CONTROLLER_STATE_NORMAL);
                // Teacher camera index 2 is the no-teacher view, which the LEAVE handler also
                // sets; 0 and 1 mean camera on and off, as set by the CAMERA case.
                m_controller_teacher_camera.selectedIndex = 2;

                m_is_visible = true;
                // Picker index and button title follow MuteAllVideoStream, so the mode chosen
                // before stays in force on re-entry.
                if (LivePlayerManager.Instance.MuteAllVideoStream) {
                    m_quality_box.GetController("index").selectedIndex = 1;
                    ViewComponent.GetChildByPath("btnChangeQuality.title").asTextField.text = "音频模式";
                } else {
                    m_quality_box.GetController("index").selectedIndex = 0;
                    ViewComponent.GetChildByPath("btnChangeQuality.title").asTextField.text = "正常模式";
                }

                
                m_last_update_time = 0f;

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

                // Passing null puts every slot into its empty view with a zeroed level meter until
                // real data arrives.
                for (int i = 0; i < m_student_screens.Count; i++) {
                    _refreshStudentItem(m_student_screens[i], null);
                }

                // Without an argument no live info is loaded and no connection is made; only the
                // UI reset above takes effect.
                if (args != null && args.Length > 0)
                {
                    m_tips_box.visible = true;
                    m_live_info = args[0] as LiveClassInfo;
                    LivePlayerManager.Instance.CurLiveClassInfo = m_live_info;
                    Debug.LogFormat("当前直播数据 {0}", m_live_info);
                    ViewComponent.GetChildByPath("teacher.name").asTextField.text = m_live_info.nickName;
                    ViewComponent.GetChild("title").asTextField.text = m_live_info.liveName;
                    // stime is parsed with the pattern "yyyy.MM.dd HH:mm:ss" set as the short date
                    // pattern. An empty stime leaves the default, so a regular class counts as not
                    // begun until the ENTER notification sets the start time.
                    if (!string.IsNullOrEmpty(m_live_info.stime))
                    {
                        DateTimeFormatInfo dtformat = new DateTimeFormatInfo();
                        dtformat.ShortDatePattern = "yyyy.MM.dd HH:mm:ss";
                        m_live_start_time = Convert.ToDateTime(m_live_info.stime, dtformat);
                    }
                    else
                    {
                        m_live_start_time = default(DateTime);
                    }

                    _checkWaitTime();

                    // If the room was removed while connecting, it returns before recording entry
                    // time or sending the enter event.
                    await _connect();
                    if (!m_is_visible)
                        return;

                    m_enter_live_time = Time.realtimeSinceStartup;
                    m_wait_ide_saving_result = false;

                    Debug.LogFormat("LiveRoomCommonMediator OnRegister end");
                    _trackEnterLog();
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("LiveRoomCommonMediator OnRegister error {0} {1}", ex.ToString(), ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps EnterLiveMode 0, 1 and 2 to "popup", "list" and "course"; any other value leaves
        /// "source" unset. enter_take_time is seconds since mProxy.EnterLiveTime, for example 3.5
        /// when entered 3.5 s after it was stamped.
        /// </summary>
        private void _trackEnterLog()
        {
            try
            {
                Dictionary<string, object> track_data = mProxy.BuildLiveTrackProperties();
                if (mProxy.EnterLiveMode == 0)
                {
                    track_data["source"] = "popup";
                }
                else if (mProxy.EnterLiveMode == 1)
                {
                    track_data["source"] = "list";
                }
                else if (mProxy.EnterLiveMode == 2)
                {
                    track_data["source"] = "course";
                }
                track_data["enter_take_time"] = Time.realtimeSinceStartup - mProxy.EnterLiveTime;
                DeviceStateHelper.FillMicAndCamState(track_data);
                SensorsDataAPI.Track("coding_live_enter", track_data);
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("send _trackEnterLog track error {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Sent only when a LiveReport exists, after OnLiveEnd closes it. Each stuck rate is frozen
        /// seconds over seconds since the last _connect, times 100, rounded to 2 places: 12 s
        /// frozen in 600 s gives "2%", and 7 s in 300 s gives "2.33%". It is also called on
        /// NET_ERROR, so one room can send more than one leave event.
        /// </summary>
        private void _trackLeaveLog()
        {
            try
            {
                float lessenTime = Time.realtimeSinceStartup - m_live_connect_time;
                if (LivePlayerManager.Instance.LiveReport != null)
                {
                    LivePlayerManager.Instance.LiveReport.OnLiveEnd();
                    Dictionary<string, object> track_data = mProxy.BuildLiveTrackProperties();
                    track_data["end_type"] = m_quite_mode == 0 ? "live_end" : "pop_exit";
                    track_data["coding_live_open_mic_start"] = LivePlayerManager.Instance.LiveReport.OpenMicTime;
                    track_data["coding_live_speak_start"] = LivePlayerManager.Instance.LiveReport.SpeakTime;
                    track_data["coding_live_audio_stuck_teacher"] = string.Format("{0}%", Math.Round((LivePlayerManager.Instance.LiveReport.TeacherAudioTotalFrozenTime / lessenTime) * 100,2));
                    track_data["coding_live_video_stuck_teacher"] = string.Format("{0}%", Math.Round(LivePlayerManager.Instance.LiveReport.TeacherVideoTotalFrozenTime / lessenTime * 100, 2));
                    track_data["coding_live_audio_stuck_student"] = string.Format("{0}%", Math.Round(LivePlayerManager.Instance.LiveReport.GetStudentAudioTotalFrozenTime() / lessenTime * 100, 2));
                    track_data["coding_live_video_stuck_student"] = string.Format("{0}%", Math.Round(LivePlayerManager.Instance.LiveReport.GetStudentVideoTotalFrozenTime() / lessenTime * 100, 2));
                    Debug.LogFormat("coding_live_leave SpeakTime {0}", LivePlayerManager.Instance.LiveReport.SpeakTime);
                    Debug.LogFormat("coding_live_leave teacher {0} {1} {2}", lessenTime, LivePlayerManager.Instance.LiveReport.TeacherAudioTotalFrozenTime,track_data["coding_live_audio_stuck_teacher"]);
                    Debug.LogFormat("coding_live_leave student {0} {1} {2}", lessenTime, LivePlayerManager.Instance.LiveReport.GetStudentAudioTotalFrozenTime(), track_data["coding_live_audio_stuck_student"]);
                    SensorsDataAPI.Track("coding_live_leave", track_data);
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("send _trackLeaveLog track error {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Tracking and the LEAVE message read mProxy.CurLiveClassInfo, so they must run before it
        /// is set to null; that property is dereferenced here without a null test.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");

            _trackLeaveLog();

            // The LEAVE payload carries the same device flags as the ENTER one, plus role 1 and
            // math 0.
            if (mProxy.CurLiveClassInfo.isRegularClassLive)
            {
                JsonData json = new JsonData();
                json["status"] = "LEAVE";
                json["audioMute"] = m_self_data.AudioMute ? 1 : 0;
                json["videoMute"] = m_self_data.VideoMute ? 1 : 0;
                json["audioWork"] = m_self_data.AudioWork ? 1 : 0;
                json["videoWork"] = m_self_data.VideoWork ? 1 : 0;
                json["role"] = 1;
                json["math"] = 0;
                json["deviceUniqueIdentifier"] = SystemInfo.deviceUniqueIdentifier;
                json["deviceInfo"] = LivePlayerManager.Instance.FormatDeviceDeviceInfo();
                json["duid"] = SystemInfo.deviceUniqueIdentifier;
                LivePlayerManager.Instance.SendLiveMsg(ConversationType.LiveRoom, MsgType.Release, json);
            }

            mProxy.CurLiveClassInfo = null;


            UIMsgBox.WindowInstance?.Hide();
            GRoot.inst.CloseModalWait();
            // Unsubscribing stops the clock; m_is_visible going false below ends pending async
            // continuations in _connect, the end countdown and OnRegister.
            AppModule.onUpdate -= _onUpdate;

            m_tips_data.Clear();
            m_tips_show = false;
            m_cur_tips = string.Empty;
            m_is_visible = false;
            m_teacher_leave = false;
            m_main_screen_visible = false;

            m_controller_teacher_state.selectedIndex = 0;
            // _reset releases the player through UnInit; after this only a new OnRegister and
            // _connect bring it back.
            _reset();

            mProxy.ClearRealTimeLiveData();
            mProxy.SetLastLiveRequestTime(Int32.MinValue);
            // Cancelling the toast timer and zeroing the count leaves no callback that could touch
            // the toast after removal.
            if (m_toast_timer != null)
                m_toast_timer.Cancel();
            m_toast_timer = null;
            m_toast_tips.visible = false;
            m_toast_count = 0;

            m_wait_ide_saving_result = false;

            Facade.SendNotification("EVENT_LIVE_ROOM_HIDEPOPUPCHAT", true);
            Facade.SendNotification("EVENT_QUESTION_STATE", 1);

            // Puts back the teacher drag placeholder and the sub-screen alpha that the
            // VIDEO_DRAG_UPDATE case may have changed.
            ViewComponent.GetChildByPath("teacher.showInDrag").visible = false;
            ViewComponent.GetChildByPath("teacher.screen2.screen2").alpha = 1f;

            base.OnRemove();
        }

        /// <summary>
        /// Shared by OnRemove, NET_ERROR and EMPTY: hides the help boxes, drops both screen
        /// textures and uninitialises the player. _connect's InitAll is what brings the player
        /// back.
        /// </summary>
        private void _reset()
        {
            m_tips_box.visible = false;
            m_device_box.visible = false;

            m_main_screen.texture = null;
            m_sub_screen.texture = null;

            LivePlayerManager.Instance.UnInit();
        }

        /// <summary>
        /// Connects in a fixed order: player init and device check, enter message, video surfaces,
        /// enter retries, praise request, media room join, message channel connect, then message
        /// room joins. The 200 ms waits are each followed by an m_is_visible test, so removal
        /// mid-way stops the sequence.
        /// </summary>
        private async FSTask _connect(bool _reconnect = false)
        {
            if (_reconnect)
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_BEGIN_RECONNECT");

            // Set again here so a reconnect through the refresh path reuses the room's own live
            // info.
            LivePlayerManager.Instance.CurLiveClassInfo = m_live_info;

            await FSTask.Delay(200);
            if (!m_is_visible)
                return;

            m_tips_data.Clear();
            m_tips_show = false;

            m_live_connect_time = Time.realtimeSinceStartup;
            LivePlayerManager.Instance.InitAll(eLivePlayerType.eLivePlayerTypeSpecial);
            LivePlayerManager.Instance.CheckDeviceWork(false);
            VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_DEVICE");
            // Enter payload; videoSwitch repeats videoMute. deviceInfo and duid are added only for
            // regular-class lives, matching the LEAVE payload in OnRemove.
            JsonData json = new JsonData();
            json["status"] = "ENTER";
            json["audioMute"] = m_self_data.AudioMute ? 1 : 0;
            json["videoMute"] = m_self_data.VideoMute ? 1 : 0;
            json["audioWork"] = m_self_data.AudioWork ? 1 : 0;
            json["videoWork"] = m_self_data.VideoWork ? 1 : 0;
            json["videoSwitch"] = m_self_data.VideoMute ? 1 : 0;
            json["deviceUniqueIdentifier"] = SystemInfo.deviceUniqueIdentifier;
            if (m_live_info.isRegularClassLive)
            {
                json["deviceInfo"] = LivePlayerManager.Instance.FormatDeviceDeviceInfo();
                json["duid"] = SystemInfo.deviceUniqueIdentifier;
            }

            LivePlayerManager.Instance.SendLiveMsg(ConversationType.LiveRoom, MsgType.Release, json);
            // Student loaders are collected in slot order, so player index i draws into
            // m_student_screens[i].
            LivePlayerManager.Instance.SetVideoSurface(m_main_screen, m_sub_screen);

            List<GLoader> screens = new List<GLoader>();
            for (int i = 0; i < m_student_screens.Count; i++)
            {
                screens.Add(m_student_screens[i].GetChild("screen").asLoader);
            }
            LivePlayerManager.Instance.SetStudentVideoSurface(null, screens);
            LivePlayerManager.Instance.AdjustVolume(LivePlayerManager.Instance.CurSound);
            if(m_live_info.courseInfo != null)
            {
                Debug.LogFormat("当前直播数据 courseInfo {0}", m_live_info.courseInfo);
            }
            
            await FSTask.Delay(200);
            if (!m_is_visible)
                return;

            // Resends the enter message up to 10 times, 200 ms apart, until IsEnterLiveRoom turns
            // true, so at most about 2 s extra. The join below runs even when no confirmation
            // came.
            for (int i = 0; i < 10; i++)
            {
                if (LivePlayerManager.Instance.IsEnterLiveRoom)
                    break;
                LivePlayerManager.Instance.SendLiveMsg(ConversationType.LiveRoom, MsgType.Release, json);
                await FSTask.Delay(200);

                if (!m_is_visible)
                    break;
            }

            if (!m_is_visible)
                return;

            LivePlayerManager.Instance.SendGetAllStudentPraiseMsg();

            // The media uid is "5" followed by the user id, for example 1234 gives 51234.
            // uint.Parse throws if the id is not numeric or the result exceeds 4294967295; in
            // OnRegister that exception is caught and logged.
            string sdkUid = "5" + mProxy.UserId;
            LivePlayerManager.Instance.JoinLiveRoom(m_live_info.liveId, uint.Parse(sdkUid));

            //加入成功后立即展示本端视频 防止视频推流失败导致黑屏问题
            _checkShowSelfCamera();

            // Joins the live id's message room, and also the group's room when the group is
            // non-empty and differs from the live id.
            await LivePlayerManager.Instance.MsgConnect(m_live_info.liveId, m_live_info.group);
            if (!m_is_visible)
                return;

            LivePlayerManager.Instance.JoinLiveMsgRoom(m_live_info.liveId);
            if (!string.IsNullOrEmpty(m_live_info.group) && m_live_info.group != m_live_info.liveId)
            {
                LivePlayerManager.Instance.JoinLiveMsgRoom(m_live_info.group);
            }

            if (m_live_info.isAdaptSmallClassLive) LivePlayerManager.Instance.SendGetAllStudentPos();

            // Only a reconnect announces success, matching the BEGIN_RECONNECT sent at the start.
            if (_reconnect)
                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_RECONNECT_SUCCESS");
        }

        /// <summary>
        /// async void, so exceptions from _connect are not observed here. Leaving the NET_ERROR
        /// state ends the error web capture; the state becomes LEARNING in a Morton course and
        /// REFRESH otherwise, with the teacher assumed present until told otherwise.
        /// </summary>
        private async void _onRefreshBtnClick()
        {
            if (m_controller_state.selectedIndex == (int)CommonControllerState.CONTROLLER_STATE_NET_ERROR)
            {
                UIUtil.EndCaptureWebView("live_room_net_error");
            }
            if (mProxy.isInMortonCourse) setControllerState((int)AdaptSmallControllerState.CONTROLLER_STATE_LEARNING);
            else setControllerState((int)CommonControllerState.CONTROLLER_STATE_REFRESH);
            m_controller_teacher_state.selectedIndex = (int)TeacherControllerState.CONTROLLER_STATE_EXIST;
            await _connect(true);

            // The refresh click is tracked after the reconnect finishes, with the cause saved by
            // the last NET_ERROR.
            JsonData json = new JsonData();
            json["liveId"] = m_live_info.liveId;
            json["uid"] = mProxy.UserId;
            json["type"] = (int)m_live_info.btype;
            json["causes"] = m_net_error_type;
            json["live_type"] = "stove_class_live";
            mProxy.TrackSensorsEvent("u3d_live_browser_click", json);
        }

        /// <summary>
        /// Pops the oldest queued tip and re-sends it with all six fields, so icon and second
        /// action survive. Callers clear m_tips_show first, so the TIPS handler displays it instead
        /// of queuing it again.
        /// </summary>
        private void _checkHasTips()
        {
            if (m_tips_data.Count > 0)
            {
                LiveRoomTipsData data = m_tips_data[0];
                m_tips_data.RemoveAt(0);
                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TIPS", new object[] { data.tips, data.action, data.btn1, data.btn2, data.icon , data.action1});
            }
        }

        /// <summary>
        /// Exact text match against the queue; together with the m_cur_tips test it keeps one copy
        /// of each message pending.
        /// </summary>
        private bool _hasSameTips(string _tips)
        {
            foreach (var item in m_tips_data)
            {
                if (item.tips == _tips)
                    return true;
            }
            return false;
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// async void: the LEAVE, EMPTY and TIPS cases await, and other notifications are handled
        /// while they wait, so state read after an await may have changed.
        /// </summary>
        public override async void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVENT_LIVE_ROOM_MAIN_SCREEN":
                {
                    // Body must be a boxed bool; any other type throws InvalidCastException.
                    bool toggle = (bool)notification.Body;
                    m_main_screen_visible = toggle;
                    break;
                }
                case "EVENT_LIVE_ROOM_CAMERA":
                {
                    bool toggle = (bool)notification.Body;
                    if (toggle)
                    {
                        m_controller_teacher_camera.selectedIndex = 0;
                    }
                    else
                    {
                        m_controller_teacher_camera.selectedIndex = 1;
                    }
                    break;
                }
                case "EVENT_LIVE_ROOM_ENTER":
                    // The teacher entering starts the clock only when no start time was parsed
                    // from stime; a parsed time is kept.
                    if (m_live_start_time.Year == 1)
                    {
                        m_live_start_time = DateTime.Now;
                    }
                    break;
                case "EVENT_LIVE_ROOM_LEAVE":
                    // Teacher left: camera goes to the no-teacher view, and a pending question is
                    // reopened through LiveRoomQuestion.Main.
                    m_controller_teacher_camera.selectedIndex = 2;
                    if(mProxy.LiveQuestionData != null)
                        VeryFacade.Instance.ShowMediators("LiveRoomQuestion.Main", new object[] { mProxy.LiveQuestionData });
                    
                    // An auto-next chapter counts only for regular-class lives with a current
                    // chapter marked autoNext and a next chapter present.
                    bool nextChapter = false;
                    if (mProxy.CurLiveClassInfo.isRegularClassLive && mProxy.CurLiveClassInfo.Chapter != null && mProxy.CurLiveClassInfo.Chapter.autoNext && mProxy.CurLiveClassInfo.NextChapter != null)
                    {
                        nextChapter = true;
                    }
                    await LiveOverGoItem.InitPracticeUnitAndChapterData(false);
                    bool havePracticeChapter = LiveOverGoItem.PracticeChapters != null && LiveOverGoItem.PracticeChapters.Count > 0;
                    // Any of these shows the continue screen instead of the end screen: auto-next
                    // chapter, practice chapters loaded by the await above, a non-regular adapt
                    // small class with valid course info, or the liveOverGoBtcClass flag. That
                    // screen mutes all remote video and the local mic.
                    if (nextChapter || havePracticeChapter || (!mProxy.CurLiveClassInfo.isRegularClassLive && m_live_info.isAdaptSmallClassLive && m_live_info.courseInfo != null && m_live_info.courseInfo.IsValid()) || mProxy.CurLiveClassInfo.liveOverGoBtcClass)
                    {
                        LivePlayerManager.Instance.MuteAllVideoStreams(true);
                        LivePlayerManager.Instance.CurLivePlayer?.MuteLocalAudioStream(true);
                        setControllerState((int)CommonControllerState.CONTROLLER_STATE_LIVE_OVER_GO);
                        break;
                    }
                    setControllerState((int)CommonControllerState.CONTROLLER_STATE_LIVE_END);
                    // End screen countdown: the labels show 10, 9 and so on down to 1, one per
                    // second. After the tenth wait it navigates back with quit mode 0, unless the
                    // room was removed meanwhile.
                    int time = 10;
                    while (time > 0)
                    {
                        m_btn_leave.title = string.Format("退出直播间{0}S", time);
                        m_text_leave.text = string.Format("{0}S后将自动退出直播间", time);
                        time -= 1;
                        await FSTask.Delay(1000);
                    }
                    if (m_is_visible)
                    {
                        m_quite_mode = 0;
                        _navigateBack();
                    }

                    break;
                case "APP_STATE_PAUSE":
                {
                    // Pausing silences output with volume 0; resuming reapplies CurSound, which
                    // the pause never changes.
                    bool pause = (bool)notification.Body;
                    Debug.LogFormat("liveroom APP_STATE_PAUSE {0}", pause);
                    if (pause)
                        LivePlayerManager.Instance.AdjustVolume(0);
                    else
                        LivePlayerManager.Instance.AdjustVolume(LivePlayerManager.Instance.CurSound);
                    break;
                }
                case "EVENT_LIVE_ROOM_TEACHER_STATE":
                {
                    // On EXIST: a teacher who had left clears the flag. Otherwise, if the teacher
                    // controller already shows LEAVE, the notification is ignored; else EXIST is
                    // shown. A camera not showing "on" (0) becomes "off" (1), replacing the
                    // no-teacher view.
                    int state = (int)notification.Body;
                    if (state == (int)TeacherControllerState.CONTROLLER_STATE_EXIST)
                    {
                        if (m_teacher_leave)
                        {
                            m_teacher_leave = false;
                        }
                        else
                        {
                            if (m_controller_teacher_state.selectedIndex == (int)TeacherControllerState.CONTROLLER_STATE_LEAVE)
                                break;
                            m_controller_teacher_state.selectedIndex = (int)TeacherControllerState.CONTROLLER_STATE_EXIST;
                        }

                        if (m_controller_teacher_camera.selectedIndex != 0)
                            m_controller_teacher_camera.selectedIndex = 1;

                        // Over, end and net-error screens are kept; otherwise a Morton course goes
                        // to LEARNING and other rooms to REFRESH.
                        if (_isNeedOptState())
                            break;
                        if (mProxy.isInMortonCourse)
                        {
                            setControllerState((int)AdaptSmallControllerState.CONTROLLER_STATE_LEARNING);
                        }
                        else
                        {
                            setControllerState((int)CommonControllerState.CONTROLLER_STATE_REFRESH);
                        }
                    }
                    else
                    {
                        // Any non-EXIST value marks the teacher as gone. Outside a Morton course
                        // the NORMAL screen comes back unless a kept screen is showing.
                        m_teacher_leave = true;
                        if (!mProxy.isInMortonCourse)
                        {
                            if (!_isNeedOptState())
                                setControllerState((int)CommonControllerState.CONTROLLER_STATE_NORMAL);
                        }
                    }
                    break;
                }
                case "EVENT_LIVE_ROOM_NET_ERROR":
                {
                    // Repeated errors are ignored while the error screen is up. The first one logs
                    // the leave, tears down the player and tracks the error screen being shown.
                    if (m_controller_state.selectedIndex == (int)CommonControllerState.CONTROLLER_STATE_NET_ERROR)
                    {
                        break;
                    }
                    setControllerState((int)CommonControllerState.CONTROLLER_STATE_NET_ERROR);
                    _trackLeaveLog();
                    _reset();

                    JsonData json = new JsonData();
                    json["liveId"] = m_live_info.liveId;
                    json["uid"] = mProxy.UserId;
                    json["type"] = (int)m_live_info.btype;
                    // A null body means cause 0; otherwise it must be a boxed int.
                    if (notification.Body == null)
                        m_net_error_type = 0;
                    else
                    {
                        m_net_error_type = (int)notification.Body;
                    }
                    json["causes"] = m_net_error_type;
                    json["live_type"] = "stove_class_live";
                    mProxy.TrackSensorsEvent("u3d_live_browser_show", json);
                    break;
                }
                case "EVENT_LIVE_ROOM_NET_ERROR_REFRESH":
                {
                    // Not awaited: the reconnect runs on while this handler returns.
                    _onRefreshBtnClick();
                    break;
                }
                // Account entered from another device: tears down, clears every pending tip, shows
                // a one-button notice (the multi-window style in sub-window mode), and navigates
                // back once it is dismissed.
                case "EVENT_LIVE_ROOM_EMPTY":
                {
                    setControllerState((int)CommonControllerState.CONTROLLER_STATUE_EMPTY);
                    _reset();

                    m_tips_data.Clear();
                    m_tips_show = false;
                    UIMsgBox.WindowInstance?.Hide();
                    if (UIModule.IsSubWindowMode)
                        await UIUtil.MsgBox("MsgBoxStyle4.MultiWindowMain", string.Empty, "该账号已通过其他设备进入直播间，如非本人登录请及时修改密码。", "我知道了");
                    else
                        await UIUtil.MsgBox("MsgBoxStyle4.Common", string.Empty, "该账号已通过其他设备进入直播间，如非本人登录请及时修改密码。", "我知道了");
                    _navigateBack();
                    break;
                }  
                case "EVENT_LIVE_ROOM_QUIT":
                {
                    // Leaving by notification drops queued tips and any open box first, so no
                    // dialog action can run after the room starts to close.
                    m_tips_data.Clear();
                    m_tips_show = false;
                    UIMsgBox.WindowInstance?.Hide();
                    _navigateBack();
                    break;
                }
                case "EVENT_LIVE_ROOM_UPDATE_STATE":
                {
                    _updateBottomVideoState();
                    _updateBottomAudioState();
                    break;
                }
                case "EVENT_LIVE_ROOM_TIPS":
                {
                    // Body is object[]: [0] text, [1] action on result 1, [2] first button, [3]
                    // second button, [4] icon, [5] action on result 0. Missing entries keep the
                    // defaults, and a wrong type becomes null through as.
                    object[] array = notification.Body as object[];
                    string tips = array[0] as string;
                    string btn1 = string.Empty;
                    string btn2 = string.Empty;
                    MsgBoxType type = MsgBoxType.BtnOne;
                    Action action = null;
                    Action action1 = null;
                    string icon = string.Empty;
                    if (array.Length > 1)
                    {
                        action = array[1] as Action;
                    }
                    if (array.Length > 2)
                    {
                        btn1 = array[2] as string;
                        type = MsgBoxType.BtnOne;
                    }
                    if (array.Length > 3)
                    {
                        btn2 = array[3] as string;
                        // Two buttons only when the second label is non-empty, so {text, action,
                        // "确定", ""} still shows one button.
                        if (!string.IsNullOrEmpty(btn2))
                            type = MsgBoxType.BtnTwo;
                    }
                    if (array.Length > 4)
                    {
                        icon = array[4] as string;
                    }

                    if (array.Length > 5)
                    {
                        action1 = array[5] as Action;
                    }

                    // While a dialog is open, a tip equal to the current one or to a queued one is
                    // dropped; any other tip is queued with all its fields.
                    if (m_tips_show)
                    {
                        if (m_cur_tips == tips)
                            return;
                        if (_hasSameTips(tips))
                            return;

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
                    m_tips_show = true;
                    m_cur_tips = tips;

                    // With no icon, style 3 with the chosen button type is used; with an icon,
                    // style 5 gets text, both labels and the icon. In both, the multi-window
                    // variant is used in sub-window mode.
                    int ret;
                    if (string.IsNullOrEmpty(icon))
                    {
                        if (UIModule.IsSubWindowMode)
                            ret = await UIUtil.MsgBox("MsgBoxStyle3.MultiWindowMain", string.Empty, tips, btn1, btn2, type);
                        else
                            ret = await UIUtil.MsgBox("MsgBoxStyle3.Common", string.Empty, tips, btn1, btn2, type);
                    }
                    else
                    {
                        if (UIModule.IsSubWindowMode)
                            ret = await UIUtil.MsgBox("MsgBoxStyle5.MultiWindowMain", tips, btn1, btn2, icon);
                        else
                            ret = await UIUtil.MsgBox("MsgBoxStyle5.Common", tips, btn1, btn2, icon);
                    }

                    // Result 1 runs the confirm action and result 0 runs the second action; any
                    // other result runs neither. The next queued tip is then shown.
                    m_tips_show = false;
                    if ((ret == 1) && action != null)
                    {
                        action();
                    }
                    if ((ret == 0) && action1 != null)
                    {
                        action1();
                    }
                    _checkHasTips();
                    break;
                }
                case "EVENT_LIVE_ROOM_TOAST_TIPS":
                {
                    string _tips = notification.Body as string;
                    _showToastTips(_tips);
                    break;
                }
                case "EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE":
                {
                    int state = (int)notification.Body;
                    // Status maps to 0 up to Staff, 1 at Warn and 2 from Bad up; a value matching
                    // none of these tests leaves the icon as it was. The teacher case below uses
                    // the same mapping.
                    if (state <= (int)NetWorkStatus.Staff)
                    {
                        m_controller_mine_net.selectedIndex = 0;
                    }
                    else if (state == (int) NetWorkStatus.Warn)
                    {
                        m_controller_mine_net.selectedIndex = 1;
                    }
                    else if (state >= (int) NetWorkStatus.Bad)
                    {
                        m_controller_mine_net.selectedIndex = 2;
                    }

                    break;
                }
                case "EVENT_LIVE_ROOM_UPDATE_TEACHER_NET_STATE":
                {
                    int state = (int)notification.Body;
                    if (state <= (int)NetWorkStatus.Staff)
                    {
                        m_controller_teacher_net.selectedIndex = 0;
                    }
                    else if (state == (int) NetWorkStatus.Warn)
                    {
                        m_controller_teacher_net.selectedIndex = 1;
                    }
                    else if (state >= (int) NetWorkStatus.Bad)
                    {
                        m_controller_teacher_net.selectedIndex = 2;
                    }

                    break;
                }

                case "EVENT_LIVE_ROOM_TEACHER_MIC_STATE":
                {
                    // Teacher mic icon: 0 unmuted and 1 muted while the device works, 2 when it
                    // does not. The mute flag is stored on TeacherData either way.
                    bool mute = (bool)notification.Body;
                    if (LivePlayerManager.Instance.TeacherData.AudioWork)
                        m_com_teacher.GetController("audioState").selectedIndex = mute ? 1 : 0;
                    else
                        m_com_teacher.GetController("audioState").selectedIndex = 2;
                    LivePlayerManager.Instance.TeacherData.AudioMute = mute;
                    break;
                }
                // Device lists changed: both bottom icons are recomputed and the local meter is
                // zeroed until the next volume report.
                case "EVENT_LIVE_ROOM_UPDATE_DEVICE":
                    _updateBottomVideoState();
                    _updateBottomAudioState();
                    m_mic_sound.fillAmount = 0f;
                    break;
                case "EVENT_LIVE_ROOM_REMOTE_MIC_VOLUME":
                {
                    // Volume 0 to 255 becomes a fill of 0 to 1, for example 128 gives about 0.502.
                    // A student whose index is not below the slot count is ignored.
                    AudioVolumeInfo volume = notification.Body as AudioVolumeInfo;
                    int index = LivePlayerManager.Instance.GetStudentInCurPageIndex(volume.uid);
                    if (index >= m_student_screens.Count)
                        break;
                    m_student_screens[index].GetChild("sound").asImage.fillAmount = (float)volume.volume / 255;
                    break;
                }
                case "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME":
                {
                    // Muted or locked mic keeps the local meter at 0 and returns before touching
                    // the student's slot meter.
                    if (m_self_data.AudioMute || m_self_data.AudioLock)
                    {
                        m_mic_sound.fillAmount = 0;
                        return;
                    }
                    int micVolume = (int)notification.Body;
                    m_mic_sound.fillAmount = micVolume / 255f;
                    int index = LivePlayerManager.Instance.GetStudentInCurPageIndex(m_self_data.Uid);
                    if (index >= m_student_screens.Count)
                        break;
                    m_student_screens[index].GetChild("sound").asImage.fillAmount = micVolume / 255f;
                    break;
                }

                case "EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME":
                    _updateBottomSoundState();
                break;
                    
                case "EVENT_LIVE_ROOM_TEACHER_MIC_VOLUME":
                {
                    int micVolume = (int)notification.Body;
                    m_mic_sound_teacher.fillAmount = micVolume / 255f;
                    break;
                }
                case "EVENT_LIVE_ROOM_PRAISE_UPDATE":
                    // Praise counts are redrawn for every slot, pairing slot i with
                    // GetStudentData(i).
                    for (int i = 0; i < m_student_screens.Count; i++)
                    {
                        LiveStudentData data = LivePlayerManager.Instance.GetStudentData(i);
                        _refreshStudentPraise(m_student_screens[i], data);
                    }
                    break;
                case "EVT_LIVE_COURSE_PREPARED_END":
                    // An H5 quiz node opened in a window keeps student video: all streams are
                    // unmuted again.
                    LiveCourseMorton.LiveCourseNode nodeInfo = mProxy.GetLiveCourseNode(mProxy.currentQuizNodeId);
                    if (nodeInfo != null && nodeInfo.isH5 && nodeInfo.soH5.liveOpenInWindow)
                    {
                        //越过对学生视频的禁用
                        Debug.LogFormat("因为是窗口化 不禁用学学生视频流");
                        LivePlayerManager.Instance.MuteAllVideoStreams(false);
                        break;
                    }
                    break;
                case "EVT_LIVE_COURSE_START_QUIZ":
                    m_tips_box.visible = false;
                    break;
                case "EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE":
                {
                    // A teacher shown in the drag area gets a placeholder, and the sub screen goes
                    // to alpha 0, so it is hidden but keeps its layout.
                    LiveDataVideoShow data = LivePlayerManager.Instance.GetLiveData<LiveDataVideoShow>(MsgType.VideoShow);
                    ViewComponent.GetChildByPath("teacher.showInDrag").visible = data.IsTeacherShowInDrag();
                    ViewComponent.GetChildByPath("teacher.screen2.screen2").alpha = data.IsTeacherShowInDrag() ? 0 : 1;

                    break;
                }
                // Either hand-up change redraws every slot, which also resets its hand-up icon and
                // level meter.
                case "EVT_QUICK_HAND_UP_STUDENT_LIST_CHANGE":
                case "EVT_QUICK_HAND_UP_STATUS_CHANGE":
                    for (int i = 0; i < m_student_screens.Count; i++)
                    {
                        LiveStudentData data = LivePlayerManager.Instance.GetStudentData(i);
                        _refreshStudentItem(m_student_screens[i], data);
                    }

                    break;
                case "EVT_STUDENT_PARTAKE_HAND_UP":
                    LiveDataEngagement engagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.Engagement);
                    LiveHandUpData handUpData = engagement.QuickHandUpData;
                    // A student joining a hand-up redraws slots only while a hand-up round is
                    // active.
                    if (!handUpData.IsInHandUp)
                        break;
                    
                    for (int i = 0; i < m_student_screens.Count; i++)
                    {
                        LiveStudentData data = LivePlayerManager.Instance.GetStudentData(i);
                        _refreshStudentItem(m_student_screens[i], data);
                    }
                    break;

            }
        }

        /// <summary>
        /// Empty data or a blank name shows the empty view. Otherwise it fills name, sticker and
        /// avatar (the avatar hidden when a sticker URL exists), the drag placeholder, the mic
        /// icon, praise, and the hand-up icon. The level meter is zeroed in both cases.
        /// </summary>
        protected void _refreshStudentItem(GComponent _com, LiveStudentData _data)
        {
            GObject handUpIcon = _com.GetChild("handUpIcon");
            if (handUpIcon != null)
            {
                handUpIcon.visible = false;
            }

            if (_data == null || string.IsNullOrEmpty(_data.Name))
            {
                _com.GetController("empty").selectedIndex = 1;
                _com.GetChild("showInDrag").visible = false;
                _com.GetChild("screen").alpha = 1f;
            }
            else
            {
                _com.GetController("empty").selectedIndex = 0;
                if (_data == m_self_data)
                    _com.GetChild("name").asTextField.text = _data.Name + "(我)";
                else
                    _com.GetChild("name").asTextField.text = _data.Name;

                LiveDataEngagement engagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.Engagement);
                string sticker_url = engagement.StickerData.GetStudentStickerUrl(_data.UserId);
                _com.GetChild("sticker").asLoader.url = sticker_url;
                
                _com.GetChild("icon").asLoader.url = _data.Avatar;
                _com.GetChild("icon").visible = string.IsNullOrEmpty(sticker_url);

                _com.GetChild("showInDrag").visible = _data.IsShowInDrag;
                _com.GetChild("screen").alpha = _data.IsShowInDrag ? 0 : 1;

                Controller audio_state = _com.GetController("audioState");
                // Mic icon priority: no device 3, locked 1, muted 2, else 0; a locked and muted
                // student shows locked.
                if (!_data.AudioWork)
                {
                    audio_state.selectedIndex = 3;
                }
                else if (_data.AudioLock)
                {
                    audio_state.selectedIndex = 1;
                }
                else if (_data.AudioMute)
                {
                    audio_state.selectedIndex = 2;
                }
                else
                {
                    audio_state.selectedIndex = 0;
                }
                _refreshStudentPraise(_com, _data);

                if (handUpIcon != null)
                {
                    LiveDataEngagement handUpEngagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.Engagement);
                    LiveHandUpData handUpData = handUpEngagement.QuickHandUpData;
                    // The hand-up icon shows only during an active hand-up and when this student
                    // has raised a hand at least once.
                    handUpIcon.visible = handUpData.IsInHandUp && handUpData.GetHandUpTimes(_data.UserId) > 0;
                }

            }
            _com.GetChild("sound").asImage.fillAmount = 0;
        }

        /// <summary>
        /// Shows the student's coin count, or "0" with no praise record. It skips slots without a
        /// praise child and hides the badge while the student is shown in the drag area.
        /// </summary>
        private void _refreshStudentPraise(GComponent _com, LiveStudentData _data)
        {
            if (_data == null)
                return;
            LiveDataChat data = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.Chat);
            PraiseInfo info = data.Chat.GetUserPraiseInfo(_data.UserId);
            if (_com.GetChild("praise") == null)
                return;
            GComponent com = _com.GetChild("praise").asCom;

            com.GetChild("num").asTextField.text = info == null ? "0" : info.CoinNum.ToString();
            com.visible = !_data.IsShowInDrag;
        }


        /// <summary>
        /// Speaker icon: 3 with no device, 2 when CurSound is 0, else 0; index 1 is never used
        /// here.
        /// </summary>
        private void _updateBottomSoundState()
        {
            Controller state = ViewComponent.GetChild("btnSound").asButton.GetController("state");
            if (!m_self_data.SoundWork)
            {
                state.selectedIndex = 3;
            }
            else if(LivePlayerManager.Instance.CurSound == 0)
                state.selectedIndex = 2;
            else
                state.selectedIndex = 0;
        }

        /// <summary>
        /// Class-wide lock is tested first and returns, so even a student with no camera shows the
        /// locked icon 1. Otherwise: no device 3, own lock 1, muted 2, else 0.
        /// </summary>
        private void _updateBottomVideoState()
        {
            Controller state = ViewComponent.GetChild("btnCamera").asButton.GetController("state");
            if (LiveStudentData.AllVideoLock)
            {
                state.selectedIndex = 1;
                return;
            }
            if (!m_self_data.VideoWork)
            {
                state.selectedIndex = 3;
            }
            else if (m_self_data.VideoLock)
            {
                state.selectedIndex = 1;
            }
            else if (m_self_data.VideoMute)
            {
                state.selectedIndex = 2;
            }
            else
            {
                state.selectedIndex = 0;
            }
        }

        /// <summary>
        /// Same priority as the camera without the class-wide lock: no device 3, locked 1, muted 2,
        /// else 0.
        /// </summary>
        private void _updateBottomAudioState()
        {
            Controller state = ViewComponent.GetChild("btnMic").asButton.GetController("state");
            if (!m_self_data.AudioWork)
                state.selectedIndex = 3;
            else if (m_self_data.AudioLock)
                state.selectedIndex = 1;
            else if (m_self_data.AudioMute)
                state.selectedIndex = 2;
            else
                state.selectedIndex = 0;
        }


        /// <summary>
        /// Each device type has a 180-second cooldown kept in static fields, where 0 means never
        /// asked. Asked at 100 s, a click at 250 s is refused (150 &lt; 180) and one at 281 s goes
        /// through.
        /// </summary>
        private async void _requestOpenDevice(string _type)
        {
            if (_type == "video")
            {
                if (LiveStudentData.CameraRequestTime != 0 && Time.realtimeSinceStartup - LiveStudentData.CameraRequestTime < 180f)
                {
                    _showToastTips("请于三分钟后再次申请");
                    return;
                }
            }
            else
            {
                if (LiveStudentData.MicRequestTime != 0 && Time.realtimeSinceStartup - LiveStudentData.MicRequestTime < 180f)
                {
                    _showToastTips("请于三分钟后再次申请");
                    return;
                }
            }

            string msg = string.Format("是否向指导师申请打开{0}", _type == "video" ? "摄像头？" : "麦克风？");

            // Marking the dialog as shown makes TIPS notifications arriving meanwhile queue up
            // instead of opening a second box.
            m_tips_show = true;
            m_cur_tips = msg;

            int ret;
            if (UIModule.IsSubWindowMode)
                ret = await UIUtil.MsgBox("MsgBoxStyle5.MultiWindowMain", msg, "申请", "取消", _type);
            else
                ret = await UIUtil.MsgBox("MsgBoxStyle5.Common", msg, "申请", "取消", _type);
            m_tips_show = false;
            // On confirm the request time is stamped even when nothing is sent. The hand-up
            // message goes out only if the device is still locked, because the lock may have
            // lifted while the dialog was open.
            if (ret == 1)
            {
                bool need = true;
                if (_type == "video")
                {
                    LiveStudentData.CameraRequestTime = Time.realtimeSinceStartup;
                    need = m_self_data.VideoLock;
                }
                else
                {
                    LiveStudentData.MicRequestTime = Time.realtimeSinceStartup;
                    need = m_self_data.AudioLock;
                }
                if (need)
                {
                    JsonData json = new JsonData();
                    json["status"] = "handUp";
                    json["type"] = _type;
                    json["user"] = LivePlayerManager.Instance.SelfStudentData.UserId;
                    LivePlayerManager.Instance.SendLiveMsg(ConversationType.LiveRoom, MsgType.Release, json);
                    _showToastTips("已向指导师发送申请");
                }
            }
            // Runs after every answer, so tips queued during this dialog are then shown.
            _checkHasTips();
        }

        /// <summary>
        /// Only shows a toast; the camera and mic handlers call these when their device is missing.
        /// </summary>
        private async void _cameraJump()
        {
            _showToastTips("没有找到摄像头设备！");
        }
        private async void _micJump()
        {
            _showToastTips("没有找到麦克风设备！");
        }

        /// <summary>
        /// Each toast restarts a 2-second timer and adds one to a counter. Cancel runs the old
        /// timer's callback at once, which returns; the counter is reset so the newest timer hides
        /// the toast.
        /// </summary>
        private void _showToastTips(string _tips)
        {
            m_text_toast.text = _tips;
            m_toast_tips.visible = true;
            if (m_toast_timer != null)
            {
                m_toast_timer.Cancel();
                m_toast_count = 0;
            }
            m_toast_count++;
            m_toast_timer = null;
            m_toast_timer = FSTimer.Create(2000, (canceled)=>
            {
                if (canceled) return;
                m_toast_count--;
                if (m_toast_count <= 0)
                {
                    m_toast_tips.visible = false;
                    m_toast_count = 0;
                }
            });
        }

        /// <summary>
        /// Once per second, redraws the elapsed time as HH:MM:SS, for example 3725 s gives
        /// "01:02:05". Zero or a negative span, when the clock is behind the start time, shows
        /// blank. The wait countdown is checked on every frame.
        /// </summary>
        private void _onUpdate()
        {
            if (Time.realtimeSinceStartup - m_last_update_time >= 1f)
            {
                m_last_update_time = Time.realtimeSinceStartup;

                int live_time = 0;
                if (_isLiveBegin())
                {
                    live_time = (int)(DateTime.Now - m_live_start_time).TotalSeconds;
                    if (live_time < 0)
                        live_time = 0;
                }
                if (live_time == 0)
                    m_text_live_time.text = string.Empty;
                else
                    m_text_live_time.text = $"{live_time / (3600):D2}:{(live_time % 3600) / (60):D2}:{live_time % 60:D2}";
            }
            _checkWaitTime();
        }

        /// <summary>
        /// Only regular-class lives count down. Once begun, or once courseTime has passed, the
        /// WAIT_LIVE screen goes back to NORMAL; any other screen is kept.
        /// </summary>
        private void _checkWaitTime()
        {
            if (m_live_info == null)
                return;
            if (!m_live_info.isRegularClassLive)
                return;
            if (_isLiveBegin())
            {
                if (m_controller_state.selectedIndex == (int)CommonControllerState.CONTROLLER_STATE_WAIT_LIVE)
                {
                    setControllerState((int)CommonControllerState.CONTROLLER_STATE_NORMAL);
                }
            }
            else
            {
                // courseTime is a millisecond timestamp; the difference is truncated to whole
                // seconds.
                DateTime time = TimeUtil.TimeStampMillisecondsToDateTime(m_live_info.courseTime);
                int wait_time = (int)(time - DateTime.Now).TotalSeconds;
                if (wait_time > 0)
                {
                    m_text_wait_time.text = string.Format("预计{0}开播，距离开播还有", time.ToString("MM/dd HH:mm"));
                    // Set on every frame while the wait is positive, so a screen set by another
                    // handler before the start is replaced by WAIT_LIVE.
                    setControllerState((int)CommonControllerState.CONTROLLER_STATE_WAIT_LIVE);
                    // Minutes use wait_time % 3600, so hours are dropped: 3725 s left shows "02"
                    // and "05". The hour and minute are in the heading instead.
                    m_text_wait_time_m.text = $"{(wait_time % 3600) / 60:D2}";
                    m_text_wait_time_s.text = $"{wait_time % 60:D2}";
                }
                else
                {
                    if (m_controller_state.selectedIndex == (int)CommonControllerState.CONTROLLER_STATE_WAIT_LIVE)
                    {
                        setControllerState((int)CommonControllerState.CONTROLLER_STATE_NORMAL);
                    }
                }
            }
        }

        /// <summary>
        /// Before a regular class begins, the teacher page list is reduced to the local student and
        /// listeners are told to redraw. The own mic is forced muted, so only self video appears.
        /// </summary>
        private void _checkShowSelfCamera()
        {
            if (m_live_info == null)
                return;
            if (!m_live_info.isRegularClassLive)
                return;
            if (!_isLiveBegin())
            {
                LivePlayerManager.Instance.TeacherCurPageStudentUsers.Clear();
                LivePlayerManager.Instance.TeacherCurPageStudentUsers.Add(LivePlayerManager.Instance.SelfStudentData.UserId);
                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT");
                LivePlayerManager.Instance.SelfStudentData.AudioMute = true;
                LivePlayerManager.Instance.CheckSelfAudioEnable();
            }
        }

        /// <summary>
        /// Null info counts as not begun; non-regular lives count as begun at once; regular ones
        /// count as begun once a start time is set.
        /// </summary>
        private bool _isLiveBegin()
        {
            if (m_live_info == null)
                return false;
            if (!m_live_info.isRegularClassLive)
                return true;
            else
                return m_live_start_time.Year != 1;
        }

        /// <summary>
        /// These three screens are kept: teacher and Morton handlers test this before switching, so
        /// an end or error screen is not replaced by a normal one.
        /// </summary>
        private bool _isNeedOptState()
        {
            return m_controller_state.selectedIndex == (int)CommonControllerState.CONTROLLER_STATE_LIVE_OVER_GO || 
                   m_controller_state.selectedIndex == (int)CommonControllerState.CONTROLLER_STATE_LIVE_END ||
                   m_controller_state.selectedIndex == (int)CommonControllerState.CONTROLLER_STATE_NET_ERROR;
        }

        /// <summary>
        /// Entering the net-error screen also closes any modal wait, so the user can reach the
        /// refresh button.
        /// </summary>
        protected virtual void setControllerState(int _index)
        {
            Debug.LogFormat("setControllerState {0}", _index);
            m_controller_state.selectedIndex = _index;

            if (m_controller_state.selectedIndex == (int)CommonControllerState.CONTROLLER_STATE_NET_ERROR)
            {
                GRoot.inst.CloseModalWait();
            }
        }

        /// <summary>
        /// Enabling hides the teacher's screen-capture video and audio and all remote video, and
        /// switches to LEARNING unless a kept screen shows. Disabling reverses the mutes and
        /// returns to NORMAL if the teacher left, else REFRESH.
        /// </summary>
        protected void enableMortonCourse(bool _enable)
        {
            if (_enable)
            {
                Debug.LogFormat("禁用老师屏幕共享");
                if (!_isNeedOptState())
                    setControllerState((int)AdaptSmallControllerState.CONTROLLER_STATE_LEARNING);
                LivePlayerManager.Instance.MuteRemoteVideoStream(LivePlayerManager.Instance.TeacherScreenCaptureId, true);
                LivePlayerManager.Instance.MuteRemoteAudioStream(LivePlayerManager.Instance.TeacherScreenCaptureId, true);
                LivePlayerManager.Instance.MuteAllVideoStreams(true);
            }
            else
            {
                Debug.LogFormat("打开老师屏幕共享");
                if (!_isNeedOptState())
                {
                    if (m_teacher_leave)
                        setControllerState((int)CommonControllerState.CONTROLLER_STATE_NORMAL);
                    else
                        setControllerState((int)CommonControllerState.CONTROLLER_STATE_REFRESH);
                }
                LivePlayerManager.Instance.MuteRemoteVideoStream(LivePlayerManager.Instance.TeacherScreenCaptureId, false);
                LivePlayerManager.Instance.MuteRemoteAudioStream(LivePlayerManager.Instance.TeacherScreenCaptureId, false);
                LivePlayerManager.Instance.MuteAllVideoStreams(false);
            }
        }

        /// <summary>
        /// Queued tips are dropped first. Unless this is a LiveRoomAdaptSmallClass whose
        /// EnableQuitLiveRoom returns true, enableQuit stays false and nothing more happens.
        /// </summary>
        private async void _navigateBack()
        {
            Debug.LogFormat("call _navigateBack");

            m_tips_data.Clear();
            m_tips_show = false;

            bool enableQuit = false;
            if (this is LiveRoomAdaptSmallClass)
            {
                LiveRoomAdaptSmallClass smallClassMediator = this as LiveRoomAdaptSmallClass;
                enableQuit = await smallClassMediator.EnableQuitLiveRoom();
            }

            if (enableQuit == false) 
                return;

            LiveCourseMorton.LiveCourseNode curNode =
                mProxy.isInQuizStatus ? mProxy.GetLiveCourseNode(mProxy.currentQuizNodeId) : null;
            // The commit check uses currentQuizNodeId even when no quiz is running; curNode being
            // null then already means quitting at once.
            bool isCommit = mProxy.IsCommitQuiz(mProxy.currentQuizNodeId, m_live_info.userId);
            // Quits at once if there is no quiz node or no inner node, the quiz is committed, the
            // app is not in the IDE, the node has no IDE type, or the loading popup is showing.
            // Only an uncommitted IDE quiz in progress waits for a save.
            bool quitImmediately = curNode == null || curNode.node == null || isCommit ||
                                   mProxy.Status != AppStatus.InIDE ||
                                   curNode.liveCourseIDEType == LiveCourseMorton.LiveCourseIDEType.NONE ||
                                   PopupLoadingMediator.IsVisible;

            if (quitImmediately)
            {
                // 开启等待IDE时，容易出现IDE正常初始化完成，但还出现“初始化中”的提示
                // 这里增加判断，若当前正在初始化IDE，仍然需要显示初始化提示，防止课程因IDE初始化中途时退出
                bool isIDELoading = curNode != null && curNode.isLiveIDE && PopupLoadingMediator.IsVisible;
                if (mProxy.Status == AppStatus.LOADING || isIDELoading)
                {
                    Facade.ShowHint("初始化课程中，无法退出，请稍后再试...", false);
                    return;
                }

                // The loading check above can still stop an immediate quit; the save-wait path has
                // no such check.
                quitLiveRoom();
            }
            else
            {
                waitSavingIDE();
            }
        }

        /// <summary>
        /// Sets the waiting flag, asks the IDE to save, and waits 200 × 1000 ms, about 200 s. If no
        /// result has cleared the flag by then, it shows a timeout hint and quits as if the save
        /// had failed.
        /// </summary>
        private async void waitSavingIDE()
        {
            Debug.Log("[Live Course Class] Quit live class after IDE saving end.");
            m_wait_ide_saving_result = true;

            Facade.SendNotificationImmediately("EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT");

            await FSTask.Delay(200 * 1000);

            if (m_wait_ide_saving_result)
            {
                Facade.ShowHint("保存超时，直接退出", false);
                onIdeSaveResult(Failed);
            }
        }

        /// <summary>
        /// Ignored when not waiting or while still Saving; any other status clears the flag, so a
        /// later timeout does nothing, and quits once.
        /// </summary>
        protected void onIdeSaveResult(LiveCourseMorton.LiveCourseIDESaveStatus status)
        {
            if (m_wait_ide_saving_result == false || status == Saving)
                return;

            m_wait_ide_saving_result = false;

            quitLiveRoom();
        }

        /// <summary>
        /// Virtual, so subclasses can change how the room is left; the base sends the exit command
        /// with true.
        /// </summary>
        protected virtual void quitLiveRoom()
        {
            Debug.Log("[Live Course Class] Quit live class.");
            Facade.SendNotificationImmediately("CMD_LIVE_COURSE_EXIT_LIVE_COURSE", new object[] { true });
        }

        /// <summary>
        /// Same prompt as the back button, but sent with SendNotification and without clearing the
        /// queue or the open box. If a dialog is showing, the prompt is queued or dropped as a
        /// duplicate.
        /// </summary>
        protected void onBackClick()
        {
            Debug.LogFormat("_onBackClick");
            if (m_wait_ide_saving_result)
            {
                Facade.ShowHint("正在等待IDE保存结束", false);
                return;
            }

            Action sure = () => {
                m_quite_mode = 1;
                mProxy.ResetLiveOverGoBtcLessonData();
                _navigateBack();
            };
            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_TIPS", new object[] { "是否退出直播间？", sure, "确定", "取消" });
        }

        /// <summary>
        /// Quit mode 0 so the leave log reports "live_end".
        /// </summary>
        protected void ExitLive()
        {
            m_quite_mode = 0;
            _navigateBack();
        }

        /// <summary>
        /// ExitLive does not wait for _navigateBack, so the related-unit command is sent whether or
        /// not quitting is allowed.
        /// </summary>
        protected void GoLearnBtnClicked()
        {
            ExitLive();
            Facade.SendNotification("CMD_ENTER_LIVE_RELATED_UNIT", m_live_info);
        }

        /// <summary>
        /// Stores the course info in the lesson model before leaving.
        /// </summary>
        protected void LiveEndGoLearnBtnClicked()
        {
            var lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            lessonProxy.model.keepLearnAILiveInfo = m_live_info.courseInfo;
            ExitLive();
        }
    }
}

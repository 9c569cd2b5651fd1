/*
 * Runs the live-class screen. OnCreate binds widgets and click handlers once. OnRegister takes the
 * class info from its first argument, connects the player and the message rooms, and sends entry
 * analytics. OnRemove logs the watch duration, tears everything down through _reset and clears the
 * proxy's live data. HandleNotification reacts to player and messaging events by switching the
 * "state", "camera_state" and "teacher_state" controllers, and it opens, feeds or closes an
 * embedded browser drawn over the "web_view" image. Several async void paths poll in 200 ms steps
 * and recheck m_is_visible or m_webview after each wait, because the screen can be removed or the
 * browser destroyed meanwhile.
 */
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using LitJson;
using FairyGUI;
using Common;
using Spine.Unity;
using VeryFS.Framework.App;
using ZenFulcrum.EmbeddedBrowser;
using SensorsAnalytics;
namespace Scripts.Hotfix
{
    [View("LiveRoom.Main")]
    public class LiveRoomMediator : VeryMediator
    {
        /// <summary>
        /// Retrieved in OnCreate. It carries the app status, the current class info and the
        /// analytics helpers, and OnRemove clears its CurLiveClassInfo.
        /// </summary>
        protected AppProxy mProxy;
        /// <summary>
        /// Set only from OnRegister's first argument. The click handlers, _connect and OnRemove all
        /// read it, so they expect OnRegister to have received one.
        /// </summary>
        private LiveClassInfo m_live_info;

        private FairyGUI.GImage m_webview_container;
        private FairyGUI.GLoader3D m_webview_loader;
        /// <summary>
        /// Original size, position and child index of the web_view image, captured by the 50 ms
        /// timer in OnCreate. _onUpdateWebPosSize restores them whenever the screens are not
        /// swapped.
        /// </summary>
        private Vector2 m_webview_size;
        private Vector3 m_webview_pos;
        private int m_webview_index;
        /// <summary>
        /// Set when a nonzero teacher state arrives. The next state 0 consumes it to play the
        /// return animation instead of a plain reset.
        /// </summary>
        private bool m_teacher_leave = false;

        /// <summary>
        /// Null whenever no browser exists. _destoryWeb hides and nulls it, and every polling loop
        /// treats null as a signal to stop.
        /// </summary>
        private EmbeddedBrowser m_webview;
        /// <summary>
        /// Indices used here: 4 on register and when the teacher leaves from 0, 0 on enter, 1 or 2
        /// on the two class-end paths, and 3 on network error. _initWeb refuses to create a browser
        /// at 1 or 2.
        /// </summary>
        private FairyGUI.Controller m_controller_state;
        private FairyGUI.Controller m_controller_teacher_camera;
        private FairyGUI.Controller m_controller_teacher_state;
        private FairyGUI.GLoader m_main_screen;
        /// <summary>
        /// Captured layout of the main video loader. _changeScreen exchanges it with the screen2
        /// values when swapping.
        /// </summary>
        private Vector2 m_screen1_size;
        private Vector3 m_screen1_pos;
        private int m_screen1_index;
        private FairyGUI.GComponent m_sub_screen_parent;
        private FairyGUI.GLoader m_sub_screen;
        /// <summary>
        /// Captured layout of the sub-screen parent component. When swapped, the browser container
        /// also takes these values.
        /// </summary>
        private Vector2 m_screen2_size;
        private Vector3 m_screen2_pos;
        private int m_screen2_index;
        private FairyGUI.GButton m_btn_back;
        private FairyGUI.GButton m_btn_change_screen;
        private FairyGUI.GButton m_btn_leave;
        private FairyGUI.GTextField m_text_leave;
        private FairyGUI.GComponent m_tips_box;
        private FairyGUI.GLabel m_device_box;
        private FairyGUI.GLabel m_device_box1;
        private FairyGUI.GLabel m_device_box2;
        private FairyGUI.GLabel m_device_box3;
        private FairyGUI.GComponent m_sound_box;
        private FairyGUI.GSlider m_slider_volume;
        private FairyGUI.GGraph m_empty_obj;
        /// <summary>
        /// True while the main and sub screens are swapped. Both _changeScreen and
        /// _onUpdateWebPosSize branch on it.
        /// </summary>
        private bool m_is_change_screen;
        /// <summary>
        /// True from OnRegister until OnRemove. Continuations resumed after an await check it
        /// before touching the player or navigating.
        /// </summary>
        private bool m_is_visible;
        private Vector3 m_close_btn_pos;
        /// <summary>
        /// State 1 shows the back button for m_close_btn_time seconds. State 0 keeps it hidden
        /// until the mouse moves from m_close_btn_pos. _onUpdate drives the switch.
        /// </summary>
        private int m_close_btn_state;
        private float m_close_btn_time;
        /// <summary>
        /// Stamped only after the connection finishes. OnRemove and _trackLeaveLog measure the
        /// session from it.
        /// </summary>
        private float m_enter_live_time = 0;

        LiveOverGoItem m_LiveOverGoItem;

        /// <summary>
        /// Time of the last accepted screen swap, used for a one-second debounce.
        /// </summary>
        private float m_change_screen_time;
        /// <summary>
        /// True only on the iOS player. It makes the phone back button visible, refuses swaps while
        /// a browser exists and forces an unswapped layout once the browser loads.
        /// </summary>
        private bool m_force_web_view = false;
        /// <summary>
        /// Set to 1 by either back button and to 0 by the leave event or ExitLive. _trackLeaveLog
        /// reports "pop_exit" for 1 and "live_end" for 0.
        /// </summary>
        private int m_quite_mode = 0;

        /// <summary>
        /// 0 means no browser (set by _destoryWeb), 1 created, 2 page loaded, 3 loadPPT requested,
        /// and 4 when the page calls OnPPTLoaded. The PPT handler waits for 4 or 0.
        /// </summary>
        private int m_web_state = 0;

        /// <summary>
        /// Filled lazily by _getDeviceList and then kept. _setCurDevice and the OK handlers read
        /// Count, so they rely on _setDeviceCombobox having run first.
        /// </summary>
        private List<string> m_device_list;
        /// <summary>
        /// Index of the device named in the test boxes. If it is out of range, the name is empty
        /// and the confirmation box is skipped.
        /// </summary>
        private int m_device_index;

        /// <summary>
        /// Set together with m_cur_test_sound_root by _playTestSound and cleared together by
        /// _stopTestSound. A non-null root blocks a second test sound and is where the level bars
        /// are drawn.
        /// </summary>
        private ISoundInstance m_test_sound;
        private GLabel m_cur_test_sound_root;

        /// <summary>
        /// URL last passed to loadPPT. A repeat of the same URL skips reloading, and _destoryWeb
        /// empties it so a new browser loads again.
        /// </summary>
        private string m_cur_ppt_url;

        /// <summary>
        /// Popups that _clearInWebUI hides and announces as closed.
        /// </summary>
        private List<GObject> m_show_inweb_ui = new List<GObject>();

        private bool m_webview_visible = false;
        /// <summary>
        /// Mirrors the last EVENT_LIVE_ROOM_MAIN_SCREEN value. _onWebLoaded hides a freshly loaded
        /// browser while it is true.
        /// </summary>
        private bool m_main_screen_visible = false;

        /// <summary>
        /// Returned by ListNotificationInterests. Each name here has its own case in
        /// HandleNotification and is matched exactly, including the casing of
        /// EVENT_LIVE_ROOM_ClOSE_PPT.
        /// </summary>
        static private readonly string[] notificationInterests = new string[]
        {
            "EVENT_LIVE_ROOM_TOGGLE_WINDOW",
            "EVENT_LIVE_ROOM_OPEN_PPT0",
            "EVENT_LIVE_ROOM_OPEN_PPT1",
            "EVENT_LIVE_ROOM_ClOSE_PPT",
            "EVENT_LIVE_ROOM_UPDATE_WHITEBOARD",
            "EVENT_LIVE_ROOM_LEAVE",
            "EVENT_LIVE_ROOM_ENTER",
            "EVENT_LIVE_ROOM_MAIN_SCREEN",
            "EVENT_LIVE_ROOM_CAMERA",
            "EVENT_LIVE_ROOM_TEACHER_STATE",
            "EVENT_LIVE_ROOM_NET_ERROR",
            "APP_STATE_PAUSE",
            "AUDIO_FFT_DSP_UPDATE",
            "EVT_LIVE_COURSE_START_QUIZ"
        };
        public override string MediatorName { get { return "LiveRoomMediator"; } }

        /// <summary>
        /// Runs once to find widgets and attach handlers, and connects nothing. The handlers close
        /// over fields, so they act on whatever class info OnRegister last stored.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            // Only the iOS player forces the web-view mode described on m_force_web_view.
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                m_force_web_view = true;
            }
            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            var bgLoader = ViewComponent.GetChild("bgLoader").asLoader;
            // Low-memory devices get the smaller background texture.
            if (DeviceInfo.LowMemoryDevice)
                bgLoader.url = "texture/background/12_low.png";
            else
                bgLoader.url = "texture/background/12.png";

            m_webview_container = ViewComponent.GetChild("web_view").asImage;
            m_webview_loader = ViewComponent.GetChild("web_loader").asLoader3D;

            m_controller_state = ViewComponent.GetController("state");
            m_controller_teacher_camera = ViewComponent.GetController("camera_state");
            m_controller_teacher_state = ViewComponent.GetController("teacher_state");
            m_main_screen = ViewComponent.GetChild("screen1").asLoader;
            m_sub_screen_parent = ViewComponent.GetChildByPath("screen2").asCom;
            m_sub_screen = ViewComponent.GetChildByPath("screen2.screen2").asLoader;
            m_btn_change_screen = ViewComponent.GetChild("cameraChange").asButton;
            m_btn_change_screen.onClick.Add(_onChangeScreenBtnClick);
            m_btn_back = ViewComponent.GetChild("btnNavBack").asButton;
            m_btn_back.onClick.Add(() =>
            {
                HotLog.LogTrack(MediatorName, "Click btnNavBack");
                // Marks this as a user exit so the leave analytics record "pop_exit".
                m_quite_mode = 1;
                VeryFacade.Instance.NavigateBack();
            });
            m_btn_back.visible = false;
            var m_btn_back_phone = ViewComponent.GetChild("btnNavBackPhone").asGraph;
            m_btn_back_phone.onClick.Add(() =>
            {
                Debug.Log("btnNavBackPhone click");
                m_quite_mode = 1;
                VeryFacade.Instance.NavigateBack();
            });
            // The phone back area stays visible only in forced web-view mode.
            if(!m_force_web_view)
                m_btn_back_phone.visible = false;
            var btn_enter_practice = ViewComponent.GetChild("btnGotoLearn").asButton;
            btn_enter_practice.onClick.Add(() =>
            {
                HotLog.LogTrack(MediatorName, "Click btnGotoLearn");
                // Passes the current class info, which is null if OnRegister received no
                // arguments.
                Facade.SendNotification("CMD_ENTER_LIVE_RELATED_UNIT", m_live_info);
            });
            // The same local is reused for several buttons. Each handler is attached before the
            // variable is reassigned, so every handler stays bound to its own button.
            btn_enter_practice = ViewComponent.GetChild("btnRefreshNet").asButton;
            btn_enter_practice.onClick.Add(() =>
            {
                HotLog.LogTrack(MediatorName, "Click btnRefreshNet");
                _onRefreshBtnClick();
            });
            btn_enter_practice = ViewComponent.GetChild("btnCopyLink").asButton;
            btn_enter_practice.onClick.Add(() =>
            {
                // Opens the class link externally only when the info and a non-empty URL exist.
                if (m_live_info != null && !string.IsNullOrEmpty(m_live_info.liveUrl))
                    UnityEngine.Application.OpenURL(m_live_info.liveUrl);
            });

            m_text_leave = ViewComponent.GetChild("leave2").asTextField;
            m_btn_leave = ViewComponent.GetChild("btnLeaveLive").asButton;
            m_btn_leave.onClick.Add(() =>
            {
                HotLog.LogTrack(MediatorName, "Click btnLeaveLive");
                // Leaves m_quite_mode unchanged, so the leave analytics keep whatever value was
                // last set.
                VeryFacade.Instance.NavigateBack();
            });
            btn_enter_practice = ViewComponent.GetChild("btnSound").asButton;
            btn_enter_practice.onClick.Add(() =>
            {
                // Flips visibility first, then announces the new state together with the box.
                m_sound_box.visible = !m_sound_box.visible;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { m_sound_box.visible, m_sound_box });
            });
            btn_enter_practice = ViewComponent.GetChild("btnHelp").asButton;
            btn_enter_practice.onClick.Add(() =>
            {
                m_device_box.visible = !m_device_box.visible;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { m_device_box.visible, m_device_box });
            });
            btn_enter_practice = ViewComponent.GetChild("btnSetting").asButton;
            btn_enter_practice.onClick.Add(() =>
            {
                // The combobox is filled before _setCurDevice because that method reads
                // m_device_list.Count, and the list stays null until _getDeviceList loads it.
                m_device_box2.visible = true;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { true, m_device_box2 });
                _setDeviceCombobox(m_device_box2.GetChild("ComboBox").asComboBox);
                _setCurDevice(m_device_box2.GetChild("text1").asTextField);
                // The test sound starts one second later, and only if this box is still open then.
                _playTestSound(m_device_box2);
            });
            m_tips_box = ViewComponent.GetChild("liveBoxTips").asCom;
            m_tips_box.visible = false;
            m_tips_box.GetChild("closeBtn").asButton.onClick.Add(() =>
            {
                m_tips_box.visible = false;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, m_tips_box });
            });
            m_tips_box.GetChild("bgclick").asGraph.onClick.Add(() =>
            {
                m_tips_box.visible = false;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, m_tips_box });
            });
            m_device_box = ViewComponent.GetChild("liveBoxDevice").asLabel;
            m_device_box.visible = false;
            ((GComponent)m_device_box).GetChild("closeBtn").asButton.onClick.Add(() =>
            {
                m_device_box.visible = false;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, m_device_box });
            });
            m_device_box1 = ViewComponent.GetChild("liveBoxDevice1").asLabel;
            m_device_box1.visible = false;
            ((GComponent)m_device_box1).GetChild("closeBtn").asButton.onClick.Add(() =>
            {
                m_device_box1.visible = false;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, m_device_box1 });
            });
            ((GComponent)m_device_box1).GetChild("OkBtn").asButton.onClick.Add(() =>
            {
                m_device_box1.visible = false;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, m_device_box1 });
            });

            m_device_box2 = ViewComponent.GetChild("liveBoxDevice2").asLabel;
            m_device_box2.visible = false;
            ((GComponent)m_device_box2).GetChild("closeBtn").asButton.onClick.Add(() =>
            {
                m_device_box2.visible = false;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, m_device_box2 });
                _stopTestSound();
            });
            ((GComponent)m_device_box2).GetChild("OkBtn").asButton.onClick.Add(() =>
            {
                m_device_box2.visible = false;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, m_device_box2 });
                _stopTestSound();
                // After OK, the confirmation box names the device only when the index is in range.
                // For example, a two-device list with index 0 shows the first name, and an empty
                // list shows nothing.
                if (m_device_index < m_device_list.Count)
                {
                    m_device_box1.visible = true;
                    ((GComponent)m_device_box1).GetChild("text").text = $"声音输出设备:{m_device_list[m_device_index]}";
                    Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { true, m_device_box1 });
                }
            });
            ((GComponent)m_device_box2).GetChild("CancelBtn").asButton.onClick.Add(() =>
            {
                m_device_box2.visible = false;
                // Stopping first clears m_cur_test_sound_root. Without that, _playTestSound for
                // box 3 would see a root still set and skip playing.
                _stopTestSound();
                m_device_box3.visible = true;
                _playTestSound(m_device_box3);
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, m_device_box2 });
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { true, m_device_box3 });
                _setDeviceCombobox(m_device_box3.GetChild("ComboBox").asComboBox);
                _setCurDevice(m_device_box3.GetChild("text1").asTextField);
            });

            m_device_box3 = ViewComponent.GetChild("liveBoxDevice3").asLabel;
            m_device_box3.visible = false;
            ((GComponent)m_device_box3).GetChild("closeBtn").asButton.onClick.Add(() =>
            {
                m_device_box3.visible = false;
                _stopTestSound();
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, m_device_box3 });
            });
            ((GComponent)m_device_box3).GetChild("OkBtn").asButton.onClick.Add(() =>
            {
                m_device_box3.visible = false;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, m_device_box3 });
                _stopTestSound();
                // Same confirmation step as the OK button in box 2, announced before the text is
                // set.
                if (m_device_index < m_device_list.Count)
                {
                    m_device_box1.visible = true;
                    Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { true, m_device_box1 });
                    ((GComponent)m_device_box1).GetChild("text").text = $"声音输出设备:{m_device_list[m_device_index]}";
                }
            });
            ((GComponent)m_device_box3).GetChild("CancelBtn").asButton.onClick.Add(() =>
            {
                m_device_box3.visible = false;
                _stopTestSound();
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, m_device_box3 });
            });

            m_sound_box = ViewComponent.GetChild("soundbox").asCom;
            m_sound_box.visible = false;
            // Holds the sound box background only until it is reassigned below. The click handler
            // was already attached to that object and closes over m_sound_box, not this field.
            m_empty_obj = ViewComponent.GetChildByPath("soundbox.bgclick").asGraph;
            m_empty_obj.onClick.Add(() =>
            {
                m_sound_box.visible = false;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, m_sound_box });
            });
            m_slider_volume = ViewComponent.GetChildByPath("soundbox.soundVolume").asSlider;
            m_slider_volume.onChanged.Add(() =>
            {
                // The slider value is truncated to an int, stored as the current sound level and
                // applied at once.
                LivePlayerManager.Instance.CurSound = (int)m_slider_volume.value;
                LivePlayerManager.Instance.AdjustVolume((int)m_slider_volume.value);
            });

            m_empty_obj = ViewComponent.GetChild("empty").asGraph;
            // Layout is captured 50 ms after creation rather than immediately. The swap and
            // browser-layout code read these fields, so they hold default values until this timer
            // has run.
            FSTimer.Create(50, (_) =>
            {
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

            // sound
            AudioModule.LoadSound("audio/daojishi10s.mp3");
            m_LiveOverGoItem = new LiveOverGoItem();
            m_LiveOverGoItem.OnCreate(ViewComponent.GetChild("liveOverGoItem").asCom);
        }

        /// <summary>
        /// Without arguments, only entry tracking and the question request run, using whatever
        /// CurLiveClassInfo the proxy already holds.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);

            m_LiveOverGoItem.OnEnter();
            this.mProxy.Status = AppStatus.LivingClass;
            // Initial controller states. The browser stays hidden until a PPT event creates it.
            m_controller_state.selectedIndex = 4;
            m_controller_teacher_camera.selectedIndex = 2;
            this.m_webview_container.visible = false;
            m_is_visible = true;
            if (args != null && args.Length > 0)
            {
                // Raises the resolution on low-memory WebGL builds, and OnRemove lowers it back to
                // 0.75.
                if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.WebGLPlayer)
                    Utils.SetResolution(1f);
                // Shows the back button for two seconds. _onUpdate, subscribed just after, then
                // hides it until the mouse moves.
                _setCloseBtnState(1);
                m_tips_box.visible = true;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { true, m_tips_box });
                AppModule.onUpdate += _onUpdate;
                // A first argument of another type yields null, and the title assignment below
                // then throws.
                m_live_info = args[0] as LiveClassInfo;
                this.mProxy.CurLiveClassInfo = m_live_info;
                LivePlayerManager.Instance.CurLiveClassInfo = m_live_info;                
                Debug.LogFormat("当前直播数据 {0}", m_live_info);
                var title = ViewComponent.GetChild("title").asTextField;
                title.text = m_live_info.liveName;

                IMHelper.Instance.Destroy();
                // OnRemove may have run during the connection. The check stops the ENTER status
                // and watch tracking from going out for a closed room.
                await _connect();
                if (!m_is_visible)
                    return;
                JsonData data_up = new JsonData();
                data_up["status"] = "ENTER";
                LivePlayerManager.Instance.SendLiveMsg(ConversationType.Live, MsgType.LiveStatus, data_up);
                
                // Stamped after connecting, so the 200 ms delay and the connection time are not
                // counted in the watch duration.
                m_enter_live_time = Time.realtimeSinceStartup;
                JsonData arg = new JsonData();
                arg["liveId"] = m_live_info.liveId;
                this.mProxy.TrackSensorsEvent("learning_live_watchlive",arg);
            }
            _trackEnterLog();

            // Read from the proxy, which holds the same object as m_live_info when arguments were
            // given.
            LiveCourseInfo courseInfo = mProxy.CurLiveClassInfo.courseInfo;
            if(courseInfo != null)
            {
                mProxy.RequestLiveQuestionData(
                mProxy.UserId,
                "live",
                courseInfo.unitId,
                courseInfo.subject,
                courseInfo.templateId,
                courseInfo.classId,
                courseInfo.courseLevel,
                courseInfo.unitSequence,
                (int)mProxy.CurLiveClassInfo.btype,
                courseInfo.courseCategoryId);

                LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                lessonProxy.CheckLiveRelatedUnitData(courseInfo);
            }
        }
        /// <summary>
        /// Unsubscribes and clears the visibility flags first, so pending async code stops. It then
        /// logs duration, tears down the player through _reset and finally clears the proxy's class
        /// info.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            m_LiveOverGoItem.OnExit();

            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.WebGLPlayer)
                Utils.SetResolution(0.75f);
            AppModule.onUpdate -= _onUpdate;
            m_is_visible = false;
            m_teacher_leave = false;
            m_webview_visible = false;
            m_main_screen_visible = false;
            m_controller_teacher_state.selectedIndex = 0;
            JsonData arg = new JsonData();
            arg["liveId"] = m_live_info.liveId;
            // Truncated to whole seconds. For example, entering at 100.4 and leaving at 700.9
            // gives 600.
            arg["duration"] = (int)(Time.realtimeSinceStartup - m_enter_live_time);
            this.mProxy.TrackSensorsEvent("learning_live_watchlive_time", arg);

            _trackLeaveLog();
            _reset();
            mProxy.ClearRealTimeLiveData();
            mProxy.SetLastLiveRequestTime(-2147483648f);
            Facade.SendNotification("EVENT_QUESTION_STATE", 1);
            this.mProxy.CurLiveClassInfo = null;
            base.OnRemove();
        }

        /// <summary>
        /// Hides every popup and restores the unswapped layout, placing the browser container
        /// before destroying the browser. It also stops the test sound and uninitializes the
        /// player. Used on removal and on network error, after which refresh reconnects.
        /// </summary>
        private void _reset()
        {
            m_tips_box.visible = false;
            m_device_box.visible = false;
            m_device_box1.visible = false;
            m_device_box2.visible = false;
            m_device_box3.visible = false;
            m_sound_box.visible = false;
            m_is_change_screen = false;
            m_main_screen.texture = null;
            _onUpdateWebPosSize();
            _changeScreen();
            _destoryWeb();
            _stopTestSound();

            LivePlayerManager.Instance.UnInit();
        }
        /// <summary>
        /// Order: wait 200 ms, recheck visibility, init the player, bind both video surfaces,
        /// reapply the stored volume, join the video room, await the message connection, then join
        /// the message rooms.
        /// </summary>
        async FSTask _connect()
        {
            Debug.LogFormat("_connect {0}", m_live_info.liveId);
            LivePlayerManager.Instance.CurLiveClassInfo = m_live_info;

            await FSTask.Delay(200);

            if (m_is_visible)
            {
                LivePlayerManager.Instance.InitAll(eLivePlayerType.eLivePlayerTypeNormal);
                LivePlayerManager.Instance.SetVideoSurface(m_main_screen, m_sub_screen);
               
                m_slider_volume.value = LivePlayerManager.Instance.CurSound;
                LivePlayerManager.Instance.AdjustVolume(LivePlayerManager.Instance.CurSound);
                if (m_live_info.courseInfo != null)
                {
                    Debug.LogFormat("当前直播数据 courseInfo {0}", m_live_info.courseInfo);
                }
                // The user id is prefixed with "1" and parsed as uint. For example, "2345" becomes
                // 12345. A non-numeric id or a result above 4294967295 makes uint.Parse throw.
                string userId = "1" + mProxy.UserId;
                LivePlayerManager.Instance.JoinLiveRoom(m_live_info.liveId, uint.Parse(userId));

                await LivePlayerManager.Instance.MsgConnect(m_live_info.liveId, m_live_info.group);
                // Rechecked because the message connection await can outlast the screen.
                if (m_is_visible)
                {
                    LivePlayerManager.Instance.JoinLiveMsgRoom(m_live_info.liveId);
                    // The group room is joined only when it is non-empty and differs from liveId,
                    // so the same room is never joined twice.
                    if (!string.IsNullOrEmpty(m_live_info.group) && m_live_info.group != m_live_info.liveId)
                    {
                        LivePlayerManager.Instance.JoinLiveMsgRoom(m_live_info.group);
                    }
                }
            }
        }
        /// <summary>
        /// Resets both controllers to 0 and reconnects, used after a network error has torn the
        /// player down.
        /// </summary>
        async void _onRefreshBtnClick()
        {
            m_controller_state.selectedIndex = 0;
            m_controller_teacher_state.selectedIndex = 0;
            await _connect();
        }
        private async void _onChangeScreenBtnClick()
        {
            if (m_force_web_view)
            {
                // In forced web-view mode with a browser present, the swap is refused: the layout
                // is forced unswapped and a modal message is shown. Toggle notifications bracket
                // the message box and its modal layer while the message is open.
                if (m_webview != null)
                {
                    var modleLayer = FairyGUI.GRoot.inst.GetModleLayer(ViewComponent);
                    m_is_change_screen = false;
                    _changeScreen();
                    _onUpdateWebPosSize();
                    var msgBox = UIModule.GetObject("MsgBox.Common") as UIMsgBox;
                    Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { true, msgBox.Component });
                    Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { true, modleLayer });
                    var ret = await UIModule.MsgBox("提示", "PPT播放时暂不支持切换!", MsgBoxType.OK);
                    Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, msgBox.Component });
                    Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, modleLayer });
                    return;
                }
            }
            
            // Debounce. If a swap was accepted at 10.0, a click at 10.6 is ignored and a click at
            // 11.1 is accepted.
            if (Time.realtimeSinceStartup - m_change_screen_time < 1f)
                return;
            m_change_screen_time = Time.realtimeSinceStartup;
            m_is_change_screen = !m_is_change_screen;
            _changeScreen();
            _onUpdateWebPosSize();
        }

        /// <summary>
        /// Resetting the state to 0 also releases any PPT handler still waiting on it. Clearing the
        /// URL forces the next browser to load the slides again.
        /// </summary>
        private void _destoryWeb()
        {
            if (m_webview != null)
            {
                m_webview.Hide();
                m_webview = null;
                
            }
            m_web_state = 0;
            m_cur_ppt_url = string.Empty;
            m_webview_container.visible = false;
            m_webview_visible = false;
        }

        /// <summary>
        /// Creates the browser at most once per lifetime of m_webview. It does nothing while the
        /// controller shows 1 or 2.
        /// </summary>
        private void _initWeb()
        {
            if (m_controller_state.selectedIndex == 1 || m_controller_state.selectedIndex == 2)
                return;
            if (m_webview == null)
            {
                // state
                m_web_state = 1;

                // The millisecond timestamp makes each creation URL distinct.
                var url = $"https://cdn-live.dravilix101.com/u3d-live/dist/index.html?t={TimeSource.UnixTimeMilliseconds()}";
                Debug.LogFormat("直播 url server {0}", url);
                // The container is hidden while the browser is created over it, then shown.
                m_webview_container.visible = false;
                m_webview = EmbeddedBrowser.Create(url, m_webview_container, false, false, false);
                m_webview_container.visible = true;
                m_webview_visible = true;
                // Started without awaiting; it polls for load completion on its own.
                _onWebLoaded();

                // Called back from the page. Setting state 4 releases the PPT handler's wait, and
                // the layout is reapplied.
                m_webview.RegisterFunction("OnPPTLoaded", args =>
                {
                    Debug.Log("OnPPTLoaded");
                    m_web_state = 4;
                    _onUpdateWebPosSize();
                });
            }
        }
        /// <summary>
        /// Polls every 200 ms until the page is loaded or the browser is destroyed, and exits on
        /// the latter.
        /// </summary>
        async void _onWebLoaded()
        {
            while (m_webview != null && !m_webview.IsLoaded)
            {
                await FSTask.Delay(200);
            }
            if (m_webview == null)
                return;
            // If the main video was marked visible while loading, the new browser is hidden at
            // once.
            if (m_main_screen_visible)
            {
                m_webview.SetVisible(false);
                m_webview_visible = false;
            }
            // Only raises the state to 2, so a 3 or 4 set while waiting is kept.
            if (m_web_state < 2)
                m_web_state = 2;
            
            // In forced web-view mode, the loaded browser always gets the unswapped layout, and
            // the in-web popups are closed.
            if (m_force_web_view)
            {
                m_is_change_screen = false;
                _onUpdateWebPosSize();
                _changeScreen();
                _clearInWebUI();
            }
        }

        /// <summary>
        /// Does nothing until the browser exists and is loaded. When swapped, the container takes
        /// the sub-screen size and position and the child index one below the sub screen's captured
        /// index. Otherwise it gets its own captured layout back.
        /// </summary>
        private void _onUpdateWebPosSize()
        {
            if (m_webview == null)
                return;
            if (!m_webview.IsLoaded)
                return;
            GObject target = null;
            target = m_webview_container;
            if (m_is_change_screen)
            {
                target.size = m_screen2_size;
                target.position = m_screen2_pos;
                target.parent.SetChildIndex(target, m_screen2_index - 1);
            }
            else
            {
                target.size = m_webview_size;
                target.position = m_webview_pos;
                target.parent.SetChildIndex(target, m_webview_index);
            }
        }
        /// <summary>
        /// Waits like _onWebLoaded and calls the page function only if the browser still exists
        /// afterwards.
        /// </summary>
        private async void _callWebFunction(string _func)
        {
            while (m_webview != null && !m_webview.IsLoaded)
            {
                await FSTask.Delay(200);
            }
            if (m_webview == null)
                return;
            m_webview.CallFunction(_func);
        }
        private void _clearInWebUI()
        {
            if (m_show_inweb_ui.Count == 0)
                return;
            List<GObject> lst = new List<GObject>();
            // Iterates a copy, so a change to m_show_inweb_ui made by a notification listener
            // during the loop cannot break the enumeration.
            lst.AddRange(m_show_inweb_ui);
            foreach (var item in lst)
            {
                item.visible = false;
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, item });
            }
            m_show_inweb_ui.Clear();
            _stopTestSound();
        }
        /// <summary>
        /// Exchanges the main loader and the sub-screen parent layouts. The sub screen loader moves
        /// with its parent component.
        /// </summary>
        private void _changeScreen()
        {
            if (m_is_change_screen)
            {
                m_main_screen.size = m_screen2_size;
                m_main_screen.position = m_screen2_pos;
                m_main_screen.parent.SetChildIndex(m_main_screen, m_screen2_index);
                m_sub_screen_parent.size = m_screen1_size;
                m_sub_screen_parent.position = m_screen1_pos;
                m_sub_screen_parent.parent.SetChildIndex(m_sub_screen_parent, m_screen1_index);
            }
            else
            {
                m_main_screen.size = m_screen1_size;
                m_main_screen.position = m_screen1_pos;
                m_main_screen.parent.SetChildIndex(m_main_screen, m_screen1_index);
                m_sub_screen_parent.size = m_screen2_size;
                m_sub_screen_parent.position = m_screen2_pos;
                m_sub_screen_parent.parent.SetChildIndex(m_sub_screen_parent, m_screen2_index);
            }
        }

        /// <summary>
        /// Any nonzero state counts as visible and restarts the two-second timer.
        /// </summary>
        private void _setCloseBtnState(int _state)
        {
            m_close_btn_state = _state;
            if (_state == 0)
            {
                m_btn_back.visible = false;
            }
            else
            {
                m_btn_back.visible = true;
                m_close_btn_time = 2f;
            }
        }
        /// <summary>
        /// Example: in state 1, m_close_btn_time falls from 2 by each frame's delta. At about 60
        /// fps it goes negative after roughly 120 frames, then the button hides and the mouse
        /// position is recorded. The first later frame with a different mouse position shows it
        /// again for two seconds.
        /// </summary>
        private void _onUpdate()
        {
            if (m_close_btn_state == 0)
            {
                if (Input.mousePosition != m_close_btn_pos)
                {
                    _setCloseBtnState(1);
                }
            }
            else if (m_close_btn_state == 1)
            {
                m_close_btn_time -= Time.deltaTime;
                if (m_close_btn_time < 0)
                {
                    _setCloseBtnState(0);
                    m_close_btn_pos = Input.mousePosition;
                }
            }
        }

        /// <summary>
        /// Fetched once and cached. Later calls return the same list.
        /// </summary>
        private List<string> _getDeviceList()
        {
            if (m_device_list == null)
                m_device_list = AudioModule.GetDriversName();
            return m_device_list;
        }
        private void _setDeviceCombobox(GComboBox _combobox)
        {
            _combobox.items = _getDeviceList().ToArray();
        }
        /// <summary>
        /// For example, with three devices and index 0, the text gives a count of 3 and the first
        /// device name. An out-of-range index leaves the name empty.
        /// </summary>
        private void _setCurDevice(GTextField _text)
        {
            string str = string.Empty;
            if (m_device_index < m_device_list.Count)
            {
                str = m_device_list[m_device_index];
            }
            _text.text = string.Format("您有{0}个输出设备，正在检测设备{1}", m_device_list.Count, str);
        }
        /// <summary>
        /// After the one-second wait, it plays only if this box is still visible and no other test
        /// sound holds the root. It attaches the FFT DSP to the effect channel, and the level bars
        /// for AUDIO_FFT_DSP_UPDATE are drawn under the stored root.
        /// </summary>
        async void _playTestSound(GLabel _root)
        {
            await FSTask.Delay(1000);
            if (_root.visible && m_cur_test_sound_root == null)
            {
                m_test_sound = AudioModule.PlaySound("audio/daojishi10s.mp3", AudioChannel.Effect);
                AudioModule.AddFFTDspToChannel(AudioChannel.Effect);
                m_cur_test_sound_root = _root;
            }
        }
        /// <summary>
        /// Does nothing without a playing test sound. Clearing the root lets the next
        /// _playTestSound start.
        /// </summary>
        private void _stopTestSound()
        {
            if (m_test_sound == null)
                return;
            m_test_sound.Stop();
            m_test_sound = null;
            m_cur_test_sound_root = null;
            AudioModule.RemoveFFTDspFromChannel(AudioChannel.Effect);
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }
        /// <summary>
        /// Several cases await, so a later notification can be handled while an earlier one is
        /// still waiting.
        /// </summary>
        public override async void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {              
                // No action here; the notification is only announced by this screen.
                case "EVENT_LIVE_ROOM_TOGGLE_WINDOW":
                    {
                    }
                    break;
                case "EVENT_LIVE_ROOM_OPEN_PPT0":
                    {
                        _initWeb();
                        m_controller_state.selectedIndex = 0;
                    }
                    break;
                case "EVENT_LIVE_ROOM_OPEN_PPT1":
                    {
                        // Body layout: element 0 is the PPT URL string, element 1 is JsonData with
                        // pptIndex and animation.
                        var args = notification.Body as object[];
                        _initWeb();
                        while (m_webview != null && !m_webview.IsLoaded)
                        {
                            await FSTask.Delay(200);
                        }
                        if (m_webview == null)
                            return;
                        // 切换ppt
                        JsonData json = args[1] as JsonData;
                        // pptIndex counts from 1, so a value of 3 is sent to the page as "2".
                        int index = (int)json["pptIndex"] - 1;
                        int animation = (int)json["animation"];
                        // A new URL triggers loadPPT and waits for state 4 or 0. The same URL
                        // skips loading but still waits, so the animation runs only after any
                        // pending load has finished.
                        if (m_cur_ppt_url != (string)args[0])
                        {
                            m_cur_ppt_url = (string)args[0];
                            Debug.LogFormat("切换PPT {0} {1} {2} {3}", args[0], index, animation, -1);
                            m_web_state = 3;
                            m_webview.CallFunction("loadPPT", null, (string)args[0]);
                            while (true)
                            {
                                if (m_web_state == 4 || m_web_state == 0)
                                {
                                    break;
                                }
                                await FSTask.Delay(200);
                            }
                            
                            // State 0 means the browser was destroyed during the wait, so the
                            // handler returns without setting the controller.
                            if (m_webview == null)
                                return;
                            m_webview.CallFunction("ExecAnim", null, index.ToString(), animation.ToString(), "-1");
                        }
                        else
                        {
                            while (true)
                            {
                                if (m_web_state == 4 || m_web_state == 0)
                                {
                                    break;
                                }
                                await FSTask.Delay(200);
                            }
                            if (m_webview == null)
                                return;
                            m_webview.CallFunction("ExecAnim", null, index.ToString(), animation.ToString(), "-1");
                        }
                        m_controller_state.selectedIndex = 0;
                    }
                    break;
                case "EVENT_LIVE_ROOM_ClOSE_PPT":
                    {
                        _destoryWeb();
                    }
                    break;
                case "EVENT_LIVE_ROOM_UPDATE_WHITEBOARD":
                    {
                        // Forwarded only when the player holds whiteboard PPT data.
                        var d = LivePlayerManager.Instance.GetLiveData<LiveDataPPT>(MsgType.Whiteboard);
                        if (d == null || d.IsPptNull())
                            return;
                        {
                            var args = notification.Body as object[];
                            _initWeb();
                            while (m_webview != null && !m_webview.IsLoaded)
                            {
                                await FSTask.Delay(200);
                            }
                            if (m_webview == null)
                                return;
                            {
                                // args 0:  url 1:jsondata
                                m_webview.CallFunction("onReceiveNewAction", null, (string)args[0], (string)args[1]);
                            }
                        }
                    }
                    break;
                case "EVENT_LIVE_ROOM_MAIN_SCREEN":
                    {
                        // True hides the browser and false shows it. The flag is kept for a
                        // browser that is still loading.
                        bool toggle = (bool)notification.Body;
                        if (toggle)
                        {
                            if (m_webview != null)
                            {
                                m_webview.SetVisible(false);
                                m_webview_visible = false;
                            }
                        }
                        else
                        {
                            if (m_webview != null)
                            {
                                m_webview.SetVisible(true);
                                m_webview_visible = true;
                            }
                        }
                        m_main_screen_visible = toggle;
                    }
                    break;
                case "EVENT_LIVE_ROOM_CAMERA":
                    {
                        // Camera on selects index 0 and off selects 1. The leave event sets 2.
                        bool toggle = (bool)notification.Body;
                        if (toggle)
                            m_controller_teacher_camera.selectedIndex = 0;
                        else
                            m_controller_teacher_camera.selectedIndex = 1;
                    }
                    break;
                case "EVENT_LIVE_ROOM_ENTER":
                    {
                        m_controller_state.selectedIndex = 0;
                    }
                    break;
                case "EVENT_LIVE_ROOM_LEAVE":
                    {
                        try
                        {
                            // Setting m_quite_mode to 0 makes the leave analytics report
                            // "live_end". The question mediator opens only when question data
                            // exists.
                            m_controller_teacher_camera.selectedIndex = 2;
                            _destoryWeb();
                            m_quite_mode = 0;
                            if (mProxy.LiveQuestionData != null)
                                VeryFacade.Instance.ShowMediators("LiveRoomQuestion.Main", mProxy.LiveQuestionData);

                            // When a valid course or the go-to-class flag is present, state 2
                            // shows LiveOverGoItem with ExitLive and LiveEndGoLearnBtnClicked as
                            // its callbacks. Otherwise state 1 runs a countdown.
                            if ((m_live_info.courseInfo != null && m_live_info.courseInfo.IsValid() )|| m_live_info.liveOverGoBtcClass)
                            {
                                // 随学视频直播
                                await LiveOverGoItem.InitPracticeUnitAndChapterData();
                                m_controller_state.selectedIndex = 2;
                                m_LiveOverGoItem.SetVisible(true);  m_LiveOverGoItem.Refresh(new Action(ExitLive), new Action(LiveEndGoLearnBtnClicked));
                            }
                            else
                            {
                                m_controller_state.selectedIndex = 1;
                                // Shows labels from 10S down to 1S, one per second, and about ten
                                // seconds later navigates back if the screen is still open.
                                int time = 10;
                                while (time > 0)
                                {
                                    m_btn_leave.title = $"退出直播间{time}S";
                                    m_text_leave.text = $"{time}S后将自动退出直播间";
                                    --time;
                                    await FSTask.Delay(1000);
                                }
                                if (m_is_visible)
                                    VeryFacade.Instance.NavigateBack();
                            }
                        }catch(Exception e)
                        {
                            // Any exception in this case still navigates back if the screen is
                            // open, then it is logged.
                            if (m_is_visible)
                                VeryFacade.Instance.NavigateBack();
                            Debug.LogFormat("EVENT_LIVE_ROOM_LEAVE Exception {0}", e.ToString());
                        }
                        
                    }
                    break;
                case "APP_STATE_PAUSE":
                    {
                        bool pause=(bool)notification.Body;
                        Debug.LogFormat("liveroom APP_STATE_PAUSE {0}", pause);
                        // Pausing mutes the player, and resuming restores the slider's level.
                        if (pause)
                            LivePlayerManager.Instance.AdjustVolume(0);
                        else
                            LivePlayerManager.Instance.AdjustVolume((int)m_slider_volume.value);
                    }
                    break;
                case "EVENT_LIVE_ROOM_TEACHER_STATE":
                    {
                        int state = (int)notification.Body;
                        // A nonzero state marks the teacher as gone, shows index 1 and moves the
                        // state controller from 0 to 4. A state 0 after that shows index 2 for
                        // five seconds, then 0 unless the index changed. A state 0 without a prior
                        // leave is ignored during that window, and otherwise sets index 0.
                        if (state == 0)
                        {
                            if (m_teacher_leave)
                            {
                                m_teacher_leave = false;
                                m_controller_teacher_state.selectedIndex = 2;
                                Transition trans1 = ViewComponent.GetTransition("t3");
                                trans1.Play(null);

                                FSTimer.Create(5000, (_) =>
                                {
                                    if (m_controller_teacher_state.selectedIndex == 2)
                                        m_controller_teacher_state.selectedIndex = 0;
                                });
                            }
                            else
                            {
                                if (m_controller_teacher_state.selectedIndex == 2)
                                    return;
                                m_controller_teacher_state.selectedIndex = 0;
                            }
                            // Every accepted state 0 reaches here. The camera controller becomes 1
                            // unless it is already 0.
                            m_controller_state.selectedIndex = 0;
                            if (m_controller_teacher_camera.selectedIndex != 0)
                                m_controller_teacher_camera.selectedIndex = 1;
                        }
                        else
                        {
                            m_teacher_leave = true;
                            m_controller_teacher_state.selectedIndex = 1;
                            Transition trans1 = ViewComponent.GetTransition("t3");
                            trans1.Play(null);
                            if (m_controller_state.selectedIndex == 0)
                                m_controller_state.selectedIndex = 4;
                        }
                    }
                    break;
                case "EVENT_LIVE_ROOM_NET_ERROR":
                    {
                        // Ignored while already at 3, so _reset runs once per error until
                        // something such as refresh moves the controller away from 3.
                        if (m_controller_state.selectedIndex == 3)
                            return;
                        m_controller_state.selectedIndex = 3;
                        m_controller_teacher_state.selectedIndex = 3;
                        Transition trans1 = ViewComponent.GetTransition("t3");
                        trans1.Play(null);
                        _reset();
                    }
                    break;
                case "AUDIO_FFT_DSP_UPDATE":
                    {
                        float total = (float)notification.Body;
                        // Requires a test sound root set by _playTestSound.
                        var root = m_cur_test_sound_root.GetChild("sound").asCom;
                        int total_num = root.numChildren;
                        // Each 0.1 of the value lights one child. For example, 0.35 lights 3
                        // children, and 2.0 with 8 children is clamped to 8.
                        int value = Math.Clamp((int)(total / 0.1f), 0, total_num);
                        for (int i = 0; i < value; ++i)
                        {
                            GObject item = root.GetChildAt(i);
                            item.visible = true;
                        }
                        for (int i = value; i < total_num; ++i)
                        {
                            GObject item = root.GetChildAt(i);
                            item.visible = false;
                        }
                    }
                    break;
                case "EVT_LIVE_COURSE_START_QUIZ":
                    {
                        // Hides the tips box directly, without sending the toggle notification.
                        m_tips_box.visible = false;
                    }
                    break;
            }
        }
        private void _trackEnterLog()
        {
            try
            {
                var props = mProxy.BuildLiveTrackProperties();
                // Enter modes 0, 1 and 2 map to a source label. Any other value leaves source
                // unset.
                if (mProxy.EnterLiveMode == 0) props["source"] = "popup";
                else if (mProxy.EnterLiveMode == 1) props["source"] = "list";
                else if (mProxy.EnterLiveMode == 2) props["source"] = "course";
                DeviceStateHelper.FillMicAndCamState(props);
                SensorsDataAPI.Track("coding_live_enter", props);
            }
            catch (Exception e)
            {
                // Tracking errors are logged and never propagate to OnRegister.
                Debug.LogErrorFormat("send _trackEnterLog track error {0}", e.ToString());
            }
        }

        private void _trackLeaveLog()
        {
            try
            {
                // Measured at the call, which OnRemove makes before teardown. If no connection
                // ever stamped m_enter_live_time, this counts from app start.
                var liveDuration = (Time.realtimeSinceStartup - m_enter_live_time);
                var props = mProxy.BuildLiveTrackProperties();
                props["end_type"] = m_quite_mode == 0 ? "live_end" : "pop_exit";
                props["coding_live_audio_stuck_teacher"] =
                        $"{Math.Round(LivePlayerManager.Instance.LiveReport.TeacherAudioTotalFrozenTime / liveDuration * 100f, 2)}%";
                props["coding_live_video_stuck_teacher"] =
                        $"{Math.Round(LivePlayerManager.Instance.LiveReport.TeacherVideoTotalFrozenTime / liveDuration * 100f, 2)}%";
                props["coding_live_audio_stuck_student"] = "0%";
                props["coding_live_video_stuck_student"] = "0%";
                mProxy.FillCommonTrackProperties(props, true);
                SensorsDataAPI.Track("coding_live_leave", props);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("send _trackLeaveLog track error {0}", e.ToString());
            }
        }

        void ExitLive()
        {
            // Both class-end callbacks end here, so they are tracked as "live_end".
            m_quite_mode = 0;
            
            LessonProxy lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            var keepLearnLiveInfo = lessonProxy.model.keepLearnAILiveInfo;
            
            // With no stored keep-learning info it navigates back. Otherwise it hands the info to
            // KeepLearnAIChapter instead.
            if(keepLearnLiveInfo == null)
            {
                VeryFacade.Instance.NavigateBack();
            }
            else
            {
                lessonProxy.KeepLearnAIChapter(keepLearnLiveInfo);
            }
        }
        void LiveEndGoLearnBtnClicked()
        {
            LessonProxy lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            
            // Storing the course info makes ExitLive take the KeepLearnAIChapter branch whenever
            // that info is non-null.
            lessonProxy.model.keepLearnAILiveInfo = m_live_info.courseInfo;

            ExitLive();
        }
    }
}

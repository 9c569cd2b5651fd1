/*
 * Runs the big-class live room screen. OnCreate binds the FairyGUI widgets and button handlers
 * once. OnRegister resets per-session state, hooks _onUpdate for the once-a-second clock and
 * awaits _connect, which joins the media room and the message rooms. OnRemove reports the leave,
 * tears the media down and clears proxy state. In between, HandleNotification drives the root
 * "state" controller, the device and network indicators and the chat bubbles, and passes each
 * event to the vote panel, the quiz controller and the hand-up panel. The async paths share the
 * m_is_visible flag so that code resuming after OnRemove stops early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using PureMVC.Interfaces;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using FairyGUI;
using Scripts.Hotfix;
using Common;
using Scripts.Hotfix.LiveCourseMorton;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Mediator for the live room page. The code tests whether an instance is
    /// LiveRoomBigClassMediatorPadMediator, and the protected members (setControllerState,
    /// enableMortonCourse, ExitLive, GoLearnBtnClicked) are reachable from derived types. Widget
    /// references are resolved once in OnCreate and reused across every OnRegister/OnRemove cycle.
    /// </summary>
    public class LiveRoomBigClassMediator : VeryMediator
    {
        /// <summary>
        /// Looked up from the facade in OnCreate. It supplies the user id, the current class info,
        /// quiz and IDE status, and the tracking property builder used throughout.
        /// </summary>
        protected AppProxy mProxy;
        /// <summary>
        /// Assigned only in OnRegister from args[0]. _connect, _navigateBack and the leave handling
        /// dereference it, so those paths expect a registration that passed a LiveClassInfo.
        /// </summary>
        private LiveClassInfo m_live_info;
        /// <summary>
        /// The local student's data, captured once in OnCreate. _refreshStudentItem compares
        /// against it by reference to decide whether to append "(我)" to the name.
        /// </summary>
        private LiveStudentData m_self_data;
        private GComponent m_root;
        /// <summary>
        /// Page state of the root component. In this class, 0 is used on entry, for the main screen
        /// and in Morton courses, 1 is the end-of-live countdown, 2 shows LiveOverGoItem, 3 is the
        /// network error, 4 is used while the teacher is absent or before start, 5 is used when the
        /// teacher is present outside a Morton course or while reconnecting, and 6 is the pre-start
        /// countdown.
        /// </summary>
        private Controller m_controller_state;
        private Controller m_controller_teacher_camera;
        private Controller m_controller_teacher_net;
        private Controller m_controller_mine_net;
        private GLoader m_bg_loader;
        private GComponent m_com_teacher;
        private GTextField m_text_live_state;
        private GTextField m_text_live_time;
        private GTextField m_text_wait_time;
        private GTextField m_text_wait_time_m;
        private GTextField m_text_wait_time_s;
        /// <summary>
        /// True from OnRegister until OnRemove. The awaited loops in _connect and the leave
        /// countdown check it after each delay so they stop once the page is removed.
        /// </summary>
        private bool m_is_visible = false;
        /// <summary>
        /// Last value received with EVENT_LIVE_ROOM_MAIN_SCREEN; cleared in OnRemove.
        /// </summary>
        private bool m_main_screen_visible = false;
        /// <summary>
        /// Set when EVENT_LIVE_ROOM_TEACHER_STATE reports a non-zero state and cleared when it
        /// reports 0. enableMortonCourse(false) uses it to pick state 4 (teacher gone) or 5.
        /// </summary>
        private bool m_teacher_leave = false;
        private GLoader m_main_screen;
        private GLoader m_sub_screen;
        private GComponent m_self_screen;
        private RtcVideoSurface m_mine_camera;
        private GButton m_btn_leave;
        private GTextField m_text_leave;
        /// <summary>
        /// Recorded once _connect has finished during OnRegister, and only if the page is still
        /// registered.
        /// </summary>
        private float m_enter_live_time = 0;
        /// <summary>
        /// Reset at the start of every _connect that proceeds, including reconnects. _trackLeaveLog
        /// measures connected time from here, so after a reconnect the stall percentages cover only
        /// the latest connection.
        /// </summary>
        private float m_live_connect_time = 0;
        /// <summary>
        /// Selects the end_type in the leave event: 0 gives "live_end" and 1 gives "pop_exit". In
        /// this class only the confirmed back dialog sets 1; the countdown, the tips-group leave
        /// button and the start of every session set 0.
        /// </summary>
        private int m_quite_mode = 0;
        /// <summary>
        /// Throttles _onUpdate to one pass per second. Writing 0 makes the next frame update the
        /// clock immediately.
        /// </summary>
        private float m_last_update_time = 0;
        /// <summary>
        /// Time of the last accepted camera toggle. Used for the one-second debounce on the camera
        /// button.
        /// </summary>
        private float m_click_time = 0;
        private GImage m_mic_sound_teacher;
        /// <summary>
        /// True while a quit is waiting for the IDE project to finish saving. It blocks
        /// _onBackClick, is cleared by onIdeSaveResult or OnRemove, and is exposed to the quiz
        /// controller through waitIDESaveRestult.
        /// </summary>
        protected bool m_wait_ide_saving_result = false;

        private LiveChatModuleNoUsers _chatModule;
        private GList _chatBubbleList;
        /// <summary>
        /// Every chat item already seen this session. UpdateChatBubble uses it to tell new messages
        /// from old ones.
        /// </summary>
        private List<ChatInfo> _chatHistory;
        /// <summary>
        /// The bubbles currently rendered in the chat list, newest last; UpdateChatBubble caps it
        /// at three.
        /// </summary>
        private List<BubbleData> _chatBubbleData;
        private Transition _showChatAnim;
        private Transition _hideChatAnim;
        private GiftItem m_GiftItem;
        private QuickHandUpItem m_QuickHandUpItem;
        private HandUp3DInfo m_HandUp3DInfo;
        private VotePanel m_VotePanel;
        private LiveOverGoItem m_LiveOverGoItem;
        private CoinItem m_CoinItem;
        /// <summary>
        /// Handles Morton course quiz flow. It receives callbacks into this mediator and gets each
        /// lifecycle call and each notification after this class has handled it.
        /// </summary>
        private LiveCourseBigClassMortonQuizController liveCourseBigClassMortonQuizController;
        
        /// <summary>
        /// Notifications this mediator handles itself. ListNotificationInterests merges them with
        /// the quiz controller's list.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "EVENT_LIVE_ROOM_UPDATE_CHATLIST",
            "EVENT_LIVE_ROOM_UPDATE_CHATSILENCE",
            "EVENT_LIVE_ROOT_CHAT_BANNED",
            "EVENT_LIVE_ROOM_INIT_CHATLIST",
            "EVENT_LIVE_ROOM_LEAVE",
            "EVENT_LIVE_ROOM_ENTER",
            "EVENT_LIVE_ROOM_MAIN_SCREEN",
            "EVENT_LIVE_ROOM_CAMERA",
            "EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE",
            "EVENT_LIVE_ROOM_TEACHER_STATE",
            "EVENT_LIVE_ROOM_NET_ERROR",
            "EVENT_LIVE_ROOM_NET_ERROR_REFRESH",
            "EVENT_LIVE_ROOM_EMPTY",
            "EVENT_LIVE_ROOM_QUIT",
            "APP_STATE_PAUSE",
            "EVENT_LIVE_ROOM_UPDATE_STUDENT",
            "EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE",
            "EVENT_LIVE_ROOM_UPDATE_STATE",
            "EVENT_LIVE_ROOM_TIPS",
            "EVENT_LIVE_ROOM_TOAST_TIPS",
            "EVENT_LIVE_ROOM_UPDATE_DEVICE",
            "EVENT_LIVE_ROOM_TEACHER_MIC_VOLUME",
            "EVENT_LIVE_ROOM_UPDATE_TEACHER_NET_STATE",
            "EVENT_LIVE_ROOM_TEACHER_MIC_STATE",
            "EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE",
            "EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME",
            "EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE",
            "EVT_PYTHON_SOFT_IDE_WEB_LOADED",
            "EVT_RECEIVE_GIFT",
            "EVT_REFRESH_GIFT",
            "EVT_GIFT_PLAY_SHAKE_ANIM",
            "EVT_VOTE_START",
            "EVT_VOTE_STOP",
            "EVT_VOTE_COMMIT_ANSWER",
            "EVT_VOTE_UPDATE_ANSWER_INFO",
            "EVT_HAND_UP_STATUS_CHANGE",
            "EVT_QUICK_HAND_UP_STATUS_CHANGE",
            "EVT_STUDENT_PARTAKE_HAND_UP",
            "EVT_QUICK_HAND_UP_RECONNECTED",
            "EVENT_LIVE_ROOM_RECONNECT_SUCCESS",
            "EVENT_LIVE_ROOM_COIN_UPDATE",
            "APP_RESUME",
            "EVENT_LIVE_ROOM_OPEN_QUESTION",
        };

        public override string MediatorName
        {
            get { return "LiveRoomBigClassMediator"; }
        }
        /// <summary>
        /// Runs once per mediator instance. Handlers added here stay attached across later
        /// registrations, so per-session values are reset in OnRegister, not here.
        /// </summary>
        public override void OnCreate() 
        {
            // The quiz controller is built first and given four callbacks: toggling the teacher's
            // screen-share streams, asking whether an IDE save is pending, reporting an IDE save
            // result, and triggering the back-confirmation flow.
            liveCourseBigClassMortonQuizController = new LiveCourseBigClassMortonQuizController(ViewComponent, this,
                  enableMortonCourse,
                waitIDESaveRestult,
                onIdeSaveResult, _onBackClick);
            liveCourseBigClassMortonQuizController?.OnCreate();

            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            m_self_data = LivePlayerManager.Instance.SelfStudentData;
            m_root = ViewComponent.GetChild("root").asCom;
            m_bg_loader = m_root.GetChild("bgLoader").asLoader;
            // Low-memory devices load a smaller background texture.
            if (DeviceInfo.LowMemoryDevice) 
                m_bg_loader.url = "texture/background/12_low.png";
            else 
                m_bg_loader.url = "texture/background/12.png";
            m_controller_state = m_root.GetController("state");
            m_com_teacher = m_root.GetChild("teacher").asCom;
            m_controller_teacher_camera = m_root.GetChild("teacher").asCom.GetController("camera_state");
            m_controller_mine_net = m_root.GetController("mine_net_state");
            m_controller_teacher_net = m_root.GetChild("teacher").asCom.GetController("teacher_net_state");
            m_main_screen = m_root.GetChild("screen1").asLoader;
            m_sub_screen = m_root.GetChildByPath("teacher.screen2.screen2").asLoader;
            m_mic_sound_teacher = m_root.GetChildByPath("teacher.sound").asImage;
            GButton commonButton = m_root.GetChild("btnNavBack").asButton;
            // The navigation back button does not leave directly; it opens the confirmation dialog
            // through _onBackClick.
            commonButton.onClick.Add(() =>
            {
                _onBackClick();
            });
            // The tips group holds the network-refresh, leave and go-learn buttons, looked up by
            // name inside the group.
            GGroup group = m_root.GetChild("tips").asGroup;
            commonButton = m_root.GetChildInGroup(group, "btnRefreshNet").asButton;
            commonButton.onClick.Add(() =>
            {
                _onRefreshBtnClick();
            });
            m_text_leave = m_root.GetChildInGroup(group, "leave2").asTextField;
            m_btn_leave = m_root.GetChildInGroup(group, "btnLeaveLive").asButton;
            // Leaving from the tips group records mode 0, which the leave event reports as
            // "live_end".
            m_btn_leave.onClick.Add(()=>
            {
                m_quite_mode = 0;
                _navigateBack();
            });
            m_root.GetChildInGroup(group, "btnGotoLearn").asButton.onClick.Add(GoLearnBtnClicked);
            m_controller_mine_net = m_root.GetController("mine_net_state");
            m_controller_teacher_net = m_root.GetChild("teacher").asCom.GetController("teacher_net_state");
            m_text_live_state = m_root.GetChild("live_state").asTextField;
            m_text_live_time = m_root.GetChild("live_time").asTextField;
            m_text_wait_time = m_root.GetChild("waitTimeMS").asTextField;
            m_text_wait_time_m = m_root.GetChild("waitTimeM").asTextField;
            m_text_wait_time_s = m_root.GetChild("waitTimeS").asTextField;
            // The speaker icon toggles between 0 and 100. Any non-zero volume goes to 0, so a
            // volume of 60 set from the device popup becomes 0, and 0 becomes 100. The button
            // state is then redrawn and the volume applied.
            GGraph parent = m_root.GetChild("btnSound").asButton.GetChild("bg").asGraph;
            parent.onClick.Add(() =>
            {
                if (!m_self_data.SoundWork)
                {
                    _showToastTips("没有找到扬声器设备！");
                }
                else
                {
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
                }
            });
            // The popup arrow opens the device window with 0 for the speaker; the camera popup
            // below passes 1.
            parent = m_root.GetChild("btnSound").asButton.GetChild("popup").asGraph;
            parent.onClick.Add(() =>
            {
                if (!m_self_data.SoundWork)
                {
                    _showToastTips("没有找到扬声器设备！");
                }
                else
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main", 0, m_root.GetChild("btnSound").asButton);
                }
            });
            // Camera toggle with a one-second debounce. A rejected click does not move
            // m_click_time: with an accepted click at 10.0, a click at 10.6 is refused and one at
            // 11.1 is accepted.
            parent = m_root.GetChild("btnCamera").asButton.GetChild("bg").asGraph;
            parent.onClick.Add(() =>
            {
                if (Time.realtimeSinceStartup - m_click_time < 1f)
                {
                    _showToastTips("不要快速点击哦~");
                    return;
                }
                m_click_time = Time.realtimeSinceStartup;
                // With no working camera, a toast is shown and a click event is tracked with
                // status "no_permissions".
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
                }
                else if (LiveStudentData.AllVideoLock)
                {
                    // The class-wide lock is checked before this student's own lock, so it wins
                    // even if the student is unlocked.
                    _showToastTips("老师已开启全员摄像头关闭，不能打开！");
                }
                else if (m_self_data.VideoLock)
                {
                    // On an individual lock the mute flag is cleared; no toast, button redraw or
                    // camera switch happens in this branch.
                    m_self_data.VideoMute = false;
                }
                else
                {
                    // Normal toggle: flip the mute flag, redraw the button, let the player
                    // re-evaluate local video, then track either a camera start or a camera end
                    // with end_type "self_end".
                    m_self_data.VideoMute = !m_self_data.VideoMute;
                    if (m_self_data.VideoMute)
                    {
                        _showToastTips("摄像头关闭");
                    }
                    else
                    {
                        _showToastTips("摄像头开启");
                    }
                    _updateBottomVideoState();
                    _switchCamera();

                    // 大班课埋点
                    if (m_self_data.VideoMute)
                    {
                        var json = mProxy.BuildLiveTrackProperties();
                        json["end_type"] = "self_end";
                        SensorsAnalytics.SensorsDataAPI.Track("coding_live_camera_end", json);
                    }
                    else
                    {
                        var json = mProxy.BuildLiveTrackProperties();
                        SensorsAnalytics.SensorsDataAPI.Track("coding_live_camera_start", json);
                    }
                }
            });
            parent = m_root.GetChild("btnCamera").asButton.GetChild("popup").asGraph;
            parent.onClick.Add(() =>
            {
                if (!m_self_data.VideoWork)
                {
                    _cameraJump();
                }
                else
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main", 1, m_root.GetChild("btnCamera").asButton);
                }
            });
            m_self_screen = m_root.GetChild("pc_student_self").asCom;

            GComponent windowChat = m_root.GetChild("chat").asCom;
            GComponent groupChat = windowChat.GetChild("chat").asCom;
            // The chat module wraps the inner chat group and handles sending, silencing and
            // banning.
            _chatModule = new LiveChatModuleNoUsers(groupChat);

            this._chatBubbleList = windowChat.GetChild("listChatBubble").asList;
            // FairyGUI calls the provider to choose a template for each index and then the
            // renderer to fill it. Both index into _chatBubbleData, so numItems must match its
            // count.
            _chatBubbleList.itemRenderer = OnFillChatBubble;
            _chatBubbleList.itemProvider = OnProvideBubbleItem;

            // The big emoji buttons are direct children of the root component.
            InitBigBtnEmijos(m_root);

            // Created once here and cleared at each OnRegister.
            this._chatBubbleData = new List<BubbleData>();
            this._chatHistory = new List<ChatInfo>();

            // Each sub-panel is bound to its child component once here. OnRegister calls OnEnter
            // and OnRemove calls OnExit on each of them every session.
            m_GiftItem = new GiftItem();
            m_GiftItem.OnCreate(m_root.GetChild("btnGift").asCom);
            m_QuickHandUpItem = new QuickHandUpItem();
            m_QuickHandUpItem.OnCreate(m_root.GetChild("btnQuickHandUp").asCom);
            m_HandUp3DInfo = new HandUp3DInfo();
            m_HandUp3DInfo.OnCreate(m_root.GetChild("handUpInfo").asCom);
            m_VotePanel = new VotePanel();
            m_VotePanel.OnCreate(m_root.GetChild("votePanel").asCom);
            m_LiveOverGoItem = new LiveOverGoItem();
            m_LiveOverGoItem.OnCreate(m_root.GetChild("liveOverGoItem").asCom);
            m_CoinItem = new CoinItem();
            m_CoinItem.OnCreate(m_root.GetChild("coinItem").asCom);
            
        }

        /// <summary>
        /// Binds btnBigEmjio1 to btnBigEmjio6 in order and stops at the first one that is missing.
        /// onClick.Set replaces any earlier handler, so calling this again does not stack sends.
        /// </summary>
        private void InitBigBtnEmijos(GComponent windowChat)
        {
            for (int i = 1; i <= 6; i++)
            {
                var emojiButton = windowChat.GetChild($"btnBigEmjio{i}");
                if (emojiButton == null) break;
                GButton btn = emojiButton.asButton;
                // Copies the loop variable because a C# for-loop variable is shared by every
                // closure. Without the copy, every button would send 7, the value left after the
                // loop.
                int index = i;
                btn.onClick.Set(() =>
                {
                    _chatModule.SendQuickEmijo(index);
                });
            }
        }

        /// <summary>
        /// 刷新所有的 大表情是否可见
        /// 问答期间：不可见
        /// 回放课：不可见
        /// SmallQuiz 期间不可见
        /// </summary>
        private void UpdateBigBtnEmijosVisible(bool questionInProgress) 
        {
            // Unlike InitBigBtnEmijos, this loop skips a missing button instead of stopping. All
            // buttons that exist get the same visibility.
            bool visible = !questionInProgress && !mProxy.CurLiveClassInfo.IsRecord && !mProxy.isInQuizStatus;
            for (int i = 1; i <= 6; i++)
            {
                var emojiButton = m_root.GetChild($"btnBigEmjio{i}");
                if (emojiButton != null)
                {
                    emojiButton.visible = visible;
                }
            }
        }

        /// <summary>
        /// async void: the caller gets control back at the first await, so the code after _connect
        /// runs later. It runs only if the page is still registered. Any exception in the try block
        /// is logged and skips the rest of the setup, but the gift info request at the end still
        /// runs.
        /// </summary>
        public override async void OnRegister(params object[] args)
        {
            try
            {
                HotLog.LogTrack(MediatorName, "OnRegister");
                MortonMultiWindowUtils.SetSubwindowTeacherLiveScreen(mProxy.CurLiveClassInfo, m_main_screen);

                m_GiftItem.OnEnter();
                m_QuickHandUpItem.OnEnter();
                m_HandUp3DInfo.OnEnter();
                m_VotePanel.OnEnter();
                m_LiveOverGoItem.OnEnter();
                m_CoinItem.OnEnter();

                // The sub-panels start hidden and are shown by their own notifications. The coin
                // item is left at its own default visibility.
                m_GiftItem.SetVisible(false);
                m_QuickHandUpItem.SetVisible(false);
                m_HandUp3DInfo.SetVisible(false);
                m_VotePanel.SetVisible(false);
                m_LiveOverGoItem.SetVisible(false);

                liveCourseBigClassMortonQuizController?.OnRegister(args);

                // Subscribed here and removed in OnRemove, so the clock only ticks while the page
                // is registered.
                AppModule.onUpdate += _onUpdate;
                base.OnRegister(args);
                mProxy.Status = AppStatus.LivingClass;
                m_root.visible = true;
                m_bg_loader.visible = true;
                // Teacher camera index 2 is also what EVENT_LIVE_ROOM_LEAVE sets, so each session
                // starts in that view until a camera event arrives.
                m_controller_teacher_camera.selectedIndex = 2;
                m_is_visible = true;
                m_last_update_time = 0;
                m_mic_sound_teacher.fillAmount = 0;
                _updateBottomSoundState();
                _updateBottomVideoState();
                // Passing null shows the self tile as empty until _connect finishes and the real
                // data is drawn.
                _refreshStudentItem(m_self_screen, null);
                setControllerState(4);
                // Without arguments the class info is not replaced and no connection is made; only
                // the generic setup above takes effect.
                if (args != null && args.Length > 0)
                {
                    m_live_info = args[0] as LiveClassInfo;
                    _checkWaitTime();

                    LivePlayerManager.Instance.CurLiveClassInfo = m_live_info;
                    Debug.LogFormat("当前直播数据 {0}", m_live_info);

                    m_root.GetChildByPath("teacher.name").asTextField.text = m_live_info.nickName;
                    m_root.GetChild("title").asTextField.text = m_live_info.liveName;
                    // For small-group big classes the no-camera layout is used, and _connect
                    // passes false to CheckDeviceWork.
                    if (m_live_info.isBigClassSmallGroup)
                    {
                        m_root.GetController("noCamera").selectedIndex = 1;
                    }
                    else
                    {
                        m_root.GetController("noCamera").selectedIndex = 0;
                    }

                    // A start time text is parsed using "yyyy.MM.dd HH:mm:ss" as the short date
                    // pattern. Without one, the default DateTime (year 1) is stored, which
                    // _onUpdate, _checkWaitTime and EVENT_LIVE_ROOM_ENTER all read as "start
                    // unknown". A text that Convert.ToDateTime cannot parse throws into the catch
                    // below, skipping the connection.
                    if (!string.IsNullOrEmpty(m_live_info.stime))
                    {
                        var dtformat = new System.Globalization.DateTimeFormatInfo();
                        dtformat.ShortDatePattern = "yyyy.MM.dd HH:mm:ss";
                        m_live_start_time = Convert.ToDateTime(m_live_info.stime, dtformat);
                        Debug.LogFormat("直播开始时间 {0} {1}", m_live_start_time, m_live_info.stime);
                    }
                    else
                    {
                        m_live_start_time = new DateTime();
                    }


                    // Chat flags and lists are reset before Register, and the list is emptied, so
                    // bubbles from a previous session do not carry over.
                    _chatModule.LiveStart = false;
                    _chatModule.LiveEnd = false;
                    _chatBubbleData.Clear();
                    _chatHistory.Clear();
                    _chatModule.Register();
                    _chatBubbleList.numItems = 0;

                    RefreshWhenQuickHandUpStatusChange();

                    // After the await, the page may already have been removed. The visibility
                    // check stops enter tracking for a session that is gone.
                    await _connect();
                    _refreshStudentItem(m_self_screen, m_self_data);
                    if (!m_is_visible)
                        return;
                    m_enter_live_time = Time.realtimeSinceStartup;
                    m_wait_ide_saving_result = false;
                    _trackEnterLog();
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("liveroombigclass OnRegister error {0} {1}", e.ToString(), e.StackTrace);
            }

            // Runs after the try/catch, so gift info is requested on every registration, even one
            // that failed.
            mProxy.RequestGotGiftInfo();
        }
        /// <summary>
        /// Order matters here. The leave event is tracked and the LEAVE message is sent while
        /// m_live_connect_time and the player are still live. _reset, which uninitialises the
        /// player, runs afterwards. m_is_visible is cleared before _reset so pending awaits stop.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            // Audio permission is restored for whatever uses the player next.
            LivePlayerManager.Instance.SelfStudentData.AudioPermission = true;
            _trackLeaveLog();

            JsonData json = new JsonData();
            json["status"] = "LEAVE";
            json["audioMute"] = m_self_data.AudioMute ? 1 : 0;
            json["videoMute"] = m_self_data.VideoMute ? 1 : 0;
            json["audioWork"] = m_self_data.AudioWork ? 1 : 0;
            json["videoWork"] = m_self_data.VideoWork ? 1 : 0;
            json["role"] = 1;
            json["math"] = 0;
            json["deviceUniqueIdentifier"] = SystemInfo.deviceUniqueIdentifier; //设备唯一的识别码
            json["deviceInfo"] = LivePlayerManager.Instance.FormatDeviceDeviceInfo();
            json["duid"] = SystemInfo.deviceUniqueIdentifier;
            // Same fields as the ENTER message in _connect, but with status "LEAVE" and no
            // videoSwitch or deviceScore.
            LivePlayerManager.Instance.SendLiveMsg(ConversationType.Group, MsgType.Netease_Im_Notify, json);


            m_GiftItem.OnExit();
            m_QuickHandUpItem.OnExit();
            m_HandUp3DInfo.OnExit();
            m_VotePanel.OnExit();
            m_LiveOverGoItem.OnExit();
            m_CoinItem.OnExit();

            liveCourseBigClassMortonQuizController?.OnRemove();

            m_root.visible = false;
            // Clearing the room ids and class info means code that reads them from the proxy after
            // this sees no active live room.
            mProxy.LiveRoomId = null;
            mProxy.LiveGroupId = null;
            mProxy.CurLiveClassInfo = null;
            UIMsgBox.WindowInstance?.Hide();
            GRoot.inst.CloseModalWait();
            AppModule.onUpdate -= _onUpdate;

            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                Utils.SetResolution(0.75f);

            // Any loop still waiting, such as the ENTER retry in _connect or the end-of-live
            // countdown, sees false after its next delay and stops before acting.
            m_is_visible = false;
            m_teacher_leave = false;
            m_main_screen_visible = false;
            _reset();
            mProxy.ClearRealTimeLiveData();
            mProxy.SetLastLiveRequestTime(int.MinValue + 1);
            m_wait_ide_saving_result = false;

            //问答发通知关闭问答组件
            Facade.SendNotification("EVENT_QUESTION_STATE", 1);
            _chatModule.UnRegister();

            m_root.GetChildByPath("teacher.showInDrag").visible = false;
            m_root.GetChildByPath("teacher.screen2.screen2").alpha = 1f;

            base.OnRemove();
        }
        /// <summary>
        /// Maps EnterLiveMode 0 to 3 to the source names. Any other value leaves "source" unset.
        /// enter_take_time is the seconds since the proxy's EnterLiveTime. Failures are only logged
        /// so tracking cannot break entry.
        /// </summary>
        private void _trackEnterLog()
        {
            try
            {
                var json = mProxy.BuildLiveTrackProperties();
                if (mProxy.EnterLiveMode == 0)
                {
                    json["source"] = "popup";
                }
                else if (mProxy.EnterLiveMode == 1)
                {
                    json["source"] = "list";
                }
                else if (mProxy.EnterLiveMode == 2)
                {
                    json["source"] = "course";
                }
                else if (mProxy.EnterLiveMode == 3)
                {
                    json["source"] = "sycard_zhengke";
                }
                // Example: EnterLiveTime recorded at 12.0 and this runs at 15.5, so 3.5 is
                // reported.
                json["enter_take_time"] = (Time.realtimeSinceStartup - mProxy.EnterLiveTime);
                DeviceStateHelper.FillMicAndCamState(json);
                SensorsAnalytics.SensorsDataAPI.Track("coding_live_enter", json);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("send _trackEnterLog track error {0}", e.ToString());
            }
        }
        /// <summary>
        /// Reports the leave with teacher audio and video stall shares. Nothing is sent when the
        /// player has no LiveReport. Errors are logged and swallowed so OnRemove and the
        /// network-error path still continue.
        /// </summary>
        private void _trackLeaveLog() 
        {
            // 离开时上报 coding_live_leave 事件
            try
            {
                var connectedTime = Time.realtimeSinceStartup - m_live_connect_time;
                if (LivePlayerManager.Instance.LiveReport != null)
                {
                    var json = mProxy.BuildLiveTrackProperties();
                    json["end_type"] = m_quite_mode == 0 ? "live_end": "pop_exit";
                    // Frozen total divided by connected time, times 100, rounded to two places.
                    // Example: 3 frozen over 120 connected gives 2.5, sent as "2.5%".
                    json["coding_live_audio_stuck_teacher"] = string.Format("{0}%", Math.Round(LivePlayerManager.Instance.LiveReport.TeacherAudioTotalFrozenTime / connectedTime * 100, 2));
                    json["coding_live_video_stuck_teacher"] = string.Format("{0}%", Math.Round(LivePlayerManager.Instance.LiveReport.TeacherVideoTotalFrozenTime / connectedTime * 100, 2));

                    Debug.LogFormat("coding_live_leave SpeakTime {0}", LivePlayerManager.Instance.LiveReport.SpeakTime);
                    Debug.LogFormat("coding_live_leave teacher {0} {1} {2}", connectedTime, LivePlayerManager.Instance.LiveReport.TeacherAudioTotalFrozenTime, json["coding_live_audio_stuck_teacher"]);

                    SensorsAnalytics.SensorsDataAPI.Track("coding_live_leave", json);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("send _trackLeaveLog track error {0}", e.ToString());
            }
        }
        /// <summary>
        /// Releases media for this page: clears both screen textures, uninitialises the player and
        /// destroys the local camera surface. Nulling m_mine_camera makes the next
        /// EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE create a fresh surface.
        /// </summary>
        private void _reset() 
        {
            m_main_screen.texture = null;
            m_sub_screen.texture = null;
            LivePlayerManager.Instance.UnInit();

            if (m_mine_camera != null) 
            {
                m_mine_camera.SetEnable(false);
                m_mine_camera.Destroy();
                m_mine_camera = null;
            }
            GLoader camera = m_root.GetChildByPath("pc_student_self.screen").asLoader;
            camera.texture = null;
        }
        /// <summary>
        /// Connects in stages, checking m_is_visible after every await. It initialises the player
        /// and checks devices, then announces ENTER and binds the video surfaces. It resends ENTER
        /// every 500 ms until the player reports it is in the room. Then it joins the media room
        /// and connects messaging, and finally joins the message rooms. With _reconnect, begin and
        /// success notifications bracket the process.
        /// </summary>
        private async FSTask _connect(bool _reconnect = false) 
        {
            if (_reconnect)
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_BEGIN_RECONNECT");

                // 设置直播间信息
            LivePlayerManager.Instance.CurLiveClassInfo = m_live_info;
            // Waits 200 ms first. If OnRemove runs meanwhile, nothing below starts.
            await FSTask.Delay(200);
            if (m_is_visible) 
            {
                m_live_connect_time = Time.realtimeSinceStartup;
                // The player is initialised for the big-class type. Device checks follow, and
                // EVENT_LIVE_ROOM_UPDATE_DEVICE is dispatched synchronously so the camera button
                // reflects the result at once.
                LivePlayerManager.Instance.InitAll(eLivePlayerType.eLivePlayerTypeBigClass);
                if(m_live_info.isBigClassSmallGroup)
                    LivePlayerManager.Instance.CheckDeviceWork(false);
                else
                    LivePlayerManager.Instance.CheckDeviceWork(true);
                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                JsonData json = new JsonData();
                json["status"] = "ENTER";
                json["audioMute"] = m_self_data.AudioMute ? 1 : 0;
                json["videoMute"] = m_self_data.VideoMute ? 1 : 0;
                json["audioWork"] = m_self_data.AudioWork ? 1 : 0;
                json["videoWork"] = m_self_data.VideoWork ? 1 : 0;
                json["videoSwitch"] = m_self_data.VideoMute ? 1 : 0;
                json["deviceUniqueIdentifier"] = SystemInfo.deviceUniqueIdentifier; //设备唯一的识别码
                json["deviceInfo"] = LivePlayerManager.Instance.FormatDeviceDeviceInfo();
                json["duid"] = SystemInfo.deviceUniqueIdentifier;
                json["deviceScore"] = LivePlayerManager.Instance.GetDeviceScore();
                LivePlayerManager.Instance.SendLiveMsg(ConversationType.Group, MsgType.Netease_Im_Notify, json);
                LivePlayerManager.Instance.SetVideoSurface(m_main_screen, m_sub_screen);
                m_last_update_time = 0;
                List<GLoader> representations = new List<GLoader>();
                LivePlayerManager.Instance.AdjustVolume(LivePlayerManager.Instance.CurSound);
                _switchCamera();
                if (m_live_info.courseInfo != null)
                {
                    Debug.LogFormat("当前直播数据 courseInfo {0}", m_live_info.courseInfo);
                }
                await FSTask.Delay(200);
                // Retries the ENTER message until the player's IsEnterLiveRoom becomes true or the
                // page is removed. There is no retry cap, so this loops for as long as both
                // conditions hold.
                for (int i = 0; m_is_visible && !LivePlayerManager.Instance.IsEnterLiveRoom; i++) 
                {
                    LivePlayerManager.Instance.SendLiveMsg(ConversationType.Group, MsgType.Netease_Im_Notify, json);
                    await FSTask.Delay(500);
                }
                if (m_is_visible) 
                {
                    // The media uid is "5" followed by the user id. A user id of 1234 gives 51234.
                    // uint.Parse throws unless the joined text is digits within the uint range.
                    string enterName = $"5{mProxy.UserId}"; 
                    LivePlayerManager.Instance.JoinLiveRoom(m_live_info.liveId, uint.Parse(enterName)); 
                    // Message connection uses the live id and the group id.
                    await LivePlayerManager.Instance.MsgConnect(m_live_info.liveId, m_live_info.group);
                    if (m_is_visible) 
                    {
                        LivePlayerManager.Instance.JoinLiveMsgRoom(m_live_info.liveId);
                        // The group room is joined only when it is set and differs from the live
                        // id, so the same room is never joined twice.
                        if(!String.IsNullOrEmpty(m_live_info.group) && m_live_info.group != m_live_info.liveId)
                        {
                            LivePlayerManager.Instance.JoinLiveMsgRoom(m_live_info.group);
                        }
                        if (_reconnect)
                            VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_RECONNECT_SUCCESS");
                    }
                }
            }
        }
        /// <summary>
        /// With a known start time, this just leaves the countdown state 6 for 4. Otherwise it
        /// counts down to courseTime, a millisecond timestamp. Minutes are taken modulo the hour,
        /// so 3725 seconds left shows "02" and "05"; the hour is not shown in these two fields.
        /// </summary>
        private void _checkWaitTime() 
        {
            if (m_live_start_time.Year != 1)
            {
                if (m_controller_state.selectedIndex == 6)
                {
                    setControllerState(4);
                }
            }
            else
            {
                // Times are compared in local time through DateTime.Now. Once the countdown
                // reaches zero or below, state 6 gives way to 4.
                DateTime time = TimeUtil.TimeStampMillisecondsToDateTime(m_live_info.courseTime);
                int secs = (int)(time - DateTime.Now).TotalSeconds;
                if (secs > 0)
                {
                    m_text_wait_time.text = string.Format("预计{0}开播，距离开播还有", time.ToString("MM/dd HH:mm"));
                    setControllerState(6);
                    m_text_wait_time_m.text = string.Format("{0:D2}", (secs % 3600) / 60);
                    m_text_wait_time_s.text = string.Format("{0:D2}", (secs % 60));
                }
                else
                {
                    if (m_controller_state.selectedIndex == 6)
                    {
                        setControllerState(4);
                    }
                }
            }
        }

        /// <summary>
        /// Year 1, the default DateTime, means the start is not known yet.
        /// </summary>
        private DateTime m_live_start_time;

        /// <summary>
        /// Shows the reconnecting state (0 in a Morton course, otherwise 5) before reconnecting.
        /// Also used by EVENT_LIVE_ROOM_NET_ERROR_REFRESH.
        /// </summary>
        private async void _onRefreshBtnClick() 
        {
            if (mProxy.isInMortonCourse)
            {
                setControllerState(0);
            }
            else
                setControllerState(5);

            await _connect(true);
        }
        /// <summary>
        /// Called every frame, but the body runs at most once per second. It shows the elapsed live
        /// time as HH:MM:SS, or "未开播" when the start is unknown, in the future or exactly now, and
        /// then rechecks the pre-start countdown.
        /// </summary>
        private void _onUpdate()
        {
            if (Time.realtimeSinceStartup - m_last_update_time >= 1)
            {
                m_last_update_time = Time.realtimeSinceStartup;
                int secs = 0;
                if (m_live_start_time.Year != 1)
                {
                    // Example: start 10:00:00 and now 11:02:05 gives 3725 seconds, shown as
                    // "01:02:05". A start in the future clamps to 0.
                    secs = (int)(DateTime.Now - m_live_start_time).TotalSeconds;
                    if (secs < 0) secs = 0;
                }
                if (secs == 0)
                {
                    m_text_live_state.text = "未开播";
                    m_text_live_time.text = string.Empty;
                }
                else 
                {
                    m_text_live_state.text = "直播中";
                    m_text_live_time.text = string.Format("{0:D2}:{1:D2}:{2:D2}", secs / 3600, (secs % 3600) / 60, secs % 60);
                }
                _checkWaitTime();
            }
        }
        /// <summary>
        /// States 1, 2 and 3 (end countdown, live-over panel, network error) are protected.
        /// Teacher-state and Morton toggles do not replace them.
        /// </summary>
        private bool _isNeedOptState()
        {
            return m_controller_state.selectedIndex == 1 || m_controller_state.selectedIndex == 2 || m_controller_state.selectedIndex == 3;
        }
        
        /// <summary>
        /// The controller is reassigned and the side effects run even when the index is unchanged.
        /// Calling with 2 again therefore refreshes LiveOverGoItem again, and calling with 3 closes
        /// the modal wait again.
        /// </summary>
        protected void setControllerState(int _index)
        {
            if (m_controller_state.selectedIndex != _index)
                Debug.LogFormat("setControllerState {0}", _index);
            
            m_controller_state.selectedIndex = _index;
            
            if (m_controller_state.selectedIndex == 3)
            {
                GRoot.inst.CloseModalWait();
            }

            // The live-over panel gets ExitLive and GoLearnBtnClicked as its two actions.
            if (m_controller_state.selectedIndex == 2)
            {
                m_LiveOverGoItem.SetVisible(true);
                m_LiveOverGoItem.Refresh(new Action(this.ExitLive), new Action(this.GoLearnBtnClicked));
            }
        }
        
        /// <summary>
        /// Called by the quiz controller. Enabling mutes the teacher's screen-capture video and
        /// audio and switches to state 0. Disabling unmutes them and picks 4 or 5 from the
        /// teacher's presence. Protected states are not changed in either case.
        /// </summary>
        protected void enableMortonCourse(bool _enable)
        {
            if (_enable)
            {
                Debug.LogFormat("禁用老师屏幕共享");
                if (!_isNeedOptState())
                    setControllerState(0);
                LivePlayerManager.Instance.MuteRemoteVideoStream(LivePlayerManager.Instance.TeacherScreenCaptureId, true);
                LivePlayerManager.Instance.MuteRemoteAudioStream(LivePlayerManager.Instance.TeacherScreenCaptureId, true);
            }
            else
            {
                Debug.LogFormat("打开老师屏幕共享");
                if (!_isNeedOptState())
                {
                    if (m_teacher_leave)
                        setControllerState(4);
                    else
                        setControllerState(5);
                }
                LivePlayerManager.Instance.MuteRemoteVideoStream(LivePlayerManager.Instance.TeacherScreenCaptureId, false);
                LivePlayerManager.Instance.MuteRemoteAudioStream(LivePlayerManager.Instance.TeacherScreenCaptureId, false);
            }
        }
        
        #region 聊天
        
        /// <summary>
        /// Adds to the bubble list only the messages that follow the last already-seen one.
        /// Example: history holds A and B, and the filtered list is A, B, C, D, so the scan finds B
        /// at index 1 and adds C and D. If no listed item is in history, every item is treated as
        /// new.
        /// </summary>
        private void UpdateChatBubble()
        {
            var data = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.Netease_Im_FormalClassChat);
            var chatList = data.Chat.GetFilterContents();
            if (chatList.Count == 0)
                return;
            // The scan runs from the end, so the newest already-seen item marks the boundary. An
            // older item that reappears later does not cause repeats.
            int historyLastIndex = -1;
            if (_chatHistory.Count > 0)
            {
                for (int i = chatList.Count - 1; i >= 0; i--)
                {
                    if (_chatHistory.Contains(chatList[i]))
                    {
                        historyLastIndex = i;
                        break;
                    }
                }
            }
            bool add = false;
            for (int i = historyLastIndex + 1; i < chatList.Count; i++)
            {

                _chatHistory.Add(chatList[i]);
                // Keeps at most three bubbles by dropping the oldest before each add. Five new
                // messages leave only the last three.
                if (_chatBubbleData.Count == 3)
                {
                    _chatBubbleData.RemoveAt(0);
                }
                _chatBubbleData.Add(new BubbleData { time = Time.time, info = chatList[i] });
                add = true;
            }
            // History and bubble data are always updated, but the list is redrawn only while the
            // teacher component is draggable.
            if (add && m_com_teacher.draggable)
            {
                _chatBubbleList.RemoveChildrenToPool();
                _chatBubbleList.numItems = _chatBubbleData.Count;
                UpdateListHeight();
                int maxPlayAnimIndex = _chatBubbleData.Count - 1;
                if (maxPlayAnimIndex >= 0)
                {
                    // Only the newest bubble plays the show transition; the rest appear without
                    // it.
                    _chatBubbleList.GetChildAt(maxPlayAnimIndex).asCom.GetTransition("show").Play();
                }
            }
        }

        /// <summary>
        /// The list height is set to the sum of the rendered bubble heights plus the gaps between
        /// them. Example: heights 40, 50 and 40 with a line gap of 6 give 130 + 2*6 = 142. An empty
        /// list gets height 0.
        /// </summary>
        private void UpdateListHeight()
        {
            if (_chatBubbleList.numItems == 0)
            {
                _chatBubbleList.height = 0;
            }
            else
            {
                float total = 0;
                for (int i = 0; i < _chatBubbleList.numItems; i++)
                {
                    int viewIndex = _chatBubbleList.ItemIndexToChildIndex(i);
                    var bubble = _chatBubbleList.GetChildAt(viewIndex);
                    total += bubble.height;
                }
                // There is one gap fewer than the number of items.
                total += ((_chatBubbleList.numItems - 1) * _chatBubbleList.lineGap);
                _chatBubbleList.height = total;
            }
        }
        
        /// <summary>
        /// Fills a pooled bubble. Quick messages show a package image named by the message text.
        /// Plain text is shown literally with emoji mapping. Images come through the chat module's
        /// image provider. Every bubble then fades out five seconds after its message arrived,
        /// measured from the stored time, so re-rendering does not restart its lifetime.
        /// </summary>
        private void OnFillChatBubble(int index, FairyGUI.GObject bubble)
        {
            GComponent objCom = bubble.asCom;
            var data = _chatBubbleData[index];
            if (data.info.type == "text")
            {
                if (data.info.isQuickMsg)
                {
                    GTextField nameText = objCom.GetChild("name").asTextField;
                    nameText.text = data.info.fromName;

                    GComponent imageContainer = objCom.GetChild("image").asCom;
                    GLoader image = imageContainer.GetChild("image").asLoader;
                    imageContainer.SetSize(60, 60);
                    image.fill = FillType.ScaleFree;

                    var controller = imageContainer.GetController("loadingState");
                    if (controller != null) controller.selectedIndex = 1;

                    // A pooled image bubble may still carry a texture updater from an earlier
                    // image message. It is unregistered so it cannot overwrite the quick-message
                    // texture.
                    if (image.data is TextureUpdateRegister textureUpdateRegister)
                    {
                        textureUpdateRegister.Unregister();
                    }
                    var noBg = imageContainer.GetController("noDi");
                    if (noBg != null) noBg.selectedIndex = 1;
                    image.texture = UIPackage.GetItemAsset("Main", data.info.text) as NTexture;
                    image.parent.data = "quickMsg";
                }
                else
                {
                    GTextField nameText = objCom.GetChild("name").asTextField;
                    nameText.text = data.info.fromName;

                    GRichTextField msgText = objCom.GetChild("msg").asRichTextField;
                    msgText.maxWidth = 324;
                    msgText.minWidth = (int)nameText.textWidth;
                    msgText.emojies = IMMainView.emojiDic;
                    string msg = data.info.text;
                    // Messages of 40 or more characters are cut to the first 39 plus "...". A
                    // 45-character message becomes 42 characters.
                    if (msg.Length >= 40)
                    {
                        msg = msg.Substring(0, 39) + "...";
                    }
                    // UBB, HTML and template variables are all switched off, so markup typed by a
                    // user appears as plain text.
                    msgText.UBBEnabled = false;
                    msgText.HtmlDisabled = true;
                    msgText.templateVars = null;
                    msgText.text = msg;
                }
            }
            else if (data.info.type == "image")
            {
                GTextField nameText = objCom.GetChild("name").asTextField;
                nameText.text = data.info.fromName;

                GComponent imageContainer = objCom.GetChild("image").asCom;
                GLoader image = imageContainer.GetChild("image").asLoader;
                imageContainer.SetSize(60, 60);
                image.fill = FillType.Scale;

                // The updater registered here is stored on the image loader, where the
                // quick-message branch finds and unregisters it if this item is reused.
                ImageResource imageResource = _chatModule.ImageProvider.RequireImage(data.info.text);
                TextureUpdateRegister textureUpdateRegister = new TextureUpdateRegister();
                var noBg = imageContainer.GetController("noDi");
                if (noBg != null) noBg.selectedIndex = 0;
                textureUpdateRegister.Register(image, imageResource);
                imageResource.Touch();
            }
            // A reused bubble may still have a running fade. It is killed first so it cannot hide
            // the new content.
            if (objCom.data is GTweener twPrev_ID)
            {
                twPrev_ID?.Kill();
                objCom.data = null;
            }
            // The delay is five seconds minus the message's age. A message received at time 100
            // and rendered at 102 waits 3 seconds and then fades over 0.25 seconds. On completion
            // the bubble is hidden and the stored tween is cleared.
            objCom.data = objCom.TweenFade(0f, 0.25f)
                .SetDelay(5 - Mathf.Max(0, Time.time - data.time))
                .OnComplete(() =>
                {
                    objCom.data = null;
                    objCom.visible = false;
                });
            objCom.visible = true;
            objCom.alpha = 1f;
        }
        
        /// <summary>
        /// Image messages and quick messages use the image template; all other bubbles use the text
        /// template.
        /// </summary>
        private string OnProvideBubbleItem(int index)
        {
            var data = _chatBubbleData[index];
            if(data.info.type == "image" || data.info.isQuickMsg) 
                return "ui://Main/LiveChatBubbleImage";
            else 
                return "ui://Main/LiveChatBubbleText";
        }
        #endregion

        /// <summary>
        /// Static, so the merged list is built on the first call and shared by every instance
        /// afterwards. Union also drops names listed by both sources. If the quiz controller is
        /// null at that moment, only this class's names are kept.
        /// </summary>
        private static string[] notificationInterestsMerged;
        public override string[] ListNotificationInterests()
        {
            notificationInterestsMerged ??= notificationInterests.Union(liveCourseBigClassMortonQuizController?.ListNotificationInterests() ?? new string[0]).ToArray();
            return notificationInterestsMerged;
        }
        /// <summary>
        /// async void, so events that await (EVENT_LIVE_ROOM_LEAVE, EVENT_LIVE_ROOM_EMPTY,
        /// EVENT_LIVE_ROOM_TIPS) reach the base, the quiz controller and the hand-up panel only
        /// after their await completes. The early returns in the teacher-state and net-error cases
        /// skip that forwarding entirely.
        /// </summary>
        public override async void HandleNotification(INotification notification)
        {
            // The vote panel sees every notification before the switch, whatever the case does
            // later.
            m_VotePanel.HandleNotification(notification);
            switch (notification.Name)
            {
                // The body must be a bool saying whether content was added; the unboxing cast
                // throws otherwise. Refreshing the chat panel does not depend on it, but bubbles
                // do.
                case "EVENT_LIVE_ROOM_UPDATE_CHATLIST":
                    _chatModule.RefreshChatList(false, LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.Netease_Im_FormalClassChat));
                    bool isAddContent = (bool)notification.Body;
                    if (isAddContent)
                    {
                        UpdateChatBubble();
                    }
                    break;
                // Seeding the history with the messages already present keeps UpdateChatBubble
                // from showing them as new bubbles.
                case "EVENT_LIVE_ROOM_INIT_CHATLIST":
                    var chat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.Netease_Im_FormalClassChat);
                    _chatHistory.Clear();
                    _chatHistory.AddRange(chat.Chat.GetFilterContents());
                    break;
                case "EVENT_LIVE_ROOM_UPDATE_CHATSILENCE":
                    _chatModule.SetSilence((bool)notification.Body);
                    break;
                case "EVENT_LIVE_ROOT_CHAT_BANNED":
                    _chatModule.SetChatBanned(true);
                    break;
                case "EVENT_LIVE_ROOM_MAIN_SCREEN":
                    {
                        bool toggle = (bool)notification.Body;
                        m_main_screen_visible = toggle;
                    }
                    // Only a true value changes state here; a false value just stores the flag.
                    if (m_main_screen_visible)
                        setControllerState(0);

                    // 刷新大窗口 视频遮罩
                    if (m_main_screen_visible && (this is LiveRoomBigClassMediatorPadMediator))
                    {
                        FSTimer.Create(1000, _ =>
                        {
                            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE");
                            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE");
                            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE");
                        });
                    }

                    break;
                // A true body selects teacher camera index 0 and a false body selects 1.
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
                    }
                    break;
                // The local camera surface is created lazily, bound to the self tile's loader, and
                // kept until _reset. State true enables it for user 0 unless the student has muted
                // video. State false disables it only when the student's video is muted.
                case "EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE":
                    {
                        bool state = (bool)notification.Body;
                        if (m_mine_camera == null)
                        {
                            GLoader camera = m_root.GetChildByPath("pc_student_self.screen").asLoader;
                            m_mine_camera = LivePlayerManager.Instance.CreateVideoSurface();
                            m_mine_camera.SetFGUILoader(camera);
                        }
                        if (state)
                        {
                            if (!m_self_data.VideoMute)
                            {
                                m_mine_camera.SetForUser(0);
                                m_mine_camera.SetEnable(true);
                            }
                        }
                        else
                        {
                            if (m_self_data.VideoMute)
                                m_mine_camera.SetEnable(false);
                        }
                    }
                    break;
                // When the start time was unknown, entry time becomes the start, so the clock
                // counts from now instead of showing "未开播".
                case "EVENT_LIVE_ROOM_ENTER":
                    setControllerState(0);
                    if (m_live_start_time.Year == 1)
                    {
                        m_live_start_time = DateTime.Now;
                    }
                    _chatModule.LiveStart = true;
                    break;
                // On live end it marks the chat ended, shows any pending question and sets the
                // class status to finished. It then loads practice data and decides the exit path.
                // A next chapter with auto-advance, practice chapters, a valid course or the
                // go-class flag lead to state 2. Otherwise state 1 runs a ten-second countdown and
                // leaves.
                case "EVENT_LIVE_ROOM_LEAVE":
                    _chatModule.LiveEnd = true;
                    m_controller_teacher_camera.selectedIndex = 2;
                    if (mProxy.LiveQuestionData != null)
                        VeryFacade.Instance.ShowMediators("LiveRoomQuestion.Main", mProxy.LiveQuestionData);
                    mProxy.CurLiveClassInfo.status = eLiveStatus.Finish;
                    // The practice data must be loaded before PracticeChapters is read on the next
                    // line.
                    await LiveOverGoItem.InitPracticeUnitAndChapterData(false);
                    bool havePracticeChapter = LiveOverGoItem.PracticeChapters != null && LiveOverGoItem.PracticeChapters.Count > 0;
                    bool nextChapter = false;
                    if (mProxy.CurLiveClassInfo.Chapter != null && mProxy.CurLiveClassInfo.Chapter.autoNext &&
                        mProxy.CurLiveClassInfo.NextChapter != null)
                    {
                        nextChapter = true;
                    }

                    var liveClassInfo = mProxy.CurLiveClassInfo;
                    bool isValidCourse = !liveClassInfo.isRegularClassLive && m_live_info.isBigClassLive && m_live_info.courseInfo != null && m_live_info.courseInfo.IsValid();
                    Debug.Log($"LiveRoomBigClassMediator EVENT_LIVE_ROOM_LEAVE nextChapter:{nextChapter}, havePracticeChapter:{havePracticeChapter}, " + 
                        $"isValidCourse:{isValidCourse}, liveOverGoBtcClass:{liveClassInfo.liveOverGoBtcClass}");
                    // Any one of the four conditions selects the live-over panel.
                    if (nextChapter || havePracticeChapter || isValidCourse || liveClassInfo.liveOverGoBtcClass)
                    {
                        setControllerState(2);
                    }
                    else
                    {
                        setControllerState(1);
                        // Shows 10 down to 1 at one-second steps. After showing 1 it waits one
                        // more second, so the exit comes about 10 seconds later. The loop itself
                        // does not check visibility.
                        int time = 10;
                        while (time > 0)
                        {
                            m_btn_leave.title = string.Format("退出直播间{0}S", time);
                            m_text_leave.text = string.Format("{0}S后将自动退出直播间", time);
                            time -= 1;
                            await FSTask.Delay(1000);
                        }

                        // If OnRemove ran during the countdown, the page is already gone and no
                        // second navigation happens.
                        if (m_is_visible)
                        {
                            m_quite_mode = 0;
                            _navigateBack();
                        }
                    }
                    break;
                // While the app is paused, playback volume is forced to 0. On resume the stored
                // CurSound is applied again, so the user's chosen level survives the pause.
                case "APP_STATE_PAUSE":
                    bool pause = (bool)notification.Body;
                    Debug.LogFormat("liveroom APP_STATE_PAUSE {0}", pause);
                    LivePlayerManager.Instance.IsPause = pause;
                    if (pause)
                    {
                        LivePlayerManager.Instance.AdjustVolume(0);
                    }
                    else
                    {
                        LivePlayerManager.Instance.AdjustVolume(LivePlayerManager.Instance.CurSound);
                    }
                    break;
                // State 0 means the teacher is present; any other value means the teacher has
                // left.
                case "EVENT_LIVE_ROOM_TEACHER_STATE":
                    {
                        int state = (int)notification.Body;
                        if (state == 0)
                        {
                            if (m_teacher_leave)
                            {
                                m_teacher_leave = false;
                            }
                            // A teacher camera already at 0 keeps it; any other value becomes 1.
                            if (m_controller_teacher_camera.selectedIndex != 0)
                                m_controller_teacher_camera.selectedIndex = 1;

                            // In a protected state this returns from the whole method, so the base
                            // mediator, the quiz controller and the hand-up panel do not receive
                            // this notification.
                            if (_isNeedOptState())
                            {
                                return;
                            }
                            if (mProxy.isInMortonCourse)
                            {
                                //墨墨课堂
                                setControllerState(0);
                            }
                            else
                            {
                                setControllerState(5);
                            }

                        }
                        else
                        {
                            // The flag is kept even in a Morton course, so
                            // enableMortonCourse(false) can later choose state 4.
                            m_teacher_leave = true;
                            if (!mProxy.isInMortonCourse)
                            {
                                if (!_isNeedOptState())
                                    setControllerState(4);
                            }
                        }
                    }
                    break;
                // A repeat while already in state 3 returns at once and is not forwarded further.
                // The first error tracks a leave and releases the media, so recovery must go
                // through _connect via the refresh button or EVENT_LIVE_ROOM_NET_ERROR_REFRESH.
                case "EVENT_LIVE_ROOM_NET_ERROR":
                    if (m_controller_state.selectedIndex == 3)
                        return;
                    setControllerState(3);
                    _trackLeaveLog();
                    _reset();
                    break;
                case "EVENT_LIVE_ROOM_NET_ERROR_REFRESH":
                    _onRefreshBtnClick();
                    break;
                // Media is released, and the dialog chosen for sub-window or normal mode is
                // awaited before leaving the room.
                case "EVENT_LIVE_ROOM_EMPTY":
                    _reset();
                    UIMsgBox.WindowInstance?.Hide();
                    if(UIModule.IsSubWindowMode)
                        await UIUtil.MsgBox("MsgBoxStyle4.MultiWindowMain", string.Empty, "该账号已通过其他设备进入直播间，如非本人登录请及时修改密码。", "我知道了",
                            string.Empty, MsgBoxType.Normal);
                    else
                        await UIUtil.MsgBox("MsgBoxStyle4.Common", string.Empty, "该账号已通过其他设备进入直播间，如非本人登录请及时修改密码。", "我知道了",
                            string.Empty, MsgBoxType.Normal);
                    _navigateBack();
                    break;
                case "EVENT_LIVE_ROOM_QUIT":
                    UIMsgBox.WindowInstance?.Hide();
                    _navigateBack();
                    break;
                // A boolean body, true or false, plays the "uping" highlight on the self tile: it
                // shows at full alpha, and after 2 seconds both the screen and the highlight fade
                // over 0.5 seconds before the tile is redrawn. A null or non-bool body only
                // redraws the tile.
                case "EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE":
                    bool add = false;
                    if (notification.Body != null)
                    {
                        if (notification.Body is bool)
                            add = true;
                    }
                    if (add)
                    {
                        GObject up = m_self_screen.GetChild("uping");
                        up.visible = true;
                        up.alpha = 1;
                        _refreshStudentItem(m_self_screen, m_self_data);
                        m_self_screen.GetChild("screen").alpha = 1;
                        FSTimer.Create(2000, _ =>
                        {
                            m_self_screen.GetChild("screen").TweenFade(0f, 0.5f).OnComplete(() => _refreshStudentItem(m_self_screen, m_self_data));
                            up.TweenFade(0f, 0.5f);

                        });
                    }
                    else
                    {
                        _refreshStudentItem(m_self_screen, m_self_data);
                    }
                    break;
                case "EVENT_LIVE_ROOM_UPDATE_STATE":
                    _updateBottomVideoState();
                    break;
                // The body is an object array: [0] text, [1] action for result 1, [2] first
                // button, [3] second button (non-empty makes it multiple choice), [4] icon
                // (non-empty selects the style 5 box), [5] action for result 0. _onBackClick sends
                // four items, so it has a confirm action and no cancel action.
                case "EVENT_LIVE_ROOM_TIPS":
                    {
                        Debug.LogFormat("EVENT_LIVE_ROOM_TIPS IsSubWindowMode {0}",   UIModule.IsSubWindowMode);

                        object[] arr = notification.Body as object[];
                        string tips = arr[0] as string;
                        string btn1 = string.Empty;
                        string btn2 = string.Empty;
                        MsgBoxType type = MsgBoxType.Normal;
                        System.Action call1 = null;
                        System.Action call2 = null;
                        string icon = string.Empty;
                        if (arr.Length > 1)
                        {
                            call1 = arr[1] as System.Action;
                        }
                        if (arr.Length > 2)
                        {
                            btn1 = arr[2] as string;
                            type = MsgBoxType.Normal;
                        }
                        if (arr.Length > 3)
                        {
                            btn2 = arr[3] as string;
                            if (!string.IsNullOrEmpty(btn2))
                                type = MsgBoxType.MultipleChoice;
                        }
                        if (arr.Length > 4)
                        {
                            icon = arr[4] as string;
                        }
                        if (arr.Length > 5)
                        {
                            call2 = arr[5] as System.Action;
                        }

                        // A result of 1 runs the first action and 0 runs the second. Any other
                        // result runs neither.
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

                        if (ret == 1 && call1 != null)
                        {
                            call1();
                        }

                        if (ret == 0 && call2 != null)
                        {
                            call2();
                        }
                    }
                    break;
                case "EVENT_LIVE_ROOM_TOAST_TIPS":
                    {
                        string tips = notification.Body as string;
                        _showToastTips(tips);
                    }
                    break;
                // Network quality maps to three levels: 2 or below gives 0, exactly 3 gives 1, and
                // 4 or above gives 2. Example: a value of 3 shows the middle icon.
                case "EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE":
                    {
                        int index = (int)notification.Body;
                        if (index <= 2)
                        {
                            m_controller_mine_net.selectedIndex = 0;
                        }
                        else if (index == 3)
                        {
                            m_controller_mine_net.selectedIndex = 1;
                        }
                        else if (index >= 4)
                        {
                            m_controller_mine_net.selectedIndex = 2;
                        }
                    }
                    break;
                case "EVENT_LIVE_ROOM_UPDATE_TEACHER_NET_STATE":
                    {
                        int index = (int)notification.Body;
                        if (index <= 2)
                        {
                            m_controller_teacher_net.selectedIndex = 0;
                        }
                        else if (index == 3)
                        {
                            m_controller_teacher_net.selectedIndex = 1;
                        }
                        else if (index >= 4)
                        {
                            m_controller_teacher_net.selectedIndex = 2;
                        }
                    }
                    break;
                // A teacher without a working microphone shows index 2 whatever the mute value.
                // The mute value is still stored on the teacher data.
                case "EVENT_LIVE_ROOM_TEACHER_MIC_STATE":
                    bool mute = (bool)notification.Body;
                    if(LivePlayerManager.Instance.TeacherData.AudioWork)
                        m_root.GetChild("teacher").asCom.GetController("audioState").selectedIndex = mute ? 1 : 0;
                    else
                        m_root.GetChild("teacher").asCom.GetController("audioState").selectedIndex = 2;
                    LivePlayerManager.Instance.TeacherData.AudioMute = mute;
                    break;
                case "EVENT_LIVE_ROOM_UPDATE_DEVICE":
                    _updateBottomVideoState();
                    break;
                case "EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME":
                    _updateBottomSoundState();
                    break;
                // The small teacher view is hidden by alpha rather than visibility while the
                // teacher is shown in the drag area.
                case "EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE":
                    var data = LivePlayerManager.Instance.GetLiveData<LiveDataVideoShow>(MsgType.Netease_Im_ClassStatus);
                    m_root.GetChildByPath("teacher.showInDrag").visible = data.IsTeacherShowInDrag();
                    m_root.GetChildByPath("teacher.screen2.screen2").alpha = (data.IsTeacherShowInDrag() ? 0 : 1);
                    break;
                // The volume is scaled by 255 into the fill amount: 255 fills the icon and 128
                // fills about half.
                case "EVENT_LIVE_ROOM_TEACHER_MIC_VOLUME":
                    var micVolume = (int)notification.Body;
                    m_mic_sound_teacher.fillAmount = micVolume / 255f;
                    break;
                // If the open-gift popup mediator already exists, only the gift item is redrawn;
                // otherwise the popup is opened.
                case "EVT_RECEIVE_GIFT":
                    if (VeryFacade.Instance.HasMediator("PopupOpenGiftMediator"))
                    {
                        m_GiftItem.RefreshView();
                    }
                    else
                    {
                        VeryFacade.Instance.ShowWindowAsync("PopupOpenGift.Main", null, m_GiftItem, false);
                    }
                    break;
                case "EVT_REFRESH_GIFT":
                    m_GiftItem.RefreshView();
                    break;
                case "EVT_GIFT_PLAY_SHAKE_ANIM":
                    m_GiftItem.PlayShakeAnim();
                    break;
                // The 3D hand-up panel is opened only when a hand-up is running and the panel is
                // not already showing. A true body asks it to play the loading animation.
                case "EVT_HAND_UP_STATUS_CHANGE":
                    var handUpData = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.Netease_Im_ClassEngagement);
                    if (handUpData.HandUpData.IsInHandUp)
                    {
                        if (!m_HandUp3DInfo.Visible)
                        {
                            bool playLoadingAnim = notification.Body != null && (bool)notification.Body;
                            m_HandUp3DInfo.Show(playLoadingAnim);
                        }
                    }
                    break;
                case "EVT_QUICK_HAND_UP_STATUS_CHANGE":
                    m_QuickHandUpItem.Refresh();
                    _refreshStudentItem(m_self_screen, m_self_data);
                    RefreshWhenQuickHandUpStatusChange();
                    break;
                case "EVT_STUDENT_PARTAKE_HAND_UP":
                    _refreshStudentItem(m_self_screen, m_self_data);
                    break;
                case "EVT_QUICK_HAND_UP_RECONNECTED":
                    m_QuickHandUpItem.SendGetStudentList();
                    break;
                case "EVENT_LIVE_ROOM_COIN_UPDATE":
                    m_CoinItem.Refresh();
                    break;
                case "APP_RESUME":
                    mProxy.SetClassTeacherVideoProgress(false); //回到app，尝试拉取老师进度
                    break;
                case "EVENT_LIVE_ROOM_RECONNECT_SUCCESS":
                    mProxy.ReplayVideo();
                    mProxy.SetClassTeacherVideoProgress(false); //重连后，尝试拉取老师进度
                    break;

                // Only an LRQuestionData body changes anything. A state of 0 hides the big emoji
                // buttons; other states show them, subject to the replay and quiz checks.
                case "EVENT_LIVE_ROOM_OPEN_QUESTION":
                    object so = notification.Body;
                    if (so is LRQuestionData) //问答开始 && 问答结束
                    {
                        LRQuestionData questionData = (LRQuestionData)so;
                        UpdateBigBtnEmijosVisible(questionData.state == 0);
                    }

                    break;
                default:
                    break;
            }
            // Forwarded after this class's own handling. The hand-up panel is included only while
            // it is visible.
            base.HandleNotification(notification);
            liveCourseBigClassMortonQuizController?.HandleNotification(notification);
            if (m_HandUp3DInfo.Visible)
            {
                m_HandUp3DInfo.HandleNotification(notification);
            }
        }

        /// <summary>
        /// Draws a student tile. No data or an empty name shows the empty state and skips
        /// everything else. Otherwise it sets the name, the avatar and the audio icon. It then
        /// updates the self tile's drag and video-group view, and last the quick hand-up icon.
        /// </summary>
        private void _refreshStudentItem(GComponent _com, LiveStudentData _data)
        {
            if (_data == null || string.IsNullOrEmpty(_data.Name))
            {
                _com.GetController("empty").selectedIndex = 1;
            }
            else
            {
                _com.GetController("empty").selectedIndex = 0;
                if (_data == m_self_data)
                    _com.GetChild("name").asTextField.text = _data.Name + "(我)";
                else
                    _com.GetChild("name").asTextField.text = _data.Name;
                _com.GetChild("icon").asLoader.url = _data.Avatar;
                var audioState = _com.GetController("audioState");
                // The checks run in priority order: no microphone gives 3, locked gives 1, muted
                // gives 2 and open gives 0. A locked student with no device still shows 3.
                if (!_data.AudioWork)
                {
                    audioState.selectedIndex = 3;
                }
                else if (_data.AudioLock)
                {
                    audioState.selectedIndex = 1;
                }
                else if (_data.AudioMute)
                {
                    audioState.selectedIndex = 2;
                }
                else
                {
                    audioState.selectedIndex = 0;
                }

                // This block writes to m_self_screen, not _com. While the student is shown in the
                // drag area or a video group, the own tile shows empty with the drag marker and a
                // hidden screen.
                if (LivePlayerManager.Instance.SelfStudentData.IsShowInDrag ||
                    mProxy.IsShowingVideoGroup)
                {
                    m_self_screen.GetController("empty").selectedIndex = 1;
                    m_self_screen.GetChild("showInDrag").visible = true;
                    m_self_screen.GetChild("screen").alpha = 0;
                }
                else
                {
                    m_self_screen.GetController("empty").selectedIndex = 0;
                    m_self_screen.GetChild("showInDrag").visible = false;
                    m_self_screen.GetChild("screen").alpha = 1;
                }
            }

            // The icon is shown only while a quick hand-up is running and this user has raised a
            // hand at least once in it.
            GObject handUpIcon = _com.GetChild("handUpIcon");
            if (handUpIcon != null)
            {
                var engagementData = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.Netease_Im_ClassEngagement, true);
                LiveHandUpData quickHandUpData = engagementData.QuickHandUpData;
                handUpIcon.visible = (quickHandUpData.IsInHandUp && quickHandUpData.GetHandUpTimes(_data.UserId) > 0);
            }
        }

        /// <summary>
        /// The speaker button shows 3 without a device, 2 when volume is 0 and 0 otherwise.
        /// </summary>
        private void _updateBottomSoundState() 
        {
            var controller = m_root.GetChild("btnSound").asButton.GetController("state");
            if (!m_self_data.SoundWork)
            {
                controller.selectedIndex = 3;
            }
            else if (LivePlayerManager.Instance.CurSound == 0)
                controller.selectedIndex = 2;
            else
                controller.selectedIndex = 0;
        }
        /// <summary>
        /// Camera button state: the class-wide lock shows 1 before anything else. Then come no
        /// device (3), an individual lock (1), muted (2) and on (0).
        /// </summary>
        private void _updateBottomVideoState() 
        {
            var controller = m_root.GetChild("btnCamera").asButton.GetController("state");
            if (LiveStudentData.AllVideoLock)
            {
                controller.selectedIndex = 1;
            }
            else
            {
                if (!m_self_data.VideoWork)
                {
                    controller.selectedIndex = 3;
                }
                else if (m_self_data.VideoLock)
                {
                    controller.selectedIndex = 1;
                }
                else if (m_self_data.VideoMute)
                {
                    controller.selectedIndex = 2;
                }
                else
                {
                    controller.selectedIndex = 0;
                }
            }            
        }
        #region 点击事件
        /// <summary>
        /// The player decides from the current flags whether local video should run. This is called
        /// after every mute toggle and at the end of connecting.
        /// </summary>
        private void _switchCamera() 
        {
            LivePlayerManager.Instance.CheckSelfVideoEnable();
        }
        private async void _cameraJump()
        {
            _showToastTips("没有找到摄像头设备！");
        }
        private void _showToastTips(string _tips) 
        {
            Facade.ShowHint(_tips);
        }
        
        /// <summary>
        /// Refused while an IDE save is pending. Otherwise a confirmation dialog is requested
        /// through EVENT_LIVE_ROOM_TIPS. Confirming records mode 1, resets the go-class lesson data
        /// and leaves.
        /// </summary>
        private void _onBackClick()
        {
            Debug.LogFormat("_onBackClick");

            if(m_wait_ide_saving_result)
            {
                Facade.ShowHint("正在等待IDE保存结束");
                return;
            }

            Action call = () =>
            {
                m_quite_mode = 1;
                mProxy.ResetLiveOverGoBtcLessonData();
                _navigateBack();
            };
            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_TIPS", new object[4] { "是否退出直播间？", call, "确定", "取消" });
        }

        /// <summary>
        /// Decides how to leave. Waiting for the IDE save is needed only when the user is in IDE
        /// status on an uncommitted quiz node whose IDE type is not NONE, and the loading popup is
        /// not up. In every other case the user leaves at once, unless the proxy is still LOADING
        /// or an IDE node is loading.
        /// </summary>
        private async void _navigateBack()
        {
            Debug.LogFormat("call _navigateBack");

            var curNode = mProxy.isInQuizStatus ? mProxy.GetLiveCourseNode(mProxy.currentQuizNodeId) : null;
            var isCommit = mProxy.IsCommitQuiz(mProxy.currentQuizNodeId, m_live_info.userId);

            // Example: in IDE status on an uncommitted quiz node with an IDE type, and no loading
            // popup, this is false and the save is awaited. If the loading popup is showing, it is
            // true whatever the quiz state.
            bool quitImmediately = !(curNode != null && curNode.node != null && !isCommit && 
                mProxy.Status == AppStatus.InIDE && curNode.liveCourseIDEType != LiveCourseIDEType.NONE) ||
                PopupLoadingMediator.IsVisible;

            // Even on the immediate path, leaving is refused during LOADING or while an IDE node
            // is loading, and the user is told to retry.
            if (quitImmediately)
            {
                var isIDELoading = (curNode != null && curNode.isLiveIDE && PopupLoadingMediator.IsVisible);

                //处于预移除状态 和 loading 界面时，状态是LOADING，这时不能退场直播间场景，避免后面还有直播间消息通知过来，导致弹窗 message size too big
                if (mProxy.Status == AppStatus.LOADING | isIDELoading)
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

        //保存IDE项目stove，结束后退出直播间
        private async void waitSavingIDE()
        {
            // Marks the wait and asks the IDE to save synchronously. If no result arrives within
            // 200 seconds, the quit continues as if the save failed. A result that arrives first
            // clears the flag, so the timeout does nothing.
            Debug.Log("[Live Course Class] Quit live class after IDE saving end.");
            m_wait_ide_saving_result = true;

            Facade.SendNotificationImmediately("EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT");

            //临时处理超时问题
            await FSTask.Delay(200*1000);
            if (m_wait_ide_saving_result)
            {
                Facade.ShowHint("保存超时，直接退出");
                onIdeSaveResult(LiveCourseIDESaveStatus.Failed);
            }
        }

        private void onIdeSaveResult(LiveCourseIDESaveStatus status)
        {
            // Results are ignored unless a save is being awaited. A Saving status is treated as
            // still in progress. Any other status, success or failure, ends the wait and leaves.
            if (!m_wait_ide_saving_result || status == LiveCourseIDESaveStatus.Saving)
                return;

            m_wait_ide_saving_result = false;
            quitLiveRoom();
        }

        private void quitLiveRoom()
        {
            Debug.Log("[Live Course Class] Quit live class.");
            // Marking the quiz controller as leaving comes before the exit command, so any
            // handling triggered by that command already sees the flag.
            liveCourseBigClassMortonQuizController.isLeaveLiveCourse = true;
            Facade.SendNotificationImmediately("CMD_LIVE_COURSE_EXIT_LIVE_COURSE", new object[] { true });
        }

        /// <summary>
        /// Passed to the quiz controller so it can ask whether a quit is waiting on an IDE save.
        /// </summary>
        private bool waitIDESaveRestult() => m_wait_ide_saving_result;

        /// <summary>
        /// Passed to LiveOverGoItem as its exit action. It uses the same checks as every other exit
        /// path.
        /// </summary>
        protected void ExitLive()
        {
            _navigateBack();
        }
        
        /// <summary>
        /// Prepares the next chapter, stores the current course info in the lesson model for
        /// continued learning, and then leaves through the normal exit path.
        /// </summary>
        protected void GoLearnBtnClicked()
        {
            LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            lessonProxy.CheckNextChapterWhenLiveUnitFinish();
            lessonProxy.model.keepLearnAILiveInfo = mProxy?.CurLiveClassInfo?.courseInfo;
            ExitLive();
        }
        #endregion
        /// <summary>
        /// While a quick hand-up is running, the emoji node is hidden. Afterwards it reappears only
        /// when the "move" controller is at index 1. The chat bubbles are hidden during the hand-up
        /// only while the teacher component is draggable.
        /// </summary>
        private void RefreshWhenQuickHandUpStatusChange()
        {
            var handUpData = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.Netease_Im_ClassEngagement);
            GObject emojiNode = m_root.GetChild("emojiNode");
            //快速举手时隐藏表情node
            if (emojiNode != null)
            {
                // A missing emoji node is skipped, but the chat bubble rule below still applies.
                if (handUpData.QuickHandUpData.IsInHandUp)
                    emojiNode.visible = false;
                else
                {
                    var controller = m_root.GetController("move");
                    if (controller != null && controller.selectedIndex == 1)
                        emojiNode.visible = true;
                }
            }

            //快速挙手时，隐藏小窗口和小窗口的聊天气泡
            if (handUpData.QuickHandUpData.IsInHandUp)
            {
                // Bubbles stay visible when the teacher component is not draggable and are hidden
                // when it is.
                _chatBubbleList.visible = !m_com_teacher.draggable;
            }
            else
            {
                _chatBubbleList.visible = true;
            }
        }
    }
}

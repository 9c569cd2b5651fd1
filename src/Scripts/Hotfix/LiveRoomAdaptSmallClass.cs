/*
 * Drives the small-class live room screen. It lays out one teacher tile and up to eight student
 * video tiles in a single centred row, binds each student tile to the current player's video
 * surface, and hosts the gift, quick hand-up, hand-up info, vote and live-over widgets. OnCreate
 * collects the tiles before the base runs, then builds the quiz controller and the widgets.
 * OnRegister reads the tile size limits, enters and hides the widgets, registers the base and the
 * controller, and then lays out the tiles. HandleNotification passes each notification to the vote
 * panel first, then to its own switch, the base, the controller, and finally to the hand-up info
 * while it is visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;
using FairyGUI;
using DG.Tweening;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Log;
using Scripts.Application;
using Hetu.IDE;
using System.Linq;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;
using Common;
using Agora.Rtc;
using Scripts.Hotfix.LiveCourseMorton;

namespace Scripts.Hotfix
{
    [View("LiveRoomAdaptSmallClass.Main")]
    public class LiveRoomAdaptSmallClass : LiveRoomSmallClassCommonMediator
    {
        /// <summary>
        /// Gap in pixels between neighbouring tiles; the layout also counts it once at each outer
        /// edge when sharing out the view width.
        /// </summary>
        private float m_space_width = 6;//video之间间隔宽度

        private AppProxy appProxy;
        private CourseProxy courseProxy;
        private LiveCourseSmallClassMortonQuizController mortonController;
        private Vector2 m_max_video_size;
        private Vector2 m_min_video_size;

        GiftItem m_GiftItem;
        QuickHandUpItem m_QuickHandUpItem;
        HandUp3DInfo m_HandUp3DInfo;
        VotePanel m_VotePanel;
        LiveOverGoItem m_LiveOverGoItem;

        /// <summary>
        /// Names handled here on top of those of the base mediator and the quiz controller;
        /// ListNotificationInterests merges all three sets.
        /// </summary>
        private static readonly string[] notificationInterestsEx = new string[]
        {
            NotEvents.EVENT_LIVE_ROOM_UPDATE_STUDENT,
            NotEvents.EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE,        // 学生本地视频开启关闭
            NotEvents.EVENT_STUDENT_CAMERA_PLAY,                // 学生摄像头开关
            NotEvents.EVENT_STUDENT_CAMERA_STOP,
            NotEvents.EVENT_LIVE_ROOM_LEAVE,// 退出直播间
            NotEvents.EVT_RECEIVE_GIFT,
            NotEvents.EVT_REFRESH_GIFT,
            NotEvents.EVT_GIFT_PLAY_SHAKE_ANIM,
            NotEvents.EVT_VOTE_START,
            NotEvents.EVT_VOTE_STOP,
            NotEvents.EVT_VOTE_COMMIT_ANSWER,   //投票结束弹出详情窗口
            NotEvents.EVT_VOTE_UPDATE_ANSWER_INFO,
            NotEvents.EVT_HAND_UP_STATUS_CHANGE,
            NotEvents.EVT_QUICK_HAND_UP_STATUS_CHANGE,
            NotEvents.EVT_STUDENT_PARTAKE_HAND_UP,
            NotEvents.EVT_QUICK_HAND_UP_RECONNECTED,
            NotEvents.EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE,
            NotEvents.EVENT_LIVE_ROOM_RECONNECT_SUCCESS
        };

        /// <summary>
        /// Static, so one merged array is shared by every instance of this mediator.
        /// </summary>
        private static string[] notificationInterestsMerged;
        public override string[] ListNotificationInterests()
        {
            // Built on the first call only, so the controller's names are included only if
            // mortonController is already set at that moment; every later call and instance reuses
            // that array.
            if (notificationInterestsMerged == null)
            {
                // Union drops duplicates, so a name listed by more than one source appears once.
                notificationInterestsMerged = notificationInterestsEx.Union(base.ListNotificationInterests()).Union(mortonController?.ListNotificationInterests() ?? new string[0]).ToArray();
            }
            return notificationInterestsMerged;
        }

        public override void OnCreate()
        {
            // Cleared first so a repeated OnCreate does not double the list; slot i holds
            // pc_student{i+1} and is paired with StudentVideos[i] in HandleNotification.
            m_student_screens.Clear();
            for (int i = 1; i <= 8; i++)
            {
                m_student_screens.Add(ViewComponent.GetChild($"pc_student{i}").asCom);
            }

            // Runs only after the eight tiles are in m_student_screens.
            base.OnCreate();

            // 初始化墨师正一对一答题控制器
            mortonController = new LiveCourseSmallClassMortonQuizController(
                ViewComponent, this,
                enableMortonCourse,
                waitIDESaveRestult,
                onIdeSaveResult,
                onBackClick
            );

            mortonController?.OnCreate();

            appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

            setControllerState(5);

            m_GiftItem = new GiftItem();
            m_GiftItem.OnCreate(ViewComponent.GetChild("btnGift").asCom);

            m_QuickHandUpItem = new QuickHandUpItem();
            m_QuickHandUpItem.OnCreate(ViewComponent.GetChild("btnQuickHandUp").asCom);

            m_HandUp3DInfo = new HandUp3DInfo();
            m_HandUp3DInfo.OnCreate(ViewComponent.GetChild("handUpInfo").asCom);
            m_VotePanel = new VotePanel();
            m_VotePanel.OnCreate(ViewComponent.GetChild("votePanel").asCom);
            m_LiveOverGoItem = new LiveOverGoItem();
            m_LiveOverGoItem.OnCreate(ViewComponent.GetChild("liveOverGoItem").asCom);
        }

        public override void OnRegister(object[] args)
        {
            // Both limits come from sized placeholder children and must be set before
            // _updateVideosPosSize runs at the end of this method.
            m_min_video_size = ViewComponent.GetChild("minVideoSize").size;
            m_max_video_size = ViewComponent.GetChild("maxVideoSize").size;

            m_GiftItem.OnEnter();
            m_QuickHandUpItem.OnEnter();
            m_HandUp3DInfo.OnEnter();
            m_VotePanel.OnEnter();
            m_LiveOverGoItem.OnEnter();

            // Every widget starts hidden; HandUp3DInfo becomes visible through Show, and
            // LiveOverGoItem through setControllerState reaching index 2.
            m_GiftItem.SetVisible(false);
            m_QuickHandUpItem.SetVisible(false);
            m_HandUp3DInfo.SetVisible(false);
            m_VotePanel.SetVisible(false);
            m_LiveOverGoItem.SetVisible(false);

            base.OnRegister(args);
            // The controller registers after the base mediator.
            mortonController?.OnRegister(args);

            appProxy.RequestGotGiftInfo();

            Facade.ShowWindowAsync("PopupLiveChat.Main", new object[] { true });

            // Laid out last, after the size limits above have been read.
            _updateVideosPosSize();
        }

        public override void OnRemove()
        {
            m_GiftItem.OnExit();
            m_QuickHandUpItem.OnExit();
            m_HandUp3DInfo.OnExit();
            m_VotePanel.OnExit();
            m_LiveOverGoItem.OnExit();

            // Clears the room and group ids held by the shared proxy when leaving.
            mProxy.LiveRoomId = null;
            mProxy.LiveGroupId = null;

            // The controller is reset to the same index used at creation before the base is torn
            // down.
            setControllerState(5);
            mortonController?.OnRemove();
            base.OnRemove();

            // Eye protection is initialised again on leaving, but only when its status is None.
            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.None)
            {
                EyeProtection.Instance.Init();
            }
        }

        public override void HandleNotification(INotification notification)
        {
            // The vote panel sees every notification, including ones this switch ignores.
            m_VotePanel.HandleNotification(notification);
            switch (notification.Name)
            {
                // A null body refreshes all eight slots; a LiveStudentData body refreshes only
                // that student's slot.
                case NotEvents.EVENT_LIVE_ROOM_UPDATE_STUDENT:
                    if (notification.Body == null)
                    {
                        for (int i = 0, count = m_student_screens.Count; i < count; i++)
                        {
                            // The same index i selects the page's student data, the tile and the
                            // video surface, so these three lists must stay in the same order.
                            var studData = LivePlayerManager.Instance.GetStudentData(i);
                            _refreshStudentItem(m_student_screens[i], studData);

                            RtcVideoSurface videoStream = null;
                            // Only the Agora and Tencent special players expose StudentVideos;
                            // with any other player the tile text is refreshed but `continue`
                            // skips video binding.
                            if (LivePlayerManager.Instance.CurLivePlayer is LivePlayerAgoraSpecial)
                                videoStream = (LivePlayerManager.Instance.CurLivePlayer as LivePlayerAgoraSpecial)
                                .StudentVideos[i];
                            else if (LivePlayerManager.Instance.CurLivePlayer is LivePlayerTencentSpecial)
                                videoStream = (LivePlayerManager.Instance.CurLivePlayer as LivePlayerTencentSpecial)
                                .StudentVideos[i];
                            else
                                continue;

                            // An empty slot or a muted student gets its surface cleared and
                            // disabled.
                            if (studData == null || studData.VideoMute)
                            {
                                videoStream.SetNullUser();
                                videoStream.SetEnable(false);
                            }
                            else if (studData.Uid != videoStream.Uid)
                            {
                                // A surface is rebound only when the uid changed. The local user
                                // is bound as uid 0 with an empty channel on the primary camera,
                                // and others as a remote stream by uid and channel.
                                if (studData.Uid == m_self_data.Uid)
                                    videoStream.ChangeUserInfo(0, "", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY);
                                else
                                    videoStream.ChangeUserInfo(studData.Uid, studData.ChannelId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                                videoStream.SetEnable(true);
                            }
                        }
                        // Laid out again because the number of students on the page may have
                        // changed.
                        _updateVideosPosSize();
                    }
                    else
                    {
                        var studData = notification.Body as LiveStudentData;
                        // Only the upper bound of the index is checked before the tile is used.
                        int index = LivePlayerManager.Instance.GetStudentInCurPageIndex(studData.Uid);
                        if (index < m_student_screens.Count)
                        {
                            _refreshStudentItem(m_student_screens[index], studData);
                        }
                    }
                    break;
                case NotEvents.EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE:
                    // Body must be a boxed bool here.
                    bool enable = (bool)notification.Body;
                    // In isSmallClassUp30p mode, an event that contradicts the lock or mute state
                    // is dropped. A locked or muted user ignores enable, and an unlocked, unmuted
                    // user ignores disable. `return` leaves HandleNotification entirely, so the
                    // base, the controller and HandUp3DInfo never see that event.
                    if (m_live_info.isSmallClassUp30p)
                    {
                        if (m_self_data.VideoLock || m_self_data.VideoMute)
                        {
                            if (enable)
                                return;
                        }
                        else
                        {
                            if (!enable)
                                return;
                        }
                    }
                    int index1 = LivePlayerManager.Instance.GetStudentInCurPageIndex(m_self_data.Uid);
                    List<RtcVideoSurface> studVideos = null;
                    if (LivePlayerManager.Instance.CurLivePlayer is LivePlayerAgoraSpecial)
                        studVideos = (LivePlayerManager.Instance.CurLivePlayer as LivePlayerAgoraSpecial).StudentVideos;
                    else if (LivePlayerManager.Instance.CurLivePlayer is LivePlayerTencentSpecial)
                        studVideos = (LivePlayerManager.Instance.CurLivePlayer as LivePlayerTencentSpecial).StudentVideos;

                    if (studVideos != null && index1 < studVideos.Count)
                    {
                        var studVideo = studVideos[index1];
                        if (enable)
                        {
                            // The local user's slot shows the primary camera as uid 0 with an
                            // empty channel.
                            studVideo.SetForUser(0, "", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY);
                            studVideo.SetEnable(true);
                        }
                        else
                        {
                            studVideo.SetEnable(false);
                        }
                    }
                    break;
                case NotEvents.EVENT_STUDENT_CAMERA_PLAY:
                    // Body is an object[] whose first element is the sdk id as a boxed uint.
                    var param = notification.Body as object[];
                    uint playSdkId = (uint)param[0];
                    int playIndex = LivePlayerManager.Instance.GetStudentInCurPageIndex(playSdkId);
                    List<RtcVideoSurface> studVideos2 = null;
                    if (LivePlayerManager.Instance.CurLivePlayer is LivePlayerAgoraSpecial)
                        studVideos2 = (LivePlayerManager.Instance.CurLivePlayer as LivePlayerAgoraSpecial).StudentVideos;
                    else if (LivePlayerManager.Instance.CurLivePlayer is LivePlayerTencentSpecial)
                        studVideos2 = (LivePlayerManager.Instance.CurLivePlayer as LivePlayerTencentSpecial).StudentVideos;
                    if (studVideos2 != null && playIndex < studVideos2.Count)
                    {
                        var studData = LivePlayerManager.Instance.GetStudentDataBySdkId(playSdkId);
                        // `break` only leaves the switch, so the base and controller handlers
                        // still run.
                        if (studData == null)
                            break;
                        studVideos2[playIndex].SetForUser(playSdkId, studData.ChannelId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                        studVideos2[playIndex].SetEnable(true);
                    }
                    break;
                case NotEvents.EVENT_STUDENT_CAMERA_STOP:
                    // Unlike CAMERA_PLAY, the body here is a bare boxed uint.
                    uint stopSdkId = (uint)notification.Body;
                    int stopIndex = LivePlayerManager.Instance.GetStudentInCurPageIndex(stopSdkId);
                    List<RtcVideoSurface> studVideos3 = null;
                    if (LivePlayerManager.Instance.CurLivePlayer is LivePlayerAgoraSpecial)
                        studVideos3 = (LivePlayerManager.Instance.CurLivePlayer as LivePlayerAgoraSpecial).StudentVideos;
                    else if (LivePlayerManager.Instance.CurLivePlayer is LivePlayerTencentSpecial)
                        studVideos3 = (LivePlayerManager.Instance.CurLivePlayer as LivePlayerTencentSpecial).StudentVideos;
                    if (studVideos3 != null && stopIndex < studVideos3.Count)
                    {
                        studVideos3[stopIndex].SetEnable(false);
                    }
                    break;
                case NotEvents.EVENT_LIVE_ROOM_LEAVE:
                    OnLiveEnd();
                    break;
                case NotEvents.EVT_RECEIVE_GIFT:
                    // If the open-gift popup is already registered, only the gift item is
                    // refreshed; otherwise the popup is opened with the gift item as its second
                    // argument.
                    if (VeryFacade.Instance.HasMediator(nameof(PopupOpenGiftMediator)))
                    {
                        m_GiftItem.RefreshView();
                    }
                    else
                    {
                        VeryFacade.Instance.ShowWindowAsync("PopupOpenGift.Main", new object[] { null, m_GiftItem, false });
                    }
                    break;
                case NotEvents.EVT_REFRESH_GIFT:
                    m_GiftItem.RefreshView();
                    break;
                case NotEvents.EVT_GIFT_PLAY_SHAKE_ANIM:
                    m_GiftItem.PlayShakeAnim();
                    break;
                case NotEvents.EVT_HAND_UP_STATUS_CHANGE:
                    var dataEn = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.PUSH_TYPE_ENGAGEMENT, true);
                    // Hand-up info is shown only while a hand-up is running and the widget is
                    // still hidden; a missing body counts as isHold false.
                    if (dataEn.HandUpData.IsInHandUp)
                    {
                        if (!m_HandUp3DInfo.Visible)
                        {
                            bool isHold = notification.Body != null && (bool)notification.Body;
                            m_HandUp3DInfo.Show(isHold);
                        }
                    }
                    break;
                case NotEvents.EVT_QUICK_HAND_UP_STATUS_CHANGE:
                    m_QuickHandUpItem.Refresh();
                    break;
                case NotEvents.EVT_STUDENT_PARTAKE_HAND_UP:// 有人开始上麦
                    break;
                case NotEvents.EVT_QUICK_HAND_UP_RECONNECTED:// 角标断线重连后再发列表协议
                    m_QuickHandUpItem.SendGetStudentList();
                    break;
            }
            // The base handler runs after this class's own cases.
            base.HandleNotification(notification);

            mortonController?.HandleNotification(notification);

            // 先处理自定义通知 再处理GameHandUp通知
            if (m_HandUp3DInfo.Visible)
            {
                m_HandUp3DInfo.HandleNotification(notification);
            }
        }

        // 更新视频显示布局
        private void _updateVideosPosSize()
        {
            // The count includes the teacher, so 3 students give tileCount 4.
            var tileCount = LivePlayerManager.Instance.TeacherCurPageStudentUsers.Count + 1;
            Vector2 ideal_video_size;
            int stu_num;
            // Nine or more tiles (eight or more students) use the minimum size and a fixed count
            // of 9, the teacher plus all eight student slots.
            if (tileCount >= 9)
            {
                //直播过程中，超过8个学生上视频时，展示大小为实际视频尺寸；
                ideal_video_size = m_min_video_size;
                stu_num = 9;
            }
            else
            {
                // Example: width 1000, tileCount 4 and gap 6 give (1000 - 30) / 4 = 242.5 per tile,
                // capped at the maximum size.
                ideal_video_size = new Vector2((ViewComponent.size.x - (tileCount + 1) * m_space_width) / tileCount, m_max_video_size.y);
                // When the shared-out width exceeds the maximum, the whole maximum size is used.
                if (ideal_video_size.x > m_max_video_size.x)
                    ideal_video_size = m_max_video_size;
                stu_num = tileCount;
            }

            float camera_mid = ViewComponent.size.x / 2;
            // stu_num / 2 is integer division. With width 1000, tile 242.5 and stu_num 4, the
            // start is 500 - 485 - 12 = 3, so the tiles start at 3, 251.5, 500 and 748.5.
            float video_start_x = camera_mid - stu_num * (ideal_video_size.x / 2) - stu_num / 2 * m_space_width;

            m_com_teacher.size = ideal_video_size;
            m_com_teacher.x = video_start_x;

            // All eight slots are visited; only the first stu_num - 1 are shown, so four tiles
            // show slots 0 to 2 beside the teacher.
            for (int i = 0; i < 8; i++)
            {
                var stud = m_student_screens[i];
                if (i < stu_num - 1)
                {
                    stud.visible = true;
                    stud.size = ideal_video_size;
                    // x advances before it is assigned, so the first student tile follows the
                    // teacher tile.
                    video_start_x += ideal_video_size.x + m_space_width;
                    stud.x = video_start_x;
                }
                else
                {
                    stud.visible = false;
                }
            }
        }

        public async FSTask<bool> EnableQuitLiveRoom()
        {
            // Relies on mortonController having been created in OnCreate.
            var result = await mortonController.EnableQuitLiveRoom();
            return result;
        }

        private void OnLiveEnd()
        {
            // Clears the flag that waitIDESaveRestult reports to the quiz controller.
            m_wait_ide_saving_result = false;
        }

        protected override void quitLiveRoom()
        {
            Debug.Log("[Live Course Class] Quit live class.");
            // The controller is flagged as leaving before the exit command is sent.
            mortonController.isLeaveLiveCourse = true;
            Facade.SendNotificationImmediately("CMD_LIVE_COURSE_EXIT_LIVE_COURSE", new object[] { true });
        }

        /// <summary>
        /// Passed to the quiz controller at construction so it can read the current waiting flag.
        /// </summary>
        private bool waitIDESaveRestult()
        {
            return m_wait_ide_saving_result;
        }

        protected override void setControllerState(int _index)
        {
            base.setControllerState(_index);
            // When the state controller lands on index 2, the live-over item is shown and given
            // the exit and go-learn callbacks.
            if (m_controller_state.selectedIndex == 2)
            {
                m_LiveOverGoItem.SetVisible(true);
                m_LiveOverGoItem.Refresh(new Action(ExitLive), new Action(LiveEndGoLearnBtnClicked));
            }
        }
    }
}

/*
 * Extends LiveRoomSpecialBaseMediator for small-class live rooms, adding gift, quick hand-up,
 * hand-up info, vote and end-of-live widgets plus a Morton quiz controller. OnCreate builds each
 * widget from a named child of the view, OnRegister enters them hidden before the base registers,
 * and OnRemove exits them and clears the room and group ids. HandleNotification gives each
 * notification to the vote panel first, handles its own cases, then passes it on to the base, the
 * Morton controller and, while visible, the hand-up info.
 */
using System;
using System.Linq;
using Common;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.LiveCourseMorton;
using Scripts.Hotfix.Proxies;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{

public abstract class LiveRoomSmallClassBaseMediator : LiveRoomSpecialBaseMediator
{
    private AppProxy appProxy;

    private CourseProxy courseProxy;

    private LiveCourseSmallClassMortonQuizController mortonController;

    /// <summary>
    /// Extra names this layer handles; the repeated EVENT_LIVE_ROOM_LEAVE does no harm because
    /// Union drops duplicates.
    /// </summary>
    private static readonly string[] notificationInterestsEx = new string[]
    {
        "EVENT_LIVE_ROOM_LEAVE",
        "EVT_RECEIVE_GIFT",
        "EVT_REFRESH_GIFT", "EVT_GIFT_PLAY_SHAKE_ANIM", 
        "EVT_LIVE_COURSE_PREPARED_END",
        "EVT_VOTE_START", "EVT_VOTE_STOP", "EVT_VOTE_COMMIT_ANSWER", "EVT_VOTE_UPDATE_ANSWER_INFO",
        "EVENT_LIVE_ROOM_LEAVE", "EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE",
        "EVT_HAND_UP_STATUS_CHANGE", "EVT_QUICK_HAND_UP_STATUS_CHANGE", "EVT_STUDENT_PARTAKE_HAND_UP", "EVT_QUICK_HAND_UP_RECONNECTED",
        "EVENT_LIVE_ROOM_UPDATE_STUDENT","EVENT_LIVE_ROOM_RECONNECT_SUCCESS"
    };
    private GiftItem m_GiftItem;
    private QuickHandUpItem m_QuickHandUpItem;
    private HandUp3DInfo m_HandUp3DInfo;
    private VotePanel m_VotePanel;
    private LiveOverGoItem m_LiveOverGoItem;

    /// <summary>
    /// Static, so one merged list is shared by every subclass; it is built on the first call and
    /// returned unchanged afterwards.
    /// </summary>
    private static string[] notificationInterestsMerged;
    
    public override string[] ListNotificationInterests()
    {
        // Merges this class's, the base's and the Morton controller's names; a null controller
        // contributes an empty list.
        if (notificationInterestsMerged == null)
            notificationInterestsMerged = 
                notificationInterestsEx.Union(base.ListNotificationInterests())
                    .Union(mortonController?.ListNotificationInterests() ?? new string[0])
                    .ToArray();
        return notificationInterestsMerged;
    }
    public override void OnCreate()
    {
        base.OnCreate();

        // The controller gets the view, this mediator and callbacks, including waitIDESaveRestult,
        // which lets it read m_wait_ide_saving_result.
        mortonController = new LiveCourseSmallClassMortonQuizController(ViewComponent,this, enableMortonCourse, waitIDESaveRestult, onIdeSaveResult, onBackClick);
        mortonController?.OnCreate();
        
        appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
        courseProxy = base.Facade.RetrieveProxy("CourseProxy") as CourseProxy;
        // Starts in controller state 5, the same state OnRemove restores.
        setControllerState(5);
        // The test button is optional and is hidden when present.
        GObject testBtn =  base.ViewComponent.GetChild("btnMortonTest");
        if (testBtn != null)
        {
            testBtn.visible = false;
        }

        m_GiftItem = new GiftItem();
        m_GiftItem.OnCreate(base.ViewComponent.GetChild("btnGift").asCom);

        m_QuickHandUpItem = new QuickHandUpItem();
        m_QuickHandUpItem.OnCreate(ViewComponent.GetChild("btnQuickHandUp").asCom);
        
        m_HandUp3DInfo = new HandUp3DInfo();
        m_HandUp3DInfo.OnCreate(ViewComponent.GetChild("handUpInfo").asCom);

        m_VotePanel = new VotePanel();
        m_VotePanel.OnCreate(ViewComponent.GetChild("votePanel").asCom);

        m_LiveOverGoItem = new LiveOverGoItem();
        m_LiveOverGoItem.OnCreate(ViewComponent.GetChild("liveOverGoItem").asCom);
    }

    /// <summary>
    /// The widgets enter and start hidden before the base and Morton controller register; gift info
    /// is requested last.
    /// </summary>
    public override void OnRegister(object[] args)
    {
        m_GiftItem.OnEnter();
        m_QuickHandUpItem.OnEnter();
        m_HandUp3DInfo.OnEnter();
        m_VotePanel.OnEnter();
        m_LiveOverGoItem.OnEnter();

        m_GiftItem.SetVisible(false, false);
        m_QuickHandUpItem.SetVisible(false, false);
        m_HandUp3DInfo.SetVisible(false,false);
        m_VotePanel.SetVisible(false, false);
        m_LiveOverGoItem.SetVisible(false, false);

        base.OnRegister(args);
        mortonController?.OnRegister(args);
        appProxy.RequestGotGiftInfo();
    }

    public override void OnRemove()
    {
        m_GiftItem.OnExit();
        m_QuickHandUpItem.OnExit();
        m_HandUp3DInfo.OnExit();
        m_VotePanel.OnExit();
        m_LiveOverGoItem.OnExit();
        // Room and group ids are cleared and the teacher drag overlay is reset to hidden with
        // screen2 fully opaque, before the base removes.
        mProxy.LiveRoomId = null;
        mProxy.LiveGroupId = null;
        setControllerState(5);
        mortonController?.OnRemove();
        
        ViewComponent.GetChildByPath("teacher.showInDrag").visible = false;
        ViewComponent.GetChildByPath("teacher.screen2.screen2").alpha = 1;
        
        base.OnRemove();

        // Eye protection is initialised again only when its status is None.
        if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.None)
        {
            EyeProtection.Instance.Init();
        }
    }

    private void OnLiveEnd()
    {
        // Clears the flag that waitIDESaveRestult reports to the Morton controller.
        m_wait_ide_saving_result = false;
    }

    protected override void quitLiveRoom()
    {
        Debug.Log("[Live Course Class] Quit live class.");

        // Marks the controller as leaving before the exit command is sent immediately with true.
        mortonController.isLeaveLiveCourse = true;
        
        base.Facade.SendNotificationImmediately("CMD_LIVE_COURSE_EXIT_LIVE_COURSE", new object[1] { true });
    }

    private bool waitIDESaveRestult()
    {
        return m_wait_ide_saving_result;
    }

    protected override void setControllerState(int _index)
    {
        base.setControllerState(_index);
        // State index 2 shows the end-of-live item wired to the exit and go-learn actions.
        if (m_controller_state.selectedIndex == 2)
        {
            m_LiveOverGoItem.SetVisible(true, false);
            m_LiveOverGoItem.Refresh(new Action(ExitLive), new Action(LiveEndGoLearnBtnClicked));
        }
    }

    public override void HandleNotification(INotification notification)
    {
        // The vote panel receives every notification, including names not matched below.
        m_VotePanel.HandleNotification(notification);
        
        switch (notification.Name)
        {
            case "EVENT_LIVE_ROOM_LEAVE":
                OnLiveEnd();
                break;
            case "EVT_RECEIVE_GIFT":
                // With the gift popup already open only the gift item refreshes; otherwise the
                // popup opens with the gift item.
                if (VeryFacade.Instance.HasMediator("PopupOpenGiftMediator"))
                {
                    m_GiftItem.RefreshView();
                }
                else
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupOpenGift.Main", new object[] { null, m_GiftItem, false });
                }

                break;
            case "EVT_REFRESH_GIFT":
                m_GiftItem.RefreshView();
                break;
            case "EVT_GIFT_PLAY_SHAKE_ANIM":
                m_GiftItem.PlayShakeAnim();
                break;
            case "EVT_LIVE_COURSE_PREPARED_END":
                LiveCourseNode node = mProxy.GetLiveCourseNode(mProxy.currentQuizNodeId);
                // Video streams are unmuted only for an H5 quiz node that opens in a window.
                if (node != null && node.isH5 && node.soH5.liveOpenInWindow)
                {
                    Debug.LogFormat($"因为是窗口化 不禁用学学生视频流");
                    LivePlayerManager.Instance.MuteAllVideoStreams(false);
                }
                break;
            case "EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE":
                var teacherShowData = LivePlayerManager.Instance.GetLiveData<LiveDataVideoShow>(MsgType.ClassVideoShow);
                // While the teacher is shown in the drag view the overlay is visible and screen2
                // transparent; otherwise the reverse.
                ViewComponent.GetChildByPath("teacher.showInDrag").visible = teacherShowData.IsTeacherShowInDrag();
                ViewComponent.GetChildByPath("teacher.screen2.screen2").alpha = teacherShowData.IsTeacherShowInDrag() ? 0 : 1;
                break;
            // 举手请求状态改变
            case "EVT_HAND_UP_STATUS_CHANGE":
                var handupStatus = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.Engagement);
                // Shows hand-up info only on the change into hand-up while it is hidden; a true
                // body asks for a loading hint, and a null body means none.
                if (handupStatus.HandUpData.IsInHandUp)
                {
                    //之前是非举手状态
                    if (!m_HandUp3DInfo.Visible)
                    {
                        bool showLoadingHint = notification.Body != null && (bool)notification.Body;
                        m_HandUp3DInfo.Show(showLoadingHint);
                    }
                  
                }
                break;
            /*
                快速举手状态改变
             */
            case "EVT_QUICK_HAND_UP_STATUS_CHANGE":
                m_QuickHandUpItem.Refresh();
                break;
            case "EVT_STUDENT_PARTAKE_HAND_UP":
                break;
            /*
                快速举手重连
             */
            case "EVT_QUICK_HAND_UP_RECONNECTED":
                m_QuickHandUpItem.SendGetStudentList();
                break;
        }
        base.HandleNotification(notification);
        mortonController?.HandleNotification(notification); 
        // Hand-up info receives notifications only while visible.
        if(m_HandUp3DInfo.Visible)
            m_HandUp3DInfo.HandleNotification(notification);
        
    }
    
    public async FSTask<bool> EnableQuitLiveRoom()
    {
        // The leave decision is left to the Morton controller.
        return await mortonController.EnableQuitLiveRoom();
    }
}
}

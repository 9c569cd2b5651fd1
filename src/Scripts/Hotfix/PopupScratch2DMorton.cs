/*
 * Mediates the full-screen block-programming popup. On registration it picks one
 * ScratchViewController subclass from the app and course state, creates and registers it, and then
 * forwards every notification it receives to that controller before handling a few audio and
 * lock-screen cases itself. OnCreate must run first because it fetches the AppProxy that
 * OnRegister reads. Registration sets the static IsVisible flag, subscribes to UIPopup.OnPopupShow
 * and adds lock-view click areas. OnRemove clears the flag, undoes each of these, and then hides
 * the role-image and extend windows when they exist.
 */
using System.Collections.Generic;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime;
using ScratchIDE;
using PureMVC.Interfaces;
using UnityEngine;
using System.Linq;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using UnityEngine.EventSystems;
using IDEGUI;
using FairyGUI;
using VeryFS.Framework.App;
using UnityEngine.Profiling;
using ScratchIDE.Proxy;

namespace Scripts.Hotfix
{
   
    // 积木编程-新课堂界面封装类
    [View("PopupScratch2DMorton.Morton", 0)]
    public class PopupScratch2DMorton : VeryMediator
    {
        public override string MediatorName => "PopupScratch2DMorton"; // 此界面的类名

        /// <summary>
        /// Static so other code can check it without an instance; it is true from OnRegister until
        /// OnRemove.
        /// </summary>
        public static bool IsVisible = false;

        /// <summary>
        /// All fields keep their declared defaults: popup mode, empty title and cover, Mode
        /// DEFAULT, and CustomType null.
        /// </summary>
        private static readonly PopupScratch2DMortonParam DefaultParam = new PopupScratch2DMortonParam();

        /// <summary>
        /// Merged with ClassViewController's names and de-duplicated in ListNotificationInterests,
        /// so an overlap between the two lists is harmless.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "IDE_QUIT", "IDE_QUIT_FREECREATION",
            "IDE_TOP_CONTAINER_STATUS", "IDE_CLASS_VIEW_STATUS",
            "IDE_RESULT_WITHOUT_INCENTIVE",
            "IDE_RESULT", "IDE_RUN_FAIL_ONCE",
            "IDE_SAVE", "EVENT_LEAVE_QUESTION",
            "EVENT_COMMIT_HOMEWORK", "EVT_SHOW_HISTORYVIDEO",
            "EVT_HISTORYVIDEO_HIDE", "EVT_ON_JUMP_SCENE_CLOSE",
            "EVT_ON_JUMP_SCENE_OPEN", "CMD_IMG_TXT_MIXED_POPUP",
            "EVT_ON_POPUP_TASK_CLOSE", "EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN",
            "EVT_AUDIO_PLAYED", "EVT_POPUP_VIDEO_VIEW_OPEN",
            "EVT_POPUP_VIDEO_VIEW_CLOSED", "EVT_POPUP_MSGBOX_OPEN",
            "EVT_POPUP_MSGBOX_CLOSE", "EVT_IM_RECORD_BEGIN",
            "EVT_IM_RECORD_END", "EVT_VIDEO_PLAYED",
            "EVT_OPEN_BUY_ROLE_PANEL", "EVT_OPEN_UNLOCK_CHARACTER",
            "EVT_EVT_GET_TOTAL_COIN_AND_PRODUCTS", "EVT_MATERIAL_GUIDE",
            "EVT_HIDE_SCRATCH_MORTON_POPUP", "EVT_AUDIO_STOPPED",
            "EVT_ADDBROADCAST_AUDIO", "EVT_PROMPT_IMAGE_VIEW_CLOSED",
            "EVT_PROMPT_AUDIO_VIEW_CLOSED", "EVT_EXIT_CLASSROOM",
            "EVENT_FREE_CREATION_REUPLOAD", "ESCAPEKEYDOWN",
            "EVT_IDE_CLICK_BUTTON_RUN", "PROJECT_PROMPT_REQUESTED",
            "EVT_ANGLE_FOLD_OUT_VIEW_VISIBLE", "EVT_VIDEO_TIPS_CHANGED",
            "CHANGE_IDE_SCREEN", // 横屏、竖屏
            "EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT",
            "EVT_LIVE_COURSE_JUMP_TO_SCENE", // 切换场景
            "EVT_LIVE_COURSE_QUIT_IDE_ON_QUIZ_END",
            "EVT_LIVE_COURSE_QUIZ_STATE_CHANGE",
            "EVT_LIVE_COURSE_START_PREVIEW",
            "EVT_LIVE_COURSE_STOP_PREVIEW", "EVT_SCRATCH_BIND_IDEPLAYER",
            "CMD_LOCK_SCREEN", "UPDATE_HARDWARE_INFO", "HIDE_XIAOBU", "EVT_DOG_REFRESH_FACE_INPUT_STATE"
        };

        private AppProxy _appProxy;

        /// <summary>
        /// Yields null when the view component is not a PopupWindow.
        /// </summary>
        private VeryFS.Framework.Runtime.PopupWindow Window => ViewComponent as VeryFS.Framework.Runtime.PopupWindow;

        // 视图管理器 积木编辑器部分
        private ScratchViewController _ideViewController;

        public ScratchViewController IDEViewController
        {
            get { return _ideViewController; }
        }

        private GObject imEntry; //免打扰

        private Vector3 _saveBtnOriginalPos;
        private Vector3 _redoBtnOriginalPos;

        /// <summary>
        /// Opening options for this view. The parameterless constructor keeps the field defaults,
        /// while the other sets every field, with coverUrl and moduleId falling back to empty
        /// strings.
        /// </summary>
        public class PopupScratch2DMortonParam
        {
            public string CustomType;
            public bool NoAnswer = true; // true是弹框模式
            public string Title = ""; // 标题
            public ScratchIDEProxy.IDEMode Mode = ScratchIDEProxy.IDEMode.DEFAULT;
            public string CoverUrl = ""; // question、freecreation专用
            public string moduleId = "";

            public PopupScratch2DMortonParam()
            {
            }

            public PopupScratch2DMortonParam(bool noAnswer, string title, ScratchIDEProxy.IDEMode mode, string customType, string coverUrl = "", string moduleId = "")
            {
                this.NoAnswer = noAnswer;
                this.Title = title;
                this.Mode = mode;
                this.CustomType = customType;
                this.CoverUrl = coverUrl;
                this.moduleId = moduleId;
            }
        }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");


            // OnCreate requires the view component to be a PopupWindow, since the result is used
            // without a null check.
            VeryFS.Framework.Runtime.PopupWindow component = ViewComponent as VeryFS.Framework.Runtime.PopupWindow;
            component.onShowAnimation = pop =>
            {
            };

            component.bringToFontOnClick = false; // 1224 此界面打开后 子界面都会显示在底下 外面点击不全屏的子界面收起时也会bring此界面到前 暂时处理一下
            ViewComponent.MakeFullScreen();

            var base_mask = Window.contentPane;
            // Cached here because OnRegister reads it to choose the controller, so OnRegister
            // depends on OnCreate having run.
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
        }
        
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");

            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            // Branch order decides the controller: free creation wins over everything, then the
            // version-0 course check, then a CreationMortonQuestionTemplate question. For example,
            // a free-creation session with an old course still gets
            // ScratchFreeCreationlViewController.
            if (_appProxy.IsFreeCreation) // 自由创作
            {
                _ideViewController = new ScratchFreeCreationlViewController(ViewComponent, this);
            }
            else if (_appProxy.IsOldScratchCourse(0)) // jsonVersion = 0， 旧版scratch题型，如创作课中的活动及上传作品
            {
                _ideViewController = new ScratchNormalViewController(ViewComponent, this);
            }
            else if (courseProxy?.CurQuestion?.template is CreationMortonQuestionTemplate) // 课程 - Project(活动)
            {
                _ideViewController = new CreationMortonFullStageController(ViewComponent, this);
            }
            else
            {
                _ideViewController = new ScratchMortonViewController(ViewComponent, this);
            }

            // The controller's OnCreate runs before IsVisible is set and before its OnRegister
            // receives the same args this mediator got.
            _ideViewController.OnCreate();
            IsVisible = true;

            // 积木编辑器 编辑视图处理
            _ideViewController.OnRegister(args);

            {
                if (ScratchIDEProxy.IsTeacherMode)
                {
                    Facade.SendNotification("IDE_TOP_CONTAINER_STATUS", false);
                }
            }

           
            // 进入view时检查是否有未发送的道具，有则弹框提示
            IDEGUI.UIManager.GlobalContext.uiManager.StageAssetPanel.TryEnterMaterialGuide();

            if (UIModule.IsSubWindowMode)
            {
                MortonMultiWindowUtils.ScaleSubWindowUI(ViewComponent);
                UIModule.SetSubWindowBGVisible(false);
            }
            Facade.SendNotification("EVT_IDE_LOAD_SUCCESS"); // 必须放onstage后，否则planeholder

            // OnPopupShow is a static event, so this subscription must be balanced by the removal
            // in OnRemove or the mediator stays referenced.
            UIPopup.OnPopupShow += OnPopupShown;
            
            // Click areas are stored under MediatorName, the same key OnRemove uses to remove
            // them.
            PopupLockNodeMediator.AddClickAreas(MediatorName, _ideViewController.GetLockViewClickObjects());
        }


        /// <summary>
        /// Undoes OnRegister. The controller's OnRemove runs after IsVisible is cleared and before
        /// the popup handler is detached.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
      
            PopupLockNodeMediator.RemoveClickAreas(MediatorName);
      
            if (UIModule.IsSubWindowMode)
            {
                UIModule.SetSubWindowBGVisible(true);
            }

            IsVisible = false;
            _ideViewController.OnRemove();
            UIPopup.OnPopupShow -= OnPopupShown;

            // Each extra window is hidden only when the facade returns a view for its name.
            var viewComponent = Facade.GetView("PopupRoleImage.Morton");
            if (viewComponent != null)
            {
                var window = viewComponent.Object.Component as VeryFS.Framework.Runtime.PopupWindow;
                window.Hide(); //如果是新课堂结束视频,必须关闭角色窗口
            }

            var viewComponent2 = Facade.GetView("PopupExtend.Morton");
            if (viewComponent2 != null)
            {
                var window = viewComponent2.Object.Component as VeryFS.Framework.Runtime.PopupWindow;
                window.Hide(); 
            }
        }

        /// <summary>
        /// Keeps the first occurrence of each name in order. If ClassViewController also lists
        /// IDE_QUIT, the result holds it once, at its position from this class's array.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            var list = new List<string>();
            list.AddRange(notificationInterests);
            list.AddRange(ClassViewController.ListNotificationInterests());

            var passList = new List<string>();
            foreach (var item in list)
            {
                if (!passList.Contains(item))
                {
                    passList.Add(item);
                }
            }
            return passList.ToArray();
        }

        // 交互插件、表现性插件
        public override void HandleNotification(INotification notification)
        {   
            // Every notification reaches the controller first, including the ones this method then
            // handles further.
            _ideViewController.HandleNotification(notification);

            if (notification.Name == "EVT_AUDIO_PLAYED" || notification.Name == "EVT_VIDEO_PLAYED" ||
                notification.Name == "EVT_ADDBROADCAST_AUDIO" || notification.Name == "EVT_BROADCAST_AUDIO")
            {
                // The pooled stopuisound command event is sent to the root only when the IDE UI
                // document exists. The using block disposes the event after sending.
                if (null != IDEGUI.UIDocumentInstance.InstanceCanBeNull)
                {
                    using (var evt = ExecuteCommandEvent.GetPooled("stopuisound"))
                    {
                        var target = IDEGUI.UIDocumentInstance.Instance.root;
                        evt.target = target;
                        target.SendEvent(evt);
                    }
                }
            }
            else if (notification.Name == "CMD_LOCK_SCREEN")
            {
                var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                // Only a lock stops the running project; an unlock notification does nothing here.
                if (courseProxy.lockScreenData.LockScreen)
                {
                    _ideViewController.StopRun(true);
                }
            }
        }

        public bool HasWaiting()
        {
            // Returns false before OnRegister has created a controller.
            bool has = false;
            
            if (_ideViewController != null)
                has = _ideViewController.HasWaiting();
            
            return has;
        }

        private void OnPopupShown(UIPopup popup, bool show)
        {
            // Only hiding the AI-dog running popup matters here, and the stop delegate is invoked
            // only if one is assigned.
            if (popup.ViewName == "PopupDogRunning.AIDog")
            {
                if (!show)
                {
                    IDEProxy.StopScratch?.Invoke();
                }
            }
        }
    }
}

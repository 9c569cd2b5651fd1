/*
 * Drives the classroom stage view for a Morton course. It binds the top-bar buttons, starts the
 * course player and the rule system when registered, and tears both down again when removed. Most
 * work arrives as PureMVC notifications: HandleNotification routes them to small handlers for
 * scene changes, video errors, IM guides, screenshots, H5 capture and analytics, then passes them
 * on to the optional class-view controller. OnRegister relies on the widgets that OnCreate found,
 * and it registers RuleProxy and stores any pending strategy before it starts the course proxy. A
 * per-frame Update, hooked only for formal courses, fires scene-stay seconds, runs offline lock
 * checks and dumps the behaviour tree in the editor, while editor and test builds also get a
 * floating debug menu.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Application;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using ScratchIDE.Proxy;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Binds this mediator to the view "Stage.Morton". The ESC handler compares the current view
    /// name with the same string, so the two must change together.
    /// </summary>
    [View("Stage.Morton")]
    public class MortonStageMediator : VeryMediator
    {
        /// <summary>
        /// Returned as MediatorName and used as the key for the lock-node click areas, which
        /// OnRegister adds and OnRemove removes, so it has to stay the same between those two
        /// calls.
        /// </summary>
        public static string Name = "MortonStageMediator";

        /// <summary>
        /// Names this mediator handles itself. ListNotificationInterests appends the class-view
        /// controller's own list to these, so a name that only that controller uses need not appear
        /// here.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "EVENT_CHANGE_SCENE", "EVENT_ENTER_QUESTION", "EVENT_LEAVE_QUESTION", "APP_RESUME", "APP_PAUSE",
            "click_npc", "click_spine", "reset_spine_click", "EVENT_MORTON_STAGE_INVISIABLE",
            "EVENT_MORTON_STAGE_VISIABLE", "EVT_BROADCAST_AUDIO", "over_broadAudio", "EVT_MORTON_HIDE_TOP_BAR",
            "EVT_CHECK_NO_INPUT", "EVT_EXIT_CLASSROOM", "VIDEO_PLAY_ERROR_USING_NTK", "VIDEO_PLAY_ERROR_WITHOUT_NTK",
            "VIDEO_PLAY_ERROR_AUTO_CHANGE", "EVT_IM_GUIDE_COMPLETE", "EVT_GENE_GUIDE_FORCE_STOP",
            "EVT_TRIGGER_IM_ENTRY_VISIBLE", "EVT_IM_GUIDE_START", "VIDEO_PLAY_RETRY", "TECH_KEY_ENTER",
            "EVENT_H5ELEMENT_SHOW", "EVT_IM_PREPARE_RECORD", "EVENT_BEGIN_CONNECTMICROPHONE",
            "EVENT_END_CONNECTMICROPHONE", "EVT_ENTER_VIDEOPLAYERELEMENT", "IDE_PROJECT_LOAD_FAIL",
            "IDE_PROJECT_DATA_GET_FAIL", "IDE_QUIT_FROM_ERR", "EVT_GENE_GUIDE_START", "EVT_VIDEO_PLAYED",
            "ESCAPEKEYDOWN", "EVT_LIVE_COURSE_SET_STAGE_VIEW_ENABLE", "coding_learning_H5_show",
            "coding_learning_H5_close", "EVT_GENE_SCREENSHOT", "EVT_MAGIC_PYTHON_NOTICE_RESULT",
            "EVT_GENE_UPLOAD_SCREENSHOT", "EVT_PYTHON_IDE_HAS_INTERACTION", "EVT_PYTHON_IDE_FOCUS",
            "EVT_WEB_SERVER_CHANGE_PORT", "EVT_SET_MORTON_H5_INPUT_ENABLE", "EVT_SET_MORTON_AIGC_H5_BLUR",
            "CMD_LOCK_SCREEN", "EVENT_SET_MORTONSTAGE_IGNORECAPTURES", "EVENT_SET_MORTONSTAGE_COMBO_SWITCH_VP",
            "EVENT_ENTER_CALCULUS", "EVENT_EXIT_CALCULUS", "EVENT_SCENE_INITIALIZED", "EVENT_ACTION_OBJECT_CHANGED",
            "EVENT_MORTONG_SHUT_DOWN", "EVT_NATIVE_SEND_MSG_BODY"
        };

        /// <summary>
        /// Application-level proxy, fetched once in OnCreate. The learning unit, the live-course
        /// and student flags, the guide type, the pending strategy JSON and the common analytics
        /// properties all come from here.
        /// </summary>
        private AppProxy mProxy;
        /// <summary>
        /// Course proxy that owns the player, the learning proxy and the exit flags. Most handlers
        /// reach the player through it, often with a null check, because the player may not exist
        /// yet.
        /// </summary>
        private CourseProxy mCourseProxy;

        /// <summary>
        /// Restart button. HandleChangeScene enables it from the target scene's isRefresh flag, and
        /// a live course hides it.
        /// </summary>
        private GButton btnRefresh;

        /// <summary>
        /// Scene-picker button. It is enabled from the scene's isBack flag, and in a live course it
        /// stays visible only for non-students.
        /// </summary>
        private GButton btnMenu;

        /// <summary>
        /// Exit button. It is hidden in live courses, and on Android and iOS it is also registered
        /// as a lock-node click area.
        /// </summary>
        private GButton btnExit;
        
        private Transition btnIMReceivedNewMsg;

        /// <summary>
        /// Broadcast indicator clip. It stays null when the view has no BroadClip child, and
        /// ShowFlag checks for that.
        /// </summary>
        private GMovieClip broadClip;

        // 横竖屏切换按钮
     
        private VideoModeSwitch videoModeSwitch;

        /// <summary>
        /// Loader for the hand-pointer guide that appears after repeated failures of one video. It
        /// is hidden again on retry, on play and when the mode switch is touched.
        /// </summary>
        private GLoader3D guideSpine;

        /// <summary>
        /// Created lazily on the second failure of a video key and disposed in OnRemove, so the
        /// spine asset loads at most once per registration.
        /// </summary>
        private UISpineLoader uiSpineLoader;

        /// <summary>
        /// Tip group that is shown and hidden together with the guide spine; it starts hidden.
        /// </summary>
        private GGroup tips;

        private GTextField topTitle;
        /// <summary>
        /// Top-bar controller: page 0 shows the bar and page 1 hides it. Scene changes, offline
        /// lock checks and the lock screen all force it back to 0.
        /// </summary>
        private Controller hideTopbar;
        private Controller _uiStyleController;
        /// <summary>
        /// Controller named "visible" on the root view. Index 0 is used while the stage can be
        /// seen, and index 1 in multi-window mode when it cannot.
        /// </summary>
        private Controller _visibleController;
	    private QuestionCommonButtons questionCommonButtons;

        /// <summary>
        /// Exists only when the view has a classView child. Most calls go through ?., so a view
        /// without it still works, but the IM-guide path checks it explicitly before touching its
        /// button.
        /// </summary>
        private StageClassViewController _classViewController;

        private TestViewController _testViewController;

        //当前场景进入时间（Time.time）
        private float _sceneEnterTime;
        //上一次已触发的场景停留秒数
        private int _lastFireStaySecond;
        //场景是否已进入（用于统一在退出时发送 end）
        private bool _sceneStayActive = false;

        /// <summary>
        /// Type label of the latest screenshot request. CaptureGeneScreen sets it at the start, and
        /// UploadGeneSnapshot reads it once the upload has returned.
        /// </summary>
        private string _geneScreenshotType = string.Empty;

        private Dictionary<UIPopup, bool> popupCachesH5;

        public override string MediatorName => Name;

        //RefreshScene按钮功能
        private async void RefreshSceneAsync()
        {
            // Falls back to the localized "Unknown" string when there is no player or the course
            // has no current node, so the prompt always has a scene name to format.
            string sceneName = (string)I18NEx.Str("Unknown");
            if (mCourseProxy.Player != null)
            {
                CourseNode node = mCourseProxy.Player.Course.CurrentNode;
                sceneName = node != null ? node.nodeName : (string)I18NEx.Str("Unknown");
            }
            // Waits for the OK/Cancel box. Only a result of 1 restarts the scene, and the click
            // event below is sent whatever the result.
            int ret = await UIModule.MsgBox((string)I18NEx.Str("ResetLevel"),
                I18NEx.Str("AskRetryLevel").Format(sceneName),
                MsgBoxType.OkCancel, "resetCourse");

            Dictionary<string, object> properties = new Dictionary<string, object>()
            {
                {"page_name","课程页面"},
                {"refer_name","章节选择页面"},
                {"block_name","莫顿课"},
                {"element_name","关闭询问是否重玩此关弹窗按钮"}
            };
            VeryFacade.Instance.SendNotification("element_click", properties);

            if (ret == 1)
            {
                // Restart goes straight to JumpScene with scene id -1. The eye-protection check
                // and the offline-class record done by Jump2Scene are not applied on this path.
                mCourseProxy.JumpScene(-1, false, true);
            }
        }

        /// <summary>
        /// Looks up the top-bar widgets by path and wires their handlers. OnRegister, OnRemove and
        /// the notification handlers all use the fields set here, so this must run first. Each
        /// button gets two click listeners: the page_show analytics listener is added first and the
        /// real action second.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
	    mCourseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

            btnExit = ViewComponent.GetChildByPath("gui.btnExit").asButton;
            btnExit.onClick.Add(() =>
            {
                Dictionary<string, object> properties = new Dictionary<string, object>()
                {
                    {"page_name","是否退出教室弹窗"},
                    {"refer_name","课程页面"}
                    
                };
                VeryFacade.Instance.SendNotification("page_show", properties);
            });
            // Added after the tracking listener, so page_show is sent before the exit flow starts
            // awaiting.
            btnExit.onClick.Add(ExitCourseAsync);
            

            // Cached so the multi-window visibility notifications can switch pages without another
            // lookup.
            this._visibleController = ViewComponent.GetController("visible");

            _uiStyleController = ViewComponent.GetChild("gui").asCom.GetController("uiStyle");
            // Starts in the "pc" style page; nothing else in this class changes that page.
            _uiStyleController.SetSelectedPage("pc");

            btnRefresh = ViewComponent.GetChildByPath("gui.btnRestart").asButton;
            btnRefresh.onClick.Add(() =>
            {
                Dictionary<string, object> properties = new Dictionary<string, object>()
                {
                    {"page_name","是否重玩此关弹窗"},
                    {"refer_name","课程页面"}
                    
                };
                VeryFacade.Instance.SendNotification("page_show", properties);
            });
            btnRefresh.onClick.Add(RefreshSceneAsync);

            btnMenu = ViewComponent.GetChildByPath("gui.btnMenu").asButton;
            btnMenu.onClick.Add(() =>
            {
                Dictionary<string, object> properties = new Dictionary<string, object>()
                {
                    {"page_name","选关界面弹窗"},
                    {"refer_name","课程页面"}
                    
                };
                // 埋点-点击选关界面按钮
                mCourseProxy.LearningProxy.TrackClassNodeListClickEvent();
                VeryFacade.Instance.SendNotification("page_show", properties);
            });
            // Opens the scene picker, and a chosen scene then goes through Jump2Scene.
            btnMenu.onClick.Add(OnClickMenu);

            // Host for the hand-pointer spine that the video-failure path loads on demand.
            guideSpine = ViewComponent.GetChildByPath("gui.guideAnim").asLoader3D;

            tips = ViewComponent.GetChildByPath("gui.tips").asGroup;
            // Stays hidden until two counted failures on the same video key reveal it.
            tips.visible = false;

            // Title text that is cleared on registration and shown only while a video player
            // element is active.
            topTitle = ViewComponent.GetChildByPath("gui.topTitle").asTextField;

            // Wraps the combo box that switches video mode. OnRegister calls Init and OnRemove
            // calls Uninit, and HandleChangeScene enables it only for scenes that allow going
            // back.
            videoModeSwitch = new VideoModeSwitch(ViewComponent.GetChildByPath("gui.comboSwitchVP").asComboBox);
            
            // Touching the switch also dismisses the failure guide and its tips.
            videoModeSwitch.SetTouchBeginCallback(() =>
            {
                guideSpine.visible = false;
                tips.visible = false;
            });

            hideTopbar = ViewComponent.GetChild("gui").asCom.GetController("hideTopbar");
            
             
            var questionButtons = ViewComponent.GetChildByPath("gui.questionButtons").asCom;
            // Wrapper for the question buttons; its OnShow runs on every EVENT_ENTER_QUESTION.
            questionCommonButtons = new QuestionCommonButtons(questionButtons);
            
            var bc = ViewComponent.GetChildByPath("gui.BroadClip");
            // The clip is optional, so a missing child leaves broadClip null instead of throwing.
            broadClip = bc!=null ? bc.asMovieClip : null;
            // Starts with the broadcast indicator hidden and stopped.
            ShowFlag();

            // Runs after the buttons are found, because it changes their visibility.
            InitLiveCourse();
        }

        /// <summary>
        /// Shows or hides the broadcast indicator. Visible and playing follow the same flag, and
        /// the frame is reset to 0 either way, so each new broadcast plays from the first frame.
        /// </summary>
        private void ShowFlag(bool show=false)
        {
            if (broadClip == null)
                return;
            broadClip.visible = show;
            broadClip.playing = show;
            broadClip.frame = 0;
        }

        private void OnClickMenu()
        {
            // Passes this mediator's name as the source for the track log.
            ShowSceneMenuAsync(MediatorName);
        }

        // Fetch the data and show the pop window
        public async void ShowSceneMenuAsync(string source)
        {
            HotLog.LogTrack(source, "ShowSceneMenuAsync");
            // Pauses the video before the picker opens so playback does not run behind it.
            mCourseProxy.Player?.SetVideoPaused(true);

            // Show the pop window
            int sceneId = await Facade.ShowWindowAsync("PopupScratchJumpScene.Main", null, true);
            
            // The picker resolves to a scene id. Only a positive id triggers a jump, so zero or a
            // negative value means no choice was made.
            if (sceneId > 0) {
                Jump2Scene(sceneId);
            }

        }
            
        // Jump to scene specified
        public async void Jump2Scene(int sceneId, bool forceEnd=false)
        {
            // The offline-class record of the jump is made before any await, so it happens even if
            // the eye-protection view delays the jump.
            mCourseProxy.LearningProxy.offlineClassData.OnJump2Scene(sceneId);

            // When eye protection is active the jump waits for that view's task to finish.
            // forceEnd skips this wait, and the offline default jump action relies on that.
            if(EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active && !forceEnd){
                await EyeProtection.Instance.ShowEyeProtectionView(true);
            }
            
            mCourseProxy.JumpScene(sceneId, forceEnd, true);
        }

        /// <summary>
        /// Entry point each time the stage is shown, and the steps must run in order. First the
        /// controllers and click areas are reset and the offline jump action is set. Next an
        /// attend-class reward popup may be awaited. Then the rule proxy and mediator are
        /// registered and any pending strategy is stored, and only after that does the course proxy
        /// start. Because the reward popup is awaited, course startup waits until that popup
        /// closes.
        /// </summary>
        public override async void OnRegister(params object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");

            // Resets visibility and the top bar so a hidden state from an earlier session does not
            // carry over.
            ViewComponent.GetController("visible").SetSelectedIndex(0);
            hideTopbar.selectedIndex = 0;
            var btnList = new List<GObject>() { btnMenu};
            // On mobile the exit button is also a click area for the lock-node popup; elsewhere
            // only the menu button is.
            if (UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                btnList.Add(btnExit);
            }

            // Keyed by MediatorName; OnRemove removes the same key.
            PopupLockNodeMediator.AddClickAreas(MediatorName, btnList);

            // 处理离线课的默认跳转行为
            if (mCourseProxy.LearningProxy.offlineClassData != null)
            {
                // Default action for an offline-class jump. If the current action object is an
                // Examination, it is marked finished and its end event reported. Then the current
                // scene's end event is reported and the jump is forced, which skips the
                // eye-protection view.
                mCourseProxy.LearningProxy.offlineClassData.DefaultJumpToSceneAction = new Action<int>(sid =>
                {
                    var actionObject = mCourseProxy.LearningProxy.ActionObject;
                    if ((object)actionObject is Examination exam)
                    {
                        exam.IsFinish = true;
                        mCourseProxy.Player.ForceReportEndEvent(exam);
                    }
                    
                    // 上报场景的结束事件
                    var scene = mCourseProxy.Player.Course.GetScene(mCourseProxy.Player.CurrentSceneId);
                    mCourseProxy.Player.ForceReportEndEvent(scene);
                    Jump2Scene(sid, true);
                });
            }

            // Check if the current unit joined gold reward event
            UnitItemMoton curUnit = mProxy.GetLearningUnit();
            if (curUnit != null && curUnit.lessonLevelUnitData != null)
            {
                // Units that ignore the global rest pause eye protection for as long as this
                // mediator stays registered. OnRemove removes the same context under the same
                // flag.
                if (curUnit.detailInfo.ignoreGlobalRest)
                {
                    EyeProtection.Instance.AddPauseContext(this);
                }
                
                var lessionLevelUnitData = curUnit.lessonLevelUnitData;
                LessonUnitUser unitUser = lessionLevelUnitData.unitUser;

                LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                // The reward record is looked up by the unit user's subject, class, template,
                // course and unit ids together.
                GoldRewardDataItem goldRewardData = lessonProxy.model.GetGoldRewardData(unitUser.subjectId, unitUser.classId, unitUser.templateId, unitUser.courseId, unitUser.unitId);

                // 是否命中到课奖励活动
                AttendClassReward attendClassReward = goldRewardData?.attendClassReward;
                // Shown only when the unit hits the attend-class reward and has not received it
                // yet.
                if (attendClassReward != null && attendClassReward.isHit == true && attendClassReward.isReceived == false)
                {

                    // 弹到课奖励气泡
                    AVGStage.Instance.Intialize(ViewComponent);
                    // Marked as received before the popup opens, so a second registration in the
                    // same session does not grant the reward again.
                    attendClassReward.isReceived = true;

                    HomepageProxy homeProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                    HomepageUserProfile profile = homeProxy.model.Get<HomepageUserProfile>();
                    // Coin total before the grant. The popup gets this value and the total after
                    // AddCoin, for example 120 and 150 for a 30-coin reward, plus the double flag.
                    int coinNum = profile.coin;
                    int addNum = attendClassReward.coinNum;
                    profile.AddCoin(addNum, MediatorName);

                    // Awaited, so everything below, including rule setup and course startup, runs
                    // only after this popup has closed.
                    await base.Facade.ShowWindowAsync("PopupAttendClassReward.Morton", new object[] { coinNum, profile.coin, attendClassReward.isDouble }, true);
                }
            }

 			// 注册新规则解释器和执行器
            var newRuleProxy = new RuleProxy();
            // Before each node switch, an open bare web view is closed so it cannot cover the next
            // scene's H5 content.
            newRuleProxy.OnNodeWillChange = () =>
            {
                // 节点切换前立即关闭 WebView，防止新场景的 H5 被遮挡
                if (PopupWebViewBareMediator.IsVisible)
                {
                    HotLog.Info("[MortonStageMediator] 节点切换，关闭 PopupWebViewBare");
                    var wvMediator = Facade.RetrieveMediator("PopupWebViewBareMediator") as PopupWebViewBareMediator;
                    wvMediator?.Close();
                }
            };
            // A new RuleProxy and RuleActionMediator are registered on every OnRegister. OnRemove
            // and QuitIDEFromError remove them by name.
            Facade.RegisterProxy(newRuleProxy);
            Facade.RegisterMediator(new RuleActionMediator());

            // 回放策略：store 先于 interpreter 初始化（StoreUnitData 后才能 Start）
            if (mProxy.PendingStrategyJson != null)
            {
                // The pending JSON stays on AppProxy and is cleared only after a successful exit
                // or an IDE error quit, so until then each registration stores the same strategy
                // again.
                var ruleProxy = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
                ruleProxy?.StoreUnitData(mProxy.PendingStrategyJson);
            }

            // Starts the course on this view. This has to follow the rule setup above, because the
            // course proxy needs the stored strategy and the registered rule objects.
            mCourseProxy.Startup(this.ViewComponent);
            mCourseProxy.EnteredClassroom = true;

            // 莫顿题目异常退出上次的学习记录不需要上报, 预览
            var arg = AppModule.LaunchArgument;
            // For Morton preview launches of a question or painting editor, the player enters the
            // examination directly.
            if (arg is PrewMortonArgument previewArg)
            {
                if (previewArg.data.objectType == PrewMortonArgument.ObjectType.Question.ToString() ||
                    previewArg.data.objectType == PrewMortonArgument.ObjectType.PaintingEditor.ToString())
                {
                    mCourseProxy.Player.PrewEnterExamination();
                }
            }
            else if (arg is PrepareCourseArgument prepareArg)
            {
                Debug.Log("is PrepareCourseArgument IsPreviewMorton type = " + prepareArg.data.objectType);
                // For prepare-course launches the same entry happens only when the launch is a
                // live Morton preview and the object is a question or painting editor.
                bool ispreview = prepareArg.data.IsPreviewMorton;
                bool isQuestion = prepareArg.data.objectType == PrewMortonArgument.ObjectType.Question.ToString() ||
                                  prepareArg.data.objectType == PrewMortonArgument.ObjectType.PaintingEditor.ToString();

                // 是莫顿课-实时预览，并且是题目试题干
                if (ispreview && isQuestion)
                {
                    mCourseProxy.Player.PrewEnterExamination();
                }
            }

            // Paired with videoModeSwitch.Uninit in OnRemove.
            videoModeSwitch.Init(false);

            topTitle.text = string.Empty;
            
            
//H5 component 捕获 begin
            OnRegister_H5();
        
            // The per-frame Update and the IM heartbeat are turned on only for formal courses.
            // OnRemove turns both off without checking, and removing a handler that was never
            // added does nothing.
            if (curUnit != null && SubjectsDefine.IsFormalCourse( curUnit.subjectId, curUnit.categoryId))
            {
                AppModule.onUpdate += Update;
                IMHelper.Instance.SendHeartBeat = true;
            }
            else
            {
                Debug.LogWarningFormat("tester--- no im when into morton because current unit is null");
            }

            Dictionary<string, object> data = new Dictionary<string, object>()
            {
                {"page_name","课程页面"},
                {"refer_name","章节选择页面"},
            };

            // Page-view event for the course page.
            VeryFacade.Instance.SendNotification("page_show", data);
            
            // Hides the broadcast indicator again in case a broadcast left it showing.
            ShowFlag();

            // Shows the view; the live-course stage notification may toggle it later.
            this.ViewComponent.visible = true;
            
            CourseProxy.Stop_SW();

            // Asks the cloud popup view to hide before the course is shown.
            SendNotification("EVT_HIDE_CLOUD_POPUP_VIEW");
            // 标识在莫顿题
            mCourseProxy.IsInMorton = true;

            // Offline builds load lock-screen data for this class and unit, and OfflineClassUpdate
            // reads it every frame.
            if (AppDefines.IsOfflineVersion && curUnit != null)
                mProxy.GetLockScreenData(curUnit.classId, curUnit.unitId);

            // 初始化班级管理视图
            var classViewComponent = this.ViewComponent.GetChild("classView")?.asCom;
            // The class view is optional. Without it the controller stays null and every call to
            // it is skipped.
            if (classViewComponent != null)
            {
                this._classViewController = new StageClassViewController(classViewComponent, this);
            }

           
            
            // The debug menu exists only in the editor or when WebAPI reports testing, and
            // CreateDebugPanel ignores a second call.
            if (UnityEngine.Application.isEditor || WebAPI.IsTesting)
                CreateDebugPanel();

        }

        /// <summary>
        /// Per-frame hook, registered in OnRegister for formal courses. It runs the offline-class
        /// checks and fires one scene.stayDuration event per whole second spent in the current
        /// scene. In the editor, F12 also dumps the behaviour tree.
        /// </summary>
        private void Update()
        {
            if (AppDefines.IsOfflineVersion)
            {
                OfflineClassUpdate();
            }

            // 场景停留时长触发（进入场景后每秒整数秒触发一次）
            if (_sceneStayActive && _sceneEnterTime > 0f)
            {
                // Whole seconds since the scene started, rounded down, so entering at 10.0 and
                // reaching 12.7 gives 2. An event fires only when this exceeds the last value
                // fired, so the first one is "1". If a frame jumps from 1.9 s to 3.2 s, only "3"
                // is sent and "2" is skipped. The condition above needs a start time above zero,
                // which HandleSceneInitialized sets.
                int elapsed = (int)(UnityEngine.Time.time - _sceneEnterTime);
                if (elapsed > _lastFireStaySecond)
                {
                    _lastFireStaySecond = elapsed;
                    EventManager.FireEvent("scene.stayDuration", elapsed.ToString());
                }
            }

            // Editor 下按 F12 把当前场景行为树结构输出到文件，路径见 Debug.Log
            if (UnityEngine.Application.isEditor && Input.GetKeyDown(KeyCode.F12))
            {
                // Writes the tree to a text file under persistentDataPath.
                DumpCurrentSceneTree();
            }
        }

        /// <summary>
        /// While the offline class is locked, a playing video re-sends CMD_LOCK_SCREEN and a hidden
        /// top bar is forced visible. After that, the offline-class data gets its own per-frame
        /// update if it exists.
        /// </summary>
        private void OfflineClassUpdate()
        {
            if (mCourseProxy.lockScreenData.LockScreen)
            {
                if (mCourseProxy.Player != null && mCourseProxy.Player.IsVideoPlaying())
                {

                    // Sent again on every frame for as long as the video keeps playing, so the
                    // lock handler is called repeatedly.
                    Facade.SendNotification("CMD_LOCK_SCREEN");
                }
                
                if (hideTopbar.selectedIndex == 1)
                {
                    hideTopbar.selectedIndex = 0;
                }
            }
            
            mCourseProxy.LearningProxy.offlineClassData?.Update();
        }
        /// <summary>
        /// Undoes what OnCreate and OnRegister set up: the class view, the IsInMorton flag, the
        /// eye-protection pause, the click areas, the popup hook, the video mode switch, the
        /// failure counts, the heartbeat and Update hook, the guide spine, the rule objects and the
        /// debug panel.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");

            _testViewController?.Dispose();
            this._classViewController?.OnRemove();
            this._classViewController = null;
            mCourseProxy.IsInMorton = false;

            // The unit is read again here, so the pause context is removed under the same
            // ignoreGlobalRest check that added it.
            UnitItemMoton unitItem = mProxy.GetLearningUnit();
            if (unitItem != null)
            {
                if (unitItem.detailInfo.ignoreGlobalRest)
                {
                    EyeProtection.Instance.RemovePauseContext(this);
                }
            }
            
            PopupLockNodeMediator.RemoveClickAreas(MediatorName);
            // Unsubscribes from the static popup event; otherwise that event would keep calling
            // this mediator after removal.
            OnRemove_H5();
            
            videoModeSwitch.Uninit();
            // Failure counts last for one registration only, so clearing them lets the guide
            // appear again in the next course.
            videoFailCount.Clear();
            mProxy.PresetVoicesData?.Clear();

            IMHelper.Instance.SendHeartBeat = false;
            AppModule.onUpdate -= Update;
            
            if(uiSpineLoader != null){
                uiSpineLoader.Dispose();
                uiSpineLoader = null;
            }
            VeryFacade.Instance.SendNotificationImmediately("EVT_HIDE_POPUP_LOADING");
            // Clears the preview question id held in the static online-resource config.
            Dravilix.Morton3D.Player.Config.OnlineRes.previewQtId = string.Empty;
            
            // Shows the gui component again, since EVENT_SET_MORTONSTAGE_COMBO_SWITCH_VP may have
            // hidden it.
            SetComboSwitchVPAlpha(true);

            // Removes the rule proxy and mediator registered in OnRegister, by the names they were
            // registered under.
            Facade.RemoveProxy("RuleProxy");
            Facade.RemoveMediator("RuleActionMediator");

            DestroyDebugPanel();
        }

        /// <summary>
        /// Builds a new array on each call, with this mediator's names followed by the class-view
        /// controller's static list. Names that appear in both lists are kept twice.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            var list = new List<string>();
            list.AddRange(notificationInterests);
            list.AddRange(ClassViewController.ListNotificationInterests());
            return list.ToArray();
        }

        /// <summary>
        /// Routes each notification by name and then hands it to the class-view controller. Cases
        /// that return early, the counted video-error paths and ESC in a live course or the IDE,
        /// never reach that hand-off; cases that break do reach it.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification({1})", MediatorName, notification.Name);
            switch (notification.Name)
            {
                case "EVENT_CHANGE_SCENE":
                    // The body must be the scene id as a boxed int; any other type makes the cast
                    // throw.
                    HandleChangeScene((int) notification.Body);
                    break;
                case "EVENT_ENTER_QUESTION":
                    questionCommonButtons.OnShow();
                    break;
                case "EVENT_LEAVE_QUESTION":
                    break;
                case "APP_PAUSE":
                    mCourseProxy.OnApplicationPaused(true);
                    break;
                case "APP_RESUME":
                    mCourseProxy.OnApplicationPaused(false);
                    break;
                case "click_npc":
                    // Debug sessions send no click analytics. The body dictionary is filled in
                    // place with the common app and learning properties before tracking, so the
                    // sender's dictionary is changed too.
                    if(!mCourseProxy.IsDebug)
                    {
                        Dictionary<string, object> npcProperties = notification.Body as Dictionary<string, object>;
                        mProxy.FillCommonTrackProperties(npcProperties);
                        mCourseProxy.FillCommonLearningProperties(npcProperties);
                        SensorsDataAPI.Track("click_npc", npcProperties);
                    }
                
                    break;
                case "click_spine":
                    if(!mCourseProxy.IsDebug){
                        Dictionary<string, object> spineProperties = notification.Body as Dictionary<string, object>;
                        mProxy.FillCommonTrackProperties(spineProperties);
                        mCourseProxy.FillCommonLearningProperties(spineProperties);

                        SensorsDataAPI.Track("click_spine", spineProperties);
                    }
                    break;
                case "reset_spine_click":
                    if(!mCourseProxy.IsDebug){
                        // This event carries no body, so a new dictionary holds only the common
                        // properties.
                        Dictionary<string, object> clickResetProperties = new Dictionary<string, object>();
                        mProxy.FillCommonTrackProperties(clickResetProperties);
                        mCourseProxy.FillCommonLearningProperties(clickResetProperties);

                        SensorsDataAPI.Track("reset_spine_click", clickResetProperties);
                    }
                    break;
                    //多窗口场景下，隐藏可视（用户无法看到界面）
                case "EVENT_MORTON_STAGE_INVISIABLE":
                    // Multi-window mode: page 1 of the visible controller hides the stage, and
                    // page 0 shows it again.
                    _visibleController.SetSelectedIndex(1);
                    break;
                    //多窗口场景下，显示可视（用户可以看到界面）
                case "EVENT_MORTON_STAGE_VISIABLE":
                    _visibleController.SetSelectedIndex(0);
                    break;
                case "EVT_BROADCAST_AUDIO":
                    ShowFlag(true);
                    // A broadcast shows the indicator and pauses the video. over_broadAudio only
                    // hides the indicator and does not resume playback.
                    mCourseProxy?.Player?.SetVideoPaused(true); 
                    break;
                case "over_broadAudio":
                    ShowFlag(false);
                    break;
                case "EVT_MORTON_HIDE_TOP_BAR":
                    // The body is a bool. Hiding the bar also closes the video-mode popup so it is
                    // not left open over a hidden bar.
                    var hideTopbar1 = (bool) notification.Body;
                    hideTopbar.selectedIndex = hideTopbar1 ? 1 : 0;
                    if (hideTopbar1)
                    {
                        videoModeSwitch.HidePopup();
                    }
                    break;
                case "VIDEO_PLAY_ERROR_USING_NTK":
                case "VIDEO_PLAY_ERROR_WITHOUT_NTK":
                    //错误类型 错误URL
                    string errMsg = string.Empty;
                    string key = string.Empty;
                    // Body layout: [0] is the error message, [1] an optional video key and [2] an
                    // optional flag; when the flag is false the failure is tracked but not
                    // counted.
                    var body = (object[]) notification.Body;
                    errMsg = (string)body[0];
                    if (body.Length > 1)
                    {
                        key = (string)body[1];
                    }
                   
                    var actionObject = mCourseProxy.LearningProxy.ActionObject;
                    if (actionObject != null)
                        mCourseProxy.LearningProxy.TrackError(actionObject.SourceIdRaw, actionObject.SourceType.ToString(), notification.Name=="VIDEO_PLAY_ERROR_USING_NTK"?3001: 3002, errMsg);

                    // Without a key the failure is only tracked; it is not counted.
                    if (string.IsNullOrEmpty(key)) return;
                    //检查一下是不是点击播放，如果是的话直接弹出提示
                    if (body.Length > 2)
                    {
                        if(false == (bool)body[2])
                        {
                            return;
                        }
                    }

                    // Failures are counted per key. The first failure stores 1 and returns. The
                    // second raises the count to 2 and shows the guide. The key is then set to -1,
                    // so later failures for it are ignored until OnRemove clears the map.
                    if (videoFailCount.ContainsKey(key))
                    {
                        if (videoFailCount[key] == -1) return;
                        videoFailCount[key] = videoFailCount[key] + 1;
                    }
                    else
                    {
                        videoFailCount.Add(key, 1);
                        return;
                    }

                    if (videoFailCount[key] >= 2)
                    {
                        if(uiSpineLoader==null){
                            // Loaded once and reused for later keys; OnRemove disposes it.
                            uiSpineLoader = UISpineLoader.LoadSpine(guideSpine, "prefab/eff_shou.prefab" );
                        }

                        guideSpine.visible = true;
                        tips.visible = true;
                        videoFailCount[key] = -1;
                    }
                    break;
                case "VIDEO_PLAY_ERROR_AUTO_CHANGE":
                    if(mCourseProxy.LearningProxy.ActionObject != null && mCourseProxy.LearningProxy.ActionObject.SourceType == EventBuilder.MortonObjectType.Video) {
                        // Tracked only when the current action object is a video, with code 3003
                        // when the bool body is true and 3004 when it is false.
                        mCourseProxy.LearningProxy.TrackCommonError((bool)notification.Body?3003 : 3004, "");
                    }
                    break;
                case "VIDEO_PLAY_RETRY":
                    guideSpine.visible = false;
                    tips.visible = false;
                    break;
                case "IDE_PROJECT_DATA_GET_FAIL":
                    // Both IDE failures are tracked against the current question's id and template
                    // name, with 2002 for a data failure and 2001 for a load failure; both cases
                    // read CurQuestion.
                    mCourseProxy.LearningProxy.TrackError(mCourseProxy.CurQuestion.id, mCourseProxy.CurQuestion.template.name, 2002, (string)notification.Body);
                    break;
                case "IDE_PROJECT_LOAD_FAIL":
                    mCourseProxy.LearningProxy.TrackError(mCourseProxy.CurQuestion.id, mCourseProxy.CurQuestion.template.name, 2001, (string)notification.Body);
                    break;
                case "IDE_QUIT_FROM_ERR":
                    QuitIDEFromError();
                    break;
                case "ESCAPEKEYDOWN":
                   
                    // ESC never exits during a live course or while the app is in the IDE.
                    // Otherwise it exits only when this stage is the current view, UIUtil does not
                    // ask to ignore the event, and IgnoreEsc is false.
                    if (mProxy.isInLiveCourse)
                    {
                        Debug.Log("[Live Course] Abort escape key.");
                        // Returning here also skips the hand-off to the class-view controller.
                        return;
                    }
                    if (mProxy.Status == AppStatus.InIDE)
                    {
                        Debug.Log("android retrun");
                        return;       
                    }        
                    if (NavigateUICommand.CurrentViewName == "Stage.Morton" && !UIUtil.IgionEvent() && !IgnoreEsc())
                    {
                        ExitCourseAsync();
                    }
                    break;
                    case "EVT_EXIT_CLASSROOM":
                        // The classroom is left only when none of the exam, IDE, creation or
                        // mini-game popups listed here is visible.
                        if (!(PopupMortonExamMediator.IsVisible || PopupScratch2DMorton.IsVisible||PopupMortonQuestionMediator.IsVisible || 
                              PopupPythonIDEMediator.IsVisible || PopupCppCodeIDEMediator.IsVisible||PopupPythonIDESoftMediator.IsVisible ||
                              PopupCreationMainFrameworkMediator.IsVisible || PopupMiniGameMediator.IsVisible
                              || PopupCppHardIDEMediator.IsVisible || PopupCppNewCodeIDEMediator.IsVisible ||
                              PopupCppNewHardwareIDEMediator.IsVisible) )
                            ExitCourseAsync();
                        break;
                    case "EVT_ENTER_VIDEOPLAYERELEMENT":
                        // A null body means the video player element has gone. The switch and
                        // title are then hidden, the failure guide is cleared and a LowAgeIM guide
                        // type is reset to None. A non-null body shows the switch and title,
                        // clears the title text and may arm the low-age guide.
                        var videoPlayerElement = (NewVideoPlayerElement) notification.Body;
                        videoModeSwitch.SetVisible(videoPlayerElement!=null);
                        topTitle.visible = videoPlayerElement!=null;
                        if (videoPlayerElement == null)
                        {
                            videoModeSwitch.HidePopup();
                            guideSpine.visible = false;
                            tips.visible = false;
                            if (mProxy.curGuideType == GeneGuideType.LowAgeIM)
                            {
                                mProxy.curGuideType = GeneGuideType.None;
                            }

                        }
                        else
                        {
                            HandleLowAgeGuideOnVideoStart();//低龄视频引导
                            topTitle.text = string.Empty;
                        }

                        break;
                    case "EVT_VIDEO_PLAYED":
                        guideSpine.visible = false;
                        tips.visible = false;
                        break;
                    case "EVT_CHECK_NO_INPUT":
                        if (mCourseProxy?.Player != null)
                        {
                            // The bool body turns the player's inactivity check on or off.
                            mCourseProxy.Player.NeedCheckActive = (bool)notification.Body;
                        }
                        break;
                    case "EVT_PYTHON_IDE_HAS_INTERACTION":
                    case "EVT_PYTHON_IDE_FOCUS":
                        // Any interaction with, or focus on, the Python IDE counts as input for
                        // the player.
                        if (mCourseProxy.Player != null) mCourseProxy.Player.IdeHasInput = true;
                        break;
                    case "TECH_KEY_ENTER":
                        if (mCourseProxy.Player != null) mCourseProxy.Player.GetLearningProxy().TrackEvent(-1, "Scene", true, true);
                        break;
                    case "EVT_LIVE_COURSE_SET_STAGE_VIEW_ENABLE":
                        var enable = (bool)notification.Body;
                        // Lets a live course show or hide the whole stage; OnRegister always
                        // starts it visible.
                        this.ViewComponent.visible = enable;
                        break;
                    case "EVENT_H5ELEMENT_SHOW":
                        HandleH5ElementAddedToStage();
                        break;
                    case "EVT_IM_PREPARE_RECORD":
                        mCourseProxy?.Player?.SetVideoPaused(true);
                        break;
                    case "EVENT_BEGIN_CONNECTMICROPHONE":
                        // Start and end of a microphone connection drive the H5 web view capture
                        // in HandleH5ConnectMicrophone.
                        HandleH5ConnectMicrophone(true);
                        break;
                    case "EVENT_END_CONNECTMICROPHONE":
                        HandleH5ConnectMicrophone(false);
                        break;
                    case "coding_learning_H5_show":
                        if(!mCourseProxy.IsDebug){

                            Dictionary<string, object> properties = notification.Body as Dictionary<string, object>;
                            // Unlike the click events, these H5 events get only the app's common
                            // properties, with false as the second argument, and no learning
                            // properties.
                            mProxy.FillCommonTrackProperties(properties, false);
                            
                            SensorsDataAPI.Track("coding_learning_H5_show", properties);
                        }
                        break;
                    case "coding_learning_H5_close":
                        if(!mCourseProxy.IsDebug){
                            Dictionary<string, object> close_properties = notification.Body as Dictionary<string, object>;
                            mProxy.FillCommonTrackProperties(close_properties, false);
                            
                            SensorsDataAPI.Track("coding_learning_H5_close", close_properties);
                        }
                        break;
                    case "EVT_WEB_SERVER_CHANGE_PORT":
                        OnH5ServicePortChange();
                        break;
                    case "EVT_SET_MORTON_H5_INPUT_ENABLE":
                        OnH5EnputEnable((bool)notification.Body);
                        break;
                    case "EVT_SET_MORTON_AIGC_H5_BLUR":
                        OnAIGCH5Blur((bool)notification.Body);
                        break;
                    case "CMD_LOCK_SCREEN":
                        HandleLockScreen();
                        break;
                    case "EVENT_SET_MORTONSTAGE_IGNORECAPTURES":
                        // A null body clears the capture ignore list, and an array replaces it.
                        HandleCaptureIgnores(notification.Body != null?(string[])notification.Body:null);
                        break;
                    case "EVENT_SET_MORTONSTAGE_COMBO_SWITCH_VP":
                        // true shows the whole gui component and false hides it.
                        SetComboSwitchVPAlpha((bool)notification.Body);
                        break;
                    case "EVT_GENE_GUIDE_START":
                        // The guide starts only when the class view and its IM button exist.
                        // EVT_IM_GUIDE_START is sent before the guide type is stored. Only the IM
                        // and LowAgeIM types start a guide; other types are stored but start
                        // nothing here.
                        if (_classViewController != null && _classViewController.BtnIm != null)
                        {
                            Facade.SendNotification("EVT_IM_GUIDE_START");

                            GeneGuideType guideType = (GeneGuideType) notification.Body;
                            mProxy.curGuideType = guideType;
                            if (guideType == GeneGuideType.IM)
                            {
                                StartIMGuide();
                            }
                            else if (guideType == GeneGuideType.LowAgeIM)
                            {
                                StartLowAgeIMGuide();
                            }
                        }
                        break;
                    case "EVT_GENE_SCREENSHOT":
                        // Capture happens only when the unit detail enables screenshots, and the
                        // body's string form becomes the screenshot type.
                        if (mProxy.GetLearningUnitDetailItem() != null && mProxy.GetLearningUnitDetailItem().screenshotEnabled) {
                            string type = notification.Body.ToString();
                            CaptureGeneScreen(type);
                        }
                        break;
                    case "EVT_MAGIC_PYTHON_NOTICE_RESULT":
                    {
                        var resultBody = (object[])notification.Body;
                        //body[0] 数据类型
                        //body[1] 数据内容
                        var resultType = (string)resultBody[0];
                        // A C++ screenshot result is turned into a capture request of type
                        // "coding_morton_run", so it passes the same screenshotEnabled check as
                        // other captures.
                        if (resultType.Equals("C++_Screenshot"))
                        {
                            Facade.SendNotification("EVT_GENE_SCREENSHOT", "coding_morton_run");
                        }
                        break;
                    }
                    case "EVT_GENE_UPLOAD_SCREENSHOT":
                        // The body is a base64 image that is uploaded without re-encoding; text
                        // that is not valid base64 makes Convert throw here, so nothing is
                        // uploaded.
                        string base64Str = notification.Body.ToString();
                        byte[] screenTexture = Convert.FromBase64String(base64Str);
                        UploadGeneSnapshot(screenTexture);
                        break;
                    case "EVT_IM_GUIDE_COMPLETE":
                        // Turns dragging back on for the IM button, which both guide starters
                        // switched off.
                        _classViewController.BtnIm.draggable = true;
                        break;
                    case "EVT_IM_MESSAGE_ARRIVED":
                        IMMessage message = (IMMessage) notification.Body;
                        HandleIMMessageArrived(message);
                        break;
                    case "EVT_NATIVE_SEND_MSG_BODY":
                        {
                            string msgBodyJson = (string)notification.Body;
                            HandleNativeSendMsgBody(msgBodyJson);
                        }
                        break;
                    case "EVENT_ENTER_CALCULUS":
                        HandleEnterCalculus((string)notification.Body);
                        break;
                    case "EVENT_EXIT_CALCULUS":
                        HandleExitCalculus((string)notification.Body);
                        break;
                    case "EVENT_SCENE_INITIALIZED":
                        HandleSceneInitialized((Scene)notification.Body);
                        break;
                    case "EVENT_ACTION_OBJECT_CHANGED":
                        // A body that is not an IActionObject reaches the controller as null.
                        _classViewController?.HandleActionObjectChanged(notification.Body as IActionObject);
                        break;
                    case "EVENT_MORTONG_SHUT_DOWN":
                        HandleMortongShutDown();
                        break;
                }
            _classViewController?.HandleNotification(notification);
        }

        /// <summary>
        /// Starts the IM guide. It hides the entry widget's tutorial group, opens the guide panel
        /// without waiting for it, pauses the video and sends the first step framed on the IM
        /// button. The button is made non-draggable so it stays under the highlighted area until
        /// EVT_IM_GUIDE_COMPLETE allows dragging again.
        /// </summary>
        private void StartIMGuide()
        {
            VeryFS.Framework.App.Log.Info("[guide] Begin IM guide");

            _classViewController.ImEntryWidget.TutorialGroup.visible = false;
            Facade.ShowWindowAsync("PopupGeneGuidePanel.Common", null, false);

            mCourseProxy.Player.SetVideoPaused(true);

            GeneGuideStep guideStep1 = new GeneGuideStep();
            guideStep1.stepType = GeneGuideStep.GeneGuideStepType.ClickImEntry;
            // The step uses the button's global top-left corner and its size, so the highlight
            // matches where the button is drawn at this moment.
            guideStep1.showPos = _classViewController.BtnIm.LocalToGlobal(Vector2.zero);
            _classViewController.BtnIm.draggable = false;
            guideStep1.showArea = _classViewController.BtnIm.size;
            guideStep1.finishType = GeneGuideStep.StepFinishType.Notify;

            SendNotification("EVT_GENE_GUIDE_NEXT_STEP", guideStep1);
        }

        /// <summary>
        /// Same flow as StartIMGuide, but with the low-age step type and a corner radius of 60 on
        /// the highlight.
        /// </summary>
        private void StartLowAgeIMGuide()
        {
            VeryFS.Framework.App.Log.Info("[guide] Begin LowAgeIM guide");

            _classViewController.ImEntryWidget.TutorialGroup.visible = false;

            Facade.ShowWindowAsync("PopupGeneGuidePanel.Common", null, false);

            mCourseProxy.Player.SetVideoPaused(true);

            GeneGuideStep guideStep1 = new GeneGuideStep();

            guideStep1.stepType = GeneGuideStep.GeneGuideStepType.LowAgeClickImEntry;
            guideStep1.showPos = _classViewController.BtnIm.LocalToGlobal(Vector2.zero);
            _classViewController.BtnIm.draggable = false;
            guideStep1.showArea = _classViewController.BtnIm.size;
            guideStep1.cornerRadius = 60;
            guideStep1.finishType = GeneGuideStep.StepFinishType.Notify;

            SendNotification("EVT_GENE_GUIDE_NEXT_STEP", guideStep1);
        }
        
        /// <summary>
        /// Called when a video element appears. It asks the rule proxy whether an unfired
        /// "scratch.guide" action exists, and if so sets the guide type to LowAgeIM and, during a
        /// microphone connection, sends command 4 to the online class. Nothing happens when no
        /// RuleProxy is registered.
        /// </summary>
        private void HandleLowAgeGuideOnVideoStart()
        {
            RuleProxy ruleProxy = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
            if(ruleProxy == null) return;
            ruleProxy.HasUnfiredActionOfType("scratch.guide",exist =>
            {
                if (exist)
                {
                    VeryFS.Framework.App.Log.Info(string.Format("[Guide] HasUnfiredActionOfType callback exist={0}", exist)); 
                    mProxy.curGuideType = GeneGuideType.LowAgeIM;
                    
                    if (IDEProxy.IsConnectMicphone) IMHelper.Instance?.OnlineClassInstance?.SendConnectMicphoneCmdMsg(4);
                }
            });
        }
        
        /// <summary>
        /// Captures the screen and uploads it as a JPG snapshot. It waits for the end of the frame,
        /// uses TextureUtil on low-memory devices and, in a live-course sub-window, keeps only the
        /// Morton part of the capture. Any exception is tracked with code 2005 and the partial
        /// texture is destroyed.
        /// </summary>
        private async void CaptureGeneScreen(string type)
        {
            _geneScreenshotType = type;

            Texture2D capturedTex = null;
            try
            {
                // Waits until the frame has finished rendering, because a capture taken earlier
                // would not show the complete frame.
                await new WaitForEndOfFrame().AsTask();

                if (DeviceInfo.LowMemoryDevice)
                {
                    capturedTex = TextureUtil.ScreenCapture(false);
                }
                else
                {
                    capturedTex = ScreenCapture.CaptureScreenshotAsTexture();
                }

                if (AppModule.IsInLiveCourse && UIModule.IsSubWindowMode)
                {
                    Texture2D fullTex = capturedTex;
                    // The crop may return a new texture or the same one. The full texture is
                    // destroyed only when it differs, so the texture kept for upload is not freed.
                    capturedTex = MortonMultiWindowUtils.GetMortonScreenCaptureTexture(fullTex, mProxy.isStudent);
                    if (fullTex != null && fullTex != capturedTex)
                    {
                        UnityEngine.Object.Destroy(fullTex);
                    }
                } 
            }
            catch (Exception e)
            {
                mCourseProxy.LearningProxy.TrackError(mCourseProxy.CurQuestion.id, mCourseProxy.CurQuestion.template.name, 2005, e.ToString());
                Debug.LogErrorFormat("[GeneCapture] CaptureGeneScreen exception : {0}", e.ToString());
                if (capturedTex != null)
                {
                    UnityEngine.Object.Destroy(capturedTex);
                }

                // Cleared so the encode and upload step below is skipped.
                capturedTex = null;
            }

            if (capturedTex != null)
            {
                // The texture is freed right after encoding, before the upload starts awaiting.
                byte[] jpgBytes = capturedTex.EncodeToJPG();
                UnityEngine.Object.Destroy(capturedTex);
                UploadGeneSnapshot(jpgBytes);
            }
        }

        /// <summary>
        /// Uploads the bytes, then appends a record to the course proxy's snapshot list with the
        /// returned URL, a millisecond timestamp taken after the upload, and the current screenshot
        /// type. Local captures and EVT_GENE_UPLOAD_SCREENSHOT both end here.
        /// </summary>
        private async void UploadGeneSnapshot(byte[] bytes)
        {
            VeryFS.Framework.App.Log.Info("[GeneCapture]1111 scratch captureGeneScreen type=" + _geneScreenshotType);
            string captureUrl = await mCourseProxy.LearningProxy.UploadFile(".jpg", bytes);
            long timeStamp = TimeUtil.GetTimestampMillisecond();

            JsonData snapshot = new JsonData();
            snapshot["timeStamp"] = timeStamp;
            snapshot["url"] = captureUrl;
            snapshot["type"] = _geneScreenshotType;

            mCourseProxy.geneScreenSnapshots.Add(snapshot);

            VeryFS.Framework.App.Log.Info("[GeneCapture] scratch captureGeneScreen url=" + captureUrl + " type=" + _geneScreenshotType);
        }

        private async void DelayPause()
        {
            await System.Threading.Tasks.Task.Delay(1000);
            mCourseProxy.Player.SetVideoPaused(true);
        }
        
        /// <summary>
        /// ESC is ignored during a scratch countdown or while either unit-finish popup is visible.
        /// </summary>
        private bool IgnoreEsc()
        {
            var ignore = (ScratchViewController.ISCOUNTDOWNING || PopupUnitFinishMediator.IsVisible )
            || PopupUnitFinishPracticeMediator.IsVisible ;
            return ignore;
        }
        
        /// <summary>
        /// Shared exit path for the exit button, ESC and EVT_EXIT_CLASSROOM, where the launch type
        /// decides first. A non-preview prepare-course launch quits the application, a preview
        /// launch shows the exit-app flow, and an open record popup is asked to exit instead.
        /// Otherwise the video is paused and the course proxy decides whether leaving needs a
        /// prompt.
        /// </summary>
        public async void ExitCourseAsync()
        {
            HotLog.LogTrack(MediatorName, "btnExit clicked");
            var arg = AppModule.LaunchArgument;
            if (arg is PrepareCourseArgument prepareArg && !prepareArg.data.IsPreviewUnit())
            {
                UnityEngine.Application.Quit();
                return;
            }

            if (AppModule.LaunchArgument is PrewMortonArgument || AppProxy.IsPreview)
            {
                await Utils.ShowExitApp();
                return;
            }

            if (PopupRecordMediator.IsVisible)
            {
                Facade.SendNotification("EVENT_EXIT_RECORDCLASS");
                return;
            }
            mCourseProxy.Player?.SetVideoPaused(true);

            int ret = await mCourseProxy.CheckLeaveClassUnit(false);
            HotLog.LogTrack(MediatorName, "ExitCourseAsync CheckLeaveClassUnit ret",ret.ToString());

            // CheckLeaveClassUnit codes: -1 cancels, 0 leaves without asking and -2 asks through
            // AskExitCourse. For example 0 becomes 1 and exits at once, while -2 exits only if
            // AskExitCourse returns 1. Any other value falls through unchanged.
            if (ret == -1)
                return;
            if (ret == 0)
                ret = 1;
            if (ret == -2)
                ret = await mCourseProxy.AskExitCourse();
            Dictionary<string, object> data = new Dictionary<string, object>()
            {
                {"page_name","课程页面"},
                {"refer_name","章节选择页面"},
                {"block_name","莫顿课"},
                {"element_name","关闭询问是否离开课程弹窗按钮"}
            };
            // The click event is sent for every result except -1.
            VeryFacade.Instance.SendNotification("element_click", data);

            HotLog.LogTrack(MediatorName, "exit result ",ret.ToString());
            if (ret == 1)
            {
                try
                {
                    // EVT_EXITED_CLASSROOM goes out first, and then this waits until the course
                    // proxy's WaitingExit flag turns false before shutting down.
                    Facade.SendNotificationImmediately("EVT_EXITED_CLASSROOM");

                    await FSTask.When(() => !mCourseProxy.WaitingExit);

                    // Shutdown and clearing the pending strategy happen only when no error was
                    // reported while waiting; otherwise shutdown is skipped and the error is
                    // logged.
                    if (string.IsNullOrEmpty(mCourseProxy.WaitingError))
                    {
                        await mCourseProxy.Shutdown(false);
                        mProxy.PendingStrategyJson = null;
                    }
                    else
                    {
                        HotLog.LogTrack(MediatorName, "WaitExitError=>" + mCourseProxy.WaitingError);
                    }
                }
                finally
                {
                    // The finally block resets both flags even if the wait or the shutdown throws,
                    // so the next exit attempt starts with clean state.
                    mCourseProxy.WaitingExit = false;
                    mCourseProxy.WaitingError = string.Empty;
                }
            }
        }

        /// <summary>
        /// Despite its name, this sets the visibility of the whole gui component rather than an
        /// alpha value.
        /// </summary>
        private void SetComboSwitchVPAlpha(bool isShow)
        {
            ViewComponent.GetChild("gui").asCom.visible = isShow;
        }

        /// <summary>
        /// 退出莫顿课
        /// </summary>
        private async void QuitIDEFromError()
        {
            // 退出Scratch IDE
            ScratchIDEProxy.IsIDELoadFinish = true;
       
            // Quits after an IDE error by first hiding the scratch Morton popup. Outside a live
            // course it then returns to the main scene, starts the course shutdown and removes the
            // rule proxy and mediator here. In a live course only the popup is hidden.
            VeryFacade.Instance.SendNotificationImmediately("EVT_HIDE_SCRATCH_MORTON_POPUP");
            if (!mProxy.isInLiveCourse)
            {
                await AppModule.ChangeSceneAsync("main", 0, true);
                mCourseProxy.Shutdown(false);

                Facade.RemoveProxy("RuleProxy");
                Facade.RemoveMediator("RuleActionMediator");

                // Clearing the pending strategy keeps a later OnRegister from storing it again.
                mProxy.PendingStrategyJson = null;
            }

          
        }

        /// <summary>
        /// 首次进入且有 isRefresh=1 的规则时发送 never，永远不触发
        /// </summary>
        private void FireSceneStatus()
        {
            // Called from HandleSceneInitialized. A missing RuleProxy, an unloaded strategy or an
            // inactive node all return early; the value is sent only when some rule uses
            // link.sceneStatus.
            var ruleProxy = VeryFacade.Instance.RetrieveProxy("RuleProxy") as RuleProxy;
            if (ruleProxy == null) return;
            // 策略尚未加载完成或节点未激活，跳过，等待策略加载后由触发点 ActivateRulesForNode 统一派发
            if (!ruleProxy.IsLoaded || !ruleProxy.IsNodeActivated) return;
            if (ruleProxy.Service.IsActiveVarUsed("link.sceneStatus"))
            {
                EventManager.FireEvent("link.sceneStatus", "never");
                HotLog.Info("[RuleProxy] link.sceneStatus = never");
            }
        }
        
        /// <summary>
        /// In a live course, exit and restart are hidden and the menu is kept only for
        /// non-students. Outside a live course the buttons keep the visibility the view gives them.
        /// </summary>
        private void InitLiveCourse()
        {
            if (!mProxy.isInLiveCourse)
                return;

            btnExit.visible = false;
            btnRefresh.visible = false;
            btnMenu.visible = !mProxy.isStudent;
        }

        private void HandleLockScreen()
        {
            // The player handles the lock first; if the lock is on, the top bar is then forced to
            // show.
            mCourseProxy.Player?.HandleLockScreen();
            if (mCourseProxy.lockScreenData.LockScreen)
            {
                hideTopbar.selectedIndex = 0;
            }
        }

        /// <summary>
        /// Tracks every arriving IM message except phone-type ones; a null message is ignored.
        /// </summary>
        private void HandleIMMessageArrived(IMMessage msg)
        {
            if (msg == null)
                return;
            if (msg.messageType != IMMessage.MessageType.Phone)
            {
                IMEventTrack.TrackReceivedMessage(msg.msgId, msg.remindType, msg.messageType);
            }
        }

        /// <summary>
        /// Builds a local outgoing IM message from JSON sent by native code. contentType is
        /// required and IMHelper must build a body. The id comes from msgId, or a new GUID when
        /// that is missing, and also serves as the client id. The message is marked as sent by this
        /// user and already read. Any parse or build failure is caught and logged, and no message
        /// is added.
        /// </summary>
        private void HandleNativeSendMsgBody(string msgBodyJson)
        {
            try
            {
                JsonData data = JsonMapper.ToObject(msgBodyJson);
                string contentType = (string)data["contentType"];
                if (string.IsNullOrEmpty(contentType))
                    return;

                MsgBody msgBody = IMHelper.Instance.CreateMsgBody(data);
                if (msgBody == null)
                    return;

                IMMessage msg = new IMMessage();
                msg.messageType = IMHelper.Instance.GetMessageType(contentType);
                msg.msgBody = msgBody;
                msg.msgId = data.ContainsKey("msgId") ? (string)data["msgId"] : Guid.NewGuid().ToString();
                msg.clientMsgId = msg.msgId;
                // Both timestamps are taken at this point, one in seconds and one in milliseconds.
                msg.msgTime = TimeUtil.GetTimestampSecond();
                msg.msgTimeMs = TimeUtil.GetTimestampMillisecond();
                msg.fromMe = true;
                msg.readStatus = 1;

                IMHelper.Instance.AddMsg(new IMMessage[] { msg }, false);

                HotLog.LogTrack(MediatorName, "HandleNativeSendMsgBody added msg type:" + contentType);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("HandleNativeSendMsgBody exception: {0}", e.ToString());
            }
        }
        
        /// <summary>
        /// Passes calculus entry on to the class-view controller, if there is one.
        /// </summary>
        private void HandleEnterCalculus(string key)
        {
            _classViewController?.HandleEnterCalculus();
        }

        /// <summary>
        /// Passes calculus exit on to the class-view controller, if there is one.
        /// </summary>
        private void HandleExitCalculus(string key)
        {
            _classViewController?.HandleExitCalculus();
        }
        
        /// <summary>
        /// Passes the shut-down event on to the class-view controller, if there is one.
        /// </summary>
        private void HandleMortongShutDown()
        {
            _classViewController?.HandleMortongShutDown();
        }
        
        /// <summary>
        /// Marks the start of a scene. The class view is told, scene.event "begin" fires for the
        /// rules, the stay timer restarts from zero and the scene status is sent. HandleChangeScene
        /// sends the matching "end" only after this has run.
        /// </summary>
        private void HandleSceneInitialized(Scene scene)
        {
            _classViewController?.HandleSceneInitialized(scene);

            EventManager.FireEvent("scene.event", "begin");
            HotLog.Info("[RuleProxy] scene.event begin sceneId=" + scene.id);

            _sceneEnterTime = Time.time;
            _lastFireStaySecond = 0;
            _sceneStayActive = true;

            FireSceneStatus();
        }

        /// <summary>
        /// 递归把当前场景的行为树渲染成树形结构字符串
        /// </summary>
        private string BuildTreeDiagram(BTNode node, int depth)
        {
            // Renders the root as "[1] name (Type) Status=..." and lets DumpTreeNode add each
            // descendant under the number prefix "1".
            var sb = new System.Text.StringBuilder();
            var typeName = node.GetType().Name;
            var status = node.Status.ToString();
            sb.AppendLine($"[{1}] {node.name} ({typeName}) Status={status}");
            DumpTreeNode(node, 1, 1+"", "", sb);
            return sb.ToString();
        }
        /// <summary>
        /// Editor helper bound to F12. It writes the current scene's init tree to tree.txt under
        /// persistentDataPath, replacing the previous dump, and only warns when there is no scene
        /// or tree.
        /// </summary>
        public void DumpCurrentSceneTree()
        {
            var scene = mCourseProxy?.Player?.Course?.currentScene;
            if (scene == null)
            {
                HotLog.Warn("[DumpTree] 当前场景为空");
                return;
            }
            var root = scene.InitTree;
            if (root == null)
            {
                HotLog.Warn("[DumpTree] 当前场景没有 InitTree");
                return;
            }

            var content = BuildTreeDiagram(root, 0);
            var path = UnityEngine.Application.persistentDataPath + "/tree" + ".txt";
            System.IO.File.WriteAllText(path, content);
            UnityEngine.Debug.Log($"[DumpTree] 行为树已输出到: {path}");
        }
        /// <summary>
        /// Appends one line per child, going depth first. Each line gets the parent's indent, a
        /// branch mark ("└── " for the last child and "├── " for the others) and a dotted number.
        /// For example, root "1" with children a and b, where b has a child c, gives [1.1] a, [1.2]
        /// b and then [1.2.1] c, indented by four spaces because b was the last child; under a
        /// non-last child the indent is "│   ". Leaves and nodes that are not ParentNode add
        /// nothing.
        /// </summary>
        private static void DumpTreeNode(BTNode node, int depth, string prefix, string indent ,StringBuilder sb)
        {
            if (node.IsLeaf || !(node is ParentNode parent))
                return;
            var count = parent.NumChild;
            for (int i = 0; i < count; i++)
            {
                var isLast = i == count - 1;
                var branch = isLast ? "└── " : "├── ";
                var childIndent = indent + (isLast ? "    " : "│   ");
                sb.Append(indent);
                sb.Append(branch);
                var child = parent.GetChild(i);
                sb.AppendLine($"[{prefix}.{i+1}] {child.name} ({child.GetType().Name}) Status={child.Status}");
                DumpTreeNode(child, depth + 1, prefix+"." +(i+1), childIndent ,sb);
            }
        }
        
        /// <summary>
        /// Runs on each scene change. If a stay was active it closes it with scene.event "end". It
        /// then sets the restart and menu buttons from the target scene's flags, creates a new node
        /// session id, shows the top bar, updates the class view and activates the rules for the
        /// current node.
        /// </summary>
        private void HandleChangeScene(int sceneId)
        {
            HotLog.Info($"[RuleProxy] HandleChangeScene sceneId={sceneId}");
            if (_sceneStayActive)
            {
                EventManager.FireEvent("scene.event", "end");
                HotLog.Info($"[RuleProxy] scene.event end sceneId={sceneId}");
            }
            _sceneStayActive = false;

            var addRefresh = false;
            var addBack = false;
            var addIm = false;
            // Flags come from the scene whose id matches. When no scene matches they stay false
            // and both buttons are disabled; when ids repeat, the last match wins.
            foreach (var scene in mCourseProxy.Player.Course.scenes)
            {
                if (scene.id == sceneId)
                {
                    addRefresh = scene.isRefresh;
                    addBack = scene.isBack;
                    addIm = scene.isIM;
                }
            }

            btnRefresh.enabled = addRefresh;
            btnMenu.enabled = addBack;

            // The video mode switch follows the same isBack flag as the menu button.
            videoModeSwitch.SetEnabled(addBack);
            
            mProxy.nodeSessionId = Guid.NewGuid().ToString();
            // Each scene change shows the top bar again, even if the previous scene had hidden it.
            hideTopbar.selectedIndex = 0;
            
            _classViewController?.HandleChangeScene(mCourseProxy.Player.Course.currentScene);
            int nodeId = mCourseProxy.Player?.Course?.currentNodeId ?? -1;
            // Rules are activated only for positive node ids; a missing player or course gives -1
            // and skips this.
            if (nodeId > 0)
            {
                var ruleProxy = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
                ruleProxy?.ActivateRulesForNode(nodeId);
            }
        }
        // ==================== 调试按钮面板 ==================
        private GComponent _debugPanel;
        /// <summary>
        /// Collapsible list placed under the header; its height is computed from the rows added.
        /// </summary>
        private GComponent _menuList;
        private GButton _menuHeader;
        private GButton _debugToggle;
        /// <summary>
        /// Whether the list is open; the header arrow is drawn from it.
        /// </summary>
        private bool _menuExpanded = false;
        /// <summary>
        /// Each menu row is 280 by 64 with an 8 px gap, so rows start 72 px apart.
        /// </summary>
        private const int MenuItemW = 280;
        private const int MenuItemH = 64;
        private const int MenuGap = 8;
        private const int MenuFontSize = 24;
        private const int ToggleW = 56;
        private const int ToggleH = 56;
        private static readonly Color MenuTitleColor = new Color(0.9098039f, 0.9254902f, 0.9411765f, 1f);

        /// <summary>
        /// Builds a floating debug menu on the root. A small toggle button at the right edge shows
        /// or hides a panel that holds a header button and a collapsible list of actions. Calling
        /// this again does nothing while the panel exists.
        /// </summary>
        private void CreateDebugPanel()
        {
            if (_debugPanel != null) return;

            // 显示/隐藏调试 btn
            _debugToggle = FairyGUI.UIPackage.CreateObject("Common", "BtnTestButton").asButton;
            _debugToggle.title = "调";
            _debugToggle.titleFontSize = 28;
            _debugToggle.titleColor = MenuTitleColor;
            _debugToggle.SetSize(ToggleW, ToggleH);
            // Placed 10 px in from the right edge and 150 px down; the Right_Right relation keeps
            // that offset when the root width changes.
            _debugToggle.SetXY(GRoot.inst.width - ToggleW - 10f, 150f);
            // Sorted above the panel's 9999, so the panel never covers the toggle.
            _debugToggle.sortingOrder = 10000;
            _debugToggle.AddRelation(GRoot.inst, RelationType.Right_Right);
            _debugToggle.onClick.Add(ToggleDebugPanelVisible);
            GRoot.inst.AddChild(_debugToggle);

            _debugPanel = new GComponent();
            // Right-aligned with a 30 px margin and placed below the toggle, at y 210.
            _debugPanel.SetXY(GRoot.inst.width - MenuItemW - 30f, 210f);
            _debugPanel.sortingOrder = 9999;
            _debugPanel.visible = false; // 默认折叠，避免遮挡课程中的交互
            _debugPanel.AddRelation(GRoot.inst, RelationType.Right_Right);

            // 菜单标题按钮
            _menuHeader = FairyGUI.UIPackage.CreateObject("Common", "BtnTestButton").asButton;
            _menuHeader.titleFontSize = MenuFontSize;
            _menuHeader.titleColor = MenuTitleColor;
            _menuHeader.SetSize(MenuItemW, MenuItemH);
            _menuHeader.SetXY(15f, 10f);
            _menuHeader.onClick.Add(ToggleDebugMenu);

            // 折叠菜单列表
            _menuList = new GComponent();
            // Starts one row and one gap below the header: 10 + 64 + 8 = 82.
            _menuList.SetXY(15f, 10f + MenuItemH + MenuGap);
            _menuList.visible = false;

            // Running y offset. Each AddMenuItem or AddToggleItem call places its row at y and
            // then moves y down by 72.
            int y = 0;
            AddMenuItem("触发对讲机", ref y, () =>
            {
                // Logs a warning instead of playing when the online class or its walkie-talkie
                // manager is not ready.
                var walkieTalkieManager = IMHelper.Instance?.OnlineClassInstance?.WalkieTalkieManager;
                if (walkieTalkieManager == null)
                {
                    HotLog.Warn("[DebugPanel] WalkieTalkieManager 未就绪");
                }
                else
                {
                    walkieTalkieManager.Play(
                        "https://static.example/upload/debug-walkie-talkie.wav");
                    HotLog.Info("[DebugPanel] 触发对讲机播放");
                }
            });
            AddMenuItem("触发通关", ref y, TriggerDebugPass);
            AddMenuItem("清除策略缓存", ref y, () =>
            {
                // Needs a registered RuleProxy; without one the click does nothing.
                var ruleProxy = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
                if (ruleProxy == null) return;
                ruleProxy.DebugClearFiredRecords();
                HotLog.Info("[DebugPanel] 策略触发缓存已清除");
            });
            AddMenuItem("打印后置节点监听的变量", ref y, () =>
            {
                var ruleProxy = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
                if (ruleProxy == null)
                {
                    HotLog.Warn("[DebugPanel] RuleProxy 未就绪");
                    return;
                }

                ruleProxy.DebugDumpVarsWatchedByOtherNodes();
            });

            // The checkbox states live in static RuleProxy flags, so they outlast this panel and
            // its rebuilds.
            AddToggleItem("不上传策略记录", ref y,
                () => RuleProxy.SkipFiredRecords,
                v =>
                {
                    RuleProxy.SkipFiredRecords = v;
                    HotLog.Info($"[DebugPanel] 不上传策略记录 = {v}");
                });
            
            AddToggleItem("屏蔽节点完成不触发", ref y,
                () => RuleProxy.DebugIgnoreNodePassed,
                v =>
                {
                    RuleProxy.DebugIgnoreNodePassed = v;
                    HotLog.Info($"[DebugPanel] 屏蔽节点完成不触发 = {v}");
                });

            AddMenuItem("触发IM文本消息", ref y, SendDebugImTextMsg);

            AddMenuItem("打开H5页面", ref y, () =>
            {
                var url = "https://h5.testing.example/play/morton?iframe=0";
                // Opens the H5 popup through the same RuleActionMediator helper the rule actions
                // use.
                RuleActionMediator.OpenH5Popup(Facade, url, null);
                HotLog.Info($"[DebugPanel] 打开H5页面 url={url}");
            });

            // With the eight rows added, y ends at 576; the last gap is dropped, so the list is
            // 568 tall.
            _menuList.SetSize(MenuItemW, y - MenuGap);

            _debugPanel.AddChild(_menuHeader);
            _debugPanel.AddChild(_menuList);
            // Panel size covers the list plus margins: 280 + 30 = 310 wide and 82 + 568 + 10 = 660
            // tall with the current rows.
            _debugPanel.SetSize(MenuItemW + 30f, _menuList.y + _menuList.height + 10f);
            GRoot.inst.AddChild(_debugPanel);

            // Sets the header title to the collapsed arrow, because the list starts closed.
            RefreshMenuHeaderTitle();
        }

        /// <summary>
        /// Adds a plain action row at the current y and moves y down by one row and gap. y is
        /// passed by ref so the caller's running offset moves with each row.
        /// </summary>
        private void AddMenuItem(string title, ref int y, Action onClick)
        {
            var btn = FairyGUI.UIPackage.CreateObject("Common", "BtnTestButton").asButton;
            btn.title = title;
            btn.titleFontSize = MenuFontSize;
            btn.titleColor = MenuTitleColor;
            btn.SetSize(MenuItemW, MenuItemH);
            btn.SetXY(0f, y);
            btn.onClick.Add(() => onClick());
            _menuList.AddChild(btn);
            y += (int)(MenuItemH + MenuGap);
        }

        /// <summary>
        /// 菜单里的复选项，点击即切换开关
        /// </summary>
        private void AddToggleItem(string title, ref int y, Func<bool> getter, Action<bool> setter)
        {
            // Checkbox row. The title is redrawn from getter each time, so the mark always shows
            // the stored value. A click writes the negated value through setter and then redraws
            // the title.
            var btn = FairyGUI.UIPackage.CreateObject("Common", "BtnTestButton").asButton;
            btn.titleFontSize = MenuFontSize;
            btn.titleColor = MenuTitleColor;
            btn.SetSize(MenuItemW, MenuItemH);
            btn.SetXY(0f, y);
            Action refresh = () => btn.title = (getter() ? "☑ " : "☐ ") + title;
            btn.onClick.Add(() =>
            {
                setter(!getter());
                refresh();
            });
            // Called once here so the row shows the current state before the first click.
            refresh();
            _menuList.AddChild(btn);
            y += (int)(MenuItemH + MenuGap);
        }

        /// <summary>
        /// Opens or closes the list and updates the header arrow.
        /// </summary>
        private void ToggleDebugMenu()
        {
            _menuExpanded = !_menuExpanded;
            _menuList.visible = _menuExpanded;
            RefreshMenuHeaderTitle();
        }

        /// <summary>
        /// Shows or hides the whole panel. Hiding it also collapses an open list, so the panel
        /// reopens collapsed.
        /// </summary>
        private void ToggleDebugPanelVisible()
        {
            if (_debugPanel == null) return;
            _debugPanel.visible = !_debugPanel.visible;
            if (!_debugPanel.visible && _menuExpanded)
            {
                _menuExpanded = false;
                _menuList.visible = false;
                RefreshMenuHeaderTitle();
            }
        }

        /// <summary>
        /// ▲ when expanded, ▼ when collapsed.
        /// </summary>
        private void RefreshMenuHeaderTitle()
        {
            _menuHeader.title = _menuExpanded ? "调试菜单 ▲" : "调试菜单 ▼";
        }

        /// <summary>
        /// 发送一条 IM 文本消息，模拟子节点 im.text 动作
        /// </summary>
        private void SendDebugImTextMsg()
        {
            // Sends an im.text rule action for the current node, or node 0 when there is no
            // course, through the same EVT_RULE_ACTION notification the rule system uses.
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            var currentNodeId = courseProxy?.Player?.Course?.currentNodeId ?? 0;
            var actionBody = new RuleActionBody
            {
                type = "im.text",
                @params = new Dictionary<string, string> { { "content", "这是一条调试IM文本消息" } },
                ctx = new ActionContext { nodeId = currentNodeId },
                ruleId = "debug_im_text"
            };
            SendNotification("EVT_RULE_ACTION", actionBody);
            HotLog.Info("[DebugPanel] 触发IM文本消息 (im.text)");
        }

        /// <summary>
        /// 通过当前打开的 IDE 界面直接触发通关
        /// </summary>
        private void TriggerDebugPass()
        {
            // Picks the first visible IDE in a fixed order, the two new C++ IDEs, then the C++
            // code IDE, then the two Python IDEs, and takes its view controller.
            object ide = null;
            if (PopupCppNewCodeIDEMediator.IsVisible)        ide = (Facade.RetrieveMediator("PopupCppNewCodeIDEMediator")       as PopupCppNewCodeIDEMediator)?.ViewController;
            else if (PopupCppNewHardwareIDEMediator.IsVisible)      ide = (Facade.RetrieveMediator("PopupCppNewHardwareIDEMediator")   as PopupCppNewHardwareIDEMediator)?.ViewController;
            else if (PopupCppCodeIDEMediator.IsVisible)             ide = (Facade.RetrieveMediator("PopupCppCodeIDEMediator")          as PopupCppCodeIDEMediator)?.ViewController;
            else if (PopupPythonIDESoftMediator.IsVisible)   ide = (Facade.RetrieveMediator("PopupPythonIDESoftMediator")  as PopupPythonIDESoftMediator)?.ViewController;
            else if (PopupPythonIDEMediator.IsVisible)              ide = (Facade.RetrieveMediator("PopupPythonIDEMediator")           as PopupPythonIDEMediator)?.ViewController;

            if (ide == null)
            {
                HotLog.Warn("[DebugPanel] 触发通关失败：当前没有可通关的 IDE");
                return;
            }

            // ShowPass 在各 ViewController 中均为 public
            var showPassMethod = ide.GetType().GetMethod("ShowPass",
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            // ShowPass is found by reflection because the controllers are held as object here. The
            // search covers public instance methods, including inherited ones.
            if (showPassMethod == null)
            {
                HotLog.Warn($"[DebugPanel] 触发通关失败：{ide.GetType().Name} 未找到 ShowPass");
                return;
            }

            HotLog.Info($"[DebugPanel] 触发通关 → {ide.GetType().Name}.ShowPass()");
            // Invoked with no arguments, so ShowPass must take no parameters.
            showPassMethod.Invoke(ide, null);
        }

        /// <summary>
        /// 构造调试用的队列控制动作体
        /// </summary>
        private RuleActionBody BuildQueueActionBody(string actionType, string queueAction)
        {
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            var currentNodeId = courseProxy?.Player?.Course?.currentNodeId ?? 0;
            return new RuleActionBody
            {
                type = actionType,
                @params = new Dictionary<string, string> { { "action", queueAction } },
                ctx = new ActionContext { nodeId = currentNodeId },
                ruleId = $"debug_{actionType}_{queueAction}"
            };
        }

        /// <summary>
        /// Removes and disposes the toggle and panel that CreateDebugPanel built. The toggle is
        /// handled before the panel check so it is removed even if the panel was never built, and
        /// the expanded flag is reset for the next panel.
        /// </summary>
        private void DestroyDebugPanel()
        {
            if (_debugToggle != null)
            {
                GRoot.inst.RemoveChild(_debugToggle, true);
                _debugToggle = null;
            }

            if (_debugPanel == null) return;
            GRoot.inst.RemoveChild(_debugPanel, true);
            _debugPanel = null;
            _menuList = null;
            _menuHeader = null;
            _menuExpanded = false;
        }
        
        /**H5处理部分*/

#region H5 component 捕获相关
        
        void OnRegister_H5()
        {
            // Subscribes to the static UIPopup show event and starts an empty popup cache.
            // OnRemove_H5 must unsubscribe, because the static event would otherwise keep this
            // mediator alive.
            Debug.Log("[MortonStageMediator.H5]OnRegister_H5");
            UIPopup.OnPopupShow += HandlePopupShow_H5;
            popupCachesH5 = new Dictionary<UIPopup,bool>();
        }
        
        
        /*h5 元素显示需要更新捕获图片*/
        async void HandleH5ElementAddedToStage()
        {
            
            // When an H5 element appears during a microphone connection, with IM not native and no
            // full-screen H5 popup open, web view capture starts under the ConnectMicphone key.
            if (!IMHelper.Instance.UseNativeIM && IDEProxy.IsConnectMicphone && PopupFullH5Mediator.IsVisible==false)
            {
                await UIUtil.BeginCaptureWebView("ConnectMicphone.Morton_H5", false, true);
            }
            await CacheHandlePopupShow();
        }
        
        /*连麦状态改变时通知捕获变化*/
        async void HandleH5ConnectMicrophone(bool begin)
        {
            // Starts or ends web view capture for a microphone connection. Native IM or a native
            // microphone skips capture, and so does any visible IDE, mini-game or full-screen H5
            // popup; otherwise begin starts capture and end stops it.
            if (IMHelper.Instance.UseNativeIM || mProxy.UseNativeMic)
            {
                Debug.Log(string.Format
                    ("[MortonStageMediator.H5]HandleH5ConnectMicrophone skip capture for native IM, begin={0}", begin));
                return;
            }
            if (PopupPythonIDEMediator.IsVisible || PopupCppCodeIDEMediator.IsVisible ||
                PopupCppNewCodeIDEMediator.IsVisible || PopupPythonIDESoftMediator.IsVisible ||
                PopupMiniGameMediator.IsVisible || PopupCppHardIDEMediator.IsVisible ||
                PopupFullH5Mediator.IsVisible || PopupCppNewHardwareIDEMediator.IsVisible)
            {
                Debug.Log("[MortonStageMediator.H5]HandleH5ConnectMicrophone Do not care no browsers case");
                return;
            }
            //非MOrton浏览器全屏捕获
            if (begin)
            {
                await UIUtil.BeginCaptureWebView("ConnectMicphone.Morton_H5", false, true);
            }
            else
            {
                // Uses the same key as the begin call, so this stops the capture that begin
                // started.
                UIUtil.EndCaptureWebView("ConnectMicphone.Morton_H5");
            }
        }
        /// <summary>
        /// Counterpart of OnRegister_H5; it runs from OnRemove.
        /// </summary>
        void OnRemove_H5()
        {
            Debug.Log("[MortonStageMediator.H5]OnRemove_H5");
            UIPopup.OnPopupShow -= HandlePopupShow_H5;
        }

        async FSTask CacheHandlePopupShow()
        {
        }

        /// <summary>
        /// Runs on each popup show or hide. It returns at once when there are no mobile browsers,
        /// or while a C++ or Python IDE or the mini-game is open.
        /// </summary>
        private async void HandlePopupShow_H5(UIPopup popup, bool show)
        {

            if (UIUtil.MobileBrowsers.Count == 0)
            {
                Debug.Log("[MortonStageMediator.H5]Do not care no browsers case");
                return;
            }
            if (PopupPythonIDEMediator.IsVisible || PopupCppCodeIDEMediator.IsVisible ||
                PopupCppNewCodeIDEMediator.IsVisible || PopupPythonIDESoftMediator.IsVisible ||
                PopupMiniGameMediator.IsVisible || PopupCppHardIDEMediator.IsVisible || PopupCppNewHardwareIDEMediator.IsVisible)
            {
                Debug.Log("[MortonStageMediator.H5]Do not care cpp&&python case");
                return;
            }
        }

        /// <summary>
        /// View names to leave out of capture; HandleCaptureIgnores replaces the whole list.
        /// </summary>
        private List<string> ignoreCaptures = new List<string>();

        private async FSTask CheckPopupView_H5(UIPopup popup, bool show)
        {
            if (ignoreCaptures!=null && ignoreCaptures.Contains(popup.ViewName))
            {
                Debug.Log("[MortonStageMediator.H5]view "+popup.ViewName+" is ignored!");
                foreach(var view in ignoreCaptures)
                    Debug.Log("[MortonStageMediator.H5]ignore config="+view+"!");
                return;
            }
            if (PopViewNames.Contains(popup.ViewName))
            {
                //弹出
                if (show)
                {
                    GGraph backgroud = GRoot.inst.GetModleLayer(ViewComponent);
                    GGraph backgroud_multi_main = GRoot.inst.ModleLayerMultiMain;
                    Debug.Log("[MortonStageMediator.H5]popup view show=>" + popup.ViewName);
                    float srcPopAlpha = 1.0f;
                    if (popup != null)
                    {
                        srcPopAlpha = popup.Component.alpha;
                        popup.Component.alpha = 0;
                        backgroud.alpha = 0; //蒙版
                        if (backgroud_multi_main != null) backgroud_multi_main.alpha = 0;
                    }
                    //H5-白板信息弹窗的cache
                    await UIUtil.BeginCaptureWebView(popup.ViewName, true, true);
                    if (popup != null)
                    {
                        popup.Component.alpha = srcPopAlpha;
                        backgroud.alpha = FairyGUI.UIConfig.modalLayerColor.a; //恢复
                        if (backgroud_multi_main != null)
                            backgroud_multi_main.alpha = FairyGUI.UIConfig.modalLayerColor.a;
                    }

                    /*全屏状态下：需要隐藏当前create出来但是不需要捕获的view的显示*/
                    if (PopupFullH5Mediator.IsVisible)
                    {
                        NativeViewController.Instance.HideAllNativeView();
                    }
                }
                //隐藏
                else
                {
                    Debug.Log("[MortonStageMediator.H5]popup view hide=>" + popup.ViewName);
                    UIUtil.EndCaptureWebView(popup.ViewName);
                    if (popup.ViewName == "PopupUploadResult.Morton")
                        UIUtil.EndCaptureWebView("PopupUpload.Morton");

                    if (PopupFullH5Mediator.IsVisible)
                    {
                        int cachCount = 0;
                        foreach (var pop in popupCachesH5.Keys)
                        {
                            if (pop.ViewName != "PopupFullH5.Morton")
                                cachCount++; //没有其他弹窗被cache住，恢复所有的native显示
                        }

                        if (cachCount==0)
                            NativeViewController.Instance.ResetAllNativeView();
                    }
                }
            }
        }
        /// <summary>
        /// Failure count per video key; -1 marks a key whose guide has already been shown.
        /// </summary>
        private Dictionary<string, int> videoFailCount = new Dictionary<string, int>();

        private List<string> PopViewNames = new List<string>()
        {
            "PopupViewImageView.Common",
            "PopupConnectGuide.Hardware", "PopupHubNotMatch.Hardware", "PopupHubPrompt.Hardware",
            "PopupHardwareAction.Hardware", "PopupNewHardwareAction.Hardware", "PopupHardwareCompileTip.Hardware",
            "PopupBatteryGuide.Hardware",
            "PopupHardwareMsgBox.Hardware", "PopupHardwareMsgBoxWidth.Hardware","PopupHardwareActionWifi.Hardware","PopupHardwareMsgBoxCommon.Hardware",
            "PopupTaskTextImg.Morton",
            "PopupVideoFeedback.Morton", "PopupTextView.Common","PopupScratchJumpScene.Main","PopupUploadResult.Morton",
            "PopupEyecareView.Common", // 护眼去休息弹窗
            "MsgBox.Common","MsgBoxOkCancel.Common","MsgBoxOkCancel_custom.Common",
            "PopupBluetoothKeyboardTips.PythonIDE",
            "PopupSoftPythonMsgBox.PythonIDE","PopupChallengeComplete.Morton",
            "PopupFileSystemImageView.PythonIDE",
            "MsgBoxStyle3.MultiWindowMain","MsgBoxStyle4.MultiWindowMain","MsgBoxStyle5.MultiWindowMain",
            "MsgBox.MultiWindowMain","MsgBoxOkCancel.MultiWindowMain","MsgBoxOkCancel_custom.MultiWindowMain","MsgBoxOkCancel_sp.MultiWindowMain",
            "MsgBoxStyle4.Common","MsgBoxStyle3.Common",
            "PopupOpenGift.Main",
            "PopupVideo.Morton",
            "PopupImageFeedback.Morton",
            "PopupDiyKeyboard.Main",
			"PopupShareScreen.Morton"
        }; 
#endregion
        
        /// <summary>
        /// Only units with subjectId 22 react; others log and return. The Python web server's new
        /// port is pushed to the AIGC H5 elements on the AVGStage.
        /// </summary>
        private void OnH5ServicePortChange()
        {

            var curUnit = mProxy.GetLearningUnit();
            if (curUnit == null || curUnit.subjectId != 22)
            {
                Debug.Log("[AIGCH5] skip service port change. Reason: not in AIGC subject.");
                return;
            }

            Debug.Log($"[AIGCH5] Service port change. {(global::PythonWebServer.Instance.Port)}");
            //动态更新H5 元素
            AVGStage.Instance?.UpdateAIGCH5ElementsServicePort(global::PythonWebServer.Instance.Port);
        }

        /// <summary>
        /// Forwarded to the AVGStage; when there is no stage instance nothing happens.
        /// </summary>
        private void OnH5EnputEnable(bool enable)
        {
            AVGStage.Instance?.SetH5ElementsInputable(enable);
        }

        /// <summary>
        /// Forwarded to the AVGStage; when there is no stage instance nothing happens.
        /// </summary>
        private void OnAIGCH5Blur(bool focus)
        {
            AVGStage.Instance?.SetAIGCH5ElementsBlur(focus);
        }

        /// <summary>
        /// A null list empties the ignore list; otherwise the list is replaced by the given names,
        /// so repeated calls do not accumulate entries.
        /// </summary>
        private void HandleCaptureIgnores(string[] ignores)
        {
            if (ignores == null)
            {
                ignoreCaptures.Clear();
                return;
            }
            ignoreCaptures.Clear();
            ignoreCaptures.AddRange(ignores);
        }
    }
}

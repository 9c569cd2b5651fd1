/*
 * Runs the full-screen popup that shows one Morton exam question, collects the answer and moves
 * the course on when the question ends. OnRegister reads the launch arguments, saves app and input
 * state, binds the title-bar buttons for the question's layout and builds the question content
 * through RefreshQuestion. OnRemove undoes each of these steps. A submit goes through CheckAnswer,
 * then ProcessFeedback, then Finish, and Finish either closes the question through CourseProxy or,
 * in multi-question mode, calls NextQuestion to rebuild the view for the next question. Course
 * state comes from CourseProxy, which is looked up once in OnCreate, and the per-frame OnUpdate
 * hook keeps the background fill and the scroll-down hint up to date.
 */
using PureMVC.Interfaces;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using Dravilix.Morton3D.Runtime;
using EventContext = FairyGUI.EventContext;
using Scripts.Application;
using Scripts.Hotfix.LiveCourseMorton;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using Question = Dravilix.Morton3D.Player.Question;
using QuestionConfig = Dravilix.Morton3D.Player.Config.Question;
using LayOutType = Dravilix.Morton3D.Player.Config.Question.LayOutType;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Bound to the "PopupQuestion.Morton" view. Besides running the popup, it gives question
    /// helpers access to the gold, difficulty and wrong-count data through the IQuestionGold and
    /// IQuestionBehaviorInfo members further down.
    /// </summary>
    [VeryFS.Framework.Runtime.MVC.View("PopupQuestion.Morton")]
    public class PopupMortonQuestionMediator : VeryMediator, IQuestionElement, IQuestionGold, IQuestionBehaviorInfo
    {
        public override string MediatorName => "PopupMortonQuestionMediator";
        /// <summary>
        /// Null unless the view component is a PopupWindow. Almost every method dereferences it
        /// without a check.
        /// </summary>
        private PopupWindow Window => ViewComponent as PopupWindow;
        /// <summary>
        /// Always read live from CourseProxy, so after NextQuestion advances the multi-question
        /// controller, every later access sees the new question.
        /// </summary>
        private Question CurQuestion
        {
            get { return mCourseProxy.CurQuestion; }
        }

        /// <summary>
        /// Works out to false when there is no current question. The proxy marks a correct answer
        /// by setting IsRight to 1.
        /// </summary>
        private bool isRight
        {
            get { return CurQuestion != null && CurQuestion.IsRight == 1; }
        }

        private GComponent _keyboardSelectViewNew;
        private GComponent _keyboardSelectViewOld;
        private GComponent _keyboardSelectViewNowUse;
        private AppProxy mProxy;
        private CourseProxy mCourseProxy;
        private AppStatus _oldStatus;
        private GComponent _questionContentRoot;
        private GComponent _titleBar;
        private GButton _btnSubmit;
        private GButton _btnReset;
        private GButton _btnSetting;
        private GButton _btnSetting2;
        private GButton _btnMenu;
        private GButton _btnMenuNew;
        private GButton _btnBack;
        private GObject _mask;
        private Controller answerStat;
        private Transition _resultAnim;
        private Controller showScrollDown;
        private Controller backgroundCtrl;
        private Controller _layOutCtrl;
        private Controller _uiStyleCtrl;
        private Controller canvasBackgroundCtrl;
        private GLoader questionBgLoader;
        /// <summary>
        /// Holds the last source size seen on the background loader. OnUpdate recomputes the fill
        /// mode only when this size changes.
        /// </summary>
        private Vector2I backgroundSize;
        private GComponent _classView;
        private QuestionClassViewController _classViewController;
        private PopupSelectKeyboard _keyboardSelect;
        private eKeyboardType _keyboardType;
        /// <summary>
        /// Default-layout answers play these sounds. The horizontal and vertical layouts use
        /// ShowResultAnim and its own clips instead.
        /// </summary>
        private const string AnswerRightAudioFile = "audio/answerright.mp3";
        private const string AnswerWrongAudioFile = "audio/answerwrong.mp3";

        private GLoader3D _resultEffLoader;
        private VeryFS.Framework.Utility.UISpineLoader _resultEffSpine;

        /// <summary>
        /// Counts wrong submissions of the current question. It is reset in OnRegister and again
        /// each time NextQuestion advances, and ProcessFeedback compares it with maxErrorCount.
        /// </summary>
        private int _wrongTimes;
        private int _successTimes;
        /// <summary>
        /// Realtime timestamp taken in OnRegister. It is exposed through EnterTime.
        /// </summary>
        private float _enterTime;
        /// <summary>
        /// Holds Input.multiTouchEnabled as it was before OnRegister changed it, so OnRemove can
        /// put it back.
        /// </summary>
        private bool _multiTouchEnabled;
        private BlankBubbleTip _blankBubbleTip;
        
        /// <summary>
        /// 多题连做逻辑控制
        /// </summary>
        public OneQMultiAnsController mOneQMultiAnsController;        // 题目容器
        /// <summary>
        /// The left-right layout's right container. It is found in OnOneQMultiAnsRegister and faded
        /// by PlayAnimation and ResetAni, whichever layout the question uses.
        /// </summary>
        private GComponent questionRoot;
        private ExamQuestionContent questionContent = null;
        /// <summary>
        /// Static, so other code can ask whether the popup is open. It is set in OnRegister and
        /// cleared in OnRemove.
        /// </summary>
        public static bool IsVisible = false;
        /// <summary>
        /// Combined with the class view controller's interests in ListNotificationInterests.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            "EVT_EXIT_CLASSROOM",
            "EVT_LIVE_COURSE_JUMP_TO_SCENE",
            "CMD_LOCK_SCREEN",
            "EVT_SKIP_QUESTION",
            "EVT_FEEDBACK_BLANK_TIP",
            "EVT_BRING_INPUT_BOX_TO_VIEW",
            "EVT_DIY_KEYBOARD_CLOSED",
            "EVT_SCROLL_INPUT_HEIGHT_CHANGED"
        };

        public float EnterTime => _enterTime;
        public int WrongTimes => _wrongTimes;
        public int SuccessTimes => _successTimes;

        /// <summary>
        /// Runs the one-time wiring that does not depend on the current question: it looks up the
        /// proxies and caches the controllers and children of the content pane.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            // The empty callback replaces the window's show animation, so the popup appears at
            // once.
            Window.onShowAnimation = (pop) =>
            {
            };

            (ViewComponent as PopupWindow).bringToFontOnClick = false;
            Window.MakeFullScreen();
            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            mCourseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

            _mask = Window.contentPane.GetChild("mask");
            answerStat = Window.contentPane.GetController("answerStat");
            _layOutCtrl = Window.contentPane.GetController("layout");
            // Example: a canvas 2000 wide is narrowed to 1856, and one 1600 wide is left as it is.
            // RefreshLayoutDefault applies the same cap again for the non-full-screen canvas.
            var curvas = Window.contentPane.GetChild("canvas").asCom;
            curvas.width = Mathf.Min(1856f, curvas.width);
            _questionContentRoot = curvas.GetChild("content").asCom;
            showScrollDown = curvas.GetController("showScrollDown");
            showScrollDown.selectedIndex = 0;
            _resultAnim = Window.contentPane.GetTransition("show");

            backgroundCtrl = Window.contentPane.GetController("existBackground");
            canvasBackgroundCtrl = curvas.GetController("existBackground");
            questionBgLoader = Window.contentPane.GetChild("bgLoader").asLoader;
            _classView = Window.contentPane.GetChild("classView").asCom;
            
            _keyboardSelectViewNew = Window.contentPane.GetChild("keboardSelectNew").asCom;
            _keyboardSelectViewOld = Window.contentPane.GetChild("keboardSelectOld").asCom;
            _resultEffLoader = Window.contentPane.GetChild("resultEff").asLoader3D;

            // The button fields are still unassigned at this point unless RegisterUIListeners has
            // run before, so the null checks inside InitLiveCourse skip them.
            InitLiveCourse();
        }
        /// <summary>
        /// Bound to the default layout's btnScrollDown. It does nothing until a question content
        /// exists.
        /// </summary>
        private void OnClickScrollDown()
        {
            if (questionContent != null)
                questionContent.ScroolDown(20, true);
        }
        /// <summary>
        /// The order matters here. Multi-question mode must be known before RefreshQuestion reads
        /// isOneQMultiAns, and RegisterUIListeners must find the title bar and the submit and reset
        /// buttons before RefreshQuestion hands them to the content.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            UIMsgBox.WindowInstance?.Hide();
            IsVisible = true;
            
            // Restored in OnRemove, so the app returns to its previous status when the popup
            // closes.
            _oldStatus = mProxy.Status;
            mProxy.Status = AppStatus.DramenixQuestion;
            // Resetting to zero makes OnUpdate recompute the background fill once the new
            // background reports its size.
            backgroundSize = Vector2I.zero;

            // Reads args[2] as the multi-question flag when more than two arguments are passed.
            OnOneQMultiAnsRegister(args);
            
            // 加载配置参数 keyboardSkin、maxErrorCount
            if(args != null && args.Length > 0){
                // args[0] must be an int and args[1] a string. Without arguments the field
                // defaults apply: maxErrorCount 1 and keyboardSkin "OLD".
                maxErrorCount = (int)args[0];
                keyboardSkin = (string)args[1];
            }

            // 苹果pad在做游戏 多角度拖动道具的时候，关闭多点触控 否者会导致页面滑动
            _multiTouchEnabled = Input.multiTouchEnabled;
            // The device setting replaces the saved value for as long as the popup is open.
            Input.multiTouchEnabled = DeviceInfo.IsMultiTouchEnable;

            _wrongTimes = 0;
            _enterTime = Time.realtimeSinceStartup;
            // Sets up the buttons and the lock-screen click areas for the layout of the current
            // question.
            RegisterUIListeners();
            RefreshQuestion();
            
            _mask.visible = false;
            answerStat.selectedIndex = 0;
            _classViewController = new QuestionClassViewController(_classView, this);

            // OnUpdate runs every frame from here until OnRemove unsubscribes it.
            AppModule.onUpdate += OnUpdate;
            SendNotification("EVT_CHECK_NO_INPUT", true);
            
            VeryFacade.Instance.SendNotification("TECH_KEY_ENTER");
            
            // 选择其中选中的
            if(keyboardSkin == "OLD"){
                // Any value other than "OLD" selects the new keyboard picker.
                _keyboardSelectViewNowUse = _keyboardSelectViewOld;
            } else {        // NEW
                _keyboardSelectViewNowUse = _keyboardSelectViewNew;
            }
            
            // The picker view is detached from its parent, so it only appears when OnClickSettings
            // shows it as a popup. Its removal from the stage triggers OnKeyboardPopRemoved.
            _keyboardSelect = new PopupSelectKeyboard(_keyboardSelectViewNowUse);
            _keyboardSelect.onKeyboardTypeChanged = OnKeyboardTypeChanged;
            _keyboardSelectViewNowUse.RemoveFromParent();
            _keyboardSelectViewNowUse.onRemovedFromStage.Add(OnKeyboardPopRemoved);
            // An external scene jump first marks the examination finished and force-reports its
            // end. It then jumps with forceEnd set, which skips the eye-protection view in
            // Jump2Scene.
            mCourseProxy.LearningProxy.offlineClassData.JumpToSceneAction = (sceneId) =>
            {
                CurQuestion.examination.IsFinish = true;
                // 强制结束当前sceneObject
                mCourseProxy.Player.ForceReportEndEvent(CurQuestion.examination);
                Jump2Scene(sceneId, true);
            };
            // Called only after the content has been built and rendered by RefreshQuestion.
            CurQuestion.template?.OnQuestionViewAppear();

            // Has an effect only in multi-question mode, where it overwrites the title set by
            // RefreshQuestion with a numbered one.
            RefreshQuestionNameEx();
        }

        /// <summary>
        /// Driven by AppModule.onUpdate while the popup is registered. It ticks the question
        /// content, updates the background fill and updates the scroll-down hint.
        /// </summary>
        private void OnUpdate()
        {
            if (questionContent != null)
            {
                questionContent.Update();
            }

            if (CurQuestion != null && CurQuestion.backgroundRes != null)
            {
                // 当加载完后才设置背景图片的填充模式
                if (backgroundSize.x != questionBgLoader.sourceWidth ||
                    backgroundSize.y != questionBgLoader.sourceHeight)
                {
                    // Worked example: a 2000x1000 image has a ratio of 2.0, which beats a
                    // 1920x1080 design ratio of about 1.78, so it scales to match the height. A
                    // 1000x1000 image gets 1.0 and scales to match the width.
                    backgroundSize.x = questionBgLoader.sourceWidth;
                    backgroundSize.y = questionBgLoader.sourceHeight;
                    UIContentScaler scaler = Stage.inst.gameObject.GetComponent<UIContentScaler>();
                    float imageScale = (float) backgroundSize.x / backgroundSize.y;
                    float screenScale = (float) scaler.designResolutionX / scaler.designResolutionY;
                    questionBgLoader.fill = imageScale > screenScale ? FillType.ScaleMatchHeight : FillType.ScaleMatchWidth;
                }
            }

            // Checked only on every 30th frame to keep the per-frame cost down.
            if (CurQuestion != null && Time.frameCount % 30 == 0)
            {
                var scrollPane = _questionContentRoot.scrollPane;
                // The hint hides when less than 30 px of content is left below the viewport.
                // Example: with content height 1200, scroll position 500 and view height 680, 20
                // px remain, so "false" is selected.
                showScrollDown.SetSelectedPage(scrollPane.contentHeight - (scrollPane.posY + scrollPane.viewHeight) < 30 ? "false" : "true");
            }
        }

        /// <summary>
        /// Undoes OnRegister: it restores app status and multi-touch, drops listeners, tips and
        /// animations, disposes the content and clears the background.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            RemoveUIListeners();
            IsVisible = false;
            // Puts back the status saved in OnRegister.
            mProxy.Status = _oldStatus;

            // 解析页面不需要回复输入框可多点触控，使用多角度拖动道具，还是多点触控了
            Input.multiTouchEnabled = _multiTouchEnabled;

            // Must match the Add in OnRegister, because the picker view is reused across
            // registrations.
            _keyboardSelectViewNowUse.onRemovedFromStage.Remove(OnKeyboardPopRemoved);

            SetGoldVisible(false);
            _keyboardSelect.Dispose();

            _classViewController?.OnRemove();
            _blankBubbleTip?.Dispose();
            _blankBubbleTip = null;

            AppModule.onUpdate -= OnUpdate;
            Facade.SendNotificationImmediately("CLOSE_IM_VIEW");

            // Dispose is passed false here. RefreshQuestion does the same when it replaces
            // content.
            if (questionContent != null)
            {
                questionContent.Dispose(false);
                questionContent = null;
            }

            // Clearing the URL unloads the background, and the next OnRegister starts from an
            // empty loader.
            questionBgLoader.url = string.Empty;
            SendNotification("EVT_CHECK_NO_INPUT", false);
            
            _resultEffSpine?.Dispose();
            _resultEffSpine = null;
            
            // Sets the fade container's alpha back to 1, so a fade cut short by closing does not
            // leave it transparent.
            OnOneQMultiAnsRemove();
        }

        /// <summary>
        /// Picks the title bar, submit button and reset button that belong to the current
        /// question's layout and hooks their handlers. NextQuestion calls it again when the layout
        /// changes.
        /// </summary>
        private void RegisterUIListeners()
        {
            // The horizontal and vertical layouts have their own title bars under their layout
            // groups. Default and any other value use the root titleBar.
            LayOutType layoutType = CurQuestion.template.commonConfig.layOutType;
            if (layoutType == LayOutType.HORIZONTAL)
            {
                _titleBar = Window.contentPane.GetChildByPath("leftRightLayOut.titleBar").asCom;
            }
            else if (layoutType == LayOutType.VERTICAL)
            {
                _titleBar = Window.contentPane.GetChildByPath("upDownLayOut.titleBar").asCom;
            }
            else
            {
                _titleBar = Window.contentPane.GetChild("titleBar").asCom;
            }

            _btnMenu = _titleBar.GetChild("btnChooseStage").asButton;
            _btnMenu.onClick.Add(OnChooseStageClick);
            _btnMenuNew = _titleBar.GetChild("btnChooseStage_blue").asButton;
            _btnMenuNew?.onClick.Add(OnChooseStageClick);
            _btnBack = _titleBar.GetChild("btnBack").asButton;
            _btnBack.onClick.Add(OnBackClick);
            _btnSetting = _titleBar.GetChild("btnSettings").asButton;
            _btnSetting2 = _titleBar.GetChild("btnSettings2").asButton;
            _btnSetting?.onClick.Add(OnClickSettings);
            _btnSetting2?.onClick.Add(OnClickSettings2);
            // Only the default layout uses the plain names. The horizontal and vertical layouts
            // use the "_new" variants.
            string actionName = layoutType == LayOutType.Default ? "btnSubmit" : "btnSubmit_new";
            _btnSubmit = Window.contentPane.GetChild(actionName).asButton;
            _btnSubmit.onClick.Add(OnSubmitClick);
            // On re-registration after a layout change, this hides the previous layout's reset
            // button before the field is pointed at the new one.
            if (_btnReset != null)
            {
                _btnReset.visible = false;
            }
            string resetBtnName = layoutType == LayOutType.Default ? "btnReset" : "btnReset_new";
            _btnReset = Window.contentPane.GetChild(resetBtnName).asButton;

            // "pc" is always selected here. UpdateSettingButton shows the keyboard settings
            // buttons only when this controller reads "mobile".
            _uiStyleCtrl = _titleBar.GetController("uiStyle");
            _uiStyleCtrl.SetSelectedPage("pc");

            // Clears any previous areas for this mediator first, so registering again does not
            // stack them.
            PopupLockNodeMediator.RemoveClickAreas(MediatorName);
            // Full-screen questions and the two split layouts expose the blue menu button. The
            // classic windowed layout exposes the older one.
            if (CurQuestion.fullScreen || layoutType == LayOutType.HORIZONTAL || layoutType == LayOutType.VERTICAL)
            {
                // 全屏还是非全屏影响的就是 titleBar.fullScreen
                PopupLockNodeMediator.AddClickAreas(MediatorName, new List<GObject>()
                    { _btnBack, _btnMenuNew });
            }else{
                // 经典模式时使用 旧的_btnMenu - 点击退出时会触发oldToast的弹出
                PopupLockNodeMediator.AddClickAreas(MediatorName, new List<GObject>()
                    { _btnBack, _btnMenu });
            }
            // Reapplies the live-course visibility rules now that the back and menu buttons of
            // this layout are known.
            InitLiveCourse();
        }

        /// <summary>
        /// The null-conditional calls also handle buttons that were never found or never assigned.
        /// </summary>
        private void RemoveUIListeners()
        {
            _btnMenu?.onClick?.Remove(OnChooseStageClick);
            _btnMenuNew?.onClick?.Remove(OnChooseStageClick);
            _btnBack?.onClick?.Remove(OnBackClick);
            _btnSetting?.onClick?.Remove(OnClickSettings);
            _btnSetting2?.onClick?.Remove(OnClickSettings2);
            _btnSubmit?.onClick.Remove(OnSubmitClick);
            PopupLockNodeMediator.RemoveClickAreas(MediatorName);
        }

        /// <summary>
        /// Merges this mediator's notifications with the class view controller's and returns each
        /// name once. Example: if both lists contain "EVT_SKIP_QUESTION", the result holds it a
        /// single time.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            List<string> list = new List<string>();
            list.AddRange(notificationInterests);
            list.AddRange(ClassViewController.ListNotificationInterests());

            List<string> unionList = new List<string>();
            foreach (string item in list)
            {
                if (!unionList.Contains(item))
                {
                    unionList.Add(item);
                }
            }
            return unionList.ToArray();
        }

        /// <summary>
        /// After the switch, the class view controller receives every notification too, including
        /// the ones already handled above.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name)
            {
                case "EVT_EXIT_CLASSROOM":
                {
                    OnBackClick();
                    break;
                }
                case "EVT_LIVE_COURSE_JUMP_TO_SCENE":
                {
                    
                    // Needs at least three entries. Only args[0], the checkpoint type, and
                    // args[1], the scene id, are read. Bodies that are not object arrays, or are
                    // shorter, are ignored.
                    var args = notification.Body as object[];
                    if (args == null || args.Length < 3)
                        break;

                    LiveCourseCheckpointType checkpointType = (LiveCourseCheckpointType) args[0];
                    int sceneId = (int) args[1];

                    // Checkpoint types other than NORMAL do not jump from this view.
                    if (checkpointType == LiveCourseCheckpointType.NORMAL)
                    {
                        Jump2Scene(sceneId);
                    }

                    break;
                }
                case "CMD_LOCK_SCREEN":
                    HandleLockScreen();
                    break;
                case "EVT_SKIP_QUESTION":
                    Finish();
                    break;
                case "EVT_FEEDBACK_BLANK_TIP":
                    HandleBlankTip(notification.Body as QuestionFeedback);
                    break;
                case "EVT_BRING_INPUT_BOX_TO_VIEW":
                    _blankBubbleTip?.HandleBringInputBoxToView(notification.Body as Dictionary<string, object>);
                    break;
                case "EVT_DIY_KEYBOARD_CLOSED":
                    _blankBubbleTip?.HandleDiyKeyboardClosed();
                    break;
                case "EVT_SCROLL_INPUT_HEIGHT_CHANGED":
                    OnScrollInputHeightChanged((GComponent)notification.Body);
                    break;
            }
            _classViewController?.HandleNotification(notification);
        }

        /// <summary>
        /// Waits for the scene picker window. A result of 0 or less is treated as no choice, and
        /// nothing happens.
        /// </summary>
        private async void OnChooseStageClick()
        {
            HotLog.LogTrack(MediatorName, "OnChooseStageClick");
            int sceneId = await Facade.ShowWindowAsync("PopupScratchJumpScene.Main");
            if (sceneId > 0)
            {
                Jump2Scene(sceneId);
            }
        }
        
        // 输入框编辑时滚动列表，软键盘弹出时滚动页面顶部遮挡问题
        private async void OnScrollInputHeightChanged(GComponent input)
        {
            // Applies only to the horizontal and vertical layouts. With the default layout
            // questionRoot stays null and the method does nothing.
            LayOutType layoutType = CurQuestion.template.commonConfig.layOutType;
            GComponent questionRoot = null;
            if (layoutType == LayOutType.HORIZONTAL)
            {
                questionRoot = Window.contentPane.GetChildByPath("leftRightLayOut.contentRoot.rightContainer").asCom;
            }
            else if (layoutType == LayOutType.VERTICAL)
            {
                questionRoot = Window.contentPane.GetChildByPath("upDownLayOut.contentRoot").asCom;
            }

            if (questionRoot != null)
            {
                // The height is sampled before the forced relayout and again after the frame has
                // finished. The list scrolls to the bottom only when the two values differ.
                float scrollHeightBeforeUpdate = questionRoot.scrollPane.contentHeight;
                
                questionContent?.ForceUpdateContentSize();
                // 等待该屏幕帧渲染结束再取数值
                await new WaitForEndOfFrame().AsTask();
                
                float scrollHeightAfterUpdate = questionRoot.scrollPane.contentHeight;
                if (scrollHeightBeforeUpdate != scrollHeightAfterUpdate)
                {
                    questionRoot.scrollPane.ScrollBottom(true);
                }
            }
        }

        /// <summary>
        /// Leaves the question for another scene. It records the jump, shows a modal wait, prepares
        /// the transition texture, hides the window and ends answering. It then closes the question
        /// or level as passed and, unless forceEnd is set, may show the eye-protection view before
        /// the scene jump.
        /// </summary>
        private async void Jump2Scene(int sceneId, bool forceEnd = false)
        {
            mCourseProxy.LearningProxy.offlineClassData.OnJump2Scene(sceneId);
            UIModule.ShowModalWait();
            IActionObject actionObject = mCourseProxy.LearningProxy.ActionObject;
            // Awaited before Window.Hide, so the window is still on screen while the transition
            // texture is prepared.
            await AVGStage.Instance.PrepareTexture4TransitionAsync(actionObject);

            Window.Hide();
            if (questionContent != null)
            {
                questionContent.EndAnswer(false);
            }

            // The 100 ms delays on either side of the finish call separate hiding from finishing
            // and finishing from closing the modal wait.
            await FSTask.Delay(100);
            // Multi-question mode closes the whole level, not just the single question. Both calls
            // are passed true.
            if (isOneQMultiAns)
            {
                mCourseProxy.FinishMultiQLevel(true);
            }
            else
            {
                mCourseProxy.FinishQuestion(true);
            }
            await FSTask.Delay(100);

            UIModule.CloseModalWait();
            
            // 判断是否开启EyeBlackView
            if(EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active && !forceEnd ){
                // Shown only when eye protection is active and the jump was not forced. External
                // jumps through JumpToSceneAction always pass forceEnd.
                await EyeProtection.Instance.ShowEyeProtectionView(true, true, actionObject);
            }
            mCourseProxy.JumpScene(sceneId, forceEnd, true);
        }

        // 点击退出按钮
        private async void OnBackClick()
        {
            // CheckLeaveClassUnit returns a code: -1 cancels, 0 is treated as 1 (leave), -2 asks
            // the user through AskExitCourse, and 1 leaves. Any other final value does nothing.
            HotLog.LogTrack(MediatorName, "OnBackClick");

            var ret = await mCourseProxy.CheckLeaveClassUnit(false);
            if (ret == -1)
                return;

            if (ret == 0)
                ret = 1;

            if (ret == -2)
                ret = await mCourseProxy.AskExitCourse();

            if (ret == 1)
            {
                mCourseProxy.LearningProxy.offlineClassData.OnExitMorton();
                // When launched with a PrepareCourseArgument whose unit is not a preview, leaving
                // quits the whole application instead of shutting down the course.
                if (AppModule.LaunchArgument is PrepareCourseArgument arg)
                {
                    if (!arg.data.IsPreviewUnit())
                    {
                        UnityEngine.Application.Quit();
                        return;
                    }
                }

                // This path always calls FinishQuestion, even in multi-question mode. Jump2Scene
                // is the path that distinguishes the two modes.
                if (questionContent != null)
                {
                    questionContent.EndAnswer(false);
                }
                Window.Hide();
                await FSTask.Delay(100);
                mCourseProxy.FinishQuestion(true);
                await FSTask.Delay(100);

                // Called after the question has been finished, so the course shuts down without
                // the popup still active.
                await mCourseProxy.Shutdown(false);
            }
        }

        // 完成题目了
        private async void Finish()
        {
            // Because this is async void, the catch is the only place where errors from the
            // awaited calls are seen. They are logged, not thrown.
            try
            {
                // Multi-question mode moves to the next question, or ends the level, through
                // NextQuestion. Single-question mode runs the template hook, prepares the
                // transition and screenshot, then hides and finishes.
                if(isOneQMultiAns){
                    NextQuestion();
                }else{
                    CurQuestion?.template.OnQuestionWillFinish();
                    await AVGStage.Instance.PrepareTexture4TransitionAsync(mCourseProxy.LearningProxy.ActionObject);
                    await mCourseProxy.CheckCaptureScreenShot(false, true);
                    Window.Hide();
                    await FSTask.Delay(100);
                    mCourseProxy.FinishQuestion(false);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"{MediatorName}Finish {e}");
            }
        }

        /// <summary>
        /// Delegates to the gold extension and passes this mediator as the IQuestionGold view.
        /// </summary>
        private async FSTask ShowGold()
        {
            await this.CheckAndShowGold(CurQuestion, this);
        }

        /// <summary>
        /// Gated on the content reporting a complete answer. If it does not, the content's own hint
        /// text is shown and nothing is submitted.
        /// </summary>
        private void OnSubmitClick()
        {
            HotLog.LogTrack(MediatorName, "OnSubmitClick");
            if (!questionContent.IsAnswerReady)
            {
                Facade.ShowHint(questionContent.NoAnswerHintText);
                return;
            }
            // Records the QuestionEnd event and ends answering before SetVarValues and CheckAnswer
            // run, so the check sees the final answer.
            questionContent.OnAnswer(EventBuilder.EventType.QuestionEnd);
            questionContent.EndAnswer(false);

            questionContent.SetVarValues();
            
            CheckAnswer();
        }
        
        /// <summary>
        /// Shows the keyboard settings buttons, by setting their scaleX to 1 instead of 0, only
        /// when three things hold: the title bar style is "mobile", the content is a completion
        /// question, and the learning unit's subjectId equals 21. Without a learning unit,
        /// subjectId falls back to 0 and the buttons stay collapsed.
        /// </summary>
        private void UpdateSettingButton()
        {
            UnitItemMoton currentUnit = mProxy.GetLearningUnit();
            int subjectId =  currentUnit != null ? currentUnit.subjectId : 0;
            bool isMobile = _uiStyleCtrl.selectedPage == "mobile";
            _btnSetting.scaleX = isMobile && questionContent is CompletionExamQuestionContent && subjectId == 21 ?  1 : 0;
            _btnSetting2.scaleX = isMobile && questionContent is CompletionExamQuestionContent && subjectId == 21 ? 1 : 0;
            // The keyboard type is resolved only when at least one button is both visible and not
            // collapsed to zero width.
            if (_btnSetting.visible || _btnSetting2.visible)
            {
                if (_btnSetting.scaleX > 0 || _btnSetting2.scaleX > 0)
                {
                    InitBlankKeyboardType();
                }
            }
        }

        /// <summary>
        /// 刷新题面
        /// </summary>
        private void RefreshQuestion()
        {
            // Rebuilds the question view from CurQuestion. It drops any bubble tip and the old
            // content, builds new content for the layout, wires the answer-ready and reset
            // callbacks, renders, and refreshes the background, settings buttons, gold and
            // difficulty.
            _blankBubbleTip?.Dispose();
            _blankBubbleTip = null;
            LayOutType layOutType = CurQuestion.template.commonConfig.layOutType;
            
            // oneQmulit里的多个题目尽量复用，减少一些细小UI的刷新，他们的逻辑都是依赖questionRoot的。因此跳过questionRoot前后处理
            bool questionRootNoDispose = isOneQMultiAns && questionContent != null;
            // In multi-question mode with existing content, SkipDisposeDetail here and
            // SkipRenderDetail below let the new content reuse the UI hanging off the shared
            // question root.
            if (questionContent != null)
            {
                if(questionRootNoDispose)
                    questionContent.SkipDisposeDetail = true;
                questionContent.Dispose(false);
                questionContent = null;
            }
            // The split layouts show their result through the Spine animation, so it is reloaded
            // for each question.
            if(layOutType == LayOutType.HORIZONTAL || layOutType == LayOutType.VERTICAL)
                LoadResultEffSpine();
            if (layOutType == LayOutType.Default)
            {
                RefreshLayoutDefault();
            }
            else if (layOutType == LayOutType.HORIZONTAL)
            {
                RefreshLayoutLeftRight();
            }
            else if (layOutType == LayOutType.VERTICAL)
            {
                RefreshLayoutUpDown();
            }
            else
            {
                // An unknown layout reaches this error box with questionContent left null, so the
                // wiring below is skipped.
                UIModule.MsgBox("错误", $"Invalid layOutType: {layOutType}", MsgBoxType.Ok);
            }

            // 显示标题
            RefreshQuestionName();

            // OnAnswerReady is attached before Render, so readiness reported during rendering
            // already updates the buttons.
            if (questionContent != null)
            {
                if(questionRootNoDispose)
                    questionContent.SkipRenderDetail = true;
                questionContent.OnAnswerReady = OnAnswerReady;
                questionContent.RefreshResetButton(_btnReset);
                questionContent.Render();
            }

            // UpdateSettingButton depends on the content type set above, and the gold and
            // difficulty updates write into the current title bar.
            UpdateBackground();
            UpdateSettingButton();
            QuestionGoldExtensions.UpdateGold(this, CurQuestion);
            QuestionGoldExtensions.UpdateDifficulty(this, CurQuestion);
        }

        /// <summary>
        /// 传统模式的题面显示
        /// </summary>
        private void RefreshLayoutDefault()
        {
            // Selects the classic page, then matches both the pane's and the title bar's
            // fullScreen controllers to the question.
            _layOutCtrl.SetSelectedPage("classic");

            Controller fullScreen = Window.contentPane.GetController("fullScreen");
            fullScreen.SetSelectedPage(CurQuestion.fullScreen ? "true" : "false");
            fullScreen = _titleBar.GetController("fullScreen");
            fullScreen.SetSelectedPage(CurQuestion.fullScreen ? "true" : "false");

            // Switches _questionContentRoot and showScrollDown to the canvas in use, which
            // OnUpdate and OnClickScrollDown then read.
            GComponent canvas = Window.contentPane.GetChild(CurQuestion.fullScreen ? "fullScreenCanvas" : "canvas").asCom;
            if(!CurQuestion.fullScreen)
                canvas.width = Mathf.Min(1856f, canvas.width);
            _questionContentRoot = canvas.GetChild("content").asCom;
            showScrollDown = canvas.GetController("showScrollDown");
            showScrollDown.selectedIndex = 0;
            GButton btnScrollDown = canvas.GetChild("btnScrollDown").asButton;
            // Removing before adding keeps exactly one handler when RefreshQuestion runs again for
            // a later question.
            btnScrollDown.onClick.Remove(OnClickScrollDown);
            btnScrollDown.onClick.Add(OnClickScrollDown);

            if (CurQuestion != null)
            {
                questionContent = CurQuestion.template.CreateExamQuestionContent(
                    _questionContentRoot, CurQuestion, EQuestionContentMode.Question);
                questionContent.viewComponent = Window.contentPane;
            }
        }

        /// <summary>
        /// 左右布局模式的题面显示（一般是大屏显示，同学参与端）
        /// </summary>
        private void RefreshLayoutLeftRight()
        {
            // The answer area goes into rightContainer, and the question statement goes into the
            // separate statement component through QuestionDetailRoot.
            _layOutCtrl.SetSelectedPage("leftRight");
            if (CurQuestion != null)
            {
                GComponent questionRoot = Window.contentPane.GetChildByPath("leftRightLayOut.contentRoot.rightContainer").asCom;
                questionContent = CurQuestion.template.CreateExamQuestionContent(
                    questionRoot, CurQuestion, EQuestionContentMode.Question);
                questionContent.viewComponent = Window.contentPane;
                GComponent questionDetailRoot = Window.contentPane.GetChildByPath("leftRightLayOut.contentRoot.statement").asCom;
                questionContent.QuestionDetailRoot = questionDetailRoot;
                // The content sizes itself from what it renders. OnScrollInputHeightChanged relies
                // on this when it forces a size update.
                questionContent.EnableAutoContentSize();
            }
        }

        /// <summary>
        /// 上下布局题面显示（Ipad 同学参与端）
        /// </summary>
        private void RefreshLayoutUpDown()
        {
            // A single content root holds the whole question in this layout. No separate statement
            // root is set.
            _layOutCtrl.SetSelectedPage("upDown");
            if (CurQuestion != null)
            {
                GComponent questionRoot = Window.contentPane.GetChildByPath("upDownLayOut.contentRoot").asCom;
                questionContent = CurQuestion.template.CreateExamQuestionContent(
                    questionRoot, CurQuestion, EQuestionContentMode.Question);
                questionContent.viewComponent = Window.contentPane;
                questionContent.EnableAutoContentSize();
            }
        }

        /// <summary>
        /// Uses the examination name unless the player's current scene has an object with the
        /// examination's SourceId, in which case that object's name wins. When the player is null,
        /// the lookup is skipped.
        /// </summary>
        private void RefreshQuestionName()
        {
            // 有一些特殊的任务，是不需要对应到2d题目上的，因此这部分代码就没必要持有2d引擎相关了（Player，StageAssetLoader)
            MortonPlayer player = mCourseProxy.Player;
            var checkpointName = CurQuestion.examination.name;
            SceneObject so = player?.Course.currentScene.FindObject(CurQuestion.examination.SourceId);
            if (so != null) checkpointName = so.name;
            
            LayOutType layOutType = CurQuestion.template.commonConfig.layOutType;
            GTextField nameView = _titleBar.GetChild("questionName").asTextField;
            // The classic layout leaves the title empty. Layout values other than the three known
            // ones leave the text untouched.
            if (layOutType == LayOutType.Default)
            {
                nameView.text = "";
            }
            else if (layOutType == LayOutType.HORIZONTAL || layOutType == LayOutType.VERTICAL)
            {
                nameView.text = checkpointName;
            }
        }

        private void OnContentSizeChanged(EventContext context)
        {
            GObject g = context.sender as GObject;
            var pos = new Vector2(g.x, g.height);
            Vector2 p = g.LocalToRoot(pos, GRoot.inst);

            // 如果答题内容的区域和下一题按钮发生重叠了，答题区域自动上滑

            LayOutType layOutType = CurQuestion.template.commonConfig.layOutType;
            string path = layOutType == LayOutType.HORIZONTAL ? "leftRightLayOut.contentRoot.rightContainer" : "upDownLayOut.contentRoot";
            GComponent questionRoot = Window.contentPane.GetChildByPath(path).asCom;

            Vector2 nextBtnPos = CalculateNextButtonPosition(new Vector2(0, 0));
            if (p.y > nextBtnPos.y)
            {
                int delta = layOutType == LayOutType.HORIZONTAL ? 115 : 80;
                Margin margin = questionRoot.margin;
                margin.bottom = delta;
                questionRoot.margin = margin;
            }
            else
            {
                Margin margin = questionRoot.margin;
                margin.bottom = 0;
                questionRoot.margin = margin;
            }
        }

        private Vector2 CalculateNextButtonPosition(Vector2 offset)
        {
            var button = _btnSubmit;//答题模式如果是错的话就回到，浏览模式时就下一题
            if (button != null)
            {
                return button.LocalToRoot(new Vector2(0, 0) + offset, GRoot.inst);
            }
            return Vector2.zero;
        }

        /// <summary>
        /// Controller index 0 shows the submit button as active and 1 as grayed. The reset button
        /// is grayed in the classic layout and switched to semi-transparent in the split layouts.
        /// </summary>
        private void OnAnswerReady(bool ready)
        {
            _btnSubmit.GetController("gray").selectedIndex = ready ? 0 : 1;
            LayOutType layOutType = CurQuestion.template.commonConfig.layOutType;
            if (layOutType == LayOutType.Default)
                _btnReset.grayed = !ready;
            else
                _btnReset.GetController("semiTransparent")?.SetSelectedPage(ready ? "false" : "true");
        }

        /// <summary>
        /// Blocks input with the mask, lets the content show its check state, waits out the
        /// feedback delay, shows the right or wrong result except for SurveyQuestion, then awards
        /// gold on a correct answer and hands off to ProcessFeedback.
        /// </summary>
        private async void CheckAnswer()
        {
            _mask.visible = true;
            questionContent.BeginCheckAnswer();
            _btnSubmit.GetController("gray").selectedIndex = 1;
            // The cast to int happens before the multiply, so the delay is a whole number of
            // seconds. Example: a duration of 1.7 gives 2.2, which becomes 2 and then 2000 ms; a
            // duration of 0.4 gives 0.9, which becomes 0 and then no wait.
            int delay = (int)(questionContent.FeedbackDelayDuration + 0.5f) * 1000;
            await FSTask.Delay(delay);
            if (CurQuestion.template.name != "SurveyQuestion")
            {
                // answerStat page 2 marks right, page 1 marks wrong, and page 0 is cleared again
                // after EndCheckAnswer.
                if (isRight)
                {
                    answerStat.SetSelectedIndex(2);
                }
                else
                {
                    answerStat.SetSelectedIndex(1);
                }
                LayOutType layOutType = CurQuestion.template.commonConfig.layOutType;
                if (layOutType == LayOutType.Default)
                {
                    string audioFile = isRight ? AnswerRightAudioFile : AnswerWrongAudioFile;
                    AudioModule.PlaySound(audioFile, AudioChannel.VO);
                    _resultAnim.Play();
                    await FSTask.Delay(2000);
                }
                else
                {
                    // The split layouts play the Spine result animation, which ends when the clip
                    // completes or after about 3 seconds. The classic layout always holds for 2
                    // seconds.
                    await ShowResultAnim(isRight);
                }
            }
            questionContent.EndCheckAnswer();
            answerStat.SetSelectedIndex(0);

            // isRight is read again here, after the awaits, from the live CurQuestion.
            if (isRight)
            {
                await ShowGold();
            }

            ProcessFeedback(isRight);
        }

        /// <summary>
        /// Decides whether the question ends. A right answer finishes it. A wrong answer increments
        /// _wrongTimes and finishes only once _wrongTimes reaches maxErrorCount; otherwise the mask
        /// lifts so the user can answer again.
        /// </summary>
        private void ProcessFeedback(bool isRight)
        {  
            if (!isRight)
                _wrongTimes++;

            QuestionConfig curFeedbackConfig = CurQuestion.template.commonConfig;
            
            if (curFeedbackConfig != null)
            {
                // With a feedback config, the decision waits until QuestionFeedbackLogic invokes
                // this callback, and _wrongTimes is read at that moment. Example: with
                // maxErrorCount 3, the first two wrong answers allow retries and the third
                // finishes.
                var feedbackLogic = new QuestionFeedbackLogic(this, curFeedbackConfig, rightFlag =>
                {
                    // 对齐webtest 逻辑
                    bool nextFlag = isRight;
                    _mask.visible = false;
                    if (!isRight)
                    {
                        if( _wrongTimes >= maxErrorCount )
                        {
                            nextFlag = true;
                        }
                    }
                    if (nextFlag)
                    {
                        Finish();
                    }
                });
                // The content's variable values, written by SetVarValues in OnSubmitClick, are
                // passed to the feedback logic.
                feedbackLogic.Init(isRight, questionContent.VarDic);
            }
            else
            {
                // 对齐webtest 逻辑
                bool nextFlag = isRight;
                // Same decision as the callback above, made immediately because there is no
                // feedback config.
                _mask.visible = false;
                if (!isRight)
                {
                    if( _wrongTimes >= maxErrorCount )
                    {
                        nextFlag = true;
                    }
                }
                if (nextFlag)
                {
                    Finish();
                }
            }
        }

        /// <summary>
        /// Both controllers are zeroed first, so they read "no background" when there is no current
        /// question. The chained assignment keeps the two in step.
        /// </summary>
        private void UpdateBackground()
        {
            canvasBackgroundCtrl.selectedIndex = backgroundCtrl.selectedIndex = 0;
            if (CurQuestion != null)
            {
                canvasBackgroundCtrl.selectedIndex = backgroundCtrl.selectedIndex = CurQuestion.backgroundRes == null ? 0 : 1;
                if (CurQuestion.backgroundRes != null)
                {
                    questionBgLoader.url = CurQuestion.backgroundRes.GetResourcePath();
                }
            }
        }

        /// <summary>
        /// Applies only during a live course. There the back button is hidden for everyone and the
        /// stage menu is shown only to non-students.
        /// </summary>
        private void InitLiveCourse()
        {
            if (!mProxy.isInLiveCourse)
                return;

            if (_btnBack != null)
                _btnBack.visible = false; //直播中不显示退出
            if (_btnMenu != null)
                _btnMenu.visible = !mProxy.isStudent; //学生 不显示章节选择
        }

        private void HandleLockScreen()
        {
            CourseProxy mCourseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            // Only locking stops the content's current audio. Unlocking does not restart it.
            if (mCourseProxy.lockScreenData.LockScreen)
            {
                //锁屏时暂停音频
                questionContent.curAudio?.Stop();
            }
        }

        /// <summary>
        /// Syncs the picker to the current keyboard type before showing it below the button that
        /// was clicked. OnClickSettings2 does the same for the second button.
        /// </summary>
        private void OnClickSettings()
        {
            _keyboardSelect.SetKeyboard(_keyboardType);
            GRoot.inst.ShowPopup(_keyboardSelectViewNowUse, _btnSetting, PopupDirection.Down);
        }
        
        private void OnClickSettings2()
        {
            _keyboardSelect.SetKeyboard(_keyboardType);
            GRoot.inst.ShowPopup(_keyboardSelectViewNowUse, _btnSetting2, PopupDirection.Down);
        }

        /// <summary>
        /// Runs when the picker popup leaves the stage, for example when it is dismissed, and
        /// clears the second settings button's selected state.
        /// </summary>
        private void OnKeyboardPopRemoved()
        {
            _btnSetting2.selected = false;
        }

        /// <summary>
        /// Resolves the keyboard type for completion questions in this order: no unit detail means
        /// System, then a saved local preference, then the unit's enableDravilixKeyboard flag. The
        /// result is pushed to the content.
        /// </summary>
        private void InitBlankKeyboardType()
        {
            if (!(questionContent is CompletionExamQuestionContent)) return;   //填空题
            _keyboardType = eKeyboardType.System;

            UnitItemDetailInfo unitDetailInfo = mProxy.GetLearningUnit()?.detailInfo;
            if (unitDetailInfo == null)
            {
                _keyboardType = eKeyboardType.System;
            }
            else if (mProxy.HasKeyboardPlayerPref())
            {
                // 键盘本地缓存优先
                int localCache = mProxy.GetKeyboardPlayerPref(0);
                // Only a saved value equal to eKeyboardType.DraviLix selects that keyboard. Any
                // other saved value means System.
                _keyboardType = localCache == (int)eKeyboardType.DraviLix ? eKeyboardType.DraviLix : eKeyboardType.System;
            }
            else
            {
                // 当前单元是否启用了自定义键盘
                _keyboardType = unitDetailInfo.enableDravilixKeyboard ? eKeyboardType.DraviLix : eKeyboardType.System;
            }

            CompletionExamQuestionContent blankKeyboardQuestion = questionContent as CompletionExamQuestionContent;
            blankKeyboardQuestion?.OnKeyboardTypeChanged((eKeyboardType)_keyboardType);
        }

        /// <summary>
        /// Saves 0 for System and 1 for any other type, then runs the resolution in
        /// InitBlankKeyboardType again, so the content is updated in the same way as on load.
        /// </summary>
        private void OnKeyboardTypeChanged(eKeyboardType keyboardType)
        {
            mProxy.SetKeyboardPlayerPref((int)keyboardType == (int)eKeyboardType.System ? 0 : 1);
            InitBlankKeyboardType();
        }

        /// <summary>
        /// Missing controllers are tolerated through the null-conditional. OnRemove calls this with
        /// false to hide the gold display.
        /// </summary>
        public void SetGoldVisible(bool visible)
        {
            Controller c = _titleBar.GetController("showGold");
            c?.SetSelectedPage(visible ? "true" : "false");
        }

        public GComponent GetGoldLabel()
        {
            return _titleBar.GetChild("gold") as GComponent;
        }

        public GComponent GetDifficultyCom()
        {
            return _titleBar.GetChild("difficulty") as GComponent;
        }

        public void SetDifficultyVisible(bool visible)
        {
            Controller c = _titleBar.GetController("showDifficulty");
            c?.SetSelectedPage(visible ? "true" : "false");
        }

        /// <summary>
        /// Maps the question type to a page of the gold label's "type" controller. Example: "DRAG"
        /// selects "drag", and unlisted types keep "single".
        /// </summary>
        public void UpdateGoldLabelType(Question question)
        {
            GComponent gold = GetGoldLabel();
            if (gold != null)
            {
                string goldLabelContType = "single";
                switch (question.QuestionType)
                {
                    case "CHOICE":
                        goldLabelContType = "choice";
                        break;
                    case "COMPLETION":
                        goldLabelContType = "blank";
                        break;
                    case "CONNECT":
                        goldLabelContType = "wire";
                        break;
                    case "DRAG":
                        goldLabelContType = "drag";
                        break;
                }
                gold.GetController("type")?.SetSelectedPage(goldLabelContType);
            }
        }

        public int GetWrongTimes()
        {
            return _wrongTimes;
        }

        /// <summary>
        /// Builds a new BehaviorInfo on each call and replaces the question's previous one. A null
        /// question is ignored.
        /// </summary>
        public void FillBehaviourInfo(Question question)
        {
            if (question != null)
            {
                BehaviorInfo behaviourInfo = new BehaviorInfo();
                // First try means no wrong submission has been counted yet for this question.
                behaviourInfo.isFirstTry = _wrongTimes < 1 ? 1 : 0;

                question.behaviorInfo = behaviourInfo;
            }
        }

        public bool NeedShowGold(Question question)
        {
            GoldProxy goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;
            return goldProxy.NeedShowGold(question);
        }

        /// <summary>
        /// 题面难度系数
        /// </summary>
        /// <param name="question"></param>
        /// <returns></returns>
        public bool NeedShowDifficulty(Question question)
        {
            // Always true for this view, so difficulty display is left entirely to the gold
            // extensions.
            return true;
        }
        
        public double GetGoldTargetCount(Question question)
        {
            GoldProxy goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;
            return goldProxy.GetGoldTargetCount(question);
        }

        /// <summary>
        /// Shows a bubble tip under one blank of a completion question. It does nothing for null
        /// feedback, for other question types or for an out-of-range blank index, and any error is
        /// logged, not thrown.
        /// </summary>
        private void HandleBlankTip(QuestionFeedback fb)
        {
            if (fb == null)
                return;
            try
            {
                if (!(questionContent is CompletionExamQuestionContent completionQuestionContent))
                    return;
                // timeRangeBlankIndex is 1-based. Example: 1 selects Blanks[0], while 0 or a value
                // above Blanks.Count returns early.
                int blankInputIndex = fb.timeRangeBlankIndex - 1;
                if (blankInputIndex < 0 || blankInputIndex > completionQuestionContent.Blanks.Count - 1)
                    return;
                GLabel gLabel = completionQuestionContent.Blanks[blankInputIndex];
                GTextInput inputBox = gLabel.GetChild("title").asTextInput;
                // The label's rectangle is converted from its parent's coordinates into GRoot
                // coordinates, where the bubble is placed.
                Rect rect = new Rect(gLabel.x, gLabel.y, gLabel.width, gLabel.height);
                Rect localRect = gLabel.parent.TransformRect(rect, GRoot.inst);
                // Only one tip exists at a time: the previous one is disposed before the new one
                // is created.
                _blankBubbleTip?.Dispose();
                _blankBubbleTip = new BlankBubbleTip(5);
                _blankBubbleTip.SetInputBox(inputBox);
                _blankBubbleTip.Show(fb.content, localRect, BlankBubbleTip.BubblePosition.Bottom);
                // Closing the tip disposes it and clears the field, so the null-conditional calls
                // in HandleNotification then skip it.
                _blankBubbleTip.OnClickClose += () =>
                {
                    _blankBubbleTip.Dispose();
                    _blankBubbleTip = null;
                };
            }
            catch (Exception e)
            {
                Debug.LogError($"{MediatorName} HandleBlankTip error:{e}");
            }
        }
        
        /// <summary>
        /// Replaces any earlier Spine instance on the result loader. The loader stays hidden until
        /// ShowResultAnim reveals it.
        /// </summary>
        private void LoadResultEffSpine()
        {
            if (_resultEffSpine != null)
            {
                _resultEffSpine.Dispose();
                _resultEffSpine = null;
            }
            _resultEffLoader.visible = false;
            _resultEffSpine =
                VeryFS.Framework.Utility.UISpineLoader.LoadSpine(_resultEffLoader, "prefab/eff_program_reading_result.prefab", 0.5f);
        }

        /// <summary>
        /// Plays "great" or "think again" once on track 0 with its sound. It polls every 100 ms
        /// until the clip completes or about 3 seconds have passed, and the finally block hides the
        /// loader again, even after an error.
        /// </summary>
        private async FSTask ShowResultAnim(bool isRight)
        {
            try
            {
                string animName = isRight ? "great" : "think again";
                var skeletonAnim = _resultEffLoader.wrapTarget.GetComponent<Spine.Unity.SkeletonAnimation>();
                // Clearing the state drops the previous result's animation before the new one is
                // queued.
                skeletonAnim.ClearState();

                bool animEnd = false;
                skeletonAnim.state.SetAnimation(0, animName,false).Complete += entry=> { animEnd = true; };
                // Update(0) applies the first frame before the loader becomes visible, so the
                // previous pose does not flash.
                skeletonAnim.Update(0);
                _resultEffLoader.visible = true;
                AudioUtil.PlaySound(isRight ? "audio/taibangle.mp3" : "audio/zaixiangxiang.mp3");
                float showTime = 0;
                while (!animEnd && showTime < 3)
                {
                    await FSTask.Delay(100);
                    showTime += 0.1f;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"{MediatorName} ShowResultAnim error:{e}");
            }
            finally
            {
                _resultEffLoader.visible = false;
            }      
        }
            /// <summary>
            /// 多题连做逻辑控制
            /// </summary>
        public bool isOneQMultiAns = false;
        public string lastCode = string.Empty;
        /// <summary>
        /// Fade length in seconds for PlayAnimation and ResetAni. NextQuestion's 400 ms wait
        /// matches it.
        /// </summary>
        private float aniTime = 0.4f;
        private string keyboardSkin = "OLD";
        /// <summary>
        /// Number of wrong submissions allowed before ProcessFeedback moves on anyway. The default
        /// of 1 finishes after the first wrong answer, and args[0] in OnRegister overrides it.
        /// </summary>
        private int maxErrorCount = 1;
        


        /// <summary>
        /// 连做情况下不用显示继续，浏览，下一步三态按钮 因此不需要化awake，只需要OnCreate OnRegister
        /// </summary>
        public void OnOneQMultiAnsRegister(object[] args)
        {
            // Reset on every registration, so a later open without args[2] runs in single-question
            // mode.
            isOneQMultiAns = false;
            if (args != null && args.Length > 2)
            {
                isOneQMultiAns = (bool) args[2];
            }
            if (isOneQMultiAns)
            {
                // A fresh controller is created for each multi-question registration.
                mOneQMultiAnsController = new OneQMultiAnsController(null);
            }
            // 动画过度容器
            questionRoot = Window.contentPane.GetChildByPath("leftRightLayOut.contentRoot.rightContainer").asCom;
        }
        
        /// <summary>
        /// 显示题的名称和顺序
        /// </summary>
        public void RefreshQuestionNameEx()
        {
            // Single-question titles come only from RefreshQuestionName.
            if (!isOneQMultiAns)
                return;

            // 如果这个题不是通过server加载的，是无法通过SourceId获取的。
            MortonPlayer player = mCourseProxy.Player;
            var checkpointName = CurQuestion.examination.name;
            SceneObject so = player?.Course.currentScene.FindObject(CurQuestion.examination.SourceId);
            if (so != null) checkpointName = so.name;

            // Appends the 1-based position in full-width parentheses. Example: curQuestionIndex 0
            // turns "Stage" into "Stage（1）".
            checkpointName += "（" + (mOneQMultiAnsController.curQuestionIndex + 1).ToString() + "）";
                
            LayOutType layOutType = CurQuestion.template.commonConfig.layOutType;
            GTextField nameView = _titleBar.GetChild("questionName").asTextField;
            if (layOutType == LayOutType.Default)
            {
                nameView.text = "";
            }
            else if (layOutType == LayOutType.HORIZONTAL || layOutType == LayOutType.VERTICAL)
            {
                nameView.text = checkpointName;
            }
        }
        
        /// <summary>
        /// 进入下一题
        /// </summary>
        public async void NextQuestion()
        {
            // On the last question the level ends instead of advancing.
            if (mOneQMultiAnsController.isLastQuestion()){
                FinishLevel();
            }
            else{
                // Fades the container out, waits for the fade, then advances the controller. From
                // then on CurQuestion returns the next question.
                PlayAnimation();
                await FSTask.Delay(400);
                LayOutType oldLayOutType = CurQuestion.template.commonConfig.layOutType;
                mOneQMultiAnsController.NextQuestion();
                // The wrong count is per question, so each new question starts at zero tries.
                _wrongTimes = 0;
                LayOutType newLayOutType = CurQuestion.template.commonConfig.layOutType;
                // Each layout has its own title bar and its own submit and reset buttons, so the
                // handlers and click areas are rebound only when the layout actually changes.
                if (newLayOutType != oldLayOutType)
                {
                    RemoveUIListeners();
                    RegisterUIListeners();
                }
                // Done before RefreshQuestion rebuilds the content and before the title is
                // renumbered. ResetAni then fades the container back in.
                _classViewController?.InitPromptTips();

                RefreshQuestion();
                RefreshQuestionNameEx();
                ResetAni();
            }
        }
        
        /// <summary>
        /// 结束这一关
        /// </summary>
        public async void FinishLevel()
        {
            // Mirrors the single-question branch of Finish, but passes false as the screenshot
            // check's second argument and closes the whole level with FinishMultiQLevel.
            CurQuestion?.template.OnQuestionWillFinish();
            await AVGStage.Instance.PrepareTexture4TransitionAsync(mCourseProxy.LearningProxy.ActionObject);
            await mCourseProxy.CheckCaptureScreenShot(false, false);
            Window.Hide();
            await FSTask.Delay(100);
            mCourseProxy.FinishMultiQLevel(false);
        }

        /// <summary>
        /// 容器离开的动画
        /// </summary>
        public void PlayAnimation()
        {
            // Tweens the container's alpha from 1 to 0 over aniTime. SetTarget ties the tween to
            // questionRoot.
            GTween.To(1, 0, aniTime).SetTarget(questionRoot)
            .OnUpdate((GTweener value) => {
                questionRoot.alpha = value.value.x;
            });
        }

        /// <summary>
        /// 容器进入的动画
        /// </summary>
        public void ResetAni()
        {
            // The reverse of PlayAnimation: alpha goes from 0 back to 1 over aniTime, after the
            // next question has been rendered.
            GTween.To(0, 1, aniTime).SetTarget(questionRoot)
            .OnUpdate((GTweener value) => {
                questionRoot.alpha = value.value.x;
            });
        }

        public void OnOneQMultiAnsRemove()
        {
            questionRoot.alpha = 1;
        }
    }
}

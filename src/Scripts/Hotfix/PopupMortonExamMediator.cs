/*
 * Drives a full-screen exam popup that takes the learner through the course's exam questions one
 * at a time, scores them, and can replay them in an answer-review mode. OnCreate looks up the
 * widgets once. OnRegister resets the session state, wraps the course proxy's exam questions in
 * QuestionItem objects, resumes at the first unanswered one and calls RefreshQuestion, which
 * replaces the question content object for the selected layout. Next, submit, the top question
 * list and the result popup all change curQuestionIndex and _isAnswerMode, then render again
 * through RefreshQuestion. Per-frame work runs in OnUpdate from the app update hook, which
 * OnRegister adds and OnRemove takes away while restoring input and layout state.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using EventContext = FairyGUI.EventContext;
using LitJson;
using Scripts.Hotfix.Proxies;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;
using LaunchArgument = VeryFS.Framework.App.LaunchArgument;
using PrepareCourseArgument = Scripts.Application.PrepareCourseArgument;
using LayOutType = Dravilix.Morton3D.Player.Config.Question.LayOutType;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Implements IQuestionGold, so the gold and difficulty helpers can reach the title bar through
    /// the public methods at the end of the class.
    /// </summary>
    [View("PopupExam.Morton", 0)]
    public class PopupMortonExamMediator : VeryMediator, IQuestionGold
    {
        /// <summary>
        /// Looked up once in OnCreate. App-level data such as the learning unit, the tracking
        /// properties and the keyboard preference come from here.
        /// </summary>
        private AppProxy mProxy;
        /// <summary>
        /// Also looked up in OnCreate. It supplies the exam questions, the learning proxy, and the
        /// scene jump and exam finish calls.
        /// </summary>
        private CourseProxy mCourseProxy;
        
        /// <summary>
        /// Holds one wrapper per exam question and is rebuilt in every OnRegister. Its indices
        /// match the items of the top list.
        /// </summary>
        private List<QuestionItem> questions = new List<QuestionItem>();
        /// <summary>
        /// Index into questions of the question on screen. -1 means there is no question, and
        /// CurQuestion then returns null.
        /// </summary>
        private int curQuestionIndex = -1;
        private bool _multiTouchEnabled;
        /// <summary>
        /// False while answering and true in the review mode entered from the result popup. It
        /// decides the content mode, the button states and how list items look.
        /// </summary>
        private bool _isAnswerMode = false;
        /// <summary>
        /// Read from the first question's config in OnRegister and used for the whole session.
        /// </summary>
        private LayOutType _layOutType = LayOutType.Default;
        /// <summary>
        /// The live content object of the question on screen. RefreshQuestion disposes and replaces
        /// it, and OnRemove disposes it.
        /// </summary>
        private ExamQuestionContent _questionContent = null;
        private GObject _backgroundGraph;
        private GList _topList;
        
        private GComponent _questionContentRoot;
        
        private GComponent _keyboardSelectView;
        
        private GComponent _titleBar;
        
        private GButton _btnNext;
        private GButton _btnSubmit;
        private GButton _btnNext2;
        private GButton _btnSubmit2;
        private GButton _btnRedo;
        private GButton _btnLeft;
        private GButton _btnRight;
        private GButton _btnBack;
        private GButton _btnMenu;
        private GButton _btnSetting;
        private GButton _btnFinish;
        private Controller _isAnswerCtrl;
        private Controller _isLastCtrl;
        private Controller _questionTypeCtrl;
        private Controller _uiStyleController;
        private Controller _nextBtnThemeCtrl;
        private Controller _showScrollDown;
        private Controller _backgroundCtrl;
        private Controller _canvasBackgroundCtrl;
        private Controller _treasureBoxCtrl;
        private Controller _boxProgressCtrl;

        private GLoader _questionBgLoader;
        /// <summary>
        /// Last source size seen on the background loader. OnUpdate recomputes the fill only when
        /// this changes, and OnRegister zeroes it so the first loaded image gets fitted.
        /// </summary>
        private Vector2I backgroundSize = Vector2I.zero;
        
        private GComponent _treasureBoxCom;
        private GProgressBar _boxProgressBar;
        
        /// <summary>
        /// _rightNum, _wrongNum and _score are filled by OnSubmitClick. The exit paths pass them on
        /// only after ShowResult has set _hasShowResult.
        /// </summary>
        private int _rightNum = 0;
        private int _wrongNum = 0;
        private int _score = 0;
        /// <summary>
        /// Set by ShowResult and cleared in OnRegister. Until it is set, leaving the exam reports
        /// zero counts.
        /// </summary>
        private bool _hasShowResult = false;
        /// <summary>
        /// Set by OnNextClick and consumed and cleared by the next RefreshQuestion, so the switch
        /// event records whether Next caused the switch.
        /// </summary>
        private bool _isClickNextBtn = false;

        /// <summary>
        /// While this is true, OnSubmitClick returns at once. OnRemove clears it.
        /// </summary>
        private bool _treasureBoxOpening = false;
        /// <summary>
        /// Seconds left before the progress bubble hides. OnUpdate counts it down.
        /// </summary>
        private float _boxBubbleTimer;
        private TreasureBoxData _treasureBoxData;

        /// <summary>
        /// Width of the top list when the title bar was wired. ShowAnswer narrows the list, and
        /// OnRedoClick and OnRemove restore this width.
        /// </summary>
        private float _topListOriginWidth;

        private GComponent _classView;
        private QuestionClassViewController _classViewController;
        
        /// <summary>
        /// Wraps a course question together with the per-session navigation flags.
        /// </summary>
        public class QuestionItem
        {
            public Dravilix.Morton3D.Player.Question question;
            /// <summary>
            /// The underlying question stores correctness as an int, and only the value 1 counts as
            /// right.
            /// </summary>
            public bool IsRight => question.IsRight == 1;
            /// <summary>
            /// A locked item cannot be clicked in the top list until Next reaches it or review mode
            /// starts.
            /// </summary>
            public bool locked = false;
            /// <summary>
            /// True until the question is first shown in the current pass. RefreshQuestion passes
            /// it to ResetTime and then clears it.
            /// </summary>
            public bool FirstExposure = true;
        }
        
        /// <summary>
        /// These names are handled in HandleNotification. ListNotificationInterests merges in the
        /// class view's own interests.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            "EVT_EXIT_CLASSROOM",
            "EVT_LIVE_COURSE_JUMP_TO_SCENE",
            "CMD_LOCK_SCREEN"
        };

        public override string MediatorName => "PopupMortonExamMediator";

        /// <summary>
        /// Static, so other code can tell whether the popup is open. OnRegister sets it and
        /// OnRemove clears it.
        /// </summary>
        public static bool IsVisible = false;

        private PopupWindow Window => ViewComponent as PopupWindow;

        /// <summary>
        /// Returns null when curQuestionIndex is -1 or past the end of the list, so callers must
        /// check for null.
        /// </summary>
        private QuestionItem CurQuestion => curQuestionIndex >= 0 && curQuestionIndex < questions.Count ? questions[curQuestionIndex] : null;
        
        
        /// <summary>
        /// Runs once per window. It caches the widgets and wires the handlers that do not depend on
        /// the layout. Title bar widgets depend on the layout and are wired later, in
        /// RegisterUIListeners.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            // An empty show animation makes the popup appear without a tween.
            Window.onShowAnimation = pop => { return; };
            (ViewComponent as PopupWindow).bringToFontOnClick = false;
            Window.MakeFullScreen();

            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            mCourseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

            // Both Next buttons share one handler, and both submit buttons share another.
            // CalculateNextButtonPosition uses the second Next button under the lowAge theme.
            _btnNext = Window.contentPane.GetChild("btnNext").asButton;
            _btnNext.onClick.Add(OnNextClick);
            _btnNext2 = Window.contentPane.GetChild("btnNext2").asButton;
            _btnNext2.onClick.Add(OnNextClick);

            _btnSubmit = Window.contentPane.GetChild("btnSubmit").asButton;
            _btnSubmit.onClick.Add(OnSubmitClick);
            _btnSubmit2 = Window.contentPane.GetChild("btnSubmit2").asButton;
            _btnSubmit2.onClick.Add(OnSubmitClick);

            var content = Window.contentPane.GetChild("canvas").asCom;
            // Caps the canvas width at 1856 units. A narrower canvas is left unchanged.
            content.width = Mathf.Min(1856f, content.width);
            _questionContentRoot = content.GetChild("content").asCom;
            _showScrollDown = content.GetController("showScrollDown");
            var btnScroll = content.GetChild("btnScrollDown").asButton;
            // Scrolls the question content down by 20 with animation. Does nothing while no
            // content exists.
            btnScroll.onClick.Add(() => {  _questionContent?.ScroolDown(20, true);  });

            _nextBtnThemeCtrl = Window.contentPane.GetController("nextBtnTheme");
            _isAnswerCtrl = Window.contentPane.GetController("isAnswer");
            _isLastCtrl = Window.contentPane.GetController("isLast");
            _questionTypeCtrl = Window.contentPane.GetController("questionType");
            _backgroundCtrl = Window.contentPane.GetController("existBackground");
            _canvasBackgroundCtrl = content.GetController("existBackground");
            _questionBgLoader = Window.contentPane.GetChild("bgLoader").asLoader;
			_backgroundGraph = Window.contentPane.GetChild("bg");
            _treasureBoxCom = Window.contentPane.GetChild("treasureBox").asCom;
            // The box's begin button only hides the box page and tracks the click.
            _treasureBoxCom.GetChild("btn_begin").asButton.onClick.Add(OnClickBtnBeginAnswer);
            _treasureBoxCtrl = Window.contentPane.GetController("treasureBox");
            _boxProgressBar = Window.contentPane.GetChild("boxProgress").asProgress;
            _boxProgressCtrl = Window.contentPane.GetController("boxProgress");
            
            _classView = Window.contentPane.GetChild("classView").asCom;
            
            // OnRegister removes this view from its parent so that it can later be shown as a
            // popup.
            _keyboardSelectView =  Window.contentPane.GetChild("keboardSelect").asCom;

            // _btnBack and _btnMenu are not looked up yet at this point, so the null checks skip
            // them. The call in OnRegister applies the live-course hiding once the title bar is
            // wired.
            InitLiveCourse();
        }



        /// <summary>
        /// Called each time the popup opens. It resets the session, reads the layout, builds the
        /// question list and shows the first question still to answer.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            // 避免提示收集语句
            UIMsgBox.WindowInstance?.Hide();
            // A new keyboard selector is built for each session, and OnRemove disposes it.
            _keyboardSelect = new PopupSelectKeyboard(_keyboardSelectView);
            _keyboardSelect.onKeyboardTypeChanged = OnKeyboardTypeChanged;
            _keyboardSelectView.RemoveFromParent();
            IsVisible = true;
            // The previous multi-touch setting is saved so that OnRemove can restore it.
            _multiTouchEnabled = Input.multiTouchEnabled;
            Input.multiTouchEnabled = DeviceInfo.IsMultiTouchEnable;

            backgroundSize = Vector2I.zero;
            
            // The counts and the result flag are cleared so that a new session never reports the
            // previous session's result.
            questions.Clear();
            _rightNum = 0;
            _wrongNum = 0;
            _score = 0;
            _hasShowResult = false;

            _boxBubbleTimer = 0f;

            _treasureBoxData = null;
            // The treasure box page, the progress page and the progress bar start hidden and
            // empty. With _treasureBoxData cleared, tracking reports that there is no box.
            _treasureBoxCtrl.SetSelectedPage("false");
            _boxProgressCtrl.SetSelectedPage("false");
            _boxProgressBar.value = 0f;

            _btnNext.alpha = 1.0f;
            _btnSubmit.alpha = 1.0f;
            _layOutType = LayOutType.Default;
            // The layout for the whole exam comes from the first question's template config. If
            // any link in that chain is null, the layout stays Default.
            QuestionTemplate tempFirstQuestion = (mCourseProxy.CurExamQuestions?[0]?.template) as QuestionTemplate;
            Dravilix.Morton3D.Player.Config.Question commonConfigFirstQuestion = tempFirstQuestion?.commonConfig;
            if (commonConfigFirstQuestion != null)
            {
                _layOutType = commonConfigFirstQuestion.layOutType;
            }
            
            // The title bar widgets differ by layout. They are looked up here, before
            // SetLayOutType runs and before InitLiveCourse hides buttons on them.
            RegisterUIListeners(_layOutType);
            SetLayOutType(_layOutType);
            InitLiveCourse();
            _boxProgressBar.GetController("bubble").SetSelectedPage("none");
            HotLog.LogTrack(MediatorName, $"是否有宝箱数据：{args != null && args.Length > 0}");
            // The theme is normal for the default layout and funC otherwise. When the unit has
            // detail info, that info overrides the choice and selects lowAge if its low-age flag
            // is set.
            _nextBtnThemeCtrl.SetSelectedPage("normal");
            if (!_layOutType.Equals(LayOutType.Default))
            {
                _nextBtnThemeCtrl.SetSelectedPage("funC");
            }
            UnitItemMoton sunitData = mProxy.GetLearningUnit();
            var UnitItemDetailInfoTemp = sunitData?.detailInfo;
            if (UnitItemDetailInfoTemp != null)
            {
                _nextBtnThemeCtrl.SetSelectedPage(UnitItemDetailInfoTemp.useLowAgeUI ? "lowAge" : (!_layOutType.Equals(LayOutType.Default) ? "funC" : "normal"));
            }

            SendNotification("EVT_CHECK_NO_INPUT", true); //顶下按钮禁止点击
            
            //课堂习题课堂如果直接退出, 那么需上报此时的测试题答案
            mCourseProxy.LearningProxy.offlineClassData.JumpToSceneAction = (sceneId) =>
            {
                // When the offline class jumps away, the first question's examination is marked
                // finished and its end event is forced before the jump. Passing forceEnd as true
                // also skips the eye-protection view in Jump2Scene.
                var exam = mCourseProxy.CurExamQuestions[0]?.examination;
                if (exam != null)
                {
                    exam.IsFinish = true;
                    mCourseProxy.Player.ForceReportEndEvent(exam);
                }
                Jump2Scene(sceneId, true);
            };

            // Keeps the back and menu buttons clickable while the lock node is shown. OnRemove
            // removes these areas again.
            PopupLockNodeMediator.AddClickAreas(MediatorName, new List<GObject> { _btnBack, _btnMenu });

            // Tells the first question's template that the view is appearing, before the question
            // list is built.
            mCourseProxy.CurExamQuestions?[0]?.template?.OnQuestionViewAppear();
            if ( mCourseProxy.CurExamQuestions != null ) {
                for (int i = 0,size=mCourseProxy.CurExamQuestions.Length; i < size; i++)
                {
                    var question = new QuestionItem { question = mCourseProxy.CurExamQuestions[i] };
                    // Passing true resets each question's timing when the exam loads.
                    question.question.ResetTime(true);
                    questions.Add(question);
                }
            }
            else {
                HotLog.Error("mCourseProxy.CurExamQuestions is null");
            }

            HotLog.LogTrack(MediatorName, $"CurExamQuestions is null? {mCourseProxy.CurExamQuestions == null}, question.Count:{questions.Count}");
            if (questions.Count > 0)
            {
                // Resume rule: start at the first question that has no answer. With five questions
                // and the first three answered, the index becomes 3.
                curQuestionIndex = -1;
                for (int i=0; i < questions.Count; i++)
                {
                    if (!questions[i].question.HasAnswer)
                    {
                        curQuestionIndex = i;
                        break;
                    }
                }

                // 没有找到第一个没有作答的题目
                if (curQuestionIndex == -1)
                {
                    // Every question already has an answer, so the exam restarts at the first
                    // question with all answers cleared and the last-finish time set to zero.
                    curQuestionIndex = 0;

                    for (int i = 0; i < questions.Count; i++)
                    {
                        questions[i].question.ResetAll();
                        questions[i].FirstExposure = true;
                    }

                    (mCourseProxy.LearningProxy.ActionObject as Examination).CostSecLastFinish = 0;
                }

                // Questions after the current one are locked, and only the current one and later
                // ones count as a first exposure. In the five-question example, index 4 is locked
                // and indices 0 to 2 keep FirstExposure false, so returning to them does not fully
                // reset their time.
                for (int i = 0; i < questions.Count; i++)
                {
                    questions[i].locked = i > curQuestionIndex;
                    questions[i].FirstExposure = i >= curQuestionIndex;
                }
            }
            else
            {
                curQuestionIndex = -1;
            }
            _isAnswerMode = false;
            // Page 0 is question mode and page 1 is review mode.
            SetAnswerCtrlPage(_isAnswerMode ? 1 : 0);
            // Setting numItems makes the list call RenderQuestionButton for every item, which
            // shows the lock states just assigned.
            _topList.numItems = questions.Count;
            _questionTypeCtrl.selectedIndex = 0;
            
            _classView.visible = true;
            _classViewController = new QuestionClassViewController(_classView, this);
            if (curQuestionIndex != -1)
            {
                _topList.selectedIndex = curQuestionIndex;
                _topList.ScrollToView(_topList.selectedIndex);
                // isLast pages are 1 on the last question, 0 on earlier ones, and 2 when there is
                // no question at all.
                SetIsLastCtrlPage(curQuestionIndex == questions.Count - 1 ? 1 : 0);
                RefreshQuestion();
            }
            else
            {
                SetIsLastCtrlPage(2);
            }
            UpdatePageButton();
            // Paired with the removal in OnRemove. Without that removal, OnUpdate would keep
            // running after the popup closes.
            AppModule.onUpdate += OnUpdate;
            VeryFacade.Instance.SendNotification("TECH_KEY_ENTER");
        }


        /// <summary>
        /// Finds the title bar for the layout and binds its buttons and list. Each click handler is
        /// removed before it is added, so opening the popup again does not stack duplicate handlers
        /// on the same buttons.
        /// </summary>
        private void RegisterUIListeners(LayOutType layOutType)
        {
            string titleBarPath =  layOutType == LayOutType.Default ? "titleBarRoot.normal" : "titleBarRoot.funC";
            var titleBar = Window.contentPane.GetChildByPath(titleBarPath).asCom;
            _btnMenu = titleBar.GetChild("btnChooseStage").asButton;
            _btnMenu.onClick.Remove(OnChooseStageClick);
            _btnMenu.onClick.Add(OnChooseStageClick);
            
            _btnBack = titleBar.GetChild("btnBack").asButton;
            _btnBack.onClick.Remove(OnBackClick);
            _btnBack.onClick.Add(OnBackClick);
            
            _btnFinish = titleBar.GetChild("btnFinish").asButton;
            _btnFinish.onClick.Remove(OnFinishClick);
            _btnFinish.onClick.Add(OnFinishClick);
            
            _btnRedo = titleBar.GetChild("btnRedo").asButton;
            _btnRedo.onClick.Remove(OnRedoClick);
            _btnRedo.onClick.Add(OnRedoClick);
            
            _btnLeft = titleBar.GetChild("btnLeft").asButton;
            _btnLeft.onClick.Remove(OnLeftClick);
            _btnLeft.onClick.Add(OnLeftClick);
            
            _btnRight = titleBar.GetChild("btnRight").asButton;
            _btnRight.onClick.Remove(OnRightClick);
            _btnRight.onClick.Add(OnRightClick);

            _btnSetting = titleBar.GetChild("btnSettings").asButton;
            _btnSetting.onClick.Remove(OnClickSettings);
            _btnSetting.onClick.Add(OnClickSettings);

            _topList = titleBar.GetChild("topList").asList;
            _topList.itemRenderer = RenderQuestionButton;
            _topList.onClickItem.Remove(OnClickQuestion);
            _topList.onClickItem.Add(OnClickQuestion);
            _topList.scrollPane.onScrollEnd.Add(UpdatePageButton);
            // Stored here, before ShowAnswer can narrow the list.
            _topListOriginWidth = _topList.width;

            _uiStyleController = titleBar.GetController("uiStyle");
            _uiStyleController.SetSelectedPage("pc");

            _titleBar = titleBar;
        }

        /// <summary>
        /// The window and the title bar each have an isAnswer controller, and both are kept on the
        /// same page.
        /// </summary>
        private void SetAnswerCtrlPage(int page)
        {
            _isAnswerCtrl.selectedIndex = page;
            _titleBar.GetController("isAnswer").selectedIndex = page;
        }
        
        private void SetIsLastCtrlPage(int page)
        {
            _isLastCtrl.selectedIndex = page;
        }

        /// <summary>
        /// Maps the layout to a page of the window's layout controller: Default to classic,
        /// HORIZONTAL to leftRight, and any other value to upDown.
        /// </summary>
        private void SetLayOutType(LayOutType layOutType)
        {
            string page;
            switch (layOutType) {
                case LayOutType.Default:
                    page = "classic";
                    break;
                case LayOutType.HORIZONTAL:
                    page = "leftRight";
                    break;
                default:
                    page = "upDown";
                    break;
            }

            Window.contentPane.GetController("layout").SetSelectedPage(page);
        }

        /// <summary>
        /// Per-frame work: update the content, fit the background when its source size becomes
        /// known or changes, count down the bubble timer, and poll the scroll state.
        /// </summary>
        private void OnUpdate()
        {
            _questionContent?.Update();
            if (CurQuestion != null && CurQuestion.question.backgroundRes != null)
            {
                if (backgroundSize.x != _questionBgLoader.sourceWidth
                    || backgroundSize.y != _questionBgLoader.sourceHeight)
                {
                    backgroundSize.x = _questionBgLoader.sourceWidth;
                    backgroundSize.y = _questionBgLoader.sourceHeight;
                    var ucs = Stage.inst.gameObject.GetComponent<UIContentScaler>();
                    // The image's aspect ratio is compared with the design resolution. A 2400x1080
                    // image (2.22) on a 1920x1080 design (1.78) is wider, so it is scaled to match
                    // height. A narrower image is scaled to match width.
                    var backgroundRatio = backgroundSize.x / (float) backgroundSize.y;
                    var designRatio = ucs.designResolutionX / (float) ucs.designResolutionY;
                    if (backgroundRatio > designRatio)
                    {
                        _questionBgLoader.fill = FillType.ScaleMatchHeight;
                    }
                    else
                    {
                        _questionBgLoader.fill = FillType.ScaleMatchWidth;
                    }
                }
            }

            // The progress update sets this timer. When it runs out, the bubble page goes back to
            // none.
            if (_boxBubbleTimer > 0)
            {
                _boxBubbleTimer -= Time.deltaTime;
                if (_boxBubbleTimer <= 0)
                {
                    _boxProgressBar.GetController("bubble").SetSelectedPage("none");
                }
            }

            // The scroll-down hint is refreshed only every 30th frame. It hides when the content
            // is scrolled to its bottom.
            if ((Time.frameCount % 30) == 0)
            {
                _showScrollDown.SetSelectedPage(_questionContentRoot.scrollPane.isBottomMost 
                    ? "false" : "true");
            }
        }
        
        /// <summary>
        /// Undoes OnRegister: restores multi-touch, drops the update hook, disposes the content and
        /// the keyboard selector, restores the list width and clears the background.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            Facade.SendNotificationImmediately("CLOSE_IM_VIEW");
            IsVisible = false;
            Input.multiTouchEnabled = _multiTouchEnabled;
            _treasureBoxOpening = false;
            

            SetGoldVisible(false);
            _classViewController?.OnRemove();
            _keyboardSelect.Dispose();
            AppModule.onUpdate -= OnUpdate;
            if (_questionContent != null) { _questionContent.Dispose(true); _questionContent = null; }
            if (_topList!= null) _topList.width = _topListOriginWidth;
            _questionBgLoader.url = string.Empty;
            SendNotification("EVT_CHECK_NO_INPUT", false); //解除顶下按钮的禁止点击
            PopupLockNodeMediator.RemoveClickAreas(MediatorName);
        }
        
         
        /// <summary>
        /// Combines this class's interests with the class view's. Only the first occurrence of each
        /// name is kept, so the result has no duplicates.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            var interests = new List<string>();
            interests.AddRange(notificationInterests);
            interests.AddRange(ClassViewController.ListNotificationInterests());
            // 去重
            var uniqueInterests = new List<string>();
            foreach (var item in interests)
            {
                if (!uniqueInterests.Contains(item))
                {
                    uniqueInterests.Add(item);
                }
            }
            return uniqueInterests.ToArray();
        }

        /// <summary>
        /// Handles its own three notifications, then forwards every notification to the class view
        /// controller, whether or not it was handled here.
        /// </summary>
        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            
            LiveCourseMorton.LiveCourseCheckpointType checkType;
            int typeId;
            switch (notification.Name)
            {
                case "EVT_EXIT_CLASSROOM":
                    OnBackClick();
                    break;
                case "EVT_LIVE_COURSE_JUMP_TO_SCENE":
                    // A jump needs an object array with at least three items, the first being the
                    // checkpoint type and the second the id. Any other body is ignored, and only
                    // class-exam checkpoints cause a jump.
                    if (!(notification.Body is object[] body) || body.Length < 3) break;
                    checkType = (LiveCourseMorton.LiveCourseCheckpointType)body[0];
                    typeId = (int)body[1];
                    if (checkType == LiveCourseMorton.LiveCourseCheckpointType.CLASS_EXAM)
                    {
                        Jump2Scene(typeId);
                    }

                    break;
                case "CMD_LOCK_SCREEN":
                    HandleLockScreen();
                    break;
            }
            _classViewController?.HandleNotification(notification);
        }

        /// <summary>
        /// The scene picker returns a scene id. Zero or a negative value means no jump.
        /// </summary>
        private async void OnChooseStageClick()
        {
            HotLog.LogTrack(MediatorName, "OnChooseStageClick");
            int ret = await Facade.ShowWindowAsync("PopupScratchJumpScene.Main");
            if (ret > 0) {
                Jump2Scene(ret);
            }
        
        }
        
        /// <summary>
        /// Leaves the exam for another scene. The transition texture is prepared before the window
        /// hides. The answer is then ended, and the exam is finished with zero counts unless a
        /// result was shown. After a 100 ms pause the course jumps. The eye-protection view comes
        /// first only when it is active and the jump is not forced.
        /// </summary>
        private async void Jump2Scene(int sceneId, bool forceEnd = false)
        {
            mCourseProxy.LearningProxy.offlineClassData.OnJump2Scene(sceneId);
            UIModule.ShowModalWait();
            var actionObject = mCourseProxy.LearningProxy.ActionObject;
            await AVGStage.Instance.PrepareTexture4TransitionAsync(actionObject);
            (ViewComponent as PopupWindow)?.Hide();
            if (_questionContent != null) { _questionContent.EndAnswer(true); }
            mCourseProxy.FinishScratchExam(true,
                _hasShowResult,
                _hasShowResult ? _rightNum : 0,
                _hasShowResult ? _wrongNum : 0,
                _hasShowResult ? _score : 0);
            await FSTask.Delay(100);
            UIModule.CloseModalWait();
            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active && forceEnd == false)
            {
                await EyeProtection.Instance.ShowEyeProtectionView(true, true, actionObject);
            }
            mCourseProxy.JumpScene(sceneId, forceEnd);
        }

        /// <summary>
        /// Asks whether the learner may leave. -1 cancels, 0 counts as yes, and -2 asks about
        /// exiting the course and uses that answer. Only a final 1 continues.
        /// </summary>
        private async void OnBackClick()
        {
            HotLog.LogTrack(MediatorName, "OnBackClick");
            int ret = await mCourseProxy.CheckLeaveClassUnit();
            if (ret == -1)
                return;
            if (ret == 0)
            {
                ret = 1;
            }

            if (ret == -2)
            {
                ret = await mCourseProxy.AskExitCourse();
            }
            HotLog.LogTrack(MediatorName, "OnBackClick result ", ret.ToString());
            if (ret == 1)
            {
                mCourseProxy.LearningProxy.offlineClassData.OnExitMorton();

                LaunchArgument args = AppModule.LaunchArgument;
                PrepareCourseArgument preCourseArgs = args as PrepareCourseArgument;
                // If the app was launched with course-preparation arguments for a unit that is not
                // a preview, the app quits instead of returning.
                if (preCourseArgs != null && !preCourseArgs.data.IsPreviewUnit())
                {
                    UnityEngine.Application.Quit();
                    return;
                }
                
                // In review mode there is no live answer to end.
                if (_isAnswerMode == false)
                {
                    if (_questionContent != null) { _questionContent.EndAnswer(true); }
                }
                (ViewComponent as PopupWindow)?.Hide();
                mCourseProxy.FinishScratchExam(true,
                    _hasShowResult,
                    _hasShowResult ? _rightNum : 0,
                    _hasShowResult ? _wrongNum : 0,
                    _hasShowResult ? _score : 0
                );
                // Waits briefly after finishing the exam, then shuts the course down.
                await FSTask.Delay(100);
                await mCourseProxy.Shutdown();
            }
        }

        /// <summary>
        /// Moves to the next question. In question mode it tracks a submit event, refuses to move
        /// until the answer is ready, then saves and ends the answer. In review mode it only moves.
        /// Nothing happens on the last question.
        /// </summary>
        private void OnNextClick()
        {
            HotLog.LogTrack(MediatorName, "OnNextClick");

            _isClickNextBtn = true;
            if (_isAnswerMode == false)
            {
                // Tracks whether a box exists, the 1-based question number, the total, and whether
                // the box was opened.
                var prop = mProxy.BuildCommonTrackProperties();
                prop["havebox"] = _treasureBoxData != null ? "yes" : "no";
                prop["exercise_number"] = curQuestionIndex + 1;
                prop["total_number"] = questions.Count;
                prop["box_received"] = _treasureBoxData == null
                    ? "no"
                    : _treasureBoxData.isOpened ? "yes" : "no";
                SensorsDataAPI.Track("exercise_submit", prop);
            }

            if (curQuestionIndex < questions.Count - 1)
            {
                if (_isAnswerMode == false)
                {
                    if (_questionContent.IsAnswerReady == false)
                    {
                        Facade.ShowHint(_questionContent.NoAnswerHintText);
                        return;
                    }
                    _questionContent.OnAnswer(EventBuilder.EventType.AutoSave);
                    _questionContent.EndAnswer(true);
                }

                curQuestionIndex++;
                // Reaching a locked question unlocks it. Resetting numItems renders the list again
                // so that its button becomes clickable.
                if (questions[curQuestionIndex].locked)
                {
                    questions[curQuestionIndex].locked = false;
                    _topList.numItems = questions.Count;
                }
                _topList.selectedIndex = curQuestionIndex;
                _topList.ScrollToView(_topList.selectedIndex, true);
                SetIsLastCtrlPage(curQuestionIndex == questions.Count - 1 ? 1 : 0);
                RefreshQuestion();
            }
        }

        /// <summary>
        /// Ends the exam. It checks the current answer, counts right and wrong over all questions,
        /// reports the end event, may finish the unit, and then shows the result.
        /// </summary>
        private async void OnSubmitClick()
        {
            HotLog.LogTrack(MediatorName, $"OnSubmitClick, treasureBox is opening? {_treasureBoxOpening}");
            if (_treasureBoxOpening) return;
            var prop = mProxy.BuildCommonTrackProperties();
            prop["havebox"] = _treasureBoxData != null ? "yes" : "no";
            prop["exercise_number"] = curQuestionIndex + 1;
            prop["total_number"] = questions.Count;
            prop["box_received"] = _treasureBoxData == null
                ? "no"
                : _treasureBoxData.isOpened ? "yes" : "no";
            SensorsDataAPI.Track("exercise_submit", prop);
            // Readiness is checked after the tracking call, so a submit with no ready answer is
            // still tracked.
            if (_questionContent.IsAnswerReady == false)
            {
                Facade.ShowHint(_questionContent.NoAnswerHintText);
                return;
            }
            _questionContent.OnAnswer(EventBuilder.EventType.AutoSave);
            _questionContent.EndAnswer(true);

            _rightNum = 0;
            _wrongNum = 0;
            foreach(var q in questions)
            {
                if (q.IsRight) _rightNum++;
                else _wrongNum++;
            }
            // Integer percent, truncated: 7 right out of 10 gives 70, and 2 right out of 3 gives
            // 66.
            _score = _rightNum * 100 / (_rightNum + _wrongNum);

            //按钮问题仅在此，pause 在此发界面结束事件
            var currentCalcul = mCourseProxy.LearningProxy.ActionObject;
            // The client sends the exam's End event here, using snapshot 1 of the action object.
            mCourseProxy.LearningProxy?.ReportLearningEvent(EventBuilder.BuildEventJson(
                 EventBuilder.EventType.End,
                 currentCalcul.SourceType,
                 currentCalcul.SourceId,
                 currentCalcul.ParentType,
                 currentCalcul.ParentId,
                 currentCalcul.GetSnapshot(1)), false); //课堂习题暂停事件要客户端发

            //习题做完也完成了当前单元
            var eventSceneConfig = mCourseProxy.Player.Course?.GetScene(mCourseProxy.Player.CurrentSceneId)?.finishClass;
            // If the scene's finish-class config listens to a variable that contains this exam's
            // source id, finishing the exam finishes the unit. A scene End event is sent and the
            // unit is marked finished, but only if it was not finished already.
            if (eventSceneConfig != null)
            {
                foreach (var scriptStr in eventSceneConfig.listenVars)
                {
                    if (scriptStr.Contains(mCourseProxy.LearningProxy.ActionObject.SourceId.ToString()))
                    {
                        if (mCourseProxy.LearningProxy.UnitFinish != 1)
                        {
                            var course = mCourseProxy.Player.Course;
                            var scene = course.GetScene(course.currentSceneId);
                             mCourseProxy.LearningProxy?.ReportLearningEvent(EventBuilder.BuildEventJson(
                                  EventBuilder.EventType.End,
                                  EventBuilder.MortonObjectType.Scene,
                                  course.currentNodeId,
                                  EventBuilder.MortonObjectType.Arrangement,
                                  course.id,
                                  scene.GetSnapshot(0)), false);

                             mCourseProxy.LearningProxy.UnitFinish = 1;
                             mCourseProxy.LearningProxy.SendChapterEnd(true);
                        }
                    }
                }
            }

            bool isOpend = false;
            if(_treasureBoxData!=null)
                isOpend = _treasureBoxData.isOpened;
            // -1 means there is no box gold to show. The reward count is passed only for a box
            // that was hit and not yet opened.
            int goldNum = -1;
            if (_treasureBoxData != null
                && _treasureBoxData.isHit && !isOpend
                )
            {
                goldNum = _treasureBoxData.rewardCount;
            }
            
            ShowResult(_score, _rightNum, _wrongNum, 
                (mCourseProxy.LearningProxy.ActionObject as Examination).CostSecondsCurrentRound,
                goldNum);
        }

        /// <summary>
        /// Closes the exam with the stored result. The current question's hook runs first, and the
        /// transition texture and the screenshot check complete before the window hides.
        /// </summary>
        private async void OnFinishClick()
        {
            CurQuestion?.question.template.OnQuestionWillFinish();
            HotLog.LogTrack(MediatorName, "OnFinishClick");
            await AVGStage.Instance.PrepareTexture4TransitionAsync(mCourseProxy.LearningProxy.ActionObject);
            await mCourseProxy.CheckCaptureScreenShot();
            (ViewComponent as PopupWindow)?.Hide();
            mCourseProxy.FinishScratchExam(false,
                true,
                _rightNum,
                _wrongNum,
                _score
            );
        }

        /// <summary>
        /// Restarts at the first question. Every answer is reset, all questions but the first are
        /// locked, each counts as a first exposure again, the list width is restored and question
        /// mode is shown.
        /// </summary>
        private void OnRedoClick()
        {
            HotLog.LogTrack(MediatorName, "OnRedoClick");
            mCourseProxy.LearningProxy.TrackMortonTestRedoClickEvent();
            (mCourseProxy.LearningProxy.ActionObject as Examination).CostSecLastFinish = 0;

            if (questions.Count > 0)
            {
                curQuestionIndex = 0;
                for (int i = 0; i < questions.Count; i++)
                {
                    questions[i].question.ResetAll();
                    questions[i].locked = i > curQuestionIndex;
                    questions[i].FirstExposure = true;
                }
            }
            else
            {
                curQuestionIndex = -1;
            }
            _isAnswerMode = false;
            SetAnswerCtrlPage(_isAnswerMode ? 1 : 0);
            _topList.width = _topListOriginWidth;
            _topList.numItems = questions.Count;
            if (curQuestionIndex != -1)
            {
                _topList.selectedIndex = curQuestionIndex;
                _topList.ScrollToView(_topList.selectedIndex);
                RefreshQuestion();
                SetIsLastCtrlPage(curQuestionIndex == questions.Count - 1 ? 1 : 0);
            }
            else
            {
                SetIsLastCtrlPage(2);
            }
            UpdatePageButton();
        }

        /// <summary>
        /// Item renderer for the top list, with 1-based number labels. In review mode, state pages
        /// 2 and 3 show right and wrong. While answering, pages 1 and 0 show locked and open.
        /// Locked items are touchable only in review mode.
        /// </summary>
        private void RenderQuestionButton(int index, GObject item)
        {
            item.asButton.text = (index + 1).ToString();

            var title2 = item.asCom.GetChild("title2")?.asTextField; // 标题2
            if (title2 != null)
            {
                title2.text = (index + 1).ToString();
            }
            
            var question = questions[index];

            var stateCtrl = item.asCom.GetController("state");
            if (_isAnswerMode)
            {
                stateCtrl.selectedIndex = question.IsRight ? 2 : 3;
            }
            else
            {
                stateCtrl.selectedIndex = question.locked ? 1 : 0;
            }
            item.asButton.touchable = _isAnswerMode || !question.locked;
        }

        private void OnClickQuestion()
        {
            HotLog.LogTrack(MediatorName, "OnClickQuestion");
            // Clicking the question already on screen does nothing, so its content is not rebuilt
            // and no switch event is sent.
            if(curQuestionIndex == _topList.selectedIndex)
            //当前已经选中
                return;
            curQuestionIndex = _topList.selectedIndex;
            RefreshQuestion();
            SetIsLastCtrlPage(curQuestionIndex == questions.Count - 1 ? 1 : 0);
        }

        /// <summary>
        /// Shows the scroll arrows only when the list content is at least 5 units wider than the
        /// list. Then the left arrow shows once the list is scrolled past 1%, and the right arrow
        /// shows until 99%.
        /// </summary>
        private void UpdatePageButton()
        {
            // 宽度不满滚动宽度或者差异小于5像素 不显示
            if (_topList.scrollPane.contentWidth <= _topList.width ||
                _topList.scrollPane.contentWidth - _topList.width < 5)
            {
                _btnLeft.visible = false;
                _btnRight.visible = false;
            }
            else
            {
                _btnLeft.visible = _topList.scrollPane.percX > 0.01f;
                _btnRight.visible = _topList.scrollPane.percX < 0.99f;
            }
        }

        /// <summary>
        /// Both background controllers go to page 1 only when the current question has a background
        /// resource. The loader is then pointed at that resource, and OnUpdate fits it once it
        /// loads.
        /// </summary>
        private void UpdateBackground()
        {
            _canvasBackgroundCtrl.selectedIndex = 0;
            _backgroundCtrl.selectedIndex = 0;
            
            if (CurQuestion != null)
            {
                _canvasBackgroundCtrl.selectedIndex = CurQuestion.question.backgroundRes == null ? 0 : 1;
                _backgroundCtrl.selectedIndex = CurQuestion.question.backgroundRes == null ? 0 : 1;
                
                if (CurQuestion.question.backgroundRes != null)
                {
                    _questionBgLoader.url = CurQuestion.question.backgroundRes.GetResourcePath();
                }
            }
        }

        /// <summary>
        /// Scrolls by one item step: 78 units in the default layout and 58 otherwise.
        /// </summary>
        private void OnLeftClick()
        {
            int Width = _layOutType == LayOutType.Default ? 78 : 58;
            _topList.scrollPane.SetPosX(_topList.scrollPane.posX - Width, true);
        }

        private void OnRightClick()
        {
            int Width = _layOutType == LayOutType.Default ? 78 : 58;
            _topList.scrollPane.SetPosX(_topList.scrollPane.posX + Width, true);
        }

        /// <summary>
        /// Replaces the content on screen with the current question. The old content's question and
        /// the new current question go into the switch event before the old content is disposed.
        /// The new content is then built for the layout and mode, tracked, timed and rendered.
        /// Errors are logged and not rethrown, so a failing question leaves the popup open.
        /// </summary>
        private void RefreshQuestion()
        {
            try
            {
                _showScrollDown.SetSelectedPage("false");
                if (_questionContent != null)
                {
                    
                    // 切换题目上报
                    var question = _questionContent.GetQuestion();
                    string questionType = question.attributes.GetStringValue("questionType");
                    if (_questionContent.GetQuestion().template is CustomQuestionTemplate)
                    {
                        CustomQuestionTemplate temp = _questionContent.GetQuestion().template as CustomQuestionTemplate;
                        questionType = $"CUSTOM:{temp.CustomType}";
                    }
                    // This event is sent only when earlier content exists, so the first question
                    // of a session sends no switch event.
                    mCourseProxy.LearningProxy.TrackMortonTestSwitchQuestionEvent(question.id, questionType, CurQuestion.question.id, _isClickNextBtn);
                    
                    _isClickNextBtn = false;
                    _questionContent.Dispose(true); _questionContent = null;
                }

                HotLog.LogTrack(MediatorName, $"RefreshQuestion(), CurQuestion is null ? {CurQuestion == null}, curQuestionIndex : {curQuestionIndex}, questionCount:{questions.Count}");
                if (CurQuestion != null)
                {
                    mCourseProxy.CurExamQuestionId = CurQuestion.question.id;
                    if (_layOutType == LayOutType.HORIZONTAL)
                    {
                        RefreshLayoutLeftRight();
                    }
                    else if (_layOutType == LayOutType.VERTICAL)
                    {
                        RefreshLayoutUpDown();
                    }
                    else
                    {
                        // The default layout places the content in the canvas content root. The
                        // other layouts use their own containers.
                        _questionContent = (CurQuestion.question.template as QuestionTemplate).CreateExamQuestionContent(_questionContentRoot,
                            CurQuestion.question,
                            _isAnswerMode ? EQuestionContentMode.ExamAnswer : EQuestionContentMode.ExamQuestion);
                        _questionContent.viewComponent = Window.contentPane;
                    }

                    // 分析打点
                    if (_isAnswerMode)
                    {
                        // In review mode only a view count is kept.
                        CurQuestion.question.AnalyzeClickCount++;
                    }
                    else
                    {
                        var prop = mProxy.BuildCommonTrackProperties();
                        prop["havebox"] = _treasureBoxData != null ? "yes" : "no";
                        prop["exercise_number"] = curQuestionIndex + 1;
                        prop["total_number"] = questions.Count;
                        prop["box_received"] = _treasureBoxData == null
                            ? "no"
                            : _treasureBoxData.isOpened ? "yes" : "no";
                        SensorsDataAPI.Track("exercise_show", prop);
                    }

                    if (_isAnswerMode == false && mCourseProxy.LearningProxy.ActionObject is Examination)
                    {
                        // The question's time is fully reset only the first time it is shown.
                        // Later visits continue its existing time.
                        CurQuestion.question.ResetTime(CurQuestion.FirstExposure);
                        CurQuestion.FirstExposure = false;
                        mCourseProxy.LearningProxy.ReportLearningEvent(EventBuilder.BuildEventJson(
                            EventBuilder.EventType.Begin,
                            EventBuilder.MortonObjectType.Question,
                            CurQuestion.question.id,
                            EventBuilder.MortonObjectType.CalculusBoard,
                            mCourseProxy.LearningProxy.ActionObject.SourceId,
                             CurQuestion.question.GetQuestionBeginData()), false); //课堂习题暂停事件要客户端发
                    }
                }
                
                if (_questionContent != null)
                {
                    // The callbacks are set before Render so the content can report readiness and
                    // scroll state from the start.
                    _questionContent.OnAnswerReady = OnAnswerReady;
                    _questionContent.OnShowScrollDown = OnShowScrollDown;
                    _questionContent.Render();
                    UnitItemMoton sunitData = mProxy.GetLearningUnit();
                    int subjictIdTemp = sunitData!=null? sunitData.subjectId : 0;
                    bool isMobile = _uiStyleController.selectedPage == "mobile";
                    // The settings button is collapsed to zero width unless three conditions all
                    // hold: the UI style is mobile, the content is fill-in content, and the unit's
                    // subject id is 21. When all three hold, the keyboard type is set up.
                    _btnSetting.scaleX = (((!isMobile) || (!(_questionContent is CompletionExamQuestionContent)))||(subjictIdTemp !=21))?0:1;
                    if (_btnSetting.scaleX >0 && _btnSetting.visible)
                    {
                        InitBlankKeyboardType();
                    }
                }
                UpdateBackground();
                this.UpdateDifficulty(CurQuestion.question); // 显示难度
                this.UpdateGold(CurQuestion.question);
            }
            catch (Exception e)
            {
                Debug.LogError("RefreshQuestion exception:" + e);
            }
        }

        /// <summary>
        /// The answer area goes into the right container and the statement goes into the statement
        /// component. The content's size then follows what it holds.
        /// </summary>
        private void RefreshLayoutLeftRight()
        {
            if (CurQuestion != null)
            {
                var mode = _isAnswerMode ? EQuestionContentMode.ExamAnswer : EQuestionContentMode.ExamQuestion;
                var question = CurQuestion.question;

                var rightContainer = Window.contentPane.GetChildByPath("leftRightLayOut.rightContainer").asCom;
                _questionContent = (question.template as QuestionTemplate) .CreateExamQuestionContent(rightContainer, question, mode);
                _questionContent.viewComponent = Window.contentPane;

                var statementRoot = Window.contentPane.GetChildByPath("leftRightLayOut.statement").asCom;
                _questionContent.QuestionDetailRoot = statementRoot;
                _questionContent.EnableAutoContentSize();
            }
        }

        /// <summary>
        /// The whole question goes into the up-down container, with the content sized
        /// automatically.
        /// </summary>
        private void RefreshLayoutUpDown()
        {
            if (CurQuestion != null)
            {
                var mode = _isAnswerMode ? EQuestionContentMode.ExamAnswer : EQuestionContentMode.ExamQuestion;
                var question = CurQuestion.question;

                var container = Window.contentPane.GetChildByPath("upDownLayOut").asCom;
                _questionContent = (question.template as QuestionTemplate).CreateExamQuestionContent(container, question, mode);
                _questionContent.viewComponent = Window.contentPane;
                _questionContent.EnableAutoContentSize();
            }
        }
        
        /// <summary>
        /// Compares the content's bottom edge in root coordinates with the Next button's position.
        /// When the content reaches below the button, the layout container gets a bottom margin of
        /// 170 for HORIZONTAL and 130 otherwise. Otherwise the margin goes back to zero.
        /// </summary>
        private void OnContentSizeChanged(EventContext context)
        {
            var content = context.sender as GComponent;
            var pt = new Vector2(content.x, content.height);
            var globalPt = content.LocalToRoot(pt, GRoot.inst);
            string layoutName = _layOutType == LayOutType.HORIZONTAL ? "leftRightLayOut.rightContainer" : "upDownLayOut";
            var layOutRoot = Window.contentPane.GetChildByPath(layoutName).asCom;
            var nextBtnPosition = CalculateNextButtonPosition(Vector2.zero);
            if (globalPt.y > nextBtnPosition.y)
            {
                int bottom = _layOutType == LayOutType.HORIZONTAL ? 170 : 130;
                var margin = layOutRoot.margin;
                margin.bottom = bottom;
                layOutRoot.margin = margin;
            }
            else
            {
                var margin = layOutRoot.margin;
                margin.bottom = 0;
                layOutRoot.margin = margin;
            }
        }

        /// <summary>
        /// Readiness is shown only in question mode. The default layout grays all four buttons,
        /// while other layouts fade the first pair to half alpha and gray the second pair.
        /// </summary>
        private void OnAnswerReady(bool ready)
        {
            if (!_isAnswerMode)
            {
                if (_layOutType == LayOutType.Default)
                {
                    _btnNext.GetController("gray").selectedIndex = ready ? 0 : 1;
                    _btnSubmit.GetController("gray").selectedIndex = ready ? 0 : 1;
                    _btnNext2.GetController("gray").selectedIndex = ready ? 0 : 1;
                    _btnSubmit2.GetController("gray").selectedIndex = ready ? 0 : 1;
                }
                else
                {
                    _btnNext.alpha = ready ? 1.0f : 0.5f;
                    _btnSubmit.alpha = ready ? 1.0f : 0.5f;
                    _btnNext2.GetController("gray").selectedIndex = ready ? 0 : 1;
                    _btnSubmit2.GetController("gray").selectedIndex = ready ? 0 : 1;
                }
            }
        }

        private void OnShowScrollDown(bool show)
        {
            _showScrollDown.selectedIndex = show ? 1 : 0;
        }

        /// <summary>
        /// Marks the result as shown, tracks it and opens one of two result popups; the gold
        /// variant also receives the question list. The popup's return value decides what follows:
        /// 0 reviews the answers, 1 finishes, and any other value redoes the exam.
        /// </summary>
        private async void ShowResult(int score, int rightNum, int wrongNum, int costTime, int goldNum = -1)
        {
            _hasShowResult = true;
            //上报打点
            WebAPI.Instance.TrackU3D(mProxy.BuildTrackU3DData("u3d_exam_show_result", score));
            int ret = 1;
            var lessonLevelUnitData = mProxy.GetLearningUnit()?.lessonLevelUnitData;
            var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            // The gold result popup is used only for units that give a gold reward.
            if (lessonLevelUnitData != null && lessonProxy.IsGoldRewardUnit(lessonLevelUnitData, false)) //是有金币奖励的
            {
                ret = await Facade.ShowWindowAsync("PopupExamResult2.Morton", new object[]{score, rightNum, wrongNum, costTime, goldNum, questions});
            }
            else
            {
                ret = await Facade.ShowWindowAsync("PopupExamResult.Morton", new object[]{score, rightNum, wrongNum, costTime, goldNum});
            }
            HotLog.LogTrack(MediatorName, "PopupMortonExamResult ", ret.ToString());

            if (ret == 0)
            {
                ShowAnswer();
                var courseProxy = (Facade.RetrieveProxy("CourseProxy") as CourseProxy);
                courseProxy?.LearningProxy.TrackMortonTestAnswerClickEvent();
            }
            else if (ret == 1)
            {
                OnFinishClick();
            }
            else
            {
                OnRedoClick();
            }
        }

        /// <summary>
        /// Enters review mode at the first wrong question, or at the first question if every answer
        /// is right.
        /// </summary>
        private void ShowAnswer()
        {
            if (questions.Count > 0)
            {
                int index = -1;
                curQuestionIndex = 0;
                for (int i=0; i < questions.Count; i++)
                {
                    if (!questions[i].IsRight)
                    {
                        index = i;
                        break;
                    }
                }

                if (index != -1)
                    curQuestionIndex = index;
            }
            else
            {
                curQuestionIndex = -1;
            }

            _isAnswerMode = true;
            SetAnswerCtrlPage(_isAnswerMode ? 1 : 0);
            _boxProgressCtrl?.SetSelectedPage("false");
            _topList.numItems = questions.Count;
            if (curQuestionIndex != -1)
            {
                _topList.selectedIndex = curQuestionIndex;
                _topList.ScrollToView(_topList.selectedIndex);
                RefreshQuestion();
                SetIsLastCtrlPage(curQuestionIndex == questions.Count - 1 ? 1 : 0);
            }
            else
            {
                SetIsLastCtrlPage(2);
            }
            UpdatePageButton();
            // When the redo button is closer than 100 units to the right arrow, the list is
            // narrowed by twice the shortfall. For example, a 60 unit gap narrows it by 80.
            float delta = _btnRedo.x - _btnRight.x;
            if (delta < 100)
            {
                _topList.width -= (int)(100 - delta) * 2;
            }
        }

        /// <summary>
        /// Moves the box progress bar to the share of finished questions, so 3 of 4 gives 75. The
        /// bar only moves forward and stops moving once the box is opened. Bubbles appear only when
        /// there are two or more questions and stay for two seconds. At 100 the box is marked
        /// opened locally, and the box popup shows the score and the right-answer count times the
        /// reward count.
        /// </summary>
        private async FSTask UpdateTreasureBoxWidgetProgress(int finishCnt)
        {
            var ctrlOpend = _boxProgressBar.GetController("opened");
            if (ctrlOpend.selectedPage == "true")
            {
                return;
            }
            int progress = (int)(finishCnt * 100f / questions.Count);
            if (progress > _boxProgressBar.value)
            {
                // The tween takes half a second, and the code then waits 250 ms before the bubble
                // logic runs.
                _boxProgressBar.TweenValue(progress, 0.5f).SetEase(EaseType.Linear);
            }
            await FSTask.Delay((int)(500 * 0.5f));

            //习题2个或以上才出现气泡
            if (questions.Count >= 2)
            {
                var popCtrl = _boxProgressBar.GetController("bubble");
                //进度包含50%精确判断
                if (finishCnt == Mathf.CeilToInt(questions.Count / 2))
                {
                    // The half count uses integer division before rounding, so with 4 or 5
                    // questions this bubble shows after the second finished question.
                    popCtrl.SetSelectedPage("jianchi");
                }
                else if (questions.Count > 2 && finishCnt == questions.Count - 1)
                {
                    popCtrl.SetSelectedPage("yidiandian");
                }

                //有气泡就2秒后消失
                if(popCtrl.selectedPage != "none")
                {
                    _boxBubbleTimer = 2f;
                }
            }

            //宝箱处理
            if (progress == 100)
            {
                await FSTask.Delay((int)(500*0.5f));

                // Marked as opened locally before the popup, so a later call returns early on the
                // opened controller.
                _treasureBoxData.isLocalOpened = true;

                ctrlOpend.SetSelectedPage("true");
                var data = new JsonData();
                data["score"] = _score;
                data["gold"] = _rightNum * _treasureBoxData.rewardCount;
                //金币奖励
                await Facade.ShowWindowAsync("PopupTreasureBox.Morton", new object[] { data });
            }
        }

        /// <summary>
        /// Hides the box page. The track call runs only when both proxies exist.
        /// </summary>
        private void OnClickBtnBeginAnswer()
        {
            _treasureBoxCtrl.SetSelectedPage("false");
            if(mCourseProxy != null && mCourseProxy.LearningProxy != null)
            {
                mCourseProxy.LearningProxy.TrackLearningTestingQuestionsStartClickEvent();
            }
        }
        
        /// <summary>
        /// In a live course the back button is hidden, and the menu button is shown only when
        /// isStudent is false.
        /// </summary>
        private void InitLiveCourse()
        {
            if (mProxy.isInLiveCourse==false)
                return;

            //接口视迅直播：不可返回，不可进菜单menu
            if (_btnBack != null)
                _btnBack.visible = false;
           if (_btnMenu != null)
             _btnMenu.visible = !this.mProxy.isStudent;//只有学生侧才隐藏menu.
        }
        /// <summary>
        /// Stops the current content's audio when the screen locks. Unlocking does nothing here.
        /// </summary>
        private void HandleLockScreen()
        {
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            var isLock = courseProxy.lockScreenData.LockScreen;
            if (isLock)
            {
                _questionContent.curAudio?.Stop();
                return;
            }
        }
        
        #region 铅笔盒键盘
        /// <summary>
        /// 键盘选择控制脚本
        /// </summary>
        private PopupSelectKeyboard _keyboardSelect;
        /// <summary>
        /// 键盘类型
        /// </summary>
        private eKeyboardType _keyboardType;

        /// <summary>
        /// Shows the selector, set to the current type, as a popup below the settings button.
        /// </summary>
        private void OnClickSettings()
        {
            _keyboardSelect.SetKeyboard(_keyboardType);
            GRoot.inst.ShowPopup(_keyboardSelectView, _btnSetting, PopupDirection.Down);
        }

        /// <summary>
        /// Chooses the keyboard for fill-in content. With no unit detail it uses the system
        /// keyboard. Otherwise a saved preference wins, where 1 selects the non-system keyboard,
        /// and without one the unit detail's flag decides. The result is pushed to the current
        /// fill-in content.
        /// </summary>
        private void InitBlankKeyboardType()
        {  
            if (!(_questionContent is CompletionExamQuestionContent))
                return;

            _keyboardType = eKeyboardType.System;
            var unitData = mProxy.GetLearningUnit();
            var unitDetail = unitData?.detailInfo;
            if (unitDetail == null)
            {
                //没RM数据
                _keyboardType = eKeyboardType.System;
            }
            else if (unitDetail != null && mProxy.HasKeyboardPlayerPref() )
            {
                // RM有这个字段数据 切用户有设置数据
                int keyboard = mProxy.GetKeyboardPlayerPref(0);
                _keyboardType = keyboard == 1 ? eKeyboardType.DraviLix : eKeyboardType.System;
            }
            else
            {
                //RM有这个字段数据 切用户无设置数据
                _keyboardType = unitDetail.enableDravilixKeyboard ? eKeyboardType.DraviLix : eKeyboardType.System;
            }
            var completionQuestion = _questionContent as CompletionExamQuestionContent;
            completionQuestion?.OnKeyboardTypeChanged(_keyboardType);
        }
        private  void OnKeyboardTypeChanged(eKeyboardType keyboardType)
        {   
            // The choice is saved as 1 for the Dravilix keyboard and 0 for the system one, then
            // applied to the current fill-in question.
            mProxy.SetKeyboardPlayerPref(keyboardType == eKeyboardType.System ? 0 : 1);
            InitBlankKeyboardType();
        }

        #endregion

      
        /// <summary>
        /// Root position of the active Next button plus the offset; the lowAge theme uses the
        /// second button. Returns zero when that button is missing.
        /// </summary>
        private Vector2  CalculateNextButtonPosition(Vector2 offset)
        {
            GButton btnNext = _nextBtnThemeCtrl.selectedPage == "lowAge" ? _btnNext2 : _btnNext;
            if (btnNext != null)
            {
                return btnNext.LocalToRoot(Vector2.zero + offset, GRoot.inst);
            }
            return Vector2.zero;
        }

        /// <summary>
        /// Toggles the title bar's gold display. Does nothing before the title bar is wired.
        /// </summary>
        public void SetGoldVisible(bool visible)
        {
            var showCtrl = _titleBar?.GetController("showGold");
            showCtrl?.SetSelectedPage(visible ? "true" : "false");
        }

        /// <summary>
        /// Returns null before RegisterUIListeners has set _titleBar.
        /// </summary>
        public GComponent GetGoldLabel()
        {
            return _titleBar?.GetChild("gold").asCom;
        }

        public GComponent GetDifficultyCom()
        {
            return _titleBar?.GetChild("difficulty").asCom;
        }

        public void SetDifficultyVisible(bool visible)
        {
            var showCtrl = _titleBar?.GetController("showDifficulty");
            showCtrl?.SetSelectedPage(visible ? "true" : "false");
        }

        /// <summary>
        /// The target covers the whole exam, not only the question passed in. Base counts are
        /// summed over every question, scaled by the class-exam all-correct weight when that rule
        /// exists, and rounded to three decimals. For example, bases 1.5, 2 and 2.25 with weight
        /// 1.2 give 6.9.
        /// </summary>
        public double GetGoldTargetCount(Dravilix.Morton3D.Player.Question question)
        {
            var goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;
            double targetCount = 0;
            foreach(var item in questions)
            {
                //因为最终结果不四舍五入，所以这里也不方便四舍五入，避免显示的总金币与实际总金币不一致
                targetCount += goldProxy.model.GetQuestionBaseCount(item.question);
            }
            var weight= goldProxy.model.GetQuestionRule("CLASS_EXAM")?.behaviorWeights;
            if (weight != null)
            {
                targetCount *= weight.allCorrectWeight;
            }
            return Math.Round(targetCount, 3);
        }

        /// <summary>
        /// The label's type page is always all, whatever question is passed in.
        /// </summary>
        public void UpdateGoldLabelType(Dravilix.Morton3D.Player.Question question)
        {
            var goldLabel = GetGoldLabel();
            if (goldLabel != null)
            {
                string type = "all";
                goldLabel.GetController("type")?.SetSelectedPage(type);
            }
        }
        /// <summary>
        /// Delegates to the gold proxy for the given question.
        /// </summary>
        public bool NeedShowGold(Dravilix.Morton3D.Player.Question question)
        {
            var goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;
            return goldProxy.NeedShowGold(question);
        }

        /// <summary>
        /// Difficulty is shown for every question.
        /// </summary>
        public bool NeedShowDifficulty(Dravilix.Morton3D.Player.Question question)
        {
            return true;
        }

        /// <summary>The wrong answers of the exam, counted once its result was shown (0 before).</summary>
        public int GetWrongTimes()
        {
            return _hasShowResult ? _wrongNum : 0;
        }
    }
}

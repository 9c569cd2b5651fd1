/*
 * Runs the FairyGUI popup that hosts the Scratch code IDE for course questions, homework, exam
 * papers, homework editing, free creation and live courses. OnCreate finds the buttons and one
 * shared message box and binds their handlers. OnRegister resets the per-session flags, picks the
 * layout and answer builder in InitIde, and subscribes Update; OnRemove tears the session down. In
 * between, PureMVC notifications from the IDE (run results, saves, quit requests, homework commit
 * status) drive success, fail and submit-guide feedback, and exits go through QuitIDE. The
 * handlers share flags such as _closing, _hasMsgBoxShown and _hasShownReward so exits and dialogs
 * do not overlap, and sb3 uploads are deduplicated by MD5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Runtime;
using Dravilix.Morton3D.Player;
using static IDEGUI.Data.DataIDE;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using ScratchIDE.Proxy;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Utility;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;
using Scripts.Hotfix.LiveCourseMorton;
using DG.Tweening;
using Scripts.Hotfix;
using VeryFS.Framework.Runtime.MVC;
using DG.Tweening.Core.Easing;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Besides driving the IDE view, the class answers the gold and behaviour-info queries of
    /// IQuestionGold and IQuestionBehaviorInfo through the members near the end. Those answers come
    /// from the homework flag, the GoldProxy and the current question's Scratch2D template.
    /// </summary>
    public class ScratchViewController : MediatorViewController, IQuestionGold, IQuestionBehaviorInfo
    {
        /// <summary>
        /// Log tag passed to the HotLog trace and track calls made by this controller.
        /// </summary>
        private const string TAG = "ScratchViewController";
        /// <summary>
        /// 自动存盘
        /// </summary>
        protected const int AUTO_SAVE = 1;

        /// <summary>
        ///  点击了存盘按钮
        /// </summary>
        protected const int BTN_SAVE = 2;

        /// <summary>
        ///  点击了后退按钮
        /// </summary>
        protected const int BACK_SAVE = 3;

        /// <summary>
        ///  点击了提交作业
        /// </summary>
        protected const int HOMEWORK_SAVE = 4;

        /// <summary>
        /// 跳过该题
        /// </summary>
        protected const int SKIP_SAVE = 5;

        /// <summary>
        /// Values of H5ButtonConfig.buttonDisplayRule, compared case-insensitively. Only the two
        /// error-count rules are matched by name. Any other rule, including BY_DELAY or a missing
        /// one, takes the delay path in H5NeedDelayPath.
        /// </summary>
        private const string H5DisplayRuleByDelay = "BY_DELAY";
        private const string H5DisplayRuleByErrorCount = "BY_ERROR_COUNT";
        private const string H5DisplayRuleByDelayErrorCount = "BY_DELAY_ERROR_COUNT";

        protected AppProxy _appProxy;
        /// <summary>
        /// Page 0 while the top container is shown, page 1 after IDE_TOP_CONTAINER_STATUS reports
        /// it hidden. ShowSubmitGuide treats page 1 as the IDE being full screen and defers or
        /// adjusts the guide.
        /// </summary>
        protected Controller topController;
        protected Controller _uiStyleController;
        protected Controller _savePosCtrl;
        protected Controller _redoPosCtrl;

        /// <summary>
        /// Null when the view component is not a PopupWindow. Every lookup through
        /// Window.contentPane in this class assumes that it is one.
        /// </summary>
        protected PopupWindow Window => ViewComponent as PopupWindow;

        protected Controller _nodeTypeCtrl;
        protected Controller _examCtrl;
        /// <summary>
        /// Fallback parameters that InitIde uses when args[0] is not a PopupScratch2DMortonParam.
        /// The field is static, so one instance serves every controller.
        /// </summary>
        protected static readonly PopupScratch2DMorton.PopupScratch2DMortonParam DefaultParam = new PopupScratch2DMorton.PopupScratch2DMortonParam();

        // 判断是否确认退出的弹窗是否打开
        protected bool _hasMsgBoxShown = false;

        /// <summary>
        /// Single-click latch for the message box buttons. Each button handler returns while it is
        /// true and sets it before running its callback. Every method that opens a message-box
        /// layout clears it, so one showing accepts exactly one button click.
        /// </summary>
        protected bool btnHasClicked = false;
        protected float _twoSeconds = 2;
        protected float _oneSecond = 1;
        protected GButton _btnExamRedo;
        protected GButton _btnExamSave;
        protected GButton _btnExamComplete;
        protected GButton _btnTranslate;

        protected Controller _viewHomeworkCtrl;
        protected GButton _btnViewHomeworkExit;
        protected GButton _btnViewHomeworkRedo;
        protected GButton _btnViewHomeworkSubmit;

        protected GButton _btnSave;
        protected GButton _btnRedo;
        protected GButton _btnComplete;
        protected GButton _btnMenu;
        protected GButton _btnTask;
        protected GButton _btnBack;
        protected GButton _btnQuit;
        protected GButton _btnFinishShare;

        protected GGraph inputTitleBg;
        protected GTextInput inputTitle;
        /// <summary>
        /// Set by any edit of the title input. The focus-out handler consumes it to decide whether
        /// to flash the state image.
        /// </summary>
        protected bool InputStateChanged = false;
        protected GImage inputTitleState;

        protected GComboBox comboboxFile;
        protected GComboBox comboboxFileExtension;
        protected GButton btnUpload;

        protected GComponent _classViewCom;
        public ClassViewController _classViewController;

        protected GComponent msgbox;

        /// <summary>
        /// Controller of the shared message box. Each Show method picks its layout by index: 0
        /// wait, 2 fail, 4 notify, 5 confirm, 6 error, 8 success, 9 OJ wait, 10 edit-homework
        /// success.
        /// </summary>
        protected Controller msgboxMode;
        protected GButton btnRight;
        /// <summary>
        /// Whichever Show method last opened the message box swaps these callbacks. The left button
        /// also hides the box and frees the spines after its callback; the right and middle buttons
        /// leave that to the callback.
        /// </summary>
        protected Action RightBtnCallback;
        protected GButton btnLeft;
        protected Action LeftBtnCallback;
        protected GButton btnMiddle;
        protected Action MiddleBtnCallback;

        /// <summary>
        /// _isRedo marks a reload started by ShowRedo, and _isLoadLocal marks a local sb3 load. If
        /// either is set, OnRemove keeps the app's free-creation flag. For a redo it also opens the
        /// loading window before clearing _isRedo.
        /// </summary>
        protected bool _isRedo = false;
        protected bool _isLoadLocal = false;
        protected CourseProxy _courseProxy;
        protected bool _isHomework = false;
        protected bool _isFreeCreation = false;
        protected bool _isEditHomework = false;
        protected bool _checkNoInput = false;
        protected bool _disposed = false;
        protected UnitItemMoton _learningUnit = null;
        /// <summary>
        /// Sb3 URL of the question template, captured in ShowRedo just before the IDE reloads.
        /// </summary>
        protected string _savedSb3UrlThisRound = null;
        private string usedModuleId = "";

        protected GComponent parentGuide = null;
        protected GObject stageHolder = null;
        protected GObject startButton = null;
        protected GLoader3D startAnimLoader = null;
        protected UISpineLoader startAnimSpine = null;
        protected GComponent _submitAnimWidget;
        protected GLoader3D submitAnimLoader;
        protected GImage _submitHandImg;
        protected Controller _submitHandCtl;
        protected UISpineLoader submitAnimSpine;
        protected GLoader3D caidaiLoader;
        protected UISpineLoader caidaiSpine;
        protected GLoader3D dravilixLoader;
        protected UISpineLoader dravilixChenggongSpine;
        protected UISpineLoader dravilixShibaiSpine;

        /// <summary>
        /// Passed to the challenge-goal click tracking. The task button skips that tracking when
        /// the value is 2.
        /// </summary>
        protected int _challengeGoalShowType = 0;
        protected int _uploadFailCount = 0;

        /// <summary>
        /// Successful runs in this IDE session, raised by each IDE_SAVE whose body is AutoSave.
        /// BuildAnswerMethod adds the template's IdeRunHistory to it. ShowRedo folds it into that
        /// history before a reload.
        /// </summary>
        public int RunSuccessTimes = 0;

        protected bool _closing = false;   
        /// <summary>
        /// No-input checking is wanted only while no blocks are running. UpdateCheckNoInput reads
        /// this every frame and notifies only when the value changes.
        /// </summary>
        protected virtual bool ShouldCheckNoInput => !ScratchIDEProxy.IsBlockRunning;
        public bool Closing => _closing;
        public GButton ButtonTask => _btnTask;
        /// <summary>
        /// Run result for the question: 2 before any result arrives, 0 failed, 1 passed. Both
        /// result handlers update it only while it is not 1, so a pass is kept even if a later run
        /// fails.
        /// </summary>
        protected int _isRight = 2;
        /// <summary>
        /// Set together with _closing when QuitIDE starts. The failure dialogs and the
        /// commit-status handler clear both flags so the user can act again.
        /// </summary>
        protected bool _saving = false;
        private Boolean isFromExtionsion = false;
        /// <summary>
        /// Millisecond timestamp of the last complete-button click, taken in HookClickBtnComplete.
        /// TrackHomeworkSubmit reports the time since then as submitInterval.
        /// </summary>
        protected Int64 _startCommitTime = 0;
        protected bool _hasFinishedQuestion = false;
        protected bool _hasWaiting = false;
        protected bool _homeworkSubmitted = false;
        protected bool _captureScreening = false;
        /// <summary>
        /// Set when a success dialog opens. While it is true, QuitIDE returns at once, IDE_QUIT is
        /// ignored, and IDE_RESULT opens no second success dialog.
        /// </summary>
        protected bool _hasShownReward = false; // 背景板是之前提交后的绿金刚（倒计时5秒后自动关闭界面）
        /// <summary>
        /// Arguments are project URL, capture URL, result code (_isRight), block operation records
        /// and save type. The save-type codes are the constants above: 1 auto save, 2 save button,
        /// 3 back, 4 homework submit, 5 skip. Only 4 sets the answer's homework flag. InitIde
        /// assigns the delegate.
        /// </summary>
        protected Func<string, string, int, Dictionary<string, BlockOperationRecord>, int, IQuestionAnswer> BuildAnswerMethod = null;
        protected Texture2D _lastCapture = null;
        /// <summary>
        /// Set when the submit guide is asked for while the IDE is full screen. The
        /// IDE_TOP_CONTAINER_STATUS handler replays the guide, without the hand move, once the top
        /// container returns.
        /// </summary>
        protected bool _submitOpendInFullScreen = false;
        protected ScratchExitAction _lastExitAction;
        protected bool _leaveCourse = false;
        /// <summary>
        /// Upload cache keyed by the MD5 of the sb3 bytes. Finished uploads map to their URL, and
        /// in-flight ones are listed so a second request for the same bytes can wait or skip.
        /// InitUploadCache clears both on each registration.
        /// </summary>
        private Dictionary<string, string> _uploadedSb3 = new Dictionary<string, string>();
        private List<string> _uploadingSb3 = new List<string>();
        /// <summary>
        /// Time of the last successful upload. It is reset together with the cache.
        /// </summary>
        protected float _lastUploadSuccessTime = Time.realtimeSinceStartup;

        protected string _customType;
        protected string _title;
        protected string _defaultCoverUrl;
        protected string _lastHomeworkCapture = "";
        /// <summary>
        /// Last sb3 bytes read from the IDE. UploadSb3 with useCache uploads these bytes instead of
        /// asking the IDE again.
        /// </summary>
        protected byte[] _lastHomework = null;
        protected HardwareConnectWidgetXiaobu _xiaobu;
        /// <summary>
        /// Copy of the block operation records taken together with _lastHomework, so a cached
        /// upload reports the records that match those bytes.
        /// </summary>
        protected Dictionary<string, BlockOperationRecord> _blockOperationRecords;

        /// <summary>
        /// State of the H5 hint button. It holds the created component, whether the button has been
        /// shown, whether an error-count show is pending, the entry audio URL being loaded or
        /// played, and the latest run-fail count.
        /// </summary>
        private GComponent _btnJinNang;
        private bool _h5ButtonShown;
        private bool _h5ErrorCountShowScheduled;
        private string _h5EntryAudioUrl;
        private int _h5CodeErrorCount;

        /// <summary>
        /// Empty array returned by ListNotificationInterests.
        /// </summary>
        private static readonly string[] notificationInterests = new string[0];

        public ScratchViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
        }

        /// <summary>
        /// Looks up each child by name in the popup's content pane and binds its handler.
        /// onClick.Set and onChanged.Set replace any earlier handler instead of adding another.
        /// InitExamButton runs right after _appProxy is fetched because it reads the exam flags
        /// through it.
        /// </summary>
        public override void OnCreate()
        {
            _appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");
            GComponent com = Window.contentPane;

            InitExamButton();
            _redoPosCtrl = com.GetController("redo_pos");

            topController = com.GetController("status");

            _btnRedo = com.GetChild("btnRedo").asButton;
            _btnRedo.GetController("act").SetSelectedPage("redo");
            // The handler reads parentGuide at click time. That field is found further down in
            // OnCreate, so the check works although the handler is bound before that lookup.
            _btnRedo.onClick.Set(() =>
            {
                if (_closing) return;
                if (parentGuide.visible) return;
                ShowRedo();
            });
            _btnSave = com.GetChild("btnSave").asButton;
            _btnSave.GetController("act").SetSelectedPage("save");
            _btnSave.onClick.Set(() =>
            {
                OnClickSave();
            });

            _btnTranslate = com.GetChild("btn_translate").asButton;
            _btnTranslate.onClick.Set(OnTranslateClick);
            _btnTranslate.selected = false;


            _btnComplete = com.GetChild("btnComplete").asButton;
            _btnComplete.GetController("act").SetSelectedPage("complete");
            _btnComplete.enabled = false;
            _btnComplete.onClick.Set(OnClickBtnComplete);

            _btnMenu = com.GetChild("btnMenu").asButton;
            _btnMenu.GetController("act").SetSelectedPage("menu");
            _btnMenu.onClick.Set(ShowSceneMenuAsync);

            _btnTask = com.GetChild("btnTask").asButton;
            // Tracks the click only when a question and its learning proxy exist, and never when
            // _challengeGoalShowType is 2. The manual-open notification and the popup with
            // automatic false happen in every case.
            _btnTask.onClick.Set(() =>
            {
                if (_courseProxy != null && _courseProxy.LearningProxy != null && _courseProxy.CurQuestion != null)
                {
                    if (_challengeGoalShowType != 2)
                    {
                        _courseProxy.LearningProxy.ChallengeGoalItemClickEvent(_challengeGoalShowType);
                    }

                }
                Facade.SendNotification("EVT_ON_MANUAL_CLICK_POPUP_TASK_OPEN");
                OpenTaskPopup(false);
            });

            _btnBack = com.GetChild("btnBack").asButton;
            _btnBack.onClick.Set(() =>
            {
                // The back button goes through OnExitClass, which checks _closing and then asks
                // before leaving.
                OnClickBack();
            });

            _btnQuit = com.GetChild("btnQuit").asButton;
            _btnQuit.GetController("act").SetSelectedPage("quit");
            _btnQuit.onClick.Set(() =>
            {
                OnFreeClickBack();
            });

            inputTitleBg = com.GetChild("inputTitleBg").asGraph;
            inputTitleBg.onClick.Set(() =>
            {
                // Clicking the background behind the title input puts the caret after the last
                // character.
                inputTitle.SetSelection(inputTitle.text.Length, 0);
            });
            inputTitle = com.GetChild("inputTitle").asTextInput;
            inputTitle.onChanged.Set(() =>
            {
                InputStateChanged = true;
            });
            inputTitleState = com.GetChild("inputTitleState").asImage;
            inputTitleState.visible = false;
            // Moving stage focus to the state image takes it off the input. The image then shows
            // for one second, and only if the text changed since the last focus-out.
            inputTitle.onFocusOut.Set(async () =>
            {
                Stage.inst.focus = inputTitleState.displayObject;
                if (!InputStateChanged)
                    return;

                InputStateChanged = false;
                inputTitleState.visible = true;

                await FSTask.Delay(1000);
                inputTitleState.visible = false;
            });

            comboboxFile = com.GetChild("comboboxFile").asComboBox;
            // Item 0 saves the project to a local file and item 1 opens one; this order matches
            // the list Translate writes. Each choice is tracked first with the subject id of the
            // current free-creation type.
            comboboxFile.onChanged.Set(() =>
            {
                var freeCreationProxy = (FreeCreationProxy)Facade.RetrieveProxy("FreeCreationProxy");
                var subjectId = freeCreationProxy.CreationTypeToSubjectId(freeCreationProxy.CurFreeCreationType);
                if (comboboxFile.selectedIndex == 0)
                {
                    JsonData data = new JsonData();
                    data["subjectId"] = subjectId;
                    _appProxy.TrackSensorsEvent("u3d_creatSys_ide_saveToLocal_click", data);
                    _saveSb3ToLocal();
                }
                else if (comboboxFile.selectedIndex == 1)
                {
                    JsonData data = new JsonData();
                    data["subjectId"] = subjectId;
                    _appProxy.TrackSensorsEvent("u3d_creatSys_ide_openFromLocal_click", data);
                    _loadSb3FromLocal();
                }
            });

            btnUpload = com.GetChild("btnSubmit").asButton;
            // The click is tracked, then the work is submitted with status PUBLISHED and the
            // default tips flag.
            btnUpload.onClick.Set(() =>
            {
                var freeCreationProxy = (FreeCreationProxy)Facade.RetrieveProxy("FreeCreationProxy");
                var subjectId = freeCreationProxy.CreationTypeToSubjectId(freeCreationProxy.CurFreeCreationType);
                JsonData data = new JsonData();
                data["subjectId"] = subjectId;
                _appProxy.TrackSensorsEvent("u3d_creatSys_ide_submit_click", data);
                FreeCreationUpLoadAsync("PUBLISHED");
            });

            // Parts of the parent guide. ShowParentGuide sizes the stage holder and places the
            // start button inside this component.
            parentGuide = com.GetChild("parentGuide").asCom;
            stageHolder = parentGuide.GetChild("stageHolder");
            startButton = parentGuide.GetChild("startBtn");
            startAnimLoader = parentGuide.GetChild("startAnim").asLoader3D;

            // ShowSubmitGuide moves this widget under GRoot as a popup. OnRemove puts it back into
            // the content pane.
            _submitAnimWidget = com.GetChild("submitAnim").asCom;
            submitAnimLoader = _submitAnimWidget?.GetChild("anim").asLoader3D;

            _savePosCtrl = com.GetController("btn_save_pos");

            comboboxFileExtension = com.GetChild("comboboxFile_extension").asComboBox;
            comboboxFileExtension.onChanged.Set(() =>
            {
               if(comboboxFile.selectedIndex == 0) _saveSb3ToLocal();
            });

            _submitHandCtl = com.GetController("submitHand");
            _submitHandImg = com.GetChild("submitHand").asImage;
            // The hardware helper widget receives this controller and the xiaobu child.
            // HandleNotification forwards every notification that reaches its end to the widget,
            // and OnRemove releases it.
            _xiaobu = new HardwareConnectWidgetXiaobu(this, com.GetChild("xiaobu").asCom);
            // By this point every child the next steps touch has been found. InitLiveCourse
            // disables _btnQuit and _btnBack, and the Init calls before it create the share and
            // view-homework buttons that Translate relabels later.
            InitMsgBox(com);
            InitFinishShareButton(com);
            InitViewHomeworkButton(com);
            InitLiveCourse();
        }

        /// <summary>
        /// The is_exam controller uses page 0 for the normal layout, 1 for an exam paper and 2 for
        /// an exam paper in answer-analysis mode. The exam redo and save buttons repeat the guards
        /// of the ordinary ones. The exam complete button first asks for confirmation.
        /// </summary>
        private void InitExamButton()
        {
            GComponent com = Window.contentPane;
            _examCtrl = com.GetController("is_exam");
            _examCtrl.SetSelectedIndex(0);
            _btnExamComplete = com.GetChild("btnExamComplete").asButton;
            _btnExamComplete.onClick.Set(ConfirmComplete);
            _btnExamRedo = com.GetChild("btnExamRedo").asButton;
            _btnExamRedo.onClick.Set(() =>
            {
                if (_closing) return;
                if (parentGuide.visible) return;
                ShowRedo();
            });
            _btnExamSave = com.GetChild("btnExamSave").asButton;
            _btnExamSave.onClick.Set(() =>
            {
                OnClickSave();
            });
            _btnExamComplete.GetController("act").SetSelectedPage("complete");
            _btnExamRedo.GetController("act").SetSelectedPage("redo");
            _btnExamSave.GetController("act").SetSelectedPage("save");
            if (IsExamPaper())
            {
                _examCtrl.SetSelectedIndex(_appProxy.isExamAnalyzeMode ? 2 : 1);
            }
        }

        /// <summary>
        /// Applies the toggle's current state. OnRegister also calls this so the labels match the
        /// toggle at the start of each session.
        /// </summary>
        private void OnTranslateClick()
        {
            if (this._btnTranslate != null)
            {
                this.Translate(this._btnTranslate.selected);
            }
        }

        /// <summary>
        /// Sets fixed English or Chinese labels on the buttons' text fields and tells the IDE
        /// through IDEProxy.OnLanguageChange. The whole body sits in one try, so a missing child
        /// logs the exception and leaves every label after it unchanged.
        /// </summary>
        protected virtual void Translate(bool en)
        {
            try
            {
                VeryFS.Framework.App.Log.Info($"[Translate] #### Translate en={en}");
                IDEProxy.OnLanguageChange?.Invoke(en ? "en" : "zh");

                // redo
                (this._btnExamRedo.GetChild("n14").asTextField).text = en ? "Redo" : "重做";
                // save
                (this._btnExamSave.GetChild("n14").asTextField).text = en ? "Save" : "保存";
                // complete
                (this._btnExamComplete.GetChild("n14").asTextField).text = en ? "Complete" : "完成";
                // exit
                (this._btnViewHomeworkExit.GetChild("n14").asTextField).text = en ? "Exit" : "退出";
                // _btnHomeworkReplace
                (this._btnViewHomeworkRedo.GetChild("n14").asTextField).text = en ? "Redo" : "重做";

                (this._btnViewHomeworkSubmit.GetChild("n14").asTextField).text = en ? "Submit" : "提交";

                (this._btnSave.GetChild("n14").asTextField).text = en ? "Save" : "保存";
                (this._btnRedo.GetChild("n14").asTextField).text = en ? "Redo" : "重做";

                // The complete button's act page decides its label. Page 2 reads as submit and
                // page 9 as resubmit, which are the pages InitIde and SetSubmitBtnSaving choose
                // for homework. Any other page reads as complete.
                if (this._btnComplete.GetController("act").selectedIndex == 2)
                {
                    // submit
                    (this._btnComplete.GetChild("n14").asTextField).text = en ? "Submit" : "提交";
                }
                else if (this._btnComplete.GetController("act").selectedIndex == 9)
                {
                    (this._btnComplete.GetChild("n14").asTextField).text = en ? "Resubmit" : "重新提交";
                }
                else
                {
                    (this._btnComplete.GetChild("n14").asTextField).text = en ? "Complete" : "完成";
                }
                // menu
                (this._btnMenu.GetChild("n14").asTextField).text = en ? "Menu" : "选关";
                // finish share
                this._btnFinishShare.RemoveRelation(this._btnFinishShare.GetChild("n14"), RelationType.RightExt_Right);
                // Ties the finish-share button's width to its n19 label instead of n14, before
                // n19's text changes length.
                this._btnFinishShare.AddRelation(this._btnFinishShare.GetChild("n19"), RelationType.Width);
                (this._btnFinishShare.GetChild("n19").asTextField).text = en ? "Finish Share" : "完成分享";
                // submit
                (this.btnUpload.GetChild("n14").asTextField).text = en ? "Submit" : "提交";
                // mini ide quit
                (this._btnQuit.GetChild("n14").asTextField).text = en ? "Exit" : "退出";
                // mini ide comboboxFile
                (this.comboboxFile.GetChild("title1").asTextField).text = en ? "File" : "文件";
                // The item order must stay save first, open second, because the onChanged handler
                // in OnCreate maps index 0 to save and 1 to open.
                var cvalues = new string[] { en ? "Save to local" : "保存到本地", en ? "Open local file" : "打开本地作品" };
                this.comboboxFile.items = cvalues;
                // mini ide comboboxFileExtension
                (this.comboboxFileExtension.GetChild("title1").asTextField).text = en ? "File" : "文件";
            }
            catch (Exception e)
            {
                VeryFS.Framework.App.Log.Error(e);
            }
        }

        /// <summary>
        /// A result of 1 is the confirm button. The finish window is awaited before
        /// OnClickBtnComplete, so the exit starts only after that window has been shown.
        /// </summary>
        private async void ConfirmComplete()
        {
            VeryFS.Framework.App.Log.Info("[ExamPaper] scratch2d ConfirmComplete");
            _appProxy.ExamLearningProxy.TrackCompleteExamEvent();
            int ret = await UIModule.MsgBox("", "确认完成当前题目吗？", MsgBoxType.MB_OK_RETRY, "default");
            if (ret == 1)
            {
                // 弹出完成页面
                await Facade.ShowWindowAsync("PopupExamPaperFinish.Exam", new object[] { true });
                OnClickBtnComplete();
            }
        }

        /// <summary>
        /// Tracks only in free creation, and only when InitIde received a module id.
        /// </summary>
        private void TrackFreeCreationModel(string eventName)
        {
            if (_isFreeCreation && !string.IsNullOrEmpty(usedModuleId))
            {
                var dict = _appProxy.BuildCommonTrackProperties(false);
                dict["moduleId"] = usedModuleId;
                SensorsAnalytics.SensorsDataAPI.Track(eventName, dict);
            }
        }

        /// <summary>
        /// Selects the pc layout, or mobile for exam papers. InitIde may reset it to pc for the
        /// free-creation modes, and the save-button position chosen in InitIde reads this index.
        /// </summary>
        protected virtual void InitUIStyle()
        {
            _uiStyleController = Window.contentPane.GetController("uiStyle");
            _uiStyleController.SetSelectedPage("pc");
            if (IsExamPaper())
            {
                _uiStyleController.SetSelectedPage("mobile");
            }
        }

        /// <summary>
        /// 是不是学力提升练习
        /// </summary>
        /// <returns></returns>
        protected bool IsExamPaper()
        {
            // UIUtil decides this from the current learning unit. The result drives the exam
            // layout, the redo wording, the exit prompt, and skipping saves in analysis mode.
            return UIUtil.IsExamPaper(_appProxy.GetLearningUnit());
        }

        /// <summary>
        /// Binds the one message box that all Show methods share. It starts hidden, and its layout
        /// is picked through msgboxMode.
        /// </summary>
        protected virtual void InitMsgBox(GComponent com)
        {
            msgbox = com.GetChild("msgbox").asCom;
            msgboxMode = msgbox.GetController("mode");
            msgbox.visible = false;
            caidaiLoader = msgbox.GetChild("caidai").asLoader3D;
            dravilixLoader = msgbox.GetChild("dravilix").asLoader3D;
            btnRight = msgbox.GetChild("btnRight").asButton;
            // The right and middle buttons only run their callback and leave closing the box to
            // it. The close button further down hides the box without a callback and without
            // touching the click latch.
            btnRight.onClick.Set(() =>
            {
                if (btnHasClicked) return;
                btnHasClicked = true;
                RightBtnCallback?.Invoke();
            });
            btnLeft = msgbox.GetChild("btnLeft").asButton;
            btnLeft.onClick.Set(() =>
            {
                if (btnHasClicked) return;
                btnHasClicked = true;
                LeftBtnCallback?.Invoke();
                msgbox.visible = false;
                DestroySpine();
            });
            btnMiddle = msgbox.GetChild("btnMiddle").asButton;
            btnMiddle.onClick.Set(() =>
            {
                if (btnHasClicked) return;
                btnHasClicked = true;
                MiddleBtnCallback?.Invoke();
            });
            var btnClose = msgbox.GetChild("btnClose").asButton;
            btnClose.onClick.Set(() =>
            {
                msgbox.visible = false;
            });
        }

        /// <summary>
        /// 初始化对接airTest框架的代理
        /// </summary>
        protected virtual void InitAirTestDelegate()
        {
        }

        /// <summary>
        /// Runs on each registration of the view. It resets session state, builds the class view
        /// and IDE layout, then applies translation and asks the stage to hide. Being async void,
        /// any exception thrown after its first await does not reach the caller.
        /// </summary>
        public async override void OnRegister(object[] args)
        {
            if (AppDefines.IsTesting && AppDefines.IsAirTest)
            {
                InitAirTestDelegate();
            }
            _isEditHomework = false;
            _disposed = false;
            _taskAudioUrl = string.Empty;
            _courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
            // Homework editing comes from the current question's template. It later selects the
            // view-homework buttons, the exit action and the edit-homework success dialog.
            if (_courseProxy.CurQuestion != null && _courseProxy.CurQuestion.template != null)
            {
                _isEditHomework = _courseProxy.CurQuestion.template.editHomework;
            }
            InitUIStyle();


            // Each per-session flag is reset here, so nothing left from an earlier registration of
            // this controller blocks the new session: no pending close, shown reward, open prompt
            // or running countdown.
            _isRedo = false;
            _isLoadLocal = false;
            _isFreeCreation = false;
            _saving = false;
            _closing = false;
            _appProxy.CodeIdeType = CodeIDEType.Scratch;
            _appProxy.Status = AppStatus.InIDE;
            _isRight = 2;
            _homeworkSubmitted = false;
            _checkNoInput = false;
            ISCOUNTDOWNING = false;
            _hasFinishedQuestion = false;
            _hasMsgBoxShown = false;
            _hasShownReward = false;
            _leaveCourse = false;
            _uploadFailCount = 0;
            _submitOpendInFullScreen = false;
            // Clears the MD5 upload cache so uploads from an earlier session are not reused.
            InitUploadCache();
            if (parentGuide != null)
            {
                parentGuide.visible = false;
            }
            _submitHandCtl?.SetSelectedPage("none");
            _learningUnit = _appProxy.GetLearningUnit();
            // ShowParentGuide runs only when IsParentPrepareClass is true, and that property
            // returns false in this class.
            if (_learningUnit != null && _learningUnit.unitType == UnitTypeDefine.Parent
                                      && IsParentPrepareClass)
            {
                ShowParentGuide();
            }
            // If any init step throws, the error is tracked with code 2006 (outside debug and only
            // with a current question) and OnRegister returns. Update is then not subscribed if
            // the throw came before that line, and the translation and stage notification below
            // are skipped.
            try
            {
                InitClassView();
                InitIde(args);
                if (_courseProxy.CurQuestion != null)
                {
                    this.UpdateDifficulty(_courseProxy.CurQuestion);
                    this.UpdateGold(_courseProxy.CurQuestion);
                }
                InitH5Button();
                AppModule.onUpdate += Update;
            }
            catch (Exception e)
            {
                if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                {
                    _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id, _courseProxy.CurQuestion.template.name,
                        2006, e.ToString(), true);
                    Debug.LogErrorFormat("on register has e {0} with stack {1}", e.Message, e.StackTrace);
                }
                else
                    Debug.LogErrorFormat("on register has e {0} with stack {1}", e.Message, e.StackTrace);
                return;
            }
            // Relabels according to the toggle. OnCreate turned the toggle off, and nothing here
            // resets it between sessions.
            OnTranslateClick();
            Facade.SendNotification("EVENT_MORTON_STAGE_INVISIABLE");
        }

        private static bool isTaskButtonPosSet = false;

        /// <summary>
        /// 是否是关联课程准备课
        /// </summary>
        protected bool IsParentPrepareClass => false;
        
        /// <summary>
        /// Reads the mode parameters and configures buttons, exit action and answer builder for
        /// that mode. If args is null, args.Length throws and the catch falls back to DefaultParam;
        /// an args[0] of another type also keeps DefaultParam.
        /// </summary>
        protected virtual void InitIde(object[] args)
        {
            PopupScratch2DMorton.PopupScratch2DMortonParam param = DefaultParam;
            try
            {
                if (args.Length != 0 && args[0] is PopupScratch2DMorton.PopupScratch2DMortonParam)
                {
                    param = args[0] as PopupScratch2DMorton.PopupScratch2DMortonParam;
                }
            }
            catch (Exception)
            {
                param = DefaultParam;
            }
            _customType = param.CustomType;
            _defaultCoverUrl = param.CoverUrl;
            usedModuleId = param.moduleId;
            // With NoAnswer the complete button works at once. Otherwise it stays disabled until
            // IDE_RESULT or IDE_RESULT_WITHOUT_INCENTIVE enables it, unless a mode branch below
            // enables it first.
            if (param.NoAnswer)
            {
                _btnComplete.enabled = true;
            }
            else
            {
                _btnComplete.enabled = false;
            }
            _title = param.Title;
            // Hardware, Esp32 and 3D modes hide the language toggle.
            var isMakingMode = (param.Mode == ScratchIDEProxy.IDEMode.Esp32Software || param.Mode == ScratchIDEProxy.IDEMode.HardwareScratch || param.Mode == ScratchIDEProxy.IDEMode.Code3d);
            _btnTranslate.visible = !isMakingMode;
            topController?.SetSelectedIndex(0);
            if (msgbox != null) msgbox.visible = false;

            // Default answer builder. It logs an IDE snapshot event, then merges block operations
            // and run counts from earlier redos, which the template keeps in its history, into the
            // answer.
            BuildAnswerMethod = (projectUrl, captureUrl, isRight, blockOperationRecords, saveType) =>

            {
                WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_ide_snapshot",
                    new JsonData
                    {
                        ["sceneId"] = _courseProxy.LearningProxy.CurrentSceneId,
                        ["url"] = projectUrl,
                        ["save_type"] = saveType,
                        ["challange"] = GetChallengeName(),
                    }
                    ));
                // Worked example: RunSuccessTimes 2 and a template IdeRunHistory of 3 give
                // runTimes 5. An opcode dragged 4 times now and once before the last redo is
                // reported with DragTimes 5. The passed dictionary is changed in place, or a new
                // one is made when it is null.
                var runTimes = RunSuccessTimes;
                if (blockOperationRecords == null)
                {
                    blockOperationRecords = new Dictionary<string, BlockOperationRecord>();
                }

                var question = _courseProxy.CurQuestion?.template as Scratch2DMortonQuestionTemplate;
                if (question != null)
                {
                    foreach (var item in question.BlockOperationRecordHistory)
                    {
                        if (!blockOperationRecords.ContainsKey(item.Key))
                        {
                            blockOperationRecords[item.Key] = new BlockOperationRecord(item.Key);
                        }
                        blockOperationRecords[item.Key].DragTimes += item.Value.DragTimes;
                        blockOperationRecords[item.Key].AssignTimes += item.Value.AssignTimes;
                    }
                    runTimes += question.IdeRunHistory;
                }
                return new ScratchMortonAnswer(projectUrl, captureUrl, isRight, runTimes, blockOperationRecords.Values.ToList(), _customType,  saveType == HOMEWORK_SAVE);
            };

            _savePosCtrl?.SetSelectedIndex(0);
            // Code2d and Esp32Software use the free-creation layout. The file combobox shows, the
            // redo and save buttons take position 1, and leaving goes back to the main scene
            // through BackFromFreeCreation.
            switch (param.Mode)
            {
                case ScratchIDEProxy.IDEMode.Code2d:
                case ScratchIDEProxy.IDEMode.Esp32Software:
                    _uiStyleController.SetSelectedPage("pc");
                    Window.contentPane.GetController("free_creation").SetSelectedIndex(1);
                    _redoPosCtrl.SetSelectedIndex(1);
                    _lastExitAction = ScratchExitAction.BackFromFreeCreation;
                    _isFreeCreation = true;
                    comboboxFile.visible = true;
                    _savePosCtrl.SetSelectedIndex(1);
                    break;
                default:
                    // Units opened from the creative space or the extension class move the save
                    // button to position 2, but only with the pc style, which is index 0.
                    isFromExtionsion = (_learningUnit?.fromViewName == "CreativeSpace.Main" || _learningUnit?.fromViewName == "ExtensionClass.Main");
                    _savePosCtrl?.SetSelectedIndex((isFromExtionsion && _uiStyleController.selectedIndex == 0) ? 2 : 0);
                    (Window.contentPane.GetController("free_creation"))?.SetSelectedIndex(0);
                    _redoPosCtrl.SetSelectedIndex(0);
                    _lastExitAction = ScratchExitAction.BackFromQuestion;
                    if (_isEditHomework)
                    {
                        _lastExitAction = ScratchExitAction.BackFromViewHomework;
                    }
                    // Scratch, Code2Scratch and HardwareScratch count as homework. Their complete
                    // button shows page 9 (resubmit) if the template says homework was already
                    // submitted, otherwise page 2 (submit), and is enabled at once. Every other
                    // mode shows page 3.
                    _isHomework = param.Mode == ScratchIDEProxy.IDEMode.Scratch || param.Mode == ScratchIDEProxy.IDEMode.Code2Scratch || param.Mode == ScratchIDEProxy.IDEMode.HardwareScratch;
                    if (_isHomework)
                    {
                        var question2 = _courseProxy.CurQuestion?.template as CustomQuestionTemplate;
                        if (question2 != null && question2.HasAlreadySubmitHomework)
                            (_btnComplete.GetController("act"))?.SetSelectedIndex(9);
                        else
                            (_btnComplete.GetController("act"))?.SetSelectedIndex(2);
                        _btnComplete.enabled = true;
                    }
                    else
                    {
                        (_btnComplete.GetController("act"))?.SetSelectedIndex(3);
                    }
                    // Under AirTest the complete button is enabled whatever the mode.
                    if (AppDefines.IsAirTest)
                    {
                        _btnComplete.enabled = true;
                    }

                    // Page 1 of is_view_homework swaps in the view-homework submit, redo and exit
                    // buttons.
                    _viewHomeworkCtrl?.SetSelectedIndex(_isEditHomework ? 1 : 0);

                    // HardwareScratch and Code3d replace the delegate with one that merges history
                    // the same way but builds a HeardwareScratchMortonAnswer, which also carries
                    // _title.
                    if (param.Mode == ScratchIDEProxy.IDEMode.HardwareScratch || param.Mode == ScratchIDEProxy.IDEMode.Code3d)
                    {
                        BuildAnswerMethod = (projectUrl, captureUrl, isRight, blockOperationRecords, saveType) =>

                        {
                            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_ide_snapshot",
                                new JsonData
                                {
                                    ["sceneId"] = _courseProxy.LearningProxy.CurrentSceneId,
                                    ["url"] = projectUrl,
                                    ["save_type"] = saveType,
                                    ["challange"] = GetChallengeName(),
                                })
                            );
                            var runTimes = RunSuccessTimes;
                            if (blockOperationRecords == null)
                            {
                                blockOperationRecords = new Dictionary<string, BlockOperationRecord>();
                            }

                            var question = _courseProxy.CurQuestion?.template as Scratch2DMortonQuestionTemplate;
                            if (question != null)
                            {
                                foreach (var item in question.BlockOperationRecordHistory)
                                {
                                    if (!blockOperationRecords.ContainsKey(item.Key))
                                    {
                                        blockOperationRecords[item.Key] = new BlockOperationRecord(item.Key);
                                    }
                                    blockOperationRecords[item.Key].DragTimes += item.Value.DragTimes;
                                    blockOperationRecords[item.Key].AssignTimes += item.Value.AssignTimes;
                                }

                                runTimes += question.IdeRunHistory;
                            }
                            var p = new HeardwareScratchMortonAnswer(projectUrl, captureUrl, isRight, runTimes, blockOperationRecords.Values.ToList(), _customType, _title, saveType == HOMEWORK_SAVE);
                            return p;
                        };
                    }

                    break;
            }
            // Scratch3 代码新视窗
            InitScratch3Wind();

            // The share-node check selects page 1 of the nodetype controller, which holds the
            // finish-share button.
            UpdateShareNodeStatus();
        }

        /// <summary>
        /// Both branches build the class view on the same child. Only with a current question are
        /// tip-click counters and prompt data callbacks attached.
        /// </summary>
        protected virtual void InitClassView()
        {
            if (_courseProxy.CurQuestion == null)
            {
                _classViewCom = Window.contentPane.GetChild("classView").asCom;
                _classViewController = new ClassViewController(_classViewCom, Mediator);
            }
            else
            {
                _classViewCom = Window.contentPane.GetChild("classView").asCom;
                _classViewController = new ClassViewController(_classViewCom, Mediator);
                PromptTipsView tipsView = _classViewController.PromptTipsView;
                // Counts tip clicks on the current question. Answer tips raise AnalyzeClickCount,
                // and all other tips raise FeedbackClickCount.
                tipsView.ClickTipCallback = (isAnswer) =>
                {
                    if (isAnswer) _courseProxy.CurQuestion.AnalyzeClickCount += 1;
                    else _courseProxy.CurQuestion.FeedbackClickCount += 1;
                };

                GamePlayTemplate questionTemplate = _courseProxy.CurQuestion?.template;
                if (questionTemplate is Scratch2DMortonQuestionTemplate question)
                {
                    if (_appProxy.PromptDatas != null)
                    {
                        // The prompt data reads these values lazily. Stay time is measured on each
                        // call from the template's EnterTime, so it keeps growing while the IDE
                        // stays open.
                        _appProxy.PromptDatas.ClickStartTimesFunc = () =>
                        {
                            return ScratchIDEProxy.ClickStartCount;
                        };
                        _appProxy.PromptDatas.StayTimeFunc = () =>
                        {
                            return Time.realtimeSinceStartup - question.EnterTime;
                        };
                        _appProxy.PromptDatas.WrongTimesFunc = () => { return question.WrongTimes; };
                        _appProxy.PromptDatas.ClickStartTimesFunc = () => ScratchIDEProxy.ClickStartCount;
                    }
                }
                InitInteractionMessageHelperCallbacks();
            }
        }


        protected virtual void InitInteractionMessageHelperCallbacks()
        {
        }


        /// <summary>
        /// Page 1 of is_scratch3 selects the Scratch 3 layout. When auto-submit applies (the option
        /// is on and this is not homework), the complete button is hidden and the save and redo
        /// buttons take positions 4 and 2. Otherwise the button shows as an enabled upload button
        /// with positions 3 and 0. A code-tab toggle shows or hides the class view.
        /// </summary>
        private void InitScratch3Wind()
        {
            var isScratch3 =  IDEProxy.isOfficialIDE3;
            
            var state = Window.contentPane.GetController("is_scratch3");
            state.SetSelectedIndex(isScratch3 ? 1 : 0);
            _btnComplete.visible = true;
            if (isScratch3)
            {
                //都需要默认提交
                bool shouldAutoSubmit = IDEProxy.isOfficialIDE3 && IDEProxy.autoSubmitScratch3 && !_isHomework;
                IDEProxy.OnToggleTab += (isCodeRadioSelected) =>
                {
                    _classViewController?.TriggerViewVisible(isCodeRadioSelected);
                };
                _btnComplete.enabled = true;
                _btnComplete.grayed = false;
                _btnComplete.GetController("act").SetSelectedPage("upload");
                _btnComplete.visible = !shouldAutoSubmit;
                _savePosCtrl.SetSelectedIndex(shouldAutoSubmit ? 4 : 3);
                _redoPosCtrl.SetSelectedIndex(shouldAutoSubmit ? 2 : 0);
                OnSwitchIDEWind(1);
            }
        }

        /// <summary>
        /// Window-type changes reach the class view only for the official Scratch 3 IDE.
        /// CHANGE_IDE_SCREEN calls this with the body's first element, and InitScratch3Wind calls
        /// it with 1.
        /// </summary>
        public void OnSwitchIDEWind(int windType)
        {
            if (IDEProxy.isOfficialIDE3)
            {
                _classViewController?.SetWindowType(windType);
            }
        }

        /// <summary>
        /// Undoes the session: closes other windows except the lock screen, frees the H5 button,
        /// spines, guides and textures, restores app status, and unsubscribes Update. _disposed is
        /// set first.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.Trace("{0}.OnRemove()", new object[]
            {
                TAG
            });
            _disposed = true;
            DestroyH5Button();
            UIModule.CloseAllWindows(UIModule.IsSubWindowMode, new List<string> { "PopupLockScreen.Main" });
            ClearAirTestDelegate();
            
            SetGoldVisible(false);

            _classViewController?.OnRemove();
            _appProxy.Status = AppStatus.InClass;
            _courseProxy.CurQuestionViewRemoved = true;
            // The free-creation flag is kept when the removal comes from a redo or a local load.
            if (!_isRedo && !_isLoadLocal)
                _appProxy.IsFreeCreation = false;
            AppModule.onUpdate -= Update;
            // ShowSubmitGuide can leave the submit widget under GRoot as a popup. Moving it back
            // into the content pane lets the next session find it there.
            if (_submitAnimWidget != null && _submitAnimWidget.parent != Window.contentPane)
            {
                _submitAnimWidget.RemoveFromParent();
                Window.contentPane.AddChild(_submitAnimWidget);
            }

            _xiaobu?.OnRemove();

            DestroySpine();

            HideParentGuide();
            HideSubmitGuide();

            // The last capture and the shared TextureUtil texture are Unity objects, so they are
            // destroyed here explicitly rather than only dropped.
            if (_lastCapture != null)
            {
                Object.Destroy(_lastCapture);
            }

            _lastCapture = null;
            _lastHomework = null;
            if (TextureUtil.Tex != null)
            {
                Object.Destroy(TextureUtil.Tex);
                TextureUtil.Tex = null;
            }
            _checkNoInput = false;
            // The check is switched off with an explicit notification, because Update, which sends
            // changes, was already unsubscribed above.
            Facade.SendNotification("EVT_CHECK_NO_INPUT", _checkNoInput);
            
            if (_isRedo)
            {
                if (!PopupLoadingMediator.IsVisible) Facade.ShowWindowAsync("PopupLoading.Common");
                _isRedo = false;  // 先打开Loading, 再设置false,避免加载ide过程中删除题目导致ide泄漏
            }
            
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// Dispatches on the notification name. Afterwards every notification is also forwarded to
        /// the class view and the hardware widget. Cases that return instead of break (IDE_RESULT
        /// in a share node, and ESCAPEKEYDOWN) skip that forwarding.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_OPEN_BUY_ROLE_PANEL":
                    {
                        if (notification.Body != null)
                        {
                            // When present, the body is an object[] handed to the popup as its
                            // arguments.
                            object[] param = (object[])notification.Body;
                            Facade.ShowWindowAsync("PopupBuyRole.Morton", param);
                        }
                    }
                    break;
                case "EVT_OPEN_UNLOCK_CHARACTER":
                    {
                        if (notification.Body != null)
                        {
                            object[] param = (object[])notification.Body;
                            Facade.ShowWindowAsync("PopupUnlockCharacter.Morton", param);
                        }
                    }
                    break;
                case "EVT_EVT_GET_TOTAL_COIN_AND_PRODUCTS":
                    {
                        if (notification.Body != null && _appProxy.IsInWhiteList)
                        {
                            // The body is a long timestamp. Only users in the white list refresh
                            // the shelf info and coin total.
                            long time = (long)notification.Body;
                            WebAPI.Instance.UpdateShelfInfo(time);
                            WebAPI.Instance.GetTotalCoin(time);
                        }
                    }
                    break;
                case "EVT_MATERIAL_GUIDE":
                    {
                        if (notification.Body != null)
                        {
                            object[] body = (object[])notification.Body;
                            if (body != null && body.Length > 1)
                            {
                                // The body is [IDEGuideStep, Vector2]. The shop guide opens at
                                // that position only for steps the IDE data has not marked
                                // complete.
                                IDEGuideStep code = (IDEGuideStep)body[0];
                                Vector2 pos = (Vector2)body[1];
                                if (!ScratchIDEProxy.DataManagerInstance().IDEData.IsStepCompleted(code))
                                {
                                    Facade.ShowWindowAsync("PopupShopGuide.Morton", new object[] { code, pos }, false);
                                }
                            }
                        }
                    }
                    break;
                case "EVT_EXIT_CLASSROOM":
                    {
                        OnExitClass();
                    }
                    break;
                case "IDE_QUIT":
                    {
                        // An optional bool body marks a skip, which first reports the project
                        // comparison. When a success dialog is already up, the quit is ignored,
                        // because the dialog's own countdown finishes the question.
                        var isSkip = false;
                        if (notification.Body != null)
                        {
                            isSkip = (bool)notification.Body;
                        }
                        if (isSkip)
                        {
                            SendSkipProjectCompare();
                        }
                        if (!_hasShownReward)
                        {
                            if (_isHomework) QuitIDE(ScratchExitAction.FinishHomework, isSkip);
                            else QuitIDE(ScratchExitAction.FinishQuestion, isSkip);
                        }
                    }
                    break;
                case "IDE_QUIT_FREECREATION":
                    {
                        QuitIDE(ScratchExitAction.BackFromFreeCreation);
                    }
                    break;
                case "EVENT_LEAVE_QUESTION":
                    {
                        OnLeave();
                    }
                    break;
                case "EVENT_COMMIT_HOMEWORK":
                    {
                        // Handles the homework commit result. The upload-end notification goes out
                        // first, whatever the status.
                        Facade.SendNotification("EVENT_UPLOAD_END");
                        try
                        {
                            int statusCode = (int)notification.Body;
                            // Status 0 is a successful submission. It shows the saved state on the
                            // button for gold units, marks the homework submitted for this session
                            // and on the unit data, tracks it and opens the success dialog.
                            if (statusCode == 0)
                            {
                                EnsureShowSubmitBtnSaveSuccess();
                                // 提交成功
                                _homeworkSubmitted = true;
                                UnitItemMoton mLearningUnit = _appProxy.GetLearningUnit();
                                if (mLearningUnit != null && mLearningUnit.lessonLevelUnitData != null)
                                {
                                    mLearningUnit.lessonLevelUnitData.unitHomework.isCommitted = true;
                                }
                                TrackHomeworkSubmit();
                                JsonData eventParams = new JsonData()
                                {
                                    ["unitId"] = _appProxy.GetLearningUnit().unitId,
                                    ["chapter_id"] = _courseProxy.CurChapterId,
                                    ["session"] = _courseProxy.CurChapterSessionKey,
                                    ["node_id"] = _courseProxy.LearningProxy.CurrentNodeId,
                                    ["scene_id"] = _courseProxy.LearningProxy.CurrentSceneId
                                };
                                WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_class_homework_submit_success", eventParams, 0));

                                ShowSubmitSuccess();
                            }
                            else if (statusCode == 1)  // 提交的作业重复
                            {
                                ShowSubmitRemarked();
                            }
                            else
                            {
                                EnsureSetSubmitBtnSaving(false);
                                // Status 2 is tracked as 2003 (upload to OSS failed). Any other
                                // status besides 0 and 1 is tracked as 2004.
                                ShowSubmitFail(statusCode == 2 ? 2003 : 2004
                                                        , statusCode == 2 ? "upload to oss fail" : "commit homework fail");
                            }

                            // After a new or repeated submission, the unit can end here. If any
                            // listen var of the current scene's finishClass event names this
                            // action object's SourceId, end events are reported for the object and
                            // the scene, and the chapter is closed.
                            if ((statusCode == 0 || statusCode == 1) && _courseProxy.LearningProxy != null && _courseProxy.Player != null)
                            {
                                var summarySceneEvent = _courseProxy.Player.Course?.GetScene(_courseProxy.Player.CurrentSceneId)?.finishClass;
                                if (summarySceneEvent != null)
                                {

                                    foreach (var action in summarySceneEvent.listenVars)
                                    {

                                        if (action.Contains(_courseProxy.LearningProxy.ActionObject.SourceId.ToString()))
                                        {
                                            // UnitFinish 1 marks the unit as already reported, so
                                            // a later commit or another matching listen var does
                                            // not repeat the end events.
                                            if (_courseProxy.LearningProxy.UnitFinish != 1)
                                            {
                                                _courseProxy.LearningProxy.UnitFinish = 1;
                                                var endEventScene = _courseProxy.LearningProxy.ActionObject;
                                                _courseProxy.LearningProxy?.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.End, 
                                                    endEventScene.SourceType, endEventScene.SourceId,endEventScene.ParentType, endEventScene.ParentId, endEventScene.GetSnapshot(1)));
                                                var course = _courseProxy.Player.Course;
                                                Scene scene = course.GetScene(course.currentSceneId);
                                                _courseProxy.LearningProxy?.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.End,
                                                                EventBuilder.MortonObjectType.Scene, course.currentNodeId,
                                                                EventBuilder.MortonObjectType.Arrangement, course.id,
                                                                scene.GetSnapshot()));
                                                _courseProxy.LearningProxy.SendChapterEnd(true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Debug.LogErrorFormat("devlee--- on submit result has e {0}", exception.ToString());
                            ShowSubmitFail(2010, exception.ToString());
                        }
                        // Runs after success, failure or a caught exception, so the user can act
                        // again.
                        _closing = false;
                        _saving = false;
                    }
                    break;
                case "EVENT_FREE_CREATION_REUPLOAD":
                    {
                        // The body is the status string, passed on to FreeCreationUpLoadAsync with
                        // tips on.
                        FreeCreationUpLoadAsync((string)notification.Body, true);
                    }
                    break;
                case "over_broadAudio":
                    break;
                case "IDE_CLASS_VIEW_STATUS":
                    bool isShow = (bool)notification.Body;
                    _classViewCom.visible = isShow;
                    break;
                case "IDE_TOP_CONTAINER_STATUS":
                    // A true body means the top container is back. If a submit guide was deferred
                    // while full screen, it is replayed now without the hand move.
                    if ((bool)notification.Body)
                    {
                        topController.SetSelectedIndex(0);
                        if (_submitOpendInFullScreen)
                        {
                            _submitOpendInFullScreen = false;
                            ShowSubmitGuide(false);
                        }
                    }
                    else
                    {
                        topController.SetSelectedIndex(1);
                    }
                    break;
                case "IDE_RESULT_WITHOUT_INCENTIVE":
                    // Records the result the same way IDE_RESULT does and enables complete, but
                    // shows no dialog or guide. Once _isRight is 1, later results leave it at 1.
                    if (_isRight != 1)
                    {
                        _isRight = ((bool)notification.Body) ? 1 : 0;
                        if (_courseProxy.CurQuestion != null)
                        {
                            _courseProxy.CurQuestion.IsRight = _isRight;
                        }
                    }
                    _btnComplete.enabled = true;
                    break;
                case "IDE_RUN_FAIL_ONCE":
                    {
                        int failCount = 0;
                        // The body is the fail count as a string. Text that does not parse gives
                        // 0, which is below any positive threshold.
                        int.TryParse(notification.Body as string, out failCount);
                        HotLog.Info(string.Format("[H5Button] 视图收到 IDE_RUN_FAIL_ONCE，failCount={0}", failCount));
                        OnH5CodeResultFail(failCount);
                    }
                    break;
                // The main run-result path. It records the result, hides the parent guide and
                // enables complete, then shows feedback unless an exit is already under way.
                case "IDE_RESULT":
                    if (_courseProxy != null && _courseProxy.IsInShareNode())
                    {
                        //分享关卡跳转提交图不做处理
                        return;
                    }
                    bool isPass = (bool)notification.Body;
                    if (_isRight != 1)
                    {
                        _isRight = isPass ? 1 : 0;
                        if (_courseProxy.CurQuestion != null)
                        {
                            _courseProxy.CurQuestion.IsRight = _isRight;
                        }
                    }
                    HideParentGuide();
                    _btnComplete.enabled = true;
                    if (_closing) {
                        break;
                    }
                    // Questions get a success or fail dialog; homework only gets the submit guide
                    // on a pass. Example: a pass sets _isRight to 1. A later failed run leaves it
                    // at 1 with isPass false, so neither dialog opens.
                    if (!_isHomework)
                    {
                        if (isPass && !_hasShownReward)
                        {
                            ShowResultSuccess();
                        }
                        else if (_isRight == 0)
                        {
                            ShowResultFail();
                        }
                    }
                    else
                    {
                        if (isPass)
                        {
                            ShowSubmitGuide();
                        }
                    }
                    break;
                case "EVT_HIDE_SCRATCH_MORTON_POPUP":
                    Window.Hide();
                    break;
                case "IDE_SAVE":
                    // An AutoSave body counts as one successful run. Saving is skipped only for an
                    // exam paper in answer-analysis mode.
                    if (notification.Body != null && ((string)notification.Body).Equals("AutoSave"))
                    {
                        RunSuccessTimes++;
                    }
                    if (!IsExamPaper() || !_appProxy.isExamAnalyzeMode)
                    {
                        SaveAsync(false, (string)notification.Body, true);
                    }
                    break;
                case "EVT_AUDIO_STOPPED":
                    {
                        var audioName = (string)notification.Body;
                        HandleAudioStopped(audioName);
                        break;
                    }
                case "ESCAPEKEYDOWN":
                    return;
                case "CHANGE_IDE_SCREEN":
                    {
                        int windType = 0;
                        if (notification.Body != null)
                        {
                            object[] param = (object[])notification.Body;
                            windType = (int)param[0];
                        }
                        OnSwitchIDEWind(windType);
                    }
                    break;
                case "EVT_IDE_CLICK_BUTTON_RUN":
                    if (notification.Body != null) 
                    {
                        var isClick = (bool)notification.Body;
                        if (isClick)
                        {
                            bool isAutoRun = false;
                            // Reads IsAutoRun only when IDEProxy exposes it as a public static
                            // field. It is reset after reading, so the next click counts as a
                            // manual start unless something sets it again.
                            if (typeof(IDEProxy).GetField("IsAutoRun", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static) != null)
                            {
                                isAutoRun = IDEProxy.IsAutoRun;
                                IDEProxy.IsAutoRun = false;
                            }
                            _courseProxy.LearningProxy.ScratchRunningSnapshot(isAutoRun ? "automatic" : "start", _isHomework, IDEProxy.IsHardwareMode ? (IDEProxy.HardwareBoardName?.Invoke() ?? "none") : "none", HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected);
                        }
                    }
                    // Any run click hides the submit guide, whatever the body.
                    HideSubmitGuide();
                    break;
                case "EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT":
                    OnQuitLiveCourseSaveIDE();
                    break;
                case "EVT_LIVE_COURSE_JUMP_TO_SCENE":
                    OnLiveCourseJump2Scene(notification);
                    break;
                case "EVT_LIVE_COURSE_START_PREVIEW":
                    var url = (string)notification.Body;
                    OnLiveCourseStartPreview(url);
                    break;
                case "EVT_LIVE_COURSE_STOP_PREVIEW":
                    OnLiveCourseStopPreview();
                    break;
                case "EVT_LIVE_COURSE_QUIT_IDE_ON_QUIZ_END":
                    OnLiveCourseQuitIDE(FinishType.FinishType_Exit);
                    break;
                case "CMD_LOCK_SCREEN":
                    HandleLockScreen();
                    break;
                case "UPDATE_HARDWARE_INFO":
                    {
                        _xiaobu?.UpdateOneSecond();
                        break;
                    }
                case "HIDE_XIAOBU":
                    {
                        // The body is the bool written to the widget's ForceHide.
                        _xiaobu.ForceHide = (bool)notification.Body;
                        break;
                    }
            }

            _classViewController?.HandleNotification(notification);
            _xiaobu?.AiDogHandleNotification(notification);
        }

        /// <summary>
        /// Subscribed to AppModule.onUpdate in OnRegister. Each frame it ticks the question
        /// template and refreshes the no-input check. It does nothing before a learning unit is
        /// known.
        /// </summary>
        protected virtual void Update()
        {
            if (_learningUnit == null)
                return;

            _courseProxy?.CurQuestion?.template?.Update();
            UpdateCheckNoInput();
        }

        /// <summary>
        /// Stores a screenshot in _lastCapture, which OnRemove destroys. It runs only in a live
        /// course or a hardware IDE mode, and not while another capture is running or the hardware
        /// widget is shown.
        /// </summary>
        protected async FSTask CaptureScreen()
        {
            Vector3 windowPos = Vector3.zero;
            GGraph modalLayer = null;
            Vector3 modalLayerPos = Vector3.zero;
            try
            {
                if (_captureScreening || (!_appProxy.isInLiveCourse && !ScratchIDEProxy.GetIDEMode.Contains("Hardware")))
                    return;
                if (_xiaobu != null && _xiaobu.IsShown)
                    return;

                _captureScreening = true;
                windowPos = Window.position;
                modalLayer = GRoot.inst.GetModleLayer(Window.contentPane);
                modalLayerPos = modalLayer.position;
                // Moving the window and its modal layer far off screen for one frame keeps them
                // out of the screenshot. Both are put back right after.
                Vector3 hiddenPos = new Vector3(100000, 100000, 100000);
                Window.position = hiddenPos;
                modalLayer.position = hiddenPos;
                await (new WaitForEndOfFrame()).AsTask();

                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                // On iOS with a web view, and on any device that is not low-memory, Unity's
                // ScreenCapture is used. Low-memory devices go through TextureUtil.ScreenCapture
                // instead.
                if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer && courseProxy.UseWebView)
                {
                    _lastCapture = ScreenCapture.CaptureScreenshotAsTexture();
                }
                else if (DeviceInfo.LowMemoryDevice)
                {
                    _lastCapture = TextureUtil.ScreenCapture(false);
                }
                else
                {
                    _lastCapture = ScreenCapture.CaptureScreenshotAsTexture();
                }

                if (AppModule.IsInLiveCourse && UIModule.IsSubWindowMode)
                {
                    // In a live course in sub-window mode, the multi-window helper's texture,
                    // which depends on whether the viewer is a student, replaces the capture.
                    _lastCapture = MortonMultiWindowUtils.GetMortonScreenCaptureTexture(_lastCapture, _appProxy.isStudent);
                }

                Window.position = windowPos;
                modalLayer.position = modalLayerPos;
                _captureScreening = false;
            }
            catch (Exception e)
            {
                // Positions are restored only if the modal layer was found, which also means
                // windowPos had been saved.
                if (modalLayer != null)
                {
                    Window.position = windowPos;
                    modalLayer.position = modalLayerPos;
                }
                _captureScreening = false;
                _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id, _courseProxy.CurQuestion.template.name,
                    2005, e.ToString(), true);
                Debug.LogErrorFormat("OnClickCaptureScreen exception : {0}", e.ToString());
                if (_lastCapture != null)
                {
                    Object.Destroy(_lastCapture);
                }
                _lastCapture = null;
            }
        }

        /// <summary>
        /// Opens the error layout with a default network-error text when no prompt is given.
        /// Closing the box only frees the spines. Clearing _saving and _closing lets the user
        /// retry.
        /// </summary>
        protected virtual void ShowNetFail(string prompt = null)
        {
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            msgbox.visible = true;
            btnHasClicked = false;
            msgboxMode.SetSelectedIndex(6);
            if (string.IsNullOrWhiteSpace(prompt))
                msgbox.GetChild("prompt").asTextField.text = "请检查网络是否正常";
            else
                msgbox.GetChild("prompt").asTextField.text = prompt;
            msgbox.GetChild("title").asTextField.text = "网络错误";
            MiddleBtnCallback = () =>
            {
                msgbox.visible = false;

                DestroySpine();
            };
            _saving = false;
            _closing = false;
        }

        /// <summary>
        /// Same as ShowNetFail, with a title as well. A blank title or prompt falls back to the
        /// network-error texts.
        /// </summary>
        protected virtual void ShowFail(string title, string prompt)
        {
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            msgbox.visible = true;
            btnHasClicked = false;
            msgboxMode.SetSelectedIndex(6);
            if (string.IsNullOrWhiteSpace(prompt))
                msgbox.GetChild("prompt").asTextField.text = "请检查网络是否正常";
            else
                msgbox.GetChild("prompt").asTextField.text = prompt;
            if (string.IsNullOrWhiteSpace(title))
                msgbox.GetChild("title").asTextField.text = "网络错误";
            else
                msgbox.GetChild("title").asTextField.text = title;
            MiddleBtnCallback = () =>
            {
                msgbox.visible = false;

                DestroySpine();
            };
            _saving = false;
            _closing = false;
        }

        /// <summary>
        /// Asks whether to continue the last draft only when the unit is already finished, the IDE
        /// is not forced full screen, and this is not a live course; otherwise it just auto-runs.
        /// Result 0 drops the draft URL and reloads the IDE. Any other result auto-runs and commits
        /// the draft as an UpdateDraft answer with the auto-save type.
        /// </summary>
        protected virtual async void ShowLoadDraft()
        {
            if (_courseProxy.LearningProxy.UnitFinish != 1 || IDEProxy.ForceFullScreen || _appProxy.isInLiveCourse)
            {
                Facade.SendNotification("EVT_AUTO_RUN_SCRATCH");
                return;
            }

            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            int ret = await UIModule.MsgBox("", "是否继续编写上次的代码？", MsgBoxType.MB_OK_RETRY, "sb3");
            var question = _courseProxy.CurQuestion?.template as Scratch2DMortonQuestionTemplate;
            if (ret == 0)
            {
                if (question != null) question.DraftUrl = string.Empty;
                ScratchIDEProxy.IDEReload(false);
            }
            else
            {
                Facade.SendNotification("EVT_AUTO_RUN_SCRATCH");
                if (question != null && !string.IsNullOrEmpty(question.DraftUrl))
                {
                    _courseProxy.CurQuestion?.CommitAnswer(BuildAnswerMethod(question.DraftUrl, _lastHomeworkCapture, _isRight,
                        BlockOperationRecord.Copy(ScratchIDEProxy.BlockOperationRecords), AUTO_SAVE), EventBuilder.EventType.UpdateDraft);
                }
            }
            Debug.LogFormat("{0} 是否继续上一次编辑？ {1}", TAG, ret == 0 ? "重新开始" : "继续");
        }

        /// <summary>
        /// Asks before redoing; 1 is the confirm button. The stopwatch calls bracket the reload
        /// work.
        /// </summary>
        protected async void ShowRedo()
        {
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            btnHasClicked = false;
            var content = "确定要重做吗？\n现在的作品将被覆盖";
            if (this.IsExamPaper())
            {
                content = "确认重新答题吗？";
            }
            var ret = await UIUtil.MsgBox("MsgBoxStyle6.Common", string.Empty, content, "确认", "取消");
            HotLog.LogTrack(TAG, string.Format("是否重做？{0}", ret == 1));

            if (ret == 1)
            {
                CourseProxy.Start_SW(false);
                // 不同步播放语音
                IMHelper.Instance?.OnlineClassInstance?.AudioPlayer?.Stop();
                var question = _courseProxy.CurQuestion?.template as Scratch2DMortonQuestionTemplate;
                // The current block records and RunSuccessTimes are folded into the template's
                // history before the reload, so BuildAnswerMethod still counts them afterwards.
                // The draft URL is cleared so the reload starts from the question, not from the
                // draft.
                if (question != null)
                {
                    _savedSb3UrlThisRound = question._sb3Url;
                    var blockOperationRecords = ScratchIDEProxy.BlockOperationRecords;
                    foreach (var blockOperationRecord in blockOperationRecords.Values)
                    {
                        if (!question.BlockOperationRecordHistory.ContainsKey(blockOperationRecord.Opcode))
                        {
                            question.BlockOperationRecordHistory[blockOperationRecord.Opcode] = new BlockOperationRecord(blockOperationRecord.Opcode);
                        }
                        question.BlockOperationRecordHistory[blockOperationRecord.Opcode].DragTimes += blockOperationRecord.DragTimes;
                        question.BlockOperationRecordHistory[blockOperationRecord.Opcode].AssignTimes += blockOperationRecord.AssignTimes;

                    }
                    question.DraftUrl = string.Empty;
                    question.IdeRunHistory += RunSuccessTimes;
                }

                GamePlayTemplate tem = _courseProxy.CurQuestion?.template;
                CreationMortonQuestionTemplate tpl = tem as CreationMortonQuestionTemplate;
                // Creation templates reload themselves. Any other question reloads the IDE and
                // sets _isRedo, which makes OnRemove open the loading window.
                if (tpl != null)
                {
                    tpl.Reload();
                }
                else
                {
                    _isRedo = true;
                    ScratchIDEProxy.IDEReload(_courseProxy.IsInShareNode());
                }

                CourseProxy.Stop_SW(false);
            }
            else
            {
                // 线上匿名测试入口
                if(WebAPI.IsTesting)
                {
                    ShowOpenLocal();
                }
            }
        }

        /// <summary>
        /// Waits one frame after the previous dialog before reusing the shared box in confirm
        /// layout. Confirm loads a local sb3 without the second check and hides the window. Cancel
        /// only closes the box, because the left button hides it after its null callback.
        /// </summary>
        protected async virtual FSTask ShowOpenLocal()
        {
            await (new WaitForEndOfFrame()).AsTask();
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            msgbox.visible = true;
            btnHasClicked = false;
            msgboxMode.SetSelectedIndex(5);
            msgbox.GetChild("prompt").asTextField.text = $"确定要加载本地吗？\n现在的作品将被覆盖";
            btnRight.title = "确认";
            btnLeft.title = "取消";
            RightBtnCallback = () =>
            {
                _loadSb3FromLocal(false);
                Window.Hide();
            };
            LeftBtnCallback = null;
        }

        /// <summary>
        /// Any earlier ribbon spine is disposed before the new one loads, so only one plays.
        /// </summary>
        protected void LoadCaidai()
        {
            if (caidaiSpine != null)
            {
                caidaiSpine.Dispose();
                caidaiSpine = null;
            }

            caidaiSpine = UISpineLoader.LoadSpine(caidaiLoader, "prefab/eff_caidai.prefab");
        }

        /// <summary>
        /// Loads the success animation unless the unit gives gold rewards or a passed-H5 URL
        /// exists. Countdown shows other content in those cases. The success and fail spines share
        /// one loader, so both are disposed first.
        /// </summary>
        protected virtual void LoadDravilixChenggong()
        {
            LessonProxy lessonProxy = (LessonProxy)Facade.RetrieveProxy("LessonProxy");
            LessonLevelUnitData unitData = lessonProxy.model.learningUnit?.lessonLevelUnitData;
            if (unitData != null && (unitData.IsGoldRewardUnit() || lessonProxy.IsGoldRewardUnit(unitData, false)))
            {
                return;
            }

            string h5Url = GetPassedH5Url();
            if (!string.IsNullOrEmpty(h5Url))
            {
                return;
            }

            if (dravilixChenggongSpine != null)
            {
                dravilixChenggongSpine.Dispose();
                dravilixChenggongSpine = null;
            }

            if (dravilixShibaiSpine != null)
            {
                dravilixShibaiSpine.Dispose();
                dravilixShibaiSpine = null;
            }

            dravilixChenggongSpine = UISpineLoader.LoadSpine(dravilixLoader, "prefab/eff_chenggong.prefab");
        }

        /// <summary>
        /// Both spines on the shared loader are disposed before the fail animation loads.
        /// </summary>
        private void LoadDravilixShibai()
        {
            if (dravilixChenggongSpine != null)
            {
                dravilixChenggongSpine.Dispose();
                dravilixChenggongSpine = null;
            }

            if (dravilixShibaiSpine != null)
            {
                dravilixShibaiSpine.Dispose();
                dravilixShibaiSpine = null;
            }

            dravilixShibaiSpine = UISpineLoader.LoadSpine(dravilixLoader, "prefab/eff_shibai.prefab");
        }

        /// <summary>
        /// Errors while disposing are logged and swallowed, so DestroySpine still clears every
        /// field.
        /// </summary>
        private void SafeDestroySpine(UISpineLoader sl)
        {
            try
            {
                if (sl != null)
                {
                    sl.Dispose();
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Destroy spine has e {0}", e);
            }
        }

        /// <summary>
        /// Frees all three message-box spines and clears their fields. Later checks then see null,
        /// and later loads start fresh.
        /// </summary>
        protected void DestroySpine()
        {
            SafeDestroySpine(caidaiSpine);
            caidaiSpine = null;
            SafeDestroySpine(dravilixChenggongSpine);
            dravilixChenggongSpine = null;
            SafeDestroySpine(dravilixShibaiSpine);
            dravilixShibaiSpine = null;
        }

        /// <summary>
        /// OnRemove does not use this; the exit prompt uses it to choose the submit-reminder
        /// wording.
        /// </summary>
        protected virtual bool HaveDraft()
        {
            return ScratchIDEProxy.HasDraft;
        }

        #region protected

        /// <summary>
        /// Shared entry for the back button and EVT_EXIT_CLASSROOM. It is ignored while an exit is
        /// already in progress.
        /// </summary>
        protected void OnExitClass()
        {
            HotLog.LogTrack(TAG, "click btnBack", _closing.ToString());
            if (_closing) return;

            AskExitCourseAsync();
        }

        /// <summary>
        /// Checks run in order. A live course only shows a hint. Homework editing uses its own exit
        /// prompt. Prepare and preview launches quit the application. Everything else may show a
        /// confirm dialog, and leaves only on result 1.
        /// </summary>
        private async void AskExitCourseAsync()
        {
            if (_appProxy.isInLiveCourse)
            {
                Facade.ShowHint("直播课中无法退出课程！");
                return;
            }

            if (_isEditHomework)
            {
                AskExitViewHomeworkClickAsync();
                return;
            }

            if (AppModule.LaunchArgument is PrepareCourseArgument || AppModule.LaunchArgument is PrewMortonArgument)
            {
                Debug.Log($"UApplication.Quit() AppModule.LaunchArgument = {((LaunchType)AppModule.LaunchArgument.type).ToString()}");
                UnityEngine.Application.Quit();
                return;
            }
            if (_closing) return;

            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            string title = (string)I18NEx.Str("ExitClassroom");
            string msg = (string)I18NEx.Str("ExitClassroomMsg");
            string eventId = "quitCourse";
            var learningUnit = _appProxy.GetLearningUnit();
            // Unsubmitted homework without a draft, outside parent, exam-paper and share units,
            // uses the submit-reminder wording and track id.
            if (learningUnit != null && learningUnit.unitType != UnitTypeDefine.Parent 
                && learningUnit.unitType != UnitTypeDefine.ExamPaper
                && _isHomework && !_homeworkSubmitted && !HaveDraft()
                && !_courseProxy.IsInShareNode())
            {
                title = (string)I18NEx.Str("ExitSubmitTitle");
                msg = (string)I18NEx.Str("ExitSubmitMsg");
                eventId = "quitSubmit";
            }

            int sessionResult = 0;
            // Formal courses ask the course proxy first. Its result -1 aborts, 0 becomes 1 (exit
            // without a prompt), and -2 shows the prompt. Other courses keep 0 and always see the
            // prompt. Example: a formal course returning 0 leaves without any dialog.
            if (learningUnit != null && SubjectsDefine.IsFormalCourse(learningUnit.subjectId, learningUnit.categoryId))
            {
                sessionResult = await _courseProxy.CheckLeaveClassUnit();
                if (sessionResult == -1)
                {
                    return;
                }
                if (sessionResult == 0)
                {
                    sessionResult = 1;
                }
            }

            // While set, QuitIDE and the success dialogs return at once, so no exit or reward
            // starts under the open prompt.
            _hasMsgBoxShown = true;
            if (sessionResult == -2 || sessionResult == 0)
            {
                
                Facade.SendNotification("EVT_IDE_EXITCOURSE_STATE", LitJson.PopUpMsgExitCourseState.State_Show);

                // The web view is captured for as long as the prompt is open and released by
                // EndCaptureWebView after it.
                await UIUtil.BeginCaptureWebView(this);
                var examCourse = IsExamPaper();
                // In answer-analysis mode an exam paper leaves without asking. Otherwise the exam
                // prompt's result decides.
                if (examCourse)
                {
                    // 学习练习题
                    if (_appProxy.isExamAnalyzeMode)
                    {
                        // 答案解析模式
                        sessionResult = 1;
                    }
                    else
                    {
                        // 还没有作答
                        sessionResult = await UIModule.MsgBox("确认离开吗？", "离开后将保存现在的进度");
                    }
                }
                else
                {
                    LessonLevelUnitData unitData = _appProxy.GetLearningUnit()?.lessonLevelUnitData;
                    LessonProxy lessonProxy = (LessonProxy)Facade.RetrieveProxy("LessonProxy");
                    var isGoldRewardUnit = lessonProxy.IsGoldRewardUnit(unitData, false);
                    UniversalEventTrack.TrackCodingClassExitWindowShow(unitData);
                    
                    // For unfinished gold-reward units, the prompt mentions the gold still
                    // available. Inside the weekly-finish window it also shows the remaining time
                    // and the extra 100 gold.
                    if (isGoldRewardUnit && !unitData.unitProgress.IsFinished())
                    {
                        GoldProxy goldProxy = (GoldProxy) Facade.RetrieveProxy("GoldProxy");
                        var goldOpen = goldProxy != null && goldProxy.model.IsWeeklyFinishRewardOpen;
                        if (goldOpen && unitData.IsWithinWeeklyFinishWindow())
                        {
                            var remain = Homepage.FormatWeeklyFinishRemain(
                                unitData.WeeklyFinishRemainMs(), false);
                            var timeText =
                                $"[img]ui://QuestionGold/clock[/img][color=#000000]{remain}内[/color]";
                            var goldText = "[color=#000000]+100[/color]";
                            msg = $"{timeText}完成课程，还能多得[img]ui://QuestionGold/gold_26x26[/img]{goldText}\n确定退出吗?";
                        }
                        else
                        {
                            
                            msg = $"还有更多金币[img]ui://QuestionGold/gold_26x26[/img]待领取\n确定退出吗？";
                        }
                        sessionResult = await UIUtil.MsgBox("MsgBoxStyle3.Common",
                            "温馨提示", msg, "确定退出", "返回课程", MsgBoxType.MB_OK_RETRY,
                            null, "exit");
                    }
                    else
                    {
                        sessionResult = await UIModule.MsgBox(title, msg, MsgBoxType.MB_OK_RETRY,
                            eventId, "exit");
                    }
                }

                UIUtil.EndCaptureWebView(this);
            }
            // If an exit began while the prompt was open, the tracking and the exit below are
            // skipped.
            if (_closing)
                return;
            _hasMsgBoxShown = false;
            HotLog.LogTrack(TAG, "AskExitCourseAsync", string.Format("是否退出？ {0}", sessionResult == 1 ? "退出" : "不"));
            Dictionary<string, object> trackData = new Dictionary<string, object>();
            trackData["page_name"] = "课程页面";
            trackData["refer_name"] = "章节选择页面";
            trackData["block_name"] = "莫顿课";
            trackData["element_name"] = "关闭询问是否离开课程弹窗按钮";
            VeryFacade.Instance.SendNotification("element_click", trackData);

            UniversalEventTrack.TrackCodingClassExitWindowClick(_appProxy.GetLearningUnit()?.lessonLevelUnitData,
                sessionResult == 1 ? "continue_exit" : "continue_learn");
            Facade.SendNotification("EVT_IDE_EXITCOURSE_STATE", sessionResult == 1 ? LitJson.PopUpMsgExitCourseState.State_Certain : LitJson.PopUpMsgExitCourseState.State_Cancel);
            // Only result 1 exits. It uses the exit action that InitIde or the view-homework flow
            // stored in _lastExitAction.
            if (sessionResult == 1)
            {
                ExitCourseAsync();
            }
        }

        /// <summary>
        /// Asks the IDE whether the blocks changed. The free-creation exit uses it to skip the
        /// prompt when nothing changed.
        /// </summary>
        protected virtual async FSTask<bool> IsCodeChanged()
        {
            var ret = await ScratchIDEProxy.IsBlocksChanged();
            return ret;
        }

        /// <summary>
        /// Unchanged code exits at once. Otherwise result 1 saves a draft upload without tips, 0
        /// exits directly, and any other result stays in the IDE. Only the prompted path reaches
        /// the exit-popup tracking.
        /// </summary>
        protected virtual async void AskExitFreeClickAsync()
        {
            if (AppModule.LaunchArgument is PrepareCourseArgument)
            {
                UnityEngine.Application.Quit();
                return;
            }
            if (_closing) return;
            bool isChanged = await IsCodeChanged();
            if (!isChanged)
            {
                await ExitCourseAsync();
                return;
            }

            string msg = "确定要退出吗？";
            _hasMsgBoxShown = true;
            int ret = await UIUtil.MsgBox("MsgBoxStyle6.Common", string.Empty, msg, "保存并退出", "直接退出", MsgBoxType.YesNoCancel);
            _hasMsgBoxShown = false;
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            if (ret == 1)
            {
                FreeCreationUpLoadAsync("DRAFT", false);
            }
            else if (ret == 0)
            {
                await ExitCourseAsync();
            }
            var freeCreationProxy = (FreeCreationProxy)VeryFacade.Instance.RetrieveProxy("FreeCreationProxy");
            UniversalEventTrack.TrackCreationExitPopup(freeCreationProxy.CurCreationModel, ret);
        }

        /// <summary>
        /// Marks that the course is being left, then quits with the stored exit action. QuitIDE may
        /// still return without exiting if its guards block it.
        /// </summary>
        protected virtual async FSTask ExitCourseAsync()
        {
            _leaveCourse = true;
            
            await QuitIDE(_lastExitAction);
        }

        #endregion

        /// <summary>
        /// URL of the task audio started from the task button. The lock-screen handler stops this
        /// sound.
        /// </summary>
        string _taskAudioUrl = string.Empty;
        /// <summary>
        /// Any stopped audio turns the task button's speaker page off, whatever its name.
        /// </summary>
        protected virtual void HandleAudioStopped(string audioName)
        {
            Controller ctl = _btnTask.GetController("speaker");
            ctl.SetSelectedPage("off");
        }

        /// <summary>
        /// Locking the screen stops the task audio and turns the speaker off. Unlocking does
        /// nothing here.
        /// </summary>
        private void HandleLockScreen()
        {
            if (_courseProxy.lockScreenData.LockScreen)
            {
                Controller ctl = _btnTask?.GetController("speaker");
                ctl?.SetSelectedPage("off");
                IMHelper.Instance.OnlineClassInstance.AudioPlayer.StopSound(_taskAudioUrl);
            }
        }

        /// <summary>
        /// The task button opens the mixed image-and-text popup when the task holds any non-audio
        /// element. A task made only of audio toggles playback of that audio instead.
        /// </summary>
        protected async void OpenTaskPopup(bool automatic)
        {
            if (_closing) return;
            if (parentGuide.visible) return;
            if (_courseProxy == null || _courseProxy.CurQuestion == null) return;
            List<MixElement> taskInfo = (_courseProxy?.CurQuestion?.template as Scratch2DMortonQuestionTemplate)?.taskInfo;
            if (taskInfo == null) return;
            bool onlyAudio = true;
            MixElement audioElement = null;
            // taskInfo is null when the question is not a Scratch2D template; the popup then does
            // nothing.
            foreach (MixElement ele in taskInfo)
            {
                // Stops at the first non-audio element. audioElement therefore ends as the last
                // audio element seen before it, or the last of the whole list when every element
                // is audio.
                if (ele.infoType != EImgTxtElementType.Audio)
                {
                    onlyAudio = false;
                    break;
                }
                audioElement = ele;
            }
            if (!onlyAudio)
            {
                Facade.SendNotification("CMD_IMG_TXT_MIXED_POPUP", taskInfo, (string)I18NEx.Str("TargetTitle1"));
                _courseProxy.LearningProxy.ChallengeGoalPopShowEvent(automatic);
            }
            else
            {
                // The speaker page is the playback state. From off, the click starts streaming the
                // clip unless the screen is locked; from on, it stops the sound.
                var speakerCtl = _btnTask.GetController("speaker");
                //播放语音
                if (speakerCtl.selectedPage == "off")
                {
                    if (!automatic)
                    {
                        _courseProxy.LearningProxy.ChallengeGoalItemClickEvent(_challengeGoalShowType);
                    }
                    if (audioElement != null && !_courseProxy.lockScreenData.LockScreen)
                    {
                        speakerCtl.SetSelectedPage("on");
                        _taskAudioUrl = audioElement.info;
                        AudioClip clip = await WebRequestUtil.GetAudioClip(audioElement.info, UnityEngine.AudioType.MPEG, false, downloadHandlerCallback: null, streamAudio: true);
                        // The user may stop playback while the clip downloads, so the speaker page
                        // is checked again before playing.
                        if (speakerCtl.selectedPage == "off")
                        {
                            return;
                        }
                        if (clip != null)
                        {
                            IMHelper.Instance.OnlineClassInstance.AudioPlayer.Play(audioElement.info, clip, 0);
                        }
                    }
                }
                //停止播放
                else if (speakerCtl.selectedPage == "on")
                {
                    speakerCtl.SetSelectedPage("off");
                    IMHelper.Instance.OnlineClassInstance.AudioPlayer.StopSound(audioElement.info);
                }
                // Auto-run is requested after an audio toggle, but not after the mixed popup.
                Facade.SendNotification("EVT_AUTO_RUN_SCRATCH");
            }
        }

        /// <summary>
        /// 关联课程准备课展示3秒准备课
        /// </summary>
        protected virtual void ShowParentGuide()
        {
            // The stage holder starts at zero size and takes the computed size only when the start
            // button is clicked, which also drops the start animation.
            parentGuide.visible = true;
            if (startAnimSpine != null)
            {
                startAnimSpine.Dispose();
                startAnimSpine = null;
            }

            startAnimSpine = UISpineLoader.LoadSpine(startAnimLoader, "prefab/eff_start_guide.prefab");
            // The stage width scales 444 by the pane height over 800, and the height is three
            // quarters of the width. Example: a pane 800 high gives a 444 by 333 stage, with the
            // start button placed 5 px in from the right edge and at y 338.
            float stageWidth = 444 * Window.contentPane.height / 800;
            float stageHeight = stageWidth * 3 / 4;
            stageHolder.width = 0;
            stageHolder.height = 0;
            startButton.x = stageWidth - startButton.width - 5;
            startButton.y = stageHeight + 5;
            startButton.onClick.Set(() =>
            {
                if (startAnimSpine != null)
                {
                    startAnimSpine.Dispose();
                    startAnimSpine = null;
                }

                stageHolder.width = stageWidth;
                stageHolder.height = stageHeight;
                ScratchIDEProxy.ParentGuideClickStartButton();
            });
        }

        /// <summary>
        /// Safe to call when the guide was never built. Both OnRemove and IDE_RESULT call it.
        /// </summary>
        private void HideParentGuide()
        {
            if (parentGuide != null) parentGuide.visible = false;
            if (startAnimSpine != null)
            {
                startAnimSpine.Dispose();
                startAnimSpine = null;
            }
        }

        /// <summary>
        /// Share nodes get no guide. In full screen, a template that is not IDEFullScreen leaves
        /// full screen after a frame and then continues; otherwise the guide is deferred until the
        /// top container returns. Once the spine loads, the hand either animates at once or first
        /// plays the submitAnim transition.
        /// </summary>
        protected virtual async void ShowSubmitGuide(bool moveHand = true)
        {
            if (_courseProxy.IsInShareNode())
                return;

            if (topController.selectedIndex == 1)
            {
                Scratch2DMortonQuestionTemplate scratchTem = _courseProxy.CurQuestion?.template as Scratch2DMortonQuestionTemplate;
                if (scratchTem != null && !scratchTem.IDEFullScreen)
                {
                    await(new UnityEngine.WaitForEndOfFrame()).AsTask();
                    ScratchIDEProxy.SetStageFullScreen(false);
                }
                else
                {
                    _submitOpendInFullScreen = true;
                    return;
                }
            }
            if (submitAnimSpine != null)
            {
                submitAnimSpine.Dispose();
                submitAnimSpine = null;
            }
            // Edit-homework sessions point the guide at the view-homework submit button; all
            // others point it at the complete button.
            var targetButton = _isEditHomework ? _btnViewHomeworkSubmit : _btnComplete;
            submitAnimSpine = UISpineLoader.LoadSpine(submitAnimLoader, "prefab/eff_submit_guide.prefab", 1, obj => 
            {
                bool isScratch3 = IDEProxy.isOfficialIDE3;
                if (!isScratch3 && moveHand)
                {
                    _submitHandCtl.SetSelectedPage("static");
                    Window.contentPane.GetTransition("submitAnim").Play(() =>
                    {
                        // If the IDE went full screen while the transition played, the popup is
                        // deferred again instead of shown.
                        if (topController.selectedIndex == 1)
                        {
                            _submitOpendInFullScreen = true;
                        }
                        else
                        {
                            _submitHandCtl.SetSelectedPage("anim");
                            // The widget is shown as a GRoot popup anchored to the target button,
                            // then lifted to just above the IDE window in the child order.
                            GRoot.inst.ShowPopup(_submitAnimWidget, targetButton);
                            var index = GRoot.inst.GetChildIndex(Window);
                            GRoot.inst.SetChildIndex(_submitAnimWidget, index + 1);
                        }
                    });
                }
                else
                {
                    _submitHandCtl.SetSelectedPage("anim");
                    GRoot.inst.ShowPopup(_submitAnimWidget, targetButton);
                    var index = GRoot.inst.GetChildIndex(Window);
                    GRoot.inst.SetChildIndex(_submitAnimWidget, index + 1);
                }
            });
        }

        /// <summary>
        /// Disposes only the guide spine. The popup widget itself is returned to the pane in
        /// OnRemove.
        /// </summary>
        protected void HideSubmitGuide()
        {
            if (submitAnimSpine != null)
            {
                submitAnimSpine.Dispose();
                submitAnimSpine = null;
            }
        }

        /// <summary>
        /// The body is empty in this class. IDE_SAVE calls it with showWait false, the notification
        /// body as eventTypeStr and showSaveSuccess true; OnClickSave uses the defaults.
        /// </summary>
        protected virtual async FSTask SaveAsync(bool showWait = true, string eventTypeStr = null, bool showSaveSuccess = true, string fileName = "")
        {
        }


        /// <summary>
        /// One-shot guard: the first call sets the flag, and every later call in the same session
        /// returns at once.
        /// </summary>
        protected virtual async FSTask FinishQuestion(FinishType finishType)
        {
            if (_hasFinishedQuestion)
                return;

            _hasFinishedQuestion = true;
        }

        protected virtual async void OnSubmit(bool force)
        {
            
        }



        /// <summary>
        /// Does nothing while another prompt is open. Setting _hasShownReward blocks QuitIDE and
        /// IDE_QUIT from then on. Homework editing waits for the middle button to finish as passed;
        /// other homework runs the countdown with the homework flag.
        /// </summary>
        protected virtual async void ShowSubmitSuccess()
        {
            if (_hasMsgBoxShown)
                return;

            _hasShownReward = true;
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            Facade.SendNotification("EVT_POPUP_MSGBOX_OPEN");
            msgbox.visible = true;
            btnHasClicked = false;
            AudioModule.PlaySound("audio/sb3Pass.mp3");
            LoadDravilixChenggong();

            if (_isEditHomework)
            {
                LoadCaidai();
                UniversalEventTrack.TrackMyWorkSubmitHomeworkSuccess(_appProxy.editHomeworkContext?.homeworkInfo);
                msgboxMode.SetSelectedIndex(10);
                MiddleBtnCallback = () =>
                {
                    msgbox.visible = false;

                    DestroySpine();
                    FinishQuestion(ScratchViewController.FinishType.FinishType_Pass);
                };
            }
            else
            {
                msgboxMode.SetSelectedIndex(8);
                msgbox.GetChild("prompt").asTextField.text = $"恭喜完成挑战\n恭喜你，又完成了一个新的作品！";
                Countdown(true);
            }
        }

        /// <summary>
        /// Tracks the repeat alert. Result 0 forces a fresh submission through OnSubmit(true); any
        /// other result skips the submission and finishes the question.
        /// </summary>
        protected virtual async void ShowSubmitRemarked()
        {
            EnsureSetSubmitBtnSaving(false);
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");

            JsonData data = new JsonData() {["alertType"] = "repeat"};
            _appProxy.TrackSensorsEvent("u3d_class_homework_submitAlert_show", data);
            int ret = await UIUtil.MsgBox("MsgBoxStyle1.Common", "是否提交", "你已经提交过作品啦，是否跳过作品提交，继续项目", "跳过提交", "继续提交");
            if (ret == 0)
            {
                data = new JsonData() { ["buttonType"] = "submit" };
                _appProxy.TrackSensorsEvent("u3d_class_homework_submit_repeatedPopup_click", data);
                // 打开首次提交作品
                OnSubmit(true);
            }
            else
            {
                data = new JsonData() { ["buttonType"] = "skip" };
                _appProxy.TrackSensorsEvent("u3d_class_homework_submit_repeatedPopup_click", data);
                SkipSubmitHomework();
            }
        }

        /// <summary>
        /// Frees the spines and finishes the question as submitted without sending the work again.
        /// </summary>
        protected virtual void SkipSubmitHomework()
        {
            DestroySpine();

            FinishQuestion(ScratchViewController.FinishType.FinishType_Submit);
        }

        /// <summary>
        /// Sends the submit track with the common properties. Example: a click at 1000 ms and
        /// success at 4500 ms report submitInterval 3500. The scene id is sent as a string except
        /// in testing builds.
        /// </summary>
        private void TrackHomeworkSubmit(string elevel = "info")
        {
            var dict = _appProxy.BuildCommonTrackProperties();
            dict["unitId"] = _appProxy.GetLearningUnit().unitId;
            dict["chapter_id"] = _courseProxy.CurChapterId;
            dict["session"] = _courseProxy.CurChapterSessionKey;
            dict["node_id"] = _courseProxy.LearningProxy.CurrentNodeId.ToString();
            dict["scene_id"] = WebAPI.IsTesting ? _courseProxy.LearningProxy.CurrentSceneId : _courseProxy.LearningProxy.CurrentSceneId.ToString();
            dict["submitInterval"] = TimeUtil.GetTimestampMillisecond() - _startCommitTime;
            dict["elevel"] = elevel;
            SensorsAnalytics.SensorsDataAPI.Track("u3d_class_homework_submit_success", dict);
        }

        /// <summary>
        /// The error track sits in its own try, so a missing question is logged without stopping
        /// the fail count, the upload-result popup or the error-level submit track.
        /// </summary>
        private async void ShowSubmitFail(int errorCode, string errorMsg)
        {
            try
            {
                _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id, _courseProxy.CurQuestion.template.name,
                    errorCode, errorMsg, true);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            _uploadFailCount++;
            Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { PopupUploadResultMediator.UploadResult.FAIL, "" });

            TrackHomeworkSubmit("error");
        }

        protected virtual async void ShowSceneMenuAsync()
        {
            
        }

        /// <summary>
        /// Opens the wait layout with the given text and sets no callbacks, so its buttons keep
        /// those of the previous dialog.
        /// </summary>
        protected async void ShowWait(string msg, int second = 0)
        {
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            var showLoading = second > 0;
            msgbox.visible = true;
            btnHasClicked = false;
            msgboxMode.SetSelectedIndex(0);
            msgbox.GetChild("prompt").asTextField.text = msg;
            if (showLoading)
            {
            }
        }

        /// <summary>
        /// Opens the OJ wait layout. HideOjWait closes it and sends the message-box close
        /// notification.
        /// </summary>
        protected virtual void ShowOjWait()
        {
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            msgbox.visible = true;
            btnHasClicked = false;
            msgboxMode.SetSelectedIndex(9);
        }

        protected virtual void HideOjWait()
        {
            Facade.SendNotification("EVT_POPUP_MSGBOX_CLOSE");
            msgbox.visible = false;
        }

        /// <summary>
        /// Opens the notify layout. Its middle button closes the box and frees the spines.
        /// </summary>
        protected void ShowNotify(string text)
        {
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            msgbox.visible = true;
            btnHasClicked = false;
            msgboxMode.SetSelectedIndex(4);
            msgbox.GetChild("prompt").asTextField.text = text;
            MiddleBtnCallback = () =>
            {
                msgbox.visible = false;

                DestroySpine();
            };
        }


        /// <summary>
        /// Opens the fail layout with the fail animation. The right button finishes the question as
        /// an error pass, and the left button returns to the scene menu.
        /// </summary>
        protected void ShowResultFail()
        {
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            msgbox.visible = true;
            btnHasClicked = false;
            msgboxMode.SetSelectedIndex(2);
            LoadDravilixShibai();
            msgbox.GetChild("prompt").asTextField.text = $"不要气馁\n下次继续尝试挑战吧！";
            RightBtnCallback = () =>
            {
                msgbox.visible = false;

                DestroySpine();

                FinishQuestion(ScratchViewController.FinishType.FinishType_ErrPass);
            };
            LeftBtnCallback = () =>
            {
                msgbox.visible = false;

                DestroySpine();

                ShowSceneMenuAsync();
            };
        }

        /// <summary>
        /// Null here, so both the success animation and Countdown take their non-H5 paths unless a
        /// derived controller returns a URL.
        /// </summary>
        protected virtual string GetPassedH5Url() => null;

        /// <summary>
        /// Exam papers and homework editing show nothing on a pass. Otherwise the success layout
        /// opens once, guarded by the prompt flag and the box's visibility, and Countdown finishes
        /// the question.
        /// </summary>
        protected virtual void ShowResultSuccess()
        {
            if (IsExamPaper()) 
            { 
            }
            else if (_isEditHomework)
            {
            }
            else
            {
                if (_hasMsgBoxShown)
                    return;

                if (msgbox.visible)
                    return;

                _hasShownReward = true;
                Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
                Facade.SendNotification("EVT_POPUP_MSGBOX_OPEN");
                msgbox.visible = true;
                btnHasClicked = false;
                msgboxMode.SetSelectedIndex(8);
                AudioModule.PlaySound("audio/sb3Pass.mp3");
                LoadDravilixChenggong();

                msgbox.GetChild("prompt").asTextField.text = $"恭喜完成挑战\n太棒啦，继续向前闯关吧！";
                Countdown();
            }
        }

        /// <summary>
        /// Static, so it is visible outside this instance while a countdown runs. OnRegister resets
        /// it.
        /// </summary>
        public static bool ISCOUNTDOWNING = false;
        /// <summary>
        /// Picks one of four endings and then finishes the question as passed. If a prompt is open
        /// when it starts, it closes the box and returns without finishing. The first three endings
        /// hide the box by setting alpha 0 while their own content shows.
        /// </summary>
        protected virtual async FSTask Countdown(bool isHomework = false) //一段时间后，已显示结果，隐藏弹窗，退出IDE
        {
            CourseProxy.Start_SW(false);
            try
            {
                if (_hasMsgBoxShown)
                {
                    Facade.SendNotification("EVT_POPUP_MSGBOX_CLOSE");
                    msgbox.visible = false;
                    msgbox.alpha = 1f;
                    DestroySpine();
                    CourseProxy.Stop_SW(false);
                    return;
                }

                FSTask delayTask = null;
                GTextField textField = msgbox.GetChild("countdown").asTextField;
                ISCOUNTDOWNING = true;
                LessonProxy lessonProxy = (LessonProxy)Facade.RetrieveProxy("LessonProxy");
                LessonLevelUnitData unitData = lessonProxy.model.learningUnit?.lessonLevelUnitData;
                string url = GetPassedH5Url();
                if (!string.IsNullOrEmpty(url))
                {
                    msgbox.alpha = 0f;
                    // The H5 popup's close waits, in 100 ms steps, until walkie-talkie audio stops
                    // and no queued connection remains.
                    await RuleActionMediator.OpenH5PopupAsync(
                    VeryFacade.Instance, url, null, null, async () =>
                    {
                        while (WalkieTalkieManager.IsPlaying || _appProxy.IsConnectFromQueue)
                        {
                            await FSTask.Delay(100);
                        }
                    });
                }
                else if (lessonProxy.IsGoldRewardUnit(unitData, false))
                {
                    bool goldFinish = false;
                    msgbox.alpha = 0f;
                    IQuestionGold questionGold = this;
                    goldFinish = false;
                    if (!_isHomework)
                        questionGold.CheckAndShowGold(_courseProxy.CurQuestion, this, async () =>
                        {
                            goldFinish = true;
                            await FSTask.Delay(1000);
                        });
                    else
                        questionGold.ShowQuestionFinish(async () =>
                        {
                            goldFinish = true;
                            await FSTask.Delay(1000);
                        });

                    // Waits at most 3000 ms in 100 ms steps, which is thirty polls, for the gold
                    // callback. After that it continues either way.
                    int maxWait = 3000;
                    while (!goldFinish && maxWait > 0)
                    {
                        await FSTask.Delay(100);
                        maxWait -= 100;
                    }
                }
                else if (unitData != null && unitData.IsGoldRewardUnit())
                {
                    msgbox.alpha = 0f;
                    await Facade.ShowWindowAsync("PopupChallengeComplete.Morton", new object[]
                    {
                        new PopupChallengeCompleteArgs(null, isHomework, null,
                        async (GComponent root) =>
                        {
                            // When audio or a queued connection is active, the popup's countdown
                            // text is blanked while it waits for them to end.
                            if (WalkieTalkieManager.IsPlaying || _appProxy.IsConnectFromQueue)
                            {
                                root.GetChild("countDown").asTextField.text = "";
                            }
                            while (WalkieTalkieManager.IsPlaying || _appProxy.IsConnectFromQueue)
                            {
                                await FSTask.Delay(100);
                            }
                        })
                    });
                }
                else
                {
                    // Plain countdown: the labels read 3, 2 and 1 for 2 s, 1 s and 1 s, four
                    // seconds in all. In the Scratch IDE it then also waits for walkie-talkie
                    // audio or a queued connection to end.
                    textField.text = "3秒后进入下一关";
                    delayTask = FSTask.Delay(2000);
                    await delayTask;
                    textField.text = "2秒后进入下一关";
                    delayTask = FSTask.Delay(1000);
                    await delayTask;
                    textField.text = "1秒后进入下一关";
                    delayTask = FSTask.Delay(1000);
                    await delayTask;

                    if (_appProxy.CodeIdeType == CodeIDEType.Scratch)
                    {
                        if (WalkieTalkieManager.IsPlaying || _appProxy.IsConnectFromQueue)
                        {
                            textField.text = "";
                        }
                        while (WalkieTalkieManager.IsPlaying || _appProxy.IsConnectFromQueue)
                        {
                            await FSTask.Delay(100);
                        }
                    }
                }

                // Every ending closes the same way: the box is hidden and restored to full alpha,
                // the spines are freed, and the question finishes as passed.
                Facade.SendNotification("EVT_POPUP_MSGBOX_CLOSE");
                ISCOUNTDOWNING = false;
                msgbox.visible = false;
                msgbox.alpha = 1f;
                DestroySpine();

                FinishQuestion(ScratchViewController.FinishType.FinishType_Pass);
            }
            catch (Exception e)
            {
                // Any error still closes the box and finishes the question as passed.
                Debug.LogErrorFormat("倒计时出错 {0}，直接跳关", e);
                ISCOUNTDOWNING = false;
                msgbox.visible = false;
                msgbox.alpha = 1f;
                DestroySpine();
                FinishQuestion(ScratchViewController.FinishType.FinishType_Pass);
                CourseProxy.Stop_SW(false);
            }
            CourseProxy.Stop_SW(false);
        }

        /// <summary>
        /// Sends EVT_CHECK_NO_INPUT only when ShouldCheckNoInput changes. Example: a run starting
        /// turns it from true to false, and one notification goes out.
        /// </summary>
        private void UpdateCheckNoInput()
        {
            bool shouldCheck = ShouldCheckNoInput;
            if (_checkNoInput != shouldCheck)
            {
                _checkNoInput = shouldCheck;
                VeryFacade.Instance.SendNotification("EVT_CHECK_NO_INPUT", _checkNoInput);
            }
        }

        public virtual async void SendSkipProjectCompare() { }
        public virtual void AddSkipProjectCompareDenominator() { }

        /// <summary>
        /// Returns without action while closing, while a prompt is open, or after a success dialog.
        /// Free creation leaves for the main scene and navigates back. A skip counts down 3, 2, 1
        /// over four seconds and marks the question skipped. Any other action here only sets
        /// _closing and _saving, which stay set.
        /// </summary>
        public virtual async FSTask QuitIDE(ScratchExitAction backAction, bool isSkip = false, bool retry = false)
        {
            HotLog.LogTrack(TAG, $"QuitIDE {_closing}, {_hasMsgBoxShown}, {_hasShownReward}, {backAction}, {isSkip}");
            if (_closing || _hasMsgBoxShown || _hasShownReward)
            {
                return;
            }

            _closing = true;
            _saving = true;
            CourseProxy.Start_SW(false);
            if (backAction == ScratchExitAction.BackFromFreeCreation)
            {
                msgbox.visible = false;

                DestroySpine();

                Facade.SendNotification("CLOSE_IM_VIEW");
                await AppModule.ChangeSceneAsync("main");
                Facade.NavigateBack();
            }
            else if (isSkip)
            {
                Facade.ShowHint("即将跳过此关", false);
                await FSTask.Delay(1000);
                Facade.ShowHint("3", false);
                await FSTask.Delay(1000);
                Facade.ShowHint("2", false);
                await FSTask.Delay(1000);
                Facade.ShowHint("1", false);
                await FSTask.Delay(1000);
                _courseProxy.CurQuestion.IsSkip = true;
            }
            CourseProxy.Stop_SW(false);
        }

        /// <summary>
        /// Hides the message box and the IDE window, frees role images, and hides the playground
        /// loader if GRoot has one.
        /// </summary>
        protected virtual void OnLeave()
        {
            if (msgbox != null) msgbox.visible = false;
            DestroySpine();

            Facade.SendNotification("EVENT_MORTON_STAGE_VISIABLE");
            Window.Hide();

            _appProxy.DestroyAllRoleImageData();

            /******隐藏游戏内playground******/
            string displayLoader = "IDELoader";
            GObject loader = GRoot.inst.GetChild(displayLoader);
            if (loader != null)
            {
                loader.visible = false;
            }

        }

        /// <summary>
        /// Saves unless an exit is in progress or the parent guide is showing.
        /// </summary>
        protected virtual void OnClickSave()
        {
            HotLog.LogTrack(TAG, "OnClickSave");
            if (_closing) return;
            if (parentGuide.visible) return;
            SaveAsync();
        }

        protected virtual void OnClickBack()
        {
            OnExitClass();
        }


        /// <summary>
        /// Homework editing uses its own exit prompt. Otherwise the exit click is tracked and the
        /// free-creation exit prompt runs.
        /// </summary>
        protected virtual void OnFreeClickBack()
        {
            if (_closing) return;
            
            if (_isEditHomework)
            {
                AskExitViewHomeworkClickAsync();
            } 
            else
            {
                var freeCreationProxy = (FreeCreationProxy)Facade.RetrieveProxy("FreeCreationProxy");
                // With no current creation model, type -1 is passed to the subject-id lookup.
                var type = freeCreationProxy.CurCreationModel != null ? freeCreationProxy.CurCreationModel.type : (HomepageCreationModel.Type)(-1);
                var subjectId = freeCreationProxy.CreationTypeToSubjectId(type);

                JsonData data = new JsonData();
                data["subjectId"] = subjectId;
                _appProxy.TrackSensorsEvent("u3d_creatSys_ide_exit_click", data);

                AskExitFreeClickAsync();
            }
            
        }

        /// <summary>
        /// Empties the upload cache and the in-flight list, and restarts the last-success time.
        /// </summary>
        protected void InitUploadCache()
        {
            _uploadedSb3.Clear();
            _uploadingSb3.Clear();
            _lastUploadSuccessTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Uploads the current or cached sb3 and returns its URL, reusing a URL already stored for
        /// the same MD5. A null URL means no data or a failed upload. An empty URL means the same
        /// bytes are still uploading and the caller chose not to wait.
        /// </summary>
        protected async FSTask<UploadedInfo> UploadSb3(int questionId, bool noWait = true, bool useCache = false,string fileName = "")
        {
            try
            {
                UploadedInfo info = new UploadedInfo();
                info.URL = null;
                byte[] json = null;
                // The cached path uploads the bytes and records kept from the last read instead of
                // asking the IDE again.
                if (useCache)
                {
                    info.BlockOperationRecords = BlockOperationRecord.Copy(_blockOperationRecords);
                    info.Cached = false;
                    info.QuestionId = questionId;
                    json = _lastHomework;
                }
                else
                {
                    json = await ScratchIDEProxy.GetSb3Data();
                    info.BlockOperationRecords = BlockOperationRecord.Copy(ScratchIDEProxy.BlockOperationRecords);
                    info.Cached = false;
                    info.QuestionId = questionId;
                    // When the IDE returns no data, the info comes back with a null URL and
                    // nothing is uploaded.
                    if (json == null)
                    {
                        return info;
                    }
                    _lastHomework = json;
                    _blockOperationRecords = BlockOperationRecord.Copy(info.BlockOperationRecords);
                }
                // Identical project bytes give the same key, so repeated saves of an unchanged
                // project reuse one URL.
                string md5 = UtilityHelper.GetMD5(json);
                if (_uploadedSb3.ContainsKey(md5))
                {
                    Debug.LogFormat("devlee--- file {0} has uploaded with url {1}", md5, _uploadedSb3[md5]);
                    info.URL = _uploadedSb3[md5];
                    info.Cached = true;
                    return info;
                }
                if (_uploadingSb3.Contains(md5))
                {
                    if (noWait)
                    {
                        Debug.LogFormat("devlee--- file {0} is uploading return with no wait", md5);
                        info.URL = "";
                        return info;
                    }
                    Debug.LogFormat("devlee--- file {0} is uploading waiting at {1}", md5, Time.realtimeSinceStartup);
                    // Polls up to 20 times at 500 ms, about 10 seconds, for the other upload to
                    // store its URL. On timeout the URL stays null.
                    int maxTime = 20;
                    while (!_uploadedSb3.ContainsKey(md5) && maxTime-- > 0)
                    {
                        await FSTask.Delay(500);
                    }
                    if (_uploadedSb3.ContainsKey(md5))
                    {
                        Debug.LogFormat("devlee--- file {0} waiting success {1} at {2}", md5, _uploadedSb3[md5], Time.realtimeSinceStartup);
                        info.URL = _uploadedSb3[md5];
                        info.Cached = true;
                        return info;
                    }
                    Debug.LogErrorFormat("devlee--- waiting {0} upload but timeout, file length {1}", md5, json.Length);
                    return info;
                }
                Debug.LogFormat("devlee--- file {0} start uploading with length {1} at {2}", md5, json.Length, Time.realtimeSinceStartup);
                // The MD5 is listed as in flight before the await, so calls arriving during the
                // upload see it. It is removed after success or failure.
                _uploadingSb3.Add(md5);
                string loadedUrl = null;
                try
                {
                    loadedUrl = await _courseProxy.LearningProxy.UploadFile(".sb3", json, null,null,fileName: fileName);
                }
                catch (Exception exception)
                {
                    Debug.LogErrorFormat("devlee--- call learning proxy upload file has e {0}", exception.Message);
                }
                if (!string.IsNullOrEmpty(loadedUrl))
                {
                    Debug.LogFormat("devlee--- file {0} upload success {1} at {2}", md5, loadedUrl, Time.realtimeSinceStartup);
                    _uploadedSb3[md5] = loadedUrl;
                    info.URL = loadedUrl;
                    this._lastUploadSuccessTime = Time.realtimeSinceStartup;
                }
                else
                {
                    Debug.LogErrorFormat("devlee--- learning proxy upload file return null");
                }
                _uploadingSb3.Remove(md5);
                return info;
            }
            catch (Exception exception)
            {
                // Any other exception returns a fresh failed info with a null URL and empty
                // records.
                Debug.LogErrorFormat("upload sb3 has e {0}", exception);
                UploadedInfo failedInfo = new UploadedInfo();
                failedInfo.URL = null;
                failedInfo.BlockOperationRecords = new Dictionary<string, BlockOperationRecord>();
                failedInfo.Cached = false;
                failedInfo.QuestionId = questionId;
                return failedInfo;
            }
        }

        /// <summary>
        /// Reads the project when refresh is asked or nothing is cached yet. A null read keeps the
        /// older bytes, but the block records are always replaced by the current ones.
        /// </summary>
        protected async FSTask GetHomeworkData(bool refresh = true)
        {
            if (refresh || _lastHomework == null)
            {
                try
                {
                    CourseProxy.Start_SW(false);
                    byte[] json = await ScratchIDEProxy.GetSb3Data();
                    if (json != null) _lastHomework = json;
                    _blockOperationRecords = BlockOperationRecord.Copy(ScratchIDEProxy.BlockOperationRecords);
                }
                catch (Exception exception)
                {
                    Debug.LogErrorFormat("get sb3 data has e {0}", exception);
                }
                finally
                {
                    CourseProxy.Stop_SW(false);
                }
            }
        }

        #region Free creation

        /// <summary>
        /// Opens the upload popup, refreshes the project bytes, and submits them with a cover and
        /// the title text. Hardware creations send no image; they send the default cover URL or the
        /// control board background in the board-type argument.
        /// </summary>
        protected virtual async void FreeCreationUpLoadAsync(string _status, bool _tips = true)
        {
            Facade.ShowWindowAsync("PopupUpload.Morton");
            await GetHomeworkData(true);
            byte[] texs = null;
            string boardType = string.Empty;
            var freeCreationProxy = (FreeCreationProxy)Facade.RetrieveProxy("FreeCreationProxy");
            if (freeCreationProxy.CurFreeCreationType != HomepageCreationModel.Type.ScratchHardware)
            {
                // 截取UI层摄像机
                Camera camera = Camera.main;
                if (camera != null)
                {
                    Debug.LogFormat("rect {0} pixelRect {1}", camera.rect, camera.pixelRect);
                    // Renders the main camera once into a full-size RenderTexture and reads it
                    // into an RGB24 texture encoded as JPG. The camera target, rect and active
                    // texture are then restored and both temporaries destroyed.
                    RenderTexture rt = new RenderTexture(camera.pixelWidth, camera.pixelHeight, 0);
                    camera.targetTexture = rt;
                    var old = camera.rect;
                    camera.rect = new Rect(0, 0, 1, 1);
                    camera.Render();
                    UnityEngine.RenderTexture.active = rt;
                    Texture2D tex = new Texture2D(camera.pixelWidth, camera.pixelHeight, UnityEngine.TextureFormat.RGB24, false);
                    tex.ReadPixels(new Rect(0, 0, camera.pixelWidth, camera.pixelHeight), 0, 0);
                    tex.Apply();
                    texs = tex.EncodeToJPG();
                    camera.targetTexture = null;
                    camera.rect = old;
                    UnityEngine.RenderTexture.active = null;
                    Object.Destroy(rt);
                    Object.Destroy(tex);
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(_defaultCoverUrl))
                {
                    boardType = _defaultCoverUrl;
                }
                else
                {
                    boardType = ScratchIDEProxy.GetControlBoardBackground();
                    Debug.LogFormat("GetControlBoardBackground {0}", boardType);
                }
            }
            freeCreationProxy.SubmitFreeCreationWork(".sb3", _lastHomework, texs, inputTitle.text, null, _status, boardType, _tips);
        }

        /// <summary>
        /// Maps the current project's MD5 to a URL uploaded through another path, so a later
        /// UploadSb3 of the same bytes returns it as cached. It waits one frame before reading the
        /// project.
        /// </summary>
        protected async void RecordLoadedUrl(string loadedUrl)
        {
            if (!string.IsNullOrWhiteSpace(loadedUrl))
            {
                await (new WaitForEndOfFrame()).AsTask();
                var currentData = await ScratchIDEProxy.GetSb3Data();
                if (currentData != null)
                {
                    var md5 = UtilityHelper.GetMD5(currentData);
                    Debug.LogFormat("devlee--- record uploaded data {0} at {1}", md5, loadedUrl);
                    _uploadedSb3[md5] = loadedUrl;
                }
                else
                {
                    Debug.LogFormat("devlee--- record uploaded data fail at {0}", loadedUrl);
                }
            }
        }

        /// <summary>
        /// Setting _isLoadLocal lets OnRemove keep the free-creation flag while the IDE reloads
        /// with the local file.
        /// </summary>
        private void _loadSb3FromLocal(bool doubleCheck = true)
        {
            _isLoadLocal = true;
            ScratchIDEProxy.LoadSb3FromLocal(doubleCheck);
        }

        public void _saveSb3ToLocal()
        {
            ScratchIDEProxy.SaveSb3ToLocal();
        }
        #endregion

        public bool HasWaiting() { return _hasWaiting; }

        /// <summary>
        /// Returns before tracking while closing or during the parent guide. firstSubmit is 1
        /// unless homework was already submitted. The timestamp is taken even in debug, where
        /// tracking is skipped.
        /// </summary>
        protected virtual void HookClickBtnComplete(bool isMultiSubmit)
        {
            HotLog.LogTrack(TAG, "OnClickBtnComplete " + _closing);
            if (_closing) return;

            if (parentGuide != null && parentGuide.visible) return;
            if (!_courseProxy.IsDebug)
            {
                var dict = _appProxy.BuildCommonTrackProperties();
                dict["unitId"] = _appProxy.GetLearningUnit().unitId;
                dict["chapter_id"] = _courseProxy.CurChapterId;
                dict["session"] = _courseProxy.CurChapterSessionKey;
                dict["node_id"] = _courseProxy.LearningProxy.CurrentNodeId.ToString();
                dict["scene_id"] = WebAPI.IsTesting ? _courseProxy.LearningProxy.CurrentSceneId : _courseProxy.LearningProxy.CurrentSceneId.ToString();
                dict["firstSubmit"] = isMultiSubmit ? 0 : 1;
                SensorsAnalytics.SensorsDataAPI.Track("u3d_class_homework_submit_click", dict);
            }

            _startCommitTime = TimeUtil.GetTimestampMillisecond();
        }

        /// <summary>
        /// Quits as homework or question according to the mode. QuitIDE applies its own guards, so
        /// an early return in the hook does not stop this call.
        /// </summary>
        protected virtual void OnClickBtnComplete()
        {
            HookClickBtnComplete(((_courseProxy.CurQuestion?.template as ICodeQuestionTemplate)?.HasAlreadySubmitHomework ?? false));

            HideSubmitGuide();
            QuitIDE(_isHomework ? ScratchExitAction.FinishHomework: ScratchExitAction.FinishQuestion);
        }

        /// <summary>
        /// Used by the view-homework exit and submit checks to decide whether there is unsaved
        /// editing.
        /// </summary>
        protected virtual async FSTask<bool> IsViewChanged()
        {
            var ret = await ScratchIDEProxy.IsBlocksChanged();
            return ret;
        }

        /// <summary>
        /// Builds the challenge label for tracking. Example: course level 3, sequence 12 and node
        /// name A give L3_U12_A; with no learning unit the result is the fixed no-unit text.
        /// </summary>
        protected string GetChallengeName()
        {
            UnitItemMoton unitItem = _appProxy.GetLearningUnit();
            if (unitItem == null)
                return "无";

            return $"L{unitItem.courseLevel}_U{unitItem.sequence}_{_courseProxy?.GetCurrnetNodeName()}";
        }

        /// <summary>
        /// 尝试检查并生成IDE答案，用于截屏提示无法保存文件
        /// </summary>
        /// <param name="captureData"></param>
        /// <param name="retryTimes"></param>
        /// <returns></returns>
        public virtual async FSTask TryBuildAnswer(byte[] captureData, int retryTimes = 0)
        {
        }

        /// <summary>
        /// Passed to FinishQuestion. In this class, Pass follows a success or a finished share
        /// node, ErrPass follows an accepted failure, Submit follows skipping a repeated
        /// submission, and Exit is the default for the live-course quit. The values after Submit
        /// number on from 6.
        /// </summary>
        public enum FinishType
        {
            FinishType_Exit = 0,
            FinishType_Switch = 1,
            FinishType_Pass = 2,
            FinishType_Skip = 3,
            FinishType_ErrPass = 4,
            FinishType_Submit = 5,
            // The ways the other IDE view controllers finish or leave a question; each is
            // told apart only by the controller that sets it.
            FinishType_Next,
            FinishType_WindowUp,
            FinishType_Pop,
            FinishType_UnKnown,
            FinishType_Success,
            FinishType_Fail,
            FinishType_Exception,
            FinishType_TransitionSkip,
            FinishType_TransitionExit,
            FinishType_HackHuman2,
            FinishType_HackHuman3,
            None,
            Normal,
            Cancel,
            CheckAnswer,
            Skip,
            SkipWithSub,
            SkipLesson,
            SkipToNextClass,
            SkipAndSubmit,
            NextScene,
            NextTask,
            FinishQuestion,
            BackFromHome,
            LevelClear,
            CustomizeGenerate,
            ExitWithoutTip,
            ExitDuringCourse,
        }

        /// <summary>
        /// InitIde stores BackFromFreeCreation, BackFromQuestion or BackFromViewHomework as the
        /// exit used when leaving. The complete button and IDE_QUIT pass FinishQuestion or
        /// FinishHomework.
        /// </summary>
        public enum ScratchExitAction
        {
            BackFromFreeCreation,
            BackFromQuestion,
            FinishQuestion,
            FinishHomework,
            FinishOJQuesetion,
            BackFromViewHomework,
            // Exit actions of the other IDE view controllers.
            None,
            Exit,
            NextTask,
            UnFinish,
            Fail,
            TaskFinished,
            QuestionFinished,
        }

        /// <summary>
        /// Result of UploadSb3. URL is null on failure or no data, and empty when the same bytes
        /// are still uploading and no wait was asked. Cached is true when an earlier upload's URL
        /// was reused.
        /// </summary>
        protected struct UploadedInfo
        {
            public string URL;
            public Dictionary<string, BlockOperationRecord> BlockOperationRecords;
            public bool Cached;
            public int QuestionId;
        }

        #region finish and submit share node

        /// <summary>
        /// 初始化分享关相关按键
        /// </summary>
        /// <returns></returns>

        protected virtual void InitFinishShareButton(GComponent root)
        {
            // The nodetype controller and the finish-share button are optional children; each is
            // used only when the lookup finds it.
            _nodeTypeCtrl = root.GetController("nodetype");

            _btnFinishShare = root.GetChild("btn_finishshare")?.asButton;
            if (_btnFinishShare != null)
            {
                _btnFinishShare.GetController("act")?.SetSelectedIndex(6);
                _btnFinishShare.onClick.Set(FinishShareNode);
            }
        }

        /// <summary>
        /// Page 1 of is_view_homework holds these buttons. Submit checks for changes first, redo
        /// reuses ShowRedo's guards, and exit runs the view-homework exit prompt.
        /// </summary>
        protected void InitViewHomeworkButton(GComponent root)
        {
            _viewHomeworkCtrl = root.GetController("is_view_homework");
            _viewHomeworkCtrl.SetSelectedIndex(0);
            _btnViewHomeworkSubmit = root.GetChild("btnHomeworkSubmit").asButton;
            _btnViewHomeworkSubmit.onClick.Set(OnViewHomeworkSubmitButtonClicked);
            _btnViewHomeworkRedo = root.GetChild("btnHomeworkRedo").asButton;
            _btnViewHomeworkRedo.onClick.Set(() =>
            {
                if (_closing) return;
                if (parentGuide.visible) return;
                ShowRedo();
            });
            _btnViewHomeworkExit = root.GetChild("btnHomeworkQuit").asButton;
            _btnViewHomeworkExit.onClick.Set(AskExitViewHomeworkClickAsync);
            _btnViewHomeworkSubmit.GetController("act").SetSelectedPage("upload");
            _btnViewHomeworkRedo.GetController("act").SetSelectedPage("redo");
            _btnViewHomeworkExit.GetController("act").SetSelectedPage("quit");
        }

        /// <summary>
        /// Page 1 shows the share-node controls, and page 0 the ordinary ones.
        /// </summary>
        protected virtual void UpdateShareNodeStatus()
        {
            var isShareNode = _courseProxy.IsInShareNode();
            _nodeTypeCtrl?.SetSelectedIndex(isShareNode ? 1 : 0);
        }

        /// <summary>
        /// Sets _closing so no other exit starts, shows the congratulation hint for two seconds,
        /// prepares the transition texture, and finishes as passed.
        /// </summary>
        protected virtual async void FinishShareNode()
        {
            if (_closing) return;
            _closing = true;
            _courseProxy.LearningProxy.TrackFinishShareNode();
            Facade.ShowHint("恭喜完成分享", false);
            await FSTask.Delay(2000);
            await AVGStage.Instance.PrepareTexture4TransitionAsync(_courseProxy.LearningProxy.ActionObject);
            FinishQuestion(ScratchViewController.FinishType.FinishType_Pass);
        }

        #endregion

        #region view homework
        /// <summary>
        /// Unchanged code exits at once with the view-homework action. Otherwise the user confirms
        /// with result 1; any other result stays in the editor. The prompt flag covers the dialog.
        /// </summary>
        protected virtual async void AskExitViewHomeworkClickAsync()
        {
            if (_closing) return;
            bool isChanged = await IsViewChanged();
            if (!isChanged)
            {
                _lastExitAction = ScratchViewController.ScratchExitAction.BackFromViewHomework;
                await ExitCourseAsync();
                return;
            }

            string msg = "退出后未提交的代码会丢失，编辑完成后记得提交代码";
            _hasMsgBoxShown = true;
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            int ret = await UIUtil.MsgBox("MsgBoxStyle4.Common", "确定退出", msg, "确定退出", "继续编辑", MsgBoxType.MB_OK_RETRY);
            _hasMsgBoxShown = false;
            if (ret == 1)
            {
                _lastExitAction = ScratchViewController.ScratchExitAction.BackFromViewHomework;
                await ExitCourseAsync();
            }
        }

        /// <summary>
        /// Submits only when HandleViewHomeworkSubmit allows it, through the same complete path as
        /// the main button.
        /// </summary>
        protected async void OnViewHomeworkSubmitButtonClicked()
        {
            if (_closing)
                return;
            if (await HandleViewHomeworkSubmit())
            {
                OnClickBtnComplete();
            }
            
        }

        /// <summary>
        /// Returns false only in homework editing with unchanged code, after telling the user to
        /// edit first. Every other case returns true.
        /// </summary>
        protected async FSTask<bool> HandleViewHomeworkSubmit()
        {
            if (_isEditHomework)
            {
                var isChanged = await IsViewChanged();
                if (!isChanged)
                {
                    UniversalEventTrack.TrackMyWorkSubmitHomeworkNoChange(_appProxy.editHomeworkContext?.homeworkInfo);
                    string text = "代码没有变化，请编辑代码后再提交作业";
                    _hasMsgBoxShown = true;

                    Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
                    await UIUtil.MsgBox("MsgBoxStyle4.Common", "提示", text, "知道了", "", MsgBoxType.MB_OK);
                    _hasMsgBoxShown = false;
                    return false;
                }
            }
            return true;
        }
        #endregion


        #region Live Course

        /// <summary>
        /// In a live course, quit and back are disabled. The menu stays enabled only for
        /// non-students.
        /// </summary>
        protected void InitLiveCourse()
        {
            if (!_appProxy.isInLiveCourse)
                return;

            if (_btnQuit != null) _btnQuit.enabled = false;
            if (_btnBack != null) _btnBack.enabled = false;
            if (_btnMenu != null) _btnMenu.enabled = !_appProxy.isStudent;      // helper不允许按下次button,也只有helper才有
            
        }

        /// <summary>
        /// Reports Unsave for the quit request. SendLiveCourseSavingStatus drops it outside a live
        /// course.
        /// </summary>
        protected virtual void OnQuitLiveCourseSaveIDE()
        {
            SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Unsave);
        }

        protected virtual void OnLiveCourseJump2Scene(INotification notification)
        {

        }

        /// <summary>
        /// Replies to EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT with the save status, but only inside a
        /// live course.
        /// </summary>
        protected virtual void SendLiveCourseSavingStatus(LiveCourseIDESaveStatus status)
        {
            if (!AppModule.IsInLiveCourse)
                return;

            Facade.SendNotification("EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT_RESULT", status);
        }

        protected virtual void OnLiveCourseStartPreview(string url)
        {

        }

        protected virtual void OnLiveCourseStopPreview()
        {

        }

        /// <summary>
        /// Reached from EVT_LIVE_COURSE_QUIT_IDE_ON_QUIZ_END. It finishes the question with the
        /// given type, subject to the one-shot guard.
        /// </summary>
        protected virtual async void OnLiveCourseQuitIDE(FinishType type = ScratchViewController.FinishType.FinishType_Exit)
        {
            await FinishQuestion(type);
        }

        #endregion

        /// <summary>
        /// Only under AirTest; it asks the scene's PocoCustomListener, if any, to drop its
        /// delegate.
        /// </summary>
        protected void ClearAirTestDelegate()
        {
            if (!AppDefines.IsAirTest)
                return;

            PocoCustomListener handler = GameObject.FindObjectOfType<PocoCustomListener>();
            handler?.ClearAirTestDelegate();
        }

        public virtual void StopRun(bool isClick)
        {
        }

        /// <summary>
        /// 在全屏遮挡View的时候，ViewController对外提供的可点击区域
        /// </summary>
        /// <returns></returns>
        public virtual List<GObject> GetLockViewClickObjects()
        {
            // Mobile platforms keep back and menu clickable under the lock view; other platforms
            // keep only the menu.
            if (UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                return new List<GObject>
                {
                    _btnBack,
                    _btnMenu
                };
            else
                return new List<GObject> { _btnMenu };
        }

        /// <summary>
        /// 在全屏遮挡View的时候，ViewController对外提供的可点击区域，如果有多个区域居然Rect添加到其中
        /// </summary>
        /// <returns></returns>
        public virtual List<Rect> GetLockViewClickAreas()
        {
            // Null means no extra clickable rectangles.
            return null;
        }
        /// <summary>
        /// 设置金币控件是否可见
        /// </summary>
        /// <param name="visible"></param>
        public virtual void SetGoldVisible(bool visible)
        {
        }
        /// <summary>
        /// Homework questions never show gold here; other questions follow the GoldProxy.
        /// </summary>
        public bool NeedShowGold(Dravilix.Morton3D.Player.Question question)
        {
            GoldProxy goldProxy = (GoldProxy)VeryFacade.Instance.RetrieveProxy("GoldProxy");
            return goldProxy.NeedShowGold(question) && !_isHomework;
        }

        /// <summary>
        /// Difficulty is shown for every question.
        /// </summary>
        public bool NeedShowDifficulty(Dravilix.Morton3D.Player.Question question)
        {
            return true;
        }
        /// <summary>
        /// Taken directly from the GoldProxy for the given question.
        /// </summary>
        public double GetGoldTargetCount(Dravilix.Morton3D.Player.Question question)
        {
            GoldProxy goldProxy = (GoldProxy)Facade.RetrieveProxy("GoldProxy");
            return goldProxy.GetGoldTargetCount(question);
        }
        public virtual GComponent GetGoldLabel()
        {
            return null;
        }
        public virtual GComponent GetDifficultyCom()
        {
            return null;
        }
        public virtual void SetDifficultyVisible(bool visible)
        {
        }
        /// <summary>
        /// Uses the homework or IDE label. Hardware questions in run mode 1 switch to the download
        /// label instead.
        /// </summary>
        public virtual void UpdateGoldLabelType(Dravilix.Morton3D.Player.Question question)
        {
            this.SetGoldLabelType(_isHomework ? "homeworkIde" : "ide");
            if (question.template is HardwareScratchMortonQuestionTemplate)
            {
                var mode = ScratchIDEProxy.GetHardwareRunMode();
                switch (mode)
                {
                    case 1: //download
                        this.SetGoldLabelType("download");
                        break;
                }
            }
        }

        /// <summary>
        /// Asks the LessonProxy about the current unit's lesson data. The submit-button saving
        /// states depend on it.
        /// </summary>
        protected bool IsGoldRewardUnit()
        {
            LessonProxy lessonProxy = (LessonProxy)Facade.RetrieveProxy("LessonProxy");
            return lessonProxy.IsGoldRewardUnit(lessonProxy.model?.learningUnit?.lessonLevelUnitData, false);
        }

        /// <summary>
        /// Only gold-reward units show the saving state on the complete button.
        /// </summary>
        protected virtual void EnsureSetSubmitBtnSaving(bool saving)
        {
            if (IsGoldRewardUnit())
            {
                SetSubmitBtnSaving(saving);
            }
        }

        /// <summary>
        /// Only gold-reward units show the saved state on the complete button.
        /// </summary>
        protected virtual void EnsureShowSubmitBtnSaveSuccess()
        {
            if (IsGoldRewardUnit())
            {
                ShowSubmitBtnSaveSuccess();
            }
        }

        /// <summary>
        /// Switches the complete button between saving and its normal label. If the new page makes
        /// the button narrower, the text field grows by the difference; example: 160 to 140 widens
        /// the text by 20. Leaving the saving state picks the same pages as InitIde: 9 or 2 for
        /// homework, complete otherwise.
        /// </summary>
        protected virtual void SetSubmitBtnSaving(bool saving)
        {
            GTextField textField = _btnComplete?.GetChild("n14").asTextField;

            if (textField != null)
            {
                Controller act = _btnComplete.GetController("act");
                if (saving)
                {
                    var size = _btnComplete.width;
                    act?.SetSelectedPage("saving");
                    textField.text = _btnTranslate.selected ? "Saving" : "保存中";
                    if (size > _btnComplete.width)
                    {
                        textField.width += size - _btnComplete.width;
                    }
                }
                else
                {
                    if (_isHomework)
                    {
                        var template = _courseProxy.CurQuestion?.template as CustomQuestionTemplate;
                        if (template != null && template.HasAlreadySubmitHomework)
                        {
                            act?.SetSelectedIndex(9);
                            textField.text = _btnTranslate.selected ? "Resubmit" : "重新提交";
                        }
                        else
                        {
                            act?.SetSelectedIndex(2);
                            textField.text = _btnTranslate.selected ? "Submit" : "提交";
                        }
                    }
                    else
                    {
                        act?.SetSelectedPage("complete");
                        textField.text = _btnTranslate.selected ? "Complete" : "完成";
                    }
                }
            }
        }

        /// <summary>
        /// Shows the saved page and its hint text. The main text field keeps the button's earlier
        /// width by growing when the page shrinks it.
        /// </summary>
        protected virtual void ShowSubmitBtnSaveSuccess()
        {
            if (_btnComplete == null)
                return;
            var sizeWidth = _btnComplete.width;
            _btnComplete.GetController("act")?.SetSelectedPage("saveSuccess");
            var textField = _btnComplete.GetChild("n14").asTextField;
            if (_btnComplete.width < sizeWidth)
            {
                textField.width += sizeWidth - _btnComplete.width;
            }
            
            var hintLabel = _btnComplete.GetChild("n19").asTextField;
            if (hintLabel != null)
            {
                hintLabel.text = _btnTranslate.selected ? "Saved" : $"保存成功";
            }
        }

        /// <summary>
        /// Zero for questions whose template is not a Scratch2D one.
        /// </summary>
        public virtual int GetWrongTimes()
        {
            var template = _courseProxy.CurQuestion?.template as Scratch2DMortonQuestionTemplate;
            if (template != null)
            {
                return template.WrongTimes;
            }
            return 0;
        }

        /// <summary>
        /// Only Scratch2D questions are filled. First try means no earlier errors and a pass. With
        /// the hardware helper shown one wrong run is allowed: WrongTimes 1 keeps first try then,
        /// but clears it without the helper. The new game data is attached before that check.
        /// </summary>
        public virtual void FillBehaviourInfo(Question question)
        {
            if (question != null && question.template is Scratch2DMortonQuestionTemplate template)
            {
                BehaviorInfo behaviorInfo = new BehaviorInfo();
                behaviorInfo.isFirstTry = question.ErrorCount2 < 1 && question.IsRight == 1 ? 1 : 0;
                QuestionGameDataGold gameData = new QuestionGameDataGold();
                gameData.isHomework = _isHomework;
                question.gameData = gameData;
                var hintCount = 0;
                if (_xiaobu != null && _xiaobu.IsShown)
                {
                    hintCount = 1;
                }
                
                if (template.WrongTimes > hintCount)
                {
                    behaviorInfo.isFirstTry = 0;
                    gameData.isFirstTryCorrect = 0;
                }
                question.behaviorInfo = behaviorInfo;

            }
        }

        protected virtual void OnIDEReady(){}

        #region H5 button

        /// <summary>
        /// Null when there is no question or its template is not a Scratch2D one. Every H5 step
        /// checks for that.
        /// </summary>
        private H5ButtonConfig GetH5ButtonConfig()
        {
            return (_courseProxy?.CurQuestion?.template as Scratch2DMortonQuestionTemplate)?.H5ButtonConfig;
        }

        /// <summary>
        /// Example rules: BY_ERROR_COUNT takes only the error path, BY_DELAY_ERROR_COUNT takes
        /// both, and BY_DELAY, any other value or null takes only the delay path.
        /// </summary>
        private bool IsH5DisplayByErrorCount(H5ButtonConfig cfg)
        {
            return string.Equals(cfg != null ? cfg.buttonDisplayRule : null, H5DisplayRuleByErrorCount, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsH5DisplayByDelayErrorCount(H5ButtonConfig cfg)
        {
            return string.Equals(cfg != null ? cfg.buttonDisplayRule : null, H5DisplayRuleByDelayErrorCount, StringComparison.OrdinalIgnoreCase);
        }

        private bool H5NeedErrorCountPath(H5ButtonConfig cfg)
        {
            return IsH5DisplayByErrorCount(cfg) || IsH5DisplayByDelayErrorCount(cfg);
        }

        private bool H5NeedDelayPath(H5ButtonConfig cfg)
        {
            return !IsH5DisplayByErrorCount(cfg);
        }

        /// <summary>
        /// Builds the hint button once per registration, hidden, and decides how it appears. The
        /// error-count rules wait for run failures; the delay rules show it after delaySeconds, or
        /// at once for zero or less. A missing or disabled config, or a failed component creation,
        /// leaves no button.
        /// </summary>
        private void InitH5Button()
        {
            _h5ButtonShown = false;
            _h5ErrorCountShowScheduled = false;
            _h5CodeErrorCount = 0;
            H5ButtonConfig cfg = GetH5ButtonConfig();
            if (cfg == null)
            {
                HotLog.Info("[H5Button] InitH5Button：无 h5 配置(cfg==null)，跳过");
                return;
            }
            if (!cfg.enable)
            {
                HotLog.Info("[H5Button] InitH5Button：h5.enable=false，跳过");
                return;
            }

            HotLog.Info(string.Format("[H5Button] InitH5Button：enable=true, rule={0}, delay={1}, x={2}, y={3}, anim={4}, img={5}, audio={6}",
                cfg.buttonDisplayRule, cfg.delaySeconds, cfg.x, cfg.y, cfg.animationStyle, cfg.buttonImageUrl, cfg.buttonAudioUrl));

            string compName;
            // SWING and SCALE pick their own components. JUMP, any other value and null all use
            // the jump component.
            switch (cfg.animationStyle?.ToUpper())
            {
                case "SWING":
                    compName = "JinNangSwing";
                    break;
                case "SCALE":
                    compName = "JinNangPulse";
                    break;
                case "JUMP":
                    compName = "JinNangJump";
                    break;
                default:
                    compName = "JinNangJump";
                    break;
            }

            _btnJinNang = UIPackage.CreateObject("PythonIDE", compName)?.asCom;
            if (_btnJinNang == null)
            {
                HotLog.Error("[H5Button] UIPackage.CreateObject(\"PythonIDE\", \"" + compName + "\") 返回 null，包未加载或组件名不存在");
                return;
            }
            HotLog.Info(string.Format("[H5Button] 组件创建成功 comp={0}, size=({1}x{2})", compName, _btnJinNang.width, _btnJinNang.height));

            GLoader iconLoader = _btnJinNang.GetChild("icon")?.asLoader;
            if (iconLoader != null && !string.IsNullOrEmpty(cfg.buttonImageUrl))
            {
                string iconUrl = cfg.buttonImageUrl;
                // A configured image resource overrides the plain image URL. Neither is set when
                // the URL is empty.
                if (cfg.btnImageRes != null)
                {
                    iconUrl = cfg.btnImageRes.GetResourcePath();
                }
                HotLog.Info("[H5Button] 设置图标 loader.url=" + iconUrl);
                iconLoader.url = iconUrl;
            }
            else
            {
                HotLog.Info("[H5Button] 未设置图标 loader=" + (iconLoader == null ? "null" : "ok") + ", imgUrl=" + cfg.buttonImageUrl);
            }

            GComponent host = Window.contentPane;
            if (host == null)
            {
                HotLog.Error("[H5Button] Window.contentPane 为 null，无法挂载按钮");
                return;
            }

            float hostWidth = host.width;
            float hostHeight = host.height;
            // Centres the button on the configured point and keeps it inside the pane. Example: x
            // 100 with width 80 gives 60, and x 10 gives -30, clamped to 0.
            float posX = Mathf.Clamp(cfg.x - _btnJinNang.width * 0.5f, 0f, hostWidth - _btnJinNang.width);
            float posY = Mathf.Clamp(cfg.y - _btnJinNang.height * 0.5f, 0f, hostHeight - _btnJinNang.height);
            _btnJinNang.SetXY(posX, posY);
            _btnJinNang.visible = false;
            HotLog.Info(string.Format("[H5Button] 挂载到 contentPane host=({0}x{1}) pos=({2},{3})", hostWidth, hostHeight, posX, posY));

            _btnJinNang.onClick.Add(() =>
            {
                // The click opens the H5 popup with parameters built from the config URL, and does
                // nothing when that URL is empty.
                if (!string.IsNullOrEmpty(cfg.url))
                {
                    string h5Url = RuleActionMediator.BuildH5ParamUrl(cfg.url, Facade, null);
                    RuleActionMediator.OpenH5Popup(Facade, h5Url, null);
                }
            });

            // Placed just above the class view in child order when it exists, otherwise at the
            // bottom.
            GObject classView = host.GetChild("classView");
            if (classView != null)
                host.AddChildAt(_btnJinNang, host.GetChildIndex(classView) + 1);
            else
                host.AddChildAt(_btnJinNang, 0);

            if (H5NeedErrorCountPath(cfg))
            {
                HotLog.Info(string.Format("[H5Button] 展示规则={0}，含错误次数触发，阈值={1}，达标后延时={2}s",
                    cfg.buttonDisplayRule, cfg.buttonDisplayErrorCount, cfg.delaySecondsForErrorCount));
            }

            // BY_DELAY_ERROR_COUNT reaches here too, so the delay can show the button before the
            // error threshold; ShowH5Button then ignores the second request.
            if (H5NeedDelayPath(cfg))
            {
                if (cfg.delaySeconds > 0f)
                {
                    HotLog.Info(string.Format("[H5Button] 展示规则={0}，{1}s 后展示", cfg.buttonDisplayRule, cfg.delaySeconds));
                    ShowH5ButtonAfterDelayAsync(cfg.delaySeconds);
                }
                else
                {
                    HotLog.Info("[H5Button] 展示规则=" + cfg.buttonDisplayRule + "，delaySeconds<=0，立即展示");
                    ShowH5Button();
                }
            }
        }

        /// <summary>
        /// Stores the count from the notification as given, without adding to it, and tries the
        /// error-count show.
        /// </summary>
        private void OnH5CodeResultFail(int failCount)
        {
            H5ButtonConfig cfg = GetH5ButtonConfig();
            if (cfg == null || !cfg.enable || !H5NeedErrorCountPath(cfg))
                return;

            _h5CodeErrorCount = failCount;
            HotLog.Info(string.Format("[H5Button] 运行未通关次数={0}，阈值={1}", _h5CodeErrorCount, cfg.buttonDisplayErrorCount));
            TryShowH5ButtonByErrorCount();
        }

        /// <summary>
        /// Shows once the count reaches the threshold. Example: threshold 3 with counts 1, 2, 3
        /// shows on the third failure. The scheduled flag stops a later failure from queuing
        /// another delayed show.
        /// </summary>
        private void TryShowH5ButtonByErrorCount()
        {
            if (_h5ButtonShown || _h5ErrorCountShowScheduled || _btnJinNang == null)
                return;

            H5ButtonConfig cfg = GetH5ButtonConfig();
            if (cfg == null || !cfg.enable || !H5NeedErrorCountPath(cfg))
                return;

            if (_h5CodeErrorCount < cfg.buttonDisplayErrorCount)
                return;

            if (cfg.delaySecondsForErrorCount > 0f)
            {
                _h5ErrorCountShowScheduled = true;
                HotLog.Info(string.Format("[H5Button] 运行未通关次数={0} 达到阈值={1}，{2}s 后展示入口",
                    _h5CodeErrorCount, cfg.buttonDisplayErrorCount, cfg.delaySecondsForErrorCount));
                ShowH5ButtonAfterDelayAsync(cfg.delaySecondsForErrorCount);
            }
            else
            {
                HotLog.Info(string.Format("[H5Button] 运行未通关次数={0} 达到阈值={1}，展示入口", _h5CodeErrorCount, cfg.buttonDisplayErrorCount));
                ShowH5Button();
            }
        }

        /// <summary>
        /// Stops the entry audio first, even when no button exists, then removes and disposes the
        /// button and resets its flags.
        /// </summary>
        private void DestroyH5Button()
        {
            StopH5EntryAudio();
            if (_btnJinNang == null)
                return;

            _btnJinNang.RemoveFromParent();
            _btnJinNang.Dispose();
            _btnJinNang = null;
            _h5ButtonShown = false;
            _h5ErrorCountShowScheduled = false;
        }

        /// <summary>
        /// Idempotent: the first call shows the button, plays activate and starts the entry audio,
        /// and later calls only log.
        /// </summary>
        private void ShowH5Button()
        {
            if (_btnJinNang == null || _h5ButtonShown)
            {
                HotLog.Info(string.Format("[H5Button] ShowH5Button 跳过 btn={0}, shown={1}", _btnJinNang == null ? "null" : "ok", _h5ButtonShown));
                return;
            }

            _h5ButtonShown = true;
            _btnJinNang.visible = true;
            _btnJinNang.GetTransition("activate")?.Play();
            HotLog.Info(string.Format("[H5Button] 入口已展示 visible=true pos=({0},{1})", _btnJinNang.x, _btnJinNang.y));
            H5ButtonConfig cfg = GetH5ButtonConfig();
            if (cfg != null && !string.IsNullOrEmpty(cfg.buttonAudioUrl))
            {
                PlayH5EntryAudioAsync(cfg.buttonAudioUrl);
            }
        }

        /// <summary>
        /// A delayed show that lands after DestroyH5Button finds no button and only logs.
        /// </summary>
        private async FSTask ShowH5ButtonAfterDelayAsync(float seconds)
        {
            await FSTask.Delay((int)(seconds * 1000f));
            ShowH5Button();
        }

        /// <summary>
        /// Downloads the audio when it is not loaded yet. After each await, it goes on only if the
        /// button still exists and this URL is still the current one. A destroyed button or a newer
        /// request therefore stops this playback.
        /// </summary>
        private async FSTask PlayH5EntryAudioAsync(string url)
        {
            try
            {
                string audioUrl = WebAPI.AddHttpPrefix(url);
                _h5EntryAudioUrl = audioUrl;
                if (!AudioModule.IsSoundExists(audioUrl))
                {
                    byte[] data = await WebRequestUtil.DownLoadFile(audioUrl, null, false, "H5Entry");
                    if (_btnJinNang == null || _h5EntryAudioUrl != audioUrl)
                        return;
                    if (data == null || data.Length == 0)
                    {
                        HotLog.Warn("[H5Button] 入口音频下载失败 url=" + audioUrl);
                        return;
                    }
                    AudioModule.LoadSound(audioUrl, data);
                }

                if (_btnJinNang == null || _h5EntryAudioUrl != audioUrl)
                    return;
                AudioModule.PlaySound(audioUrl);
                HotLog.Info("[H5Button] 播放入口音频 url=" + audioUrl);
            }
            catch (Exception e)
            {
                HotLog.Warn(string.Format("[H5Button] 播放入口音频异常 url={0}, error={1}", url, e));
            }
        }

        /// <summary>
        /// Unloads the entry sound if loaded and clears the URL, which also makes a download still
        /// in progress stop at its URL check.
        /// </summary>
        private void StopH5EntryAudio()
        {
            if (string.IsNullOrEmpty(_h5EntryAudioUrl))
                return;

            if (AudioModule.IsSoundExists(_h5EntryAudioUrl))
            {
                AudioModule.UnloadSound(_h5EntryAudioUrl);
            }
            _h5EntryAudioUrl = null;
        }

        #endregion

    }
}

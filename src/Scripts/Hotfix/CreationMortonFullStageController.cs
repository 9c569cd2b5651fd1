/*
 * Drives a full-stage creation question screen. On registration it reads the current question's
 * template, embeds an IDE player container behind the view and sets up the task button, then opens
 * either the task popup or the draft loader after a short delay. All exits run through QuitIDE,
 * which picks a finish type from _leaveCourse, _nextSceneId and isSkip and passes it to
 * FinishQuestion; FinishQuestion reports to the course proxy behind the _hasFinishedQuestion
 * guard. Switching scenes sets _nextSceneId before quitting, so OnLeave can jump to that scene
 * after the window hides; failure dialogs and course exit reset it to -1 so no jump follows.
 */
using System;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks;
using FairyGUI;
using Dravilix.Morton3D.Runtime;
using Newtonsoft.Json.Linq;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class CreationMortonFullStageController : ScratchViewController
    {
        private const string TAG = "CreationMortonFullStageController";
        /// <summary>
        /// Returned by ListNotificationInterests, so the list of interests this class declares is
        /// empty.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]{
        };


        protected int _questionId;
        /// <summary>
        /// Target scene for a pending jump, where -1 means none. Jump2Scene sets it; ShowFail,
        /// ShowNetFail and ExitCourseAsync reset it; QuitIDE and OnLeave treat only values above 0
        /// as a jump.
        /// </summary>
        protected int _nextSceneId = -1;
        protected CreationMortonQuestionTemplate _questionTemplate;
        protected float LastRunStartTime;

        /// <summary>
        /// Created in OnRegister, given a player in HandleNotification, stopped by StopRun and the
        /// eye-protection path, and disposed and nulled in OnRemove.
        /// </summary>
        private IDEPlayerContainer _idePlayerContainer;

        public CreationMortonFullStageController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // The null-conditional chain gives null if there is no current question or its
            // template is another type. The next line dereferences it without a check, so
            // OnRegister expects a CreationMortonQuestionTemplate to be current.
            _questionTemplate = _courseProxy?.CurQuestion?.template as CreationMortonQuestionTemplate;
            _idePlayerContainer = new IDEPlayerContainer(_questionTemplate.noStart);
            _idePlayerContainer.Component.size = ViewComponent.size;
            // Inserted at child index 0 so it draws beneath every other child of the view. The
            // Size relation below keeps it matching the view after the one-time size copy above.
            ViewComponent.AddChildAt(_idePlayerContainer.Component, 0);
            _idePlayerContainer.Component.AddRelation(ViewComponent, RelationType.Size);

            // Subscribed here and removed in OnRemove; the handler raises any open loading popups
            // above this view.
            ViewComponent.onAddedToStage.Add(OnAddedToStage);
            InitTitle();
            // In a share node neither the task-target popup nor the draft prompt is shown.
            if (!_courseProxy.IsInShareNode())
            {
                InitTaskTargetPopup();
            }
            _btnTask?.GetController("speaker")?.SetSelectedPage("off");
            if (_btnSave != null)
            {
                _btnSave.visible = false;
            }
        }

        /// <summary>
        /// Shows the task button only when _title has non-whitespace text, and stores that as goal
        /// 1 (otherwise 0) in _challengeGoalShowType. _btnTask must be non-null here because it is
        /// used without checks.
        /// </summary>
        protected virtual void InitTitle()
        {
            int goal = 0;
            if (string.IsNullOrWhiteSpace(_title))
            {
                _btnTask.visible = false;
            }
            else
            {
                _btnTask.title = _title;
                _btnTask.visible = true;
                goal = 1;
            }
            // Tasktype page 1 is selected and the button is disabled, so it shows the title but
            // cannot be clicked.
            _btnTask.GetController("tasktype").SetSelectedIndex(1);
            _btnTask.enabled = false;
            _challengeGoalShowType = goal;
            var learningProxy = _courseProxy?.LearningProxy;
            if (learningProxy != null && _courseProxy.CurQuestion != null && _btnTask.parent != null)
            {
                // Finds the button again among the parent's visible children by name. When _title
                // was blank the button is hidden, so no goal report is sent.
                var curBtnTask = _btnTask.parent.GetVisibleChild(_btnTask.name);
                if (curBtnTask != null)
                {
                    learningProxy.ChallengeGoalEnterReportEvent(goal);
                }
            }
        }

        public override void OnRemove()
        {
            base.OnRemove();
            // Nulling after dispose lets the later null-conditional calls in StopRun and the
            // eye-protection path skip the container.
            this._idePlayerContainer?.Dispose();
            this._idePlayerContainer = null;

            ViewComponent.onAddedToStage.Remove(OnAddedToStage);
        }

        // 监听的消息
		public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        // 处理的消息
        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);
            switch (notification.Name)
            {
                case "EVT_SCRATCH_BIND_IDEPLAYER":
                    // The body is cast with as, so a body of another type passes null to
                    // SetPlayer.
                    var aview = notification.Body as AbstractStageView;
                    _idePlayerContainer.SetPlayer(aview);
                    break;
            }
        }

        protected override async FSTask FinishQuestion(ScratchViewController.FinishType finishType)
        {
            if (!this._hasFinishedQuestion)
            {
                // The transition texture is awaited before the flag is set. Then the jump and IM
                // windows close, and the course proxy gets true for Success or Switch and false
                // for any other finish type.
                await Dravilix.Morton3D.Runtime.AVGStage.Instance.PrepareTexture4TransitionAsync(_courseProxy.LearningProxy.ActionObject);

                this._hasFinishedQuestion = true;
                Facade.SendNotification(MessageNames.CLOSE_JUMP_WINDOW);
                Facade.SendNotification(MessageNames.CLOSE_IM_VIEW);
                _courseProxy.FinishQuestion(finishType == ScratchViewController.FinishType.FinishType_Success || finishType == ScratchViewController.FinishType.FinishType_Switch);
            }
        }

        protected override async FSTask ShowOpenLocal()
        {
            // Only waits until the end of the current frame.
            await new WaitForEndOfFrame().AsTask();
        }

        protected override async FSTask SaveAsync(bool showWait = true, string eventTypeStr = null, bool showSaveSuccess = true, string fileName = "")
        {
        }

        protected override async void OnSubmit(bool force)
        {
        }

        protected override void Translate(bool en)
        {
        }

        /// <summary>
        /// Hides the window and waits 100 ms. It then shuts the course down when leaving it (unless
        /// homework is being edited) and jumps to any pending scene after that.
        /// </summary>
        protected override async void OnLeave()
        {
            if (msgbox != null)
            {
                msgbox.visible = false;
            }
            DestroySpine();
            this.Facade.SendNotification(MessageNames.EVENT_MORTON_STAGE_VISIABLE);
            this.Window.Hide();
            await FSTask.Delay(100);

            if (_leaveCourse && !_isEditHomework)
            {
                await _courseProxy.Shutdown(false);
            }
            if (_nextSceneId > 0)
            {
                _courseProxy.JumpScene(_nextSceneId, false, true);
            }
        }

        protected override void ShowFail(string title, string prompt)
        {
            // Clearing _nextSceneId after a failure dialog keeps OnLeave from jumping to a scene
            // chosen before the failure.
            base.ShowFail(title, prompt);
            _nextSceneId = -1;
        }

        protected override void ShowNetFail(string prompt = null)
        {
            base.ShowNetFail(prompt);
            _nextSceneId = -1;
        }

        protected override async void ShowSceneMenuAsync()
        {
            HotLog.LogTrack(TAG, "ShowSceneMenuAsync", $"closing is {_closing}");
            // Each guard returns early: students in a live course, a template not yet completed, a
            // close already in progress, or a visible parent guide.
            if (_appProxy.isInLiveCourse && _appProxy.isStudent)
            {
                Facade.ShowHint("直播课中无法选关", false);
                return;
            }
            if (_questionTemplate != null && !_questionTemplate.isCompleted)
            {
                Facade.ShowHint("等待IDE准备完毕....", false);
                return;
            }
            if (_closing)
            {
                return;
            }
            if (parentGuide != null && parentGuide.visible)
            {
                return;
            }
            Facade.SendNotification(MessageNames.CLOSE_IM_VIEW);
            _courseProxy.LearningProxy.TrackClassNodeListShowProperties();
            _courseProxy.LearningProxy.TrackClassNodeListClickEvent();
            // The popup returns the chosen scene id; 0 or below means nothing was picked and
            // nothing happens.
            int sceneId = await Facade.ShowWindowAsync("PopupScratchJumpScene.Main", null, true);
            HotLog.LogTrack(TAG, "ShowSceneMenuAsync click sceneId: " + sceneId);
            if (sceneId > 0)
            {
                // With eye protection active, the player stops and the protection view is awaited
                // before the jump starts.
                if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active)
                {
                    _idePlayerContainer?.Stop();
                    await EyeProtection.Instance.ShowEyeProtectionView(true, true, _courseProxy.LearningProxy.ActionObject);
                }
                Jump2Scene(sceneId);
            }
        }

        public async void Jump2Scene(int sceneId)
        {
            // Stores the scene so QuitIDE picks the Switch finish type and OnLeave jumps to it,
            // then quits as BackFromQuestion.
            _courseProxy.LearningProxy.offlineClassData.OnJump2Scene(sceneId);
            _nextSceneId = sceneId;
            await QuitIDE(ScratchExitAction.BackFromQuestion);
        }

        // 失败后退出，同时弹出失败弹窗，重试时重新打开课程
        public override async FSTask QuitIDE(ScratchExitAction backAction, bool isSkip = false, bool retry = false)
        {
            // The template is told the question will finish before the guards, so this runs even
            // when the call returns early.
            _courseProxy.CurQuestion?.template?.OnQuestionWillFinish();
            // Returns without finishing while closing, while a message box is shown unless
            // skipping, or once a reward has been shown.
            if (_closing || (_hasMsgBoxShown && !isSkip) || _hasShownReward)
            {
                return;
            }
            if (_courseProxy.IsInShareNode())
            {
                _closing = true;
                // Precedence: leaving the course gives Exit; otherwise a pending scene such as
                // _nextSceneId 12 gives Switch; otherwise isSkip picks TransitionSkip or
                // TransitionExit. Setting _closing makes later calls stop at the guard above.
                var finishType = _leaveCourse ? FinishType.FinishType_Exit : _nextSceneId > 0 ? FinishType.FinishType_Switch
                    : (isSkip ? FinishType.FinishType_TransitionSkip : FinishType.FinishType_TransitionExit);
                await FinishQuestion(finishType);
                return;
            }

            if (backAction == ScratchExitAction.BackFromViewHomework)
            {
                await FinishQuestion(ScratchViewController.FinishType.FinishType_Exit);
                return;
            }

            if (!retry)
            {
                // Captures the screen only on non-retry calls, matching the upload below, which
                // also needs retry to be false.
                await CaptureScreen();
            }
            await base.QuitIDE(backAction, isSkip);
            // Same precedence as in the share-node branch, but evaluated after base.QuitIDE has
            // run.
            var finishType2 = _leaveCourse ? FinishType.FinishType_Exit : _nextSceneId > 0 ? FinishType.FinishType_Switch
                : (isSkip ? FinishType.FinishType_TransitionSkip : FinishType.FinishType_TransitionExit);
            // A free-creation exit stops after the base quit, with no upload and no
            // FinishQuestion.
            if (backAction == ScratchExitAction.BackFromFreeCreation)
            {
                return;
            }

            try
            {
                // On devices flagged as low-memory, unused assets are unloaded and a GC is forced
                // before the upload.
                if (DeviceInfo.LowMemoryDevice)
                {
                    Resources.UnloadUnusedAssets();
                    GC.Collect();
                }
                // In exam analyze mode for an exam paper, the question finishes without uploading
                // the capture, and OssHelper.LastOssURL is cleared.
                if (IsExamPaper() && (this._appProxy.isExamAnalyzeMode))
                {
                    if (backAction == ScratchExitAction.BackFromQuestion)
                    {
                        await FinishQuestion(finishType2);
                    }
                    else
                    {
                        await FinishQuestion(finishType2);
                    }
                    OssHelper.LastOssURL = "";
                    return;
                }
                else if (_lastCapture && !retry)
                {
                    // Encodes the captured texture as JPEG and stores the upload result from the
                    // learning proxy in _lastHomeworkCapture.
                    _lastHomeworkCapture = await _courseProxy.LearningProxy.UploadFile(".jpg", _lastCapture.EncodeToJPG());
                }
            }
            catch (Exception e)
            {
                // A failed upload clears both the capture and its result, and execution still
                // continues to FinishQuestion below.
                Debug.LogErrorFormat("tester--- upload capture fail");
                _lastHomeworkCapture = null;
                _lastCapture = null;
            }
            // FinishHomework ends without calling FinishQuestion; every other action finishes with
            // finishType2.
            if (backAction == ScratchExitAction.FinishHomework)
            {

            }
            else if (backAction == ScratchExitAction.BackFromQuestion)
            {
                await FinishQuestion(finishType2);
            }
            else
            {
                await FinishQuestion(finishType2);
            }
        }

        protected virtual async void InitTaskTargetPopup()
        {
            // After a 100 ms delay, a template with no draft URL (or no template) opens the task
            // popup; otherwise the draft prompt is shown.
            await FSTask.Delay(100);
            if (string.IsNullOrEmpty(this._questionTemplate?.DraftUrl))
            {
                OpenTaskPopup(true);
            }
            else
            {
                ShowLoadDraft();
            }
        }

        protected virtual void OnAddedToStage()
        {
            // Each loading popup is raised only if its mediator exists and its view is on stage,
            // so a loading popup that is still open stays in front of this view.
            var mediator = Facade.RetrieveMediator("PopupLoadingMediator");
            if (mediator != null)
            {
                var view = mediator.ViewComponent as GComponent;
                if (view != null && view.onStage)
                {
                    UIUtil.BringViewToFront(view);
                }
            }
            mediator = Facade.RetrieveMediator("PopupCommonCodeLoadingMediator");
            if (mediator != null)
            {
                var view = mediator.ViewComponent as GComponent;
                if (view != null && view.onStage)
                {
                    UIUtil.BringViewToFront(view);
                }
            }
        }

        public override async FSTask TryBuildAnswer(byte[] captureData, int retryTimes =0)
        {
        }

        protected override void InitIde(object[] args)
        {
            base.InitIde(args);
            _btnTranslate.visible = false;
        }

        protected override void InitInteractionMessageHelperCallbacks()
        {

        }

        protected override void InitAirTestDelegate()
        {
        }

        public override void StopRun(bool isClick)
        {
            // Stops only the container's player; after OnRemove the null check makes this do
            // nothing.
            _idePlayerContainer?.Stop();
        }

        public override void SetGoldVisible(bool visible)
        {
            // Selects page "true" or "false" on the content pane's showGold controller; a missing
            // controller is ignored.
            var ctrl = this.Window.contentPane.GetController("showGold");
            ctrl?.SetSelectedPage(visible ? "true" : "false");
        }

        public override void SetDifficultyVisible(bool visible)
        {
            // Same page switch on the task button's showDifficulty controller; a missing button or
            // controller is ignored.
            var ctrl = _btnTask?.GetController("showDifficulty");
            ctrl?.SetSelectedPage(visible ? "true" : "false");
        }

        public override GComponent GetGoldLabel()
        {
            return this.Window.contentPane.GetChild("gold")?.asCom;
        }

        public override GComponent GetDifficultyCom()
        {
            var visibleCom = this._btnTask?.GetChild("difficulty")?.asCom;
            return visibleCom;
        }

        protected override async void OnClickBtnComplete()
        {
            // Passes whether homework was already submitted (false when there is no template),
            // then quits with TaskFinished for homework or QuestionFinished otherwise.
            HookClickBtnComplete(_questionTemplate?.HasAlreadySubmitHomework ?? false);
            HideSubmitGuide();
            QuitIDE(_isHomework? ScratchExitAction.TaskFinished : ScratchExitAction.QuestionFinished);
        }

        protected override async FSTask ExitCourseAsync()
        {
            // Clearing the pending scene and marking a course exit makes QuitIDE choose Exit and
            // lets OnLeave shut the course down instead of jumping. The quit runs between Start_SW
            // and Stop_SW.
            this._nextSceneId = -1;
            this._leaveCourse = true;
            CourseProxy.Start_SW(false);
            await this.QuitIDE(this._lastExitAction);
            CourseProxy.Stop_SW(false);
        }
    }
}

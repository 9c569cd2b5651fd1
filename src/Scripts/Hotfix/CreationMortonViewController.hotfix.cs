/*
 * Drives the code-editor screen for a creation question. It reacts to toolbar notifications, saves
 * or uploads the project through the question template, commits answers built by a callback, and
 * leaves the question with a chosen finish type. OnRegister has to run first, because it resolves
 * the template and sets up AnswerBuider and the quality adapter that later methods use without
 * checks. Saving and quitting share the _saving, _closing and _uploadFailCount flags: a running
 * save blocks a background save, an unfinished quit blocks a second quit, and repeated upload
 * failures change which result popup is shown. FinishQuestion is guarded by _hasFinishedQuestion,
 * so its transition, scene change and completion report happen at most once.
 */
namespace Scripts.Hotfix
{
    using System;
    using DG.Tweening;
    using FairyGUI;
    using FairyGUI.Utils;
    using FlatBuffers;
    using Dravilix.Morton3D.Player;
    using Dravilix.Morton3D.Player.Config;
    using Dravilix.Morton3D.Runtime;
    using Hetu.IDE;
    using LitJson;
    using PureMVC.Interfaces;
    using PureMVC.Patterns;
    using Scripts.Brush.Player.Third;
    using Scripts.Hotfix;
    using Scripts.Hotfix.Proxies;
    using SensorsAnalytics;
    using Spine.Unity;
    using UnityEngine;
    using UnityEngine.Events;
    using VeryFS.Creation.Common;
    using VeryFS.Creation.Runtime;
    using VeryFS.Framework.App;
    using VeryFS.Framework.Runtime;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Framework.Utility;
    using VeryFS.Utilities;
    using VeryFS.Utilities.Async;
    using Debug = UnityEngine.Debug;
    using Object = VeryFS.Creation.Runtime.Object;
    using Random = UnityEngine.Random;

    public class CreationMortonViewController : ScratchMortonViewController
    {
        /// <summary>
        /// Resolved in OnRegister. Most methods dereference it without a null check, so they depend
        /// on OnRegister having found a template.
        /// </summary>
        private CreationMortonQuestionTemplate questionTemplate;
        /// <summary>
        /// Created in OnRegister with a profile picked by story mode, and destroyed and cleared in
        /// OnRemove.
        /// </summary>
        private AutoQualityAdapter adapter;

        private const string TAG = "CreationMortonViewController";
        /// <summary>
        /// The idle-input check is on only for a template that is not in story mode, and off when
        /// there is no template.
        /// </summary>
        protected override bool ShouldCheckNoInput => questionTemplate != null && !questionTemplate.StoryMode;
        /// <summary>
        /// Set in OnRegister. It turns an uploaded project URL and a save-type code into an answer.
        /// The codes used here are 1 for a save without the wait popup, 2 for a save with it, 3 for
        /// a quit upload, 4 for homework and 5 for a skip.
        /// </summary>
        private Func<string, int, IQuestionAnswer> AnswerBuider = null;

        public CreationMortonViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
        }

        /// <summary>
        /// Toolbar notifications are handled here. Any other name goes to the base, and afterwards
        /// the class view is forced hidden whenever the notification was IDE_CLASS_VIEW_STATUS.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            if (notification.Name == "ON_TOOLBAR_MENU_ACTION")
            {
                // The body is the button id string. Ids not listed here are ignored.
                switch ((string)notification.Body)
                {
                    case "TOOLBAR_BUTTON_SHOWMENU":
                        ShowSceneMenuAsync();
                        break;
                    case "TOOLBAR_BUTTON_RESET":
                        OnResetProject();
                        break;
                    case "TOOLBAR_BUTTON_SAVE":
                        OnClickSave();
                        break;
                    case "TOOLBAR_BUTTON_UPLOAD":
                        OnClickBtnComplete();
                        break;
                }
            }
            else if (notification.Name == "ON_TOOLBAR_MENU_CREATED")
            {
                GList menuBar = notification.Body as GList;
                for (int i = 0; i < menuBar.numChildren; i++)
                {
                    var child = menuBar.GetChildAt(i);
                    // The upload button is found by its data id and adopted as _btnComplete, which
                    // replaces the button OnCreate took from the content pane. Its state is then
                    // refreshed.
                    if (child.data.Equals("TOOLBAR_BUTTON_UPLOAD"))
                    {
                        _btnComplete = child.asButton;
                        UpdateCompleteButton();
                    }
                }

                // Runs after UpdateCompleteButton may have hidden the upload button, so the list
                // width follows the visible buttons.
                menuBar.ResizeToFit();
            }
            else if (notification.Name == "Hetu.IDE.PROJECT_IS_OPENED")
            {
                // Does nothing when no template has been resolved.
                questionTemplate?.SaveMD5();
            }
            else
            {
                base.HandleNotification(notification);

                if (notification.Name == "IDE_CLASS_VIEW_STATUS")
                {
                    _classViewCom.visible = false;
                }
            }
        }

        protected override void InitIde(object[] args)
        {
            // The default exit action is BackFromQuestion. _isHomework later decides whether
            // UpdateCompleteButton shows the upload button.
            _lastExitAction = ScratchViewController.ScratchExitAction.BackFromQuestion;
            _isHomework = questionTemplate != null && questionTemplate.IsHomework;

            questionTemplate?.Init();

            // These hooks let the template hear about play and stop through OnBeforePlay and
            // OnBeforeStop, which both tolerate a null template.
            Object.context.BeforePlay = OnBeforePlay;
            Object.context.BeforeStop = OnBeforeStop;
        }

        protected override async void ShowSubmitGuide(bool moveHand = true)
        {
            // While the project runs outside debug mode, a notification is sent and a quarter
            // second passes before the guide animation loads.
            if (Object.context.IsRunning && !Object.context.global.debugMode)
            {
                Facade.SendNotification("SHOW_SUBMIT_GUIDE");
                await new WaitForSeconds(0.25f).AsTask();
            }

            // Any earlier guide spine is disposed first, so repeated calls don't stack animations.
            if (submitAnimSpine != null)
            {
                submitAnimSpine.Dispose();
                submitAnimSpine = null;
            }

            submitAnimSpine = UISpineLoader.LoadSpine(submitAnimLoader, "prefab/eff_submit_guide.prefab", 1.0f,
                (obj) =>
                {
                    // Once loaded, the widget pops up anchored to the complete button and is
                    // placed one index above the IDE window, which puts it in front of that
                    // window.
                    GRoot.inst.ShowPopup(_submitAnimWidget, _btnComplete);
                    int topIndex = GRoot.inst.GetChildIndex(Window);
                    GRoot.inst.SetChildIndex(_submitAnimWidget, topIndex + 1);
                });
        }

        public override async FSTask QuitIDE(ScratchViewController.ScratchExitAction backAction, bool isSkip = false,
            bool retry = false)
        {
            HotLog.LogTrack(
                TAG, $"QuitIDE {_closing}, {_hasMsgBoxShown}, {_hasShownReward}");

            // The whole quit flow runs only when no quit is already closing, no message box is
            // open and no reward is showing. _closing is reset only on the success-without-skip
            // path and the upload-failure path, so those are the only ways the user can trigger it
            // again.
            if (!_closing && !_hasMsgBoxShown && !_hasShownReward)
            {
                _closing = true;
                _saving = true;
                _courseProxy.Wather.Start();

                // 自由创作特殊处理
                if (backAction == ScratchViewController.ScratchExitAction.BackFromFreeCreation)
                {
                    // Free creation skips upload and answer commit entirely. It hides the message
                    // box, quits the project, returns to the main scene, frees unused assets and
                    // navigates back.
                    msgbox.visible = false;
                    DestroySpine();

                    Facade.SendNotification("CLOSE_IM_VIEW");
                    questionTemplate.QuitProject();

                    await AppModule.ChangeSceneAsync("main");
                    Resources.UnloadUnusedAssets();
                    GC.Collect();
                    this.Facade.NavigateBack();
                    return;
                }

                // Precedence is leaving the course (Pop), then a pending scene switch (Switch),
                // then skip (Skip), then UnKnown. Example: with _leaveCourse and isSkip both true
                // this picks Pop, but the skip block below overrides it to Skip.
                ScratchViewController.FinishType finishType;
                if (_leaveCourse)
                {
                    finishType = ScratchViewController.FinishType.FinishType_Pop;
                }
                else if (_nextSceneId > 0)
                {
                    finishType = ScratchViewController.FinishType.FinishType_Switch;
                }
                else if (isSkip)
                {
                    finishType = ScratchViewController.FinishType.FinishType_Skip;
                }
                else
                {
                    finishType = ScratchViewController.FinishType.FinishType_UnKnown;
                }

                if (isSkip)
                {
                    // A skip shows a hint and then a 3-2-1 countdown, one second per step, about
                    // four seconds in all. It then marks the current question as skipped.
                    Facade.ShowHint("即将跳过此关");
                    await FSTask.Delay(1 * 1000);
                    Facade.ShowHint("3");
                    await FSTask.Delay(1 * 1000);
                    Facade.ShowHint("2");
                    await FSTask.Delay(1 * 1000);
                    Facade.ShowHint("1");
                    await FSTask.Delay(1 * 1000);
                    _courseProxy.CurQuestion.IsSkip = true;
                    finishType = ScratchViewController.FinishType.FinishType_Skip;
                }

                var uploadUrl = "";

                // Finishing homework is handed over entirely to SubmitHomework, which uploads the
                // draft itself. _closing and _saving stay set.
                if (backAction == ScratchViewController.ScratchExitAction.FinishHomework)
                {
                    SubmitHomework(EventBuilder.EventType.None);
                    return;
                }

                // When NeedUpload returns true, the project is uploaded behind the upload popup,
                // which is not awaited. Otherwise the draft URL is reused, with a fallback to the
                // solution URL outside story mode.
                var noNeedUpload = questionTemplate.NeedUpload();
                if (noNeedUpload)
                {
                    Facade.ShowWindowAsync("PopupUpload.Morton");
                    uploadUrl = await questionTemplate.UploadSolutionToServer();
                }
                else
                {
                    uploadUrl = questionTemplate.DraftUrl;

                    if (string.IsNullOrEmpty(uploadUrl) && (questionTemplate.StoryMode == false))
                    {
                        uploadUrl = questionTemplate.solutionUrl;
                    }
                }

                // A normal finish only shows the success result. Nothing is committed on this
                // path, and the flags are cleared first.
                if (backAction == ScratchViewController.ScratchExitAction.FinishQuestion && !isSkip)
                {
                    _closing = false;
                    _saving = false;
                    Facade.SendNotification("EVENT_UPLOAD_END");
                    ShowResultSuccess();
                    return;
                }

                // Counts as a failure only when an upload was attempted, the quit is not a skip
                // and the course is not in debug. The popup's first argument is 1 for the first
                // two failures. From the third failure on it is 3 if a scene switch is pending, 2
                // if leaving the course, and otherwise 1. Example: a third failure with
                // _nextSceneId 5 passes 3.
                if (string.IsNullOrEmpty(uploadUrl) && !isSkip && !_courseProxy.IsDebug && noNeedUpload)
                {
                    _closing = false;
                    _saving = false;
                    _uploadFailCount++;
                    Facade.SendNotification("EVENT_UPLOAD_END");
                    var userChoice = await Facade.ShowWindowAsync("PopupUploadResult.Morton",
                        new object[]
                        {
                            _uploadFailCount <= 2 ? 1 : (_leaveCourse || _nextSceneId > 0) ? (_nextSceneId > 0 ? 3 : 2) : 1,
                            ""
                        });
                    // Choice 1 retries the quit with retry set, without awaiting it. Choice 2
                    // resets the count and finishes anyway. Any other choice cancels leaving the
                    // course. With nothing pending, only _nextSceneId is reset.
                    if (_leaveCourse || _nextSceneId > 0)
                    {
                        if (userChoice == 1)
                        {
                            QuitIDE(backAction, isSkip, true);
                        }
                        else if (userChoice == 2)
                        {
                            _uploadFailCount = 0;
                            await FinishQuestion(finishType);
                        }
                        else
                        {
                            _leaveCourse = false;
                        }
                    }
                    else
                    {
                        _nextSceneId = -1;
                    }

                    return;
                }

                if (!string.IsNullOrEmpty(uploadUrl))
                {
                    // The save type is 3 for a quit upload and 5 for a skip. The event type is
                    // Back only when leaving from the question. Exceptions from building or
                    // committing the answer are logged and swallowed, so the quit still proceeds.
                    int type = 3;
                    if (isSkip)
                    {
                        type = 5;
                    }

                    try
                    {
                        questionTemplate.CommitAnswer(AnswerBuider.Invoke(uploadUrl, type),
                            backAction == ScratchViewController.ScratchExitAction.BackFromQuestion
                                ? EventBuilder.EventType.Back
                                : EventBuilder.EventType.None);
                    }
                    catch (Exception e)
                    {
                        HotLog.Error("_courseProxy.CurQuestion?.CommitAnswer" + e.Message);
                    }
                }

                // Reaching this point counts as success, so the failure count starts over.
                _uploadFailCount = 0;
                Facade.SendNotification("EVENT_UPLOAD_END");

                // Back and OJ finishes show the success popup only when an upload happened, then
                // finish. Skips finish directly. Other exit actions stop here with _closing still
                // true.
                if (backAction == ScratchViewController.ScratchExitAction.BackFromQuestion ||
                    backAction == ScratchViewController.ScratchExitAction.FinishOJQuesetion)
                {
                    if (noNeedUpload)
                    {
                        await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 0 });
                    }

                    await FinishQuestion(finishType);
                }
                else if (isSkip)
                {
                    await FinishQuestion(finishType);
                }
            }
        }


        protected override void ShowResultSuccess()
        {
            // Non-creative projects get neither result. In FreeClimb_New mode the question ends as
            // Pass, without awaiting, instead of the base success display.
            var project = MonoSingleton<ProjectRunner>.Instance.Project as CreativeProject;

            if (project == null)
            {
                return;
            }

            if (project.projectMode == ProjectMode.FreeClimb_New)
            {
                //闯关模式下提交显示成功，不走之前自由创造的逻辑
                FinishQuestion(ScratchViewController.FinishType.FinishType_Pass);
                return;
            }

            base.ShowResultSuccess();
        }

        protected override async FSTask FinishQuestion(ScratchViewController.FinishType finishType)
        {
            HotLog.LogTrack(
                TAG, $"FinishQuestion");

            // The guard makes every call after the first a no-op.
            if (!_hasFinishedQuestion)
            {
                _hasFinishedQuestion = true;
                Facade.SendNotification("CLOSE_JUMP_WINDOW");
                Facade.SendNotification("CLOSE_IM_VIEW");

                // With transition support, the runtime is paused and a transition texture is
                // captured. Otherwise, story mode outside Pop starts a circle transition if none
                // exists and awaits its next step.
                if (AVGStage.Instance.SupportTransition)
                {
                    Object.context.Pause();
                    await AVGStage.Instance.PrepareTexture4TransitionAsync(_courseProxy.LearningProxy.ActionObject);
                }
                else
                {
                    if (questionTemplate.StoryMode && finishType != ScratchViewController.FinishType.FinishType_Pop)
                    {
                        if (!MonoSingleton<TransitionEffect>.Instance.ExistTransition())
                        {
                            MonoSingleton<TransitionEffect>.Instance.Play("circle", "circle", 0.5f, 0.5f);
                        }
                        await MonoSingleton<TransitionEffect>.Instance.Next();
                    }
                }

                // Pop, or any finish on a low-memory iPhone, returns to the course scene before
                // reporting. That path reports both Pop and Switch as aborts, while the other path
                // reports only Switch as an abort. Example: Pass on a low-memory iPhone changes
                // the scene and reports abort false.
                if (finishType == ScratchViewController.FinishType.FinishType_Pop ||
                    (DeviceInfo.LowMemoryDevice && Application.platform == RuntimePlatform.IPhonePlayer))
                {
                    questionTemplate.QuitProject();
                    await AppModule.ChangeSceneAsync("course");
                    FinishQuestionCompatible((finishType == ScratchViewController.FinishType.FinishType_Pop ||
                                              finishType == ScratchViewController.FinishType.FinishType_Switch));
                }
                else
                {
                    questionTemplate.QuitProject();
                    FinishQuestionCompatible(finishType == ScratchViewController.FinishType.FinishType_Switch);
                }

                if (DeviceInfo.LowMemoryDevice && Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    // Low-memory iPhones also release loader caches immediately, before the usual
                    // asset unload and GC.
                    AbstractResourceLoader.ReleaseNow();
                }

                Resources.UnloadUnusedAssets();
                GC.Collect();
            }
        }

        public override void OnCreate()
        {
            _btnComplete = Window.contentPane.GetChild("btnComplete").asButton;
            _submitAnimWidget = Window.contentPane.GetChild("submitAnim").asCom;
            // If the submitAnim widget is missing, the loader ends up null.
            submitAnimLoader = _submitAnimWidget?.GetChild("anim").asLoader3D;

            this.InitMsgBox(Window.contentPane);
        }

        protected override void HandleAudioStopped(string audioName)
        {
            // In story mode the base audio-stopped handling is skipped.
            if (questionTemplate != null && questionTemplate.StoryMode)
            {
                return;
            }

            base.HandleAudioStopped(audioName);
        }

        public override void OnRegister(object[] args)
        {
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

            var so3d = _courseProxy.LearningProxy.ActionObject as So3D;
            if (so3d != null)
            {
                //答案中继续编辑,存在从json中解析出来的questionTemplate被覆盖的情况，这里需要特别处理下
                questionTemplate = so3d.template;
            }
            else
            {
                // Used when the action object is not So3D. It is null if the current question's
                // template is not a CreationMortonQuestionTemplate.
                questionTemplate = _courseProxy?.CurQuestion?.template as CreationMortonQuestionTemplate;
            }

            // The template is resolved before the base registration runs.
            base.OnRegister(args);
            VeryFacade.Instance.SendNotification("EVT_TRIGGER_IM_ENTRY_VISIBLE", false);

            _classViewCom.visible = false;

            // -1 marks that no scene switch is pending. QuitIDE tests for a value greater than 0.
            _nextSceneId = -1;
            AnswerBuider =
                (projectUrl, saveType) =>
                {
                    HotLog.Debug("[CreationMorton]Build answer url=" + projectUrl + ", savetype=" +
                                 saveType.ToString());
                    // Every answer built sends a u3d_ide_snapshot tracking event with the scene
                    // id, URL and save type before the URL is wrapped.
                    WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_ide_snapshot", new JsonData()
                    {
                        ["sceneId"] = _courseProxy.LearningProxy.CurrentSceneId,
                        ["url"] = projectUrl,
                        ["save_type"] = saveType,
                    }));

                    return new CreationMortonAnswer(projectUrl);
                };

            // Dereferences the template, so registration needs one to have been resolved.
            adapter = AutoQualityAdapter.Create(questionTemplate.StoryMode ? "STORY" : "IDE");
        }

        public override void OnRemove()
        {
            // Cleared before the base removal, so members that null-check the template fall back
            // to their non-story behavior from then on.
            questionTemplate = null;
            base.OnRemove();

            AutoQualityAdapter.Destroy(adapter);
            adapter = null;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iPhone the resolution scale is restored, to 0.75 on low-memory devices and
                // 1.0 otherwise.
                Utils.SetResolution(DeviceInfo.LowMemoryDevice ? 0.75f : 1.0f);
            }
        }

        protected override async void OnSubmit(bool force)
        {
            // Submits the homework with the SnapShot event type and passes force through.
            SubmitHomework(EventBuilder.EventType.SnapShot, force);
        }

        protected override async void OnLeave()
        {
            HotLog.Debug("[CreationMorton]OnLeave");
            // Also reached from FinishQuestionCompatible for 3D objects. It quits the project and
            // clears any transition effect before the base leave.
            questionTemplate.QuitProject();
            MonoSingleton<TransitionEffect>.Instance.Clear();
            base.OnLeave();
        }

        protected override void InitTitle()
        {
            _title = questionTemplate.title;
            // The menu bar shows the template's title as the project name.
            Facade.SendNotification("ON_MENUBAR_UPDATE_PROJECTNAME", _title);
        }

        protected override async void InitTaskTargetPopup()
        {
            var project = MonoSingleton<ProjectRunner>.Instance.Project as CreativeProject;

            // The draft prompt applies only to creative projects in FreeClimb_Normal mode.
            if (project == null || project.projectMode != ProjectMode.FreeClimb_Normal)
            {
                return;
            }

            await FSTask.Delay(100);

            // A draft is offered only when its URL exists and differs from the solution URL.
            // Otherwise the task popup opens.
            bool needShowLoadDraft = !string.IsNullOrEmpty(questionTemplate.DraftUrl)
                                     && questionTemplate.DraftUrl != questionTemplate.solutionUrl;

            if (needShowLoadDraft)
            {
                ShowLoadDraft();
            }
            else
            {
                OpenTaskPopup(true);
            }
        }

        protected override async void ShowLoadDraft()
        {
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            var userChoice = await UIModule.MsgBox("", "是否继续编写上次的代码？", MsgBoxType.OkCancel, "sb3");

            // Choice 0 restarts: it clears _isRedo, shows the loading popup and calls the
            // template's Redo. Any other choice keeps the loaded draft.
            if (userChoice == 0)
            {
                _isRedo = false;
                Facade.ShowWindowAsync("PopupLoading.Common");
                questionTemplate.Redo();
            }

            Debug.LogFormat($"{TAG} 是否继续上一次编辑？ {(userChoice == 0 ? "重新开始" : "继续")}");
        }

        protected override async FSTask SaveAsync(bool showWait = true, string eventTypeStr = null,
            bool showSaveSuccess = true,
            string fileName = "")
        {
            // Story mode never saves.
            if (questionTemplate.StoryMode)
            {
                return;
            }

            // A background save (showWait false) is skipped while another save runs or within 10
            // seconds of the last successful upload. Example: a success at 100s makes a background
            // call at 105s return early. Saves with the wait popup always proceed.
            if ((_saving || Time.realtimeSinceStartup - _lastUploadSuccessTime < 10f) && !showWait)
            {
                return;
            }

            _saving = true;
            _courseProxy.Wather.Start();

            if (showWait)
            {
                Facade.ShowWindowAsync("PopupUpload.Morton");
            }

            // The event type is SnapShot unless eventTypeStr names AutoSave.
            var eventType = EventBuilder.EventType.SnapShot;

            if (!string.IsNullOrWhiteSpace(eventTypeStr))
            {
                if (eventTypeStr == EventBuilder.EventType.AutoSave.ToString())
                {
                    eventType = EventBuilder.EventType.AutoSave;
                }
            }

            try
            {
                string uploadUrl = await questionTemplate.UploadSolutionToServer();

                HotLog.LogTrack(TAG, $"SaveAsync {eventType.ToString()}uploadUrl:{uploadUrl}");

                // An empty URL means the upload failed. Outside debug, error 2003 is tracked
                // inside its own try block. The popup and failure count apply only to visible
                // saves.
                if (string.IsNullOrEmpty(uploadUrl))
                {
                    try
                    {
                        if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                        {
                            _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id,
                                _courseProxy.CurQuestion.template.name,
                                2003, "提交失败");
                        }
                    }
                    catch (Exception e)
                    {
                        HotLog.Error("SaveAsync track error {0}", e.Message);
                    }

                    if (showWait)
                    {
                        _uploadFailCount++;
                        await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 1, "" });
                    }
                }
                else
                {
                    // On success a visible save resets the failure count and shows the result
                    // popup without awaiting it. The answer is committed with save type 2 when
                    // visible and 1 otherwise.
                    if (showWait)
                    {
                        _uploadFailCount = 0;
                        Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 0 });
                    }

                    questionTemplate.CommitAnswer(AnswerBuider.Invoke(uploadUrl, showWait ? 2 : 1), eventType);
                }
            }
            catch (Exception e)
            {
                // Any exception from the upload or commit is tracked as error 2007 outside debug,
                // then logged and not rethrown.
                if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                {
                    _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id,
                        _courseProxy.CurQuestion.template.name,
                        2007, e.ToString());
                }

                UnityEngine.Debug.LogErrorFormat("jdoe-- save async has e with {0} \nwith stack {1}", e.Message,
                    e.StackTrace);
            }
            finally
            {
                // The upload-end notification goes out only when the popup was shown. The watcher
                // stop and flag reset run on every path.
                if (showWait)
                {
                    Facade.SendNotification("EVENT_UPLOAD_END");
                }

                _courseProxy.Wather.Stop();
                _saving = false;
            }
        }

        protected override void OnClickSave()
        {
            // Ignored while a quit is in progress. Otherwise it starts a visible save without
            // awaiting it.
            if (_closing)
            {
                return;
            }

            SaveAsync();
        }

        protected override async void SkipSubmitHomework()
        {
            this.Facade.ShowWindowAsync("PopupUpload.Morton");
            var byteArray = await questionTemplate.GetDraft();

            // The answer built here with save type 4 is only returned, not committed, unlike
            // SubmitHomework below.
            questionTemplate.UploadHomeworkDraft(".zip", byteArray, (url) =>
            {
                var answer = AnswerBuider(url, 4);
                return answer;
            });
        }

        public async void SubmitHomework(EventBuilder.EventType type, bool force = false)
        {
            Facade.ShowWindowAsync("PopupUpload.Morton");
            var byteArray = await questionTemplate.GetDraft();
            // The commit happens inside the callback once the draft upload yields a URL.
            questionTemplate.SubmitCustomHomework(".zip", byteArray, (url) =>
            {
                var answer = AnswerBuider(url, 4);
                questionTemplate.CommitAnswer(answer, type);
                return answer;
            }, force);
        }

        private void OnResetProject()
        {
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            this.msgbox.visible = true;
            this.btnHasClicked = false;

            msgboxMode.SetSelectedIndex(5);
            // Message box mode 5 asks for a confirmed redo. Cancel has no callback.
            msgbox.GetChild("prompt").asTextField.text = "确定要重做吗？\n现在的作品将被覆盖";
            btnRight.title = "确认";
            btnLeft.title = "取消";

            RightBtnCallback = () =>
            {
                // Confirming stops any online-class audio, marks the redo, resets the project
                // through the template and hides the window.
                msgbox.visible = false;
                IMHelper.Instance?.OnlineClassInstance?.AudioPlayer?.Stop();
                _isRedo = true;
                questionTemplate.Redo();
                Window.Hide();
            };

            LeftBtnCallback = null;
        }

        private void UpdateCompleteButton()
        {
            // The button is visible only for homework. Controller "act" is set to 9 when homework
            // was already submitted, 2 when not yet, and 3 otherwise.
            _btnComplete.visible = _isHomework;
            if (_isHomework)
            {
                if ((_questionTemplate as CustomQuestionTemplate)?.HasAlreadySubmitHomework == true)
                {
                    _btnComplete.GetController("act").SetSelectedIndex(9);
                }
                else
                {
                    _btnComplete.GetController("act").SetSelectedIndex(2);
                }
            }
            else
            {
                _btnComplete.GetController("act").SetSelectedIndex(3);
            }
        }

        private void OnBeforePlay()
        {
            questionTemplate?.OnProjectBeforePlay();
        }

        private void OnBeforeStop()
        {
            questionTemplate?.OnProjectBeforeStop();
        }

        private void FinishQuestionCompatible(bool abort)
        {
            // Success is the inverse of abort, and the question is always marked completed. Non-3D
            // questions report to the course proxy, while 3D objects leave through OnLeave.
            questionTemplate.isSuccess = !abort;
            questionTemplate.isCompleted = true;

            if (!questionTemplate.is3DObject)
            {
                _courseProxy.FinishQuestion(abort);
            }
            else
            {
                OnLeave();
            }
        }
    }
}

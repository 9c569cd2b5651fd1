/*
 * Runs the Scratch coding-question screen. It sets up the task button and work title, attaches an
 * IDE player when one is bound, uploads the project and a screen capture, commits answers to the
 * current question, and on exit picks a finish type, shows result popups and changes scene.
 * `SaveAsync` and `QuitIDE` share several flags that guard against overlapping work: `_saving`,
 * `_closing`, `_hasFinishedQuestion` and `_uploadFailCount`. They also share the static
 * `OssHelper.LastOssURL`, which each of them clears once it is used. When quitting, the order is:
 * upload, then `CommitAnswer`, then the result popup, then `FinishQuestion`. `OnLeave` then jumps
 * to any scene stored in `_nextSceneId`, or shuts the course down when leaving it.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using LitJson;
using PureMVC.Interfaces;
using ScratchIDE.Proxy;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;
using ScratchIDEProxy = Scripts.Application.ScratchIDEProxy;


namespace Scripts.Hotfix
{
    public partial class ScratchMortonViewController : ScratchViewController
    {
        /// <summary>
        /// Log tag passed to `HotLog.LogTrack` in `ShowSceneMenuAsync`.
        /// </summary>
        private const string TAG = "ScratchMortonViewController";

        /// <summary>
        /// Loads the stage's starting code through <see cref="LoadProjectCode"/>.
        /// </summary>
        public FSTask InitDefaultCode(byte[] bytesData = null)
        {
            return LoadProjectCode(bytesData);
        }

        /// <summary>
        /// Loads the project, the learner's draft and the starting code into the editor. A plain
        /// Scratch stage starts from an empty project, so there is nothing to load; the code IDEs
        /// that build on it load their own.
        /// </summary>
        protected virtual FSTask LoadProjectCode(byte[] bytesData)
        {
            return FSTask.CompletedTask;
        }

        /// <summary>
        /// Returned by `ListNotificationInterests`, so this controller lists no interests of its
        /// own; `HandleNotification` still reacts to the bind-player notification whenever it is
        /// delivered.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
        };

        /// <summary>
        /// Set in `OnRegister` from the current question's template; it stays null when that
        /// template does not implement `ICodeQuestionTemplate`, so every reader uses
        /// null-conditional access.
        /// </summary>
        protected ICodeQuestionTemplate _questionTemplate = null;

        // 用于出场动画相关的处理
        protected float LastRunStartTime = 0;

        // IDE播放器
        private IDEPlayerContainer _idePlayerContainer;

        // 下一场景
        protected int _nextSceneId = -1;

        public ScratchMortonViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
        }

        // 获取当前题目中的H5元素配置, 返回预览全屏返回时传入的H5 URL
        protected override string GetPassedH5Url() => GetCurrentCalculusBoardPassedH5Url();

        // 根据当前课程状态, 获取完整的H5 URL
        private string GetCurrentCalculusBoardPassedH5Url()
        {
            // A missing proxy on either chain becomes 0 through `??`, and a 0 for either id means
            // there is nothing to look up. For example, node 5 with calculus 0 returns null
            // without touching the course.
            var nodeId = _courseProxy?.LearningProxy?.CurrentNodeId ?? 0;
            var calculusId = _courseProxy?.LearningProxy?.CurrentCalculusId ?? 0;

            if (nodeId == 0 || calculusId == 0) return null;

            // A null at any step of the course, node or scene chain returns null;
            // `ShowPassResultAsync` treats null or empty as "no H5 page" and shows the local
            // success popup instead.
            var scene = _courseProxy?.Player?.Course?.GetNodeById(nodeId)?.scene;
            if (scene == null) return null;

            // The first board whose id matches wins, and its `passedH5Url` is returned as is, even
            // when empty.
            var boards = scene.Find<SoCalculusBoard>();
            foreach (var board in boards)
            {
                if (board.id == calculusId)
                    return board.passedH5Url;
            }

            return null;
        }

        #region view_operation

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);

            // `OnRemove` removes this same handler, so registration and removal stay paired.
            ViewComponent.onAddedToStage.Add(OnAddedToStage);

            // Assigned before `InitTitle` and `InitTaskTargetPopup`, which both read the template
            // state through the course proxy or this field.
            _questionTemplate = _courseProxy?.CurQuestion?.template as ICodeQuestionTemplate;

            InitTitle();
            //打开玩法弹窗
            if (!_courseProxy.IsInShareNode())
            {
                InitTaskTargetPopup();
            }

            // 初始化吉祥物
            _btnTask?.GetController("speaker")?.SetSelectedPage("off");
            _xiaobu?.Init();
        }

        protected virtual void InitTitle()
        {
            // `showType` encodes what the task button shows: 0 means no title, 1 means title only.
            // It is overwritten with 2 when all task entries are audio and 3 when any entry is not
            // audio. For example, a title with entries [Audio, Image] ends at 3.
            int showType = 0;
            if (string.IsNullOrWhiteSpace(_title))
            {
                //没有目标完成时，不创建
                _btnTask.visible = false;
            }
            else
            {
                _btnTask.title = _title;
                _btnTask.visible = true;
                showType = 1;
            }

            var taskInfoList = (_courseProxy?.CurQuestion?.template as Scratch2DMortonQuestionTemplate)?.taskInfo;

            // With no task info the button keeps `showType` 0 or 1, switches to tasktype page 1
            // and is disabled.
            if (taskInfoList == null || taskInfoList.Count == 0)
            {
                _btnTask.GetController("tasktype").SetSelectedIndex(1);
                _btnTask.enabled = false;
            }
            else
            {
                _btnTask.enabled = true;
                _btnTask.GetController("tasktype").SetSelectedIndex(0);
                showType = 2;
                // The first non-audio entry selects page 1 and `showType` 3, and the loop stops;
                // with only audio entries, page 0 and `showType` 2 remain.
                foreach (var info in taskInfoList)
                {
                    if (info.infoType != EImgTxtElementType.Audio)
                    {
                        _btnTask.GetController("tasktype").SetSelectedIndex(1);
                        showType = 3;
                        break;
                    }
                }
            }

            // The report is sent only when the button can be found by name among the visible
            // children of its parent, so a hidden task button is not reported.
            _challengeGoalShowType = showType;
            //题目进入上报题目目标展示
            if (_courseProxy != null && _courseProxy.LearningProxy != null &&
                _courseProxy.CurQuestion != null && _btnTask.parent != null)
            {
                var child = _btnTask.parent.GetVisibleChild(_btnTask.name);
                if (child != null)
                {
                    _courseProxy.LearningProxy.ChallengeGoalEnterReportEvent(showType);
                }
            }

            // Title text precedence is another user's free creation name, then the user's own free
            // creation name, then a default built from the child nickname; every branch leaves the
            // field editable.
            var freeCreationProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
            if (freeCreationProxy.CurEnterOtherFreeCreation != null)
            {
                inputTitle.text = freeCreationProxy.CurEnterOtherFreeCreation.Name;
                inputTitle.editable = true;
            }
            else if (freeCreationProxy.CurEnterMineFreeCreation != null)
            {
                inputTitle.text = freeCreationProxy.CurEnterMineFreeCreation.Name;
                inputTitle.editable = true;
            }
            else
            {
                var childNickname = _appProxy.UserInfo?.childNickname;
                // An empty or missing nickname falls back to the fixed default title.
                inputTitle.text = string.IsNullOrEmpty(childNickname) ? "小创客的作品" : $"{childNickname}的作品";
                inputTitle.editable = true;
            }
        }

        public override void OnRemove()
        {
            // The container is disposed and cleared so that a later bind notification builds a
            // fresh one.
            base.OnRemove();

            _idePlayerContainer?.Dispose();
            _idePlayerContainer = null;

            ViewComponent.onAddedToStage.Remove(OnAddedToStage);
        }

        #endregion

        #region async_boilerplate

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);

            // The body is cast to `AbstractStageView` and is null when it is some other type. The
            // container is created only on the first bind; later binds just swap the player
            // through `SetPlayer`.
            if (notification.Name == "EVT_SCRATCH_BIND_IDEPLAYER")
            {
                var playerView = notification.Body as AbstractStageView;

                if (_idePlayerContainer == null)
                {
                    _idePlayerContainer = new IDEPlayerContainer(IDEProxy.NoStart);
                    _idePlayerContainer.Component.size = ViewComponent.size;

                    // Index 0 places the player beneath every other child of the view, and the
                    // size relation keeps it matching the view after resizes.
                    ViewComponent.AddChildAt(_idePlayerContainer.Component, 0);

                    _idePlayerContainer.Component.AddRelation(ViewComponent, RelationType.Size);
                }

                _idePlayerContainer.SetPlayer(playerView);
            }
        }

        #endregion

        #region view_action

        protected override async FSTask FinishQuestion(FinishType finishType)
        {
            // Once `_hasFinishedQuestion` is set further down, repeated calls return at once
            // without reporting or changing scene again.
            if (_hasFinishedQuestion) return;

            // The transition texture is prepared and awaited before any report or scene change
            // happens.
            await Dravilix.Morton3D.Runtime.AVGStage.Instance.PrepareTexture4TransitionAsync(_courseProxy.LearningProxy.ActionObject);

            // Maps the finish type to the reported string; any value not listed keeps "pass", and
            // Skip is reported as "jump".
            var finishStr = "pass";
            FinishType isFinish = finishType;
            switch (isFinish)
            {
                case FinishType.FinishType_Exit:
                    finishStr = "exit";
                    break;
                case FinishType.FinishType_Switch:
                    finishStr = "switch";
                    break;
                case FinishType.FinishType_Pass:
                    finishStr = "pass";
                    break;
                case FinishType.FinishType_Skip:
                    finishStr = "jump";
                    break;
                case FinishType.FinishType_ErrPass:
                    finishStr = "err_pass";
                    break;
                case FinishType.FinishType_Submit:
                    finishStr = "submit";
                    break;
            }

            // Stores the IDE variable "#return*" as an int under the "edgeTag" key for this
            // chapter and calculus; nothing is written when no unit learning info exists.
            if (_courseProxy.LearningProxy.UnitLearningInfo != null)
            {
                _courseProxy.LearningProxy.UnitLearningInfo
                    .GetOrCreateSoValue(
                        _courseProxy.LearningProxy.ChapterId,
                        _courseProxy.LearningProxy.CurrentCalculusId,
                        "edgeTag",
                        true).value = ScratchIDEProxy.GetVariableValueInt("#return*");
            }

            // Only Pass and Submit count as a success; Exit, Switch, Skip and ErrPass leave
            // `SuccessTimes` unchanged.
            if (finishType == FinishType.FinishType_Pass || finishType == FinishType.FinishType_Submit)
            {
                if (_questionTemplate != null)
                {
                    _questionTemplate.SuccessTimes++;
                }
            }

            // 补一个,万一上面的上传接口没有赋值
            if (string.IsNullOrEmpty(OssHelper.LastOssURL))
            {
                // When no save recorded an upload URL, the template's `DraftUrl` is used so the
                // report still carries a project link.
                var question = _courseProxy.CurQuestion?.template as Scratch2DMortonQuestionTemplate;

                if (question != null)
                {
                    OssHelper.LastOssURL = question.DraftUrl;
                }
            }

            // 上报stop编程场景
            _courseProxy.LearningProxy.ScratchErrorListEvent(finishStr, _isRight == 1, _isHomework, OssHelper.LastOssURL);
            // Cleared after the report so the next question does not reuse this URL.
            OssHelper.LastOssURL = "";

            
            // The flag is set before the scene change is awaited, so calls arriving during the
            // load are ignored by the guard above.
            _hasFinishedQuestion = true;
            Facade.SendNotification("CLOSE_JUMP_WINDOW");
            Facade.SendNotification("CLOSE_IM_VIEW");

            // The "course" scene is loaded under a screen loader when the player does not precache
            // its scene or when the active scene is "IDE"; otherwise the current scene stays.
            if (!(_courseProxy.Player != null && _courseProxy.Player.precacheScene) ||
                SceneManager.GetActiveScene().name == "IDE")
            {
                await AppModule.AddScreenLoader();
                await AppModule.ChangeSceneAsync("course");
                AppModule.RemoveScreenLoader();
            }

            // Only Exit and Switch pass true to the course proxy; every other finish type passes
            // false.
            _courseProxy.FinishQuestion(finishType == FinishType.FinishType_Exit || finishType == FinishType.FinishType_Switch);
        }

        protected override async FSTask SaveAsync(bool showWait = true, string eventTypeStr = null,
            bool showSaveSuccess = true, string fileName = "")
        {
            // Saving is skipped entirely in a share node or while editing homework, and the
            // pending URL is dropped.
            if (_courseProxy.IsInShareNode() || _isEditHomework)
            {
                OssHelper.LastOssURL = "";
                return;
            }
            
            // Only "AutoSave" selects the autosave event; null, blank or any other string keeps
            // SnapShot.
            var eventType = EventBuilder.EventType.SnapShot;
            if (!string.IsNullOrWhiteSpace(eventTypeStr))
            {
                switch (eventTypeStr)
                {
                    case "AutoSave":
                        eventType = EventBuilder.EventType.AutoSave;
                        break;
                }
            }

            // A silent save (`showWait` false) is throttled while another save runs or within 10
            // seconds of the last successful upload. For example, a success at 100.0 s and a call
            // at 105.0 s gives 5 < 10, so nothing is uploaded. Visible saves are never throttled.
            if ((_saving || Time.realtimeSinceStartup - _lastUploadSuccessTime < 10f) && showWait == false)
            {
                if (eventType == EventBuilder.EventType.AutoSave)
                {
                    // While throttled, an autosave still commits an answer. When blocks changed
                    // and an upload URL is pending, that URL is committed with "?uploading=true";
                    // otherwise the draft URL is used, or the original sb3 URL when there is no
                    // draft.
                    var blockChanged = await ScratchIDEProxy.IsBlocksChanged();

                    var hasModify = blockChanged;
                    string url = "";
                    Scratch2DMortonQuestionTemplate question = _courseProxy.CurQuestion?.template as Scratch2DMortonQuestionTemplate;
                    if (question != null)
                    {
                        url = question.DraftUrl;
                        if (string.IsNullOrEmpty(url))
                        {
                            url = question._sb3Url;
                        }
                    }

                    try
                    {
                        _courseProxy.CurQuestion?.CommitAnswer(
                            BuildAnswerMethod(hasModify && !string.IsNullOrEmpty(OssHelper.LastOssURL) ? $"{OssHelper.LastOssURL}?uploading=true" : url,
                                _lastHomeworkCapture, _isRight,
                                BlockOperationRecord.Copy(_blockOperationRecords), 1), eventType);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogFormat("devon--- commit answer has exception ?! {0}", e);
                    }
                }

                // Both the throttled path and the share-node path leave with the pending URL
                // cleared.
                OssHelper.LastOssURL = "";
                return;
            }

            // Setting `_saving` makes later silent saves hit the throttle above until a result
            // clears it.
            _saving = true;
            Scripts.Hotfix.Proxies.CourseProxy.Start_SW(false);

            // The capture is refreshed first so that `_lastCapture` matches the project being
            // uploaded.
            await CaptureScreen();

            // 显示上传弹窗
            if (showWait)
                Facade.ShowWindowAsync("PopupUpload.Morton");
            try
            {
                // Without a caller-supplied name, a GUID in "N" format (32 hex digits, no hyphens)
                // is used, and `LastOssURL` is built for it before the upload starts. A supplied
                // name leaves `LastOssURL` as it was.
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = Guid.NewGuid().ToString("N");
                    OssHelper.LastOssURL = OssHelper.BuildUploadUrl("/appUploads", fileName, ".sb3");
                }

                var uploadUrlTask =
                    UploadSb3(_courseProxy.CurQuestion.id, showWait == false, useCache: false, fileName: fileName);

                var uploadedInfo = await uploadUrlTask;
                // The pending form of the prebuilt URL; it is committed only for an autosave whose
                // upload returned no URL.
                var uploadUrl = $"{OssHelper.LastOssURL}?uploading=true";

                // When the question changed during the upload, the result belongs to another
                // question and is discarded.
                if (_courseProxy.CurQuestion?.id != uploadedInfo.QuestionId)
                {
                    UnityEngine.Debug.LogWarningFormat(
                        "devon--- oss upload sb3 finish but question {0} is not same with {1}",
                        _courseProxy.CurQuestion?.id, uploadedInfo.QuestionId);
                    return;
                }

                // The capture is uploaded only when a capture exists, the upload was not served
                // from cache and it returned a non-empty URL, so an unchanged cached project does
                // not upload its image again.
                var needUploadCapture = _lastCapture != null && !uploadedInfo.Cached &&
                                        !string.IsNullOrEmpty(uploadedInfo.URL);

                var showId = _courseProxy.CurQuestion?.id;
                if (needUploadCapture)
                {
                    var imgBytes = _lastCapture.EncodeToJPG();
                    var captureUrl = await _courseProxy.LearningProxy.UploadFile(".jpg", imgBytes);
                    // The question is checked again after the second await, because the image
                    // upload can also outlast the question.
                    if (_courseProxy.CurQuestion?.id != showId)
                    {
                        UnityEngine.Debug.LogWarningFormat(
                            "devon--- oss upload pic finish but question {0} is not same with {1}",
                            _courseProxy.CurQuestion?.id, showId);
                        return;
                    }

                    _lastHomeworkCapture = captureUrl;
                }

                // A null URL is tracked as error 2003 unless in debug mode, and `_saving` is
                // released. A visible save counts the failure and shows result 1; a silent save
                // falls through, fails the check below and, if it is an autosave, still commits
                // the pending URL.
                if (uploadedInfo.URL == null)
                {
                    try
                    {
                        if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                        {
                            _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id,
                                _courseProxy.CurQuestion.template.name, 2003, "提交失败");
                        }
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogErrorFormat("SaveAsync track error {0}", e.Message);
                    }

                    Scripts.Hotfix.Proxies.CourseProxy.Stop_SW(false);
                    _saving = false;
                    if (showWait)
                    {
                        _uploadFailCount++;
                        Facade.SendNotification("EVENT_UPLOAD_END");
                        Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 1, "" });
                        return;
                    }
                }

                if (!string.IsNullOrWhiteSpace(uploadedInfo.URL))
                {
                    // Remembered so that `QuitIDE` can commit this URL when the user leaves
                    // without further changes. The last `BuildAnswerMethod` argument is 2 for
                    // visible saves and 1 for silent ones.
                    _savedSb3UrlThisRound = uploadedInfo.URL;
                    _courseProxy.CurQuestion?.CommitAnswer(
                        BuildAnswerMethod(uploadedInfo.URL, _lastHomeworkCapture, _isRight,
                            uploadedInfo.BlockOperationRecords, showWait ? 2 : 1), eventType);
                }
                else
                {
                    // 自动保存仍然需要保存url
                    if (eventType == EventBuilder.EventType.AutoSave)
                    {
                        _courseProxy.CurQuestion?.CommitAnswer(
                            BuildAnswerMethod(uploadUrl, _lastHomeworkCapture, _isRight,
                                uploadedInfo.BlockOperationRecords, showWait ? 2 : 1), eventType);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are tracked as error 2007 with the full text; a visible save reports
                // failure and returns, while a silent one falls through to the shared tail, which
                // releases `_saving`.
                if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                {
                    _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id,
                        _courseProxy.CurQuestion.template.name, 2007, e.ToString());
                }

                UnityEngine.Debug.LogErrorFormat("devon-- save async has e with {0} \nwith stack {1}", e.Message,
                    e.StackTrace);

                if (showWait)
                {
                    Scripts.Hotfix.Proxies.CourseProxy.Stop_SW(false);
                    _saving = false;
                    _uploadFailCount++;
                    Facade.SendNotification("EVENT_UPLOAD_END");
                    Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 1, "" });
                    return;
                }
            }

            // A visible save that threw an exception shows result 1 in the catch block and
            // returns, so this success popup is not reached in that case.
            if (showWait)
            {
                // A visible success resets the consecutive failure count used by `QuitIDE`'s retry
                // popup.
                _uploadFailCount = 0;
                Facade.SendNotification("EVENT_UPLOAD_END");
                Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 0 });
            }

            Scripts.Hotfix.Proxies.CourseProxy.Stop_SW(false);
            _saving = false;
        }

        protected override async void OnSubmit(bool force)
        {
            Scripts.Hotfix.Proxies.CourseProxy.Start_SW(false);
            
            // Gold-reward units get a non-blocking upload popup, shown with `!isGold` as both its
            // argument and its flag, while the submit button shows its saving state.
            this.EnsureSetSubmitBtnSaving(true);
            bool isGold = IsGoldRewardUnit();
            Facade.ShowWindowAsync("PopupUpload.Morton", new object[] { !isGold }, !isGold);

            // Passing false here, unlike the homework branch of `QuitIDE` which passes true; the
            // homework data is gathered before it is handed to the OSS submit.
            await this.GetHomeworkData(false);

            // The callback builds the answer with code 4, marks it completed and commits it as a
            // SnapShot before returning it; the second callback sets the submit button back to
            // saving.
            _courseProxy.SubmitCustomHomeworkOnlyOSS(".sb3", _lastHomework, url =>
                {
                    var answer = BuildAnswerMethod(url, _lastHomeworkCapture, _isRight, _blockOperationRecords, 4);
                    answer.IsCompleted = true;
                    _courseProxy.CurQuestion?.CommitAnswer(answer, EventBuilder.EventType.SnapShot);
                    return answer;
                }, () =>
                {
                    this.EnsureSetSubmitBtnSaving(true);
                });
            
            // The submit call is not awaited, so this runs right after it returns rather than
            // after the upload ends.
            Scripts.Hotfix.Proxies.CourseProxy.Stop_SW(false);
        }

        protected override async void OnLeave()
        {
            base.OnLeave();

            // The course is shut down only when leaving it and not while editing homework.
            if (_leaveCourse && !_isEditHomework)
            {
                await _courseProxy.Shutdown();
            }

            // A positive `_nextSceneId`, set by `Jump2Scene`, means a scene switch is pending; -1
            // means none.
            if (_nextSceneId > 0)
            {
                _courseProxy.JumpScene(_nextSceneId);
            }
        }

        protected override void ShowFail(string title, string prompt)
        {
            base.ShowFail(title, prompt);
            // A failure cancels any pending jump so that `OnLeave` does not switch scenes
            // afterwards.
            _nextSceneId = -1;
        }

        protected override void ShowNetFail(string prompt = null)
        {
            base.ShowNetFail(prompt);
            // Same as `ShowFail`: a network failure also cancels the pending jump.
            _nextSceneId = -1;
        }

        #endregion

        protected override async void ShowSceneMenuAsync()
        {
            HotLog.LogTrack(TAG, "ShowSceneMenuAsync", $"closing is {_closing}");
            
            // Students in a live course cannot pick levels; they get a hint and no menu.
            if (_appProxy.isInLiveCourse && _appProxy.isStudent)
            {
                Facade.ShowHint("直播课中无法选关");
                return;
            }
            
            // No menu while closing or while the parent guide is visible.
            if (_closing) return;
            if (parentGuide != null && parentGuide.visible) return;
            
            Facade.SendNotification("CLOSE_IM_VIEW");
            _courseProxy.LearningProxy.TrackClassNodeListShowProperties();
            _courseProxy.LearningProxy.TrackClassNodeListClickEvent();

            // The popup returns the chosen scene id; only values above 0 start a jump.
            var sceneId = await Facade.ShowWindowAsync("PopupScratchJumpScene.Main");
            
            HotLog.LogTrack(TAG, "ShowSceneMenuAsync click sceneId: " + sceneId);

            // 执行跳转
            if (sceneId > 0)
            {
                // With eye protection active, the project is stopped and its view is awaited
                // before jumping.
                if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active)
                {
                    ScratchIDEProxy.StopScratch();
                    await EyeProtection.Instance.ShowEyeProtectionView(true, true,_courseProxy.LearningProxy.ActionObject);
                }
                Jump2Scene(sceneId);
            }
        }

        public async void Jump2Scene(int sceneId)
        {
            _courseProxy.LearningProxy.offlineClassData.OnJump2Scene(sceneId);

            // Set before `QuitIDE` so that it picks FinishType_Switch and so that `OnLeave`
            // performs the jump.
            _nextSceneId = sceneId;

            await QuitIDE(ScratchExitAction.BackFromQuestion);
        }

        // 退出IDE时候进行动画播放
        override public async FSTask QuitIDE(ScratchExitAction backAction, bool isSkip = false,
            bool retry = false)
        {
            // The template is notified before the guard, so this runs even when the quit is then
            // ignored.
            _courseProxy.CurQuestion?.template?.OnQuestionWillFinish();

            // The quit is ignored when a close is already under way, when a message box has been
            // shown (unless skipping), or when a reward has been shown.
            if (_closing || (_hasMsgBoxShown && !isSkip) || _hasShownReward)
                return;

            // 1. 如果是分享岛预览状态, 只是回退, 不提交作品
            if (_courseProxy.IsInShareNode())
            {
                // In a share node the project is only left, never uploaded. The precedence is:
                // leaving the course gives Exit, otherwise a pending scene gives Switch, otherwise
                // skipping gives Skip, otherwise Submit. For example, not leaving, `_nextSceneId`
                // 12 and `isSkip` true gives Switch.
                _closing = true;
                var finishType = _leaveCourse
                    ? FinishType.FinishType_Exit
                    : _nextSceneId > 0
                        ? FinishType.FinishType_Switch
                        : isSkip
                            ? FinishType.FinishType_Skip
                            : FinishType.FinishType_Submit;
                await FinishQuestion(finishType);
                return;
            }

            // Leaving a homework view exits without submitting anything.
            if (backAction == ScratchExitAction.BackFromViewHomework)
            {
                // 2. 如果是从查看回退, 与回退相同
                await FinishQuestion(FinishType.FinishType_Exit);
                return;
            }

            // A retry keeps the earlier capture and does not take a new one.
            if (!retry)
            {
                await CaptureScreen();
            }

            await base.QuitIDE(backAction, isSkip, false);

            // Uses the same precedence as the share-node branch, computed after the base quit has
            // run.
            var finType = _leaveCourse
                ? FinishType.FinishType_Exit
                : _nextSceneId > 0
                    ? FinishType.FinishType_Switch
                    : isSkip
                        ? FinishType.FinishType_Skip
                        : FinishType.FinishType_Submit;

            // 如果是自由创作, 没必要创建奖励
            if (backAction == ScratchExitAction.BackFromFreeCreation)
                return;

            try
            {
                // Low-memory devices free unused assets and collect garbage before the uploads
                // below.
                if (DeviceInfo.LowMemoryDevice)
                {
                    Resources.UnloadUnusedAssets();
                    System.GC.Collect();
                }

                // In exam analyze mode the question finishes without any upload, and the pending
                // URL is dropped.
                if (IsExamPaper() && _appProxy.isExamAnalyzeMode)
                {
                    if (backAction == ScratchExitAction.BackFromQuestion)
                    {
                        await FinishQuestion(finType);
                    }
                    else
                    {
                        await FinishQuestion(finType);
                    }

                    OssHelper.LastOssURL = "";
                    return;
                }

                // The capture is uploaded once per quit; on retry the earlier
                // `_lastHomeworkCapture` is kept. When the upload throws, both capture fields are
                // cleared, so answers carry no capture.
                if (!retry && _lastCapture != null)
                {
                    _lastHomeworkCapture = await _courseProxy.LearningProxy.UploadFile(".jpg", _lastCapture.EncodeToJPG());
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("devon--- upload capture fail");
                _lastHomeworkCapture = null;
                _lastCapture = null;
            }

            var isGold = IsGoldRewardUnit();
            // True only for gold-reward units finishing a question. It switches to a submit-button
            // saving state and a gold display instead of a blocking popup and the pass result.
            var closeLoadingAfterAni = isGold && backAction == ScratchExitAction.FinishQuestion;

            if (backAction == ScratchExitAction.FinishHomework)
            {
                // Unchanged blocks are tracked as an empty submit: "original" when there is no
                // draft, "draft" otherwise, tagged as homework or challenge.
                var hasModify = await ScratchIDEProxy.IsBlocksChanged();

                if (!hasModify)
                {
                    string url = "";
                    Scratch2DMortonQuestionTemplate question = _courseProxy.CurQuestion?.template as Scratch2DMortonQuestionTemplate;
                    if (question != null)
                    {
                        url = question.DraftUrl;
                    }

                    _courseProxy.LearningProxy.TrackSubmitEmptyHomework(string.IsNullOrEmpty(url) ? "original" : "draft", _isHomework ? "homework" : "challenge");
                }

                // 未修改且不允许直接提交时, 提示修改后再提交
                if (!ScratchIDEProxy.IsAllowSubmitWithoutModify() && !hasModify)
                {
                    var alertData = new JsonData { ["alertType"] = "empty" };
                    _appProxy.TrackSensorsEvent("u3d_class_homework_submitAlert_show", alertData);
                    Facade.ShowHint((string)I18NEx.Str("SubmitModifyToast"));
                    // `_closing` is reset so the user can edit and submit again.
                    _closing = false;
                    OssHelper.LastOssURL = "";
                    return;
                }

                this.EnsureSetSubmitBtnSaving(true);
                Facade.ShowWindowAsync("PopupUpload.Morton", new object[] { !isGold }, !isGold);
                
                // Homework data is gathered before submitting. The callback commits a completed
                // answer with code 4 and `EventType.None`.
                await this.GetHomeworkData(true);

                _courseProxy.SubmitCustomHomeworkOnlyOSS(".sb3", _lastHomework,
                    url =>
                    {
                        var answer = BuildAnswerMethod(url, _lastHomeworkCapture, _isRight, _blockOperationRecords, 4);
                        answer.IsCompleted = true;
                        _courseProxy.CurQuestion?.CommitAnswer(answer, EventBuilder.EventType.None);
                        return answer;
                    });
            }
            else
            {
                if (backAction == ScratchExitAction.FinishQuestion)
                {
                    // A question finish tracks empty submits the same way as homework does.
                    var hasModify = await ScratchIDEProxy.IsBlocksChanged();

                    if (!hasModify)
                    {
                        string url = "";
                        Scratch2DMortonQuestionTemplate question = _courseProxy.CurQuestion?.template as Scratch2DMortonQuestionTemplate;
                        if (question != null)
                        {
                            url = question.DraftUrl;
                        }

                        _courseProxy.LearningProxy.TrackSubmitEmptyHomework(string.IsNullOrEmpty(url) ? "original" : "draft", _isHomework ? "homework" : "challenge");
                    }
                }
                
                // `hardwareOptType` is 3 normally and 5 when skipping, and it becomes the last
                // `BuildAnswerMethod` argument.
                int hardwareOptType = 3;
                if(isSkip)
                    hardwareOptType = 5;

                // Because of the short circuit, `IsBlocksChanged` is awaited only when submitting
                // without changes is not allowed.
                if (ScratchIDEProxy.IsAllowSubmitWithoutModify() || await ScratchIDEProxy.IsBlocksChanged())
                {
                    if (closeLoadingAfterAni)
                        EnsureSetSubmitBtnSaving(true);
                    
                    Facade.ShowWindowAsync("PopupUpload.Morton", new object[] { !closeLoadingAfterAni }, !closeLoadingAfterAni);
                    // Every attempt, retries included, gets a new GUID file name and a freshly
                    // built pending URL.
                    var fileName = Guid.NewGuid().ToString("N");
                    OssHelper.LastOssURL = OssHelper.BuildUploadUrl("/appUploads", fileName, ".sb3");

                    var uploadSbTask = UploadSb3(_courseProxy.CurQuestion.id, isSkip, retry, fileName);
                    
                    var uploadedInfo = await uploadSbTask;

                    // An upload that finishes after the question changed is discarded.
                    if (_courseProxy.CurQuestion?.id != uploadedInfo.QuestionId)
                    {
                        UnityEngine.Debug.LogWarningFormat(
                            "devon--- oss upload finish but question {0} is not same with {1}",
                            _courseProxy.CurQuestion?.id, uploadedInfo.QuestionId);
                        return;
                    }

                    // An empty URL counts as a failure only when not skipping and not in debug
                    // mode. `_closing` and `_saving` are reset so the user can act again.
                    if (string.IsNullOrWhiteSpace(uploadedInfo.URL) && !isSkip && !_courseProxy.IsDebug)
                    {
                        EnsureSetSubmitBtnSaving(false);
                        _closing = false;
                        _saving = false;
                        _uploadFailCount++;

                        Facade.SendNotification("EVENT_UPLOAD_END");

                        // The popup receives 2 when leaving the course after more than two
                        // consecutive failures, and 1 otherwise. For example, a third failure
                        // while leaving gives count 3 and popup 2.
                        var uploadAction = await Facade.ShowWindowAsync("PopupUploadResult.Morton",
                            new object[] { _uploadFailCount > 2 && _leaveCourse ? 2 : 1, "" });
                        // While leaving: action 1 retries the quit with `retry` true (`_closing`
                        // was just reset, so the guard passes), action 2 resets the count and
                        // finishes without the project, and anything else cancels the leave. When
                        // not leaving, the pending jump is dropped.
                        if (_leaveCourse)
                        {
                            if (uploadAction == 1)
                            {
                                QuitIDE(backAction, isSkip, true);
                            }
                            else if (uploadAction == 2)
                            {
                                _uploadFailCount = 0;
                                // 直接丢弃当前作品
                                
                                if (backAction == ScratchExitAction.BackFromQuestion)
                                {
                                    await FinishQuestion(finType);
                                }
                                else
                                {
                                    await FinishQuestion(finType);
                                }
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
                    }
                    else
                    {
                        // Also reached by skips or debug runs with an empty URL; in that case
                        // nothing is committed but the question still finishes. Leaving from a
                        // question commits a SnapShot, and every other action commits `None`.
                        if (!string.IsNullOrWhiteSpace(uploadedInfo.URL))
                        {
                            hardwareOptType = 3;
                            if (isSkip)
                                hardwareOptType = 5;

                            try
                            {
                                _courseProxy.CurQuestion?.CommitAnswer(
                                    BuildAnswerMethod(uploadedInfo.URL, _lastHomeworkCapture, _isRight,
                                        uploadedInfo.BlockOperationRecords,
                                        hardwareOptType),
                                    backAction == ScratchExitAction.BackFromQuestion
                                        ? EventBuilder.EventType.SnapShot
                                        : EventBuilder.EventType.None);
                            }
                            catch (Exception e)
                            {
                                UnityEngine.Debug.LogError("_courseProxy.CurQuestion?.CommitAnswer" + e.Message);
                            }
                        }

                        // The success path resets the failure count. It then shows the gold
                        // display, the pass result or the plain result popup 0, and finally
                        // finishes the question.
                        _uploadFailCount = 0;

                        if (closeLoadingAfterAni)
                            EnsureShowSubmitBtnSaveSuccess();
                        Facade.SendNotification("EVENT_UPLOAD_END");

                        if (closeLoadingAfterAni)
                            await this.CheckAndShowGold(_courseProxy.CurQuestion, this);
                        else if (backAction == ScratchExitAction.FinishQuestion)
                        {
                            await ShowPassResultAsync();
                        }
                        else
                        {
                            //关闭上传弹框
                            await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 0 });
                        }
                        
                        await FinishQuestion(finType);
                    }
                }
                //没修改过且没开允许弹窗
                else
                {
                    // With no changes and no permission to submit unchanged work, the existing
                    // project is committed instead. URL preference is the URL saved this round,
                    // then `DraftUrl`, then the original sb3 URL, with a copy of the IDE's block
                    // records.
                    string url = "";
                    Scratch2DMortonQuestionTemplate question = _courseProxy.CurQuestion?.template as Scratch2DMortonQuestionTemplate;
                    if (question != null)
                    {
                        url = question.DraftUrl;
                        if (string.IsNullOrEmpty(url))
                        {
                            url = question._sb3Url;
                        }
                    }

                    try
                    {
                        if (!string.IsNullOrEmpty(_savedSb3UrlThisRound))
                            url = _savedSb3UrlThisRound;

                        _courseProxy.CurQuestion?.CommitAnswer(
                            BuildAnswerMethod(url, _lastHomeworkCapture, _isRight,
                                BlockOperationRecord.Copy(ScratchIDEProxy.BlockOperationRecords), hardwareOptType),
                            backAction == ScratchExitAction.BackFromQuestion
                                ? EventBuilder.EventType.SnapShot
                                : EventBuilder.EventType.None);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogError("_courseProxy.CurQuestion?.CommitAnswer" + e.Message);
                    }

                    // A question finish still shows gold or the pass result before finishing; the
                    // pending URL is cleared afterwards.
                    if (backAction == ScratchExitAction.FinishQuestion)
                    {
                        if (isGold)
                            await this.CheckAndShowGold(_courseProxy.CurQuestion, this);
                        else
                            await ShowPassResultAsync();
                    }

                    await FinishQuestion(finType);
                    OssHelper.LastOssURL = "";
                }
            }
        }

        //成功时的特效表现
        private async FSTask ShowPassResultAsync()
        {
            var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            var unitData = lessonProxy.model.learningUnit?.lessonLevelUnitData;
            // When the current board has an H5 page, the message box is hidden and the H5 popup is
            // shown. Its awaited callback polls every 100 ms until walkie-talkie playback stops
            // and `IsConnectFromQueue` is false.
            var h5PassUrl = GetPassedH5Url();
            if (!string.IsNullOrEmpty(h5PassUrl))
            {
                msgbox.alpha = 0;
                await RuleActionMediator.OpenH5PopupAsync(VeryFacade.Instance, h5PassUrl, null, null, async () =>
                {
                    while (WalkieTalkieManager.IsPlaying || _appProxy.IsConnectFromQueue)
                    {
                        await FSTask.Delay(100);
                    }
                });
            }
            else
            {
                //播放音效
                AudioModule.PlaySound("audio/sb3Pass.mp3");
                // Without an H5 page, a sound plays and the completion popup opens. Its callback
                // blanks "countDown" while either condition holds and polls the same way.
                await Facade.ShowWindowAsync("PopupChallengeComplete.Morton", new object[] { new PopupChallengeCompleteArgs(null, false, null, async root =>
                {
                    if (WalkieTalkieManager.IsPlaying || _appProxy.IsConnectFromQueue)
                    {
                        root.GetChild("countDown").asTextField.text = "";
                    }

                    while (WalkieTalkieManager.IsPlaying || _appProxy.IsConnectFromQueue)
                    {
                        await FSTask.Delay(100);
                    }
                }) });
            }
        }

        protected override async FSTask ExitCourseAsync()
        {
            // Clears any pending jump and marks the course as being left, so `QuitIDE` picks Exit
            // and `OnLeave` shuts the course down.
            _nextSceneId = -1;
            _leaveCourse = true;
            Scripts.Hotfix.Proxies.CourseProxy.Start_SW(false);

            await QuitIDE(_lastExitAction);

            Scripts.Hotfix.Proxies.CourseProxy.Stop_SW(false);
        }

        #region question_etc

        protected virtual async void InitTaskTargetPopup()
        {
            
            // Waits 100 ms first. A missing template or empty draft URL opens the task popup; an
            // existing draft offers to load it instead.
            await FSTask.Delay(100);
            
            if (string.IsNullOrEmpty(_questionTemplate?.DraftUrl))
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
            // Each loading popup that is on stage is brought to the front so the newly added view
            // does not cover it.
            var loadingView = Facade.RetrieveMediator("PopupLoadingMediator")?.ViewComponent as GObject;
            if (loadingView != null && loadingView.onStage)
            {
                UIUtil.BringViewToFront(loadingView);
            }

            var loadingView2 = Facade.RetrieveMediator("PopupCommonCodeLoadingMediator")?.ViewComponent as GObject;
            if (loadingView2 != null && loadingView2.onStage)
            {
                UIUtil.BringViewToFront(loadingView2);
            }
        }

        #endregion


        public override async FSTask TryBuildAnswer(byte[] captureData, int retryTimes = 0)
        {
            UnityEngine.Debug.LogFormat("devon--- save one scratch answer");

            // The sb3 upload starts at once and the capture upload runs alongside it.
            // `FSTask.When` waits until both have completed, and `captureUrl` stays "" when no
            // capture data is given.
            var uploadUrlTask = UploadSb3(_courseProxy.CurQuestion.id, useCache: false);

            string captureUrl = "";

            if (captureData != null)
            {
                var captureUrlTask =
                    _courseProxy.LearningProxy.UploadFile(".jpg", captureData);
                await FSTask.When(() => uploadUrlTask.IsCompleted && captureUrlTask.IsCompleted);

                captureUrl = captureUrlTask.Result;
            }
            else
            {
                await uploadUrlTask;
            }

            var uploadedInfo = uploadUrlTask.Result;

            UnityEngine.Debug.LogFormat("devon--- save one answer with url {0} and capture url {1}", uploadedInfo.URL,
                captureUrl);
            // Committed with code 5 and `EventType.None`, using the uploaded URL as returned.
            _courseProxy.CurQuestion.CommitAnswer(
                BuildAnswerMethod(uploadedInfo.URL, captureUrl, _isRight, uploadedInfo.BlockOperationRecords, 5),
                EventBuilder.EventType.None);
        }

        protected override void InitInteractionMessageHelperCallbacks()
        {
            // Only Scratch2D templates get callbacks. The lambdas capture the template and read
            // its live values on each call; for example, 3 successes and 2 wrong answers report 5
            // code runs.
            var question = _courseProxy.CurQuestion?.template;
            if (question is Scratch2DMortonQuestionTemplate scratchQuestion)
            {
                InteractionMessageHelper.Instance.StayTimeFunc = () => Time.realtimeSinceStartup - scratchQuestion.EnterTime;
                InteractionMessageHelper.Instance.SuccessTimesFunc = () => scratchQuestion.SuccessTimes;
                InteractionMessageHelper.Instance.WrongTimesFunc = () => scratchQuestion.WrongTimes;
                InteractionMessageHelper.Instance.CodeRunTimesFunc = () => scratchQuestion.SuccessTimes + scratchQuestion.WrongTimes;
            }
        }

        /// <summary> 初始化AirTest代码获取回调 </summary>
        protected override void InitAirTestDelegate()
        {
            // Without a `PocoCustomListener` in the scene there is nothing to hook. Otherwise the
            // delegate returns the IDE's current Python data on each call.
            PocoCustomListener pcl = UnityEngine.Object.FindObjectOfType<PocoCustomListener>();
            if (pcl == null)
            {
                return;
            }

            pcl.GetCodeDelegate = async () => ScratchIDEProxy.GetHardwarePythonData();
        }

        #region new_ui

        override public void StopRun(bool isClick)
        {
            // `isClick` is ignored; every call stops the Scratch project.
            ScratchIDEProxy.StopScratch();
        }
        
        override public void SetGoldVisible(bool visible)
        {
            // Selects page "true" or "false" on the "showGold" controller; a missing controller is
            // ignored.
            var controller = Window.contentPane.GetController("showGold");
            controller?.SetSelectedPage(visible ? "true" : "false");
        }

        override public void SetDifficultyVisible(bool visible)
        {
            // Same page switch on the task button's "showDifficulty" controller; a missing button
            // or controller is ignored.
            var controller = _btnTask?.GetController("showDifficulty");
            controller?.SetSelectedPage(visible ? "true" : "false");
        }


        override public GComponent GetGoldLabel()
        {
            // Returns null when the "gold" child is missing or is not a component.
            return Window.contentPane.GetChild("gold")?.asCom;
        }

        override public GComponent GetDifficultyCom()
        {
            // Returns null when the task button or its "difficulty" child is missing, or when that
            // child is not a component.
            var _difficulty_label = _btnTask?.GetChild("difficulty")?.asCom;
            return _difficulty_label;
        }
        #endregion
        
        protected override async void OnClickBtnComplete()
        {
            // A missing template counts as not yet submitted.
            HookClickBtnComplete(_questionTemplate?.HasAlreadySubmitHomework ?? false);
            
            // When the template requires a run before committing and none has succeeded outside an
            // exam paper, a prompt appears. The prompt says run for hardware mode 0 and download
            // otherwise. `RunSuccessTimes` is then set to 1 so the next click submits, and the
            // project starts without quitting.
            if ((_questionTemplate as CustomQuestionTemplate)?.BeforeCommitForceRun == true && RunSuccessTimes < 1 && !IsExamPaper())
            {
                var mode = ScratchIDEProxy.GetHardwareRunMode();
                if (mode == 0)
                {
                    await UIModule.MsgBox("提示", "运行一下看看项目效果吧~", MsgBoxType.Ok, "立即运行");
                }
                else
                {
                    await UIModule.MsgBox("提示", "下载一下看看项目效果吧~", MsgBoxType.Ok, "立即下载");
                }
                RunSuccessTimes = 1;
                _courseProxy?.LearningProxy?.TrackRunCodeTipShow();
                
                IDEProxy.StartScratch(true);
                return;
            }
            HideSubmitGuide();
            // Homework finishes through the homework branch of `QuitIDE`; everything else finishes
            // as a question.
            QuitIDE(_isHomework ? ScratchExitAction.FinishHomework : ScratchExitAction.FinishQuestion);
        }
    }
}

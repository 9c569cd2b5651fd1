/*
 * Handles leaving the Python editor: ExitApp picks an exit path, saves the code by uploading it
 * when needed, commits the answer and then hands off to FinishQuestion. The path depends on
 * teacher mode, share node, homework viewing, free creation, exam paper and skip. Re-entry is
 * blocked by the _closing flag and by gates on message-box and reward state. Upload failures are
 * counted in _uploadFailCount, which changes the retry popup. FinishQuestion runs once per
 * question: it reports a tracking event using the static OssHelper.LastOssURL that the upload step
 * set, then tells the course proxy to finish.
 */
using FairyGUI;
using FairyGUI.Utils;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Runtime;
using Newtonsoft.Json;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using System;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Screen = UnityEngine.Screen;

namespace Scripts.Hotfix {
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Teacher mode leaves at once. Otherwise the exit runs only when no close is under way, no
        /// reward has been shown, and no message box has been shown, though isSkip lets it through
        /// a shown message box. A call that fails these gates does nothing.
        /// </summary>
        public async FSTask ExitApp(ScratchExitAction backAction, bool isSkip = false)   //正常退出
        {
            // The current question's template is notified before the transition texture is
            // prepared and the browser state changes.
            if (_courseProxy.CurQuestion?.template != null)
            {
                _courseProxy.CurQuestion.template.OnQuestionWillFinish();
            }
            await Dravilix.Morton3D.Runtime.AVGStage.Instance.PrepareTexture4TransitionAsync(_courseProxy.LearningProxy.ActionObject);
            HandleBrowserState(true);
            if (_courseProxy.IsInShareNode())
            {
                SetBrowserShowOnMobile(false);
            }
            // Teacher mode tears the view down and navigates back without uploading or committing
            // an answer.
            if (_pythonComminInfo.isTeacherMode)
            {
                if (this.msgbox != null) this.msgbox.visible = false;
                DestroySpine();
                this.Facade.SendNotification("CLOSE_IM_VIEW");
                VeryFacade.Instance.NavigateBack();
                Hide();
                CourseProxy.Stop_SW(false);
            }
            else if (!_closing && (!_hasMsgBoxShown || isSkip) && !_hasShownReward)
            {
                // A share node finishes the question straight away, with no upload or screen
                // capture.
                if (_courseProxy.IsInShareNode())
                {
                    // _closing is set before the await, so a second ExitApp call made during
                    // FinishQuestion fails the gate above.
                    _closing = true;
                    // The finish type is chosen in priority order: leaving the course, then a
                    // pending next scene, then skip, then pass. For example, _leaveCourse false,
                    // _nextSceneId 0 and isSkip true give FinishType_Skip.
                    var finishType = _leaveCourse ? FinishType.FinishType_HackHuman2 : _nextSceneId > 0 ? FinishType.FinishType_HackHuman3 : isSkip ? FinishType.FinishType_Skip : FinishType.FinishType_Pass;
                    await FinishQuestion(finishType);
                }
                else if (backAction == ScratchExitAction.BackFromViewHomework)
                {
                    // Viewing homework finishes with the Exit type and saves nothing.
                    _closing = true;
                    await FinishQuestion(FinishType.FinishType_Exit);
                }
                else
                {
                    _closing = true;
                    // _saving is cleared only in the explicit-finish and upload-failure branches
                    // below.
                    _saving = true;
                    if (!_pythonComminInfo.isFreeCreation)
                        await CaptureScreen();
                    // The Start_SW started here is matched by Stop_SW calls on the later exits.
                    // The exam-analyze return and the upload-failure return do not call Stop_SW.
                    CourseProxy.Start_SW(false);
                    await UIUtil.BeginCaptureWebView("PopupUpload.Morton", true, true);
                    // This uses the same priority as the share-node branch, and the skip countdown
                    // below may replace it with Skip.
                    var finishType = _leaveCourse ? FinishType.FinishType_HackHuman2 : _nextSceneId > 0 ? FinishType.FinishType_HackHuman3 : isSkip ? FinishType.FinishType_Skip : FinishType.FinishType_Pass;
                    // Free creation leaves like teacher mode once the webview capture has
                    // finished. It neither uploads nor commits.
                    if (backAction == ScratchExitAction.BackFromFreeCreation)
                    {
                        if (this.msgbox != null) this.msgbox.visible = false;
                        DestroySpine();
                        this.Facade.SendNotification("CLOSE_IM_VIEW");
                        VeryFacade.Instance.NavigateBack();
                        Hide();
                        CourseProxy.Stop_SW(false);
                    }
                    else
                    {
                        //考试卷中点击翻页
                        if (IsExamPaper())
                        {
                            //解析模式直接抛事件提示答案
                            if (_appProxy.isExamAnalyzeMode)
                            {
                                // Analyze mode finishes at once, without saving the code.
                                await FinishQuestion(finishType);
                                return;
                            }
                            else
                            {
                                //考试模式非跳题，走提交流程
                                if (backAction == ScratchExitAction.FinishHomework)
                                {
                                    // During an exam, FinishHomework is rerouted to
                                    // FinishQuestion, so it takes the upload-and-commit path
                                    // instead of the homework save.
                                    backAction = ScratchExitAction.FinishQuestion;
                                }
                            }
                        }
                        if (isSkip)
                        {
                            // A countdown of about four seconds runs before the skip. It then
                            // marks the question skipped and forces the Skip type, which overrides
                            // the leave-course and next-scene choices.
                            this.Facade.ShowHint("即将跳过此关");
                            await FSTask.Delay(1000);
                            this.Facade.ShowHint("3");
                            await FSTask.Delay(1000);
                            this.Facade.ShowHint("2");
                            await FSTask.Delay(1000);
                            this.Facade.ShowHint("1");
                            await FSTask.Delay(1000);
                            _courseProxy.CurQuestion.IsSkip = true;
                            finishType = FinishType.FinishType_Skip;
                        }
                        FairyGUI.Stage.inst.SetFocus(FairyGUI.GRoot.inst.displayObject, true);
                        string codes = await GetEditorString();
                        // The line count of the editor text is sent as the code block count in the
                        // committed answer.
                        int codeBlockCount = PythonSoftUtil.GetStringLineCount(codes);

                        // Homework submission shows the upload popup, passing the negated
                        // gold-reward flag to it, and then saves through SaveHomeworkByType. It
                        // returns before the upload and commit steps.
                        if (backAction == ScratchExitAction.FinishHomework)
                        {
                            EnsureSetSubmitBtnSaving(true);
                            bool isGoldCheckOut = IsGoldRewardUnit();
                            this.Facade.ShowWindowAsync("PopupUpload.Morton", new object[] { !isGoldCheckOut }, !isGoldCheckOut);
                            SaveHomeworkByType(EventBuilder.EventType.None, _isEditHomework); //提交作业不压关卡状态
                            CourseProxy.Stop_SW(false);
                            return;
                        }

                        // Save type 3 means a draft and 5 means a skip. The same value is worked
                        // out again before the commit.
                        var savetype = 3; //草稿
                        if (isSkip)
                        {
                            savetype = 5; //跳关状态
                        }
                        string url = null;
                        bool hasShowUploadWin = false;
                        bool needSaveFile = false;
                        bool unSaveAndProrgram = false;
                        // Exam papers upload every time, even when the code has not changed.
                        if (IsExamPaper()) unSaveAndProrgram = true;
                        try
                        {
                            //判断代码是否修改过
                            bool isCodeModifid = false;
                            // Skulpt projects are checked for changes through the zip. Other IDE
                            // types compare the editor text with _lastSaveCodes, which is updated
                            // only after a URL is obtained.
                            if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
                            {
                                CodeTimer.Start("CheckZipModifed");
                                isCodeModifid = await CheckZipModifed();
                                CodeTimer.Stop("CheckZipModifed");
                            }
                            else
                            {
                                isCodeModifid = codes != _lastSaveCodes;
                            }
                            if (isCodeModifid || unSaveAndProrgram)
                            {
                                needSaveFile = true;
                                // The upload popup and its one-second delay are skipped for skips
                                // and OJ finishes.
                                if (!isSkip && backAction != ScratchExitAction.FinishOJQuesetion)
                                {
                                    this.Facade.ShowWindowAsync("PopupUpload.Morton");
                                    hasShowUploadWin = true;
                                    await FSTask.Delay(1000);
                                }

                                // The file id is a GUID in "N" format, 32 hex digits with no
                                // hyphens. LastOssURL is set before the upload so that
                                // FinishQuestion can report it later.
                                var strFileId = Guid.NewGuid().ToString("N");
                                var strExt = ".py";
                                if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
                                {
                                    strExt = ".zip";
                                }
                                OssHelper.LastOssURL = OssHelper.BuildUploadUrl("/appUploads", strFileId, strExt);
                                url = await UploadFileToServer(strFileId);
                            }
                            else
                            {
                                // Unchanged code reuses the stored draft URL, which may be empty.
                                url = _pythonComminInfo.draftUrl;
                            }
                        }
                        catch (Exception exception)
                        {
                            // Exceptions are logged and then swallowed. If the exception happens
                            // before needSaveFile is set, url stays null and the failure branch
                            // below is not entered.
                            UnityEngine.Debug.LogErrorFormat("alex--- call learning proxy upload file has e {0}", exception.Message);
                        }

                        // An explicit finish resets the closing flags and shows the success result,
                        // unless its upload failed, which the failure branch below handles. With no
                        // URL it returns before any answer is committed.
                        if (backAction == ScratchExitAction.FinishQuestion && !isSkip
                            && !(string.IsNullOrEmpty(url) && needSaveFile && !_courseProxy.IsDebug))
                        {
                            _closing = false;
                            _saving = false;
                            this.Facade.SendNotification("EVENT_UPLOAD_END");
                            //退出前隐藏文件列表状态(防止登出后收到xml依然展示)
                            this.Facade.SendNotification("EVT_PYTHON_HIDE_FILESYSTEM_TREE");
                            //创作岛成品上云成功提示
                            ShowResultSuccess();
                            // This is reached with no URL only when no upload was needed and the
                            // draft URL is empty, or in debug mode.
                            if (string.IsNullOrEmpty(url))
                            {
                                return;
                            }
                        }
                        else if ((string.IsNullOrEmpty(url) && (!isSkip && !_courseProxy.IsDebug)) && needSaveFile)
                        {
                            _closing = false;
                            _saving = false;
                            _uploadFailCount += 1;
                            this.Facade.SendNotification("EVENT_UPLOAD_END");
                            // The popup argument is 1 in most cases. From the third failure on,
                            // when a leave or next scene is pending, it becomes 2 if there is no
                            // next scene and 3 if there is one. For example, a count of 3 with
                            // _leaveCourse true and _nextSceneId 0 gives 2.
                            var taskResult = await this.Facade.ShowWindowAsync("PopupUploadResult.Morton", _uploadFailCount > 2 && (_leaveCourse || _nextSceneId > 0) ? (_nextSceneId <= 0 ? 2 : 3) : 1, "");
                            if (_leaveCourse || _nextSceneId > 0)
                            {
                                // A popup result of 1 quits the IDE with the same action. A result
                                // of 2 clears the failure count and finishes without a saved
                                // upload. Any other result cancels the pending course leave.
                                switch (taskResult)
                                {
                                    case 1:
                                        {
                                            QuitIDE(backAction, isSkip, true);
                                            break;
                                        }
                                    case 2:
                                        {
                                            _uploadFailCount = 0;
                                            await FinishQuestion(finishType);
                                            break;
                                        }
                                    default:
                                        {
                                            _leaveCourse = false;
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                // With no leave or scene change pending, -1 clears any leftover
                                // scene target.
                                _nextSceneId = -1;
                            }
                            return;
                        }

                        if (!string.IsNullOrEmpty(url))
                        {
                            // The committed text is remembered, so a later non-Skulpt exit with
                            // identical text skips the upload.
                            _lastSaveCodes = codes;
                            savetype = 3; //草稿
                            if (isSkip)
                            {
                                savetype = 5; //跳关状态
                            }
                            try
                            {
                                _pythonComminInfo.draftUrl = url;
                                var editableData = await GetEditableData();
                                _pythonComminInfo.projectExtendJson = editableData;
                                // An OJ finish or an explicit finish is sent as right (1), and
                                // every other action as wrong (2).
                                var isRight = backAction == ScratchExitAction.FinishOJQuesetion || backAction == ScratchExitAction.FinishQuestion;
                                var isRightFromOj = isRight ? 1 : 2;
                                var param = AnswerBuildParam.Builder.NewBuilder();
                                param
                                    //代码文件URL
                                    .SetProjectUrl(url)
                                    //作品截图URL
                                    .SetCaptureUrl("")
                                    //提交形式 3-草稿 5-跳过
                                    .SetSaveType(savetype)
                                    //点击运行的次数
                                    .SetRunTimes(this.runClickTimes)
                                    //代码是否正确 1-正确 2-错误
                                    .SetIsRight(isRightFromOj)
                                    //可编辑数据
                                    .SetEditableData(editableData, _pythonComminInfo.projectExtendJsonMD5)
                                    //透传类型
                                    .SetCommitEventType(backAction == ScratchExitAction.BackFromQuestion ? EventBuilder.EventType.TrackOJ : EventBuilder.EventType.None)
                                    .SetCodeBlockCount(codeBlockCount);
                                TryCommitCurrentQuestionAnswer(param);
                            }
                            catch (Exception ex)
                            {
                                // A commit failure is only logged, and the flow goes on to the
                                // finish step below.
                                UnityEngine.Debug.LogError($"_courseProxy.CurQuestion?.CommitAnswer{ex.Message}");
                            }
                        }
                        _uploadFailCount = 0;
                        this.Facade.SendNotification("EVENT_UPLOAD_END");
                        //作品截图上传完成，跳转下一关
                        if (backAction == ScratchExitAction.BackFromQuestion || backAction == ScratchExitAction.FinishOJQuesetion) //判断是否为OJQuestion
                        {
                            // The result popup is shown only if the upload popup was opened
                            // earlier in this call.
                            if (hasShowUploadWin)
                            {
                                await this.Facade.ShowWindowAsync("PopupUploadResult.Morton", 0);
                                this.HideBrowser();
                            }
                            await FinishQuestion(finishType);
                        }
                        else if (isSkip || IsExamPaper())
                        {
                            // Other actions, such as an explicit finish, save and commit but leave
                            // the question open.
                            await FinishQuestion(finishType);
                        }
                        url = null;
                        CourseProxy.Stop_SW(false);
                    }
                }
            }
        }
        /// <summary>
        /// _hasFinishedQuestion is set before the first await, so repeated or concurrent calls for
        /// the same question return at once. The finish type is then mapped to the action string
        /// used for tracking.
        /// </summary>
        public async FSTask FinishQuestion(FinishType finishType)//提交通信OJ
        {
            if (_hasFinishedQuestion) return;
            _hasFinishedQuestion = true;
            await Dravilix.Morton3D.Runtime.AVGStage.Instance.PrepareTexture4TransitionAsync(_courseProxy.LearningProxy.ActionObject);
            this.Facade.SendNotification("CLOSE_JUMP_WINDOW");
            this.Facade.SendNotification("CLOSE_IM_VIEW");

            // Types with no case below, such as the two HackHuman types, are reported as "pass".
            string textAct = "pass";
            switch (finishType)
            {
                case FinishType.FinishType_Exit:
                { textAct = "exit";
                    break;
                }

                case FinishType.FinishType_Switch:
                    {
                        textAct = "switch";
                        break;
                    }

                case FinishType.FinishType_Pass:
                    {
                        textAct = "pass";
                        // A pass on homework is reported as "submit".
                        if (_isHomework)
                        {
                            textAct = "submit";
                        }
                        break;
                    }
                case FinishType.FinishType_Skip:
                    {
                        textAct = "jump";
                        break;
                    }
                case FinishType.FinishType_ErrPass:
                    {
                        textAct = "err_pass";
                        break;
                    }
                case FinishType.FinishType_Submit:
                    {
                        textAct = "submit";
                        break;
                    }
                default:
                    break;
            }

            // When no upload happened in this exit, the stored draft URL is reported instead. The
            // static URL is cleared afterwards so a later report does not reuse it.
            if (string.IsNullOrEmpty(OssHelper.LastOssURL))
            {
                OssHelper.LastOssURL = _pythonComminInfo.draftUrl;
            }
            _courseProxy.LearningProxy.TrackMortonCodeStateEvent(textAct, _isHomework, _isRight > 0, "", OssHelper.LastOssURL, "coding_morton_py_state");
            OssHelper.LastOssURL = "";
            // Behaviour info is filled only for gold-reward units that end in pass or submit.
            if (IsGoldRewardUnit()
                && (finishType == FinishType.FinishType_Pass || finishType == FinishType.FinishType_Submit))
            {
                FillBehaviourInfo(_courseProxy.CurQuestion);
            }
            // The course proxy gets true only when the finish type has the underlying value 0 or
            // is Switch.
            _courseProxy.FinishQuestion((int)finishType == 0 || finishType == FinishType.FinishType_Switch);
        }
    }
}

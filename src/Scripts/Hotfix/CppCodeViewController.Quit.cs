/*
 * Handles leaving the C++ coding view: QuitIDE picks a path by teacher mode, share node and exit
 * action, which either navigates straight back, finishes the question at once, or saves a
 * screenshot, uploads the code, commits an answer and then finishes. FinishQuestion turns a finish
 * type into a tracking key, reports it once with the last upload URL and tells the course proxy
 * the question is over. GetSendFileData builds upload bytes: a zipped workspace for Skulpt, or the
 * editor text as UTF-8 otherwise. State shared across calls includes _closing, _saving,
 * _uploadFailCount, _lastSaveCodes and OssHelper.LastOssURL. QuitIDE sets LastOssURL before
 * uploading, and FinishQuestion reads it and then clears it.
 */
using UnityEngine;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using Spine.Unity;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using System;
using Dravilix.Morton3D.Player;
using Newtonsoft.Json;
using UnityEngine.Networking;  //这个是unity的web请求，不可以直接用于跨域
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// The entry check below makes repeat calls do nothing while _closing is true, so each
        /// branch sets _closing before its first await. isForceQuit is passed along on the retry
        /// after a failed upload.
        /// </summary>
        public override async FSTask QuitIDE(ScratchExitAction backAction, bool isSkip = false, bool isForceQuit = false)
        {
            //直接切换题目 || 提前下课
            //1.进入教师端 关卡还没进入非编辑模式
            //2.学生端题目没通过无法通过 放弃
            //3.学生端题目通过 且不显示奖励+直接退出
            //当前关卡编程结束，不会再调用
            IL2Log.LogOnline("QuitIDE", TAG);
            // The question template is told it is finishing before any UI is torn down or any
            // upload starts.
            _courseProxy.CurQuestion?.template?.OnQuestionWillFinish();
            HandleBrowserState(true);

            if (_courseProxy.IsInShareNode())
            {
                SetBrowserShowAlpha(false);
            }
            // Teacher mode never uploads or commits. It hides the message box, removes the Spine
            // animation, closes the IM view, navigates back and stops the stopwatch.
            if (_cppCodeCommonInfo.isTeacherMode)
            {
                if (msgbox != null)
                    msgbox.visible = false;
                DestroySpine();
                Facade.SendNotification(PythonNotifications.CLOSE_IM_VIEW);
                VeryFacade.Instance.NavigateBack();
                Hide();
                CourseProxy.Stop_SW(false);
                return;
            }

            // All three must hold: not already closing, no message box shown unless this is a
            // skip, and no reward shown yet.
            if (!_closing && (!_hasMsgBoxShown || isSkip) && !_hasShownReward)
            {
                if (_courseProxy.IsInShareNode())  //分享节点题目，使用客户端奖励
                {
                    _closing = true;
                    // Priority is leave, then switch, then skip. For example, _leaveCourse false
                    // and _nextSceneId 5 gives Switch whatever isSkip is, and with nothing set the
                    // result is ErrPass.
                    FinishType finishType = _leaveCourse ? FinishType.FinishType_Exit
                        : _nextSceneId > 0 ? FinishType.FinishType_Switch
                        : isSkip ? FinishType.FinishType_Skip : FinishType.FinishType_ErrPass;
                    await FinishQuestion(finishType);

                }
                else if (backAction == ScratchExitAction.BackFromViewHomework)
                {
                    _closing = true;
                    await FinishQuestion(FinishType.FinishType_Exit);
                }
                else
                {
                    _closing = true;
                    _saving = true;
                    // Free creation gets no screenshot, but the web view capture below still runs.
                    if (!_cppCodeCommonInfo.isFreeCreation)
                    {
                        await CaptureScreen();
                    }
                    CourseProxy.Start_SW();
                    await UIUtil.BeginCaptureWebView("PopupUpload.Morton");
                    FinishType finishType = _leaveCourse ? FinishType.FinishType_Exit
                        : _nextSceneId > 0 ? FinishType.FinishType_Switch
                        : isSkip ? FinishType.FinishType_Skip : FinishType.FinishType_ErrPass;

                    // Free creation leaves here the same way as teacher mode, after the capture
                    // but without uploading anything.
                    if (backAction == ScratchExitAction.BackFromFreeCreation)
                    {
                        if (msgbox != null)
                            msgbox.visible = false;
                        DestroySpine();
                        Facade.SendNotification(PythonNotifications.CLOSE_IM_VIEW);
                        VeryFacade.Instance.NavigateBack();
                        Hide();
                        CourseProxy.Stop_SW(false);
                        return;
                    }
                    if (IsExamPaper())
                    {
                        // In exam analysis mode the question finishes right away with the finish
                        // type worked out above, and nothing is uploaded.
                        if (_appProxy.isExamAnalyzeMode)
                        {
                            await FinishQuestion(finishType);
                            return;
                        }
                        // Exam papers send a homework submit down the question submit path, so it
                        // uploads and commits instead of taking the homework branch.
                        if (backAction == ScratchExitAction.FinishHomework)
                        {
                            backAction = ScratchExitAction.FinishQuestion;
                        }
                    }
                    // Shows a countdown of about four seconds, then marks the current question as
                    // skipped and forces the Skip finish type.
                    if (isSkip)
                    {
                        Facade.ShowHint("即将跳过此关");
                        await FSTask.Delay(1000);
                        Facade.ShowHint("3");
                        await FSTask.Delay(1000);
                        Facade.ShowHint("2");
                        await FSTask.Delay(1000);
                        Facade.ShowHint("1");
                        await FSTask.Delay(1000);
                        _courseProxy.CurQuestion.IsSkip = true;
                        finishType = FinishType.FinishType_Skip;
                    }

                    Stage.inst.SetFocus(GRoot.inst.displayObject, true); //保证Blockly编辑器失去焦点，能够自动保存代码！否则可能无法生成代码
                    string codeString = await GetEditorString();
                    // The homework submit returns with _closing and _saving still set, so later
                    // QuitIDE calls do nothing until something else clears them.
                    if (backAction == ScratchExitAction.FinishHomework)  //作业提交
                    {
                        EnsureSetSubmitBtnSaving(true);
                        bool isGoldReward = IsGoldRewardUnit();
                        Facade.ShowWindowAsync("PopupUpload.Morton", new object[] { !isGoldReward }, !isGoldReward);
                        SaveHomeworkByType(EventBuilder.EventType.None, _isEditHomework); //提交作业时才需要本地保存对应的草稿信息，其他两种都只需要上传和提交答案即可，赋值给草稿url即可
                        CourseProxy.Stop_SW(false);
                        return;
                    }

                    // Save type 3 is a normal save and 5 is a skip. It is worked out again in the
                    // same way before the commit.
                    var CodeStyle = 3;
                    if (isSkip)
                    {
                        CodeStyle = 5;
                    }
                    string requestUrl = null;
                    var isNotExitedOnCodeUploading = false;
                    var isAppUploadSuccess = false;
                    bool bTemp = IsExamPaper();
                    try
                    {
                        // A new upload happens when the code differs from the last uploaded text,
                        // on every Skulpt exit because a zip is sent, and for exam papers.
                        // Otherwise the stored draft URL is reused. isAppUploadSuccess is set
                        // before the upload, so it only records that an upload was tried.
                        if (codeString != _lastSaveCodes || _cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt || bTemp)
                        {
                            isAppUploadSuccess = true;
                            // The upload popup appears only for a non-skip exit that is not an OJ
                            // finish. isNotExitedOnCodeUploading remembers this so the result
                            // popup can be shown later.
                            if (!isSkip && backAction != ScratchExitAction.FinishOJQuesetion)
                            {
                                Facade.ShowWindowAsync("PopupUpload.Morton", null, true);
                                isNotExitedOnCodeUploading = true;
                                await FSTask.Delay(1000);
                            }
                            // 通过OSS上传api上传代码文件
                            string fileGuid = Guid.NewGuid().ToString("N");
                            string exeName = CppConstDefine.CodeSuffix;
                            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
                            {
                                exeName = ".zip";
                            }
                            // LastOssURL is set before the upload so that FinishQuestion can
                            // report it.
                            OssHelper.LastOssURL = OssHelper.BuildUploadUrl("/appUploads", fileGuid, exeName);
                            requestUrl = await UploadFileToServer(fileGuid);
                        }
                        else
                        {
                            requestUrl = _cppCodeCommonInfo.draftUrl;
                        }
                    }
                    catch (Exception e)
                    {
                        // After an exception requestUrl stays null, and the code below then
                        // handles the exit as a failed upload.
                        Debug.LogErrorFormat("dev--- call learning proxy upload file has e {0}", e.Message);
                    }

                    // 正式提交结束按钮，不展示结果界面
                    // A failed upload is shown by the failure popup below instead.
                    if (backAction == ScratchExitAction.FinishQuestion && !isSkip &&
                        (!string.IsNullOrEmpty(requestUrl) || !isAppUploadSuccess || _courseProxy.IsDebug))
                    {
                        // A formal finish shows the success view if a URL exists, if no upload was
                        // tried, or in debug mode. It returns early only when there is no URL, and
                        // otherwise goes on to commit.
                        _closing = false;
                        _saving = false;
                        Facade.SendNotification(PythonNotifications.EVENT_UPLOAD_END);
                        Facade.SendNotification(PythonNotifications.EVT_PYTHON_HIDE_FILESYSTEM_TREE);
                        ShowResultSuccess();
                        if (string.IsNullOrEmpty(requestUrl))
                        {
                            return;
                        }
                    }
                    else
                    {
                        // An upload was tried but gave no URL, outside skip and debug.
                        var noCodeUploadData = string.IsNullOrEmpty(requestUrl) && !isSkip && !_courseProxy.IsDebug;
                        if (noCodeUploadData && isAppUploadSuccess)
                        {
                            _closing = false;
                            _saving = false;

                            // 代码上传失败一次改为从上次上传后结束
                            _uploadFailCount++;
                            Facade.SendNotification(PythonNotifications.EVENT_UPLOAD_END);
                            // The popup mode is 1 by default. From the third failure in a row
                            // (count above 2) while leaving or switching, it is 2 when leaving
                            // (_nextSceneId <= 0) or 3 when switching. For example, a third
                            // failure with _nextSceneId 7 gives 3.
                            var result = await Facade.ShowWindowAsync("PopupUploadResult.Morton",
                                new object[] { _uploadFailCount > 2 && (_leaveCourse || _nextSceneId > 0) ? (_nextSceneId <= 0 ? 2 : 3) : 1, "" }, true);
                            if (_leaveCourse || _nextSceneId > 0)
                            {
                                // Result 1 retries the quit, which passes the entry check because
                                // _closing was just cleared. Result 2 resets the count and
                                // finishes anyway. Any other result cancels leaving the course.
                                if (result == 1)
                                {
                                    QuitIDE(backAction, isSkip, true);
                                }
                                else if (result == 2)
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
                                // A plain exit that fails drops any pending scene switch.
                                _nextSceneId = -1;
                            }
                            return;
                        }
                    }
                    if (!string.IsNullOrEmpty(requestUrl))
                    {
                        // Remembering the uploaded text lets the next exit with the same code
                        // reuse draftUrl instead of uploading again.
                        _lastSaveCodes = codeString;

                        // 通过答案提交更新代码结果
                        CodeStyle = 3;
                        if (isSkip)
                        {
                            CodeStyle = 5;
                        }
                        try
                        {
                            _cppCodeCommonInfo.draftUrl = requestUrl;
                            var projectJson = await GetEditableData();
                            _cppCodeCommonInfo.projectExtendJson = projectJson;
                            var isRightV = backAction == ScratchExitAction.FinishOJQuesetion ||
                                backAction == ScratchExitAction.FinishQuestion;
                            // An OJ or formal finish commits isRight 1, and every other exit
                            // commits 2.
                            var isRight = isRightV ? 1 : 2;
                            var builder = AnswerBuildParam.Builder.NewBuilder();
                            builder.SetProjectUrl(requestUrl)
                                .SetCaptureUrl("")
                                .SetSaveType(CodeStyle)
                                .SetRunTimes(runClickTimes)
                                .SetIsRight(isRight)
                                .SetEditableData(projectJson, _cppCodeCommonInfo.projectExtendJsonMD5)
                                .SetCommitEventType(backAction == ScratchExitAction.BackFromQuestion
                                    ? EventBuilder.EventType.AnswerCompareSameResultNotSubmit
                                    : EventBuilder.EventType.None)
                                .SetCodeBlockCount(codeString);
                            TryCommitCurrentQuestionAnswer(builder, false, false);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError("_courseProxy.CurQuestion?.CommitAnswer" + ex.Message);
                        }
                    }

                    // Reached only when the upload did not fail, so the failure count starts
                    // again.
                    _uploadFailCount = 0;
                    Facade.SendNotification(PythonNotifications.EVENT_UPLOAD_END);
                    // 未通关退出直接退到课程结束界面
                    if (backAction == ScratchExitAction.BackFromQuestion || backAction == ScratchExitAction.FinishOJQuesetion)
                    {
                        if (isNotExitedOnCodeUploading)
                        {
                            await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 0 }, true);
                        }
                        await FinishQuestion(finishType);
                    }
                    else
                    {
                        // 跳过的时候进行提交结果
                        if (isSkip || IsExamPaper())
                        {
                            await FinishQuestion(finishType);
                        }
                    }
                    requestUrl = null;
                    CourseProxy.Stop_SW(false);
                }
            }
        }

        /// <summary>
        /// A Pass is held back while a queued mic connection or walkie-talkie playback is active,
        /// and _pendingFinishQuestion records it. Any other outcome runs at most once, because
        /// _hasFinishedQuestion is set before reporting.
        /// </summary>
        protected override async FSTask FinishQuestion(FinishType finishType)
        {
            if (finishType == FinishType.FinishType_Pass && (_appProxy.IsConnectFromQueue || WalkieTalkieManager.IsPlaying))
            {
                _pendingFinishQuestion = true;
                HotLog.Info("[CppCodeViewController] 队列连麦或对讲机播放中，延迟通关直到结束");
                return;
            }
            if (_hasFinishedQuestion)
            {
                return;
            }
            _hasFinishedQuestion = true;
            Facade.SendNotification(PythonNotifications.CLOSE_JUMP_WINDOW);
            Facade.SendNotification(PythonNotifications.CLOSE_IM_VIEW);

            // Types not listed keep "pass". A Pass on homework is reported as "submit".
            string finishKey = "pass";
            switch (finishType)
            {
                case FinishType.FinishType_Exit:
                    finishKey = "exit";
                    break;
                case FinishType.FinishType_Switch:
                    finishKey = "switch";
                    break;
                case FinishType.FinishType_Pass:
                    finishKey = "pass";
                    if (_isHomework)
                    {
                        finishKey = "submit";
                    }
                    break;
                case FinishType.FinishType_Skip:
                    finishKey = "jump";
                    break;
                case FinishType.FinishType_ErrPass:
                    finishKey = "err_pass";
                    break;
                case FinishType.FinishType_Submit:
                    finishKey = "submit";
                    break;
            }
            // When no upload set a URL, the draft URL is reported instead. The value is cleared
            // after tracking, so a later finish cannot report a stale URL.
            if (string.IsNullOrEmpty(OssHelper.LastOssURL))
            {
                OssHelper.LastOssURL = _cppCodeCommonInfo.draftUrl;
            }
            _courseProxy.LearningProxy.TrackMortonCodeStateEvent(finishKey, _isHomework, _isRight > 0,
                "", OssHelper.LastOssURL, "coding_morton_cpp_state");
            OssHelper.LastOssURL = "";

            // Behaviour info is filled only for gold reward units that pass or submit.
            if (IsGoldRewardUnit() && (finishType == FinishType.FinishType_Pass || finishType == FinishType.FinishType_Submit))
            {
                FillBehaviourInfo(_courseProxy.CurQuestion);
            }

            // Exit and Switch finish the question with the flag true, and every other type with
            // false.
            bool textFlag = finishType == FinishType.FinishType_Exit || finishType == FinishType.FinishType_Switch;
            _courseProxy.FinishQuestion(textFlag);
        }

        /// <summary>
        /// Uploads the current code under the given file name and returns the URL from the learning
        /// proxy.
        /// </summary>
        async FSTask<string> GetSendFileData(string fileName)
        {
            string requestUrl = string.Empty;
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                // Skulpt projects upload the whole workspace folder as a zip rather than the
                // editor text.
                var fileData = await PythonSoftUtil.GetZipData(ProjectPath + workspace);
                requestUrl = await _courseProxy.LearningProxy.UploadFile(".zip", fileData, fileName: fileName);
                // With the new loading option, the uploaded bytes are cached on disk under the
                // returned URL.
                if (GlobalDefine.IsUseNewLoading)
                {
                    PythonSoftUtil.WriteFileCacheToDisk(CppConstDefine.CppCachePath, requestUrl, fileData);
                }
                fileData = null;
            }
            else
            {
                var codeString = await GetEditorString();
                // An empty editor is uploaded as one space, so the file is never zero bytes.
                codeString = string.IsNullOrEmpty(codeString) ? " " : codeString;

                var fileData = System.Text.Encoding.UTF8.GetBytes(codeString);
                requestUrl = await _courseProxy.LearningProxy.UploadFile(CppConstDefine.CodeSuffix, fileData, fileName: fileName);
                if (GlobalDefine.IsUseNewLoading)
                {
                    PythonSoftUtil.WriteFileCacheToDisk(CppConstDefine.CppCachePath, requestUrl, fileData);
                }
            }

            return requestUrl;
        }
    }
}

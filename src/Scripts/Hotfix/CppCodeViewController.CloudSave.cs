/*
 * Saves the C++ editor's code by uploading it and recording the returned URL as the draft, then
 * commits a question answer through a cached answer builder. Run-result handlers mark pass or fail
 * on that same builder, trigger a silent autosave, and then show the outcome. The _saving flag,
 * _lastSaveCodes and _cppCodeCommonInfo.draftUrl are shared between calls. Together they throttle
 * silent saves and let unchanged code skip a new upload. Every SaveAsync exit sends a live-course
 * save status, except the early exits at the first two guards.
 */
using System;
using FairyGUI;
using Dravilix.Morton3D;
using Scripts.Hotfix.LiveCourseMorton;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using static Dravilix.Morton3D.Player.EventBuilder;
using CodeQuestionTemplate = Scripts.Hotfix.CodeQuestionTemplate;
using GamePlayTemplate = Dravilix.Morton3D.Player.GamePlayTemplate;
using EventType = Dravilix.Morton3D.Player.EventBuilder.EventType;
using LiveClassErrorType = Scripts.Hotfix.LiveCourseMorton.LiveCourseUtils.LiveClassErrorType;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {

        /// <summary>
        /// A true showWait shows an upload popup and a result window, while false saves silently.
        /// An empty fileName makes the method create a fresh GUID name. Each early exit still calls
        /// TryFillLastSavedDraftUrl so the caller can read the last saved URL.
        /// </summary>
        protected override async FSTask SaveAsync(bool showWait = true, string eventTypeStr = null, bool showSaveSuccess = true, string fileName = "")
        {
            PythonSoftIdeType ideType = _cppCodeCommonInfo.ideType;
            
            // A silent save requested while a PtoS program is running is skipped. A save with a
            // popup still goes ahead.
            if (ideType == PythonSoftIdeType.PtoS && _isRunning && !showWait)
            {
                TryFillLastSavedDraftUrl();
                OssHelper.LastOssURL = "";
                return;
            }
            // Share nodes and homework editing never upload from here, whatever showWait is.
            if (_courseProxy.IsInShareNode()||_isEditHomework)
            {
                TryFillLastSavedDraftUrl();
                OssHelper.LastOssURL = "";
                return;
            }
            // Throttles only silent saves. If one is already in flight, or the last upload
            // succeeded less than JS_VALUE_READ_TIMEOUT seconds ago by realtimeSinceStartup, it
            // reports Saving or Saved instead.
            if ((_saving || (Time.realtimeSinceStartup - _lastUploadSuccessTime) < JS_VALUE_READ_TIMEOUT) && !showWait)
            {
                TryFillLastSavedDraftUrl();
                OssHelper.LastOssURL = "";
                SendLiveCourseSavingStatus(_saving ? LiveCourseIDESaveStatus.Saving : LiveCourseIDESaveStatus.Saved);
                return;
            }
            // Unlike the other guards, this one leaves OssHelper.LastOssURL untouched and reports
            // Unsave.
            if (AppModule.IsInLiveCourse && _closing)
            {//正在关闭中;
                TryFillLastSavedDraftUrl();
                SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Unsave);
                return;
            }
            // Set before the first await, so a second silent call that arrives during this save
            // stops at the throttle guard.
            _saving = true;
            
            // The screenshot is taken before uploading because _lastCapture is encoded and
            // uploaded after the code upload.
            if (AppModule.IsInLiveCourse)
            {
                //屏幕截图;
                await CaptureScreen();
            }
            
            // Paired with Stop_SW on every path that gets past this point.
            CourseProxy.Start_SW();
            if (showWait)
            {
                await UIUtil.BeginCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);

                Facade.ShowWindowAsync("PopupUpload.Morton");
            }

            // This text is compared with _lastSaveCodes and, on success, becomes the new
            // _lastSaveCodes.
            var editorCodes = await GetEditorString();

            //判断本次和上次保存的代码是否相同;
            if (editorCodes == _lastSaveCodes&& !string.IsNullOrEmpty(_cppCodeCommonInfo.draftUrl) &&
                _cppCodeCommonInfo.ideType != PythonSoftIdeType.Skulpt)
            {
                // Unchanged code that already has a draft URL skips the upload and counts as
                // saved. Skulpt projects never take this shortcut.
                _saving = false;
                CourseProxy.Stop_SW();
                if(showWait)
                {
                    // Keeps the upload popup up for a second before the success result window,
                    // which is passed 0.
                    await VeryFS.Utilities.Async.FSTask.Delay(1000);
                    Facade.SendNotification(EVT.EVENT_UPLOAD_END);
                    await Facade.ShowWindowAsync(Dravilix.Morton3D.WindowName.PopupUploadResultView, 0);
                    UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
                }
                
                SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Saved);
                TryFillLastSavedDraftUrl();
                return;
            }
            
            // Defaults to SnapShot, and only the exact string "AutoSave" switches it to AutoSave.
            var commitEventType = EventType.SnapShot;
            bool saveFailed = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(eventTypeStr))
                {
                    if (eventTypeStr == "AutoSave")
                    {//自动保存;
                        commitEventType = EventType.AutoSave;
                    }
                }

                if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt ||
                    _cppCodeCommonInfo.isFreeCreation)
                {
                    // For Skulpt and free creation, the code is first written out through
                    // SaveCodeToFile before the upload.
                    await SaveCodeToFile("");
                }
                
                if (String.IsNullOrEmpty(fileName))
                {
                    // GUID "N" format gives 32 hex digits with no dashes. LastOssURL is built in
                    // advance under /appUploads, with .zip for Skulpt and
                    // CppConstDefine.CodeSuffix otherwise.
                    fileName = Guid.NewGuid().ToString("N");
                    string suffix = CppConstDefine.CodeSuffix;
                    if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
                    {
                        suffix = ".zip";
                    }
                    OssHelper.LastOssURL = OssHelper.BuildUploadUrl("/appUploads", fileName, suffix);
                }
                
                // An empty or null result is treated as an upload failure below.
                string url = await UploadFileToServer(fileName);
                string uploadUrl = url;
                string captureUrl = String.Empty;
                if (AppModule.IsInLiveCourse)
                {
                    //监课下面进行保存;
                    var imageData = _lastCapture.EncodeToJPG();

                    // The JPEG screenshot is uploaded only in a live course, and its URL goes into
                    // the answer as the capture URL.
                    captureUrl = await _courseProxy.LearningProxy.UploadFile(".jpg", imageData, null,
                        null, "");
                }
                
                // Cleared here and again at the shared ending, so Stop_SW can run twice on paths
                // that fall through.
                _saving = false;
                CourseProxy.Stop_SW();
                HotLog.LogTrack(TAG, $"SaveAsync {commitEventType.ToString()}" + "uploadUrl:" + uploadUrl);
                if (String.IsNullOrEmpty(uploadUrl))
                {
                    //上传失败;
                    saveFailed = true;
                    // Only tracking is guarded here. If TrackError throws, Failed is sent from the
                    // catch as well.
                    try
                    {
                        if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                        {
                            _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id,
                                _courseProxy.CurQuestion.template.name,
                                (int) LiveClassErrorType.Save, "提交失败", true);
                        }
                    }
                    catch (Exception e)
                    {
                        SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Failed);
                        Debug.LogErrorFormat("SaveAsync track error {0}", e.Message);
                    }

                    // Only a save with a popup shows the failure result and returns early. A
                    // silent failure reports Failed and falls through to the shared ending below.
                    if (showWait)
                    {
                        // Only a popup-shown upload failure increments this counter. The popup
                        // block after the try resets it to 0, but this path returns before
                        // reaching it.
                        _uploadFailCount++;
                        Facade.SendNotification(EVT.EVENT_UPLOAD_END);
                        await Facade.ShowWindowAsync(Dravilix.Morton3D.WindowName.PopupUploadResultView, 1, "");
                        UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
                        SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Failed);
                        TryFillLastSavedDraftUrl();
                        return;
                    }
                    SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Failed);
                }
                else
                {
                    //保存完成;
                    _lastSaveCodes = editorCodes;//记录最近一次的编辑内容，
                    // Storing the URL here lets the next save of identical code take the shortcut
                    // above.
                    _cppCodeCommonInfo.draftUrl = uploadUrl;
                    Debug.LogFormat("tester--- url is {0} to {1}", OssHelper.LastOssURL, uploadUrl);
                    
                    
                    Debug.Log($"[46013] <color=#00dd00>保存代码完成</color>：{uploadUrl}");

                    // SaveType is 2 for popup saves and 1 for silent ones. Run clicks and the
                    // event type also go into the commit.
                    if (!_cppCodeCommonInfo.isFreeCreation)
                    {   //只有作业才会提交问答信息;
                        var projectExtendJsonString = await GetEditableData();
                        _cppCodeCommonInfo.projectExtendJson = projectExtendJsonString;
                        var answerParamBuilder = QueryCachedCommitAnswerParamBuilder();
                        answerParamBuilder.SetProjectUrl(uploadUrl)
                            .SetEditableData(projectExtendJsonString, _cppCodeCommonInfo.projectExtendJsonMD5, null)
                            .SetCaptureUrl(captureUrl)
                            .SetSaveType(showWait ? 2 : 1)
                            .SetRunTimes(runClickTimes)
                            .SetCommitEventType(commitEventType);
                        // Commits the same cached builder that the run-result handlers fill in.
                        TryCommitCurrentQuestionAnswer(answerParamBuilder);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are tracked as SaveException with the full exception text, unlike the
                // fixed message used for an empty upload URL.
                if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                {
                    _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id, _courseProxy.CurQuestion.template.name,
                        (int) LiveClassErrorType.SaveException, e.ToString(), true);
                }

                saveFailed = true;

                SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Failed);
            }
            //结果展示;
            if (showWait)
            {
                // This result block also runs after an exception, showing result view 1 for
                // failure or 0 for success. Success with showSaveSuccess false shows no result
                // window.
                _uploadFailCount = 0;
                Facade.SendNotification(EVT.EVENT_UPLOAD_END);

                if (saveFailed)
                {
                    await Facade.ShowWindowAsync(WindowName.PopupUploadResultView, 1, "");
                    UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
                }
                else if (showSaveSuccess)
                {
                    await Facade.ShowWindowAsync(WindowName.PopupUploadResultView, 0);
                    UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
                }

            }

            _saving = false;
            CourseProxy.Stop_SW();
            // Saved is reported only on success, because each failure path has already sent
            // Failed.
            if (!saveFailed)
                SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Saved);
            // After a successful free-creation save, the hash of ProjectPath + workspace and
            // defaultCodeFromServer are set to match what was just saved.
            if (_cppCodeCommonInfo.isFreeCreation && !saveFailed)
            {
                var workspaceTemp = ProjectPath + workspace;
                _workspaceHash = FileSystemOperationUtils.GetDirectoryHashString(workspaceTemp);
                defaultCodeFromServer = editorCodes;
            }
        }
        /// <summary>
        /// Runs when a program's run result passes.
        /// </summary>
        public async FSTask ClickRunResultPass()
        {
            // Share nodes, exam papers and teacher mode return before anything is counted or
            // saved.
            if (_courseProxy.IsInShareNode() || IsExamPaper() || _cppCodeCommonInfo.isTeacherMode)
            {//演示模式下，只把运行结果显示出来，并不会向服务端提交结果;
                return;
            }

            //打印提示语;
            if (_isEditHomework)
            {
                PrintToTerminal("运行通过！不要忘记点击提交作业按钮哦~");
                return;
            }

            // The as cast gives null for any other template type, so SuccessTimes grows only for
            // code questions.
            CodeQuestionTemplate codeQuestionTemplate = _courseProxy.CurQuestion?.template as CodeQuestionTemplate;
            if (codeQuestionTemplate != null) codeQuestionTemplate.SuccessTimes++;
            // Sets the "isRight" value for the current chapter and calculus id to 1, creating the
            // entry if it is missing.
            _courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(_courseProxy.LearningProxy.ChapterId, _courseProxy.LearningProxy.CurrentCalculusId, "isRight", true).value = 1;
            
            // The silent autosave runs and may commit the builder before the pass fields below are
            // set on it.
            await SaveAsync(false, "AutoSave", true, "");

            var editorCodes = await GetEditorString();
            var answerParamBuilder = QueryCachedCommitAnswerParamBuilder();
            
            answerParamBuilder.SetIsRight(1);
            answerParamBuilder.SetErrorInfo("");
            answerParamBuilder.SetRunErrorType(RunCodeErrorType.None);
            answerParamBuilder.SetCodeBlockCount(editorCodes);
            
            // Editable data is refreshed only when the project has extend JSON, and otherwise
            // cleared with empty strings.
            if (!String.IsNullOrEmpty(_cppCodeCommonInfo.projectExtendJson))
            {
                var projectExtendJsonString = await GetEditableData();
                answerParamBuilder.SetEditableData(projectExtendJsonString,
                    _cppCodeCommonInfo.projectExtendJsonMD5, null);
            }else{
                answerParamBuilder.SetEditableData("","",null);
            }

            await UIUtil.BeginCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
            
            Facade.SendNotification(EVT.EVT_PYTHON_HIDE_FILESYSTEM_TREE);
           
            SendPassSensor();
            OnCodeResultPass();
            
            ShowResultSuccess();

            // Returns input focus to the root display object after the result is shown.
            FairyGUI.Stage.inst.SetFocus(GRoot.inst.displayObject, true);
        }
        /// <summary>
        /// Handles a status notice from the running program, which passes only when statusStr is
        /// "过关".
        /// </summary>
        public async FSTask HandleMagicPythonNotice(string statusStr, string msgStr)
        {
            IL2Log.LogOnline($"HandleMagicPythonNotice->{statusStr}->{msgStr}", TAG);
            
            // A "stage.param" notice is handled by CheckSpecialMagic and goes no further.
            if (CheckSpecialMagic(statusStr, msgStr, "stage.param"))
            {
                return;
            }
            
            bool isPass = statusStr == "过关";
            int isRight = GetIsRightStatus(isPass);
            
            var answerParamBuilder = QueryCachedCommitAnswerParamBuilder();
            

            // An IsRight of -1 means unset. A builder already holding a value is only logged and
            // then overwritten.
            if (answerParamBuilder.IsRight != -1)
            {
                Debug.LogError($"[46013] 查询到已有状态的Builder: {answerParamBuilder.IsRight}");
            }

            //需要记录的类型;Py ，JS Coding ，Scratch ，GPT， Js，Cpp, Cs
            answerParamBuilder.SetIsRight(isRight);
            if (!isPass)
            {
                // A failure detail is stored as JSON such as {"step":"result","detail":msgStr}.
                var errorInfo = new LitJson.JsonData
                {
                    ["step"] = "result",
                    ["detail"] = msgStr
                };
                answerParamBuilder.SetErrorInfo(errorInfo.ToJson());
                answerParamBuilder.SetRunErrorType(RunCodeErrorType.notErrorReg);
            }
            else
            {
                answerParamBuilder.SetErrorInfo("");
                answerParamBuilder.SetRunErrorType(RunCodeErrorType.None);
            }

            if (!String.IsNullOrEmpty(_cppCodeCommonInfo.projectExtendJson))
            {
                var projectExtendJsonString = await GetEditableData();
                answerParamBuilder.SetEditableData(projectExtendJsonString,
                    _cppCodeCommonInfo.projectExtendJsonMD5, null);
            }

            // Exam papers and free creation skip the autosave.
            if (!IsExamPaper() && !_cppCodeCommonInfo.isFreeCreation)
                await SaveAsync(false, "AutoSave", true, "");

            if (_cppCodeCommonInfo.IsJsCCScratchUseOJJudgingValid)
            {
                // OJ-judged projects hand off here and return before the pass commit and terminal
                // output below.
                OnCppJsExJudgingScratchEnd(statusStr, msgStr);
                return;/*统一从OJ格式输出的，请不要使用以下处理*/
            }
            if (statusStr == "过关")
            { 
                ExcutePythonFinish();

                StopRun(false);
                await ShowPass();
                
                // The commit happens only after the pass window has been awaited, and only for a
                // pass.
                TryCommitCurrentQuestionAnswer(answerParamBuilder, true);
            }
            else if (statusStr == "没过关" || statusStr == "失败")
            {
                // Only the two failure strings print the message. Any other status ends here with
                // the builder filled but not committed.
                CombineErrorToTerminalAndErrorBox(msgStr);
            }
            
        }

        /// <summary>
        /// Only Skulpt stores the editor text under fileName and invokes the callback. For any
        /// other IDE type, the callback is never called.
        /// </summary>
        public async FSTask AddCodeToCurTab(string fileName, Action callBack)
        {
            var editorCodes = await GetEditorString();
        
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                AddCodeToMemByName(fileName, editorCodes);
                
                callBack?.Invoke();
            }
        }

    }
}

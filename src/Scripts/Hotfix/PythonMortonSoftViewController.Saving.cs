/*
 * Saves a Python coding exercise and reports run results for this controller. SaveAsync first
 * decides whether a save should run. It then uploads either the zipped Skulpt workspace or the
 * editor text through UploadFileToServer, commits an answer carrying the returned URL, and reports
 * live-course save status. RunCheckResult and HandleErrorRun act on a finished run: they mark the
 * question right, start an autosave and commit pass or fail details. The "unchanged code" shortcut
 * depends on _lastSaveCodes, _pythonComminInfo.draftUrl and OssHelper.LastOssURL left behind by
 * earlier saves, and _saving guards against overlapping saves.
 */
using System;
using System.Text;
using DG.Tweening;
using Dravilix.Morton3D.Player;
using Cysharp.Threading.Tasks;
using static Dravilix.Morton3D.Player.EventBuilder;
using LitJson;
using FairyGUI;
using Newtonsoft.Json;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;
using Scripts.Hotfix;
using Scripts.Hotfix.LiveCourseMorton;
using Scripts.Hotfix.Proxies;
using VeryFS.Creation.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 沙发2.0 Scratch功能界面
    /// </summary>
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Chooses the payload by IDE type, uploads it and returns the URL the upload reports;
        /// SaveAsync treats a null or empty result as a failed save. In both branches the uploaded
        /// bytes are also written to the disk cache under that URL.
        /// </summary>
        async FSTask<string> UploadFileToServer(string fileName)
        {
            string tmpUrl;
          
            if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                // Writing the editor contents to the workspace files must happen before zipping,
                // or the zip would hold the files as they were at the previous save.
                await SaveCodeToFile(); // 保存静态文件
                var zippedData = await PythonSoftUtil.GetZipData(ProjectPath + workspace);
                
                tmpUrl = await _courseProxy.LearningProxy.UploadFile(".zip", zippedData, null, null, fileName);
                WriteFileCacheToDisk(tmpUrl, zippedData, false);
                // Only the Skulpt branch keeps the uploaded bytes in _lastSaveZipBytes; the .py
                // branch leaves that field as it was.
                _lastSaveZipBytes = zippedData;
            }
            else
            {
                string codes = await GetEditorString();
                Debug.Log("[PythonMortonSoftViewController] codes is:" + codes);
                var byteArray = Encoding.UTF8.GetBytes(codes);
                if (byteArray == null)
                {
                    Debug.Log("byteArray is null ---------------");
                }
                tmpUrl =
                    await _courseProxy.LearningProxy.UploadFile(".py", byteArray, null, null, fileName);
                WriteFileCacheToDisk(tmpUrl, byteArray, false);
            }
            return tmpUrl;
        }
        
        /// <summary>
        /// showWait marks a save the user waits on with the upload popup, and it bypasses the
        /// running and ten-second guards. Only the exact eventTypeStr "AutoSave" changes the event
        /// type. When a fileName is passed, LastOssURL is not prebuilt and _lastSaveCodes is not
        /// set before the upload.
        /// </summary>
        public async FSTask SaveAsync(bool showWait = false, string eventTypeStr = "", bool showSaveSuccess = false, string fileName = null)
        {
            // Every early exit before _saving is set calls TryFillLastSavedDraftUrl. All of them
            // except the live-course closing branch also clear LastOssURL.
            if (IsAvatarOrPtoS && _isRunning && !showWait)
            {
                TryFillLastSavedDraftUrl();
                OssHelper.LastOssURL = "";
                return;
            }

            if (_courseProxy.IsInShareNode() || _isEditHomework)
            {
                TryFillLastSavedDraftUrl();
                OssHelper.LastOssURL = "";
                return;
            }
 
            // Throttles silent saves. With the last success at 100 s and the time now at 105 s, 5
            // < 10, so the save is skipped and Saved is reported (or Saving if one is still in
            // progress). At 111 s the save goes ahead.
            if ((_saving || Time.realtimeSinceStartup - _lastUploadSuccessTime < 10f) && !showWait)
            {
                TryFillLastSavedDraftUrl();
                OssHelper.LastOssURL = "";
                SendLiveCourseSavingStatus(_saving ? LiveCourseIDESaveStatus.Saving : LiveCourseIDESaveStatus.Saved);
                return;
            }

            // Unlike the other early exits, this branch keeps LastOssURL and reports Unsave.
            if (AppModule.IsInLiveCourse && _closing)
            {
                TryFillLastSavedDraftUrl();
                SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Unsave);
                return;
            }
        
            // _saving is set before the first await so that overlapping silent calls stop at the
            // guard above. Every return path after this point sets it back to false.
            _saving = true;
            if (AppModule.IsInLiveCourse)
            {
                // The capture happens before the upload; the live-course branch later encodes
                // _lastCapture as JPG.
                await CaptureScreen();
            }
            // Start_SW is matched by Stop_SW on each exit path that follows.
            CourseProxy.Start_SW();
            if (showWait)
            {
                await UIUtil.BeginCaptureWebView(UIUtil.CaptureSource_Code);
                this.Facade.ShowWindowAsync("PopupUpload.Morton");
            }

            string codes = await GetEditorString();

            // Skips the upload when the editor text equals the last saved text and a draft or
            // prebuilt URL already exists. Skulpt always uploads again, because its payload is the
            // zipped workspace rather than the editor text alone.
            if (codes == _lastSaveCodes
                && (!string.IsNullOrEmpty(_pythonComminInfo.draftUrl) || !string.IsNullOrEmpty(OssHelper.LastOssURL))
                && _pythonComminInfo.ideType != PythonSoftIdeType.Skulpt)
            {
                _saving = false;
                CourseProxy.Stop_SW();
                if (showWait)
                {
                    // Holds the popup for one second before showing the success result (mode 0).
                    await FSTask.Delay(1000);
                    
                    this.Facade.SendNotification("EVENT_UPLOAD_END");
                    await this.Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] {0});
                    UIUtil.EndCaptureWebView();
                }
                SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Saved);
                TryFillLastSavedDraftUrl();
                return;
            }
            // SnapShot is the default; only eventTypeStr "AutoSave" switches it.
            var commitEventType = EventBuilder.EventType.SnapShot;
            try
            {
                if (!string.IsNullOrWhiteSpace(eventTypeStr))
                {
                    if (eventTypeStr == "AutoSave")
                    {
                        commitEventType = EventBuilder.EventType.AutoSave;
                    }
                }

                if (string.IsNullOrEmpty(fileName))
                {
                    // The "N" format gives 32 hex digits with no hyphens.
                    fileName = Guid.NewGuid().ToString("N");
                        
                    var ext = ".py";
                    if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
                    {
                        ext = ".zip";
                    }
                    // Prebuilds the expected upload URL so LastOssURL is non-empty while the
                    // upload runs, and records the codes before the upload. The empty-URL and
                    // exception paths reset _lastSaveCodes to "".
                    OssHelper.LastOssURL =
                        OssHelper.BuildUploadUrl("/appUploads", fileName, ext);
                    
                    _lastSaveCodes = codes;
                }
                var url = await UploadFileToServer(fileName);
                
                // Replaces the prebuilt URL with the returned one, even when the returned URL is
                // empty.
                OssHelper.LastOssURL = url;
                var captureUrl = string.Empty;
                if (AppModule.IsInLiveCourse)
                {
                    // Live-course saves also upload the screenshot as a JPG with an empty file
                    // name; its URL goes into the committed answer.
                    captureUrl = await _courseProxy.LearningProxy.UploadFile(".jpg", _lastCapture.EncodeToJPG(),
                        null, null, "");
                }
                _saving = false;
                CourseProxy.Stop_SW();
                HotLog.LogTrack(TAG, $"SaveAsync {commitEventType.ToString()}" + "uploadUrl:" + url);
                if (string.IsNullOrEmpty(url))
                {
                    _lastSaveCodes = "";
                    try
                    {
                        // Error 2003 is tracked only outside debug mode and only when a current
                        // question exists.
                        if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                        {
                            _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id,
                                _courseProxy.CurQuestion.template.name, 2003, "提交失败");
                        }
                    }
                    catch (Exception recordException)
                    {
                        SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Failed);
                        Debug.LogErrorFormat("SaveAsync track error {0}", recordException.Message);
                    }
                                   
                    // A failed upload returns here, so the shared success path below, which
                    // resets _uploadFailCount and the workspace hash, never runs.
                    if (showWait)
                    {
                        await ShowUploadFailedAsync();
                        TryFillLastSavedDraftUrl();
                    } 
                    SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Failed);
                    return;
                }
                else
                {
                    _lastSaveCodes = codes;
                    _pythonComminInfo.draftUrl = url;
                    Debug.Log("[46013] <color=#00dd00>保存代码完成</color>：" + url);
                    // Free-creation projects keep the draft URL but commit no answer.
                    if (_pythonComminInfo.isFreeCreation == false)
                    {
                        // 获取工程json存数据库
                        var projectExtendJson = await GetEditableData();
                        _pythonComminInfo.projectExtendJson = projectExtendJson;
                        
                        // Report Commit Answer
                        AnswerBuildParam.Builder paramBuilder = QueryCachedCommitAnswerParamBuilder(true);
                        // Save type is 2 for a save the user waited on and 1 for a silent one; the
                        // run-click count and the event type travel with the answer.
                        paramBuilder.SetProjectUrl(url).SetEditableData(projectExtendJson, _pythonComminInfo.projectExtendJsonMD5)
                            .SetCaptureUrl(captureUrl)
                            .SetSaveType(showWait ? 2 : 1).SetRunTimes(runClickTimes)
                            .SetCommitEventType(commitEventType);
                        TryCommitCurrentQuestionAnswer(paramBuilder, true);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the upload or the commit lands here and is tracked as error
                // 2007 with the full exception text.
                if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                {
                    _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id,
                        _courseProxy.CurQuestion.template.name, 2007, e.ToString());
                }
                SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Failed);
                _saving = false;
                CourseProxy.Stop_SW();
                if (showWait)
                {
                    await ShowUploadFailedAsync();
                }

                // Nothing was uploaded: the prebuilt URL and saved codes are cleared, as for an
                // empty URL, so the next save is not skipped as unchanged.
                _lastSaveCodes = "";
                OssHelper.LastOssURL = "";
                TryFillLastSavedDraftUrl();
                return;
            }

            if (showWait)
            {
                // A successful save the user waited on resets the failure count. The result popup
                // appears only when showSaveSuccess is also true.
                _uploadFailCount = 0;
                this.Facade.SendNotification("EVENT_UPLOAD_END");
                if (showSaveSuccess)
                {
                    await this.Facade.ShowWindowAsync("PopupUploadResult.Morton",
                        new System.Object[] {0});
                    UIUtil.EndCaptureWebView();
                }
            }
            
            _saving = false;
            CourseProxy.Stop_SW();
            SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Saved);
            
            // The workspace hash is recomputed after every save that gets this far.
            var soSwPath = ProjectPath + workspace;
            _workspaceHash = FileSystemOperationUtils.GetDirectoryHashString(soSwPath);
        }

        /// <summary>
        /// A save the user waited on that failed: counts the failure, ends the upload wait and
        /// shows the failure result (mode 1).
        /// </summary>
        private async FSTask ShowUploadFailedAsync()
        {
            _uploadFailCount++;
            this.Facade.SendNotification("EVENT_UPLOAD_END");
            await this.Facade.ShowWindowAsync("PopupUploadResult.Morton",
                new System.Object[] {1, ""});
            UIUtil.EndCaptureWebView();
        }

        /// <summary>
        /// Runs only outside share nodes and exam papers and when not in teacher mode. Homework
        /// editing only prints a reminder and does not mark or save anything.
        /// </summary>
        private async FSTask RunCheckResult()
        {
            if (!(_courseProxy.IsInShareNode() || IsExamPaper()) && !this._pythonComminInfo.isTeacherMode)
            {
                if (_isEditHomework)
                {
                    PrintToTerminal("运行通过！不要忘记点击提交作业按钮哦~");
                }
                else
                {
                    
                    var tmpTemplate = _courseProxy.CurQuestion?.template;
                    
                    if (tmpTemplate is CodeQuestionTemplate codeTemplate)
                    {
                        // SuccessTimes is counted only for CodeQuestionTemplate questions.
                        codeTemplate.SuccessTimes++;
                    }
                    
                    // Stores isRight = 1 for the current chapter and calculus id, creating the
                    // value if it is missing.
                    _courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(
                        _courseProxy.LearningProxy.ChapterId,
                        _courseProxy.LearningProxy.CurrentCalculusId,
                        "isRight",
                        true).value = 1;
                    
                    if (_pythonComminInfo.ideType == PythonSoftIdeType.Normal || _pythonComminInfo.ideType == PythonSoftIdeType.Skulpt || _pythonComminInfo.ideType == PythonSoftIdeType.Avatar)
                    {
                        // The save is not awaited, so the success UI continues while it uploads.
                        // Because showWait is false, showSaveSuccess has no effect here, and the
                        // save is still subject to the running and ten-second guards.
                        SaveAsync(false, "AutoSave", true);
                    }
                    
                    await UIUtil.BeginCaptureWebView(UIUtil.CaptureSource_Code);
                    
                    Facade.SendNotification("EVT_PYTHON_HIDE_FILESYSTEM_TREE");
                    SendPassSensor();
                    ShowResultSuccess();

                    // 强制解除输入框的占用
                    FairyGUI.Stage.inst.SetFocus(GRoot.inst.displayObject, true);
                }
            }
        }
        
        

        /// <summary>
        /// statusStr "过关" counts as a pass and "没过关" as a fail. Any other status still commits an
        /// answer, but it neither stops the run nor writes to the terminal.
        /// </summary>
        async FSTask HandleErrorRun(string statusStr, string msgStr)
        {
            Debug.Log("<color=#ffff00>[46013][RESULT] PythonSoft代码执行结果：" + statusStr + " " + msgStr + "</color>");
            var ret = statusStr == "过关";
            var isRight = GetIsRightStatus(ret);
            // Report Commit Answer
            AnswerBuildParam.Builder paramBuilder = QueryCachedCommitAnswerParamBuilder(true);
            // IsRight -1 means the cached builder has no result yet. An existing value is only
            // logged, and then it is overwritten.
            if (paramBuilder.IsRight != -1)
            {
                Debug.LogError($"[46013] 查询到已有状态的Builder: {paramBuilder.IsRight}");
            }
            paramBuilder.SetIsRight(isRight);
            paramBuilder.SetSaveType(1);
            // A non-pass attaches error info as JSON of the form
            // {"step":"result","detail":msgStr}.
            if (!ret)
            {
                JsonData sfData = new JsonData();
                sfData["step"] = "result";
                sfData["detail"] = msgStr;
                paramBuilder.SetErrorInfo(sfData.ToJson());
                paramBuilder.SetRunErrorType(RunCodeErrorType.notErrorReg);
            }
           
            
            // Editable data is refreshed only when an earlier save has already stored
            // projectExtendJson.
            if (!string.IsNullOrEmpty(_pythonComminInfo.projectExtendJson))
            {
                var projectExtendJson = await GetEditableData();
                paramBuilder.SetEditableData(projectExtendJson,_pythonComminInfo.projectExtendJsonMD5);
            }
            
            if (statusStr == "过关")
            {
                var codes = await GetEditorString();
                // On a pass, the line count of the editor text is reported as the code block
                // count.
                var lineCount = PythonSoftUtil.GetStringLineCount(codes);
                paramBuilder.SetCodeBlockCount(lineCount);
            }
            
            TryCommitCurrentQuestionAnswer(paramBuilder, true);
            
            if (statusStr == "过关")
            {
                StopRun(false);
                await ShowPass();
            } else if (statusStr == "没过关")
            {
                CombineErrorToTerminalAndErrorBox(msgStr);
            }
          
        }
    }
}

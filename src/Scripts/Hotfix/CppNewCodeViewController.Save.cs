/*
 * Uploads the code editor's content as a draft and commits the result as the current question's
 * answer. The public SaveAsync hands off to the protected overload, which runs a chain of early
 * exits, skips the upload when the text has not changed, and otherwise uploads through
 * UploadFileToServer. On success it optionally uploads a screenshot and commits an answer builder.
 * GetSaveableData builds the upload payload: a zip of the workspace for Skulpt projects, or
 * otherwise the editor text as UTF-8. Calls share _saving, _lastSaveCodes, _uploadFailCount and
 * OssHelper.LastOssURL, which decide whether a later call uploads, short-circuits or is throttled.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Dravilix.Morton3D.Player.EventBuilder;
using Action = System.Action;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using Scripts.Hotfix.LiveCourseMorton;
using UnityEngine.Events;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using IEnumerator = System.Collections.IEnumerator;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// For Skulpt, the code is first written to file, the project workspace is zipped, uploaded
        /// as ".zip" and then cached to disk together with the returned result. Other IDE types
        /// upload the editor text, and there the disk cache is written before the upload result is
        /// known.
        /// </summary>
        private async FSTask<string> GetSaveableData(string fileName)
        {
            string data = string.Empty;

            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                await SaveCodeToFile("");
                byte[] zipData = await PythonSoftUtil.GetZipData(ProjectPath + workspace);
                byte[] zipByte = zipData;
                zipData = null;
                data = await _courseProxy.LearningProxy.UploadFile(".zip", zipByte, fileName: fileName);
                PythonSoftUtil.WriteFileCacheToDisk(CppNewConstDefine.CppNewCachePath, data, zipByte);
                zipByte = null;
                return data;
            }
            else
            {
                string bodyString = await GetEditorString();
                // A null or empty editor string becomes a single space, so the upload is never
                // zero bytes: "" becomes " ", which encodes to one byte.
                bodyString = String.IsNullOrEmpty(bodyString) ? " " : bodyString;
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(bodyString);
                PythonSoftUtil.WriteFileCacheToDisk(CppNewConstDefine.CppNewCachePath, data, byteArray);
                data = await _courseProxy.LearningProxy.UploadFile(CppNewConstDefine.CodeSuffix, byteArray, fileName: fileName);
                bodyString = null;
                byteArray = null;
                return data;
            }
        }

        /// <summary>
        /// 供 外部模块 调用的 保存接口
        /// </summary>
        /// <returns></returns>
        public async FSTask SaveAsync()
        {
            // Runs without the wait window, with no event type (so SnapShot) and with an empty
            // file name, so a fresh name is generated.
            await SaveAsync(false, null, true);
        }

        protected override async FSTask SaveAsync(bool showWait = false, string eventTypeStr = null, bool showSaveSuccess = false,
            string fileName = "")
        {
            OnCCDebugSyncBreakPoints();
            // While a PtoS program is running, only a waited save goes ahead.
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.PtoS && _isRunning && !showWait)
            {
                TryFillLastSavedDraftUrl();
                OssHelper.LastOssURL = "";
                return;
            }

            if (_courseProxy.IsInShareNode() || _isEditHomework)
            {
                // 分享节点和审查模式禁止上传
                TryFillLastSavedDraftUrl();
                OssHelper.LastOssURL = "";
                return;
            }

            // Throttles non-waited saves: if the last successful upload was at 100 s and now is
            // 105 s, 5 < 10, so the call returns and reports Saved (or Saving while one is in
            // flight). A waited save ignores both conditions.
            if ((_saving || Time.realtimeSinceStartup - _lastUploadSuccessTime < 10f) && !showWait)
            {
                TryFillLastSavedDraftUrl();
                OssHelper.LastOssURL = "";
                SendLiveCourseSavingStatus(_saving
                    ? LiveCourseIDESaveStatus.Saving
                    : LiveCourseIDESaveStatus.Saved);
                //正在保存或刚保存过，强求无效
                return;
            }

            // Unlike the earlier exits, this one leaves OssHelper.LastOssURL as it is and reports
            // Unsave.
            if (VeryFS.Framework.App.AppModule.IsInLiveCourse && this._closing)
            {
                TryFillLastSavedDraftUrl();
                SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Unsave);
                return;
            }

            // Set before the first await, so an overlapping non-waited call takes the throttle
            // exit above.
            _saving = true;
            if (VeryFS.Framework.App.AppModule.IsInLiveCourse)
            {
                await CaptureScreen();
            }

            CourseProxy.Start_SW();
            if (showWait)
            {
                //显示等待界面
                await UIUtil.BeginCaptureWebView(WEBVIEW_UPLOAD_CONTEXT, true, true);
                Facade.ShowWindowAsync("PopupUpload.Morton");
            }

            string uploadingStr = await GetEditorString();
            // Unchanged text with a known draft or upload URL means nothing new to upload. Skulpt
            // saves skip this check because their payload is the zipped workspace, not just the
            // editor text.
            if (uploadingStr == _lastSaveCodes &&
                (!string.IsNullOrEmpty(_cppCodeCommonInfo.draftUrl) || !string.IsNullOrEmpty(OssHelper.LastOssURL)) &&
                _cppCodeCommonInfo.ideType != PythonSoftIdeType.Skulpt)
            {
                _saving = false;
                CourseProxy.Stop_SW();
                if (showWait)
                {
                    // The waited path still shows the success result, after a one-second delay.
                    await FSTask.Delay(1000);
                    Facade.SendNotification("EVENT_UPLOAD_END");
                    await Facade.ShowWindowAsync("PopupUploadResult.Morton", 0);
                    UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
                }

                SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Saved);
                TryFillLastSavedDraftUrl();
                return;
            }

            // Only the exact string "AutoSave" changes the event type. Any other value keeps
            // SnapShot.
            var eventType = Dravilix.Morton3D.Player.EventBuilder.EventType.SnapShot;
            try
            {
                if (!string.IsNullOrWhiteSpace(eventTypeStr))
                {
                    if (eventTypeStr == "AutoSave")
                    {
                        eventType = Dravilix.Morton3D.Player.EventBuilder.EventType.AutoSave;
                    }
                }

                // With no caller-supplied name, a GUID in "N" format (32 hex digits, no hyphens)
                // is used. LastOssURL is pre-built from "/appUploads", that name and the suffix,
                // and is then overwritten by the real upload result.
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = Guid.NewGuid().ToString("N"); //这样可以方便测试的时候清空oss
                    string codeSuffix = CppNewConstDefine.CodeSuffix;
                    if (this._cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
                    {
                        codeSuffix = ".zip";
                    }

                    OssHelper.LastOssURL = OssHelper.BuildUploadUrl("/appUploads", fileName, codeSuffix);
                    _lastSaveCodes = uploadingStr;
                }

                string uploadUrl = await UploadFileToServer(fileName);
                OssHelper.LastOssURL = uploadUrl;
                string captureUrl = string.Empty;
                if (VeryFS.Framework.App.AppModule.IsInLiveCourse)
                {
                    // Uploads the frame captured by CaptureScreen earlier in this call as a JPEG.
                    // captureUrl stays empty outside a live course.
                    captureUrl = await _courseProxy.LearningProxy.UploadFile(".jpg",
                        _lastCapture.EncodeToJPG());
                }

                _saving = false;
                CourseProxy.Stop_SW();
                HotLog.LogTrack(TAG, "SaveAsync " + eventType.ToString() + "uploadUrl:" + uploadUrl);
                // An empty URL means the upload failed. Clearing _lastSaveCodes keeps the next
                // save with the same text from short-circuiting.
                if (string.IsNullOrEmpty(uploadUrl))
                {
                    _lastSaveCodes = "";
                    //上传失败需要追踪错误
                    try
                    {
                        // Error 2003 is tracked only outside debug mode and when a current
                        // question exists. If tracking throws, Failed is reported here and again
                        // below.
                        if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                        {
                            _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id,
                                _courseProxy.CurQuestion.template.name, 2003,
                                "提交失败", true);
                        }
                    }
                    catch (Exception e)
                    {
                        SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Failed);
                        Debug.LogErrorFormat("SaveAsync track error {0}", e.Message);
                    }

                    // Only a save with the wait window counts the failure and shows the failure
                    // result (mode 1). Either way the live course is told the save failed.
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
                    // The URL becomes the draft URL, so a later save of the same text takes the
                    // unchanged-content exit.
                    _lastSaveCodes = uploadingStr;
                    _cppCodeCommonInfo.draftUrl = uploadUrl;
                    Debug.LogFormat("tester--- url is {0} to {1}", OssHelper.LastOssURL, uploadUrl);
                    Debug.Log("[46013] <color=#00dd00>保存代码完成</color>：" + uploadUrl);
                    var editableData = await GetEditableData();
                    _cppCodeCommonInfo.projectExtendJson = editableData;
                    var builder = QueryCachedCommitAnswerParamBuilder(true);
                    // ErrorInfo holds the last run's error, so an empty one gives 2 and any text
                    // gives 0.
                    var return_code = string.IsNullOrEmpty(_cppCodeCommonInfo.cppCodeRunInfo.ErrorInfo) ? 2 : 0;
                    // Save type is 2 for a save the user waited on and 1 otherwise.
                    builder
                        .SetProjectUrl(uploadUrl)
                        .SetEditableData(editableData, _cppCodeCommonInfo.projectExtendJsonMD5, _cppCodeCommonInfo)
                        .SetCaptureUrl(captureUrl)
                        .SetSaveType(showWait ? 2 : 1)
                        .SetRunTimes(runClickTimes)
                        .SetCommitEventType(eventType)
                        .SetIsRight(return_code) //数据上报adc
                        ;

                    TryCommitCurrentQuestionAnswer(builder, false, false);
                }
            }
            catch (Exception e)
            {
                // Any exception from the upload or commit steps is tracked as error 2007 with the
                // full exception text, under the same debug and question conditions as above.
                if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                {
                    _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id,
                        _courseProxy.CurQuestion.template.name, 2007, e.ToString(),
                        true);
                }

                SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Failed);
                _saving = false;
                CourseProxy.Stop_SW();
                if (showWait)
                {
                    await ShowUploadFailedAsync();
                }

                TryFillLastSavedDraftUrl();
                return;
            }

            if (showWait)
            {
                // This tail runs only when no exception was thrown, and the result window
                // shows mode 0.
                _uploadFailCount = 0;
                Facade.SendNotification("EVENT_UPLOAD_END");
                await Facade.ShowWindowAsync("PopupUploadResult.Morton", 0);
                UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
            }

            // Reached only after a non-empty upload URL, because the failure branch and the catch
            // both return earlier.
            _saving = false;
            CourseProxy.Stop_SW();
            SendLiveCourseSavingStatus(LiveCourseIDESaveStatus.Saved);
        }

        /// <summary>
        /// A save the user waited on that failed: counts the failure, ends the upload wait and
        /// shows the failure result (mode 1).
        /// </summary>
        private async FSTask ShowUploadFailedAsync()
        {
            // A waited successful save resets this to zero, so it counts waited failures since the
            // last waited success.
            _uploadFailCount++;
            Facade.SendNotification("EVENT_UPLOAD_END");
            await Facade.ShowWindowAsync("PopupUploadResult.Morton", 1, "");
            UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
        }
    }
}

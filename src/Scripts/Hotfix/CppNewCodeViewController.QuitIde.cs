/*
 * Leaves the C++ coding IDE for the current question and reports how the question ended. QuitIDE
 * handles several cases without saving: Exit and NextTask, teacher mode, share nodes, viewing
 * homework, free creation and exam analysis. Otherwise it reads the editor text and uploads it
 * through UploadFileToServer when needed, commits the answer, shows upload popups and finishes the
 * question. SendQuestionFinishMsg turns a FinishType into a state string, sends it as a tracking
 * event along with OssHelper.LastOssURL, and tells the course proxy to finish. The methods share
 * _closing, _saving, _lastSaveCodes, _uploadFailCount, _leaveCourse, _nextSceneId and
 * OssHelper.LastOssURL.
 */
using BestHTTP;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using System;
using System.Collections.Generic;
using System.Net.Http;
using CSharpMath.SkiaSharp;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Hetu.IDE;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Debug = IL2Log;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Sets _hasFinishedQuestion before doing any work, so a second call for the same
        /// controller returns without sending another event.
        /// </summary>
        private async FSTask SendQuestionFinishMsg(FinishType finishType)
        {
            if (_hasFinishedQuestion)
                return;

            _hasFinishedQuestion = true;

            Facade.SendNotification("CLOSE_JUMP_WINDOW");
            Facade.SendNotification("CLOSE_IM_VIEW");

            // Any FinishType without a case below, such as Normal or NextTask, keeps the default
            // "pass".
            var state = "pass";

            switch (finishType)
            {
                case FinishType.FinishType_Exit:
                    state = "exit";
                    break;
                case FinishType.FinishType_Switch:
                    state = "switch";
                    break;
                case FinishType.FinishType_Pass:
                {
                    state = "pass";
                    // A passed homework question is reported as "submit", the same state as
                    // FinishType_Submit.
                    if (_isHomework) state = "submit";
                }
                    break;
                case FinishType.FinishType_Skip:
                    state = "jump";
                    break;
                case FinishType.FinishType_ErrPass:
                    state = "err_pass";
                    break;
                case FinishType.FinishType_Submit:
                    state = "submit";
                    break;
            }

            // If nothing was uploaded in this session, the event reports the stored draft URL
            // instead.
            if (string.IsNullOrEmpty(OssHelper.LastOssURL))
            {
                OssHelper.LastOssURL = _cppCodeCommonInfo.draftUrl;
            }

            _courseProxy.LearningProxy.TrackMortonCodeStateEvent(state,
                _isHomework, _isRight > 0, "",
                OssHelper.LastOssURL, "coding_morton_cpp_state");
            // Cleared after tracking so the next event does not report this upload's URL.
            OssHelper.LastOssURL = "";
            // The argument is true only for Exit and Switch; every other finish type passes false.
            _courseProxy.FinishQuestion(finishType == FinishType.FinishType_Exit ||
                                        finishType == FinishType.FinishType_Switch);
        }

        /// <summary>
        /// Leaves the IDE. Depending on the mode and exit action, it may save and upload the code,
        /// commit the answer, show the upload popups and finish the question. Exit and NextTask
        /// (the complete button, the homework box's commitHomework) only finish the question.
        /// </summary>
        public override async FSTask QuitIDE(ScratchExitAction backAction, bool isSkip = false, bool retry = false)
        {
            // These two actions save and upload nothing and return before the confirm check below.
            if (backAction == ScratchExitAction.Exit || backAction == ScratchExitAction.NextTask)
            {
                HideToolTip();
                FinishQuestion(backAction == ScratchExitAction.Exit ? FinishType.Normal : FinishType.NextTask).Forget();
                return;
            }
            // While the code runs the learner is asked first; a confirm re-enters with the same
            // action.
            if (CheckConfirmClose(() => QuitIDE(backAction, isSkip, retry)))
                return;

            HideToolTip();
            Debug.LogOnline("QuitIDE", TAG);
            OnCCDebugSyncBreakPoints();
            StopCommitBtnAnim();

            // The question template is told the question is ending before the browser state and
            // alpha change.
            _courseProxy.CurQuestion?.template?.OnQuestionWillFinish();
            HandleBrowserState(true);

            if (_courseProxy.IsInShareNode())
            {
                SetBrowserShowAlpha(false);
            }

            // Teacher mode saves nothing: it hides the message box, closes the IM view, navigates
            // back and hides the controller.
            if (_cppCodeCommonInfo.isTeacherMode)
            {
                if (msgbox != null)
                {
                    msgbox.visible = false;
                }

                DestroySpine();

                Facade.SendNotification("CLOSE_IM_VIEW");

                VeryFacade.Instance.NavigateBack();
                Hide();
                CourseProxy.Stop_SW();
                return;
            }

            // Re-entry guard. Once _closing is set, later calls return here until the commit or
            // failure path resets it. A shown message box blocks the call unless it is a skip, and
            // a shown reward always blocks it.
            if (_closing || (_hasMsgBoxShown && !isSkip) || _hasShownReward)
                return;

            if (_courseProxy.IsInShareNode())
            {
                _closing = true;
                // Priority: leaving the course gives Exit, then a positive _nextSceneId gives
                // Switch, then isSkip gives Skip, otherwise ErrPass. For example, _leaveCourse
                // false, _nextSceneId 5 and isSkip true give Switch.
                var finishTypeShareNode =
                    (_leaveCourse ? FinishType.FinishType_Exit :
                        _nextSceneId > 0 ? FinishType.FinishType_Switch :
                        isSkip ? FinishType.FinishType_Skip : FinishType.FinishType_ErrPass);
                await FinishQuestion(finishTypeShareNode);
                return;
            }

            if (backAction == ScratchExitAction.BackFromViewHomework)
            {
                _closing = true;
                await FinishQuestion(FinishType.FinishType_Exit);
                return;
            }

            // Both flags are set before the long awaited steps. Only the commit and upload-failure
            // branches reset them; the other paths return with them still set.
            _closing = true;
            _saving = true;
            if (!_cppCodeCommonInfo.isFreeCreation)
            {
                // Free creation skips the screen capture but still starts the stopwatch and the
                // web view capture.
                await CaptureScreen();
            }

            CourseProxy.Start_SW();
            await UIUtil.BeginCaptureWebView("PopupUpload.Morton");

            var finishType =
                (_leaveCourse ? FinishType.FinishType_Exit :
                    _nextSceneId > 0 ? FinishType.FinishType_Switch :
                    isSkip ? FinishType.FinishType_Skip : FinishType.FinishType_ErrPass);

            // Free creation navigates back without uploading or committing the editor text.
            if (backAction == ScratchExitAction.BackFromFreeCreation)
            {
                if (msgbox != null)
                {
                    msgbox.visible = false;
                }

                DestroySpine();

                Facade.SendNotification("CLOSE_IM_VIEW");
                VeryFacade.Instance.NavigateBack();
                Hide();
                CourseProxy.Stop_SW();
                return;
            }

            // In exam analysis mode the question is finished directly. Otherwise, for exams,
            // FinishHomework becomes FinishQuestion so the commit path below runs instead of the
            // homework save.
            if (IsExamPaper())
            {
                if (_appProxy.isExamAnalyzeMode)
                {
                    await FinishQuestion(finishType);
                    return;
                }

                if (backAction == ScratchExitAction.FinishHomework)
                    backAction = ScratchExitAction.FinishQuestion;
            }

            // A skip shows a hint and a 3-2-1 countdown, about four seconds in all, before marking
            // the question as skipped. That overrides the finish type chosen above.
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

            Stage.inst.SetFocus(GRoot.inst.displayObject, true);
            var editorData = await GetEditorString();
            string codeStr = editorData;
            var isGolden = IsGoldRewardUnit();

            // Homework hands saving to SaveHomeworkByType after showing the upload popup; nothing
            // is uploaded or committed in this method.
            if (backAction == ScratchExitAction.FinishHomework)
            {
                EnsureSetSubmitBtnSaving(true);
                Facade.ShowWindowAsync("PopupUpload.Morton", new object[] {!isGolden}, !isGolden);
                SaveHomeworkByType(EventBuilder.EventType.None, _isEditHomework);
                CourseProxy.Stop_SW();
                return;
            }

            // Save type 3 is a normal save and 5 is a skip; the commit paths recompute it the same
            // way.
            var saveType = 3;
            if (isSkip)
                saveType = 5;

            string edit_url = null;
            bool hasSaveEdit = false;
            bool needUpload = false;
            bool isExamPaper = false;
            if (IsExamPaper())
                isExamPaper = true;

            try
            {
                // An upload happens when the code changed since the last save, for Skulpt, or for
                // exam papers. Otherwise the stored draft URL is reused. For example, unchanged
                // C++ code on a non-exam question sets edit_url to draftUrl and leaves needUpload
                // false.
                if (codeStr != _lastSaveCodes || _cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt || isExamPaper)
                {
                    needUpload = true;
                    // Skips and OJ finishes upload without the popup. hasSaveEdit records whether
                    // it was shown, so the result popup appears later only in that case.
                    if (!(isSkip || backAction == ScratchExitAction.FinishOJQuesetion))
                    {
                        EnsureSetSubmitBtnSaving(true);
                        Facade.ShowWindowAsync("PopupUpload.Morton", new object[] {!isGolden}, !isGolden);
                        hasSaveEdit = true;
                        await FSTask.Delay(1000);
                    }

                    // The "N" format gives 32 hex digits without hyphens. The same guid names the
                    // uploaded file and the URL stored in LastOssURL, with ".zip" for Skulpt.
                    var guid = Guid.NewGuid().ToString("N");
                    var fileType = CppNewConstDefine.CodeSuffix;
                    if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
                    {
                        fileType = ".zip";
                    }
                    // LastOssURL is set before the upload, so SendQuestionFinishMsg reports this
                    // URL even if the upload then fails.
                    OssHelper.LastOssURL = OssHelper.BuildUploadUrl("/appUploads", guid, fileType);
                    edit_url = await UploadFileToServer(guid);
                }
                else
                {
                    edit_url = _cppCodeCommonInfo.draftUrl;
                }
            }
            catch (Exception e)
            {
                // The exception is only logged. edit_url stays null, so a needed upload goes to
                // the failure branch unless the call is a skip, or in debug.
                UnityEngine.Debug.LogErrorFormat("alex--- call learning proxy upload file has e {0}", e.Message);
            }

            // FinishQuestion reports success and re-enables closing before committing; the success
            // box's countdown finishes the question. If the URL is empty, nothing is committed.
            if (backAction == ScratchExitAction.FinishQuestion && !isSkip &&
                (!string.IsNullOrEmpty(edit_url) || !needUpload || _courseProxy.IsDebug))
            {
                _closing = false;
                _saving = false;
                Facade.SendNotification("EVENT_UPLOAD_END");
                Facade.SendNotification("EVT_PYTHON_HIDE_FILESYSTEM_TREE");
                EnsureShowSubmitBtnSaveSuccess();
                ShowResultSuccess();
                // The success UI is already shown at this point. In debug, or when no upload was
                // needed but draftUrl is empty, nothing is saved or committed.
                if (string.IsNullOrEmpty(edit_url))
                    return;

                _lastSaveCodes = codeStr;
                saveType = 3;
                if (isSkip)
                    saveType = 5;

                try
                {
                    _cppCodeCommonInfo.draftUrl = edit_url;
                    string json = await GetEditableData();
                    _cppCodeCommonInfo.projectExtendJson = json;
                    // In this branch backAction is FinishQuestion, so isRight is 1.
                    var isPass = backAction == ScratchExitAction.FinishOJQuesetion ||
                                 backAction == ScratchExitAction.FinishQuestion;
                    var isRight = isPass ? 1 : 2;
                    var param1 = AnswerBuildParam.Builder.NewBuilder();
                    param1.SetProjectUrl(edit_url)
                        .SetCaptureUrl("")
                        .SetSaveType(saveType)
                        .SetRunTimes(runClickTimes)
                        .SetIsRight(isRight)
                        .SetEditableData(json, _cppCodeCommonInfo.projectExtendJsonMD5, _cppCodeCommonInfo)
                        .SetCommitEventType(backAction == ScratchExitAction.BackFromQuestion ? EventBuilder.EventType.Back : EventBuilder.EventType.CppQuestionFinished)
                        .SetCodeBlockCount(codeStr);
                    // The builder carries the uploaded URL, save type, run count, editable JSON
                    // with its MD5, and the code used for the block count.
                    TryCommitCurrentQuestionAnswer(param1);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError("_courseProxy.CurQuestion?.CommitAnswer" + e.Message);
                }

                // A successful pass through resets the failure count used to pick the popup type
                // below.
                _uploadFailCount = 0;
                Facade.SendNotification("EVENT_UPLOAD_END");
                
                if (backAction == ScratchExitAction.BackFromQuestion || backAction == ScratchExitAction.FinishOJQuesetion)
                {
                    if (hasSaveEdit)
                    {
                        await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] {0}, true);
                    }

                    await FinishQuestion(finishType);
                }
                else if (isSkip || IsExamPaper())
                {
                    await FinishQuestion(finishType);
                }

                edit_url = null;
                CourseProxy.Stop_SW();
                return;
            }

            // This is reached when a needed upload gave no URL, the call is not a skip and debug
            // is off. The flags are reset so the learner can try again.
            if (string.IsNullOrEmpty(edit_url) && !isSkip && !_courseProxy.IsDebug && needUpload)
            {
                _closing = false;
                _saving = false;

                _uploadFailCount++;
                Facade.SendNotification("EVENT_UPLOAD_END");
                EnsureSetSubmitBtnSaving(false);

                // Type is 1 normally. From the third failure on, while leaving the course or
                // switching scenes, it is 3 for a switch and 2 for leaving. For example, a third
                // failure with _nextSceneId 7 gives 3.
                var type = (_uploadFailCount > 2 && (_leaveCourse || _nextSceneId > 0))
                    ? (_nextSceneId > 0 ? 3 : 2)
                    : 1;

                var res = await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] {type, ""}, true);
                // Result 1 retries, result 2 gives up the upload and finishes the question, and
                // any other result cancels leaving the course. Without a pending leave or switch,
                // the pending scene id is cleared to -1.
                if (_leaveCourse || _nextSceneId > 0)
                {
                    if (res == 1)
                    {
                        // The retry is not awaited. It passes the re-entry guard because _closing
                        // was reset above.
                        QuitIDE(backAction, isSkip, true);
                    }
                    else if (res == 2)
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
            else
            {
                // With no URL (a skip, or a failure in debug) nothing is committed, but the finish
                // steps below still run.
                if (!string.IsNullOrEmpty(edit_url))
                {
                    _lastSaveCodes = codeStr;
                    saveType = 3;
                    if (isSkip)
                        saveType = 5;

                    try
                    {
                        _cppCodeCommonInfo.draftUrl = edit_url;
                        string json = await GetEditableData();
                        _cppCodeCommonInfo.projectExtendJson = json;
                        var isPass = backAction == ScratchExitAction.FinishOJQuesetion ||
                                     backAction == ScratchExitAction.FinishQuestion;
                        var isRight = isPass ? 1 : 2;
                        var param1 = AnswerBuildParam.Builder.NewBuilder();
                        param1.SetProjectUrl(edit_url)
                            .SetCaptureUrl("")
                            .SetSaveType(saveType)
                            .SetRunTimes(runClickTimes)
                            .SetIsRight(isRight)
                            .SetEditableData(json, _cppCodeCommonInfo.projectExtendJsonMD5, _cppCodeCommonInfo)
                            .SetCommitEventType(backAction == ScratchExitAction.BackFromQuestion ? EventBuilder.EventType.Back : EventBuilder.EventType.CppQuestionFinished)
                            .SetCodeBlockCount(codeStr);
                        TryCommitCurrentQuestionAnswer(param1);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogError("_courseProxy.CurQuestion?.CommitAnswer" + e.Message);
                    }
                }


                _uploadFailCount = 0;
                Facade.SendNotification("EVENT_UPLOAD_END");

                // Back and OJ finishes show the result popup only if the upload popup was shown,
                // then finish. Skips and exams finish directly, and other actions leave the IDE
                // open.
                if (backAction == ScratchExitAction.BackFromQuestion || backAction == ScratchExitAction.FinishOJQuesetion)
                {
                    if (hasSaveEdit)
                    {
                        await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] {0}, true);
                    }

                    await FinishQuestion(finishType);
                }
                else if (isSkip || IsExamPaper())
                {
                    await FinishQuestion(finishType);
                }

                edit_url = null;
            }
            
            CourseProxy.Stop_SW();
        }

        /// <summary>
        /// Stores the editor text as UTF-8 bytes in PythonEditeProxy and reads back its binary
        /// form. It zips that form under CppNewConstDefine.CodeFile and uploads both the raw and
        /// zipped data under fileName. It returns the project name, or an empty string if any step
        /// throws.
        /// </summary>
        private async FSTask<string> UploadFileToServer(string fileName)
        {
            string projectName = "";

            try
            {
                // 数据类型转换 JS -> Cpp
                byte[] editeData = null;
                byte[] blocklyData = null;
                string blocklyJson = null;
                string editableJson = null;
                // EditeData is set from the current editor text before GetEditeDataBinary is
                // called on the same proxy.
                VeryFacade.Instance.GetProxy<PythonEditeProxy>().EditeData = System.Text.Encoding.UTF8.GetBytes(await GetEditorString());
                editeData = await VeryFacade.Instance.GetProxy<PythonEditeProxy>().GetEditeDataBinary();

                var buffer = ZipUtils.ZipDictionary(new Dictionary<string, byte[]>()
                {
                    [CppNewConstDefine.CodeFile] = editeData
                });

                // The Blockly data, the Blockly and editable JSON, and the webp image are all
                // passed as null.
                byte[] webpBytes = null;

                projectName = await OssHelper.UploadStudentProject("/appUploads", fileName,
                    _cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt ? ".zip" : CppNewConstDefine.CodeSuffix,
                    editeData, blocklyData, webpBytes, buffer, blocklyJson, editableJson);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("alex--- call learning proxy upload file has e {0}", e.Message);
            }

            // Callers treat an empty result as a failed upload.
            return projectName;
        }
    }

}

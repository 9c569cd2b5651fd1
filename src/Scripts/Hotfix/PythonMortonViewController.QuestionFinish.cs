/*
 * Drives the exit path of the Python code editor view. It decides how a question ends, saves and
 * uploads the edited code, commits the answer, and handles the result popups. OnFinishQuestion
 * keeps its shared state in the _closing, _saving, _leaveCourse, _nextSceneId and _uploadFailCount
 * fields, so a call made while a close is underway does nothing, and a failed upload leaves the
 * view open for another attempt. Uploaded code is remembered in _lastSaveCodes, so unchanged code
 * reuses the draft URL instead of uploading again. DoSwapTheme waits for the embedded editor to
 * confirm a theme change before restyling the native panels, and OnHardwareCompileStart reacts to
 * the choice made on the compile progress popup.
 */
using System;
using System.Text;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using FairyGUI;
using Dravilix.Morton3D.Player;
using static Dravilix.Morton3D.Player.EventBuilder;

using Scripts.Hotfix.Proxies;
using Newtonsoft.Json;

namespace Scripts.Hotfix
{
    public partial class PythonMortonViewController : ScratchMortonViewController
    {
        /// <summary>
        /// Runs only when no close is in progress, no reward has been shown, and no message box is
        /// up unless this is a skip. Branch order matters: share-node and view-homework exits
        /// return before anything is saved, free creation returns after the capture starts but
        /// before saving, and homework submission returns before the draft upload.
        /// </summary>
        async FSTask OnFinishQuestion(ScratchExitAction backAction, bool isSkip,
            bool retry)
        {
            HandleBrowserState(true);
            if (_courseProxy.IsInShareNode()){ SetBrowserShowAlpha(false);}
            if (!_closing && (!_hasMsgBoxShown || isSkip) && !_hasShownReward)
            {
                if (_courseProxy.IsInShareNode())
                {
                    _closing = true;
                    // Finish type precedence: leaving the course wins, then a pending next scene
                    // (any id above 0), then skip, else a plain return home. For example,
                    // _leaveCourse false with _nextSceneId 4 gives NextScene even when isSkip is
                    // true.
                    FinishType finishType = _leaveCourse ? FinishType.FinishQuestion :
                        _nextSceneId > 0 ? FinishType.NextScene :
                        isSkip ? FinishType.Skip : FinishType.BackFromHome;
                    await FinishQuestion(finishType);
                    return;
                }

                // 1. 如果是放弃作业
                if (backAction == ScratchExitAction.BackFromViewHomework)
                {
                    _closing = true;
                    await FinishQuestion(FinishType.FinishType_Exit);
                    return;
                }

                _closing = true;
                _saving = true;
                // Awaited before the free-creation exit, so that path also waits for the capture
                // to begin.
                await UIUtil.BeginCaptureWebView("PopupUpload.Morton", true,true);
                FinishType finish = _leaveCourse ? FinishType.FinishQuestion :
                    _nextSceneId > 0 ? FinishType.NextScene :
                    isSkip ? FinishType.Skip : FinishType.BackFromHome;

                // 2. 如果是退出自由创作
                if (backAction == ScratchExitAction.BackFromFreeCreation)
                {
                    // Leaves without saving or committing, and _closing and _saving stay true, so
                    // any further call stops at the guard above.
                    if (msgbox != null)
                    {
                        msgbox.visible = false;
                    }
                    DestroySpine();
                    Facade.SendNotification("CLOSE_IM_VIEW");
                    Window.Hide();
                    VeryFacade.Instance.NavigateBack();
                    return;
                }
            
                
                // 3. 如果是展示完成跳过 先通知返回图片
                if (isSkip)
                {
                    // Shows an opening hint and a three-second countdown, about four seconds in
                    // all. It then marks the question skipped and switches to FinishType_Skip,
                    // which replaces the type chosen above.
                    Facade.SendNotification("EVENT_SHOW_SKIP");
                    Facade.ShowHint($"即将跳过此关");
                    await FSTask.Delay(1000);
                    Facade.ShowHint($"3");
                    await FSTask.Delay(1000);
                    Facade.ShowHint($"2");
                    await FSTask.Delay(1000);
                    Facade.ShowHint($"1");
                    await FSTask.Delay(1000);
                    _courseProxy.CurQuestion.IsSkip = true;
                    finish= FinishType.FinishType_Skip;
                }

                // 4. 保存作品
                var codes = await SaveEditingFile(true);
                // The code is uploaded as UTF-8 bytes, while the string itself is kept in codes
                // for the change check and block count below.
                var content = Encoding.UTF8.GetBytes(codes);

                try
                {
                    // On low-memory devices, unused assets are released and a collection is forced
                    // before the upload. If that throws, the held captures are dropped.
                    if (DeviceInfo.LowMemoryDevice)
                    {
                        Resources.UnloadUnusedAssets(); //如果内存不够了，就在卸载一次
                        System.GC.Collect();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("alex--- upload capture fail");
                    _lastHomeworkCapture = null;
                    _lastCapture = null;
                }

                //表示是完成作业点击的完成作业
                if (backAction == ScratchExitAction.FinishHomework)
                {
                    // Homework submission goes only to object storage through the course proxy
                    // with BuildHomeworkAnswer, and skips the draft upload and answer commit
                    // below. The popup argument and its last flag are both the negation of the
                    // gold-reward check.
                    EnsureSetSubmitBtnSaving(true);
                    bool isGiftUnit = this.IsGoldRewardUnit();
                    this.Facade.ShowWindowAsync("PopupUpload.Morton", new object[] { !isGiftUnit }, !isGiftUnit);
                    _courseProxy.SubmitCustomHomeworkOnlyOSS(PythonFileExt, content, BuildHomeworkAnswer);
                    return;
                }

                // Save type is 3 for a normal save and 5 for a skip, and it is written into the
                // committed answer.
                int saveType = 3;
                if (isSkip)
                {
                    saveType = 5;
                }

                //submit
                string recordId = null;
                bool isUploadFileSucc = false;
                bool isEnableSubmit = false;
                try
                {
                    // Uploads only when the code differs from the last recorded upload; otherwise
                    // the existing draft URL is reused. In that case isEnableSubmit stays false,
                    // so an empty result cannot trigger the failure popup.
                    if (_lastSaveCodes != codes)
                    {
                        isEnableSubmit = true;
                        if (!isSkip)
                        {
                            EnsureSetSubmitBtnSaving(true);
                            bool isGiftUnit = this.IsGoldRewardUnit();
                            this.Facade.ShowWindowAsync("PopupUpload.Morton", new object[] { !isGiftUnit }, !isGiftUnit);
                            // Set as soon as the popup is shown, before UploadFile returns, and
                            // only for non-skip uploads; it later decides whether the result popup
                            // with 0 appears.
                            isUploadFileSucc = true;
                            await FSTask.Delay(1000);
                        }
                        // Any exception from the upload is logged and leaves recordId null.
                        recordId =
                            await _courseProxy.LearningProxy.UploadFile(PythonFileExt, content);
                    }
                    else
                    {
                        recordId = _courseStartInfo.draftUrl;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("alex--- call learning proxy upload file has e {0}",
                        e.Message);
                }

                // Finishing a question without a skip keeps the view open and shows success first.
                // If a record id exists, it still falls through to commit the answer.
                if (backAction == ScratchExitAction.FinishQuestion && !isSkip)
                {
                    _closing = false;
                    _saving = false;
                    this.Facade.SendNotification("EVENT_UPLOAD_END");
                    EnsureShowSubmitBtnSaveSuccess();
                    
                    ShowResultSuccess();
                    if (string.IsNullOrEmpty(recordId))
                    {
                        return;
                    }
                }
                else if (string.IsNullOrEmpty(recordId) && !isSkip && !_courseProxy.IsDebug &&
                         isEnableSubmit)
                {
                    //如果提交作品出了问题提示学生
                    _closing = false;
                    _saving = false;
                    // Failure path: the flags are reset so the user can try again, and the count
                    // of consecutive failures grows.
                    _uploadFailCount++;
                    this.Facade.SendNotification("EVENT_UPLOAD_END");
                    EnsureSetSubmitBtnSaving(false);
                    // Popup mode is 1 normally. After more than two failures while leaving, it is
                    // 2 if there is no next scene and 3 if there is; for example, a third failure
                    // with _leaveCourse true and _nextSceneId -1 gives 2.
                    int saveResult = await this.Facade.ShowWindowAsync(
                        "PopupUploadResult.Morton", new object[] { _uploadFailCount > 2 && (_leaveCourse ||
                        _nextSceneId > 0)
                            ? _nextSceneId <= 0 ? 2 : 3
                            : 1, "" }, true);

                    // Result 1 retries through QuitIDE, and 2 resets the counter and finishes with
                    // the earlier finish type, the same call in both inner branches. Any other
                    // result cancels the leave, and without a pending leave the next scene is
                    // cleared instead.
                    if (_leaveCourse || _nextSceneId > 0)
                    {
                        if (saveResult == 1)
                        {
                            QuitIDE(backAction, isSkip, true);
                        }
                        else if (saveResult == 2)
                        {
                            _uploadFailCount = 0;
                            if (backAction == ScratchExitAction.BackFromQuestion &&
                                _nextSceneId <= 0)
                            {
                                await FinishQuestion(finish);
                            }
                            else
                            {
                                await FinishQuestion(finish);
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
                    return;
                }

                if (!string.IsNullOrEmpty(recordId))
                {
                    // Remembering the code here makes the next call with unchanged code reuse this
                    // record id as the draft URL.
                    _lastSaveCodes = codes;
                    try
                    {
                        _courseStartInfo.draftUrl = recordId;
                        var cachedAnswerBuilder = QueryCachedCommitAnswerParamBuilder(true);
                        // The event type is EditCourse when returning from a question and
                        // SubmitAnswer for every other action. IsRight is fixed at 2, and the
                        // block count is derived from the code text.
                        cachedAnswerBuilder.SetProjectUrl(recordId)
                            .SetSaveType(saveType).SetIsRight(2)
                            .SetCommitEventType(backAction == ScratchExitAction.BackFromQuestion
                                ? EventBuilder.EventType.EditCourse
                                : EventBuilder.EventType.SubmitAnswer)
                            .SetCodeBlockCount(codes);
                        cachedAnswerBuilder
                            .SetRunTimes(_clickDownloadCount); //save or download   
                        var param = cachedAnswerBuilder.Build();
                        var answer = BuildAnswer(param);
                        answer.IsCompleted = true; //将完成状态提前到这一步
                        CommitAnswer(answer, param);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("_courseProxy.CurQuestion?.CommitAnswer" + e.Message);
                    }
                }

                //表示是完成题目，展示上传成功
                _uploadFailCount = 0;
                // Reached after a successful or reused upload, on a skip, or when the failure
                // popup did not apply, such as in debug mode.
                this.Facade.SendNotification("EVENT_UPLOAD_END");
                
                // Only BackFromQuestion and skip actions finish the question here; every other
                // action returns without calling FinishQuestion.
                if (backAction == ScratchExitAction.BackFromQuestion)
                {
                    if (isUploadFileSucc)
                    {
                        //只在文件上传成功是才展示删除保存失败
                        await this.Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 0 }, true);
                    }
                    await FinishQuestion(finish);
                }
                else if (isSkip)
                {
                    await FinishQuestion(finish);
                }
            }
        }

        /// <summary>
        /// Changes the editor theme inside the web view, then restyles the native panels to match.
        /// The loop polls every 100 ms until the JavaScript callback sets ret, so the mission view
        /// is rebuilt only after the editor replies. The theme button's index reads the
        /// _isDarkTheme field rather than isDark.
        /// </summary>
        async FSTask DoSwapTheme(bool isDark, bool captureWebview)
        {
            string theme = isDark ? "dark" : "light";

            bool ret = false;
            _ideBrowser?.EvaluateJavaScript($"setEditorTheme(\"{theme}\")", (data) => { ret = true; } );
            
            while (!ret) { await FSTask.Delay(100); }

            // The old mission content controller is disposed before InitMissionView builds one for
            // the new theme.
            _missionContentCtl?.Dispose();
            this.InitMissionView(isDark);

            _codeView.GetController("theme").SetSelectedPage(theme);
            _outputView.GetController("theme").SetSelectedPage(theme);
            _connectWidget?.SetTheme(theme);
            _btnTheme.GetController("theme").selectedIndex = _isDarkTheme ? 1 : 0;
            _quickInput?.SetTheme(theme);
        }
        /// <summary>
        /// Shows the compile progress popup starting at 0% and waits for the user's choice. Results
        /// 0 and 1 do nothing, 2 shows the tip again and retries the queue, and 3 stops the queue
        /// and reports a cancel.
        /// </summary>
        async void OnHardwareCompileStart()
        {
            int act = await Facade.ShowWindowAsync("PopupHardwareCompileTip.Hardware", new object[] { 0, 0,
                $"正在编译代码...{0}%", "说明：编译代码需要连接网络，请保持网络顺畅，完成前请勿操作硬件" }, true);
            switch (act)
            {
                case 0:
                    {
                        break;
                    }
                case 1:
                    {
                        break;
                    }
                case 2:
                    {
                        ShowCompileTipPop();
                        onlineCompileTaskQuene?.TryAgain();
                        break;
                    }
                case 3:
                    {
                        onlineCompileTaskQuene?.Stop();
                        if (onlineCompileTaskQuene?.GetCurrentTask() != null)
                        {
                            ChannelTask curTask = onlineCompileTaskQuene.GetCurrentTask();
                            // The cancel event is tracked only after the current task reports
                            // isFinish.
                            await FSTask.When(() => curTask.isFinish);
                            
                            // Compile and download tasks report the queue's cost time, while the
                            // transfer task reports its own; both are scaled by 1000, so 2.5
                            // becomes 2500.
                            if(onlineCompileTaskQuene?.GetCurrentTask() is ChannelOnlineCompileTask) {
                                _courseProxy?.LearningProxy?.TrackSeverCompilationCancelEvent((int)(onlineCompileTaskQuene.GetCostTime() * 1000));
                            }else if(onlineCompileTaskQuene?.GetCurrentTask() is ChannelDownloadBinTask) {
                                _courseProxy?.LearningProxy?.TrackSeverCompilationCancelEvent((int)(onlineCompileTaskQuene.GetCostTime() * 1000));
                            }else if(onlineCompileTaskQuene?.GetCurrentTask() is ChannelTransferBinTask) {
                                ChannelTask task = onlineCompileTaskQuene?.GetCurrentTask();
                                _courseProxy?.LearningProxy?.TrackHardwareDownloadCancelEvent((int)(task?.GetCostTime() * 1000));
                            }
                        }
                        break;
                    }
            }
        }
    }
}

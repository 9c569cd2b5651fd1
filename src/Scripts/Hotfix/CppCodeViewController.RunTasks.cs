/*
 * Sends C++ source to a remote judge, polls for the result and shows it in the output console, and
 * also runs per-second counters that fire duration events. OJRunCodeTask reads the editor, may
 * convert full-width punctuation, checks the code locally, saves a draft, posts the code and then
 * polls every 500 ms. It stops when a "success" result is parsed, when the poll limit runs out, or
 * when an exception occurs. JSRunCodeTask follows the same post-and-poll path for a code string
 * passed in by the caller. The duration tasks loop only while the _isRunning or _h5Running flags
 * stay set, so clearing those flags stops them.
 */
using System;
using FairyGUI;
using FairyGUI.Utils;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CPP;
using NativePlatformPlugin;
using ScratchIDE.Proxy;
using Scripts.Application;
using SkiaSharp;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// The returned string is null on every path shown. The outcome goes through runComplete
        /// instead, which gets true only after a success result has been parsed. isJsToOJMode is
        /// passed to ParseOJLocalResult, and its negation is passed as that method's second
        /// argument.
        /// </summary>
        public async FSTask<string> OJRunCodeTask(Action<bool> runComplete = null, bool isJsToOJMode = false)
        {
            if (this._ojRunOutputCom.visible == false)
            {
                this._ojRunOutputCom.visible = true;
            }

            	// Run info is reset and the state set to wait before the first await, so the
            	// console shows the waiting state while the editor is read and the code is
            	// submitted.
            	this._cppCodeCommonInfo.cppCodeRunInfo.Reset();
	this.SetOJCompileState(OJCompileRunState.wait);

            // Begins a web view capture under WEBVIEW_UPLOAD_CONTEXT; the success, local-error and
            // fall-through exits below each end it.
            await UIUtil.BeginCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
            this.ClearConsole();
            WebAPI apiRun = WebAPI.Instance;
            string text = await this.GetEditorString();

            GamePlayTemplate gamePlayTemplate = this._courseProxy.CurQuestion?.template;

            // textInEditor starts as the raw text. It changes only when the current question's
            // template is a CPPQuestionTemplate that asks for punctuation conversion, so a null
            // question or another template type leaves it unchanged.
            string textInEditor = text;
            CPPQuestionTemplate cppQuestionTemplateToTranslate = gamePlayTemplate as CPPQuestionTemplate;
            if (cppQuestionTemplateToTranslate != null)
            {
                if (cppQuestionTemplateToTranslate.needAutoTranslatePunctuation)
                {
                    textInEditor = text.ReplaceChineseSymbolCpp();
                }
            }

            // The editor is written back only when conversion changed the text, so the editor
            // shows exactly what is checked and submitted.
            if (textInEditor != text)
            {
                await this.SetEditorString(textInEditor);
            }

            // A non-null value is handled as an error message. It is sent to the terminal, error
            // box and tracking as a failed run, and the code is never posted to the judge.
            string geneSetType = this.ExtractGeneSetParam(this._cppCodeCommonInfo.CheckRegBeforePlay(textInEditor));
            if (geneSetType != null)
            {
                UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);

                // The draft is still saved when the local check fails, except for exam papers and
                // free-creation mode.
                if (! this.IsExamPaper() && !this._cppCodeCommonInfo.isFreeCreation)
                {
                    await this.SaveAsync(false, "AutoSave", true, "");
                }
             
                this.CombineErrorToTerminalAndErrorBox(geneSetType, true,false,null,true);
                // An empty LastOssURL falls back to draftUrl. It is cleared again right after the
                // report, so the next report starts from empty and falls back again.
                if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                    OssHelper.LastOssURL = this._cppCodeCommonInfo.draftUrl;
                // The duration is whole seconds since LastRunStartTime, truncated to int. A blank
                // board type is reported as "none", and the last argument tells whether the
                // hardware is connected.
                this._courseProxy.LearningProxy.TrackClassRunCodeFinish(this._isHomework, geneSetType, false, OssHelper.LastOssURL, (int)(Time.realtimeSinceStartup - this.LastRunStartTime),
                    string.IsNullOrWhiteSpace(this.cppCommonInfo.controlBoardType) ? "none" : this.cppCommonInfo.controlBoardType,HardwareManager.Instance.HardwareStatus==HardwareStatusEnum.connected);

                OssHelper.LastOssURL = "";

                runComplete?.Invoke(false);
                return null;
            }
            else
            {
                //跑代码的时候，必须先要保存目前代码内容至当前open的草稿目录中否则会丢失
                if (! this.IsExamPaper() && !this._cppCodeCommonInfo.isFreeCreation)
                {

                    // Saving before posting keeps the submitted code in the open draft folder,
                    // matching the original Chinese note above.
                    await this.SaveAsync(false, "AutoSave", true, "");
                }


                string sessionKey = "";

                // With the new judge the language is sent as "7", otherwise as "C++". The final
                // flag here is the negation of isFreeCreation.
                sessionKey = await apiRun.PostRunCodeNew(this._appProxy.UserId.ToString(), this._appProxy.UserInfo?.nickname,this._cppCodeCommonInfo.ojProblemId,
                    textInEditor, this._cppCodeCommonInfo.IsNewOJJudge? "7" : "C++", this.GetOJInputAreaValue(), true, false, 20, this._cppCodeCommonInfo.IsNewOJJudge,  !this._cppCodeCommonInfo.isFreeCreation);

                if (apiRun.errorCode == 0)
                {
                    // The session key returned by the post call is replaced by data.sessionKey
                    // when the response carries one.
                    LitJson.JsonData resultData = apiRun.requestedData["data"];
                    //如果没有携带
                    if (resultData != null && resultData.ContainsKey("sessionKey"))
                    {
                        sessionKey = resultData.ReadString("sessionKey", "");
                    }

                    int loopTime = 0;
                    // timeOutSec is a count of polls, not seconds: 120 with the new judge and 60
                    // otherwise. With the 500 ms delay, that gives at least about 60 s or 30 s of
                    // waiting. runTimeOut (60 or 30) is passed to each result request.
                    float timeOutSec = (this._cppCodeCommonInfo.IsNewOJJudge ? 120:60);
                    int runTimeOut = this._cppCodeCommonInfo.IsNewOJJudge ? 60 : 30;
                    while (loopTime < timeOutSec)
                    {
                        try
                        {
                            await FSTask.Delay(500);

                            await apiRun.GetRunCodeResultEx(sessionKey, true, false, runTimeOut, this._cppCodeCommonInfo.IsNewOJJudge);

                            if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                                OssHelper.LastOssURL = this._cppCodeCommonInfo.draftUrl;


                            if (apiRun.errorCode == 0)
                            {
                                // Only errorCode 0 together with errorMsg "success" ends the loop.
                                // Any other reply falls through to the failure report and counts
                                // as one used poll.
                                if (apiRun.errorMsg == "success")
                                {
                                    LitJson.JsonData data = apiRun.requestedData["data"];

                                    this.ParseOJLocalResult(data, !isJsToOJMode, true, 0,
                                        isJsToOJMode);
                                    UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);

                                    if (!this._cppCodeCommonInfo.isFreeCreation)
                                    {
                                        this._courseProxy.LearningProxy.TrackClassRunCodeFinish(this._isHomework, "", true, OssHelper.LastOssURL, (int)(Time.realtimeSinceStartup - this.LastRunStartTime),
                                            string.IsNullOrWhiteSpace(this.cppCommonInfo.controlBoardType) ? "none" : this.cppCommonInfo.controlBoardType,HardwareManager.Instance.HardwareStatus==HardwareStatusEnum.connected);

                                        OssHelper.LastOssURL = "";
                                    }
                                    
                                    runComplete?.Invoke(true);
                                    return null;
                                }

                            }

                            // Outside free creation, each poll that does not succeed is reported
                            // to tracking as a failed run, using the errMsg field of the reply.
                            if (!this._cppCodeCommonInfo.isFreeCreation)
                            {
                                this._courseProxy.LearningProxy.TrackClassRunCodeFinish(this._isHomework, apiRun.requestedData.ReadString("errMsg", ""), false,
                                    OssHelper.LastOssURL,(int)(Time.realtimeSinceStartup - this.LastRunStartTime),
                                    string.IsNullOrWhiteSpace(this.cppCommonInfo.controlBoardType) ? "none" : this.cppCommonInfo.controlBoardType,HardwareManager.Instance.HardwareStatus==HardwareStatusEnum.connected);

                                OssHelper.LastOssURL = "";
                            }
                            Debug.LogError("error codeinfo=" + apiRun.requestedData.ReadString("errMsg", ""));
                            loopTime++;
                        }
                        catch (Exception e)
                        {
                            // An exception ends polling at once instead of retrying; the failure
                            // is reported and the loop is left with break.
                            if (!this._cppCodeCommonInfo.isFreeCreation)
                            {
                                this._courseProxy.LearningProxy.TrackClassRunCodeFinish(this._isHomework, e.Message, false, OssHelper.LastOssURL,(int)(Time.realtimeSinceStartup - this.LastRunStartTime),
                                    string.IsNullOrWhiteSpace(this.cppCommonInfo.controlBoardType) ? "none" : this.cppCommonInfo.controlBoardType,HardwareManager.Instance.HardwareStatus==HardwareStatusEnum.connected);

                                OssHelper.LastOssURL = "";
                            }
                            runComplete?.Invoke(false);
                            Debug.LogException(e);
                            break;
                        }

                    }
                }
            } 

       
            // Reached when the post returns a nonzero errorCode, when every poll fails, or after
            // an exception breaks the loop.
            UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
            runComplete?.Invoke(false);
            return null;
        }

        /// <summary>
        /// Unlike OJRunCodeTask, this path posts the code argument under questionId, does not save
        /// a draft or report to tracking, and passes lineCount and jsEngineErrorInfo through to
        /// ParseOJLocalResult.
        /// </summary>
        private async FSTask<string> JSRunCodeTask(Action<bool> runComplete, string caoncatPreCode, string code, int lineCount = 0, bool isJsToOJMode = false, string jsEngineErrorInfo = "")
        {
            if (this._ojRunOutputCom.visible == false)
            {
                this._ojRunOutputCom.visible = true;
            }

		this.SetOJCompileState(OJCompileRunState.wait);

            await UIUtil.BeginCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
            this.ClearConsole();
            WebAPI apiRun = WebAPI.Instance;

            GamePlayTemplate gamePlayTemplate = this._courseProxy.CurQuestion?.template;
            CPPQuestionTemplate cppQuestionTemplate=gamePlayTemplate as CPPQuestionTemplate;
            if (cppQuestionTemplate!=null)
            {
                if (cppQuestionTemplate.needAutoTranslatePunctuation)
                {
                    // Only the submitted code is converted; the text placed in the editor below is
                    // not.
                    code = code.ReplaceChineseSymbolCpp();

                }
            }

            // The editor is set to caoncatPreCode, while the separately passed code is what gets
            // posted.
            await this.SetEditorString(caoncatPreCode);

            string sessionKey = "";

            // Here the final flag is the negation of IsNewOJJudge, where OJRunCodeTask passes the
            // negation of isFreeCreation; the per-run timeout argument is 0.
            sessionKey = await apiRun.PostRunCodeNew(this._appProxy.UserId.ToString(),this._appProxy.UserInfo?.nickname, this._cppCodeCommonInfo.questionId,
                code, this._cppCodeCommonInfo.IsNewOJJudge? "7" : "C++", this.GetOJInputAreaValue(), false, true, 0,this._cppCodeCommonInfo.IsNewOJJudge, !this._cppCodeCommonInfo.IsNewOJJudge);
            if (apiRun.errorCode == 0)
            {
                LitJson.JsonData resultData = apiRun.requestedData["data"];
                //如果没有携带
                if (resultData != null && resultData.ContainsKey("sessionKey"))
                {
                    sessionKey = resultData.ReadString("sessionKey", "");
                }

                int loopTime = 0;
                // The poll limit is a fixed 60, about 30 s of 500 ms delays, whichever judge is in
                // use.
                while (loopTime < 60)
                {
                    try
                    {
                        await FSTask.Delay(500);
                        await apiRun.GetRunCodeResultEx(sessionKey, false, true, 0, false);

                        if (apiRun.errorCode == 0)
                        {
                            if (apiRun.errorMsg == "success")
                            {
                                LitJson.JsonData data = apiRun.requestedData["data"];

                                this.ParseOJLocalResult(data, !isJsToOJMode, true, lineCount,isJsToOJMode, jsEngineErrorInfo);
                                UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);

                                runComplete?.Invoke(true);
                                return null;
                            }
                        }

                        Debug.LogError("error codeinfo=" + apiRun.requestedData.ReadString("errMsg", ""));
                        loopTime++;
                    }
                    catch (Exception e)
                    {
                        runComplete?.Invoke(false);
                        Debug.LogException(e);
                        break;
                    }
                }
            }

            UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
            runComplete?.Invoke(false);
            return null;
        }

  
        /// <summary>
        /// Counts seconds while _isRunning is set. The flag is checked again after each delay, so
        /// no event fires once it has been cleared. For example, a run that lasts 3.5 s fires
        /// "stage.duration" with 1, 2 and 3.
        /// </summary>
        private async FSTask EvalDurationReportTask()
        {              
            int total = 0;
            while (this._isRunning)
            {
                await FSTask.Delay(1000);
                if (this._isRunning)
                {
                    total++;
                    EventManager.FireEvent("stage.duration", total.ToString());
                    HotLog.Debug($"[CppCodeViewController] stage.duration={total}");
                }
            }
        }

        /// <summary>
        /// Same one-second counting as the stage task, but it fires "code.duration" with its own
        /// counter.
        /// </summary>
        private async FSTask CodeDurationReportTask()
        {
            int h5_total = 0;
            while (this._isRunning)
            {
                await FSTask.Delay(1000);
                if (this._isRunning)
                {
                    h5_total++;
                    EventManager.FireEvent("code.duration", h5_total.ToString());
                    HotLog.Debug($"[CppCodeViewController] code.duration={h5_total}");
                }
            }
        }

        /// <summary>
        /// Counts seconds while _h5Running is set. It stops early when the facade has no loaded
        /// RuleProxy, and a tick in which that happens fires no event.
        /// </summary>
        private async FSTask H5DurationReportTask()
        {
            int total = 0;
            while (this._h5Running)
            {
                await FSTask.Delay(1000);
                if (this._h5Running)
                {
                    total++;
                    RuleProxy ruleProxy = this.Facade?.RetrieveProxy("RuleProxy") as RuleProxy;
                    if (ruleProxy != null && ruleProxy.IsLoaded)
                    {
                        EventManager.FireEvent("h5.duration", total.ToString());
                        HotLog.Debug($"[CppCodeViewController] h5.duration={total}");
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Counts animation ticks of the queue alert rather than seconds. Each pass waits until the
        /// alert's scaleX or sortingOrder changes and counts that change as one tick for
        /// "queue.time". isOpen is a value parameter, so only hiding the queue panel or the alert
        /// ends the loop once it has started.
        /// </summary>
        private async FSTask OjQueueTimeReportTask(bool isOpen)
        {
            GComponent ojQueueCom = this._standardTerminalCom.GetChild("put_queue").asCom;
            GObject ojAlert = ojQueueCom.GetChild("alert");
            int time = 0;
            while (ojQueueCom.visible && isOpen && ojAlert.visible)
            {
                float old_scale = ojAlert.scaleX;
                float old_order = ojAlert.sortingOrder;
                // The old values are captured before waiting, so the wait ends on the first change
                // to either property.
                await FSTask.WaitWhile(() => old_scale == ojAlert.scaleX && old_order == ojAlert.sortingOrder);
                await FSTask.Yield();
                if (isOpen && ojAlert.visible)
                {
                    time++;
                    EventManager.FireEvent("queue.time", time.ToString());
                    HotLog.Debug(string.Format("[CppCodeViewController] queue.time={0}", time));
                }
                else
                {
                    break;
                }
            }
        }
    }
}

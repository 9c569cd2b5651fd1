/*
 * Runs the learner's C++ code on an online-judge service and submits it for formal judging, as two
 * async flows of the same shape. Each reads the editor text, may replace Chinese punctuation and
 * write it back, then runs a regex pre-check that can end the flow early with an error shown in
 * the terminal and error box. Otherwise it autosaves (except for exam papers and free creation),
 * asks the shared WebAPI instance for a session key, and polls with that key every 500 ms until a
 * "success" response arrives, the attempt limit is reached, or _cppCodeCommonInfo.isOJRuning is
 * cleared. The failure and timeout paths clear that flag and raise CPP_OJ_JUDGE_COMPLETE, and the
 * caller's callback receives the outcome.
 */
using Google.FlatBuffers;
using Dravilix.Morton3D.Player.CppNew;
using Hetu.IDE;
using LitJson;
using Mediapipe;
using Mediapipe.Unity;
using Scripts.Application;
using Scripts.Brush;
using Scripts.Hotfix;
using ScratchIDE.Proxy;
using SensorsAnalyticsSDK;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VeryFS;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using ZXing;
using File = System.IO.File;
using Task = System.Threading.Tasks.Task;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 文本编程C++编辑器
    /// </summary>
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// 执行一段C++代码
        /// </summary>
        /// <param name="isJsToOJMode">是否是jsOJ题目模式</param>
        public async FSTask<string> RunOJCode(Action<bool> runComplete,bool isJsToOJMode=false)
        {
            // Cancels any pending error translation or explanation before the console is cleared
            // for the new run.
            _cppNewCodeCommonTerminal.SwitchTranslateExplainMode(true);
            errorTranslateCancelToken?.Cancel();
            errorExplainCancelToken?.Cancel();
    
            // In a creative stage the terminal keeps its current state until it is set to Wait
            // further down.
            if (CodeCommonInfo.stageType != StageType.CreativeStage)
            {
                SetTerminalRunState(TerminalRunState.None);
            }
           
            _courseProxy.LearningProxy.TrackClassCppRunCode(_isHomework);
            // Incremented before the pre-check, so runs rejected by the regex check are counted as
            // well.
            runClickTimes++;
            // Set before the first await. The polling loop tests this flag on each pass, so
            // clearing it elsewhere stops the polling.
            _cppCodeCommonInfo.isOJRuning = true;
            _cppCodeCommonInfo.cppCodeRunInfo.Reset();
            ClearConsole();
            //保存当前代码
            var webAPI = WebAPI.Instance;
            string editorCode = await GetEditorString();
            // checkoutCode differs from editorCode only if the punctuation replacement below
            // changes something. The comparison after it depends on this.
            string checkoutCode = editorCode;
            //正则替换中文标点符号
            var curLevel = _courseProxy.CurQuestion?.template; //选关卡脚本之前mCurLevel是null，运行js会报错
            // With no current question or a non-C++ template, curLevel fails the pattern match and
            // the code is left as it is.
            if (curLevel is CPPNewQuestionTemplate cppquesTemplate){
                if(cppquesTemplate.needAutoTranslatePunctuation){
                    checkoutCode=IL2CppUtility.ReplaceChineseSymbolCpp(editorCode);
                }
            }

        
            // The editor is rewritten only when the replacement changed the text. SubmissionCode
            // rewrites it every time.
            if (checkoutCode != editorCode)
            {
                await SetEditorString(checkoutCode);
            }
            // A non-empty result is the message for a failed pre-run regex check. Null or empty
            // means the run goes ahead.
            string runChekStr = _cppCodeCommonInfo.CheckRegBeforePlay(checkoutCode);

            if (!string.IsNullOrEmpty(runChekStr))
            {
                // Autosave is skipped for exam papers and in free creation.
                if (!IsExamPaper()&&!_cppCodeCommonInfo.isFreeCreation){
                    await SaveAsync(false, COMM_SAVE_SOURCE.AutoSave);
                }
                {
                    // Falls back to the draft URL when no upload URL is recorded, so the tracking
                    // event has a URL. It is reset to "" after tracking so the next run does not
                    // reuse it.
                    if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                    {
                        OssHelper.LastOssURL = _cppCodeCommonInfo.draftUrl;
                    }

                    // Inside this branch runChekStr is non-empty, so the third argument is always
                    // false here.
                    CombineErrorToTerminalAndErrorBox( CppCodeMessageType.RegexBeforePlayError, runChekStr, string.IsNullOrEmpty(runChekStr), false, null, true);
                    // Duration is whole seconds since LastRunStartTime, truncated by the int cast:
                    // 3.7 s gives 3. A blank controlBoardType is reported as "none".
                    _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, runChekStr, false,
                        OssHelper.LastOssURL,
                        (int)(Time.realtimeSinceStartup - LastRunStartTime), string.IsNullOrWhiteSpace(_cppCodeCommonInfo.controlBoardType)?"none": _cppCodeCommonInfo.controlBoardType,
                        HardwareManager.Instance.HardwareStatus==HardwareStatusEnum.Success);
                    OssHelper.LastOssURL = "";
              
                    _cppCodeCommonInfo.isOJRuning = false;
                    runComplete?.Invoke(false);
                    // Every return in this method is null. The outcome is reported only through
                    // runComplete.
                    return null;
                }
            }

            SetTerminalRunState(TerminalRunState.Wait);
     
            if (!IsExamPaper()&&!_cppCodeCommonInfo.isFreeCreation){
                await SaveAsync(false, COMM_SAVE_SOURCE.AutoSave);
            }
            
            try
            {
                //首先我要获取下SessionKey
                string sessionKey = "";
                // Language is "7" for the new judge and "C++" otherwise. The stdin text comes from
                // GetOJInputAreaValue. The returned string is only a first guess at the session
                // key.
                var result = await webAPI.RunCppOJCodeSessionKey(_appProxy.UserId.ToString(), _appProxy.UserInfo?.nickname, _cppCodeCommonInfo.ojProblemId, checkoutCode, _cppCodeCommonInfo.IsNewOJJudge ? "7" : "C++",
                    GetOJInputAreaValue(),true,false,CppOJScense.CPP_OJ_LOCAL_JUDGE,_cppCodeCommonInfo.IsNewOJJudge,!_cppCodeCommonInfo.isFreeCreation);
                sessionKey = result;
                
                // errorCode is read from the shared WebAPI instance after the await. A non-zero
                // value ends the run as failed without polling.
                if (webAPI.errorCode != 0)
                {
                    IL2Log.LogOnline($"OJ-RunCode-ojProblemId-{_cppCodeCommonInfo.ojProblemId}-sessionKey-{sessionKey}-IsNewOJJudge-{_cppCodeCommonInfo.IsNewOJJudge}");
                    _cppCodeCommonInfo.isOJRuning = false;
                    runComplete?.Invoke(false);
                    VeryFacade.Instance.SendNotification(GameEvent.CPP_OJ_JUDGE_COMPLETE);
                    return null;
                }
                // A sessionKey field in the response data overrides the value returned by the
                // call.
                var dataSessionKey = webAPI.requestedData["data"];
                if (dataSessionKey != null && dataSessionKey.ContainsKey("sessionKey"))
                {
                    sessionKey = dataSessionKey.ReadString("sessionKey", "");
                }

                // Allows at most 30 polls with a 500 ms delay before each, roughly 15 s plus
                // request time. nCount grows only on non-success responses.
                int nCount = 0;
                while (nCount < 30 && _cppCodeCommonInfo.isOJRuning)
                {
                    try
                    {
                        await FSTask.Delay(500);
                        // Fills errorCode, errorMsg and requestedData on the shared instance,
                        // which the checks below read.
                        await webAPI.RunCppOJCode(sessionKey,true,false,CppOJScense.CPP_OJ_LOCAL_JUDGE,_cppCodeCommonInfo.IsNewOJJudge);
                         //最新的代码上传服务器
                        if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                        {
                            OssHelper.LastOssURL = _cppCodeCommonInfo.draftUrl;
                        }
                        // Success needs both errorCode 0 and errorMsg exactly "success". Anything
                        // else counts as one failed poll.
                        if (webAPI.errorCode == 0 && webAPI.errorMsg == "success")
                        {
                            var judgeInfo = webAPI.requestedData["data"];
                            // The same judge data goes to ParseOJLocalResult and then to
                            // PresentOJResult with identical arguments. The first flag is off in
                            // JS-to-OJ mode.
                            await ParseOJLocalResult(judgeInfo,!isJsToOJMode,true,0,isJsToOJMode,"");
                            await PresentOJResult(judgeInfo,!isJsToOJMode,true,0,isJsToOJMode,"");
                            if(!_cppCodeCommonInfo.isFreeCreation){
                                _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, "", true,
                                OssHelper.LastOssURL,
                                (int)(Time.realtimeSinceStartup - LastRunStartTime), string.IsNullOrWhiteSpace(_cppCodeCommonInfo.controlBoardType)?"none": _cppCodeCommonInfo.controlBoardType,
                                HardwareManager.Instance.HardwareStatus==HardwareStatusEnum.Success);
                                OssHelper.LastOssURL = "";
                            }
                            // This path returns without clearing isOJRuning or sending
                            // CPP_OJ_JUDGE_COMPLETE itself.
                            runComplete?.Invoke(true);
                            IL2Log.LogOnline($"OJ-RunAnswer-ojProblemId{_cppCodeCommonInfo.ojProblemId}-sessionKey{sessionKey}-IsNewOJJudge-{_cppCodeCommonInfo.IsNewOJJudge}");
                            return null;
                        }
                        else
                        {
                            // Each failed poll is tracked as a finished run outside free creation,
                            // so one run can record up to 30 failure events.
                            if(!_cppCodeCommonInfo.isFreeCreation){
                                _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, webAPI.requestedData.ReadString("errMsg", ""), false,
                                    OssHelper.LastOssURL,
                                    (int)(Time.realtimeSinceStartup - LastRunStartTime), string.IsNullOrWhiteSpace(_cppCodeCommonInfo.controlBoardType)?"none": _cppCodeCommonInfo.controlBoardType,
                                    HardwareManager.Instance.HardwareStatus==HardwareStatusEnum.Success);
                                OssHelper.LastOssURL = "";
                            }
                            IL2Log.LogOnline($"error codeinfo={webAPI.requestedData.ReadString("errMsg", "")}");
                        }
                        nCount++;
                    }
                    catch (Exception e)
                    {
                        // An exception in any poll ends the whole run at once instead of retrying.
                        if(!_cppCodeCommonInfo.isFreeCreation){
                            _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, e.Message, false,
                                OssHelper.LastOssURL, (int)(Time.realtimeSinceStartup - LastRunStartTime),
                                string.IsNullOrWhiteSpace(_cppCodeCommonInfo.controlBoardType)?"none": _cppCodeCommonInfo.controlBoardType,
                                HardwareManager.Instance.HardwareStatus==HardwareStatusEnum.Success);

                            OssHelper.LastOssURL = "";
                        }
                        runComplete?.Invoke(false);
                        _cppCodeCommonInfo.isOJRuning = false;
                        VeryFacade.Instance.SendNotification(GameEvent.CPP_OJ_JUDGE_COMPLETE);
                        UnityEngine.Debug.LogException(e);
                        IL2Log.LogOnline($"OJ-RunCode-ojProblemId-{_cppCodeCommonInfo.ojProblemId}-sessionKey-{sessionKey}-IsNewOJJudge-{_cppCodeCommonInfo.IsNewOJJudge}");
                        return null;
                    }
                }
                // Reached after 30 failed polls or when isOJRuning was cleared elsewhere. Both
                // cases are reported as failure.
                runComplete?.Invoke(false);
                _cppCodeCommonInfo.isOJRuning = false;
                VeryFacade.Instance.SendNotification(GameEvent.CPP_OJ_JUDGE_COMPLETE);
                IL2Log.LogOnline($"OJ-RunCode-ojProblemId-{_cppCodeCommonInfo.ojProblemId}-sessionKey-{sessionKey}-IsNewOJJudge-{_cppCodeCommonInfo.IsNewOJJudge}");
                return null;
            }
            catch (Exception e)
            {
               // Exceptions outside the inner loop, such as from the session-key request, are
               // logged and fall through to the shared failure cleanup below.
               IL2Log.LogError($"RunOJCode->{e.Message}",TAG);
            }
            _cppCodeCommonInfo.isOJRuning = false;
            runComplete?.Invoke(false);
            VeryFacade.Instance.SendNotification(GameEvent.CPP_OJ_JUDGE_COMPLETE);
            return null;
        }

        /// <summary>
        /// Follows the RunOJCode pattern but sends no stdin, tracks no finished-run events, shows a
        /// message box while waiting and allows more polls. Like RunOJCode it always returns null.
        /// </summary>
        public async FSTask<string> SubmissionCode(Action<bool> submissionComplete)
        {

            errorTranslateCancelToken?.Cancel();
            errorExplainCancelToken?.Cancel();
            _cppNewCodeCommonTerminal.SwitchTranslateExplainMode(true);
            // Passes the error-case sample setting plus an extra flag that the run flow does not
            // pass.
            SetTerminalRunState(TerminalRunState.None,null,_cppCodeCommonInfo.showErrorCaseInfoSample,true);
            _cppCodeCommonInfo.isOJRuning = true;
            _cppCodeCommonInfo.cppCodeRunInfo.Reset();
            //保存当前代码
            var webAPI = WebAPI.Instance;
            string editorCode = await GetEditorString();

            //正则替换中文标点符号
            var curLevel = _courseProxy.CurQuestion?.template; //选关卡脚本之前mCurLevel是null，运行js会报错
            if (curLevel is CPPNewQuestionTemplate cppquesTemplate){
                if(cppquesTemplate.needAutoTranslatePunctuation){
                    editorCode=IL2CppUtility.ReplaceChineseSymbolCpp(editorCode);
                }
            }
            // Written back even when the text is unchanged.
            await SetEditorString(editorCode);
            // Checks the possibly rewritten text, which is also the text submitted below.
            string runChekStr = _cppCodeCommonInfo.CheckRegBeforePlay(editorCode);
            if (!string.IsNullOrEmpty(runChekStr))
            {
                // On this path the console is always cleared, unlike the conditional clear further
                // down.
                ClearConsole();
                if (!IsExamPaper()&&!_cppCodeCommonInfo.isFreeCreation){
                    await SaveAsync(false, null);
                }
                
                //最后一步 将报错的内容在报错框和报错面板同步显示
                SetTerminalRunState(TerminalRunState.None, null, _cppCodeCommonInfo.showErrorCaseInfoSample);
                CombineErrorToTerminalAndErrorBox(CppCodeMessageType.RegexBeforePlayError, runChekStr, string.IsNullOrEmpty(runChekStr), false, null, false);

                // A pre-check failure reports true here, while RunOJCode reports false in the same
                // case.
                submissionComplete?.Invoke(true);
                _cppCodeCommonInfo.isOJRuning = false;
                return null;
            }

            else if (NeedClearAndPrintTerminal(false,PythonErrorType.None))
            {
                // Cleared only when NeedClearAndPrintTerminal approves it.
                ClearConsole();
            }
            
            SetTerminalRunState(TerminalRunState.Wait,null,_cppCodeCommonInfo.showErrorCaseInfoSample,true);

            try
            {
                if (!IsExamPaper()&&!_cppCodeCommonInfo.isFreeCreation){
                    await SaveAsync(false, null);
                }
                // Not awaited, so the request below starts while the window may still be opening.
                VeryFacade.Instance.ShowWindowAsync(HotViewName.PopupCppNewIDEMsgBox);
                //首先我要获取下SessionKey 
                var result = await webAPI.SubmitOJCode(_appProxy.UserId.ToString(), _appProxy.UserInfo?.nickname, _cppCodeCommonInfo.ojProblemId, editorCode, _cppCodeCommonInfo.IsNewOJJudge ? "7" : "C++",true,false,CppOJScense.CPP_OJ_LOCAL_JUDGE,_cppCodeCommonInfo.IsNewOJJudge,!_cppCodeCommonInfo.isFreeCreation);

                var sessionKey = result;
                // A non-zero errorCode on the submit request ends the submission as failed before
                // any polling.
                if (webAPI.errorCode != 0)
                {
                    IL2Log.LogOnline($"OJ-Submission-ojProblemId-{_cppCodeCommonInfo.ojProblemId}-sessionKey-{sessionKey}-{_cppCodeCommonInfo.IsNewOJJudge}");
                    submissionComplete?.Invoke(false);
                    _cppCodeCommonInfo.isOJRuning = false;
                    VeryFacade.Instance.SendNotification(GameEvent.CPP_OJ_JUDGE_COMPLETE);
                    return null;
                }


                //当前使用的API
                int nCount = 0;
                // As in RunOJCode, a sessionKey in the response data replaces the returned value.
                var dataSessionKey = webAPI.requestedData["data"];
                if (dataSessionKey != null && dataSessionKey.ContainsKey("sessionKey"))
                {
                    sessionKey = dataSessionKey.ReadString("sessionKey", "");
                }
                // Despite its name, waitSeconds caps the number of polls: 120 for the new judge
                // (about 60 s of delays) and 60 otherwise (about 30 s). waitCheckCount, 60 or 30,
                // is passed to CheckOJSubmit.
                float waitSeconds =
                    _cppCodeCommonInfo.IsNewOJJudge ? 120 : 60;
                int waitCheckCount = _cppCodeCommonInfo.IsNewOJJudge ? 60 : 30;
                while (nCount < waitSeconds && _cppCodeCommonInfo.isOJRuning)
                {
                    try
                    {
                        await FSTask.Delay(500);
                        await webAPI.CheckOJSubmit(sessionKey,true,false,waitCheckCount,_cppCodeCommonInfo.IsNewOJJudge);
                        if (webAPI.errorCode == 0 && webAPI.errorMsg == "success")
                        {
                            var judgeInfo = webAPI.requestedData["data"];
                            // Called with the defaults for the remaining parameters, while
                            // PresentOJResult gets them explicitly.
                            await ParseOJLocalResult(judgeInfo,false,false);
                            await PresentOJResult(judgeInfo,false,false,0,false,"");
                            submissionComplete?.Invoke(true);
                            IL2Log.LogOnline($"OJ-CC-ojProblemId-{_cppCodeCommonInfo.ojProblemId}-sessionKey-{sessionKey}-{_cppCodeCommonInfo.IsNewOJJudge}");
                            return null;
                        }
                        else
                        {
                            // Failed polls are only logged here and never tracked.
                            IL2Log.Log($"error codeinfo={webAPI.requestedData.ReadString("errMsg", "")}",TAG);
                        }
                        nCount++;
                    }
                    catch (Exception e)
                    {
                        // Any exception during a poll ends the submission at once as failed.
                        submissionComplete?.Invoke(false);
                        _cppCodeCommonInfo.isOJRuning = false;
                        VeryFacade.Instance.SendNotification(GameEvent.CPP_OJ_JUDGE_COMPLETE);
                        IL2Log.LogError($"CheckOJSubmit->{e.Message}",TAG);
                        return null;
                    }
                }
                // Reached when the poll limit is used up or isOJRuning was cleared elsewhere.
                submissionComplete?.Invoke(false);
                _cppCodeCommonInfo.isOJRuning = false;
                VeryFacade.Instance.SendNotification(GameEvent.CPP_OJ_JUDGE_COMPLETE);
                IL2Log.LogOnline($"OJ-Submission-ojProblemId-{_cppCodeCommonInfo.ojProblemId}-sessionKey-{sessionKey}-{_cppCodeCommonInfo.IsNewOJJudge}");
                return null;
            }
            catch (Exception e)
            {
               // Logged only. Execution falls through to the failure cleanup below.
               IL2Log.LogError($"SubmissionCode->{e.Message}",TAG);
            }
            submissionComplete?.Invoke(false);
            _cppCodeCommonInfo.isOJRuning = false;
            VeryFacade.Instance.SendNotification(GameEvent.CPP_OJ_JUDGE_COMPLETE);
            return null;
        }


    }


}

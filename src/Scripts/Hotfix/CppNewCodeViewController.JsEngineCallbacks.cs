/*
 * Handles calls that the embedded browser's JavaScript side of a C++ code IDE makes back into
 * Unity. These cover runtime errors, window close, chapter completion, grammar-file load status,
 * cursor moves, toolbar clicks, scan clicks and tracking events. Most callbacks parse the
 * JSONNode's JSON text with LitJson as an array and take element 0 (and for tracking, element 1)
 * as the payload. The error path asks the browser for the error type, extracts a message, joins
 * front and back code, and reruns through the OJ path. The close and chapter-passed paths end the
 * run, auto-save and commit the answer with SetIsRight(1). Flags such as IsJSEngineError,
 * isOJCompileIng and _jsFileStatus carry state between these callbacks and the rest of the class.
 */
using System;
using ZenFulcrum.EmbeddedBrowser;
using UnityEngine;
using Scripts.Application;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine.Video;
using DG.Tweening;
using UnityEngine.UI;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using LitJson;
using System.Linq;
using System.Timers;
using Debug = UnityEngine.Debug;
using FairyGUI;
using Application = UnityEngine.Application;
using Spine.Unity;
using System.Diagnostics;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController :ScratchMortonViewController, ICodeIdeViewController
    {       
        #region 运行JS引擎代码

        /// <summary>
        /// JS引擎报错回调
        /// </summary>
        /// <param name="args"></param>
        async void OnJSEngineErrorCallback(JSONNode args)
        {
            IL2Log.LogOnline("window.SetError", TAG);
            // The flag is raised before the run-state check; if no run UI is active, it is cleared
            // again just below so the ignored error leaves no trace.
            IsJSEngineError = true;
            var errorS = args.AsJSON;
            IL2Log.LogOnline($"运行错误:{errorS}");
            // The payload is parsed before the early returns; its first element is the raw error
            // text used for extraction and as the fallback message.
            var jsonData = JsonMapper.ToObject(errorS);
            string tempErrorMsg = string.Empty;
            if (!_isRunningUIState)
            {
                IsJSEngineError = false;
                return;
            }
            if (_ideBrowser == null)
            {
                return;
            }
            // Marks OJ compilation as busy before the asynchronous browser evaluation starts; the
            // finally block below clears it whether the rerun succeeds or throws.
            isOJCompileIng = true;
            _ideBrowser?.EvaluateJavaScript("window.GetCPPErrorType()", async (errorInfo) =>
            {
                IL2Log.LogOnline($"window.GetCPPErrorType(){errorInfo}", TAG);
                try
                {
                    // The pattern matches a number, a colon and a number, for example "3:14"
                    // inside the error text; if CheckSystemError returns null or empty, the raw
                    // first element is kept instead.
                    var errorMsg = await CheckSystemError(jsonData[0].ToString(), new string[] { "(\\d+):(\\d+)" }, true);
                    tempErrorMsg = errorMsg;
                    tempErrorMsg = string.IsNullOrEmpty(tempErrorMsg) ? jsonData[0].ToString() : tempErrorMsg;
                    IL2Log.LogOnline($"window.GetCPPErrorType()-tempErrorMsg={tempErrorMsg}", TAG);
                    isOJCompileIng = true;
                    string studentCode = curRunStudentCodeStr;
                    var lineBreakCount = 0;
                    // Without a regex config, studentCode stays the raw current code and
                    // lineBreakCount stays 0. With one, ConcatCode combines the code using the
                    // front-code count and the server contact code, and reports lineBreakCount
                    // through its out parameter.
                    if (_cppCodeCommonInfo.CPPRegConfig != null)
                    {
                        //=================== 拼接头尾代码 start ===================
                        studentCode = IL2CppUtility.ConcatCode(curRunStudentCodeStr, _cppCodeCommonInfo.CPPRegConfig.frontCode.Count, _cppCodeCommonInfo.CPPRegConfig.serverContactCode, out lineBreakCount);
                        IL2Log.LogOnline($"拼接代码内容->\n{studentCode}", TAG);
                        //=================== 拼接头尾代码 end ===================
                    }
                    // The completion callback stops the run with false regardless of the isSuccess
                    // value it receives.
                    await RunJSErrorOJCode(isSuccess => StopRun(false), curRunStudentCodeStr, studentCode, lineBreakCount, true, tempErrorMsg);
                }
                catch (Exception e)
                {
                    // Shows the extracted message if one was obtained before the exception;
                    // otherwise a generic message asks the student to check the code and retry.
                    var sysError = string.IsNullOrEmpty(tempErrorMsg) ? "代码执行异常，请检查代码后重试" : tempErrorMsg;
                    onPrintTerminal.Invoke(sysError, true);
                    IL2Log.LogError(e.ToString(), TAG);
                }
                finally
                {
                    isOJCompileIng = false;
                    // Hides the H5 view in every outcome, after the busy flag is cleared.
                    SetWebH5Visiable(false);
                }
                IL2Log.LogOnline($"JS引擎报错->类型->{errorInfo}", TAG);
                IL2Log.LogOnline($"JS引擎报错->提取->{tempErrorMsg}", TAG);
            }, true);
        }

        /// <summary>
        /// 窗口关闭事件回调
        /// </summary>
        /// <param name="args"></param>
        async void OnCloseDirectlyCallback(JSONNode args)
        {
            IL2Log.LogOnline("window.OnCloseDirectly", TAG);
            // On the H5 path, Kill is sent and then two routes race: the Kill callback, or the 200
            // ms delay ending. The shared isWebH5Kill flag lets only the first route finish the
            // run and hide the view.
            if (_cppCodeCommonInfo.isSupportH5)
            {
                var isWebH5Kill = false;
                CallJsCodeCallback("Kill", "", r =>
                {
                    if (!isWebH5Kill)
                    {
                        isWebH5Kill = true;
                        ExcutePythonFinish();
                        this.SetWebH5Visiable(false);
                    }
                });
                await FSTask.Delay(200);
                if(!isWebH5Kill)
                {
                    isWebH5Kill = true;
                    ExcutePythonFinish();
                    this.SetWebH5Visiable(false);
                }
                // The save is awaited before the cached commit builder is fetched, so the
                // committed answer follows the auto-save.
                await SaveAsync(showWait: false, eventTypeStr: "AutoSave", showSaveSuccess: false);
                var commitAnswerBuilder = QueryCachedCommitAnswerParamBuilder();
                commitAnswerBuilder.SetIsRight(1);
                TryCommitCurrentQuestionAnswer(commitAnswerBuilder);
            }
            else
            {
                // Without H5 support there is no Kill round trip; the run is finished and stopped
                // directly, then saved and committed the same way.
                ExcutePythonFinish();
                StopRun(false);
                await SaveAsync(showWait: false, eventTypeStr: "AutoSave", showSaveSuccess: false);
                var commitAnswerBuilder = QueryCachedCommitAnswerParamBuilder();
                commitAnswerBuilder.SetIsRight(1);
                TryCommitCurrentQuestionAnswer(commitAnswerBuilder);
            }
        }

        /// <summary>
        /// 章节完成回调回调
        /// </summary>
        /// <param name="args"></param>
        async void ChapterPassedCallback(JSONNode args)
        {
            IL2Log.LogOnline("window.ChapterPassed", TAG);
            var backChapterTopic = args.AsJSON;
            var jsonData = JsonMapper.ToObject(backChapterTopic);
            // OJ or homework sessions end by saving and committing the answer. Any other session
            // type only stops the run and shows the pass screen.
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ|| _cppCodeCommonInfo.isHomework)
            {
                if(_cppCodeCommonInfo.isSupportH5)
                {
                    // Same first-wins guard as the close callback: either the Kill reply or the
                    // 200 ms timeout finishes the run, and never both.
                    var isKillRet = false;
                    CallJsCodeCallback("Kill", "", r =>
                    {
                        if (!isKillRet)
                        {
                            isKillRet = true;
                            ExcutePythonFinish();
                            this.SetWebH5Visiable(false);
                        }
                    });
                    await FSTask.Delay(200);
                    if (!isKillRet)
                    {
                        isKillRet = true;
                        ExcutePythonFinish();
                        this.SetWebH5Visiable(false);
                    }
                    await SaveAsync(showWait: false, eventTypeStr: "AutoSave", showSaveSuccess: false);
                    var commitAnswerBuilder = QueryCachedCommitAnswerParamBuilder();
                    commitAnswerBuilder.SetIsRight(1);
                    TryCommitCurrentQuestionAnswer(commitAnswerBuilder);
                }
                else
                {
                    ExcutePythonFinish();
                    // On this non-H5 branch, Kill is sent with CallJsCode and no reply is awaited
                    // before saving.
                    CallJsCode("Kill", "", true);
                    await SaveAsync(showWait: false, eventTypeStr: "AutoSave", showSaveSuccess: false);
                    var commitAnswerBuilder = QueryCachedCommitAnswerParamBuilder();
                    commitAnswerBuilder.SetIsRight(1);
                    TryCommitCurrentQuestionAnswer(commitAnswerBuilder);                    
                }
            }
            else
            {
                ExcutePythonFinish();
                StopRun(false);
                await ShowPass();
            }
        }

        /// <summary>
        /// 进度更新
        /// </summary>
        /// <param name="args"></param>
        async void CppEngineOnProgressCallback(JSONNode args)
        {
            string jsFileStatusData = args.AsJSON;
            var jsonData = JsonMapper.ToObject(jsFileStatusData);
            var jsFileStatus = jsonData[0].ToString();
            IL2Log.LogOnline($"window.JSFileStatus={jsFileStatus}", TAG);
            // A status of "1" after trimming means the grammar file loaded; any other value falls
            // through to the teacher check and the fetch retries.
            if (jsFileStatus.Trim() == "1")
            {
                _jsFileStatus = true;
                return;
            }

            // Teacher mode only shows a hint about the failed grammar file and does not retry.
            if (_cppCodeCommonInfo.isTeacherMode)
            {
                VeryFacade.Instance.ShowHint("语法判定文件加载失败 ，请检查语法判定文件", false);
                return;
            }

            //（0：加载中 1：成功 -1：失败）
            //解析配置文件失败,进行非INIT文件加载(进行5次重试，间隔0.5秒)
            var count = 5;//轮训次数
            var i = 0;
            var webJson = "";
            while (i < count)
            {
                try
                {
                    webJson = await _cppCodeCommonInfo.GetJsRegexFromWebJson(_cppCodeCommonInfo.grammarJudgementUrl);
                    var jsonDataLocal = JsonMapper.ToObject(webJson);
                    if (jsonDataLocal.ContainsKey("noticeDict"))
                    {
                        if (!string.IsNullOrEmpty(webJson))
                        {
                            // The fetched JSON replaces the stored grammar content, so later
                            // judging uses the fetched file.
                            _cppCodeCommonInfo.grammarJsonContent = webJson;
                        }
                        _jsFileStatus = true;
                        break;
                    }
                    else
                    {
                        await FSTask.Delay(500);
                    }
                    i++;
                }
                catch (Exception e)
                {
                    i++;
                    IL2Log.LogError(e.Message, "window.JSFileStatus=");
                }
            }

            // If every attempt failed, the exit token is cancelled and the class is force-exited
            // with the stored message.
            if (!_jsFileStatus)
            {
                IL2Log.LogError($"浏览器-后端解析语法判定文件-均异常-{webJson}", TAG);
                errorExitMessage = "解析语法判定文件异常，请退出重试";
                exitClassTokenSource?.Cancel();
                ExceptionForceExitClass(errorExitMessage);
            }

            // This tracking call runs after the loop whatever its outcome, and it is always sent
            // with the SUCCEED result type.
            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("js_Regex_Error", _cppCodeCommonInfo.grammarJudgementUrl, FlagTrackResultType.SUCCEED));

            IL2Log.LogOnline($"Cpp浏览器解析正则失败->进行后端解析", TAG);
        }

        /// <summary>
        /// 编辑器光标位置更新
        /// </summary>
        /// <param name="args"></param>
        void UpdateEditorCursorPosCallback(JSONNode args)
        {
            var cursorPosData = args.AsJSON;
            var jsonData = JsonMapper.ToObject(cursorPosData);
            // Element 0 of the payload is passed on as a string to update the editor cursor.
            UpdateEditorCursorPos(jsonData[0].ToString());
        }

        /// <summary>
        /// 运行按钮点击
        /// </summary>
        /// <param name="args"></param>
        void RunCodeClickCallback(JSONNode args)
        {
            Window_RunCodeClick();
        }

        /// <summary>
        /// 重置按钮点击
        /// </summary>
        /// <param name="args"></param>
        void ResetClickCallback(JSONNode args)
        {
            IL2Log.LogOnline("window.ResetClick--------");
            OnClickReset();
        }

        /// <summary>
        /// 停止运行按钮点击
        /// </summary>
        /// <param name="args"></param>
        void StopRunCodeClickCallback(JSONNode args)
        {
            Window_StopRunCodeClick();
        }

        #endregion
        #region logreport
        /// <summary>
        /// Reads the event name from element 0 and an optional parameter from element 1. When only
        /// one element is present, the parameter stays empty.
        /// </summary>
        private void OnTrackEventCallback(JSONNode args)
        {
            var trackData = JsonMapper.ToObject(args.AsJSON);
            var eventName = trackData[0].ToString();
            var eventParam = string.Empty;
            if (trackData.Count > 1)
            {
                eventParam = trackData[1].ToString();
            }
            TrackEventFromWeb(eventName, eventParam);
        }

        /// <summary>
        /// Parses the payload the same way as OnTrackEventCallback and passes it to the same
        /// TrackEventFromWeb handler.
        /// </summary>
        private void OnTrackCustomEventCallback(JSONNode args)
        {
            var trackData = JsonMapper.ToObject(args.AsJSON);
            var eventName = trackData[0].ToString();
            var eventParam = string.Empty;
            if (trackData.Count > 1)
            {
                eventParam = trackData[1].ToString();
            }
            TrackEventFromWeb(eventName, eventParam);
        }

        private void OnMobileScanClickCallback(JSONNode args)
        {
            // The payload is ignored; the click is forwarded to the window handler.
            Window_MobileScanClick();
        }
        #endregion logreport
    }
}

/*
 * Submits C++ code from the web-view IDE to an online judge and polls for the verdict. It also
 * pushes code into the browser editor, waits on conditions with a timeout, starts the first-run
 * tutorial and routes homework submission. OnToastRunCode is the entry point: OJ-type IDEs go to
 * SubmissionCode, which reads the editor text, optionally converts punctuation, writes it back,
 * validates, saves, posts and then polls. Flags on _cppCodeCommonInfo (isFreeCreation,
 * IsNewOJJudge, ideType) steer every branch. The browser waits in this file poll with short delays
 * and do not block.
 */
using System;
using System.Security.Cryptography;
using VeryFS.Framework.Runtime;
using LitJson;
using UnityEngine;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CPP;
using Newtonsoft.Json;
using UnityEngine.Networking;
using Spine.Unity;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Every return path yields null; the outcome reaches the user through ParseOJLocalResult
        /// or the terminal and error box, not through the return value.
        /// </summary>
        private async FSTask<string> SubmissionCode()
        {
            _cppCodeCommonInfo.cppCodeRunInfo.Reset();
            // Each of the three return paths below ends this upload capture before leaving.
            await UIUtil.BeginCaptureWebView(WEBVIEW_UPLOAD_CONTEXT, true, true);
            ClearConsole();
            var api = WebAPI.Instance;
            string editorString = await GetEditorString();
            var code = editorString;
            var template = _courseProxy.CurQuestion?.template;
            if (template is CPPQuestionTemplate cppTemplate)
            {
                if (cppTemplate.needAutoTranslatePunctuation)
                {
                    code =  IL2CppUtility.ReplaceChineseSymbolCpp(code);

                }
            }
            // Writes the converted text back so the editor shows exactly the code that is checked
            // and submitted.
            await SetEditorString(code);
            // A non-null result means the pre-run check found a problem; the code is still saved,
            // but it is not posted, and the messages go to the terminal and error box.
            var paramListStr = ExtractGeneSetParam(_cppCodeCommonInfo.CheckRegBeforePlay(code));
            if (paramListStr != null)
            {
                // Exam papers and free-creation projects skip this save; the same rule applies
                // again before posting.
                if (!IsExamPaper() && !_cppCodeCommonInfo.isFreeCreation)
                {
                    await SaveAsync(false, null, true, "");
                }
                UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
                CombineErrorToTerminalAndErrorBox(paramListStr,false,false);
                return null;
            }
            if (!IsExamPaper() && !_cppCodeCommonInfo.isFreeCreation)
            {
                await SaveAsync(false, null, true, "");
            }
            // The language argument is "7" for the new judge and "C++" otherwise; the final flag
            // is true only outside free creation.
            string result = await api.PostSubmissionNew(_appProxy.UserId.ToString(),
                _appProxy.UserInfo?.nickname, _cppCodeCommonInfo.ojProblemId, code,
                _cppCodeCommonInfo.IsNewOJJudge ? "7" : "C++",
                false, true, 20, _cppCodeCommonInfo.IsNewOJJudge,!_cppCodeCommonInfo.isFreeCreation);
            // The returned string is the fallback session key and is replaced by data.sessionKey
            // when the response carries one.
            string sessionKey = result;
            ShowOjWait();
            if (api.errorCode == 0)
            {
                JsonData commitResultJsonData = api.requestedData["data"];
                if (commitResultJsonData != null && commitResultJsonData.ContainsKey("sessionKey"))
                {
                    sessionKey = commitResultJsonData.ReadString("sessionKey");
                }
                // Polling budget: 120 attempts with the new judge and 60 with the old one, each
                // preceded by a 500 ms delay, so the wait is at least 60 s or 30 s plus request
                // time.
                int tryCount = 0;
                float tryCountLimit = _cppCodeCommonInfo.IsNewOJJudge ? 120 : 60;
                int checkInternal = _cppCodeCommonInfo.IsNewOJJudge ? 60 : 30;
                while (true)
                {
                    try
                    {
                        await FSTask.Delay(500);
                        await api.GetJudgementResultEx(sessionKey, false,true, checkInternal, _cppCodeCommonInfo.IsNewOJJudge );
                        // Success needs both errorCode 0 and the message "success"; anything else
                        // is logged and the loop retries.
                        if (api.errorCode == 0 && api.errorMsg == "success")
                        {
                            var data = api.requestedData["data"];
                            ParseOJLocalResult(data, false, false);
                            UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
                            return null;
                        }
                        else
                        {
                            IL2Log.Log("error codeinfo=" + api.requestedData.ReadString("errMsg"), TAG);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                        break;
                    }

                    if (++tryCount >= tryCountLimit)
                    {
                        break;
                    }
                }
            }
            // Reached when the post fails, an exception occurs or the attempt budget runs out; it
            // hides the wait indicator shown before polling.
            HideOjWait();
            UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
            return null;
        }
        
        /// <summary>
        /// 初始化
        /// </summary>
        public async FSTask SetMobileEditorValue(string code)
        {
            // Exceptions are logged and swallowed, so callers never see a failure from this
            // method.
            try
            {
                if (_ideBrowser == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(code))
                {
                    code = "";
                }

                // Base64-encodes the code before it is inlined into the JavaScript string literal,
                // so quotes and newlines in the code cannot break the call.
                code = Base64Decoder.Base64Encode(code);
                
                bool finish = false;
                int times = 0;
                float time = 0;
                string js = "SetMobileEditorValue";
                // The original default code is sent at most until a callback arrives, because only
                // the callback sets hasSetCursorDefault; if it times out, the next call tries
                // again.
                if (_cppCodeCommonInfo.inputCursorEnableInDraft && !this.hasSetCursorDefault && !string.IsNullOrEmpty(this.defaultCodeFromServer))
                {
                    var encodedDefaultCode = Base64Decoder.Base64Encode(this.defaultCodeFromServer);
                    _ideBrowser?.EvaluateJavaScript($"SetOriginalValue(\"{encodedDefaultCode}\")", data =>
                    {
                        finish = true;
                        hasSetCursorDefault = true;
                    }, true);
                    // time counts 200 ms ticks, so the limit of 5 gives up after about one second.
                    while (!finish && time < 5) //超时直接结束
                    {
                        await FSTask.Delay(200);
                        time++;
                    }
                    // Resets the flag so the wait below tracks only the SetMobileEditorValue
                    // callback.
                    finish = false;
                }

                // isSetCoding stays true until the browser answers, and stays true if it never
                // does.
                isSetCoding = true;
                _ideBrowser?.EvaluateJavaScript($"{js}(\"{code}\")", data =>
                {
                    finish = true;
                    isSetCoding = false;
                }, true);
                time = 0;
                times++;
                while (!finish && time < 5) //超时直接结束
                {
                    await FSTask.Delay(200);
                    time++;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
        
        /// <summary>
        /// Returns false when the condition becomes true, and true on timeout or when
        /// exitClassTokenSource is cancelled; callBack runs in both cases.
        /// </summary>
        public async FSTask<bool> WaitUtilOrTimeOut(Func<bool> condition, float time, Action callBack = null)
        {
            float elapsed = 0;
            float offsetTime = 0.3f;
            while (elapsed < time && !exitClassTokenSource.Token.IsCancellationRequested)
            {
                if (condition.Invoke())
                {
                    callBack?.Invoke();
                    return false;
                }
                await FSTask.Delay(300);
                // elapsed grows by 0.3 per 300 ms delay, so time is in seconds: time = 3 allows
                // about ten checks.
                elapsed += offsetTime;
            }
            var statusMsg = "方法执行超时->是否主动取消-{0}-";
            IL2Log.LogError(string.Format(statusMsg, exitClassTokenSource?.Token.IsCancellationRequested) + condition.Method.Name, TAG);
            callBack?.Invoke();
            return true;
        }
        
        private async FSTask DealTutorial(bool open)
        {
        }
        
        private async FSTask ShowFirstTutorial()
        {
            // Automated test runs and free-creation projects never show the tutorial.
            if (AppDefines.IsAirTest || (_cppCodeCommonInfo != null && _cppCodeCommonInfo.isFreeCreation))
            {
                return;
            }
            var unit = this._appProxy.GetLearningUnit();
            if ( unit != null &&  unit.unitType == UnitTypeDefine.Normal &&
                this.tutorialIndex == 0 && !AppModule.IsInLiveCourse)
            {
                // A stored index above zero means the tutorial was shown before, so it is reset
                // and skipped.
                this.tutorialIndex =  UnityEngine.PlayerPrefs.GetInt("PythonTutorialIndex", 0);
                if (this.tutorialIndex > 0)
                {
                    this.tutorialIndex = 0;
                    ShowNeedRestart(false);
                    return;
                }
                // Marks the tutorial active before the state check, initialisation and layout that
                // follow.
                this.tutorialIndex = 1;
                await CheckTutorialState(true);
                InitTutorial();
                this.UpdateRectSizeAndPos();
                
                var controller = this.tutorialView.GetChild("tutorial").asCom.GetController("step");
                // Starts the tutorial at its first step.
                controller.SetSelectedIndex(0);
                controller = null;
            }
            else
            {
                this.tutorialIndex = 0;
                ShowNeedRestart(false);
            }
        }
        
        protected async FSTask OnToastRunCode()
        {
            SendSubmitEmptyHomework();
            // Stops when the homework check fails.
            bool hasChecked = await HandleViewHomeworkSubmit();
            if (!hasChecked)
            {
                return;
            }
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ)
            {
                HookClickBtnComplete(_questionTemplate?.HasAlreadySubmitHomework ?? false);
            }

            // When a run-result page exists, a project that has never run successfully is run
            // instead of submitted, unless it is an exam paper or forced runs are off.
            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.runResultShowUrl))
            {
                //第一次运行不允许提交
                if (RunSuccessTimes == 0)
                {
                    if (_cppCodeCommonInfo.beforeCommitForceRun && !IsExamPaper())
                    {
                        await UIModule.MsgBox("提示", "运行一下看看项目效果吧~", MsgBoxType.MB_OK, "立即运行");
                        _courseProxy?.LearningProxy?.TrackRunCodeTipShow();
                        RunCode("homework");
                        return;
                    }
                }
            }

            // The commit builder is set to save type 2 with a snapshot event before the OJ branch.
            var builder = this.QueryCachedCommitAnswerParamBuilder(true);
            builder.SetSaveType(2);
            builder.SetCommitEventType(EventBuilder.EventType.SnapShot);
            // OJ questions stop any running code and submit to the judge; they skip the completion
            // and commit steps below.
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ)
            {
                StopRun(false);
                await SubmissionCode();
                return;
            }

            this.OnClickBtnComplete();
            StopRun(false);
            if (!_cppCodeCommonInfo.isFreeCreation)
            {
                await SaveAsync(false, null, true, "");
            }
            // Correctness is computed after the save and passed to the commit.
            var isRight = this.GetIsRightStatus(true);

            builder.SetIsRight(isRight);
            this.TryCommitCurrentQuestionAnswer(builder, false);
        }
    }
}

/*
 * Judges C++ IDE answers and turns the judge results into terminal output, run state and answer
 * commits. CallJsJudging runs an external judging step and publishes its verdict as a window
 * variable. GetLLMUserPrompt builds a prompt text from the editor code, an error message and the
 * reference answer. RunOJCode submits the reference answer file to the online judge and polls for
 * its result; the shared isOJRuning flag guards that polling and is also cleared by
 * PresentOJResult. PresentOJResult parses a judge JSON result and sends it down an error branch or
 * an output branch that fill the same commit builder. It then broadcasts a completion
 * notification.
 */
namespace Scripts.Hotfix
{
    using Cysharp.Threading.Tasks;
    using LitJson;
    using IL2Log = global::IL2Log;
    using IL2CppUtility = global::IL2CppUtility;
    using FairyGUI;
    using Dravilix.Morton3D.Player;
    using Dravilix.Morton3D.Player.CppNew;
    using Scripts.Hotfix.Proxies;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using UnityEngine;
    using VeryFS.Framework.App;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Utilities;
    using VeryFS.Utilities.Async;

    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Passes the stage type, problem id and judge-mode flag from the shared code info to the
        /// judging call and awaits it before reading its result flags.
        /// </summary>
        private async FSTask CallJsJudging(string code)
        {
            await cppExJudging.StartJsCcExJudging(code, this._cppCodeCommonInfo.stageDecouplingType, this._cppCodeCommonInfo.ojProblemId, this._cppCodeCommonInfo.IsNewOJJudge);
            // On a server-side judging exception the web run status is reset and the method
            // returns early, so the "*OJ_Judge" variable keeps its previous value.
            if (cppExJudging.isServerJudgeException)
            {
                CCSetIDEWebRunStatus(false, true);
                return;
            }

            // The window variable carries the verdict as "1" for success and "0" for any other
            // outcome.
            Window_SetVariable("*OJ_Judge", cppExJudging.isExJudgingSuccess ? "1" : "0");
        }

        /// <summary>
        /// Always returns a prompt, even when fetching fails: the error is logged and the part not
        /// yet fetched stays empty. If reading the editor throws, both code sections are empty. If
        /// only the answer download throws, the student code is kept.
        /// </summary>
        private async FSTask<string> GetLLMUserPrompt(string errorInfo)
        {
            string studentCode = string.Empty;
            string answerCode = string.Empty;
            try
            {
                studentCode = await GetEditorString();
                Encoding uTF = Encoding.UTF8;
                byte[] bytes = await GetDataFromServer(_cppCodeCommonInfo.answerUrl, _cppCodeCommonInfo.answerUrl);
                // The downloaded answer bytes are decoded as UTF-8 text.
                answerCode = uTF.GetString(bytes);
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppNewCodeViewControllerGetLLMUserPrompt");
            }

            // The three sections are labelled student code, error info and answer code. The answer
            // header has no trailing newline, so the answer code starts on the header's own line.
            return "#学生代码\n" + studentCode +
            "\n#报错信息\n" + errorInfo + "\n" +
            "#答案代码（写法不唯一）" + answerCode +
            "\n";
        }

        /// <summary>
        /// Returns null for non-creative stages, an empty answerUrl, no answer bytes, a failed
        /// submit, exhausted polling or any exception. Otherwise it returns the parsed result of
        /// the first successful poll, marked as a run and tagged with the JS-to-OJ flag.
        /// </summary>
        private async FSTask<CPPNewErrorInfo> RunOJCode(bool isJsToOJMode)
        {
            CPPNewErrorInfo ojData = null;
            try
            {
                if (this.CodeCommonInfo.stageType != StageType.CreativeStage)
                {
                    return null;
                }

                string path = this.CodeCommonInfo.answerUrl;
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }

                byte[] bytes = null;
                // A local file at answerUrl is read directly; only when none exists is the path
                // fetched from the server.
                if (File.Exists(path))
                {
                    bytes = File.ReadAllBytes(path);
                }
                else
                {
                    bytes = await GetContentFromServer(path, null, true, true);
                }

                if (bytes == null)
                {
                    return null;
                }

                // Setting the flag keeps the polling loop alive. The finally block resets it on
                // every exit, including the early returns above, where it was never set.
                this._cppCodeCommonInfo.isOJRuning = true;
                string code = System.Text.Encoding.UTF8.GetString(bytes);
                WebAPI webAPI = WebAPI.Instance;
                string sessionKey = "";
                // The language argument is "7" in new-judge mode and "C++" otherwise, and the
                // stdin comes from the OJ input area. The session key returned here is replaced by
                // the response's "sessionKey" field when that field is present.
                sessionKey = await webAPI.PostRunCodeNew(this._appProxy.UserId.ToString(),
                    this._appProxy.UserInfo?.nickname, this._cppCodeCommonInfo.ojProblemId, code,
                    this._cppCodeCommonInfo.IsNewOJJudge ? "7" : "C++", this.GetOJInputAreaValue(), true, false, 20,
                    this._cppCodeCommonInfo.IsNewOJJudge, !this._cppCodeCommonInfo.isFreeCreation);
                if (webAPI.errorCode == 0)
                {
                    JsonData jsonData = webAPI.requestedData["data"];
                    if (jsonData != null && jsonData.ContainsKey("sessionKey"))
                    {
                        sessionKey = jsonData.ReadString("sessionKey");
                    }

                    // Polls at most 30 times with a 500 ms wait before each request, so roughly 15
                    // seconds of waiting before giving up. Clearing isOJRuning from elsewhere ends
                    // the loop early.
                    int pollCount = 0;
                    while (pollCount < 30 && _cppCodeCommonInfo.isOJRuning)
                    {
                        try
                        {
                            await FSTask.Delay(500);
                            await webAPI.GetRunCodeResultEx(sessionKey, true, false, 20, _cppCodeCommonInfo.IsNewOJJudge);
                            // A poll counts as done only when errorCode is 0 and errorMsg is
                            // exactly "success". Any other reply is logged and counts toward the
                            // 30 attempts.
                            if (webAPI.errorCode == 0 && webAPI.errorMsg == "success")
                            {
                                JsonData data = webAPI.requestedData["data"];
                                ojData = PythonSoftUtil.ParseCppNewOJResult(data);
                                ojData.isRun = true;
                                ojData.isJsToOj = isJsToOJMode;
                                global::IL2Log.LogOnline(
                                    $"OJ-RunAnswer-ojProblemId{_cppCodeCommonInfo.ojProblemId}-sessionKey{sessionKey}-IsNewOJJudge-{_cppCodeCommonInfo.IsNewOJJudge}");
                                return ojData;
                            }
                            else
                            {
                                global::IL2Log.LogOnlineTag("error codeinfo=" +
                                                            webAPI.requestedData.ReadString("errMsg"));
                            }

                            pollCount++;
                        }
                        catch (Exception e)
                        {
                            global::IL2Log.LogError(e.Message, TAG);
                            // Any exception during a poll ends polling at once instead of
                            // retrying.
                            break;
                        }
                    }
                }

                // Reached only when the submit failed or polling ended without success. It logs
                // the same line as the success path before the method returns null.
                global::IL2Log.LogOnline(
                    $"OJ-RunAnswer-ojProblemId{_cppCodeCommonInfo.ojProblemId}-sessionKey{sessionKey}-IsNewOJJudge-{_cppCodeCommonInfo.IsNewOJJudge}");
            }
            catch (Exception e2)
            {
                IL2Log.LogError("RunOJCode->" + e2.Message, TAG);
            }
            finally
            {
                this._cppCodeCommonInfo.isOJRuning = false;
            }

            return null;
        }

        /// <summary>
        /// Chooses the error branch when the parsed errorInfo is non-empty, or when this is a
        /// submit (not a run) with a nonzero errorType. Everything else takes the output branch.
        /// For example, a run with empty errorInfo always prints output, whatever its errorType.
        /// </summary>
        private async FSTask PresentOJResult(LitJson.JsonData ojData, bool isOnlyPrint, bool isRun, int lineCount, bool
        isJsToOJMode, string jsEngineInfo)
        {
            if (this.msgbox != null)
            {
                this.msgbox.visible = false;
            }

            CPPNewErrorInfo pei = PythonSoftUtil.ParseCppNewOJResult(ojData);
            pei.isRun = isRun;
            pei.isJsToOj = isJsToOJMode;
            this.CodeCommonErrorInfo = pei;
            // JS-to-OJ mode overrides the parsed error type with JS2ojError and keeps the JS
            // engine text, which later takes precedence in printing.
            if (isJsToOJMode)
            {
                pei.errorType = PythonErrorType.JS2ojError;
                pei.jsEngineErrorInfo = jsEngineInfo;
            }

            _cppCodeCommonInfo.isJsToOjmode = isJsToOJMode;
            var asb = QueryCachedCommitAnswerParamBuilder();
            // Runs are committed as AutoSave events; submits are committed as SnapShot events.
            if (isRun)
            {
                asb.SetCommitEventType(EventBuilder.EventType.AutoSave);
            }
            else
            {
                asb.SetCommitEventType(EventBuilder.EventType.SnapShot);
            }

            if (!string.IsNullOrEmpty(pei.errorInfo) || (!isRun && (int)pei.errorType != 0))
            {
                // Normalizes a null errorInfo so the parser always receives a string.
                if (string.IsNullOrEmpty(pei.errorInfo)) pei.errorInfo = "";
                OJParserErrorResult result =
                    ParseCppErrorString(pei.errorInfo, lineCount, isJsToOJMode, true, splitChar, IsNeedTranslate,
                        _cppCodeCommonInfo.errorTranslateType);
                pei.ojParserErrorResult = result;
                // Falls back to the raw error text when the parser produces no Info.
                result.Info = string.IsNullOrEmpty(result.Info) ? pei.errorInfo : result.Info;
                _cppCodeCommonInfo.isOjRunMode = isRun;
                await ForcePrepareSnapshotAnswer(EventBuilder.EventType.AutoSave);
                // The callback receives the matched regex message, whether it is a regex error,
                // and whether conversion is needed. It replaces contentPiece with a single
                // "softwareRegError" piece holding that message.
                await GetRegInfoForOjError(result.Info, (errorRegxInfo, isRegexError, isNeedConvert) =>
                {
                    pei.errorRegxInfo = errorRegxInfo;
                    pei.isHomework = this._isHomework;
                    pei.contentPiece = new List<CodeCommonPiece>();
                    CodeCommonPiece pc = new CodeCommonPiece();
                    pc.type = "softwareRegError";
                    pc.content = errorRegxInfo;
                    pei.contentPiece.Add(pc);
                    if (this._isHomework && pei.errorType == PythonErrorType.OjSuccess)
                    {
                        // isRight is 3 for a real run outside JS-to-OJ mode and 1 otherwise; then
                        // the IDE is quit with FinishHomework.
                        int successRight = isRun && !isJsToOJMode ? 3 : 1;
                        asb.SetIsRight(successRight);
                        asb.SetErrorInfo("");
                        asb.SetRunErrorType(EventBuilder.RunCodeErrorType.None);
                        pei.terminalRunState = TerminalRunState.SamplePass;
                        this.QuitIDE(ScratchViewController.ScratchExitAction.FinishHomework, false);
                    }
                    else
                    {
                        // A pass needs errorType value 0 and empty errorInfo. A failure records
                        // step "regex" with the regex text, or "result" with the raw result when
                        // there is none. Only the latter is marked as a ParseCppError run error.
                        bool isPass = (int)pei.errorType == 0 && string.IsNullOrEmpty(pei.errorInfo);
                        int isRight = GetIsRightStatus(isPass);
                        asb.SetIsRight(isRight);
                        if (!isPass)
                        {
                            LitJson.JsonData jsonData = new LitJson.JsonData();
                            jsonData["step"] = string.IsNullOrEmpty(errorRegxInfo) ? "result" : "regex";
                            jsonData["detail"] = string.IsNullOrEmpty(errorRegxInfo) ? pei.result : errorRegxInfo;
                            asb.SetErrorInfo(jsonData.ToJson());
                            asb.SetRunErrorType(string.IsNullOrEmpty(errorRegxInfo)
                                ? EventBuilder.RunCodeErrorType.ParseCppError
                                : EventBuilder.RunCodeErrorType.None);
                        }
                        else
                        {
                            asb.SetErrorInfo(string.Empty);
                            asb.SetRunErrorType(EventBuilder.RunCodeErrorType.None);
                        }

                        if (NeedClearAndPrintTerminal(isRun, pei.errorType))
                        {
                            ClearConsole();
                        }

                        // Marked Failed here; a later OjSuccess check overwrites this with
                        // Success.
                        pei.terminalRunState = TerminalRunState.Failed;
                        if (!string.IsNullOrEmpty(errorRegxInfo) && !isRegexError)
                        {
                            // Translation is requested only for real regex matches, preferring the
                            // parser's source content over the raw error text.
                            CovertErrorInfoForTranslate(CppCodeMessageType.OJError,
                                string.IsNullOrEmpty(result.Info_SourceContent)
                                    ? pei.errorInfo
                                    : result.Info_SourceContent, pei);
                        }

                        if (!string.IsNullOrEmpty(errorRegxInfo))
                        {
                            // The split lines get a marker at index 3 when errorTranslateType has
                            // value 0, and index -1 otherwise. The marker is TRANSLATE_ING only
                            // when conversion is needed, translation is enabled, it is not a regex
                            // error, and the text is not flagged as needing no translation.
                            int insertIndex = (int)_cppCodeCommonInfo.errorTranslateType == 0 ? 3 : -1;
                            string magicStr = (isNeedConvert && IsNeedTranslate && !isRegexError) ? TRANSLATE_ING : "";
                            if (!isRegexError && IsNotNeedTranslate(errorRegxInfo))
                                magicStr = "";
                            string[] printContents = global::IL2CppUtility.SplitContentAndInsert(errorRegxInfo, splitChar, magicStr, insertIndex);
                            pei.printContents = printContents;
                            // In ONLY_ERROR mode, translatable text shows the ERROR_EXPLAIN_ING
                            // placeholder instead of the split lines. The split lines stay stored
                            // in printContents.
                            if (!isRegexError && _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.ONLY_ERROR)
                            {
                                if (IsNotNeedTranslate(errorRegxInfo))
                                {
                                    OnPrintToTerminal(printContents, TerminalRunState.Failed, pei);
                                }
                                else
                                {
                                    OnPrintToTerminal(new string[] { ERROR_EXPLAIN_ING }, TerminalRunState.Failed, pei);
                                }
                            }
                            else
                            {
                                OnPrintToTerminal(printContents, TerminalRunState.Failed, pei);
                            }
                        }
                        else
                        {
                            // With no regex text, only the JS engine message is printed, if there
                            // is one.
                            if (!string.IsNullOrEmpty(pei.jsEngineErrorInfo))
                            {
                                OnPrintToTerminal(new string[] { pei.jsEngineErrorInfo }, TerminalRunState.Failed, pei);
                            }
                        }
                    }

                    // Runs for both the homework and non-homework paths. On success it overrides
                    // the isRight and error info set above and counts a success on the current
                    // question; otherwise it counts a failure.
                    if (pei.errorType == PythonErrorType.OjSuccess)
                    {
                        pei.terminalRunState = TerminalRunState.Success;
                        int successRight = isRun && !isJsToOJMode ? 3 : 1;
                        asb.SetIsRight(successRight);
                        asb.SetErrorInfo("");
                        _cppCodeCommonInfo.cppCodeRunInfo.SetData(this._cppCodeCommonInfo, CppCodeRunState.Success, "",
                            CppCodeMessageType.Normal);
                        var questionTemplate = (_courseProxy.CurQuestion?.template as CodeQuestionTemplate);
                        if (questionTemplate != null)
                        {
                            questionTemplate.SuccessTimes += 1;
                        }
                    }
                    else
                    {
                        var questionTemplate = (_courseProxy.CurQuestion?.template as CodeQuestionTemplate);
                        if (questionTemplate != null)
                        {
                            questionTemplate.WrongTimes += 1;
                        }

                        string errorRegxInfo2 = errorRegxInfo;
                        string errorInfo = errorRegxInfo2;
                        if (pei.printContents != null && pei.printContents.Length != 0)
                        {
                            errorRegxInfo2 = pei.printContents[0];
                        }

                        // The run info keeps the regex text as its message, typed RegexError or
                        // Error depending on the regex-error flag.
                        _cppCodeCommonInfo.cppCodeRunInfo.SetData(_cppCodeCommonInfo, CppCodeRunState.Error, errorInfo,
                            isRegexError ? CppCodeMessageType.RegexError : CppCodeMessageType.Error);
                    }

                    // The commit is made inside the callback, after the builder has been fully
                    // filled.
                    TryCommitCurrentQuestionAnswer(asb, false);
                }, isJsToOJMode, isRun);
            }
            else
            {
                // In effect, userOut is used when non-empty, else testOutputInfo. For example, an
                // empty userOut with testOutputInfo "3" yields "3". JS engine text then replaces
                // either.
                string userOutFirst = string.IsNullOrEmpty(pei.userOut) ? pei.testOutputInfo : pei.userOut;
                string testOutFirst = string.IsNullOrEmpty(pei.testOutputInfo) ? pei.userOut : pei.testOutputInfo;
                string output = string.IsNullOrEmpty(userOutFirst) ? testOutFirst : userOutFirst;
                pei.isHomework = this._isHomework;
                if (!string.IsNullOrEmpty(jsEngineInfo))
                    output = jsEngineInfo;
                bool isPass = pei.errorType == PythonErrorType.OjSuccess;
                int isRight = GetIsRightStatus(isPass);
                // A real run outside JS-to-OJ mode always records isRight 3, overriding the
                // pass-based status.
                isRight = (isRun && !isJsToOJMode) ? 3 : isRight;
                asb.SetIsRight(isRight);
                if (isPass)
                {
                    asb.SetErrorInfo("");
                }

                // An OjError with no error text prints an empty output.
                if (pei.errorType == PythonErrorType.OjError)
                {
                    if (string.IsNullOrEmpty(pei.errorInfo))
                    {
                        output = "";
                    }
                }

                if (NeedClearAndPrintTerminal(isRun, pei.errorType))
                {
                    onPrintTerminal(output, !string.IsNullOrEmpty(jsEngineInfo));
                }

                pei.terminalRunState = (isRun ? TerminalRunState.Success : TerminalRunState.OjSubmitRst);
                // Unless only printing, a successful edit-homework quits the IDE. Otherwise the
                // output becomes printContents and errorRegxInfo, which the run info below uses as
                // its error message.
                if (!isOnlyPrint)
                {
                    if (this._isEditHomework && pei.errorType == PythonErrorType.OjSuccess)
                    {
                        this.QuitIDE(ScratchViewController.ScratchExitAction.FinishHomework, false);
                    }
                    else
                    {
                        pei.printContents = new string[] { output };
                        pei.errorRegxInfo = output;
                    }
                }

                _cppCodeCommonInfo.cppCodeRunInfo.SetData(_cppCodeCommonInfo, isPass ? CppCodeRunState.Success : CppCodeRunState.Error,
                    isPass ? "" : pei.errorRegxInfo,
                    isPass ? CppCodeMessageType.Normal : CppCodeMessageType.Error);

                TerminalRunState terminalRunState = (isRun ? TerminalRunState.Success : TerminalRunState.OjSubmitRst);
                // Any JS engine text marks the terminal output as Failed, whatever the run or
                // submit state.
                if(!string.IsNullOrEmpty(jsEngineInfo))
                {
                    terminalRunState = TerminalRunState.Failed;
                }

                OnPrintToTerminal(new string[] { output }, terminalRunState, pei);
                // The output branch commits here only for runs without an sb3Url.
                if (isRun && string.IsNullOrEmpty(this._cppCodeCommonInfo.sb3Url))
                {
                    await ForcePrepareSnapshotAnswer(EventBuilder.EventType.AutoSave);
                    TryCommitCurrentQuestionAnswer(asb, false);
                }
            }

            // Clears the shared judging flag that RunOJCode's polling loop checks. Successful
            // submits are committed again here, and the completion notification carries the filled
            // error info after either branch.
            this._cppCodeCommonInfo.isOJRuning = false;
            if (!isRun && pei.errorType == PythonErrorType.OjSuccess)
                TryCommitCurrentQuestionAnswer(asb, false);
            VeryFacade.Instance.SendNotification("EVT_CPP_OJ_JUDGE_COMPLETE", pei);
        }
    }
}

/*
 * Loads the starting code into the editor, detects unsubmitted edits, starts OJ and homework
 * submissions, and post-processes compiler error text. Error text can get regex-based line
 * remapping and table translation, or an AI translation or explanation fetched through WebAPI.
 * AddCommandCount chooses between ErrorExpalin and ErrorTranslate using IsAutoExplain. Both share
 * the errorTranslateCancelToken field, which each call replaces. Both use the isTranslateIng and
 * isClickNextIng flags on CPPNewErrorInfo to drop stale results. Finished results reach the UI
 * through VeryFacade notifications.
 */
using System;
using System.Reflection;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Newtonsoft.Json;
using System.Threading;
using Scripts.Application;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// 将代码块数据保存到特定文件夹路径下
        /// </summary>
        /// <param name="Codes"></param>
        /// <returns></returns>
        public async FSTask<bool> UnzipCodes(byte[] Codes)
        {
            // haveLoadCode stays false unless one of the branches below actually loads the code.
            byte[] bytes;
            bool haveLoadCode = false;
            // Caller-supplied bytes are used only in teacher mode; otherwise the code is fetched
            // from projectUrl. An empty url yields an empty, non-null array, so the loading branch
            // below still runs.
            if (Codes != null && _cppCodeCommonInfo.isTeacherMode)
            {
                bytes = Codes;
            }
            else
            {
                if (string.IsNullOrEmpty(_cppCodeCommonInfo.projectUrl))
                {
                    bytes = Array.Empty<byte>();
                }
                else
                {
                    bytes = await GetDataFromServer(_cppCodeCommonInfo.projectUrl);
                }
            }

            // A null result from GetDataFromServer skips loading, and the method returns false.
            if (bytes != null)
            {
                // For non-Skulpt IDEs the bytes are treated as source text. The decoded string is
                // kept in defaultCodeFromServer for later change detection, and is sent
                // Base64-encoded to the JS editor as its default value.
                if (_cppCodeCommonInfo.ideType != PythonSoftIdeType.Skulpt)
                {
                    defaultCodeFromServer = IL2CppUtility.GetEncodingBOMStr(bytes);
                    CallJsCode("SetEditorDefaultValue", Base64Decoder.Base64Encode(defaultCodeFromServer), true);
                    haveLoadCode = true;
                }
                else
                {
                    // For Skulpt the bytes are unpacked into a directory instead. skulptZipName is
                    // remembered as the default only if unpacking succeeded.
                    haveLoadCode = await UnzipFileToDir(bytes, _cppCodeCommonInfo.projectUrl);
                    if (haveLoadCode)
                    {
                        defaultskulptZipName = skulptZipName;
                    }
                }
            }

            return haveLoadCode;
        }

        /// <summary>
        /// Returns true when the editor content differs from the last known baseline. For Skulpt
        /// the IsCodeChanged check is used instead.
        /// </summary>
        async FSTask<bool> HasSubmitCodeChange()
        {
            string code = "";
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                bool isChanged = await IsCodeChanged();
                return isChanged;
            }
            else
            {
                code = await GetEditorString();
            }

            string currentCode;
            // The baseline is the user's uploaded draft if one was read, else the server default.
            // Example: draft empty, default "int main(){}", editor "int main(){}" gives false.
            if (string.IsNullOrEmpty(userDraftCode))//没有读入上传的代码
            {
                //为空则代表用的默认积木
                currentCode = defaultCodeFromServer;
            }
            else
            {
                //比较两个字符串是否相同
                currentCode = userDraftCode;
            }

            return currentCode.Equals(code) == false;
        }

        /// <summary>
        /// Runs only when CheckIdeIsReady(true) passes. isOJCompileIng stays true until
        /// SubmissionCode invokes its callback.
        /// </summary>
        async FSTask OnOJCompleteClicked()
        {
            if (CheckIdeIsReady(true))
            {
                _commonQuickInput?.CloseQuickInputView(true);
                SendSubmitEmptyHomework();

                isOJCompileIng = true;
                // The cache is cleared before querying, so the query below works on the cache
                // after this clear.
                ClearCachedAnswerParamBuilder();

                // Sets save type 1 and the AutoSave commit event on the builder returned from the
                // cache query.
                AnswerBuildParam.Builder answerParamBuilder = QueryCachedCommitAnswerParamBuilder(true).SetSaveType(1).SetCommitEventType(EventBuilder.EventType.AutoSave);

                // Any running program is stopped before the code is submitted.
                StopRun(false);

                await SubmissionCode(x => { isOJCompileIng = false; });

            }
        }

        async FSTask OnHomeWorkComplete()
        {
            // A submission that already passed in CC mode outside homework only shows the success
            // view. Every other case clears the cached builder and submits through
            // OnClickBtnHomeWork, which resets isOJCompileIng in its callback.
            if (_cppCodeCommonInfo.submitPass && _cppCodeCommonInfo.ptoSUseCCMode && !_cppCodeCommonInfo.isHomework)
            {
                ShowResultSuccess();
            }
            else
            {
                isOJCompileIng = true;

                ClearCachedAnswerParamBuilder();

                await OnClickBtnHomeWork(x => { isOJCompileIng = false; });
            }
        }

        /// <summary>
        /// Only REGEX_TRANSLATION mode changes the text. Line numbers are remapped with
        /// linePattern, with the flag set for the OJ IDE or debug mode, and then table translation
        /// is applied. In any other mode the message is returned as logged.
        /// </summary>
        async FSTask<string> ReplaceErrorMessage(string errorMsg, string[] linePattern, bool isJsToOJMode)
        {
            IL2Log.Log($"错误信息{errorMsg}", TAG);
            if (_cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.REGEX_TRANSLATION)
            {
                errorMsg = ReplaceRealCodeLine(errorMsg, linePattern, _cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ || isDebugMode);
                errorMsg = IL2CppUtility.ReplaceTranslateMessage(errorMsg);
            }
            return errorMsg;
        }

        async FSTask<bool> IfChangeWorkspace()
        {
            // The current code is saved first, so the directory hash reflects the editor contents
            // rather than a stale file.
            await SaveCodeToFile("");
            string workspacePath = ProjectPath + workspace;
            string workspaceHash = FileSystemOperationUtils.GetDirectoryHashString(workspacePath);
            // A hash different from _workspaceHash means the workspace changed.
            return workspaceHash != _workspaceHash;
        }

        public async FSTask<string> AddCommandCount(CPPNewErrorInfo newErrorInfo, string origionErrorMessage)
        {
            if (IsAutoExplain)
            {
                return await ErrorExpalin(newErrorInfo);
            }
            else
            {
                return await ErrorTranslate(newErrorInfo, origionErrorMessage);
            }
        }

        /// <summary>
        /// 错误翻译
        /// </summary>
        public async FSTask<string> ErrorTranslate(CPPNewErrorInfo newErrorInfo, string origionErrorMessage)
        {
            // Each call installs a fresh token. The request and the later notification checks both
            // read this shared field.
            errorTranslateCancelToken = new CancellationTokenSource();
            _cppNewCodeCommonTerminal.SwitchTranslateExplainMode(true);

            // isTranslateIng marks the request as in flight. If it is cleared elsewhere, the
            // checks after each await abandon this result and return the original text.
            newErrorInfo.AITranslateState = AITranslateState.None;
            newErrorInfo.isTranslateIng = true;
            (long start, string data) tagData = GetAuthorize().ToValueTuple();
            if (string.IsNullOrEmpty(origionErrorMessage)) { return string.Empty; }
            try
            {
                if (!newErrorInfo.isTranslateIng)
                {
                    return origionErrorMessage;
                }

                // Messages that IsNotNeedTranslate accepts are returned unchanged, and no service
                // call is made.
                if (IsNotNeedTranslate(origionErrorMessage))
                {
                    return origionErrorMessage;
                }

                var result = await WebAPI.Instance.CppErrorTranslate(tagData.start, tagData.data, origionErrorMessage, TRANSLATE_TIMEOUT_TIME, RETRY_MAX_COUNT, errorTranslateCancelToken.Token);


                if (!newErrorInfo.isTranslateIng) { return origionErrorMessage; }
                // errorCode mapping: 0 replaces the message with the translated text, -1 is a
                // timeout, -2 is a cancellation, and any other value is a failure. Outside success
                // the original message is kept.
                if (result.errorCode == 0)//请求错误码
                {
                    origionErrorMessage = result.data;
                    IL2Log.LogOnline("翻译接口请求成功");
                    newErrorInfo.AITranslateState = AITranslateState.Success;
                }
                else if (result.errorCode == -1)//超时
                {
                    IL2Log.LogOnline("翻译接口请求失败+AITranslateState.TimeOut", TAG);
                    newErrorInfo.AITranslateState = AITranslateState.TimeOut;
                }
                else if (result.errorCode == -2)
                {
                    newErrorInfo.AITranslateState = AITranslateState.Canncel;
                }
                else
                {
                    IL2Log.LogOnline("翻译接口请求失败+RETRY_MAX_COUNT");
                    newErrorInfo.AITranslateState = AITranslateState.Failed;
                }

            }
            catch (Exception e)
            {
                // Exceptions are logged, followed by a 200 ms pause, and counted as Failed.
                IL2Log.LogError(e.Message, $"{nameof(CppNewCodeViewController)}1-{nameof(ErrorTranslate)}");
                await FSTask.Delay(200);
                IL2Log.LogError($"翻译接口请求失败");
                newErrorInfo.AITranslateState = AITranslateState.Failed;
            }
            // The in-flight flag is cleared only if nothing abandoned the request. While
            // isClickNextIng is set, the panel is not updated.
            if (!newErrorInfo.isTranslateIng) { return origionErrorMessage; }
            newErrorInfo.isTranslateIng = false;
            if (!newErrorInfo.isClickNextIng)
            {
                try
                {
                    if (newErrorInfo.AITranslateState == AITranslateState.Success)
                    {
                        // Blank lines are removed and the text is split on splitChar. In regex
                        // mode an empty entry is inserted at index 3; otherwise -1 is passed.
                        origionErrorMessage = origionErrorMessage.RemoveEmptyLines();
                        int insertLineNum = _cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.REGEX_TRANSLATION ? 3 : -1;
                        string[] oriErrorPanelMessages = origionErrorMessage.SplitContentAndInsert(splitChar, "", insertLineNum);
                        newErrorInfo.errorTrnaslateInfo = oriErrorPanelMessages;
                        if (!errorTranslateCancelToken.IsCancellationRequested)
                            VeryFacade.Instance.SendNotification("EVT_CPP_ERROR_TRANSLATE", newErrorInfo);
                    }
                    else
                    {
                        // A cancellation returns without any notification. A timeout is folded
                        // into Failed from here on.
                        if (newErrorInfo.AITranslateState == AITranslateState.Canncel)
                        {
                            return origionErrorMessage;
                        }
                        newErrorInfo.AITranslateState = AITranslateState.Failed;
                        if (newErrorInfo.printContents != null)
                        {
                            // printContents are edited in place: the in-progress placeholder
                            // becomes the timeout text, and the array becomes the panel content.
                            for (int i = 0; i < newErrorInfo.printContents.Length; i++)
                            {
                                newErrorInfo.printContents[i] = newErrorInfo.printContents[i].ReplaceTargetStr(TRANSLATE_ING_NOENTER, TRANSLATE_TIMEOUT);
                            }
                            newErrorInfo.errorTrnaslateInfo = newErrorInfo.printContents;
                        }
                        else if (newErrorInfo.ojParserErrorResult != null)
                        {
                            // Without printContents, the OJ parser info gets the same placeholder
                            // swap, but only when it is non-empty.
                            if (!string.IsNullOrEmpty(newErrorInfo.ojParserErrorResult.Info))
                            {
                                var strError = newErrorInfo.ojParserErrorResult.Info.ReplaceTargetStr(TRANSLATE_ING_NOENTER, TRANSLATE_TIMEOUT);
                                newErrorInfo.errorTrnaslateInfo = new string[] { strError };
                            }
                        }
                        // The failure case still notifies, so the panel shows the timeout text
                        // instead of the in-progress text.
                        if (!errorTranslateCancelToken.IsCancellationRequested)
                            VeryFacade.Instance.SendNotification("EVT_CPP_ERROR_TRANSLATE", newErrorInfo);
                    }
                }
                catch (Exception e)
                {
                    IL2Log.LogError(e.Message, $"{nameof(CppNewCodeViewController)}2-{nameof(ErrorTranslate)}");
                }
            }
            return origionErrorMessage;
        }

        /// <summary>
        /// Mirrors ErrorTranslate, but requests an explanation by BlockID and returns the
        /// explanation text, or "" on any non-success.
        /// </summary>
        public async FSTask<string> ErrorExpalin(CPPNewErrorInfo newErrorInfo)
        {
            errorTranslateCancelToken = new CancellationTokenSource();
            _cppNewCodeCommonTerminal.SwitchTranslateExplainMode(true);
            newErrorInfo.AITranslateState = AITranslateState.None;
            newErrorInfo.isTranslateIng = true;
            (long start, string data) tagData = GetAuthorize().ToValueTuple();
            string explainData = "";
            try
            {
                if (!newErrorInfo.isTranslateIng) { return explainData; }

                // Uses the same timeout, retry count and shared cancellation token as the
                // translation request.
                var result = await WebAPI.Instance.CppErrorExplanation(tagData.start, tagData.data, newErrorInfo.BlockID, TRANSLATE_TIMEOUT_TIME, RETRY_MAX_COUNT, errorTranslateCancelToken.Token);
                if (!newErrorInfo.isTranslateIng) { return explainData; }
                // Same errorCode mapping as ErrorTranslate: 0 success, -1 timeout, -2 cancel,
                // other values failure.
                if (result.errorCode == 0)//请求错误码
                {
                    explainData = result.data;
                    newErrorInfo.AITranslateState = AITranslateState.Success;
                }
                else if (result.errorCode == -1)//超时
                {
                    newErrorInfo.AITranslateState = AITranslateState.TimeOut;
                }
                else if (result.errorCode == -2)
                {
                    newErrorInfo.AITranslateState = AITranslateState.Canncel;
                }
                else//其他错误，直接用原文
                {
                    newErrorInfo.AITranslateState = AITranslateState.Failed;
                }
            }
            catch (Exception e)
            {
                await FSTask.Delay(200);
                IL2Log.LogError($"翻译接口请求失败");
                newErrorInfo.AITranslateState = AITranslateState.Failed;
            }
            // Abandoned requests return before touching the flag or the panel.
            if (!newErrorInfo.isTranslateIng) { return explainData; }
            newErrorInfo.isTranslateIng = false;
            if (!newErrorInfo.isClickNextIng)
            {
                try
                {
                    if (newErrorInfo.AITranslateState == AITranslateState.Success)
                    {
                        // On success the panel shows the explanation as a single entry.
                        string[] oriErrorPanelMessages = new string[] { explainData };
                        newErrorInfo.errorTrnaslateInfo = oriErrorPanelMessages;
                        if (!errorTranslateCancelToken.IsCancellationRequested)
                            VeryFacade.Instance.SendNotification(IDENewErrorInfoPanelMediator.ShowNewErrorPanel, newErrorInfo);
                    }
                    else
                    {
                        // Cleared so the caller never receives partial data when the request did
                        // not succeed.
                        explainData = "";

                        if (newErrorInfo.AITranslateState == AITranslateState.Canncel)
                        {
                            return explainData;
                        }
                        newErrorInfo.AITranslateState = AITranslateState.Failed;

                        // Falls back to the locally parsed result for this error type. The panel
                        // shows Adv then Info, or only Info when Adv is empty.
                        var newErrorExplainInfo = await GetParserResultByCPPErrorType(newErrorInfo);
                        if (newErrorExplainInfo != null)
                        {
                            string adv = newErrorExplainInfo.Adv;
                            string info = newErrorExplainInfo.Info;
                            if (string.IsNullOrEmpty(adv))
                                newErrorInfo.errorTrnaslateInfo = new string[] { info };
                            else
                                newErrorInfo.errorTrnaslateInfo = new string[] { adv, info };
                        }

                        // Notifies even when the fallback returned null, leaving
                        // errorTrnaslateInfo as it was.
                        if (!errorTranslateCancelToken.IsCancellationRequested)
                            VeryFacade.Instance.SendNotification(IDENewErrorInfoPanelMediator.ShowNewErrorPanel, newErrorInfo);
                    }
                }
                catch (Exception e)
                {
                    IL2Log.LogError(e.Message, $"{GetType().Name}-{MethodBase.GetCurrentMethod().Name}");
                }
            }
            return explainData;
        }
    }
}

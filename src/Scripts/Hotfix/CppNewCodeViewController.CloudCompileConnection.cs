/*
 * Saves C++ answers and manages the WebSocket link to a compile service that can be local or
 * cloud. SaveOneCppSoftAnswer uploads the project, and a capture image when one is given, at the
 * same time, then builds and commits an answer. CreateCCWsConnect builds the WSClient once and
 * wires its events, and SwitchCCWsConnectAsync tears it down and rebuilds it for the other mode.
 * HandleCCWsTaskMessage drops messages from other sessions and turns run errors into terminal
 * output, dialogs or a forced switch to cloud. A compile-finished event sends the stored code to
 * run, and a run reply with matching msgId and sessionKey starts the task.
 */
using System;
using Dravilix.Morton3D.Player;
using LitJson;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        #region CC closeProcess

        /// <summary>
        /// Clears isOJCompileIng whatever value x has.
        /// </summary>
        private void OJActionWhileCompileIng(bool x)
        {
            isOJCompileIng = false;
        }

        /// <summary>
        /// Commits with save type 5 and isRight 2, using the uploaded project URL and the capture
        /// URL, which stays empty when captureData is null.
        /// </summary>
        public async FSTask SaveOneCppSoftAnswer(byte[] captureData, int retryTimes = 3)
        {
            global::IL2Log.LogOnline("alex--- save one CPP soft answer", TAG);

            
            string captureUrl = "";
            
            // The "N" format gives 32 hex digits with no hyphens; this id is passed to
            // UploadFileToServer.
            var localId = System.Guid.NewGuid().ToString("N");
            // Started before the capture upload so the two uploads overlap instead of running one
            // after the other.
            var uploadUrlTask = UploadFileToServer(localId);
            
            if (captureData != null)
            {
                FSTask<string> captureUrlTask = this._courseProxy.LearningProxy.UploadFile(".jpg", captureData);
                // Waits until both tasks report completion; both Result values are read only after
                // this point.
                await FSTask.When(() => uploadUrlTask.IsCompleted && captureUrlTask.IsCompleted);
                captureUrl = captureUrlTask.Result;
            }
            else
            {
                await uploadUrlTask;
            }

            Debug.LogFormat("alex--- save one answer with url {0} and capture url {1}", uploadUrlTask.Result, captureUrl);

            // Editable data is fetched only after the uploads finish, so it comes after the
            // project URL in time.
            string editableData = await GetEditableData();
            AnswerBuildParam.Builder paramBuider = AnswerBuildParam.Builder.NewBuilder();
            paramBuider.SetProjectUrl(uploadUrlTask.Result).SetCaptureUrl(captureUrl)
                .SetEditableData(editableData, this._cppCodeCommonInfo.projectExtendJsonMD5,
                this._cppCodeCommonInfo).SetSaveType(5)
                .SetRunTimes(runClickTimes).SetIsRight(2).SetCommitEventType(EventBuilder.EventType.None);

            this.TryCommitCurrentQuestionAnswer(paramBuider);
        }

        /// <summary>
        /// Does not read captureData or needProject; it returns the cached builder with save type 1
        /// and the given event type.
        /// </summary>
        public async FSTask<AnswerBuildParam.Builder> GetCppCommitAnswerParamBuilder(byte[] captureData, bool needProject, EventBuilder.EventType eventType)
        {
            AnswerBuildParam.Builder builder = QueryCachedCommitAnswerParamBuilder(true);

            builder.SetSaveType(1);
            builder.SetCommitEventType(eventType);
            return builder;
        }

        #endregion

        #region CC WebSocket

        /// <summary>
        /// Does nothing while wsClient already exists. Local mode first fetches a test account and
        /// logs in with it; otherwise the app proxy's user and token are used. Exceptions are
        /// logged with logType 2 and are not thrown on.
        /// </summary>
        private async FSTask CreateCCWsConnect()
        {
            try
            {
                if (wsClient == null)
                {
                    CustomLogCC("初始化", "WebSocket");
                    var url = wsServerUrl;
                    if (isLocalMode)
                    {
                        var (newUserId, newAccessToken) = await WebAPI.Instance.GenTestToken();
                        if (string.IsNullOrEmpty(newAccessToken))
                        {
                            await ShowCCMsgBoxWithWebCapture("提示", "云编译模式，获取测试账号失败", VeryFS.Framework.Runtime.MsgBoxType.OneButton);
                            // Returning here leaves wsClient null, so a later call tries the whole
                            // setup again.
                            return;
                        }

                        _appProxy.DoAccessLogin(newUserId, newAccessToken);
                        wsClient = new WSClient(url, newUserId, newAccessToken, 3000);
                    }
                    else
                    {
                        wsClient = new WSClient(url, this._appProxy.UserId, this._appProxy.AccessToken, 3000);
                    }
                    // Handlers are attached before Connect so events raised during connecting
                    // reach them.
                    wsClient.OnRecievedMessage += HandleCCWsMessage;
                    wsClient.OnConnected += OnCCWsConnect;
                    wsClient.OnDisconnected += OnCCWsDisconnected;
                    wsClient.OnUpdate += UpdateCCWs;
                    wsClient.OnMsgCacheOverFlow += OnCCWsMsgCacheOverFlow;
                    wsClient.Connect();
                    CustomLogCC("初始化结束", "WebSocket");
                }
            }
            catch (Exception ex)
            {
                string info = ex.Message + "\nTrace:\n" + ex.StackTrace;
                CustomLogCC("初始化失败", info, logType: 2);
            }
        }

        /// <summary>
        /// Closes the socket first; the forced switch to cloud only happens when enableLocalCC is
        /// set.
        /// </summary>
        private async FSTask TryDisconnectCCWsAndChangeToCloud(bool isAutoSwitch, int errCode)
        {
            CloseCCWs();

            if (enableLocalCC)
            {
                await CCForceChangeToCloud(true, true, errCode);
            }
        }

        private async FSTask SwitchCCWsConnectAsync(bool isLocal, bool showHint, bool isAutoSwitch, int errCode)
        {
            // A request for local mode while a local socket is already connected is ignored,
            // unless debug mode is on, which always reconnects.
            if (isLocal && isLoaclWsConnected && !_cppCodeCommonInfo.isEnableDebugMode) return;
            CppCloudCompilationDef.useLocalWs = isLocal;
            if (_isRunning)
            {
                // A running task is marked stopped before its socket is replaced.
                CCSetIDEWebRunStatus(false, true);
            }

            CCWsTrackServerChange(isLocal, isAutoSwitch, errCode);

            // CreateCCWsConnect does nothing while wsClient is non-null, so this relies on
            // DestroyCCWsClient to clear it before the rebuild.
            DestroyCCWsClient();
            await CreateCCWsConnect();
            if (showHint)
            {
                CppNewCCShowHint(CppCloudCompilationDef.useLocalWs ? "已切换为本地编译" : "已切换为云编译服务");
            }
        }

        private async FSTask HandleCCWsTaskMessage(JsonData msg, JsonData body)
        {
            // seqId only moves up: with seqId 10, a message with 8 leaves it at 10 and one with 12
            // raises it to 12.
            if (msg.ContainsKey("seqId"))
            {
                long tSeqId = (long)msg["seqId"];
                if (tSeqId > seqId)
                {
                    seqId = tSeqId;
                }
            }

            string msgId = msg.ReadString("msgId", "");
            JsonData data = body.ContainsKey("data") ? body["data"] : null;
            if (data == null)
            {
                CustomLogCC("业务消息格式错误", msg.ToJson(), logType: 2);
                return;
            }

            string eventType = data.ReadString("event", "");

            string tSessionKey = data.ReadString("sessionKey");
            // A reply to the last run request is accepted even when its sessionKey differs from
            // the stored one, which is null right after a compile event.
            bool isLastRunMsg = msgId == lastRunMsgKey;
            if (tSessionKey != sessionKey && !isLastRunMsg)
            {
                CustomLogCC($"sessionKey不匹配 {sessionKey}", msg.ToJson(), logType: 1);
                return;
            }
            // Any nonzero runErrCode takes the error path and returns without reaching the event
            // switch.
            int runErrCode = data.ReadInt("runErrCode");
            if (runErrCode != 0)
            {
                string ccErrorMsg = ConvertCCWsErrorCode(runErrCode);
                string errorMsg = data.ReadString("runErrMsg", "");
                CustomLogCC("收到执行错误消息", msg.ToJson());
                
                CustomLogCC("运行错误", errorMsg, ccErrorMsg, logType: 1);

                if(sessionKey == null)
                    SetTerminalRunState(TerminalRunState.Failed);
                
                CCWsTraceTastWaitTime(false, runErrCode);

                CCSetIDEWebRunStatus(false, true);
                bool isCompileId = eventType == "code_status_compile";
                // Log changes are ignored for compile-stage errors, replies to the run request, or
                // when no session is set.
                var ignoreModifiyLog = isCompileId || isLastRunMsg || sessionKey == null;
                switch (runErrCode)
                {
                    // Code 7 is a code error: it goes through the error filter, and the last flag
                    // is false only for compile-stage errors.
                    case 7:
                        SetTerminalRunState(TerminalRunState.Failed);
                        PrintCodeError2TerminalByErrorFilter(errorMsg ?? "", true, true, ignoreModifiyLog, !isCompileId);

                        break;
                    // Codes 499 and 500 show a dialog. The text comes from ErrorCodeDescriptions
                    // and falls back to runErrMsg when the code is not listed, and students
                    // outside local mode then get the chat view.
                    case 499:
                    case 500:
                        ActionWhileInQuiz(async () => { 
                            CppCloudCompilationDef.ErrorCodeDescriptions.TryGetValue(runErrCode, out string errorDescription);
                            int r = await this.ShowCCMsgBoxWithWebCapture("MsgBoxStyle7.Common", "服务器错误", $"错误代码:{runErrCode},{errorDescription ?? errorMsg}", "联系老师", "");
                            if (!isLocalMode && _appProxy.isStudent)
                            {
                                Facade.SendNotification("EVT_IM_SHOW_CHAT_VIEW");
                            }
                        });
                        break;
                    // Code 5 shows the server's own message; other codes show the text from
                    // ConvertCCWsErrorCode.
                    case 5:
                        PrintCustomError2TerminalWithoutModify(errorMsg ?? "", checkAfter: true);
                        break;
                    default:
                        PrintCustomError2TerminalWithoutModify(ccErrorMsg ?? "", checkAfter: true);
                        break;
                }
                
                // A code missing from LocalCCValidErrorDic forces cloud mode, and the switch is
                // permanent only if the code is in LocalCCForbidWhenRunErrorDic. For example, a
                // code in neither table switches with forbidForever false.
                if (!CppCloudCompilationDef.LocalCCValidErrorDic.ContainsKey(runErrCode))
                {
                    bool forbidForever = CppCloudCompilationDef.LocalCCForbidWhenRunErrorDic.ContainsKey(runErrCode);
                    await CCForceChangeToCloud(true, forbidForever, runErrCode);
                }
                return;
            }
            CustomLogCC($"Handle task msg: {eventType}.", msg.ToJson() ?? "");
            switch (eventType)
            {
                // Compiling finished: the session keys are reset, then the stored code is sent to
                // run and cleared so it is sent only once.
                case "code_status_compile":
                    lastRunMsgKey = null;
                    sessionKey = null;
                    CCWsTraceTastWaitTime();
                    ClearCCTaskData();
                    SendCCWsRunCode(ccCode);
                    ccCode = string.Empty;

                    break;
                case "code_status_running":
                case "code_run":
                    var isMsgIdMatch = msgId == lastRunMsgKey;
                    var hasValidSessionKey = !string.IsNullOrEmpty(tSessionKey);
                    CCWsTraceTastWaitTime();
                    // Both the msgId match and a non-empty sessionKey are needed. The log shows
                    // the session key when the ids matched, otherwise "msgId != lastRunMsgKey".
                    if (!isMsgIdMatch || !hasValidSessionKey)
                    {
                        var errMsg = !isMsgIdMatch ? "运行代码错误，msgId不匹配" : "运行代码错误，sessionKey为空";
                        CustomLogCC(errMsg, isMsgIdMatch ? (tSessionKey??"null") : (msgId??"null") +" != "+ (lastRunMsgKey ?? "null"));
                        ClearCCTaskData();
                        CCSetIDEWebRunStatus(false, true);
                    }
                    else
                    {
                        ClearCCTaskData();
                        // OnCCWsTaskStart receives the new session key, which later messages are
                        // filtered against.
                        OnCCWsTaskStart(tSessionKey, data);

                        WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_cpp_code_message", new JsonData()
                        {
                            ["local"] = enableLocalCC,
                            ["event"] = eventType,
                            ["cost"] = GetCppCodeCost(msgId)
                        }, 0));
                    }

                    break;
                case "code_status_stop":
                case "code_stop":
                    OnCCWsTaskStop(eventType);
                    break;
                case "code_running_output":
                    // Each output event passes only its userOut text on to its handler.
                    HanldeCCWsOutput(data.ReadString("userOut"));
                    break;
                case "code_running_gdb_var_output":
                    HanleCCWsGbdVarOutput(data.ReadString("userOut"));
                    break;
                case "code_running_gdb_output":
                    HanleCCWsGbdOutput(data.ReadString("userOut"));
                    break;
                // Unknown event types are only logged, as warnings with logType 1.
                default:
                    CustomLogCC("不支持的消息类型", $"{eventType} -> {msg.ToJson()}", logType: 1);
                    break;
            }
        }

        /// <summary>
        /// Captures the web view before showing the dialog and ends the capture after the user
        /// answers. On an exception it logs and returns 0 instead of the dialog's result.
        /// </summary>
        private async FSTask<int> ShowCCMsgBoxWithWebCapture(string title, string msg, VeryFS.Framework.Runtime.MsgBoxType type = VeryFS.Framework.Runtime.MsgBoxType.Ok)
        {
            int result;
            try
            {
                await UIUtil.BeginCaptureWebView(logTag, true, true);
                result = await UIModule.MsgBox(title ?? "", msg ?? "", type);
                UIUtil.EndCaptureWebView(logTag);
                return result;
            }
            catch (Exception ex)
            {
                string info = ex.Message + "\n" + ex.StackTrace;
                CustomLogCC("", info, "", logType: 2);
            }

            return 0;
        }

        #endregion
    }
}

/*
 * Sends C++ code to a cloud compile service over the websocket client and reacts to what comes
 * back. Outgoing compile, stop and input requests are wrapped by GenCCWsMsg. Incoming text is
 * parsed and routed by its "type", and nonzero errCode values are handled before any routing.
 * Program output is scanned for [[**CMD_...**]] tokens that drive variable access, Scratch runs,
 * input waits and task results, while other text goes to the terminal. The compile request sets
 * lastRunMsgKey and clears sessionKey, and only OnCCWsTaskStart sets sessionKey again, so stop and
 * input requests are refused until the task has started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using SensorsAnalytics;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Sends the code as a single main.cpp entry, with compileOLevel 2 when O2 is enabled in
        /// the common info and 0 otherwise. If the send succeeds, the IDE is marked running, the
        /// terminal waits and the timeout countdown starts. If it fails, the message is handed to
        /// the reconnect path, so the auth handler can resend it once the socket re-authenticates.
        /// </summary>
        private void SednCCWsCompileCode(string code)
        {
            JsonData codeFiles = new JsonData();
            codeFiles.Add(new JsonData
            {
                ["fileName"] = "main.cpp",
                ["content"] = code
            });
            JsonData bodyJson = new JsonData
            {
                ["event"] = "code_compile",
                ["content"] = new JsonData
                {
                    ["codeFiles"] = codeFiles,
                    ["language"] = 7, // 固定值
                    ["compileOLevel"] = _cppCodeCommonInfo.isO2CompileEnable ? 2 : 0,
                }
            };
            JsonData msg = GenCCWsMsg("message", bodyJson);
            // The request's msgId is kept as lastRunMsgKey, and sessionKey is cleared. From here
            // until the server reports the task start, StopCodeCC sends nothing and SendCCWsInput
            // refuses input.
            lastRunMsgKey = msg.ReadString("msgId");
            sessionKey = null;
            // The compile request passes false as SendMsg's second argument, while the stop and
            // input requests pass true.
            if (wsClient.SendMsg(msg, false))
            {
                CustomLogCC("预编译", msg.ToJson());
                CCSetIDEWebRunStatus(true);
                SetTerminalRunState(TerminalRunState.Wait);
                CCStartTaskOutOfTimeCheck();
            }
            else
            {
                StartWsReconnectingOnPlayCode(msg);
            }
        }

        #region ws重连

        /// <summary>
        /// Only the first failed send while reconnecting is cached, because a later call returns
        /// early and keeps the earlier message. The net status flag tells the terminal whether a
        /// message is being held.
        /// </summary>
        private void StartWsReconnectingOnPlayCode(JsonData msg)
        {
            if (isWsReconnectingOnPlay)
                return;
            CppNewCodeCommonTerminal.SetCCNetStatus(CppNewCodeCommonTerminal.CCNetState.Connecting, msg != null);
            isWsReconnectingOnPlay = true;
            wsReconnectCachedMsg = msg;
        }

        /// <summary>
        /// Clears the cached message and the reconnect flag and cancels the reconnect timer.
        /// isResetTryTimes zeroes reconnectedTimes, and isForceStop also stops the IDE run and the
        /// debug task. isResetNetStatus puts the terminal indicator back to None; the auth handler
        /// passes false for it so the Connected indicator stays visible.
        /// </summary>
        private void StopWsReconnectingOnPlayCode(bool isResetTryTimes = true, bool isForceStop = false, bool isResetNetStatus = true)
        {
            wsReconnectCachedMsg = null;
            isWsReconnectingOnPlay = false;
            wsReconnectOnPlayTimer?.Cancel();
            wsReconnectOnPlayTimer = null;
            if (isResetTryTimes)
            {
                reconnectedTimes = 0;
            }
            if(isForceStop)
            {
                CCSetIDEWebRunStatus(false, isForceStop);
                OnCCDebugTaskStop();
            }
            if (isResetNetStatus)
            {
                CppNewCodeCommonTerminal.SetCCNetStatus(CppNewCodeCommonTerminal.CCNetState.None);
            }
        }

        #endregion

        /// <summary>
        /// Does nothing without a sessionKey, which covers both a task that has not started yet and
        /// one whose data has been cleared.
        /// </summary>
        private void StopCodeCC()
        {
            if (string.IsNullOrEmpty(sessionKey))
                return;
            JsonData bodyJson = new JsonData
            {
                ["event"] = "code_stop",
                ["content"] = new JsonData
                {
                    ["sessionKey"] = sessionKey,
                }
            };
            JsonData msg = GenCCWsMsg("message", bodyJson);
            wsClient.SendMsg(msg, true);
        }

        /// <summary>
        /// Carries both user stdin and the replies to command tokens, and it needs an active
        /// sessionKey. The log title only tells the two kinds apart.
        /// </summary>
        private void SendCCWsInput(string input)
        {
            if(string.IsNullOrEmpty(sessionKey))
            {
                CustomLogCC("StopCode", "任务尚未建立或已结束!", null, 1);
                return;
            }
            JsonData bodyJson = new JsonData
            {
                ["event"] = "code_running_input",
                ["content"] = new JsonData
                {
                    ["input"] = input,
                    ["sessionKey"] = sessionKey
                }
            };
            // The pattern accepts "[[**CMD_" followed by one or more characters that are not ']',
            // whitespace or '*', then "**]]". For example "[[**CMD_SET_VARIABLE**]]|::|x" matches,
            // while "[[**CMD_ A**]]" does not because of the space.
            string title = Regex.Match(input, @"\[\[\*\*CMD_[^\]\s\*]+?\*\*\]\]").Success ? "[CMD IO] 发送输入" : "[Normal IO] 发送输入";
            CustomLogCC(title, input);
            JsonData msg = GenCCWsMsg("message", bodyJson);
            wsClient.SendMsg(msg, true);
        }

        /// <summary>
        /// The JsonData overload runs inside the try, so invalid JSON and any exception thrown
        /// while handling the message are both logged with the raw text instead of propagating.
        /// </summary>
        private void HandleCCWsMessage(string msgStr)
        {
            try
            {
                JsonData msg = JsonMapper.ToObject(msgStr);
                HandleCCWsMessage(msg);
            }
            catch(Exception e)
            {
                CustomLogCC("消息格式错误: " + msgStr + " \n", e.Message, e.StackTrace, 2);
            }
        }

        /// <summary>
        /// Also re-entered for each element of a "recover" batch, with the same rules applied to
        /// each element.
        /// </summary>
        private void HandleCCWsMessage(JsonData msg)
        {
            if (msg == null)
                return;

            // A message needs both "body" and "type"; otherwise it is logged as malformed and
            // dropped.
            if (!msg.ContainsKey("body") || !msg.ContainsKey("type"))
            {
                CustomLogCC("消息格式错误", msg.ToJson(), null, 2);
                return;
            }

            string type = msg["type"].ToString();
            JsonData body = (JsonData)msg["body"];
            // errCode defaults to 0 when missing, so a body without it goes straight to the type
            // switch.
            int errorCode = body.ReadInt("errCode", 0);
            string errorMsg = body.ReadString("errMsg");
            string errorCodeConvert = ConvertCCWsErrorCode(errorCode);

            // Only codes that reach the default branch raise the message box. Code 5002 calls
            // nothing in the switch, but it still passes through the shared logging and run stop
            // below.
            bool showMsgBox = false;
            // 异常消息处理
            if (errorCode != 0)
            {
                CustomLogCC("收到连接错误消息", msg.ToJson());
                // 5003, 5004 and 5007 go to OnCCWsError without a dialog, 10001 only shows a queue
                // hint, and any other code calls OnCCWsError and asks for a dialog.
                switch (errorCode)
                {
                        // 这些错误在另外的回调展示过了，收到后直接当success处理
                    case 5002:
                        break;
                    case 5003:
                    case 5004:
                    case 5007:
                        OnCCWsError(errorCode);
                        break;
                    case 10001:
                        CppNewCCShowHint("当前系统繁忙，排队中，请稍后再试");
                        break;
                    default:
                        showMsgBox = true;
                        OnCCWsError(errorCode);
                        break;
                }
                
                CustomLogCC("消息异常", errorMsg, errorCodeConvert, 2);
                // Runs only during a quiz and only while a run is active. It force-stops the run
                // and, if a dialog was requested, shows the ErrorCodeDescriptions entry or falls
                // back to errMsg. Outside local mode it then opens the chat view.
                ActionWhileInQuiz(async () =>
                {
                    if (_isRunning)
                    {
                        CCSetIDEWebRunStatus(false, true);
                        if (showMsgBox)
                        {
                            CppCloudCompilationDef.ErrorCodeDescriptions.TryGetValue(errorCode, out string errorDes);
                            await ShowCCMsgBoxWithWebCapture(
                                "MsgBoxStyle7.Common",
                                "服务器错误",
                                $"错误代码:{errorCode},{errorDes ?? errorMsg}",
                                "联系老师",
                                ""
                            );
                            // 采用在平台会话窗口申请
                            if (!isLocalMode)
                                Facade.SendNotification("EVT_IM_SHOW_CHAT_VIEW");
                        }
                    }
                });
                // Every message with a nonzero errCode ends here, so the type switch below only
                // sees messages whose errCode is 0.
                return;
            }

            switch (type)
            {
                // == 鉴权回调
                case "auth":
                    // An auth message without "data" is ignored.
                    if (!body.ContainsKey("data"))
                        return;
                    JsonData data = body["data"];
                    bool isAuth = data.ReadBool("authed");
                    CustomLogCC(isAuth ? "鉴权成功" : "鉴权失败", errorMsg, errorCode.ToString(), isAuth ? 0 : 2);
                    // 鉴权失败，回到本地模式
                    if (!isAuth)
                    {
                        // Auth failure clears the websocket state through ClearCCWs and stops
                        // handling this message.
                        ClearCCWs();
                        return;
                    }
                    // 重置ws的sessionid
                    string newSessionId = data.ReadString("sessionId", null);
                    // 如果不一样证明是并发导致的，接下来需要停止并重置客户端
                    if (wsClient.sessionId != newSessionId && !string.IsNullOrEmpty(wsClient.sessionId))
                    {
                        // The id check applies only when the client already holds a non-empty
                        // sessionId, so a first id is always accepted. A different id while one is
                        // held is reported as error 1005.
                        CustomLogCC("鉴权失败", newSessionId + " != " + wsClient.sessionId, null, 2);
                        OnCCWsError(1005);
                        return;
                    }
                    CustomLogCC("鉴权成功", "Refresh sessionId " + wsClient.sessionId + " -> " + newSessionId);
                    // 发送恢复
                    if (wsClient.sessionId != null)
                    {
                        // Recover is requested when the client already had a sessionId, meaning
                        // this is a re-auth, and it is sent before the id is overwritten.
                        SendCCWsRecover();
                    }
                    wsClient.sessionId = newSessionId;
                    
                    // After a reconnect started by a failed play, a cached message is resent and
                    // the timeout check restarts. With nothing cached, the run is force-stopped
                    // and the user is asked to press run again. In both cases the net status stays
                    // in place so it can show Connected.
                    if (isWsReconnectingOnPlay)
                    {
                        if (wsReconnectCachedMsg != null)
                        {
                            wsClient.SendMsg(wsReconnectCachedMsg);
                            StopWsReconnectingOnPlayCode(true, false, false);
                            CCStartTaskOutOfTimeCheck();
                        }
                        // 没有缓存消息证明是id第一次分配，置为异常
                        else
                        {
                            CppNewCCShowHint("服务重连成功，请重新点击运行！");
                            StopWsReconnectingOnPlayCode(true, true, false);
                        }
                        CppNewCodeCommonTerminal.SetCCNetStatus(CppNewCodeCommonTerminal.CCNetState.Connected, false);
                        // After 2000 ms the Connected indicator returns to None, unless the timer
                        // was cancelled first.
                        wsReconectedTimer = FSTimer.Create(2000, (isCancle) => { 
                            if(isCancle)
                                return;
                            wsReconectedTimer = null;
                            CppNewCodeCommonTerminal.SetCCNetStatus(CppNewCodeCommonTerminal.CCNetState.None, false);
                        });
                    }
                    else
                    {
                        // An auth that was not part of a play reconnect resets the try count,
                        // force-stops any run and resets the indicator.
                        StopWsReconnectingOnPlayCode(true, true);
                    }
                    
                    break;

                // == 全局的推送
                case "notify":
                    // "content" is optional, and a notify message without it is ignored.
                    JsonData notifyContent = body.ContainsKey("content") ? (JsonData)body["content"] : null;
                    if (notifyContent != null)
                    {
                        string notifyMsg = notifyContent.ReadString("msg");
                        CustomLogCC("推送", notifyMsg);
                        ActionWhileInQuiz(async () => await ShowCCMsgBoxWithWebCapture("服务器推送", notifyMsg));
                    }
                    break;

                // == 运行任务 
                case "message":
                    // Task lifecycle messages, tied to lastRunMsgKey and sessionKey, are handled
                    // by HandleCCWsTaskMessage.
                    HandleCCWsTaskMessage(msg, body);
                    break;

                // == 服务器异常
                case "disconnect":
                    CustomLogCC("服务器主动断开连接", errorMsg, null, 2);
                    // A server-side disconnect is routed as error 1004. During a quiz a dialog is
                    // awaited before the run is force-stopped.
                    OnCCWsError(1004);
                    ActionWhileInQuiz(async () =>
                    {
                        await ShowCCMsgBoxWithWebCapture("云编译服务器异常", "服务器主动断开连接: " + errorMsg);
                        CCSetIDEWebRunStatus(false, true);
                    });
                    break;

                // == 恢复连接
                case "recover":
                    // isRecovering is true only while the batch elements are dispatched.
                    // ResendCachedMessages runs whether or not the body was an array.
                    if (body.IsArray)
                    {
                        wsClient.isRecovering = true;
                        foreach(JsonData ar in msg["body"])
                            HandleCCWsMessage(ar);
                        wsClient.isRecovering = false;
                    }
                    wsClient.ResendCachedMessages();
                    break;

                // == 通信异常
                case "error":
                    // Unlike the nonzero errCode path, this stops the run during a quiz whether or
                    // not a run is active, and always shows the dialog.
                    CustomLogCC("服务器异常", errorMsg, errorCodeConvert, 2);
                    ActionWhileInQuiz(async () =>
                    {
                        CCSetIDEWebRunStatus(false, true);
                        await ShowCCMsgBoxWithWebCapture("服务器错误", $"[{errorCodeConvert}]{errorMsg}");
                    });
                    break;

                // == 心跳
                case "heartbeat":
                    OnCCWsMessageHeartbeat(msg, body);
                    break;
            }
        }

        // 从msgId中解析代码开始运行的时间戳
        public bool GetRunCodeStartTime(string msgId, out long timestamp)
        {
            // Splits on ':' dropping empty segments, trims the last one and parses it as a long.
            // For example "task:42:1500" gives true and 1500, while null, blank or a non-numeric
            // tail gives false with timestamp 0.
            timestamp = 0;

            if (string.IsNullOrWhiteSpace(msgId))
                return false;

            // 以冒号分割，取最后一个内容
            string[] parts = msgId.Split(':', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return false;

            string lastPart = parts[parts.Length - 1].Trim();

            // 尝试解析为数字
            if (!long.TryParse(lastPart, out timestamp))
                return false;

            return true;
        }

        // 与server发时间对应的代码执行时间耗时
        private long GetCppCodeCost(string msgId)
        {
            // For example, if the local clock reads 5000 ms and the msgId ends in ":3200", the
            // cost is 1800. A msgId that cannot be parsed gives 0.
            if (GetRunCodeStartTime(msgId, out var waitingTimestamp))
            {
                long serverCost = TimeUtil.GetTimestampMillisecond() - waitingTimestamp;
                return serverCost;
            }
            return 0;
        }

        private void OnCCWsMessageHeartbeat(JsonData msg, JsonData body)
        {
            // Takes the local millisecond clock minus the server's "ts", so the result includes
            // any offset between the two clocks. For example, now 1250 and ts 1200 gives 50ms.
            long serverTs = body.ReadLong("ts");
            long rtt = TimeUtil.GetTimestampMillisecond() - serverTs;
            CustomLogCC("心跳 RTT", $"{rtt}ms");
        }

        /// <summary>
        /// The server's task key becomes sessionKey, which enables stop and input requests.
        /// lastRunMsgKey is cleared because the compile request has now been answered.
        /// </summary>
        private void OnCCWsTaskStart(string taskKey, JsonData data)
        {
            sessionKey = taskKey;
            lastRunMsgKey = null;
            CCSetIDEWebRunStatus(true);
            SetTerminalRunState(TerminalRunState.Success);
            OnCCDebugTaskStart(data);
            CustomLogCC("开始运行", "", null, 0);
        }

        private void OnCCWsTaskStop(string errMsg = "")
        {
            CustomLogCC("代码正常结束", errMsg, null);
            ClearCCTaskData();
            // forceStop is true unless the view is in Scratch mode without debug mode, so a plain
            // Scratch-mode run is not stopped through StopRun here.
            CCSetIDEWebRunStatus(false, !_cppCodeCommonInfo.IsCCScratchMode || isCCDebugMode);
            OnCCDebugTaskStop();
        }

        /// <summary>
        /// Always updates the window and terminal running flags. StopRun(false) and the debug stop
        /// happen only when turning off, with forceStop set, while _isRunning is still true.
        /// </summary>
        private void CCSetIDEWebRunStatus(bool isRunning, bool isForceStop = false)
        {
            Window_ToggleRunningStatus(isRunning);
            CppNewCodeCommonTerminal.OnCCCodeStatusChange(isRunning);
            if (!isRunning && _isRunning && isForceStop)
            {
                StopRun(false); // 会触发原脚本的停止控件
                OnCCDebugTaskStop();
            }
        }

        #region io核心

        /// <summary>
        /// Splits on '\n' and puts the newline back on every line but the last, so the original
        /// text can be rebuilt. Plain lines collect in ccUserOutSb, and the buffer is flushed
        /// before each command so output keeps its order. For example "a\nb[[**CMD_DEBUG_LOG**]]hi"
        /// prints "a\n", prints "b", then logs "hi".
        /// </summary>
        private void HanldeCCWsOutput(string output)
        {
            if (string.IsNullOrEmpty(output))
                return;
            // ccUserOutSb is a shared field, so it is cleared before each chunk is processed.
            ccUserOutSb.Clear();
            string[] lines = output.Split('\n');
            int len = lines.Length;
            for (int i = 0; i < len; i++)
            {
                string line = lines[i];
                if (i < len - 1)
                    line += "\n";
                Match match = Regex.Match(line, @"\[\[\*\*CMD_[^\]\s\*]+?\*\*\]\]");
                if (match.Success)
                {
                    // The buffered plain text is printed before the command line's own prefix
                    // text, so output keeps its order.
                    PrintCacheNormalOutput(ccUserOutSb);

                    // 分割普通输出和命令
                    (string userOutput, string cmdOut) = SplitCmdOutput(line);
                    // 处理普通输出
                    if (!string.IsNullOrEmpty(userOutput))
                    {
                        HandleNormalOutput(userOutput);
                    }
                    float et = Time.realtimeSinceStartup;
                    CustomLogCC($"[CMD IO] [{seqId}] [{et}] 收到输出", cmdOut);
                    string trimedCmdOut = cmdOut.TrimEnd('\n');
                    // Arguments are separated by "|::|" after the trailing newline is removed, and
                    // strs[0] holds the token. For example
                    // "[[**CMD_SET_VARIABLE**]]|::|score|::|10" gives name "score" and value "10".
                    string[] strs = trimedCmdOut.Split("|::|");
                    // Dispatch uses the first token found in the line, and the reply echoes the
                    // token so the remote side can pair it with its request.
                    switch (match.Value)
                    {
                        case "[[**CMD_GET_VARIABLE**]]":
                            string v1 = Window_GetVariable(strs[1]);
                            SendCCWsInput($"[[**CMD_GET_VARIABLE**]]|::|{strs[1]}|::|{v1}");
                            break;
                        case "[[**CMD_SET_VARIABLE**]]":
                            Window_SetVariable(strs[1], strs[2]);
                            SendCCWsInput($"[[**CMD_SET_VARIABLE**]]|::|{strs[1]}");
                            break;
                        case "[[**CMD_WAIT_VARIABLE_EQUALS**]]":
                            // Returns at once; the acknowledgement is sent later by the polling
                            // loop once the value matches.
                            WaitUntilVariableEquals(strs[1], strs[2]);
                            break;
                        case "[[**CMD_RUN_SCRATCH**]]":
                            Window_RunScratchProject();
                            SendCCWsInput("[[**CMD_RUN_SCRATCH**]]");
                            break;
                        case "[[**CMD_SHOW_CONSOLE**]]":
                            // Prints everything after the token with the token removed, keeping
                            // the trailing newline.
                            PrintToTerminal(cmdOut.Replace("[[**CMD_SHOW_CONSOLE**]]", "") ?? "");
                            break;
                        case "[[**CMD_NORMAL_INPUT**]]":
                            WsCCWaitInput();
                            break;
                        // GDB variable tokens are not handled in this stream.
                        case "[[**CMD_GET_GDB_VARIABLE**]]":
                            break;
                        case "[[**CMD_DEBUG_LOG**]]":
                            CustomLogCC("[Debug Log]", cmdOut.Replace("[[**CMD_DEBUG_LOG**]]", ""));
                            break;
                        case "[[**CMD_TASK_SUCCESS**]]":
                            CCTaskSuccess();
                            break;
                        case "[[**CMD_TASK_FAILED**]]":
                            // The failure text is optional; without a second part an empty string
                            // is passed.
                            var errStr = strs.Length > 1 ? strs[1] : "";
                            CCTaskFailed(errStr);
                            break;
                        case "[[**CMD_OJ_RESULT**]]": // 回复每个测试用例的正确性，把测试用例的检测也放在cpp环境里
                            // passStr is "1" when the extra judging succeeded. ojStr has one
                            // character per case, "1" when runResult is 0, so results [0,1,0] give
                            // "101". With no judge result the reply is "0" with an empty list.
                            string ojStr = "";
                            string passStr = "0";
                            if(cppExJudging.ojJudgeResult != null)
                            {
                                passStr = cppExJudging.isExJudgingSuccess ? "1" : "0";
                                // 实际执行而言，0是成功，1是失败，为了使输出兼容，得反向逻辑，所以取非
                                if (cppExJudging.ojJudgeResult.resultCases is { Length: > 0 })
                                {
                                    foreach (var item in cppExJudging.ojJudgeResult.resultCases)
                                        ojStr += item.runResult == 0 ? "1" : "0";
                                }
                            }
                            SendCCWsInput($"[[**CMD_OJ_RESULT**]]|::|{passStr}|::|{ojStr}");
                            break;
                        default:
                            CustomLogCC("不支持的指令格式", match.Value, null, 2);
                            break;
                    }
                }
                else
                {
                    ccUserOutSb.Append(line);
                }
            }
            PrintCacheNormalOutput(ccUserOutSb);
        }

        // 打印缓存的普通输出
        private void PrintCacheNormalOutput(StringBuilder sb)
        {
            // Prints and clears only when something is buffered, so repeated flushes are harmless.
            if(sb.Length > 0)
            {
                HandleNormalOutput(sb.ToString());
                sb.Clear();
            }
        }

        /// <summary>
        /// Skips empty lines, including the one left after a trailing '\n'. Plain lines are only
        /// logged, while GET_GDB_VARIABLE lines are forwarded whole, without the trailing newline,
        /// through SendInputCC. Here the full line is split, not just the command part.
        /// </summary>
        private void HanleCCWsGbdVarOutput(string output)
        {
            if (string.IsNullOrEmpty(output))
                return;

            string[] lines = output.Split('\n');
            int len = lines.Length;
            for (int i = 0; i < len; i++)
            {
                string line = lines[i];
                if (string.IsNullOrEmpty(line))
                    continue;
                if (i < len - 1)
                    line += "\n";
                Match match = Regex.Match(line, @"\[\[\*\*CMD_[^\]\s\*]+?\*\*\]\]");
                if (match.Success)
                {
                    // 分割普通输出和命令
                    (string userOutput, string cmdOut) = SplitCmdOutput(line);

                    // 处理普通输出
                    if (!string.IsNullOrEmpty(userOutput))
                    {
                        HandleNormalGBDOutput(userOutput);
                    }
                    CustomLogCC($"[CMD GBD] [{seqId}] 收到GBD输出", line);
                    string[] strs = line.Split("|::|");
                    switch (match.Value)
                    {
                        case "[[**CMD_GET_GDB_VARIABLE**]]":
                            if (strs == null || strs.Length != 5)
                            {
                                CustomLogCC($"{match.Value} 指令参数异常", line, null, 2);
                            }
                            SendInputCC(line.TrimEnd('\n'));
                            break;
                        default:
                            CustomLogCC("不支持的指令格式", match.Value, null, 2);
                            break;
                    }
                }
                else
                {
                    HandleNormalGBDOutput(line);
                }
            }
        }

        /// <summary>
        /// Skips empty text; otherwise logs it and prints it to the terminal.
        /// </summary>
        private void HandleNormalOutput(string output)
        {
            if (string.IsNullOrEmpty(output))
                return;
            CustomLogCC($"[Normal IO] [{seqId}] 收到输出", output);
            PrintToTerminal(output);
        }

        /// <summary>
        /// Only logs the GDB text; nothing is printed to the terminal.
        /// </summary>
        private void HandleNormalGBDOutput(string output)
        {
            CustomLogCC($"[Normal GBD] [{seqId}] 收到GBD输出", output);
        }

        /// <summary>
        /// Polls every 100 ms and exits once _isRunning is false. While the socket is closed or
        /// reconnecting it waits without reading the variable. When the values compare equal as
        /// strings, it sends the acknowledgement once and exits. Exceptions are logged because an
        /// async void method cannot pass them to a caller.
        /// </summary>
        private async void WaitUntilVariableEquals(string key, string value)
        {
            try
            {
                while (true)
                {
                    // 判断外层运行状态
                    // 外层发送停止，不发
                    if (!_isRunning)
                        break;

                    if (!wsClient.isOpen || wsClient.isReconnecting)
                    {
                        await FSTask.Delay(100);
                        continue;
                    }

                    string varValue = Window_GetVariable(key);
                    if (varValue == value)
                    {
                        SendCCWsInput($"[[**CMD_WAIT_VARIABLE_EQUALS**]]|::|{key}");
                        break;
                    }

                    await FSTask.Delay(100);
                }
            }
            catch (Exception e)
            {
                CustomLogCC("WaitUntilVariableEquals Exception", e.Message, null, 2);
            }
        }

        /// <summary>
        /// Does nothing when extra judging is in use; otherwise it finishes, stops the task and
        /// then shows the pass result.
        /// </summary>
        private async void CCTaskSuccess()
        {
            if (UseExJudging)
                return;
            ExcutePythonFinish();
            OnCCWsTaskStop();
            await ShowPass();
        }

        private void CCTaskFailed(string err)
        {
            // Turns the escaped newline markers "|//n\|" and "|//n|" in the failure text back into
            // real newlines before printing it.
            PrintCustomError2TerminalWithoutModify(err.Replace("|//n\\|", "\n").Replace("|//n|", "\n"), true);
        }

        /// <summary>
        /// Disables debug continue, marks input as pending and informs the web IDE through JS. It
        /// then waits 100 ms before calling WaitInput.
        /// </summary>
        private async void WsCCWaitInput(bool invalidNotice = false)
        {
            SetCCDebugContinueEnable(false);
            isWaitingInput = true;
            CallJsCode(IdeBrowser, "window.ToggleWaitCinStatus", "true");
            await FSTask.Delay(100);
            WaitInput();
        }
        #endregion

        #region tools
        /// <summary>
        /// logType 0 logs normally, 1 logs a warning and 2 logs an error; any other value prints
        /// nothing. The code is shown in brackets only when it is non-empty.
        /// </summary>
        private void CustomLogCC(string tag, string msg, string code = null, int logType = 0)
        {
            string log = string.IsNullOrEmpty(code) ? $"[WSClient] [CPP CC]  {tag ?? "Unknown"}: {msg}" :
                                                    $"[WSClient] [CPP CC]  {tag ?? "Unknown"} [{code}]:  {msg}";
            switch(logType)
            {
                case 0:
                    Debug.Log(log);
                    break;
                case 1:
                    Debug.LogWarning(log);
                    break;
                case 2:
                    Debug.LogError(log);
                    break;
            }
        }

        /// <summary>
        /// A known code returns its description, or "" if that description is null. An unknown code
        /// returns a bracketed text containing the number.
        /// </summary>
        private string ConvertCCWsErrorCode(int errorCode)
        {
            if (CppCloudCompilationDef.ErrorCodeDescriptions.TryGetValue(errorCode, out string result))
            {
                return result ?? "";
            }
            else
            {
                return $"[{errorCode} 未知错误]";
            }
        }

        private void PrintCustomError2TerminalWithoutModify(string log, bool checkAfter)
        {
            // Passes the text unchanged as a CCError with no notice.
            CombineErrorToTerminalAndErrorBox(
                CppCodeMessageType.CCError,
                log,
                checkAfter,
                true,
                null,
                true
            );
        }

        // 代码运行的运行stage
        private void PrintCodeError2TerminalByErrorFilter(string log, bool isCheckAfter, bool isError, bool isComplieErr, bool isParseLineNum)
        {
            // Compile errors and runtime errors use different message types. If parsing leaves
            // nothing but whitespace, the default notice is shown instead.
            CppCodeMessageType msgType = isComplieErr ? CppCodeMessageType.Code : CppCodeMessageType.RunTime;
            string parsedErrorStr = ParseErrorLog(log, isParseLineNum);
            string notice = string.IsNullOrWhiteSpace(parsedErrorStr) ? CppCloudCompilationDef.CC_DEFAULT_ERROR_NOTICE : null;
            CombineErrorToTerminalAndErrorBox(
                msgType,
                parsedErrorStr,
                isCheckAfter,
                isError,
                notice,
                true
            );
        }

        /// <summary>
        /// Hides the prepended front code from error locations. Each entry matched by
        /// ccErrorMathReg is kept with its line shifted when it falls in the student code, or
        /// dropped otherwise. frontCodeLines and endCodeLines are counted once and cached, with a
        /// negative value meaning not yet counted.
        /// </summary>
        private string ParseErrorLog(string log, bool isParseLineNum)
        {
            if (string.IsNullOrEmpty(log))
                return string.Empty;

            if (frontCodeLines < 0)
                frontCodeLines = CountLinesManual(frontCode);
            if (endCodeLines < 0)
                endCodeLines = CountLinesManual(endCode);

            var matches = Regex.Matches(log, ccErrorMathReg).Cast<Match>();

            if (matches.Count() == 0)
                return "";

            string parsedErrorStr = "";
            // The student code's last line counts even without a trailing newline. With 10 front
            // lines and 5 student lines, the kept range is 11 to 15. When isParseLineNum is false
            // the offset is 0, so the range is 1 to the line count and numbers stay unchanged.
            int codeLines = CountLinesManual(curRunStudentCodeStr, true);
            // 这里对前置代码的数量进行检查，所有前置代码的内容都会被隐藏
            int curFrontCodeLine = isParseLineNum ? frontCodeLines : 0;
            // 前置代码长度+1 是真实代码的开头
            int sCodeBegin = curFrontCodeLine + 1;
            // 开头的行数+实际代码数量是结束代码
            int sCodeEnd = curFrontCodeLine + codeLines;
            foreach (Match match in matches)
            {
                string curErrorParsed = "";
                string curStr = match.Value;
                // 非代码库的错误直接用正则匹配，不进行检查和修改
                Match codeLineMatch = Regex.Match(curStr, @"(?:/tmp|/usr|[A-Za-z]:)/[^:]+/[^:]+:(\d+):(\d+):");
                // Entries without a "path:line:col:" location under /tmp, /usr or a drive letter
                // are not range-checked. Only a path before a line:column pair is removed.
                if (!codeLineMatch.Success)
                {
                    curErrorParsed = Regex.Replace(curStr, @"(?:/tmp|/usr|[A-Za-z]:)/[^:]+/[^:]+:(\d+:\d+)", "$1", RegexOptions.IgnoreCase);
                }
                else
                {
                    // 对代码进行检查
                    int realLine = int.Parse(codeLineMatch.Groups[1].Value);
                    int column = int.Parse(codeLineMatch.Groups[2].Value);
                    // 是系统库，直接跳过
                    if (realLine < sCodeBegin || realLine > sCodeEnd)
                    {
                        // Locations outside the student range are dropped, except in testing
                        // builds, where they appear with a label and the path removed.
                        curErrorParsed = AppDefines.IsTesting ? "[库函数异常 (仅测试包打印)]: " + Regex.Replace(curStr, @"(?:/tmp|/usr|[A-Za-z]:)/[^:]+/[^:]+:(\d+:\d+)", "$1") + ":": "";
                    }
                    else
                    {
                        // 获得真实行数
                        int modifyedLine = realLine - curFrontCodeLine;
                        // For example, with 10 front lines, ".../main.cpp:12:3:" becomes "2:3:".
                        string str2 = Regex.Replace(curStr,
                            @"(?:/tmp|/usr|[A-Za-z]:)/[^:]+/[^:]+:(\d+):(\d+):",
                            m => $"{modifyedLine}:{column}:",
                            RegexOptions.IgnoreCase
                        );

                        // 改写开头的编号行数
                        /*
                            1 | #include <bits/stdc++.h>
                            2 | 
                        */
                        string str3 = Regex.Replace(str2,
                            @"(?m)^(?<indent>\s*)(?<line>\d+)(?<mid>\s*\|)(?<code>.*)$",
                            m =>
                            {
                                string leading = m.Groups["indent"].Value;
                                int originalLine = int.Parse(m.Groups["line"].Value);
                                string mid = m.Groups["mid"].Value;
                                string code = m.Groups["code"].Value;

                                // Source excerpt rows such as "  102 | code" are renumbered by the
                                // same offset. Trailing spaces keep the '|' column in place, so
                                // 102 becomes "2" followed by two spaces.
                                int newLine = originalLine - curFrontCodeLine;

                                // 计算原始行号的位数
                                int originalDigits = CCCountDigitCount(originalLine);
                                // 计算新行号的位数
                                int newDigits = CCCountDigitCount(newLine);
                                // 需要补齐的空格数
                                int padLength = Math.Max(0, originalDigits - newDigits);

                                return $"{leading}{newLine}" + new string(' ', padLength) + $"{mid}{code}";
                            }
                        );
                        curErrorParsed = str3;
                    }
                }
                if (!string.IsNullOrEmpty(curErrorParsed))
                {
                    // ccIgnoreReg removes matching text before the entry is added.
                    curErrorParsed = Regex.Replace(curErrorParsed, ccIgnoreReg, "", RegexOptions.IgnoreCase);
                    parsedErrorStr += curErrorParsed + "\n";
                }
            }
            // The single Replace pass turns each "\n\n" pair into one newline, and trailing
            // newlines are trimmed.
            parsedErrorStr = parsedErrorStr.Replace("\n\n", "\n").TrimEnd('\n');
            return parsedErrorStr;
        }

        private int CCCountDigitCount(int n)
        {
            // For example 99 gives 2 and 100 gives 3, and negative numbers are counted by their
            // absolute value.
            if (n == 0) return 1; // 0 应该算作 1 位数
            n = Math.Abs(n); // 负数取绝对值
            return (int)Math.Floor(Math.Log10(n)) + 1;
        }

        // 手动计算行数
        private int CountLinesManual(string text, bool isCountNoneEnterLine = false)
        {
            // "\r\n", a lone "\r" and "\n" each count as one line break. With the flag set, a text
            // whose last character is not '\n' gets one more line, so "a\nb" gives 2 with the flag
            // and 1 without.
            if (string.IsNullOrEmpty(text))
                return 0;
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r')
                {
                    count++;
                    if (i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                }
                else if (text[i] == '\n')
                {
                    count++;
                }
            }
            // for codeline / \r\n
            if (isCountNoneEnterLine
                && !text[^1].Equals('\n'))
            {
                count++;
            }
            return count;
        }
        
        /// <summary>
        /// 分割控制台输出和CMD输出
        /// </summary>
        /// <param name="cmdStr"></param>
        /// <returns></returns>
        private (string, string) SplitCmdOutput(string cmdStr)
        {
            // Splits at the first "[[**CMD_". For example "ab[[**CMD_X**]]" gives ("ab",
            // "[[**CMD_X**]]"), and text without a token gives ("", the whole text).
            int startIndex = cmdStr.IndexOf("[[**CMD_");
            if (startIndex >= 0)
            {
                string before = cmdStr.Substring(0, startIndex);
                string cmd = cmdStr.Substring(startIndex);
                return (before, cmd);
            }
            else
            {
                return (string.Empty, cmdStr);
            }
        }

        // 判断是否执行了
        private bool HasValidFuncCall(string code, string spaceName, string funcPattern)
        {
            if (string.IsNullOrWhiteSpace(code) || string.IsNullOrWhiteSpace(spaceName) || string.IsNullOrWhiteSpace(funcPattern))
                return false;

            // 1. 去掉注释（// ... 和 /* ... */）
            string cleaned = Regex.Replace(code, @"//.*?$|/\*.*?\*/", "", RegexOptions.Multiline | RegexOptions.Singleline);
            string escapedSpaceName = Regex.Escape(spaceName);
            // 2. 构造正则：spaceName::funcPattern(…)
            string pattern = @"\b" + escapedSpaceName + @"::\s*" + funcPattern + @"\s*\(";
            return Regex.IsMatch(cleaned, pattern);
        }

        private void ActionWhileInQuiz(Action callback)
        {
            // Runs the callback only during a quiz. The async lambdas passed in become async void
            // delegates, so callers continue without waiting for the dialogs.
            if (!isInCCQuiz)
                return;
            if (callback == null)
                return;
            callback.Invoke();
        }

        // 启动超时检测
        private void CCStartTaskOutOfTimeCheck()
        {
            // Cancels any earlier countdown so only one is active. The new timer fires
            // CCOnTaskOutOfTime after ccTaskOutOfTimeMs unless it is cancelled first.
            CCClearTaksOOTTimer();
            wsTaskWaitTimer = FSTimer.Create(ccTaskOutOfTimeMs, (isCancle) =>
            {
                if (isCancle)
                    return;
                CCOnTaskOutOfTime();
            });
            CustomLogCC("[Task OOT]", "启动超时倒计时", null, 0);
        }

        // 任务超时
        private async void CCOnTaskOutOfTime()
        {
            // Force-stops the run and shows the busy dialog, then switches compilation through
            // CCForceChangeToCloud with code 1001.
            wsTaskWaitTimer = null;
            CustomLogCC("[Task OOT]", "启动任务超时", null, 0);
            CCSetIDEWebRunStatus(false, true);
            CCWsTraceTastWaitTime(true);
            await ShowCCMsgBoxWithWebCapture(
                "MsgBoxStyle7.Common",
                "服务器异常",
                "排队的人太多了，服务器繁忙，请等待1分钟后，再次重试~",
                "我知道了",
                ""
            );
            await CCForceChangeToCloud(false, false, 1001);
        }

        // 清除超时定时器
        private void CCClearTaksOOTTimer()
        {
            // Returns early when no countdown exists, so the log line appears only when a timer
            // was actually cancelled.
            if (wsTaskWaitTimer == null)
                return;
            wsTaskWaitTimer?.Cancel();
            wsTaskWaitTimer = null;
            CustomLogCC("[Task OOT]", "清除倒计时", null, 0);
            
        }

        // 记录等待时间
        private void CCWsTraceTastWaitTime(bool oot = false, int errorCode = 0)
        {
            if(wsTaskWaitTimer != null)
            {
                long ts = TimeSource.UnixTimeMilliseconds();
                // The formula treats the timer's time minus the timeout as the start time. With a
                // timeout of 60000, a time of 160000 and now 130000, the wait is 30000. A timeout
                // reports the full timeout.
                long waitingTimems = oot ? ccTaskOutOfTimeMs : ts - (wsTaskWaitTimer.time - ccTaskOutOfTimeMs);
                if (waitingTimems > 0)
                {
                    try
                    {
                        var prop = _appProxy.BuildCommonTrackProperties(true);
                        // run_result is "timeout", "success" for errorCode 0, or "error_<code>"
                        // otherwise, and tracking exceptions are only logged.
                        string runResult = oot ? "timeout" : errorCode == 0 ? "success" : $"error_{errorCode}";
                        prop.Add("run_result", runResult);
                        prop.Add("waiting_time", waitingTimems);
                        prop.Add("compiletype", enableLocalCC ? "local" : "cloud");
                        SensorsDataAPI.Track("u3d_cpp_cc_task_finish", prop);
                        CustomLogCC(enableLocalCC ? "本地编译任务" : "云编译任务", $"等待时间: {waitingTimems}ms");
                    }catch(Exception e)
                    {
                        CustomLogCC("[Task OOT]", "埋点上报异常: " + e.Message, null, 2);
                    }
                    
                }
            }
        }
        #endregion
    }
}

/*
 * Submits a student's C++ code to a server judge, polls for the verdict, and combines it with a
 * separate stage-script judging run before reporting pass or failure through the callbacks given
 * to the constructor. A run starts in StartJsCcExJudging, which resets state, submits the code and
 * polls for a result. Both the success path and the error path end by setting isExJudgingFinish to
 * true, which logs a timing summary. The stage side reports by setting
 * isJsCppExJudgingScratchFinish. OnJsCcJudgingEnd acts only once both finish flags are true, so
 * whichever side finishes second triggers the pass and stop callbacks.
 */
using System;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class CppJsCCExJudging
    {
        public static readonly string jsCppExJudgingLogTag = "CppExJudging";

        // service夏判题结果
        public const string JUDGING_RESULT_TO_SCRATCH_VAR_NAME = "*OJ_Judge";

        /// <summary>
        /// Cast directly from the integer judging type: 0 is None and is rejected as a
        /// configuration error. And needs a total score of at least 100 to pass, while Or passes on
        /// any score above 0.
        /// </summary>
        private enum JsCcExJudgingMode
        {
            None,
            And,
            Or,
        }

        private JsCcExJudgingMode cppExJudgingModel = JsCcExJudgingMode.None;
        /// <summary>
        /// Server verdict under the current mode. It is cleared whenever isExJudgingFinish is set
        /// to false.
        /// </summary>
        public bool isExJudgingSuccess { get; protected set; } = false;
        /// <summary>
        /// True only after a server response has been parsed; every error path leaves it false.
        /// </summary>
        private bool isExJudgingVailid { get; set; } = false;

        /// <summary>Whether the current submission is judged by the extra JS judging (it is valid for it).</summary>
        public bool isJsCppExJudging => isExJudgingVailid;

        private bool isEnableJsCppExJudgingLog = true;

        /// <summary>
        /// Invoked without a null check in OnJsCcJudgingEnd, so it must be supplied whenever a
        /// failing run can finish.
        /// </summary>
        private System.Action<string, bool, bool, string> PrintNoticeErr;
        private System.Action<string, bool> PrintToTerminal;
        private System.Action StopRun;
        private System.Action PassAction;
        /// <summary>
        /// When true, the next start first obtains a test token and logs in, then clears this flag
        /// so later runs skip that step.
        /// </summary>
        private bool isLocalMode;
        private AppProxy appProxy;
        /// <summary>
        /// Both times come from Time.realtimeSinceStartup in seconds; their difference is logged as
        /// the elapsed time of a run.
        /// </summary>
        private float jsCCExJudgingStartRunTime;
        private float jsCCExJudgingEndRunTime;

        private int jsCppExJudingCaseCount = 0;
        private int jsCppExJudgingOjId = 0;
        private string jsCppExJudgingStudentCode;

        private bool _isExJudgingFinish = false;
        private bool _isExJudgingScratchFinish = false;
        private bool _isExJudgingSuccess = false;

        public CppJsCCExJudging(bool isLocalMode, AppProxy appProxy, Action<string, bool> printToTerminal, Action stopRun, Action passAction, Action<string, bool, bool, string> printNoticeErr)
        {
            this.isLocalMode = isLocalMode;
            this.appProxy = appProxy;
            PrintToTerminal = printToTerminal;
            StopRun = stopRun;
            PassAction = passAction;
            PrintNoticeErr = printNoticeErr;
        }

        // 判题逻辑结束
        private bool isExJudgingFinish
        {
            get => _isExJudgingFinish;
            // Setting true stamps the end time, logs a summary and tries to finish. Setting false
            // wipes the server verdict and validity, so a new run must reset it before any result
            // arrives.
            set
            {
                _isExJudgingFinish = value;
                if (value)
                {
                    jsCCExJudgingEndRunTime = Time.realtimeSinceStartup;
                    string res = string.Format("\n替代舞台区判题  有效:{0} 结果：{1}  ojId:{2}  用例数量：{3}  耗时：{4}\n", isExJudgingVailid, isExJudgingSuccess, this.jsCppExJudgingOjId, this.jsCppExJudingCaseCount, (this.jsCCExJudgingEndRunTime - this.jsCCExJudgingStartRunTime));
                    JsCcExJudgingLog(res);
                    if (AppDefines.IsTesting)
                    {
                        PrintToTerminal?.Invoke(res, false);
                    }
                    // The stage flag is passed as finalEnd, so end handling waits until the stage
                    // side has also finished.
                    OnJsCcJudgingEnd(isJsCppExJudgingScratchFinish);
                }
                else
                {
                    isExJudgingSuccess = false;
                    isExJudgingVailid = false;
                }
            }
        }

        // 替换至舞台区脚本判题是否结束
        public bool isJsCppExJudgingScratchFinish
        {
            get => _isExJudgingScratchFinish;
            // Mirror of isExJudgingFinish: setting true finishes only if the server side is
            // already done, and setting false clears the stage result and stage error.
            set
            {
                _isExJudgingScratchFinish = value;
                if (value)
                {
                    OnJsCcJudgingEnd(isExJudgingFinish);
                }
                else
                {
                    isScratchExJudgingSuccess = false;
                    isExJudgingStageErr = false;
                }
            }
        }

        // 替换至舞台区脚本判题结果
        public bool isScratchExJudgingSuccess
        {
            get => _isExJudgingSuccess;
            set
            {
                // Setting true clears any stage error; setting false leaves a recorded stage error
                // in place.
                _isExJudgingSuccess = value;
                if (value)
                {
                    isExJudgingStageErr = false;
                }
            }
        }

        // 替换至舞台区脚本判题为 非正常退出
        public bool isExJudgingStageErr { get; set; } = false;

        public CPPNewErrorInfo ojJudgeResult { get; protected set; } = null;

        // 服务器是否返回明确的判题结果
        public bool isServerJudgeException { get; protected set; } = false;
        /// <summary>
        /// Performs no setup and always reports true.
        /// </summary>
        public bool InitJsCCExJudging()
        {
            return true;
        }

        public async FSTask StartJsCcExJudging(string code, int ojJsCcExJudgingType, int ojProblemId, bool isNewOjJudge = false)
        {
            await StartOjJsCcExJudging(code, ojJsCcExJudgingType, ojProblemId, isNewOjJudge);
        }

        /// <summary>
        /// Passing calls only PassAction. On failure the default error notice is shown unless the
        /// stage reported an abnormal exit. StopRun is called in both cases, and exceptions thrown
        /// by the callbacks are logged, not rethrown.
        /// </summary>
        private void OnJsCcJudgingEnd(bool finalEnd)
        {
            if (!finalEnd)
                return;

            try
            {
                if (isExJudgingSuccess)
                {
                    PassAction?.Invoke();
                }
                else
                {
                    if (!isExJudgingVailid)
                    {
                        JsCcExJudgingLog("OJ 判题异常!");
                    }

                    if (!isExJudgingStageErr)
                    {
                        PrintNoticeErr.Invoke("", true,false, CppCloudCompilationDef.CC_DEFAULT_ERROR_NOTICE);
                    }
                }
                StopRun?.Invoke();
            }
            catch (Exception ex)
            {
                Debug.LogError(jsCppExJudgingLogTag + " OnJsCcJudgingEnd exception: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        private async FSTask StartOjJsCcExJudging(string code, int ojJsCcExJudgingType, int ojProblemId, bool IsNewOJJudge = false)
        {
            try
            {
                if (isLocalMode)
                {
                    // The token pair counts as failed when its second item is null or empty, and
                    // the run then ends through the error path.
                    var res = await WebAPI.Instance.GenTestToken();
                    if (string.IsNullOrEmpty(res.Item2))
                    {
                        OnOjJsCcExJudgingError("服务器异常：本地模式，获取测试账号失败！");
                        return;
                    }
                    else
                    {
                        appProxy.DoAccessLogin(res.Item1, res.Item2);
                        isLocalMode = false;
                    }
                }

                // Per-run results are reset before the mode and ID are validated, so even a
                // rejected run starts from clean state.
                isServerJudgeException = false;

                ojJudgeResult = null;

                jsCppExJudingCaseCount = 0;
                // The stage flag is reset before the server flag, and both start false. The stage
                // side must therefore report only after this point, or its result is cleared here.
                isJsCppExJudgingScratchFinish = false;
                isExJudgingFinish = false;
                cppExJudgingModel = (JsCcExJudgingMode)ojJsCcExJudgingType;
                this.jsCppExJudgingOjId = ojProblemId;
                this.jsCCExJudgingStartRunTime = Time.realtimeSinceStartup;
                // For example, type 1 (And) with problem ID 0 is rejected. The error path still
                // marks the run finished.
                if (cppExJudgingModel == JsCcExJudgingMode.None || this.jsCppExJudgingOjId <= 0)
                {
                    OnOjJsCcExJudgingError(string.Format("判题配课错误，判题模式: {0}, ID: {1}", cppExJudgingModel, jsCppExJudgingOjId), AppDefines.IsTesting);
                    return;
                }
                this.jsCppExJudgingStudentCode = code;
                {
                    var webApi = WebAPI.Instance;
                    string sessionKey = "";
                    sessionKey = await webApi.PostSubmissionNew(appProxy.UserId.ToString(),
                        appProxy.UserInfo?.nickname,
                        jsCppExJudgingOjId,
                        code,
                        "C++", noWait: true, showRetry: false, timeOut: 30, isNewOJJudge: IsNewOJJudge);
                    // A nonzero error code from the submission skips polling entirely and is
                    // reported as a busy server.
                    if (webApi.errorCode == 0)
                    {
                        var data = webApi.requestedData["data"];
                        int count = 0;
                        if (data != null)
                        {
                            // A session key in the response data replaces the value returned by
                            // the submit call.
                            if (data.ContainsKey("sessionKey"))
                                sessionKey = data.ReadString("sessionKey", "");
                        }

                        // Up to 30 polls one second apart, so a verdict must arrive within about
                        // 30 seconds plus request time.
                        while (count < 30)
                        {
                            try
                            {
                                await webApi.GetJudgementResultEx(sessionKey, noWait: true, showRetry: false, timeOut: 30, false);
                                // A result counts only when the error code is 0 and the message is
                                // exactly "success"; any other reply is treated as still pending.
                                if (webApi.errorCode == 0 && webApi.errorMsg == "success")
                                {
                                    JsonData data1 = webApi.requestedData["data"];
                                    OnOjJsCcExJudgingSuccess(data1);
                                    return;
                                }
                                await FSTask.Delay(1000);
                                count++;
                            }
                            catch (Exception e)
                            {
                                // An exception during any single poll ends the run with an error
                                // instead of retrying.
                                System.Exception ex = e;
                                JsCcExJudgingLog("exception: " + ex.Message + "\nstackTrace: " + ex.StackTrace);
                                OnOjJsCcExJudgingError("判题异常: " + ex.Message, AppDefines.IsTesting);
                                return;
                            }
                        }
                        // Reached after 30 polls without a verdict. The run is flagged as a server
                        // exception and the user is shown a busy message.
                        isServerJudgeException = true;
                        OnOjJsCcExJudgingError("排队的人太多了，判题系统繁忙，请等待1分钟后，再次重试~", showMsgBox: true);
                        IL2Log.LogOnline($"OJ-CC-ojProblemId-{ojProblemId}-sessionKey-{sessionKey}-{IsNewOJJudge}");
                        webApi = null;
                        sessionKey = null;
                        return;
                    }
                    else
                    {
                        isServerJudgeException = true;
                        OnOjJsCcExJudgingError("排队的人太多了，判题系统繁忙，请等待1分钟后，再次重试~", showMsgBox: true);
                        IL2Log.LogOnline($"OJ-CC-ojProblemId-{ojProblemId}-sessionKey-{sessionKey}-{IsNewOJJudge}");
                        webApi = null;
                        sessionKey = null;
                    }
                }
            }
            catch (Exception ex)
            {
                JsCcExJudgingLog("exception: " + ex.Message + "\nstackTrace: " + ex.StackTrace);
                OnOjJsCcExJudgingError("判题异常: " + ex.Message, AppDefines.IsTesting);
            }
        }

        private void OnOjJsCcExJudgingSuccess(JsonData response)
        {
            ojJudgeResult = PythonSoftUtil.ParseCppNewOJResult(response);
            isExJudgingVailid = true;
            // For example, a total score of 60 fails under And but passes under Or.
            isExJudgingSuccess = cppExJudgingModel == JsCcExJudgingMode.And ? ojJudgeResult.totalScore >= 100 : ojJudgeResult.totalScore > 0;
            jsCppExJudingCaseCount = ojJudgeResult.caseCount;
            // Set last so the summary log and end handling see the final verdict and case count.
            isExJudgingFinish = true;
        }

        /// <summary>
        /// The flags are set before the message box is awaited. End handling therefore runs first,
        /// and the caller's await completes without waiting for the box.
        /// </summary>
        private async void OnOjJsCcExJudgingError(string errorMsg, bool showMsgBox = false)
        {
            isExJudgingVailid = false;
            isExJudgingSuccess = false;
            isExJudgingFinish = true;
            if (!string.IsNullOrEmpty(errorMsg))
            {
                JsCcExJudgingLog(errorMsg);
                if (showMsgBox)
                {
                    await UIModule.MsgBox("服务器判题异常", errorMsg, MsgBoxType.OkCancel, "default");
                }
            }
        }

        private void JsCcExJudgingLog(string log)
        {
            // Logging can be switched off for the instance; the flag starts enabled.
            if (!isEnableJsCppExJudgingLog)
                return;

            Debug.Log(jsCppExJudgingLogTag + " " + log);
        }
    }
}

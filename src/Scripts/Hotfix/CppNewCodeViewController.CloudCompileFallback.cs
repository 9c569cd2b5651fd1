using System;
using System.Collections.Generic;
using System.Threading;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Members of the C++ IDE controller that its pieces use but that no piece declares.
    /// </summary>
    public partial class CppNewCodeViewController
    {
        /// <summary>The player-side proxy of the C++ course (request URLs of the code services).</summary>
        private CppNewPlayerProxy _cppNewPlayerProxy = new CppNewPlayerProxy();

        /// <summary>Screen class type of the current lesson, sent with homework drafts.</summary>
        private int _currentScreenClassType;

        /// <summary>True while the submission was started by hand rather than by the lesson flow.</summary>
        private bool isManulWork;

        /// <summary>
        /// Called when a homework submission ends: (success, message kind, message index).
        /// </summary>
        private Action<bool, string, int> _submitHomeWorkCommitDelegate;

        /// <summary>The bridge to the web IDE page (submit label, work commit).</summary>
        private CppNewIdeBridge _cppNewIdeBridge = new CppNewIdeBridge();

        private CancellationTokenSource _codeDataPollingTokenSource;

        /// <summary>
        /// Stops the code-data polling loop, if one runs.
        /// </summary>
        private void StopCodeDataPolling()
        {
            if (_codeDataPollingTokenSource == null)
            {
                return;
            }
            _codeDataPollingTokenSource.Cancel();
            _codeDataPollingTokenSource.Dispose();
            _codeDataPollingTokenSource = null;
        }

        /// <summary>
        /// Local explanation of a C++ error when the translate service fails: the error's own text
        /// as info, no advice. The cloud compile's text is ErrorContent; an OJ run's is its parse's
        /// Info, else its message. Null when there is no text.
        /// </summary>
        private FSTask<CppErrorExplain> GetParserResultByCPPErrorType(CPPNewErrorInfo errorInfo)
        {
            CppErrorExplain explain = null;
            string text = errorInfo == null ? null : errorInfo.ErrorContent;
            if (string.IsNullOrEmpty(text) && errorInfo != null)
            {
                text = string.IsNullOrEmpty(errorInfo.ojParserErrorResult?.Info) ? errorInfo.errorInfo : errorInfo.ojParserErrorResult.Info;
            }
            if (!string.IsNullOrEmpty(text))
            {
                explain = new CppErrorExplain { Info = text, Adv = string.Empty };
            }
            return FSTask.FromResult(explain);
        }

        /// <summary>
        /// Drops the run that failed in the cloud compile service: its session and pending run
        /// message keys, so a new run can start.
        /// </summary>
        private void CCClearAccidentCompileData()
        {
            sessionKey = null;
            lastRunMsgKey = null;
        }

        /// <summary>
        /// Falls back from the cloud compile service to running the lesson locally: the code is
        /// no longer in the cloud and the failed run is dropped.
        /// </summary>
        private FSTask CppAccidentSwitchSb3ByLocal()
        {
            _cppCodeCommonInfo.isInCloudCode = false;
            CCClearAccidentCompileData();
            return FSTask.Completed;
        }

        /// <summary>Reports a cloud-compile event of a class session to the analytics log.</summary>
        private void CloundCompileReportEvent(string classId, string sessionId, string eventName, string param1,
            string param2, string param3, string code, string content)
        {
            WXEventReport.ReportEvent("class_cpp_cloud_compile", "class_id", classId, "session_id", sessionId,
                "event", eventName, "param1", param1, "param2", param2, "param3", param3, "code", code, "content", content);
        }

        /// <summary>Shows a message box with one confirm button and waits for it.</summary>
        private async FSTask ShowCCConfirmMessage(string title, string content)
        {
            await ShowCCMsgBoxWithWebCapture(title, content, VeryFS.Framework.Runtime.MsgBoxType.Ok);
        }

        /// <summary>Stops the running code (not a click on the stop button).</summary>
        private void Stop()
        {
            StopRun(false);
        }

        /// <summary>True while the code runs in the cloud compile service (taken from the lesson's info).</summary>
        private bool IsInCloud;

        /// <summary>True in quiz mode: answers are captured automatically (there is a current question).</summary>
        private bool InAutoCaptureModel;

        /// <summary>
        /// Puts the commit button back to its normal, usable look once a commit has ended.
        /// </summary>
        private void SetCommitBtnLight()
        {
            SetSubmitBtnSaving(false);
        }

        /// <summary>True when the device has a network connection.</summary>
        private bool CheckNetworkConnect()
        {
            return UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable;
        }

        /// <summary>Shows a message box (over a capture of the web view) and gives the button pressed.</summary>
        private FSTask<int> ShowMsgBox(string title, string msg, VeryFS.Framework.Runtime.MsgBoxType type)
        {
            return ShowCCMsgBoxWithWebCapture(title, msg, type);
        }
    }
}

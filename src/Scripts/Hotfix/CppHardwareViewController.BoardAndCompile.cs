/*
 * Handles board checks, code saving and conversion for a C++ hardware course view. A board is
 * checked once against the course's required board and minimum version. Code is saved by uploading
 * the editor text and committing its URL as the answer. Unsaved edits are detected by comparing
 * editor text and title with saved values. C++ is converted to Python through the embedded IDE
 * browser under polling timeouts, and the choice made in the online compile popup drives the
 * compile task queue. These steps share state through fields such as _hardwareInited,
 * _cppToPythonConvertResult and onlineCompileTaskQuene.
 */
#nullable enable

using System;
using System.Text;
using Cysharp.Threading.Tasks;
using FairyGUI;
using Hetu.IDE;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using ScratchIDE.Proxy;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Window = FairyGUI.Window;
using UnityObject = UnityEngine.Object;

using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    public partial class CppHardwareViewController : ScratchMortonViewController
    {
        #region private function

        private async FSTask CheckBoard()
        {
            // The flag makes the check run at most once per controller, so later calls only log
            // and return.
            if (_hardwareInited)
            {
                UnityEngine.Debug.LogFormat("lumen--- call check board when has already inited");
                return;
            }

            // The handler is reset before the status test, so it is reset even when no board is
            // connected.
            Singleton<HardwareManager>.Instance.ResetReceiveHandler();

            // A board name mismatch is handled before the version check. BoardNotMatch is called
            // with two extra true flags only when the name matches but CheckBoardVersion fails. A
            // matching and new enough board is interrupted instead.
            if (Singleton<HardwareManager>.Instance.HardwareStatus == HardwareStatusEnum.Connected)
            {
                if (Singleton<HardwareManager>.Instance.BoardName != _courseStartInfo.matchBoard)
                {
                    await Singleton<HardwareManager>.Instance.BoardNotMatch(_courseStartInfo.matchBoard);
                }
                else if (!Singleton<HardwareManager>.Instance.CheckBoardVersion(_courseStartInfo.minVersion))
                {
                    await Singleton<HardwareManager>.Instance.BoardNotMatch(_courseStartInfo.matchBoard, true, true);
                }
                else
                {
                    await Singleton<HardwareManager>.Instance.Interrupt();
                }
            }

            _courseProxy?.LearningProxy?.ReportHardwareInfo("enterIDE", "cppDownload",
                Singleton<HardwareManager>.Instance.GetBoardShowName(_courseStartInfo.matchBoard));

            // Status is read again after the awaits above, so the download button follows the
            // state left by BoardNotMatch or Interrupt.
            DownloadButtonEnabled = Singleton<HardwareManager>.Instance.HardwareStatus == HardwareStatusEnum.Connected;

            // This is set only after every await has finished. If one of them throws, the flag
            // stays false and a later call runs the whole check again.
            _hardwareInited = true;
        }

        private async FSTask SaveCapture(byte[] captureData, int retryTimes)
        {
            var uploadUrl = string.Empty;
            var codes = await SaveEditingFile();
            var codeBytes = Encoding.UTF8.GetBytes(codes);
            try
            {
                // Unused assets are unloaded and the GC forced only on low-memory devices. If this
                // throws, the cached capture fields are cleared but the code upload below still
                // runs.
                if (DeviceInfo.LowMemoryDevice)
                {
                    UnityEngine.Resources.UnloadUnusedAssets();
                    GC.Collect();
                }
            }
            catch (Exception)
            {
                UnityEngine.Debug.LogErrorFormat("lumen--- upload capture fail");
                _lastHomeworkCapture = null;
                _lastCapture = null;
            }

            // The returned URL becomes the project URL of the committed answer.
            uploadUrl = await _courseProxy.LearningProxy.UploadFile(CppConstDefine.CodeSuffix, codeBytes, null, null, "");
            var answerParam = QueryCachedCommitAnswerParamBuilder();
            answerParam.SetProjectUrl(uploadUrl)
                .SetSaveType(5)
                .SetIsRight(2)
                .SetCommitEventType(EventBuilder.EventType.None);
            TryCommitCurrentQuestionAnswer(answerParam, true);
        }

        private async FSTask<bool> CheckCodesChanged()
        {
            var py = await GetEditorString();
            // The title also counts as a change. For example, identical code with an edited title
            // still returns true.
            return py != _lastSaveCodes || _originFreeCreationTitle != inputTitle.text;
        }

        private async FSTask<bool> HandleCodeChanged()
        {
            // Unlike CheckCodesChanged, code comparison is left to IsCodeChanged, while the title
            // rule is the same.
            var result = await IsCodeChanged();
            return result || _originFreeCreationTitle != inputTitle.text;
        }

        private async FSTask<byte[]> GetCppEditorData()
        {
            string codes = "";
            var data = await GetEditorString();
            // Null or empty editor text yields an empty byte array instead of failing.
            if (!string.IsNullOrEmpty(data))
            {
                codes = data;
            }

            return Encoding.UTF8.GetBytes(codes);
        }

        private async FSTask CppToPython(string cppCodes)
        {
            try
            {
                var base64_string = global::Base64Decoder.Base64Encode(cppCodes);
                // errorCode -1 and isConverting true are set before the browser call, so a result
                // that arrives early is not overwritten.
                _cppToPythonConvertResult.errorCode = -1;
                _cppToPythonConvertResult.isConverting = true;
                bool finish = false;
                // The callback's value is ignored; it only marks that the evaluation returned.
                // With no browser, finish never turns true and the wait below ends with errorCode
                // 100 after about 3 seconds.
                _ideBrowser?.EvaluateJavaScript($"CppToPython(\"{base64_string}\")", (py) => { finish = true; });
                int time = 0;
                // Polls every 100 ms for at most 3000 ms, which is 30 polls.
                while (time < 3000 && finish == false)
                {
                    await FSTask.Delay(100);
                    time += 100;
                }

                if (time >= 3000 && finish == false)
                {
                    UnityEngine.Debug.Log("CppHardwareViewController-CppToPython timeOut!!!!");
                    _cppToPythonConvertResult.errorCode = 100;
                    return;
                }

                time = 0;
                // A second wait of up to 3000 ms runs until isConverting turns false. This method
                // clears that flag only in its finally block, so an earlier clear has to come from
                // elsewhere.
                while (time < 3000 && _cppToPythonConvertResult.isConverting == true)
                {
                    await FSTask.Delay(100);
                    time += 100;
                }

                if (time >= 3000 && _cppToPythonConvertResult.isConverting == true)
                {
                    UnityEngine.Debug.Log("CppHardwareViewController-pythonConvertResult timeOut!!!!");
                    _cppToPythonConvertResult.errorCode = 103;
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("CppHardwareViewController-CppToPython exception:" + e);
            }
            finally
            {
                // The flag is always cleared, so after the await a caller sees the conversion as
                // finished whatever the outcome.
                _cppToPythonConvertResult.isConverting = false;
            }
        }

        /// <summary>
        /// Being async void, this runs as fire-and-forget and the caller cannot observe its
        /// exceptions. Popup result 2 shows the tip again and retries the queue, result 3 cancels,
        /// and any other value does nothing.
        /// </summary>
        private async void CheckOnlineCompileState()
        {
            var value = await Facade.ShowWindowAsync("PopupHardwareCompileTip.Hardware",
                new object[] { 0, 0, "正在编译代码...0%", "说明：编译代码需要连接网络，请保持网络顺畅，完成前请勿操作硬件" });
            if (value == 2)
            {
                ShowCompileTipPop();
                onlineCompileTaskQuene?.TryAgain();
            }
            else if (value == 3)
            {
                onlineCompileTaskQuene?.Stop();
                if (onlineCompileTaskQuene?.GetCurrentTask() != null)
                {
                    ChannelTask curTask = onlineCompileTaskQuene.GetCurrentTask();
                    // The code waits for the current task to finish before checking its type and
                    // cost time.
                    await FSTask.When(() => curTask.isFinish);
                    if (onlineCompileTaskQuene?.GetCurrentTask() is ChannelOnlineCompileTask)
                    {
                        // Cost time is in seconds, and times 1000 gives milliseconds, so 1.25 s
                        // becomes 1250.
                        _courseProxy?.LearningProxy?.TrackSeverCompilationCancelEvent(
                            (int) (onlineCompileTaskQuene.GetCostTime() * 1000));
                    }
                    else if (onlineCompileTaskQuene?.GetCurrentTask() is ChannelDownloadBinTask)
                    {
                        _courseProxy?.LearningProxy?.TrackSeverCompilationCancelEvent(
                            (int) (onlineCompileTaskQuene.GetCostTime() * 1000));
                    }
                    else if (onlineCompileTaskQuene?.GetCurrentTask() is ChannelTransferBinTask)
                    {
                        ChannelTask task = onlineCompileTaskQuene?.GetCurrentTask();
                        // For a transfer task, the cost time comes from the task itself rather
                        // than from the queue.
                        _courseProxy?.LearningProxy?.TrackHardwareDownloadCancelEvent(
                            (int) (task?.GetCostTime() * 1000));
                    }
                }
            }
        }

        #endregion
    }
}

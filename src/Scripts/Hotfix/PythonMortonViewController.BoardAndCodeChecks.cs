/*
 * Members of the Python course view controller for hardware board setup, uploading the edited code
 * as an answer, and detecting code changes. CheckBoard does its work once per controller, guarded
 * by _hardwareInited. It ends by reporting the board and enabling downloads only if hardware is
 * connected. UploadCaptureFileResult saves the editor contents, uploads them as a file and commits
 * the returned URL through the cached answer builder. The change checks compare the code and the
 * title against their saved or original values.
 */
using System;
using Dravilix.Morton3D.Player;
using ScratchIDE.Proxy;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class PythonMortonViewController : ScratchMortonViewController
    {
        private async FSTask CheckBoard()
        {
            if (_hardwareInited) {
                Debug.LogFormat("devlog--- call check board when has already inited");
            }
            else {
                HardwareManager.Instance.ResetReceiveHandler();
                if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.HardwareConnected)
                {
                    // A connected board goes through BoardNotMatch if its name differs from the
                    // course's required board, or if its version fails the minimum-version check.
                    // Only a board that passes both checks is interrupted.
                    if (HardwareManager.Instance.BoardName != _courseStartInfo.matchBoard)
                    {
                        await HardwareManager.Instance.BoardNotMatch(_courseStartInfo.matchBoard);
                    }
                    // 硬件环境正常
                    else if (!HardwareManager.Instance.CheckBoardVersion(_courseStartInfo.minVersion))
                    {
                        await HardwareManager.Instance.BoardNotMatch(_courseStartInfo.matchBoard, true, true);
                    }
                    else
                    {
                        // 中断执行
                        await HardwareManager.Instance.Interrupt();
                    }
                }
                _courseProxy?.LearningProxy?.ReportHardwareInfo("enterIDE", "pythonDownload", HardwareManager.Instance.GetBoardShowName(_courseStartInfo.matchBoard));
                // The status is read again after the awaited checks, so a board that disconnected
                // during them leaves the download button disabled.
                DownloadButtonEnabled = HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.HardwareConnected;
                _hardwareInited = true;
            }
        }

        private async FSTask UploadCaptureFileResult(byte[] captureData, int retryTimes)
        {
            string url = string.Empty;
            string codes = await SaveEditingFile();
            byte[] codesBytes = System.Text.Encoding.UTF8.GetBytes(codes);
            try
            {
                // On low-memory devices, unused assets are unloaded and a garbage collection is
                // forced before the upload. A failure here clears the cached captures but does not
                // stop the upload.
                if (DeviceInfo.LowMemoryDevice)
                {
                    Resources.UnloadUnusedAssets();
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("devlog--- upload capture fail");
                _lastHomeworkCapture = null;
                _lastCapture = null;
            }
            url = await _courseProxy.LearningProxy.UploadFile(PythonFileExt, codesBytes);
            var builder = QueryCachedCommitAnswerParamBuilder();
            builder.SetProjectUrl(url).SetSaveType(5).SetIsRight(2).SetCommitEventType(EventBuilder.EventType.None);
            TryCommitCurrentQuestionAnswer(builder, true);
        }

        protected async FSTask<bool> CheckCodeChange()
        {
            // Either a difference between the editor text and the last saved code or a title edit
            // counts as a change.
            var changed = await GetEditorString() != _lastSaveCodes || _originFreeCreationTitle != inputTitle.text;
            return changed;
        }

        protected async FSTask<bool> CodeIllegal()
        {
            bool isCodeChanged = await IsCodeChanged();
            var changed = isCodeChanged || _originFreeCreationTitle != inputTitle.text;
            return changed;
        }
    }
}

/*
 * Handles file switching, change detection, answer saving, hardware preparation and browser
 * re-showing for a Python IDE view controller. In Skulpt mode, switching files first caches the
 * current editor text in memory under its file name. It then loads the target file from that cache
 * or from disk and adds it to the open file list. Change detection compares the editor text
 * against a baseline, or writes the code to disk and compares a directory hash. Saving an answer
 * uploads the project, and an optional screenshot, before committing.
 */
using System;
using System.IO;
using Dravilix.Morton3D.Player;
using LitJson;
using PureMVC.Interfaces;
using ScratchIDE.Proxy;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using FSTask = VeryFS.Utilities.Async.FSTask;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Reads the whole editor text (argument -1) and caches it under fileName only in Skulpt
        /// mode. The callback also runs only in that mode, so in other modes it is never invoked.
        /// </summary>
        protected async FSTask SaveEditingStrToMem(string fileName, Action callBack = null)
        {
            string code = await GetEditorString(-1);
            if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                AddCodeToMemByName(fileName, code);
                callBack?.Invoke();
            }
        }

        protected async FSTask OpenDefaultFile()
        {
            try
            {
                // Starts from the configured default file in the workspace folder; free-creation
                // projects override it with the openFile entry of project.proj when that file
                // exists.
                string defaultFilePath = ProjectPath + workspace + "/" + _pythonComminInfo.defaultOpenFile;
                if (_pythonComminInfo.isFreeCreation)
                {
                    string projectFilePath = ProjectPath + workspace + "/" + "project.proj";
                    if (System.IO.File.Exists(projectFilePath))
                    {
                        string projectStr = System.IO.File.ReadAllText(projectFilePath);
                        JsonData projectJson = JsonMapper.ToObject(projectStr);
                        ProjectInfo projectInfo = new ProjectInfo();
                        projectInfo.FromJson(projectJson);
                        defaultFilePath = ProjectPath + workspace + "/" + projectInfo.openFile;
                    }
                }
                
                // Opens with refreshTree true; any exception, such as a malformed project file, is
                // only logged.
                await OpenFile(defaultFilePath, true);
            }
            catch (Exception e)
            {
                Debug.Log("OpenDefaultFile exception:" + e.Message);
            }
        }

        protected async FSTask OpenFile(string fileFullName, bool refreshTree = false)
        {
            // Turns both slash kinds into the platform separator, so File.Exists and GetFileName
            // see one path form.
            fileFullName = fileFullName.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                if (File.Exists(fileFullName))
                {
                    string fileName = GetFileName(fileFullName);
                    // Reopening the file that is already current does nothing.
                    if (fileName != curOpenFileName)
                    {
                        if (!string.IsNullOrWhiteSpace(curOpenFileName))
                        {
                            // The outgoing file's editor text is cached before the new file loads,
                            // so edits to it survive the switch.
                            await SaveEditingStrToMem(curOpenFileName);
                        }
                        string codes = string.Empty;
                        // A file already in openCodePages is not reloaded; codes stays empty and
                        // only AddCodeFileList runs.
                        if (!openCodePages.Contains(fileName))
                        {
                            // The memory cache takes priority over disk. A null result means the
                            // file was never cached, so it is read from disk and then cached.
                            codes = GetCodeFromMemByFileName(fileName);
                            if (codes == null)
                            {
                                codes = File.ReadAllText(fileFullName);
                                AddCodeToMemByName(fileName, codes);
                            }

                            // When a draft URL is set, the first content loaded while
                            // _lastSaveCodes is empty becomes the saved baseline.
                            if(!string.IsNullOrEmpty(_pythonComminInfo.draftUrl) && string.IsNullOrEmpty(_lastSaveCodes))
                            {
                                Debug.Log($"在skulpt模式下，_lastSaveCodes设置为:{codes}");
                                _lastSaveCodes = codes;
                            }
                        }
                        AddCodeFileList(fileName, refreshTree);
                    }
                }
                else
                {
                    // The path does not exist, so the current open file is re-checked and the code
                    // items are refreshed.
                    CheckCurOpenFile();
                    RefreshCodeItem(false);
                }
            }
        }

        protected async FSTask NotifyOpenFile(PureMVC.Interfaces.INotification notification)
        {
            // The body is cast to string, so a non-string body throws; a null body is ignored.
            var msgId = (string) notification.Body;
            if (msgId != null)
            {
                await OpenFile(msgId, false);
            }
        }

        protected async FSTask SaveAnswer(byte[] captureData, int retryTimes)
        {
            Debug.LogFormat("jdoe--- save one python soft answer");
            string uploadedUrl = "";

            // The project upload starts at once under a random 32-hex-digit name and runs
            // alongside the screenshot upload.
            var _uploadUrlTask = UploadFileToServer(Guid.NewGuid().ToString("N"));
            if (captureData != null)
            {
                var _captureUrlTask = _courseProxy.LearningProxy.UploadFile(".jpg", captureData, null, null, "");
                // Polls until both uploads complete; without capture data, uploadedUrl stays
                // empty.
                await FSTask.When(() => _uploadUrlTask.IsCompleted && _captureUrlTask.IsCompleted);
                uploadedUrl = _captureUrlTask.Result;
            }
            else
            {
                await _uploadUrlTask;
            }
            
            Debug.LogFormat("jdoe--- save one answer with url {0} and capture url {1}", _uploadUrlTask.Result,
                uploadedUrl);
            var editableData = await GetEditableData();
            string codes = editableData;

            // Combines the project URL, the capture URL, the editable code with
            // projectExtendJsonMD5, and the run click count into one answer.
            var builder = AnswerBuildParam.Builder.NewBuilder();
            builder.SetProjectUrl(_uploadUrlTask.Result)
                .SetCaptureUrl(uploadedUrl)
                .SetEditableData(codes, _pythonComminInfo.projectExtendJsonMD5, null)
                .SetSaveType(5)
                .SetRunTimes(runClickTimes)
                .SetIsRight(2)
                .SetCommitEventType(EventBuilder.EventType.None);

            TryCommitCurrentQuestionAnswer(builder, false);
        }

        protected async FSTask EnterIDERun()
        {
            // The receive handler is reset in every mode, but the hardware steps run only when
            // hardwareMode is positive.
            HardwareManager.Instance.ResetReceiveHandler();
            if (_pythonComminInfo.hardwareMode > 0)
            {
                if(HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Opened)
                {
                    // An open board of a different type is closed. The same board type is
                    // interrupted instead, which keeps the connection.
                    if(HardwareManager.Instance.BoardName != _pythonComminInfo.controlBoardType) 
                    {
                        HardwareManager.Instance.Close(true);
                    }
                    else
                    {
                        await HardwareManager.Instance.Interrupt(true);
                    }
                }
                // hardwareMode 1 reports "pythonRealtime"; any other positive value reports
                // "pythonDownload".
                _courseProxy?.LearningProxy?.ReportHardwareInfo("enterIDE", _pythonComminInfo.hardwareMode == 1 ? "pythonRealtime":"pythonDownload", HardwareManager.Instance.GetBoardShowName(_pythonComminInfo.controlBoardType),0, null);
            }
        }

        protected async FSTask<bool> IsDataChanged()
        {
            if(_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                return await IsCodeChanged();
            }
            else
            {
                string code = await GetEditorString(-1);
                // The baseline is userDraftCode when present, otherwise defaultCodeFromServer. For
                // example, with no draft and editor text equal to the server default, the result
                // is false.
                bool result = string.IsNullOrEmpty(userDraftCode) ?
                    !defaultCodeFromServer.Equals(code) :
                    !userDraftCode.Equals(code);
                return result;
            }
        }
        
        protected async FSTask<bool> CheckWorkspaceChanged()
        {
            // Code is written to disk first so the directory hash reflects the editor; the hash is
            // then compared with _workspaceHash.
            await SaveCodeToFile("");
            string workspacePath = ProjectPath + workspace;
            string workspaceHashCode = FileSystemOperationUtils.GetDirectoryHashString(workspacePath);
            bool isNameChanged = false;
            if (_pythonComminInfo.isFreeCreation)
            {
                // In free creation, renaming the title also counts as a change.
                isNameChanged = _pythonComminInfo.courseName != TitleBarController.InputTitle.text; 
            }
            return workspaceHashCode != _workspaceHash || isNameChanged;
        }

        //强制刷新当前可见Browser政策，延迟50mx，总时长5s
        public async FSTask ResetBrowerVisable()
        {
            // Clearing isReseting before returning keeps a failed call from blocking later calls.
            if (_ideBrowser == null)
            {
                UnityEngine.Debug.LogError("ResetBrowerVisible _ideBrowser is null");
                isReseting = false;
                return;
            }

            EmbeddedBrowser missionBrwoser = CodeCommonMission.missionContentWebBrowser;
            if (missionBrwoser == null)
            {
                UnityEngine.Debug.LogError("ResetBrowerVisible missionContentWebBrowser is null");
                isReseting = false;
                return;
            }

            // Guards against overlapping calls while a reset loop is still running.
            if (isReseting)
            {
                return;
            }

            isReseting = true;
            // Both browsers are hidden and then shown again. Each SetVisible(true) call is retried
            // until it returns true, and a browser that succeeds is not called again.
            _ideBrowser.SetVisible(false);
            missionBrwoser.SetVisible(false);
            bool succ1 = false;
            bool succ2 = false;
            // 100 attempts with a 50 ms delay each give a limit of about 5 seconds.
            int n = 100; //最小重试时间为50, 加上调用的FSTask.Delay(50), 最长时间约5S
            while (n-- > 0)
            {                
                if (!succ1)
                    succ1 = _ideBrowser.SetVisible(true);
                if (!succ2)
                    succ2 = missionBrwoser.SetVisible(true);

                if (succ1 && succ2)
                {
                    break;
                }

                await FSTask.Delay(50);
            }

            // The timeout is only logged, and isReseting is cleared on both paths.
            if (!succ1 || !succ2)
                UnityEngine.Debug.LogError($"ResetBrowerVisible timeout, succ1={succ1}, succ2={succ2}");
            isReseting = false;
        }
    }
}

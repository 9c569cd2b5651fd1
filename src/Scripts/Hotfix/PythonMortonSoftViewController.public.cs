/*
 * Controls a Python coding IDE view. It resets a project to its preset or draft code, keeps the
 * open code tabs and their in-memory text in step with the editor, switches the UI theme, and
 * handles callbacks from the embedded IDE: terminal output, input waits, stopping runs, sizing the
 * H5 view and forwarding messages to a course host. Skulpt projects are zip archives unpacked into
 * a workspace folder of several files, while the other IDE type holds one code string pushed into
 * the editor. openCodePages (ordered tabs), nameAndCodeDic (file name to code) and curOpenFileName
 * are shared state; after changing them the code calls CheckCurOpenFile and then RefreshCodeItem,
 * so the current file stays valid and the editor shows its code.
 */
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System.Linq;
using VeryFS.Utilities.Async;
using Scripts.Application;
using System.Runtime.InteropServices;
using Scripts.Hotfix.Proxies;
using System.IO.Compression;
using VeryFS.Creation.Runtime;
using Scripts.Brush;
using Newtonsoft.Json;
using BestHTTP;
using SkiaSharp;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController
    {
        #region Start And Reset Proeject

        /// <summary>
        /// Asks for confirmation, then resets. A MsgBox result of 1 counts as yes. In a share node
        /// with a draft URL, the extended JSON is restored to its origin and the draft is loaded
        /// from that URL; every other case falls back to ResetProject and the preset project URL.
        /// If the IDE is not ready, nothing happens.
        /// </summary>
        public async void OnClickReset()
        {
            if (!CheckIdeIsReady(true))
            {
                return;
            }
            // The running program is stopped before the dialog opens, so a reset never overlaps a
            // program that is still running.
            StopRun(false);
            var content = _isEditHomework ? "确定要重做吗？" : "要恢复到预置代码吗？";
            var ret = await UIModule.MsgBox("提示", content);
            if (ret == 1)
            {
                if (_courseProxy.IsInShareNode())
                {
                    if (!string.IsNullOrEmpty(_pythonComminInfo.draftUrl))
                    {
                        // The field is cleared first, so when there is no origin value the draft
                        // starts with empty extended data instead of the edited data.
                        _pythonComminInfo.projectExtendJson = "";
                        if (!string.IsNullOrEmpty(_pythonComminInfo.originProjectExtendJson))
                            _pythonComminInfo.projectExtendJson = _pythonComminInfo.originProjectExtendJson;
                        SetEditableData();
                        ResetProjectByUrl(_pythonComminInfo.draftUrl);
                    }
                    else
                    {
                        ResetProject();
                    }
                }
                else
                {
                    ResetProject();
                }
            }
        }

        //通过projectUrl重置工程
        public async void ResetProjectByUrl(string projectUrl, bool isByLive = false, bool isReset = false, bool resetDefaultCode = false)
        {
            // The URL type must match the IDE type: a .py file cannot feed a Skulpt project, and a
            // .zip only feeds Skulpt. On a mismatch, a failed preview status is sent and the
            // method returns before any UI change. A URL ending in neither passes both checks.
            if (projectUrl.EndsWith(".py") && _pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                Facade.SendNotification("EVT_LIVE_COURSE_START_PREVIEW_STATUS", false);
                return;
            }

            if (projectUrl.EndsWith(".zip") && _pythonComminInfo.ideType != PythonSoftIdeType.Skulpt)
            {
                Facade.SendNotification("EVT_LIVE_COURSE_START_PREVIEW_STATUS", false);
                return;
            }

            StopRun(false);
            UIModule.ShowModalWait();
            CourseProxy.Start_SW();
            ClearConsole();
            byte[] projectData = await GetDataFromServer(projectUrl, false, false);
            // On a failed download the modal wait is closed and a live preview is told it failed.
            if (projectData == null)
            {
                CourseProxy.Stop_SW();
                UIModule.CloseModalWait();
                if (isByLive) Facade.SendNotification("EVT_LIVE_COURSE_START_PREVIEW_STATUS", false);
                return;
            }

            if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                //skulpt项目
                openCodePages.Clear();
                // The tab list, the code cache and the current file name are all dropped, because
                // the unpacked archive replaces every file.
                nameAndCodeDic.Clear();
                curOpenFileName = null;
                bool unzipRet = await UnzipFileToDir(projectData, projectUrl);
                if (unzipRet)
                {
                    // The extracted folder is copied over the workspace only after a successful
                    // unzip; after a failed unzip the old workspace stays and OpenDefaultFile
                    // still runs on it.
                    PythonSoftUtil.CopyDirectory(ProjectPath + skulptZipName, ProjectPath + workspace);
                }
                await OpenDefaultFile();
                Facade.SendNotification("EVT_PYTHON_SOFT_UPDATE_DIR", ProjectPath + workspace);
            }
            else
            {
                //bitjs项目
                string downloadCode = System.Text.Encoding.UTF8.GetString(projectData);
                // With resetDefaultCode, the downloaded text becomes the fallback that
                // ResetProject uses when it has no project URL or its download times out.
                if (resetDefaultCode) defaultCodeFromServer = downloadCode;
                await SetEditorString(downloadCode);
            }
            await FSTask.Delay(100);
            CourseProxy.Stop_SW();
            UIModule.CloseModalWait();

            if (isByLive)
            {
                // isReset chooses the finish event: stop-preview for a reset, start-preview
                // otherwise.
                Facade.SendNotification(isReset ? "EVT_LIVE_COURSE_STOP_PREVIEW_FINISH" : "EVT_LIVE_COURSE_START_PREVIEW_FINISH");
            }
        }

        /// <summary>
        /// Checks the condition, then yields a frame between checks until it is true. Returns false
        /// and logs funcname once more than `time` seconds of wall-clock time have passed. A
        /// condition that is already true returns true at once; with time 8 it gives up at the
        /// first check after 8 s.
        /// </summary>
        protected async FSTask<bool> TimeOutCheck(Func<bool> condition, float time = 1.0f, string funcname = "")
        {
            DateTime startTime = DateTime.Now;
            while (!condition.Invoke())
            {
                if ((DateTime.Now - startTime).TotalSeconds > time)
                {
                    Debug.LogError("TimeOutCheck error funcname=" + funcname);
                    return false;
                }

                await FSTask.Yield();
            }

            return true;
        }

        //重置工程
        private async void ResetProject(bool isByLive = false)
        {
            // Restores the preset code from projectUrl. The local isReset is captured by the
            // download callback and polled by TimeOutCheck for up to 8 seconds, so the flag is the
            // handshake between them. Unlike ResetProjectByUrl, no modal wait is shown.
            CourseProxy.Start_SW();
            ClearConsole();
            _pythonComminInfo.projectExtendJson = "";
            if (!string.IsNullOrEmpty(_pythonComminInfo.originProjectExtendJson))
                _pythonComminInfo.projectExtendJson = _pythonComminInfo.originProjectExtendJson;
            SetEditableData();
            bool isReset = false;

            if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                //skulpt项目
                openCodePages.Clear();
                nameAndCodeDic.Clear();
                curOpenFileName = null;
                if (!string.IsNullOrEmpty(_pythonComminInfo.projectUrl))
                {
                    GetContentFromServer(_pythonComminInfo.projectUrl, async (c) =>
                    {
                        // The flag check stops a download that arrives after the timeout, when a
                        // fallback has already been applied, from overwriting the project.
                        if (!isReset)
                        {
                            bool unzipRet = await UnzipFileToDir(c, _pythonComminInfo.projectUrl);
                            if (unzipRet)
                            {
                                // defaultskulptZipName remembers the folder of the last successful
                                // unpack. The copy below uses it, so after a timeout or a failed
                                // unzip an earlier unpacked project is restored.
                                defaultskulptZipName = skulptZipName;
                                if (_pythonComminInfo.inputCursorEnableInDraft)
                                {
                                    //草稿保存时需要调用GetSkulptFile,为了草稿保存时正常获取工程文件，把默认代码存起来。
                                    defaultCodeFromServer = GetSkulptCode(skulptZipName);
                                }
                            }

                            // The flag is set even when the unzip fails, which ends the 8 second
                            // wait early.
                            isReset = true;
                        }
                    }, isUseCache: false, overriderCache: true);
                    await TimeOutCheck(() => isReset, time: 8f, funcname: "ResetProject");
                }
                else
                {
                    isReset = true;
                }

                // After a timeout the flag is forced true, so a late download callback does
                // nothing.
                if (!isReset) isReset = true;
                PythonSoftUtil.CopyDirectory(ProjectPath + defaultskulptZipName, ProjectPath + workspace);
                await OpenDefaultFile();
                Facade.SendNotification("EVT_PYTHON_SOFT_UPDATE_DIR", ProjectPath + workspace);
            }
            else
            {
                //bitjs项目
                if (!string.IsNullOrEmpty(_pythonComminInfo.projectUrl))
                {
                    GetContentFromServer(_pythonComminInfo.projectUrl, async (c) =>
                    {
                        if (!isReset)
                        {
                            // The raw bytes are turned into text by
                            // IL2CppUtility.GetEncodingBOMStr before they go into the editor.
                            string codeStr = global::IL2CppUtility.GetEncodingBOMStr(c);
                            await SetEditorString(codeStr);
                            isReset = true;
                        }
                    }, isUseCache: false);
                    await TimeOutCheck(() => isReset, time: 8f, funcname: "ResetProject");
                    //如果在指定时间内没有下载到。就给他赋值之前储存的默认代码
                    if (!isReset)
                    {
                        // On timeout the editor gets the stored default code. The flag is then set
                        // so a late download is ignored.
                        await SetEditorString(defaultCodeFromServer);
                        isReset = true;
                    }
                }
                else
                {
                    // Without a project URL the stored default code is the only source.
                    await SetEditorString(defaultCodeFromServer);
                }
            }
            await FSTask.Delay(100);
            CourseProxy.Stop_SW();

            // A live-driven reset only ever reports stop-preview finished.
            if (isByLive)
            {
                Facade.SendNotification("EVT_LIVE_COURSE_STOP_PREVIEW_FINISH");
            }
        }

        #endregion Start And Reset Proeject

        #region ClickEvent

        private void HandleEvtUpdateSoftTheme(bool isDark = false)
        {
            // The same "dark"/"light" string is both the JavaScript argument and the page name
            // selected on each view's "theme" controller, so those controllers need pages with
            // exactly these names.
            string theme = isDark ? "dark" : "light";
            IdeBrowser?.EvaluateJavaScript("SetEditorTheme(\"" + theme + "\")", (data) => { }, true);

            _turtleView.GetController("theme").SetSelectedPage(theme);
            _stageView.GetController("theme").SetSelectedPage(theme);
            _codeView.GetController("theme").SetSelectedPage(theme);
            _terminalView.GetController("theme").SetSelectedPage(theme);
            _missionView.GetController("theme").SetSelectedPage(theme);
            stageAndTernimal.GetChild("stage").asCom.GetController("theme").SetSelectedPage(theme);
            _pythonQuickInput.SetTheme(theme);

            this.CodeCommonMission.SwitchTargetWebTheme(theme);

            // These two widgets may not exist, so they are null-checked, unlike the views above.
            _connectWidget?.SetTheme(theme);
            _micCamButtons?.SetTheme(theme);
        }
        #endregion ClickEvent

        #region EditorUI

        /// <summary>
        /// Loads the cached code of the current file into the editor. An empty name leaves the
        /// editor unchanged. SetEditorString is not awaited.
        /// </summary>
        public void SetEditorByOpenName()
        {
            if (string.IsNullOrEmpty(curOpenFileName))
            {
                return;
            }

            string code = GetCodeFromMemByFileName(curOpenFileName);

            SetEditorString(code);
        }

        /// <summary>
        /// If the current file is not an open tab, the first tab is chosen, or empty if there are
        /// none. Example: tabs ["a.py","b.py"] and current "c.py" gives "a.py". An empty result
        /// selects "noCodeFile" page 1, hides the buttons, clears and unfocuses the editor and
        /// closes quick input.
        /// </summary>
        public void CheckCurOpenFile()
        {
            if (!openCodePages.Contains(curOpenFileName))
            {
                if (openCodePages.Count > 0)
                {
                    curOpenFileName = openCodePages[0];
                }
                else
                {
                    curOpenFileName = "";
                }
            }

            _codeView.GetController("noCodeFile").selectedIndex = string.IsNullOrEmpty(curOpenFileName) ? 1 : 0;
            VeryFacade.Instance.SendNotification("EVT_IDE_NO_OPEN_CODE_FILE", string.IsNullOrEmpty(curOpenFileName));
            groupBtns.visible = !string.IsNullOrEmpty(curOpenFileName);
            if (string.IsNullOrEmpty(curOpenFileName))
            {
                SetEditorString("");
                SetIdeFocused(false);
                _pythonQuickInput?.CloseQuickInputView(true);
            }
        }

        public void DeleteFile(string filename)
        {
            // The name is normalised with GetFileName so it matches the keys used in the tab list
            // and the code cache.
            filename = GetFileName(filename);
            if (openCodePages.Contains(filename))
            {
                openCodePages.Remove(filename);
            }

            if (nameAndCodeDic.ContainsKey(filename))
            {
                nameAndCodeDic.Remove(filename);
            }

            // The deleted file may have been the current one, so a replacement is picked before
            // the view refreshes.
            CheckCurOpenFile();
            RefreshCodeItem();
        }

        public async FSTask CacheEditingCode()
        {
            await SaveEditingStrToMem(curOpenFileName);
        }

        /// <summary>
        /// Renames only the first matching tab and moves the cached code to the new key.
        /// curOpenFileName is not updated, so if the renamed file was current, CheckCurOpenFile
        /// switches to the first tab.
        /// </summary>
        public void RenameFile(string sourceFileName, string destFileName)
        {
            sourceFileName = GetFileName(sourceFileName);
            destFileName = GetFileName(destFileName);
            for (int i = 0; i < openCodePages.Count; i++)
            {
                if (openCodePages[i] == sourceFileName)
                {
                    openCodePages[i] = destFileName;
                    break;
                }
            }

            if (nameAndCodeDic.ContainsKey(sourceFileName))
            {
                var sourceProgram = nameAndCodeDic[sourceFileName];
                nameAndCodeDic.Remove(sourceFileName);
                nameAndCodeDic.Add(destFileName, sourceProgram);
            }

            CheckCurOpenFile();
            RefreshCodeItem();
        }

        public void AddCodeFileList(int index)
        {
            // An index at or past the end is ignored.
            if (index < openCodePages.Count)
            {
                var fileName = openCodePages[index];
                AddCodeFileList(fileName, true);
            }
        }

        /// <summary>
        /// Moves the file to the front of the tab list, so the most recently opened file is first,
        /// then selects it.
        /// </summary>
        public void AddCodeFileList(string fileName, bool refreshTree = false)
        {
            if (openCodePages.Contains(fileName))
            {
                openCodePages.Remove(fileName);
            }

            openCodePages.Insert(0, fileName);

            OnSelectCode(fileName, refreshTree);
        }

        /// <summary>
        /// Removes the tab, then lets CheckCurOpenFile pick a valid current file and refreshes with
        /// a tree update.
        /// </summary>
        private void RemoveItemFromCodeFileList(int index)
        {
            if (index < openCodePages.Count)
            {
                openCodePages.RemoveAt(index);
                CheckCurOpenFile();
                RefreshCodeItem(true);
            }
        }

        /// <summary>
        /// 获取Python草稿信息
        /// </summary>
        /// <returns></returns>
        public async FSTask<byte[]> GetCodeDraft()
        {
            // Only Skulpt projects give a draft; every other IDE type returns null. When the input
            // cursor is enabled in drafts, the windowed stage is closed and the stage stopped. The
            // file is then built from the default code plus the in-memory code of each file.
            // Otherwise the workspace folder is zipped.
            switch (_pythonComminInfo.ideType)
            {
                case PythonSoftIdeType.Skulpt:
                    if (_pythonComminInfo.inputCursorEnableInDraft)
                    {
                        //草稿保存时需要调用GetSkulptFile
                        CloseWindowsScratchAndVirtualKeyboard();
                        StageView.Stop();
                        return await PythonSoftUtil.Skulpt_GetSkultFile(
                            skulptZipName,
                            defaultCodeFromServer,
                            nameAndCodeDic,
                            workspace + "/"
                        );
                    }
                    else
                    {
                        return await PythonSoftUtil.GetZipData(ProjectPath + workspace);
                    }
                default: break;
            }
            return null;
        }

        /// <summary>
        /// Returns the field itself, not a copy, so a caller that changes the list changes the tab
        /// state directly.
        /// </summary>
        public List<string> GetCodeList()
        {
            return openCodePages;
        }

        /// <summary>
        /// Shows the code area and clears the editor selection. Selecting the current file only
        /// refreshes. For another file, the editor text is first saved under the old name, and the
        /// switch happens in the callback, so unsaved edits are never lost.
        /// </summary>
        public void OnSelectCode(string fileName, bool refreshTree = false)
        {
            _codeView.GetController("noCodeFile").selectedIndex = 0;
            groupBtns.visible = true;
            _ideBrowser.EvaluateJavaScript("EditorClearSelection()");

            if (curOpenFileName == fileName)
            {
                RefreshCodeItem(refreshTree);
            }
            else
                SaveEditingStrToMem(curOpenFileName, () =>
                    {
                        curOpenFileName = fileName;
                        CheckCurOpenFile();
                        RefreshCodeItem(refreshTree);
                    }
                );
        }

        public void OnSelectCode(int index)
        {
            // The index is not range-checked here.
            var fileName = openCodePages[index];
            OnSelectCode(fileName, true);
        }

        public void CloseSelectCode(int index)
        {
            StopRun(false);
            // The editor text is saved before the tab is removed, so a closed file keeps its edits
            // in nameAndCodeDic.
            SaveEditingStrToMem(curOpenFileName, () =>
                    {
                        RemoveItemFromCodeFileList(index);
                    }
                );
        }

        /// <summary>
        /// Notifies tab listeners, reloads the editor from the in-memory code and, when asked,
        /// tells the file tree to select the current file.
        /// </summary>
        public void RefreshCodeItem(bool refreshTree = false)
        {
            onRefreshCodeItem?.Invoke(curOpenFileName);
            SetEditorByOpenName();
            if (refreshTree)
            {
                Facade.SendNotification("EVT_FILE_SYSTEM_TREE_UPDATE_SELECTED", curOpenFileName);
            }
        }

        #endregion EditorUI

        #region Scratch接口 传入scratch工程路径，加载运行工程

        #region Ide调用外部界面函数

        private void PrintToTerminal(string str, bool error = false)
        {
            if (onPrintTerminal != null)
            {
                // Only the display part of the split is kept; the second output is discarded.
                PythonSoftUtil.SplitForDisplayAndTts(str, out str, out _);
                string _str = str.CheckOutStr(false);
                string[] separators = { "\n", "\\n", "\r\n" };
                // Normal output goes out as one block. Error output is split so that each line is
                // its own terminal entry, and the literal two-character \n also counts as a break:
                // an error "a\nb" prints as "a" and "b".
                if (!error)
                {
                    onPrintTerminal?.Invoke(_str, error);
                }
                else
                {
                    var arr = _str.Split(separators, StringSplitOptions.None);
                    for (int i = 0; i < arr.Length; i++)
                    {
                        onPrintTerminal?.Invoke(arr[i], error);
                    }
                }
            }
        }

        private void WaitInput()
        {
            onWaitInput?.Invoke();
        }

        private void StopExcuteScratch()
        {
            StageView?.Stop();
            SetEnableStageInput();
            CloseWindowsScratchAndVirtualKeyboard();
        }

        private async void CloseWindowsScratchAndVirtualKeyboard()
        {
            if (_pythonComminInfo.runInWindow)
            {
                await SetWindowedScratchStatus(false);
            }
        }

        /// <summary>
        /// On iOS the FMOD audio is reset. The H5 browser and its view are shrunk to 1x1 instead of
        /// being hidden, the H5 run flag is cleared, and the file tree is shown again unless this
        /// is free creation. Pass isNeedCallKill false to skip the JavaScript Kill call.
        /// </summary>
        private void StopExcutePython(bool isNeedCallKill = true)
        {
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                AudioModule.ReSetFmodAudio();
            }
            _webH5Browser?.ReSize(1, 1);
            _webH5ViewCom_View.width = 1f;
            _webH5ViewCom_View.height = 1f;
            if (_pythonComminInfo.isSupportH5)
            {
                if (_webH5ViewCom_View.visible && _isRunWebH5)
                {
                    _isRunWebH5 = false;
                }
            }

            _isRunWebH5 = false;
            if (!_pythonComminInfo.isFreeCreation)
            {
                Facade.SendNotification("EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE", true);
            }
            if (isNeedCallKill)
            {
                CallJsCode("Kill", "", true);
            }
        }

        /// <summary>
        /// Restores the H5 view and browser to their default size and shows them.
        /// </summary>
        private void ResizeWebH5()
        {
            _webH5ViewCom_View.visible = true;
            _webH5ViewCom_View.width = webH5DefaultWidth;
            _webH5ViewCom_View.height = webH5DefaultHeight;
            _webH5Browser?.ReSize(webH5DefaultWidth, webH5DefaultHeight);
            _webH5Browser?.SetVisible(true);
            if (_isRunning && _webH5Browser != null)
            {
                var browser = (_webH5Browser as PCEmbeddedBrowser)?.NativeBrowser;
                // While a program runs, IME composition is turned on so text can be typed into the
                // embedded page.
                Input.imeCompositionMode = IMECompositionMode.On;
            }
        }

        private void SetWebH5Snapshot(string url)
        {
            webH5SnapshotUrl = url;
        }

        /// <summary>
        /// Parses the arguments as JSON. For a non-empty array it returns the first element as a
        /// string, or empty when that element is null; any other JSON value returns the input
        /// unchanged. Example: ["hi",1] gives "hi".
        /// </summary>
        private static string ExtractFirstJsArg(string argsJson)
        {
            if (string.IsNullOrEmpty(argsJson))
            {
                return string.Empty;
            }

            var token = JsonMapper.ToObject(argsJson);
            if (token != null && token.IsArray && token.Count > 0)
            {
                return token[0] != null ? token[0].ToString() : string.Empty;
            }

            return argsJson;
        }

        private static string DecodePriviLioJsPayload(string payload)
        {
            if (string.IsNullOrEmpty(payload))
            {
                return string.Empty;
            }

            // JS 侧对 message 做了 encodeURI，需先解码再转发
            try
            {
                // The JavaScript side URI-encodes the message, so it is unescaped here. If
                // decoding throws, the raw payload is forwarded with a warning.
                return UnityWebRequest.UnEscapeURL(payload);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[PythonMortonSoftViewController] PriviLio JS payload decode failed: " + e.Message);
                return payload;
            }
        }

        /// <summary>将 H5 发到 Unity 的数据转发给课程宿主。</summary>
        private static void ForwardPriviLioJsMsg(string payload)
        {
            // Messages are dropped while no virtual run session is active.
            if (!HardwarePlugin.PriviLio.Common.PriviLioCourseHost.IsVirtualRunSessionActive)
            {
                return;
            }

            var msg = DecodePriviLioJsPayload(payload);
            // A payload that is empty or only whitespace after decoding is dropped with a warning.
            if (string.IsNullOrWhiteSpace(msg))
            {
                Debug.LogWarning("[PythonMortonSoftViewController] PriviLio JS->Unity msg is empty");
                return;
            }

            HardwarePlugin.PriviLio.Common.PriviLioCourseHost.SendJsMsg(msg);
        }
        #endregion Ide调用外部界面函数

        #endregion Scratch接口 传入scratch工程路径，加载运行工程
    }
}

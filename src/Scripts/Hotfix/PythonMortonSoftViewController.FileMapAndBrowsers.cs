using System;
using System.Collections.Generic;
using System.IO;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Members of the Python IDE screen that its other pieces call but that no piece held:
    /// the in-memory file map, saving the open file, browser title and visibility.
    /// </summary>
    public partial class PythonMortonSoftViewController
    {
        /// <summary>
        /// Returns null for an empty map or an unknown name; callers treat null and an empty
        /// string alike.
        /// </summary>
        private string GetCodeFromMemByFileName(string fileName)
        {
            if (nameAndCodeDic == null || nameAndCodeDic.Count == 0 || fileName == null)
            {
                return null;
            }
            string code;
            return nameAndCodeDic.TryGetValue(fileName, out code) ? code : null;
        }

        /// <summary>Stores (or replaces) a file's code in the in-memory map; empty names are ignored.</summary>
        private void AddCodeToMemByName(string fileName, string codes)
        {
            if (nameAndCodeDic == null)
            {
                nameAndCodeDic = new Dictionary<string, string>();
            }
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            nameAndCodeDic[fileName] = codes;
        }

        /// <summary>
        /// Reads the default open file from the unpacked project folder; null when it is missing.
        /// </summary>
        private string GetSkulptCode(string zipName)
        {
            var fileName = _pythonComminInfo.defaultOpenFile;
            var filePath = ProjectPath + zipName + "/" + fileName;
            if (!File.Exists(filePath))
            {
                return null;
            }
            return File.ReadAllText(filePath);
        }

        /// <summary>
        /// Reads the editor text into the map and writes it to the workspace file. An empty name
        /// means the open file, then the default open file.
        /// </summary>
        private async FSTask SaveCodeToFile(string fileName = "")
        {
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = string.IsNullOrEmpty(curOpenFileName) ? _pythonComminInfo.defaultOpenFile : curOpenFileName;
            }
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            var code = await GetEditorString();
            if (code == null)
            {
                return;
            }
            AddCodeToMemByName(fileName, code);
            PythonSoftUtil.SaveTextFileToLocal(ProjectPath + workspace + "/" + fileName, code);
        }

        private void SetBrowserTitle(EmbeddedBrowser browser, string title)
        {
            UIUtil.SetBrowserTitle(browser, title);
        }

        /// <summary>Shows or hides every browser of the screen (IDE, turtle, H5).</summary>
        private void SetBrowserVisible(bool visible)
        {
            _ideBrowser?.SetVisible(visible);
            _turtleBrowser?.SetVisible(visible);
            _webH5Browser?.SetVisible(visible);
        }

        /// <summary>Hides every browser of the screen.</summary>
        public void HideBrowser()
        {
            SetBrowserVisible(false);
        }

        /// <summary>
        /// The page URL for a browser being (re)created, built on the Python web server's current
        /// port; states the Python screen does not create itself go to the mission helper.
        /// </summary>
        public string GetNewPortHttpURL(CreateWebBroswrState createWebComType, string defaultUrl)
        {
            switch (createWebComType)
            {
                case CreateWebBroswrState.IDE:
                    PythonWebServer.ServerPath = "PythonWeb";
                    return $"{PythonWebServer.GetHttpUrl()}ide.html";
                case CreateWebBroswrState.PyTurtle:
                    PythonWebServer.ServerPath = "PythonWeb";
                    return $"{PythonWebServer.GetHttpUrl()}turtle.html";
                case CreateWebBroswrState.H5:
                    PythonWebServer.ServerPath = "PythonWeb";
                    return $"{PythonWebServer.GetHttpUrl()}webview.html";
            }
            if (CodeCommonMission != null)
            {
                return CodeCommonMission.GetNewPortHttpURL(createWebComType, defaultUrl);
            }
            return defaultUrl;
        }

        /// <summary>
        /// Defines window.SetIframeDomInfo in the page so it forwards its argument to __OnH5Msg
        /// under the key 'SetIframeDomInfo' (automated UI tests read it).
        /// </summary>
        private void InitAirTestJavaScript(EmbeddedBrowser browser)
        {
            string js = @"window.SetIframeDomInfo=function(domInfo) {
                var jsonData = {
                    key : 'SetIframeDomInfo',
                    value : domInfo
                };
                __OnH5Msg(jsonData);
            };";
            if (browser == null)
            {
                return;
            }
            browser.EvaluateJavaScript(js, null, true);
        }

        /// <summary>
        /// Saves the homework: the project (zip for Skulpt, else the .py text) goes to the server,
        /// the last capture too when there is one, and the answer is committed as a homework save
        /// (save type 4, not judged: isRight 2) with the given event type.
        /// </summary>
        private async void SaveHomeworkByType(Dravilix.Morton3D.Player.EventBuilder.EventType eType, bool force = false)
        {
            CourseProxy.Start_SW();
            try
            {
                var url = await UploadFileToServer(Guid.NewGuid().ToString("N"));
                string captureUrl = "";
                if (_lastCapture != null)
                {
                    captureUrl = await _courseProxy.LearningProxy.UploadFile(".jpg", _lastCapture.EncodeToJPG(), null, null, "");
                }
                var codes = await GetEditorString();
                var editableData = await GetEditableData();
                _pythonComminInfo.draftUrl = url;
                _pythonComminInfo.projectExtendJson = editableData;
                var builder = AnswerBuildParam.Builder.NewBuilder();
                builder.SetProjectUrl(url)
                    .SetCaptureUrl(captureUrl)
                    .SetSaveType(4)
                    .SetRunTimes(runClickTimes)
                    .SetIsRight(2)
                    .SetEditableData(editableData, _pythonComminInfo.projectExtendJsonMD5)
                    .SetCommitEventType(eType)
                    .SetCodeBlockCount(PythonSoftUtil.GetStringLineCount(codes));
                TryCommitCurrentQuestionAnswer(builder);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"SaveHomeworkByType {ex.Message}");
            }
            CourseProxy.Stop_SW(false);
        }

        /// <summary>
        /// The screen state that the base screens set in their OnRegister (this screen does not
        /// call it): the course proxy, whether a homework is being edited, not disposed.
        /// </summary>
        private void InitArgsData(object[] args)
        {
            _disposed = false;
            _courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
            _isEditHomework = _courseProxy != null && _courseProxy.CurQuestion != null
                && _courseProxy.CurQuestion.template != null && _courseProxy.CurQuestion.template.editHomework;
        }

        /// <summary>Loads the project (server zip, template or teacher bytes) into the workspace.</summary>
        public FSTask<bool> GetProjectData(byte[] Codes = null)
        {
            return InitThirdPartyRegionLibs(Codes);
        }

        /// <summary>Loads the project, the pupil's draft and the default code into the editor.</summary>
        public async FSTask InitDefaultCode(byte[] bytesData = null)
        {
            await LoadProjectAsync(bytesData);
        }

        /// <summary>True when at most one popup is cached, including when there are none.</summary>
        public bool HasCachePopUpOnlySelf
        {
            get { return popupCaches != null && popupCaches.Count <= 1; }
        }

        /// <summary>
        /// Popups shown before the IDE page has fully loaded are remembered and handled by
        /// <see cref="CacheHandlePopupShow"/>; later ones are handled at once.
        /// </summary>
        private async void HandlePopupShow(UIPopup popup, bool show)
        {
            if (popup == null)
            {
                return;
            }
            if (!isFullWebLoaded)
            {
                if (popupCaches == null)
                {
                    popupCaches = new Dictionary<UIPopup, bool>();
                }
                popupCaches[popup] = show;
                return;
            }
            await CheckPopupView(popup, show);
        }

        /// <summary>Handles the popups remembered while the IDE page was loading, then forgets them.</summary>
        private async FSTask CacheHandlePopupShow()
        {
            if (popupCaches == null)
            {
                return;
            }
            await CheckPopupViews();
            popupCaches.Clear();
        }

        /// <summary>
        /// Fetches the SB3 project for the stage player; an empty path loads nothing. The player
        /// that shows it lives outside this assembly, so only the project bytes are kept.
        /// </summary>
        public async FSTask LoadSB3Player(string path, bool unloadLast = false)
        {
            if (unloadLast)
            {
                _sb3PlayerData = null;
            }
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            _sb3PlayerData = await GetDataFromServer(path);
        }

        private byte[] _sb3PlayerData;

        /// <summary>
        /// Sends the default editable data and the pupil's saved one to the IDE page
        /// (SetEditableData(default, loaded)); nothing is sent without a default. Both values are
        /// URI-escaped because they go inside double-quoted JavaScript string literals.
        /// </summary>
        private void SetEditableData()
        {
            if (string.IsNullOrEmpty(_pythonComminInfo.projectDefaultExtendJson))
            {
                return;
            }
            var defaultStr = Uri.EscapeUriString(_pythonComminInfo.projectDefaultExtendJson);
            var loadStr = string.IsNullOrEmpty(_pythonComminInfo.projectExtendJson)
                ? ""
                : Uri.EscapeUriString(_pythonComminInfo.projectExtendJson);
            _ideBrowser?.EvaluateJavaScript("SetEditableData(\"" + defaultStr + "\",\"" + loadStr + "\")", data => { });
            IL2Log.LogOnline("SetEditableData->" + _pythonComminInfo.projectExtendJson, TAG);
        }

        /// <summary>Sends only the default editable data to the IDE page (no saved data).</summary>
        private void SetDefaultEditableData()
        {
            if (string.IsNullOrEmpty(_pythonComminInfo.projectDefaultExtendJson))
            {
                return;
            }
            var defaultStr = Uri.EscapeUriString(_pythonComminInfo.projectDefaultExtendJson);
            _ideBrowser?.EvaluateJavaScript("SetEditableData(\"" + defaultStr + "\",\"\")", data => { }, false);
            IL2Log.LogOnline("SetEditableData->" + _pythonComminInfo.projectExtendJson, TAG);
        }

        /// <summary>The last segment of a slash-separated path or URL.</summary>
        private string GetZipName(string fullName)
        {
            string[] names = fullName.Split('/');
            return names[names.Length - 1];
        }

        /// <summary>
        /// Handles an "::edu_result" line from the run: a pass commits the answer as right and
        /// shows the pass view; anything else goes to the terminal as an error, without the prefix.
        /// </summary>
        private async void OnResult(string result)
        {
            if (result != null && result.Contains("::edu_result:pass"))
            {
                var builder = AnswerBuildParam.Builder.NewBuilder();
                builder.SetIsRight(1).SetRunTimes(runClickTimes);
                TryCommitCurrentQuestionAnswer(builder);
                await ShowPass();
            }
            else
            {
                PrintToTerminal((result ?? "").Replace("::edu_result:", ""), true);
            }
        }

        /// <summary>
        /// Opens or closes the windowed stage (the small stage window beside the editor). No
        /// size animation here: the window and its content are simply shown or hidden.
        /// </summary>
        protected async FSTask SetWindowedScratchStatus(bool isOpen)
        {
            if (windowedStage == null)
            {
                return;
            }
            windowedStage.visible = isOpen;
            if (gWindowedContentCom != null)
            {
                gWindowedContentCom.visible = isOpen;
            }
            await FSTask.NextFrame();
        }

        /// <summary>The homework button: leaves the IDE handing the homework in.</summary>
        private void OnClickBtnHomeWork()
        {
            QuitIDE(ScratchExitAction.FinishHomework);
        }

        /// <summary>
        /// Called when a web capture has finished. As in the C++ IDEs, nothing runs in the turtle
        /// page that would need stopping here.
        /// </summary>
        private void StopRunInTurtle()
        {
        }
    }
}

/*
 * Restores a Python exercise from its draft into a per-lesson cache directory, manages the
 * editor's open-file tabs, saves and uploads the open file, and turns mission text into display
 * elements. DownloadDraft decodes the draft files into the directory from GetCacheDirectoryPath,
 * writes mission assets and config files there, and then calls InitMissionView, which reads them
 * back through GetMissionData. _openingFile and _openingFileContent hold the file shown in the
 * editor and the text last loaded or saved for it; tab handlers compare the editor text against
 * that value to decide whether to write. SaveAsync with a null fileName writes ".snap" copies and
 * returns; a later call with a file name compares the editor text against the ".py.snap" copy and
 * uploads only changed files. The remaining methods check code against configured regex lists,
 * pass values to a running Python process, set up the embedded IDE view, and handle submitting and
 * leaving.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using FairyGUI;
using UnityEngine;
using Cysharp.Threading.Tasks;
using ScratchIDE.Proxy;
using PureMVC.Interfaces;
using Dravilix.Morton3D.Player;
using Scripts.Hotfix.Proxies;
using UnityEngine.SceneManagement;
using System.Linq;
using Scripts.Application;
using LitJson;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    public partial class PythonMortonViewController : ScratchMortonViewController
    {
        /// <summary>
        /// 检测常见错误
        /// </summary>
        /// <param name="codes">代码</param>
        /// <returns>错误提示</returns>
        private string CheckGeneralError(string codes)
        {
            var tip = "";

            if (string.IsNullOrEmpty(codes))
            {
                return tip;
            }
            // Patterns are tried in list order and the first with at least one match decides the
            // tip, so earlier entries take priority; with no match the empty string comes back,
            // the same value as for empty input.
            foreach (var t in GeneralError.errorList)
            {
                if (Regex.Matches(codes, t.pattern, t.options).Count > 0)
                {
                    return t.tip;
                }
            }
            return tip;
        }

        /// <summary>
        /// Every replacement runs in list order on the output of the one before, so a later pattern
        /// can match text an earlier tip inserted. Tips are replacement strings, so substitutions
        /// such as $1 in them are expanded.
        /// </summary>
        private string CheckSystemError(string errorMsg)
        {
            foreach (var t in SystemError.errorList)
            {
                errorMsg = Regex.Replace(errorMsg, t.pattern, t.tip);
            }
            return errorMsg;
        }

        /// <summary>
        /// Returns a tip that should stop the run, or null. Entries in regBeforePlayY give their
        /// tip when their pattern matches; entries in regBeforePlayN give theirs when it does not.
        /// The Y list is checked first and the first hit wins. Null code is treated as "", so an N
        /// pattern that needs any text fires on it.
        /// </summary>
        private string CheckRegBeforePlay(string codes)
        {
            if (string.IsNullOrEmpty(codes))
            {
                codes = "";
            }
            try
            {
                var timeoutSec = 5;
                if (_regConfig != null)
                {
                    if (_regConfig.regBeforePlayY != null)
                    {
                        foreach (var item in _regConfig.regBeforePlayY)
                        {
                            // Each match is limited to five seconds. A timeout or an invalid
                            // pattern throws into the catch below, which logs it and returns null,
                            // the same result as no hit.
                            var match = Regex.Match(codes, item.regExp, RegexOptions.None, TimeSpan.FromSeconds(timeoutSec));
                            if (match != null && match.Success)
                            {
                                return item.tip;
                            }
                        }
                    }
                    if (_regConfig.regBeforePlayN != null)
                    {
                        foreach (var item in _regConfig.regBeforePlayN)
                        {
                            var match = Regex.Match(codes, item.regExp, RegexOptions.None, TimeSpan.FromSeconds(timeoutSec));
                            if (match != null && !match.Success)
                            {
                                return item.tip;
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("CheckRegBeforePlay exception {0}", e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Both paths are made absolute and the base gets exactly one trailing separator before an
        /// ordinal prefix test. Example: base "/c/a" becomes "/c/a/"; "/c/a/../b/x.py" resolves to
        /// "/c/b/x.py" and fails, and "/c/ab/x.py" also fails because of that added separator,
        /// while "/c/a/sub/x.py" passes. The comparison is case-sensitive on every platform.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            var basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }

        public void SetIdeFocused(bool flag)
        {
            if (_ideBrowser == null) return;
            var browser = (_ideBrowser as PCEmbeddedBrowser).NativeBrowser;
            var pf = browser.gameObject.GetComponent<ZenFulcrum.EmbeddedBrowser.PointerFairyGUI>();
            // IME is switched off only when the browser had input, focus is being taken away, and
            // the touched object is not a FairyGUI text field, so a field the user just tapped
            // keeps IME. Giving focus always turns IME on; enableInput is set to the flag either
            // way.
            if (pf.enableInput && !flag && !(Stage.inst.touchTarget is InputTextField))
            {
                Input.imeCompositionMode = IMECompositionMode.Off;
            }
            else if (flag)
            {
                Input.imeCompositionMode = IMECompositionMode.On;
            }
            pf.enableInput = flag;
        }

        /// <summary>
        /// Loads the draft, which is in one of two formats chosen by
        /// recordInfo.contentAnalysisResult, into the cache directory and editor, then downloads
        /// the mission assets. Any exception is logged and skips the remaining steps, but
        /// EvtIdeDraftLoaded is still sent afterwards.
        /// </summary>
        async VeryFS.Utilities.Async.FSTask DownloadDraft()
        {
            // Terminal rows, their output records and the file picker are torn down first, so a
            // reload starts from an empty terminal and a zero run counter.
            foreach (OutputInfo output in _runOutputInfo)
            {
                output.Destroy();
            }
            GRoot.inst.RemoveChild(_fileSelectView);
            _terminalModel = null;
            _terminalOutputList.RemoveChildrenToPool();
            _runOutputInfo.Clear();
            _clickDownloadCount = 0;
            var recordInfo = _courseProxy.PythonAnswerContent.recordAnswerInfo;

            UnityEngine.Debug.LogFormat("DownloadDraft draft {0}", _questionTemplate.DraftUrl);

            try
            {
                // StreamReader with a string argument opens that path on the local file system, so
                // DraftUrl must name a readable local file.
                using (var sr = new StreamReader(_questionTemplate.DraftUrl))
                {
                    var responseContent = await sr.ReadToEndAsync();
                    // Combined format: a PythonAnswerModel with optional base64 Scratch data,
                    // Python files and returnCode flags.
                    if (recordInfo.contentAnalysisResult == PythonIDEMode.PythonWithScratchInCloud)
                    {
                        var answerModel = JsonMapper.ToObject<PythonAnswerModel>(responseContent);
                        // returnCode is read as flags. For example, 3 sets both: 0x2 restores the
                        // action count here, and 0x1 below replaces local file text with the
                        // draft's code. A value of 2 restores the count but keeps local text.
                        if ((answerModel.returnCode & 0x2) != 0)
                        {
                            _clickDownloadCount = answerModel.actionCount;
                        }

                        if (answerModel.scratchInfo != null)
                        {
                            // Any existing Scratch draft at DraftPath is deleted and replaced by
                            // the decoded scratchInfo bytes.
                            string path = DraftPath;
                            if (File.Exists(path))
                            {
                                File.Delete(path);
                            }
                            var data = Convert.FromBase64String(answerModel.scratchInfo);
                            VeryFS.Framework.Runtime.FileModule.Write(path, new MemoryStream(data));
                        }

                        var pythonConfigModel = answerModel.python;
                        if (pythonConfigModel != null)
                        {
                            string defaultScriptFilepath = null;
                            foreach (var fileInfo in pythonConfigModel.files)
                            {
                                // Names come from the draft and are joined to the cache path as
                                // given; a name that resolves outside the cache directory, such as
                                // one using "..", is skipped without being written or chosen as
                                // the default.
                                var filepath = GetCacheDirectoryPath() + "/" + fileInfo.name;
                                if (!IsInsideDirectory(GetCacheDirectoryPath(), filepath))
                                {
                                    continue;
                                }
                                // The first accepted path becomes the fallback file to open when
                                // nothing else gets opened.
                                if (string.IsNullOrEmpty(defaultScriptFilepath))
                                {
                                    defaultScriptFilepath = filepath;
                                }

                                // When the recorded answer has an error, every file is overwritten
                                // with the draft code and nothing is opened here; the tree refresh
                                // below is skipped as well.
                                if (recordInfo.IsRecordAnswerHasError())
                                {
                                    FileModule.WriteAllBytes(filepath, Convert.FromBase64String(fileInfo.code));
                                    continue;
                                }
                                var exists = File.Exists(filepath);
                                // Only files already in the cache are opened. Local text is
                                // re-encoded as UTF-16 and written back, or replaced by the
                                // decoded draft code when bit 0x1 is set. Each such file is opened
                                // in turn, so the last one in list order stays open.
                                if (exists)
                                {
                                    
                                    _openingFile = filepath;
                                    var editorCodes = System.IO.File.ReadAllText(filepath);
                                    var codes = Encoding.Unicode.GetBytes(editorCodes);
                                    if ((answerModel.returnCode & 0x1) != 0)
                                    {
                                        codes = Convert.FromBase64String(fileInfo.code);
                                    }
                                    FileModule.WriteAllBytes(filepath, codes);
                                    editorCodes = Encoding.Unicode.GetString(codes);
                                    
                                    _openingFileContent = editorCodes;
                                    await SetEditorString(editorCodes);
                                    OpenFile(filepath);
                                }
                            }
                            // When no file was opened, the fallback path gets the language
                            // template from AutoAdaptLanguage, but only if that file already
                            // exists on disk. Otherwise the opened path is looked up in the
                            // refreshed tree by its path relative to the cache directory, and
                            // forgotten when the tree has no such node.
                            if (!recordInfo.IsRecordAnswerHasError())
                            {
                                UpdateFileItemInfo(_subRoot);
                                _fileSelectView.UpdateContent();
                                if(string.IsNullOrEmpty(_openingFile))
                                {
                                    if (File.Exists(defaultScriptFilepath))
                                    {
                                        _openingFile = defaultScriptFilepath;
                                        var codes = Encoding.Unicode.GetBytes(AutoAdaptLanguage.GetScriptContent());
                                        FileModule.WriteAllBytes(defaultScriptFilepath, codes);
                                        UpdateFileItemInfo(_subRoot);
                                        _fileSelectView.UpdateContent();
                                        var editorCodes = Encoding.Unicode.GetString(codes);
                                        _openingFileContent = editorCodes;
                                        await SetEditorString(editorCodes);
                                        OpenFile(defaultScriptFilepath);
                                    }
                                }
                                else
                                {
                                    if(!_subRoot.GetChildToParent(_openingFile.Replace(GetCacheDirectoryPath() + "/", ""), out var node))
                                    {
                                        _openingFile = "";
                                    }
                                }
                               
                            }
                            
                        }
                        // An empty file list wipes the cache directory and its mission subfolder;
                        // a null python section leaves them alone.
                        if(pythonConfigModel != null && pythonConfigModel.files.Count == 0)
                        {
                            FileModule.DeleteDirectory(GetCacheDirectoryPath());
                            FileModule.DeleteDirectory(GetCacheDirectoryPath() + "/mission");
                        }

                    }
                    else
                    {
                        // Plain format: a PythonConfigModel whose files are all written as decoded
                        // bytes, overwriting local copies, after which the first file is opened.
                        var pythonConfigModel = JsonMapper.ToObject<PythonConfigModel>(responseContent);
                        foreach (var fileInfo in pythonConfigModel.files)
                        {
                            var filepath = GetCacheDirectoryPath() + "/" + fileInfo.name;
                            if (!IsInsideDirectory(GetCacheDirectoryPath(), filepath))
                            {
                                continue;
                            }
                            // Here fileInfo.code is base64-decoded before it is written, the same
                            // way the first file is opened from that field. Both readings have to
                            // stay in step with the draft format.
                            var codes = Convert.FromBase64String(fileInfo.code);
                            FileModule.WriteAllBytes(filepath, codes);
                            
                        }
                        UpdateFileItemInfo(_subRoot);
                        _fileSelectView.UpdateContent();
                        // The first entry is opened even when other entries were skipped; an empty
                        // list makes this index throw, which the outer catch logs, skipping the
                        // mission step.
                        var firstFilePath = GetCacheDirectoryPath() + "/" + pythonConfigModel.files[0].name;
                        if (IsInsideDirectory(GetCacheDirectoryPath(), firstFilePath))
                        {
                            // The decoded bytes are read as UTF-16 text for the editor, the same
                            // encoding this class uses when writing files.
                            var editorCodes = Encoding.Unicode.GetString(Convert.FromBase64String(pythonConfigModel.files[0].code));
                            _openingFileContent = editorCodes;
                            await SetEditorString(editorCodes);
                            OpenFile(firstFilePath);
                        }
                    }
                    // Mission data comes from a second local file. Its media files and config are
                    // rebuilt from scratch each time, so the mission folder is deleted first.
                    var missionUrl = _courseProxy.GetRecordAnswerDetailedPath();
                    UnityEngine.Debug.LogFormat("PythonMorton DownloadDraft mission {0}", missionUrl);
                    using (var sr1 = new StreamReader(missionUrl))
                    {
                        var missionConfigModel = JsonMapper.ToObject<MissionConfigModel>(await sr1.ReadToEndAsync());
                        var missionContent = missionConfigModel.mission;
                        var missionPath = GetCacheDirectoryPath() + "/mission";
                        if (Directory.Exists(missionPath))
                        {
                            Directory.Delete(missionPath, true);
                        }
                        string imgPrefix = "[img]";
                        string audioPrefix = "[audio]";
                        // Captures the rest of each [img] or [audio] line, lazily up to the next
                        // newline, without the marker. For example, "[img]pics/a.png\n" yields
                        // "pics/a.png". A marker on the last line with no trailing newline is not
                        // captured.
                        var reg = @"(?<=\[img\]).+?(?=\n)|(?<=\[audio\]).+?(?=\n)";
                        foreach (Match match in Regex.Matches(missionContent, reg, RegexOptions.Singleline))
                        {
                            // "@server" is removed. URLs on the configured asset host stay as they
                            // are; the others have their relative development prefix replaced by
                            // the local server on desktop players or by the built-in folder on
                            // mobile and macOS players. Any other platform keeps the URL
                            // unchanged.
                            var url = match.Value.Replace("@server", "");
                            if (url.Contains("oss.assets.example"))
                            {

                            }
                            else
                            {
                                if (UnityEngine.Application.platform == RuntimePlatform.WindowsEditor || UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.LinuxPlayer)
                                {
                                    url = url.Replace("../../../HT_Platform-development", VeryFS.Framework.Runtime.ResourceModule.LocalServer);
                                }
                                else if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer || UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer)
                                {
                                    url = url.Replace("../../../HT_Platform-development", BuildinFilePath + "/BuildIn");
                                }
                            }

                            var bytes = (await VeryFS.Framework.Runtime.HttpUtilities.GetAsync(url)).data;
                            // The file name is everything after the last '/'; "a/b/c.png" gives
                            // "c.png", and a URL with no '/' is used whole because LastIndexOf
                            // returns -1.
                            var sourceFileName = url.Substring(url.LastIndexOf("/") + 1, url.Length - url.LastIndexOf("/") - 1);
                            var fileDirPath = $"{missionPath}";
                            if (!Directory.Exists(fileDirPath))
                            {
                                Directory.CreateDirectory(fileDirPath);
                            }

                            var bytesPath = $"{fileDirPath}/{sourceFileName}";
                            if (!IsInsideDirectory(fileDirPath, bytesPath))
                            {
                                continue;
                            }
                            FileModule.WriteAllBytes(bytesPath, bytes);
                        }
                        // Light and dark configs receive identical text; GetMissionData picks a
                        // theme block by the %#DARK#% marker inside it.
                        string missionConfigPath = $"{missionPath}/config.txt";
                        string missionDarkConfigPath = $"{missionPath}/configDark.txt";
                        FileModule.WriteAllText(missionConfigPath, missionContent);
                        FileModule.WriteAllText(missionDarkConfigPath, missionContent);
                        InitMissionView();
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarningFormat("!!!!!!!!!!!!FatalError download Python program has error {0}, trace {1}", e.ToString(), e.StackTrace);
            }
            
            // This notification runs after success and failure alike. The yield lets one frame
            // pass before the built-in example starts.
            Facade.SendNotification(ScratchProxy.EvtIdeDraftLoaded);
            await UniTask.Yield();
            if (papDrawing != null)
            {
                papDrawing.StartImportantBuiltinExample();
            }
        }

        private void OnApplicationShutDown()
        {
            // Null-conditional disposal lets shutdown run even when a timer was never created.
            _outputTimer?.Dispose();
            _errorTimer?.Dispose();
        }

        /// <summary>
        /// Prepares the Scratch IDE and loads LoadingScene. The proxies are fetched again from the
        /// facade into locals of the same names as fields. Data, mode and listener are all set
        /// before the scene load starts.
        /// </summary>
        private void EnterScratchIDE(string sb3Url)
        {
            var _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;

            var unit = _appProxy.GetLearningUnit();
            ScratchIDEProxy.InitializeIDEData(_appProxy.GetLearningSubjectId(), -1, unit.unitId,
                _courseProxy.CurChapterId, -1, unit.classId,
                sb3Url, false, "", null, null, null, _appProxy.UserId);

            ScratchIDEProxy.SetIDEMode(ScratchIDEProxy.IDEMode.Create, false);
            // The first callback raises EVT_IDE_ENTERED, tracking events go to the course proxy
            // when it exists, and the int callback always returns -1.
            ScratchIDEProxy.RegisterListener(() =>
            {
                VeryFacade.Instance.SendNotification("EVT_IDE_ENTERED");
            }, null, null, null, (actionType, customParam) =>
            {
                _courseProxy?.TrackReportEvent(actionType, customParam);
            }, () =>
            {
                return -1;
            }, null);

            SceneManager.LoadScene("LoadingScene");
        }

        /// <summary>
        /// Limits the main camera to the area of the "contentbg" element. Two opposite corners, at
        /// local offsets (-w/2, +h/2) and (+w/2, -h/2), go to global FairyGUI coordinates, whose y
        /// grows downward, and are flipped into Unity's bottom-up screen space. Example on
        /// 1920x1080: corners (100, 900) and (1100, 100) flip to y 180 and 980, giving a viewport
        /// of about (0.052, 0.167, 0.521, 0.741).
        /// </summary>
        private void HandleEvtIDEEntered()
        {
            UnityEngine.Debug.Log("PopupPythonIDE HandleEvtIDEEntered");
            ViewComponent.visible = true;
            var rectTrans = _stageView.GetChild("contentbg");
            var rightbottom = rectTrans.LocalToGlobal(Vector2.zero + new Vector2(-rectTrans.width / 2, rectTrans.height / 2));
            var leftTop = rectTrans.LocalToGlobal(Vector2.zero + new Vector2(rectTrans.width / 2, -rectTrans.height / 2));
            rightbottom.y = UnityEngine.Screen.height - rightbottom.y;
            leftTop.y = UnityEngine.Screen.height - leftTop.y;
            Camera.main.rect = new Rect(rightbottom.x / UnityEngine.Screen.width, rightbottom.y / UnityEngine.Screen.height,
           (leftTop.x - rightbottom.x) / UnityEngine.Screen.width, (leftTop.y - rightbottom.y) / UnityEngine.Screen.height);
        }

        /// <summary>
        /// Only logs the command and always reports it as handled.
        /// </summary>
        bool HandlePythonCommand(string cmd)
        {
            Debug.LogWarningFormat("python hardware has DRAVILIX_COMMAND {0}", cmd);
            return true;
        }

        private void SetVariableValue(string variableName, string value)
        {
            // Failure is only logged; the caller gets no result.
            var success = ScratchIDEProxy.SetVarialbleValue(variableName, value);
            
            if (!success)
            {
                Debug.LogError("PopupPythonIDE SetVariableValue failed");
            }
        }

        /// <summary>
        /// The variable's value goes back to the running Python process as one line on its standard
        /// input.
        /// </summary>
        private void GetVariableValue(string variableName)
        {
            string value = ScratchIDEProxy.GetVariableValue(variableName);
            WriteToPython(value);
        }

        /// <summary>
        /// Does nothing without a process. On Windows the line and its newline are converted from
        /// UTF-8 to GB2312 and written as raw bytes, then flushed so the process receives them at
        /// once. Other platforms use the writer's own WriteLine.
        /// </summary>
        private void WriteToPython(string inputStr)
        {

            if (_pythonProcess == null) return;
            
            if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
            {
                var byteArray = Encoding.UTF8.GetBytes(inputStr + "\n");
                var outArray = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding("GB2312"), byteArray);
                _pythonProcess.StandardInput.BaseStream.Write(outArray, 0, outArray.Length);
                _pythonProcess.StandardInput.BaseStream.Flush();
            }
            else
            {
                _pythonProcess.StandardInput.WriteLine(inputStr);
            }
        }

        /// <summary>
        /// The Python run is always stopped and the run button reset before the JSON is read. A
        /// "result" equal to the first literal opens the hardware challenge-complete window; the
        /// second literal shows "msg" in a message box when present. Other values, or a missing
        /// key, change nothing further.
        /// </summary>
        private void HandleMagicPythonNotice(string jsonStr)
        {
            Debug.LogFormat("HandleMagicPythonNotice {0}", jsonStr);
            StopPythonProcess();
            SetRunButtonState(false);

            var jsonData = JsonMapper.ToObject(jsonStr);
            if (jsonData == null)
                return;
            if (jsonData.ContainsKey("result"))
            {
                string result = (string)jsonData["result"];
                if (result == "过关")
                {
                    Facade.ShowWindowAsync("PopupChallengeComplete.Hardware");
                }
                else if (result == "没过关")
                {
                    if (jsonData.ContainsKey("msg"))
                    {
                        string msg = (string)jsonData["msg"];
                        UIModule.MsgBox("错误提示", msg);
                    }
                }
            }
        }
    
        /// <summary>
        /// Selects the "python" page and the Python-only view for PythonOnly mode, and the combined
        /// page and view for every other mode; without course start info nothing happens.
        /// </summary>
        void OnProjectLoaded()
        {
            if(_courseStartInfo != null)
            {
                _ideModeCtl.SetSelectedPage(_courseStartInfo.pythonIdeMode == PythonIDEMode.PythonOnly ? "python" : "pythonAndScratch");
                if(_courseStartInfo.pythonIdeMode == PythonIDEMode.PythonOnly)
                {
                    InitPythonOnlyView();
                }
                else
                {
                    InitPyAndScratchView();
                }
            }
        }
    
        /// <summary>
        /// Builds the file list sent to the board. With isOneS the reset script comes first and is
        /// marked with true. Then each file directly in sourceDir, without subfolders, is added as
        /// base64 with its byte length. An error is logged and the entries gathered so far are
        /// still returned.
        /// </summary>
        List<IMicroPythonFileInfo> CopyPrefilesToBoard(string sourceDir, bool isOneS)
        {
            List<IMicroPythonFileInfo> result = new List<IMicroPythonFileInfo>();
            if(isOneS)
            {
                result.Add(new HardwarePythonFileInfo("init_ones", "py", ControlBoardResetBase64String, ControlBoardResetBytes.Length, null, true));
            }
            try
            {
                DirectoryInfo dir = new DirectoryInfo(sourceDir);
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {
                    byte[] bytes = File.ReadAllBytes(file.FullName);
                    string base64 = Convert.ToBase64String(bytes);
                    result.Add(new HardwarePythonFileInfo(file.Name, null, base64, bytes.Length, null, false));
                }
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("CopyPrefilesToBoard Exception {0}", e.ToString());
            }
            

            return result;
        }

        /// <summary>
        /// The tab shows only the file name, while the tab and its close button both carry the full
        /// path as data for the click handlers.
        /// </summary>
        private void RenderFileTabItem(int index, GObject item)
        {
            var filePathtItem = _fileTabListData[index];
            (item as GButton).title = Path.GetFileName(filePathtItem);
            item.data = filePathtItem;
            item.onClick.Add(OnClickFileTabItem);

            var btnClose = item.asCom.GetChild("btn_close");
            btnClose.data = filePathtItem;
            btnClose.onClick.Add(OnClickFileTabClose);
        }

        /// <summary>
        /// The current file is saved before the double-clicked file opens; a null body is ignored.
        /// </summary>
        private async void HandleEvtDoubleClickFileTreeItem(INotification notification)
        {
            var fileInfo = (string)notification.Body;
            if (fileInfo == null) return;
            await SaveEditingFile();
            OpenFile(fileInfo);
        }

        /// <summary>
        /// A click on the tab already open does nothing. Otherwise the editor text is written to
        /// the old file only when it differs from _openingFileContent.
        /// </summary>
        private async void OnClickFileTabItem(EventContext context)
        {
            var item = context.sender as GObject;
            var filePath = (string)item.data;
            if (filePath != _openingFile)
            {
                var content = await GetEditorString();
                if (content != _openingFileContent)
                {
                    System.IO.File.WriteAllText(_openingFile, content);
                }
                OpenFile(filePath);
            }
        }

        /// <summary>
        /// Exact string comparison; the first equal path wins and -1 means the path has no tab.
        /// </summary>
        private int GetFileTabItemIndex(string filePath)
        {
            for (int i = 0; i < _fileTabListData.Count; i++)
            {
                if (filePath == _fileTabListData[i])
                {
                    return i;
                }
            }
            return -1;

        }

        /// <summary>
        /// The data list and the tab list's children are removed at the same index so the two stay
        /// aligned for RenderFileTabItem.
        /// </summary>
        private void RemoveFileTabItem(string filePath)
        {
            var index = GetFileTabItemIndex(filePath);
            try
            {
                Debug.LogFormat("RemoveFileTabItem index {0}, selectedIndex {1}", index, _fileTabList.selectedIndex);
                if (index >= 0 && index < _fileTabListData.Count)
                {
                    _fileTabListData.RemoveAt(index);                    
                    _fileTabList.RemoveChildToPoolAt(index);
                }
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("RemoveFileTabItem exception {0}, {1}", e.ToString(), e.StackTrace);
            }
        }

        /// <summary>
        /// Only the data entry and the rendered tab change; the file on disk and _openingFile are
        /// untouched.
        /// </summary>
        private void RenameFileTabItem(string oldFilePath, string newFilePath)
        {
            var index = GetFileTabItemIndex(oldFilePath);
            Debug.LogFormat("RenameFileTabItem oldPath:{0}, newPath:{1}, index:{2}", oldFilePath, newFilePath, index);
            if (index >= 0)
            {
                _fileTabListData[index] = newFilePath;
                var child = _fileTabList.GetChildAt(index);
                if (child != null)
                {
                    RenderFileTabItem(index, child);
                }
            }
        }

        private async void OnClickFileTabClose(EventContext context)
        {
            // Stops the click from reaching the tab item, which would otherwise open the file
            // being closed.
            context.StopPropagation();
            var item = context.sender as GObject;
            var filePath = (string)item.data;
            int index = GetFileTabItemIndex(filePath);
            // Index and selection are read before removal, because removal shifts later tabs left
            // by one.
            int selectIndex = _fileTabList.selectedIndex;
            RemoveFileTabItem(filePath);
            if (index == selectIndex)
            {
                // Only a close of the selected tab writes unsaved editor text, and it goes to the
                // closed file's path.
                var content = await GetEditorString();
                if (content != _openingFileContent)
                {
                    System.IO.File.WriteAllText(filePath, content);
                }
                // The tab that moved into the freed slot opens; when the closed tab was last, the
                // new last tab opens. Example: tabs [a, b, c] with b selected opens c; closing c
                // opens b. With no tabs left the editor is cleared and hidden.
                if (index < _fileTabListData.Count)
                {
                    _fileTabList.selectedIndex = index;
                    OpenFile(_fileTabListData[index]);
                }
                else if (_fileTabListData.Count > 0)
                {
                    _fileTabList.selectedIndex = _fileTabListData.Count - 1;
                    OpenFile(_fileTabListData[_fileTabListData.Count - 1]);
                }
                else
                {
                    _openingFile = "";
                    _openingFileContent = "";
                    SetEditorString("");
                    _ideWebviewCom.visible = false;
                }
            }
        }

        /// <summary>
        /// Same choice of next tab as closing one, but nothing is written for the deleted file, and
        /// the editor view stays visible when no tabs remain.
        /// </summary>
        private async void HandleEvtDeleteFile(INotification notification)
        {
            var filePath = notification.Body as string;
            int index = GetFileTabItemIndex(filePath);
            int selectIndex = _fileTabList.selectedIndex;
            RemoveFileTabItem(filePath);
            if (index == selectIndex)
            {
                if (index < _fileTabListData.Count)
                {
                    _fileTabList.selectedIndex = index;
                    OpenFile(_fileTabListData[index]);
                }
                else if (_fileTabListData.Count > 0)
                {
                    _fileTabList.selectedIndex = _fileTabListData.Count - 1;
                    OpenFile(_fileTabListData[_fileTabListData.Count - 1]);
                }
                else
                {
                    _openingFile = "";
                    _openingFileContent = "";
                    SetEditorString("");
                }
            }
        }

        /// <summary>
        /// Free creation shares one folder. Otherwise the path is built from the learning state;
        /// for example class 7, unit 3, course 10, scene 2 and calculus 5 give
        /// CachePath/class_7/unit_3/10_2_5. Only the class and unit folders are created here, not
        /// the leaf folder.
        /// </summary>
        string GetCacheDirectoryPath()
        {
            if(_courseStartInfo.isFreeCreation)
            {
                return CachePath + "/freeCreation";
            }
            else
            {
                var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                var learningProxy = courseProxy.LearningProxy;
                int unitId = learningProxy.UnitId;
                int courseId = learningProxy.CourseId;
                int sceneId = learningProxy.CurrentSceneId;
                int calculusId = learningProxy.CurrentCalculusId;
                int classId = learningProxy.ClassId;
                string classNamePath = CachePath + $"/class_{classId}/unit_{unitId}";
                if (!Directory.Exists(classNamePath))
                    Directory.CreateDirectory(classNamePath);
                var cachePath = classNamePath + $"/{courseId}_{sceneId}_{calculusId}";
                return cachePath;
            }
        }

        /// <summary>
        /// Folders are recreated first so every file copy has its destination folder. Destination
        /// paths come from replacing src inside each path, and ".meta" files are skipped while
        /// other existing files are overwritten.
        /// </summary>
        static void CopyDirectory(string src, string dest)
        {
            foreach (var f in Directory.GetDirectories(src, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(f.Replace(src, dest));
            }

            foreach (var file_path in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                if (file_path.EndsWith(".meta"))
                {
                    continue;
                }
                File.Copy(file_path, file_path.Replace(src, dest), true);
            }
        }

        /// <summary>
        /// Returns the editor text, or "" with no open file. The text becomes _openingFileContent
        /// but is not written to disk here.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<string> SaveEditingFile(bool removeChinese = true)
        {
            if (string.IsNullOrEmpty(_openingFile))
            {
                return "";
            }
            var editorCodes = await GetEditorString();
            if (removeChinese)
            {
                // Chinese text is stripped and pushed back into the editor; the cleaned text is
                // stored as the saved content.
                var content = RemoveChinese.RemoveChineseCodes(editorCodes);
                await SetEditorString(content);
                editorCodes = content;
            }
            
            _openingFileContent = editorCodes;
            
            // result_code sends the file's current disk content, or "recordEvt" when the file name
            // contains "record".
            var returnCode = System.IO.File.ReadAllText(_openingFile);
            var fileName = Path.GetFileName(_openingFile);
            // python_file_name is ".py" for a ".py1" file and ".py1" for any other file.
            var file_path = _openingFile.EndsWith(".py1") ? ".py" : ".py1";
            var aeromics = MortonModules.Instance.Resolve<IAeromics>();
            aeromics.Emit("aero_lite", new object[] { "open_python_file_save", _title ?? "python_commit" }, new Dictionary<string, object>
                        {
                            ["page_id"] = (int)_questionTemplate.PageNumber,
                            ["file"] = (int)McPartConfig.CAMERA_CMD_OPEN_PYTHON_FILE,
                            ["ide_scene"] = _newProImportToScratch ? 1 : 0,
                            ["pyide"] = 1,
                            ["unit_id"] = _recordAnswer.unitQuestion.questionId,
                            ["python_file_path"] = _openingFile,
                            ["python_file_name"] = file_path,
                            ["result_code"] = fileName.Contains("record") ? "recordEvt" : returnCode,
                        });

            return editorCodes;
        }

        private void OnClickTerminal()
        {
            if (_isRunning)
            {
                // Only while a program runs: the last terminal row is scrolled into view and its
                // input field focused if it is editable.
                int lastIndex = _runOutputInfo.Count - 1;
                _terminalOutputList.ScrollToView(lastIndex);
                var item = _terminalOutputList.GetChildAt(lastIndex);
                if (item != null)
                {
                    var textField = item.asCom.GetChild("input").asTextInput;
                    if (textField.editable)
                    {
                        var caretSize = UIConfig.inputCaretSize;
                        // The global caret size is set to 5 only for this focus call and then
                        // restored, so other fields keep their caret size.
                        UIConfig.inputCaretSize = 5;
                        textField.RequestFocus();
                        UIConfig.inputCaretSize = caretSize;
                    }
                }
            }
        }

        /// <summary>
        /// Zips the whole cache directory in memory; any error is logged and null is returned.
        /// </summary>
        public byte[] GetProjectZipData()
        {
            try
            {
                using (var dataStream = new MemoryStream())
                {
                    using (var archive = new ZipArchive(dataStream, ZipArchiveMode.Create))
                    {
                        var path = GetCacheDirectoryPath();
                        var dirs = Directory.GetDirectories(path, "*", SearchOption.AllDirectories);
                        var files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);

                        foreach (var dir in dirs)
                        {
                            // Entry names are the paths with the cache path removed, keeping the
                            // separator after it; "/c/x/a/b.py" under "/c/x" becomes "/a/b.py".
                            // Folders get a trailing "/" so they appear as empty-folder entries.
                            var entryPath = dir.Replace(path, string.Empty) + "/";
                            archive.CreateEntry(entryPath);
                        }
                    
                        foreach (var file in files)
                        {
                            var entryPath = file.Replace(path, string.Empty);
                            var entry = archive.CreateEntry(entryPath);
                            using (var entryWriter = new BinaryWriter(entry.Open()))
                            {
                                entryWriter.Write(File.ReadAllBytes(file));
                            }
                        }
                    }
                    
                    // The archive is disposed before this point, which writes its central
                    // directory into the stream; MemoryStream.ToArray still works on the closed
                    // stream.
                    return dataStream.ToArray();
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("PopupPythonIDe GetProjectZipData exception : {0}", e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Builds the same archive as GetProjectZipData, but into zipFile, replacing any existing
        /// file. Errors are only logged.
        /// </summary>
        private void ExportProject(string zipFile)
        {
            try
            {
                using (FileStream zipSteam = new FileStream(zipFile, FileMode.Create))
                {
                    using (var archive = new ZipArchive(zipSteam, ZipArchiveMode.Create))
                    {
                        var path = GetCacheDirectoryPath();
                        var dirs = Directory.GetDirectories(path, "*", SearchOption.AllDirectories);
                        var files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);

                        foreach (var dir in dirs)
                        {
                            var entryPath = dir.Replace(path, string.Empty) + "/";
                            archive.CreateEntry(entryPath);
                        }

                        foreach (var file in files)
                        {
                            var entryPath = file.Replace(path, string.Empty);
                            var entry = archive.CreateEntry(entryPath);
                            using (var entryWriter = new BinaryWriter(entry.Open()))
                            {
                                entryWriter.Write(File.ReadAllBytes(file));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("PopupPythonIDe ExportProject exception : {0}", e.ToString());
            }

        }

        private void CloseAllFiles()
        {
            // Clears the tab data and UI list; _openingFileContent is left as it was.
            _fileTabListData.Clear();
            _fileTabList.numItems = 0;
            _openingFile = null;
        }

        /// <summary>
        /// Returns null when the mission config is missing. Each non-empty line becomes one element
        /// with a running index: [img] an image from the mission folder, [video] a video, a [code
        /// ...] block a code element, and any other line text. [audio] lines are dropped.
        /// </summary>
        List<MixElement> GetMissionData(bool dark = false)
        {
            var missionPath = GetCacheDirectoryPath() + "/mission";
            var missionText = missionPath + "/config.txt";
            if (!File.Exists(missionText))
                return null;
            var content = File.ReadAllText(missionText);
            content = content.Trim();
            var breakStr = "%#DARK#%";
            // With exactly one %#DARK#% marker, the dark theme uses the second block. With no
            // marker or more than one, both themes use the first block.
            var blocks = content.Split(breakStr);
            var themeText = string.Empty;
            if (blocks.Length == 2 && dark)
                themeText = blocks[1];
            else
                themeText = blocks[0];
            var missionData = themeText.Split('\n');
            if (missionData == null || missionData.Length == 0)
                return null;
            var mixElements = new List<MixElement>();
            int itemIndex = 0;
            for (int i = 0; i < missionData.Length; ++i)
            {
                // Windows line endings leave '\r' after splitting on '\n', so it is trimmed before
                // the prefix checks.
                var line = missionData[i].Trim('\r');
                if (line.Length == 0)
                {
                    continue;
                }

                if (line.StartsWith("[img]"))
                {
                    mixElements.Add(new MixElement(EImgTxtElementType.Img, itemIndex++, VeryFS.Framework.Runtime.ResourceModule.FileProtocol + missionPath + "/" + line.Replace("[img]", string.Empty)));
                }
                else if (line.StartsWith("[audio]"))
                {
                    continue;
                }
                else if (line.StartsWith("[video]"))
                {
                    mixElements.Add(new MixElement(EImgTxtElementType.Video, itemIndex++, line.Replace("[video]", string.Empty)));
                    if(_isFreeCreation)
                    {
                        HomepageCreationModel homepageCreation = new HomepageCreationModel {
                            name = "Python硬件创作",
                            desc = "用代码探索科技的奥秘",
                            type = HomepageCreationModel.Type.PythonHardware
                        };
                        UniversalEventTrack.TrackCodingMajorCreationVideoShow(homepageCreation);
                    }
                }
                else if (line.StartsWith("[code"))
                {
                    // Header options are read from the [code line; "[code size=20 copy=true]"
                    // gives font size 20 with a copy button. Without options the size stays 16 and
                    // copy is off.
                    var sizeRx = Regex.Match(line, @"size\s*=\s*\d*");
                    int fontSize = 16;
                    if (sizeRx != null && sizeRx.Success)
                    {
                        fontSize = int.Parse(sizeRx.Value.Replace("size", string.Empty).Replace("=", string.Empty).Trim());
                    }
                    var copyRx = Regex.Match(line, @"copy\s*=\s*true");
                    if (copyRx == null || !copyRx.Success)
                    {
                        copyRx = Regex.Match(line, @"copy\s*=\s*false");
                    }
                    bool showCopy = false;
                    if (copyRx != null && copyRx.Success)
                    {
                        showCopy = bool.Parse(copyRx.Value.Replace("copy", string.Empty).Replace("=", string.Empty).Trim());
                    }

                    string missionContent = string.Empty;
                    // Lines up to one starting with "[/code]" form the code text, kept without
                    // trimming. i is advanced so the outer loop resumes after that marker, or ends
                    // when it is missing.
                    while ((++i) < missionData.Length)
                    {
                        if (missionData[i].StartsWith("[/code]"))
                            break;
                        missionContent += missionData[i];
                        missionContent += "\n";
                    }
                    missionContent = missionContent.TrimEnd('\n');
                    var codeElement = new MixElementCode(EImgTxtElementType.Code, itemIndex++, missionContent);
                    if (dark)
                        codeElement.fontColor = "#FFFFFF";
                    codeElement.fontSize = fontSize;
                    codeElement.showCopy = showCopy;
                    mixElements.Add(codeElement);
                }
                else
                {
                    // Plain text uses font size 24, with white font in the dark theme.
                    var txtElem = new MixElementTxt(EImgTxtElementType.Txt, itemIndex++, line, 26, 5);
                    if (dark)
                        txtElem.fontColor = "#FFFFFF";
                    txtElem.fontSize = 24;
                    mixElements.Add(txtElem);
                }
            }
            return mixElements;
        }

        /// <summary>
        /// Rebuilds the mission panel from the cached config. When no data exists, the old panel
        /// content stays. The previous control is disposed before a new one is created on the same
        /// component.
        /// </summary>
        private void InitMissionView(bool isDark = false)
        {
            var data = GetMissionData(isDark);
            if (data == null)
                return;
            _missionContentCtl?.Dispose();

            var content = _missionView.GetChild("content").asCom;
            Debug.LogFormat("devuser--- cpp mission height is {0}", content.height);

            _missionContentCtl = new ImgTxtMixViewControl(content, (int)content.height, (int)content.height,
                data, null, true);
            _missionContentCtl.IsImgShowMax = () => {
                return true;
            };
            _missionContentCtl.Init();
            // The theme page is set on the panel and on every element that has a "theme"
            // controller, so all parts switch together.
            _missionView.GetController("theme").SetSelectedPage(isDark ? "dark" : "light");
            var elements = _missionContentCtl.Elements;
            foreach (var ele in elements)
            {
                var ctrl = ele.GetController("theme");
                if(ctrl != null)
                {
                    ctrl.SetSelectedPage(isDark ? "dark" : "light");
                }
            }
            if(_isFreeCreation)
            {
                // In free creation, each video click is tracked with the same model used for the
                // video-show event.
                _missionContentCtl.TaskVideoClick += () => {
                    HomepageCreationModel homepageCreation = new HomepageCreationModel {
                            name = "Python硬件创作",
                            desc = "用代码探索科技的奥秘",
                            type = HomepageCreationModel.Type.PythonHardware
                        };
                    UniversalEventTrack.TrackCodingMajorCreationVideoClick(homepageCreation);
                };
            }
        }

        /// <summary>
        /// A null fileName means a snapshot pass. Otherwise the open file's group is uploaded,
        /// guarded by _saving.
        /// </summary>
        protected override async VeryFS.Utilities.Async.FSTask SaveAsync(bool showWait = true, string eventTypeStr = null, bool showSaveSuccess = true, string fileName = "")
        {
            if (fileName == null)
            {
                // Tabs not in the editor just get ".snap" copies of their ".py" and ".json"
                // siblings. The open tab is first written from _openingFileContent, not from the
                // live editor, and then copied to "<name>.py.snap".
                for (int i = 0; i < _fileTabListData.Count; i++)
                {
                    var path = _fileTabListData[i];
                    if (path != _openingFile)
                    {
                        var prefix = Path.GetDirectoryName(path);
                        var searchPattern = Path.GetFileNameWithoutExtension(path) + ".*";
                        var files = Directory.GetFiles(prefix, searchPattern);
                        foreach (var file in files)
                        {
                            var ext = Path.GetExtension(file);
                            if (ext == ".py" || ext == ".json")
                            {
                                Debug.LogFormat("copy {0} to {1}", file, file + ".snap");
                                File.Copy(file, file + ".snap", true);
                            }
                        }
                        continue;
                    }
                    else
                    {
                        var content = _openingFileContent;
                        {
                            System.IO.File.WriteAllText(_openingFile, content);
                        }
                        var fileNameWithoutExt = Path.GetFileNameWithoutExtension(path);
                        var prefix = Path.GetDirectoryName(path);
                        var snapFile = prefix + "/" + fileNameWithoutExt + ".py.snap";
                        if (File.Exists(_openingFile))
                        {
                            {
                                Debug.LogFormat("copy {0} to {1}", _openingFile, snapFile);
                                File.Copy(_openingFile, snapFile, true);
                            }
                        }
                        // For a ".py1" file, the Python text produced by FromJson is written to
                        // the matching ".py", and snapshots are taken from there.
                        if (_openingFile.EndsWith(".py1"))
                        {
                            
                            string pythonString = FromJson(_openingFileContent, _openingFile);
                            FileModule.WriteAllText(_openingFile.Replace(".py1", ".py"), pythonString);
                            var snapFile1 = snapFile.Replace(".py1", ".py");
                            Debug.LogFormat("copy {0} to {1}", _openingFile.Replace(".py1", ".py"), snapFile1);
                            File.Copy(_openingFile.Replace(".py1", ".py"), snapFile1, true);
                            Debug.LogFormat("copy {0} to {1}", _openingFile.Replace(".py1", ".json"), snapFile.Replace(".py1", ".json"));
                            File.Copy(_openingFile.Replace(".py1", ".json"), snapFile.Replace(".py1", ".json"), true);
                        }
                        continue;
                    }
                }
                // The snapshot pass ends here without touching _saving or the progress UI.
                OnSnapShotAsync(true, snapShotId);
                return;
            }
            // A second save while one is running only hides the progress and loading mask and
            // returns.
            if (_saving)
            {
                _saveProgressCtl?.HideSaveProgress();
                _loadingMaskController.SetSelectedPage("no");
                _loadingMaskController.parent.visible = false;
                return;
            }
            _saving = true;
            // codes is one variable shared by every upload callback below; a callback sees the
            // value it holds when the upload completes.
            string codes = "";
            try
            {

            // Every file sharing the open file's base name is examined. ".py1" files upload their
            // FromJson text, ".py" files upload only when their text differs from the ".py.snap"
            // copy, and ".json" files upload raw bytes. ".snap" files trigger remote deletion
            // requests.
            if (_openingFile.EndsWith(".py1"))
            {
                var dir = Path.GetDirectoryName(_openingFile);
                var searchPattern = Path.GetFileNameWithoutExtension(_openingFile) + ".*";
                var files = Directory.GetFiles(dir, searchPattern);
                foreach (var file in files)
                {
                    Debug.LogFormat("Python IDE Save file {0}", file);
                    var ext = Path.GetExtension(file);
                    if (ext == ".py" || ext == ".py1" || ext == ".json")
                    {
                        byte[] byteArray = null;
                        // Both text kinds are uploaded as UTF-16, the encoding used for the cache
                        // files.
                        if (ext == ".py1")
                        {
                            byteArray = Encoding.Unicode.GetBytes(FromJson(_openingFileContent, file));
                        }
                        else if (ext == ".py")
                        {
                            var content = _openingFileContent;
                            var fileNameWithoutExt = Path.GetFileNameWithoutExtension(_openingFile);
                            codes = content;
                            if(_openingFile.EndsWith(".py1"))
                            {
                                codes = FromJson(content, file);
                            }
                            
                            // This read throws if the ".py.snap" file is absent, which happens
                            // when no snapshot pass (fileName == null) has run for this file. The
                            // exception propagates out of SaveAsync.
                            var result = System.IO.File.ReadAllText(dir + "/" + fileNameWithoutExt + ".py.snap");
                            // An unchanged file is not uploaded, so no answer is committed for it.
                            if (codes == result)
                            {
                                Debug.LogFormat("same file {0}, continue", file);
                                continue;
                            }
                            byteArray = Encoding.Unicode.GetBytes(codes);
                        }
                        else
                        {
                            byteArray = File.ReadAllBytes(file);
                        }
                        
                        // When the upload returns a URL, this callback builds and commits the
                        // answer. It also sets _projectSaved when the saved text differs from
                        // _openingFileContent.
                        _courseProxy.SubmitPythonOSS(!showWait, byteArray, (url) =>
                        {
                            Debug.LogFormat("PopupPythonIDE, go to submit answer, init code state");
                            AnswerBuildParam.Builder answerParamBuilder = QueryCachedCommitAnswerParamBuilder(false);
                            answerParamBuilder.SetIsRight(0);
                            answerParamBuilder.SetProjectUrl(url);
                            if(_runOutputInfo.Count > 0)
                            {
                                var lastIndex = _runOutputInfo.Count - 1;
                                var msg = PopUpBoradCommonTool.GetBoardErrorMessage(_runOutputInfo[lastIndex].txt);
                                {
                                    answerParamBuilder.SetErrorInfo(msg);
                                }
                            }
                            // Save type 1 means no Python process is running. With a process, the
                            // run-button event gives 3 and the snap button gives 2; any other
                            // event leaves the type unset.
                            if(_pythonProcess == null)
                            {
                                answerParamBuilder.SetSaveType(1);
                            }
                            else
                            {
                                if(eventTypeStr == "script_runbtn")
                                {
                                    answerParamBuilder.SetSaveType(3);
                                }
                                else if(eventTypeStr == "btn_snap")
                                {
                                    answerParamBuilder.SetSaveType(2);
                                }
                                
                            }
                            // Snap and run-button events commit as SnapShot and every other value
                            // as Save. A save that shows waiting without a prior save click is
                            // changed to CloseWithoutSave below.
                            var eventType = eventTypeStr == "script_snap" || eventTypeStr == "script_runbtn" ? EventBuilder.EventType.SnapShot : eventTypeStr == "script_submit" ? 
                            EventBuilder.EventType.Save : EventBuilder.EventType.Save;
                            answerParamBuilder.SetCommitEventType(eventType);

                            if (showWait && !_saveClicked)
                            {
                                answerParamBuilder.SetCommitEventType(EventBuilder.EventType.CloseWithoutSave);
                            }
                            answerParamBuilder.SetErrorInfo(string.Empty);
                            _courseProxy.AnswerContent.actionCount = _clickDownloadCount;
                            AnswerBuildParam answerParam = answerParamBuilder.Build();

                            IQuestionAnswer answer = BuildAnswer(answerParam);
                            answer.IsCompleted = true;
                            _saveClicked = false;
                            if(_openingFileContent != codes)
                            {
                                _projectSaved = true;
                            }

                            CommitAnswer(answer, answerParam);
                            return answer;
                        }, fileName, file + ".snap");

                        // A second, independent commit goes through project analysis tracking with
                        // the encoded URL, save type 3, CloseWithoutSave, and the run count.
                        EvtTrackingWrapper.TrackPythonProjectAnalysis(this, file, (url) => {
                            AnswerBuildParam.Builder answerParamBuilder = QueryCachedCommitAnswerParamBuilder(false);
                            answerParamBuilder.SetIsRight(0);
                            url = EncodeServerUrl(url);
                            answerParamBuilder.SetProjectUrl(url);
                            if(_runOutputInfo.Count > 0)
                            {
                                var lastIndex = _runOutputInfo.Count - 1;
                                var msg = PopUpBoradCommonTool.GetBoardErrorMessage(_runOutputInfo[lastIndex].txt);
                                {
                                    answerParamBuilder.SetErrorInfo(msg);
                                }
                            }
                            answerParamBuilder.SetSaveType(3);
                            answerParamBuilder.SetCommitEventType(EventBuilder.EventType.CloseWithoutSave);

                            if (showWait && !_saveClicked)
                            {
                                answerParamBuilder.SetCommitEventType(EventBuilder.EventType.CloseWithoutSave);
                            }
                            answerParamBuilder.SetErrorInfo(string.Empty);
                            answerParamBuilder.SetRunTimes(_clickDownloadCount);
                            AnswerBuildParam answerParam = answerParamBuilder.Build();

                            IQuestionAnswer answer = BuildAnswer(answerParam);
                            answer.IsCompleted = true;
                            _saveClicked = false;
                            CommitAnswer(answer, answerParam);
                            return answer;
                        });
                    }
                    else if (ext == ".snap")
                    {
                        // Deletion names come from the snapshot's name minus its last extension,
                        // with ".py" and ".json" appended.
                        var fileNameWithoutExt = Path.GetFileNameWithoutExtension(file);
                        Debug.LogFormat("Python IDE Save delete oss file {0}", fileNameWithoutExt + ".py");
                        _courseProxy.DeleteFileOss(fileNameWithoutExt + ".py");
                        Debug.LogFormat("Python IDE Save delete oss file {0}", fileNameWithoutExt + ".json");
                        _courseProxy.DeleteFileOss(fileNameWithoutExt + ".json");
                    }
                }
            }
            else if (_openingFile.EndsWith(".py"))
            {
                // Same flow for a plain ".py" file. Both ".py" and ".json" siblings are compared
                // with the ".py.snap" copy and, when different, upload the editor text.
                var dir = Path.GetDirectoryName(_openingFile);
                var searchPattern = Path.GetFileNameWithoutExtension(_openingFile) + ".*";
                var files = Directory.GetFiles(dir, searchPattern);
                foreach (var file in files)
                {
                    var ext = Path.GetExtension(file);
                    if (ext == ".py" || ext == ".json")
                    {
                        var content = _openingFileContent;
                        var fileNameWithoutExt = Path.GetFileNameWithoutExtension(_openingFile);

                        codes = content;
                        var result = System.IO.File.ReadAllText(dir + "/" + fileNameWithoutExt + ".py.snap");
                        if (codes == result)
                        {
                            Debug.LogFormat("same file {0}, continue", file);
                            continue;
                        }
                        byte[] byteArray = Encoding.Unicode.GetBytes(content);
                        _courseProxy.SubmitPythonOSS(!showWait, byteArray, (url) =>
                        {
                            Debug.LogFormat("PopupPythonIDE, go to submit answer, init code state");
                            AnswerBuildParam.Builder answerParamBuilder = QueryCachedCommitAnswerParamBuilder(false);
                            answerParamBuilder.SetIsRight(0);
                            answerParamBuilder.SetProjectUrl(url);
                            if(_runOutputInfo.Count > 0)
                            {
                                var lastIndex = _runOutputInfo.Count - 1;
                                var msg = PopUpBoradCommonTool.GetBoardErrorMessage(_runOutputInfo[lastIndex].txt);
                                {
                                    answerParamBuilder.SetErrorInfo(msg);
                                }
                            }
                            // Here the save type is only 1 without a process and 3 with one,
                            // whatever the event.
                            var saveType = _pythonProcess == null ? 1 : 3;
                            answerParamBuilder.SetSaveType(saveType);
                            var eventType = eventTypeStr == "script_snap" || eventTypeStr == "script_runbtn" ? EventBuilder.EventType.SnapShot : eventTypeStr == "script_submit" ? 
                            EventBuilder.EventType.Save : EventBuilder.EventType.Save;
                            answerParamBuilder.SetCommitEventType(eventType);

                            if (showWait && !_saveClicked)
                            {
                                answerParamBuilder.SetCommitEventType(EventBuilder.EventType.CloseWithoutSave);
                            }
                            answerParamBuilder.SetErrorInfo(string.Empty);
                            _courseProxy.AnswerContent.actionCount = _clickDownloadCount;
                            AnswerBuildParam answerParam = answerParamBuilder.Build();

                            IQuestionAnswer answer = BuildAnswer(answerParam);
                            answer.IsCompleted = true;
                            _saveClicked = false;
                            if(_openingFileContent != codes)
                            {
                                _projectSaved = true;
                            }
                            CommitAnswer(answer, answerParam);
                            return answer;
                        }, fileName, file + ".snap");
                    }
                    else if (ext == ".snap")
                    {
                        var fileNameWithoutExt = Path.GetFileNameWithoutExtension(file);
                        // Only snapshots whose stripped name equals the open file's base name lead
                        // to deletions.
                        if (fileNameWithoutExt != Path.GetFileNameWithoutExtension(_openingFile))
                            continue;
                        Debug.LogFormat("Python IDE Save delete oss file {0}", fileNameWithoutExt + ".py");
                        _courseProxy.DeleteFileOss(fileNameWithoutExt + ".py");
                        Debug.LogFormat("Python IDE Save delete oss file {0}", fileNameWithoutExt + ".json");
                        _courseProxy.DeleteFileOss(fileNameWithoutExt + ".json");
                    }
                }
            }
            else
            {
                // Only ".py" and ".py1" files can be uploaded.
                throw new Exception("unkown file extension");
            }
            }
            catch
            {
                // _saving is cleared before rethrowing so a failed save does not block later ones.
                _saving = false;
                throw;
            }
            
            // With waiting shown, _saving clears only when the progress display finishes.
            // Otherwise it clears at once and the loading mask hides after 100 ms.
            if (showWait)
            {
                _saveProgressCtl?.ShowSaveProgress(() =>
                {
                    _saving = false;
                    if (showSaveSuccess)
                        UIModule.ShowMsg("保存成功", messageType: MessageType.SavingSuccess);
                });
            }
            else
            {
                _saving = false;
                await FSTask.Delay(100);
                _loadingMaskController.SetSelectedPage("no");
                _loadingMaskController.parent.visible = false;
            }
            
            // action history log when done
            if (_saveLogObj != null)
            {
                // The pending action-history entry is logged once and cleared.
                OnSaveActionHistory(_saveLogObj);
                _saveLogObj = null;
            }
        }

        /// <summary>
        /// Uploads the editor text as UTF-8 through the homework path and lets BuildHomeworkAnswer
        /// create the answer. Gold reward status decides the upload window's argument.
        /// </summary>
        protected override async void OnSubmit(bool force)
        {
            EnsureSetSubmitBtnSaving(true);
            var isGold = IsGoldRewardUnit();

            Facade.ShowWindowAsync("PopupUpload.Morton", new object[]{!isGold}, !isGold);

            var codes = await GetEditorString();
            var byteArray = Encoding.UTF8.GetBytes(codes);
            
            _courseProxy.SubmitCustomHomeworkOnlyOSS(PythonFileExt, byteArray, BuildHomeworkAnswer, null);
        }

        /// <summary>
        /// Maps the finish type to a result text and flags. Exit-without-tip, and
        /// exit-during-course for free-manual questions, also start an asynchronous upload; the
        /// toast call runs only for the other types.
        /// </summary>
        protected override async VeryFS.Utilities.Async.FSTask FinishQuestion(ScratchViewController.FinishType finishType)
        {
            var aeromics = MortonModules.Instance.Resolve<IAeromics>();
            string result = "退出命令成功";
            bool isSkip = false;
            bool isSubmit = false;
            bool isAsync = false;
            bool isFreeManual = _questionTemplate.IsFreeManual == 1;
            if (finishType == ScratchViewController.FinishType.SkipLesson)
            {
                result = "退出并跳过命令成功";
                isSkip = true;
            }
            else if (finishType == ScratchViewController.FinishType.SkipToNextClass)
            {
                result = "退出并跳到下一节课成功";
                isSkip = true;
            }
            else if (finishType == ScratchViewController.FinishType.SkipWithSub || finishType == ScratchViewController.FinishType.SkipAndSubmit)
            {
                result = "退出并提交成功";
                isSkip = true;
                isSubmit = true;
            }
            else if (finishType == ScratchViewController.FinishType.ExitWithoutTip)
            {
                result = "退出";
                isSkip = true;
                isSubmit = true;
                isAsync = true;
                SubmitBtnClick(PopupUploadCtl.UploadType.Async);
            }
            else if(finishType == ScratchViewController.FinishType.ExitDuringCourse && isFreeManual)
            {
                result = "退出";
                isSkip = true;
                isSubmit = true;
                isAsync = true;
                SubmitBtnClick(PopupUploadCtl.UploadType.Async);
            }
            if (!isAsync)
            {
                _courseProxy.ShowToast("", "", false);
            }
            
            // if perform monster adventure finish command
            Facade.SendNotification("evt_exit_monster_adventure");
            
            if (isSubmit)
            {
                // OnSubmit is async void and not awaited, so the fixed one-second delay is all
                // that separates it from the analytics event.
                OnSubmit(false);
                await FSTask.Delay(1000);
                UnityEngine.Debug.LogFormat("PopupPythonIDE Submit {0}, isAsync {1}", result, isAsync);
                aeromics.Emit("aero_lite", new object[] { isSkip ? "exit_back_class_true" : "exit_front_class_true", _title ?? "python_commit" }, new Dictionary<string, object>
                        {
                            ["page_id"] = (int)_questionTemplate.PageNumber,
                            ["class_id"] = _courseProxy.LearningProxy.ClassId,
                            ["course_name"] = _courseProxy.ClassCourseName,
                            ["mix_id"] = _courseProxy.LearningProxy.CurrentSceneId,
                            ["course_unit_id"] = _courseProxy.LearningProxy.UnitId,
                            ["unit_id"] = _recordAnswer.unitQuestion.questionId,
                            ["event_type"] = "finish_upload",
                            ["ide_scene"] = _newProImportToScratch ? 1 : 0,
                        });
            }
            else
            {
                string answerContent = _courseProxy.AnswerContent.User.project_content;
                // Without a submit, the stored answer is uploaded and the method waits for pending
                // commands before leaving.
                _courseProxy.UploadAnswer();
                aeromics.Emit("aero_lite", new object[] { isSkip ? "exit_back_class_true" : "exit_front_class_true", _title ?? "python_commit" }, new Dictionary<string, object>
                        {
                            ["page_id"] = (int)_questionTemplate.PageNumber,
                            ["class_id"] = _courseProxy.LearningProxy.ClassId,
                            ["course_name"] = _courseProxy.ClassCourseName,
                            ["mix_id"] = _courseProxy.LearningProxy.CurrentSceneId,
                            ["course_unit_id"] = _courseProxy.LearningProxy.UnitId,
                            ["unit_id"] = _recordAnswer.unitQuestion.questionId,
                            ["event_type"] = isSkip ? "exit_back" : "exit_front",
                            ["ide_scene"] = _newProImportToScratch ? 1 : 0,
                        });

                UnityEngine.Debug.LogFormat("PopupPythonIDE waitForTheCommands");
                await _courseProxy.WaitForTheCommands();
                UnityEngine.Debug.LogFormat("PopupPythonIDE {0}, isSkip {1} after wait", result, isSkip);
            }
            // Every finish type ends by leaving the IDE.
            OnLeave();
        }

        protected override async void OnLeave()
        {
            // The window is hidden and then, after 100 ms, the "IDELoader" child. The course is
            // shut down only when leaving the course outside homework editing. A scene jump
            // happens only for a positive next scene id.
            if (msgbox != null) msgbox.visible = false;

            DestroySpine();

            Facade.SendNotification("EVENT_MORTON_STAGE_VISIABLE");
            Window.Hide();
            await FSTask.Delay(100);
            
            var ideLoaderName = "IDELoader";
            var ideChild = GRoot.inst.GetChild(ideLoaderName);
            if (ideChild != null)
            {
                ideChild.visible = false;
            }
            if (_leaveCourse && !_isEditHomework)
            {
                await _courseProxy.Shutdown(false);
            }

            if (_nextSceneId > 0)
            {
                _courseProxy.JumpScene(_nextSceneId, false, true);
            }
        }

        protected override bool HaveDraft()
        {
            // A draft exists exactly when DraftUrl is non-empty; DownloadDraft reads from that
            // value.
            return !string.IsNullOrEmpty(_questionTemplate.DraftUrl);
        }

        public override async VeryFS.Utilities.Async.FSTask QuitIDE(ScratchViewController.ScratchExitAction backAction, bool isSkip = false, bool retry = false)
        {
            // Exit is confirmed in a separate window, which receives the exit action and both
            // flags.
            await Facade.ShowWindowAsync(PopupPythonConfirmExitViewController.ViewName, new object[] { backAction, isSkip, retry });
        }

        /// <summary>
        /// Empty override, so nothing runs for the title here.
        /// </summary>
        protected override void InitTitle()
        {

        }

        /// <summary>
        /// Empty override, so no parent guide is shown here.
        /// </summary>
        protected override void ShowParentGuide()
        {

        }

        protected override void InitUIStyle()
        {
            // The title bar's "uiStyle" controller is stored and set to "pc", and the right
            // position controller, when present, goes to "normal".
            _uiStyleController = _titleBar.GetController("uiStyle");
            _rightPosCtrl?.SetSelectedPage("normal");
            _uiStyleController.SetSelectedPage("pc");
        }

        protected override void InitClassView()
        {
            base.InitClassView();
            var tipsView = _classViewController.PromptTipsView;
            tipsView.TipsList.visible = true;

            var prompDatas = _appProxy.PromptDatas;
            if( prompDatas != null )
            {
                // The tips view reads the run count live through this delegate, so values restored
                // by DownloadDraft show up.
                prompDatas.ClickStartTimesFunc = () => { return _clickDownloadCount; };
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Dravilix.Morton3D.Player;
using FairyGUI;
using LitJson;
using Scripts.Application;
using Scripts.Hotfix.Hardware;
using SFB;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The members that the other pieces of the Python hardware IDE call but that no piece held:
    /// the title-bar and reset actions, the terminal rows, the code assembly around the prefab
    /// code, and the theme/keyboard steps of <c>SetTheme</c>.
    /// </summary>
    public partial class PythonMortonViewController
    {
        /// <summary>Id of the running UI tween that <c>SetTheme</c> kills; -1 when none runs.</summary>
        private int _uiTweenId = -1;

        /// <summary>Tracking path of the score popup shown after a snapshot (guessed name).</summary>
        private const string TrackDataScorePopPath = "u3d_score_pop";

        /// <summary>Tid of the project that is open (0: none), from the start info or the reward.</summary>
        private long _projectTid;

        /// <summary>Whether the project was brought in from Scratch (reported with file events).</summary>
        private bool _newProImportToScratch;

        /// <summary>The answer the IDE records: the current question's id.</summary>
        private RecordAnswerInfo _recordAnswer
        {
            get
            {
                var info = new RecordAnswerInfo();
                info.unitQuestion.questionId = _courseProxy?.CurQuestion?.id ?? 0;
                return info;
            }
        }

        /// <summary>Where the Scratch half of a cloud draft is kept (in the project's cache folder).</summary>
        private string DraftPath
        {
            get { return GetCacheDirectoryPath() + "/draft.sb3"; }
        }

        /// <summary>The folder of the files that ship with the app.</summary>
        private static string BuildinFilePath
        {
            get { return UnityEngine.Application.streamingAssetsPath; }
        }

        /// <summary>Set when the learner saved by hand; a save without it that closes the IDE is a close without saving.</summary>
        private bool _saveClicked;

        /// <summary>Set once a save uploaded code that differs from what was open.</summary>
        private bool _projectSaved;

        /// <summary>Ends the running Python program, if any.</summary>
        private void StopPythonProcess()
        {
            var process = _pythonProcess;
            if (process == null)
            {
                return;
            }

            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("StopPythonProcess exception {0}", e.ToString());
            }
        }

        /// <summary>
        /// Shows the run button as running or stopped. Stopping waits a moment for output still
        /// on its way, then drops the input row that was kept last while running.
        /// </summary>
        private async void SetRunButtonState(bool isRunning)
        {
            string targetPage = isRunning ? "true" : "false";
            if (_runController.selectedPage == targetPage)
            {
                return;
            }
            _runController.SetSelectedPage(targetPage);
            if (!isRunning && !_endOfStream)
            {
                await FSTask.Delay(100);
            }
            _isRunning = isRunning;
            if (!isRunning)
            {
                if (_runOutputInfo.Count > 0)
                {
                    _runOutputInfo.RemoveAt(_runOutputInfo.Count - 1);
                }
                _terminalOutputList.numItems = _runOutputInfo.Count;
                _pythonProcess = null;
            }
        }

        /// <summary>The editor text as UTF-8 bytes (the draft that the question template saves).</summary>
        public FSTask<byte[]> GetCodeBytes()
        {
            return OnCodeFileWrite();
        }

        /// <summary>
        /// Asks first; on OK a shared node or a homework edit goes back to its saved draft when
        /// there is one, anything else to the starting project.
        /// </summary>
        public async void OnClickReset()
        {
            HotLog.LogTrack(TAG, "OnClickReset");
            var content = _isEditHomework ? "确定要重做吗？" : "要恢复到预置代码吗？";
            var ret = await UIModule.MsgBox("提示", content, MsgBoxType.OK_Cancel);
            try
            {
                if (ret != 1)
                {
                    return;
                }

                if ((_courseProxy.IsInShareNode() || _isEditHomework) && !string.IsNullOrEmpty(_courseStartInfo.draftUrl))
                {
                    await DownloadDraft();
                }
                else
                {
                    ResetProject();
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("PopupPythonIDE OnClickReset exception : {0}", e.ToString());
            }
        }

        /// <summary>
        /// Closes every file tab, copies the starting project over the cache folder (files the
        /// learner added go too) and opens scripts/main.py again.
        /// </summary>
        private async void ResetProject()
        {
            _openingFile = "";
            _openingFileContent = "";
            if (_fileTabList != null)
            {
                _fileTabList.numItems = 0;
            }
            _fileTabListData.Clear();

            var cacheDirPath = GetCacheDirectoryPath();
            if (Directory.Exists(cacheDirPath))
            {
                Directory.Delete(cacheDirPath, true);
            }
            CopyDirectory(ProjectPath, cacheDirPath);

            var mainFile = new FileInfo(cacheDirPath + "/scripts/main" + PythonFileExt);
            await OpenFile(mainFile.FullName);
            _dirTreeNeedReCreate = true;
            await FSTask.Delay(100);
            SetIdeFocused(true);
            await CheckBoard();
        }

        /// <summary>Opens a project file (a zip) and copies it over the cache folder.</summary>
        private void OnClickImport()
        {
            StandaloneFileBrowser.OpenFilePanelAsync("打开工程文件", "", new[] { new ExtensionFilter("Python工程", "pyproj") }, false, async files =>
            {
                if (files == null || files.Length == 0 || string.IsNullOrEmpty(files[0]))
                {
                    return;
                }

                try
                {
                    _dirTreeNeedReCreate = true;
                    byte[] bytes = File.ReadAllBytes(files[0]);
                    // Unzips into a fresh temporary folder first, so a broken file leaves the
                    // cache as it was.
                    var tempDir = UnityEngine.Application.persistentDataPath + "/" + Guid.NewGuid().ToString("N");
                    if (UnZipProject(bytes, tempDir))
                    {
                        CopyDirectory(tempDir, GetCacheDirectoryPath());
                    }
                    if (Directory.Exists(tempDir))
                    {
                        Directory.Delete(tempDir, true);
                    }
                    await InitViewData();
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("PopupPythonIDE OnClickImport exception : {0}", e.ToString());
                }
            });
        }

        /// <summary>Saves the open file, then zips the project to the file the user picks.</summary>
        private async void OnClickExport()
        {
            await SaveEditingFile();
            StandaloneFileBrowser.SaveFilePanelAsync("保存工程文件", "", "", new[] { new ExtensionFilter("Python工程", "pyproj") }, file =>
            {
                if (!string.IsNullOrEmpty(file))
                {
                    ExportProject(file);
                }
            });
        }

        /// <summary>Shows the settings widget as a popup under the title bar's menu button.</summary>
        private void OnClickSettings()
        {
            _settingsWidget.visible = true;
            GRoot.inst.ShowPopup(_settingsWidget, _titleBar.GetChild("btn_menu"));
        }

        /// <summary>
        /// Fills one terminal row; the last row, while the program runs, is the input line whose
        /// text goes to the program's standard input on submit.
        /// </summary>
        private void RenderTerminalOutput(int index, GObject item)
        {
            if (index >= _runOutputInfo.Count)
            {
                return;
            }

            _outputItemCom = item.asCom;
            _textInputCom = _outputItemCom.GetChild("input").asTextInput;
            _textInputCom.editable = false;
            _textInputCom.singleLine = false;
            _textInputCom.text = _runOutputInfo[index].txt;
            _outputItemCom.GetController("isError").SetSelectedPage(_runOutputInfo[index].isError ? "true" : "false");
            _outputItemCom.GetController("isEven").SetSelectedPage(index % 2 == 0 ? "false" : "true");
            if (index != _runOutputInfo.Count - 1 || !_isRunning)
            {
                return;
            }

            var caretSize = UIConfig.inputCaretSize;
            UIConfig.inputCaretSize = 5;
            _textInputCom.editable = true;
            _textInputCom.RequestFocus();
            _textInputCom.singleLine = true;
            UIConfig.inputCaretSize = caretSize;
            // Rows are reused: the submit handler is set once, not once a render.
            if (_textInputCom.onSubmit.isEmpty)
            {
                var input = _textInputCom;
                input.onSubmit.Set(context =>
                {
                    WriteToPython(input.text);
                    _runOutputInfo.Insert(_runOutputInfo.Count - 1, new OutputInfo { isError = false, txt = input.text });
                });
            }
        }

        /// <summary>Adds one line to the terminal output.</summary>
        private void PrintToTerminal(string str, bool error = false)
        {
            _runOutputInfo.Add(new OutputInfo { isError = error, txt = str });
        }

        /// <summary>Alpha 0 hides the browser without closing it, so it can be shown again.</summary>
        private void SetBrowserShowAlpha(bool isShow)
        {
            _ideBrowser?.SetVisibleAlpha(isShow ? 1 : 0);
        }

        /// <summary>
        /// Wraps the learner code with the prefab code (indent, hidden front and rear code) and,
        /// unless told not to, with the Base64 exception handler; the line counts let error lines
        /// be mapped back to the learner's lines.
        /// </summary>
        private string AssembleCodes(string codes, bool isSkipBase64Exception = false)
        {
            preLineCount = 0;
            rearLineCount = 0;
            if (_prefabCode != null)
            {
                if (_prefabCode.indent > 0)
                {
                    var indentStr = new string(' ', _prefabCode.indent);
                    var sb = new StringBuilder();
                    foreach (var line in codes.Replace("\r", string.Empty).Split('\n'))
                    {
                        sb.Append(indentStr).Append(line).AppendLine();
                    }
                    codes = sb.ToString();
                }

                codeLineCount = Regex.Matches(codes, "\n").Count + 1;
                if (!string.IsNullOrEmpty(_prefabCode.frontHiddenCode))
                {
                    preLineCount = Regex.Matches(_prefabCode.frontHiddenCode, "\n").Count + 1;
                    codes = _prefabCode.frontHiddenCode + "\n" + codes;
                }

                if (!string.IsNullOrEmpty(_prefabCode.rearHiddenCode))
                {
                    rearLineCount = Regex.Matches(_prefabCode.rearHiddenCode, "\n").Count + 1;
                    codes = codes + "\n" + _prefabCode.rearHiddenCode;
                }
            }

            if (!isSkipBase64Exception)
            {
                codes = Base64ExceptionHT.AddBase64Exception(codes);
                preLineCount += Base64ExceptionHT.HeaderLines;
            }
            return codes;
        }

        /// <summary>
        /// Free creation always passes. Otherwise the course's rules (regex) must pass; a failure
        /// is printed, committed as a wrong answer, reported as hardware error 5001 and shown.
        /// </summary>
        private bool CheckCodes(bool freeCreation, string codes)
        {
            try
            {
                if (freeCreation)
                {
                    return true;
                }

                var regCheckRet = CheckRegBeforePlay(codes);
                if (string.IsNullOrEmpty(regCheckRet))
                {
                    return true;
                }

                var errorRet = "提示：" + regCheckRet;
                PrintToTerminal(errorRet, true);
                var answerBuilder = QueryCachedCommitAnswerParamBuilder(true);
                var detail = new JsonData { ["step"] = "regex", ["detail"] = errorRet };
                answerBuilder.SetIsRight(0).SetErrorInfo(detail.ToJson()).SetRunErrorType(EventBuilder.RunCodeErrorType.errorReg);
                TryCommitCurrentQuestionAnswer(answerBuilder, true);
                HardwareManager.Instance.SetError(5001, errorRet, _courseStartInfo.matchBoard, "python");
                var list = new List<MixElement> { new MixElementTxt(EImgTxtElementType.Txt, 0, regCheckRet, 26, 5) };
                Facade.ShowWindowAsync("PopupTextView.Common", new object[] { list, "出错了", "确 定", "hardwareRegError", regCheckRet }, true);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("run python exception {0}", e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Tells the editor page again which keyboard the learner chose (the custom one or the
        /// system one); <paramref name="notice"/> false only sets the choice.
        /// </summary>
        private FSTask SetKeyboardStrategy(bool notice)
        {
            if (_quickInput != null)
            {
                if (notice)
                {
                    _quickInput.OnChangeKeyboardType(_isDiyKeyboard);
                }
                else
                {
                    _quickInput.useDiyKeyboard = _isDiyKeyboard;
                }
            }
            return FSTask.CompletedTask;
        }

        /// <summary>
        /// Swaps the editor page and the views to the dark or light theme. <paramref name="step"/>
        /// is the callers' step number (always 1 here) and changes nothing.
        /// </summary>
        private async FSTask SetWebViewTheme(bool isDark, int step, bool captureWebview)
        {
            await DoSwapTheme(isDark, captureWebview);
        }

        /// <summary>
        /// The answer of a submitted homework: a snapshot (save kind 4) of the uploaded file,
        /// committed as completed.
        /// </summary>
        private IQuestionAnswer BuildHomeworkAnswer(string url)
        {
            AnswerBuildParam.Builder answerParamBuilder = QueryCachedCommitAnswerParamBuilder(true);
            answerParamBuilder.SetIsRight(2);
            answerParamBuilder.SetCommitEventType(EventBuilder.EventType.SnapShot);
            answerParamBuilder.SetProjectUrl(url);
            answerParamBuilder.SetSaveType(4);
            answerParamBuilder.SetRunTimes(_clickDownloadCount);
            AnswerBuildParam answerParam = answerParamBuilder.Build();

            IQuestionAnswer answer = BuildAnswer(answerParam);
            answer.IsCompleted = true;

            CommitAnswer(answer, answerParam);
            return answer;
        }

        /// <summary>The project's file tree (the cache folder), read by <see cref="UpdateFileItemInfo"/>.</summary>
        private readonly PythonFileNode _subRoot = new PythonFileNode { IsDirectory = true };

        private PythonFileSelectView _fileSelectViewObj;

        /// <summary>The file chooser that lists <see cref="_subRoot"/>.</summary>
        private PythonFileSelectView _fileSelectView
        {
            get
            {
                if (_fileSelectViewObj == null)
                {
                    _fileSelectViewObj = new PythonFileSelectView { Root = _subRoot };
                }
                return _fileSelectViewObj;
            }
        }

        /// <summary>The terminal's model of the run (dropped when a draft is loaded).</summary>
        private object _terminalModel;

        /// <summary>The drawing board beside the IDE, when one is open (else null).</summary>
        private IPapDrawing papDrawing = null;

        /// <summary>The save-progress strip (timing only: the layout names no strip here).</summary>
        private readonly SaveProgressCtl _saveProgressCtl = new SaveProgressCtl(null);

        private Controller _loadingMask;

        /// <summary>
        /// The loading mask's state ("no": hidden): the controller "state" of the view's
        /// "loadingMask" child (names guessed); a detached one when the layout has none.
        /// </summary>
        private Controller _loadingMaskController
        {
            get
            {
                if (_loadingMask == null)
                {
                    _loadingMask = _rootView?.GetChild("loadingMask")?.asCom?.GetController("state");
                    if (_loadingMask == null)
                    {
                        var holder = new GComponent();
                        var controller = new Controller();
                        controller.name = "state";
                        controller.AddPage("no");
                        controller.AddPage("yes");
                        holder.AddController(controller);
                        _loadingMask = controller;
                    }
                }
                return _loadingMask;
            }
        }

        /// <summary>The action history to log once the running save is done (null: none).</summary>
        private JsonData _saveLogObj;

        /// <summary>The id of the next local snapshot.</summary>
        private long snapShotId;

        /// <summary>Logs the learner's action history that waited for a save.</summary>
        private void OnSaveActionHistory(JsonData actionHistory)
        {
            HotLog.LogTrack(TAG, "OnSaveActionHistory", actionHistory.ToJson());
        }

        /// <summary>
        /// Counts a snapshot of the open tabs (written as ".snap" files beside them). A local
        /// snapshot ends there; any other is also committed as a snapshot answer (save kind 2).
        /// </summary>
        private void OnSnapShotAsync(bool isLocal, long id)
        {
            HotLog.LogTrack(TAG, "OnSnapShot", id.ToString());
            snapShotId = id + 1;
            if (isLocal)
            {
                return;
            }

            AnswerBuildParam.Builder answerParamBuilder = QueryCachedCommitAnswerParamBuilder(false);
            answerParamBuilder.SetIsRight(0);
            answerParamBuilder.SetCommitEventType(EventBuilder.EventType.SnapShot);
            answerParamBuilder.SetSaveType(2);
            answerParamBuilder.SetRunTimes(_clickDownloadCount);
            AnswerBuildParam answerParam = answerParamBuilder.Build();
            CommitAnswer(BuildAnswer(answerParam), answerParam);
        }

        /// <summary>
        /// The upload popup's submit: the learner submitted, so the save that follows is not a
        /// close without saving.
        /// </summary>
        private void SubmitBtnClick(PopupUploadCtl.UploadType uploadType)
        {
            HotLog.LogTrack(TAG, "SubmitBtnClick", uploadType.ToString());
            _saveClicked = true;
        }

        /// <summary>
        /// The Python text of a ".py1" file, which holds its code as JSON: the "code" field of an
        /// object, or the lines of an array of strings. Text that is not such JSON is taken as it
        /// is. <paramref name="file"/> only names the file in the log.
        /// </summary>
        private string FromJson(string content, string file)
        {
            if (string.IsNullOrEmpty(content))
            {
                return string.Empty;
            }

            try
            {
                var json = JsonMapper.ToObject(content);
                if (json.IsObject && json.ContainsKey("code") && json["code"].IsString)
                {
                    return (string)json["code"];
                }
                if (json.IsArray)
                {
                    var sb = new StringBuilder();
                    for (int i = 0; i < json.Count; i++)
                    {
                        if (i > 0)
                        {
                            sb.Append('\n');
                        }
                        sb.Append(json[i].IsString ? (string)json[i] : json[i].ToJson());
                    }
                    return sb.ToString();
                }
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("FromJson {0} is not JSON code: {1}", file, e.Message);
            }
            return content;
        }

        /// <summary>Reads the cache folder into <paramref name="root"/> again (files and folders, by name).</summary>
        private void UpdateFileItemInfo(PythonFileNode root)
        {
            root.Children.Clear();
            var dir = GetCacheDirectoryPath();
            if (Directory.Exists(dir))
            {
                AddFileNodes(root, dir);
            }
        }

        private static void AddFileNodes(PythonFileNode folder, string path)
        {
            foreach (var sub in Directory.GetDirectories(path).OrderBy(p => p, StringComparer.Ordinal))
            {
                var node = new PythonFileNode { Name = Path.GetFileName(sub), IsDirectory = true, Parent = folder };
                folder.Children.Add(node);
                AddFileNodes(node, sub);
            }
            foreach (var file in Directory.GetFiles(path).OrderBy(p => p, StringComparer.Ordinal))
            {
                folder.Children.Add(new PythonFileNode { Name = Path.GetFileName(file), Parent = folder });
            }
        }

        /// <summary>
        /// A server url as it is stored with an answer: percent-encoded where it holds characters
        /// that a url may not (e.g. Chinese file names); anything that is not an absolute url
        /// stays as it is.
        /// </summary>
        private static string EncodeServerUrl(string url)
        {
            if (!string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return uri.AbsoluteUri;
            }
            return url;
        }

        /// <summary>
        /// Punctuation is converted only when the course enables autoTranslatePunctuation (as in
        /// the C++ hardware IDE); otherwise the code is returned unchanged.
        /// </summary>
        private string RemoveChineseChars(string codes)
        {
            if (!_courseStartInfo.autoTranslatePunctuation) return codes;
            return IL2CppUtility.ReplaceChineseSymbolCpp(codes);
        }
    }
}

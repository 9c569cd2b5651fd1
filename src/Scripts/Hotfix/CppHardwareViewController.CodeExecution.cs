/*
 * Connects the C++ hardware IDE view to its embedded editor browser, polls a child process's
 * output into a terminal list, builds the code text to run, and tears the view down. Every frame,
 * Update polls the process's stdout and stderr into _runOutputInfo, and the terminal list's item
 * count follows that list. While a run is active, the last entry of _runOutputInfo is the live
 * input row, so new output is inserted just above it. SetRunButtonState removes that row when the
 * run ends. AssembleCodes and AssembleCodesCpp wrap the editor code in hidden front and rear code
 * and record preLineCount, codeLineCount and rearLineCount for each segment. OnRemove stops the
 * task queues, hides the browser and unsubscribes the static events this part uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using FairyGUI;
using LitJson;
using Newtonsoft.Json;
using PureMVC.Interfaces;
using SFB;
using ScratchIDE;
using Scripts.Application;
using VeryFS.Framework.Runtime;
using System.IO.Compression;
using Dravilix.Morton3D.Player;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;
using Scripts.Brush;
using VeryFS.Framework.App;
using Google.FlatBuffers;
using Scripts.Hotfix;
using ZenFulcrum.EmbeddedBrowser;
using VeryFS.Utilities;
using Scripts.Hotfix.Hardware;
using Debug = UnityEngine.Debug;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class CppHardwareViewController : ScratchMortonViewController
    {

        #region Browser相关

        /// <summary>
        /// Builds the call text funcName("value") and runs it in the IDE page, so
        /// CallJsCode("SetWebPort", "8080") runs SetWebPort("8080"). Nothing happens when
        /// _ideBrowser is null. The result callback only logs.
        /// </summary>
        public void CallJsCode(string funcName, string value  = "")
        {
            _ideBrowser?.EvaluateJavaScript($"{funcName}(\"{value}\")",(data)=>{
                                Debug.Log(funcName + "-----" + value);
              },true);
        }
        
        /// <summary>
        /// Sends the local web server's port to the page, and is reached through the
        /// EVT_WEB_SERVER_CHANGE_PORT notification. When no server instance exists, only an error
        /// is logged.
        /// </summary>
        private void NotifyJsWebPort()
        {
            var instance = PythonWebServer.Instance;
            if (instance != null)
            {
                CallJsCode("SetWebPort", instance.Port.ToString());
            }
            else
            {
                Debug.LogError("NotifyJsWebPort PythonWebServer.Instance is null");
            }
        }


        #endregion


        #region 项目数据

        /// <summary>
        /// Rebuilds the widgets. OnClickImport awaits this after copying the imported files into
        /// the cache directory.
        /// </summary>
        async FSTask InitViewData()
        {
            await InitWidgets();
        }

        #endregion

        #region 初始化IDE webview

        /// <summary>
        /// Writes the title into the page's document.title and also uses it as the browser object's
        /// name. A null browser or an empty title leaves both unchanged.
        /// </summary>
        void SetBrowserTitle( EmbeddedBrowser browser, string title )
	    {
		    if(browser == null || string.IsNullOrEmpty(title)) return;
		    browser.EvaluateJavaScript("document.title=\"" + title + "\"");
		    browser.name = title;
	    }

        /// <summary>
        /// Registers three functions the page can call back into. Focus sets isIdeFocus, sends
        /// EVT_PYTHON_IDE_FOCUS and tells the quick-input bar. Blur only clears the flag. The
        /// cursor callback forwards its first argument to UpdateEditorCursorPos.
        /// </summary>
        void InitBrowserEx(EmbeddedBrowser browser)
        {
            browser.RegisterFunction("window.EditorFocus", args =>
            {
                isIdeFocus = true;
                Facade.SendNotification("EVT_PYTHON_IDE_FOCUS");
                _quickInput?.OnEditorFocus();
            });
            
            browser.RegisterFunction("window.OnEditorBlur", args =>
            {
                isIdeFocus = false;
            });
            
            browser.RegisterFunction("window.UpdateEditorCursorPos", args =>
            {
                // The arguments arrive as a JSON array, so jd[0] is the first argument, the "x,y"
                // string the page passed.
                string jsonData = args.AsJSON;
                JsonData jd = JsonMapper.ToObject(jsonData);
                UpdateEditorCursorPos(jd[0].ToString());
            });

    }

    /// <summary>
    /// Expects "x,y" as fractions of the webview's size and turns them into offsets from its centre
    /// before converting them to stage coordinates. With a width of 800 and x = 0.25, the local x
    /// is 200 - 400 = -200. The result goes to Input.compositionCursorPos, which places the IME
    /// composition window. Strings that do not split into exactly two parts are ignored.
    /// </summary>
    private void UpdateEditorCursorPos(string pos)
    {
        string[] poss = pos.Split(',');

        if(poss.Length == 2)
        {
            // float.Parse throws a FormatException on a part that is not a number.
            float x = float.Parse(poss[0]);
            float y = float.Parse(poss[1]);

            Vector2 po = _ideWebviewCom.LocalToGlobal(
                new Vector2(
                    x * _ideWebviewCom.width - _ideWebviewCom.width / 2, y * _ideWebviewCom.height - _ideWebviewCom.height / 2
                    )
                );

            Input.compositionCursorPos = po;
        }

    }

    #endregion


    /// <summary>
    /// Item renderer for _terminalOutputList. Indices past the end of _runOutputInfo are skipped.
    /// Each row is a read-only, multi-line text input, and the isError and isEven controllers pick
    /// its style from the entry and from the row's parity.
    /// </summary>
    private void RenderTerminalOutput(int index, GObject item)
        {
            if (index < _runOutputInfo.Count)
            {
                _outputItemCom = item.asCom;
                _textInputCom = _outputItemCom.GetChild("input").asTextInput;
                _textInputCom.editable = false;
                _textInputCom.singleLine = false;
                _textInputCom.text = _runOutputInfo[index].txt;
                _outputItemCom.GetController("isError").SetSelectedPage(_runOutputInfo[index].isError ? "true" : "false");
                // Even indices select "false", so rows 0, 2 and 4 share one style and rows 1, 3
                // and 5 share the other.
                _outputItemCom.GetController("isEven").SetSelectedPage(index % 2 == 0 ? "false" : "true");
                // While running, the last row is the live input row. It becomes an editable
                // single-line field with focus.
                if (index == _runOutputInfo.Count - 1 && _isRunning)
                {
                    // UIConfig.inputCaretSize is a global FairyGUI setting. It is set to 5 only
                    // around the focus request and then restored, so other inputs keep the old
                    // size.
                    var caretsize = UIConfig.inputCaretSize;
                    UIConfig.inputCaretSize = 5;
                    _textInputCom.editable = true;
                    _textInputCom.RequestFocus();
                    _textInputCom.singleLine = true;
                    UIConfig.inputCaretSize = caretsize;
                    // List rows are recycled, so the submit handler is attached only when none is
                    // set yet. Set replaces any handler rather than adding a second one.
                    if (_textInputCom.onSubmit.isEmpty)
                    {
                        _textInputCom.onSubmit.Set((context) =>
                        {
                            // Submitted text goes to the process input through WriteToPython. It
                            // is then echoed as a normal row at Count - 1, just above the input
                            // row.
                            WriteToPython(_textInputCom.text);
                            OutputInfo info = new OutputInfo
                            {
                                isError = false,
                                txt = _textInputCom.text
                            };
                            _runOutputInfo.Insert(_runOutputInfo.Count - 1, info);


                        });
                    }
                }
            }
        }

        #region ç”Ÿå‘½å‘¨æœŸ

        /// <summary>
        /// Tears the view down when the mediator is removed. It resets flags, clears the terminal,
        /// stops both task queues, hides and drops the browser, stops the output timers, and
        /// unsubscribes the popup and update events.
        /// </summary>
        public override void OnRemove()
        {
            base.OnRemove();
            _hardwareInited = false;
            _missionContentCtl?.Dispose();
            _courseProxy.UseWebView = false;
            Input.imeCompositionMode = IMECompositionMode.Auto;
            SetSubmitBtnSaving(false);
            SetBrowserShowAlpha(false);
            HardwareManager.Instance.ResetReceiveHandler();

            // Low-memory iPhones get the render resolution reset to 0.75 on leaving.
            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                Utils.SetResolution(0.75f);
            
            // Clearing the data and zeroing numItems together keeps the list from rendering rows
            // that are no longer in _runOutputInfo.
            _runOutputInfo.Clear();
            _terminalOutputList.numItems = 0;

            _settingsWidget.onAddedToStage.Remove(OnFontSizePopupShown);
            _settingsWidget.onRemovedFromStage.Remove(OnFontSizePopupClosed);
            _settingsWidget.visible = false;
            _replIdle = false;
            _isRunning = false;
            // Each queue is stopped before its reference is cleared, so a later view starts with
            // new queues.
            if (cppRunTaskQuene != null)
            {
                cppRunTaskQuene.Stop();
                cppRunTaskQuene = null;
            }

            if (onlineCompileTaskQuene != null)
            {
                onlineCompileTaskQuene.Stop();
                onlineCompileTaskQuene = null;
            }
            if (_ideBrowser != null)
            {
                _ideBrowser.Hide();
                _ideBrowser = null;
            }
            _regConfig = null;
            _outputTimer?.Stop();
            _errorTimer?.Stop();
            // Forces the directory tree to be rebuilt the next time it is shown.
            _dirTreeNeedReCreate = true;

            
            _quickInput?.OnRemove();
            _connectWidget?.Dispose();


            // These are static or global events. Without these removals they would keep calling
            // into this removed controller.
            UIPopup.OnPopupShow -= HandlePopupShow;
            AppModule.onUpdate -= OnUpdate;
            // When an AirTestEntry exists in the scene, it stops hearing about new browsers and
            // closes the ones it opened.
            var entry = GameObject.FindObjectOfType<AirTestEntry>();
            if (entry != null)
            {
                Browser.onAnyBrowserCreated -= entry.OnAnyBrowserCreated;
                entry?.CloseBrowsers();
            }
          

        }

        /// <summary>
        /// Alpha is 1 to show and 0 to hide. The mobile call below has an empty body, so only the
        /// desktop browser is affected.
        /// </summary>
        private void SetBrowserShowAlpha(bool isShow)
        {
            float alpha = isShow ? 1 : 0;
            if (_ideBrowser != null)
            {
                _ideBrowser.SetVisibleAlpha(alpha);
            }
            SetMobileBrowserVisiable(isShow);
        }
        
        private void SetMobileBrowserVisiable(bool isVisiable)  {}

        /// <summary>
        /// Passes the close state to the browser. It does nothing when no browser exists.
        /// </summary>
        public void HandleBrowserState(bool isClose)
        {
            if (_ideBrowser != null)
                _ideBrowser.IsClose = isClose;
            
        }

        #endregion

        #region Notification Dispatch

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// The base class handles the notification first. The switch then runs the one matching
        /// handler, and names not listed are ignored.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);
            switch (notification.Name)
            {
                case "APP_RESUME":
                    OnApplicationResume();
                    break;
                case "APP_SHUTDOWN":
                    OnApplicationShutDown();
                    break;
                case "EVT_IDE_ENTERED":
                    HandleEvtIDEEntered();
                    break;
                case "EVT_MAGIC_PYTHON_NOTICE_RESULT":
                    HandleMagicPythonNotice((string)notification.Body);
                    break;
                case "EVT_FILE_TREE_ITEM_DOUBLE_CLICKED":
                    HandleEvtDoubleClickFileTreeItem(notification);
                    break;
                case "EVT_RENAME_FILE_END":
                    RenameFileTabItem(notification.Body as string, notification.Type);
                    break;
                case "EVT_DELETE_FILE":
                    HandleEvtDeleteFile(notification);
                    break;
                case "EVT_PROMPT_TIP_COUNT":
                    HandlePromptCount((TipCount)notification.Body);
                    break;
                case "SHOW_HINT":
                    HandleShowHint();
                    break;
                case "NOTIFY_HARDWARE_DOWNLOAD_SUCCESS":
                    HandleHardwareDownloadSuccess();
                    break;
                case "EVT_UPDATE_KEYBOARD_STATE":
                    _quickInput.UpdateSysBtnKeyboardVisible();
                    break;
                case "EVT_UPDATE_KEYBOARD_TYPE":
                    if (_quickInput != null)
                    {
                        _quickInput.OnChangeKeyboardType((bool)notification.Body);
                    }
                    break;
                case "IDE_QUIT":
                    {
                        // Body is an optional bool that defaults to false when absent. The quit is
                        // skipped after the reward has been shown. Homework and questions quit
                        // with different exit actions.
                        var needHandle = false;
                        if (notification.Body != null)
                        {
                            needHandle = (bool)notification.Body;
                        }
                        if (!_hasShownReward)
                        {
                            if (_isHomework)
                                this.QuitIDE(ScratchViewController.ScratchExitAction.FinishHomework, needHandle);
                            else
                                this.QuitIDE(ScratchViewController.ScratchExitAction.FinishQuestion, needHandle);
                        }
                        break;
                    }

                case "EVT_SHOW_DRAVILIX_KEYBOARD_TIP":
                    {
                        var t1 = _titleBar.GetTransition("tip_dravilix");
                        t1.Play();
                        break;
                    }
                case "EVT_JS_CPP_POST_UNITY_FUNC":
                    HandleJsPostUnityFunc(notification.Body as string);
                    break;
                case "EVT_WEB_SERVER_CHANGE_PORT":
                    NotifyJsWebPort();
                    break;
                case "EVT_ON_POPUP_TASK_CLOSE":
                    CheckBoard();
                    break;
                case "EVT_ONLINE_COMPILE_SHOW_ERROR":
                    var info = notification.Body as object[];
                    Debug.Log("EVT_ONLINE_COMPILE_SHOW_ERROR Start");
                    // Only stops the online compile queue. Unlike OnRemove, it keeps the
                    // reference.
                    if (onlineCompileTaskQuene != null)
                    {
                        onlineCompileTaskQuene.Stop();
                    }
                    break;
            }
        }
        
        #endregion
        
        /// <summary>
        /// Assumes the view component is a PopupWindow.
        /// </summary>
        private void Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }

        /// <summary>
        /// Called every frame from Update without being awaited. _isOutputWaiting keeps a second
        /// read from starting while one is pending. It reads one character at a time, up to 500 per
        /// call, and stops at a newline or when Peek returns -1, meaning nothing is available right
        /// now. A partial line stays in _outputSB between calls.
        /// </summary>
        private async void OnOutputTimedEvent()
        {
            if (_isOutputWaiting || _pythonProcess == null || !_isRunning) return;

            int counter = 0;
            int charCnt = 0;
            while (counter < 500)
            {
                _isOutputWaiting = true;
                charCnt = await _pythonProcess.StandardOutput.ReadAsync(_outputBuffer, 0, 1);
                if (charCnt > 0)
                {
                    _endOfStream = false;
                    _endOfStreamTimer = 0;
                    var ch = _outputBuffer[0];
                    // A newline ends the line. An empty line, a bare "\n" with nothing collected,
                    // adds no row.
                    if (ch == '\n')
                    {
                        if (_outputSB.Length > 0)
                        {
                            AddOneOutput(_outputSB.ToString());
                            _outputSB.Clear();
                        }
                        break;
                    }
                    // Carriage returns are dropped, so "ab\r\n" and "ab\n" both give the row "ab".
                    if (ch != '\r')
                    {
                        _outputSB.Append(ch);
                    }
                }

                if (_pythonProcess == null || _pythonProcess.StandardOutput.Peek() == -1)
                {
                    if (_outputSB.Length > 0)
                    {
                        AddOneOutput(_outputSB.ToString());
                        _outputSB.Clear();
                    }
                    break;
                }
                counter++;
            }
            _isOutputWaiting = false;

            // Keeps at most 10000 rows by removing the oldest. At 10003 rows, the first 3 are
            // removed.
            if (_runOutputInfo.Count > 10000)
            {
                _runOutputInfo.RemoveRange(0, _runOutputInfo.Count - 10000);
            }
        }

        /// <summary>
        /// In PythonAndScratch mode, a line starting with DRAVILIX_COMMAND goes to
        /// HandlePythonCommand first. If that returns true, the line is consumed and no row is
        /// added. Any other line is inserted just above the input row.
        /// </summary>
        private void AddOneOutput(string str)
        {
            if (_courseStartInfo.pythonIdeMode == PythonIDEMode.PythonAndScratch && str.StartsWith("DRAVILIX_COMMAND"))
            {
                if (HandlePythonCommand(str)) return;
            }
            OutputInfo info = new OutputInfo
            {
                isError = false,
                txt = str
            };
            _runOutputInfo.Insert(_runOutputInfo.Count - 1, info);
        }


        /// <summary>
        /// Guarded by _isErrorWaiting like the stdout reader. ReadToEndAsync completes only when
        /// stderr closes, so one read usually stays pending until the process ends. The text is
        /// passed through CheckSystemError and then trimmed at the end.
        /// </summary>
        private async void OnErrorTimedEvent()
        {
            if (_isErrorWaiting || _pythonProcess == null || !_isRunning) return;

            _isErrorWaiting = true;
            string errorMsg = await _pythonProcess.StandardError.ReadToEndAsync();
            if (!string.IsNullOrEmpty(errorMsg))
            {
                Debug.LogError(errorMsg);
                errorMsg = CheckSystemError(errorMsg);
                OutputInfo info = new OutputInfo
                {
                    isError = true,
                    txt = errorMsg.TrimEnd()
                };
                // Error text goes above the live input row while running, as regular output does,
                // and is appended at the end once the input row has been removed.
                if (_isRunning && _runOutputInfo.Count > 0)
                    _runOutputInfo.Insert(_runOutputInfo.Count - 1, info);
                else
                    _runOutputInfo.Add(info);
                // When the process is already cleared and the run has stopped, the list is
                // refreshed and scrolled here directly.
                if (_pythonProcess == null && !_isRunning)
                {
                    _terminalOutputList.numItems = _runOutputInfo.Count;
                    _terminalOutputList.scrollPane.ScrollBottom();
                }
            }
            _isErrorWaiting = false;

            if (_runOutputInfo.Count > 10000)
            {
                _runOutputInfo.RemoveRange(0, _runOutputInfo.Count - 10000);
            }
        }

        /// <summary>
        /// Runs each frame. It tracks whether a mouse press began on the browser display object,
        /// keeps a one-second tick, ends the hint capture after 2 seconds, polls the process
        /// streams, and syncs the terminal list with _runOutputInfo.
        /// </summary>
        protected override void Update()
        {
            base.Update();


            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) ||
                Input.GetMouseButtonDown(2))
            {
                // A press records whether it landed on the browser. The matching release then sets
                // the IDE's focus from that result.
                if (Stage.inst.touchTarget != null && Stage.inst.touchTarget.name == BrowserDisplayName)
                    _mouseDownWebview = true;
                else _mouseDownWebview = false;
            }
            
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) ||
                Input.GetMouseButtonUp(2))
            {
                SetIdeFocused(_mouseDownWebview);
            }
            
            // The timer resets to 0 instead of subtracting 1, so at most one tick fires per frame
            // and the leftover fraction is dropped.
            _oneSecondTimer += Time.deltaTime;
            if (_oneSecondTimer > 1)
            {
                _oneSecondTimer = 0;
                UpdateOneSecond();
            }

            if (_isHintShowing)
            {
                _hintShowTimer += Time.deltaTime;
                if (_hintShowTimer > 2)
                {
                    _isHintShowing = false;
                    UIUtil.EndCaptureWebView(2);
                }
            }


            // These are fire-and-forget async calls. Their guard flags keep at most one read per
            // stream pending.
            OnOutputTimedEvent();
            OnErrorTimedEvent();
            OnMicroPythonError();


            // The list count is changed, and the list scrolled to the bottom, only when the data
            // count differs. An empty list is not synced here.
            if (_runOutputInfo.Count > 0 && _runOutputInfo.Count != _terminalOutputList.numItems)
            {
                _terminalOutputList.numItems = _runOutputInfo.Count;
                _terminalOutputList.scrollPane.ScrollBottom();
            }
        }
        
        public void ExecuteString(string pythonStr)
        {
        }

        /// <summary>
        /// Kills the process only while it is still running, then disposes it and clears the
        /// reference. Later calls then do nothing.
        /// </summary>
        private void StopPythonProcess()
        {
            if (_pythonProcess != null)
            {
                if (!_pythonProcess.HasExited) _pythonProcess.Kill();
                _pythonProcess.Dispose();
                _pythonProcess = null;
            }
        }

        /// <summary>
        /// Punctuation is replaced only when the course enables autoTranslatePunctuation. Otherwise
        /// the code is returned as given.
        /// </summary>
        private string RemoveChineseChars(string codes)
        {
            if (!_courseStartInfo.autoTranslatePunctuation) return codes;
            return IL2CppUtility.ReplaceChineseSymbolCpp(codes);
        }

        private string AssembleCodes(string codes)
        {
            preLineCount = 0;
            rearLineCount = 0;
            if (_prefabCode != null)
            {
                if (_prefabCode.indent > 0)
                {
                    // Carriage returns are removed first, and each line gets the indent plus
                    // AppendLine. For "x\ny" with indent 2, the result is "  x\n  y" plus a
                    // trailing line break. AppendLine may add "\r\n", but that still counts as one
                    // "\n".
                    var indentStr = new string(' ', _prefabCode.indent);
                    StringBuilder sb = new StringBuilder();
                    foreach (var line in codes.Replace("\r", string.Empty).Split('\n'))
                    {
                        sb.Append(indentStr).Append(line).AppendLine();
                    }

                    codes = sb.ToString();
                }

                // This counts the editor segment after indenting, so the example above gives 2 + 1
                // = 3, including the trailing break.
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

            // The wrapper's header lines are added to preLineCount, so the counts still match the
            // final text.
            codes = Base64ExceptionHT.AddBase64Exception(codes);
            preLineCount += Base64ExceptionHT.HeaderLines;
            return codes;
        }

        /// <summary>
        /// Same assembly as AssembleCodes, but without the Base64ExceptionHT wrapper. Here
        /// preLineCount covers only the hidden front code.
        /// </summary>
        private string AssembleCodesCpp(string codes)
        {
            preLineCount = 0;
            rearLineCount = 0;
            if (_prefabCode != null)
            {
                if (_prefabCode.indent > 0)
                {
                    codes = codes.Replace("\r", string.Empty);
                    List<string> lines = new List<string>();
                    lines.AddRange(codes.Split('\n'));
                    StringBuilder sb = new StringBuilder();
                    var indentStr = "";
                    // Builds a string of indent spaces. For an indent of 4 this gives "    ".
                    for (int i = 0; i < _prefabCode.indent; i++)
                    {
                        indentStr += " ";
                    }

                    sb.Clear();
                    for (int i = 0; i < lines.Count; i++)
                    {
                        sb.Append(indentStr).Append(lines[i]).AppendLine();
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

            return codes;
        }

        /// <summary>
        /// Asks for confirmation, and a return of 1 means OK. In a share node or in homework
        /// editing, an existing draft URL makes this download the draft; otherwise the project is
        /// reset. Exceptions are caught and logged.
        /// </summary>
        public async void OnClickReset()
        {
            HotLog.LogTrack(TAG, "OnClickReset");
            var content = _isEditHomework ? "确定要重做吗？" : "要恢复到预置代码吗？";
            var ret = await UIModule.MsgBox("提示", content, MsgBoxType.OK_Cancel);
            try
            {
                if (ret == 1)
                {
                    if (_courseProxy.IsInShareNode() || _isEditHomework)
                    {
                        //allow edit share node , need save the changes
                        if (!string.IsNullOrEmpty(_courseStartInfo.draftUrl))
                            await DownloadDraft();
                        else
                            ResetProject();
                    }
                    else
                    {
                        ResetProject();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("PopupPythonIDe OnClickReset exception : {0}", e.ToString());
            }
        }

        /// <summary>
        /// Clears the open file and its tabs, deletes the cache directory with all its contents,
        /// and copies ProjectPath back in. It then opens scripts/main.cpp, marks the tree for
        /// rebuild, waits 100 ms, focuses the IDE and checks the board. Directory.Delete throws if
        /// the cache directory does not exist.
        /// </summary>
        private async void ResetProject()
        {
            _openingFile = "";
            _openingFileContent = "";
            if (_fileTabList != null)
                _fileTabList.numItems = 0;
            _fileTabListData.Clear();

            var cacheDirPath = GetCacheDirectoryPath();
            Directory.Delete(cacheDirPath, true);
            CopyDirectory(ProjectPath, cacheDirPath);

            var mainFile = new FileInfo(cacheDirPath + "/scripts/main.cpp");
            await OpenFile(mainFile.FullName);
            _dirTreeNeedReCreate = true;
            await FSTask.Delay(100);
            SetIdeFocused(true);
            await CheckBoard();
        }

        /// <summary>
        /// Does nothing while the view is closing. It sets save type 2, isRight 2 and a snapshot
        /// event on the cached answer builder. Free creation uploads the work as "DRAFT"; otherwise
        /// it goes through SaveAsync.
        /// </summary>
        protected override void OnClickSave()
        {
            if (_closing) return;
            var builder = QueryCachedCommitAnswerParamBuilder(true);
            builder.SetSaveType(2);

            builder.SetIsRight(2);
            builder.SetCommitEventType(EventBuilder.EventType.SnapShot);
            if (!_isFreeCreation)
            {

                SaveAsync(true, null, true);
            }
            else
            {
                FreeCreationUpLoadAsync("DRAFT", true);
            }
            
        }

        /// <summary>
        /// Reads the editor text through GetEditorValue() in the page. The callback runs when the
        /// page answers, which may be later. A missing browser, or an exception from the call,
        /// gives an empty string instead.
        /// </summary>
        private void GetCodes(Action<string> callback)
        {
            try
            {
                if (_ideBrowser == null)
                    callback?.Invoke(string.Empty);
                _ideBrowser?.EvaluateJavaScript("GetEditorValue()", codes =>
                {
                    callback?.Invoke(codes);
                });
            }
            catch (Exception e)
            {

                Debug.LogErrorFormat("GetCodes exception {0}", e.ToString());
                callback?.Invoke(string.Empty);
            }
        }


        public async FSTask<string> GetEditorString()
        {


            return string.Empty;
        }

        /// <summary>
        /// Shows an open-file dialog for one .pyproj file. It unzips the file into a temporary
        /// directory with a GUID name under persistentDataPath. Only on success are the files
        /// copied over the cache directory. The temporary directory is then deleted and the widgets
        /// rebuilt, and any exception is logged.
        /// </summary>
        private void OnClickImport()
        {
            StandaloneFileBrowser.OpenFilePanelAsync("打开工程文件", "", new ExtensionFilter[]{ new ExtensionFilter("Python工程", "pyproj" ) }, false, async (files) =>
            {
                if (files != null && files.Length != 0)
                {
                    var file = files[0];
                    if (!string.IsNullOrEmpty(file))
                    {
                        try
                        {
                            _dirTreeNeedReCreate = true;
                            byte[] bytes = System.IO.File.ReadAllBytes(file);
                            var tempName = Guid.NewGuid().ToString("N");
                            var tempDir = UnityEngine.Application.persistentDataPath + "/" + tempName;
                            bool ret = this.UnZipProject(bytes, tempDir);
                            if (ret == true)
                            {
                               CopyDirectory(tempDir, GetCacheDirectoryPath());
                            }
                            Directory.Delete(tempDir, true);
                            await InitViewData();
                            await FSTask.Delay(500);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogErrorFormat("PopupPythonIDE OnClickOpenFile exception : {0}", e.ToString());
                        }

                    }
                }
            });


        }

        /// <summary>
        /// The file being edited is saved before the dialog, so the export includes unsaved edits.
        /// An empty path means the dialog was cancelled.
        /// </summary>
        private async void OnClickExport()
        {
            await SaveEditingFile();

            StandaloneFileBrowser.SaveFilePanelAsync("保存工程文件", "", "", new ExtensionFilter[]{ new ExtensionFilter("Python工程", "pyproj" ) }, (file) =>
            {
                if (!string.IsNullOrEmpty(file))
                {
                    ExportProject(file);
                }
            });
        }

        /// <summary>
        /// The settings widget is made visible first, then shown as a popup anchored to the title
        /// bar's btn_menu.
        /// </summary>
        private void OnClickSettings()
        {
            if (!_settingsWidget.visible)
            {
                _settingsWidget.visible = true;
            }
            FairyGUI.GRoot.inst.ShowPopup(_settingsWidget, _titleBar.GetChild("btn_menu").asCom);
        }

        /// <summary>
        /// Hides the run button. Without course start info, it only logs an error and returns.
        /// </summary>
        private void InitConnectToggleMode()
        {
            if(_courseStartInfo == null)
            {
                Debug.LogError("InitConnectToggleMode course start info is null");
                return;
            }
            _runBtn.visible = false;
        }

   
        /// <summary>
        /// Write errors are logged, not rethrown, so callers can't tell when a save failed.
        /// </summary>
        private void SaveCodes( string codes, string filePath)
        {
            try
            {
                File.WriteAllText(filePath, codes);
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("Save Codes expeption {0}", e.ToString());
            }
        }


        /// <summary>
        /// Returns early when the controller already shows the target state, in which case
        /// _isRunning is not changed either. _isRunning stays true during the 100 ms delay, so
        /// polling can still add the final output. Only then is the input row removed and the
        /// process reference dropped. This does not kill the process; StopPythonProcess does that.
        /// </summary>
        private async void SetRunButtonState(bool isRunning)
        {
            string targetPage = isRunning ? "true" : "false";
            if (_runController.selectedPage == targetPage) return;
            _runController.SetSelectedPage(targetPage);
            if (!isRunning && !_endOfStream)
                await FSTask.Delay(100);
            _isRunning = isRunning;
            if (!isRunning)
            {
                if (_runOutputInfo.Count > 0) _runOutputInfo.RemoveAt(_runOutputInfo.Count - 1);
                _terminalOutputList.numItems = _runOutputInfo.Count;
                _pythonProcess = null;
            }
        }

        #region 考试问题

        /// <summary>
        /// Appends at the very end, not above the input row. Update then syncs the list.
        /// </summary>
        private void PrintToTerminal(string str, bool error = false)
        {
            OutputInfo info = new OutputInfo
            {
                isError = error,
                txt = str
            };
            _runOutputInfo.Add(info);
        }


        /// <summary>
        /// Free creation always passes. Otherwise CheckRegBeforePlay returns a message when a rule
        /// fails. The message is printed, a wrong answer with regex detail is committed, error 5001
        /// is reported to HardwareManager, and a popup is shown, and the check returns false. An
        /// exception also returns false.
        /// </summary>
        private bool CheckCodes(bool freeCreation, string codes)
        {
            try
            {
                if (freeCreation) return true;

                //check regex
                var regCheckRet = CheckRegBeforePlay(codes);
                if (!string.IsNullOrEmpty(regCheckRet))
                {
                    var errorRet = "提示：" + regCheckRet;
                    PrintToTerminal(errorRet, true);
                    var answerBuilder = QueryCachedCommitAnswerParamBuilder(true);
                    var detail = new JsonData() {["step"] = "regex", ["detail"] = errorRet};
                    answerBuilder.SetIsRight(0).SetErrorInfo(detail.ToJson()).SetRunErrorType(EventBuilder.RunCodeErrorType.errorReg);
                    TryCommitCurrentQuestionAnswer(answerBuilder, true);
                    VeryFS.Utilities.Singleton<HardwareManager>.Instance.SetError(5001, errorRet, _courseStartInfo.matchBoard, "python");
                    var list = new List<MixElement>();
                    list.Add(new MixElementTxt(EImgTxtElementType.Txt, 0, regCheckRet, 26, 5));
                    Facade.ShowWindowAsync("PopupTextView.Common", new object[] { list, "出错了", "确 定", "hardwareRegError", regCheckRet }, true);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("run python exception {0}", e.ToString());
            }

            return false;
        }

        /// <summary>
        /// The required front and rear code must be the prefix and suffix of cleanCodes. They go
        /// through the same punctuation translation first, then TrimEnd and removal of "\r". A
        /// front code of "int main(){\r\n" becomes "int main(){". With no prefab code, or with both
        /// parts empty, the check passes.
        /// </summary>
        private bool CheckFrontAndEndCode(string cleanCodes)
        {
            if (_prefabCode != null)
            {
                if (!string.IsNullOrEmpty(_prefabCode.frontCode))
                {
                    var frontCode = RemoveChineseChars(_prefabCode.frontCode);
                    frontCode = frontCode.TrimEnd().Replace("\r", "");
                    if (!cleanCodes.StartsWith(frontCode))
                    {
                        return false;
                    }
                }

                if (!string.IsNullOrEmpty(_prefabCode.rearCode))
                {
                    var rearCode = RemoveChineseChars(_prefabCode.rearCode);
                    rearCode = rearCode.TrimEnd().Replace("\r", "");
                    if (!cleanCodes.EndsWith(rearCode))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

       
        
        /// <summary>
        /// Returns the tip of the first pattern in GeneralError.errorList that matches, so the list
        /// order decides which tip wins. Empty code, or code that matches no pattern, gives an
        /// empty string.
        /// </summary>
        private string CheckGeneralError( string codes)
        {
            var retStr = "";
            if( string.IsNullOrEmpty(codes))
            {
                return retStr;
            }

            foreach(var el in GeneralError.errorList)
            {
                if(Regex.Matches(codes, el.pattern, el.options).Count > 0 )
                {
                    return el.tip;
                }
            }
           
            return retStr;
        }
        #endregion

    }
}

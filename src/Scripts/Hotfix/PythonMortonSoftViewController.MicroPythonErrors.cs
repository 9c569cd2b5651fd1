/*
 * Turns MicroPython REPL output from a connected board into user-facing error reports, and handles
 * the hardware download and run flow around it for the Python IDE controller. OnMicroPythonError
 * takes the finished part of the shared receive buffer, up to the last ">>>" prompt. It then
 * decodes Base64-wrapped exceptions or matches plain tracebacks against the MicroPythonError regex
 * table, and shifts line numbers back past the preset code. The text goes to
 * CombineErrorToTerminalAndErrorBoxHardwareDownload, which commits a wrong answer, sends tracking,
 * prints to the terminal and shows the error dialog. OnDownloadFinished records download outcomes
 * and, on success, listens for runtime errors through OnRunError while its run queue lives. Other
 * members build cache paths, gather files for the board, open the AI web page and answer automated
 * test queries against embedded browsers.
 */
using FairyGUI;
using static Dravilix.Morton3D.Player.EventBuilder;
using LitJson;
using ScratchIDE.Proxy;
using Scripts.Application;
using static Scripts.Hotfix.Hardware.DravilixAI;
using Scripts.Hotfix.Proxies;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// A single event name for the AI dog face-input refresh, kept apart from the main interest
        /// list below.
        /// </summary>
        public static readonly string[] aiDogNotificationInterests =
        {
            "EVT_DOG_REFRESH_FACE_INPUT_STATE"
        };
        /// <summary>
        /// Both flags are static, so every instance of this controller shares them; each starts
        /// false.
        /// </summary>
        private static bool _isIdeRegisterReady = false;
        private static bool _isSb3Ready = false;

        /// <summary>
        /// The five notification names this controller registers interest in.
        /// </summary>
        public static readonly string[] notificationInterests =
        {
            "EVT_MAGIC_PYTHON_NOTICE_RESULT",
            "EVT_IDE_ENTERED",
            "EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW",
            "EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE",
            "IDE_QUIT"
        };

        /// <summary>
        /// Parses the REPL receive buffer into per-prompt chunks and reports any error found in
        /// them. Text after the last prompt is left in receiveMsg for a later call.
        /// </summary>
        void OnMicroPythonError()
        {
            // For this board type the REPL output is not parsed for errors at all.
            if (_pythonComminInfo.controlBoardType == BOARD_INFO.BoardName)
            {
                return;
            }

            // Stays null unless the buffer holds at least one ">>>" prompt, so an incomplete reply
            // reports nothing.
            string splitMsg=null;
            // The cut and the reassignment of receiveMsg happen under one lock so the finished
            // part and the remainder are taken as one step.
            lock (this)
            {
                if (!string.IsNullOrWhiteSpace(receiveMsg)&& receiveMsg.Contains(">>>"))
                {
                    // Example: receiveMsg "a>>>b>>>c" gives idx 5, so splitMsg becomes "a>>>b" and
                    // receiveMsg keeps "c" for the next call.
                    int idx = receiveMsg.LastIndexOf(">>>", StringComparison.Ordinal);
                    splitMsg = receiveMsg.Substring(0, idx);
                    receiveMsg = receiveMsg.Substring(idx + 3);
                    Debug.LogFormat("trace--- repl recv finish: {0}", splitMsg);
                    Debug.LogFormat("trace--- repl recv remain: {0}", receiveMsg);
                }
            }

            if (!string.IsNullOrWhiteSpace(splitMsg))
            {
                // None of ">>>" is a regex metacharacter, so this splits on the literal prompt;
                // "a>>>b" yields the chunks "a" and "b".
                string[] messageGroups = System.Text.RegularExpressions.Regex.Split(splitMsg,">>>");

                string message = null;

                foreach (string referMessage in messageGroups)
                {
                    // Reset for every chunk so a message built for an earlier chunk is not
                    // reported again for this one.
                    message = null;
                    string processedMessage = referMessage;
                    // The HT-marked block is decoded first, and its decoded text then goes through
                    // the Base64Exception check below, so it may hold a second encoded layer.
                    if(referMessage.Contains("Base64ExceptionHT"))
                    {
                        int startIdx = referMessage.IndexOf("Base64ExceptionHT:", StringComparison.Ordinal);
                        // 18 is the length of "Base64ExceptionHT:", so the payload starts right
                        // after the colon.
                        processedMessage = referMessage.Substring(startIdx+18);
                        // The payload ends at "EndException" when present; otherwise everything
                        // after the marker is used.
                        int endIdx = processedMessage.IndexOf("EndException", StringComparison.Ordinal);
                        if (endIdx > 0)
                        {
                            processedMessage = processedMessage.Substring(0, endIdx);
                        }
                        // Whitespace and line breaks are removed first because the board output
                        // may wrap the encoded block. A malformed block is logged and kept raw.
                        try
                        {
                            var base64Bytes = Convert.FromBase64String(processedMessage.Replace("\r","").Replace("\n","").Replace(" ","").Trim());
                            processedMessage = Encoding.UTF8.GetString(base64Bytes);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.Message);
                        }
                    }

                    // Handles the encoded error form. Its payload runs from after
                    // "Base64Exception:" (16 characters) up to the "MicroPython " banner, if one
                    // follows.
                    if (processedMessage.Contains("Base64Exception"))
                    {
                        int startIdx = processedMessage.IndexOf("Base64Exception:", StringComparison.Ordinal);
                        string base64Msg = processedMessage.Substring(startIdx+16);
                        int endIdx=base64Msg.IndexOf("MicroPython ",StringComparison.Ordinal);
                        if(endIdx>0)
                        {
                            base64Msg = base64Msg.Substring(0, endIdx);
                        }
                        string plainMsg;
                        try
                        {
                            // Line breaks are stripped because the board may wrap the encoded
                            // text; unlike the HT block, spaces are kept.
                            var base64Bytes = Convert.FromBase64String(base64Msg.Replace("\r","").Replace("\n","").Trim());
                            plainMsg = Encoding.UTF8.GetString(base64Bytes);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.Message);
                            // When decoding fails the raw payload is shown as the error text.
                            plainMsg = base64Msg;
                        }
                        Debug.LogFormat("trace--- error base64 {0} decode to {1}",base64Msg,plainMsg);
                        message = "错误：" + plainMsg + "\n";


                        // 错误详情处理
                        var lineNum = CheckMicroPythonErrorLine(processedMessage);
                        // -1 means no line information was found, and then no line row is added.
                        if (lineNum >= 0)
                        {
                            lineNum -= this.preLineCount; // 预置行需要减少，以获得有效行数
                            if (lineNum > 0 && lineNum < this.codeLineCount+1)
                            { 
                                message += "错误行数：" + lineNum + "\n";
                            }
                            else
                            {
                                lineNum += this.preLineCount;
                                message += "错误行数（预置代码）：" + lineNum + "\n";
                            }
                        }
                    }
                    else if (processedMessage.Contains("Error"))
                    {
                        string decodeErr = processedMessage;
                        Debug.LogFormat("trace--- repl recv error: {0}", processedMessage);


                        // 将错误消息截取到关键错误信息（经常有3.2.1.3这样的内部版本号导致正则匹配乱掉的错误）
                        int fileStart = processedMessage.IndexOf("File \"", StringComparison.Ordinal);
                        // Cut only when the frame marker is past index 0; a chunk that starts with
                        // it is kept whole.
                        if (fileStart > 0)
                        {
                            decodeErr = decodeErr.Substring(fileStart);
                        }
                        // Drops the trailing "MicroPython " banner so its text does not reach the
                        // regex matching.
                        fileStart = decodeErr.IndexOf("MicroPython ", StringComparison.Ordinal);
                        if (fileStart > 0)
                        {
                            decodeErr = decodeErr.Substring(0, fileStart);
                        }



                        // Regex matching runs on the trimmed text, while the line number below is
                        // searched in the full chunk.
                        var errMsg = CheckMicroPythonError(decodeErr);
                        if(string.IsNullOrWhiteSpace(errMsg))
                        {
                            // When no known pattern matches, CheckSystemError's text is used as
                            // the whole message, with no line row appended.
                            message = CheckSystemError(decodeErr);
                        }
                        else
                        {
                            message = "错误：" + errMsg + "\n";


                            // 错误详情处理
                            var lineNum = CheckMicroPythonErrorLine(processedMessage);
                            if (lineNum >= 0)
                            {
                                lineNum -= this.preLineCount; // 预置行需要减少，以获得有效行数
                                if (lineNum > 0 && lineNum < this.codeLineCount+1)
                                { 
                                    message += "错误行数：" + lineNum + "\n";
                                }
                                else
                                {
                                    lineNum += this.preLineCount;
                                    message += "错误行数（预置代码）：" + lineNum + "\n";
                                }
                            }
                        }
                    }



                    // An empty or null message means the chunk held no reportable error.
                    if (!string.IsNullOrEmpty(message))
                    {
                        // Error code 5002 is recorded with the full chunk text rather than the
                        // friendly message.
                        Singleton<HardwareManager>.Instance.SetError(5002, processedMessage, _pythonComminInfo.controlBoardType, "python");
                        CombineErrorToTerminalAndErrorBoxHardwareDownload(message);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the friendly text for the first pattern in MicroPythonError.errorList that
        /// matches, so list order decides which tip wins. Regex.Replace rewrites only the matched
        /// text with the tip, so the tip can refer to the pattern's groups. Returns null when
        /// nothing matches.
        /// </summary>
        private string CheckMicroPythonError(string errorMsg)
        {
            foreach (ErrorRegex item in MicroPythonError.errorList)
            {
                Match match = Regex.Match(errorMsg, item.pattern, item.options);
                if (match.Success)
                {
                    return Regex.Replace(match.Value, item.pattern, item.tip);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the reported line number, or -1 if none is found. The pattern that carries a
        /// file path is tried first, and the bare line pattern is the fallback.
        /// </summary>
        private int CheckMicroPythonErrorLine(string errorMsg)
        {
            // 先查找带文件路径的行信息，判断是否为最外层文件
            Match match = Regex.Match(errorMsg, MicroPythonError.mainLineRegex.pattern, MicroPythonError.mainLineRegex.options);
            if (match.Success)
            {
                var lineMsg = match.Value;
                // Skips the first 21 characters of the match, so a match must carry a fixed
                // 21-character prefix before the digits. If the rest is not a plain integer,
                // parsing fails and the bare pattern is tried next.
                if (Int32.TryParse(lineMsg.Substring(21), out int lineNumber))
                {
                    return lineNumber;
                }
            }

            // 没有路径的，直接查找行信息
            match = Regex.Match(errorMsg, MicroPythonError.lineRegex.pattern, MicroPythonError.lineRegex.options);
            if (match.Success)
            {
                var lineMsg = match.Value;
                // Same idea with a fixed 5-character prefix before the digits.
                if (Int32.TryParse(lineMsg.Substring(5), out int lineNumber))
                {
                    return lineNumber;
                }
            }

            return -1;
        }

        /// <summary>
        /// Records and shows an error found while running code. isCheckAfter true marks it as a
        /// result-stage error (step "result", errorRegAfter); false marks it as a regex-stage error
        /// (step "regex", errorRegBefore).
        /// </summary>
        private void CombineErrorToTerminalAndErrorBoxHardwareDownload(string errorMsg, bool isCheckAfter=true)
        {
            // The answer is committed through the cached builder before any UI output, so the
            // wrong result is recorded even if showing the dialog later fails.
            AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder();
            int isRight = (int)GetIsRightStatus(false);
            asb.SetIsRight(isRight);
            JsonData errorInfo = new JsonData
                {
                    ["step"] = isCheckAfter? "result":"regex",
                    ["detail"] = errorMsg
                };
            asb.SetErrorInfo(errorInfo.ToJson());
            asb.SetRunErrorType(isCheckAfter? RunCodeErrorType.errorRegAfter:RunCodeErrorType.errorRegBefore);
            RunCodeErrorTips(errorMsg);
            TryCommitCurrentQuestionAnswer(asb);

            // 打点
            if (!_pythonComminInfo.isFreeCreation)
            {
                // Falls back to the draft URL when no upload URL has been stored yet, so the
                // tracking call always gets one of the two.
                if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                {
                    OssHelper.LastOssURL = _pythonComminInfo.draftUrl;
                }
                isRunCodeFinishErr = true;
                // The run time is whole seconds since LastRunStartTime, truncated by the int cast;
                // a missing board type is sent as "none".
                _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, errorMsg, false, OssHelper.LastOssURL, (int)(Time.realtimeSinceStartup - LastRunStartTime),
                    string.IsNullOrWhiteSpace(_pythonComminInfo.controlBoardType)?"none":_pythonComminInfo.controlBoardType,
                    Singleton<HardwareManager>.Instance.HardwareStatus==global::ScratchIDE.Proxy.HardwareStatusEnum.Connected);
            }
            else
            {
                // Free-creation runs are tracked through the FreeCreationProxy, looked up by name,
                // instead of the course learning proxy.
                var  _freeCreationProxy = VeryFacade.Instance.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;

                UniversalEventTrack.TrackPythonSoftFreeCreationRunFinish(_freeCreationProxy.CurCreationModel, errorMsg);
            }

            // The error text becomes the first piece passed to the dialog; a post-run tip, if any,
            // is added as a second piece.
            List<CodeCommonPiece> contentPiece = new List<CodeCommonPiece>();
            var commonPiece = new CodeCommonPiece();
            commonPiece.type = "softwareRegError";
            commonPiece.content = errorMsg;
            contentPiece.Add(commonPiece);

            if (isCheckAfter)
            {
                // The terminal and dialog output wait for the code to be fetched, because the
                // post-run check needs it to build an extra tip.
                GetCodes(code =>
                {
                    PrintToTerminal(errorMsg, true);
                    string tipMessage = _pythonComminInfo.CheckRegAfterPlay(code, false);
                    if (!string.IsNullOrEmpty(tipMessage))
                    {
                        var tipPiece = new CodeCommonPiece();
                        tipPiece.type = "softwareRegError";
                        tipPiece.content = tipMessage;
                        contentPiece.Add(tipPiece);

                        // The terminal shows the tip after CheckOutStr, and the dialog shows the
                        // error followed by that same tip.
                        tipMessage = IL2CppUtility.CheckOutStr(tipMessage, false);
                        PrintToTerminal(tipMessage, true);
                        tipMessage = errorMsg + "\n" + tipMessage;
                        ShowErrorMsg(tipMessage,contentPiece);
                    }
                    else
                    {
                        ShowErrorMsg(errorMsg, contentPiece);
                    }
                });
            }
            else
            {
                PrintToTerminal(errorMsg, true);
                ShowErrorMsg(errorMsg, contentPiece);
            }

            // Runs right after GetCodes is called, so the wrong count can go up before the dialog
            // appears; only code-question templates are counted.
            var questionTemplate = _courseProxy.CurQuestion?.template as CodeQuestionTemplate;
            if (questionTemplate != null)
            {
                questionTemplate.WrongTimes++;
            }
        }

        /// <summary>
        /// Handler for HardwareManager's runtime-error event, subscribed in OnDownloadFinished. An
        /// empty description is ignored; otherwise the run is committed as wrong at the "result"
        /// step and the popup is shown.
        /// </summary>
        void OnRunError(string desc, string tip)
        {
            if (string.IsNullOrWhiteSpace(desc))
            {
                return;
            }
            HandleHardwareResult(0,tip,"result");
            ShowRuntimeErrorPop(desc,tip);
        }
        /// <summary>
        /// 硬件保存运行结果
        /// </summary>
        private void HandleHardwareResult(int isRight, string msg, string step)
        {

            // Only a wrong result (isRight 0) carries error details; any other value commits just
            // the flag.
            AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder();
            asb.SetIsRight(isRight);
            if (isRight == 0)
            {
                JsonData errorInfo = new JsonData
                {
                    ["step"] = step,
                    ["detail"] = msg
                };
                asb.SetErrorInfo(errorInfo.ToJson());
                // Any step other than "regex" is classed as an after-run error.
                asb.SetRunErrorType(step == "regex" ? RunCodeErrorType.errorRegBefore : RunCodeErrorType.errorRegAfter);
            }
            TryCommitCurrentQuestionAnswer(asb);
        }

        /// <summary>
        /// Stops the online compile queue before showing the error. It opens the compile-tip popup
        /// when it is not already shown; otherwise it refreshes the open popup through a
        /// notification. Style 3 is used without a tip and 4 with one.
        /// </summary>
        public async void ShowRuntimeErrorPop(string desc, string tip = "")
        {
            onlineCompileTaskQuene?.Stop();

            if (Facade.GetView("PopupHardwareCompileTip.Hardware") == null)
            {
                int style = string.IsNullOrWhiteSpace(tip) ? 3 : 4;
                int res = await Facade.ShowWindowAsync("PopupHardwareCompileTip.Hardware", new object[] { style, desc, "硬件运行报错", tip });
            }
            else
            {
                JsonData data = new JsonData();
                data["style"] = string.IsNullOrWhiteSpace(tip) ? 3 : 4;;
                data["desc"] = desc;
                data["title"] = "硬件运行报错";
                data["tip"] = tip;
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE",data);
            } 
        }

        /// <summary>
        /// Free creation shares one cache folder. Otherwise the class/unit folder is created if
        /// needed, and a path inside it named by course, scene and calculus id is returned.
        /// Example: class 7, unit 3, course 12, scene 4, calculus 2 give CachePath +
        /// "/class_7/unit_3/12_4_2". Only the parent folder is created here.
        /// </summary>
        private string GetCacheDirectoryPath()
        {
            if (_pythonComminInfo.isFreeCreation)
            {
                return CachePath + "/freeCreation";
            }
            else
            {
                CourseProxy courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

                MortonLearningProxy _learningProxy = courseProxy.LearningProxy;

                int unitId = _learningProxy.UnitId;
                int courseId = _learningProxy.CourseId;
                int sceneId = _learningProxy.CurrentSceneId;
                int CalculusId = _learningProxy.CurrentCalculusId;
                int classId = _learningProxy.ClassId;

                string dic = CachePath + string.Format("/class_{0}/unit_{1}", classId, unitId);
                if (!Directory.Exists(dic))
                    Directory.CreateDirectory(dic);
                return dic + string.Format("/{0}_{1}_{2}", courseId, sceneId, CalculusId);
            }
        }

        /// <summary>
        /// Builds the list of files to transfer to the board. For a OneS board the reset script
        /// goes first, flagged true. Then, only if a preset-file URL is set, every file directly in
        /// sourceDir is added; subfolders are not read.
        /// </summary>
        List<IMicroPythonFileInfo> CopyPrefilesToBoard(string sourceDir, bool isOneS)
        {
            List<IMicroPythonFileInfo> filesToSend = new List<IMicroPythonFileInfo>();

            if (isOneS)
            {
                filesToSend.Add(new
                    HardwarePythonFileInfo("init_ones", "py",
                        this.ControlBoardResetBase64String, this.ControlBoardResetBytes.Length, null, true));
            }

            if (!string.IsNullOrEmpty(_pythonComminInfo.preFileUrl))
            {
                try
                {
                    DirectoryInfo theFolder = new DirectoryInfo(sourceDir);
                    FileInfo[] picts = theFolder.GetFiles();
                    foreach (var file in picts)
                    {
                        var fileBytes = File.ReadAllBytes(file.FullName);
                        var fileBase64 = Convert.ToBase64String(fileBytes);

                        // The name keeps its extension and the separate extension argument is
                        // null, unlike the reset entry above.
                        filesToSend.Add(new
                            HardwarePythonFileInfo(file.Name, null,
                                fileBase64, fileBytes.Length, null, false));
                    }
                }
                catch (Exception e)
                {
                    // An exception stops the loop, but files read before it stay in the returned
                    // list.
                    Debug.LogErrorFormat("CopyPrefilesToBoard Exception {0}", e.ToString());
                }
            }

            return filesToSend;
        }

        /// <summary>
        /// Stops and drops both task queues; clearing the fields makes a second call do nothing.
        /// </summary>
        private void OnRemoveHardwareDownload()
        {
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

        }

        /// <summary>
        /// Shows the AI dialog web view at its default size. An existing browser is reused at once.
        /// Otherwise one is created, and the method polls every 500 ms for up to 60 checks (about
        /// 30 seconds) for the page-loaded callback. Input is re-enabled at the end in either case.
        /// </summary>
        private async FSTask ShowAiDialogPage(string url)
        {
            _webH5ViewCom_View.x = 0;
            _webH5ViewCom_View.visible = true;
            _webH5ViewCom_View.width = webH5DefaultWidth;
            _webH5ViewCom_View.height = webH5DefaultHeight;
            // On first use _webH5Browser is still null, so these two calls are skipped until it
            // exists.
            _webH5Browser?.ReSize(webH5DefaultWidth, webH5DefaultHeight);
            _webH5Browser?.SetVisible(true);
            if (_webH5Browser == null)
            {
                Debug.Log("[PythonMortonSoftViewController.AI] create page");
                isLoadWebBrowser = false;
                _webH5Browser = EmbeddedBrowser.Create(url, _webH5ViewCom, false, false, false);
                _webH5ViewCom.displayObject.gameObject.SetActive(true);
                // Sets the flag the wait loop below polls, and only makes the view opaque once the
                // page has loaded.
                _webH5Browser.OnPageLoaded = () =>
                {
                    isLoadWebBrowser = true;
                    OnPageLoaded();
                    _webH5ViewCom.alpha = 1;
                };
                _webH5Browser.OnPageError = () =>
                {
                    Debug.Log(AITAG + url + " page load failed!");
                };

                int waitCount = 0;
                while (!isLoadWebBrowser && waitCount < 60)
                {
                    await FSTask.Delay(500);
                    waitCount++;
                    // On timeout the browser is dropped so the next call creates a fresh one, and
                    // the user is told to retry.
                    if (waitCount >= 60)
                    {
                        _webH5Browser?.Hide();
                        _webH5Browser = null;
                        CloseWindow();
                        UIModule.CloseModalWait();
                        Facade.ShowHint("加载AI对话失败请重试", false);
                        Debug.LogError("[PythonMortonSoftViewController.AI] 加载AI对话失败请重试: ");
                    }
                }
            }
            else
            {
                _webH5ViewCom.alpha = 1;
                UIModule.CloseModalWait();
            }
            SetEnableInput();
        }

        /// <summary>
        /// Test hook: text goes into the editor only when the custom keyboard is not in use.
        /// </summary>
        void AirTestSetText(string txt)
        {
            if(!_pythonQuickInput.useDiyKeyboard)SetEditorString(txt);
        }

        /// <summary>
        /// Test hook that asks an embedded browser for DOM info at an XPath and returns it decoded.
        /// The browser is picked by name; an unknown name selects none, so no script runs and the
        /// call waits out the timeout. With iframe 1 the answer arrives through
        /// setIframeDomInfoDelegate; with iframe 0 it comes from the script callback.
        /// </summary>
        async Task<string> AirTestGetDomInfo(string xPath,string browserName,int iframe)
        {
            // 因为airtest会使用" ，这里需要编码，之后gui控件Decode
            xPath = Base64Decoder.Base64Encode(xPath);
            // The quotes make the encoded path a JavaScript string literal in the GetDomInfo call.
            xPath = "\"" + xPath + "\"";
            string domInfo = string.Empty;
            bool isFinish = false;
            int waitTime = 0;

            EmbeddedBrowser targetBrowser = null;
            switch (browserName)
            {
                case "ide":
                    targetBrowser = _ideBrowser;
                    break;
                case "popupH5":
                    targetBrowser = _webH5Browser;
                    break;
                case "turtle":
                    targetBrowser = _turtleBrowser;
                    break;
                // 任务模式
                case "task":
                    targetBrowser = this.CodeCommonMission.missionContentWebBrowser;
                    break;
                default:
                    break;
            }

            // Cleared on every call so a delegate left over from an earlier request cannot
            // complete this one.
            setIframeDomInfoDelegate = null;
            // 实现一个callback给调用者使用
            if (iframe == 1)
            {
                setIframeDomInfoDelegate = (data) =>
                {
                    if (!UnityEngine.Application.isMobilePlatform)
                    {
                        // Iframe data is unescaped on non-mobile platforms only.
                        data = System.Uri.UnescapeDataString(data);
                    }
                    domInfo = data;
                    isFinish = true;
                };
            }

            targetBrowser?.EvaluateJavaScript(string.Format("GetDomInfo({0},{1})", xPath, iframe), (data) =>
            {
                if (iframe == 0)
                {
                    domInfo = data;
                    isFinish = true;
                }
            });

            // Polls every 200 ms; 15 polls reach the 3000 ms limit, about 3 seconds.
            while (!isFinish && waitTime < 3000)
            {
                waitTime += 200;
                await FSTask.Delay(200);
            }

            if (waitTime >= 3000)
            {
                Debug.Log("AirTest GetDomInfo time out");
            }

            //解码
            return Base64Decoder.Decode(domInfo);
        }

        /// <summary>
        /// Returns a JSON object mapping each .py file under the workspace, searched recursively,
        /// to its Base64-encoded text. Keys are bare file names, so files sharing a name in
        /// different subfolders end up under one key, holding the last one enumerated.
        /// </summary>
        async Task<string> AirTestGetCode()
        {
            string directoryPath = ProjectPath + workspace;
            string[] allFiles = Directory.GetFiles(directoryPath, "*.py", SearchOption.AllDirectories);
            LitJson.JsonData codesJson = new LitJson.JsonData();
            foreach (var file in allFiles)
            {
                codesJson[Path.GetFileName(file)] = Base64Decoder.Base64Encode(File.ReadAllText(file));
            }
            return codesJson.ToJson();
        }

        bool IsQuickInputShown()
        {
            return this._pythonQuickInput?.IsShown ?? false;
        }
        bool IsIdeReady()
        {
            return CheckIdeIsReady(false);
        }
        /// <summary>
        /// For code questions it wires the scene-jump action and tells the template its view
        /// appeared; the ready notification is sent in every case.
        /// </summary>
        void OnIdeReady()
        {
            var template = (_courseProxy.CurQuestion?.template as CodeQuestionTemplate);
            if (template != null)
            {
                (_courseProxy.LearningProxy.offlineClassData).JumpToSceneAction = Jump2Scene;
                template.OnQuestionViewAppear();
            }
            VeryFacade.Instance.SendNotification("CMD_IDE_READY");
        }

        public bool IsJsFileLoaded()
        {
            return _jsFileStatus;
        }
        public bool HasJsValue()
        {
            return _jsValueContent != null;
        }
        /// <summary>
        /// Waits 2 seconds, then sends the code templates and the app config, each Base64-encoded,
        /// to the JS side. Empty values are skipped.
        /// </summary>
        private async FSTask HandleJsonData(string initFio)
        {
            await FSTask.Delay(2000);
            if (!string.IsNullOrWhiteSpace(_pythonComminInfo.codeStrTemplates))
            {
                string QuickListFio = Base64Decoder.Base64Encode(_pythonComminInfo.codeStrTemplates);
                SendMessageToJs("UpdateQuickList", QuickListFio);
                QuickListFio = null;
            }
            if (!string.IsNullOrWhiteSpace(_pythonComminInfo.appConfigJson))
            {
                string appConfigJsonFile = Base64Decoder.Base64Encode(_pythonComminInfo.appConfigJson);
                SendMessageToJs("UpdatePaintData", appConfigJsonFile);
                appConfigJsonFile = null;
            }
        }

        /// <summary>
        /// Posts download progress to the compile popup; the tip text depends on whether a cable
        /// connection is used.
        /// </summary>
        void SendDownloadProgress(int progress)
        {
            var data = new JsonData();
            data["progress"] = progress;
            data["desc"] = "硬件正在初始化...";
            data["tip"] = Singleton<HardwareManager>.Instance.IsUseCable ? "说明：下载过程硬件会初始化，预计需要10秒,出现重连是正常现象。" : "说明：下载过程硬件会初始化，预计需要5秒，完成前请勿操作硬件。";
            Facade.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", data);
        }

        /// <summary>
        /// Handles the end of a board download.
        /// </summary>
        async void OnDownloadFinished(bool success,object o)
        {

            if(success)
            {
                Debug.Log("[PythonMortonSoftViewController]文件传输完成");

                var data = new JsonData();
                // Style 5 switches the open compile popup to its success state at 100 percent.
                data["style"] = 5;
                data["progress"] = 100;
                data["desc"] = "代码下载成功！";
                data["title"] = "下载成功";
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", data);
                
                Singleton<HardwareManager>.Instance.HasDownloadSuccess = true;
                _courseProxy?.LearningProxy?.ReportHardwareInfo("clickDownload", "pythonDownload",
                    Singleton<HardwareManager>.Instance.GetBoardShowName(_pythonComminInfo.controlBoardType),
                    Singleton<HardwareManager>.Instance.LastDownloadSuccessTimestamp);

                _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(Singleton<HardwareManager>.Instance.BoardTestOk
                    , Singleton<HardwareManager>.Instance.GetCurrentBoardVersion(),
                    true, Singleton<HardwareManager>.Instance.GetDownloadCostTime(), "server");

                // Runtime errors reach OnRunError only while cppRunTaskQuene is active. Its
                // completion callback removes the handler again, and OnRemoveHardwareDownload
                // stops the queue.
                Singleton<HardwareManager>.Instance.onCppRuntimeErrorEvent += OnRunError;

                ChannelRunTask runTask = new ChannelRunTask((int c) => {});

                cppRunTaskQuene = new CannelTaskQuene((bool r1,object o1) => {
                    Singleton<HardwareManager>.Instance.onCppRuntimeErrorEvent -= OnRunError;
                });

                cppRunTaskQuene.AddTask(runTask);
                cppRunTaskQuene.StartTask();

                // The finish button is made usable only after a successful download.
                _btnFinish.touchable = true;
                _btnFinish.GetController("gray").SetSelectedPage("false");
            }
            else
            {
                {
                    AnswerBuildParam.Builder asb = QueryCachedCommitAnswerParamBuilder();
                    // A failed download is saved as a wrong auto-save. Its details are the current
                    // task's error code and message, joined by an underscore.
                    asb.SetIsRight(0).SetSaveType(1).SetRunErrorType(RunCodeErrorType.notErrorReg).SetCommitEventType(Dravilix.Morton3D.Player.EventBuilder.EventType.AutoSave);
                    JsonData errorInfo = new JsonData
                    {
                        ["step"] = "download",
                        ["detail"] = string.Format("{0}_{1}", onlineCompileTaskQuene.GetCurrentTask().errCode, onlineCompileTaskQuene.GetCurrentTask().errMsg)
                    };
                    asb.SetErrorInfo(errorInfo.ToJson());
                    asb.SetRunErrorType(RunCodeErrorType.None);
                    TryCommitCurrentQuestionAnswer(asb);
                    if (_questionTemplate != null)
                    {
                        _questionTemplate.WrongTimes++;
                    }
                }

                // The cost time from the queue is multiplied by 1000 before it is sent.
                _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(Singleton<HardwareManager>.Instance.BoardTestOk, Singleton<HardwareManager>.Instance.GetCurrentBoardVersion(),
                        false, (int)(onlineCompileTaskQuene.GetCostTime() * 1000), "server");
            }
        }
    }
}

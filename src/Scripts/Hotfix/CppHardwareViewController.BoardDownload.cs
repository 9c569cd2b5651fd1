/*
 * Handles the hardware-download page of the C++ editor: theme and keyboard settings, the download
 * button, parsing of board output, and the prompt-tip and popup UI. OnClickDownload saves the code
 * and then takes one of two paths depending on the board. For the board named in
 * DravilixOmniCore.BOARD_INFO, it builds a queue of channel tasks that compiles online, transfers
 * and starts the binary, and then runs a second queue that reports C++ runtime errors through
 * OnCppRunError. For any other board, it converts the C++ to Python, downloads main.py with helper
 * files, and runs it, while ReceiveHandler buffers the REPL text that OnMicroPythonError later
 * splits into error entries. Both paths share _receivedBoardError, _boardErrorStr, _runOutputInfo
 * and the cached answer builder, which OnClickDownload resets before each download.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Scripts.Application;
using LitJson;
using System.Text.RegularExpressions;
using VeryFS.Framework.Runtime;
using System.Text;
using System.Linq;
using Debug = UnityEngine.Debug;
using Scripts.Hotfix.Hardware;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix {
    public partial class CppHardwareViewController : ScratchMortonViewController {

        async void OnClickTheme() {
          // The choice is saved under "PythonTheme" as 1 or 0, and the button title is set to the
          // label for the other appearance before both web views are recolored.
          _isDarkTheme = !_isDarkTheme;
          PlayerPrefs.SetInt("PythonTheme", _isDarkTheme ? 1 : 0);
          PlayerPrefs.Save();
          _btnTheme.title = _isDarkTheme ? "浅色外观" : "深色外观";
          await SetTheme(_isDarkTheme, true);
        }
        async void OnClickUseDiyKeyboard() {
          // Radio index 1 means the DIY keyboard. The raw index is what gets saved, and a bool
          // carrying the same choice is broadcast to listeners.
          int selectIndex = _KeyboardRadioCtl.selectedIndex;
          _isDiyKeyboard = selectIndex == 1;
          _appProxy.SetKeyboardPlayerPref(selectIndex);
          Facade.SendNotification("EVT_UPDATE_KEYBOARD_TYPE", _isDiyKeyboard);
        }
        private async FSTask SetTheme(bool isDark = false, bool captureWebview = false) {
          Debug.LogFormat("xiaoming--- py theme isDark: {0}", isDark);

          // The same color scheme is applied to the code editor web view first and then to the
          // terminal web view.
          VeryWebContainer container = GetCodeWebContainer();
          container.SetColorScheme(isDark);

          container = GetTerminalWebContainer();
          container.SetColorScheme(isDark);
        }


        #region Events

        /// <summary>
        /// The "gray" controller's page is the inverse of the enabled state: page "false" means the
        /// button is enabled, and "true" shows it grayed out.
        /// </summary>
        public bool CompleteButtonEnabled {
            get => _btnComplete.GetController("gray").selectedPage == "false";
            set {
                _btnComplete.GetController("gray").SetSelectedPage(value ? "false" : "true");
            }
        }

        public bool DownloadButtonEnabled {
            get => _btnDownload.GetController("gray").selectedPage == "false";
            set {
                // Disabling the download button also grays out the quick-input bar, so the two
                // always change together.
                _btnDownload.GetController("gray").SetSelectedPage(value ? "false" : "true");
                _quickInput.UpdateGrayState(!value);
            }
        }

        public async void OnClickDownload() {
            HotLog.LogTrack(TAG, "OnClickDownload");
            // The click is tracked before the re-entry guard, so repeated or blocked clicks are
            // still reported. The last argument names "server" for the DravilixOmniCore board and
            // "local" for all others.
            _courseProxy.LearningProxy.TrackHardwareDownloadClickEvent(_courseStartInfo.matchBoard, _courseStartInfo.minVersion, _courseStartInfo.matchBoard == Hardware.DravilixOmniCore.BOARD_INFO.BoardName ? "server" : "local", "connect_client");
            // _downloading stays true from the try block until the finally clause, which blocks
            // re-entry while a download is being prepared.
            if (_closing || _downloading) return; //防止重复点击

            if (HardwareManager.Instance.HardwareStatus != HardwareStatusEnum.Connected) {
                Facade.ShowHint("设备未连接，请先连接设备");
                return;
            }

            // For these two electricity readings, a low-battery dialog replaces the download. The
            // second reading only counts when the connect widget reports that it has an
            // electricity value.
            if (HardwareManager.Instance.Electricity == 3 || (HardwareManager.Instance.Electricity == 0 && _connectWidget.HasElectricity)) {
                var ret = await Facade.ShowWindowAsync("PopupHardwareMsgBox.Hardware", new object[] { "低电量提示", $"当前主控板电量{(HardwareManager.Instance.Electricity == 0 ? "严重不足" : "不足")}，下载后可能无法运行代码的完整效果，请及时充电", "知道了", "充电说明" }, true);
                // Both dialog choices return, so download never proceeds in this state. Any choice
                // other than 1 opens the battery guide video for the current board.
                if (ret == 1) {
                    return;
                }
                else {
                    Facade.ShowWindowAsync("PopupBatteryGuide.Hardware", new object[] { HardwareManager.Instance.GetBatteryVideo(_courseStartInfo.matchBoard) }, true);
                    return;
                }
            }
            // The code is auto-saved before any download state changes, so the answer builder used
            // by later commits begins fresh with save type 1 and an AutoSave event.
            ClearCachedAnswerParamBuilder();
            QueryCachedCommitAnswerParamBuilder(true)
              .SetSaveType(1)
              .SetCommitEventType(EventBuilder.EventType.AutoSave);
            await SaveAsync(false, "AutoSave");

            // These resets clear the error text, the terminal list and its buffer left over from
            // the previous run. _boardErrorStr is reset only here, so it gathers every board error
            // reported since this click.
            _boardErrorStr = string.Empty;
            _runOutputInfo.Clear();
            _terminalOutputList.numItems = 0;
            _outputSB.Clear();
            // The REPL stays busy until the finally clause or an early return sets it idle again.
            _replIdle = false; // 还得等终端打开完毕

            _receivedBoardError = false;
            _clickDownloadCount++;

            RunSuccessTimes++;
            _downloadSuccess = false;
            _downloadSuccessTimer = 0;
            try {
              _downloading = true;
              string codes = await SaveEditingFile();
              // Empty code is committed as a wrong answer at the "regex" step and raised as
              // hardware error 5001. The flags are reset here explicitly even though the finally
              // clause resets them too.
              if (string.IsNullOrEmpty(codes)) {
                  string errorInfo = "代码长度为0";
                  var asb = QueryCachedCommitAnswerParamBuilder(true);
                  JsonData errorInfoJson = new JsonData() {
                      ["step"] = "regex",
                      ["detail"] = errorInfo
                  };
                  asb.SetIsRight(0)
                      .SetErrorInfo(errorInfoJson.ToJson())
                      .SetRunErrorType(EventBuilder.RunCodeErrorType.errorReg);
                  TryCommitCurrentQuestionAnswer(asb, true);
                  Facade.ShowHint(errorInfo);
                  _replIdle = true; // 设置终端可用
                  _downloading = false; //上传结束
                  HardwareManager.Instance.SetError(5001, errorInfo, _courseStartInfo.matchBoard, "python");
                  return;
              }
              // Failed validation only increments the question's wrong count. No answer is
              // committed on this path.
              bool isValid = CheckCodes(_isFreeCreation, codes);
              Debug.LogFormat("codes is valid : {0}", isValid);
              if (!isValid) { // 这种几率挺大，正常情况不需要上报
                  if (_questionTemplate != null) {
                      _questionTemplate.WrongTimes++;
                  }
                  _downloading = false; //上传结束
                  _replIdle = true; // 设置终端可用
                  return;
              }

              if (_courseStartInfo.matchBoard == Hardware.DravilixOmniCore.BOARD_INFO.BoardName) {
                  // A run queue left from an earlier successful download is stopped before a new
                  // compile starts.
                  if (cppRunTaskQuene != null) {
                      cppRunTaskQuene.Stop();
                      cppRunTaskQuene = null;
                  }

                  ShowCompileTipPop(); // 展示编译中的提示框

                  Debug.LogFormat("传输版本号：{0}", HardwareManager.Instance.GetCurrentBoardVersion());

                  // A stored value of 2 makes this download send libVersion "12" instead of the
                  // board's current version. The stored value is then reset to 0, so the override
                  // applies to one attempt only.
                  int lastCppDownloadError = PlayerPrefs.GetInt("LastCppDownloadError", 0);
                  string libVersion = HardwareManager.Instance.GetCurrentBoardVersion();
                  if (lastCppDownloadError == 2) {
                      Debug.Log("上次进入lib错误模型，这次全下载");
                      libVersion = "12";
                  }

                  PlayerPrefs.SetInt("LastCppDownloadError", 0);

                  codes = AssembleCodesCpp(codes);

                  // 第一步 ： 在线编译
                  OnlineCompileOption option = _appProxy.BuildOnlineCompileOption(codes, 15, "studentRealTimeJudge", HardwareManager.Instance.BoardPID, libVersion);
                  // The compile task maps its progress onto the first half of the shared bar. For
                  // example, v = 60 gives (int)(30.0) = 30.
                  ChannelOnlineCompileTask task1 = new ChannelOnlineCompileTask(v => {
                      var data = new JsonData();
                      data["progress"] = (int)(v * 0.5f);
                      data["desc"] = "正在编译代码...";
                      data["tip"] = "说明：编译代码需要连接网络，请保持网络顺畅，完成前请勿操作硬件";
                      Facade.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", data);
                  });
                  task1.PreLineCount = preLineCount;
                  task1.CodeLineCount = codeLineCount;
                  task1.SetInPinValue(option);

                  ChannelWaitTask waitD1 = new ChannelWaitTask(0.5f);
                  // 第二步： C3文件传输
                  ChannelDownloadBinTask task2 = new ChannelDownloadBinTask(v => {
                      var data = new JsonData();
                      // The bin download task maps onto the second half of the bar. For example, v
                      // = 60 gives 30 + 50 = 80, so both stages together cover 0 to 100 with the
                      // same description.
                      data["progress"] = (int)(v * 0.5f) + 50;
                      data["desc"] = "正在编译代码...";
                      data["tip"] = "说明：编译代码需要连接网络，请保持网络顺畅，完成前请勿操作硬件";
                      Facade.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", data);
                  });
                  ChannelWaitTask waitD2 = new ChannelWaitTask(0.5f);

                  ChannelInitDeviceTask task3_0 = new ChannelInitDeviceTask(v => {
                      var d = new JsonData();
                      d["progress"] = v;
                      d["desc"] = "硬件正在初始化...";
                      // From device initialisation on, the raw progress value is sent without
                      // scaling. The tip text depends on whether the board is connected by cable.
                      d["tip"] = HardwareManager.Instance.IsUseCable ? "说明：下载过程硬件会初始化，预计需要10秒,出现重连是正常现象。" : "说明：下载过程硬件会初始化，预计需要5秒，完成前请勿操作硬件。";
                      Facade.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", d);
                  });

                  // 第三步： 固件传输
                  ChannelTransferBinTask task3 = null;
                  // The lambda reads task3, which is declared first and assigned here, so by the
                  // time the callback runs, task3 refers to this task.
                  task3 = new ChannelTransferBinTask(v => {
                      JsonData data = new JsonData();
                      data["progress"] = v;
                      data["desc"] = string.Format("文件传输中...{0}%", v);
                      data["tip"] = task3.GetTipStr();
                      VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", data);

                  });
                  // 第四步： 单片机自动重启
                  ChannelRestMcuTask task4 = new ChannelRestMcuTask(v => {
                  });

                  // Only the compile, download, init and transfer tasks are linked through
                  // resultOutTask. The two wait tasks and the MCU reset task are queued without
                  // such a link.
                  task1.resultOutTask = task2;
                  task2.resultOutTask = task3_0;
                  task3_0.resultOutTask = task3;
                  // The callback receives r = true when the whole queue succeeds. Otherwise the
                  // failing task is read from GetCurrentTask() to decide which telemetry and error
                  // detail to send.
                  onlineCompileTaskQuene = new CannelTaskQuene((r, o) => {
                      if (r) {
                          Debug.LogFormat("CppHardwareViewController文件传输完成");
                          var data0 = new JsonData();
                          data0["style"] = 5;
                          data0["progress"] = 100;
                          data0["desc"] = "代码下载成功！";
                          data0["title"] = "下载成功";
                          VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", data0);
                          HandleHardwareDownloadSuccess();
                          HardwareManager.Instance.HasDownloadSuccess = true; // 代码下载成功
                          _courseProxy?.LearningProxy?.ReportHardwareInfo("clickDownload", "cppDownload", HardwareManager.Instance.GetBoardShowName(_courseStartInfo.matchBoard), HardwareManager.Instance.LastDownloadSuccessTimestamp);
                          
                          // The reported compile time is the sum of the compile task and bin
                          // download task durations, converted from seconds to milliseconds.
                          _courseProxy?.LearningProxy?.TrackHardwareOnlineCompileResultEvent(true, (int)((task1.GetCostTime() + task2.GetCostTime()) * 1000), task1.errCode, task1.errMsg);
                          
                          _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(HardwareManager.Instance.BoardTestOk,
                              HardwareManager.Instance.GetCurrentBoardVersion(), true,
                              HardwareManager.Instance.GetDownloadCostTime(),"server");
                          
                          // The runtime-error handler is subscribed only after a successful
                          // download, and the run queue's completion callback unsubscribes it. The
                          // handler therefore stays attached while the run task is active.
                          HardwareManager.Instance.onCppRuntimeErrorEvent += OnCppRunError;
                          ChannelRunTask runTask = new ChannelRunTask(c => {
                          });
                          cppRunTaskQuene = new CannelTaskQuene((r1, o1) => {
                              HardwareManager.Instance.onCppRuntimeErrorEvent -= OnCppRunError;
                          });
                          cppRunTaskQuene.AddTask(runTask);
                          cppRunTaskQuene.StartTask();
                      } else {
                          // Compile-result telemetry is sent only when the failure happened in the
                          // compile task or the bin download task. For the compile task the time
                          // is its own; for the bin task it is the queue's total time. Failures in
                          // later tasks skip this event.
                          if (onlineCompileTaskQuene.GetCurrentTask() == task1) {
                              _courseProxy?.LearningProxy?.TrackHardwareOnlineCompileResultEvent(false, (int)(task1.GetCostTime() * 1000), task1.errCode, task1.errMsg);
                          } else if (onlineCompileTaskQuene.GetCurrentTask() == task2) {
                              _courseProxy?.LearningProxy?.TrackHardwareOnlineCompileResultEvent(false, (int)(onlineCompileTaskQuene.GetCostTime() * 1000), task2.errCode, task2.errMsg);
                          } 
                          
                          var asb = QueryCachedCommitAnswerParamBuilder(true);
                          asb.SetIsRight(0)
                              .SetSaveType(1)
                              .SetRunErrorType(EventBuilder.RunCodeErrorType.notErrorReg)
                              .SetCommitEventType(EventBuilder.EventType.AutoSave);
                          // The error detail joins the failing task's code and message with an
                          // underscore; for example, errCode 7 with errMsg "x" becomes "7_x".
                          JsonData errorInfo = new JsonData() {
                              ["step"] = "download",
                              ["detail"] = $"{onlineCompileTaskQuene.GetCurrentTask().errCode}_{onlineCompileTaskQuene.GetCurrentTask().errMsg}"
                          };
                          asb.SetErrorInfo(errorInfo.ToJson());
                          // 下载等错误用RunCodeErrorType.None
                          asb.SetRunErrorType(EventBuilder.RunCodeErrorType.None);
                          TryCommitCurrentQuestionAnswer(asb, true);
                          // 当编译失败的时候，wrongTimes记1
                          if (_questionTemplate != null) {
                              _questionTemplate.WrongTimes++;
                          }
                          _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(HardwareManager.Instance.BoardTestOk,
                              HardwareManager.Instance.GetCurrentBoardVersion(), false,
                              (int)(onlineCompileTaskQuene.GetCostTime() * 1000),"server");
                      }
                  });
                  onlineCompileTaskQuene.AddTask(task1);
                  onlineCompileTaskQuene.AddTask(waitD1);
                  onlineCompileTaskQuene.AddTask(task2);
                  onlineCompileTaskQuene.AddTask(waitD2);
                  onlineCompileTaskQuene.AddTask(task3_0);
                  onlineCompileTaskQuene.AddTask(task3);
                  onlineCompileTaskQuene.AddTask(task4);
                  // StartTask does not await the queue. Results arrive later through the callback
                  // above, after the finally clause has already reset the flags.
                  onlineCompileTaskQuene.StartTask();
              } else {
                  await CppToPython(codes);
                  Debug.Log($"{TAG}" + $" convert result: errCode:{_cppToPythonConvertResult.errorCode}, result:{_cppToPythonConvertResult.result}");
                  // Error code 0 means the converted Python replaces the code, and code 1 commits
                  // the message as a wrong answer and shows it. Codes 100 to 103 show a retry
                  // prompt. Any other code falls through and keeps the unconverted text.
                  switch (_cppToPythonConvertResult.errorCode) {
                      case 0: {
                          codes = _cppToPythonConvertResult.result;
                          break;
                      }
                      case 1: {
                          JsonData errorInfoJson = new JsonData() {
                              ["step"] = "download",
                              ["detail"] = _cppToPythonConvertResult.result
                          };
                          var asb = QueryCachedCommitAnswerParamBuilder(true);
                          asb.SetErrorInfo(errorInfoJson.ToJson());
                          asb.SetIsRight(0);
                          asb.SetRunErrorType(EventBuilder.RunCodeErrorType.notErrorReg);
                          asb.SetCommitEventType(EventBuilder.EventType.AutoSave);
                          asb.SetSaveType(1);
                          TryCommitCurrentQuestionAnswer(asb, true);
                          ShowErrorPopup(_cppToPythonConvertResult.result);
                          return;
                      }
                      default: {
                          if (_cppToPythonConvertResult.errorCode >= 100 && _cppToPythonConvertResult.errorCode <= 103) {
                              ShowErrorPopup($"发生错误-{_cppToPythonConvertResult.errorCode},请重试或重启App");
                              return;
                          }
                          break;
                      }
                  }
                  codes = AssembleCodes(codes);

                  Debug.Log($"{TAG}-AssembleCodes: " + codes);

                  // The assembled source is UTF-8 encoded, and its byte length, not its character
                  // length, is passed along with the Base64 text for main.py.
                  byte[] mainBytes = Encoding.UTF8.GetBytes(codes);
                  string mainBase64 = Convert.ToBase64String(mainBytes);
                  string prefileDirPath = GetCacheDirectoryPath() + "/prefile";
                  List<IMicroPythonFileInfo> downloadFiles =
                      CopyPrefilesToBoard(prefileDirPath, HardwareManager.Instance.BoardName == AlphaPiOneS.BOARD_INFO.BoardName);
                  downloadFiles.Add(Base64ExceptionHT.ExceptionBase64HtFile);
                  downloadFiles.Add(new HardwarePythonFileInfo("main", "py", mainBase64, mainBytes.Length));

                  await HardwareManager.Instance.DownloadFile(downloadFiles, 1);

                  _courseProxy?.LearningProxy?.ReportHardwareInfo("clickDownload", "cppDownload", HardwareManager.Instance.GetBoardShowName(_courseStartInfo
                      .matchBoard), HardwareManager.Instance.LastDownloadSuccessTimestamp);
                  // The program is not started if the page began closing during the download.
                  // ReceiveHandler then collects its REPL output.
                  if (!_closing) {
                      await HardwareManager.Instance.RunPython(true, ReceiveHandler);
                  }
              }

            } catch (Exception e) {
              // Exceptions from either path are logged and not rethrown. The finally clause still
              // clears _downloading and marks the REPL idle.
              Debug.LogErrorFormat("OnClickDownload exception {0}, {1}", e.ToString(), e.StackTrace);
            } finally {
              _downloading = false; //上传结束
              _replIdle = true; // 设置终端可用
            }
        }

        private void ReceiveHandler(string recv) {
            // Locking on this instance keeps these appends from interleaving with the cut-and-keep
            // step in OnMicroPythonError, which uses the same lock.
            lock (this) {
                receiveMsg += recv;
            }
        }

        private void OnMicroPythonError() {
            string msg = null;
            lock (this) {
                // Only text up to the last ">>>" prompt is treated as complete, and the part after
                // it stays buffered for the next call. For example, "a>>>b>>>c" yields msg "a>>>b"
                // and leaves "c".
                if (!string.IsNullOrWhiteSpace(receiveMsg) && receiveMsg.Contains(">>>")) {
                    int index = receiveMsg.LastIndexOf(">>>", StringComparison.Ordinal);
                    msg = receiveMsg.Substring(0, index);
                    receiveMsg = receiveMsg.Substring(index + 3);
                    Debug.LogFormat("xiaoming--- repl recv finish: {0}", msg);
                    Debug.LogFormat("xiaoming--- repl recv remain: {0}", receiveMsg);
                }
            }
            if (!string.IsNullOrWhiteSpace(msg)) {
                // Each segment between prompts is checked by itself, so one chunk can add several
                // error entries.
                string[] results = Regex.Split(msg, ">>>");
                foreach (string result in results) {
                    OutputInfo outputInfo = null;
                    var rt = result;
                    // For a Base64ExceptionHT payload, the text after the marker is taken up to
                    // "endException" (matched without regard to case), stripped of line breaks and
                    // spaces, and decoded. If decoding fails, the undecoded slice is kept.
                    if (result.Contains("Base64ExceptionHT")) {
                        int sindex = result.IndexOf("Base64ExceptionHT:", StringComparison.Ordinal);
                        rt = result.Substring(sindex + "Base64ExceptionHT:".Length);
                        int eindex = rt.IndexOf("endException", StringComparison.OrdinalIgnoreCase);
                        if (eindex > 0) {
                            rt = rt.Substring(0, eindex);
                        }

                        try {
                            byte[] textAsBytes = Convert.FromBase64String(rt.Replace("\r", "").Replace("\n", "").Replace(" ", "").Trim());
                            rt = Encoding.UTF8.GetString(textAsBytes);
                        } catch (Exception e) {
                            Debug.LogError(e.Message);
                        }
                    }


                    // The search for "Base64Exception" runs on rt, which may already be the
                    // decoded HT text. The payload runs from the marker to the end, cut before any
                    // "MicroPython " banner that comes after it.
                    if (rt.Contains("Base64Exception")) {
                        int sindex = rt.IndexOf("Base64Exception:", StringComparison.Ordinal);
                        string b64 = rt.Substring(sindex + "Base64Exception:".Length, rt.Length - sindex - "Base64Exception:".Length);
                        int secondSindex = b64.IndexOf("MicroPython ", StringComparison.Ordinal);
                        if (secondSindex > 0) {
                            b64 = b64.Substring(0, secondSindex);
                        }

                        // As in the block above, malformed base64 is logged and its raw text is
                        // shown instead.
                        string errorBase64Text;
                        try {
                            byte[] textAsBytes = Convert.FromBase64String(b64.Replace("\r", "").Replace("\n", "").Trim());
                            errorBase64Text = Encoding.UTF8.GetString(textAsBytes);
                        } catch (Exception e) {
                            Debug.LogError(e.Message);
                            errorBase64Text = b64;
                        }
                        Debug.LogFormat("xiaoming--- error base64 {0} decode to {1}", b64, errorBase64Text);
                        outputInfo = new OutputInfo();
                        outputInfo.isError = true;
                        outputInfo.txt = "错误：" + errorBase64Text + "\n";
                    } else if (rt.Contains("Error")) {
                        string errorht = rt;

                        Debug.LogFormat("xiaoming--- repl recv error: {0}", rt);
                        int secondSindex = rt.IndexOf("File \"", StringComparison.Ordinal);
                        if (secondSindex > 0) {
                            errorht = errorht.Substring(secondSindex);
                        }

                        secondSindex = errorht.IndexOf("MicroPython ", StringComparison.Ordinal);
                        if (secondSindex > 0) {
                            errorht = errorht.Substring(0, secondSindex);
                        }

                        string errorTipText = CheckMicroPythonError(errorht);
                        outputInfo = new OutputInfo();
                        outputInfo.isError = true;
                        if (string.IsNullOrWhiteSpace(errorTipText)) {
                            outputInfo.txt = CheckSystemError(errorht);
                        } else {
                            var outputStr = "错误：" + errorTipText + "\n";
                            outputInfo.txt = outputStr;
                        }


                    }

                    if (outputInfo != null) {
                        // Each parsed error is raised as hardware error 5002, carrying the full
                        // segment text and not the formatted message.
                        HardwareManager.Instance.SetError(5002, rt, _courseStartInfo.matchBoard, "python");

                        // The error is inserted just before the last terminal entry, so the entry
                        // that was last stays at the bottom.
                        if (_runOutputInfo.Count > 0)
                            _runOutputInfo.Insert(_runOutputInfo.Count - 1, outputInfo);
                        else
                            _runOutputInfo.Add(outputInfo);
                        _terminalOutputList.numItems = _runOutputInfo.Count;
                        _terminalOutputList.scrollPane.ScrollBottom();

                        _receivedBoardError = true;
                        _boardErrorStr += outputInfo.txt;
                        _boardErrorStr += "\n";
                        if (_questionTemplate != null) {
                            _questionTemplate.WrongTimes++;
                        }
                    }
                }

                // The list is capped at 10000 entries by removing the oldest ones from the front.
                if (_runOutputInfo.Count > 10000) {
                    _runOutputInfo.RemoveRange(0, _runOutputInfo.Count - 10000);
                }

                var asb = QueryCachedCommitAnswerParamBuilder(true);
                // _boardErrorStr builds up across calls until the next download. A chunk with no
                // new errors can still commit and show the popup again if an earlier chunk
                // recorded one.
                if (!string.IsNullOrEmpty(_boardErrorStr)) {
                    Debug.Log("[46013] 运行发生错误");
                    JsonData errorInfo = new JsonData() {
                        ["step"] = "result",
                        ["detail"] = _boardErrorStr
                    };
                    asb.SetErrorInfo(errorInfo.ToJson());
                    asb.SetIsRight(0);
                    asb.SetRunErrorType(EventBuilder.RunCodeErrorType.notErrorReg);
                    asb.SetCommitEventType(EventBuilder.EventType.AutoSave);
                    asb.SetSaveType(1);
                    TryCommitCurrentQuestionAnswer(asb, true);
                    ShowErrorPopup(_boardErrorStr);
                } else {
                    Debug.Log("[46013] 运行没有发生错误");
                }
            }

        }

        /// <summary>
        /// Patterns are tried in list order, and the first one that matches wins. Only the matched
        /// text is rewritten with that entry's tip, so the tip can use the pattern's group
        /// substitutions. Null means no pattern matched.
        /// </summary>
        private string CheckMicroPythonError(string errorMsg) {
            // 因为没拿到正确的信息确定pattern可能并不适合所有情况，
            // 未找到对应pattern的返回null
            foreach (var error in MicroPythonError.errorList) {
                var match = Regex.Match(errorMsg, error.pattern, error.options);
                if (match.Success) {
                    return Regex.Replace(match.Value, error.pattern, error.tip);
                }
            }

            return null;
        }

        /// <summary>
        /// The main-file line regex is tried before the general one. After a match, a fixed-length
        /// prefix is dropped (21 characters for the first regex, 5 for the second) and the rest is
        /// parsed. The method returns -1 when neither regex matches or the remaining text is not an
        /// integer.
        /// </summary>
        private int CheckMicroPythonErrorLine(string errorMsg) {
            var match = Regex.Match(errorMsg, MicroPythonError.mainLineRegex.pattern, MicroPythonError.mainLineRegex.options);
            if (match.Success) {
                string value = match.Value;
                if (int.TryParse(value.Substring(21), out int line)) {
                    return line;
                }
            }

            match = Regex.Match(errorMsg, MicroPythonError.lineRegex.pattern, MicroPythonError.lineRegex.options);
            if (match.Success) {
                var value = match.Value;
                if (int.TryParse(value.Substring(5), out int line)) {
                    return line;
                }
            } 

            return -1;
        }
    
        /// <summary>
        /// This is attached to onCppRuntimeErrorEvent only while the run queue started after a
        /// successful server download is active. A blank description is ignored and changes no
        /// state.
        /// </summary>
        private void OnCppRunError(string desc, string tip) { 
          if (string.IsNullOrWhiteSpace(desc)) return;

          _receivedBoardError = true;
          var asb = QueryCachedCommitAnswerParamBuilder(true);
          Debug.Log("[46013] 运行发生错误");
          JsonData errorInfo = new JsonData() {
              ["step"] = "result",
              ["detail"] = desc
          };
          asb.SetIsRight(0);
          asb.SetErrorInfo(errorInfo.ToJson());
          asb.SetRunErrorType(EventBuilder.RunCodeErrorType.notErrorReg);
          asb.SetCommitEventType(EventBuilder.EventType.AutoSave);
          asb.SetSaveType(1);
          TryCommitCurrentQuestionAnswer(asb, true);
          // Both the plain error popup and the runtime-error popup are shown, with the tip passed
          // only to the second one.
          ShowErrorPopup(desc);
          if (_questionTemplate != null) {
            _questionTemplate.WrongTimes++;
          }
          
          ShowRuntimeErrorPop(desc, tip);
        }

        private async void HandlePopupShow(UIPopup popup, bool show) {
            // The IDE loses focus while a popup is open and gets it back when the popup closes.
            SetIdeFocused(!show);
        }
        
        protected override void HandleAudioStopped(string audioName) {
        }

        void ShowErrorPopup(string error) {
            // Nothing is shown once the page is closing or when the text is empty. The error text
            // is passed both as the body element and as the last window argument, alongside the
            // "TransferError" key.
            if (_closing) return;
            if (!string.IsNullOrEmpty(error)) {
                List<MixElement> mixElements = new List<MixElement>();
                mixElements.Add(new MixElementTxt(EImgTxtElementType.Txt, 0, error, fSize: 26, lineSpacing: 5));
                Facade.ShowWindowAsync("PopupTextView.Common", new object[] { mixElements, "提示", "确 定", "TransferError", error }, true);
            }
        }
        
        #endregion

        private void OnClickMask() {
            _mask.visible = false;
            Facade.SendNotificationImmediately("EVT_HIDE_PROMPT_VIEW");
        }

        public async void OnPromptWindowsShown(WindowPrompt window, bool visible) {
            // The mask follows the prompt window's visibility. The window view stays hidden until
            // the awaited web-view capture completes, and capture ends when the window is hidden.
            _mask.visible = visible;
            if (visible) {
                window.WindowView.visible = false;
                await UIUtil.BeginCaptureWebView(window, true, true);
                window.WindowView.visible = true;
            } else {
                UIUtil.EndCaptureWebView(window);
            }
        }

        private async void OnFontSizePopupShown() {
            HotLog.LogTrack(TAG, "OnFontSizePopupShown");
          // update display state
          if(_appProxy != null && _appProxy.Status == AppStatus.InIDE) {
            _settingsWidget.visible = false;
            await UIUtil.BeginCaptureWebView(1, true, true);
            _settingsWidget.visible = true;
            _isDiyKeyboard = _appProxy.GetKeyboardPlayerPref(1) == 1;
            _KeyboardRadioCtl.selectedIndex = _isDiyKeyboard ? 1 : 0;
          }
        }

        private void OnFontSizePopupClosed() {
            if (_closing) return;
            HotLog.LogTrack(TAG, "OnFontSizePopupClosed");
          // This ends capture 1, which OnFontSizePopupShown began. It is skipped once the page is
          // closing.
          UIUtil.EndCaptureWebView(1);
        }

        public void HandlePromptCount(TipCount tipCnt) { 
            GButton btn_tip = _titleBar.GetChild("btn_tip").asButton;
            Controller c1 = btn_tip.GetController("state");
            Controller c2 = btn_tip.GetController("redpoint");
            // A total of zero selects the "none" state. OnClickBtnShowPromptTip treats that state
            // as having no tips.
            if (tipCnt.total == 0) {
              c1.SetSelectedPage("none");
            } else {
              c1.SetSelectedPage(_promptTipsVisible ? "open" : "close");
            }
            // The red point and count appear only for a positive unread count. When hidden, the
            // old number text is not changed.
            if (tipCnt.unReaded <= 0) {
              c2.SetSelectedPage("false");
            } else {
              c2.SetSelectedPage("true");
              btn_tip.GetChild("num").asTextField.text = tipCnt.unReaded.ToString();
            }
        }
        
        private void OnClickBtnShowPromptTip() {
            Controller c1 = _btnShowTip.GetController("state");
            // In the "none" state only a hint is shown. Otherwise the click toggles
            // _promptTipsVisible and sets the button state and the tips list visibility to match
            // it.
            if (c1.selectedPage == "none") {
              Facade.ShowHint("暂时还没有提示");
            } else {
              _promptTipsVisible = !_promptTipsVisible;
              c1.SetSelectedPage(_promptTipsVisible ? "open" : "close");
              _classViewController.PromptTipsView.TipsList.visible = _promptTipsVisible;
            }
        }

        private void HandleShowHint() {
        }

        private void HandleJsErrorLog(string error) {
            Debug.LogError("HandWareHandleJsErrorLog: " + error);
            // JavaScript errors are logged locally and also sent as a "u3d_js_web_error" tracking
            // event.
            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_js_web_error", error));
        }
    }
}

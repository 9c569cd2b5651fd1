/*
 * Handles the Python IDE screen's hardware download, run-error reporting, theme and keyboard
 * settings, and tip and popup state. A download first auto-saves and checks the code. On the
 * Dravilix board it then runs a chained task queue: keyword check, wait, reset, byte transfer and
 * MCU reset wait. On other boards it copies MicroPython files to the board and starts a REPL run.
 * Board output builds up in receiveMsg through ReceiveHandler, and OnMicroPythonError later parses
 * it into terminal entries and answer commits. _downloading, _replIdle, _boardErrorStr and
 * _runOutputInfo are shared between these paths and reset at the start of each download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using FairyGUI;
using Dravilix.Morton3D.Player;
using LitJson;
using Newtonsoft.Json;
using Scripts.Application;
using ScratchIDE.Proxy;
using SensorsAnalyticsSDK;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using DG.Tweening;
using Scripts.Hotfix.Hardware;

namespace Scripts.Hotfix
{
    public partial class PythonMortonViewController : ScratchMortonViewController
    {
        /// <summary>
        /// Picks the exit action from the start info, defaulting to BackFromQuestion. Free creation
        /// is checked first, so if both isFreeCreation and isEditHomework are set,
        /// BackFromFreeCreation wins. Any non-PythonCourseStartInfo first argument keeps the
        /// default.
        /// </summary>
        protected override void InitIde(object[] args)
        {
            _lastExitAction = ScratchViewController.ScratchExitAction.BackFromQuestion;
            if (args.Length != 0 && args[0] is PythonCourseStartInfo)
            {
                PythonCourseStartInfo csi = args[0] as PythonCourseStartInfo;
                if (csi != null && csi.isFreeCreation)
                {
                    _lastExitAction = ScratchViewController.ScratchExitAction.BackFromFreeCreation;
                }
                else if (csi != null && csi.isEditHomework)
                {
                    _lastExitAction = ScratchViewController.ScratchExitAction.BackFromViewHomework;
                }
            }
        }

        /// <summary>
        /// Flips the theme, stores it as 1 or 0 under "PythonTheme" so it survives restarts, and
        /// gives the button the label of the other theme before applying the new one with webview
        /// capture.
        /// </summary>
        private async void OnClickTheme()
        {
            _isDarkTheme = !_isDarkTheme;
            PlayerPrefs.SetInt("PythonTheme", _isDarkTheme ? 1 : 0);
            PlayerPrefs.Save();
            _btnTheme.title = _isDarkTheme ? "浅色外观" : "深色外观";
            await SetTheme(_isDarkTheme,
                true);
        }

        /// <summary>
        /// Radio index 1 means the custom keyboard. The index is persisted through the app proxy
        /// and the bool is broadcast so other views can switch keyboard type.
        /// </summary>
        private async void OnClickUseDiyKeyboard()
        {
            int selectIndex = _KeyboardRadioCtl.selectedIndex;
            _isDiyKeyboard = selectIndex == 1;
            _appProxy.SetKeyboardPlayerPref(selectIndex);
            Facade.SendNotification("EVT_UPDATE_KEYBOARD_TYPE", _isDiyKeyboard);
        }
        /// <summary>
        /// Kills any running UI tween by its stored id before restyling. The finally block always
        /// resets the id to -1, even if the keyboard or webview step throws, so a stale id is never
        /// killed later.
        /// </summary>
        private async FSTask SetTheme(bool isDark = false, bool captureWebview = false)
        {
            int s = _uiTweenId;
            try
            {
                if (s >= 0)
                {
                    DOTween.Kill(s);
                }

                await SetKeyboardStrategy(true);
                _quickInput.UpdateSettingBtnTheme();
                await SetWebViewTheme(isDark, 1, captureWebview);
            }
            finally
            {
                _uiTweenId = -1;
            }
        }

        /// <summary>
        /// The "gray" controller is inverted: page "false" means the button is usable and "true"
        /// means it is greyed out.
        /// </summary>
        public bool CompleteButtonEnabled
        {
            get => _btnComplete.GetController("gray").selectedPage == "false";
            set => _btnComplete.GetController("gray").SetSelectedPage(value ? "false" : "true");
        }

        /// <summary>
        /// Same inverted "gray" mapping as CompleteButtonEnabled. Setting it also greys the
        /// quick-input bar when the button is disabled, which keeps the two in step.
        /// </summary>
        public bool DownloadButtonEnabled
        {
            get => _btnDownload.GetController("gray").selectedPage == "false";
            set
            {
                _btnDownload.GetController("gray").SetSelectedPage(value ? "false" : "true");
                _quickInput.UpdateGrayState(!value);
            }
        }

        /// <summary>
        /// In free-creation debug mode the button acts as back. Otherwise it does nothing unless
        /// codeRunMode is DOWNLOAD, and _saving blocks a second submit while one is in progress.
        /// </summary>
        protected override async void OnClickBtnComplete()
        {
            if (_isFreeCreation && _courseProxy.IsDebug)
            {
                OnFreeClickBack();
                return;
            }

            HotLog.LogTrack(TAG, $"OnClickBtnComplete _saving is :{_saving}");

            if (_saving) return;

            try
            {
                if (_courseStartInfo.codeRunMode == PythonCodeRunMode.DOWNLOAD)
                {
                    // Outside homework, a greyed complete button means no download has happened
                    // yet, so the user is told to download first.
                    if (!CompleteButtonEnabled && !_courseStartInfo.isHomework)
                    {
                        Facade.ShowHint("请先下载代码到主控板");
                    }
                    else
                    {
                        if (_isEditHomework)
                        {
                            // A false result from the view-homework submit aborts the whole
                            // completion.
                            if (!await HandleViewHomeworkSubmit()) return;
                        }
                        else if (_courseStartInfo.isHomework && !IsExamPaper())
                        {
                            string codes = await GetEditorString();

                            // With no saved draft, unchanged code cannot be submitted. Once a
                            // draft URL exists, submitting unchanged code is allowed.
                            if (string.IsNullOrEmpty(_courseStartInfo.draftUrl) && codes == _originCodes)
                            {
                                Facade.ShowHint("编辑过代码才能提交");
                                return;
                            }

                            // On the first completion attempt under a force-run template, the user
                            // is prompted and a download starts instead. Because the counter is
                            // set to 1 here, the next click goes on to submit.
                            if ((_questionTemplate as CustomQuestionTemplate)?.BeforeCommitForceRun == true &&
                                _clickDownloadCount < 1)
                            {
                                await UIModule.MsgBox("提示", "下载一下看看项目效果吧~", MsgBoxType.Normal, "立即下载");
                                _courseProxy?.LearningProxy?.TrackRunCodeTipShow();
                                _clickDownloadCount = 1;

                                OnClickDownload();
                                return;
                            }
                        }

                        //notice:在此步骤已经设置过一次参数，后续应避免重新生成building对象
                        ClearCachedAnswerParamBuilder();
                        // The cached builder is cleared and rebuilt so this commit carries the
                        // homework save type and the snapshot event, not values left by an earlier
                        // auto-save.
                        var aspBuilder1 = QueryCachedCommitAnswerParamBuilder(true);
                        aspBuilder1.SetSaveType(HOMEWORK_SAVE);
                        aspBuilder1.SetCommitEventType(EventBuilder.EventType.SnapShot); //commit的时候update一下

                        if (!_isFreeCreation)
                        {
                            base.OnClickBtnComplete();
                        }
                        else
                        {
                            FreeCreationUpLoadAsync("PUBLISHED", true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Clears _saving so a thrown error does not leave the button permanently blocked.
                _saving = false;
                Debug.LogErrorFormat("PythonMortonViewControllerOnClickBtnComplete exception:{0}",
                    e.ToString());
            }
        }

        /// <summary>
        /// Blank descriptions are ignored. Otherwise the board error flag is set before the result
        /// is handled and the error popup is shown.
        /// </summary>
        private void OnRunError(string desc, string tip)
        {
            if (string.IsNullOrWhiteSpace(desc)) return;

            _receivedBoardError = true;
            HandleHardwareResult(0, tip, "result");
            ShowRuntimeErrorPop(desc, tip);
        }

        /// <summary>
        /// Stops any running compile queue first. If the hardware tip popup is not open it is
        /// opened with the style; if it is already open, the same fields go out as a notification
        /// so the open popup restyles in place.
        /// </summary>
        public async void ShowRuntimeErrorPop(string desc, string tip = "")
        {
            if (onlineCompileTaskQuene is not null)
            {
                onlineCompileTaskQuene.Stop();
            }

            GComponent view = Facade.GetView("PopupHardwareCompileTip.Hardware");
            if (view == null)
            {
                int style = string.IsNullOrWhiteSpace(tip)
                            ? 3
                            : 4; //- 1: 正在编译...; 2:编译失败弹窗; 3:执行失败弹窗; 4:执行失败弹窗; 5:下载成功弹窗;
                int r = await Facade.ShowWindowAsync("PopupHardwareCompileTip.Hardware",
                    new object[] { style, desc, "硬件运行报错", tip }, true);
            }
            else
            {
                JsonData data = new JsonData();
                data["style"] = string.IsNullOrWhiteSpace(tip) ? 3 : 4;
                data["desc"] = desc;
                data["title"] = "硬件运行报错";
                data["tip"] = tip;
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", data);
            }
        }

        /// <summary>
        /// The click is tracked before the guards, so ignored clicks (closing, already downloading,
        /// not connected) are still recorded.
        /// </summary>
        public async void OnClickDownload()
        {
            HotLog.LogTrack(TAG, $"OnClickDownload");

            _courseProxy.LearningProxy.TrackHardwareDownloadClickEvent(_courseStartInfo.matchBoard,
                _courseStartInfo.minVersion, "local", "connect_client");
            if (_closing || _downloading) return;

            if (HardwareManager.Instance.HardwareStatus != HardwareStatusEnum.Connected)
            {
                Facade.ShowHint("设备未连接，请先连接设备");
                return;
            }

            // When Electricity equals 3 the download never goes ahead. Button result 1 just
            // returns; any other result opens the battery guide video for the matched board.
            if (HardwareManager.Instance.Electricity == 3)
            {
                int ret = await Facade.ShowWindowAsync("PopupHardwareMsgBox.Hardware",
                    new object[]
                    {
                        "低电量提示",
                        "当前主控板电量不足，下载后可能无法运行代码的完整效果，请及时充电",
                        "知道了",
                        "充电说明" }, true);

                if (ret == 1)
                {
                    return;
                }
                else
                {
                    Facade.ShowWindowAsync("PopupBatteryGuide.Hardware",
                        new object[] { HardwareManager.Instance.GetBatteryVideo(_courseStartInfo.matchBoard) }, true);
                    return;
                }
            }

            // The cached builder is rebuilt as an auto-save before saving, so the save and any
            // error commit below use the AutoSave event type.
            ClearCachedAnswerParamBuilder();
            var asb = QueryCachedCommitAnswerParamBuilder(true);
            asb.SetSaveType(AUTO_SAVE)
               .SetCommitEventType(EventBuilder.EventType.AutoSave);
            await SaveAsync(false, "AutoSave", true);

            // Per-run state is reset here. Errors, terminal lines and output from the last run do
            // not carry into this one, and _boardErrorStr starts empty for OnMicroPythonError.
            _boardErrorStr = string.Empty;
            _runOutputInfo.Clear();
            _terminalOutputList.numItems = 0;
            _outputSB.Clear();
            _replIdle = false;
            _receivedBoardError = false;
            _clickDownloadCount++;
            RunSuccessTimes++;
            _downloadSuccess = false;
            _downloadSuccessTimer = 0;
            try
            {
                _downloading = true;

                string codes = await SaveEditingFile(true);

                // Empty code is committed as a wrong answer with step "regex" and error code 5001.
                // The flags are restored by hand before returning, and the finally block sets them
                // again.
                if (string.IsNullOrEmpty(codes))
                {
                    string errorInfo = "代码长度为0";
                    JsonData errorInfoJson = new JsonData { ["step"] = "regex", ["detail"] = errorInfo };
                    var asb1 = QueryCachedCommitAnswerParamBuilder(true);
                    asb1.SetIsRight(0).SetErrorInfo(errorInfoJson.ToJson());
                    asb1.SetRunErrorType(EventBuilder.RunCodeErrorType.errorReg);
                    TryCommitCurrentQuestionAnswer(asb1, true);
                    Facade.ShowHint(errorInfo);
                    _replIdle = true;
                    _downloading = false;
                    HardwareManager.Instance.SetError(5001, errorInfo, _courseStartInfo.matchBoard, "python");
                    return;
                }

                // When the check fails, only the wrong-answer count goes up. Any user-facing
                // message comes from CheckCodes itself.
                bool isValid = CheckCodes(_isFreeCreation, codes);
                Debug.LogFormat("codes is valid : {0}", isValid);
                if (!isValid)
                {
                    if (_questionTemplate != null)
                    {
                        _questionTemplate.WrongTimes++;
                    }

                    _downloading = false;
                    _replIdle = true;
                    return;
                }

                // The Dravilix board takes the task-queue path. Any previous run queue is stopped
                // and dropped first so its runtime-error subscription does not overlap the new
                // run.
                if (_courseStartInfo.matchBoard == DravilixAI.BOARD_INFO.BoardName)
                {
                    if (cppRunTaskQuene != null)
                    {
                        cppRunTaskQuene.Stop();
                        cppRunTaskQuene = null;
                    }

                    codes = AssembleCodes(codes, true);
                    string md5 = UtilityHelper.GetMD5(codes);
                    Debug.LogFormat("[dl]传输的md5：{0}", md5);
                    byte[] codesBuffer = Encoding.UTF8.GetBytes(codes);
                    // The limit is measured in UTF-8 bytes, not characters. For example, 25,000
                    // three-byte characters give 75,000 bytes, which is over 65,536 and is
                    // rejected with code 5002.
                    if (codesBuffer.Length > 65536)
                    {
                        string errorInfo = "代码大小超出限制";
                        JsonData errorInfoJson = new JsonData { ["step"] = "codeSize", ["detail"] = errorInfo };
                        var asb1 = QueryCachedCommitAnswerParamBuilder(true);
                        asb1.SetIsRight(0).SetErrorInfo(errorInfoJson.ToJson());
                        asb1.SetRunErrorType(EventBuilder.RunCodeErrorType.notErrorReg);
                        TryCommitCurrentQuestionAnswer(asb1, true);
                        Facade.ShowHint(errorInfo);
                        _replIdle = true;
                        _downloading = false;
                        HardwareManager.Instance.SetError(5002, errorInfo, _courseStartInfo.matchBoard, "codeSize");
                        return;
                    }

                    ShowCompileTipPop();

                    Debug.LogFormat("[dl]代码大小：{0}字节", codesBuffer.Length);
                    ChannelSensitiveWordTestTask task_0 = null;
                    // The progress callback reads task_0, so it is declared as null first and then
                    // assigned, letting the lambda capture the variable. Any error message from
                    // the check is also printed to the terminal.
                    task_0 = new ChannelSensitiveWordTestTask((int v) =>
                    {
                        JsonData d = new JsonData();
                        d["progress"] = v;
                        d["desc"] = "正在检测代码...";
                        d["tip"] = "说明：检测代码需要连接网络，请保持网络顺畅，完成前请勿操作硬件";
                        Facade.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", d);
                        if (task_0.isError)
                        {
                            PrintToTerminal(task_0.errMsg, true);
                        }
                    }); // 关键词检测
                    // The keyword check runs on curClipCodes, while the transfer task below is
                    // given the assembled codes.
                    task_0.SetInPinValue(curClipCodes);


                    ChannelWaitTask waitD2 = new ChannelWaitTask(0.5f);
                    ChannelResetModelTask task_1 = new ChannelResetModelTask((int v) =>
                    {
                        JsonData d = new JsonData();
                        d["progress"] = v;
                        d["desc"] = $"硬件正在初始化...";
                        // The tip text depends on whether the hardware is on a cable, because the
                        // expected reset time differs between the two connections.
                        d["tip"] = HardwareManager.Instance.IsUseCable
                                   ? "说明：下载过程硬件会初始化，预计需要10秒,出现重连是正常现象。"
                                   : "说明：下载过程硬件会初始化，预计需要5秒，完成前请勿操作硬件。";
                        Facade.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", d);
                    });
                    task_1.SetInPinValue(3);
                    ChannelTransferByteTask task_2 = null;
                    task_2 = new ChannelTransferByteTask((int v) =>
                    {
                        JsonData d = new JsonData();
                        d["progress"] = v;
                        d["desc"] = $"文件传输中...{v}%";
                        d["tip"] = task_2.GetTipStr();
                        VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", d);
                    }); // 传输
                    task_2.SetInPinValue(codes);
                    ChannelWaitRestMcuTask task_3 = new ChannelWaitRestMcuTask((int v) =>
                    {
                    }); // 等待硬件复位
                    task_3.SetInPinValue(_courseStartInfo.matchBoard);
                    // The queue runs its tasks in the order they are added below. The callback
                    // gets r = true only when the whole chain succeeds.
                    onlineCompileTaskQuene = new CannelTaskQuene((bool r, object o) =>
                    {
                        if (r) // 下载成功
                        {
                            Debug.Log("PythonMortonViewController文件传输完成");

                            JsonData data = new JsonData();
                            data["style"] = 5;
                            data["progress"] = 100;
                            data["desc"] = "代码下载成功！";
                            data["title"] = "下载成功";
                            VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", data);
                            HandleHardwareDownloadSuccess();
                            HardwareManager.Instance.HasDownloadSuccess = true;
                            _courseProxy?.LearningProxy?.ReportHardwareInfo("clickDownload", "pythonDownload",
                                HardwareManager.Instance.GetBoardShowName(_courseStartInfo.matchBoard),
                                HardwareManager.Instance.LastDownloadSuccessTimestamp);
                            _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(
                                HardwareManager.Instance.BoardTestOk,
                                HardwareManager.Instance.GetCurrentBoardVersion(), true,
                                HardwareManager.Instance.GetDownloadCostTime(), "server");
                            // OnRunError is subscribed only after a successful transfer, and the
                            // run queue's completion callback removes it, so runtime errors are
                            // handled only while the run lasts.
                            HardwareManager.Instance.onCppRuntimeErrorEvent += OnRunError;

                            ChannelRunTask runTask = new ChannelRunTask((int c) =>
                            {
                            });

                            cppRunTaskQuene = new CannelTaskQuene((bool r1, object o1) =>
                            {
                                HardwareManager.Instance.onCppRuntimeErrorEvent -= OnRunError;
                            });
                            cppRunTaskQuene.AddTask(runTask);
                            cppRunTaskQuene.StartTask();
                        }
                        else
                        {
                            // On failure, the detail is "errCode_errMsg" taken from the queue's
                            // current task. The later SetRunErrorType(None) replaces the
                            // notErrorReg set in this chain.
                            var asb1 = QueryCachedCommitAnswerParamBuilder(true);
                            asb1.SetIsRight(0)
                                .SetSaveType(AUTO_SAVE)
                                .SetRunErrorType(EventBuilder.RunCodeErrorType.notErrorReg)
                                .SetCommitEventType(EventBuilder.EventType.AutoSave);
                            JsonData errorInfo = new JsonData
                            {
                                ["step"] = "download",
                                ["detail"] = string.Format("{0}_{1}", onlineCompileTaskQuene.GetCurrentTask().errCode,
                                    onlineCompileTaskQuene.GetCurrentTask().errMsg)
                            };
                            // A failure that lands on the keyword check task is also tracked on
                            // its own.
                            if (onlineCompileTaskQuene.GetCurrentTask() is ChannelSensitiveWordTestTask)
                            {
                                // 误判为关键词
                                _courseProxy?.LearningProxy?.TrackSensitiveWordError();
                            }

                            asb1.SetErrorInfo(errorInfo.ToJson());
                            asb1.SetRunErrorType(EventBuilder.RunCodeErrorType.None);
                            TryCommitCurrentQuestionAnswer(asb1, true);
                            if (_questionTemplate != null)
                            {
                                _questionTemplate.WrongTimes++;
                            }

                            // The queue's cost time is scaled by 1000 and cut to an int before it
                            // is tracked.
                            _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(
                                HardwareManager.Instance.BoardTestOk,
                                HardwareManager.Instance.GetCurrentBoardVersion(), false,
                                (int)(onlineCompileTaskQuene.GetCostTime() * 1000), "server");
                        }
                    });
                    onlineCompileTaskQuene.AddTask(task_0);
                    onlineCompileTaskQuene.AddTask(waitD2);
                    onlineCompileTaskQuene.AddTask(task_1);
                    onlineCompileTaskQuene.AddTask(task_2);
                    onlineCompileTaskQuene.AddTask(task_3);
                    onlineCompileTaskQuene.StartTask();
                }
                else
                {
                    // The non-Dravilix path sends a file list to the board. The main code is
                    // Base64-encoded from its UTF-8 bytes, and its byte length is passed with it.
                    codes = AssembleCodes(codes);

                    //转base64,暂时没有特殊字符无需二次转义
                    byte[] mainBytes = Encoding.UTF8.GetBytes(codes);
                    string mainBase64 = Convert.ToBase64String(mainBytes);

                    string prefileDirPath = GetCacheDirectoryPath() + "/prefile";
                    // The prefiles from the cache directory come first, with a flag set when the
                    // connected board is AlphaPiOneS. Then comes the exception helper file, and
                    // main goes last.
                    List<IMicroPythonFileInfo> downloadFiles = CopyPrefilesToBoard(prefileDirPath,
                        HardwareManager.Instance.BoardName == AlphaPiOneS.BOARD_INFO.BoardName);
                    downloadFiles.Add(Base64ExceptionHT.ExceptionBase64HtFile);

                    HardwarePythonFileInfo main = new HardwarePythonFileInfo("main", "py", mainBase64,
                        mainBytes.Length, null, true);
                    downloadFiles.Add(main);

                    await HardwareManager.Instance.DownloadFile(downloadFiles, 1);

                    _courseProxy?.LearningProxy?.ReportHardwareInfo("clickDownload", "pythonDownload",
                        HardwareManager.Instance.GetBoardShowName(_courseStartInfo.matchBoard),
                        HardwareManager.Instance.LastDownloadSuccessTimestamp);

                    // If the view started closing during the await, the download stays but the
                    // code is not run. When it does run, board output goes to ReceiveHandler.
                    if (!_closing)
                    {
                        await HardwareManager.Instance.RunPython(true, ReceiveHandler);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("OnClickDownload exception {0}, {1}", e.ToString(), e.StackTrace);
            }
            finally
            {
                // Both flags are always restored, on success, early return or exception, so a new
                // download can start and the REPL counts as idle.
                _downloading = false;
                _replIdle = true;
            }
        }

        /// <summary>
        /// Appends raw REPL output under a lock on this, because OnMicroPythonError takes from the
        /// same buffer.
        /// </summary>
        private void ReceiveHandler(string recv)
        {
            Debug.LogFormat("devlog--- repl recv: {0}", recv);
            lock (this)
            {
                receiveMsg += recv;
            }
        }

        /// <summary>
        /// Only text up to the last "&gt;&gt;&gt;" is processed, and anything after it stays
        /// buffered for the next call. For example, "a&gt;&gt;&gt;b&gt;&gt;&gt;c" gives
        /// "a&gt;&gt;&gt;b" to parse and leaves "c". Each piece between prompts is then classified
        /// as an encoded exception, a plain error, or normal output that is ignored.
        /// </summary>
        private void OnMicroPythonError()
        {
            /// 现在代码的结束特征“>>>”由串口发送子线程检测到时会在子线程将“>>>”连着的完整string，否则消息将会压缩拼接直到遇到“>>>”
            string receiveFinish = null;
            lock (this)
            {
                if (!string.IsNullOrWhiteSpace(receiveMsg) && receiveMsg.Contains(">>>"))
                {
                    int index = receiveMsg.LastIndexOf(">>>", StringComparison.Ordinal);
                    receiveFinish = receiveMsg.Substring(0, index);
                    // Skips 3, the length of ">>>", so the prompt itself is not kept in the
                    // remainder.
                    receiveMsg = receiveMsg.Substring(index + 3);
                    Debug.LogFormat("devlog--- repl recv finish: {0}", receiveFinish);
                    Debug.LogFormat("devlog--- repl recv remain: {0}", receiveMsg);
                }
            }

            if (!string.IsNullOrWhiteSpace(receiveFinish))
            {
                string[] receiveSplits = Regex.Split(receiveFinish, ">>>");
                foreach (string singleMsg in receiveSplits)
                {
                    OutputInfo outputInfo = null;
                    string msg = singleMsg;
                    
                    if (singleMsg.Contains("Base64ExceptionHT"))
                    {
                        // Adds 18, the length of "Base64ExceptionHT:", to get to the payload. The
                        // payload is cut at "EndException" when that marker follows.
                        int index = singleMsg.IndexOf("Base64ExceptionHT:", StringComparison.Ordinal);
                        msg = singleMsg.Substring(index + 18);
                        int index2 = msg.IndexOf("EndException", StringComparison.Ordinal);
                        if (index2 > 0)
                        {
                            msg = msg.Substring(0, index2);
                        }

                        // Line breaks and spaces are removed because the serial output wraps the
                        // Base64 text. A malformed block is logged and kept raw.
                        try
                        {
                            byte[] resultBytes = Convert.FromBase64String(
                                msg.Replace("\r", "")
                                   .Replace("\n", "")
                                   .Replace(" ", "")
                                   .Trim());
                            msg = Encoding.UTF8.GetString(resultBytes);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.Message);
                        }
                    }

                    // A decoded or plain message holding a "Base64Exception:" block is decoded
                    // again. It starts 16 characters after the marker and stops before any
                    // "MicroPython " banner. If decoding fails, the raw text is shown.
                    if (msg.Contains("Base64Exception"))
                    {
                        int index = msg.IndexOf("Base64Exception:", StringComparison.Ordinal);
                        string errorMsg = msg.Substring(index + 16);
                        int index2 = errorMsg.IndexOf("MicroPython ", StringComparison.Ordinal);
                        if (index2 > 0)
                        {
                            errorMsg = errorMsg.Substring(0, index2);
                        }

                        string result;
                        try
                        {
                            byte[] resultBytes = Convert.FromBase64String(
                                errorMsg.Replace("\r", "")
                                        .Replace("\n", "")
                                        .Trim());
                            result = Encoding.UTF8.GetString(resultBytes);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.Message);
                            result = errorMsg;
                        }
                        Debug.LogFormat("devlog--- error base64 {0} decode to {1}", errorMsg, result);
                        errorMsg = result;
                        outputInfo = new OutputInfo();
                        outputInfo.isError = true;

                        string desc = "错误：" + errorMsg + "\n";

                        int errorLine = CheckMicroPythonErrorLine(msg);
                        if (errorLine >= 0)
                        {
                            errorLine -= preLineCount;
                            if (errorLine > 0 && errorLine < codeLineCount + 1)
                            {
                                desc += "错误行数：" + errorLine.ToString() + "\n";
                            }
                            else
                            {
                                errorLine += preLineCount;
                                desc += "错误行数（预置代码）：" + errorLine.ToString() + "\n";
                            }
                        }
                        outputInfo.txt = desc;
                    }
                    else if (msg.Contains("Error"))
                    {
                        // For other errors, the text is trimmed to start at the first File " trace
                        // and to end before any "MicroPython " banner. It is mapped to a friendly
                        // message, and unmatched text falls back to CheckSystemError.
                        string temp = msg;
                        Debug.LogFormat("devlog--- repl recv error: {0}", msg);
                        int index = msg.IndexOf("File \"", StringComparison.Ordinal);
                        if (index > 0)
                        {
                            temp = temp.Substring(index);
                        }

                        index = temp.IndexOf("MicroPython ", StringComparison.Ordinal);
                        if (index > 0)
                        {
                            temp = temp.Substring(0, index);
                        }

                        string error = CheckMicroPythonError(temp);

                        outputInfo = new OutputInfo();
                        outputInfo.isError = true;
                        if (string.IsNullOrWhiteSpace(error))
                        {
                            outputInfo.txt = CheckSystemError(temp);
                        }
                        else
                        {
                            string desc = "错误：" + error + "\n";

                            int errorLine = CheckMicroPythonErrorLine(msg);
                            if (errorLine >= 0)
                            {
                                errorLine -= preLineCount;
                                if (errorLine > 0 && errorLine < codeLineCount + 1)
                                {
                                    desc += "错误行数：" + errorLine.ToString() + "\n";
                                }
                                else
                                {
                                    errorLine += preLineCount;
                                    desc += "错误行数（预置代码）：" + errorLine.ToString() + "\n";
                                }
                            }

                            outputInfo.txt = desc;
                        }
                    }

                    if (outputInfo != null)
                    {
                        HardwareManager.Instance.SetError(5002, msg, _courseStartInfo.matchBoard, "python");
                        // New errors go just before the last existing entry, so that last entry
                        // stays at the bottom of the list.
                        if (_runOutputInfo.Count > 0)
                            _runOutputInfo.Insert(_runOutputInfo.Count - 1, outputInfo);
                        else
                            _runOutputInfo.Add(outputInfo);
                        _terminalOutputList.numItems = _runOutputInfo.Count;
                        _terminalOutputList.scrollPane.ScrollBottom();
                        _receivedBoardError = true;
                        _boardErrorStr += outputInfo.txt;
                        _boardErrorStr += "\n";

                        if (_questionTemplate != null)
                        {
                            _questionTemplate.WrongTimes++;
                        }
                    }
                }

                // Keeps the newest 10,000 entries. For example, 10,005 entries lose their first 5.
                if (_runOutputInfo.Count > 10000)
                {
                    _runOutputInfo.RemoveRange(0, _runOutputInfo.Count - 10000);
                }

                var asb = QueryCachedCommitAnswerParamBuilder(true);

                // _boardErrorStr holds every error since the download started. Each batch with
                // errors commits a wrong auto-save answer and shows the full text in a popup.
                if (!string.IsNullOrEmpty(_boardErrorStr))
                {
                    Debug.Log("[46013] 运行发生错误");
                    JsonData errorInfo = new JsonData { ["step"] = "regex", ["detail"] = _boardErrorStr };
                    asb.SetErrorInfo(errorInfo.ToJson());
                    asb.SetIsRight(0);
                    asb.SetRunErrorType(EventBuilder.RunCodeErrorType.notErrorReg)
                        .SetCommitEventType(EventBuilder.EventType.AutoSave)
                        .SetSaveType(AUTO_SAVE);
                    TryCommitCurrentQuestionAnswer(asb, true);
                    ShowErrorPopup(_boardErrorStr);
                }
                else
                {
                    Debug.Log("[46013] 运行没有发生错误");
                }
            }
        }

        /// <summary>
        /// Patterns are tried in list order and the first match wins. Its matched text is rewritten
        /// with the tip as a Regex replacement, so the tip can use group references. Returns null
        /// when nothing matches.
        /// </summary>
        private string CheckMicroPythonError(string errorMsg)
        {
            foreach (var iter in MicroPythonError.errorList)
            {
                var match = Regex.Match(errorMsg, iter.pattern, iter.options);
                if (match.Success)
                {
                    return Regex.Replace(match.Value, iter.pattern, iter.tip);
                }
            }

            return null;
        }

        /// <summary>
        /// The main-file pattern is tried first, and its number is parsed after a fixed
        /// 21-character prefix. Otherwise the general line pattern is used, with a 5-character
        /// prefix. Returns -1 when neither matches or parsing fails.
        /// </summary>
        private int CheckMicroPythonErrorLine(string errorMsg)
        {
            var match = Regex.Match(errorMsg, MicroPythonError.mainLineRegex.pattern,
                MicroPythonError.mainLineRegex.options);
            if (match.Success)
            {
                string mainMatchValue = match.Value;
                if (int.TryParse(mainMatchValue.Substring(21), out var mainLine))
                {
                    return mainLine;
                }
            }

            match = Regex.Match(errorMsg, MicroPythonError.lineRegex.pattern, MicroPythonError.lineRegex.options);
            if (match.Success)
            {
                string matchValue = match.Value;
                if (int.TryParse(matchValue.Substring(5), out var line))
                {
                    return line;
                }
            }

            return -1;
        }

        /// <summary>
        /// The IDE loses focus while any popup is shown and gets it back when the popup hides.
        /// </summary>
        private async void HandlePopupShow(UIPopup popup, bool show)
        {
            SetIdeFocused(!show);
        }

        protected override void HandleAudioStopped(string audioName)
        {
        }

        /// <summary>
        /// Nothing is shown when the view is closing or the text is empty. The text goes into the
        /// popup both as a single text element and as a separate argument.
        /// </summary>
        private void ShowErrorPopup(string error)
        {
            if (_closing) return;
            if (!String.IsNullOrEmpty(error))
            {
                var content = new List<MixElement>();
                content.Add(new MixElementTxt(EImgTxtElementType.Txt, 0, error, 26, 5));
                Facade.ShowWindowAsync("PopupTextView.Common",
                    new object[] { content, "提示", "确 定", "TransferError", error }, true);
            }
        }

        /// <summary>
        /// Hides the mask and asks the prompt view to hide in the same step, so the two stay in
        /// step.
        /// </summary>
        private void OnClickMask()
        {
            _mask.visible = false;
            Facade.SendNotificationImmediately("EVT_HIDE_PROMPT_VIEW");
        }

        /// <summary>
        /// The mask follows the prompt window's visibility. When shown, the window stays hidden
        /// until the webview capture has finished, then appears. Hiding ends the capture for that
        /// window.
        /// </summary>
        public async void OnPromptWindowsShown(WindowPrompt window, bool visible)
        {
            _mask.visible = visible;
            if (visible)
            {
                window.WindowView.visible = false;
                await UIUtil.BeginCaptureWebView(window, true, true);
                window.WindowView.visible = true;
            }
            else
            {
                UIUtil.EndCaptureWebView(window);
            }
        }

        #region 自由创作设置面板

        /// <summary>
        /// Only acts while the app is in the IDE. The widget is hidden during capture id 1, which
        /// OnFontSizePopupClosed ends. The keyboard radio is then reloaded from the stored
        /// preference, defaulting to 1.
        /// </summary>
        private async void OnFontSizePopupShown()
        {
            HotLog.LogTrack(TAG, "OnFontSizePopupShown");
            if (_appProxy != null && _appProxy.Status == AppStatus.InIDE)
            {
                _settingsWidget.visible = false;
                await UIUtil.BeginCaptureWebView(1, true, true);
                _settingsWidget.visible = true;
                _isDiyKeyboard = _appProxy.GetKeyboardPlayerPref(1) == 1;
                _KeyboardRadioCtl.selectedIndex = _isDiyKeyboard ? 1 : 0;
            }
        }

        /// <summary>
        /// Skipped while closing. Otherwise it ends capture id 1, which OnFontSizePopupShown
        /// started.
        /// </summary>
        private void OnFontSizePopupClosed()
        {
            if (_closing) return;
            HotLog.LogTrack(TAG, "OnFontSizePopupClosed");
            UIUtil.EndCaptureWebView(1);
        }

        #endregion
        /// <summary>
        /// The state page is "none" when there are no tips at all; otherwise it reflects
        /// _promptTipsVisible. The red point shows the unread count only when it is positive.
        /// </summary>
        public void HandlePromptCount(TipCount tipCnt)
        {
            GButton btnTip = _titleBar.GetChild("btn_tip").asButton;
            Controller stateCtl = btnTip.GetController("state");
            Controller redPointCtl = btnTip.GetController("redpoint");
            if (tipCnt.total == 0)
            {
                stateCtl.SetSelectedPage("none");
            }
            else
            {
                stateCtl.SetSelectedPage(_promptTipsVisible ? "open" : "close");
            }

            if (tipCnt.unReaded <= 0)
            {
                redPointCtl.SetSelectedPage("false");
                return;
            }

            redPointCtl.SetSelectedPage("true");
            btnTip.GetChild("num").asTextField.text = tipCnt.unReaded.ToString();
        }

        /// <summary>
        /// The "none" state set by HandlePromptCount means no tips yet, so only a hint is shown.
        /// Otherwise the button state and the tips list visibility toggle together.
        /// </summary>
        private void OnClickBtnShowPromptTip()
        {
            Controller stateCtl = _btnShowTip.GetController("state");
            if (stateCtl.selectedPage == "none")
            {
                Facade.ShowHint("暂时还没有提示");
            }
            else
            {
                _promptTipsVisible = !_promptTipsVisible;
                stateCtl.SetSelectedPage(_promptTipsVisible ? "open" : "close");
                _classViewController.PromptTipsView.TipsList.visible = _promptTipsVisible;
            }
        }

        private void HandleShowHint()
        {
        }

        /// <summary>
        /// Logs the JavaScript error locally and sends it as a "u3d_js_web_error" track event
        /// through the app proxy.
        /// </summary>
        private void HandleJsErrorLog(string error)
        {
            Debug.LogError("HandWareHandleJsErrorLog: {0}" + error);
            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_js_web_error", error));
        }
    }
}

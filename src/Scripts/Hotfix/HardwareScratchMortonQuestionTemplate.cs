/*
 * Extends the 2D Scratch Morton question template with hardware support. Config setup adds a
 * staticBoardType flag, and EnterIDE wires the callbacks and delegates that the Scratch IDE
 * proxies use, then loads LoadingScene as its last step. Run notifications from the IDE update the
 * success and wrong counters, the error limit and the per-calculus learning records, with
 * waitRunningResult pairing a run start to its result. The wifi download delegate sets
 * _lastDownloadStartTime and returns a code id. The status delegate reads that time to track how
 * long a download took and raises success or failure notifications.
 */
using System;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Runtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using FSTask = VeryFS.Utilities.Async.FSTask;
using ScratchIDE.Proxy;
using Scripts.Application;
using Scripts.Hotfix.Hardware;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Hardware Scratch Morton 问题模板
    /// 继承自 Scratch2DMortonQuestionTemplate，添加硬件下载功能
    /// </summary>
    public class HardwareScratchMortonQuestionTemplate : Scratch2DMortonQuestionTemplate
    {
        /// <summary>
        /// Hides the base template's name with the new modifier; it is the log tag for the setup
        /// markers and is passed in the CMD_IDE_INITIALIZED parameters.
        /// </summary>
        public new const string TemplateName = "hardwareScratchDravilix";

        /// <summary>
        /// True when the config's staticBoardType array has at least one element; handed to the IDE
        /// through SetScratchMortonInfo.
        /// </summary>
        bool _staticBoardType = false;
        /// <summary>
        /// Millisecond timestamp written when a wifi download begins and subtracted from the
        /// current time whenever a result is tracked, e.g. a start of 1000 and a result at 4500
        /// give 3500 ms.
        /// </summary>
        private long _lastDownloadStartTime = 0;

        public HardwareScratchMortonQuestionTemplate(IConfig config)
            : base(config)
        {
        }

        protected override void InitCustomConfig(IConfig config)
        {
            // Base settings are read first; only the staticBoardType flag is added here.
            base.InitCustomConfig(config);
            if (config != null)
            {
                // A failure while reading the array leaves the flag false instead of escaping
                // config setup; with a null config the flag keeps its false default.
                try
                {
                    _staticBoardType = config.ReadArray("staticBoardType").Length > 0;
                }
                catch (Exception e)
                {
                    _staticBoardType = false;
                }
            }
        }

        public override StageElementAction CreateAction(Question q, IPlayer player, int errorCount)
        {
            // Keeps the question on the template before building the render action, whose element
            // name is the base name plus "Element".
            _question = q;
            
            return new CustomQuestionDefaultRenderAction(q, base.name + "Element", player, errorCount);
        }

        protected override void EnterIDE()
        {
            // Feedback triggered in an earlier session is discarded before the IDE is configured.
            triggeredFeedback.Clear();
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // The IDE calls this with a board name; it awaits the app proxy fetching and caching
            // dropdown options for that board.
            IDEProxy.FetchOnlineDropdownOptionsForBoard = async (boardName) =>
            {
                await appProxy.FetchAndCacheOnlineDropdownOptions(boardName);
            };
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as global::Scripts.Hotfix.Proxies.CourseProxy;

            var isNoUnitAppProxy = appProxy.GetLearningUnit() == null;
            // Without a learning unit the subject id is -1 and the unit and class ids are 0, so
            // GetLearningUnit() is not dereferenced; free creation also forces unit, chapter and
            // class to 0.
            ScratchIDEProxy.InitializeIDEData(isNoUnitAppProxy? -1 : appProxy.GetLearningSubjectId(), -1, _isFreeCreation || isNoUnitAppProxy ? 0 : appProxy.GetLearningUnit().unitId, _isFreeCreation ? 0 : this._courseProxy.CurChapterId, 
                -1, _isFreeCreation || isNoUnitAppProxy ? 0 : appProxy.GetLearningUnit().classId,
                _sb3Url, isBeta: false, _title, null, null, null,
                appProxy.UserId, -1, null, isPreview: false, null, _draftUrl);
            // Mode precedence: free creation gives AuthoringV1, editing or doing homework gives
            // TeacherNoteMode, anything else gives ClassMode; the run-start callback repeats the
            // same choice.
            if (this._isFreeCreation)
            {
                ScratchIDEProxy.SetIDEMode(ScratchIDEProxy.IDEMode.AuthoringV1, this.isTeacherEditorMode);
            }
            else if (this.editHomework)
            {
                ScratchIDEProxy.SetIDEMode(ScratchIDEProxy.IDEMode.TeacherNoteMode, this.isTeacherEditorMode);
            }
            else if (this.IsHomework)
            {
                ScratchIDEProxy.SetIDEMode(ScratchIDEProxy.IDEMode.TeacherNoteMode, this.isTeacherEditorMode);
            }
            else
            {
                ScratchIDEProxy.SetIDEMode(ScratchIDEProxy.IDEMode.ClassMode, this.isTeacherEditorMode);
            }
            ScratchIDEProxy.SetHost(WebAPI.Instance.strHost, WebAPI.Instance.AssetHost);
            // Both locals are captured by the listener callbacks: attemptCount holds
            // ClickStartCount from when Start was clicked, and wasWrongProcessed limits the
            // wrong-count update to once until the end callback clears it.
            var attemptCount = 0;
            var wasWrongProcessed = false;
            ScratchIDEProxy.RegisterListener(
                // 开始点击Start
                () =>
                {
                    // Snapshot that the end callback subtracts to get the attempt count.
                    attemptCount = ScratchIDEProxy.ClickStartCount;
                },
                null,
                null,
                null,
                (actionType, customParam) => { courseProxy?.TrackReportEvent(actionType, customParam); },
                () => -1f,
                null,
                // 运行结束后通知
                (notification) =>
                {
                    // Codes 0 and 1 share one path and differ only by the notification == 0 tests
                    // inside it; 0 is handled as a pass and 1 as a failed check.
                    switch (notification)
                    {
                        // 通关，闭环了
                        case 0:
                        case 1:
                            // Reports only when a run start (code 4) set waitRunningResult; the
                            // flag and the cached OSS URL are cleared afterwards so a later code
                            // does not report the same run again.
                            if(waitRunningResult)
                            {
                                // Falls back to the draft URL when no upload URL was recorded.
                                if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                                {
                                    OssHelper.LastOssURL = this.DraftUrl;
                                }
                                // Elapsed seconds are truncated to int; the board name is sent
                                // only in hardware mode, and "none" is used otherwise or when the
                                // board name delegate is missing or returns null.
                                _courseProxy.LearningProxy.TrackClassRunCodeFinish(this.IsHomework, 
                                    ScratchIDEProxy.GetErrorList(), notification == 0,
                                    OssHelper.LastOssURL, (int)(Time.realtimeSinceStartup - _waitRunningResultStartTime),
                                    ScratchIDE.Proxy.IDEProxy.IsHardwareMode ? (ScratchIDE.Proxy.IDEProxy.HardwareBoardName?.Invoke() ?? "none") : "none",
                                    HardwareManager.Instance.HardwareStatus == ScratchIDE.Proxy.HardwareStatusEnum.Online);
                                waitRunningResult = false;
                                OssHelper.LastOssURL = "";

                                if (notification == 0)
                                {
                                    this.SuccessTimes++;
                                }
                                else
                                {
                                    this.WrongTimes++;
                                }
                            }
                            // Only a failed check counts toward the error limit; feedback is
                            // re-armed while errors stay below _maxErrorCount, e.g. with a limit
                            // of 3 after the first and second failures but not the third.
                            if (notification == 1)
                            {
                                _currentErrorCount++;
                                if (_currentErrorCount < _maxErrorCount)
                                {
                                    feedbackLogic?.Init(false, null);
                                }

                                // 记录错误次数
                                if (_courseProxy.LearningProxy.CurrentCalculusId > 0 && !wasWrongProcessed)
                                {
                                    wasWrongProcessed = true;
                                    var info = _courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(_courseProxy.LearningProxy.ChapterId, _courseProxy.LearningProxy.CurrentCalculusId, "wrongCount");
                                    info.value++;
                                    _courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(_courseProxy.LearningProxy.ChapterId, _courseProxy.LearningProxy.CurrentCalculusId, "calcWrongCount").value = info.value;
                                }
                            }
                            // The question ends on a pass or once errors reach the limit: with a
                            // limit of 3, the third failure sets questionFinish and IDE_RESULT is
                            // sent with false.
                            bool questionFinish = notification == 0 || _currentErrorCount >= _maxErrorCount;
                            if (questionFinish)
                            {
                                // Finishing writes 1 to isRight and calcRightCount for the current
                                // chapter and calculus id.
                                if (_courseProxy.LearningProxy.CurrentCalculusId > 0)
                                {
                                    var correctInfo = _courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(
                                        _courseProxy.LearningProxy.ChapterId, _courseProxy.LearningProxy.CurrentCalculusId, "isRight");
                                    correctInfo.value = 1;
                                    _courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(
                                        _courseProxy.LearningProxy.ChapterId, _courseProxy.LearningProxy.CurrentCalculusId, "calcRightCount").value = 1;
                                }
                                VeryFacade.Instance.SendNotification("IDE_RESULT", notification == 0);
                            }
                            // Tracked for every 0 or 1 code, whether or not a run was being waited
                            // on.
                            WebAPI.Instance.TrackU3D(appProxy.BuildTrackU3DData("u3d_ide_check_pass", notification == 0));
                            waitRunningResult = false;
                            break;
                        case 4:
                            // A run start arms waitRunningResult so that the next 0, 1 or 5 code
                            // reports the run.
                            waitRunningResult = true;
                            _isIDERunning = true;
                            WebAPI.Instance.TrackU3D(appProxy.BuildTrackU3DData("u3d_ide_start_running", ""));
                            break;
                        case 5:
                            // Reported as unsuccessful and counted in WrongTimes, but unlike code
                            // 1 it leaves _currentErrorCount alone, so it cannot finish the
                            // question; the running flag is cleared either way.
                            if (waitRunningResult)
                            {
                                if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                                {
                                    OssHelper.LastOssURL = this.DraftUrl;
                                }
                                _courseProxy.LearningProxy.TrackClassRunCodeFinish(this.IsHomework, 
                                    ScratchIDEProxy.GetErrorList(), 
                                    false,
                                    OssHelper.LastOssURL, (int)(Time.realtimeSinceStartup - _waitRunningResultStartTime),
                                    ScratchIDE.Proxy.IDEProxy.IsHardwareMode ? (ScratchIDE.Proxy.IDEProxy.HardwareBoardName?.Invoke() ?? "none") : "none",
                                    HardwareManager.Instance.HardwareStatus == ScratchIDE.Proxy.HardwareStatusEnum.Online);
                                OssHelper.LastOssURL = "";
                                waitRunningResult = false;
                                this.WrongTimes++;
                            }
                            _isIDERunning = false;
                            break;
                        case 9:
                            VeryFacade.Instance.SendNotification("IDE_RESULT_WITHOUT_INCENTIVE", true);
                            break;
                        case 14:
                        case 15:
                            // Both codes reset the block idle timer to zero.
                            BlockNoDraggingDuration = 0f;
                            break;
                    }
                },
                async () =>
                {
                    // Opens the shared loading window only when it is not already showing, so it
                    // is not opened a second time.
                    if (!PopupLoadingMediator.IsVisible)
                        VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common");
                },
                // 请求开始运行
                async () =>
                {
                    // Run-start callback: hides the Morton popup, then tells the UI the IDE is
                    // initialized, using the same mode precedence as above.
                    VeryFacade.Instance.SendNotificationImmediately("EVT_HIDE_SCRATCH_MORTON_POPUP");

                    ScratchIDEProxy.IDEMode mode = ScratchIDEProxy.IDEMode.ClassMode;
                    if (_isFreeCreation)
                    {
                        mode = ScratchIDEProxy.IDEMode.AuthoringV1;
                    }
                    else if (this.IsHomework || this.editHomework)
                    {
                        mode = ScratchIDEProxy.IDEMode.TeacherNoteMode;
                    }
                    VeryFacade.Instance.SendNotification("CMD_IDE_INITIALIZED", new PopupScratch2DMorton.PopupScratch2DMortonParam(_needUpload, _title, 
                        mode, TemplateName, defaultCoverUrl, ""));
                    // The resets and timing below run only after the current frame has ended,
                    // which is after the initialization notification was sent.
                    await new WaitForEndOfFrame().AsTask();
                    this.feedbackLogic.Reset();
                    this.triggeredFeedback.Clear();
                    // The error count restarts at zero on each load, so the error limit counts
                    // from this point.
                    this._currentErrorCount = 0;
                    // EnterTime marks when the question became usable, and LoadFinish is set
                    // together with it.
                    EnterTime = Time.realtimeSinceStartup;
                    LoadFinish = true;
                    VeryFacade.Instance.SendNotification("TECH_KEY_ENTER");
                    VeryFacade.Instance.SendNotification("EVT_HIDE_POPUP_LOADING");

                    this.OnQuestionViewAppear();
                },
                // 发送loading条信息
                (tip, progress) =>
                {
                    // Loading text and progress are sent immediately rather than queued.
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", tip);
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", progress);
                },
                // 请求结束
                () =>
                {
                    // Allows one wrong-count update again for the next attempt cycle.
                    wasWrongProcessed = false;
                    // 记录尝试次数
                    if (_courseProxy.LearningProxy.CurrentCalculusId > 0)
                    {
                        // Attempts are Start clicks since the snapshot: a ClickStartCount of 5 now
                        // and 3 at Start records 2.
                        _courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(_courseProxy.LearningProxy.ChapterId, _courseProxy.LearningProxy.CurrentCalculusId, "attemptCount").value = ScratchIDEProxy.ClickStartCount - attemptCount;
                    }
                }
            );
            IDEProxy.FireEvent = (eventName, eventParams) =>
            {
                // IDE events go to the base template's static handler.
                Scratch2DMortonQuestionTemplate.HandleScratchFireEvent(eventName, eventParams);
            };
            // Numbered markers trace how far setup has got; each delegate assignment after this is
            // wrapped so that a thrown exception is logged with its stack trace and setup goes on.
            HotLog.LogTrack(TemplateName, "enter ide: 5");
            try
            {
                IDEProxy.GetHardwareOnlineInfo = () => appProxy.HardwareOnlineInfos;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("hwdebug--- set GetHardwareOnlineInfo has error {0}", e.StackTrace);
            }

            HotLog.LogTrack(TemplateName, "enter ide: 6");
            try
            {
                // Refreshes online status through the app proxy, then signals completion; the
                // callback takes no value and may be null.
                IDEProxy.UpdateHardwareOnlineInfo = async (callback) =>
                {
                    await appProxy.GetHardwareOnlineStatus();
                    callback?.Invoke();
                };
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("hwdebug--- set UpdateHardwareOnlineInfo has error {0}", e.StackTrace);
            }

            HotLog.LogTrack(TemplateName, "enter ide: 7");
            try
            {
                // Polls a download by code id. An unknown MAC skips all notifications and tracking
                // and just returns the status. Status 1 is reported as success, any other nonzero
                // status as failure, and 0 sends nothing but is still passed to the callback.
                IDEProxy.UpdateHardwareDownloadStatus = async (codeId, macAddress, callback) =>
                {
                    var downloadStatus = await appProxy.GetDownloadStatus(codeId);
                    var hardwareInfo = appProxy.GetHardwareInfoByMac(macAddress);
                    if (hardwareInfo == null)
                    {
                        UnityEngine.Debug.LogErrorFormat("hwdebug--- hardware info not found for mac address {0}", macAddress);
                        callback?.Invoke(downloadStatus);
                        return;
                    }
                    if (downloadStatus == 1)
                    {
                        VeryFacade.Instance.SendNotification(
                            "NOTIFY_HARDWARE_DOWNLOAD_SUCCESS",
                            new object[]{
                                new HardwareManager.DownloadTips(){
                                    ProcessText ="文件传输中...",
                                    SuccessTitle = "下载成功",
                                    SuccessPrompt = "代码下载成功！",
                                    FailTitle = "下载失败",
                                    FailPrompt ="文件下载失败"
                                },
                                "wifi"
                            });
                        // Marks that a download succeeded on the hardware manager, reports the
                        // wifi device info, and tracks the time elapsed since the download
                        // delegate set _lastDownloadStartTime.
                        HardwareManager.Instance.HasDownloadSuccess = true;
                        _courseProxy?.LearningProxy?.ReportHardwareInfoWifi("clickDownload", "scratchDownload", hardwareInfo);

                        _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(hardwareInfo.DeviceName, "", true, (int)(TimeUtil.GetTimestampMillisecond() - _lastDownloadStartTime), "local");
                    }
                    else if (downloadStatus != 0)
                    {
                        var _matchBoard = hardwareInfo.DeviceName;
                        _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(hardwareInfo.DeviceName, "", false, (int)(TimeUtil.GetTimestampMillisecond() - _lastDownloadStartTime), "local");

                        // Negative statuses show a service error message; positive ones name the
                        // board twice through GetBoardShowName and ask for its network to be
                        // checked.
                        VeryFacade.Instance.SendNotification(
                            "NOTIFY_HARDWARE_DOWNLOAD_FAIL",
                            new object[]{
                                new HardwareManager.DownloadTips(){
                                    ProcessText = "文件传输中...",
                                    SuccessTitle = "下载成功",
                                    SuccessPrompt = "代码下载成功！",
                                    FailTitle = downloadStatus < 0 ? "更新代码服务异常，请重试" : $"{HardwareManager.Instance.GetBoardShowName(_matchBoard)}下载代码失败，\n请检查{HardwareManager.Instance.GetBoardShowName(_matchBoard)}网络连接后重试",
                                    FailPrompt = downloadStatus < 0 ? "更新代码服务异常，请重试" : $"{HardwareManager.Instance.GetBoardShowName(_matchBoard)}下载代码失败，\n请检查{HardwareManager.Instance.GetBoardShowName(_matchBoard)}网络连接后重试"
                                },
                                "wifi"
                            });
                    }
                    // The callback gets the raw status whichever branch ran.
                    callback?.Invoke(downloadStatus);
                };
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("hwdebug--- set UpdateHardwareDownloadStatus has error {0}", e.StackTrace);
            }

            HotLog.LogTrack(TemplateName, "enter ide: 8");
            try
            {
                // Starts a wifi download: progress goes to 30 at once, to 60 when the transfer
                // step reports 1 and to 90 when it reports 2. codeId stays -1 when the MAC is
                // unknown.
                IDEProxy.DownloadPythonByWifi = async (pythonCode, macAddress, callback) =>
                {
                    var codeId = -1;
                        VeryFacade.Instance.SendNotificationImmediately("NOTIFY_HARDWARE_ACTION", new object[]
                        {
                        "NOTIFY_HARDWARE_START_DOWNLOAD",
                        "正在同步最新代码...",
                        30
                        });
                        // Start time that the status delegate later reads to compute elapsed
                        // milliseconds.
                        _lastDownloadStartTime = TimeUtil.GetTimestampMillisecond();
                        var hardwareInfo = appProxy.GetHardwareInfoByMac(macAddress);

                        if (hardwareInfo != null)
                        {
                            // Unit and question ids fall back to -1 when unavailable.
                            codeId = await _appProxy.TryDownloadCodeToHardware(courseProxy.LearningProxy?.UnitId ?? -1, 
                                courseProxy.CurQuestion?.id ?? -1, 
                                hardwareInfo.MacAddress, pythonCode, (i) =>
                            {
                                if (i == 1)
                                {
                                    VeryFacade.Instance.SendNotificationImmediately("NOTIFY_HARDWARE_UPDATE_DOWNLOAD_WIFI", new object[]
                                    {
                                        $"正在通知{HardwareManager.Instance.GetBoardShowName(hardwareInfo.DeviceName)}接收最新代码...",
                                        60
                                    });
                                }
                                else if (i == 2)
                                {
                                    VeryFacade.Instance.SendNotificationImmediately("NOTIFY_HARDWARE_UPDATE_DOWNLOAD_WIFI", new object[]
                                    {
                                        $"{HardwareManager.Instance.GetBoardShowName(hardwareInfo.DeviceName)}正在更新代码...",
                                        90
                                    });
                                }
                            }
                        );
                        }
                        else
                        {
                            UnityEngine.Debug.LogErrorFormat("hwdebug--- hardware info not found for mac address {0}", macAddress);
                        }
                        UnityEngine.Debug.LogFormat("hwdebug--- start download with code id {0}", codeId);
                    // A negative code id, including the -1 left when no hardware matched, is
                    // tracked as a failure under the device name or the default board name, and a
                    // student-network failure message is shown.
                    if(codeId < 0)
                    {
                        _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(hardwareInfo?.DeviceName ?? DravilixAI.BOARD_INFO.BoardName, "", false, (int)(TimeUtil.GetTimestampMillisecond() - _lastDownloadStartTime), "local");

                        VeryFacade.Instance.SendNotification(
                        "NOTIFY_HARDWARE_DOWNLOAD_FAIL",
                        new object[]{
                            new HardwareManager.DownloadTips(){
                                ProcessText ="文件传输中...",
                                SuccessTitle = "下载成功",
                                SuccessPrompt = "代码下载成功！",
                                FailTitle = "同步代码失败，请检查学生端网络后重试",
                                FailPrompt = "同步代码失败，请检查学生端网络后重试"
                            },
                            "wifi"
                        });
                    }

                    // The callback gets the code id whether the download started or failed.
                    callback?.Invoke(codeId);
                };
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("hwdebug--- set DownloadPythonByWifi has error {0}", e.StackTrace);
            }

            HotLog.LogTrack(TemplateName, "enter ide: 9");
            ScratchIDE.Proxy.IDEProxy.SensitiveWordCheck = async (pythonCode, callback) =>
            {
                // A false check result is tracked as a sensitive-word error before it is passed
                // on.
                var res = await appProxy.HardwareSensitiveWordCheck(pythonCode);
                if(!res)
                    _courseProxy?.LearningProxy?.TrackSensitiveWordError();
                callback?.Invoke(res);
            };

            ScratchIDE.Proxy.IDEProxy.HasShownFaceAgreement = () =>
            {
                // The face agreement flag is kept in the hardware cache under "FaceAgreement" and
                // reads as false when it was never set.
                return appProxy.HardwareCache.GetBool("FaceAgreement", false);
            };

            ScratchIDE.Proxy.IDEProxy.SetShownFaceArgeement = (agree) =>
            {
                appProxy.HardwareCache.SetBool("FaceAgreement", agree);
            };

            ScratchIDE.Proxy.IDEProxy.TrackHardwareCheckOnlineResultEvent = (isOnline, hasBind) => 
            { 
                _courseProxy?.LearningProxy?.TrackHardwareCheckOnlineResultEvent(isOnline, hasBind); 
            };
            // The IDE gets the shared AI proxies and starts with the video, camera intent and
            // recognition flags off and an empty TTS cache.
            ScratchIDE.Proxy.IDEProxy.AiDog = AIDogProxy.Instance;
            ScratchIDE.Proxy.IDEProxy.AiGesture = AiGestureProxy.Instance;
            ScratchIDE.Proxy.IDEProxy.IsConnectVideoActive = false;
            ScratchIDE.Proxy.IDEProxy.CameraIntentOpen = false;
            ScratchIDE.Proxy.IDEProxy.RecognizingIntent = false;
            AIDogProxy.Instance.ClearTtsCache();

            // Read-code options stay off in free creation or when no unit detail item exists.
            var showReadCode = false;
            var enableReadCode = false;
            if (_appProxy.GetLearningUnitDetailItem() != null && !_isFreeCreation)
            {
                showReadCode = _appProxy.GetLearningUnitDetailItem().showReadCode;
                enableReadCode = _appProxy.GetLearningUnitDetailItem().enableReadCode;
            }
            // Pushes the template's flags, including _staticBoardType and the read-code options,
            // into the IDE in one call.
            ScratchIDEProxy.SetScratchMortonInfo(_noStart, _noMoreBlock, _noParamEditor, _needUpload, _staticBoardType, _iDEFullScreen, _isAllowSubmitWithoutModify, _isOfficialIDE3, _autoSubmitScratch3, showReadCode, enableReadCode);
            // The scene load comes last, after every delegate and flag above has been set.
            SceneManager.LoadScene("LoadingScene");
        }
    }
}

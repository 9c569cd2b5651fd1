/*
 * Shows a Wi-Fi control board inside the code editor view and tracks it. It picks a board, fills
 * in the board card, and polls the app proxy for the board's online state and for download
 * progress. The constructor binds the FairyGUI children and runs a first status check. The owner
 * must then call Update every frame. Every five idle seconds, Update launches UpdateHardwareInfo,
 * which refreshes the online list and, while a download is pending, queries its status.
 * StartDownload gets a code id from the proxy, and later polls turn that id into success or
 * failure. Results go out through _connectionChanged, _onDownloadFinish, global notifications and
 * HardwareManager flags shared with other code.
 */
using System;
using Cysharp.Threading.Tasks;
using FairyGUI;
using ScratchIDE.Proxy;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    

    public class HardwareConnectWidgetWifi : HardwareConnectWidget
    {
        private ScratchViewController _parentController = null;

        private GComponent _connectWidget = null;

        private Controller _connectState;
        private Controller _isNarrow;
        private GComponent _connectedInfo;
        private GComponent _connectedInfoNarrow;
        private GTextField _downloadTime;
        private GTextField _downloadTimeNarrow;
        private GButton _btnTips;
        private GButton _btnTipsDownload;
        private GTextField _tipsTextField;
        private GTextField _tipsActField;
        private string _ideMode = "";

        private BlockStep _currentBlockStep;
        private BlockStep _lastBlockStep;
        /// <summary>
        /// Always reports true; nothing in this class reads battery data to decide it.
        /// </summary>
        public bool HasElectricity => true;
        private GComponent _boardInfo;

        private string _matchBoard;

        private bool _hasWaiting = false;
        private bool _showDisconnectToast = false;

        /// <summary>
        /// Owner callback that receives whether the board card is in its connected state, plus a
        /// code: 2 on online or download success, 5 when offline or when a download status is not
        /// success.
        /// </summary>
        private Action<bool, int> _connectionChanged;

        private CourseProxy _courseProxy;
        private AppProxy _appProxy;
        private string _currentTheme = "light";
        private Action<bool> _onDownloadFinish;
        private IHardwareOnlineInfo _currentOnlineInfo;
        /// <summary>
        /// Id returned by the proxy for the active download. It is 0 while the request is in
        /// flight, negative when the request failed, and positive ids are polled by
        /// UpdateHardwareInfo.
        /// </summary>
        private int _codeId;

        private float _lastUpdateTime = 0f; //上次更新Update时间
        /// <summary>
        /// Ensures only one UpdateHardwareInfo runs at a time. It is cleared at the start of a poll
        /// and set again in that poll's finally block.
        /// </summary>
        private bool _isIdle = true;
        /// <summary>
        /// Start of the current download in milliseconds. Tracked durations are now minus this
        /// value, cast to int.
        /// </summary>
        private long _lastDownloadStartTime = TimeUtil.GetTimestampMillisecond();
        /// <summary>
        /// Recomputed on every status update: true when any online-info entry is named _matchBoard.
        /// It selects the bind or set-network wording of the tips and is passed to the action
        /// popup.
        /// </summary>
        public bool _hasBind = false;
        /// <summary>
        /// True from StartDownload until a poll sees a final status, the request returns a negative
        /// id, or the board goes offline.
        /// </summary>
        private bool _isDownloading = false;

        public HardwareConnectWidgetWifi(ScratchViewController ideViewController, GComponent viewCom, string matchBoard,
            Action<bool, int> connectionChanged, Action<bool> OnDownloadFinish)
        {
            _parentController = ideViewController;
            _ideMode = "pythonDownload";
          
            _connectWidget = viewCom;
            _connectState = _connectWidget.GetController("connect");
            _isNarrow = _connectWidget.GetController("width");
            Debug.LogFormat("mingyu--- hardware widget wifi has width {0}", _connectWidget.width);
            // Widths above 350 use the wide layout (index 0). At a width of 320, the widget goes
            // narrow while the tips button, whose threshold is 300, stays wide.
            if (_connectWidget.width > 350)
            {
                _isNarrow.SetSelectedIndex(0);
            }
            else
            {
                _isNarrow.SetSelectedIndex(1);
            }

            _connectedInfo = _connectWidget.GetChild("boardStatus").asCom;
            _downloadTime = _connectedInfo.GetChild("downloadTime").asTextField;

            _connectedInfoNarrow = _connectWidget.GetChild("boardStatusNarrow").asCom;
            _downloadTimeNarrow = _connectedInfoNarrow.GetChild("downloadTime").asTextField;
            var controller = _connectedInfoNarrow.GetController("showInfo");
            controller.SetSelectedIndex(2);

            _btnTips = _connectWidget.GetChild("btnTips").asButton;
            _btnTips.GetController("width").SetSelectedIndex(_connectWidget.width > 300 ? 0 : 1);
            _btnTips.onClick.Set(OnClickTips);
            _tipsTextField = _btnTips.GetChild("title").asTextField;
            _tipsActField = _btnTips.GetChild("act").asTextField;
            _btnTipsDownload = _connectWidget.GetChild("btnTipsDownload").asButton;
            _btnTipsDownload.onClick.Set(OnClickTipsDownload);
            _boardInfo = _connectWidget.GetChild("boardInfo").asCom;
            
             _connectionChanged = connectionChanged;

            _matchBoard = matchBoard;

            // An unknown board name falls back to the default board name in BOARD_INFO, so the
            // ControlBoardBuilder lookups here and in later methods find an entry.
            if (!HardwareManager.Instance.ControlBoardBuilder.ContainsKey(_matchBoard))
            {
                Debug.LogWarningFormat("mingyu--- match board {0} unknown change to {1}", _matchBoard, Hardware.DravilixAI.BOARD_INFO.BoardName);
                _matchBoard = Hardware.DravilixAI.BOARD_INFO.BoardName;
            }

            var boardInfo = HardwareManager.Instance.ControlBoardBuilder[_matchBoard];
            _boardInfo.GetChildByPath("boardInfo.icon.icon").asLoader.url = HardwareManager.Instance.GetBoardIcon(_matchBoard);
            _boardInfo.GetChildByPath("boardInfo.icon").asCom.GetController("boardType").SetSelectedPage(HardwareManager.Instance.GetBoardTips(_matchBoard));
            _boardInfo.GetChildByPath("boardInfo.boardName").asTextField.text = boardInfo.ShowName;
            _courseProxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
            _appProxy = VeryFacade.Instance.RetrieveProxy(nameof(AppProxy)) as AppProxy;
            // Resets the shared success flag, so Update shows the placeholder download time until
            // this widget sees a new success.
            HardwareManager.Instance.HasDownloadSuccess = false;
            HardwareManager.Instance.StopConnect = true;
            // The first check passes fromInit, so tracking and connect reporting fire even if the
            // controllers already hold the matching index. _isDownloading is still false here, so
            // the finish callback assigned below is not needed yet.
            UpdateHardwareStatus(true);
            _onDownloadFinish = OnDownloadFinish;

        }

        /// <summary>
        /// Only detaches the owner callback. Polling, tracking and notifications go on as long as
        /// Update is still called.
        /// </summary>
        public void Dispose()
        {
            _connectionChanged = null;
        }

        private void OnClickHub()
        {
            VeryFacade.Instance.ShowWindowAsync("PopupHubPrompt.Hardware");
        }

        /// <summary>
        /// Stores the theme so SetBoardInfoState can reapply it to the nested board card after each
        /// state switch.
        /// </summary>
        public void SetTheme(string theme)
        {
            _currentTheme = theme;
            _connectWidget.GetController("theme").SetSelectedPage(theme);
            _btnTips.GetController("theme").SetSelectedPage(theme);
            _btnTipsDownload.GetController("theme").SetSelectedPage(theme);
            _connectedInfo.GetController("theme").SetSelectedPage(theme);
            _connectedInfoNarrow.GetController("theme").SetSelectedPage(theme);
            _connectedInfo.GetChild("battery").asCom.GetController("theme").SetSelectedPage(theme);
            _connectedInfoNarrow.GetChild("battery").asCom.GetController("theme").SetSelectedPage(theme);
            
            _boardInfo.GetController("theme").SetSelectedPage(theme);
            _boardInfo.GetChild("boardInfo").asCom.GetController("theme").SetSelectedPage(theme);
        }

        public void Update()
        {
            // The label mirrors shared HardwareManager state, so both layouts are rewritten every
            // frame rather than only when a download ends.
            if (HardwareManager.Instance.HasDownloadSuccess)
            {
                _downloadTime.text = string.Format("下载时间 {0:HH:mm}",
                    HardwareManager.Instance.LastDownloadSuccessTime);
                _downloadTimeNarrow.text = string.Format("下载时间 {0:HH:mm}",
                    HardwareManager.Instance.LastDownloadSuccessTime);
            }
            else
            {
                _downloadTime.text = "下载时间 --";
                _downloadTimeNarrow.text = "下载时间 --";
            }

            // Polls when more than five seconds have passed and no poll is running. For example,
            // if the last poll ended at 10.0 s, a frame at 15.2 s starts a new one. The task is
            // not awaited, so Update returns at once.
            var deltaBetweenCheckUpdate = Time.time - _lastUpdateTime;
            if (deltaBetweenCheckUpdate > 5f && _isIdle)
            {
                _lastUpdateTime = Time.time;
                UpdateHardwareInfo();
            }
        }

        private async FSTask UpdateHardwareInfo()
        {
            Debug.LogFormat("mingyu--- p real check update");
            _isIdle = false;
            try
            {
                // The refresh must complete before UpdateHardwareStatus reads HardwareOnlineInfos.
                // If the board went offline, that call clears _isDownloading and the status query
                // below is skipped.
                await _appProxy.GetHardwareOnlineStatus();
                UpdateHardwareStatus();
                Debug.LogFormat("mingyu--- in update has {0} with {1}", _isDownloading, _codeId);
                // Status 1 means success and 0 means still running. Any other value is a failure:
                // a negative value shows a service error text, a positive one a board network
                // text.
                if (_isDownloading && _codeId > 0)
                {
                    var result = await _appProxy.GetDownloadStatus(_codeId);
                    if (result == 1)
                    {
                        _isDownloading = false;
                        _connectWidget.GetController("tips").SetSelectedIndex(0);
                        // Reports whether the board card is currently in its connected state, as
                        // read from its state controller.
                        _connectionChanged?.Invoke(_boardInfo.GetController("state").selectedIndex == 1, 2);
                        HardwareManager.Instance.HasDownloadSuccess = true;
                        _courseProxy?.LearningProxy?.ReportHardwareInfoWifi("clickDownload", _ideMode,  _currentOnlineInfo);
                        _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(_matchBoard, "", true, (int)(TimeUtil.GetTimestampMillisecond()-_lastDownloadStartTime), "local");
                        VeryFacade.Instance.SendNotification("NOTIFY_HARDWARE_DOWNLOAD_SUCCESS",
                            new object[] { new HardwareManager.DownloadTips()
                            {
                                ProcessText = "文件传输中...", SuccessTitle = "下载成功", SuccessPrompt = "代码下载成功！", FailTitle = "下载失败", FailPrompt = "文件下载失败"
                            }, "wifi" });
                        _onDownloadFinish?.Invoke(true);
                    }
                    else
                    {
                        _connectWidget.GetController("tips").SetSelectedIndex(2);
                        _connectionChanged?.Invoke(_boardInfo.GetController("state").selectedIndex == 1, 5);
                        // Status 0 keeps _isDownloading set, so the next poll queries the same
                        // code id again. The download tips button shows its waiting type.
                        if (result == 0)
                        {
                            _btnTipsDownload.GetController("type").SetSelectedIndex(0);
                        }
                        else
                        {
                            _isDownloading = false;
                            _btnTipsDownload.GetController("type").SetSelectedIndex(1);
                            _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(_matchBoard, "", false, (int)(TimeUtil.GetTimestampMillisecond()-_lastDownloadStartTime), "local");
                            VeryFacade.Instance.SendNotification("NOTIFY_HARDWARE_DOWNLOAD_FAIL",
                                new object[] { new HardwareManager.DownloadTips()
                                    {ProcessText = "文件传输中...", SuccessTitle = "下载成功", SuccessPrompt = "代码下载成功！", 
                                        FailTitle = result < 0 ? "更新代码服务异常，请重试" : HardwareManager.Instance.GetBoardShowName(_matchBoard) + "下载代码失败，\n请检查"+HardwareManager.Instance.GetBoardShowName(_matchBoard)+"网络连接后重试" , 
                                        FailPrompt = result < 0 ? "更新代码服务异常，请重试" : HardwareManager.Instance.GetBoardShowName(_matchBoard) + "下载代码失败，\n请检查"+HardwareManager.Instance.GetBoardShowName(_matchBoard)+"网络连接后重试"}, "wifi" });
                            _onDownloadFinish?.Invoke(false);
                        }
                        Debug.LogFormat("mingyu--- hardware widget wifi has tips download width {0}", _btnTipsDownload.width);
                    }
                }

                _isIdle = true;
            }
            finally
            {
                // Timing restarts when the poll ends rather than when it began, so a slow request
                // does not trigger a new poll on the very next frame.
                _lastUpdateTime = Time.time;
                _isIdle = true;
            }
        }

        /// <summary>
        /// Scans the online list for entries named _matchBoard. The first one that is online
        /// switches the widget to connected and returns early. Otherwise the widget goes to
        /// disconnected, any running download is reported as failed, and the tips text depends on
        /// whether a matching entry exists. Check-online tracking fires only when the connect
        /// controller changes or when fromInit is set.
        /// </summary>
        private void UpdateHardwareStatus(bool fromInit = false)
        {
            _hasBind = false;

            foreach (var info in _appProxy.HardwareOnlineInfos)
            {
                if (info.DeviceName == _matchBoard)
                {
                    _hasBind = true;
                    // With several offline matches, the last one scanned stays in
                    // _currentOnlineInfo. StartDownload later reads its MacAddress.
                    _currentOnlineInfo = info;
                    if (info.IsOnline)
                    {
                        // Tips page 1 is the offline prompt. It is dismissed on reconnect, while
                        // other pages, such as the download state on page 2, are kept.
                        if (_connectWidget.GetController("tips").selectedIndex == 1)
                        {
                            _connectWidget.GetController("tips").SetSelectedIndex(0);
                        }
                        UpdateElectricity();
                        SetBoardInfoState(1, fromInit);
                        _connectionChanged?.Invoke(true, 2);
                        if (_connectState.selectedIndex != 1 || fromInit)
                        {
                            _courseProxy.LearningProxy.TrackHardwareCheckOnlineResultEvent(true, true);
                        }
                        _connectState.SetSelectedIndex(1);
                        return;
                    }
                }
            }
            if (_connectState.selectedIndex != 0 || fromInit)
            {
                _courseProxy.LearningProxy.TrackHardwareCheckOnlineResultEvent(false, _hasBind);
            }
            _connectState.SetSelectedIndex(0);
            SetBoardInfoState(0,fromInit);
            // A pending download cannot complete while the board is offline, so the owner is told
            // it failed before the flag is cleared.
            if (_isDownloading)
            {
                _onDownloadFinish?.Invoke(false);
            }
            _isDownloading = false;
            _connectWidget.GetController("tips").SetSelectedIndex(1);
            var boardInfo = HardwareManager.Instance.ControlBoardBuilder[_matchBoard];
            if (_hasBind)
            {
                _tipsTextField.text = "你的" + boardInfo.ShowName + "未连接网络，请开启硬件并确认网络连接正常";
                _tipsActField.text = "立即设置";
            }
            else
            {
                _tipsTextField.text = "你还没有绑定" + boardInfo.ShowName + "，快来绑定吧";
                _tipsActField.text = "立即绑定";
            }

            // Bounds are refreshed after the text changes, so the logged width reflects the new
            // wording.
            _btnTips.EnsureBoundsCorrect();
            Debug.LogFormat("mingyu--- hardware widget wifi has tips width {0}", _btnTips.width);
            _connectionChanged?.Invoke(false, 5);
        }

     

        /// <summary>
        /// Opens the action popup with the board, its bind state and the mode, so the popup can
        /// offer either binding or network setup.
        /// </summary>
        private void OnClickTips()
        {
            VeryFacade.Instance.ShowWindowAsync("PopupHardwareActionWifi.Hardware", _matchBoard, _hasBind, _ideMode);
        }

        private void OnClickTipsDownload()
        {
            // Type 0 is set while a download status is still 0; clicking it re-sends the start
            // action at progress 90. Type 1 follows a failed status, and clicking it just hides
            // the tips.
            if (_btnTipsDownload.GetController("type").selectedIndex == 0)
            {
                var boardInfo = HardwareManager.Instance.ControlBoardBuilder[_matchBoard];
                VeryFacade.Instance.SendNotificationImmediately("NOTIFY_HARDWARE_ACTION", "NOTIFY_HARDWARE_START_DOWNLOAD", boardInfo.ShowName+"正在更新代码...", 90);
            }
            else
            {
                _connectWidget.GetController("tips").SetSelectedIndex(0);
            }
        }

        /// <summary>
        /// Reports connect or disconnect only when the board card's state actually changes or at
        /// init, so repeated polls with the same result send nothing.
        /// </summary>
        private void SetBoardInfoState(int state,bool fromInit)
        {
            if (state == 1 && (_boardInfo.GetController("state").selectedIndex != 1 || fromInit))
            {
                _courseProxy.LearningProxy?.ReportHardwareInfoWifi("connect",_ideMode, _currentOnlineInfo);
            }
            if (state == 0 && (_boardInfo.GetController("state").selectedIndex != 0 || fromInit))
            {
                _courseProxy.LearningProxy?.ReportHardwareInfoWifi("disconnect", _ideMode, _currentOnlineInfo);
            }
            _boardInfo.GetController("state").SetSelectedIndex(state);
            // Reapplies the stored theme to the inner card after the state switch.
            _boardInfo.GetChild("boardInfo").asCom.GetController("theme").SetSelectedPage(_currentTheme);
        }

        /// <summary>
        /// ElectricityLevel is used directly as the battery controller's index in both layouts, so
        /// it has to lie within that controller's page range.
        /// </summary>
        private void UpdateElectricity()
        {
            _connectedInfo.GetChild("battery").asCom.GetController("battery").SetSelectedIndex(_currentOnlineInfo.ElectricityLevel);
            _connectedInfoNarrow.GetChild("battery").asCom.GetController("battery").SetSelectedIndex(_currentOnlineInfo.ElectricityLevel);
        }

        /// <summary>
        /// Refuses with a message box while a download with an assigned code id is pending.
        /// Otherwise it resets state, sends progress 30, and awaits a code id from the proxy; the
        /// proxy's callback moves progress to 60 at stage 1 and to 90 at stage 2. It relies on
        /// _currentOnlineInfo having been set by a status update that found a matching entry. A
        /// negative id ends the download as failed here; a positive id is left for
        /// UpdateHardwareInfo to poll.
        /// </summary>
        public async FSTask StartDownload(int unitId, int questionId, string codes)
        {
            if (_isDownloading && _codeId > 0)
            {
                await UIModule.MsgBox("提示", HardwareManager.Instance.GetBoardShowName(_matchBoard)+"正在处理上一次的下载代码任务，请稍后再试",
                    VeryFS.Framework.Runtime.MsgBoxType.Ok, "default", null);
            }
            else
            {
                VeryFacade.Instance.SendNotificationImmediately("NOTIFY_HARDWARE_ACTION", "NOTIFY_HARDWARE_START_DOWNLOAD", "正在同步最新代码...", 30);
                _isDownloading = true;
                // Cleared before awaiting, so the id of an earlier download is not polled while
                // the new request is in flight.
                _codeId = 0;
                _lastDownloadStartTime = TimeUtil.GetTimestampMillisecond();
                _codeId = await _appProxy.TryDownloadCodeToHardware(unitId, questionId, _currentOnlineInfo.MacAddress, codes, i =>
                {
                    if (i == 1)
                    {
                        VeryFacade.Instance.SendNotificationImmediately("NOTIFY_HARDWARE_UPDATE_DOWNLOAD_WIFI",
                            "正在通知" + HardwareManager.Instance.GetBoardShowName(_matchBoard) + "接收最新代码...", 60);
                    }
                    else if (i == 2)
                    {
                        VeryFacade.Instance.SendNotificationImmediately("NOTIFY_HARDWARE_UPDATE_DOWNLOAD_WIFI",
                            HardwareManager.Instance.GetBoardShowName(_matchBoard) + "正在更新代码...", 90);
                    }
                });

                Debug.LogFormat("mingyu--- start download with code id {0}", _codeId);
                // Only a negative id is handled here. A zero id leaves _isDownloading set, but
                // polling queries status only for ids above zero.
                if (_codeId < 0)
                {
                    _onDownloadFinish?.Invoke(false);
                    _isDownloading = false;
                    _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(_matchBoard, "", false, (int)(TimeUtil.GetTimestampMillisecond()-_lastDownloadStartTime), "local");
                    VeryFacade.Instance.SendNotification("NOTIFY_HARDWARE_DOWNLOAD_FAIL",
                        new object[] { new HardwareManager.DownloadTips()
                            {ProcessText = "文件传输中...", SuccessTitle = "下载成功", SuccessPrompt = "代码下载成功！", 
                                FailTitle = "同步代码失败，请检查学生端网络后重试", 
                                FailPrompt = "同步代码失败，请检查学生端网络后重试"}, "wifi" });
                }
            }
        }
    }

}

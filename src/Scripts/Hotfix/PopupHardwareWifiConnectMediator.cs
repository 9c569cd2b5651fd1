/*
 * Runs a popup that connects a Wi-Fi capable board and then gives the board a Wi-Fi network to
 * join, moving through pages of the "step" controller. OnRegister reads the board name, bind flag
 * and mode from its arguments. It then either opens the video guide or waits for the window to
 * reach the stage, where an already connected board is reused or StartConnect runs; a successful
 * connect binds the device and leads to the network list. Picking a network flows from
 * WifiListPanel through ShowWifiPassword (and PasswordPanel when needed) into StartConnectWifi,
 * which polls the server until the board shows as online. The static _handleIndex acts as a
 * generation number: OnRegister and OnRemove bump it, and the async paths capture it and stop when
 * it no longer matches.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using ScratchIDE.Proxy;
using Scripts.Application;
using Scripts.Hotfix.Hardware;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Utility;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The same resource name is sent with the show and hide notifications in OnRegister and
    /// OnRemove.
    /// </summary>
    [View("PopupHardwareActionWifi.Hardware")]
    public class PopupHardwareWifiConnectMediator : VeryMediator
    {
        GButton _btnClose;
        GComponent _boardIcon;
        GTextField _desc;
        /// <summary>
        /// Pages set by this code: 0 searching, 1 connect progress, 2 board connected, 3 not found,
        /// 4 permission needed, 5 network list, 6 password, 7 joining network, 8 network joined, 9
        /// video guide.
        /// </summary>
        Controller _stepController;
        GLoader3D _scanLoader;
        /// <summary>
        /// Only one scan animation lives at a time; ShowScanEffect disposes the old one before
        /// loading a new one.
        /// </summary>
        UISpineLoader _scanSpine;
        GProgressBar _connectingProcess;
        GButton _btnGuide;
        GButton _btnReConnect;
        GButton _btnCenter;

        WifiListPanel _wifiListPanel;
        PasswordPanel _passwordPanel;

        GButton _wifiConnectFinish;
        GTextField _wifiNameConnecting;
        GGroup _wifiConnectingGroup;
        ConnectGuidePanel _connectGuidePanelItem;

        private string _boardName;    // 硬件名
        private string _boardShowName;    // 硬件名(通俗)
        private string _ideMode;  //学习模式（ ""/合作/自主）
        private string _wifiName;    // 已连接wifi名
        /// <summary>
        /// Comes from args[1]. When true, OnAddedToStageAsync skips rebinding if the board's MAC is
        /// already in the online list. StartConnectWifi sets it once the server lists the device.
        /// </summary>
        private bool _hasBind = false; //是否绑定

        private CourseProxy _courseProxy;
        private AppProxy _appProxy;
        /// <summary>
        /// Static, so every instance of this mediator shares it; a bump in OnRemove invalidates
        /// work started by any instance.
        /// </summary>
        static private int _handleIndex = 0;

        public override string MediatorName => "PopupHardwareWifiConnectMediator";

        protected PopupWindow Window => ViewComponent as PopupWindow;

        /// <summary>
        /// Every handler below relies on these lookups and the two proxies, so this must have run
        /// before any of them.
        /// </summary>
        public override void OnCreate()
        {
            var content = Window.contentPane;

            _scanLoader = content.GetChild("Scan").asLoader3D;
            _desc = content.GetChild("Desc").asTextField;
            _btnClose = content.GetChild("CloseBtn").asButton;
            _btnClose.onClick.Set(OnClickBtnClose);
            _boardIcon = content.GetChild("BoardIcon").asCom;
            _stepController = content.GetController("step");
            _btnCenter = content.GetChild("centerBtn").asButton;
            _btnCenter.onClick.Set(OnClickBtnCenter);
            _btnGuide = content.GetChild("leftBtn").asButton;
            _btnGuide.onClick.Set(OnClickBtnGuide);
            _btnReConnect = content.GetChild("rightBtn").asButton;
            _btnReConnect.onClick.Set(OnClickBtnReConnect);
            _connectingProcess = content.GetChild("ConnectingProcess").asProgress;
            _wifiNameConnecting = content.GetChild("wifiConnect").asCom.GetChild("wifiName").asTextField;
            _wifiConnectingGroup = content.GetChild("wifiConnect").asCom.GetChild("nameGroup").asGroup;

            // Unlike the other two panels, the guide panel gets the whole content pane and looks
            // up its buttons, list and video directly there.
            _connectGuidePanelItem = new ConnectGuidePanel(content);
            _wifiListPanel = new WifiListPanel(content.GetChild("wifiList").asCom);
            _passwordPanel = new PasswordPanel(content.GetChild("wifiPassword").asCom);

            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
        }

        public override void OnRegister(params object[] args)
        {
            // Bumping first makes any async work left from an earlier show of the popup drop its
            // results.
            _handleIndex++;
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_SHOW", "PopupHardwareActionWifi.Hardware");

            Debug.LogFormat("hwdebug--- show PopupHardwareWifiConnect with args {0}", args.Length);
            // Arguments are board name, bind flag and mode. With fewer than three, the fields keep
            // what they held (null/false on a fresh instance). A null or non-bool args[1] makes
            // the cast throw.
            if (args.Length > 2)
            {
                _boardName = args[0] as string;
                _boardShowName = HardwareManager.Instance.GetBoardShowName(_boardName);
                _hasBind = (bool)args[1];
                _ideMode = args[2] as string;
            }

            SetIcon(_boardName);

            // Any fourth argument opens the guide at once and skips the stage hook, so no
            // connection attempt starts on its own.
            if (args.Length > 3)
            {
                OnClickBtnGuide();
            }
            else
            {
                Window.onAddedToStage.Add(OnAddedToStage);
            }
        }

        /// <summary>
        /// async void wrapper so an exception from the awaited work is logged instead of escaping
        /// the FairyGUI event callback.
        /// </summary>
        async void OnAddedToStage()
        {
            try
            {
                await OnAddedToStageAsync();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        async FSTask OnAddedToStageAsync()
        {
            Debug.LogFormat("hwdebug--- {0} OnAddedToStage", MediatorName);
            _btnGuide.GetController("type").SetSelectedIndex(2);
            _btnGuide.EnsureBoundsCorrect();

            // The existing connection is reused only if it is up, belongs to this board name and
            // is a ControlBoardWifi; otherwise this falls through to a fresh StartConnect.
            if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected &&
                HardwareManager.Instance.BoardName == _boardName)
            {
                _controlBoard = HardwareManager.Instance.ControlBoard as ControlBoardWifi;
                if (_controlBoard != null)
                {
                    _stepController.SetSelectedIndex(2);
                    _desc.text = _boardShowName + "连接成功";

                    // Stays true, and so forces a bind, unless _hasBind is set and some online
                    // entry has the board's MAC. Example: _hasBind true and the list holds the
                    // same MAC → false, and BindDevice is skipped.
                    bool macChangeFlag = true;
                    if (_hasBind)
                    {
                        foreach (var hardwareOnlineInfo in _appProxy.HardwareOnlineInfos)
                        {
                            if (hardwareOnlineInfo.MacAddress == _controlBoard.MacAddress)
                            {
                                macChangeFlag = false;
                            }
                        }
                    }

                    if (macChangeFlag)
                    {
                        // 绑定设备
                        await _appProxy.BindDevice(_boardName, _controlBoard.MacAddress);
                    }

                    // The user id and then the token are sent only when the board firmware is at
                    // least TokenMinVersion, the user id is positive and a token exists.
                    if (HardwareManager.Instance.CurrentBoardBinVersion >= _controlBoard.TokenMinVersion && _appProxy.UserId > 0 &&
                        !string.IsNullOrEmpty(_appProxy.AccessToken))
                    {
                        await Singleton<HardwareManager>.Instance.SetUserId(_appProxy.UserId.ToString());
                        await Singleton<HardwareManager>.Instance.SetToken(_appProxy.AccessToken);
                    }

                    // Goes to the list without refetching the count; ScanWifi fetches it itself
                    // when the cached count is zero or less.
                    BackToWifiList();
                    return;
                }
            }

            // Not awaited; the current generation number is passed in so the attempt can notice a
            // later removal.
            StartConnect(_handleIndex);
        }

        /// <summary>
        /// Order matters: the handler is unhooked and the generation is bumped, so pending connect,
        /// scan and polling work stops touching the page, and then the guide video and update hook
        /// are released.
        /// </summary>
        public override void OnRemove()
        {
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_HIDE", "PopupHardwareActionWifi.Hardware");
            Window.onAddedToStage.Remove(OnAddedToStage);
            // The same HardwareManager flag the close button raises.
            HardwareManager.Instance.StopConnect = true;
            _handleIndex++;
            _connectGuidePanelItem.Release();
        }

        /// <summary>
        /// Also the password panel's cancel callback. It passes the current generation so list
        /// clicks carry a valid index.
        /// </summary>
        private void BackToWifiList()
        {
            _stepController.SetSelectedIndex(5);
            _wifiListPanel.SetCount(_controlBoard, ShowWifiPassword, _handleIndex);
        }

        /// <summary>
        /// authorized is passed through to ConnectForWifi. It is true from the permission page's
        /// center button and the guide's retry, and false from the reconnect button.
        /// </summary>
        private async FSTask StartConnect(int handleIndex, bool authorized = false)
        {
            _stepController.SetSelectedIndex(0);
            _desc.text = "正在搜索" + _boardShowName + "...";
            ShowScanEffect();

            _courseProxy?.LearningProxy?.TrackHardwareConnectStartEvent(_boardName, "", false, _ideMode);
            // Without an adapter, the attempt is reported as failed with the manager's last error
            // code and the not-found page 3 shows the adapter message.
            if (!HardwareManager.Instance.HasHub)
            {
                _courseProxy?.LearningProxy?.TrackHardwareConnectResultEvent(_boardName, false,
                    HardwareManager.Instance.ConnectType,
                    HardwareManager.Instance.LastErrorCode, HardwareManager.Instance.GetConnectCostTime(), false, _ideMode);
                _desc.text = "未检测到无线适配器，请先插入无线适配器";
                _stepController.SetSelectedIndex(3);
                return;
            }

            Debug.LogFormat("hwdebug--- p start connect for wifi {0}", _boardName);
            // The short wait gives a removal or re-show a chance to bump the generation before the
            // connect call starts.
            await FSTask.Delay(10);
            if (handleIndex != _handleIndex)
            {
                return;
            }

            // OnLog, the local function declared below, receives step/progress callbacks and
            // captures this call's handleIndex.
            string res = await HardwareManager.Instance.ConnectForWifi(_boardName, OnLog, authorized);
            // Tracking runs before the generation check, so the result is reported even if the
            // popup was closed meanwhile.
            if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected)
            {
                _courseProxy?.LearningProxy.TrackHardwareConnectResultEvent(_boardName, true,
                    HardwareManager.Instance.ConnectType,
                    0, HardwareManager.Instance.GetConnectCostTime(), false, _ideMode);
            }
            else
            {
                _courseProxy?.LearningProxy?.TrackHardwareConnectResultEvent(_boardName, false,
                    HardwareManager.Instance.ConnectType,
                    HardwareManager.Instance.LastErrorCode, HardwareManager.Instance.GetConnectCostTime(), false, _ideMode);
            }

            if (handleIndex != _handleIndex)
            {
                return;
            }

            // Progress always moves the bar, but only step 2 switches to page 1 with a percentage.
            // Example: (2, 40) → page 1, text shows 40%.
            void OnLog(int step, int process)
            {
                if (handleIndex != _handleIndex)
                {
                    return;
                }

                Debug.LogFormat("hwdebug--- p start connect for wifi with step callback wait {0} : {1}", step, process);
                _connectingProcess.value = process;
                if (step == 2)
                {
                    _stepController.SetSelectedIndex(1);
                    _desc.text = $"正在连接...{process}%";
                }
            }

            // Success is judged by the returned name matching the board, not by status. A match
            // whose ControlBoard is not ControlBoardWifi falls through to the failure pages below.
            if (res == _boardName)
            {
                _controlBoard = HardwareManager.Instance.ControlBoard as ControlBoardWifi;
                _connectingProcess.value = 95;
                _desc.text = $"正在连接...{95}%";
                if (_controlBoard != null)
                {
                    _stepController.SetSelectedIndex(2);
                    _desc.text = _boardShowName + "连接成功";
                    // 绑定设备
                    if (await HardwareManager.Instance.GetMacAddress())
                    {
                        _stepController.SetSelectedIndex(2);
                        _desc.text = _boardShowName + "连接成功";
                        await _appProxy.BindDevice(_boardName, _controlBoard.MacAddress);

                        if (HardwareManager.Instance.CurrentBoardBinVersion >= _controlBoard.TokenMinVersion &&
                            _appProxy.UserId > 0 && !string.IsNullOrEmpty(_appProxy.AccessToken))
                        {
                            await Singleton<HardwareManager>.Instance.SetUserId(_appProxy.UserId.ToString());
                            await Singleton<HardwareManager>.Instance.SetToken(_appProxy.AccessToken);
                        }

                        // Not awaited; the scan checks the generation itself after fetching the
                        // count.
                        StartScanWifi(handleIndex);
                    }
                    else
                    {
                        Singleton<HardwareManager>.Instance.Close(true);
                        _desc.text = $"未搜索到{_boardShowName}，\n请确认{_boardShowName}已开机";
                        _stepController.SetSelectedIndex(3);
                    }
                    return;
                }
            }

            // A permission block leads to page 4, whose center button retries with authorized set
            // to true.
            if (HardwareManager.Instance.CurrentBlockStep == BlockStep.BluetoothPermission)
            {
                _desc.text = "需要开启蓝牙/位置权限\n才能连接" + _boardShowName;
                _stepController.SetSelectedIndex(4);
                //显示开启蓝牙页面
            }
            else
            {
                _desc.text = $"未搜索到{_boardShowName}，\n请确认{_boardShowName}已开机";
                _stepController.SetSelectedIndex(3);
            }
        }

        /// <summary>
        /// Fetches a fresh network count before showing the list; does nothing when no Wi-Fi board
        /// is held.
        /// </summary>
        async FSTask StartScanWifi(int handleIndex)
        {
            if (_controlBoard != null)
            {
                var wifiCount = await _controlBoard.GetWifiCount();
                if (handleIndex != _handleIndex)
                {
                    return;
                }

                _stepController.SetSelectedIndex(5);
                _wifiListPanel.SetCount(_controlBoard, ShowWifiPassword, handleIndex);
            }
        }

        /// <summary>
        /// InterruptScan makes a running list scan quit after its current item; StopConnect is
        /// raised for the hardware side before hiding.
        /// </summary>
        private void OnClickBtnClose()
        {
            CloseEffect();
            HardwareManager.Instance.StopConnect = true;
            _wifiListPanel.InterruptScan = true;
            (ViewComponent as PopupWindow)?.Hide();
        }

        /// <summary>
        /// The center button's meaning depends on the page: retry with authorization on 4, close on
        /// 8, nothing elsewhere.
        /// </summary>
        private void OnClickBtnCenter()
        {
            if (_stepController.selectedIndex == 4)
            {
                StartConnect(_handleIndex, true);
            }
            else if (_stepController.selectedIndex == 8)
            {
                (ViewComponent as PopupWindow)?.Hide();
            }
        }

        /// <summary>
        /// SetCancelClick must come before SetVideos, because SetVideos calls the callback with 1
        /// at once when the board has no videos.
        /// </summary>
        private void OnClickBtnGuide()
        {
            var videos = HardwareManager.Instance.GetConnectTipVideos(_boardName);
            _connectGuidePanelItem.SetCancelClick(btnType =>
            {
                if (btnType == 0) //重试
                {
                    StartConnect(_handleIndex, true);
                }

                if (btnType == 1) //返回
                {
                    _stepController.SetSelectedIndex(3);
                    _desc.text = $"未搜索到{_boardShowName}，请确认{_boardShowName}已开机";
                    // Without an adapter, the adapter message replaces the not-found text just
                    // set.
                    if (!HardwareManager.Instance.HasHub)
                    {
                        _desc.text = "未检测到无线适配器，请先插入无线适配器";
                    }
                }
            });

            _connectGuidePanelItem.SetVideos(videos);
            _stepController.SetSelectedIndex(9);
        }

        /// <summary>
        /// Retries without authorization, unlike the permission-page and guide retries.
        /// </summary>
        private void OnClickBtnReConnect()
        {
            StartConnect(_handleIndex, false);
        }

        /// <summary>
        /// The effect loops and does not destroy itself, so only CloseEffect or the next
        /// ShowScanEffect removes it.
        /// </summary>
        private void ShowScanEffect()
        {
            CloseEffect();
            _scanSpine = UISpineLoader.LoadSpine(_scanLoader, "prefab/eff_scan_new.prefab", 800f / 1000,
                null, loop: true, autoDestroy: false);
        }

        /// <summary>
        /// Clearing the field makes repeated calls harmless.
        /// </summary>
        private void CloseEffect()
        {
            if (_scanSpine != null)
            {
                _scanSpine.Dispose();
                _scanSpine = null;
            }
        }

        /// <summary>
        /// Set by OnAddedToStageAsync or StartConnect after a successful connect. The list, scan
        /// and network join all use it and assume it is non-null by then.
        /// </summary>
        private ControlBoardWifi _controlBoard;

        /// <summary>
        /// Called from OnRegister even when arguments were short, using whatever _boardName holds.
        /// </summary>
        private void SetIcon(string boardName)
        {
            _boardIcon.GetChild("icon").asLoader.url = HardwareManager.Instance.GetBoardIcon(boardName);
            _boardIcon.GetController("boardType").SetSelectedPage(HardwareManager.Instance.GetBoardTips(boardName));
        }

        /// <summary>
        /// Called by WifiListPanel on a click. A stale generation is dropped. Secured networks go
        /// through the password page with a second check when the password returns; open ones
        /// connect at once with a null password.
        /// </summary>
        private void ShowWifiPassword(string ssid, bool hasPassword, string wifiInfoStr, int handleIndex)
        {
            if (_handleIndex != handleIndex)
            {
                return;
            }
            if (hasPassword)
            {
                _stepController.SetSelectedIndex(6);
                _passwordPanel.SetWifiName(ssid, (string password, int handleIndexReturn) =>
                {
                    if (handleIndexReturn != _handleIndex)
                    {
                        return;
                    }
                    StartConnectWifi(ssid, password, wifiInfoStr);
                }, BackToWifiList, handleIndex);
            }
            else
            {
                StartConnectWifi(ssid, null, wifiInfoStr);
            }
        }

        /// <summary>
        /// Captures the generation up front because the polling below spans many awaits.
        /// </summary>
        private async void StartConnectWifi(string ssid, string password, string wifiInfoStr)
        {
            int handleIndex = _handleIndex;
            _stepController.SetSelectedIndex(7);
            _wifiNameConnecting.text = ssid;
            _wifiConnectingGroup.EnsureBoundsCorrect();
            _courseProxy.LearningProxy.TrackHardwareSetUpWifiStartEvent(wifiInfoStr);

            int res = await _controlBoard.ConnectWifiBoard(ssid, password);
            // A non-zero code means the board refused. The count is refetched first so the rebuilt
            // list reflects a fresh scan.
            if (res != 0)
            {
                _courseProxy.LearningProxy.TrackHardwareSetUpWifiResultEvent(wifiInfoStr, res, "硬件尝试连接wifi失败");
                Facade.ShowHint("WiFi 连接失败，请确认 WiFi 和密码后重试");
                await _controlBoard.GetWifiCount(); //刷新
                _stepController.SetSelectedIndex(5);
                _wifiListPanel.SetCount(_controlBoard, ShowWifiPassword, _handleIndex);
                return;
            }

            // 连接后等待15s看看硬件是否真的连接上了
            float startTime = Time.realtimeSinceStartup;
            // Polls about 1 s after the join, then every 5 s while under 15 s from start. Example:
            // polls near 1, 6 and 11 s; after the third wait, time is past 15 and the loop ends.
            await FSTask.Delay(1000);
            while (Time.realtimeSinceStartup < startTime + 15)
            {
                if (handleIndex != _handleIndex)
                {
                    return;
                }
                await _appProxy.GetHardwareOnlineStatus();
                // An empty list is treated as a server failure (2001) and retried. Matching is by
                // device name, and any match marks the device bound, but only an online one ends
                // the wait on page 8.
                if (_appProxy.HardwareOnlineInfos.Count > 0)
                {
                    foreach (var hardwareOnlineInfo in _appProxy.HardwareOnlineInfos)
                    {
                        if (hardwareOnlineInfo.DeviceName == _boardName)
                        {
                            _hasBind = true;
                            if (hardwareOnlineInfo.IsOnline)
                            {
                                _stepController.SetSelectedIndex(8);
                                _desc.text = _boardShowName + "连接网络成功！\n下次启动会自动连接这个网络哦～";
                                _courseProxy.LearningProxy.TrackHardwareSetUpWifiResultEvent(wifiInfoStr, 0, "");
                                return;
                            }
                        }
                    }
                }
                else
                {
                    _courseProxy.LearningProxy.TrackHardwareSetUpWifiResultEvent(wifiInfoStr, 2001, "获取硬件在线状态失败");
                    Facade.ShowHint("网络连接服务异常，正在重试...");
                }
                await FSTask.Delay(5000);
            }

            // After the time runs out, failure (2002) is reported only if the popup is still the
            // same generation; then the list returns.
            if (handleIndex != _handleIndex)
            {
                return;
            }

            // 失败
            _courseProxy.LearningProxy.TrackHardwareSetUpWifiResultEvent(wifiInfoStr, 2002, "硬件持续不在线");
            Facade.ShowHint("硬件不支持这个 WiFi，换一个吧");
            _stepController.SetSelectedIndex(5);
            _wifiListPanel.SetCount(_controlBoard, ShowWifiPassword, _handleIndex);
        }

        /// <summary>
        /// Wifi列表
        /// </summary>
        private class WifiListPanel
        {
            GComponent com;

            Controller _statusController;
            GList _wifiList;
            GButton _btnRefresh;
            Transition _circleTransition;

            ControlBoardWifi _controlBoard;
            private Action<string, bool, string, int> _callback;
            private List<HardwareWifiInfo> _wifiInfos;
            /// <summary>
            /// Returned through the callback so the mediator can ignore clicks from an old
            /// generation.
            /// </summary>
            private int _handleIndex = 0;

            private bool _scaning = false;

            public bool InterruptScan = false;

            public WifiListPanel(GComponent c)
            {
                com = c;
                Init();
            }

            void Init()
            {
                _wifiInfos = new List<HardwareWifiInfo>();
                _statusController = com.GetController("status");
                _wifiList = com.GetChild("wifiList").asList;
                _wifiList.onClickItem.Set(OnClickWifi);
                _btnRefresh = com.GetChild("refreshBtn").asButton;
                _btnRefresh.onClick.Add(() =>
                {
                    ScanWifi(true); //强制刷新
                });
                _circleTransition = _btnRefresh.GetTransition("circle");
            }

            /// <summary>
            /// Returns at once; if a scan is already running, the new values are stored but no
            /// second scan starts.
            /// </summary>
            public async void SetCount(ControlBoardWifi controlBoard, Action<string, bool, string, int> callback, int handleIndex)
            {
                _controlBoard = controlBoard;
                _callback = callback;
                _handleIndex = handleIndex;
                ScanWifi(false);
            }

            /// <summary>
            /// 获取wifi列表
            /// </summary>
            async void ScanWifi(bool force)
            {
                if (_scaning)
                {
                    return;
                }

                _circleTransition.Play();
                _wifiList.numItems = 0;

                _scaning = true;
                // Cleared at the start so an earlier click does not stop this scan.
                InterruptScan = false;

                _statusController.SetSelectedIndex(0);//搜索中的状态
                // Refetches only when there is no cached count or the refresh button forces it;
                // `|` evaluates both sides, which is harmless here.
                if (_controlBoard.CurrentWifiCount <= 0 | force)
                {
                    await _controlBoard.GetWifiCount();
                }
                // Returns old items to the pool so GetFromPool below reuses them.
                _wifiList.RemoveChildrenToPool();
                if (_controlBoard.CurrentWifiCount > 0)
                {
                    var max = 0;
                    _wifiInfos.Clear();

                    // Entries are awaited one by one, so a click or close between fetches can stop
                    // the loop.
                    for (var i = 0; i < _controlBoard.CurrentWifiCount; i++)
                    {
                        HardwareWifiInfo wifiInfo = await _controlBoard.GetWifiInfo(i);
                        if (InterruptScan)
                        {
                            //打断紧急退出。wifiInfo==null时，_scaning无法恢复为false，所以扫描一开始就给_scaning赋值，中途获取到wifiinfo==null时，将会退出循环，使得wifi面板一直显示转圈
                            _scaning = false;
                            return;
                        }

                        if (wifiInfo != null)
                        {
                            _wifiInfos.Add(wifiInfo);
                            var wifiItem = _wifiList.GetFromPool(null);
                            wifiItem.asCom.GetChild("title").asTextField.text = wifiInfo.ssid;
                            wifiItem.asCom.GetController("wifi").SetSelectedIndex(wifiInfo.rssiLevel);
                            wifiItem.asCom.GetController("ready").SetSelectedIndex(1);
                            wifiItem.data = wifiInfo;
                            _wifiList.AddChild(wifiItem);
                            max++;
                        }
                        else
                        {
                            // A null entry ends the list early; items already added stay. Example:
                            // count 5, third entry null → two rows, list page shown.
                            break;
                        }
                    }

                    if (max > 0)
                    {
                        _statusController.SetSelectedIndex(2);//显示wifi列表
                    }
                    else
                    {
                        _statusController.SetSelectedIndex(1);//没有搜索到wifi
                    }
                }
                else
                {
                    _statusController.SetSelectedIndex(1);//没有搜索到wifi
                }

                _scaning = false;

                _circleTransition.Stop();
            }

            /// <summary>
            /// Stops any running scan first, so the list does not keep growing behind the next
            /// page. The info's ToString() is what the tracking events receive.
            /// </summary>
            private void OnClickWifi(EventContext evt)
            {
                InterruptScan = true;
                GButton item = evt.data as GButton;
                HardwareWifiInfo wifiInfo = item.data as HardwareWifiInfo;
                if (wifiInfo != null)
                {
                    _callback?.Invoke(wifiInfo.ssid, wifiInfo.hasPassword, wifiInfo.ToString(), _handleIndex);
                }
            }
        }

        /// <summary>
        /// wifi密码输入面板
        /// </summary>
        private class PasswordPanel
        {
            GComponent com;

            /// <summary>
            /// Visible only while the input has focus; the clear button needs both focus and text.
            /// </summary>
            GObject inputPasswordFocus;
            GTextInput mInputPassword;
            GButton btnClearPwd;

            // 密码显示
            Controller Switchctrl;
            GButton btnCheckPwd;

            GButton btnConnect;

            private Action<string, int> connectCallback;
            private Action backupCallback;

            private int _handleIndex = 0;

            public PasswordPanel(GComponent c)
            {
                com = c;
                Init();
            }

            void Init()
            {
                inputPasswordFocus = com.GetChild("inputPasswordFocus");
                inputPasswordFocus.visible = false;

                // 密码框
                mInputPassword = com.GetChild("inputPassword").asTextInput;
                mInputPassword.onFocusIn.Add(() =>
                {
                    inputPasswordFocus.visible = true;
                    RefreshButtonState();
                });
                mInputPassword.onFocusOut.Add(() =>
                {
                    inputPasswordFocus.visible = false;
                    RefreshButtonState();
                });

                // 清空输入框
                btnClearPwd = com.GetChild("btnClearPwd").asButton;
                // Clearing also hides the button at once and disables connect through
                // RefreshButtonState.
                btnClearPwd.onClick.Add(() =>
                {
                    mInputPassword.text = "";
                    btnClearPwd.visible = false;
                    RefreshButtonState();
                });

                // 是否显示密码，1为隐藏，0为显示
                var switchGroup = com.GetChild("switch").asCom;
                btnCheckPwd = switchGroup.GetChild("btnCheck").asButton;
                Switchctrl = switchGroup.GetController("switch");
                // Goes through the showAsPwd setter, so the input masking and the switch page
                // change together.
                btnCheckPwd.onClick.Set(() =>
                {
                    showAsPwd = !showAsPwd;
                });

                // 编辑改变事件
                mInputPassword.onChanged.Add(RefreshButtonState);

                // 连接按钮
                btnConnect = com.GetChild("btnConnect").asButton;
                btnConnect.onClick.Add(OnClickBtnConnect);
                btnConnect.GetController("type").SetSelectedIndex(1);//未输入满足条件，不可点击
            }

            /// <summary>
            /// onClick.Set replaces the earlier handler, so repeated calls do not stack "change"
            /// callbacks.
            /// </summary>
            public void SetWifiName(string wifiName, Action<string, int> callback, Action cancelCallback, int handleIndex)
            {
                com.GetChild("wifiName").asTextField.text = wifiName;
                connectCallback = callback;
                backupCallback = cancelCallback;
                _handleIndex = handleIndex;
                com.GetChild("change").asCom.onClick.Set(() =>
                {
                    backupCallback?.Invoke();
                });
                com.GetChild("nameGroup").asGroup.EnsureBoundsCorrect();
            }

            /// <summary>
            /// Connect looks enabled for any non-empty text; the 8-character minimum is enforced
            /// only on click.
            /// </summary>
            void RefreshButtonState()
            {
                bool enableClear = mInputPassword.text.Length > 0;
                btnClearPwd.visible = enableClear && inputPasswordFocus.visible;
                btnConnect.GetController("type").SetSelectedIndex(enableClear ? 0 : 1);
            }

            /// <summary>
            /// Reads the live masking state from the input, so toggling always flips the current
            /// state; true maps to switch page 0.
            /// </summary>
            bool showAsPwd
            {
                get
                {
                    return mInputPassword.inputTextField.displayAsPassword;
                }
                set
                {
                    mInputPassword.inputTextField.displayAsPassword = value;
                    Switchctrl.selectedIndex = value ? 0 : 1;  //切换按钮状态
                }
            }

            private void OnClickBtnConnect()
            {
                //开始连接
                var wifiPassword = mInputPassword.text;
                // Empty input is ignored silently, 1–7 characters show a hint, and 8 or more are
                // passed on. Example: "abc12345" (8) goes through.
                if (wifiPassword.Length == 0)
                {
                    return;
                }
                else if (wifiPassword.Length < 8)
                {
                    VeryFacade.Instance.ShowHint("WIFI密码至少8位");
                    return;
                }
                connectCallback?.Invoke(wifiPassword, _handleIndex);
            }

        }

        /// <summary>
        /// 连接指引
        /// </summary>
        private class ConnectGuidePanel
        {
            GComponent com;
            GList mStepList;
            GLoader mVideo;
            protected IVideoPlayer videoPlayer = null;
            GGraph mvideoRect;
            GButton mBtnRetry;
            GButton mLogBtn;
            GButton mBackBtn;
            Action<int> onBtnClick;
            /// <summary>
            /// Blocks a second upload while the first is awaited; reset after success or failure.
            /// </summary>
            bool isUploadingLog = false;

            int currentStep = 0;
            /// <summary>
            /// Starts empty so the virtual list shows no steps until SetVideos.
            /// </summary>
            private string[] mVideoList = new string[] { };

            public ConnectGuidePanel(GComponent c)
            {
                com = c;
                Init();
            }

            void Init()
            {
                isUploadingLog = false;
                mBtnRetry = com.GetChild("retryBtn").asButton;
                mBackBtn = com.GetChild("backBtn").asButton;
                mStepList = com.GetChild("stepList").asList;
                mVideo = com.GetChild("video").asLoader;
                mvideoRect = com.GetChild("videoRect").asGraph;

                // Virtual list: rows are drawn by OnListRender on demand, and numItems sets how
                // many steps exist.
                mStepList.SetVirtual();
                mStepList.itemRenderer = OnListRender;
                mStepList.numItems = mVideoList.Length;
                mBtnRetry.onClick.Set(() => OnClickBtn(0));
                mBackBtn.onClick.Set(() => OnClickBtn(1));

                mLogBtn = com.GetChild("LogBtn").asButton;
                mLogBtn.onClick.Set(async () =>
                {
                    if (isUploadingLog)
                    {
                        VeryFacade.Instance.ShowHint("日志上传中");
                        return;
                    }
                    else
                    {
                        try
                        {
                            isUploadingLog = true;
                            await (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).DoUploadLog(true);
                            isUploadingLog = false;
                        }
                        catch (Exception e)
                        {
                            Debug.LogFormat("hwdebug--- try upload log but has e {0}", e);
                            VeryFacade.Instance.ShowHint("日志上传失败");
                            isUploadingLog = false;
                        }
                    }
                    isUploadingLog = false;
                });
            }

            /// <summary>
            /// The callback receives 0 for retry and 1 for back.
            /// </summary>
            public void SetCancelClick(Action<int> c)
            {
                onBtnClick = c;
            }

            /// <summary>
            /// Releases first so the video stops before the callback switches the page.
            /// </summary>
            void OnClickBtn(int btn)
            {
                Release();
                onBtnClick?.Invoke(btn);
            }

            /// <summary>
            /// Leaving the guide or closing the popup stops per-frame updates and disposes the
            /// player so no video keeps running behind the popup.
            /// </summary>
            public void Release()
            {
                AppModule.onUpdate -= OnUpdate;
                if (videoPlayer != null)
                {
                    videoPlayer.Dispose();
                    videoPlayer = null;
                }
            }

            /// <summary>
            /// The player is created once and reused, so its prepared handler is attached only
            /// once. Each call restarts from step 0. An empty list triggers "back" without touching
            /// the player.
            /// </summary>
            public void SetVideos(string[] videos)
            {
                mVideoList = videos;
                if (mVideoList.Length == 0)
                {
                    // 没有视频直接点击返回
                    onBtnClick?.Invoke(1);
                }
                else
                {
                    Debug.Log("PlayerType5:");
                    if (videoPlayer == null)
                    {
                        videoPlayer = VideoPlayerType.GetPlayer(mVideo, true, VideoPlayers.Default);
                        mVideo.fill = FillType.ScaleFree;
                        Debug.Log("PlayerType4:");
                        // The placeholder rect covers the loader until the clip is prepared; then
                        // the two swap and playback starts.
                        videoPlayer.OnPlayPrepared += () =>
                        {
                            mVideo.visible = true;
                            mvideoRect.visible = false;
                            videoPlayer.Play();
                        };
                    }
                    // The update handler is hooked at most once and the prepared handler is added
                    // once per player; Release removes the update handler.
                    AppModule.onUpdate -= OnUpdate;
                    AppModule.onUpdate += OnUpdate;
                    currentStep = 0;
                    mStepList.numItems = mVideoList.Length;
                    ActiveStep(currentStep);
                }
            }

            /// <summary>
            /// i is captured per row, so each button activates its own step. Titles are 1-based:
            /// row 0 shows step 1.
            /// </summary>
            void OnListRender(int i, GObject item)
            {
                GButton btn = item.asButton;
                btn.selected = i == currentStep;
                btn.title = string.Format("第{0}步", i + 1);
                btn.onClick.Set(() => ActiveStep(i));
            }

            /// <summary>
            /// Needs a player and an index within mVideoList. The video is hidden until the
            /// prepared handler shows it, and the refresh redraws which row is selected.
            /// </summary>
            void ActiveStep(int i)
            {
                currentStep = i;
                videoPlayer.url = mVideoList[i];
                videoPlayer.IsLooping = true;
                mVideo.visible = false;
                mvideoRect.visible = true;
                videoPlayer.Prepare();
                mStepList.RefreshVirtualList();
            }

            private void OnUpdate()
            {
                // Null-conditional because Release may drop the player while the hook is still
                // being removed.
                videoPlayer?.Update();
            }
        }
    }
}

/*
 * Drives a FairyGUI connect panel for one hardware control board, turning the HardwareManager
 * singleton's status into button, layout and tip states. The constructor looks up child
 * components, picks a narrow level from the widget width, wires the buttons, and falls back to
 * AlphaPiOneS when the board name is unknown. Update is meant to be called repeatedly; each call
 * reads the manager's status and refreshes the download-time label and button state. While
 * waiting, it also counts down and starts CallConnect for auto-connect boards. SetConnectStat
 * writes connect and height controllers, reports the result through the connectionChanged callback
 * and fills the tip text, which OnClickTips then acts on. Dispose detaches the hover handlers and
 * the callback.
 */
using UnityEngine;
using FairyGUI;
using Spine.Unity;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.Video;
using System;
using ScratchIDE.Proxy;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix.Hardware;
using Spine;
using DG.Tweening.Core;
using Scripts.Hotfix.Proxies;
using Scripts.Application;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Update, SetConnectStat, UpdateElectricity and the click handlers all communicate through the
    /// fields below, so a click handler sees the block steps and countdown left by the latest
    /// Update.
    /// </summary>
    public class HardwareConnectWidgetNormal : HardwareConnectWidget
    {
        private ScratchViewController _parentController;
        private GComponent _connectWidget;
        private Controller _connectState;
        /// <summary>
        /// 1 when the widget is wider than 446, 2 when wider than 406, else 3; level 1 gets the
        /// wide layouts (connect index 3, hub indicator), higher levels the narrow ones.
        /// </summary>
        private int _narrowLevel;
        private Controller _hight;
        private GComponent _connectedInfo;
        private GComponent _connectedInfoNarrow;
        private Controller _connectedInfoNarrowShow;
        private GTextField _downloadTime;
        private GTextField _downloadTimeNarrow;
        private GComponent _disconnectedInfo;
        private GComponent _disconnectedInfoNarrow;
        private GButton _btnConnect;
        private GButton _btnConnectNarrow;
        private GButton _btnTips;
        private GButton _btnTipsClose;
        private GGroup _tipsGroup;
        private GTextField _tipsTextField;
        private GTextField _tipsActField;
        /// <summary>
        /// Only OnClickTipsClose writes this, always to false, so a dismissed middle-battery
        /// warning stays hidden for the rest of this instance.
        /// </summary>
        private bool _showMiddleBattery = true;

        /// <summary>
        /// Status seen on the previous Update, so the ExtensionConnected/PCConnected branch fires
        /// only on the call where the status changes.
        /// </summary>
        private HardwareStatusEnum _hardwareStatus = HardwareStatusEnum.Waiting;
        /// <summary>
        /// Auto-connect counter: from 6, five qualifying Update calls step it 6→5→4→3→2→1; the
        /// fifth call then triggers CallConnect and resets it to 6.
        /// </summary>
        private int _countdown = 6;
        /// <summary>
        /// OnClickTips sets this false after a Bluetooth tip and true after an Extension tip; while
        /// false, a Bluetooth block under auto-connect is treated like no block so the countdown
        /// keeps running.
        /// </summary>
        private bool _showFailInfo = true;
        private BlockStep _currentBlockStep;
        /// <summary>
        /// Holds the most recent non-None step, so tip text and height stay on screen after the
        /// current step clears.
        /// </summary>
        private BlockStep _lastBlockStep;

        private GComponent _boardInfo;
        private GComponent _boardInfoOnly;

        private string _matchBoard;
        private string _minVersion;
        /// <summary>
        /// Stops OnClickConnect from starting a second connection while one it started is still
        /// awaited.
        /// </summary>
        private bool _hasWaiting = false;
        private bool _showDisconnectToast = false;
        private bool _hubConnected = false;
        /// <summary>
        /// Receives the connected flag and the height controller index plus one.
        /// </summary>
        private Action<bool, int> _connectionChanged;
        private CourseProxy _courseProxy;
        private bool _hasExtension = false;
        private bool _downloadMode = true;
        private string _ideMode = "";
        private string _currentTheme = "light";

        /// <summary>
        /// Boards that report a battery level; only for these does UpdateElectricity raise battery
        /// block steps.
        /// </summary>
        public bool HasElectricity => _matchBoard == DravilixGenie.BOARD_INFO.BoardName
            || _matchBoard == DravilixOmniCore.BOARD_INFO.BoardName
            || _matchBoard == DravilixMiniP.BOARD_INFO.BoardName
            || _matchBoard == DravilixMiniLite.BOARD_INFO.BoardName
            || _matchBoard == AlphaPiOneS.BOARD_INFO.BoardName
            || _matchBoard == AlphaPiZeroS.BOARD_INFO.BoardName
            || _matchBoard == DravilixDog.BOARD_INFO.BoardName
            || _matchBoard == DravilixAI.BOARD_INFO.BoardName
            || _matchBoard == DravilixLiteAir.BOARD_INFO.BoardName;

        /// <summary>
        /// Auto-connect applies when a hub is present or the board is one of the listed ones. It
        /// never applies to DravilixAI or once the learning proxy has HasShownExp set.
        /// </summary>
        private bool IsAutoConnect => (HardwareManager.Instance.HasHub
            || _matchBoard == DravilixGenie.BOARD_INFO.BoardName
            || _matchBoard == DravilixOmniCore.BOARD_INFO.BoardName
            || _matchBoard == DravilixMiniP.BOARD_INFO.BoardName
            || _matchBoard == DravilixMiniLite.BOARD_INFO.BoardName
            || _matchBoard == DravilixDog.BOARD_INFO.BoardName)
            && _matchBoard != DravilixAI.BOARD_INFO.BoardName
            && !_courseProxy.LearningProxy.HasShownExp;

        /// <summary>
        /// Without a hub, and with a default connect type other than "HTBluetooth", these boards
        /// are held at button state 2 with an Extension block instead of counting down.
        /// </summary>
        private bool OnlyHub => _matchBoard == DravilixMiniLite.BOARD_INFO.BoardName
            || _matchBoard == DravilixDog.BOARD_INFO.BoardName
            || _matchBoard == DravilixAI.BOARD_INFO.BoardName;

        /// <summary>
        /// Chooses between the detailed connected layout (connect index 2 or 3) and the plain one
        /// (index 1).
        /// </summary>
        private bool HasConnectedMsg => HasElectricity || _downloadMode;

        /// <summary>
        /// Passed as the last argument of HardwareManager.Connect in CallConnect.
        /// </summary>
        private bool NoTestok => _matchBoard == DravilixOmniCore.BOARD_INFO.BoardName
            || _matchBoard == DravilixAI.BOARD_INFO.BoardName;

        public HardwareConnectWidgetNormal(ScratchViewController ideViewController, GComponent viewCom, string matchBoard, string minVersion, Action<bool, int> connectionChanged, bool hasExtension, bool downloadMode, string ideMode)
        {
            _parentController = ideViewController;
            _ideMode = ideMode;
            _connectWidget = viewCom;
            _connectState = _connectWidget.GetController("connect");
            _hight = _connectWidget.GetController("height");
            // Example: width 420 fails the 446 test and passes the 406 test, giving narrow level
            // 2.
            if (_connectWidget.width > 446)
            {
                _narrowLevel = 1;
            }
            else if (_connectWidget.width > 406)
            {
                _narrowLevel = 2;
            }
            else
            {
                _narrowLevel = 3;
            }
            _connectedInfo = _connectWidget.GetChild("connected").asCom;
            _downloadTime = _connectedInfo.GetChild("downloadTime").asTextField;

            _connectedInfoNarrow = _connectWidget.GetChild("connectedNarrow").asCom;
            _connectedInfoNarrowShow = _connectedInfoNarrow.GetController("showInfo");
            _downloadTimeNarrow = _connectedInfoNarrow.GetChild("downloadTime").asTextField;

            _disconnectedInfo = _connectWidget.GetChild("disconnected").asCom;
            _btnConnect = _disconnectedInfo.GetChild("btn_connect").asButton;
            // Only the wide button gets "s" fixed at 1 here; ShowHub sets the narrow button's "s"
            // from the hub state.
            _btnConnect.GetController("s").SetSelectedIndex(1);
            _btnConnect.onClick.Set(OnClickConnect);
            GButton btnHub = _disconnectedInfo.GetChild("btn_hub").asButton;
            btnHub.onClick.Set(OnClickHub);

            _disconnectedInfoNarrow = _connectWidget.GetChild("disconnectedNarrow").asCom;
            _btnConnectNarrow = _disconnectedInfoNarrow.GetChild("btn_connect").asButton;
            _btnConnectNarrow.onClick.Set(OnClickConnect);
            GButton btnHubNarrow = _disconnectedInfoNarrow.GetChild("btn_hub").asButton;
            btnHubNarrow.onClick.Set(OnClickHub);

            // These handlers are added rather than Set so Dispose can remove exactly these
            // delegates.
            _btnConnect.onRollOver.Add(OnRollOverBtnConnect);
            _btnConnect.onRollOut.Add(OnRollOutBtnConnect);
            _btnConnectNarrow.onRollOver.Add(OnRollOverBtnConnect);
            _btnConnectNarrow.onRollOut.Add(OnRollOutBtnConnect);

            // Only the wide tips button has a group to re-measure; the narrow case leaves it null,
            // and SetConnectStat skips EnsureBoundsCorrect through ?. for it.
            if (_connectWidget.width > 446)
            {
                _btnTips = _connectWidget.GetChild("btnTips").asButton;
                _tipsGroup = _btnTips.GetChild("gTips").asGroup;
            }
            else
            {
                _btnTips = _connectWidget.GetChild("btnTipsNarrow").asButton;
                // Below 301 pixels of width the narrow tips button switches to its second width
                // page.
                _btnTips.GetController("width").SetSelectedIndex(_connectWidget.width > 300 ? 0 : 1);
                _tipsGroup = null;
            }
            _btnTips.onClick.Set(OnClickTips);
            _btnTipsClose = _btnTips.GetChild("btnClose").asButton;
            _btnTipsClose.onClick.Set(OnClickTipsClose);
            _tipsTextField = _btnTips.GetChild("tips").asTextField;
            _tipsActField = _btnTips.GetChild("act").asTextField;
            _btnTips.SetXY(20, _btnTips.y);

            _boardInfo = _connectWidget.GetChild("boardInfo").asCom;
            _boardInfoOnly = _connectWidget.GetChild("boardInfo2").asCom;
            _connectionChanged = connectionChanged;
            // Extension mode is on if the caller asks for it or the manager reports mode 1 for
            // this board; it makes Connect receive an empty list instead of null.
            _hasExtension = hasExtension || ExtensionManager.GetExtensionMode(matchBoard) == 1;
            _downloadMode = downloadMode;

            _matchBoard = matchBoard;
            _minVersion = minVersion;
            // The fallback keeps the ControlBoardBuilder indexer lookup just below, and the one in
            // OnRollOverBtnConnect, on a known key.
            if (!HardwareManager.Instance.ControlBoardBuilder.ContainsKey(_matchBoard))
            {
                Debug.LogWarningFormat("devlog--- match board {0} unknown change to {1}", _matchBoard, AlphaPiOneS.BOARD_INFO.BoardName);
                _matchBoard = AlphaPiOneS.BOARD_INFO.BoardName;
            }
            ControlBoardInfo controlBoardInfo = HardwareManager.Instance.ControlBoardBuilder[_matchBoard];
            _boardInfo.GetChildByPath("boardInfo.icon.icon").asLoader.url = HardwareManager.Instance.GetBoardIcon(_matchBoard);
            _boardInfo.GetChildByPath("boardInfo.icon").asCom.GetController("boardType").SetSelectedPage(HardwareManager.Instance.GetBoardTips(_matchBoard));
            _boardInfo.GetChildByPath("boardInfo.boardName").asTextField.text = controlBoardInfo.ShowName;
            _boardInfoOnly.GetChildByPath("boardInfo.icon.icon").asLoader.url = HardwareManager.Instance.GetBoardIcon(_matchBoard);
            _boardInfoOnly.GetChildByPath("boardInfo.icon").asCom.GetController("boardType").SetSelectedPage(HardwareManager.Instance.GetBoardTips(_matchBoard));
            _boardInfoOnly.GetChildByPath("boardInfo.boardName").asTextField.text = controlBoardInfo.ShowName;

            // The proxy is looked up by the CourseProxy type name.
            _courseProxy = VeryFacade.Instance.RetrieveProxy(typeof(CourseProxy).Name) as CourseProxy;
            _hubConnected = HardwareManager.Instance.HasHub;
            ShowHub(_hubConnected);
            // Clearing the flag makes the download-time label show the dash placeholder until a
            // download succeeds after this widget is built.
            HardwareManager.Instance.HasDownloadSuccess = false;

            HardwareManager.Instance.StopConnect = true;
        }

        /// <summary>
        /// Hides the hover board preview, removes the roll handlers, and drops the callback so
        /// later SetConnectStat calls invoke nothing.
        /// </summary>
        public void Dispose()
        {
            _connectWidget?.GetController("showHardware").SetSelectedPage("false");
            _btnConnect?.onRollOver.Remove(OnRollOverBtnConnect);
            _btnConnect?.onRollOut.Remove(OnRollOutBtnConnect);
            _btnConnectNarrow?.onRollOver.Remove(OnRollOverBtnConnect);
            _btnConnectNarrow?.onRollOut.Remove(OnRollOutBtnConnect);
            _connectionChanged = null;
        }

        /// <summary>
        /// Only the wide button's state is read; SetBtnConnectState keeps both buttons on the same
        /// index. 1 (connected) and 3 (connecting) ignore the click, 2 shows the hub and the tips
        /// flow, and anything else starts a connection.
        /// </summary>
        private async void OnClickConnect()
        {
            int state = _btnConnect.GetController("state").selectedIndex;
            if (state == 1 || state == 3)
                return;
            if (_parentController.Closing)
            {
                return;
            }
            else if (state == 2)
            {
                ShowHub(HardwareManager.Instance.HasHub);
                OnClickTips();
            }
            else if (!_hasWaiting)
            {
                // The flag is raised before the await and cleared in finally, so a thrown connect
                // still allows the next click.
                _hasWaiting = true;
                try
                {
                    string hardwareTestOk = HardwareManager.Instance.GetTestOkName(_matchBoard);
                    _courseProxy?.LearningProxy.TrackHardwareConnectButtonClickEvent(hardwareTestOk, _minVersion);
                    // Both buttons move to state 3 before awaiting, so clicks during the connect
                    // attempt return at the state check.
                    _btnConnect.GetController("state").SetSelectedIndex(3);
                    _btnConnectNarrow.GetController("state").SetSelectedIndex(3);
                    await CallConnect();
                }
                finally
                {
                    _hasWaiting = false;
                }
            }
        }

        private void OnClickHub()
        {
            VeryFacade.Instance.ShowWindowAsync("PopupHubPrompt.Hardware", (object[])null, true);
        }

        /// <summary>
        /// The hover preview of the expected board appears only when no board is connected and no
        /// hub is present.
        /// </summary>
        private void OnRollOverBtnConnect()
        {
            if (HardwareManager.Instance.HardwareStatus != HardwareStatusEnum.HardwareConnected
                && !HardwareManager.Instance.HasHub)
            {
                var c = HardwareManager.Instance.ControlBoardBuilder[_matchBoard];
                _connectWidget.GetController("showHardware").SetSelectedPage("true");
                _connectWidget.GetChild("icon").asCom.GetChild("icon").asLoader.url = HardwareManager.Instance.GetBoardIcon(_matchBoard);
                _connectWidget.GetChild("icon").asCom.GetController("boardType").SetSelectedPage(HardwareManager.Instance.GetBoardTips(_matchBoard));
                _connectWidget.GetChild("title").asTextField.text = c.ShowName;
            }
        }

        private void OnRollOutBtnConnect()
        {
            _connectWidget.GetController("showHardware").SetSelectedPage("false");
        }

        /// <summary>
        /// The theme is stored because SetBoardInfoState re-applies it to the inner board info
        /// components whenever their state changes.
        /// </summary>
        public void SetTheme(string theme)
        {
            this._currentTheme = theme;
            _connectWidget.GetController("theme").SetSelectedPage(theme);
            _btnTips.GetController("theme").SetSelectedPage(theme);
            _connectedInfo.GetController("theme").SetSelectedPage(theme);
            _connectedInfoNarrow.GetController("theme").SetSelectedPage(theme);
            _connectedInfo.GetChild("battery").asCom.GetController("theme").SetSelectedPage(theme);
            _connectedInfoNarrow.GetChild("battery").asCom.GetController("theme").SetSelectedPage(theme);
            _disconnectedInfo.GetChild("btn_hub").asButton.GetController("theme").SetSelectedPage(theme);
            _disconnectedInfoNarrow.GetChild("btn_hub").asButton.GetController("theme").SetSelectedPage(theme);
            _boardInfo.GetController("theme").SetSelectedPage(theme);
            _boardInfo.GetChild("boardInfo").asCom.GetController("theme").SetSelectedPage(theme);
            _boardInfoOnly.GetController("theme").SetSelectedPage(theme);
            _boardInfoOnly.GetChild("boardInfo").asCom.GetController("theme").SetSelectedPage(theme);
        }

        public void Update()
        {
            var hardwareStatus = HardwareManager.Instance.HardwareStatus;
            // These two checks keep _hubConnected mirroring HasHub on each call.
            if (HardwareManager.Instance.HasHub && !_hubConnected)
            {
                _hubConnected = true;
            }
            if (!HardwareManager.Instance.HasHub && _hubConnected)
            {
                _hubConnected = false;
            }
            // The time is formatted as HH:mm from LastDownloadSuccessTime; otherwise both labels
            // get the dash placeholder.
            if (HardwareManager.Instance.HasDownloadSuccess)
            {
                _downloadTime.text = string.Format("上次下载时间：{0:HH:mm}", HardwareManager.Instance.LastDownloadSuccessTime);
                _downloadTimeNarrow.text = string.Format("上次下载时间：{0:HH:mm}", HardwareManager.Instance.LastDownloadSuccessTime);
            }
            else
            {
                _downloadTime.text = "上次下载时间：--";
                _downloadTimeNarrow.text = "上次下载时间：--";
            }
            // A connected board runs SetConnectStat on every Update, so battery level and tips
            // stay current while connected.
            if (hardwareStatus == HardwareStatusEnum.HardwareConnected)
            {
                SetBtnConnectState(1);
                SetConnectStat(true, BlockStep.None);
                _countdown = 6;
            }
            // ExtensionConnected or PCConnected only sets the button to state 3 when the status
            // has just changed; later calls leave the button alone.
            if ((hardwareStatus == HardwareStatusEnum.ExtensionConnected || hardwareStatus == HardwareStatusEnum.PCConnected) && _hardwareStatus != hardwareStatus)
            {
                SetBtnConnectState(3);
                _countdown = 6;
            }
            if (hardwareStatus == HardwareStatusEnum.Waiting)
            {
                // Hub-only boards without a hub cannot connect directly, so they show state 2 and
                // the Extension tip and never count down.
                if (OnlyHub && !HardwareManager.Instance.HasHub && HardwareManager.Instance.DefaultConnectType != "HTBluetooth")
                {
                    SetBtnConnectState(2);
                    SetConnectStat(false, BlockStep.Extension);
                    _countdown = 6;
                }
                else
                {
                    var newBlockStep = HardwareManager.Instance.CurrentBlockStep;
                    SetConnectStat(false, newBlockStep);
                    // Counting proceeds when nothing blocks, or when a Bluetooth failure was seen
                    // but the user opened the Bluetooth tip under auto-connect.
                    if (_currentBlockStep == BlockStep.None || (!_showFailInfo && _currentBlockStep == BlockStep.Bluetooth && IsAutoConnect))
                    {
                        // Auto-connect shows the connecting state 3 while counting; manual boards
                        // show the idle state 0 and never decrement.
                        SetBtnConnectState(IsAutoConnect ? 3 : 0);
                        if (_countdown > 1 && IsAutoConnect)
                        {
                            _countdown--;
                        }
                    }
                    else
                    {
                        // A real block stops the countdown: auto-connect shows state 2 so a click
                        // opens the tips, and manual shows 0.
                        SetBtnConnectState(IsAutoConnect ? 2 : 0);
                        _countdown = 6;
                    }
                    if (_countdown == 1)
                    {
                        // CallConnect is started without awaiting so Update returns at once; the
                        // next call sees the manager's new status.
                        CallConnect();
                        _countdown = 6;
                    }
                }
            }
            _hardwareStatus = hardwareStatus;
        }

        /// <summary>
        /// Records a start event, connects to this single board with its minimum version, then
        /// records success with BoardTestOk or failure with _matchBoard and LastErrorCode, both
        /// with the manager's cost time.
        /// </summary>
        private async FSTask CallConnect()
        {
            _courseProxy?.LearningProxy.TrackHardwareConnectStartEvent(_matchBoard, _minVersion, IsAutoConnect, _ideMode);
            await HardwareManager.Instance.Connect(new Dictionary<string, string>() { { _matchBoard, _minVersion } },
                        false, _hasExtension ? new List<string>() : null, IsAutoConnect, false, NoTestok);
            if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.HardwareConnected)
            {
                _courseProxy?.LearningProxy.TrackHardwareConnectResultEvent(HardwareManager.Instance.BoardTestOk, true, HardwareManager.Instance.ConnectType, 0, HardwareManager.Instance.GetConnectCostTime(), IsAutoConnect, _ideMode);
            }
            else
            {
                _courseProxy?.LearningProxy.TrackHardwareConnectResultEvent(_matchBoard, false, HardwareManager.Instance.ConnectType, HardwareManager.Instance.LastErrorCode, HardwareManager.Instance.GetConnectCostTime(), IsAutoConnect, _ideMode);
            }
        }

        private void SetConnectStat(bool isConnected, BlockStep blockStep)
        {
            // Only a non-None current step overwrites the last step, so a block survives a tick in
            // which the current step is None.
            _lastBlockStep = _currentBlockStep != BlockStep.None ? _currentBlockStep : _lastBlockStep;
            _currentBlockStep = blockStep;
            if (isConnected)
            {
                // Once connected, only a battery block is remembered; Bluetooth, NotMatch and
                // other earlier failures are forgotten.
                if (_lastBlockStep != BlockStep.LowBattery && _lastBlockStep != BlockStep.MiddleBattery)
                {
                    _lastBlockStep = BlockStep.None;
                }
                // UpdateElectricity may replace _currentBlockStep with a battery step, so it runs
                // before the height is chosen from that step.
                UpdateElectricity();

                ShowHub(false);
                OnRollOutBtnConnect();

                if (HasConnectedMsg)
                {
                    // Example: narrow level 1 in download mode uses connect index 3; otherwise
                    // index 2, with the narrow info page 2 (battery and time), 0 (battery only) or
                    // 1 (time only).
                    if (_narrowLevel == 1 && _downloadMode)
                    {
                        _connectState.SetSelectedIndex(3);
                    }
                    else
                    {
                        _connectState.SetSelectedIndex(2);
                        if (HasElectricity && _downloadMode)
                        {
                            _connectedInfoNarrowShow.SetSelectedIndex(2);
                        }
                        else if (HasElectricity && !_downloadMode)
                        {
                            _connectedInfoNarrowShow.SetSelectedIndex(0);
                        }
                        else if (!HasElectricity && _downloadMode)
                        {
                            _connectedInfoNarrowShow.SetSelectedIndex(1);
                        }
                    }
                    // A battery warning needs the taller height: 3 for narrow levels 2 and 3, 2
                    // for level 1; a remembered middle-battery step counts only while not
                    // dismissed.
                    if (_currentBlockStep == BlockStep.LowBattery || _currentBlockStep == BlockStep.MiddleBattery
                        || (_lastBlockStep == BlockStep.MiddleBattery && _showMiddleBattery))
                    {
                        _hight.SetSelectedIndex(_narrowLevel > 1 ? 3 : 2);
                    }
                    else
                    {
                        _hight.SetSelectedIndex(1);
                    }

                }
                else
                {
                    // Without battery or download info the plain connected layout uses height 0,
                    // so the callback reports 1.
                    _connectState.SetSelectedIndex(1);
                    _hight.SetSelectedIndex(0);
                }
                SetBoardInfoState(1);
                // Example: connected on level 2 with a low battery gives height 3, so the callback
                // gets (true, 4).
                _connectionChanged?.Invoke(true, _hight.selectedIndex + 1);
            }
            else
            {
                // On disconnect, battery, Extension and Location steps are dropped from memory;
                // Bluetooth and NotMatch persist so their tip remains.
                if (_lastBlockStep == BlockStep.LowBattery || _lastBlockStep == BlockStep.MiddleBattery || _lastBlockStep == BlockStep.Extension || _lastBlockStep == BlockStep.Location)
                {
                    _lastBlockStep = BlockStep.None;
                }
                SetBoardInfoState(0);
                _connectState.SetSelectedIndex(0);
                // Height 1 means nothing to explain; any current or remembered block takes the
                // taller 2 or 3 to fit the tip.
                if (blockStep == BlockStep.None && _lastBlockStep == BlockStep.None)
                {
                    _hight.SetSelectedIndex(1);
                }
                else
                {
                    _hight.SetSelectedIndex(_narrowLevel > 1 ? 3 : 2);
                }
                _connectionChanged?.Invoke(false, _hight.selectedIndex + 1);
                ShowHub(HardwareManager.Instance.HasHub);
            }
            // The close button is hidden first and shown again only for the middle-battery tip,
            // the only one that can be dismissed.
            _btnTipsClose.visible = false;
            // The current step wins; a None result or an unlisted step leaves the previous tip
            // text unchanged.
            BlockStep showBlockStep = _currentBlockStep == BlockStep.None ? _lastBlockStep : _currentBlockStep;
            switch (showBlockStep)
            {
                case BlockStep.Location:
                    _tipsTextField.text = "未开启蓝牙权限，开启后再尝试连接";
                    _tipsActField.text = "立即开启";
                    break;
                case BlockStep.NotMatch:
                    _tipsTextField.text = "主板和课程不匹配，检查后重新连接";
                    _tipsActField.text = "立即检查";
                    break;
                case BlockStep.Bluetooth:
                    _tipsTextField.text = "未找到可连接设备，请检查主板状态";
                    _tipsActField.text = "立即检查";
                    break;
                case BlockStep.Extension:
                    _tipsTextField.text = "请检查无线适配器是否连接正常";
                    _tipsActField.text = "立即检查";
                    break;
                case BlockStep.LowBattery:
                    _tipsTextField.text = "主控板电量过低，请立即充电";
                    _tipsActField.text = "充电说明";
                    break;
                case BlockStep.MiddleBattery:
                    _tipsTextField.text = "主控板电量不足，请注意及时充电";
                    _tipsActField.text = "充电说明";
                    _btnTipsClose.visible = true;
                    break;
            }
            // Re-measures the wide tips group after its text changes.
            _tipsGroup?.EnsureBoundsCorrect();
        }

        /// <summary>
        /// The hub indicator controller uses index 0 only when shown on the wide layout; the narrow
        /// panel and button follow the flag at any width.
        /// </summary>
        private void ShowHub(bool show)
        {
            _connectWidget.GetController("hub").SetSelectedIndex(show && _narrowLevel == 1 ? 0 : 1);
            _disconnectedInfoNarrow.GetController("showState").SetSelectedIndex(show ? 1 : 0);
            _btnConnectNarrow.GetController("s").SetSelectedIndex(show ? 1 : 0);
        }

        private async void OnClickTips()
        {
            // OnClickTips chooses the same step as the tip text, the current step if set and
            // otherwise the last, so the action matches what is shown.
            Debug.LogFormat("devlog--- click connect fail info with {0} and last is {1}", _currentBlockStep.ToString(), _lastBlockStep.ToString());
            BlockStep checkStep = _currentBlockStep == BlockStep.None ? _lastBlockStep : _currentBlockStep;
            if (checkStep == BlockStep.Bluetooth || checkStep == BlockStep.Extension)
            {
                // Opening the Bluetooth tip lets a later auto-connect countdown continue past that
                // Bluetooth block; the Extension tip does not.
                _showFailInfo = checkStep == BlockStep.Extension;
                string[] connectTipVideos = HardwareManager.Instance.GetConnectTipVideos(_matchBoard);
                int ret = 0;
                // A board with guide videos gets the video guide popup; otherwise a generic
                // failure message box is shown.
                if (connectTipVideos != null && connectTipVideos.Length != 0)
                {
                    ret = await VeryFacade.Instance.ShowWindowAsync("PopupConnectGuide.Hardware", new object[] { connectTipVideos }, true);
                }
                else
                {
                    ret = await VeryFacade.Instance.ShowWindowAsync("PopupHardwareMsgBoxWidth.Hardware", new object[] { "设备连接失败提示", "当前未搜索到任何可连接设备，请检查以下内容：\n1、硬件设备是否已开启\n2、硬件连接设备正常\n3、硬件电量是否正常\n如果有任何疑问请联系老师~", "知道了" }, true);
                }
                // Manual boards always retry after the popup; auto-connect boards retry only when
                // the popup returns 1.
                if (!IsAutoConnect || ret == 1)
                {
                    CallConnect();
                }
            }
            else if (checkStep == BlockStep.NotMatch)
            {
                int ret = await VeryFacade.Instance.ShowWindowAsync("PopupHubNotMatch.Hardware", new object[] { HardwareManager.Instance.LastFoundBoard, _matchBoard }, true);
                // After the mismatch popup, a hub connection is closed, and a retry follows only
                // if the status is back to Waiting and the popup returned 1.
                if (HardwareManager.Instance.HasHub)
                {
                    HardwareManager.Instance.Close(true);
                }
                if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Waiting && ret == 1)
                {
                    CallConnect();
                }
            }
            else if (checkStep == BlockStep.Location)
            {
                if (!IsAutoConnect)
                {
                    CallConnect();
                }
                else
                {
                    // This path calls Connect directly with different flag values instead of
                    // CallConnect, so no start or result events are tracked for it.
                    await HardwareManager.Instance.Connect(new Dictionary<string, string>() { { _matchBoard, _minVersion } },
                        false, _hasExtension ? new List<string>() : null, false, true, false, true);
                }
            }
            else if (checkStep == BlockStep.LowBattery || checkStep == BlockStep.MiddleBattery)
            {
                // Battery tips only open the charging guide and never reconnect; the call is not
                // awaited.
                VeryFacade.Instance.ShowWindowAsync("PopupBatteryGuide.Hardware", new object[] { HardwareManager.Instance.GetBatteryVideo(_matchBoard) }, true);
            }
            else
            {
                // Any other step retries only for manual boards, since auto-connect boards retry
                // through the Update countdown.
                if (!IsAutoConnect)
                {
                    CallConnect();
                }
            }
        }

        /// <summary>
        /// Closing a middle-battery tip clears both steps so SetConnectStat picks a height without
        /// the warning; in both branches the middle-battery warning is suppressed from then on.
        /// </summary>
        private void OnClickTipsClose()
        {
            if (_currentBlockStep == BlockStep.MiddleBattery || _lastBlockStep == BlockStep.MiddleBattery)
            {
                _showMiddleBattery = false;
                _currentBlockStep = BlockStep.None;
                _lastBlockStep = BlockStep.None;
            }
            else
            {
                Debug.LogFormat("devlog--- click close when not middle battery? {0}", _currentBlockStep.ToString());
                _showMiddleBattery = false;
            }
        }

        /// <summary>
        /// Keeps the wide and narrow connect buttons on the same state index, which OnClickConnect
        /// relies on when it reads only the wide one.
        /// </summary>
        private void SetBtnConnectState(int state)
        {
            _btnConnect.GetController("state").SetSelectedIndex(state);
            _btnConnectNarrow.GetController("state").SetSelectedIndex(state);
        }

        /// <summary>
        /// Board info state 1 is used while connected and 0 otherwise; the stored theme is
        /// re-applied after each change.
        /// </summary>
        private void SetBoardInfoState(int state)
        {
            _boardInfo.GetController("state").SetSelectedIndex(state);
            _boardInfoOnly.GetController("state").SetSelectedIndex(state);
            _boardInfo.GetChild("boardInfo").asCom.GetController("theme").SetSelectedPage(this._currentTheme);
            _boardInfoOnly.GetChild("boardInfo").asCom.GetController("theme").SetSelectedPage(this._currentTheme);
        }

        private void UpdateElectricity()
        {
            // The manager's Electricity value is used directly as the battery controller's page
            // index on both layouts.
            _connectedInfo.GetChild("battery").asCom.GetController("battery").SetSelectedIndex(HardwareManager.Instance.Electricity);
            _connectedInfoNarrow.GetChild("battery").asCom.GetController("battery").SetSelectedIndex(HardwareManager.Instance.Electricity);
            // Example: for a board with a battery level, 1 leaves the step alone, 2 gives
            // MiddleBattery (or None once dismissed), and any other value gives LowBattery.
            if (HardwareManager.Instance.Electricity != 1 && HasElectricity)
            {
                _currentBlockStep = BlockStep.LowBattery;
                if (HardwareManager.Instance.Electricity == 2)
                {
                    _currentBlockStep = _showMiddleBattery ? BlockStep.MiddleBattery : BlockStep.None;
                }
            }
        }
    }
}

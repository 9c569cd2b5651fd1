/*
 * Drives a hardware-connection strip for one control board in a Scratch IDE view, built once from
 * a FairyGUI component whose width picks one of three layout levels. Update is meant to be polled
 * repeatedly: it reads HardwareManager's status and step, moves the connect button through its
 * states, and in auto mode retries the connection on a countdown. SetConnectStat turns the current
 * and last block step into tips text, panel height and the connectionChanged callback, while click
 * handlers open guide popups or reconnect depending on the same steps. Connect attempts go through
 * CallConnect, which also reports start and result to the learning proxy.
 */
using System;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using Scripts.Application;
using VeryFS.Utilities.Async;
using ScratchIDE.Proxy;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Button states come from HardwareConnectButtonStatusEnum indices, and the widget keeps its
    /// own copy of block steps so a cleared step can still drive the tips.
    /// </summary>
    public class HardwareConnectWidgetPythonXB : HardwareConnectWidget
    {
        private ScratchViewController _parentController;
        private GComponent _connectWidget;
        /// <summary>
        /// Layout level from widget width: 1 when wider than 446, 2 when wider than 400, else 3;
        /// for example width 420 gives level 2.
        /// </summary>
        private int _narrowLevel;
        private Controller _hight;
        private GButton _btnTips;
        private GButton _btnTipsClose;
        private GGroup _tipsGroup;
        private GTextField _tipsTextField;
        private GTextField _tipsActField;
        private BlockStep _currentBlockStep;
        private BlockStep _lastBlockStep;
        private GComponent _boardInfo;
        private GButton _btnConnect;
        private GComponent _battery;
        private bool _showMiddleBattery = true;
        private string _matchBoard;
        private HardwareStatusEnum _hardwareStatus = HardwareStatusEnum.None;
        /// <summary>
        /// Ticks left before an automatic reconnect; reset to 6 whenever the state changes.
        /// </summary>
        private int _countdown = 6;
        /// <summary>
        /// When false, a DeviceFind step in auto mode is treated like no step, so Update keeps
        /// retrying instead of showing failure.
        /// </summary>
        private bool _showFailInfo = true;
        /// <summary>
        /// Re-entrance flag so repeated clicks on the connect button start only one attempt.
        /// </summary>
        private bool _hasWaiting = false;
        private System.Action<bool, int> _connectionChanged;
        private string _currentTheme = "light";
        private CourseProxy _courseProxy;
        /// <summary>
        /// Auto mode holds while the learning proxy's HasShownExp is false; it decides whether
        /// failures show CONNECTING and retry or drop back to CONNECT.
        /// </summary>
        private bool IsAutoConnect => !_courseProxy.LearningProxy.HasShownExp;

        public HardwareConnectWidgetPythonXB(ScratchViewController ideViewController, GComponent viewCom, string matchBoard, System.Action<bool, int> connectionChanged)
        {
            _parentController = ideViewController;
            _connectWidget = viewCom;
            _hight = _connectWidget.GetController("height");
            if (_connectWidget.width > 446)
            {
                _narrowLevel = 1;
            }
            else if (_connectWidget.width > 400)
            {
                _narrowLevel = 2;
            }
            else _narrowLevel = 3;
            // Only the widest layout uses the full tips button with a group; narrower layouts use
            // btnTipsNarrow, pick its width page by the 300 threshold and leave _tipsGroup null,
            // which SetConnectStat allows for.
            if(_connectWidget.width > 446)
            {
                _btnTips = _connectWidget.GetChild("btnTips").asButton;
                _tipsGroup = _btnTips.GetChild("gTips").asGroup;
            }
            else
            {
                _btnTips = _connectWidget.GetChild("btnTipsNarrow").asButton;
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
            // Level 3 selects the compact page (index 1) for board info, connect button and
            // battery alike.
            _boardInfo.GetController("width").SetSelectedIndex(_narrowLevel == 3 ? 1 : 0);
            _btnConnect = _boardInfo.GetChild("btnConnect").asButton;
            _btnConnect.onClick.Set(OnClickConnect);
            _btnConnect.GetController("width").SetSelectedIndex(_narrowLevel == 3 ? 1 : 0);
            _battery = _boardInfo.GetChild("battery").asCom;
            _battery.GetController("width").SetSelectedIndex(_narrowLevel == 3 ? 1 : 0);
            _connectionChanged = connectionChanged;

            _matchBoard = matchBoard;
            // An unknown board name falls back to the AlphaPiOneS board, so the indexer lookup
            // below always finds an entry.
            if(!HardwareManager.Instance.ControlBoardBuilder.ContainsKey(_matchBoard))
            {
                Debug.LogWarningFormat("jdoe--- match board {0} unknown change to {1}", _matchBoard, Hardware.AlphaPiOneS.BOARD_INFO.BoardName);
                _matchBoard = Hardware.AlphaPiOneS.BOARD_INFO.BoardName;
            }
            ControlBoardInfo controlBoardInfo = HardwareManager.Instance.ControlBoardBuilder[_matchBoard];
            _boardInfo.GetChildByPath("boardInfo.icon.icon").asLoader.url = HardwareManager.Instance.GetBoardIcon(_matchBoard);
            _boardInfo.GetChildByPath("boardInfo.icon").asCom.GetController("boardType").SetSelectedPage(HardwareManager.Instance.GetBoardTips(_matchBoard));
            _boardInfo.GetChildByPath("boardInfo.boardName").asTextField.text = controlBoardInfo.ShowName;

            _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;

            HardwareManager.Instance.StopConnect = true; // 主动连接置停代理里的重试，避免打架错乱
        }

        /// <summary>
        /// Clearing the callback stops further notifications, since every invoke goes through a
        /// null-conditional call.
        /// </summary>
        public void Dispose()
        {
            _connectionChanged = null;
        }

        public bool HasElectricity => true;

        private async void OnClickConnect()
        {
            // Clicks while already connecting or connected are ignored; a click in the failed
            // state opens the tips flow instead of connecting.
            int state = _btnConnect.GetController("state").selectedIndex;
            if (state == (int)HardwareConnectButtonStatusEnum.CONNECTING || state == (int)HardwareConnectButtonStatusEnum.CONNECT_SUCCESS) return;
            if(_parentController.Closing)
            {
                return;
            }
            if(state == (int)HardwareConnectButtonStatusEnum.CONNECT_FAIL)
            {
                OnClickTips();
                return;
            }

            // The flag is reset in finally so a failed or thrown attempt does not lock the button.
            if(_hasWaiting) return;
            _hasWaiting = true;
            try
            {
                string hardwareTestOk = HardwareManager.Instance.GetTestOkName(_matchBoard);
                _courseProxy?.LearningProxy.TrackHardwareConnectButtonClickEvent(hardwareTestOk, "");
                _btnConnect.GetController("state").SetSelectedIndex((int)HardwareConnectButtonStatusEnum.CONNECTING);
                await CallConnect();
            }
            finally
            {
                _hasWaiting = false;
            }
        }

        /// <summary>
        /// Connects only to _matchBoard, then reads HardwareManager's status: PortOpen is reported
        /// as success with the found board name, anything else as failure with LastErrorCode and
        /// the elapsed time.
        /// </summary>
        private async FSTask CallConnect()
        {
            _courseProxy?.LearningProxy.TrackHardwareConnectStartEvent(_matchBoard, "", IsAutoConnect, "pythonRealtime");
            await HardwareManager.Instance.Connect(new System.Collections.Generic.Dictionary<string, string> { { _matchBoard, "" } }, false, null, IsAutoConnect, autoConnect: true);

            if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.PortOpen)
            {
                _courseProxy?.LearningProxy.TrackHardwareConnectResultEvent(HardwareManager.Instance.BoardTestOk, true, HardwareManager.Instance.ConnectType, 0, HardwareManager.Instance.GetConnectCostTime(), isAuto: IsAutoConnect, mode: "pythonRealtime");
            }
            else
            {
                _courseProxy?.LearningProxy.TrackHardwareConnectResultEvent(_matchBoard, false,
                                    HardwareManager.Instance.ConnectType,
                                    HardwareManager.Instance.LastErrorCode,
                                    HardwareManager.Instance.GetConnectCostTime(), isAuto: IsAutoConnect, mode: "pythonRealtime");
            }
        }

        /// <summary>
        /// The theme is stored so SetBoardInfoState can reapply it to the inner board info each
        /// time the state changes.
        /// </summary>
        public void SetTheme(string theme)
        {
            _currentTheme = theme;
            _connectWidget.GetController("theme").SetSelectedPage(theme);
            _btnTips.GetController("theme").SetSelectedPage(theme);
            _boardInfo.GetController("theme").SetSelectedPage(theme);
            _battery.GetController("theme").SetSelectedPage(theme);
            _boardInfo.GetChild("boardInfo").asCom.GetController("theme").SetSelectedPage(theme);
        }

        public void Update()
        {
            // Only PortOpen, Connecting, WaitingPortOpen and None change the display; other
            // statuses just update _hardwareStatus.
            HardwareStatusEnum status = HardwareManager.Instance.HardwareStatus;
            if (status == HardwareStatusEnum.PortOpen)
            {
                SetBtnConnectState((int)HardwareConnectButtonStatusEnum.CONNECT_SUCCESS);
                SetConnectStat(true, BlockStep.None);
                _countdown = 6;
            }
            if (status == HardwareStatusEnum.Connecting || status == HardwareStatusEnum.WaitingPortOpen)
            {
                // Comparing with the previous poll sets CONNECTING only on entering a connecting
                // status, not on every tick.
                if(_hardwareStatus != status)
                {
                    SetBtnConnectState((int)HardwareConnectButtonStatusEnum.CONNECTING);
                    _countdown = 6;
                }
            }
            if(status == HardwareStatusEnum.None)
            {
                // Without a hub, and unless the default connect type is HTBluetooth, the step is
                // forced to HubFind and shown as failed.
                if (!HardwareManager.Instance.HasHub && HardwareManager.Instance.DefaultConnectType != "HTBluetooth")
                {
                    SetBtnConnectState((int)HardwareConnectButtonStatusEnum.CONNECT_FAIL);
                    SetConnectStat(false, BlockStep.HubFind);
                    _countdown = 6;
                }
                else
                {
                    BlockStep blockStep = HardwareManager.Instance.CurrentBlockStep;
                    SetConnectStat(false, blockStep);
                    // No step, or a suppressed DeviceFind in auto mode, counts as still trying;
                    // any other step shows failure in auto mode or a plain connect button
                    // otherwise.
                    if (_currentBlockStep == BlockStep.None || !_showFailInfo && _currentBlockStep == BlockStep.DeviceFind && IsAutoConnect)
                    {
                        SetBtnConnectState(IsAutoConnect ? (int)HardwareConnectButtonStatusEnum.CONNECTING : (int)HardwareConnectButtonStatusEnum.CONNECT);
                        // The countdown only falls in auto mode; from 6 it reaches 1 on the fifth
                        // such tick, which fires CallConnect below and resets to 6.
                        if(_countdown > 1 && IsAutoConnect)
                        {
                            _countdown -= 1;
                        }
                    }
                    else
                    {
                        SetBtnConnectState(IsAutoConnect ? (int)HardwareConnectButtonStatusEnum.CONNECT_FAIL : (int)HardwareConnectButtonStatusEnum.CONNECT);
                        _countdown = 6;
                    }
                    if(_countdown == 1)
                    {
                        // Started without awaiting, so the poll returns at once while the attempt
                        // runs.
                        CallConnect();
                        _countdown = 6;
                    }
                }
            }

            // Remembered for the transition check on the next poll.
            _hardwareStatus = status;
        }

        /// <summary>
        /// Keeps the previous non-None step in _lastBlockStep, so a step that clears still drives
        /// the tips until it is dropped here.
        /// </summary>
        private void SetConnectStat(bool isConnected, BlockStep blockStep)
        {
            _lastBlockStep = _currentBlockStep != BlockStep.None ? _currentBlockStep : _lastBlockStep;
            _currentBlockStep = blockStep;
            if (isConnected)
            {
                // On connect, only a battery step survives from before; connection-stage steps are
                // forgotten.
                if (_lastBlockStep != BlockStep.BattaryLevelLow && _lastBlockStep != BlockStep.BattaryLevelWarn) _lastBlockStep = BlockStep.None;
                // Must run after _currentBlockStep is assigned, because it overwrites it with a
                // battery step when charge is not full.
                UpdateElectricity();
                // A battery step, or a remembered warning not yet dismissed, makes the panel
                // taller: index 2 on levels 2 and 3, index 1 on level 1.
                if (_currentBlockStep == BlockStep.BattaryLevelLow || _currentBlockStep == BlockStep.BattaryLevelWarn
                    || ((_lastBlockStep == BlockStep.BattaryLevelWarn) && _showMiddleBattery))
                {
                    _hight.SetSelectedIndex(_narrowLevel > 1 ? 2 : 1);
                }
                else
                {
                    _hight.SetSelectedIndex(0);
                }
                SetBoardInfoState(1);
                // The callback gets height index plus 2, so 2 for the plain panel and 3 or 4 for
                // the taller one.
                _connectionChanged?.Invoke(true, _hight.selectedIndex + 2);
            }
            else
            {
                // On disconnect, battery, hub and Bluetooth steps from before are dropped, while
                // DeviceFind and HubConnectUnmatch remain as the last step.
                if (_lastBlockStep == BlockStep.BattaryLevelLow || _lastBlockStep == BlockStep.BattaryLevelWarn || _lastBlockStep == BlockStep.HubFind || _lastBlockStep == BlockStep.BlueToothFind) _lastBlockStep = BlockStep.None;
                SetBoardInfoState(0);
                // 确保为空的时候才显示不可连接
                if (blockStep == BlockStep.None && _lastBlockStep == BlockStep.None) _hight.SetSelectedIndex(0);
                else _hight.SetSelectedIndex(_narrowLevel > 1 ? 2 : 1);
                _connectionChanged?.Invoke(false, _hight.selectedIndex + 2);
            }

            // The close button is only shown for the battery warning case below.
            _btnTipsClose.visible = false;
            // The current step wins; with none, the last remembered step chooses the text, and an
            // unmatched step leaves the previous text in place.
            switch (_currentBlockStep == BlockStep.None ? _lastBlockStep : _currentBlockStep)
            {
                case BlockStep.BlueToothFind:
                    _tipsTextField.text = "未开启蓝牙权限，开启后再尝试连接";
                    _tipsActField.text = "立即开启";
                    break;
                case BlockStep.HubFind:
                    _tipsTextField.text = "请检查无线适配器是否连接正常";
                    _tipsActField.text = "立即检查";
                    break;
                case BlockStep.DeviceFind:
                    _tipsTextField.text = "未找到可连接设备，请检查主板状态";
                    _tipsActField.text = "立即检查";
                    break;
                case BlockStep.HubConnectUnmatch:
                    _tipsTextField.text = "主板和课程不匹配，检查后重新连接";
                    _tipsActField.text = "立即检查";
                    break;
                case BlockStep.BattaryLevelLow:
                    _tipsTextField.text = "主控板电量过低，请立即充电";
                    _tipsActField.text = "充电说明";
                    break;
                case BlockStep.BattaryLevelWarn:
                    _tipsTextField.text = "主控板电量不足，请注意及时充电";
                    _tipsActField.text = "充电说明";
                    _btnTipsClose.visible = true;
                    break;
            }
            // Null in narrow layouts, where no group needs its bounds refreshed.
            _tipsGroup?.EnsureBoundsCorrect();
        }

        private async void OnClickTips()
        {
            Debug.LogFormat("jdoe--- click connect fail info with {0} and last is {1}", _currentBlockStep.ToString(), _lastBlockStep.ToString());
            // Same current-then-last rule as the tips text, so the click matches what is shown.
            BlockStep checkStep = _currentBlockStep == BlockStep.None ? _lastBlockStep : _currentBlockStep;
            if (checkStep == BlockStep.DeviceFind || checkStep == BlockStep.HubFind)
            {
                // After a DeviceFind guide, failure info is hidden so auto mode keeps retrying;
                // after HubFind it stays visible.
                _showFailInfo = checkStep == BlockStep.HubFind;
                string[] readyVideos = HardwareManager.Instance.GetConnectTipVideos(_matchBoard);
                int ret = 0;
                // A guide video popup is used when the board has videos, else a text message box.
                if (readyVideos != null && readyVideos.Length > 0)
                {
                    ret = await VeryFacade.Instance.ShowWindowAsync("PopupConnectGuide.Hardware", new object[] { readyVideos });
                }
                else
                {
                    ret = await VeryFacade.Instance.ShowWindowAsync("PopupHardwareMsgBoxWidth.Hardware", new object[] { "设备连接失败提示", "当前未搜索到任何可连接设备，请检查以下内容：\n1、硬件设备是否已开启\n2、硬件连接设备正常\n3、硬件电量是否正常\n如果有任何疑问请联系老师~", "知道了" });
                }
                // Reconnects in manual mode always, and in auto mode only when the popup returns
                // 1.
                if (!IsAutoConnect || ret == 1)  CallConnect();
            }
            else if (checkStep == BlockStep.HubConnectUnmatch)
            {
                int ret = await VeryFacade.Instance.ShowWindowAsync("PopupHubNotMatch.Hardware", new object[] { HardwareManager.Instance.LastFoundBoard, _matchBoard });
                // The mismatched board is closed before any reconnect, which then runs only when
                // status is back to None and the popup returned 1.
                if (HardwareManager.Instance.HasHub)
                {
                    HardwareManager.Instance.Close(true);
                }
                if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.None && ret == 1) CallConnect();
            }
            else if (checkStep == BlockStep.BlueToothFind)
            {
                // Manual mode goes through CallConnect and its tracking; auto mode calls
                // HardwareManager directly without the tracking events.
                if (!IsAutoConnect) 
                    CallConnect();
                else
                    await HardwareManager.Instance.Connect(new System.Collections.Generic.Dictionary<string, string> { { _matchBoard, "" } }, false, autoConnect: true);
            }
            else if (checkStep == BlockStep.BattaryLevelLow || checkStep == BlockStep.BattaryLevelWarn)
            {
                // The battery guide is shown without awaiting its result.
                _ = VeryFacade.Instance.ShowWindowAsync("PopupBatteryGuide.Hardware", new object[] { HardwareManager.Instance.GetBatteryVideo(_matchBoard) });
            }
            else if (!IsAutoConnect)
            {
                CallConnect();
            }
        }

        /// <summary>
        /// Either way the middle-battery warning is suppressed from now on; the steps are cleared
        /// only when a warning is on record.
        /// </summary>
        private void OnClickTipsClose()
        {
            if(_currentBlockStep == BlockStep.BattaryLevelWarn || _lastBlockStep == BlockStep.BattaryLevelWarn)
            {
                _showMiddleBattery = false;
                _currentBlockStep = BlockStep.None;
                _lastBlockStep = BlockStep.None;
            }
            else
            {
                Debug.LogFormat("jdoe--- click close when not middle battery? {0}", _currentBlockStep.ToString());
                _showMiddleBattery = false;
            }
        }

        private void SetBtnConnectState(int state)
        {
            _btnConnect.GetController("state").SetSelectedIndex(state);
        }

        private void SetBoardInfoState(int state)
        {
            _boardInfo.GetController("state").SetSelectedIndex(state);
            _boardInfo.GetChild("boardInfo").asCom.GetController("theme").SetSelectedPage(_currentTheme);
        }

        private void UpdateElectricity()
        {
            // The Electricity value is used directly as the battery page index.
            _battery.GetController("battery").SetSelectedIndex(HardwareManager.Instance.Electricity);
            // Value 1 means no warning; 2 gives BattaryLevelWarn unless dismissed, in which case
            // None; any other value gives BattaryLevelLow.
            if (HardwareManager.Instance.Electricity != 1)
            {
                _currentBlockStep = BlockStep.BattaryLevelLow;
                if (HardwareManager.Instance.Electricity == 2)
                {
                    _currentBlockStep = _showMiddleBattery ? BlockStep.BattaryLevelWarn : BlockStep.None;
                }
            }
        }
    }
}

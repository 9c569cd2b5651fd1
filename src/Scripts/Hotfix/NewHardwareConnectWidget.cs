/*
 * Runs a hardware connection widget for a code view. The constructor binds a ConnectStatusPanel
 * and a HardwareTipItem to the given component, resolves the board to match, and closes any live
 * connection to a different board. Update is meant to be called repeatedly: it polls
 * HardwareManager, compares the status with the one saved at its end to find transitions, and
 * hands the result to SetConnectStat. SetConnectStat picks the panel state, the tip text and the
 * mission expire offset. Connection attempts go through CallConnect, started by the try button,
 * the tip button or an auto-connect countdown, and Dispose clears the callback and sets the offset
 * back to 0.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Scripts.Application;
using Scripts.Hotfix.Hardware;
using Scripts.Hotfix.Proxies;
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;


namespace Scripts.Hotfix
{
    public class NewHardwareConnectWidget
    {
        private const string TAG = "[NewHardwareConnectWidget]";

        private CppNewCodeViewController _parentController;

        private GComponent _connectWidget;
        
        private GComponent mtip;
        private GComponent mstatus;
        /// <summary>
        /// Index 1 shows the tip item and index 0 hides it; only SetConnectStat sets it.
        /// </summary>
        private Controller mShowTipContoller;

        private ConnectStatusPanel mConnectStatusPanel;
        private HardwareTipItem mHardwareTipItem;
        /// <summary>
        /// Status seen at the end of the previous Update, used to detect edges such as connected to
        /// not connected.
        /// </summary>
        private HardwareStatusEnum _hardwareStatus = HardwareStatusEnum.Idle;
        
        private string _matchBoard;

        private string _minVersion;

        /// <summary>
        /// Guards OnClickConnect against re-entry while its awaited connect is still running.
        /// </summary>
        private bool _hasWaiting;

        private bool _showDisconnectToast;
        /// <summary>
        /// Auto-connect countdown, reset to 6 whenever a connection, a connecting phase or a block
        /// step is seen; see the trace in Update.
        /// </summary>
        private int _countdown = 6;
        /// <summary>
        /// When false, a NOT_FOUND_ANY step under auto-connect is handled like no block at all;
        /// OnClickTips switches it.
        /// </summary>
        private bool _showFailInfo = true;
        private bool _hubConnected = false;
        /// <summary>
        /// Chooses the "cppDownload" or "cppRealtime" label in tracking events and makes
        /// HasConnectedMsg true.
        /// </summary>
        private bool _downloadMode = true;

        private Action<bool, int> _connectionChanged; //参数1为是否连接，参数2为提示数量

        /// <summary>
        /// Boards whose battery level is read in UpdateElectricity; for any other board the panel
        /// power level is set to 0.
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
        /// True when a hub is present or the board is one of the six listed, and only while the
        /// learning proxy has not set HasShownExp. It hides the try button and enables countdown
        /// retries in Update.
        /// </summary>
        public bool IsAutoConnect => (HardwareManager.Instance.HasHub
                                      || (_matchBoard == DravilixGenie.BOARD_INFO.BoardName
                                          || _matchBoard == DravilixOmniCore.BOARD_INFO.BoardName
                                          || _matchBoard == DravilixMiniP.BOARD_INFO.BoardName
                                          || _matchBoard == DravilixMiniLite.BOARD_INFO.BoardName
                                          || _matchBoard == DravilixAI.BOARD_INFO.BoardName
                                          || _matchBoard == DravilixLiteAir.BOARD_INFO.BoardName)) &&
                                     !_courseProxy.LearningProxy.HasShownExp;


        /// <summary>
        /// Boards that, while idle with no hub and a default connect type other than "HTBluetooth",
        /// get the NEED_HARDWARE_CONNECT step.
        /// </summary>
        private bool OnlyHub => _matchBoard == DravilixMiniLite.BOARD_INFO.BoardName
                                || _matchBoard == DravilixDog.BOARD_INFO.BoardName
                                || _matchBoard == DravilixLiteAir.BOARD_INFO.BoardName;

        private bool HasConnectedMsg => HasElectricity || _downloadMode;
        /// <summary>
        /// Passed as the last argument of Connect in CallConnect.
        /// </summary>
        private bool NoTestok => _matchBoard == DravilixOmniCore.BOARD_INFO.BoardName;

        public NewHardwareConnectWidget(CppNewCodeViewController ideViewController, GComponent viewCom,
            string matchBoard, string minVersion,
            Action<bool, int> connectionChanged, bool hasExtension, bool downloadMode)
        {
            _parentController = ideViewController;
            _connectWidget = viewCom;
            
            mstatus = _connectWidget.GetChild("status").asCom;
            mtip = _connectWidget.GetChild("tip").asCom;
            
            mShowTipContoller = _connectWidget.GetController("showTip");

            mConnectStatusPanel = new ConnectStatusPanel(mstatus);
            mHardwareTipItem = new HardwareTipItem(mtip);
            mHardwareTipItem.SetClick(OnClickTips,OnClickTipsClose);
            
            mConnectStatusPanel.SetHubClick(OnClickHub);
            mConnectStatusPanel.SetTryClick(OnClickConnect);
            mConnectStatusPanel.SetFaceInputClick(OnClickFaceInput);
            _connectionChanged = connectionChanged;
            // An IDE extension mode for the board also counts; a true value makes Connect receive
            // an empty list instead of null.
            _hasExtension = hasExtension || ExtensionManager.GetExtensionMode(matchBoard) == ExtensionConnectMode.IDE;
            _downloadMode = downloadMode;
            _matchBoard = matchBoard;
            _minVersion = minVersion;
            // An unknown board name falls back to AlphaPiOneS, so the lookup below finds an entry.
            if (!HardwareManager.Instance.ControlBoardBuilder.ContainsKey(_matchBoard))
            {
                Debug.LogWarningFormat("alex--- match board {0} unknown change to {1}", _matchBoard, AlphaPiOneS.BOARD_INFO.BoardName);
                _matchBoard = AlphaPiOneS.BOARD_INFO.BoardName;
            }
            var info = HardwareManager.Instance.ControlBoardBuilder[_matchBoard];

            mConnectStatusPanel.SetIcon( HardwareManager.Instance.GetBoardIcon(_matchBoard));
            mConnectStatusPanel.SetName(info.ShowName);

            _courseProxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;


            // Seeds the hub flag so that Update only reacts to a later change in hub presence.
            _hubConnected = HardwareManager.Instance.HasHub;
            ShowHub(_hubConnected);
            // Clears the download flag, so the panel's download state and time reflect only
            // downloads made after this widget opened.
            HardwareManager.Instance.HasDownloadSuccess = false;
            HardwareManager.Instance.StopConnect = true;
            // A live connection to a board other than the matched one is closed, so this widget
            // starts from its own board.
            if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected)
            {
                if (_matchBoard != HardwareManager.Instance.BoardName)
                {
                    HardwareManager.Instance.Close(true);
                }
            }
            (_parentController.CppNewCodeCommonMission as CppNewCodeHardwarCommonMission).SetExpireOffset(60);
        }

        private CourseProxy _courseProxy;
        private bool _hasExtension;


        public void Dispose()
        {
            _connectionChanged = null;
            (_parentController.CppNewCodeCommonMission as CppNewCodeHardwarCommonMission).SetExpireOffset(0);
        }
        

        /// <summary>
        /// Starts a manual attempt only when the manager is idle and the parent is not closing.
        /// </summary>
        private async void OnClickConnect()
        {
            if(HardwareManager.Instance
                              .HardwareStatus != HardwareStatusEnum.Idle) return;
            if (_parentController.Closing)
            {
                return;
            }

            // While a block step is pending, the try button opens the matching tip instead of
            // connecting.
            if (_currentBlockStep != BlockStep.NONE)
            {
                OnClickTips();
                return;
            }
            if (_hasWaiting) return;
            // The flag is set before the await and cleared in finally, so a failing connect still
            // releases the guard.
            _hasWaiting = true;
            try
            {
                string hardwareTestOk = HardwareManager.Instance.GetTestOkName(_matchBoard);
                _courseProxy?.LearningProxy.TrackHardwareConnectButtonClickEvent(
                    hardwareTestOk, _minVersion);
                // State 0 is shown while the attempt runs; CallConnect changes it afterwards only
                // when the connection succeeds.
                mConnectStatusPanel.SetState(0);
                await CallConnect();
            }
            finally
            {
                _hasWaiting = false;
            }
        }

        private void OnClickFaceInput()
        {
            HotLog.LogTrack(TAG,"OnClickBtnCamera");
            // Mobile platforms open the mobile face-roll-in window, other platforms the desktop
            // one.
            if (UnityEngine.Application.isMobilePlatform)
            {
                VeryFacade.Instance.ShowWindowAsync("PopupFaceRollIn_Mobile.FaceRollIn", null,true);
            }
            else
            {
                VeryFacade.Instance.ShowWindowAsync("PopupFaceRollIn.FaceRollIn", null,true); 
            }
        }


        /// <summary>
        /// Selects the "true" or "false" page of the face input button's "recorded" controller; a
        /// null cast result skips the call.
        /// </summary>
        public void SetFaceRecordState(bool recorded)
        {
            (mConnectStatusPanel.FaceInputBtn as GComponent)?.GetController("recorded").SetSelectedPage(recorded ? "true" : "false");
        }

        /// <summary>
        /// Records a start event, awaits Connect for this single board and version, then reads the
        /// resulting status. When it is Connected, the panel state becomes 2 after a successful
        /// download and 1 otherwise, and success is tracked with the tested board. Any other status
        /// tracks a failure with LastErrorCode.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask CallConnect()
        {
            _courseProxy?.LearningProxy.TrackHardwareConnectStartEvent(_matchBoard, _minVersion, IsAutoConnect, _downloadMode ? "cppDownload" : "cppRealtime");
            await HardwareManager.Instance.Connect(new Dictionary<string, string>()
                {
                    { _matchBoard, _minVersion }
                }, 
                false,
                _hasExtension?new System.Collections.Generic.List<string>():null,
                IsAutoConnect, false, NoTestok);
            if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected)
            {
                mConnectStatusPanel.SetState(HardwareManager.Instance.HasDownloadSuccess?2:1);
                _courseProxy?.LearningProxy.TrackHardwareConnectResultEvent(
                    HardwareManager.Instance.BoardTestOk, true, HardwareManager.Instance.ConnectType, 0,
                    HardwareManager.Instance.GetConnectCostTime(), IsAutoConnect, _downloadMode ? "cppDownload" : "cppRealtime");
            }
            else
            {
                _courseProxy?.LearningProxy.TrackHardwareConnectResultEvent(
                    _matchBoard, false, HardwareManager.Instance.ConnectType,
                    HardwareManager.Instance.LastErrorCode, HardwareManager.Instance.GetConnectCostTime(), IsAutoConnect, _downloadMode ? "cppDownload" : "cppRealtime");
            }
        }
        
        

        private void OnClickHub()
        {
            VeryFacade.Instance.ShowWindowAsync("PopupHubPrompt.Hardware", null, true);
        }


        /// <summary>
        /// Fills the hardware preview with the board icon, board-tip page and show name, but only
        /// when not connected; OnRollOutBtnConnect hides it again.
        /// </summary>
        private void OnRollOverBtnConnect()
        {
            if(HardwareManager.Instance
                  .HardwareStatus == HardwareStatusEnum.Connected) return;
            var info = HardwareManager.Instance.ControlBoardBuilder[_matchBoard];
            _connectWidget.GetController("showHardware").SetSelectedPage("true");
            _connectWidget.GetChild("icon").asCom.GetChild("icon").asLoader.url =
                HardwareManager.Instance.GetBoardIcon(_matchBoard);
            _connectWidget.GetChild("icon").asCom.GetController("boardType")
                .SetSelectedPage(HardwareManager.Instance.GetBoardTips(_matchBoard));
            _connectWidget.GetChild("title").asTextField.text = info.ShowName;
        }

        private void OnRollOutBtnConnect()
        {
            _connectWidget.GetController("showHardware").SetSelectedPage("false");
        }

        private string _currentTheme = "light";

        public void SetTheme(string theme)
        {
            _currentTheme = theme;

        }
        
        /// <summary>
        /// Polls the manager once per call; the order matters because later steps compare against
        /// _hardwareStatus, which is only updated at the end.
        /// </summary>
        public void Update()
        {
            HardwareStatusEnum status = HardwareManager.Instance.HardwareStatus;
            
            // Hub edges: a newly seen hub shows the icon, and a lost hub shows a hint and hides
            // it. _hubConnected makes each edge fire once.
            if (HardwareManager.Instance.HasHub && !_hubConnected)
            {
                _hubConnected = true;
                mConnectStatusPanel.SetHubIconVisible(true);
            }
            if (!HardwareManager.Instance.HasHub && _hubConnected)
            {
                _hubConnected = false;
                VeryFacade.Instance.ShowHint("无线适配器已断开");
                mConnectStatusPanel.SetHubIconVisible(false);
            }

            // Comparing with the saved status makes the disconnect hint appear once, on the
            // transition only.
            if (_hardwareStatus == HardwareStatusEnum.Connected && status != HardwareStatusEnum.Connected)
            {
                VeryFacade.Instance.ShowHint("设备已断开");
            }
            // The time is shown as hours and minutes, e.g. 14:05.
            if (HardwareManager.Instance.HasDownloadSuccess)
            {
                mConnectStatusPanel.SetLastDownCodeTime( 
                    $"{HardwareManager.Instance.LastDownloadSuccessTime:HH:mm}");
            }

            if (status == HardwareStatusEnum.Connected)
            {
                mConnectStatusPanel.SetTryBtnVisible(false);
                SetConnectStat(true, BlockStep.NONE);
                _countdown = 6;
            }

            mConnectStatusPanel.SetIconState(status == HardwareStatusEnum.Connected?1:0);
            
            // Fires only on the first Update of a Connecting or Downloading phase, because the
            // previous status must differ.
            if ((status == HardwareStatusEnum.Connecting || status == HardwareStatusEnum.Downloading) && _hardwareStatus != status)
            {
                mConnectStatusPanel.SetTryBtnVisible(false);
                SetConnectStat(false, BlockStep.NONE);
                _countdown = 6;
            }

            if (status == HardwareStatusEnum.Idle)
            {
                // A hub-only board without a hub is blocked until an adapter is attached, unless
                // the default connect type is "HTBluetooth".
                if (OnlyHub && !HardwareManager.Instance.HasHub&& HardwareManager.Instance.DefaultConnectType!="HTBluetooth")
                {
                    SetConnectStat(false, BlockStep.NEED_HARDWARE_CONNECT);
                    _countdown = 6;
                }
                else
                {
                    var curBlockStep = HardwareManager.Instance.CurrentBlockStep;
                    // Countdown trace: from 6, each idle call with IsAutoConnect and no block
                    // lowers it by one (6, 5, 4, 3, 2, 1). The fifth such call reaches 1, starts
                    // CallConnect and resets it to 6.
                    if (curBlockStep == BlockStep.NONE
                        || (!_showFailInfo && curBlockStep == BlockStep.NOT_FOUND_ANY && IsAutoConnect))
                    {
                        mConnectStatusPanel.SetTryBtnVisible(!IsAutoConnect);
                        SetConnectStat(false, BlockStep.NONE);
                        if (_countdown > 1 && IsAutoConnect)
                        {
                            _countdown--;
                        }
                    }
                    else
                    {
                        // A real block step shows the try button and the tip, and restarts the
                        // countdown.
                        mConnectStatusPanel.SetTryBtnVisible(true);
                        SetConnectStat(false, curBlockStep);
                        _countdown = 6;
                    }
                    if (_countdown == 1)
                    {
                        // Not awaited; the outcome is picked up by later Update calls through the
                        // manager's status.
                        CallConnect();
                        _countdown = 6;
                    }
                }
            }

            // Must stay last, so the next call compares against this one.
            _hardwareStatus = status;
        }

        private BlockStep _currentBlockStep = BlockStep.NONE;
        /// <summary>
        /// Previous non-NONE block step, which keeps a tip visible after its step has cleared.
        /// </summary>
        private BlockStep _lastBlockStep = BlockStep.NONE;
        /// <summary>
        /// Turned off when the tip is closed, so a level-2 battery stops producing BATTERY_LOW;
        /// each disconnected SetConnectStat turns it back on.
        /// </summary>
        private bool mShowMiddleBattery = true;

        /// <summary>
        /// Applies one status in a fixed order: block-step history, panel state and power,
        /// connectionChanged, hub icon, tip visibility with expire offset, then tip text.
        /// </summary>
        private void SetConnectStat(bool isConnected, BlockStep blockStep)
        {
            // Example: with current NOT_FOUND_ANY and a call passing NONE, last becomes
            // NOT_FOUND_ANY and current NONE. In the disconnected branch last survives, so the
            // NOT_FOUND_ANY tip stays visible.
            _lastBlockStep = _currentBlockStep == BlockStep.NONE ? _lastBlockStep : _currentBlockStep;
            _currentBlockStep = blockStep;
            
            if (isConnected)
            {
                // On connect, the remembered step is kept only when it is a battery step; every
                // other step is cleared.
                if ((_lastBlockStep != BlockStep.NEED_BATTERY && _lastBlockStep != BlockStep.BATTERY_LOW) || _lastBlockStep == BlockStep.NEED_HARDWARE_CONNECT)
                {
                    _lastBlockStep = BlockStep.NONE;
                }
                // UpdateElectricity may replace _currentBlockStep with a battery step after it was
                // set above.
                if (HasElectricity)
                    UpdateElectricity();
                else
                {
                    mConnectStatusPanel.SetPowerLevel(0);
                }
                // Trace: a successful download gives 2, otherwise a battery-reading board gives 1,
                // otherwise 3.
                mConnectStatusPanel.SetState(HardwareManager.Instance.HasDownloadSuccess?2:HasElectricity?1:3);
                // The callback is invoked again below in this same call; that later call passes 1
                // or 2 depending on the block step.
                _connectionChanged?.Invoke(true,HasConnectedMsg?2:1);
            }
            else
            {
                // Disconnecting drops battery, hardware-connect and bluetooth steps from the
                // history, so only other steps such as NOT_FOUND_ANY or NEED_TEST_ON keep a tip
                // alive after clearing.
                if (_lastBlockStep == BlockStep.NEED_BATTERY || _lastBlockStep == BlockStep.BATTERY_LOW)
                {
                    _lastBlockStep = BlockStep.NONE;
                }
                if (_lastBlockStep == BlockStep.NEED_HARDWARE_CONNECT || _lastBlockStep == BlockStep.NEED_BLUETOOTH)
                {
                    _lastBlockStep = BlockStep.NONE;
                }

                mShowMiddleBattery = true;
                mConnectStatusPanel.SetPowerLevel(0);
                if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connecting || HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Downloading)
                {
                    mConnectStatusPanel.SetState(0);
                }
                else
                {
                    // Under auto-connect, no block or a suppressed NOT_FOUND_ANY gives state 0
                    // with the try button hidden; in manual mode it gives state 3 with the button
                    // shown.
                    if ((!_showFailInfo &&
                         blockStep == BlockStep.NOT_FOUND_ANY &&
                         IsAutoConnect) ||
                        blockStep == BlockStep.NONE)
                    {
                        mConnectStatusPanel.SetState(IsAutoConnect?0:3);
                        mConnectStatusPanel.SetTryBtnVisible(!IsAutoConnect);
                    }
                    else
                    {
                        mConnectStatusPanel.SetState(3);
                    }
                }
            }

            // Passes 1 only when connected with no current step, and 2 in every other case.
            if (_currentBlockStep == BlockStep.NONE && isConnected)
            {
                _connectionChanged?.Invoke(isConnected,1);
            }
            else
            {
                _connectionChanged?.Invoke(isConnected,2);
            }

            ShowHub( HardwareManager.Instance.HasHub );
            
            mShowTipContoller.selectedIndex = 0;
            
            // The tip shows for any current step, or for a remembered step: when connected only
            // while middle-battery warnings are on, and when disconnected always.
            if (_currentBlockStep != BlockStep.NONE || (_lastBlockStep != BlockStep.NONE && isConnected && mShowMiddleBattery) ||
                (!isConnected && _lastBlockStep != BlockStep.NONE))    //showTipMessage
            {
                mShowTipContoller.selectedIndex = 1;
            }

            // A hidden tip also clears the history. The expire offset is 60 without a tip and 125
            // while a tip shows.
            if (mShowTipContoller.selectedIndex == 0)
            {
                _lastBlockStep = BlockStep.NONE;
                (_parentController.CppNewCodeCommonMission as CppNewCodeHardwarCommonMission).SetExpireOffset(60);
            }
            else
            {
                (_parentController.CppNewCodeCommonMission as CppNewCodeHardwarCommonMission).SetExpireOffset(125);
                // The current step wins and the remembered one is used only when current is NONE;
                // OnClickTips uses the same rule.
                BlockStep checkStep = _currentBlockStep == BlockStep.NONE ? _lastBlockStep : _currentBlockStep;
                switch (checkStep)
                {
                    case BlockStep.NEED_BLUETOOTH:
                        mHardwareTipItem.SetDesc("未开启蓝牙权限");
                        mHardwareTipItem.SetButtonTitle("查看说明",false);
                        break;
                    case BlockStep.NEED_TEST_ON:
                        mHardwareTipItem.SetDesc("连接主控板不正确");
                        mHardwareTipItem.SetButtonTitle("查看说明",false);
                        break;
                    case BlockStep.NOT_FOUND_ANY:
                        mHardwareTipItem.SetDesc("未找到可连接设备");
                        mHardwareTipItem.SetButtonTitle("查看说明",false);
                        break;
                    case BlockStep.NEED_HARDWARE_CONNECT:
                        mHardwareTipItem.SetDesc("请先连接无线适配器");
                        mHardwareTipItem.SetButtonTitle("查看说明",false);
                        break;
                    case BlockStep.NEED_BATTERY:
                        mHardwareTipItem.SetDesc("硬件电量过低，请立即充电");
                        mHardwareTipItem.SetButtonTitle("详情",false);
                        break;
                    case BlockStep.BATTERY_LOW:
                        mHardwareTipItem.SetDesc("硬件电量即将不足，请充电");
                        mHardwareTipItem.SetButtonTitle("详情",true);
                        break;
                    // Steps with no text leave the tip item as it was.
                    default:
                        return;
                }
            }
        }

        private void ShowHub(bool show)
        {
            mConnectStatusPanel.SetHubIconVisible(show);
        }

        public void SetFaceInputBtnVisible(bool b)
        {
            mConnectStatusPanel?.SetFaceInputBtnVisible(b);
        }


        /// <summary>
        /// Reacts to the tip button according to the step the tip is showing.
        /// </summary>
        private async void OnClickTips()
        {
            Debug.LogFormat("alex--- click connect fail info with {0} and last is {1}",
                _currentBlockStep.ToString(), _lastBlockStep.ToString());

            BlockStep checkStep = _currentBlockStep == BlockStep.NONE ? _lastBlockStep : _currentBlockStep;
            if (checkStep == BlockStep.NOT_FOUND_ANY||
                checkStep == BlockStep.NEED_HARDWARE_CONNECT)
            {
                // Opening help for NOT_FOUND_ANY turns _showFailInfo off, so under auto-connect
                // Update then treats that step as no block and keeps counting down.
                // NEED_HARDWARE_CONNECT turns it back on.
                _showFailInfo = checkStep == BlockStep.NEED_HARDWARE_CONNECT;
                int ret = 0;
                string[] connectTipVideos = HardwareManager.Instance.GetConnectTipVideos(_matchBoard);
                // A board without tip videos gets a generic message box listing checks; otherwise
                // the connect guide plays the videos.
                if (connectTipVideos == null || connectTipVideos.Length == 0)
                {
                    ret = await VeryFacade.Instance.ShowWindowAsync("PopupHardwareMsgBoxWidth.Hardware",
                        new object[]
                        {
                            "设备连接失败提示",
                            "当前未搜索到任何可连接设备，请检查以下内容：\n" +
                            "1、硬件设备是否已开启\n2、硬件连接设备正常\n3、硬件电量是否正常\n" +
                            "如果有任何疑问请联系老师~",
                            "知道了"
                        }, true);
                }
                else
                {
                    ret = await VeryFacade.Instance.ShowWindowAsync("PopupConnectGuide.Hardware",
                                                                    new object[] { connectTipVideos }, true);
                }
                
                // A window result of 1 retries only in manual mode; auto mode relies on the
                // countdown in Update.
                if (!IsAutoConnect && ret == 1)
                {
                    CallConnect();
                }
            }
            else if (checkStep == BlockStep.NEED_TEST_ON)
            {
                int ret=await VeryFacade.Instance.ShowWindowAsync("PopupHubNotMatch.Hardware",
                                                       new object[] { HardwareManager.Instance.LastFoundBoard,
                                                       _matchBoard }, true);
                // With a hub present, the connection is closed before any retry.
                if (HardwareManager.Instance.HasHub)
                {
                    HardwareManager.Instance.Close(true);
                }

                // Retries only when the manager is idle and the window returned 1.
                if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Idle&&ret==1)
                {
                    CallConnect();
                }
            }
            else if (checkStep==BlockStep.NEED_BLUETOOTH)
            {
                // Manual mode retries through CallConnect, which tracks events; auto mode calls
                // Connect directly with a different flag set and no tracking.
                if(!IsAutoConnect)
                {
                    CallConnect();
                }
                else
                {
                    await HardwareManager.Instance.Connect(new Dictionary<string, string>()
                        {
                            { _matchBoard, _minVersion }
                        }, false,
                        _hasExtension?new System.Collections.Generic.List<string>():null,
                        false,true,false,true);
                }
            }
            else if (checkStep == BlockStep.NEED_BATTERY || checkStep == BlockStep.BATTERY_LOW)
            {
                // Not awaited; the window result is not used.
                VeryFacade.Instance.ShowWindowAsync("PopupBatteryGuide.Hardware",
                    new object[] { HardwareManager.Instance.GetBatteryVideo(_matchBoard) }, true);
            }
            else
            {
                if (!IsAutoConnect)
                {
                    CallConnect();
                }
            }
        }

        /// <summary>
        /// Closing a BATTERY_LOW tip also clears both steps. In every case middle-battery warnings
        /// stay off until the next disconnected SetConnectStat.
        /// </summary>
        private void OnClickTipsClose()
        {
            
            if ((_currentBlockStep == BlockStep.BATTERY_LOW || _lastBlockStep == BlockStep.BATTERY_LOW))
            {
                mShowMiddleBattery = false;
                _currentBlockStep = BlockStep.NONE;
                _lastBlockStep = BlockStep.NONE;
            }
            else
            {
                Debug.LogFormat("alex--- click close when not middle battery? {0}", _currentBlockStep.ToString());
                mShowMiddleBattery = false;
            }
        }


        /// <summary>
        /// Trace: Electricity 1 leaves the step unchanged. A value of 2 gives BATTERY_LOW while
        /// mShowMiddleBattery is on and NONE otherwise. Any other value gives NEED_BATTERY. The
        /// panel always receives the raw value.
        /// </summary>
        private void UpdateElectricity()
        {
            mConnectStatusPanel.SetPowerLevel(HardwareManager.Instance.Electricity);
            if (HardwareManager.Instance.Electricity != 1 && HasElectricity)
            {
                _currentBlockStep = BlockStep.NEED_BATTERY;
                if (HardwareManager.Instance.Electricity == 2)
                {
                    _currentBlockStep = mShowMiddleBattery ? BlockStep.BATTERY_LOW : BlockStep.NONE;
                }
            }
        }
    }
}

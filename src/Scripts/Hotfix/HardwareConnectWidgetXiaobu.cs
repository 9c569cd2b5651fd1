/*
 * Runs a hardware-connection panel inside a Scratch-style IDE view. The constructor wires FairyGUI
 * children and click handlers, Init registers UpdateOneSecond as a 1000 ms tick, and OnRemove
 * removes that tick. Each tick reads HardwareManager's status and block step, feeds them to
 * SetConnectStat (which tracks the current and last BlockStep and picks the tip text), and counts
 * down to an automatic CallConnect while auto-connect applies. The connect button's "state"
 * controller index is the shared state that OnClickConnect branches on: 1 is connected and idle, 4
 * is running, 3 is connecting, 2 is failed, and 0 is otherwise. OnClickMobileExp stops any
 * hardware session, uploads generated Python and requests a QR URL.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using ScratchIDE.Proxy;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using System.Text;
using LitJson;
using Scripts.Application;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using UnityEngine.UI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One instance serves one view; Init and OnRemove must be called as a pair so the per-second
    /// tick is added and removed with the same interval and handler.
    /// </summary>
    public class HardwareConnectWidgetXiaobu
    {
        private GComponent _component;
        private GComponent _micCamButtonsCom;
        private MicCamButtons _micCamButtons;
        private GButton _btnMobileExp;
        private GButton _btnConnect;
        /// <summary>
        /// Filled by SaveSb3AndPython and set to null before each upload, so an empty value after
        /// the await means the upload produced no URL.
        /// </summary>
        private string _expPyUploadUrl;

        private AppProxy _appProxy;
        private CourseProxy _courseProxy;
        
        public bool IsShown => _component != null && _component.visible;
        /// <summary>
        /// Status seen on the previous tick; the button shows "connecting" only on the tick where
        /// the status changes into Running or Download.
        /// </summary>
        private HardwareStatusEnum _hardwareStatus = HardwareStatusEnum.UnConnect;
        private ScratchViewController _parentController;
        /// <summary>
        /// Blocks overlapping OnClickConnect runs while a connect is awaited; it is cleared in a
        /// finally block so a thrown connect cannot leave it set.
        /// </summary>
        private bool _hasWaiting = false;
        /// <summary>
        /// Stays true until OnClickMobileExp sets HasShownExp; after that the countdown stops and
        /// reconnects happen only from clicks.
        /// </summary>
        private bool IsAutoConnect => !_courseProxy.LearningProxy.HasShownExp;
        private bool _hubConnected = false;
        /// <summary>
        /// While true, an UnConnect status with no hub is reported as the OnlyHub step, except when
        /// the default connect type is "HTBluetooth".
        /// </summary>
        private bool OnlyHub = true;
        /// <summary>
        /// Passed to Connect and used by UpdateElectricity to map battery level 2 to Middle;
        /// clicking a tip's close button clears it.
        /// </summary>
        private bool _showMiddleBattery = true;
        private GButton _btnTips;
        private GButton _btnTips1;
        private string _matchBoard = "";
        public bool ForceHide = false;
        private GGroup _tipsGroup;

        /// <summary>
        /// Counts seconds since the last face-record request; starting at 30 makes the first
        /// visible tick reach 31 and pass the "&gt; 30" check at once.
        /// </summary>
        private float _checkFaceTimer = 30;
        /// <summary>
        /// Ticks left before an automatic CallConnect. Reset to 6 and decremented down to 1, so
        /// five qualifying ticks in a row (6→5→4→3→2→1) trigger a connect.
        /// </summary>
        private int _countdown = 6;
        private bool _hasShowInfo = false;
        private bool _hasCloseBattery = false;
        /// <summary>
        /// When false and auto-connect is on, a Lost step counts down like Success, so retries
        /// continue without offering the tip; OnClickTips sets it from the step the user opened.
        /// </summary>
        private bool _showFailInfo = true;

        /// <summary>
        /// _currentBlockStep is the newest step; _lastBlockStep keeps the latest non-Success step,
        /// so a tip can still show while the current step is Success.
        /// </summary>
        private BlockStep _currentBlockStep;
        private BlockStep _lastBlockStep;

        /// <summary>
        /// Hides the view until Init decides whether to show it, and looks up children by name, so
        /// the package must contain "mic_cam", "btnMobileExp", "btnConnect" and both tip buttons.
        /// CourseProxy must be registered before construction because IsAutoConnect dereferences
        /// it.
        /// </summary>
        public HardwareConnectWidgetXiaobu(ScratchViewController ideViewController, GComponent viewCom, string matchBoard = null, string minVersion = null, Action<bool,int>connectionChanged = null, bool hasExtension = false, bool downloadMode = false)
        {
            _parentController = ideViewController;
            viewCom.visible = false;
            _component = viewCom;
            _micCamButtonsCom = viewCom.GetChild("mic_cam").asCom;
            _micCamButtons = new MicCamButtons(_micCamButtonsCom);

            _btnMobileExp = viewCom.GetChild("btnMobileExp").asButton;
            _btnMobileExp.onClick.Set(OnClickMobileExp);
            
            _btnConnect = viewCom.GetChild("btnConnect").asButton;
            _btnConnect.onClick.Set(OnClickConnect);
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;

            _btnTips = _component.GetChild("hardware_tips").asButton;
            _btnTips.onClick.Set(OnClickTips);
            _btnTips.GetChild("btnClose").asButton.onClick.Set(OnClickTipsClose);
            
            _btnTips1 = _component.GetChild("hardware_tips1").asButton;
            _btnTips1.onClick.Set(OnClickTips);
            _btnTips1.GetChild("btnClose").asButton.onClick.Set(OnClickTipsClose);

            // Fixes the width at 600 and puts the panel and both tip buttons on "width" index 0 so
            // they share one layout.
            _component.width = 600;
            _component.GetController("width").SetSelectedIndex(0);
            _btnTips.GetController("width").SetSelectedIndex(0);
            _btnTips1.GetController("width").SetSelectedIndex(0);
            
            // "hasTips" index 1 hides the tip area; SetConnectStat selects 1 whenever the
            // effective step is Success.
            _component.GetController("hasTips").SetSelectedIndex(1);
        }
        
        /// <summary>
        /// Sets visibility from CouldPhoneRun, which counts as false when the delegate is null.
        /// When the panel is visible it loads the board name and the mic and camera buttons, then
        /// starts the 1000 ms tick.
        /// </summary>
        public void Init()
        {
            _component.GetController("hasTips").SetSelectedIndex(1);
            _checkFaceTimer = 30;
            _component.visible = IDEProxy.CouldPhoneRun?.Invoke() ?? false;
            if (_component.visible)
            {
                _matchBoard = IDEProxy.HardwareBoardName?.Invoke();
                _micCamButtons.SetButtonsVisible(IDEProxy.NeedFaceInput?.Invoke() ?? false, IDEProxy.NeedMicrophone?.Invoke() ?? false);
                _micCamButtonsCom.visible = (IDEProxy.NeedFaceInput?.Invoke() ?? false) || (IDEProxy.NeedMicrophone?.Invoke() ?? false);
            }
            
            TimeUtil.AddUpdate(1000, UpdateOneSecond);
        }
        /// <summary>
        /// Visibility is recomputed every tick with ForceHide, and all other work runs only while
        /// the panel is visible, so a hidden panel neither counts down nor reconnects.
        /// </summary>
        public void UpdateOneSecond()
        {
            _component.visible = (IDEProxy.CouldPhoneRun?.Invoke() ?? false) && !ForceHide;
            if (_component.visible)
            {
                _checkFaceTimer++;
                _matchBoard = IDEProxy.HardwareBoardName?.Invoke();
                _micCamButtons.SetButtonsVisible(IDEProxy.NeedFaceInput?.Invoke() ?? false, IDEProxy.NeedMicrophone?.Invoke() ?? false);
                _micCamButtonsCom.visible = (IDEProxy.NeedFaceInput?.Invoke() ?? false) || (IDEProxy.NeedMicrophone?.Invoke() ?? false);
                _micCamButtons?.UpdateComboBox();

                // Requests face data when face input is needed, none is recorded yet and more than
                // 30 ticks have passed; resetting the timer to 0 spaces requests at least 31 ticks
                // apart.
                if ((IDEProxy.NeedFaceInput?.Invoke() ?? false) && !(_micCamButtons?.GetFaceRecordState() ?? false) && _checkFaceTimer > 30)
                {
                    _checkFaceTimer = 0;
                    _appProxy.RequestFaceRecordData(_appProxy.UserId);
                }

                _component.GetChild("boardIcon").asCom.GetChild("icon").asLoader.url = HardwareManager.Instance.GetBoardIcon(_matchBoard);
                // Resets the panel state to 0 each tick; only the Real_Time branch below selects
                // 1.
                _component.GetController("state").SetSelectedIndex(0);
                var hardwareStatus = HardwareManager.Instance.HardwareStatus;

                //hub销毁时将连接状态置回false
                if (HardwareManager.Instance.HasHub && !_hubConnected)
                {
                    _hubConnected = true;
                }
                if (!HardwareManager.Instance.HasHub && _hubConnected)
                {
                    _hubConnected = false;
                }
                
                //已经连接成功
                if (hardwareStatus == HardwareStatusEnum.Real_Time)
                {
                    // Sets 1 first; SetConnectStat may then switch the button to 4 if blocks are
                    // already running.
                    _btnConnect.GetController("state").SetSelectedIndex(1);
                    _component.GetController("state").SetSelectedIndex(1);
                    SetConnectStat(true, BlockStep.Success);
                    _countdown = 6;
                }

                //正在连接中
                if ((hardwareStatus == HardwareStatusEnum.Running || hardwareStatus == HardwareStatusEnum.Download) && !(_hardwareStatus == hardwareStatus))
                {
                    // Runs only on the transition into Running or Download, so later ticks do not
                    // override a state that SetConnectStat sets.
                    _btnConnect.GetController("state").SetSelectedIndex(3);
                    _countdown = 6;
                }

                if (hardwareStatus == HardwareStatusEnum.UnConnect)
                {
                    // No hub with hub-only mode on: the button shows failure (2) and the tip
                    // explains the missing adapter.
                    if (OnlyHub && !HardwareManager.Instance.HasHub && HardwareManager.Instance.DefaultConnectType != "HTBluetooth")
                    {
                        _btnConnect.GetController("state").SetSelectedIndex(2);
                        SetConnectStat(false, BlockStep.OnlyHub);
                        _countdown = 6;
                    }
                    else
                    {
                        // Otherwise the manager's block step drives the tip through
                        // SetConnectStat.
                        var currentBlockStep = HardwareManager.Instance.CurrentBlockStep;
                        SetConnectStat(false, currentBlockStep);
                        
                        // Counts down on Success, or on Lost when fail info is suppressed and
                        // auto-connect is on; any other step resets the countdown.
                        if (_currentBlockStep == BlockStep.Success || (!_showFailInfo && _currentBlockStep == BlockStep.Lost && IsAutoConnect))
                        {
                            // Index 3 makes clicks do nothing while auto-connect waits; index 0
                            // leaves a manual click free to connect.
                            _btnConnect.GetController("state").SetSelectedIndex(IsAutoConnect ? 3 : 0);
                            if (_countdown > 1 && IsAutoConnect)
                            {
                                _countdown--;
                            }                            
                        }
                        else
                        {
                            // Index 2 routes a click to OnClickTips instead of connecting.
                            _btnConnect.GetController("state").SetSelectedIndex(IsAutoConnect ? 2 : 0);
                            _countdown = 6;
                        }

                        // _countdown only drops while IsAutoConnect holds, so this fires only in
                        // auto mode. CallConnect is not awaited, and the countdown restarts at
                        // once.
                        if (_countdown == 1)
                        {
                            CallConnect();
                            _countdown = 6;
                        }
                    }
                }

                // Saved so the next tick can detect a change into Running or Download.
                _hardwareStatus = hardwareStatus;
            }
        }
        
        /// <summary>
        /// Only "EVT_DOG_REFRESH_FACE_INPUT_STATE" is handled; other notifications are ignored. The
        /// owner must forward notifications here.
        /// </summary>
        public void AiDogHandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_DOG_REFRESH_FACE_INPUT_STATE":
                    HandleRefreshFaceInputState(notification.Body as JsonData);
                    break;
            }
        }
        
        /// <summary>
        /// Expects "source" and "result" in the body and reads "errorCode" only after a failed
        /// upload. The face-record state is updated for any source, but hints appear only for
        /// "upload".
        /// </summary>
        private void HandleRefreshFaceInputState(JsonData jd)
        {
            var source = (string) jd["source"];
            var result = jd.ReadBool("result");
            _micCamButtons?.SetFaceRecordState(result);

            if (source == "upload")
            {
                if (result)
                {
                    VeryFacade.Instance.ShowHint($"[img]ui://FaceRollIn/CheckMark[/img] 人脸录入成功");
                }
                else
                {
                    var errorCode = jd.ReadInt("errorCode");
                    var txt = "[img]ui://FaceRollIn/ExclamationMark[/img] 录入失败，请保持人脸画面清晰重新录入";
                    // Error code 15206 selects the second failure text in place of the default.
                    if (errorCode == 15206)
                    {
                        txt = "[img]ui://FaceRollIn/ExclamationMark[/img] 录入失败，请保持画面中只有一张人脸";
                    }
                    VeryFacade.Instance.ShowHint(txt);
                }
            }
        }

        /// <summary>
        /// Touch input for the whole UI stays off until CheckCode's callback sets codeReady. If the
        /// code check fails, nothing else happens.
        /// </summary>
        private async void OnClickMobileExp()
        {
            GRoot.inst.touchable = false;
            var codeReady = false;
            var codeRight = false;
            IDEProxy.CheckCode( b =>
            {
                codeReady = true;
                codeRight = b;
            });
            
            await FSTask.When(()=>codeReady);
            GRoot.inst.touchable = true;
            
            if (!codeRight)
            {
                return;
            }
            
            // From here on IsAutoConnect is false, which stops countdown reconnects.
            _courseProxy.LearningProxy.HasShownExp = true;
            // The frame count acts as an id that ties the popup window to the later result
            // notification.
            var uuId = Time.frameCount.ToString();
            VeryFacade.Instance.ShowWindowAsync("PopupScanToExp.FaceRollIn", new object[] { uuId }, true);
            VeryFacade.Instance.SendNotification("IDE_RESULT_WITHOUT_INCENTIVE", true);

            // Leaves real-time mode and closes the connection, or flags a connect in progress to
            // stop, so the phone run does not compete with the board session.
            if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Real_Time)
            {
                await HardwareManager.Instance.ExitRealTime();
                HardwareManager.Instance.Close(true);
            }
            else if (HardwareManager.Instance.HardwareStatus  is HardwareStatusEnum.Running or HardwareStatusEnum.Download)
            {
                HardwareManager.Instance.StopConnect = true;
            }

            // Cleared so that a URL from an earlier click cannot be reused if this upload fails.
            _expPyUploadUrl = null;
            await SaveSb3AndPython();

            // An empty URL sends error 1001 with the same uuId, so the waiting window can report
            // the failure.
            if (string.IsNullOrEmpty(_expPyUploadUrl))
            {
                VeryFacade.Instance.SendNotification("EVT_DOG_EXP_WORK_QR_URL_RESULT", new JsonData
                {
                    ["uuId"] = uuId,
                    ["errorCode"] = 1001,
                    ["errorMsg"] = "文件上传失败",
                }); //文件上传失败
            }
            else
            {
                // A null learning unit turns every unit field into 0.
                var learingUnit = _appProxy.GetLearningUnit();
                var jd = new JsonData();
                jd["userId"] = _appProxy.UserId;
                jd["workURL"] = _expPyUploadUrl;
                jd["controlPanelName"] = _matchBoard;
                jd["controlPanelId"] = 1;
                jd["subjectId"] = learingUnit?.subjectId ?? 0;
                jd["templateId"] = learingUnit?.templateId ?? 0;
                jd["levelId"] = learingUnit?.levelId ?? 0;
                jd["unitId"] = learingUnit?.unitId ?? 0;
                jd["chapterId"] = _courseProxy.CurChapterId;
                jd["nodeId"] = _courseProxy.LearningProxy.CurrentNodeId;
                jd["questionId"] = _courseProxy.CurQuestion?.id ?? 0;
                jd["isGenCode"] = true;

                // Each delegate may be null; a missing one counts as false.
                var needMic = false;
                if (IDEProxy.NeedMicrophone != null)
                {
                    needMic = IDEProxy.NeedMicrophone.Invoke();
                }
                var needCamera = false;
                var needFaceInput = false;
                if (IDEProxy.NeedCamera != null)
                {
                    needCamera = IDEProxy.NeedCamera.Invoke();
                }
                if (IDEProxy.NeedFaceInput != null)
                {
                    needFaceInput = IDEProxy.NeedFaceInput.Invoke();
                }
                await _appProxy.RequestExpWorkQRUrl(uuId, jd, needMic, needCamera, needFaceInput, _matchBoard);
            }
        }
        
        /// <summary>
        /// Gets the generated Python text, encodes it as UTF-8, uploads it with a ".py" extension
        /// and stores the returned URL for OnClickMobileExp.
        /// </summary>
        private async FSTask SaveSb3AndPython()
        {
            var pyData = await ScratchIDEProxy.GetPyData();
            var pyRet = await _courseProxy.LearningProxy.UploadFile(".py", Encoding.UTF8.GetBytes(pyData));
            _expPyUploadUrl = pyRet;
        }

        /// <summary>
        /// Picks the step to explain in the same way as SetConnectStat: the last failing step when
        /// the current one is Success. Each branch opens the matching guide and may reconnect.
        /// </summary>
        private async void OnClickTips()
        {
            Debug.LogFormat("dev--- click connect fail info with {0} and last is {1}", _currentBlockStep.ToString(), _lastBlockStep.ToString());

            var checkStep = _currentBlockStep == BlockStep.Success ? _lastBlockStep : _currentBlockStep;
            if (checkStep == BlockStep.Lost || checkStep == BlockStep.OnlyHub)
            {
                // Opening a Lost guide turns fail info off, so later auto retries run silently;
                // OnlyHub turns it back on.
                _showFailInfo = checkStep == BlockStep.OnlyHub;
                var connectTipVideos = HardwareManager.Instance.GetConnectTipVideos(_matchBoard);
                var ret = 0;
                if (connectTipVideos != null && connectTipVideos.Length != 0)
                {
                    ret = await VeryFacade.Instance.ShowWindowAsync("PopupConnectGuide.Hardware", new object[] { connectTipVideos }, true);
                }
                else
                {
                    ret = await VeryFacade.Instance.ShowWindowAsync(
                        "PopupHardwareMsgBoxWidth.Hardware", new object[] { "设备连接失败提示",
                        "当前未搜索到任何可连接设备，请检查以下内容：\n1、硬件设备是否已开启\n2、硬件连接设备正常\n3、硬件电量是否正常\n如果有任何疑问请联系老师~",
                        "知道了" }, true);
                }

                //主板相关的连接时自动重试
                if (!IsAutoConnect || ret == 1)
                {
                    // Reconnects in manual mode, or when the guide window returns 1.
                    CallConnect();
                }
            }
            else if (checkStep == BlockStep.HubNotMatch)
            {
                var ret = await VeryFacade.Instance.ShowWindowAsync("PopupHubNotMatch.Hardware",
                    new object[] { HardwareManager.Instance.LastFoundBoard, _matchBoard }, true);
                // Drops any hub before deciding, then reconnects only if the status is UnConnect
                // and the window returned 1.
                if (HardwareManager.Instance.HasHub)
                {
                    HardwareManager.Instance.Close(true);
                }
                if(HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.UnConnect && ret == 1)
                {
                    CallConnect();
                }
            }
            else if (checkStep == BlockStep.NoBlueAuthority)
            {
                // Manual mode does a normal connect; auto mode calls Connect directly with its own
                // flag set and without tracking events.
                if (!IsAutoConnect)
                {
                    CallConnect();
                }
                else
                {
                    await HardwareManager.Instance.Connect(new Dictionary<string, string> { { _matchBoard, "" }},
                        false, null, false, true, false, true);
                }
            }
            else if (checkStep == BlockStep.Low || checkStep == BlockStep.Middle)
            {
                // The battery guide is not awaited and never triggers a reconnect.
                VeryFacade.Instance.ShowWindowAsync("PopupBatteryGuide.Hardware", new object[] { HardwareManager.Instance.GetBatteryVideo(_matchBoard) }, true);
            }
            else
            {
                // Other steps reconnect only in manual mode; auto mode leaves it to the countdown.
                if (!IsAutoConnect)
                {
                    CallConnect();
                }
            }
        }

        /// <summary>
        /// Both branches clear _showMiddleBattery, so later connects and battery level 2 map to
        /// Success. Dismissing a Middle warning also resets both steps, so the tip disappears on
        /// the next SetConnectStat.
        /// </summary>
        private void OnClickTipsClose()
        {
            if (_currentBlockStep == BlockStep.Middle || _lastBlockStep == BlockStep.Middle)
            {
                _showMiddleBattery = false;
                _currentBlockStep = BlockStep.Success;
                _lastBlockStep = BlockStep.Success;
            }
            else
            {
                Debug.LogFormat("dev--- click close when not middle battery? {0}", _currentBlockStep.ToString());
                _showMiddleBattery = false;
            }
        }
        
        /// <summary>
        /// Branches on the button state: 1 starts blocks and switches to 4, 4 stops them, 3 is
        /// ignored, 2 opens the tips, and any other state starts a manual connect.
        /// </summary>
        private async void OnClickConnect()
        {
            var state = _btnConnect.GetController("state").selectedIndex;
            if (state == 1 || state == 4)
            {
                if (state == 1)
                {
                    IDEProxy.StartScratch?.Invoke(true);
                    _btnConnect.GetController("state").SetSelectedIndex(4);
                }
                else
                {
                    IDEProxy.StopScratch?.Invoke();
                }
                return;
            }

            if (state == 3)
            {
                return;
            }
            
            //窗口都要关闭了
            if (_parentController.Closing)
            {
                return;
            }

            // Checked after the closing guard, so no tip window opens while the parent view
            // closes.
            if (state == 2)
            {
                OnClickTips();
                return;
            }
            
            // A second click during an awaited connect returns here rather than starting another
            // connect.
            if(_hasWaiting)
                return;
            
            _hasWaiting = true;
            
            try
            {
                // Logs the click, shows "connecting" (3) and awaits the connect; the next tick
                // then restores the real state.
                var hardwareTestOk = HardwareManager.Instance.GetTestOkName(_matchBoard);
                _courseProxy?.LearningProxy.TrackHardwareConnectButtonClickEvent(hardwareTestOk, "");
                _btnConnect.GetController("state").SetSelectedIndex(3);
                await CallConnect();
            }
            finally
            {
                _hasWaiting = false;
            }
        }
        /// <summary>
        /// Connects to the single board in _matchBoard using the current battery and auto flags.
        /// After the await it logs either success with BoardTestOk or failure with the board name
        /// and LastErrorCode.
        /// </summary>
        private async FSTask CallConnect()
        {
            _courseProxy?.LearningProxy.TrackHardwareConnectStartEvent(_matchBoard, "", IsAutoConnect, "scratchRealtime");
            await HardwareManager.Instance.Connect(new Dictionary<string, string> { { _matchBoard, "" }},
                _showMiddleBattery, null, IsAutoConnect, false, true, true);
            if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Real_Time)
            {
                _courseProxy?.LearningProxy.TrackHardwareConnectResultEvent(HardwareManager.Instance.BoardTestOk, true, HardwareManager.Instance.ConnectType, 0,
                    HardwareManager.Instance.GetConnectCostTime(), IsAutoConnect, "scratchRealtime");
            }
            else
            {
                _courseProxy?.LearningProxy.TrackHardwareConnectResultEvent(_matchBoard, false, HardwareManager.Instance.ConnectType,
                    HardwareManager.Instance.LastErrorCode, HardwareManager.Instance.GetConnectCostTime(), IsAutoConnect, "scratchRealtime");
            }
        }

        /// <summary>
        /// Example: current Lost, new Success, connected. _lastBlockStep becomes Lost, then Success
        /// because it is neither Middle nor Low, and UpdateElectricity may replace the current step
        /// with Low or Middle.
        /// </summary>
        private void SetConnectStat(bool isConnected, BlockStep blockStep)
        {
            _lastBlockStep = _currentBlockStep != BlockStep.Success ? _currentBlockStep : _lastBlockStep;
            _currentBlockStep = blockStep;

            if (isConnected)
            {
                if (_lastBlockStep != BlockStep.Middle && _lastBlockStep != BlockStep.Low)
                {
                    _lastBlockStep = BlockStep.Success;
                }
                // 连接成功
                UpdateElectricity();
                _btnConnect.GetController("state").SetSelectedIndex(IDEProxy.IsBlockRunningProxy?.Invoke() ?? false ? 4 : 1);
            }
            else
            {
                // On disconnect, a stale Middle, Low, OnlyHub or NoBlueAuthority in _lastBlockStep
                // is reset to Success, so only the fresh step can raise a tip.
                if (!(_lastBlockStep != BlockStep.Middle && _lastBlockStep != BlockStep.Low && _lastBlockStep != BlockStep.OnlyHub) || _lastBlockStep == BlockStep.NoBlueAuthority)
                {
                    _lastBlockStep = BlockStep.Success;
                }
            }
            
            // Success hides the tip area. For Success and steps missing from the switch, the tip
            // text is left unchanged.
            var step = _currentBlockStep == BlockStep.Success ? _lastBlockStep : _currentBlockStep;
            _component.GetController("hasTips").SetSelectedIndex(step == BlockStep.Success ? 1 : 0);
            _btnTips.GetController("hasClose")?.SetSelectedIndex(1);
            _btnTips1.GetController("hasClose")?.SetSelectedIndex(1);
            // The connected state writes to _btnTips1 and the disconnected state to _btnTips, so
            // each layout keeps its own text.
            var txtTips = isConnected ? _btnTips1.GetChild("tips").asTextField : _btnTips.GetChild("tips").asTextField;
            var txtTipsBtn = isConnected ? _btnTips1.GetChild("act").asTextField : _btnTips.GetChild("act").asTextField;
            switch (step)
            {
                case BlockStep.NoBlueAuthority:
                    txtTips.text = "未开启蓝牙权限，开启后再尝试连接";
                    txtTipsBtn.text = "立即开启";
                    break;
                case BlockStep.HubNotMatch:
                    txtTips.text = "主板和课程不匹配，检查后重新连接";
                    txtTipsBtn.text = "立即检查";
                    break;
                case BlockStep.Lost:
                    txtTips.text = "未找到可连接设备，请检查主板状态";
                    txtTipsBtn.text = "立即检查";
                    break;
                case BlockStep.OnlyHub:
                    txtTips.text = "请检查无线适配器是否连接正常";
                    txtTipsBtn.text = "立即检查";
                    break;
                case BlockStep.Low:
                    txtTips.text = "主控板电量过低，请立即充电";
                    txtTipsBtn.text = "充电说明";
                    break;
                case BlockStep.Middle:
                    txtTips.text = "主控板电量不足，请注意及时充电";
                    txtTipsBtn.text = "充电说明";
                    // Middle is the only step that changes "hasClose" away from index 1, and it
                    // does so on _btnTips1 only.
                    _btnTips1.GetController("hasClose").SetSelectedIndex(0);
                    break;
            }
            
            // Refreshes bounds right after the text changes so the sizes match the new tip this
            // frame.
            _component?.EnsureBoundsCorrect();
            _btnTips?.EnsureBoundsCorrect();
            _btnTips1?.EnsureBoundsCorrect();
            
        }
        
        /// <summary>
        /// The battery controller index equals Electricity. Level 1 keeps the current step, level 2
        /// gives Middle (or Success once dismissed), and any other level, such as 0, gives Low.
        /// </summary>
        private void UpdateElectricity()
        {
            _component.GetChild("battery").asCom.GetController("battery").SetSelectedIndex(HardwareManager.Instance.Electricity);
            
            if (HardwareManager.Instance.Electricity != 1)
            {
                _currentBlockStep = BlockStep.Low;
                if (HardwareManager.Instance.Electricity == 2)
                {
                    _currentBlockStep = _showMiddleBattery ? BlockStep.Middle : BlockStep.Success;
                }
            }
        }
        
        /// <summary>
        /// Must use the same interval and handler as Init so the tick registered there is removed.
        /// </summary>
        public void OnRemove()
        {
            TimeUtil.RemoveUpdate(1000, UpdateOneSecond); 
        }
    }
}

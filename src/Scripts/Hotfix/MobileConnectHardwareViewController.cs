/*
 * Drives a mobile screen that connects to a hardware board, shows connection progress and battery
 * level, and runs the prepared source code on the board through the mediator's Python runtime. On
 * registration it reads the route context from HardwareRouteProxy, creates a
 * HardwareConnectionService for BOARD_INFO.BoardName, waits for the runtime, starts connecting,
 * and keeps the Experience button grayed until the runtime reports ready. Each service state
 * change passes through ComputeViewState into ApplyViewState, the progress bar and the battery
 * controller, and the last non-NONE block step is kept so the Check button can pick a matching
 * help popup. A per-frame update forces a disconnect after 60 seconds stuck in Connecting, and
 * OnRemove unhooks the events and tears the service down.
 */
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using ScratchIDE.Proxy;
using Scripts.Application;
using static Scripts.Hotfix.Hardware.DravilixDog;
using Scripts.Hotfix.Services.Hardware;
using Scripts.Hotfix.Services.Runtime.Python;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;


namespace Scripts.Hotfix
{
    public class MobileConnectHardwareViewController : MediatorViewController
    {
        /// <summary>
        /// Root component; every controller, child and transition used below is looked up from it.
        /// </summary>
        private readonly GComponent _view;

        /// <summary>
        /// Page index of this controller follows the numeric order of StateDefine, because
        /// ApplyViewState casts the enum straight to an index.
        /// </summary>
        private Controller _mainState;
        private Controller _faceRecordMode;
        private Controller _micMode;
        private Controller _batteryState;
        private GProgressBar _connectProgressBar;
        /// <summary>
        /// Generation counter for the progress animation: StartProgressTo and StopProgress both
        /// increment it, and a running AnimateProgressAsync loop stops writing to the bar once its
        /// captured token no longer matches.
        /// </summary>
        private int _progressAnimToken = 0;
        private GButton _btnBack;
        private GButton _btnMic;
        private GButton _btnRecordFace;
        private GButton _btnExperience;
        private GButton _btnCheck;
        private GButton _btnReconnect;
        private GButton _btnDisconnect;

        /// <summary>
        /// View-level connection states. Their declaration order matters: Connecting=0, Failed=1,
        /// Success=2, Disconnected=3 are used directly as page indices of the "state" controller,
        /// so reordering them changes which page is shown.
        /// </summary>
        private enum StateDefine
        {
            Connecting,
            Failed,
            Success,
            Disconnected,
        }

        private StateDefine _viewState = StateDefine.Connecting;

        /// <summary>
        /// Starts at -1 so the first reported electricity differs from it and is applied by
        /// OnHardwareStateChanged.
        /// </summary>
        private int _lastBattery = -1;
        /// <summary>
        /// Set by Connect2HardwareAsync; cleared by the disconnect button and by ComputeViewState
        /// when a pending attempt ends in Failed. While false, a Failed or Disconnected view is not
        /// pulled back to Connecting by intermediate statuses.
        /// </summary>
        private bool _hasAttemptedConnect = false;

        private string _sourceCode = null;
        private bool _isFaceRecorded = false;
        /// <summary>
        /// Last block step that was not NONE, used by OnClickCheckAsync when the current state has
        /// no step.
        /// </summary>
        private BlockStep _lastBlockStep = BlockStep.NONE;

        private IHardwareConnectionService _hardwareService;
        private AppProxy _appProxy;
        private HardwareRouteProxy _hardwareRouteProxy;
        private AudioAccessController _audioCtrl;
        /// <summary>
        /// True only while CheckAuthorizationAsync awaits the proxy;
        /// RunningAuthorizationStatusCheckAsync skips starting a second check while it is set.
        /// </summary>
        private bool _isCheckingAuthorization = false;
        
        /// <summary>
        /// Seconds spent in the Connecting view, accumulated in unscaled time and reset when the
        /// view leaves Connecting or after the timeout fires.
        /// </summary>
        private float _connectingFreezeCheckTimer = 0;

        public MobileConnectHardwareViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
            _view = view;
        }

        public override void OnCreate()
        {
            // The battery controller lives on the "battery" child component, not on the root view.
            _mainState = _view.GetController("state");
            _faceRecordMode = _view.GetController("camMode");
            _micMode = _view.GetController("micMode");
            _batteryState = _view.GetChild("battery").asCom.GetController("battery");

            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            _hardwareRouteProxy = VeryFacade.Instance.RetrieveProxy("HardwareRouteProxy") as HardwareRouteProxy;

            // Buttons are wired here, once per creation, before base.OnCreate runs.
            InitButtons();

            base.OnCreate();

            Debug.Log($"[MobileConnectHardware] OnCreate");
        }

        public override async void OnRegister(object[] args)
        {
            Debug.Log($"[MobileConnectHardware] OnRegister begin");

            // Both handlers are removed again in OnRemove; they must stay paired or repeated
            // registrations would stack duplicate callbacks.
            UIPopup.OnPopupShow += HandlePopupShow;
            AppModule.onUpdate += OnUpdate;
            _connectProgressBar = _view.GetChild("progress").asProgress;
            if (_connectProgressBar != null)
            {
                // The bar works in percent; StartProgressTo clamps its targets to 0..100 to match
                // this maximum.
                _connectProgressBar.max = 100;
                _connectProgressBar.value = 0;
            }

            // Clears the per-session flags so a re-registered screen does not carry over battery,
            // step, face or attempt state.
            ResetState();

            OnRegister_ViewStatus();
            OnRegister_Hardware();
            OnRegister_Runtime();

            Debug.Log($"[MobileConnectHardware] OnRegister begin111");

            var ctx = _hardwareRouteProxy?.Context;
            // Invalidates any progress animation still running from an earlier session.
            StopProgress();
            _mainState?.SetSelectedIndex(0);
            _viewState = StateDefine.Connecting;

            Debug.Log($"[MobileConnectHardware] OnRegister begin222");
            // Page 0 shows the feature as needed, page 1 as not needed; the microphone controller
            // below uses the same mapping.
            _faceRecordMode.SetSelectedIndex(ctx.NeedFaceInput ? 0 : 1);
            _micMode.SetSelectedIndex(ctx.NeedMic ? 0 : 1);
            Debug.Log($"[MobileConnectHardware] OnRegister ctx: {ctx.CodeUrl}");
            if (ctx.NeedFaceInput)
                _appProxy.RequestFaceRecordData(_appProxy.UserId);
            // A fresh service is created on each registration and bound to the board name from
            // BOARD_INFO.
            _hardwareService = new HardwareConnectionService();
            string matchBoard = BOARD_INFO.BoardName;
            Debug.Log($"[MobileConnectHardware] OnRegister, matchBoard: {matchBoard}");
            _hardwareService.Initialize(matchBoard, null, false, true, false);

            var md = Mediator as MobileConnectHardwareMediator;
            // Connecting only starts after the mediator has its runtime in place.
            await md.EnsureRuntimeAsync();

            Connect2HardwareAsync();
            // The state handler is attached before Start, so the view reacts to every state the
            // running service reports from then on.
            _hardwareService.OnStateChanged += OnHardwareStateChanged;
            _hardwareService.Start();

            // Not awaited: the result is not used here, but on completion it refreshes the
            // microphone badge.
            CheckAuthorizationAsync();

            _btnExperience.grayed = true;
            _sourceCode = ctx.CodeSource;

            // FSTask.When resumes once IsRuntimeReady turns true; until then RunCodeAsync refuses
            // to run because the button is grayed.
            await FSTask.When(() => md.IsRuntimeReady);

            _btnExperience.grayed = false;

            base.OnRegister(args);

            Debug.Log($"[MobileConnectHardware] OnRegister end");
        }

        private async FSTask<bool> CheckAuthorizationAsync()
        {
            // Which permissions to ask for comes from the route context; the flag brackets only
            // the awaited proxy call.
            bool needCamera = _hardwareRouteProxy.Context.NeedCamera;
            bool needMic = _hardwareRouteProxy.Context.NeedMic;
            _isCheckingAuthorization = true;
            var ret = await AIDogProxy.Instance.CheckAuthorization(needCamera, needMic);
            _isCheckingAuthorization = false;

            // The mic badge is refreshed after every check so it reflects any permission just
            // granted.
            CheckAndRefreshMicButtonStatus();
            return ret;
        }

        private void OnUpdate()
        {
            // Called every frame through AppModule.onUpdate.
            ConnectingTimeoutCheckUpdate();
        }

        private void ResetState()
        {
            _lastBattery = -1;
            _lastBlockStep = BlockStep.NONE;
            _hasAttemptedConnect = false;
            _connectProgressBar.value = 0;
            _isFaceRecorded = false;
            _isCheckingAuthorization = false;
        }

        public override void OnRemove()
        {
            UIPopup.OnPopupShow -= HandlePopupShow;
            AppModule.onUpdate -= OnUpdate;

            // Teardown order: detach the handler first so no state change reaches a half-removed
            // view, then leave real-time mode, stop and disconnect. Setting the field to null
            // makes OnClickCheckAsync bail out afterwards.
            if (_hardwareService != null)
            {
                _hardwareService.OnStateChanged -= OnHardwareStateChanged;
                _hardwareService.ExitRealTime();
                _hardwareService.Stop();
                _hardwareService.Disconnect();
                _hardwareService = null;
            }

            StopProgress();
            _mainState?.SetSelectedIndex(0);
            _connectProgressBar.value = 0;

            Debug.Log($"[MobileConnectHardware] OnRemove");

            base.OnRemove();
        }

        public override void HandleNotification(INotification notification)
        {
            // APP_PAUSE and APP_RESUME share one handler, told apart by the notification name.
            switch (notification.Name)
            {
                case "EVT_JS_POST_UNITY_FUNC":
                    HandleJsPostUnityFunc(notification.Body as string);
                    break;

                case "EVT_WEB_SERVER_CHANGE_PORT":
                    HandleWebServerChangePort();
                    break;
                case "EVT_DOG_REFRESH_FACE_INPUT_STATE":
                    HandleRefreshFaceInputState((JsonData)notification.Body);
                    break;
                case "APP_PAUSE":
                case "APP_RESUME":
                    HandleAppPause(notification.Name == "APP_PAUSE");
                    break;

            }
        }

        async void HandleAppPause(bool paused)
        {
            var med = Mediator as MobileConnectHardwareMediator;
            // The runtime is told about both pause and resume; only a resume triggers the
            // authorization check below.
            med?.PythonRuntime?.OnAppPause(paused);
            Debug.Log($"[MobileConnectHardware] HandleAppPauseResume: {paused} HardwareStatus: {HardwareManager.Instance.HardwareStatus}");

            if (!paused)
            {
                RunningAuthorizationStatusCheckAsync();
            }
        }

        async void RunningAuthorizationStatusCheckAsync()
        {
            // Only matters while code is running: if permissions no longer pass, the run is
            // stopped; an idle screen is left alone.
            if (IsRunning())
            {
                if (_isCheckingAuthorization) return;
                var success = await CheckAuthorizationAsync();
                if (!success)
                {
                    Debug.Log("[MobileConnectHardware] 运行中权限检查异常，停止运行");
                    StopRun();
                    return;
                }
            }
        }

        /// <summary>
        /// 处理 JavaScript 发送的 Unity 函数调用请求
        /// <br/>
        /// invoke Unity function event
        /// postMessage("RUN_SCRIPT|func=UnityFunctionName&parm1=100", '*');
        /// postMessage("RUN_SCRIPT|func=UnityBuildInfo", '*')
        /// </summary>
        /// <param name="postParms"></param>
        private void HandleJsPostUnityFunc(string postParms)
        {
            // Example: "func=UnityBuildInfo&parm1=100" yields {func: UnityBuildInfo, parm1: 100}.
            // A piece without exactly one '=' is dropped.
            var keyValuePairs = new Dictionary<string, string>();
            string[] parts = postParms.Split('&');
            foreach (var part in parts)
            {
                var kv = part.Split('=');
                if (kv.Length == 2)
                {
                    keyValuePairs[kv[0]] = kv[1];
                }
            }

            // The dictionary only gates on the presence of "func"; the runtime receives the
            // original unparsed string.
            if (keyValuePairs.ContainsKey("func"))
            {
                Debug.Log($"[MobileConnectHardware] HandleJsPostUnityFunc: {IsRunning()}");
                var med = Mediator as MobileConnectHardwareMediator;
                med?.PythonRuntime?.HandleJsPostUnity(postParms);
            }
        }

        private void HandleWebServerChangePort()
        {
            var med = Mediator as MobileConnectHardwareMediator;
            med?.PythonRuntime?.HandleRefreshPort();
        }

        private void HandleRefreshFaceInputState(JsonData jd)
        {
            // The recorded flag is applied for every source, but a success or failure hint is
            // shown only when source is "upload".
            var source = (string)jd["source"];
            var recorded = jd.ReadBool("result");
            SetFaceRecordState(recorded);
            if (source == "upload")
            {
                // 结果要么提示成功，要么失败
                if (recorded)
                {
                    Facade.ShowHint("[img]ui://FaceRollIn/CheckMark[/img] 人脸录入成功");
                }
                else
                {
                    var errCode = jd.ReadInt("errorCode");
                    var tip = "[img]ui://FaceRollIn/ExclamationMark[/img] 录入失败，请保持人脸画面清晰重新录入";
                    // This one error code picks the single-face message; any other code keeps the
                    // generic retry message.
                    if (errCode == 15206)
                    {
                        tip = "[img]ui://FaceRollIn/ExclamationMark[/img] 录入失败，请保持画面中只有一张人脸";
                    }
                    Facade.ShowHint(tip);
                }
            }
        }

        private void SetFaceRecordState(bool recorded)
        {
            Debug.Log($"[MobileConnectHardware] OnSetFaceRecordState:{recorded}");
            // RunCodeAsync reads this flag to decide whether face enrollment must come first.
            _isFaceRecorded = recorded;
            (_btnRecordFace).GetController("recorded").SetSelectedPage(recorded ? "true" : "false");
        }

        /// <summary>
        /// 初始化按钮事件
        /// </summary>
        private void InitButtons()
        {
            // Each button is looked up by child name and given a single click handler.
            _btnBack = _view.GetChild("btnBack").asButton;
            _btnBack?.onClick.Add(OnClickBack);

            _btnMic = _view.GetChild("btnMic").asButton;
            _btnMic?.onClick.Add(OnClickMic);

            _btnRecordFace = _view.GetChild("btnRecordFace").asButton;
            _btnRecordFace?.onClick.Add(OnClickRecordFace);

            _btnExperience = _view.GetChild("btnExperience").asButton;
            _btnExperience?.onClick.Add(OnClickExperienceAsync);

            _btnCheck = _view.GetChild("btnCheck").asButton;
            _btnCheck?.onClick.Add(OnClickCheckAsync);

            _btnReconnect = _view.GetChild("btnReconnect").asButton;
            _btnReconnect?.onClick.Add(OnClickReconnect);

            _btnDisconnect = _view.GetChild("btnDisconnect").asButton;
            _btnDisconnect?.onClick.Add(OnClickDisconnect);
        }

        private async void TestLowBattery()
        {
            Debug.Log($"[MobileConnectHardware] OnTestLowBattery");
            // Waits three seconds, then feeds level 3 into ApplyBattery, which takes the
            // low-battery path.
            await FSTask.Delay(3000);
            Debug.Log($"[MobileConnectHardware] OnTestLowBattery START");
            ApplyBattery(3);
        }

        private async void OnClickReconnect()
        {
            Debug.Log($"[MobileConnectHardware] Reconnect Button Clicked");
            // Reconnect asks the service to include the mobile permission check.
            Connect2HardwareAsync(true);
        }

        private async void OnClickDisconnect()
        {
            Debug.Log($"[MobileConnectHardware] Disconnect Button Clicked");
            // Clearing the attempt flag first means the Disconnected state that follows stays on
            // screen instead of reverting to Connecting. Exceptions from Disconnect are only
            // logged.
            _hasAttemptedConnect = false;
            try
            {
                _hardwareService.Disconnect();
            }
            catch (Exception ex)
            {
                Debug.LogError($"[MobileConnectHardware] Disconnect failed: {ex.Message}");
            }
        }

        private async void OnClickBack()
        {
            Debug.Log($"[MobileConnectHardware] NavigateBack");
            Facade.NavigateBack();
        }

        private async void OnClickCheckAsync()
        {
            try
            {
                if (_hardwareService == null)
                {
                    Debug.LogError($"[MobileConnectHardware] Hardware service is null");
                    return;
                }
                var state = _hardwareService.CurrentState;
                // Uses the live step when there is one, otherwise the last remembered step, so the
                // button still helps after the service has reset its step to NONE.
                var checkStep = (state is null || state.BlockStep == BlockStep.NONE) ? _lastBlockStep : state.BlockStep;
                Debug.Log($"[MobileConnectHardware] Check Button Clicked: lastBlockStep:{_lastBlockStep} checkStep:{checkStep}");
                // Still connecting: show the guide videos if the service has any, else a generic
                // checklist box; a result of 1 retries without the mobile permission check.
                bool isConnecting = checkStep == BlockStep.Connect || checkStep == BlockStep.BeginConnect;
                if (isConnecting)
                {
                    var tipVideos = _hardwareService.GetConnectTipVideos();
                    int ret = 0;
                    if (tipVideos != null && tipVideos.Length > 0)
                        ret = await VeryFacade.Instance.ShowWindowAsync("PopupConnectGuide.Hardware", tipVideos);
                    else
                        ret = await VeryFacade.Instance.ShowWindowAsync("PopupHardwareMsgBoxWidth.Hardware", "设备连接失败提示", "当前未搜索到任何可连接设备，请检查以下内容：\n1、硬件设备是否已开启\n2、硬件连接设备正常\n3、硬件电量是否正常\n如果有任何疑问请联系老师~", "知道了");
                    if (ret == 1)
                    {
                        Connect2HardwareAsync(false);
                    }
                }
                else if (checkStep == BlockStep.Find)
                {
                    // Find step: the found and expected boards are shown, the link is dropped, and
                    // a retry happens only if the user answered 1 and the status now reads
                    // Disconnected (a null state counts as Disconnected).
                    var ret = await VeryFacade.Instance.ShowWindowAsync("PopupHubNotMatch.Hardware", _hardwareService.LastFoundBoard, _hardwareService.MatchBoard);
                    _hardwareService.Disconnect();
                    var noConnectStatus = (_hardwareService.CurrentState?.Status ?? HardwareStatusEnum.Disconnected) == HardwareStatusEnum.Disconnected;
                    if (noConnectStatus && ret == 1)
                    {
                        Connect2HardwareAsync(false);
                    }
                }
                else if (checkStep == BlockStep.FindBoard)
                {
                    // FindBoard retries with the default, which includes the mobile permission
                    // check.
                    Connect2HardwareAsync();
                }
                else if (checkStep == BlockStep.Running || checkStep == BlockStep.Interrupt)
                {
                    // During Running or Interrupt the help offered is the battery guide video.
                    VeryFacade.Instance.ShowWindowAsync("PopupBatteryGuide.Hardware", _hardwareService.GetBatteryVideo());
                }
                else
                {
                    // Any other step, including NONE with no remembered step, simply retries the
                    // connection.
                    Connect2HardwareAsync(false);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[MobileConnectHardware] Check failed: {ex.Message}");
            }
        }

        private async void OnClickRecordFace()
        {
            // Opens the face enrollment popup without awaiting it; the recorded result arrives
            // later through HandleRefreshFaceInputState.
            VeryFacade.Instance.ShowWindowAsync("PopupFaceRollIn_Mobile.FaceRollIn");
        }

        private async void OnClickMic()
        {
            // The controller is created lazily and reused for later clicks.
            if (_audioCtrl == null) _audioCtrl = new AudioAccessController();
            var hasPermission = _audioCtrl.HasPermissionAsync();
            if (hasPermission)
            {
                Facade.ShowHint("已获取麦克风权限");
                return;
            }

            // Only reached when permission is missing: a grant hides the badge, a refusal offers
            // to open system settings when the box returns 1.
            bool approve = await _audioCtrl.EnsurePermissionAsync();
            if (approve)
            {
                Facade.ShowHint("已开启麦克风权限");
                RefreshBtnMicStatus(true);
            }
            else
            {
                int ret = await UIModule.MsgBox("麦克风权限未开启", "请前往系统设置中开启麦克风权限，以使用该功能");
                if (ret == 1) // 用戶想要打开弹窗页
                {
                    _audioCtrl.OpenSettings();
                }
            }
        }


        private async void CheckAndRefreshMicButtonStatus()
        {
            // Uses a throwaway controller instance and pushes the current permission into the mic
            // badge.
            AudioAccessController micAccessCtrl = new AudioAccessController();
            var valid = micAccessCtrl.HasPermissionAsync();
            RefreshBtnMicStatus(valid);
        }

        private void RefreshBtnMicStatus(bool hasPermission)
        {
            if (_btnMic == null)
                return;
            // Child "n5" is visible only while permission is missing.
            _btnMic.asCom.GetChild("n5").visible = !hasPermission;
        }

        private async void OnClickExperienceAsync()
        {
            try
            {
                // Runs the code captured from the route context in OnRegister; failures are logged
                // rather than surfaced.
                await RunCodeAsync(_sourceCode);
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[MobileConnectHardware] Error when RunCodeAsync: {ex.Message}");
            }
        }

        private async FSTask ShowBattery()
        {
            // Any result other than 1 opens the battery guide with the video for the context's
            // hardware name.
            int ret = await Facade.ShowWindowAsync("PopupHardwareMsgBox.Hardware", "低电量提示", "当前主控板电量不足，下载后可能无法运行代码的完整效果，请及时充电", "知道了", "充电说明");
            if (ret != 1)
            {
                var status = _hardwareRouteProxy.Context;
                Facade.ShowWindowAsync("PopupBatteryGuide.Hardware", HardwareManager.Instance.GetBatteryVideo(status.HardwareName));
            }
        }

        /// <summary>
        /// 连接硬件
        /// </summary>
        private async void Connect2HardwareAsync(bool mobilePermissionCheck = true)
        {
            // Resets the view to Connecting, marks an attempt as pending and eases the bar from 0
            // to 25 over 2.5 seconds; later status changes push it further through
            // UpdateProgressForStatus. A thrown ConnectAsync is only logged, so the view stays
            // Connecting until a state change or the 60-second timeout.
            Debug.Log($"[MobileConnectHardware] Connect2HardwareAsync");
            _mainState?.SetSelectedIndex(0);
            _viewState = StateDefine.Connecting;
            _hasAttemptedConnect = true;
            if (_connectProgressBar != null)
            {
                Debug.Log($"[MobileConnectHardware] Connect2HardwareAsync do progress");
                _connectProgressBar.value = 0;
                StartProgressTo(25f, 2.5f);
            }
            try
            {
                if (_hardwareService != null)
                {
                    await _hardwareService.ConnectAsync(mobilePermissionCheck);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[MobileConnectHardware] Connect failed: {ex.Message}");
                Debug.LogError($"[MobileConnectHardware] Connect failed: {ex.StackTrace}");

            }
        }

        private void OnHardwareStateChanged(HardwareConnectState state)
        {
            // The target is computed from the previous _viewState, and ComputeViewState may clear
            // _hasAttemptedConnect, so it must run before the flag is read below.
            var targetViewState = ComputeViewState(state);
            var log = $"[MobileConnectHardware] 硬件状态发生变化:{state.Status} BlockStep:{state.BlockStep} - viewState: {_viewState} -> {targetViewState} </color>";
            Debug.Log(UnityEngine.Application.isEditor ? $"<color=#ff00ff>{log}</color>" : log);
            ApplyViewState(targetViewState);
            // With no attempt pending and the view resting on Failed or Disconnected, the
            // animation is stopped instead of being moved by the new status.
            var keepConnecting = !_hasAttemptedConnect && (_viewState == StateDefine.Failed || _viewState == StateDefine.Disconnected);
            if (keepConnecting) StopProgress();
            else UpdateProgressForStatus(state.Status);
            // Battery is re-applied only when the level changes, so the low-battery popup is not
            // repeated on every state change.
            if (state.Electricity != _lastBattery)
            {
                ApplyBattery(state.Electricity);
            }

            if (state.BlockStep != BlockStep.NONE)
            {
                _lastBlockStep = state.BlockStep;
            }
        }

        private void OnRegister_Hardware()
        {

        }

        private void OnRemove_Hardware()
        {
        }

        private void OnRegister_Runtime()
        {

        }

        async FSTask RunCodeAsync(string code)
        {
            // Pressing while code runs acts as a stop toggle rather than a second run.
            if (IsRunning())
            {
                Debug.Log($"[MobileConnectHardware] RunCodeAsync is already running");
                StopRun();
                return;
            }
            bool checkAuthSuccess = await CheckAuthorizationAsync();
            if (checkAuthSuccess == false)
            {
                Debug.Log($"[MobileConnectHardware] Checking authorization failed or still checking");
                return;
            }

            // Gates are checked in order and only the first failing one is reported: face
            // enrollment, connection, low battery, runtime readiness, then code presence. After
            // the face box the enrollment popup opens whatever the box returned.
            if (_hardwareRouteProxy.Context.NeedFaceInput && (!_isFaceRecorded))
            {
                var txt = "需要先进行人脸录入，智能硬件才能\n识别到你哦~";
                await UIUtil.MsgBox("MsgBoxStyle6.Common", "", txt, "立即录入");
                OnClickRecordFace();
            }
            else if (_hardwareService.CurrentState.Status != HardwareStatusEnum.Connected)
            {
                VeryFacade.Instance.ShowHint("硬件设备未连接");
            }
            else if (_hardwareService.CurrentState.Electricity == 3)
            {
                await ShowBattery();
            }
            else if (_btnExperience.grayed)
            {
                VeryFacade.Instance.ShowHint("代码运行环境加载中，请稍等...");
                return;
            }
            else if (string.IsNullOrEmpty(code))
            {
                VeryFacade.Instance.ShowHint("IDE代码未准备好");
            }
            else
            {
                try
                {
                    var med = Mediator as MobileConnectHardwareMediator;
                    var runtime = med?.PythonRuntime;
                    if (runtime == null)
                    {
                        VeryFacade.Instance.ShowHint("IDE运行时未就绪");
                        return;
                    }

                    // 确保硬件上下文已注入
                    HardwareRunContext hardwareRunContext = _hardwareRouteProxy?.Context;
                    if (hardwareRunContext == null)
                    {
                        VeryFacade.Instance.ShowHint("IDE缺少运行上下文");
                        return;
                    }

                    var codeToRun = code;

                    Debug.Log($"[MobileConnectHardware] OnClickExperience RunCode:\n{codeToRun}");
                    // Code is submitted in real-time mode; errors from the runtime end in a
                    // generic retry hint.
                    await runtime.RunCodeAsync(codeToRun, realTimeMode: true);
                }
                catch (Exception exception)
                {
                    Debug.LogError($"[MobileConnectHardware] Submit to runtime failed: {exception.Message}");
                    VeryFacade.Instance.ShowHint("运行环境启动失败，请稍后重试");
                }
            }
        }

        private void StopRun()
        {
            var med = Mediator as MobileConnectHardwareMediator;
            var runtime = med?.PythonRuntime;
            if (runtime == null)
                return;
            // The stop request is not awaited; with no runtime this is a no-op.
            runtime.StopAsync(true);
        }

        private bool IsRunning()
        {
            var med = Mediator as MobileConnectHardwareMediator;
            var runtime = med?.PythonRuntime;
            return runtime != null && runtime.IsRunning;
        }

        private async void HandlePopupShow(UIPopup popup, bool show)
        {
            Debug.Log($"[MobileConnectHardware] OnPopupShow:{show} {popup.Name} {popup.ViewName}");
            // 提示框关闭后，停止运行时
            if (popup.ViewName == "PopupDogRunning.AIDog")
            {
                if (!show)
                {
                    var med = Mediator as MobileConnectHardwareMediator;
                    var py = med?.PythonRuntime;
                    py?.StopAsync(true);
                }
            }
        }

        private void OnRegister_ViewStatus()
        {
        }

        private void ConnectingTimeoutCheckUpdate()
        {
            if (_viewState == StateDefine.Connecting)
            {
                // Unscaled time keeps the 60-second limit independent of Time.timeScale.
                _connectingFreezeCheckTimer += Time.unscaledDeltaTime;
                if (_connectingFreezeCheckTimer > 60)
                {
                    // The timer restarts at zero, so if the view stays in Connecting another
                    // timeout can fire 60 seconds later.
                    _connectingFreezeCheckTimer = 0;

                    var server = PythonWebServer.Instance;
                    var isRunning = server?.IsRunning;
                    var hwStatus = HardwareManager.Instance.HardwareStatus;
                    var hwStep = HardwareManager.Instance.CurrentBlockStep;
                    Debug.Log($"[MobileConnectHardware] 检测到连接超时: " +
                        $"\nServer IsRunning: {isRunning}" +
                        $"\nHardwareStatus: {hwStatus}" +
                        $"\nBlockStep: {hwStep}");

                    InvokeConnectingTimeout();
                }
            }
            else
            {
                _connectingFreezeCheckTimer = 0;
            }
        }

        private StateDefine ComputeViewState(HardwareConnectState s)
        {
            // Connected always maps to Success. NotFound, Found and Connecting map to Connecting
            // unless no attempt is pending and the view already shows Failed or Disconnected.
            switch (s.Status)
            {
                case HardwareStatusEnum.Connected:
                    return StateDefine.Success;
                case HardwareStatusEnum.NotFound:
                case HardwareStatusEnum.Found:
                case HardwareStatusEnum.Connecting:
                    if (!_hasAttemptedConnect && (_viewState == StateDefine.Failed || _viewState == StateDefine.Disconnected))
                        return _viewState;
                    return StateDefine.Connecting;
            }
            // Remaining statuses: Success becomes Disconnected; Connecting with a pending attempt
            // becomes Failed and clears the flag. Example: Connecting, attempt pending, status
            // Disconnected gives Failed; a following NotFound with the flag now false keeps
            // Failed.
            if (_viewState == StateDefine.Success)
                return StateDefine.Disconnected;
            else if (_viewState == StateDefine.Connecting)
            {
                if (_hasAttemptedConnect)
                {
                    _hasAttemptedConnect = false;
                    return StateDefine.Failed;
                }
                else
                    return StateDefine.Connecting;
            }
            else if (!_hasAttemptedConnect && (_viewState == StateDefine.Failed || _viewState == StateDefine.Disconnected))
                return _viewState;
            else
                return StateDefine.Disconnected;
        }

        private void ApplyViewState(StateDefine next)
        {
            // No-op when unchanged, so transition "t0" plays only on entering Success and StopRun
            // runs only on entering Disconnected.
            if (next == _viewState) return;

            if (next == StateDefine.Success)
            {
                _view.GetTransition("t0")?.Play();
            }

            _mainState?.SetSelectedIndex((int)next);
            _viewState = next;
            if (next == StateDefine.Disconnected)
            {
                StopRun();
            }
        }

        private void ApplyBattery(int electricity)
        {
            _lastBattery = electricity;
            // The electricity value is used directly as the battery controller's page index.
            _batteryState.SetSelectedIndex(electricity);
            if (electricity == 3)
            {
                Debug.Log($"[MobileConnectHardware] 电池电量低:{electricity}");
                StopRun();
                // The low-battery box is started without awaiting, right after stopping any run.
                ShowBattery();
            }
        }

        private void InvokeConnectingTimeout()
        {
            Debug.Log($"[MobileConnectHardware] Invoke Connecting Timeout.");
            // 主动修改状态机至断开连接
            var state = _hardwareService.CurrentState;
            // Writes Disconnected into the service's current state object and feeds it through the
            // normal handler, so a pending attempt turns into Failed, before actually
            // disconnecting.
            state.Status = HardwareStatusEnum.Disconnected;
            OnHardwareStateChanged(state);
            _hardwareService.Disconnect();
        }

        private void StartProgressTo(float target, float duration)
        {
            if (_connectProgressBar == null) return;

            target = Mathf.Clamp(target, 0f, 100f);
            // Incrementing the token cancels any animation already running; the new one starts
            // from the bar's present value.
            int token = ++_progressAnimToken;
            float start = (float)_connectProgressBar.value;
            AnimateProgressAsync(token, start, target, duration);
        }

        private async FSTask AnimateProgressAsync(int token, float start, float target, float duration)
        {
            // The 0.001 floor keeps the division below from dividing by zero.
            duration = Mathf.Max(0.001f, duration);
            float t = 0f;
            while (t < 1f)
            {
                if (token != _progressAnimToken) break;
                // Example: start 0, target 25, duration 2.5: after 1.25 seconds t is 0.5 and the
                // bar shows 12.5; the loop yields about every 16 ms.
                t += Time.unscaledDeltaTime / duration;
                float val = Mathf.Lerp(start, target, Mathf.Clamp01(t));
                _connectProgressBar.value = val;
                await FSTask.Delay(16);
            }
            // Snaps to the exact target only if no newer animation or stop has taken over.
            if (token == _progressAnimToken)
                _connectProgressBar.value = target;
        }

        private void StopProgress()
        {
            // Freezes the bar at its current value by invalidating the running animation's token.
            _progressAnimToken++;
        }

        private void UpdateProgressForStatus(HardwareStatusEnum status)
        {
            if (_connectProgressBar == null) return;
            switch (status)
            {
                case HardwareStatusEnum.NotFound:
                    // Max keeps the bar from moving backwards: at 60, NotFound keeps 60 as its
                    // target; Found eases toward at least 75, each over 7 seconds.
                    StartProgressTo(Mathf.Max((float)_connectProgressBar.value, 40f), 7f);
                    break;
                case HardwareStatusEnum.Found:
                    StartProgressTo(Mathf.Max((float)_connectProgressBar.value, 75f), 7f);
                    break;
                case HardwareStatusEnum.Connected:
                    StopProgress();
                    _connectProgressBar.value = 100;
                    break;
                case HardwareStatusEnum.Disconnected:
                // Disconnected and every other status, including Connecting, stop the animation
                // and reset the bar to 0.
                default:
                    StopProgress();
                    _connectProgressBar.value = 0;
                    break;
            }
        }
    }
}

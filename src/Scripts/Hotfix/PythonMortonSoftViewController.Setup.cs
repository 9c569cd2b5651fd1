/*
 * Sets up the Python soft-coding IDE view controller. The constructor keeps the mediator as an IDE
 * mediator. OnCreate finds the FairyGUI children of the popup's content pane, wires the run, stop,
 * reset, submit, homework, menu, back and stage-resize buttons, and builds the quick-input helper
 * before handing off to live-course, AI-dog, avatar and hardware setup. Several click handlers
 * compare realtime stamps (lastClickRunTime, lastClickQuitTime, lastOjClickTime) to drop repeat
 * clicks. The class also answers JavaScript requests for user info and avatar functions, tracks a
 * three-state virtual-run callback session, and installs AirTest automation hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using FairyGUI;
using Dravilix.Morton3D.Player;
using LitJson;
using Newtonsoft.Json;
using RenderHeads.Media.AVProVideo;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using ZenFulcrum.EmbeddedBrowser;
using Task = System.Threading.Tasks.Task;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Reads the function name from JSON element 0 and passes it, with the parameters from
        /// GetCmdParam, to the 3D player. When the player reports completion, it calls back into
        /// JavaScript with VisualAvatarAIEnd, the same name and true.
        /// </summary>
        public void ExecuteFunc(JsonData data)
        {
            string funcName = data[0].ToString(); // 参数1函数名
            Debug.Log("VisualAvatar ExecuteFunc:" + funcName);
            Player3DController.Instance.Execute(funcName, GetCmdParam(data), () =>
            {
                CallJsCode("VisualAvatarAIEnd", funcName, true);
            });
        }
        /// <summary>
        /// Mobile bridge entry: the function name arrives under the key param1, and a missing key
        /// throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public void GetUserInfoFromJSMobile(Dictionary<string, string> args)
        {
            string funcName = args["param1"].ToString(); // 参数1函数名
            ExcuteGetUserInfo(funcName);
        }

        /// <summary>
        /// Only GetUserName and GetUserGender produce a GetUserInfoFromJSEnd reply. Any other name
        /// falls through the switch and JavaScript receives no answer for it.
        /// </summary>
        private void ExcuteGetUserInfo(string funcName)
        {
            switch(funcName)
            {
                case "GetUserName":
                    {
                        // 获取宝贝昵称
                        CallJsCode2Value("GetUserInfoFromJSEnd", funcName, GetUserName());
                        break;
                    }
                case "GetUserGender":
                    {
                        // 获取宝贝性别
                        CallJsCode2Value("GetUserInfoFromJSEnd", funcName, GetUserGender());
                        break;
                    }
            }
            
        }
        /// <summary>
        /// Desktop counterpart of GetUserInfoFromJSMobile, taking the function name from element 0
        /// of the JSON array.
        /// </summary>
        public void GetUserInfoFromJS(JsonData data)
        {
            string funcName = data[0].ToString(); // 参数1函数名
            ExcuteGetUserInfo(funcName);
        }
        private string GetUserName()
        {
            // The nickname is Base64-encoded before it goes to JavaScript. With no user info, the
            // null-conditional hands null to the Base64Encode extension.
            return (_appProxy.UserInfo?.nickname).Base64Encode();
        }

        private string GetUserGender()
        {
            var gender = _appProxy.UserInfo?.childGender;
            // An empty string is returned when user info or childGender is null.
            return gender.HasValue ? ((int)gender.Value).ToString() : string.Empty;
        }
        public bool _isHintShowing { get; set; } = false;
        public int tutorialIndex { get; set; } = 0; // 当前教程的序号
        public Action onWaitInput { get; set; }
        public Action<string,bool> onPrintTerminal { get; set; }
        public Action onClearConsole { get; set; }
        public Action<string> onRefreshCodeItem { get; set; }
        public Action OnStageSizeChange { get; set; }
        public string UserStdIn { get; set; } = null;
        public EmbeddedBrowser IdeBrowser => _ideBrowser;
        public bool _isRunning { get; set; } = false;
        public bool _isRunningUIState { get; set; }

        /// <summary>
        /// Marks the callback session Active. It stays non-None until EndVirtualRunSession moves it
        /// to Closing and ResetClosedVirtualRunSessionForNormalRun clears it.
        /// </summary>
        public void BeginVirtualRunSession()
        {
            _virtualRunCallbackState = VirtualRunCallbackState.Active;
        }

        /// <summary>
        /// Only an open session moves to Closing. With the state at None the call changes nothing,
        /// so ending without a matching begin leaves the state at None.
        /// </summary>
        public void EndVirtualRunSession()
        {
            if (_virtualRunCallbackState != VirtualRunCallbackState.None)
            {
                _virtualRunCallbackState = VirtualRunCallbackState.Closing;
            }
        }

        /// <summary>
        /// True while the local state is Active or Closing, or while the hardware course host
        /// reports its own virtual-run session. A Closing session therefore still counts as active
        /// until it is reset.
        /// </summary>
        private bool IsVirtualRunCallbackSessionActive => _virtualRunCallbackState != VirtualRunCallbackState.None
            || HardwarePlugin.PriviLio.Common.PriviLioCourseHost.IsVirtualRunSessionActive;

        /// <summary>
        /// Clears only a Closing session back to None before a normal run. An Active session is
        /// left as it is.
        /// </summary>
        private void ResetClosedVirtualRunSessionForNormalRun()
        {
            if (_virtualRunCallbackState == VirtualRunCallbackState.Closing)
            {
                _virtualRunCallbackState = VirtualRunCallbackState.None;
            }
        }

        public bool _isExecuteFinish { get; set; } = false;
        //触摸屏增加一个按钮显示
        public GGroup groupBtns {get ; set ;}

        /// <summary>
        /// Static, so readiness is shared by all instances. Both the IDE registration flag and the
        /// sb3 flag must be set.
        /// </summary>
        public static bool IsPythonReady => _isIdeRegisterReady && _isSb3Ready;
        public static bool IsInPythonIDE { get; private set; } = false;

        /// <summary>
        /// IDE是否拥有焦点
        /// </summary>
        public bool isIdeFocus
        {
            get
            {
                return _isIdeFocus;
            }
            set
            {
                _isIdeFocus = value;
                // Every focus change re-evaluates whether the stage should receive input.
                SetEnableStageInput();
            }
        }

        public bool isWaitingInput { get; set; } = false;

        /// <summary>
        /// 前置代码
        /// </summary>
        public string frontCode { get; set; } = null;

        /// <summary>
        /// 尾随代码
        /// </summary>
        public string endCode { get; set; } = null;

        /// <summary>
        /// 学生完整代码
        /// </summary>
        public string studentCodeRetract { get; set; } = null;

        /// <summary>
        ///  调试模式
        /// </summary>
        public bool isDebugMode { get; set; } = false;

    /// <summary>
    /// 重启弹窗是否展示
    /// </summary>
    public bool RestartBoxShow { get; set; } = false;

    /// <summary>
    /// 当前运行的代码菜单名称
    /// </summary>
    public string RunCodeBlockName { get; set; } = null;

    /// <summary>
    /// atware 自适应的布局相关controller
    /// </summary>
    public ClassViewController ClassViewController => _classViewController;

    /// <summary>
    /// 舞台对象控制器
    /// </summary>
    public AbstractStageView StageView { get; set; }

    /// <summary>
    /// 基础模块的信息
    /// </summary>
    public CodeCommonInfo CodeCommonInfo { 
        get => _pythonComminInfo; 
        // The setter casts with as, so assigning a CodeCommonInfo that is not a PythonCommonInfo
        // stores null.
        set => _pythonComminInfo = value as PythonCommonInfo;
    }

    public bool isLargeStage { get; set; }
        public string _workspaceHash { get; set; }

        /// <summary>
        /// 主题
        /// </summary>
        public CodeCommonMission CodeCommonMission { get; set; }

        /// <summary>
        /// 浏览器截图时候的浏览器组件
        /// </summary>
        public EmbeddedBrowser[] CaptureEmbeddedBrowsers { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public CodeCommonErrorInfo CodeCommonErrorInfo { get; set; }

        #region 同伴OJ
        private string codeToken = string.Empty;
        #endregion
        private float modalLayerColorAlpha = 0f;
        private bool isInitWebFun = false;
        private bool isLoadWebBrowser = false;
        public float lastAvatarSubmitClickTime = 0f;
        protected Func<string, string, int, int, int, string, string, string, string, int, IQuestionAnswer> AnswerBuider = null;
        /// <summary>
        /// Root of the local web IDE resources. The workspace folder under it holds the .py files
        /// that GetCodeDelegate reads.
        /// </summary>
        private string ProjectPath = $"{UnityEngine.Application.persistentDataPath}/PythonWeb/resource/";
        private string PythonCachePath = $"{UnityEngine.Application.persistentDataPath}/PythonCache/";
        public CreateWebBroswrState createWebBroswrState = CreateWebBroswrState.None; //0 初始化中 1已成功 2失败
        public bool _isRunWebH5 = false;
        private int lastUpdateIndex = 0; //上次更新的行号
        private bool isFullWebLoaded = false; //ide webview首次load全量内容
        private bool isShowKeyboard = false; //是否成功拉起手机键盘
        public bool _isIdeFocus = false; //编程软块ide是否获得焦点

        #region PC仿真键盘

        private bool pcLockEnglishNotice = false;

        #endregion

        private string runErrorUuid = "";
        private bool isNot404DraftUrl = false;
        private bool isSyntaxCheckReady = true;//是否准备好进行语法检查，避免出现回车鼠标误操作

        private List<string> PopViewNames = new List<string>()
        {
            "PopupViewImageView.Common",
            "PopupConnectGuide.Hardware",
            "PopupHubNotMatch.Hardware",
           "PopupHubPrompt.Hardware",
            "PopupHardwareAction.Hardware",
            "PopupNewHardwareAction.Hardware",
            "PopupHardwareCompileTip.Hardware",
            "PopupBatteryGuide.Hardware",
            "PopupHardwareMsgBox.Hardware",
            "PopupHardwareMsgBoxCommon.Hardware",
            "PopupHardwareActionWifi.Hardware",
            "PopupTaskTextImg.Morton",
            "PopupVideoFeedback.Morton",
            "PopupTextView.Common",
            "PopupScratchJumpScene.Main",
            "PopupUploadResult.Morton",
            "PopupEyecareView.Common",
            "MsgBox.Common",
            "MsgBoxOkCancel.Common",
            "MsgBoxOkCancel_custom.Common",
            "PopupBluetoothKeyboardTips.PythonIDE",
            "PopupSoftPythonMsgBox.PythonIDE",
            "PopupFileSystemImageView.PythonIDE",
            "MsgBoxStyle3.MultiWindowMain",
            "MsgBoxStyle4.MultiWindowMain",
            "MsgBoxStyle5.MultiWindowMain",
            "MsgBox.MultiWindowMain",
            "MsgBoxOkCancel.MultiWindowMain",
            "MsgBoxOkCancel_custom.MultiWindowMain",
            "MsgBoxOkCancel_sp.MultiWindowMain",
            "MsgBoxStyle3.Common",
            "MsgBoxStyle4.Common",
            "MsgBoxStyle6.Common",
            "PopupOpenGift.Main",
            "PopupVideo.Morton",
            "PopupSimpleAudioPlayer.Common",
            "PopupFileSystemAudioView.PythonIDE",
            "PopupFaceRollIn.FaceRollIn",
            "PopupFaceRollIn_Mobile.FaceRollIn",
            "PopupScanToExp.FaceRollIn",
            "PopupDogRunning.AIDog",
            "PopupShareScreen.Morton",
            "PopupLowAgePromptTip.Morton"
        };

        private bool _hardwareInited = false;
        private bool isSetCoding = false;
        private string workspace = "workspace";
        protected bool hasSetCursorDefault = false;
        private List<string> openCodePages = new List<string>();
        private Dictionary<string, string> nameAndCodeDic = new Dictionary<string, string>();
        private bool isLargeTurtle = false;
        private string webH5SnapshotUrl = string.Empty;
        private int runClickTimes = 0;
        private int webH5DefaultWidth = 0;
        private int webH5DefaultHeight = 0;
        private float defaultTurtleWidth = 0f;
        private int _runTimes = 0;
        public Dictionary<string, string> scratchVariables = new Dictionary<string, string>();
        private Dictionary<string, string> scratchVariables_new = new Dictionary<string, string>();
        public float curTimer = 0f;
        public float allTimer = 0f;
        /// <summary>
        /// These stamps start at the realtime when the controller is constructed. For example, the
        /// run button's 3-second window also ignores a click made in the first 3 seconds after
        /// creation.
        /// </summary>
        private float lastClickSaveTime = Time.realtimeSinceStartup;
        private float lastClickQuitTime = Time.realtimeSinceStartup;
        private float lastClickRunTime = Time.realtimeSinceStartup;
        private float lastClickStopTime = Time.realtimeSinceStartup;
        private readonly List<AnswerBuildParam.Builder> _answerParamBuilders = new List<AnswerBuildParam.Builder>();
        public bool scratchIdeIsReady = false;
        public float lastOjClickTime = 0f;
        /// <summary>
        /// Minimum seconds between accepted submit or homework clicks, measured with Time.time
        /// against lastOjClickTime.
        /// </summary>
        public float clickInternal = 3.5f;
        private bool isRunCodeFinishErr = false;
        private bool isReseting = false;
        private readonly float[] _missionHeightWithHardware = new float[] { 942f, 818f, 755f, 636f, 596f, 686f };
        private int _missionHeight = 0;
        private bool _jsFileStatus = false;
        private string _jsValueContent = null;
        private bool _downloading = false;
        private bool _downloadSuccess = false;
        private bool _receivedBoardError = false;
        private int _downloadSuccessTimer = 0;
        private bool _replIdle = false;
        private string curClipCodes = "";
        private int preLineCount = 0;
        private int codeLineCount = 0;
        private int rearLineCount = 0;
        private string CachePath = $"{UnityEngine.Application.persistentDataPath}/python/cache";

        /// <summary>
        /// Keeps the mediator cast to ICodeIdeMediator. A mediator that does not implement it
        /// leaves _codeCommonMediator null.
        /// </summary>
        public PythonMortonSoftViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
            _codeCommonMediator = mediator as ICodeIdeMediator;
        }

        // 初始化webview方法接口
        protected override void InitAirTestDelegate()
        {
            // Hooks are installed only when a PocoCustomListener exists in the scene. Without one
            // the method returns early, and the AirTest browser events below are not wired either.
            PocoCustomListener pocoListener = UnityEngine.Object.FindObjectOfType<PocoCustomListener>();
            if (pocoListener == null)
            {
                return;
            }

            pocoListener.SetTextDelegate = (txt) =>
            {
                // Text pushed by the automation tool reaches the editor only when the custom
                // keyboard is off.
                if (!_pythonQuickInput.useDiyKeyboard)
                    SetEditorString(txt);
            };
            // Asks the chosen browser's page for DOM info at an XPath, polls up to about three
            // seconds for the reply, then Base64-decodes it.
            pocoListener.GetDomInfoDelegate = async (string xPath, string browserName, int iframe) =>
            {
                xPath = xPath.Base64Encode();
                // The XPath is Base64-encoded and wrapped in double quotes, so it enters the
                // GetDomInfo call as a JavaScript string literal.
                xPath = $"\"{xPath}\"";
                string domInfo = string.Empty;
                bool end = false;
                int waitTime = 0;
                EmbeddedBrowser targetBrowser = null;
                // An unknown browser name leaves targetBrowser null. No script then runs and the
                // wait loop below runs to its timeout.
                switch (browserName)
                {
                    case "ide":
                        targetBrowser = _ideBrowser;
                        break;
                    case "popupH5":
                        targetBrowser = _webH5Browser;
                        break;
                    case "turtle":
                        targetBrowser = _turtleBrowser;
                        break;
                    case "task":
                        targetBrowser = CodeCommonMission.missionContentWebBrowser;
                        break;
                    default:
                        break;
                }

                // The shared delegate is reset on each request, so a handler left from an earlier
                // iframe request cannot fill this call's result.
                setIframeDomInfoDelegate = null;
                if (iframe == 1)
                {
                    // For iframe requests the answer arrives later through
                    // setIframeDomInfoDelegate instead of the script callback. Off mobile the data
                    // arrives URL-escaped and is unescaped first.
                    setIframeDomInfoDelegate = (data) =>
                    {
                        if (!UnityEngine.Application.isMobilePlatform)
                        {
                            data = Uri.UnescapeDataString(data);
                        }
                        domInfo = data;
                        end = true;
                    };
                }

                // With iframe 0 the script's return value is the DOM info itself. With iframe 1
                // this callback ignores its result.
                targetBrowser?.EvaluateJavaScript($"GetDomInfo({xPath},{iframe})", (data) =>
                {
                    if (iframe == 0)
                    {
                        domInfo = data;
                        end = true;
                    }
                });

                // Polls every 200 ms. After 15 polls waitTime reaches 3000 and the loop ends, so
                // the longest wait is about 3 seconds.
                while (!end && waitTime < 3000)
                {
                    waitTime += 200;
                    await FSTask.Delay(200);
                }

                // A timeout only writes a log line; whatever domInfo holds at that point is still
                // decoded and returned.
                if (waitTime >= 3000)
                {
                    Debug.Log("AirTest GetDomInfo time out");
                }

                return global::Base64Decoder.Decode(domInfo);
            };

            // Returns a JSON object mapping each .py file name in the workspace tree to its Base64
            // content. Keys are bare file names, so same-named files in different subfolders share
            // one key and the one read last wins.
            pocoListener.GetCodeDelegate = async () =>
            {
                // 获取指定目录下.py代码的路径
                string directoryPath = ProjectPath + workspace;
                // Directory.GetFiles throws DirectoryNotFoundException if the workspace folder
                // does not exist.
                string[] allFiles = Directory.GetFiles(directoryPath, "*.py", SearchOption.AllDirectories);
                JsonData codesJson = new JsonData();
                foreach (string file in allFiles)
                {
                    string fileName = Path.GetFileName(file);
                    codesJson[fileName] = File.ReadAllText(file).Base64Encode();
                }

                return codesJson.ToJson();
            };

            AirTestEntry airTest = UnityEngine.Object.FindObjectOfType<AirTestEntry>();
            if (airTest != null)
            {
                Browser.onAnyBrowserCreated += airTest.OnAnyBrowserCreated;
                // Removing the handler before adding it keeps a single destroy handler even if
                // this method runs more than once.
                Browser.onAnyBrowserDestroyed -= airTest.OnAnyBrowserDestroyed;
                Browser.onAnyBrowserDestroyed += airTest.OnAnyBrowserDestroyed;
            }
        }

        public override void OnCreate()
        {
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _rootView = (ViewComponent as PopupWindow).contentPane;
            _classViewCom = _rootView.GetChild("classView").asCom;

            //运行按钮
            var btn_run = _rootView.GetChild("btn_run").asButton;
            btn_run.onClick.Add(async () =>
            {
                // For AI-dog IDEs a run first checks face input, then camera and microphone
                // authorization, then device availability. Any failed check returns before the run
                // throttle is consulted.
                if (_pythonComminInfo != null && _pythonComminInfo.ideType == PythonSoftIdeType.AIDog)
                {
                    var faceResult = await AIDogProxy.Instance.CheckFaceInput(_pythonComminInfo.needFaceInput);
                    if (!faceResult)
                        return;

                    // The camera is needed when either expression recognition or face input is
                    // required.
                    var camera = _pythonComminInfo.needExpressionRecognition || _pythonComminInfo.needFaceInput;
                    var mic = _pythonComminInfo.needMicrophone;
                    var boxResult = await AIDogProxy.Instance.CheckAuthorization(camera , mic);
                    if (!boxResult)
                    {
                        return;
                    }

                    boxResult = await AIDogProxy.Instance.CheckDeviceAvailableBeforeRun(camera , mic);
                    if (!boxResult)
                    {
                       return;
                    }
                }
                // At most one accepted run per 3 seconds of real time. The stamp updates only when
                // a run is accepted.
                if (Time.realtimeSinceStartup - lastClickRunTime > 3f)
                {
                    lastClickRunTime = Time.realtimeSinceStartup;
                    RunCode("normal");
                }
            });

            //停止按钮
            var btn_stop = _rootView.GetChild("btn_stop").asButton;
            btn_stop.onClick.Add(() =>
            {
                // Stop is measured against lastClickRunTime, the same stamp as run, so a stop
                // click within 3 seconds of an accepted run is ignored.
                if (Time.realtimeSinceStartup - lastClickRunTime > 3f)
                {
                    Debug.Log("<color=#00ff00>[46013] 手动停止运行代码</color>");
                    Debug.Log($"<color=#22ffff>[46013]【停止运行】当前缓存Builder数量[{_answerParamBuilders.Count}]</color>");
                    // 手动停止 处理 当前题目
                    if (!_pythonComminInfo.isFreeCreation)
                    {
                        // For graded questions, any cached answer builder is marked as a run-type
                        // error and committed before the run stops. Free creation skips this.
                        var builder = QueryCachedCommitAnswerParamBuilder(false);
                        builder?.SetIsRight(AnswerBuildParam.Builder.RunTypeError);
                        TryCommitCurrentQuestionAnswer(builder, true);//异步执行，处理 当前题目的数据统计		
                    }

                    StopRun(true);
                }
            });

            //运行状态控制器（运行中、未运行）
            gRunState = _rootView.GetController("runstate");

            stageAndTernimal = _rootView.GetChild("stage").asCom;
            // The stage container's width at creation is kept as the default turtle width.
            defaultTurtleWidth = stageAndTernimal.width;

            var btn_reset = _rootView.GetChild("btn_reset").asButton;
            btn_reset.onClick.Add(OnClickReset);

            _btnComplete = _rootView.GetChild("btn_homework").asButton;
            _btnHomeWorkController = _btnComplete.GetController("saveState");
            _btnComplete.onClick.Add(() =>
            {
                // Homework and submit both require the IDE to be ready. They share lastOjClickTime
                // and clickInternal, so either one blocks the other for 3.5 seconds.
                if (!CheckIdeIsReady(true))
                {
                    return;
                }

                if (Time.time - lastOjClickTime > clickInternal)
                {
                    lastOjClickTime = Time.time;
                    Debug.Log("<color=#00ff00>[46013] 提交作业</color>");
                    // Cached answer builders are dropped before the homework flow starts.
                    ClearCachedAnswerParamBuilder();
                    OnClickBtnHomeWork();
                }
            });

            _mask = _rootView.GetChild("mask").asGraph;
            _mask.onClick.Set(OnClickMask);
            groupBtns = _rootView.GetChild("groupBtns").asGroup;
            
            btn_submit = _rootView.GetChild("btn_oj_submit").asButton;
            btn_submit.onClick.Add(async () =>
            {
                if (!CheckIdeIsReady(true))
                {
                    return;
                }

                if (Time.time - lastOjClickTime > clickInternal)
                {
                    lastOjClickTime = Time.time;
                    Debug.Log("<color=#00ff00>[46013] 提交</color>");
                    // The order matters: the empty-homework message is sent, the cache is cleared,
                    // and a fresh builder is queried and configured, all before the run stops and
                    // the code is submitted.
                    SendSubmitEmptyHomework();
                    // 手动点提交
                    ClearCachedAnswerParamBuilder();
                    Debug.Log($"<color=#22ffff>[46013]【停止运行】当前缓存Builder数量[{_answerParamBuilders.Count}]</color>");
                    // 手动提交 处理 当前题目
                    var asb = QueryCachedCommitAnswerParamBuilder(true);
                    asb.SetSaveType(AnswerBuildParam.Builder.SaveType1); // formal submit (1; 3 is a draft, 4 homework, 5 a skip)
                    asb.SetCommitEventType(EventBuilder.EventType.SnapShot);
                    StopRun(false);
                    await SubmissionCode();
                }
            });
            stageAndTernimal = _rootView.GetChild("stage").asCom;
            var stageView = stageAndTernimal.GetChild("stage").asCom;
            gContentCom = stageView.GetChild("content").asCom;
            // _stageView refers to the inner stage component, not the outer stage-and-terminal
            // container stored in stageAndTernimal.
            _stageView = stageView;
            windowedStage = _rootView.GetChild("windowedStage").asCom;

            var windowedStageCom = windowedStage.GetChild("stageCom").asCom;
            gWindowedContentCom = windowedStageCom.GetChild("content").asCom;

            var windowedStageClose = windowedStageCom.GetChild("btnClose").asButton;
            windowedStageClose.onClick.Add(() =>
            {
                // Leaves window mode only when the run is configured for a window. The quick-input
                // view is closed in every case.
                if (_pythonComminInfo.runInWindow)
                {
                    SetWindowedScratchStatus(false);
                }
                _pythonQuickInput.CloseQuickInputView(false);
            });

            var windowedStageBg = windowedStage.GetChild("stage_bg").asGraph;
            windowedStageBg.onClick.Set(() =>
            {
                // Clicking the windowed stage background closes the stage's custom and quick input
                // panels.
                StageView?.CloseDiyAndQuickInput();
                _pythonQuickInput.CloseQuickInputView(true);
            });

            ideModeController = stageAndTernimal.GetController("ideMode");
            _codeView = _rootView.GetChild("code").asCom;
            _codeView.GetChild("btnBrowser").displayObject.name = BrowserDisplayName;
            
            stageAndTernimal.onFocusOut.Add(() =>
            {
                // Losing focus on the stage re-evaluates whether it should take input.
                SetEnableStageInput();
            });
            ideModeRootController = _rootView.GetController("ideMode");
            _terminalView = stageAndTernimal.GetChild("terminal").asCom;
            _missionView = _rootView.GetChild("mission").asCom;
            _titleBar = _rootView.GetChild("titleBar").asCom;
            _titleBarNodeTypeController = _titleBar.GetController("nodetype");

            _showSaveCtrl = _titleBar.GetController("showSave");
            _showQuitCtrl = _titleBar.GetController("showQuit");
            _rightPosCtrl = _titleBar.GetController("_rightPosCtrl");

            _btnMenu = _titleBar.GetChild("btn_menu").asButton;
            _btnBack = _titleBar.GetChild("btn_exit").asButton;
            _btnQuit = _titleBar.GetChild("btn_quit").asButton;
            _btn_freeCreation_submit = _titleBar.GetChild("btn_submit_freeCreation").asButton;
            _btnMenu.onClick.Add(ShowSceneMenuAsync);
            _btnBack.onClick.Add(() =>
            {
                if (!CheckIdeIsReady(true))
                    return;

                // Back acts at most once per 2 seconds. In an exam paper where IsAvatarOrPtoS
                // holds, it is refused with a hint while scratchIdeIsReady is false, and that
                // refusal does not move the timer.
                if (Time.realtimeSinceStartup - lastClickQuitTime > 2f)
                {
                    // 判断条件判断是否 正常返回
                    if (IsExamPaper() && IsAvatarOrPtoS && scratchIdeIsReady == false)
                    {
                        Facade.ShowHint("等待舞台区加载完成....");
                        return;
                    }
                    OnClickBack();
                    
                    // The stamp updates after OnClickBack, and only when the back action actually
                    // ran.
                    lastClickQuitTime = Time.realtimeSinceStartup;
                }
            });

            _btnQuit.onClick.Add(OnFreeClickBack);
            _btn_freeCreation_submit.onClick.Add(OnClickBtnFreeCreationSubmit);

            _titleBar.GetChild("btn_save").asButton.onClick.Add(OnClickSave);
            var _platformController = _codeView.GetController("platform");
            // The code view, and below the web H5 view, are both set to their pc pages at
            // creation.
            _platformController.SetSelectedPage("pc");

            // webview 占位
            this._ideWebviewCom = _codeView.GetChild("contentbgPC_1").asImage;
            // Records the placeholder's starting position before the quick-input helper is built
            // with it.
            _ideWebviewOrigin = _ideWebviewCom.xy;
            // webview 隐藏代码占位
            _pythonQuickInput = PythonQuickInput.NewPythonQuickInput(this, null, _rootView, _ideWebviewCom, _codeCommonMediator);

            _turtleView = stageAndTernimal.GetChild("turtle").asCom;
            _turtleWebviewCom = _turtleView.GetChild("turtlebgPC").asImage;
            _webH5ViewCom_View = _rootView.GetChild("web_view").asCom;
            var _web_platform = _webH5ViewCom_View.GetController("platform");
            _web_platform.SetSelectedPage("pc");
            _webH5ViewCom = _webH5ViewCom_View.GetChild("webH5_PC").asImage;
            // The web H5 placeholder size is captured before the placeholder is hidden. Its
            // container stays visible.
            webH5DefaultWidth = (int)_webH5ViewCom.width;
            webH5DefaultHeight = (int)_webH5ViewCom.height;
            _webH5ViewCom.visible = false;
            _webH5ViewCom_View.visible = true;

            _btnTurtleResize = _turtleView.GetChild("btn_size").asButton;
            _btnTurtleResize.visible = false;
            _btnTurtleResizeCon = _btnTurtleResize.GetController("sizeState");
            _btnStageResize = _stageView.GetChild("btn_size").asButton;
            _btnStageResizeCon = _btnStageResize.GetController("sizeState");
            _btnStageResize.onClick.Add(async () =>
            {
                // After OnClickStageResize flips the size, a sensor event records enlarge or
                // normal from isLargeStage, then OnStageSizeChange listeners are notified.
                OnClickStageResize();
                CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_stageSwitch", "state", isLargeStage ? "enlarge" : "normal");
                OnStageSizeChange?.Invoke();
            });
            var codePageController = _codeView.GetController("pythonMode");
            // The code page starts in COMMON mode and the user type as STUDENT.
            codePageController.selectedIndex = (int)PythonMortonBtnSwitchType.COMMON;
            var typeController = _rootView.GetController("isTeacherMode");
            typeController.selectedIndex = (int)PythonMortonUserType.STUDENT;
            _hardwareController = _rootView.GetController("hardware");
            InitMsgBox(_rootView);
            InitFinishShareButton(_rootView);

            // Feature-specific setup runs last, after the shared UI references above are assigned.
            InitLiveCourse();
            OnAiDogCreate();
            OnAvatarCreate();
            OnHardwareDownloadCreate();
        }

        private void SetIDEFocusCallback()
        {
            // In free creation, focus events come from the btnBrowser child instead of the whole
            // code view. Handlers are cleared before adding, so repeated calls do not stack them.
            var callSource = _codeView;
            if (_pythonComminInfo.isFreeCreation)
            {
                callSource = _codeView.GetChild("btnBrowser").asCom;
            }
            callSource.onFocusIn.Clear();
            callSource.onFocusIn.Add(() =>
            {
                // While the noCodeFile controller is on page 1, focus-in is ignored and the IDE is
                // not marked focused.
                if (_codeView.GetController("noCodeFile").selectedIndex == 1)
                {
                    return;
                }
                SetIdeFocused(true);
                SetEnableStageInput();
            });
            callSource.onFocusOut.Clear();
            callSource.onFocusOut.Add(() =>
            {
                SetIdeFocused(false);
                SetEnableStageInput();
            });
        }

        public void SetCodeViewFocus()
        {
            _codeView?.RequestFocus();
        }

        public void SetEnableStageInput()
        {
            // Returns early until the IDE browser exists.
            if (_ideBrowser == null)
                return;

            Browser browser = (_ideBrowser as PCEmbeddedBrowser).NativeBrowser;
            PointerFairyGUI pointerFairyGUI = browser.gameObject.GetComponent<PointerFairyGUI>();

            // Stage focus is granted only when code is running, no input is awaited and the IDE is
            // unfocused. For example, a run with the editor focused gives SetFocus(false).
            StageView?.SetFocus(!isWaitingInput && _isRunning && !isIdeFocus);
        }

        private void OnClickMask()
        {
            _mask.visible = false;

            // Hiding the mask also sends an immediate notification to hide the prompt view.
            Facade.SendNotificationImmediately("EVT_HIDE_PROMPT_VIEW");
        }

        #region 考试

        private void InitExamButton()
        {
            _examPaperController = _rootView.GetController("is_exam");
            // Starts at page 0. Exam papers switch to page 2 in analyze mode and page 1 otherwise.
            _examPaperController.SetSelectedIndex(0);

            _btnExamComplete = _titleBar.GetChild("btn_complete").asButton;
            _btnExamComplete.onClick.Set(ConfirmComplete);

            if (IsExamPaper())
            {
                _examPaperController.SetSelectedIndex(_appProxy.isExamAnalyzeMode ? 2 : 1);
            }
        }

        private async void ConfirmComplete()
        {
            VeryFS.Framework.App.Log.Info("[ExamPaper] python ConfirmComplete");

            // The completion event is tracked before the question is asked, so Cancel still leaves
            // the tracked event. On OK, web view capture wraps the finish popup and ends once the
            // popup returns, then the question completes.
            _appProxy.ExamLearningProxy.TrackCompleteExamEvent();
            var errBox = await UIModule.MsgBox("", "确认完成当前题目吗？", MsgBoxType.OkCancel);
            if (errBox == MsgBoxResult.OK)
            {
                await UIUtil.BeginCaptureWebView("PopupExamPaperFinish.Exam");
                await Facade.ShowWindowAsync("PopupExamPaperFinish.Exam", new object[] { true });
                UIUtil.EndCaptureWebView("PopupExamPaperFinish.Exam");
                OnClickBtnComplete();
            }
        }

        #endregion
        #region 软件OJ
        /// <summary>
        /// Empty override: base class view setup runs only when PythonSoftInitClassView calls
        /// base.InitClassView itself.
        /// </summary>
        protected override void InitClassView()
        {
        }

        private void PythonSoftInitClassView()
        {
            try
            {
                base.InitClassView();
                var tipsController = _classViewController.PromptTipsView;
                tipsController.TipsList.visible = true;
                tipsController.UpdateTipsPosY("python");
                var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                var curQuestion = courseProxy.CurQuestion?.template as PythonQuestionTemplate;

                var toastData = _appProxy.PromptDatas;
                if (toastData != null)
                {
                    toastData.StayTimeFunc = () =>
                    {
                        // Stay time is real time since the current question's EnterTime, read each
                        // time the callback runs.
                        return Time.realtimeSinceStartup - curQuestion.EnterTime;
                    };

                    toastData.ClickStartTimesFunc = () =>
                    {
                        // The run count never decreases. With 2 wrong, 3 successful and _runTimes
                        // at 4, _runTimes rises to 5 and 5 is returned.
                        if ((curQuestion.WrongTimes + curQuestion.SuccessTimes) > _runTimes)
                        {
                            _runTimes = curQuestion.WrongTimes + curQuestion.SuccessTimes;
                        }
                        return _runTimes;
                    };

                    toastData.WrongTimesFunc = () =>
                    {
                        return curQuestion.WrongTimes;
                    };
                }

                Facade.SendNotification("EVT_PYTHON_SOFT_CLASSVIEW_INITED");
            }
            catch (Exception e)
            {
                // Any failure during setup is logged and swallowed, so
                // EVT_PYTHON_SOFT_CLASSVIEW_INITED is not sent in that case.
                Debug.LogErrorFormat("python soft initClassView e {0} with stack {1}", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// 初始化IDE
        /// </summary>
        /// <param name="args">运行参数列表</param>
        protected override void InitIde(object[] args)
        {
            // The exit action defaults to BackFromQuestion. Editing homework takes priority over
            // free creation.
            this._lastExitAction = ScratchViewController.ScratchExitAction.BackFromQuestion;
            if (_isEditHomework)
            {
                this._lastExitAction = ScratchViewController.ScratchExitAction.BackFromViewHomework;
            }
            else if (_pythonComminInfo.isFreeCreation)
            {
                this._lastExitAction = ScratchViewController.ScratchExitAction.BackFromFreeCreation;
            }
        }

        protected override void InitTaskTargetPopup()
        {
        }

        public async void OnPromptWindowsShown(WindowPrompt window, bool visible)
        {
            // The mask follows the prompt's visibility. On show, the window is hidden while web
            // view capture begins and is shown again once it completes.
            _mask.visible = visible;
            if (visible)
            {
                window.WindowView.visible = false;
                await UIUtil.BeginCaptureWebView(window);
                window.WindowView.visible = true;
            }
            else
            {
                UIUtil.EndCaptureWebView(window);
            }
        }

        #endregion
        protected override async void ShowSceneMenuAsync()
        {
            // Refused if the IDE is not ready, for a student in a live course, while closing, or
            // while parentGuide is visible.
            if (!CheckIdeIsReady(true))
                return;
            if (_appProxy.isInLiveCourse && _appProxy.isStudent)
            {
                Facade.ShowHint("直播课中无法选关");
                return;
            }
            if (_closing) return;
            if (parentGuide != null && parentGuide.visible) return;

            // 软编要求：知识树暂停时，IM也要关闭
            Facade.SendNotification("CLOSE_IM_VIEW");

            _courseProxy.LearningProxy.TrackClassNodeListShowProperties();
            _courseProxy.LearningProxy.TrackClassNodeListClickEvent();
            // Any cached builder is marked as a run-type error and the run stops before the scene
            // picker opens, so this happens even if no scene is chosen.
            var builder = QueryCachedCommitAnswerParamBuilder(false);
            builder?.SetIsRight(AnswerBuildParam.Builder.RunTypeError);
            StopRun(false);

            int sceneId = await Facade.ShowWindowAsync("PopupScratchJumpScene.Main");

            // Only a positive scene id triggers a jump. Zero or less leaves the IDE open, with the
            // run already stopped.
            if (sceneId > 0)
            {
                Jump2Scene(sceneId);
            }
        }
        private async void Jump2Scene(int sceneId)
        {
            // The target scene id is stored before QuitIDE runs with BackFromQuestion.
            this._nextSceneId = sceneId;
            await QuitIDE(ScratchViewController.ScratchExitAction.BackFromQuestion);
        }

        private void OnClickResize()
        {
        }
    }
}

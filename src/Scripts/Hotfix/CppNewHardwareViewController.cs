/*
 * Drives the C++ hardware coding screen, in which embedded browsers host the editor and an
 * optional H5 view, and the student's code reaches a connected board by one of three paths. One
 * board type gets an online compile-and-transfer task chain. hardwareMode 1 enters realtime mode
 * and runs the code in the page. Every other case converts C++ to Python through JavaScript
 * callbacks, downloads the Python files and starts them. Board output is buffered by
 * ReceiveHandler, split at ">>>" every frame in Update, turned into terminal messages and
 * committed through HandleHardwareResult, while a one-second tick tracks connection and the
 * post-download countdown. OnRegister waits for the browsers, and CMD_IDE_READY then registers the
 * JS functions and checks the board; mobile QR experience, virtual-car simulation and AirTest
 * hooks share the same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BestHTTP;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CppNew;
using LitJson;
using MecanumWheelCar;
using Newtonsoft.Json;
using PureMVC.Interfaces;
using Scripts.Application;
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using ZenFulcrum.EmbeddedBrowser;
using Debug = UnityEngine.Debug;
using static Dravilix.Morton3D.Player.EventBuilder;
using Scripts.Hotfix.Hardware;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix {
    /// <summary>
    /// Builds on CppNewCodeViewController, which supplies the browsers, terminal,
    /// frontCode/endCode/studentCodeRetract, saving and answer commit. This subclass adds board
    /// connection, the download and run paths, and translation of board errors.
    /// </summary>
    public class CppNewHardwareViewController : CppNewCodeViewController {

        private const string TAG = "CppNewHardwareViewController";

        /// <summary>
        /// Created in OnRegister and disposed in OnRemove. UpdateOneSecond ticks it, and it reports
        /// connection changes through OnConnectStateChanged.
        /// </summary>
        private NewHardwareConnectWidget _connectWidget;
        /// <summary>
        /// Looked up once in Init. It must exist before OnRegister, which hands it to the connect
        /// widget.
        /// </summary>
        private GComponent mhardwareWidget;
        /// <summary>
        /// Set from args[0] in OnRegister; HardwareCommonInfo reads and writes this same field.
        /// </summary>
        private CPPNewHardwareCommonInfo _codeCommonInfo;
        /// <summary>
        /// Set to true when CheckBoard finishes and cleared on register and remove. It blocks
        /// repeated board checks and keeps connect/disconnect reports from firing before the first
        /// check.
        /// </summary>
        private bool _hardwareInited = false;
        /// <summary>
        /// Collects Time.deltaTime each frame so that Update can call UpdateOneSecond about once
        /// per second.
        /// </summary>
        private float _oneSecondTimer = 0;
        //固件传过来的错误提示
        private List<OutputInfo> _runOutputInfo = new List<OutputInfo>();
        //true代表下载固件成功，倒计时结束后判断机器人报错情况
        bool _downloadSuccess = false;
        /// <summary>
        /// Set by a decoded board error or a runtime error event. While true, the post-download
        /// countdown in UpdateOneSecond stops, so no Right result is committed.
        /// </summary>
        private bool _receivedBoardError = false;
        /// <summary>
        /// Seconds counted after a successful download. Above 5 it enables the complete button, and
        /// at exactly 6 it commits a Right result once.
        /// </summary>
        private int _downloadSuccessTimer = 0;
        /// <summary>
        /// Seconds the virtual car UI has been shown. After more than 5 ticks the complete button
        /// is enabled.
        /// </summary>
        int runVirtualTimer = 0;
        /// <summary>
        /// True while TryShowVirtualUI waits for the code check, so repeated clicks from the page
        /// don't open a second check.
        /// </summary>
        bool isCheckingRegex = false;
        /// <summary>
        /// Compile, download, init, transfer and reset chain for the online-compile board. A new
        /// one is built per run, and it is stopped on remove, on a compile-error notification, by
        /// the runtime error popup and by the cancel button.
        /// </summary>
        CannelTaskQuene onlineCompileTaskQuene = null;
        /// <summary>
        /// Holds the single run task started after a successful transfer. It is stopped before a
        /// new run and on remove.
        /// </summary>
        CannelTaskQuene cppRunTaskQuene = null;
        /// <summary>
        /// Raw text from the board, appended by ReceiveHandler and consumed by OnMicroPythonError
        /// up to the last "&gt;&gt;&gt;". Both access it under lock(this).
        /// </summary>
        string receiveMsg = "";

        /// <summary>
        /// The assemble methods set these three counts as newline count plus one of the front code,
        /// the student code and the end code. preLineCount and codeLineCount go to the online
        /// compile task so that it can map lines back to the student's code.
        /// </summary>
        int preLineCount = 0;//用户代码前插入代码
        int codeLineCount = 0;//学生代码
        int rearLineCount = 0;//用户代码后插入代码
        //虚拟仿真关卡列表的url
        string sceneConfigUrl = "https://img.courseware.example/configure/hardware/sceneConfig.json";
        //kv: 关卡ID--关卡首页关卡配置信息,设备在线运行的时候，才能有仿真按钮
        Dictionary<int, string> virtualQuestionDic = new Dictionary<int, string>();
        //ideReady状态, ide loadFinish完成时为true
        bool isIDEReady = false;
        /// <summary>
        /// Together with isIDEReady, this lets whichever of LoadCarConfig and OnIDEReady finishes
        /// last show the simulation button, and only once.
        /// </summary>
        bool isVirtualBtnShowed = false;
        // 非下载模式下，硬件名称 和 版本展示用
        string hardwareName = "";
        /// <summary>
        /// hardwareName and this value are filled in ShowVirtualBtn and sent with the simulation
        /// tracking events in TryShowVirtualUI.
        /// </summary>
        string hardwareVersion = "";
        /// <summary>
        /// Exposes the inherited _classViewCom component.
        /// </summary>
        public FairyGUI.GComponent ClassView => _classViewCom;
        protected override bool isRunFoldScratchViewAndTerminal => true;
        /// <summary>
        /// Shared slot for one C++ to Python conversion. CppToPython resets it, the JS callbacks
        /// SetConvertResult and SetConvertError fill it, and callers read errorCode and result
        /// after awaiting CppToPython.
        /// </summary>
        CppNewHardwareViewController.ConvertResult _cppToPythonConvertResult = new ConvertResult();
        /// <summary>
        /// Root for cached Python files. GetCacheDirectoryPath builds per-class or free-creation
        /// folders below it; AirTest reads .py files from there, and RunCode sends the "prefile"
        /// subfolder to the board.
        /// </summary>
        string CachePath = UnityEngine.Application.persistentDataPath + "/python/cache";

        public CPPNewHardwareCommonInfo HardwareCommonInfo {
            get => _codeCommonInfo;
            set => _codeCommonInfo = value;
        }

        /// <summary>
        /// Collects the translated board errors of one batch in OnMicroPythonError. That batch is
        /// committed and shown, then the text is cleared; RunCode also clears it at each run.
        /// </summary>
        private string _boardErrorStr = "";
        /// <summary>
        /// Last assembled code. TryShowVirtualUI passes it to the virtual car window, MobileScan
        /// overwrites it, and OnRemove clears it.
        /// </summary>
        string currentCode = null;
        /// <summary>
        /// These three mobile strings are filled by InitGrammarConfig and used only by
        /// AssembleCodesMobile for the QR experience.
        /// </summary>
        public string frontCodeMobile = string.Empty;// 前插代码
        public string endCodeMobile = string.Empty;// 后插代码
        public string studentCodeRetractMobile = string.Empty; //学生代码 后退量

        /// <summary>
        /// Computed once in Init from ControlBoardResetPython. CopyPrefilesToBoard sends it as file
        /// "init_ones" when RunCode sees one particular board type.
        /// </summary>
        string ControlBoardResetBase64String;
        byte[] ControlBoardResetBytes;
        /// <summary>
        /// Set when the virtual car window opens and cleared in SetStopState. While set, JS
        /// SetError messages go to the car plugin instead of the terminal.
        /// </summary>
        bool _isVirtualRunning = false;
        /// <summary>
        /// Latched key states. UpdateKeyStatus sets an entry to 1 whenever the key is held, and
        /// only UpdateKeyStatusToWeb puts it back to 0 after sending, so a press between two sends
        /// is still delivered once.
        /// </summary>
        Dictionary<string, int> _keyIsDown = new Dictionary<string, int> {
            { "up", 0 },
            { "down", 0 },
            { "left", 0 },
            { "right", 0 },
            { "space", 0 },
        };

        /// <summary>
        /// Python script kept as text. Init encodes it as UTF-8 and base64, and it is written to
        /// the board as init_ones ahead of the other prefiles for the matching board type.
        /// </summary>
        const string ControlBoardResetPython = @"import protocol as p
import time
import machine
from machine import Pin, SPI
import st7789
import hal
machine.freq(240000000)
spi = SPI(2, baudrate=31250000, polarity=0, phase=0, sck=Pin(hal.gpio_map['tft_sck']), mosi=Pin(hal.gpio_map['tft_mosi']), miso=Pin(hal.gpio_map['tft_miso']))
tft = st7789.ST7789(spi, 128, 160, reset=Pin(hal.gpio_map['tft_rest'], Pin.OUT), cs=Pin(hal.gpio_map['tft_cs'], Pin.OUT), dc=Pin(hal.gpio_map['tft_dc'], Pin.OUT), backlight=Pin(hal.gpio_map['tft_bgl'], Pin.OUT), rotation=1)
tft.inversion_mode(False)
tft.init()
tft.fill(st7789.BLACK)
rev_len = p.uart_write(0x0f, bytearray([1]))
if rev_len != 1:
    time.sleep_ms(20)
    rev_len = p.uart_write(0x0f, bytearray([1]))
";

        /// <summary>
        /// The as-cast leaves _codeCommonMediator null when the mediator does not implement
        /// ICodeIdeMediator.
        /// </summary>
        public CppNewHardwareViewController(GComponent view, VeryMediator mediator) : base(view, mediator) {
            _codeCommonMediator = mediator as ICodeIdeMediator;
        }

        /// <summary>
        /// Init runs after the base setup. It finds the hardware widget and precomputes the reset
        /// script, and OnRegister and later downloads depend on both.
        /// </summary>
        public override void OnCreate() {
            base.OnCreate();
            Init();

        }

        /// <summary>
        /// Installs AirTest delegates on a PocoCustomListener if one exists in the scene; without
        /// one nothing is hooked.
        /// </summary>
        protected override void InitAirTestDelegate() {
            PocoCustomListener plistener = UnityEngine.Object.FindObjectOfType<PocoCustomListener>();
            if (plistener == null) {
                return;
            }
            // Text typed by AirTest goes into the editor unless the custom keyboard handles input.
            plistener.SetTextDelegate = (txt) => {
                if (!_commonQuickInput.useDiyKeyboard)
                    SetEditorString(txt);
            };

			//获取网页元素
            plistener.GetDomInfoDelegate = async (xPath, browserName, iframe) => {
                // The XPath is base64-encoded and wrapped in double quotes so that it passes as
                // one JS string argument to GetDomInfo. The reply is base64 and is decoded on
                // return.
                xPath = Base64Decoder.Base64Encode(xPath);
                xPath = "\"" + xPath + "\"";
                string domInfo = string.Empty;
                bool received = false;
                int waitTime = 0;
                EmbeddedBrowser targetBrowser = null;

                // Any other browserName leaves targetBrowser null. The ?. call then does nothing,
                // and the wait below runs its full 3 seconds before an empty result is decoded.
                switch (browserName) {
                    case "ide":
                        targetBrowser = _ideBrowser;
                        break;
                    case "popupH5":
                        targetBrowser = _webH5Browser;
                        break;
                }

                // Clearing first stops an iframe reply meant for an earlier request from filling
                // this one. With iframe 1 the answer comes through this delegate, and on desktop
                // it is URL-unescaped first.
                setIframeDomInfoDelegate = null;
                if (iframe == 1) {
                    setIframeDomInfoDelegate = (data) => {
                        if (!UnityEngine.Application.isMobilePlatform) {
                            data = Uri.UnescapeDataString(data);
                        }

                        domInfo = data;
                        received = true;
                    };
                }

                // With iframe 0 the answer comes straight from the evaluate callback. With iframe
                // 1 this callback is ignored and the delegate above supplies the data.
                targetBrowser?.EvaluateJavaScript($"GetDomInfo({xPath},{iframe})", (data) => {
                    if (iframe == 0) {
                        domInfo = data;
                        received = true;
                    }
                });

                // Polls every 200 ms, so at most 15 checks (15 × 200 = 3000 ms) before giving up.
                while (!received && waitTime < 3000) {
                    waitTime += 200;
                    await FSTask.Delay(200);
                }

                if (waitTime >= 3000) {
                    UnityEngine.Debug.Log("AirTest GetDomInfo time out");
                }
                return Base64Decoder.Decode(domInfo);
            };

            // Converts the whole editor text to Python. If conversion fails, pyCodes stays empty
            // but is still assembled. The reply is a JSON array: main.py first, then every .py
            // under the cache folder, searched recursively, each with base64 content.
            plistener.GetCodeDelegate = async () => {
                var cppCodes = await GetEditorString();
                await CppToPython(cppCodes);
                UnityEngine.Debug.Log(TAG + $" convert result: errCode:{_cppToPythonConvertResult.errorCode}, result:{_cppToPythonConvertResult.result}");
                var pyCodes = string.Empty;
                switch (_cppToPythonConvertResult.errorCode) {
                    case 0:
                    pyCodes = _cppToPythonConvertResult.result;
                    break;
                }

                JsonData codesJson = new JsonData();
                codesJson.SetJsonType(JsonType.Array);

                pyCodes = AssembleCodes(pyCodes);
                JsonData mainFile = new JsonData();
                mainFile["name"] = "main.py";
                mainFile["content"] = Base64Decoder.Base64Encode(pyCodes);
                codesJson.Add(mainFile);

                // If the cache folder does not exist, the array holds only main.py.
                var directoryPath = GetCacheDirectoryPath();
                if (Directory.Exists(directoryPath)) {
                    var files = Directory.GetFiles(directoryPath, "*.py", SearchOption.AllDirectories);
                    foreach (var file in files) {
                        JsonData oneFile = new JsonData();
                        var fileName = Path.GetFileName(file);
                        oneFile["name"] = fileName;
                        var code = File.ReadAllText(file);
                        oneFile["content"] = Base64Decoder.Base64Encode(code);
                        codesJson.Add(oneFile);
                    }
                }

                return codesJson.ToJson();
            };
			//为之前用的p1代码，代码块开启ptoSUseCCMode两个参数
			//因为p1只有一个book，code_book_text代表教员代码，code_student_text代表学生代码
			//所有这里要根据_codeBlockStatus.ptoSUseCCMode是否开启要区分
            plistener.GetBookCodeDelegate = async () => {
                // Reads code block 0 and converts it, asking for combination only when
                // ptoSUseCCMode is off. Any conversion error code other than 0 returns a fixed
                // failure message instead of code.
                var cppCodes = await GetEditorString( 0);
                await CppToPython(cppCodes, 0, !_codeCommonInfo.ptoSUseCCMode);
                UnityEngine.Debug.Log(TAG + $" convert result: errCode:{_cppToPythonConvertResult.errorCode}, result:{_cppToPythonConvertResult.result}");
                var pyCodes = string.Empty;
                switch (_cppToPythonConvertResult.errorCode) {
                    case 0:
                    pyCodes = _cppToPythonConvertResult.result;
                    break;
                    default:
                    return "代码转换失败";
                }

                // In hardwareMode 1 the front and end code always surround the result. Without
                // ptoSUseCCMode the student part is first reindented by RebuidRetractCode under
                // studentCodeRetract.
                if (_codeCommonInfo.hardwareMode == 1) {
                    pyCodes = _codeCommonInfo.ptoSUseCCMode ? frontCode + pyCodes + endCode : frontCode + studentCodeRetract + RebuidRetractCode(pyCodes) + endCode;
                } else {
                    pyCodes = _codeCommonInfo.ptoSUseCCMode ? pyCodes : (studentCodeRetract + RebuidRetractCode(pyCodes));
                }

                pyCodes = AssembleCodes(pyCodes);
                return pyCodes;
            };

            plistener.GetStudentCodeDelegate = async () => {

                // With ptoSUseCCMode the student code sits in block 1, otherwise in block 0. Only
                // the student part is wrapped; no front or end code is added here.
                var cppCodes = await GetEditorString(_codeCommonInfo.ptoSUseCCMode ? 1 : 0);//硬件代码块1是学生代码（PTOS 展示）
                await CppToPython(cppCodes, _codeCommonInfo.ptoSUseCCMode ? 1 : 0, false);
                UnityEngine.Debug.Log(TAG + $" convert result: errCode:{_cppToPythonConvertResult.errorCode}, result:{_cppToPythonConvertResult.result}");
                var pyCodes = string.Empty;
                switch (_cppToPythonConvertResult.errorCode) {
                    case 0:
                    pyCodes = _cppToPythonConvertResult.result;
                    break;
                    default:
                    return "代码转换失败";
                }

                pyCodes = _codeCommonInfo.ptoSUseCCMode ? pyCodes : (studentCodeRetract + RebuidRetractCode(pyCodes));
                pyCodes = AssembleCodes(pyCodes);
                return pyCodes;
            };

            // Removing the destroyed handler before adding it keeps a single subscription to that
            // event even if this setup runs again.
            var airtestEntry = UnityEngine.Object.FindObjectOfType<AirTestEntry>();
            if (airtestEntry != null) {
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserCreated += airtestEntry.OnAnyBrowserCreated;
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserDestroyed -= airtestEntry.OnAnyBrowserDestroyed;
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserDestroyed += airtestEntry.OnAnyBrowserDestroyed;
            }
        }

        /// <summary>
        /// Resets the download state, then waits for the IDE browser, and for the H5 browser when
        /// supported. It stops if OnRemove ran during the wait. Any exception hides the browser and
        /// quits the IDE: at once when the app is not in the IDE or loading failed, otherwise after
        /// the user confirms a message box.
        /// </summary>
        public override async void OnRegister(object[] args) {
            _isRemoved = false;
            // args[0] must be a CPPNewHardwareCommonInfo. Any other value makes the field null,
            // and the HardwareCommonInfo reads that follow then fail.
            _codeCommonInfo = args[0] as CPPNewHardwareCommonInfo;
            _commonQuickInput.inputCalback = InputCallback;
            base.OnRegister(args);
            _hardwareInited = false;
            _downloadSuccess = false;
            _downloadSuccessTimer = 0;
            try {
                await FSTask.When(() => _ideBrowser != null);
                if (_isRemoved) {
                    return;
                }
                if (HardwareCommonInfo.isSupportH5) {
                    await FSTask.When(() => _webH5Browser != null);
                }
				//初始化下载按钮为灰
                DownloadButtonEnabled = false;
                // The widget gets the required board type and minimum version and calls
                // OnConnectStateChanged on connection changes; downloadMode follows codeRunMode.
                _connectWidget = new NewHardwareConnectWidget(this, mhardwareWidget, HardwareCommonInfo.controlBoardType, HardwareCommonInfo.minVersion,
                    OnConnectStateChanged, hasExtension: true, downloadMode: HardwareCommonInfo.codeRunMode == PythonCodeRunMode.DOWNLOAD);
                //运行模式，默认下载
                SetDownloadMode(HardwareCommonInfo.codeRunMode == PythonCodeRunMode.DOWNLOAD);
                // Homework, free creation and AirTest start with the complete button active.
                // Otherwise it stays grey until a run or the post-download countdown enables it.
                CompleteButtonEnabled = _codeCommonInfo.isHomework;
                if (_isFreeCreation || AppDefines.IsAirTest)
                    CompleteButtonEnabled = true;
                //作品界面没有提交按钮，作业界面没有下载模式
                if (!_codeCommonInfo.isHomework) {
                    // Outside homework the commit button switches to style 1, its click goes to
                    // OnClickBtnComplete, and the title bar uses the creation layout.
                    CppNewCodeCommonTerminal.SetCommitBtnStyle(1);
                    ((CppNewCodeCommonTerminal as CppNewCodeHardwareCommonTerminal))?.SetClickComplete(OnClickBtnComplete);
                    ((CppNewCodeCommonTerminal as CppNewCodeHardwareCommonTerminal))?.SetCodeTitleBarMode(CodeConfigPanelType.CreateWork);
                }
				//仿真图标展示处理
                isIDEReady = false;
                // Both flags are reset before LoadCarConfig starts. That method is async void and
                // not awaited, so its request runs alongside the rest of registration.
                isVirtualBtnShowed = false;
                LoadCarConfig();
                // AiDog face input
                if (_codeCommonInfo.needFaceInput) {
                    _appProxy.RequestFaceRecordData(_appProxy.UserId);
                }

                SetMobileScan(_codeCommonInfo.needPhoneVisit);

                // init browser
                if (HardwareCommonInfo.isSupportH5) {
                    _webH5Browser?.EvaluateJavaScript("window.ToggleHardwareH5('true')");
                }
            } catch (Exception e) {
                Debug.LogError("CppNewHardwareViewControllermessage" + e.Message + e.StackTrace);
                SetBrowserShowAlpha(false);
                // Unless already in the IDE state without an IDE load error, the quit notification
                // is sent without a dialog.
                if (_appProxy.Status != AppStatus.InIDE || e.Message == "IDE_LOAD_EXCEPTION") {
                    Facade.SendNotification("IDE_QUIT_FROM_ERR");
                    Debug.LogError("onregister IDE退出 完成 -- 非IDE状态，不弹提示框");
                    return;
                }
                var ret = await UIModule.MsgBox(title: "提示", desc: "加载数据出现错误，请重新进入课程", type: MsgBoxType.OneBtn, okbtnname: "ideLoadErr");
                if (_isRemoved) {
                    return;
                }
                if (ret == 0) {
                    Facade.SendNotification("IDE_QUIT_FROM_ERR");
                    Debug.LogError(" onregister IDE退出 完成 ");
                }
            }
        }

        /// <summary>
        /// Marks the controller removed before anything else, so that awaits still pending in
        /// OnRegister return early. It then stops both task queues, disposes the widget, restores
        /// the commit button and clears the cached and mobile code.
        /// </summary>
        public override async void OnRemove() {
            _isRemoved = true;
            base.OnRemove();
            _isCheckingBoard = false;
            _hardwareInited = false;
            if (cppRunTaskQuene != null) {
                cppRunTaskQuene.Stop();
                cppRunTaskQuene = null;
            }

            if (onlineCompileTaskQuene != null) {
                onlineCompileTaskQuene.Stop();
                onlineCompileTaskQuene = null;
            }

            _connectWidget?.Dispose();

            CppNewCodeCommonTerminal.SetCommitBtnStyle(0);
            CppNewCodeCommonTerminal.SetCommitBtnGray(false);
            currentCode = null;
            frontCodeMobile = string.Empty;
            endCodeMobile = string.Empty;
            studentCodeRetractMobile = string.Empty;
            (CppNewCodeCommonTerminal as CppNewCodeHardwareCommonTerminal)?.ResetMinTaskWidth();
        }

        bool _isRemoved = false;
        bool _isCheckingBoard = false;
        /// <summary>
        /// Both OnIDEReady and the CMD_IDE_READY handler call this, so the flags turn the second
        /// call into a no-op. When a board is connected: a wrong board name, or a version below
        /// minVersion, raises BoardNotMatch (true for the name, false for the version); otherwise
        /// the board is interrupted. The download button then follows the connection state.
        /// </summary>
        async FSTask CheckBoard() {
            if (_hardwareInited || _isCheckingBoard) {
                Debug.LogFormat("hwlog--- call check board when has already inited");
                return;
            }
            _isCheckingBoard = true;
            HardwareManager.Instance.ResetReceiveHandler();
            if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected) {
                if (HardwareManager.Instance.BoardName != HardwareCommonInfo.controlBoardType) {
                    await HardwareManager.Instance.BoardNotMatch(HardwareCommonInfo.controlBoardType, true);
                } else if (!HardwareManager.Instance.CheckBoardVersion(HardwareCommonInfo.minVersion)) {
                    await HardwareManager.Instance.BoardNotMatch(HardwareCommonInfo.controlBoardType, false);
                } else {
                    await HardwareManager.Instance.Interrupt(true);
                }
            }
            _courseProxy?.LearningProxy?.ReportHardwareInfo("enterIDE", "cppDownload",
                HardwareManager.Instance.GetBoardShowName(HardwareCommonInfo.controlBoardType), 0L, null);
			//进来先设置为灰
            DownloadButtonEnabled = HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected;
            _hardwareInited = true;
            _isCheckingBoard = false;
        }

        /// <summary>
        /// Ignores replies when no conversion is pending, for example one arriving after
        /// CppToPython has timed out and cleared isConverting. A decoded result sets code 0; a
        /// decoding failure sets 101.
        /// </summary>
        void SetConvertResult(string resultBase64) {
            if (!_cppToPythonConvertResult.isConverting) {
                UnityEngine.Debug.LogWarning("CppNewHardwareViewController-SetConvertResult stale callback ignored");
                return;
            }
            try {
                UnityEngine.Debug.Log("CppNewHardwareViewController-SetConvertResult " + resultBase64);
                var result = Base64Decoder.Decode(resultBase64);
                _cppToPythonConvertResult.isConverting = false;
                _cppToPythonConvertResult.errorCode = ConvertResult.Error_0;
                _cppToPythonConvertResult.result = result;
            } catch (Exception ex) {
                UnityEngine.Debug.LogError("CppNewHardwareViewController-SetConvertResult exception " + ex);
                _cppToPythonConvertResult.isConverting = false;
                _cppToPythonConvertResult.errorCode = ConvertResult.Error_101;
            }
        }

        /// <summary>
        /// Unlike SetConvertResult this does not check isConverting. The decoded compiler message
        /// is stored with code 1; a decoding failure sets 102.
        /// </summary>
        void SetConvertError(string errorBase64) {
            UnityEngine.Debug.Log("CppNewHardwareViewController-SetConvertError " + errorBase64);
            try {
                string r = Base64Decoder.Decode(errorBase64);
                UnityEngine.Debug.Log("CppNewHardwareViewController-SetConvertError " + r);
                _cppToPythonConvertResult.isConverting = false;
                _cppToPythonConvertResult.errorCode = ConvertResult.Error_1;
                _cppToPythonConvertResult.result = r;
            } catch (Exception ex) {
                UnityEngine.Debug.LogError("CppNewHardwareViewController-SetConvertError exception " + ex);
                _cppToPythonConvertResult.isConverting = false;
                _cppToPythonConvertResult.errorCode = ConvertResult.Error_102;
            }
        }
        /// <summary>
        /// Incremented by each CppToPython call. An acknowledgment from an older call cannot mark a
        /// newer call as received, and the second wait loop ends as soon as a newer call has
        /// started.
        /// </summary>
        int _cppConvertVersion = 0;

        public void TriggerVirtualBrowser(bool trigger) {
        }


        /// <summary>
        /// Called on CMD_IDE_READY. It binds JS function names to the conversion callbacks, the
        /// virtual-run request, car messages and error reports. The H5 browser gets only SetError
        /// and the AI bridge. A null IDE browser logs and registers nothing.
        /// </summary>
        public void RegisterWebFunctions() {
            if (_ideBrowser == null) {
                UnityEngine.Debug.LogError("CppNewHardwareViewController-RegisterWebFunctions idebrowser is null");
                return;
            }
            _ideBrowser.RegisterFunction("window.SetConvertResult", resultJson => {
                SetConvertResult((string)resultJson[0]);
            });
            _ideBrowser.RegisterFunction("window.SetConvertError", resultJson => {
                SetConvertError((string)resultJson[0]);
            });
            _ideBrowser.RegisterFunction("MiniCarVirtualRun", result => {
                TryShowVirtualUI();
            });
            _ideBrowser.RegisterFunction("window.callMecanumCarUnity", args => {
                Debug.LogFormat("hwlog--- virtual callMecanumCarUnity set {0}", args.AsJSON);
                MecanumPluginManager.Instance?.ReceiveCPPMsg((string)args[0]);
            });
            // While the virtual car runs, script errors go to the car plugin; otherwise they go to
            // the terminal and the error box as JS engine output.
            _ideBrowser.RegisterFunction("window.SetError", args => {
                Debug.LogFormat("hwlog--- virtual SetError set {0}", args.AsJSON);
                if (_isVirtualRunning) {
                    MecanumPluginManager.Instance?.ReceiveErrorMsg((string)args[0]);
                } else {
                    CombineErrorToTerminalAndErrorBox(CppCodeMessageType.JSEngineOutput, (string)args[0], true, false, null, true);
                }

            });
            InitBrowserAI(_ideBrowser);

            if (HardwareCommonInfo.isSupportH5) {
                _webH5Browser?.RegisterFunction("window.SetError", args => {
                    Debug.LogFormat("hwlog--- h5 SetError set {0}", args.AsJSON);
                    CombineErrorToTerminalAndErrorBox(CppCodeMessageType.JSEngineOutput, (string)args[0], true, false, null, true);
                });
                InitBrowserAI(_webH5Browser);
            }
        }

        /// <summary>
        /// Handles the same car and error paths as the registered functions, but from a path plus
        /// an argument dictionary whose payload sits under "param1". A missing param1 is ignored.
        /// </summary>
        void OnVirtualBrowserMessageReceived(string path, Dictionary<string, string> args) {
            UnityEngine.Debug.Log($"CppNewHardwareViewController-OnVirtualBrowserMessageReceived {path}");
            if (path == "window.callMecanumCarUnity") {
                Debug.LogFormat("hwlog--- virtual callMecanumCarUnity return {0}", args.ToJsonString());
                if (args.TryGetValue("param1", out var param)) {
                    MecanumPluginManager.Instance?.ReceiveCPPMsg(param);
                }
            } else if (path == "window.SetError") {
                Debug.LogFormat("hwlog--- virtual SetError return {0}", args.ToJsonString());
                if (args.TryGetValue("param1", out var errorMsg)) {
                    if (_isVirtualRunning) {
                        MecanumPluginManager.Instance?.ReceiveErrorMsg(errorMsg);
                    } else {
                        CombineErrorToTerminalAndErrorBox(CppCodeMessageType.JSEngineOutput, errorMsg, true, false, null, true);
                    }

                }
            }
        }

        /// <summary>
        /// Dictionary-based counterpart of RegisterWebFunctions for the IDE browser, with the
        /// payload under "param1". A conversion reply without param1 is dropped, so CppToPython
        /// then waits until it times out.
        /// </summary>
        void OnBrowserMessageReceived(string path, Dictionary<string, string> args) {
            UnityEngine.Debug.Log($"CppNewHardwareViewController-OnBrowserMessageReceived {path}");
            if (path == "window.SetConvertResult") {
                if (args.TryGetValue("param1", out var param)) {
                    SetConvertResult(param);
                }
            } else if (path == "window.SetConvertError") {
                if (args.TryGetValue("param1", out var param)) {
                    SetConvertError(param);
                }
            } else if (path == "window.MiniCarVirtualRun") {
                TryShowVirtualUI();
            } else if (path == "window.callMecanumCarUnity") {
                Debug.LogFormat("hwlog--- virtual callMecanumCarUnity return {0}", args.ToJsonString());
                if (args.TryGetValue("param1", out var param)) {
                    MecanumPluginManager.Instance?.ReceiveCPPMsg(param);
                }
            } else if (path == "window.SetError") {
                Debug.LogFormat("hwlog--- virtual SetError return {0}", args.ToJsonString());
                if (args.TryGetValue("param1", out var errorMsg)) {
                    if (_isVirtualRunning) {
                        MecanumPluginManager.Instance?.ReceiveErrorMsg(errorMsg);
                    } else {
                        CombineErrorToTerminalAndErrorBox(CppCodeMessageType.JSEngineOutput, errorMsg, true, false, null, true);
                    }
                }
            }
        }

        /// <summary>
        /// The reset script is encoded once here, so every later download reuses the same bytes and
        /// base64 string.
        /// </summary>
        void Init() {
            mhardwareWidget = _rootView.GetChild("hardwareWidget").asCom;
            ControlBoardResetBytes = System.Text.Encoding.UTF8.GetBytes(ControlBoardResetPython);
            ControlBoardResetBase64String = Convert.ToBase64String(ControlBoardResetBytes);
        }
        /// <summary>
        /// Extends the base list with the compile-error, IDE-ready and download-success
        /// notifications handled below.
        /// </summary>
        public override string[] ListNotificationInterests() {
            List<string> list = new List<string>();
            list.AddRange(notificationInterests);
            list.Add("EVT_ONLINE_COMPILE_SHOW_ERROR");
            list.Add("CMD_IDE_READY");
            list.Add("NOTIFY_HARDWARE_DOWNLOAD_SUCCESS");
            return list.ToArray();
        }


        /// <summary>
        /// The base handler runs first, then the hardware-specific cases.
        /// </summary>
        public override void HandleNotification(INotification notification) {
            base.HandleNotification(notification);
            switch (notification.Name) {
                case "EVT_ONLINE_COMPILE_SHOW_ERROR": {
                        var objs = notification.Body as object[];
                        Debug.Log("EVT_ONLINE_COMPILE_SHOW_ERROR Start");
                        // A compile error shown elsewhere stops the running compile chain.
                        onlineCompileTaskQuene?.Stop();
                    }
                    break;
                case "CMD_IDE_READY": {
                        OnIDEReady();
                        SetDownloadMode(HardwareCommonInfo.codeRunMode == PythonCodeRunMode.DOWNLOAD);
                        RegisterWebFunctions();
                        RefreshDownloadBtnGray();
                        // Not awaited. OnIDEReady has already started a check, so the guard flags
                        // make this call return at once.
                        CheckBoard();
                    }
                    break;
                case "NOTIFY_HARDWARE_DOWNLOAD_SUCCESS": {
                    HandleHardwareDownloadSuccess();
                }
                break;
                case "EVT_DOG_REFRESH_FACE_INPUT_STATE":
                    HandleRefreshFaceInputState((JsonData)notification.Body);
                    break;

            }
        }

        /// <summary>
        /// Pushes the state to the page only when it changes, so the once-a-second assignment in
        /// UpdateOneSecond doesn't call JS every second.
        /// </summary>
        public bool DownloadButtonEnabled {
            get { return enableDownloadCode; }
            set {
                var isUpdate = !(enableDownloadCode == value);
                enableDownloadCode = value;
                if (isUpdate) {
                    RefreshDownloadBtnGray();
                }
            }
        }

        bool enableDownloadCode = false;


        /// <summary>
        /// Unlike DownloadButtonEnabled, every assignment updates the terminal's commit button,
        /// even when the value is unchanged.
        /// </summary>
        public bool CompleteButtonEnabled {
            get { return enableCompleteButton; }
            set {
                enableCompleteButton = value;
                CppNewCodeCommonTerminal.SetCommitBtnGray(!enableCompleteButton);
            }
        }

        bool enableCompleteButton = false;

        /// <summary>
        /// Marks the IDE ready and tries the simulation button, which shows only if LoadCarConfig
        /// has already filled the question list, then checks the board.
        /// </summary>
        void OnIDEReady() {
            isIDEReady = true;
            ShowVirtualBtn();
            CheckBoard();
        }

        //开关联动：关卡配置增加配置项，首页配置增加配置项，
        // 页面逻辑：进入IDE时，加载questionId对应的配置，首页配置是否支持仿真判断是否支持，创作没有的关卡不请求，配置和主控配置都能生成仿真
        async void LoadCarConfig() {
            // Picks the testing or production config URL and fetches it. Each entry of "questions"
            // is stored as JSON under its questionId, and a later duplicate id overwrites an
            // earlier one. A null response leaves the list unchanged. If the IDE became ready
            // first, the button is shown from here.
            if (WebAPI.IsTesting) {
                sceneConfigUrl = "https://img-testing.courseware.example/configure/hardware/testing/sceneConfig.json";
            } else {
                sceneConfigUrl = "https://img.courseware.example/configure/hardware/sceneConfig.json";
            }
            var sceneConfig = await HttpRequest.Instance.SendRequest(sceneConfigUrl, null, "GET", true, "application/json", false, -1, MsgBoxType.TwoBtn, true);
            if (sceneConfig != null) {
                var data = JsonMapper.ToObject(sceneConfig);
                if (data != null && data.ContainsKey("questions")) {
                    var questions = data["questions"];
                    if (questions != null && questions.IsArray) {
                        virtualQuestionDic.Clear();
                        foreach (JsonData question in questions) {
                            // questionId
                            int questionId = question.ReadInt("questionId");
                            virtualQuestionDic[questionId] = question.ToJson();
                        }
                    }
                }
                if (isIDEReady && !isVirtualBtnShowed) {
                    ShowVirtualBtn();
                }
            }
        }

        /// <summary>
        /// Shows the simulation button only when the current question has a config entry, the
        /// device reports more than 2000 MB of system memory and the VirtualCar A/B test hits.
        /// Without a course proxy the question id is 0. The chosen config is handed to the car
        /// plugin before the page toggle.
        /// </summary>
        void ShowVirtualBtn() {
            var curQuestionId = _courseProxy != null ? _courseProxy.CurQuestion.id : 0;
            if (virtualQuestionDic.ContainsKey(curQuestionId) && SystemInfo.systemMemorySize > 2000 &&
                    _appProxy.IsAbTestHit(AppProxy.EABTestBatchType.VirtualCar)) {
                isVirtualBtnShowed = true;
                MecanumPluginManager.SetSceneConfig(virtualQuestionDic[curQuestionId]);
                CallIDEJsWithCallBack($"window.ToggleVirtualRun", "true");
                hardwareName = HardwareCommonInfo.controlBoardType;
                hardwareVersion = HardwareCommonInfo.version;
                var props = _appProxy.BuildCommonTrackProperties();
                props["project_version"] = "new";
                props["mode"] = "cppDownload";
                props["hardware_name"] = HardwareManager.Instance.GetTestOkName(hardwareName);
                props["hardware_version"] = string.IsNullOrEmpty(hardwareVersion) ? "" : hardwareVersion;
                SensorsAnalytics.SensorsDataAPI.Track("coding_morton_ide_simulationRunButton_show", props);
            }
        }

        /// <summary>
        /// Skips when a check is pending or the car UI is already open. A passing check stops a
        /// real run, resets the virtual timer and opens the car window with currentCode. A failing
        /// check prints the regex error and unfolds the terminal.
        /// </summary>
        void TryShowVirtualUI() {
            if (isCheckingRegex || _isVirtualCarUIShow) {
                return;
            }
            Log.Info("[MiniCar] TryShowVirtualUI");
            _commonQuickInput.CloseQuickInputView(false);
            isCheckingRegex = true;

            var props = _appProxy.BuildCommonTrackProperties();
            props["project_version"] = "new";
            props["mode"] = "cppDownload";
            props["hardware_name"] = HardwareManager.Instance.GetTestOkName(hardwareName);
            props["hardware_version"] = string.IsNullOrEmpty(hardwareVersion) ? "" : hardwareVersion;
            props["hardware_connection_status"] = HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected ? "connect" : "disconnect";
            props["connect_type"] = HardwareManager.Instance.ConnectType;
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_ide_simulationRunButton_click", props);
            CheckCodePassRegex((err) => {
                ClearConsole();
                isCheckingRegex = false;
                if (string.IsNullOrEmpty(err)) {
                    if (_isRunning) StopRun(false);
                    runVirtualTimer = 0;
                    _isVirtualRunning = true;
                    Facade.ShowWindowAsync("PopupVirtualCarUI.CppNewIDE", new object[] { currentCode }, false);
                } else {
                    CombineErrorToTerminalAndErrorBox(CppCodeMessageType.RegexBeforePlayError, err, false, false, null, true);
                    CppNewCodeCommonTerminal.FoldAndUnFoldTerminal(true);
                    Log.Error($"[MiniCar] check code regex fail err={err}");
                }
            });
        }

        /// <summary>
        /// Fills currentCode with the full assembled code, front and end code included, with
        /// leading newlines trimmed. The regex check, however, runs on the student code before
        /// front/end assembly. The callback gets the check result, where null or empty means the
        /// code passed.
        /// </summary>
        void CheckCodePassRegex(Action<string> CheckCallback) {
            GetCodes((code) => {
                code = string.IsNullOrEmpty(code) ? "" : code;
                if (_courseProxy.CurQuestion?.template is CPPNewQuestionTemplate codeQuestion) {
                    if (codeQuestion.needAutoTranslatePunctuation) {
                        code = code.ReplaceChineseSymbolCpp();
                    }
                }
                if (HardwareCommonInfo.ideType != PythonSoftIdeType.OJ) {
					//普通创作（MorTon/hardware/CodeEditorNew.vue）中getSourceCode增加前后插代码逻辑
                    code = HardwareCommonInfo.ptoSUseCCMode ? code : studentCodeRetract + RebuidRetractCode(code);
                }
				//在代码中拼接不可见的别的代码
                currentCode = AssembleCodesCpp(code);
                currentCode = currentCode.TrimStart('\n');
                var result = HardwareCommonInfo.CheckRegBeforePlay(code);
                CheckCallback?.Invoke(result);
            });
        }

        /// <summary>
        /// Returns while a save is in progress. Both run modes follow the same steps and differ
        /// only in messages. A non-homework work must first be enabled; homework edits go through
        /// the submit limits; homework needs a draft or a change and, if configured, one run first.
        /// The result is then committed as a Right snapshot and completed or published.
        /// </summary>
        protected async override void OnClickBtnComplete() {
            HotLog.LogTrack(TAG, $"OnClickBtnComplete _saving is :{_saving}");
            if (_saving)
                return;
            try{
                if (_codeCommonInfo.codeRunMode == PythonCodeRunMode.DOWNLOAD) {
                if (!CompleteButtonEnabled && !_codeCommonInfo.isHomework) {
                    Facade.ShowHint("请先下载代码到主控板");
                    return;
                }
                if (_isEditHomework) {
                    //是改作业时，先检查提交次数等限制
                    if (!await HandleViewHomeworkSubmit()) {
                        return;
                    }
                }
                else if (_codeCommonInfo.isHomework && !IsExamPaper()) {
                    bool isModify = await IsCodeOrFileChanged();
                    // 没有离线存档 && 没有修改过 --> 提示
                    if (string.IsNullOrEmpty(_codeCommonInfo.draftUrl) && !isModify) {
                        Facade.ShowHint("编辑过代码才能提交");
                        return;
                    }
                    // runClickTimes counts runs started by RunCode. The download branch also sets
                    // it to 1 before launching the forced run.
                    if (_codeCommonInfo.beforeCommitForceRun && runClickTimes < 1) {
                        await UIModule.MsgBox(title: "提示", desc: "下载一下看看项目效果吧~", type: MsgBoxType.OneBtn, okbtnname: "立即下载");
                        CodeCommonQuickInput.AddPythonQuickInputSensor("coding_morton_runCodeTip_show");
                        runClickTimes = 1;
                        Window_RunCodeClick();
                        return;
                    }
                }

                // Starts a fresh builder so that the snapshot commit does not reuse fields from an
                // earlier run's AutoSave commit.
                ClearCachedAnswerParamBuilder();
                var asb = QueryCachedCommitAnswerParamBuilder();
                asb.SetSaveType((int)Dravilix.Morton3D.Player.EventBuilder.SaveType.Snapshot);
                asb.SetCommitEventType(Dravilix.Morton3D.Player.EventBuilder.EventType.SnapShot);
                asb.SetIsRight((int)CommitResultType.Right);
                TryCommitCurrentQuestionAnswer(asb, true);
                if (!_isFreeCreation) {
                    base.OnClickBtnComplete();
                } else {
                    FreeCreationUpLoadAsync("PUBLISHED", true);
                }
            }
            else {
                if (!CompleteButtonEnabled && !_codeCommonInfo.isHomework) {
                    Facade.ShowHint("请先运行代码");
                    return;
                }
                if (_isEditHomework) {
                    //是改作业时，先检查提交次数等限制
                    if (!await HandleViewHomeworkSubmit()) {
                        return;
                    }
                }
                else if (_codeCommonInfo.isHomework && !IsExamPaper()) {
                    bool isModify = await IsCodeOrFileChanged();
                    // 没有离线存档 && 没有修改过 --> 提示
                    if (string.IsNullOrEmpty(_codeCommonInfo.draftUrl) && !isModify) {
                        Facade.ShowHint("编辑过代码才能提交");
                        return;
                    }
                    if (_codeCommonInfo.beforeCommitForceRun && runClickTimes < 1) {
                        await UIModule.MsgBox(title: "提示", desc: "运行一下看看项目效果吧~", type: MsgBoxType.OneBtn, okbtnname: "立即运行");
                        CodeCommonQuickInput.AddPythonQuickInputSensor("coding_morton_runCodeTip_show");
                        Window_RunCodeClick();
                        return;
                    }
                }
                ClearCachedAnswerParamBuilder();
                var asb = QueryCachedCommitAnswerParamBuilder();
                asb.SetSaveType((int)Dravilix.Morton3D.Player.EventBuilder.SaveType.Snapshot);
                asb.SetCommitEventType(Dravilix.Morton3D.Player.EventBuilder.EventType.SnapShot);
                asb.SetIsRight((int)CommitResultType.Right);
                TryCommitCurrentQuestionAnswer(asb, true);
                if (!_isFreeCreation) {
                    base.OnClickBtnComplete();
                } else {
                    FreeCreationUpLoadAsync("PUBLISHED", true);
                }
                }
            } catch ( Exception e ){
                        // Clearing _saving lets the button be pressed again after a failure.
                        _saving = false;
                        Debug.LogErrorFormat("CppNewHardwareViewControllerOnClickBtnComplete exception:{0}", e.ToString());
                    }
        }

        /// <summary>
        /// Reports a connect or disconnect only after the first board check and only when the state
        /// really differs from the button. The face-input button shows only while connected and
        /// only if the question needs face input.
        /// </summary>
        private void OnConnectStateChanged(bool isConnected, int missionHeight) {
            if (_hardwareInited && DownloadButtonEnabled != isConnected) {
                _courseProxy?.LearningProxy?.ReportHardwareInfo(isConnected ? "connect" : "disconnect", "cppDownload",
                    HardwareManager.Instance.GetBoardShowName(HardwareCommonInfo.controlBoardType), 0L, null);
            }
            DownloadButtonEnabled = isConnected;
            if (!isConnected) {
                _connectWidget?.SetFaceInputBtnVisible(false);
            } else {
                _connectWidget?.SetFaceInputBtnVisible(_codeCommonInfo.needFaceInput);
            }
        }

        /// <summary>
        /// Each frame: the one-second tick, parsing of buffered board output, and latching of arrow
        /// and space keys for realtime mode.
        /// </summary>
        protected override void Update() {
            base.Update();
            _oneSecondTimer += Time.deltaTime;
            // Resetting to 0 discards the leftover fraction, so ticks run slightly longer than one
            // second.
            if (_oneSecondTimer > 1f) {
                _oneSecondTimer = 0;
                UpdateOneSecond();
            }
            //检测有没有固件返回的报错
            OnMicroPythonError();
            //虚拟仿真实时下发数据
            UpdateKeyStatus();
        }

        /// <summary>
        /// Returns the first match in list order, with the pattern replaced by its tip inside the
        /// matched text only; null when no pattern matches.
        /// </summary>
        string CheckMicroPythonError(string errorMsg) {
            foreach (ErrorRegex item in MicroPythonError.errorList) {
                var match = Regex.Match(errorMsg, item.pattern, item.options);
                if (match.Success) {
                    return Regex.Replace(match.Value, item.pattern, item.tip);
                }
            }
            return null;
        }

        //从error里面过滤无效的内容
        string CheckSystemError(string errorMsg) {
            foreach (var item in SystemError.errorList) {
                errorMsg = Regex.Replace(errorMsg, item.pattern, item.tip);
            }
            return errorMsg;
        }

        /// <summary>
        /// Takes everything before the last "&gt;&gt;&gt;" and keeps the tail for later frames.
        /// Example: "x&gt;&gt;&gt;NameError y&gt;&gt;&gt;par" yields "x&gt;&gt;&gt;NameError y" for
        /// processing and keeps "par". The processed part is then split on "&gt;&gt;&gt;", and each
        /// piece may become one error message.
        /// </summary>
        void OnMicroPythonError() {
            string finishStr = null;
            lock (this) {
                //完整接受一帧数据，">>>"为帧头
                if (!string.IsNullOrWhiteSpace(receiveMsg) && receiveMsg.Contains(">>>")) {
                    var indexOfFrameHead = receiveMsg.LastIndexOf(">>>", StringComparison.Ordinal);
                    finishStr = receiveMsg.Substring(0, indexOfFrameHead);
                    receiveMsg = receiveMsg.Substring(indexOfFrameHead + 3);
                    UnityEngine.Debug.LogFormat("hwlog--- repl recv finish: {0}", finishStr);
                    UnityEngine.Debug.LogFormat("hwlog--- repl recv remain: {0}", receiveMsg);
                }
            }

            if (!string.IsNullOrWhiteSpace(finishStr)) {
                //上报：REPLMSG表示解析错误
                var splitArray = Regex.Split(finishStr, ">>>");
                foreach (var targetError in splitArray) {
                    //error有时候会带标志符号：Error => ^Error
                    OutputInfo m = null;
                    string errorText = targetError;

                    // Payload after "Base64ExceptionHT:" (18 characters), cut at "endException" in
                    // any case. Line breaks and spaces are removed, and the rest is decoded as
                    // UTF-8. If decoding fails, the raw text stays.
                    if (targetError.Contains("Base64ExceptionHT")) {
                        var base64exceptionIndex = targetError.IndexOf("Base64ExceptionHT:", StringComparison.Ordinal);
                        errorText = targetError.Substring(base64exceptionIndex + 18);
                        var endExceptionIndex = errorText.IndexOf("endException", StringComparison.OrdinalIgnoreCase);
                        if (endExceptionIndex > 0) {
                            errorText = errorText.Substring(0, endExceptionIndex);
                        }
                        try {
                            byte[] bytes = Convert.FromBase64String(errorText.Replace("\r", "").Replace("\n", "").Replace(" ", "").Trim());
                            string html = Encoding.UTF8.GetString(bytes);
                            errorText = html;
                        } catch (Exception e) {
                            Debug.LogError(e.Message);
                        }
                    }

                    // After the step above, a "Base64Exception:" marker (16 characters) carries a
                    // base64 message up to "MicroPython ". A malformed one is shown as raw text.
                    if (errorText.Contains("Base64Exception")) {
                        int errorIndex = errorText.IndexOf("Base64Exception:", StringComparison.Ordinal);
                        string strError = errorText.Substring(errorIndex + 16, errorText.Length - errorIndex - 16);
                        int endIndex = strError.IndexOf("MicroPython ", StringComparison.Ordinal);
                        if (endIndex > 0) {
                            strError = strError.Substring(0, endIndex);
                        }
                        // A malformed payload is logged and its raw text is shown instead.
                        string error;
                        try {
                            byte[] bytes = Convert.FromBase64String(strError.Replace("\r", "").Replace("\n", "").Trim());
                            error = Encoding.UTF8.GetString(bytes);
                        } catch (Exception e) {
                            Debug.LogError(e.Message);
                            error = strError;
                        }
                        UnityEngine.Debug.LogFormat("hwlog--- error base64 {0} decode to {1}", strError, error);
                        m = new OutputInfo();
                        m.isError = true;
                        m.txt = "错误：" + error + "\n";
                    } else if (errorText.Contains("Error")) {
                        string strErr = errorText;
                        UnityEngine.Debug.LogFormat("hwlog--- repl recv error: {0}", errorText);
                        int indexStart = errorText.IndexOf(@"File """, StringComparison.Ordinal);
                        if (indexStart > 0) {
                            strErr = strErr.Substring(indexStart);
                        }
                        indexStart = strErr.IndexOf("MicroPython ", StringComparison.Ordinal);
                        if (indexStart > 0) {
                            strErr = strErr.Substring(0, indexStart);
                        }
                        var translated = CheckMicroPythonError(strErr);
                        m = new OutputInfo();
                        m.isError = true;
                        if (string.IsNullOrWhiteSpace(translated)) {
                            m.txt = CheckSystemError(strErr);
                        } else {
                            var warning = "错误：" + translated + "\n";
                            m.txt = warning;
                        }
                    }

                    // Every produced message is reported as error 5002, printed to the terminal
                    // and added to the batch text. It also stops the post-download countdown and
                    // counts one wrong attempt on the question.
                    if (m != null) {
                        //表示固件返回错误
                        HardwareManager.Instance.SetError(5002, errorText, HardwareCommonInfo.controlBoardType, "python");
                        // Inserts before the last entry so that the final entry stays last.
                        // Example: [A, B] plus m gives [A, m, B].
                        if (_runOutputInfo.Count > 0)
                            _runOutputInfo.Insert(_runOutputInfo.Count - 1, m);
                        else
                            _runOutputInfo.Add(m);
                        CppNewCodeCommonTerminal.PrintDataToTerminal(new string[] { m.txt }, m.isError);
                        _receivedBoardError = true;
                        _boardErrorStr += m.txt;
                        _boardErrorStr += "\n";
                        if (_courseProxy.CurQuestion?.template is ICodeQuestionTemplate codeQuestionTemplate) {
                            codeQuestionTemplate.WrongTimes++;
                        }
                    }
                }
                // Keeps at most 10000 entries by dropping the oldest.
                if (_runOutputInfo.Count > 10000) {
                    _runOutputInfo.RemoveRange(0, _runOutputInfo.Count - 10000);
                }

                // One commit and one popup per processed batch, not per piece. The popup also
                // stops the run.
                if (!string.IsNullOrEmpty(_boardErrorStr)) {
                    Debug.Log("[46013] 运行发生错误");
                    HandleHardwareResult(ScratchIDE.Proxy.CommitResultType.Error, _boardErrorStr, "result");
                    ShowErrorPopup(_boardErrorStr);
                    _boardErrorStr = string.Empty;
                } else {
                    Debug.Log("[46013] 运行没有发生错误");

                }
            }
        }
        /// <summary>
        /// Example: a download succeeds, and ticks 1 to 5 only count. On the tick that reaches 6, a
        /// non-homework work gets its complete button, and a Right result is committed once. A
        /// board error before then stops the count, so nothing is committed.
        /// </summary>
        void UpdateOneSecond()
        {
            _connectWidget?.Update();
            DownloadButtonEnabled = HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected; // 判断下载按钮显示是否有效
            if(_downloadSuccess&& !_receivedBoardError)
            {
                _downloadSuccessTimer++;
                if(!CodeCommonInfo.isHomework && !CompleteButtonEnabled)
                {
                    if(_downloadSuccessTimer>5)
                    {
                        CompleteButtonEnabled = true;
                    }
                }
                if(_downloadSuccessTimer==6)
                {
                    HandleHardwareResult(CommitResultType.Right, "", "");
                }
                
            }
            // The virtual car counts separately. On the sixth tick with its UI open, the complete
            // button is enabled.
            if (_isVirtualCarUIShow && !CompleteButtonEnabled) {
                runVirtualTimer++;
                if(runVirtualTimer > 5) {
                    CompleteButtonEnabled = true;
                }
            }
        }

        /// <summary>
        /// Reached from the download-success notification and from the online compile chain. It
        /// restarts the countdown that UpdateOneSecond turns into a Right commit.
        /// </summary>
        void  HandleHardwareDownloadSuccess()
        {
            _downloadSuccess = true;//true代表下载固件成功，倒计时结束后判断机器人内部是否会报错
            _downloadSuccessTimer = 0;
            _receivedBoardError = false;//代表下载固件成功后，是否会接受到机器人内部的报错
        }
        public void SetDownloadMode(bool b)
        {
            // The page receives "true" or "false" in lower case.
            CallIDEJsWithCallBack($"window.ToggleDownload", b.ToString().ToLower(), e => { });//运行模式标识
        }

        public void SetMobileScan(bool b)
        {
            CallIDEJsWithCallBack($"window.ToggleMobileScan", b.ToString().ToLower(), e => { });
        }

        /// <summary>
        /// Sends the current enabled state as lowercase "true" or "false" to the page.
        /// </summary>
        void RefreshDownloadBtnGray() {
            CallIDEJsWithCallBack($"window.EnableDownload", DownloadButtonEnabled.ToString().ToLower(), e => { });
        }

        /// <summary>
        /// Checks permissions first, then whether the devices can be used. False from either step
        /// stops the run.
        /// </summary>
        async FSTask<bool> CheckCameraAndMicrophone(bool needCamera, bool needMicrophone) {
            var ret = await AIDogProxy.Instance.CheckAuthorization(needCamera, needMicrophone);
            if (!ret) {
                return false;
            }

            ret = await AIDogProxy.Instance.CheckDeviceAvailableBeforeRun(needCamera, needMicrophone);
            if (!ret) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gates: face input and devices when needed, a connected board, no run in progress,
        /// grammar checks ready. It then resets per-run state and reads the code. The real work
        /// runs in the GetCodes callback, which this method does not wait for.
        /// </summary>
        public override async void RunCode(string blockName) {

            ShowDog(false);
            if (HardwareCommonInfo.codeRunMode == PythonCodeRunMode.DOWNLOAD) {
                _courseProxy.LearningProxy.TrackHardwareDownloadClickEvent(HardwareCommonInfo.controlBoardType,
                    HardwareCommonInfo.minVersion, HardwareCommonInfo.controlBoardType == DravilixOmniCore.BOARD_INFO.BoardName ? "server" : "local",
                    "connect_client");
            }
            bool needCamera = HardwareCommonInfo.needExpressionRecognition || HardwareCommonInfo.needFaceInput;
            bool needMicrophone = HardwareCommonInfo.needMicrophone;
            if (needCamera || needMicrophone) {
                var faceResult = await AIDogProxy.Instance.CheckFaceInput(HardwareCommonInfo.needFaceInput);
                if (!faceResult) return;
                var ret = await CheckCameraAndMicrophone(needCamera, needMicrophone);
                if (!ret) {
                    return;
                }
            }
            if (HardwareManager.Instance.HardwareStatus != HardwareStatusEnum.Connected) {
                // The hint wording depends on the run mode: download or run.
                var toast = HardwareCommonInfo.codeRunMode == PythonCodeRunMode.DOWNLOAD ? "请先连接硬件后再下载" : "请先连接硬件后再运行";
                VeryFacade.Instance.ShowHint(toast);
                return;
            }

            if (_isRunning) return;//正在运行时点击运行按钮，状态为真时不重新运行，如果重新运行会导致多次运行代码
            if (_isRunningUIState) {
                return;
            }
            // Clears the JS engine error flag from a previous run before the new one starts.
            IsJSEngineError = false;

            //before run check
            if (!isSyntaxCheckReady && GlobalDefine.IsUseNewLoading) {
                Facade.ShowHint("语法判定中....");
                return;
            }
            //获取不到语法判断文件，不能运行Python
            if (!isSyntaxCheckReady && GlobalDefine.IsUseNewLoading) {
                Facade.ShowHint("等待语法判断文件就绪....");
                return;
            }
            // Switches the UI to running before the code is even read, so later early returns rely
            // on StopRun to undo it.
            Window_ToggleRunningStatus(true);
            // Clears the previous run's info before this run fills it again.
            HardwareCommonInfo.cppCodeRunInfo.Reset();
            Debug.Log("<color=#00ff00>[46013] 运行代码</color>");

            LastRunStartTime = Time.realtimeSinceStartup;
            ClearCachedAnswerParamBuilder();
            //QueryCachedCommitAnswerParamBuilder()如果不存在，会基于文件生成cache
            //QueryCachedAnswerParamBuilder() 方法只会查找字典中存储的数据，不会去检查文件是否存在或尝试生成新的数据。
            var asb = QueryCachedCommitAnswerParamBuilder();
            // Course work marks this run's commit as an AutoSave; free creation only tracks the
            // run click.
            if (!HardwareCommonInfo.isFreeCreation) {
                asb.SetSaveType((int)Dravilix.Morton3D.Player.EventBuilder.SaveType.Save);
                asb.SetCommitEventType(Dravilix.Morton3D.Player.EventBuilder.EventType.AutoSave);
            } else {
                FreeCreationProxy freeCreationProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                UniversalEventTrack.TrackPythonSoftFreeCreationClickRun(freeCreationProxy.CurCreationModel);
            }
            _isRunningUIState = true;
            _boardErrorStr = string.Empty;
            runErrorUuid = "";
            RunCodeBlockName = blockName;
            scratchVariables.Clear();
            runClickTimes++;
            ClearConsole();
            CallJsCode("ClearErrorLine", "");
                // Clears the previous download countdown, so an earlier success cannot commit a
                // Right result during this run.
                _receivedBoardError = false;
                _downloadSuccess = false;
                _downloadSuccessTimer = 0;
            // && binds tighter than ||, so the check reads VeryLow, or Unknown while the widget
            // reports a battery reading. A low battery stops the run, shows the warning, and on
            // any result other than 1 opens the charging guide before committing an error.
            GetCodes(async (code) => {
                // 低电量且没插电时弹报错，强制停止。插电状态下，低电电量等于正常电量
                if (HardwareManager.Instance.Electricity == (int)Electricity.VeryLow 
                || HardwareManager.Instance.Electricity == (int)Electricity.Unknown && _connectWidget.HasElectricity) {
                    StopRun(false);
                    var ret = await Facade.ShowWindowAsync("PopupHardwareMsgBox.Hardware", new object[]{"低电量提示", "当前主控板电量" + (HardwareManager.Instance.Electricity == (int)Electricity.Unknown ? "严重不足" : "不足") + "，下载后可能无法运行代码的完整效果，请及时充电", "知道了", "充电说明"});
                    if (ret == 1){
                        
                    }
                    else {
                        Facade.ShowWindowAsync("PopupBatteryGuide.Hardware", new object[]{HardwareManager.Instance.GetBatteryVideo(HardwareCommonInfo.controlBoardType)});
                    }
                    HandleHardwareResult(CommitResultType.Error, "当前主控板电量不足", "regex");
                    return;
                }
                try {
                        code = string.IsNullOrEmpty(code) ? "" : code;
                        // Keeps the student's text as typed, before punctuation translation and
                        // wrapping.
                        curRunStudentCodeStr = code;//普通代码现在代码板块只有1块

                        if (_courseProxy.CurQuestion?.template is CPPNewQuestionTemplate codeQuestion) {
                            if (codeQuestion.needAutoTranslatePunctuation) {
                                code = code.ReplaceChineseSymbolCpp();
                            }
                        }
                        // Writes the punctuation-corrected code back into the editor.
                        SetEditorString(code);
						// 校验敏感词
                        var sensitiveWordPass = await _appProxy.HardwareSensitiveWordCheck(code);
                        if (!sensitiveWordPass) {
                            await VeryFacade.Instance.ShowWindowAsync("PopupHardwareMsgBoxCommon.Hardware",
                                new object[] {"报错信息", "代码中存在敏感词，请检查", "继续尝试"});
                            if (!HardwareCommonInfo.isFreeCreation){
                                _courseProxy?.LearningProxy?.TrackSensitiveWordError();
                                _courseProxy.LearningProxy.TrackClassHardwareCodeRunCodeEvent(_isHomework, false, RunCodeBlockName,
                                    "learning_class_cpp_runCode", HardwareCommonInfo.controlBoardType, "", _connectWidget.IsAutoConnect);
                            }
                            return;
                        }
                        // In debug mode the regex check and the front/end wrapping are both
                        // skipped.
                        if (!isDebugMode) {
							//校验代码不能包含哪些字符
                            string valueStr = HardwareCommonInfo.CheckRegBeforePlay(code);
                            if (!string.IsNullOrEmpty(valueStr)) {
                                if (!IsExamPaper() && !HardwareCommonInfo.isFreeCreation) {
                                    await SaveAsync(false);
                                }
                                // The regex error goes to the terminal and the error box. Outside
                                // exams and free creation the work is saved first, and the
                                // commit's step is "regex".
                                CombineErrorToTerminalAndErrorBox(CppCodeMessageType.RegexBeforePlayError, valueStr, string.IsNullOrEmpty(valueStr), false, null, true);
                                if (string.IsNullOrEmpty(OssHelper.LastOssURL)) {
                                    OssHelper.LastOssURL = HardwareCommonInfo.draftUrl;
                                }
                                if (!HardwareCommonInfo.isFreeCreation){
                                    _courseProxy.LearningProxy.TrackClassHardwareCodeRunCodeEvent(_isHomework, false, RunCodeBlockName, "learning_class_cpp_runCode",
                                        HardwareCommonInfo.controlBoardType, "", _connectWidget.IsAutoConnect);
                                }
                                HandleHardwareResult(CommitResultType.Error, valueStr, "regex");
                                return;
                            }

                            //创作或者ide中拼接学生代码
                            //普通创作（MorTon/hardware/CodeEditorNew.vue）中getSourceCode增加前后插代码逻辑
							//代码被拼接为：前插代码+ 后退后的studentCodeRetract + RebuidRetractCode(code) + 后插代码
                            if (HardwareCommonInfo.ideType != PythonSoftIdeType.OJ) {
                                // hardwareMode 1 puts front and end code around the code. Without
                                // ptoSUseCCMode the student code is also reindented under
                                // studentCodeRetract. OJ questions are left as they are.
                                if (HardwareCommonInfo.hardwareMode == 1)
                                    code = HardwareCommonInfo.ptoSUseCCMode ? frontCode + code + endCode : frontCode + studentCodeRetract + RebuidRetractCode(code) + endCode;
                                else
                                    code = HardwareCommonInfo.ptoSUseCCMode ? code : studentCodeRetract + RebuidRetractCode(code);
                            }
                        }
					//将前插代码+ 后退后的studentCodeRetract + RebuidRetractCode(code) + 后插代码统一保存，方便全局使用
                        curRunAllCodeStr = code;
						//按钮可点击（上端）
                        CompleteButtonEnabled = true;
						//获取点击时间
                        var startTime =  DateTime.Now;
                        // In a live course the save finishes before the run; otherwise it runs
                        // alongside it.
                        if (!IsExamPaper()) {
                            if (AppModule.IsInLiveCourse) {
                                await SaveAsync(false, "AutoSave", true);
                            }
                            else {
                                SaveAsync(false, "AutoSave", true);
                            }
                        }
                        _isRunning = true;
                        // Online-compile board: any previous run queue is stopped, the progress
                        // popup opens, and a chain of compile, download, device init, transfer and
                        // reset tasks is started.
                        if (HardwareCommonInfo.controlBoardType == DravilixOmniCore.BOARD_INFO.BoardName) {
                            if (cppRunTaskQuene != null) {
                                cppRunTaskQuene.Stop();
                                cppRunTaskQuene = null;
                            }
                            ShowCompileTipPop();
                            Debug.LogFormat($"传输版本号：{HardwareManager.Instance.GetCurrentBoardVersion()}");
                            // Value 2 saved by an earlier download means the next download must be
                            // full. The version is replaced by a fixed value for that, and the
                            // flag goes back to 0 at once so that only one run is affected.
                            var lastCppDownloadError = PlayerPrefs.GetInt("LastCppDownloadError");
                            string libVersion = HardwareManager.Instance.GetCurrentBoardVersion();
                            if (lastCppDownloadError == 2)//上次进入lib错误模型，这次全下载
                            {
                                Debug.Log("上次进入lib错误模型，这次全下载");
                                libVersion = "12";//错的版本
                            }
                            PlayerPrefs.SetInt("LastCppDownloadError", 0);
                            // Adds the front and end code again for the compiler and records the
                            // line counts that task1 needs.
                            curRunAllCodeStr = AssembleCodesCpp(code);//将代码添加之前已拼接的前插代码、后插代码、后退后的studetnCode
                            curRunAllCodeStr = curRunAllCodeStr.TrimStart('\n');
                            var option = _appProxy.BuildOnlineCompileOption(curRunAllCodeStr, 15, "studentRealTimeJudge", HardwareManager.Instance.BoardPID, libVersion);
                            // The compile task reports the first half of the bar and the download
                            // task the second half. Example: v = 0.6 shows 30 during compile and
                            // 80 during download.
                            var task1 = new ChannelOnlineCompileTask((v) => {
                                var param = new JsonData();
                                param["progress"] = (int)(v * 0.5f);
                                param["desc"] = "正在编译代码...";
                                param["tip"] = "说明：编译代码需要连接网络，请保持网络顺畅，完成前请勿操作硬件";
                                Facade.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", param);
                            });
                            task1.PreLineCount = preLineCount;
                            task1.CodeLineCount = codeLineCount;
                            task1.SetInPinValue(option);
                            ////Wait
                            var waitD1 = new ChannelWaitTask(0.5f);

                            var task2 = new ChannelDownloadBinTask((v) => {
                                var param = new JsonData();
                                param["progress"] = (int)(v * 0.5f) + 50;
                                param["desc"] = "正在编译代码...";
                                param["tip"] = "说明：编译代码需要连接网络，请保持网络顺畅，完成前请勿操作硬件";
                                Facade.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", param);
                            });

                            //Wait
                            var waitD2 = new ChannelWaitTask(0.5f);

                            // Device initialization and transfer report their own 0–100 values
                            // directly, with a tip that depends on a cable connection.
                            var task3_0 = new ChannelInitDeviceTask((v) => {
                                var param = new JsonData();
                                param["progress"] = v;
                                param["desc"] = "硬件正在初始化...";
                                param["tip"] = HardwareManager.Instance.IsUseCable
                                    ? "说明：下载过程硬件会初始化，预计需要10秒,出现重连是正常现象。"
                                    : "说明：下载过程硬件会初始化，预计需要5秒，完成前请勿操作硬件。";
                                Facade.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", param);
                            });

                            // Declared before it is assigned so that the progress lambda can call
                            // GetTipStr on the same task.
                            ChannelTransferBinTask task3 = null;
                            task3 = new ChannelTransferBinTask((v) => {
                                var param = new JsonData();
                                param["progress"] = v;
                                param["desc"] = $"文件传输中...{v}%";
                                param["tip"] = task3.GetTipStr();
                                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", param);
                            });

                            var task4 = new ChannelRestMcuTask((v) => {
                            });
                            // Links pass each step's output to the next real step. The wait tasks
                            // and the reset task are not linked.
                            task1.resultOutTask = task2;
                            task2.resultOutTask = task3_0;
                            task3_0.resultOutTask = task3;
                            // On success the popup switches to its done style, the countdown
                            // starts, compile time (task1 plus task2, in ms) and download time are
                            // tracked, and a run queue starts with runtime errors routed to
                            // OnCppRunError until it ends. Failures are attributed to the task
                            // that was current. Both outcomes end with StopRun.
                            onlineCompileTaskQuene = new CannelTaskQuene((r, o) => {
                                if (r) {
                                    Debug.Log("CppNewHardwareViewController文件传输完成");
                                    var data = new JsonData();
                                    data["style"] = 5;
                                    data["progress"] = 100;
                                    data["desc"] = "代码下载成功！";
                                    data["title"] = "下载成功";
                                    VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", data);
                                    HandleHardwareDownloadSuccess();
                                    HardwareManager.Instance.HasDownloadSuccess = true;
                                    _courseProxy?.LearningProxy?.ReportHardwareInfo("clickDownload", "cppDownload",
                                        HardwareManager.Instance.GetBoardShowName(HardwareCommonInfo.controlBoardType),
                                        HardwareManager.Instance.LastDownloadSuccessTimestamp, null);
                                    _courseProxy?.LearningProxy?.TrackHardwareOnlineCompileResultEvent(true, (int)((task1.GetCostTime() + task2.GetCostTime()) * 1000),
                                        task1.errCode, task1.errMsg);
                                    _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(HardwareManager.Instance.BoardTestOk,
                                        HardwareManager.Instance.GetCurrentBoardVersion(), true, HardwareManager.Instance.GetDownloadCostTime(), "server");
                                    HardwareManager.Instance.onCppRuntimeErrorEvent += OnCppRunError;
                                    var runTask = new ChannelRunTask((c) => {

                                    });
                                    cppRunTaskQuene = new CannelTaskQuene((r1, o1) => {
                                        HardwareManager.Instance.onCppRuntimeErrorEvent -= OnCppRunError;

                                    });
                                    cppRunTaskQuene.AddTask(runTask);
                                    cppRunTaskQuene.StartTask();
                                } else {
                                    // Only a compile failure also counts one CompileWrongNumber
                                    // and one wrong attempt; a download or later failure just
                                    // commits its message.
                                    if (onlineCompileTaskQuene.GetCurrentTask() == task1) {
                                        _courseProxy?.LearningProxy?.TrackHardwareOnlineCompileResultEvent(false, (int)(task1.GetCostTime() * 1000),
                                            task1.errCode, task1.errMsg);
                                        HandleHardwareResult(CommitResultType.Error, task1.errMsg, "download");
                                        if (_codeCommonInfo != null)
                                            _codeCommonInfo.CompileWrongNumber++;
                                        if (_courseProxy?.CurQuestion?.template is ICodeQuestionTemplate question) {
                                            question.WrongTimes++;
                                        }
                                    } else if (onlineCompileTaskQuene.GetCurrentTask() == task2) {
                                        _courseProxy?.LearningProxy?.TrackHardwareOnlineCompileResultEvent(false, (int)(onlineCompileTaskQuene.GetCostTime() * 1000),
                                            task2.errCode, task2.errMsg);
                                        HandleHardwareResult(CommitResultType.Error, task2.errMsg, "download");
                                    } else {
                                        HandleHardwareResult(CommitResultType.Error, onlineCompileTaskQuene.GetCurrentTask().errMsg, "download");
                                    }
                                    _courseProxy?.LearningProxy?.TrackHardwareDownloadResultEvent(HardwareManager.Instance.BoardTestOk, HardwareManager.Instance.GetCurrentBoardVersion(),
                                        false, (int)(onlineCompileTaskQuene.GetCostTime() * 1000), "server");
                                }
                                StopRun(false);
                            });
                            // The order here is the run order: compile, wait, download, wait,
                            // init, transfer, reset.
                            onlineCompileTaskQuene.AddTask(task1);
                            onlineCompileTaskQuene.AddTask(waitD1);
                            onlineCompileTaskQuene.AddTask(task2);
                            onlineCompileTaskQuene.AddTask(waitD2);
                            onlineCompileTaskQuene.AddTask(task3_0);
                            onlineCompileTaskQuene.AddTask(task3);
                            onlineCompileTaskQuene.AddTask(task4);
                            onlineCompileTaskQuene.StartTask();

                        }
                        else if (HardwareCommonInfo.hardwareMode == 1) {
                                // Realtime path: board inputs come back through the callback, are
                                // passed to the page as base64 and are followed by the latched key
                                // states. The code itself runs in the page through RunCode with
                                // base64 source.
                                Facade.SendNotification("EVT_PYTHON_SOFT_START_RUN");
                            //进入实时模式
                            var inRealtime = await HardwareManager.Instance.EnterRealTime(inputs => {
                                var dataBytes = System.Text.Encoding.UTF8.GetBytes(inputs);
                                var dataBase64 = Convert.ToBase64String(dataBytes);
                                CallJsCode("SetHardwareInputResults", dataBase64, false);
                                UpdateKeyStatusToWeb();
                            }, showFinalPingForFailed: true);

                            var funcName = "RunCode";
                            var value = Base64Decoder.Base64Encode(code);
                            string runMode = "";// not ptos
                            string jsCode = string.Empty;
                            // With H5 support the code also runs in the H5 view in "webH5" mode,
                            // the file tree is hidden, and the IDE call then uses the same mode
                            // string.
                            if (HardwareCommonInfo.isSupportH5) {
                                _webH5Browser?.EvaluateJavaScript("window.ToggleHardwareH5('true')");
                                _webH5ViewCom_View.visible = true;
                                SetWebH5Visiable(true);
                                Facade.SendNotification("EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE", false);
                                runMode = "webH5"; // show statistic view
                                jsCode = funcName + "(\"" + value + "\",\"" + runMode + "\")";
                                _webH5Browser?.EvaluateJavaScript(jsCode);
                            }

                            _commonQuickInput?.SetRunState((int)Common.RunState.start);
                            jsCode = funcName + "(\"" + value + "\",\"" + runMode + "\")";
                            TryToOpenVirtualKeyboard();
                            _ideBrowser?.EvaluateJavaScript(jsCode);
                            Window_ToggleRunningStatus(true);

                        } else {
                            // Python path: convert, assemble with line wrapping, then download the
                            // prefiles, the exception helper file and an encrypted main.py, and
                            // start it.
                            await CppToPython(code);
                            Debug.Log(TAG + $" convert result: errCode:{_cppToPythonConvertResult.errorCode}, result:{_cppToPythonConvertResult.result}");
                            // Code 0 uses the converted Python. Code 1 is a compile message: it is
                            // shown, both wrong counters go up and an error is committed. Codes
                            // 100–103 show a retry message and count one wrong attempt without a
                            // commit.
                            switch (_cppToPythonConvertResult.errorCode) {
                                case 0:
                                code = _cppToPythonConvertResult.result;
                                break;
                                case 1:
                                ShowErrorPopup(_cppToPythonConvertResult.result);
                                if (_codeCommonInfo != null)
                                    _codeCommonInfo.CompileWrongNumber++;
                                if (_courseProxy?.CurQuestion?.template is ICodeQuestionTemplate q1) {
                                    q1.WrongTimes++;
                                }
                                HandleHardwareResult(CommitResultType.Error, _cppToPythonConvertResult.result, "download");
                                return;
                                case ConvertResult.Error_100:
                                case ConvertResult.Error_101:
                                case ConvertResult.Error_102:
                                case ConvertResult.Error_103:
                                if (_courseProxy?.CurQuestion?.template is ICodeQuestionTemplate q2) {
                                    q2.WrongTimes++;
                                }
                                ShowErrorPopup($"发生错误-{_cppToPythonConvertResult.errorCode},请重试或重启App");
                                return;
                            }

                            curRunAllCodeStr = AssembleCodes(code);
                            Debug.Log("CppNewHardwareViewController-AssembleCodes: " + curRunAllCodeStr);

                            byte[] mainBytes = System.Text.Encoding.UTF8.GetBytes(curRunAllCodeStr);
                            string mainBase64 = Convert.ToBase64String(mainBytes);

                            //bin的路径不动，prefile对应相应的bin文件
                            var prefileDirPath = GetCacheDirectoryPath() + "/prefile";
                            // The reset script is added only when the connected board has that one
                            // board name.
                            var downloadFiles = CopyPrefilesToBoard(prefileDirPath, HardwareManager.Instance.BoardName == AlphaPiOneS.BOARD_INFO.BoardName);
                            downloadFiles.Add(Base64ExceptionHT.ExceptionBase64HtFile);
                            downloadFiles.Add(new HardwarePythonFileInfo("main", "py", mainBase64, mainBytes.Length, isEncrypted: true));
                            await HardwareManager.Instance.DownloadFile(downloadFiles, 1);

                            _courseProxy?.LearningProxy?.ReportHardwareInfo("clickDownload", "cppDownload",
                                HardwareManager.Instance.GetBoardShowName(HardwareCommonInfo.controlBoardType),
                                HardwareManager.Instance.LastDownloadSuccessTimestamp, null);
                            if (!_closing) {
                                // Board output flows into ReceiveHandler and is parsed on later
                                // frames by OnMicroPythonError. Nothing runs if the screen is
                                // closing.
                                await HardwareManager.Instance.RunPython(true, ReceiveHandler);
                            }
                            StopRun(false);
                        }
                        return;
                } catch (Exception e) {
                    Debug.LogErrorFormat("OnClickDownload exception {0}, {1}", e.ToString(), e.StackTrace);
                } finally {
                    // Every path except realtime and online compile ends its run here. Those two
                    // stop later, through their own callbacks or SetStopState.
                    if (HardwareCommonInfo.hardwareMode != 1 && HardwareCommonInfo.controlBoardType != DravilixOmniCore.BOARD_INFO.BoardName) {
                        StopRun(false);
                    }
                }

            });
            // Runs as soon as GetCodes has been called, whatever the callback later decides, so
            // every run that passed the gates above counts as a success here.
            RunSuccessTimes++;
            if (!HardwareCommonInfo.isFreeCreation) {
                _courseProxy.LearningProxy.TrackClassHardwareCodeRunCodeEvent(_isHomework, true, RunCodeBlockName, "learning_class_cpp_runCode",
                    HardwareCommonInfo.controlBoardType, "", _connectWidget.IsAutoConnect);
            }
            _codeCommonInfo.cppCodeRunInfo.SetData(_codeCommonInfo, CppCodeRunState.Success, "", CppCodeMessageType.Normal);  
        }

        /// <summary>
        /// Free creation uses one shared folder. Course work uses class and unit folders plus a
        /// course_scene_calculus leaf. Example: class 7, unit 3, course 11, scene 2, calculus 5
        /// gives CachePath/class_7/unit_3/11_2_5. Only the class/unit folders are created here.
        /// </summary>
        string GetCacheDirectoryPath() {
            if (_codeCommonInfo.isFreeCreation) {
                return $"{CachePath}/freeCreation";
            } else {
                var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                MortonLearningProxy learningProxy = courseProxy.LearningProxy;
                var _unitId = learningProxy.UnitId;
                var _courseId = learningProxy.CourseId;
                var _sceneId = learningProxy.CurrentSceneId;
                var _calculusId = learningProxy.CurrentCalculusId;
                var _classId = learningProxy.ClassId;
                var classPath = $"{CachePath}/class_{_classId}/unit_{_unitId}";
                if (!Directory.Exists(classPath))
                    Directory.CreateDirectory(classPath);
                return (classPath + $"/{_courseId}_{_sceneId}_{_calculusId}");                
            }
        }

        /// <summary>
        /// Recreates every subfolder of src under dest, then copies all files except .meta,
        /// overwriting existing ones.
        /// </summary>
        static void CopyDirectory(string src, string dest) {
            // Get the subdirectories for the specified directory.
            string[] dirs = Directory.GetDirectories(src, "*", SearchOption.AllDirectories);

            // Copy all the files & Replaces any files with the same name
            foreach (string folder in dirs) {
                Directory.CreateDirectory(folder.Replace(src, dest));
            }

            foreach (string file in Directory.GetFiles(src, "*", SearchOption.AllDirectories)) {
                if (file.EndsWith(".meta")) {
                    continue;
                }
                File.Copy(file, file.Replace(src, dest), true);
            }
        }

        //工厂生产时是按照整体提供的，部分目录下的内容是作为打包没有放置bin源文件
        List<ScratchIDE.Proxy.IMicroPythonFileInfo> CopyPrefilesToBoard(string sourceDir, bool isOneS=false)
        {
            // Sends only the top-level files of the folder, under their full file names,
            // unencrypted, after the optional reset script. A missing folder is logged, and the
            // list keeps only what was added before.
            List<ScratchIDE.Proxy.IMicroPythonFileInfo> files = new List<IMicroPythonFileInfo>();
            if (isOneS) {
                files.Add(new HardwarePythonFileInfo("init_ones", "py", ControlBoardResetBase64String, ControlBoardResetBytes.Length, isEncrypted: true));
            }
            try {
                var dir = new DirectoryInfo(sourceDir);
                var fileInfoArray = dir.GetFiles();
                //填写读取文件作为对象copy给微控
                foreach (var file in fileInfoArray) {
                    byte[] moduleBytes = File.ReadAllBytes(file.FullName);
                    string moduleBase64 = Convert.ToBase64String(moduleBytes);
                    files.Add(new HardwarePythonFileInfo(file.Name, null, moduleBase64, moduleBytes.Length));
                }
            }
            catch (Exception e) {
                Debug.LogErrorFormat("CopyPrefilesToBoard Exception {0}", e.ToString());
            }
            return files;
        }

        /// <summary>
        /// 执行转换
        /// </summary>
        /// <param name="cppCodes"></param>
        /// <returns></returns>
        async FSTask CppToPython(string cppCodes, int codeBlockIndex = -1, bool needToCombine = false) {
            // Marks a conversion pending and takes a new version number, then sends the block
            // index and the base64 C++ to the page. Phase one waits up to 3 s for the JS
            // acknowledgment (else 100). Phase two waits up to 3 s for SetConvertResult or
            // SetConvertError to clear isConverting (else 103). The finally block always clears
            // the pending flag.
            _cppToPythonConvertResult.errorCode = ConvertResult.Error_Null;
            _cppToPythonConvertResult.isConverting = true;
            int myVersion = ++_cppConvertVersion;
            try {
                var cppCodeBase64 = Base64Decoder.Base64Encode(cppCodes);
                _cppToPythonConvertResult.errorCode = ConvertResult.Error_Null;
                CallIDEJsWithCallBack("window.SetCodeBlockIndex", $"{codeBlockIndex}");
                UnityEngine.Debug.Log("CppToPython:" + cppCodeBase64);
                CallIDEJsWithCallBack("CppToPython", cppCodeBase64, (o) => {
                    // Only the newest call's acknowledgment counts. It sets 0, which a later
                    // SetConvertError may replace with 1.
                    if(_cppConvertVersion == myVersion) _cppToPythonConvertResult.errorCode = ConvertResult.Error_0;
                });
                int checkIntval = 100;
                int waitTime = 0;
                // 100 ms steps, so at most 30 checks per phase.
                while (waitTime < 3000 && _cppToPythonConvertResult.errorCode != ConvertResult.Error_0) {
                    await FSTask.Delay(checkIntval);
                    waitTime += checkIntval;
                }

                if (waitTime >= 3000 && _cppToPythonConvertResult.errorCode != ConvertResult.Error_0) {
                    UnityEngine.Debug.Log("CppNewHardwareViewController-CppToPython timeOut!!!!");
                    _cppToPythonConvertResult.errorCode = ConvertResult.Error_100;
                    return;
                }
                waitTime = 0;
                // Also ends early if a newer CppToPython has started.
                while (waitTime < 3000 && _cppToPythonConvertResult.isConverting
                && _cppConvertVersion == myVersion) {
                    await FSTask.Delay(checkIntval);
                    waitTime += checkIntval;
                }

                if (waitTime >= 3000 && _cppToPythonConvertResult.isConverting) {
                    UnityEngine.Debug.Log("CppNewHardwareViewController-pythonConvertResult timeOut!!!!");
                    _cppToPythonConvertResult.errorCode = ConvertResult.Error_103;
                    return;
                }
            } catch (Exception e) {
                UnityEngine.Debug.LogError("CppNewHardwareViewController-CppToPython exception:" + e.ToString());
            } finally {
                _cppToPythonConvertResult.isConverting = false;
            }
        }

        /// <summary>
        /// Prints the error to the terminal, then stops the run. It does nothing while the screen
        /// is closing, and an empty error only stops the run.
        /// </summary>
        void ShowErrorPopup(string error) {
            if (_closing)
                return;
            // 专业代码产生的错误放在控制台
            if (!string.IsNullOrEmpty(error)) {
                var mixEle = new List<MixElement>();
                mixEle.Add(new MixElementTxt(EImgTxtElementType.Txt, 0, error, 26, 5));
                CppNewCodeCommonTerminal.PrintDataToTerminal(new string[] { error}, true);
            }
            StopRun(false);

        }

        /// <summary>
        /// Appends under the same lock OnMicroPythonError takes, so a chunk that arrives while a
        /// frame is being split is kept for the next frame.
        /// </summary>
        void ReceiveHandler(string recv) {
            lock (this) {
                receiveMsg += recv;
            }
        }

        /// <summary>
        /// Subscribed only while the post-transfer run queue is active. A blank description is
        /// ignored; otherwise the countdown stops, an error is committed and the error popup
        /// appears.
        /// </summary>
        void OnCppRunError(string desc, string tip) {
            if (string.IsNullOrWhiteSpace(desc)) {
                return;
            }

            _receivedBoardError = true;
            HandleHardwareResult(CommitResultType.Error, tip, "result");
            //对话框
            ShowRuntimeErrorPop(desc, tip);
        }

        /// <summary>
        /// The popup returns 2 to retry the chain or 3 to cancel it. On cancel, the current task
        /// gets up to 60 s to finish. The cancel is then tracked as a compile cancel or a transfer
        /// cancel, depending on which task is current.
        /// </summary>
        public async void ShowCompileTipPop() {
            int r = await Facade.ShowWindowAsync("PopupHardwareCompileTip.Hardware", new object[] { 0, 0, $"正在编译代码...0%", "说明：编译代码需要连接网络，请保持网络顺畅，完成前请勿操作硬件" });
            if (r == 1) {
            } else if (r == 2) {
                //运行中的代码要停止
                onlineCompileTaskQuene?.TryAgain();
            } else if (r == 3) {
                onlineCompileTaskQuene?.Stop();

                if (onlineCompileTaskQuene?.GetCurrentTask() != null) {
                    var deadline = Time.realtimeSinceStartup + 60;
                    var curTask = onlineCompileTaskQuene.GetCurrentTask();
                    await FSTask.When(() => {
                        return curTask.isFinish || Time.realtimeSinceStartup > deadline;
                    });
                    if (onlineCompileTaskQuene?.GetCurrentTask() is ChannelOnlineCompileTask) {
                        _courseProxy?.LearningProxy?.TrackSeverCompilationCancelEvent((int)(onlineCompileTaskQuene.GetCostTime() * 1000));
                    } else if (onlineCompileTaskQuene?.GetCurrentTask() is ChannelDownloadBinTask) {
                        _courseProxy?.LearningProxy?.TrackSeverCompilationCancelEvent((int)(onlineCompileTaskQuene.GetCostTime() * 1000));
                    } else if (onlineCompileTaskQuene?.GetCurrentTask() is ChannelTransferBinTask) {
                        var transferBinTask = onlineCompileTaskQuene?.GetCurrentTask();
                        _courseProxy?.LearningProxy?.TrackHardwareDownloadCancelEvent((int)(transferBinTask?.GetCostTime() * 1000));
                    }
                }
            }

        }

        /// <summary>
        /// Stops any compile chain, then opens the tip window, or restyles it through a
        /// notification if it is already open. Style 4 is used when there is a tip and style 3 when
        /// there is not.
        /// </summary>
        public async void ShowRuntimeErrorPop(string desc, string tip = "") {
            onlineCompileTaskQuene?.Stop();
            if (Facade.GetView("PopupHardwareCompileTip.Hardware") == null) {
                int style = string.IsNullOrWhiteSpace(tip) ? 3 : 4;
                int r = await Facade.ShowWindowAsync("PopupHardwareCompileTip.Hardware", new object[] { style, desc, "硬件运行报错", tip});
            } else {
                var data = new JsonData();
                data["style"] = string.IsNullOrWhiteSpace(tip) ? 3 : 4;
                data["desc"] = desc;
                data["title"] = "硬件运行报错";
                data["tip"] = tip;
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", data);
            }
        }

        #region 代码拼接相关
        // 拼接#line指令，处理代码的前插、后插
        string AssembleCodes(string codes) {
            // 根据缩进方法对学生代码进行转换
            if (_codeCommonInfo?.codeCommonRegConfig?.indent > 0) {
                // Indents every line by the configured number of spaces. Example: indent 2 and
                // "a\nb" give "  a" and "  b", each ending in the newline AppendLine writes.
                codes = codes.Replace("\r", string.Empty);
                List<string> lines = new List<string>();
                lines.AddRange(codes.Split('\n'));
                StringBuilder stringBuilder = new StringBuilder();
                string spaceStr = "";
                for (int i = 0; i < _codeCommonInfo.codeCommonRegConfig.indent; i++) {
                    spaceStr += " ";
                }
                stringBuilder.Clear();
                for (int i = 0; i < lines.Count; i++) {
                    stringBuilder.Append(spaceStr).Append(lines[i]).AppendLine();
                }
                codes = stringBuilder.ToString();
            }
            //用整个code的lineCount去计算应该是不对的，因为pthon代码会转换为JS代码
            
            codeLineCount = Regex.Matches(codes, "\n").Count + 1 ;
            // Line counts are newlines plus one: "x\ny" counts 2. Front and end code are joined
            // with one newline on each side.
            if (!string.IsNullOrEmpty(frontCode)) {
                //增加代码中#line预编译指令的行号
                preLineCount = Regex.Matches(frontCode, "\n").Count + 1;
                codes = frontCode + "\n" + codes;
            }
            if (!string.IsNullOrEmpty(endCode)) {
                rearLineCount = Regex.Matches(endCode, "\n").Count + 1;
                codes = codes + "\n" + endCode;
            }

            // The exception wrapper adds header lines, which are counted into preLineCount so that
            // offsets include them.
            codes = Base64ExceptionHT.AddBase64Exception(codes);
            preLineCount += Base64ExceptionHT.HeaderLines;
            return codes;
        }

        /// <summary>
        /// C++ variant: resets all counts, applies no indent and no exception wrapper. Example:
        /// frontCode "a\nb" and code "c" give preLineCount 2, codeLineCount 1 and "a\nb\nc".
        /// </summary>
        string AssembleCodesCpp(string codes) {
            //计算 lineCount
            preLineCount = 0;
            rearLineCount = 0;
            codeLineCount = Regex.Matches(codes, "\n").Count + 1;
            if (!string.IsNullOrEmpty(frontCode)) {
                //增加代码中#line预编译指令的行号
                preLineCount = Regex.Matches(frontCode, "\n").Count + 1;
                codes = frontCode + "\n" + codes;
            }
            if (!string.IsNullOrEmpty(endCode)) {
                rearLineCount = Regex.Matches(endCode, "\n").Count + 1;
                codes = codes + "\n" + endCode;
            }
            
            return codes;
        }

        /// <summary>
        /// 代码的拼接，处理移动端的前插、后插和后退量
        /// </summary>
        /// <param name="codes"></param>
        /// <returns></returns>
        string AssembleCodesMobile(string codes) {
            // 根据缩进方法对学生代码进行转换
            if (_codeCommonInfo?.codeCommonRegConfig?.indent > 0) {
                // Mobile variant: after the optional indent, the code is reindented under
                // studentCodeRetractMobile and wrapped in the mobile front and end code. No
                // exception wrapper is added.
                codes = codes.Replace("\r", string.Empty);
                List<string> lines = new List<string>();
                lines.AddRange(codes.Split('\n'));
                StringBuilder stringBuilder = new StringBuilder();
                string spaceStr = "";
                for (int i = 0; i < _codeCommonInfo.codeCommonRegConfig.indent; i++) {
                    spaceStr += " ";
                }
                stringBuilder.Clear();
                for (int i = 0; i < lines.Count; i++) {
                    stringBuilder.Append(spaceStr).Append(lines[i]).AppendLine();
                }
                codes = stringBuilder.ToString();
            }
            codes = studentCodeRetractMobile + RebuidRetractCode(codes, studentCodeRetractMobile);

            //用整个code的lineCount去计算应该是不对的，因为pthon代码会转换为JS代码
            codeLineCount = Regex.Matches(codes, "\n").Count + 1;
            if (!string.IsNullOrEmpty(frontCodeMobile)) {
                //增加代码中#line预编译指令的行号
                preLineCount = Regex.Matches(frontCodeMobile, "\n").Count + 1;
                codes = frontCodeMobile + "\n" + codes;
            }
            if (!string.IsNullOrEmpty(endCodeMobile)) {
                rearLineCount = Regex.Matches(endCodeMobile, "\n").Count + 1;
                codes = codes + "\n" + endCodeMobile;
            }
            return codes;
        }

        bool _isWaitingMobile = false;
        /// <summary>
        /// One scan at a time. It disconnects or stops connecting the board, checks regex and
        /// sensitive words, converts, assembles for mobile, uploads and asks for the QR URL. Each
        /// failure sends a result notification with its own error code. A return inside the try
        /// skips base.MobileScan, though the finally block still clears the flag.
        /// </summary>
        public override async void MobileScan() {
            if (_isWaitingMobile) return;
            _isWaitingMobile = true;
            try {
                _courseProxy.LearningProxy.HasShownExp = true;
                var cppCodes = await GetEditorString();
                var code = string.IsNullOrEmpty(cppCodes) ? "" : cppCodes;
                if (string.IsNullOrEmpty(code) || code.Trim() == "") {
                    Facade.ShowHint("请先编写代码再扫码体验");
                    _isWaitingMobile = false;
                    return;
                }

                // The frame count serves as the id that links the popup to the later result
                // notification.
                var uuId = Time.frameCount.ToString();
                VeryFacade.Instance.ShowWindowAsync("PopupScanToExp.FaceRollIn", new object[] { uuId });
                if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected) {
                    await HardwareManager.Instance.ExitRealTime(true, false, true);
                    HardwareManager.Instance.Close(true);
                } else if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Init ||
                    HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Search) {
                    HardwareManager.Instance.StopConnect = true;
                }

                if (_courseProxy?.CurQuestion?.template is CPPNewQuestionTemplate codeQuestion) {
                    if (codeQuestion.needAutoTranslatePunctuation) {
                        code = code.ReplaceChineseSymbolCpp();
                    }
                }
                // The regex check comes first. A failure saves, closes the experience popup and
                // commits a "regex" error.
                var checkResult = HardwareCommonInfo?.CheckRegBeforePlay(code);
                if (string.IsNullOrEmpty(checkResult)) {
                    //按钮可点击（上端）
                    CompleteButtonEnabled = true;
                    var sensitiveWordPass = await _appProxy.HardwareSensitiveWordCheck(code);
                    if (!sensitiveWordPass) {
                        _courseProxy?.LearningProxy?.TrackSensitiveWordError();
                        VeryFacade.Instance.SendNotification("EVT_DOG_EXP_WORK_QR_URL_RESULT",
                            new JsonData {
                                ["uuId"] = uuId,
                                ["errorCode"] = 5001,
                                ["errorMsg"] = "代码中存在敏感词，请检查",
                                ["errorBtn"] = "继续尝试"
                            });
                        _isWaitingMobile = false;
                        return;
                    }
                    //convert cpp to python
                    await CppToPython(code);
                    Debug.Log($"{TAG} convert result: errCode:{_cppToPythonConvertResult.errorCode}, result:{_cppToPythonConvertResult.result}");
                    if (_cppToPythonConvertResult.errorCode == 0) {
                        //保存代码并上传
                        string assembledCode = AssembleCodesMobile(_cppToPythonConvertResult.result);
                        currentCode = assembledCode;
                        var expUploadUrl = await SaveExpFileAsync(currentCode);
                        if (string.IsNullOrEmpty(expUploadUrl)) {
                            VeryFacade.Instance.SendNotification("EVT_DOG_EXP_WORK_QR_URL_RESULT",
                                new JsonData {
                                    ["uuId"] = uuId,
                                    ["errorCode"] = 1001,
                                    ["errorMsg"] = "文件上传失败"
                                });
                            _isWaitingMobile = false;
                            return;
                        }
                        //保存成功，解析上传后的url，并请求AI模块转换获取二维码链接
                        var learingUnit = _appProxy.GetLearningUnit();
                        // Request body for the QR link: the uploaded file URL plus user, board and
                        // course position fields.
                        JsonData jd = new JsonData();
                        jd["userId"] = _appProxy.UserId;
                        jd["workURL"] = expUploadUrl;
                        jd["controlPanelName"] = HardwareCommonInfo.controlBoardType;
                        jd["controlPanelId"] = 1;
                        jd["subjectId"] = learingUnit.subjectId;
                        jd["templateId"] = learingUnit.templateId;
                        jd["levelId"] = learingUnit.levelId;
                        jd["unitId"] = learingUnit.unitId;
                        jd["chapterId"] = _courseProxy.CurChapterId;
                        jd["nodeId"] = _courseProxy.LearningProxy.CurrentNodeId;
                        jd["questionId"] = _courseProxy.CurQuestion.id;
                        jd["isGenCode"] = true;
                        var info = HardwareCommonInfo;
                        _appProxy.RequestExpWorkQRUrl(uuId, jd, info.needMicrophone, info.needExpressionRecognition, info.needFaceInput, info.controlBoardType);
                    } else {
                        if (_cppToPythonConvertResult.errorCode == 1) {
                            VeryFacade.Instance.SendNotification("EVT_DOG_EXP_WORK_QR_URL_RESULT",
                                new JsonData {
                                    ["uuId"] = uuId,
                                    ["errorCode"] = 5002,
                                    ["errorMsg"] = $"{_cppToPythonConvertResult.errorCode}\n{_cppToPythonConvertResult.result}",
                                    ["errorBtn"] = "继续尝试"
                                });
                            currentCode = code;
                            _isWaitingMobile = false;
                            return;
                        } else {
                            VeryFacade.Instance.SendNotification("EVT_DOG_EXP_WORK_QR_URL_RESULT",
                                new JsonData {
                                    ["uuId"] = uuId,
                                    ["errorCode"] = 5003,
                                    ["errorMsg"] = "出错啦，请重试"
                                });
                            currentCode = code;
                            _isWaitingMobile = false;
                            return;
                        }
                    }
                } else {
                    await SaveAsync(false);
                    VeryFacade.Instance.SendNotification("EVT_DOG_EXP_WORK_CLOSE");
                    CombineErrorToTerminalAndErrorBox(CppCodeMessageType.RegexBeforePlayError, checkResult, string.IsNullOrEmpty(checkResult), false, null, true);
                    if (string.IsNullOrEmpty(OssHelper.LastOssURL)) {
                        OssHelper.LastOssURL = HardwareCommonInfo.draftUrl;
                    }
                    HandleHardwareResult(CommitResultType.Error, checkResult, "regex");
                    currentCode = code;
                }
            } catch (Exception ex) {
                VeryFacade.Instance.SendNotification("EVT_DOG_EXP_WORK_CLOSE");
                Debug.LogError($"MobileScan error: {ex.Message}");
                currentCode = "";
            }
            finally {
                _isWaitingMobile = false;
            }
            base.MobileScan();
        }

        #endregion


        /// <summary>
        /// async void, so callers don't wait for the commit. Errors store the step and detail as
        /// JSON; step "regex" is recorded as a pre-run regex error and any other step as a runtime
        /// error. Editable data is attached only when the project has extension JSON.
        /// </summary>
        async void HandleHardwareResult(CommitResultType isRight, string msg, string step) {
            var asb = QueryCachedCommitAnswerParamBuilder();
            asb.SetIsRight((int)isRight);
            asb.SetSaveType((int)SaveType.Save);
            asb.SetCommitEventType(Dravilix.Morton3D.Player.EventBuilder.EventType.AutoSave);
            
            if (isRight == CommitResultType.Error) {
                var errorInfo = new JsonData() {
                    ["step"] = step,
                    ["detail"] = msg
                };
                asb.SetErrorInfo(errorInfo.ToJson());
                asb.SetRunErrorType(step == "regex" ? RunCodeErrorType.RegexBeforePlayError : RunCodeErrorType.RuntimeError);
            }
            if (!string.IsNullOrEmpty(HardwareCommonInfo.projectExtendJson)) {
                var editableData = await GetEditableData();
                asb.SetEditableData(editableData, HardwareCommonInfo.projectExtendJsonMD5);
            } else {
                asb.SetEditableData("", "");
            }
            TryCommitCurrentQuestionAnswer(asb, true);
        }

        public override void UpdateGoldLabelType(Question question) {
            if (HardwareCommonInfo == null) {
                return;
            }
            // Four labels, from homework or not crossed with download or IDE run mode.
            QuestionGoldExtensions.SetGoldLabelType(this, _isHomework ? (HardwareCommonInfo.codeRunMode == PythonCodeRunMode.DOWNLOAD ? "homeworkDownload" : "homeworkIde") : (HardwareCommonInfo.codeRunMode == PythonCodeRunMode.DOWNLOAD ? "download" : "ide"));
            
        }

        /// <summary>
        /// Updates the widget's face-record state and forwards the same data to AIDogProxy.
        /// </summary>
        void HandleRefreshFaceInputState(JsonData jd) {
            var state = jd.ReadBool("result");
            _connectWidget?.SetFaceRecordState(state);
            AIDogProxy.Instance.HandleRefreshFaceInputState(jd);
        }

        #region ideAi
        /// <summary>
        /// CallJsCode is a static hook on the bridge, so the browser set up last decides where its
        /// calls go.
        /// </summary>
        void InitBrowserAI(EmbeddedBrowser browser) {
            AIDogJsBridgeHandler.CallJsCode = CallJsCode;
            AIDogJsBridgeHandler.InitBrowserAI(browser);
        }

        void ShowDog(bool show) {
            AIDogJsBridgeHandler.ShowDog(show, HardwareCommonInfo.controlBoardType);
        }
        #endregion

        /// <summary>
        /// Reads _isRunning before base.SetStopState runs, so the stop report after leaving
        /// realtime knows whether a run was in progress. The report is skipped once the controller
        /// is disposed.
        /// </summary>
        protected override void SetStopState() {
            _isVirtualRunning = false;
            ShowDog(false);
            bool fromRunning = _isRunning;
            // 发送exitRealTime后再发送quit和notification(stoprun),否则状态会归位，硬件无法退出
            if (HardwareCommonInfo.hardwareMode == 1) {
                HardwareManager.Instance.ExitRealTime(true, false, true, () => {
                    if (_disposed) {
                        return;
                    }
                    if (fromRunning) {
                        _courseProxy?.LearningProxy?.ReportHardwareInfo("stopRun", "pythonRealtime",
                            HardwareManager.Instance.GetBoardShowName(HardwareCommonInfo.controlBoardType), 0L, null);
                    }
                });
            }
            base.SetStopState();
        }

        #region save to server file
        /// <summary>
        /// Uploads the UTF-8 code as a .py file named by a new 32-digit hex GUID. It returns the
        /// path, or null on failure, and sends EVENT_UPLOAD_END in both cases.
        /// </summary>
        async FSTask<string> SaveExpFileAsync(string codes) {
            try {
                var bytes = System.Text.Encoding.UTF8.GetBytes(codes);
                string guid = Guid.NewGuid().ToString("N");
                var filePath = await _courseProxy.LearningProxy.UploadFile(".py", bytes, null,null, guid);
                Facade.SendNotification("EVENT_UPLOAD_END");
                return filePath;
            } catch (Exception err) {
                Debug.Log($"SaveExpFileAsync exception : " + err.Message);
                Facade.SendNotification("EVENT_UPLOAD_END");
            }
            return null;
        }

        #endregion

        #region virtual keys
        /// <summary>
        /// Sent only while running in realtime mode, from the board input callback. It serializes,
        /// then resets the latches. Example: holding up across several frames sends up=1 once, and
        /// the next send has up=0 unless the key is still held.
        /// </summary>
        void UpdateKeyStatusToWeb() {
            if (_isRunning && HardwareCommonInfo.hardwareMode == 1) {
                string keysJson = JsonConvert.SerializeObject(_keyIsDown);
                _keyIsDown["up"] = 0;
                _keyIsDown["down"] = 0;
                _keyIsDown["left"] = 0;
                _keyIsDown["right"] = 0;
                _keyIsDown["space"] = 0;
                byte[] keysBytes = System.Text.Encoding.UTF8.GetBytes(keysJson);
                string keysBase64 = Convert.ToBase64String(keysBytes);
                Debug.LogFormat("hwlog--- UpdateKeyStatus: {0}", keysJson);
                CallJsCode("SetKeysStatus", keysBase64, true);
            }
        }

        /// <summary>
        /// Only sets latches to 1 and never clears them; UpdateKeyStatusToWeb does the clearing.
        /// </summary>
        void UpdateKeyStatus() {
            _keyIsDown["up"] = Input.GetKey(KeyCode.UpArrow) ? 1 : _keyIsDown["up"];
            _keyIsDown["down"] = Input.GetKey(KeyCode.DownArrow) ? 1 : _keyIsDown["down"];
            _keyIsDown["left"] = Input.GetKey(KeyCode.LeftArrow) ? 1 : _keyIsDown["left"];
            _keyIsDown["right"] = Input.GetKey(KeyCode.RightArrow) ? 1 : _keyIsDown["right"];
            _keyIsDown["space"] = Input.GetKey(KeyCode.Space) ? 1 : _keyIsDown["space"];
        }
        #endregion

        #region browser initialization
        /// <summary>
        /// After the base setup, fills the mobile front code, end code and retract. They come from
        /// the grammar config array in that order, or else from the IDE value
        /// "front_end_code_mobile" split with the "_k=_" and "_v=_" separators. Front and end code
        /// are preprocessed; the retract is taken as is. Exceptions are swallowed, and the base
        /// readiness is returned.
        /// </summary>
        protected override async FSTask<bool> InitGrammarConfig(EmbeddedBrowser embeddedBrowser, string jsPath, byte[] jsContent = null) {
            var isReady = await base.InitGrammarConfig(embeddedBrowser, jsPath, jsContent);

            try {
                if (!string.IsNullOrEmpty(_cppCodeCommonInfo.grammarJsonContent)) {
                    if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCodeMobile.Length >= 1) {
                        frontCodeMobile = JsCodePreprocessing(_cppCodeCommonInfo.codeCommonRegConfig.frontRearCodeMobile[0]);
                    }

                    if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCodeMobile.Length >= 2) {
                        endCodeMobile = JsCodePreprocessing(_cppCodeCommonInfo.codeCommonRegConfig.frontRearCodeMobile[1]);
                    }

                    if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCodeMobile.Length >= 3) {
                        studentCodeRetractMobile = _cppCodeCommonInfo.codeCommonRegConfig.frontRearCodeMobile[2];
                    }
                } else {
                    var value = await GetVerifyValue(_ideBrowser, "(\"front_end_code_mobile\")", "front_end_code_mobile");
                    string[] frontRearAndRetractCode = new string[] { "", "", "" };
                    if (!string.IsNullOrEmpty(value)) {
                        // 前后插代码支持传任意多个变量，改成用字符串_k=_作为多个k-v的分隔符，用字符串_v=_作为k（变量名）和v（变量内容）的链接符
                        frontRearAndRetractCode = await _cppCodeCommonInfo.SetFrontRearCodeConfig(value, "_k=_", "_v=_");
                    }

                    if (frontRearAndRetractCode.Length > 0) {
                        frontCodeMobile = JsCodePreprocessing(frontRearAndRetractCode[0]);
                    }

                    if (frontRearAndRetractCode.Length > 1) {
                        endCodeMobile = JsCodePreprocessing(frontRearAndRetractCode[1]);
                    }

                    if (frontRearAndRetractCode.Length >= 3) {
                        studentCodeRetractMobile = frontRearAndRetractCode[2];
                    }
                }
            } catch(Exception e) {
                _=e;
            }

            return isReady;

        }
        #endregion

        /// <summary>
        /// Codes: -1 pending; 0 converted, also set by the acknowledgment; 1 compiler message in
        /// result; 100 no acknowledgment within 3 s; 101 result not decodable; 102 error not
        /// decodable; 103 no result within 3 s after the acknowledgment.
        /// </summary>
        private class ConvertResult {
            public const int Error_Null = -1;
            public const int Error_0 = 0;
            public const int Error_1 = 1;
            public const int Error_100 = 100;
            public const int Error_101 = 101;
            public const int Error_102 = 102;
            public const int Error_103 = 103;
            public int errorCode;
            public string result;
            public bool isConverting;
        }

    }
}

/*
 * Drives the Python coding screen of a course. OnCreate wires up the title bar, settings, terminal
 * and code panes, and OnRegister then loads a session in stages. Loading picks a project package
 * source and a local folder, downloads and unzips the package when the local project.json is
 * missing or out of date, prepares the view, fetches the saved draft, and then enters either the
 * Python IDE or the Scratch IDE. Each stage reports its progress to the loading popup through
 * UI_LOADING_TEXT and UI_LOADING_PROGRESS notifications. OnCreate must run before OnRegister,
 * because it sets _appProxy, the per-user CachePath and the controls that OnRegister writes to.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;
using FairyGUI;
using LitJson;

using AnswerResult = Dravilix.Morton3D.Player.IQuestionAnswer;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix.Proxies;
using VeryFS.Utilities.Async;
using BestHTTP;

namespace Scripts.Hotfix
{
    public partial class PythonMortonViewController : ScratchMortonViewController
    {
        public PromptTipsView tipsView
        {
            get { return _classViewController.PromptTipsView; }
        }

        public EmbeddedBrowser IdeBrowser
        {
            get => _ideBrowser;
        }

        private List<string> PopViewNames = new List<string> {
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
            "MsgBoxStyle3.Common",
            "MsgBoxStyle4.Common",
            "MsgBoxStyle6.Common",
            "PopupBluetoothKeyboardTips.PythonIDE",
            "PopupUnitFinish.Morton",
            "PopupChallengeComplete.Morton",
            "PopupVideo.Morton",
            "PopupFreeCreationFinish.Morton",
            "PopupShareScreen.Morton",
        };

        private const string TAG = "PythonMortonViewController";
        private const string BrowserDisplayName = "#browser#";
        private const string PythonFileExt = ".py";
        private const int WEBVIEW_CHANGEFONT_CONTEXT = 1;
        private const int WEBVIEW_SHOWHINT_CONTEXT = 2;
        private const int WEBVIEW_UPLOAD_CONTEXT = 3;

        /// <summary>
        /// These are default locations only: InitProjectData replaces ProjectPath for each project,
        /// and OnCreate appends the user id to CachePath, so neither default survives a full load.
        /// </summary>
        private string ProjectPath = UnityEngine.Application.persistentDataPath + "/python/project";
        private string CachePath = UnityEngine.Application.persistentDataPath + "/python/cache";

        private bool _isDarkTheme = false;
        private bool _isDiyKeyboard = true;
        private bool _isHintShowing = false;
        private PythonCourseStartInfo _courseStartInfo;

        /// <summary>
        /// Builds an answer result from six arguments; OnRegister points it at BuildAnswer before
        /// any loading starts.
        /// </summary>
        protected Func<string, int, int, string, int, int, AnswerResult> AnswerBuider = null;
        private List<OutputInfo> _runOutputInfo = new List<OutputInfo>();
        private Action<string> setIframeDomInfoDelegate;
        private Process _pythonProcess = null;
        private bool _isOutputWaiting = false;
        private bool _isErrorWaiting = false;
        private FontSize _fontSize = FontSize.Mid;
        private float _saveInterval = 10f;
        private float _saveTimer = 0f;
        private float _snapTimer = 0f;
        private float _stateTimer = 0f;
        private float _oneSecondTimer = 0f;
        private float _hintShowTimer = 0f;
        private int _downloadSuccessTimer = 0;
        private string _originFreeCreationTitle = String.Empty;
        private StringBuilder _outputSB = new StringBuilder();
        private char[] _outputBuffer = new char[1];
        private bool _endOfStream = true;
        private bool _openDeviceReturned = false;
        private List<string> _fileTabListData = new List<string>();
        private bool _replIdle = false;
        private bool _dirTreeNeedReCreate = false;
        private bool _promptTipsVisible = true;
        private bool _downloading = false;
        private bool isIdeFocus = false;
        protected bool hasSetCursorDefault = false;
        private string curClipCodes = "";

        private readonly List<AnswerBuildParam.Builder> _answerParamBuilders = new List<AnswerBuildParam.Builder>();

        private bool _clickFlag = false;
        private int preLineCount = 0;
        private int codeLineCount = 0;
        private int rearLineCount = 0;
        private int _lastHeight = 0;

        private GComponent _rootView;
        private GComponent _missionView;
        private GComponent _codeView;
        private GComponent _outputView;
        private GComponent _stageView;
        private GComponent _titleBar;
        private PythonQuickInput _quickInput;
        private GComponent _settingsWidget;
        private bool _isRunning;
        private GImage _ideWebviewCom;
        private EmbeddedBrowser _ideBrowser;
        private GList _terminalOutputList;
        private System.Timers.Timer _outputTimer;
        private System.Timers.Timer _errorTimer;
        private PrefabCode _prefabCode;
        private RegConfig _regConfig;
        private GObject _splitLine;
        private bool _hardwareInited;
        private Controller _fontSizeRadioCtl;
        private Controller _KeyboardRadioCtl;
        private HardwareConnectWidget _connectWidget;
        private GButton _btnExport;
        private GButton _btnImport;
        private GButton _btnDownload;
        private GButton _btnSettings;
        private GButton _btnTheme;
        private GButton _btnShowTip;
        private GGraph _mask;
        private Controller _rightPosCtrl;
        private GTextField _courseName;
        private GButton _runBtn;
        private Controller _runController;
        private string _originCodes;
        private int _clickDownloadCount;
        private GObject _codeViewGrp;
        private GObject _terminalViewGrp;
        private string _lastSaveCodes;
        private string _boardErrorStr;
        private bool _mouseDownWebview;
        private bool _downloadSuccess;
        private bool _receivedBoardError;
        private GComponent _outputItemCom;
        private GTextInput _textInputCom;
        private float _endOfStreamTimer;
        private GComponent _ideView;
        private Controller _ideModeCtl;
        private Controller _dirViewCtl;
        private GTextField _loadingText;
        private GList _fileTabList;
        private ImgTxtMixViewControl _missionContentCtl;

        /// <summary>
        /// Python source held as one multi-line string; OnCreate converts it once into UTF-8 bytes
        /// and a Base64 string, which are stored in the two fields below.
        /// </summary>
        private const string ControlBoardResetPython =
            "import protocol as p\n" +
            "import time\n" +
            "import machine\n" +
            "from machine import Pin, SPI\n" +
            "import st7789\n" +
            "import hal\n" +
            "machine.freq(240000000)\n" +
            "spi = SPI(2, baudrate=31250000, polarity=0, phase=0, sck=Pin(hal.gpio_map['tft_sck']), mosi=Pin(hal.gpio_map['tft_mosi']), miso=Pin(hal.gpio_map['tft_miso']))\n" +
            "tft = st7789.ST7789(spi, 128, 160, reset=Pin(hal.gpio_map['tft_rest'], Pin.OUT), cs=Pin(hal.gpio_map['tft_cs'], Pin.OUT), dc=Pin(hal.gpio_map['tft_dc'], Pin.OUT), backlight=Pin(hal.gpio_map['tft_bgl'], Pin.OUT), rotation=1)\n" +
            "tft.inversion_mode(False)\n" +
            "tft.init()\n" +
            "tft.fill(st7789.BLACK)\n" +
            "rev_len = p.uart_write(0x0f, bytearray([1]))\n" +
            "if rev_len != 1:\n" +
            "    time.sleep_ms(20)\n" +
            "    rev_len = p.uart_write(0x0f, bytearray([1]))\n";
        private byte[] ControlBoardResetBytes;
        private string ControlBoardResetBase64String;
        /// <summary>
        /// The compile popup receives this queue through a lambda, so it reads the field's value
        /// when it calls the lambda, not when the popup opens.
        /// </summary>
        private CannelTaskQuene onlineCompileTaskQuene;

        /// <summary>Opens the compiling popup, whose answer steers onlineCompileTaskQuene.</summary>
        public void ShowCompileTipPop() => HardwareCompileTip.Show(Facade, () => onlineCompileTaskQuene, _courseProxy);
        private CannelTaskQuene cppRunTaskQuene;
        private string receiveMsg;
        private float m_check_keyoard_hight_time;

        public PythonMortonViewController(FairyGUI.GComponent view, VeryMediator mediator)
            : base(view, mediator)
        {
        }

        protected override void InitAirTestDelegate()
        {
            // Without a PocoCustomListener in the scene, no test hooks are set, including the
            // AirTestEntry browser events further down.
            var pocoListener = GameObject.FindObjectOfType<PocoCustomListener>();
            if (pocoListener == null)
            {
                return;
            }

            pocoListener.SetTextDelegate = (string txt) =>
            {
                // Typed text goes straight into the editor only while the system keyboard is
                // active; with the custom keyboard it is dropped.
                if (!_quickInput.useDiyKeyboard)
                    SetEditorString(txt);
            };

            // Returns decoded DOM info for an XPath in the named browser; only the name "ide" maps
            // to a browser, and any other name leaves targetBrowser null, so nothing is evaluated.
            pocoListener.GetDomInfoDelegate = async (string xPath, string browserName, int iframe) =>
            {
                // The XPath is Base64 encoded and then wrapped in double quotes, so GetDomInfo
                // receives it as a JavaScript string literal whatever characters it contains.
                xPath = Base64Decoder.Base64Encode(xPath);
                xPath = "\"" + xPath + "\"";
                string domInfo = string.Empty;
                bool done = false;
                int waitTime = 0;
                EmbeddedBrowser targetBrowser = null;
                switch (browserName)
                {
                    case "ide":
                        targetBrowser = _ideBrowser;
                        break;
                    default:
                        break;
                }

                // iframe时，通过jsToCs返回数据
                setIframeDomInfoDelegate = null;
                if (iframe == 1)
                {
                    setIframeDomInfoDelegate = (string data) =>
                    {
                        if (!UnityEngine.Application.isMobilePlatform)
                        {
                            data = Uri.UnescapeDataString(data);
                        }
                        domInfo = data;
                        done = true;
                    };
                }

                // This callback completes the wait only in mode 0; in mode 1 its data is ignored,
                // and the wait ends only when setIframeDomInfoDelegate is called.
                targetBrowser?.EvaluateJavaScript($"GetDomInfo({xPath},{iframe})", (string data) =>
                {
                    if (iframe == 0)
                    {
                        domInfo = data;
                        done = true;
                    }
                });
                // Polls every 200 ms for up to 3000 ms, so at most 15 checks; after a timeout, the
                // still-unset domInfo is decoded and returned.
                while (!done && waitTime < 3000)
                {
                    waitTime += 200;
                    await FSTask.Delay(200);
                }
                if (waitTime >= 3000)
                {
                    UnityEngine.Debug.Log("AirTest GetDomInfo time out");
                }
                return Base64Decoder.Decode(domInfo);
            };

            pocoListener.GetCodeDelegate = async () =>
            {
                // Saves the file being edited first, so the disk copies read below match the
                // editor.
                await SaveEditingFile(true);
                String directoryPath = GetCacheDirectoryPath();
                // Subfolders are searched too, but only bare file names are reported, so
                // same-named files in different folders produce entries with identical names.
                string[] allFiles = Directory.GetFiles(directoryPath, "*" + PythonFileExt, SearchOption.AllDirectories);
                JsonData codesJson = new JsonData();
                // Set to array type so the result is a JSON array even when no files are found.
                codesJson.SetJsonType(JsonType.Array);
                foreach (string file in allFiles)
                {
                    JsonData oneFile = new JsonData();
                    string fileName = Path.GetFileName(file);
                    oneFile["name"] = fileName;
                    string code = File.ReadAllText(file);
                    if (fileName == "main.py")
                    {
                        // 对main.py需要添加导入代码。
                        code = AssembleCodes(code);
                    }

                    // Contents are Base64 encoded so any source text fits inside a JSON string
                    // value.
                    oneFile["content"] = Base64Decoder.Base64Encode(code);
                    codesJson.Add(oneFile);
                }

                return codesJson.ToJson();
            };

            var airtest = GameObject.FindObjectOfType<AirTestEntry>();
            if (airtest != null)
            {
                // Removing the destroyed handler before adding it keeps repeated calls from
                // stacking that handler.
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserCreated += airtest.OnAnyBrowserCreated;
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserDestroyed -= airtest.OnAnyBrowserDestroyed;
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserDestroyed += airtest.OnAnyBrowserDestroyed;
            }
        }

        public override void OnCreate()
        {
            // _appProxy is fetched first because its user id is needed for the cache path below.
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // The path is rebuilt from the data path and then suffixed with the user id, giving
            // one cache folder per user, e.g. .../python/cache/1001.
            CachePath = UnityEngine.Application.persistentDataPath + "/python/cache";
            
            CachePath += string.Format("/{0}", _appProxy.UserId);

            // The notice file is written only when the folder is first created, so an existing
            // folder and its code are left untouched here.
            if (!Directory.Exists(CachePath))
            {
                Directory.CreateDirectory(CachePath);
                File.WriteAllText(CachePath + "/注意.txt", "这个目录存放了python课的代码，删除后，以前编写的python代码都将会消失。");
            }

            // The view component must be a PopupWindow; otherwise the cast yields null and the
            // next line fails.
            _rootView = (ViewComponent as PopupWindow).contentPane;
            _missionView = _rootView.GetChild("mission").asCom;
            _codeView = _rootView.GetChild("code").asCom;
            _codeView.GetChild("btnBrowser").asButton.onClick.Add(OnClickBtnBrowser);
            _codeView.GetChild("btnBrowser").displayObject.name = BrowserDisplayName;
            _outputView = _rootView.GetChild("terminal").asCom;
            _stageView = _rootView.GetChild("stage").asCom;
            _titleBar = _rootView.GetChild("titleBar").asCom;
            _missionView.GetChild("content").asCom.clipSoftness = Vector2.zero;

            _ideModeCtl = _rootView.GetController("ideMode");

            _courseName = _titleBar.GetChild("courseName").asTextField;
            _btnImport = _titleBar.GetChild("btn_import").asButton;
            _btnImport.onClick.Add(OnClickImport);
            _btnShowTip = _titleBar.GetChild("btn_tip").asButton;
            // onClick.Set replaces any earlier handler, while the Add calls around it append to
            // existing handlers.
            _btnShowTip.onClick.Set(OnClickBtnShowPromptTip);
            _btnExport = _titleBar.GetChild("btn_export").asButton;
            _btnExport.onClick.Add(OnClickExport);
            _rightPosCtrl = _titleBar.GetController("rightPos");

            _settingsWidget = _rootView.GetChild("settingsWidget").asCom;
            _btnSettings = _titleBar.GetChild("btn_settings").asButton;
            _btnSettings.onClick.Add(OnClickSettings);
            _btnTheme = _settingsWidget.GetChild("btn_theme").asButton;
            _btnTheme.onClick.Add(OnClickTheme);

            _settingsWidget.GetController("hasDiy").selectedIndex = 0; //有自定义键盘，设置
            _KeyboardRadioCtl = _settingsWidget.asCom.GetController("useDiyGrp");
            _KeyboardRadioCtl.onChanged.Add(OnClickUseDiyKeyboard);
            _settingsWidget.GetChild("btnDiy").asButton.onClick.Add(async () =>
            {
                VeryFacade.Instance.ShowHint("编程键盘已成功切换为【松果键盘】", false);
            });
            _settingsWidget.GetChild("btnSys").asButton.onClick.Add(async () =>
            {
                VeryFacade.Instance.ShowHint("编程键盘已成功切换为【系统键盘】", false);
            });

            _btnMenu = _titleBar.GetChild("btn_menu").asButton;
            _btnBack = _titleBar.GetChild("btn_exit").asButton;
            _btnQuit = _titleBar.GetChild("btn_quit").asButton;

            _btnMenu.onClick.Add(ShowSceneMenuAsync);
            _btnBack.onClick.Add(OnClickBack);
            _btnQuit.onClick.Add(OnFreeClickBack);

            _titleBar.GetChild("btn_save").asButton.onClick.Add(OnClickSave);
            _titleBar.GetChild("btn_quitHomework").asButton.onClick.Add(OnFreeClickBack);
            _rootView.GetChild("btn_reset").asButton.onClick.Add(OnClickReset);
            _btnComplete = _rootView.GetChild("btn_finish").asButton;
            _btnComplete.onClick.Add(OnClickBtnComplete);

            _fontSizeRadioCtl = _settingsWidget.asCom.GetController("radioGrp");
            // Radio indices 0, 1 and 2 map to the big, middle and small fonts; any other index
            // changes nothing.
            _fontSizeRadioCtl.onChanged.Add(async () =>
            {
                int selectIndex = _fontSizeRadioCtl.selectedIndex;
                if (selectIndex == 0)
                {
                    await SetFontSize(FontSize.Big);
                }
                else if (selectIndex == 1)
                {
                    await SetFontSize(FontSize.Mid);
                }
                else if (selectIndex == 2)
                {
                    await SetFontSize(FontSize.Small);
                }
            });


            _ideWebviewCom = _codeView.GetChild("contentbgPC").asImage;

            _quickInput = PythonQuickInput.NewPythonQuickInput(null, this, _rootView, _ideWebviewCom);

            _terminalOutputList = _outputView.GetChild("outputList").asList;
            _terminalOutputList.itemRenderer = RenderTerminalOutput;
            // A virtual list creates items only for visible rows and fills each one through
            // RenderTerminalOutput.
            _terminalOutputList.SetVirtual();
            _terminalOutputList.onClick.Add(OnClickTerminal);

            _btnDownload = _rootView.GetChild("btn_download").asButton;
            // Set rather than Add, so only one download handler is attached to the button.
            _btnDownload.onClick.Set(OnClickDownload);

            _mask = _rootView.GetChild("mask").asGraph;
            _mask.onClick.Set(OnClickMask);

            InitMsgBox(_rootView);
            InitFinishShareButton(_rootView);
            InitTitleInput();

            // 初始化开机complete脚本
            ControlBoardResetBytes = System.Text.Encoding.UTF8.GetBytes(ControlBoardResetPython);
            // The Base64 string is derived from the bytes above, so both always describe the same
            // script.
            ControlBoardResetBase64String = Convert.ToBase64String(ControlBoardResetBytes);

            InitLiveCourse();
        }

        public override async void OnRegister(object[] args)
        {
            // args[0] must be a PythonCourseStartInfo; this cast runs before the try block, so a
            // wrong type is not caught by the handler below.
            _courseStartInfo = (PythonCourseStartInfo)args[0];
            _isHomework = _courseStartInfo.isHomework;
            base.OnRegister(args);
            // 收支popup事件
            VeryFS.Framework.Runtime.UIPopup.OnPopupShow += HandlePopupShow;

            // On low-memory iPhones, this screen runs with a resolution factor of 1.
            if (VeryFS.Framework.App.DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                Utils.SetResolution(1f);
            _isFreeCreation = _courseStartInfo.isFreeCreation;
            isIdeFocus = false;
            _downloading = false;
            _boardErrorStr = string.Empty;
            // Session flags, counters and timers are set back to their start values before any
            // loading await begins.
            _appProxy.Status = AppStatus.LOADING;
            _clickDownloadCount = 0;
            _nextSceneId = -1;
            _downloadSuccess = false;
            _downloadSuccessTimer = 0;
            _isHintShowing = false;
            _promptTipsVisible = true;
            _courseProxy.UseWebView = true;
            // The theme comes from the PythonTheme preference, where 1 means dark; the button
            // title names the theme a click would switch to.
            _isDarkTheme = PlayerPrefs.GetInt("PythonTheme", 0) == 1;
            _btnTheme.title = _isDarkTheme ? "浅色外观" : "深色外观";
            // GetKeyboardPlayerPref is called with 1; a result of 1 selects the custom keyboard
            // (radio index 1), and anything else selects the system keyboard (index 0).
            _isDiyKeyboard = _appProxy.GetKeyboardPlayerPref(1) == 1;
            _KeyboardRadioCtl.selectedIndex = _isDiyKeyboard ? 1 : 0;
            _lastSaveCodes = string.Empty;
            _dirTreeNeedReCreate = true;
            _isRunning = false;
            _runOutputInfo.Clear();
            _originCodes = String.Empty;
            _settingsWidget.visible = false;
            _lastHeight = 0;
            hasSetCursorDefault = false;
            if (_isFreeCreation)
            {
                _uiStyleController.SetSelectedPage("pc");
            }

            UpdateShareNodeStatus();
            HandlePromptCount(new TipCount());

            AnswerBuider = BuildAnswer;
            // For free creation and homework editing, the loading popup, if it exists and is on
            // stage, is raised above the other views.
            if (_isFreeCreation || _isEditHomework)
            {
                var popuploadingMediator = Facade.RetrieveMediator("PopupLoadingMediator");
                if (popuploadingMediator != null)
                {
                    var loadingView = popuploadingMediator.ViewComponent as GComponent;
                    if (loadingView != null && loadingView.onStage)
                    {
                        UIUtil.BringViewToFront(loadingView);
                    }
                }
            }

            try
            {
                await FSTask.Delay(100);
                float pythonIdeBeginTime = Time.realtimeSinceStartup;
                // Each stage is awaited before the next in a fixed order (project files, view
                // setup, saved draft), and the progress values 30, 60, 80 and 100 follow that
                // order.
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "下载项目文件...");
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 30);

                bool ret = await InitProjectData();
                // Without a project.json the load stops here; the loading popup is hidden and
                // the load time is not reported.
                if (!ret)
                {
                    Facade.SendNotification("EVT_HIDE_POPUP_LOADING");
                    return;
                }

                OnProjectLoaded();

                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "初始化工程...");
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 60);
                await InitViewData();

                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "下载最近保存的代码...");
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 80);
                await DownloadDraft();

                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "初始化基础组件...");
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 100);
                // Marks the IDE browser as not closed once all loading stages have finished.
                HandleBrowserState(false);
                VeryFacade.Instance.SendNotification("TECH_KEY_ENTER");

                // In the combined mode, only the Scratch IDE is entered, and only when an sb3 URL
                // is given. On this path the loading popup is not hidden, the load time is not
                // reported and IDEReady is not called.
                if (_courseStartInfo.pythonIdeMode == PythonIDEMode.PythonAndScratch)
                {
                    if (!String.IsNullOrEmpty(_courseStartInfo.sb3Url))
                        EnterScratchIDE(_courseStartInfo.sb3Url);
                }
                else
                {
                    await SetFontSize(_fontSize);
                    Facade.SendNotification("EVT_HIDE_POPUP_LOADING");
                    // Load time in whole milliseconds: starting at 12.0 s and finishing at 14.35 s
                    // gives (14.35 - 12.0) * 1000 = 2350.
                    int duration = (int)((Time.realtimeSinceStartup - pythonIdeBeginTime) * 1000);
                    var param = new JsonData()
                    {
                        ["duration"] = duration
                    };
                    var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                    courseProxy?.TrackReportEvent("u3d_ide_load_success_time", param.ToJson());
                    await IDEReady();
                }
                
                // Runs on both mode paths, but only when every earlier stage completed without an
                // exception.
                SetBrowserShowAlpha(true);
            }
            catch (Exception e)
            {
                // A failure in any stage is only logged here; the loading popup is not hidden on
                // this path.
                UnityEngine.Debug.LogErrorFormat("PopupPythonIDE OnRegister exception {0}, {1}", e.ToString(), e.StackTrace);
            }
        }

        public void HandleBrowserState(bool isClose)
        {
            // Has no effect until the browser exists.
            if (_ideBrowser != null) _ideBrowser.IsClose = isClose;
        }

        async FSTask IDEReady()
        {
            // IDEReady contains no awaits, so it completes synchronously once the ids have been
            // sent to the browser.
            SetAssociateParam();
        }

        private void SetAssociateParam()
        {
            MortonLearningProxy biLearningProxy = _courseProxy.LearningProxy;
            long userId = _appProxy.UserId;
            int classId = biLearningProxy.ClassId;//班级id
            int projectId = 19;//默认IDEpython
            int levelId = biLearningProxy.UnitId;//关卡id
            // Ids are joined with double dashes; for example, user 1001, class 22, project 19 and
            // level 5 give "1001--22--19--5".
            string associateParam = userId.ToString() + "--" + classId.ToString() +
                                    "--" + projectId.ToString() + "--" + levelId.ToString();
            string keyFunctionName = "SetCompleterIds";
             // The joined string is passed as a quoted argument to SetCompleterIds; nothing is
             // sent if the browser has not been created.
             _ideBrowser?.EvaluateJavaScript($"{keyFunctionName}(\"{associateParam}\")");
        }

        private void InitTitleInput()
        {
            var inputBg = _titleBar.GetChild("inputProjectName").asCom;
            this.inputTitle = inputBg.GetChild("inputTitle").asTextInput;
            GGraph inputTitleBg = inputBg.GetChild("inputTitleBg").asGraph;
            // Clicking the field's background selects the whole title text.
            inputTitleBg.onClick.Set((() =>
            {
                inputTitle.SetSelection(0, inputTitle.text.Length);
            }));
            inputTitle.onChanged.Set((() =>
            {
                InputStateChanged = true;
            }));

            inputTitleState = inputBg.GetChild("inputTitleState").asImage;
            inputTitleState.visible = false;
            // On focus-out, stage focus moves to the state image. The image is shown for one
            // second only if the text changed, and the change flag is cleared first so a later
            // focus-out with no edits shows nothing.
            inputTitle.onFocusOut.Set(async () =>
            {
                Stage.inst.focus = inputTitleState.displayObject;
                if (InputStateChanged)
                {
                    InputStateChanged = false;
                    inputTitleState.visible = true;
                    await FSTask.Delay(1000);
                    inputTitleState.visible = false;
                }
            });
        }

        protected override async void ShowLoadDraft()
        {
            // The draft prompt appears only for finished units outside a share node; in every
            // other case the board check runs straight away.
            if (_courseProxy.LearningProxy.UnitFinish != 1)
            {
                await CheckBoard();
                return;
            }
            if (_courseProxy.IsInShareNode())
            {
                await CheckBoard();
                return;
            }
            
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            int ret = await UIModule.MsgBox("", "是否继续编写上次的代码？", MsgBoxType.MsgBoxTypeOkCancel, "sb3", null);

			// A result of 0 restarts the project and skips the board check; any other result keeps
			// the draft and then checks the board.
			if (ret == 0)
            {
                ResetProject();
            }
			else
			{
                await CheckBoard();
            }
            UnityEngine.Debug.LogFormat("{0} 是否继续上一次编辑？ {1}", TAG, ret == 0 ? "重新开始" : "继续");
        }

        private bool UnZipProject(byte[] data, string destPath)
        {
            try
            {
                // Entry names are decoded as GB2312, so archives whose names were stored in that
                // encoding unpack with the correct file names.
                using (Stream stream = new MemoryStream(data))
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, false, Encoding.GetEncoding("GB2312")))
                {
                    // 删除旧目录
                    string projectDir = destPath;
                    // The destination is deleted with all its contents before unpacking, so no
                    // files from an older package remain; if unpacking then fails, the folder is
                    // left partly filled.
                    if (Directory.Exists(projectDir))
                    {
                        Directory.Delete(projectDir, true);
                    }
                    Directory.CreateDirectory(projectDir);
                    // The root ends in a separator, so a sibling folder such as project2 does not
                    // pass the prefix test for project.
                    string projectRoot = Path.GetFullPath(projectDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;

                    // 解压到新目录
                    foreach (var entry in archive.Entries)
                    {
                        string name = entry.FullName.Replace("\\", "/");
                        // Each entry path is resolved to a full path; entries that resolve outside
                        // the root, such as ../x.py, are logged and skipped.
                        string entryPath = Path.GetFullPath(projectDir + "/" + name);
                        if (!entryPath.StartsWith(projectRoot, StringComparison.Ordinal))
                        {
                            UnityEngine.Debug.LogWarningFormat("PythonMortonViewController UnZipProject skip entry {0}", entry.FullName);
                            continue;
                        }
                        var destFile = new FileInfo(entryPath);

                        if (!destFile.Directory.Exists)
                        {
                            destFile.Directory.Create();
                        }
                        // Entries whose names end in a slash have an empty file name, so only
                        // their folder is created.
                        var fileName = Path.GetFileName(name);
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            using (var target = entry.Open())
                            using (var ms = new MemoryStream())
                            {
                                // Each entry is copied whole into memory and then written to disk
                                // in one call.
                                target.CopyTo(ms);
                                byte[] bytes = ms.ToArray();
                                File.WriteAllBytes(entryPath, bytes);
                            }
                        }
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("PythonMortonViewController UnZipProject exception {0}", e.ToString());
                return false;
            }
        }

        private void OnProjectDownload(long downloadedSize, long totalSize)
        {
            // A total of zero would mean dividing by zero below, so no progress is reported in
            // that case.
            if (totalSize == 0) return;

            // Multiplying before dividing keeps integer precision; for example, 512 of 2048 bytes
            // gives 100 * 512 / 2048 = 25.
            int percentage = (int)(100 * downloadedSize / totalSize);
            string downloadedSizeStr = Utils.HumanReadableSize(downloadedSize);
            string totalSizeStr = Utils.HumanReadableSize(totalSize);
            Facade.SendNotificationImmediately("UI_LOADING_TEXT", "下载工程数据中 " + downloadedSizeStr + "/" + totalSizeStr + "...");
            Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", percentage);
        }

        private async FSTask<byte[]> DownloadProject(string projectUrl)
        {
            var request = new HTTPRequest(new Uri(projectUrl));
            // Caching is disabled, so every call fetches the package from the server again.
            request.DisableCache = true;
            request.OnDownloadProgress += (
                HTTPRequest req,
                long downloaded,
                long length) => OnProjectDownload(downloaded, length);
            var response = await request.GetHTTPResponseAsync();
            return response.Data;
        }

        private JsonData GetProjectCfg()
        {
            string projectCfgFile = ProjectPath + "/project.json";
            // A missing file returns null, which InitProjectData treats as needing a download.
            if (!File.Exists(projectCfgFile))
                return null;
            return JsonMapper.ToObject(File.ReadAllText(projectCfgFile));
        }

        private string _openingFile;
        private string _openingFileContent;
        private string defaultCodeFromServer;

        private void InitPythonOnlyView()
        {
        }

        private void InitPyAndScratchView()
        {
        }

        private async FSTask<bool> InitProjectData()
        {
            UnityEngine.Debug.Log($"courseStartInfo {_courseStartInfo.ToString()}");
            string projectName = string.Empty;
            string projectUrl = string.Empty;
            _isEditHomework = false;
            // The tid from the start info is kept unless the reward branch below replaces it.
            _projectTid = _courseStartInfo.pythonProjectTid;
            // A project URL given in the start info takes priority; otherwise, reward info marks
            // this as homework editing and supplies the package.
            if (!string.IsNullOrEmpty(_courseStartInfo.pythonIdeProject))
            {
                projectName = _courseStartInfo.pythonIdeName;
                projectUrl = _courseStartInfo.pythonIdeProject;
            }
            else if (_courseProxy.CurRewardInfo != null)
            {
                _isEditHomework = true;
                long nextUnitId = _courseProxy.CurRewardInfo.rewardUnitId;
                var nextUnitInfo = _courseProxy.GetJumpUnitInfo(nextUnitId);
                // Edited homework uses a folder named after the jump unit; for example, unit 305
                // gives 305_edit.
                projectName = nextUnitInfo.UnitId.ToString() + "_edit";
                // In an edit node, the read-only package is used; elsewhere, the IDE package is
                // used, replaced on macOS or Windows by its platform variant when that variant is
                // non-empty.
                if (_courseProxy.IsInEditNode())
                {
                    projectUrl = _courseProxy.CurRewardInfo.readOnlyProjectUrl;
                }
                else
                {
                    projectUrl = _courseProxy.CurRewardInfo.projectUrlIde;
                    if (UnityEngine.Application.platform == RuntimePlatform.OSXPlayer)
                    {
                        if (!String.IsNullOrEmpty(_courseProxy.CurRewardInfo.projectUrlIdeMac))
                        {
                            projectUrl = _courseProxy.CurRewardInfo.projectUrlIdeMac;
                        }
                    }
                    else if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer)
                    {
                        if (!String.IsNullOrEmpty(_courseProxy.CurRewardInfo.projectUrlIdeWin))
                        {
                            projectUrl = _courseProxy.CurRewardInfo.projectUrlIdeWin;
                        }
                    }
                }
                _projectTid = _courseProxy.CurRewardInfo.rewardTid;
            }
            // If neither source supplies a name, the shared folder python_ide is used.
            if (String.IsNullOrEmpty(projectName))
            {
                projectName = "python_ide";
            }
            // A built-in package URL is chosen only on macOS and Windows; on other platforms an
            // empty URL stays empty.
            if (String.IsNullOrEmpty(projectUrl))
            {
                if (UnityEngine.Application.platform == RuntimePlatform.OSXPlayer)
                {
                    projectUrl = "https://res.example/python/release/mac/1.8/project.zip";         
                }
                else if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    projectUrl = "https://res.example/python/release/win7/1.8/project.zip";
                }
                
            }
            UnityEngine.Debug.LogFormat("@dev {0} {1}", projectName, projectUrl);
            // The local folder is derived from the project name, e.g. .../python/305_edit.
            ProjectPath = UnityEngine.Application.persistentDataPath + "/python/" + projectName;
            if (UnityEngine.Application.platform == RuntimePlatform.OSXPlayer)
            {
                // On macOS, the last nine characters of the data path are removed and python/ is
                // appended with no separator in between.
                ProjectPath = UnityEngine.Application.persistentDataPath.Remove(UnityEngine.Application.persistentDataPath.Length - 9)
                    + "python/" + projectName;
            }

            bool shouldDownloadProject = false;
            var cfg = GetProjectCfg();
            if (cfg == null)
            {
                UnityEngine.Debug.LogWarningFormat("PopupPythonIDE InitProjectData - 本地无project.json，需要下载项目包");
                shouldDownloadProject = true;
            }
            else
            {
                // develop-url is read without a presence check, while a missing develop-version
                // counts as 0.0.0.
                string localProjectUrl = cfg["develop-url"].ToString();
                string localProjectVersion = "0.0.0";
                if (cfg.Keys.Contains("develop-version"))
                {
                    localProjectVersion = cfg["develop-version"].ToString();
                }
                UnityEngine.Debug.LogFormat("PopupPythonIDE InitProjectData - 本地配置下载地址：{0}", localProjectVersion);
                UnityEngine.Debug.LogFormat("PopupPythonIDE InitProjectData - 服务器配置下载地址：{0}", projectName);
                // A download is needed when the stored URL differs from the chosen one or the
                // stored version differs from the fixed version string; a missing version always
                // differs.
                shouldDownloadProject = (localProjectUrl != projectUrl) || ("2.0.1" != localProjectVersion);
            }
            if (UnityEngine.Application.platform == RuntimePlatform.OSXPlayer)
            {
                // On macOS the package is always downloaded, whatever the local config says.
                shouldDownloadProject = true;
                UnityEngine.Debug.LogFormat("@dev {0} {1}", projectName, projectUrl);
            }
            if (shouldDownloadProject)
            {
                try
                {
                    byte[] data = await DownloadProject(projectUrl);
                    // Unzipping runs on a thread-pool task and is awaited before the config is
                    // read again from the newly written files.
                    var _t = Task.Run(() => { UnZipProject(data, ProjectPath); });
                    await _t;
                    cfg = GetProjectCfg();
                    // The version is set on the in-memory config object returned by GetProjectCfg.
                    cfg["develop-version"] = MortonCfg.ServerPythonIDEVersion;
                }
                catch (Exception e)
                {
                    // A failed download or reread is only logged; cfg keeps the value it held at
                    // that point, so an earlier local config still lets the load continue.
                    UnityEngine.Debug.LogErrorFormat("PopupPythonIDE InitProjectData -  DownloadProject PythonIDE Offline exception {0}", e.ToString());
                }
            }
            if (UnityEngine.Application.platform == RuntimePlatform.OSXPlayer)
            {
                // The /project suffix is added only after the config reads above, so later file
                // access on macOS goes to the unpacked subfolder.
                ProjectPath += "/project";
            }
            // Returns true whenever some config is available, whether freshly downloaded or
            // already on disk.
            return cfg != null;
        }

        private async FSTask InitViewData()
        {
            string projectName = string.Empty;
            if (!string.IsNullOrEmpty(_courseStartInfo.pythonIdeProject))
                projectName = _courseStartInfo.pythonIdeName;
            if (String.IsNullOrEmpty(projectName))
            {
                projectName = "python_ide";
            }
            if ((_projectTid != 0))
            {
                if (_courseProxy.IsInShareNode((int) _projectTid))
                {
                    projectName = projectName + "_readonly";
                }
            }

            // 只有python环境
            if (_courseStartInfo.pythonIdeMode == PythonIDEMode.PythonOnly)
            {
                InitPythonOnlyView();
            }
            else if (_courseStartInfo.pythonIdeMode == PythonIDEMode.PythonAndScratch)
            {
                InitPyAndScratchView();
            }
        }
    }
}

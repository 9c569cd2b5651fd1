using FairyGUI;
using DG.Tweening;
using LitJson;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Timers;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;
using ZenFulcrum.EmbeddedBrowser;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    public partial class CppHardwareViewController : ScratchMortonViewController
    {
        private const string TAG = "CppHardwareViewController";

        /// <summary>Writes a debug line to the log, tagged with this view's name.</summary>
        private static void LOGD(string message)
        {
            UnityEngine.Debug.Log($"[{TAG}] {message}");
        }
        // web ide 对应提供给 scratch 的浏览器名
        private const string BrowserDisplayName = "#browser#";
        private const int WEBVIEW_CHANGEFONT_CONTEXT = 1;
        private const int WEBVIEW_SHOWHINT_CONTEXT = 2;
        private const int WEBVIEW_UPLOAD_CONTEXT = 3;
        private const string ControlBoardResetPython =
            "import protocol as p" +
            "\nimport time" +
            "\nimport machine" +
            "\nfrom machine import Pin, SPI" +
            "\nimport st7789" +
            "\nimport hal" +
            "\nmachine.freq(240000000)" +
            "\nspi = SPI(2, baudrate=31250000, polarity=0, phase=0, sck=Pin(hal.gpio_map['tft_sck']), mosi=Pin(hal.gpio_map['tft_mosi']), miso=Pin(hal.gpio_map['tft_miso']))" +
            "\ntft = st7789.ST7789(spi, 128, 160, reset=Pin(hal.gpio_map['tft_rest'], Pin.OUT), cs=Pin(hal.gpio_map['tft_cs'], Pin.OUT), dc=Pin(hal.gpio_map['tft_dc'], Pin.OUT), backlight=Pin(hal.gpio_map['tft_bgl'], Pin.OUT), rotation=1)" +
            "\ntft.inversion_mode(False)" +
            "\ntft.init()" +
            "\ntft.fill(st7789.BLACK)" +
            "\nrev_len = p.uart_write(0x0f, bytearray([1]))" +
            "\nif rev_len != 1:" +
            "\n    time.sleep_ms(20)" +
            "\n    rev_len = p.uart_write(0x0f, bytearray([1]))\n";
        private byte[] ControlBoardResetBytes = null;
        private string ControlBoardResetBase64String = null;
        private Action<string> setIframeDomInfoDelegate = null;
        private string receiveMsg;
        private float m_check_keyoard_hight_time;
        private CannelTaskQuene onlineCompileTaskQuene;

        /// <summary>Opens the compiling popup, whose answer steers onlineCompileTaskQuene.</summary>
        public void ShowCompileTipPop() => HardwareCompileTip.Show(Facade, () => onlineCompileTaskQuene, _courseProxy);
        private CannelTaskQuene cppRunTaskQuene;
        private CppHardwareCourseStartInfo _courseStartInfo;
        private GComponent _rootView;
        private GComponent _missionView;
        private GComponent _codeView;
        private GComponent _outputView;
        private GComponent _stageView;
        private GComponent _titleBar;
        private PythonQuickInput _quickInput = null;
        private GComponent _settingsWidget;
        private string localTimeFileName = "config.txt";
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
            "MsgBoxStyle3.Common",
            "MsgBoxStyle4.Common",
            "MsgBoxStyle6.Common",
            "PopupBluetoothKeyboardTips.PythonIDE",
            "PopupUnitFinish.Morton",
            "PopupChallengeComplete.Morton",
            "PopupVideo.Morton",
            "PopupShareScreen.Morton"
        };
        private string ProjectPath = UnityEngine.Application.persistentDataPath + "/python/project";
        private string CachePath = UnityEngine.Application.persistentDataPath + "/python/cache";

        private bool _isRunning = false;

        public static string CodeIDEServer
        {
            get
            {
                PythonWebServer.ServerPath = CppConstDefine.WebCodeType;
                return PythonWebServer.GetHttpUrl() + "ide.html";
            }
        }

        private GImage _ideWebviewCom;
        private EmbeddedBrowser _ideBrowser;

        private GList _terminalOutputList;
        private System.Timers.Timer _outputTimer;
        private System.Timers.Timer _errorTimer;
        private PrefabCode _prefabCode;
        private RegConfig _regConfig;
        private GObject _splitLine;
        private bool _hardwareInited = false;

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
        private Controller _rightPosCtrl = null;
        private GTextField _courseName;
        private GButton _runBtn;
        private Controller _runController = null;
        private string _originCodes = null;
        private int _clickDownloadCount = 0;
        private GObject _codeViewGrp;
        private GObject _terminalViewGrp;

        private bool _isDarkTheme = false;
        private bool _isDiyKeyboard = true;
        private string _lastSaveCodes;
        private string _boardErrorStr;
        private bool _mouseDownWebview = false;
        private bool _downloadSuccess = false;
        private bool _receivedBoardError = false;
        private GComponent _outputItemCom;
        private GTextInput _textInputCom;
        private bool _isHintShowing = false;
        private bool _isOutputWaiting = false;
        private bool _isErrorWaiting = false;
        private FontSize _fontSize = FontSize.Mid;
        private float _saveInterval = 10;
        private float _saveTimer = 0;
        private float _snapTimer = 0;
        private float _stateTimer = 0;
        private float _endOfStreamTimer;
        private float _oneSecondTimer = 0;
        private float _hintShowTimer = 0;
        private int _downloadSuccessTimer = 0;
        protected Func<string, int, int, string, int, int, IQuestionAnswer> AnswerBuider = null;
        private string _originFreeCreationTitle = string.Empty;
        private List<OutputInfo> _runOutputInfo = new List<OutputInfo>();
        public PromptTipsView tipsView => _classViewController.PromptTipsView;
        public EmbeddedBrowser IdeBrowser => _ideBrowser;
        private Process _pythonProcess = null;
        private StringBuilder _outputSB = new StringBuilder();
        private char[] _outputBuffer = new char[1];
        private bool _endOfStream = true;
        private GComponent _ideView;
        private Controller _ideModeCtl;

        // 工程文件数据
        private bool _openDeviceReturned = false;
        private Controller _dirViewCtl;
        private List<string> _fileTabListData = new List<string>();
        private GTextField _loadingText;
        private GList _fileTabList;
        private bool _replIdle = false;
        private bool _dirTreeNeedReCreate = false;
        private string _openingFile;
        private string _openingFileContent = null;
        private string defaultCodeFromServer;
        private ImgTxtMixViewControl _missionContentCtl;

        private ConvertResult _cppToPythonConvertResult = new ConvertResult();
        private bool _promptTipsVisible = true;
        private bool _downloading = false;
        private bool isIdeFocus = false;
        protected bool hasSetCursorDefault = false;
        private readonly List<AnswerBuildParam.Builder> _answerParamBuilders = new List<AnswerBuildParam.Builder>();
        private int preLineCount = 0;
        private int codeLineCount = 0;
        private int rearLineCount = 0;
        private int _lastHeight = 0;
        public CppHardwareViewController(GComponent view, VeryFS.Framework.Runtime.MVC.VeryMediator mediator) : base(view, mediator)
        {
        }


        protected override void InitAirTestDelegate()
        {
            PocoCustomListener pocoCustomListener = UnityEngine.Object.FindObjectOfType<PocoCustomListener>();
            if (pocoCustomListener == null)
            {
                return;
            }
            pocoCustomListener.SetTextDelegate = delegate (string txt)
            {
                if (!_quickInput.useDiyKeyboard)
                    SetEditorString(txt);
            };
            pocoCustomListener.GetDomInfoDelegate = async (string xPath, string browserName, int iframe) =>
            {
                xPath = Base64Decoder.Base64Encode(xPath);
                xPath = "\"" + xPath + "\"";
                string domInfo = string.Empty;
                bool callbackFlag = false;
                int waitTime = 0;
                EmbeddedBrowser embeddedBrowser = null;
                switch (browserName)
                {
                    case "ide":
                        embeddedBrowser = _ideBrowser;
                        break;
                }
                setIframeDomInfoDelegate = null;
                if (iframe == 1)
                {
                    setIframeDomInfoDelegate = delegate (string data)
                    {
                        if (!UnityEngine.Application.isMobilePlatform)
                        {
                            data = System.Uri.UnescapeDataString(data);
                        }
                        domInfo = data;
                        callbackFlag = true;
                    };
                }
                if (embeddedBrowser != null)
                {
                    embeddedBrowser.EvaluateJavaScript(string.Format("GetDomInfo({0},{1})", xPath, iframe), delegate (string data)
                    {
                        if (iframe == 0)
                        {
                            domInfo = data;
                            callbackFlag = true;
                        }

                    });
                }
                while (!callbackFlag && waitTime < 3000)
                {
                    waitTime += 200;
                    await VeryFS.Utilities.Async.FSTask.Delay((int)200);
                }
                if (waitTime >= 3000)
                {
                    UnityEngine.Debug.Log("AirTest GetDomInfo time out");
                }
                return Base64Decoder.Decode(domInfo);
            };

            pocoCustomListener.GetCodeDelegate = async () =>
            {
                string cppCodes = await SaveEditingFile();
                await CppToPython(cppCodes);
                UnityEngine.Debug.Log($"{TAG} convert result: errCode:{_cppToPythonConvertResult.errorCode}, result:{_cppToPythonConvertResult.result}");
                string pyCodes = string.Empty;
                if (_cppToPythonConvertResult.errorCode == 0)
                {
                    pyCodes = _cppToPythonConvertResult.result;
                }

                string directoryPath = GetCacheDirectoryPath();
                string[] allFiles = Directory.GetFiles(directoryPath, "*.py", SearchOption.AllDirectories);
                var codesJson = new JsonData();
                codesJson.SetJsonType(JsonType.Array);
                foreach (string file in allFiles)
                {
                    var oneFile = new JsonData();
                    string fileName = Path.GetFileName(file);
                    oneFile["name"] = fileName;
                    string code = File.ReadAllText(file);

                    oneFile["content"] = Base64Decoder.Base64Encode(code);
                    codesJson.Add(oneFile);
                }
                pyCodes = AssembleCodes(pyCodes);

                var mainFile = new JsonData();
                mainFile["name"] = "main.py";
                mainFile["content"] = Base64Decoder.Base64Encode(pyCodes);
                codesJson.Add(mainFile);

                return codesJson.ToJson();
            };

            AirTestEntry a_entity = UnityEngine.Object.FindObjectOfType<AirTestEntry>();
            if (a_entity != null)
            {
                Browser.onAnyBrowserCreated += a_entity.OnAnyBrowserCreated;
                Browser.onAnyBrowserDestroyed -= a_entity.OnAnyBrowserDestroyed;
                Browser.onAnyBrowserDestroyed += a_entity.OnAnyBrowserDestroyed;
            }

        }
        public override void OnCreate()
        {
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            CachePath = UnityEngine.Application.persistentDataPath + "/python/cache";

            CachePath += string.Format("/{0}", _appProxy.UserId);
            if (!Directory.Exists(CachePath))
            {
                Directory.CreateDirectory(CachePath);
                File.WriteAllText(CachePath + "/注意.txt", "这个目录存放了python课的代码，删除后，以前编写的python代码都将会消失。");
            }

            _rootView = (ViewComponent as PopupWindow).contentPane;

            _missionView = _rootView.GetChild("mission").asCom;
            _codeView = _rootView.GetChild("code").asCom;
            _codeView.GetChild("btnBrowser").asButton.onClick.Add(OnClickBtnBrowser);
            _codeView.GetChild("btnBrowser").displayObject.name = BrowserDisplayName; // 给 js 调用
            _fileTabList = _codeView.GetChild("fileTabList").asList;
            _outputView = _rootView.GetChild("terminal").asCom;
            _stageView = _rootView.GetChild("stage").asCom;
            _titleBar = _rootView.GetChild("titleBar").asCom;

            _missionView.GetChild("content").asCom.clipSoftness = new Vector2();

            #region 标题栏

            _ideModeCtl = _rootView.GetController("ideMode");

            _courseName = _titleBar.GetChild("courseName").asTextField;

            _btnImport = _titleBar.GetChild("btn_import").asButton;
            _btnImport.onClick.Add(OnClickImport);

            _btnShowTip = _titleBar.GetChild("btn_tip").asButton;
            _btnShowTip.onClick.Set(OnClickBtnShowPromptTip);

            _btnExport = _titleBar.GetChild("btn_export").asButton;
            _btnExport.onClick.Add(OnClickExport);
            _rightPosCtrl = _titleBar.GetController("rightPos");

            _settingsWidget = _rootView.GetChild("settingsWidget").asCom;

            _btnSettings = _titleBar.GetChild("btn_settings").asButton;
            _btnSettings.onClick.Add(OnClickSettings);

            _btnTheme = _settingsWidget.GetChild("btn_theme").asButton;
            _btnTheme.onClick.Add(OnClickTheme);

            //隐藏复位盒子按钮
            _settingsWidget.GetController("hasDiy").selectedIndex = 0;

            // 0 系统键盘
            // 1 编程键盘
            _KeyboardRadioCtl = _settingsWidget.asCom.GetController("useDiyGrp");
            _KeyboardRadioCtl.onChanged.Add(OnClickUseDiyKeyboard);

            _settingsWidget.GetChild("btnDiy").asButton.onClick.Add(async delegate
            {
                VeryFacade.Instance.ShowHint("编程键盘已成功切换为【核桃键盘】");
            });

            _settingsWidget.GetChild("btnSys").asButton.onClick.Add(async delegate
            {
                VeryFacade.Instance.ShowHint("编程键盘已成功切换为【系统键盘】");
            });

            _btnMenu = _titleBar.GetChild("btn_menu").asButton;
            _btnBack = _titleBar.GetChild("btn_exit").asButton;
            _btnQuit = _titleBar.GetChild("btn_quit").asButton;
            _btnMenu.onClick.Add(ShowSceneMenuAsync);
            _btnBack.onClick.Add(OnClickBack);
            _btnQuit.onClick.Add(OnFreeClickBack);

            _titleBar.GetChild("btn_save").asButton.onClick.Add(OnClickSave);
            _titleBar.GetChild("btn_quitHomework").asButton.onClick.Add(OnFreeClickBack);

            //复位盒子
            _rootView.GetChild("btn_reset").asButton.onClick.Add(OnClickReset);

            _btnComplete = _rootView.GetChild("btn_finish").asButton;
            _btnComplete.onClick.Add(OnClickBtnComplete);
            #endregion

            #region 操作面板

            _fontSizeRadioCtl = _settingsWidget.asCom.GetController("radioGrp");
            _fontSizeRadioCtl.onChanged.Add(async delegate
            {
                var selectIndex = _fontSizeRadioCtl.selectedIndex;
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


            #endregion

            _ideWebviewCom = _codeView.GetChild("contentbgPC").asImage;
            _quickInput = PythonQuickInput.NewPythonQuickInput(null, this, _rootView, _ideWebviewCom);

            //对接python quick input
            _quickInput.SetEditorStatusFuncName = "SetEditorStatus";


            #region 终端

            _terminalOutputList = _outputView.GetChild("outputList").asList;
            _terminalOutputList.itemRenderer = RenderTerminalOutput;
            _terminalOutputList.SetVirtual();
            _terminalOutputList.onClick.Add(OnClickTerminal);
            #endregion

            #region 右下角操作按钮

            _btnDownload = _rootView.GetChild("btn_download").asButton;
            _btnDownload.onClick.Set(OnClickDownload);

            #endregion


            #region 弹窗背景

            _mask = _rootView.GetChild("mask").asGraph;
            _mask.onClick.Set(OnClickMask);
            #endregion

            InitMsgBox(_rootView);
            InitFinishShareButton(_rootView);
            InitTitleInput();
            ControlBoardResetBytes = Encoding.UTF8.GetBytes(ControlBoardResetPython);
            ControlBoardResetBase64String = Convert.ToBase64String(ControlBoardResetBytes);

            InitLiveCourse();
        }

        public override async void OnRegister(object[] args)
        {
            _courseStartInfo = (CppHardwareCourseStartInfo)args[0];
            _isHomework = _courseStartInfo.isHomework;
            base.OnRegister(args);

            UIPopup.OnPopupShow += HandlePopupShow;
            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) Utils.SetResolution(1f);

            _isFreeCreation = _courseStartInfo.isFreeCreation;
            isIdeFocus = false;
            _downloading = false;
            _boardErrorStr = string.Empty;
            _appProxy.Status = AppStatus.LOADING;
            _clickDownloadCount = 0;
            _nextSceneId = -1;
            _downloadSuccess = false;
            _downloadSuccessTimer = 0;
            _isHintShowing = false;
            _promptTipsVisible = true;

            // uis网络坏境加载uis文件
            _courseProxy.UseWebView = true;

            _isDarkTheme = (PlayerPrefs.GetInt("PythonTheme", 0) == 1);
            _btnTheme.title = _isDarkTheme ? "浅色外观" : "深色外观";

            _isDiyKeyboard = _appProxy.GetKeyboardPlayerPref(1) == 1;
            _KeyboardRadioCtl.selectedIndex = _isDiyKeyboard ? 1 : 0;
            _lastSaveCodes = string.Empty;
            _dirTreeNeedReCreate = true;
            _isRunning = false;
            _runOutputInfo.Clear();
            _originCodes = string.Empty;
            _settingsWidget.visible = false;
            _lastHeight = 0;
            _hardwareInited = false;
            hasSetCursorDefault = false;
            if (_isFreeCreation)
            {
                _uiStyleController.SetSelectedPage("pc");
            }

            UpdateShareNodeStatus();
            HandlePromptCount(default);

            AnswerBuider = BuildAnswer;
            if (_isFreeCreation || _isEditHomework)
            {
                var popuploadingMediator = Facade.RetrieveMediator("PopupLoadingMediator");
                if (popuploadingMediator != null)
                {
                    var view = popuploadingMediator.ViewComponent as GObject;
                    if (view != null && view.onStage)
                    {
                        UIUtil.BringViewToFront(view);
                    }
                }
            }

            try
            {
                await VeryFS.Utilities.Async.FSTask.Delay(100);
                float pythonIdeBeginTime = Time.realtimeSinceStartup;
                await CheckJsCodeUpdate();
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "下载项目文件...");
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 30);
                var ret = await InitProjectData();
                if (!ret)
                    return;
                OnProjectLoaded();
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "初始化工程...");
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 60);
                await InitViewData();

                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "下载最近保存的代码...");
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 80);
                await DownloadDraft();

                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "初始化基础组件...");
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 100);

                VeryFacade.Instance.SendNotification("TECH_KEY_ENTER", null);
                if (_courseStartInfo.pythonIdeMode == PythonIDEMode.PythonAndScratch)
                {
                    if (!string.IsNullOrEmpty(_courseStartInfo.sb3Url))
                        EnterScratchIDE(_courseStartInfo.sb3Url);
                }
                else
                {
                    Facade.SendNotification("EVT_HIDE_POPUP_LOADING");
                    var duration = (int)((Time.realtimeSinceStartup - pythonIdeBeginTime) * 1000);
                    var param = new JsonData()
                    {
                        ["duration"] = duration
                    };

                    var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                    courseProxy?.TrackReportEvent("u3d_ide_load_success_time", param.ToJson());
                    await IDEReady();
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("PopupPythonIDE OnRegister exception {0}, {1}", e.ToString(), e.StackTrace);
            }
        }

        async VeryFS.Utilities.Async.FSTask IDEReady()
        {
        }

        private void SetAssociateParam()
        {
            var learningProxy = _courseProxy.LearningProxy;
            var userId = _appProxy.UserId;
            var classId = learningProxy.ClassId;
            var roomType = 19;
            var unitId = learningProxy.UnitId;
            var associateParam = userId.ToString() + "--" + classId.ToString() + "--" + roomType.ToString() + "--" + unitId.ToString();
            var jsFunctionName = "SetCompleterIds";
            _ideBrowser?.EvaluateJavaScript($"{jsFunctionName}(\"{associateParam}\")");
        }

        private void InitTitleInput()
        {
            var titleInputCom = _titleBar.GetChild("inputProjectName").asCom;
            inputTitle = titleInputCom.GetChild("inputTitle").asTextInput;
            GGraph gGraph = titleInputCom.GetChild("inputTitleBg").asGraph;

            //设置输入框全选
            gGraph.onClick.Set(() =>
            {
                inputTitle.SetSelection(0, inputTitle.text.Length);
            });

            //设置输入框状态显示状态
            inputTitle.onChanged.Set(() =>
            {
                InputStateChanged = true;
            });

            //设置输入框状态控件
            inputTitleState = titleInputCom.GetChild("inputTitleState").asImage;
            inputTitleState.visible = false;
            inputTitle.onFocusOut.Set(async () =>
            {
                Stage.inst.focus = (inputTitleState.displayObject as DisplayObject);
                if (!InputStateChanged) return;
                InputStateChanged = false;
                inputTitleState.visible = true;
                await VeryFS.Utilities.Async.FSTask.Delay(1000);
                inputTitleState.visible = false;
            });
        }

        /// <summary>
        /// 显示加载作品弹窗
        /// </summary>
        protected override async void ShowLoadDraft()
        {
            if (_courseProxy.LearningProxy.UnitFinish == 1) //1:已学习，0:未学习，-1:表示未学习之前的内容
            {
                if (_courseProxy.IsInShareNode())
                {
                    await CheckBoard();
                    return;
                }

                Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");

                int ret = await UIModule.MsgBox("", "是否继续编写上次的代码？", MsgBoxType.OkCancel, "sb3");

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
            else
            {
                await CheckBoard();
            }
        }



        private bool UnZipProject(byte[] data, string destPath)
        {
            try
            {
                using (Stream ms = new MemoryStream(data))
                {
                    using (var zipFile = new ZipArchive(ms, ZipArchiveMode.Read, false, Encoding.GetEncoding("GB2312")))
                    {
                        string extractFilePath = destPath;
                        if (Directory.Exists(extractFilePath))
                        {
                            Directory.Delete(extractFilePath, true);
                        }
                        Directory.CreateDirectory(extractFilePath);
                        string extractRootPath = Path.GetFullPath(extractFilePath + "/");
                        foreach (ZipArchiveEntry item in zipFile.Entries)
                        {
                            string name = item.FullName;
                            name = name.Replace("\\", "/");
                            string entryFullPath = Path.GetFullPath(extractFilePath + "/" + name);
                            if (!entryFullPath.StartsWith(extractRootPath, StringComparison.Ordinal))
                            {
                                UnityEngine.Debug.LogErrorFormat("CppHardwareViewController UnZipProject skip entry outside destination {0}", item.FullName);
                                continue;
                            }
                            FileInfo file = new FileInfo(extractFilePath + "/" + name);
                            if (!file.Directory.Exists)
                            {
                                file.Directory.Create();
                            }
                            string extractFileName = Path.GetFileName(name);
                            if (!string.IsNullOrEmpty(extractFileName))
                            {
                                using (Stream s = item.Open())
                                using (MemoryStream ms1 = new MemoryStream())
                                {
                                    s.CopyTo(ms1);
                                    var dataTemp = ms1.ToArray();
                                    File.WriteAllBytes(extractFilePath + "/" + name, dataTemp);
                                }
                            }
                        }
                        return true;
                    }

                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("CppHardwareViewController UnZipProject exception {0}", e.ToString());
                return false;
            }
        }
        private void OnProjectDownload(long downloadedSize, long totalSize)
        {
            if (totalSize == 0)
                return;
            var progress = (int)(downloadedSize * 100 / totalSize);
            var downloadSizeText = Utils.HumanReadableSize(downloadedSize);
            var totalSizeText = Utils.HumanReadableSize(totalSize);
            Facade.SendNotificationImmediately("UI_LOADING_TEXT", "下载工程数据中 " + downloadSizeText + "/" + totalSizeText + "...");
            Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", progress);
        }
        private async VeryFS.Utilities.Async.FSTask<byte[]> DownloadProject(string projectUrl)
        {
            UnityWebRequest www = null;

            if (_appProxy.UseWsProject == false)
                www = new UnityWebRequest(CppConstDefine.IP + projectUrl, "GET", new DownloadHandlerBuffer(), null);
            else
                www = new UnityWebRequest("ws://" + CppConstDefine.IP + projectUrl, "GET", new DownloadHandlerBuffer(), null);

            Utils.AddRequestHeaders(www); //添加公共header
            www.SetRequestHeader("Accept-Encoding", "gzip");
#if UNITY_2021
            await www.SendWebRequest().WaitForSeconds(1.0f, this.OnProjectDownload);
#else
            www.SendWebRequest();
            while (!www.isDone)
            {
                await VeryFS.Utilities.Async.FSTask.Delay(100);
                this.OnProjectDownload((long)www.downloadedBytes, (long)www.downloadProgress);
            }
#endif
            if (www.result != UnityWebRequest.Result.Success)
            {
                UnityEngine.Debug.LogError("DownloadProject error=" + www.error);
                return null;
            }
            return www.downloadHandler.data;
        }

        private JsonData GetProjectCfg()
        {
            string cfgFilePath = ProjectPath + "/project.json";
            if (!File.Exists(cfgFilePath))
                return null;

            return JsonMapper.ToObject(File.ReadAllText(cfgFilePath));
        }
        private void InitPythonOnlyView()
        {
        }

        private void InitPyAndScratchView()
        {
        }
    }
}

/*
 * Runs a Python coding IDE inside embedded browsers, and also hosts an AI chat web page plus the
 * robot-dog and virtual-avatar modes. The AI page is built on first use by RunAIGC and
 * CreateAIGCWeb. OnPageLoaded then injects a bridge script and registers __OnH5Msg, guarded by
 * isInitWebFun, and OnIFrameH5Msg decodes each message and routes it to recording, closing,
 * submitting, tracking or IME-cursor handlers. Robot-dog setup runs OnAiDogCreate before
 * OnAiDogRegister, and AIDogOnRemove undoes its timer and delegate. Avatar mode wires a submit
 * button and a browser callback that forwards commands to Player3DController. Most paths share
 * _pythonComminInfo, the browser fields and isInitWebFun.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using PureMVC.Interfaces;
using ScratchIDE.Proxy;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        private const string TAG = "[PythonMortonSoftViewController]";
        private const string BrowserDisplayName = "#browser#";

        /// <summary>
        /// Gives the IDE page the keyboard (or takes it away). The IME is switched off when the
        /// page loses the keyboard and no FairyGUI text field holds the touch; with the keyboard,
        /// a locked English input forces it on, otherwise it is left on Auto.
        /// </summary>
        public void SetIdeFocused(bool flag)
        {
            if (_ideBrowser == null) return;
            // Only the desktop wrapper exposes a native browser. For any other EmbeddedBrowser,
            // nativeBrowser is null and the pointer component lookup is skipped.
            var nativeBrowser = (_ideBrowser as PCEmbeddedBrowser)?.NativeBrowser;
            var eventTarget = nativeBrowser != null ? nativeBrowser.GetComponent<ZenFulcrum.EmbeddedBrowser.PointerFairyGUI>() : null;
            // Records whether the page held the keyboard before this call. A missing event target
            // counts as having had input, so losing focus can still switch the IME off.
            bool hadInput = eventTarget == null || eventTarget.enableInput;
            eventTarget?.SetKeyboardEnable(flag);
            // Example: the page had the keyboard, flag is false and the touch is on a plain
            // button, so the IME goes Off. If the touch is on an InputTextField, the IME mode is
            // left alone so that field keeps composing.
            if (hadInput && !flag && !(Stage.inst.touchTarget is InputTextField))
            {
                UnityEngine.Input.imeCompositionMode = IMECompositionMode.Off;
            }
            else if (flag)
            {
                // When _pythonComminInfo is not set yet, the null test picks Auto.
                UnityEngine.Input.imeCompositionMode = _pythonComminInfo != null && _pythonComminInfo.lockEnglishInput
                    ? IMECompositionMode.On
                    : IMECompositionMode.Auto;
            }
        }

        /// <summary>
        /// Shows or hides the IDE page on mobile devices, where the native web view lies over the
        /// UI (e.g. hidden while a loading cover or a shared node is shown). Desktop builds draw the
        /// page inside the UI and are not changed.
        /// </summary>
        private void SetBrowserShowOnMobile(bool show)
        {
            if (!UnityEngine.Application.isMobilePlatform || _ideBrowser == null) return;
            _ideBrowser.SetVisible(show);
        }
        private const string ProjectCfgFile = "project.proj";

        private GComponent _rootView;
        /// <summary>
        /// Browser that shows the code editor page. The methods here test it for null before use:
        /// SetIdeFocused and SetBrowserShowOnMobile return early, and InitAvatarWebFunc uses a
        /// null-conditional call.
        /// </summary>
        public EmbeddedBrowser _ideBrowser;
        private EmbeddedBrowser _turtleBrowser;
        /// <summary>
        /// Browser for the AI chat page. CreateAIGCWeb creates it on demand and OnRemoveAI hides it
        /// and sets it back to null. SendMessageToJs and SetPlatform do nothing while it is null.
        /// </summary>
        private EmbeddedBrowser _webH5Browser;
        /// <summary>
        /// Handler that CreateAIGCWeb subscribes to JsBrowserBridge.Instance.IframeDomInfo. It
        /// ignores the DOM info text and re-lays out the web views on each event. It is kept in a
        /// field so the same delegate instance can be referenced later.
        /// </summary>
        Action<string> setIframeDomInfoDelegate;
        /// <summary>
        /// Transparent image that a browser draws into. CreateAIGCWeb assigns a new instance to it
        /// for the AI page.
        /// </summary>
        private GImage _ideWebviewCom;
        private GImage _turtleWebviewCom;
        private GImage _webH5ViewCom;
        private GComponent _webH5ViewCom_View;

        private GComponent _codeView;

        private GComponent _terminalView;

        // 虚拟测试的回调状态
        private VirtualRunCallbackState _virtualRunCallbackState;

        private GComponent gContentCom;
        private GComponent gWindowedContentCom;

        private Controller _btnHomeWorkController;

        private GComponent _missionView;

        private GComponent _titleBar;
        private GComponent _stageView;
        private GComponent _turtleView;
        private GComponent tutorialView;
        private GGraph _mask;
        private PythonQuickInput _pythonQuickInput;
        private GButton btn_submit;
        private GButton _btn_freeCreation_submit;
        private GButton btn_resizeStage;
        private float m_check_keyoard_hight_time = 0;
        private Vector2 _ideWebviewOrigin;

        private const int WEBVIEW_CHANGEFONT_CONTEXT = 1;
        private const int WEBVIEW_SHOWHINT_CONTEXT = 2;
        private const int WEBVIEW_UPLOAD_CONTEXT = 3;

        // 对自研悬浮窗口显隐状态的缓存
        private Dictionary<UIPopup, bool> popupCaches = new Dictionary<UIPopup, bool>();

        private TouchScreenKeyboard _keyboard;

        protected ICodeIdeMediator _codeCommonMediator = null;
        /// <summary>
        /// Settings for the current question: lockEnglishInput, enableAIGC, controlBoardType,
        /// ideType and the need* flags. Some methods test it for null. OnRemoveAI,
        /// OnClickMobileExp, ShowDog and the avatar methods read it directly, so they need it to be
        /// set.
        /// </summary>
        public PythonCommonInfo _pythonComminInfo = null;

        private Controller gRunState;
        private Controller ideModeController;
        private Controller ideModeRootController;
        private Controller _titleBarNodeTypeController;
        private GComponent stageAndTernimal;
        private GComponent windowedStage;
        private Controller _rightPosCtrl;

        //毛笔字交互
        private Controller _examPaperController;

        #region 保存交互
        private Controller _showSaveCtrl;
        private Controller _showQuitCtrl;
        #endregion


        #region 硬件连接提示界面

        private Controller _editHomeworkCtrl;
        private Controller _hardwareController;

        private HardwareConnectWidgetNormal _connectWidgetNormal;
        private HardwareConnectWidgetPythonXB _connectWidgetPythonXB;
        private HardwareConnectWidgetWifi _connectWidgetWifi;
        HardwareConnectWidget _connectWidget;

        protected GButton _btnStageResize;
        private Controller _btnStageResizeCon;

        protected GButton _btnTurtleResize;
        private Controller _btnTurtleResizeCon;

        #region title bar 的备选
        public PythonIDESoftTitleBar TitleBarController;
        #endregion

        #endregion


        private string pythonCodeFromServer;
        private string _lastSaveCodes;
        private string _originCodes;
        private byte[] _lastSaveZipBytes;
        int _clickDownloadCount;
        private string skulptZipName;
        private string defaultCodeFromServer;
        string defaultskulptZipName;
        private string userDraftCode = null;
        string curRunAllCodeStr;
        string curRunStudentCodeStr;
        string curOpenFileName;
        private GComponent _lastScratchCom;


        #region VG 用到这些类

        const string PriviLioJsToUnityFunction = @"window.SendPriviLioCmd";
        private const bool SuppressTerminalOnVirtualRun = true;
        private string _lastWebError = null;

        private const float JS_FILE_SET_TIMEOUT = 60f; //超时时间一分钟
        private const float JS_VALUE_READ_TIMEOUT = 8f; //超时时间8秒

        #endregion


        #region 下载

        /// <summary>
        /// 保存的按钮被点击。
        /// </summary>
        private GButton _btnDownload;

        /// <summary>
        /// 复位python脚本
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
        private byte[] ControlBoardResetBytes;
        private string ControlBoardResetBase64String;
        #endregion


        /// <summary>
        /// 在线编译队列
        /// </summary>
        CannelTaskQuene onlineCompileTaskQuene;

        /// <summary>Opens the compiling popup, whose answer steers onlineCompileTaskQuene.</summary>
        public void ShowCompileTipPop() => HardwareCompileTip.Show(Facade, () => onlineCompileTaskQuene, _courseProxy);

        /// <summary>
        /// cpp运行任务队列，限制最大只能有一个任务;
        /// </summary>
        CannelTaskQuene cppRunTaskQuene;
        private string receiveMsg;

        #region AI

        private const string AITAG = "[PythonMortonSoftViewController.AI]";
        /// <summary>
        /// Message keys the AI page sends through window.SendMessageToU3d, which OnIFrameH5Msg
        /// switches on. SubmitFinish values are read as plain text; the values for every other key
        /// are base64-decoded first.
        /// </summary>
        private const string startRecord = "startRecord";
        private const string stopRecord = "stopRecord";
        private const string CloseIframe = "CloseIframe";
        private const string SubmitFinish = "SubmitFinish";
        private const string TrackEvent = "track";
        private const string updateEditorCursorPos = "UpdateEditorCursorPos";
        private const string editorFocus = nameof(editorFocus);
        /// <summary>
        /// Session ids that FinishSubmit stores from the SubmitFinish message value before the
        /// answer is committed.
        /// </summary>
        public string aiSesssionIds = null;

        /// <summary>
        /// WebAPI.IsTesting chooses the testing or the production endpoint. The three URL
        /// properties differ only in their pageType query value.
        /// </summary>
        private string text2textUrl
        {
            get
            {
                if (WebAPI.IsTesting)
                {
                    return "https://ai.testing.example/chat?pageType=1";
                }
                else
                {
                    return "https://ai.example/chat?pageType=1";
                }
            }
        }

        private string intelligentAgentUrl
        {
            get
            {
                if (WebAPI.IsTesting)
                {
                    return "https://ai.testing.example/chat?pageType=9";
                }
                else
                {
                    return "https://ai.example/chat?pageType=9";
                }
            }
        }
        private string text2imageUrl
        {
            get
            {
                if (WebAPI.IsTesting)
                {
                    return "https://ai.testing.example/chat?pageType=2";
                }
                else
                {
                    return "https://ai.example/chat?pageType=2";
                }
            }
        }
        
        /// <summary>
        /// 发送消息到js
        /// </summary>
        /// <param name="key"></param>
        /// <param name="base64Value"></param>
        private void SendMessageToJs(string key, string base64Value = null)
        {
            // An empty key returns without running any JavaScript.
            if (string.IsNullOrEmpty(key))
                return;
            
            // The value goes inside double quotes without escaping, so callers must pass base64
            // text, whose alphabet holds no quote or backslash. Example: key "stopRecord" with
            // value "QQ==" runs window.SendMessageToJs("stopRecord", "QQ==").
            string jsCode = string.IsNullOrEmpty(base64Value) ? $"window.SendMessageToJs(\"{key}\")" : $"window.SendMessageToJs(\"{key}\", \"{base64Value}\")";
            Debug.Log($"{AITAG} [u3d 2 js] execute code: {jsCode}. browser is null: {_webH5Browser == null}");
            _webH5Browser?.EvaluateJavaScript(jsCode);
        }


        /// <summary>
        /// 加载网页
        /// </summary>
        private async FSTask CreateAIGCWeb(string url)
        {
            // The overlay takes the modal layer's height and its width from
            // Ratio2ScreenWidth(0.36f), and it is anchored to the right edge with x = layer width
            // − overlay width. Example: a 700-wide overlay on a 1920-wide layer gives x = 1220.
            var bgNode = _rootView.GetChild("modalLayer");
            _ideWebviewCom = GRoot.inst.CreateObject<GImage>();
            // Alpha 0 lets only the browser content show. A sortingOrder of 100 keeps the overlay
            // above siblings with a lower order.
            _ideWebviewCom.color = new Color(1f, 1f, 1f, 0f);
            _ideWebviewCom.width = (float)Ratio2ScreenWidth(0.36f);
            _ideWebviewCom.height = bgNode.height;
            _ideWebviewCom.x = bgNode.width - _ideWebviewCom.width;
            _ideWebviewCom.y = 0f;
            _rootView.AddChild(_ideWebviewCom);
            _ideWebviewCom.sortingOrder = 100;


            _webH5Browser = new EmbeddedBrowser(_ideWebviewCom, false);
            _webH5Browser.TouchLostFocusCallback = OnBrowserTouchLostFocusCallback;
            _webH5Browser.IsUsingBuiltInMessage = true;
            _webH5Browser.Load(url);
            _webH5Browser.OnPageLoaded = OnPageLoaded;
            // The lambda ignores the DOM info string and calls ResizeWebPosSize on every event.
            setIframeDomInfoDelegate = (s) =>
            {
                ResizeWebPosSize();
            };
            JsBrowserBridge.Instance.IframeDomInfo += setIframeDomInfoDelegate;
            OnAiDogShowState();
        }

        /// <summary>
        /// 开启输入法
        /// </summary>
        private void SetEnableInput()
        {
            Input.imeCompositionMode = IMECompositionMode.On;
        }
        
        private void OnPageLoaded()
        {
            // Closes the modal wait that RunAIGC opened. It also restores the modal layer alpha
            // that RunAIGC saved in modalLayerColorAlpha before forcing it to 1.
            UIModule.CloseModalWait();
            UIConfig.modalLayerColor.a = modalLayerColorAlpha;

            //绑定H5的js通信
            if (!isInitWebFun)
            {
                // The bridge is installed once per load. RunAIGC clears isInitWebFun when it
                // reuses a browser, so the next OnPageLoaded injects the script and registers
                // __OnH5Msg again in the fresh page.
                SetPlatform();

                _webH5Browser.EvaluateJavaScript(GetScriptContext());
                _webH5Browser.RegisterFunctionEx("__OnH5Msg", OnIFrameH5Msg);
                isInitWebFun = true;

                // Runs without being awaited. Half a second later, every non-null stage node view
                // rechecks its default coordinate while page loading carries on.
                DelayCall();
            }

            // Device info is reported on every page load, including loads where the bridge was
            // already set up.
            CodeCommonH5DevInfo.ReportDeviceInfo(_webH5Browser);
        }

        /// <summary>
        /// 适当延时一下
        /// </summary>
        private async FSTask DelayCall()
        {
            // Entries in stageComNodeView may be null; the null-conditional call skips them.
            await FSTask.Delay((0.5f).AsSecondFloat());
            stageComNodeView.ForEach(item =>
            {
                item?.CheckAndSetCurDefaultcoordinate();
            });
        }

        /// <summary>
        /// Js注入AI工具提供的方法
        /// </summary>
        /// <returns></returns>
        protected string GetScriptContext()
        {
            // Defines three page globals. SendMessageToU3d URI-encodes the value and passes {key,
            // value} to __OnH5Msg, which OnPageLoaded registers. CloseIframe and OnIframeLoad
            // forward to __H5ElementClose and __H5ElementLoaded. The URI encoding here is why
            // DecodeBase64 unescapes before decoding.
            string sendMessageToUnity = @"window.SendMessageToU3d=function(key, value) {
    var encodeValue = encodeURIComponent(value)
    var jsonData = {
        key : key,
        value : encodeValue
    };
    __OnH5Msg(jsonData);
};
window.CloseIframe=function(manual, loaded) {
    var obj = {
        isManual : manual,
        isPageLoaded : loaded
    };
    __H5ElementClose(obj);
};
window.OnIframeLoad=function() {
  __H5ElementLoaded({});
};";
            return sendMessageToUnity;
        }

        /// <summary>
        /// H5埋点
        /// </summary>
        /// <param name="data"></param>
        private void TrackAIEvent(JsonData data)
        {
            // Expects an object with "key" and "value". The value is passed on as JsonData. If
            // LearningProxy is null, the event is dropped.
            var type = data.ReadString("key");
            var extensionData = data["value"];
            MortonLearningProxy learningProxy = _courseProxy.LearningProxy;
            learningProxy?.TrackPythonAIEvent(type, extensionData);
        }

        /// <summary>
        /// 接收H5消息
        /// </summary>
        /// <param name="data"></param>
        private void OnIFrameH5Msg(JsonData data)
        {
            // Any failure while decoding or parsing is caught and logged, so one bad message
            // cannot throw out of the browser callback. Examples are invalid base64, a value that
            // is not JSON, or missing x/y fields.
            try
            {
                var key = data.ReadString("key");
                string value = string.Empty;
                if (key == SubmitFinish)
                    value = data.ReadString("value");
                else
                {
                    value = DecodeBase64(data.ReadString("value"));
                }

                Debug.Log($"{AITAG}  Receive key: {key}, value: {value}, {data.ToJson()}");
                switch (key)
                {
                    case startRecord:
                        // Both recording cases need the decoded value to be JSON. If it is not,
                        // JsonMapper.ToObject throws and the catch below handles it.
                        H5MicrophoneRecordHelper.StartRecord(_webH5Browser, JsonMapper.ToObject(value));
                        break;
                    case stopRecord:
                        H5MicrophoneRecordHelper.StopRecord(_webH5Browser, JsonMapper.ToObject(value));
                        break;
                    case CloseIframe:
                        CloseWindow();
                        break;
                    case SubmitFinish:
                        FinishSubmit(value);
                        break;
                    case TrackEvent:
                        TrackAIEvent(JsonMapper.ToObject(value));
                        break;
                    case updateEditorCursorPos:
                        UpdateShuRuFaPos(JsonMapper.ToObject(value));
                        break;
                    case editorFocus:
                        // The page reports editor focus, so IME composition is switched on for
                        // typing into it.
                        Input.imeCompositionMode = IMECompositionMode.On;
                        break;

                    default:
                        // Unknown keys are only logged.
                        Debug.LogError(" Receive invalid key: " + key + ", value: " + value + ", " + data.ToJson());
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError( $"OnIFrameH5Msg error, {e}");
            }
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        private void CloseWindow()
        {
            // Restores the run button: it becomes touchable again and its isWaitState controller
            // goes back to page 0. The browser is kept, not destroyed, and the view is shrunk to
            // 1×1 at x = -10, so RunAIGC can reload it later. The file tree that RunAIGC hid is
            // shown again.
            GButton button = _rootView.GetChild("btn_run").asButton;
            button.touchable = true;
            button.GetController("isWaitState").selectedIndex = 0;
            _webH5ViewCom_View.x = -10;
            _webH5Browser?.ReSize(1, 1);
            _webH5ViewCom_View.width = 1;
            _webH5ViewCom_View.height = 1;
            Facade.SendNotification("EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE", true);
        }

        /// <summary>
        /// 提交
        /// </summary>
        /// <param name="ids"></param>
        private void FinishSubmit(string ids="")
        {
            // An empty string is stored when no ids are passed. The answer is then committed as
            // correct (IsRight 1) before ShowPass shows the pass state.
            aiSesssionIds = ids;
            //关闭H5位置
            CloseWindow();

            AnswerBuildParam.Builder builder = QueryCachedCommitAnswerParamBuilder(true);
            builder.SetIsRight(1);
            TryCommitCurrentQuestionAnswer(builder, true);
            ShowPass();
        }


        public async FSTask RunAIGC()
        {
            // Hides the file tree while the AI page is open; CloseWindow shows it again.
            Facade.SendNotification("EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE", false);

            string url = await BuildURL();
            string tmpUrl = url;

            // First-run path. The agent tip is shown if it has not been shown, and the modal layer
            // alpha is saved and then set to 1 for an opaque wait cover. OnPageLoaded restores it:
            // a saved alpha of 0.6 becomes 1, then 0.6 again once the page loads.
            if (_webH5Browser == null)
            {
                var tipCtrl = _codeView.GetController("showAgentTip");
                if (tipCtrl.selectedIndex == 0) tipCtrl.selectedIndex = 1;
                modalLayerColorAlpha = UIConfig.modalLayerColor.a;
                UIConfig.modalLayerColor.a = 1;
                UIModule.ShowModalWait();
                await CreateAIGCWeb(tmpUrl);
            }
            else
            {
                //防止接收到消息前ide找不到msg监听状态，每次进入都加载一次
                if (isInitWebFun)
                    _webH5Browser.Load(url);
                // The flag is cleared even when no reload was issued, so the next OnPageLoaded
                // always re-injects the bridge.
                isInitWebFun = false;
            }
        }

        private void OnRemoveAI()
        {
            // Acts only when AIGC is enabled. Setting the browser to null makes the next RunAIGC
            // build a new overlay and browser. codeToken is cleared and the view is collapsed.
            if (_pythonComminInfo.enableAIGC)
            {
                isInitWebFun = false;
                if (_webH5Browser != null)
                {
                    _webH5Browser.Hide();
                    _webH5Browser = null;
                }
                codeToken = string.Empty;
                CloseWindow();
            }
        }

        private void SetPlatform()
        {
            string platform = "unknown"; // 默认值
            platform = "pc";

            // OnPageLoaded calls this before it injects the bridge script, so window.platform is
            // already set when the bridge is defined.
            _webH5Browser?.EvaluateJavaScript($"window.platform = \"{platform}\"");
        }

        protected string DecodeBase64(string base64)
        {
            // The text "undefined" appears when the page sends a JavaScript undefined value as a
            // string. It is treated like an empty value and gives "".
            if (string.IsNullOrEmpty(base64) || string.Equals(base64, "undefined", StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }

            Debug.Log($" UnEscapeURL base64: {base64 ?? "null"}");
            // Undoes the encodeURIComponent applied by SendMessageToU3d.
            base64 = UnityWebRequest.UnEscapeURL(base64);
            // Base64 字符串的长度应该是 4 的整数倍
            int paddingLength = (4 - base64.Length % 4) % 4;
            base64 = base64.PadRight(base64.Length + paddingLength, '=');
            Debug.Log($" Decode base64: {base64 ?? "null"}");
            // FromBase64String throws on invalid characters, and the exception reaches the catch
            // in OnIFrameH5Msg. The decoded bytes are read as UTF-8.
            byte[] base64Bytes = Convert.FromBase64String(base64);
            string result = Encoding.UTF8.GetString(base64Bytes);
            Debug.Log($"Decode original: {result ?? "null"}");
            return result;
        }

        void UpdateShuRuFaPos(JsonData jsonData)
        {
            float x = (float)(double)jsonData["x"];
            float y = (float)(double)jsonData["y"];
            // x and y scale the view size and are shifted by half of it, which gives an offset
            // from the view's centre. Example: x 0.75 on a 400-wide view gives 300 − 200 = 100.
            // LocalToGlobal then converts the point to stage coordinates for the IME cursor.
            Vector2 position = _webH5ViewCom.LocalToGlobal(new Vector2(x * _webH5ViewCom.width - _webH5ViewCom.width / 2, y * _webH5ViewCom.height - _webH5ViewCom.height / 2));
            Input.compositionCursorPos = position;
        }

        bool IsValidBase64(string s)
        {
            try
            {
                // Returns true only when FromBase64String parses the text. On failure it logs the
                // exception message and returns false.
                Convert.FromBase64String(s);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
                return false;
            }
        }

        #endregion

        Controller _showMicCamBtnsCtrl;
        Controller _showExpCtrl;
        Controller _showFinshCtrl;
        GComponent _micCamButtonsCom;
        GButton _btnMobileExp;
        GButton _btnFinish;
        MicCamButtons  _micCamButtons;
        private System.Action<string> CheckRegBeforePlayDelegate = null;
        
        private void OnAiDogCreate()
        {
            // Looks up the controllers and buttons on Window.contentPane and hooks the click
            // handlers. This must run before OnAiDogRegister, which uses these fields without null
            // checks.
            _showMicCamBtnsCtrl = Window.contentPane.GetController("showMicCamBtns");
            _showExpCtrl = Window.contentPane.GetController("showExp");
            _showFinshCtrl = Window.contentPane.GetController("showFinish");
            _micCamButtonsCom = Window.contentPane.GetChild("micCamButtons").asCom;
            _btnMobileExp = Window.contentPane.GetChild("btn_mobileExp").asButton;
            _btnFinish = Window.contentPane.GetChild("btn_finish").asButton;
            _btnFinish.onClick.Add(OnClickBtnFinish);
            _btnMobileExp.onClick.Add(OnClickMobileExp);
        }

        private void OnAiDogRegister()
        {
            // All three controllers start hidden, so a question without the aidog board shows none
            // of these buttons.
            _showMicCamBtnsCtrl.SetSelectedPage("false");
            _showExpCtrl.SetSelectedPage("false");
            _showFinshCtrl.SetSelectedPage("false");
            if (_pythonComminInfo != null && _pythonComminInfo.controlBoardType == "aidog")
            {
                AIDogProxy.Instance.ClearTtsCache();
                
                bool isInShareNode = false;
                if (_courseProxy != null)
                {
                    isInShareNode = _courseProxy.IsInShareNode();
                }
                if (!_pythonComminInfo.isHomework && !isInShareNode)
                {
                    // For the aidog board outside homework and shared nodes, the Finish button is
                    // shown. It stays grey and untouchable until the course's next scene is
                    // unlocked, or until OnCheckRegBeforePlay enables it.
                    _showFinshCtrl.SetSelectedPage("true");
                    bool isNextSceneUnlocked = false;
                    Course course = _courseProxy?.Player?.Course;
                    if (course != null)
                    {
                        isNextSceneUnlocked = course.IsNextSceneUnlocked();
                    }
                    _btnFinish.touchable = isNextSceneUnlocked;
                    _btnFinish.GetController("gray").SetSelectedPage(isNextSceneUnlocked ? "false" : "true");

                    // Subscribes on each register; AIDogOnRemove unsubscribes once, so each
                    // register/remove pair leaves no extra handler.
                    CheckRegBeforePlayDelegate += OnCheckRegBeforePlay;
                }
            }

            if (_pythonComminInfo != null && _pythonComminInfo.ideType == PythonSoftIdeType.AIDog)
            {
                _micCamButtons = new  MicCamButtons(_micCamButtonsCom);
                if (_pythonComminInfo.needMicrophone)
                {
                    // Starts a 1000 ms repeating update and also calls it once now, so the combo
                    // boxes fill without waiting a second. AIDogOnRemove removes the update.
                    TimeUtil.AddUpdate(1000, UpdateOneSecond);
                    UpdateOneSecond();
                }

                _showExpCtrl.SetSelectedPage(_pythonComminInfo.needPhoneVisit ? "true" : "false");
                _micCamButtons.SetButtonsVisible(_pythonComminInfo.needFaceInput, _pythonComminInfo.needMicrophone);
                //不要放在if后面，要控制全部显示全部隐藏的情况
                //方便美术在fgui编辑器预览。
                bool needMauOnly = _pythonComminInfo.needMicrophone && !_pythonComminInfo.needFaceInput;
                bool needCamOnly = !_pythonComminInfo.needMicrophone && _pythonComminInfo.needFaceInput;
                bool needMauAndCam = _pythonComminInfo.needMicrophone && _pythonComminInfo.needFaceInput;
                // The three flags together equal needMicrophone || needFaceInput. Example:
                // microphone true and face false makes needMauOnly true, so the page is "true".
                _showMicCamBtnsCtrl.SetSelectedPage((needMauAndCam || needMauOnly || needCamOnly) ? "true" : "false");
                //有需要的话才设置硬件连接
                if ((needMauAndCam || needMauOnly || needCamOnly))
                {
                    // Looks up the board by controlBoardType. The new widget becomes the current
                    // _connectWidget.
                    var boardInfo = HardwareManager.Instance.ControlBoardBuilder[_pythonComminInfo.controlBoardType];
                    _connectWidgetPythonXB = new HardwareConnectWidgetPythonXB(this, _rootView.GetChild("connectWidgetXiaobu").asCom,
                        boardInfo.BoardName, OnConnectStateChanged);

                    _connectWidget = _connectWidgetPythonXB;
                }
                
                //设置表情识别
                if(_pythonComminInfo.needFaceInput)
                {
                    _appProxy.RequestFaceRecordData(_appProxy.UserId);
                }
            }

            // Compares the stored PythonTheme int with 1; a missing key reads as 0 and passes
            // false.
            HandleEvtUpdateSoftTheme(PlayerPrefs.GetInt("PythonTheme") == 1);
            GButton btn = _pythonQuickInput.RootBtnQuickInput;
            // On narrow screens the three buttons shrink to width 130. Example: 1024×768 is 1.33,
            // below 1.5, so they shrink; 1920×1080 is 1.78, so they keep their sizes.
            if (btn.visible && (float)Screen.width / Screen.height < 1.5f)
            {
                _btnFinish.width = 130;
                _btnMobileExp.width = 130;
                _rootView.GetChild("btn_run").width = 130;
            }
        }

        private void OnCheckRegBeforePlay(string ret)
        {
            // Only a null or empty result unlocks Finish. OnClickMobileExp invokes the delegate
            // only after CheckRegBeforePlay returned null.
            if (string.IsNullOrEmpty(ret))
            {
                _btnFinish.touchable = true;
                _btnFinish.GetController("gray").SetSelectedPage("false");
            }
        }

        private void AIDogOnRemove()
        {
            // Clears the static callback, so the bridge stops calling into this controller.
            AIDogJsBridgeHandler.CallJsCode = null;
            CheckRegBeforePlayDelegate -= OnCheckRegBeforePlay;
            TimeUtil.RemoveUpdate(1000, UpdateOneSecond);
            _micCamButtons?.Dispose();
            _micCamButtons = null;
        }
        
        
        private void OnClickBtnFinish()
        {
            // Commits a snapshot with save type 2 marked correct. The last saved draft URL is
            // filled in first, and then the base completion runs.
            AnswerBuildParam.Builder builder = QueryCachedCommitAnswerParamBuilder(true);
            builder.SetSaveType(2);
            builder.SetCommitEventType(Dravilix.Morton3D.Player.EventBuilder.EventType.SnapShot);
            builder.SetIsRight(1);
            TryFillLastSavedDraftUrl(true);
            TryCommitCurrentQuestionAnswer(builder, true);
            base.OnClickBtnComplete();
        }

        private async void OnClickMobileExp()
        {
            ClearConsole();
            // Touch is blocked for the whole UI while the editor text is read, and unblocked after
            // the await.
            GRoot.inst.touchable = false;
            var codes = await GetEditorString(2000);
            GRoot.inst.touchable = true;
           
            //检测是否有中文符号
            string replacedCodes = PythonSoftUtil.ReplaceChineseSymbol(codes);
            // The editor is rewritten only when a symbol was actually replaced.
            if (codes != replacedCodes)
            {
                SetEditorString(replacedCodes);
            }

            codes = replacedCodes;
            //个性化检测
            string valueStr = _pythonComminInfo.CheckRegBeforePlay(codes);
            // A non-null result is an error message. It is shown in the terminal and error box,
            // and the upload stops.
            if (valueStr != null)
            {
                CombineErrorToTerminalAndErrorBox(valueStr);
                return;
            }
            else
            {
                CheckRegBeforePlayDelegate?.Invoke(valueStr);
            }

            //UI显示扫描交互
            string uuId = Time.frameCount.ToString();
            Facade.ShowWindowAsync("PopupScanToExp.FaceRollIn",new object[]{uuId});

            _courseProxy.LearningProxy.HasShownExp = true;

            //断开无线、usb链接
            if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.REAL_TIME)
            {
                await HardwareManager.Instance.ExitRealTime(true, false, true);
                HardwareManager.Instance.Close(true);
            }
            else if (HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.CONNECTING ||
                     HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.WAITING_CONNECTING)
            {
                //停止连接
                HardwareManager.Instance.StopConnect = true;
            }

            // The full program is frontCode + studentCodeRetract + the re-indented student code +
            // endCode.
            codes = frontCode + studentCodeRetract + RebuidRetractCode(codes) + endCode;
            //先保存文件，然后上传获取URL
            string expUploadUrl = await SaveExpFileAsync(codes);
            // An empty upload URL is reported to the popup as error 1001, using the same uuId.
            if (string.IsNullOrEmpty(expUploadUrl))
            {
                JsonData errorJd = new JsonData();
                errorJd["uuId"] = uuId;
                errorJd["errorCode"] = 1001;
                errorJd["errorMsg"] = "文件上传失败";
                VeryFacade.Instance.SendNotification("EVT_DOG_EXP_WORK_QR_URL_RESULT", errorJd);
                return;
            }

            var learingUnit = _appProxy.GetLearningUnit();
            JsonData jd = new JsonData();
            // The request payload identifies the user, the uploaded work and the current course
            // position down to the question.
            jd["userId"] = _appProxy.UserId;
            jd["workURL"] = expUploadUrl;
            jd["controlPanelName"] = _pythonComminInfo.controlBoardType;
            jd["controlPanelId"] = 1;
            jd["subjectId"] = learingUnit.subjectId;
            jd["templateId"] = learingUnit.templateId;
            jd["levelId"] = learingUnit.levelId;
            jd["unitId"] = learingUnit.unitId;
            jd["chapterId"] = _courseProxy.CurChapterId;
            jd["nodeId"] = _courseProxy.LearningProxy.CurrentNodeId;
            jd["questionId"] = _courseProxy.CurQuestion.id;
            jd["isGenCode"] = true;
            PythonCommonInfo pyInfo = _pythonComminInfo as PythonCommonInfo;
            _appProxy.RequestExpWorkQRUrl(uuId,jd,
                pyInfo.needMicrophone, pyInfo.needExpressionRecognition, pyInfo.needFaceInput, pyInfo.controlBoardType);
        }

        private void UpdateOneSecond()
        {
            // Refreshes the combo boxes only while the mic/camera bar is shown.
            if (_showMicCamBtnsCtrl.selectedPage == "true")
            {
                _micCamButtons?.UpdateComboBox();
            }
        }
        public void AiDogHandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                // This is the only notification the robot-dog part handles.
                case "EVT_DOG_REFRESH_FACE_INPUT_STATE": 
                    HandleRefreshFaceInputState((JsonData)notification.Body);
                    break;
            }
        }

        private void HandleRefreshFaceInputState(JsonData jd)
        {
            bool result = jd.ReadBool("result");
            _micCamButtons?.SetFaceRecordState(result);
            AIDogProxy.Instance.HandleRefreshFaceInputState(jd);
        }
        
        private void InitBrowserAI(EmbeddedBrowser browser)
        {
            // CallJsCode is assigned before InitBrowserAI, so the bridge can already call back
            // during initialisation.
            AIDogJsBridgeHandler.CallJsCode = CallJsCode;
            AIDogJsBridgeHandler.InitBrowserAI(browser);
        }

        private void ShowDog(bool show)
        {
            AIDogJsBridgeHandler.ShowDog(show,_pythonComminInfo.controlBoardType);
        }

        const string AvatarTAG = "[PythonMortonSoftViewController.Avatar]";

        #region 虚拟人JS调用u3d

        private const string HtSpeak = nameof(HtSpeak);
        private const string HtSkill = nameof(HtSkill);
        private const string HtLanguage = nameof(HtLanguage);
        private const string HtChange = nameof(HtChange);

        #endregion


        private GButton btn_avatar_submit;
        
        public bool IsAvatarOrPtoS
        {
            get
            {
                // True for the PtoS and Avatar IDE types. The setter ignores the value it is
                // given.
                return _pythonComminInfo.ideType == PythonSoftIdeType.PtoS ||
                       _pythonComminInfo.ideType == PythonSoftIdeType.Avatar;
            }
            set { }
        }

        /// <summary>
        /// 虚拟人界面创建
        /// </summary>
        public void OnAvatarCreate()
        {
            btn_avatar_submit = _rootView.GetChild("btn_avatar_submit").asButton;
            btn_avatar_submit.onClick.Add(async () =>
            {
                // Nothing happens until the IDE is ready.
                if (!CheckIdeIsReady(true)) return;
                // Throttles clicks. Example: with clickInternal 1 and the last submit at 10.0 s, a
                // click at 10.4 is ignored and one at 11.2 submits. The cached builder is cleared
                // first, so this commit starts from fresh parameters.
                if (Time.time - lastAvatarSubmitClickTime > clickInternal)
                {
                    lastAvatarSubmitClickTime = Time.time;
                    ClearCachedAnswerParamBuilder();
                    AnswerBuildParam.Builder builder = QueryCachedCommitAnswerParamBuilder(true);
                    builder.SetIsRight(1);
                    builder.SetSaveType(2);
                    builder.SetCommitEventType(Dravilix.Morton3D.Player.EventBuilder.EventType.SnapShot);
                    TryFillLastSavedDraftUrl(true);
                    TryCommitCurrentQuestionAnswer(builder, true);
                    StopRun(false);
                    ShowPass();
                }
            });
        }

        public void OnAvatarRegister()
        {
            // The manual submit button shows only when manualPassThrough is set; OnAvatarRemove
            // hides it again.
            btn_avatar_submit.visible = _pythonComminInfo.manualPassThrough;
            if (_pythonComminInfo.isLargeStage)
            {
                LargeStageResize();
            }
            //做虚拟人初始化操作
            InitAvatar();
            InitAvatarWebFunc();
        }

        private void OnAvatarRemove()
        {
            btn_avatar_submit.visible = false;
        }

        private void StopRunAvatar()
        {
            if (_pythonComminInfo.ideType == PythonSoftIdeType.Avatar)
            {
                Player3DController.Instance.StopRun();
            }
        }

        /// <summary>
        /// 虚拟人初始化
        /// </summary>
       public void InitAvatar()
        {
            LoadSB3Player(string.Empty);
        }
       
       
       /// <summary>
       /// 虚拟人  瞄 图 听 话 四个按钮
       /// </summary>
       public void InitAvatarWebFunc()
       {
           // Registers window.VisualAvatarAI on the editor page. Its argument is read as JSON
           // text, parsed and handed to ExecuteFunc.
           _ideBrowser?.RegisterFunction("window.VisualAvatarAI", args =>
           {
               var param = args.AsJSON;
               JsonData data = JsonMapper.ToObject(param);
               ExecuteFunc(data);
           });
       }

       private string[] GetCmdParam(JsonData data)
       {
           List<string> paramList = new List<string>();
          
           // With one element or none, the result is an empty array. Otherwise data[1] is turned
           // into text, parsed as a JSON array, and each element is turned into text. Example:
           // data[1] is the string "[\"walk\",3]", which gives {"walk", "3"}.
           if (data.Count > 1)
           {
               var param3 = JsonMapper.ToObject(data[1]+"");
               for (int i = 0; i < param3.Count; i++)
               {
                   paramList.Add(param3[i] + "");
               }
           }
           return paramList.ToArray();
       }
       
       private string[] GetCmdParam(string data)
       {
           List<string> paramList = new List<string>();
           
           // Same element-to-text conversion as the JsonData overload, but it parses the given
           // text directly, with no length check.
           var param3 = JsonMapper.ToObject(data);
           for (int i = 0; i < param3.Count; i++)
           {
               paramList.Add(param3[i] + "");
           }
           
           return paramList.ToArray();
       }
       
       public void ExecuteAvatarFunc(Dictionary<string, string> args)
       {
           // Requires both the param1 and param2 keys; the dictionary indexer throws if either is
           // missing. param1 names the avatar function and param2 holds a JSON array of arguments.
           var funcName = args["param1"] + "";
           var param2 = args["param2"] + "";

           // When the player reports that the command is finished, the page is told through
           // VisualAvatarAIEnd with the function name and true.
           Player3DController.Instance.Execute(funcName, GetCmdParam(param2), () =>
           {
               CallJsCode("VisualAvatarAIEnd", funcName,  true);
           });
       }
    }
}

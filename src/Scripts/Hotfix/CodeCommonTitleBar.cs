/*
 * Drives the title bar of a code IDE popup window. It wires the bar's FairyGUI buttons in
 * OnCreate, then fills them from the CodeCommonInfo passed to OnRegister, so OnCreate must run
 * first. The settings popup covers font size, theme and keyboard choice; these are stored in
 * PlayerPrefs and pushed out as facade notifications, and font size also goes to the editor page
 * as JavaScript. PureMVC notifications drive the prompt-tip button, hints and keyboard switching.
 * The many interface members near the end only store values or return fixed results.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// python和移动代码通用的标题栏
    /// </summary>
    public partial class CodeCommonTitleBar : ScratchMortonViewController,ICodeIdeViewController
    {
        /// <summary>
        /// Content pane of the PopupWindow. If ViewComponent is not a PopupWindow, the as-cast
        /// yields null and OnCreate throws when it reads contentPane.
        /// </summary>
        protected GComponent _rootView;
        protected GComponent _titleBar;
        private GTextField _courseName;
        private Controller _connectStateCtl;
        protected Controller _fontSizeRadioCtl;
        protected Controller _KeyboardRadioCtl;
        private GButton _togglePlayMode;
        protected GButton _btn_setting;
        private GButton _btnFontSize;
        protected GButton _btnTheme;
        private GButton _btnShowTip;
        private GButton _btnDebugMode;
        private GGraph _mask;
        protected GComponent _colorWidget;
        /// <summary>
        /// The shared IDE view controller taken from the mediator. Debug mode, hint state, the
        /// browser and the class view are read and written through it.
        /// </summary>
        protected ICodeIdeViewController _codeCommonViewController;
        protected ICodeIdeMediator _codeCommonMediator;

        /// <summary>
        /// Stays null until OnRegister, the CodeCommonInfo setter or ResetCommonInfo runs. The
        /// btnSys handler and updateKeyboardRadioCtl dereference it without a check.
        /// </summary>
        protected CodeCommonInfo _codeCommonInfo = null;

        /// <summary>
        /// Only assigned from the saved preference when the web IDE reports it has loaded.
        /// </summary>
        protected FontSize _fontSize = FontSize.Mid;
        /// <summary>
        /// Key under which the settings popup's web-view capture is begun and later ended, so both
        /// calls must use the same string.
        /// </summary>
        protected const string WEBVIEW_CHANGEFONT_CONTEXT = "WEBVIEW_CHANGEFONT_CONTEXT_CodeCommonTitleBar";
        /// <summary>
        /// Capture key ended by UpdateHint once a hint has shown for two seconds.
        /// </summary>
        protected const string WEBVIEW_SHOWHINT_CONTEXT = "WEBVIEW_SHOWHINT_CONTEXT_CodeCommonTitleBar";
        protected const string WEBVIEW_UPLOAD_CONTEXT = "WEBVIEW_UPLOAD_CONTEXT_CodeCommonTitleBar";

        /// <summary>
        /// ListNotificationInterests returns this array itself, not a copy.
        /// </summary>
        public static readonly string[] notificationInterests = new []
            { "EVT_UPDATE_KEYBOARD_STATE", "SHOW_HINT", "EVT_SHOW_DRAVILIX_KEYBOARD_TIP", "EVT_CHANGE_KEYBOARD_SETTING", 
                "EVT_WEB_IDE_SHOW_HINT", "EVT_PROMPT_TIP_COUNT"
		};
        /// <summary>
        /// OnFontSizePopupClosed uses this flag to ignore its first call; only later calls end the
        /// capture.
        /// </summary>
        protected bool hasCreateAddToStage = false;
        /// <summary>
        /// Seconds the current hint has been showing, added up in UpdateHint and compared with 2.
        /// </summary>
        protected float _hintShowTimer = 0f;
        /// <summary>
        /// Set only by OnClickSetting, so OnFontSizePopupShown begins a capture only when the user
        /// opened the popup. Cleared again when the popup closes.
        /// </summary>
        private bool isShowByClick = false;
        private bool _promptTipsVisible = true;
        public bool _isDarkTheme = false;
        public bool _isDiyKeyboard = true;
        
        public GTextField InputTitle => inputTitle;

        /// <summary>
        /// Throws if the mediator is not an ICodeIdeMediator, because the null result of the cast
        /// is dereferenced at once.
        /// </summary>
        public CodeCommonTitleBar(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
            _codeCommonMediator = mediator as ICodeIdeMediator;
            _codeCommonViewController = _codeCommonMediator.ViewController;
        }

        public override void OnCreate()
        {
            // Each child is looked up by name, so every name must exist in the UI package or the
            // following asButton or asCom access throws.
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _rootView = (ViewComponent as PopupWindow).contentPane;
            _titleBar = _rootView.GetChild("titleBar").asCom;
            _courseName = _titleBar.GetChild("courseName").asTextField;
            //提示按钮
            _btnShowTip = _titleBar.GetChild("btn_tip").asButton;
            _btnShowTip.onClick.Set(OnClickBtnShowPromptTip);
            _btn_setting = _titleBar.GetChild("btn_setting").asButton;
            _btn_setting.onClick.Set(OnClickSetting);
            _btnDebugMode = _titleBar.asCom.GetChild("btn_debug").asButton;
            _btnDebugMode.onClick.Set(OnClickDebugMode);
            _colorWidget = _titleBar.GetChild("colorSetting").asCom;
            _colorWidget.GetController("hasDiy").selectedIndex = 0; // 目前mobile默认设置成没有开放diy键盘的
            _btnTheme = _colorWidget.GetChild("btn_theme").asButton;
            _btnTheme.onClick.Set(OnClickTheme);
            // Index 1 means the DIY keyboard and index 0 the system keyboard, as
            // ChangeKeyboardSetting and updateKeyboardRadioCtl both use it.
            _KeyboardRadioCtl = _colorWidget.asCom.GetController("useDiyGrp");
            _KeyboardRadioCtl.onChanged.Set(OnClickUseDiyKeyboard);

            // Awaits the HandleShowHint hook, which does nothing in this class, before showing the
            // switch hint.
            _colorWidget.GetChild("btnDiy").asButton.onClick.Set(async () =>
            {
                await HandleShowHint();
                TitleBarShowHint("编程键盘已成功切换为【核桃键盘】");
            });
            // When the level locks the DIY keyboard, a tap on the system button pushes the radio
            // back to index 1, tells the user why and records a tracking event. Otherwise it only
            // confirms the switch.
            _colorWidget.GetChild("btnSys").asButton.onClick.Set(async () =>
            {
                if (_codeCommonInfo.lockEnglishInput)
                {
                    _KeyboardRadioCtl.selectedIndex = 1;  // 强制
                    TitleBarShowHint("当前关卡请使用核桃键盘进行编程");
                    if (_codeCommonInfo.lockEnglishInput)
                    { // 上报强制点击数
                        AppProxy _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                        var prop = _appProxy.BuildCommonTrackProperties(true);
                        SensorsAnalytics.SensorsDataAPI.Track("learning_class_keyboard_switching_lock", prop);
                    }
                }
                else
                {
                    TitleBarShowHint("编程键盘已成功切换为【系统键盘】");
                }
            });
            // Index 0 is Big, 1 is Mid and 2 is Small; OnFontSizeRadioCtlChanged and the
            // web-loaded handler both rely on this order.
            _fontSizeRadioCtl = _colorWidget.asCom.GetController("radioGrp");
            _fontSizeRadioCtl.onChanged.Set(OnFontSizeRadioCtlChanged);
            
            InitTitleInput();
        }

        /// <summary>
        /// Maps the radio index to a FontSize. Any index outside 0 to 2 changes nothing.
        /// </summary>
        protected async void OnFontSizeRadioCtlChanged()
        {
            int selectIndex = _fontSizeRadioCtl.selectedIndex;
            if (selectIndex == 0)
            {
                this.SetFontSize(FontSize.Big);
            }
            else if (selectIndex == 1)
            {
                this.SetFontSize(FontSize.Mid);
            }
            else if (selectIndex == 2)
            {
                this.SetFontSize(FontSize.Small);
            }
        }

        /// <summary>
        /// Sets the radio, then fires the matching button's click handlers so the same hint and
        /// lock logic runs as for a real tap. If the index ends up where it started, the controller
        /// raises no change event, so OnClickUseDiyKeyboard is called directly to still run the
        /// subclass hook.
        /// </summary>
        protected void ChangeKeyboardSetting(bool isDiy)
        {
            int before = _KeyboardRadioCtl.selectedIndex;
            if (isDiy)
            {
                _KeyboardRadioCtl.selectedIndex = 1;
                _colorWidget.GetChild("btnDiy").asButton.onClick.Call();
            }
            else
            {
                _KeyboardRadioCtl.selectedIndex = 0;
                _colorWidget.GetChild("btnSys").asButton.onClick.Call();
            }

            if (before == _KeyboardRadioCtl.selectedIndex)
            {
                OnClickUseDiyKeyboard();
            }
        }

        /// <summary>
        /// Stores the enum as an int under "PythonFontSize", then picks a pixel size. In sub-window
        /// mode Big is 30, Mid 24 and Small 22; full screen uses 40, 28 and 24. Any other enum
        /// value keeps the 24 default. The size is broadcast and also sent to the IDE browser as
        /// SetEditorFontSize(size) when a browser exists; the JavaScript result is ignored.
        /// </summary>
        protected virtual void SetFontSize(FontSize fntSize)
        {
            PlayerPrefs.SetInt("PythonFontSize", (int)fntSize);
            int size = 24;
            AppProxy _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            if (UIModule.IsSubWindowMode)
            {
                if (fntSize == FontSize.Big)
                    size = 30;
                else if (fntSize == FontSize.Mid)
                    size = 24;
                else if (fntSize == FontSize.Small)
                    size = 22;
            }
            else
            {
                if (fntSize == FontSize.Big)
                    size = 40;
                else if (fntSize == FontSize.Mid)
                    size = 28;
                else if (fntSize == FontSize.Small)
                    size = 24;
            }

            VeryFacade.Instance.SendNotification("EVT_CHANGE_IDE_FRONT_SIZE", size);
            _codeCommonViewController.IdeBrowser?.EvaluateJavaScript(string.Format("SetEditorFontSize({0})", size),
                (data) => { });
        }

        /// <summary>
        /// Makes the widget visible before showing it. It is anchored under btn_save for a
        /// non-student in a live course, otherwise under btn_menu.
        /// </summary>
        protected virtual void OnClickSetting()
        {
            isShowByClick = true;
            if (!_colorWidget.visible)
            {
                _colorWidget.visible = true;
            }

            if (_appProxy.isInLiveCourse && !_appProxy.isStudent)
            {
                GRoot.inst.ShowPopup(_colorWidget, _titleBar.GetChild("btn_save").asCom);
            }
            else
            {
                GRoot.inst.ShowPopup(_colorWidget, _titleBar.GetChild("btn_menu").asCom);
            }
        }

        /// <summary>
        /// Toggles the debug flag on the shared IDE view controller and mirrors it in the button's
        /// openState page (1 on, 0 off).
        /// </summary>
        public void OnClickDebugMode()
        {
            _codeCommonViewController.isDebugMode = !_codeCommonViewController.isDebugMode;
            _btnDebugMode.GetController("openState").selectedIndex = _codeCommonViewController.isDebugMode ? 1 : 0;
        }

        /// <summary>
        /// The first call only arms the flag. Each later close, unless _closing is set, ends the
        /// settings capture and clears isShowByClick.
        /// </summary>
        protected void OnFontSizePopupClosed()
        {
            if (!hasCreateAddToStage)
            {
                hasCreateAddToStage = true;
            }
            else
            {
                if(_closing) return;
                UIUtil.EndCaptureWebView(WEBVIEW_CHANGEFONT_CONTEXT);

                isShowByClick = false;
            }
        }

        /// <summary>
        /// The "none" page means there are no tips, so only a hint is shown. Otherwise it flips tip
        /// visibility and applies it to the class view's tip list once that view is known.
        /// </summary>
        private void OnClickBtnShowPromptTip()
        {
            var ctl = _btnShowTip.GetController("state");
            if (ctl.selectedPage == "none")
            {
                Facade.ShowHint("暂时还没有提示");
                return;
            }

            _promptTipsVisible = !_promptTipsVisible;
            ctl.SetSelectedPage(_promptTipsVisible ? "open" : "close");
            if (_classViewController != null)
            {
                _classViewController.PromptTipsView.TipsList.visible = _promptTipsVisible;
            }
        }

        /// <summary>
        /// With a total of 0 the button shows "none"; otherwise it shows open or close to match the
        /// current visibility. The red point follows unReaded: 0 or less is "none", 1 is "one" with
        /// no number, and 3 is "some" with the label set to "3".
        /// </summary>
        public virtual void HandlePromptCount(TipCount tipCnt)
        {
            var btn = _titleBar.GetChild("btn_tip").asButton;
            var ctl = btn.GetController("state");
            var spotCtl = btn.GetController("redpoint");
            if (tipCnt.total == 0)
            {
                ctl.SetSelectedPage("none");
            }
            else
            {
                ctl.SetSelectedPage(_promptTipsVisible ? "open" : "close");
            }

            if (tipCnt.unReaded <= 0)
            {
                spotCtl.SetSelectedPage("none");
            }
            else if (tipCnt.unReaded == 1)
            {
                spotCtl.SetSelectedPage("one");
            }
            else if (tipCnt.unReaded > 1)
            {
                spotCtl.SetSelectedPage("some");
                btn.GetChild("num").asTextField.text = tipCnt.unReaded.ToString();
            }

            if (_classViewController != null)
            {
                _classViewController.PromptTipsView.TipsList.visible = _promptTipsVisible;
            }
        }

        /// <summary>
        /// Adds Time.deltaTime on each call while the shared hint flag is set. Once the total
        /// passes 2 seconds it clears the flag and ends the hint capture.
        /// </summary>
        protected virtual void UpdateHint()
        {
            if (_codeCommonViewController._isHintShowing)
            {
                _hintShowTimer += Time.deltaTime;
                if (_hintShowTimer > 2.0f)
                {
                    _codeCommonViewController._isHintShowing = false;
                    UIUtil.EndCaptureWebView(WEBVIEW_SHOWHINT_CONTEXT);
                }
            }
        }

        /// <summary>
        /// Hook that finishes at once here; subclasses can override it to prepare the hint display.
        /// </summary>
        protected virtual async VeryFS.Utilities.Async.FSTask HandleShowHint()
        {
            return;
        }

        /// <summary>
        /// Flips the theme, saves it as 1 (dark) or 0, updates the button page and broadcasts the
        /// new value.
        /// </summary>
        protected async void OnClickTheme()
        {
            _isDarkTheme = !_isDarkTheme;
            PlayerPrefs.SetInt("PythonTheme", _isDarkTheme ? 1 : 0);
            PlayerPrefs.Save();
            _btnTheme.GetController("theme").selectedIndex = _isDarkTheme ? 1 : 0;
            Facade.SendNotification("EVT_UPDATE_SOFT_THEME", _isDarkTheme);
        }

        /// <summary>
        /// Hook called when the keyboard choice changes; it is empty in this class.
        /// </summary>
        protected virtual async void OnClickUseDiyKeyboard()
        {

        }

        /// <summary>
        /// 移动端关闭设置按钮
        /// </summary>
        protected virtual void MobileCloseSetting()
        {
            GRoot.inst.HidePopup(_colorWidget);
        }

        /// <summary>
        /// Leaves the radio alone while the level locks the keyboard, so the forced DIY choice
        /// stays. Otherwise a stored preference of 1 selects DIY and anything else selects the
        /// system keyboard.
        /// </summary>
        protected void updateKeyboardRadioCtl()
        {
            if (_codeCommonInfo.lockEnglishInput){
                return;
            }
            _isDiyKeyboard = _appProxy.GetKeyboardPlayerPref(0) == 1;
            _KeyboardRadioCtl.selectedIndex = _isDiyKeyboard ? 1 : 0;
        }
        

        #region 注册生命周期
        /// <summary>
        /// args[0] must be a CodeCommonInfo or the cast throws. Free-creation projects also copy
        /// the course name into the editable title.
        /// </summary>
        public override void OnRegister(params object[] args)
        {
            _codeCommonInfo = (CodeCommonInfo)args[0];
            _courseName.text = _codeCommonInfo.courseName;
            if (_codeCommonInfo.isFreeCreation)
            {
                inputTitle.text = _codeCommonInfo.courseName;
            }

            // Restores the saved theme, defaulting to light when none is stored.
            _isDarkTheme = PlayerPrefs.GetInt("PythonTheme", 0) == 1;
            _btnTheme.GetController("theme").selectedIndex = _isDarkTheme ? 1 : 0;
            updateKeyboardRadioCtl();
            _promptTipsVisible = true; // 默认打开
            _colorWidget.visible = false;
            _btnDebugMode.GetController("openState").selectedIndex = isDebugMode ? 1 : 0;
            _btnDebugMode.visible = _codeCommonInfo.showDebugMode;
            // Only course mode resets the tip button, starting from a default count.
            if (!_codeCommonInfo.isFreeCreation)
            {
                HandlePromptCount(default);
            }
        }

        /// <summary>
        /// Hides the settings widget, drops the class view reference and ends any settings capture
        /// left open.
        /// </summary>
        public override void OnRemove()
        {
            _colorWidget.visible = false;
            _classViewController = null;
            UIUtil.EndCaptureWebView(WEBVIEW_CHANGEFONT_CONTEXT);
        }


        /// <summary>
        /// Returns unless the popup was opened by a tap. In the IDE the widget stays transparent
        /// while the capture begins, then becomes visible, and the keyboard radio is synced again.
        /// </summary>
        protected virtual async void OnFontSizePopupShown()
        {
            if (!isShowByClick)
                return;
            if (_appProxy != null && _appProxy.Status == AppStatus.InIDE)
            {
                _colorWidget.alpha = 0;
                await UIUtil.BeginCaptureWebViewFilter(WEBVIEW_CHANGEFONT_CONTEXT, true,
                    _codeCommonViewController.CodeCommonMission.missionContentWebBrowser);
                _colorWidget.alpha = 1;
                updateKeyboardRadioCtl();
            }
        }

        #endregion

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// EVT_UPDATE_KEYBOARD_STATE is accepted but does nothing here.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {

            switch (notification.Name)
            {
                case "EVT_UPDATE_KEYBOARD_STATE":
                    break;
                case "SHOW_HINT":
                    HandleShowHint();
                    break;
                case "EVT_PROMPT_TIP_COUNT":
                    HandlePromptCount((TipCount)notification.Body);
                    break;
                case "EVT_PYTHON_SOFT_CLASSVIEW_INITED":
                    // Keeps the class view so the prompt-tip methods can reach its tip list.
                    _classViewController = _codeCommonViewController.ClassViewController;
                    break;
                case "EVT_SHOW_DRAVILIX_KEYBOARD_TIP":
                {
                    var transition = _titleBar.GetTransition("tip_dravilix");
                    transition?.Play();
                    break;
                }
                case "EVT_CHANGE_KEYBOARD_SETTING":
                {
                    bool isDiy = (bool)notification.Body;
                    ChangeKeyboardSetting(isDiy);
                    break;
                }
                case "EVT_WEB_IDE_SHOW_HINT":
                {
                    TitleBarShowHint((string)notification.Body);
                    break;
                }
                case "EVT_PYTHON_SOFT_IDE_WEB_LOADED":
                {
                    // Any stored value other than Mid or Small is treated as Big. SetSelectedIndex
                    // does not raise onChanged, so SetFontSize is called afterwards to apply and
                    // broadcast the size once.
                    int savedFontSize = PlayerPrefs.GetInt("PythonFontSize", (int)FontSize.Mid);
                    _fontSize = savedFontSize == (int)FontSize.Mid ? FontSize.Mid
                        : savedFontSize == (int)FontSize.Small ? FontSize.Small : FontSize.Big;
                    if (_fontSize == FontSize.Small)
                    {
                        _fontSizeRadioCtl.SetSelectedIndex(2);
                    }
                    else if (_fontSize == FontSize.Mid)
                    {
                        _fontSizeRadioCtl.SetSelectedIndex(1);
                    }
                    else if (_fontSize == FontSize.Big)
                    {
                        _fontSizeRadioCtl.SetSelectedIndex(0);
                    }

                    SetFontSize(_fontSize);
                    break;
                }
            }
        }

        /// <summary>
        /// Runs the hint hook without waiting for it, then asks the facade to show the text.
        /// </summary>
        protected virtual void TitleBarShowHint(string hint)
        {
            HandleShowHint();
            Facade.SendNotification("SHOW_HINT_NEW", hint);
        }

        /// <summary>
        /// From here on the members only store values or return fixed results, giving the title bar
        /// the shape of an IDE view controller.
        /// </summary>
        public string UserStdIn { get; set; }
        public EmbeddedBrowser IdeBrowser { get; }
        public Action<string> onRefreshCodeItem { get; set; }
        public bool RestartBoxShow { get; set; }
        public int tutorialIndex { get; set; }
        public Action onWaitInput { get; set; }
        public Action<string, bool> onPrintTerminal { get; set; }
        public Action onClearConsole { get; set; }
        public Action OnStageSizeChange { get; set; }
        /// <summary>
        /// Shares its backing field with _codeCommonInfo, so a value set here changes the lock
        /// checks and what OnRegister set up.
        /// </summary>
        public CodeCommonInfo CodeCommonInfo
        {
            get => _codeCommonInfo;
            set => _codeCommonInfo = value;
        }

        public bool isLargeStage { get; set; }
        public bool _isRunning { get; set; }
        public bool _isRunningUIState { get; set; }
        public bool _isExecuteFinish { get; set; }
        public bool isWaitingInput { get; set; }
        public bool isDebugMode { get; set; }
        public bool _isHintShowing { get; set; }
        public AbstractStageView StageView { get; set; }
        public ClassViewController ClassViewController { get; }

        public GGroup groupBtns { get; set; }

        /// <summary>
        /// Forwards to the shared IDE view controller.
        /// </summary>
        public CodeCommonQuickInput GetQuickInput()
        {
            return _codeCommonViewController.GetQuickInput();
        }

        
        public void UpdateStageTurtleTerminalViewSize()
        {
        }
        /// <summary>
        /// Swaps in the info without refreshing any title-bar widgets.
        /// </summary>
        public void ResetCommonInfo(CodeCommonInfo commonInfo)
        {
            _codeCommonInfo = commonInfo;
        }

        public bool HasCachePopUpOnlySelf { get; }
        /// <summary>
        /// Always returns false; the title bar has no input area to insert into.
        /// </summary>
        public bool DiyInsertOJInputArea(string code, string funName)
        {
            return false;
        }

        public bool DiyInsertStageInputArea(string code, string funName)
        {
            return false;
        }
        
        public string _workspaceHash { get; set; }

        public CodeCommonMission CodeCommonMission { get; set; }

        public EmbeddedBrowser[] CaptureEmbeddedBrowsers { get; set; }
        public CodeCommonErrorInfo CodeCommonErrorInfo { get; set; }

        public void OnHide()
        {
        }
        
        public void HandleBrowserState(bool isClose)
        {
        }
        #region 轻编程代码setter/getter
        public CodeCommonController CodeCommonController { get; set; }
        public string frontCode { get; set; }
        public string endCode { get; set; }
        public string studentCodeRetract { get; set; }

        /// <summary>
        /// Returns the code unchanged.
        /// </summary>
        public string JsCodePreprocessing(string code)
        {
             return code;
        }
        #endregion
        #region 智能感知
        public CodeCommonController codeCommonController { get; set; }
        public bool DiyInsertAnswerInputArea(string code, string funName)
        {
            return false;
        }
        public bool DiyInsertAddMonitorInputArea(string code, string funName)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// 重置浏览器显示
        /// </summary>
        public async FSTask ResetBrowerVisible()
        {
            await VeryFS.Utilities.Async.FSTask.Done;}
        
        /// <summary>
        /// The project-name box is optional; without it the method returns early and no title-input
        /// handlers are set. Tapping the background selects the whole title, and any edit marks it
        /// as changed. On focus loss, stage focus moves to the state image, and a changed title
        /// shows that image for one second.
        /// </summary>
        private void InitTitleInput()
        {
            var proj = _titleBar.GetChild("inputProjectName")?.asCom;
            if (proj == null)
            {
                return;
            }

            inputTitle = proj.GetChild("inputTitle").asTextInput;
            var inputTitleBg = proj.GetChild("inputTitleBg").asGraph;
            inputTitleBg.onClick.Set(() => { inputTitle.SetSelection(0, inputTitle.text.Length); });
            inputTitle.onChanged.Set(() => { InputStateChanged = true; });
            inputTitleState = proj.GetChild("inputTitleState").asImage;
            inputTitleState.visible = false;
            inputTitle.onFocusOut.Set(async () =>
            {
                Stage.inst.focus = inputTitleState.displayObject;
                if (!InputStateChanged)
                {
                    return;
                }
                
                InputStateChanged = false;
                inputTitleState.visible = true;
                await VeryFS.Utilities.Async.FSTask.Delay(1000);
                inputTitleState.visible = false;
            });
            
        }
    }
}

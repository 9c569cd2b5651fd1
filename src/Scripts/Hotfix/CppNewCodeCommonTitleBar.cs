using System;

using UnityEngine;
using BestHTTP;
using Scripts.Application;

using System.Web;
using DG.Tweening;
using FairyGUI;
using FairyGUI.Utils;
using LitJson;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

using SensorsAnalytics;
using VeryFS.Utilities.Async;
#if AIRTEST
using AirTest;
#endif

namespace Scripts.Hotfix
{
    public class CppNewCodeCommonTitleBar : CodeCommonTitleBar
    {
        private CppNewCodeViewController cppNewCodeViewController;

        private Controller settingOpen;

        private GComponent popupTarget;

        private GGraph comSettingMask;
        private GGraph EditorCodeMask;

        private GComponent _rootView;

        bool isCatureFinish = false;
        
        public CppNewCodeCommonTitleBar(GComponent view, VeryMediator mediator) : base(view,
            mediator)
        {
            _codeCommonMediator = mediator as ICodeIdeMediator;
            _rootView = view;
            if (_codeCommonMediator == null)
                throw new NullReferenceException("mediator转化为ICodeIdeMediator失败,传递的参数mediator需要实现IICodeIdeMediator这个接口");

            _codeCommonViewController = _codeCommonMediator.ViewController;

            cppNewCodeViewController = _codeCommonViewController as  CppNewCodeViewController;
        }

        public override void OnCreate()
        {
            this._appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            
            _rootView = ((PopupWindow)ViewComponent).contentPane;

            _titleBar = cppNewCodeViewController.codeTitleBar;

            comSettingMask = _rootView.GetChild("comSettingMask").asGraph;

            EditorCodeMask = cppNewCodeViewController.codeArea.GetChild("EditorCodeMask").asGraph;
            
            comSettingMask.onClick.Set(context =>
            {
                MobileCloseSetting();
            });
            

            _btn_setting = _titleBar.GetChild("setBtn").asButton;

            settingOpen = _btn_setting.GetController("open");

            _btn_setting.onClick.Set(() =>
            {
                OnClickSetting();
            });
            _btn_setting.onFocusOut.Set(context =>
            {
                MobileCloseSetting();
            });
            
            popupTarget = _titleBar.GetChild("popupTarget").asCom;

            _colorWidget = _titleBar.GetChild("comSetting").asCom;
            _colorWidget.GetController("hasDiy").selectedIndex = 0;
            _btnTheme = _colorWidget.GetChild("btn_theme").asButton;
            _btnTheme.onClick.Set(OnClickTheme);
            _KeyboardRadioCtl = _colorWidget.asCom.GetController("useDiyGrp");
            _KeyboardRadioCtl.onChanged.Set(OnClickUseDiyKeyboard);
            _colorWidget.GetChild("btnDiy").asButton.onClick.Set(async () =>
            {
                TitleBarShowHint("编程键盘已成功切换为【星河键盘】");
            });
            _colorWidget.GetChild("btnSys").asButton.onClick.Set(async () =>
            {

                if (_codeCommonInfo.lockEnglishInput)
                {

                    _KeyboardRadioCtl.selectedIndex = 1;

                    TitleBarShowHint("当前关卡请使用星河键盘进行编程");

                    if (_codeCommonInfo.lockEnglishInput)
                    {
                        AppProxy _appProxy =
                            VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                        var prop = _appProxy.BuildCommonTrackProperties(true);
                        SensorsDataAPI.Track("learning_class_keyboard_switching_lock", prop);
                    }
                    
                }
                else
                {
                    TitleBarShowHint("编程键盘已成功切换为【系统键盘】");
                }
            });
            _fontSizeRadioCtl = _colorWidget.asCom.GetController("radioGrp");
            _fontSizeRadioCtl.onChanged.Set(OnFontSizeRadioCtlChanged);

            _colorWidget.onRemovedFromStage.Add(OnSettingClosed);
        }

        protected virtual void TitleBarShowHint(String hint)
        {
            Facade.SendNotification("SHOW_HINT_NEW", hint);

        }

        protected override async VeryFS.Utilities.Async.FSTask HandleShowHint()
        {
        }



        protected override async void OnClickSetting()
        {

            if (comSettingMask.visible == true || _colorWidget.alpha == 0) return;

            if (_appProxy != null && _appProxy.Status == AppStatus.InIDE)
            {



                _colorWidget.alpha = 0.0f;
                isCatureFinish = false;
                await UIUtil.BeginCaptureWebView(WEBVIEW_CHANGEFONT_CONTEXT);
                isCatureFinish = true;

                EditorCodeMask.visible = true;
                settingOpen.SetSelectedPage("true");
                comSettingMask.visible = true;
                _colorWidget.visible = true;

                _colorWidget.alpha = 1.0f;

                updateKeyboardRadioCtl();
                GRoot.inst.focus = _btn_setting;
            }
        }

        public override void HandlePromptCount(TipCount tipCnt)
        {

        }

        public override void OnRegister(object[] args)
        {
            _codeCommonInfo = (CPPNewCommonInfo) args[0];

            updateKeyboardRadioCtl();

            isCatureFinish = false;
            _colorWidget.visible = false;
            comSettingMask.visible = false;

        }

        protected void OnSettingClosed()
        {
            settingOpen.SetSelectedPage("false");
            _colorWidget.visible = false;
            comSettingMask.visible = false;
            EditorCodeMask.visible = false;
        }

        protected override void SetFontSize(FontSize fntSize)
        {
            PlayerPrefs.SetInt("PythonFontSize", (int) fntSize);
            int fnt = 24;
            AppProxy _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            String noteDesc = String.Empty;
            if (fntSize == FontSize.Big)
            {
                fnt = 32;
                noteDesc = "huge";
            }
            else if (fntSize == FontSize.Mid)
            {
                fnt = 26;
                noteDesc = "large";
            }
            else if (fntSize == FontSize.Small)
            {
                fnt = 20;
                noteDesc = "standard";
            }

            VeryFacade.Instance.SendNotification("EVT_CHANGE_IDE_FRONT_SIZE", fnt);

            _codeCommonViewController.IdeBrowser?.EvaluateJavaScript(string.Format("SetEditorFontSize({0})", fnt), data =>
            {
            },true);
            CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_fontsize_click", "buttonType", noteDesc);
        }

        protected override async void MobileCloseSetting()
        {
            if (!isCatureFinish) return;
            _colorWidget.visible = false;
            comSettingMask.visible = false;
            EditorCodeMask.visible = false;
            settingOpen.SetSelectedPage("false");

            // End Capture
            UIUtil.EndCaptureWebView(WEBVIEW_CHANGEFONT_CONTEXT);
            
        }

        public override void OnRemove()
        {
            settingOpen.SetSelectedPage("false");
            isCatureFinish = false;
            _colorWidget.visible = false;
            _colorWidget.visible = false;
            _classViewController = null;
            UIUtil.EndCaptureWebView(WEBVIEW_CHANGEFONT_CONTEXT);
            UIUtil.EndCaptureWebView(WEBVIEW_SHOWHINT_CONTEXT);

        }


    }
}

/*
 * Builds and wires the Python quick-input bar, a panel of shortcut buttons, for both the soft IDE
 * and the hardware IDE. The factory fills the fields that InitOnCreate reads and runs it. It then
 * records the webview image's default size and position and registers the instance as
 * UIUtil.quickInput. InitOnCreate binds each button, choosing run, stop and download behavior by
 * isSoft, and sends a usage event on open, close, run and download. InitOnRegister registers the
 * instance as the global again after the base setup.
 */
using System.Collections.Generic;
using FairyGUI;
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Utilities;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;


namespace Scripts.Hotfix
{
    /// <summary>Python 软件版快捷输入入口类；复用通用层快捷输入能力。</summary>
    public class PythonQuickInput : CodeCommonQuickInput
    {
        public static PythonQuickInput NewPythonQuickInput(PythonMortonSoftViewController ideSoftViewController, ScratchViewController ideViewController, GComponent rootView, GImage _ideWebviewCom, ICodeIdeMediator mediator = null)
        {
            var pythonQuickInput = new PythonQuickInput();
            // A non-null soft controller selects the soft layout; otherwise the hardware
            // controller is used for downloads.
            pythonQuickInput.isSoft = ideSoftViewController != null;
            pythonQuickInput._rootView = rootView;
            pythonQuickInput.quickInputView = rootView.GetChild("quickInput").asCom;
            pythonQuickInput._codeIdeCommonViewController = ideSoftViewController;
            pythonQuickInput._hardwareCodeViewController = ideViewController;
            // _rootView and both controllers must be set before this call because InitOnCreate
            // reads them; the webview sizes below are not yet set while it runs.
            pythonQuickInput.InitOnCreate();
            pythonQuickInput.IdeWebviewCom = _ideWebviewCom;
            pythonQuickInput.webImageDefaultHeight = _ideWebviewCom.height;
            pythonQuickInput.webImageDefaultWidth = _ideWebviewCom.width;
            pythonQuickInput.webImageDefaultY = _ideWebviewCom.y;
            pythonQuickInput._codeCommonMediator = mediator;
            // Becomes the global quick input, replacing any earlier instance.
            UIUtil.quickInput = pythonQuickInput;
            PinyinDictionary.InitData();
            return pythonQuickInput;
        }

        protected override void InitOnCreate()
        {
            base.InitOnCreate();
            quickInputView = _rootView.GetChild("quickInput").asCom;
            quickInputView.visible = false;
            quickCodeDesc = quickInputView.GetChild("codeDesc").asCom;
            _rootBtnQuickInput = _rootView.GetChild("btn_quickInput").asButton;
            _rootBtnQuickInput.onClick.Set(() =>
            {
                OnClickRootBtnQuickInput();
                // The event name is shared by the handlers below: 'open' here, 'close' or
                // 'close_keyboard' on close and run, 'download' or 'download_keyboard' on
                // download, depending on whether the custom keyboard is showing.
                CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "open");
            });
            OnQuickInputEvent();
            var btnCancel = quickInputView.GetChild("btn_close");
            btnCancel.onClick.Set(() =>
            {
                CloseQuickInputView();
                if (showDiyKeyboard)
                {
                    CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "close_keyboard");
                }
                else
                {
                    CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "close");
                }
            });

            var btnSpace = quickInputView.GetChild("btn_space");
            btnSpace.onClick.Set(() =>
            {
                // Space, enter and delete go through QuickInsertCode as editor commands, tagged 1,
                // 2 and 3.
                QuickInsertCode("1", "#space", "ExecCommand");
            });

            var btnEnter = quickInputView.GetChild("btn_enter");
            btnEnter.onClick.Set(() =>
            {
                QuickInsertCode("2", "#enter", "ExecCommand");
            });

            var btnDel = quickInputView.GetChild("btn_del");
            btnDel.onClick.Set(() =>
            {
                QuickInsertCode("3", "#del", "ExecCommand");
            });

            if (isSoft)
            {
                // The soft page switches the bar to the soft layout, and the editor status call
                // uses the capitalized function name; the hardware branch uses the lowercase one.
                quickInputView.GetController("soft").SetSelectedPage("true");
                SetEditorStatusFuncName = "SetEditorStatus";
                var btnRun = quickInputView.GetChild("btn_run");
                btnRun.onClick.Set(() =>
                {
                    // Two-second throttle: with the last accepted click at 10.0 s, a click at 11.5
                    // s is ignored and one at 12.1 s runs the code; the bar closes and the event
                    // is sent before RunCode.
                    if (Time.time - lastBtnRunClickTime > 2.0f)
                    {
                        lastBtnRunClickTime = Time.time;
                        CloseQuickInputView();
                        if (showDiyKeyboard)
                        {
                            CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "close_keyboard");
                        }
                        else
                        {
                            CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "close");
                        }
                        _codeIdeCommonViewController.RunCode("quickinput");
                    }
                });

                var btnStop = quickInputView.GetChild("btn_stop").asButton;
                btnStop.onClick.Set(() =>
                {
                    // Stop closes both the custom keyboard and the bar before stopping the run;
                    // the null checks cover a missing stage view.
                    _codeIdeCommonViewController?.StageView?.CloseDiyAndQuickInput();
                    CloseQuickInputView(false);
                    _codeIdeCommonViewController.StopRun(true);
                });

                var btnDownload = quickInputView.GetChild("btn_download");
                btnDownload.onClick.Set(() =>
                {
                    CloseQuickInputView(false);
                    FSTask.Delay(100);
                    if (showDiyKeyboard)
                    {
                        CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "download_keyboard");
                    }
                    else
                    {
                        CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "download");
                    }
                    _codeIdeCommonViewController.OnClickBtnDownload();
                });
            }
            else
            {
                quickInputView.GetController("soft").SetSelectedPage("false");
                SetEditorStatusFuncName = "setEditorStatus";
                var btnDownload = quickInputView.GetChild("btn_download");
                btnDownload.onClick.Set(() =>
                {
                    CloseQuickInputView(false);
                    FSTask.Delay(100);
                    if (showDiyKeyboard)
                    {
                        CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "download_keyboard");
                    }
                    else
                    {
                        CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "download");
                    }
                    // Only PythonMortonViewController and CppHardwareViewController are handled;
                    // with any other hardware controller, download only closes the bar and sends
                    // the event.
                    if (_hardwareCodeViewController is PythonMortonViewController)
                    {
                        (_hardwareCodeViewController as PythonMortonViewController).OnClickDownload();
                    }
                    else if (_hardwareCodeViewController is CppHardwareViewController)
                    {
                        (_hardwareCodeViewController as CppHardwareViewController).OnClickDownload();
                    }
                });
            }

            var btnReset = quickInputView.GetChild("btn_reset");
            btnReset.onClick.Set(() =>
            {
                OnClickReset();
            });

            var btnKeyboard = quickInputView.GetChild("btn_keyboard");
            // The keyboard button's state is set up before its click handler is attached.
            InitShowQuickInputKeyboardBtn();
            btnKeyboard.onClick.Set(() =>
            {
                OnClickBtnKeyBoard();
            });

            // diyKeyboard is assigned just before InitDiyKeyOnCreate is called.
            diyKeyboard = quickInputView.GetChild("diyKeyboard").asCom;
            InitDiyKeyOnCreate();
        }

        public override void InitOnRegister(List<CodeCommonTemplate> codeTemplates, bool isDark = false, bool lockEng = false, bool useQuickDefault = false)
        {
            base.InitOnRegister(codeTemplates, isDark, lockEng, useQuickDefault);
            // Registration runs again here, so the instance registered last becomes the global
            // quick input even if another was created in between.
            UIUtil.quickInput = this;
        }

        /// <summary>
        /// Puts the current theme page on the bar's keyboard-settings button (the one button of
        /// the bar that the IDE's theme swap does not reach through <see cref="CodeCommonQuickInput.SetTheme"/>).
        /// </summary>
        public void UpdateSettingBtnTheme()
        {
            // The null checks make this a no-op before the view exists or when the button has no
            // theme controller.
            var btn = quickInputView?.GetChild("btn_keyboard")?.asCom;
            btn?.GetController("theme")?.SetSelectedPage(theme);
        }
    }
}

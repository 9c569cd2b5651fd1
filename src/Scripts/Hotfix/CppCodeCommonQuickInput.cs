/*
 * Builds the quick-input panel of the C++ IDE from children of a root FairyGUI component and wires
 * its buttons. NewQuickInput is the entry point. It sets isSoft, the root view, the panel and the
 * view controller, then calls InitOnCreate, which reads them, and only afterwards stores the web
 * image, its default size and the mediator. InitOnCreate hooks the editing keys to
 * QuickInsertCode. It shows run and stop buttons when isSoft is set, which NewQuickInput does when
 * a view controller is given, and a download button otherwise. Button clicks report sensor events
 * whose state depends on whether the custom keyboard is shown. UIUtil.quickInput is pointed at the
 * instance by NewQuickInput and again on each InitOnRegister.
 */
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using SensorsAnalyticsSDK;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class CppCodeCommonQuickInput : CodeCommonQuickInput
    {
        /// <summary>
        /// Null when the controller given to the constructor is not a CppCodeViewController.
        /// </summary>
        private CppCodeViewController cppCodeViewController;
        /// <summary>
        /// The cast on null selects the base constructor that takes a ScratchViewController, and no
        /// Scratch controller is given.
        /// </summary>
        public CppCodeCommonQuickInput(ICodeIdeViewController ideSoftViewController, GComponent rootView, GImage _ideWebviewCom, ICodeIdeMediator mediator) : base(ideSoftViewController, (ScratchViewController)null, rootView, _ideWebviewCom, mediator)
        {
            cppCodeViewController = ideSoftViewController as CppCodeViewController;
        }

        public CppCodeCommonQuickInput()
        {

        }

        protected override void InitOnCreate()
        {
            // Base setup runs before the children below are looked up and wired.
            base.InitOnCreate();
            quickInputView = _rootView.GetChild("quickInput").asCom;
            quickInputView.visible = false;
            quickCodeDesc = quickInputView.GetChild("codeDesc").asCom;

            _rootBtnQuickInput = _rootView.GetChild("btn_quickInput").asButton;
            _rootBtnQuickInput.onClick.Add(() => {

                OnClickRootBtnQuickInput();
                AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "open");
                //弱引导流程按钮步骤
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                // The click also completes the ClickKeyboardEntry guide step, but only while the
                // IDE guide is active.
                if (appProxy.curGuideType == GeneGuideType.IDE)
                {
                    var guideStep = new GeneGuideStep();
                    guideStep.stepType = GeneGuideStep.GeneGuideStepType.ClickKeyboardEntry;
                    VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_COMPLETE_STEP", guideStep);
                }
            });

            OnQuickInputEvent();

            var btn_close = quickInputView.GetChild("btn_close");
            btn_close.onClick.Add(() => {
                CloseQuickInputView(true);
                if (showDiyKeyboard)
                {
                    AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "close_keyboard");
                }
                else
                {
                    AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "close");
                }
            });



            var btn_space = quickInputView.GetChild("btn_space");
            btn_space.onClick.Add(() => {
                // Space, enter and delete all go through QuickInsertCode, with the ids "1", "2"
                // and "3" and the third argument "ExecCommand".
                QuickInsertCode("1", "#space", "ExecCommand");
            });

            var btn_enter = quickInputView.GetChild("btn_enter");
            btn_enter.onClick.Add(() => {
                QuickInsertCode("2", "#enter", "ExecCommand");
            });

            var btn_del = quickInputView.GetChild("btn_del");
            btn_del.onClick.Add(() => {
                QuickInsertCode("3", "#del", "ExecCommand");
            });

            //快捷输入界面在线上和软件上显示的按钮不同
            if (isSoft)
            {
                quickInputView.GetController("soft").SetSelectedPage("true");
                SetEditorStatusFuncName = "SetEditorStatus";

                var btn_run = quickInputView.GetChild("btn_run");
                btn_run.onClick.Add(() => {
                    // Rules fire on every click, but closing the panel and running the code are
                    // limited to once per 3 seconds of Time.time. For example, clicks at 10 s and
                    // 13.5 s both run the code, while a click at 12 s only fires the rules.
                    FireRuleButtonClicked();//触发规则
                    if (Time.time - lastBtnRunClickTime > 3)
                    {
                        lastBtnRunClickTime = Time.time;
                        CloseQuickInputView(true);
                        if (showDiyKeyboard)
                        {
                            AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "close_keyboard");
                        }
                        else
                        {
                            AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "close");
                        }
                       
                        _codeIdeCommonViewController.RunCode("quickinput");
                    }

                });

                var btn_stop = this.quickInputView.GetChild("btn_stop").asButton;
                btn_stop.onClick.Add(() =>
                {
                    // The null-conditional calls skip closing the stage keyboards when no
                    // controller or stage view is set, but StopRun below still needs a controller.
                    _codeIdeCommonViewController?.StageView?.CloseDiyAndQuickInput();
                    CloseQuickInputView(false);
                    _codeIdeCommonViewController.StopRun(true);
                });
            }
            else
            {
                quickInputView.GetController("soft").SetSelectedPage("false");
                SetEditorStatusFuncName = "setEditorStatus";

                var btn_download = quickInputView.GetChild("btn_download");
                btn_download.onClick.Add(() => {
                    CloseQuickInputView(false);
                    FSTask.Delay(100);
                    if (showDiyKeyboard)
                    {
                        AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "download_keyboard");
                    }
                    else
                    {
                        AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "download");
                    }
                    

                    // Download is forwarded only to a PythonMortonViewController or a
                    // CppHardwareViewController; any other controller gets no download call.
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

            var btn_reset = quickInputView.GetChild("btn_reset");
            btn_reset.onClick.Add(() => {
                OnClickReset();
            });

            //切换到软键盘
            var btn_keyboard = quickInputView.GetChild("btn_keyboard");
            // The keyboard button state is set up before its click handler is attached.
            InitShowQuickInputKeyboardBtn();
            btn_keyboard.onClick.Add(() => {
                OnClickBtnKeyBoard();
            });



            this.diyKeyboard = quickInputView.GetChild("diyKeyboard").asCom;
            InitDiyKeyOnCreate();
            // This panel always uses the cppSymbolChars order, whatever the learning subject.
            ReplaceSymbolOrder(cppSymbolChars);
        }
        
        public static CppCodeCommonQuickInput NewQuickInput(CppCodeViewController ideSoftViewController, GComponent rootView, GImage _ideWebviewCom, ICodeIdeMediator mediator)
        {
            var codeCommonQuickInput = new CppCodeCommonQuickInput(ideSoftViewController, rootView, _ideWebviewCom,mediator);
            // isSoft is true exactly when a view controller was given, and it must be set before
            // InitOnCreate chooses between the run and download buttons.
            codeCommonQuickInput.isSoft = (ideSoftViewController != null);
            codeCommonQuickInput._rootView = rootView;
            codeCommonQuickInput.quickInputView = rootView.GetChild("quickInput").asCom;
            codeCommonQuickInput._codeIdeCommonViewController = ideSoftViewController;
            // InitOnCreate needs the fields assigned above; the web image values below are set
            // after it and so are not available during it.
            codeCommonQuickInput.InitOnCreate();
            codeCommonQuickInput.IdeWebviewCom = _ideWebviewCom;
            // The default height, width and y are taken from the web image as it is at creation
            // time.
            codeCommonQuickInput.webImageDefaultHeight = _ideWebviewCom.height;
            codeCommonQuickInput.webImageDefaultWidth = _ideWebviewCom.width;
            codeCommonQuickInput.webImageDefaultY = _ideWebviewCom.y;
            codeCommonQuickInput._codeCommonMediator = mediator;

            // Registers the instance globally; InitOnRegister assigns it again, so the last
            // registered panel is the one kept.
            UIUtil.quickInput = codeCommonQuickInput;
            PinyinDictionary.InitData();
            return codeCommonQuickInput;
        }
        
        public override void InitOnRegister(List<CodeCommonTemplate> codeTemplates, bool isDark = false, bool lockEng = false, bool useQuickDefault = false)
        {
            base.InitOnRegister(codeTemplates, isDark, lockEng, useQuickDefault);
            UIUtil.quickInput = this;
        }

        /// <summary>
        /// Empty override, so the base width update does not run for this panel.
        /// </summary>
        public override void UpdateQuickViewWidth()
        {
        }
    }
}

/*
 * Drives the C++ editor's quick-input panel and its custom keyboard, and routes taps, key presses
 * and long-press cursor dragging to the area that has input: the web IDE, the terminal, OJ or the
 * add-monitor field. NewQuickInput builds the instance, sets isSoft before InitOnCreate so that
 * InitOnCreate can pick the editor-status function, and wires every button and the long-press
 * gesture. InitOnRegister later syncs the root quick button with the JS side. Opening and closing
 * go through OnClickRootBtnQuickInput and CloseQuickInputView, and both end in CheckIdeSize to
 * tell the IDE whether the panel is showing. The long-press flags are shared with the insert
 * overrides, so a finger lifted after dragging does not also type a key.
 */
using System.Collections.Generic;
using FairyGUI;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Creation.Editor;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeCommonQuickInput : CodeCommonQuickInput
    {
        /// <summary>
        /// Null when the base terminal is not a CppNewCodeCommonTerminal, so every use below goes
        /// through ?. to skip the call.
        /// </summary>
        public CppNewCodeCommonTerminal cppNewCodeCommonTerminal => CodeTerminal as CppNewCodeCommonTerminal;
        
        /// <summary>
        /// The custom keyboard's button that swaps back to the quick-input word list. It is wired
        /// in InitOnCreate.
        /// </summary>
        private GButton keyboardToQuickInputBtn;

        /// <summary>
        /// Holds the same controller as the constructor argument, cast to the C++ type. It is null
        /// if the cast fails.
        /// </summary>
        private CppNewCodeViewController cppNewCodeViewController;
        /// <summary>
        /// Its "true"/"false" page mirrors whether the root quick button is visible. It is set in
        /// InitOnRegister and so needs InitOnCreate to have run first.
        /// </summary>
        private Controller hasQuickController;

        // 长按
        private GGraph PressMask;
        /// <summary>
        /// The drag indicator. It follows the finger during a long press and is clamped to the
        /// keyboard's bounds.
        /// </summary>
        private GGraph PressPoint;
        /// <summary>
        /// Page "true" shows the long-press overlay and "false" hides it.
        /// </summary>
        private Controller PressController;
        /// <summary>
        /// The anchor that each drag delta is measured from, in diyKeyboard-local coordinates.
        /// </summary>
        private Vector2 lastPressPointPos;

        /// <summary>
        /// Becomes true in OnEditorFocus and is reset in InitOnRegister. Until then, quick inserts
        /// aimed at the IDE are refused with a hint.
        /// </summary>
        private bool hasFocusedOnce;
        private bool _cursorMovePending = false; // 节流标志：等待 IDE 响应后再发下一条
        private bool _longPressTriggered = false; // 防止长按释放时误触发 click 输入
        private bool _isLongPressing = false;     // 长按挪动期间锁定，防止偶发伪 click 在 MoveCursor 期间删除字符

        public CppNewCodeCommonQuickInput(
            ICodeIdeViewController ideSoftViewController,
            GComponent rootView,
            GImage _ideWebviewCom,
            ICodeIdeMediator mediator
        ) : base(ideSoftViewController, null, rootView, _ideWebviewCom, mediator)
        {
            // Prefix for this panel's FairyGUI package resource URLs.
            FairyAssetAddrPre = "ui://QuickInput/";
            cppNewCodeViewController = ideSoftViewController as CppNewCodeViewController;
        }
        
        /// <summary>The enter key of the quick input, as the keyboard's enter button sends it.</summary>
        public void OnClickEnter(object sender, object args)
        {
            // Sends the keypad enter key code as the argument of the insert-code notification.
            VeryFacade.Instance.SendNotification("EVT_PYTHON_QUICK_INPUT_INSERT_CODE", KeyCode.KeypadEnter);
        }

        /// <summary>True when the system keyboard is used instead of the custom one.</summary>
        public bool useStandardKeyboard => !useDiyKeyboard;

        /// <summary>Sets the text of the custom keyboard's input line.</summary>
        public void SetInputString(string value)
        {
            // A null value is stored as an empty string, so the text field is never set to null.
            pinyuInput = value ?? string.Empty;
            if (pinyuInputText != null)
            {
                pinyuInputText.text = pinyuInput;
            }
        }

        /// <summary>
        /// Toggles the panel from the IDE's web button. A visible panel closes only while the word
        /// list is shown; with the custom keyboard up, it stays open and the focus is set again.
        /// </summary>
        public void WebBtnQuickInputCallBack()
        {
            // 如果 quickInput 已经打开 且不是自定义键盘 关闭
            // 否则打开
            if (quickInputView.visible && !showDiyKeyboard)
            {
                CloseQuickInputView();
            }
            else
            {
                // 如果是舞台中 或者是答案编辑器 则不呼出
                if (KeyboardInputAreaType == InputAreaType.Stage || KeyboardInputAreaType == InputAreaType.Answer)
                {
                    // The stage and answer-editor fields never open the panel, and no sensor event
                    // is logged for them.
                    return;
                }
                if (KeyboardInputAreaType == InputAreaType.Terminal || KeyboardInputAreaType==InputAreaType.OJ)
                {
                    OnClickRootBtnQuickInput();
                    if (KeyboardInputAreaType == InputAreaType.Terminal)
                    {
                        // The panel is opened before the focus request, so the terminal or OJ
                        // field gets the focus back after the root button's handler has run.
                        CodeTerminal.RequestInputComFocus();
                    }
                    else
                    {
                        CodeTerminal.RequestOJFocus();
                    }
                }
                else
                {
                    OnClickRootBtnQuickInput();
                    // The IDE and any other area type also tell the page that quick input is now
                    // active.
                    CallIDEJsCode("ToggleQuickInputActive", "true");
                }
                // 快捷输入弹出打点
                AddPythonQuickInputSensor("learning_ide_quickinput_keyboard_show", "entrance", "IDE_button");
            }
        }

        protected override void CheckIdeSize()
        {
            // The add-monitor area keeps the IDE layout as it is and sends no notification.
            if(KeyboardInputAreaType == InputAreaType.ADD_MONITOR)
                return;
            
            if (_codeIdeCommonViewController != null)
            {
                if (_codeIdeCommonViewController as CppNewCodeViewController != null)
                {
                    // Skipped until the C++ IDE reports ready, so no JS calls reach a page that
                    // has not loaded. Other controller types go through.
                    if (!(_codeIdeCommonViewController as CppNewCodeViewController).IdeIsReady)
                        return;
                }
            }
            
            Vector2 ideViewInGlobal = IdeWebviewCom.LocalToGlobal(Vector2.zero);

            // 计算quickInput的位置
            Vector2 quickInputViewInGlobal = quickInputView.LocalToGlobal(Vector2.zero);

            // Reports the current open type so that listeners can resize the IDE view.
            VeryFacade.Instance.SendNotification(
                "EVT_PYTHON_QUICK_INPUT_VIEW_SHOW",
                GetQuickInputOpenType(),
                null
            );

            
            if (quickInputView.visible)
            {
                // The editor's line-edit limit is on while the panel is visible and off when it is
                // hidden. Open and close paths call this method after setting visibility for that
                // reason.
                CallIDEJsCode("OnLimitEditLine", "");         
            }
            else
            {
                CallIDEJsCode("OffLimitEditLine", "");
            }
            UpdateWebEditorStatus();
        }

        /// <summary>
        /// Runs after creation, each time the panel is registered. It depends on hasQuickController
        /// and PressController, which InitOnCreate assigns.
        /// </summary>
        public override void InitOnRegister(List<CodeCommonTemplate> codeTemplates, bool isDark = false, bool lockEng = false, bool useQuickDefault=false)
        {
            base.InitOnRegister(codeTemplates, isDark, lockEng, useQuickDefault);

            UIUtil.quickInput = this;
            // Resets the stored system-keyboard height for the new session.
            lastSysKeyboardHeight = 0;

            if (_rootBtnQuickInput.visible)
            {
                // The JS quick button and the keyboard's hasQuick page follow the root button's
                // visibility, which the base call has already settled.
                CallIDEJsCode("ToggleQuickInput", "true");
                AddPythonQuickInputSensor("learning_ide_quickinput_button_show", "", null);
                hasQuickController.SetSelectedPage("true");
            }
            else
            {
                CallIDEJsCode("ToggleQuickInput", "false");
                hasQuickController.SetSelectedPage("false");
            }

            // Lowering the width by 100 and raising it back leaves row4 at its old width, but it
            // passes through a width change.
            GGroup row4 = diyKeyboard.GetChild("row4").asGroup;
            row4.width -= 100;
            row4.width += 100;

            hasFocusedOnce = false;

            PressController.SetSelectedPage("false");

            // Clears any long-press block left from the last session, so the first key press after
            // registering is not dropped.
            _longPressTriggered = false;
        }

        /// <summary>
        /// Looks up the panel's children under the root view and attaches handlers. It reads
        /// isSoft, so the caller must set that field first.
        /// </summary>
        protected override void InitOnCreate()
        {
            quickInputView = _rootView.GetChild("quickInput").asCom;
            quickInputView.visible = false;
            quickCodeDesc = quickInputView.GetChild("codeDesc").asCom;

            _rootBtnQuickInput = _rootView.GetChild("btn_quickInput").asButton;
            OnQuickInputEvent();

            GObject btn_close = quickInputView.GetChild("btn_close");
            btn_close.onClick.Set(() =>
            {
                CloseQuickInputView();
                if (showDiyKeyboard)
                {
                    AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "close_keyboard");
                }
                else
                {
                    AddPythonQuickInputSensor("learning_class_quickinput_click", "state", "close");
                }
            });
            GObject btn_space = quickInputView.GetChild("btn_space");
            btn_space.onClick.Set(() =>
            {
                // Space, enter and delete send the codes "1", "2" and "3" through ExecCommand with
                // no encoding. Like any other quick insert, they are subject to the override's
                // focus and long-press checks.
                QuickInsertCode("1", "#space", "ExecCommand", false);
            });
            GObject btn_enter = quickInputView.GetChild("btn_enter");
            btn_enter.onClick.Set(() =>
            {
                QuickInsertCode("2", "#enter", "ExecCommand", false);
            });
            GObject btn_del = quickInputView.GetChild("btn_del");
            btn_del.onClick.Set(() =>
            {
                QuickInsertCode("3", "#del", "ExecCommand", false);
            });

            if (isSoft)
            {
                quickInputView.GetController("soft").SetSelectedPage("true");
                // Soft and non-soft editors use different casing for the JS status function, and
                // the chosen name is kept for later status updates.
                SetEditorStatusFuncName = "SetEditorStatus";
            }
            else
            {
                quickInputView.GetController("soft").SetSelectedPage("false");
                SetEditorStatusFuncName = "setEditorStatus";
            }

            GObject btn_keyboard = quickInputView.GetChild("btn_keyboard");
            InitShowQuickInputKeyboardBtn();
            btn_keyboard.onClick.Set(() =>
            {
                OnClickBtnKeyBoard();
                // Opening the custom keyboard marks quick input as inactive on the JS side.
                CallIDEJsCode("ToggleQuickInputActive", "false");
            });
            // 自定义键盘相关代码
            diyKeyboard = quickInputView.GetChild("diyKeyboard").asCom;
            hasQuickController = diyKeyboard.GetController("hasQuick");
            keyboardToQuickInputBtn = diyKeyboard.GetChild("btnQuick").asButton;
            keyboardToQuickInputBtn.onClick.Set(() =>
            {
                // Does nothing when there are no quick-input words to show. Otherwise it hides the
                // custom keyboard, shows the word list and refreshes the IDE size state.
                if (hasQuickInputWords)
                {
                    quickInputView.GetController("showDiy").SetSelectedPage("false");
                    CallIDEJsCode("QuickInputShow", "");
                    CallIDEJsCode("ToggleQuickInputActive", "true");
                    showDiyKeyboard = false;
                    UpdateQuickInputKeyboardBtn();
                    CheckIdeSize();
                    // 快捷输入弹出打点
                    AddPythonQuickInputSensor("learning_ide_quickinput_keyboard_show", "entrance", "dravilixKeyboard");
                }
            });
            InitDiyKeyOnCreate();

            // Puts the symbol keys into the C++ symbol order.
            ReplaceSymbolOrder(cppSymbolChars);

            InitLongPress();
        }
        /// <summary>
        /// Must run after diyKeyboard is assigned, since it reads the overlay parts from it.
        /// </summary>
        private void InitLongPress()
        {
            PressMask = diyKeyboard.GetChild("pressMask").asGraph;
            PressPoint = diyKeyboard.GetChild("pressPoint").asGraph;
            PressController = diyKeyboard.GetController("pressing");
            AddBtnLongPressCallBack(diyKeyboard);
            // touchBegin 兜底：第二根手指按下时强制退出长按，避免伪 click 事件继续触发删除
            diyKeyboard.onTouchBegin.Add(() =>
            {
                // A second finger landing during a drag ends the long press right away.
                if (_isLongPressing && Input.touchCount > 1)
                {
                    EndLongPress();
                }
            });
        }
        
        /// <summary>
        /// With trigger 1 the gesture starts after one second of holding. With once false, onAction
        /// repeats every 0.05 seconds while held, and the 999 hold radius lets the finger travel
        /// across the keyboard without cancelling.
        /// </summary>
        private void AddBtnLongPressCallBack(GObject obj)
        {
            LongPressGesture longPressGesture = new LongPressGesture(obj);
            longPressGesture.trigger = 1f;
            longPressGesture.once = false;
            longPressGesture.interval = 0.05f;
            longPressGesture.holdRangeRadius = 999;
            
            longPressGesture.onBegin.Add(() =>
            {
                // A press that is already active is not started again, so the cursor-move state is
                // not reset in the middle of a drag.
                if (_isLongPressing) return;
                switch (KeyboardInputAreaType)
                {
                    case InputAreaType.IDE:
                        PressController.SetSelectedPage("true");
                        CallIDEJsCode("SetKeyboardCursorMoveMode", "enter");
                        // Clears any pending throttle flag left from the last drag, so the first
                        // move of this drag is sent.
                        _cursorMovePending = false;
                        lastPressPointPos = diyKeyboard.GlobalToLocal(Stage.inst.touchPosition);
                        PressPoint.SetXY(lastPressPointPos.x, lastPressPointPos.y);
                        break;
                    case InputAreaType.Terminal:
                        PressController.SetSelectedPage("true");
                        cppNewCodeCommonTerminal?.ResetTerminalCaretAccumulator();
                        lastPressPointPos = diyKeyboard.GlobalToLocal(Stage.inst.touchPosition);
                        PressPoint.SetXY(lastPressPointPos.x, lastPressPointPos.y);
                        break;
                    case InputAreaType.OJ:
                        PressController.SetSelectedPage("true");
                        cppNewCodeCommonTerminal?.ResetOJCaretAccumulator();
                        cppNewCodeCommonTerminal?.ScrollToOJCaret();
                        lastPressPointPos = diyKeyboard.GlobalToLocal(Stage.inst.touchPosition);
                        PressPoint.SetXY(lastPressPointPos.x, lastPressPointPos.y);
                        break;
                    default:
                        // Other area types return before the flags are set, so the long press does
                        // nothing and later clicks are not blocked.
                        return;
                }
                _longPressTriggered = true;
                _isLongPressing = true;
            });
            longPressGesture.onAction.Add(() =>
            {
                // Any touch count other than one, zero included, ends the press instead of moving
                // the cursor.
                if (!quickInputView.visible) return;
                // 多指时自动退出长按，避免取 touchPosition[0] 时坐标跳变导致光标乱跳、偶发伪 click 删除字符
                if (Input.touchCount != 1)
                {
                    EndLongPress();
                    return;
                }
                Vector2 diyKeyboardPos = diyKeyboard.GlobalToLocal(Stage.inst.touchPosition);
                // The indicator is clamped to the keyboard, but the delta below uses the unclamped
                // touch position.
                PressPoint.SetXY(
                    Mathf.Clamp(diyKeyboardPos.x, 0, diyKeyboard.width),
                    Mathf.Clamp(diyKeyboardPos.y, 0, diyKeyboard.height)
                );
                // 用位移量驱动光标移动
                float dx = diyKeyboardPos.x - lastPressPointPos.x;
                float dy = diyKeyboardPos.y - lastPressPointPos.y;
                // 死区：位移太小不发命令，避免手指抖动反复触发
                if (Mathf.Abs(dx) < 0.5f && Mathf.Abs(dy) < 0.5f) return;

                switch (KeyboardInputAreaType)
                {
                    case InputAreaType.IDE:
                        // 节流：仅在等待响应返回后再发下一条
                        if (!_cursorMovePending)
                        {
                            // Only one JS move is in flight at a time, and the callback clears the
                            // flag. While a call is pending the tick's delta is dropped, because
                            // the anchor still advances below.
                            _cursorMovePending = true;
                            _ideBrowser?.EvaluateJavaScript(
                                $"MoveEditorCursorByDelta({dx}, {dy})",
                                _ => _cursorMovePending = false,
                                true);
                        }
                        break;
                    case InputAreaType.Terminal:
                        // The terminal uses only the horizontal delta, while OJ gets both axes.
                        cppNewCodeCommonTerminal?.MoveTerminalCursorByDelta(dx);
                        break;
                    case InputAreaType.OJ:
                        cppNewCodeCommonTerminal?.MoveOJCursorByDelta(dx, dy);
                        break;
                    default:
                        return;
                }
                // The next tick measures from here, so each delta covers one interval of movement.
                lastPressPointPos = diyKeyboardPos;
            });
            longPressGesture.onEnd.Add(() =>
            {
                EndLongPress();
            });
        }

        /// <summary>
        /// Calls after the press has ended, from onEnd, touchBegin, onAction or
        /// CloseQuickInputView, return at once.
        /// </summary>
        private void EndLongPress()
        {
            if (!_isLongPressing) return;
            _isLongPressing = false;
            PressController.SetSelectedPage("false");
            if (KeyboardInputAreaType == InputAreaType.IDE)
            {
                // Only the IDE entered a JS cursor-move mode, so only the IDE is told to exit it.
                CallIDEJsCode("SetKeyboardCursorMoveMode", "exit");
            }

            // 稍后清除状态，确保当帧 click 事件仍被拦截
            Timers.inst.Add(0.05f, 1, (_) => { _longPressTriggered = false; });
        }

        // 覆盖基类方法，阻止长按释放时误触发输入
        protected override void DiyInsertCode(string code, string funName = "DravilixInsertCode", bool encode = true, bool UpdateHead = true)
        {
            // True from the start of a long press until 0.05 seconds after it ends. Key releases
            // in that window insert nothing.
            if (_longPressTriggered) return;
            base.DiyInsertCode(code, funName, encode, UpdateHead);
        }

        // 覆盖基类方法，阻止长按释放时误触发输入
        protected override void QuickInsertCode(string code, string tag, string funName = "InsertCode", bool encode = true)
        {
            // The guards run in this order: long-press block, then stage and answer exclusion,
            // then the first-focus check, which covers the IDE and any other type except OJ,
            // Terminal and ADD_MONITOR.
            if (_longPressTriggered) return;
            // 舞台中 或者答案编辑器 不触发
            if (KeyboardInputAreaType == InputAreaType.Stage || KeyboardInputAreaType == InputAreaType.Answer) return;
            if (!hasFocusedOnce && KeyboardInputAreaType != InputAreaType.OJ && KeyboardInputAreaType != InputAreaType.Terminal && KeyboardInputAreaType!=InputAreaType.ADD_MONITOR)
            {
                NewCppShowHint("请先选择要编辑代码的位置哦~");
                return;
            }
            // Calls the base overload that also takes a sensor event name, so an accepted insert
            // is logged as a quick-input input.
            QuickInsertCode(code, tag, funName, encode, "learning_ide_quickinput_input");
        }

        /// <summary>
        /// Builds a ready instance. isSoft, _rootView, quickInputView and the controller are set
        /// before InitOnCreate reads them. The web view's default width, height and y come from the
        /// image as it is at creation.
        /// </summary>
        public static CppNewCodeCommonQuickInput NewQuickInput(
            CppNewCodeViewController ideSoftViewController,
            GComponent rootView,
            GImage _ideWebviewCom,
            ICodeIdeMediator mediator
        )
        {
            CppNewCodeCommonQuickInput quickInputView = new CppNewCodeCommonQuickInput(ideSoftViewController, rootView, _ideWebviewCom, mediator);
            
            quickInputView.isSoft = ideSoftViewController != null;
            quickInputView._rootView = rootView;
            quickInputView.quickInputView = rootView.GetChild("quickInput").asCom;
            quickInputView._codeIdeCommonViewController = ideSoftViewController;
            quickInputView.InitOnCreate();
            
            quickInputView.IdeWebviewCom = _ideWebviewCom;
            quickInputView.webImageDefaultHeight = _ideWebviewCom.height;
            quickInputView.webImageDefaultWidth = _ideWebviewCom.width;
            quickInputView.webImageDefaultY = _ideWebviewCom.y;

            quickInputView._codeCommonMediator = mediator;

            // Registers this instance as the shared quick input. InitOnRegister does the same
            // later.
            UIUtil.quickInput = quickInputView;

            // 加载模型数据，准备输入
            PinyinDictionary.InitData();

            return quickInputView;
        }

        #region 调用外部函数

        /// <summary>
        /// Focusing the stage input field closes the panel, and losing that focus leaves it as it
        /// is.
        /// </summary>
        public override void OnStageInputFieldFocusUpdate(bool open)
        {
            if (open)
            {
                CloseQuickInputView();
            }
        }

        /// <summary>
        /// Works like the stage handler, but for the answer-editor field.
        /// </summary>
        public override void OnAnswerInputFieldFocusUpdate(bool open)
        {
            if (open)
            {
                CloseQuickInputView();
            }
        }

        public override void CheckBlurCloseQuickInput()
        {
            base.CheckBlurCloseQuickInput();
        }
        #endregion

        #region IDE上下文方法

        public override void SetTheme(string _theme)
        {
        }

        /// <summary>
        /// Only passes through to the base.
        /// </summary>
        public override void OnChangeKeyboardType(bool isDiyKeyboard)
        {
            base.OnChangeKeyboardType(isDiyKeyboard);
        }

        /// <summary>
        /// Also ends an active long press, so its overlay and the IDE cursor-move mode do not stay
        /// on after the panel is hidden.
        /// </summary>
        public override void CloseQuickInputView(bool needBlur = true)
        {
            quickInputView.visible = false;
            if (_isLongPressing)
            {
                EndLongPress();
            }
            _codeCommonMediator?.UpdateFairyGUIKeyboardInput(FairyGUIKeyboardInput);
            // Runs after the panel is hidden, so CheckIdeSize turns the line-edit limit off.
            CheckIdeSize();
            if (needBlur) //直接从blur点过来的，就不再SetFocus，以免陷入死循环
                _codeIdeCommonViewController?.SetCodeViewFocus();
            CallIDEJsCode("ToggleQuickInputActive", "false");
        }

        /// <summary>
        /// Marks the editor as focused, which unblocks IDE quick inserts until the next
        /// InitOnRegister.
        /// </summary>
        public override void OnEditorFocus()
        {
            base.OnEditorFocus();
            hasFocusedOnce = true;
        }

        #endregion

        #region 内部方法
        /// <summary>
        /// Shows the hint with the second ShowHint argument false.
        /// </summary>
        protected void NewCppShowHint(string hint)
        {
            VeryFacade.Instance.ShowHint(hint, false);
        }

        /// <summary>
        /// Empty override, so this input shows no keyboard tip.
        /// </summary>
        public override void ShowKeyboardTip()
        {
        }

        protected override void OnClickBtnKeyBoard()
        {
            // The base call decides which keyboard is showing. The focus is set again only when
            // the custom keyboard ends up visible.
            base.OnClickBtnKeyBoard();

            // 展示自定义键盘后重新设置对应输入区域的焦点
            if (useDiyKeyboard && showDiyKeyboard)
            {
                if (KeyboardInputAreaType == InputAreaType.IDE)
                {
                    IdeWebviewCom.RequestFocus();
                    CallIDEJsCode("IdeFocus", "");
                }
                else if (KeyboardInputAreaType == InputAreaType.Terminal)
                {
                    CodeTerminal.RequestInputComFocus();
                }
                else if (KeyboardInputAreaType == InputAreaType.OJ)
                {
                    CodeTerminal.RequestOJFocus();
                }
            }
        }

        // 点击根按钮，将会打开快捷输入界面
        public override void OnClickRootBtnQuickInput()
        {
            // Nothing opens until the IDE is ready, and any IM view is closed before the panel
            // shows.
            if (IsIdeNotReady()) return;
            
            if (IMMainView.IMViewOpen)
                VeryFacade.Instance.SendNotification("CLOSE_IM_VIEW", null, null);
            
            quickInputView.visible = true;
            needBlurCloseQuickInput = false;
            _codeCommonMediator?.UpdateFairyGUIKeyboardInput(FairyGUIKeyboardInput);
            // 每次打开快捷输入界面，都会将自定义键盘切换回收起
            quickInputView.GetController("showDiy").SetSelectedPage("false");
            showDiyKeyboard = false;
            // 每次打开快捷输入界面，都切换回首字母输入
            (quickInputView.GetChild("words").asList).scrollPane.ScrollTop();
            UpdateQuickInputKeyboardBtn();
            CloseDiyMoreView();
            // Called after the panel is made visible, so the IDE gets the line-edit limit and the
            // open-type notification.
            CheckIdeSize();
            CallIDEJsCode("QuickInputShow", "");
        }

        /// <summary>
        /// Empty override, so the panel width is not changed here.
        /// </summary>
        public override void UpdateQuickViewWidth()
        {
        }

        /// <summary>
        /// Empty override, so no low-age layout is set up at creation.
        /// </summary>
        protected override void InitLowAgeOnCreate() { }

        #endregion
    }
}

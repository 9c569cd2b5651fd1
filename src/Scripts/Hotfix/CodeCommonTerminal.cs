/*
 * Runs the IDE's console as a two-row list: row 0 holds the program's output as rich text, and the
 * last row is the stdin text input. The constructor hooks print, clear and wait-for-input
 * callbacks onto the view controller. OnCreate finds the views, and OnRegister must then create
 * the two OutputInfo entries before any print or clear indexes them. When the program waits for
 * input, WaitInput re-renders so the last row becomes editable, and submitting it passes the text
 * back through the controller and echoes it. A one-second timer shows an input tip after ten idle
 * seconds, and analytics events track first input and the tip's visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureMVC.Interfaces;
using FairyGUI;
using Hetu.IDE;
using Newtonsoft.Json;
using Scripts.Application;
using SensorsAnalytics;
using DG.Tweening;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 终端、输入控制
    /// </summary>
    public abstract partial class CodeCommonTerminal
    {
        /// <summary>
        /// viewCom must be a PopupWindow, otherwise the as-cast yields null and reading contentPane
        /// throws; the three assignments replace any callbacks the controller held before.
        /// </summary>
        public CodeCommonTerminal(ICodeIdeViewController ideViewController, GComponent viewCom)
        {
            _rootView = ((viewCom as VeryFS.Framework.Runtime.PopupWindow).contentPane);
            _codeCommonViewController = ideViewController;
            _codeCommonViewController.onWaitInput = WaitInput;
            _codeCommonViewController.onPrintTerminal = PrintToTerminal;
            _codeCommonViewController.onClearConsole = ClearConsole;
        }

        //接口类
        protected ICodeIdeViewController _codeCommonViewController;

        //根节点
        protected GComponent _rootView;

        //舞台部分
        protected CodeCommonInfo _codeComminInfo;

        //终端相关界面
        protected GComponent _outputView;
        /// <summary>
        /// Child index mirrors _runOutputInfo: index 0 is the output row, the last index is the
        /// input row.
        /// </summary>
        protected GList _terminalOutputList;
        protected GList _terminalOutputListTemp;

        /// <summary>
        /// Reassigned on every row render, so it ends up holding whichever row RenderTerminalOutput
        /// touched last.
        /// </summary>
        protected GComponent _outputItemCom;
        /// <summary>
        /// Set by RenderTerminalOutput for rows past index 0, so it stays null until the list has
        /// been refreshed with at least two children.
        /// </summary>
        protected GTextInput _textInputCom;
        protected GComponent _inputTipCom;
        protected Controller _inputTipController;

        /// <summary>
        /// After OnRegister it holds exactly two entries: [0] accumulates all printed output, [1]
        /// backs the input row.
        /// </summary>
        protected List<OutputInfo> _runOutputInfo = new List<OutputInfo>();
        protected CodeCommonQuickInput _quickInput;

        //输入框输入后相关统计数据
        protected float _lastInputTime;
        /// <summary>
        /// Time.time at the start of the current wait, used as the base for the first-input
        /// Duration.
        /// </summary>
        protected float _startRunAndFobusTime;
        /// <summary>
        /// Becomes true at the first keystroke of a wait, which also makes the tip poll stop and
        /// hide the tip.
        /// </summary>
        protected bool _hasAddInputEvent;
        protected float _startShowTipTime;
        /// <summary>
        /// Guards against starting a second polling timer; only RunCodeCallBack sets it back to
        /// false.
        /// </summary>
        public bool _terminalTipHasShow;
        #region api回调
        /// <summary>
        /// Indexes [0] and [1] directly, so it needs OnRegister to have run first or it throws.
        /// </summary>
        protected virtual void ClearConsole()
        {
            _runOutputInfo[0].txt = "";
            _runOutputInfo[1].txt = "";
            RefreshTerminal();
            _inputTipController.SetSelectedPage("false");
        }

        /// <summary>
        /// Empties the terminal's output and input rows (the screen's own ClearConsole). The
        /// flag is what callers pass; what it switched beyond the clearing is not known here, so
        /// both forms clear the same way.
        /// </summary>
        public void ClearTerminal(bool full = true)
        {
            ClearConsole();
        }

        /// <summary>
        /// Returns false unless the program is running and waiting for input, so soft-keyboard keys
        /// are only applied to the terminal during a wait. With funName "ExecCommand", code is a
        /// command: "1" space, "2" submit, "3" delete, "4" four spaces, anything else is inserted
        /// literally.
        /// </summary>
        public bool DiyInsertTerminal(string code, string funName)
        {
            if (_codeCommonViewController._isRunning && _codeCommonViewController.isWaitingInput)
            {
                resetLastInputTime();
                float old = UIConfig.inputCaretSize;
                // The caret width is raised only for these edits and put back at the end; anything
                // that focuses in between uses width 5.
                UIConfig.inputCaretSize = 5;
                // A non-empty selection is replaced outright, so command "3" here deletes the
                // whole selection instead of one character.
                if (_textInputCom.inputTextField.selectionEndIndex > _textInputCom.inputTextField.selectionBeginIndex)
                {
                    
                    if (funName != "ExecCommand")
                    {
                        _textInputCom.ReplaceSelection(code);
                    }
                    else
                    {
                        switch (code)
                        {
                            case "1":
                                _textInputCom.ReplaceSelection(" ");
                                break;
                            case "2":
                                _textInputCom.onSubmit.Call(_textInputCom);
                                break;
                            case "3":
                                _textInputCom.ReplaceSelection("");
                                break;
                            case "4":
                                _textInputCom.ReplaceSelection("    ");
                                break;
                            default:
                                _textInputCom.ReplaceSelection(code);
                                break;
                        }
                    }
                }
                else
                {
                    // No selection: the text is split at the caret and rejoined. Example: "abc"
                    // with caret 1 and code "X" gives "aXbc" and caret 2.
                    int p = _textInputCom.caretPosition;
                    string s1 = _textInputCom.text.Substring(0, p);
                    string s2 = _textInputCom.text.Substring(p);
                    if (funName != "ExecCommand")
                    {
                        _textInputCom.text = s1 + code + s2;
                        _textInputCom.caretPosition = p + code.Length;
                    }
                    else
                    {
                        switch (code)
                        {
                            case "1"://空格
                                _textInputCom.text = s1 + " " + s2;
                                _textInputCom.caretPosition = p + 1;
                                break;
                            case "2"://回车
                                _textInputCom.onSubmit.Call(_textInputCom);
                                break;
                            case "3"://回删
                                // Backspace at caret 0 does nothing. Example: "abc" with caret 2
                                // becomes "ac" with caret 1.
                                if (s1.Length > 0)
                                {
                                    _textInputCom.text = s1.Substring(0, s1.Length - 1) + s2;
                                    _textInputCom.caretPosition = p - 1;
                                }
                                break;
                            case "4"://tab
                                _textInputCom.text = s1 + "    " + s2;
                                _textInputCom.caretPosition = p + 4;
                                break;
                            default:
                                _textInputCom.text = s1 + code + s2;
                                _textInputCom.caretPosition = p + code.Length;
                                break;
                        }
                    }
                }

                // The stage and terminal are resized after the text changes, which can alter the
                // input's layout.
                _codeCommonViewController?.UpdateStageTurtleTerminalViewSize();
                _textInputCom.RequestFocus();
                UIConfig.inputCaretSize = old;
                // Counted as typing, so the first-input event is reported and the idle clock
                // restarts.
                OnHasInput();
                return true;
            }
            return false;
        }
        #endregion

        #region 生命周期相关
        /// <summary>
        /// Looks up children by name, so a layout without "stage", "terminal", "outputList" or
        /// "inputTip" makes these lookups throw.
        /// </summary>
        public virtual void OnCreate()
        {
            GComponent cont = _rootView.GetChild("stage").asCom;
            _outputView = cont.GetChild("terminal").asCom;
            _terminalOutputList = _outputView.GetChild("outputList").asList;
            _inputTipCom = _outputView.GetChild("inputTip").asCom;
            _inputTipCom.GetController("isMobile").SetSelectedPage("false"); // 固定为false
            _inputTipController = _outputView.GetController("showInputTip");
            _terminalOutputList.onClick.Add(OnClickTerminalEx);
        }

        //在Window打开之后执行数据绑定等操作
        public virtual void OnRegister(object[] args)
        {
            // args[0] must be a CodeCommonInfo or the cast throws.
            _codeComminInfo = (CodeCommonInfo)args[0];

            //1、终端
            _runOutputInfo.Clear();
            // One entry per list row; the renderers index these by row.
            _runOutputInfo.Add(new OutputInfo());
            _runOutputInfo.Add(new OutputInfo());
            _inputTipController.SetSelectedPage("false");

            //输入
            _quickInput = _codeCommonViewController.GetQuickInput();
            if (_quickInput != null)
            {
                // Gives the quick-input panel a back reference so its keys can reach
                // DiyInsertTerminal on this terminal.
                _quickInput.CodeTerminal = this;
            }
            RefreshTerminal();
        }

        //关闭Window之前执行的逻辑
        public virtual void OnRemove()
        {

        }

        //通知的响应
        public virtual void HandleNotification(INotification notification)
        {
            // A theme update is accepted but ignored; stop-run re-renders so the input row follows
            // the controller's running and waiting flags.
            switch (notification.Name)
            {
                case "EVT_UPDATE_SOFT_THEME":
                    {
                        break;
                    }
                case "EVT_PYTHON_SOFT_STOP_RUN":
                    {
                        RefreshList();
                        break;
                    }
                case "EVT_UPDATE_TERMINAL_KEYBOARD_INPUT":
                    {
                        UpdateKeybordInput();
                        _textInputCom.RequestFocus();
                        break;
                    }
            }
        }
        #endregion
        #region 终端的交互
        //用户设备点击终端区域
        protected virtual void OnClickTerminalEx()
        {

            //运行中且等待输入时直接进入输入
            if (_codeCommonViewController._isRunning && _codeCommonViewController.isWaitingInput)
            {
                // While the IM view is open the tap is ignored and focus stays where it is.
                if (IMMainView.IMViewOpen)
                    return;
                //点击后马上就进入输入状态，不需要等待时间
                resetLastInputTime();

                // The last row is the input row; it is scrolled into view before it is looked up.
                int lastIndex = _runOutputInfo.Count - 1;
                _terminalOutputList.ScrollToView(lastIndex);
                var item = _terminalOutputList.GetChildAt(lastIndex);
                if (item == null)
                    return;
                GTextInput textInputTemp = item.asCom.GetChild("input").asTextInput;
                // A read-only input row means no input is expected, so focus is left alone.
                if (textInputTemp == null || textInputTemp.editable == false)
                    return;
                float old = UIConfig.inputCaretSize;
                UIConfig.inputCaretSize = 5;
                _quickInput.KeyboardInputAreaType = InputAreaType.Terminal;
                _quickInput.AddSensorOpenKeyBoard("IDE_output");
                textInputTemp.RequestFocus();
                //让前端去Blur实例，不然获取不到聚焦，强行给代码区做聚焦
                _codeCommonViewController.CallJsCode("EditorBlur", "", true);
                _codeCommonViewController.SetIdeFocused(false);
                UIConfig.inputCaretSize = old;
            }
        }

        //等待输入 普通模式
        protected virtual void WaitInput()
        {
            // Empties the input entry and turns off FairyGUI keyboard input before the refresh
            // makes the last row editable and wires submit to AfterInput.
            _runOutputInfo[1].txt = "";
            _quickInput.KeyboardInputAreaType = InputAreaType.Terminal;
            _textInputCom.keyboardInput = false;
            _terminalOutputList.scrollPane.ScrollBottom();
            RefreshTerminal();
            _codeCommonViewController.SetIdeFocused(false);
            //启动提示
            StartShowInputTip();
        }

        //判断是否要有输入框
        protected virtual bool CheckIsNeedInput(int index)
        {
            // True only for the last row, and only while running and waiting; with two entries
            // that is index 1.
            if (index == _runOutputInfo.Count - 1)
            {
                //运行编程题
                if (_codeCommonViewController._isRunning && _codeCommonViewController.isWaitingInput)
                {
                    return true;
                }
            }
            return false;
        }

        protected void resetLastInputTime()
        {
            _lastInputTime = Time.time;
        }
        /// <summary>
        /// Only the first call in a wait sends the event. Example: a wait that starts at 12.0 s
        /// with the first keystroke at 15.5 s reports Duration 3.5.
        /// </summary>
        protected void OnHasInput()
        {
            if (_hasAddInputEvent == false)
            {
                _hasAddInputEvent = true;
                Dictionary<string, object> props = new Dictionary<string, object>();
                props.Add("Duration", Time.time - _startRunAndFobusTime);
                AddSensorEvent("learing_class_console_input", props);
            }
            resetLastInputTime();
        }

        /// <summary>
        /// 开始运行的时候
        /// </summary>
        public void RunCodeCallBack()
        {
            // Lets the next StartShowInputTip start a new poll timer.
            _terminalTipHasShow = false;
        }

        /// <summary>
        /// 启动显示输入提示
        /// </summary>
        protected  void StartShowInputTip()
        {
            // Both clocks start at the same moment, and clearing the flag lets the next keystroke
            // count as first input again.
            resetLastInputTime();
            _startRunAndFobusTime = _lastInputTime;
            _hasAddInputEvent = false;
            if (_terminalTipHasShow == false)
            {
                _terminalTipHasShow = true;
                // Fires every second; in FairyGUI a repeat count of 0 means it runs until removed,
                // which CheckAndShowInputTip does once the wait ends.
                Timers.inst.Add(1f, 0, new TimerCallback(CheckAndShowInputTip));
            }
        }

        //重置提示版位置
        protected virtual void resetInputTipPos()
        {
            // The tip is placed below the input if it fits, otherwise above. Example: input top
            // 600, input height 40, tip height 100, screen 720: 600+40+100+5=745 is over 720, so
            // the tip's y is 600-100-5=495 and downDir is "true".
            var pos = _textInputCom.LocalToGlobal(new Vector2(0, 0));
            var height = _inputTipCom.height;
            var rootHeight = GRoot.inst.height;
            float posY = pos.y + _textInputCom.height + height + 5;
            if (posY > rootHeight)
            {
                posY = pos.y - height - 5;
                _inputTipCom.GetController("downDir").SetSelectedPage("true");
            }
            else
            {
                // In the fitting case this leaves posY at the input's bottom plus 5, so the tip's
                // top sits just under the input.
                posY -= height;
                _inputTipCom.GetController("downDir").SetSelectedPage("false");
            }
            // Only the y coordinate is converted into the parent's space; x is left as laid out.
            var posx = _inputTipCom.parent.GlobalToLocal(new Vector2(0, posY));
            _inputTipCom.y = posx.y;
        }

        public void AddSensorEvent(string eventName, Dictionary<string, object> extraProps)
        {
            // Common tracking properties come first, and extraProps overwrite any keys they share.
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var dict = appProxy.BuildCommonTrackProperties(true);
            foreach (var pair in extraProps)
                dict[pair.Key] = pair.Value;
            SensorsAnalytics.SensorsDataAPI.Track(eventName, dict);
        }

        //执行10s用户无输入显示提示
        protected virtual void CheckAndShowInputTip(object param)
        {
            // After the first keystroke _hasAddInputEvent is true, so the poll falls through to
            // the last branch: it hides the tip with triggerType "finishRuncode" and stops. The
            // "Input" branch is only reached when the idle clock was reset without typing, for
            // example by a tap on the terminal. The code treats page index 0 as hidden.
            if (_codeCommonViewController._isRunning && _codeCommonViewController.isWaitingInput && _hasAddInputEvent==false)
            {
                if (Time.time - _lastInputTime >= 10f)
                {
                    //显示
                    if (_inputTipController.selectedIndex == 0)
                    {
                        _inputTipController.SetSelectedPage("true");
                        _startShowTipTime = Time.time;
                        resetInputTipPos();
                        AddSensorEvent("learing_class_console_inputTips_show", new Dictionary<string, object>());
                    }
                }
                else
                {
                    //隐藏
                    if (_inputTipController.selectedIndex == 1)
                    {
                        _inputTipController.SetSelectedPage("false");
                        Dictionary<string, object> props = new Dictionary<string, object>();
                        props.Add("Duration", Time.time - _startShowTipTime);
                        props.Add("triggerType", "Input");
                        AddSensorEvent("learing_class_console_inputTips_disappear", props);
                    }
                }
            }
            else
            {
                //隐藏
                if (_inputTipController.selectedIndex == 1)
                {
                    _inputTipController.SetSelectedPage("false");
                    Dictionary<string, object> props = new Dictionary<string, object>();
                    props.Add("Duration", Time.time - _startShowTipTime);
                    props.Add("triggerType", "finishRuncode");
                    AddSensorEvent("learing_class_console_inputTips_disappear", props);
                }
                // A new delegate to the same method on the same instance compares equal, so this
                // removes the timer added in StartShowInputTip.
                Timers.inst.Remove(new TimerCallback(CheckAndShowInputTip));
            }
        }
        
        #endregion

        #region 控制台相关逻辑
        /// <summary>
        /// Appends to entry 0 after escaping "&lt;", "[i]" and "[b]" so that program output is not
        /// read as rich-text markup; null or empty text is ignored.
        /// </summary>
        protected virtual void PrintToTerminal(string str, bool error = false)
        {
            if (string.IsNullOrEmpty(str))
            {
                return;
            }
            OutputInfo o = _runOutputInfo[0];

            //可能有转义字符
            str = str.Replace("<", "&lt;");
            str = str.Replace("[i]", "\\[i]");
            str = str.Replace("[b]", "&#91;b&#93;");
            if (error)
            {
                str = string.Format("[color=#FF5C5C]{0}[/color]", str);
            }
            if (string.IsNullOrEmpty(o.txt))
            {
                o.txt = str;
            }
            else
            {
                // A colored error that follows another colored block starts on a new line.
                // Example: "x[/color]" plus error "y" gives "x[/color]\n[color=#FF5C5C]y[/color]".
                if (error && o.txt.EndsWith("[/color]"))
                {
                    o.txt = string.Concat(o.txt, "\n", str);
                }
                else
                {
                    o.txt = string.Concat(o.txt, str);
                }
            }
            RefreshTerminal();

            _terminalOutputList.scrollPane.ScrollBottom();
        }

        protected virtual void RefreshTerminal()
        {
            // Walks the list's actual children, so the list must not have more children than
            // _runOutputInfo has entries.
            for (int i = 0; i < _terminalOutputList.numChildren; i++)
            {
                RenderTerminalOutput(i, _terminalOutputList.GetChildAt(i));
            }
        }
        /// <summary>
        /// Row 0 gets the output text in a fixed font. Every other row is an input: editable with
        /// handlers when CheckIsNeedInput allows, read-only otherwise.
        /// </summary>
        protected virtual void RenderTerminalOutput(int index, GObject item)
        {
            if (index == 0)
            {
                _outputItemCom = item.asCom;
                GRichTextField richText = _outputItemCom.GetChild("text").asRichTextField;
                richText.text = _runOutputInfo[index].txt;
                TextFormat format = richText.textFormat;
                format.font = "Menlo-Bold.bcdb3716";
                richText.textFormat = format;
            }
            else
            {
                _outputItemCom = item.asCom;
                _textInputCom = _outputItemCom.GetChild("input").asTextInput;
                if (CheckIsNeedInput(index))
                {
                    //临时解决 BUG #34740
                    float old = UIConfig.inputCaretSize;
                    UIConfig.inputCaretSize = 5;
                    _textInputCom.singleLine = true;
                    _textInputCom.editable = true;
                    // Each refresh during a wait empties the field, so any half-typed input is
                    // lost when something else prints.
                    _textInputCom.text = string.Empty;
                    // Set, not Add, so repeated renders replace the handlers instead of stacking
                    // them.
                    _textInputCom.onChanged.Set(OnHasInput);
                    _textInputCom.RequestFocus();
                    _textInputCom.onSubmit.Set(
                        (EventContext context) => {
                            AfterInput();
                    });
                    UIConfig.inputCaretSize = old;
                }
                else
                {
                    _textInputCom.onChanged.Clear();
                    _textInputCom.editable = false;
                    _textInputCom.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// An empty submission is ignored and the field stays editable. Otherwise the field is
        /// locked, the controller is handed the text as stdin, and the text is sent to the web side
        /// as "SetInputV1". The echo comes last because its refresh clears the field and, with
        /// waiting now false, renders the row read-only.
        /// </summary>
        protected virtual void AfterInput()
        {
            //主动刷新終端执行
            if (string.IsNullOrEmpty(_textInputCom.text))
            {
            }
            else
            {
                _textInputCom.editable = false;
                _codeCommonViewController.UserStdIn = _textInputCom.text;
                _codeCommonViewController.isWaitingInput = false;
                _codeCommonViewController.CallJsCode(
                    "SetInputV1",
                    _textInputCom.text,
                    true);
                PrintToTerminal(_textInputCom.text);
            }
        }
        #endregion

        public virtual void UpdateKeybordInput()
        {
            // Takes the keyboard mode from the quick-input panel, which must have been set in
            // OnRegister.
            _textInputCom.keyboardInput = _quickInput.FairyGUIKeyboardInput;
        }

        public virtual void RefreshList()
        {
            RefreshTerminal();
        }

		/// <summary>
		/// Needs a prior refresh so that _textInputCom exists.
		/// </summary>
		public virtual void RequestInputComFocus()
        {
            _textInputCom.RequestFocus();
        }

        /// <summary>
        /// The members from here to the end are empty hooks for subclasses; the base versions do
        /// nothing.
        /// </summary>
        public virtual void RequestOJFocus()
        {

        }

        public virtual void SetTerminalRunstate(TerminalRunState terminalRunState,CodeCommonErrorInfo codeCommonErrorInfo)
        {
        }

        public async virtual void ImportSample(string destTxt, bool askOverrider = true)
        {
        }
        public virtual void FoldAndUnFoldTerminal(bool fold)
        {
        }
        public virtual void FoldAndUnFoldScratch(bool fold){
        }
        /// <summary>
        /// The base version reports no pending input.
        /// </summary>
        public virtual string GetTerminalInputValue(){
            return string.Empty;
        }
        public virtual void PrintDataToTerminal(string[] strs,bool error = false)
        {
        }
        public virtual void OnPrintOJTerminal(string[] errorMsgs, TerminalRunState terminalRunState, CodeCommonErrorInfo cppErrorInfo)
        {
        }
    }
}

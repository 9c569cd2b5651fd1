/*
 * Drives two features of the C++ coding view: a guide popup shown when full-width characters are
 * typed, and the prompt (tips) panel with its stem and developer tabs. Each lifecycle override
 * calls the base class first, then the matching Prompt_ handler, and OnUpdate also polls the
 * keyboard for the popup. ShowTerminalFullWidth builds the popup over two frames and plays its
 * start transition. After that, each frame records key presses until Shift and Space are held
 * together, which leads to a completion countdown and teardown, or until a time or press limit
 * switches it to a help state. Triggered prompts are turned into JSON and pushed to the mission
 * web page through CallJSCodePromptTips; they are queued in InitPromptList until CMD_MISSION_READY
 * arrives.
 */
using FairyGUI;
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using PureMVC.Interfaces;
using VeryFS.Framework.App;
using System.Security.Cryptography;
using System.Threading;
using VeryFS.Utilities.Async;
using Dravilix.Morton3D.Player.CppNew;
using IL2CPPLog = IL2Log;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Holds the full-width popup state and the prompt panel state side by side; the two share only
    /// the view controller and the course proxy lookups.
    /// </summary>
    public class CppNewCommonController : CodeCommonController
    {
        /// <summary>
        /// Each tracking event name uses nameof, so the string sent to the TrackIdeStage calls
        /// equals the constant's own identifier.
        /// </summary>
        public const string coding_morton_cpp_fwchar_detected = nameof(coding_morton_cpp_fwchar_detected); //| 共同属性 | 检测到输入全角字符
        public const string coding_morton_cpp_fwchar_popup_show = nameof(coding_morton_cpp_fwchar_popup_show); //| 共同属性 | 弹窗显示
        public const string coding_morton_cpp_fwchar_keypress_attempt = nameof(coding_morton_cpp_fwchar_keypress_attempt); //| 共同属性 | 弹窗引导/按键操作尝试
        public const string coding_morton_cpp_fwchar_help_btn_show = nameof(coding_morton_cpp_fwchar_help_btn_show); //| 共同属性 | 求助按钮展示
        public const string coding_morton_cpp_fwchar_help_btn_click = nameof(coding_morton_cpp_fwchar_help_btn_click); //共同属性 | 求助按钮点击
        /// <summary>
        /// Cast from the constructor argument, so it is null when another ICodeIdeViewController
        /// type is passed; Prompt_OnCreate copies it into _cppNewCodeViewController, so both fields
        /// point at one object.
        /// </summary>
        private CppNewCodeViewController _ideViewController;
        /// <summary>
        /// Compared against keyDownCount each frame; reaching it ends the attempt as failed even if
        /// no time limit has passed.
        /// </summary>
        private const int MaxKeyDownCount = 8; //最大按键次数(尝试了8次还没成功视为失败)
        private GComponent terminalTipsCom;
        private GComponent cppnewControllerRootView;
        private Controller terminalTipState;
        private GComponent shiftCom;
        private GComponent spaceCom;
        private Transition startTranslation;
        private Transition fadeInCompleteTranslation;
        private GButton helpTeacherBtn;
        private GTextField countDownTxt;
        /// <summary>
        /// A new source is created for each ShowTerminalFullWidth call; CountDown polls it, and the
        /// finally block of OnRemove_FullWidth cancels and disposes it.
        /// </summary>
        private CancellationTokenSource countDownCancellationTokenSource;
        /// <summary>
        /// Set in OnCreate_FullWidth by the same "CourseProxy" lookup that fills mCourseProxy; the
        /// popup code uses this field and the prompt code uses the other one.
        /// </summary>
        private Scripts.Hotfix.Proxies.CourseProxy _courseProxy;
        /// <summary>
        /// Created lazily on the first key press of a show; OnRemove_FullWidth joins it into the
        /// key_combination tracking value and then sets it to null.
        /// </summary>
        private List<KeyDownRecord> _keyDownRecords; //全角字符按键记录

        private AppProxy mAppProxy;
        private Scripts.Hotfix.Proxies.CourseProxy mCourseProxy;
        protected CppNewCodeViewController _cppNewCodeViewController;

        protected GButton oldTipsBtn;
        protected TipsButton newTipsButton;
        protected GTextField tipNumTxt;
        protected Controller showTipsNumController;
        private GButton replayButton;
        protected Controller tabButtonController;

        private CPPNewCommonInfo _cppNewCommonInfo;
        private int mNewPromptLines = 0;

        private CPPNewQuestionTemplate _cppNewQuestionTemplate;
        private float mElapsedTime;
        private CppNewQuestionFeedbackLogic _cppNewQuestionFeedbackLogic;

        private CppNewCodeCommonMission cppNewCodeCommonMission;
        private GTextField tempTextfieldSizeCaluculate;
        private GGroup courseTitleGroup;

        /// <summary>
        /// Scratch view state saved when the developer tab opens, and read when the stem tab
        /// returns so Min can be restored.
        /// </summary>
        private ScratchViewState lastState;

        /// <summary>
        /// Registers itself on the IDE view controller before the cast below, so the registration
        /// happens even if the cast yields null.
        /// </summary>
        public CppNewCommonController(ICodeIdeViewController ideViewController, GComponent viewCom) : base(ideViewController, viewCom)
        {
            ideViewController.codeCommonController = this;
            _ideViewController = ideViewController as CppNewCodeViewController;
        }

        public override void OnCreate()
        {
            base.OnCreate();

            Prompt_OnCreate();
        }

        public override void OnRegister(params object[] args)
        {
            base.OnRegister(args);
            Prompt_OnRegister(args);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            Prompt_OnRemove();
        }

        /// <summary>
        /// Prompt logic updates every frame, while OnUpdate_FullWidth returns at once unless a
        /// popup has finished its start transition.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();

            Prompt_OnUpdate();
            OnUpdate_FullWidth();
        }

        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);

            Prompt_HandleNotification(notification);
        }

        /// <summary>
        /// Set true when a popup is shown and false on teardown; together with isReady it gates all
        /// per-frame key checks.
        /// </summary>
        private bool IsNeedCheckUserInput = false;
        /// <summary>
        /// Applies only while isAnyKeydownSuccess is false; once any key has gone down, only the
        /// 60-second and press-count limits remain.
        /// </summary>
        private float keyNoDownTimeout = 10f; //在限定时间内，都没有key按下则视为失败
        private float maxKeyDownTimeout = 60; //最大用时检测时间
        /// <summary>
        /// Seconds of waiting, summed from Time.deltaTime only in frames where the popup is ready
        /// and not yet solved.
        /// </summary>
        private float startKeyDownTime = 0f;
        private bool isKeyDownSuccess = false;
        private bool isAnyKeydownSuccess = false; //判断是否有按键按下过
        private int keyDownCount = 0; //按键次数
        /// <summary>
        /// Makes AllKeyDownFailed run once per show; OnRemove_FullWidth resets it.
        /// </summary>
        private bool isReallyFailed = false;
        private bool isShiftDown = false;
        private bool isSpaceDown = false;
        /// <summary>
        /// Base PlayerPrefs key passed in by ShowTerminalFullWidth; the success flag is stored
        /// under this key plus "_succ".
        /// </summary>
        private string playerPrefKey = "";

        private string rootUIComResUrl = "ui://ntf22cy0j67dvji";
        private string errorTipsAudioUrl = "audio/fkd_error.mp3";
        /// <summary>
        /// Becomes true only in the start transition's completion callback, so key presses made
        /// during the animation are ignored.
        /// </summary>
        private bool isReady = false;
        private int showCount = 0; //弹窗累计展示多少次了
        /// <summary>
        /// Prompt JSON strings that arrive before the mission is ready; CMD_MISSION_READY replays
        /// them to the web page.
        /// </summary>
        private List<string> InitPromptList = new List<string>();
        /// <summary>
        /// Extra horizontal space that SetTitleText subtracts along with the tips and replay button
        /// widths.
        /// </summary>
        private float courseTitleSpace = 30;

        /// <summary>
        /// Per-frame state machine for the popup: it records at most one key press per frame,
        /// updates the Shift and Space highlights, then decides success or failure.
        /// </summary>
        private void OnUpdate_FullWidth()
        {
            if (!isReady)
                return;

            if (!IsNeedCheckUserInput || isKeyDownSuccess)
                return;

            // Time counts up until success. Failure does not stop it, so a user in the help state
            // can still press Shift+Space and succeed.
            startKeyDownTime += Time.deltaTime;

            if (Input.anyKeyDown)
            {
                isAnyKeydownSuccess = true;

                //检测是否按了Shift,用来拼接按键+Shift的按键组合名称
                bool isAnyShiftKeyDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

                //遍历所有按键（使用缓存的数组）
                foreach (KeyCode kc in _allKeyCodes)
                {
                    //(1)跳过 323~329范围（鼠标按键）
                    if ((int)kc >= 323 && (int)kc <= 329)
                    {
                        continue;
                    }

                    //(2)检测当前Key是否被按下
                    if (Input.GetKeyDown(kc))
                    {
                        // Because of the break below, only the first pressed key in enum order is
                        // counted in a frame; two keys going down in the same frame add 1, not 2.
                        keyDownCount++;
                        if(_keyDownRecords==null)
                            _keyDownRecords = new List<KeyDownRecord>();

                        if(kc == KeyCode.LeftShift || kc == KeyCode.RightShift)
                        {
                            // A bare Shift press is recorded as not correct, because the target is
                            // the Shift+Space combination.
                            _keyDownRecords.Add(new KeyDownRecord(keyDownCount, false, $"{kc.ToString()}"));
                        }
                        else if(kc == KeyCode.Space)
                        {
                            // Space is the only key recorded as correct, labelled "Shift+Space"
                            // when either Shift is held at that moment.
                            _keyDownRecords.Add(new KeyDownRecord(keyDownCount, true, isAnyShiftKeyDown ? $"Shift+Space" : $"Space"));
                        }
                        else
                        {
                            // Any other key is labelled, for example, "Shift+A" or "A", and plays
                            // the error sound.
                            string keyName = isAnyShiftKeyDown ? $"Shift+{kc}" : kc.ToString();
                            _keyDownRecords.Add(new KeyDownRecord(keyDownCount, false, keyName));

                            SetErrorPropmpt();
                        }

                        break;
                    }
                }
            }

            //检测shift共按下情况
            UpdateKeyHighlight(KeyCode.LeftShift, ref isShiftDown, SetShiftKeyHighlight,
                () => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));

            //检测space当前按下情况
            UpdateKeyHighlight(KeyCode.Space, ref isSpaceDown, SetSpaceKeyHighlight,
                () => Input.GetKey(KeyCode.Space));

            // 判断是否同时按下 Shift + 空格
            if (isShiftDown && isSpaceDown)
            {
                // Shift and Space may go down in different frames; success needs only that both
                // are held in the same frame. Setting the flag makes later frames return early.
                isKeyDownSuccess = true;
                AllKeyDownSuccess();
            }
            else if ((!isAnyKeydownSuccess && startKeyDownTime > keyNoDownTimeout) ||
                startKeyDownTime > maxKeyDownTimeout ||
                keyDownCount >= MaxKeyDownCount)
            {
                if (!isReallyFailed) AllKeyDownFailed();
                isReallyFailed = true;
            }
        }
        /// <summary>
        /// Calls setHighlight only when the held state changes, so the color controllers are
        /// written on press and release edges only.
        /// </summary>
        private void UpdateKeyHighlight(KeyCode kc, ref bool state, Action<bool> setHighlight, Func<bool> getDown)
        {
            bool current = getDown();
            if (current == state) return;
            state = current;
            setHighlight(state);
        }

        private void SetShiftKeyHighlight(bool highlight)
        {
            // The "color" controller uses index 1 for the highlighted key and 0 for normal.
            Controller controller = shiftCom.GetController("color");
            controller.selectedIndex = highlight ? 1 : 0;
        }

        private void SetSpaceKeyHighlight(bool highlight)
        {
            Controller controller = spaceCom.GetController("color");
            controller.selectedIndex = highlight ? 1 : 0;
        }

        /// <summary>
        /// Fire-and-forget: the awaited sound has no follow-up, and callers do not wait for it.
        /// </summary>
        private async void SetErrorPropmpt()
        {
            await AudioUtil.PlaySound(errorTipsAudioUrl);
        }

        /// <summary>
        /// Builds the popup from the UI package, stretches it over the code area's parent and
        /// caches its controllers, transitions and child parts for the other popup methods.
        /// </summary>
        private void OnCreate_FullWidth()
        {
            try
            {
                _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;

                cppnewControllerRootView = UIPackage.CreateObjectFromURL(rootUIComResUrl) as GComponent;
                _ideViewController.codeArea.parent.AddChild(cppnewControllerRootView);
                if (cppnewControllerRootView != null)
                {
                    cppnewControllerRootView.position = UnityEngine.Vector2.zero;
                    cppnewControllerRootView.scale = UnityEngine.Vector2.one;
                    cppnewControllerRootView.size = _ideViewController.codeArea.parent.size;
                    // terminalTipsCom is set only when creation returns a component; the lookups
                    // below depend on it.
                    this.terminalTipsCom = cppnewControllerRootView;
                }

                terminalTipState = terminalTipsCom.GetController("state");
                shiftCom = terminalTipsCom.GetChild("shift").asCom;
                spaceCom = terminalTipsCom.GetChild("space").asCom;
                startTranslation = terminalTipsCom.GetTransition("start");
                fadeInCompleteTranslation = terminalTipsCom.GetTransition("fadeInComplete");

                helpTeacherBtn = terminalTipsCom.GetChild("helpTeacher").asButton;
                // Set replaces any earlier click handler. A click tracks the event, opens the IM
                // help window and tears the popup down at once, skipping the countdown.
                helpTeacherBtn.onClick.Set(() =>
                {
                    _courseProxy?.LearningProxy?.TrackIdeStageCommonNoParams(coding_morton_cpp_fwchar_help_btn_click);
                    SendIMMsg();
                    OnRemove_FullWidth();
                });

                GComponent completeNode = terminalTipsCom.GetChild("complete").asCom;
                countDownTxt = completeNode.GetChild("countDown").asTextField;
            }
            catch (Exception e)
            {

            }
        }

        private void OnRegister_FullWidth()
        {
            SetTerminalTipsVisible(false);
        }

        /// <summary>
        /// Tears down one popup show. It is reached from the help button and from the end of
        /// CountDown, and it resets every per-show flag so the next ShowTerminalFullWidth starts
        /// fresh.
        /// </summary>
        private void OnRemove_FullWidth()
        {
            try
            {
                try
                {
                    _cppNewCodeViewController?.StopRun(false);

                    SetTerminalTipsVisible(false);
                    IsNeedCheckUserInput = false;
                    startKeyDownTime = 0f;
                    isReallyFailed = false;
                    isAnyKeydownSuccess = false;
                    isShiftDown = false;
                    isSpaceDown = false;
                    SetShiftKeyHighlight(isShiftDown);
                    SetSpaceKeyHighlight(isSpaceDown);

                    // Tracking runs only when at least one key was recorded. Example: records
                    // LeftShift, A, Shift+Space give "[LeftShift,A,Shift+Space]".
                    if (_keyDownRecords != null)
                    {
                        string keyCombination = string.Empty;
                        keyCombination += "[";
                        for (int i = 0; i < _keyDownRecords.Count; i++)
                        {
                            keyCombination += _keyDownRecords[i].keyDownRecord;
                            if (i < _keyDownRecords.Count - 1)
                                keyCombination += ",";
                        }
                        keyCombination += "]";
                        // This runs before keyDownCount and isKeyDownSuccess are reset below, so
                        // count and is_correct carry this show's final values.
                        _courseProxy?.LearningProxy?.TrackIdeStageCommonWithParams(coding_morton_cpp_fwchar_keypress_attempt, new Dictionary<string, object>
                        {
                            { "count", keyDownCount},
                            { "is_correct", isKeyDownSuccess},
                            { "key_combination", keyCombination}
                        });
                    }
                    // Clearing isReady first stops OnUpdate_FullWidth from touching state that is
                    // reset here.
                    isReady = false;
                    _keyDownRecords?.Clear();
                    _keyDownRecords = null;
                    _cppNewCodeViewController?.CppNewCodeCommonTerminal.SwitchFullWidthShowInputTips(false);
                    keyDownCount = 0;
                    isKeyDownSuccess = false;
                }
                catch (Exception e)
                {
                    IL2CPPLog.LogError(e.Message);
                }
            }
            finally
            {
                // The finally block runs even if the reset above throws. It removes and disposes
                // the root view, and setting it to null lets the guard in ShowTerminalFullWidth
                // accept a new show.
                cppnewControllerRootView.visible = false;
                _ideViewController.codeArea.parent.RemoveChild(cppnewControllerRootView, true);
                cppnewControllerRootView = null;
                // Cancelling stops a CountDown loop that is still running.
                countDownCancellationTokenSource?.Cancel();
                countDownCancellationTokenSource?.Dispose();
            }
        }

        /// <summary>
        /// Visibility and touchability are switched together, so a hidden popup does not catch
        /// clicks meant for the IDE.
        /// </summary>
        private void SetTerminalTipsVisible(bool visible)
        {
            if (terminalTipsCom == null)
                return;
            terminalTipsCom.visible = visible;
            terminalTipsCom.touchable = visible;
        }

        /// <summary>
        /// Entry point for the popup. It does nothing while a root view exists, so overlapping
        /// shows are ignored.
        /// </summary>
        public async void ShowTerminalFullWidth(string playerPrefKey, GTextInput textInput)
        {
            if (cppnewControllerRootView != null)
                return;

            countDownCancellationTokenSource = new CancellationTokenSource();

            this.playerPrefKey = playerPrefKey;
            // The show count is kept across sessions: a stored 2 becomes 3 and is written back
            // straight away.
            if (PlayerPrefs.HasKey(playerPrefKey))
            {
                showCount = PlayerPrefs.GetInt(playerPrefKey);
            }
            else
            {
                showCount = 0;
            }
            PlayerPrefs.SetInt(playerPrefKey, ++showCount); //弹窗累计展示多少次了

            OnCreate_FullWidth();

            // Creation, registration (which hides the popup) and showing happen in three separate
            // frames.
            await FSTask.NextFrame();
            OnRegister_FullWidth();

            await FSTask.NextFrame();
            SetTerminalTipsVisible(true);

            // The "state" controller index is the enum value, so start selects page 1.
            terminalTipState.selectedIndex = (int)TerminalTipSate.start;

            IsNeedCheckUserInput = true;
            isKeyDownSuccess = false;
            // FairyGUI plays the start transition three times after a 1 s delay. Only when it
            // completes does key checking begin and the terminal's input tips appear.
            startTranslation?.Play(3, 1.0f, () =>
            {
                isReady = true;
                _cppNewCodeViewController?.CppNewCodeCommonTerminal?.SwitchFullWidthShowInputTips(true);
            });
            _courseProxy?.LearningProxy?.TrackIdeStageCommonNoParams(coding_morton_cpp_fwchar_popup_show);
        }

        /// <summary>
        /// Every KeyCode value is fetched once per type, not on each key press.
        /// </summary>
        private static readonly KeyCode[] _allKeyCodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));

        /// <summary>
        /// Marks success, stores the "_succ" flag, switches to the complete page and begins the
        /// countdown only after the fadeInComplete transition ends.
        /// </summary>
        async void AllKeyDownSuccess()
        {
            isKeyDownSuccess = true;
            PlayerPrefs.SetString(playerPrefKey + "_succ", "success");
            //全部引导按键按下成功了
            fadeInCompleteTranslation.Play(() =>
            {
                CountDown();
            });
            terminalTipState.selectedIndex = (int)TerminalTipSate.complete;
        }

        /// <summary>
        /// Switches to the help page, which holds the help button, and tracks that the button was
        /// shown; the caller ensures this happens once per show.
        /// </summary>
        private void AllKeyDownFailed()
        {
            isReallyFailed = true;
            terminalTipState.selectedIndex = (int)TerminalTipSate.help;

            _courseProxy?.LearningProxy?.TrackIdeStageCommonNoParams(coding_morton_cpp_fwchar_help_btn_show);
        }

        /// <summary>
        /// Shows 3, 2, 1 through the "time" variable of the text template, one second apart, so the
        /// popup closes about 3 s after the fade-in ends.
        /// </summary>
        private async void CountDown()
        {
            int count = 3;
            while (count > 0 && !countDownCancellationTokenSource.IsCancellationRequested)
            {
                countDownTxt.SetVar("time", count.ToString());
                countDownTxt.FlushVars();
                --count;
                await FSTask.Delay(1000);
            }
            // Runs when the loop ends, whether the count reached zero or cancellation was
            // requested.
            OnRemove_FullWidth();
        }

        /// <summary>
        /// Help text for the teacher saying full-width input was switched on by accident. It is
        /// built once when the controller is constructed and includes the device OS version and app
        /// version.
        /// </summary>
        private readonly string IMHelpMsg = $"老师好！\n我不小心切换到了【全角字符】，不知道该如何操作了，请帮帮我！\n我上课使用的：\n设备系统：{DeviceInfo.OSVersion}\n客户端:{AppDefines.AppVersion}";
        private void SendIMMsg()
        {
            // Opens the PC IM popup with the help text prefilled; the returned task is not
            // awaited.
            VeryFacade.Instance.ShowWindowAsync("PopupIMView.PCIM", new object[] { new IMViewArgs { SendText = IMHelpMsg } }, false);
        }

        /// <summary>
        /// Binds the title bar parts: the old tips button is hidden, the new one is wrapped, and
        /// replay clicks and tab changes are routed to this controller.
        /// </summary>
        private void Prompt_OnCreate()
        {
            _cppNewCodeViewController = _ideViewController;

            mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            mCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;
            //旧提示入口隐藏
            oldTipsBtn = _cppNewCodeViewController.taskTitleBar.GetChild("TipsBtn").asButton;
            oldTipsBtn.visible = false;
            //新提示入口
            GButton tipsButton = _cppNewCodeViewController.taskTitleBar.GetChild("tipsButton").asButton;
            newTipsButton = new TipsButton(tipsButton);
            tipNumTxt = tipsButton.GetChild("num").asTextField;
            showTipsNumController = tipsButton.GetController("showTipsNum");

            replayButton = _cppNewCodeViewController.taskTitleBar.GetChild("Replay").asButton;
            replayButton.onClick.Add(OnReplayButtonClicked);
            tabButtonController = _cppNewCodeViewController.taskTitleBar.GetController("tabButton");
            tabButtonController.onChanged.Add(OnTablePageChanged);

            courseTitleGroup = _cppNewCodeViewController.taskTitleBar.GetChild("courseTitleGroup").asGroup;
        }

        /// <summary>
        /// 做长度适应，超框截取字符串
        /// </summary>
        /// <param name="textField">需要设置的text</param>
        /// <param name="text">需要设置的文本</param>
        public void SetTitleText(GTextField textField, string text)
        {
            // The title is forced to one line, then diffculty.width is compared with the bar width
            // minus the tips button, replay button and spacing.
            try{
                    float otherBtnWidth = newTipsButton.button.visible ? newTipsButton.button.width : 0;
                    float replayBtnWidth = replayButton.visible ? replayButton.width : 0;
                    textField.text = text;
                    //单从两端考虑，如果超了 从后方截取字符串至合适长度
                    textField.singleLine = true;

                    //两边加起来的总长度 = 难度控件的总长度+回放按钮+tips按钮+间隔
                    float diffcultWidth = _cppNewCodeViewController.diffculty.width;
                    float otherBtnAndDiffcultWidth = _cppNewCodeViewController.taskTitleBar.width - (otherBtnWidth + courseTitleSpace + replayBtnWidth);
                    if (diffcultWidth > otherBtnAndDiffcultWidth)
                    {
                        // Each pass drops one more character and appends "...". Example: a
                        // 20-character title gives 16 characters then 15, and so on, and the width
                        // is re-read each pass until it fits.
                        for (int i = 0; i < text.Length && diffcultWidth > otherBtnAndDiffcultWidth; i++)
                        {
                            int popequn = i + 1;
                            int index = text.Length - popequn - 3;
                            string textTemp = text;
                            // When the cut point reaches zero or below, the full text is set
                            // again, so very short titles are never reduced to bare "...".
                            if (index > 0)
                            {
                                textTemp = text.Substring(0, index);
                                textTemp += "...";
                            }
                            textField.text = textTemp;
                            diffcultWidth = _cppNewCodeViewController.diffculty.width;
                        }
                    }
                    else
                    {
                        // When the title fits, auto size is turned back on so the field takes its
                        // natural width.
                        textField.autoSize = AutoSizeType.Both;
                        textField.text = text;
                    }
                }catch(Exception e)
                {
                    IL2CPPLog.LogError(e.Message, $"CodeActionSnapshot-SetTitleText");
                }
        }

        /// <summary>
        /// args[0] must carry the CPPNewCommonInfo. It sets the prompt project id and builds the
        /// feedback logic, which reports back through OnFeedbackCompleted.
        /// </summary>
        private void Prompt_OnRegister(object[] args)
        {
            _cppNewCommonInfo = args[0] as CPPNewCommonInfo;

            _cppNewCommonInfo?.InitPromptData(); //提示数据初始化

            mAppProxy.PromptDatas.projectId = _cppNewCommonInfo.questionId;

            _cppNewQuestionTemplate = mCourseProxy.CurQuestion?.template as CPPNewQuestionTemplate;

            cppNewCodeCommonMission = _cppNewCodeViewController.CodeCommonMission as CppNewCodeCommonMission;

            _cppNewQuestionFeedbackLogic = new CppNewQuestionFeedbackLogic(_cppNewCommonInfo,
                                                                           _cppNewQuestionTemplate,
                                                                           _cppNewQuestionTemplate?.CommonConfig,
                                                                           OnFeedbackCompleted);
            // The tips button stays hidden, and the difficulty area untouchable, until a prompt is
            // triggered.
            newTipsButton.button.visible = false;
            _cppNewCodeViewController.diffculty.touchable = false;
            oldTipsBtn.visible = false;
            replayButton.visible = _cppNewCommonInfo?.playbackVideo !=null && !string.IsNullOrEmpty(_cppNewCommonInfo.playbackVideo.url);
            if (replayButton.visible)
            {
                // The replay button is tracked as shown only when there is a playback video URL.
                mCourseProxy.LearningProxy.TrackCodingMortonReviewButtonShow();
            }

            //设置提示页签为激活状态
            tabButtonController.selectedIndex = 0;

            //设置回放是否显示
            replayButton.visible = _cppNewCommonInfo.playbackVideo != null && !string.IsNullOrEmpty(_cppNewCommonInfo.playbackVideo.url);
            if (mAppProxy.PromptDatas != null)
            {
                // Removing before adding keeps a single subscription if registration runs more
                // than once.
                mAppProxy.PromptDatas.onPromptTriggered -= OnPromptTriggered;
                mAppProxy.PromptDatas.onPromptTriggered += OnPromptTriggered;
            }

            SetTitleText(_cppNewCodeViewController.courseTitleTxt, _cppNewCommonInfo.courseName);
            
        }

        protected float _tipSoundTime = 0;
        private string TipAppearSound = "audio/tips.mp3";
        /// <summary>
        /// Handles a prompt newly triggered in the shared prompt data: it plays a throttled sound
        /// and pushes the prompt to the web page, or queues it until the mission is ready.
        /// </summary>
        private void OnPromptTriggered(Prompt config)
        {
            //出现语音提示
            if (Time.realtimeSinceStartup - _tipSoundTime > 1f)
            {
                AudioUtil.PlaySound(TipAppearSound);
                _tipSoundTime = Time.realtimeSinceStartup;
            }

            var prompt = config.ToH5Content();
            string content = prompt.ToJson();
            if (missionIsReady)
            {
                newTipsButton.button.visible = true;
                _cppNewCodeViewController.diffculty.touchable = true;
                SetFeedbackData(content, true); //是否触发弹窗动画
                RefreshTipsButton();
            }
            else
            {
                InitPromptList.Add(content);
            }

            // Remembered so that opening the developer tab tracks which prompt was checked.
            currentTriggerId = config.id;
        }

        private void Prompt_OnUpdate()
        {
            _cppNewQuestionFeedbackLogic?.Update();
        }

        /// <summary>
        /// Undoes registration: it resets the web page data and tab, unsubscribes, clears the
        /// shared prompt lists and resets local flags so the next registration starts clean.
        /// </summary>
        private void Prompt_OnRemove()
        {
            _cppNewQuestionFeedbackLogic.SetMissionReady(false);
            CallJSCodePromptTips("ResetAllData", "");
            CallJSCodePromptTips("SetActiveTab", ((int)PromptTabType.stem).ToString());
            if (mAppProxy.PromptDatas != null)
            {
                mAppProxy.PromptDatas.onPromptTriggered -= OnPromptTriggered;
                mAppProxy.PromptDatas.Configs?.Clear();
                mAppProxy.PromptDatas.promptsTriggered?.Clear();
            }

            InitPromptList?.Clear();
            tableClickCount = 0;

            newTipsButton.button.visible = false;
            _cppNewCodeViewController.diffculty.touchable = false;
            oldTipsBtn.visible = false;
            currentTriggerId = "";
            missionIsReady = false;
            isTipsTrigger = false;
        }

        private void Prompt_HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case ("EVT_INIT_PROMPT"):
                    {
                        InitTriggeredPrompts();
                        break;
                    }
                // Flushes prompts queued before readiness, then marks the mission ready here and
                // in the feedback logic, so later prompts are pushed directly.
                case ("CMD_MISSION_READY"):
                    {
                        if (InitPromptList.Count > 0)
                        {
                            newTipsButton.button.visible = true;
                            _cppNewCodeViewController.diffculty.touchable = true;
                            foreach (string content in InitPromptList)
                            {
                                SetFeedbackData(content);
                            }
                        }

                        missionIsReady = true;
                        _cppNewQuestionFeedbackLogic.SetMissionReady(true);
                        break;
                    }
                case ("EVT_WEB_SIZE_CHANGE"):
                    {
                        // The notification body must be a WebViewType; only a TaskTarget resize
                        // refits the course title.
                        var webType = (WebViewType)notification.Body;
                        if (webType == WebViewType.TaskTarget)
                        {
                            if (_cppNewCommonInfo != null)
                            {
                                SetTitleText(_cppNewCodeViewController.courseTitleTxt, _cppNewCommonInfo.courseName);
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// 视频回放按钮点击事件
        /// </summary>
        private async void OnReplayButtonClicked()
        {
            mCourseProxy.LearningProxy.TrackCodingMortonReviewButtonClick("enter");
            _cppNewCommonInfo.playbackVideoClickCount++;
            if (_cppNewCommonInfo.playbackVideo != null && !string.IsNullOrEmpty(_cppNewCommonInfo.playbackVideo.url))
            {
                await VeryFacade.Instance.ShowWindowAsync("PopupVideo.Morton", new object[] { _cppNewCommonInfo.playbackVideo.url }, true);
                mCourseProxy.LearningProxy.TrackCodingMortonReviewButtonClick("exit");
            }
        }

        /// <summary>
        /// Setting the controller raises onChanged, so this runs OnTablePageChanged just as a user
        /// tab click would.
        /// </summary>
        public void TableToStemPage()
        {
            if (tabButtonController.selectedIndex == 1)
            {
                tabButtonController.selectedIndex = 0;
            }
        }
        private int tableClickCount = 0;
        //记录点击次数
        private void OnTablePageChanged(EventContext context)
        {
            int lastSeletectedIndex = tabButtonController.selectedIndex;
            //0：题干  1：开发者
            if (lastSeletectedIndex == 1)
            {
                // Opening the developer tab marks all prompts read, starts the dwell timer, tracks
                // the pending trigger once and folds the Scratch view away after saving its state.
                _cppNewCommonInfo.tipClickCount++;
                isTipsPage = true;
                SetPromptsRead();
                RefreshTipsButton();
                mEnterTipsPageTime = Time.realtimeSinceStartup;
                if (!string.IsNullOrEmpty(currentTriggerId))
                {
                    mCourseProxy?.LearningProxy?.TrackCodingMortonQuestionTipsCheck(currentTriggerId);
                    currentTriggerId = "";
                }
                //进入开发者模式记录当前的scratch状态
                if (_cppNewCodeViewController.CppNewCodeCommonTerminal != null)
                {
                    lastState = _cppNewCodeViewController.CppNewCodeCommonTerminal.currentScratchViewState;
                    _cppNewCodeViewController.CppNewCodeCommonTerminal.FoldAnUnFoldScratchView(ScratchViewState.None, true);
                }
            }
            else
            {
                isTipsPage = false;
                //退出开发者模式恢复原来的scratch状态
                var scratchViewState = ScratchViewState.None;
                // On return to the stem tab, the Scratch view is restored only for a real sb3 URL
                // (not the debug one): Min if it was Min before, otherwise Max. A locked Scratch
                // view stays None.
                if (!string.IsNullOrEmpty(_cppNewCommonInfo.sb3Url) && _cppNewCommonInfo.sb3Url != CppCloudCompilationDef.ccDebugFakeSb3Url)
                {
                    scratchViewState = lastState == ScratchViewState.Min ? ScratchViewState.Min : ScratchViewState.Max;
                }
                else
                {
                    scratchViewState = ScratchViewState.None;
                }
                if (_cppNewCodeViewController.CppNewCodeCommonTerminal != null)
                {
                    if (_cppNewCodeViewController.CppNewCodeCommonTerminal.ScratchViewLock)
                    {
                        scratchViewState = ScratchViewState.None;
                    }
                }
                    
                // The first tab change after registration is not counted as a stem click, commits
                // no dwell time and leaves the Scratch view as it is.
                if(tableClickCount != 0) //第一次点击暂时不考虑,默认是题干页签 但是最好不要记住状态,而是默认为题干
                {
                    mCourseProxy.LearningProxy.TrackCodingMortonQuestionStemClick();
                    _cppNewCommonInfo.stemClickCount++;
                    CommitTipsPageCostSec();

                    //退出时恢复上次的
                    if(_cppNewCodeViewController.CppNewCodeCommonTerminal!=null) {
                        _cppNewCodeViewController.CppNewCodeCommonTerminal.FoldAnUnFoldScratchView(scratchViewState,true);
                    }
                }
            }

            tableClickCount++;
            // Tells the web page the active tab: stem for index 0, development for any other
            // index.
            CallJSCodePromptTips("SetActiveTab", ((int)(lastSeletectedIndex == 0 ? PromptTabType.stem : PromptTabType.development)).ToString());
        }

        /// <summary>
        /// The web page numbers tabs the other way round: web 1 maps to controller 0 (stem), and
        /// any other value maps to 1, which fires OnTablePageChanged.
        /// </summary>
        public void WebChangeTab(int index)
        {
            //0表示开发者
            int tabIndex = index == 1 ? 0 : 1;
            tabButtonController.selectedIndex = tabIndex;
        }

        /// <summary>
        /// 反馈动画执行完毕回调
        /// </summary>
        /// <param name="isRight">是否检查正确，提交作品用</param>
        private void OnFeedbackCompleted(bool isRight)
        {
            var isCanExit = isRight;

            //答错提示次数达到最大次数之后，可以正常退出
            if (!isRight)
            {
                if (_cppNewQuestionTemplate.WrongTimes >= _cppNewQuestionTemplate.MaxErrorCount)
                {
                    isCanExit = true;
                }
            }
            if (isCanExit)
            {
                Finish();
            }
        }


        /// <summary>
        /// Waits for the screenshot check, then pauses 100 ms before finishing the question.
        /// </summary>
        private async void Finish()
        {
            await mCourseProxy.CheckCaptureScreenShot(false, false);
            await FSTask.Delay(100);
            mCourseProxy.FinishQuestion(false);
        }

        /// <summary>
        ///  将提示数据推送给网页
        /// </summary>
        /// <param name="content"></param>
        private void SetFeedbackData(string content, bool isNew = false)
        {
            try
            {
                if (string.IsNullOrEmpty(content))
                {
                    var nullJson = "{}";
                    LitJson.JsonData jd = LitJson.JsonMapper.ToObject(nullJson);
                    content = jd.ToJson();
                }

                content = Base64Decoder.Base64Encode(content);

                CallJSCodePromptTips("SetFeedbackData", content);

                if (!isTipsTrigger)
                {
                    mCourseProxy?.LearningProxy?.TrackCodingMortonQuestionTipsShow();
                    isTipsTrigger = true;
                }
            }
            catch (Exception ex)
            {
                IL2CPPLog.LogError(ex.Message, TAG);
            }
        }

        /// <summary>
        /// 刷新TipsButton
        /// </summary>
        private void RefreshTipsButton()
        {
            bool wasNewVisible = newTipsButton.button.visible;

            newTipsButton.button.visible = mAppProxy.PromptDatas.promptsTriggered.Count > 0;
            _cppNewCodeViewController.diffculty.touchable = newTipsButton.button.visible;

            if (tabButtonController.selectedIndex == 1)
            {
                // On the developer tab, new prompts are marked read at once; refresh is false so
                // SetPromptsRead does not call back into this method.
                SetPromptsRead(false);
            }
            if (newTipsButton.button.visible)
            {
                SetTitleText(_cppNewCodeViewController.courseTitleTxt, _cppNewCommonInfo.courseName);
            }

            // The badge shows the number of prompts not yet read.
            newTipsButton.SetNumTips(mAppProxy.PromptDatas.GetNewPromptCount());
        }

        /// <summary>
        /// Replays prompts that were triggered before this controller registered, pushing them or
        /// queueing them just as OnPromptTriggered does.
        /// </summary>
        private void InitTriggeredPrompts()
        {
            if (mAppProxy.PromptDatas == null)
            {
                newTipsButton.button.visible = false;
                _cppNewCodeViewController.diffculty.touchable = false;

                return;
            }
            int promptCount = 0;
            bool visible = false;
            if (mAppProxy.PromptDatas.promptsTriggered != null)
            {
                for (int i = 0; i < mAppProxy.PromptDatas.promptsTriggered.Count; ++i)
                {
                    var prompt = mAppProxy.PromptDatas.GetTriggeredPrompt(i);
                    if (prompt == null) continue;
                    string content = string.Empty;
                    content = prompt.ToH5Content().ToJson();

                    if(missionIsReady) {
                        SetFeedbackData(content);
                    }
                    else
                    {
                        InitPromptList.Add(content);
                    }
                }

                promptCount = mAppProxy.PromptDatas.promptsTriggered.Count;
                visible = promptCount > 0;
            }
            
            if(missionIsReady) 
            {
                newTipsButton.button.visible = visible;
                _cppNewCodeViewController.diffculty.touchable = visible;
            }
          
            oldTipsBtn.visible = false;
            RefreshTipsButton();
        }

        /// <summary>
        /// Marks each unread triggered prompt as read, skipping null entries; pass false when
        /// called from RefreshTipsButton.
        /// </summary>
        private void SetPromptsRead(bool refresh = true)
        {
            for (int i = 0; i < mAppProxy.PromptDatas.promptsTriggered.Count; ++i)
            {
                var prompt = mAppProxy.PromptDatas.GetTriggeredPrompt(i);
                if (prompt == null)
                    continue;
                if (!mAppProxy.PromptDatas.IsReaded(prompt.id))
                {
                    mAppProxy.PromptDatas.ReadPrompt(prompt.id);
                }
            }
            if (refresh)
            {
                RefreshTipsButton();
            }
        }
        private bool isTipsTrigger = false;
        private bool missionIsReady = false;
        public bool isTipsPage = false;
        /// <summary>
        /// Zero means the developer tab is not being timed.
        /// </summary>
        private float mEnterTipsPageTime = 0;
        /// <summary>
        /// 统计停留时间
        /// </summary>
        private void CommitTipsPageCostSec()
        {
            if (mEnterTipsPageTime > 0)
            {
                //累计停留时间
                _cppNewCommonInfo.tipPageCostSec += (Time.realtimeSinceStartup - mEnterTipsPageTime);
            }


            mEnterTipsPageTime = 0;
        }
        /// <summary>
        /// Does nothing when the mission is not a CppNewCodeCommonMission; otherwise it calls the
        /// named JS function in the mission browser with one string argument.
        /// </summary>
        public void CallJSCodePromptTips(string funcName, string value)
        {
            cppNewCodeCommonMission?.CallJsCode(cppNewCodeCommonMission.missionContentWebBrowser, funcName, value,null,false);
        }

        private string currentTriggerId = "";

        /// <summary>
        /// Values are cast to indices of the popup's "state" controller, so they must match its
        /// page order.
        /// </summary>
        public enum TerminalTipSate
        {
            none = 0,
            start = 1, //开始界面
            help = 2, //求助界面
            complete = 3, //完成界面
        }

        /// <summary>
        /// One key press of a popup show; count is the press ordinal, and only keyDownRecord goes
        /// into the tracked key_combination.
        /// </summary>
        public class KeyDownRecord
        {
            public int count = 0;
            public bool is_correct = false;
            public string keyDownRecord = "";

            public KeyDownRecord(int count,bool isCorrect, string keyDownRecord)
            {
                this.count = count;
                this.is_correct = isCorrect;
                this.keyDownRecord = keyDownRecord;
            }
        }
    }
}

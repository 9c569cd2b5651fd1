/*
 * Routes the PureMVC notifications that reach this C++ code IDE controller and holds the helpers
 * those handlers call. HandleNotification switches on the notification name and forwards typed
 * bodies to keyboard, web-view, terminal, rule and question-finishing logic. Several helpers share
 * controller state: the deferred-pass flag, the stage, terminal and turtle view sizes, the OJ
 * input field, and draft URLs that are cleared around each save. Other helpers parse messages
 * posted from JavaScript, resize the stage and terminal around the keyboard, edit the OJ input
 * field, upload homework and free-creation work, and strip a [GeneSetParam] marker from output so
 * it can fire a rule event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PureMVC.Interfaces;
using System.Linq;
using DG.Tweening;
using FairyGUI;
using Newtonsoft.Json;
using PureMVC.Patterns;
using Aliyun.OSS.Common;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;
using Newtonsoft.Json;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using SkiaSharp;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using LitJson;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// PureMVC delivers only the notification names in this list to HandleNotification, so a
        /// name missing from notificationInterests never reaches the switch below.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        private void CheckNativeViewVisible()
        {
        }

        /// <summary>
        /// The base handler runs first, so shared controller handling happens before the C++ cases.
        /// Names with no case fall through and do nothing. Each cast on notification.Body assumes
        /// the sender posted the matching type; any other type throws InvalidCastException.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);
            switch (notification.Name)
            {
                case "EVT_MAGIC_PYTHON_NOTICE_RESULT":
                {
                    // The body is expected to be an object array holding the variable name at
                    // index 0 and its value at index 1.
                    object[] body = (object[])notification.Body;
                    string varName = (string)body[0];
                    string value = (string)body[1];
                    HandleMagicPythonNotice(varName, value);
                    break;
                }
                case "EVENT_MORTON_STAGE_VISIABLE":
                {
                    break;
                }

                case "EVT_IDE_ENTERED":
                {
                    break;
                }

                case "EVT_UPDATE_SOFT_THEME":
                    HandleEvtUpdateSoftTheme((bool)notification.Body);
                    break;
                case "EVT_UPDATE_KEYBOARD_TYPE":
                    if (_commonQuickInput != null)
                    {
                        _commonQuickInput.OnChangeKeyboardType((bool)notification.Body);
                    }

                    // This runs even without a quick input because UpdateOJKeyboardInput does its
                    // own null checks.
                    UpdateOJKeyboardInput();
                    // The stage keyboard mode is only updated once the quick input exists.
                    if (_commonQuickInput != null)
                    {
                        StageView?.SetUseDiyKeyboard(_commonQuickInput.useDiyKeyboard);
                    }
                    break;

                case "EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE":
                    break;
                case "EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW":
                    break;
                case "EVT_FILE_TREE_ITEM_DOUBLE_CLICKED":
                    HandleEvtDoubleClickFileTreeItem(notification);
                    break;
                case "EVENT_END_CONNECTMICROPHONE":
                    // A pass that was held back is finished only once the flag is set, the
                    // connection is not from the queue and the walkie-talkie has stopped playing.
                    // This event and EVT_WALKIETALKIE_STOP test the same conditions, so whichever
                    // arrives after they all hold does the finish.
                    if (_pendingFinishQuestion && !_appProxy.IsConnectFromQueue && !WalkieTalkieManager.IsPlaying)
                    {
                        // The flag is cleared before FinishQuestion, so a second matching event
                        // cannot finish the question twice.
                        _pendingFinishQuestion = false;
                        FinishQuestion(FinishType.FinishType_Pass);
                    }
                    break;
                case "EVT_WALKIETALKIE_STOP":
                    HotLog.Info($"[CppCodeViewController] 收到 EVT_WALKIETALKIE_STOP，_pendingFinishQuestion={_pendingFinishQuestion}, IsConnectFromQueue={_appProxy.IsConnectFromQueue}, WalkieTalkieManager.IsPlaying={WalkieTalkieManager.IsPlaying}");
                    if (_pendingFinishQuestion && !_appProxy.IsConnectFromQueue && !WalkieTalkieManager.IsPlaying)
                    {
                        _pendingFinishQuestion = false;
                        HotLog.Info("[CppCodeViewController] EVT_WALKIETALKIE_STOP 条件满足，触发延迟通关 FinishQuestion(Pass)");
                        FinishQuestion(FinishType.FinishType_Pass);
                    }
                    else
                    {
                        HotLog.Info("[CppCodeViewController] EVT_WALKIETALKIE_STOP 条件不满足，未触发通关");
                    }
                    break;
                case "IDE_QUIT":
                    JumpTutorial();
                    break;
                case "EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION":
                    // Homework and OJ questions leave the IDE with different exit actions.
                    if (_isHomework)
                        QuitIDE(ScratchExitAction.FinishHomework, false);
                    else QuitIDE(ScratchExitAction.FinishOJQuesetion, false);
                    break;
                case "EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK":
                    OnClickBtnComplete();
                    break;
                case "EVT_PYTHON_IDE_RENAME_START":
                    CallJsCode("EditorBlur", "", true);
                    break;
                case "EVT_WEB_CAPTURE_FINISH":
                {
                    StopRunInTurtle();
                    CheckNativeViewVisible();
                    break;
                }
                case "EVT_WEB_END_CAPTURE_FINISH":
                {
                    CheckNativeViewVisible();
                    break;
                }
                case "PYTHON_IDE_DESTROY":
                {
                    break;
                }
                case "EVT_PYTHON_SOFT_TUTORIAL_END":
                    ShowNeedRestart(true);
                    break;
                case "EVT_UPDATE_KEYBOARD_STATE":

                {
                    // Unlike the keyboard-type case, this case has no null check, so it relies on
                    // the quick input existing when the notification arrives.
                    _commonQuickInput.UpdateSysBtnKeyboardVisible();
                    break;
                }
                case "EVT_PYTHON_IDE_GET_VARIABLE":
                    ReturnScratchVariable((string) notification.Body);
                    break;
                case "EVT_JS_CPP_POST_UNITY_FUNC":
                    HandleJsPostUnityFunc(notification.Body as string);
                    break;
                case "EVT_JS_ERROR_LOG":
                    HandleJsWebErrorLog(notification.Body as string);
                    break;
                case "EVT_WEB_SERVER_CHANGE_PORT":
                    NotifyJsWebPort();
                    break;
                case "STAGE_INPUT_FIELD_FOCUS_UPDATE":
                    if (_commonQuickInput != null)
                    {
                        _commonQuickInput.OnStageInputFieldFocusUpdate((bool)notification.Body);
                    }
                    break;
                case "ANSWER_INPUT_FIELD_FOCUS_UPDATE":
                    if (_commonQuickInput != null)
                    {
                        _commonQuickInput.OnAnswerInputFieldFocusUpdate((bool)notification.Body);
                    }
                    break;
                case "EVT_PYTHON_AND_CPP_RUN_ERROR_TIP_BACK":
                {
                    // The body is LitJson data. Tips are printed only when reqId matches
                    // runErrorUuid, so a reply to an earlier run is dropped. For example, reqId
                    // "a1" against runErrorUuid "b2" prints nothing.
                    var runErrorJson = (JsonData)notification.Body;
                    string cppErrorTips = runErrorJson.ReadString("tips", "");
                    string reqId = runErrorJson.ReadString("reqId", "");
                    if (runErrorUuid == reqId)
                    {
                        PrintToTerminal(cppErrorTips, true);
                    }
                    break;
                }
                case "EVT_RULE_ACTION":
                    HandleRuleActionNotification(notification.Body as RuleActionBody);
                    break;
            }
        }

        /// <summary>
        /// Reads the whole editor text, then sends it for comparison. A null answerUrl is replaced
        /// by an empty string. Because this is async void, callers cannot await the result or catch
        /// its exceptions.
        /// </summary>
        public override async void SendSkipProjectCompare()
        {
            string codeTxt = await GetEditorString(-1);
            if (_cppCodeCommonInfo.answerUrl != null)
            {
                WebAPI.Instance.SendCppPythonAnswerTxtCompare(codeTxt, _cppCodeCommonInfo.answerUrl);
            }
            else
            {
                WebAPI.Instance.SendCppPythonAnswerTxtCompare(codeTxt, "");
            }
        }

        public override void AddSkipProjectCompareDenominator()
        {
            CodeCommonQuickInput.AddPythonQuickInputSensor("coding_ide_skip_denom", "");
        }

        /// <summary>
        /// Binds the quick input's FairyGUI keyboard to the OJ output field, and only when both
        /// objects exist.
        /// </summary>
        public void UpdateOJKeyboardInput()
        {
            if (_commonQuickInput != null && _outputInputField != null)
            {
                _outputInputField.keyboardInput = _commonQuickInput.FairyGUIKeyboardInput;
            }
        }

        /// <summary>
        /// web服务器端口发生变化,
        /// 倘如web窗口已经创建，
        /// 那么向js发送消息刷新端口并进行页面跳转
        /// </summary>
        private void NotifyJsWebPort()
        {
            // Only the browser that matches createWebBroswrState reloads its page. In any other
            // state the port is still pushed to JavaScript, but no page is reloaded.
            var server = PythonWebServer.Instance;
            if (server != null)
            {
                CallJsCode("SetWebPort", server.Port.ToString(), true);
                switch (createWebBroswrState)
                {
                    case CreateWebBroswrState.IDE:
                        if (_ideBrowser != null)
                        {
                            _ideBrowser.LoadURL(CodeIDEServer, true);
                        }

                        break;
                    case CreateWebBroswrState.H5:
                        if (_webH5Browser != null)
                        {
                            _webH5Browser.LoadURL(CodeWebViewServer, true);
                        }

                        break;
                    default:
                        break;
                }
            }
            else
            {
                Debug.LogError("NotifyJsWebPort PythonWebServer.Instance is null");
            }
        }

        private void HandleJsWebErrorLog(string log)
        {
            // Every message is logged, even an empty one, before the checks below.
            global::IL2Log.LogOnlineTag("CppHandleJsWebErrorLog->" + log);
            if (!string.IsNullOrEmpty(log))
            {
                // A reload is requested only when the log holds IDE_WEB_ERROR and
                // GlobalDefine.isRemoveLoading is set.
                if (log.Contains(IDE_WEB_ERROR))
                {
                    if (GlobalDefine.isRemoveLoading)
                    {
                        CommonWebIdeUtil.Instance.IsIdeWebNullErrorNeedReload = true;
                    }
                }
            }
        }

        /// <summary>
        /// Parses a query-string-like "key=value&amp;key=value" payload into a dictionary without
        /// URL-decoding it, then hands it to the IDE browser under its "func" value. For example,
        /// "func=run&amp;id=3" gives {func: run, id: 3} and OnMessageReceived("run", dict). A
        /// repeated key keeps its last value.
        /// </summary>
        private void HandleJsPostUnityFunc(string postParms)
        {
            if (string.IsNullOrEmpty(postParms)) return;

            Dictionary<string, string> dicEventData = new Dictionary<string, string>();
            string[] arrKeyVal = postParms.Split('&');
            foreach (string s in arrKeyVal)
            {
                // Splitting on every '=' breaks a value that itself holds '=' into pieces; the
                // loop below glues them back. Example: "a=b=c" yields "b=c", with '=' put back
                // between the pieces.
                string[] keyVal = s.Split('=');
                // Pieces with no '=' are skipped, including empty pieces from "a&&b". "a=" still
                // splits into two parts, so it stores an empty value.
                if (keyVal.Length < 2) continue;
                string value = string.Empty;
                if (keyVal.Length > 2)
                {
                    for (int i = 1; i < keyVal.Length; i++)
                    {
                        value += (i > 1 ? "=" : "") + keyVal[i];
                    }

                    dicEventData[keyVal[0]] = value;
                }
                else
                {
                    dicEventData[keyVal[0]] = keyVal[1];
                }
            }

            if (dicEventData.ContainsKey("func"))
            {
                // Casting to object and back only yields the stored string itself.
                var evt = ((object) dicEventData["func"]).ToString();
                // Without a "func" key nothing is dispatched, and with no IDE browser the message
                // is dropped.
                _ideBrowser?.OnMessageReceived(evt, dicEventData);
            }
        }

        /// <summary>
        /// If ViewComponent is not a PopupWindow, the 'as' cast yields null and the Hide call
        /// throws.
        /// </summary>
        private void Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }

        /// <summary>
        /// The screen is captured first so that _lastCapture exists when it is encoded and uploaded
        /// below. Skulpt projects are saved and zipped from ProjectPath + workspace. Every other
        /// IDE type uploads the editor text as UTF-8 bytes with the C++ code suffix.
        /// </summary>
        protected override async void SkipSubmitHomework()
        {
            await CaptureScreen();
            // The upload popup is not awaited, so it opens while the data is still being prepared.
            Facade.ShowWindowAsync("PopupUpload.Morton");
            var typeStr = string.Empty;
            byte[] byteArray;
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                await SaveCodeToFile(""); //尝试保存工程
                byteArray = await PythonSoftUtil.GetZipData(ProjectPath + workspace);
                typeStr = ".zip";
            }
            else
            {
                var codes = await GetEditorString();
                byteArray = Encoding.UTF8.GetBytes(codes);
                typeStr = CppConstDefine.CodeSuffix;
            }

            // The cover image is uploaded before the draft, so the answer callback can include
            // both the draft url and captureUrl.
            var captureUrl = await _courseProxy.LearningProxy.UploadFile(".jpg", _lastCapture.EncodeToJPG());
            var editorData = await GetEditableData();
            
            _courseProxy.UploadHomeworkDraft(typeStr, byteArray,
                url => AnswerBuider(url, captureUrl, 4, runClickTimes, 2, string.Empty, editorData,
                    _cppCodeCommonInfo.projectExtendJsonMD5, 0, cppCommonInfo, GetshortcutkeyClickCount()));
        }

        public CodeCommonQuickInput GetQuickInput()
        {
            return _commonQuickInput;
        }

        /// <summary>
        /// Decides whether the keyboard covers the terminal. With the custom keyboard, it counts as
        /// covered when the web view height differs from its default and input goes to the
        /// terminal. With the system keyboard both branches pass false.
        /// </summary>
        public void UpdateStageTurtleTerminalViewSize()
        {
            if (_commonQuickInput.useDiyKeyboard)
            {
                UpdateStageTurtleTerminalViewSize(_ideWebviewCom.height != _commonQuickInput.webImageDefaultHeight &&
                                                  _commonQuickInput.KeyboardInputAreaType == InputAreaType.Terminal);
            }
            else
            {
                if (_commonQuickInput.KeyboardInputAreaType == InputAreaType.Terminal)
                {
                    UpdateStageTurtleTerminalViewSize(false);
                }
                else
                {
                    UpdateStageTurtleTerminalViewSize(false);
                }
            }
        }

        /// <summary>
        /// 更新界面大小
        /// </summary>
        /// <param name="Needocclusion">键盘遮挡界面</param>
        private void UpdateStageTurtleTerminalViewSize(bool Needocclusion)
        {
            // While the run-in-window state is Open, the layout is left untouched.
            if (_cppCodeCommonInfo.RunInWindowState == CodeCommonInfo.runInWindowState.Open) return;
            _btnStageResizeCon?.SetSelectedPage(isLargeStage ? "scale" : "normal");
            // Without occlusion the layout comes from screen shape and stage size alone. With
            // occlusion the terminal is fitted into whatever height the keyboard leaves.
            float scaleNum = 0;
            if (Needocclusion == false)
            {
                switch (_cppCodeCommonInfo.ideType)
                {
                    // Aspect ratio picks the large-stage scale: 1.3 at 4:3 or narrower, otherwise
                    // 1.5. A 1920x1080 screen gives 1.78, so the scale is 1.5.
                    case PythonSoftIdeType.PtoS:
                    {
                        _turtleView.height = 0;
                        float widthDiv = Screen.width * 1f / Screen.height;
                        scaleNum = 1.3f;
                        if (widthDiv <= 4f / 3f)
                        {
                            scaleNum = 1.3f;
                        }
                        else
                        {
                            scaleNum = 1.5f;
                        }

                        if (isLargeStage)
                            stageAndTernimal.width = defaultTurtleWidth * scaleNum;
                        else
                            stageAndTernimal.width = defaultTurtleWidth;
                        float standAndTernimalWidth = stageAndTernimal.width;
                        // Stage content is width / 1.33 high, and the stage view adds 70 on top.
                        // For example, width 800 gives 601.5 of content and a 671.5 stage view.
                        // The terminal then takes the rest of the height below the stage.
                        float realStageHeight = standAndTernimalWidth / 1.33f;
                        _stageView.height = realStageHeight + 70;
                        gContentCom.height = realStageHeight;
                        if (StageView != null)
                        {
                            // Both branches give the stage view the content size, whether or not
                            // the windowed stage is visible.
                            if (gWindowedContentCom.visible == true && windowedStage.visible == true)
                            {
                                StageView.Width = gContentCom.width;
                                StageView.Height = gContentCom.height;
                            }
                            else
                            {
                                StageView.Width = gContentCom.width;
                                StageView.Height = gContentCom.height;
                            }
                        }

                        _terminalView.height = stageAndTernimal.height - _stageView.height;
                        _terminalView.y = _stageView.height;
                        break;
                    }
                    // IDE types without a stage give the terminal the whole area.
                    default:
                        _turtleView.height = 0;
                        _stageView.height = 0;
                        _terminalView.height = stageAndTernimal.height;
                        _terminalView.y = 0;
                        break;
                }
            }
            else
            {
                float useFullHeight = 1;
                if (_commonQuickInput.useDiyKeyboard)
                {
                    // With the custom keyboard, the usable height is the web view height plus 70.
                    useFullHeight = _ideWebviewCom.height + 70;
                }
                else
                {
                    useFullHeight = stageAndTernimal.height;
                    KeyboardHeightDetector.Update();
                    float keyboardHeight = KeyboardHeightDetector.Value;
                    if (keyboardHeight > 0.1f)
                    {
                        // The keyboard height is in screen pixels, so it is divided by GRoot's
                        // scaleY to get UI units. For example, height 1000, keyboard 600 and
                        // scaleY 2 leave 700.
                        useFullHeight -= (keyboardHeight / GRoot.inst.scaleY);
                    }
                    else
                    {
                        //避免部分平台出现问题：
                        //切换横竖屏有可能先出现键盘但是始终没出现键盘高度信息，或者收起键盘没有变化，
                        //进入这个分支的时候修正为默认的遮挡高度
                        UpdateStageTurtleTerminalViewSize(false);
                        // This return stops the occluded layout below from running on the full,
                        // unreduced height after the default layout is restored.
                        return;
                    }

                    Debug.Log(
                        $"useFullHeight:{useFullHeight.ToString(CultureInfo.InvariantCulture)} KeyboardHeightDetector:{keyboardHeight.ToString(CultureInfo.InvariantCulture)}" +
                        $"stageAndTernimal{stageAndTernimal.height.ToString(CultureInfo.InvariantCulture)}  GRoot{GRoot.inst.scaleY.ToString()}");
                }

                switch (_cppCodeCommonInfo.ideType)
                {
                    case PythonSoftIdeType.PtoS:
                        // The terminal takes all the space left under the stage when that exceeds
                        // its wanted height. Otherwise it gets its wanted height, capped at
                        // useFullHeight - 70. Example: height 700 and stage 671.5 leave 28.5,
                        // which is below the wanted 147, so the terminal is 147 high.
                        float terminalHeightTemp = GetTerminalHeight();
                        float turtleHeightTemp = stageAndTernimal.width / 1.33f + 70;
                        //计算
                        if (useFullHeight - turtleHeightTemp > terminalHeightTemp)
                        {
                            _terminalView.height = useFullHeight - turtleHeightTemp; //显示内容部分
                        }
                        else
                        {
                            if (terminalHeightTemp > useFullHeight - 70)
                            {
                                _terminalView.height = useFullHeight - 70; //显示内容部分
                            }
                            else
                            {
                                _terminalView.height = terminalHeightTemp; //显示内容部分
                            }
                        }

                        // The terminal is pinned to the bottom of the usable height. In the
                        // example it sits at y = 700 - 147 = 553.
                        _terminalView.y = useFullHeight - _terminalView.height;

                        //如果在显示内容部分重置过大小，要滚动到底部
                        if (_terminalView.height < terminalHeightTemp)
                        {
                            (_terminalView.GetChild("outputList").asList as GList).scrollPane.ScrollBottom();
                        }

                        break;
                    case PythonSoftIdeType.Normal:
                        float terminalHeight = GetTerminalHeight();
                        // The Normal stage is treated as square plus 70. The turtle web view then
                        // shrinks to the space above the terminal minus that 70.
                        float turtleHeight = stageAndTernimal.width + 70;
                        //计算
                        if (useFullHeight - turtleHeight > terminalHeight)
                        {
                            _terminalView.height = useFullHeight - turtleHeight; //显示内容部分
                        }
                        else
                        {
                            if (terminalHeight > useFullHeight - 70)
                            {
                                _terminalView.height = useFullHeight - 70; //显示内容部分
                            }
                            else
                            {
                                _terminalView.height = terminalHeight; //显示内容部分
                            }
                        }
                        _terminalView.y = useFullHeight - _terminalView.height;
                        _turtleWebviewCom.height = useFullHeight - 70 - _terminalView.height;
                        
                        //如果在显示内容部分重置过大小，要滚动到底部
                        if (_terminalView.height < terminalHeight)
                        {
                            (_terminalView.GetChild("outputList").asList as GList).scrollPane.ScrollBottom();
                        }

                        break;
                    default:
                        _turtleView.height = 0;
                        _stageView.height = 0;
                        _terminalView.y = 0;
                        _terminalView.height = useFullHeight;
                        break;
                }
            }


            // Mode 0 runs last and overrides every branch above, so the terminal fills the whole
            // area with no stage.
            if (0 == stageAndTerminalMode)
            {
                _turtleView.height = 0;
                _stageView.height = 0;
                _terminalView.height = stageAndTernimal.height;
                _terminalView.y = 0;
            }


        }
        /// <summary>
        /// The wanted terminal height is the output list's content height plus 113. Without a
        /// scroll pane it falls back to 34 + 113 = 147.
        /// </summary>
        private float GetTerminalHeight()
        {
            GList outputGList = _terminalView.GetChild("outputList").asList;
            if (outputGList.scrollPane != null)
            {
                return outputGList.scrollPane.contentHeight + 113;
            }
            return 34 + 113;
        }

        protected override void InitInteractionMessageHelperCallbacks()
        {
            // Callbacks are set only for a CodeQuestionTemplate. A null question or any other
            // template leaves the helper's functions unchanged.
            GamePlayTemplate template = _courseProxy.CurQuestion?.template;
            if (template is CodeQuestionTemplate question)
            {
                // The lambdas capture the question and read it on each call, so they report live
                // values rather than a snapshot.
                InteractionMessageHelper.Instance.StayTimeFunc = () => Time.realtimeSinceStartup - question.EnterTime;
                InteractionMessageHelper.Instance.SuccessTimesFunc = () => question.SuccessTimes;
                InteractionMessageHelper.Instance.WrongTimesFunc = () => question.WrongTimes;
                // The run count never goes down. It rises to wrong + success when that sum is
                // larger. For example, _runTimes 5 with 2 wrong and 4 successes returns 6.
                InteractionMessageHelper.Instance.CodeRunTimesFunc = () =>
                {
                    if (question.WrongTimes + question.SuccessTimes > _runTimes)
                    {
                        _runTimes = question.WrongTimes + question.SuccessTimes;
                    }

                    return _runTimes;
                };
            }
        }

        #region 自由创作

        /// <summary>
        /// Inserts into the stage's input area when a stage exists, but returns false in every
        /// case, even after inserting.
        /// </summary>
        public bool DiyInsertStageInputArea(string code, string funName)
        {
            if (StageView != null)
            {
                StageView.DiyInsert("StageInputArea", code, funName);
            }
            return false;
        }

        public string _workspaceHash { get; set; }
        public EmbeddedBrowser[] CaptureEmbeddedBrowsers { get; set; }

        /// <summary>
        /// Returns the code unchanged, with no preprocessing.
        /// </summary>
        public string JsCodePreprocessing(string code)
        {
            return code;
        }

        public CodeCommonController codeCommonController { get; set; }

        /// <summary>
        /// Like the stage input variant, this always returns false, whether or not StageView
        /// exists.
        /// </summary>
        public bool DiyInsertAnswerInputArea(string code, string funName)
        {
            if (StageView != null)
            {
                StageView.DiyInsert("AnswerInputArea", code, funName);
            }

            return false;
        }

        /// <summary>
        /// Inserts nothing and always returns false.
        /// </summary>
        public bool DiyInsertAddMonitorInputArea(string code, string funName)
        {
            return false;
        }

        /// <summary>
        /// With the "ExecCommand" function name, code "1" inserts a space, "2" a newline, "3"
        /// deletes, "4" four spaces, and any other code is inserted literally. Any other function
        /// name inserts the code as text. The method refocuses the field and always returns true.
        /// </summary>
        public bool DiyInsertOJInputArea(string code, string funName)
        {
            // A non-empty selection is replaced. Otherwise the edit is spliced in at the caret.
            if (_outputInputField.inputTextField.selectionEndIndex > _outputInputField.inputTextField.selectionBeginIndex)
            {
                if (funName != "ExecCommand")
                {
                    _outputInputField.ReplaceSelection(code);
                }
                else
                {
                    switch (code)
                    {
                        case "1":
                            _outputInputField.ReplaceSelection(" ");
                            break;
                        case "2":
                            _outputInputField.ReplaceSelection("\n");
                            break;
                        case "3":
                            // With a selection, delete just replaces the selection with nothing.
                            _outputInputField.ReplaceSelection("");
                            break;
                        case "4":
                            _outputInputField.ReplaceSelection("    ");
                            break;
                        default:
                            _outputInputField.ReplaceSelection(code);
                            break;
                    }
                }
            }
            else
            {
                // The caret splits the text, so it must lie between 0 and the text length, or
                // Substring throws.
                int index = _outputInputField.caretPosition;
                string textBefore = _outputInputField.text.Substring(0, index);
                string textAfter = _outputInputField.text.Substring(index);
                if (funName != "ExecCommand")
                {
                    _outputInputField.text = textBefore + code + textAfter;
                    _outputInputField.caretPosition = index + code.Length;
                }
                else
                {
                    switch (code)
                    {
                        case "1":
                            _outputInputField.text = textBefore + " " + textAfter;
                            _outputInputField.caretPosition = index + 1;
                            break;
                        case "2":
                            _outputInputField.text = textBefore + "\n" + textAfter;
                            _outputInputField.caretPosition = index + 1;
                            break;
                        case "3":
                            // Backspace at the start does nothing. Text "abc" with the caret at 2
                            // becomes "ac" with the caret at 1.
                            if (textBefore.Length > 0)
                            {
                                _outputInputField.text = textBefore.Substring(0, textBefore.Length - 1) + textAfter;
                                _outputInputField.caretPosition = index - 1;
                            }

                            break;
                        case "4":
                            _outputInputField.text = textBefore + "    " + textAfter;
                            _outputInputField.caretPosition = index + 4;
                            break;
                        default:
                            _outputInputField.text = textBefore + code + textAfter;
                            _outputInputField.caretPosition = index + code.Length;
                            break;
                    }
                }
            }

            _outputInputField.RequestFocus();
            return true;
        }
        #endregion
        /// <summary>
        /// Only the "SetIframeDomInfo" key is handled, and its value goes to the delegate. Other
        /// keys are ignored.
        /// </summary>
        private void OnH5Msg(JsonData data)
        {
            string key = data.ReadString("key");
            string value = data.ReadString("value");
            if (key == "SetIframeDomInfo")
            {
                setIframeDomInfoDelegate?.Invoke(value);
            }
        }

        private void OnClickBtnFreeCreationSubmit()
        {
            // Submission stops while the IDE is not ready. The true argument is passed through to
            // that check.
            if (!CheckIdeIsReady(true))
            {
                return;
            }

            // The free-creation proxy must be registered. Otherwise the 'as' cast yields null and
            // the tracking call throws.
            var freeCreationProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
            UniversalEventTrack.TrackPythonSoftFreeCreationClickSubmit(freeCreationProxy.CurCreationModel);
            FreeCreationUpLoadAsync("PUBLISHED");
        }

        /// <summary>
        /// draftUrl is cleared before saving, so an empty URL after SaveAsync shows that no draft
        /// was produced. The URL is then copied and cleared again, so a later upload cannot reuse
        /// it.
        /// </summary>
        protected override async void FreeCreationUpLoadAsync(string status, bool tips = true)
        {
            _cppCodeCommonInfo.draftUrl = string.Empty;
            await SaveAsync(true);
            if (string.IsNullOrEmpty(_cppCodeCommonInfo.draftUrl))
            {
                //IDE加载出错时
                return;
            }

            string language = "C++";
            int category = 1;
            WebAPI api = WebAPI.Instance;

            string url = _cppCodeCommonInfo.draftUrl;
            _cppCodeCommonInfo.draftUrl = string.Empty;
            var freeCreationProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
            GTextField inputT = TitleBarController.InputTitle;
            // A new work is committed with id 0. An existing one is committed with its own id, so
            // the server updates it. The title comes from the title bar input.
            await api.CommitFreeCreation(1, status, _appProxy.UserId, url, 3, "GAMEPAD",
                freeCreationProxy.CurEnterMineFreeCreation == null ? 0 : freeCreationProxy.CurEnterMineFreeCreation.Id,
                inputT.text, language, _cppCodeCommonInfo.freeCreationCover, "", category);
            // errorCode 0 means success. A DRAFT with tips shows the upload result and ends the
            // capture. Other statuses with tips show the finish popup and leave. Without tips the
            // window closes and navigates back.
            if (api.errorCode == 0)
            {
                var data = api.requestedData["data"];
                if (tips)
                {
                    if (status == "DRAFT")
                    {
                        Facade.SendNotification("EVENT_UPLOAD_END");
                        await Facade.ShowWindowAsync("PopupUploadResult.Morton", 0);
                        UIUtil.EndCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
                    }
                    else
                    {
                        await Facade.ShowWindowAsync("PopupFreeCreationFinish.Morton", null, 2);
                        Facade.SendNotification("EVENT_UPLOAD_END");
                        Window.Hide();
                        Facade.NavigateBack();
                    }
                }
                else
                {
                    Facade.SendNotification("EVENT_UPLOAD_END");
                    Window.Hide();
                    Facade.NavigateBack();
                }

                // After the first upload of a new work, the returned data becomes the current
                // work, so later commits send its id instead of 0.
                if (freeCreationProxy.CurEnterMineFreeCreation == null)
                {
                    freeCreationProxy.CurEnterMineFreeCreation = new FreeCreationMineListItem(data);
                    freeCreationProxy.SetFreeCreationMineRedTips(freeCreationProxy.CurFreeCreationType, true);
                }
            }
            else
            {
                // On failure the proxy is asked to resubmit with the same status.
                freeCreationProxy._reSubmitFreeCreationWork(status);
            }
        }

        /// <summary>
        /// Raises an exception carrying the given message, which ends the caller's flow unless
        /// something catches it.
        /// </summary>
        private void ExceptionForceExitClass(string exceptionMsg)
        {
            throw new System.Exception(exceptionMsg);
        }

        /// <summary>
        /// Splits output at the first "[GeneSetParam]" marker. The trimmed text after it goes to
        /// CheckSpecialMagic as SetParam, and the text before it is returned. Example:
        /// "ok\n[GeneSetParam] 42 " fires with "42" and returns "ok\n". Null, empty or marker-free
        /// input comes back unchanged.
        /// </summary>
        private string ExtractGeneSetParam(string regResult)
        {
            if (string.IsNullOrEmpty(regResult)) return regResult;
            int idx = regResult.IndexOf("[GeneSetParam]");
            if (idx < 0) return regResult;
            string payload = regResult.Substring(idx + "[GeneSetParam]".Length).Trim();
            // An empty payload fires nothing, but the marker is still cut from the returned text.
            if (!string.IsNullOrEmpty(payload)) CheckSpecialMagic("SetParam", payload);
            return regResult.Substring(0, idx);
        }

/// <summary>
/// Only "SetParam" is handled, and it returns true whether or not the event fires. Every other
/// status returns false. EVT_GENE_SET_PARAM is always sent for SetParam.
/// </summary>
private bool CheckSpecialMagic(string statusStr, string msgStr, string paramVar = "code.param")
        {
            switch (statusStr)
            {
                case "SetParam":
                    Facade.SendNotification("EVT_GENE_SET_PARAM", msgStr);
                    var _rp = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
                    // The rule event fires under paramVar only when a RuleProxy exists, its node
                    // is activated and it says the variable should be produced.
                    bool actuate = _rp != null && _rp.IsNodeActivated
                        ? _rp.ShouldProduceVarIncludingFired(paramVar)
                        : false;
                    if (actuate)
                    {
                        IL2Log.LogOnline("[RuleProxy] " + paramVar + "=" + msgStr, TAG);
                        EventManager.FireEvent(paramVar, msgStr);
                    }
                    return true;
                default:
                    break;
            }

            return false;
        }
}
}

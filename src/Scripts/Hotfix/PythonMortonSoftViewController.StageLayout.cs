/*
 * Handles leaving the Python coding view, routes PureMVC notifications to their handlers, reports
 * run errors and answers through WebAPI, and lays out the stage, turtle and terminal panels.
 * HandleNotification dispatches by notification name to handlers for the quick-input keyboard, the
 * file tree, the embedded browsers and messages posted from JavaScript, and passes unmatched names
 * to AiDogHandleNotification. UpdateStageTurtleTerminalViewSize sizes the panels from ideType and
 * the large-stage and large-turtle flags. When a keyboard covers part of the screen, it instead
 * fits the terminal into the height that is left. A list of answer-param builders, meant to hold
 * at most one entry, is shared by the query, cache, consume and clear helpers.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using LitJson;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using Scripts.Brush;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using System.IO;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 莫顿编程：Python软件版
    /// </summary>
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        protected async override void OnLeave()
        {
            // The steps run in a fixed order: hide the message box, destroy the spine, notify,
            // then hide the window. Only after that does the method wait, hide the loader, shut
            // the course down and jump to another scene.
            if (msgbox != null)
                msgbox.visible = false;
            //每次离开销毁当前ide里spine
            DestroySpine();
            Facade.SendNotification("EVENT_MORTON_STAGE_VISIABLE");
            ((Window)this.Window).Hide();
            // OnLeave is async void, so the caller has already returned at this await. Everything
            // after it runs later, and an exception here is never seen by the caller.
            await VeryFS.Utilities.Async.FSTask.Delay(100);
            var ideLoaderName = "IDELoader";
            // The IDE loader is looked up by name on the FairyGUI root. If no child has that name,
            // nothing is hidden.
            var ideChild = GRoot.inst.GetChild(ideLoaderName);
            if (ideChild != null)
            {
                ideChild.visible = false;
            }
            // The course proxy is shut down only when leaving the course and not editing homework.
            // The await makes the scene jump below start only after the shutdown has finished.
            if (_leaveCourse && !_isEditHomework)
            {
                await _courseProxy.Shutdown();
            }
            // A _nextSceneId of zero or less means there is no scene to jump to.
            if (_nextSceneId > 0)
            {
                _courseProxy.JumpScene(_nextSceneId, false, true);
            }
        }

        private async FSTask ShowPass()
        {
            // ShowPass has no await of its own, so it completes as soon as the request is sent.
            // The statistics callback in SendPassSensor fires later.
            SendPassSensor();
        }

        private void SendPassSensor()
        {
            // Statistics are requested only when the project has default extend JSON. Otherwise no
            // sensor event is sent at all.
            if (!string.IsNullOrEmpty(_pythonComminInfo.projectDefaultExtendJson))
            {
                CallIDEJsWithCallBack("GetEditableStatisticsData", "", async (GetEditableStatisticsJsonStr) =>
                {
                    // An empty reply from the IDE script sends nothing. Each statistic is copied
                    // under a "context_" prefix, and only when its key is present in the JSON.
                    if (!string.IsNullOrEmpty(GetEditableStatisticsJsonStr))
                    {
                        JsonData EditableStatisticsJsonData = JsonMapper.ToObject(GetEditableStatisticsJsonStr);
                        Dictionary<string, object> propertiesEvt = new Dictionary<string, object>();
                        if (EditableStatisticsJsonData.ContainsKey("BlankNumber"))
                        {
                            // The explicit casts use LitJson's conversions, which expect the value
                            // to be stored as that exact JSON type, an int or a string.
                            propertiesEvt["context_BlankNumber"] = (int)EditableStatisticsJsonData["BlankNumber"];
                        }
                        if (EditableStatisticsJsonData.ContainsKey("InputTimes_string"))
                        {
                            propertiesEvt["context_InputTimes_string"] = (string)EditableStatisticsJsonData["InputTimes_string"];
                        }
                        if (EditableStatisticsJsonData.ContainsKey("AverageInputTimes"))
                        {
                            propertiesEvt["context_AverageInputTimes"] = (int)EditableStatisticsJsonData["AverageInputTimes"];
                        }
                        // This flag is true once quick input has been used at least once. For
                        // example, QuickInputUseTimes of 0 gives false and 3 gives true.
                        propertiesEvt["context_Quickinput"] = (_pythonQuickInput.QuickInputUseTimes > 0);
                        propertiesEvt["context_Homework"] = _isHomework;
                        _pythonQuickInput.AddPythonQuickInputSensor("learning_class_IDEblanks_input", propertiesEvt);
                    }
                });
            }
        }

        async FSTask HandleMagicPythonNotice(string statusStr, string msgStr)
        {
        }

        private string GetFileName(string fullName)
        {
            // The full path is split on the workspace name followed by '/', with '\' as the
            // fallback, and the piece after it is returned. For example, with workspace "ws",
            // "C:/p/ws/main.py" gives "main.py". The caller must pass a path that contains the
            // workspace and a separator.
            string[] spiltArr = fullName.Split($"{this.workspace}/");
            if (spiltArr.Length < 2)
            {
                spiltArr = fullName.Split($"{this.workspace}\\");
            }
            return spiltArr[1];
        }

        private async FSTask HandleEvtDoubleClickFileTreeItem(INotification notification)
        {
            // The notification body is a file path relative to the workspace, as sent by the file
            // tree.
            string fileFullName = notification.Body as string;
            // The current file's edits are saved to memory before curOpenFileName is cleared, so
            // switching files keeps the unsaved text of the file being left.
            await SaveEditingStrToMem(curOpenFileName);
            curOpenFileName = "";
            // The absolute path is built as ProjectPath, then the workspace, then "/" and the
            // relative name, before the file is opened.
            string filePath = ProjectPath + workspace + "/" + fileFullName;
            await OpenFile(filePath);
        }

        public override string[] ListNotificationInterests()
        {
            // PureMVC delivers to HandleNotification only the names listed in
            // notificationInterests.
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            // The base controller handles every notification first. The switch below then adds the
            // Python-specific handling.
            base.HandleNotification(notification);
            switch (notification.Name)
            {
                case "EVT_MAGIC_PYTHON_NOTICE_RESULT":
                    {
                        // The body must be an object array holding the status string at index 0
                        // and the message string at index 1.
                        var arrInfo = (object[])notification.Body;
                        var statusStr = (string)arrInfo[0];
                        var msgStr = (string)arrInfo[1];
                        // The returned task is not awaited, so the switch continues at once.
                        HandleMagicPythonNotice(statusStr, msgStr);
                        break;
                    }
                case "EVENT_MORTON_STAGE_VISIABLE":
                    UnityEngine.Debug.LogError("ssssssssssssssss");
                    break;
                case "EVT_IDE_ENTERED":
                    {
                        break;
                    }
                case "EVT_UPDATE_SOFT_THEME":
                    {
                        HandleEvtUpdateSoftTheme((bool)notification.Body);
                        break;
                    }
                case "EVT_UPDATE_KEYBOARD_TYPE":
                    {
                        if (_pythonQuickInput != null)
                        {
                            // The new keyboard type is applied first, so the stage view receives
                            // the useDiyKeyboard value that results from it.
                            _pythonQuickInput.OnChangeKeyboardType((bool)notification.Body);
                            StageView?.SetUseDiyKeyboard(_pythonQuickInput.useDiyKeyboard);
                        }
                        break;
                    }
                case "EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE":
                    {
                        break;
                    }
                case "EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW":
                    {
                        break;
                    }
                case "EVT_FILE_TREE_ITEM_DOUBLE_CLICKED":
                    {
                        // This task is not awaited, so the save-then-open sequence finishes after
                        // HandleNotification has returned.
                        HandleEvtDoubleClickFileTreeItem(notification);
                        break;
                    }
                case "IDE_QUIT":
                    JumpTutorial(); break;
                case "EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION":
                    // The exit action depends on the mode: homework finishes the homework, and
                    // anything else finishes the OJ question.
                    if (_isHomework)
                        QuitIDE(ScratchExitAction.FinishHomework);
                    else
                        QuitIDE(ScratchExitAction.FinishOJQuesetion);
                    break;
                case "EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK":
                    OnClickBtnComplete();
                    break;
                case "EVT_PYTHON_IDE_RENAME_START":
                    //在线ide重命名时，调用js事件
                    CallJsCode("EditorBlur");
                    break;
                case "EVT_WEB_CAPTURE_FINISH":
                    StopRunInTurtle();
                    break;

                case "PYTHON_IDE_DESTROY":
                    HideBrowser();
                    break;
                case "EVT_PYTHON_SOFT_TUTORIAL_END":
                    ShowNeedRestart(true);
                    break;
                case "EVT_UPDATE_KEYBOARD_STATE":
                    _pythonQuickInput.UpdateSysBtnKeyboardVisible();
                    break;
                case "EVT_PYTHON_IDE_GET_VARIABLE":
                    // The body is the variable name, handed to ReturnScratchVariable as a string.
                    ReturnScratchVariable((string)notification.Body);
                    break;
                case "EVT_JS_POST_UNITY_FUNC":
                    // The body is an '&'-separated query string, which HandleJsPostUnityFunc
                    // parses.
                    HandleJsPostUnityFunc(notification.Body as string);
                    break;
                case "EVT_JS_ERROR_LOG":
                    HandleJsWebErrorLog(notification.Body as string);
                    break;
                case "EVT_WEB_SERVER_CHANGE_PORT":
                    // After a port change, the port is sent to JS and the active browser's page is
                    // reloaded from the new address.
                    NotifyJsWebPort();
                    break;
                case "STAGE_INPUT_FIELD_FOCUS_UPDATE":
                    {
                        if (_pythonQuickInput != null)
                        {
                            _pythonQuickInput.OnStageInputFieldFocusUpdate((bool)notification.Body);
                        }
                        break;
                    }
                case "ANSWER_INPUT_FIELD_FOCUS_UPDATE":
                    {
                        if (_pythonQuickInput != null)
                        {
                            _pythonQuickInput.OnAnswerInputFieldFocusUpdate((bool)notification.Body);
                        }
                        break;
                    }
                case "EVT_PYTHON_FOLDER_STATE_CHANGE":
                    bool IsFoldered = (bool)notification.Body;
                    // When the folder panel reports true, the open file name is sent again so the
                    // file tree can re-select it.
                    if (IsFoldered)
                    {
                        Facade.SendNotification("EVT_FILE_SYSTEM_TREE_UPDATE_SELECTED", curOpenFileName);
                    }
                    // In free-creation mode, the frame rect update is scheduled with a delay of
                    // 10.
                    if (_pythonComminInfo.isFreeCreation)
                    {
                        UpdateIDEFrameRect(10);
                    }
                    break;
                case "EVT_PYTHON_AND_CPP_RUN_ERROR_TIP_BACK":
                    {
                        JsonData jsonData = (JsonData)notification.Body;
                        // Both fields default to "" when they are absent.
                        var str = jsonData.ReadString("tips", "");
                        var reqId = jsonData.ReadString("reqId", "");
                        // Only the reply whose reqId matches the latest runErrorUuid is printed.
                        // RunCodeErrorTips replaces that id on every call, so tips for older
                        // errors are dropped.
                        if (runErrorUuid == reqId)
                        {
                            PrintToTerminal(str, true);
                        }
                        break;
                    }
                default:
                    // Any name not matched above falls through to the AI dog handler.
                    AiDogHandleNotification(notification);
                    break;
            }
        }

        private async void UpdateIDEFrameRect(int delay = 0)
        {
            if (delay > 0)
            {
                await FSTask.Delay(delay);
            }
        }

        public override async void SendSkipProjectCompare()
        {
            // An argument of -1 to GetEditorString is also used by the other methods here that
            // read the whole editor text.
            string codeTxt = await GetEditorString(-1);
            // A null answerUrl is sent as an empty string, so the compare request always carries a
            // string.
            if (_pythonComminInfo.answerUrl != null)
            {
                WebAPI.Instance.SendCppPythonAnswerTxtCompare(codeTxt, _pythonComminInfo.answerUrl);
            }
            else
            {
                WebAPI.Instance.SendCppPythonAnswerTxtCompare(codeTxt, "");
            }
        }

        public override void AddSkipProjectCompareDenominator()
        {
            // This only records a sensor event. No request is made about the question itself.
            CodeCommonQuickInput.AddPythonQuickInputSensor("coding_ide_skip_denom");//跳过题目分母点击埋点
        }

        public async void RunCodeErrorTips(string errorMsg)
        {
            // Teacher mode never asks for run-error tips.
            if (_pythonComminInfo.isTeacherMode)
                return;
            try
            {
                // The id is stored before any await, so the tip that comes back can be matched to
                // this request in HandleNotification. A newer call overwrites it.
                runErrorUuid = System.Guid.NewGuid().ToString();
                // The whole editor text is sent along with the error message, and answerUrl or ""
                // identifies the expected answer.
                string codeTxt = await GetEditorString(-1);
                WebAPI api = WebAPI.Instance;
                if (_pythonComminInfo.answerUrl != null)
                {
                    await api.SendCppPythonRunError(codeTxt, _pythonComminInfo.answerUrl, runErrorUuid, errorMsg);
                }
                else
                {
                    await api.SendCppPythonRunError(codeTxt, "", runErrorUuid, errorMsg);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetLatestMistakeSubject Exception {0}", e.Message);
            }
        }

        void NotifyJsWebPort()
        {
            {
                // PythonWebServer is a singleton. Without it there is no port to report, and only
                // an error is logged.
                global::PythonWebServer script = global::PythonWebServer.Instance;
                if (script != null)
                {
                    // The port is always sent to JS first. A page is reloaded only when
                    // createWebBroswrState names a browser.
                    CallJsCode("SetWebPort", script.Port.ToString());
                    if (createWebBroswrState != CreateWebBroswrState.None)
                    {
                        // Each state reloads its own page from the server's HTTP address: IDE
                        // loads ide.html, H5 loads webview.html and PyTurtle loads turtle.html. A
                        // browser that is null is skipped.
                        if (createWebBroswrState == CreateWebBroswrState.IDE)
                        {
                            if (_ideBrowser != null)
                            {
                                _ideBrowser.LoadURL(global::PythonWebServer.GetHttpUrl() + "ide.html");
                            }
                        }
                        if (createWebBroswrState == CreateWebBroswrState.H5)
                        {
                            if (_webH5Browser != null)
                            {
                                _webH5Browser.LoadURL(global::PythonWebServer.GetHttpUrl() + "webview.html");
                            }
                        }
                        if (createWebBroswrState == CreateWebBroswrState.PyTurtle)
                        {
                            if (_turtleBrowser != null)
                            {
                                _turtleBrowser.LoadURL(global::PythonWebServer.GetHttpUrl() + "turtle.html");
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogError("NotifyJsWebPort PythonWebServer.Instance is null");
                }
            }
        }
        private void HandleJsPostUnityFunc(string postParms)
        {
            Dictionary<string, string> rtnDic = new Dictionary<string, string>();
            // The string is parsed as key=value pairs joined by '&'. For example,
            // "func=Run&line=3&x" gives {func: Run, line: 3}. The pair "x" is skipped because it
            // does not split into exactly two parts, and a later duplicate key overwrites an
            // earlier one.
            var msgArr = postParms.Split('&');
            for (var i = 0; i < msgArr.Length; i++)
            {
                var tmpArr = msgArr[i].Split('=');
                if (tmpArr.Length == 2)
                {
                    rtnDic[tmpArr[0]] = tmpArr[1];
                }
            }

            // Only messages that carry a "func" key are forwarded. The function name and all the
            // parsed pairs go to the IDE browser's message event.
            if (rtnDic.ContainsKey("func"))
            {
                string curFuncName = rtnDic["func"].ToString();
                _ideBrowser?.OnMessageReceived.Invoke(curFuncName, rtnDic);
            }
        }

        private void HandleJsWebErrorLog(string postParms)
        {
            Debug.Log("PythonSoftHandleJsWebErrorLog:" + postParms);
            // Only the most recent web error is kept, and each new report replaces the previous
            // one.
            _lastWebError = postParms;
        }

        private void Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }

        protected override async void SkipSubmitHomework()
        {
            // The screen capture is awaited first because _lastCapture is encoded and uploaded
            // further down.
            await CaptureScreen();

            Facade.ShowWindowAsync("PopupUpload.Morton");

            string typeStr = string.Empty;
            byte[] byteArray;
            // A Skulpt project is saved and zipped from the workspace folder as a .zip. Any other
            // IDE type uploads the editor text as UTF-8 bytes with a .py extension.
            if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                await SaveCodeToFile("");
                byteArray = await PythonSoftUtil.GetZipData(ProjectPath + workspace);
                typeStr = ".zip";
            }
            else
            {
                var codes = await GetEditorString(-1);
                byteArray = System.Text.Encoding.UTF8.GetBytes(codes);
                typeStr = ".py";
            }
            // The capture is uploaded as JPEG before the draft, so its URL can be put into the
            // answer.
            string captureUrl = await _courseProxy.LearningProxy.UploadFile(".jpg", _lastCapture.EncodeToJPG());//上传画布截图
            string editorData = await GetEditableData();
            // The draft upload calls this builder with the uploaded file's URL. The builder then
            // combines it with the capture URL, runClickTimes and the editable data to form the
            // answer.
            _courseProxy.UploadHomeworkDraft(typeStr, byteArray, url =>
            {
                var answer = AnswerBuider(url, captureUrl, 4, runClickTimes, 2, string.Empty, editorData, _pythonComminInfo.projectExtendJsonMD5, string.Empty, 0);
                return answer;
            });
        }

        /// <summary>
        /// 重写提交Knock
        /// </summary>
        public async override FSTask TryBuildAnswer(byte[] captureData, int retryTimes = 0)
        {
            // The project is uploaded before the capture. A null answerKey means the project
            // upload failed.
            string answerKey = await UploadAnswerProject();
            string captureUrl = await _courseProxy.LearningProxy.UploadFile(".jpg", captureData);
            UploadCustomAmout();
            if (answerKey != null)
            {
                // On success the submit button is re-enabled before the answer is submitted.
                _submitBtn.grayed = false;
                _submitBtn.asButton.enabled = true;
                await SubmitAnswer(captureData, captureUrl, answerKey);
            }
            else
            {
                // Only the first attempt, with retryTimes 0, schedules a retry. A call with any
                // other retryTimes stops silently after a failure.
                if (retryTimes == 0)
                {
                    // When the network reports unavailable (0), the capture is kept in
                    // _lastSendCaptureData and TryRebuildAnswer is queued with NetworkStatus.
                    // Otherwise only a retry message is posted.
                    if (NetworkStatus.Instance.NetworkAvail32 == 0)
                    {
                        _lastSendCaptureData = captureData;
                        NetworkStatus.Instance.AddRetry(TryRebuildAnswer);
                    }
                    else
                    {
                        PostRetryMsg($"TryBuildAnswer OssHelper.BuildAnswer REd: FALSE {NetworkStatus.Instance.NetworkAvail32}");
                    }
                }

            }
        }
        public CodeCommonQuickInput GetQuickInput()
        {
            return this._pythonQuickInput;
        }

        void LargeStageResize()
        {
            // The stage is forced to the large size and laid out without keyboard occlusion.
            isLargeStage = true;
            UpdateStageTurtleTerminalViewSize(false);
        }
        private void OnClickStageResize()
        {
            // This toggles between the normal and scaled stage and closes the quick input view.
            isLargeStage = !isLargeStage;
            _pythonQuickInput.CloseQuickInputView();
        }
        private void OnClickTurtleResize()
        {

        }

        public void UpdateStageTurtleTerminalViewSize()
        {
            // With the DIY keyboard, the view counts as covered only when the IDE webview height
            // differs from its default and input is going to the terminal.
            if (_pythonQuickInput.useDiyKeyboard)
            {
                //如果是打开diy键盘触发界面重置（非输入终端区），那么直接遮挡
                UpdateStageTurtleTerminalViewSize(_ideWebviewCom.height != _pythonQuickInput.webImageDefaultHeight && _pythonQuickInput.KeyboardInputAreaType == InputAreaType.Terminal);
            }
            else
            {
                //系统键盘的光标遮挡只看是否是终端区
                if (_pythonQuickInput.KeyboardInputAreaType == InputAreaType.Terminal)
                {
                    UpdateStageTurtleTerminalViewSize(false);//系统键盘自动滑起
                }
                else
                {
                    UpdateStageTurtleTerminalViewSize(false);
                }
            }
        }

        float GetTerminalHeight()
        {
            // The terminal needs its list's content height plus 62 and 51. For example, a content
            // height of 200 gives 313.
            var terminalList = _terminalView.GetChild("outputList").asList;
            if (terminalList.scrollPane != null)
            {
                float terminalHeight = terminalList.scrollPane.contentHeight + 62 + 51;
                return terminalHeight;
            }
            else
            {
                // Without a scroll pane, a fixed height of 62 + 51 + 34, which is 147, is
                // returned.
                return 62 + 51 + 34;
            }
        }

        void UpdateStageTurtleTerminalViewSize(bool Needocclusion)
        {
            // No layout is done while the view is opened in a separate window.
            if (_pythonComminInfo.RunInWindowState == Scripts.Hotfix.CodeCommonInfo.runInWindowState.Open)
                return;

            // The resize buttons show the "scale" page while their flag is set and the "normal"
            // page otherwise.
            _btnStageResizeCon?.SetSelectedPage(isLargeStage ? "scale" : "normal");
            _btnTurtleResizeCon?.SetSelectedPage(isLargeTurtle ? "scale" : "normal");
            float scale = 0; //舞台Turtle放大倍数
            // Without occlusion the panels take their full sizes. With occlusion only the height
            // that is left is shared out.
            if (!Needocclusion)
            {
                switch (_pythonComminInfo.ideType)
                {
                    case PythonSoftIdeType.PtoS:
                    case PythonSoftIdeType.Avatar:
                        {
                            float terminalHeight = _terminalView.height;
                            float terminalY = _terminalView.y;
                            _turtleView.height = 0;

                            // Screens of 4:3 or narrower enlarge the stage by 1.3, and wider
                            // screens enlarge it by 1.5. The factor is used only when isLargeStage
                            // is set.
                            float screenRatio = (float)UnityEngine.Screen.width / UnityEngine.Screen.height;
                            if (screenRatio <= 1.3333334f)
                            {
                                scale = 1.3f;
                            }
                            else
                            {
                                scale = 1.5f;
                            }

                            if (isLargeStage)
                            {
                                // For example, with defaultTurtleWidth 400 on a 16:9 screen, the
                                // large stage is 600 wide. It is then 600/1.33 ≈ 451.1 high, so
                                // _stageView is about 521.1 high.
                                stageAndTernimal.width = defaultTurtleWidth * scale;
                            }
                            else
                            {
                                stageAndTernimal.width = defaultTurtleWidth;
                            }
                            var stageWidth = stageAndTernimal.width;
                            var stageHeight = stageWidth / 1.33f;
                            _stageView.height = stageHeight + 70;
                            gContentCom.height = stageHeight;
                            if (StageView != null)
                            {
                                // The stage view takes the size of the windowed content when both
                                // windowed elements are visible, and the size of the normal
                                // content area otherwise.
                                if (windowedStage.visible && gWindowedContentCom.visible)
                                {
                                    StageView.Width = gWindowedContentCom.width;
                                    StageView.Height = gWindowedContentCom.height;
                                }
                                else
                                {
                                    StageView.Width = gContentCom.width;
                                    StageView.Height = gContentCom.height;
                                }
                            }
                            // The terminal fills the remaining height directly under the stage.
                            _terminalView.height = stageAndTernimal.height - _stageView.height;
                            _terminalView.y = _stageView.height;
                            break;
                        }
                    case PythonSoftIdeType.Normal:
                        {
                            float turtleH = _turtleView.height;
                            float turtleW = _turtleView.width;

                            float defaultWeb = defaultTurtleWidth;

                            _stageView.height = 0;

                            if (isLargeTurtle)
                            {
                                scale = 1.3f;
                            }
                            else
                            {
                                scale = 1.0f;
                            }
                            // The turtle area is defaultTurtleWidth scaled by 1.3 when large. Its
                            // height is that width plus 70, capped at the IDE webview height plus
                            // 70. For example, 400 × 1.3 = 520 gives 590, which a webview height
                            // of 500 caps to 570.
                            stageAndTernimal.width = defaultWeb * scale;
                            _turtleView.height = stageAndTernimal.width + 70;
                            if(_turtleView.height>_ideWebviewCom.height+70)
                            {
                               _turtleView.height = _ideWebviewCom.height+70; 
                            }
                            // The webview component keeps its default size and is scaled instead
                            // of resized.
                            _turtleWebviewCom.width = defaultWeb;
                            _turtleWebviewCom.height = defaultWeb;
                            _turtleWebviewCom.scaleX = scale;
                            _turtleWebviewCom.scaleY = scale;
                            _terminalView.height = stageAndTernimal.height - _turtleView.height;
                            _terminalView.y = _turtleView.height;
                            // The browser is resized only when the turtle view's size actually
                            // changed. The 70 of extra height is left out of the browser.
                            if (turtleH != _turtleView.height || turtleW != _turtleView.width)
                            {
                                _turtleBrowser?.ReSize((int)_turtleView.width, (int)_turtleView.height - 70);
                            }
                            break;
                        }
                    default:
                        {
                            _turtleView.height = 0;
                            _stageView.height = 0;
                            // The other IDE types show only the terminal, which fills the whole
                            // area from the top.
                            _terminalView.height = stageAndTernimal.height;
                            _terminalView.y = 0;
                            break;
                        }
                }
            }
            else
            {
                // ClacX is the usable height from the top. With the DIY keyboard it is the IDE
                // webview height plus 70.
                float ClacX = 1;
                if (_pythonQuickInput.useDiyKeyboard)
                {
                    ClacX = _ideWebviewCom.height + 70;
                }
                else
                {
                    ClacX = stageAndTernimal.height;
                    KeyboardHeightDetector.Update();
                    // The system keyboard height is in screen pixels, so dividing by GRoot's
                    // scaleY turns it into UI units. For example, 1000 − 600/2 = 700.
                    float ortherOcclusionKeyboardHeight = KeyboardHeightDetector.Value;
                    if (ortherOcclusionKeyboardHeight > 0.1f)
                    {
                        ClacX -= ortherOcclusionKeyboardHeight / GRoot.inst.scaleY;
                    }
                    else
                    {
                        // A keyboard height of 0.1 or less counts as no keyboard. The layout is
                        // then redone without occlusion and the method returns.
                        UpdateStageTurtleTerminalViewSize(false);
                        return;
                    }
                }
                switch (_pythonComminInfo.ideType)
                {
                    case PythonSoftIdeType.PtoS:
                    case PythonSoftIdeType.Avatar:
                        {
                            float terminalHeight = GetTerminalHeight();
                            //最大（键盘设置高度-舞台大小）
                            float stageHeight = stageAndTernimal.width / 1.33f + 51 + 19;
                            if (ClacX - stageHeight > terminalHeight)
                            {
                                _terminalView.height = ClacX - stageHeight;
                            }
                            else
                            {
                                if (terminalHeight > ClacX - 70)
                                {
                                    _terminalView.height = ClacX - 70;
                                }
                                else
                                {
                                    _terminalView.height = terminalHeight;
                                }
                            }
                            // The terminal is anchored to the bottom of the usable height. For
                            // example, with ClacX 700, stage width 600 and a need of 313, the free
                            // space is about 178.9, so the height is 313 and the y is 387.
                            _terminalView.y = ClacX - _terminalView.height;
                            // When the terminal is shorter than its content, the list scrolls to
                            // the bottom so the latest output stays visible.
                            if (_terminalView.height < terminalHeight)
                            {
                                var terminalList = _terminalView.GetChild("outputList").asList;
                                terminalList.scrollPane.ScrollBottom();
                            }
                            break;
                        }
                    case PythonSoftIdeType.Normal:
                        {
                            float turtleH = _turtleWebviewCom.height;
                            float turtleW = _turtleWebviewCom.width;
                            float terminalHeight = GetTerminalHeight();
                            //最大（键盘设置高度-舞台大小）
                            float turtleY = stageAndTernimal.width + 70;
                            if (ClacX - turtleY > terminalHeight)
                            {
                                _terminalView.height = ClacX - turtleY;
                            }
                            else
                            {
                                if (terminalHeight > ClacX - 70)
                                {
                                    _terminalView.height = ClacX - 70;
                                }
                                else
                                {
                                    _terminalView.height = terminalHeight;
                                }
                            }

                            _terminalView.y = ClacX - _terminalView.height;

                            // The turtle webview gets whatever height is left between the 70 of
                            // extra height and the bottom-anchored terminal.
                            _turtleWebviewCom.height = ClacX
                                - 70
                                - _terminalView.height;

                            // The browser is resized only when the webview component's size
                            // changed.
                            if (turtleH != _turtleWebviewCom.height || turtleW != _turtleWebviewCom.width)
                            {
                                _turtleBrowser?.ReSize((int)_turtleWebviewCom.width, (int)_turtleWebviewCom.height);
                            }

                            if (_terminalView.height < terminalHeight)
                            {
                                var terminalList = _terminalView.GetChild("outputList").asList;
                                terminalList.scrollPane.ScrollBottom();
                            }
                            break;
                        }
                    default:
                        {
                            _turtleView.height = 0;
                            _stageView.height = 0;
                            _terminalView.y = 0;
                            // The terminal alone takes all of ClacX, starting from the top.
                            _terminalView.height = ClacX;
                            break;
                        }
                }
            }
        }

        private float GetFullDownSysKeyboardHeight()
        {
            // The detector is updated before its value is read, the same way as in the occlusion
            // layout.
            KeyboardHeightDetector.Update();
            float ret = KeyboardHeightDetector.Value;
            return ret;
        }

        /// <summary>
        /// diy插入舞台输入区
        /// </summary>
        /// <param name="code"></param>
        /// <param name="funName"></param>
        /// <returns></returns>
        public bool DiyInsertStageInputArea(string code, string funName)
        {
            // The code is inserted into the stage's input area only when a stage view exists. In
            // every case the method returns false.
            if (StageView != null)
            {
                StageView.DiyInsert("StageInputArea", code, funName);
            }
            return false;//是否插入答案输入区
        }

        public void HandleBrowserState(bool isClose)
        {
            // The close flag is applied to each browser that exists, including the shared mission
            // content browser.
            if (_ideBrowser != null)
                _ideBrowser.IsClose = isClose;
            if (_webH5Browser != null)
                _webH5Browser.IsClose = isClose;
            if (_turtleBrowser != null)
                _turtleBrowser.IsClose = isClose;
            if (CodeCommonMission.missionContentWebBrowser != null)
                CodeCommonMission.missionContentWebBrowser.IsClose = isClose;
        }

        /// <summary>
        /// This auto-property holds a value separate from codeCommonController below, since the two
        /// names differ only in case.
        /// </summary>
        public CodeCommonController CodeCommonController
        {
            get;
            set;
        }

        public string JsCodePreprocessing(string code)
        {
            // The code is returned unchanged.
            return code;
        }

        public CodeCommonController codeCommonController
        {
            get;
            set;
        }

        /// <summary>
        /// diy插入答案输入区
        /// </summary>
        /// <param name="code"></param>
        /// <param name="funName"></param>
        /// <returns></returns>
        public bool DiyInsertAnswerInputArea(string code, string funName)
        {
            if (StageView != null)
            {
                // The code is inserted into the stage's answer area when a stage view exists, and
                // the method returns false either way.
                StageView.DiyInsert("AnswerInputArea", code, funName);
            }
            return false;
        }

        public bool DiyInsertAddMonitorInputArea(string code, string funName)
        {
            // Returns false without inserting anything.
            return false;
        }
        public bool DiyInsertOJInputArea(string code, string funName)
        {
            // Returns false without inserting anything.
            return false;
        }

        protected override void InitInteractionMessageHelperCallbacks()
        {
            // The callbacks are installed only when the current question's template is a
            // CodeQuestionTemplate. Otherwise the helper's existing callbacks are left in place.
            var question = _courseProxy.CurQuestion?.template;
            var cQuestion = question as CodeQuestionTemplate;
            if (cQuestion != null)
            {
                InteractionMessageHelper.Instance.StayTimeFunc = () =>
                {
                    // Each callback reads cQuestion when it is called, so it always reports live
                    // values. Stay time is the real time passed since EnterTime.
                    return Time.realtimeSinceStartup - cQuestion.EnterTime;
                };
                InteractionMessageHelper.Instance.SuccessTimesFunc = () =>
                {
                    return cQuestion.SuccessTimes;
                };
                InteractionMessageHelper.Instance.WrongTimesFunc = () =>
                {
                    return cQuestion.WrongTimes;
                };
                InteractionMessageHelper.Instance.CodeRunTimesFunc = () =>
                {
                    // _runTimes is raised to wrong plus success runs but never lowered. For
                    // example, with _runTimes 5, 2 wrong and 1 success give 5, while 4 wrong and 3
                    // success give 7, which is also stored.
                    if ((cQuestion.WrongTimes + cQuestion.SuccessTimes) > _runTimes)
                    {
                        _runTimes = cQuestion.WrongTimes + cQuestion.SuccessTimes;
                    }
                    return _runTimes;
                };
            }
        }

        async FSTask CheckBoard()
        {
        }

        protected override async FSTask<bool> IsViewChanged()
        {
            if (StageView != null)
            {
                // The view counts as changed when the stage view's hash differs from the last
                // recorded hash.
                return StageView.Hash != _lastStageViewHash;
            }
            // Without a stage view, the method waits 20 ms and reports no change.
            await Task.Delay(20);
            return false;
        }

        /// <summary>
        /// 赋值上次保存过的url
        /// </summary>
        /// <param name="autoOrigion"></param>
        void TryFillLastSavedDraftUrl(bool autoOrigion = false)
        {
            // No builder is created here, so nothing is filled when none is cached. An existing,
            // non-blank ProjectUrl is left alone.
            var builder = QueryCachedCommitAnswerParamBuilder(false);
            if (builder != null && string.IsNullOrWhiteSpace(builder.ProjectUrl))
            {
                // 读取系统临时存存储，依次降低
                var savedUrl = !string.IsNullOrEmpty(_pythonComminInfo.draftUrl) ? _pythonComminInfo.draftUrl : OssHelper.LastOssURL;
                builder?.SetProjectUrl(savedUrl);
                builder?.SetSaveType(1);
                // When both URLs are empty and autoOrigion is set, the project's original URL is
                // used.
                if (autoOrigion && string.IsNullOrEmpty(builder.ProjectUrl))
                {
                    builder.SetProjectUrl(_pythonComminInfo.projectUrl);
                }
            }
        }

        /// <summary>
        /// 消耗掉指定的param，后续不再使用
        /// </summary>
        void ConsumeAnswerParamBuilder(AnswerBuildParam.Builder builder)
        {
            // Removing a builder that is not cached does nothing.
            if (_answerParamBuilders.Contains(builder))
            {
                _answerParamBuilders.Remove(builder);
            }
        }

        /// <summary>
        /// 查询已经缓存的提交
        /// </summary>
        /// <returns></returns>
        AnswerBuildParam.Builder QueryCachedCommitAnswerParamBuilder(bool autoNew = true)
        {
            if (_answerParamBuilders.Count > 0)
            {
                // The list should hold at most one builder. More than one is logged as an error,
                // but the first is still returned.
                if (_answerParamBuilders.Count > 1)
                {
                    Debug.LogError($"<color=#ff0000>[46013] 缓存Builder数量超过1, current: [{_answerParamBuilders.Count}]</color>");
                }
                var builder = _answerParamBuilders[0];
                return builder;
            }
            else
            {
                // With autoNew false, an empty cache returns null and nothing is created.
                if (!autoNew)
                {
                    return null;
                }
                Debug.Log("[46013] 没有缓存的Builder，新建一个.");
                // A new builder is cached before it is returned, so the next query returns the
                // same instance.
                var builder = AnswerBuildParam.Builder.NewBuilder();
                CacheCommitAnswerParamBuilder(builder);
                return builder;
            }
        }

        /// <summary>
        /// 缓存将要使用的answer builder
        /// </summary>
        void CacheCommitAnswerParamBuilder(AnswerBuildParam.Builder builder)
        {
            if (_answerParamBuilders.Count > 0)
            {
                // Caching while a builder is still held logs an error but goes ahead.
                Debug.LogError($"<color=#ff0000>[46013] 尚有缓存的builder没有使用，数量[{_answerParamBuilders.Count}]</color>");
            }
            // The new builder is inserted at the front, so it is the one that
            // QueryCachedCommitAnswerParamBuilder returns.
            _answerParamBuilders.Insert(0, builder);
        }

        void ClearCachedAnswerParamBuilder()
        {
            // All cached builders are dropped, so the next query with autoNew creates a fresh one.
            _answerParamBuilders.Clear();
        }
    }
}

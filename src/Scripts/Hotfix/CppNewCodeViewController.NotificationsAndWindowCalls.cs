using System;
using System.Text;
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {

        //============视图组件==================
        public CodeCommonController codeCommonController { get; set; }
        
        public string _workspaceHash { get; set; }
        public VeryFS.Framework.Runtime.EmbeddedBrowser[] CaptureEmbeddedBrowsers { get; set; }

        //====================================

        /// <summary>
        /// 强制终止运行
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public async FSTask MobileResumeStopRun(float timeOut = 2.0f)
        {
#if UNITY_ANDROID || UNITY_IOS
            _courseProxy.LearningProxy.TrackAppBackgroundExit();
#endif
            isMobilePause = true;
            StopRunInTurtle();
            
            await FSTask.NextFrame();
            isMobilePause = false;
        }
        
        public override void HandleNotification(PureMVC.Interfaces.INotification notification) {
            base.HandleNotification(notification);
            switch (notification.Name) {
                case "EVT_MAGIC_PYTHON_NOTICE_RESULT":
                    object[] noticeArgs = (object[])notification.Body;
                    string type = (string)noticeArgs[0];
                    string url = (string)noticeArgs[1];
                    HandleMagicPythonNotice(type, url);
                    break;
                case "EVENT_MORTON_STAGE_VISIABLE":
                    break;
                case "EVT_IDE_ENTERED":
                    break;
                case "EVT_UPDATE_SOFT_THEME":
                    HandleEvtUpdateSoftTheme((bool)notification.Body);
                    break;
                case "EVT_UPDATE_KEYBOARD_TYPE":
                    bool isKeyboardWhite = (bool)notification.Body;
                    if (_commonQuickInput != null)
                    {
                        _commonQuickInput.OnChangeKeyboardType(isKeyboardWhite);
                    }
                    UpdateOJKeyboardInput();
                    UpdateCCDebugMonitorInput();
                    break;
                case "EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE":
                    break;
                case "EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW":
                    break;
                case "EVT_FILE_TREE_ITEM_DOUBLE_CLICKED":
                    HandleEvtDoubleClickFileTreeItem(notification);
                    break;
                case "IDE_QUIT":
                    try
                    {
                        //1：不显示停止运行（老期望）
                        //2：停止运行显示
                        //选择2
                        StopRun(false);
                    }
                    catch (Exception e)
                    {
                        IL2Log.LogError(e.Message, TAG);
                    }
                    JumpTutorial();
                    break;

                case "EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION":
                    if (_isHomework)
                        QuitIDE(ScratchViewController.ScratchExitAction.FinishHomework, false);
                    else
                        QuitIDE(ScratchViewController.ScratchExitAction.FinishOJQuesetion, false);
                    break;

                case "EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK":
                    OnClickBtnComplete();
                    try
                    {
                        StopRun(false);
                    }
                    catch (Exception e)
                    {
                        IL2Log.LogError(e.Message, TAG);
                    }
                    break;
                case "EVT_PYTHON_IDE_RENAME_START":
                    CallJsCode("EditorBlur", "", true);
                    break;
                case "EVT_WEB_CAPTURE_FINISH":

                    StopRunInTurtle();

                    CheckNativeViewVisible();
                    break;
                case "PYTHON_IDE_DESTROY":
                    break;
                case "EVT_PYTHON_SOFT_TUTORIAL_END":
                    ShowNeedRestart(true);
                    break;
                case "EVT_UPDATE_KEYBOARD_STATE":
                    _commonQuickInput.UpdateSysBtnKeyboardVisible();
                    break;
                case "EVT_PYTHON_IDE_GET_VARIABLE":
                    ReturnScratchVariable((string)notification.Body);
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
                    bool isFocused = (bool)notification.Body;
                    if (_commonQuickInput != null)
                        _commonQuickInput.OnStageInputFieldFocusUpdate(isFocused);
                    break;
                case "STAGE_INPUT_FIELD_FOCUS_UPDATE_FALSE":
                    if (_commonQuickInput != null)
                    {
                        _commonQuickInput.OnStageInputFieldFocusUpdate((bool)notification.Body);
                        SetEnableStageInput(false);
                    }
                    break;
                case "ANSWER_INPUT_FIELD_FOCUS_UPDATE":
                    if (_commonQuickInput != null)
                        _commonQuickInput.OnAnswerInputFieldFocusUpdate((bool)notification.Body);
                    break;
                case "EVT_PYTHON_AND_CPP_RUN_ERROR_TIP_BACK":
                    var jsonData = (LitJson.JsonData)notification.Body;
                    string tips = jsonData.ReadString("tips");
                    string errorUuid = jsonData.ReadString("reqId");
                    if (runErrorUuid == errorUuid)
                    {
                        if (!string.IsNullOrEmpty(tips) || !string.IsNullOrWhiteSpace(tips))
                        {
                            PrintToTerminal(tips, true);
                        }
                    }
                    break;
                case "EVT_WEB_END_CAPTURE_FINISH":
                    CheckNativeViewVisible();
                    break;
                case "EVT_MISSION_WEB_EXPAND_CLICK":
                    VarDebugWindowsSizeMode = 2;
                    break;
                 case "APP_STATE_PAUSE":
                    var pauseMark = (bool) notification.Body;
                    if (pauseMark)
                        isMobilePause = true;
                    break;
            }
        }

        public override async void SendSkipProjectCompare()
        {
            var codeTxt = await GetEditorString(-1);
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

        public void UpdateOJKeyboardInput()
        {
        }

        private void NotifyJsWebPort()
        {
            var pythonWebServer = PythonWebServer.Instance;
            if (pythonWebServer != null)
            {
                CallJsCode("SetWebPort", pythonWebServer.Port.ToString());

                switch (createWebBroswrState)
                {
                    case CreateWebBroswrState.NewIDE:
                        _ideBrowser?.LoadURL(CodeIDEServer);
                        break;
                    case CreateWebBroswrState.H5:
                        _webH5Browser?.LoadURL(CodeWebViewServer);
                        break;
                }
            }
            else
            {
                Debug.LogError($"NotifyJsWebPort PythonWebServer.Instance is null");
            }
        }

        private void HandleJsWebErrorLog(string log)
        {
            IL2Log.LogOnlineTag("CppHandleJsWebErrorLog->" + log, null);
            
        }
        
        private void HandleJsPostUnityFunc(string postParms)
        {
            if (string.IsNullOrEmpty(postParms))
                return;
            var values = postParms.Split('&');
            foreach (var parm in values)
            {
                var values2 = parm.Split('=');
                if (values2.Length < 2)
                {
                    continue;
                }

                string value = string.Empty;
                if (values2.Length > 2)
                {
                    for (int i = 1; i < values2.Length; i++)
                    {
                        if (i > 1)
                            value += "=";
                        value += values2[i];
                    }
                    
                    dictParms[values2[0]] = value;
                }
                else
                {
                    dictParms[values2[0]] = values2[1];
                }
            }
            
            if (dictParms.TryGetValue("func", out var func))
            {
                _ideBrowser?.OnMessageReceived.Invoke(func, dictParms);
            }
            
        }

        private void Hide()
        {
            (this.ViewComponent as VeryFS.Framework.Runtime.PopupWindow).Hide();
        }

        protected override async void SkipSubmitHomework()
        {
            await CaptureScreen();
            Facade.ShowWindowAsync("PopupUpload.Morton", null, true);
            string typeStr = string.Empty;
            byte[] byteArray;
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                await SaveCodeToFile();
                byteArray = await PythonSoftUtil.GetZipData(ProjectPath + workspace);
                typeStr = ".zip";
            }
            else
            {
                string codes = await GetEditorString(-1);
                byteArray = Encoding.UTF8.GetBytes(codes);
                typeStr = CppNewConstDefine.CodeSuffix;
            }

            string captureUrl = await _courseProxy.LearningProxy.UploadFile(".jpg", _lastCapture.EncodeToJPG());
            var editorData = await GetEditableData();
            _courseProxy.UploadHomeworkDraft(typeStr, byteArray, url =>
            {
                var answer = AnswerBuider.Invoke(url, captureUrl, (int)_currentScreenClassType, runClickTimes,
                    (int)AppType.Normal, string.Empty, editorData, _cppCodeCommonInfo.projectExtendJsonMD5, 0,
                    _cppCodeCommonInfo);
                return answer;
            });
        }

        public CodeCommonQuickInput GetQuickInput()
        {
            return this._commonQuickInput;
        }

        public void UpdateStageTurtleTerminalViewSize()
        {
            //暂时不会使用 用于适配数据
        }

        protected override void InitInteractionMessageHelperCallbacks()
        {
            var question = _courseProxy.CurQuestion?.template;
            if (question is CodeQuestionTemplate codeQuestion)
            {
                InteractionMessageHelper.Instance.StayTimeFunc = () => Time.realtimeSinceStartup - codeQuestion.EnterTime;
                InteractionMessageHelper.Instance.SuccessTimesFunc = () => codeQuestion.SuccessTimes;
                InteractionMessageHelper.Instance.WrongTimesFunc = () => codeQuestion.WrongTimes;
                InteractionMessageHelper.Instance.CodeRunTimesFunc = () =>
                {
                    if (codeQuestion.WrongTimes + codeQuestion.SuccessTimes > _runTimes)
                    {
                        _runTimes = codeQuestion.WrongTimes + codeQuestion.SuccessTimes;
                    }
                    return _runTimes;
                };
            }
        }
        
        protected override async FSTask<bool> IsViewChanged()
        {
            var changedView = false;
            if (_isRunning)
            {
                changedView =  true;
            }
            return changedView;
        }

        public bool DiyInsertStageInputArea(string code, string funName)
        {
            return false;
        }

        public bool DiyInsertAnswerInputArea(string code, string funName)
        {
            return false;
        }

        public bool DiyInsertAddMonitorInputArea(string code, string funName)
        {
            return _cppNewCodeCommonTerminal.DiyInsertToInputField(code, funName, MonitorInput);
        }

        public void OnClickBtnDownload()
        {
        }
        
        public bool DiyInsertOJInputArea(string code, string funName)
        {
            _cppNewCodeCommonTerminal.DiyInsertOJ(code, funName);
            return true;
        }

        private void OnH5Msg(LitJson.JsonData data)
        {
            string key = data.ReadString("key", "");
            string value = data.ReadString("value", "");
            if (key == "SetIframeDomInfo")
            {
                setIframeDomInfoDelegate?.Invoke(value);
            }
        }

        private void SetIDEFocusCallback()
        {
            var component = this.codeEditor;
            component.onRollOver.Clear();
            component.onRollOver.Add(() =>
            {
                SetIdeFocused(true);
                SetEnableStageInput(true);
            });
            
            component.onFocusIn.Clear();
            component.onFocusIn.Add(() => {
                SetIdeFocused(true);
            });

            component.onFocusOut.Clear();
            component.onFocusOut.Add(() =>
            {
                if (!_commonQuickInput.IsShown) {
                    SetIdeFocused(false);
                    CallIDEJsWithCallBack("EditorBlur", "");
                }
            });
        }
        
        protected virtual bool isRunFoldScratchViewAndTerminal { get => true; }
        

        public void Window_RunCodeClick()
        {
            _commonQuickInput.CloseQuickInputView(false);
            if (_isRunning)
            {
                return;
            }
            if (Time.time - lastClickRunCodeTime < runCodeDelayTime)
            {
                return;
            }

            if (isMobilePause)
            {
                //参照palyer 中的Jenkins，相机调用、打开相机权限、读取相册等操作，iOS会自动触发app切至后台，反馈app已工作在后台
                return;
            }

            lastClickRunCodeTime = Time.time;
            if (this.CodeCommonErrorInfo != null && this.CodeCommonErrorInfo.isClickNextIng)
                return;
            try
            {
                if (isRunFoldScratchViewAndTerminal)
                    this._commonQuickInput.cppNewCodeCommonTerminal.RunFoldScratchViewAndTerminal();
                _courseProxy.LearningProxy.TrackClassCppRunCode(_isHomework);
                RunCode("normal");
            }
            catch (Exception e)
            {
                IL2Log.LogError("Window_RunCodeClick" + e.Message, TAG);
            }
        }

        public void Window_StopRunCodeClick()
        {
            if (Time.time - lastClockStopRunTime < runCodeDelayTime)
                return;
            lastClockStopRunTime = Time.time;

            IL2Log.LogOnline("window.StopRunClick--------");

            IL2Log.Log("<color=#00ff00>[46013] 手动停止运行代码</color>");
            IL2Log.Log($"<color=#22ffff>[46013]【停止运行】当前缓存Builder数量[{_answerParamBuilders.Count}]</color>");
            var builder = QueryCachedCommitAnswerParamBuilder();
            builder?.SetIsRight((int)QuestionAnswerIsRightType.Stop);
            TryCommitCurrentQuestionAnswer(builder, true);
            this._commonQuickInput.CloseQuickInputView(false);
            StopRun(true);
        }

        public void Window_ToggleRunnigStatus(bool isRuning)
        {
            var statusText = isRuning ? "true" : "false";
            CallIDEJsWithCallBack("window.ToggleRunningStatus", statusText);
        }

        public void Window_RunScratchProject()
        {
            try
            {
                IL2Log.LogOnline("window.RunProject", TAG);
                StageView?.Run();
            }
            catch (Exception e)
            {
                IL2Log.LogError("window.RunProject" + e.Message, TAG);
            }
        }

        public void Window_SetVariable(string key, string value)
        {
            try
            {
                StageView?.SetVariableValue(key, value);
                IL2Log.LogOnline("window.SetVariable->" + key + "->" + value, TAG);
            }
            catch (Exception e)
            {
                IL2Log.LogError("Window_SetVariable" + e.Message, TAG);
            }
        }

        public string Window_GetVariable(string key)
        {
            string ret = "";
            try
            {
                ret = StageView?.GetVariableValue(key);
            }
            catch (Exception e)
            {
                IL2Log.LogError("Window_GetVariable" + e.Message, TAG);
            }

            return string.IsNullOrEmpty(ret) ? "" : ret;
        }

        public void Window_ToggleRunningStatus(bool isRunning, Action<string> callback = null)
        {
            IL2Log.LogOnline($"window.ToggleRunningStatus->{isRunning}", TAG);
            var statusText = isRunning ? "true" : "false";
            if (isCCDebugMode)
                IdeBrowser?.EvaluateJavaScript($"window.ToggleDebugingStatus(\"{statusText}\")", callback, false);
            else
                IdeBrowser?.EvaluateJavaScript($"window.ToggleRunningStatus(\"{statusText}\")", callback, false);
        }

        public void Window_MobileScanClick() {
            IL2Log.LogOnline("window.MobileScan", TAG);
            this.MobileScan();
        }

        private void InitBroswer_Mobile(VeryFS.Framework.Runtime.EmbeddedBrowser browser)
        {
            this.SetClientOS();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using FairyGUI;
using DG.Tweening;
using LitJson;
using UnityEngine;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using ScratchIDE.Proxy;
using System.IO.Compression;
using Scripts.Application;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController,ICodeIdeViewController
    {
        // Start-up state kept by this part.
        private CancellationTokenSource _checkTokenSource;
        private CancellationTokenSource _logTaskTokenSource;
        private bool ideIsAlreadyTriger;
        private bool _isOpenFullScreen;
        private bool _isSameDay;
        private string _alertContent;
        private GLoader courseIcon;
        private GObject bgImage;

        private async void BroswerMobile(string path, Dictionary<string, string> args)
        {

            if (path == "window.SetOutputV1")
            {
                path = "window.SetOutput";
            }
            if (path == "window.SetOutput")
            {
                if (args.TryGetValue("param1",out var jsonData))
                {
                    jsonData = Uri.UnescapeDataString(jsonData);
                    if (jsonData.StartsWith("::edu_result")) //返回调用题库的结果
                    {
                        OnResult(jsonData);
                    }
                    else
                    {
                        PrintToTerminal(jsonData, false);
                    }
                    IL2Log.LogOnline("window.SetOutput->" + jsonData,TAG);
                }
            }else if (path == "window.RowLocking")
            {
            } else if (path == "window.EditorFocus")
            {
                IL2Log.LogOnline("window.EditorFocus",TAG);
                isIdeFocus = true;
                Facade.SendNotification("EVT_PYTHON_IDE_FOCUS", null);
                _commonQuickInput?.OnEditorFocus();
                if (isOJInput)
                {
                    _ideWebviewCom.RequestFocus();
                }
                _cppNewCodeCommonTerminal?.OnEditorFocus();
                isOJInput = false;
            }
            else if (path == "window.EditorDisabled")
            {
                isIdeFocus = false;
                if (_commonQuickInput.KeyboardInputAreaType == 0 && _commonQuickInput.IsShown && !_commonQuickInput.showDiyKeyboard)
                {
                    _ideWebviewCom.RequestFocus();
                    //unity 丢失焦点回调JS
                    CallJsCode(_ideBrowser, "IdeFocus", "");
                }
            }else if (path == "window.GetVariable")
            {
                var key = args["param1"].ToString();
                var value = Window_GetVariable(key);
                var funcName = "ScratchRunEnd";
                _ideBrowser?.EvaluateJavaScript(funcName+"(\"" + (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") + "\")", (ret) =>
                {
                }, false);
            }else if (path == "window.SetVariable")
            {
                var key = args["param1"].ToString();
                var value = args["param2"].ToString();
                Window_SetVariable(key, value);
                var funcName = "SetFuncIsReturn";
                _ideBrowser?.EvaluateJavaScript( funcName + "(\"" + path + "\")", (ret) =>
                {
                }, false);
            }else if (path == "window.RunProject")
            {
                Window_RunScratchProject();
            }
            else if (path == "window.OpenQuickInput")
            {
                if (CheckIdeIsReady(true))
                {
                    _commonQuickInput?.WebBtnQuickInputCallBack();
                }
                else
                {
                    _commonQuickInput?.CloseQuickInputView(true);
                }
            }else if (path == "window.ClearConsole")
            {
                IL2Log.LogOnline("window.ClearConsole",TAG);
                ClearConsole();
            }else if (path == "window.ResetOutput")
            {
                IL2Log.LogOnline("window.ResetOutput",TAG);
                ClearConsole();
            }
            else if (path == "window.WaitInput")
            {
                IL2Log.LogOnline("window.WaitInput",TAG);
                if (args.TryGetValue("param1",out var jsonData))
                {
                    var str = jsonData.ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        if (str != "cin")
                        {
                            
                        }
                    }
                    isWaitingInput = true;
                    WaitInput();
                }
            }
            else if (path == "window.SetError")
            {
                if (_cppCodeCommonInfo.hardwareMode != GameDef.HardwareMode.None) return;
                IL2Log.LogOnline("window.SetError",TAG);
                if (args.TryGetValue("param1",out var jsonData))
                {
                    var tempErrorMsg = string.Empty;
                    IsJSEngineError = true;
                    if (_isRunningUIState==false)
                    {
                        IsJSEngineError = false;
                        return;
                    }
                    isOJCompileIng = true;
                    _ideBrowser?.EvaluateJavaScript("window.GetCPPErrorType()", (errorType) =>
                    {
                        IL2Log.LogError(jsonData,TAG);
                        tempErrorMsg += Cpp_ErrorMatchMsgBox.Instance.GetPyErrorText(errorType,jsonData);
                        if (errorType=="Dravilix_Detect_Error")
                        {
                            HardwareFunc_Error_Base errorInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<HardwareFunc_Error_Base>(jsonData);
                            CppCommandErrorInfo.Instance.ResetCppCommandErrorInfo(errorInfo);
                            CppCommandErrorInfo.Instance.CreateCppCommandErrorInfo(errorInfo);
                            CppHomeWorkErrorInfo.Instance.ResetCppCommandOJErrorInfo();
                            CppHomeWorkErrorInfo.Instance.CreateCppCommandOJErrorInfo(errorInfo);
                            _alertContent = PyConfigHttp.ReadFromErrorText(errorType,jsonData,tempErrorMsg);
                        }
                        else
                        {
                            if (IsAIDogFuncError(errorType,jsonData))
                            {
                                _alertContent = Cpp_ErrorMatchMsgBox.Instance.GetPyErrorText(errorType,jsonData);
                                tempErrorMsg=Newtonsoft.Json.JsonConvert.SerializeObject(new KeyValuePair<bool, string>(true, _alertContent));
                            }
                            else
                            {
                                var data = PyConfigHttp.ReadFromErrorText(errorType,jsonData,tempErrorMsg);
                                _alertContent = data.Print();
                            }
                        }
                        tempErrorMsg += _alertContent;
                        CombineErrorToTerminalAndErrorBox(CppCodeMessageType.JSEngineError, tempErrorMsg, true, true);

                    },true);
                }
            }
            else if (path == "window.ListDir")
            {
                IL2Log.LogOnline("window.ListDir",TAG);
                var dirName = args["param1"].ToString();
                ListDir(dirName);
            }
            else if (path == "window.SetGutterWidth")
            {
                IL2Log.LogOnline("window.SetGutterWidth",TAG);
                var width = args["param1"].ToString();
                Facade.SendNotification("EVT_PYTHON_GUTTER_WIDTH", width);
            }else if (path == "window.OnEditorBlur")
            {
                IL2Log.LogOnline("window.OnEditorBlur",TAG);
                isIdeFocus = false;
                _commonQuickInput.OnEditorBlur();
            }else if (path == "window.ShowKeyboardTip")
            {
                _commonQuickInput.ShowKeyboardTip();
            }else if (path == "window.UpdateSnapshot")
            {
                var url = args["param1"].ToString();
                url = Uri.UnescapeDataString(url);
                SetWebH5Snapshot(url);
            } else if (path == "window.AlertContent")
            {
                IL2Log.LogOnline("window.AlertContent",TAG);
                if (args.TryGetValue("param1",out var info))
                {
                CombineErrorToTerminalAndErrorBox(CppCodeMessageType.JSEngineOutput,info,true,false,null,true);
                }
                ExcutePythonFinish();
                CallJsCode("Kill", "",true);
            }else if (path == "window.ExcuteFinish")
            {
                IL2Log.LogOnline("window.ExcuteFinish",TAG);
                _isExecuteFinish = true;
                if (_cppCodeCommonInfo.isSupportH5)
                {
                    if (_webH5ViewCom.visible)
                    {
                        //不进行监听处理，因为webH5不停止，就无法进行录制和触发截图
                    }else
                    {
                        
                        if (!isOJCompileIng)  ExcutePythonFinish();
                    }
                }else
                {
                    
                    if (!isOJCompileIng)  ExcutePythonFinish();
                }
                if (string.IsNullOrEmpty(OssHelper.LastOssURL)) {
                    OssHelper.LastOssURL = _cppCodeCommonInfo.draftUrl;
                }
                  
                    VeryFacade.Instance.SendNotification("EVT_CODE_JS_EXECUTE_FINISH");
                _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, "", true, OssHelper.LastOssURL, (int)(Time.realtimeSinceStartup - LastRunStartTime),
                    string.IsNullOrWhiteSpace(_cppCodeCommonInfo.controlBoardType) ? "none" : _cppCodeCommonInfo.controlBoardType,
                    HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected);
                OssHelper.LastOssURL = "";
                CloseWindowsScratchAndVirtualKeyboard();
            }else if (path == "window.onH5Ready")
            {
                IL2Log.LogOnline("window.onH5Ready",TAG);
                Vector3 newPos=Vector3.zero;
            }
            else if (path == "window.OnCloseDirectly")
            {
                IL2Log.LogOnline("window.OnCloseDirectly",TAG);
                if (_cppCodeCommonInfo.isSupportH5)
                {
                    var isWebH5Kill = false;
                    CallJsCodeCallback("Kill", "", (ret) =>
                    {
                        isWebH5Kill = true;
                    });
                    await FSTask.Delay(200);
                    if (!isWebH5Kill)
                    {
                        isWebH5Kill = true;
                        ExcutePythonFinish();
                        SetWebH5Visiable(false);
                        await SaveAsync(false,"AutoSave",true, "");
                    }
                    
                    var asb = QueryCachedCommitAnswerParamBuilder(true);
                    asb.SetIsRight(1);
                    TryCommitCurrentQuestionAnswer(asb,true,false);
                }
                else
                {
                    ExcutePythonFinish();
                    StopRun(false);
                    await SaveAsync(false,"AutoSave",true, "");
                    var asb = QueryCachedCommitAnswerParamBuilder(true);
                    asb.SetIsRight(1);
                    TryCommitCurrentQuestionAnswer(asb,true,false);
                }
                
            }else if (path=="window.ChapterPassed")
            { 
                IL2Log.LogOnline("window.ChapterPassed",TAG);
                if (_cppCodeCommonInfo.ideType==PythonSoftIdeType.OJ ||
                    _cppCodeCommonInfo.isHomework)
                {
                    if (_cppCodeCommonInfo.isSupportH5)
                    {
                        var isKillRet = false;
                        CallJsCodeCallback("Kill", "", (ret) =>
                        {
                            isKillRet = true;
                        });
                        await FSTask.Delay(200);
                        if (!isKillRet)
                        {
                            isKillRet = true;
                            ExcutePythonFinish();
                            SetWebH5Visiable(false);
                        }

                        await SaveAsync(false,"AutoSave",true, "");
                        
                        var  asb = QueryCachedCommitAnswerParamBuilder(true);
                        asb.SetIsRight(1);
                        TryCommitCurrentQuestionAnswer(asb,true,false);
                    }
                    else
                    {
                        CallJsCode("Kill", "",true);
                        ExcutePythonFinish();
                        await SaveAsync(false,"AutoSave",true, "");
                        var  asb = QueryCachedCommitAnswerParamBuilder(true);
                        asb.SetIsRight(1);
                        TryCommitCurrentQuestionAnswer(asb,true,false);
                    }
                }
                else
                {
                    ExcutePythonFinish();
                    StopRun(false);
                    await ShowPass();
                }
                
            }else if (path=="window.OnClickOrInput")
            {
                IL2Log.LogOnline("window.OnClickOrInput",TAG);
                Facade.SendNotification("EVT_PYTHON_IDE_HAS_INTERACTION");
            }else if (path=="window.JSFileStatus")
            {
                if (args.TryGetValue("param1",out var result))
                {
                    IL2Log.LogOnline($"window.JSFileStatus={result}",TAG);
                    if(result.Contains("1")){
                        _jsFileStatus = true;
                    }
                        // 浏览器js解析Regex异常 寻求后端jsonRegex进行配置
                        else
                    {
                        int maxRetryCount = 5;
                        int index = 0;
                        string jsonResult = "";
                        while (index < maxRetryCount)
                        {
                            try
                            {
                                jsonResult = await _cppCodeCommonInfo.GetJsRegexFromWebJson(_cppCodeCommonInfo.grammarJudgementUrl);
                                JsonData jsJson =  JsonMapper.ToObject(jsonResult);
                                if (jsJson.ContainsKey("noticeDict"))
                                {
                                    if (!string.IsNullOrEmpty(jsonResult))
                                    {
                                        //下载Regexjs成功
                                        _cppCodeCommonInfo.grammarJsonContent = jsonResult;
                                    }
                                    _jsFileStatus = true;
                                    break;
                                }else
                                {
                                    await FSTask.Delay(500);
                                    index++;
                                }
                            }
                            catch (Exception e)
                            {
                                index++;
                                IL2Log.LogError(e.Message,"window.JSFileStatus=");
                            }
                        }
                        if (!_jsFileStatus)
                        {
                            IL2Log.LogError("浏览器-后端解析语法判定文件-均异常-" + jsonResult,TAG);
                            if (!_jsFileStatus)
                            {
                                IL2Log.LogError("浏览器-后端解析语法判定文件-均异常-"+jsonResult,TAG);
                                errorExitMessage = "解析语法判定文件异常，请退出重试";
                                exitClassTokenSource?.Cancel();
                                ExceptionForceExitClass(errorExitMessage);
                            }
                        }
                       
                        WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("js_Regex_Error", _cppCodeCommonInfo.grammarJudgementUrl, 0));
                        IL2Log.LogError("Cpp浏览器版本解析正则失败->进行后端转Json",TAG);
                        
                    } 
                }
            }else if (path=="window.VerifyValue")
            {
                if (args.TryGetValue("param1",out var result))
                {
                    _jsValueContent = result;
                }
                else
                {
                    _jsValueContent = "";
                }
            }else if (path=="window.OnEditorKeyDown") 
            {
                IL2Log.LogOnline("window.OnEditorKeyDown",TAG);
                _commonQuickInput?.OnEditorKeyDown();
            }else if (path== "window.RunCodeClick")
            {
                Window_RunCodeClick();
            }else if (path== "window.ResetClick")
            {
                IL2Log.LogOnline("window.Mobile-ResetClick--------",TAG);
                OnClickReset();
            }else if (path=="window.StopRunClick")
            {
                Window_StopRunCodeClick();
            }else if (path=="window.QuickInputClick")
            {
                
            }else if (path=="window.TrackEvent")
            {
                var key = args["param1"].ToString();
                var value = string.Empty;
                if (args.TryGetValue("param2",out var jsContent))
                {
                    value = jsContent;
                }
                TrackEventFromWeb(key,value);
            }else if (path == "window.NotifyImitation")
            {
                if (args.TryGetValue("param1", out var content))
                {
                    CallJsCode(this.CppNewCodeCommonMission.imitationContentWebBrowser, "window.ReceiveFromCode", content);
                }
            }
            else if (path == "window.OnWebNeedReload")
            {
                //需要使用缓存路径方案，重载浏览器
                CommonWebIdeUtil.Instance.IsIdeWebNullErrorNeedReload = true;
            }
            else if (path == "window.OnWebError")
            {
                if (args.TryGetValue("param1", out var errorLog))
                {
                    //在里面处理错误  判断是要重新加载ide 还是退出浏览器
                    HandleJsWebErrorLog(errorLog);
                }else
                {
                    if (args!=null)
                    {
                        try
                        {
                            foreach (var arg in args) {
                                IL2Log.LogOnlineTag("CppHandleJsWebErrorLog->"+arg.Value);
                            }
                        }
                        catch (Exception e)
                        {
                            IL2Log.LogOnlineTag(e.Message, "CppNewCodeViewControllerwindow.OnWebError"); 
                        }
                    }
                } 
            }else if (path == "window.MobileScan")
            {
                Window_MobileScanClick();
            }

            else if (path == "window.WriteHardwareRegister")
            {
                Debug.LogFormat("hwlog--- WriteHardwareRegister {0}", args.ToJsonString()); 
                try
                { 
                    string[] byteStrList = args["param2"].Split(",");
                    var paramBytes = new byte[byteStrList.Length];
                    for (int i = 0; i < byteStrList.Length; i++)
                    { 
                        paramBytes[i] = Convert.ToByte(byteStrList[i]);
                    }
                    HardwareManager.Instance.WriteHardwareRegister(Convert.ToByte(args["param1"]), paramBytes);
                }
                
                catch (Exception e)
                {
                    Debug.LogWarningFormat("hwlog--- python func WriteHardwareRegister has e {0}", e.StackTrace);
                }
            }
            else
            {
                OnCCDebugNotifyMobile(path, args);
            }
        }

        protected override void ShowResultSuccess()
        {
            if (IsExamPaper())
            {
                return;
            }
            if (_isEditHomework)
                return;
            if (_hasMsgBoxShown)
                return;
            if (msgbox.visible)
                return;

            _hasShownReward = true;
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX"); 
            Facade.SendNotification("EVT_POPUP_MSGBOX_OPEN");
            msgbox.visible = true;
            btnHasClicked = false;
            msgboxMode.SetSelectedIndex(8);
            AudioModule.PlaySound("audio/sb3Pass.mp3");

            LoadDravilixChenggong();
            msgbox.GetChild("prompt").asTextField.text = "恭喜完成挑战\n太棒啦，继续向前闯关吧！";

            Countdown(false);
        }
        // 底板消失，恭喜完成挑战转圈圈进度条
        protected override async FSTask Countdown(bool isHomework=false)
        {
            var msgbox = this.msgbox.GetChild("msgbox").asCom;
            var loading = msgbox.GetChild("progress").asTextField;
            var percent = msgbox.GetChild("percent").asTextField;
            var sound= msgbox.GetChild("sound").asTextField;
            var second = 2.5f;
            for (var i = second; i > 0; i -= 0.1f)
            {
                loading.text = (i*10/second).ToFloat()+ "s";
                var value=((i*10/second)*100/10).ToInt();
                percent.text = value.ToString();
                if (i<=4)
                {
                    sound.text = "";
                }
                await FSTask.Delay(100);
            }

            OnClickCorrect(null);
        }

        protected override async void ShowSubmitSuccess()
        {
            if (_hasMsgBoxShown)
                return;

            _hasShownReward = true;
            Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
            Facade.SendNotification("EVT_POPUP_MSGBOX_OPEN");
            msgbox.visible = true;
            btnHasClicked = false;
            AudioModule.PlaySound("audio/sb3Pass.mp3");
            LoadDravilixChenggong();
            if (_isEditHomework)
            {
                LoadCaidai();
                UniversalEventTrack.TrackMyWorkSubmitHomeworkSuccess(_appProxy.editHomeworkContext?.homeworkInfo);
                msgboxMode.SetSelectedIndex(10);
                MiddleBtnCallback = () =>
                {
                    msgbox.visible = false;
                    DestroySpine();
                    FinishQuestion(FinishType.FinishType_Pass);
                };
            }
            else
            {
                msgboxMode.SetSelectedIndex(8);
                msgbox.GetChild("prompt").asTextField.text = "恭喜完成挑战\n恭喜你，又完成了一个新的作品！";
                Countdown(true);
            }
        }

        protected override void ShowSubmitRemarked()
        {
            EnsureSetSubmitBtnSaving(false);
            JsonData param = new JsonData();
            param["buttonType"] = "submit";
            _appProxy.TrackSensorsEvent("u3d_class_homework_submit_repeatedPopup_click", param);
            //已经批改了 直接提交
            OnSubmit(true);
        }

        protected override void InitMsgBox(GComponent com)
        {
            msgbox = com.GetChild("msgbox").asCom;
            msgboxMode = msgbox.GetController("mode");
            msgbox.visible = false;

            caidaiLoader = msgbox.GetChild("caidai").asLoader3D;
            dravilixLoader = msgbox.GetChild("dravilix").asLoader3D;

            btnRight = msgbox.GetChild("btnRight").asButton;
            btnRight.onClick.Set(() =>
            {
                if (btnHasClicked)
                    return;

                btnHasClicked = true;
                RightBtnCallback?.Invoke();
            });

            btnLeft = msgbox.GetChild("btnLeft").asButton;
            btnLeft.onClick.Set(() =>
            {
                if (btnHasClicked)
                    return;

                btnHasClicked = true;
                LeftBtnCallback?.Invoke();
                msgbox.visible = false;
                DestroySpine();
            });

            btnMiddle = msgbox.GetChild("btnMiddle").asButton;
            btnMiddle.onClick.Set(() =>
            {
                if (btnHasClicked)
                    return;

                btnHasClicked = true;
                MiddleBtnCallback?.Invoke();
            });

            GButton btnClose = msgbox.GetChild("btnClose").asButton;
            btnClose.onClick.Set(() =>
            {
                msgbox.visible = false;
            });
        }
        public void SimpleCopyImage(GImage source, GImage target)
        {
            target.size = source.size;
            target.xy = source.xy;
            target.position = source.position;
            target.AddRelation(source.parent, RelationType.Width);
            target.AddRelation(source.parent, RelationType.Height);
            target.AddRelation(source.parent, RelationType.Size);
            target.pivot = source.pivot;
            target.pivotAsAnchor = source.pivotAsAnchor;
            source.parent.AddChildAt(target, source.parent.GetChildIndex(source) + 1);
        }

        public override void OnCreate()
        {
            UIUtil.isNewCppIDE = true;
            CommonWebIdeUtil.LastServerPath = CppNewConstDefine.WebCodeType;
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            _rootView = ((Window)(ViewComponent as PopupWindow)).contentPane;
            _classViewCom = _rootView.GetChild("classView").asCom;
            taskArea = _rootView.GetChild("Task-Area") as GComponent;
            taskTitleBar = taskArea.GetChild("Task-TitleBar") as GComponent;
            taskMissionWebView = taskArea.GetChild("Task-MissionWebView") as GComponent;
            taskImitationWebView = taskArea.GetChild("Task-ImitationView") as GComponent;
            taskScratch = taskArea.GetChild("Task-Scratch") as GComponent;
            scratchFoldBtn = taskScratch.GetChild("fold").asButton;

            tipsBtn = taskTitleBar.GetChild("TipsBtn").asButton;
            tipsBtn.onClick.Add(OnBtnTipsClick);

            gContentCom = taskScratch.GetChild("ScratchContent").asCom;
            diffculty = taskTitleBar.GetChild("difficulty").asCom;
            if (diffculty != null)
                courseTitleTxt = diffculty.GetChild("title").asTextField;

            var taskTitleBarPlatform = taskTitleBar.GetController("platform");
            var taskAreaPlatform = taskArea.GetController("platform");
            taskTitleBarPlatform.selectedIndex = 0; // PC
            taskAreaPlatform.selectedIndex = 0; // PC

            codeArea = _rootView.GetChild("Code-Area") as GComponent;
            codeEditor = codeArea.GetChild("CodeEditor") as GComponent;
            codeTerminal = codeArea.GetChild("CodeTerminal") as GComponent;
            codeTitleBar = codeArea.GetChild("CodeTitleBar") as GComponent;

            _btnMenu = codeTitleBar.GetChild("SelectLevelBtn").asButton;
            _btnMenu.onClick.Add(async () =>
            {
                if (Time.time - lastOjClickTime > clickInternal)
                {
                    lastOjClickTime = Time.time;
                    ShowSceneMenuAsync();
                }
            });

            var codeAreaPlatform = codeArea.GetController("platform");
            var editorTheme = codeEditor.GetController("theme");
            editorTheme.selectedIndex = 0; //默认色值
            codeAreaPlatform.selectedIndex = 0; //PC

            headBarBtn = codeTerminal.GetChild("headBar") as GButton;

            codeEditor.GetController("platform").SetSelectedPage("pc");
            _ideWebviewCom = (codeEditor.GetChild("contentbgPC").asImage);
            _ideViewComSource = (codeEditor.GetChild("contentbgPC").asImage);
            if (GlobalDefine.isRemoveLoading)
            {
                if (CommonWebIdeUtil.newCppBroswerImg != null)
                {
                    _ideWebviewCom.visible = false;
                    SimpleCopyImage(_ideWebviewCom, CommonWebIdeUtil.newCppBroswerImg);
                    CommonWebIdeUtil.newCppBroswerImg.visible = true;
                    _ideWebviewCom = CommonWebIdeUtil.newCppBroswerImg;
                }
            }
            else
            {
                if (CommonWebIdeUtil.newCppBroswerImg != null)
                {
                    CommonWebIdeUtil.newCppBroswerImg.visible = false;
                    SimpleCopyImage(_ideWebviewCom, CommonWebIdeUtil.newCppBroswerImg);
                }
            }

            var comp = codeEditor.GetChild("body_bg");
            if (comp != null)
            {
                GGraph background = comp as GGraph;
                if (background != null)
                {
                    background.color = new Color(252, 252, 252);
                }
            }

            _webH5ViewCom_View = _rootView.GetChild("web_view").asCom;
            _webH5ViewCom_View.GetController("platform").SetSelectedPage("pc");
            _webH5ViewCom = _webH5ViewCom_View.GetChild("webH5_PC").asImage;
            webH5DefaultWidth = (int) _webH5ViewCom.width;
            webH5DefaultHeight = (int) _webH5ViewCom.height;
            _webH5ViewCom.visible = false;
            _webH5ViewCom_View.visible = true;

            ideCreateWebScaleWidth = _ideWebviewCom.width * GRoot.contentScaleFactor;

            _commonQuickInput = CppNewCodeCommonQuickInput.NewQuickInput(this, _rootView, _ideWebviewCom,_codeCommonMediator);

            InitMsgBox(_rootView);
            InitFinishShareButton(_rootView);
            InitLiveCourse();
            OnCreateCCDebug(_rootView);
        }

        public override async void OnRegister(object[] args)
        {
            VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification(CppNewProxy.CppNewBeforeAppStart);
            await _proxy.IsLoadMethodsFinishAsyncCancel();
            IL2Log.LogOnline("【IDE】OnRegister 函数GetJsRegexFromWeb() start",TAG);

            _cppCodeCommonInfo.showLoading(true,"ide_new");
            _cppCodeCommonInfo.overLuaSerialize();
            _cppCodeCommonInfo.GetJsBuiltIns();
            _cppCodeCommonInfo.GetJsRegexFromWeb();
            _cppCodeCommonInfo.GetCommonStr();
            _cppCodeCommonInfo.GetCommonInt();
            IL2Log.LogOnline("【IDE】OnRegister 函数OverLuaSerialize end",TAG);

            string selecterType = _appProxy.SelectedUserTypeString;

            //C++IDE使用的配置文件
            _cppCodeCommonInfo.grammarJudgementUrl = CppCodeDefine.GetCppGrammarJudgementUrl(_cppCodeCommonInfo.info.Version) + CppCodeDefine.GetCppFileName(selecterType);
            IL2Log.LogOnline(_cppCodeCommonInfo.grammarJudgementUrl,TAG);
            bool connectWebSocket = false;
            CppCodeType demandType = _cppCodeCommonInfo.judgeDemandInformation.getDemandType();
            if (demandType == CppCodeType.MQTT)
            {
                GetMqttConnectData(demandType);
                connectWebSocket = !CppMqttBlockInformation.CheckMqttBlock(_cppCodeCommonInfo) &&
                                   ProxyManager.CommDataProxy.IsCurrentCancerCourse();
            }

            if (demandType == CppCodeType.SOCKET)
            {
                connectWebSocket = !CppMqttBlockInformation.CheckSocketBlock(_cppCodeCommonInfo) &&
                                   ProxyManager.CommDataProxy.IsCurrentCancerCourse();
            }



            _codeCommonMediator = args[0] as CodeCommonMediator;

            CommonWebIdeUtil.EventJsInitStart(CppNewConstDefine.WebCpp);
            _codeCommonMediator?.OnRegister();
            _cppNewCodeCommonTerminal = _codeCommonMediator as CppNewCodeCommonTerminal;
            _courseProxy = VeryFacade.Instance.RetrieveProxy<CourseProxy>();
            _cppCodeCommonInfo.CourseProxy = _courseProxy;
            
            _cppNewCodeCommonIDEData = new CppNewCodeCommonIDEData(this);
            _cppNewCodeCommonIDEWebApply = new CppNewCodeCommonIDEWebApply(this);
            CodeCommonMission = new CppNewCodeCommonMission(this, _rootView);
            _cppNewCodeCommonWebControl = (CppNewCodeCommonWebControl) new CppNewCodeCommonWebControl(this).SetBaseDemand(demandType, connectWebSocket);
            _cppNewCodeCommonHomeWork = new CppNewCodeCommonHomeWork(this);
            _cppNewCodeCommonScratch = new CppNewCodeCommonScratch(this);
            CppNewCodeCommonCCDebugData.GetInstance().Init(this, _rootView);

            _commonQuickInput = CppNewCodeCommonQuickInput.NewQuickInput(this,_rootView,_ideWebviewCom,_codeCommonMediator);

            _commonQuickInput.OnAppStateChange(_appProxy.Status);
            some_fuzhuyunyingController = valueaxsizefuzhuyingwenzi.GetController("fuzhuyunying");
            SelfLens = codeEditor.GetChild("SelfLens").asImage;
            string newCppDraftCodeUrl = _cppCodeCommonInfo.draftUrl;
            _isHomework = _cppCodeCommonInfo.isHomework;
            _isSameDay = _cppCodeCommonInfo.isSameDay;
            if (_cppCodeCommonInfo.editType == PythonEditType.OJ_FirstLoad && !string.IsNullOrEmpty(newCppDraftCodeUrl))
            {
                _cppCodeCommonInfo.editType = PythonEditType.OJ_TaskFirstLoad;
            }

            Logger.infoUploader.Track("u3d_debug_init", "gotoUnity", DateTime.Now.ToString("'Date:'yyyy-MM-dd-HH-mm-ss-fff"));
            ReadCppStringFile("unity");
            _logTaskTokenSource = new CancellationTokenSource();

            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_debug_unitylog_start", _cppCodeCommonInfo.overMqttData.GetTestItemStatic(0).mqttServerCode, 0, true));

            _appProxy.CommandForward(ScratchProxy.PreloadScratchIDE, false, true);
            _appProxy.TrackSensorsEvent("u3d_class_editor_render_start", new JsonData());
            _checkTokenSource = new CancellationTokenSource();

            if (_cppCodeCommonInfo.isHomework && !NetworkModule.HasNetwork())
            {
                IL2Log.LogOnline("【IDE】 网络异常",TAG);

                var ret = await UIModule.MsgBox("提示", "网络异常，请检查网络", MsgBoxType.OnlyOk,
                    "cppNotHasScratchError");
                _appProxy.CommandForward(_codeCommonMediator.FinalExitClass);
                //如果作业还没进track，就重新进入Track，特定情况IDE加载失败才会走这个流程
                if (!_appProxy.homeworkIsResumeFromUnity)
                {
                    _courseProxy.CourseInfo.TryBeforeTrackClassEnd(out var isTrack);
                    if (isTrack)
                    {
                        _appProxy.Status = AppStatus.InClass;
                        var track = _appProxy.editHomeworkContext.submitTryCount == 1 ? "print" : "single_ques";
                        _courseProxy.LearningProxy.TrackClassEnter(track);
                    }
                }

                _appProxy.RefreshCurrentPage();
                //透穿到题库
                ideIsAlreadyTriger = false;
                Facade.SendNotification("IDE_QUIT_FROM_ERR");
                return;
            }

            _isOpenFullScreen = false;
            _checkBGImageState = CheckBGImageState.Checking;
            bgImage.asImage.visible = true;
            switch (_courseProxy?.SelectCourse?.HardwareCode(_cppCodeCommonInfo.info.PlatformType))
            {
                case Const.HardwareType.dog111:
                case Const.HardwareType.dog102:
                    //以下二个值仅在狗编程中用到
                    _cppCodeCommonInfo.IdeHardwareIsAvailable = ProxyManager.AppProxy.IsHardwareAvailable();
                    this._cppCodeCommonInfo.IdeIsActiveHardware = ProxyManager.AppProxy.IsActive();
                    break;
            }

            _cppCodeCommonInfo.RetriveIdeViewController(this);

            if (_isHomework)
            {
                _appProxy.homeworkIsResumeFromUnity = false;
            }
			//加载和检查语法判定文件是否合法
            if (_cppCodeCommonInfo.info.ManageDebug && _jsValueContent == null)
            {
                IL2Log.LogOnline("IDS----判定文件-判定文件-判定文件-判定文件-判定文件-判定文件-判定文件-判定文件-判定文件-",TAG);
                _ideBrowser?.EvaluateJavaScript("window.VerifyValue()", (verifyRet) =>
                {
                    IL2Log.LogOnline("window.VerifyValue()" + verifyRet,TAG);
                },true);
                await ConditionCheck(()=>_jsValueContent != null,5);
            }

            //加载和检查语法判定文件是否合法
            IL2Log.LogOnline("IDS----语法判定文件-语法判定文件-语法判定文件-语法判定文件-语法判定文件-语法判定文件-语法判定文件-",TAG);
            _ideBrowser?.EvaluateJavaScript("window.CheckIsReady()", (verifyRet) =>
            {
                IL2Log.LogOnline("window.CheckIsReady()" + verifyRet,TAG);
                IsLoadMethodsFinish = true;
            },true);
            await ConditionCheck(()=>IsLoadMethodsFinish,5);
            IL2Log.LogOnline("window.CheckIsReady()依赖异步接口结束",TAG);

            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.courseICON))
            {
                courseIcon.url = _cppCodeCommonInfo.courseICON;
            }

            if (_appProxy.Status == AppStatus.InIDE)
            {
                this._debug.UnityDebug(_cppCodeCommonInfo.chapterName);
                this._debug.TryAddPythonDebug(_cppCodeCommonInfo.cppCodeCommonCourseInfo.SetCppNewCommonInfo(_cppCodeCommonInfo), _cppCodeCommonInfo.info.Version);
                SetTemplate(_cppCodeCommonInfo.QueryTemplateText());
            }
            else if(_appProxy.Status == AppStatus.InClass)
            {
                IL2Log.LogOnline($"ReallyAddPythonDebug: CheckCoursePhase 2 error {_appProxy.Status == AppStatus.InIDE}|{_appProxy.Status == AppStatus.InClass}",TAG);
            }

            if (_isEditHomework)
                LoadCaidai();

            HeadBarSetpotState();

#if UNITY_EDITOR
            Debug.LogError("LogCodeTemplate==="+ _cppCodeCommonInfo.QueryTemplateText());
#endif

            //添加js加载失败检查判定 -- 5 秒未ready 就认为失败崩溃
            {
                IL2Log.LogOnline("【IDE】 崩溃检查判定打开！！",TAG);
                CheckEditIsReady(_checkTokenSource.Token).Forget();
            }

            OssHelper.Oss_Test();

            // 系统摄像头管理
            if (_cppCodeCommonInfo.outlineTipVideoItemView.videoType == CppOutlineTipVideoItemView.VideoType.Camera)
            {
                AndroidCameraManager.Instance.StartCameraPreview((int)_cppCodeCommonInfo.outlineTipVideoItemView.Width, (int)_cppCodeCommonInfo.outlineTipVideoItemView.Height);
            }
            else if (_cppCodeCommonInfo.outlineTipVideoItemView.videoType == CppOutlineTipVideoItemView.VideoType.CameraView)
            {
                _cppCodeCommonInfo.outlineTipVideoItemView.texture = AndroidCameraManager.Instance.StartCameraPreview((int)_cppCodeCommonInfo.outlineTipVideoItemView.Width, (int)_cppCodeCommonInfo.outlineTipVideoItemView.Height);
                AndroidCameraManager.Instance.StartCapture();
            }
            else
            {
                AndroidCameraManager.Instance.StopCaptureFrame();
            }

            IL2Log.LogOnline("IDE OnCreate函数结束 当前路径："+CommonWebIdeUtil.LastServerPath,TAG);

            _classViewCom.visible = false;
            VeryFacade.Instance.SendNotification(ConstDefine.NotificationOnUIChange);
            await TimerModule.DelaySecond(0.5f);
            ScratchExternalManager.Instance.SetBodyDebug((int)taskArea.width, (int)taskTitleBar.height*2);
            ScratchExternalManager.Instance.SetGutterWidth(60);
            _classViewCom.visible = true;

            var AIDogProxy = ProxyManager.AIDogProxy;

            _cppCodeCommonInfo.showLoading(false,"ide_new");
            VeryFacade.Instance.SendNotification(EventConsts.UNSHOWHETAOCHENGGONG);

            _cppCodeCommonInfo.RecordJointDebuggingUpload();
            // 代码编辑进入成功日志上传
            CmdTrackLogger.Track(ConstSensorsEvent.classrotom_py_screenLoad_h);
            
            ConnectAIDogHardware();

            ResetSocketView();
        }

        private void SetIdeLocalInput()
        {
            var bodyBg = codeEditor.GetChild("body_bg");
            IdeBrowser?.InitGUIPointObject(bodyBg);
            IdeBrowser?.SwitchLocalInput(true, "body_bg");
        }

        public override List<GObject> GetLockViewClickObjects()
        {
            if (UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return new List<GObject> { _btnBack, _btnMenu };
            }
            return new List<GObject> { _btnMenu };
        }
        #region 条件检查运行

        private async FSTask<bool> ConditionCheck(Func<bool> condition,float time=1,Action callBack=null,string funcName="")
        {
            IL2Log.LogOnline($"CheckCurrentStatus IL GAME:{funcName} time={time}", TAG);
            var index = 0;
            while (!condition.Invoke())
            {
                if (index >= time)
                {
                    callBack?.Invoke();
                    return false;
                }
                await FSTask.Delay(1000);
                index++;
            }
            IL2Log.LogOnline($"oper finash IL GAME:{funcName}",TAG);
            return true;
        }
        #endregion

        #region 获取日志
        /// <summary>
        /// 错误反馈需要统计课程
        /// </summary>
        private void PrintCourseInfo()
        {
            var result = string.Empty;
            if (_courseProxy!=null)
            {
                if (_courseProxy.LearningProxy!=null)
                {
                    if (_courseProxy.LearningProxy.ChapterData!=null)
                    {
                        result += "^课包:" + _courseProxy.LearningProxy.ChapterData.name;
                    }
                }

                if (_courseProxy!=null && _courseProxy.Player!=null)
                {
                    if (_courseProxy.Player.Course!=null)
                    {
                        if (_courseProxy.Player.Course.CurrentNode!=null)
                        {
                            result += "^关卡名称:"+_courseProxy.Player.Course.CurrentNode.nodeName;
                        }
                    }
                }
                if (_courseProxy!=null&&_courseProxy.CurQuestion!=null)
                {
                    result+="^QuestionID:"+_courseProxy.CurQuestion.id.ToString();
                }
                _cppCodeCommonInfo.cureentNodeInfo=result;
                IL2Log.LogOnline("IDENODE:"+ result,TAG);
            }
        }
        #endregion

        private async void ExceptionForceExitClass(string exceptionMsg)
        {
            SetBrowserShowAlpha(false);
            if (_appProxy.Status != AppStatus.InIDE)
            {
                Facade.SendNotification("IDE_QUIT_FROM_ERR");
                Debug.LogError("onregister IDE退出 完成 -- 非IDE状态，不弹提示框");
                return;
            }
            var ret = await UIModule.MsgBox("提示",exceptionMsg,MsgBoxType.OnlyOk,"ideLoadErr");
            if (ret==0)
            {
                Facade.SendNotification("IDE_QUIT_FROM_ERR");
                Debug.LogError(" ExceptionForceExitClass IDE退出 完成 ");
                return;
            }
        }
        protected override async void OnIDEReady()
        {
            bool camera = this._cppCodeCommonInfo.needExpressionRecognition || this._cppCodeCommonInfo.needFaceInput;
            bool mic = this._cppCodeCommonInfo.needMicrophone;
            
            SetMobileBrowserVisiable(false);
            await AIDogProxy.Instance.CheckAuthorization(camera, mic);
            SetMobileBrowserVisiable(true);
        }
    }
}

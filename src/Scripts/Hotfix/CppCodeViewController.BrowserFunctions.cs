using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BestHTTP;
using DG.Tweening;
using FairyGUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.Networking;
using ZenFulcrum.EmbeddedBrowser;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Application = UnityEngine.Application;
using CourseProxy = Scripts.Hotfix.Proxies.CourseProxy;

namespace Scripts.Hotfix
{

    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        protected override void OnClickBack()
        {
            if (!CheckIdeIsReady())
            {
                return;
            }

            base.OnClickBack();
        }

        public void SetCodeViewFocus()
        {
            if (_codeView != null)
            {
                _codeView.RequestFocus();
            }
        }

        public void SetEnableStageInput()
        {
            if (_ideBrowser == null)
                return;

            var browser = (_ideBrowser as PCEmbeddedBrowser).NativeBrowser;
            var go      = browser.gameObject;
            var comp    = go.GetComponent<PointerFairyGUI>();
            StageView?.SetFocus(!isWaitingInput && _isRunning && !isIdeFocus);
        }

        protected override void OnFreeClickBack()
        {
            if (!CheckIdeIsReady())
            {
                return;
            }

            base.OnFreeClickBack();
        }

        private void LargeStageResize()
        {
            isLargeStage = true;
            UpdateStageTurtleTerminalViewSize(false);
        }

        private void OnClickStageResize()
        {
            isLargeStage = !isLargeStage;
            _commonQuickInput.CloseQuickInputView(true);
        }

        private void ResetTurtleScale()
        {
        }

        private void OnClickTurtleResize()
        {
            isLargeTurtle = !isLargeTurtle;
            _commonQuickInput.CloseQuickInputView(true);
        }

        private void OnClickMask()
        {
            _mask.visible = false;
            Facade.SendNotificationImmediately("EVT_HIDE_PROMPT_VIEW");
        }

        private void InitExamButton()
        {
            _examPaperController = _rootView.GetController("is_exam");
            _examPaperController.SetSelectedIndex(0);
            _btnExamComplete    =  _titleBar.GetChild("btn_complete").asButton;
            _btnExamComplete.onClick.Set(ConfirmComplete);
            if (IsExamPaper())
            {
                _examPaperController.SetSelectedIndex(_appProxy.isExamAnalyzeMode ? 2 : 1);
            }
        }

        async void ConfirmComplete()
        {
            VeryFS.Framework.App.Log.Info($"[ExamPaper] python ConfirmComplete");
            _appProxy.ExamLearningProxy.TrackCompleteExamEvent();
            
            var ret = await UIModule.MsgBox("", "确认完成当前题目吗？",
                MsgBoxType.OkCancel);
            if (ret == 1)
            {
                await UIUtil.BeginCaptureWebView("PopupExamPaperFinish.Exam", true, true);
                await Facade.ShowWindowAsync("PopupExamPaperFinish.Exam", new object[]{true});
                UIUtil.EndCaptureWebView();
                OnClickBtnComplete();
            }
        }

        protected override void InitClassView()
        {
        }

        private void PythonSoftInitClassView()
        {
            try
            {
                Debug.Log("[IMDebug] Non-mobile platform, using base.InitClassView()");
                base.InitClassView();
                var tipsView = _classViewController.PromptTipsView;
                tipsView.TipsList.visible = true;
                tipsView.UpdateTipsPosY("cpp");
                var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                var question    = courseProxy.CurQuestion?.template as CodeQuestionTemplate;
                var promptData  = _appProxy.PromptDatas;
                if (promptData != null)
                {
                    promptData.StayTimeFunc = () =>
                    {
                        return Time.realtimeSinceStartup - (question?.EnterTime ?? 0);
                    };
                    promptData.WrongTimesFunc = () =>
                    {
                        return question?.WrongTimes ?? 0;
                    };
                    promptData.ClickStartTimesFunc = () =>
                    {
                        if (question != null &&
                            (question.WrongTimes + question.SuccessTimes > _runTimes))
                        {
                            _runTimes = question.WrongTimes + question.SuccessTimes;
                        }

                        return _runTimes;
                    };
                }
                Facade.SendNotification("EVT_PYTHON_SOFT_CLASSVIEW_INITED");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("python soft initClassView e {0} with stack {1}",e.Message,e.StackTrace);
            }
            
        }

        protected override void InitIde(object[] args)
        {
            _lastExitAction = ScratchExitAction.BackFromQuestion;

            if (_isEditHomework)
            {
                _lastExitAction = ScratchExitAction.BackFromViewHomework;
            }
            else if (_cppCodeCommonInfo.isFreeCreation)
            {
                _lastExitAction = ScratchExitAction.BackFromFreeCreation;
            }
        }

        protected override void InitTaskTargetPopup()
        {
            //Python软件的任务目标内容弹窗暂时不展示
        }

        public async void OnPromptWindowsShown(WindowPrompt window, bool visible)
        {
            _mask.visible = visible;
            if (visible)
            {
                window.WindowView.visible = false;
                await UIUtil.BeginCaptureWebView(window, true, true);
                window.WindowView.visible = true;
            }
            else
            {
                UIUtil.EndCaptureWebView(window);
            }
        }

        protected override async void ShowSceneMenuAsync()
        {
            if (!CheckIdeIsReady())
                return;

            //直播课中 学生禁止点击 出知识点 看下一关
            if (_appProxy.isInLiveCourse && _appProxy.isStudent)
            {
                Facade.ShowHint("直播课中无法选关");
                return;
            }

            if (_closing)
                return;
            if (parentGuide != null && parentGuide.visible)
                return;
            Facade.SendNotification("CLOSE_IM_VIEW");
            _courseProxy.LearningProxy.TrackClassNodeListShowProperties();
            _courseProxy.LearningProxy.TrackClassNodeListClickEvent();

            StopRun();

            var sceneId = await Facade.ShowWindowAsync("PopupScratchJumpScene.Main");
            if (sceneId > 0)
            {
                Jump2Scene(sceneId);
            }
        }

        private async void Jump2Scene(int sceneId)
        {
            _courseProxy.LearningProxy.offlineClassData.OnJump2Scene(sceneId);
            _nextSceneId = sceneId;
            await QuitIDE(ScratchExitAction.BackFromQuestion,false,false);
        }

        private void OnClickResize()
        {
        }

        public async void OnClickReset()
        {
            if (!CheckIdeIsReady())
                return;

            StopRun();
            var content = _isEditHomework ? "确定要重做吗？" :
                _cppCodeCommonInfo.isFreeCreation ? "要恢复到最近保存的代码吗？" : "要恢复到预置代码吗？";
            var ret = await UIModule.MsgBox("提示", content,
                MsgBoxType.OkCancel);
            if (ret == 1)
            {
                if (_courseProxy.IsInShareNode())
                {
                    if (!string.IsNullOrEmpty(_cppCodeCommonInfo.draftUrl))
                    {
                        _cppCodeCommonInfo.projectExtendJson = "";
                        if (!string.IsNullOrEmpty(_cppCodeCommonInfo.originProjectExtendJson)) _cppCodeCommonInfo.projectExtendJson = _cppCodeCommonInfo.originProjectExtendJson;
                        SetEditableData();
                        ResetProjectByUrl(_cppCodeCommonInfo.draftUrl);
                    }
                    else
                    {
                        ResetProject();
                    }
                }
                else
                {
                    ResetProject();
                }
                
            }
        }
        public async void ResetProjectByUrl(string projectUrl,bool isByLive = false,bool isReset = false,bool resetDefaultCode = false)
        {
            //兼容旧版，编辑器类型不一致通知直播课打印日志
            if (projectUrl.EndsWith(CppConstDefine.CodeSuffix)
                && (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt))
            {
                Facade.SendNotification("EVT_LIVE_COURSE_START_PREVIEW_STATUS",false);
                return;
            }

            if (projectUrl.EndsWith(".zip")
                && !(_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt))
            {
                Facade.SendNotification("EVT_LIVE_COURSE_START_PREVIEW_STATUS",false);
                return;
            }
            
            StopRun();

            UIModule.ShowModalWait();
            
            CourseProxy.Start_SW();
            ClearConsole();
            var projectData = await GetDataFromServer(projectUrl,null,true);
            if(projectData == null)
            {
                CourseProxy.Stop_SW();
                UIModule.CloseModalWait();
                if (isByLive)
                {
                    Facade.SendNotification(isReset ? 
                        "EVT_LIVE_COURSE_STOP_PREVIEW_FINISH" : 
                        "EVT_LIVE_COURSE_START_PREVIEW_FINISH");
                }
                return;
            }
	        if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                openCodePages.Clear();
                nameAndCodeDic.Clear();
                curOpenFileName = null;
                var ret = await UnzipFileToDir(projectData,projectUrl);

                if (ret == true)
                {
                    PythonSoftUtil.CopyDirectory(this.ProjectPath + skulptZipName, this.ProjectPath + workspace);
                }

                await OpenFile(ProjectPath + workspace + "/" + _cppCodeCommonInfo.defaultOpenFile);
                Facade.SendNotification("EVT_PYTHON_SOFT_UPDATE_DIR", ProjectPath+workspace);
            }
            else
            {
                var downloadCode = global::IL2CppUtility.GetEncodingBOMStr(projectData);
                if (resetDefaultCode) defaultCodeFromServer = downloadCode;
                await SetEditorString(downloadCode);
            }
	        await FSTask.Delay(100);
            CourseProxy.Stop_SW();
            UIModule.CloseModalWait();
            if (isByLive)
            {
                Facade.SendNotification(isReset ? 
                    "EVT_LIVE_COURSE_STOP_PREVIEW_FINISH" : 
                    "EVT_LIVE_COURSE_START_PREVIEW_FINISH");
            }
        }


        private async void ResetProject(bool isByLive = false)
        {
            CourseProxy.Start_SW();
            ClearConsole();
            _cppCodeCommonInfo.projectExtendJson = "";
            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.originProjectExtendJson)) _cppCodeCommonInfo.projectExtendJson = _cppCodeCommonInfo.originProjectExtendJson;
            SetEditableData();
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                openCodePages.Clear();
                nameAndCodeDic.Clear();
                curOpenFileName = null;
                PythonSoftUtil.CopyDirectory(this.ProjectPath + defaultskulptZipName, this.ProjectPath + workspace);
                await OpenFile(ProjectPath + workspace + "/" + _cppCodeCommonInfo.defaultOpenFile);
                Facade.SendNotification("EVT_PYTHON_SOFT_UPDATE_DIR", ProjectPath+workspace);
            }
            else
            {
                var isReset = false;
                string resetCode = null;
                //浏览助手课程和开发工具课程可能存在项目重置地址，需要重置项目内容
                if (!string.IsNullOrEmpty(_cppCodeCommonInfo.projectUrl))
                {
                    GetContentFromServer(_cppCodeCommonInfo.projectUrl, content =>
                    {
                        if (!isReset)
                        {
                            resetCode = global::IL2CppUtility.GetEncodingBOMStr(content);
                            isReset = true;
                        }
                    });
                    await TimeOutCheck(() => isReset, 30f, 10);
                    await SetEditorString(isReset ? resetCode : defaultCodeFromServer);
                }
                else
                {
                    await SetEditorString(defaultCodeFromServer);
                }
            }

            await FSTask.Delay(100);
            CourseProxy.Stop_SW();
            if (isByLive)
            {
                Facade.SendNotification("EVT_LIVE_COURSE_STOP_PREVIEW_FINISH");
            }
        }

        private void HandleEvtUpdateSoftTheme(bool isDark = false)
        {
            var curTheme = isDark ? "dark" : "light";
            IdeBrowser?.EvaluateJavaScript($"SetEditorTheme(\"{curTheme}\")", data => { }, true);
            _stageView.GetController("theme").SetSelectedPage(curTheme);
            _codeView.GetController("theme").SetSelectedPage(curTheme);
            _terminalView.GetController("theme").SetSelectedPage(curTheme);
            _missionView.GetController("theme").SetSelectedPage(curTheme);
            stageAndTernimal.GetChild("stage").asCom.GetController("theme").SetSelectedPage(curTheme);
            _commonQuickInput.SetTheme(curTheme);
            CodeCommonMission.SwitchTargetWebTheme(curTheme);
        }

        public void SetEditorByOpenName()
        {
            if (string.IsNullOrEmpty(curOpenFileName))
                return;

            var code = GetCodeFromMemByFileName(curOpenFileName);
            SetEditorString(code);
        }

        public void CheckCurOpenFile()
        {
            if (!openCodePages.Contains(curOpenFileName))
            {
                if (openCodePages.Count > 0)
                {
                    curOpenFileName = openCodePages[0];
                }
                else
                {
                    curOpenFileName = "";
                }
            }
            _codeView.GetController("noCodeFile").selectedIndex = string.IsNullOrEmpty(curOpenFileName) ? 1 : 0;
            groupBtns.visible = !string.IsNullOrEmpty(curOpenFileName);
            if (string.IsNullOrEmpty(curOpenFileName))
            {
                SetEditorString("");
                SetIdeFocused(false);
                _commonQuickInput?.CloseQuickInputView(true);
            }
        }


        public void DeleteFile(string filename)
        {
            filename = GetFileName(filename);
            if (openCodePages.Contains(filename))
            {
                openCodePages.Remove(filename);
            }

            if (nameAndCodeDic.ContainsKey(filename))
            {
                nameAndCodeDic.Remove(filename);
            }

            CheckCurOpenFile();
            RefreshCodeItem();
        }

        public async FSTask CacheEditingCode()
        {
            if (_nChangeCodeState == eCodeState.saved)
            {
                return;
            }
            var codeStr = await GetEditorString();
            if (!nameAndCodeDic.ContainsKey(curOpenFileName))
            {
                nameAndCodeDic.Add(curOpenFileName, codeStr);
            }
            else
            {
                nameAndCodeDic[curOpenFileName] = codeStr;
            }
        }

        public void RenameFile(string sourceFileName, string destFileName)
        {
            sourceFileName = GetFileName(sourceFileName);
            destFileName = GetFileName(destFileName);

            for (var i = 0; i < openCodePages.Count; i++)
            {
                if (openCodePages[i] == sourceFileName)
                {
                    openCodePages[i] = destFileName;
                    break;
                }
            }

            if (nameAndCodeDic.ContainsKey(sourceFileName))
            {
                var codeStr = nameAndCodeDic[sourceFileName];
                nameAndCodeDic.Remove(sourceFileName);
                nameAndCodeDic.Add(destFileName, codeStr);
            }

            CheckCurOpenFile();
            RefreshCodeItem();
            SetEditorByOpenName();
        }


        /// <summary>
        /// 加载选中的文件框里面的代码
        /// </summary>
        /// <param name="index"></param>
        public void AddCodeFileList(int index)
        {
            if (index < openCodePages.Count)
            {
                var name = openCodePages[index];
                AddCodeFileList(name);
            }
        }

        /// <summary>
        /// 三种情况进行打开
        /// 1.已经打开的并且在编辑器中，则什么都不做
        /// 2.已经打开的但是不再编辑器中，则打开
        /// 3.还没有打开的文件，则打开
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="refreshTree"></param>
        public void AddCodeFileList(string fileName, bool refreshTree = false)
        {
            if (openCodePages.Contains(fileName))
            {
                openCodePages.Remove(fileName);
            }

            openCodePages.Insert(0, fileName);
            OnSelectCode(fileName);
        }

        private void RemoveItemFromCodeFileList(int index)
        {
            if (index < openCodePages.Count)
            {
                openCodePages.RemoveAt(index);
                CheckCurOpenFile();
                RefreshCodeItem();
            }
        }


        public async FSTask<byte[]> GetCodeDraft()
        {
            await CacheEditingCode();

            var dcData = new Dictionary<string, string>();
            foreach (var kv in nameAndCodeDic)
            {
                dcData.Add(kv.Key, kv.Value);
            }

            var drafCode = await UnzipUtil_Python.GetArchiveZipBuffer(dcData, "");
            return drafCode;
        }

        public List<string> GetCodeList()
        {
            return openCodePages;
        }

        public void OnSelectCode(string fileName)
        {
            _codeView.GetController("noCodeFile").selectedIndex = 0;
            groupBtns.visible = true;
            if (curOpenFileName == fileName)
            {
                RefreshCodeItem();
            }
            else
            {
                this.SaveEditingStrToMem(curOpenFileName, () =>
                {
                    curOpenFileName = fileName;
                    CheckCurOpenFile();
                    RefreshCodeItem();
                });
            }
        }

        public void OnSelectCode(int index)
        {
            var name = openCodePages[index];
            OnSelectCode(name);
        }

        public void CloseSelectCode(int index)
        {
            StopRun();
            this.SaveEditingStrToMem(curOpenFileName, () =>
            {
                RemoveItemFromCodeFileList(index);
            });
        }

        public void RefreshCodeItem()
        {
            if (onRefreshCodeItem != null)
            {
                onRefreshCodeItem(curOpenFileName);
            }
            
            SetEditorByOpenName();
        }

        public async FSTask LoadSB3Player(string sb3Url, bool unloadLast = false)
        {
            CourseProxy.Start_SW();
            ClearConsole();
            var projectData = await GetContentFromServer(sb3Url, null);
            if (projectData == null)
                return;
            var projectStr = global::IL2CppUtility.GetEncodingBOMStr(projectData);
            LoadJs(projectStr, () =>
            {
                if (unloadLast) _assetsModule.UnloadAsset("sb3player");
                CourseProxy.Stop_SW();
            });
        }


        private async FSTask OnResult(string result)
        {
            var receiveProject = new JObject();
            foreach (var kv in nameAndCodeDic)
            {
                receiveProject.Add(kv.Key.Substring(kv.Key.LastIndexOf('/') + 1), kv.Value);
            }

            NewQuestionSubmitProject thePoject = null;
            string sb3Path = null;
            try
            {
                var theJobj = PythonJsonParse.GetJObject(_localConfig.lastWork);
                thePoject = JsonConvert.DeserializeObject<NewQuestionSubmitProject>(theJobj?.ToString());
                sb3Path = thePoject.inputs ?? _localConfig.lastWork;
                if (thePoject != null)
                {
                    var sb3PathObj = PythonJsonParse.GetJObject(sb3Path);
                    if (sb3PathObj != null)
                    {
                        sb3Path = (string)sb3PathObj?["LocalFilePath"] ?? _localConfig.lastWork;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

#if UNITY_IOS
            if(thePoject == null)
                return;

            var data = UnzipUtil_Python.GetArchiveZipBuffer(receiveProject);
            var success = await ZipUtil.AddOrUpdateEntriesInZip(_localConfig.lastWork, data);
            
#else
            var success = await UnzipUtil_Python.WriteFilesToZip(receiveProject, sb3Path);
#endif
            if (success)
            {
                if ((_isInTest || _isEditHomework) && _courseProxy.CurQuestion.template.question_type == "base_code")
                {
                    if (UnityEngine.Application.isMobilePlatform)
                    {
                        dynamic jobj = new JObject();
                        jobj.LocalFilePath = sb3Path;
                        thePoject.inputs = JsonConvert.SerializeObject(jobj);
                    }
                    else
                    {
                        thePoject.inputs = sb3Path;
                    }

                    _courseProxy.CurQuestion.answer = JsonConvert.SerializeObject(thePoject);
                    _courseProxy.YieldingLearningProxy.UploadCurStaffAnswer();
                }
            }
        }


        private void PrintToTerminal(string str, bool error = false)
        {
            if (onPrintTerminal != null)
            {
                var code = global::IL2CppUtility.CheckOutStr(str);
                code = global::IL2CppUtility.CppUBBTextConvert(code);
                var codes = code.Split(new[] {"\\n", "\r\n"}, StringSplitOptions.None);
                foreach (var s in codes)
                {
                    onPrintTerminal(s, error);
                }
            }
        }

        private void WaitInput()
        {
            if (onWaitInput != null)
            {
                onWaitInput();
            }
        }

        private void StopExcutePython(bool isNeedCallKill = true)
        {
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                VeryFS.Framework.Runtime.AudioModule.ReSetFmodAudio();    
            }

            if (!isNeedCallKill)
            {
                _webH5Browser?.SetVisible(false);
                _webH5ViewCom_View.visible = false;
            }

            Facade.SendNotification("EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE",true);
            if (isNeedCallKill)
            {
                CallJsCode("Kill");
            }
        }

        void SetWebH5Snapshot(string url)
        {
            webH5SnapshotUrl = url;
        }

        public void InitBrowserEx(EmbeddedBrowser browser)
        {
            browser.RegisterFunction("window.SetInput", args =>
            {
            });
            browser.RegisterFunction("window.EditorFocus", args =>
            {
                GRoot.inst.ShowKeyboard(0, false);
                if (GRoot.inst.touchTarget is GTextInput)
                {
                    isIdeFocus = false;
                    GRoot.inst.touchTarget.RequestFocus();
                }
                else
                {
                    isIdeFocus = true;
                    //先切换textinput 再切换ide这个顺序不能换
                    //屏蔽ide的点击
                    ((PCEmbeddedBrowser)_ideBrowser)._rawImageEvent.enabled = false;
                    TriggerOnIdeFocus();
                    SetEnableStageInput();
                    ReSetRunBtnState();
                }
            });
            browser.RegisterFunction("window.OnEditorBlur", args =>
            {
                isIdeFocus = false;
                TriggerOnIdeFocus();
                SetEnableStageInput();
				ReSetRunBtnState();

                GRoot.inst.ShowKeyboard(0, false);
            });
            browser.RegisterFunction("window.SetGutterWidth", args => { });
            browser.RegisterFunction("window.OnWebError", args =>
            {
                var log = args["log"];
            });

            browser.RegisterFunction("window.GetVariable", args => { });

            browser.RegisterFunction("window.SetVariable", async args =>
            {
                CourseProxy.Start_SW();
                string varName = args[0];
                var value   = args[1].Value as string;

                if (!args[2].IsNull)
                {
                    if (args[2].Value is string)
                    {
                        var eValue = evalCode(args[2].Value as string);
                        eValue = eValue == null ? value : (eValue as string);
                        value  = (eValue as string);
                    }
                }

                Debug.Log($"window.SetVariable varName {varName} value {value}");
                await SetStageVariable(varName, value);
                CourseProxy.Stop_SW();
            });
            browser.RegisterFunction("window.RunProject", async args =>
            {
                try
                {
                    Debug.Log($"window.RunProject");
                    Facade.RetrieveProxy(NAME)?.SendNotification(EVT_RUN_PROJECT);
                }catch(Exception e)
                {
                    Debug.LogError($"{e.Message}");
                }
            });

            browser.RegisterFunction("window.ClearConsole",
                args =>
                {
                    ClearConsole();
                });
            browser.RegisterFunction("window.ResetOutput",
                args =>
                {
                    ClearConsole();
                });
            browser.RegisterFunction("window.WaitInput",
                args =>
                {
                    WaitInput();
                });
            browser.RegisterFunction("window.SetOutput",
                args =>
                {
                    PrintToTerminal(args[0]);
                });
            browser.RegisterFunction("window.SetError",
                args =>
                {
                    PrintToTerminal(args[0], true);
                });
            browser.RegisterFunction("window.ExcuteFinish",
                args =>
                {
                    StopExcutePython();
                });
            
            browser.RegisterFunction("window.ListDir",
                args =>
                {
                    Debug.Log("window.ListDir");
#if WINGIDE_RELEASE
                GameEntry.File.SymlinkVFSToShared();
#endif
                    _webH5Browser?.SetVisible(false);
                    _webH5ViewCom_View.visible = false;
                    ExcuteScriptMethod(args[0]?.Value);
                    PoolSpriteAndSound();
                    _stageAvatarModel.SetCachedSoundVolume(UIModule.pythonSoft.globalMediaControl);
                    _stageAvatarModel.ClearSpriteEvent();
                    Facade.SendNotification(ConstEvents.EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE,true);
                    ResetRunModeState();
                });
            
            browser.RegisterFunction("window.UpdateSnapshot",
                args =>
                {
                    SetWebH5Snapshot(_input_fileSystem.GetURL(args[0]));
                });
            
            browser.RegisterFunction("window.OnCloseDirectly",
                args =>
                {
                    StopExcutePython(false);
                });
                
            browser.RegisterFunction("window.ChapterPassed",
                async args =>
                {
                    Debug.Log($"window.ChapterPassed {args}");
                    Facade.RetrieveProxy(NAME)?.SendNotification(EVT_RUN_PROJECT,true);
                });
            browser.RegisterFunction("window.onH5Ready",
                async args =>
                {
                    global::IL2Log.LogOnline($"window.onH5Ready", TAG);
                    Vector3 mousePos  = Input.mousePosition;
                    Vector3 newPos = mousePos;
                    if (mousePos.x >= 0 && mousePos.x <= Screen.width &&
                        mousePos.y >= 0 && mousePos.y <= Screen.height) {
                        newPos.y = Screen.height - newPos.y;
                    } else {
                        // 场景快速切换时，如果鼠标不在当前屏幕内，无法进行有效的鼠标模拟点击。
                        // 此时给一个默认坐标，然后进行有效的鼠标模拟点击以继续执行
                        newPos = new Vector3(Screen.width, Screen.height);
                    }
                    PythonWebServer.Instance.SimulateMouseClick((int)newPos.x, (int)newPos.y);
                });


            browser.RegisterFunction("window.AlertContent", async args =>
            {
                var content   = args[0];
                var barrier   = await LockAlertHint();
                var alertHint = await Facade.ShowWindowAsync(Popup_ScratchSoft_Alert.ResName, new object[] {content, Popup_ScratchSoft_Alert.Type.Cpp}, true);
                barrier.Dispose();
            });

            browser.RegisterFunction("window.JSFileStatus",  async args =>
            {
                var   req        = args["regPath"].Value as string;
                var   res        = args["regCode"].Value as string;
                await SendReqAndRes(new RegReqImpl(req, res));
            });
            browser.RegisterFunction("window.VerifyValue", async args =>
            {
                // 参数为字符串 "value,extra"
                var   arg = args[0].Value as string;
                var   parts = arg?.Split(',');
                VerifyValueImpl req;
                switch (parts?.Length ?? 0) {
                case 0:
                    req = new VerifyValueImpl("", "");
                    break;
                case 1:
                    req = new VerifyValueImpl(parts[0], "");
                    break;
                default:
                    req = new VerifyValueImpl(parts[0], parts[1]);
                    break;
                }
                await SendReqAndRes(req);
            });
            
            browser.RegisterFunction("window.UpdateEditorCursorPos", args =>
            {
                var pos = args[0];
                UpdateEditorCursorPos(pos);
            });         
            browser.RegisterFunction("window.OnCppEvent", async args =>
            {
                var fnEvent = args[0];
                Debug.Log($"OnCppEvent fnEvent {fnEvent} with isFreeCreation {_cppCodeCommonInfo.isFreeCreation}");
                if (fnEvent == ConstEvents.EVT_PYTHON_PLAY_SRC)
                {
                    _cppCodeCommonInfo.isPlayed = true;
                    var target =  _cppCodeCommonInfo.isFreeCreation? "PythonSoftIDE" : "PythonSoftQuestion";
                    if (IsInSingleQuestion())
                        target = "ScratchSoftQuestion";
                    else if (IsExamPaper())
                        target = "all";
                    Debug.Log($"OnCppEvent target {target}");
                    await Facade.SendEvent(fnEvent, target: target);
                }
            });

           
            browser.RegisterFunction("window.SendMessageToU3d", args =>
            {
                var methodName = args[0];
                var message = args[1];
                var json = message.ToJSON();
                Debug.Log($"[ZenFulcrum] SendMessageToU3d method {methodName} json {json}");
                if (methodName == "onEvent") {
                    var data = message["data"];
                    Debug.Log($"[ZenFulcrum] onEvent type {data["type"]}");
                    if (data["type"].Equals("onInstructionExecuted")) {
                        var wingideData = data["data"];
                        HandWingideData(wingideData);
                    }
                }
            });

            InitBroswer_Mobile(browser);
        }

        private void UpdateEditorCursorPos(string pos)
        {
            string[] parts = pos.Split(',');
            if (parts.Length == 2)
            {
                float newX = float.Parse(parts[0]);
                float newY = float.Parse(parts[1]);
                var globalPos = _ideWebviewCom.LocalToGlobal(new Vector2(newX * _ideWebviewCom.width - _ideWebviewCom.width / 2f, newY * _ideWebviewCom.height - _ideWebviewCom.height / 2f));
                Input.compositionCursorPos = globalPos;
            }

        }
        private void SetWebH5Visiable(bool visiable)
        {
            _webH5Browser?.SetVisible(visiable);
            _webH5ViewCom_View.visible = visiable;
            global::IL2Log.LogOnline($"SetWebH5Visiable{visiable}", TAG);
            if (!visiable && _h5Running) {
                _h5Running = false;
                FireH5Event("end");
            }
        }

        private void ShowWebH5()
        {
            _webH5Browser?.SetVisible(true);
            _webH5ViewCom_View.visible = true;
            _webH5ViewCom_View.alpha = 1;
            _webH5ViewCom.visible = true;
            _webH5Browser?.SetVisibleAlpha(1);
            if (!_h5Running) {
                _h5Running = true;
                FireH5Event("begin");
                TickH5DurationAsync();
            }
        }

        private void FireH5Event(string value)
        {
            var ruleProxy = Facade?.RetrieveProxy("RuleProxy") as RuleProxy;
            if (ruleProxy == null || !ruleProxy.IsLoaded)
                return;
            EventManager.FireEvent("h5.event", value);
            global::IL2Log.LogOnline("[RuleProxy] h5.event=" + value, TAG);
        }

        private void ResizeWebH5()
        {
            _webH5ViewCom_View.visible = true;
            _webH5ViewCom_View.width = webH5DefaultWidth;
            _webH5ViewCom_View.height = webH5DefaultHeight;

            _webH5Browser?.ReSize(webH5DefaultWidth, webH5DefaultHeight);
        }

        private void ReturnScratchVariable(string key)
        {
            var value = StageView?.GetVariableValue(key);
            value = string.IsNullOrEmpty(value) ? "" : value;
            var method = "ScratchRunEnd";
            _ideBrowser?.EvaluateJavaScript(method + $"(\"{value}\")", data =>
            {
            }, false);
        }

        private void GetRegInfoForOjError(string errorMsg, System.Action<string, bool> callback, bool isJsToOJMode)
        {
            var info         = string.Empty;
            var isError      = false;
            var isRegexError = false;

            if (!string.IsNullOrEmpty(errorMsg))
            {
                isError = true;
                errorMsg = CheckSystemError(errorMsg, new[] {"main\\.c:"}, isJsToOJMode);
            }

            GetCodes(code =>
            {
                var genStr = ExtractGeneSetParam(_cppCodeCommonInfo.CheckRegAfterPlay(code,isError));
                if (!string.IsNullOrEmpty(genStr))
                {
                    genStr = global::IL2CppUtility.CheckOutStr(genStr);

                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        genStr = $"{errorMsg}\n{genStr}";
                    }

                    info         = genStr;
                    isRegexError = true;
                }
                else
                {
                    info = errorMsg;
                    isRegexError = false;
                }

                info = global::IL2CppUtility.CheckOutStr(info);
                callback(info, isRegexError);
            });
        }

        public async void RunCodeErrorTips(string errorMsg)
        {
            if(_cppCodeCommonInfo.isTeacherMode)
                return;
            
            try
            {
                runErrorUuid = Guid.NewGuid().ToString(); 
                var codeTxt = await GetEditorString(-1);
                var api = WebAPI.Instance;
                if (_cppCodeCommonInfo.answerUrl != null)
                {
                    await api.SendCppPythonRunError(codeTxt, _cppCodeCommonInfo.answerUrl, runErrorUuid, errorMsg);
                }
                else
                {
                    await api.SendCppPythonRunError(codeTxt, "",runErrorUuid,errorMsg);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetLatestMistakeSubject Exception {0}", e.Message);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using Scripts.Hotfix.Proxies;
using UnityEngine.Networking;
using System.IO;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using static Dravilix.Morton3D.Player.EventBuilder;
using System.Linq;
using LitJson;
using DG.Tweening;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using SensorsAnalyticsSDK;
using FairyGUI;
using ZenFulcrum.EmbeddedBrowser;

using DG.Tweening.Core.Easing;
using System.Text;
using EventType = Dravilix.Morton3D.Player.EventBuilder.EventType;



#if UNITY_ANDROID
using UnityEngine.Android;
#endif
namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        private void SetDefaultEditableData()
        {
            if (!String.IsNullOrEmpty(_cppCodeCommonInfo.projectDefaultExtendJson))
            {
                string method = "SetEditableData";
                string editableStr = Uri.EscapeUriString(_cppCodeCommonInfo.projectDefaultExtendJson);
                string linkParams = "";
                string injectJs = method + "(\"" + editableStr + "\",\"" + linkParams + "\")";
                _ideBrowser?.EvaluateJavaScript(injectJs, data =>
                {

                }, false);
                IL2Log.LogOnline("SetEditableData->" + _cppCodeCommonInfo.projectExtendJson, TAG);
            }
        }

        string GetZipName(string fullName)
        {
            var splitStr = fullName.Split("/");
            return splitStr[splitStr.Length - 1];
        }

        private async FSTask<bool> GetProjectDraft()
        {
            var projectDraftUrl = OssHelper.GetProjectDraftOssURL(_gameId);
            projectDraftUrl = null;
            bool draftResult = true;
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                if (string.IsNullOrEmpty(projectDraftUrl))
                {
                    Debug.LogWarning("zip is null");
                    draftResult = false;
                }
                else
                {
                    var result = await AppModule.WebRequest.GetAsync(projectDraftUrl).Response;
                    if (result.Result == UnityWebRequest.Result.Success)
                    {
                        //保存数据
                        UnzipFileToDir(result.Data, GetZipName(result.RequestURL));
                    }
                    else
                    {
                        Debug.LogWarning("已发布工程->代码->未获取到工程006" + result.Error);
                        draftResult = false;
                        if (result.IsHttpError) //url过期
                        {
                            isNot404DraftUrl = false;
                            _courseProxy?.LearningProxy?.RequestCommonQuestion(
                                delegate { GetCodeResourcesCallback();},
                                delegate { GetCodeResourcesCallback(); });
                        }
                    }
                }
            }


          

            if(isNot404DraftUrl)
            {
                // 拉取启动工程个数限制内数据
                kProject libProjectmeta = new kProject();
                libProjectmeta.SourceType = KSourceType.ProductionLib;
                kProject userProjectmeta = new kProject();
                userProjectmeta.Id = _gameId;
                userProjectmeta.DataUrl = projectDraftUrl;
                userProjectmeta.SourceType = KSourceType.UserSaved;
                List<kProject> libresults = await  CourseProxy.Instance.FetchProjectsParallelly(new List<kProject>() { libProjectmeta, userProjectmeta }, true);

                _cppCodeCommonInfo.defaultJsonName = (string.IsNullOrEmpty(libresults[0].Json) ?
                                                      CppConstDefine.DefaultJsonName :
                                                      libresults[0].Json);
                _cppCodeCommonInfo.defaultSvgName = (string.IsNullOrEmpty(libresults[0].Svg) ?
                                                      CppConstDefine.DefaultSvgName :
                                                      libresults[0].Svg);
                _cppCodeCommonInfo.defaultZipName = (string.IsNullOrEmpty(libresults[0].Zip) ?
                                                     CppConstDefine.DefaultZipName :
                                                     libresults[0].Zip);
                if (libresults[0].Result == UnityWebRequest.Result.Success)
                {
                    //初始化库工程数据
                    ExtractLibData(libresults[0].Data);
                }
                else
                {
                    Debug.LogWarning("未能获取到工程");
                    draftResult = false;
                }

                if (libresults[1].Result == UnityWebRequest.Result.Success)
                {
                    //初始化用户编辑工程数据
                    ExtractUserData(libresults[1].Data);
                }
                else if((isOJCompileIng || isLargeStage || _isHomework || CourseProxy.HasChangeLanguage()) && libresults[0].Result == UnityWebRequest.Result.Success)
                {  
                    //生成用户编辑的基础工程数据
                    await CopyLibDataToUserProjectDir(true);
                }else
                {
                    //在服务端拷贝新工程添加到数据库
                    AISampleResult res = (await CreateNewProjectBy(CppConstDefine.DefaultCppZipName)) as AISampleResult;
                    if(res.courseId != -1)  //新拷贝工程
                    {
                        var result = await AppModule.WebRequest.GetAsync(res.projectCode + "/Zip.zip").Response;
                        if (result.Result == UnityWebRequest.Result.Success)
                        {
                            //保存数据
                            _cppCodeCommonInfo.defaultJsonName = CppConstDefine.DefaultJsonName;
                            _cppCodeCommonInfo.defaultSvgName = CppConstDefine.DefaultSvgName;
                            _cppCodeCommonInfo.defaultZipName = CppConstDefine.DefaultZipName;
                            UnzipFileToDir(result.Data, GetZipName(result.RequestURL));
                        }
                        else
                        {
                            Debug.LogWarning("未能从服务端拷贝到用户库工程");
                            draftResult = false;
                        }
                    }
                    else
                    {
                        Debug.LogWarning("在服务端拷贝新工程添加到数据库失败");
                        draftResult = false;
                    }

                }

            }
            defaultCodeFromServer = GetCodeFromMemByFileName(_cppCodeCommonInfo.defaultOpenFile);  //只从内存里取代码
            defaultskulptZipName = GetZipName(_cppCodeCommonInfo.defaultZipName);

            return draftResult;
        }

      

        private string GetFileName(string fullName)
        {
            var splitStr = fullName.Split(workspace + "/");
            if (splitStr.Length < 2)
            {
                splitStr = fullName.Split(workspace + "\\");
            }
            return splitStr[1];
        }

        /// <summary>
        /// 强制下载JS代码
        /// </summary>
        /// <returns></returns>
        private async FSTask ForceDownloadJsCode()
        {
            await DownloadJsCode("1");
        }

        /// <summary>
        /// 检查本地文件是否准备完毕
        /// </summary>
        /// <returns></returns>
        private async FSTask CheckJsCode()
        {
            while (!_jsFileStatus)
            {
                await FSTask.Delay(500);
            }
        }

        private void SetBrowserTitle(EmbeddedBrowser browser, string title)
        {
            if (browser == null || string.IsNullOrEmpty(title))
            {
                return;
            }
            browser.EvaluateJavaScript("document.title=\"" + title + "\"", null, true);
            browser.name = title;
        }
        /// <summary>
        /// 初始化web上下文
        /// </summary>
        /// <param name="browser"></param>
        private void InitAirTestJavaScript(EmbeddedBrowser browser)
        {
            string js = @"window.SetIframeDomInfo=function(domInfo) {
                var jsonData = {
                    key : 'SetIframeDomInfo',
                    value : domInfo
                };
                __OnH5Msg(jsonData);
            };";
            if (browser == null) return;
            browser.EvaluateJavaScript(js, null, true);
        }
        private async FSTask<bool> CheckWebH5()
        {
            IL2Log.LogOnline("加载前端Url", TAG);
            string webViewH5Url = UseLocal;

            var state = CreateWebBroswrState.H5;
            _webH5ViewCom_View = _webH5ViewCom.asCom;
            _webH5Browser = await CreateWebIdeCom(_webH5ViewCom, webViewH5Url, state);
            await FSTask.Delay(500);//修复wifi慢
            return true;
        }


        private async FSTask<bool> CheckWebCodeIde()
        {
            IL2Log.LogOnline("webview加载前端Url",TAG);
            var state = CreateWebBroswrState.IDE;
            // 先读取URL缓存判断是否是线上入口
            string codeIDEUrl = LocalDataManager.LocalHtmlPath + "/code/index.html";
          
            if (!File.Exists(codeIDEUrl))
            {
                codeIDEUrl = CodeIDEServer;
                Debug.LogWarning("webview没找到本地地址，使用线上地址:" + codeIDEUrl);
            }
            _ideBrowser = await CreateWebIdeCom(_ideWebviewCom, codeIDEUrl, state);

            string injectJs = $"location.href = '{codeIDEUrl}' + window.location.search;";
            _ideBrowser?.EvaluateJavaScript(injectJs, data => { });

            return true;
        }
        public string GetNewPortHttpURL(CreateWebBroswrState createWebComType, string defaultUrl)
        {
            switch (createWebComType)
            {
                case CreateWebBroswrState.IDE:
                    return CodeIDEServer;
                case CreateWebBroswrState.H5:
                    return CodeWebViewServer;
                default:
                    return defaultUrl;
            }
        }
        public async FSTask<EmbeddedBrowser> CreateWebIdeCom(GImage webViewCom, string webUrl, CreateWebBroswrState createWebBroswrState)
        {
            if (GlobalDefine.IsUseNewLoading && CommonWebIdeUtil.ignoreWebViewUrlChangeArr.Contains(webUrl))
            {
                SupperEmbeddedBrowserTool.SwitchToHasUnityWeb(createWebBroswrState);
            }
            string newWebUrl = GetNewPortHttpURL(createWebBroswrState, webUrl);
            var newBrowser = await CommonWebIdeUtil.Instance.CreateWebViewBrowser(webViewCom, newWebUrl);

            if (createWebBroswrState == CreateWebBroswrState.IDE)
            {
                //只有创作编辑器才存全局
                _ideBrowser = newBrowser;
                _ideWebviewCom = webViewCom;
                SetBrowserTitle(_ideBrowser, "code");
            }
            else if (createWebBroswrState == CreateWebBroswrState.H5)
            {
                _webH5Browser = newBrowser;
                _webH5ViewCom = webViewCom;
                SetBrowserTitle(_webH5Browser, "HtmlViewH5");
            }
            return newBrowser;
        }

        /// <summary>
        /// 检查H5前端
        /// </summary>
        private async FSTask<bool> InitWebIde()
        {
            var result = await CheckWebCodeIde();
            return result;
        }
        private async FSTask<bool> GetProjectData()
        {
            return true;
        }
        private string GetCodeFromMemByFileName(string fileName)
        {
            if (nameAndCodeDic == null || nameAndCodeDic.Count == 0)
            {
                return null;
            }
            if (nameAndCodeDic.ContainsKey(fileName))
            {
                return nameAndCodeDic[fileName];
            }
            return null;
        }
        private void AddCodeToMemByName(string fileName, string codes)
        {
            if (nameAndCodeDic == null)
            {
                nameAndCodeDic = new Dictionary<string, string>();
            }
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            if (nameAndCodeDic.ContainsKey(fileName))
            { 
                nameAndCodeDic[fileName] = codes;
            }
            else
            {
                nameAndCodeDic.Add(fileName, codes);
            }
        }

        private string GetSkulptCode(string zipName)
        {
            var filePath = _cppCodeCommonInfo.defaultOpenFile;
            var codeFile = ProjectPath + zipName + '/' + filePath;
            if (!File.Exists(codeFile)) return null;
            string code = File.ReadAllText(codeFile);
            return code;
        }

        private void StopRunInTurtle()
        {
        }


        private async FSTask CacheHandlePopupShow()
        {
            ///打开文件列表
            ///运行代码
            while (true)
            {
                if (PopViewNames.Contains(Top.ViewName))
                {
                    if (_ideBrowser != null)
                    {
                        SetIdeFocused(false);
                    }
                }
                await FSTask.Delay(100);
            }
        }

        public void SetIdeFocused(bool flag)
        {
            if (_ideBrowser == null) return;
            var browser = (_ideBrowser as PCEmbeddedBrowser).NativeBrowser;
            var fairyGUI = browser.gameObject.GetComponent<PointerFairyGUI>();
            if (fairyGUI.enableInput && !flag && !(Stage.inst.touchTarget is FairyGUI.InputTextField))
            {
                //如果不是，就强制关闭
                Input.imeCompositionMode = IMECompositionMode.Auto;

            }
            else if (flag)
            {
                if (_cppCodeCommonInfo.lockEnglishInput)
                {
                    Input.imeCompositionMode = IMECompositionMode.Off;
                }
                else Input.imeCompositionMode = IMECompositionMode.On;
            }
            fairyGUI.enableInput = flag;
            if (_webH5Browser != null)
            {
                if (_webH5ViewCom_View.width != 1
                    && _webH5ViewCom.visible)
                {
                    Input.imeCompositionMode = IMECompositionMode.On;
                }
            }
        }
        public string UserStdIn { get; set; }


        private void SetBrowserShowAlpha(bool isShow)
        {

            float value = (isShow) ? 1f : 0;
            if (_ideBrowser != null)
            {
                _ideBrowser.SetVisibleAlpha( value);
            }
            if (_webH5Browser != null)
            {
                _webH5Browser.SetVisibleAlpha(value);
            }
            if (CodeCommonMission.missionContentWebBrowser != null)
            {
                CodeCommonMission.missionContentWebBrowser.SetVisibleAlpha(value);
            }
            SetMobileBrowserVisiable(isShow);
            IL2Log.LogOnline($"SetBrowserShowAlpha{isShow}", TAG);
        }

        private void SetMobileBrowserVisiable(bool isVisiable)
        {
        }

        private void DestroyBrowser()
        {
            if (_ideBrowser != null)
            {
                _ideBrowser.SetVisible(false);
                _ideWebviewCom.visible = false;
                _ideBrowser.Hide();
                _ideBrowser = null;
            }
            if (_webH5Browser != null)
            {
                _webH5Browser.SetVisible(false);
                _webH5ViewCom_View.visible = false;
                _webH5Browser.Hide();
                _webH5Browser = null;
            }
        }
        //只释放透明
        private void DestroyBrowserEx()
        {
             
            if (_ideBrowser != null)
            {
                _ideBrowser.SetVisibleAlpha(0);
             
            }
            if (_webH5Browser != null)
            {
                _webH5Browser.SetVisibleAlpha(0);
             
            }

           if (DeviceInfo.LowMemoryDevice)
                ReallyDestroyBrowser();

        }
        //真实销毁
        public void ReallyDestroyBrowser()
        {
            if (_ideBrowser != null)
            {
                _ideBrowser.Hide();
                _ideBrowser = null;
            }
            if (_webH5Browser != null)
            {
                _webH5Browser.Hide();
                _webH5Browser = null;
            }
            CodeCommonMission.ReallyDestroyBroswer(CodeCommonMission.missionContentWebBrowser);
        }

       

        private bool CheckIdeIsReady(bool needTips = true)
        {
            if (GlobalDefine.isRemoveLoading)
            {
                if (!IdeIsReady)
                {
                    if (needTips)
                        Facade.ShowHint("等待IDE准备完毕....");
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (isJsVerifyIng)
                {
                    if (needTips)
                    {
                        Facade.ShowHint("等待IDE准备完毕....");
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public override void OnRemove()
        {
            IL2Log.LogOnline("OnRemove", TAG);
            DestroyH5Button();
            UnregisterRuleServiceVars();
            base.OnRemove();
            SetSubmitBtnSaving(false);

            GButton homeWorkBtn = _titleBar.GetChild("btn_homework").asButton;
            homeWorkBtn.visible = false;
            GButton submitBtn = _titleBar.GetChild("btn_oj_submit").asButton;
            submitBtn.visible = false;
            _isIdeRegisterReady = false;
            _courseProxy.UseWebView = false;
            if (_commitStateController != null)_commitStateController.selectedIndex = 0;
            Input.imeCompositionMode = IMECompositionMode.Auto;
            SetBrowserShowAlpha(false);
            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                VeryFS.Framework.Runtime.Utils.SetResolution(0.75f);
            }

            CommonWebIdeUtil.LastServerPath = CppConstDefine.WebCodeType;

            _cppCodeCommonInfo.grammarJsonData = null;

            errorExitMessage = "";
            isNot404DraftUrl = false; //重置标记位
            _jsFileStatus = false;
            _jsValueContent = null;

            isWaitingInput = false;
            isOJCompileIng = false;

            skulptZipName = string.Empty;
            userDraftCode = string.Empty;
            curOpenFileName = string.Empty;
            CallJsCode("ClearErrorLine", "");
            CallJsCode("ResetWebState", "");

            frontCode = string.Empty;
            endCode = string.Empty;
            studentCodeRetract = string.Empty;
            defaultCodeFromServer = "";
            defaultskulptZipName = string.Empty;
            openCodePages.Clear();
            nameAndCodeDic.Clear();
            isSetCoding = false;
            if (gContentCom != null)
            {
                gContentCom.visible = false;
            }

            StopRun(false);
            if (isLargeStage)
            {
                OnClickStageResize();
            }
            if (isLargeTurtle)
            {
                OnClickTurtleResize();
            }
            StageView?.Dispose();
            StageView = null;

            // OJ
            OnRemove_OJPartial();

            _commonQuickInput?.OnRemove();
            UIPopup.OnPopupShow -= HandlePopupShow;
            AppModule.onUpdate -= OnUpdate;

            if (GlobalDefine.isRemoveLoading)
            {
                CommonWebIdeUtil.Instance.RemoveParentUnDestroy(CommonWebIdeUtil.cppBroswerImg);
            }

            if (GlobalDefine.IsUseNewLoading)
            {
                //双显优化
                DestroyBrowserEx();
            }
            else
            {
                DestroyBrowser();
            }

            var airTestEntry = UnityEngine.Object.FindObjectOfType<AirTestEntry>();
            if (airTestEntry != null)
            {
                Browser.onAnyBrowserCreated -= airTestEntry.OnAnyBrowserCreated;
                airTestEntry?.CloseBrowsers();
            }
        }

        private async void SaveHomeworkByType(EventType eType, bool force = false)
        {
            CourseProxy.Start_SW();
            string typeStr = string.Empty;
            string codes = "";

            byte[] byteArray;
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                await SaveCodeToFile();
                byteArray = await PythonSoftUtil.GetZipData(ProjectPath + workspace);
                typeStr = ".zip";
            }
            else
            {
                string editorStr = await GetEditorString(-1);
                codes = editorStr;
                byteArray = System.Text.Encoding.UTF8.GetBytes(codes);
                typeStr = CppConstDefine.CodeSuffix;
            }
            var captureUrl = await _courseProxy.LearningProxy.UploadFile(".jpg", _lastCapture.EncodeToJPG());
            var editableData = await GetEditableData();
            _courseProxy.SubmitCustomHomeworkOnlyOSS(
                typeStr,
                byteArray,
                (url) => {
                    var builder = AnswerBuildParam.Builder.NewBuilder();
                    if (builder.IsRight == -1)
                    {
                        builder.SetIsRight(2);
                    }
                    builder.SetProjectUrl(url)
                        .SetCaptureUrl(captureUrl)
                        .SetSaveType(4)
                        .SetRunTimes(runClickTimes)
                        .SetCommitEventType(EventType.SnapShot)
                        .SetEditableData(editableData, _cppCodeCommonInfo.projectExtendJsonMD5, null)
                        .SetCodeBlockCount(codes)
                        ;
                    var param = builder.Build(cppCommonInfo);
                    var answer = BuildAnswer(param);
                    answer.IsCompleted = true;
                    _cppCodeCommonInfo.draftUrl = url;
                    _cppCodeCommonInfo.projectExtendJson = editableData;
                    CommitAnswer(answer, param);
                    return answer;
                });
            CourseProxy.Stop_SW();
        }

        protected override async void OnSubmit(bool force)
        {
            await CaptureScreen();

            EnsureSetSubmitBtnSaving(true);
            var isGold = IsGoldRewardUnit();
            Facade.ShowWindowAsync("PopupUpload.Morton", new object[] { !isGold }, !isGold);
            SendPassSensor();
            SaveHomeworkByType(EventType.SnapShot, force);
        }

        private async FSTask SaveCodeToFile(string fileName = "")
        {
            if (GlobalDefine.CPPTrackOpen)
                SensorsDataAnalyticsManager.get().SqScene = fileName;
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = curOpenFileName;
            }
            
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            var editorString = await GetEditorString();
            if (editorString == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(editorString))
            {
                AddCodeToMemByName(fileName, "-1");
                return;
            }
            AddCodeToMemByName(fileName, editorString);
            var zipName = await PythonSoftUtil.SaveToZip();

            var workspacePath = ProjectPath + workspace;

            skulptZipName = zipName;

            var slashIndex = fileName.IndexOf("/");
            var file = ProjectPath + zipName + '/' + fileName.Substring(slashIndex + 1);
            var success = PythonSoftUtil.CreateFolder(workspacePath);
            if (success) File.WriteAllText(file, editorString);
            AddCodeToMemByName(fileName, editorString);
        }

        protected override void OnClickSave()
        {
            if (!CheckIdeIsReady())
            {
                return;
            }
            if (_closing)
                return;
            if (Time.realtimeSinceStartup - lastClickSaveTime > 2)
            {
                lastClickSaveTime = Time.realtimeSinceStartup;
                ClearCachedAnswerParamBuilder();
                AnswerBuildParam.Builder builder = QueryCachedCommitAnswerParamBuilder(true);
                builder.SetSaveType(2);
                builder.SetIsRight(2);
                builder.SetCommitEventType(EventType.SnapShot);
                if (!_cppCodeCommonInfo.isFreeCreation)
                {
                    SaveAsync(true);
                }
                else
                {
                    var freeCreationProxy = Facade.RetrieveProxy(nameof(FreeCreationProxy)) as FreeCreationProxy;
                    UniversalEventTrack.TrackPythonSoftFreeCreationClickSave(freeCreationProxy.CurCreationModel);
                    FreeCreationUpLoadAsync("DRAFT", true);
                }
            }
        }
        

        private async FSTask<string> UploadFileToServer(string fileName)
        {
            string sendKey = fileName;
            Dictionary<string, string> upLoadAddr = new Dictionary<string, string>();
            upLoadAddr.Add("j", _cppCodeCommonInfo.jsonTempSendUrl);
            upLoadAddr.Add("c", _cppCodeCommonInfo.userCourseUrl);
            upLoadAddr.Add("js", _cppCodeCommonInfo.webTempSendFileUrl);
            upLoadAddr.Add("v", _cppCodeCommonInfo.videoTempSendFileUrl);
            upLoadAddr.Add("a", _cppCodeCommonInfo.audioTempSendFileUrl);

        
            var isSend = upLoadAddr.TryGetValue(fileName, out var url);
            if (!isSend)
            {
                // A name that is no key (the callers' new file name) uploads the project under it.
                return await GetSendFileData(fileName);
            }

            string fileType = "";
            if (!File.Exists(fileName))
            {
                return "";
            }
            var uploadResult = await AppModule.WebUploadFile.UploadFile(url, fileType, fileName).Response;
            if (uploadResult.Ret == 0)
            {
                var result = DataCache.Instance.GetUploadFileUrl(uploadResult.URI.AbsolutePath);
                return result;
            }
            return "";
        }

        protected override async void OnLeave()
        {
            if (msgbox != null)
                msgbox.visible = false;
            DestroySpine();
            // 修复退出关卡时开始播放右侧相机StreamPlayer中的尴尬画面
            Facade.SendNotification("EVENT_MORTON_STAGE_VISIABLE", null, null);
            Window.Hide();

            await FSTask.Delay(100);
            string ideLoaderName = "IDELoader";
            GObject ideChild = GRoot.inst.GetChild(ideLoaderName);
            if (ideChild != null)
            {
                ideChild.visible = false;
            }

            if (_leaveCourse && !_isEditHomework)
            {
                await _courseProxy.Shutdown(false);
            }

            if (_nextSceneId > 0)
            {
                _courseProxy.JumpScene(_nextSceneId, false);
            }
        }
        private async FSTask ShowPass()
        {
            IL2Log.LogOnline("ShowPass", TAG);

            var uiObj = Facade.ShowWindow<PopupResult.Morton>();
            uiObj.SetOnDispose(() =>
            {
                if (errorExitMessage == ErrorExitMsg.NotComplete.ToString())
                {
                    var surpassResult = GetSurpassResult(true);
                    Facade.ShowWindowAsync(typeof(CultureResultView).Name + ".Common",  surpassResult);
                }
                else if (isPassed && isSurpassIdeal)
                {
                    var surpassResult = GetSurpassResult(true);
                    Facade.ShowWindowAsync(typeof(CultureResultView).Name + ".Common",  surpassResult);
                }
            });
            await uiObj.ResultTask;
        }

        protected override string GetPassedH5Url() => GetCurrentCalculusBoardPassedH5Url();

        private string GetCurrentCalculusBoardPassedH5Url()
        {
            var nodeId = _courseProxy?.LearningProxy?.CurrentNodeId ?? 0;
            var calculusId = _courseProxy?.LearningProxy?.CurrentCalculusId ?? 0;
            if (nodeId == 0 || calculusId == 0) return null;
            var scene = _courseProxy?.Player?.Course?.GetNodeById(nodeId)?.scene;
            if (scene == null) return null;
            foreach (var cb in scene.Find<SoCalculusBoard>())
                if (cb.id == calculusId)
                    return cb.passedH5Url;
            return null;
        }

        private void SendPassSensor()
        {
            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.projectDefaultExtendJson))
            {
                CallIDEJsWithCallBack("GetEditableStatisticsData", "", (string GetEditableStatisticsJsonStr) =>
                {
                    if (!string.IsNullOrEmpty(GetEditableStatisticsJsonStr))
                    {
                        JsonData editableStatisticsJsonData = JsonMapper.ToObject(GetEditableStatisticsJsonStr);
                        Dictionary<string, object> properties = new Dictionary<string, object>();
                        if (editableStatisticsJsonData.ContainsKey("BlankNumber"))
                        {
                            properties["context_BlankNumber"] = (int)editableStatisticsJsonData["BlankNumber"];
                        }
                        if (editableStatisticsJsonData.ContainsKey("InputTimes_string"))
                        {
                            properties["context_InputTimes_string"] = (string)editableStatisticsJsonData["InputTimes_string"];
                        }
                        if (editableStatisticsJsonData.ContainsKey("AverageInputTimes"))
                        {
                            properties["context_AverageInputTimes"] = (int)editableStatisticsJsonData["AverageInputTimes"];
                        }
                        properties["context_Quickinput"] = _commonQuickInput.QuickInputUseTimes > 0;
                        properties["context_Homework"] = _isHomework;
                        _commonQuickInput.AddPythonQuickInputSensor("learning_class_IDEblanks_input", properties);
                    }
                });
            }
        }
        private async void HandlePopupShow(UIPopup popup, bool show)
        {
            if (PopViewNames.Contains(popup.ViewName))
            {
                if (_ideBrowser != null)
                {
                    if (show)
                    {
                        SetIdeFocused(false);
                    }
                }
            }
        }
        private async FSTask SaveEditingStrToMem(string fileName, Action callBack = null)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            string editorStr = await GetEditorString();
            if (editorStr == null)
            {
                return;
            }
            AddCodeToMemByName(fileName, editorStr);
            if (callBack != null)
            {
                callBack();
            }
        }


    }
}

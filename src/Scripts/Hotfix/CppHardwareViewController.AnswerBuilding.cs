using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DG.Tweening;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Hetu;
using LitJson;
using Newtonsoft.Json;
using Scripts.Application;
using ScratchIDE.Proxy;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using ZenFulcrum.EmbeddedBrowser;
using FSTask = VeryFS.Utilities.Async.FSTask;
using Random = UnityEngine.Random;

namespace Scripts.Hotfix
{
    public partial class CppHardwareViewController : ScratchMortonViewController
    {
        class ConvertResult {
            public const int Error_Null = -1;
            public const int Error_0 = 0;
            public const int Error_1 = 1;
            public const int Error_100 = 100;
            public const int Error_101 = 101;
            public const int Error_102 = 102;
            public const int Error_103 = 103;
            public int errorCode;
            public string result;

            public bool isConverting;
        }

        private void UpdateOneSecond()
        {
            _connectWidget?.Update();
            DownloadButtonEnabled = HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected;
            if (_downloadSuccess && !_receivedBoardError) {
                _downloadSuccessTimer++;
                if (!_courseStartInfo.isHomework && !CompleteButtonEnabled) {
                    if (_downloadSuccessTimer > 5) {
                        CompleteButtonEnabled = true;
                    }
                }

                if (_downloadSuccessTimer == 6) {
                    var builder = QueryCachedCommitAnswerParamBuilder();
                    builder.SetSaveType(1).SetIsRight(1).SetCommitEventType(EventBuilder.EventType.AutoSave);
                    builder.SetRunTimes(_clickDownloadCount);
                    TryCommitCurrentQuestionAnswer(builder);
                }
            }
        }

        private void HandleHardwareDownloadSuccess()
        {
            _downloadSuccess = true;
            _downloadSuccessTimer = 0;
            _receivedBoardError = false;
        }

        protected override void InitTaskTargetPopup()
        {
        }

        protected override async void SkipSubmitHomework()
        {
            Facade.ShowWindowAsync("PopupUpload.Morton");
            var codes = await GetEditorString();
            var byteArray = System.Text.Encoding.UTF8.GetBytes(codes);
            _courseProxy.UploadHomeworkDraft(CppConstDefine.CodeSuffix, byteArray, (url) =>
            {
                var builder = QueryCachedCommitAnswerParamBuilder();
                builder.SetProjectUrl(url).SetSaveType(4).SetIsRight(2)
                    .SetCommitEventType(EventBuilder.EventType.None);
                builder.SetRunTimes(_clickDownloadCount);
                var param = builder.Build();
                var answer = BuildAnswer(param);
                answer.IsCompleted = true;
                CommitAnswer(answer, param);
                return answer;
            });
        }

        private void OnClickBtnBrowser()
        {
        }

        private void OnUpdate()
        {
            if(isIdeFocus)
                _quickInput.UpdateIDECompositionString(null);
        }

        public override async FSTask TryBuildAnswer(byte[] captureData, int retryTimes = 0)
        {
            var isNeedZip = HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.NotConnected;
#if UNITY_EDITOR||DEVELOPMENT_BUILD
            ShowMessage("The result is：" + _compileResult.result);
#endif
            if (_compileResult.result == "connect_ok" && _connectHardware)
            {
                var builder = QueryCachedCommitAnswerParamBuilder();
                builder.SetIsRight(1);

                if (_courseStartInfo.isHomework && FreeCreationProxy.Instance.CurFreeCreationType == CurFreeCreation.CreationFromIDE)
                {
                    HandleDownloadSuccessAction();
                    FreeCreationUpLoadAsync("DRAFT", false);
                    return;
                }

                if (!Config.IS_DEBUG)
                {
                    string snapshotUrl;
                    if (retryTimes > 0  && captureData != null)
                    {
                        snapshotUrl = await CaptureScreenShot(captureData, "snapshot", true);
                    }
                    else
                    {
                        snapshotUrl = await CaptureScreenShot(isRunAnswer: true);
                    }

                    WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("longevity_submit", snapshotUrl, (int)AchievementCodeEnum.StartSucceed, retryTimes,
                        _courseStartInfo.courseID, _courseProxy.CurSessionId, _courseStartInfo.courseName, _courseProxy.CurLevelId, null, null, _courseStartInfo.unitName, _courseProneMode));
                }

                builder.SetRetryTimes(retryTimes);
                builder.SetAppErrCode((int)AchievementCodeEnum.StartSucceed);
                builder.SetCommitEventType(EventBuilder.EventType.ProgramReady);
                builder.SetRunTimes(_clickDownloadCount);
                var param = builder.Build();
                if (isNeedZip)
                {
                    param.ProjectUrl += "{\"isZip\":1}";
                }
                if (retryTimes > 0)
                {
                    param.ProjectUrl += "{\"isCrashrun\":1}";
                }

                IQuestionAnswer answer = BuildAnswer(param);
                answer.IsCompleted = true;
                UnityEngine.Debug.Log("[41360] scratch-LearningReq apiProxyReport_PerformAction BuildAnswer sceneId==" + _courseProxy.LearningProxy.CurrentSceneId + "  challenge==" + GetChallengeName());

                WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("scratch_submit", new
                {
                    sceneId = _courseProxy.LearningProxy.CurrentSceneId,
                    url = param.ProjectUrl,
                    save_type = (int)EventBuilder.SaveType.Manual,
                    challange = GetChallengeName()
                }, (int)AchievementCodeEnum.StartSucceed));

                if (_courseStartInfo.isHomework)
                {
                    var dialog = new PopupCompileSuccess(await Facade.ShowWindowAsync("PopupCompileSuccess.Morton", new object[] { FreeCreationProxy.Instance.CurFreeCreationType }));
                    if (FreeCreationProxy.Instance.CurFreeCreationType != CurFreeCreation.None)
                    {
                        dialog.SetOnCloseEvent(() =>
                        {
                            FreeCreationUpLoadAsync("DRAFT", false);
                        });
                    }
                    else
                    {
                        dialog.SetOnCloseEvent(async () =>
                        {
                            await Facade.ShowWindowAsync("PopupUpload.Morton");
                            CheckCodeChangedAndUploadWork();
                        });
                    }
                    HandleDownloadSuccessAction();
                    dialog.SetCompileResult(null);
                }
                else
                {
                    var style = ("true" == questconfig.QuestConfig.GetDictConfigValue("deviceCodeFinalRun", "false") || _courseStartInfo.deviceCodeFinalRun) ?
                        0 : (_courseStartInfo.isFinalRun ? 12 : 9);
                    var desc = WindowContentText.Instance.Content("download_success");
                    var dialog = await Facade.ShowWindowAsync("PopupCompileTip.Morton", new object[] { 0, style, desc });
                    
                    HandleDownloadSuccessAction();
                    
#if BELLADEX
                    ReportLearningAnswer(answer);
#endif
                }
                if (!_isHomework)
                {
                    string rate = "0.5";
                    CommitAnswer(answer, param);
                    ShowNetRank(rate);
                }
                else
                {
                    CommitAnswer(answer, param);
                }
            }
            else
            {
                ShowCompileTipPop();
            }
        }

        protected override void UpdateShareNodeStatus()
        {
            base.UpdateShareNodeStatus();
            var isInShareNode = _courseProxy.IsInShareNode();
            _titleBar.GetController("nodetype").selectedIndex = isInShareNode ? 1 : 0;
        }
        
        protected override async FSTask<bool> IsCodeChanged()
        {
            return true;
        }
        
        protected override async FSTask<bool> IsViewChanged()
        {
            return true;
        }

        protected override async void FreeCreationUpLoadAsync(string status, bool tips = true)
        {
            _courseStartInfo.draftUrl = string.Empty;
            await SaveAsync(true, null, true, "");
            
            if(String.IsNullOrEmpty(_courseStartInfo.draftUrl)) return;
            
            var language = "Python";
            int category = 2;

            var api = WebAPI.Instance;
            var freeCreationProxy = VeryFacade.Instance.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
            await api.CommitFreeCreation(1, status,
                _appProxy.UserId, _courseStartInfo.draftUrl,2,
                "GAMEPAD", freeCreationProxy.CurEnterMineFreeCreation == null ? 0 : freeCreationProxy.CurEnterMineFreeCreation.Id, inputTitle.text,
                language, _courseStartInfo.freeCreationCover, "", category);
            if (api.errorCode == 0)
            {
                _originFreeCreationTitle = inputTitle.text;
                var data = api.requestedData["data"];
                if (tips)
                {
                    if (status == "DRAFT")
                    {
                        Facade.SendNotification("EVENT_UPLOAD_END");
                        Facade.ShowWindowAsync("PopupUploadResult.Morton",new object[]{0});
                    }
                    else
                    {
                        await Facade.ShowWindowAsync("PopupFreeCreationFinish.Morton", new object[] { null, 2 });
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
                //创作成功之后
                if (freeCreationProxy.CurEnterMineFreeCreation == null)
                {
                    freeCreationProxy.CurEnterMineFreeCreation = new FreeCreationMineListItem(data);
                    freeCreationProxy.SetFreeCreationMineRedTips(freeCreationProxy.CurFreeCreationType, true);
                }
            }
            else
            {
                freeCreationProxy._reSubmitFreeCreationWork(status);
            }
        }

        private void TryFillLastSavedDraftUrl()
        {
            var lastBuilder = QueryCachedCommitAnswerParamBuilder(false);
            UnityEngine.Debug.Log($"[46013] 使用历史草稿填充学情数据 [draftUrl：{_courseStartInfo.draftUrl}]");
            if (lastBuilder != null && string.IsNullOrWhiteSpace(lastBuilder.ProjectUrl))
            {
                lastBuilder?.SetProjectUrl(_courseStartInfo.draftUrl);
            }
        }
        
        private void ConsumeAnswerParamBuilder(AnswerBuildParam.Builder builder)
        {
            if(_answerParamBuilders.Contains(builder))
            {
                _answerParamBuilders.Remove(builder);
            }
        }
        
        private AnswerBuildParam.Builder QueryCachedCommitAnswerParamBuilder(bool autoNew = true)
        {
            if(_answerParamBuilders.Count > 0)
            {
                UnityEngine.Debug.Log($"[46013] 查询当前缓存Builder数量：[{_answerParamBuilders.Count}]");
                if (_answerParamBuilders.Count > 1)
                {
                    UnityEngine.Debug.LogError($"<color=#ff0000>[46013] 缓存Builder数量超过1, current: [{_answerParamBuilders.Count}]</color>");
                }

                var builder = _answerParamBuilders[0];
                return builder;
            }
            else if (autoNew)
            {
                UnityEngine.Debug.Log("[46013] 没有缓存的Builder，新建一个.");
                var builder = AnswerBuildParam.Builder.NewBuilder();
                CacheCommitAnswerParamBuilder(builder);
                return builder;
            }
            return null;
        }

        private void CacheCommitAnswerParamBuilder(AnswerBuildParam.Builder builder)
        {
            if(_answerParamBuilders.Count > 0)
            {
                UnityEngine.Debug.LogError($"<color=#ff0000>[46013] 尚有缓存的builder没有使用，数量[{_answerParamBuilders.Count}]</color>");
            }
            _answerParamBuilders.Insert(0, builder);
        }

        private void ClearCachedAnswerParamBuilder()
        {
            UnityEngine.Debug.Log($"<color=#ff00ff>[46013] 清除所有缓存的Builder，数量: [{_answerParamBuilders.Count}]</color>");
            _answerParamBuilders.Clear();
        }
        
        private IQuestionAnswer BuildAnswer(AnswerBuildParam param)
        {
            var answer = AnswerBuider.Invoke(param.ProjectUrl, param.SaveType, param.IsRight, param.ErrorInfo, param.BlockCnt, param.RunTimes);
            return answer;
        }

        private IQuestionAnswer BuildAnswer(string projectUrl, int saveType, int isRight, string errorInfo, int blockCnt, int runTimes)
        {
            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_ide_snapshot", new JsonData
            {
                ["sceneId"] = _courseProxy.LearningProxy.CurrentSceneId,
                ["url"] = projectUrl,
                ["save_type"] = saveType,
                ["challange"] = GetChallengeName()
            }));
            JsonData question = new JsonData();
            question["title"] = _courseStartInfo.courseName;
            return new CppHardwreAnswer(projectUrl, "hardware-cplusplus", question, isRight, errorInfo, blockCnt, runTimes);
        }
        
        private void TryCommitCurrentQuestionAnswer(AnswerBuildParam.Builder builder, bool consumeBuilder = true)
        {
            if(builder == null)
            {
                UnityEngine.Debug.Log("<color=#ff0000>[46013] Builder为空，不提交！</color>");
                return;
            }
            if(builder.IsRight == -1 || builder.SaveType == -1 || !builder.EventTypeUpdated)
            {
                UnityEngine.Debug.Log($"<color=#ff0000>[46013] Builder状态不全，不提交！\n" +
                                      $"[IsRight:{builder.IsRight}] " +
                                      $"[SaveType:{builder.SaveType}] " +
                                      $"[EventTypeUpdated:{builder.EventTypeUpdated}]\n" +
                                      $"[ProjectUrl:{builder.ProjectUrl}]</color>");
                UnityEngine.Debug.Log($"[46013][draftUrl]【{_courseStartInfo.draftUrl}】");
                return;
            }
            if (string.IsNullOrEmpty(builder.ProjectUrl) && string.IsNullOrEmpty(OssHelper.LastOssURL))
            {
                return;
            }
            try
            {
                if(consumeBuilder && !string.IsNullOrEmpty(builder.ProjectUrl))
                {
                    ConsumeAnswerParamBuilder(builder);
                }
                builder.SetRunTimes(_clickDownloadCount);
                var param = builder.Build();
                
                if (string.IsNullOrEmpty(builder.ProjectUrl))
                {
                    param.ProjectUrl = OssHelper.LastOssURL + "?uploading=true";
                }
                
                var answer = BuildAnswer(param);
                if (string.IsNullOrEmpty(builder.ProjectUrl))
                {
                    answer.IsCompleted = false;
                }
                else
                {
                    answer.IsCompleted = true;
                }
                CommitAnswer(answer, param);
            }
            catch (Exception e)
            {
                if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                {
                    _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id, _courseProxy.CurQuestion.template.name, 2007, e.ToString());
                }
                UnityEngine.Debug.LogError($"<color=#ff0000>[46013] 提交当前问题答案时发生错误：{e.Message}</color>");
            }
        }
        
        private void CommitAnswer(IQuestionAnswer answer, AnswerBuildParam asbParam)
        {
            _courseProxy.CurQuestion?.CommitAnswer(answer, asbParam.CommitEventType);
            UnityEngine.Debug.Log($"<color=#00ff00>[46013] 提交当前问题答案结束 [{asbParam.CommitEventType}]\n"+
                                 $"[运行结果：({asbParam.IsRight})] \n"+
                                 $"[ProjectUrl: {asbParam.ProjectUrl}]</color>");
        }
        
        public async FSTask<byte[]> GetCodeBytes()
        {
            return null;
        }

        private void SetConvertResult(string resultBase64)
        {
            Debug.Log($"CppHardwareViewController-SetConvertResult {resultBase64}");
            try
            {
                string result = Base64Decoder.Decode(resultBase64);
                _cppToPythonConvertResult.isConverting = false;
                _cppToPythonConvertResult.errorCode = ConvertResult.Error_0;
                _cppToPythonConvertResult.result = result;
            }
            catch (Exception e)
            {
                Debug.LogError($"CppHardwareViewController-SetConvertResult exception {e.ToString()}");
                _cppToPythonConvertResult.isConverting = false;
                _cppToPythonConvertResult.errorCode = ConvertResult.Error_101;
            }
        }
        
        private void SetConvertError(string errorBase64)
        {
            Debug.Log($"CppHardwareViewController-SetConvertError {errorBase64}");
            try
            {
                var error = Base64Decoder.Decode(errorBase64);
                Debug.Log($"CppHardwareViewController-SetConvertError {error}");
                _cppToPythonConvertResult.isConverting = false;
                _cppToPythonConvertResult.errorCode = ConvertResult.Error_1;
                _cppToPythonConvertResult.result = error;
            }
            catch (Exception e) {
                Debug.LogError($"CppHardwareViewController-SetConvertError exception {e.ToString()}");
                _cppToPythonConvertResult.isConverting = false;
                _cppToPythonConvertResult.errorCode = ConvertResult.Error_102;
            }
        }

        public void RegisterWebFunctions()
        {
            if (_ideBrowser == null)
            {
                Debug.LogError("CppHardwareViewController-RegisterWebFunctions idebrowser is null");
                return;
            }
            _ideBrowser.RegisterFunction("window.SetConvertResult", (resultJson) =>
            {
                SetConvertResult((string)resultJson[0]);
            });
            _ideBrowser.RegisterFunction("window.SetConvertError", (resultJson) =>
            {
                SetConvertError((string)resultJson[0]);
            });
        }

        private void OnBrowserMessageReceived(string path, Dictionary<string, string> args)
        {
            Debug.Log($"CppHardwareViewController-OnBrowserMessageReceived {path}");
            if (path == "window.SetConvertResult")
            {
                if (args.TryGetValue("param1", out string resultStr))
                {
                    SetConvertResult(resultStr);
                }
            }
            else if (path == "window.SetConvertError")
            {
                if (args.TryGetValue("param1", out string resultStr))
                {
                    SetConvertError(resultStr);
                }
            }
        }

        private void HandleJsPostUnityFunc(string postParms)
        {
            if(string.IsNullOrEmpty(postParms))return;
            var dict = new Dictionary<string, string>();
            string[] datas = postParms.Split('&');
            for (int i = 0; i < datas.Length; i++)
            {
                string[] data = datas[i].Split('=');
                if (data.Length >= 2)
                {
                    string param_data = string.Empty;
                    if (data.Length > 2)
                    {
                        for (int j = 1; j < data.Length; j++)
                        {
                            param_data += (j > 1 ? "=" : "") + data[j];
                        }
                        dict[data[0]] = param_data;
                    }
                    else
                    {
                        dict[data[0]] = data[1];
                    }
                }

            }
            if (dict.ContainsKey("func"))
            {
                var path = dict["func"].ToString();
                _ideBrowser?.OnMessageReceived?.Invoke(path, dict);
            }
        }

        public async void ShowRuntimeErrorPop(string desc, string tip = "")
        {
            onlineCompileTaskQuene?.Stop();
            if (Facade.GetView("PopupHardwareCompileTip.Hardware") == null)
            {
                var style = string.IsNullOrWhiteSpace(tip) ? 3 : 4;
                var result = await Facade.ShowWindowAsync("PopupHardwareCompileTip.Hardware", new object[] { style, desc, "硬件运行报错", tip });
            }
            else
            {
                var data = new JsonData();
                data["style"] = string.IsNullOrWhiteSpace(tip) ? 3 : 4;
                data["desc"] = desc;
                data["title"] = "硬件运行报错";
                data["tip"] = tip;
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE", data);
            }
        }

        private void OnConnectStateChanged(bool isConnected, int missionHeight)
        {
            if (_hardwareInited && DownloadButtonEnabled != isConnected)
            {
                _courseProxy?.LearningProxy?.ReportHardwareInfo(isConnected ? "connect" : "disconnect", "cppDownload", HardwareManager.Instance.GetBoardShowName(_courseStartInfo.matchBoard));
            }
            DownloadButtonEnabled = isConnected;
            
            _missionView.GetController("hardware").SetSelectedIndex(missionHeight);
            if (missionHeight != _lastHeight)
            {
                InitMissionView(_btnTheme.GetController("theme").selectedIndex == 1);
                _lastHeight = missionHeight;
            }
        }

        private void InitAirTestJavaScript(EmbeddedBrowser browser)
        {
            var jsIframe = @"window.SetIframeDomInfo=function(domInfo) {
                var jsonData = {
                    key : 'SetIframeDomInfo',
                    value : domInfo
                };
                __OnH5Msg(jsonData);
            };";
            if (browser == null) return;
            
            browser.EvaluateJavaScript(jsIframe);
        }

        private void OnH5Msg(JsonData data)
        {
            var key = data.ReadString("key");
            var value = data.ReadString("value");
            if (key == "SetIframeDomInfo")
            {
                setIframeDomInfoDelegate?.Invoke(value);
            }
        }

        public override GComponent GetDifficultyCom()
        {
            return _titleBar.GetChild("difficulty").asCom;
        }

        public override void SetDifficultyVisible(bool visible)
        {
            _titleBar.GetController("showDifficulty").SetSelectedPage(visible ? "true" : "false");
        }

        public override void SetGoldVisible(bool visible)
        {
			_titleBar.GetController("showGold").SetSelectedPage(visible ? "true" : "false");
        }

        public override GComponent GetGoldLabel()
        {
            return _titleBar.GetChild("gold").asCom;
        }

        public override void UpdateGoldLabelType(Question question)
        {
            this.SetGoldLabelType(_isHomework ? "homeworkDownload" : "download");
        }

        public override int GetWrongTimes()
        {
            return _questionTemplate.WrongTimes;
        }

        public override void FillBehaviourInfo(Question question)
        {
            if (_questionTemplate != null && question != null)
            {
                var info = new BehaviorInfo
                {
                    isFirstTry = (_questionTemplate.WrongTimes < 1 && question.IsRight == 1) ? 1 : 0
                };
                question.behaviorInfo = info;
            }
        }

        protected override void SetSubmitBtnSaving(bool saving)
        {
            _btnComplete.GetController("saveState").SetSelectedPage(saving ? "saving" : "normal");
        }

        protected override void ShowSubmitBtnSaveSuccess()
        {
            _btnComplete.GetController("saveState").SetSelectedPage("success");
        }

        public static readonly string[] notificationInterests =
        {
            "EVENT_COMMIT_HOMEWORK",
            "APP_RESUME",
            "APP_SHUTDOWN",
            "EVT_IDE_ENTERED",
            "EVT_MAGIC_PYTHON_NOTICE_RESULT",
            "EVT_CHALLENGE_COMPLETE_COUNT_DOWN_END",
            "EVT_FILE_TREE_ITEM_DOUBLE_CLICKED",
            "EVT_RENAME_FILE_END",
            "EVT_DELETE_FILE",
            "EVT_RENAME_FILE",
            "EVT_UPDATE_KEYBOARD_STATE",
            "EVT_UPDATE_KEYBOARD_TYPE",
            "EVT_AUTO_RUN_SCRATCH",
            "EVT_SHOW_DRAVILIX_KEYBOARD_TIP",
            "EVT_CHANGE_KEYBOARD_SETTING",
            "EVT_WEB_IDE_SHOW_HINT",
            "EVT_ON_POPUP_TASK_CLOSE",
            "EVT_ONLINE_COMPILE_SHOW_ERROR"
        };
        
        private void SetEditorStringIfSystemKeyboard(string txt)
        {
            if (!_quickInput.useDiyKeyboard)
                SetEditorString(txt);
        }
        
        private async Task<string> GetDomInfo(string xPath, string browserName, int iframe)
        {
            xPath = Base64Decoder.Base64Encode(xPath);
            var airTestStr = "\"" + xPath + "\"";
            var domInfo = string.Empty;
            var isFinishGetData = false;
            var waitTime = 0;
            EmbeddedBrowser targetBrowser = null;
            switch (browserName)
            {
                case "ide":
                    targetBrowser = _ideBrowser;
                    break;
                default: break;
            }

            setIframeDomInfoDelegate = null;
            if (iframe == 1)
            {
                setIframeDomInfoDelegate = (data) =>
                {
                    if (!UnityEngine.Application.isMobilePlatform)
                    {
                        data = System.Uri.UnescapeDataString(data);
                    }
                    domInfo = data;
                    isFinishGetData = true;
                };
            }

            targetBrowser?.EvaluateJavaScript(
                $"GetDomInfo({airTestStr},{iframe})",
                data =>
                {
                    if (iframe == 0)
                    {
                        domInfo = data;
                        isFinishGetData = true;
                    }
                });
            
            while (!isFinishGetData && waitTime < 3000)
            {
                waitTime += 200;
                await FSTask.Delay(200);
            }

            if (waitTime >= 3000)
            {
                Debug.Log("AirTest GetDomInfo time out");
            }

            domInfo = Base64Decoder.Decode(domInfo);
            return domInfo;
        }

        private async Task<string> GetCodeFilesJson()
        {
            var cppCodes = await SaveEditingFile();
            await CppToPython(cppCodes);
            Debug.Log(TAG + $" convert result: errCode:{_cppToPythonConvertResult.errorCode}, result:{_cppToPythonConvertResult.result}");
            string pyCodes = string.Empty;
            switch (_cppToPythonConvertResult.errorCode)
            {
                case ConvertResult.Error_0:
                    pyCodes = _cppToPythonConvertResult.result;
                    break;
            }

            var directoryPath = GetCacheDirectoryPath();
            var allFiles = Directory.GetFiles(directoryPath, "*.py", SearchOption.AllDirectories);
            var codesJson = new JsonData();
            codesJson.SetJsonType(JsonType.Array);
            foreach (var file in allFiles)
            {
                var oneFile = new JsonData();
                var fileName = Path.GetFileName(file);
                oneFile["name"] = fileName;
                var code = File.ReadAllText(file);
                oneFile["content"] = Base64Decoder.Base64Encode(code);
                codesJson.Add(oneFile);
            }

            pyCodes = AssembleCodes(pyCodes);
            var mainFile = new JsonData();
            mainFile["name"] = "main.py";
            mainFile["content"] = Base64Decoder.Base64Encode(pyCodes);
            codesJson.Add(mainFile);

            return codesJson.ToJson();
        }

        private void FinishExaminationAndJump(int sid)
        {
            _courseProxy.CurQuestion.examination.IsFinish = true;
            _courseProxy.Player.ForceReportEndEvent(_courseProxy.CurQuestion.examination);
            Jump2Scene(sid);
        }
    }
}

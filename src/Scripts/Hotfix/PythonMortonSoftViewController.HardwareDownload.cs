using System;
using System.IO;
using System.Text;
using FairyGUI;
using UnityEngine;
using ScratchIDE.Proxy;
using Scripts.Hotfix.Proxies;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using Scripts.Application;
using LitJson;
using DG.Tweening;
using Scripts.Hotfix.Hardware;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using Cysharp.Threading.Tasks;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        Dravilix.Morton3D.Player.IQuestionAnswer BuildAnswer(string projectData, string captureUrl, int saveType, int runTimes, int isRight, string errorInfo,
                                                        string projectExtendJson, string projectExtendJsonMD5, string errorType, int blockCnt)
        {
            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_ide_snapshot",
                    new JsonData { ["sceneId"] = _courseProxy.LearningProxy.CurrentSceneId, ["url"] = projectData, ["save_type"] = saveType, ["challange"] = GetChallengeName()
                    , ["errorInfo"] = errorInfo, ["errorType"] = errorType }, 0));
            return new Dravilix.Morton3D.Player.PythonSoftAnswer(_isHomework, projectData, webH5SnapshotUrl, captureUrl, runTimes, "PYTHON", _pythonComminInfo.courseName, _pythonComminInfo.ideType,
                                                               isRight, errorInfo, projectExtendJson, projectExtendJsonMD5, errorType, blockCnt, aiSesssionIds, _pythonComminInfo);
        }

        private Dravilix.Morton3D.Player.IQuestionAnswer BuildAnswer(AnswerBuildParam param)
        {
            var answer = AnswerBuider.Invoke(param.ProjectUrl, param.CaptureUrl, param.SaveType, param.RunTimes, param.IsRight, param.ErrorInfo,
                param.projectExtendJson, param.projectExtendJsonMD5, param.ErrorType, param.BlockCnt);
            return answer;
        }

        private int GetIsRightStatus(bool isPass)
        {
            int isRight = 0;
            if (_pythonComminInfo.ideType == PythonSoftIdeType.OJ)
            {
                isRight = isPass ? 1 : 0;
            }
            else
            {
                if (isDebugMode)
                {
                    isRight = isPass ? 2 : 0;
                }
                else if (!isDebugMode)
                {
                    isRight = isPass ? 1 : 0;
                }
            }
            return isRight;
        }

        private void TryCommitCurrentQuestionAnswer(AnswerBuildParam.Builder builder, bool consumeBuilder = true)
        {
            if (builder == null)
            {
                Debug.Log("<color=#ff0000>[46013] Builder为空，不提交！</color>");
                return;
            }
            
            if (builder.IsRight == -1 ||
                builder.SaveType == -1 ||
                !builder.EventTypeUpdated)
            {
                Debug.Log("<color=#ff0000>[46013] Builder状态不全，不提交！\n" + 
                            $"[IsRight:{builder.IsRight}] " +
                            $"[SaveType:{builder.SaveType}] [EventTypeUpdated:{builder.EventTypeUpdated}]\n" +
                            $"[ProjectUrl:{builder.ProjectUrl}]</color>");
                return;
            }

            // OSS 都没有上传成功过，不提交
            if (string.IsNullOrEmpty(builder.ProjectUrl) && string.IsNullOrEmpty(OssHelper.LastOssURL))
            {
                return;
            }

            try
            {
                // 提交了，就没必要缓存了
                if (consumeBuilder && !string.IsNullOrEmpty(builder.ProjectUrl))
                {
                    ConsumeAnswerParamBuilder(builder);
                }

                builder.SetRunTimes(runClickTimes);
                var param = builder.Build();

                if (string.IsNullOrEmpty(builder.ProjectUrl))
                {
                    param.ProjectUrl = $"{OssHelper.LastOssURL}?uploading=true";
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
                    _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id, _courseProxy.CurQuestion.template.name, 2007, e.ToString(), true);
                }
                SendLiveCourseSavingStatus(LiveCourseMorton.LiveCourseIDESaveStatus.Failed);
                Debug.LogError("<color=#ff0000>[46013] 提交当前问题答案时发生错误：" + e.Message + "</color>");
            }
        }

        private void CommitAnswer(Dravilix.Morton3D.Player.IQuestionAnswer answer, AnswerBuildParam asbParam)
        {
            _courseProxy.CurQuestion?.CommitAnswer(answer, asbParam.CommitEventType);
        }

        public async FSTask<bool> IsCodeOrFileChanged()
        {
            if (await IsCodeChanged())
            {
                return true;
            }

            if(_isHomework) return false;
            var hashStr = await PythonBlockUtil.GetBlocksMd5Hash(answerAsyncBridge);
            var md5StrLocal = GetCodeHashKey();
            var md5StrDataModel = _courseProxy?.CurQuestion?.SaveInfo.saveHashKey;
            var changed = md5StrLocal != md5StrDataModel;
            return changed;
        }

        protected override async FSTask<bool> IsCodeChanged()
        {
            await LoadingDataBaseSaveInfo();

            var baseHash = _courseProxy?.CurQuestion?.SaveInfo?.saveHashKey;
            var currentHash = GetCodeHashKey();
            var hashChange = baseHash != currentHash;
            HotLog.Info($"[46013] IsCodeOrFileChanged baseHash remote:{baseHash}");
            HotLog.Info($"[46013] IsCodeOrFileChanged baseHash:{currentHash}");
            return hashChange;
        }

        private void OnClickBtnFreeCreationSubmit()
        {
            if (!CheckIdeIsReady()) return;
            var freeCreationProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
            
            UniversalEventTrack.TrackPythonSoftFreeCreationClickSubmit(freeCreationProxy.CurCreationModel);
            FreeCreationUpLoadAsync("PUBLISHED");
        }

        public async FSTask ResetBrowerVisible()
        {
            await UniTask.DelayFrame(2);
            if(IsWebBrower) _embeddedBrowser.SetVisible(true);
        }

        protected override async void FreeCreationUpLoadAsync(string status, bool tips = true)
        {
            _pythonComminInfo.draftUrl = string.Empty;
            await SaveAsync(true, null, false, "");
            if (string.IsNullOrEmpty(_pythonComminInfo.draftUrl)) return;
            string language = "Python";
            int category = 1;
            var api = WebAPI.Instance;
            var freeCreationProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
            var inputT = TitleBarController.InputTitle;
            await api.CommitFreeCreation(1, status, _appProxy.UserId, _pythonComminInfo.draftUrl,
                2, "GAMEPAD", freeCreationProxy.CurEnterMineFreeCreation == null ? 0 : freeCreationProxy.CurEnterMineFreeCreation.Id,
                inputT.text, language, _pythonComminInfo.freeCreationCover, "", category);
            if (api.errorCode == 0)
            {
                var data = api.requestedData["data"];
                if (tips)
                {
                    if (status == "DRAFT")
                    {
                        Facade.SendNotification("EVENT_UPLOAD_END");
                        await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 0 }, true);
                        UIUtil.EndCaptureWebView(3);
                    }
                    else
                    {
                        await Facade.ShowWindowAsync("PopupFreeCreationFinish.Morton", new object[] { null, 2 }, true);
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
        #region 点击退出
        protected override void AskExitViewHomeworkClickAsync()
        {
            if (IsAvatarOrPtoS && !scratchIdeIsReady && _isEditHomework)
            {
                Facade.ShowHint("等待舞台区加载完成....");
            }
            else base.AskExitViewHomeworkClickAsync();
        }


        #endregion

        #region 硬件控制

        private void OnConnectStateChanged(bool isConnected, int missionHeight)
        {
            if (_pythonComminInfo.hardwareMode == 0)
            {
                // 离线
                _hardwareController.SetSelectedIndex(0);
                _pythonQuickInput?.UpdateGrayState(_hardwareController.selectedIndex == 2);
                return;
            }

            if (_hardwareInited && _hardwareController.selectedIndex == 1 != isConnected)
            {
                if (_pythonComminInfo.controlBoardType != DravilixAI.BOARD_INFO.BoardName)
                {
                    _courseProxy?.LearningProxy?.ReportHardwareInfo(isConnected ? "connect" : "disconnect",
                        _pythonComminInfo.hardwareMode == 1 ? "pythonRealtime" : "pythonDownload",
                        HardwareManager.Instance.GetBoardShowName(_pythonComminInfo.controlBoardType));
                }
            }
            else
            {
                _hardwareInited = true;
            }
            
            _hardwareController.SetSelectedIndex(isConnected ? 1 : 2);
            _pythonQuickInput.UpdateGrayState(_hardwareController.selectedIndex == 2);
            missionHeight = missionHeight < 6 ? missionHeight : 0;
            if (_missionHeight != missionHeight)
            {
                _missionView.GetController("hardware").SetSelectedIndex(missionHeight);
            }
            _missionHeight = missionHeight;
        }

        /// 传给h5数据，用于初始化提示语等信息
        private void OnH5Msg(JsonData data)
        {
            var key = data.ReadString("key");
            var value = data.ReadString("value");
            if (key == "SetIframeDomInfo")
            {
                setIframeDomInfoDelegate?.Invoke(value);
            }
        }
        #endregion

        #region 底部状态栏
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
            base.UpdateGoldLabelType(question);
            if (_pythonComminInfo.ideType == PythonSoftIdeType.OJ)
            {
                this.SetGoldLabelType(_isHomework ? "homeworkOJ" : "ojIde");
            }
            
        }

        public override int GetWrongTimes()
        {
            if (_courseProxy.CurQuestion?.template is CodeQuestionTemplate codeQuestionTemplate)
            {
                return codeQuestionTemplate.WrongTimes;
            }
            return default;
        }

        /// 记录第一次的执行结果
        public override void FillBehaviourInfo(Question question)
        {
            if (question is {template: CodeQuestionTemplate})
            {
                var behaviourInfo = new BehaviorInfo();
                behaviourInfo.isFirstTry = question.ErrorCount2 < 1 && question.IsRight == 1 ? 1 : 0;
                question.behaviorInfo = behaviourInfo;
            }
        }
        #endregion

        #region 语法配置

        /// <summary> 获取js代码内容，结果返回给调用callback </summary>
        async private FSTask<string> GetJSonByJs()
        {
            var tcs = new FSTaskCompletionSource<string>();

            VeryAssetUtil.LoadAssetAsync<TextAsset>("Grammar", "grammar_config", GlobalDefine.SceneNameUI, (asset, error) =>
            {
                tcs.SetResult(asset.bytes.ToAString());
            });
            return await tcs.Task;
        }
        
        public async FSTask<LitJson.JsonData> GetGrammarJsonData()
        {
            if (_pythonComminInfo.ideType != PythonSoftIdeType.OJ)
            {
                return new LitJson.JsonData();
            }
            var tcs = new FSTaskCompletionSource<LitJson.JsonData>();
#if !UNITY_EDITOR && UNITY_WEBGL && !UNITY_IPHONE
            _embeddedBrowserProxy.Eval("getGrammarConfigJson", new LitJson.JsonData());//h5传值
            string grammarConfig = null;
            var ret = await TimeOutCheck(() =>
            {
                grammarConfig = _embeddedBrowserProxy.GetGrammarConfigJson();
                return !string.IsNullOrEmpty(grammarConfig);
            }, 3);
            if(ret)
            {
                tcs.SetResult(LitJson.JsonMapper.ToObject(grammarConfig));
            }
            else
            {
                tcs.SetResult(null);
            }
#else
            tcs.SetResult(null);
#endif
            return await tcs.Task;
        }


        /// <summary>
        /// 初始化语法配置
        /// </summary>
        /// <param name="embeddedBrowser">H5的嵌入式浏览器</param>
        /// <param name="jsPath">H5的js文件路径</param>
        async private FSTask<bool> InitGrammarConfig(EmbeddedBrowser embeddedBrowser, string jsPath, byte[] jsContent = null)
        {
            string grammarConfig = null;
            var ret = await TimeOutCheck(() =>
            {
                return !string.IsNullOrEmpty(grammarConfig);
            }, 3);
            var jd = new LitJson.JsonData();
            if (!ret)
            {
                grammarConfig = jsContent == null ? await GetJSonByJs() : jsContent.ToAString();
            }
            jd = LitJson.JsonMapper.ToObject(grammarConfig);
            if (jd == null)
            {
                // 防止两个难度一起报错，影响玩家学习体验，因此先删除该内容
                grammarConfigData = string.Empty;
                return false;
            }
            else
            {
                if (jd.ContainsKey("reg"))
                {
                    var regArray = jd["reg"];
                    var regCount = regArray.Count;
                    regConfigList.Clear();
                    for (var i = 0; i < regCount; i++)
                    {
                        var regData = regArray[i];
                        var regClass = Activator.CreateInstance(Type.GetType(regData["method"].ToString()), regData["check_params"]);
                        regConfigList.Add((IRegConfig)regClass);
                    }
                }

                grammarConfigData = grammarConfig;
                return true;
            }
        }

        async private FSTask<bool> InitGrammarConfigByServer()
        {
            if (_pythonComminInfo.ideType != PythonSoftIdeType.OJ)
            {
                return false;
            }

            string jsonData = null;
            var hasKillUrlCacheJson = PlayerPrefs.HasKey(killSpecialRegCacheKey);
            if (hasKillUrlCacheJson)
            {
                try
                {
                    var cacheJsonStr = PlayerPrefs.GetString(killSpecialRegCacheKey);
                    var cacheJson = JsonMapper.ToObject(cacheJsonStr);
                    var cacheUrl = cacheJson["url"].ToString();
                    var cacheTime = long.Parse(cacheJson["time"].ToString());
                    var disTime = DateTimeOffset.FromUnixTimeSeconds(CommonUtils.GetTimeStamp()).LocalDateTime - DateTimeOffset.FromUnixTimeMilliseconds(cacheTime).LocalDateTime;
                    var minutesGap = disTime.TotalMinutes;
                    if (minutesGap < 20)
                    {
                        jsonData = cacheJson["json"].ToString();
                        killSpecialRegJsonUrl = cacheUrl;
                    }
                }
                catch (Exception e)
                {
                    killSpecialRegJsonUrl = null;
                }
            }

            WWW www;
            if (string.IsNullOrEmpty(jsonData))
            {
                killSpecialRegJsonUrl = _pythonComminInfo.grammarJudgementUrl;
                www = new WWW(killSpecialRegJsonUrl);
            }
            else
            {
                _loadJsonJsonSucc = true;
                www = null;
            }

            var ret = false;
            if (!string.IsNullOrEmpty(killSpecialRegJsonUrl))//课件解析后将会删除外部语法检查文件的下载链接
            {
                void LoadJsonSucc()
                {
                    if (_reSendGrammar)// 如果比较慢的加载到了,就放弃服务器数据, 因为从H5那获得的数据比较快, 从H5校验可以1秒内完成
                    {
                        _reSendGrammar = false;
                        LoadJsonCallBack(jsonData, killSpecialGrammerKeyList, regConfigList);
                        var jdCache = new JsonData();
                        jdCache["url"] = killSpecialRegJsonUrl;
                        jdCache["time"] = CommonUtils.GetTimeStamp().ToString();
                        jdCache["json"] = jsonData;
                        PlayerPrefs.SetString(killSpecialRegCacheKey, JsonMapper.ToJson(jdCache));
                        ret = true;
                    }
                }

                if (_loadJsonJsonSucc)
                {
                    LoadJsonSucc();
                }

                while (!string.IsNullOrEmpty(killSpecialRegJsonUrl))//从服务器下载外部语法检查文件
                {
                    if (www != null && !string.IsNullOrEmpty(www.error))
                    {
                        HotLog.Info("<color=#00ff00>getSpecialGrammarConfig, cannot find config file </color>");
                    }
                    // set loadSpecialRestrictedGrammarCnt to wait for lua data to sync
                    if (_loadJsonJsonSucc && _loadSpecialRestrictedGrammarCnt > 0)
                    {
                        HotLog.Info($"<color=#00ff00>getSpecialGrammarConfig, loadSpecialRestrictedGrammarCnt:{_loadSpecialRestrictedGrammarCnt} </color>");
                        _loadSpecialRestrictedGrammarCnt = 0;
                        LoadJsonSucc();
                        break;
                    }
                    if (www != null && www.isDone && !_loadJsonJsonSucc)
                    {
                        HotLog.Info($"<color=#00ff00>getSpecialGrammarConfig, www success: {www.bytes.Length} </color>");
                        jsonData = EncodingHelper.UTF8ByteToString(www.bytes);
                        // success
                        _loadJsonJsonSucc = true;
                        LoadJsonSucc();
                        break;
                    }
                    await UniTask.DelayFrame(1);
                }
            }
            HotLog.Info($"<color=#00ff00>getSpecialGrammarConfig, ret: {ret}</color>");
            return ret;
        }

        #endregion

        #region 硬件下载
        private bool IsWifiMode => _pythonComminInfo?.controlBoardType == DravilixAI.BOARD_INFO.BoardName;

        private void OnHardwareDownloadCreate()
        {
            _btnDownload = _rootView.GetChild("btn_download").asButton;
            _btnDownload.SetClick(OnClickBtnDownload);
            ControlBoardResetBytes = Encoding.UTF8.GetBytes(ControlBoardResetPython);
            ControlBoardResetBase64String = Convert.ToBase64String(ControlBoardResetBytes);
            CachePath = UnityEngine.Application.persistentDataPath + "/python/cache";
            CachePath += $"/{_appProxy.UserId}";
            if (!Directory.Exists(CachePath))
            {
                Directory.CreateDirectory(CachePath);
                File.WriteAllText(CachePath + "/注意.txt", "这个目录存放了python课的代码，删除后，以前编写的python代码都将会消失。");
            }
        }

        private void OnHardwareDownloadRegister()
        {
            // 多点下载，下载模式播报按钮界面显示
            if (_pythonComminInfo.hardwareMode == 2)
            {
                var isShareMission = false;
                if (_courseProxy != null)
                {
                    isShareMission = _courseProxy.IsInShareNode();
                }
                
                if (!_pythonComminInfo.isHomework && !isShareMission)
                {
                    _showFinshCtrl.SetSelectedPage("true");
                    var isNextQuestUnlocked = false;
                    var courseGame = _courseProxy?.Player?.Course;
                    if (courseGame != null)
                    {
                        isNextQuestUnlocked = courseGame.IsNextSceneUnlocked();
                    }
                    _btnFinish.touchable = isNextQuestUnlocked;
                    _btnFinish.GetController("gray").SetSelectedPage(!isNextQuestUnlocked ? "true" : "false");
                }
            }
            if (_pythonComminInfo != null && IsWifiMode)
            {
                var boardInfo = HardwareManager.Instance.ControlBoardBuilder[_pythonComminInfo.controlBoardType];
                _showMicCamBtnsCtrl.SetSelectedPage("wifi");
                _connectWidgetWifi = new HardwareConnectWidgetWifi(this, _rootView.GetChild("connectWidgetWifi").asCom,
                    boardInfo.BoardName, OnConnectStateChanged, OnDownloadFinish);
                _connectWidget = _connectWidgetWifi;
            }
        }

        public async void OnClickBtnDownload()
        {
            HotLog.LogTrack(TAG, "OnClickDownload");

            if (!CheckIdeIsReady())return;
            if (!isSyntaxCheckReady && GlobalDefine.IsUseNewLoading)
            {
                Facade.ShowHint("语法判定中....");
                return;
            }
            
            if (_closing || _downloading)
                return;
            if (Time.realtimeSinceStartup - lastClickRunTime > 3f)
            {
                lastClickRunTime = Time.realtimeSinceStartup;
            }
            else
            {
                return;
            }
            ClearConsole();
            CallJsCode("ClearErrorLine", "", true); //清空报错
            _courseProxy.LearningProxy.TrackHardwareDownloadClickEvent(_pythonComminInfo.controlBoardType, "",
                "local", IsWifiMode ? "wifi" : "connect_client");
             // 云端板点击下载的逻辑
            if (IsWifiMode)
            {
                var showName = HardwareManager.Instance.GetBoardShowName(_pythonComminInfo.controlBoardType);
                if (_hardwareController.selectedIndex == 2)
                {
                    Facade.SendNotification("EVT_IDE_SHOW_MSG_BOX");
                    var ret = 0;
                    if (!_connectWidgetWifi._hasBind)
                    {
                        ret = await VeryFacade.Instance.ShowWindowAsync("PopupHardwareMsgBoxCommon.Hardware", new object[] { "需要绑定你的" + showName, "你还没有绑定" + showName + "，快来绑定吧", "立即绑定" }, true);
                        if (ret == 1)
                        {
                            VeryFacade.Instance.ShowWindowAsync("PopupHardwareActionWifi.Hardware", new object[] { _pythonComminInfo.controlBoardType, false, "pythonDownload" }, true);
                        }
                    }
                    else
                    {
                        ret = await VeryFacade.Instance.ShowWindowAsync("PopupHardwareMsgBoxCommon.Hardware", new object[] { "你的" + showName + "不在线", "检查下" + showName + "是否已开机，网络是否正常后重试", "查看引导" }, true);
                        if (ret == 1)
                        {
                            VeryFacade.Instance.ShowWindowAsync("PopupHardwareActionWifi.Hardware", new object[] { _pythonComminInfo.controlBoardType, true, "pythonDownload", "guide" }, true);
                        }
                    }
                    return;
                }
            }
            else // USB 硬件下载
            {
                if (HardwareManager.Instance.HardwareStatus != global::ScratchIDE.Proxy.HardwareStatusEnum.HARDWARE_STATUS_CONNECT_SYNC)
                {
                    Facade.ShowHint("设备未连接，请先连接设备");
                    return;
                }

                // IWC-4142 低电量提示
                if (HardwareManager.Instance.Electricity == 3)
                {
                    var ret = await Facade.ShowWindowAsync("PopupHardwareMsgBox.Hardware", new object[] { "低电量提示", "当前主控板电量不足，下载后可能无法运行代码的完整效果，请及时充电", "知道了", "充电说明" }, true);
                    if (ret != 1)
                    {
                        var url = HardwareManager.Instance.GetBatteryVideo(_pythonComminInfo.controlBoardType);
                        Facade.ShowWindowAsync("PopupBatteryGuide.Hardware", new object[] { url }, true);
                    }
                    return;
                }
            }

            ClearCachedAnswerParamBuilder();
            QueryCachedCommitAnswerParamBuilder().SetSaveType(1)
                .SetCommitEventType(Dravilix.Morton3D.Player.EventBuilder.EventType.AutoSave);

            _replIdle = false;
            try
            {
                _downloading = true;
                GetCodes(async codes =>
                {
                    if (string.IsNullOrEmpty(codes))
                    {
                        var errorInfo = "代码长度为0";
                        var errorInfoJson = new JsonData { ["step"] = "regex", ["detail"] = errorInfo };
                        var asb = QueryCachedCommitAnswerParamBuilder();
                        asb.SetIsRight(0).SetErrorInfo(errorInfoJson.ToJson());
                        asb.SetRunErrorType(Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType.errorReg);
                        TryCommitCurrentQuestionAnswer(asb);
                        Facade.ShowHint(errorInfo);
                        _replIdle = true;
                        _downloading = false;
                        HardwareManager.Instance.SetError(5001, errorInfo, _pythonComminInfo.controlBoardType, "python");
                        return;
                    }

                    if(!_pythonComminInfo.isFreeCreation) codes = PythonSoftUtil.ReplaceChineseSymbol(codes); // 修复中文符号引起的问题
                    
                    SetEditorString(codes); //设置编辑器代码

                    if (!isDebugMode)
                    {
                        string valueStr = _pythonComminInfo.CheckRegBeforePlay(codes);
                        CheckRegBeforePlayDelegate?.Invoke(valueStr);
                        if (valueStr != null)
                        {
                            if (!_pythonComminInfo.isFreeCreation) await SaveAsync(false, "AutoSave", true, "");

                            CombineErrorToTerminalAndErrorBoxHardwareDownload(valueStr, false);

                            // 兼容没跑过代码的情况（相当基础的课程问题）
                            if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                            {
                                OssHelper.LastOssURL = _pythonComminInfo.draftUrl;
                            }

                            if (!_pythonComminInfo.isFreeCreation)
                            {
                                _courseProxy.LearningProxy.TrackClassCodeRunCodeEvent(_isHomework,false, RunCodeBlockName,
                                                                                 "learning_class_py_runCode");
                            }

                            _replIdle = true;
                            _downloading = false;
                            return;
                        }

                        preLineCount = 0;
                        rearLineCount = 0;
                        if (frontCode != null)
                        {
                            preLineCount = PythonSoftUtil.GetStringLineCount(frontCode);
                        }

                        codes = frontCode + studentCodeRetract + RebuidRetractCode(codes);
                        codeLineCount = PythonSoftUtil.GetStringLineCount(codes);
                        if (endCode != null)
                        {
                            rearLineCount = PythonSoftUtil.GetStringLineCount(endCode);
                        }
                        codes += endCode;
                    }

                    if (!IsExamPaper() && !_pythonComminInfo.isFreeCreation)
                    {
                        if(AppModule.IsInLiveCourse)
                            await SaveAsync(false, "AutoSave", true, "");
                        else
                        SaveAsync(false, "AutoSave", true, "");
                    }
                    if (_pythonComminInfo.controlBoardType == DravilixAI.BOARD_INFO.BoardName)
                    {
                        codes = AssembleCodes(codes, true);
                        var codesBuffer = Encoding.UTF8.GetBytes(codes);
                        if (codesBuffer.Length > 65536) //代码别太长
                        {
                            var errorInfo = "代码大小超出限制";
                            var errorInfoJson = new JsonData { ["step"] = "codeSize", ["detail"] = errorInfo};
                            var asb = QueryCachedCommitAnswerParamBuilder();
                            asb.SetIsRight(0).SetErrorInfo(errorInfoJson.ToJson());
                            asb.SetRunErrorType(Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType.notErrorReg);
                            TryCommitCurrentQuestionAnswer(asb);
                            Facade.ShowHint(errorInfo);
                            _replIdle = true;
                            _downloading = false;
                            HardwareManager.Instance.SetError(5002, errorInfo, _pythonComminInfo.controlBoardType, "codeSize");
                            return;
                        }

                        var learningProxy = _courseProxy.LearningProxy;
                        var unitId = learningProxy?.UnitId ?? -1;
                        await (_connectWidget as HardwareConnectWidgetWifi).StartDownload(unitId, _courseProxy.CurQuestion?.id ?? -1, codes);
                    }
                    else
                    {
                        codes = AssembleCodes(codes);
                        var mainBytes = Encoding.UTF8.GetBytes(codes);
                        var mainBase64 = Convert.ToBase64String(mainBytes);

                        var prefileDirPath = GetCacheDirectoryPath() + "/prefile";
                        var downloadFiles = CopyPrefilesToBoard(prefileDirPath, VeryFS.Utilities.Singleton<HardwareManager>.Instance.BoardName == AlphaPiOneS.BOARD_INFO.BoardName);

                        downloadFiles.Add(Base64ExceptionHT.ExceptionBase64HtFile);
                        downloadFiles.Add(new HardwarePythonFileInfo("main", "py", mainBase64, mainBytes.Length, null, true));
                        var downloadResult = false;
                        downloadResult = await VeryFS.Utilities.Singleton<HardwareManager>.Instance.DownloadFile(downloadFiles, 1);

                        if (downloadResult)
                        {
                            _btnFinish.touchable = true;
                            _btnFinish.GetController("gray").SetSelectedPage("false");
                        }

                        _courseProxy?.LearningProxy?.ReportHardwareInfo("clickDownload", "pythonDownload",
                            HardwareManager.Instance.GetBoardShowName(_pythonComminInfo.controlBoardType),
                            (long)HardwareManager.Instance.LastDownloadSuccessTimestamp);

                        if (!_closing)
                        {
                            await VeryFS.Utilities.Singleton<HardwareManager>.Instance.RunPython(true, ReceiveHandler);
                        }
                    }
                    _downloading = false;
                    _replIdle = true;
                });

                RunSuccessTimes++;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("OnClickDownload exception {0}, {1}", e.ToString(), e.StackTrace);
                _downloading = false;
                _replIdle = true;
            }
        }

        private void OnDownloadFinish(bool success)
        {
            if (success)
            {
                _btnFinish.touchable = true;
                _btnFinish.GetController("gray").SetSelectedPage("false");
            }
        }

        private string AssembleCodes(string codes, bool isSkipBase64Exception = false)
        {
            if (!isSkipBase64Exception)
            {
                codes = Base64ExceptionHT.AddBase64Exception(codes);
                preLineCount += Base64ExceptionHT.HeaderLines;
            }

            return codes;
        }

        private void ReceiveHandler(string recv)
        {
            lock (this)
            {
                receiveMsg += recv;
            }
        }
#endregion
    }
}

using System;
using System.Text;
using UnityEngine;
using FairyGUI;
using VeryFS.Utilities.Async;
using Dravilix.Morton3D.Player;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
#if ENABLE_HT_BLOCK
using HT.Assets;
using HT.Blocks;
#endif
using VeryFS.Framework.App;
using MessagePack;

namespace Scripts.Hotfix
{
    public partial class CppHardwareViewController : ScratchMortonViewController
    {
        

        private async FSTask HandleBackHomewrokBtn(ScratchExitAction backAction,
           bool isSkip = false, bool retry = false)
        {
            _courseProxy.CurQuestion?.template?.OnQuestionWillFinish();

            HandleBrowserState(true);
            if (_courseProxy.IsInShareNode())
            {
                SetBrowserShowAlpha(false);
            }
            if (!_closing && (!_hasMsgBoxShown || isSkip) && !_hasShownReward)
            {
                if (_courseProxy.IsInShareNode())
                {
                    _closing = true;
                   
                    FinishType ft = _leaveCourse ? FinishType.FinishType_Exit : (_nextSceneId > 0 ? FinishType.FinishType_Next : (
                            isSkip ? FinishType.FinishType_Skip : FinishType.FinishType_WindowUp));

                    await FinishQuestion(ft);
                    return;
                }
                else if (backAction == ScratchExitAction.BackFromViewHomework)
                {
                    _closing = true;
                    await FinishQuestion(FinishType.FinishType_Exit);
                    return;
                }
                

                _closing = true;
                _saving = true;
                await UIUtil.BeginCaptureWebView("PopupUpload.Morton", true, true);
                FinishType finishType = _leaveCourse ? FinishType.FinishType_Exit : (_nextSceneId > 0 ?
                    FinishType.FinishType_Next : (isSkip ? FinishType.FinishType_Skip : FinishType.FinishType_WindowUp));

                if (backAction == ScratchExitAction.BackFromFreeCreation)
                {
                    if (msgbox != null)
                        msgbox.visible = false;
                    DestroySpine();
                    Facade.SendNotification("CLOSE_IM_VIEW");
                    Hide();
                    VeryFacade.Instance.NavigateBack();
                    return;
                }
                if (isSkip)
                {
                    Facade.SendNotification("EVENT_SHOW_SKIP");
                    Facade.ShowHint("即将跳过此关");
                    await FSTask.Delay(1000);
                    Facade.ShowHint("3");
                    await FSTask.Delay(1000);
                    Facade.ShowHint("2");
                    await FSTask.Delay(1000);
                    Facade.ShowHint("1");
                    await FSTask.Delay(1000);
                    _courseProxy.CurQuestion.IsSkip = true;
                    finishType = FinishType.FinishType_Skip;
                }
                var codes = await SaveEditingFile();
                {
                    try
                    {
                        if (VeryFS.Framework.App.DeviceInfo.LowMemoryDevice)
                        {
                            Resources.UnloadUnusedAssets();
                            GC.Collect();
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogErrorFormat("zhangsan--- upload capture fail");
                        _lastHomeworkCapture = null;
                        _lastCapture = null;
                    }
                    if (backAction == ScratchExitAction.FinishHomework)
                    {
                        EnsureSetSubmitBtnSaving(true);
                        var hide = IsGoldRewardUnit();
                        Facade.ShowWindowAsync("PopupUpload.Morton", new object[] { !hide}, !hide);
                        _courseProxy.SubmitCustomHomeworkOnlyOSS(CppConstDefine.CodeSuffix, Encoding.UTF8.GetBytes(codes), (url) =>
                        {
                            AnswerBuildParam.Builder paramBuilder = QueryCachedCommitAnswerParamBuilder(true);
                            paramBuilder.SetProjectUrl(url).SetSaveType(4).SetIsRight(1).SetCommitEventType(EventBuilder.EventType.None).SetCodeBlockCount(codes);

                            paramBuilder.SetRunTimes(_clickDownloadCount);
                            var param = paramBuilder.Build();
                            var answer = BuildAnswer(param);
                            answer.IsCompleted = true;
                            CommitAnswer(answer, param);
                            return answer;
                        });
                        return;
                    }
                    var saveType = 3;
                    if (isSkip)
                    {
                        saveType = 5;
                    }
                    string filename = null;
                    var isUpload = false;
                    bool needSave = false;
                    try
                    {
                        if (codes != _lastSaveCodes)
                        {
                            needSave = true;
                            if (!isSkip)
                            {
                                Facade.ShowWindowAsync("PopupUpload.Morton");
                                isUpload = true;
                                await FSTask.Delay(1000);
                            }
                            filename = await _courseProxy.LearningProxy.UploadFile(CppConstDefine.CodeSuffix,
                                Encoding.UTF8.GetBytes(codes),
                                null, null, "");
                        }
                        else
                        {
                            filename = _courseStartInfo.draftUrl;
                        }

                    }
                    catch (Exception e)
                    {
                        Debug.LogErrorFormat("zhangsan--- call learning proxy upload file has e {0}", e.Message);
                    }
                    // A failed upload is shown by the failure popup below instead.
                    if (backAction == ScratchExitAction.FinishQuestion && !isSkip &&
                        (!string.IsNullOrEmpty(filename) || !needSave || _courseProxy.IsDebug))
                    {
                        _closing = false;
                        _saving = false;
                        Facade.SendNotification("EVENT_UPLOAD_END");
                        ShowResultSuccess();
                        if (string.IsNullOrEmpty(filename))
                            return;
                    }
                    else if (string.IsNullOrEmpty(filename) && !isSkip && !_courseProxy.IsDebug && needSave)
                    {
                        _closing = false;
                        _saving = false;
                        _uploadFailCount++;
                        Facade.SendNotification("EVENT_UPLOAD_END");
                        var ret = await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { (_uploadFailCount > 2 && (_leaveCourse || _nextSceneId > 0) ? (_nextSceneId > 0 ? 3 : 2) : 1), "" });
                        if (_leaveCourse || _nextSceneId > 0)
                        {
                            //退出班级
                            if (ret == 1)
                            {
                                QuitIDE(backAction, isSkip, true);
                            }
                            else if (ret == 2)//退出关卡
                            {
                                _uploadFailCount = 0;
                                if (backAction == ScratchExitAction.BackFromQuestion && _nextSceneId <= 0)
                                {
                                    await FinishQuestion(finishType);
                                }
                                else
                                {
                                    await FinishQuestion(finishType);
                                }
                            }
                            else
                            { 
                                //继续当前关卡
                                _leaveCourse = false;
                            }
                        }
                        else
                        {
                            //继续当前关卡
                            _nextSceneId = -1;
                        }
                        return;
                    }
                    {
                        if (!string.IsNullOrEmpty(filename))
                        {
                            _lastSaveCodes = codes;
                            try
                            {
                                _courseStartInfo.draftUrl = filename;
                                var paramBuilder = QueryCachedCommitAnswerParamBuilder(true);
                                paramBuilder.SetProjectUrl(filename).SetSaveType(saveType).SetIsRight(1)
                                    .SetCommitEventType(backAction == ScratchExitAction.BackFromQuestion ? EventBuilder.EventType.SaveAndExit : EventBuilder.EventType.None)
                                    .SetCodeBlockCount(codes);

                                paramBuilder.SetRunTimes(_clickDownloadCount);

                                var param = paramBuilder.Build();
                                var answer = BuildAnswer(param);
                                answer.IsCompleted = true;
                                CommitAnswer(answer, param);
                            }
                            catch (Exception e)
                            {
                                Debug.LogError("_courseProxy.CurQuestion?.CommitAnswer"+e.Message);
                            }
                        }
                        _uploadFailCount = 0;
                        Facade.SendNotification("EVENT_UPLOAD_END");
                        if (backAction == ScratchExitAction.BackFromQuestion)
                        {
                            if(isUpload)
                                await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { (int)0});
                            await FinishQuestion(finishType);
                        }
                        else if(isSkip)
                        {
                            await FinishQuestion(finishType);
                        }
                    }
                }
            }
        }

        private async FSTask ChangeTheme(bool isDark, bool captureWebview)
        {
            var theme = isDark ? "dark" : "light";
            bool ret = false;
            _ideBrowser?.EvaluateJavaScript("SetEditorTheme(\"" + theme + "\")", (data) => { ret = true; }, true);
            while (!ret)
            {
                await FSTask.Delay(100);
            }
            _missionContentCtl?.Dispose();
            InitMissionView(isDark);
            _codeView.GetController("theme").SetSelectedPage(theme);
            _outputView.GetController("theme").SetSelectedPage(theme);
            _connectWidget.SetTheme(theme);
            _btnTheme.GetController("theme").selectedIndex = _isDarkTheme ? 1 : 0;
            if (_quickInput != null)
                _quickInput.SetTheme(theme);
        }

        private async void OnClickBtnComplete()
        {
            if (_isFreeCreation && _courseProxy.IsDebug)
            {
                OnFreeClickBack();
                return;
            }
            HotLog.LogTrack(TAG, $"OnClickBtnComplete _saving is :{_saving}");
            if(_saving)
            {
                return;
            }
            try
            {
                if (_courseStartInfo.codeRunMode == PythonCodeRunMode.DOWNLOAD)
                {
                    if (!CompleteButtonEnabled && !_courseStartInfo.isHomework)
                    {
                        Facade.ShowHint("请先下载代码到主控板");
                        return;
                    }
                    if (_isEditHomework)
                    {
                        var ret = await HandleViewHomeworkSubmit();
                        if (!ret)
                            return;
                            
                    }
                    else if (_courseStartInfo.isHomework && !IsExamPaper())
                    {
                        var codes = await GetEditorString();

                        if (string.IsNullOrEmpty(_courseStartInfo.draftUrl) && codes == _originCodes)
                        {
                            Facade.ShowHint("编辑过代码才能提交");
                            return;
                        }
                        if (_clickDownloadCount < 1 && _questionTemplate is CustomQuestionTemplate ct && ct.BeforeCommitForceRun)
                        {
                            await VeryFS.Framework.Runtime.UIModule.MsgBox("提示", "下载一下看看项目效果吧~", MsgBoxType.OK, "立即下载");
                            _courseProxy?.LearningProxy?.TrackRunCodeTipShow();
                            _clickDownloadCount = 1;
                            OnClickDownload();
                            return;
                        }
                    }
                    ClearCachedAnswerParamBuilder();
                    {
                        var paramBuilder = QueryCachedCommitAnswerParamBuilder(true);

                        //关卡内
                        paramBuilder.SetSaveType(2)
                            .SetCommitEventType(EventBuilder.EventType.SnapShot);

                        if(!_isFreeCreation)
                            OnClickBtnCompleteImp();
                        else
                            FreeCreationUpLoadAsync("PUBLISHED");
                    }
                }
            }
            catch(Exception err)
            {
                _saving = false;
                Debug.LogErrorFormat("CppHardwareViewControllerOnClickBtnComplete exception:{0}", err.ToString());
            }
        }
    }
}

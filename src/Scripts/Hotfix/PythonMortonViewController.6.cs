using System;
using System.IO;
using System.Linq;
using BestHTTP;
using FairyGUI;
using FairyGUI.Utils;
using ICode;
using Scripts.Application;
using Scripts.CreationApp;
using Scripts.CreationApp.Editor;
using Scripts.ScratchIDE;
using UnityEngine;
using VeryFS.Creation.Common;
using VeryFS.Creation.Editor;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using ZenFulcrum.EmbeddedBrowser;
using Browser = ZenFulcrum.EmbeddedBrowser.Browser;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public partial class PythonMortonViewController : ScratchMortonViewController
    {
        public async void OnApplicationResume()
        {
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                Debug.Log("python ide OnApplicationResume");
                // Waits 200 ms after resume before pressing LeftAlt, so the native browser has
                // time to come back before it gets input.
                await FSTask.Delay(200);
                Browser nativeBrowser = (_ideBrowser as PCEmbeddedBrowser)?.NativeBrowser;
                if (nativeBrowser != null)
                {
                    // Press and release are sent as a pair so the browser is never left holding
                    // Alt down.
                    nativeBrowser.PressKey(KeyCode.LeftAlt, KeyAction.Press);
                    nativeBrowser.PressKey(KeyCode.LeftAlt, KeyAction.Release);
                }
                nativeBrowser = null;
            }
        }

        public async FSTask SetFontSize(FontSize fntSize)
        {
            bool ret = false;
            int size = 28;
            if (fntSize == FontSize.Big)
                size = 40;
            else if (fntSize == FontSize.Mid)
                size = 28;
            else if (fntSize == FontSize.Small)
                size = 24;
            _ideBrowser?.EvaluateJavaScript(string.Format("setEditorFontSize({0})", size), (res) => { ret = true; }, true);
            // Polls every 100 ms until the JavaScript callback sets ret. If _ideBrowser is null no
            // callback ever runs, so this loop never ends.
            while (!ret)
                await FSTask.Delay(100);
        }
        
        // 更新代码
        protected override async FSTask DownloadLastSavedProject()
        {
            HotLog.LogTrack(TAG, $"DownloadDraft {this._courseStartInfo.draftUrl}");
            if (!string.IsNullOrEmpty(this._courseStartInfo.draftUrl))
            {
                byte[] data = null;
                while (true)
                {
                    try
                    {
                        data = await WebRequestUtil.DownLoadFile(this._courseStartInfo.draftUrl);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogErrorFormat("DownloadDraft exception : {0}", ex.ToString());
                        // A 404 means no draft exists, so retrying is pointless and the loop stops
                        // without asking. Any other failure falls through to the retry dialog.
                        if (ex is UnityWebRequestException && ex.Message.Contains("404"))
                            break;
                    }
                    if (data != null)
                        break;
                    
                    int ret = await UIUtil.MsgBox("MsgBoxStyle4.Common", "下载保存的代码失败..", "文件下载失败，是否重试", "重试",
                        "取消", MsgBoxType.YesNo);
                    
                    // A return of 0 from the dialog leaves the loop, and data stays null, so the
                    // editor keeps its current contents.
                    if (ret == 0)
                        break;
                }
                if (data != null) 
                {
                    string czmlStr = System.Text.Encoding.UTF8.GetString(data);
                    // The downloaded text becomes the baseline that SaveAsync compares against, so
                    // an unchanged draft is not uploaded again.
                    this._lastSaveCodes = czmlStr;
                    await this.SetEditorString(czmlStr);
                }
            }
        }
        
        public async FSTask<string> OpenFile(string filePath)
        {
            try 
            {
                HotLog.LogTrack(TAG, "OpenFile", filePath);
                if (filePath == this._openingFile)
                {
                    // Reopening the file that is already open returns an empty string and leaves
                    // the editor untouched.
                    return string.Empty;
                }
                else
                {
                    if (!File.Exists(filePath))
                    {
                        UIModule.MsgBox("错误", "文件不存在");
                        return string.Empty;
                    }

                    string content;
                    if (_courseStartInfo.directoryVisible)
                    {
                        var isNewFile = true;
                        // An already-open path only reselects its tab. A new path is appended and
                        // selected, so each path appears in the tab list at most once.
                        for (var i = 0; i < _fileTabListData.Count; i++)
                        {
                            if ((string)_fileTabListData[i] == filePath)
                            {
                                _fileTabList.selectedIndex = i;
                                isNewFile = false;
                                break;
                            }
                        }

                        if (isNewFile)
                        {
                            _fileTabListData.Add(filePath);
                            _fileTabList.numItems = _fileTabListData.Count;
                            _fileTabList.selectedIndex = _fileTabList.numItems - 1;
                        }

                        _fileTabList.ScrollToView(_fileTabList.selectedIndex);
                    }

                    content = File.ReadAllText(filePath);
                    // _openingFileContent keeps the text as read from disk. Only the copy sent to
                    // the editor has Chinese characters removed, and only for files ending in
                    // PythonFileExt.
                    this._openingFile = filePath;
                    this._openingFileContent = content;
                    _ideWebviewCom.visible = true;
                    if (filePath.EndsWith(PythonFileExt))
                        content = RemoveChineseChars(content);
                    await SetEditorString(content);
                    return content;
                }
            } 
            catch (Exception e) 
            {
                Debug.LogErrorFormat("OpenFile exception {0}, {1}", e.ToString(), e.StackTrace);
            }
            // Every failure is logged and turned into an empty string, so callers cannot tell an
            // error from the already-open case.
            return string.Empty;
        }
        

        /// <summary>
        /// 保存当前编辑的文件
        /// </summary>
        /// <param name="removeChinese">是否去除汉字（提交时调用）</param>
        /// <returns></returns>
        protected override async FSTask<string> SaveEditingFile(bool removeChinese = false)
        {
            // The editor is hidden until a file has been opened, so null means nothing was saved
            // and _openingFile may still be unset.
            if (_ideWebviewCom.visible)
            {
                // save codes in IDE
                string code = await GetEditorString();
                if (removeChinese)
                {
                    code = RemoveChineseChars(code);
                    // The cleaned code is written back to the editor so the editor, the file and
                    // the upload all hold the same text.
                    await SetEditorString(code);
                }
                File.WriteAllText(this._openingFile, code);
                this._openingFileContent = code;
                return code;
            }
            return null;
        }
        
        protected override async FSTask SaveAsync(bool showWait, string eventTypeStr = "", bool showSaveSuccess = false,
            string fileName = null)
        {
            #region 旧版处理流程
            
            // In a share node or while editing homework, nothing is uploaded. Only the last draft
            // URL is refilled and LastOssURL is cleared.
            if (_courseProxy.IsInShareNode() || this._isEditHomework)
            {
                TryFillLastSavedDraftUrl();
                OssHelper.LastOssURL = "";
                return;
            }

            // A non-interactive save is skipped while another save is in flight or within 10
            // seconds of the last successful upload. Passing showWait always proceeds, so a
            // user-triggered save is never throttled.
            if ((_saving || (Time.realtimeSinceStartup - _lastUploadSuccessTime < 10)) && !showWait)
            {
                TryFillLastSavedDraftUrl();
                OssHelper.LastOssURL = "";
                return;
            }

            _saving = true;
            
            if (showWait)
            {
                await UIUtil.BeginCaptureWebView(ShareDefine.UIShowType.UpLoad, true);
                Facade.ShowWindowAsync("PopupUpload.Morton");
            }
            string codes = await this.SaveEditingFile(true);
            // If the code matches the last upload and a draft URL already exists, that URL is
            // reused. With showWait the success popup still appears after a 1 s delay, so the user
            // sees the same result.
            if (codes == this._lastSaveCodes
                && !string.IsNullOrEmpty(this._courseStartInfo.draftUrl))
            {
                // 如果上次无需处理的， 直接使用上次的地址
                _saving = false;
                if (showWait)
                {
                    await FSTask.Delay(1000);
                    Facade.SendNotification("EVENT_UPLOAD_END");
                    await Facade.ShowWindowAsync("PopupUploadResult.Morton", 0);
                    UIUtil.EndCaptureWebView(ShareDefine.UIShowType.UpLoad);
                }

                TryFillLastSavedDraftUrl();
                return;
            }
            
            var commitType = Dravilix.Morton3D.Player.EventBuilder.EventType.SnapShot;
            
            #endregion

            try
            {
                if (!string.IsNullOrWhiteSpace(eventTypeStr))
                {
                    if (eventTypeStr == "AutoSave")
                    {
                        commitType = Dravilix.Morton3D.Player.EventBuilder.EventType.AutoSave;
                    }
                }

                if (string.IsNullOrEmpty(fileName))
                {
                    // Without a caller-supplied name, a GUID in "N" format (32 hex digits, no
                    // dashes) names the object. Free creation uploads a zip of the project and
                    // everything else uploads the code text as UTF-8.
                    fileName = Guid.NewGuid().ToString("N");
                    
                    // 自由创作存zip包
                    var ext = PythonFileExt;
                    if (this._isFreeCreation)
                    {
                        ext = ".zip";
                    }
                    OssHelper.LastOssURL = OssHelper.BuildUploadUrl("/appUploads", fileName, ext);
                }
                
                var data = this._isFreeCreation ? this.GetProjectZipData() : System.Text.Encoding.UTF8.GetBytes(codes);

                string uploadUrl = await _courseProxy.LearningProxy.UploadFile(this._isFreeCreation ? ".zip": PythonFileExt, data, null, null, fileName);
                // _saving is cleared as soon as the upload returns. It is also cleared on the
                // no-change path and at the end, so every path that set it releases it.
                _saving = false;
                HotLog.LogTrack(TAG, $"SaveAsync {commitType}uploadUrl:{uploadUrl}");

                if (string.IsNullOrEmpty(uploadUrl))
                {
                    try
                    {
                        if (!this._courseProxy.IsDebug && this._courseProxy.CurQuestion != null)
                        {
                            this._courseProxy.LearningProxy.TrackError(this._courseProxy.CurQuestion.id,
                                this._courseProxy.CurQuestion.template.name, 2003, "提交失败", true);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        UnityEngine.Debug.LogErrorFormat("SaveAsync track error {0}", ex.Message);
                    }

                    if (showWait)
                    {
                        // _uploadFailCount is reset to 0 below once this branch finishes. Its
                        // increment therefore only lasts while the failure popup is awaited.
                        this._uploadFailCount++;
                        Facade.SendNotification("EVENT_UPLOAD_END");
                        await Facade.ShowWindowAsync("PopupUploadResult.Morton", 1, "");
                        UIUtil.EndCaptureWebView(ShareDefine.UIShowType.UpLoad);
                    }
                }
                else
                {
                    // The baseline and draft URL are updated only after a non-empty upload URL, so
                    // a failed upload is retried on the next save.
                    this._lastSaveCodes = codes;
                    this._courseStartInfo.draftUrl = uploadUrl;
                    
                    var builder = QueryCachedCommitAnswerParamBuilder(true);
                    builder
                        .SetProjectUrl(uploadUrl)
                        .SetSaveType(showWait ? 2 : 1)
                        .SetCommitEventType(commitType);
                    // Saves made by the user carry save type 2 and automatic saves carry 1.
                    // skipIfCompleted is passed so a question that is already completed is not
                    // committed again.
                    TryCommitCurrentQuestionAnswer(builder, skipIfCompleted: true);
                }
            }
            catch(Exception e)
            {
                if (!this._courseProxy.IsDebug && this._courseProxy.CurQuestion != null)
                {
                    this._courseProxy.LearningProxy.TrackError(this._courseProxy.CurQuestion.id,
                        this._courseProxy.CurQuestion.template.name, 2007, e.ToString(), true);
                }
                Debug.LogErrorFormat("devlog-- save async has e with {0} \nwith stack {1}", e.Message, e.StackTrace);
            }
            
            if (showWait)
            {
                this._uploadFailCount = 0;
                Facade.SendNotification("EVENT_UPLOAD_END");
                
                // When showSaveSuccess is false the upload capture is not ended here and is left
                // to the caller.
                if (showSaveSuccess)
                {
                    await Facade.ShowWindowAsync("PopupUploadResult.Morton", 0);
                    UIUtil.EndCaptureWebView(ShareDefine.UIShowType.UpLoad);
                }
            }
            _saving = false;
        }
        
        public override async FSTask FinishQuestion(FinishType finishType = FinishType.FinishType_Next)
        {
            // _hasFinishedQuestion makes this run once. Later calls do nothing, so SuccessTimes is
            // counted at most once per question.
            if (!this._hasFinishedQuestion)
            {
                if (finishType == FinishType.FinishType_Pass || finishType == FinishType.FinishType_Submit)
                {
                    if (this._questionTemplate != null)
                    {
                        this._questionTemplate.SuccessTimes += 1;
                    }
                }
                this._hasFinishedQuestion = true;
                Facade.SendNotification("CLOSE_JUMP_WINDOW");
                Facade.SendNotification("CLOSE_IM_VIEW");
                // Only Exit and Switch pass true to the course proxy's FinishQuestion.
                this._courseProxy.FinishQuestion(finishType == FinishType.FinishType_Exit || finishType == FinishType.FinishType_Switch);
            }
        }
    }

}

/*
 * Keeps the C++ code shown in an embedded browser editor in step with a local file and with
 * uploaded drafts. A saved draft is downloaded into the editor, and the editor text can be written
 * back to the opened file. SaveAsync uploads the code or a project zip and commits the returned
 * URL as the answer. OnQuestionFinishedAsync reports how the question ended, using the upload URL
 * that SaveAsync left in OssHelper.LastOssURL, and then clears it. The fields _lastSaveCodes,
 * _openingFileContent, _saving and _courseStartInfo.draftUrl are shared between these methods to
 * detect unchanged code and skip redundant writes or uploads.
 */
using System;
using System.IO;
using System.Text;
using DG.Tweening;
using FairyGUI;
using VeryFS.Utilities.Async;
using Cysharp.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.Collections;
using LitJson;
using Newtonsoft.Json;
using VeryFS.Framework.App;
using Scripts.Application;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;
using System.IO.Compression;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using static ScratchBlockStorage;

namespace Scripts.Hotfix
{
    public partial class CppHardwareViewController: ScratchMortonViewController
    {
        /// <summary>
        /// Runs only on Windows players and the Windows editor. After a 200 ms delay it sends a
        /// synthetic left Alt press and release to the native browser. If _ideBrowser is not a
        /// PCEmbeddedBrowser, the cast yields null and nothing is sent.
        /// </summary>
        async void OnApplicationResume()
        {
            if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer ||
                UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
            {
                Debug.Log("python ide OnApplicationResume");
                await FSTask.Delay(200);
                ZenFulcrum.EmbeddedBrowser.Browser browser = (_ideBrowser as PCEmbeddedBrowser)?.NativeBrowser;
                if (browser != null)
                {
                    browser.PressKey(KeyCode.LeftAlt, KeyAction.Press);
                    browser.PressKey(KeyCode.LeftAlt, KeyAction.Release);
                }
            }
        }

        async FSTask SetEditorFontSize(FontSize fntSize)
        {
            // Maps the enum to a pixel size. Mid and any value not listed both give 28.
            var size = 28;
            if (fntSize == FontSize.Big)
                size = 40;
            else if (fntSize == FontSize.Mid)
                size = 28;
            else if (fntSize == FontSize.Small)
                size = 24;
           
            // Repeats the script call every 100 ms until a callback clears the flag. Calls already
            // queued before the first callback arrives may still run, so the script can execute
            // more than once.
            var failed = true;
            while (failed)
            {
                _ideBrowser?.EvaluateJavaScript($"SetEditorFontSize({size})", (ret) =>
                {
                    failed = false;
                    LOGD("EvaluateJavaScript(SetEditorFontSize) =>" + ret);
                });
                await FSTask.Delay(100);
            }

        }
        
        public async FSTask DownloadDraft()
        {
            HotLog.LogTrack(TAG, $"DownloadDraft {_courseStartInfo.draftUrl}");
            if (!string.IsNullOrEmpty(_courseStartInfo.draftUrl))
            {
                byte[] buffer = null;
                // The loop ends on a successful download, on an error whose message contains
                // "404", or when the dialog returns 0. Any other failure shows the dialog again.
                while (true)
                {
                    try
                    {
                        buffer = await WebRequestUtil.DownLoadFile(_courseStartInfo.draftUrl);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogErrorFormat("DownloadDraft exception : {0},Url:{1}", ex.ToString(), _courseStartInfo.draftUrl);
                        if (ex is UnityWebRequestException)
                        {
                            // A 404 leaves the loop with buffer null, so no dialog appears and the
                            // editor is left untouched.
                            if (ex.Message.Contains("404"))
                            {
                                break;
                            }
                        }
                    }
                    if (buffer != null)
                    {
                        break;
                    }
                    
                    var isRetry = await UIUtil.MsgBox("MsgBoxStyle4.Common", "下载保存的代码失败..", "文件下载失败，是否重试", "重试", "取消", MsgBoxType.Normal);
                    if (isRetry == 0)
                    {
                        break;
                    }
                }
                if (buffer != null)
                {
                    // Both _lastSaveCodes and _openingFileContent are set to the stripped text.
                    // Until the user edits, SaveCodeToFileIfNeed skips the disk write, and
                    // SaveAsync (with a draft URL present) skips the upload.
                    var code = Encoding.UTF8.GetString(buffer);
                    code = RemoveChineseChars(code);
                    _lastSaveCodes = code;
                    _openingFileContent = code;
                    await SetEditorString(code);
                }
            }
        }
        
        /// <summary>
        /// 界面上的是什么就保存成什么, 如果文件已经被删除则创建文件
        /// </summary>
        public async FSTask<string> SaveCodeToFileIfNeed()
        {
            // When the webview is hidden the editor is not read and null is returned.
            if (_ideWebviewCom.visible == false)
            {
                return null;
            }
            var content = await GetEditorString();
            // Unchanged text is still returned but not rewritten to disk.
            if (content != _openingFileContent)
            {
                // Stripping applies only to files with the code suffix. If stripping changed the
                // text, the editor is updated so the editor and the file hold the same content.
                var removedContent = _openingFile.EndsWith(CppConstDefine.CodeSuffix) ? RemoveChineseChars(content) : content;
                if (removedContent != content)
                {
                    await SetEditorString(removedContent);
                    content = removedContent;
                }

                File.WriteAllText(_openingFile, content);
                _openingFileContent = content;
            }

            return content;
        }

        /// <summary>
        /// Either skips, reuses the last draft when the code is unchanged, or uploads and commits.
        /// When showWait is true, the upload popup and webview capture are opened here and closed
        /// in the result branches below.
        /// </summary>
        public async FSTask SaveAsync(bool showWait, string eventTypeStr, bool showSaveSuccess, string fileName)
        {
            // Share-node and homework-editing sessions never upload. They only record the last
            // draft URL and clear LastOssURL.
            if (_courseProxy.IsInShareNode() || _isEditHomework)
            {
                TryFillLastSavedDraftUrl();
                OssHelper.LastOssURL = "";
                return;
            }

            // Throttles background saves: without showWait, a save is skipped while another runs
            // or within 10 seconds of the last successful upload. For example, a success at 100 s
            // and a call at 105 s gives 5 < 10, so the save is skipped.
            if ((_saving || Time.realtimeSinceStartup - _lastUploadSuccessTime < 10) && !showWait)
            {
                TryFillLastSavedDraftUrl();
                OssHelper.LastOssURL = "";
                return;
            }

            // Set before the first await so that overlapping background calls hit the check above.
            _saving = true;

            if (showWait)
            {
                await UIUtil.BeginCaptureWebView(3, true, true);
                Facade.ShowWindowAsync("PopupUpload.Morton", null);
            }

            // If the code matches the last upload and a draft URL exists, nothing is uploaded. An
            // interactive save still shows the success result after 1 s.
            var codes = await SaveEditingFile();
            if (codes == _lastSaveCodes && 
                !string.IsNullOrEmpty(_courseStartInfo.draftUrl))
            {
                _saving = false;
                if (showWait)
                {
                    await FSTask.Delay(1000);
                    Facade.SendNotification("EVENT_UPLOAD_END");
                    await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 0 });
                    UIUtil.EndCaptureWebView(3);
                }
                TryFillLastSavedDraftUrl();
            }
            else
            {
                // Defaults to SnapShot. Only the exact string "AutoSave" selects AutoSave.
                Dravilix.Morton3D.Player.EventBuilder.EventType commitEventType = Dravilix.Morton3D.Player.EventBuilder.EventType.SnapShot;
                var uploaded = false;
                try
                {
                    if (!string.IsNullOrWhiteSpace(eventTypeStr))
                    {
                        if (eventTypeStr == "AutoSave")
                        {
                            commitEventType = Dravilix.Morton3D.Player.EventBuilder.EventType.AutoSave;
                        }
                    }
                    // Without a caller-supplied name, a 32-hex-digit GUID name is generated and
                    // LastOssURL is prebuilt for it. A supplied name leaves LastOssURL as it was.
                    if (string.IsNullOrEmpty(fileName))
                    {
                        // 避免名字重复，所以随机名字
                        fileName = Guid.NewGuid().ToString("N");
    
                        var scratchProjectPath = _isFreeCreation ? ".zip" : CppConstDefine.CodeSuffix;

                        OssHelper.LastOssURL = OssHelper.BuildUploadUrl("/appUploads", fileName, scratchProjectPath);
                    }
                    
                    // Free creation uploads the project zip with a .zip suffix. Otherwise the
                    // UTF-8 code bytes are uploaded with the code suffix.
                    var uploadData=_isFreeCreation ? GetProjectZipData() : Encoding.UTF8.GetBytes(codes);
                    var url = await _courseProxy.LearningProxy.UploadFile(_isFreeCreation ? ".zip" : CppConstDefine.CodeSuffix,
                        uploadData, null, null, fileName);
                    _saving = false;
                    HotLog.LogTrack(TAG,$"SaveAsync {commitEventType.ToString()}uploadUrl:{url}");

                    // An empty URL counts as a failure. The tracking call is wrapped so its own
                    // exception cannot reach the outer catch, and no tracking happens in debug
                    // mode or without a current question.
                    if (string.IsNullOrEmpty(url))
                    {
                        try
                        {
                            if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                            {
                                _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id, _courseProxy.CurQuestion.template.name, (int) EErrorType.EET_UploadError, "提交失败");
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogErrorFormat("SaveAsync track error {0}", e.Message);
                        }
                        
                        if (showWait)
                        {
                            // The failure popup receives { 1, "" }, while success elsewhere
                            // receives { 0 }.
                            _uploadFailCount++;
                            Facade.SendNotification("EVENT_UPLOAD_END");
                            await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 1, "" });
                            UIUtil.EndCaptureWebView(3);
                        }
                    }
                    else
                    {
                        // Recording the code and its URL lets the next save with identical code
                        // take the no-upload branch above.
                        _lastSaveCodes = codes;
                        
                        
                        _courseStartInfo.draftUrl = url;
                        // The save type is ST_Save for interactive saves and ST_AutoSave
                        // otherwise.
                        var param = QueryCachedCommitAnswerParamBuilder(true);
                        param.SetProjectUrl(url)
                            .SetSaveType(showWait ? (int) SaveType.ST_Save : (int) SaveType.ST_AutoSave)
                            .SetCommitEventType(commitEventType);
                        
                        TryCommitCurrentQuestionAnswer(param, true);
                        uploaded = true;
                    }
                }
                catch (Exception e)
                {
                    // Catches exceptions from the upload, the parameter builder or the commit
                    // call. The interactive failure popup is shown the same way as for an empty
                    // URL.
                    if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                    {
                        _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id, _courseProxy.CurQuestion.template.name, (int) Scripts.Hotfix.EErrorType.EET_UploadException, e.ToString());
                    }
                    Debug.LogErrorFormat("jdoe-- save async has e with {0} \nwith stack {1}", e.Message, e.StackTrace);
                    if (showWait)
                    {
                        _uploadFailCount++;
                        Facade.SendNotification("EVENT_UPLOAD_END");
                        await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 1, "" });
                        UIUtil.EndCaptureWebView(3);
                    }
                }

                // A successful interactive upload resets the failure count. The success popup and
                // the end of capture happen only when showSaveSuccess is true.
                if (showWait && uploaded)
                {
                    _uploadFailCount = 0;
                    Facade.SendNotification("EVENT_UPLOAD_END");
                    if(showSaveSuccess)
                    {
                        await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 0 });
                        UIUtil.EndCaptureWebView(3);
                    }
                }
                
                // Also clears the flag on the exception path, where the earlier reset after the
                // upload may not have run.
                _saving = false;
            }
        }

        async FSTask OnQuestionFinishedAsync(ScratchViewController.FinishType finishType)
        {
            // Only the first finish of a question is processed; later calls return at once.
            if (_hasFinishedQuestion)
            {
                return;
            }

            if (finishType == FinishType.FinishType_Pass ||
                finishType == FinishType.FinishType_Submit)
            {
                if (_questionTemplate != null)
                {
                    // SuccessTimes counts only Pass and Submit endings.
                    _questionTemplate.SuccessTimes++;
                }
            }
            _hasFinishedQuestion = true;
            
            // Finish types not listed keep "pass". A Pass during homework is reported as "submit".
            var type = "pass";
            switch (finishType)
            {
                case FinishType.FinishType_Exit:
                    type = "exit";
                    break;
                case FinishType.FinishType_Switch:
                    type = "switch";
                    break;
                case FinishType.FinishType_Pass:
                    type = "pass";
                    if (_isHomework)
                        type = "submit";

                    break;
                case FinishType.FinishType_Skip:
                    type = "jump";
                    break;
                case FinishType.FinishType_ErrPass:
                    type = "err_pass";
                    break;
                case FinishType.FinishType_Submit:
                    type = "submit";
                    break;
            }

            // Falls back to the draft URL when no upload URL was prepared. The URL is cleared
            // after tracking so a later event does not reuse it.
            if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                OssHelper.LastOssURL = _courseStartInfo.draftUrl;
            _courseProxy.LearningProxy.TrackMortonCodeStateEvent(type,
                _isHomework, _isRight > 0, "", OssHelper.LastOssURL, "coding_morton_cpp_state");
            OssHelper.LastOssURL = "";
            
            Facade.SendNotification("CLOSE_JUMP_WINDOW");
            Facade.SendNotification("CLOSE_IM_VIEW");
            // FinishQuestion is passed true only for Exit and Switch endings.
            _courseProxy.FinishQuestion(finishType == FinishType.FinishType_Exit ||   finishType == FinishType.FinishType_Switch );

        }
    }
}

/*
 * Moves the stage view between a docked panel and a windowed overlay, loads project and
 * grammar-check data from the network, reads code out of the embedded editor, and submits that
 * code to an online judge. Grammar setup tries InitGrammarConfigByServer first and falls back to
 * InitProjectData, which downloads through GetDataFromServer. GetDataFromServer checks the local
 * cache, then downloads, then prompts the user to retry or quit. Editor reads start a browser
 * callback and then poll every 30 ms until it fires. isSyntaxCheckReady is false while grammar
 * data is loading and true only after a successful init.
 */
using System;
using FairyGUI;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;



namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController : ScratchMortonViewController,ICodeIdeViewController
    {
        private async FSTask OpenWindow(bool isOpen)
        {
            if (StageView == null)
            {
                return;
            }
            // The window state is recorded before the try, so it follows the request even if
            // attaching the stage throws.
            _pythonComminInfo.RunInWindowState = isOpen ? CodeCommonInfo.runInWindowState.Open : CodeCommonInfo.runInWindowState.None;
            try
            {
                if (isOpen)
                {
                    StageView.AttachTo(gWindowedContentCom);
                    gWindowedContentCom.sortingOrder = 100;
                    // The "WindowedScratch" capture started here is ended under the same key when
                    // the window closes.
                    await UIUtil.BeginCaptureWebView("WindowedScratch");
                    _courseProxy.LearningProxy.TrackIdeStageCommonNoParams("learning_class_stage_window_show");
                }
                else
                {
                    UIUtil.EndCaptureWebView("WindowedScratch");
                    StageView.AttachTo(gContentCom);
                    gContentCom.sortingOrder = 100;
                    var fw = stageAndTernimal.width;
                    // Docked height comes from the width at a 1.33 ratio: a width of 400 gives hw
                    // ≈ 300.75, so the content is 300.75 high and the outer stage is 370.75 after
                    // the extra 70.
                    var hw = fw / 1.33f;
                    _stageView.height = hw + 70;
                    gContentCom.height = hw;
                    // The stage view copies the container size only after the container height is
                    // set, so the two stay the same size.
                    StageView.Width = gContentCom.width;
                    StageView.Height = gContentCom.height;

                    _courseProxy.LearningProxy.TrackIdeStageCommonNoParams("learning_class_stage_window_close");
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                // Visibility is set in finally, so the windowed containers match isOpen even when
                // an exception was only logged.
                windowedStage.visible = isOpen;
                gWindowedContentCom.visible = isOpen;
            }
        }

        /// <summary>
        /// Returns null for an empty URL, when the user chooses to quit, or on an exception.
        /// Otherwise it loops until data arrives or the user gives up.
        /// </summary>
        public async FSTask<byte[]> GetDataFromServer(string ur, bool isShowRetry = true, bool useLocalCache = true)
        {
            if (string.IsNullOrEmpty(ur))
            {
                Debug.Log("[PythonMortonSoftViewController] GetDataFromServer url is null");
                return null;
            }

            try
            {
                while (true)
                {
                    // result is reset to null on every pass and is filled from the local cache
                    // when allowed; otherwise the download below runs.
                    byte[] result = null;
                    if (useLocalCache)
                    {
                        result = CheckLocalFIle(ur);
                    }
                    
                    if (result == null)
                    {
                        result = await PythonSoftUtil.DownloadProject(ur);
                        if (result != null)
                        {
                            // 存储到本地
                            WriteFileCacheToDisk(ur, result);
                        }
                    }
                    // When isShowRetry is false, a failed download skips the prompt and the else
                    // branch returns null at once.
                    if (result == null && isShowRetry)
                    {
                        Debug.Log($" GetDataFromServer IDE退出 {ur}");
                        var ret = await UIModule.MsgBox("网络异常...", "请检查网络正常后重试", MsgBoxType.Vertical, "ideLoadErr");
                        // A result of 0 means quit. Free-creation mode marks the controller
                        // disposed and navigates back, and other modes send the error-quit
                        // notification. Any other choice loops, checking the cache again if
                        // allowed and then downloading again.
                        if (ret == 0)
                        {
                            if (!this._pythonComminInfo.isFreeCreation)
                            {
                                Facade.SendNotification("IDE_QUIT_FROM_ERR");
                            }
                            else
                            {
                                _disposed = true;
                                Facade.NavigateBack();
                            }
                            Debug.Log("[PythonMortonSoftViewController] 下载工程包失败 IDE退出");
                            return null;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is only logged, and the method falls through to return null.
                Debug.LogErrorFormat("GetDataFromServer Exception{0}", e.Message);
            }
            return null;
        }
        
        /// <summary>
        /// Unlike GetDataFromServer, this uses no cache, gives no retry prompt, and turns any
        /// exception into null.
        /// </summary>
        private async FSTask<byte[]> GetContentFromServer(string ur)
        {
            if (string.IsNullOrEmpty(ur))
            {
                IL2Log.LogOnline($" GetContentFromServer url is null", TAG);
                return null;
            }
            
            try
            {
                var result = await PythonSoftUtil.DownloadProject(ur);
                return result;
            }
            catch
            {
                // ignored
            }
            return null;
        }

        public async FSTask CheckGrammarConfigUrl()
        {
            // Nothing happens without a grammar URL, and isSyntaxCheckReady keeps whatever value
            // it had.
            if (!string.IsNullOrEmpty(_pythonComminInfo.grammarJudgementUrl))
            {
                isSyntaxCheckReady = false;
                CodeTimer.Start("新判题逻辑时间");
                var ret = await InitGrammarConfigByServer();
                CodeTimer.Stop("新判题逻辑时间");
                if (!ret)
                {
                    Debug.LogError($"下载判题的json失败，此处开始走老的逻辑来解析");
                    CodeTimer.Start("老判题逻辑时间");
                    // The fallback passes null bytes, so InitProjectData downloads from the
                    // grammar URL with a retry prompt and sets isSyntaxCheckReady itself.
                    await InitProjectData(null);
                    CodeTimer.Stop("老判题逻辑时间");
                }
                else
                {
                    isSyntaxCheckReady = true;
                    Debug.LogError($"成功读取判题的json并解析");
                }

            }
        }
        public async FSTask<bool> InitProjectData(byte[] bytesData, string filePath = "")
        {
            byte[] data = null;
            // Caller-supplied bytes are used only in teacher mode. Every other case downloads from
            // grammarJudgementUrl, and when there is no URL it returns true because there is
            // nothing to configure.
            if (bytesData != null && _pythonComminInfo.isTeacherMode)
            {
                data = bytesData;
            }
            else
            {
                if (string.IsNullOrEmpty(_pythonComminInfo.grammarJudgementUrl))
                {
                    return true;
                }
                data = await GetDataFromServer(_pythonComminInfo.grammarJudgementUrl, true, true);
            }
            if (data == null)
            {
                return false;
            }
            try
            {
                _pythonComminInfo.InitRegConfigFromJSFile();
                if (_pythonComminInfo.isTeacherMode)
                {
                    // In teacher mode the given file path replaces the grammar URL before
                    // InitGrammarConfig receives it with the data.
                    _pythonComminInfo.grammarJudgementUrl = filePath;
                }

                // The flag stays false if the init fails or throws.
                isSyntaxCheckReady = false;
                var ret = await InitGrammarConfig(_ideBrowser, _pythonComminInfo.grammarJudgementUrl, data);
                if (!ret)
                {
                    return false;
                }
                isSyntaxCheckReady = true;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("InitProjectData Exception{0}", e.Message);
            }

            return false;
        }
        public async FSTask<string> GetBlockCodes()
        {
            // Returns an empty string when there is no extend JSON or no browser, without calling
            // the page.
            if (string.IsNullOrEmpty(_pythonComminInfo.projectDefaultExtendJson))
            {
                return "";
            }

            string ret = "";
            bool done = false;
            if (_ideBrowser == null)
            {
                return ret;
            }
            _ideBrowser.EvaluateJavaScript("GetEditableData()",(codes) =>
            {
                ret = codes;
                done = true;
            });
            // This waits with no timeout until the browser callback runs.
            while (!done)
            {
                await FSTask.Delay(30);
            }
            return ret;
        }

        /// <summary>
        /// Returns a single space, never an empty string. timeOut is in milliseconds counted by the
        /// 30 ms steps, not by wall time, and zero or a negative value waits indefinitely.
        /// </summary>
        public async FSTask<string> GetEditorString(long timeOut = -1)
        {
            string ret = " ";
            if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt && string.IsNullOrEmpty(curOpenFileName))
            {
                return ret;
            }
            bool done = false;
            GetCodes(delegate(string txt)
            {
                ret = txt;
                done = true;
            });
            var t = 0;
            while (!done)
            {
                t+= 30;
                await FSTask.Delay(30);
                // With timeOut 100, t reaches 30, 60, 90 and then 120, so the loop breaks after
                // four delays.
                if (timeOut > 0&& t >= timeOut)
                {
                    break;
                }
            }
            return String.IsNullOrEmpty(ret) ? " " : ret;
        }

        /// <summary>
        /// Always returns null. Results are shown through ParseOJResult or the terminal error box.
        /// Capture 3 is ended on the rule-error path, the success path and the fall-through path.
        /// </summary>
        public async FSTask<string> CheckOJCode()
        {
            await UIUtil.BeginCaptureWebView(3);
            ClearConsole();
            
            var api = WebAPI.Instance;
            string codeStr = await GetEditorString();
            
            // Outside free creation the text is normalized and then written back, so the editor
            // shows exactly what gets checked and submitted.
            if (!_pythonComminInfo.isFreeCreation)
                codeStr = PythonSoftUtil.ReplaceChineseSymbol(codeStr);
            
            await SetEditorString(codeStr);
            
            // A non-null error stops the method before saving or submitting.
            string err = this._pythonComminInfo.CheckRegBeforePlay(codeStr);
            if (err != null)
            {
                UIUtil.EndCaptureWebView(3);
                CombineErrorToTerminalAndErrorBox(err, false);
                return null;
            }

            await SaveAsync(false, "AutoSave");

            
            await api.PostSubmissionNew(_appProxy.UserId.ToString(), _appProxy.UserInfo?.nickname, _pythonComminInfo.ojProblemId, codeStr, 
                "Python", false, true);
            
            ShowOjWait();
            if (api.errorCode == 0)
            {
                var data = api.requestedData["data"];
                if (data.ContainsKey("sessionKey"))
                {
                    string key = data.ReadString("sessionKey");
                    // Polls at most 60 times at 500 ms each, about 30 seconds. Success needs
                    // errorCode 0 and errorMsg "success", and any exception stops polling.
                    for (int i = 0; i < 60; i++)
                    {
                        try
                        {
                            await FSTask.Delay(500);
                            await api.GetJudgementResultEx(key, false);

                            if (api.errorCode == 0 && api.errorMsg == "success")
                            {
                                var resData = api.requestedData["data"];
                                ParseOJResult(resData);
                                UIUtil.EndCaptureWebView(3);
                                return null;
                            }
                            Debug.LogError("error codeinfo=" + api.requestedData.ReadString("errMsg"));
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                            break;
                        }
                    }
                }
            }
            // Reached when the submission fails, no sessionKey comes back, all polls miss, or an
            // exception ends the loop.
            HideOjWait();
            UIUtil.EndCaptureWebView(3);
            return null;
        }
    }
}

/*
 * Handles the C++ editor's server-side loading and code retrieval. It takes the grammar-judgement
 * file status reported by the embedded browser, and outside teacher mode it fetches that file from
 * the server with retries, force-exiting the class if all of them fail. JavaScript engine errors
 * are sent through the OJ compile path by temporarily switching `_cppCodeCommonInfo.ideType` and
 * restoring it afterwards. Byte content comes from a local disk cache, a download, or a fallback
 * URL. Code is read from the browser editor through a callback that flips a flag, which
 * `TimeOutCheck` then polls.
 */
using Dravilix;
using Dravilix.Morton3D.Player.CPP;
using System;
using Cysharp.Threading.Tasks;
using FairyGUI;
using PureMVC.Patterns;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;
using System.Linq;
using static VeryFS.Framework.Runtime.UIModule;
using JSONNode = ZenFulcrum.EmbeddedBrowser.JSONNode;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using Debug = UnityEngine.Debug;
using Vec2 = UnityEngine.Vector2;
using VeryFS.Utilities.Async;
using Newtonsoft.Json;
using VeryFS.Framework.Runtime;
using static IL2CppUtility;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        //获取最新语法判定json
        private async void SetGrammarJudgementValue(CppCodeViewController _this, JSONNode args)
        {
            // The browser result is re-serialized to JSON text and parsed as an array; its first
            // element is the status string.
            string result = args.AsJSON;
            JsonData jsonData = JsonMapper.ToObject(result);
            string jsFileStatus = jsonData[0].ToString();
            global::IL2Log.LogOnline("window.JSFileStatus=" + jsFileStatus, TAG);
            // Any "1" in the status counts as loaded, so `_jsFileStatus` becomes true and the
            // server fallback is skipped.
            if (jsFileStatus.Contains("1"))
            {
                _this._jsFileStatus = jsFileStatus.Contains("1");
                return;
            }
            // In teacher mode only a hint is shown; `_jsFileStatus` is left unchanged and no retry
            // or forced exit happens.
            if (_this._cppCodeCommonInfo.isTeacherMode)
            {
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.ShowHint("语法判定文件加载失败 ，请检查语法判定文件");
                return;
            }

            //非老师模式时，获取远端语法判定文件最多重试5次，每500ms执行一次重试
            int maxRetries = 5;
            int tryCount = 0;
            string tempJsonResult = "";
            // Each pass makes one fetch, and success means the parsed JSON has a noticeDict key.
            // For example, if attempts 1 and 2 throw and attempt 3 has the key, the loop breaks
            // with tryCount at 2.
            while (tryCount < maxRetries)
            {
                try
                {
                    tempJsonResult = await _this._cppCodeCommonInfo.GetJsRegexFromWebJson(_this._cppCodeCommonInfo.grammarJudgementUrl);
                    JsonData tempJsonData = JsonMapper.ToObject(tempJsonResult);
                    //noticeDict 为正则表达式文件返回数据的楂键值对
                    if (tempJsonData.ContainsKey("noticeDict"))
                    {
                        // The downloaded text is stored only when non-empty, but the status
                        // becomes true whenever the key exists.
                        if (!string.IsNullOrEmpty(tempJsonResult))
                        {
                            _this._cppCodeCommonInfo.grammarJsonContent = tempJsonResult;
                        }
                        _this._jsFileStatus = true;
                        break;
                    }
                    else
                    {
                        await FSTask.Delay(500);
                    }
                }
                catch (Exception ex)
                {
                    // A fetch or parse exception counts as one failed attempt and waits 500 ms
                    // before the next.
                    IL2Log.LogError(ex.Message, "window.JSFileStatus=");
                    await FSTask.Delay(500);
                }
                tryCount++;
            }

            //浏览器解析异常
            if (!_this._jsFileStatus)
            {
                IL2Log.LogError($"浏览器-后端解析语法判定文件-均异常-{tempJsonResult}", TAG);
                if (!_this._jsFileStatus)
                {
                    IL2Log.LogError($"浏览器-后端解析语法判定文件-均异常-{tempJsonResult}", TAG);
                    _this.errorExitMessage = "解析语法判定文件异常，请退出重试";
                    _this.exitClassTokenSource?.Cancel();
                    _this.ExceptionForceExitClass(_this.errorExitMessage);
                }
            }
            // This is reached whenever the browser status lacked "1" outside teacher mode, whether
            // or not the server fallback succeeded.
            WebAPI.Instance.TrackU3D(_this._appProxy.BuildTrackU3DData("js_Regex_Error", _this._cppCodeCommonInfo.grammarJudgementUrl));
            global::IL2Log.LogOnline("Cpp浏览器解析正则失败->进行后端解析",TAG);
        }

        /// <summary>
        /// Reruns the student's code through the OJ compile path after a JavaScript engine error,
        /// showing the OJ output panel while it compiles.
        /// </summary>
        private async void JsErrorOJCode(CppCodeViewController _this, JsonData jsonData, string errorInfo)
        {
            global::IL2Log.LogOnline("window.GetCPPErrorType()" + errorInfo,TAG);
            string tempErrorMsg = "";
            // Only runtime or unspecified error types extract a message, using a row:column
            // pattern on the first element. If nothing is extracted, the raw first element is
            // used; other error types keep an empty string.
            if (errorInfo == "runtime" || string.IsNullOrEmpty(errorInfo))
            {
                if (jsonData != null && jsonData.Count>0)
                {
                    tempErrorMsg = _this.CheckSystemError(jsonData[0].ToString(), new string[] { "(\\d+):(\\d+)" }, true);
                    tempErrorMsg = string.IsNullOrEmpty(tempErrorMsg)?jsonData[0].ToString():tempErrorMsg;
                }
                else
                {
                    // With no data, null is what reaches `RunJSErrorOJCode` as jsEngineErrorInfo.
                    tempErrorMsg = null;
                    IL2Log.LogError("GetCPPErrorType jsonData 为空，无法提取错误信息",TAG);

                }
                global::IL2Log.LogOnline("window.GetCPPErrorType()-tempErrorMsg=" + tempErrorMsg,TAG);
            }
            // The current IDE type is saved because it is switched to OJ for this run and restored
            // in finally.
            PythonSoftIdeType curIdeType = _this._cppCodeCommonInfo.ideType;
            try
            {
                _this._ojRunOutputCom.visible = true;
                _this._ojRunStateContrl.selectedIndex = 2;
                _this._output_area_input.SetSelectedPage("js_input");
                _this.PrintToTerminal("编译中...");
                _this._codeInputAreaController.SetSelectedPage("none");
                
                _this._cppCodeCommonInfo.ideType = PythonSoftIdeType.OJ;

                string totalCompileCode = _this.curRunStudentCodeStr;
                int totalCompileStartRowNum = 0;
                if (_this._cppCodeCommonInfo.CPPRegConfig != null)
                {
                    // With a regex config, the student code is combined with the server contact
                    // code and the out value gives the start row; without one, the plain code and
                    // row 0 are passed.
                    totalCompileCode = _this.curRunStudentCodeStr.ConcatCode(_this._cppCodeCommonInfo.CPPRegConfig.frontCode.Count,_this._cppCodeCommonInfo.CPPRegConfig.serverContactCode,out totalCompileStartRowNum);
                    global::IL2Log.LogOnline($"拼接代码内容->\n{totalCompileCode}", TAG);
                }

                // The completion callback stops the run whatever success value it receives.
                await _this.RunJSErrorOJCode(isSuccess => _this.StopRun(false), _this.curRunStudentCodeStr, totalCompileCode, totalCompileStartRowNum,
                    isJsToOJMode: true, jsEngineErrorInfo: tempErrorMsg);
                _this.CalculateOJListHeight();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
            finally
            {
                // Finally resets the compile flag, restores the IDE type and hides the web view
                // even when the run throws.
                _this.isOJCompileIng = false;
                _this._cppCodeCommonInfo.ideType = curIdeType;
                _this.SetWebH5Visiable(false);
            }
            global::IL2Log.LogOnline("JS引擎报错->类型->" + errorInfo,TAG);
            global::IL2Log.LogOnline("JS引擎报错->提取->" + tempErrorMsg,TAG);
        }

        /// <summary>
        /// Tries sources in order: the local cache (only when IsUseNewLoading is set), then a
        /// download, then resetDefaultUrl. If both downloads fail the result is an empty array,
        /// which ends the loop without a prompt. Without a reset URL, a null result shows a message
        /// box: choice 0 quits the IDE and returns null, and any other choice repeats the whole
        /// chain.
        /// </summary>
        private async FSTask<byte[]> GetDataFromServer(string url, string resetDefaultUrl = null, bool useLocalCache = true)
        {
            if (string.IsNullOrEmpty(url))
            {
                global::IL2Log.LogOnline($" GetDataFromServer url is null", TAG);
                return null;
            }

            byte[] fileContent = null;
            try
            {
                while (true)
                {
                    // Cleared on each pass so a retry never reuses the previous attempt's value.
                    fileContent = null;
                    if (GlobalDefine.IsUseNewLoading)
                    {
                        fileContent = PythonSoftUtil.CheckLocalFIle(CppConstDefine.CppCachePath, url);
                    }

                    if (fileContent == null)
                    {
                        CodeTimer.Start($"GetDataFromServer DownloadProject{url}");
                        fileContent = await PythonSoftUtil.DownloadProject(url);
                        CodeTimer.Stop($"GetDataFromServer DownloadProject{url}");
                        if (fileContent != null)
                        {
                            // Only content from the primary url is written to the cache; fallback
                            // content is not.
                            PythonSoftUtil.WriteFileCacheToDisk(CppConstDefine.CppCachePath, url, fileContent, false);
                        }
                    }

                    if (fileContent == null)
                    {
                        if (!string.IsNullOrEmpty(resetDefaultUrl))
                        {
                            global::IL2Log.LogOnline($"资源{url}异常-加载默认数据{resetDefaultUrl}",TAG);
                            fileContent = await PythonSoftUtil.DownloadProject(resetDefaultUrl);
                            if (fileContent == null)
                            {
                                global::IL2Log.LogOnline($"资源{url}和默认数据{resetDefaultUrl}均异常",TAG);
                                // An empty array, rather than null, marks that both URLs failed.
                                fileContent = Array.Empty<byte>();
                            }
                        }
                    }
                    if (fileContent == null)
                    {
                        global::IL2Log.LogError($" GetDataFromServer IDE退出 {url}",TAG);
                        int result = await VeryFS.Framework.Runtime.UIModule.MsgBox("网络异常...", "请检查网络正常后重试",
                            VeryFS.Framework.Runtime.MsgBoxType.OK, "ideLoadErr");
                        if (result ==  0)
                        {
                            Facade.SendNotification("IDE_QUIT_FROM_ERR");
                            global::IL2Log.LogError($"下载工程包失败 IDE退出{url}",TAG);
                            fileContent = null;
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception returns null without showing the prompt.
                global::IL2Log.LogError($"GetDataFromServer Exception" + e.Message,TAG);
                return null;
            }
            return fileContent;
        }

        /***
         * 这个方法物理加载的代码
         */
        private async FSTask<byte[]> GetContentFromServer(string url, Action<byte[]> callBack = null, bool isUseCache = true)
        {
            // The cache is read only when isUseCache is set. Downloaded bytes are not written to
            // disk, and the callback gets the same bytes, possibly null. On an exception null is
            // returned and the callback does not run.
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    global::IL2Log.LogOnline($" GetContentFromServer url is null",TAG);
                    return default;
                }
                
                    byte[] localCache = null;
                if(isUseCache) localCache = PythonSoftUtil.CheckLocalFIle(CppConstDefine.CppCachePath, url);
                    CodeTimer.Start("Cpp Old GetContentFromServer byDraft");

                    if (localCache == null)
                    {
                        var content = await PythonSoftUtil.DownloadProject(url);
                        localCache = content;
                    }
                    callBack?.Invoke(localCache);
                    CodeTimer.Stop("Cpp Old GetContentFromServer byDraft");
                    return localCache;

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only an unchanged submission is tracked. It is labelled draft or original by whether the
        /// question's C++ template has a DraftUrl, and homework or challenge by _isHomework. A
        /// non-C++ template counts as original.
        /// </summary>
        private async FSTask IsTaskChangedCheck()
        {
            bool isChanged = await IsCodeOrFileChanged();
            if (!isChanged)
            {
                string draftUrl = "";
                CPPQuestionTemplate curQuestion = _courseProxy.CurQuestion?.template as CPPQuestionTemplate;
                if(curQuestion != null)	draftUrl = curQuestion.DraftUrl;
                _courseProxy.LearningProxy.TrackSubmitEmptyHomework(string.IsNullOrEmpty(draftUrl) ? "original" : "draft",
                    _isHomework ? "homework" : "challenge");
            }
        }

        /// <summary>
        /// Run按钮触发获取文件内容
        /// </summary>
        /// <returns></returns>
        public async FSTask<string> GetCodeStr()
        {
            string ret = "";
            bool received = false;

            // If `_ideBrowser` is null the callback never fires, so ret stays empty after
            // TimeOutCheck returns.
            _ideBrowser?.EvaluateJavaScript("GetEditableData()", (codes) => {
                // Your JS code is evaluated and the result (as JSON) comes back here.
                ret = codes;
                received = true;
            });

            await TimeOutCheck(() => received, 30f, 10);

            return ret;
        }

        /// <summary>
        /// 保存获取对应的代码，失败直接复制
        /// </summary>
        /// <returns></returns>
        private async FSTask<string> GetCodeStr1(long timeOut)
        {
            string ret = "";
            bool received = false;
            // Skulpt mode with no open file returns a single space without asking the editor.
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt && string.IsNullOrEmpty(curOpenFileName))
            {
                return " ";
            }

            GetCodes((txt) =>
            {
                // Your JS code is evaluated and the result comes back here.
                ret = txt;
                received = true;
            });

            await TimeOutCheck(() => received, 30f, 10);

            // Empty results become a single space, so callers never get an empty string.
            return string.IsNullOrEmpty(ret) ? " " : ret;
        }
    }
}

/*
 * Loads the C++ grammar-checking configuration for the code view and fills frontCode, endCode,
 * studentCodeRetract and the notice, server-contact and indent settings of _cppCodeCommonInfo. The
 * configuration comes either from a JS file handed to an embedded browser or from a JSON file
 * fetched from a server. The browser side is asynchronous: a request goes out through
 * EvaluateJavaScript, and TimeOutCheck polls a shared field (_jsFileStatus or _jsValueContent)
 * that is filled from outside until it changes or time runs out. isJsVerifyIng keeps
 * InitGrammarConfig calls from overlapping, and the three shared fields are reset when a call
 * ends.
 */
using System;
using System.Data.Common;
using System.Drawing.Printing;
using FairyGUI;
using Newtonsoft.Json;
using Scripts.Application;
using Spine;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Debug = System.Diagnostics.Debug;
using File = System.IO.File;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Cpp代码视图控制器
    /// </summary>
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Sends the script to the browser and waits for it to report loading. It then reads the
        /// grammar data either as one JSON string or key by key through GetVerifyValue. It reaches
        /// return true after a timeout or a caught exception as well, so the result does not tell
        /// whether any configuration was loaded.
        /// </summary>
        protected virtual async FSTask<bool> InitGrammarConfig(EmbeddedBrowser embeddedBrowser, string jsPath,byte[] jsContent)
        {
            try
            {
                try
                {
                    // Waits until no other InitGrammarConfig call holds isJsVerifyIng, then claims
                    // it, because both calls would share _jsFileStatus and _jsValueContent.
                    await FSTask.When(() => !isJsVerifyIng);
                    isJsVerifyIng = true;
                    // With no bytes the browser loads the script from jsPath itself. With bytes
                    // the content is passed inline as Base64, whose characters cannot break the
                    // double-quoted JavaScript string literal.
                    if(jsContent==null)
                    {
                        IL2Log.LogOnline("JS地址:" + jsPath);
                        embeddedBrowser?.EvaluateJavaScript($"GetJSFile(\"{jsPath}\")");
                    }
                    else
                    {
                        var convertStr=Convert.ToBase64String(jsContent);
                        embeddedBrowser?.EvaluateJavaScript($"SetJSContent(\"{convertStr}\")");
                    }
                    // TimeOutCheck returns true when the limit passes before _jsFileStatus became
                    // true, and false as soon as it did.
                    var isTimeOut=await TimeOutCheck(() => _jsFileStatus, JS_FILE_SET_TIMEOUT,"InitGrammarConfig_jsFileStatus");
                    
                    // On timeout the grammar is taken as one JSON string from GetJSonByJs instead
                    // of being queried key by key.
                    if (isTimeOut)
                    {
                      
                        _jsFileStatus = false;
                        isJsVerifyIng = false;
                        var cppCodeCommonInfo = _cppCodeCommonInfo;
                        cppCodeCommonInfo.grammarJsonContent = await GetJSonByJs();
                    }
     
                    // A non-empty grammarJsonContent, whether from the timeout path or set
                    // earlier, takes priority over the per-key browser queries below.
                    if (!string.IsNullOrEmpty(_cppCodeCommonInfo.grammarJsonContent))
                    {
                        _cppCodeCommonInfo.SetDataFromJson(_cppCodeCommonInfo.grammarJsonContent);
                        _jsFileStatus = false;
                        // frontRearCode holds up to three entries in fixed order: front code, end
                        // code and student-code indent. Each is read only if the array is long
                        // enough, so a one-element array sets frontCode and leaves endCode and
                        // studentCodeRetract unchanged.
                        if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode.Length >= 1)
                        {
                            frontCode = JsCodePreprocessing(_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode[0]);
                        }

                        if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode.Length >= 2)
                        {
                            endCode = JsCodePreprocessing(_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode[1]);
                        }

                        if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode.Length >= 3)
                        {
                            studentCodeRetract = _cppCodeCommonInfo.codeCommonRegConfig.frontRearCode[2];
                        }
                    }
                    else
                    {
                        _jsFileStatus = false;
                        // Each notice key is queried from the browser separately, and a non-empty
                        // reply is passed to SetNoticeRegConfig with the markers _k=_ and _v=_.
                        var noticeDictStrs = CodeCommonInfo.GetGrammarJSNoticdeDictKeys;
                        foreach (var key in noticeDictStrs)
                        {
                            var key1 = key;
                            var convertContent =
                                await GetVerifyValue(_ideBrowser, $"(\"noticeDict\",\"{key1}\")", key1);
                            if (!string.IsNullOrEmpty(convertContent))
                            {
                                await _cppCodeCommonInfo.SetNoticeRegConfig(convertContent, key, "_k=_", "_v=_");
                            }

                            // Cleared after every key so the next key's wait starts from null.
                            _jsValueContent = null;
                        }



                        // The remaining settings are queried from the browser only while
                        // grammarJsonData is null; otherwise the JSON path has already been taken
                        // and only an error is logged.
                        if (_cppCodeCommonInfo.grammarJsonData == null)
                        {
                            var convertContent = await GetVerifyValue(_ideBrowser, $"(\"front_end_code\")",
                                "front_end_code");
                            // Three empty strings are the default, so without a reply frontCode
                            // and endCode are set from empty strings through JsCodePreprocessing
                            // and studentCodeRetract becomes empty.
                            string[] frontRearCodes = new string[3] { "", "", "" };
                            if (!string.IsNullOrEmpty(convertContent))
                            {
                                frontRearCodes =
                                    await _cppCodeCommonInfo.SetFrontRearCodeConfig(convertContent, "_k=_",
                                        "_v=_");
                            }

                            // SetFrontRearCodeConfig may return fewer than three entries, so each
                            // index is checked before use. The indent entry is stored without
                            // JsCodePreprocessing.
                            if (frontRearCodes.Length > 0)
                            {
                                frontCode = JsCodePreprocessing(frontRearCodes[0]);
                            }

                            if (frontRearCodes.Length > 1)
                                endCode = JsCodePreprocessing(frontRearCodes[1]);
                            if (frontRearCodes.Length >= 3)
                                studentCodeRetract = frontRearCodes[2];
                            // Server contact code and indent are queried the same way, and an
                            // empty reply leaves the existing CPPRegConfig values in place.
                            var convertContent2 = await GetVerifyValue(_ideBrowser, $"(\"server_contact_code\")",
                                "server_contact_code");
                            if (!string.IsNullOrEmpty(convertContent2))
                            {
                                var cppCodeCommonInfo = _cppCodeCommonInfo.CPPRegConfig;

                                var conacts =await _cppCodeCommonInfo.SetConcatServerCodeConfig(convertContent2,
                                    "_k=_", "_v=_");
                                cppCodeCommonInfo.serverContactCode = conacts;
                            }

                            var convertContent3 = await GetVerifyValue(_ideBrowser, $"(\"indent\")", "indent");
                            if (!string.IsNullOrEmpty(convertContent3))
                            {
                                var cppCodeCommonInfo = _cppCodeCommonInfo.CPPRegConfig;

                                var indentNumber =await _cppCodeCommonInfo.SetCodeIndentConfig(convertContent3,
                                    "_k=_", "_v=_");
                                cppCodeCommonInfo.indent = indentNumber;
                            }
                        }
                        else
                        {
                            UnityEngine.Debug.LogError("CppNewCodeView->InitGrammarConfig->浏览器获取GetVerifyValue超时走Json了");
                        }
                    }

                    isJsVerifyIng = false;
                }
                catch (Exception e)
                {
                    isJsVerifyIng = false;
                    IL2Log.LogError("语法判定文件解析异常->" + e, TAG);
                }
            }
            finally
            {
                // Runs on every exit, including exceptions, so a failed call cannot leave
                // isJsVerifyIng set and block later calls waiting at FSTask.When.
                _jsValueContent = null;
                _jsFileStatus = false;
                isJsVerifyIng = false;
            }

            return true;
        }
        
        /// <summary>
        /// Awaits the grammar load and calls onGrammarConfigReady only when it reports true. The
        /// delegate is invoked without a null check, so callers pass one.
        /// </summary>
        public async FSTask<bool> InitGrammarConfig(EmbeddedBrowser embeddedBrowser, string jsPath,byte[] jsContent,Action<bool> onGrammarConfigReady)
        {
            bool isReady = await InitGrammarConfig( embeddedBrowser,  jsPath, jsContent );
            if (isReady)
            {
                onGrammarConfigReady.Invoke(isReady);
            }

            return isReady;
        }

        /// <summary>
        /// Called when the grammar config that the new loading starts in the background is ready:
        /// from then on the code can be syntax-checked.
        /// </summary>
        private void OnGrammarConfigInited(bool isReady)
        {
            // Matches the Action<bool> callback of the InitGrammarConfig overload, which calls it
            // only with true.
            isSyntaxCheckReady = isReady;
        }


        /// <summary>
        /// Loads the grammar as JSON from the server instead of through the browser. Returns true
        /// only when non-blank content was parsed and applied, and false on no data, blank content
        /// or any exception.
        /// </summary>
        public async FSTask<bool> InitJsHandlerConfig()
        {
            try
            {
                _cppCodeCommonInfo.InitRegConfigFromJSFile();
                var getUrl = _cppCodeCommonInfo.grammarJudgementUrl;
                // The configured URL names a .txt or .js file, and its JSON counterpart is derived
                // by swapping the extension, e.g. rules.js becomes rules-v0.json. Replace changes
                // every occurrence, not only the ending. After the .txt swap the URL ends in
                // .json, so the .js check no longer matches.
                if (getUrl.EndsWith(".txt"))
                {
                    getUrl = getUrl.Replace(".txt", "-v0.json");
                }
                if (getUrl.EndsWith(".js"))
                {
                    getUrl = getUrl.Replace(".js", "-v0.json");
                }
                // Appends the current tick count as a query parameter, so each request URL differs
                // from the last.
                getUrl = string.Format("{0}?t={1}", getUrl, DateTime.Now.Ticks);
                var pByte=await GetContentFromServer(getUrl);
                if (pByte != null)
                {
                    string  encodeContent3 = IL2CppUtility.GetEncodingBOMStr( pByte  );                    
                    // isSupportH5 is set from the raw text before the blank check, so it is
                    // updated even when the content turns out unusable.
                    _cppCodeCommonInfo.isSupportH5 = IL2CppUtility.IsContaintsTargetStr(encodeContent3, "walnut_webview.createIframe(");
                    if (!string.IsNullOrWhiteSpace(encodeContent3))
                    {
                        if (!string.IsNullOrEmpty(encodeContent3))
                        {
                            _cppCodeCommonInfo.SetDataFromJson(encodeContent3);
                            // Same three-slot frontRearCode reading as in InitGrammarConfig.
                            if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode.Length >= 1)
                            {
                                frontCode = JsCodePreprocessing(_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode[0]);
                            }
                            if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode.Length >= 2)
                            {
                                endCode = JsCodePreprocessing(_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode[1]);
                            }
                            if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode.Length >= 3)
                            {
                                studentCodeRetract = _cppCodeCommonInfo.codeCommonRegConfig.frontRearCode[2];
                            }
                            return true;
                        }
                    }           
                }                
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("语法判定文件解析异常->" + e);
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// 转换器使用浏览器的方式
        /// </summary>
        /// <returns></returns>
        public async FSTask<string> GetVerifyValue(EmbeddedBrowser embeddedBrowser, string jsValue, string key)
        {
            // The method name and arguments form one JavaScript call, e.g. jsValue ("indent")
            // gives GetVerifyValue("indent"). The same text tags the timeout log.
            var tag=$"GetVerifyValue{jsValue}";
            var result = string.Empty;
            if (_cppCodeCommonInfo.grammarJsonData == null)
            {
                // Cleared before the call so only a reply arriving after it ends the wait.
                _jsValueContent = null;
              
                embeddedBrowser?.EvaluateJavaScript(tag);
                // Waits up to 8 seconds for _jsValueContent to be set from outside this method.
                // result is read before the field is cleared, and after a timeout it is normally
                // null.
                var res = await TimeOutCheck(() => _jsValueContent!=null, 8f, tag);
                result = _jsValueContent;
                // On timeout with a key, the value is requested from the JSON data through
                // GetDataFromJson instead and an error is logged. The returned string still comes
                // from the browser field.
                if (res)
                {
                    _jsValueContent = null;
                    if (!string.IsNullOrEmpty(key))
                    {
                        _cppCodeCommonInfo.GetDataFromJson(key, this);
                    }

                    UnityEngine.Debug.LogError("CppCodeView->浏览器获取GetVerifyValue" + jsValue + "失败->超时");
                }
                _jsValueContent = null;
            }
            else
            {
                // When JSON data is already loaded the browser is not asked and an empty string is
                // returned.
                UnityEngine.Debug.LogError("CppCodeView->浏览器获取GetVerifyValue" + jsValue + "已经触发过走Json了");
                _jsValueContent = null;
            }

            return result;
        }
        /// <summary>
        /// Polls condition every 200 ms and returns false as soon as it holds. It returns true when
        /// the time limit passes or exitClassTokenSource is cancelled, so true signals failure.
        /// </summary>
        public async FSTask<bool> TimeOutCheck(Func<bool> condition, float time,string funcname)
        {
            // Elapsed time is counted in 0.2 s steps rather than measured, so a time of 8 gives
            // about 40 polls. The real wait is longer by however long each delay and check take.
            float currentTime = 0f;
            float timestep = 0.2f;
            while (currentTime < time && !exitClassTokenSource.Token.IsCancellationRequested)
            {
                try
                {
                    // The condition is checked before the first delay, so one that already holds
                    // returns at once without waiting.
                    if (condition())
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // A throwing condition is logged and counted as not yet met, so polling
                    // continues.
                    IL2Log.LogError(e.Message);
                }

                await FSTask.Delay(200);
                currentTime += timestep;
            }

            IL2Log.LogError($"方法执行超时->是否主动取消-{exitClassTokenSource?.Token.IsCancellationRequested}-"+funcname,TAG);
            return true;
        }

    }
}

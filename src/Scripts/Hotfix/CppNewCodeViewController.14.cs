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
        
        public async FSTask<bool> InitGrammarConfig(EmbeddedBrowser embeddedBrowser, string jsPath,byte[] jsContent,Action<bool> onGrammarConfigReady)
        {
            // The callback runs only when the load reports ready.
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
            isSyntaxCheckReady = isReady;
        }


        public async FSTask<bool> InitJsHandlerConfig()
        {
            try
            {
                // Loads settings from the JS file first; the server JSON below then overwrites
                // what it covers.
                _cppCodeCommonInfo.InitRegConfigFromJSFile();
                var getUrl = _cppCodeCommonInfo.grammarJudgementUrl;
                // The JSON lives beside the script with a "-v0.json" suffix, e.g. "rules.txt" or
                // "rules.js" becomes "rules-v0.json".
                if (getUrl.EndsWith(".txt"))
                {
                    getUrl = getUrl.Replace(".txt", "-v0.json");
                }
                if (getUrl.EndsWith(".js"))
                {
                    getUrl = getUrl.Replace(".js", "-v0.json");
                }
                // The tick count makes each URL unique so a cached copy is not returned.
                getUrl = string.Format("{0}?t={1}", getUrl, DateTime.Now.Ticks);
                var pByte=await GetContentFromServer(getUrl);
                if (pByte != null)
                {
                    string  encodeContent3 = IL2CppUtility.GetEncodingBOMStr( pByte  );                    
                    // Computed before the blank check, so the flag is set even when the content is
                    // blank.
                    _cppCodeCommonInfo.isSupportH5 = IL2CppUtility.IsContaintsTargetStr(encodeContent3, "walnut_webview.createIframe(");
                    if (!string.IsNullOrWhiteSpace(encodeContent3))
                    {
                        if (!string.IsNullOrEmpty(encodeContent3))
                        {
                            _cppCodeCommonInfo.SetDataFromJson(encodeContent3);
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
                            // True only when non-blank content was parsed. A missing download or
                            // blank content falls through to false.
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
            var tag=$"GetVerifyValue{jsValue}";
            var result = string.Empty;
            // Once JSON data exists, the browser is not queried and an empty string is returned.
            if (_cppCodeCommonInfo.grammarJsonData == null)
            {
                _jsValueContent = null;
              
                embeddedBrowser?.EvaluateJavaScript(tag);
                // Waits up to 8 seconds for the page to deliver a value into _jsValueContent.
                var res = await TimeOutCheck(() => _jsValueContent!=null, 8f, tag);
                // Taken before clearing, so a value that arrives in time is kept.
                result = _jsValueContent;
                // res is true on timeout. In that case the key is filled from the JSON data
                // instead.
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
                UnityEngine.Debug.LogError("CppCodeView->浏览器获取GetVerifyValue" + jsValue + "已经触发过走Json了");
                _jsValueContent = null;
            }

            return result;
        }
        /// <summary>
        /// Polls every 200 ms and counts 0.2 s per poll, so the default 3 s gives at most 15 polls.
        /// Returns false as soon as the condition holds. Returns true on timeout or cancellation.
        /// </summary>
        public async FSTask<bool> TimeOutCheck(Func<bool> condition, float time,string funcname)
        {
            float currentTime = 0f;
            float timestep = 0.2f;
            // Cancellation ends the wait and is reported the same way as a timeout.
            while (currentTime < time && !exitClassTokenSource.Token.IsCancellationRequested)
            {
                try
                {
                    if (condition())
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // An exception in the condition is logged and treated as not met, so polling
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

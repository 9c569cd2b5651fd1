/*
 * Loads the Python grammar-check rules into _pythonComminInfo from one of several sources: a web
 * JSON, the embedded browser's JavaScript, or a versioned JSON file on the server. From those
 * rules it sets frontCode, endCode and studentCodeRetract. The browser paths poll two fields,
 * _jsFileStatus and _jsValueContent, through TimeOutCheck, so each is reset before and after use.
 * The rest of the file runs the online compile chain through LZ4ChannelTaskPool: a hardware-info
 * request, then the sensitive-word check, then the code file transfer, then OnlineReqCompile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using MulticastDelegate = System.MulticastDelegate;
using Dictionary = System.Collections.Generic.Dictionary<string, object>;
using Action = System.Action;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using System.Text;
using System.Linq;
using Scripts.Hotfix;
using UnityEngine.EventSystems;
using ScratchIDE;
using System.Diagnostics;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController: ScratchMortonViewController, ICodeIdeViewController
    {

        /// <summary>
        /// Makes up to five attempts. A reply whose JSON has "noticeDict" is cached and ends the
        /// loop; any other reply waits 500 ms and retries. The result is the last parsed object,
        /// which may lack noticeDict, or null if every attempt threw.
        /// </summary>
        private async FSTask<JsonData> GetGrammarJsonData2()
        {
            JsonData result = null;
            for (var i = 0; i < 5; i++)
            {
                try
                {
                    var __reContent = await _pythonComminInfo.GetJsRegexFromWebJson(_pythonComminInfo.grammarJudgementUrl);
                    // Malformed text throws here, and the catch moves to the next attempt without
                    // the 500 ms wait.
                    result = JsonMapper.ToObject(__reContent);
                    if (result.ContainsKey("noticeDict"))
                    {
                        if (!string.IsNullOrEmpty(__reContent))
                        {
                            _pythonComminInfo.grammarJsonContent = __reContent;
                        }
                        // Setting this flag is what ends a TimeOutCheck wait on _jsFileStatus in
                        // GetJsonFile.
                        _jsFileStatus = true;
                        break;
                    }
                    else
                    {
                        await FSTask.Delay(500);
                        continue;
                    }
                }
                catch (Exception e)
                {
                    IL2Log.LogOnline(e.Message, "[PythonMortonSoftViewController]GetGrammarJsonData");
                }
            }
            return result;
        }

        /// <summary>
        /// Sends the rules to the browser, by path or as content. It then waits up to
        /// JS_FILE_SET_TIMEOUT for _jsFileStatus and falls back to GetJSonByJs on timeout. Cached
        /// JSON content is parsed whole; if there is none, each noticeDict key is fetched from the
        /// browser one by one. Returns true on each path, even after a logged exception, and the
        /// finally clears both polled fields.
        /// </summary>
        private async FSTask<bool> GetJsonFile(EmbeddedBrowser embeddedBrowser, string jsPath, byte[] jsContent = null)
        {
            try
            {
                if (jsContent == null)
                {
                    embeddedBrowser?.EvaluateJavaScript($"GetJSFile(\"{jsPath}\")");
                }
                else
                {
                    // Base64 leaves only letters, digits, '+', '/' and '=', so the bytes cannot
                    // break the double-quoted JavaScript literal.
                    var jsStrBase64 = System.Convert.ToBase64String(jsContent);
                    embeddedBrowser?.EvaluateJavaScript($"SetJSContent(\"{jsStrBase64}\")");
                }

                bool isTimeOut = await TimeOutCheck(() => _jsFileStatus, JS_FILE_SET_TIMEOUT);
                if (isTimeOut)
                {
                    //从Json中获取语法校验规则
                    _jsFileStatus = false;
                    var pythonInfo = _pythonComminInfo;
                    var jsValueContent = await GetJSonByJs();
                    pythonInfo.grammarJsonContent = jsValueContent;
                }
                if (!string.IsNullOrEmpty(_pythonComminInfo.grammarJsonContent))
                {
                    /*** 解析JsonData最终版 ***/
                    _pythonComminInfo.SetDataFromJson(_pythonComminInfo.grammarJsonContent);
                    _jsFileStatus = false;
                    // Entries are used by position: 0 is front code, 1 is end code, 2 is
                    // studentCodeRetract. For example, a two-entry array sets frontCode and
                    // endCode and leaves studentCodeRetract as it was.
                    if (_pythonComminInfo.codeCommonRegConfig.frontRearCode.Length > 0)
                    {
                        frontCode = _pythonComminInfo.codeCommonRegConfig.frontRearCode[0];
                    }
                    if (_pythonComminInfo.codeCommonRegConfig.frontRearCode.Length > 1)
                    {
                        endCode = _pythonComminInfo.codeCommonRegConfig.frontRearCode[1];
                    }

                    if (_pythonComminInfo.codeCommonRegConfig.frontRearCode.Length >= 3)
                    {
                        studentCodeRetract = _pythonComminInfo.codeCommonRegConfig.frontRearCode[2];
                    }
                }
                else
                {
                    //说明Json拿到的也是空
                    //启动浏览器缓存修正机制
                    _jsFileStatus = false;
                    string[] configStr = CodeCommonInfo.GetGrammarJSNoticdeDictKeys;
                    foreach (string item in configStr)
                    {
                        // Each key becomes a browser call such as
                        // GetVerifyValue("noticeDict","key"); an empty reply leaves that key's
                        // config untouched.
                        var jsValueStr = await GetVerifyValue(_ideBrowser, $"(\"noticeDict\",\"{item}\")", item);
                        var jsValueContent = jsValueStr;
                        jsValueStr = null;
                        if (!string.IsNullOrEmpty(jsValueContent))
                        {
                            var re = await _pythonComminInfo.SetNoticeRegConfig(jsValueContent, item);
                        }
                        // Clearing this makes the next key's poll wait for a fresh reply instead
                        // of passing at once on this key's value.
                        _jsValueContent = null;
                        jsValueContent = null;
                    }
                    configStr = null;

                    // A still-null grammarJsonData means no JSON source took over, so front and
                    // end code are also requested from the browser.
                    if (_pythonComminInfo.grammarJsonData == null)
                    {
                        //说明浏览器拿到的也是空的走Json
                        var jsValueStr = await GetVerifyValue(_ideBrowser, "(\"front_end_code\")", "front_end_code");
                        var jsValueContent = jsValueStr;
                        jsValueStr = null;
                        // The three empty defaults mean a missing browser reply sets frontCode,
                        // endCode and studentCodeRetract to "".
                        string[] configStr2 = new string[] {"", "", ""};
                        if (!string.IsNullOrEmpty(jsValueContent))
                        {
                            configStr2 = await _pythonComminInfo.SetFrontRearCodeConfig(jsValueContent);
                        }

                        if (configStr2.Length > 0) frontCode = configStr2[0];
                        if (configStr2.Length > 1) endCode = configStr2[1];
                        if (configStr2.Length >= 3) studentCodeRetract = configStr2[2];
                        jsValueContent = null;
                        configStr2 = null;
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("PyThonSoftView->InitGrammarConfig->浏览器获取GetVerifyValue超时走Json了");
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("语法判定文件解析异常->" + e);
            }
            finally
            {
                _jsValueContent = null;
                _jsFileStatus = false;
            }
            return true;
        }

        /// <summary>
        /// Builds a JSON URL from grammarJudgementUrl and downloads it; ".../rules.js" becomes
        /// ".../rules-v0.json?t=&lt;ticks&gt;". Returns true only when the download yields
        /// non-blank text and parsing does not throw; otherwise it returns false.
        /// </summary>
        private async FSTask<bool> GetJsonFile2(EmbeddedBrowser embeddedBrowser)
        {
            try
            {
                string jsPath;
                _pythonComminInfo.InitRegConfigFromJSFile();
                jsPath = _pythonComminInfo.grammarJudgementUrl;
                if (jsPath.EndsWith(".txt"))
                {
                    jsPath = jsPath.Replace(".txt", "-v0.json");
                }
                if (jsPath.EndsWith(".js"))
                {
                    jsPath = jsPath.Replace(".js", "-v0.json");
                }
                // The current tick count makes each request URL distinct, so a cached copy of an
                // earlier download is not reused.
                jsPath = string.Format("{0}?t={1}", jsPath, DateTime.Now.Ticks);
                var jsFileByte = await GetDataFromServer(jsPath, false, true);
                if (jsFileByte != null)
                {
                    var itemText = global::IL2CppUtility.GetEncodingBOMStr(jsFileByte);
                    if (!string.IsNullOrWhiteSpace(itemText))
                    {
                        if (!string.IsNullOrEmpty(itemText))
                        {
                            // The false argument sets this call apart from the single-argument
                            // call used in GetJsonFile.
                            _pythonComminInfo.SetDataFromJson(itemText, false);
                            if (_pythonComminInfo.codeCommonRegConfig.frontRearCode.Length > 0)
                            {
                                frontCode = _pythonComminInfo.codeCommonRegConfig.frontRearCode[0];
                            }
                            if (_pythonComminInfo.codeCommonRegConfig.frontRearCode.Length > 1)
                            {
                                endCode = _pythonComminInfo.codeCommonRegConfig.frontRearCode[1];
                            }

                            if (_pythonComminInfo.codeCommonRegConfig.frontRearCode.Length >= 3)
                            {
                                studentCodeRetract = _pythonComminInfo.codeCommonRegConfig.frontRearCode[2];
                            }
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("语法判定文件解析异常->" + e);
            }
            return false;
        }

        /// <summary>
        /// 从网页端获取鉴定规则正则数据
        /// </summary>
        /// <param name="embeddedBrowser"></param>
        /// <param name="jsValue"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private async FSTask<string> GetVerifyValue(EmbeddedBrowser embeddedBrowser, string jsValue, string key)
        {
            // Doubles as the script and the log text; jsValue ("front_end_code") yields
            // GetVerifyValue("front_end_code").
            string err = "GetVerifyValue" + jsValue;
            // The browser is only asked while no JSON data exists; otherwise the method returns
            // null and callers skip the key.
            if(_pythonComminInfo.grammarJsonData==null)
            {
                embeddedBrowser?.EvaluateJavaScript(err);
                // Waits about 8 seconds for a non-null reply. Callers must null _jsValueContent
                // beforehand, or a stale value passes the check at once.
                var isTimeOut = await TimeOutCheck(() => _jsValueContent != null, 8);
                if (isTimeOut)
                {
                    // On timeout the method returns "" and has GetDataFromJson fill that key from
                    // the JSON instead.
                    _jsValueContent = "";
                    UnityEngine.Debug.LogError("Python->浏览器获取" + err + "失败->超时");
                    //说明当前的方法没有执行完，这个地方需要从Json中重新获取一下
                    //关键字识别条件判断
                    if(!string.IsNullOrEmpty(key))
                    {
                        _pythonComminInfo.GetDataFromJson(key, this);
                    }
                }
            }
            else
            {
                UnityEngine.Debug.LogError("CppCodeView->浏览器获取" + err + "已经触发过走Json了");
                _jsValueContent = null;
            }
            return _jsValueContent;
        }
        
        /// <summary>
        /// Checks the condition before each 200 ms delay and adds 0.2 per round, so time is roughly
        /// in seconds. The default 10 allows 50 checks. Returns false as soon as the condition
        /// holds, and true with a logged stack trace once time runs out; a time of 0 returns true
        /// without checking.
        /// </summary>
        private async FSTask<bool> TimeOutCheck(Func<bool> condition, float time = 10)
        {
            float timer = 0;
            float add = 0.2f;
            while (timer < time)
            {
                if (condition.Invoke()) return false;
                await FSTask.Delay(200);
                timer += add;
            }
            var st = new System.Diagnostics.StackTrace(true);
            IL2Log.LogError($"方法执行超时->{st}", TAG);
            return true;
        }

        //在线编译
        private async void OnlineReqHardware()
        {
            // The pool is initialised first so the handler assignment and queued task below use a
            // ready pool.
            await LZ4ChannelTaskPool.Init();
            // The handler is registered before queuing, so the hardware-info reply is already
            // routed when it arrives.
            LZ4ChannelTaskPool.reqSysHardwareInfoRet = SysReqHardwareInfoRet;
            ChannelTask curTask = LZ4ChannelTaskPool.QueueTask(new ChannelReqHardwareInfoTask());
            await FSTask.WaitUntil(() => { return curTask.isFinish; });
            // Status 1 follows each failed step in this chain; 1000 and 110 mark the successful
            // hardware and transfer steps.
            if (curTask?.isError == true)
            {
                PrintToTerminal(curTask.errMsg, true);
                CheckStatus(1);
            }
            else
            {
                CheckStatus(1000);
                OnlineCompiling();
            }
        }

        private async void OnlineCompiling()
        {
            var task2 = new ChannelSensitiveWordTestTask(null);
            // Declared before its progress lambda is built, so that lambda can call GetTipStr on
            // the task it is assigned to.
            ChannelTransferByteTask task3 = null;
            task2.onProgress = (v) =>
            {
                var data2 = new JsonData();
                data2["progress"] = v;
                data2["desc"] = "正在检测代码...";
                data2["tip"] = "说明：检测代码需要连接网络，请保持网络顺畅，完成前请勿操作硬件";
                Facade.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", data2);
                if(task2.isError) PrintToTerminal(task2.errMsg, true);
            };
            LZ4ChannelTaskPool.QueueTask(task2);
            await WaitLZ4ChannelTask(task2);

            // Detaching the callback stops progress notifications once the check has finished.
            task2.onProgress = null;
            if (task2.isError)
            {
                PrintToTerminal(task2.errMsg, true);
                CheckStatus(1);
                return;
            }
            // A null conversion falls back to PY_CODE_DEFAULT, so the transfer always carries a
            // program.
            var code = await WareManager.frostyUtils.ToPython();
            if (code == null)
            {
                code = CodeCommonInfo.PY_CODE_DEFAULT;
            }
            // The same UTF-8 bytes are written to the codeFileId path on the device and then
            // passed to OnlineReqCompile.
            var sendData = Encoding.UTF8.GetBytes(code);
            var file_path = FileHelper.GetPath(WareIdeContext.codeFileId);
            task3 = new ChannelTransferByteTask(new ReqBurningModified
            {
                filePath = file_path,
                data1 = sendData,
            });
            task3.onProgress = (v) =>
            {
                var data2 = new JsonData();
                data2["progress"] = v;
                data2["desc"] = $"文件传输中...{v}%";
                data2["tip"] = task3.GetTipStr();
                VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_PROGRESS", data2);
            };
            LZ4ChannelTaskPool.QueueTask(task3);
            await WaitLZ4ChannelTask(task3);
            if (task3.isError)
            {
                PrintToTerminal(task3.errMsg, true);
                CheckStatus(1);
                return;
            }
            CheckStatus(110);
            OnlineReqCompile(sendData);
        }

        /// <summary>
        /// Polls about 30 times a second (1000 / 30 = 33 ms delay), calling action on each
        /// unfinished tick. It returns once the task finishes, or at once if curTask is null.
        /// </summary>
        private async FSTask WaitLZ4ChannelTask(ChannelTask curTask, Action action = null)
        {
            while(true)
            {
                if (curTask?.isFinish == false)
                {
                    action?.Invoke();
                }
                else
                {
                    break;
                }
                int delay = 1000 / 30;
                await FSTask.Delay(delay);
            }
        }
    }
}

/*
 * Connects an embedded browser page to the hardware layer by registering JavaScript-callable
 * functions, and gives AIDogJsBridgeHandler a way to run scripts in the page. Register stores the
 * browser before InitBrowserAI runs, so script calls made through _browser already have a target.
 * Calls from the page come in through the registered callbacks, and hardware replies go back
 * through EvaluateJavaScript. When the page signals that a run has finished, the ExecuteFinished
 * event is raised.
 */
using Newtonsoft.Json;
using Scripts.Application;
using Scripts.Hotfix;
using System;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using ZenFulcrum.EmbeddedBrowser;

namespace Scripts.Hotfix.Services.Runtime.Python
{
    public sealed class PythonHardwareJsBridge : IPythonJsBridge
    {
        public event System.Action ExecuteFinished;
        private EmbeddedBrowser _browser;

        public void Register(EmbeddedBrowser browser)
        {
            if (browser == null) return;
            _browser = browser;
            RegisterPc(browser);
            InitBrowserAI(browser);
        }

        public void StopRun()
        {
            AIDogJsBridgeHandler.ShowDog(false, "");
        }

        private void RegisterPc(EmbeddedBrowser browser)
        {
            UnityEngine.Debug.Log("PythonHardwareJsBridge RegisterPc called");
            browser.RegisterFunction(
                "window.SendHardwareCmd",
                (ZenFulcrum.EmbeddedBrowser.JSONNode args) =>
                {
                    try
                    {
                        string json = args.AsJSON;
                        LitJson.JsonData arr = LitJson.JsonMapper.ToObject(json);
                        // The page passes an array, and only its first element is used as the
                        // command text.
                        var cmd = arr[0].ToString();
                        Singleton<HardwareManager>.Instance.PushRealTimeCommand(cmd, null, (result) =>
                        {
                            string retFuncName = "SendHardwareCmdEnd";
                            browser?.EvaluateJavaScript(
                                retFuncName + "(" + JsonConvert.SerializeObject(cmd + "-+-" + result) + ")",
                                (data) => { });
                        });
                    }
                    catch (Exception)
                    {
                        // An exception while parsing the arguments or pushing the command is
                        // reported to the page as the string error.
                        browser?.EvaluateJavaScript(
                            "SendHardwareCmdEnd(\"error\")",
                            (data) => { });
                    }
                });
            browser.RegisterFunction(
            "window.WriteHardwareRegister",
            (ZenFulcrum.EmbeddedBrowser.JSONNode args) =>
            {
                try
                {
                    // Register writes are skipped entirely in MicroPython mode.
                    if (Singleton<HardwareManager>.Instance.IsMicropython)
                    {
                        return;
                    }
                    string json = args.AsJSON;
                    LitJson.JsonData arr = LitJson.JsonMapper.ToObject(json);
                    // The register and each data entry are cast from int to byte, which in the
                    // default unchecked context keeps only the low 8 bits, so 300 becomes 44.
                    // Parse exceptions end up in the empty catch, and nothing is written.
                    byte reg = (byte)(int)arr[0];
                    LitJson.JsonData dataArr = arr[1];
                    byte[] data = new byte[dataArr.Count];
                    for (int i = 0; i < dataArr.Count; i++)
                        data[i] = (byte)(int)dataArr[i];
                    Singleton<HardwareManager>.Instance.WriteHardwareRegister(reg, data);
                }
                catch (Exception)
                {
                }
            });
            browser.RegisterFunction(
            "window.ExcuteFinish",
            (ZenFulcrum.EmbeddedBrowser.JSONNode args) =>
            {
                UnityEngine.Debug.Log("PythonHardwareJsBridge ExcuteFinish called");
                AIDogJsBridgeHandler.ShowDog(false, "");
                // Handler exceptions are swallowed so that a failing subscriber cannot break the
                // JavaScript callback.
                try { ExecuteFinished?.Invoke(); } catch { }
            }
        );
        }
        
        private void RegisterMobile(EmbeddedBrowser browser)
        {
        }


        public void RefreshWebPort(EmbeddedBrowser browser)
        {
            var server = global::PythonWebServer.Instance;
            if (server != null)
            {
                // The port is sent as a quoted string; for port 8080 the call is
                // SetWebPort("8080").
                CallJsCode(browser, "SetWebPort", server.Port.ToString());
            }
        }
        /// <summary>
        /// 调用浏览器 js 代码
        /// </summary>
        private void CallJsCode(EmbeddedBrowser browser, string funcName, string value = "")
        {
            if (browser == null) return;
            // 格式化 js 代码，上传参数
            string js = funcName + "(\"" + value + "\")";
            // 执行脚本
            browser.EvaluateJavaScript(js, (data) => { });
        }

        /// <summary>
        /// Works like the overload above but uses the browser saved by Register, and does nothing
        /// until Register has set it.
        /// </summary>
        private void CallJsCode(string funcName, string value = "", bool enableLog = true)
        {
            if (_browser == null) return;
            // 格式化 js 代码，上传参数
            string js = funcName + "(\"" + value + "\")";
            // 执行脚本
            _browser.EvaluateJavaScript(js, (data) => { });
        }
        private void InitBrowserAI(EmbeddedBrowser browser)
        {
            // The delegate is assigned first, so it is already set when the handler's browser
            // setup runs.
            AIDogJsBridgeHandler.CallJsCode = CallJsCode;
            AIDogJsBridgeHandler.InitBrowserAI(browser);
        }
    }
}

/*
 * Opens the embedded web views used by the C++ code view, one for the IDE and one for the H5
 * result page, and waits until each page reports it is ready. OpenWebBrowser creates a browser on
 * a GImage and polls in two phases: first the browser's IsLoaded flag, then a page-side
 * "pageStatus" script value. At set counts it reloads the URL, and on later counts it also
 * re-downloads the JS code and restarts the Python web server if it has stopped. CreateWebBroswrH5
 * and CreateWebBroswrIde each keep one browser in a field and set createWebBroswrState only for
 * the duration of their CreateWebIdeCom call. ShowWebIde can reuse a browser looked up by name
 * from CommonWebIdeUtil before it calls CheckWebCodeIde.
 */
using System;
using System.IO;
using LitJson;
using PureMVC.Patterns.Mediator;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Creation.Runtime;
using Scripts.Application;
using Scripts.Hotfix;
using static UnityEngine.Networking.UnityWebRequest;
using ZXing;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using FairyGUI;
using Application = UnityEngine.Application;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {

        /// <summary>
        /// 创建Webview
        /// </summary>
        /// <param name="webUrl"></param>
        /// <param name="webViewCom"></param>
        /// <param name="createWebBroswrState"></param>
        /// <returns></returns>
        private async FSTask<EmbeddedBrowser> OpenWebBrowser(string webUrl, GImage webViewCom, CreateWebBroswrState createWebBroswrState)
        {
            EmbeddedBrowser webBrowser = null;
            // The server path is set before the browser is created, so the URL loaded below is
            // served from the C++ web-code location.
            PythonWebServer.ServerPath = CppConstDefine.WebCodeType;
            webBrowser = null;
            float offsetX = webViewCom.x;
            webViewCom.visible = false;
            //隐藏Gcom会导致webview被销毁
            webViewCom.displayObject.gameObject.SetActive(false);
            // The browser is created hidden while the host game object is inactive, and the object
            // is switched back on straight after, so only the GImage stays hidden until loading
            // finishes.
            webBrowser = EmbeddedBrowser.Create(webUrl, webViewCom, isVisible: false);
            webViewCom.displayObject.gameObject.SetActive(true);
            webBrowser.SetUnDestroyOnLoad();
            var loopCount = 0;
            // Phase one polls IsLoaded about every 200 ms. At iteration 150 the URL is reloaded
            // through GetNewPortHttpURL. At 250 and 350 the JS code is also re-downloaded and the
            // server restarted if it is down. If Create returned null, this loop is skipped.
            while (webBrowser != null && !webBrowser.IsLoaded)
            {
                loopCount++;
                if (loopCount == 150 || loopCount == 250 || loopCount == 350)
                {
                    #region 强刷代码/强刷服务
                    if (loopCount == 250 || loopCount == 350)
                    {
                        await ForceDownloadJsCode();
                        await FSTask.Delay(200);
                        if (!PythonWebServer.Instance.IsRunning)
                        {
                            PythonWebServer.RestartPythonServer();
                            await FSTask.Delay(200);
                        }

                        IL2Log.LogError("强制清除IDE缓存->Wait Webview Load", TAG);
                    }
                    #endregion

                    await FSTask.Delay(100);
                    //加载url
                    webBrowser?.LoadURL(GetNewPortHttpURL(createWebBroswrState, webUrl));
                    await FSTask.Delay(200);
                }

                // After 500 iterations the user gets a message box. Result 0 hides the browser,
                // sends IDE_QUIT_FROM_ERR and returns null. Any other result reloads the original
                // URL and resets the counter to 0, so the wait can repeat with no limit.
                if (loopCount > 500)
                {
                    Debug.Log("CppCodeViewController等待webBrowser Isload次数超过500=====");
                    var ret = await UIModule.MsgBox("加载IDE失败", webUrl, MsgBoxType.NormalWithReport, "ideLoadErr");
                    if (ret == 0)
                    {
                        webBrowser.Hide();
                        webBrowser = null;
                        Facade.SendNotification("IDE_QUIT_FROM_ERR");
                        Debug.Log("CppCodeViewController 等待_webH5Browser  IDE退出 ");
                        return null;
                    }
                    else
                    {
                        webBrowser?.LoadURL(webUrl);
                        webBrowser?.SetVisible(false);
                        loopCount = 0;
                    }
                }

                IL2Log.LogOnline($"Wait Webview Load {loopCount}", TAG);
                await FSTask.Delay(200);
            }

            bool loaded_web = false;
            var checkCount = 0;
            var maxCheckCount = 400;
            // Phase two asks the page for pageStatus. The callback sets loaded_web when the result
            // contains "loaded", and that can happen after the check below, so the break may only
            // be seen on a later pass.
            while (!loaded_web)
            {
                // Reached with a null browser only when Create returned null, because the quit
                // path above returns at once.
                if (webBrowser == null)
                {
                    Debug.Log("CppCodeViewController 循环中Browser置空，直接返回=====");
                    return null;
                }
                webBrowser?.EvaluateJavaScript("pageStatus", (ret) =>
                {
                    if (ret == "loaded" || (ret != null && ret.Contains("loaded"))) loaded_web = true;
                    Debug.Log($"ret-----------{ret}------------------------");
                });
                Debug.Log($"EmbeddedBrowser loaded {loaded_web} with loop {checkCount}");
                if (loaded_web) break;
                await FSTask.Delay(100);
                checkCount++;

                #region 强刷代码/强刷服务

                // Same reload schedule as phase one, but the first plain reload comes at 120
                // instead of 150.
                if (checkCount == 120 || checkCount == 250 || checkCount == 350)
                {
                    if (checkCount == 250 || checkCount == 350)
                    {
                        await ForceDownloadJsCode();
                        await FSTask.Delay(200);
                        if (!PythonWebServer.Instance.IsRunning)
                        {
                            PythonWebServer.RestartPythonServer();
                            await FSTask.Delay(200);
                        }

                        IL2Log.LogError("强制清除IDE缓存->EmbeddedBrowser loaded", TAG);
                    }
                    await FSTask.Delay(100);
                    //加载url
                    webBrowser?.LoadURL(GetNewPortHttpURL(createWebBroswrState, webUrl));
                    await FSTask.Delay(100);
                }

                #endregion

                // After more than 400 checks the loop gives up but does not fail: the browser is
                // still initialised and returned even if the page never reported "loaded".
                if (checkCount > maxCheckCount) break;
            }

            // Extra browser setup runs before the GImage is shown, so the page appears only once
            // it has been set up.
            InitBrowserEx(webBrowser);
            webViewCom.visible = true;
            //测试环境，初始化Airtest所需的JavaScript
            if (AppDefines.IsTesting && AppDefines.IsAirTest)
            {
                // The Airtest JavaScript and the __OnH5Msg handler are added only when both the
                // testing and AirTest flags are set.
                InitAirTestJavaScript(webBrowser);
                webBrowser?.RegisterFunctionEx("__OnH5Msg", OnH5Msg);
            }
            return webBrowser;
        }



        /// <summary>
        /// 创建web结果H5
        /// </summary>
        /// <param name="isRefresh">是否刷新</param>
        /// <returns></returns>
        public async FSTask<bool> CreateWebBroswrH5(bool isRefresh = false)
        {
            // An existing H5 browser is reused as it is. Its title and visibility are not reset
            // here.
            if (_webH5Browser != null)
            {
                return true;
            }
            _webH5ViewCom.visible = false;
            _webH5ViewCom_View.visible = true;
            // When H5 is not supported, no browser is created and the method still reports
            // success.
            if (_cppCodeCommonInfo.isSupportH5)
            {
                if (_webH5Browser == null)
                {
                    createWebBroswrState = CreateWebBroswrState.H5;
                    // The state is H5 only while CreateWebIdeCom runs and goes back to None
                    // straight after.
                    _webH5Browser = await CreateWebIdeCom(_webH5ViewCom, CodeWebViewServer, createWebBroswrState);
                    createWebBroswrState = CreateWebBroswrState.None;
                    CodeCommonH5DevInfo.ReportDeviceInfo(_webH5Browser);
                }
                SetBrowserTitle(_webH5Browser, "popupH5");
                _webH5Browser?.SetVisible(false);
                _webH5ViewCom_View.visible = false;
                // Returns false only when H5 is supported and browser creation returned null.
                return _webH5Browser != null;
            }
            _webH5ViewCom_View.visible = false;
            return true;
        }

        /// <summary>
        /// 创建SCM-IDE
        /// </summary>
        private async FSTask<bool> CreateWebBroswrIde()
        {
            _ideWebviewCom.visible = false;
            // An IDE browser that already exists is shown again, and marked not closed, only under
            // the new-loading flag. In every case it returns true without creating another one.
            if (_ideBrowser != null)
            {
                if (GlobalDefine.IsUseNewLoading)
                {
                    _ideBrowser.IsClose = false;
                    _ideWebviewCom.visible = true;
                }
                return true;
            }
            if (_ideBrowser == null)
            {
                //非展示
                await FSTask.Delay(20);
                createWebBroswrState = CreateWebBroswrState.IDE;
                _ideBrowser = await CreateWebIdeCom(_ideWebviewCom, CodeIDEServer, createWebBroswrState);
                createWebBroswrState = CreateWebBroswrState.None;
                // Only the type test matters here: the launch argument itself is not used. A
                // prepare-course launch turns on back scrolling.
                if (AppModule.LaunchArgument is PrepareCourseArgument launchArg)
                {
                    _ideBrowser?.OpenBackScrollWheel();
                }
            }

            SetBrowserTitle(_ideBrowser, "ide");
            return _ideBrowser != null;
        }



        /// <summary>
        /// 加载web
        /// </summary>
        public async FSTask<bool> ShowWebIde()
        {
            // Under the new-loading flag the JS code check is skipped here.
            if (!GlobalDefine.IsUseNewLoading)
                await CheckJsCode();
            // With isRemoveLoading, a browser already made and kept by CommonWebIdeUtil under the
            // web-code-type name is taken over and set up the same way as a new one.
            if (_ideBrowser == null && GlobalDefine.isRemoveLoading)
            {
                _ideBrowser = await CommonWebIdeUtil.Instance.GetEmbeddedBrowserByName(CppConstDefine.WebCodeType);
                if (_ideBrowser != null)
                {
                    InitBrowserEx(_ideBrowser);
                    SetBrowserTitle(_ideBrowser, "ide");
                }
            }
            var retWeb = await CheckWebCodeIde();
            // The shared browser image is copied onto the source component and its scale reset
            // before the result is checked, so this happens even when CheckWebCodeIde fails.
            if (CommonWebIdeUtil.cppBroswerImg != null)
            {
                SimpleCopyImage(_ideWebviewComSource, CommonWebIdeUtil.cppBroswerImg);
                CommonWebIdeUtil.cppBroswerImg.scale = Vector2.one;
            }
            if (!retWeb)
            {
                Debug.LogError("Cpp->CheckWebCodeIde->失败");
                return false;
            }
            return true;
        }
    }
}

/*
 * Creates and waits for the embedded web views that host the Python IDE page and the turtle page,
 * both served by the local Python web server, and retries when they stall. CheckWebIdeAndTurtle
 * builds the turtle view first and then the IDE view. Both go through CreateWebIdeCom, which polls
 * until the browser reports IsLoaded and then until the page's pageStatus returns "loaded". When
 * loading stalls, the polling reloads on a new-port URL and, later, runs ForceDownloadJsCode to
 * wipe and re-extract the PythonWeb files. createWebBroswrState is set around each creation so
 * that the reload URL is built for the page being loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FairyGUI;
using LitJson;
using PureMVC.Patterns.Observer;
using Scripts.Application;
using UnityEngine;
using UnityEngine.Events;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;


namespace Scripts.Hotfix
{
    //python mortonSoft ViewController
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Stops the run, shows a hint, discards the current H5 browser and creates a new one; it
        /// returns true once the setup calls have been issued.
        /// </summary>
        private async FSTask<bool> ReloadWebH5()
        {
            StopRun(false);
            Facade.ShowHint("H5网页加载失败，请点击运行重试", false);
            if (_webH5Browser != null)
            {
                _webH5Browser.Hide();
                // The browser is taken out of the shared MobileBrowsers list before the field is
                // cleared, so the list does not keep a hidden browser.
                if (UIUtil.MobileBrowsers.Contains(_webH5Browser))
                {
                    UIUtil.MobileBrowsers.Remove(_webH5Browser);
                }
                _webH5Browser = null;
            }
            // The JS setup calls below need the recreated browser, so they run only after this
            // await.
            await CreateH5BrowserIfNeeded();
            CallJsCode("SetResourceDir", $"{workspace}/", true);
            NotifyJsWebPort();
            SetAssociateParam();
            return true;
        }

        /// <summary>
        /// Only the Normal IDE type gets a turtle browser; other types, or an already created
        /// browser, return true without creating anything.
        /// </summary>
        private async FSTask<bool> InitTurtleView()
        {
            _turtleWebviewCom.visible = false;
            if (_turtleBrowser == null && _pythonComminInfo.ideType == PythonSoftIdeType.Normal)
            {
                var turtleUrl = $"{PythonWebServer.GetHttpUrl()}turtle.html";
                // The state stays PyTurtle for the whole creation, so retries inside
                // CreateWebIdeCom build turtle URLs; it is reset to None afterwards.
                createWebBroswrState = CreateWebBroswrState.PyTurtle;
                _turtleBrowser = await CreateWebIdeCom(_turtleWebviewCom, turtleUrl);
                createWebBroswrState = CreateWebBroswrState.None;
                SetBrowserTitle(_turtleBrowser, "turtle");
                return _turtleBrowser != null;
            }
            return true;
        }

        /// <summary>
        /// Deletes the extracted PythonWeb folder and unpacks a fresh copy, either from the bundled
        /// asset or from a downloaded zip. Errors are logged rather than thrown, so the retry loops
        /// that call this keep polling.
        /// </summary>
        public async FSTask ForceDownloadJsCode()
        {
            var exportDir = Path.Combine(UnityEngine.Application.persistentDataPath, "PythonWeb");
            byte[] data = null;

            try
            {
                // If the delete fails, the error is logged and extraction still goes ahead over
                // whatever remains.
                if (Directory.Exists(exportDir)) Directory.Delete(exportDir, true);
            }
            catch (Exception e)
            {
                global::IL2Log.LogError(e.Message, TAG);
            }

            try
            {
                if (AppDefines.IsUseBundleWeb)
                {
                    var loader = AssetLoader.StartLoad($"json/pythonwebcode.bytes");
                    var resource = await loader.WaitForCompletion();
                    var textAsset = resource as TextAsset;
                    resource = null;
                    if (textAsset == null)
                    {
                        Debug.LogError($"PythonWeb");
                        // The old folder has already been deleted at this point, so leaving here
                        // leaves no extracted files.
                        return;
                    }
                    data = textAsset.bytes;
                    loader = null;
                    textAsset = null;
                }
                else
                {
                    // Appending the current time as a query value makes each request URL different
                    // from the last one.
                    var requestUrl = $"{PythonSoftUtil.jsCodeZipUrl}?time={DateTime.Now.ToString()}";
                    var temp = await GetDataFromServer(requestUrl, true, true);
                    data = temp;
                    temp = null;
                    requestUrl = null;
                }

                PythonSoftUtil.UnZipProject(data, exportDir, false);
                if (CodeCommonMission != null)
                {
                    await CodeCommonMission.CheckJsCodeUpdate("PythonWeb");
                }
            }
            catch (Exception e)
            {
                global::IL2Log.LogError(e.Message, TAG);
            }
        }

        /// <summary>
        /// The IDE browser is created only once; later calls return true without reloading it.
        /// </summary>
        public async FSTask<bool> NewLoadWebView()
        {
            if (_ideBrowser == null)
            {
                _ideWebviewCom.visible = false;
                // Points the local server at PythonWeb, the same folder that ForceDownloadJsCode
                // deletes and re-extracts.
                PythonWebServer.ServerPath = "PythonWeb";
                string webUrl = HardwareDebugFlags.UseDebugIdeUrl ? "http://10.200.30.66:8080/ide" : $"{PythonWebServer.GetHttpUrl()}ide.html";
                createWebBroswrState = CreateWebBroswrState.IDE; 
                _ideBrowser = await CreateWebIdeCom(_ideWebviewCom, webUrl);
                createWebBroswrState = CreateWebBroswrState.None;

                // Back scroll-wheel handling is turned on only when the app was launched with a
                // PrepareCourseArgument.
                var createParam = AppModule.LaunchArgument as PrepareCourseArgument;
                if (createParam != null)
                {
                    _ideBrowser?.OpenBackScrollWheel();
                }
                SetBrowserTitle(_ideBrowser, "ide");
                return _ideBrowser != null;
            }
            return true;
        }

        /// <summary>
        /// The order is fixed: turtle first, then the IDE. The first failure returns false, so the
        /// IDE is not built if the turtle view fails.
        /// </summary>
        public async FSTask<bool> CheckWebIdeAndTurtle()
        {
            CodeTimer.Start("11111111");
            // The JS code update check is skipped under the new loading flow and in free-creation
            // mode.
            if (GlobalDefine.IsUseNewLoading == false && _pythonComminInfo.isFreeCreation == false)
            {
                await CodeCommonMission.InitMissionJsCodeUpdate("PythonWeb");
            }

            bool isSuccess = false;
            CodeTimer.Start("CheckWebTurtle");
            isSuccess = await InitTurtleView();
            if (!isSuccess)
            {
                Debug.LogError($"Python->CheckWebTurtle->失败");
                return false;
            }
            CodeTimer.Stop("CheckWebTurtle");

            CodeTimer.Start("222222222");
            isSuccess = await NewLoadWebView();
            if (!isSuccess)
            {
                Debug.LogError($"Python->CheckWebCodeIde->失败");
                return false;
            }
            CodeTimer.Stop("222222222");
            CodeTimer.Stop("11111111");
            return true;
        }


        /// <summary>
        /// Returns the browser once both waiting phases end. It returns null if the user chooses to
        /// quit or the browser reference is cleared. Phase two gives up after 400 polls and still
        /// returns the browser, even if the page never reported "loaded".
        /// </summary>
        public async FSTask<EmbeddedBrowser> CreateWebIdeCom(GImage webViewCom,string webUrl)
        {
            float origX = webViewCom.x;
            webViewCom.visible = false;
            // The GameObject is deactivated while the browser is created and reactivated right
            // after.
            webViewCom.displayObject.gameObject.SetActive(false);
            var webBrowser = EmbeddedBrowser.Create(webUrl, webViewCom);
            webViewCom.displayObject.gameObject.SetActive(true);
            webBrowser.SetUnDestroyOnLoad();
            var zfBrowser = webBrowser;
            var loaded_web = false;
            int checkErrLoop = 0;

            // Phase one polls IsLoaded every 100 ms.
            while (zfBrowser != null && !zfBrowser.IsLoaded)
            {
                if (zfBrowser == null)
                    {
                        Debug.Log($"[PythonMortonSoftViewController]循环中webBrowser置空，直接返回=====");
                        return null;
                    }
                    checkErrLoop ++;
                    // At poll 150 (about 15 s) the page reloads on a new-port URL. At polls 250
                    // and 350 the web files are also re-extracted, and the server is restarted if
                    // it has stopped.
                    if (checkErrLoop == 150 || checkErrLoop == 250 || checkErrLoop == 350)
                    {
                        if(checkErrLoop == 250 || checkErrLoop == 350)
                        {
                            await ForceDownloadJsCode();
                            await FSTask.Delay(200);
                            if (!PythonWebServer.Instance.IsRunning)
                            {
                                PythonWebServer.RestartPythonServer();
                                await FSTask.Delay(200);
                            }
                            global::IL2Log.LogError("强制清除IDE缓存->Wait Webview Load", TAG);
                        }
                        zfBrowser?.LoadURL(GetNewPortHttpURL(createWebBroswrState,webUrl)); 
                    }
                    // After 500 polls, the user is asked to retry. A result of 0 hides the
                    // browser, sends IDE_QUIT_FROM_ERR and returns null. Any other result reloads
                    // the original URL and resets the counter, so the retries at 150, 250 and 350
                    // happen again.
                    if (checkErrLoop > 500)
                    {
                        Debug.Log($"[PythonMortonSoftViewController]等待webBrowser Isload次数超过一百=====");
                        int clickResult = await UIModule.MsgBox("加载IDE失败", webUrl, MsgBoxType.Retry, "ideLoadErr");
                        if (0 == clickResult)
                        {
                            if (zfBrowser != null)
                            {
                                zfBrowser.Hide();
                                zfBrowser = null;
                            }
                            Facade.SendNotification("IDE_QUIT_FROM_ERR");
                            Debug.Log($"[PythonMortonSoftViewController] 等待_webH5Browser  IDE退出 ");
                            return null;
                        }

                        zfBrowser?.LoadURL(webUrl);
                        zfBrowser?.SetVisible(false);
                        checkErrLoop = 0;
                    }
                    await FSTask.Delay(100);
            }
            checkErrLoop = 0;

            //等待消息
            int loop = 0;
            const int till = 400;

            // Callback for pageStatus; only the exact string "loaded" ends phase two.
            void webpacketFunc(string ret)
            {
                if("loaded" == ret)
                {
                    loaded_web = true;
                }
            }

            while (!loaded_web)
            {
                if (zfBrowser == null)
                {
                    Debug.Log($"[PythonMortonSoftViewController] 循环中Browser置空，直接返回=====");
                    return null;
                }

                zfBrowser?.EvaluateJavaScript("pageStatus", webpacketFunc);

                Debug.Log($"EmbeddedBrowser loaded {loaded_web} with loop {loop}");
                // This check catches a callback that has already run; otherwise the flag is read
                // again on the next pass after the delay.
                if (loaded_web) break;

                await FSTask.Delay(100);
                loop++;
                // Uses the same reload schedule as phase one, except the first reload comes at
                // poll 120.
                if (loop == 120 || loop == 250 || loop == 350)
                {
                    if(loop == 250 || loop == 350)
                    {
                        await ForceDownloadJsCode();
                        await FSTask.Delay(200);
                        if (!PythonWebServer.Instance.IsRunning)
                        {
                            PythonWebServer.RestartPythonServer();
                            await FSTask.Delay(200);
                        }
                        global::IL2Log.LogError("强制清除IDE缓存->EmbeddedBrowser loaded", TAG);
                    }
                    zfBrowser?.LoadURL(GetNewPortHttpURL(createWebBroswrState,webUrl));
                }
                // Caps phase two at about 400 polls, after which the setup below runs even though
                // the page has not confirmed it is loaded.
                if(loop > till) break;
            }



            InitBrowserEx(zfBrowser);
            // The view is made visible only after the browser extensions are set up.
            webViewCom.visible = true;
            if (AppDefines.IsTesting)
            {
                // The AirTest script and the __OnH5Msg handler are registered only when both the
                // testing flag and the AirTest flag are set.
                if (AppDefines.IsAirTest)
                {
                    InitAirTestJavaScript(zfBrowser);
                    zfBrowser?.RegisterFunctionEx("__OnH5Msg", OnH5Msg);
                }
            }
            return zfBrowser;
        }
    }
}

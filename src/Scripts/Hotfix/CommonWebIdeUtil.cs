/*
 * Keeps two embedded browser pages, one per C++ IDE type, and prepares them ahead of use. It
 * stores them by web code type, hands them out on request and reloads them when the local Python
 * web server changes port or path. PreCreateWebIde builds both browsers one after the other
 * through CreateWebIdeCom. That method polls the browser's load flag and then a status value in
 * the page, and at fixed poll counts it reloads the page, restarts the server or re-extracts the
 * page bundle. CheckIDELoadedStatus records the active IDE view controller; ReloadURL later uses
 * it to pick the server path and to re-bind the browser after each load.
 * PythonWebServer.ServerPath is shared global state that most steps set before they build a URL,
 * so the order of calls matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using UnityEngine;
using VeryFS.Utilities;
using UnityEngine.SceneManagement;
using FairyGUI;

namespace Scripts.Hotfix
{
    public partial class CommonWebIdeUtil
    {
        /// <summary>Posts the C++ code's run info (the plot image among it).</summary>
        public const string EVT_CC_POST_CODE_RUNINFO = "EVT_CC_POST_CODE_RUNINFO";

        #region 单例
        /// <summary>
        /// Created on first read of Instance; the constructor is private, so this getter is the
        /// only way to get the object.
        /// </summary>
        private static CommonWebIdeUtil _instance = null;
        public static CommonWebIdeUtil Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new CommonWebIdeUtil();
                return _instance;
            }
        }
        #endregion

        public const string TAG = "CommonWebIdeUtil";

        /// <summary>
        /// Set by CheckIDELoadedStatus and null until that first runs. ReloadURL dispatches on its
        /// concrete type to choose the server path and re-bind the browser. The count-480 recovery
        /// in CreateWebIdeCom takes its mission from it.
        /// </summary>
        private ICodeIdeViewController _iCodeIdeViewController;
        public EmbeddedBrowser newCppBrowser;
        /// <summary>
        /// Host image for the new IDE browser, created in PreCreateWebIde and parked at 1% scale
        /// until AddToParent restores it.
        /// </summary>
        public static GImage newCppBroswerImg;
        /// <summary>
        /// Set true once the new IDE browser has been created, and also when preloading throws, so
        /// anything waiting on IsPreloadCompete is released in both cases.
        /// </summary>
        public static bool isNewCppCompleted = false;

        public EmbeddedBrowser cppbrowser;
        /// <summary>
        /// Host image for the old IDE browser; it follows the same parking and restoring rules as
        /// the new IDE image.
        /// </summary>
        public static GImage cppBroswerImg;
        public static bool isCppComplete = false;

        public string webUrl = string.Empty;


        #region IDE链接转换和控制

        /// <summary>
        /// Maps a web code type, the same value used as the server path, to its preloaded browser.
        /// Only PreCreateWebIde adds entries, and a non-zero count makes any later PreCreateWebIde
        /// call return at once.
        /// </summary>
        private Dictionary<string, EmbeddedBrowser> _webBrowsers = null;
        /// <summary>
        /// Field initializers run before the constructor, so these URLs reflect the server state at
        /// construction time; PreCreateWebIde rebuilds both IDE URLs after it sets the server path.
        /// </summary>
        private string CppIdeServerUrl = $"{PythonWebServer.GetHttpUrl()}" + "ide.html";
        private string CppMissionServerUrl = $"{PythonWebServer.GetHttpUrl()}" + "TaskTargetWeb/index.html";
        private string NewCppIdeServerUrl = $"{PythonWebServer.GetHttpUrl()}" + "ide.html";
        private string NewCppMissionServerUrl = $"{PythonWebServer.GetHttpUrl()}" + "TaskTargetWeb/index.html";

        /// <summary>
        /// GetEmbeddedBrowserByName compares this with the requested name; a mismatch forces a
        /// reload even when the browser's URL already matches.
        /// </summary>
        public static string LastServerPath = string.Empty;
        private List<string> webUrls = new List<string>();
        /// <summary>
        /// Names the browser PreCreateWebIde is building at the moment. ServerPortChange reloads
        /// only that browser, and the value goes back to None after each creation.
        /// </summary>
        private CreateWebBroswrState _createWebBroswrState = CreateWebBroswrState.None;

        private CommonWebIdeUtil()
        {
            _webBrowsers = new Dictionary<string, EmbeddedBrowser>();
            webUrls.Add(CppIdeServerUrl);
            webUrls.Add(CppMissionServerUrl);
            webUrls.Add(NewCppIdeServerUrl);
            webUrls.Add(NewCppMissionServerUrl);

            // The handler stays attached for the life of the singleton, so a port change during
            // preloading reaches the browser being built.
            PythonWebServer.ServerPortChanged += this.ServerPortChange;
        }

        /// <summary>
        /// 当服务器端口发生了变化即使重新加载URL
        /// </summary>
        /// <param name="port"></param>
        private void ServerPortChange(int port)
        {
            try
            {
                // Port changes outside preloading do nothing here. Only a browser still being
                // created is reloaded, because its page was requested under the earlier server
                // settings.
                if (_createWebBroswrState != CreateWebBroswrState.None)
                {
                    switch (this._createWebBroswrState)
                    {
                        case CreateWebBroswrState.IDE:
                            if (cppbrowser != null)
                            {
                                // The old IDE is reloaded only when the server path already names
                                // it. The new IDE branch below sets the path itself before it
                                // reloads.
                                if (PythonWebServer.ServerPath == CppConstDefine.WebCodeType)
                                {
                                    PythonWebServer.ServerPath = CppConstDefine.WebCodeType;

                                    // The URL is built inside the handler, so it reflects the
                                    // server state as it is when the event fires.
                                    ReloadURL(cppbrowser, $"{PythonWebServer.GetHttpUrl()}" + "ide.html");
                                    IL2Log.LogOnlineTag("ServerPortChange-Old-IDE", "EVT_WEB_SERVER_CHANGE_PORT");
                                }
                            }
                            break;
                        case CreateWebBroswrState.NewIDE:
                            if (newCppBrowser != null)
                            {
                                PythonWebServer.ServerPath = CppNewConstDefine.WebCodeType;
                                ReloadURL(newCppBrowser, $"{PythonWebServer.GetHttpUrl()}" + "ide.html");
                                IL2Log.LogOnlineTag("ServerPortChange-NewIDE", "EVT_WEB_SERVER_CHANGE_PORT");
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so a failed reload never escapes into the
                // code that raised the port-change event.
                IL2Log.LogError(e.Message, "CommonWebIdeUtil->ServerPortChange");
            }
        }


        /// <summary>
        /// Parks a host image instead of destroying it. The image is moved under GRoot at 1% scale,
        /// the same parking size PreCreateWebIde uses. The other IDE's image is then hidden based
        /// on the current server path: with the path set to the new IDE type, the old IDE image
        /// becomes invisible, and with the old type, the new one does. A null image does nothing.
        /// </summary>
        public void RemoveParentUnDestroy(GImage image)
        {
            if (image != null)
            {
                image.RemoveFromParent();
                GRoot.inst.AddChild(image);
                image.scale = new Vector2(0.01f, 0.01f);
                if (PythonWebServer.ServerPath == CppNewConstDefine.WebCodeType)
                {
                    if (cppBroswerImg != null) { cppBroswerImg.visible = false; }
                }
                else if (PythonWebServer.ServerPath == CppConstDefine.WebCodeType)
                {
                    if (newCppBroswerImg != null) { newCppBroswerImg.visible = false; }
                }

            }

        }



        /// <summary>
        /// Puts target into source's parent at source's child index plus one, so source at index 3
        /// puts target at index 4, right after it in display order. A null target is logged and
        /// ignored; source must not be null. If source has no parent, target stays detached and
        /// keeps its parked scale.
        /// </summary>
        public void AddToParent(GImage source, GImage target)
        {
            if (target == null)
            {
                Debug.Log($"target is null");
                return;
            }

            if (target.parent != null)
                target.RemoveFromParent(); //加入父对象前先保证已经从其他父节点移除

            if (source.parent != null)
                source.parent.AddChildAt(target, source.parent.GetChildIndex(source) + 1); //放在原位置的下一个

            if (target.parent != null)
                target.scale = Vector2.one;//此处放在最后一层进行设置缩放，避免被Web覆盖到

            // The image of the IDE that is not the current server path is hidden, using the same
            // rule as RemoveParentUnDestroy.
            if (PythonWebServer.ServerPath == CppNewConstDefine.WebCodeType)
            {
                if (cppBroswerImg != null) { cppBroswerImg.visible = false; }
            }
            else if (PythonWebServer.ServerPath == CppConstDefine.WebCodeType)
            {
                if (newCppBroswerImg != null) { newCppBroswerImg.visible = false; }
            }
        }


        /// <summary>
        /// Builds the new IDE browser first and the old one second, never both at once, because
        /// each creation sets the global ServerPath and _createWebBroswrState. It returns at once
        /// if any browser is already cached. If it throws, both completion flags are still set, so
        /// waiters continue and GetEmbeddedBrowserByName may then find no entry and return null.
        /// </summary>
        public async FSTask PreCreateWebIde()
        {

            if (_webBrowsers.Count != 0) { return; }
            CodeTimer.Start("预加载web");
            try
            {
                await FSTask.Delay(100);

                newCppBroswerImg = UIObjectFactory.NewObject(ObjectType.Image).asImage;
                newCppBroswerImg.gameObjectName = "newcpp_ide_html";
                newCppBroswerImg.scale = new Vector2(0.01f, 0.01f);

                cppBroswerImg = UIObjectFactory.NewObject(ObjectType.Image).asImage;
                cppBroswerImg.gameObjectName = "cpp_ide_html";
                cppBroswerImg.scale = new Vector2(0.01f, 0.01f);

                CodeTimer.Start("预加载web-New-IDE");
                // The server path and creation state are set before the URL is built, so a port
                // change during creation reloads this browser on the matching path.
                PythonWebServer.ServerPath = CppNewConstDefine.WebCodeType;
                NewCppIdeServerUrl = $"{PythonWebServer.GetHttpUrl()}" + "ide.html";
                this._createWebBroswrState = CreateWebBroswrState.NewIDE;
                // The new IDE is awaited fully before the old one starts; CreateWebIdeCom can run
                // for minutes while a page does not report itself loaded.
                var newCppWebBrowser = await CreateWebIdeCom(NewCppIdeServerUrl, false, newCppBroswerImg, CreateWebBroswrState.NewIDE);
                this.newCppBrowser = newCppWebBrowser;
                newCppWebBrowser = null;
                this._createWebBroswrState = CreateWebBroswrState.None;
                // Stored under the same key that callers pass as webName to
                // GetEmbeddedBrowserByName.
                _webBrowsers.Add(CppNewConstDefine.WebCodeType, this.newCppBrowser);
                // Scale is reapplied after creation so the host image stays parked until
                // AddToParent.
                newCppBroswerImg.scale = new Vector2(0.01f, 0.01f);
                isNewCppCompleted = true;

                CodeTimer.Stop("预加载web-New-IDE");
                await FSTask.Delay(500);
                PythonWebServer.ServerPath = CppConstDefine.WebCodeType;
                CppIdeServerUrl = $"{PythonWebServer.GetHttpUrl()}" + "ide.html";
                this._createWebBroswrState = CreateWebBroswrState.IDE;
                CodeTimer.Start("预加载web-Old-IDE");
                var cppWebBrowser = await CreateWebIdeCom(CppIdeServerUrl, false, cppBroswerImg, CreateWebBroswrState.IDE);
                this.cppbrowser = cppWebBrowser;
                cppWebBrowser = null;
                this._createWebBroswrState = CreateWebBroswrState.None;
                _webBrowsers.Add(CppConstDefine.WebCodeType, this.cppbrowser);
                cppBroswerImg.scale = new Vector2(0.01f, 0.01f);
                CodeTimer.Stop("预加载web-Old-IDE");
                isCppComplete = true;

                CodeTimer.Stop("预加载web");
            }
            catch (Exception e)
            {
                IL2Log.LogError("CreateWebIdeCom   " + e.Message);
                // Both flags are set on failure too, so IsPreloadCompete becomes true and waiting
                // callers go on.
                isCppComplete = true;
                isNewCppCompleted = true;
            }

        }

        /// <summary>
        /// True only when both flags are set; GetEmbeddedBrowserByName waits on this before it
        /// reads the cache.
        /// </summary>
        public bool IsPreloadCompete => isCppComplete && isNewCppCompleted;

        /// <summary>
        /// IDE 白屏检测 依次调整下面三个测试-->flag-1：WebBundlePath路径，flag-2：未清除缓存，flag-3：IDE整题状态检测
        /// </summary>
        //IDE白屏检测-强制刷新链接到new0解决无法显示IDE
        private bool _isIdeWebNullErrorReloadIng = false;
        /// <summary>
        /// When true, the next CheckIDELoadedStatus reloads the page before polling; the first
        /// status poll that reports loaded sets it back to false.
        /// </summary>
        public bool IsIdeWebNullErrorNeedReload { get => _isIdeWebNullErrorReloadIng; set => this._isIdeWebNullErrorReloadIng = value; }

        /// <summary>
        /// Waits for preloading, then returns the cached browser for webName, or null when webName
        /// has no entry. It points ServerPath at webName and restarts the server if it has stopped.
        /// For a PCEmbeddedBrowser it reloads only when the native URL differs from a freshly built
        /// ide.html URL, or when LastServerPath differs; other browser types are returned as
        /// cached.
        /// </summary>
        public async FSTask<EmbeddedBrowser> GetEmbeddedBrowserByName(string webName)
        {
            // Also completes after a failed preload, because the catch block in PreCreateWebIde
            // sets both flags.
            await FSTask.When(() => IsPreloadCompete);
            IL2Log.LogOnline($"GetEmbeddedBrowserByUrl webUrl={webName}");
            if (_webBrowsers.ContainsKey(webName))
            {
                var browser = _webBrowsers[webName];

                PythonWebServer.ServerPath = webName;

                if (PythonWebServer.Instance.IsRunning == false)
                {
                    PythonWebServer.RestartPythonServer();
                    await FSTask.Delay(200);
                }

                var url = $"{PythonWebServer.GetHttpUrl()}" + "ide.html";

                if (browser is PCEmbeddedBrowser cb)
                {
                    if (cb.NativeBrowser != null)
                    {
                        // Any difference in the URL GetHttpUrl now yields, such as a different
                        // port, forces a reload. The same URL with the same last path returns the
                        // page as it is.
                        if (cb.NativeBrowser.Url != url || CommonWebIdeUtil.LastServerPath != webName)
                        {
                            // ReloadURL may change the path again based on the stored view
                            // controller.
                            PythonWebServer.ServerPath = webName;

                            await ReloadURL(cb, url);

                            IL2Log.LogOnline($"URL有变化-重新加载{url}>{webName}", webName);
                        }
                    }
                }

                return this._webBrowsers[webName];
            }
            return null;
        }

        /// <summary>
        /// Creates a browser bound to webViewCom, which must not be null, and returns it after two
        /// polling phases: first until IsLoaded, then until the page's status reads loaded. It
        /// returns null only if the browser becomes null. In every other case it returns the
        /// browser, even when the second phase gives up, and it makes the host visible first. The
        /// user can also choose to quit the IDE from the failure prompt.
        /// </summary>
        public async FSTask<EmbeddedBrowser> CreateWebIdeCom(string webUrl, bool isMission = false,
            GImage webViewCom = null, CreateWebBroswrState createWebBroswrState = CreateWebBroswrState.None)
        {
            // The host is shrunk to 1×1 and hidden while the browser is created; it is made
            // visible only after both phases end.
            webViewCom.size = new Vector2(1, 1);
            webViewCom.xy = new Vector2(1, 1);
            EmbeddedBrowser webBrowser = null;
            var curX = webViewCom.x;
            webViewCom.visible = false;
            webViewCom.displayObject.gameObject.SetActive(false);
            var isNews = createWebBroswrState == CreateWebBroswrState.NewIDE;
            webBrowser = EmbeddedBrowser.Create(webUrl, webViewCom, false, false, isNews);
            webViewCom.displayObject.gameObject.SetActive(true);
            webBrowser.SetUnDestroyOnLoad();

            // Counts 200 ms polls. Count 300 is about 60 s, count 480 about 96 s, and past 500,
            // about 100 s plus any waits spent in recovery, the failure branch runs.
            var waitTime = 0;
            while (webBrowser != null && webBrowser.IsLoaded == false)
            {
                if (webBrowser == null)
                {
                    Debug.Log("循环中webBrowser置空，直接返回=====");
                    return null;
                }

                waitTime++;

                //超时后自己第一次强制刷新Ide清除缓存
                if (waitTime == 300 || waitTime == 480)
                {
                    var url = $"{PythonWebServer.GetHttpUrl()}" + "ide.html";


                    //确认服务正常运行展示IDE
                    if (PythonWebServer.Instance.IsRunning == false)
                    {
                        PythonWebServer.RestartPythonServer();
                        await FSTask.Delay(500);
                    }

                    // The second recovery also deletes and re-extracts the page bundle for the
                    // current server path before reloading. Paths other than the two C++ types
                    // leave WebCodeType empty and skip this step.
                    if (waitTime == 480)
                    {
                        string WebCodeType = string.Empty;
                        string webBundlePath = string.Empty;
                        CodeCommonMission codeCommonMission = null;

                        var serverPath = PythonWebServer.ServerPath;
                        switch (serverPath)
                        {
                            case CppNewConstDefine.WebCodeType://"CppNewWeb"
                                WebCodeType = CppNewConstDefine.WebCodeType;
                                webBundlePath = CppNewConstDefine.CodeBundlePath;
                                if (_iCodeIdeViewController != null)
                                {
                                    codeCommonMission = _iCodeIdeViewController.CodeCommonMission;
                                }
                                break;
                            case CppConstDefine.WebCodeType://"CppWeb":
                                WebCodeType = CppConstDefine.WebCodeType;
                                webBundlePath = CppConstDefine.CodeBundlePath;
                                if (_iCodeIdeViewController != null)
                                {
                                    codeCommonMission = _iCodeIdeViewController.CodeCommonMission;
                                }
                                break;
                        }

                        serverPath = null;

                        if (!string.IsNullOrEmpty(WebCodeType))
                        {
                            //flag-2：未清除缓存
                            await ForceDownloadJsCode(WebCodeType, webBundlePath, codeCommonMission, PythonWebServer.ServerPath);
                            await FSTask.Delay(800);
                            IL2Log.LogError("创建时强制清除缓存");
                            await FSTask.Delay(800);
                        }
                        WebCodeType = null;
                        webBundlePath = null;
                        codeCommonMission = null;
                    }


                    await FSTask.Delay(100);

                    await ReloadURL(webBrowser, url);

                    await FSTask.Delay(300);

                    IL2Log.LogOnline($"waitTime ={waitTime}", TAG);
                    url = null;
                }


                // At count 501, when the app is in the IDE the user is asked, otherwise the page
                // reloads silently. Each retry path resets the count to 0, so the whole first
                // phase starts over.
                if (waitTime > 500)
                {
                    Debug.Log("等待webBrowser Isload次数超过一百=====");

                    AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");


                    if (appProxy.Status == AppStatus.InIDE)
                    {
                        var choice = await UIModule.MsgBox("加载IDE失败", webUrl, MsgBoxType.ConfirmCancel, "ideLoadErr");
                        // Any result other than 0 retries. A result of 0 reloads once, sends
                        // IDE_QUIT_FROM_ERR and returns a browser that has not finished loading.
                        if (choice != 0)
                        {
                            //重试IDE创建
                            await FSTask.Delay(300);

                            var url2 = $"{PythonWebServer.GetHttpUrl()}" + "ide.html";

                            await ReloadURL(webBrowser, url2);

                            await FSTask.Delay(300);

                            waitTime = 0;
                            url2 = null;
                        }
                        else
                        {
                            //退出IDE
                            var url1 = $"{PythonWebServer.GetHttpUrl()}" + "ide.html";

                            await FSTask.Delay(300);

                            await ReloadURL(webBrowser, url1);

                            await FSTask.Delay(300);

                            VeryFacade.Instance.SendNotification("IDE_QUIT_FROM_ERR");

                            return webBrowser;
                        }
                    }
                    else
                    {
                        var url2 = $"{PythonWebServer.GetHttpUrl()}" + "ide.html";

                        await FSTask.Delay(300);

                        await ReloadURL(webBrowser, url2);

                        await FSTask.Delay(300);

                        waitTime = 0;
                        url2 = null;
                    }
                    appProxy = null;
                }

                await FSTask.Delay(200);
            }

            //确认服务正常运行展示IDE
            var loaded_web = false;
            var wait_web = 0;
            while (loaded_web == false)
            {
                if (webBrowser == null)
                {
                    Debug.Log(" 循环中Browser置空，直接返回=====");
                    return null;
                }
                // The callback writes the captured local, so a result that arrives after a later
                // await is seen on the next pass. A result containing loaded from either of the
                // two expressions ends the loop.
                webBrowser?.EvaluateJavaScript("pageStatus", (ret) =>
                {
                    if (ret == "loaded" || (ret != null && ret.Contains("loaded")))
                        loaded_web = true;
                    IL2Log.Log("ret-----------" + ret + "------------------------");
                }, true);
                //还需要取一次另一种状态，完善状态检测
                webBrowser?.EvaluateJavaScript("window.PageStatus", (ret) =>
                {

                    if (ret == "loaded" || (ret != null && ret.Contains("loaded")))
                        loaded_web = true;
                    IL2Log.Log("ret-----------" + ret + "------------------------");
                }, true);

                //重启服务器
                if (wait_web == 50 || wait_web == 90)
                {
                    var url = $"{PythonWebServer.GetHttpUrl()}" + "ide.html";

                    //确认服务正常运行展示IDE
                    if (PythonWebServer.Instance.IsRunning == false)
                    {
                        PythonWebServer.RestartPythonServer();
                        await FSTask.Delay(500);
                    }

                    if (wait_web == 90)
                    {
                        await FSTask.Delay(800);
                    }

                    await FSTask.Delay(100);

                    await ReloadURL(webBrowser, url);

                    await FSTask.Delay(300);

                    IL2Log.LogError($"waiting_web={wait_web}-{PythonWebServer.ServerPath}--重新调用LoadURL {url}", TAG);
                    url = null;
                }

                Debug.Log("EmbeddedBrowser loaded " + loaded_web + " with loop " + wait_web);
                // Ends after 101 unsuccessful polls, about 20 s plus reload waits, and then
                // returns the browser anyway.
                if (!loaded_web)
                {
                    await FSTask.Delay(200);
                    wait_web++;
                    if (wait_web > 100)
                        break;
                }
            }

            webViewCom.visible = true;

            return webBrowser;
        }



        /// <summary>
        /// 强制刷新URL
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="url"></param>
        private async FSTask ReloadURL(EmbeddedBrowser browser, string url)
        {
            // A null browser does nothing. The stored view controller's type decides ServerPath
            // before loading: the new C++ type, the old C++ type, or the Python path. After a
            // fixed 300 ms the same controller is re-bound through InitBrowserEx. The url argument
            // is used as given apart from the added query string, so it keeps whatever server
            // settings the caller built it with.
            if (browser != null)
            {
                IL2Log.LogOnlineTag($"Reload-{PythonWebServer.ServerPath}-");
                if (_iCodeIdeViewController != null)
                {
                    if (_iCodeIdeViewController is CppNewCodeViewController)
                    {
                        PythonWebServer.ServerPath = CppNewConstDefine.WebCodeType;
                    }
                    else if (_iCodeIdeViewController is CppCodeViewController)
                    {
                        PythonWebServer.ServerPath = CppConstDefine.WebCodeType;
                    }
                    else if (_iCodeIdeViewController is PythonMortonSoftViewController)
                    {
                        PythonWebServer.ServerPath = "PythonWeb";
                    }
                }

                // Ticks change on every call, so each load requests a distinct URL, for example
                // ide.html?t= followed by the tick count, and the page is not served from the
                // browser cache.
                url = url + "?t=" + DateTime.Now.Ticks.ToString();
                browser.SetVisible(true);
                IL2Log.LogOnlineTag($"Reload-{PythonWebServer.ServerPath}-{url}");
                browser.LoadURL(url, true);

                await FSTask.Delay(300);//链接服务器超时时间


                // Uses the same type dispatch as the server path choice above, so a controller of
                // any other type is not re-bound.
                if (_iCodeIdeViewController != null)
                {
                    if (_iCodeIdeViewController is CppNewCodeViewController)
                    {
                        CppNewCodeViewController c = (CppNewCodeViewController)_iCodeIdeViewController;//C++-新IDE
                        c.InitBrowserEx(browser);
                    }
                    else if (_iCodeIdeViewController is CppCodeViewController)
                    {
                        CppCodeViewController c = (CppCodeViewController)_iCodeIdeViewController;//C++-旧IDE
                        c.InitBrowserEx(browser);
                    }
                    else if (_iCodeIdeViewController is PythonMortonSoftViewController)
                    {
                        PythonMortonSoftViewController c = (PythonMortonSoftViewController)_iCodeIdeViewController;//python-编程空间
                        c.InitBrowserEx(browser);
                    }
                }
            }
        }

        /// <summary>
        /// Reference holder that the JS callbacks write into, so results that arrive after an await
        /// are visible to the polling loops. The loaded field ends polling, and isTimeOut becomes
        /// the method's return value.
        /// </summary>
        private sealed class IdeLoadedHandle
        {
            public bool loaded;
            public bool isTimeOut;
        }

        #region IDE attach web Edit
        /// <summary>
        /// Returns true when the first check timed out and no later poll reported loaded. It
        /// returns false when the page loaded or when the browser is null. If the force-reload flag
        /// is set, it reloads first. It then polls up to 21 times at 250 ms, about 5 s. On failure
        /// it reloads and polls up to 401 times at 300 ms, about two minutes, reloading at set
        /// counts along the way.
        /// </summary>
        public async FSTask<bool> CheckIDELoadedStatus(ICodeIdeViewController codeIdeViewController, EmbeddedBrowser browser, string url, string webserverUrl,
            string webBundlePath, CodeCommonMission codeCommonMission, string logTag,
            string jsStateStr = "pageStatus", string htmlContentStr = "ide.html")
        {
            var xHandle = new IdeLoadedHandle
            {
                loaded = false,
                isTimeOut = false
            };
            xHandle.isTimeOut = false;
            xHandle.loaded = false;
            var waittime = 0;
            var timeout = 20;

            // Stored before any reload, so the ReloadURL calls below dispatch on this controller.
            _iCodeIdeViewController = codeIdeViewController;
            if (browser != null)
            {
                // The value in webserverUrl serves as the server path key and, when the bundle is
                // re-extracted, as the web code type.
                PythonWebServer.ServerPath = webserverUrl;
                browser.SetVisible(true);
                //强刷1
                if (_isIdeWebNullErrorReloadIng)
                {
                    //先连接py服务
                    PythonWebServer.ServerPath = webserverUrl;
                    if (PythonWebServer.Instance.IsRunning == false)
                    {
                        PythonWebServer.RestartPythonServer();
                        await FSTask.Delay(200);
                    }

                    var pageStatusUrl = $"{PythonWebServer.GetHttpUrl()}" + $"{htmlContentStr}";

                    await FSTask.Delay(200);

                    await ReloadURL(browser, pageStatusUrl);

                    await FSTask.Delay(300);

                    if (codeIdeViewController != null)
                    {
                        if (codeIdeViewController is CppNewCodeViewController)
                        {
                            CppNewCodeViewController c = (CppNewCodeViewController)codeIdeViewController;//C++-新IDE
                            c.InitBrowserEx(browser);
                        }
                    }
                    pageStatusUrl = null;
                }

                while (xHandle.loaded == false && waittime <= timeout)
                {
                    // A loaded result also clears the force-reload flag, so the next check does
                    // not reload first.
                    browser?.EvaluateJavaScript(jsStateStr, (ret) =>
                    {
                        if (ret == "loaded" || (ret != null && ret.Contains("loaded")))
                        {
                            xHandle.loaded = true;
                            xHandle.isTimeOut = false;
                            _isIdeWebNullErrorReloadIng = false;
                            IL2Log.LogOnline($"1-pageStatus-IDE {webserverUrl} 加载成功->{url}", logTag);
                        }
                    }, true);

                    await FSTask.Delay(250);
                    waittime++;
                }

                if (!xHandle.loaded)
                {
                    //重新加载-flag1
                    var newUrl = "";
                    // Set before the retry; only a successful poll in the retry loop clears it
                    // again.
                    xHandle.isTimeOut = true;
                    //重试1
                    PythonWebServer.ServerPath = webserverUrl;

                    if (PythonWebServer.Instance.IsRunning == false)
                    {
                        PythonWebServer.RestartPythonServer();
                        await FSTask.Delay(300);
                    }

                    newUrl = $"{PythonWebServer.GetHttpUrl()}" + $"{htmlContentStr}";
                    await FSTask.Delay(300);
                    await ReloadURL(browser, newUrl);

                    await FSTask.Delay(300);

                    if (codeIdeViewController != null)
                    {
                        if (codeIdeViewController is CppNewCodeViewController)
                        {
                            CppNewCodeViewController c = (CppNewCodeViewController)codeIdeViewController;//C++-新IDE
                            c.InitBrowserEx(browser);
                        }
                        else if (codeIdeViewController is CppCodeViewController)
                        {
                            CppCodeViewController c = (CppCodeViewController)codeIdeViewController;//C++-旧IDE
                            c.InitBrowserEx(browser);
                        }
                        else if (codeIdeViewController is PythonMortonSoftViewController)
                        {
                            PythonMortonSoftViewController c = (PythonMortonSoftViewController)codeIdeViewController;//python-编程空间
                            c.InitBrowserEx(browser);
                        }
                    }
                    waittime = 0;
                    // The retry phase allows counts up to 400, checked after each 300 ms wait.
                    timeout = 400;

                    IL2Log.LogError($"2-pageStatus-IDE-重新调用 {webserverUrl} LoadURL->{newUrl}", logTag);

                    //重试2
                    while (xHandle.loaded == false && waittime <= timeout)
                    {
                        browser?.EvaluateJavaScript(jsStateStr, (ret) =>
                        {
                            if (ret == "loaded" || (ret != null && ret.Contains("loaded")))
                            {
                                xHandle.loaded = true;
                                xHandle.isTimeOut = false;
                                _isIdeWebNullErrorReloadIng = false;
                                IL2Log.LogError($"3-pageStatus-IDE-重新调用  {webserverUrl} LoadURL-加载成功>{newUrl}", logTag);
                            }
                        }, true);

                        await FSTask.Delay(300);

                        if (xHandle.loaded)
                        {
                            break;
                        }

                        waittime++;
                        //flag2重启服务器加载
                        if (PythonWebServer.Instance.IsRunning == false)
                        {
                            PythonWebServer.RestartPythonServer();
                            await FSTask.Delay(200);
                        }
                        //强刷2-时间50池-重启服务器
                        if (waittime == 30 || waittime == 50 || waittime == 250 || waittime == 350)
                        {
                            if (waittime == 50)
                            {
                                IL2Log.LogOnline("强制清除IDE缓存->EmbeddedBrowser loaded", logTag);
                                //强刷3-清除缓存
                                await ForceDownloadJsCode(webserverUrl, webBundlePath, codeCommonMission, logTag);

                                await FSTask.Delay(300);
                                await FSTask.Delay(500);
                            }

                            var reloadUrl = $"{PythonWebServer.GetHttpUrl()}" + $"{htmlContentStr}";

                            await FSTask.Delay(400);

                            await ReloadURL(browser, reloadUrl);

                            reloadUrl = null;
                        }

                        if (waittime > timeout)
                        {
                            break;
                        }
                    }

                }

                if (!xHandle.loaded)
                {
                    IL2Log.LogOnline("IDE状态校验失败", logTag);
                }
            }

            // A true result means both phases ran out without a loaded status.
            return xHandle.isTimeOut;
        }

        /// <summary>
        /// 强制下载
        /// </summary>
        /// <returns></returns>
        private async FSTask ForceDownloadJsCode(string webCodeType, string webBundlePath, CodeCommonMission codeCommonMission, string logTag = "")
        {
            // Deletes the extracted page folder under persistentDataPath named by webCodeType,
            // then refills it. In the editor, or when bundle web is enabled, it reads the zip from
            // the asset at webBundlePath; otherwise it downloads the type's zip URL without the
            // disk cache. Each step logs and swallows its errors, so a failed delete still tries
            // to extract, and the callers go on to reload either way.
            string updateDirPath = Path.Combine(UnityEngine.Application.persistentDataPath, webCodeType);

            byte[] zipByte = null;
            try
            {
                if (Directory.Exists(updateDirPath)) Directory.Delete(updateDirPath, true);
            }
            catch (Exception ex)
            {
                IL2Log.LogError(ex.Message, logTag);
            }
            try
            {
                if (VeryFS.Framework.App.AppDefines.IsUseBundleWeb || UnityEngine.Application.isEditor)
                {
                    AssetLoader loader = (AssetLoader)AssetLoader.StartLoad(webBundlePath);
                    object asset = await loader.WaitForCompletion();

                    TextAsset textAsset = asset as TextAsset;
                    asset = null;

                    // If the asset is not text, only the path is logged and the deleted folder is
                    // not refilled.
                    if (textAsset != null)
                    {
                        zipByte = textAsset.bytes;
                        //解压更新的文件
                        IL2CppUtility.UnZipProject(zipByte, webDataPath: updateDirPath);

                        // The mission update check runs only on the bundle route and only after
                        // extraction.
                        if (codeCommonMission != null)
                        {
                            await codeCommonMission.CheckJsCodeUpdate(webCodeType);
                        }
                    }
                    else
                    {
                        Debug.Log($"{webBundlePath}");
                    }
                    loader = null;
                    textAsset = null;
                }
                else
                {
                    string webUrl = string.Empty;
                    // Types other than the two C++ ones leave webUrl empty, so nothing is
                    // downloaded and the deleted folder stays empty.
                    switch (webCodeType)
                    {
                        case CppNewConstDefine.WebCodeType://"CppNewWeb"
                            webUrl = CppNewConstDefine.JsCodeZipUrl;
                            break;
                        case CppConstDefine.WebCodeType://"CppWeb":
                            webUrl = CppConstDefine.JsCodeZipUrl;
                            break;
                    }
                    if (!string.IsNullOrEmpty(webUrl))
                    {
                        // With useLocalCache false, the cache is neither read nor written, so the
                        // zip always comes from the network.
                        zipByte = await GetDataFromServer(webCodeType, webUrl, useLocalCache: false);

                        IL2CppUtility.UnZipProject(zipByte, webDataPath: updateDirPath);
                    }
                    webUrl = null;
                }
            }
            catch (Exception ex)
            {
                IL2Log.LogError(ex.Message, logTag);
            }
        }

        #endregion


        /// <summary>
        /// 使用app已经写好的方法
        /// </summary>
        /// <param name="webCodeType"></param>
        /// <param name="ur"></param>
        /// <param name="resetDefaultUrl"></param>
        /// <param name="useLocalCache"></param>
        /// <returns></returns>
        private async FSTask<byte[]> GetDataFromServer(string webCodeType, string ur, string resetDefaultUrl = null, bool useLocalCache = true)
        {
            // Returns cached bytes when useLocalCache is set and the cache has the url. Otherwise
            // it downloads url and caches the result when enabled. When resetDefaultUrl is given,
            // any cache miss is followed by a download of that default, and the default's bytes
            // are returned and cached regardless of useLocalCache. A null result means an empty
            // url, no data, or an exception.
            try
            {
                string url = ur;
                if (string.IsNullOrEmpty(url))
                {
                    IL2Log.LogOnline(" GetDataFromServer url is null", TAG);
                    return null;
                }
                // The loop ends after one pass, returning the data or null when none was obtained.
                while (true)
                {
                    byte[] localFileData = null;
                    if (useLocalCache) localFileData = PythonSoftUtil.CheckLocalFIle(webCodeType, ur);
                    if (localFileData == null)
                    {
                        var dataFromServer = await PythonSoftUtil.DownloadProject(ur);
                        localFileData = dataFromServer;
                        dataFromServer = null;
                        if (useLocalCache) if (localFileData != null) PythonSoftUtil.WriteFileCacheToDisk(webCodeType, ur, localFileData, false);
                        if (string.IsNullOrEmpty(resetDefaultUrl) == false)//使用反重置url
                        {
                            IL2Log.LogOnline($"资源{ur}异常-加载默认数据{resetDefaultUrl}", TAG);
                            var newDataFromServer = await PythonSoftUtil.DownloadProject(resetDefaultUrl);//加载默认数据
                            localFileData = newDataFromServer;
                            newDataFromServer = null;
                            if (localFileData == null)
                            {
                                IL2Log.LogOnline($"资源{ur}和默认数据{resetDefaultUrl}均异常", TAG);
                                // An empty array marks that both sources failed while staying
                                // non-null, so the null check below does not log the exit error.
                                localFileData = new byte[0];
                            }
                            else
                            {
                                PythonSoftUtil.WriteFileCacheToDisk(webCodeType, ur, localFileData, false);
                            }
                        }
                    }
                    if (localFileData == null)
                    {
                        IL2Log.LogError($" GetDataFromServer IDE退出 {ur}", TAG);
                        return null;
                    }
                    else
                    {
                        return localFileData;
                    }
                    localFileData = null;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and fall through to the null return below.
                IL2Log.LogError($"GetDataFromServer Exception{e.Message}", TAG);
            }

            return null;
        }

        #endregion

        /// <summary>When (seconds since start-up) each page type last began its JS set-up.</summary>
        public static readonly Dictionary<string, float> JsInitStartTimes = new Dictionary<string, float>();

        /// <summary>Records that the page of <paramref name="webType"/> begins its JS set-up.</summary>
        public static void EventJsInitStart(string webType)
        {
            // A null type is stored under the empty-string key. A repeated call overwrites the
            // earlier time, so only the latest start per type is kept. realtimeSinceStartup is not
            // affected by Time.timeScale.
            JsInitStartTimes[webType ?? string.Empty] = Time.realtimeSinceStartup;
            IL2Log.LogOnline("js init start " + webType, TAG);
        }
    }
}

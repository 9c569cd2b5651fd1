/*
 * Hosts a browser-based Python IDE page, served by the local PythonWebServer, inside an embedded
 * browser drawn on a FairyGUI image, and drives that page from Unity. InitializeAsync must run
 * first: it stores the context, sets the server path and restarts the server if needed.
 * AttachAsync then builds the browser, waits for the page in two polling phases, and installs a JS
 * bridge that receives the server port. Source code reaches the page base64-encoded inside a JS
 * call, and IsRunning tracks a run from that call until Stop, Dispose or the bridge's
 * ExecuteFinished event. Show and Hide either move the mount offscreen or change its alpha,
 * depending on the context's HideStrategy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FairyGUI;
using UnityEngine;
using Scripts.Application;
using Scripts.Brush;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using VeryFS.Utilities;

namespace Scripts.Hotfix.Services.Runtime.Python
{

    public sealed class PythonRuntimeAdapter : IPythonRuntimeAdapter
    {
        private const string TAG = "[PythonRuntimeAdapter]";
        /// <summary>
        /// Cache folder for downloaded archives, stored by file name. It ends in a slash because
        /// file paths are built by plain concatenation.
        /// </summary>
        private string PythonCachePath = UnityEngine.Application.persistentDataPath + "/PythonCache/";
        /// <summary>
        /// Gates only the E, L and W helpers. Direct Debug calls elsewhere in the class log
        /// regardless.
        /// </summary>
        public static bool EnableLogs = true;

        private RuntimeContext _ctx;

        /// <summary>
        /// Null means detached. Show and Hide then do nothing, and the next CreateViewAsync builds
        /// a new browser on the new mount.
        /// </summary>
        private GImage _mount;
        private EmbeddedBrowser _browser;
        private IPythonJsBridge _bridge;
        private bool _bridgeRegistered;
        /// <summary>
        /// True while a page wait is in progress. A second non-forced wait returns true at once
        /// instead of polling alongside the first.
        /// </summary>
        private bool _ideLoading;
        /// <summary>
        /// Checked on each phase-one poll. When it is set, the page is reloaded with a fresh
        /// cache-bust query and the phase timer restarts.
        /// </summary>
        private bool _needReload;

        /// <summary>
        /// The mount position is recorded after a successful creation and passed by ref to
        /// BrowserVisibility, so Hide can move the mount away and Show can put it back.
        /// </summary>
        private bool _moved;
        private float _ox, _oy;

        private static void E(string msg){ 
            if(EnableLogs){
                Debug.LogError(msg);
            }
        }
        private static void L(string msg){ 
            if(EnableLogs){
                Debug.Log(msg);
            }
        }
        private static void W(string msg){ 
            if(EnableLogs){
                Debug.LogWarning(msg);
            }
        }


        public async FSTask InitializeAsync(RuntimeContext context)
        {
            // A null context is replaced with a default one. HideStrategy then falls back to
            // Offscreen in Show and Hide.
            _ctx = context ?? new RuntimeContext();

            // ServerPath is static, so this setting affects every user of PythonWebServer. A blank
            // or whitespace path becomes "PythonWeb".
            PythonWebServer.ServerPath = string.IsNullOrWhiteSpace(_ctx.ServerPath) ? "PythonWeb" : _ctx.ServerPath;

            L($"{TAG} InitializeAsync ServerPath={PythonWebServer.ServerPath}, IsRunning={PythonWebServer.Instance.IsRunning}");
            if(!PythonWebServer.Instance.IsRunning){
                W("[PythonRuntimeAdapter] PythonWebServer not running, restarting...");
                // The restart is followed by a fixed 200 ms pause, not a wait for the server to
                // report running, so the logged state afterwards can still be false.
                PythonWebServer.RestartPythonServer();
                await FSTask.Delay(200);
                L($"{TAG} PythonWebServer restarted, IsRunning={PythonWebServer.Instance.IsRunning}");
            }
        }

        public async FSTask<bool> AttachAsync(GImage mount)
        {
            return await CreateViewAsync(mount);
        }

        private async FSTask<bool> CreateViewAsync(GImage mount)
        {
            if(mount == null){
                E("[PythonRuntimeAdapter] CreateViewAsync: mount is null");
                return false;
            }
            // With an existing browser, three cases follow: reattach after a detach, the same
            // mount (a no-op), or a different mount (ignored but still reported as success).
            if(_browser != null){
                // A browser exists but the mount was cleared by Detach or a failed load. A new browser is built on
                // the new mount and the page is reloaded.
                if(_mount == null){
                    _mount = mount;
                    try{
                        _browser?.Hide();
                    }catch(Exception){}
                    var url = $"{PythonWebServer.GetHttpUrl()}ide.html";
                    L($"[PythonRuntimeAdapter] Recreate browser for desktop reattach: {mount?.name}");
                    _browser = EmbeddedBrowser.Create(url, mount, false, false, false);
                    var ideInit = await LoadIdeAsync(true);
                    if(!ideInit.Success){
                        E("[PythonRuntimeAdapter] Reattach (desktop) LoadIdeAsync failed");
                        _mount = null;
                        return false;
                    }
                    // The flag is reset so that RegisterBridge binds the existing bridge to the
                    // new browser and sends the web port again.
                    _bridgeRegistered = false;
                    RegisterBridge();
                    return true;
                }
                // A different mount while attached also returns true, so the result cannot tell
                // callers that their mount was not used.
                if(_mount == mount){
                    return true;
                }
                W("[PythonRuntimeAdapter] CreateViewAsync called with different mount while browser exists; keeping original mount.");
                return true;
            }

            _mount = mount;
            var url2 = $"{PythonWebServer.GetHttpUrl()}ide.html";
            L($"[PythonRuntimeAdapter] CreateViewAsync mount={mount.name ?? "null"}");
            // The mount starts fully transparent. Only Show under the Alpha strategy sets alpha
            // back to 1.
            mount.alpha = 0f;
            _browser = EmbeddedBrowser.Create(url2, mount, false, false, false);
            L($"{TAG} EmbeddedBrowser created: {_browser != null}");            
            var init = await LoadIdeAsync(true);
            if(!init.Success){
                E("[PythonRuntimeAdapter] CreateViewAsync: LoadIdeAsync failed");
                try{
                    _browser?.Hide();
                }catch(Exception){}
                // Both references are cleared so that the next call takes the fresh-creation path.
                _browser = null;
                _mount = null;
                return false;
            }
            _ox = mount.x;
            _oy = mount.y;
            _moved = false;
            // The first successful creation installs the hardware bridge. SetBridge refuses a
            // replacement, so this bridge stays until Dispose.
            if(_bridge == null){
                var bridge = new PythonHardwareJsBridge();
                SetBridge(bridge);
            }
            return true;
        }

        /// <summary>
        /// Returns Success plus an error kind. With cacheBust set, the URL gets "?nc=" followed by
        /// the current UTC ticks, so each load requests a distinct URL. Each wait phase may take up
        /// to 60000 ms.
        /// </summary>
        private async FSTask<IdeInitResult> LoadIdeAsync(bool cacheBust = true)
        {
            var result = new IdeInitResult
            {
                Success = false,
                Error = IdeInitError.None,
                Message = string.Empty
            };

            var mount = _mount;
            if(_browser == null){
                result.Error = IdeInitError.BrowserMissing;
                result.Message = "Browser not created";
                return result;
            }
            float t0 = mount?.x ?? 0f;
            try{
                if(cacheBust){
                    var url = PythonWebServer.GetHttpUrl() + "ide.html" + $"?nc={DateTime.UtcNow.Ticks}";
                    _browser.LoadURL(url, true);
                }
                var loaded = await WaitIdeFullLoadedAsync(60000);
                if(!loaded){
                    // ServerNotRunning is reported only when the server instance exists and is
                    // stopped; any other failure is PageNotLoaded. The message is the enum name.
                    result.Error = PythonWebServer.Instance != null && !PythonWebServer.Instance.IsRunning ? IdeInitError.ServerNotRunning : IdeInitError.PageNotLoaded;
                    result.Message = result.Error.ToString();
                    return result;
                }
            }finally{}

            L("[PythonRuntimeAdapter] Page loaded and bridge attempted");
            result.Success = true;
            return result;
        }

        /// <summary>
        /// Only the mount is cleared. The browser is kept, so the next AttachAsync follows the
        /// reattach branch, which creates a new browser on the new mount.
        /// </summary>
        public void Detach()
        {
            _mount = null;
        }

        public void Show()
        {
            if(_mount == null) return;
            L($"{TAG} Show strategy={_ctx?.HideStrategy}");
            // Offscreen is the default when the context or its strategy is missing. Any other enum
            // value leaves the mount unchanged.
            switch(_ctx?.HideStrategy ?? HideStrategy.Offscreen){
                case HideStrategy.Offscreen:
                    BrowserVisibility.RestorePosition(_mount, ref _moved, _ox, _oy);
                    break;
                case HideStrategy.Alpha:
                    BrowserVisibility.SetAlpha(_mount, 1f);
                    break;
            }
        }

        public void Hide()
        {
            if(_mount == null) return;
            L($"{TAG} Hide strategy={_ctx?.HideStrategy}");
            switch(_ctx?.HideStrategy ?? HideStrategy.Offscreen){
                case HideStrategy.Offscreen:
                    BrowserVisibility.MoveOffscreen(_mount, ref _moved, ref _ox, ref _oy);
                    break;
                case HideStrategy.Alpha:
                    BrowserVisibility.SetAlpha(_mount, 0f);
                    break;
            }
        }

        private async FSTask<bool> WaitIdeFullLoadedAsync(int timeoutMs = 60000)
        {
            return await WaitIdeFullLoadedInternal(timeoutMs, false);
        }

        /// <summary>
        /// Phase one polls IsLoaded every 200 ms, and phase two asks the page for pageStatus every
        /// 100 ms. A timeout means more than timeoutMs of real time, for example over 60 s when the
        /// value is 60000. On timeout, a normal run recurses once with forceDownload, while a
        /// forced run returns false, so at most one redownload happens per wait.
        /// </summary>
        private async FSTask<bool> WaitIdeFullLoadedInternal(int timeoutMs, bool forceDownload)
        {
            if(_browser == null) return false;
            // The forced recursive call skips this guard because forceDownload is true.
            if(!forceDownload && _ideLoading) return true;
            _ideLoading = true;
            try{
                if(forceDownload){
                    Debug.LogWarning("[PythonRuntimeAdapter] WaitIdeFullLoadedAsync: forcing JS code redownload attempt");
                    // The forced path deletes and re-extracts the web files, restarts the server
                    // if it stopped, and reloads the page with a cache-bust query.
                    await ForceDownloadJsCode();
                    await FSTask.Delay(200);
                    if(!PythonWebServer.Instance.IsRunning){
                        PythonWebServer.RestartPythonServer();
                        await FSTask.Delay(200);
                    }
                    var url0 = PythonWebServer.GetHttpUrl() + "ide.html" + $"?nc={DateTime.UtcNow.Ticks}";
                    _browser.LoadURL(url0, true);
                }

                float t0p1 = UnityEngine.Time.realtimeSinceStartup;
                while(_browser != null && !_browser.IsLoaded){
                    if(_needReload){
                        _needReload = false;
                        Debug.Log($"{TAG} WaitIdeFullLoadedAsync needReload={_needReload}");
                        await FSTask.Delay(150);
                        var hardUrl = PythonWebServer.GetHttpUrl() + "ide.html" + $"?nc={DateTime.UtcNow.Ticks}";
                        _browser.LoadURL(hardUrl, true);
                        t0p1 = UnityEngine.Time.realtimeSinceStartup;
                    }
                    if((UnityEngine.Time.realtimeSinceStartup - t0p1) * 1000f > timeoutMs){
                        if(forceDownload){
                            return false;
                        }
                        Debug.Log("[PythonRuntimeAdapter] WaitIdeFullLoadedAsync timeout in phase 1, attempting redownload");
                        return await WaitIdeFullLoadedInternal(timeoutMs, true);
                    }
                    await FSTask.Delay(200);
                }

                var pageReady = false;
                float t0 = UnityEngine.Time.realtimeSinceStartup;
                while(_browser != null && !pageReady){
                    // The callback sets pageReady asynchronously. If it has not run yet, the
                    // following check still sees false, and the answer is picked up on a later
                    // loop iteration.
                    _browser?.EvaluateJavaScript("pageStatus", (ret)=>{ if(ret == "loaded") pageReady = true; }, true);
                    if(pageReady) break;
                    if((UnityEngine.Time.realtimeSinceStartup - t0) * 1000f > timeoutMs){
                        if(forceDownload){
                            return false;
                        }
                        Debug.Log("[PythonRuntimeAdapter] WaitIdeFullLoadedAsync timeout in phase 2, attempting redownload");
                        return await WaitIdeFullLoadedInternal(timeoutMs, true);
                    }
                    await FSTask.Delay(100);
                }

                // The final result requires that the browser still exists, is loaded, and reported
                // "loaded".
                return _browser != null && _browser.IsLoaded && pageReady;
            }finally{
                _ideLoading = false;
            }
        }

        public void OnAppPause(bool pause)
        {
            if(!pause){
                if(_ideLoading){
                    return;
                }
            }
        }

        private void RegisterBridge()
        {
            // The three conditions make registration happen once per browser and bridge pair. On
            // first creation, SetBridge calls this after _browser is assigned.
            if(_browser != null && _bridge != null && !_bridgeRegistered){
                _bridge.Register(_browser);
                try{ _bridge.ExecuteFinished += OnBridgeExecuteFinished; }catch{}
                _bridgeRegistered = true;
                L("[PythonRuntimeAdapter] Bridge registered: " + (_bridge?.GetType()?.Name ?? "null"));
                RefreshWebPort();
            }
        }

        /// <summary>
        /// Accepts a bridge only when none is set. A later call logs an error and keeps the first
        /// bridge until Dispose clears it.
        /// </summary>
        public void SetBridge(IPythonJsBridge bridge)
        {
            bool hasOldBridge = _bridge != null;

            if (hasOldBridge)
            {
                E($"PythonRuntimeAdapter SetBridge: bridge already set, cannot replace.");
                return;            
            }

            _bridge = bridge;
            _bridgeRegistered = false;
            RegisterBridge();

            L("[PythonRuntimeAdapter] SetBridge bridge=" + (bridge?.GetType()?.Name ?? "null"));

        }

        /// <summary>
        /// Clears the running flag, calls the page's Kill function, and stops the bridge. On iOS it
        /// also resets audio. With exitRealtime set, it awaits leaving the hardware real-time mode.
        /// </summary>
        public async FSTask StopAsync(bool exitRealtime = true)
        {
            L($"{TAG} StopAsync: exitRealtime={exitRealtime}");
            _isRunning = false;
            L("[PythonRuntimeAdapter] CallJsCode Kill");
            CallJsCode(_browser,"Kill","");
            _bridge?.StopRun();
            
            if(UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer){
                AudioModule.ReSetFmodAudio();
            }
            
            if(exitRealtime){
                await HardwareManager.Instance.ExitRealTime(true, false, true, ()=>{});
            }
        }

        /// <summary>
        /// Empty source returns before real-time mode is entered. In real-time mode, each hardware
        /// input string is UTF-8 encoded, base64 encoded and passed to SetHardwareInputResults
        /// without awaiting the result.
        /// </summary>
        public async FSTask RunCodeAsync(string sourceCode, string funcName = "RunCode", bool realTimeMode = false)
        {
            if(string.IsNullOrEmpty(sourceCode)){
                return;
            }
            if(realTimeMode){
                await HardwareManager.Instance.EnterRealTime((string inputs) =>
                {
                    var bytes = System.Text.Encoding.UTF8.GetBytes(inputs);
                    string base64Str = System.Convert.ToBase64String(bytes);
                    EvaluateJsAsync($"SetHardwareInputResults(\"{base64Str}\")", false);
                }, true);
            }
            L($"{TAG} RunCodeAsync func={funcName}, len={sourceCode.Length}");
            var codeBytes = System.Text.Encoding.UTF8.GetBytes(sourceCode);
            // Base64 lets source code that contains quotes or newlines sit inside a JS string
            // literal. For example, "print(1)" becomes "cHJpbnQoMSk=".
            string base64 = System.Convert.ToBase64String(codeBytes);
            await RunCodeBase64Async(base64, funcName);
        }

        private async FSTask RunCodeBase64Async(string base64Code, string funcName = "RunCode")
        {
            if(_browser == null || string.IsNullOrEmpty(base64Code)){
                return;
            }
            L($"{TAG} RunCodeBase64Async func={funcName}, base64Len={base64Code.Length}");
            // This builds a call such as RunCode("cHJpbnQoMSk=").
            string code = funcName + "(\""+ base64Code +"\")";
            // The flag is set before the evaluation completes, and it is cleared only by Stop,
            // Dispose or the bridge's finish event.
            _isRunning = true;
            await EvaluateJsAsync(code);
        }

        /// <summary>
        /// The task completes when the browser's callback fires, whatever value the callback
        /// returns. It waits only for that callback.
        /// </summary>
        public async FSTask EvaluateJsAsync(string jsCode, bool enableLog = true)
        {
            if(_browser == null) return;
            int sourceLen = string.IsNullOrEmpty(jsCode) ? 0 : jsCode.Length;
            var tcs = new FSTaskCompletionSource<bool>();
            _browser.EvaluateJavaScript(jsCode, (ret) => {
                tcs.TrySetResult(true);
            }, enableLog);
            await tcs.Task;
        }

        /// <summary>
        /// Parses a query-like string. For example, "func=Log&amp;msg=a=b" yields func=Log and
        /// msg=a, because only the text up to a second '=' is kept. Parts without '=' are skipped,
        /// a repeated key keeps its last value, and nothing is dispatched without a func key.
        /// </summary>
        public void HandleJsPostUnity(string postParams)
        {
            try{
                if(_browser == null || string.IsNullOrEmpty(postParams))
                    return;
                var dict = new Dictionary<string, string>();
                var parts = postParams.Split('&', StringSplitOptions.None);
                foreach(var part in parts){
                    if(string.IsNullOrEmpty(part)) continue;
                    var kv = part.Split('=', StringSplitOptions.None);
                    if(kv.Length < 2) continue;
                    dict[kv[0]] = kv[1];
                }
                if(dict.TryGetValue("func", out var funcName)){
                    _browser.OnMessageReceived.Invoke(funcName, dict);
                }
            }catch(Exception e){
                W($"[PythonRuntimeAdapter] HandleJsPostUnity error: {e.Message}");
            }
        }

        public void HandleRefreshPort()
        {
            RefreshWebPort();
        }

        /// <summary>
        /// Hides the browser, unsubscribes from the bridge event and drops all references. Because
        /// _bridge becomes null, a later SetBridge can install a new bridge.
        /// </summary>
        public void Dispose()
        {
            try{
                L("[PythonRuntimeAdapter] Dispose called");
                _browser?.Hide();
                _browser = null;
                _mount = null;
                _bridgeRegistered = false;
                if(_bridge != null)
                {
                    try { _bridge.ExecuteFinished -= OnBridgeExecuteFinished; } catch {}
                    _bridge = null;
                }
                _isRunning = false;                
            }catch(Exception e){
                E($"[PythonRuntimeAdapter] Dispose error: {e.Message}");
            }
        }

        public bool IsRunning => _isRunning;

        private void OnBridgeExecuteFinished()
        {
            L("[PythonRuntimeAdapter] Execute finished signaled from bridge");
            _isRunning = false;
        }

        /// <summary>
        /// Sends the current server port to the page through its SetWebPort function. Nothing is
        /// sent when there is no server instance.
        /// </summary>
        void RefreshWebPort()
        {
            var server = PythonWebServer.Instance;
            if(server != null) {
                CallJsCode(_browser, "SetWebPort", server.Port.ToString());
            }
        }

        private bool _isRunning;

        /// <summary>
        /// Deletes the extracted web folder, takes the archive bytes either from a bundled
        /// TextAsset or from the server, and unzips them into that folder. Exceptions are logged
        /// and not rethrown.
        /// </summary>
        private async FSTask ForceDownloadJsCode()
        {
            var targetDir = Path.Combine(UnityEngine.Application.persistentDataPath, "PythonWeb");
            byte[] bytes = null;
            try{
                if(Directory.Exists(targetDir)) Directory.Delete(targetDir, true);
            }catch(Exception e){ global::IL2Log.LogError(e.Message, TAG); }

            try{
                if(VeryFS.Framework.App.AppDefines.IsUseBundleWeb){
                    var loader = AssetLoader.StartLoad("json/pythonwebcode.bytes");
                    var ret = await loader.WaitForCompletion();
                    var textAsset = ret as UnityEngine.TextAsset;
                    if(textAsset == null){
                        Debug.LogError("PythonWeb");
                        return;
                    }
                    bytes = textAsset.bytes;
                }else{
                    // The time query makes each URL different, but CheckLocalFIle keys the cache
                    // on the path's file name alone. Once the archive is cached, it is reused.
                    var jsCodeUrl2 = PythonSoftUtil.jsCodeZipUrl + "?time=" + DateTime.Now.ToString();
                    bytes = await GetDataFromServer(jsCodeUrl2);
                }
                PythonSoftUtil.UnZipProject(bytes, targetDir, false);
            }catch(Exception e){ global::IL2Log.LogError(e.Message, TAG); }
        }

        /// <summary>
        /// Each loop pass tries the cache, then a download that is written to the cache on success.
        /// On failure with isShowRetry, a message box result of 0 returns null and any other result
        /// retries. Without isShowRetry, the null data is returned at once.
        /// </summary>
        async private FSTask<byte[]> GetDataFromServer(string ur, bool isShowRetry = true)
        {
            try
            {
                if(string.IsNullOrEmpty(ur))
                {
                    Debug.Log("[PythonRuntimeAdapter] GetDataFromServer url is null");
                    return null;
                }
                while (true)
                {
                    byte[] data = CheckLocalFIle(ur);
                    if (data == null)
                    {
                        data = await PythonSoftUtil.DownloadProject(ur);
                        if(data != null){
                            WriteFileCacheToDisk(ur, data);
                        }
                    }
                    if (data == null && isShowRetry)
                    {
                        Debug.Log($" GetDataFromServer IDE退出 {ur}");

                        int rets = await UIModule.MsgBox("网络异常...", "请检查网络正常后重试", MsgBoxType.Retry, "ideLoadErr");

                        if (rets == 0){
                            Debug.Log("[PythonRuntimeAdapter] 下载工程包失败 IDE退出");
                            return null;
                        }
                    }
                    else
                    {
                        return data;
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("GetDataFromServer Exception{0}", e.Message);
            }
            return null;
        }

        private byte[] CheckLocalFIle(string url)
        {
            // A relative or malformed URL makes the Uri constructor throw. Inside
            // GetDataFromServer this is caught, and null is returned.
            var uri = new Uri(url);
            var fileName = Path.GetFileName(uri.LocalPath);
            // The query is ignored, so a URL whose path ends in code.zip with any time parameter
            // maps to PythonCache/code.zip.
            var cachePath = PythonCachePath + fileName;
            if(File.Exists(cachePath))
            {
                Debug.Log("当前文件已缓存：" + cachePath + "   直接读取");
                return File.ReadAllBytes(cachePath);
            }
            else
                return null;
        }

        private void WriteFileCacheToDisk(string url, byte[] data)
        {
            try
            {
                var uri = new Uri(url);
                var fileName = Path.GetFileName(uri.LocalPath);
                var cachePath = PythonCachePath + fileName;
                if (!Directory.Exists(PythonCachePath))
                {
                    Directory.CreateDirectory(PythonCachePath);
                }

                // An existing cache file is left as it is, not overwritten with the new data.
                if (!File.Exists(cachePath))
                {
                    UnityEngine.Debug.Log("缓存文件到" + cachePath);
                    File.WriteAllBytesAsync(cachePath, data);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("WriteFileCacheToDisk exception: " + e);
            }
        }

        /// <summary>
        /// The value is inserted between double quotes without escaping, and the JS result is
        /// ignored. The callers here pass only port digits or an empty string.
        /// </summary>
        void CallJsCode(EmbeddedBrowser browser, string funcName, string value = "")
        {
            if(browser == null) return;
            browser.EvaluateJavaScript(funcName + "(\""+ value +"\")", (data) => { }, true);
        }
    }
}

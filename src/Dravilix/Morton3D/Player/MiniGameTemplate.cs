/*
 * Runs a question's mini game as a web page inside an embedded browser. ShowQuestionUI fetches the
 * learner's draft, handing any matching saved answer to ParseAnswerInfo, and then opens the
 * mini-game window. Load creates or reloads the browser and starts two concurrent async loops: a
 * staged fake progress bar and a 60-second watchdog. Both loops read mState, which moves from
 * Loading to WaitGameCore when the page finishes loading; at that point the script context is
 * injected and JS callbacks are registered. Exiting goes through ExitGameAsync, which waits up to
 * 10 seconds for ExitGame to reach Exited.
 */
using System;
using System.Diagnostics;
using ZenFulcrum.EmbeddedBrowser;
using FairyGUI;
using LitJson;
using Dravilix.Morton3D.Runtime;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;
using File = System.IO.File;

namespace Dravilix.Morton3D.Player {
    /// <summary>
    /// Subclasses supply AnswerType and override the virtual hooks (GetScriptContext,
    /// ParseAnswerInfo, ExitGame, RegisterJSCallbacks) to drive their particular page.
    /// </summary>
    public abstract class MiniGameTemplate : GamePlayTemplate {
        private const bool STORAGE_LOCAL_TEST = false;
        public const string EVT_FINISHED = "MiniGameTemplate.EventFinished";
        public const string EVT_ON_BACK_CLICK = "MiniGameTemplate.OnBackClick";
        public const string EVT_ENTER = "MiniGameTemplate.EventEnter";
        public const string EVT_EXIT = "MiniGameTemplate.EventExit";
        public const string EVT_CLICK_SELECTLEVEL = "MiniGameTemplate.EventClickSelectLevel";
        public const string EVT_GAMEPAUSE = "MiniGameTemplate.EventGamePause";
        /// <summary>
        /// The declaration order is load-bearing: HandlePageLoadError, WaitLoading and ShowLoading
        /// compare states with &lt;, &lt;= and &gt;=, so reordering members changes which states
        /// count as still loading or already failed.
        /// </summary>
        public enum PageState {
            Uninit,
            Loading,
            WaitGameCore,
            Error,
            Running,
            Exiting,
            Exited
        }

        /// <summary>
        /// Starts as Uninit, the enum's default value, until Load sets Loading.
        /// </summary>
        protected PageState mState;
        public string mGameUrl;
        public bool IsJumpSceneOpen;
        protected CourseProxy mCourseProxy;
        protected AppProxy mAppProxy;
        protected Dravilix.Morton3D.Player.Config.Question mQuestionConfig;

        /// <summary>
        /// Created lazily by the first Load and dropped by Unload; InitJSEnvironment,
        /// RegisterJSCallbacks and SetBrowserVisible dereference it without a null check, so they
        /// need a live browser.
        /// </summary>
        protected EmbeddedBrowser mBrowser;
        /// <summary>
        /// RequestDraft only restores a draft answer whose "type" string equals this value.
        /// </summary>
        public abstract string AnswerType { get; }

        /// <summary>
        /// A mini game restores its draft itself (ParseAnswerInfo, when it loads), so the
        /// question's draft builds no answer here.
        /// </summary>
        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            return null;
        }

        /// <summary>
        /// 准备阶段的等待时间，百分比
        /// </summary>
        protected virtual float WaitPrepare { get => 10f; }

        /// <summary>
        /// 资源加载的等待时间，百分比
        /// </summary>
        protected virtual float WaitLoadingTime { get => 20f; }

        /// <summary>
        /// 核心加载的等待时间，百分比
        /// </summary>
        protected virtual float WaitGameCoreTime { get => 50f; }

        protected virtual string ErrorTips { get => "加载失败，请重试！"; }
        protected virtual bool CaptureCanvas { get => true; }

        /// <summary>
        /// 日志前缀，区分日志
        /// </summary>
        protected virtual string TAG { get => "[minigame]"; }

        /// <summary>
        /// Set by EnableBrowser on mobile so the browser becomes visible on the next OnUpdate
        /// rather than immediately; cleared whenever a hide happens.
        /// </summary>
        protected bool mDelayEnableBrowser;
        
        /// <summary>
        /// miniGame 审核使用，全局唯一
        /// mini game review, globally unique
        /// </summary>
        public string GameUrl { get => mGameUrl; }
        public PageState State { get => mState; }
        public virtual bool CanShowHistoryVideo { get => true; }
        /// <summary>
        /// With a null config, mQuestionConfig stays null; RequestDraft then throws when it reads
        /// questionId, and its catch only logs the error, so no draft is restored.
        /// </summary>
        public MiniGameTemplate(Dravilix.Morton3D.Player.Config.IConfig config) {
            name = "MiniGameTemplate";
            if (config != null) {
                mQuestionConfig = new Dravilix.Morton3D.Player.Config.Question(config);
            } else {
                Debug.LogError("ScratchMiniGameTemplate config is null");
            }
        }
        
        /// <summary>
        /// 设置游戏音效开关
        /// </summary>
        /// <param name="enableAudio"></param>
        public virtual void EnableAudio(bool enableAudio) { }
        
        /// <summary>
        /// 游戏停止音效
        /// </summary>
        public virtual void StopAudio() { }
        
        /// <summary>
        /// 设置声音状态 0：正常模式，1：静音模式
        /// </summary>
        /// <param name="status"></param>
        public void SetAudioStatus(int status) {
            // The status string is passed through Base64Decoder.Base64Encode because
            // SendMessageToJs embeds its second argument verbatim as a JS string literal.
            string value = Base64Decoder.Base64Encode(status.ToString());
            SendMessageToJs("setAudioStatus", value);
        }
        
        /// <summary>
        /// 请求草稿信息
        /// </summary>
        /// <param name="shutdownIfError"></param>
        /// <param name="innerData"></param>
        /// <returns></returns>
        public async FSTask<bool> RequestDraft(bool shutdownIfError = true, bool innerData = true) {
            
            // Only a cancelled request makes this return false, optionally shutting the course
            // first; parse failures are logged and still return true, so ShowQuestionUI goes on.
            LitJson.JsonData source = null;
            source = await mCourseProxy.LearningProxy.GetDraft(mCourseProxy.LearningProxy.CurrentCalculusId, false);
            if (WebAPI.Instance.IsRequestCanceled) {
                if (shutdownIfError) {
                    await mCourseProxy.Shutdown(false);
                }
                return false;
            }

            try {
                if (source != null) {
                    // GP3-16106 获取草稿列表中的最后一个草稿
                    JsonData draftJson = source;
                    // A draft list takes its last entry, e.g. [d1, d2, d3] gives d3; an empty list
                    // yields null and nothing is parsed.
                    if (source != null && source.IsArray) {
                        if(source.Count > 0) {
                            draftJson = source[source.Count -1];
                        }
                        else {
                            draftJson = null;
                        }
                    }
                    if (draftJson != null && draftJson.ContainsKey("contentJson")) {
                        // contentJson holds JSON text inside a string, so it is parsed a second
                        // time here.
                        var contentJson = LitJson.JsonMapper.ToObject((string)draftJson["contentJson"]);
                        if (contentJson.ContainsKey("questionList") && contentJson["questionList"].IsArray) {
                            foreach (JsonData questionJson in contentJson["questionList"])
                            {
                                // The id is cast to int and compared against this question's
                                // configured id; other questions in the list are skipped.
                                if (questionJson.ContainsKey("id") && mQuestionConfig.questionId == (int)questionJson["id"])
                                {
                                    if (questionJson.ContainsKey("answerList") &&
                                        questionJson["answerList"].IsArray &&
                                        questionJson["answerList"].Count > 0) {
                                        // Only the first answerList entry, and within it only the
                                        // first answer element, are examined.
                                        JsonData answerJson = questionJson["answerList"][0]["answer"];
                                        if (answerJson.IsArray && answerJson.Count > 0){
                                            var typeJson = answerJson[0];
                                            if (typeJson["type"].ToString() == AnswerType &&
                                                typeJson.ContainsKey("data"))
                                            {
                                                // innerData=true hands over the first element of
                                                // "data"; false hands over the whole typed element.
                                                // In both cases, break stops scanning any further
                                                // questions.
                                                if (innerData) {
                                                    ParseAnswerInfo(typeJson["data"][0]);
                                                }
                                                else {
                                                    ParseAnswerInfo(typeJson);
                                                }
                                                break;
                                            }   
                                            typeJson = null;
                                        }
                                        answerJson = null;
                                    }
                                }
                            }   
                        }
                        contentJson = null;
                    }
                    draftJson = null;
                }
            }
            catch (Exception e) {
                Debug.LogErrorFormat("parse draft has e {0} \n {1}", e.Message, e.StackTrace);
            }
            return true;
        }
        
        public virtual StageElementAction CreateAction(Question q, IPlayer player, int errorCount) {
            // The element name derives from the GameObject name; with the constructor's default it
            // becomes "MiniGameTemplateElement".
            return new MiniGameRenderAction(q, $"{this.name}Element", player, errorCount);
        }
        public virtual string GetFakeBackground() {
            return string.Empty;
        }

        /// <summary>
        /// Input is toggled on every platform. Visibility is only touched on mobile: disabling
        /// hides immediately and cancels any pending show, while enabling defers SetVisible(true)
        /// to the next OnUpdate.
        /// </summary>
        public void EnableBrowser(bool enable) {
            if (mBrowser != null) {
                mBrowser.SetInputEnabled(enable);
                if (Application.isMobilePlatform) {
                    if (enable) {
                        mDelayEnableBrowser = true;
                    }
                    else {
                        mDelayEnableBrowser = false;
                        mBrowser.SetVisible(false);
                    }
                }
            }
        }

        public virtual void EnableBrowserInput(bool enable) {
            if (mBrowser != null)
            {
                mBrowser.SetInputEnabled(enable);
            }
        }

        public virtual async void ShowQuestionUI() {
            if (DeviceInfo.LowMemoryDevice && Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // Full resolution for the game on low-memory iPhones; the 0.75 value is restored
                // here only when the draft request fails.
                Utils.SetResolution(1f);
            }
            if (!PopupLoadingMediator.IsVisible)
            {
                VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
            }
            VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "打字练习马上开始，请稍等一会儿...");
            VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 0);
            // Both proxies must be fetched before RequestDraft, which reads mCourseProxy.
            mCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var success = await RequestDraft();
            if (!success) {
                if (DeviceInfo.LowMemoryDevice && Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    Utils.SetResolution(0.75f);
                }
                return;
            }
            VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", WaitPrepare);
            // Lets the progress update render for one frame before the mini-game window opens.
            await new WaitForEndOfFrame().AsTask();
            VeryFacade.Instance.ShowWindowAsync("PopupMiniGameView.Morton", null, false);
        }
        
        private void SetBrowserTitle(EmbeddedBrowser browser, string title) {
            if (browser == null || string.IsNullOrEmpty(title)) return;
            // The title is inserted unescaped into a JS string literal. The "ide" title set by
            // HandlePageLoaded matches the browser name that the AirTest delegate resolves to
            // mBrowser.
            browser.EvaluateJavaScript($"document.title=\"{title}\"", null);
            browser.name = title;
        }
        public virtual void Load(FairyGUI.GImage view = null) {
            // Setting Loading first keeps ShowLoading's first phase running and WaitLoading's
            // watchdog counting.
            mState = PageState.Loading;
            if (mBrowser == null) {
                Debug.Log($"{TAG}Load game with browser initialization, url={mGameUrl}");
                // Page callbacks are wired only once, at creation; later calls, such as a retry
                // from HandlePageLoadError, reuse the browser and just reload the URL.
                mBrowser = EmbeddedBrowser.Create(mGameUrl, view, false, false, false);
                if (WebAPI.IsTesting) {
                    mBrowser.SetWebContentsDebuggingEnabled(true);
                }
                mBrowser.OnPageLoaded = () => {
                    Debug.Log($"{TAG}page loaded ");
                    HandlePageLoaded();
                };
                mBrowser.OnPageError = () => {
                    Debug.Log($"{TAG}page load failed!");
                    HandlePageLoadError();
                };
            }
            else {
                Debug.Log($"{TAG}Reload game url={mGameUrl}");
                mBrowser.LoadURL(mGameUrl, true);
            }
            if (!(this is DebugQuestionTemplate)) {
                ShowLoading();
            }
            // Not awaited: the watchdog runs alongside the page load and raises the error dialog
            // if the state is still at WaitGameCore or earlier after 60 seconds.
            WaitLoading();
        }

        public virtual void Unload() {
            if(mBrowser != null) {
                // Dropping the reference means the next Load creates a fresh browser and wires its
                // callbacks again.
                mBrowser.Hide();
                mBrowser = null;
            }
        }

        public virtual void OnUpdate() {
            // The flag is consumed here, so a pending show happens exactly once.
            if (mBrowser != null && mDelayEnableBrowser) {
                mDelayEnableBrowser = false;
                mBrowser.SetVisible(true);
            }
        }

        public virtual void OnResume() {

        }
        
        
        public virtual async void HandlePageLoadError() {
            Debug.Log($"{TAG}HandlePageLoadError, current state={mState}");
            // The page error callback and the watchdog can both land here; the guard lets only the
            // first one show a dialog, and nothing is shown once the game has reached Running or
            // later.
            if (mState >= PageState.Error) {
                return;
            }
            mState = PageState.Error;
            int ret = await UIUtil.MsgBox("MsgBoxStyle4.Common", "", ErrorTips, "重试", "退出", MsgBoxType._2B);
            // The dialog awaits user input; if the state moved on meanwhile (for example to
            // Exiting), the answer is ignored. Error itself passes this check.
            if (mState > PageState.Error) {
                Debug.Log($"{TAG}State changed after error msg, current state={mState}");
                return;
            }
            // Button 1 (retry) calls Load, which resets the state to Loading and starts a new
            // watchdog; any other answer shuts the course down.
            if (ret == 1) {
                Load();
            }
            else {
                mCourseProxy.Shutdown(false);
            }
        }

        public async void WaitLoading(int milliseconds = 60000) {
            int waitTime = milliseconds;
            // Polls every 100 ms. With the default 60000 ms that is up to 600 polls, ending early
            // once the state passes WaitGameCore, which includes reaching Error.
            while (mState <= PageState.WaitGameCore && waitTime > 0) {
                await FSTask.Delay(100);
                waitTime -= 100;
            }
            if (mState <= PageState.WaitGameCore) {
                Debug.Log($"{TAG}Wait loading page exceed {milliseconds} ms, pop error!");
                HandlePageLoadError();
            }
            else {
                Debug.Log($"{TAG}Wait loading finished, current state={mState}");
            }
        }
        
        public virtual void PauseGame(bool pause) {

        }

        public virtual async FSTask ExitGameAsync() {
            Debug.Log($"{TAG}ExitGameAsync, current state=>{mState}");
            // Repeated calls during Exiting do not call ExitGame again; they just join the wait.
            if (mState != PageState.Exiting) {
                mState = PageState.Exiting;
                ExitGame();
            }
            float waitTime = 10f;
            // The wait counts frame time down from 10 seconds. The base ExitGame sets Exited
            // synchronously, so here the loop ends at once; overrides that finish later must
            // eventually set Exited or callers wait the full 10 seconds.
            while (mState != PageState.Exited && waitTime > 0) {
                waitTime -= Time.deltaTime;
                await new WaitForEndOfFrame().AsTask();
            }
            Debug.Log($"{TAG}ExitGameAsync, current state=>{mState}, remaining time=>{waitTime}");
        }

        protected virtual void ExitGame() {
            mState = PageState.Exited;
        }

        /// <summary>
        /// Evaluated in the page by InitJSEnvironment right after load; the base version injects an
        /// empty script.
        /// </summary>
        protected virtual string GetScriptContext() { return string.Empty; }
        
        /// <summary>
        /// Maps JS-callable names to handlers; overrides that skip the base call lose logging and
        /// vibration.
        /// </summary>
        protected virtual void RegisterJSCallbacks() {
            mBrowser.RegisterFunctionEx("u3dlog", OnU3DLog);
            mBrowser.RegisterFunctionEx("__typingGameVibrate", OnGameVibrate);
        }
        
        /// <summary>
        /// Receives either the answer's data[0] or the whole typed answer element, depending on
        /// RequestDraft's innerData.
        /// </summary>
        protected virtual void ParseAnswerInfo(JsonData json) {
            
        }

        protected void SetBrowserVisible(bool visible) {
            // Clearing the flag stops a pending OnUpdate show from undoing an explicit hide.
            mDelayEnableBrowser = false;
            mBrowser.SetVisible(visible);
        }
        
        public async void CommitAnswer(IQuestionAnswer answer, EventBuilder.EventType type = EventBuilder.EventType.None) {
            // Does nothing when the course has no current question.
            mCourseProxy.CurQuestion?.CommitAnswer(answer, type);
        }

        /// <summary>
        /// 解码数据里的转义字符，如 /u4231
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        protected string JsonUStringToString(string src) {
            try {
                if (string.IsNullOrEmpty(src) || (!src.Contains("\\u") && !src.Contains("\\U")))
                    return src;

                var res = System.Text.RegularExpressions.Regex.Replace(src, @"\\[uU](.{4})", m => {
                    string hex = m.Groups[1].Value;
                    if (int.TryParse(hex,
                            System.Globalization.NumberStyles.HexNumber,
                            null,
                            out int code)) {
                        return ((char)code).ToString();
                    }
                    return m.Groups[0].Value;
                    }, System.Text.RegularExpressions.RegexOptions.Singleline);

                return res;
            }
            catch (Exception e) {
                Debug.Log($"{TAG}ConvertJsonString failed, error = {e}");
                return src;
            }
        }
        
        /// <summary>
        /// 解码base64数据
        /// </summary>
        /// <param name="base64"></param>
        /// <returns></returns>
        protected string DecodeBase64(string base64) {
            try {
                if (string.IsNullOrEmpty(base64)) {
                    return "";
                }
                Debug.Log($"{TAG} UnEscapeURL base64: " + (base64 ?? "null"));
                // URL-unescaping comes first because the value may arrive percent-encoded.
                base64 = UnityWebRequest.UnEscapeURL(base64);
                // Restores stripped '=' padding: a length of 6 gives (4-2)%4=2 extra '=', while a
                // length of 8 gives 0.
                int padding = (4 - base64.Length % 4) % 4;
                base64 = base64.PadRight(base64.Length + padding, '=');
                Debug.Log($"{TAG} Decode base64: " + (base64 ?? "null"));
                byte[] bytes = Convert.FromBase64String(base64);
                string source = System.Text.Encoding.UTF8.GetString(bytes);
                Debug.Log($"{TAG} Decode original: " + (source ?? "null"));
                return source;
            } catch {
                // On failure this returns the unescaped, padded string rather than the caller's
                // original input.
                return base64;
            }
        }
        
        private async void ShowLoading() {
            float loadingTime = 0f;
            float loadingConst = 3f; //加载阶段，3秒加载完
            
            // Capture starts before the loading popup is shown.
            UIUtil.BeginCaptureWebView("PopupLoading.Common", false, true);
            
            if (!PopupLoadingMediator.IsVisible)
            {
                VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
            }
            
            float progress = WaitPrepare; //准备阶段的进度
            // Phase one runs while Loading and moves the bar across WaitLoadingTime over 3
            // seconds, then holds; at 1.5 s with defaults it shows 10+0.5×20=20.
            while (mState == PageState.Loading) {
                if (loadingTime <= loadingConst) {
                    loadingTime += Time.deltaTime;
                    float rate = Mathf.Clamp01(loadingTime / loadingConst);
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", progress + (rate * WaitLoadingTime));
                }
                await new WaitForEndOfFrame().AsTask();
            }
            loadingTime = 0f;
            progress = WaitPrepare + WaitLoadingTime; //资源加载阶段的进度
            float waitConst = 10f; //在等游戏，不知道要等多久，所以不用设置具体秒数，先定10秒把，最多
            // Phase two runs while WaitGameCore for at most 10 seconds, moving 30→80 with
            // defaults. If the state is already Running or Error, this loop and the next one end
            // at once.
            while (mState == PageState.WaitGameCore && loadingTime <= waitConst) {
                loadingTime += Time.deltaTime;
                float rate = Mathf.Clamp01(loadingTime / waitConst);
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", progress + (rate * WaitGameCoreTime));
                await new WaitForEndOfFrame().AsTask();
            }
            loadingTime = 0f;
            progress = WaitPrepare + WaitLoadingTime + WaitGameCoreTime;//等待核心加载游戏阶段的进度
            float waitConst2 = 47f;
            float waitRemaining = 100f - progress;
            // Phase three continues while still waiting, filling the rest to 100 over 47 seconds
            // and then holding until the state changes.
            while (mState == PageState.WaitGameCore) {
                if (loadingTime <= waitConst2) {
                    loadingTime += Time.deltaTime;
                    float rate = Mathf.Clamp01(loadingTime / waitConst2);
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", progress + (rate * waitRemaining));
                }
                await new WaitForEndOfFrame().AsTask();
            }
        }

        protected virtual void HandlePageLoaded() {
            SetBrowserTitle(mBrowser, "ide");
            // Must run after the page exists: it switches to WaitGameCore, which ends
            // ShowLoading's first phase.
            InitJSEnvironment();
        }

        protected void SendMessageToJs(string key, string base64Value = null) {
            if (string.IsNullOrEmpty(key)) return;
            // Example: key "setAudioStatus" with value "abc" becomes
            // window.SendMessageToJs("setAudioStatus", "abc"). Both parts are embedded without
            // escaping, so they must not contain double quotes.
            string code = string.IsNullOrEmpty(base64Value) ? $@"window.SendMessageToJs(""{key}"")" : $@"window.SendMessageToJs(""{key}"", ""{base64Value}"")";
            Debug.Log($"{TAG}SendMessageToJs execute code: {code}. browser is null: {mBrowser == null}");
            mBrowser?.EvaluateJavaScript(code);
        }

        void InitJSEnvironment() {
            // State changes before the script runs; the evaluation result arrives asynchronously
            // and is only logged.
            mState = PageState.WaitGameCore;
            mBrowser.EvaluateJavaScript(GetScriptContext(), (result) => {
                Debug.Log($"{TAG}EvaluateJavaScript for script context result, info=" + result);
            });
            RegisterJSCallbacks();
        }
        
        void OnU3DLog(JsonData data) {
            // The payload is serialized back to JSON and then percent-decoded before logging.
            string str = System.Uri.UnescapeDataString(data.ToJson());
            Debug.Log(TAG + str);
        }

        void OnGameVibrate(JsonData json) {
            try {
                Debug.Log($"{TAG}OnGameVibrate, data={json.ToJson()}, supports vibration=>{SystemInfo.supportsVibration}");
                // The payload must be a JSON integer; anything else throws here and is caught and
                // logged, so no vibration fires.
                int type = (int)json;
                // Codes 0–6 map to specific haptics, e.g. 2 triggers Warning; any other integer
                // uses the default.
                switch (type) {
                    case 0:
                        Taptic.Selection();
                        break;
                    case 1:
                        Taptic.Success();
                        break;
                    case 2:
                        Taptic.Warning();
                        break;
                    case 3:
                        Taptic.Failure();
                        break;
                    case 4:
                        Taptic.Light();
                        break;
                    case 5:
                        Taptic.Medium();
                        break;
                    case 6:
                        Taptic.Heavy();
                        break;
                    default:
                        Taptic.Default();
                        break;
                }
            }
            catch (Exception e) {
                Debug.Log($"{TAG}OnGameVibrate error = {e}");
            }
        }

        /// <summary>
        /// 初始化打字游戏的 air test 委托
        /// </summary>
        public virtual void InitAirTestDelegate() {
            PocoCustomListener pocoCustomListener = UnityEngine.Object.FindObjectOfType<PocoCustomListener>();
            // Without a listener in the scene, none of the AirTest wiring, including the browser
            // events below, happens.
            if (pocoCustomListener == null) return;

            pocoCustomListener.GetDomInfoDelegate = async (xPath, browserName, iframe) => {
                xPath = Base64Decoder.Base64Encode(xPath);
                xPath = "\"" + xPath + "\"";
                string domInfo = string.Empty;
                bool ret = false;
                int waitTime = 0;
                // Only "ide" resolves to a browser; any other name leaves no JS call, so the loop
                // waits the full 3 seconds and an empty string is decoded.
                var targetBrowser = browserName switch
                {
                    "ide" => mBrowser,
                    _ => null,
                };
                targetBrowser?.EvaluateJavaScript($"GetDomInfo({xPath},{iframe})",  (data) => {
                    // Only a top-level (iframe 0) request completes; other iframe values always
                    // wait out the timeout.
                    if (iframe == 0){
                        domInfo = data;   
                        ret = true;
                    }
                });
                // Polls every 200 ms, at most 15 times, for about 3 seconds.
                while (!ret && waitTime < 3000) {
                    waitTime += 200;
                    await FSTask.Delay(200);
                }
                if (waitTime >= 3000) {
                    Debug.Log("AirTest GetDomInfo time out");
                }
                return Base64Decoder.Decode(domInfo);
            };

            var entry = UnityEngine.Object.FindObjectOfType<AirTestEntry>();
            if (entry != null) {
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserCreated += entry.OnAnyBrowserCreated;
                // Removing the handler before adding it keeps a single destroyed-handler
                // subscription across repeated calls.
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserDestroyed -= entry.OnAnyBrowserDestroyed;
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserDestroyed += entry.OnAnyBrowserDestroyed;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using ZenFulcrum.EmbeddedBrowser;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// A web view shown inside a FairyGUI object, over the embedded browser's component (its
    /// stand-in fetches the page but renders nothing and runs no script): scripts sent to the page
    /// are recorded and handed to the component, whose page side answers them; the page side is
    /// played by whoever calls <see cref="InvokeFunction"/> (a registered page function) or
    /// <see cref="PostMessage"/>, or through the component's page side.
    /// </summary>
    public class EmbeddedBrowser
    {
        private static int _count;

        private readonly Dictionary<string, Browser.JSCallback> _functions = new Dictionary<string, Browser.JSCallback>();
        private readonly Dictionary<string, Action<JsonData>> _functionsEx = new Dictionary<string, Action<JsonData>>();
        private readonly List<string> _scripts = new List<string>();
        private Browser _page;

        public EmbeddedBrowser(GObject host, bool transparent = false)
        {
            _count++;
            name = "EmbeddedBrowser" + _count;
            Img = host;
            Transparent = transparent;
        }

        /// <summary>
        /// Makes a web view in <paramref name="host"/> and loads <paramref name="url"/>; with
        /// <paramref name="isVisible"/> false the view starts hidden (<see cref="SetVisible"/>).
        /// </summary>
        public static EmbeddedBrowser Create(string url, GObject host, bool transparent = false, bool keepAlive = false, bool isNews = false, bool isVisible = true)
        {
            // Desktop players show pages in the native browser component.
            EmbeddedBrowser browser = UnityEngine.Application.isMobilePlatform ? new EmbeddedBrowser(host, transparent) : new PCEmbeddedBrowser(host, transparent);
            browser.KeepAlive = keepAlive;
            if (!isVisible)
            {
                browser.SetVisible(false);
            }
            if (!string.IsNullOrEmpty(url))
            {
                browser.LoadURL(url);
            }
            return browser;
        }

        public string name;

        /// <summary>The object the page is shown in.</summary>
        public GObject Img { get; }

        /// <summary>Whether the page's background is see-through.</summary>
        public bool Transparent { get; }

        /// <summary>Whether the view survives scene changes (<see cref="SetUnDestroyOnLoad"/>).</summary>
        public bool KeepAlive { get; private set; }

        /// <summary>The browser component that shows the page (made by the first load).</summary>
        protected Browser Page
        {
            get { return _page; }
        }

        /// <summary>The page's address.</summary>
        public string Url { get; private set; }

        /// <summary>Whether the page has loaded.</summary>
        public bool IsLoaded { get; private set; }

        /// <summary>Whether the view was closed.</summary>
        public bool IsClose { get; set; }

        /// <summary>Whether the view was freed.</summary>
        public bool IsDisposed { get; private set; }

        /// <summary>Whether the view takes keyboard and pointer input.</summary>
        public bool InputEnabled { get; private set; } = true;

        /// <summary>Called when a page has loaded.</summary>
        public Action OnPageLoaded;

        /// <summary>Called when a touch lands outside the page and the page loses the keyboard.</summary>
        public Action TouchLostFocusCallback;

        /// <summary>Whether the page's messages go through the browser's own message channel.</summary>
        public bool IsUsingBuiltInMessage { get; set; }

        /// <summary>Called when a page failed to load.</summary>
        public Action OnPageError;

        /// <summary>Called when the view is freed.</summary>
        public Action OnBrowserDestroyed;

        /// <summary>Called with the path and arguments of each message the page posts.</summary>
        public Action<string, Dictionary<string, string>> OnMessageReceived;

        /// <summary>The scripts sent to the page so far, oldest first.</summary>
        public IList<string> EvaluatedScripts
        {
            get { return _scripts; }
        }

        /// <summary>Loads <paramref name="url"/>; OnPageLoaded, or OnPageError when the page is not there, follows on a later frame.</summary>
        public void LoadURL(string url, bool force = false)
        {
            Url = url;
            IsClose = false;
            IsLoaded = false;
            if (_page == null)
            {
                _page = new UnityEngine.GameObject(name).AddComponent<Browser>();
                OnPageMade(_page);
                _page.onLoad += page =>
                {
                    IsLoaded = true;
                    OnPageLoaded?.Invoke();
                };
                _page.onFetchError += error => OnPageError?.Invoke();
                foreach (string function in _functions.Keys)
                {
                    LetPageCall(function);
                }
                foreach (string function in _functionsEx.Keys)
                {
                    LetPageCall(function);
                }
            }
            _page.LoadURL(url, force);
        }

        /// <summary>Called when the browser component that shows the pages is made.</summary>
        protected virtual void OnPageMade(Browser page)
        {
        }

        /// <summary>As <see cref="LoadURL"/>.</summary>
        public void Load(string url)
        {
            LoadURL(url);
        }

        /// <summary>Whether the page may be inspected with a remote debugger.</summary>
        public bool WebContentsDebuggingEnabled { get; private set; }

        public void SetWebContentsDebuggingEnabled(bool enabled)
        {
            WebContentsDebuggingEnabled = enabled;
        }

        /// <summary>The app went to the background (true) or came back (false): the page's timers stop or go on.</summary>
        public void OnApplicationPause(bool paused)
        {
            Paused = paused;
        }

        /// <summary>Whether the page is paused with the app.</summary>
        public bool Paused { get; private set; }

        /// <summary>Loads the page again.</summary>
        public void Reload(bool ignoreCache = false)
        {
            if (Url != null)
            {
                LoadURL(Url, true);
            }
        }

        /// <summary>Goes back in the page history (a single page here: nothing happens).</summary>
        public void GoBack()
        {
        }

        /// <summary>Goes forward in the page history (a single page here: nothing happens).</summary>
        public void GoForward()
        {
        }

        /// <summary>Sends a script to the page; <paramref name="callback"/> gets the page's answer, when it answers.</summary>
        public void EvaluateJavaScript(string script, Action<string> callback = null, bool log = true)
        {
            _scripts.Add(script);
            _page?.EvalJS(script, callback);
        }

        /// <summary>As <see cref="EvaluateJavaScript"/>.</summary>
        /// <summary>The page's script side; the stand-in has one object for the view and its page.</summary>
        public EmbeddedBrowser browser => this;

        /// <summary>Runs a script in the page (the arguments are for the script's callback; none here).</summary>
        public void RunJS(string script, object args)
        {
            ExecuteJs(script);
        }

        public void ExecuteJs(string script)
        {
            EvaluateJavaScript(script);
        }

        /// <summary>Calls the page function <paramref name="function"/> with the arguments (recorded as a script).</summary>
        public void CallFunction(string function, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                EvaluateJavaScript(function.EndsWith(")") ? function : function + "()");
                return;
            }
            List<string> parts = new List<string>();
            foreach (object arg in args)
            {
                parts.Add(arg == null ? "null" : new JsonData(arg.ToString()).ToJson());
            }
            EvaluateJavaScript(function + "(" + string.Join(",", parts) + ")");
        }

        /// <summary>Lets the page call <paramref name="functionName"/> (e.g. "window.onH5Ready").</summary>
        public void RegisterFunction(string functionName, Browser.JSCallback callback)
        {
            _functions[functionName] = callback;
            LetPageCall(functionName);
        }

        /// <summary>Lets the page call <paramref name="functionName"/> with JSON data.</summary>
        public void RegisterFunctionEx(string functionName, Action<JsonData> callback)
        {
            _functionsEx[functionName] = callback;
            LetPageCall(functionName);
        }

        // The component's page may call the function: the call comes back through InvokeFunction.
        private void LetPageCall(string functionName)
        {
            _page?.RegisterFunction(functionName, args => InvokeFunction(functionName, args));
        }

        /// <summary>The page calls a registered function; false if none is registered under the name.</summary>
        public bool InvokeFunction(string functionName, JSONNode args)
        {
            Browser.JSCallback callback;
            if (_functions.TryGetValue(functionName, out callback))
            {
                callback(args);
                return true;
            }
            Action<JsonData> callbackEx;
            if (_functionsEx.TryGetValue(functionName, out callbackEx))
            {
                callbackEx(args != null ? JsonMapper.ToObject(args.AsJSON) : null);
                return true;
            }
            return false;
        }

        /// <summary>The page posts a message.</summary>
        public void PostMessage(string path, Dictionary<string, string> args)
        {
            OnMessageReceived?.Invoke(path, args);
        }

        // ----- showing -----

        /// <summary>Shows or hides the view; false when there is no host object to show it in.</summary>
        public bool SetVisible(bool visible)
        {
            if (Img == null)
            {
                return false;
            }
            Img.visible = visible;
            return true;
        }

        public void SetVisibleAlpha(float alpha)
        {
            if (Img != null)
            {
                Img.alpha = alpha;
            }
        }

        /// <summary>As <see cref="SetVisibleAlpha"/>.</summary>
        public void SetWebViewVisibleAlpha(float alpha)
        {
            SetVisibleAlpha(alpha);
        }

        /// <summary>Closes the view.</summary>
        public void Hide()
        {
            IsClose = true;
            SetVisible(false);
        }

        /// <summary>Sets the view's size in pixels.</summary>
        public void ReSize(int width, int height)
        {
            if (Img != null)
            {
                Img.SetSize(width, height);
            }
        }

        /// <summary>Whether the page follows the size of the object it is shown in.</summary>
        public bool AutoResize { get; private set; } = true;

        public void SetAutoResize(bool autoResize)
        {
            AutoResize = autoResize;
        }

        /// <summary>Keeps the view alive across scene changes.</summary>
        public void SetUnDestroyOnLoad()
        {
            KeepAlive = true;
        }

        // ----- input -----

        public void SetInputEnabled(bool enabled)
        {
            InputEnabled = enabled;
        }

        public void EnableBrowserInput(bool enabled)
        {
            InputEnabled = enabled;
        }

        /// <summary>Routes text input to the native field named <paramref name="inputName"/> (true) or back to the page.</summary>
        public void SwitchLocalInput(bool local, string inputName = null)
        {
            LocalInputName = local ? inputName : null;
        }

        /// <summary>The native field text input goes to (null: the page).</summary>
        public string LocalInputName { get; private set; }

        /// <summary>Takes pointer input over <paramref name="area"/>.</summary>
        public void InitGUIPointObject(GObject area)
        {
            PointerArea = area;
        }

        /// <summary>The object whose pointer input the page gets.</summary>
        public GObject PointerArea { get; private set; }

        /// <summary>Lets the mouse wheel scroll the page.</summary>
        public void OpenBackScrollWheel()
        {
        }

        private BrowserScriptLoader _loader;

        /// <summary>The page's script loader (made on first use): runs script files and parser functions.</summary>
        public BrowserScriptLoader loader
        {
            get { return _loader ?? (_loader = new BrowserScriptLoader(this)); }
        }

        /// <summary>Frees the view.</summary>
        public virtual void Dispose()
        {
            IsDisposed = true;
            IsClose = true;
            IsLoaded = false;
            if (_page != null)
            {
                UnityEngine.Object.Destroy(_page.gameObject);
                _page = null;
            }
            _functions.Clear();
            _functionsEx.Clear();
            OnBrowserDestroyed?.Invoke();
        }
    }
}

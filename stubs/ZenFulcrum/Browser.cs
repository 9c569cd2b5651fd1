// Stand-in for ZenFulcrum Embedded Browser's ZenFulcrum.EmbeddedBrowser.Browser (the browser engine
// is not here): the component keeps its URL, size and registered JS functions. A load fetches the
// page like any cloud file (a local path or file:// URL, or HTTP: this machine, or the server
// stand-in through LoopbackGuard) and, on a later frame, reports onLoad with {"status","url"}, or
// onFetchError with {"error","url"} when the page is not there. Nothing is rendered and no script
// runs: what a page would call, a test calls through the app's web view (EmbeddedBrowser), whose
// registered functions and messages the code listens to. A test in another process plays the page
// side through the folder that HOTFIX_BROWSER_PAGE names: each *.json file put there (taken in name
// order, then deleted, by the first browser whose loaded page's URL holds its "page") is one thing the
// page does:
//   {"page": "ide.html", "answers": {"pageStatus": "loaded"}}  what the page answers from then on to
//       a script (the script itself, or its function name: "GetCode" answers "GetCode(1)");
//   {"page": "ide.html", "call": "window.SetOutput", "args": {...}}  the page calls a function
//       that the app registered.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Hetu.IDE;
using UnityEngine;
using VeryFS.Creation.Common;

namespace ZenFulcrum.EmbeddedBrowser
{
    /// <summary>A web browser component (no engine: pages never load).</summary>
    public class Browser : MonoBehaviour
    {
        /// <summary>Called when a page calls a registered function.</summary>
        public delegate void JSCallback(JSONNode args);

        private readonly Dictionary<string, JSCallback> functions = new Dictionary<string, JSCallback>();
        private readonly Dictionary<string, string> answers = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, Action<string>>> asked = new List<KeyValuePair<string, Action<string>>>();
        private string url = "";

        /// <summary>Raised when any browser component is made.</summary>
        public static event Action<Browser> onAnyBrowserCreated;

        /// <summary>Raised when any browser component is destroyed.</summary>
        public static event Action<Browser> onAnyBrowserDestroyed;

        /// <summary>Raised when a page has loaded, with {"status": 200, "url": ...}.</summary>
        public event Action<JSONNode> onLoad;

        /// <summary>Raised when a page fails to load, with {"error": ..., "url": ...}.</summary>
        public event Action<JSONNode> onFetchError;

        /// <summary>The page address; setting it loads the page.</summary>
        public string Url
        {
            get { return url; }
            set { LoadURL(value, false); }
        }

        /// <summary>Whether the page at <see cref="Url"/> has loaded.</summary>
        public bool IsLoaded { get; private set; }

        /// <summary>Whether the browser is ready to take calls (never, here).</summary>
        public bool IsReady
        {
            get { return false; }
        }

        /// <summary>The page size in pixels.</summary>
        public Vector2 Size { get; private set; } = new Vector2(512, 512);

        /// <summary>Starts loading <paramref name="address"/>; onLoad or onFetchError follows on a later frame.</summary>
        public void LoadURL(string address, bool force)
        {
            string loading = address ?? "";
            url = loading;
            IsLoaded = false;
            CloudFile page = CloudStorage.Instance.Create<CloudFile>(loading);
            Task.Run(() => page.LoadFromCloud()).ContinueWith(_ => EngineLoop.Post(() =>
            {
                if (url != loading)
                {
                    return;
                }
                IsLoaded = page.state == StorageState.Completed;
                Action<JSONNode> handler = IsLoaded ? onLoad : onFetchError;
                if (handler != null)
                {
                    handler(JSONNode.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(IsLoaded
                        ? (object)new Dictionary<string, object> { { "status", 200 }, { "url", loading } }
                        : new Dictionary<string, object> { { "error", page.Error }, { "url", loading } })));
                }
            }));
        }

        /// <summary>Lets pages call <paramref name="name"/>; the callback is kept for the page side (see the top).</summary>
        public void RegisterFunction(string name, JSCallback callback)
        {
            functions[name] = callback;
        }

        /// <summary>Runs script in the page: there is no page, so nothing runs.</summary>
        public void EvalJS(string script, string scriptURL = "scripted command")
        {
        }

        /// <summary>
        /// Runs script in the page; <paramref name="answer"/> gets what the page side answers to it,
        /// once it answers (see the top).
        /// </summary>
        public void EvalJS(string script, Action<string> answer)
        {
            if (answer != null)
            {
                asked.Add(new KeyValuePair<string, Action<string>>(script ?? "", answer));
                Answer();
            }
        }

        /// <summary>Calls a page function: there is no page, so nothing runs.</summary>
        public void CallFunction(string name, params JSONNode[] arguments)
        {
        }

        /// <summary>Sends a key press to the page (ignored: no page).</summary>
        public void PressKey(KeyCode key, KeyAction action = KeyAction.PressAndRelease)
        {
        }

        // Called by the engine when the component is made.
        private void Awake()
        {
            Action<Browser> h = onAnyBrowserCreated;
            if (h != null)
            {
                h(this);
            }
        }

        // Called by the engine each frame: takes what the page side did since.
        private void Update()
        {
            string folder = Environment.GetEnvironmentVariable("HOTFIX_BROWSER_PAGE");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder) || !IsLoaded)
            {
                return;
            }
            string[] files = Directory.GetFiles(folder, "*.json");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                JObject action;
                try
                {
                    action = JObject.Parse(File.ReadAllText(file));
                }
                catch (IOException)
                {
                    return;
                }
                string page = (string)action["page"];
                if (string.IsNullOrEmpty(page) || url.IndexOf(page, StringComparison.Ordinal) < 0)
                {
                    continue;
                }
                File.Delete(file);
                if (action["answers"] is JObject said)
                {
                    foreach (JProperty pair in said.Properties())
                    {
                        answers[pair.Name] = pair.Value.Type == JTokenType.String ? (string)pair.Value : pair.Value.ToString(Newtonsoft.Json.Formatting.None);
                    }
                    Answer();
                }
                JSCallback function;
                string call = (string)action["call"];
                if (call != null && functions.TryGetValue(call, out function))
                {
                    function(new JSONNode(action["args"]));
                }
                else if (call != null)
                {
                    Debug.LogWarning("[Browser] " + url + " calls " + call + ", which the app has not registered");
                }
            }
        }

        // Hands each script asked so far the page side's answer to it, if it has one.
        private void Answer()
        {
            for (int i = 0; i < asked.Count; i++)
            {
                string script = asked[i].Key;
                int bracket = script.IndexOf('(');
                string result;
                if (answers.TryGetValue(script, out result) || bracket > 0 && answers.TryGetValue(script.Substring(0, bracket), out result))
                {
                    Action<string> answer = asked[i].Value;
                    asked.RemoveAt(i--);
                    answer(result);
                }
            }
        }

        // Called by the engine when the component is destroyed.
        private void OnDestroy()
        {
            Action<Browser> h = onAnyBrowserDestroyed;
            if (h != null)
            {
                h(this);
            }
        }
    }
}

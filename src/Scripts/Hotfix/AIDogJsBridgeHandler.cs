/*
 * Connects an embedded web page to the AI dog character through AIDogProxy.Instance. Each function
 * the page can call shows the dog panel, starts an animation, then starts a recognition, speech,
 * chat or show task on the proxy. When that task calls back, the page gets a matching "...End"
 * JavaScript call carrying the outcome. InitBrowserAI registers handlers on an EmbeddedBrowser and
 * replies with EvaluateJavaScript; OnBrowserMessageReceivedAi matches a path string and replies
 * through the CallJsCode delegate, which other code must assign first. Every handler goes through
 * ShowDog and so shares the static hasShownPopup flag, and the browser show handlers also share
 * the showIndex counter.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using ZenFulcrum.EmbeddedBrowser;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Holds only static state and methods. The flags and counter below are shared by every browser
    /// registered through InitBrowserAI and by the message path.
    /// </summary>
    public class AIDogJsBridgeHandler
    {
        /// <summary>
        /// True after this class opens the running panel and false after it hides it. Repeated show
        /// requests therefore don't reopen a panel that is already up. The panel can be closed by
        /// other code, so ShowDog also checks PopupDogRunningMediator.IsVisible rather than
        /// trusting this flag alone.
        /// </summary>
        static bool hasShownPopup = false;
        
        /// <summary>
        /// Reply channel for OnBrowserMessageReceivedAi. It receives the JavaScript function name,
        /// one string argument and a flag whose meaning belongs to the code that assigns it. Only
        /// the FaceRecognition success reply uses ?.; every other reply invokes it directly, so it
        /// must be set before any proxy callback fires.
        /// </summary>
        public static System.Action<string, string, bool> CallJsCode;
        
        /// <summary>
        /// Sets the proxy's animation key from the board name before applying the visibility rules
        /// of the private overload. The key is updated even when show is false.
        /// </summary>
        public static void ShowDog(bool show, string boardName)
        {
            // Called first so the key is already set when the running panel is opened or hidden.
            AIDogProxy.Instance.SetAnimKey(boardName);
            ShowDog(show);
        }

        /// <summary>
        /// Keeps the running panel and hasShownPopup in step. For example, show=true with the flag
        /// false opens the panel and sets the flag. show=true with the flag true but the mediator
        /// hidden reopens it. show=true with the flag true and the panel visible does nothing.
        /// show=false always attempts to hide and clears the flag.
        /// </summary>
        static private void ShowDog(bool show)
        {
            Debug.LogFormat("chenmo--- show dog with {0} when {1}", show, hasShownPopup);
            if (show)
            {
                // First show since start-up or since the last hide, so the panel is opened and the
                // fact is recorded.
                if (hasShownPopup == false)
                {
                    // 显示气泡
                    AIDogProxy.Instance.ShowRunningPanel(true);
                    hasShownPopup = true;
                }
                else if (PopupDogRunningMediator.IsVisible == false)
                {
                    // The flag says the panel was opened but the mediator reports it hidden,
                    // meaning something else closed it. It is reopened so the flag matches what is
                    // on screen again.
                    Debug.LogFormat("chenmo--- has shown popup but real visible is false");
                    AIDogProxy.Instance.ShowRunningPanel(true);
                    hasShownPopup = true;
                }
            }

            // Hiding runs whatever the flag says. The proxy call is wrapped so that an exception
            // is only logged and the handler that asked to hide does not fail.
            if (show == false)
            {
                try
                {
                    AIDogProxy.Instance.ShowRunningPanel(false);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                // Cleared after the try block, so even when hiding threw, the next ShowDog(true)
                // takes the first branch and opens the panel again.
                hasShownPopup = false;
            }
        }

        /// <summary>
        /// Incremented by each browser show handler before its animation starts. Each handler
        /// captures its own value, so its completion callback can tell whether another show began
        /// while its animation was still running.
        /// </summary>
        static long showIndex = 0;
        /// <summary>
        /// Registers the page-callable functions on this browser. Each handler turns its argument
        /// node into JSON text with AsJSON and parses it with LitJson into a JsonData array. Index
        /// 0 holds a timeout in seconds, a text or an animation key; index 1 holds a list or a
        /// tone. Replies are built as script strings and passed to EvaluateJavaScript with an empty
        /// result callback. The browser?. guards every reply against a null captured browser.
        /// </summary>
        public static void InitBrowserAI(EmbeddedBrowser browser)
        {
            // Face check with a single pass or fail reply. It uses the animation key shared by
            // every face handler and waits for EnableFaceRecognition to call back.
            browser.RegisterFunction("window.FaceRecognition", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
               Debug.LogFormat("chenmo--- call window.FaceRecognition with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                Debug.LogFormat("chenmo--- call window.FaceRecognition with asjson {0}, timeout {1}", jsonNodeAsJson, jsonDataAsJson[0]);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("人脸识别", (i) =>
                {
                });
                // Milliseconds used when the first argument is JSON null; it is passed as is, not
                // multiplied. Example: argument 5 prints as "5", parses to 5 and becomes 5000. A
                // value that does not parse, such as 2.5, makes TryParse write 0, and 0 is passed
                // on without the default.
                int seconds = 10000;
                if (jsonDataAsJson[0] != null)
                {
                    if (int.TryParse(jsonDataAsJson[0].ToString(), out seconds))
                    {
                        seconds *= 1000;
                    }
                }
                // A result code of 0 is reported to the page as the string True, and any other
                // code as False. The result string s is not used by this handler.
                AIDogProxy.Instance.EnableFaceRecognition(seconds, (i, s) =>
                {
                    if (i == 0)
                    {
                        browser?.EvaluateJavaScript("FaceRecognitionEnd(\"True\")", (data) => {}, false);
                    }
                    else
                    {
                        browser?.EvaluateJavaScript("FaceRecognitionEnd(\"False\")", (data) => {}, false);
                    }
                });
            });
            // Same flow and reply as FaceRecognition, but the timeout comes from LitJson's
            // explicit int cast on argument 0 with no default or parse. The page must therefore
            // pass an integer there. Example: 8 becomes 8000 ms.
            browser.RegisterFunction("window.FaceRecognitionAsync", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
               Debug.LogFormat("chenmo--- call window.FaceRecognitionAsync with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                Debug.LogFormat("chenmo--- call window.FaceRecognitionAsync with asjson {0}, timeout {1}", jsonNodeAsJson, jsonDataAsJson[0]);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("人脸识别", (i) =>
                {
                });
                AIDogProxy.Instance.EnableFaceRecognition((int)jsonDataAsJson[0] * 1000, (i, s) =>
                {
                    if (i == 0)
                    {
                        browser?.EvaluateJavaScript("FaceRecognitionEnd(\"True\")", (data) => {}, false);
                    }
                    else
                    {
                        browser?.EvaluateJavaScript("FaceRecognitionEnd(\"False\")", (data) => {}, false);
                    }
                });
            });
            // Expression check against a caller-supplied list. Argument 1 is turned into a string
            // and parsed again, so the page must pass it as a string holding a JSON array.
            // Example: '["a","b"]' yields the list a, b. The timeout follows the same
            // default-and-parse rule as FaceRecognition.
            browser.RegisterFunction("window.FacialExpression", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                var list = JsonMapper.ToObject(jsonDataAsJson[1].ToString());
                Debug.LogFormat("chenmo--- call window.FacialExpression with asjson {0}, timeout {1}, list {2}", jsonNodeAsJson, jsonDataAsJson[0], list.IsArray);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("人脸识别", (i) =>
                {
                });
                // Each element's string form is copied; for LitJson string values that is the bare
                // text without quotes. An empty array gives an empty list, which is still handed
                // to the proxy.
                List<string> listStr = new List<string>();
                for (int i = 0; i < list.Count; i++)
                {
                    listStr.Add(list[i].ToString());
                }

                int seconds = 10000;
                if (jsonDataAsJson[0] != null)
                {
                    if (int.TryParse(jsonDataAsJson[0].ToString(), out seconds))
                    {
                        seconds *= 1000;
                    }
                }
                // On code 0 the proxy's result string s is quoted into the reply. On any other
                // code the numeric code is sent instead, so the page tells success from failure by
                // the content of the single argument.
                AIDogProxy.Instance.EnableExpressionRecognition(seconds, listStr, (i, s) =>
                {
                    if (i == 0)
                    {
                        browser?.EvaluateJavaScript("FacialExpressionEnd(\"" + s + "\")", (data) => {}, false);
                    }
                    else
                    {
                        browser?.EvaluateJavaScript("FacialExpressionEnd(\"" + i.ToString() + "\")", (data) => {}, false);
                    }
                });
            });
            // Same list handling and reply as FacialExpression, with the timeout taken from
            // LitJson's int cast and multiplied by 1000, so argument 0 must be an integer.
            browser.RegisterFunction("window.FacialExpressionAsync", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                Debug.LogFormat("chenmo--- call window.FacialExpressionAsync with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                var list = JsonMapper.ToObject(jsonDataAsJson[1].ToString());
                Debug.LogFormat("chenmo--- call window.FacialExpressionAsync with asjson {0}, timeout {1}, list {2}", jsonNodeAsJson, jsonDataAsJson[0], list.IsArray);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("人脸识别", (i) =>
                {
                });
                List<string> listStr = new List<string>();
                for (int i = 0; i < list.Count; i++)
                {
                    listStr.Add(list[i].ToString());
                }
                
                AIDogProxy.Instance.EnableExpressionRecognition((int)jsonDataAsJson[0] * 1000, listStr, (i, s) =>
                {
                    if (i == 0)
                    {
                        browser?.EvaluateJavaScript("FacialExpressionEnd(\"" + s + "\")", (data) => {}, false);
                    }
                    else
                    {
                        browser?.EvaluateJavaScript("FacialExpressionEnd(\"" + i.ToString() + "\")", (data) => {}, false);
                    }
                });
            });
            // Runs the same EnableExpressionRecognition call, animation key and default-and-parse
            // timeout as FacialExpression. Only the reply function name, FacialActionEnd, differs.
            browser.RegisterFunction("window.FacialAction", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                Debug.LogFormat("chenmo--- call window.FacialAction with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                var list = JsonMapper.ToObject(jsonDataAsJson[1].ToString());
                Debug.LogFormat("chenmo--- call window.FacialAction with asjson {0}, timeout {1}, list {2}", jsonNodeAsJson, jsonDataAsJson[0], list.IsArray);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("人脸识别", (i) =>
                {
                });
                List<string> listStr = new List<string>();
                for (int i = 0; i < list.Count; i++)
                {
                    listStr.Add(list[i].ToString());
                }
                
                int seconds = 10000;
                if (jsonDataAsJson[0] != null)
                {
                    if (int.TryParse(jsonDataAsJson[0].ToString(), out seconds))
                    {
                        seconds *= 1000;
                    }
                }
                AIDogProxy.Instance.EnableExpressionRecognition(seconds, listStr, (i, s) =>
                {
                    if (i == 0)
                    {
                        browser?.EvaluateJavaScript("FacialActionEnd(\"" + s + "\")", (data) => {}, false);
                    }
                    else
                    {
                        browser?.EvaluateJavaScript("FacialActionEnd(\"" + i.ToString() + "\")", (data) => {}, false);
                    }
                });
            });
            // FacialAction with the integer-cast timeout of the other Async variants. The reply
            // still goes to FacialActionEnd.
            browser.RegisterFunction("window.FacialActionAsync", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                Debug.LogFormat("chenmo--- call window.FacialActionAsync with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                var list = JsonMapper.ToObject(jsonDataAsJson[1].ToString());
                Debug.LogFormat("chenmo--- call window.FacialActionAsync with asjson {0}, timeout {1}, list {2}", jsonNodeAsJson, jsonDataAsJson[0], list.IsArray);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("人脸识别", (i) =>
                {
                });
                List<string> listStr = new List<string>();
                for (int i = 0; i < list.Count; i++)
                {
                    listStr.Add(list[i].ToString());
                }
                
                AIDogProxy.Instance.EnableExpressionRecognition((int)jsonDataAsJson[0] * 1000, listStr, (i, s) =>
                {
                    if (i == 0)
                    {
                        browser?.EvaluateJavaScript("FacialActionEnd(\"" + s + "\")", (data) => {}, false);
                    }
                    else
                    {
                        browser?.EvaluateJavaScript("FacialActionEnd(\"" + i.ToString() + "\")", (data) => {}, false);
                    }
                });
            });
            // Gesture check against a caller-supplied list. It uses its own animation key and
            // EnableGestureRecognition. Argument 1 must be a string holding a JSON array, and the
            // timeout follows the default-and-parse rule.
            browser.RegisterFunction("window.Gesture", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                Debug.LogFormat("chenmo--- call window.Gesture with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                var list = JsonMapper.ToObject(jsonDataAsJson[1].ToString());
                Debug.LogFormat("chenmo--- call window.Gesture with asjson {0}, timeout {1}, list {2}", jsonNodeAsJson, jsonDataAsJson[0], list.IsArray);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("手势识别", (i) =>
                {
                });
                List<string> listStr = new List<string>();
                for (int i = 0; i < list.Count; i++)
                {
                    listStr.Add(list[i].ToString());
                }
                
                int seconds = 10000;
                if (jsonDataAsJson[0] != null)
                {
                    if (int.TryParse(jsonDataAsJson[0].ToString(), out seconds))
                    {
                        seconds *= 1000;
                    }
                }
                AIDogProxy.Instance.EnableGestureRecognition(seconds, listStr, (i, s) =>
                {
                    // This is the only browser recognition callback that logs the raw code and
                    // result before replying.
                    Debug.LogFormat("chenmo--- call window.Gesture end code {0}, res {1}", i, s);
                    if (i == 0)
                    {
                        browser?.EvaluateJavaScript("GestureEnd(\"" + s + "\")", (data) => {}, false);
                    }
                    else
                    {
                        browser?.EvaluateJavaScript("GestureEnd(\"" + i.ToString() + "\")", (data) => {}, false);
                    }
                });
            });
            // Registered as GestureSync. It works like Gesture except that the timeout comes from
            // the integer cast with no default, and it replies through the same GestureEnd
            // function.
            browser.RegisterFunction("window.GestureSync", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                Debug.LogFormat("chenmo--- call window.GestureSync with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                var list = JsonMapper.ToObject(jsonDataAsJson[1].ToString());
                Debug.LogFormat("chenmo--- call window.GestureSync with asjson {0}, timeout {1}, list {2}", jsonNodeAsJson, jsonDataAsJson[0], list.IsArray);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("手势识别", (i) =>
                {
                });
                List<string> listStr = new List<string>();
                for (int i = 0; i < list.Count; i++)
                {
                    listStr.Add(list[i].ToString());
                }
                
                AIDogProxy.Instance.EnableGestureRecognition((int)jsonDataAsJson[0] * 1000, listStr, (i, s) =>
                {
                    if (i == 0)
                    {
                        browser?.EvaluateJavaScript("GestureEnd(\"" + s + "\")", (data) => {}, false);
                    }
                    else
                    {
                        browser?.EvaluateJavaScript("GestureEnd(\"" + i.ToString() + "\")", (data) => {}, false);
                    }
                });
            });
            // Voice keyword check. The keyword list comes from argument 1 as a string holding a
            // JSON array. It uses the listening animation key and EnableVoiceKeywordsRecognition.
            // Code 0 returns the proxy's result string, and any other code returns the code.
            browser.RegisterFunction("window.AudioKeywordDetection", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                Debug.LogFormat("chenmo--- call window.AudioKeywordDetection with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                var list = JsonMapper.ToObject(jsonDataAsJson[1].ToString());
                Debug.LogFormat("chenmo--- call window.AudioKeywordDetection with asjson {0}, timeout {1}, list {2}", jsonNodeAsJson, jsonDataAsJson[0], list.IsArray);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("听状态", (i) =>
                {
                });
                List<string> listStr = new List<string>();
                for (int i = 0; i < list.Count; i++)
                {
                    listStr.Add(list[i].ToString());
                }
                
                int seconds = 10000;
                if (jsonDataAsJson[0] != null)
                {
                    if (int.TryParse(jsonDataAsJson[0].ToString(), out seconds))
                    {
                        seconds *= 1000;
                    }
                }
                AIDogProxy.Instance.EnableVoiceKeywordsRecognition(seconds, listStr, (i, s) =>
                {
                    if (i == 0)
                    {
                        browser?.EvaluateJavaScript("AudioKeywordDetectionEnd(\"" + s + "\")", (data) => {}, false);
                    }
                    else
                    {
                        browser?.EvaluateJavaScript("AudioKeywordDetectionEnd(\"" + i.ToString() + "\")", (data) => {}, false);
                    }
                });
            });
            // Unlike the other Async variants, this one keeps the default-and-parse timeout, so
            // its behaviour matches AudioKeywordDetection exactly, including the shared reply
            // name.
            browser.RegisterFunction("window.AudioKeywordDetectionAsync", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                Debug.LogFormat("chenmo--- call window.AudioKeywordDetectionAsync with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                var list = JsonMapper.ToObject(jsonDataAsJson[1].ToString());
                Debug.LogFormat("chenmo--- call window.AudioKeywordDetectionAsync with asjson {0}, timeout {1}, list {2}", jsonNodeAsJson, jsonDataAsJson[0], list.IsArray);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("听状态", (i) =>
                {
                });
                List<string> listStr = new List<string>();
                for (int i = 0; i < list.Count; i++)
                {
                    listStr.Add(list[i].ToString());
                }
                
                int seconds = 10000;
                if (jsonDataAsJson[0] != null)
                {
                    if (int.TryParse(jsonDataAsJson[0].ToString(), out seconds))
                    {
                        seconds *= 1000;
                    }
                }
                AIDogProxy.Instance.EnableVoiceKeywordsRecognition(seconds, listStr, (i, s) =>
                {
                    if (i == 0)
                    {
                        browser?.EvaluateJavaScript("AudioKeywordDetectionEnd(\"" + s + "\")", (data) => {}, false);
                    }
                    else
                    {
                        browser?.EvaluateJavaScript("AudioKeywordDetectionEnd(\"" + i.ToString() + "\")", (data) => {}, false);
                    }
                });
            });
            // Speaks a text. Argument 0 is the text and argument 1 the tone, but StartTTSPCM takes
            // the tone first, hence the swapped indexes. The page always gets True when playback
            // calls back; the proxy's code and message are ignored.
            browser.RegisterFunction("window.TextToAudio", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                Debug.LogFormat("chenmo--- call window.TextToAudio with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                Debug.LogFormat("chenmo--- call window.TextToAudio with asjson {0}, text {1} with tone {2}", jsonNodeAsJson, jsonDataAsJson[0], jsonDataAsJson[1]);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("说状态", (i) =>
                {
                });
                // Both values go through ToString, so a JSON null in either slot would not reach
                // the proxy as a real null.
                AIDogProxy.Instance.StartTTSPCM(jsonDataAsJson[1].ToString(), jsonDataAsJson[0].ToString(), (code, msg) => {
                    Debug.LogFormat("chenmo--- call window.TextToAudioAsync with play end");
                    browser?.EvaluateJavaScript("TextToAudioEnd(\"True\")", (data) => {}, false);
                });
            });
            // Identical to TextToAudio, including the argument order swap and the reply, which
            // also goes to TextToAudioEnd.
            browser.RegisterFunction("window.TextToAudioAsync", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                Debug.LogFormat("chenmo--- call window.TextToAudioAsync with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                Debug.LogFormat("chenmo--- call window.TextToAudioAsync with asjson {0}, text {1} with tone {2}", jsonNodeAsJson, jsonDataAsJson[0], jsonDataAsJson[1]);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("说状态", (i) =>
                {
                });
                AIDogProxy.Instance.StartTTSPCM(jsonDataAsJson[1].ToString(), jsonDataAsJson[0].ToString(), (code, msg) => {
                    Debug.LogFormat("chenmo--- call window.TextToAudioAsync with play end");
                    browser?.EvaluateJavaScript("TextToAudioEnd(\"True\")", (data) => {}, false);
                });
            });
            // Starts an AI chat. The arguments are ignored and no animation is started here. The
            // page gets True whenever the proxy's chat callback runs, whatever the code and string
            // it reports.
            browser.RegisterFunction("window.StartAiChat", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                Debug.LogFormat("chenmo--- call window.StartAiChat");
                ShowDog(true);
                AIDogProxy.Instance.StartAIChat((i, s) =>
                {
                    browser?.EvaluateJavaScript("StartAiChatEnd(\"True\")", (data) => {}, false);
                });
            });
            // Plays the animation named by argument 0 and tells the page when it ends. Example:
            // two calls in a row take indexes 1 and 2. When the first animation finishes,
            // showIndex is 2, which differs from the captured 1, so an error is logged.
            // WalnutDogShowEnd is still sent for both calls.
            browser.RegisterFunction("window.WalnutDogShow", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                showIndex++;
                // The value is captured before any work so the callback compares against the index
                // this call took, not a later one.
                var currentIndex = showIndex;
                ShowDog(true);
                Debug.LogFormat("chenmo--- call window.Showdog with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                Debug.LogFormat("chenmo--- {2} call window.Show with asjson {0}, show {1}", jsonNodeAsJson, jsonDataAsJson[0], currentIndex);
                // The key comes from the page unchanged. Any text becomes the proxy's animation
                // key.
                AIDogProxy.Instance.ShowAnim(jsonDataAsJson[0].ToString(), (i) =>
            {
                    Debug.LogFormat("chenmo--- {1} call window.Show {2} callback but index change to {0}", showIndex, currentIndex, jsonDataAsJson[0]);
                    // The check only logs; it never suppresses the reply. A page that overlaps
                    // show calls still receives one end call per request.
                    if (showIndex != currentIndex)
                    {
                        Debug.LogErrorFormat("chenmo--- index is changed");
                    }
                    browser?.EvaluateJavaScript("WalnutDogShowEnd(\"True\")", (data) => {}, false);
                });
            });
            // Same as WalnutDogShow, sharing both the showIndex counter and the WalnutDogShowEnd
            // reply name. The page cannot tell which of the two functions finished.
            browser.RegisterFunction("window.WalnutDogShowAsync", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                showIndex++;
                var currentIndex = showIndex;
                ShowDog(true);
                Debug.LogFormat("chenmo--- call window.ShowdogAsync with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                Debug.LogFormat("chenmo--- {2} call window.ShowAsync with asjson {0}, show {1}", jsonNodeAsJson, jsonDataAsJson[0], currentIndex);
                AIDogProxy.Instance.ShowAnim(jsonDataAsJson[0].ToString(), (i) =>
                {
                    Debug.LogFormat("chenmo--- {1} call window.ShowAsync {2} callback but index change to {0}", showIndex, currentIndex, jsonDataAsJson[0]);
                    if (showIndex != currentIndex)
                    {
                        Debug.LogErrorFormat("chenmo--- index is changed");
                    }
                    browser?.EvaluateJavaScript("WalnutDogShowEnd(\"True\")", (data) => {}, false);
                });
            });
            // Same counting and logging as the dog show handlers. It also increments the shared
            // showIndex, so a call here makes a still-running dog show callback log the index
            // error. Its reply goes to WalnutXiaoHeShowEnd.
            browser.RegisterFunction("window.WalnutXiaoHeShow", (ZenFulcrum.EmbeddedBrowser.JSONNode args) => {
                showIndex++;
                var currentIndex = showIndex;
                ShowDog(true);
                Debug.LogFormat("chenmo--- call window.Show with {0}", args.ToJsonString());
                var jsonNodeAsJson = args.AsJSON;
                var jsonDataAsJson = JsonMapper.ToObject(jsonNodeAsJson);
                Debug.LogFormat("chenmo--- {2} call window.Show with asjson {0}, show {1}", jsonNodeAsJson, jsonDataAsJson[0], currentIndex);
                AIDogProxy.Instance.ShowAnim(jsonDataAsJson[0].ToString(), (i) =>
                {
                    Debug.LogFormat("chenmo--- {1} call window.Show {2} callback but index change to {0}", showIndex, currentIndex, jsonDataAsJson[0]);
                    if (showIndex != currentIndex)
                    {
                        Debug.LogErrorFormat("chenmo--- index is changed");
                    }
                    browser?.EvaluateJavaScript("WalnutXiaoHeShowEnd(\"True\")", (data) => {}, false);
                });
            });
        }

        /// <summary>
        /// Message-based counterpart of the browser handlers. The path is compared against each
        /// name in its own if block, and because the names all differ, at most one block runs.
        /// Arguments arrive as strings under the keys param1 and param2. A missing key makes the
        /// dictionary indexer throw KeyNotFoundException before any proxy call. Replies go through
        /// CallJsCode with the function name and a single value, so CallJsCode must be assigned
        /// first.
        /// </summary>
        static void OnBrowserMessageReceivedAi(string path, Dictionary<string, string> args)
        {
            if (path == "window.FaceRecognition")
            {
                // Convert.ToInt32 on a string has no default here. "5" becomes 5 and then 5000 ms,
                // a null string gives 0, and non-numeric text throws FormatException.
                int seconds = Convert.ToInt32(args["param1"]);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("人脸识别", (i) =>
                {
                });
                AIDogProxy.Instance.EnableFaceRecognition(seconds * 1000, (i, s) =>
                {
                    if (i == 0)
                    {
                        // This is the one reply that tolerates an unassigned CallJsCode; the
                        // failure branch below invokes it directly.
                        CallJsCode?.Invoke("FaceRecognitionEnd", "True", true);
                    }
                    else
                    {
                        CallJsCode("FaceRecognitionEnd", "False", true);
                    }
                });
            }
    
            // Same as FaceRecognition on this path. Here both variants parse param1 the same way.
            if (path == "window.FaceRecognitionAsync")
            {
                int seconds = Convert.ToInt32(args["param1"]);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("人脸识别", (i) =>
                {
                });
                AIDogProxy.Instance.EnableFaceRecognition(seconds * 1000, (i, s) =>
                {
                    if (i == 0)
                    {
                        CallJsCode("FaceRecognitionEnd", "True", true);
                    }
                    else
                    {
                        CallJsCode("FaceRecognitionEnd", "False", true);
                    }
                });
            }

            // param2 must be a JSON array of strings and is deserialized straight into
            // List<string>. Example: '["a","b"]' gives a, b. Unlike the browser path, there is no
            // second parse of a stringified value.
            if (path == "window.FacialExpression")
            {
                int seconds = Convert.ToInt32(args["param1"]);
                string listStr = args["param2"];
                List<string> resList = JsonMapper.ToObject<List<string>>(listStr);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("人脸识别", (i) =>
                {
                });
                // On code 0 the proxy's result string is sent; otherwise the numeric code is sent
                // as text, matching the browser handler's convention.
                AIDogProxy.Instance.EnableExpressionRecognition(seconds * 1000, resList, (i, s) =>
                {
                    if (i == 0)
                    {
                        CallJsCode("FacialExpressionEnd", s, true);
                    }
                    else
                    {
                        CallJsCode("FacialExpressionEnd", i.ToString(), true);
                    }
                });
            }

            // Identical to FacialExpression on this path, including the reply name.
            if (path == "window.FacialExpressionAsync")
            {
                int seconds = Convert.ToInt32(args["param1"]);
                string listStr = args["param2"];
                List<string> resList = JsonMapper.ToObject<List<string>>(listStr);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("人脸识别", (i) =>
                {
                });
                AIDogProxy.Instance.EnableExpressionRecognition(seconds * 1000, resList, (i, s) =>
                {
                    if (i == 0)
                    {
                        CallJsCode("FacialExpressionEnd", s, true);
                    }
                    else
                    {
                        CallJsCode("FacialExpressionEnd", i.ToString(), true);
                    }
                });
            }

            // Uses the expression recognizer and face animation key like FacialExpression. Only
            // the reply name, FacialActionEnd, differs.
            if (path == "window.FacialAction")
            {
                int seconds = Convert.ToInt32(args["param1"]);
                string listStr = args["param2"];
                List<string> resList = JsonMapper.ToObject<List<string>>(listStr);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("人脸识别", (i) =>
                {
                });
                AIDogProxy.Instance.EnableExpressionRecognition(seconds * 1000, resList, (i, s) =>
                {
                    if (i == 0)
                    {
                        CallJsCode("FacialActionEnd", s, true);
                    }
                    else
                    {
                        CallJsCode("FacialActionEnd", i.ToString(), true);
                    }
                });
            }

            // Identical to FacialAction on this path.
            if (path == "window.FacialActionAsync")
            {
                int seconds = Convert.ToInt32(args["param1"]);
                string listStr = args["param2"];
                List<string> resList = JsonMapper.ToObject<List<string>>(listStr);
                
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("人脸识别", (i) =>
                {
                });
                AIDogProxy.Instance.EnableExpressionRecognition(seconds * 1000, resList, (i, s) =>
                {
                    if (i == 0)
                    {
                        CallJsCode("FacialActionEnd", s, true);
                    }
                    else
                    {
                        CallJsCode("FacialActionEnd", i.ToString(), true);
                    }
                });
            }

            // Gesture check with the gesture animation key and EnableGestureRecognition. The list
            // and timeout parsing is the same as the facial handlers on this path.
            if (path == "window.Gesture")
            {
                int seconds = Convert.ToInt32(args["param1"]);
                string listStr = args["param2"];
                List<string> resList = JsonMapper.ToObject<List<string>>(listStr);
                
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("手势识别", (i) =>
                {
                });
                AIDogProxy.Instance.EnableGestureRecognition(seconds * 1000, resList, (i, s) =>
                {
                    if (i == 0)
                    {
                        CallJsCode("GestureEnd", s, true);
                    }
                    else
                    {
                        CallJsCode("GestureEnd", i.ToString(), true);
                    }
                });
            }

            // Identical to Gesture here, replying through GestureEnd as well.
            if (path == "window.GestureSync")
            {
                int seconds = Convert.ToInt32(args["param1"]);
                string listStr = args["param2"];
                List<string> resList = JsonMapper.ToObject<List<string>>(listStr);
                
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("手势识别", (i) =>
                {
                });
                AIDogProxy.Instance.EnableGestureRecognition(seconds * 1000, resList, (i, s) =>
                {
                    if (i == 0)
                    {
                        CallJsCode("GestureEnd", s, true);
                    }
                    else
                    {
                        CallJsCode("GestureEnd", i.ToString(), true);
                    }
                });
            }

            // Keyword check with the listening animation key. param2 carries the keyword list as a
            // JSON array of strings.
            if (path == "window.AudioKeywordDetection")
            {
                int seconds = Convert.ToInt32(args["param1"]);
                string listStr = args["param2"];
                List<string> resList = JsonMapper.ToObject<List<string>>(listStr);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("听状态", (i) =>
                {
                });
                AIDogProxy.Instance.EnableVoiceKeywordsRecognition(seconds * 1000, resList, (i, s) =>
                {
                    if (i == 0)
                    {
                        CallJsCode("AudioKeywordDetectionEnd", s, true);
                    }
                    else
                    {
                        CallJsCode("AudioKeywordDetectionEnd", i.ToString(), true);
                    }
                });
            }
            
            // Identical to AudioKeywordDetection on this path.
            if (path == "window.AudioKeywordDetectionAsync")
            {
                int seconds = Convert.ToInt32(args["param1"]);
                string listStr = args["param2"];
                List<string> resList = JsonMapper.ToObject<List<string>>(listStr);
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("听状态", (i) =>
                {
                });
                AIDogProxy.Instance.EnableVoiceKeywordsRecognition(seconds * 1000, resList, (i, s) =>
                {
                    if (i == 0)
                    {
                        CallJsCode("AudioKeywordDetectionEnd", s, true);
                    }
                    else
                    {
                        CallJsCode("AudioKeywordDetectionEnd", i.ToString(), true);
                    }
                });
            }

            // param1 is the text and param2 the tone. They are passed tone first to match
            // StartTTSPCM, and the reply is always True.
            if (path == "window.TextToAudio")
            {
                string text = args["param1"];
                string tone = args["param2"];
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("说状态", (i) =>
                {
                });
                AIDogProxy.Instance.StartTTSPCM(tone, text, (code, msg) => {
                    CallJsCode("TextToAudioEnd", "True", true);
                });
            }
            
            // Identical to TextToAudio on this path.
            if (path == "window.TextToAudioAsync")
            {
                string text = args["param1"];
                string tone = args["param2"];
                ShowDog(true);
                AIDogProxy.Instance.ShowAnim("说状态", (i) =>
                {
                });
                AIDogProxy.Instance.StartTTSPCM(tone, text, (code, msg) => {
                    CallJsCode("TextToAudioEnd", "True", true);
                });
            }
            
            // As with the browser version, no arguments are read and no animation is started; the
            // reply is True on any chat callback.
            if (path == "window.StartAiChat")
            {
                ShowDog(true);
                AIDogProxy.Instance.StartAIChat((i, s) =>
                {
                    CallJsCode("StartAiChatEnd", "True", true);
                });
            }

            // Unlike the browser handler, this path keeps no showIndex, so overlapping shows are
            // not detected or logged. param1 is the animation key.
            if (path == "window.WalnutDogShow")
            {
                ShowDog(true);
                string type = args["param1"];
                AIDogProxy.Instance.ShowAnim(type, (i) =>
                {
                    CallJsCode("WalnutDogShowEnd", "True", true);
                });
            }

            // Same as WalnutDogShow here, sharing its reply name.
            if (path == "window.WalnutDogShowAsync")
            {
                ShowDog(true);
                string type = args["param1"];
                AIDogProxy.Instance.ShowAnim(type, (i) =>
                {
                    CallJsCode("WalnutDogShowEnd", "True", true);
                });
            }
            
            // Same flow as the dog show on this path, replying through WalnutXiaoHeShowEnd.
            if (path == "window.WalnutXiaoHeShow")
            {
                ShowDog(true);
                string type = args["param1"];
                AIDogProxy.Instance.ShowAnim(type, (i) =>
                {
                    CallJsCode("WalnutXiaoHeShowEnd", "True", true);
                });
            }
        }
    }
}

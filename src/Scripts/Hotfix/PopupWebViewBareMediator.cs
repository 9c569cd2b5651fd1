/*
 * Shows a web page full screen in a popup and relays its messages to PureMVC notifications and
 * rule events. OnRegister marks the popup visible, turns off stage H5 input and reads the url from
 * PopupWebViewBareArgs or JsonData. It then starts InitBrowserAsync without awaiting it. That
 * method creates the browser and registers the close and message callbacks. It waits up to 10
 * seconds for loading, then runs the ready callbacks, tells the page "U3dReady", fires h5.event
 * "begin" and starts the per-second h5.duration ticks. OnRemove reverses this: it stops the ticks,
 * restores input, fires "end" and drops the browser. Close awaits the optional onBeforeClose
 * before hiding.
 */
#region

using System;
using FairyGUI;
using Dravilix.Morton3D.Runtime;
using LitJson;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using ZenFulcrum.EmbeddedBrowser;

#endregion

namespace Scripts.Hotfix
{
    /// <summary>
    /// Arguments for opening the popup. Both fields are optional and default to null.
    /// </summary>
    public class PopupWebViewBareArgs
    {
        /// <summary>配置参数，含 url 字段</summary>
        public JsonData param;

        /// <summary>关闭弹窗前会 await 此异步方法，可用于在关闭前给用户做提示</summary>
        public Func<VeryFS.Utilities.Async.FSTask> onBeforeClose;

        public PopupWebViewBareArgs(JsonData param = null, Func<VeryFS.Utilities.Async.FSTask> onBeforeClose = null)
        {
            this.param = param;
            this.onBeforeClose = onBeforeClose;
        }
    }

    /// <summary>
    /// 全屏内嵌 H5 页面弹窗。
    /// 关闭时先 await onBeforeClose（若有），再关闭窗口。
    /// </summary>
    [View("PopupWebViewBare.Common")]
    public class PopupWebViewBareMediator : VeryMediator
    {
        public const string Mname = "PopupWebViewBareMediator";

        public override string MediatorName => Mname;

        /// <summary>
        /// 窗口是否可见。
        ///
        /// 由 OnRegister 置 true，OnRemove 置 false。
        /// </summary>
        public static bool IsVisible { get; private set; }

        /// <summary>
        /// 内嵌浏览器实例，由 InitBrowserAsync 创建。
        /// 所有与嵌入浏览器的通信均通过此实例进行。
        /// </summary>
        public EmbeddedBrowser Browser { get; private set; }

        /// <summary>
        /// 当前加载的 url。
        /// </summary>
        public string CurrentUrl { get; private set; }

        /// <summary>
        /// Browser 就绪回调，H5 加载完成后以 Browser 为参数调用，OnRemove 时清空。
        /// </summary>
        public Action<EmbeddedBrowser> OnBrowserReady;

        /// <summary>
        /// 一次性回调，通知调用方 H5 已加载完成，调用后即清空。
        /// </summary>
        public static Action<EmbeddedBrowser> OnNextBrowserReady;

        private PopupWindow _window;
        private GImage _webviewCom;
        /// <summary>
        /// Set to true once the page is ready and to false in OnRemove; its false value ends the
        /// TickH5DurationAsync loop.
        /// </summary>
        private bool _h5Running = false;
        private Func<VeryFS.Utilities.Async.FSTask> _onBeforeClose;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            _window = ViewComponent as PopupWindow;
            // Turns off FairyGUI's bring-to-front-on-click behaviour for this window.
            _window.bringToFontOnClick = false;
            GComponent root = ViewComponent.GetChildAt(0).asCom;
            _webviewCom = root.GetChild("webview").asImage;
            // 隐藏 bg 节点
            GObject bg = root.GetChild("bg");
            if (bg != null) bg.visible = false;
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            // Static, so it reports visibility for any instance of this mediator.
            IsVisible = true;
            base.OnRegister(args);
            AVGStage.Instance?.SetH5ElementsInputable(false);
            string url = string.Empty;
            float width = GRoot.inst.width;
            float height = GRoot.inst.height;
            if (args != null && args.Length > 0)
            {
                // _onBeforeClose is assigned only on this branch. An open with plain JsonData
                // keeps whatever value an earlier open left in this instance.
                if (args[0] is PopupWebViewBareArgs param)
                {
                    _onBeforeClose = param.onBeforeClose;
                    if (param.param != null)
                    {
                        url = param.param.ReadString("url");
                    }
                }
                else if (args[0] is JsonData _param)
                {
                    url = _param.ReadString("url");
                }
            }
            // The window always fills the GRoot size; no size is read from the arguments.
            _window.SetSize(width, height);

            // With an empty url the popup shows without a browser, and no ready callbacks or h5
            // events fire except "end" on removal.
            if (!string.IsNullOrEmpty(url))
                InitBrowserAsync(url);
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            IsVisible = false;
            _h5Running = false;
            AVGStage.Instance?.SetH5ElementsInputable(true);
            // "end" fires on every removal while RuleProxy is loaded, even if the page never
            // became ready.
            FireH5Event("end");
            OnBrowserReady = null;

            if (Browser != null)
            {
                Browser.Hide();
                // A null Browser ends the load wait in InitBrowserAsync, which then returns early.
                Browser = null;
            }

            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // A one-shot timer resets FMOD audio 0.15 seconds after removal on iPhone.
                Timers.inst.Add(0.15f, 1, _ => { AudioModule.ReSetFmodAudio(); });
            }

            base.OnRemove();
        }

        /// <summary>
        /// 关闭弹窗。
        /// 若有 onBeforeClose，先 await 再关闭。
        /// </summary>
        public async void Close()
        {
            HotLog.Info("[PopupWebViewBare] Close() called");
            if (_onBeforeClose != null)
            {
                HotLog.Info("[PopupWebViewBare] 等待 onBeforeClose 结束");
                // The window stays open until the awaited callback finishes.
                await _onBeforeClose();
            }
            _window.Hide();
        }

        /// <summary>
        /// 在后台延迟 delayMs 毫秒后自动调用 Close()。Editor 测试用途。
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask AutoCloseAfterDelayAsync(int delayMs)
        {
            // For example, a delay of 3000 closes the popup through Close about 3 seconds after
            // the call.
            await VeryFS.Utilities.Async.FSTask.Delay(delayMs);
            HotLog.Info($"[PopupWebViewBare] [TEST] 自动关闭 after {delayMs}ms");
            Close();
        }


        /// <summary>
        /// Not awaited by OnRegister; if the popup closes during the load wait, Browser becomes
        /// null and the method returns without further work.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask InitBrowserAsync(string url)
        {
            CurrentUrl = url;
            // The browser is created before the callbacks below are registered on it.
            Browser = EmbeddedBrowser.Create(url, _webviewCom, true);

            // 监听 H5 关闭请求（用户点 H5 内部关闭箭头），调用 Close
            Browser.RegisterFunction("window.CloseIframe", (args) =>
            {
                HotLog.Info("[PopupWebViewBare] window.CloseIframe triggered");
                Close();
            });

            // 监听 H5 发送的 SendMessageToU3d 事件
            Browser.RegisterFunction("window.SendMessageToU3d", (args) =>
            {
                // The page sends a JSON array [eventName, param]; param becomes an empty string
                // when only the name is sent.
                string messageInfo = args.AsJSON;
                JsonData jsonData = JsonMapper.ToObject(messageInfo);
                string eventName = jsonData[0].ToString();
                string param = jsonData.Count > 1 ? jsonData[1].ToString() : string.Empty;
                HotLog.Info($"[PopupWebViewBare] SendMessageToU3d event={eventName} param={param}");
                if(eventName == "SetParam")
                {
                    // SetParam is forwarded both as a notification and as the h5.param rule event.
                    Facade.SendNotification("EVT_GENE_SET_PARAM", param);
                    FireH5Param(param);
                }
                else if(eventName == "EVT_GENE_SCREENSHOT")
                {
                    Facade.SendNotification("EVT_GENE_SCREENSHOT", "message_from_h5");
                }
            });

            // 等待页面加载完，最多 10 秒
            int waited = 0;
            // Polls every 100 ms, so at most 100 iterations (10000 ms), and stops early if the
            // popup is removed.
            while (Browser != null && !Browser.IsLoaded && waited < 10000)
            {
                await VeryFS.Utilities.Async.FSTask.Delay(100);
                waited += 100;
            }

            // The popup was removed during the wait, so no callbacks or events follow.
            if (Browser == null) return;

            if (!Browser.IsLoaded)
            {
                HotLog.Warn($"[PopupWebViewBare] 加载超时，自动关闭 url={url}");
                Close();
                return;
            }

            HotLog.Info($"[PopupWebViewBareMediator] Browser 就绪 url={url}");
            OnBrowserReady?.Invoke(Browser);
            // The handler is copied and cleared before it runs, so a handler that sets
            // OnNextBrowserReady again is kept for the next load.
            Action<EmbeddedBrowser> oneShot = OnNextBrowserReady;
            OnNextBrowserReady = null;
            oneShot?.Invoke(Browser);

            // 通知 web 端 U3d 已就绪
            string eventName = "U3dReady";
            // The string becomes window.SendMessageToJs("U3dReady"); and tells the page that the
            // game side is ready.
            Browser.EvaluateJavaScript($@"window.SendMessageToJs(""{eventName}"");",
                (data) => { }, true);

            // Must be true before TickH5DurationAsync starts, or its loop exits at once.
            _h5Running = true;

            FireH5Event("begin");
            TickH5DurationAsync();
        }

        /// <summary>
        /// 将 H5 SetParam 的 msg 参数透传到规则：
        /// <code>
        /// h5.param = "wpm=88;accuracy=100;words=95" / "text:::..."
        /// </code>
        /// </summary>
        private void FireH5Param(string msg)
        {
            RuleProxy rule = Facade?.RetrieveProxy("RuleProxy") as RuleProxy;
            // Fires only when the rule node is activated and a rule wants h5.param.
            if (rule == null || !rule.IsNodeActivated) return;
            if (!rule.ShouldProduceVarIncludingFired("h5.param")) return;
            // Strips one pair of surrounding quotes, for example "\"wpm=88\"" (8 chars) becomes
            // "wpm=88". A lone quote character fails the length check and is left as it is.
            if (msg.Length >= 2 && msg[0] == '"' && msg[msg.Length - 1] == '"')
                msg = msg.Substring(1, msg.Length - 2);
            HotLog.Info($"[PopupWebViewBare] h5.param={msg}");
            EventManager.FireEvent("h5.param", msg);
        }

        private void FireH5Event(string value)
        {
            RuleProxy rule = Facade?.RetrieveProxy("RuleProxy") as RuleProxy;
            // Only requires the rule set to be loaded, unlike FireH5Param, which also requires an
            // activated node.
            if (rule == null || !rule.IsLoaded)
            {
                return;
            }

            EventManager.FireEvent("h5.event", value);
            HotLog.Info($"[PopupWebViewBare] h5.event={value}");
        }

        /// <summary>
        /// 每秒 tick：当 H5 进行中时，向规则池发送 h5.duration=累计秒数。
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask TickH5DurationAsync()
        {
            int count = 0;
            while (_h5Running)
            {
                // The first tick comes after one second, so count is 1 at 1 s and 2 at 2 s.
                await VeryFS.Utilities.Async.FSTask.Delay(1000);
                // Checked again because OnRemove may run during the delay.
                if (!_h5Running) break;
                count += 1;
                RuleProxy rule = Facade?.RetrieveProxy("RuleProxy") as RuleProxy;
                // A missing or unloaded RuleProxy at any tick ends the ticking for this page for
                // good.
                if (rule == null || !rule.IsLoaded) break;

                EventManager.FireEvent("h5.duration", count.ToString());
                HotLog.Debug($"[PopupWebViewBare] h5.duration={count}");
            }
        }
    }
}

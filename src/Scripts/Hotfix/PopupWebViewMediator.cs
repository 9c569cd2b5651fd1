/*
 * Runs a pop-up window that hosts an embedded web page. OnCreate caches the window and its child
 * widgets. OnRegister reads the title, size, style and flags from a JSON argument and starts
 * ShowWeb, which creates or reuses the browser, shows a waiting state on non-mobile platforms and
 * waits for the page to load. Close hides the window and the browser; OnRemove also detaches the
 * handlers and drops the browser. A script injected at browser creation routes the page's tracking
 * calls to OnGameTrack, which sends them to SensorsAnalytics.
 */
using LitJson;
using PureMVC.Interfaces;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using UnityEngine;
using UnityEngine.Profiling;
using FairyGUI;

namespace Scripts.Hotfix
{
    [View("PopupWebView.Common")]
    public class PopupWebViewMediator : VeryMediator
    {
        public static string Mname = "PopupWebViewMediator";
        /// <summary>
        /// ListNotificationInterests returns this array, and HandleNotification has a case for each
        /// of the three names.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            "ESCAPEKEYDOWN",
            "EVT_ENTER_LIVE_ROOM_VIEW",
            "EVT_LIVE_PopupLiveView"
        };

        public override string MediatorName { get { return Mname; } }

        public EmbeddedBrowser Browser { get { return mBrowser; } }
        Dictionary<UIPopup, bool> popupCaches = new Dictionary<UIPopup, bool>();
        private PopupWindow window;
        /// <summary>
        /// Index selected on the "title" controller. Style 2 uses the top-level back button, the
        /// network-status indicator and fetch-error handling; NativeBrowser_onFetchError sets index
        /// 3 on an error.
        /// </summary>
        private int uiStyle = 0;
        FairyGUI.GTextField mTitle;
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            window = ViewComponent as PopupWindow;
            window.bringToFontOnClick = false;
            window.onShowAnimation = (pop) =>
            {
            };

            var cpn = ViewComponent.GetChildAt(0).asCom;
            webviewCom = cpn.GetChild("webview").asImage;
            uiStyleCtrl = cpn.GetController("title");
            // Null when the view has no "netstate" child, so every use goes through ?. . Index 1
            // is set on register, close, load and fetch error; index 0 is set only while a style-2
            // page is loading.
            netCtrl = cpn.GetChild("netstate")?.asCom?.GetController("status");
        }

        FairyGUI.GImage webviewCom;
        EmbeddedBrowser mBrowser;
        FairyGUI.GObject btnBack;
        FairyGUI.Controller uiStyleCtrl;
        AppProxy mAppProxy;
        private float _chapterStartTime = TimeUtil.GetActiveTimeSecond();
        private bool ModifyModel = false;
        FairyGUI.Controller netCtrl;
        /// <summary>
        /// Hides the window and the browser, removes the browser from UIUtil.MobileBrowsers,
        /// broadcasts "CLOSEWEBVIEW" and clears any modal wait from ShowWaiting. mBrowser is kept,
        /// so a later ShowWeb reloads it with LoadURL; only OnRemove sets it to null.
        /// </summary>
        public void Close()
        {
            window.Hide();
            if (mBrowser != null)
            {
                mBrowser.Hide();
                UIUtil.MobileBrowsers.Remove(mBrowser);
            }
            Facade.SendNotificationImmediately("CLOSEWEBVIEW");
            UIModule.CloseModalWait();
            netCtrl?.SetSelectedIndex(1);
        }


        /// <summary>
        /// Path prefix of the title bar that holds the title text and back button. OnRegister
        /// resets it to "titleBar" and switches to "titleBar_1" whenever a second argument is
        /// passed.
        /// </summary>
        private string parentName = "titleBar";
        /// <summary>
        /// args[0] is optional JSON with url, title, width, height, uiStyle, ModifyModel and
        /// pauseEyeProtect. width and height default to the GRoot size. args[1] decides whether the
        /// back button shows. Fields are reset first because values from an earlier registration
        /// would otherwise carry over.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            // Unsubscribed in OnRemove, so each registration adds exactly one handler.
            UIPopup.OnPopupShow += HandlePopupShow;
            _chapterStartTime = TimeUtil.GetActiveTimeSecond();
            mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            string title = "";
            string url = "";
            JsonData json = null;
            var width = GRoot.inst.width;
            var height = GRoot.inst.height;
            uiStyle = 0;
            parentName = "titleBar";
            netCtrl?.SetSelectedIndex(1);
            if (args != null && args.Length > 0)
            {
                json = (JsonData)args[0];
                uiStyle = json.ReadInt("uiStyle");
                if (json.ContainsKey("url"))
                {
                    url = (string)json["url"];
                }
                if (json.ContainsKey("title"))
                {
                    title = (string)json["title"];
                }
                if (json.ContainsKey("width"))
                {
                    // JSON numbers arrive as double, int or long, so the cast follows the stored type.
                    width = json["width"].IsDouble ? (float)(double)json["width"] : json["width"].IsInt ? (float)(int)json["width"] : (float)(long)json["width"];
                }
                if (json.ContainsKey("height"))
                {
                    height = json["height"].IsDouble ? (float)(double)json["height"] : json["height"].IsInt ? (float)(int)json["height"] : (float)(long)json["height"];
                }
                ModifyModel = json.ReadBool("ModifyModel");
                if (json.ContainsKey("pauseEyeProtect"))
                {
                    bool pauseEyeProtect = (bool)json["pauseEyeProtect"];
                    if (pauseEyeProtect)
                    {
                        // The pause is keyed by this mediator; OnRemove removes it whether or not
                        // it was added.
                        EyeProtection.Instance.AddPauseContext(this);
                    }
                }
            }
            bool showCloseBtn = true;
            if (args != null && args.Length >= 2)
            {
                // On a failed parse, TryParse sets showCloseBtn to false. A string other than
                // "true" or "false" (in any letter case) therefore hides the back button.
                bool.TryParse(args[1].ToString(), out showCloseBtn);
                UnityEngine.Debug.Log("showCloseBtn==" + showCloseBtn);
                // Any second argument selects the alternate title bar, whatever its value.
                parentName = "titleBar_1";
            }
            var cpn = ViewComponent.GetChildAt(0).asCom;
            mTitle = cpn.GetChildByPath(parentName + ".title").asTextField;
            if (mTitle != null)
                mTitle.text = title;
            uiStyleCtrl.selectedIndex = uiStyle;
            // ShowWeb is not awaited, so the back button is wired while the page is still loading.
            ShowWeb(url, width, height);
            btnBack = cpn.GetChildByPath(parentName + ".btnNavBack");
            // Style 2 takes the back button from the component's top level instead of from the
            // title bar.
            if (uiStyle == 2)
            {
                btnBack = cpn.GetChild("btnNavBack").asButton;
            }
            btnBack.visible = showCloseBtn;

            btnBack.onClick.Set(() =>
            {
                Close();
            });

            // Stays on while the pop-up is registered; OnRemove sets it back to Auto.
            UnityEngine.Input.imeCompositionMode = IMECompositionMode.On;
        }

        private List<string> PopViewNames = new List<string>
        {
            "PopupOpenedLiveView.Universal",
            "PopupEyecareView.Common",
            "MsgBox.Common",
            "MsgBoxOkCancel.Common",
            "MsgBoxOkCancel_custom.Common",
            "MsgBoxStyle3.MultiWindowMain",
            "MsgBoxStyle4.MultiWindowMain",
            "MsgBoxStyle5.MultiWindowMain",
            "MsgBox.MultiWindowMain",
            "MsgBoxOkCancel.MultiWindowMain",
            "MsgBoxOkCancel_custom.MultiWindowMain",
            "MsgBoxOkCancel_sp.MultiWindowMain",
            "MsgBoxStyle4.Common"

        };

        /// <summary>
        /// pcBrowser is captured before mBrowser is cleared, so the fetch-error handler can still
        /// be detached afterwards. Setting the resolution to 0.75 on low-memory iPhones reverses
        /// the raise to 1 in ShowWeb.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            UIPopup.OnPopupShow -= HandlePopupShow;
            UnityEngine.Input.imeCompositionMode = IMECompositionMode.Auto;
            EyeProtection.Instance.RemovePauseContext(this);
            var pcBrowser = mBrowser as PCEmbeddedBrowser;
            if (mBrowser != null)
            {
                mBrowser.Hide();
                UIUtil.MobileBrowsers.Remove(mBrowser);
                mBrowser = null;
            }
            base.OnRemove();
            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)  Utils.SetResolution(0.75f);
            if (pcBrowser != null)
            {
                pcBrowser.NativeBrowser.onFetchError -= NativeBrowser_onFetchError;
            }

        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "ESCAPEKEYDOWN":
                    // Escape does nothing until the page reports it has loaded. After that, any
                    // open message box is hidden before the pop-up closes.
                    if (!Browser.IsLoaded) return;
                    UIMsgBox.WindowInstance?.HideImmediately();
                    Close();
                    break;
                case "EVT_ENTER_LIVE_ROOM_VIEW":
                    Close();
                    break;
                case "EVT_LIVE_PopupLiveView":
                    // Only style 2 closes when a live pop-up is announced.
                    if (uiStyle == 2)
                    {
                        Close();
                    }
                    return;
            }
        }


        /// <summary>
        /// Binds a new browser to webviewCom and registers "window.close2" so the page can close
        /// the pop-up. It injects a script that defines window.u3dTypingGame.track, which wraps an
        /// event name and data into one object and passes it to __typingGameTrack. That function is
        /// registered last and handled by OnGameTrack.
        /// </summary>
        void InitBrower(string url)
        {
            mBrowser = EmbeddedBrowser.Create(url, webviewCom, false, false, false);

            mBrowser.RegisterFunction("window.close2", (args) =>
            {
                Close();
            });
            var pcBrowser = mBrowser as PCEmbeddedBrowser;
            if (pcBrowser != null)
            {
                // Removing before adding means the handler is never attached twice to the same
                // native browser.
                pcBrowser.NativeBrowser.onFetchError -= NativeBrowser_onFetchError;
                pcBrowser.NativeBrowser.onFetchError += NativeBrowser_onFetchError;
            }
            string trackScript = @"local_u3dTypingGame = {};
local_u3dTypingGame.track = function(eventName, eventData) {
    var obj = {
        eventName: eventName,
        eventData: eventData
    }
    __typingGameTrack(obj);
};
window.u3dTypingGame = local_u3dTypingGame;
";

            mBrowser.EvaluateJavaScript(trackScript, result =>
            {
                Debug.Log("Banner typing, EvaluateJavaScript for script context result, info=" + result);
            }, true);

            mBrowser.RegisterFunctionEx("__typingGameTrack", OnGameTrack);
        }
        /// <summary>
        /// Nothing is shown on mobile platforms or when the page is already loaded. Otherwise
        /// OnPageLoaded clears the wait state. Non-universal builds show a modal wait; universal
        /// builds show it only for style 2, through netstate index 0, and other universal styles
        /// show nothing.
        /// </summary>
        void ShowWaiting()
        {
            if (!UnityEngine.Application.isMobilePlatform)
            {
                if (!mBrowser.IsLoaded)
                {
                    mBrowser.OnPageLoaded = () =>
                    {
                        UIModule.CloseModalWait();
                        netCtrl?.SetSelectedIndex(1);
                    };
                    if (!GlobalDefine.UseUniversal)
                    {
                        UIModule.ShowModalWait();
                    }
                    else if (uiStyle == 2)
                    {
                        netCtrl?.SetSelectedIndex(0);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the common track properties and copies each eventData field, converting it
        /// by its JSON type. For example, {"eventName":"start","eventData":{"level":3,"ok":true}}
        /// adds level=3 as an int and ok=true as a bool. Fields of other types, such as arrays or
        /// objects, are logged and stored as raw JsonData. The event is sent only with a non-empty
        /// name. Exceptions are logged and not rethrown.
        /// </summary>
        void OnGameTrack(JsonData json)
        {
            try
            {
                Debug.Log(MediatorName + " OnGameTrack");
                var properties = mAppProxy.BuildCommonTrackProperties(true);
                var eventName = json.ReadString("eventName");
                if (json.ContainsKey("eventData"))
                {
                    var data = json["eventData"];
                    foreach (string key in data.Keys)
                    {
                        if (data[key].IsString)
                        {
                            properties[key] = data.ReadString(key);
                        }
                        else if (data[key].IsInt)
                        {
                            properties[key] = data.ReadInt(key);
                        }
                        else if (data[key].IsLong)
                        {
                            properties[key] = data.ReadLong(key);
                        }
                        else if (data[key].IsBoolean)
                        {
                            properties[key] = data.ReadBool(key);
                        }
                        else if (data[key].IsDouble)
                        {
                            properties[key] = data.ReadDouble(key);
                        }
                        else
                        {
                            Debug.LogError(MediatorName + " track, unknown data type key=" + key);
                            properties[key] = data[key];
                        }
                    }
                }
                if (!string.IsNullOrEmpty(eventName))
                {
                    SensorsAnalytics.SensorsDataAPI.Track(eventName, properties);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(string.Format("{0} OnGameTrack error = {1}", MediatorName, ex));
            }
        }

        /// <summary>
        /// When h5Width is 0, the webview takes the window's width as it was before SetSize resizes
        /// the window. An empty url loads nothing. On low-memory iPhones the resolution is raised
        /// to 1 first, and the browser is created or reloaded after a 500 ms timer.
        /// </summary>
        public async FSTask ShowWeb(string url, float width, float height, float h5Width = 0)
        {
            if (h5Width == 0) h5Width = window.width;
            webviewCom.width = h5Width;
            window.SetSize(width, height);
            
            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Utils.SetResolution(1f);
                FSTimer.Create(500, (b) => {
                    if (!String.IsNullOrEmpty(url))
                    {
                        if (mBrowser == null)
                        {
                            InitBrower(url);
                        }
                        else
                        {
                            mBrowser.LoadURL(url, true);
                        }
                        ShowWaiting();
                    }
                });
            }
            else
            {
                if (!String.IsNullOrEmpty(url))
                {
                    if (mBrowser == null)
                    {
                        InitBrower(url);
                    }
                    else
                    {
                        mBrowser.LoadURL(url, true);
                    }
                    ShowWaiting();
                }
            }
            // Keeps waiting while a URL was given, the delayed timer has not yet created the
            // browser and the window is still showing; after that it waits for IsLoaded.
            await FSTask.When(() => //等待加载完毕
            {
                // With a URL, the browser may still be waiting for the delayed creation above
                // while the pop-up shows.
                if (mBrowser == null && !String.IsNullOrEmpty(url) && window.isShowing) return false;
                return mBrowser.IsLoaded;
            });
            // One more end-of-frame wait runs after loading before the texture is checked.
            await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
            // ModifyModel switches the page texture to point filtering, so it is sampled without
            // smoothing.
            if (webviewCom.texture != null && ModifyModel)
            {
                webviewCom.texture.nativeTexture.filterMode = FilterMode.Point;
                UnityEngine.Debug.Log($"filterMode = {webviewCom.texture.nativeTexture.filterMode}");
            }
            await CacheHandlePopupShow();
        }

        /// <summary>
        /// The native payload is turned into LitJson. It acts only when "error" is not blank and
        /// the style is 2: it clears the wait, selects title state 3 and resets netstate to index
        /// 1.
        /// </summary>
        private void NativeBrowser_onFetchError(ZenFulcrum.EmbeddedBrowser.JSONNode fetchError)
        {
            JsonData json = JsonMapper.ToObject(fetchError.AsJSON);
            string error = json.ReadString("error");
            string errUrl = json.ReadString("url");
            if (!string.IsNullOrWhiteSpace(error))
            {
                if (uiStyle == 2)
                {
                    UIModule.CloseModalWait();
                    uiStyleCtrl.selectedIndex = 3;
                    netCtrl?.SetSelectedIndex(1);
                }
            }
        }

        private async FSTask CacheHandlePopupShow()
        {
        }
        private async void HandlePopupShow(UIPopup popup, bool show)
        {
        }
    }
}

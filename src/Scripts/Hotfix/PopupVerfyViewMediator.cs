/*
 * Shows a security-verification popup that loads a captcha page in an embedded browser. OnCreate
 * binds the webview image and the close button, which sets result 1 and closes, and fetches
 * AppProxy. OnRegister subscribes Update, resets the result to -1 and reads url, width and height
 * from an optional JsonData argument; size defaults to the full GRoot. ShowWeb then creates or
 * reloads the browser and registers the page callbacks. Verify_Res forwards the page's result JSON
 * to AppProxy.HandleRes, and InitCallBack sets isInited. A WEBCALLBACK notification closes the
 * popup, and Escape closes it once the page has loaded.
 */
using ZenFulcrum.EmbeddedBrowser;
using VeryFS.Framework.App;
using PureMVC.Interfaces;
using UnityEngine;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using LitJson;

namespace Scripts.Hotfix
{
    [View("PopupVerfyView.Common")]
    public class PopupVerfyViewMediator : VeryMediator
    {
        public static string Mname = "PopupVerfyViewMediator";
        private static readonly string[] notificationInterests = new string[]
        {
            "WEBCALLBACK",
            "ESCAPEKEYDOWN",
        };

        private PopupWindow window;
        private GImage webviewCom;
        private EmbeddedBrowser mBrowser;
        GObject btnClose;
        AppProxy mproxy;

        /// <summary>
        /// Set to true by the page's InitCallBack and reset to false at the start of each
        /// OnRegister.
        /// </summary>
        bool isInited = false;
        string captchaAppId;
        public EmbeddedBrowser Browser
        {
            get { return this.mBrowser; }
        }

        public override string MediatorName
        {
            get => Mname;
        }

        public override void OnCreate()
        {
            window = ViewComponent as PopupWindow;
            //不弹出的时候取消缩放
            window.onShowAnimation = (PopupWindow pop) =>
            {
            };
            GComponent comRoot = ViewComponent.GetChildAt(0).asCom;
            webviewCom = comRoot.GetChild("webview").asImage;
            btnClose = comRoot.GetChild("btn_close").asButton;
            GTextField title = comRoot.GetChildByPath("titleBar.title").asTextField;
            title.text = "安全验证";

            btnClose.onClick.Add(() =>
            {
                // Result 1 marks a close by the user. OnRegister resets it to -1, and WEBCALLBACK
                // with body "2" sets 2.
                window.result = 1;
                Close();
            });

            mproxy = (Facade.RetrieveProxy("AppProxy") as AppProxy);

        }

        /// <summary>
        /// Hides the window and the browser but keeps the mBrowser reference; only OnRemove clears
        /// it.
        /// </summary>
        public void Close()
        {
            window.Hide();
            if (mBrowser != null)
            {
                mBrowser.Hide();
            }
        }

        public override void OnRegister(object[] args)
        {
            // Removing before adding keeps Update from being subscribed twice when the mediator is
            // registered again.
            AppModule.onUpdate -= Update;
            AppModule.onUpdate += Update;
            base.OnRegister(args);
            window.result = -1;
            string url = "";
            JsonData param = null;
            // Read on each open and passed to the page's InitCode function by CallInitCode.
            captchaAppId = mproxy.GetAppId();
            float width = GRoot.inst.width;
            float height = GRoot.inst.height;
            if (args != null && args.Length > 0)
            {
                // The first argument must be JsonData; any other type makes this cast throw. Keys
                // that are missing keep the default url "" and the full-screen size.
                param = (JsonData)args[0];
                if (param.ContainsKey("url"))
                {
                    url = (string)param["url"];
                }
                if (param.ContainsKey("width"))
                {
                    // LitJson holds whole numbers as int or long and others as double, so the
                    // value is read according to its stored type.
                    width = ToFloat(param["width"]);
                }
                if (param.ContainsKey("height"))
                {
                    height = ToFloat(param["height"]);
                }
            }

            // Reset before loading, so only the new page's InitCallBack can set it to true.
            isInited = false;
            ShowWeb(url,width,height);
            Debug.Log("OnRegister");
        }

        /// <summary>
        /// Converts a stored number to float. For example, the int 375 gives 375f and the double
        /// 2.5 gives 2.5f.
        /// </summary>
        private static float ToFloat(JsonData value)
        {
            if (value.IsInt)
                return (int)value;
            if (value.IsLong)
                return (long)value;
            return (float)(double)value;
        }

        public override void OnRemove()
        {
			// Matches the subscription made in OnRegister.
			AppModule.onUpdate -=Update;
            if (mBrowser != null)
            {
                mBrowser.Hide();
                mBrowser = null;
            }
            base.OnRemove();
            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                Utils.SetResolution(0.75f);
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name)
            {
                case "WEBCALLBACK":
                    string result = notification.Body?.ToString();
                    int uploadType;
                    // TryParse leaves 0 when the body is null or not numeric. For example, "2"
                    // sets result 2, while "1" or null leave result at -1; Close runs in every
                    // case.
                    int.TryParse(result, out uploadType);
                    if (uploadType == 2)
                    {
                        window.result = 2;
                    }
                    Close();
                    break;
                case "ESCAPEKEYDOWN":
                    //UIMsgBox 可能由 H5 打开，而 H5 由本页打开
                    if (Browser.IsLoaded)
                    {
                        UIMsgBox.WindowInstance?.HideImmediately();
                        Close();
                    }
                    break;
                
                default:

                    break;
            }
        }

        void InitBrower(string url)
        {
            mBrowser = EmbeddedBrowser.Create(url, webviewCom, true);

            mBrowser.RegisterFunction("unityLog", (args) =>
            {
                Debug.Log("unityLog: " + args.AsJSON);
            });

            // Sends captchaAppId to the page right after the browser is created.
            CallInitCode();
        }

        private float timer = 0;
        void Update()
        {
        }

        private void ShowWeb(string url, float width, float height)
        {
            // The size is applied even when url is empty and no page is loaded.
            window.SetSize(width, height);
            if (!string.IsNullOrEmpty(url))
            {
                if (mBrowser == null)
                {
                    Debug.Log("InitBrower");

                    if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        // Resolution is raised first, and the browser is created 500 ms later;
                        // until then mBrowser is null, so the registrations below are skipped for
                        // this first open and are made in the timer callback instead.
                        Utils.SetResolution(1f);
                        VeryFS.Utilities.Async.FSTimer.Create(500, (_b) =>
                        {
                            // If a browser exists by the time the timer fires, it reloads url
                            // instead of creating a second instance.
                            if (!string.IsNullOrEmpty(url))
                            {
                                if (mBrowser == null)
                                {
                                    InitBrower(url);
                                    mBrowser.RegisterFunction("Verify_Res", (args) =>
                                    {
                                        mproxy.HandleRes(args.AsJSON);
                                    });
                                    mBrowser.RegisterFunction("InitCallBack", (args) =>
                                    {
                                        isInited = true;
                                    });
                                }
                                else
                                {
                                    mBrowser.LoadURL(url);
                                }
                            }
                        });
                    }
                    else
                    {
                        // Elsewhere the browser exists immediately, so the registrations at the
                        // end of ShowWeb apply to it.
                        InitBrower(url);
                    }

                }
                else
                {
                    mBrowser.LoadURL(url);
                }
                // On the delayed path mBrowser is still null here. That path only runs on iPhone,
                // which is a mobile platform, so ShowWaiting returns before it touches mBrowser.
                ShowWaiting();
            }

            // With an empty url and no earlier browser, nothing is registered.
            if (mBrowser == null)
                return;

            // These registrations run on every open that has a browser, including when an existing
            // browser is only reloaded.
            mBrowser.RegisterFunction("unityLog", (args) =>
            {
                Debug.Log("unityLog: " + args.AsJSON);
            });

            mBrowser.RegisterFunction("Verify_Res", (args) =>
            {
                mproxy.HandleRes(args.AsJSON);
            });

            mBrowser.RegisterFunction("InitCallBack", (args) =>
            {
                isInited = true;
            });
        }

        private void CallInitCode()
        {
            // Calls the page's InitCode with the app id as its single argument; it does nothing
            // without a browser.
            mBrowser?.CallFunction("InitCode", null, captchaAppId);
        }

        private void ShowCloseBtn(bool show = false)
        {
            // Writes visibility only when it changes; the default argument hides the button.
            if (btnClose == null || show == btnClose.visible)
                return;

            btnClose.visible = show;
        }

        private void CheckRes()
        {

        }

        private void ShowWaiting()
        {
            // On desktop, a modal wait is shown until the page's load callback closes it, and
            // nothing is shown if the page has already loaded. Mobile platforms skip the wait
            // entirely.
            if (!UnityEngine.Application.isMobilePlatform)
            {
                if (!mBrowser.IsLoaded)
                {
                    mBrowser.OnPageLoaded = ()=> {UIModule.CloseModalWait(); };
                    UIModule.ShowModalWait();
                }
            }
        } 

    }


}

/*
 * Mediator for a popup window whose view holds an embedded browser drawn into an image. On
 * register it reads url, title and size from a JSON argument, sizes the window and loads the page,
 * creating the browser if needed. After a page loads it registers page-callable functions: one
 * reads a code from a JSON array and passes it to the proxy's login call, and the other closes the
 * popup. The back button, the three listened notifications and a "window.close" browser message
 * all close it. On low-memory iPhone devices, the resolution is raised before the browser is
 * created and lowered again on removal.
 */
using System;
using System.Diagnostics;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using UnityEngine;
using UnityEngine.UI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Debug = UnityEngine.Debug;
using Utils = VeryFS.Framework.Runtime.Utils;

namespace Scripts.Hotfix
{
    [View("PopupWechatLoginView.Common")]
    public class PopupWechatLoginMediator : VeryMediator
    {
        public static string Mname = "PopupWechatLoginMediator";
        
        /// <summary>
        /// Each of these notifications closes the popup in HandleNotification.
        /// </summary>
        private static readonly string[] notificationInterests = new[] { "EVENT_LOGIN_RESULT", "ESCAPEKEYDOWN", "EVENT_TIP_BIND" };
        private bool ModifyModel = false;

        private PopupWindow window;
        private GTextField mTitle;
        private GImage webviewCom;
        private EmbeddedBrowser mBrowser;
        private GObject btnBack;
        private bool isInited = false;

        /// <summary>
        /// Seconds gathered by the mobile-only update callback.
        /// </summary>
        private float timer;
        private AppProxy mproxy;

        public override string MediatorName => Mname;
        
        public EmbeddedBrowser Browser => mBrowser;

        public override void OnCreate()
        {
            window = ViewComponent as PopupWindow;
            window.onShowAnimation = pop=> {};
            mproxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // The first child is the container that holds both the webview image and the back
            // button.
            var cont = ViewComponent.GetChildAt(0).asCom;
            webviewCom = cont.GetChild("webview").asImage;
            btnBack = cont.GetChild("btnNavBack").asButton;
            // Set replaces any earlier click handler instead of adding another one.
            btnBack.onClick.Set(() =>
            {
                Close();
            });
        }
        
        
        /// <summary>
        /// Only hides the window and the browser. The browser object is released in OnRemove.
        /// </summary>
        public void Close()
        {
            window.Hide();
            if (mBrowser != null)
            {
                mBrowser.Hide();
            }
        }

        public override void OnRegister(params object[] args)
        {
            base.OnRegister(args);

            // Defaults are an empty url and title and the full GRoot size. They are used for any
            // key that is missing.
            string title = "";
            string url = "";
            JsonData data = null;
            var wdit = GRoot.inst.width;
            var hedit = GRoot.inst.height;
            
            if (UnityEngine.Application.isMobilePlatform)
            {
                // Remove-then-add keeps one subscription when the mediator is registered again.
                AppModule.onUpdate -= AppModule_onUpdate;
                AppModule.onUpdate += AppModule_onUpdate;
            }
            try
            {
                if (args != null && args.Length > 0)
                {
                    // A first argument that is not JsonData throws here. The catch logs it, and
                    // ShowWeb still runs with the defaults.
                    data = (JsonData) args[0];
                    if(data.ContainsKey("url")) {
                        url = (string) data["url"];
                    }
                    
                    if(data.ContainsKey("title")) {
                        title = (string) data["title"];
                    }
                    if(data.ContainsKey("width")) {
                        // LitJson keeps numbers with a fraction as double and whole numbers as int,
                        // so the value is unboxed by its own type before narrowing.
                        wdit = data["width"].IsInt ? (int) data["width"] : (float) (double)(double) data["width"];
                    }
                    if(data.ContainsKey("height")) {
                        hedit = data["height"].IsInt ? (int) data["height"] : (float) (double)(double) data["height"];
                    }
                }
                if (mTitle != null)
                {
                    mTitle.text = title;
                }
            }
            catch (Exception err)
            {
                Debug.Log(err.Message);
            }
            // Runs even after a parse error, with whatever values were read before it.
            ShowWeb(url,wdit,hedit);
        }

        private void AppModule_onUpdate()
        {
            timer += Time.deltaTime;
            // Fires about once per second. Resetting to 0 drops the extra fraction of a second.
            if (timer > 1)
            {
                timer = 0;
                Ask4ode();
            }
        }

        private void Ask4ode()
        {
        }

        public override void OnRemove()
        {
            // Dropping the reference makes the next ShowWeb create a new browser.
            if (mBrowser != null)
            {
                mBrowser.Hide();
                mBrowser = null;
            }   
            base.OnRemove();
            // Lowers the resolution that ShowWeb raised to 1 on the same kind of device.
            if (DeviceInfo.LowMemoryDevice && (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer))
                Utils.SetResolution(0.75f);
            AppModule.onUpdate -= AppModule_onUpdate;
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
                case "EVENT_LOGIN_RESULT":
                case "EVENT_TIP_BIND":
                    Close();
                    break;
                default:
                    // ListNotificationInterests limits delivery to the three names above, so this
                    // branch logs any other name that still arrives.
                    HotLog.Error("{0}:unhandle event {1}", MediatorName, notification.Name);
                    break;
            }
        }

        private void InitBrower(string url)
        {
            mBrowser = EmbeddedBrowser.Create(url, webviewCom, false, false, false);
            // Page functions are registered only after the page has loaded.
            mBrowser.OnPageLoaded = () =>
            {
                Debug.Log("page loaded ");
                RegisterFunction();
            };
            isInited = true;
            // Messages with other paths are ignored.
            mBrowser.OnMessageReceived += (path, args) =>
            {
                //请求关闭当前窗口
                if (path == "window.close")
                {
                    Close();
                }
            };
        }
        
        private void RegisterFunction()
        {
            // The page sends a JSON array whose first element is the code. A null argument reaches
            // ParseArgs as null and returns early there.
            mBrowser.RegisterFunction("window.NotifyCode", args =>
            {
                ParseArgs(args?.AsJSON);
            });
            
            mBrowser.RegisterFunction("window.Close", args =>
            {
                Close();
            });
        }
        
        public void ShowWeb(string url,float width, float height,float h5Width = 0)
        {
            //iframe宽度
            if (h5Width == 0)
                h5Width = window.width - 10;
            webviewCom.width = h5Width;
            window.SetSize(width, height);
            if (mBrowser == null)
            {
                Debug.Log("InitBrower");
                // On this path the browser is created later in a timer callback. mBrowser is still
                // null at the CallFunction below, so "hideClose" is not sent for a browser created
                // this way.
                if (DeviceInfo.LowMemoryDevice && (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer))
                {
                    Utils.SetResolution(1f);
                    VeryFS.Utilities.Async.FSTimer.Create(500, (_b) =>
                    {
                        // An empty url creates no browser.
                        if (!string.IsNullOrEmpty(url))
                        {
                            if (mBrowser == null)
                            {
                                InitBrower(url);
                            }
                            else
                            {
                                mBrowser.LoadURL(url, true);
                            }
                        }
                    });
                }
                else
                {
                    InitBrower(url);
                }
            }
            else
            {
                mBrowser.LoadURL(url, true);
            }
            //隐藏web内部 IOS 关闭按钮
            mBrowser?.CallFunction("hideClose");
        }
        
        private void ParseArgs(string args,bool isCodestr = false)
        {
            Debug.Log("ParseArgs");
            var code = string.Empty;
            if (string.IsNullOrWhiteSpace(args))
            {
                return;
            }
            // With isCodestr the whole string is the code. Otherwise it is parsed as JSON and
            // element 0 is used, so ["abc"] gives abc.
            if (isCodestr)
            {
                code = args;
            }
            else
            {
                try
                {
                    var cs = JsonMapper.ToObject(args);
                    if (cs != null && cs.Count > 0)
                    {
                        code = cs[0].ToString();
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("ParseArgs error " + e.Message);
                }
            }
            Debug.Log("code received");
            // An empty code is only logged. The login call below is made either way.
            if (string.IsNullOrWhiteSpace(code))
            {
                Debug.Log("code is invalid");
            }
            mproxy.WechatLogin(code, "86");
        }
    }
}

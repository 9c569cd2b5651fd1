/*
 * Shows an embedded web page inside a popup window and connects the page's JavaScript calls to the
 * game. OnCreate finds the popup window and the "webview" image that the browser draws into. Each
 * OnRegister saves the current eye-protection status and then sets it to None, raises the
 * resolution on low-memory iPhones, creates or reloads the browser, passes the user id to the page
 * and registers the callbacks. The page can close the popup with window.ExitGame and send
 * analytics events through window.RequestContentTrack. OnRemove puts back the saved eye-protection
 * status and resolution and drops the browser.
 */
using PureMVC.Interfaces;
using ZenFulcrum.EmbeddedBrowser;
using UnityEngine;
using FairyGUI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using LitJson;

namespace Scripts.Hotfix
{
    [View("PopupTypewritingWebView.Common")]
    public class PopupTypewritingWebViewMediator : VeryMediator
    {
        public static string Mname = "PopupTypewritingWebViewMediator";
        /// <summary>
        /// The notification names returned by ListNotificationInterests, which subscribes this
        /// mediator to them.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "ESCAPEKEYDOWN"
        };

        private string url = "https://cdn.example/u3d/typing-game/iframe/index.html";
        private string testUrl = "https://cdn.example/u3d/typing-game/iframe/test.html";
        /// <summary>
        /// The field initializer reads the status when the mediator is constructed. OnRegister
        /// overwrites it on each open, so OnRemove restores the value from just before that open.
        /// </summary>
        EEyeProtectonStatus prevEyeProtectonStatus = EyeProtection.Instance.EyeProtectonStatus;


        private PopupWindow window;
        private GImage webviewCom;
        private EmbeddedBrowser mBrowser;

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
            HotLog.LogTrack(MediatorName, "OnCreate()");

            // This assumes ViewComponent is a PopupWindow; the other member accesses below rely on
            // it.
            window = ViewComponent as PopupWindow;
            //不弹出的时候取消缩放
            window.onShowAnimation = (PopupWindow pop) =>
            {
            };
            // The view's first child holds the "webview" image that the embedded browser renders
            // into.
            GComponent comRoot = ViewComponent.GetChildAt(0).asCom;
            webviewCom = comRoot.GetChild("webview").asImage;

        }


        public override void OnRegister(object[] args)
        {
            // This must be captured before the status is forced to None below, or OnRemove would
            // restore None.
            prevEyeProtectonStatus = EyeProtection.Instance.EyeProtectonStatus;
            HotLog.LogTrack(MediatorName, "OnRegister()");

            base.OnRegister(args);

            // On low-memory iPhones the resolution goes to 1 while the page is open. OnRemove sets
            // it back to 0.75.
            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Utils.SetResolution(1f);
            }

            EyeProtection.Instance.EyeProtectonStatus = EEyeProtectonStatus.None;

            if (!string.IsNullOrEmpty(url))
            {
                // OnRemove sets mBrowser to null, so an open after a removal creates a new
                // browser. LoadURL runs only when an instance is still held.
                if (mBrowser == null)
                {
                    mBrowser = EmbeddedBrowser.Create(url, webviewCom);
                }
                else
                {
                    mBrowser.LoadURL(url);
                }
            }
            AppProxy _appproxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // The interpolation produces a call such as SetUserId("42") for UserId 42. This is
            // skipped when no browser exists, which happens when url is empty.
            mBrowser?.EvaluateJavaScript($"{"SetUserId"}(\"{_appproxy.UserId}\")", (string data) =>
            {
            }, true);

            InitBrowserFunc();
        }

        /// <summary>
        /// Registers the callbacks the page can invoke. It is a no-op without a browser and runs
        /// after the page has been sent the user id.
        /// </summary>
        private void InitBrowserFunc()
        {
            if (mBrowser == null)
                return;

            mBrowser.RegisterFunction("window.ExitGame", (jsonArgs) =>
            {
                window.Hide();
            });

            //嵌入埋点接口
            mBrowser.RegisterFunction("window.RequestContentTrack", (JSONNode args) =>
            {
                // The arguments arrive as a JSON array: element 0 is the event name and the
                // optional element 1 holds the properties. The properties are parsed a second time
                // from element 1's text.
                string trackInfo = args.AsJSON;
                JsonData jsonData = JsonMapper.ToObject(trackInfo);
                AppProxy _appproxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                string eventName = jsonData[0].ToString();
                if (jsonData.Count > 1)
                {

                    JsonData properties = JsonMapper.ToObject(jsonData[1].ToString());
                    //注意：注入数据，需要json结构上是扁平的，不要做过多嵌套，在统计平台属性大概率拆碎了，难以识别
                    JsonData uploadData = new JsonData();
                    if (properties != null)
                    {
                        foreach (string theKey in properties.Keys)
                        {
                            var propertyDatas = properties[theKey];
                            // Null property values are left out of the upload.
                            if (propertyDatas == null)
                                continue;
                            //浮点位数处理为4位
                            if (propertyDatas.IsDouble)
                            {

                                var doubleValue = (double)propertyDatas;
                                // Rounds to four decimals, for example 1.23456 × 10000 = 12345.6,
                                // which rounds to 12346, and 12346 / 10000 = 1.2346. The value
                                // passes through float, so digits beyond float precision are lost.
                                var formattedVal = Mathf.Round((float)doubleValue * 10000f) / 10000.0;
                                // Each key is uploaded with a "context_" prefix, so "speed"
                                // becomes "context_speed".
                                uploadData[$"{"context"}_{theKey}"] = formattedVal;

                            }
                            else
                            {
                                uploadData[$"{"context"}_{theKey}"] = propertyDatas;
                            }
                        }
                    }
                    _appproxy.TrackSensorsEvent(eventName, uploadData);
                }
                else
                {
                    // With only an event name in the array, the event is tracked without
                    // properties.
                    _appproxy.TrackSensorsEvent(eventName);
                }
            });

            //全局控制健康护眼模块
            mBrowser.RegisterFunction("window.EyeGuardPause", (JSONNode args) =>
            {
            });
            mBrowser.RegisterFunction("window.EyeGuardStart", (JSONNode args) =>
            {
            });

        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove()");
            // Restores the status saved in OnRegister; this runs before the browser is released.
            EyeProtection.Instance.EyeProtectonStatus = prevEyeProtectonStatus;
            if (mBrowser != null)
            {
                mBrowser.Hide();
                // Clearing the reference makes the next OnRegister create a fresh browser.
                mBrowser = null;
            }
            base.OnRemove();
            // Pairs with the resolution of 1 set in OnRegister and runs after base.OnRemove.
            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                Utils.SetResolution(0.75f);
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }



        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
            }
        }

    }


}

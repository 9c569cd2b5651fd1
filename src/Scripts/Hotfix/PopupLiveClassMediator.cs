/*
 * Hosts a live class web page in a full-screen popup through an embedded browser placed below a
 * title bar. OnRegister builds the page URL from the LiveClassInfo argument and loads it, reusing
 * the browser if one exists. The page can close the popup or jump to the related unit through two
 * registered script functions. Watch time is measured from registration and tracked in OnRemove,
 * which also sends a closed notification and tears the browser down. The static Visible flag is
 * true between OnRegister and OnRemove.
 */
using FairyGUI;
using PureMVC.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupLiveClass.Main")]
    public class PopupLiveClassMediator : VeryMediator
    {
        #region ========== Override ==========
        public override string MediatorName => "PopupLiveClassMediator";
        /// <summary>
        /// Null until a URL is shown, and null again after removal or browser destruction.
        /// </summary>
        public EmbeddedBrowser Browser { get => mBrowser; }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate()");

            ViewComponent.MakeFullScreen();
            window = this.ViewComponent as PopupWindow;
            window.onShowAnimation = (pop) =>
            {
            };
            GComponent comp = base.ViewComponent.GetChildAt(0).asCom;

            titleBar = comp.GetChild("titleBar").asCom;
            var backBtn = titleBar.GetChild("btnNavBack");
            backBtn.onClick.Add(() =>
            {
                window.Hide();
                if(mBrowser != null){
                    mBrowser.Hide();
                }
            });

            var title = titleBar.GetChild("title").asTextField;
            title.text = "直播间";
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            HotLog.LogTrack(MediatorName, "OnRegister()");
            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // Start of watch time; OnRemove subtracts it from realtimeSinceStartup to get the
            // tracked duration.
            startTime = Time.realtimeSinceStartup;

            liveInfo = null;
            Visible = true;
            var width = GRoot.inst.width;
            var height = GRoot.inst.height;
            if (args != null && args.Length > 0)
            {
                liveInfo = args[0] as LiveClassInfo;
            }
            if (liveInfo != null && !string.IsNullOrEmpty(liveInfo.liveUrl))
            {
                // Query flags are appended with '&' and no '?' is ever added. For example,
                // 'x?id=7' with courseInfo set becomes 'x?id=7&npUser=1&bindCourse=1'.
                string url = liveInfo.liveUrl + "&npUser=1" + (liveInfo.courseInfo != null ? "&bindCourse=1" : "");
                // The window is sized to the whole GRoot area before the page loads.
                ShowWeb(url, width, height);
            }

            if (liveInfo != null)
            {
                //神策埋点——学习中心—直播中
                {
                    const string evtName = "learning_live_watchlive";
                    Dictionary<string, object> evtProps = mProxy.BuildCommonTrackProperties(false);
                    evtProps["liveId"] = liveInfo.liveId;
    
                    SensorsAnalytics.SensorsDataAPI.Track(evtName, evtProps);
                }
            }
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove()");
            // Sent first, before the duration is tracked and the browser is torn down.
            base.Facade.SendNotificationImmediately("EVT_POPUP_LIVE_CLASS_CLOSED");
            if (liveInfo != null)
            {
                // Elapsed time is truncated to whole seconds, so 125.9 s becomes 125.
                int durSecond = (int)(Time.realtimeSinceStartup - startTime);

                const string evtName = "learning_live_watchlive_time";
                Dictionary<string, object> evtProps = mProxy.BuildCommonTrackProperties(false);
                evtProps["liveId"] = liveInfo.liveId;
                evtProps["duration"] = durSecond;

                SensorsAnalytics.SensorsDataAPI.Track(evtName, evtProps);

            }
            // Dropping the browser reference makes the next ShowWeb create a new browser, while
            // the existing placeholder image is reused.
            if(mBrowser !=null){
                mBrowser.Hide();
                mBrowser = null;
            }
            base.OnRemove();

            Visible = false;
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// The interest list is empty, so this only logs if it is ever called.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }
        #endregion
        public static bool Visible = false;
        private static readonly string[] notificationInterests = new string[0];
        PopupWindow window;
        GImage webviewCom;
        EmbeddedBrowser mBrowser;
        GComponent titleBar;
        LiveClassInfo liveInfo;

        AppProxy mProxy;

        private float startTime;

        /// <summary>
        /// Invoked from the web page through the registered 'window.close' function.
        /// </summary>
        void CloseClass()
        {
            HotLog.LogTrack(MediatorName, "window.close");
            window.Hide();
        }

        /// <summary>
        /// Invoked from the web page through 'window.liveBackToStudy'. The info is read into a
        /// local before hiding, and the command is sent with it afterwards; nothing is sent when no
        /// info was given.
        /// </summary>
        void GoToCourse()
        {
            HotLog.LogTrack(MediatorName, "window.liveBackToStudy");
            var cache = liveInfo;

            window.Hide();

            if (cache != null)
            {
                Facade.SendNotification("CMD_ENTER_LIVE_RELATED_UNIT", cache);
            }
        }

        void InitBrower(string url)
        {
            // The placeholder is built once and kept across browsers, filling the content pane
            // below the title bar. With the center pivot used as anchor, x and y name its center:
            // a 1920x1080 pane with a 100-high title bar gives a 1920x980 image at (960, 590).
            if (webviewCom == null)
            {
                webviewCom = new GImage();
                webviewCom.name = "webview";
                webviewCom.width = window.contentPane.width;
                webviewCom.height = window.contentPane.height - titleBar.height;
                webviewCom.x = webviewCom.width / 2;
                webviewCom.y = webviewCom.height / 2 + titleBar.height;
                webviewCom.pivotAsAnchor = true;
                webviewCom.pivotX = 0.5f;
                webviewCom.pivotY = 0.5f;

                window.contentPane.AddChildAt(webviewCom, 1);
            }
            mBrowser = EmbeddedBrowser.Create(url, webviewCom, false, false, false);
            // If the browser is destroyed from its side, both references are cleared so the next
            // show rebuilds them, and the popup closes.
            mBrowser.OnBrowserDestroyed = () =>
            {
                mBrowser = null;
                webviewCom = null;
                window.Hide();
            };
            mBrowser.RegisterFunction("window.close", (args) => { CloseClass(); });
            mBrowser.RegisterFunction("window.liveBackToStudy", (args) => { GoToCourse(); });
        }

        public void ShowWeb(string url, float width, float height)
        {
            // An empty url only resizes the window; no browser is created or loaded.
            window.SetSize(width, height);
            if (!string.IsNullOrEmpty(url))
            {
                if (mBrowser == null)
                {
                    InitBrower(url);
                }
                else
                {
                    mBrowser.LoadURL(url);
                }
                ShowWaiting();
            }
        }

        void ShowWaiting()
        {
            // On mobile platforms no modal wait is shown; elsewhere it is shown only while the
            // page is still loading and is closed by OnPageLoaded.
            if (!UnityEngine.Application.isMobilePlatform)
            {
                if (!mBrowser.IsLoaded)
                {
                    mBrowser.OnPageLoaded = () =>
                    {
                        UIModule.CloseModalWait();
                    };
                    UIModule.ShowModalWait();
                }
            }
        }

    }
}

/*
 * Shows one web page in a full-screen pop-up. OnCreate wires the back and close buttons and finds
 * the image the browser draws into. OnRegister reads "url" from its JSON argument and calls
 * ShowWeb, which creates the browser or reloads the existing one. The page can close the window by
 * posting a "window.close" message. Close only hides the browser so it can be reused, while
 * OnRemove also releases it.
 */
using LitJson;
using PureMVC.Interfaces;
using System;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using UnityEngine;
using FairyGUI;

namespace Scripts.Hotfix
{
    [View("PopupWinWebView.Main")]
    public class PopupWinWebViewMediator : VeryMediator
    {
        public override string MediatorName { get { return "PopupWinWebViewMediator"; } }


        private FairyGUI.Window window { get { return ViewComponent as PopupWindow; } }

       
        public override void OnCreate()
        {
            var popup = (ViewComponent as PopupWindow);
            if (popup != null)
            {
                popup.onShowAnimation = (win) =>
                {
                };

            }

            ViewComponent.MakeFullScreen();
            mainView = ViewComponent.GetChildAt(0).asCom;
            GButton back = mainView.GetChild("btn_back").asButton;
            back.onClick.Set(() =>
            {
                Close();
            });
            // The frame's close button also broadcasts "CLOSESETTINGS"; the back button only
            // closes.
            mainView.GetChildByPath("frame.btn_close").onClick.Add(() =>
            {
                Close();
                Facade.SendNotificationImmediately("CLOSESETTINGS");
            });
            webviewCom = mainView.GetChild("webview").asImage;


        }
        FairyGUI.GComponent mainView;
        FairyGUI.GImage webviewCom;
        EmbeddedBrowser mBrowser;

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            string title = "";
            string url = "";
            JsonData json = null;
            if (args != null && args.Length > 0)
            {
                json = (JsonData)args[0];
                // With no arguments, url stays empty and ShowWeb is still called with it.
                url = json.ReadString("url");
            }
            Debug.Log("PopupWinWebViewMediator.OnRegister " + url);
            ShowWeb(url);

        }

        public override void OnRemove()
        {
            base.OnRemove();
            if (mBrowser != null)
            {
                mBrowser.Hide();
                UIUtil.MobileBrowsers.Remove(mBrowser);
                mBrowser = null;
            }

        }

        void InitBrower(string url)
        {
            mBrowser = EmbeddedBrowser.Create(url, webviewCom,false ,false, false);

            // On mobile, the browser joins UIUtil.MobileBrowsers; both Close and OnRemove take it
            // out again.
            if (UnityEngine.Application.isMobilePlatform)
            {
                UIUtil.MobileBrowsers.Add(mBrowser);
            }
            mBrowser.OnPageLoaded = () =>
            {
                Debug.Log("page loaded ");
            };
            mBrowser.OnMessageReceived += (path, args) =>
            {
                if (path == "window.close")
                {
                    Close();
                }
            };
        }

        public void Close()
        {
            window.Hide();
            if (mBrowser != null)
            {
                mBrowser.Hide();
                UIUtil.MobileBrowsers.Remove(mBrowser);
            }
        }

        /// <summary>
        /// An existing browser is reloaded. Otherwise, on low-memory iPhones, the resolution is
        /// raised to 1 and the browser is created after 1000 ms, with empty URLs skipped only on
        /// this delayed path. Other devices create the browser at once.
        /// </summary>
        private void ShowWeb(string url)
        {

            if (mBrowser == null)
            {
                Debug.Log("InitBrower url = " + url);
                if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    Utils.SetResolution(1f);
                    FSTimer.Create(1000, (b) =>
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

        }
    }
}

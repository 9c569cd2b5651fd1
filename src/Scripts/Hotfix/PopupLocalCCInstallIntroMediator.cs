/*
 * Shows an intro popup whose image cycles through a list of URLs passed on open. Each entry has a
 * row in a list, and a click on a row shows that image. Update advances the selection every three
 * seconds of real time. Every image change, automatic or clicked, restarts that timer through
 * SetImgLoaderUrl. The two buttons write 1 for download or 0 for cancel into the window's result,
 * send an analytics event and hide the popup.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using UIPackage = FairyGUI.UIPackage;
using GRoot = FairyGUI.GRoot;
using GObject = FairyGUI.GObject;
using GComponent = FairyGUI.GComponent;
using GxText = FairyGUI.GTextField;
using GxTextInput = FairyGUI.GTextInput;

namespace Scripts.Hotfix
{
    [View("PopupLocalCCInstallIntroView.Universal", 0)]
    public class PopupLocalCCInstallIntroMediator : VeryMediator
    {
        private PopupWindow Window => ViewComponent as PopupWindow;
        /// <summary>
        /// Empty, so this mediator receives no notifications.
        /// </summary>
        private static readonly string[] notificationInterests = { };
        public override string MediatorName => "PopupLocalCCInstallIntroMediator";

        /// <summary>
        /// URLs from the first OnRegister argument; row i and the auto-rotation both use index i.
        /// </summary>
        private List<string> urlIList = new List<string>();
        private GLoader imgLoader;
        private GList itemList;
        private GButton cancelButton;
        private GButton okButton;

        /// <summary>
        /// Real time of the last image change; Update waits three seconds from this before
        /// advancing.
        /// </summary>
        private float lastChangeTime;
        
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            var contentPane = Window.contentPane;
            imgLoader = contentPane.GetChild("ImgLoader").asLoader;
            itemList = contentPane.GetChild("itemList").asList;
            cancelButton = contentPane.GetChild("cancelButton").asButton;
            okButton = contentPane.GetChild("okButton").asButton;

            itemList.itemRenderer = OnRenderItem;
            cancelButton.onClick.Set(OnCancelClick);
            okButton.onClick.Set(OnOkClick);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            HotLog.LogTrack(MediatorName, "OnRegister");
            // Returns rows left from an earlier showing to the pool before the new URL list is
            // loaded.
            itemList.RemoveChildrenToPool();
            itemList.ClearSelection();
            
            urlIList.Clear();
            // The rows, the first image and the update hook are set up only when args[0] is a
            // List<string>; otherwise the popup opens empty and nothing rotates.
            if (args != null && args.Length > 0 &&  args[0] is List<string>)
            {
                urlIList.AddRange(args[0] as List<string>);
                itemList.numItems = urlIList.Count;
                // Indexes urlIList[0] without a count check, so an empty list throws here.
                SetImgLoaderUrl(urlIList[0]);
                itemList.AddSelection(0, true);
                Debug.Log("[Local CC] Select item at index 0 with url: " + urlIList[0]);
                
                lastChangeTime = Time.realtimeSinceStartup;
                // Subscribed only on this path and removed in OnRemove.
                AppModule.onUpdate += Update;
            }
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            AppModule.onUpdate -= Update;
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);
        }

        void OnRenderItem(int index, GObject item)
        {
            var url = urlIList[index];
            var button = item.asButton;
            // The URL is kept on the button so the click handler reads the current row's URL
            // rather than a captured one.
            button.data = url;
            if (button != null && button.data != null)
            {
                button.onClick.Add((evt) =>
                {
                    var curUrl = button.data as string;
                    if(!String.IsNullOrEmpty(curUrl))
                    {
                        // Resets the timer so auto-rotation waits a full three seconds after a
                        // manual pick.
                        lastChangeTime = Time.realtimeSinceStartup;
                        SetImgLoaderUrl(curUrl);
                    }
                    Debug.Log($"[Local CC] Click item at index {index} with url: {curUrl}");
                });

                Debug.Log($"[Local CC] Render item at index {index} with url: {url}");
            }
            
        }

        void OnCancelClick()
        {
            HotLog.LogTrack(MediatorName, "OnCancelClick");
            // The result is set before Hide, so code reading Window.result after the window closes
            // sees 0 for cancel.
            Window.result = 0;
            Track("class");
            Hide();
        }
        
        void OnOkClick()
        {
            HotLog.LogTrack(MediatorName, "OnOkClick");
            Window.result = 1;
            Track("download");
            Hide();
        }
        
        /// <summary>
        /// Sends one analytics event whose buttonName property tells the two buttons apart: "class"
        /// for cancel, "download" for ok.
        /// </summary>
        void Track(string btnName)
        {
            var mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> properties = mAppProxy.BuildCommonTrackProperties(true);
            properties.Add("buttonName", btnName);
            SensorsDataAPI.Track("u3d_cpp_localcompile_mac_click", properties);
        }

        void Update()
        {
            bool isFailToChange = urlIList.Count < 0 || itemList.numItems <= 0;
            if (isFailToChange)
            {
                return;
            }

            // realtimeSinceStartup ignores Time.timeScale, so rotation continues even when game
            // time is paused.
            if (Time.realtimeSinceStartup - lastChangeTime < 3.0f)
            {
                return;
            }
            
            int selIdx  = itemList.selectedIndex;
            // Wraps around to the first image; with 3 URLs and row 2 selected, the next index is
            // (2 + 1) % 3 = 0.
            int nextIdx = (selIdx + 1) % urlIList.Count;

            itemList.AddSelection(nextIdx, true);
            SetImgLoaderUrl(urlIList[nextIdx]);
            
            Debug.Log("[Local CC] Auto change to item at index " + nextIdx + " with url: " + urlIList[nextIdx]);
        }

        void SetImgLoaderUrl(string url)
        {
            // Every image change goes through here, so the three-second wait restarts from this
            // moment.
            lastChangeTime = Time.realtimeSinceStartup;
            imgLoader.url = url;
        }
        
        void Hide()
        {
            Window.Hide();
        }
    }
}

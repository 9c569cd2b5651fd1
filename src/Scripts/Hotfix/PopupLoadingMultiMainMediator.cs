/*
 * Shows a full-screen loading popup for the multi-window main view. On registration it resets
 * progress to 0 of 100 and the title to "加载中...", and plays a Spine animation. Progress, title,
 * tips and hide requests then arrive through its own EVT_UI_MULTI_MAIN_* notifications. The static
 * IsVisible is true from OnRegister to OnRemove. It tracks no download and has no return button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using FairyGUI;
using FairyGUI.Utils;
using PureMVC.Interfaces;
using VeryFS.Utilities;
using Spine.Unity;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupLoadingMulti.MultiWindowMain")]
    public class PopupLoadingMultiMainMediator : VeryMediator
    {
        public override string MediatorName => "PopupLoadingMultiMainMediator";
        /// <summary>
        /// Static, so other code can check it without the mediator; set in OnRegister and cleared
        /// in OnRemove.
        /// </summary>
        public static bool IsVisible;
        private GProgressBar _progressBar;
        private GTextField _title;
        private GLoader _loader;
        /// <summary>
        /// Null when the prefab has no "tips" child; handlers check for that before writing.
        /// </summary>
        private GLabel _tips;
        private GLoader3D spineLoader;
        private UISpineLoader spine;

        PopupWindow Window => ViewComponent as PopupWindow;
        public override void OnCreate()
        {
            HotLog.LogTrack(this.MediatorName, "OnCreate");
            Window.onShowAnimation = (pop) =>
            {
            };
            ((GObject)ViewComponent).MakeFullScreen();
            _title = Window.contentPane.GetChild("title").asTextField;
            _progressBar = Window.contentPane.GetChild("progress").asProgress;
            _loader = Window.contentPane.GetChild("bgLoader").asLoader;
            var _tipSrc = Window.contentPane.GetChild("tips");
            if (_tipSrc != null)
            {
                _tips = _tipSrc.asLabel;
            }
            _loader.url = AppModule.GetClassCenterBackgroundUrl();
            spineLoader = Window.contentPane.GetChild("spine").asLoader3D;
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(this.MediatorName, "OnRegister");
            IsVisible = true;
            _progressBar.max = 100;
            _progressBar.value = 0;
            _title.text = "加载中...";
            if (_tips != null)
            {
                _tips.text = "";
            }
            LoadSpine();
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(this.MediatorName, "OnRemove");
            IsVisible = false;
            DestroySpine();
            base.OnRemove();
        }

        private readonly string[] sNotificationInterests = new string[]{
            "EVT_UI_MULTI_MAIN_LOADING_PROGRESS",
            "EVT_UI_MULTI_MAIN_UI_LOADING_TIPS",
            "EVT_UI_MULTI_MAIN_UI_LOADING_TEXT",
            "EVT_UI_MULTI_MAIN_HIDE_POPUP_LOADING"
        };

        public override string[] ListNotificationInterests()
        {
            return sNotificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            if (notification.Name == "EVT_UI_MULTI_MAIN_LOADING_PROGRESS")
            {
                // The Body's text is tried as a double first, e.g. "75" gives 75 on the 0–100 bar;
                // otherwise Body is unboxed as an int.
                if (double.TryParse(notification.Body.ToString(), out double progress))
                    _progressBar.value = progress;
                else
                {
                    _progressBar.value = (int)notification.Body;
                }
                // A non-empty notification Type also replaces the title.
                if (!string.IsNullOrEmpty(notification.Type))
                {
                    _title.text = notification.Type;
                }
            }
            else if (notification.Name == "EVT_UI_MULTI_MAIN_UI_LOADING_TEXT")
            {
                _title.text = notification.Body.ToString();
            }
            else if (notification.Name == "EVT_UI_MULTI_MAIN_UI_LOADING_TIPS")
            {
                if (_tips != null)
                {
                    // Direct cast, so Body must be a string or null.
                    _tips.text = (string)notification.Body;
                }
            }
            else if (notification.Name == "EVT_UI_MULTI_MAIN_HIDE_POPUP_LOADING")
            {
                // Disposing before hiding stops the animation at once; the DestroySpine in
                // OnRemove then finds null and does nothing.
                DestroySpine();
                Window.Hide();
            }
        }

        private async void LoadSpine()
        {
            // Drops any earlier instance so only one animation runs.
            DestroySpine();
            spine = UISpineLoader.LoadSpine(spineLoader, "prefab/eff_loading1.prefab");
        }

        private void DestroySpine()
        {
            if (spine != null)
            {
                spine.Dispose();
                spine = null;
            }
        }
    }
}

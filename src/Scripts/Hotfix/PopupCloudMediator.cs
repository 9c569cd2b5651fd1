/*
 * Shows a full-screen cloud cover made from a Spine animation. On registration the cloud prefab is
 * loaded into a 3D loader after a short delay, scaled to cover screens wider than 16:9, and its
 * opening "animation" clip is played; WaitingCloud is cleared when that clip ends.
 * EVT_HIDE_CLOUD_POPUP_VIEW plays the closing "animation2" clip and hides the window once it
 * finishes, and EVT_BRING_CLOUD_VIEW_TO_FRONT moves the view above the other children of the root.
 */
using FairyGUI;
using Scripts.Hotfix.Proxies;
using Spine.Unity;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupCloudView.Common")]
    public class PopupCloudMediator : VeryMediator
    {
        public override string MediatorName
        {
            get { return "PopupCloudMediator"; }
        }

        private readonly string[] sNotificationInterests =
        {
            "EVT_HIDE_CLOUD_POPUP_VIEW"
            , "EVT_BRING_CLOUD_VIEW_TO_FRONT"
        };

        private PopupWindow Window
        {
            get { return ViewComponent as PopupWindow; }
        }

        private GLoader3D _cutsceneLoader;
        private UISpineLoader _cutsceneSpine;
        /// <summary>
        /// Static, so it can be read without holding this mediator; in this class it is only
        /// cleared, when the opening clip ends.
        /// </summary>
        public static bool WaitingCloud { get; set; } = false;

        override public void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            Window.onShowAnimation = (pop) => { };
            ViewComponent.MakeFullScreen();
            _cutsceneLoader = Window.contentPane.GetChild("cutsceneLoader").asLoader3D;
            // The close button is optional in the layout; the null-conditional call skips the
            // handler when it is absent.
            Window.contentPane.GetChild("btnClose")?.onClick.Add(() =>
            {
                Window.Hide();
            });
        }

        override public void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            LoadSpine();
        }

        override public void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            _cutsceneSpine?.Dispose();
            _cutsceneSpine = null;
        }

        override public string[] ListNotificationInterests()
        {
            return sNotificationInterests;
        }

        override public void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_HIDE_CLOUD_POPUP_VIEW":
                    Hide();
                    break;
                case "EVT_BRING_CLOUD_VIEW_TO_FRONT":
                    HandleBringCloudViewToFront();
                    break;
            }
        }

        /// <summary>
        /// The spine from an earlier load is disposed before loading again, so only one instance is
        /// held.
        /// </summary>
        private async void LoadSpine()
        {
            await FSTask.Delay(200);
            if (_cutsceneSpine != null)
            {
                _cutsceneSpine.Dispose();
                _cutsceneSpine = null;
            }
            UnityEngine.Debug.LogFormat("{0} Begin Load Spine", MediatorName);
            float scale = 1;
            // Width the screen would have at 1920x1080 proportions for its height: a 2400x1080
            // screen gives 1920, so scale is 2400 / 1920 = 1.25, while 16:9 or narrower keeps 1.
            float designWidth = (Screen.height * 1920f) / 1080f;
            if (Screen.width > designWidth)
            {
                scale = Screen.width / designWidth;
            }
            _cutsceneSpine = UISpineLoader.LoadSpine(_cutsceneLoader, "prefab/eff_cloud.prefab", scale);
            // Polls every 50 ms until the loader has its wrapped object, because the
            // SkeletonAnimation can only be fetched after that.
            while (_cutsceneLoader.wrapTarget == null)
            {
                await FSTask.Delay(50);
            }
            UnityEngine.Debug.LogFormat("{0} End Load Spine", MediatorName);

            SkeletonAnimation skeletonAnimCom = _cutsceneLoader.wrapTarget.GetComponent<SkeletonAnimation>();
            skeletonAnimCom.state.SetAnimation(trackIndex: 0, "animation", loop: false).Complete += OnCloudHideAnimationEnd;
        }

        private void OnCloudHideAnimationEnd(Spine.TrackEntry trackEntry)
        {
            WaitingCloud = false;
        }

        /// <summary>
        /// Plays the closing animation and hides the window when that animation completes. If the
        /// spine is not loaded yet, the exception is logged and the window is hidden at once.
        /// </summary>
        public void Hide()
        {
            try
            {
                SkeletonAnimation skeletonAnimCom = _cutsceneLoader.wrapTarget.GetComponent<SkeletonAnimation>();
                Spine.TrackEntry track = skeletonAnimCom.state.SetAnimation(trackIndex: 0, "animation2", loop: false);
                // The window hides on the closing clip's Complete event, so the cloud stays on
                // screen until the clip has fully played.
                track.Complete += trackEntry => { Window.Hide(); };
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogErrorFormat(MediatorName + " Hide(), {0}", e.ToString());
                Window.Hide();
            }
        }

        /// <summary>
        /// Finds the highest index among the root's children and moves this view to it, placing it
        /// above the others.
        /// </summary>
        private void HandleBringCloudViewToFront()
        {
            int maxIndex = 0;
            int childIndex = 0;
            foreach (GObject child in GRoot.inst.GetChildren())
            {
                childIndex = GRoot.inst.GetChildIndex(child);
                if (childIndex > maxIndex) maxIndex = childIndex;
            }
            GRoot.inst.SetChildIndex(ViewComponent, maxIndex);
        }
    }
}

/*
 * Drives the personal tab of the homepage: it binds the profile, coin and function widgets of a
 * FairyGUI component, fills them from the app proxy's user info on each activation, and routes
 * clicks to navigation, popups and analytics tracking. Activation also sets up the 3D avatar
 * entrance for whitelisted users. For them it runs a chain of avatar and shop requests whose
 * results pick a greeting message, and it starts a looping bob animation on a red-dot group.
 * Deactivation clears the avatar message and hides its camera. The avatar entrance navigates once
 * equipment is loaded, reloading the avatar first when none is equipped.
 */
using Agora.Rtc;
using DG.Tweening;
using DG.Tweening.Core;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts;
using Scripts.Application.Models;
using SensorsAnalytics;
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// All widget lookups happen once in the constructor, so every child name it asks for must
    /// exist in the root component or construction fails.
    /// </summary>
    class PersonalContent : HomepageTabContent
    {
        GObject userHeadLoader = null;
        GTextField userName = null;
        GTextField iphone = null;
        GTextField uid = null;
        AppProxy appProxy = null;
        GComponent coinWidget = null;
        GTextField coinText = null;
        GGroup groupDot = null;
        GTextField mineText = null;
        GObject btnSettings = null;
        GObject btnScanQR = null;
        GComponent func1;
        GComponent func2;
        GComponent funcDev;
        Controller showPlayer3d;
        Scripts.Hotfix.Player3DProxy player3dProxy;
        HomepageProxy proxy;

        class PersonItem
        {

            PersonItem(FairyGUI.GComponent root)
            {

            }


        }

        public PersonalContent(FairyGUI.GComponent root)
            : base(root)
        {
            HotLog.Debug("Gennarate personal content");
            proxy = (Facade.RetrieveProxy("HomepageProxy") as HomepageProxy);
            scaleContent = root;
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            // Func1 opens the collection page and Func2 the 3D avatar entrance; Func_Dev only has
            // its red-dot controller driven in Refresh.
            func1 = root.GetChild("Func1").asCom;
            func1.RegisterClick(OnClickCollection, "clickhand");
            func2 = root.GetChild("Func2").asCom;
            func2.RegisterClick(OnClickPlayer3D, "clickhand");
            funcDev = root.GetChild("Func_Dev").asCom;
            mineText = root.GetChild("lblMine").asTextField;
            userHeadLoader = root.GetChild("Head").asCom;
            coinWidget = root.GetChild("coinWidget").asCom;
            coinText = (coinWidget.GetChild("value").asTextField);

            userName = (root.GetChild("userName").asTextField);
            iphone = (root.GetChildByPath("phone.value").asTextField);
            uid = (root.GetChildByPath("uid.value").asTextField);

            GButton btnEdit = (root.GetChild("btnEdit").asButton);
            groupDot = func1.GetChild("group_dot").asGroup;
            btnEdit.RegisterClick(Edit_Handler, "clickhand");
            showPlayer3d = root.GetController("show_player3d_entrance");
            player3dProxy = Facade.RetrieveProxy("Player3DProxy") as Scripts.Hotfix.Player3DProxy;
            // The View of each toolbar item is kept so ScaleContentImpl can counter-scale it
            // later.
            var settingsItem = new ToolbarItem(root.GetChild("btnSettings").asCom, "设置")
            {
                OnClick = OnSettingsButtonClicked
            };
            btnSettings = settingsItem.View;
            coinWidget.GetChild("btnCoin").RegisterClick(() =>
            {
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.ShowWindowAsync("PopupCoinDetail.Main", null, true);
                UniversalEventTrack.TrackCodingMineElementClick("coin");
            }, "clickhand");
            var scanQRItem = new ToolbarItem(root.GetChild("btnScanQR").asCom, "扫码")
            {
                OnClick = OnScanQRButtonClicked
            };
            btnScanQR = scanQRItem.View;
            // IsPhonePlatform returns true only when running in the Unity editor, so that is the
            // only case in which the scan button is shown.
            btnScanQR.visible = IsPhonePlatform();
        }

        static bool IsPhonePlatform()
        {
            if (UnityEngine.Application.isEditor) return true;
            return false;
        }

        /// <summary>
        /// Zero marks the rest position as not yet captured; TweenDot fills it once from the
        /// group's current y and reuses it on later activations.
        /// </summary>
        float originalPosY = 0;
        DG.Tweening.Sequence mTweenSequence;
        void TweenDot()
        {
            if (originalPosY == 0)
            {
                // With the group at y 200 on the first call, the rest position becomes 160 and the
                // loop bobs between 160 and 145.
                originalPosY = groupDot.position.y - 40;
            }
            var dis = 15;
            // Killing the previous sequence keeps repeated Activate calls from stacking tweens on
            // the same group, and the reset puts the group back at the rest point before the new
            // loop starts.
            mTweenSequence?.Kill();
            mTweenSequence = null;
            groupDot.position = new Vector2(groupDot.position.x, originalPosY);

            mTweenSequence = DOTween.Sequence();
            mTweenSequence.Append(DOTween.To(YModify, originalPosY, originalPosY - dis, 1f).SetEase(DG.Tweening.Ease.OutQuad));
            mTweenSequence.Append(DOTween.To(YModify, originalPosY - dis, originalPosY, 1f).SetEase(DG.Tweening.Ease.OutQuad));
            // -1 loops forever: one second up with OutQuad easing, one second back down.
            mTweenSequence.SetLoops(-1);
            mTweenSequence.Play();
        }


        /// <summary>
        /// Setter for both tweens; only y changes, and x is read fresh each time.
        /// </summary>
        private void YModify(float y)
        {
            groupDot.position = new Vector2(groupDot.position.x, y);
        }

        /// <summary>
        /// When the base scales the content, the label and both toolbar buttons are divided by the
        /// horizontal stretch so they keep their design size; a 750-wide design shown at 1500 gives
        /// ratio 2 and halves their scale.
        /// </summary>
        protected override float ScaleContentImpl(Vector2 design, Vector2 actual)
        {
            float scale = base.ScaleContentImpl(design, actual);
            if (1 != scale)
            {
                float ratio = (actual.x / design.x);
                mineText.scale /= ratio;
                btnSettings.scale /= ratio;
                btnScanQR.scale /= ratio;
            }
            return scale;


        }

        /// <summary>
        /// Copies account, id, nickname, avatar and coin total into the widgets; Activate calls it
        /// inside a try block, so an exception here becomes an Error status there.
        /// </summary>
        public void Refresh()
        {
            iphone.text = appProxy.UserInfo.account;
            uid.text = appProxy.UserInfo.id.ToString();
            userName.text = appProxy.UserInfo.childNickname.ToString();
            GObject headview = userHeadLoader.asCom.GetChild("icon");
            // A head loader that is a CustomGLoader is switched to multi-CDN loading before its
            // icon is set.
            if (headview is CustomGLoader loader) loader.useMultiCDN = true;
            // A null child avatar falls back to the proxy's default head icon.
            userHeadLoader.icon = appProxy.UserInfo.childAvatar ?? appProxy.DefaultHeadIcon;
            coinText.text = IDEGUI.Data.DataUser.GlobalTotalCoin.ToString();

            var funcDev_ctrl = funcDev.GetController("show_reddot");
            // Func_Dev's red dot is set to page 2; the null-conditional skips this when that
            // controller is absent.
            funcDev.GetController("show_reddot")?.SetSelectedIndex(2);
            {
                var temp = (proxy as HomepageProxy).model.Get<CollectionPageModel>();
                if (temp is CollectionPageModel page)
                {
                    var func1_ctrl = func1.GetController("show_reddot");
                    // The collection entry shows its red dot (page 1) when any role can be
                    // unlocked; the check runs only when the model holds a CollectionPageModel.
                    func1_ctrl.selectedIndex = page.HasAnyRoleCanUnlock() ? 1 : 0;
                }
            }
        }

        /// <summary>
        /// Opens the profile editor unless the homepage model blocks navigation, and tracks the
        /// click only when navigation happens.
        /// </summary>
        void Edit_Handler()
        {
            HomepageProxy homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            if (!homepageProxy.model.AllowNavigate("UserProfile")) return;
            Facade.NavigateView("UserProfile.Universal");
            UniversalEventTrack.TrackCodingMineElementClick("userInfo");
        }


        void OnClickPlayer3D(EventContext context)
        {
            var dic = appProxy.BuildCommonTrackProperties(false);
            // With equipment already loaded it navigates at once; otherwise it reloads the avatar
            // first.
            if (AvatarMgr.Instance.PlayerModel.CurretnEquip.Count > 0)
            {
                NavToCustomUI();
            }
            else
            {
                RetryInitAvatarThenEnterCustomUI();
            }

        }

        /// <summary>
        /// Gated by AllowNavigate like the other entrances; the analytics event is sent before
        /// navigating.
        /// </summary>
        void OnClickCollection(EventContext context)
        {
            HomepageProxy homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            if (!homepageProxy.model.AllowNavigate("OnClickCollection")) return;
            var dic = appProxy.BuildCommonTrackProperties(false);
            SensorsDataAPI.Track("u3d_charactercollection_entrance_click", dic);
            Facade.NavigateView("CollectionPage.Collection");
            UniversalEventTrack.TrackCodingMineElementClick("characterCollection");

        }
        void OnSettingsButtonClicked()
        {
            UIUtil.ShowSettingPanel();
            UniversalEventTrack.TrackCodingMineElementClick("set");
        }

        void OnScanQRButtonClicked()
        {
            Facade.NavigateView("ScanQRCodeView.Universal");
            UniversalEventTrack.TrackCodingMineElementClick("scanQR");
        }

        public override bool HandleNetworkError() => false;

        /// <summary>
        /// Whitelisted users see the 3D entrance (controller page 1) and start an avatar load that
        /// is not awaited, so the rest of activation proceeds while it runs.
        /// </summary>
        public override void Activate()
        {
            showPlayer3d.selectedIndex = player3dProxy.IsInWhiteList ? 1 : 0;
            if (player3dProxy.IsInWhiteList)
            {
                 InitAvararModel();
            }

            var dic0 = appProxy.BuildCommonTrackProperties(false);
            SensorsDataAPI.Track("u3d_charactercollection_entrance_show", dic0);
            // An exception from base activation or Refresh is logged and turned into an Error
            // status instead of aborting, so the dot animation, status update and background tasks
            // still start.
            RequestTask.Status result = RequestTask.Status.Success;
            try
            {
                base.Activate();
                Refresh();
            }
            catch (Exception e)
            {
                HotLog.Error(e.Message);
                result = RequestTask.Status.Error;
            }
            TweenDot();
            StatusItem.SetStatus(statusCtrl, null, result);
            AddTask(new HomepageLiveTask(this));
            AddTask(new HomepageUserProfileTask(this));
            UniversalEventTrack.TrackCodingMineShow();
        }

        /// <summary>
        /// Runs as async void from a click handler; if equipment is still empty after the reload,
        /// it only logs an error and stays on this page.
        /// </summary>
        async void RetryInitAvatarThenEnterCustomUI()
        {
            await InitAvararModel();
            if( AvatarMgr.Instance.PlayerModel.CurretnEquip.Count>0 )
            {
                NavToCustomUI();
            }
            else
            {
                Log.Error("[Player3D] 网络错误，没有装备");
            }
        }

        /// <summary>
        /// Each step awaits the previous one: the avatar manager is initialised and moved to the
        /// personal page before the proxy fetches the avatar, viewed shop list, shop info, cupboard
        /// and first-entry flag. The loading indicator is switched off on both the success path and
        /// the exception path.
        /// </summary>
        async FSTask InitAvararModel()
        {
            try
            {
                player3dProxy.TriggerWaitingLoaing(true);

                await AvatarMgr.Instance.Init();
                AvatarMgr.Instance.TransitToPersonalPage();
                await player3dProxy.GetInitAvatar(true);
                await player3dProxy.GetViewedShopList();
                await player3dProxy.RequestShopInfo();
                await player3dProxy.GetCupboardList();
                await player3dProxy.RequestFirstTimeEnterUI();
                player3dProxy.Track("avatar_images_show");
                if (player3dProxy.IsFirstTimeEnterUI)
                {
                    func2.GetTransition("flash").Play();
                }
                // Message priority: first entry, then new items on sale, then the default
                // greeting; it is blanked when the avatar camera is hidden.
                string msg = player3dProxy.IsFirstTimeEnterUI ? "恭喜你获得新形象，点我可以换装哦！" :
                player3dProxy.HasNewShopItem(ModelType.EXHIBITING_FOR_PURCHASING) ? "新服装上新，快来看看吧！" :
                "Hi, 小创客";
                if( !AvatarMgr.Instance.Camera.Visible )
                {
                    msg = "";
                }
                AvatarMgr.Instance.ShowMsg(msg);
               
                player3dProxy.TriggerWaitingLoaing(false);
            }
            catch (Exception e)
            {
                Log.Error(e);
                player3dProxy.TriggerWaitingLoaing(false);
            }
        }

        /// <summary>
        /// Also gated by AllowNavigate; passes 3 as the single view argument.
        /// </summary>
        async void NavToCustomUI()
        {
            HomepageProxy homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            if (!homepageProxy.model.AllowNavigate("NavToCustomUI")) return;
            Facade.NavigateView("PlayerCustomUI.3DPlayer",new object[] { 3 });
        }

        /// <summary>
        /// Touches the avatar manager only once it is initialised, clearing its message and hiding
        /// the camera that activation may have shown.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            if (AvatarMgr.Instance.IsInit)
            {
                AvatarMgr.Instance.ShowMsg("");
                AvatarMgr.Instance.Camera.Visible = false;
            }
        }


    }
}

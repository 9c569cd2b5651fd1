/*
 * Shows the user's name, avatar and coin count in the homepage profile block once its data is
 * loaded, and wires two clicks. The avatar click tracks a portrait click and sends
 * EVENT_HOMEPAGE_GOTO with 3, and the coin button opens the coin detail popup. SetContent reads
 * HomepageUserProfile from the HomepageProxy model, so it expects that proxy type.
 */
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    class HomepageUserProfileItem : StatusItem
    {
        private const string TAG = nameof(HomepageUserProfileItem);
        #region Fields

        private GTextField userNameText;
        GObject userHeadLoader;
        private GTextField userCoinText;

        #endregion

        #region Ctor

        public HomepageUserProfileItem(GComponent root) : base(root)
        {
            userNameText = root.GetChild("userName").asTextField;
            userHeadLoader = root.GetChild("userHead");
            userCoinText = root.GetChild("userCoin").asTextField;
            // The same userHead child is fetched again as a component, to reach its icon loader
            // and to register the click.
            var userHead = root.GetChild("userHead").asCom;
            var icon = userHead.GetChild("icon");
            
            //## load icon by urlcdn
            if ( icon is CustomGLoader)
            {
                // Loaders of any other type keep their default loading.
                var iconLoader = (CustomGLoader)icon;
                iconLoader.useMultiCDN = true;
            }
            userHead.RegisterClick(() =>
            {
                HotLog.LogTrack(TAG, $"Click User Head");
                UniversalEventTrack.TrackCodingMajorPortraitClick();
                Facade.SendNotification("EVENT_HOMEPAGE_GOTO", 3);
            }, "clickhand");
            root.GetChild("btnCoin").RegisterClick(() =>
            {
                HotLog.LogTrack(TAG, $"Click User Coin");
                Facade.ShowWindowAsync("PopupCoinDetail.Main", null, true);
            }, "clickhand");
        }

        #endregion

        #region Override_Method

        public override void SetStatus(IProxy proxy, RequestTask.Status status)
        {
            base.SetStatus(proxy, status);
            // The portrait show event is tracked on every Success status, including repeats.
            if(status == RequestTask.Status.Success)
            {
                UniversalEventTrack.TrackCodingMajorPortraitShow();
            }
        }

        protected override void SetContent(IProxy proxy)
        {
            var homeProxy = proxy as HomepageProxy;
            var data = homeProxy.model.Get<HomepageUserProfile>();

            // The name is passed through GetConstrainedString with a bound of 20 before it is
            // displayed.
            userNameText.text = UniversalUtils.GetConstrainedString(data.name, 20);
            userHeadLoader.icon = data.avatar;
            userCoinText.text = $"{data.coin}";
        }

        #endregion
    }
}

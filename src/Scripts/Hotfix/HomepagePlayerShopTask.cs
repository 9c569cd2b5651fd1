/*
 * Prepares the player's 3D avatar and shop data for the homepage. OnStart awaits InitAvatar, then
 * finishes or raises an error depending on the error code WebAPI.Instance holds once those calls
 * are done.
 */
using System;
using VeryFS.Utilities.Async;
using Log = VeryFS.Framework.App.Log;

namespace Scripts.Hotfix
{
    internal class HomepagePlayerShopTask : ViewRequestTask
    {
        public HomepagePlayerShopTask(object context) : base(context)
        {
        }

        protected override async FSTask OnStart()
        {
            var appProxy = this.Facade.RetrieveProxy(AppProxy.NAME) as AppProxy;
            await this.InitAvatar();

            if (WebAPI.Instance.errorCode == 0)
            {
                this.Finished();
            }
            else
            {
                this.Error("HomepagePlayerShopTask get data failed");
            }
        }

        /// <summary>
        /// Runs in sequence: the avatar manager is initialised and its camera hidden, then the
        /// initial avatar, shop info and summary are fetched. SendInitAvatar runs only when the
        /// proxy reports no initialised avatar, and the cupboard list comes last.
        /// </summary>
        async FSTask InitAvatar()
        {
            var player3DProxy = this.Facade.RetrieveProxy(Player3DProxy.NAME) as Player3DProxy;
            await AvatarMgr.Instance.Init();
            AvatarMgr.Instance.Camera.Visible = false;
            await player3DProxy.GetInitAvatar(false);
            player3DProxy.GetViewedShopList();
            player3DProxy.RequestFirstTimeEnterUI();
            await player3DProxy.RequestShopInfo();
            await player3DProxy.RequestPlayer3DSummary();
            if (!player3DProxy.IsInitAvatar) await player3DProxy.SendInitAvatar();
            await player3DProxy.GetCupboardList();
            Log.Info("[Player3d] HomepagePlayerShopTask InitAvatar done");
        }
    }
}

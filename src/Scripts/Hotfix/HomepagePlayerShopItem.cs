/*
 * Makes the player shop entry on the homepage clickable. A click does nothing when the homepage
 * model disallows the "NavToCustomUI" navigation. Otherwise it opens the 3D player customisation
 * view with argument 1 once the item's status is Success, and before that it shows a hint that
 * shop data is still being fetched.
 */
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    class HomepagePlayerShopItem : StatusItem
    {
        private const string TAG = nameof(HomepagePlayerShopItem);

        public HomepagePlayerShopItem(GComponent root) : base(root)
        {
            // onClick.Set replaces any earlier click listeners rather than adding another one.
            root.onClick.Set(() =>
            {
                var proxy = VeryFacade.Instance.RetrieveProxy(nameof(HomepageProxy)) as HomepageProxy;
                if (!proxy.model.AllowNavigate("NavToCustomUI"))
                {
                    return;
                }

                if (status == RequestTask.Status.Success)
                {
                    Facade.NavigateView("PlayerCustomUI.3DPlayer", new object [] { 1 });
                }
                else
                {
                    Facade.ShowHint("正在拉取商城数据，请稍等片刻吧", false);
                }
            });
        }

        public override void SetStatus(IProxy proxy, RequestTask.Status status)
        {
            base.SetStatus(proxy, status);
        }
    }
}

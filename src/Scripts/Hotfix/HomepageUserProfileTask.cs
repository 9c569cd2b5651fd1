/*
 * Builds the homepage profile from the app proxy's user info and the user's coin balance. Avatar
 * and name are filled locally in OnStart, and the coin comes from the bill-service reply. On
 * Success, the profile goes to the homepage model and the coin total to DataUser.
 */
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    internal class HomepageUserProfileTask : ViewRequestTask
    {
        public HomepageUserProfile data;        

        public HomepageUserProfileTask(object context) : base(context)
        {
        }

        protected override async FSTask OnStart()
        {
            var appProxy = this.Facade.RetrieveProxy(AppProxy.NAME) as AppProxy;
            this.data = new HomepageUserProfile();
            // A null or empty child avatar falls back to DefaultHeadIcon.
            this.data.avatar = !string.IsNullOrEmpty(appProxy.UserInfo.childAvatar)
                ? appProxy.UserInfo.childAvatar
                : appProxy.DefaultHeadIcon;
            this.data.name = appProxy.UserInfo.childNickname;

            var path = string.Format("/bill-service/v1/billAccount?userId={0}&currency=Coin", appProxy.UserId);
            this.Request(path, "", false);
        }
        
        protected override void OnResponse(ViewRequestResponse response)
        {
            // A non-zero error code leaves coin at its default value.
            if (response.errorCode == 0)
            {
                this.data.coin = response.data.ReadInt("num");
            }
            
        }

        protected override void OnStatusChanged(RequestTask.Status status)
        {
            if (status == Status.Success)
            {
                var proxy = this.Facade.RetrieveProxy(HomepageProxy.NAME) as HomepageProxy;
                proxy.model.Set(this.data);
                IDEGUI.Data.DataUser.GlobalTotalCoin = this.data.coin;
            }
        }
    }
}

/*
 * Fetches the homepage banner list for the current user and hands it to the homepage model.
 * OnStart creates an empty list and sends the request, OnResponse fills it from the reply JSON,
 * and OnStatusChanged publishes it.
 */
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    class HomepageBannerTask : ViewRequestTask
    {
        public HomepageBannerList data;

        public override bool addToFailedQueue
        {
            get => false;
        }

        public HomepageBannerTask(object context) : base(context)
        {
        }

        protected override async FSTask OnStart()
        {
            // Created before the request so that an Error or Failed outcome still publishes an
            // empty list rather than null.
            this.data = new HomepageBannerList();
            var appProxy = this.Facade.RetrieveProxy(AppProxy.NAME) as AppProxy;
            this.Request(string.Format("/einstein-logic/v3/banner?userId={0}&clientType=3", appProxy.UserId), "", true);
        }

        protected override void OnResponse(ViewRequestResponse response)
        {
            this.data.FromJson(response.data);
        }

        protected override void OnStatusChanged(RequestTask.Status status)
        {
            if (status == Status.Success || status == Status.Error || status == Status.Failed)
            {
                var proxy = this.Facade.RetrieveProxy(HomepageProxy.NAME) as HomepageProxy;
                proxy.model.Set(this.data);
            }
        }
    }
}

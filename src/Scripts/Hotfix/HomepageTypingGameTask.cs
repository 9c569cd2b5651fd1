/*
 * Fetches the typing-game entry for the homepage and publishes it to the homepage model whatever
 * the outcome. OnStart creates empty data and sends the request, and OnResponse fills it from the
 * reply JSON.
 */
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    class HomepageTypingGameTask : ViewRequestTask
    {
        public HomepageTypingGameData data;

        public override bool addToFailedQueue
        {
            get => false;
        }

        public HomepageTypingGameTask(object context) : base(context)
        {
        }

        protected override async FSTask OnStart()
        {
            this.data = new HomepageTypingGameData();
            this.Request("/edutainment-service/v1/home/typing-entry", "", true);
        }

        protected override void OnResponse(ViewRequestResponse response)
        {
            this.data.FromJson(response.data);
        }

        protected override void OnStatusChanged(RequestTask.Status status)
        {
            // On Error or Failed, the model still receives the empty object created in OnStart.
            if (status == Status.Success || status == Status.Error || status == Status.Failed)
            {
                var proxy = this.Facade.RetrieveProxy(HomepageProxy.NAME) as HomepageProxy;
                proxy.model.Set(this.data);
            }
        }
    }
}

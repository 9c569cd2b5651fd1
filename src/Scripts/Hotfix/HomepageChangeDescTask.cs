/*
 * Asks the server which of the app's defined subjects the current user has. It parses the reply
 * into a HomepageChangeDescData and stores it in the HomepageProxy model only when the task ends
 * in Success. OnStart must run before OnResponse, because it creates the data object that the
 * response is parsed into.
 */
using Scripts;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using LitJson;

namespace Scripts.Hotfix
{
    class HomepageChangeDescTask : ViewRequestTask
    {
        public HomepageChangeDescData data;
        public override bool addToFailedQueue => false;


        public HomepageChangeDescTask(object context) : base(context)
        {
        }

        protected override async VeryFS.Utilities.Async.FSTask OnStart()
        {
            data = new HomepageChangeDescData();
            var appPorxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var subjectIds = "";
            foreach (var item in SubjectsDefine.Subjects)
            {
                subjectIds += item.id.ToString() + ",";
            }
            // Drops the trailing comma: ids 3 and 21 give "3,21," and then "3,21". With no
            // subjects the list stays empty.
            subjectIds = subjectIds.TrimEnd(',');
            Request($"/einstein-logic/v1/hasSubjects?userId={appPorxy.UserId}&subjectIds={subjectIds}", "");
        }

        protected override void OnResponse(ViewRequestResponse response)
        {
            data.FromJson(response.data);
        }

        protected override void OnStatusChanged(Status status)
        {
            if (status == Status.Success)
            {
                var model = (Facade.RetrieveProxy("HomepageProxy") as HomepageProxy).model;
                model.Set(data);
            }
        }
    }
}

/*
 * Requests the activity lesson categories for the current user and a set of subject ids, and
 * stores the parsed result in the lesson proxy's model. OnStart looks up the lesson and app
 * proxies and builds the query URL. It shows a modal wait while the request goes through the
 * shared view task queue, then parses and stores the reply and reports Finished. A nonzero error
 * code or missing data reports Failed instead.
 */
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;
using LitJson;
using Scripts.Application;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 精品课程列表请求
    /// </summary>
    internal class RequestActivityCategoryTask : ViewRequestTask
    {
        /// <summary>
        /// Sent as one comma-joined query value; for example { 1, 3 } becomes subjectIds=1,3.
        /// </summary>
        int[] subjectIds;

        public RequestActivityCategoryTask(int[] subjectIds) : base()
        {
            this.subjectIds = subjectIds;


        }

        protected override async FSTask OnStart()
        {
            // Tracks whether the modal wait is open. The catch block then closes it only for
            // exceptions between show and close, not for ones from the proxy lookup or from
            // parsing after the wait was already closed.
            bool modalShown = false;
            try
            {
                LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

                string requestUrl = string.Format(string.Format("/einstein-logic/v2/activityLessonCategories?userId={0}&subjectIds={1}", appProxy.UserId, string.Join(",", subjectIds)));
                UIModule.ShowModalWait();
                modalShown = true;
                ViewRequestResponse data = await ViewTaskQueue.Instance.RequestAsync(requestUrl, "");
                UIModule.CloseModalWait();
                modalShown = false;
                if (data.errorCode == 0 && data.data != null)
                {
                    ActivityCategoryModel model = new ActivityCategoryModel();
                    model.FromJson(data.data);
                    lessonProxy.model.Set(model);

                    Finished();
                }
                else
                {
                    Failed();
                }

            }
            catch (System.Exception e)
            {
                // An exception is logged (the queue then fails the task) and the modal wait is
                // closed if still open.
                Error($"{e}");
                if (modalShown)
                {
                    UIModule.CloseModalWait();
                }
            }
        }
    }
}

/*
 * Requests the extended lessons of one category for the current user and stores the parsed
 * ActivityLessonModel in the lesson proxy's model. OnStart builds the query from the user id and
 * the three constructor values. It shows a modal wait around the request made through the shared
 * view task queue. It finishes on a zero error code with data, and fails otherwise.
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
    internal class RequestActivityLessonTask : ViewRequestTask
    {
        int categoryId;
        int subjectId;
        /// <summary>
        /// Used both in the query and in FromJson, so the model is parsed with the same category
        /// type the server was asked for.
        /// </summary>
        int categoryType;

        public RequestActivityLessonTask(int categoryId, int subjectId, int categoryType) : base()
        {
            this.categoryId = categoryId;
            this.subjectId = subjectId;
            this.categoryType = categoryType;
        }

        protected override async FSTask OnStart()
        {
            try
            {
                LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

                // The app id is fixed in the query; only the user, category, subject and category
                // type vary between requests.
                string requestUrl = string.Format(string.Format("/einstein-logic/v5/extended/lessons?userId={0}&categoryId={1}&subjectId={2}&categoryType={3}&appId=u3d", appProxy.UserId, categoryId, subjectId, categoryType));
                UIModule.ShowModalWait();
                ViewRequestResponse data = await ViewTaskQueue.Instance.RequestAsync(requestUrl, "");
                UIModule.CloseModalWait();
                if (data.errorCode == 0 && data.data != null)
                {
                    ActivityLessonModel model = new ActivityLessonModel();
                    model.FromJson(data.data, categoryType);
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
                // closed.
                Error($"{e}");
                UIModule.CloseModalWait();
            }
        }
    }
}

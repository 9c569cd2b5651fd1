/*
 * Requests the extended lesson categories for the current user and a set of subject ids, and
 * stores the parsed ExtendedCategoryModel in the lesson proxy's model. The request runs through
 * the shared view task queue behind a modal wait. A zero error code with data ends in Finished,
 * and anything else ends in Failed.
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
    /// 延展课程列表请求
    /// </summary>
    internal class RequestExtendedCategoryTask : ViewRequestTask
    {
        /// <summary>
        /// Joined with commas into one query value, so { 2, 5 } is sent as subjectIds=2,5 and an
        /// empty array sends an empty value; a null array throws inside the try and is caught.
        /// </summary>
        int[] subjectIds;

        public RequestExtendedCategoryTask(int[] subjectIds) : base()
        {
            this.subjectIds = subjectIds;    
        }

        protected override async FSTask OnStart()
        {
            try { 
                LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

                string requestUrl = string.Format(string.Format("/einstein-logic/v4/extendedLessonCategories?userId={0}&subjectIds={1}", appProxy.UserId, string.Join(",", subjectIds)));
                UIModule.ShowModalWait();
                ViewRequestResponse data = await ViewTaskQueue.Instance.RequestAsync(requestUrl, "");
                UIModule.CloseModalWait();
                if (data.errorCode == 0 && data.data != null)
                {
                    ExtendedCategoryModel model = new ExtendedCategoryModel();
                    model.FromJson(data.data);
                    lessonProxy.model.Set(model);

                    Finished();
                }else
                {
                    Failed();
                }
              
            }
            catch (System.Exception e)
            {
                // An exception is logged here (the queue then fails the task) and the modal wait
                // is closed.
                Error($"{e}");
                UIModule.CloseModalWait();
            }
        }
    }
}

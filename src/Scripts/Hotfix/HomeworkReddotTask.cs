/*
 * Fetches the homework red-dot state for the lesson subject that is current when the task is
 * built, stores it on that subject and passes it to the app proxy. The subject is captured in the
 * constructor, so a later change of current subject does not affect a task already created.
 * OnStart sends the request, or calls Finished at once when there is no subject. OnResponse
 * handles the reply. Equality and hash follow the captured subject.
 */
#region

using LitJson;
using VeryFS.Utilities.Async;

#endregion

namespace Scripts.Hotfix
{
    internal class HomeworkReddotTask : ViewRequestTask
    {
        private LessonSubject mSubject;

        /// <summary>
        /// Snapshot of the lesson model's CurrentSubject at construction; it may be null, which
        /// OnStart treats as nothing to request.
        /// </summary>
        public HomeworkReddotTask(object context) : base(context)
        {
            var lessonProxy = Facade.RetrieveProxy(LessonProxy.NAME) as LessonProxy;
            var subject = lessonProxy.model.CurrentSubject;
            mSubject = subject;
        }

        protected override async FSTask OnStart()
        {
            var app = (Facade.RetrieveProxy(AppProxy.NAME) as AppProxy);
            if (mSubject != null)
            {
                var args = new JsonData();
                args["userId"] = app.UserId;
                bool isFilterPythonCreation = await app.IsFilterSoftPython();
                var lessonProxy = Facade.RetrieveProxy(LessonProxy.NAME) as LessonProxy;
                lessonProxy.model.FillFilterData(args, mSubject, isFilterPythonCreation);

                Request("/einstein-logic/v2/reddot/quality/search", args);
            }
            else
            {
                Finished();
            }
        }

        protected override void OnResponse(ViewRequestResponse response)
        {
            if (response.errorCode == 0)
            {
                // Only a zero error code updates the subject, so on an error the previous
                // homeworkReddot and red-dot data stay as they were.
                mSubject.homeworkReddot = HomeworkReddot.TryParse(response.data);
                var proxy = (Facade.RetrieveProxy(AppProxy.NAME) as AppProxy);
                proxy.SetRedDotData(mSubject.homeworkReddot, mSubject.GetHomeworkClickTime(proxy.UserId));
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as HomeworkReddotTask;
            if (other != null)
            {
                // When either task has no subject, comparison falls back to base equality rather
                // than treating the two as equal.
                if (other.mSubject != null && mSubject != null)
                {
                    return other.mSubject.Equals(mSubject);
                }
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            if (mSubject == null)
            {
                return base.GetHashCode();
            }

            return mSubject.GetHashCode();
        }
    }
}

/*
 * Fetches the live classes tied to one course level and stores them in the lesson model. OnStart
 * reads user fields from AppProxy and posts the four ids with fixed flags to the live host. For
 * each entry under "infos" it builds a LiveClassInfo, files it in LessonRelatedLiveModel under
 * (templateId, courseLevel, unitSequence), and attaches a LiveCourseInfo carrying the same ids.
 */
using System;
using Scripts.Application;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class LessonLevelRelatedLiveTask : ViewRequestTask
    {
        private const string TAG = "LessonLevelRelatedLiveTask";

        /// <summary>
        /// The four ids are set once by the constructor, and they are the only fields that Equals
        /// and GetHashCode read.
        /// </summary>
        public int templateId;
        public int courseLevel;
        public int subjectId;
        public int ccId;

        public LessonLevelRelatedLiveTask(object context, int templateId, int courseLevel, int subjectId, int ccId) : base(context)
        {
            this.templateId = templateId;
            this.courseLevel = courseLevel;
            this.subjectId = subjectId;
            this.ccId = ccId;
        }

        public override int GetHashCode()
        {
            // XORs the four int hashes, which for int are the values themselves: templateId 1,
            // courseLevel 2, subjectId 3 and ccId 0 give 1^2^3^0 = 0. Tasks that are equal under
            // Equals share all four ids, so they get the same hash.
            return templateId.GetHashCode() ^ courseLevel.GetHashCode() ^ subjectId.GetHashCode() ^ ccId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            LessonLevelRelatedLiveTask task = obj as LessonLevelRelatedLiveTask;
            if(task != null)
            {
                return task.courseLevel == courseLevel && task.templateId == templateId && task.subjectId == subjectId && task.ccId == ccId;
            }
            else
            {
                // An object of another type falls back to the base comparison instead of returning
                // false.
                return base.Equals(obj);
            }
        }

        protected async override FSTask OnStart()
        {

            HotLog.LogTrack(LessonLevelRelatedLiveTask.TAG, $"请求Unit关联的直播数据 subject:{subjectId}, courseLevel:{courseLevel}");
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var proxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;

            string url = $"/live-api/v1/auth/live/unitListLive";
            var param = new JsonData();
            param["userId"] = appProxy.UserId;
            param["role"] = 2;
            param["nickName"] = appProxy.UserInfo.childNickname;
            param["avatar"] = appProxy.Avatar;
            param["subject"] = subjectId;
            // ccId is sent under the key courseCategoryId, and the same value goes into each
            // LiveCourseInfo below.
            param["courseCategoryId"] = ccId;
            param["courseLevel"] = courseLevel;
            param["templateId"] = templateId;

            param["futureContainPre"] = 1;
            param["supportCommonXiaoban"] = 1;
            param["supportCommonDaban"] = 1;

            var response = await RequestAsync(url, param, WebAPI.Instance.LiveHost);
            // A non-zero errorCode, null data, or a missing or empty "infos" leaves the model
            // untouched, and the task still reaches Finished.
            if (response.errorCode == 0)
            {
                var data = response.data;
                if (data != null)
                {
                    if (data.ContainsKey("infos"))
                    {
                        var lessonInfos = data["infos"];
                        if (lessonInfos != null && lessonInfos.Count > 0)
                        {
                            var relatedLiveModel = proxy.model.Get<LessonRelatedLiveModel>();

                            for (int i = 0; i < lessonInfos.Count; i++)
                            {
                                var info = lessonInfos[i]["info"];
                                var liveInfo = new LiveClassInfo(info);

                                // Entries without a "unitSequence" key fall back to 0, so all of
                                // them share that key in the model.
                                int unitSequence = 0;
                                if (lessonInfos[i].ContainsKey("unitSequence"))
                                {
                                    unitSequence = (int)lessonInfos[i]["unitSequence"];
                                }

                                relatedLiveModel.Set(templateId, courseLevel, unitSequence, liveInfo);

                                // The course info repeats the task's ids plus this entry's
                                // unitSequence, so each live class carries the level and unit it
                                // was fetched for.
                                LiveCourseInfo course = new LiveCourseInfo();
                                course.subject = subjectId;
                                course.courseCategoryId = ccId;
                                course.courseLevel = courseLevel;
                                course.templateId = templateId;
                                course.unitSequence = unitSequence;
                                liveInfo.courseInfo = course;
                            }
                        }
                    }
                }
            }

            // Reached on every branch, including failed requests, so the task completes whether or
            // not any data arrived.
            Finished();
        }
    }
}

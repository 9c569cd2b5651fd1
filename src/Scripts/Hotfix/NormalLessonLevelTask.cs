/*
 * Loads the unit list for one course level and appends it to the cached detail model of its
 * subject and course category. OnStart first gets or creates that NormalLessonLevelsModel, then
 * requests the units for levelId. For each returned item it parses a LessonLevel, stamps the
 * task's templateId on it, adds it to the model and sends EVT_LESSON_LEVEL_DETAIL_DATA_ACK.
 */
using System;
using Scripts.Application;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    class NormalLessonLevelTask : ViewRequestTask
    {
        private const string TAG = "NormalLessonLevelTask";

        public int subjectId;
        public int ccId;
        public int templateId;
        public int levelId;
        public bool isLiveRequest;

        public NormalLessonLevelTask(object context, int subjectId, int ccId, int templateId, int levelId) : base(context)
        {
            this.subjectId = subjectId;
            this.ccId = ccId;
            this.templateId = templateId;
            this.levelId = levelId;
        }

        protected async override FSTask OnStart()
        {
            HotLog.LogTrack(TAG, $"请求课程详情数据 templateId:{templateId}, levelId:{levelId}");
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var proxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;

            var lessonCache = proxy.model.lessonDataCache;
            var lessonDetailData = lessonCache.GetDetail(subjectId, ccId);
            // The cache entry is created before the request, so it exists for (subjectId, ccId)
            // even when the request fails or returns nothing.
            if (lessonDetailData == null)
            {
                HotLog.LogTrack(TAG, $"NormalLessonLevelsModel set {subjectId},{ccId}");
                lessonDetailData = new NormalLessonLevelsModel();
                lessonCache.SetLessonDetail(subjectId, ccId, lessonDetailData);
            }

            // levelId is sent as the courseIds query value; NormalLessonFrameTask passes a frame
            // level's courseId here.
            string url = $"/einstein-logic/v5/units?userId={appProxy.UserId}&courseIds={levelId}&pages=homework,levelUnitList&appId=u3d&getLive=true";

            var response = await RequestAsync(url);
            if(response.errorCode == 0)
            {
                var data = response.data;
                if (data != null && data.IsArray &&data.Count > 0)
                {

                    foreach(JsonData item in data)
                    {
                        LessonLevel lessonLevel = new LessonLevel();
                        lessonLevel.FromJson(item);
                        // templateId is set after FromJson, so the task's value overrides whatever
                        // the parse left in that field.
                        lessonLevel.templateId = templateId;
                        lessonDetailData?.Add(lessonLevel);
                        // One notification is sent per level, as soon as that level is added,
                        // rather than once after the loop.
                        proxy.Facade.SendNotification(HotEvents.EVT_LESSON_LEVEL_DETAIL_DATA_ACK, lessonLevel);
                    }

                }
            }
            Finished();
        }

        protected override void OnStatusChanged(Status status)
        {
            if(status == Status.Success)
            {
            }
        }

        public override int GetHashCode()
        {
            // Sums two of the four ids: templateId 3 and levelId 7 give 10, and so do 5 and 5.
            // Tasks equal under Equals match on both ids, so they still share a hash.
            return templateId.GetHashCode() + levelId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            NormalLessonLevelTask NormalLessonCourseTask = obj as NormalLessonLevelTask;
            if (NormalLessonCourseTask != null)
            {
                return NormalLessonCourseTask.subjectId == subjectId
                    && NormalLessonCourseTask.ccId == ccId
                    && NormalLessonCourseTask.levelId == levelId
                    && NormalLessonCourseTask.templateId == templateId;
            }
            else
            {
                return base.Equals(obj);
            }
        }
    }
}

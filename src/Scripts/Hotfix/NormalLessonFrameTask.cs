/*
 * Requests the course frame for a set of subjects and course categories and publishes it to the
 * lesson model. OnStart builds JSON arrays from subjectIds and ccIds, adds the optional filters
 * and awaits the request, keeping either the parsed NormalLessonFrameModel or an empty one.
 * OnStatusChanged then stores that model as the current frame and in the cache. When the task was
 * built with LessonDetailRequestParams, it also queues a NormalLessonLevelTask for the matching
 * level.
 */
using System;
using LitJson;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using PureMVC.Patterns;
using System.Linq;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    class NormalLessonFrameTask: ViewRequestTask
    {
        private const string TAG = "NormalLessonFrameTask";

        private NormalLessonFrameModel data;
        /// <summary>
        /// Order matters here: Equals compares both arrays element by element, and only the first
        /// element of each is used as the cache key.
        /// </summary>
        public int[] subjectIds;
        public int[] ccIds;
        /// <summary>
        /// The filters are set only by the first constructor and are sent only when non-null.
        /// </summary>
        private JsonData filterContentTypes;
        private JsonData filterUnitShowTypes;

        /// <summary>
        /// Set only by the second constructor; when present, a successful frame load chains into a
        /// level detail request.
        /// </summary>
        private LessonDetailRequestParams detailRequestParams;

        public NormalLessonFrameTask(object context, int[] subjectIds, int[] ccIds, JsonData filterContentTypes = null, JsonData filterUnitShowTypes = null) : base(context)
        {
            this.subjectIds = subjectIds;
            this.ccIds = ccIds;
            this.filterContentTypes = filterContentTypes;
            this.filterUnitShowTypes = filterUnitShowTypes;
        }

        public NormalLessonFrameTask(object context, int[] subjectIds, int[] ccIds, LessonDetailRequestParams drp) : base(context)
        {
            this.subjectIds = subjectIds;
            this.ccIds = ccIds;
            this.detailRequestParams = drp;
        }

        protected override async FSTask OnStart()
        {
            HotLog.LogTrack(TAG, "请求课程框架数据 subjectIds:" + String.Join(", ", subjectIds));
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            string url = $"/einstein-logic/v5/courseList";

            var subjectIdsData = new JsonData();
            // Fixing the type up front keeps the field a JSON array even when subjectIds has no
            // elements.
            subjectIdsData.SetJsonType(JsonType.Array);
            foreach (var subjectId in subjectIds)
            {
                subjectIdsData.Add(subjectId);
            }
            var ccIdsData = new JsonData();
            ccIdsData.SetJsonType(JsonType.Array);
            foreach (var ccId in ccIds)
            {
                ccIdsData.Add(ccId);
            }

            var param = new JsonData
            {
                ["userId"] = appProxy.UserId,
                ["subjectIds"] = subjectIdsData,
                ["courseCategoryIds"] = ccIdsData,
                ["appId"] = "u3d"
            };

            if (this.filterContentTypes != null)
            {
                param["filterContentTypes"] = this.filterContentTypes;
            }

            if (this.filterUnitShowTypes != null)
            {
                param["filterUnitShowTypes"] = this.filterUnitShowTypes;
            }

            var response = await RequestAsync(url, param);

            // data is reset before the response is checked, so after an error or a null payload it
            // holds an empty model rather than an earlier result or null.
            data = new NormalLessonFrameModel();
            if (response.errorCode == 0 && response.data != null)
            {
                var lessonFrameData = new NormalLessonFrameModel();
                lessonFrameData.FromJson(response.data);
                data = lessonFrameData;
            }
            Finished();
        }

        protected override void OnStatusChanged(Status status)
        {
            if (status == Status.Success)
            {
                var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                lessonProxy.model.Set<NormalLessonFrameModel>(data);
                // Only index 0 of each array keys the cache, so both arrays need at least one
                // element; with subjectIds {2, 5}, the frame is cached under subject 2 alone.
                int subject = subjectIds[0];
                int ccId = ccIds[0];
                lessonProxy.model.lessonDataCache.SetLessonFrame(subject, ccId, data);
                if (detailRequestParams != null)
                {
                    var drp = detailRequestParams;
                    // Finds the level for drp.templateId and drp.courseLevel in the frame just
                    // received. Its courseId becomes the levelId of the queued detail task, and
                    // nothing is queued when no level matches.
                    var frameLevel = data.GetLevelFrameBySequence(drp.templateId, drp.courseLevel);
                    if (frameLevel != null)
                    {
                        ViewTaskQueue.Instance.Add(new NormalLessonLevelTask(this, drp.subjectId, drp.courseCategoryId, drp.templateId, frameLevel.courseId), true);
                    }
                }
            }
        }

        public override int GetHashCode()
        {
            return subjectIds.GetHashCode() ^ ccIds.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            NormalLessonFrameTask frameTask = obj as NormalLessonFrameTask;
            if (frameTask != null)
            {
                // SequenceEqual compares in order, so {1, 2} and {2, 1} count as different tasks.
                return frameTask.subjectIds.SequenceEqual(this.subjectIds) && frameTask.ccIds.SequenceEqual(this.ccIds);
            }
            else
            {
                return base.Equals(obj);
            }
        }
    }

    class LessonDetailRequestParams
    {
        public int subjectId;
        public int courseCategoryId;
        public int templateId;
        public int courseLevel;
    }
}

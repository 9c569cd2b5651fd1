/*
 * Requests the homework-page level list for a lesson subject and parses the reply into a
 * MyWorksTemplateLevelModel exposed through data. The constructor copies the subject's ids and
 * gathers the distinct course category ids from all of its cc data up front, and OnStart sends
 * them with fixed page and app flags. For the AC subject, when the app's soft-Python filter is on,
 * content-type and unit-show-type filters keyed by that subject id are added.
 */
#region

using System.Collections.Generic;
using LitJson;
using VeryFS.Utilities.Async;

#endregion

namespace Scripts.Hotfix
{
    internal class MyWorksTemplateLevelTask : ViewRequestTask
    {
        public MyWorksTemplateLevelModel data;
        public LessonSubject subject;

        /// <summary>
        /// Equality and hash depend only on subject, so two tasks for the same subject match. Both
        /// methods call into subject, so it must not be null.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as MyWorksTemplateLevelTask;
            if (other != null)
            {
                return this.subject.Equals(other.subject);
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return this.subject.GetHashCode();
        }

        private List<int> subjectIds = new List<int>();
        private List<int> ccIds = new List<int>();

        public MyWorksTemplateLevelTask(LessonSubject subject)
        {
            this.subject = subject;
            // The Contains check keeps each category id once, in first-seen order. For example,
            // ccIds [3,4] and [4,5] give [3,4,5].
            this.subjectIds.AddRange(subject.subjectIds);
            foreach (var ccDataItem in subject.ccDatas)
            {
                foreach (int id in ccDataItem.ccIds)
                {
                    if (!ccIds.Contains(id))
                    {
                        ccIds.Add(id);
                    }
                }
            }
        }

        protected override async FSTask OnStart()
        {
            var app = (Facade.RetrieveProxy(AppProxy.NAME) as AppProxy);
            // A new model is made on each start, so a second run does not add to an earlier
            // result.
            data = new MyWorksTemplateLevelModel();
            // 我的作品-课程列表
            var request = "/einstein-logic/v5/levelList";


            var args = new JsonData();
            args["userId"] = app.UserId;
            args["subjectIds"] = LessonProxy.ToJsonArray(subjectIds);
            args["courseCategoryIds"] = LessonProxy.ToJsonArray(ccIds);
            args["getUnitIds"] = "false";

            args["showPage"] = "homework";

            args["appId"] = "u3d";

            bool isFilterPythonCreation = await app.IsFilterSoftPython();
            bool IsFilterGoString = isFilterPythonCreation;
            // Only the first subject id decides the AC branch, so subjectIds must be non-empty or
            // this line throws.
            if (subject.subjectIds[0] == (int)eSubjectType.AC)
            {
                if (IsFilterGoString)
                {
                    var FilterContentTypes = new JsonData();
                    FilterContentTypes.SetJsonType(JsonType.Array);
                    FilterContentTypes.Add("SOFT_PROJECT");
                    FilterContentTypes.Add("CONTEST");
                    FilterContentTypes.Add("STAGE");
                    var filterContentTypeData = new JsonData();
                    filterContentTypeData[$"{(int)eSubjectType.AC}"] = FilterContentTypes;
                    args["filterContentTypes"] = filterContentTypeData;

                    var FilterUnitShowTypes = new JsonData();
                    FilterUnitShowTypes.SetJsonType(JsonType.Array);
                    FilterUnitShowTypes.Add((int)eFilterUnitShowType.Normal);
                    var filterUnitShowTypeData = new JsonData();
                    filterUnitShowTypeData[$"{(int)eSubjectType.AC}"] = FilterUnitShowTypes;
                    args["filterUnitShowTypes"] = filterUnitShowTypeData;
                }
            }

            Request(request, args);
        }

        /// <summary>
        /// No error code is checked here; the response data goes to the model as it arrives.
        /// </summary>
        protected override void OnResponse(ViewRequestResponse response)
        {
            data.FromJson(response.data);
        }
    }
}

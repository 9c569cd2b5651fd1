/*
 * Fetches the extended lessons related to one unit, identified by subject, template id and course
 * level, and merges them into the lesson proxy's RelatedExtendCourseModel. Tasks with the same
 * three values are equal and hash alike. OnStart awaits the request itself, updates card states,
 * and then calls Finished whatever the response was. Returned lessons with a positive unit id are
 * added to the model. Stored courses for the same template and level that the reply no longer
 * lists are marked DONE, and all of them are marked DONE when the list is null.
 */
#region

using System.Collections.Generic;
using LitJson;
using VeryFS.Utilities.Async;

#endregion

namespace Scripts.Hotfix
{
    public class RelatedExtendCourseTask : ViewRequestTask
    {
        private const string TAG = "RelatedExtendCourseTask";
        private int subjectId;
        private int templateId;
        private int courseLevel;

        public RelatedExtendCourseTask(object context, int subjectId, int templateId, int courseLevel) : base(context)
        {
            this.subjectId = subjectId;
            this.templateId = templateId;
            this.courseLevel = courseLevel;
        }

        public override int GetHashCode()
        {
            // Sum of the three hashes, which for ints is the sum of the values; for example, 2, 10
            // and 3 give 15. Different triples can collide, but Equals still tells them apart.
            return subjectId.GetHashCode() + templateId.GetHashCode() + courseLevel.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as RelatedExtendCourseTask;
            if (other != null)
            {
                return other.subjectId == subjectId && other.templateId == templateId &&
                       other.courseLevel == courseLevel;
            }

            return base.Equals(obj);
        }

        protected override async FSTask OnStart()
        {
            HotLog.LogTrack(TAG, $"请求Unit关联的准备课数据 subject:{subjectId}, courseLevel:{courseLevel}");
            var app = Facade.RetrieveProxy(AppProxy.NAME) as AppProxy;
            var lessonProxy = Facade.RetrieveProxy(LessonProxy.NAME) as LessonProxy;

            var url = string.Format(
                "/einstein-logic/v1/relatedExtendedLesson?userId={0}&subjectId={1}&templateId={2}&courseLevel={3}",
                app.UserId, subjectId, templateId, courseLevel);

            var response = await RequestAsync(url, "");

            if (response.errorCode == 0)
            {
                var data = response.data;
                if (data != null && data.ContainsKey("extendedLesson"))
                {
                    var relatedModel = lessonProxy.model.Get<RelatedExtendCourseModel>();
                    var extendedLesson = data["extendedLesson"];
                    if (extendedLesson != null && extendedLesson.IsArray)
                    {
                        var relatedUnitSequenceList = new List<int>();
                        foreach (JsonData item in extendedLesson)
                        {
                            var lessonData = new LessonData();
                            lessonData.Parse(item);
                            // A lesson matching the app's current learning unit is shown as DONE
                            // when that unit's finishFlag is set, overriding the status parsed
                            // from the server.
                            var learningUnitModel = app.GetLearningUnit();
                            if (learningUnitModel != null
                                && lessonData.unitId == learningUnitModel.unitId
                                && learningUnitModel.finishFlag)
                            {
                                lessonData.cardStatus = "DONE";
                            }

                            // Lessons with a non-positive unit id are skipped and their sequence
                            // is not recorded, so stored courses sharing that sequence can be
                            // marked DONE below.
                            if (lessonData.unitId > 0)
                            {
                                relatedUnitSequenceList.Add(lessonData.relatedUnitSequence);
                                relatedModel.Add(lessonData);
                            }
                        }

                        // Any stored course whose relatedUnitSequence is missing from this reply
                        // is treated as completed.
                        var items = relatedModel.GetExtendCourses(templateId, courseLevel);
                        foreach (var item in items)
                        {
                            if (!relatedUnitSequenceList.Contains(item.relatedUnitSequence))
                            {
                                item.cardStatus = "DONE";
                            }
                        }
                    }
                    else if (extendedLesson == null)
                    {
                        // Reached only when extendedLesson is null. A non-null value that is not
                        // an array skips both branches and changes nothing.
                        var items = relatedModel.GetExtendCourses(templateId, courseLevel);
                        foreach (var item in items)
                        {
                            item.cardStatus = "DONE";
                        }
                    }
                }
            }

            Finished();
        }
    }
}

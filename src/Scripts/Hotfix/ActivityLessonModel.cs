/*
 * Turns a JSON array into LessonLevelUnitData entries, parsing each with its own FromJson and
 * tagging it with the given categoryType, then appends them to mLessons after any entries already
 * there.
 */
using System.Collections.Generic;
using VeryFS.Framework.App;
using LitJson;


namespace Scripts.Hotfix
{
	public class ActivityLessonModel : Model
    {
        public List<LessonLevelUnitData> mLessons = new List<LessonLevelUnitData>();

        public void FromJson(JsonData data,int categoryType)
        {
            for (int i = 0; i < data.Count; i++)
            {
                LessonLevelUnitData lessonData = new LessonLevelUnitData();
                lessonData.FromJson(data[i]);
                lessonData.categoryType = categoryType;
                mLessons.Add(lessonData);
            }
        }
    }
}

/*
 * Reads a profile summary of counters and two optional entrance objects from LitJson data. Each
 * counter is cast only when its key is present. Each entrance object is created and parsed only
 * when its key is present. Absent data therefore leaves a counter at 0 and an entrance at null, or
 * at whatever an earlier call stored on the same instance.
 */
using System;
using LitJson;

namespace Scripts.Hotfix
{
    public class ProfileData
    {
        public int amount;
        public ExtendedLessonEntrance extendedLessonEntrance = null;
        public int homeworkTotalCount;
        public int creativeTotalCount;
        public int mistakeQuestionBookCount; // 错题本
        public int zxkHomeworkTotalCount;
        public int zxkMistakeQuestionBookCount;
        public int scratchMortonHomeworkCount; // Scratch作品总数
        public int pythonMortonHomeworkCount; // Python作品总数
        public int hardwareHomeworkCount;
        public int mortonMistakesBookCount;
        public int zyczTotalCount;
        public ActivityLessonEntrance activityLessonEntrance = null;
        
        /// <summary>
        /// A cast that throws, such as a count that is not an integer, stops the parse. Fields read
        /// before it keep their new values, later ones are untouched, and the result is false.
        /// </summary>
        public bool TryParse(JsonData jsonData)
        {
            try
            {
                if (jsonData.ContainsKey("amount")) amount = (int)jsonData["amount"];
                if (jsonData.ContainsKey("extendedLessonEntrance"))
                {
                    // The entrance object is assigned before it is parsed and its TryParse result
                    // is not checked, so a present key leaves a non-null field even when the inner
                    // parse fails.
                    extendedLessonEntrance = new ExtendedLessonEntrance();
                    extendedLessonEntrance.TryParse(jsonData["extendedLessonEntrance"]);
                }
                if (jsonData.ContainsKey("homeworkTotalCount")) homeworkTotalCount = (int)jsonData["homeworkTotalCount"];
                if (jsonData.ContainsKey("creativeTotalCount")) creativeTotalCount = (int)jsonData["creativeTotalCount"];
                if (jsonData.ContainsKey("mistakeQuestionBookCount")) mistakeQuestionBookCount = (int)jsonData["mistakeQuestionBookCount"];
                
                if (jsonData.ContainsKey("zxkHomeworkTotalCount")) zxkHomeworkTotalCount = (int)jsonData["zxkHomeworkTotalCount"];
                if (jsonData.ContainsKey("zxkMistakeQuestionBookCount")) zxkMistakeQuestionBookCount = (int)jsonData["zxkMistakeQuestionBookCount"];
                if (jsonData.ContainsKey("scratchMortonHomeworkCount")) scratchMortonHomeworkCount = (int)jsonData["scratchMortonHomeworkCount"];
                if (jsonData.ContainsKey("pythonMortonHomeworkCount")) pythonMortonHomeworkCount = (int)jsonData["pythonMortonHomeworkCount"];
                if (jsonData.ContainsKey("hardwareHomeworkCount")) hardwareHomeworkCount = (int)jsonData["hardwareHomeworkCount"];
                if (jsonData.ContainsKey("mortonMistakesBookCount")) mortonMistakesBookCount = (int)jsonData["mortonMistakesBookCount"];
                if (jsonData.ContainsKey("zyczTotalCount")) zyczTotalCount = (int)jsonData["zyczTotalCount"];
                if (jsonData.ContainsKey("activityLessonEntrance"))
                {
                    // As with the extended entrance, the object is stored before parsing, so it
                    // stays set whatever its TryParse returns.
                    activityLessonEntrance = new ActivityLessonEntrance();
                    activityLessonEntrance.TryParse(jsonData["activityLessonEntrance"]);
                }
                
                return true;
            }
            catch (Exception e)
            {
                HotLog.Debug("ProfileData TryParse error : " + e.Message);
                return false;
            }
        }
    }
}

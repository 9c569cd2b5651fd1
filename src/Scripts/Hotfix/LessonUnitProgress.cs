/*
 * Tracks a unit's learning progress from per-chapter completion percentages. FromJson reads the
 * summary counts. When a chapter array is present, it then rebuilds completeChapter, totalChapter
 * and completePercent from that array through UpdateFromChapterPercents. That method and the query
 * helpers count only chapters that are not hidden and whose type is LEARNING_LINK or PRACTICE.
 */
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class LessonCompletePercent
    {
        public int chapterId = 0;
        public string chapterType = "";
        public int completePercent = 0;
        public bool hide = false;

        public void FromJson(JsonData json)
        {
            chapterId = json.ReadInt("chapterId", 0);
            chapterType = json.ReadString("chapterType", "");
            completePercent = json.ReadInt("completePercent", 0);
            hide = json.ReadBool("hide", false);
        }

        public JsonData ToJson()
        {
            JsonData json = new JsonData();
            json["chapterId"] = chapterId;
            json["chapterType"] = chapterType;
            json["completePercent"] = completePercent;
            json["hide"] = hide;

            return json;
        }
    }


    public class LessonUnitProgress
    {
        public int completeChapter = 0;
        public int completePercent = 0;
        public int totalChapter = 0;

        /// <summary>
        /// Starts as an empty array rather than null; IsFinished and GetVisibleLearnChapters index
        /// it without checking for null.
        /// </summary>
        public LessonCompletePercent[] chapterCompletePercents = new LessonCompletePercent[0];

        public void FromJson(JsonData json)
        {
            completeChapter = json.ReadInt("completeChapter", 0);
            completePercent = json.ReadInt("completePercent", 0);
            totalChapter = json.ReadInt("totalChapter", 0);

            // Without this key the array keeps its previous contents, and the summary values just
            // read stand as sent.
            if (json.ContainsKey("chapterCompletePercents"))
            {
                var chapterCompletePercentsJsonArray = json["chapterCompletePercents"];
                if (chapterCompletePercentsJsonArray != null)
                {
                    chapterCompletePercents = new LessonCompletePercent[chapterCompletePercentsJsonArray.Count];
                    for (var i = 0; i < chapterCompletePercentsJsonArray.Count; i++)
                    {
                        chapterCompletePercents[i] = new LessonCompletePercent();
                        chapterCompletePercents[i].FromJson(chapterCompletePercentsJsonArray[i]);
                    }
                    // Recomputes the counts just read, this time from the array.
                    UpdateFromChapterPercents();
                }
            }
        }

        public JsonData ToJson()
        {
            JsonData json = new JsonData();

            json["completeChapter"] = completeChapter;
            json["completePercent"] = completePercent;
            json["totalChapter"] = totalChapter;

            if (chapterCompletePercents != null && chapterCompletePercents.Length != 0)
            {
                JsonData jsonArray = new JsonData();
                jsonArray.SetJsonType(JsonType.Array);

                for (var i = 0; i < chapterCompletePercents.Length; i++)
                {
                    jsonArray.Add(chapterCompletePercents[i].ToJson());
                }

                json["chapterCompletePercents"] = jsonArray;
            }
            
            return json;
        }

        /// <summary>
        /// completeChapter and totalChapter restart at zero. completePercent is overwritten only by
        /// a qualifying chapter, so with none it keeps its earlier value.
        /// </summary>
        public void UpdateFromChapterPercents()
        {
            completeChapter = 0;
            totalChapter = 0;

            if (chapterCompletePercents == null) return;

            LessonCompletePercent lastLearnChapter = null;
            for (var i = 0; i < chapterCompletePercents.Length; i++)
            {
                LessonCompletePercent chapterObj = chapterCompletePercents[i];
                if (chapterObj.hide)
                {
                    continue;
                }
                if (chapterObj.chapterType != "LEARNING_LINK" && chapterObj.chapterType != "PRACTICE")
                {
                    continue;
                }
                totalChapter++;

                int percent = chapterObj.completePercent;
                //出现completePercent>0情况，或前一章节已学完，采用并统计
                if (percent > 0 || (lastLearnChapter != null && lastLearnChapter.completePercent >= 100))
                {
                    // A chapter is taken once it has progress or follows a fully completed counted
                    // chapter. Example: percents 100, 40, 0 give totalChapter 3, completeChapter 1
                    // and completePercent 40, because the third chapter has no progress and
                    // follows one at 40. Percents 100, 0 give completePercent 0, for the chapter
                    // now in progress.
                    completePercent = percent;
                    if (percent >= 100)
                    {
                        completeChapter++;
                    }
                }

                // Updated only for counted chapters, so hidden or other-typed chapters in between
                // do not break the link to the previous learning chapter.
                lastLearnChapter = chapterObj;
            }
        }
        
        //是否已学习完成,用于练习展示
        public bool IsFinished()
        {
            // Returns true when all counted chapters have reached 100, including when no chapter
            // counts at all; hidden or other-typed chapters never block it.
            for (var i = 0; i < chapterCompletePercents.Length; i++)
            {
                LessonCompletePercent chapterObj = chapterCompletePercents[i];
                if (chapterObj.hide)
                {
                    continue;
                }
                if (chapterObj.chapterType != "LEARNING_LINK" && chapterObj.chapterType != "PRACTICE")
                {
                    continue;
                }
 
                if (chapterObj.completePercent < 100) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a new list on each call, in array order, so callers may change it without
        /// affecting this object.
        /// </summary>
        public List<LessonCompletePercent> GetVisibleLearnChapters()
        {
            List<LessonCompletePercent> chapterObjs = new List<LessonCompletePercent>();
            for (var i = 0; i < chapterCompletePercents.Length; i++)
            {
                LessonCompletePercent chapterObj = chapterCompletePercents[i];
                if (chapterObj.hide)
                {
                    continue;
                }
                if (chapterObj.chapterType != "LEARNING_LINK" && chapterObj.chapterType != "PRACTICE")
                {
                    continue;
                }
                chapterObjs.Add(chapterObj);
            }

            return chapterObjs;
        }
        
        //是否已学习作业,用于作业展示
        public bool IsAnyLearnChapterStudied()
        {
            // Uses the same filter as IsFinished; an empty result gives false.
            var chapterObjs = GetVisibleLearnChapters();
            foreach (var chapterObj in chapterObjs)
            {
                if (chapterObj.completePercent > 0) return true;
            }

            return false;
        }
    }
}

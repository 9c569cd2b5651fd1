/*
 * Reads a unit's progress from a server JSON object: the unit id, OjInfo, TypingInfo and chapter
 * times, each section optional. ChapterComplete then answers from the chapter times gathered in
 * UnitLearningProgress.
 */
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class UnitChapterProgress
    {
        public readonly OJInfo OjInfo = new OJInfo();
        public readonly TypingInfo TypingInfo = new TypingInfo();
        public readonly UnitLearningProgress UnitLearningProgress = new UnitLearningProgress();
        public int UnitId;

        public void FromJson(JsonData json)
        {
            try
            {
                if (json.ContainsKey("unitUser"))
                {
                    UnitId = json["unitUser"].ReadInt("unitId");
                }

                if (json.ContainsKey("ojInfo"))
                {
                    OjInfo.FromJson(json["ojInfo"]);
                }

                if (json.ContainsKey("typingInfo"))
                {
                    TypingInfo.FromJson(json["typingInfo"]);
                }

                if (json.ContainsKey("unitChapterProgress"))
                {
                    var chapters = json["unitChapterProgress"];
                    // Entries are read by their inner chapterId, and the keys only serve for
                    // iteration. AddEndChapter keeps an end time that is already above 0, so
                    // reading the same JSON twice does not move it.
                    foreach (string key in chapters.Keys)
                    {
                        var cp = chapters[key];
                        var chapterId = (int)cp["chapterId"];
                        var firstEndTime = (long)cp["firstEndTime"];
                        var lastBeginTime = (long)cp["lastBeginTime"];
                        UnitLearningProgress.AddEndChapter(chapterId, firstEndTime, lastBeginTime);
                    }  
                }
            }
            catch (System.Exception ex)
            {
                // A bad or missing field stops reading here. Sections handled before it stay
                // applied, and the whole JSON is logged.
                Debug.LogError("[Course Data] Get UnitChapterProgress with exception: " + ex.Message + "\n" + json.ToJson());
            }
        }

        /// <summary>
        /// Returns -1 when the chapter has no entry, 1 when its end time is above 0, and 0 when it
        /// has an entry but no end time yet, as after SetChapterBeginTime alone.
        /// </summary>
        public int ChapterComplete(int chapterId)
        {
            var chapter = UnitLearningProgress.GetChapterEndTime(chapterId);
            if (chapter == null)
            {
                Debug.LogError($"[LiveReplay] 未查询到[{chapterId}]的完成状态");
                return -1;
            }

            if (chapter.chapterEndTime > 0)
            { 
                return 1;
            }
            
            return 0;
        }

    }
}

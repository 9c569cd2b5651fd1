/*
 * Parses one part of a unit into chapter lists. Each JSON chapter becomes a MortonUnitChapter.
 * Those that parse go into totalChapters, then into practiceChapters when their type is
 * PRACTICE_AFTER_CLASS or into chapters otherwise, so totalChapters keeps the original order of
 * both.
 */
using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    public class Part
    {
        public List<MortonUnitChapter> chapters = new List<MortonUnitChapter>();
        public List<MortonUnitChapter> practiceChapters = new List<MortonUnitChapter>();
        public List<MortonUnitChapter> totalChapters = new List<MortonUnitChapter>();
        
        /// <summary>
        /// The lists are appended to, not cleared, so a second call adds the chapters again. A
        /// missing or non-array "chapters" key still returns true with nothing added, and chapters
        /// that fail to parse are dropped.
        /// </summary>
        public bool TryParse(JsonData jsonData)
        {
            try
            {
                if (jsonData.ContainsKey("chapters") &&
                    jsonData["chapters"].IsArray)
                {
                    foreach (JsonData chapter in jsonData["chapters"])
                    {
                        var chapterItem = new MortonUnitChapter();
                        if (chapterItem.TryParse(chapter))
                        {
                            totalChapters.Add(chapterItem);
                            if (chapterItem.itemType != ChapterLearningType.PRACTICE_AFTER_CLASS)
                                chapters.Add(chapterItem);
                            else
                                practiceChapters.Add(chapterItem);
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                HotLog.Error("Part TryParse error : "+e.Message);
                return false;
            }
        }

        /// <summary>
        /// Checking only chapters is enough, since practiceChapters holds only PRACTICE_AFTER_CLASS
        /// items and never a PREPARATION one.
        /// </summary>
        public bool HavePrepareChapter()
        {
            foreach (var chapter in chapters)
            {
                if (chapter.itemType == ChapterLearningType.PREPARATION)
                {
                    return true;
                }
            }

            return false;
        }
    }
}

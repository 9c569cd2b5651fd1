/*
 * Tracks begin and end times for each chapter of a unit, in a list searched by chapterId that
 * holds one entry per id. Begin times can create entries, SetChapterEndTime only updates existing
 * ones, and AddEndChapter either creates an entry or fills in its end time once.
 */
using System.Collections.Generic;
using System.Linq;

namespace Scripts.Hotfix
{
    public class ChapterEndTime
    {
        public int chapterId;
        public long chapterEndTime;
        public long chapterBeginTime;
    }

    public class UnitLearningProgress
    {
        public int unitId;
        private List<ChapterEndTime> chapters = new List<ChapterEndTime>();

        /// <summary>
        /// Does nothing when the chapter has no entry yet; unlike AddEndChapter, it overwrites an
        /// end time that is already set.
        /// </summary>
        public void SetChapterEndTime(int chapterId, long endTime)
        {
            for (int i = 0; i < chapters.Count; i++)
            {
                if (chapters[i].chapterId == chapterId)
                {
                    chapters[i].chapterEndTime = endTime;
                    return;
                }
            }
        }

        public void SetChapterBeginTime(int chapterId, long beginTime)
        {
            var found = false;
            for (int i = 0; i < chapters.Count; i++)
            {
                if (chapters[i].chapterId == chapterId)
                {
                    chapters[i].chapterBeginTime = beginTime;
                    found = true;
                    break;
                }
            }
            // An unknown chapter is added with end time 0, so ChapterComplete reports it as 0
            // until an end time arrives.
            if (!found)
            {
                var chapter = new ChapterEndTime();
                chapter.chapterId = chapterId;
                chapter.chapterBeginTime = beginTime;
                chapters.Add(chapter);
            }
        }

        public void AddEndChapter(int chapterId, long endTime, long beginTime)
        {
            for (int i = 0; i < chapters.Count; i++)
            {
                if (chapters[i].chapterId == chapterId)
                {
                    // An end time above 0 is kept, so only the first completion counts; the begin
                    // time of an existing entry is left as it is.
                    if (chapters[i].chapterEndTime <= 0)
                    {
                        chapters[i].chapterEndTime = endTime;
                    }
                    return;
                }
            }
            var chapter = new ChapterEndTime();
            chapter.chapterId = chapterId;
            chapter.chapterBeginTime = beginTime;
            chapter.chapterEndTime = endTime;
            chapters.Add(chapter);
        }

        public ChapterEndTime GetChapterEndTime(int chapterId)
        {
            for (int i = 0; i < chapters.Count; i++)
            {
                if (chapters[i].chapterId == chapterId)
                {
                    return chapters[i];
                }
            }

            return null;
        }

        public bool IsAnyChapterLearned()
        {
            // Looks only at begin times, so a chapter added by AddEndChapter with begin time 0
            // does not count.
            return chapters.Any(x => x.chapterBeginTime > 0);
        }

    }
}

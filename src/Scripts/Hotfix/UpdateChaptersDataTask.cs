/*
 * Recomputes which chapters of a unit are unlocked by writing into the given chapter objects, then
 * finishes at once. Every status change is sent out as a chapter-data refresh notification.
 * Live-streaming chapters of a live unit unlock once the live session has finished. The first
 * unfinished, visible other chapter unlocks and later ones lock, and a lesson-video preview launch
 * unlocks them all.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;
using LitJson;
using Scripts.Application;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 更新章节数据
    /// </summary>
    internal class UpdateChaptersDataTask : ViewRequestTask
    {
        UnitItemMoton morton;
        List<MortonUnitChapter> chapters;

        public UpdateChaptersDataTask(UnitItemMoton morton, List<MortonUnitChapter> chapters)
        {
            this.morton = morton;
            this.chapters = chapters;
        }

        protected override async FSTask OnStart()
        {
            LessonLevelUnitData levelUnitData = morton.lessonLevelUnitData;
            LaunchArgument argument = AppModule.LaunchArgument;
            PrepareCourseArgument arg = argument as PrepareCourseArgument;
            // Preview means the launch argument is a PrepareCourseArgument whose objectType equals
            // the lesson_video name; any other argument type counts as no preview.
            bool inPreview = arg != null && arg.data.objectType == PrewMortonArgument.ObjectType.lesson_video.ToString();

            // Index of the first unfinished, unhidden chapter outside the live branch, or -1 until
            // found. For example, chapters finished, open, open unlock index 1 and lock index 2.
            // Earlier chapters and live chapters of a live unit keep their state, and nothing is
            // locked when no chapter qualifies.
            int des = -1;
            for (int i = 0; i < chapters.Count; i++)
            {
                if (chapters[i].itemType == ChapterLearningType.LIVE_STREAMING
                    && levelUnitData.unitInfo.isLive)
                {
                    if (levelUnitData.unitLive.liveInfo.status == eLiveStatus.Finish)
                    {
                        chapters[i].unlocked = true;
                        // Skipping the preview step changes nothing here, since this chapter is
                        // already unlocked.
                        continue;
                    }
                }
                else
                {
                    // 是否已解锁
                    if (des == -1)
                    {
                        if (chapters[i].finished == false && chapters[i].hide == false)
                        {
                            chapters[i].unlocked = true;
                            des = i;
                        }
                    }
                    else if (des >= 0)
                    {
                        if (i > des)
                        {
                            chapters[i].unlocked = false;
                        }
                    }
                }
                if (inPreview)
                {
                    chapters[i].unlocked = true;
                }
            }

            Finished();
        }

        protected override void OnStatusChanged(RequestTask.Status status)
        {
            Facade.SendNotification("EVENT_REFRESH_CHAPTERSDATA", status);
        }
    }
}

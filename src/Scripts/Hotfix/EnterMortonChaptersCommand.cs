/*
 * Enters the chapters of a unit whose detail data is already loaded. Execute starts an async
 * handler that reads the unit from the notification body and gives the app proxy a new chapter
 * session id. It then routes by the launch argument and GlobalDefine.UseUniversal. The universal
 * path records the unit on the app proxy, decides which chapters count as unlocked, and then
 * either opens the chapter list window or enters one chapter through the lesson proxy. While that
 * path runs, the lesson model's isEnteringMorton flag is set, and the finally block clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using VeryFS.Framework.Runtime;
using PureMVC.Interfaces;
using Scripts.Application;
using VeryFS.Utilities;
using VeryFS.BehaviorTree.Runtime;
using Aliyun.OSS;
using FileMode=System.IO.FileMode;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    public class EnterMortonChaptersCommand : VeryCommand
    {
        const string TAG = "EnterMortonChaptersCommand";
        /// <summary>
        /// Returns at once; the async void handler runs without being awaited by the caller.
        /// </summary>
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        async void ExecuteAsync(INotification notification)
        {
            HotLog.LogTrack(TAG, "ExecuteAsync");
            UIModule.CloseModalWait();
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var unitCfg = (UnitItemMoton)notification.Body;
            // A new chapter session id is made on every run, even when entry is later refused by
            // the guards below.
            appProxy.chapterSessionId = Guid.NewGuid().ToString();

            LaunchArgument arg = AppModule.LaunchArgument;
            // Prepare-course launches never reach the GlobalDefine.UseUniversal check: preview
            // units and preview tasks take the universal path, and other prepare launches go to
            // PrepareCourseCommand.EnterMorton.
            if (arg is PrepareCourseArgument courseArg)
            {
                if(courseArg.data.IsPreviewUnit())
                {
                    EnterUniversalMortonChapters(unitCfg, true);
                    return;
                }
                if (courseArg.data.IsPreviewTask) // 试运行只进入环节
                {
                    EnterUniversalMortonChapters(unitCfg);
                }
                else
                {
                    PrepareCourseCommand.EnterMorton(Facade, unitCfg);
                }
                return;
            }
            if (GlobalDefine.UseUniversal)
            {
                EnterUniversalMortonChapters(unitCfg);
            
            }
            else
            {
                // The loading popup is only added when the unit has at most one visible chapter
                // and the popup is not already showing.
                Facade.NavigateView("UnitDetail.Main", unitCfg);

                if (unitCfg != null && unitCfg.detailInfo != null)
                {
                    int cnt = unitCfg.detailInfo.GetVisibleChaptersCount();
                    if(cnt <= 1 && !PopupLoadingMediator.IsVisible)
                    {
                        Facade.ShowWindowAsync("PopupLoading.Common");
                    }
                }
            }
        }


        /// <summary>
        /// Enters a unit's chapters unless entry is already under way or eye protection is showing.
        /// It then either shows the chapter list popup or calls lessonProxy.EnterChapter with the
        /// auto-enter chapter, the first unfinished chapter or the first non-rest chapter.
        /// </summary>
        void EnterUniversalMortonChapters(UnitItemMoton unitCfg, bool previewUnit = false)
        {
            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            // 检测是否重复进入morton
            CourseProxy courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
            // Any one of these three states means chapters are already open or being entered, so
            // the call is logged and dropped.
            if (appProxy.Status == AppStatus.ClassCenter_Chapter || lessonProxy.model.isEnteringMorton || courseProxy.IsInMorton)
            {
                HotLog.LogTrack(TAG,$"repeat enter EnterUniversalMortonChapters appProxy.Status={appProxy.Status}, isEnteringMorton={lessonProxy.model.isEnteringMorton}, isInMorton={courseProxy.IsInMorton}");
                return;
            }

            // Eye protection blocks entry here, and it is checked again after the unlock loop.
            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Show)
            {
                // 保护眼睛功能不可进入morton
                return;
            }
            try
            {
                // The flag is set inside try so the finally block clears it, and closes the modal
                // wait, on every return and on an exception.
                lessonProxy.model.isEnteringMorton = true;

                appProxy.SetLearningSubjectId(unitCfg.subjectId);
                appProxy.SetLearningTemplateId(unitCfg.templateId);
                appProxy.SetLearningLevelId(unitCfg.levelId);
                appProxy.SetLearningUnitId(unitCfg.unitId);
                appProxy.SetLearningUnit(unitCfg);

                MortonUnitChapter AutoEnterChapter = appProxy.AutoEnterChapter;
                // Only the first part's chapters are used, so parts must hold at least one
                // element.
                var chapterData = unitCfg.detailInfo.parts[0].chapters;
                if (chapterData == null || chapterData.Count == 0)
                {
                    Debug.Log("EnterMortonChaptersCommand 没有学习环节数据");
                    Facade.ShowHint("课程环节数据异常，请联系老师");
                    return;
                }

                // 指定进入环节 仅用于稳步的跳转环节
                if (AutoEnterChapter != null && AutoEnterChapter.unitId == unitCfg.unitId)
                {
                    bool isAutoRestPage = AutoEnterChapter.itemType == ChapterLearningType.REST_TIME;
                    appProxy.AutoEnterChapter = null;
                    lessonProxy.EnterChapter(unitCfg, AutoEnterChapter, chapterData, isAutoRestPage);
                    Debug.Log($"{TAG} auto enter chapter:{AutoEnterChapter.id}");
                    return;
                }

                MortonUnitChapter defaultPreviewChapter = null;

                int unlockedChapterCount = 0;
                bool hasRecommended = false;

                LessonLevelUnitData levelUnitData = unitCfg.lessonLevelUnitData;
                LessonUnitInfo unitInfo = levelUnitData?.unitInfo;

                // A live-streaming chapter of a live unit whose live status is Finish is unlocked
                // and counted, then skipped. The first other unfinished chapter is unlocked as the
                // recommended one. Unlocked chapters that are not hidden are counted. Example:
                // finished+unlocked, unfinished, unfinished gives a count of 2.
                foreach (MortonUnitChapter chapter in chapterData)
                {
                    //如果是默认进入和上线，远程课直播这个环节不可跳转
                    if (chapter.itemType == ChapterLearningType.LIVE_STREAMING && unitInfo != null && unitInfo.isLive)
                    {
                        if (levelUnitData.unitLive.liveInfo.status == eLiveStatus.Finish)
                        {
                            chapter.unlocked = true;
                            unlockedChapterCount++;
                            continue;
                        }
                    }
                    if (!hasRecommended && !chapter.finished)
                    {
                        chapter.unlocked = true;
                        hasRecommended = true;
                    }
                    if (chapter.unlocked && !chapter.hide)
                    {
                        unlockedChapterCount++;
                    }
                }

                if(EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Show)
                {
                    // 保护眼睛功能不可进入morton
                    return;
                }

                bool unitFinished = false;
                if(levelUnitData != null)
                {
                    unitFinished = levelUnitData.IsFinished;
                }
                var modelLive = lessonProxy.model.Get<LessonRelatedLiveModel>();
                // Looks up related live practice by template id, course level and sequence; a null
                // result means no practice.
                var practice = modelLive.Get(unitCfg.templateId, unitCfg.courseLevel, unitCfg.sequence);
                var practiceChapters = unitCfg != null ? unitCfg.detailInfo?.GetPracticeChapters() : null;
                List<MortonUnitChapter> validPracticeChapters = lessonProxy.GetValidPracticeChapters(unitCfg != null ? unitCfg.lessonLevelUnitData : null, practiceChapters);
                bool hasChallenge = (validPracticeChapters!=null && validPracticeChapters.Count > 0) ? true : false;
                // Unless autoJumpToChapter is set, the list popup opens when more than one chapter
                // is unlocked or practice exists, or when the unit is finished and has valid
                // practice chapters. Example: a count of 1, no practice and an unfinished unit
                // skip the popup and go on to direct entry.
                if (!unitCfg.autoJumpToChapter && (!(unlockedChapterCount <= 1 && practice == null) || (unitFinished && hasChallenge)))
                {
                    Facade.ShowWindowAsync("PopupLessonChapterView.Universal", unitCfg);
                    return;
                }

                // 如果单元课是完成状态且已提交作业 直接进入单元列表
                if(unitFinished && levelUnitData.unitHomework.isCommitted)
                {
                    Facade.ShowWindowAsync("PopupLessonChapterView.Universal", unitCfg);
                    return;
                }

                // 跳转到第一个未完成的章节
                foreach (MortonUnitChapter chapter in chapterData)
                {
                    if(!chapter.finished)
                    {
                        defaultPreviewChapter = chapter;
                        chapter.unlocked = true;
                        break;
                    }
                }

                // 能跳转的环节都完成了 跳转到第一个不是休息页
                if (defaultPreviewChapter == null)
                {
                    foreach (MortonUnitChapter chapter in chapterData)
                    {
                        if (chapter.itemType != ChapterLearningType.REST_TIME)
                        {
                            defaultPreviewChapter = chapter;
                            break;
                        }
                    }
                }

                // Whether the chosen chapter is a rest page is passed through so EnterChapter can
                // treat it as one.
                bool isRestPage = defaultPreviewChapter.itemType == ChapterLearningType.REST_TIME;
                lessonProxy.EnterChapter(unitCfg, defaultPreviewChapter, chapterData, isRestPage);

            }
            finally
            {
                UIModule.CloseModalWait();
                lessonProxy.model.isEnteringMorton = false;
            }
        }
    }
}

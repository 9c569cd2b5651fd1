/*
 * Shows an end-of-live card that points to one after-class practice chapter, either a typing game
 * or an OJ chapter, for the unit taught in the live class. The static
 * InitPracticeUnitAndChapterData resolves that chapter from course data and the unit detail
 * fetched through AppProxy. It caches the result in static fields, which LearningChapter and
 * PracticeChapters expose to other code. Refresh loads this cache only when m_PUnit is null, then
 * shows the card or calls one of the two callbacks it was given. Tapping the button leaves the
 * live view and enters the chapter, or for OJ on mobile hands over to the go-learn callback.
 */
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using System.Runtime.CompilerServices;
using Common;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class LiveOverGoItem : UIBase
    {
        #region UIBase
        [UIName] private FairyGUI.GLoader icon;
        [UIName] private FairyGUI.GTextField title;
        [UIName] private FairyGUI.GButton goBtn;
        #endregion

        /// <summary>
        /// These are static, so the resolved unit and chapter outlive any one instance until
        /// InitPracticeUnitAndChapterData runs again.
        /// </summary>
        private static UnitItemMoton m_PUnit;
        private static MortonUnitChapter m_LearningChapter;
        private static LessonLevel m_Level;
        private static LessonLevelUnitData m_Lud;
        private System.Action m_ExitLiveCallback;
        private System.Action m_GoLearnCallback;
        public static MortonUnitChapter LearningChapter => m_LearningChapter;
        public static List<MortonUnitChapter> PracticeChapters { get; private set; }

        AppProxy m_AppProxy;
        LessonProxy m_LessonProxy;
        public override void OnCreate(FairyGUI.GComponent component)
        {
            base.OnCreate(component);
            goBtn.onClick.Set(GoBtnClicked);
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);
            // Refresh reads m_AppProxy, so OnEnter has to run before it.
            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_LessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            m_AppProxy.CheckNeedRequestBtcCourseData();
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public async override void Refresh(params object[] Datas)
        {
            base.Refresh(Datas);
            // Datas must hold at least two entries, the exit-live callback and then the go-learn
            // callback; entries that are not an Action become null.
            m_ExitLiveCallback = Datas[0] as System.Action;
            m_GoLearnCallback = Datas[1] as System.Action;
            var liveInfo = m_AppProxy.CurLiveClassInfo;
            // The live already routes to the course class, so the card hides and the live view is
            // left without loading practice data.
            if (liveInfo.liveOverGoBtcClass)
            {
                SetVisible(false, false);
                m_ExitLiveCallback?.Invoke();
                return;
            }


            Debug.Log($"LiveOverGoItem Refresh, m_PUnit:{m_PUnit == null}, m_LearningChapter:{m_LearningChapter == null}, " +
                $"m_Level:{m_Level == null}, m_Lud:{m_Lud == null}, PracticeChapters count:{PracticeChapters?.Count}");
            // m_PUnit is still null after an earlier load that returned early for lack of course,
            // level or unit, so each Refresh retries until one succeeds.
            if (m_PUnit == null)
            {
                await InitPracticeUnitAndChapterData();
            }
            SetVisible(m_LearningChapter != null, false);
            if (m_LearningChapter != null)
            {
                title.text = m_LearningChapter.name;
            }
            // Missing level or unit data leaves the live view at once. With data but no chapter,
            // control passes to the go-learn callback instead.
            if (m_Level == null || m_Lud == null)
            {
                m_ExitLiveCallback?.Invoke();
            }
            else
            {
                if (m_LearningChapter == null)
                {
                    m_GoLearnCallback?.Invoke();
                }
            }
        }

        /// <summary>
        /// isReplay makes practice chapters come from the unit detail even when the live is not a
        /// regular class.
        /// </summary>
        public static async FSTask InitPracticeUnitAndChapterData(bool isReplay = false)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            var homepageProxy = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
            // m_Level and m_Lud are not cleared here; they are reassigned below only when course
            // info is present.
            m_PUnit = null;
            PracticeChapters = null;
            m_LearningChapter = null;

            // 获取练习数据
            var courseInfo = appProxy.CurLiveClassInfo.courseInfo;
            if (courseInfo != null)
            {
                var data = lessonProxy.model.lessonDataCache.GetDetail(courseInfo.subject, courseInfo.courseCategoryId);
                m_Level = data?.GetLevelByCourseLevel(courseInfo.templateId, courseInfo.courseLevel);
                if (m_Level == null)
                {
                    Debug.Log("LiveOverGoItem InitPracticeUnitAndChapterData m_Level is null");
                    return;
                }
                m_Lud = m_Level.GetUnitByUnitSequence(courseInfo.unitSequence);
                if (m_Lud == null)
                {
                    Debug.Log("LiveOverGoItem InitPracticeUnitAndChapterData m_Lud is null");
                    return;
                }
                // m_PUnit is set before the detail request is awaited, so a Refresh arriving in
                // the meantime sees it non-null and does not start a second load.
                m_PUnit = homepageProxy.BuildItemMorton(m_Lud);
                m_PUnit.lessonLevelUnitData = m_Lud;
                var unitUser = m_Lud.unitUser;
                var data1 = await appProxy.GetUnitItemDetailInfoV2(unitUser.subjectId, unitUser.templateId, unitUser.courseId, unitUser.unitId, unitUser.courseCategoryId);
                m_PUnit.detailInfo = data1;
                if (isReplay)
                {
                    PracticeChapters = m_PUnit?.detailInfo?.GetPracticeChapters();
                }
                else
                {
                    // Outside replay, practice chapters are used only for regular-class lives;
                    // otherwise null is passed to GetValidPracticeChapters.
                    PracticeChapters = appProxy.CurLiveClassInfo.isRegularClassLive ? m_PUnit?.detailInfo?.GetPracticeChapters() : null;
                }

                var validPracticeChapters = lessonProxy.GetValidPracticeChapters(m_PUnit?.lessonLevelUnitData, PracticeChapters);
                if (validPracticeChapters != null)
                {
                    // Takes the first valid after-class practice chapter whose business type is
                    // TYPING_GAME or OJ; other types are passed over.
                    for (int i = 0; i < validPracticeChapters.Count; i++)
                    {
                        if (validPracticeChapters[i].itemType == ChapterLearningType.PRACTICE_AFTER_CLASS)
                        {
                            if (validPracticeChapters[i].refBusinessType == RefBusinessType.TYPING_GAME)
                            {
                                m_LearningChapter = validPracticeChapters[i];
                                break;
                            }
                            if (validPracticeChapters[i].refBusinessType == RefBusinessType.OJ)
                            {
                                m_LearningChapter = validPracticeChapters[i];
                                break;
                            }
                        }
                    }
                }

                // 大班正式课需要判断一下练习环节在不在线上的单元位置
                if (appProxy.CurLiveClassInfo.isRegularClassLive)
                {
                    if (m_LearningChapter != null)
                    {
                        // Keeps the chapter only if it sits at most one place after the live
                        // chapter in the unit's full list. With the live chapter at index 4, a
                        // chapter at 5 stays and one at 6 is dropped. If no chapter id matches,
                        // Find yields null and IndexOf gives -1 for a list without null entries,
                        // so only index 0 survives.
                        var chapters = m_PUnit?.detailInfo?.GetTotalChapters();
                        var learningIndex = chapters.IndexOf(m_LearningChapter);
                        if (learningIndex >= 0)
                        {
                            var liveChapter = chapters.Find(item => item.id == appProxy.CurLiveClassInfo.ChapterId);
                            var liveIndex = chapters.IndexOf(liveChapter);
                            if (learningIndex > liveIndex && learningIndex > liveIndex + 1)
                            {
                                m_LearningChapter = null;
                            }
                        }

                    }
                }

            }
            else
            {
                Debug.Log("LiveOverGoItem InitPracticeUnitAndChapterData courseInfo is null");
            }
        }

        private async FSTask JumpTo()
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            // The live view is left first, before the typing-game delay below.
            m_ExitLiveCallback?.Invoke();
            if (m_LearningChapter != null)
            {
                // Only subjectId is taken from the learning unit, as the subject under which the
                // chapter is entered.
                var unit = appProxy.GetLearningUnit();
                if (m_LearningChapter.refBusinessType == RefBusinessType.TYPING_GAME)
                {
                    // The typing game is entered only after a 3000 ms wait that follows the exit
                    // callback.
                    await FSTask.Delay(3000);
                    lessonProxy.EnterPracticeChapter(unit.subjectId, m_LearningChapter);
                }
                else if (m_LearningChapter.refBusinessType == RefBusinessType.OJ)
                {
                    // On mobile platforms OJ chapters are not entered here; the go-learn callback
                    // takes over.
                    if (UnityEngine.Application.isMobilePlatform)
                    {
                        m_GoLearnCallback?.Invoke();
                    }
                    else
                    {
                        lessonProxy.EnterPracticeChapter(unit.subjectId, m_LearningChapter);
                    }
                }
            }
        }

        private void GoBtnClicked()
        {
            // The returned task is not awaited, so the click handler returns at once while JumpTo
            // carries on.
            JumpTo();
        }
    }
}

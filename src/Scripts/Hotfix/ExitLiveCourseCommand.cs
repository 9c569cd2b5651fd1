/*
 * Leaves a live course by showing a modal wait and closing out a regular-class live chapter on the
 * learning proxy. It then closes all windows and disposes the live course, but only when no resume
 * target is pending. The two resume targets, the stored continue-learning info and the lesson
 * data, are read before any teardown. The finally block uses them to choose exactly one follow-up:
 * navigate back, resume the chapter, or resume the lesson. Because that choice sits in finally,
 * the follow-up still runs after the wait closes when the teardown throws.
 */
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    public class ExitLiveCourseCommand : VeryCommand
    {
        /// <summary>
        /// Called by the command framework; it starts the async body without awaiting it, so
        /// Execute returns before the teardown finishes.
        /// </summary>
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        private async void ExecuteAsync(INotification notification)
        {
            UIModule.ShowModalWait();
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var courseProxy = (CourseProxy)Facade.RetrieveProxy(nameof(CourseProxy));
            var lessonProxy = VeryFacade.Instance.RetrieveProxy(nameof(LessonProxy)) as LessonProxy;
            var param = notification.Body as object[];
            // The body is optional: a missing, non-array or empty body means not live. When a
            // first element exists, it is unboxed as a bool and must be one.
            var isLive = param != null && param.Length > 0 && (bool)param[0];
            // Both resume targets are captured here, before teardown, so the decision in finally
            // sees them as they were on entry.
            var keepLearnAILiveInfo = lessonProxy?.model?.keepLearnAILiveInfo;
            var btcData = appProxy.GetLiveOverGoBtcLessonData();
            try
            {
                var chapterData = appProxy.CurLiveClassInfo?.Chapter;
                // Only a regular-class live session with a chapter reports a chapter end. The
                // learning proxy is first pointed at that chapter so the end and leave events
                // refer to it, and its start time is reset to -1 afterwards.
                if (chapterData != null && appProxy.CurLiveClassInfo.isRegularClassLive)
                {
                    courseProxy.LearningProxy.ChapterId = chapterData.id;
                    courseProxy.LearningProxy.ChapterData = chapterData;
                    courseProxy.LearningProxy.ChapterType = chapterData.itemType.ToString();
                    courseProxy.LearningProxy.SendChapterEnd(false, false);
                    courseProxy.LearningProxy.TrackMortonChapterLeaveEvent(false);
                    courseProxy.LearningProxy.ChapterStartTime = -1;
                }

                // The modal wait is moved to the top before every window is closed.
                GRoot.inst.SetModalWaitIndexTop();
                UIModule.CloseAllWindows();
                // Disposal is skipped whenever a resume target exists, leaving the course for the
                // resume path.
                if (keepLearnAILiveInfo == null && btcData == null) await appProxy.DisposeMortonLiveCourse();

            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError("[Live Course] ExitLiveCourseCommand Exception: " + e.Message + "   Trace: " + e.StackTrace);
            }
            finally
            {
                // Runs on success and failure alike: HTTP response logging is switched back on and
                // the wait is closed before any navigation.
                AppDefines.isLogHttpResponse = true;
                UIModule.CloseModalWait();
                // Exactly one branch runs, and keepLearnAILiveInfo wins when both targets are set.
                // Example: both null leads to NavBack; info set leads to KeepLearning whatever
                // btcData holds.
                if (keepLearnAILiveInfo == null && btcData == null) NavBack(isLive, appProxy);
                else if (keepLearnAILiveInfo != null) KeepLearning(keepLearnAILiveInfo);
                else if (btcData != null) lessonProxy.KeepLearnAIChapterByLessonData(btcData, true);
            }
        }

        /// <summary>
        /// The stored info is cleared before resuming, so it is used only once.
        /// </summary>
        private void KeepLearning(LiveCourseInfo liveCourseInfo)
        {
            var proxy = VeryFacade.Instance.RetrieveProxy(nameof(LessonProxy)) as LessonProxy;
            proxy.model.keepLearnAILiveInfo = null;
            proxy.KeepLearnAIChapter(liveCourseInfo, true);
        }

        /// <summary>
        /// Not live, EnterLiveMode equal to 1 and no replay resume pending gives the dashboard plus
        /// the live class list. Otherwise a pending replay resume takes over; with none, the
        /// dashboard opens with the current learning unit.
        /// </summary>
        private void NavBack(bool isLive, AppProxy appProxy)
        {
            var lessonProxy = VeryFacade.Instance.RetrieveProxy(nameof(LessonProxy)) as LessonProxy;
            var keepLearnAILiveInfo = lessonProxy.model.replayKeepLearnAILiveInfo;
            var isRegularClassLive = lessonProxy.model.replayKeepLearnIsRegularClassLive;

            // Which dashboard view is used depends on whether the universal UI is on.
            var dashboardPath = GlobalDefine.UseUniversal ? "HomepageView.Universal" : "Main.Main";
            if (!isLive && appProxy.EnterLiveMode == 1 && keepLearnAILiveInfo == null)
            {
                NavigateUICommand.AddView(dashboardPath);
                VeryFacade.Instance.NavigateView(
                    GlobalDefine.UseUniversal ? ViewNames.LiveClassList_Universal : ViewNames.LiveClassList_Main);
            }
            else
            {
                var lastInstance = appProxy.GetLearningUnit();
                if (keepLearnAILiveInfo != null)
                {
                    // The replay resume fields are cleared before the unit lookup, so they are
                    // consumed even when no unit is found.
                    lessonProxy.model.replayKeepLearnAILiveInfo = null;
                    lessonProxy.model.replayKeepLearnIsRegularClassLive = false;
                    // If the referenced unit exists, it is entered directly over the universal
                    // homepage. Otherwise a location request with auto-enter and chapter jump is
                    // stored on the model and the homepage is opened.
                    var unit = lessonProxy.GetRefUnitItemMorton(keepLearnAILiveInfo, isRegularClassLive);
                    if (unit != null)
                    {
                        NavigateUICommand.AddView("HomepageView.Universal");
                        lessonProxy.EnterUnit(unit, true);
                    }
                    else
                    {
                        var universalData = new LocationUnitData();
                        universalData.subjectId = keepLearnAILiveInfo.subject;
                        universalData.courseCategoryId = keepLearnAILiveInfo.courseCategoryId;
                        universalData.liveCourseInfo = keepLearnAILiveInfo;
                        universalData.autoEnter = true;
                        universalData.isHere = true;
                        universalData.autoJumpToChapter = true;
                        lessonProxy.model.locationUnit = universalData;
                        NavigateUICommand.AddView("HomepageView.Universal");
                        Facade.NavigateView("HomepageView.Universal");
                    }

                    // Returns early so the generic dashboard navigation below is skipped.
                    return;
                }

                VeryFacade.Instance.NavigateView(dashboardPath, lastInstance);
            }
        }
    }
}

/*
 * Chooses which state page the homepage course area shows, based on weekly study quests, the
 * recommended level and missed lessons. It drives the normal and missed-course child modules
 * registered in the constructor. SetContent tests the cases in priority order and then either
 * switches the page directly, or first shows a celebration page when the weekly-study finished
 * flag is set. During the celebration it keeps the chosen target in _pendingPage until the delay
 * ends. _playTransition is shared by overlapping SetContent calls, so a later call can redirect or
 * cancel the delayed switch.
 */
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    internal class HomepageCourseModule : StatusItem
    {
        private const string TAG = "HomepageCourseModule";

        /// <summary>
        /// Its selected page is the visible state: one of the five targets below, or the
        /// intermediate allQuestFinished page.
        /// </summary>
        private FairyGUI.Controller _stateCtrl;

        private HomepageBgContainer _bgContainer;
        private HomepageUnlockOrFinishedTips _tips;
        private FairyGUI.GObject _finishedObject;
        /// <summary>
        /// True while the celebration page is showing and its delayed switch has not yet run. The
        /// continuation clears it, and so does any later SetContent that switches the page
        /// directly.
        /// </summary>
        private bool _playTransition;
        /// <summary>
        /// Holds the most recently computed target, so the delayed continuation applies the newest
        /// result rather than the one from when the celebration began.
        /// </summary>
        private string _pendingPage;

        public HomepageCourseModule(FairyGUI.GComponent root) : base(root)
        {
            _stateCtrl = root.GetController("state");
            _bgContainer = new HomepageBgContainer(root.GetChild("bg").asCom);
            _tips = new HomepageUnlockOrFinishedTips(root.GetChild("tips").asCom, true);
            _finishedObject = root.GetChild("questFinished");
            
            // Registering the children lets SetContent reach them through this.Get<T>().
            Add(new HomepageNormalCourseModule(root.GetChild("normal").asCom));
            Add(new HomepageMissedCourseModule(root.GetChild("missed").asCom));
        }

        protected override async void SetContent(IProxy proxy)
        {
            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            HomepageProxy homeProxy = proxy as HomepageProxy;

            var quests = appProxy.QuestManager.GetWeeklyStudyQuests();
            // True if any weekly study quest is still incomplete; an empty quest list gives false.
            bool existValidTask = quests.Exists(x => !x.IsCompleted);
            HomepageRecommend recommend = homeProxy.GetRecommendLevel();
            HomepageMissedCourses missedLessons = homeProxy.model.Get<HomepageMissedCourses>();

            this.Get<HomepageRecommendLevelItemQuest>().Deactivate();
                
            string targetPage = "";
            bool tryStoreTip = false;
            
            // The first matching branch wins. Example: all quests are completed, the recommended
            // unit is finished, and a missed lesson is unfinished, so the target is missedCourse.
            if (existValidTask || ((recommend?.existRecommend ?? false) && !recommend.unitData.IsFinished))
            {
                targetPage = "course";
                this.Get<HomepageNormalCourseModule>().SetStatus(proxy, RequestTask.Status.Success);
            }
            else if (missedLessons != null && missedLessons.ExistNotFinished())
            {
                targetPage = "missedCourse";
                this.Get<HomepageMissedCourseModule>().SetStatus(proxy, RequestTask.Status.Success);
            }
            else if (appProxy.QuestManager.NextWeekStudyUnlockTime > 0)
            {
                targetPage = "existNextWeekCourse";
                _tips.UpdateContent();
                // Set on both tip pages so the avatar tip is stored after the page switch.
                tryStoreTip = true;
            }
            else if (quests.Count > 0 || (recommend?.existCourses ?? false))
            {
                targetPage = "allCoursesFinished";
                _tips.UpdateContent();
                tryStoreTip = true;
            }
            else
            {
                targetPage = "noCourses";
            }

            HotLog.Debug($"{TAG}from page {_stateCtrl.selectedPage} to target page {targetPage}");

            _pendingPage = targetPage;
            // While a celebration runs, a non-course target only updates _pendingPage. A course
            // target falls through to the direct switch, which clears _playTransition, so the
            // pending continuation then does nothing.
            if (targetPage != "course" && _playTransition)
            {
                HotLog.Debug($"{TAG}celebration running, pending page {targetPage}");
            }
            else if (targetPage != "course" && appProxy.QuestManager.IsQuestFinishedFlagSet(QuestBigType.WeeklyStudy))
            {
                HotLog.Debug($"{TAG}intermediate page allQuestFinished");
                _stateCtrl.selectedPage = "allQuestFinished";
                _playTransition = true;

                // Fills the celebration page's coin label with the quest manager's total reward
                // coins before the page is shown.
                _finishedObject.asCom.GetChild("coin").asTextField.text = $"{appProxy.QuestManager.TotalRewardCoins}";
                Facade.SendNotification("EVENT_ADD_AVATAR_TIP", new AvatarTip()
                {
                    target = _finishedObject,
                    offset = new UnityEngine.Vector2(_finishedObject.width * 0.5f, _finishedObject.height * 0.5f),
                    id = 5,
                    tips = string.Empty
                });
                
                // async void: a second SetContent during the delay updates _pendingPage or ends the
                // celebration; the continuation applies the latest target only while _playTransition is true.
                await FSTask.Delay(7000);
                
                if (_playTransition)
                {
                    _playTransition = false;
                    _stateCtrl.selectedPage = _pendingPage;
                    
                    //只有离线任务页面加载头像
                    if (_pendingPage == "missedCourse")
                    {
                        this.Get<HomepageMissedCourseModule>().ActivateAvatar();
                    }
                }
            }
            else
            {
                // The direct switch also cancels any pending celebration continuation.
                _playTransition = false;
                _stateCtrl.selectedPage = targetPage;
            }
            
            if (tryStoreTip)
            {
                // The x offset is fixed and the y offset is half the tips height.
                appProxy.QuestManager.TryStoreAvatarTip(_tips.root, new(240f, _tips.root.height * 0.5f));
            }

            // In the celebration branch, this line and the tip storage run only after the delay. A
            // call that arrives during the delay takes the pending branch and clears the flag
            // right away, so it cannot start a second celebration.
            appProxy.QuestManager.ClearQuestFinishedFlag(QuestBigType.WeeklyStudy);
        }
    }
}

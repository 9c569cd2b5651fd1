/*
 * Shows the missed-lesson carousel on the homepage. SetContent sorts the missed lessons, sizes the
 * virtual list, scrolls to the recommended one, and refreshes the page indicator, buttons, tips,
 * avatar and exposure tracking. The list renderer builds each card's state, progress and goto
 * handlers, and attaches a reward-button helper to gold cards through obj.data. While the module
 * is active, a once-per-second tick updates the first visible card's reward button and reports
 * newly visible cards. Scroll end and the previous/next buttons keep the indicator matched to the
 * first item in view.
 */
using PureMVC.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Proxies = Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    internal class HomepageMissedCourseModule : StatusItem
    {
        private FairyGUI.Controller _showPagesCtrl;
        private FairyGUI.Controller _templateCtrl;

        private HomepageUnlockOrFinishedTips _unlockOrFinishedTips;
        private FairyGUI.GTextField _levelText;
        private FairyGUI.GList _missedCourseList;
        private FairyGUI.GButton _btnPrevious;
        private FairyGUI.GButton _btnNext;
        private FairyGUI.GTextField _pagesText;
        private FairyGUI.GTextField _templateText;
        private HomepageBgContainer _missedBgContainer;

        /// <summary>
        /// Sorted lessons, indexed by list item index; replaced on every SetContent.
        /// </summary>
        private HomepageMissedCourse[] _missedCourses;

        /// <summary>
        /// Set by ScaleContent and read by the next SetContent, so the scale must be applied before
        /// the content for the wrap to take effect.
        /// </summary>
        private bool _needWrapNextWeekTips;

        /// <summary>
        /// Accumulates frame time so the update work runs about once per second.
        /// </summary>
        private float _rewardTickTimer;

        /// <summary>
        /// Track which unit indices have exposed query
        /// </summary>
        private readonly HashSet<int> _exposedCourseIndices = new();

        public HomepageMissedCourseModule(FairyGUI.GComponent root) : base(root)
        {
            _unlockOrFinishedTips = new HomepageUnlockOrFinishedTips(root.GetChild("tips").asCom);

            var missedRoot = root.GetChild("missed").asCom;
            _templateCtrl = missedRoot.GetController("templateState");
            _showPagesCtrl = missedRoot.GetController("showPages");
            _levelText = missedRoot.GetChild("level").asTextField;
            _btnPrevious = missedRoot.GetChild("btnPrevious").asButton;
            _btnNext = missedRoot.GetChild("btnNext").asButton;
            _pagesText = missedRoot.GetChild("pagesText").asTextField;
            _templateText = missedRoot.GetChild("templateName").asTextField;
            _missedBgContainer = new(missedRoot.GetChild("bg").asCom);
            _missedCourseList = missedRoot.GetChild("list").asList;
            // The renderer and the scroll and button handlers are registered once, here in the
            // constructor.
            _missedCourseList.itemRenderer = OnFillMissedCourseItem;
            _missedCourseList.scrollPane.onScrollEnd.Add(OnCourseListScrollEnd);
            _btnNext.onClick.Add(OnNextButtonClicked);
            _btnPrevious.onClick.Add(OnPreviousButtonClicked);
        }
        
        public override void Activate()
        {
            base.Activate();

            // Activate and Deactivate must stay paired, because each extra Activate adds another
            // OnUpdate subscription.
            AppModule.onUpdate += OnUpdate;
        }
        
        public override void Deactivate()
        {
            AppModule.onUpdate -= OnUpdate;

            base.Deactivate();
        }

        private void OnUpdate()
        {
            _rewardTickTimer += Time.deltaTime;
            if (_rewardTickTimer < 1f)
                return;

            // Subtracting 1 instead of resetting keeps the remainder: a timer of 1.2 becomes 0.2.
            // After a very long frame it can still be at least 1, so the next frame runs the work
            // again.
            _rewardTickTimer -= 1;

            if (_missedCourseList == null || _missedCourseList.numItems == 0)
            {
                return;
            }

            // Only the first item in view is ticked. Its item index is mapped to a child index
            // because the list holds rendered children, and both mappings are bounds-checked
            // before use.
            var firstChildInView = _missedCourseList.GetFirstChildInView();
            if (firstChildInView < 0 || firstChildInView >= _missedCourseList.numItems)
            {
                return;
            }

            var childIndex = _missedCourseList.ItemIndexToChildIndex(firstChildInView);
            if (childIndex < 0 || childIndex >= _missedCourseList.numChildren)
            {
                return;
            }

            var child = _missedCourseList.GetChildAt(childIndex);
            // Only gold cards carry a reward button in data; for other cards the cast gives null
            // and the update is skipped.
            var item = child.data as HomepageAttendClassRewardButton;
            item?.Update();
            TrackVisibleMissedCourseShow();
        }
        
        /// <summary>
        /// Walks the rendered children, maps each one to an item index, and reports an index only
        /// when its child is in view and the index was not reported since the last SetContent.
        /// </summary>
        private void TrackVisibleMissedCourseShow()
        {
            if (_missedCourses == null || _missedCourseList == null) return;
            for (int j = 0; j < _missedCourseList.numChildren; j++)
            {
                var index = _missedCourseList.ChildIndexToItemIndex(j);
                if (index < 0 || index >= _missedCourses.Length)
                {
                    continue;
                }
                if (_exposedCourseIndices.Contains(index)) continue;
                var item = _missedCourseList.GetChildAt(j);
                if (!_missedCourseList.IsChildInView(item)) continue;
                _exposedCourseIndices.Add(index);
                var courseUnit = _missedCourses[index];
                UniversalEventTrack.TrackCodingMajorClassCardShow(courseUnit.unitData, true, true);
            }
        }

        public void ScaleContent(float scale)
        {
            // Ratio of the current width to the initial width. Below 0.8 the fonts shrink to
            // 32/28, and below 0.64 the next-week line also wraps; otherwise the fonts are 42/36.
            // Example: 0.7 gives small fonts with no wrap, and 0.5 gives small fonts and a wrap.
            float currentScale = _unlockOrFinishedTips.root.width / _unlockOrFinishedTips.root.initWidth;
            _needWrapNextWeekTips = false;
            if (currentScale < 0.8f)
            {
                // miscTips text is cleared before the size change and restored after it, so the
                // text is set again under the new format.
                var originalContent = _unlockOrFinishedTips.miscTips.text;
                _unlockOrFinishedTips.miscTips.text = string.Empty;

                _unlockOrFinishedTips.nextWeekTips.textFormat.size = 32;
                _unlockOrFinishedTips.miscTips.textFormat.size = 28;
                if (currentScale < 0.64f)
                {
                    _needWrapNextWeekTips = true;
                }
                _unlockOrFinishedTips.miscTips.text = originalContent;
            }
            else
            {
                _unlockOrFinishedTips.nextWeekTips.textFormat.size = 42;
                _unlockOrFinishedTips.miscTips.textFormat.size = 36;
            }
        }

        public void ActivateAvatar()
        {
            // Anchors the avatar tip to root, at the list's right edge and 146 above its bottom.
            Facade.SendNotification("EVENT_ADD_AVATAR_TIP", new AvatarTip()
            {
                target = root,
                offset = new Vector2(_missedCourseList.x + _missedCourseList.width, _missedCourseList.y + _missedCourseList.height - 146),
                id = 1,
                tips = "AvatarTip_CourseUnlockedTips"
            });
        }

        protected override void SetContent(IProxy proxy)
        {
            // Any exception here is logged at debug level and swallowed, which can leave the
            // module partly updated.
            try
            {
                HomepageProxy homepageProxy = proxy as HomepageProxy;
                var missedLessons = homepageProxy.model.Get<HomepageMissedCourses>();
                var courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
                
                // The sorted order defines the item indices used by the renderer, tracking and
                // buttons.
                _missedCourses = missedLessons.GetSortedList();

                var recommendMissed = missedLessons.GetRecommendMissed(_missedCourses, homepageProxy.model.attendMissingId);
                var firstIndex = Array.IndexOf(_missedCourses, recommendMissed);
                
                // The exposure set is cleared before the list is resized, so every visible card of
                // the new content is reported again.
                _exposedCourseIndices.Clear();
                _missedCourseList.numItems = _missedCourses.Length;
                _missedCourseList.ScrollToView(firstIndex);
                
                _templateCtrl.selectedIndex = 0;
                // Page 0 is used when there are several lessons; page 1 is used for a single
                // lesson or none.
                _showPagesCtrl.selectedIndex = _missedCourses.Length > 1 ? 0 : 1;
                
                _unlockOrFinishedTips.UpdateContent(_needWrapNextWeekTips);
                
                // Touch scrolling is enabled only when the content is wider than the view, for
                // both the list and the root.
                _missedCourseList.scrollPane.touchEffect = _missedCourseList.scrollPane.viewWidth < _missedCourseList.scrollPane.contentWidth;
                root.scrollPane.touchEffect = root.scrollPane.viewWidth < root.scrollPane.contentWidth;

                // Runs after ScrollToView, so the indicator reflects the recommended lesson.
                UpdatePrevNext();
                ActivateAvatar();
                TrackVisibleMissedCourseShow();
                
                courseProxy.LearningProxy.TrackMakeupModuleExpose(_missedCourses.Length, missedLessons.ExistNextCourse());
            }
            catch (Exception e)
            {
                HotLog.Debug($"[QuestManager]SetContent error={e}");
            }
        }

        /// <summary>
        /// Called per item index with a possibly recycled object. Icon, text, state and both button
        /// handlers are set on every call, and onClick.Set replaces earlier handlers instead of
        /// stacking them.
        /// </summary>
        private void OnFillMissedCourseItem(int index, FairyGUI.GObject obj)
        {
            var course = _missedCourses[index];

            var component = obj.asCom;

            LessonUnitInfo info = course.unitData.unitInfo;
            LessonUnitProgress progress = course.unitData.unitProgress;
            GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
            
            if (!string.IsNullOrEmpty(info.avatar))
            {
                obj.icon = WebAPI.AddHttpPrefixWithResize(info.avatar, 360, 264) + "_mistake";
            }
            else
            {
                obj.icon = info.isLive ? "ui://Universal/defaultLiveAvatar" : "ui://Universal/default avatar";
            }

            obj.text = info.name;
            var progressBar = new LearnProgressItem(component.GetChild("progress").asCom);
            long attendTime = course.unitData.unitUser.attendTime;
            // An attendTime of zero or less means the lesson was never attended: progress shows
            // zero completed chapters, with -1 passed as the percent.
            if (attendTime <= 0)
            {
                progressBar.SetProgress(0, progress.totalChapter, -1);
            }
            else
            {
                progressBar.SetProgress(progress.completeChapter, progress.totalChapter, progress.completePercent);
            }

            var state = component.GetController("state");
            if (course.unitData.IsFinished)
            {
                state.selectedPage = "finished";
                component.GetChild("tips").text = $"{course.name} 课程 已完成";
            }
            else
            {
                //当前单元是否是奖励金币单元
                var lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
                var isActiveGoldUnit = lessonProxy.IsGoldRewardUnit(course.unitData, false);
                var isGoldOn = goldProxy != null && goldProxy.model.IsWeeklyFinishRewardOpen;

                // A card gets the gold page only when the unit is a gold-reward unit and the
                // weekly finish reward is open. A missing gold proxy gives the normal page.
                state.selectedPage = (isActiveGoldUnit && isGoldOn) ? "notFinishedGold" : "notFinishedNormal";
            }

            component.GetChild("btnGoto").onClick.Set(() =>
            {
                UniversalEventTrack.TrackCodingMajorClassCardClick(course.unitData, true, true);
                HomepageProxy proxy = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
                proxy.EnterUnit(course);
                // Recording the unit id lets the next SetContent pass it to GetRecommendMissed, so
                // the list scrolls back to this lesson.
                proxy.model.attendMissingId = course.unitData.unitInfo.unitId;
            });
            component.GetChild("btnGotoGold").onClick.Set(() =>
            {
                UniversalEventTrack.TrackCodingMajorClassCardClick(course.unitData, true, true);
                HomepageProxy proxy = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
                proxy.EnterUnit(course);
                proxy.model.attendMissingId = course.unitData.unitInfo.unitId;
            });

            if (state.selectedPage == "notFinishedNormal")
            {
                FairyGUI.Controller btnCtrl = component.GetChild("btnGoto").asCom.GetController("state");
                // Lessons already attended show continue; others show normalNoGold.
                btnCtrl.SetSelectedPage(course.unitData.unitUser.attendTime > 0 ? "continue" : "normalNoGold");
            }
            else if (state.selectedPage == "notFinishedGold")
            {
                try
                {
                    // The helper is kept in obj.data so OnUpdate can tick it. If construction
                    // throws, the exception is logged and the card is shown without it.
                    HomepageAttendClassRewardButton rewardButton = new(component.GetChild("btnGotoGold").asCom, course.unitData);
                    obj.data = rewardButton;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private void OnCourseListScrollEnd()
        {
            UpdatePrevNext();
            TrackVisibleMissedCourseShow();
        }

        private void UpdatePrevNext()
        {
            // Uses the first item in view. Example: with 3 lessons at index 1, both buttons are
            // enabled and the indicator reads 2 / 3 with the 2 highlighted.
            int index = _missedCourseList.GetFirstChildInView();
            var course = _missedCourses[index];

            _btnPrevious.enabled = index > 0;
            _btnNext.enabled = index < _missedCourses.Length - 1;
            _pagesText.text = $"[color=#FF5000]{index + 1}[/color] / {_missedCourses.Length}";
            _levelText.text = course.name ?? "";
            if (_levelText.group != null)
            {
                // The level group is hidden when the lesson has no name.
                _levelText.group.visible = !string.IsNullOrEmpty(course.name);
            }
        }

        private void OnNextButtonClicked()
        {
            int firstIndex = _missedCourseList.GetFirstChildInView();
            // Clamping keeps the target between 0 and numItems - 1; with 3 items at index 2, the
            // target stays 2.
            int targetIndex = Mathf.Clamp(firstIndex + 1, 0, _missedCourseList.numItems - 1);
            _missedCourseList.ScrollToView(targetIndex, true);
        }

        private void OnPreviousButtonClicked()
        {
            int firstIndex = _missedCourseList.GetFirstChildInView();
            int targetIndex = Mathf.Clamp(firstIndex - 1, 0, _missedCourseList.numItems - 1);
            _missedCourseList.ScrollToView(targetIndex, true);
        }
    }
}

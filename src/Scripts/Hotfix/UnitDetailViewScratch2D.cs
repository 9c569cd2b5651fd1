/*
 * Shows a course unit's chapters in a list and can enter one chapter automatically. OnRegister
 * resets the view and returns to ClassCenter2 early when coming back from a class with a location
 * unit set. Otherwise it loads chapters through the base InitData and then this class's InitData,
 * which merges server progress and unlocks the next open chapter. Using visibleChapterCount and
 * _backFromClass, it either enters AppProxy.AutoEnterChapter or marks the status as the chapter
 * screen. HandleEyeCareEnd finishes a rest chapter, optionally queues the next one, and re-runs
 * OnRegister as a return from class.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using UnityEngine.Profiling;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class UnitDetailViewScratch2D : UnitDetailViewBase
    {
        /// <summary>
        /// Number of chapters whose hide flag is false, recounted in OnRegister. The renderer uses
        /// it to spot the last visible chapter, and InitChaperList enables snapping from three
        /// upward.
        /// </summary>
        private int visibleChapterCount = 0;
        private bool _backFromClass = false; // 从classCenter内回退
        /// <summary>
        /// True when any chapter is a rest-time chapter, which resets eye-protection status to
        /// None.
        /// </summary>
        private bool _hasEyeCare = false;

        public UnitDetailViewScratch2D(UnitDetailMediator unitDetailMediator) : base(unitDetailMediator)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Hidden chapters are rendered with visible false, and folding makes them take no
            // space in the list.
            _chapterList.foldInvisibleItems = true;
            GLabel background = ViewComponent.GetChild("base").asLabel;
            if (DeviceInfo.LowMemoryDevice)
                background.icon = "texture/background/6_low.png";
            else
                background.icon = "texture/background/6.png";
        }

        public override async void OnRegister(object[] args)
        {
            var popuploadingMediator = Facade.RetrieveMediator("PopupLoadingMediator");
            if (null != popuploadingMediator)
            {
                var view = popuploadingMediator.ViewComponent as GObject;
                // The loading popup is raised only when it exists and is on stage, so it stays
                // above this view while data loads.
                if (null != view && view.onStage)
                {
                    UIUtil.BringViewToFront(view);
                }
            }

            _appProxy.Status = AppStatus.LOADING;
            Facade.SendNotificationImmediately("EVT_BRING_CLOUD_VIEW_TO_FRONT");
            (Facade.RetrieveProxy("CourseProxy") as CourseProxy)?.LearningProxy.ChangeActionObject(this, false);
            // EnterChapter sets scaleY to 0; restoring it here shows the view again on every
            // registration.
            _viewComponent.scaleY = 1;
            _chapterList.numItems = 0;
            _backFromClass = false;
            UpdateTitle();

            // Only a second argument that is boolean true marks a return. HandleEyeCareEnd passes
            // { null, true }, while shorter args or a non-bool value leave the flag false.
            if (args.Length > 1 && args[1] is bool && (bool)args[1]) // 可能从子view回退，调用init
            {
                _backFromClass = true;
            }

            if (_backFromClass)
            {
                // A return with a location unit set skips all loading and goes straight to
                // ClassCenter2.
                if (_appProxy.LocationUnit != null)
                {
                    Facade.NavigateView("ClassCenter2.Main");
                    return;
                }
            }

            await base.InitData();
            _hasEyeCare = false; // GetChapteList改为一次性获取章节列表，不再遍历修改_chaptersData
            visibleChapterCount = 0;
            // Example: chapters [visible learning, hidden practice, visible rest] give
            // visibleChapterCount 2 and _hasEyeCare true.
            foreach (MortonUnitChapter chap in _chaptersData)
            {
                if (!chap.hide)
                    visibleChapterCount++;

                if (chap.itemType == ChapterLearningType.REST_TIME)
                    _hasEyeCare = true;
            }
            if (_hasEyeCare)
                EyeProtection.Instance.EyeProtectonStatus = EEyeProtectonStatus.None;

            InitChaperList();

            // Calls this class's InitData override, which merges progress and rebuilds the list a
            // second time.
            await InitData();
            // On a fresh entry, a cancelled request leaves the view for GetBackView; on a return
            // the view stays.
            if (WebAPI.Instance.IsRequestCanceled && !_backFromClass)
            {
                Facade.NavigateView(GetBackView());
                return;
            }

            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // On a return with nothing queued and at most one visible chapter, eye-protection
            // timing resumes and the view goes back.
            if (_backFromClass && appProxy.AutoEnterChapter == null && visibleChapterCount <= 1)
            {
                EyeProtection.Instance.EyeProtectonStatus = EEyeProtectonStatus.InTiming;
                Facade.NavigateView(GetBackView());
                return;
            }

            if (!_backFromClass)
            {
                // On a fresh entry with at most one visible chapter, the code picks a chapter
                // itself: the first unfinished one, hidden or not, or else the first that is not
                // rest time. For [finished rest, finished learning], the first loop finds nothing
                // and the second picks the learning chapter.
                if (visibleChapterCount <= 1 && appProxy.AutoEnterChapter == null)
                {
                    foreach (MortonUnitChapter chapter in _chaptersData)
                    {
                        if (!chapter.finished)
                        {
                            appProxy.AutoEnterChapter = chapter;
                            break;
                        }
                    }

                    if (appProxy.AutoEnterChapter == null)
                    {
                        foreach (MortonUnitChapter chapter in _chaptersData)
                        {
                            if (chapter.itemType != ChapterLearningType.REST_TIME)
                            {
                                appProxy.AutoEnterChapter = chapter;
                                break;
                            }
                        }
                    }
                }
            }

            if (appProxy.AutoEnterChapter != null)
            {
                MortonUnitChapter chapterData = appProxy.AutoEnterChapter;
                // Cleared before entering so a later OnRegister does not enter the same chapter
                // again.
                appProxy.AutoEnterChapter = null;

                EnterChapter(chapterData);
            }
            else
            {
                _appProxy.Status = AppStatus.ClassCenter_Chapter;
            }
        }

        /// <summary>
        /// A null or empty fromViewName falls back to ClassCenter2.Main.
        /// </summary>
        private string GetBackView()
        {
            // IDE讲解结束（重新上课）后在此界面回退可能意外从IDE出去，要求此界面回退都返回CC2
            string backview = string.IsNullOrEmpty(_unitDetailMediator.UnitCfg.fromViewName)
                ? "ClassCenter2.Main"
                : _unitDetailMediator.UnitCfg.fromViewName;

            return backview;
        }

        private void UpdateTitle()
        {
            GLabel label = _viewComponent.GetChild("title").asLabel;
            UnitItemMoton unit = _unitDetailMediator.UnitCfg;
            bool isLastVideo = unit.fromViewName == "CreativeSpace.Main"
                               || unit.fromViewName == "ExtensionClass.Main";

            label.title = unit.ClassCenterName; // ++ 首页加载课程 不显示分类
        }

        /// <summary>
        /// Touch scrolling is enabled only when the laid-out content is wider than the list. Errors
        /// are logged and not rethrown, leaving the list as far as it got.
        /// </summary>
        protected override void InitChaperList()
        {
            try
            {
                int chapterCount = _chaptersData.Count;
                _chapterList.itemRenderer = RenderChapterListItem;
                _chapterList.numItems = chapterCount;
                _chapterList.scrollPane.touchEffect = _chapterList.scrollPane.contentWidth > _chapterList.width;
                _chapterList.scrollPane.snapToItem = visibleChapterCount >= 3;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("in unit detail InitChaperList has e {0}", e.Message);
            }
        }


        /// <summary>
        /// Marks chapters from the unit's finish flag and server progress, unlocks the first
        /// unfinished visible chapter, rebuilds the list and scrolls to that chapter.
        /// </summary>
        protected override async FSTask InitData()
        {
            UnitItemMoton data = _unitDetailMediator.UnitCfg;
            if (data.finishFlag)
            {
                foreach (MortonUnitChapter chapter in _chaptersData)
                    chapter.unlocked = true;
            }

            await FSTask.Delay(1); // 为了弹板时不动画，修改位置

            // Progress is fetched only on a fresh entry; on a return the chapter flags already
            // held are kept.
            if (!_backFromClass)
            {
                UnitLearningProgress progress =
                    await _appProxy.GetUnitLearningProgress(_appProxy.UserId, data.classId, data.subjectId, data.templateId, data.unitId,
                        -1, data.extendLesson); // -1:discard // 课程id mock
                if (progress != null)
                {
                    foreach (MortonUnitChapter chapter in _chaptersData) // 未完成章节
                    {
                        ChapterEndTime et = progress.GetChapterEndTime(chapter.id);
                        // A chapter with a progress record becomes unlocked and finished when its
                        // end time is positive or it was already finished.
                        if (et != null && (et.chapterEndTime > 0 || chapter.finished)) // 当天已完成章节被设为finshed
                        {
                            chapter.unlocked = true;
                            chapter.finished = true; // finished表示其下方线unlocked ++220611 有可能短时间内全部完成
                        }
                    }
                }
            }

            // Counts every chapter, hidden ones included, so the result is a list index. For
            // [finished, hidden unfinished, unfinished] it stops at 2 and unlocks that chapter.
            // When none qualifies it ends on the last index, and on an empty list it stays -1.
            int newSelectIndex = -1;
            foreach (MortonUnitChapter chapter in _chaptersData) // 下一个未完成而且未隐藏的章节
            {
                newSelectIndex++;
                if (!chapter.finished && !chapter.hide)
                {
                    chapter.unlocked = true;
                    break;
                }
            }

            InitChaperList();
            _chapterList.ScrollToView(newSelectIndex);
        }

        protected override void RenderChapterListItem(int index, GObject item)
        {
            Controller state = item.asCom.GetController("state");
            Controller type = item.asCom.GetController("type");
            Controller point = item.asCom.GetController("point");

            state.SetSelectedPage("locked");
            MortonUnitChapter chapterData = _chaptersData[index];

            // 当前课节
            int index2 = 0;
            // index2 counts the visible chapters before this one, found by reference. The item is
            // current only when it is the last visible chapter, for example index2 2 with
            // visibleChapterCount 3; point page 0 marks it, 2 a finished chapter and 1 any other.
            bool isCurChapter = false;
            foreach (MortonUnitChapter chap in _chaptersData)
            {
                if (ReferenceEquals(chap, chapterData))
                {
                    break;
                }

                if (!chap.hide)
                    index2++;
            }

            if (!chapterData.hide && index2 + 1 == visibleChapterCount)
                isCurChapter = true;

            item.data = chapterData;
            item.asCom.GetChild("name").asTextField.text = chapterData.name;
            type.SetSelectedPage(chapterData.itemType.ToString());
            // index：章节序号（unit中）；index2：章节序号（可见章节中）
            
            point.selectedIndex = isCurChapter ? 0 : chapterData.finished ? 2 : 1;
            item.visible = !chapterData.hide;

            if (!chapterData.unlocked)
            {
                state.SetSelectedPage("locked");
            }
            else
            {
                state.SetSelectedPage(chapterData.finished ? "finish" : "normal");
            }

            // Rendered items can be reused, so the transition is stopped explicitly for locked or
            // finished chapters rather than left running.
            if (chapterData.unlocked && !chapterData.finished)
            {
                item.asCom.GetTransition("ani").Play();
            }
            else
            {
                item.asCom.GetTransition("ani").Stop();
            }

            // Set replaces any earlier handler, so re-rendering an item does not stack click
            // handlers.
            item.onClick.Set(OnClickChapterItem);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            Facade.SendNotification("EVT_HIDE_POPUP_LOADING");
        }

        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);
            switch (notification.Name)
            {
                case "EVT_EYE_CARE_END":
                    HandleEyeCareEnd();
                    break;
            }
        }

        /// <summary>
        /// Runs on EVT_EYE_CARE_END: marks the current chapter finished in the unit detail info,
        /// then reloads the view.
        /// </summary>
        async void HandleEyeCareEnd()
        {
            UnitItemDetailInfo unitDetailInfo = _unitDetailMediator.UnitCfg.detailInfo;
            CourseProxy courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            MortonUnitChapter curChapter = unitDetailInfo.GetChapter(courseProxy.CurChapterId);
            curChapter.finished = true;

            MortonUnitChapter nextChapter = unitDetailInfo.GetNextChapter(courseProxy.CurChapterId);

            // 自动进入下一个章节(如果存在才行)
            PopupCloudMediator.WaitingCloud = false;
            // WaitingCloud is set only when the finished chapter auto-advances to an existing next
            // chapter. The loop below then polls every 50 ms until it is false again, and
            // otherwise exits at once.
            if (nextChapter != null && curChapter.autoNext)
            {
                PopupCloudMediator.WaitingCloud = true;
                _appProxy.AutoEnterChapter = nextChapter;
                VeryFacade.Instance.ShowWindowAsync("PopupCloudView.Common");
            }

            while (PopupCloudMediator.WaitingCloud)
            {
                await FSTask.Delay(50);
            }

            Facade.SendNotification("EVT_HIDE_EYE_CARE_VIEW");
            courseProxy.LearningProxy.ResetData();
            // Re-runs registration as a return from class. With AutoEnterChapter set, OnRegister
            // passes the early exits and enters that chapter, unless a location unit sends it to
            // ClassCenter2 first.
            OnRegister(new[] { null, true as object });
        }

        /// <summary>
        /// Hides the view by scaling it to zero height, records the chapter type, and dispatches by
        /// item type. WRITE_HOMEWORK and any unlisted type leave success false, yet the begin event
        /// is still reported.
        /// </summary>
        private void EnterChapter(MortonUnitChapter chapterData) // 页面动画及其他行为 ★其他逻辑见scratchMorton Add
        {
            _viewComponent.scaleY = 0;
            bool enterSucess = false;
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            courseProxy.LearningProxy.ChapterType = chapterData.itemType.ToString();

            switch (chapterData.itemType)
            {
                case ChapterLearningType.PREPARATION:
                case ChapterLearningType.LEARNING_LINK:
                    enterSucess = OnClickLearningChapter(chapterData);
                    break;
                case ChapterLearningType.PACKAGE_HOMEWORK:
                    enterSucess = OnClickWriteHomework(chapterData);
                    break;
                case ChapterLearningType.LEARNING_REPORT:
                    enterSucess = OnClickLearningReport(chapterData);
                    break;
                case ChapterLearningType.PRACTICE:
                    enterSucess = OnClickPracticeChapter(chapterData);
                    break;
                case ChapterLearningType.REST_TIME:
                    enterSucess = EnterEyecareChapter(chapterData);
                    break;
                case ChapterLearningType.WRITE_HOMEWORK:
                    break;
            }

            ReportChapterBeginEvent(chapterData, enterSucess);
        }

    }
}

/*
 * Drives a unit's chapter-list screen. On registration it loads the chapters of the unit's first
 * part, fills the title and list, and starts a once-per-second polling loop that refreshes
 * homework state. In-range rows keep their chapter in item.data and set two controllers from the
 * chapter type and the unit's finish and homework state. Clicking a row sends analytics,
 * dispatches by chapter type to a start, homework, report or eye-care action, then reports a
 * chapter-begin event. OnCreate must run before OnRegister, because it fetches the view, AppProxy
 * and list, and _active ties the poll loop to the open dialog.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Player;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using LitJson;
using VeryFS.Framework.Runtime;
using Scripts.Hotfix.Proxies;
using static Dravilix.Morton3D.Player.EventBuilder;

namespace Scripts.Hotfix
{

    /// <summary>
    /// Serves as the action object while the chapter list is shown, exposing fixed source ids and
    /// types plus empty event data; subclasses can override TAG and the virtual init and render
    /// hooks.
    /// </summary>
    public class UnitDetailViewBase : IActionObject
    {
        protected AppProxy _appProxy;
        protected GList _chapterList;
        protected List<MortonUnitChapter> _chaptersData = new List<MortonUnitChapter>();
        /// <summary>
        /// Active-time seconds captured whenever a chapter-begin event is reported.
        /// </summary>
        protected float _chapterStartTime;
        /// <summary>
        /// True between OnRegister and OnRemove; CoundDownAsync stops looping once it turns false.
        /// </summary>
        protected bool _active = false;
        /// <summary>
        /// Unix seconds of the last homework request; back-dating it by 150 seconds passes the
        /// 120-second gap test, so the next poll tick requests at once.
        /// </summary>
        protected long _lastReqTime = 0;
        /// <summary>
        /// First item of the latest homework response; it drives the LEARNING_REPORT row state, and
        /// the poll loop ends once its correct status is non-zero.
        /// </summary>
        protected MortonHomeworkItem _homework = null;
        protected UnitDetailMediator _unitDetailMediator;
        protected GComponent _viewComponent;
        protected virtual string TAG => "UnitDetailViewBase";

        /// <summary>
        /// Reads through the mediator's current UnitCfg on every access, so it throws while UnitCfg
        /// is null.
        /// </summary>
        protected UnitItemDetailInfo UnitDetailInfo
        {
            get => _unitDetailMediator.UnitCfg.detailInfo;
        }

        protected VeryFacade Facade => VeryFacade.Instance;

        public GComponent ViewComponent => _viewComponent;

        public UnitDetailViewBase(UnitDetailMediator unitDetailMediator)
        {
            _unitDetailMediator = unitDetailMediator;
        }

        // dialog内容已经创建完毕，在这里初始化UI对象的逻辑
        public virtual void OnCreate()
        {
            _viewComponent = _unitDetailMediator.ViewComponent;
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _chapterList = _viewComponent.GetChild("chapterList").asList;
            _lastReqTime = TimeSource.UnixTime() - 150;
        }


        // 在dialog打开时进行的逻辑处理
        public virtual void OnRegister(object[] args)
        {
            _active = true;
            // Reset again so a reopened dialog polls right away instead of waiting out the
            // previous 120-second window.
            _lastReqTime = TimeSource.UnixTime() - 150;
            // 在这里初始化界面数据和显示
            InitData();
            // InitData has no await in its body, so it finishes synchronously and _chaptersData is
            // set before InitBase reads it.
            InitBase();

            // Not awaited; it ticks every second until OnRemove clears _active or the first
            // homework item gets a non-zero correct status.
            CoundDownAsync();

            // These back the StartTimeActivity and StartTimestamp properties of the action object.
            StartTimeActivity = TimeUtil.GetActiveTimeSecond();
            StartTimestamp = TimeUtil.GetTimestampMillisecond();


            if (_appProxy.HasNewAchievementUnlocked())
            {
                ShowNewAchievementPopupWindow();
            }
        }

        protected virtual void InitBase()
        {
            // The title and list both read UnitCfg, so a null config leaves them unfilled.
            if (_unitDetailMediator.UnitCfg != null)
            {
                InitTitle();
                InitChaperList();
            }
        }

        // 读取数据
        protected virtual async FSTask InitData()
        {
            try
            {
                // Only the first part is used; an empty parts list throws here, is logged, and
                // leaves _chaptersData as before, initially an empty list.
                var part = UnitDetailInfo.parts[0];
                if (part != null)
                {
                    _chaptersData = part.chapters;
                }
            }
            catch (Exception err)
            {
                Debug.LogErrorFormat("in unit detail view InitData has e {0}", err.Message);
            }
        }

        public virtual void OnRemove()
        {
            _active = false;
        }

        protected virtual void InitTitle()
        {
            GComponent title = _viewComponent.GetChild("title").asCom;
            UnitItemMoton unitCfg = _unitDetailMediator.UnitCfg;
            // Sequence 0 gets a fixed label; any other value is formatted into the numbered label,
            // e.g. sequence 3 shows 3 between the two characters.
            if (unitCfg.sequence == 0)
            {
                title.GetChild("level1Title").asTextField.text = "准备课";
            }
            else
            {
                title.GetChild("level1Title").asTextField.text = string.Format("第{0}节", unitCfg.sequence);
            }
            title.GetChild("level2Title").asTextField.text = unitCfg.name;
        }

        protected virtual void InitChaperList()
        {
            try
            {
                int chapterCount = _chaptersData.Count;
                // The renderer is assigned before numItems, so setting the count draws each row
                // through RenderChapterListItem.
                _chapterList.itemRenderer = RenderChapterListItem;
                _chapterList.numItems = chapterCount;
            }
            catch (Exception err)
            {
                Debug.LogErrorFormat("in unit detail view InitChaperList has e {0}", err.Message);
            }
        }

        protected virtual void RenderChapterListItem(int index, GObject item)
        {
            // Skips indexes past the data, which can happen when rows are re-rendered from the
            // poll loop or after the list changes.
            if (_chaptersData == null || index >= _chaptersData.Count)
                return;

            Controller c1 = item.asCom.GetController("c1");
            Controller c2 = item.asCom.GetController("c2");
            // c1 starts at state 0 and changes only in the branches below, so an unfinished unit's
            // homework row stays at 0; c2 is left untouched for types without a case here.
            c1.selectedIndex = 0;
            var chapterData = _chaptersData[index];
            // OnClickChapterItem and the poll loop read the chapter back from item.data.
            item.data = chapterData;

            bool unitFinished = UnitDetailInfo.finishFlag;
            // Fixed to true, so a LEARNING_LINK row takes state 6 when the unit is finished and 1
            // otherwise.
            bool unitUnlocked = true;
            switch (chapterData.itemType)
            {
                case ChapterLearningType.PREPARATION:
                    c1.selectedIndex = 1;
                    c2.selectedIndex = 0;
                    break;
                case ChapterLearningType.LEARNING_LINK:
                    if (unitUnlocked || unitFinished)
                    {
                        c1.selectedIndex = unitFinished ? 6 : 1;
                    }
                    else
                        c1.selectedIndex = 0;
                    c2.selectedIndex = 1;
                    break;
                case ChapterLearningType.PACKAGE_HOMEWORK:
                    c2.selectedIndex = 2;
                    if (unitFinished)
                        c1.selectedIndex = UnitDetailInfo.commitHomeworkCount == 0 ? 2 : 3;
                    break;
                case ChapterLearningType.LEARNING_REPORT:
                    c2.selectedIndex = 3;
                    // Needs both a polled homework item and at least one committed homework; a
                    // correct status below 1 selects 4, otherwise 5.
                    if (_homework != null && UnitDetailInfo.commitHomeworkCount > 0)
                        c1.selectedIndex = _homework.homeworkCorrectStatus < 1 ? 4 : 5;
                    break;
                case ChapterLearningType.PRACTICE:
                    c2.selectedIndex = 4;
                    if (UnitDetailInfo.commitHomeworkCount > 0)
                        c1.selectedIndex = 1;
                    else
                        c1.selectedIndex = 0;
                    break;
            }

            // Set replaces any earlier handler, so re-rendering a reused row never stacks click
            // callbacks.
            item.onClick.Set(OnClickChapterItem);
        }

        protected virtual void OnClickChapterItem(EventContext context)
        {
            var extraTrackProperties = new Dictionary<string, object>();
            extraTrackProperties["page_name"] = "章节选择页面";
            extraTrackProperties["refer_name"] = "课程中心";
            extraTrackProperties["block_name"] = "进入chapter";
            extraTrackProperties["element_name"] = "chapter";

            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // Common properties from AppProxy are merged into the click properties before the
            // element_click event is sent.
            appProxy.FillCommonTrackProperties(extraTrackProperties);
            SensorsAnalytics.SensorsDataAPI.Track("element_click", extraTrackProperties);

            // Depends on RenderChapterListItem having stored the chapter in the row's data.
            var itemData = (context.sender as GObject).data as MortonUnitChapter;
            HotLog.LogTrack(TAG, $"OnClickChapterItem {itemData.name}");
            // Locked chapters only show a hint; no proxy state changes and no begin event follows.
            if (!itemData.unlocked)
            {
                Facade.ShowHint("请先完成前面的项目");
            }
            else
            {
                var end = false;
                var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                // The type is set before dispatch so the started action can read it;
                // ReportChapterBeginEvent sets it again along with id and data.
                courseProxy.LearningProxy.ChapterType = itemData.itemType.ToString();

                // Each handler returns whether the chapter ends on entry; among them only
                // EnterEyecareChapter returns true, and WRITE_HOMEWORK or unlisted types leave end
                // false.
                switch (itemData.itemType)
                    {
                        case ChapterLearningType.PREPARATION:
                        case ChapterLearningType.LEARNING_LINK:
                            end = OnClickLearningChapter(itemData);
                            break;
                        case ChapterLearningType.PACKAGE_HOMEWORK:
                            end = OnClickWriteHomework(itemData);
                            break;
                        case ChapterLearningType.LEARNING_REPORT:
                            end = OnClickLearningReport(itemData);
                            break;
                        case ChapterLearningType.PRACTICE:
                            end = OnClickPracticeChapter(itemData);
                            break;
                        case ChapterLearningType.REST_TIME:
                            end = EnterEyecareChapter(itemData);
                            break;
                        case ChapterLearningType.WRITE_HOMEWORK:
                            break;
                    }

                // Reported even when the handler declined to open anything, e.g. the report of an
                // unfinished unit.
                ReportChapterBeginEvent(itemData, end);

                // Clears the shared IMHelper message data on every unlocked-chapter click.
                IMHelper.Instance.MessagesData.Clear();
            }
        }

        protected void ReportChapterBeginEvent(MortonUnitChapter chapterData, bool end)
        {
            _chapterStartTime = TimeUtil.GetActiveTimeSecond();

            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            if (courseProxy != null)
            {
                // Device model and OS name travel as extras on the Begin event.
                var jsonExtras = new JsonData()
                {
                    ["deviceName"] = SystemInfo.deviceModel, ["osName"] = SystemInfo.operatingSystem
                };
                courseProxy.LearningProxy.ChapterId = chapterData.id;
                courseProxy.LearningProxy.ChapterData = chapterData;
                courseProxy.LearningProxy.ChapterType = chapterData.itemType.ToString();
                // Builds a Begin event with this chapter as the object and the unit as its parent.
                courseProxy.LearningProxy.ReportLearningEvent(EventBuilder.BuildEventJson(
                    EventBuilder.EventType.Begin,
                    MortonObjectType.Chapter,
                    chapterData.id,
                    MortonObjectType.Unit,
                    UnitDetailInfo.id, jsonExtras));
                courseProxy.LearningProxy.TrackMortonChapterEnterEvent();
            }

            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            appProxy.HasCheckBluetoothKeyboard = false;
            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_unit_begin", UnitDetailInfo.id));
            
            UnitItemMoton unitCfg = _unitDetailMediator.UnitCfg;
            // First attendance is stamped in seconds only once; a value above zero is kept.
            if (unitCfg != null && unitCfg.firstAttendTime <= 0)
            {
                unitCfg.firstAttendTime = TimeUtil.GetTimestampSecond();
            }


            // When the handler reported that the chapter ends on entry, ChapterEnd with progress 1
            // follows the begin event at once.
            if (end)
            {
                courseProxy.ChapterEnd(chapterData.id, 1f);
            }
        }

        protected bool OnClickPracticeChapter(MortonUnitChapter chapterData)
        {
            // Practice and learning chapters send the same CMD_START_MORTON parameters, and
            // unlocked carries the chapter's finished flag.
            Facade.SendNotification(
                "CMD_START_MORTON",
                new StartMortonCommand.CommandParam()
                {
                    unitCfg = _unitDetailMediator.UnitCfg,
                    mortonId = chapterData.arrangementId,
                    parentId = chapterData.id, 
                    unlocked = chapterData.finished,
                    unitFinished = _unitDetailMediator.UnitCfg.finishFlag,
                    isDebug = false,
                    parentType = chapterData.itemType.ToString()
                }
            );

            return false;
        }
        protected bool OnClickLearningChapter(MortonUnitChapter chapterData)
        {
            Facade.SendNotification(
                "CMD_START_MORTON",
                new StartMortonCommand.CommandParam()
                {
                    unitCfg = _unitDetailMediator.UnitCfg,
                    mortonId = chapterData.arrangementId,
                    parentId = chapterData.id, 
                    unlocked = chapterData.finished,
                    unitFinished = _unitDetailMediator.UnitCfg.finishFlag,
                    isDebug = false,
                    parentType = chapterData.itemType.ToString()
                }
            );

            return false;
        }

        /// <summary>
        /// Returns the first LEARNING_LINK chapter in list order, or null when there is none.
        /// </summary>
        MortonUnitChapter GetFirstLearningChapter()
        {
            foreach (var chapter in _chaptersData)
            {
                if (chapter.itemType == ChapterLearningType.LEARNING_LINK)
                {
                    return chapter;
                }
            }

            return null;
        }

        protected bool OnClickWriteHomework(MortonUnitChapter chapterData)
        {
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            int lid = chapterData.arrangementId;
            // A homework chapter with no positive arrangement id borrows the first learning
            // chapter's; if that is missing or non-positive too, nothing is entered.
            if (lid <= 0)
            {
                HotLog.Info("Homework chapter dont have course, find takephoto homewrok in learning chapter");
                var chapter = GetFirstLearningChapter();
                if (chapter != null)
                    lid = chapter.arrangementId;
            }

            if (lid > 0)
            {
                // Not awaited, so the click handler returns while homework entry continues.
                courseProxy.EnterHomeworkAsync(lid, chapterData.id);
            }
        
            return false;
        }

        protected bool OnClickLearningReport(MortonUnitChapter chapterData)
        {
            // The report is refused with a message box until the unit is finished.
            if (!UnitDetailInfo.finishFlag)
            {
                VeryFS.Framework.Runtime.UIModule.MsgBox(I18NEx.Str("Tips"), "请先完成上课过程哦！", MsgBoxType.OK);
                return false;
            }

            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            // Switches the learning action object to this chapter under its unit before the report
            // opens; skipped when CourseProxy is not found.
            courseProxy?.LearningProxy.ChangeActionObject(
                new LearningActionObject(
                    chapterData.id, MortonObjectType.Chapter, UnitDetailInfo.id, MortonObjectType.Unit), false);
            var view = LearningReport.CreateInstance(this, chapterData);
            view.Open();
            return false;
        }

        public virtual string[] ListNotificationInterests()
        {
            // Returns a shared static array; HandleNotification acts on two of its names and
            // ignores the rest.
            return notificationInterests;
        }

        public virtual void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVENT_MORTON_PATH_END":
                    OnMortonPathEnd(notification.Body as JsonData);
                    break;
                case "UI_CHECK_NEW_ACHIEVEMENT_UNLOCKED":
                    if (_appProxy.HasNewAchievementUnlocked())
                    {
                        ShowNewAchievementPopupWindow();
                    }
                    break;
                default:
                    break;
            }
        }

        async void ShowNewAchievementPopupWindow()
        {
            // Waits 100 ms before opening the popup; as async void, its callers never wait for it.
            await FSTask.Delay(100);
            await Facade.ShowWindowAsync("PopupUnlockNewAchievement.Main");
        }

        private void OnMortonPathEnd(JsonData jsonData)
        {
            // The body must be JsonData with integer unitId and chapterId entries, or the casts
            // throw.
            int unitId = (int)jsonData["unitId"];
            int chapterId = (int)jsonData["chapterId"];

            foreach (var chapter in _chaptersData)
            {
                if (chapterId == chapter.id)
                {
                    if (chapter.itemType == ChapterLearningType.PREPARATION)
                    {

                    }
                    else if (chapter.itemType == ChapterLearningType.LEARNING_LINK)
                    {
                        // Ending a learning-link path marks the unit finished locally, so the
                        // rebuilt rows show finished states.
                        if (!UnitDetailInfo.finishFlag)
                        {
                            UnitDetailInfo.finishFlag = true;
                        }
                    }

                    // Rebuilds the whole list once the chapter matches, refreshing every row.
                    InitChaperList();
                }
            }

            // Back-dating makes the next poll tick request homework again right away.
            _lastReqTime = TimeSource.UnixTime() - 150;
        }

        async void CoundDownAsync()
        {
            do
            {
                var thisTime = TimeSource.UnixTime();
                // Example: last request at 1000 and now 1121 gives a gap of 121, over 120, so a
                // request is sent; at 1120 it waits.
                if (thisTime - _lastReqTime > 120 && _active)
                {
                    _lastReqTime = thisTime;
                    var homework = await _appProxy.RequestHomework(0);
                    if (homework != null && homework.homeworkItems != null && homework.homeworkItems.Count > 0)
                    {
                        int hwCount = 0;
                        foreach (var hwItem in homework.homeworkItems)
                        {
                            // Only items with a positive homeworkId count as committed.
                            if (hwItem.homeworkId > 0) hwCount++;
                        }

                        UnitDetailInfo.commitHomeworkCount = hwCount;
                        // Keeps only the first item, which the report row and the loop condition
                        // inspect.
                        _homework = homework.homeworkItems[0];

                        int index = 0;
                        // Only LEARNING_REPORT rows are re-rendered, with each child's position
                        // passed as its data index.
                        foreach (var item in _chapterList.GetChildren())
                        {
                            var itemData = item.data as MortonUnitChapter;
                            if (itemData != null) 
                            {
                                if (itemData.itemType == ChapterLearningType.LEARNING_REPORT)
                                {
                                    RenderChapterListItem(index, item);
                                }                            
                            }  
                            index++;
                        }
                    }
                }

                // One-second tick; the condition below ends the loop when the dialog closes or the
                // first homework item has a non-zero correct status.
                await FSTask.Delay(1000);
            } while (_active && (_homework == null || _homework.homeworkCorrectStatus == 0));
        }

        /// <summary>
        /// A fixed -1 source id; the parent is the configured unit.
        /// </summary>
        public int SourceId => -1;
        public int SourceIdRaw => SourceId;
        public int ParentId => _unitDetailMediator.UnitCfg.unitId;

        public EventBuilder.MortonObjectType SourceType => EventBuilder.MortonObjectType.ChapterList;

        public EventBuilder.MortonObjectType ParentType => EventBuilder.MortonObjectType.Unit;

        public string BusinessKey => "";

        private static readonly string[] notificationInterests = new string[]
        {
            "EVENT_MORTON_PATH_END",
            "APP_PAUSE",
            "APP_RESUME",
            "UI_CHECK_NEW_ACHIEVEMENT_UNLOCKED",
            "EVT_EYE_CARE_END"
        };
        /// <summary>
        /// Returns an empty JSON object; GetSnapshot does the same whatever state it is given.
        /// </summary>
        public JsonData GetEventData()
        {
            var data = new JsonData();
            data.SetJsonType(JsonType.Object);
            return data;
        }

        public JsonData GetSnapshot(int state = 0)
        {
            var data = new JsonData();
            data.SetJsonType(JsonType.Object);
            return data;
        }
        public float StartTimeActivity { get; set; }
        public long StartTimestamp { get; set; }

        /// <summary>
        /// Switches the action object to this chapter and opens the eye-care popup without awaiting
        /// it; returning true makes ReportChapterBeginEvent end the chapter at once.
        /// </summary>
        protected bool EnterEyecareChapter(MortonUnitChapter chapterData)
        {
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            courseProxy?.LearningProxy.ChangeActionObject(
                new LearningActionObject(chapterData.id, MortonObjectType.Chapter, UnitDetailInfo.id, MortonObjectType.Unit), false);
            Facade.ShowWindowAsync("PopupEyecareView.Common", new object[] { chapterData });
            return true;
        }
    }
}

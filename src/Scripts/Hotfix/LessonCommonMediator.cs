/*
 * Runs the lesson tab of the homepage as a PureMVC mediator. It reacts to notifications only while
 * the homepage's active tab index equals TAB_INDEX. A lesson-list change queues a recommend
 * request and restores cached models for the current subject and course category. Each request's
 * status change then goes to a handler that requests the level frame or level details, or fills
 * and refreshes the view; each handler first drops responses that no longer match the current
 * selection. OnCreate must run before OnRegister, because it builds the NormalLesson component,
 * creates the view module and measures the design sizes that row layout reads from the static
 * fields. The nested NormalLessonViewModule owns a virtual list of level title rows and unit rows,
 * plus a LevelListModule number strip that stays in step with it. proxy.model.locationUnit, the
 * unit the view should scroll to, is shared state that many paths set, consume or clear.
 */
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using UnityEngine;
using PureMVC.Interfaces;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using System;
using VeryFS.Framework.App;
using LitJson;
using System.Linq;


namespace Scripts.Hotfix
{
    [View("HomepageView.Universal", 0)]
    public class LessonCommonMediator : VeryMediator
    {
        /// <summary>
        /// HandleNotification returns at once unless homepageProxy.model.activateIndex equals this
        /// value, so every notification is ignored while another homepage tab is showing.
        /// </summary>
        private const int TAB_INDEX = 1;
        /// <summary>
        /// Number of unit cards per row. UpdagteLessonListData cuts each level's unit ids into rows
        /// of this size, and RenderListItem divides the row width by it.
        /// </summary>
        public static int ITEM_PER_ROW = 4;
        /// <summary>
        /// Design height of one unit row. OnCreate overwrites it with the measured sample row
        /// height, and RenderListItem multiplies it by the per-row card scale.
        /// </summary>
        public static int ONE_ROW_DESIGN_HEIGHT = 400;
        /// <summary>
        /// Design width of one unit card. OnCreate overwrites it with the package item width, and
        /// it is the divisor that gives each row's card scale.
        /// </summary>
        public static int DESIGN_ITEM_WIDTH = 288;
        /// <summary>
        /// Design gap between cards in a row. OnCreate overwrites it with the sample row's inner
        /// list columnGap.
        /// </summary>
        public static int DESIGN_ITEM_COLUMN_GAP = 20;
        /// <summary>
        /// Content scale reported by EVENT_LESSON_VIEWPORT_CHANGED. RenderListItem reads it to
        /// resize title rows whenever it is not 1.
        /// </summary>
        public static float CONTENT_SCALE = 1.0f;
        /// <summary>
        /// The lesson page's "listCom" child, assigned in OnCreate.
        /// </summary>
        private GComponent listCom;
        /// <summary>
        /// Fetched in OnRegister, so it stays null until then. CheckLessonDataCache and every
        /// handler dereference it.
        /// </summary>
        private LessonProxy proxy;
        private HomepageProxy homepageProxy;
        /// <summary>
        /// Created in OnCreate. Every notification branch and OnRegister call into it, so OnCreate
        /// must run before any of them.
        /// </summary>
        private NormalLessonViewModule _normalLessonViewModule;

        /// <summary>
        /// Notification names this mediator subscribes to. Each name has its own branch in
        /// HandleNotification, and any other name falls through without effect.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "EVENT_CHANGE_LESSONLIST",
            "EVENT_VIEWTASK_STATUS_CHANGED",
            "EVENT_LESSON_VIEWPORT_CHANGED",
            "EVT_RELATED_EXTENDED_LESSON_UPDATED",
            "EVENT_QUESTION_SHOW",
            "EVENT_UNIT_LEARN_PROGRESS_CHAPTER"
        };

        /// <summary>
        /// Also used as the tag for every HotLog.LogTrack call in the mediator.
        /// </summary>
        public override string MediatorName
        {
            get { return "[LessonCommonMediator]"; }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// Resolves the current subject id and course category id from the selection indexes, then
        /// copies whatever the lesson data cache holds for that pair into the proxy model. A cached
        /// frame is drawn at once, without waiting for network tasks.
        /// </summary>
        private void CheckLessonDataCache()
        {
            SubjectsModel subjectsModel = proxy.model.Get<SubjectsModel>();
            if (subjectsModel == null)
                return;

            // -1 marks an id as unresolved. The cache branch below runs only when both ids end up
            // greater than zero.
            int subjectId = -1;
            int ccId = -1;
            int subjectIndex = proxy.model.subjectIndex;
            int ccDataIndex = proxy.model.ccDataIndex;
            int ccDirectionIndex = proxy.model.ccDirectionIndex;
            LessonSubject subject = subjectsModel.GetSubjectByIndex(subjectIndex);
            if (subject != null)
            {
                subjectId = subject.GetSubjectId();
                SubjectCCData ccData = subjectsModel.GetCCData(subjectIndex, ccDataIndex);
                // Clamps the direction index to the last existing direction. A null directionList
                // counts as length 1, giving a maximum index of 0. Example: ccDirectionIndex 3
                // with two directions gives Mathf.Min(3, 1) = 1.
                int directionIndex = Mathf.Min(ccDirectionIndex, (ccData.directionList?.Length ?? 1) - 1);
                ccId = subject.GetCCDataId(ccDataIndex, directionIndex);
            }

            if (subjectId > 0 && ccId > 0)
            {
                // Ensures a levels model exists for the pair. A missing one is created empty and
                // stored in the cache before it is set on the model, so later lookups for the same
                // pair find it.
                NormalLessonLevelsModel levelsModel = proxy.model.lessonDataCache.GetDetail(subjectId, ccId);
                if (levelsModel == null)
                {
                    levelsModel = new NormalLessonLevelsModel();
                    proxy.model.lessonDataCache.SetLessonDetail(subjectId, ccId, levelsModel);
                }
                HotLog.LogTrack(MediatorName, $" NormalLessonLevelsModel set {subjectId},{ccId}");
                proxy.model.Set(levelsModel);

                NormalLessonFrameModel frameModel = proxy.model.lessonDataCache.GetFrame(subjectId, ccId);
                if (frameModel != null)
                {
                    proxy.model.Set(frameModel);
                }

                NormalLessonRecommend recommend = proxy.model.lessonDataCache.GetRecommend(subjectId, ccId);
                if (recommend != null)
                {
                    proxy.model.Set(recommend);
                    // A recommend entry only supplies the location when none is set yet, so a
                    // location set earlier, such as the one OnRegister builds from a homework edit
                    // context, takes priority.
                    if (proxy.model.locationUnit == null)
                    {
                        proxy.model.locationUnit = recommend.ToLocationUnit();
                    }
                }

                // Fills the list only when a cached frame was found. Otherwise the recommend task
                // queued by the caller leads to a frame request in OnRecommendLessonTask.
                if (frameModel != null)
                {
                    _normalLessonViewModule.FillLessonsFrame(false);
                }
            }
        }

        /// <summary>
        /// Dispatches on notification.Name. The early return below makes every branch depend on the
        /// lesson tab being active.
        /// </summary>
        public override async void HandleNotification(INotification notification)
        {
            if (homepageProxy.model.activateIndex != TAB_INDEX)
                return;

            if (notification.Name == "EVENT_CHANGE_LESSONLIST")
            {
                // Indexes the subject and course-category arrays directly, so it requires
                // subjectIndex and ccDataIndex to be valid for the current SubjectsModel.
                LessonSubject[] subjects = proxy.model.Get<SubjectsModel>().subjects;
                SubjectCCData ccData = subjects[proxy.model.subjectIndex].ccDatas[proxy.model.ccDataIndex];
                // categoryType 0 takes the normal lesson flow. Any other type clears the view
                // module's scroll and tracking state, and type 1 also calls
                // CheckIsHasQuestion(true).
                if (ccData.categoryType == 0)
                {
                    HotLog.LogTrack(MediatorName, "切换到学习：普通页面-" + ccData.ccName);
                    // The recommend task reports back through EVENT_VIEWTASK_STATUS_CHANGED, and
                    // on Success it is handled by OnRecommendLessonTask.
                    ViewTaskQueue.Instance.Add(new NormalLessonRecommendTask(this), reInit: true);
                    proxy.CheckIsHasQuestion(false);
                    _normalLessonViewModule.RefreshCategoryDirectionCombox();
                    // Runs after the direction combo box is refreshed, so a cached frame is drawn
                    // with the current direction selection.
                    CheckLessonDataCache();
                }
                else
                {
                    if (ccData.categoryType == 1)
                    {
                        proxy.CheckIsHasQuestion(true);
                    }
                    _normalLessonViewModule.ClearData();
                }
            }
            else if (notification.Name == "EVENT_VIEWTASK_STATUS_CHANGED")
            {
                // The body is cast with as. A non-task body gives null, every type test below
                // fails, and only the placeholder check runs.
                ViewRequestTask task = notification.Body as ViewRequestTask;
                // Whenever any request is in flight and no frame model is loaded yet, a
                // placeholder frame of empty cards is shown. This runs for every task type before
                // the type dispatch.
                if (proxy.model.ExistAnyNetwork())
                {
                    NormalLessonFrameModel lessonFrameModel = proxy.model.Get<NormalLessonFrameModel>();
                    if (lessonFrameModel == null)
                    {
                        _normalLessonViewModule.FillDummyFrame();
                    }
                }

                // The chain tests these types in order, and a task is handled by the first branch
                // it matches. Only the status named in each branch has an effect; other statuses
                // are ignored.
                NormalLessonRecommendTask recommendTask = task as NormalLessonRecommendTask;
                NormalLessonFrameTask frameTask = task as NormalLessonFrameTask;
                NormalLessonLevelTask levelTask = task as NormalLessonLevelTask;
                LessonLevelRelatedLiveTask liveTask = task as LessonLevelRelatedLiveTask;
                if (recommendTask != null)
                {
                    if (task.status == RequestTask.Status.Success)
                    {
                        OnRecommendLessonTask();
                    }
                }
                else if (frameTask != null)
                {
                    if (task.status == RequestTask.Status.Success)
                    {
                        OnLessonFrameTask(frameTask);
                    }
                }
                else if (levelTask != null)
                {
                    if (task.status == RequestTask.Status.Success)
                    {
                        OnLessonDetailTask(levelTask);
                    }
                }
                else if (liveTask != null)
                {
                    if (task.status == RequestTask.Status.Success)
                    {
                        // Marks the level frame as having its live data requested. RenderListItem
                        // emits card-show tracking for a level only after this flag is set.
                        NormalLessonFrameModel frameModel = proxy.model.Get<NormalLessonFrameModel>();
                        LevelFrame levelFrame = frameModel?.GetLevelFrameBySequence(liveTask.templateId, liveTask.courseLevel);
                        if (levelFrame != null)
                        {
                            levelFrame.liveDataRequested = true;
                        }
                        _normalLessonViewModule.Refresh();

                        NormalLessonLevelsModel levelDetailModel = proxy.model.Get<NormalLessonLevelsModel>();
                        LessonLevel levelDetail = levelDetailModel?.GetLevelByCourseLevel(liveTask.templateId, liveTask.courseLevel);
                        long timeNow = TimeUtil.GetTimestampSecond();
                        RelatedExtendCourseModel relatedCourseModel = proxy.model.Get<RelatedExtendCourseModel>();
                        long requestTime = relatedCourseModel.GetRequestTime(liveTask.templateId, liveTask.courseLevel);
                        // Re-requests related extended courses for a template and course level
                        // only when the level still has an unattended unit and more than 300
                        // seconds have passed since the last request. Example: last request at
                        // 1000 and now 1250 gives 250, so nothing is sent; at 1301 the task is
                        // queued and 1301 is recorded.
                        if (levelDetail != null && levelDetail.HaveUnAttendedUnit() && timeNow - requestTime > 300)
                        {
                            ViewTaskQueue.Instance.Add(new RelatedExtendCourseTask(this, liveTask.subjectId, liveTask.templateId, liveTask.courseLevel), reInit: true);
                            relatedCourseModel.AddRequestTime(liveTask.templateId, liveTask.courseLevel, timeNow);
                        }
                    }
                }
                else if (task is RelatedExtendCourseTask)
                {
                    if (task.status == RequestTask.Status.Success)
                    {
                        _normalLessonViewModule.Refresh();
                    }
                }
                else if (task is RequestSubjectsTask)
                {
                    // On Activated, the global recommend selection replaces the current selection,
                    // but only when all three of its indexes are non-negative. On Success only the
                    // direction combo box is rebuilt.
                    if (task.status == RequestTask.Status.Activated)
                    {
                        if (proxy.model.globalRecommendSubjectIndex >= 0 &&
                            proxy.model.globlRecommendCCDataIndex >= 0 &&
                            proxy.model.globlRecommendCCDirectionIndex >= 0)
                        {
                            proxy.model.subjectIndex = proxy.model.globalRecommendSubjectIndex;
                            proxy.model.ccDataIndex = proxy.model.globlRecommendCCDataIndex;
                            proxy.model.ccDirectionIndex = proxy.model.globlRecommendCCDirectionIndex;
                        }
                        LocationUnitData locationUnit = proxy.model.locationUnit;
                        // The guide extra tracking list is cleared unless the current location
                        // came from a class.
                        if (locationUnit == null || !locationUnit.fromClass)
                        {
                            UniversalEventTrack.ClearGuideExtraTrackedList();
                        }
                    }
                    else if (task.status == RequestTask.Status.Success)
                    {
                        _normalLessonViewModule.RefreshCategoryDirectionCombox();
                    }
                }
                else if (task is HomepageLiveTask)
                {
                    if (task.status == RequestTask.Status.Success)
                    {
                        proxy?.OnHomepageLiveTask();
                    }
                }
            }
            else if (notification.Name == "EVENT_LESSON_VIEWPORT_CHANGED")
            {
                // Unboxes the body as a float, so the sender must post a boxed float. The value is
                // kept in the static field for later title row renders and passed on to the level
                // strip.
                CONTENT_SCALE = (float)notification.Body;
                _normalLessonViewModule.ScaleContent(CONTENT_SCALE);
            }
            else if (notification.Name == "EVT_RELATED_EXTENDED_LESSON_UPDATED")
            {
                _normalLessonViewModule.Refresh();
            }
            else if (notification.Name == "EVENT_UNIT_LEARN_PROGRESS_CHAPTER")
            {
                _normalLessonViewModule.Refresh();
            }
            else if (notification.Name == "EVENT_QUESTION_SHOW")
            {
                JsonData json = notification.Body as JsonData;
                // Opens the question popup with the JSON body as its single argument.
                Facade.ShowWindowAsync("PopupQuestion.Main", new object[] { json }, true);
            }
        }

        /// <summary>
        /// Builds the lesson view tree: item 1 of the root contentList is the lesson page. A new
        /// NormalLesson component is placed inside its "common" child, then one unit row is
        /// measured to capture the design sizes.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            GComponent root = ViewComponent.GetChild("root").asCom;
            GList contentList = root.GetChild("contentList").asList;
            GComponent lessonPage = contentList.GetChildAt(1).asCom;
            GComponent commonCom = lessonPage.GetChild("listCom").asCom.GetChild("common").asCom;
            GComponent normalLesson = UIPackage.CreateObject("Universal", "NormalLesson").asCom;
            listCom = lessonPage.GetChild("listCom").asCom;
            // Copies the current height first. The Size relation then keeps the NormalLesson
            // component following later size changes of "common".
            normalLesson.height = commonCom.height;
            normalLesson.AddRelation(commonCom, RelationType.Size);
            commonCom.AddChild(normalLesson);
            _normalLessonViewModule = new NormalLessonViewModule(normalLesson);

            // Adds a sample row from the pool only to read its height and its inner list's column
            // gap, together with the card width from the package item. It is returned to the pool
            // right after, so the list starts empty. These values drive the row scaling in
            // RenderListItem.
            GList unitList = normalLesson.GetChild("listCom").asList;
            GObject sampleRow = unitList.AddItemFromPool();
            PackageItem unitItem = UIPackage.GetItemByURL(UIPackage.GetItemURL("Universal", "NormalUnitItem"));
            DESIGN_ITEM_WIDTH = unitItem.width;
            DESIGN_ITEM_COLUMN_GAP = sampleRow.asCom.GetChild("list").asList.columnGap;
            ONE_ROW_DESIGN_HEIGHT = (int)sampleRow.height;
            unitList.RemoveChildToPool(sampleRow);
        }

        /// <summary>
        /// Fetches the proxies, subscribes OnUpdate to the app update loop (OnRemove unsubscribes
        /// it) and initialises the view module. It then consumes any pending homework edit context.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            proxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            AppModule.onUpdate += OnUpdate;
            _normalLessonViewModule.Init();

            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            if (appProxy.editHomeworkContext != null)
            {
                MyWorkEditContext editContext = appProxy.editHomeworkContext;
                // The context is cleared before it is used, so a later registration does not
                // reopen the same homework. The location is set before ShowHomework, so the lesson
                // list can scroll to that unit when it fills.
                appProxy.ClearEditHomework();
                proxy.model.locationUnit = editContext.ToLocation();
                UnitItemMoton unitInfo = editContext.unitInfo;
                appProxy.ShowHomework(unitInfo.unitId, unitInfo.classId, unitInfo.categoryId, unitInfo.subjectId, unitInfo, editContext.targetHomeworkId);
            }
        }

        /// <summary>
        /// Undoes OnRegister: it stops the update loop and removes the module's list handlers and
        /// tweens. It also has the related course model drop its finished lessons.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            AppModule.onUpdate -= OnUpdate;
            _normalLessonViewModule.Dispose();
            RelatedExtendCourseModel relatedCourseModel = proxy.model.Get<RelatedExtendCourseModel>();
            if (relatedCourseModel != null)
            {
                relatedCourseModel.RemoveFinishedLesson();
            }
        }

        /// <summary>
        /// Called every frame through AppModule.onUpdate while the mediator is registered, and
        /// drives all of the view module's timers.
        /// </summary>
        private void OnUpdate()
        {
            _normalLessonViewModule.Update();
        }

        /// <summary>
        /// Picks the location to show. It keeps an existing location, else builds one from the
        /// recommended unit when its unitId is positive, else builds a default on the first subject
        /// id and first course category id with -1 template, level and unit. If the frame does not
        /// yet contain that level, a frame request is queued and handled later by
        /// OnLessonFrameTask; otherwise the list is rebuilt and refreshed in place.
        /// </summary>
        private async void OnRecommendLessonTask()
        {
            LocationUnitData locationUnit = proxy.model.locationUnit;
            if (locationUnit == null)
            {
                NormalLessonRecommend recommendUnit = proxy.model.Get<NormalLessonRecommend>();
                if (recommendUnit != null && recommendUnit.unitData.unitUser.unitId > 0)
                {
                    LessonUnitUser unitUser = recommendUnit.unitData.unitUser;
                    locationUnit = new LocationUnitData();
                    locationUnit.subjectId = unitUser.subjectId;
                    locationUnit.templateId = unitUser.templateId;
                    locationUnit.levelId = unitUser.courseId;
                    locationUnit.courseCategoryId = unitUser.courseCategoryId;
                    locationUnit.unitId = unitUser.unitId;
                    proxy.model.locationUnit = locationUnit;
                }
                else
                {
                    locationUnit = new LocationUnitData();
                    // Reads element 0 of both id arrays, so it requires the current subject and
                    // course category to have at least one id each.
                    locationUnit.subjectId = proxy.model.CurrentSubject.subjectIds[0];
                    locationUnit.courseCategoryId = proxy.model.CurrentSubjectCCData.ccIds[0];
                    locationUnit.templateId = -1;
                    locationUnit.levelId = -1;
                    locationUnit.unitId = -1;
                    proxy.model.locationUnit = locationUnit;
                }
            }

            NormalLessonFrameModel frameModel = proxy.model.Get<NormalLessonFrameModel>();
            LevelFrame levelFrame;
            // A location that carries live course info is matched by template and course-level
            // sequence instead of by level id.
            if (locationUnit.liveCourseInfo == null)
                levelFrame = frameModel?.GetLevelFrame(locationUnit.levelId);
            else
                levelFrame = frameModel?.GetLevelFrameBySequence(locationUnit.liveCourseInfo.templateId, locationUnit.liveCourseInfo.courseLevel);

            if (levelFrame == null)
            {
                AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                bool filterSoftPython = await appProxy.IsFilterSoftPython();
                JsonData filterContentTypes = null;
                JsonData filterUnitShowTypes = null;
                // Adds filters only for subject id 19, and only when IsFilterSoftPython returns
                // true. Both filters are JSON objects keyed "19": one maps to the array
                // SOFT_PROJECT, CONTEST, STAGE, the other to the array [0]. Otherwise both stay
                // null.
                if (locationUnit.subjectId == 19 && filterSoftPython)
                {
                    JsonData filterContent = new JsonData();
                    filterContent.SetJsonType(JsonType.Array);
                    filterContent.Add("SOFT_PROJECT");
                    filterContent.Add("CONTEST");
                    filterContent.Add("STAGE");
                    filterContentTypes = new JsonData();
                    filterContentTypes["19"] = filterContent;

                    filterContent = new JsonData();
                    filterContent.SetJsonType(JsonType.Array);
                    filterContent.Add(0);
                    filterUnitShowTypes = new JsonData();
                    filterUnitShowTypes["19"] = filterContent;
                }

                int[] subjectIds = proxy.model.CurrentSubject.subjectIds;
                int[] ccIds = proxy.model.CurrentSubjectCCData.ccIds;
                // For subject 21 the course category list is replaced by the selected direction's
                // single courseCategoryId, when that direction exists. OnLessonFrameTask and
                // OnLessonDetailTask apply the same rule when matching responses.
                if (proxy.model.CurrentSubject.IsSubject(21))
                {
                    SubjectCDDataDirection ccDirection = proxy.model.CurrentSubjectCCData.GetDirection(proxy.model.ccDirectionIndex);
                    if (ccDirection != null)
                    {
                        ccIds = new int[] { ccDirection.courseCategoryId };
                    }
                }
                ViewTaskQueue.Instance.Add(new NormalLessonFrameTask(this, subjectIds, ccIds, filterContentTypes, filterUnitShowTypes), reInit: true);
            }
            else
            {
                // Rebuilds the row list from the existing frame, then re-renders the visible rows.
                _normalLessonViewModule.UpdagteLessonListData();
                _normalLessonViewModule.Refresh();
                // A location from a class gets a second refresh one second later.
                if (locationUnit.fromClass)
                {
                    await FSTask.Delay(1000);
                    _normalLessonViewModule.Refresh();
                }
                NormalLessonLevelsModel lessonDetail = proxy.model.Get<NormalLessonLevelsModel>();
                // Marks the levels model dirty before the view re-requests details.
                lessonDetail.SetDirty();
                // Locations not from a class refill the frame, which scrolls to the location. A
                // class location only runs the scroll-end pass, which requests details for the
                // rows on screen.
                if (!locationUnit.fromClass)
                {
                    _normalLessonViewModule.FillLessonsFrame(false);
                }
                else
                {
                    _normalLessonViewModule.OnScrollEnd("OnRecommendLessonTask");
                }
            }
        }

        /// <summary>
        /// Drops a stale frame response when the current subject ids or course category ids no
        /// longer equal the ones the task was sent with, compared element by element. Example: the
        /// user switches course category while the request is in flight, so the arrays differ and
        /// nothing is drawn.
        /// </summary>
        private void OnLessonFrameTask(NormalLessonFrameTask frameTask)
        {
            int[] subjectIds = proxy.model.CurrentSubject.subjectIds;
            if (!subjectIds.SequenceEqual(frameTask.subjectIds))
                return;

            if (!proxy.model.CurrentSubject.IsSubject(21))
            {
                int[] ccIds = proxy.model.CurrentSubjectCCData.ccIds;
                if (!ccIds.SequenceEqual(frameTask.ccIds))
                    return;
            }
            else
            {
                SubjectCDDataDirection ccDirection = proxy.model.CurrentSubjectCCData.GetDirection(proxy.model.ccDirectionIndex);
                // For subject 21 without a resolvable direction, no course category comparison is
                // made.
                if (ccDirection != null)
                {
                    int[] ccIds = new int[] { ccDirection.courseCategoryId };
                    if (!ccIds.SequenceEqual(frameTask.ccIds))
                        return;
                }
            }

            NormalLessonFrameModel frameModel = proxy.model.Get<NormalLessonFrameModel>();
            LocationUnitData locationUnit = proxy.model.locationUnit;
            if (frameModel != null && locationUnit != null)
            {
                // If the location's level is not in the new frame, the location falls back to the
                // first level frame. It takes that frame's course id, template id and first unit
                // id, but only if the frame has at least one unit.
                LevelFrame levelFrame = frameModel.GetLevelFrame(locationUnit.levelId);
                HotLog.LogTrack(MediatorName, "level is null ? " + (levelFrame == null).ToString());
                if (levelFrame == null)
                {
                    levelFrame = frameModel.GetLevelFrameByIndex(0);
                    if (levelFrame != null && levelFrame.unitIds.Count > 0)
                    {
                        proxy.model.locationUnit.levelId = levelFrame.courseId;
                        proxy.model.locationUnit.templateId = levelFrame.templateId;
                        proxy.model.locationUnit.unitId = levelFrame.unitIds[0];
                        HotLog.LogTrack(MediatorName, "找不到推荐的unit");
                    }
                }
            }
            // Runs for every response that passed the staleness checks, whether or not the
            // location was rewritten.
            _normalLessonViewModule.FillLessonsFrame(false);
        }

        /// <summary>
        /// Applies the same staleness rule as OnLessonFrameTask, but compares only the first
        /// subject id and the first course category id, or the direction's id for subject 21.
        /// </summary>
        private void OnLessonDetailTask(NormalLessonLevelTask levelTask)
        {
            int subjectId = proxy.model.CurrentSubject.subjectIds[0];
            if (subjectId != levelTask.subjectId)
            {
                HotLog.LogTrack(MediatorName, $"subjectId:{subjectId} != levelTask.subjectId:{levelTask.subjectId}");
                return;
            }

            if (!proxy.model.CurrentSubject.IsSubject(21))
            {
                int ccId = proxy.model.CurrentSubjectCCData.ccIds[0];
                if (ccId != levelTask.ccId)
                {
                    HotLog.LogTrack(MediatorName, $"ccId:{ccId} != levelTask.ccId:{levelTask.ccId}");
                    return;
                }
            }
            else
            {
                SubjectCDDataDirection ccDir = proxy.model.CurrentSubjectCCData.GetDirection(proxy.model.ccDirectionIndex);
                if (ccDir != null)
                {
                    if (levelTask.ccId != ccDir.courseCategoryId)
                    {
                        HotLog.LogTrack(MediatorName, $"ccDir.courseCategoryId:{ccDir.courseCategoryId} != levelTask.ccId:{levelTask.ccId}");
                        return;
                    }
                }
            }
            // Passes only template and level ids on. The view module reads the loaded detail back
            // from the proxy model.
            _normalLessonViewModule.OnLessonDetailTask(levelTask.templateId, levelTask.levelId);
        }

        /// <summary>
        /// Maps a template's sequence index to a tag background colour string. Any index outside
        /// the ten entries, including -1, gets entry 0.
        /// </summary>
        private class TemplateSequenceBgColor
        {
            static string[] colors = new string[]
            {
                "#00B9A3",
                "#F18200",
                "#89B900",
                "#FF6939",
                "#FF6939",
                "#ED3F69",
                "#4B65FF",
                "#C86DD7",
                "#00A6ED",
                "#7368F0"
            };
            public static string GetColor(int index)
            {
                if (index >= 0 && index < colors.Length)
                    return colors[index];
                return colors[0];
            }
        }

        /// <summary>
        /// Runs the level number strip next to the lesson list. Its main list holds five hidden
        /// padding items before and after the real levels, numItems = levels + 10. A second
        /// highlight list shows one number per level and is kept at the same vertical scroll
        /// position. A bubble shows the name of the hovered or centred level. Scrolling the strip
        /// scrolls the lesson list, and the lesson list scrolls the strip back with followScroll
        /// set so the two do not feed each other.
        /// </summary>
        private class LevelListModule
        {
            const string TAG = "[LevelListModule] ";
            LevelFrame[] _levelFrames;
            GComponent _viewRoot;
            GList _mainList;
            GList _highLightList;
            NormalLessonViewModule _lessonViewModule;
            GComponent _bubbleCom;
            GButton _btnUp;
            GButton _btnDown;
            /// <summary>
            /// Earliest Time.time at which the next wheel step is accepted.
            /// </summary>
            float nextWheelTime;
            /// <summary>
            /// Item under the pointer and how long it has been hovered. The bubble appears once the
            /// hover passes 0.1 seconds.
            /// </summary>
            GObject _hoveredLevelObj;
            float _hoveredTime;
            /// <summary>
            /// Scroll position at the last lesson list sync. OnTouchList sets it to int.MaxValue,
            /// so the next scroll is always more than 10 away and syncs.
            /// </summary>
            float _scrollPaneY = 0;
            /// <summary>
            /// True while the strip is being moved by the lesson list. OnScroll and OnScrollEnd
            /// then skip syncing back to the lesson list.
            /// </summary>
            bool _followScroll = false;
            /// <summary>
            /// Scroll end detection: each OnScroll sets _scrolling and restarts the 0.2 second
            /// timer, and Update calls OnScrollEnd once no scroll event arrives for that long.
            /// </summary>
            bool _scrolling = false;
            float _scrollTimer = 0.2f;
            /// <summary>
            /// Countdown that plays the "disappear" transition when it drops below zero, counted
            /// only while _bubbleTimerFlag is set.
            /// </summary>
            float _bubbleTimer = 2.0f;
            bool _bubbleTimerFlag = false;

            public LevelListModule(GComponent view, NormalLessonViewModule lessonViewModule)
            {
                _viewRoot = view;
                _lessonViewModule = lessonViewModule;
                _mainList = view.GetChild("list").asList;
                _highLightList = view.GetChild("highLightList").asList;
                // Renderers for the padded number list and the highlight list.
                _mainList.itemRenderer = RenderListItem1;
                _highLightList.itemRenderer = RenderListItem2;
                _mainList.onTouchBegin.Set(OnTouchList);
                _mainList.scrollPane.onScroll.Set(OnScroll);
                // Built-in wheel scrolling is turned off, and OnMouseWheel moves one step per
                // accepted wheel event instead.
                _mainList.scrollPane.mouseWheelEnabled = false;
                _mainList.rootContainer.onMouseWheel.Add(OnMouseWheel);
                _bubbleCom = view.GetChild("bubble").asCom;
                _btnUp = view.GetChild("btnUp").asButton;
                _btnDown = view.GetChild("btnDown").asButton;
                _btnUp.onClick.Add(OnClickBtnUp);
                _btnDown.onClick.Add(OnClickBtnDown);
            }
            /// <summary>
            /// Divides the current scale on every call, so calls compound: two calls with 2 take a
            /// scale of 1 to 0.25.
            /// </summary>
            public void ScaleContent(float scale)
            {
                _viewRoot.scale /= scale;
            }
            /// <summary>
            /// Both arrow buttons move one item from the first visible index and do nothing while
            /// the lesson list is scrolling.
            /// </summary>
            void OnClickBtnUp()
            {
                if (_lessonViewModule.Scrolling)
                    return;
                int scrollToIndex = _mainList.GetFirstChildInView();
                _mainList.ScrollToView(scrollToIndex - 1, true, true);
            }
            void OnClickBtnDown()
            {
                if (_lessonViewModule.Scrolling)
                    return;
                int scrollToIndex = _mainList.GetFirstChildInView();
                _mainList.ScrollToView(scrollToIndex + 1, true, true);
            }
            /// <summary>
            /// Index 5 is the first real level. The up arrow shows once the first visible index
            /// passes 5. The down arrow shows while that index is below Length - 6; with 12 levels
            /// it disappears when index 6 is first.
            /// </summary>
            void UpdateArrowButtonVisible()
            {
                int scrollToIndex = _mainList.GetFirstChildInView();
                _btnUp.visible = scrollToIndex > 5;
                _btnDown.visible = scrollToIndex < _levelFrames.Length - 6;
            }
            /// <summary>
            /// A touch hands control to the strip. It stops following, forces the next scroll to
            /// sync, and if the lesson list is mid-scroll, jumps it at once without animation to
            /// the level centred in the strip.
            /// </summary>
            private void OnTouchList()
            {
                _followScroll = false;
                _scrollPaneY = int.MaxValue;
                if (_lessonViewModule.Scrolling)
                {
                    UpdateUnitList(false);
                }
            }

            private void OnRollOver(EventContext context)
            {
                _hoveredTime = 0f;
                _hoveredLevelObj = context.sender as GObject;
            }
            private void OnRollOut()
            {
                _hoveredTime = 0f;
                _hoveredLevelObj = null;

                HideBubbleImmediately();
            }
            /// <summary>
            /// Accepts at most one wheel step per ScrollPane.TWEEN_TIME_GO. Only the sign of the
            /// delta matters: negative scrolls up, zero or positive scrolls down.
            /// </summary>
            private void OnMouseWheel(EventContext context)
            {
                if (Time.time < nextWheelTime)
                {
                    return; // wheel too fast.
                }
                nextWheelTime = Time.time + ScrollPane.TWEEN_TIME_GO;
                InputEvent evt = context.inputEvent;
                float delta = evt.mouseWheelDelta / Stage.devicePixelRatio;
                if (delta < 0)
                {
                    _mainList.scrollPane.ScrollUp();
                }
                else
                {
                    _mainList.scrollPane.ScrollDown();
                }
            }
            /// <summary>
            /// Items below 5 and above Length + 4 are padding. They are hidden and swallow roll
            /// events, so they never show a bubble. Example with 3 levels: items 0 to 12 exist,
            /// items 5, 6 and 7 carry frames 0 to 2 titled 1 to 3, and 8 to 12 are padding.
            /// </summary>
            void RenderListItem1(int index, GObject obj)
            {
                obj.name = index.ToString();
                if (index < 5)
                {
                    obj.visible = false;
                    obj.onRollOver.Set((context) =>
                    {
                        context.StopPropagation();
                    });
                    obj.onRollOut.Set((context) =>
                    {
                        context.StopPropagation();
                    });
                }
                else if (index > 5 + _levelFrames.Length - 1)
                {
                    obj.visible = false;
                    obj.onRollOver.Set((context) =>
                    {
                        context.StopPropagation();
                    });
                    obj.onRollOut.Set((context) =>
                    {
                        context.StopPropagation();
                    });
                }
                else
                {
                    obj.visible = true;
                    obj.data = _levelFrames[index - 5];
                    obj.asButton.title = $"{index - 5 + 1}";
                }
                
                // Only visible real items get click and hover handlers. A click scrolls so that
                // item index - 5 is first, which leaves the clicked item five rows below the top.
                if(obj.visible)
                {
                    obj.onClick.Set(()=>
                    {
                        HotLog.LogTrack(TAG, "Click Level List Item");
                        _followScroll = false;
                        _mainList.ScrollToView(index - (5), true, true);
                    });
                    obj.onRollOver.Set(OnRollOver);
                    obj.onRollOut.Set(OnRollOut);
                }
            }

            /// <summary>
            /// Highlight numbers are 1-based and line up with the real items of the main list.
            /// </summary>
            void RenderListItem2(int index, GObject obj)
            {
                obj.asCom.GetChild("txt").asTextField.text = $"{index + 1}";
            }

            /// <summary>
            /// Hides the strip when there is one level or none. Both counts go to zero before the
            /// real counts are set.
            /// </summary>
            public void SetData(LevelFrame[] levelFrames)
            {
                _viewRoot.visible = levelFrames.Length > 1;
                _levelFrames = levelFrames;
                _mainList.numItems = 0;
                _highLightList.numItems = 0;
                _mainList.numItems = levelFrames.Length + 10;
                _highLightList.numItems = levelFrames.Length;
            }
            public void SetVisible(bool visible)
            {
                _viewRoot.visible = visible;
            }
            /// <summary>
            /// Called every frame from the view module's Update. It finishes scroll detection,
            /// refreshes the arrows on every fifth frame while scrolling, copies the main list's
            /// posY onto the highlight list, counts down the bubble hide and times hovers.
            /// </summary>
            public void Update()
            {
                if(_scrolling)
                {
                    _scrollTimer -= Time.deltaTime;
                    if(_scrollTimer <= 0)
                    {
                        _scrolling = false;
                        OnScrollEnd();
                    }
                    if(Time.frameCount % 5 == 0)
                    {
                        UpdateArrowButtonVisible();
                    }
                }
                if (_mainList.scrollPane.posY != _highLightList.scrollPane.posY)
                {
                    _highLightList.scrollPane.posY = _mainList.scrollPane.posY;
                }
                if (_bubbleTimerFlag)
                {
                    _bubbleTimer -= Time.deltaTime;
                    if (_bubbleTimer < 0)
                    {
                        _bubbleTimerFlag = false;
                        _viewRoot.GetTransition("disappear").Play();
                    }
                }
                // The hover time passes 0.1 only once. After that the condition stays false until
                // OnRollOver or OnRollOut resets it, so each hover shows the bubble once.
                if (_hoveredLevelObj != null && _hoveredTime < 0.1f)
                {
                    _hoveredTime += Time.deltaTime;
                    if (_hoveredTime > 0.1f)
                    {
                        ShowBubble();
                    }
                }
            }
            /// <summary>
            /// Counts up to the frame whose courseId matches. If none matches, the counter stops at
            /// the last index and the strip scrolls to the last level; only an empty frame array
            /// leaves -1. Putting frame index i first places its item i + 5 five rows lower, the
            /// same offset the click handler uses.
            /// </summary>
            public void ScrollToLevel(int levelId, bool followScroll = false)
            {
                int scrollToIndex = -1;
                foreach (LevelFrame lf in _levelFrames)
                {
                    scrollToIndex++;
                    if (lf.courseId == levelId)
                    {
                        break;
                    }
                }
                if (scrollToIndex > -1)
                {
                    _followScroll = followScroll;
                    _mainList.ScrollToView(scrollToIndex, ani: false, setFirst: true);
                }
                UpdateArrowButtonVisible();
            }
            /// <summary>
            /// Picks the visible item whose vertical centre lies closest, in root coordinates, to
            /// the highlight list's centre. The lesson list is then scrolled to that level with
            /// followScroll true, so its scroll does not move the strip back.
            /// </summary>
            void UpdateUnitList(bool anim = true)
            {
                Vector2 select_pos = _highLightList.LocalToRoot(new Vector2(0, _highLightList.height / 2), GRoot.inst);
                Vector2 level_pos = Vector2.zero;
                float minDis = float.MaxValue;
                GObject minDisItem = null;
                foreach (GObject child in _mainList.GetChildren())
                {
                    if (!child.visible) continue;
                    level_pos = child.LocalToRoot(new Vector2(0, child.height / 2), GRoot.inst);
                    if (Mathf.Abs(level_pos.y - select_pos.y) < minDis)
                    {
                        minDis = Mathf.Abs(level_pos.y - select_pos.y);
                        minDisItem = child;
                    }
                }
                if (minDisItem != null)
                {
                    LevelFrame levelFrame = minDisItem.data as LevelFrame;
                    _lessonViewModule.ScrollToLevel(levelFrame.courseId, true, anim);
                }
            }
            /// <summary>
            /// Syncs the lesson list during a scroll only when the strip moved more than 10 units
            /// since the last sync, and only when the strip is not itself following the lesson
            /// list. Any mouse button pressed in the same frame shows the bubble.
            /// </summary>
            private void OnScroll()
            {
                _scrolling = true;
                _scrollTimer = 0.2f;
                if (!_followScroll)
                {
                    if (Mathf.Abs(_mainList.scrollPane.scrollingPosY - _scrollPaneY) > 10)
                    {
                        _scrollPaneY = _mainList.scrollPane.scrollingPosY;
                        UpdateUnitList();
                    }
                }
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
                    ShowBubble();
            }
            /// <summary>
            /// Does a final sync after the scroll stops unless the strip was following. It then
            /// clears following, starts the bubble hide countdown and updates the arrows.
            /// </summary>
            private void OnScrollEnd()
            {
                if (!_followScroll)
                {
                    UpdateUnitList();
                }
                _followScroll = false;
                _bubbleTimerFlag = true;
                UpdateArrowButtonVisible();
            }
            /// <summary>
            /// Called by the view module when the lesson list stops scrolling. It only starts the
            /// bubble hide countdown.
            /// </summary>
            public void ScrollEnd()
            {
                _bubbleTimerFlag = true;
            }
            /// <summary>
            /// Same nearest-to-centre search as UpdateUnitList, returning the item instead of
            /// scrolling. It returns null when no item is visible.
            /// </summary>
            GObject GetCenterItem()
            {
                Vector2 select_pos = _highLightList.LocalToRoot(new Vector2(0, _highLightList.height / 2), GRoot.inst);
                Vector2 level_pos = Vector2.zero;
                float minDis = float.MaxValue;
                GObject minDisItem = null;
                foreach (GObject child in _mainList.GetChildren())
                {
                    if (!child.visible) continue;
                    level_pos = child.LocalToRoot(new Vector2(0, child.height / 2), GRoot.inst);
                    if (Mathf.Abs(level_pos.y - select_pos.y) < minDis)
                    {
                        minDis = Mathf.Abs(level_pos.y - select_pos.y);
                        minDisItem = child;
                    }
                }
                return minDisItem;
            }
            /// <summary>
            /// Does nothing while the list is empty. Otherwise it cancels any running hide,
            /// restarts the two second countdown and shows the bubble at full opacity.
            /// </summary>
            public void ShowBubble()
            {
                if(_mainList.numItems == 0) return;
                _bubbleTimerFlag = false;
                _bubbleTimer = 2f;
                _viewRoot.GetTransition("disappear").Stop();
                _bubbleCom.visible = true;
                _bubbleCom.alpha = 1f;
                UpdateLevelBubbleContent();
            }
            /// <summary>
            /// Both helpers start the hide countdown. The immediate one sets it to zero, so the
            /// next Update takes it below zero and plays "disappear".
            /// </summary>
            void HideBubble()
            {
                _bubbleTimerFlag = true;
                _bubbleTimer = 2f;
            }
            void HideBubbleImmediately()
            {
                _bubbleTimerFlag = true;
                _bubbleTimer = 0;
            }
            /// <summary>
            /// Fills the bubble only when it is visible. A loading text is shown first, then the
            /// hovered item or else the centred item supplies the level. If the level is not in the
            /// levels model yet, a level detail request is queued and the next Refresh fills the
            /// names. This requires a levels model to be set.
            /// </summary>
            public void UpdateLevelBubbleContent()
            {
                if(!_bubbleCom.visible)
                {
                    return;
                }
                GTextField _levelName = _bubbleCom.GetChild("levelName").asTextField;
                GTextField _templateName = _bubbleCom.GetChild("templateName").asTextField;

                _levelName.text = "正在加载中...";
                _templateName.text = "";

                GObject go = _hoveredLevelObj;
                if (go == null)
                {
                    go = GetCenterItem();
                }
                if (go == null || go.data == null)
                {
                    return;
                }
                LevelFrame levelFrame = go.data as LevelFrame;
                LessonProxy lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
                NormalLessonLevelsModel levelDetailModel = lessonProxy.model.Get<NormalLessonLevelsModel>();
                LessonLevel lessonLevel = levelDetailModel.GetLevel(levelFrame.courseId);
                if (lessonLevel != null)
                {
                    _levelName.text = lessonLevel.name;
                    _templateName.text = lessonLevel.templateShowName;
                }
                else
                {
                    NormalLessonLevelTask levelTask = 
                        new NormalLessonLevelTask(this, levelFrame.subjectId, levelFrame.courseCategoryId, levelFrame.templateId, levelFrame.courseId);
                    ViewTaskQueue.Instance.Add(levelTask, reInit: true);
                }

                NormalLessonFrameModel frameModel = lessonProxy.model.Get<NormalLessonFrameModel>();
                // The tag shows the 1-based template sequence, and its colour comes from the same
                // index; an index outside the palette gets the first colour.
                int seqIndex = frameModel.GetTemplateIndex(levelFrame.templateId);
                _bubbleCom.GetChild("templateSequence").asTextField.text = $"课程{seqIndex + 1}";
                Color seqTagBgColor = Color.grey;
                ColorUtility.TryParseHtmlString(TemplateSequenceBgColor.GetColor(seqIndex), out seqTagBgColor);
                GGraph tag = _bubbleCom.GetChild("tmpSeqBg").asGraph;
                tag.color = seqTagBgColor;
                float minX = Mathf.Min(_levelName.x, tag.x);
                GObject _bg = _bubbleCom.GetChild("bg");
                // Resets the background to 430 before widening it by the text's left inset.
                // Example: minX 40 gives 430 - 40 + 20 = 410.
                _bg.width = 430;
                _bg.width = _bg.width - minX + 20;

                // The bubble defaults to y 200. While an item is hovered, it is placed to the
                // item's left, vertically centred on it, with its right edge 10 units left of the
                // item.
                _bubbleCom.y = 200;
                if(_hoveredLevelObj != null)
                {
                    Vector2 pos = go.LocalToRoot(new Vector2(-10, go.height / 2), GRoot.inst);
                    Vector2 pos2 = _bubbleCom.parent.RootToLocal(pos, GRoot.inst);
                    _bubbleCom.position = pos2 - new Vector2(_bubbleCom.width, _bubbleCom.height / 2);
                }
            }

        }

        /// <summary>
        /// Runs the lesson list: a virtual list in which each level contributes one title row
        /// followed by ceil(units / ITEM_PER_ROW) unit rows. Rendered rows are queued, and
        /// OnScrollEnd drains the queue to request missing level details and to record which levels
        /// are on screen. The once-a-second pass checks related live data for those levels and
        /// updates countdowns and live timers.
        /// </summary>
        private class NormalLessonViewModule
        {
            const string TAG = "[NormalLessonViewModule]";
            private LessonProxy _lessonProxy;
            private AppProxy _appProxy;
            private GList _listCom;
            private LevelListModule _levelNumberListModule;

            private LessonRelatedLiveModel _relatedLiveModel;
            private RelatedExtendCourseModel _relatedExtendCourseModel;

            /// <summary>
            /// Frame time accumulated toward the next once-a-second pass.
            /// </summary>
            float _timer1s;

            /// <summary>
            /// Flattened rows; the position in this list is the virtual list's item index.
            /// </summary>
            List<NormalLessonListItem> _lessonListData = new List<NormalLessonListItem>();

            GComboBox _ccDirectionComboBox;

            /// <summary>
            /// Row objects rendered since the last OnScrollEnd, each enqueued once.
            /// </summary>
            private Queue<GObject> _queue = new Queue<GObject>();
            /// <summary>
            /// The lesson list has received scroll events within the last 0.2 seconds.
            /// LevelListModule reads this to block arrows and to interrupt scrolls.
            /// </summary>
            public bool Scrolling { get { return _scrolling; } }
            private bool _scrolling = false;

            /// <summary>
            /// Static, so it is shared by all instances and survives them. Each unit component gets
            /// one tween item, and DisposeTween disposes all of them and empties the map.
            /// </summary>
            private static Dictionary<GComponent, TweenActivityItem> mTweenDic = new Dictionary<GComponent, TweenActivityItem>();
            /// <summary>
            /// Keys of the form template_level_unit. A card-show event is tracked once per unit
            /// until ClearData empties the list.
            /// </summary>
            private List<string> _unitShowTrackCache = new List<string>();

            /// <summary>
            /// Countdown that Update uses to detect the end of scrolling, restarted by every
            /// OnScroll.
            /// </summary>
            private float _requestTimer = 0.2f;
            /// <summary>
            /// Scroll position at the last strip sync. FillLessonsFrame sets -100 and ClearData
            /// sets 0, so the next scroll beyond 10 units syncs the strip.
            /// </summary>
            private float _scrollPaneY = 0;
            /// <summary>
            /// True while the list is being moved by the strip, so OnScroll does not move the strip
            /// back.
            /// </summary>
            private bool _followScroll = false;
            /// <summary>
            /// Set by a user touch or wheel on the list, and cleared when scrolling settles. While
            /// set, scrolling shows the strip's bubble.
            /// </summary>
            private bool _touchedUnitList = false;

            /// <summary>
            /// Unit cards whose unlock countdown or live duration text UpdateOneSecond rewrites.
            /// RenderUnlockTime removes a card from both lists and adds it back where it fits.
            /// </summary>
            List<GComponent> _itemsUpdateUnlockTime = new List<GComponent>();
            List<GComponent> _itemsUpdateLiveTime = new List<GComponent>();
            float nextWheelTime;
            float _titleHeight;
            float _unitHeight;

            /// <summary>
            /// Level frames of rows that were on screen at the last OnScrollEnd that had queued
            /// rows. CheckLiveRequest walks them every second.
            /// </summary>
            List<LevelFrame> _levelFramesInView = new List<LevelFrame>();

            /// <summary>
            /// Most recent reward widget created by RenderUnitItem. It is updated each second and
            /// its bubble width is kept in sync.
            /// </summary>
            LessonAttendClassRewardWidget _attendClassRewardWidget;
            /// <summary>
            /// Title rows whose height and scale were already divided by CONTENT_SCALE, so that
            /// division is done only once per row object.
            /// </summary>
            List<GComponent> _scaledTitles = new List<GComponent>();

            /// <summary>
            /// Turns off built-in wheel scrolling in favour of OnMouseWheel and makes the list
            /// virtual, so only visible rows are created. Any frame model left on the proxy model
            /// is removed, so nothing is drawn until a new frame is set.
            /// </summary>
            public NormalLessonViewModule(GComponent root)
            {
                _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                _lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
                _listCom = root.GetChild("listCom").asList;
                _listCom.scrollPane.mouseWheelEnabled = false;
                _listCom.rootContainer.onMouseWheel.Add(OnMouseWheel);
                _listCom.SetVirtual();
                _listCom.itemProvider = GetListItemResource;
                _listCom.itemRenderer = RenderListItem;
                _levelNumberListModule = new LevelListModule(root.GetChild("levelList").asCom, this);
                _lessonProxy.model.Remove<NormalLessonFrameModel>();

                InitCCDirectonCombox(root);
            }
            
            /// <summary>
            /// Returns the widest "item_width" graph among the dropdown's items, or 0 when the
            /// dropdown list is empty.
            /// </summary>
            float GetMaxItemWidth()
            {
                float maxItemWidth = 0;
                GList _list = _ccDirectionComboBox.dropdown.GetChild("list") as GList;
                for (int i = 0; i < _list.numChildren; i++)
                {
                    GGraph item = _list.GetChildAt(i).asButton.GetChild("item_width").asGraph;
                    if (item.width > maxItemWidth)
                    {
                        maxItemWidth = item.width;
                    }
                }
                return maxItemWidth;
            }
            /// <summary>
            /// When the dropdown opens, each item is sized to the widest item and the current
            /// selection is marked.
            /// </summary>
            void InitCCDirectonCombox(GComponent root)
            {
                _ccDirectionComboBox = root.GetChild("combox").asComboBox;
                _ccDirectionComboBox.onChanged.Add(OnCategoryDirectionComboxChanged);

                float comboxItemTextHeight = _ccDirectionComboBox.GetChild("title").height;

                _ccDirectionComboBox.dropdown.onAddedToStage.Add((context) =>
                {
                    GList _list = _ccDirectionComboBox.dropdown.GetChild("list") as GList;
                    for (int i = 0; i < _list.numChildren; i++)
                    {
                        GButton item = _list.GetChildAt(i).asButton;
                        item.width = GetMaxItemWidth();
                        item.selected = i == _ccDirectionComboBox.selectedIndex;
                        // Measures the text with auto size Both, switches to Height mode when it
                        // is taller than one title line, and fixes the height to the title height.
                        // The text is assigned again after each auto size change.
                        GTextField text1 = item.GetTextField();
                        text1.autoSize = AutoSizeType.Both;
                        text1.text = text1.text;
                        text1.autoSize = text1.height > comboxItemTextHeight ? AutoSizeType.Height : AutoSizeType.Both;
                        text1.height = comboxItemTextHeight;
                        text1.text = text1.text;
                    }
                });
            }
            
            /// <summary>
            /// Subscribes the touch and scroll handlers that Dispose removes and resets the view
            /// state. The list ignores touches for the first second after initialisation.
            /// </summary>
            public async void Init()
            {
                _relatedLiveModel = _lessonProxy.model.Get<LessonRelatedLiveModel>();
                _relatedExtendCourseModel = _lessonProxy.model.Get<RelatedExtendCourseModel>();

                _listCom.onTouchBegin.Add(OnTouchUnitListBegin);
                _listCom.scrollPane.onScroll.Add(OnScroll);

                ClearData();
                _listCom.touchable = false;
                await FSTask.Delay(1000);
                _listCom.touchable = true;
            }

            /// <summary>
            /// Resets the sync position, the on-screen levels, the proxy's related live request
            /// times and the once-per-unit tracking keys.
            /// </summary>
            public void ClearData()
            {
                _scrollPaneY = 0;
                _levelFramesInView.Clear();
                _lessonProxy.ClearUnitRelatedLiveRequestTimeData();
                _unitShowTrackCache.Clear();
            }

            public void ScaleContent(float scale)
            {
                if(_levelNumberListModule != null)
                {
                    _levelNumberListModule.ScaleContent(scale);
                }
            }

            /// <summary>
            /// Undoes Init's subscriptions. The static tween map is disposed and emptied, which
            /// affects every instance.
            /// </summary>
            public void Dispose()
            {
                _attendClassRewardWidget = null;
                _touchedUnitList = false;
                _listCom.onTouchBegin.Remove(OnTouchUnitListBegin);
                _listCom.scrollPane.onScroll.Remove(OnScroll);
                DisposeTween();
            }

            /// <summary>
            /// A touch hands control to the user. It stops following the strip, marks the list as
            /// touched and clears locationUnit, so no pending scroll to a unit or auto entry acts
            /// on later responses.
            /// </summary>
            void OnTouchUnitListBegin()
            {
                _followScroll = false;
                _touchedUnitList = true;
                _lessonProxy.model.locationUnit = null;
            }
            

            /// <summary>
            /// Unit rows use the OneRowNormalUnits resource and every other row type uses the level
            /// title resource.
            /// </summary>
            private string GetListItemResource(int index)
            {
                NormalLessonListItem itemData = _lessonListData[index];
                string resource = itemData.itemType == NormalLessonListItemType.Unit ?
                    "ui://Universal/OneRowNormalUnits" : "ui://Universal/NormalLevelTitleItem";
                return resource;
            }
            /// <summary>
            /// Stores the row data on the object, where OnScrollEnd and ResetItemsData read it
            /// later. The status page is loading until the row's level appears in the levels model.
            /// </summary>
            private void RenderListItem(int index, GObject obj)
            {
                GComponent itemCom = obj.asCom;
                NormalLessonListItem itemData = _lessonListData[index];
                obj.data = itemData;

                NormalLessonFrameModel frameModel = _lessonProxy.model.Get<NormalLessonFrameModel>();
                NormalLessonLevelsModel levelDetailModel = _lessonProxy.model.Get<NormalLessonLevelsModel>();
                LessonLevel lessonLevel = levelDetailModel?.GetLevel(itemData.levelId);
                itemCom.GetController("status").SetSelectedPage(lessonLevel == null ? "loading" : "success");

                if (itemData.itemType == NormalLessonListItemType.Title)
                {
                    if (lessonLevel != null)
                    {
                        itemCom.GetChild("levelName").asTextField.text = lessonLevel.name ?? "";
                        itemCom.GetChild("teacherName").asTextField.text = lessonLevel.teacherInfo.teacherNickName;
                        itemCom.GetChild("templateName").asTextField.text = lessonLevel.templateShowName;
                        GLabel avatar = itemCom.GetChild("teacherAvatar").asLabel;
                        if (!string.IsNullOrEmpty(lessonLevel.teacherInfo.teacherAvatar))
                        {
                            avatar.icon = WebAPI.AddHttpPrefix(lessonLevel.teacherInfo.teacherAvatar);
                        }
                        else
                        {
                            avatar.icon = OnlineClassConst.DefaultTeachrAvatarUrl;
                        }

                        // Requires the level's frame to exist in the frame model. The template
                        // sequence drives the tag text and colour just as in the strip's bubble.
                        LevelFrame tempData = frameModel.GetLevelFrame(lessonLevel.courseId);
                        int seqIndex = frameModel.GetTemplateIndex(tempData.templateId);
                        itemCom.GetChild("templateSequence").asTextField.text = $"课程{seqIndex + 1}";
                        Color seqTagBgColor = Color.grey;
                        ColorUtility.TryParseHtmlString(TemplateSequenceBgColor.GetColor(seqIndex), out seqTagBgColor);
                        GGraph tag = itemCom.GetChild("tmpSeqBg").asGraph;
                        tag.color = seqTagBgColor;
                    }
                    // Width is multiplied by CONTENT_SCALE on every render. Height and scale are
                    // divided only the first time a row object is seen, as tracked in
                    // _scaledTitles.
                    if(CONTENT_SCALE != 1)
                    {
                        obj.width *= CONTENT_SCALE;
                        if (!_scaledTitles.Contains(itemCom))
                        {
                            _scaledTitles.Add(itemCom);
                            itemCom.height /= CONTENT_SCALE;
                            itemCom.scale /= CONTENT_SCALE;
                        }
                    }
                    _titleHeight = itemCom.height;
                }
                else if (itemData.itemType == NormalLessonListItemType.Unit)
                {
                    // Fits ITEM_PER_ROW scaled cards across the row. Example with list width 1280,
                    // no left margin, gap 20 and design width 288: total 1280 - 60 = 1220, card
                    // width 305, scale ≈1.059, row height 400 × 1.059 ≈ 423.6.
                    GList list = itemCom.GetChild("list").asList;
                    float totalWidth = list.width - (ITEM_PER_ROW - 1) * DESIGN_ITEM_COLUMN_GAP - list.margin.left;
                    float itemWidth = totalWidth / ITEM_PER_ROW;
                    float itemScale = itemWidth / DESIGN_ITEM_WIDTH;

                    // Cards are scaled visually but laid out at design width, so the gap grows by
                    // the extra width. In the example above the gap becomes (int)(17 + 20) = 37,
                    // giving 288 + 37 = 325 between card origins, which is 305 plus the design gap
                    // of 20.
                    float itemOffset = (float)DESIGN_ITEM_WIDTH * itemScale - DESIGN_ITEM_WIDTH;
                    itemCom.height = ONE_ROW_DESIGN_HEIGHT * itemScale;
                    _unitHeight = itemCom.height;

                    list.columnCount = ITEM_PER_ROW;
                    list.columnGap = (int)(itemOffset + DESIGN_ITEM_COLUMN_GAP);
                    // The renderer captures this row's scale and unit ids, so each card is drawn
                    // with its own row's values.
                    list.itemRenderer = (int unitIndex, GObject unitObj) => {
                        unitObj.scale = new Vector2(itemScale, itemScale);
                        RenderUnitItem(unitIndex, unitObj, itemData.levelId, itemData.unitIds[unitIndex]);
                    };
                    list.numItems = itemData.unitIds.Count;
                    list.onClickItem.Set(OnClickUnitItem);

                    // Card-show tracking runs only when the list is at rest, the row is on screen,
                    // its level is loaded and its frame was flagged by the mediator after its live
                    // request succeeded. The last check requires the row's level frame to exist in
                    // the frame model.
                    if (!_scrolling)
                    {
                        bool inView = _listCom.IsChildInView(obj);
                        LevelFrame levelFrame = frameModel?.GetLevelFrame(itemData.templateId, itemData.levelId);
                        if (inView && lessonLevel != null && levelFrame.liveDataRequested)
                        {
                            foreach (int unitId in itemData.unitIds)
                            {
                                string track = $"{itemData.templateId}_{itemData.levelId}_{unitId}";
                                if (_unitShowTrackCache.Contains(track))
                                    continue;

                                _unitShowTrackCache.Add(track);
                                LessonLevelUnitData unitData = lessonLevel.GetUnit(unitId);
                                if (unitData != null)
                                {
                                    // Looks up related live data by template, level and unit
                                    // sequence. A live unit with its own live data uses that
                                    // instead.
                                    LiveClassInfo relatedLiveData = _relatedLiveModel.Get(itemData.templateId, lessonLevel.level, unitData.unitUser.unitSequence);
                                    if(unitData.unitInfo.isLive && unitData.unitLive != null)
                                    {
                                        relatedLiveData = unitData.unitLive.liveInfo;
                                    }
                                    UniversalEventTrack.TrackCodingLearningClassCardShow(_lessonProxy.model, unitData, relatedLiveData, lessonLevel);
                                }
                            }
                        }
                    }
                }

                // Queues the row for the next OnScrollEnd, once per row object.
                if (!_queue.Contains(obj))
                {
                    _queue.Enqueue(obj);
                }
            }

            /// <summary>
            /// context.data is the clicked card container, and its "body" child holds the unit data
            /// set in RenderUnitItem. A card without data shows a wait hint. Hardware project units
            /// stop when TryShowHardwareErr returns true. After entering and tracking, all UI input
            /// is blocked for 1.5 seconds.
            /// </summary>
            async void OnClickUnitItem(EventContext context)
            {
                HotLog.LogTrack(TAG, "Click UnitItem");
                GObject unitObjContainer = context.data as GObject;
                GComponent unitObj = unitObjContainer.asCom.GetChild("body").asCom;
                var Facade = VeryFacade.Instance;
                if (unitObj.data == null)
                {
                    Facade.ShowHint("课程数据准备中，请稍候重试。");
                    return;
                }

                LessonLevelUnitData unitData = unitObj.data as LessonLevelUnitData;
                string showName = unitData.unitInfo.unitShowName?.levelUnitList;
                if (string.IsNullOrEmpty(showName))
                {
                    showName = unitData.unitInfo.name;
                }
                HotLog.LogTrack(TAG, $"UnitName: {showName}, unitId:{unitData.unitUser.unitId}");

                if(unitData.unitInfo.unitContentType == "HARDWARE_PROJECT")
                {
                    if (UniversalUtils.TryShowHardwareErr(false))
                        return;
                }

                EnterUnit(unitData);

                LiveClassInfo liveInfo = _relatedLiveModel.Get(unitData.unitUser.templateId, unitData.unitUser.courseLevel, unitData.unitUser.unitSequence);
                if (unitData.unitInfo.isLive && unitData.unitLive != null)
                {
                    liveInfo = unitData.unitLive.liveInfo;
                }
                UniversalEventTrack.TrackCodingLearningClassCardClick(_lessonProxy.model, unitData, liveInfo);

                FairyGUI.GRoot.inst.touchable = false;
                await FSTask.Delay(1500);
                FairyGUI.GRoot.inst.touchable = true;
            }

            /// <summary>
            /// Stops when the proxy's basic entry check fails. Otherwise it sets EnterLiveMode to 2
            /// and enters the unit with the "HomepageView_Lesson" source tag and the requested
            /// chapter jump.
            /// </summary>
            private void EnterUnit(LessonLevelUnitData unitData, bool autoJumpToChapter = false)
            {
                HotLog.LogTrack(TAG, "EnterUnit, Data:" + unitData.ToJson().ToJson());
                if(!_lessonProxy.EnterUnitBasicCheck(unitData))
                {
                    return;
                }

                AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                appProxy.EnterLiveMode = 2;

                UnitItemMoton item = _lessonProxy.BuildItemMorton(unitData, "HomepageView_Lesson");
                item.autoJumpToChapter = autoJumpToChapter;
                _lessonProxy.EnterUnit(item, false);
            }

            /// <summary>
            /// Plays transition t0 and shows the shadow. Rolling out plays t0 in reverse and hides
            /// the shadow only once the reverse finishes.
            /// </summary>
            private void OnRollOverUnit(EventContext context)
            {
                GComponent unitCom = context.sender as GComponent;
                unitCom.GetTransition("t0").Play();
                unitCom.GetController("shadow").SetSelectedPage("true");
            }

            private void OnRollOutUnit(EventContext context)
            {
                GComponent unitCom = context.sender as GComponent;
                unitCom.GetTransition("t0").PlayReverse(() =>
                {
                    unitCom.GetController("shadow").SetSelectedPage("false");
                });
            }

            /// <summary>
            /// Disposes every tween item in the static map and empties it.
            /// </summary>
            public static void DisposeTween()
            {
                foreach (var item in mTweenDic.Values)
                {
                    item.Dispose();
                }
                mTweenDic.Clear();
            }
            /// <summary>
            /// Accepts a wheel step at most once per tenth of TWEEN_TIME_GO. Like a touch, it
            /// clears locationUnit and marks the list as touched, then scrolls up or down by the
            /// sign of the delta.
            /// </summary>
            private void OnMouseWheel(EventContext context)
            {
                if (Time.time < nextWheelTime)
                {
                    return; // wheel too fast.
                }

                _lessonProxy.model.locationUnit = null;
                nextWheelTime = Time.time + ScrollPane.TWEEN_TIME_GO / 10;
                _touchedUnitList = true;
                InputEvent evt = context.inputEvent;
                float delta = evt.mouseWheelDelta / Stage.devicePixelRatio;
                if (delta < 0)
                {
                    _listCom.scrollPane.ScrollUp(0.3f, true);
                }
                else
                {
                    _listCom.scrollPane.ScrollDown(0.3f, true);
                }
            }
            /// <summary>
            /// Resets the "it's here" controller when a card leaves the stage, using the same
            /// none-then-false sequence as RenderUnitItem.
            /// </summary>
            private void OnUnitItemRemovedFromStage(EventContext eventContext)
            {
                GComponent unitCom = eventContext.sender as GComponent;
                Controller ctl = unitCom.GetController("it's here");
                ctl.SetSelectedPage("none");
                ctl.SetSelectedPage("false");
            }

            /// <summary>
            /// First resets every controller and text on the card to its default, then fills them
            /// from the unit's data when the level detail holds it. Only cards with a positive
            /// unitId are touchable, so the zero ids of the placeholder frame stay inert. Each card
            /// component gets a single tween item in the static map.
            /// </summary>
            void RenderUnitItem(int index, GObject obj, int levelId, int unitId)
            {
                GComponent unitCom = obj.asCom.GetChild("body").asCom;
                LessonLevel levelDetail = _lessonProxy.model.Get<NormalLessonLevelsModel>()?.GetLevel(levelId);
                LessonLevelUnitData data = levelDetail?.GetUnit(unitId);
                unitCom.data = data;
                unitCom.touchable = unitId > 0;
                if (!mTweenDic.ContainsKey(unitCom))
                {
                    TweenActivityItem activityItem = new TweenActivityItem(unitCom);
                    mTweenDic.Add(unitCom, activityItem);
                }

                GComponent avatarCom = unitCom.GetChild("avatar").asCom;
                unitCom.GetController("loadingStatus").SetSelectedPage(data == null ? "loading" : "success");
                avatarCom.GetController("status").SetSelectedPage(data == null ? "loading" : "success");
                unitCom.GetController("relatedLive").SetSelectedPage("false");
                unitCom.GetController("relatedExtend").SetSelectedPage("false");
                unitCom.GetChild("unitName").asTextField.text = "";
                unitCom.GetController("studyHere").SetSelectedPage("false");

                unitCom.GetController("attendReward").SetSelectedPage("none");
                Controller isHereController = unitCom.GetController("it's here");
                // "it's here" keeps its "true" page across re-renders only while data is present;
                // otherwise it is reset through "none" to "false".
                if (isHereController.selectedPage != "true" || data == null)
                {
                    isHereController.SetSelectedPage("none");
                    isHereController.SetSelectedPage("false");
                }

                if (data != null)
                {
                    LessonUnitInfo unitInfo = data.unitInfo;
                    LessonUnitUser unitUser = data.unitUser;
                    string showName = data. unitInfo.unitShowName?.levelUnitList;
                    if (string.IsNullOrEmpty(showName))
                    {
                        showName = data.unitInfo.name;
                    }
                    unitCom.GetChild("unitName").asTextField.text = showName;
                    GLoader avatar = avatarCom.GetChild("icon").asLoader;
                    SetAvatar(avatar, unitInfo.avatar,unitInfo);

                    Controller unitStatusCtl = unitCom.GetController("status");
                    LessonLevelUnitData memoryUnitData = _lessonProxy.model.GetMemoryUnitData(unitUser.templateId, unitUser.courseId, unitUser.unitId);
                    // openTime 0 selects the locked page. Otherwise the card shows finished when
                    // either the loaded data or the proxy's in-memory copy of the unit is
                    // finished, and learning when neither is.
                    if (unitUser.openTime == 0)
                    {
                        unitStatusCtl.SetSelectedPage("locked");
                    }
                    else
                    {
                        unitStatusCtl.SetSelectedPage((data.IsFinished || (memoryUnitData != null && memoryUnitData.IsFinished)) ? "finished" : "learning");
                    }

                    RenderUnlockTime(unitCom, false);

                    NormalLessonRecommend recommendUnit = _lessonProxy.model.Get<NormalLessonRecommend>();

                    // The study-here badge marks the recommended unit unless the card already
                    // shows "it's here".
                    if (isHereController.selectedPage != "true")
                    {
                        bool show = recommendUnit?.unitData.unitUser.unitId == unitUser.unitId;
                        unitCom.GetController("studyHere").SetSelectedPage(show ? "true" : "false");

                        // Decides whether the recommended gold-reward unit with a positive
                        // openTime gets a reward widget. Not yet attended: always. Attended, no
                        // chapter studied per unitProgress, and cached chapter progress present: a
                        // widget when no chapter is learned there, or when some chapter is
                        // learned, only if the unit is unfinished and the weekly finish reward is
                        // open. Without cached progress it requests the progress instead. Some
                        // chapter already studied: a widget only if unfinished and the weekly
                        // reward is open.
                        if(show && _lessonProxy.IsGoldRewardUnit(data))
                        {
                            if (unitUser.openTime > 0)
                            {
                                if (unitUser.attendTime > 0)
                                {
                                    GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
                                    bool isWeeklyReward = goldProxy != null && goldProxy.model.IsWeeklyFinishRewardOpen;

                                    if (!data.unitProgress.IsAnyLearnChapterStudied())
                                    {
                                        UnitLearningProgress progress = _lessonProxy.model.GetUnitChapterProgress(unitUser.unitId);
                                        if(progress != null)
                                        {
                                            if (progress.IsAnyChapterLearned() == false)
                                            {
                                                _attendClassRewardWidget = new LessonAttendClassRewardWidget(unitCom, data);
                                            }
                                            else
                                            {
                                                if(!data.IsFinished)
                                                {
                                                    if (isWeeklyReward)
                                                        _attendClassRewardWidget = new LessonAttendClassRewardWidget(unitCom, data);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Only requests chapter progress here; a later render
                                            // of the card makes the widget decision once the
                                            // progress is cached.
                                            _lessonProxy.GetUnitLearningProgress(_appProxy.UserId, unitUser.classId, unitUser.subjectId, unitUser.templateId, unitUser.unitId, data.isExtendLesson);
                                        }
                                    }
                                    else
                                    {
                                        if (!data.IsFinished)
                                        {
                                            if (isWeeklyReward)
                                                _attendClassRewardWidget = new LessonAttendClassRewardWidget(unitCom, data);
                                        }
                                    }
                                }
                                else
                                {
                                    _attendClassRewardWidget = new LessonAttendClassRewardWidget(unitCom, data);
                                }
                            }
                        }
                    }
                    

                    // The location target is matched by template, course and unit id. A match
                    // hides the study-here badge and moves "it's here" from false to true; a miss
                    // resets it through none to false.
                    LocationUnitData locationData = _lessonProxy.model.locationUnit;
                    bool isHere = locationData != null && locationData.IsHereUnit(unitUser.templateId, unitUser.courseId, unitId);
                    
                    if (isHere)
                    {
                        unitCom.GetController("studyHere").SetSelectedPage("false");
                        if (isHereController.selectedPage == "false")
                        {
                            isHereController.SetSelectedPage("true");
                        }
                    }
                    else
                    {
                        isHereController.SetSelectedPage("none");
                        isHereController.SetSelectedPage("false");
                    }

                    // levelDetail is not null here, because data could only come from it.
                    LiveClassInfo liveData = _relatedLiveModel.Get(unitUser.templateId, levelDetail.level, unitUser.unitSequence);
                    if (liveData != null)
                    {
                        RenderLiveWidget(unitCom.GetChild("liveWidget").asCom, liveData, data);
                        unitCom.GetController("relatedLive").SetSelectedPage("true");
                        // A finished live with equal start and end times is hidden again right
                        // after its widget is rendered.
                        if (liveData.status == eLiveStatus.Finish && liveData.stime == liveData.etime)
                        {
                            unitCom.GetController("relatedLive").SetSelectedPage("false");
                        }
                    }
                    LessonData relatedExtendCourseData = _relatedExtendCourseModel.Get(unitUser.templateId, unitUser.courseLevel, unitUser.unitSequence);
                    // The extended course widget shows only on units not yet attended, with a card
                    // status other than LOCKED, and it replaces the study-here badge.
                    if (unitUser.attendTime == 0 && relatedExtendCourseData != null && relatedExtendCourseData.cardStatus != "LOCKED")
                    {
                        RenderRelatedExtendCourseWidget(unitCom.GetChild("relatedCourseWidget").asCom, data, relatedExtendCourseData);
                        unitCom.GetController("relatedExtend").SetSelectedPage("true");
                        unitCom.GetController("studyHere").SetSelectedPage("false");
                    }
                    
                    // The live tag shows for live units unless liveStreamChapterIgnore is set.
                    unitCom.GetController("isLive").SetSelectedPage(unitInfo.isLive && !unitInfo.liveStreamChapterIgnore ? "true" : "false");
                }
                
                // The removal handler resets "it's here" whenever the card leaves the stage.
                unitCom.onRemovedFromStage.Add(OnUnitItemRemovedFromStage);
            }

            /// <summary>
            /// Lengthens the prefix one character at a time until the text exceeds maxWidth, then
            /// keeps one character fewer followed by "... " and the time. Example: if "ABC... "
            /// plus the time is too wide, the result is "AB... " plus the time. If the first
            /// character already overflows, the result is "... " plus the time; if nothing
            /// overflows, the full prefix stays.
            /// </summary>
            void SetLivingText(GTextField gTextField, int maxWidth, string sourceText, string time)
            {
                int i = 0;
                gTextField.text = time;
                while (i < sourceText.Length)
                {
                    i++;
                    gTextField.text = sourceText.Substring(0,i) + "... " + time;
                    if (gTextField.size.x > maxWidth)
                    {
                        gTextField.text = sourceText.Substring(0, i-1) + "... " + time;
                        return;
                    }
                }
            }

            /// <summary>
            /// Redraws the learn status block from the card's unit data, which must already be
            /// stored on unitCom.data. openTime 0 selects the no-time page. Otherwise the lock
            /// state is drawn directly, or an unlock animation ends on the unlocked page.
            /// </summary>
            void RenderUnlockTime(GComponent unitCom, bool unlockAnim = false)
            {
                LessonLevelUnitData detailData = unitCom.data as LessonLevelUnitData;
                LessonUnitUser unitUser = detailData.unitUser;
                LessonUnitInfo unitInfo = detailData.unitInfo;
                GComponent learnStatusCom = unitCom.GetChild("learnStatus").asCom;
                Controller learnCtl = learnStatusCom.GetController("status");
                learnStatusCom.GetChild("bg").alpha = 1;
                learnStatusCom.GetChild("title").alpha = 1;
                learnStatusCom.GetChild("lock1").alpha = 0;
                learnStatusCom.GetChild("lock2").alpha = 1;
                learnStatusCom.GetController("isLive").SetSelectedPage(unitInfo.isLive ? "true" : "false");

                if(unitUser.openTime == 0)
                {
                    learnCtl.SetSelectedPage("haveNoTime");
                }
                else
                {
                    if (!unlockAnim)
                    {
                        learnCtl.SetSelectedPage(unitUser.locked ? "locked" : "unlocked");
                    }
                    else
                    {
                        learnCtl.SetSelectedPage("unlockAnim");
                        learnStatusCom.GetTransition("t1").Play(() =>
                        {
                            learnCtl.SetSelectedPage("unlocked");
                        });
                    }
                }
                
                // Recomputes progress from the chapter percents before any numbers are shown.
                LessonUnitProgress unitProgress = detailData.unitProgress;
                unitProgress.UpdateFromChapterPercents();

                // The card leaves both per-second lists here and is added back below only when it
                // still needs a countdown or a live timer.
                _itemsUpdateUnlockTime.Remove(unitCom);
                _itemsUpdateLiveTime.Remove(unitCom);

                // Unlocked non-live units show a progress bar. Before attendance it shows 0 of the
                // total chapters with -1 as the percent; after attendance it shows the completed
                // chapters, the percent and the homework correctness.
                if (!unitUser.locked)
                {
                    if (!unitInfo.isLive)
                    {
                        GComponent learnInfoCom = learnStatusCom.GetChild("progress").asCom;
                        var learnInfo = new LearnProgressItem(learnInfoCom);
                        if (unitUser.attendTime <= 0)
                        {
                            learnInfo.SetProgress(0, unitProgress.totalChapter, -1);
                        }
                        else
                        {
                            learnInfo.SetProgress(unitProgress.completeChapter, unitProgress.totalChapter, unitProgress.completePercent, detailData.unitHomework.isCorrect);
                        }
                    }
                    else
                    {
                        // Live units start on the locked state page and switch by live status:
                        // waiting and living both show the live page, and living adds the streamer
                        // name and elapsed time. This requires unitLive and its liveInfo to be
                        // set.
                        LessonUnitLive unitLive = detailData.unitLive;
                        GComponent liveStatusCom = learnStatusCom.GetChild("liveBar").asCom;
                        LiveClassInfo live = unitLive.liveInfo;
                        GTextField liveTextField = liveStatusCom.GetChild("title").asTextField;
                        Controller liveStatus = liveStatusCom.GetController("state");
                        liveStatus.SetSelectedPage("locked");
                        if (live.status == eLiveStatus.Waiting)
                        {
                            liveStatus.SetSelectedPage("live");
                            liveTextField.text = "进入直播";
                        }
                        else if (live.status == eLiveStatus.Living)
                        {
                            liveStatus.SetSelectedPage("live");
                            // Elapsed seconds are formatted as hh:mm:ss; 3725 seconds gives
                            // 01:02:05. Text wider than 250 is shortened by SetLivingText.
                            long sec = live.GetLiveDuration();
                            TimeSpan ts = new TimeSpan(TimeSpan.TicksPerSecond * sec);
                            string text = ts.ToString(@"hh\:mm\:ss");
                            liveTextField.text = live.nickName + "直播中 " + text;

                            if (liveTextField.size.x > 250)
                            {
                                string sourceText = live.nickName + "直播中 ";
                                SetLivingText(liveTextField, 250, sourceText, text);
                            }
                        }
                        else if (live.status == eLiveStatus.Finish)
                        {
                            // A finished live shows finish when the unit is done, otherwise begin
                            // or continue study depending on attendance. Units with unitShowType 1
                            // and no record url show uploading instead.
                            if (detailData.IsFinished)
                            {
                                liveStatus.SetSelectedPage("finish");
                            }
                            else
                            {
                                liveStatus.SetSelectedPage(unitUser.attendTime == 0 ? "beginStudy" : "continueStudy");
                            }

                            if (unitInfo.unitShowType == 1)
                            {
                                if(string.IsNullOrEmpty(live.recordUrl))
                                {
                                    liveStatus.SetSelectedPage("uploading");
                                }
                            }
                        }
                        // A live that is running joins the per-second list so its elapsed time
                        // keeps ticking.
                        if (live.status == eLiveStatus.Living)
                        {
                            if (!_itemsUpdateLiveTime.Contains(unitCom))
                            {
                                _itemsUpdateLiveTime.Add(unitCom);
                            }
                        }
                    }
                }
                else
                {
                    // Locked units count down to OpenTimeWithRandom. openTime 0 shows a wait text.
                    // Under 30 minutes, including times already past, the card joins the
                    // per-second countdown list. Otherwise it shows the OpenTime date and minute,
                    // without the random part, as a fixed unlock date.
                    long curTimeStampInSeconds = TimeUtil.GetTimestampSecond();
                    DateTime timeNow = TimeUtil.TimeStampSecondsToDateTime(curTimeStampInSeconds);
                    DateTime openTimeDate = TimeUtil.TimeStampMillisecondsToDateTime(detailData.OpenTimeWithRandom);
                    GTextField _unlockTimeText = learnStatusCom.GetChild("title").asTextField;
                    TimeSpan ts = openTimeDate - timeNow;

                    if(unitUser.openTime == 0)
                    {
                        _unlockTimeText.text = "请耐心等待~";
                    }
                    else if(ts.TotalMinutes < 30)
                    {
                        if (!_itemsUpdateUnlockTime.Contains(unitCom))
                            _itemsUpdateUnlockTime.Add(unitCom);
                    }
                    else
                    {
                        openTimeDate = TimeUtil.TimeStampMillisecondsToDateTime(detailData.OpenTime);
                        _unlockTimeText.text = openTimeDate.ToString("yyyy/MM/dd HH:mm") + "解锁";
                    }
                }
            }
            
            /// <summary>
            /// Fills the related live widget, writing the unit's classId and unitId into the live
            /// info's course info first. Waiting maps to locked, living to live, and finished to
            /// review or, with no record url, uploading. Any other status leaves the widget
            /// untouched.
            /// </summary>
            void RenderLiveWidget(GComponent liveCom, LiveClassInfo liveInfo, LessonLevelUnitData unitData)
            {
                if (liveInfo == null)
                {
                    return;
                }

                liveInfo.courseInfo.classId = unitData.unitUser.classId;
                liveInfo.courseInfo.unitId = unitData.unitUser.unitId;
                
                string status = "";
                switch (liveInfo.status)
                {

                    case eLiveStatus.Waiting:
                        status = "locked";
                        break;
                    case eLiveStatus.Living:
                        status = "live";
                        break;
                    case eLiveStatus.Finish:
                        if (string.IsNullOrEmpty(liveInfo.recordUrl))
                            status = "uploading";
                        else
                            status = "review";
                        break;
                }
                if (status.Length > 0)
                {
                    Controller statusCtl = liveCom.GetController("state");
                    statusCtl.SetSelectedPage(status);

                    // A waiting live shows its start time as month/day hour:minute.
                    if (liveInfo.status == eLiveStatus.Waiting)
                    {
                        String timeTitle = TimeUtil.TimeStampMillisecondsToDateTime(liveInfo.courseTime).ToString("MM/dd HH:mm");
                        liveCom.GetChild("title").text = timeTitle + " 开播";
                    }

                    // The widget's button stops touch propagation, so pressing it does not also
                    // fire the card's item click.
                    GButton dummy = liveCom.GetChild("btnDummy").asButton;
                    dummy.touchable = true;
                    dummy.onTouchBegin.Set((context) => { context.StopPropagation(); });
                    dummy.onClick.Set((context) =>
                    {
                        HomepageProxy proxy = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
                        // Navigation is skipped when the homepage model does not allow "btnEnter".
                        // Waiting opens the live class list, living opens the prepare room for
                        // Morton or pre small class lives and the live room otherwise, and
                        // finished replays the class.
                        if (!proxy.model.AllowNavigate("btnEnter"))
                            return;
                        HotLog.LogTrack(TAG, "Click Related Live Course GoTo, liveInfo:" + liveInfo.ToJson());
                        context.StopPropagation();
                        switch (liveInfo.status)
                        {
                            case eLiveStatus.Waiting:
                                {
                                    VeryFacade.Instance.NavigateView("LiveClassList.Universal", new object[] { liveInfo.btype });
                                }
                                break;
                            case eLiveStatus.Living:
                                {
                                    if (liveInfo.isMortonLive || liveInfo.isPreSmallClassLive)
                                    {
                                        AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                                        appProxy.EnterLiveMode = 2;
                                        VeryFacade.Instance.NavigateView("LiveRoomPrepare.Main", new object[] { liveInfo });
                                    }
                                    else
                                        VeryFacade.Instance.NavigateView("LiveRoom.Main", new object[] { liveInfo });
                                }
                                break;
                            case eLiveStatus.Finish:
                                {
                                    LiveProxy liveProxy = VeryFacade.Instance.RetrieveProxy("LiveProxy") as LiveProxy;
                                    AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                                    appProxy.EnterLiveMode = 2;
                                    liveProxy.ReplayLiveClass( liveInfo);
                                }
                                break;
                        }

                        UniversalEventTrack.TrackCodingLearningClassLiveTipsClick(_lessonProxy.model, unitData, _relatedLiveModel);
                    });
                    // An uploading recording cannot be opened, so the button stops taking touches.
                    if(status == "uploading")
                    {
                        dummy.touchable = false;
                    }
                }
            }

            /// <summary>
            /// Draws the extended course widget unless the card is LOCKED. NEW maps to notlearned
            /// and LEARNING to learning. DONE, or any positive finishTime, maps to a finished page
            /// that follows the unit's lock state.
            /// </summary>
            void RenderRelatedExtendCourseWidget(GComponent extendCourseCom, LessonLevelUnitData unitData, LessonData lessonData)
            {
                if (lessonData == null)
                    return;
                if (lessonData.cardStatus != "LOCKED")
                {
                    Controller stateCtl = extendCourseCom.GetController("state");
                    if (lessonData.cardStatus == "NEW")
                    {
                        stateCtl.SetSelectedPage("notlearned");
                    }
                    else if (lessonData.cardStatus == "LEARNING")
                    {
                        stateCtl.SetSelectedPage("learning");
                    }
                    else if (lessonData.cardStatus == "DONE" || lessonData.finishTime > 0)
                    {
                        stateCtl.SetSelectedPage(unitData.unitUser.locked ? "finishlocked" : "finishunlocked");
                    }

                    // Touch propagation is stopped so the card's own click does not fire. A DONE
                    // card only logs on click. Other cards enter the lesson with an empty unit
                    // data object, then report attendance and track the click.
                    GButton dummy = extendCourseCom.GetChild("btnGoTo").asButton;
                    dummy.onTouchBegin.Set((context) => { context.StopPropagation(); });
                    dummy.onClick.Set(async(context) => 
                    {
                        HotLog.LogTrack(TAG, "Click Related Extended Course GoTo, " + lessonData.ToJson());
                        context.StopPropagation();

                        if(lessonData.cardStatus == "DONE")
                        {
                            Debug.LogFormat("extend lesson card status is done,id:{0}", lessonData.id);
                            return;
                        }

                        UnitItemMoton mortonUnit = lessonData.ToUnitItemMoton();
                        mortonUnit.lessonLevelUnitData = new LessonLevelUnitData();
                        _lessonProxy.EnterUnit(mortonUnit, false);
                        await WebAPI.Instance.OnAttendClass(_appProxy.UserId, mortonUnit.categoryId, lessonData.id);
                        UniversalEventTrack.TrackU3DMajorGuideExtraLessonClick(unitData, lessonData);
                    });
                }

                // Show tracking runs on every call, including for LOCKED cards.
                UniversalEventTrack.TrackU3DMajorGuideExtraLessonShow(unitData, lessonData);
            }

            private void SetAvatar(GLoader avatarLoader,string avatarUrl,LessonUnitInfo unitInfo)
            {
                // A non-empty url loads a resized image through the CDN-enabled loader. An
                // avatarLoader that is not a CustomGLoader makes the as-cast null, and the
                // resulting exception is caught and logged. An empty url shows the default live or
                // normal avatar.
                try
                {
                    if (!string.IsNullOrEmpty(avatarUrl))
                    {
                        CustomGLoader customGLoader = avatarLoader as CustomGLoader;
                        customGLoader.useMultiCDN = true;
                        avatarLoader.icon = WebAPI.AddHttpPrefixWithResize(unitInfo.avatar, 360, 264) + "_mistake";
                        return;
                    }
                    avatarLoader.url = unitInfo.isLive ? "ui://Universal/defaultLiveAvatar" : "ui://Universal/default avatar";
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("[NormalLessonViewModule] SetAvatar Exception:{0}", e.ToString());
                }
            }

            /// <summary>
            /// Shows a placeholder: one level frame with 20 unit ids of 0, which gives 5 rows of 4
            /// untouchable loading cards and no scroll to a location. The list is then made
            /// untouchable and the strip hidden until a real FillLessonsFrame, which makes the list
            /// touchable again. The frame model's data is cleared once the rows are built.
            /// </summary>
            public void FillDummyFrame()
            {
                HotLog.LogTrack(TAG, "FillDummyFrame Begin");
                NormalLessonFrameModel frameModel = new NormalLessonFrameModel();
                LevelFrame levelFrame = new LevelFrame();
                levelFrame.unitIds = new List<int>();
                for (int i = 0; i < 20; i++)
                {
                    levelFrame.unitIds.Add(0);
                }
                frameModel.levelFrames = new LevelFrame[] { levelFrame };
                _lessonProxy.model.Set(frameModel);

                FillLessonsFrame(true);

                _listCom.touchable = false;
                _levelNumberListModule.SetVisible(false);
                frameModel.ClearData();
                HotLog.LogTrack(TAG, "FillDummyFrame End");
            }

            /// <summary>
            /// Rebuilds the rows from the frame model and does nothing when none is set. Example: a
            /// level with 10 units gives a title row and then rows of 4, 4 and 2 unit ids. A level
            /// with no units gives only its title row.
            /// </summary>
            public void UpdagteLessonListData()
            {
                NormalLessonFrameModel frameModel = _lessonProxy.model.Get<NormalLessonFrameModel>();
                if (frameModel != null)
                {
                    _lessonListData.Clear();
                    foreach (var levelFrame in frameModel.levelFrames)
                    {
                        NormalLessonListItem item = new NormalLessonListItem(NormalLessonListItemType.Title, levelFrame.subjectId, levelFrame.courseCategoryId, levelFrame.templateId, levelFrame.courseId);
                        _lessonListData.Add(item);

                        List<int> unitIds = levelFrame.unitIds;
                        int rowCount = Mathf.CeilToInt((float)unitIds.Count / (float)ITEM_PER_ROW);
                        List<int> localUnitIds = null;
                        for (int i = 0; i < rowCount; i++)
                        {
                            item = new NormalLessonListItem(NormalLessonListItemType.Unit, levelFrame.subjectId, levelFrame.courseCategoryId, levelFrame.templateId, levelFrame.courseId);
                            int remainCount = unitIds.Count - i * ITEM_PER_ROW;
                            int count = Mathf.Min(remainCount, ITEM_PER_ROW);
                            localUnitIds = levelFrame.unitIds.GetRange(i * ITEM_PER_ROW, count);
                            item.SetUnitIds(localUnitIds.ToArray());
                            _lessonListData.Add(item);
                        }
                    }
                }
            }

            /// <summary>
            /// Zeroes subjectId and ccId on the data of rows queued before a refill, so OnScrollEnd
            /// requests no level details for them.
            /// </summary>
            public void ResetItemsData()
            {
                if (_queue != null && _queue.Count > 0)
                {
                    foreach (var obj in _queue)
                    {
                        NormalLessonListItem item = obj.data as NormalLessonListItem;
                        if (item != null)
                        {
                            item.subjectId = 0;
                            item.ccId = 0;
                        }
                    }
                }
            }

            /// <summary>
            /// Refills the list from the current frame model, which must be set. The -100 sync
            /// position makes the next scroll sync the strip. For real frames with a location, it
            /// scrolls to the location's unit, or for a live course location, to the matching
            /// level.
            /// </summary>
            public void FillLessonsFrame(bool isDummyFrame = false)
            {
                HotLog.LogTrack(TAG, "FillLessonsFrame");
                _scrollPaneY = -100;
                ResetItemsData();
                _listCom.touchable = true;
                NormalLessonFrameModel frameModel = _lessonProxy.model.Get<NormalLessonFrameModel>();
                _levelNumberListModule.SetData(frameModel.levelFrames);

                UpdagteLessonListData();
                
                _listCom.numItems = _lessonListData.Count;
                LocationUnitData recommand = _lessonProxy.model.locationUnit;
                if (!isDummyFrame)
                {
                    if (recommand != null)
                    {
                        if (recommand.liveCourseInfo == null)
                        {
                            ScrollToUnit(recommand.templateId, recommand.levelId, recommand.unitId);
                        }
                        else
                        {
                            var courseInfo = recommand.liveCourseInfo;
                            LevelFrame levelFrame = frameModel.GetLevelFrameBySequence(courseInfo.templateId, courseInfo.courseLevel);
                            if (levelFrame != null)
                            {
                                ScrollToLevel(levelFrame.templateId, levelFrame.courseId);
                            }
                            else
                            {
                                // When no level matches the live course location, the location is
                                // cleared, a message box is shown and the scroll-end pass still
                                // requests details for the rows on screen.
                                _lessonProxy.model.locationUnit = null;
                                UIModule.MsgBox("您没有对应的巩固内容哦～", "详情请咨询指导师", MsgBoxType.Default);
                                OnScrollEnd("FillLessonsFrame");
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Finds the first row of the level, which is its title row. When none matches, the
            /// counter ends on the last row. The view first jumps two rows above without animation,
            /// then animates the target to the top.
            /// </summary>
            void ScrollToLevel(int templateId, int courseId)
            {
                int scrollToIndex = -1;
                foreach (var item in _lessonListData)
                {
                    scrollToIndex++;
                    if (item.templateId == templateId &&
                        item.levelId == courseId)
                    {
                        break;
                    }
                }

                if(scrollToIndex >= 0)
                {
                    Debug.Log("scrollToIndex " + scrollToIndex);
                    if(scrollToIndex > 2)
                    {
                        _listCom.ScrollToView(scrollToIndex - 2);
                    }
                    _listCom.ScrollToView(scrollToIndex, ani: true, setFirst: true);
                }

                // Runs the scroll-end pass directly when no scroll is in progress, so visible
                // details are still requested.
                if(!_scrolling)
                {
                    OnScrollEnd("ScrollToLevel");
                }
            }

            /// <summary>
            /// Scrolls to the row holding the unit, then handles the location: it may block input,
            /// auto-enter the unit, or clear the location.
            /// </summary>
            async void ScrollToUnit(int templateId, int courseId, int unitId, bool anim = false, bool clearLocation = false)
            {
                int scrollToIndex = -1;
                bool find = false;
                foreach (var item in _lessonListData)
                {
                    scrollToIndex++;
                    if (item.templateId == templateId &&
                        item.levelId == courseId &&
                        item.unitIds.Contains(unitId))
                    {
                        find = true;
                        break;
                    }
                }

                if(find)
                {
                    if (scrollToIndex >= 0)
                    {
                        // Jumps near the row first, two rows above it or to the very top, and then
                        // scrolls the row into view.
                        if (scrollToIndex > 2)
                        {
                            _listCom.ScrollToView(scrollToIndex - 2);
                        }
                        else
                        {
                            _listCom.scrollPane.SetPosY(0, false);
                        }

                        _listCom.ScrollToView(scrollToIndex, ani: anim, setFirst: false);
                        // Maps the item index to the virtual list's child index. An index outside
                        // the created children throws in GetChildAt, which is caught and treated
                        // as no child.
                        int childIndex = _listCom.ItemIndexToChildIndex(scrollToIndex);
                        GObject child = null;
                        try
                        {
                            child = _listCom.GetChildAt(childIndex);
                        }
                        catch (Exception)
                        {
                            child = null;
                        }

                        if (child != null)
                        {
                            // If the row's top is within 100 units of the list's top edge, the
                            // scroll moves back by 100 so the row keeps a margin above it.
                            Vector2 p1 = _listCom.LocalToRoot(new Vector2(0, 0), GRoot.inst);
                            Vector2 p2 = child.LocalToRoot(new Vector2(0, -100), GRoot.inst);
                            if (p2.y < p1.y)
                            {
                                _listCom.scrollPane.posY -= 100;
                            }
                        }


                        // Waits for the scroll animation, one tween time plus 100 ms, before
                        // acting on the location.
                        if (anim)
                        {
                            await FSTask.Delay((int)(ScrollPane.TWEEN_TIME_GO * 1000) + 100);
                        }
                    }
                }

                // When no scroll is in progress, the scroll-end and scroll passes run directly, so
                // details are requested and the strip syncs.
                if (!_scrolling)
                {
                    OnScrollEnd("ScrollToUnit");
                    OnScroll();
                }
                LocationUnitData toUnit = _lessonProxy.model.locationUnit;

                if (toUnit != null)
                {
                    NormalLessonLevelsModel levelDetailModel = _lessonProxy.model.Get<NormalLessonLevelsModel>();
                    LessonLevel lessonLevel = levelDetailModel?.GetLevel(toUnit.levelId);
                    if (lessonLevel != null)
                    {
                        LessonLevelUnitData unit = lessonLevel.GetUnit(toUnit.unitId);
                        if (unit != null)
                        {
                            // Landing on the location's own unit blocks all stage input for two
                            // seconds. The location is then read again, because it may have
                            // changed during the await, and a location marked for auto entry
                            // enters the unit and is cleared.
                            if (toUnit.IsHereUnit(unit.unitUser.templateId, courseId, unitId))
                            {
                                Stage.inst.touchable = false;
                                await FSTask.Delay(2000);
                                Stage.inst.touchable = true;
                            }
                            toUnit = _lessonProxy.model.locationUnit;
                            if (toUnit != null && toUnit.autoEnter)
                            {
                                EnterUnit(unit, toUnit.autoJumpToChapter);
                                _lessonProxy.model.locationUnit = null;
                            }
                        }
                    }
                }

                // Callers that pass clearLocation drop the location once the scroll is done.
                if (clearLocation)
                {
                    _lessonProxy.model.locationUnit = null;
                }
            }
            

            public void OnLessonDetailTask(int templateId, int levelId)
            {
                // Has the proxy update its detail data before the location is inspected.
                _lessonProxy.UpdateLessonDetailData();
                LocationUnitData toUnit = _lessonProxy.model.locationUnit;
                if (toUnit != null)
                {
                    // A live course location is turned into a concrete unit once the loaded level
                    // matches it. The level is found by template and course level, and the unit by
                    // unit sequence. The location is rewritten, its live info dropped, and the
                    // list scrolls there. A missing sequence clears the location and shows a
                    // message box.
                    if(toUnit.liveCourseInfo != null)
                    {
                        var live = toUnit.liveCourseInfo;
                        NormalLessonLevelsModel levelDetailModel = _lessonProxy.model.Get<NormalLessonLevelsModel>();
                        LessonLevel lessonLevel = levelDetailModel?.GetLevelByCourseLevel(live.templateId, live.courseLevel);
                        if(lessonLevel != null)
                        {
                            if(lessonLevel.templateId == templateId && lessonLevel.courseId == levelId)
                            {
                                LessonLevelUnitData unitData = lessonLevel.GetUnitByUnitSequence(live.unitSequence);
                                if (unitData != null)
                                {
                                    LessonUnitUser unitUser = unitData.unitUser;
                                    toUnit.subjectId = unitUser.subjectId;
                                    toUnit.templateId = unitUser.templateId;
                                    toUnit.levelId = unitUser.courseId;
                                    toUnit.unitId = unitUser.unitId;
                                    toUnit.liveCourseInfo = null;
                                    ScrollToUnit(unitUser.templateId, unitUser.courseId, unitUser.unitId);
                                    
                                }
                                else
                                {
                                    _lessonProxy.model.locationUnit = null;
                                    UIModule.MsgBox("您没有对应的巩固内容哦～", "详情请咨询指导师", MsgBoxType.Default);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A plain location scrolls only when this response is for its level and it
                        // did not come from a class. The location is cleared after that scroll.
                        if (templateId == toUnit.templateId && levelId == toUnit.levelId && !toUnit.fromClass)
                        {
                            ScrollToUnit(toUnit.templateId, toUnit.levelId, toUnit.unitId, clearLocation: true);
                        }
                    }
                }
                Refresh();
            }

            /// <summary>
            /// Does nothing until a frame model exists. Otherwise it re-renders the visible rows
            /// and the strip's bubble.
            /// </summary>
            public void Refresh()
            {
                NormalLessonFrameModel frameModel = _lessonProxy.model.Get<NormalLessonFrameModel>();
                if (frameModel == null)
                {
                    return;
                }
                _listCom.RefreshVirtualList();
                _levelNumberListModule.UpdateLevelBubbleContent();
            }

            /// <summary>
            /// Drains the rendered-row queue and keeps one entry per template and level. Levels
            /// with on-screen rows become the new in-view set, which is replaced only when the
            /// queue had rows. Each kept level whose detail is missing or dirty gets a detail
            /// request, as long as its template, level, subject and course category ids are all
            /// non-zero. Example: a level's title row and three unit rows in the queue lead to a
            /// single request.
            /// </summary>
            public void OnScrollEnd(string from)
            {
                List<NormalLessonListItem> CR_Results = new List<NormalLessonListItem>();
                NormalLessonFrameModel frameModel = _lessonProxy.model.Get<NormalLessonFrameModel>();
                if(_queue.Count > 0)
                {
                    _levelFramesInView.Clear();
                }
                while (_queue.Count > 0)
                {
                    GObject unitObj = _queue.Dequeue();
                    NormalLessonListItem item = unitObj.data as NormalLessonListItem;
                    bool exist = false;
                    foreach (var queryItem in CR_Results)
                    {
                        if (queryItem.templateId == item.templateId &&
                            queryItem.levelId == item.levelId)
                        {
                            exist = true;
                            break;
                        }
                    }
                    if (exist)
                        continue;

                    bool inView = _listCom.IsChildInView(unitObj);
                    LevelFrame levelFrame = frameModel?.GetLevelFrame(item.templateId, item.levelId);
                    if(inView && levelFrame != null)
                    {
                        _levelFramesInView.Add(levelFrame);
                    }
                    CR_Results.Add(item);
                }

                if (CR_Results.Count > 0)
                {
                    NormalLessonLevelsModel levelDetailModel = _lessonProxy.model.Get<NormalLessonLevelsModel>();
                    foreach (var item in CR_Results)
                    {
                        LessonLevel lessonLevel = levelDetailModel?.GetLevel(item.levelId);

                        if (lessonLevel == null || lessonLevel.isDirty)
                        {
                            // Zero ids come from placeholder frames or from rows reset by
                            // ResetItemsData, and they never produce a request.
                            if(item.templateId != 0 && item.levelId != 0 && item.subjectId != 0)
                            {
                                if (item.ccId != 0)
                                {
                                    NormalLessonLevelTask levelTask =
                                        new NormalLessonLevelTask(this, item.subjectId, item.ccId, item.templateId, item.levelId);
                                    ViewTaskQueue.Instance.Add(levelTask, reInit: true);
                                }
                            }
                            
                        }
                    }
                }

                // Every scroll-end pass ends with the list no longer following the strip.
                _followScroll = false;
            }

            /// <summary>
            /// Ignores scrolls on an empty list. Each scroll restarts the 0.2 second end timer.
            /// When the list is not following the strip and has moved more than 10 units since the
            /// last sync, the strip scrolls to the level of the row whose top or bottom edge lies
            /// closest to the list's vertical centre.
            /// </summary>
            void OnScroll()
            {
                if (_listCom.numItems == 0)
                    return;
                _scrolling = true;
                _requestTimer = 0.2f;
                if (!_followScroll)
                {
                    if (Mathf.Abs(_listCom.scrollPane.scrollingPosY - _scrollPaneY) > 10)
                    {
                        _scrollPaneY = _listCom.scrollPane.scrollingPosY;

                        Vector2 select_pos = _listCom.LocalToRoot(new Vector2(0, _listCom.height / 2), GRoot.inst);
                        Vector2 unit_pos1 = Vector2.zero;
                        Vector2 unit_pos2 = Vector2.zero;
                        Vector2 unit_pos = Vector2.zero;
                        float minDis = float.MaxValue;
                        int minDisLevelId = 0;
                        foreach (GObject child in _listCom.GetChildren())
                        {
                            unit_pos1 = child.LocalToRoot(new Vector2(0, 0), GRoot.inst);
                            unit_pos2 = child.LocalToRoot(new Vector2(0, child.height), GRoot.inst);
                            unit_pos = unit_pos1;
                            if (Mathf.Abs(select_pos.y - unit_pos2.y) < Mathf.Abs(select_pos.y - unit_pos1.y))
                            {
                                unit_pos = unit_pos2;
                            }
                            if (Mathf.Abs(select_pos.y - unit_pos.y) < minDis)
                            {
                                NormalLessonListItem data = child.data as NormalLessonListItem;
                                minDisLevelId = data.levelId;
                                minDis = Mathf.Abs(select_pos.y - unit_pos.y);
                            }
                        }

                        // Rows from the placeholder frame have level id 0, so they never move the
                        // strip.
                        if(minDisLevelId > 0)
                        {
                            _levelNumberListModule.ScrollToLevel(minDisLevelId, true);
                        }

                        
                    }

                    // While the user drives the scroll, the strip's bubble stays shown.
                    if (_touchedUnitList)
                    {
                        _levelNumberListModule.ShowBubble();
                    }
                }
            }

            /// <summary>
            /// Clears the location, then scrolls the first row of the level to the top. index
            /// starts at 0 and changes only on a match, so a missing level scrolls to the first
            /// row.
            /// </summary>
            public void ScrollToLevel(int levelId, bool followScroll = false, bool anim = true)
            {
                int index = 0;
                int scrollToIndex = -1;
                _lessonProxy.model.locationUnit = null;
                foreach (var item in _lessonListData)
                {
                    ++scrollToIndex;
                    if (item.levelId == levelId)
                    {
                        index = scrollToIndex;
                        break;
                    }
                }
                if (index >= 0)
                {
                    _followScroll = followScroll;
                    _listCom.ScrollToView(index, ani: true, setFirst: true);
                }
            }

            /// <summary>
            /// Called every frame by the mediator's update loop. When 0.2 seconds pass without
            /// scroll events, it clears the scrolling and touched flags, runs the scroll-end pass
            /// and starts the strip's bubble hide. It then drives the strip, the once-a-second work
            /// and the bubble width.
            /// </summary>
            public void Update()
            {
                if (_scrolling)
                {
                    _requestTimer -= Time.deltaTime;
                    if (_requestTimer <= 0)
                    {
                        _scrolling = false;
                        _touchedUnitList = false;
                        OnScrollEnd("Update");
                        _levelNumberListModule?.ScrollEnd();
                    }
                }
                _levelNumberListModule.Update();

                UpdateOneSecond();

                SyncBubbleTitleWidth();
            }

            /// <summary>
            /// The widget and target width at the last resize. A repeat call with the same widget
            /// and a width within 0.5 returns early.
            /// </summary>
            private LessonAttendClassRewardWidget _lastBubbleWidget;
            private float  _lastBubbleWidth = float.MinValue;

            /// <summary>
            /// Pads the reward bubble title with spaces until it is as wide as the gold label. This
            /// runs only while the widget's reward page is neither none nor countdown and the
            /// panel's study-here page is "true".
            /// </summary>
            private void SyncBubbleTitleWidth()
            {
                LessonAttendClassRewardWidget widget = _attendClassRewardWidget;
                if (widget == null)
                    return;

                string curPage = widget.RewardCtrlPage();
                if (curPage == "none" || curPage == "countdown")
                    return;

                GComponent ownerPanel = widget.ViewCom;
                if (ownerPanel == null)
                    return;

                Controller studyHereCtrl = ownerPanel.GetController("studyHere");
                if (studyHereCtrl == null || studyHereCtrl.selectedPage != "true")
                    return;

                GObject goldLabel = ownerPanel.GetChild("goldLabel");
                GTextField bubbleTitle = ownerPanel.GetChild("bubbleTitle") as GTextField;
                if (bubbleTitle == null || goldLabel == null)
                    return;

                float targetWidth = goldLabel.width;

                if (widget == _lastBubbleWidget &&
                    Mathf.Abs(targetWidth - _lastBubbleWidth) < 0.5f)
                    return;

                _lastBubbleWidget = widget;
                _lastBubbleWidth = targetWidth;

                // Binary search for the fewest spaces, between 0 and 150, whose text width reaches
                // the target; when even 150 is too narrow, the result is 150. Example: with 4
                // units per space and a target of 30, 8 spaces (32) pass and 7 (28) fail, so the
                // result is 8.
                int low = 0;
                const int hardCap = 150;
                int high = hardCap;

                while (low < high)
                {
                    int mid = (low + high) >> 1;
                    bubbleTitle.text = new string(' ', mid);
                    if (bubbleTitle.textWidth >= targetWidth)
                        high = mid;
                    else
                        low = mid + 1;
                }

                bubbleTitle.text = new string(' ', low);
            }
            
            private void UpdateOneSecond()
            {
                _timer1s += Time.deltaTime;
                if(_timer1s >= 1)
                {
                    // Subtracts one second instead of resetting, so the fraction carries over:
                    // 1.03 leaves 0.03.
                    --_timer1s;
                    if(_itemsUpdateUnlockTime.Count > 0)
                    {
                        List<GComponent> removed = new List<GComponent>();
                        // Iterates over a copy, because RenderUnlockTime removes the card from the
                        // list during the loop.
                        foreach (GComponent item in _itemsUpdateUnlockTime.ToArray())
                        {
                            LessonLevelUnitData unitData = item.data as LessonLevelUnitData;
                            if (unitData == null)
                            {
                                continue;
                            }
                            GTextField _unlockTimeText = item.GetChildByPath("learnStatus.title").asTextField;
                            long curTimeStampInSeconds = TimeUtil.GetTimestampSecond();
                            DateTime timeNow = TimeUtil.TimeStampSecondsToDateTime(curTimeStampInSeconds);
                            DateTime openTimeDate = TimeUtil.TimeStampMillisecondsToDateTime(unitData.OpenTimeWithRandom);
                            TimeSpan ts = openTimeDate - timeNow;
                            // When the countdown reaches zero, the card is unlocked locally and
                            // redrawn with the unlock animation.
                            if (ts.TotalMilliseconds <= 0)
                            {
                                removed.Add(item);
                                unitData.unitUser.locked = false;
                                RenderUnlockTime(item, true);
                            }
                            else
                            {
                                // ts.Minutes is only the minutes part of the span, which is enough
                                // since cards join this list under 30 minutes.
                                if (ts.Minutes >= 1)
                                {
                                    _unlockTimeText.text = $"还剩{ts.Minutes}分钟{ts.Seconds}秒解锁";
                                }
                                else
                                {
                                    _unlockTimeText.text = $"还剩{ts.Seconds}秒解锁";
                                }

                                LessonUnitInfo unitInfo = unitData.unitInfo;
                                LessonUnitUser unitUser = unitData.unitUser;
                                // Live units unlock locally once 600 seconds or fewer remain.
                                if (unitInfo.isLive && ts.TotalSeconds <= 600)
                                {
                                    unitData.unitUser.locked = false;
                                    RenderUnlockTime(item, true);
                                }
                            }
                        }

                        foreach (var item in removed)
                        {
                            _itemsUpdateUnlockTime.Remove(item);
                        }
                    }
                    if (_itemsUpdateLiveTime.Count > 0)
                    {
                        foreach (GComponent item in _itemsUpdateLiveTime.ToArray())
                        {
                            LessonLevelUnitData unitData = item.data as LessonLevelUnitData;
                            if (unitData == null)
                            {
                                continue;
                            }
                            // Cards in this list were added only while their live was running,
                            // which requires unitLive to be set. Long text is shortened to 250 as
                            // in RenderUnlockTime.
                            LiveClassInfo liveInfo = unitData.unitLive.liveInfo;
                            GTextField statusCtl = item.GetChildByPath("learnStatus.liveBar.title").asTextField;
                            long sec = liveInfo.GetLiveDuration();
                            TimeSpan ts = new TimeSpan(TimeSpan.TicksPerSecond * sec);
                            string str = ts.ToString(@"hh\:mm\:ss");
                            statusCtl.text = liveInfo.nickName + "直播中 " + str;
                            if (statusCtl.size.x > 250)
                            {
                                string sourceText = liveInfo.nickName + "直播中 ";
                                SetLivingText(statusCtl, 250, sourceText, str);
                            }
                        }
                    }
                    // Each second, related live requests are checked for the levels on screen, and
                    // the current reward widget is updated.
                    CheckLiveRequest();
                    _attendClassRewardWidget?.Update();
                }
            }

            /// <summary>
            /// Asks the proxy once per on-screen level frame whether its related live data needs
            /// requesting.
            /// </summary>
            void CheckLiveRequest()
            {
                foreach (var item in _levelFramesInView)
                {
                    _lessonProxy?.CheckUnitRelatedLiveRequest(item.subjectId, item.templateId, item.level, item.courseCategoryId);
                }
            }

            public void RefreshCategoryDirectionCombox()
            {
                // By default the combo box is hidden at y -90. It shows at y 12 only for subject
                // 21 when the course category has more than one direction.
                _ccDirectionComboBox.visible = false;
                _ccDirectionComboBox.y = -90;
                LessonSubject subject = _lessonProxy.model.CurrentSubject;
                SubjectCCData ccData = _lessonProxy.model.CurrentSubjectCCData;

                if (subject == null || ccData == null || !subject.IsSubject(21)
                    || ccData.directionList.Length <= 1)
                    return;

                _ccDirectionComboBox.visible = true;
                _ccDirectionComboBox.y = 12;
                // Items are the direction names and the selection follows the model's direction
                // index. The width is the widest dropdown item plus 18 on each side.
                _ccDirectionComboBox.items = ccData.directionList.Select(x => x.name).ToArray();
                _ccDirectionComboBox.selectedIndex = _lessonProxy.model.ccDirectionIndex;
                float skew = 18;
                _ccDirectionComboBox.UpdateDropdownList();
                _ccDirectionComboBox.width = GetMaxItemWidth() + skew * 2;
            }
            /// <summary>
            /// Stores the chosen direction, clears the location and sets fromCCDataIndex to -1. It
            /// then broadcasts EVENT_CHANGE_LESSONLIST, which the mediator handles by reloading the
            /// list for the new direction.
            /// </summary>
            void OnCategoryDirectionComboxChanged()
            {
                _lessonProxy.model.ccDirectionIndex = _ccDirectionComboBox.selectedIndex;
                _lessonProxy.model.locationUnit = null;
                _lessonProxy.model.fromCCDataIndex = -1;
                VeryFacade.Instance.SendNotification("EVENT_CHANGE_LESSONLIST");
                UniversalEventTrack.TrackCodingLearningClassTabClick(_lessonProxy.model);
            }
        }
    }
}

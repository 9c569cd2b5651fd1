/*
 * Shows a screen that lists extended lessons by subject and category. OnCreate wires the FairyGUI
 * controls and fills the subject combo from a fixed id-to-label table. OnRegister restores the
 * last subject and second-level index from persisted keys and then fetches every category for
 * those subjects. The fetched categories narrow the combo to subjects that have data.
 * RefreshItemPage then requests the lessons of the chosen category, sorts them and sets the list
 * count, which makes FairyGUI call OnRenderClassItem for each row. Combo changes rerun that
 * refresh and persist the selection, row clicks enter the unit or show a hint, and each action is
 * sent to analytics.
 */
using FairyGUI;
using LitJson;
using System.Collections.Generic;
using SensorsAnalytics;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix {
    
    [View("CreativeSpace.Main")]
    public class CreativeSpaceMediator : VeryMediator
    {
        /// <summary>
        /// Persisted keys. OnRegister reads them and OnComboxChange writes them, so the screen
        /// reopens on the last chosen subject and second-level category index.
        /// </summary>
        private const string CURRENT_SUBJECT_ID_KEY = "CURRENT_CREATIVE_SUBJECT_ID";
        private const string CURRENT_LEVEL2_INDEX_KEY = "CURRENT_CREATIVE_LEVEL2_INDEX";
        private GList mListClassItem;
        private GComboBox mCombox;
        private GGroup mEmptyGroup;
        private GLoader mBack;

        /// <summary>
        /// Holds only the current subject's categories, in mAllCategories order;
        /// mCurrentLevel2Index indexes into this list.
        /// </summary>
        private List<CategoryData> currentCategoryList;
        /// <summary>
        /// Holds every category of every subject in mSubjectIds and is rebuilt on each
        /// GetClassDataAsync.
        /// </summary>
        private List<CategoryData> mAllCategories;
        /// <summary>
        /// OnCreate fills mComboxItems, mSubjectIds and mComboxValues from mSubjectDic in its
        /// enumeration order, so index i in each refers to the same subject; RefreshCombox relies
        /// on that alignment.
        /// </summary>
        private List<string> mComboxItems = new List<string>();
        private List<int> mSubjectIds = new List<int>();
        private List<string> mComboxValues;
        /// <summary>
        /// Fixed table of subject ids to combo labels; its keys are also the subject ids sent with
        /// the category request.
        /// </summary>
        private Dictionary<int,string> mSubjectDic = new Dictionary<int, string>{
            {17 , "图形化编程"},
            {19 , "Python人工智能"},
            {11 , "硬件编程"}
        };
        private Dictionary<int,string> mSubjectRemindDic = new Dictionary<int, string>();
        /// <summary>
        /// Sorted lessons of the current category. OnRenderClassItem indexes it by row, so it must
        /// be assigned before numItems is set.
        /// </summary>
        private LessonData[] extendedLesson;
        private CreativeCombox mCreativeCombox;
        public override string MediatorName => "CreativeSpaceMediator";
        protected AppProxy mAppProxy;
        private int mCurrentSubjectId;
        private int mCurrentCategoryId;
        private int mCurrentLevel2Index;
        /// <summary>
        /// Blocks a second homework view from repeated clicks until the ShowExtensionHomework
        /// callback clears it.
        /// </summary>
        private bool mIsOpeningHomework;
        private bool mIsFilterPythonSoft = false;
        /// <summary>
        /// Incremented on each RefreshItemPage call so a lesson response that arrives after a newer
        /// selection can be recognised and dropped.
        /// </summary>
        private int mLessonRequestVersion;

        /// <summary>
        /// When the download popup closes, waits 10 ms and then sets the app status back to this
        /// screen; other popups are ignored.
        /// </summary>
        private async void HandlePopupShow(UIPopup popup, bool show) {
            if (popup.ViewName == "PopupDownload.Main") {
                if (show == false) {
                    await FSTask.Delay(10);
                    mAppProxy.Status = AppStatus.CreativeSpaceView;
                }
            }
        }

        override public void OnCreate() {
            HotLog.LogTrack(MediatorName, "OnCreate");
            var bgLoader = ViewComponent.GetChild("bgLoader").asLoader;
            // Low-memory devices get a separate background texture.
            if (DeviceInfo.LowMemoryDevice)
                bgLoader.url = "texture/background/9_low.png";
            else
                bgLoader.url = "texture/background/9.png";
            mListClassItem= this.ViewComponent.GetChild("list_item").asList;
            mCombox = this.ViewComponent.GetChild("combox").asComboBox;
            mEmptyGroup= this.ViewComponent.GetChild("empty_group").asGroup;
            mBack= this.ViewComponent.GetChild("back").asLoader;
            // Hidden until RefreshCombox decides, from the fetched categories, whether to show it.
            mCombox.visible = false;
            mListClassItem.itemRenderer=OnRenderClassItem;
            mBack.onClick.Set(OnClickBack);
            mComboxValues  = new List<string>();
            // These three loops enumerate the same dictionary, so ids, labels and value strings
            // stay index-aligned.
            foreach (int key in mSubjectDic.Keys)
            {
                mSubjectIds.Add(key);
            }
            foreach (string value in mSubjectDic.Values)
            {
                mComboxItems.Add(value);
            }
            foreach (int key in mSubjectDic.Keys){
                mComboxValues.Add(key.ToString());
            }
            mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            mCreativeCombox = new CreativeCombox(mCombox);
            // Starts with all subjects; RefreshCombox later replaces these with only the subjects
            // that have categories.
            mCreativeCombox.InitItems(mComboxItems, mComboxValues);
            mCreativeCombox.onChange = this.OnComboxChange;
        }
      

        override public void OnRegister(object[] args) {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            mAppProxy.Status = AppStatus.CreativeSpaceView;
            // OnRemove unsubscribes from this static event. The two must stay paired, or a removed
            // mediator keeps receiving popup events.
            UIPopup.OnPopupShow += HandlePopupShow;
            // Without a stored key, mCurrentSubjectId keeps its existing value (0 on first open),
            // and UseCachedSubjectId then replaces it if no category matches.
            if (UtilityHelper.HasKey(CURRENT_SUBJECT_ID_KEY)) {
                mCurrentSubjectId = UtilityHelper.GetInt(CURRENT_SUBJECT_ID_KEY);
            }
            if(UtilityHelper.HasKey(CURRENT_LEVEL2_INDEX_KEY)) {
                mCurrentLevel2Index = UtilityHelper.GetInt(CURRENT_LEVEL2_INDEX_KEY);
            }
            // Fire-and-forget: OnRegister returns before any data arrives.
            GetClassDataAsync();
        }

        override public void OnRemove() {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            UIPopup.OnPopupShow -= HandlePopupShow;
            // Setting numItems to zero clears the rendered rows so a later open does not show
            // stale lessons.
            mListClassItem.numItems = 0;
            mSubjectRemindDic.Clear();
        }

        /// <summary>
        /// 获取所有解锁数据
        /// </summary>
        private async void GetClassDataAsync() {
            // Fetched before the categories so the flag is set before any row is rendered.
            mIsFilterPythonSoft = await mAppProxy.IsFilterSoftPython();
            string content = await WebAPI.Instance.GetActivityCategories(mAppProxy.UserId, mSubjectIds.ToArray());
            try {
                JsonData dataOnePage = null;
                JsonData json = JsonMapper.ToObject(content);
                if (json.ContainsKey("data")) {
                    dataOnePage = JsonMapper.ToObject(content)["data"];
                }
                mAllCategories = new List<CategoryData>();
                if (dataOnePage != null) {
                    // Walking mSubjectIds keeps mAllCategories grouped by subject in table order;
                    // within a subject the server's order is kept.
                    foreach (int subjectId in mSubjectIds) {
                        if (dataOnePage.ContainsKey(subjectId.ToString())) {
                            JsonData cousreInfo = dataOnePage[subjectId.ToString()];
                            foreach (JsonData cousreData in cousreInfo)
                            {
                                var category = new CategoryData();
                                category.Parse(cousreData);
                                mAllCategories.Add(category);
                            }
                        }
                    }
                }
                // The combo is refilled first because UseCachedSubjectId may fall back to
                // mCombox.value. The page refresh then clamps the index before SetCategoryData
                // receives it.
                RefreshCombox();      
                UseCachedSubjectId();
                RefreshItemPage(mCurrentSubjectId, mCurrentLevel2Index);
                mCreativeCombox.SetCategoryData(mAllCategories, mCurrentSubjectId, mCurrentLevel2Index);
            }
            catch (System.Exception e) {
                // A parse failure, including a non-numeric combo value in UseCachedSubjectId, is
                // only logged, and the list keeps its previous state.
                Log.Error(e);
            }
        }

        /// <summary>
        /// Keeps the restored subject only if some fetched category belongs to it. Example: if the
        /// cached id is 11 but only 17 and 19 came back, the subject becomes the combo's current
        /// value and the index resets to 0.
        /// </summary>
        void UseCachedSubjectId() {
            var isContain = false;
            foreach (CategoryData data in mAllCategories) {
                if (data.subjectId == mCurrentSubjectId) {
                    isContain = true;
                    break;
                }
            }
            if (!isContain) {
                mCurrentSubjectId = int.Parse(mCombox.value);
                mCurrentLevel2Index = 0;
            }
        }

        async void OnAttendClassAsync(int categoryId,int extendedLessonId){
            string content = await WebAPI.Instance.OnAttendClass(mAppProxy.UserId,categoryId,extendedLessonId);
        }

        /// <summary>
        /// Builds the combo lists from the subjects that have at least one category, in table
        /// order. Example: if only subject 19 has categories, items hold just its label and values
        /// hold "19".
        /// </summary>
        private void RefreshCombox() {
            List<string> values = new List<string>();
            List<string> items = new List<string>();
            for (int i = 0; i < mComboxValues.Count; i++) {
                int subjectId = int.Parse(mComboxValues[i]);
                foreach (CategoryData data in mAllCategories) {
                    if (data.subjectId == subjectId) {
                        values.Add(mComboxValues[i]);
                        items.Add(mComboxItems[i]);
                        break;
                    }
                }
            }
            // The combo shows when there is more than one category in total, not more than one
            // subject, so a single subject with two categories still shows it.
            mCombox.visible = mAllCategories.Count > 1;
            // If no subject has categories, the first existing combo entry is kept so the combo is
            // never given empty lists.
            if (items.Count == 0) {
                items.Add(mCombox.items[0]);
                values.Add(mCombox.values[0]);
            }
            mCreativeCombox.InitItems(items,values);
        }

        /// <summary>
        /// Runs synchronously up to the web request, so callers see the updated subject, index and
        /// category id as soon as it returns.
        /// </summary>
        private async void RefreshItemPage(int subjectId, int level2Index) {
            int requestVersion = ++mLessonRequestVersion;
            currentCategoryList = new List<CategoryData>();
            foreach (CategoryData data in mAllCategories) {
                if(data.subjectId == subjectId) {
                    currentCategoryList.Add(data);
                }
            }
            // Example: with 3 categories, a stored index of 5 becomes 0.
            level2Index = level2Index >= currentCategoryList.Count ? 0 : level2Index;
            mCurrentSubjectId = subjectId;
            mCurrentLevel2Index = level2Index;
            mEmptyGroup.visible = currentCategoryList.Count == 0;
            if (currentCategoryList.Count > 0) {
                mCurrentCategoryId = currentCategoryList[level2Index].id;
                string response = await WebAPI.Instance.GetExtendedLessons(mAppProxy.UserId, mCurrentCategoryId);
                // A newer RefreshItemPage call has started since this request, so this response is
                // dropped and cannot overwrite the newer list.
                if (requestVersion != mLessonRequestVersion) {
                    return;
                }
                JsonData lessonJsonData = JsonMapper.ToObject(response)["data"];
                extendedLesson = new LessonData[lessonJsonData.Count];
                for (var i = 0; i < lessonJsonData.Count; ++i) {
                    LessonData lesson = new LessonData();
                    lesson.Parse(lessonJsonData[i]);
                    extendedLesson[i] = lesson;
                }
                extendedLesson = SortLessons(extendedLesson);
                // Setting numItems makes FairyGUI render the rows from extendedLesson.
                mListClassItem.numItems = extendedLesson != null ? extendedLesson.Length : 0;
            }
            else {
                mListClassItem.numItems = 0;
            }
        }

        /// <summary>
        /// Puts lessons into three buckets in this order: unlocked and under 100 percent, then
        /// locked whatever their progress, then unlocked at 100 percent or more. Order within each
        /// bucket is kept. Example: [A 100%, B locked, C 40%] becomes [C, B, A].
        /// </summary>
        private LessonData[] SortLessons(LessonData[] lessons) {
            var ongoings = new List<LessonData>();
            var locked = new List<LessonData>();
            var completes = new List<LessonData>();
            foreach(var lesson in lessons) {
                if (lesson.completePercent < 100 && !IsLocked(lesson.cardStatus)) {
                    ongoings.Add(lesson);
                }
                else if(IsLocked(lesson.cardStatus)) {
                    locked.Add(lesson);
                }
                else {
                    completes.Add(lesson);
                }
            }
            ongoings.AddRange(locked);
            ongoings.AddRange(completes);
            return ongoings.ToArray();
        }

        private bool IsLocked(string cardStatus) {
            // The comparison ignores case, so "Locked" and "LOCKED" both count.
            return cardStatus.ToLower() == "locked";
        }

        /// <summary>
        /// Builds the payload for entering a unit or viewing homework. subjectId comes from the
        /// current selection, not from the lesson, and several fields are fixed constants.
        /// </summary>
        private UnitItemMoton ToUnitItemMoton(LessonData data) {
            var unitItemMoton = new UnitItemMoton();
            unitItemMoton.subjectId = mCurrentSubjectId;
            unitItemMoton.unitId = data.unitId;
            unitItemMoton.classId = data.classId;
            unitItemMoton.avatar = data.unit.avatar;
            unitItemMoton.description = data.unit.description;
            unitItemMoton.locked = IsLocked(data.cardStatus);
            unitItemMoton.name = data.unit.name;
            unitItemMoton.completePercent = data.completePercent;
            unitItemMoton.completeChapter = data.completeChapter;
            // Fixed at 2. The same value reaches OnAttendClassAsync through OnClickItem and is
            // also passed to RequestHomework and ShowExtensionHomework.
            unitItemMoton.categoryId = 2;
            unitItemMoton.templateId = 0;
            unitItemMoton.levelId = 0;
            unitItemMoton.extendedLessonId = data.id;
            unitItemMoton.sequence = 0;
            unitItemMoton.courseLevel = 0;

            unitItemMoton.extendedLessonCategoryId = data.categoryId;
            unitItemMoton.fromViewName = "CreativeSpace.Main";
            // Set only when finishTime is positive.
            unitItemMoton.finishFlag = data.finishTime > 0;
            unitItemMoton.unitContentType = data.unit.unitContentType;
            unitItemMoton.totalChapter = data.unit.totalChapter;
            unitItemMoton.learningReportType = data.learningReportType;
            return unitItemMoton;
        }

        private void OnClickBack(EventContext context) {
            Facade.NavigateView("Main.Main");
        }

        private void OnComboxChange(int subjectId, int level2Index) {
            RefreshItemPage(subjectId, level2Index);
            // Saves the values RefreshItemPage already clamped, so an out-of-range index is stored
            // as 0.
            UtilityHelper.SetInt(CURRENT_SUBJECT_ID_KEY, mCurrentSubjectId);
            UtilityHelper.SetInt(CURRENT_LEVEL2_INDEX_KEY, mCurrentLevel2Index);

            Dictionary<string, object> data = mAppProxy.BuildCommonTrackProperties();
            data["subjectId"] = mCurrentSubjectId;
            // With an empty category list, mCurrentCategoryId still holds the previous category
            // and that value is tracked.
            data["extraLessonCategoryId"] = mCurrentCategoryId;
            SensorsDataAPI.Track("u3d_creativespace_selectCategory_click", data);
        }

        /// <summary>
        /// A locked lesson only shows a hint. An unlocked one shows a modal wait, reports
        /// attendance without awaiting it and sends the enter-unit notification. The click is
        /// tracked in both cases.
        /// </summary>
        private void OnClickItem(LessonData data) {
            if (!IsLocked(data.cardStatus)) {
                VeryFS.Framework.Runtime.UIModule.ShowModalWait();
                var content =  ToUnitItemMoton(data);
                //上报课程进度
                OnAttendClassAsync(content.categoryId, data.id);
                Log.Debug("创意应用空间 -- 准备进入课程");
                SendNotification("CMD_ENTER_MORTON_UNIT", content);
            }
            else {
                Facade.ShowHint(I18NEx.Str("当前项目还没有解锁"));
            }

            Dictionary<string, object> data2 = mAppProxy.BuildCommonTrackProperties();
            data2["subjectId"] = mCurrentSubjectId;
            data2["extraLessonCategoryId"] = mCurrentCategoryId;
            data2["unitId"] = data.unitId;
            data2["cardStatus"] = data.cardStatus;
            SensorsDataAPI.Track("u3d_creativespace_unitCard_click", data2);
        }

        /// <summary>
        /// Called by FairyGUI for each row. Handlers use Set rather than Add so a reused row object
        /// does not collect old handlers.
        /// </summary>
        private void OnRenderClassItem(int index,GObject item){
            LessonData[] lessons = extendedLesson;
            var lesson = lessons[index];
            var bg = item.asCom.GetChild("bg_click").asLoader;
            var unitIcon = item.asCom.GetChild("mask_icon").asCom.GetChild("icon").asLoader;
            var progressBar = item.asCom.GetChild("progress_bar").asImage;
            var progressBg = item.asCom.GetChild("progress_bg").asImage;
            var checkLoader = item.asCom.GetChild("btn_check").asLoader;
            var doneIcon = item.asCom.GetChild("done").asImage;
            var newIcon = item.asCom.GetChild("new").asImage;
            var title = item.asCom.GetChild("title").asTextField;
            var percent = item.asCom.GetChild("perc").asTextField;
            var lockController = item.asCom.GetController("lock_ctrl");
            var lockTxt = item.asCom.GetChild("lock_txt").asTextField;
            var lockTitle = item.asCom.GetChild("lock_title").asTextField;
            if (!string.IsNullOrEmpty(lesson.unit.avatar)) {
                // Server avatars get the HTTP prefix added; an empty avatar falls back to a
                // package image.
                unitIcon.url = WebAPI.AddHttpPrefix(lesson.unit.avatar);
            }
            else {
                unitIcon.url = "ui://Main/default_item";
            }

            // Example: 40 percent on a 200-wide background gives a bar 80 wide.
            progressBar.width = (float)System.Math.Round(lesson.completePercent / 100.0f * progressBg.width);

            //最新挑战背景,100%完成状态，请求查看作品接口
            checkLoader.visible = false;
            RequestHomework(lesson.unitId, lesson.classId, 2, mCurrentSubjectId, hasHomework => {
                checkLoader.visible = lesson.completePercent == 100 && hasHomework
                    && !(mIsFilterPythonSoft && lesson.subjectId == 19 && lesson.unit.unitContentType != "HARDWARE_PROJECT");
            });
            checkLoader.onClick.Set(() => {
                if (!mIsOpeningHomework) {
                    mIsOpeningHomework = true;
                    mAppProxy.ShowExtensionHomework(lesson.unitId, lesson.classId, 2, mCurrentSubjectId, ToUnitItemMoton(lesson), () => {
                        mIsOpeningHomework = false;
                    });
                    Dictionary<string, object> data = mAppProxy.BuildCommonTrackProperties();
                    data["subjectId"] = mCurrentSubjectId;
                    data["extraLessonCategoryId"] = lesson.categoryId;
                    data["unitId"] = lesson.unitId;
                    SensorsDataAPI.Track("u3d_creativespace_checkHomework_click", data);
                }
            });
            // The click area is invisible but still receives clicks.
            bg.alpha = 0;
            bg.onClick.Set(() => {
                OnClickItem(lesson);
            });
            doneIcon.visible = lesson.completePercent == 100;
            // Shown only for a "new" card with zero progress that is not done.
            newIcon.visible = lesson.cardStatus.ToLower() == "new" && !doneIcon.visible && lesson.completePercent == 0;
            title.text = lesson.unit.name;
            percent.text = string.Format("{0}%", lesson.completePercent);
            percent.visible = false;
            // Controller page 0 is the locked state and page 1 the unlocked state.
            lockController.selectedIndex = IsLocked(lesson.cardStatus) ? 0 : 1;
            // Example: level 2, sequence 3 and a 30-minute delay give "完成Level2-3，30分钟解锁"; a zero
            // delay leaves out the minutes part.
            var delay = lesson.unlockDelayMinutes == 0 ? "" : string.Format("，{0}分钟", lesson.unlockDelayMinutes);
            var lockString = string.Format("完成Level{0}-{1}{2}解锁", lesson.unlockCourseLevel, lesson.unlockUnitSequence, delay);
            lockTitle.text = "解锁条件";

            // When the filter is on, a subject-19 lesson that is not a hardware project is shown
            // as locked with an explanation. Its click is removed, and the done, new and homework
            // markers are hidden.
            if (mIsFilterPythonSoft && lesson.subjectId == 19 && lesson.unit.unitContentType != "HARDWARE_PROJECT") {
                checkLoader.visible = false;
                bg.onClick.Clear();
                lockController.selectedIndex = 0;
                lockString = "该项目需要在软件编程端体验";
                doneIcon.visible = newIcon.visible = false;
                lockTitle.text = "项目说明";
            }
            lockTxt.text = lockString;
            // The row's data points at the lesson it now shows.
            item.data = lesson;
        }

        /// <summary>
        /// The result is read from the shared api's errorCode and requestedData after the await,
        /// not from the call's return value. hasHomework is true only when errorCode is 0 and
        /// data.homeworkItems is non-empty.
        /// </summary>
        private async void RequestHomework(int unitId, int classId, int categoryId, int subjectId, System.Action<bool> onRequestDone) {
            //从服务器获取无内容的作品
            var api = WebAPI.Instance;
            await api.MortonListHomewrok(mAppProxy.UserId, subjectId, unitId, classId, 0, 0, categoryId, -1, 100);
            var hasHomework = false;
            if (api.errorCode == 0) {
                if (ContainsData(api.requestedData, "data") && ContainsData(api.requestedData["data"], "homeworkItems") && api.requestedData["data"]["homeworkItems"].Count > 0) {
                    hasHomework = true;
                }
            }
            onRequestDone(hasHomework);
        }

        /// <summary>
        /// True only when the key exists and its value is non-null.
        /// </summary>
        private bool ContainsData(JsonData json, string key) {
            if (json.ContainsKey(key) && json[key] != null) {
                return true;
            }
            return false;
        }
    }
}

/*
 * Drives the extension-lesson screen. When the view registers, it restores the last subject and
 * category index from saved preferences and starts three independent requests: categories,
 * per-subject remind markers and a pending question check. Categories for all subjects go into
 * mAllCategories. The selected subject narrows them into currentCategoryList, which backs the
 * radio list, and the chosen category's lessons are fetched into extendedLesson, sorted, and drawn
 * by OnRenderClassItem. Every lesson fetch takes a new mLessonRequestVersion so only the newest
 * response fills the list. LessonData and UnitData parse each lesson card, and clicking an
 * unlocked card sends CMD_ENTER_MORTON_UNIT with a UnitItemMoton built from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using SensorsAnalytics;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Binds this mediator to the ExtensionClass.Main view on the base layer; ToUnitItemMoton
    /// stores the same view name as fromViewName.
    /// </summary>
    [View("ExtensionClass.Main",ViewLayer.Base)]
    public class ExtensionClassMediator : VeryMediator
    {
        /// <summary>
        /// Preference key for the last chosen subject; SavePlayerPref writes it and OnRegister
        /// reads it back.
        /// </summary>
        private const string CURRENT_SUBJECT_ID_KEY = "CURRENT_EXTENSION_SUBJECT_ID";
        /// <summary>
        /// Preference key for the last chosen category index within that subject, saved and
        /// restored alongside the subject key.
        /// </summary>
        private const string CURRENT_RADIO_INDEX_KEY = "CURRENT_EXTENSION_RADIO_INDEX";
        /// <summary>
        /// The only notification this mediator handles; HandleNotification switches on it.
        /// </summary>
        private static readonly string[] notificationInterests = new[] { "EVENT_QUESTION_SHOW" };

        private GList mListRadio;
        private GList mListClassItem;
        private GComboBox mCombox;
        /// <summary>
        /// The radio item currently drawn enlarged; OnClickRadio shrinks it before enlarging the
        /// newly touched one, and OnRemove clears it.
        /// </summary>
        private GComponent mCurrenRadioItem;
        private GGroup mEmptyGroup;
        private GLoader mBack;
        /// <summary>
        /// Categories of every requested subject, rebuilt on each GetClassDataAsync call; the combo
        /// and radio lists are both derived from it.
        /// </summary>
        private List<CategoryData> mAllCategories;
        /// <summary>
        /// Labels, values and ids are appended together in OnCreate in mSubjectDic's enumeration
        /// order, so index i refers to the same subject in all three lists.
        /// </summary>
        private List<string> mComboxItems;
        private List<string> mComboxValues;
        private List<int> mSubjectIds;
        /// <summary>
        /// Subject id to display label; these entries decide which subject ids are sent to the
        /// server and offered in the combo box.
        /// </summary>
        private Dictionary<int, string> mSubjectDic;
        /// <summary>
        /// Subject id to remind type, filled by GetRemiderAsync; a subject without an entry shows
        /// no dot in the dropdown.
        /// </summary>
        private Dictionary<int,string> mSubjectRemindDic;
        /// <summary>
        /// Lessons of the selected category after SortLessons; OnRenderClassItem indexes it
        /// directly, so both fetch paths set mListClassItem.numItems to its length right after
        /// assigning it.
        /// </summary>
        private LessonData[] extendedLesson;

        protected AppProxy mAppProxy;
        /// <summary>
        /// Zero until the first radio item is rendered, at which point OnRenderRadio records that
        /// item's size as the unhighlighted size.
        /// </summary>
        private Vector2 mRadioNormalSize;
        /// <summary>
        /// Index into currentCategoryList of the selected category; GetClassDataAsync falls back to
        /// GetDefaultRadioIndex when it is -1 or past the end of the radio list.
        /// </summary>
        private int mCurrentRadioIndex;
        /// <summary>
        /// -1 means no subject yet; otherwise refreshed from the combo value in
        /// RefreshCategoryPage.
        /// </summary>
        private int mCurrentSubjectId;
        /// <summary>
        /// Set while a homework window is opening and cleared by ShowExtensionHomework's callback,
        /// so repeated taps on the check button open at most one.
        /// </summary>
        private bool mIsOpeningHomework;
        /// <summary>
        /// Result of IsFilterSoftPython. When true, subject 19 lessons whose unit content type is
        /// not HARDWARE_PROJECT are drawn locked with an explanation and cannot be entered.
        /// </summary>
        private bool mIsFilterPythonSoft;

        public ExtensionClassMediator()
        {
            mComboxItems = new List<string>();
            mSubjectIds = new List<int>();
            // Fixed subject table; the controls it feeds are fetched later in OnCreate, after the
            // view exists.
            mSubjectDic = new Dictionary<int, string>
            {
                {17,"图形化编程"},
                {19,"Python人工智能"},
                {11,"硬件编程"},
                {21,"C++"}
            };
            mSubjectRemindDic = new Dictionary<int, string>();
            // Zero marks the normal radio size as not yet captured; OnRenderRadio tests x == 0.
            mRadioNormalSize = Vector2.zero;
            mCurrentRadioIndex = 0;
            this.mIsFilterPythonSoft = false;
        }

        public override string MediatorName { get => "ExtensionClassMediator"; }

        // 关联的view被加载的时候被调用
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            GLoader bgLoader = this.ViewComponent.GetChild("bgLoader").asLoader;
            // Low-memory devices load a smaller background texture.
            if(DeviceInfo.LowMemoryDevice)
                bgLoader.url = "texture/background/8_low.png";
            else
                bgLoader.url = "texture/background/8.png";
            this.mListClassItem = this.ViewComponent.GetChild("list_item").asList;
            this.mListRadio = this.ViewComponent.GetChild("list_radio").asList;
            this.mCombox = this.ViewComponent.GetChild("combox").asComboBox;
            this.mEmptyGroup = this.ViewComponent.GetChild("empty_group").asGroup;
            this.mBack = this.ViewComponent.GetChild("back").asLoader;

            //初始化控件
            this.mCombox.visible = false;
            // FairyGUI's Set replaces any earlier handler instead of adding one, so each event
            // keeps a single callback.
            this.mCombox.onChanged.Set(this.OnClickCombox);
            this.mListClassItem.itemRenderer = this.OnRenderClassItem;
            this.mListRadio.itemRenderer = this.OnRenderRadio;
            this.mListRadio.onClickItem.Set(this.OnClickRadio);
            this.mBack.onClick.Set(this.OnClickBack);

            // Builds the combo entries from mSubjectDic. mSubjectIds is also the subject list sent
            // with the category and remind requests.
            mComboxValues = new List<string>();
            foreach (var item in mSubjectDic)
            {
                mSubjectIds.Add(item.Key);
                mComboxItems.Add(item.Value);
                mComboxValues.Add(item.Key.ToString());
            }
            this.mCombox.items = mComboxItems.ToArray();
            this.mCombox.values = mComboxValues.ToArray();
            this.mCombox.visibleItemCount = 9;
            // Runs each time the dropdown appears. It tracks the click, shows the confirm mark on
            // the row matching the combo's selected index, and shows a dot when the remind type
            // for mSubjectIds[i] equals "dot" ignoring case. mAppProxy is assigned at the end of
            // OnCreate, but this lambda only reads it later, when the dropdown is shown.
            this.mCombox.dropdown.onAddedToStage.Add((context) =>
            {
                SensorsDataAPI.Track("u3d_extraLesson_selectBox_click",
                    mAppProxy.BuildCommonTrackProperties(false));

                GList list = this.mCombox.dropdown.GetChild("list") as GList;
                for (int i = 0; i < list.numChildren; i++)
                {
                    GComponent item = list.GetChildAt(i).asCom;
                    item.GetChild("confirm").visible = i == this.mCombox.selectedIndex;
                    int subjectId = mSubjectIds[i];
                    string remindType = mSubjectRemindDic.ContainsKey(subjectId) ? mSubjectRemindDic[subjectId] : "";
                    item.GetChild("dot").visible = remindType.ToLower() == "dot";
                }
            });
            //界面状态初始化
            this.mCurrentRadioIndex = 0;
            // No subject chosen; OnRegister may replace this from saved preferences.
            this.mCurrentSubjectId = -1;
            this.mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
        }

        // 当注册 View 的时候被调用,一般被 MediatorManager 调用
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            // Marks the app as being on the extensions view; HandlePopupShow restores this status
            // after the download popup closes.
            this.mAppProxy.Status = AppStatus.ExtensionsView;

            //事件监听
            UIPopup.OnPopupShow += HandlePopupShow;

            // Restores the subject and category chosen last time, if they were saved.
            if (UtilityHelper.HasKey(CURRENT_SUBJECT_ID_KEY))
            {
                mCurrentSubjectId = UtilityHelper.GetInt(CURRENT_SUBJECT_ID_KEY);
            }

            if (UtilityHelper.HasKey(CURRENT_RADIO_INDEX_KEY))
            {
                mCurrentRadioIndex = UtilityHelper.GetInt(CURRENT_RADIO_INDEX_KEY);
            }

            // The combo value is set before any data arrives, so RefreshCombox can keep this
            // subject selected if it still has categories.
            mCombox.value = mCurrentSubjectId.ToString();
            // These three async void calls are started without awaiting, so they may finish in any
            // order. Only GetClassDataAsync fills the combo, radio and lesson lists.
            GetClassDataAsync();
            GetRemiderAsync();
            CheckIsHasQuestion();
        }

        /// <summary>
        /// 注销 View 的时候被调用
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            // 清理列表数据
            UIPopup.OnPopupShow -= HandlePopupShow;
            // Empties both lists and resets the combo so a later registration starts from a blank
            // view.
            this.mListRadio.numItems = 0;
            this.mListClassItem.numItems = 0;
            this.mCombox.selectedIndex = 0;
            this.mCurrenRadioItem = null;
            // Cleared because GetRemiderAsync uses Dictionary.Add, which throws on a subject id
            // that is already present.
            mSubjectRemindDic.Clear();
        }

        #region 业务事件

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }


        /// <summary>
        /// Handles the question event by opening the question popup with the notification body, a
        /// JsonData, as its argument.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", this.MediatorName);

            switch (notification.Name)
            {
                case "EVENT_QUESTION_SHOW":
                    {
                        JsonData data = notification.Body as JsonData;
                        this.Facade.ShowWindowAsync("PopupQuestion.Main", new object[] { data }, true);
                        break;
                    }
            }
        }
        #endregion

        /// <summary>
        /// Fetches remind markers for every subject in mSubjectIds. Each element of the response's
        /// "data" array supplies a subjectId and a remindType. If "data" is absent, nothing is
        /// stored.
        /// </summary>
        private async void GetRemiderAsync()
        {
            string content = await WebAPI.Instance.GetExtensionRemind(mAppProxy.UserId, mSubjectIds.ToArray());
            JsonData data = null;
            JsonData json = JsonMapper.ToObject(content);
            if (json.ContainsKey("data"))
            {
                data = JsonMapper.ToObject(content)["data"];
            }

            if (data != null)
            {
                foreach (JsonData subjectData in data)
                {
                    int subjectId = (int)subjectData["subjectId"];
                    string remindType = (string)subjectData["remindType"];
                    // Add throws if the response repeats a subject id or if entries from an
                    // earlier call were not cleared.
                    mSubjectRemindDic.Add(subjectId, remindType);
                }
            }
        }

        /// <summary>
        /// Reports that the user entered a lesson; the response is awaited but not read, and
        /// callers do not wait for it.
        /// </summary>
        private async void OnAttendClassAsync(int categoryId, int extendedLessonId)
        {
            var content = await WebAPI.Instance.OnAttendClass(mAppProxy.UserId, categoryId, extendedLessonId);
        }


        /// <summary>
        /// Loads categories and then drives the first lesson load. The filter flag is awaited first
        /// so that rendering, which reads it, sees the final value.
        /// </summary>
        private async void GetClassDataAsync()
        {
            this.mIsFilterPythonSoft = await this.mAppProxy.IsFilterSoftPython();
            string content = await WebAPI.Instance.GetExtendedClassCategories(mAppProxy.UserId, mSubjectIds.ToArray());
            JsonData data = null;
            JsonData json = JsonMapper.ToObject(content);
            if (json.ContainsKey("data"))
            {
                data = JsonMapper.ToObject(content)["data"];
            }

            // A new list is created even when the response lacks "data", so the filters below see
            // an empty list rather than null.
            mAllCategories = new List<CategoryData>();
            if (data != null)
            {
                foreach (JsonData cousreData in data)
                {
                    var category = new CategoryData();
                    category.Parse(cousreData);
                    mAllCategories.Add(category);
                }
            }

            // Order matters: RefreshCombox may narrow the combo to subjects that have categories,
            // RefreshCategoryPage then reads the combo value, and only after that is the radio
            // count known for the index check.
            RefreshCombox();
            RefreshCategoryPage();
            // A saved index inside the radio list selects that category directly. For example,
            // saved index 3 with only two categories falls through to GetDefaultRadioIndex.
            if(mCurrentRadioIndex !=-1 && mCurrentRadioIndex < mListRadio.numItems)
            {
                mListRadio.selectedIndex = mCurrentRadioIndex;
                RefreshItemPage();
            }else
            {
                GetDefaultRadioIndex();
            }

        }

        /// <summary>
        /// Keeps only subjects that have at least one category, preserving the original order. For
        /// example, if categories exist only for subjects 19 and 21, the combo lists just those
        /// two.
        /// </summary>
        private void RefreshCombox()
        {
            var hasCategoryValues = new List<string>();
            var hasCategoryItems = new List<string>();
            for (int i = 0; i < this.mComboxValues.Count; i++)
            {
                int subjectId = int.Parse(this.mComboxValues[i]);

                foreach (var item in this.mAllCategories)
                {
                    if (item.subjectId == subjectId)
                    {
                        hasCategoryValues.Add(this.mComboxValues[i]);
                        hasCategoryItems.Add(this.mComboxItems[i]);
                        break;
                    }
                }
            }
            // Hidden when no subject has categories; the fallback below still leaves one entry so
            // the combo value always parses as an int.
            this.mCombox.visible = hasCategoryItems.Count > 0;
            //保底
            if(hasCategoryItems.Count == 0)
            {
                // Takes the first entry of the combo's current list as the fallback.
                hasCategoryItems.Add(mCombox.items[0]);
                hasCategoryValues.Add(mCombox.values[0]);
            }
            // The selection is read before the items are replaced and restored only if that
            // subject survived the filtering; otherwise the combo keeps whatever value it holds
            // after the new items are assigned.
            string selectedValue = this.mCombox.value;
            this.mCombox.items = hasCategoryItems.ToArray();
            this.mCombox.values = hasCategoryValues.ToArray();
            if (hasCategoryValues.Contains(selectedValue))
            {
                this.mCombox.value = selectedValue;
            }

            
        }

        /// <summary>
        /// Categories of the current subject; radio item i shows currentCategoryList[i].
        /// </summary>
        private List<CategoryData> currentCategoryList;
        /// <summary>
        /// Each lesson fetch increments this and captures the new value. After awaiting, a fetch
        /// returns early if the value moved on. For example, RefreshItemPage takes 4, the user
        /// switches subject and GetDefaultRadioIndex takes 5, so the version-4 response is dropped.
        /// </summary>
        private int mLessonRequestVersion;
        /// <summary>
        /// Filters mAllCategories by the subject parsed from the combo value. Setting numItems
        /// makes FairyGUI render each radio item through OnRenderRadio.
        /// </summary>
        private void RefreshCategoryPage()
        {
            mCurrentSubjectId = int.Parse(this.mCombox.value);
            currentCategoryList = new List<CategoryData>();
            foreach (var item in this.mAllCategories)
            {
                if (item.subjectId == mCurrentSubjectId)
                {
                    currentCategoryList.Add(item);
                }
            }
            this.mEmptyGroup.visible = currentCategoryList.Count == 0;
            this.mListRadio.numItems = currentCategoryList.Count;
        }

        /// <summary>
        /// Fetches each category's lessons in order and stops at the first category holding a
        /// lesson that is not locked, then selects that category and shows its lessons. For
        /// example, if category 0 is all locked and category 1 has an unlocked lesson, it makes two
        /// requests and selects index 1. If every lesson is locked, the loop visits every category
        /// and extendedLesson ends up holding the last fetched lessons.
        /// </summary>
        private async void GetDefaultRadioIndex()
        {
            int requestVersion = ++mLessonRequestVersion;
            if (currentCategoryList.Count > 0)
            {
                int defaultRadioIndex = 0;
                bool foundUnlock = false;
                for (int index = 0; index < currentCategoryList.Count; index++)
                {
                    string content = await WebAPI.Instance.GetExtendedLessons(mAppProxy.UserId, currentCategoryList[index].id);
                    // Checked after every await, so a newer fetch started during the walk stops
                    // this one before it writes anything.
                    if (requestVersion != mLessonRequestVersion)
                    {
                        return;
                    }
                    JsonData lessonJsonData = JsonMapper.ToObject(content)["data"];
                    extendedLesson = new LessonData[lessonJsonData.Count];
                    for (int i = 0; i < lessonJsonData.Count; i++)
                    {
                        LessonData lesson = new LessonData();
                        lesson.Parse(lessonJsonData[i]);
                        extendedLesson[i] = lesson;
                        // Set for each lesson of the category being examined, so the chosen index
                        // is the last category visited that had lessons.
                        defaultRadioIndex =index;
                        if (!IsLocked(lesson.cardStatus))
                        {
                            foundUnlock = true;
                        }
                    }
                    if(foundUnlock)
                    {
                        break;
                    }
                }

                // Sorted only once, for the category the walk stopped on.
                extendedLesson = SortLessons(extendedLesson);


                // Selects the category the walk stopped on and records it as the current radio
                // index.
                this.mListRadio.selectedIndex = defaultRadioIndex;
                mCurrentRadioIndex = defaultRadioIndex;
                this.mListClassItem.numItems = extendedLesson == null ? 0 : extendedLesson.Length;
            }
            else
            {
                 this.mListClassItem.numItems = 0;
            }
        }

        /// <summary>
        /// Fetches and shows the lessons of the radio item currently selected; an empty category
        /// list or an out-of-range index empties the lesson list instead.
        /// </summary>
        private async void RefreshItemPage()
        {
            int requestVersion = ++mLessonRequestVersion;
            if (currentCategoryList.Count > 0 && mListRadio.selectedIndex < currentCategoryList.Count )
            {
                string content = await WebAPI.Instance.GetExtendedLessons(mAppProxy.UserId, currentCategoryList[this.mListRadio.selectedIndex].id);
                if (requestVersion != mLessonRequestVersion)
                {
                    return;
                }
                JsonData lessonJsonData = JsonMapper.ToObject(content)["data"];
                extendedLesson = new LessonData[lessonJsonData.Count];
                for (int i = 0; i < lessonJsonData.Count; i++)
                {
                    LessonData lesson = new LessonData();
                    lesson.Parse(lessonJsonData[i]);
                    extendedLesson[i] = lesson;
                }

                extendedLesson = SortLessons(extendedLesson);
                this.mListClassItem.numItems = extendedLesson == null ? 0 : extendedLesson.Length;
            }
            else
            {
                this.mListClassItem.numItems = 0;
            }
            
        }

        /// <summary>
        /// Splits the lessons into three buckets and keeps the incoming order within each. First
        /// come lessons that are not locked and under 100 percent, then locked lessons whatever
        /// their progress, then the remaining finished ones. For example, [done A, locked B,
        /// unlocked 40% C] becomes [C, B, A].
        /// </summary>
        private LessonData[] SortLessons(LessonData[] lessons)
        {
            List<LessonData> unlocked = new List<LessonData>();
            List<LessonData> locked = new List<LessonData>();
            List<LessonData> done = new List<LessonData>();
            foreach (var item in lessons)
            {
                if (item.completePercent < 100 && !IsLocked(item.cardStatus))
                {
                    unlocked.Add(item);
                }
                else if (IsLocked(item.cardStatus))
                {
                    locked.Add(item);
                }
                else
                {
                    done.Add(item);
                }
            }

            unlocked.AddRange(locked);
            unlocked.AddRange(done);
            return unlocked.ToArray();
        }

        /// <summary>
        /// Case-insensitive, so the LOCKED constant and "locked" both match; an empty status, which
        /// Parse uses when the field is missing, counts as unlocked.
        /// </summary>
        private bool IsLocked(string cardStatus)
        {
            return cardStatus.ToLower() == "locked";
        }
        
        /// <summary>
        /// Builds the launch descriptor for a lesson. The subject comes from the combo rather than
        /// from the lesson, and categoryId is fixed at 2, the same value passed to RequestHomework
        /// and ShowExtensionHomework.
        /// </summary>
        private UnitItemMoton ToUnitItemMoton(LessonData data)
        {
             int subjectId = int.Parse(this.mCombox.value);
            UnitItemMoton itemMoton = new UnitItemMoton();
            itemMoton.subjectId = subjectId;
            itemMoton.unitId = data.unitId;
            itemMoton.classId = data.classId;
            itemMoton.avatar = data.unit.avatar;
            itemMoton.description = data.unit.description;
            itemMoton.locked = IsLocked(data.cardStatus);
            itemMoton.name = data.unit.name;
            itemMoton.completePercent = data.completePercent;
            itemMoton.completeChapter = data.completeChapter;
            itemMoton.categoryId = 2;
            itemMoton.templateId = 0;
            itemMoton.levelId = 0;
            itemMoton.extendedLessonId = data.id;
            itemMoton.sequence = 0;
            itemMoton.courseLevel = 0;
            itemMoton.extendedLessonCategoryId = data.categoryId;
            itemMoton.fromViewName = "ExtensionClass.Main";
            itemMoton.finishFlag = data.finishTime > 0;
            itemMoton.unitContentType = data.unit.unitContentType;
            itemMoton.totalChapter = data.unit.totalChapter;
            itemMoton.learningReportType = data.learningReportType;
            return itemMoton;
        }
        /// <summary>
        /// Persists the current subject and category index under the two preference keys restored
        /// in OnRegister.
        /// </summary>
        private void SavePlayerPref()
        {
            UtilityHelper.SetInt(CURRENT_SUBJECT_ID_KEY, mCurrentSubjectId);
            UtilityHelper.SetInt(CURRENT_RADIO_INDEX_KEY, mCurrentRadioIndex);
        }

        private void  OnClickBack(EventContext context)
        {
            Facade.NavigateView("Main.Main");
        }

        /// <summary>
        /// Empties the radio list before recomputing categories so old items are not shown, then
        /// picks a default category asynchronously. SavePlayerPref runs right after that pick is
        /// started, before it completes.
        /// </summary>
        private void OnClickCombox(EventContext context)
        {
            this.mListRadio.numItems = 0;
            RefreshCategoryPage();
            GetDefaultRadioIndex();
            SavePlayerPref();

            Dictionary<string, object> properties = mAppProxy.BuildCommonTrackProperties(false);
            properties["subjectId"] = mCurrentSubjectId;
            SensorsDataAPI.Track("u3d_extraLesson_selectSubject_click", properties);
        }

        /// <summary>
        /// Tracks the click, moves the enlarged highlight from the previous radio item to the
        /// touched one, and loads that category's lessons. The tracking reads currentCategoryList
        /// at the new selectedIndex, so it runs after FairyGUI has updated the selection.
        /// </summary>
        private void OnClickRadio(EventContext context)
        {
            Dictionary<string, object> properties = mAppProxy.BuildCommonTrackProperties(false);
            properties["subjectId"] = mCurrentSubjectId;
            properties["extraLessonCategoryId"] = currentCategoryList[mListRadio.selectedIndex].id;
            SensorsDataAPI.Track("u3d_extraLesson_categoryCard_click", properties);

            mCurrentRadioIndex = mListRadio.selectedIndex;
            if (mCurrenRadioItem != null)
            {
                HighlightRadioButton(mCurrenRadioItem, false);
            }
            mCurrenRadioItem = this.mListRadio.touchItem.asCom;
            HighlightRadioButton(mCurrenRadioItem, true);
            RefreshItemPage();
            SavePlayerPref();
        }

        /// <summary>
        /// An unlocked lesson shows a modal wait, reports the attendance without waiting, and asks
        /// for the unit to be entered; a locked lesson only shows a hint. The click is tracked in
        /// both cases.
        /// </summary>
        private void OnClickItem(LessonData data)
        {
            HotLog.LogTrack(MediatorName, "OnClickItem", data.ToString());
            if (!IsLocked(data.cardStatus))
            {
                UIModule.ShowModalWait();
                UnitItemMoton itemMoton = ToUnitItemMoton(data);
                OnAttendClassAsync(itemMoton.categoryId, data.id);
                Log.Debug("拓展资料 -- 准备进入课程");
                this.SendNotification("CMD_ENTER_MORTON_UNIT", itemMoton);
            }
            else
            {
                //当前拓展课项目未解锁提示
                Facade.ShowHint(I18NEx.Str("当前项目还没有解锁"));
            }


            Dictionary<string, object> properties = mAppProxy.BuildCommonTrackProperties(false);
            properties["subjectId"] = mCurrentSubjectId;
            properties["extraLessonCategoryId"] = data.categoryId;
            properties["unitId"] = data.unitId;
            properties["cardStatus"] = data.cardStatus;
            SensorsDataAPI.Track("u3d_extraLesson_unitCard_click", properties);
        }

        /// <summary>
        /// Binds one lesson card to extendedLesson[index]; FairyGUI reuses item objects, so every
        /// visual state and handler is set on each render.
        /// </summary>
        private void OnRenderClassItem(int index, GObject item)
        {
            //class item
            LessonData[] data = extendedLesson;
            LessonData lessonData = data[index];
            GLoader bgClickLoader = item.asCom.GetChild("bg_click").asLoader;
            GLoader imageLoader = item.asCom.GetChild("mask_icon").asCom.GetChild("icon").asLoader;
            GImage progressBar = item.asCom.GetChild("progress_bar").asImage;
            GImage progressBg = item.asCom.GetChild("progress_bg").asImage;
            GLoader checkLoader = item.asCom.GetChild("btn_check").asLoader;
            
            GImage doneImage = item.asCom.GetChild("done").asImage;
            GImage newImage = item.asCom.GetChild("new").asImage;
            GGroup lockDescGroup = item.asCom.GetChild("lock_desc_group").asGroup;
            GTextField title = item.asCom.GetChild("title").asTextField;
            GTextField percText = item.asCom.GetChild("perc").asTextField;
            Controller btnCtr = item.asCom.GetController("lock_ctrl");
            GTextField lockDescText = item.asCom.GetChild("lock_txt").asTextField;
            GTextField lockTitle = item.asCom.GetChild("lock_title").asTextField;

            if (!string.IsNullOrEmpty(lessonData.unit.avatar))
            {
                imageLoader.url = WebAPI.AddHttpPrefix(lessonData.unit.avatar);
            }
            else
            {
                imageLoader.url = "ui://Main/default_item";
            }

            // Scales the progress fill to the background width. For example, 40 percent on a
            // 200-pixel background gives 80 pixels.
            progressBar.width = Mathf.RoundToInt(lessonData.completePercent / 100f * progressBg.width);
            // Hidden until the homework request answers. The callback shows the check button only
            // for a 100 percent lesson that has homework and is not one of the filtered subject 19
            // lessons.
            checkLoader.visible = false;
            this.RequestHomework(lessonData.unitId, lessonData.classId, 2, mCurrentSubjectId, (bool hasHomework) => {
                checkLoader.visible = lessonData.completePercent == 100 & hasHomework
                    && !(this.mIsFilterPythonSoft && lessonData.subjectId == 19 && lessonData.unit.unitContentType != "HARDWARE_PROJECT");
            });
            // Set replaces the previous handler, so a reused card does not keep opening an earlier
            // lesson's homework.
            checkLoader.onClick.Set(() =>
            {
                if (mIsOpeningHomework)
                {
                    return;
                }

                mIsOpeningHomework = true;
                this.mAppProxy.ShowExtensionHomework(lessonData.unitId, lessonData.classId, 2, mCurrentSubjectId, this.ToUnitItemMoton(lessonData), () => {
                    mIsOpeningHomework = false;
                }, -1);

                Dictionary<string, object> properties = mAppProxy.BuildCommonTrackProperties(false);
                properties["subjectId"] = mCurrentSubjectId;
                properties["extraLessonCategoryId"] = lessonData.categoryId;
                properties["unitId"] = lessonData.unitId;
                SensorsDataAPI.Track("u3d_extraLesson_checkHomework_click", properties);
            });

            // Transparent hit area that covers the card and routes taps to OnClickItem.
            bgClickLoader.alpha = 0;
            bgClickLoader.onClick.Set(() => {
                OnClickItem(lessonData);
            });//锁定显示不同状态

            doneImage.visible = lessonData.completePercent == 100;
            // The new badge needs status "new" ignoring case, no done mark and zero progress.
            newImage.visible = lessonData.cardStatus.ToLower() == "new" && !doneImage.visible && lessonData.completePercent == 0;
            title.text = lessonData.unit.name;
            percText.text = $"{lessonData.completePercent}%";
            // Controller page 0 draws the locked state and page 1 the unlocked state.
            btnCtr.selectedIndex = IsLocked(lessonData.cardStatus) ? 0 : 1;


            // The delay text is added only when the delay is nonzero. For example, level 2,
            // sequence 5 and 30 minutes give 完成Level2-5，30分钟解锁.
            string delayText = lessonData.unlockDelayMinutes == 0 ? "" : $"，{lessonData.unlockDelayMinutes}分钟";
            string lockDescText2 = $"完成Level{lessonData.unlockCourseLevel}-{lessonData.unlockUnitSequence}{delayText}解锁";
            lockTitle.text = "解锁条件";

            // Filtered lessons: the card is forced to the locked look, its click handler is
            // removed, and the unlock text is replaced by a note, overriding the values set above.
            if (this.mIsFilterPythonSoft && lessonData.subjectId == 19 && lessonData.unit.unitContentType != "HARDWARE_PROJECT")
            {
                checkLoader.visible = false;
                bgClickLoader.onClick.Clear();
                btnCtr.selectedIndex = 0;
                lockDescText2 = $"该项目需要在软件编程端体验";
                doneImage.visible = newImage.visible = false;
                lockTitle.text = "项目说明";
            }

            lockDescText.text = lockDescText2;

            // Keeps the lesson on the list item so it can be read back from the GObject.
            item.data = lessonData;
        }

        /// <summary>
        /// Requests the homework list for a unit and reports true only when errorCode is 0,
        /// data.homeworkItems exists with at least one entry, and no entry has questionType
        /// SCRATCH3D. For example, items of types PYTHON and SCRATCH3D report false. The result is
        /// read from the shared WebAPI instance after the await, and onRequestDone is called on
        /// every path.
        /// </summary>
        private async void RequestHomework(int unitId, int classId, int categoryId, int subjectId, Action<bool> onRequestDone)
        {
            WebAPI api = WebAPI.Instance;
            await api.MortonListHomewrok(this.mAppProxy.UserId, subjectId, unitId, classId, 0, 0, categoryId, -1, 100);

            bool hasHomework = false;
            if (api.errorCode == 0)
            {
                if (this.ContainsData(api.requestedData, "data"))
                {
                    if(this.ContainsData(api.requestedData["data"], "homeworkItems")) {
                        if(api.requestedData["data"]["homeworkItems"].Count > 0) {
                        hasHomework = true;
                    }
                    }
                }                

                if (hasHomework) {
                    for (int index = 0; index < api.requestedData["data"]["homeworkItems"].Count; index++)
                    {
                        JsonData item = api.requestedData["data"]["homeworkItems"][index];
                        if (item.ReadString("questionType", "") == "SCRATCH3D")
                        {
                            hasHomework = false;
                            break;
                        }
                    }
                }
            }
            onRequestDone(hasHomework);
        }

        /// <summary>
        /// True only when the key exists and its value is non-null.
        /// </summary>
        private bool ContainsData(JsonData json, string key)
        {
            if(json.ContainsKey(key) && json[key] != null) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Draws one category tile from currentCategoryList. The first tile rendered sets the
        /// normal size used by HighlightRadioButton, and the tile at mCurrentRadioIndex is enlarged
        /// and remembered as the highlighted item.
        /// </summary>
        private void OnRenderRadio(int index, GObject item)
        {
            if (index >= currentCategoryList.Count)
                return;

            var data = currentCategoryList[index];
            GLoader bgLoader = item.asCom.GetChild("bg_loader").asLoader;
            GGraph dotFlag = item.asCom.GetChild("dot").asGraph;
            dotFlag.visible = data.remindType.ToLower() == "dot";
            if (!string.IsNullOrEmpty(data.imageUrl))
            {
                bgLoader.url = WebAPI.AddHttpPrefix(data.imageUrl);
            }
            else
            {
                bgLoader.url = "ui://Main/item_bg";
            }
            if (this.mRadioNormalSize.x == 0)
            {
                this.mRadioNormalSize = item.asCom.size;
            }
            if (index == mCurrentRadioIndex)
            {
                HighlightRadioButton(item.asCom, true);
                mCurrenRadioItem = item.asCom;
            }
        }

        /// <summary>
        /// Highlighted tiles are 7 percent larger in both directions. For example, 200x100 becomes
        /// 214x107, and unhighlighting restores the captured size.
        /// </summary>
        private void HighlightRadioButton(GComponent item, bool highLight)
        {
            Vector2 size = highLight ? this.mRadioNormalSize * 1.07f : this.mRadioNormalSize;
            item.asCom.SetSize(size.x, size.y);
        }


        //---------- 强制提醒弹窗逻辑 -----------

        private async void CheckIsHasQuestion()
        {
            // Runs only right after returning from a classroom. The EnteredClassroom flag is
            // cleared so the check happens once, and a question request for "unitFinish" is sent
            // only when the last learning unit exists and is marked finished.
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            if (!courseProxy.EnteredClassroom)
            {
                return;
            }

            courseProxy.EnteredClassroom = false;
            // 结算 + 获取当前单元信息
            var curUnit = mAppProxy.GetLearningUnit();
            if (curUnit == null || !curUnit.finishFlag)
            {
                return;
            }

            await mAppProxy.RequestQuestionData(mAppProxy.UserId,  "unitFinish", curUnit.unitId,
                curUnit.subjectId, curUnit.templateId, curUnit.classId, curUnit.courseLevel, curUnit.sequence, 0,
                curUnit.categoryId);
        }

        /// <summary>
        /// When the download popup hides, waits one update and then sets the app status back to the
        /// extensions view.
        /// </summary>
        private async void HandlePopupShow(UIPopup popup, bool show)
        {
            if (popup.ViewName == "PopupDownload.Main")
            {
                if (!show)
                {
                    await new WaitForUpdate().AsTask();
                    this.mAppProxy.Status = AppStatus.ExtensionsView;
                }
            }
        }
    }

    /// <summary>
    /// One extension lesson card parsed from server JSON. The mediator sorts, renders and launches
    /// lessons from these objects.
    /// </summary>
    public class LessonData
    {
        public string cardStatus;       //UNLOCKED, LOCKED, NEW
        // Values of cardStatus.
        public const string STATUS_LOCKED = "LOCKED";
        /// <summary>
        /// The mediator compares statuses case-insensitively against lowercase text, while these
        /// constants are uppercase.
        /// </summary>
        public const string STATUS_NEW = "NEW";
        public const string STATUS_LEARNING = "LEARNING";
        public const string STATUS_DONE = "DONE";
        public int categoryId;          //分类id
        public int id;
        public int classId;
        public long finishTime;
        public int completePercent;
        public int completeChapter;
        public UnitData unit;
        public int unitId;
        public int unlockCourseLevel;
        public int unlockDelayMinutes;
        public int unlockUnitSequence;
        public int subjectId;

        public int relatedCourseLevel;
        public int relatedUnitSequence;
        public int relatedTemplateId;
        public int learningReportType;

        /// <summary>
        /// The raw JSON given to Parse, kept so ToJson can return it.
        /// </summary>
        private JsonData jsondata;
        /// <summary>
        /// Fields missing from the JSON default to 0 or an empty string. unit is filled only when a
        /// "unit" value is present; otherwise it keeps the struct's default, whose strings are
        /// null.
        /// </summary>
        public void Parse(JsonData data)
        {
            jsondata = data;
            cardStatus = data.ReadString("cardStatus", "");
            id = data.ReadInt("id", 0);
            classId = data.ReadInt("classId", 0);
            categoryId = data.ReadInt("categoryId", 0);
            finishTime = data.ReadLong("finishTime", 0);
            completePercent = data.ReadInt("completePercent", 0);
            completeChapter = data.ReadInt("completeChapter", 0);
            unitId = data.ReadInt("unitId", 0);
            unlockCourseLevel = data.ReadInt("unlockCourseLevel", 0);
            unlockDelayMinutes = data.ReadInt("unlockDelayMinutes", 0);
            unlockUnitSequence = data.ReadInt("unlockUnitSequence", 0);
            subjectId = data.ReadInt("subjectId", 0);
            relatedCourseLevel =data.ReadInt("relatedCourseLevel", 0);
            relatedUnitSequence =data.ReadInt("relatedUnitSequence", 0);
            // relatedTemplateId is read from the "templateId" field.
            relatedTemplateId = data.ReadInt("templateId", 0);
            learningReportType = data.ReadInt("learningReportType", 0);
            JsonData unitJsonData = data["unit"];
            if (unitJsonData != null)
            {
                unit = new UnitData();
                unit.Parse(unitJsonData);
            }
        }

        /// <summary>
        /// Returns null if Parse was never called.
        /// </summary>
        public string ToJson()
        {

            return jsondata?.ToJson();
        }

        public override string ToString()
        {
            // unit is a struct, so reading unit.name cannot throw; it prints empty when no unit
            // was parsed.
            return $"cardStatus:{cardStatus}, id:{id}, unitId:{unitId}, unitname:{unit.name}";
        }

        /// <summary>
        /// Mirrors the mediator's ToUnitItemMoton but takes subjectId from the lesson and leaves
        /// fromViewName unset.
        /// </summary>
        public UnitItemMoton ToUnitItemMoton()
        {
            UnitItemMoton itemMoton = new UnitItemMoton();
            itemMoton.subjectId = subjectId;
            itemMoton.unitId = unitId;
            itemMoton.classId = classId;
            itemMoton.avatar = unit.avatar;
            itemMoton.description = unit.description;
            itemMoton.locked = cardStatus.ToLower() == "locked";
            itemMoton.name = unit.name;
            itemMoton.completePercent = completePercent;
            itemMoton.completeChapter = completeChapter;
            itemMoton.categoryId = 2;
            itemMoton.templateId = 0;
            itemMoton.levelId = 0;
            itemMoton.extendedLessonId = id;
            itemMoton.sequence = 0;
            itemMoton.courseLevel = 0;
            itemMoton.extendedLessonCategoryId = categoryId;
            itemMoton.finishFlag = finishTime > 0;
            itemMoton.unitContentType = unit.unitContentType;
            itemMoton.totalChapter = unit.totalChapter;
            itemMoton.learningReportType = learningReportType;
            return itemMoton;
        }

        /// <summary>
        /// Carries only identifiers and the finish flag, without the display fields such as name,
        /// avatar or progress.
        /// </summary>
        public UnitItemMoton ToUnitItemMotonV2() {
            UnitItemMoton moton = new UnitItemMoton();
            moton.subjectId = this.subjectId;
            moton.unitId = this.unitId;
            moton.classId = this.classId;
            moton.extendedLessonId = this.id;
            moton.extendedLessonCategoryId = this.categoryId;
            moton.categoryId = 2;
            moton.templateId = 0;
            moton.levelId = 0;
            moton.sequence = 0;
            moton.courseLevel = 0;
            moton.finishFlag = this.finishTime > 0;
            return moton;
        }
    }

    /// <summary>
    /// Unit details nested in a lesson. As a struct, it is copied by value wherever it is assigned.
    /// </summary>
    public struct UnitData
    {
        public string avatar;//Url;
        public string description;
        public string unitContentType; //项目类型
        public int homeworkNum;
        public int id;
        public string knowledge;//知识
        public string lockedDesc;//未解锁的描述
        public string name;//标题
        public int unitType;
        public int totalChapter;

        /// <summary>
        /// Any missing field falls back to 0 or an empty string, so a parsed unit never holds null
        /// strings.
        /// </summary>
        public void Parse(JsonData data)
        {
            avatar = data.ReadString("avatar", "");
            description = data.ReadString("description", "");
            homeworkNum = data.ReadInt("homeworkNum", 0);
            id = data.ReadInt("id", 0);
            knowledge = data.ReadString("knowledge", "");
            lockedDesc = data.ReadString("lockedDesc", "");
            name = data.ReadString("name", "");
            unitContentType = data.ReadString("unitContentType", "");
            unitType = data.ReadInt("unitType", 0);
            totalChapter = data.ReadInt("totalChapter", 0);
        }
    }
}

/*
 * Shows a tab page that lists lesson cards for one subject, filtered by a category combo box.
 * OnCreate mounts an "ActivityClass" component under the tab at TAB_INDEX, sets up the combo box
 * and measures one pooled item to get the design card size. When a lesson-list notification
 * selects category type 3, OnShow clears state and queues a category request. When that request
 * succeeds, the combo box is filled and a lesson request is queued for the selected category. When
 * the lesson request succeeds, the virtual list's item count is set, and OnRenderClassItem draws
 * each card through the static RenderItem, which shares static tween and filter state with every
 * caller.
 */
using System.Collections.Generic;

using FairyGUI;

using UnityEngine;

using VeryFS.Framework.App;

using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    [View("HomepageView.Universal")]
    public class LessonActivityProjectMediator : VeryMediator
    {
        /// <summary>
        /// Index of the child in the page's "contentList" that this component is mounted into.
        /// </summary>
        private const int TAB_INDEX = 1;

        private GList mListClassItem;
        private GComboBox mCombox;
        private GComponent mComponent;

        private List<LessonLevelUnitData> mLessons;
        private List<CategoryData> currentCategoryList;

        private List<int> mSubjectIds;
        private Dictionary<int, string> mSubjectDic;
        protected AppProxy mAppProxy;
        private float updateInterval = 0;
        /// <summary>
        /// Static map from card component to unlock time, read by UpdateUnlockTime; OnShow clears
        /// it.
        /// </summary>
        private static Dictionary<GComponent, System.DateTime> mUpdateTimeDic = new Dictionary<GComponent, System.DateTime>();

        private int mCurrentSubjectId;
        private int mCurrentCategoryId;

        private LessonProxy lessonProxy;

        /// <summary>
        /// Set only by GetPythonFilter after its await completes; RenderItem reads whatever value
        /// it holds at render time.
        /// </summary>
        public static bool mIsFilterPythonSoft = false;//是否需要删除软件python课表


        //组件参数,以4列情况为基准,小于4时缩小
        private float mDesignItemWidth;
        /// <summary>
        /// Together with mDesignItemWidth and the gaps, copied once in OnCreate from a pooled item;
        /// every rendered card is sized as these values times mItemScale.
        /// </summary>
        private float mDesignItemHeight;
        private float mDesignItemGap;
        private float mDesignLineGap;
        /// <summary>
        /// Stays 1 until a viewport notification recomputes it for a fixed four-column layout.
        /// </summary>
        private float mItemScale;//所有Item的缩放值
        private float comboxItemTextHeight;

        /// <summary>
        /// Static, shared by every RenderItem caller; the map is keyed by card body, so each body
        /// gets at most one tween until DisposeTween clears both.
        /// </summary>
        private static List<TweenActivityItem> mTweenList = new List<TweenActivityItem>();
        private static Dictionary<GComponent, TweenActivityItem> mTweenByCom = new Dictionary<GComponent, TweenActivityItem>();

        public override string MediatorName { get => "LessonActivityProjectMediator"; }

        public LessonActivityProjectMediator()
        {
            mLessons = new List<LessonLevelUnitData>();
            mSubjectIds = new List<int>();
            // Keys are the subject ids sent in every category request; the values are not read
            // elsewhere in this class.
            mSubjectDic = new Dictionary<int, string>()
            {
                {17,"图形化编程" },{19,"Python人工智能" },{11,"硬件编程" },{21,"C++"},
            };
            // Default subject until an EVENT_CHANGE_LESSONLIST notification replaces it with the
            // selected subject's first id.
            mCurrentSubjectId = 17;
        }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            var root = ViewComponent.GetChild("root").asCom;
            var content = root.GetChild("contentList").asList;
            var child = content.GetChildAt(TAB_INDEX).asCom;
            var root2 = child.GetChild("listCom").asCom.GetChild("activity").asCom;

            // The new component takes the host's size and keeps a Size relation to it, so it
            // follows later resizes of the host.
            mComponent = UIPackage.CreateObject("Universal", "ActivityClass").asCom;
            root2.AddChild(mComponent);

            mComponent.size = root2.size;
            mComponent.AddRelation(root2, RelationType.Size);

            mListClassItem = mComponent.GetChild("list").asList;
            mCombox = mComponent.GetChild("combox").asComboBox;
            mCombox.RegisterClick(() => { }, "clickhand");
            comboxItemTextHeight = mCombox.GetChild("title").height;

            // Collects every dictionary key into mSubjectIds, which OnShow sends as one array.
            var it = mSubjectDic.GetEnumerator();
            while (it.MoveNext())
            {
                mSubjectIds.Add(it.Current.Key);
            }

            mCombox.onChanged.Add(OnComboxValueChange);
            // Each time the dropdown opens, every row gets the same width (the widest "item_width"
            // graph) and the current selection is marked on its row.
            mCombox.dropdown.onAddedToStage.Add(new EventCallback1((context) =>
            {
                GList list = mCombox.dropdown.GetChild("list") as GList;
                for (int i = 0; i < list.numChildren; i++)
                {
                    GButton button = list.GetChildAt(i).asButton;

                    //赋宽度
                    button.width = GetMaxItemWidth();//让每一个子项都有一样的文本宽度，但父级的宽度保持自适应，应该不会增加太多绘制负担

                    button.selected = i == mCombox.selectedIndex;

                    //计算这个选项的行数
                    GTextField tf = button.GetTextField();
                    // Switching to AutoSizeType.Both and reassigning the text forces a relayout,
                    // so height becomes the text's natural height; anything taller than one title
                    // line gets ellipsis instead.
                    tf.autoSize = AutoSizeType.Both;
                    tf.text = tf.text;
                    tf.autoSize = (tf.height > comboxItemTextHeight ? AutoSizeType.Ellipsis : AutoSizeType.Both);

                    //把行高改回来，确保文本底部对齐
                    tf.height = comboxItemTextHeight;
                    tf.text = tf.text;

                }
            }));

            // In virtual mode only visible rows exist, and setting numItems drives calls to
            // OnRenderClassItem.
            mListClassItem.SetVirtual();
            mListClassItem.itemRenderer = OnRenderClassItem;
            mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            // Borrows one item from the pool just to read the designed size and gaps, then returns
            // it so the list starts empty.
            GObject item = mListClassItem.AddItemFromPool();
            mDesignItemWidth = item.width;
            mDesignItemHeight = item.height;
            mDesignItemGap = mListClassItem.columnGap;
            mDesignLineGap = mListClassItem.lineGap;
            mListClassItem.RemoveChildToPool(item);

            mItemScale = 1;

        }

        public override void OnRegister(params object[] args)
        {
            lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            // Subscribes to the app update event; OnRemove unsubscribes it.
            AppModule.onUpdate += OnUpdate;
        }

        readonly static string[] notificationInterests = new string[] {
            "EVENT_CHANGE_LESSONLIST",
            "EVENT_VIEWTASK_STATUS_CHANGED",
            "EVENT_LESSON_VIEWPORT_CHANGED",
        };
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            if (notification.Name == "EVENT_CHANGE_LESSONLIST")
            {
                {
                    // The current subject and its cc data are found through the model's
                    // subjectIndex and ccDataIndex; only category type 3 opens this page.
                    var subjects = lessonProxy.model.Get<SubjectsModel>().subjects;
                    var ccdata = subjects[lessonProxy.model.subjectIndex].ccDatas[lessonProxy.model.ccDataIndex];
                    if (ccdata.categoryType == 3)
                    {
                        HotLog.LogTrack(MediatorName, "切换到学习：Activity页面");
                        mCurrentSubjectId = subjects[lessonProxy.model.subjectIndex].subjectIds[0];
                        OnShow();
                    }                   
                }
            }
            else if (notification.Name == "EVENT_VIEWTASK_STATUS_CHANGED")
            {
                ViewRequestTask task = notification.Body as ViewRequestTask;
                if (task is RequestActivityCategoryTask)
                {
                    if (task.status == RequestTask.Status.Success)
                    {
                        // RefreshCombox must run before RequestLessons, because RequestLessons
                        // reads the category id from the combo box value that RefreshCombox sets.
                        RefreshCombox();
                        RequestLessons();
                        //这里埋点   活动&项目 - 科目分类 - 触发
                        Dictionary<string, object> property = AddCommonProperty();

                        SensorsAnalytics.SensorsDataAPI.Track("coding_learning_activityClass_category_show", property);
                    }
                }
                else if (task is RequestActivityLessonTask)
                {
                    // Lesson results are applied only while the selected cc data is still category
                    // type 3; setting numItems makes the virtual list render the new cards.
                    var subjects = lessonProxy.model.Get<SubjectsModel>().subjects;
                    var ccdata = subjects[lessonProxy.model.subjectIndex].ccDatas[lessonProxy.model.ccDataIndex];
                    if (task.status == RequestTask.Status.Success)
                    {
                        if (ccdata.categoryType == 3)
                        {
                            {
                                ActivityLessonModel model = this.lessonProxy.model.Get<ActivityLessonModel>();
                                this.mLessons = model.mLessons;
                                this.mListClassItem.numItems = this.mLessons.Count;
                            }
                        }
                    }
                }
            }
            else if(notification.Name == "EVENT_LESSON_VIEWPORT_CHANGED")
            {
                // Example: list width 1000, gap 20, left margin 10 give 1000 - 3*20 - 10 = 930, so
                // each card is 232.5 wide; with a design width of 250, mItemScale is 0.93.
                float viewPortScale = (float)notification.Body;
                this.mCombox.dropdown.scale = Vector2.one * viewPortScale;
                int lineItemCount = 4;
                float totalItemWidth = mListClassItem.width - (lineItemCount - 1) * mDesignItemGap - mListClassItem.margin.left;
                float viewScale = totalItemWidth / lineItemCount;
                mItemScale = viewScale / (float)mDesignItemWidth;
                this.mListClassItem.columnCount = lineItemCount;
            }
        }

        /// <summary>
        /// Clears tweens, unlock timers and cards before queuing the category request, so no stale
        /// cards show while it runs.
        /// </summary>
        private void OnShow()
        {            
            DisposeTween();//释放实例            
            mUpdateTimeDic.Clear();//释放实例          
            mListClassItem.numItems = 0;
            GetPythonFilter();//立即请求,避免时间差
            ViewTaskQueue.Instance.Add(new RequestActivityCategoryTask(mSubjectIds.ToArray()));
        }

        public override void OnRemove()
        {
            base.OnRemove();
            HotLog.LogTrack(MediatorName, "OnRemove");
            AppModule.onUpdate -= OnUpdate;
            DisposeTween();
        }

        /// <summary>
        /// async void, so the caller does not wait; the flag changes whenever the proxy call
        /// finishes.
        /// </summary>
        async void GetPythonFilter()
        {
            mIsFilterPythonSoft =  await mAppProxy.IsFilterSoftPython();
        }

        private void RequestLessons()
        {
            // If the combo value does not parse as an integer, int.TryParse leaves
            // mCurrentCategoryId at 0 and that id is requested.
            int.TryParse(mCombox.value, out mCurrentCategoryId);
            ViewTaskQueue.Instance.Add(new RequestActivityLessonTask(mCurrentCategoryId, mCurrentSubjectId, 3));
        }

        /// <summary>
        /// Keeps only the categories of mCurrentSubjectId. Names become the combo items and ids
        /// become the matching values, in the same order.
        /// </summary>
        private void RefreshCombox()
        {
            List<string> values = new List<string>();
            List<string> items = new List<string>();
            currentCategoryList = new List<CategoryData>();
            var model = this.lessonProxy.model.Get<ActivityCategoryModel>();
            var list = model.mAllCategories;
            foreach (var item in list)
            {
                if (item.subjectId == this.mCurrentSubjectId)
                {
                    this.currentCategoryList.Add(item);
                }
            }

            for (int i = 0; i < currentCategoryList.Count; i++)
            {
                CategoryData data = currentCategoryList[i];
                items.Add(data.name);
                values.Add(data.id.ToString());
            }
            mCombox.items = items.ToArray();
            mCombox.values = values.ToArray();
            mCombox.UpdateDropdownList();

            const float margin = 18; //左右边沿距离
            // Example: if the widest option is 120, the combo box is 120 + 2*18 = 156 wide.
            mCombox.width = GetMaxItemWidth() + (margin * 2);//宽度是最宽选项的文本宽度，+边沿宽度

            // A jump context is used once: its value picks the matching category, and it is
            // cleared even when nothing matches.
            if (this.lessonProxy.model.jumpContext != null)
            {
                var index = this.currentCategoryList.FindIndex(x => { return x.id == this.lessonProxy.model.jumpContext.value; });
                if (-1 != index)
                {
                    this.mCombox.selectedIndex = index;
                }
                lessonProxy.model.jumpContext = null;
            }


        }

        /// <summary>
        /// Returns the largest width of the "item_width" graphs in the dropdown rows, or 0 when
        /// there are no rows.
        /// </summary>
        private float GetMaxItemWidth()
        {
            float MaxWidth = 0;
            GList list = mCombox.dropdown.GetChild("list") as GList;
            for (int i = 0; i < list.numChildren; i++)
            {
                GButton item = list.GetChildAt(i).asButton;
                GGraph gGraph = item.GetChild("item_width")?.asGraph;
                if (gGraph.width > MaxWidth)
                {
                    MaxWidth = gGraph.width;
                }
            }
            return MaxWidth;
        }

        /// <summary>
        /// Empties the list first so cards of the previous category vanish while the new request
        /// runs.
        /// </summary>
        private void OnComboxValueChange()
        {
            mListClassItem.numItems = 0;
            RequestLessons();

            //这里埋点 活动&项目 - 科目分类 - 点击
            Dictionary<string, object> property = AddCommonProperty();

            SensorsAnalytics.SensorsDataAPI.Track("coding_learning_activityClass_category_click", property);
        }



        /// <summary>
        /// The show event is tracked on every render call, and the virtual list calls this again
        /// whenever a row is redrawn.
        /// </summary>
        private void OnRenderClassItem(int index, GObject item)
        {
            Dictionary<string, object> property = AddCommonProperty();
            AddClassCardProperty(mLessons[index], property);
            //课时卡片 - 曝光
            SensorsAnalytics.SensorsDataAPI.Track("coding_learning_classCard_show", property);

            // Set replaces the handler left by the item's earlier use, so a recycled item does not
            // report clicks for an old index.
            item.asCom.GetChild("body").asCom.onTouchBegin.Set(() =>
            {
                //课时卡片 - 点击
                Dictionary<string, object> property = AddCommonProperty();
                AddClassCardProperty(mLessons[index], property);

                SensorsAnalytics.SensorsDataAPI.Track("coding_learning_classCard_click", property);
            });

            RenderItem(mLessons[index], item.asCom);

            //自适应缩放
            item.scale = Vector2.one * mItemScale;
            item.width = mDesignItemWidth * mItemScale;
            item.height = mDesignItemHeight * mItemScale;
        }

        private void OnUpdate()
        {
        }
        /// <summary>
        /// Expired entries get an empty cardStatus and are redrawn unlocked; others show minutes
        /// and seconds left (2m30s gives 2 and 30). Removal happens after the loop, because the
        /// dictionary cannot change while it is enumerated.
        /// </summary>
        private void UpdateUnlockTime()
        {
            List<GComponent> needRemoveCom = new List<GComponent>();
            foreach (var item in mUpdateTimeDic)
            {
                GComponent lessonCom = item.Key;
                if (item.Value <= System.DateTime.Now)
                {
                    LessonLevelUnitData data = lessonCom.data as LessonLevelUnitData;
                    data.unitUser.cardStatus = "";
                    RenderItem(data, lessonCom);
                    needRemoveCom.Add(lessonCom);
                }
                else
                {
                    GTextField mJieSuoInfo = lessonCom.GetChild("txt_lock").asTextField;
                    var remainTime = item.Value - System.DateTime.Now;
                    mJieSuoInfo.text = $"还剩{remainTime.Minutes}分钟{remainTime.Seconds}秒解锁";
                }

            }
            foreach (GComponent component in needRemoveCom)
            {
                mUpdateTimeDic.Remove(component);
            }


        }

        /// <summary>
        /// Static, so it can be called for any card component; each card component gets at most one
        /// hover tween in the static list until DisposeTween runs.
        /// </summary>
        public static void RenderItem(LessonLevelUnitData levelData, GComponent component)
        {
            // Stores the data on the component so UpdateUnlockTime can recover it from the key
            // alone.
            component.data = levelData;
            var root = component.GetChild("body").asCom;

            Controller mLockStatus = root.GetController("lock");
            Controller mProgressStatus = root.GetController("progress");
            GLoader mIcon = root.GetChild("icon").asLoader;
            GTextField mName = root.GetChild("class_name").asTextField;
            GTextField mJieSuoInfo = root.GetChild("txt_lock").asTextField;
            GComponent mProgress = root.GetChild("progress").asCom;
            GImage check = root.GetChild("check").asImage;


            // Set replaces any earlier click handler on a reused body.
            root.onClick.Set(() => { OnClickItem(levelData); });

            if (!mTweenByCom.ContainsKey(root))
            {
                TweenActivityItem tweenActivityItem = new TweenActivityItem(root);
                mTweenList.Add(tweenActivityItem);
                mTweenByCom[root] = tweenActivityItem;
            }

            LearnProgressItem mProgressCom = new LearnProgressItem(mProgress);

            //计算课时进度
            var resultProgress = levelData.unitUser.attendTime <= 0 ? -1 : levelData.unitProgress.completePercent;
            mProgressCom.SetProgress(levelData.unitProgress.completeChapter, levelData.unitProgress.totalChapter, resultProgress, levelData.unitHomework.isCorrect);

            var time = TimeUtil.TimeStampSecondsToDateTime(levelData.OpenTimeSecondsTick);
            bool isLocked = IsLocked(levelData.unitUser.cardStatus);
            mLockStatus.SetSelectedIndex(isLocked ? 1 : 0);

            // The progress controller page index equals the number of completed chapters.
            mProgressStatus.SetSelectedIndex(levelData.unitProgress.completeChapter);
            mName.text = levelData.unitInfo.name;
            check.visible = levelData.IsFinished;

            //锁定状态
            if (isLocked)
            {
                mJieSuoInfo.text = $"完成L{levelData.extendedLesson.unlockCourseLevel}-{levelData.extendedLesson.unlockUnitSequence}后{levelData.extendedLesson.unlockDelayMinutes}分钟解锁";
            }
            
            // This runs after the normal state is applied, so for subject 19 units that are not
            // HARDWARE_PROJECT it wins: the card shows locked, the check is hidden and clicks are
            // removed.
            if (mIsFilterPythonSoft)
            {
                if(levelData.unitUser.subjectId == 19 && levelData.unitInfo.unitContentType != "HARDWARE_PROJECT")
                {                    
                    check.visible = false;
                    root.onClick.Clear();
                    mLockStatus.SetSelectedIndex(1);//锁定状态
                    mJieSuoInfo.text = "需在软件编程端体验";
                }
            }

            // Relative avatar paths get the HTTP prefix; an empty one falls back to the package's
            // default image.
            if (!string.IsNullOrEmpty(levelData.unitInfo.avatar))
            {
                mIcon.url = WebAPI.AddHttpPrefix(levelData.unitInfo.avatar);
            }
            else
            {
                mIcon.url = "ui://Universal/default avatar";
            }
        }

        /// <summary>
        /// Status precedence: locked first, then finished (split by homework correctness), then
        /// attended versus never attended.
        /// </summary>
        public static void AddClassCardProperty(LessonLevelUnitData lesson, Dictionary<string, object> property)
        {
            property["unitId"] = lesson.unitInfo.unitId;
            property["contentType"] = lesson.unitInfo.unitContentType == "HARDWARE_PROJECT" ? "hardware" : "software";
            string courseStatus = "";
            if (IsLocked(lesson.unitUser.cardStatus))
            {
                courseStatus = "locked";
            }
            else if (lesson.IsFinished)
            {
                courseStatus = lesson.unitHomework.isCorrect ? "finish_correct" : "finish_uncorrect";
            }
            else
            {
                courseStatus = lesson.unitUser.attendTime > 0 ? "unfinish" : "not_attend";
            }
            property["courseStatus"] = courseStatus;
        }
        /// <summary>
        /// Shared analytics fields, built from the proxy's common properties plus the current
        /// subject, category id and category name.
        /// </summary>
        private Dictionary<string, object> AddCommonProperty()
        {
            var property = mAppProxy.BuildCommonTrackProperties();
            property["pageStatus"] = "new";
            property["sessionId"] = mAppProxy.SessionId;
            property["subjects"] = mCurrentSubjectId.ToString();
            property["extraLessonCategoryId"] = mCurrentCategoryId;
            // Empty when the combo box has no items, because selectedIndex is then -1.
            property["categoryName"] = mCombox.selectedIndex >= 0 ? mCombox.items[mCombox.selectedIndex] : "";
            return property;
        }
        /// <summary>
        /// Access is decided by unitUser.locked, not by the cardStatus the card displays. The
        /// attend call is sent before EnterUnit, with the modal wait shown first.
        /// </summary>
        private static void OnClickItem(LessonLevelUnitData unitData)
        {
            //提交签到请求
            if (!unitData.unitUser.locked)
            {
                VeryFS.Framework.Runtime.UIModule.ShowModalWait();
                {
                    //拓展课进入的签到接口
                    var item = ToUnitItemMoton(unitData);
                    item.extendLesson = true;

                    AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                    WebAPI.Instance.OnAttendClass(appProxy.UserId, unitData.extendedLesson.categoryId, unitData.extendedLesson.lessonId);
                    HotLog.LogTrack(nameof(LessonActivityProjectMediator), $"活动&拓展 -- 准备进入课程:id-{item.unitId},{item.name}");
                    LessonProxy lessonModel = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
                    lessonModel.EnterUnit(item);
                }
            }
            else
            {
                VeryFacade.Instance.ShowHint(I18NEx.Str("项目暂未解锁，请耐心等待"), false);
            }
        }

        /// <summary>
        /// Later assignments set templateId, sequence and courseLevel to 0, and levelId is 0, so
        /// those are the values the item carries. The call also marks the source data as an extend
        /// lesson.
        /// </summary>
        public static UnitItemMoton ToUnitItemMoton(LessonLevelUnitData levelUnitData)
        {
            var item = new UnitItemMoton();
            var unitUser = levelUnitData.unitUser;
            var unitInfo = levelUnitData.unitInfo;
            var extendLesson = levelUnitData.extendedLesson;
            item.classId = unitUser.classId;
            item.subjectId = unitUser.subjectId;
            item.templateId = unitUser.templateId;
            item.unitId = unitInfo.unitId;
            item.categoryId = unitUser.courseCategoryId;

            item.name = unitInfo.name;
            item.sequence = unitUser.unitSequence;
            item.courseLevel = unitUser.courseLevel;
            item.unitContentType = unitInfo.unitContentType;
            item.unitShowType = unitInfo.unitShowType;
            item.unitType = unitInfo.unitType;
            item.beginTime = unitUser.openTime;
            item.finishFlag = levelUnitData.IsFinished;
            //模板类型
            item.templateId = 0;
            item.levelId = 0;

            //拓展信息
            item.extendedLessonId = extendLesson.lessonId;
            item.sequence = 0;
            item.courseLevel = 0;
            item.extendedLessonCategoryId = extendLesson.categoryId;
            item.learningReportType = extendLesson.learningReportType;

            //材料设计中也需要这个字段
            item.avatar = unitInfo.avatar;
            item.categoryType = levelUnitData.categoryType;
            item.fromViewName = "HomepageView_Lesson";//提交全路径（HomepageView_Lesson）
            item.lessonLevelUnitData = levelUnitData;
            levelUnitData.isExtendLesson = true;
            return item;


        }

        private static bool IsLocked(string cardStatus)
        {
            // Case-insensitive, so "Locked" and "LOCKED" both count as locked.
            return cardStatus.ToLower() == "locked";
        }

        /// <summary>
        /// Disposes every tracked tween, putting cards back at rest, and empties both the list and
        /// the map, so the next RenderItem creates fresh tweens.
        /// </summary>
        public static void DisposeTween()//取消tween缓动效果，并重置位置
        {
            foreach (var item in mTweenList)
            {
                item.Dispose();
            }
            mTweenList.Clear();
            mTweenByCom.Clear();
        }
    }
    /// <summary>
    /// Lazily created singleton whose tween list is separate from the mediator's; Clear disposes
    /// only tweens created through CreateTween.
    /// </summary>
    public class TweenHoverManager
    {
        static TweenHoverManager _instance;
        private static List<TweenActivityItem> mTweenList = new List<TweenActivityItem>();
        public static TweenHoverManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TweenHoverManager();
                }
                return _instance;
            }
        }

        public void CreateTween(GComponent component)
        {
            TweenActivityItem tweenActivityItem = new TweenActivityItem(component);
            mTweenList.Add(tweenActivityItem);
        }
        public void Clear()
        {
            foreach (var item in mTweenList)
            {
                item?.Dispose();
            }
            mTweenList.Clear();
        }
    }
}

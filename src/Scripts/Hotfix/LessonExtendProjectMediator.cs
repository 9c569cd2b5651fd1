/*
 * Builds the extended-lesson page inside the lesson tab's "extend" container and drives it from
 * PureMVC notifications. When EVENT_CHANGE_LESSONLIST lands on a cc entry of the Extend category,
 * OnShow queues a RequestExtendedCategoryTask. When that task succeeds, RefreshCategory fills the
 * category radio list for the current subject, and RequestLessons queues a
 * RequestActivityLessonTask for the selected category. Its success fills the card list through
 * OnRenderClassItem. The handlers share mCurrentSubjectId, mCurrentRadioIndex and
 * currentCategoryList, and the viewport notification recomputes the card scale from the design
 * sizes cached in OnCreate.
 */
using FairyGUI;
using PureMVC.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 课程Tab-扩展项目页面
    /// </summary>
    [ViewAttribute("HomepageView.Universal")]
    public class LessonExtendProjectMediator : VeryMediator
    {
        /// <summary>
        /// Notifications HandleNotification reacts to: lesson list switches, view task status
        /// changes and viewport rescaling.
        /// </summary>
        private static readonly string[] notificationInterests = new string[] {
            "EVENT_CHANGE_LESSONLIST",  "EVENT_VIEWTASK_STATUS_CHANGED",
            "EVENT_LESSON_VIEWPORT_CHANGED",
        };
        /// <summary>
        /// 主页课程tab 在主页标签栏item index
        /// </summary>
        private const int TAB_INDEX = 1;

        private GList mListClassItem;
        private GList mListRadio;
        private GComponent mComponent;
        /// <summary>
        /// Lessons for the selected category, replaced by the ActivityLessonModel list on each
        /// successful lesson request and indexed by the card renderer.
        /// </summary>
        private List<LessonLevelUnitData> mLessons;
        /// <summary>
        /// Categories of mCurrentSubjectId only, rebuilt by RefreshCategory; null until the first
        /// category request succeeds.
        /// </summary>
        private List<CategoryData> currentCategoryList;
        /// <summary>
        /// Every subject id key of mSubjectDic, sent together in one category request.
        /// </summary>
        private List<int> mSubjectIds;
        private Dictionary<int, string> mSubjectDic;

        public override string MediatorName => "LessonExtendProjectMediator";
        protected AppProxy mAppProxy;
        private LessonProxy lessonProxy;
        private int mCurrentSubjectId;
        private int mCurrentRadioIndex;//选中的类别

        //item设计宽高
        private float mDesignItemWidth;
        /// <summary>
        /// Cached from a pooled list item in OnCreate; the viewport handler divides by the width,
        /// so it must be set before that notification arrives.
        /// </summary>
        private float mDesignItemHeight;
        //设计两列间距
        private float mDesignItemGap;
        //设计两行间距
        private float mDesignLineGap;
        //放大倍数
        private float mItemScale;

        public LessonExtendProjectMediator():base()
        {
            mLessons = new List<LessonLevelUnitData>();
            mSubjectIds = new List<int>();
            mSubjectDic = new Dictionary<int, string>
            {
                { 17, "图形化编程" },
                { 19, "Python人工智能" },
                { 11, "硬件编程" },
                { 21, "C++" },
            };
            // Starting subject id; EVENT_CHANGE_LESSONLIST replaces it with the first subject id
            // of the selected subject.
            mCurrentSubjectId = 17;
            mCurrentRadioIndex = 0;
        }

        /// <summary>
        /// PureMVC 注册
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            var root = ViewComponent.GetChild("root").asCom;
            var contentList = root.GetChild("contentList").asList;
            // Same tab index as LessonMediator uses to find the lesson tab component.
            var homepageTab = contentList.GetChildAt(TAB_INDEX).asCom;
            var container = homepageTab.GetChild("listCom").asCom.GetChild("extend").asCom;

            //设置容器FGUI组件
            mComponent = UIPackage.CreateObject("Universal", "ExtendedLesson").asCom;
            container.AddChild(mComponent);
            mComponent.size = container.size;
            // The Size relation makes the page keep following the container's size after this
            // first copy.
            mComponent.AddRelation(container, RelationType.Size);

            //课程列表
            mListClassItem = mComponent.GetChild("list").asList;
            mListRadio = mComponent.GetChild("list_radio").asList;

            // Ids are added once here, so the category request always covers all four mapped
            // subjects, whichever one is current.
            foreach (var cell in mSubjectDic)
            {
                mSubjectIds.Add(cell.Key);
            }

            mListRadio.itemRenderer = OnRenderRadio;
            mListRadio.onClickItem.Set(OnClickRadio);

            mListClassItem.itemRenderer = OnRenderClassItem;
            mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            //缓存item原始宽高以及横竖间距
            var item = mListClassItem.AddItemFromPool();
            mDesignItemWidth = item.width;
            mDesignItemHeight = item.height;
            mDesignItemGap = mListClassItem.columnGap;
            mDesignLineGap = mListClassItem.lineGap;
            mListClassItem.RemoveChildToPool(item);
            // Cards render at design size until EVENT_LESSON_VIEWPORT_CHANGED sets a real factor.
            mItemScale = 1;
        }
        public override void OnRegister(object[] args)
        {
            lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            mCurrentRadioIndex = 0;
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            if (notification.Name == "EVENT_CHANGE_LESSONLIST")
            {
                var subjects = lessonProxy.model.Get<SubjectsModel>().subjects;
                Debug.Log("[Test]subjectIndex=" + lessonProxy.model.subjectIndex + ",ccIndex=" + lessonProxy.model.ccDataIndex);
                // Subject and cc indexes come from the shared LessonProxy model and must be in
                // range, or the lookup throws.
                var ccData = subjects[lessonProxy.model.subjectIndex].ccDatas[lessonProxy.model.ccDataIndex];
                if (ccData.categoryType == (int)SubjectCCData.Category.Extend)
                {
                    HotLog.LogTrack(MediatorName, "切换到学习：Extend页面");
                    mCurrentSubjectId = subjects[lessonProxy.model.subjectIndex].subjectIds[0];
                    OnShow();
                }
            }
            else if (notification.Name == "EVENT_VIEWTASK_STATUS_CHANGED")
            {
                var viewTask = notification.Body as ViewRequestTask;
                if (viewTask is RequestExtendedCategoryTask)
                {
                    if (viewTask.status == RequestTask.Status.Success)
                    {
                        // RefreshCategory must run first: it rebuilds currentCategoryList and may
                        // move mCurrentRadioIndex to a jump target that RequestLessons then uses.
                        RefreshCategory();
                        RequestLessons();
                        var idList = new int[currentCategoryList.Count];
                        for (var i = 0; i < currentCategoryList.Count; i++)
                        {
                            idList[i] = currentCategoryList[i].id;
                        }
                        var dict = AddCommonProperty();
                        // Category ids 3 and 8 give the string "[3,8]".
                        var categoryIdInfo = string.Format("[{0}]", string.Join(",", idList));
                        dict["allextraLessonCategoryId"] = categoryIdInfo;
                        SensorsAnalytics.SensorsDataAPI.Track("coding_learning_expandClass_category_show", dict);
                    }
                }
                else if (viewTask is RequestActivityLessonTask)
                {
                    var subjects = lessonProxy.model.Get<SubjectsModel>().subjects;
                    var ccData = subjects[lessonProxy.model.subjectIndex].ccDatas[lessonProxy.model.ccDataIndex];
                    //防止切换 maxnum的时候误触发
                    if (viewTask.status == RequestTask.Status.Success && ccData.categoryType == (int)SubjectCCData.Category.Extend)
                    {
                        var model = lessonProxy.model.Get<ActivityLessonModel>();
                        mLessons = model.mLessons;
                        // Setting numItems makes the list call OnRenderClassItem for the items it
                        // shows.
                        mListClassItem.numItems = mLessons.Count;
                    }
                }
            }
            else if (notification.Name == "EVENT_LESSON_VIEWPORT_CHANGED")
            {
                int column = 3;
                // With a list width of 1000, gap 20, left margin 10 and a design width of 300:
                // finalWidth = 1000 − 2×20 − 10 = 950, itemWidth ≈ 316.7 and mItemScale ≈ 1.056.
                float finalWidth = mListClassItem.width - (column - 1) * mDesignItemGap - mListClassItem.margin.left;
                float itemWidth = finalWidth / column;
                //通过宽度比例计算出放大倍数
                mItemScale = itemWidth / mDesignItemWidth;
                mListClassItem.columnCount = column;
            }
        }

        /// <summary>
        /// 显示页面
        /// </summary>
        private void OnShow()
        {
            // Returns to the first category; RefreshCategory may still move it to a jump target
            // once the categories arrive.
            mCurrentRadioIndex = 0;
            LessonActivityProjectMediator.DisposeTween();
            GetPythonFilter();
            ViewTaskQueue.Instance.Add(new RequestExtendedCategoryTask(mSubjectIds.ToArray()), true);
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            LessonActivityProjectMediator.DisposeTween();
        }

        private async void GetPythonFilter()
        {
            // The flag is assigned whenever the await completes, and OnShow does not wait for it
            // before queuing the category request.
            LessonActivityProjectMediator.mIsFilterPythonSoft = await mAppProxy.IsFilterSoftPython();
        }

        /// <summary>
        /// 请求活动课扩展页面的数据
        /// </summary>
        private void RequestLessons()
        {
            // With no categories for the subject, no lesson request is queued, and the card list
            // keeps whatever it last showed.
            if (currentCategoryList.Count > 0)
            {
                var cell = currentCategoryList[mCurrentRadioIndex];
                ViewTaskQueue.Instance.Add(new RequestActivityLessonTask(cell.id, mCurrentSubjectId, (int)SubjectCCData.Category.Extend), true);
            }
        }

        //刷新分类
        private void RefreshCategory()
        {
            // Keeps only categories whose subjectId matches the current subject, in the model's
            // order.
            currentCategoryList = new List<CategoryData>();
            var extendModel = lessonProxy.model.Get<ExtendedCategoryModel>();
            var allCategoryList = extendModel.mAllCategories;
            foreach (var cell in allCategoryList)
            {
                if (cell.subjectId == mCurrentSubjectId)
                {
                    currentCategoryList.Add(cell);
                }
            }
            mListRadio.numItems = currentCategoryList.Count;
            if (currentCategoryList.Count > 0)
            {
                mListRadio.selectedIndex = 0;
                // A pending jump context is consumed once. If its value matches a category id,
                // that category is selected; otherwise the selection stays at index 0. It is
                // cleared in both cases.
                if(lessonProxy.model.jumpContext != null)
                {
                    var index = currentCategoryList.FindIndex(x => x.id == lessonProxy.model.jumpContext.value);
                    //找不到对应的id
                    if(-1 != index)
                    {
                        mListRadio.selectedIndex = index;
                        mCurrentRadioIndex = index;
                    }
                    lessonProxy.model.jumpContext = null;
                }
            }
        }

        private Dictionary<string, object> AddCommonProperty()
        {
            // Shared tracking fields, extended with this page's subject and, when the index is
            // valid, the selected category.
            var dict = mAppProxy.BuildCommonTrackProperties();
            dict["pageStatus"] = "new";
            dict["sessionId"] = mAppProxy.SessionId;
            dict["subjects"] = mCurrentSubjectId.ToString();
            dict["subjectId"] = mCurrentSubjectId;
            // Guards the calls made before any category list exists, or while the index is beyond
            // the current list.
            if (currentCategoryList != null && mCurrentRadioIndex < currentCategoryList.Count)
            {
                dict["extraLessonCategoryId"] = currentCategoryList[mCurrentRadioIndex].id;
                dict["categoryName"] = currentCategoryList[mCurrentRadioIndex].name;
            }
            return dict;
        }

        //显示课程Item
        private void OnRenderClassItem(int index, GObject item)
        {
            // A show event is tracked every time a card is rendered, so re-rendering the same card
            // tracks it again.
            var dict = AddCommonProperty();
            LessonActivityProjectMediator.AddClassCardProperty(mLessons[index], dict);
            SensorsAnalytics.SensorsDataAPI.Track("coding_learning_classCard_show", dict);

            // Set replaces any earlier handler, so a recycled item does not pile up click
            // handlers; the lambda reads mLessons at click time.
            item.asCom.GetChild("body").asCom.onTouchBegin.Set(() =>
            {
                var clickDict = AddCommonProperty();
                LessonActivityProjectMediator.AddClassCardProperty(mLessons[index], clickDict);
                SensorsAnalytics.SensorsDataAPI.Track("coding_learning_classCard_click", clickDict);
            });
            LessonActivityProjectMediator.RenderItem(mLessons[index], item.asCom);
            //用于动态修改分辨率
            item.scale = Vector2.one * mItemScale;
            item.width = mDesignItemWidth * mItemScale;
            item.height = mDesignItemHeight * mItemScale;
        }
        //显示分类item
        private void OnRenderRadio(int index, GObject item)
        {

            CategoryData categoryData = currentCategoryList[index];
            GLoader bgLoader = item.asCom.GetChildByPath("Icon.bg_loader").asLoader;
            var dot = item.asCom.GetChild("new").asImage;
            //是否开启红点显示
            dot.visible = categoryData.remindType.ToLower() == "dot";
            //暂时关闭红点
            dot.visible = false;
            // Categories without an image URL fall back to a package resource.
            if (!string.IsNullOrEmpty(categoryData.imageUrl))
            {
                bgLoader.url = WebAPI.AddHttpPrefix(categoryData.imageUrl);
            }
            else
            {
                bgLoader.url = "ui://Main/item_bg";
            }
        }
        //点击分类回调
        private void OnClickRadio(EventContext context)
        {
            // Clicking the selected category again skips the reload but still sends the click
            // event; on a change the cards are cleared while the new request runs.
            if (mCurrentRadioIndex != mListRadio.selectedIndex)
            {
                mListClassItem.numItems = 0;
                mCurrentRadioIndex = mListRadio.selectedIndex;
                RequestLessons();
            }
            var dict = AddCommonProperty();
            SensorsAnalytics.SensorsDataAPI.Track("coding_learning_expandClass_category_click", dict);
        }
    }
}

/*
 * Runs the homepage "课程" tab. LessonMediator builds a LessonContent over the tab component and
 * routes task status notifications to it and its modules, but only while the homepage's active tab
 * is this one. LessonContent picks one of three list roots (common, activity, extend) from the cc
 * entry's category type, slides between them, rescales its modules and queues subject and
 * statistics tasks. SubjectModule shows the subject combo and the cc tab strip. It writes
 * subjectIndex, ccDataIndex and fromCCDataIndex into the LessonProxy model and then sends
 * EVENT_CHANGE_LESSONLIST, which LessonMediator turns into ChangeLessonList. All three share those
 * model indexes, which must be set before the notification is sent.
 */
using FairyGUI;
using PureMVC.Interfaces;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// "课程" Tab 键 
    /// </summary>
    [ViewAttribute("HomepageView.Universal")]
    public class LessonMediator : VeryMediator
    {
        //Tab Index 当前需要和HomepageMediator 保持一致.
        private const int TAB_INDEX = 1;

        public override string MediatorName => "LessonMediator";

        private LessonContent content;
        private LessonProxy proxy;
        private HomepageProxy homepageProxy;

        public LessonMediator() : base()
        {
        }

        static readonly string[] notificationInterests = new string[]{
            "EVENT_ALLTASK_FAILED",
            "EVENT_VIEWTASK_STATUS_CHANGED",
            "EVENT_CHANGE_LESSONLIST",
        };

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            // Every notification is dropped while another homepage tab is active, including lesson
            // list changes.
            if (homepageProxy.model.activateIndex != TAB_INDEX)
                return;

            if (notification.Name == "EVENT_ALLTASK_FAILED")
            {
                // Only a failure raised for this tab's LessonProxy marks the content failed.
                if (notification.Body == proxy)
                {
                    content.SetStatus(proxy, RequestTask.Status.Failed);
                }
            }
            else if (notification.Name == "EVENT_VIEWTASK_STATUS_CHANGED")
            {
                var viewTask = notification.Body as ViewRequestTask;
                // When the model reports ExistAnyNetwork, the content shows Success whatever this
                // task's status is. Otherwise only an Activated status is passed on.
                if (proxy.model.ExistAnyNetwork())
                {
                    content.SetStatus(proxy, RequestTask.Status.Success);
                }
                else if (viewTask.status == RequestTask.Status.Activated)
                {
                    content.SetStatus(proxy, viewTask.status);
                }

                if (viewTask is RequestSubjectsTask)
                {
                    content.Get<SubjectModule>().SetStatus(proxy, viewTask.status);

                    if (viewTask.status == RequestTask.Status.Activated)
                    {
                        content.Get<SubjectStatisticsModule>().SetStatus(proxy, viewTask.status);
                    }
                    else if (viewTask.status == RequestTask.Status.Success)
                    {   //Track:“课程” Tab 界面展示
                        var subjects = proxy.model.Get<SubjectsModel>().subjects;
                        // The page-show event records whether any subject came back.
                        UniversalEventTrack.TrackCodingLearningPageShow(subjects != null && subjects.Length > 0);
                    }
                }
                else if (viewTask is HomepageLiveTask)
                {
                    var liveBtn = content.Get<HomepageToolbarsModule>().Get<HomepageToolLiveItem>();
                    if (viewTask.status == RequestTask.Status.Success)
                    {
                        liveBtn.UpdateLiveBubble();
                    }
                }
                else
                {
                    // Statistics and homework dot updates are applied only once a subject and its
                    // cc entry are selected.
                    if (proxy.model.CurrentSubject != null && proxy.model.CurrentSubjectCCData != null)
                    {
                        if (viewTask is RequestSubjectStatisticsTask)
                        {
                            content.Get<SubjectStatisticsModule>().SetStatus(proxy, viewTask.status);
                        }
                        else if (viewTask is HomeworkReddotTask)
                        {
                            content.Get<SubjectStatisticsModule>().UpdateHomeworkReddot();
                        }
                    }
                }
            }
            else if (notification.Name == "EVENT_CHANGE_LESSONLIST")
            {
                content.ChangeLessonList();
            }
        }

        /// <summary>
        /// PureMVC 注册
        /// </summary>
        public override void OnCreate()
        {
            var root = ViewComponent.GetChild("root").asCom;
            var contentList = root.GetChild("contentList").asList;
            var homepageTab = contentList.GetChildAt(TAB_INDEX).asCom;
            content = new LessonContent(homepageTab);
            // Stores the content on the tab component's data.
            homepageTab.data = content;

            //Fix: 应产品需求，这里暂时先屏蔽掉
            content.Get<HomepageToolbarsModule>().SetBtnTypewrittingVisible(false);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            proxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
        }
    }

    /// <summary>
    /// Lesson tab content: holds the three list roots and their transitions, the lead-to-one button
    /// and the subject, statistics and toolbar modules, which are fetched later with
    /// Get&lt;T&gt;().
    /// </summary>
    class LessonContent : HomepageTabContent
    {

        LessonProxy proxy;

        Transition listltrAnim;
        Transition listrtlAnim;
        Transition resetAnim;
        Transition currentListAnim;

        GObject commonRoot;
        GObject activityRoot;
        GObject extendRoot;
        //功能切换renderer
        GObject listCom;
        GButton leadToOneBtn;

        Controller categoryTypeCtrl;

        public LessonContent(GComponent root) : base(root)
        {
            var listCom = root.GetChild("listCom").asCom;
            this.listCom = listCom;
            commonRoot = listCom.GetChild("common");
            activityRoot = listCom.GetChild("activity");
            extendRoot = listCom.GetChild("extend");

            // Its page index is set directly from a cc entry's categoryType in ChangeLessonList.
            categoryTypeCtrl = listCom.GetController("categoryType");

            listltrAnim = listCom.GetTransition("left_to_right");
            listrtlAnim = listCom.GetTransition("right_to_left");
            resetAnim = listCom.GetTransition("reset");

            scaleContent = root;
            //2.4.5新增机构一作为课程的功能
            var leadToOne = root.GetChild("leadToOne").asCom;
            leadToOneBtn = leadToOne.GetChild("leadToOneBtn").asButton;
            // Set replaces any previous handler; the proxy is fetched at click time.
            leadToOneBtn.onClick.Set(() =>
            {
                var homeProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                homeProxy.CheckLeadToOne();
            });
            Add(new SubjectModule(root.GetChild("subjects").asCom));
            Add(new SubjectStatisticsModule(root.GetChild("statistics").asCom));

            Add(new HomepageToolbarsModule(root.GetChild("toolbar").asCom));
        }

        public override void Activate()
        {
            base.Activate();

            // A new activation starts with no running slide, so the first ChangeLessonList has
            // nothing to stop.
            currentListAnim = null;
            proxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;

            // Both tasks are queued again on every activation.
            AddTask(new HomepageLiveTask(this));
            AddTask(new RequestSubjectsTask(this));
        }

        public override void SetStatus(PureMVC.Interfaces.IProxy proxy, RequestTask.Status status)
        {
            base.SetStatus(proxy, status);
            // Page choice on success: "leadToOne" when the change description enables it and no
            // subjects exist; otherwise "true" for no subjects and "false" when there are some.
            if (status == RequestTask.Status.Success)
            {
                var subjects = this.proxy.model.Get<SubjectsModel>().subjects;
                var controller = root.GetController("noCourse");
                //1对1机构处理
                var homeProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                var changeDesc = homeProxy.model.Get<HomepageChangeDescData>();
                if (changeDesc != null && changeDesc.leadToOne && (subjects == null || subjects.Length == 0))
                {
                    controller.SetSelectedPage("leadToOne");
                }
                else {
                    // A null subjects array is treated as no course here.
                    controller.SetSelectedPage(subjects == null || subjects.Length == 0 ? "true" : "false");
                }
       
                
           
            }
        }

        protected override float ScaleContentImpl(Vector2 design, Vector2 actual)
        {
            // For ratio 1.25 the subject view's width becomes 1.25 times wider and each module's
            // scale becomes 0.8 of its value. listCom.y goes from 100 to 80 and its height grows
            // by 20, so its bottom edge stays put.
            var ratio = base.ScaleContentImpl(design, actual);
            if (ratio != 1)
            {
                var subjectModule = Get<SubjectModule>();
                var toolbarModule = Get<HomepageToolbarsModule>();
                var statisticsModule = Get<SubjectStatisticsModule>();

                subjectModule.View.width *= ratio;

                subjectModule.View.scale /= ratio;
                toolbarModule.View.scale /= ratio;
                statisticsModule.View.scale /= ratio;

                var oldListComY = listCom.y;
                listCom.y /= ratio;
                listCom.height -= listCom.y - oldListComY;
            }
            // Sent even when ratio is 1, so the extended page always recomputes its card scale.
            Facade.SendNotification("EVENT_LESSON_VIEWPORT_CHANGED", ratio);
            return ratio;
        }

        public override bool HandleNetworkError()
        {
            // Without network, it reports Failed only when no queued task for this proxy remains.
            // It returns true so the base handling is skipped.
            if (!proxy.model.ExistAnyNetwork())
            {
                if (!ViewTaskQueue.Instance.ExistAny(this.proxy))
                {
                    SetStatus(proxy, RequestTask.Status.Failed);
                }
                return true;
            }
            else
            {
                return base.HandleNetworkError();
            }
        }

        public void ChangeLessonList()
        {

            var subjects = proxy.model.Get<SubjectsModel>().subjects;
            var ccData = subjects[proxy.model.subjectIndex].ccDatas[proxy.model.ccDataIndex];

            // The controller's page order has to match the numeric values of
            // SubjectCCData.Category.
            categoryTypeCtrl.selectedIndex = ccData.categoryType;

            // fromCCDataIndex is −1 after a subject change, so a fresh subject, or a repeat of the
            // same cc entry, plays the reset transition on one target instead of sliding.
            if (proxy.model.fromCCDataIndex == -1 || proxy.model.fromCCDataIndex == proxy.model.ccDataIndex)
            {
                var target = GetTargetObject(ccData.categoryType);

                // Plays once after a 0.01 s delay.
                resetAnim.Play(1, 0.01f, null);
                resetAnim.SetTarget("target", target);
            }
            else
            {
                var fromCCData = subjects[proxy.model.subjectIndex].ccDatas[proxy.model.fromCCDataIndex];

                var toIndex = ccData.sortOrder;
                var fromIndex = fromCCData.sortOrder;
                var toCategory = ccData.categoryType;
                var fromCategory = fromCCData.categoryType;

                // Moving to a lower or equal sortOrder slides left to right. From sortOrder 3 to 1
                // gives listltrAnim, with the new root as "left" and the old one as "right".
                var toward = fromIndex >= toIndex;

                var toTarget = GetTargetObject(toCategory);
                var fromTarget = GetTargetObject(fromCategory);

                var anim = toward ? listltrAnim : listrtlAnim;
                // Stops a slide still running from a previous switch before reusing the shared
                // field.
                currentListAnim?.Stop();

                currentListAnim = anim;
                currentListAnim.Play(1, 0.01f, null);
                currentListAnim.SetTarget("left", toward ? toTarget : fromTarget);
                currentListAnim.SetTarget("right", toward ? fromTarget : toTarget);
            }
            // Statistics are requested again for the current subject on every list change.
            AddTask(new RequestSubjectStatisticsTask(subjects[proxy.model.subjectIndex]));
        }

        GObject GetTargetObject(int categoryType)
        {
            switch ((SubjectCCData.Category)categoryType)
            {
                case SubjectCCData.Category.Extend:
                    return extendRoot;
                case SubjectCCData.Category.Activity:
                    return activityRoot;
                default:
                    // Any category other than Extend or Activity uses the common list root.
                    return commonRoot;
            }
        }
    }



    /// <summary>
    /// Subject combo and cc tab strip. Its user actions update the LessonProxy model indexes and
    /// send EVENT_CHANGE_LESSONLIST. It also keeps the strip scrolled to the selected tab and the
    /// arrow controllers in sync with the scroll position.
    /// </summary>
    class SubjectModule : StatusItem
    {
        private const string TAG = "SubjectModule";

        private GComboBox bigSubjectsCombo;
        private GList ccDataList;
        private Controller comboTypeCtrl;
        private Controller comboButtonCtrl;

        private Transition comboElapseAnim;
        private Transition comboCollapseAnim;
        private VeryFS.Framework.Runtime.AnimationFromTo fromTo;

        private ScrollPane ccDataPane;
        private Controller showLeftCtrl;
        private Controller showRightCtrl;
        private LessonProxy proxy;
        private SubjectsModel subjects;

        public SubjectModule(GComponent root) : base(root)
        {
            bigSubjectsCombo = root.GetChild("bigSubjects").asComboBox;
            bigSubjectsCombo.onChanged.Add(OnSubjectsComboChanged);

            comboTypeCtrl = bigSubjectsCombo.GetController("type");
            comboButtonCtrl = bigSubjectsCombo.GetController("button");
            comboElapseAnim = bigSubjectsCombo.GetTransition("elapse");
            comboCollapseAnim = bigSubjectsCombo.GetTransition("collapse");

            var ccDataCom = root.GetChild("ccDataCom").asCom;
            showLeftCtrl = root.GetController("showLeft");
            showRightCtrl = root.GetController("showRight");


            root.GetChild("btnLeft").onClick.Add(() =>
            {
                // Clamped to 0, so at the first tab it returns the current index and
                // ChangeCCDataIndex does nothing.
                var idx = System.Math.Max(0, proxy.model.ccDataIndex - 1);
                ChangeCCDataIndex(idx);
            });

            root.GetChild("btnRight").onClick.Add(() =>
            {
                // Clamped to the last child, so at the last tab the button has no effect.
                var idx = System.Math.Min(ccDataList.numChildren - 1, proxy.model.ccDataIndex + 1);
                ChangeCCDataIndex(idx);
            });

            ccDataPane = ccDataCom.scrollPane;
            // The left and right arrows follow both live scrolling and scroll end.
            ccDataPane.onScrollEnd.Add(() =>
            {
                UpdateLeftRightArrow();
            });
            ccDataPane.onScroll.Add(() =>
            {
                UpdateLeftRightArrow();
            });

            ccDataList = ccDataCom.GetChild("ccDatas").asList;
            ccDataList.itemRenderer = OnFillCCDataItem;
            ccDataList.onClickItem.Add(OnClickCCDataItem);

            // A temporary item supplies the "pt" child position for the selection marker
            // animation, then goes back to the pool.
            var singleItem = ccDataList.AddItemFromPool();
            fromTo = new VeryFS.Framework.Runtime.AnimationFromTo(ccDataCom, singleItem.asCom.GetChild("pt").xy, "goto");
            ccDataList.RemoveChildToPool(singleItem);

            // Opening the combo ("down") plays elapse. Leaving "down" for any page plays collapse,
            // and other changes play nothing.
            comboButtonCtrl.onChanged.Add(() =>
            {
                var oldState = comboButtonCtrl.previousPage;
                var state = comboButtonCtrl.selectedPage;
                if (state == "down")
                {
                    comboElapseAnim.Play();
                }
                else if (oldState == "down")
                {
                    comboCollapseAnim.Play();
                }
            });
        }

        public override void SetStatus(PureMVC.Interfaces.IProxy proxy, RequestTask.Status status)
        {
            // A success without a SubjectsModel in the model is downgraded to Failed before the
            // base class handles it.
            if (status == RequestTask.Status.Success)
            {
                this.proxy = proxy as LessonProxy;
                subjects = this.proxy.model.Get<SubjectsModel>();
                if (subjects == null)
                {
                    status = RequestTask.Status.Failed;
                }
            }
            base.SetStatus(proxy, status);
        }

        protected override void SetContent(PureMVC.Interfaces.IProxy proxy)
        {
            this.proxy = proxy as LessonProxy;
            subjects = this.proxy.model.Get<SubjectsModel>();

            // With one subject the combo shows no drop arrow and ignores touches.
            comboTypeCtrl.SetSelectedPage(subjects.subjects.Length > 1 ? "drop" : "none");
            bigSubjectsCombo.touchable = subjects.subjects.Length > 1;

            bigSubjectsCombo.items = subjects.subjects.Select(x => x.bigSubjectName).ToArray();
            bigSubjectsCombo.selectedIndex = this.proxy.model.subjectIndex;

            bigSubjectsCombo.cursor = "clickhand";
            bigSubjectsCombo.onTouchBegin.Add(() =>
            {
                // The dropdown width is computed from the item texts each time the combo is
                // touched.
                bigSubjectsCombo.dropdown.width = UniversalUtils.CalculateTextWidth(bigSubjectsCombo.items,
                    bigSubjectsCombo.GetChild("title").asTextField, 0, 0);

                bool newSortOff = false;
                UniversalEventTrack.TrackCodingLearningSubjectClick(this.proxy.model, newSortOff);
            });

            // Restores the subject and cc indexes already kept in the model.
            ChangeSubjectIndex(this.proxy.model.subjectIndex, this.proxy.model.ccDataIndex);
        }

        void OnFillCCDataItem(int index, GObject obj)
        {
            var subject = subjects.subjects[proxy.model.subjectIndex];
            obj.text = subject.ccDatas[index].ccName;
            // A lone cc tab is not clickable.
            obj.touchable = subject.ccDatas.Length > 1;
        }

        void OnSubjectsComboChanged()
        {
            var newSubjectIndex = bigSubjectsCombo.selectedIndex;
            // Reselecting the current subject does nothing. A new one resets the cc tab to 0
            // before the proxy is told.
            if (newSubjectIndex != proxy.model.subjectIndex)
            {
                ChangeSubjectIndex(newSubjectIndex);

                bool newSortOff = false;
                UniversalEventTrack.TrackCodingLearningSubjectSelect(proxy.model, newSortOff);

                proxy.OnChangeSubject();
            }
        }

        void OnClickCCDataItem(EventContext context)
        {
            // Yields −1 for an object that is not in the list, and ChangeCCDataIndex rejects that.
            var idx = ccDataList.GetChildIndex(context.data as GObject);

            HotLog.LogTrack(TAG, $"OnClickCCDataItem {idx}");

            if (ChangeCCDataIndex(idx))
            {
                UniversalEventTrack.TrackCodingLearningClassTabClick(proxy.model);
            }
        }

        bool ChangeCCDataIndex(int idx)
        {
            // Rejects −1 and the current index, returning false so no click is tracked.
            if (idx != -1 && proxy.model.ccDataIndex != idx)
            {
                var to = ccDataList.GetChildAt(idx);
                var from = ccDataList.GetChildAt(proxy.model.ccDataIndex);

                fromTo.Play(from, to, null);

                // The old index must be stored before the notification, because ChangeLessonList
                // reads it to choose the slide direction.
                proxy.model.fromCCDataIndex = proxy.model.ccDataIndex;
                proxy.model.ccDataIndex = idx;
                proxy.model.locationUnit = null;

                Facade.SendNotification("EVENT_CHANGE_LESSONLIST", null);

                ccDataList.selectedIndex = idx;

                UpdateScrollPane(idx);
                return true;
            }
            return false;
        }

        void ChangeSubjectIndex(int index, int ccIndex = 0)
        {
            HotLog.LogTrack(TAG, $"ChangeSubjectIndex {index}， ccIndex：{ccIndex}");
            proxy.model.subjectIndex = index;
            // −1 tells ChangeLessonList there is no previous cc entry to slide from.
            proxy.model.fromCCDataIndex = -1;
            proxy.model.ccDataIndex = ccIndex;
            proxy.model.ccDirectionIndex = 0;

            // An out-of-range index still writes the model fields but leaves the strip untouched
            // and sends no notification.
            if (index >= 0 && index < subjects.subjects.Length)
            {
                var subject = subjects.subjects[index];
                ccDataList.numItems = subject.ccDatas.Length;
                // Resizing and then correcting the parent's bounds makes contentWidth current, so
                // touch scrolling is enabled only when the tabs overflow the view.
                ccDataList.ResizeToFit();

                ccDataList.parent.EnsureBoundsCorrect();

                ccDataPane.touchEffect = ccDataPane.contentWidth > ccDataPane.viewWidth;

                ccDataList.selectedIndex = ccIndex;
                var cur = ccDataList.GetChildAt(ccIndex);

                // The same from and to items snap the selection marker onto the selected tab.
                fromTo.Play(cur, cur, null);

                Facade.SendNotification("EVENT_CHANGE_LESSONLIST", null);

                // immediate true scrolls without animation.
                UpdateScrollPane(ccIndex, true);
                UpdateLeftRightArrow();

                //Track:“课程” Tab 科目展示
                UniversalEventTrack.TrackCodingLearningSubjectShow(proxy.model);

                //Track:“课程” Tab 课程tab 展示
                UniversalEventTrack.TrackCodingLearningClassTabShow(proxy.model);

                AddTask(new HomeworkReddotTask(this));
            }
        }

        void UpdateLeftRightArrow()
        {
            // The left arrow shows once scrolled away from the start, and the right arrow shows
            // until the rightmost position.
            showLeftCtrl.SetSelectedPage(ccDataPane.posX > 0 ? "yes" : "no");
            showRightCtrl.SetSelectedPage(!ccDataPane.isRightMost ? "yes" : "no");
        }

        void UpdateScrollPane(int idx, bool immediate = false)
        {
            var item = ccDataList.GetChildAt(idx);
            // The item's rect in the pane's coordinates plus posX gives its position within the
            // scrolled content.
            var rect = item.TransformRect(new Rect(0, 0, item.width, item.height), ccDataList.parent);
            rect.x += ccDataPane.posX;

            // With 6 tabs, indexes 4 and 5 push the rect two item widths to the right so the pane
            // scrolls toward the end, and indexes 0 and 1 scroll to the start. Other tabs are
            // simply brought into view.
            if (idx >= ccDataList.numChildren - 2)
            {
                rect.x += 2 * item.width;
            }
            else if (idx <= 1)
            {
                rect.x = 0;
            }
            ccDataPane.ScrollToView(rect, !immediate, false);
        }
    }
}

/*
 * Popup mediator where the user picks a subject, then a course category, then a level listed under
 * its template, and makes that level the current learning level for the My Works view. OnCreate
 * wires the widgets once. OnRegister resolves proxies, settles the starting subject, fills the
 * category combo, picks the layout page and queues a MyWorksTemplateLevelTask. When that task
 * reports success for the current subject, the templates are filtered by subject and category ids
 * and flattened into rows, a header followed by its levels, in a virtual list with two item
 * resources. Clicking a level loads its course units, updates the learning ids on AppProxy, loads
 * the works, sends EVT_MYWORKS_LEVEL_CHANGED and hides the popup.
 */
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using PureMVC.Interfaces;
using FairyGUI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Scripts.Hotfix {
    [View("PopupMyWorksSelectLevel.Universal")]
    public class UniPopupMyWorksSelectLevel : VeryMediator {
        /// <summary>
        /// Escape closes the popup; view task status changes deliver the template and level data.
        /// </summary>
        private static readonly string[] notificationInterests = new string[] {
            NotificationConst.ESCAPEKEYDOWN,
            RequestNotificationEvents.EVENT_VIEWTASK_STATUS_CHANGED
        };

        private GList subjectList;
        private GComboBox subjectCCCombo;
        private GList templateLevelList;

        private Controller typeCtrl;

        private HomepageNetworkErrorItem netErrorItem;
        private StatusItem selfStatus;

        private LessonProxy lessonProxy;
        private AppProxy appProxy;

        /// <summary>
        /// currentSubject follows the subject list; originSubject is the one settled in OnRegister,
        /// and only it has its combo preselected from the learning template.
        /// </summary>
        private LessonSubject currentSubject;
        private LessonSubject originSubject;

        /// <summary>
        /// Categories of the selected subject without categoryType 1 or 3; the combo's
        /// selectedIndex indexes this array.
        /// </summary>
        private SubjectCCData[] ccDatas;
        private MyWorksTemplateLevelModel templateLevels;
        /// <summary>
        /// Flattened rows for templateLevelList, rebuilt from templateLevels whenever the subject
        /// or category changes.
        /// </summary>
        private List<TemplateLevelItem> templateLevelItems = new List<TemplateLevelItem>();

        /// <summary>
        /// Level row whose click is still being processed; together with disabling touch on the
        /// list it stops that click from being handled twice.
        /// </summary>
        private TemplateLevelItem currentHandlingItem;

        /// <summary>
        /// A row has exactly one field set: template for a header row, level for a selectable level
        /// row.
        /// </summary>
        private class TemplateLevelItem {
            public MyWorksTemplateLevelModel.Template template;
            public MyWorksTemplateLevelModel.Level level;
        }
        private PopupWindow Window => ViewComponent as PopupWindow;

        public override string MediatorName {
            get { return "UniPopupMyWorksSelectLevel"; }
        }

        private List<LessonSubject> subjects;

        /// <summary>
        /// templateLevelList uses an item provider so header rows and level rows get different
        /// resources.
        /// </summary>
        public override void OnCreate() {
            subjectList = Window.contentPane.GetChildByPath("tabSubject.list_subject").asList;
            subjectList.itemRenderer = OnFillSubjectItem;
            subjectList.onClickItem.Add(OnClickSubjectItem);
            typeCtrl = Window.contentPane.GetController("type");
            subjectCCCombo = Window.contentPane.GetChild("subjectCCCombo").asComboBox;
            subjectCCCombo.onChanged.Add(OnSubjectCCComboChanged);
            subjectCCCombo.visibleItemCount = 7;
            templateLevelList = Window.contentPane.GetChild("templateLevelList").asList;
            templateLevelList.itemRenderer = OnFillTemplateLevelItem;
            templateLevelList.itemProvider = OnProvideTemplateLevelItem;
            templateLevelList.onClickItem.Add(OnClickTemplateLevelItem);
            templateLevelList.SetVirtual();
            Window.contentPane.GetChild("closeBtn").onClick.Add(() => { Hide(); });
            selfStatus = new StatusItem(Window.contentPane);
            netErrorItem = new HomepageNetworkErrorItem(Window.contentPane.GetChild("netError").asCom);
        }

        public override void OnRegister(object[] args) {
            base.OnRegister(args);
            lessonProxy = Facade.RetrieveProxy(ProxyNames.LessonProxy) as LessonProxy;
            appProxy = Facade.RetrieveProxy(ProxyNames.AppProxy) as AppProxy;
            currentSubject = args != null ? args[0] as LessonSubject : null;
            currentHandlingItem = null;
            templateLevelList.touchable = true;
            var subjectsModel = lessonProxy.model.Get<SubjectsModel>();
            subjects = subjectsModel?.SubjectsWithNormalCourse();
            // With no subjects model or no subjects nothing is built or requested, and the list
            // stays empty.
            if (subjects != null && subjects.Count > 0) {
                currentSubject = currentSubject != null && subjects.Contains(currentSubject) ? currentSubject : subjects[0];
                // Later UpdateCCCombo calls compare against this to decide whether to preselect
                // the learning template's category.
                originSubject = currentSubject;
                subjectList.numItems = subjects.Count;
                // An argument that is not in the list was replaced by the first subject above, so
                // later code can index subjects with selectedIndex.
                subjectList.selectedIndex = subjects.IndexOf(currentSubject);
                // UpdateCCCombo must run first: UpdateTypeState reads ccDatas.Length and the
                // request reads the selected subject index.
                UpdateCCCombo();
                UpdateTypeState();
                RequestTemplateLevelList();
            }
        }

        public override string[] ListNotificationInterests() {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification) {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name) {
                case NotificationConst.ESCAPEKEYDOWN: {
                        bool isShowing = (ViewComponent as Window)?.isShowing ?? false;
                        if (isShowing) {
                            Hide();
                        }
                    }
                    break;
                case RequestNotificationEvents.EVENT_VIEWTASK_STATUS_CHANGED: {
                        var viewTask = notification.Body as MyWorksTemplateLevelTask;
                        // Results are applied only for the subject still selected, so a late reply
                        // for a subject the user has left is ignored; other task types give null
                        // here.
                        bool isMine = viewTask != null && viewTask.subject == currentSubject;
                        if (isMine) {
                            selfStatus.SetStatus(null, viewTask.status);
                            netErrorItem.SetStatus(null, viewTask.status);
                            if (viewTask.status == RequestTask.Status.Success) {
                                templateLevels = viewTask.data;
                                BuildTemplateLevelItems();
                                UpdateTemplateLevelList();
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Clears the previous subject's rows before queuing, so the list stays empty until the new
        /// data succeeds.
        /// </summary>
        void RequestTemplateLevelList() {
            templateLevels = null;
            templateLevelItems.Clear();
            UpdateTemplateLevelList();
            selfStatus.SetStatus(null, RequestTask.Status.Success);
            var subject = subjects[subjectList.selectedIndex];
            ViewTaskQueue.Instance.Add(new MyWorksTemplateLevelTask(subject), true);
        }
        /// <summary>
        /// The page name joins two flags; two or more subjects with one category gives
        /// "subjectnocc". The window is re-centered after the page changes.
        /// </summary>
        void UpdateTypeState() {
            if (subjects != null && subjects.Count > 0) {
                bool isMultiSubject = subjectList.numItems > 1;
                bool isMultiCC = ccDatas.Length > 1;
                string type = isMultiSubject ? "subject" : "nosubject";
                type += isMultiCC ? "cc" : "nocc";
                typeCtrl.SetSelectedPage(type);
            } else {
                typeCtrl.SetSelectedPage("nosubjectnocc");
            }
            Window.Center();
        }

        /// <summary>
        /// With a learning template and the initial subject, preselects the category whose ccIds
        /// contain its courseCategoryId; the break leaves only the inner loop, so the last matching
        /// category wins, and with no match index 0 is used.
        /// </summary>
        void UpdateCCCombo() {
            if (subjects != null && subjects.Count > 0) {
                var subject = subjects[subjectList.selectedIndex];
                // With categories of types 1, 2 and 3, only the type-2 entry stays.
                ccDatas = System.Array.FindAll(subjects[subjectList.selectedIndex].ccDatas, x => x.categoryType != 1 && x.categoryType != 3);
                subjectCCCombo.items = ccDatas.Select(x => x.ccName).ToArray();
                subjectCCCombo.width = UniversalUtils.CalculateTextWidth(subjectCCCombo.items, subjectCCCombo.GetChild("title").asTextField, 95, 0);
                var course = appProxy.GetLearningTemplate();
                int foo = 0;
                if (course != null && subject == originSubject) {
                    for (int i = 0; i < ccDatas.Length; i++) {
                        for (int j = 0; j < ccDatas[i].ccIds.Length; j++) {
                            if (ccDatas[i].ccIds[j] == course.courseCategoryId) {
                                foo = i;
                                break;
                            }
                        }
                    }
                }
                subjectCCCombo.selectedIndex = foo;
            }
        }

        /// <summary>
        /// Keeps templates whose subjectId is among the subject's subjectIds and whose ccid is in
        /// the selected category's ccIds; each kept template with 3 levels adds 4 rows, header
        /// first.
        /// </summary>
        void BuildTemplateLevelItems() {
            templateLevelItems.Clear();
            if (templateLevels == null) {
                return;
            }

            var subject = subjects[subjectList.selectedIndex];
            var ccData = ccDatas[subjectCCCombo.selectedIndex];
            for (int i = 0; i < templateLevels.templates.Count; i++) {
                var template = templateLevels.templates[i];
                bool correctSubject = false;
                for (int j = 0; j < subject.subjectIds.Length; j++) {
                    if (subject.subjectIds[j] == template.subjectId) {
                        correctSubject = true;
                        break;
                    }
                }
                if (!correctSubject) {
                    continue;
                }

                bool correctCCID = false;
                for (int j = 0; j < ccData.ccIds.Length; j++) {
                    if (ccData.ccIds[j] == template.ccid) {
                        correctCCID = true;
                        break;
                    }
                }
                if (!correctCCID) {
                    continue;
                }
                templateLevelItems.Add(new TemplateLevelItem {
                    template = template
                });
                for (int j = 0; j < template.levels.Count; j++) {
                    templateLevelItems.Add(new TemplateLevelItem {
                        level = template.levels[j]
                    });
                }
            }
        }

        /// <summary>
        /// Clears selection and scrolls to the top, then selects and scrolls to the row of the
        /// app's current learning level if it is listed; with no rows only the count is set.
        /// </summary>
        void UpdateTemplateLevelList() {
            templateLevelList.numItems = templateLevelItems.Count;
            if (templateLevelItems.Count > 0) {
                templateLevelList.selectedIndex = -1;
                templateLevelList.ScrollToView(0, false, true);
                int index = -1;
                var level = appProxy.GetLearningLevel();
                if (level != null) {
                    for (int i = 0; i < templateLevelItems.Count; i++) {
                        var item = templateLevelItems[i];
                        if (item.level != null && item.level.id == level.id) {
                            index = i;
                            break;
                        }
                    }

                    if (index >= 0) {
                        templateLevelList.selectedIndex = index;
                        templateLevelList.ScrollToView(index);
                    }
                }
            }
        }

        /// <summary>
        /// Re-clicking the selected subject does nothing; a new subject rebuilds the combo, the
        /// layout and the request.
        /// </summary>
        void OnClickSubjectItem() {
            var newSubject = subjects[subjectList.selectedIndex];
            if (currentSubject == newSubject) {
                return;
            }
            currentSubject = newSubject;
            UniversalEventTrack.TrackMyWorkLevelSelectSubjectClick(newSubject);
            UpdateCCCombo();
            UpdateTypeState();
            RequestTemplateLevelList();
        }

        /// <summary>
        /// Only refilters the templates already loaded for this subject; no new request is made.
        /// </summary>
        void OnSubjectCCComboChanged() {
            UniversalEventTrack.TrackMyWorkLevelCCIDListClick(currentSubject, ccDatas[subjectCCCombo.selectedIndex]);
            BuildTemplateLevelItems();
            UpdateTemplateLevelList();
        }

        void OnFillSubjectItem(int index, GObject obj) {
            obj.text = subjects[index].bigSubjectName;
        }

        string OnProvideTemplateLevelItem(int index) {
            var item = templateLevelItems[index];
            if (item.template != null) {
                return "ui://Universal/templateItem";
            }
            return "ui://Universal/levelItem";
        }

        /// <summary>
        /// Header rows are made untouchable so only level rows respond to clicks; a null level name
        /// shows as empty text.
        /// </summary>
        void OnFillTemplateLevelItem(int index, GObject obj) {
            var item = templateLevelItems[index];
            if (item.template != null) {
                obj.text = item.template.templateName;
                obj.touchable = false;
            } else {
                obj.text = item.level.name ?? "";
            }
        }

        /// <summary>
        /// Maps the clicked child to its item index, since virtual list children are reused, and
        /// ignores headers and the level already being handled.
        /// </summary>
        async void OnClickTemplateLevelItem(EventContext context) {
            var clickedObj = context.data as GObject;
            int childIndex = templateLevelList.GetChildIndex(clickedObj);
            if (-1 == childIndex) {
                return;
            }
            int itemIndex = templateLevelList.ChildIndexToItemIndex(childIndex);
            if (itemIndex < 0 || itemIndex >= templateLevelItems.Count) {
                return;
            }
            var item = templateLevelItems[itemIndex];
            if (item.level == null || currentHandlingItem == item) {
                return;
            }
            currentHandlingItem = item;
            templateLevelList.touchable = false;
            var template = item.level.source;
            UniversalEventTrack.TrackMyWorkLevelSelectLevelClick(template.subjectId, template.ccid, template.templateId, item.level.level);
            // If no course units come back, the learning ids are left unchanged and only the
            // closing steps below run.
            var lessonLevel = await appProxy.GetCourseUnitsV5(appProxy.UserId, template.subjectId, item.level.id);
            if (lessonLevel != null) {
                appProxy.AddLessonLevel(lessonLevel.id, lessonLevel);
                SubjectItemDefine selectSubject = null;//对课程来说，一个subjectDefine
                // Uses the first of the subject's ids that has a subject define.
                for (int i = 0; i < currentSubject.subjectIds.Length; i++) {
                    var match = SubjectsDefine.GetSubjectDefine(currentSubject.subjectIds[i]);
                    if (match != null) {
                        selectSubject = match;
                        break;
                    }
                }
                // When a recommendation exists its ids become the learning ids; otherwise they
                // come from the template and the loaded level's courseId.
                var recommendData = await appProxy.GetRecommendedSubjectData(selectSubject, template.templateId, item.level.id);
                if (recommendData != null) {
                    appProxy.SetLearningSubjectId(recommendData.SubjectId);
                    appProxy.SetLearningTemplateId(recommendData.SelectedTemplateId);
                    appProxy.SetLearningLevelId(recommendData.SelectedLevelId);
                    var data = appProxy.GetSubjectData(template.subjectId);
                    data.SelectedUnitId = recommendData.SelectedUnitId;
                    appProxy.SetLearningUnitId(0);//还没给默认章节赋值
                    if (appProxy.IsOldScratchCourse(selectSubject.id)) {
                    }
                } else {
                    appProxy.SetLearningSubjectId(template.subjectId);
                    appProxy.SetLearningTemplateId(template.templateId);
                    appProxy.SetLearningLevelId(lessonLevel.courseId);
                }
                //作品页需要信息是章节,创建时间,关卡
                var unitItemMotons = new List<UnitItemMoton>();
                // Each unit is turned into an item through HomepageProxy, and the works for the
                // subject are then loaded for those items.
                foreach (var unit in lessonLevel.unitsData) {
                    HomepageProxy homeProxy = Facade.RetrieveProxy(ProxyNames.HomepageProxy) as HomepageProxy;
                    unitItemMotons.Add(homeProxy.BuildItemMorton(unit));
                }
                await appProxy.GetMyWorks(template.subjectId, unitItemMotons);
            }
            // Sent, with the list re-enabled and the popup hidden, whether or not the level
            // loaded.
            Facade.SendNotification(NotificationEvents.EVT_MYWORKS_LEVEL_CHANGED, new object[] { template.subjectId, template.ccid });
            currentHandlingItem = null;
            templateLevelList.touchable = true;
            Hide();
        }

        void Hide() {
            (ViewComponent as Window).Hide();
        }
    }
}

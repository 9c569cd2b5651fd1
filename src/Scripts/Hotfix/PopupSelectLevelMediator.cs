/*
 * Drives a popup where the user picks a course through three linked FairyGUI lists: subjects, the
 * course templates of the chosen subject, and the levels of the chosen template. Each list's item
 * renderer finds its data through the selected index of the list above it. So a list's selection
 * must be set before the list below it gets its item count. OnRegister fills the subject list and
 * preselects the level being learned through UpdateContent. Subject and template taps fetch data
 * asynchronously and refill the lower lists. A level tap stores the choice in AppProxy, sends
 * EVT_COURSE_LEVEL_CHANGED and hides the popup.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix {
    [View("PopupSelectLevel.Main")]
    public class PopupSelectLevelMediator : VeryMediator {

        public override string MediatorName => "PopupSelectLevelMediator";
        /// <summary>
        /// Only escape key presses are handled; HandleNotification hides the popup on them.
        /// </summary>
        private static readonly string[] notificationInterests = {
            "ESCAPEKEYDOWN"
        };
        private AppProxy _appProxy = null;
        private GList _subjectList = null;
        private GList _templateList = null;
        private GList _levelList = null;
        /// <summary>
        /// Ids of the subject and template whose lists are currently shown, -1 meaning none; the
        /// click handlers compare against them so a tap on the entry already shown does not reload
        /// it.
        /// </summary>
        private int _currentSubjectId = -1;
        private int _currentTemplateId = -1;

        #region Mediator functions

        /// <summary>
        /// The view component is a Window, and every named child below is looked up on its content
        /// pane rather than on the window itself.
        /// </summary>
        private GComponent ContentPane {
            get {
                Window popupWindow = ViewComponent as Window;
                return popupWindow.contentPane;
            }
        }

        public override async void OnCreate() {
            HotLog.LogTrack(MediatorName, "OnCreate");

            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            _subjectList = ContentPane.GetChild("list_subject").asList;
            _subjectList.itemRenderer = RenderSubjectListItem;
            _subjectList.onClickItem.Add(OnClickSubject);
            // With invisible items folded, subjects that RenderSubjectListItem hides take no space
            // in the list.
            _subjectList.foldInvisibleItems = true;

            _templateList = ContentPane.GetChild("list_template").asList;
            _templateList.itemRenderer = RenderTemplateListItem;
            _templateList.onClickItem.Add(OnClickTemplate);

            _levelList = ContentPane.GetChild("list_level").asList;
            _levelList.itemRenderer = RenderLevelListItem;
            _levelList.onClickItem.Add(OnClickLevel);

            ContentPane.GetChild("btn_close").onClick.Add(() => {
                Hide();
            });
        }

        /// <summary>
        /// Item index maps straight onto SubjectsDefine.Subjects, so numItems must equal its Count,
        /// as OnRegister sets it. The subject is kept in button.data for OnClickSubject, and
        /// subjects listed in AppProxy.NoTemplateSubject are rendered invisible.
        /// </summary>
        private void RenderSubjectListItem(int index, GObject item) {
            GButton button = item as GButton;
            SubjectItemDefine subject = SubjectsDefine.Subjects[index];
            button.title = subject.name;
            button.data = subject;
            (button.GetChild("title2").asTextField).text = subject.subTitle;

            item.visible = !_appProxy.NoTemplateSubject.Contains(subject.id);
        }

        /// <summary>
        /// Draws template number index of the subject selected in _subjectList, so that selection
        /// must already be set when _templateList.numItems changes. If AppProxy has no data for the
        /// subject, the item is left as it was.
        /// </summary>
        private void RenderTemplateListItem(int index, GObject item) {
            int subjectIndex = _subjectList.selectedIndex;
            int subjectId = SubjectsDefine.Subjects[subjectIndex].id;

            SubjectData subjectData = _appProxy.GetSubjectData(subjectId);
            if (subjectData == null) {
                return;
            }

            CourseTemplate template = subjectData.CourseTemplateList[index];
            GButton button = item as GButton;
            button.title = template.TemplateNameForUser;
            button.data = template;
        }

        /// <summary>
        /// Draws level number index of the template selected in _templateList, under the subject
        /// selected in _subjectList. Both selections must be in place before _levelList.numItems is
        /// set, which UpdateContent and OnClickTemplate ensure.
        /// </summary>
        private void RenderLevelListItem(int index, GObject item) {
            int subjectIndex = _subjectList.selectedIndex;
            int subjectId = SubjectsDefine.Subjects[subjectIndex].id;

            SubjectData subjectData = _appProxy.GetSubjectData(subjectId);
            if (subjectData == null) {
                return;
            }

            int templelateIndex = _templateList.selectedIndex;
            CourseTemplate template = subjectData.CourseTemplateList[templelateIndex];
            if (template == null) {
                return;
            }

            GButton button = item as GButton;
            CourseLevel level = template.courseLevelList[index];
            button.title = level.name;
            button.data = level;
        }

        /// <summary>
        /// Runs on each registration. It resets the current subject so that a tap on any subject
        /// reloads, fills the subject list, and selects the level AppProxy reports as being
        /// learned, if any.
        /// </summary>
        public override void OnRegister(object[] args) {
            HotLog.LogTrack(MediatorName, "OnRegister");

            _currentSubjectId = -1;

            _subjectList.numItems = SubjectsDefine.Subjects.Count;

            CourseLevel courseLevel = _appProxy.GetLearningLevel();
            if (courseLevel != null) {
                _currentSubjectId = courseLevel.subjectId;
                UpdateContent(courseLevel.subjectId, courseLevel.templateId);
            }
        }

        public override void OnRemove() {
            HotLog.LogTrack(MediatorName, "OnRemove");
        }

        public override string[] ListNotificationInterests() {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification) {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name) {
                case "ESCAPEKEYDOWN": {
                        Window window = ViewComponent as Window;
                        // Hides only a window that is currently showing, so escape presses while
                        // the popup is closed have no effect here.
                        if (window != null && window.isShowing) {
                            this.Hide();
                        }
                    }
                    break;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the template and level lists for subjectId, selecting templateId when it is
        /// positive and present. Both lists are emptied first, so they stay empty when AppProxy has
        /// no data for the subject. The subject is selected before the template count is set
        /// because the template renderer reads that selection.
        /// </summary>
        private void UpdateContent(int subjectId, int templateId = -1) {
            _templateList.numItems = 0;
            _levelList.numItems = 0;

            SubjectData subjectData = _appProxy.GetSubjectData(subjectId);
            if (subjectData == null) {
                return;
            }

            // Selecte by subjectId
            {
                // Linear search for the position of subjectId in SubjectsDefine.Subjects; with ids
                // 3, 5, 7 and subjectId 5 the loop breaks with subjectIndex 1.
                int subjectIndex = -1;
                foreach (var subject in SubjectsDefine.Subjects) {
                    ++subjectIndex;
                    if (subjectId == subject.id) {
                        break;
                    }
                }
                _subjectList.selectedIndex = subjectIndex;
            }

            // 课程模板列表
            List<CourseTemplate> templateConfigList = subjectData.CourseTemplateList;
            // Setting numItems makes RenderTemplateListItem draw the templates, and that renderer
            // relies on the subject selection made just above.
            _templateList.numItems = templateConfigList.Count;
            // Stays -1 when templateId is 0 or negative or no template has that id, in which case
            // the template list is shown with nothing selected.
            int templelateIndex = -1;
            {
                // Selecte by templateId
                if (templateId > 0) {
                    for (int i = 0; i < templateConfigList.Count; ++i) {
                        if (templateConfigList[i].templateId == templateId) {
                            templelateIndex = i;
                            break;
                        }
                    }
                }
                _templateList.selectedIndex = templelateIndex;
            }

            // Without a selected template the level list stays empty and the current template id
            // is cleared, so the next template tap loads its levels.
            if (templelateIndex < 0) {
                _currentTemplateId = -1;
                return;
            }

            // 当前课程模板数据
            CourseTemplate curTemplateData = subjectData.CourseTemplateList[templelateIndex];
            // Recorded so that a later tap on this same template in OnClickTemplate is ignored.
            _currentTemplateId = curTemplateData.templateId;

            UpdateLevelList(curTemplateData.courseLevelList);
        }

        /// <summary>
        /// Handles a tap on a subject, read from the tapped item's data as set by
        /// RenderSubjectListItem; a tap on the subject already shown returns at once.
        /// </summary>
        private async void OnClickSubject(EventContext context) {
            GList list = context.sender as GList;
            int itemIndex = list.selectedIndex;
            int childIndex = list.ItemIndexToChildIndex(itemIndex);
            GObject item = list.GetChildAt(childIndex);

            SubjectItemDefine subject = item.data as SubjectItemDefine;
            if (subject.id == _currentSubjectId) {
                return;
            }

            _currentSubjectId = subject.id;

            // The lower lists are emptied before the awaits so the previous subject's entries are
            // not shown while data loads.
            _templateList.numItems = 0;
            _levelList.numItems = 0;

            SubjectData recommendedSubjectData = await _appProxy.GetRecommendedSubjectData(subject, -1, -1);

            List<CourseTemplate> templateListData = await _appProxy.GetCourseTemplateList(subject.id);
            // When the subject has no templates, the template and level lists stay empty.
            if (templateListData != null && templateListData.Count > 0) {
                int templateId = 0;
                // Uses the recommended template unless there is no recommendation or its
                // SelectedTemplateId is 0, in which case the first fetched template is used.
                if (recommendedSubjectData == null || recommendedSubjectData.SelectedTemplateId == 0) {
                    templateId = templateListData[0].templateId;
                }
                else {
                    templateId = recommendedSubjectData.SelectedTemplateId;
                }

                List<CourseLevel> levelListData = await _appProxy.GetCourseLevelList(subject.id, templateId);

                // UpdateContent rebuilds both lists from AppProxy.GetSubjectData and selects the
                // chosen template.
                UpdateContent(subject.id, templateId);
            }
        }

        /// <summary>
        /// Handles a tap on a template. A tap on the template already shown is ignored; otherwise
        /// the levels are cleared, fetched for the template's subject and id, and shown. A null
        /// result is only logged.
        /// </summary>
        private async void OnClickTemplate(EventContext context) {
            GList list = context.sender as GList;
            int itemIndex = list.selectedIndex;
            int childIndex = list.ItemIndexToChildIndex(itemIndex);
            GObject item = list.GetChildAt(childIndex);

            CourseTemplate templateData = (CourseTemplate)item.data;
            if (templateData.templateId == this._currentTemplateId) {
                return;
            }

            this._currentTemplateId = templateData.templateId;
            _levelList.numItems = 0;
            List<CourseLevel> levelListData = await _appProxy.GetCourseLevelList(templateData.subjectId, templateData.templateId);
            if (levelListData != null) {
                SubjectData data = _appProxy.GetSubjectData(templateData.subjectId);
                UpdateLevelList(levelListData);
            }
            else {
                UnityEngine.Debug.LogErrorFormat("PopupSelectLevelMediator OnClickTemplate - level list data is null subjectId:{0}, templateId:{1}", templateData.subjectId, templateData.templateId);
            }

        }

        /// <summary>
        /// Handles a tap on a level by fetching its units. On success it stores the chosen subject,
        /// template, level and unit in AppProxy, announces the change and hides the popup. When the
        /// unit list is null, an analytics event with elevel set to error is tracked instead and
        /// the popup stays open.
        /// </summary>
        private async void OnClickLevel(EventContext context) {
            GList list = context.sender as GList;
            int itemIndex = list.selectedIndex;
            int childIndex = list.ItemIndexToChildIndex(itemIndex);
            GObject item = list.GetChildAt(childIndex);

            CourseLevel levelData = (CourseLevel)item.data;

            List<UnitItemMoton> unitsData = await _appProxy.GetCourseUnitList(_appProxy.UserId, levelData.subjectId, levelData.templateId, levelData.id, false);
            if (unitsData != null) {
                SubjectItemDefine selectSubject = SubjectsDefine.Subjects[this._subjectList.selectedIndex];
                // The subject passed for the recommendation comes from _subjectList's current
                // selection, so that selection has to match the tapped level.
                SubjectData recommendData = await _appProxy.GetRecommendedSubjectData(selectSubject, levelData.templateId, levelData.id);
                if (recommendData != null) {
                    // With a recommendation, its subject, template, level and unit ids are
                    // applied, and the learning unit id is reset to 0.
                    _appProxy.SetLearningSubjectId(recommendData.SubjectId);
                    _appProxy.SetLearningTemplateId(recommendData.SelectedTemplateId);
                    _appProxy.SetLearningLevelId(recommendData.SelectedLevelId);
                    SubjectData subject = _appProxy.GetSubjectData(levelData.subjectId);
                    subject.SelectedUnitId = recommendData.SelectedUnitId;
                    _appProxy.SetLearningUnitId(0);

                    // For subjects AppProxy reports as old Scratch courses, unit progress for the
                    // level is fetched from Scratch2DProxy before the change is announced.
                    if (_appProxy.IsOldScratchCourse(selectSubject.id)) {
                        Scratch2DProxy scratch2DProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
                        await scratch2DProxy.GetUnitProgress(_appProxy.UserId, levelData);
                    }
                }
                else {
                    // Without a recommendation, the ids shown in this popup and the tapped level
                    // are stored, and the level's first unit, if there is one, becomes the
                    // selected unit.
                    _appProxy.SetLearningSubjectId(this._currentSubjectId);
                    _appProxy.SetLearningTemplateId(this._currentTemplateId);
                    _appProxy.SetLearningLevelId(levelData.id);
                    if (unitsData.Count > 0) {
                        SubjectData subject = _appProxy.GetSubjectData(levelData.subjectId);
                        subject.SelectedUnitId = unitsData[0].unitId;
                    }
                }

                Facade.SendNotification("EVT_COURSE_LEVEL_CHANGED");
                Hide();
            }
            else {
                Dictionary<string, object> prop = _appProxy.BuildCommonTrackProperties(true);
                prop["elevel"] = "error";
                SensorsAnalytics.SensorsDataAPI.Track("u3d_homePage_show", prop);
            }

            // These requests run whether or not the unit list loaded, after the popup may already
            // be hidden.
            await _appProxy.RequestUnitLiveList(levelData.subjectId, levelData.courseCategoryId, levelData);
            await _appProxy.RequestRelatedExtendLesson(_appProxy.UserId, levelData.subjectId, levelData.templateId, levelData.sequence);
        }

        /// <summary>
        /// Setting the level count makes RenderLevelListItem draw the items. The list then selects
        /// and scrolls to the level AppProxy reports as being learned, if it appears here;
        /// otherwise nothing is selected. A null list leaves the level list unchanged.
        /// </summary>
        private void UpdateLevelList(List<CourseLevel> levelListData) {
            if (levelListData == null) {
                return;
            }

            _levelList.numItems = levelListData.Count;
            int selectedIndex = -1;
            CourseLevel currentLevel = _appProxy.GetLearningLevel();
            if (currentLevel != null) {
                for (int i = 0; i < levelListData.Count; ++i) {
                    if (levelListData[i].id == currentLevel.id) {
                        selectedIndex = i;
                        break;
                    }
                }

                if (selectedIndex >= 0) {
                    _levelList.selectedIndex = selectedIndex;
                    _levelList.ScrollToView(selectedIndex);
                }
            }
        }

        /// <summary>
        /// Casts the view component to Window, as ContentPane does, and hides it.
        /// </summary>
        private void Hide() {
            Window window = ViewComponent as Window;
            window.Hide();
        }
        #endregion
    }
}

/*
 * Runs a three-column picker of subjects, course templates and levels. Each column is a GList
 * filled by setting numItems. Its renderers read SubjectsDefine.Subjects and AppProxy subject data
 * through the current subject and template selections, so those selections must be set before a
 * dependent column is filled. OnRegister fills the subjects and preselects the learning level's
 * subject and template. Subject and template clicks fetch data asynchronously and refill the
 * columns to their right. A level click stores new learning ids in AppProxy, loads works, sends
 * EVT_MYWORKS_LEVEL_CHANGED and hides the window, which the Escape notification also does.
 */
using System;
using PureMVC.Interfaces;
using FairyGUI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;
using System.Collections.Generic;
using Scripts.Application;
using LitJson;

namespace Scripts.Hotfix
{
    [View("PopupMyWorksSelectLevel.Main")]

    /// <summary>
    /// 我的作品里几阶列表界面
    /// </summary>
    public class PopupMyWorksSelectLevelMediator : VeryMediator
    {
        /// <summary>
        /// Returned by ListNotificationInterests; HandleNotification acts only on this one name.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            //按下返回键
            "ESCAPEKEYDOWN",
        };

        public override string MediatorName { get => "PopupMyWorksSelectLevelMediator"; }

        /// <summary>
        /// Set in OnCreate and dereferenced by every renderer and handler.
        /// </summary>
        private AppProxy _appProxy = null;

        private FairyGUI.GList _subjectList = null;
        private FairyGUI.GList _templateList = null;
        private FairyGUI.GList _levelList = null;

        /// <summary>
        /// A value of -1 means no subject is selected. Together with _currentTemplateId and
        /// lastLevelData, it turns a repeat click on the current entry into a no-op.
        /// </summary>
        private int _currentSubjectId = -1;
        private int _currentTemplateId = -1;
        private CourseLevel lastLevelData;
        private GComponent ContentPane
        {
            get
            {
                return (ViewComponent as FairyGUI.Window).contentPane;
            }
        }

        public override async void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            //获取代理
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            _subjectList = this.ContentPane.GetChild("list_subject").asList;
            _subjectList.itemRenderer = RenderSubjectListItem;
            _subjectList.onClickItem.Add(OnClickSubject);
            // Hidden subject items take no space, so subjects hidden by RenderSubjectListItem
            // leave no gaps.
            _subjectList.foldInvisibleItems = true;

            _templateList = this.ContentPane.GetChild("list_template").asList;
            _templateList.itemRenderer = RenderTemplateListItem;
            _templateList.onClickItem.Add(OnClickTemplate);

            _levelList = this.ContentPane.GetChild("list_level").asList;
            _levelList.itemRenderer = RenderLevelListItem;
            _levelList.onClickItem.Add(OnClickLevel);

            this.ContentPane.GetChild("btn_close").onClick.Add(() =>
            {
                this.Hide();
            });
        }

        /// <summary>
        /// The item index maps straight to SubjectsDefine.Subjects, and the entry is kept in data
        /// for OnClickSubject. An item is hidden when its id is in NoTemplateSubject; with
        /// UseUniversal set, that result is replaced by whether SubjectsModel has the subject.
        /// </summary>
        private void RenderSubjectListItem(int index, GObject item)
        {
            GButton button = item as GButton;
            var subject = SubjectsDefine.Subjects[index];

            button.title = subject.name;
            button.data = subject;
            ((button as GComponent).GetChild("title2") as GTextField).text = subject.subTitle;

            item.visible = !_appProxy.NoTemplateSubject.Contains(subject.id);
            if (GlobalDefine.UseUniversal)
            {
                LessonProxy proxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                SubjectsModel subjectsModel = proxy.model.Get<SubjectsModel>();
                item.visible = subjectsModel.ExistSubject(subject.id);
            }
        }

        /// <summary>
        /// Looks up the subject through _subjectList.selectedIndex on every call, so the subject
        /// selection must be set before _templateList.numItems, as UpdateContent does. If there is
        /// no SubjectData, the item is left untouched.
        /// </summary>
        private void RenderTemplateListItem(int index, GObject item)
        {
            int currentSelectSubjectIndex = _subjectList.selectedIndex;
            int subjectId = SubjectsDefine.Subjects[currentSelectSubjectIndex].id;

            SubjectData subject = _appProxy.GetSubjectData(subjectId);
            if (subject == null)
            { return; }

            CourseTemplate dataSingle = subject.CourseTemplateList[index];

            GButton button = item as GButton;
            button.title = dataSingle.TemplateNameForUser;
            button.data = dataSingle;
        }

        /// <summary>
        /// Needs both the subject and template selections already set. The row count comes from the
        /// caller of UpdateLevelList, while each row's content is read from the selected template's
        /// courseLevelList.
        /// </summary>
        private void RenderLevelListItem(int index, GObject item)
        {
            int currentSelectSubjectIndex = _subjectList.selectedIndex;
            int subjectId = SubjectsDefine.Subjects[currentSelectSubjectIndex].id;

            SubjectData subject = _appProxy.GetSubjectData(subjectId);
            if (subject == null)
            { return; }


            int currentSelectTempateIndex = _templateList.selectedIndex;
            CourseTemplate template = subject.CourseTemplateList[currentSelectTempateIndex];
            if (template == null)
            { return; }

            GButton button = item as GButton;
            CourseLevel dataSingle = template.courseLevelList[index];
            button.title = dataSingle.name;
            button.data = dataSingle;
        }

        public override void OnRegister(params object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");

            _currentSubjectId = -1;

            // Setting numItems renders every subject through RenderSubjectListItem.
            _subjectList.numItems = SubjectsDefine.Subjects.Count;
            // 从全局AppProxy中读取课程信息
            CourseLevel learnigLevel = _appProxy.GetLearningLevel();
            // Without a learning level, only the subject column is filled and nothing is selected
            // here.
            if (learnigLevel == null)
            { return; }

            _currentSubjectId = learnigLevel.subjectId;
            UpdateContent(learnigLevel.subjectId, learnigLevel.templateId);
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name)
            {
                case "ESCAPEKEYDOWN":
                    {
                        // 界面没有显示的时候，直接返回
                        Window window = (ViewComponent as Window);
                        if (window != null && window.isShowing)
                        {
                            this.Hide();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Clears the template and level columns first, so a subject with no SubjectData leaves
        /// both empty. Then it selects the subject row whose id matches and fills the templates.
        /// When templateId matches one of them, it selects that template and fills its levels.
        /// </summary>
        private void UpdateContent(int subjectId, int templateId = -1)
        {
            _templateList.numItems = 0;
            _levelList.numItems = 0;

            SubjectData subject = _appProxy.GetSubjectData(subjectId);
            if (subject == null)
            { return; }

            /// update subject list
            int index = -1;
            foreach (var item in SubjectsDefine.Subjects)
            {
                index++;
                if (subjectId == item.id)
                {
                    break;
                }
            }

            /// 更新课程组列表
            _subjectList.selectedIndex = index;

            // The subject row is selected above before the templates render, because
            // RenderTemplateListItem reads that selection.
            List<CourseTemplate> templates = subject.CourseTemplateList;
            _templateList.numItems = templates.Count;



            index = -1;
            // If templateId is not given or not found, index stays -1 and no template or level is
            // shown.
            if (templateId > 0)
            {
                for (int i = 0; i < templates.Count; i++)
                {
                    if (templates[i].templateId == templateId)
                    {
                        index = i;
                        break;
                    }
                }
            }

            // 右侧课组列表
            _templateList.selectedIndex = index;
            // With no matching template, the level column stays empty from the clear at the top.
            if (index < 0)
            {
                _currentTemplateId = -1;
                return;
            }
            // _templateList.selectedIndex is already set, which RenderLevelListItem needs.
            CourseTemplate template = subject.CourseTemplateList[index];
            _currentTemplateId = template.templateId;
            UpdateLevelList(template.courseLevelList);
        }

        /// <summary>
        /// Ignores a click on the subject that is already current. Otherwise it records the
        /// subject, clears both columns before awaiting the network calls, picks a template and
        /// refreshes through UpdateContent. _currentSubjectId changes even if the template list
        /// comes back empty, and then both columns stay empty.
        /// </summary>
        private async void OnClickSubject(EventContext context)
        {
            GList subjectList = context.sender as GList;
            var selectedItemIndex = subjectList.selectedIndex;
            var childIndex = subjectList.ItemIndexToChildIndex(selectedItemIndex);
            GObject item = subjectList.GetChildAt(childIndex);
            SubjectItemDefine subject = item.data as SubjectItemDefine;
            if (subject.id == _currentSubjectId)
            {
                // 点击的是当前的subjectId，不响应；
                return;
            }
            _appProxy.TrackSensorsEvent("u3d_hwSys_selectSubject_click", new JsonData()
            {
                ["subjectId"] = subject.id
            });

            // 重设全局记录的subjectId， templateId ，levelId
            _currentSubjectId = subject.id;

            // 并请求接口更新
            _templateList.numItems = 0;// 清空
            _levelList.numItems = 0; // 清空

            SubjectData recommendedSubjectData = await _appProxy.GetRecommendedSubjectData(subject, -1, -1);
            /// FAIR-6159【美术】等级名称需要根据接口结果变化
            List<CourseTemplate> templateListData = await _appProxy.GetCourseTemplateList(subject.id);
            if (templateListData != null&&templateListData.Count>0)
            {
                // The template is the recommended SelectedTemplateId when that is present and
                // nonzero, and otherwise the first template. Example: a recommendation of 0 with
                // templates 12 and 15 picks 12.
                int templateId = 0;
                if (recommendedSubjectData == null || recommendedSubjectData.SelectedTemplateId == 0)
                {
                    templateId = templateListData[0].templateId;
                }
                else
                {
                    templateId = recommendedSubjectData.SelectedTemplateId;
                }

                // Only the fetch is awaited here; its result is not used, and UpdateContent reads
                // the templates from GetSubjectData.
                await _appProxy.GetCourseLevelList(subject.id, templateId);

                UpdateContent(subject.id, templateId);
            }
        }

        /// <summary>
        /// A click on the template that is already current is ignored. The id is recorded before
        /// the await. If the level list comes back null, an error is logged and the level column
        /// stays empty.
        /// </summary>
        private async void OnClickTemplate(EventContext context)
        {
            GList templateList = context.sender as GList;
            var selectedItemIndex = templateList.selectedIndex;
            var childIndex = templateList.ItemIndexToChildIndex(selectedItemIndex);
            GObject item = templateList.GetChildAt(childIndex);
            CourseTemplate templateData = (CourseTemplate)item.data;
            //记录下当前选择的templateId
            if (templateData.templateId == _currentTemplateId)
            {
                return;
            }
            _currentTemplateId = templateData.templateId;

            _levelList.numItems = 0; // 清空

            var levelListData = await _appProxy.GetCourseLevelList(templateData.subjectId, templateData.templateId);
            if (levelListData != null)
            {
                SubjectData subjectData = _appProxy.GetSubjectData(templateData.subjectId);
                UpdateLevelList(levelListData);
            }
            else
            {
                UnityEngine.Debug.LogErrorFormat("PopupSelectLevelMediator OnClickTemplate - level list data is null subjectId:{0}, templateId:{1}"
                    , templateData.subjectId, templateData.templateId);
            }
        }

        /// <summary>
        /// A repeat click on the same level object is ignored, and lastLevelData is cleared only at
        /// the end of the full success path. On success, the units and recommended data are loaded
        /// and the learning ids are stored in AppProxy. Then works are fetched,
        /// EVT_MYWORKS_LEVEL_CHANGED is sent with the subject id and course category id, and the
        /// window hides.
        /// </summary>
        private async void OnClickLevel(EventContext context)
        {
            GList list = context.sender as GList;
            var selectedItemIndex = list.selectedIndex;
            var childIndex = list.ItemIndexToChildIndex(selectedItemIndex);
            GObject item = list.GetChildAt(childIndex);
            CourseLevel levelData = (CourseLevel)item.data;
            if(lastLevelData== levelData)
            {
                return;
            }
            lastLevelData = levelData;
            _appProxy.TrackSensorsEvent("u3d_hwSys_selectLevel_click", new JsonData()
            {
                ["subjectId"] = _currentSubjectId,
                ["templateId"] = levelData.templateId,
                ["levelSequence"] = levelData.sequence,
            });
            var unitsData = await _appProxy.GetCourseUnitList(_appProxy.UserId, levelData.subjectId, levelData.templateId, levelData.id, false);
            if (unitsData != null)
            {
                //强刷作品列表
                var subjectItemDefine = SubjectsDefine.Subjects[_subjectList.selectedIndex];
                // The recommendation uses the subject at the current subject selection with the
                // clicked level's template and level ids.
                var recommendData = await _appProxy.GetRecommendedSubjectData(subjectItemDefine, levelData.templateId, levelData.id);

                if (recommendData != null)
                {
                    // The learning ids come from the recommendation, not from the clicked item.
                    _appProxy.SetLearningSubjectId(recommendData.SubjectId);
                    _appProxy.SetLearningTemplateId(recommendData.SelectedTemplateId);
                    _appProxy.SetLearningLevelId(recommendData.SelectedLevelId);

                    SubjectData subject = _appProxy.GetSubjectData(levelData.subjectId);
                    subject.SelectedUnitId = recommendData.SelectedUnitId;
                    // The recommended unit is kept on the SubjectData while the learning unit id
                    // is reset to 0.
                    _appProxy.SetLearningUnitId(0);



                    // Subjects on the old Scratch path first load unit progress through
                    // Scratch2DProxy.
                    if (_appProxy.IsOldScratchCourse(subjectItemDefine.id))
                    {
                        var proxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
                        await proxy.GetUnitProgress(_appProxy.UserId, levelData);
                    }
                    // Works are fetched and awaited before the change notification is sent.
                    await _appProxy.GetMyWorks(levelData.subjectId, unitsData);
                    base.Facade.SendNotification("EVT_MYWORKS_LEVEL_CHANGED", new object[] { levelData.subjectId, levelData.courseCategoryId }, null);
                    lastLevelData = null;
                    Hide();
                }
            }
        }

        /// <summary>
        /// A null list leaves the column as the caller left it. Otherwise, the level whose id
        /// matches the learning level is selected and scrolled into view; if none matches, nothing
        /// is selected.
        /// </summary>
        private void UpdateLevelList(List<CourseLevel> levelListData)
        {
            if (levelListData == null)
            {
                return;
            }
            _levelList.numItems = levelListData.Count;

            // 更新当前选中的等级listitem
            int selectedIndex = -1;
            CourseLevel learningLevel = _appProxy.GetLearningLevel();
            if (learningLevel != null)
            {
                int levelId = learningLevel.id;
                for (int i = 0; i < levelListData.Count; i++)
                {
                    if (levelListData[i].id == levelId)
                    {
                        selectedIndex = i;
                        break;
                    }
                }
                if (selectedIndex >= 0)
                {
                    _levelList.selectedIndex = selectedIndex;
                    _levelList.ScrollToView(selectedIndex);
                }
            }
        }

        private void Hide()
        {
            (ViewComponent as Window).Hide();
        }
    }
}

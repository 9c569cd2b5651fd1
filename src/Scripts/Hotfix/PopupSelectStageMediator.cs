/*
 * Drives a popup that shows the course templates of the subject being learned as tabs. Selecting a
 * tab shows the template's description and a picture loaded from its avatar URL. The Go button
 * fetches that template's levels and closes the popup. OnCreate awaits the template list before
 * looking up its widgets, so it can finish after OnRegister. The _registered flag and the null
 * check on _tabList make ShowTabs run once both have happened, whichever ends last.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using PureMVC.Interfaces;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix {
    [View("PopupSelectStage.Main")]
    public class PopupSelectStageMediator : VeryMediator {

        public override string MediatorName => "PopupSelectStageMediator";
        private static readonly string[] notificationInterests = {

        };

        private GList _tabList;
        private AppProxy _appProxy;
        private List<CourseTemplate> _templateConfigList;
        private GTextField _courseInfoLab;
        private GLoader _courseInfoPic;
        private GButton _btnGo;
        private CourseTemplate _selectTemplate;
        private GObject _defaultCourseImg;
        /// <summary>
        /// Set by OnRegister so that OnCreate, once its await completes, knows registration has
        /// already happened.
        /// </summary>
        private bool _registered;

        #region Mediator functions


        public override async void OnCreate() {
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            // The template list is loaded with await in OnCreate; ShowTabs and the item renderer
            // both read _templateConfigList, and the tabs are shown once it is loaded and registered.
            _templateConfigList = await _appProxy.GetCourseTemplateList(_appProxy.GetLearningSubjectId());

            var popup = ViewComponent.GetChildAt(0).asCom;
            _tabList = popup.GetChild("tabList").asList;
            _tabList.itemRenderer = RenderTabListItem;

            _courseInfoLab = popup.GetChildByPath("courseInfo.text").asTextField;
            GObject pic = popup.GetChildByPath("courseInfo.pic");
            if (pic != null)
                _courseInfoPic = pic.asLoader;
            _btnGo = popup.GetChild("btnGo").asButton;
            _btnGo.onClick.Add(OnClickBtnGo);
            _defaultCourseImg = popup.GetChild("defaultInfoImg");
            if (_registered)
                ShowTabs();

        }

        /// <summary>
        /// Stores each template in item.data and its index in item.name, which the tab click
        /// handler parses back. Indices past the end of the template list are left unrendered.
        /// </summary>
        void RenderTabListItem(int index, GObject item) {
            if (index < _templateConfigList.Count) {
                item.asButton.title = _templateConfigList[index].TemplateNameForUser;
                item.data = _templateConfigList[index];
                item.name = index.ToString();
            }
        }

        public override void OnRegister(object[] args) {
            _registered = true;
            if (_tabList != null)
                ShowTabs();
        }

        /// <summary>
        /// Needs _templateConfigList and all widgets to be ready. Sets the tab count, wires tab
        /// clicks to SetSelectedTab by the index kept in the item name, and selects the template
        /// AppProxy reports as current.
        /// </summary>
        private void ShowTabs() {
            _tabList.numItems = _templateConfigList.Count;

            _tabList.onClickItem.Add((context) => {
                var sender = context.data as GObject;
                var item = sender.data as CourseTemplate;
                int index = int.Parse(sender.name);
                SetSelectedTab(index);
            });

            SetSelectedTab(_appProxy.GetCurrentTemplateIndex());
        }

        void LoadImage(string url) {
            WwwLoader.StartLoad(url, OnLoadImage, 10, WwwLoader.LoadType.Texture);
        }

        /// <summary>
        /// On success it shows the texture and hides the default picture; on failure the default
        /// picture stays. An image wider than the loader gets its height scaled to keep the aspect
        /// ratio: an 800x600 image in a 400-wide loader gets height 600*400/800 = 300.
        /// </summary>
        private void OnLoadImage(bool isOk, object resultObj) {
            var request = (UnityWebRequest)resultObj;
            var texture = (isOk && request != null) ? (request.downloadHandler as DownloadHandlerTexture).texture : null;
            if (texture != null) {
                _courseInfoPic.texture = new NTexture(texture);
                int width = texture.width;
                int height = texture.height;

                if (width > _courseInfoPic.width) {
                    float adjustHeight = (float)(height * _courseInfoPic.width) / width;
                    _courseInfoPic.height = adjustHeight;
                }

                _courseInfoPic.visible = true;
                if (_defaultCourseImg != null) { _defaultCourseImg.visible = false; }
            }
        }

        /// <summary>
        /// An index outside the template list keeps the previously selected template, and the text
        /// and picture change only if one was ever selected. The picture is hidden and the default
        /// one shown until the new image loads. Controller c1 becomes 0 when the selected template
        /// is the one being learned and 1 otherwise.
        /// </summary>
        void SetSelectedTab(int index) {
            if (index >= 0 && index < _templateConfigList.Count)
                _selectTemplate = _templateConfigList[index];
            if (_selectTemplate != null) {
                _tabList.selectedIndex = index;
                _courseInfoLab.text = _selectTemplate.description;

                if (_courseInfoPic != null) {
                    _courseInfoPic.visible = false;
                    if (_defaultCourseImg != null) { _defaultCourseImg.visible = true; }

                    if (!string.IsNullOrEmpty(_selectTemplate.avatarUrl))
                        LoadImage(WebAPI.AddHttpPrefix(_selectTemplate.avatarUrl));
                }

            }

            var popup = ViewComponent.GetChildAt(0).asCom;
            var ctrl = popup.GetController("c1");
            if (ctrl != null) {
                ctrl.selectedIndex = _selectTemplate == _appProxy.GetLearningTemplate() ? 0 : 1;
            }
        }

        public override void OnRemove() {
        }

        public override string[] ListNotificationInterests() {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification) {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name) {
                default:
                    break;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fetches the level list for the selected template through AppProxy, then hides the popup.
        /// </summary>
        private async void OnClickBtnGo(EventContext context) {
            CourseTemplate templateData = _selectTemplate;
            await _appProxy.GetCourseLevelList(templateData.subjectId, templateData.templateId);

            PopupWindow window = ViewComponent as PopupWindow;
            window.Hide();
        }
        #endregion

    }
}

/*
 * Shows a popup listing the creation modes taken from the homepage model, and opens the
 * free-creation view for the one the user clicks. The view is wired once in OnCreate. Each
 * OnRegister then reloads the proxies and models, fills the list and subscribes to coin changes.
 * OnRemove drops that subscription. A floating guide group is pinned next to the Scratch item
 * while its list row renders. It is shown or hidden by OnCoinChange. Its visibility also decides
 * whether a Scratch click sends an extra guide-click analytics event.
 */
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using SensorsAnalytics;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Application;
using IDEGUI;
using IDEGUI.Data;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using GList = FairyGUI.GList;
using GObject = FairyGUI.GObject;
using GComponent = FairyGUI.GComponent;

namespace Scripts.Hotfix
{
    [View("PopupFreeCreation.Universal", 0)]
    public class PopupFreeCreationMediator : VeryMediator
    {
        public override string MediatorName => "PopupFreeCreationMediator";

        /// <summary>
        /// Null unless the framework hands this mediator a PopupWindow; every member below uses it
        /// without checking.
        /// </summary>
        PopupWindow window => ViewComponent as PopupWindow;

        GList _creationList;
        /// <summary>
        /// Filled in OnRegister; row index i in the list renders and opens _models[i].
        /// </summary>
        HomepageCreationModel[] _models;
        /// <summary>
        /// Guide overlay that OnCoinChange shows or hides and OnFillCreationItem moves beside the
        /// Scratch row.
        /// </summary>
        GGroup _materialGuide;

        AppProxy _appProxy;
        CourseProxy _courseProxy;

        /// <summary>
        /// Runs before OnRegister, so the list renderer and click handlers are in place before
        /// numItems is set.
        /// </summary>
        public override void OnCreate()
        {
            _creationList = window.contentPane.GetChild("list").asList;
            _creationList.itemRenderer = OnFillCreationItem;
            _creationList.onClickItem.Add(OnClickCreationItem);

            _materialGuide = window.contentPane.GetChild("material_guide").asGroup;
            
            window.contentPane.GetChild("btnClose").onClick.Add(OnCloseButtonClicked);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            var homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            _models = homepageProxy.model.GetList<HomepageCreationModel>();
            // Setting numItems makes the list call OnFillCreationItem for each row, which also
            // places the guide.
            _creationList.numItems = _models.Length;
            
            // Sets the guide state right away instead of waiting for the first coin change.
            OnCoinChange(DataUser.GlobalTotalCoin);
            // Removing before adding keeps a single subscription if OnRegister runs again without
            // OnRemove in between.
            DataUser.onCoinChange -= OnCoinChange;
            DataUser.onCoinChange += OnCoinChange;
            
            // Scrolling by touch and mouse wheel is enabled only when the rows are taller than the
            // visible area. For example, a content height of 900 in a 700-high view turns both on.
            _creationList.scrollPane.touchEffect = _creationList.scrollPane.contentHeight > _creationList.scrollPane.viewHeight;
            _creationList.scrollPane.mouseWheelEnabled = _creationList.scrollPane.touchEffect;
        }

        public override void OnRemove()
        {
            base.OnRemove();
            // Without this unsubscribe, coin changes would keep calling into the hidden popup.
            DataUser.onCoinChange -= OnCoinChange;
        }

        /// <summary>
        /// 设置前置材料任务UI
        /// </summary>
        void OnCoinChange(int coinNum)
        {
            // Hidden first, so every early return below leaves it hidden.
            _materialGuide.visible = false;
            
            if (!_appProxy.IsInWhiteList)
            {
                return;
            }
            var guideMaterialId = ScratchIDEProxy.DataManagerInstance().IDEData.GuideMaterialId;
            var product = ScratchIDEProxy.DataManagerInstance().Materials.GetProductByMaterialId(guideMaterialId);
            
            // A missing product counts as not owned.
            bool hasMaterial = product != null && product.isHad;

            // The guide stays hidden if the product is missing or already owned, if the guide step
            // is done, or if the global coin total is below 1.
            if (product == null ||
                hasMaterial ||
                ScratchIDEProxy.DataManagerInstance().IDEData.IsStepCompleted(DataIDE.IDEGuideStep.MakeThings_PreMaterial) ||
                DataUser.GlobalTotalCoin < 1)
            {
                return;
            }
            _materialGuide.visible = true;
            
            Dictionary<string, object> properties = _appProxy.BuildCommonTrackProperties(true);
            // Sent each time the guide becomes visible, including every coin change that leaves it
            // visible.
            SensorsDataAPI.Track("paidcharacter_guide_show", properties);
        }
        

        private void OnCloseButtonClicked()
        {
            window.Hide();
        }

        private void OnFillCreationItem(int index, GObject obj)
        {
            GComponent com = obj.asCom;
            HomepageCreationModel model = _models[index];
            com.GetChild("title").text = model.name;
            com.GetChild("desc").text = model.desc;
            com.GetController("type").selectedIndex = (int)model.type;

            // Runs on every render of a row, so the show event repeats whenever a row is redrawn.
            UniversalEventTrack.TrackCodingMajorCreationShow(model);
            
            if (model.type == HomepageCreationModel.Type.Scratch)
            {
                // The row's position plus its parent's position gives the Scratch row's place in
                // the content pane. The guide sits 36 units right of and below that point.
                _materialGuide.position = com.parent.position + com.position + new Vector3(36f,36f);
            }
        }

        private void OnClickCreationItem(EventContext context)
        {
            var homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            // If the homepage model refuses navigation to "FreeCreation", the click does nothing
            // and no event is tracked.
            if (!homepageProxy.model.AllowNavigate("FreeCreation"))
            {
                return;
            }
            GObject item = context.data as GObject;
            int index = _creationList.GetChildIndex(item);
            // Guards against a click on a child that is not in the list or lies past the loaded
            // models.
            if (index != -1 && index < _models.Length)
            {
                HomepageCreationModel creationModel = _models[index];
                // 点击自由创作模块，数据打点
                FreeCreationProxy freeCreationProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                UniversalEventTrack.TrackCodingMajorCreationClick(creationModel);
                _courseProxy.LearningProxy.TrackExtensionEntryClicked(creationModel.type);

                HotLog.LogTrack("HomepageCreationItem", $"Click 自由创作：{creationModel.name}, dev:{creationModel.dev}");
                
                // Rows flagged dev only show a hint and keep the popup open.
                if (creationModel.dev) {
                    Facade.ShowHint("敬请期待", false);
                    return;
                }

                
                // Counts a guide click only when the guide was on screen and the Scratch row was
                // chosen.
                if (_materialGuide.visible && creationModel.type == HomepageCreationModel.Type.Scratch)
                {
                    Dictionary<string, object> properties = _appProxy.BuildCommonTrackProperties(true);
                    SensorsDataAPI.Track("paidcharacter_guide_click", properties);
                }
                window.Hide();
                // The popup is hidden first, then the chosen model is passed to the free-creation
                // view.
                Facade.NavigateView("FreeCreation.Universal", creationModel);
            }
        }
    }
}

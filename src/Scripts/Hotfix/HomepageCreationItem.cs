/*
 * Shows the free-creation entries from the homepage model in a single row (column count equals
 * entry count) and opens the free-creation view when one is clicked, while entries marked dev only
 * show a hint. A material-guide group is shown to whitelisted users only when the guide material
 * is an unowned product, the character-work guide step is not complete and the user has at least
 * one coin. That check reruns on every coin change, and the renderer moves the group beside the
 * Scratch entry.
 */
using FairyGUI;
using IDEGUI.Data;
using PureMVC.Interfaces;
using Scripts.Application;
using SensorsAnalytics;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    internal class HomepageCreationItem : StatusItem
    {
        private GList list;
        private HomepageCreationModel[] creations;
        private AppProxy appProxy;

        public HomepageCreationItem(GComponent root) : base(root)
        {
            list = root.GetChild("list").asList;
            list.itemRenderer = OnFillListItem;
            list.onClickItem.Add(OnClickListItem);

            _materialGuide = root.GetChild("material_guide").asGroup;
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
        }

        protected override void SetContent(IProxy proxy)
        {
            // Removing the handler before adding it keeps exactly one subscription however many
            // times SetContent runs.
            base.SetContent(proxy);
            var homepageProxy = proxy as HomepageProxy;
            creations = homepageProxy.model.GetList<HomepageCreationModel>();
            list.columnCount = creations.Length;
            list.numItems = creations.Length;
            // Runs the guide check once now, so the group is right before any coin change happens.
            OnCoinChange(DataUser.GlobalTotalCoin);
            DataUser.onCoinChange -= OnCoinChange;
            DataUser.onCoinChange += OnCoinChange;
        }

        /// <summary>
        /// Ignores its argument and reads DataUser.GlobalTotalCoin directly. The group is hidden
        /// first and shown again only when every condition holds, and each time that happens a show
        /// event is tracked.
        /// </summary>
        private void OnCoinChange(int coinNum)
        {
            _materialGuide.visible = false;
            if (appProxy.IsInWhiteList)
            {
                var guideMaterialId = ScratchIDEProxy.DataManagerInstance().IDEData.GuideMaterialId;
                var productInfo = ScratchIDEProxy.DataManagerInstance().Materials.GetProductByMaterialId(guideMaterialId);
                 if (productInfo != null && !productInfo.isHad &&
                     !ScratchIDEProxy.DataManagerInstance().IDEData.IsStepCompleted(DataIDE.IDEGuideStep.HAS_CHARACTER_WORK) &&
                     1 <= DataUser.GlobalTotalCoin)
                {
                    _materialGuide.visible = true;
                    var properties = appProxy.BuildCommonTrackProperties();
                    SensorsDataAPI.Track("paidcharacter_guide_show", properties);
                }
            }
        }

        private GGroup _materialGuide;

        private void OnFillListItem(int index, GObject obj)
        {
            var objCom = obj.asCom;
            var creation = creations[index];
            objCom.GetController("status").SetSelectedPage(statusSuccess);
            objCom.GetController("state").SetSelectedPage(creation.dev ? "dev" : "normal");
            objCom.GetController("type").selectedIndex = (int) creation.type;
            objCom.GetChild("title").asTextField.text = creation.name;
            objCom.GetChild("desc").asTextField.text = creation.desc;
            // Places the guide 100 px left of the Scratch cell's x while keeping its own y.
            if (creation.type == HomepageCreationModel.Type.Scratch)
            {
                var pos = _materialGuide.position;
                _materialGuide.position = new UnityEngine.Vector2(obj.position.x - 100, pos.y);
            }
            // A show event is tracked each time a cell is rendered, so every SetContent reports
            // all entries again.
            UniversalEventTrack.TrackCodingMajorCreationShow(creation);
        }

        private void OnClickListItem(EventContext context)
        {
            var proxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            if (!proxy.model.AllowNavigate("FreeCreation"))
                return;
            var idx = list.GetChildIndex(context.data as GObject);
            // Skips clicks that cannot be mapped to a creation entry.
            if (idx != -1 && idx < creations.Length)
            {
                var item = creations[idx];
                UniversalEventTrack.TrackCodingMajorCreationClick(item);
                HotLog.LogTrack(nameof(HomepageCreationItem), $"Click 自由创作：{item.name}, dev:{item.dev}");
                if (item.dev)
                {
                    Facade.ShowHint("敬请期待");
                }
                else
                {
                    // The guide click is tracked only when the guide was visible and the clicked
                    // entry is Scratch; navigation happens either way.
                    if (_materialGuide.visible && item.type==HomepageCreationModel.Type.Scratch)
                    {
                        var properties = appProxy.BuildCommonTrackProperties();
                        SensorsDataAPI.Track("paidcharacter_guide_click", properties);
                    }
                    Facade.NavigateView("FreeCreation.Universal", item);
                }
            }
        }
    }
}

/*
 * Builds the homepage extension row, a horizontal list whose children follow the module order. The
 * live, special and creation items are added at construction. SetContent puts either the typing
 * game or the online-judge item at slot 1, depending on the recommended unit's subject. It then
 * sizes items evenly and turns on touch scrolling only when the content overflows. It also pins
 * the material guide over the creation item and reports the exposed module names. The guide's
 * visibility is decided on each coin change, and the coin subscription lives between Activate and
 * Deactivate.
 */
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using Scripts.Application;

namespace Scripts.Hotfix {
    internal class HomepageExtensionModule : StatusItem {
        /// <summary>
        /// Used when the scale is below 1: the root is laid out at this size and then scaled as a
        /// whole.
        /// </summary>
        public static Vector2 DESIGN_SIZE = new Vector2(1560, 197);
        
        /// <summary>
        /// Created once but not added here; SetContent inserts one of them into the list.
        /// </summary>
        private HomepageOJItemQuest _ojItem;
        private HomepageTypingGameQuest _typingGame;
        
        private GList _moduleList;
        private GGroup _materialGuide;
        private AppProxy _appProxy;

        public HomepageExtensionModule(GComponent root) : base(root) {
            _moduleList = root.GetChild("list").asList;
            _materialGuide = root.GetChild("material_guide").asGroup;
            
            _ojItem = new HomepageOJItemQuest();
            _typingGame = new HomepageTypingGameQuest();

            Add(new HomepageLiveItemQuest());
            Add(new HomepageSpecialItemQuest());
            Add(new HomepageCreationQuest());
        }

        public override void Activate() {
            base.Activate();
            
            // Unsubscribing first keeps one handler even if Activate runs twice without
            // Deactivate.
            IDEGUI.Data.DataUser.onCoinChange -= OnCoinChange;
            IDEGUI.Data.DataUser.onCoinChange += OnCoinChange;
            _materialGuide.visible = false;
            
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
        }

        public override void Deactivate() {
            base.Deactivate();
            
            IDEGUI.Data.DataUser.onCoinChange -= OnCoinChange;
        }

        public override void SetStatus(IProxy proxy, RequestTask.Status status) {
            base.SetStatus(proxy, status);
        }
        
        /// <summary>
        /// Each change to the modules is mirrored in the list, so list order matches module order.
        /// </summary>
        public override void Add(ModuleItem item) {
            base.Add(item);
            _moduleList.AddChild(item.View);
        }

        public override void AddModuleAt(ModuleItem item, int index) {
            base.AddModuleAt(item, index);
            _moduleList.AddChildAt(item.View, index);
        }

        public override void Remove(ModuleItem item) {
            _moduleList.RemoveChild(item.View);
            base.Remove(item);
        }

        protected override void SetContent(IProxy proxy) {
            var homepageProxy = proxy as HomepageProxy;
            var recommendModel = homepageProxy.GetRecommendLevel();
            
            // Takes out whichever item an earlier SetContent inserted before picking one again.
            Remove(_typingGame);
            Remove(_ojItem);
            // Subject 17 or 1 selects the typing game. Inserting at 1 gives the order live,
            // typing/OJ, special, creation.
            if (recommendModel != null && (recommendModel.unitData.unitUser.subjectId == 17 || recommendModel.unitData.unitUser.subjectId == 1)) {
                AddModuleAt(_typingGame, 1);
                _typingGame.SetStatus(proxy, RequestTask.Status.Success);
            } else {
                AddModuleAt(_ojItem, 1);
                _ojItem.SetStatus(proxy, RequestTask.Status.Success);
            }

            Get<HomepageLiveItemQuest>().SetStatus(proxy, RequestTask.Status.Success);
            Get<HomepageSpecialItemQuest>().SetStatus(proxy, RequestTask.Status.Success);
            Get<HomepageCreationQuest>().SetStatus(proxy, RequestTask.Status.Success);
            UpdateListItemSize();
            // Drag scrolling is enabled only when the content is wider than the visible area.
            _moduleList.scrollPane.touchEffect = _moduleList.scrollPane.contentWidth > _moduleList.scrollPane.viewWidth;
            _moduleList.EnsureBoundsCorrect();

            var component = Get<HomepageCreationQuest>().View;
            // Starts from the list origin plus the creation item's offset, moved 62 units on y.
            // The Left_Left relation then keeps it aligned as the creation item moves.
            _materialGuide.position = _moduleList.position + component.position + Vector3.up * 62;
            _materialGuide.relations.ClearAll();
            _materialGuide.AddRelation(component, RelationType.Left_Left);
            // Sets the initial visibility from the current coin total, without waiting for a
            // change.
            OnCoinChange(IDEGUI.Data.DataUser.GlobalTotalCoin);
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            var moduleNames = new List<string>();
            foreach (var module in modules) {
                moduleNames.Add(module.Name);
            }
            courseProxy.LearningProxy.TrackExtensionModuleExpose(moduleNames.ToArray());
        }

        public void ScaleContent(float scale) {
            if (scale < 1f) {
                root.size = DESIGN_SIZE;
                root.scale = Vector2.one * scale;
            } else {
                root.width = root.parent.width;
                root.scale = Vector2.one;
            }
        }

        private void UpdateListItemSize() {
            var width = _moduleList.width;
            var numChild = _moduleList.numChildren;
            // Splits the width evenly after the gaps. Example: 1560 wide, 4 items and a gap of 20
            // give (1560 - 60) / 4 = 375 each.
            var itemWidth = (width - (numChild - 1) * _moduleList.columnGap) / numChild;
            for (var i = 0; i < numChild; i++) {
                _moduleList.GetChildAt(i).width = itemWidth;
            }
        }

        private void OnCoinChange(int coinNum) {
            // Hidden unless every check passes. Only whitelisted users without the guide material
            // and with the simulator step unfinished get further.
            _materialGuide.visible = false;
            if (!_appProxy.IsInWhiteList) {
                return;
            }
            var guideMaterialId = ScratchIDEProxy.DataManagerInstance().IDEData.GuideMaterialId;
            var productInfo = ScratchIDEProxy.DataManagerInstance().Materials.GetProductByMaterialId(guideMaterialId);
            if (productInfo != null && !productInfo.isHad) {
                if (!ScratchIDEProxy.DataManagerInstance().IDEData.IsStepCompleted(IDEGUI.Data.DataIDE.IDEGuideStep.Simulator_1)) {
                    // Reads the global total, not the argument, and needs at least one coin before
                    // showing and tracking the guide.
                    if (1 > IDEGUI.Data.DataUser.GlobalTotalCoin) {
                        return;
                    }
                    _materialGuide.visible = true;
                    var properties = _appProxy.BuildCommonTrackProperties(true);
                    SensorsAnalytics.SensorsDataAPI.Track("paidcharacter_guide_show", properties);
                }
            }
        }
    }
}

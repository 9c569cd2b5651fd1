/*
 * Builds a three-level FairyGUI tree of templates, levels and units from a catalogue list, and
 * tracks one selected unit by its template, level and unit ids. InitItemsEx rebuilds the nodes and
 * installs a renderer that sizes each row and paints its selected state. It then selects the first
 * unit it found through SetClickData. SetClickData and item clicks write the shared tempId,
 * levelId and unitId and report them through onChange. RefreshAll then repaints every shown row by
 * asking IsBelongBranchSelected whether that row's subtree holds the selected unit, and Expand
 * opens only the folders on the selected unit's path.
 */
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Patterns;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class MistakeLeftComboxEx
    {
        protected GTree mTree;    
        /// <summary>
        /// Receives (levelId, unitId, tempId, levelSequence) of the newly selected unit, in that
        /// order, which differs from the field order below.
        /// </summary>
        public System.Action<int, int, int, int> onChange;
        public System.Action<int, int> onClickLevel;
        public System.Action onClickLevelEx;
        public System.Action onClickUnit;

        private AppProxy mAppProxy;

        private GGraph bg1;
        private GGraph bg2;

        protected virtual string tempUrl => "ui://Morton/new_leftCombox_item";
        protected virtual string levelUrl => "ui://Morton/new_leftCombox_item_1";
        protected virtual string unitUrl => "ui://Morton/new_leftCombox_item_leaf";

        /// <summary>
        /// Current selection; each is -1 until a unit is chosen, and is compared against the
        /// UnitInfo of unit rows.
        /// </summary>
        public int tempId = -1;
        public int levelId = -1;
        public int unitId = -1;

        /// <summary>
        /// First unit node met in build order; InitItemsEx selects it once the tree is built.
        /// </summary>
        private TempData firstData = null;

        private MistakeSourceType _sourceType = MistakeSourceType.Default;
        /// <summary>
        /// Expects the component to hold a GTree named "new_list" and graphs "bg1" and "bg2". The
        /// backgrounds start hidden and are shown only once data arrives, and every item click
        /// routes to __clickItem.
        /// </summary>
        public MistakeLeftComboxEx(GComponent combox,MistakeSourceType sourceType)
        {
            _sourceType = sourceType;
            mTree = combox.GetChild("new_list") as GTree;
            mTree.onClickItem.Set(__clickItem);

            bg1 = combox.GetChild("bg1").asGraph;
            bg2 = combox.GetChild("bg2").asGraph;
            bg1.visible = false;
            bg2.visible = false;

            mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
        }

        public virtual void InitItemsEx(List<MistakeTempCatalogue> _datas)
        {
            // Clearing the root and firstData makes a repeat call replace the old tree rather than
            // append to it, and moves the selection to the new data's first unit.
            firstData = null;
            
            mTree.rootNode.RemoveChildren(0,-1);
            GTreeNode rootNode = mTree.rootNode;
            
            // Runs for each displayed node, so row heights follow the expand state. The extra
            // height chosen below is added on top of the component's sourceHeight.
            mTree.treeNodeRender = delegate (GTreeNode node, GComponent component) {
                if (node.data != null) {
                    TempData data = (TempData)node.data;

                    UpdateNodeText(node);

                    component.data = data;
                    float sHeight = component.sourceHeight;
                    float height = 0;

                    if (data.uiLevel == 1)
                    {
                        //需求是第三方地图第一个根节点不需要高度
                        bool isFirstNode = node.parent == mTree.rootNode && mTree.rootNode.GetChildIndex(node) == 0;
                        if (isFirstNode) { }
                        else
                        {
                            height = 32f;
                        }
                    }
                    else if (data.uiLevel == 2) {
                        // Level rows get 16 extra when expanded and 24 when collapsed.
                        height = node.expanded ? 16 :24;
                    }
                    else if (data.uiLevel == 3) {
                        // A unit that is the last child of its level gets 24, any other unit 16.
                        height = node.parent != null && node.parent.GetChildIndex(node) == node.parent.numChildren - 1 ? 24 : 16;
                    }
                    
                    // A row is the last visible one when it is not an open, non-empty folder and
                    // it and each ancestor are the last child of their parent; it then gets 56
                    // instead. For example, the last unit under the last level of the last
                    // template.
                    bool isLastLeaf = true;
                    if (node.isFolder && node.expanded && node.numChildren > 0) {
                        isLastLeaf = false;
                    }
                    else {
                        for (GTreeNode p = node; p.parent != null; p = p.parent) {
                            if (p.parent.GetChildIndex(p) != p.parent.numChildren - 1) {
                                isLastLeaf = false;
                                break;
                            }
                        }
                    }
                    if (isLastLeaf) {
                        height = 56;
                    }
                    
                    component.height = sHeight + height;
                    RefreshItem(data, node);
                }
            };
            // Both backgrounds show only when at least one template is passed.
            bg1.visible = _datas.Count > 0;
            bg2.visible = _datas.Count > 0;
            for (int i = 0; i < _datas.Count; i++)
            {
                GTreeNode n1 = new GTreeNode(true, tempUrl);
                TempData data1 = new TempData();
                data1.name = _datas[i].templateName;
                data1.tempId = _datas[i].templateId;
                data1.uiLevel = 1;
                n1.data = data1;
                // A template with id 0 gets no row of its own: n1 becomes the root, so its levels
                // sit at top level beside the other templates' rows.
                if (data1.tempId == 0) {
                    n1 = rootNode;
                }else
                    rootNode.AddChild(n1);

                List<LevelCatalogue> levelCatalog = _datas[i].levelCatalogues;
                for (int j = 0; j < levelCatalog.Count; j++) {
                    
                    GTreeNode n2 = new GTreeNode(true, levelUrl);
                    TempData data2 = new TempData();
                    data2.name = levelCatalog[j].levelName;
                    data2.levelId = levelCatalog[j].levelId;
                    data2.tempId = _datas[i].templateId;
                    data2.uiLevel = 2;
                    n2.data = data2;
                    n1.AddChild(n2);

                    List<UnitInfo> unitCatalog = levelCatalog[j].unitInfos;
                    for (int k = 0; k < unitCatalog.Count; k++) {
                        GTreeNode n3 = new GTreeNode(false, unitUrl);
                        
                        TempData data3 = new TempData();
                        // Prefers unitShowName and falls back to unitName when the show name is
                        // null or empty.
                        data3.name = !string.IsNullOrEmpty(unitCatalog[k].unitShowName)?
                            unitCatalog[k].unitShowName:unitCatalog[k].unitName;
                        data3.uiLevel = 3;
                        data3.unitInfo = unitCatalog[k];
                        n3.data = data3;
                        n2.AddChild(n3);
                        
                        if (firstData == null) {
                            firstData = data3;
                        }
                    }
                }
            }
            // When no unit exists anywhere, nothing is selected and onChange is not raised.
            if (firstData != null) {
                SetClickData(firstData);
            }
        }

        /// <summary>
        /// Overridable hook; the base version shows TempData.name as the row text.
        /// </summary>
        protected virtual void UpdateNodeText(GTreeNode node)
        {
            TempData data = (TempData)node.data;
            node.text = data.name;
        }

        /// <summary>
        /// Needs a unit node, since it reads data.unitInfo. It raises onChange even when the ids
        /// are unchanged, then repaints and re-expands each top-level branch.
        /// </summary>
        public void SetClickData(TempData data) {
            tempId = data.unitInfo.templateId;
            levelId = data.unitInfo.levelId;
            unitId = data.unitInfo.unitId;
            onChange?.Invoke(levelId,unitId,tempId,data.unitInfo.levelSequence);
            RefreshAll();

            for (int i = 0; i < mTree.rootNode.numChildren; i++)
            {
                Expand(mTree.rootNode.GetChildAt(i));
            }
        }

        /// <summary>
        /// Recursively opens a folder only if its subtree holds the selected unit and closes it
        /// otherwise. Children of a closed folder are not visited, so they keep their previous
        /// state.
        /// </summary>
        private void Expand(GTreeNode node)
        {
            if (!node.isFolder) return;
            node.expanded = IsBelongBranchSelected(node);
            if (node.expanded)
            {
                for (int i = 0; i < node.numChildren; i++)
                {
                    GTreeNode child = node.GetChildAt(i);
                    Expand(child);
                }
            }
        }
        /// <summary>
        /// A unit click always fires onClickUnit, then returns early if that unit is already
        /// selected, so onChange fires only on a real change. A click on a template or level row
        /// fires onClickLevelEx and leaves the selection and expansion as they are.
        /// </summary>
        private void __clickItem(EventContext context) {
            GObject component = (GObject)context.data;
            TempData data = (TempData)component.data;
            if (data != null)
            {
                if (data.unitInfo != null)
                {
                    onClickUnit?.Invoke();
                    if (tempId == data.unitInfo.templateId && levelId == data.unitInfo.levelId && unitId == data.unitInfo.unitId) {
                        return;
                    }
                    tempId = data.unitInfo.templateId;
                    levelId = data.unitInfo.levelId;
                    unitId = data.unitInfo.unitId;
                    onChange?.Invoke(levelId,unitId,tempId, data.unitInfo.levelSequence);
                }
                else
                {
                    onClickLevelEx?.Invoke();
                }

                RefreshAll();
            }
        }
        /// <summary>
        /// Expects node.cell to be set, which holds for a node that is currently shown. The "color"
        /// controller index 1 marks the selected branch and 0 marks all others, and only unit rows
        /// show the "confirm" mark.
        /// </summary>
        protected virtual void RefreshItem(TempData data, GTreeNode node) {
            GComponent com = node.cell;
            bool isSelect = false;
            
            isSelect = IsBelongBranchSelected(node);

            if (data.uiLevel == 3)
            {
                com.asCom.GetChild("confirm").visible = isSelect;
            }
            Controller controller2 = com.asCom.GetController("color");
            controller2.selectedIndex = isSelect ? 1 : 0;
        }
        
        /// <summary>
        /// Depth-first search: true if this node's unit matches all three selected ids or any
        /// descendant does. Template and level rows carry no unitInfo, so they answer only through
        /// their children.
        /// </summary>
        private bool IsBelongBranchSelected(GTreeNode node)
        {
            TempData data = node.data as TempData;
            bool isSelf = data != null && data.unitInfo != null && data.unitInfo.templateId == tempId && data.unitInfo.levelId == levelId && data.unitInfo.unitId == unitId;
            if (isSelf) return true;
            
            for (int i = 0; i < node.numChildren; i++)
            {
                GTreeNode child = node.GetChildAt(i);
                if (IsBelongBranchSelected(child))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the tree's current child objects and reads the TempData that the renderer stored
        /// in each one's data.
        /// </summary>
        private void RefreshAll() {
            GObject[] items = mTree.GetChildren();
            for (int j = 0; j < items.Length; j++) {
                GComponent componentTemp = items[j].asCom;
                TempData data = (TempData)items[j].data;
                RefreshItem(data,items[j].treeNode);
            }
        }

        /// <summary>
        /// Empties the tree and hides the backgrounds; the selection ids and callbacks are kept.
        /// </summary>
        public void Dispose()
        {
            mTree.rootNode.RemoveChildren(0,-1);
            firstData = null;
            
            bg1.visible = false;
            bg2.visible = false;
        }

        /// <summary>
        /// Per-node payload: uiLevel is 1 for templates, 2 for levels and 3 for units, and only
        /// units carry unitInfo.
        /// </summary>
        public class TempData
        {
            public string name;
            public UnitInfo unitInfo;
            public int tempId = 0;
            public int levelId = 0;
            public int unitId = 0;
            public int uiLevel = -1;
        }
    }
}

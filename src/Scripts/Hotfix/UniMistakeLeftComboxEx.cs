/*
 * Adapts the mistake tree side panel to the universal item resources. After the base InitItemsEx
 * fills the tree, it records the last unit of each level catalogue as a final unit and locks and
 * expands level-1 nodes. Level-3 cells switch to the final style when their unit is in that list,
 * and RefreshItem applies the style again whenever a node is refreshed. The top and bottom masks
 * follow the scroll position through the scroll handler registered in the constructor.
 */
using FairyGUI;
using Scripts.Application;
using System.Collections.Generic;
using Un=UnityEngine;

namespace Scripts.Hotfix
{
    public class UniMistakeLeftComboxEx : MistakeLeftComboxEx
    {
        private GObject topMask;
        private GObject bottomMask;

        protected override string tempUrl => "ui://Universal/new_leftCombox_item";
        protected override string levelUrl => "ui://Universal/new_leftCombox_item_1";
        //叶子节点
        protected override string unitUrl => "ui://Universal/new_leftCombox_item_leaf";

        /// <summary>
        /// Rebuilt on each InitItemsEx call; every IsFinalUnit lookup scans the whole list.
        /// </summary>
        private List<UnitInfo> finalUnits = new List<UnitInfo>();

        public UniMistakeLeftComboxEx(GComponent combox, MistakeSourceType sourceType) : base(combox, sourceType) 
        {
            topMask = combox.GetChild("topmask");
            bottomMask = combox.GetChild("bottommask");

            mTree.scrollPane.onScroll.Add(UpdateListMask);
        }


        public override void InitItemsEx(List<MistakeTempCatalogue> _datas)
        {
            base.InitItemsEx(_datas);
            finalUnits.Clear();
            for (var i = 0; i < _datas.Count; i++)
            {
                var tempCatalogue = _datas[i];
                for (var l = 0; l < tempCatalogue.levelCatalogues.Count; l++)
                {
                    // An empty level catalogue adds nothing; otherwise its last unit (index ^1) is
                    // the final one.
                    if(tempCatalogue.levelCatalogues[l].unitInfos.Count>0)
                        finalUnits.Add(tempCatalogue.levelCatalogues[l].unitInfos[^1]);
                }
            }
            // Styles only the cells that are in the tree right now; RefreshItem styles cells that
            // are refreshed later.
            var nodes = mTree.GetChildren();
            for(int i=0;i<nodes.Length;i++)
            {
                var cell = nodes[i].asCom;
                var data = (TempData)nodes[i].data;
                cell.touchable = true;
                if (data.uiLevel == 1)
                {
                    cell.touchable = false;
                    // Level-1 nodes stay expanded and cannot be clicked.
                    cell.treeNode.expanded = true;
                }
                else if (data.uiLevel == 3)
                {
                     cell.GetController("final").selectedIndex = IsFinalUnit(data.unitInfo) ? 1 : 0;
                }
                
            }

            // Recomputes the masks for the new content, since the scroll handler runs only when
            // the tree scrolls.
            UpdateListMask();
        }

        protected override void UpdateNodeText(GTreeNode node)
        {
            var data = (TempData)node.data;
            if (data.uiLevel == 1)
            {
                // Level-1 names are shortened by GetConstrainedString with limit 18; other levels
                // keep the base text.
                node.text = UniversalUtils.GetConstrainedString(data.name,18);
            }
            else
            {
                base.UpdateNodeText(node);
            }
            
        }

        protected override void RefreshItem(TempData data, GTreeNode node)
        {
            base.RefreshItem(data, node);
            if (data.uiLevel == 3)
            {
                GComponent cell = node.cell;
                
                cell.GetController("final").selectedIndex = IsFinalUnit(data.unitInfo) ? 1 : 0;
            }

        }

        /// <summary>
        /// With scrollable content, the top mask shows once scrolled away from the top (percY &gt;
        /// 0) and the bottom mask until the end is reached (percY &lt; 1); content that fits hides
        /// both.
        /// </summary>
        void UpdateListMask()
        {
            if(mTree.scrollPane.contentHeight > mTree.scrollPane.viewHeight)
            {
                var percent = mTree.scrollPane.percY;
                topMask.visible = percent > 0;
                bottomMask.visible = percent < 1 ;
            }
            else
            {
                topMask.visible = false;
                bottomMask.visible = false;
            }
            

        }

        private bool IsFinalUnit(UnitInfo unit)
        {
            // A null unit is never treated as final.
            if (unit == null)
                return false;
            return finalUnits.Contains(unit);
        }
    }
}

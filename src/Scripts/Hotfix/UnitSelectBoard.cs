/*
 * Extends the base combox's three-level tree (template, level, unit) for unit selection.
 * InitItemsEx lets the base build the tree, records the last unit of each level, then locks and
 * expands level-1 cells and flags final units on level-3 cells. UpdateNodeText and RefreshItem
 * keep node text and the "final" flag consistent when the base redraws nodes. SwitchSiblingUnit
 * and GetCurrentLeafNodeProgress walk the whole node tree depth-first. Both match level-3 nodes
 * against the base's current tempId, levelId and unitId.
 */
using System.Collections.Generic;
using FairyGUI;

namespace Scripts.Hotfix
{
    public class UnitSelectBoard : MistakeLeftComboxEx
    {
        protected override string tempUrl => "ui://Universal/unit_select_node_1";

        protected override string levelUrl => "ui://Universal/unit_select_node_2";

        protected override string unitUrl => "ui://Universal/unit_select_node_3";

        /// <summary>
        /// Rebuilt on each InitItemsEx call and checked by IsFinalUnit through List.Contains.
        /// </summary>
        private List<UnitInfo> finalUnits = new List<UnitInfo>();

        public UnitSelectBoard(GComponent combox, MistakeSourceType sourceType) : base(combox, sourceType)
        {

        }
        public override void InitItemsEx(List<MistakeTempCatalogue> _datas)
        {
            base.InitItemsEx(_datas);

            // 找出每个挑战最后一个关卡
            finalUnits.Clear();
            for (int i = 0; i < _datas.Count; i++)
            {
                MistakeTempCatalogue temp = _datas[i];
                for (int j = 0; j < temp.levelCatalogues.Count; j++)
                {
                    // Levels with no units are skipped. For a level with units [a, b, c], only c
                    // is added.
                    if (temp.levelCatalogues[j].unitInfos.Count > 0)
                        finalUnits.Add(temp.levelCatalogues[j].unitInfos[temp.levelCatalogues[j].unitInfos.Count - 1]);
                }
            }
            // This visits only the cells that currently exist as children of the tree component,
            // not every node in the tree.
            GComponent com = mTree as GComponent;
            GObject[] _gObjectList = com.GetChildren();
            for (int i = 0; i < _gObjectList.Length; i++)
            {
                GComponent _gComponent = _gObjectList[i].asCom;
                // Every child is expected to carry TempData, because tempData.uiLevel is read
                // without a null check.
                TempData tempData = _gObjectList[i].data as TempData;
                // Every cell is made touchable first, so only the level-1 cells end up locked.
                // Those cells are also expanded so that their children are shown.
                _gComponent.touchable = true;
                if (tempData.uiLevel == 1)
                {
                    _gComponent.touchable = false;
                    _gComponent.treeNode.expanded = true;
                }
                else if (tempData.uiLevel == 3)
                {
                    // Page 1 of the "final" controller marks the last unit of its level, and page
                    // 0 marks any other unit.
                    _gComponent.GetController("final").selectedIndex = IsFinalUnit(tempData.unitInfo) ? 1 : 0;
                }
            }
        }

        protected override void UpdateNodeText(GTreeNode node)
        {
            TempData tempData = node.data as TempData;
            // Level 2 takes the base text first, then overwrites both the node text and the cell
            // text with its name. The base text is therefore kept only for level 3.
            if (tempData.uiLevel == 1)
            {
                node.text = tempData.name;
            }
            else
            {
                base.UpdateNodeText(node);
            }
            if (tempData.uiLevel == 2)
            {
                node.text = tempData.name;
                node.cell.text = tempData.name;
            }
        }

        protected override void RefreshItem(TempData data, GTreeNode node)
        {
            base.RefreshItem(data, node);
            // The final marker is reapplied each time the base refreshes a level-3 cell.
            if (data.uiLevel == 3)
            {
                GComponent component = node.cell;
                component.GetController("final").selectedIndex = IsFinalUnit(data.unitInfo) ? 1 : 0;
            }
        }

        private bool IsFinalUnit(UnitInfo unit)
        {
            if (unit == null)
                return false;
            return finalUnits.Contains(unit);
        }

        /// <summary>
        /// 切换同一关卡下的兄弟节点（上一题/下一题）
        /// </summary>
        /// <param name="isNext">true为下一题，false为上一题</param>
        public void SwitchSiblingUnit(bool isNext)
        {
            // Without a tree or root node, this does nothing.
            if (mTree == null || mTree.rootNode == null)
                return;

            // 收集当前关卡下的所有第3层节点
            List<TempData> siblingUnits = new List<TempData>();
            CollectSiblingUnits(mTree.rootNode, ref siblingUnits);

            if (siblingUnits.Count > 0)
            {
                // 找到当前关卡下的当前节点索引
                int currentIndex = siblingUnits.FindIndex(d => d.unitInfo.unitId == unitId);

                if (currentIndex != -1)
                {
                    // 根据方向切换到前一个或后一个节点
                    int targetIndex = isNext ? currentIndex + 1 : currentIndex - 1;

                    // 确保目标索引在有效范围内
                    if (targetIndex >= 0 && targetIndex < siblingUnits.Count)
                    {
                        SetClickData(siblingUnits[targetIndex]);
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// 递归收集当前关卡下的所有题目节点
        /// </summary>
        private void CollectSiblingUnits(GTreeNode node, ref List<TempData> siblingUnits)
        {
            TempData data = node.data as TempData;
            if (data != null && data.uiLevel == 3 && data.unitInfo != null)
            {
                // The traversal is pre-order, so the list follows the tree's child order under the
                // current tempId and levelId.
                if (data.unitInfo.templateId == tempId && data.unitInfo.levelId == levelId)
                {
                    siblingUnits.Add(data);
                }
            }

            for (int i = 0; i < node.numChildren; i++)
            {
                CollectSiblingUnits(node.GetChildAt(i), ref siblingUnits);
            }
        }
        
        /// <summary>
        /// 获取当前叶子节点进度（用于题目信息显示）
        /// </summary>
        /// <param name="currentIndex">当前索引（0-based），-1表示未找到</param>
        /// <param name="totalCount">总数</param>
        /// <param name="levelName">当前关卡名称</param>
        /// <param name="unitName">当前题目名称</param>
        public void GetCurrentLeafNodeProgress(out int currentIndex, out int totalCount, out string levelName, out string unitName)
        {
            // These are the defaults returned when there is no tree: index -1, count 0 and empty
            // names.
            currentIndex = -1;
            totalCount = 0;
            levelName = string.Empty;
            unitName = string.Empty;

            if (mTree == null || mTree.rootNode == null)
                return;

            int count = 0;
            int foundIndex = -1;
            string foundLevelName = string.Empty;
            string foundUnitName = string.Empty;
            
            // 递归遍历所有叶子节点
            TraverseLeafNodes(mTree.rootNode, ref foundIndex, ref count, ref foundLevelName, ref foundUnitName);
            
            currentIndex = foundIndex;
            totalCount = count;
            levelName = foundLevelName;
            unitName = foundUnitName;
        }

        /// <summary>
        /// 递归遍历节点树，统计所有叶子节点
        /// </summary>
        private void TraverseLeafNodes(GTreeNode node, ref int foundIndex, ref int count, ref string foundLevelName, ref string foundUnitName)
        {
            TempData data = node.data as TempData;
            if (data != null)
            {
                // 找到当前包含unitId的父节点（关卡节点）
                if (data.uiLevel == 2 && data.tempId == tempId && data.levelId == levelId)
                {
                    foundLevelName = data.name;
                }
                if (data.uiLevel == 3 && data.unitInfo != null && data.unitInfo.levelId == levelId
                                        && data.unitInfo.templateId == tempId)
                {
                    // 如果是目标题目，记录信息
                    if (data.unitInfo.unitId == unitId)
                    {
                        // foundIndex takes count before it is incremented, which gives a 0-based
                        // position. For example, the third matching leaf gets index 2, and if five
                        // leaves match, count ends at 5, so a caller can show 3/5.
                        foundIndex = count;
                        foundUnitName = data.name; // 叶子节点的name就是题目名称
                    }
                    count++;  
                }
            }

            // 遍历子节点
            for (int i = 0; i < node.numChildren; i++)
            {
                TraverseLeafNodes(node.GetChildAt(i), ref foundIndex, ref count, ref foundLevelName, ref foundUnitName);
            }
        }
    }
}

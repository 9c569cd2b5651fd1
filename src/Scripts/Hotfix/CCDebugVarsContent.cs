/*
 * Drives a debugger panel with two FairyGUI trees, one for current locals and one for watched
 * expressions, split by a middle line the user can drag. UpdateVars passes each snapshot to
 * SetVarTree and SetMonitorTree. Each saves the live tree's expand states into its "New"
 * dictionary, moves that to the "old" slot, clears the tree and rebuilds it through recursive
 * AddChildVar, which reuses old expand states and fills the new dictionary. Render callbacks fill
 * labels, fit widths and wire watch buttons and drag-to-reorder. Watched names sit in MonitorKeys,
 * saved to PlayerPrefs per question id. The constructor must run first, since it resolves child
 * components and installs the callbacks.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using VeryFS.Utilities.Async;
using FairyGUI;
using System.Linq;
using VariableInfo = Scripts.Hotfix.CppCloudCompilationDef.VariableInfo;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Keeps two pairs of old/new dictionaries keyed by each row's Key. The "New" dictionary
    /// describes the tree on screen; at the next refresh it is re-captured from the live nodes and
    /// becomes the "old" one, which supplies expand states and tells which variables are new.
    /// </summary>
    public class CCDebugVarsContent
    {
        public GComponent debugRoot;
        private Controller hasMonitorCtrl;
        public GTree ccDebugVarTree;
        public GTree ccDebugMonitorTree;
        private GButton btnFoldVars;
        private GButton btnFoldMonitors;
        private GGraph midLine;
        private GComponent FoldTips;
        private GComponent InfoTips;
        private GTextField textFiledWidthCalc;
        /// <summary>
        /// Set only when the fold tip is actually shown. While it stays false, every variable
        /// refresh looks for a foldable top-level row to attach the tip to.
        /// </summary>
        private bool hasCheckShowFoldTips = false;
        /// <summary>
        /// For variable rows the Key equals the row name, including element rows such as "arr[0]",
        /// so lookups by variable name hit top-level entries directly.
        /// </summary>
        public Dictionary<string, VariableItemData> oldVarItemDataDict = new Dictionary<string, VariableItemData>();
        private Dictionary<string, VariableItemData> NewVarItemDataDict = new Dictionary<string, VariableItemData>();
        /// <summary>
        /// Monitor dictionaries use keys of the form "name depth" (for example "x 1"), built the
        /// same way in AddMonitorItemToGTree and AddChildVar.
        /// </summary>
        private Dictionary<string, VariableItemData> oldMonitorItemDataDict = new Dictionary<string, VariableItemData>();
        private Dictionary<string, VariableItemData> NewMontorItemDataDict = new Dictionary<string, VariableItemData>();
        /// <summary>
        /// Holds the selected variable row's Name. That equals its Key, so FindNodeByKey can find
        /// it again after a rebuild.
        /// </summary>
        private string lastSelectVarNodeName = null;
        /// <summary>
        /// Holds the selected monitor row's Key (with the depth suffix), which is the form
        /// FindNodeByKey compares.
        /// </summary>
        private string lastSelectMonitorNodeName = null;
        /// <summary>
        /// Middle line position used whenever both areas are open. It starts at half the panel
        /// height and DragEnd overwrites it with the user's last drop position.
        /// </summary>
        private float oldMiddleLineY;

        private bool isDraging = false;
        /// <summary>
        /// Position of the dragged monitor row at drag start; the row snaps back here when a drop
        /// is cancelled.
        /// </summary>
        private Vector2 oldDragItemPos;
        private float dragLockedX;
        /// <summary>
        /// Clamp range for the dragged row's local y, computed in onDragStart so the row stays
        /// inside the monitor tree's visible area.
        /// </summary>
        private float dragMinY;
        private float dragMaxY;
        /// <summary>
        /// Pointer values in screen pixels with a top-left origin, as returned by
        /// GetPointerPosition; onDragMove divides by GRoot.contentScaleFactor to get UI units.
        /// </summary>
        private float dragPointerOffsetY;
        private float dragStartPointerY;
        /// <summary>
        /// Key of the row being dragged, read from comp.data. Traverse skips this row when testing
        /// overlaps, and the drop handler looks the row up by it.
        /// </summary>
        private string draggingItemKey;
        private CppNewCodeViewController viewCtrl;
        private CppCloudCompilationDef.DebuggerData currentData;
        private string currentFuncName;
        private GButton prevArrBtn;
        /// <summary>
        /// Ordered watched names. The order follows the monitor tree after a drag, and this list is
        /// what gets saved and sent to viewCtrl for evaluation.
        /// </summary>
        public List<string> MonitorKeys = new List<string>();
        /// <summary>
        /// Names that render with a "lock" button in the monitor tree and cannot be deleted there.
        /// </summary>
        public List<string> DefaultMonitorKeys = new List<string>();

        /// <summary>
        /// 设置监视变量的状态
        /// </summary>
        public void CCDebugSetMonitorInfo(bool hasMonitor, List<string> defaultMonitorKeys)
        {
            // Both lists are emptied first, so each call rebuilds them from the given defaults
            // plus the saved keys.
            MonitorKeys.Clear();
            DefaultMonitorKeys.Clear();
            if (hasMonitor)
            {
                // 切换状态
                hasMonitorCtrl.SetSelectedIndex(1);

                // Defaults go in first and saved keys are appended by getMonitorKeys. Distinct
                // keeps first occurrences, so defaults hold the leading places: defaults [a, b]
                // with saved [b, c] give [a, b, c].
                DefaultMonitorKeys.AddRange(defaultMonitorKeys);
                foreach (string key in DefaultMonitorKeys)
                {
                    MonitorKeys.Add(key);
                }

                getMonitorKeys();

                // 添加gtree节点
                foreach (string key in MonitorKeys)
                {
                    // Each key gets a depth-1 row showing the not-in-context text until the next
                    // debugger data replaces the monitor tree.
                    AddMonitorItemToGTree(key);
                }
            }
            else
            {
                hasMonitorCtrl.SetSelectedIndex(0);
            }
            // Reads the controller back, so the layout below follows whichever index was just set.
            if (hasMonitorCtrl.selectedIndex == 1)// 展示监视变量界面
            {
                // 设置分界线位置
                midLine.y = oldMiddleLineY;

                // 设置按钮状态
                btnFoldMonitors.selected = true;

                // 变量监视和普通变量一起切换
                // 1，任何一个按钮按下时，更新区域显示情况
                // 2，分界线按钮改变显式情况
                // 3，监视拖拽按钮控制可拖拽情况
                btnFoldVars.onClick.Set(UpdateVarAndMonitorArea);
                // Set replaces earlier handlers, so calling this method again does not stack click
                // handlers on the fold buttons.
                btnFoldMonitors.onClick.Set(UpdateVarAndMonitorArea);
            }
            else
            {
                // 普通变量展示完全
                // 移动分界线到最底下	
                midLine.y = debugRoot.height;
                // 分界线按钮改变显式情况
                btnFoldVars.onClick.Set(() =>
                {
                    // In single-area mode the fold button only toggles the variable tree; the
                    // middle line stays at the panel bottom.
                    ccDebugVarTree.visible = btnFoldVars.selected;
                });
            }
        }

        /// <summary>
        /// 监视item添加到Gtree
        /// </summary>
        public void AddMonitorItemToGTree(string monitorKey)
        {
            // Without a monitor tree the key stays in MonitorKeys but no row is created.
            if (ccDebugMonitorTree == null)
                return;

            VariableItemData item = new VariableItemData
            {
                Name = monitorKey,
                isexpand = false,
                IsMonitor = true,
                Deepth = 1,
                NameSuffix = "",
                Value = "不在当前语境中"
            };

            // Same "name depth" form that AddChildVar uses for monitor rows, so "x" becomes "x 1".
            // Selection restore and drag lookup depend on matching this exactly.
            item.Key = item.Name + " " + item.Deepth; // 特殊拼接key，赋值新变量的key
            NewMontorItemDataDict[item.Key] = item;

            // Built as a leaf row with no children; the value arrives only when SetMonitorTree
            // rebuilds the tree from debugger data.
            GTreeNode newChild = new GTreeNode(false);
            newChild.data = item;

            // 监视变量都直接根节点排好
            ccDebugMonitorTree.rootNode.AddChild(newChild);
        }

        # region

        /// <summary>
        /// 添加变量树节点位置提示
        /// </summary>
        private void OnccDebugVarTreeScroll()
        {
            // Scroll handler for the variable tree. FoldTips.data holds the row cell the tip
            // points at, stored by ShowFoldTips.
            if (FoldTips.visible && FoldTips.data != null)
            {
                GComponent node = FoldTips.data as GComponent;
                Vector2 p = node.LocalToGlobal(Vector2.zero);
                Vector2 local = FoldTips.parent.GlobalToLocal(p);
                // The tip is hidden once the row's vertical middle passes below the middle line or
                // its top rises above the tree's top. Clearing every scroll handler then stops
                // further tracking.
                if ((local.y + node.height / 2) > midLine.y || local.y < ccDebugVarTree.y)
                {
                    FoldTips.visible = false;
                    ccDebugVarTree.scrollPane.onScroll.Clear();
                }
                else
                {
                    // Puts the tip's bottom 16 px below the row's top. For a row at y 200 and a
                    // tip 60 high, the tip goes to y 156 and ends at 216.
                    FoldTips.y = local.y - FoldTips.height + 16;
                }
            }
        }

        /// <summary>
        /// 判断折叠提示是否展示
        /// </summary>
        private bool ShowFoldTips(GComponent obj)
        {
            // The PlayerPrefs flag makes this a one-time tip. When the flag is already set the
            // method returns true, so the caller's search loop ends at once. It returns false only
            // when the candidate row sits below the middle line, so the caller tries the next row.
            if (PlayerPrefs.GetInt("FirstCCDebugVarUnFold", 0) <= 0)
            {
                // Keeps the tip no wider than the panel.
                if (FoldTips.width >= debugRoot.width)
                    FoldTips.width = debugRoot.width;

                Vector2 p = obj.LocalToGlobal(Vector2.zero);
                Vector2 local = FoldTips.parent.GlobalToLocal(p);
                // 此时超过变量列表，不展示
                if ((local.y + obj.height / 2) > midLine.y)
                    return false;
                
                FoldTips.y = local.y - FoldTips.height + 16;
                FoldTips.data = obj;
                
                // The flag is written only once a suitable row is found, so a refresh with every
                // foldable row below the line leaves the tip for a later refresh.
                PlayerPrefs.SetInt("FirstCCDebugVarUnFold", 1);
                FoldTips.visible = true;
                hasCheckShowFoldTips = true;

                // 展示时添加观察，点击obj隐藏
                obj.onClick.Add(() => FoldTips.visible = false);
                ccDebugVarTree.scrollPane.onScroll.Add(OnccDebugVarTreeScroll);

                // 即刻消失按钮添加观察
                GButton btnClose = FoldTips.GetChild("btnClose").asButton;
                // Set replaces any earlier close handler, so repeated showings leave one.
                btnClose.onClick.Set(()=>FoldTips.visible = false);
            }
            return true;
        }
        #endregion

        #region 变量读取相关
        /// <summary>
        /// Child components are resolved by name from the given component, and DragMask and
        /// DragHotArea from its parent. The trees' render callbacks are installed here, before any
        /// data arrives, because every row fills its labels through them.
        /// </summary>
        public CCDebugVarsContent(CppNewCodeViewController viewCtrl, GComponent comp)
        {
            this.viewCtrl = viewCtrl;
            debugRoot = comp;
            hasMonitorCtrl = comp.GetController("hasMonitor");
            ccDebugVarTree = debugRoot.GetChild("varList") as GTree;
            textFiledWidthCalc = debugRoot.GetChild("textFiledWidthCalc").asTextField;
            ccDebugMonitorTree = debugRoot.GetChild("monitorList") as GTree;
            FoldTips = debugRoot.GetChild("foldTips") as GComponent;
            InfoTips = debugRoot.GetChild("infoTips") as GComponent;
            ccDebugVarTree.treeNodeRender = OnDebugVarTreeNodeRender;
            ccDebugMonitorTree.treeNodeRender = OnMonitorTreeNodeRender;
            btnFoldVars = comp.GetChild("btnVarFold").asButton;
            btnFoldMonitors = comp.GetChild("btnMonitorFold").asButton;
            midLine = comp.GetChild("middleLine").asGraph;
            // Default split at half the panel height until the user drags the line.
            oldMiddleLineY = debugRoot.height / 2;

            // Hover feedback on the fold buttons comes from each button's own "hover" controller:
            // page 1 on roll-over, page 0 on roll-out.
            btnFoldVars.onRollOver.Add(() =>
            {
                btnFoldVars.GetController("hover").selectedIndex = 1;
            });
            btnFoldVars.onRollOut.Add(() =>
            {
                btnFoldVars.GetController("hover").selectedIndex = 0;
            });
            btnFoldMonitors.onRollOver.Add(() =>
            {
                btnFoldMonitors.GetController("hover").selectedIndex = 1;
            });
            btnFoldMonitors.onRollOut.Add(() =>
            {
                btnFoldMonitors.GetController("hover").selectedIndex = 0;
            });

            // The variable area starts unfolded.
            btnFoldVars.selected = true;
            DragArea();
            SetGtreeItemClickCallBack();
        }
        public void UpdateVars( CppCloudCompilationDef.DebuggerData debuggerData)
        {
            // A null snapshot leaves both trees as they are.
            if (debuggerData == null)
                return;
            currentData = debuggerData;
            PreprocessDebuggerData(currentData);
        }

        /// <summary>
        /// Clears the trees and hides both tips but keeps MonitorKeys and the dictionaries. The
        /// next SetVarTree re-captures from the empty tree, so every variable then counts as new
        /// and flashes.
        /// </summary>
        public void Dispose()
        {
            currentData = null;
            ClearVarTree(ccDebugVarTree);
            ClearVarTree(ccDebugMonitorTree);
            if (FoldTips != null)
                FoldTips.visible = false;
            if (InfoTips != null)
                InfoTips.visible = false;
        }

        /// <summary>
        /// Only top-level rows are visited, and rows whose cell is null are skipped. Clearing
        /// showNewVarAnim keeps a later re-render from replaying the flash.
        /// </summary>
        private void StopAllVarNodeAnim()
        {
            for (int i = 0; i < ccDebugVarTree.rootNode.numChildren; i++)
            {
                GTreeNode node = ccDebugVarTree.rootNode.GetChildAt(i);
                if (node == null || node.cell == null) continue;
                GComponent comp = node.cell;
                VariableItemData itemData = node.data as VariableItemData;
                if (itemData == null) continue;
                // 停动画
                Transition ani = comp.GetTransition("newAnim");
                ani?.Stop();
                itemData.showNewVarAnim = false;
            }
        }

        //添加变量
        private void SetVarTree(GTree nowTree, Dictionary<string, List<VariableInfo>> Dictvars)
        {
            if (nowTree == null)
                return;
            // The previous selection is taken and cleared. It comes back only if a row with the
            // same key exists after the rebuild.
            string preSelectName = lastSelectVarNodeName;
            lastSelectVarNodeName = null;
            // Scroll position is read before the tree is cleared. It is restored at the end only
            // when the rebuilt tree has the same key sequence.
            float scrollPosY = ccDebugVarTree.scrollPane.posY;
            StopAllVarNodeAnim();
            // With no variables the tree is emptied, and the dictionaries and selection are left
            // without a restore.
            if (Dictvars == null || Dictvars.Count == 0)
            {
                ClearVarTree(nowTree);
                return;
            }

            // Must run before ClearVarTree, because it reads expand states and sibling positions
            // from the live nodes into NewVarItemDataDict.
            CaptureExpandStates(nowTree, NewVarItemDataDict);
            ClearVarTree(nowTree);
            // 变量筛选，跳过全局变量
            Dictionary<string, VariableInfo> VarDictvars = new Dictionary<string, VariableInfo>();
            foreach (var funcvars in Dictvars)
            {
                // The "__global__" scope is skipped. The remaining scopes are merged into one
                // name-keyed dictionary, where a later scope overwrites an earlier variable with
                // the same name.
                if (funcvars.Key == "__global__")
                    continue;
                var varInfos = funcvars.Value;
                for (int i = 0; i < varInfos.Count; i++)
                {
                    var varInfo = varInfos[i];
                    VarDictvars[varInfo.Name] = varInfo;
                }
            }
            // The captured snapshot becomes the old dictionary, and a fresh one is filled by
            // AddChildVar during the rebuild.
            oldVarItemDataDict = NewVarItemDataDict;
            NewVarItemDataDict = new Dictionary<string, VariableItemData>();

            // 1， 添加新变量，在前面，并且有闪烁动画
            foreach (var newVarItem in VarDictvars.Values)
            {
                // 这个变量不在旧的里面
                if (!oldVarItemDataDict.ContainsKey(newVarItem.Name))
                {
                    // Depth counts list nesting plus one: a scalar gives 1 and [[1,2]] gives 3, so
                    // restDeep becomes 2, the number of list levels below the top row.
                    int deepth = getVarValueDeepth(newVarItem.ParsedValue, 1);
                    // New variables are added before the surviving ones, so they appear at the
                    // top, and they carry the flash animation flag.
                    AddChildVar(newVarItem.Name, newVarItem.ParsedValue, newVarItem.Type, nowTree.rootNode, false, deepth - 1, 1, true);
                }
            }

            // Surviving variables are re-added in the order recorded by CaptureExpandStates, whose
            // index is the row's position among its siblings.
            var oldtmpDict = oldVarItemDataDict.Values.ToList();
            oldtmpDict.Sort((a, b) => a.index.CompareTo(b.index));
            // 2，依旧保留原有变量，值可能会改变
            foreach (var oldvarItem in oldtmpDict)
            {
                // 新的列表中还有这个key
                if (VarDictvars.ContainsKey(oldvarItem.Name))
                {
                    VariableInfo varInfo = VarDictvars[oldvarItem.Name];
                    int deepth = getVarValueDeepth(varInfo.ParsedValue, 1);
                    AddChildVar(varInfo.Name, varInfo.ParsedValue, varInfo.Type, nowTree.rootNode, false, deepth - 1, 1);
                }
            }

            // 第一次展示的时候 var1 后面提示可折叠
            if (!hasCheckShowFoldTips)
            {
                // 压栈Gtree尺寸
                float height = nowTree.height;
                // autiSize为fit情况下操作Gtree的node,要立即刷新尺寸
                nowTree.ResizeToFit();
                // 还原尺寸
                nowTree.height = height;
                // ResizeToFit above forces layout so row cells have current positions, while the
                // saved height keeps the tree's visible size. Only top-level rows with children
                // are candidates for the fold tip.
                for (int i = 0; i < nowTree.rootNode.numChildren; i++)
                {
                    GTreeNode node = nowTree.rootNode.GetChildAt(i);
                    if (node != null && node.numChildren > 0)
                    {
                        if (ShowFoldTips(node.cell))
                        {
                            // The loop stops at the first row for which ShowFoldTips returns true,
                            // including when the tip was already shown earlier.
                            break;
                        }
                    }
                }
            }
            // 3，按照之前node选中情况选中
            if (preSelectName != null)
            {
                // FindNodeByKey compares Keys; for variable rows the Key is the stored Name, so
                // the same row is found if it still exists.
                var preNode = FindNodeByKey(nowTree.rootNode, preSelectName);
                if (preNode != null)
                {
                    nowTree.SelectNode(preNode);
                    lastSelectVarNodeName = preSelectName;
                }
            }
            // Scroll is restored only when the old and new dictionaries enumerate the same keys in
            // the same order. Any added, removed or reordered row leaves the scroll where the
            // rebuild puts it.
            if (oldVarItemDataDict.Count == NewVarItemDataDict.Count)
            {
                if (oldVarItemDataDict.Keys.SequenceEqual(NewVarItemDataDict.Keys))
                {
                    ccDebugVarTree.scrollPane.posY = scrollPosY;
                }
            }
        }
        /// <summary>
        /// Follows only the first element at each level, and an empty list counts as a leaf level:
        /// [] gives 1 and [[]] gives 2.
        /// </summary>
        private int getVarValueDeepth(object ParsedValue, int deepth)
        {
            if (ParsedValue is IList list && list.Count > 0)
            {
                return getVarValueDeepth(list[0], deepth + 1);
            }
            else return deepth;
        }
        /// <summary>
        /// Builds one row and, for lists, recurses into each element. restDeep is the number of
        /// list levels still below this row, and nowDeep is 1 for top-level rows.
        /// </summary>
        private void AddChildVar(string parentName, object ParsedValue, string parentType, GTreeNode nowNode, bool isMonitor, int restDeep, int nowDeep, bool showNewAnim = false)
        {
            // Null values produce no row and no dictionary entry.
            if (ParsedValue == null)
                return;
            VariableItemData item = new VariableItemData
            {
                Name = parentName,
                isexpand = false,
                IsMonitor = isMonitor,
                Deepth = nowDeep,
                NameSuffix = "",
                showNewVarAnim = showNewAnim,
            };
            // Only top-level rows carry a type; element rows render an empty type label.
            if (nowDeep == 1)
                item.Type = parentType;

            // Variable rows use the plain name, while monitor rows append the depth, as in "x 1",
            // matching AddMonitorItemToGTree.
            item.Key = isMonitor ? item.Name + " " + item.Deepth : item.Name;// 特殊拼接key，赋值新变量的key
            GTreeNode newChild = null;
            var oldDataDict = isMonitor ? oldMonitorItemDataDict : oldVarItemDataDict;
            var newDataDict = isMonitor ? NewMontorItemDataDict : NewVarItemDataDict;
            if (ParsedValue is IList parentList)
            {
                if (nowDeep == 1)
                {
                    // Top-level lists show the size of every level, following first elements.
                    // [[1,2],[3,4],[5,6]] gives "[3][2]" through AddFirstLvNameSuffix.
                    if (parentList.Count > 0) item.NameSuffix = AddFirstLvNameSuffix("", parentList[0], parentList.Count);
                }
                else
                {
                    // Nested list rows show one "[]" per remaining level. In the example above,
                    // row "m[0]" has restDeep 1 and shows "[]".
                    for (int i = 0; i < restDeep; i++)
                    {
                        item.NameSuffix += "[]";
                    }
                }
                // Expand state carries over by Key from the previous tree; keys seen for the first
                // time start collapsed.
                if (oldDataDict.ContainsKey(item.Key))
                {
                    VariableItemData varItem = oldDataDict[item.Key];
                    item.isexpand = varItem.isexpand;
                }
                // Registered before the children are added, so a parent precedes its elements in
                // the dictionary's key order, as it does in CaptureExpandStates' traversal.
                newDataDict[item.Key] = item;
                newChild = new GTreeNode(true);
                newChild.data = item;
                newChild.expanded = item.isexpand;
                nowNode.AddChild(newChild);
                for (int i = 0; i < parentList.Count; i++)
                {
                    // Element names extend the parent's name, so the second element of "m[1]" is
                    // "m[1][1]". These names double as Keys for variable rows.
                    string childName = $"{parentName}[{i}]";
                    var childData = parentList[i];
                    AddChildVar(childName, childData, parentType, newChild, isMonitor, restDeep - 1, nowDeep + 1);
                }
            }
            else
            {
                // Leaf rows show the value's ToString text.
                item.Value = ParsedValue.ToString();
                newChild = new GTreeNode(false);
                newChild.data = item;
                nowNode.AddChild(newChild);
            }
            // For list rows this writes the same key again; for leaf rows it is the only
            // registration.
            newDataDict[item.Key] = item;
        }

        // 设置变量Gtree节点的点击事件
        private void SetGtreeItemClickCallBack()
        {
            // Clicking the row that is already selected clears the selection; any other click
            // records the row as the new selection. Set replaces earlier handlers.
            ccDebugVarTree.onClick.Set(() =>
            {
                var seletedNode = ccDebugVarTree.GetSelectedNode();
                if (seletedNode != null)
                {
                    var itemData = seletedNode.data as VariableItemData;
                    if (itemData != null)
                    {
                        // Variable rows compare Name and monitor rows compare Key, matching what
                        // each Set*Tree method passes to FindNodeByKey.
                        if (lastSelectVarNodeName != null && lastSelectVarNodeName == itemData.Name)
                        {
                            ccDebugVarTree.ClearSelection();
                            lastSelectVarNodeName = null;
                        }
                        else
                        {
                            lastSelectVarNodeName = itemData.Name;
                        }
                    }
                }
            });
            ccDebugMonitorTree.onClick.Set(() =>
            {
                var seletedNode = ccDebugMonitorTree.GetSelectedNode();
                if (seletedNode != null)
                {
                    var itemData = seletedNode.data as VariableItemData;
                    if (itemData != null)
                    {
                        if (lastSelectMonitorNodeName != null && lastSelectMonitorNodeName == itemData.Key)
                        {
                            ccDebugMonitorTree.ClearSelection();
                            lastSelectMonitorNodeName = null;
                        }
                        else
                        {
                            lastSelectMonitorNodeName = itemData.Key;
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Appends this level's count, then recurses into the first element while it is a non-empty
        /// list. Tracing [[1,2],[3,4],[5,6]]: "" becomes "[3]", then the first element [1,2] adds
        /// "[2]", and the scalar 1 ends the recursion.
        /// </summary>
        private string AddFirstLvNameSuffix(string addStr, object ParsedValue, int count)
        {
            addStr += $"[{count}]";
            if (ParsedValue is IList parentList)
            {
                if (parentList.Count > 0)
                {
                    addStr = AddFirstLvNameSuffix(addStr, parentList[0], parentList.Count);
                }
            }
            return addStr;
        }

        /// <summary>
        /// Clears the dictionary, then walks every node depth-first, storing each data object by
        /// Key with its expand state and its position among siblings. Nested rows are captured too,
        /// so element rows keep their expand state.
        /// </summary>
        private void CaptureExpandStates(GTree tree, Dictionary<string, VariableItemData> dict)
        {
            if (tree == null || dict == null) return;
            GTreeNode root = tree.rootNode;
            if (root == null) return;
            dict.Clear();
            for (int i = 0; i < root.numChildren; i++)
                Capture(root.GetChildAt(i), i);

            void Capture(GTreeNode node, int _index)
            {
                if (node == null) return;
                var data = node.data as VariableItemData;
                if (data != null)
                {
                    dict[data.Key] = data;
                    data.index = _index;
                    data.isexpand = node.expanded;
                }
                for (int i = 0; i < node.numChildren; i++)
                {
                    Capture(node.GetChildAt(i), i);
                }
            }
        }

        private void ClearVarTree(GTree tree)
        {
            // Removes every child of the root; the -1 end index means "through the last child".
            tree.rootNode.RemoveChildren(0, -1);
        }
        #endregion

        private void PreprocessDebuggerData(CppCloudCompilationDef.DebuggerData data)
        {
            if (data == null)
                return;
            // Variables are rebuilt before monitors on each update.
            SetVarTree(ccDebugVarTree, data.variables);
            SetMonitorTree(ccDebugMonitorTree, data.monitors);
        }

        /// <summary>
        /// Unlike the variable tree, empty monitor data leaves the current rows in place, including
        /// placeholder rows, while the previous selection is dropped. Rows follow the enumeration
        /// order of DictMonitors.
        /// </summary>
        private void SetMonitorTree(GTree nowTree, Dictionary<string, VariableInfo> DictMonitors)
        {
            if (nowTree == null)
                return;
            string preSelectName = lastSelectMonitorNodeName;
            lastSelectMonitorNodeName = null;
            if (DictMonitors == null || DictMonitors.Count == 0)
                return;
            float scrollPosY = ccDebugMonitorTree.scrollPane.posY;
            // Expand states are captured from the live rows before clearing, as in SetVarTree, so
            // watched lists keep their folded or unfolded state.
            CaptureExpandStates(nowTree, NewMontorItemDataDict);
            ClearVarTree(nowTree);
            oldMonitorItemDataDict = NewMontorItemDataDict;
            NewMontorItemDataDict = new Dictionary<string, VariableItemData>();
            foreach (var monitorItem in DictMonitors)
            {
                VariableInfo Monitor = monitorItem.Value;
                int deepth = getVarValueDeepth(Monitor.ParsedValue, 1);
                // Monitor rows are built with isMonitor true, so their keys take the "name depth"
                // form and no flash animation is set.
                AddChildVar(Monitor.Name, Monitor.ParsedValue, Monitor.Type, nowTree.rootNode, true, deepth - 1, 1);
            }
            //3， 按照之前node选中情况选中
            if (preSelectName != null)
            {
                var preNode = FindNodeByKey(nowTree.rootNode, preSelectName);
                if (preNode != null)
                {
                    nowTree.SelectNode(preNode);
                    lastSelectMonitorNodeName = preSelectName;
                }
            }
            if (oldMonitorItemDataDict.Count == NewMontorItemDataDict.Count)
            {
                if (oldMonitorItemDataDict.Keys.SequenceEqual(NewMontorItemDataDict.Keys))
                {
                    ccDebugMonitorTree.scrollPane.posY = scrollPosY;
                }
            }
        }
        /// <summary>
        /// 获取单行文本宽度
        /// </summary>
        private float GetSingleLineTextWidth(string text)
        {
            // Measures by putting the text into a spare text field and reading its laid-out width.
            // One pixel is added as margin, and 0 comes back when that field is missing.
            if (textFiledWidthCalc == null)
                return 0;
            textFiledWidthCalc.text = text;
            return textFiledWidthCalc.textField.textWidth + 1;
        }

        private void ShowInfoTips(GComponent obj)
        {
            // 获取变量名
            GTextField title = obj.GetChild("title")?.asTextField;
            // 获取变量值
            GTextField VarValue = obj.GetChild("VarValue")?.asTextField;
            // 获取类型后缀
            GTextField suffix = obj.GetChild("suffix")?.asTextField;
            // 获取等号
            GTextField equalSign = obj.GetChild("equalSign").asTextField;

            // Without a type suffix the tip reads "name = value"; with one it reads the name plus
            // the suffix, such as "arr[3][2]".
            string text;
            if (string.IsNullOrEmpty(suffix.text))
            {
                text = title.text + " " + equalSign.text + " " + VarValue.text;
            }
            else
            {
                text = title.text + suffix.text;
            }

            InfoTips.visible = true;

            Vector2 p = obj.LocalToGlobal(Vector2.zero);
            Vector2 local = InfoTips.parent.GlobalToLocal(p);
            var tipTitle = InfoTips.GetChild("title").asTextField;
            // The tip is limited to the row width minus 84 px and placed so its bottom meets the
            // row's top.
            tipTitle.maxWidth = Mathf.CeilToInt(obj.width - 84);
            tipTitle.text = text;
            InfoTips.y = local.y - InfoTips.height;

            // The roll-out handler is cleared before adding, so each showing leaves one handler
            // that hides the tip.
            obj.onRollOut.Clear();
            obj.onRollOut.Add(() =>
            {
                InfoTips.visible = false;
            });
        }

        private void ResetTreeNodeTextWidth(GComponent comp)
        {
            if (comp == null)
                return;
            // 获取变量名
            GTextField title = comp.GetChild("title")?.asTextField;
            // 获取变量值
            GTextField VarValue = comp.GetChild("VarValue")?.asTextField;
            // 获取类型
            GTextField VarType = comp.GetChild("VarType")?.asTextField;
            // 获取类型后缀
            GTextField suffix = comp.GetChild("suffix")?.asTextField;
            // 获取等号
            GTextField equalSign = comp.GetChild("equalSign").asTextField;
            // The text fields lose their own hover handlers and touch, so hover events reach the
            // row component.
            title.onRollOver.Clear();
            title.touchable = false;
            VarValue.onRollOver.Clear();
            VarValue.touchable = false;
            suffix.onRollOver.Clear();
            suffix.touchable = false;

            // Available width runs from the title's x to the type label's x. Without a suffix the
            // equals sign and 4 px of spacing are taken off.
            float restWidth = VarType.x - title.x;
            // 如果后缀空，说明没有类型标识，可显示长度会更长
            if (string.IsNullOrEmpty(suffix.text))
                restWidth = restWidth - equalSign.width - 4;// 等号的宽度和偏移

            float title_contentWidth = GetSingleLineTextWidth(title.text);
            float value_contentWidth = GetSingleLineTextWidth(VarValue.text);
            float suffix_contentWidth = suffix.visible ? GetSingleLineTextWidth(suffix.text) : 0;
            
            // Sum of measured widths plus 4 px spacing. For a title of 40, a value of 60 and no
            // suffix this is 104, which fits when restWidth exceeds 104.
            float allTextContenWidth = title_contentWidth + value_contentWidth + suffix_contentWidth + 4;

            // 内容能全部显示出来
            if (allTextContenWidth < restWidth)
            {
                // 清掉Element之前上面的鼠标悬浮情况
                comp.onRollOver.Clear();
                // When everything fits, each label shrinks to its content and the hover tip is
                // removed.
                title.width = title_contentWidth;
                VarValue.width = value_contentWidth;
                // 后缀
                if (suffix.visible)
                {
                    suffix.width = suffix_contentWidth;
                }
            }
            else
            {
                // 父节点悬浮展示变量信息浮窗
                comp.onRollOver.Set(() =>
                {
                    ShowInfoTips(comp);
                });
                // 展示width是固定的
                if (title_contentWidth > 100)
                {
                    title.width = 100;
                }
                else
                {
                    title.width = title_contentWidth;
                }

                restWidth -= title.width;

                if (suffix.visible)
                {
                    suffix.width = restWidth;
                }
                else
                {
                    VarValue.width = restWidth;
                }
            }
        }

        private void OnDebugVarTreeNodeRender(GTreeNode node, GComponent comp)
        {
            var itemData = node.data as VariableItemData;
            if (itemData == null || comp == null)
                return;
            // The row's Key is stored on the cell; the monitor drag code reads it back as
            // draggingItemKey.
            comp.data = itemData.Key;
            // 获取变量名
            GTextField title = comp.GetChild("title")?.asTextField;
            // 获取变量值
            GTextField VarValue = comp.GetChild("VarValue")?.asTextField;
            // 获取类型
            GTextField VarType = comp.GetChild("VarType")?.asTextField;
            // 获取类型后缀
            GTextField suffix = comp.GetChild("suffix")?.asTextField;
            // 获取变量选项按钮
            GButton btnVarOption = comp.GetChild("btnVarOption") as GButton;

            // 获取是否带监视状态控制器
            Controller hasMonitor = comp.GetController("hasMonitor");
            // Each row follows the panel's monitor mode so its layout matches.
            hasMonitor.selectedIndex = hasMonitorCtrl.selectedIndex;

            // 类型标识触发onPositionChanged时候更新变量名和变量值的显示
            if (VarType.onPositionChanged.isEmpty)
            {
                VarType.onPositionChanged.Set(() =>
                {
                    ResetTreeNodeTextWidth(comp);
                });
            }

            VarType.text = itemData.Type ?? String.Empty;
            title.text = itemData.Name ?? String.Empty;
            VarValue.text = itemData.Value ?? String.Empty;
            if (string.IsNullOrEmpty(itemData.NameSuffix))
            {
                suffix.text = String.Empty;
                suffix.visible = false;// 没有后缀的话就隐藏类型
            }
            else
            {
                suffix.visible = true;
                suffix.text = itemData.NameSuffix ?? String.Empty;
            }

            // The watch button appears only in monitor mode, and only for names not yet watched,
            // showing its "add" page.
            if (hasMonitorCtrl.selectedIndex == 1)
            {
                Controller ctrl = btnVarOption.GetController("type");
                if (MonitorKeys.Contains(itemData.Name))// 已经监视的变量按钮隐藏
                {
                    btnVarOption.visible = false;
                }
                else
                {
                    btnVarOption.visible = true;
                    ctrl.SetSelectedPage("add");
                }

                // Adding a watch appends the name, adds a placeholder row, saves the list and asks
                // viewCtrl for values of every watched name. Set replaces the handler from an
                // earlier render of this cell.
                btnVarOption.onClick.Set(() =>
                {
                    if (ctrl.selectedPage == "add")// 添加监视按钮给Monitor添加
                    {
                        // 先判断是否已经被添加监视
                        if (MonitorKeys.Contains(itemData.Name))
                        {
                            // Names already watched only hide the button, so a name is never added
                            // twice from here.
                            btnVarOption.visible = false;
                        }
                        else
                        {
                            // 添加监控项
                            MonitorKeys.Add(itemData.Name);
                            // 添加Gtree节点
                            AddMonitorItemToGTree(itemData.Name);
                            saveMonitorKeys();

                            viewCtrl.SendCCWsGetDebugVariables(MonitorKeys);
                        }
                    }
                });
            }
            else
            {
                btnVarOption.visible = false;
            }

            ResetTreeNodeTextWidth(comp);

            // The flash plays once; its completion clears the flag, and StopAllVarNodeAnim clears
            // it on the next refresh.
            if (itemData.showNewVarAnim)
            {
                Transition ani = comp.GetTransition("newAnim");
                ani?.Play(() =>
                {
                    itemData.showNewVarAnim = false;
                });
            }
        }

        /// <summary>
        /// Stores the watched names as a JSON array with duplicates removed. The PlayerPrefs key
        /// includes the question id, so each question keeps its own list; an empty list is saved as
        /// "[]".
        /// </summary>
        public void saveMonitorKeys()
        {
            var data = new LitJson.JsonData();
            data.SetJsonType(LitJson.JsonType.Array);
            if (MonitorKeys != null)
            {
                foreach (var str in MonitorKeys.Distinct().ToList())
                    data.Add(str);
            }
            string jsonStr = data.ToJson();
            PlayerPrefs.SetString("CCDebugMonitorKeys" + viewCtrl.CodeCommonInfo.questionId.ToString(), jsonStr);
        }
        private void getMonitorKeys()
        {
            // A missing entry reads as "[]", and array items that are not strings are skipped.
            string jsonStr = PlayerPrefs.GetString("CCDebugMonitorKeys" + viewCtrl.CodeCommonInfo.questionId.ToString(), "[]");
            LitJson.JsonData jd = LitJson.JsonMapper.ToObject(jsonStr);
            List<string> keys = new List<string>();
            if (jd != null && jd.IsArray)
            {
                foreach (LitJson.JsonData s in jd)
                {
                    if (s.IsString)
                    {
                        keys.Add(s.ToString());
                    }
                }
            }
            MonitorKeys.AddRange(keys);
            // Distinct keeps first occurrences, so names already in MonitorKeys keep their places;
            // MonitorKeys is replaced by a new list.
            MonitorKeys = MonitorKeys.Distinct().ToList();
        }
        private bool IsSystemMonitor(string typeName)
        {
            // A name counts as a default watch when it appears in DefaultMonitorKeys.
            return DefaultMonitorKeys.Contains(typeName);
        }

        /// <summary>
        /// Fills a monitor row like the variable renderer. The option button shows "lock" for
        /// default names, "del" for user-added names, and is hidden for rows whose Name is not in
        /// MonitorKeys, such as element rows. Top-level rows also get drag-to-reorder handlers.
        /// </summary>
        private void OnMonitorTreeNodeRender(GTreeNode node, GComponent comp)
        {
            var itemData = node.data as VariableItemData;
            if (itemData == null || comp == null)
                return;
            comp.data = itemData.Key;
            // 获取变量名
            GTextField title = comp.GetChild("title")?.asTextField;
            // 获取变量值
            GTextField VarValue = comp.GetChild("VarValue")?.asTextField;
            // 获取类型
            GTextField VarType = comp.GetChild("VarType")?.asTextField;
            // 获取类型后缀
            GTextField suffix = comp.GetChild("suffix")?.asTextField;
            // 获取变量选项按钮
            GButton btnVarOption = comp.GetChild("btnVarOption") as GButton;

            // 获取是否带监视状态控制器
            Controller hasMonitor = comp.GetController("hasMonitor");
            hasMonitor.selectedIndex = hasMonitorCtrl.selectedIndex;

            // 类型标识触发onPositionChanged时候更新变量名和变量值的显示
            if (VarType.onPositionChanged.isEmpty)
            {
                VarType.onPositionChanged.Set(() =>
                {
                    ResetTreeNodeTextWidth(comp);
                });
            }

            VarType.text = itemData.Type ?? String.Empty;
            title.text = itemData.Name ?? String.Empty;
            VarValue.text = itemData.Value ?? String.Empty;
            if (string.IsNullOrEmpty(itemData.NameSuffix))
            {
                suffix.text = String.Empty;
                suffix.visible = false;// 没有后缀的话就隐藏类型
            }
            else
            {
                suffix.visible = true;
                suffix.text = itemData.NameSuffix ?? String.Empty;
            }
            ResetTreeNodeTextWidth(comp);
            Controller ctrl = btnVarOption.GetController("type");
            if (MonitorKeys.Contains(itemData.Name))// 已经监视的变量按钮显示
            {
                btnVarOption.visible = true;
                if (IsSystemMonitor(itemData.Name))
                {
                    // 默认监视，无法删除
                    ctrl.SetSelectedPage("lock");
                }
                else
                {
                    ctrl.SetSelectedPage("del");
                }
            }
            else
            {
                btnVarOption.visible = false;
            }
            btnVarOption.onClick.Set(async () =>
            {
                if (ctrl.selectedPage == "del")
                {
                    string title1 = $"是否删除监视表达式{itemData.Name}?";
                    // Names of 10 or more characters are cut to their first 10 followed by "..."
                    // in the confirmation text.
                    if (itemData.Name.Length >= 10)
                    {
                        title1 = $"是否删除监视表达式{itemData.Name.Substring(0, 10)}...?";
                    }
                    var ret = await UIModule.MsgBox("", title1, MsgBoxType.Confirm);
                    // Only a confirm result of 1 removes the row and its children, drops the first
                    // matching name from MonitorKeys and saves the list.
                    if (ret == 1)// 移除GTree节点和存储列表的key
                    {
                        node.RemoveChildren(0, -1);
                        ccDebugMonitorTree.rootNode.RemoveChild(node);
                        MonitorKeys.Remove(itemData.Name);
                        saveMonitorKeys();
                    }
                }
            });

            // Only top-level rows are draggable; the else branch turns dragging off on cells that
            // render a nested row.
            if (itemData.Deepth == 1)
            {
                comp.draggable = true;
                comp.onDragStart.Set((evt) =>
                {
                    // Wheel scrolling is paused during the drag and turned back on in onDragEnd.
                    ccDebugMonitorTree.scrollPane.mouseWheelEnabled = false;
                    oldDragItemPos = new Vector2(comp.x, comp.y);
                    dragLockedX = comp.x;

                    // 1，最高能不超过tree的top
                    Vector2 treeGlobalP = ccDebugMonitorTree.LocalToGlobal(Vector2.zero);
                    //// 2，最低能不超过tree的bottom，考虑拖拽绘制的
                    Vector2 comp_GlobalP = comp.LocalToGlobal(Vector2.zero);
                    // 计算treeTop到comp.top的距离，用于最高点定位
                    dragMinY = comp.y - (comp_GlobalP.y - treeGlobalP.y) / GRoot.contentScaleFactor;
                    // 计算comp高度
                    dragMaxY = dragMinY + ccDebugMonitorTree.height - comp.height;
                    // Zero width locks horizontal movement; the height keeps the row inside the
                    // tree.
                    comp.dragBounds = new Rect(comp_GlobalP.x, treeGlobalP.y, 0, ccDebugMonitorTree.height - comp.height);

                    evt.CaptureTouch();

                    try
                    {
                        Vector2 ptr = GetPointerPosition();
                        // Grab offset and starting pointer y, both in screen pixels. If reading
                        // the pointer throws, the offset falls back to 0.
                        dragPointerOffsetY = ptr.y - comp_GlobalP.y;
                        dragStartPointerY = ptr.y;
                        try
                        {
                            draggingItemKey = comp.data as string;
                        }
                        catch
                        {
                            draggingItemKey = null;
                        }
                    }
                    catch (Exception)
                    {
                        dragPointerOffsetY = 0f;
                    }
                });

                comp.onDragMove.Set((evt) =>
                {
                    comp.x = dragLockedX;
                    try
                    {
                        Vector2 localPointerPos = GetPointerPosition();
                        // Pointer travel since drag start, less the grab offset, converted to UI
                        // units and added to the start y. With start 500, offset 10, pointer 530
                        // and scale 1, deltaY is 20 and the row moves 20 down from its start, then
                        // is clamped.
                        var deltaY = (localPointerPos.y - dragPointerOffsetY - dragStartPointerY) / GRoot.contentScaleFactor;
                        float adjustedY = deltaY + oldDragItemPos.y;
                        comp.y = Mathf.Clamp(adjustedY, dragMinY, dragMaxY);
                    }
                    catch (Exception)
                    {
                        // 使用原有方法作为最后的保障
                        comp.y = Mathf.Clamp(comp.y, dragMinY, dragMaxY);
                    }
                });

                comp.onDragEnd.Set((evt) =>
                {
                    // Scroll is saved because the reorder and ResizeToFit below can move it.
                    float preScroll = ccDebugMonitorTree.scrollPane.posY;
                    ccDebugMonitorTree.scrollPane.mouseWheelEnabled = true;
                    // 拖拽结束，先复位
                    comp.x = dragLockedX;
                    comp.y = Mathf.Clamp(comp.y, dragMinY, dragMaxY);
                    // 根据拖拽对象j矩形和其他元素的重叠情况，遍历树，找到相交的节点 k，
                    // 再交换拖拽对象和重叠对象的顺序
                    Vector2 draggedTopLeft = comp.LocalToGlobal(Vector2.zero);
                    Rect draggedRect = new Rect(
                        draggedTopLeft.x,
                        draggedTopLeft.y,
                        comp.width,
                        comp.height);
                    GTreeNode overlappedNode = null;
                    Traverse(ccDebugMonitorTree.rootNode, ref draggedRect, ref overlappedNode);
                    if (overlappedNode == null)
                    {
                        // With no overlap the row snaps back to where it started.
                        comp.xy = oldDragItemPos;
                    }
                    else
                    {
                        // 通过 Key 获取节点（以 Key 为准）
                        var rootA = FindNodeByKey(ccDebugMonitorTree.rootNode, draggingItemKey);
                        if (rootA == null)
                        {
                            comp.xy = oldDragItemPos;
                            draggingItemKey = null;
                        }
                        else
                        {
                            // 找到各自的顶层图标（直接位于 rootNode 下的祖先）
                            var iconK = FindRootIcon(overlappedNode); // overlapped 对应的图标
                            var iconA = FindRootIcon(rootA);          // 当前被拖拽项对应的图标

                            // 核心要求：无论从哪个方向穿越，最终顺序应严格按索引排序：较小索引的图标
                            // 放在较大索引图标之前。若二者重合（同一图标），则取消操作。
                            if (iconK == null || iconA == null || iconK == iconA)
                            {
                                comp.xy = oldDragItemPos;
                                draggingItemKey = null;
                            }
                            else
                            {
                                GTree nodeTree = ccDebugMonitorTree;
                                GTreeNode root = nodeTree.rootNode;
                                try
                                {
                                    // Swap by removing the higher index first so the lower one
                                    // stays valid. With idxA 3 and idxK 1: remove A, then K,
                                    // insert A at 1 and K at 3. With idxA 1 and idxK 3, the else
                                    // branch does the mirror image.
                                    int idxA = root.GetChildIndex(iconA);
                                    int idxK = root.GetChildIndex(iconK);

                                    // 交换 iconA 和 iconK，使目标项始终落到 IconK 原来的位置：AddChildAt(IconK, idxA)
                                    if (idxA > idxK)
                                    {
                                        // 先移除更大的索引项，再移除较小索引项
                                        root.RemoveChild(iconA);
                                        root.RemoveChild(iconK);
                                        // 先在较小索引插入被拖拽图标，然后在较大索引插入 Overlapped 图标
                                        root.AddChildAt(iconA, idxK);
                                        root.AddChildAt(iconK, idxA);
                                    }
                                    else
                                    {
                                        // idxK > idxA 情况：先移除较小索引，再较大索引
                                        root.RemoveChild(iconK);
                                        root.RemoveChild(iconA);
                                        root.AddChildAt(iconK, idxA);
                                        root.AddChildAt(iconA, idxK);
                                    }
                                    // 调整Gtree尺寸
                                    float height = nodeTree.height;
                                    // ResizeToFit refreshes layout after the reorder, while the
                                    // restored height keeps the visible size; the saved scroll is
                                    // then put back.
                                    nodeTree.ResizeToFit();
                                    nodeTree.height = height;

                                    ccDebugMonitorTree.scrollPane.posY = preScroll;

                                    // 按节点顺序重建 MonitorKeys
                                    MonitorKeys.Clear();
                                    for (int i = 0; i < ccDebugMonitorTree.rootNode.numChildren; i++)
                                    {
                                        GTreeNode childNode = ccDebugMonitorTree.rootNode.GetChildAt(i);
                                        if (childNode != null && childNode.data is VariableItemData childData)
                                        {
                                            MonitorKeys.Add(childData.Name);
                                        }
                                        draggingItemKey = null;
                                    }
                                }
                                catch (Exception)
                                {
                                    // If the reorder throws, the dragged row's position and the
                                    // scroll are put back.
                                    comp.xy = oldDragItemPos;
                                    ccDebugMonitorTree.scrollPane.posY = preScroll;
                                }
                            }
                        }
                    }
                });
            }
            else
            {
                // Cells rendering nested rows lose dragging.
                comp.draggable = false;
            }
        }

        /// <summary>
        /// Depth-first, pre-order search over all descendants, including children of collapsed
        /// rows, returning the first row whose Key matches. A null or empty key returns null
        /// without searching.
        /// </summary>
        private GTreeNode FindNodeByKey(GTreeNode rootNode, string key)
        {
            if (rootNode == null || string.IsNullOrEmpty(key))
                return null;
            GTreeNode result = null;
            Traverse(rootNode);
            return result;

            void Traverse(GTreeNode t)
            {
                if (result != null) return;
                for (int i = 0; i < t.numChildren; i++)
                {
                    GTreeNode child = t.GetChildAt(i);
                    if (child == null)
                        continue;
                    VariableItemData data = child.data as VariableItemData;
                    if (data != null && data.Key == key)
                    {
                        result = child;
                        break;
                    }
                    if (child.numChildren > 0)
                    {
                        Traverse(child);
                        if (result != null) break;
                    }
                }
            }
        }

        // 向上遍历，返回直接位于 rootNode 下的祖先（即“顶层图标”）
        private GTreeNode FindRootIcon(GTreeNode x)
        {
            GTreeNode root = x;

            // Climbs until the parent is the monitor root. A top-level row returns itself; a node
            // outside the monitor tree, or the root itself, climbs past the top and returns null.
            while (root != null && root.parent != ccDebugMonitorTree.rootNode)
                root = root.parent;

            return root;
        }
        /// <summary>
        /// Four fold combinations: both open restores the saved split and is the only case that
        /// enables dragging the divider; both closed or only monitors open put the line at 64; only
        /// variables open put it 64 above the panel bottom.
        /// </summary>
        private void UpdateVarAndMonitorArea()
        {
            DragHotArea.draggable = false;
            if(btnFoldVars.selected && btnFoldMonitors.selected)
            {
                midLine.y = oldMiddleLineY;
                ccDebugVarTree.visible = true;
                ccDebugMonitorTree.visible = true;
                DragHotArea.draggable = true;
            }
            else if (!btnFoldVars.selected && !btnFoldMonitors.selected)
            {
                midLine.y = 64;
                ccDebugVarTree.visible = false;
                ccDebugMonitorTree.visible = false;
            }
            else if (!btnFoldVars.selected && btnFoldMonitors.selected)
            {
                midLine.y = 64;
                ccDebugVarTree.visible = false;
                ccDebugMonitorTree.visible = true;
            }
            else if (btnFoldVars.selected && !btnFoldMonitors.selected)
            {
                midLine.y = debugRoot.height - 64;
                ccDebugVarTree.visible = true;
                ccDebugMonitorTree.visible = false;
            }
            // The drag handle follows the new middle line position.
            UpdateDragHotAreaXy();
        }

        private void Traverse(
            GTreeNode t,
            ref Rect draggedRect,
            ref GTreeNode overlappedNode)
        {
            // 已找到就提前退出
            if (overlappedNode != null)
                return;

            for (int i = 0; i < t.numChildren; i++)
            {
                GTreeNode child = t.GetChildAt(i);
                if (child == null)
                    continue;

                // 跳过标记要排除的项
                VariableItemData data = child.data as VariableItemData;
                // The dragged row is skipped with its whole subtree, since continue also bypasses
                // the recursion below.
                if (data != null && !string.IsNullOrEmpty(draggingItemKey) && data.Key == draggingItemKey)
                {
                    continue;
                }

                GComponent childComp = child.cell;
                // Only rows with a cell are tested; Rect.Overlaps counts touching edges as no
                // overlap.
                if (childComp != null)
                {
                    Vector2 localPos = childComp.LocalToGlobal(Vector2.zero);
                    Rect cr = new Rect(localPos.x, localPos.y, childComp.width, childComp.height);
                    if (draggedRect.Overlaps(cr))
                    {
                        overlappedNode = child;
                        return;
                    }
                }

                // 继续递归（节点若已展开则有子节点）
                if (child.numChildren > 0)
                {
                    Traverse(child, ref draggedRect, ref overlappedNode);
                    if (overlappedNode != null)
                        return;
                }
            }
        }

        /// <summary>
        /// Reports whether the laid-out text needs more lines than allowed. The limit comes from
        /// element.data as an int and defaults to 1; with no line data the count is taken as 1.
        /// </summary>
        private bool IsElips(GTextField element, string content)
        {
            // 不同循环的上限
            int maxline = element.data != null ? (int)element.data : 1;
            // 计算书记的行数
            var lines = element.textField.lines;
            // 01 行数计算
            int lineCount = Math.Max(1, lines != null ? lines.Count : 1);
            bool result = false;
            result = lineCount > maxline;
            return result;
        }

        private string GetNameByNameTypeText(string str)
        {
            // Returns the text before the first "(", so "x(int)" gives "x". When "(" is absent or
            // is the first character, the whole string is returned.
            int index = str.IndexOf('(');
            return index > 0 ? str.Substring(0, index) : str;
        }
        private Vector2 GetPointerPosition()
        {
            Vector2 pos = Vector2.zero;
            pos = Input.mousePosition;
            // Input.mousePosition has its origin at the bottom-left; flipping y gives a top-left
            // origin, which the drag code compares with LocalToGlobal positions.
            pos.y = Screen.height - pos.y;
            return pos;
        }
        /// <summary>
        /// Mask shown behind the divider while it is being dragged; it is looked up on debugRoot's
        /// parent in DragArea.
        /// </summary>
        private GGraph DragMask;
        private GComponent HotArea;
        /// <summary>
        /// Draggable handle for the middle line, also looked up on debugRoot's parent. Its y stays
        /// 56 px below the line.
        /// </summary>
        public GComponent DragHotArea;

        private void SetDragCursor(CursorDirection cursorDirection)
        {
            // Cursor changes are forwarded to the view controller's terminal.
            viewCtrl.CppNewCodeCommonTerminal.SetDragCursor(cursorDirection);
        }

        public void UpdateDragHotAreaXy()
        {
            // Places the handle 56 px below the middle line, across the full panel width; a line
            // at 200 puts the handle at 256. DragEnd reverses this offset.
            DragHotArea.width = debugRoot.width;
            DragHotArea.y = midLine.y + 56;
        }
        private void DragArea()
        {
            // The handle is fully opaque on hover and during a drag, and transparent otherwise.
            float alpha = 1;
            isDraging = false;
            DragMask = debugRoot.parent.GetChild("DragMask") as GGraph;
            DragHotArea = debugRoot.parent.GetChild("DragHotArea").asCom;
            UpdateDragHotAreaXy();
            // DragHotArea摸上
            DragHotArea.onRollOver.Add(x =>
            {
                // 只可以拖拽的情况下处理鼠标移上的事件
                if (!DragHotArea.draggable) return;
                if (isDraging) return;
                DragHotArea.alpha = alpha;

                SetDragCursor(CursorDirection.TopBottom);
            });

            // DragHotArea摸下
            DragHotArea.onRollOut.Add(x =>
            {
                if (isDraging)
                    return;
                if (!isDraging)
                {
                    DragHotArea.alpha = 0;
                    SetDragCursor(CursorDirection.None);
                }
                // 拖拽前置遮罩
                if (!isDraging)
                    DragMask.visible = false;
            });
            // 开始拖拽
            // 改变DragHotArea位置
            DragHotArea.onDragStart.Add(x =>
            {
                // Capturing the touch keeps drag events coming when the pointer leaves the handle.
                x.CaptureTouch();
                SetDragCursor(CursorDirection.TopBottom);
                // onDragStart会接管onRollOut，需要在这里保险一遍
                DragHotArea.alpha = alpha;
                isDraging = true;
                // 拖拽前置遮罩
                if (!DragMask.visible)
                    DragMask.visible = true;
                // 显示拖拽热区
                if (!DragHotArea.visible)
                    DragHotArea.visible = true;
            });

            // 结束拖拽
            // 改变DragHotArea位置
            DragHotArea.onDragEnd.Add(x =>
            {
                SetDragCursor(CursorDirection.None);
                DragEnd();
            });

            // Drag range computed once at setup from the panel height: for a panel 800 high the
            // bounds start at y 300 with a height of 440.
            DragHotArea.dragBounds = new Rect(DragHotArea.x, 300, DragHotArea.width, debugRoot.height - 360);
            // Starts locked; UpdateVarAndMonitorArea enables it when both areas are open.
            DragHotArea.draggable = false;
        }

        private void DragEnd()
        {
            // The line follows the dropped handle, less the 56 px offset, and becomes the saved
            // split that UpdateVarAndMonitorArea restores. A handle dropped at y 456 gives a line
            // at 400.
            midLine.y = DragHotArea.y - 56;
            oldMiddleLineY = midLine.y;
            UpdateDragHotAreaXy();
            isDraging = false;
            DragMask.visible = false;
            DragHotArea.alpha = 0;
            SetDragCursor(CursorDirection.None);
        }
    }

}

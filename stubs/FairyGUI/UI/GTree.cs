// Stand-in for FairyGUI's GTree (the UI library is not here): a list showing the expanded nodes of
// a tree, one cell (made from the node's url or defaultItem) per shown node, each passed to
// treeNodeRender; clicking a folder's cell toggles it.
using System.Collections.Generic;

namespace FairyGUI
{
    public delegate void TreeNodeRenderDelegate(GTreeNode node, GComponent obj);

    public delegate void TreeNodeWillExpandDelegate(GTreeNode node, bool expand);

    /// <summary>A tree list.</summary>
    public class GTree : GList
    {
        public TreeNodeRenderDelegate treeNodeRender;
        public TreeNodeWillExpandDelegate treeNodeWillExpand;
        public int indent = 15;
        public bool clickToExpand = true;

        public GTree()
        {
            rootNode = new GTreeNode(true);
            rootNode.SetTree(this);
            rootNode.SetRootExpanded();
        }

        public GTreeNode rootNode { get; private set; }

        public GTreeNode GetSelectedNode()
        {
            int i = selectedIndex;
            return i == -1 ? null : (GetChildAt(i).data as GTreeNode);
        }

        public void SelectNode(GTreeNode node)
        {
            SelectNode(node, false);
        }

        public void SelectNode(GTreeNode node, bool scrollItToView)
        {
            if (node.parent != null)
            {
                node.parent.ExpandToRoot();
            }

            if (node.cell != null && node.cell.parent == this)
            {
                AddSelection(GetChildIndex(node.cell), scrollItToView);
            }
        }

        internal void OnNodeExpanded(GTreeNode node, bool expanded)
        {
            if (treeNodeWillExpand != null)
            {
                treeNodeWillExpand(node, expanded);
            }

            Rebuild();
        }

        internal override void OnItemClicked(GObject item)
        {
            if (clickToExpand && item.data is GTreeNode node && node.isFolder)
            {
                node.expanded = !node.expanded;
            }
        }

        /// <summary>Puts the cells of the shown nodes in the list, in tree order, and renders them.</summary>
        internal void Rebuild()
        {
            List<GTreeNode> shown = new List<GTreeNode>();
            Collect(rootNode, shown);
            List<int> sel = GetSelection();
            List<GObject> selCells = new List<GObject>();
            foreach (int i in sel)
            {
                selCells.Add(GetChildAt(i));
            }

            while (numChildren > 0)
            {
                RemoveChildAt(numChildren - 1);
            }

            foreach (GTreeNode node in shown)
            {
                if (node.cell == null)
                {
                    // If the pool yields no component, this stub falls back to a plain GButton.
                    // FairyGUI's GTree instead throws when it cannot create a tree node object.
                    node.cell = GetFromPool(node.resURL) as GComponent ?? new GButton();
                    node.cell.data = node;
                    node.cell.treeNode = node;
                }

                AddChild(node.cell);
                if (node.cell is GButton b && selCells.Contains(b))
                {
                    AddSelection(GetChildIndex(b), false);
                }

                Controller ec = node.cell.GetController("expanded");
                if (ec != null && ec.pageCount > 1)
                {
                    ec.selectedIndex = node.expanded ? 1 : 0;
                }

                Controller lc = node.cell.GetController("leaf");
                if (lc != null && lc.pageCount > 1)
                {
                    lc.selectedIndex = node.isFolder ? 0 : 1;
                }

                GObject indentObj = node.cell.GetChild("indent");
                if (indentObj != null)
                {
                    indentObj.width = (node.level - 1) * indent;
                }

                if (treeNodeRender != null)
                {
                    treeNodeRender(node, node.cell);
                }
            }
        }

        private static void Collect(GTreeNode node, List<GTreeNode> shown)
        {
            foreach (GTreeNode c in node.Children)
            {
                shown.Add(c);
                if (c.isFolder && c.expanded)
                {
                    Collect(c, shown);
                }
            }
        }
    }
}

// Stand-in for FairyGUI's GTreeNode (the UI library is not here): a node of a tree list, with
// children, expanded state and the cell (list item) that shows it.
using System.Collections.Generic;

namespace FairyGUI
{
    /// <summary>A node of a GTree.</summary>
    public class GTreeNode
    {
        private readonly List<GTreeNode> _children;
        private bool _expanded;

        public object data;

        public GTreeNode(bool hasChild)
            : this(hasChild, null)
        {
        }

        public GTreeNode(bool hasChild, string resURL)
        {
            if (hasChild)
            {
                _children = new List<GTreeNode>();
            }

            this.resURL = resURL;
        }

        public string resURL { get; private set; }

        public GTreeNode parent { get; private set; }

        public GTree tree { get; internal set; }

        /// <summary>The list item showing the node (made when the node is first shown).</summary>
        public GComponent cell { get; internal set; }

        public int level { get; private set; }

        public bool isFolder
        {
            get { return _children != null; }
        }

        public bool expanded
        {
            get { return _expanded; }
            set
            {
                if (_children == null || _expanded == value)
                {
                    return;
                }

                _expanded = value;
                if (tree != null)
                {
                    tree.OnNodeExpanded(this, value);
                }
            }
        }

        public void ExpandToRoot()
        {
            GTreeNode node = this;
            while (node != null)
            {
                node.expanded = true;
                node = node.parent;
            }
        }

        public string text
        {
            get { return cell != null ? cell.text : null; }
            set
            {
                if (cell != null)
                {
                    cell.text = value;
                }
            }
        }

        public int numChildren
        {
            get { return _children != null ? _children.Count : 0; }
        }

        public GTreeNode AddChild(GTreeNode child)
        {
            return AddChildAt(child, numChildren);
        }

        public GTreeNode AddChildAt(GTreeNode child, int index)
        {
            if (child.parent == this)
            {
                SetChildIndex(child, index);
                return child;
            }

            if (child.parent != null)
            {
                child.parent.RemoveChild(child);
            }

            _children.Insert(index, child);
            child.parent = this;
            child.SetLevel(level + 1);
            child.SetTree(tree);
            if (tree != null)
            {
                tree.Rebuild();
            }

            return child;
        }

        public GTreeNode RemoveChild(GTreeNode child)
        {
            int index = _children != null ? _children.IndexOf(child) : -1;
            if (index != -1)
            {
                RemoveChildAt(index);
            }

            return child;
        }

        public GTreeNode RemoveChildAt(int index)
        {
            GTreeNode child = _children[index];
            _children.RemoveAt(index);
            child.parent = null;
            GTree t = tree;
            child.SetTree(null);
            if (t != null)
            {
                t.Rebuild();
            }

            return child;
        }

        public void RemoveChildren()
        {
            RemoveChildren(0, -1);
        }

        public void RemoveChildren(int beginIndex, int endIndex)
        {
            if (_children == null)
            {
                return;
            }

            if (endIndex < 0 || endIndex >= _children.Count)
            {
                endIndex = _children.Count - 1;
            }

            for (int i = beginIndex; i <= endIndex; ++i)
            {
                RemoveChildAt(beginIndex);
            }
        }

        public GTreeNode GetChildAt(int index)
        {
            return _children[index];
        }

        public int GetChildIndex(GTreeNode child)
        {
            return _children != null ? _children.IndexOf(child) : -1;
        }

        /// <summary>
        /// A node that is not a child is silently ignored here, and an index past the end is
        /// clamped to the last slot. FairyGUI's GTreeNode throws for a node that is not its child.
        /// </summary>
        public void SetChildIndex(GTreeNode child, int index)
        {
            int old = _children.IndexOf(child);
            if (old == -1)
            {
                return;
            }

            _children.RemoveAt(old);
            _children.Insert(System.Math.Min(index, _children.Count), child);
            if (tree != null)
            {
                tree.Rebuild();
            }
        }

        internal IEnumerable<GTreeNode> Children
        {
            get { return _children ?? (IEnumerable<GTreeNode>)new GTreeNode[0]; }
        }

        internal void SetLevel(int value)
        {
            level = value;
            if (_children != null)
            {
                foreach (GTreeNode c in _children)
                {
                    c.SetLevel(value + 1);
                }
            }
        }

        internal void SetTree(GTree value)
        {
            tree = value;
            if (_children != null)
            {
                foreach (GTreeNode c in _children)
                {
                    c.SetTree(value);
                }
            }
        }

        internal void SetRootExpanded()
        {
            _expanded = true;
        }
    }
}

using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One node of the Python IDE's file tree: a folder or a file, by name, with its children.
    /// Paths are relative to the tree's root and use "/".
    /// </summary>
    public class PythonFileNode
    {
        /// <summary>The file or folder name (empty for the root).</summary>
        public string Name = string.Empty;

        /// <summary>Whether this node is a folder.</summary>
        public bool IsDirectory;

        /// <summary>The folder that holds this node (null for the root).</summary>
        public PythonFileNode Parent;

        /// <summary>The files and folders in this folder.</summary>
        public readonly List<PythonFileNode> Children = new List<PythonFileNode>();

        /// <summary>
        /// Walks down the tree along <paramref name="relativePath"/> ("scripts/main.py") and gives
        /// the node found there; false when some part of the path is not in the tree.
        /// </summary>
        public bool GetChildToParent(string relativePath, out PythonFileNode node)
        {
            node = this;
            if (string.IsNullOrEmpty(relativePath))
            {
                return false;
            }

            foreach (var part in relativePath.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }

                PythonFileNode next = null;
                foreach (var child in node.Children)
                {
                    if (child.Name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    node = null;
                    return false;
                }
                node = next;
            }
            return node != this;
        }

        /// <summary>The path of this node from the root ("scripts/main.py").</summary>
        public string RelativePath
        {
            get
            {
                if (Parent == null)
                {
                    return string.Empty;
                }
                var parentPath = Parent.RelativePath;
                return parentPath.Length == 0 ? Name : parentPath + "/" + Name;
            }
        }
    }
}

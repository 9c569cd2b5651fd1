using System.Collections.Generic;

namespace Scripts.Hotfix.Proxies
{
    /// <summary>
    /// The resource files of the course being played: whether only the files that a node needs
    /// are fetched (node by node) rather than the whole package, and the nodes whose files are
    /// already here.
    /// </summary>
    public class CourseFileList
    {
        /// <summary>True when each node's files are fetched as the node opens.</summary>
        public bool LoadOnlyNeededRes;

        /// <summary>The nodes whose files are fetched already.</summary>
        public readonly HashSet<int> PreparedNodeIds = new HashSet<int>();
    }
}

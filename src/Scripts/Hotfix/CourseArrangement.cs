using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The arrangement of a class: the course actually given (its nodes in order) and the text id
    /// of its block (Scratch) texts.
    /// </summary>
    public class CourseArrangement
    {
        /// <summary>The course actually given to the class.</summary>
        public ActualCourse currActualCourse = new ActualCourse();

        public string scratchTextId;

        /// <summary>The node at <paramref name="index"/> of the actual course, null when out of range.</summary>
        public MortonChapterNodeInfo GetChapterNodeInfoByIndex(int index)
        {
            if (currActualCourse == null || currActualCourse.nodes == null || index < 0 || index >= currActualCourse.nodes.Count)
            {
                return null;
            }
            return currActualCourse.nodes[index];
        }

        /// <summary>The nodes of an arranged course, in order.</summary>
        public class ActualCourse
        {
            public List<MortonChapterNodeInfo> nodes = new List<MortonChapterNodeInfo>();

            /// <summary>The nodes by node id (the first of a repeated id wins).</summary>
            public Dictionary<int, MortonChapterNodeInfo> GetNodeDict()
            {
                Dictionary<int, MortonChapterNodeInfo> dict = new Dictionary<int, MortonChapterNodeInfo>();
                if (nodes == null)
                {
                    return dict;
                }
                foreach (MortonChapterNodeInfo node in nodes)
                {
                    if (node != null && !dict.ContainsKey(node.nodeId))
                    {
                        dict.Add(node.nodeId, node);
                    }
                }
                return dict;
            }
        }
    }
}

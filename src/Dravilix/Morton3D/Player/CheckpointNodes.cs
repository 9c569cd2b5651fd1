/*
 * Builds a directed graph of checkpoint nodes and edges from config and walks it depth-first from
 * the first node whose type is "Start". The constructor works in two passes: it first reads the
 * raw node and edge arrays, then links them. In the second pass each node gets the edges whose
 * source equals its id, and each edge gets the node whose id equals its target. Node.edges and
 * Edge.targetNode are set only by that second pass, so traversal assumes the objects came from
 * this constructor.
 */
using Dravilix.Morton3D.Player.Config;
using System.Linq;
using System.Collections.Generic;

namespace Dravilix.Morton3D.Player
{
    public class CheckpointNodes
    {
        /// <summary>
        /// Kept in config order; Traverse takes the first "Start" node in this order.
        /// </summary>
        public readonly Node[] nodes;
        public readonly Edge[] edges;

        /// <summary>
        /// The data argument is passed unchanged to every callback call, so callers can use it as a
        /// shared accumulator.
        /// </summary>
        public delegate void TraverseNodeDelegate(Node node, object data);

        public class Node
        {
            public readonly int id;
            public readonly string type;

            //仅为Question类型有效
            public readonly int questionId;

            //解析第二步生成
            public Edge[] edges;

            /// <summary>
            /// questionId is read only when the type is exactly "Question"; for any other type it
            /// stays 0.
            /// </summary>
            public Node(IConfig config)
            {
                id = config.ReadInt("id");
                type = config.ReadString("nodeType");

                if (type == "Question")
                {
                    questionId = config.ReadInt("questionId");
                }
            }

            /// <summary>
            /// Depth-first walk from this node along its outgoing edges. Each reachable node is
            /// visited once, even if reached by several paths or through a cycle.
            /// </summary>
            public void Traverse(TraverseNodeDelegate callback, object arg)
            {
                Traverse(callback, arg, new HashSet<Node>());
            }

            /// <summary>
            /// The visited set is shared across the whole recursion, so a node reached again by
            /// another path or a cycle is ignored. The callback runs before the children, in edge
            /// order, which gives a pre-order walk. Recursion depth grows with the longest path.
            /// </summary>
            private void Traverse(TraverseNodeDelegate callback, object arg, HashSet<Node> visited)
            {
                if (!visited.Add(this))
                {
                    return;
                }

                callback(this, arg);

                // A node with no outgoing edges has an empty array, so the walk stops there.
                foreach (var edge in edges)
                {
                    edge.targetNode.Traverse(callback, arg, visited);
                }
            }
        }

        public class Edge
        {
            public readonly int source;
            public readonly int target;
            public readonly string label;

            //解析第二步生成
            public Node targetNode;

            public Edge(IConfig config)
            {
                source = config.ReadInt("source");
                target = config.ReadInt("target");
                label = config.ReadString("label");
            }
        }

        /// <summary>
        /// Reads all nodes and edges first, then links them; linking needs both arrays complete.
        /// </summary>
        public CheckpointNodes(IConfig config)
        {
            nodes = config.ReadArray("nodes").Select((i) => new Node(i)).ToArray();
            edges = config.ReadArray("edges").Select((i) => new Edge(i)).ToArray();

            //第二步解析
            List<Edge> tempEdges = new List<Edge>();

            // Scans every edge for every node (nodes × edges work). The list is reused and
            // cleared, and ToArray gives each node its own array. Nodes sharing an id get the same
            // outgoing edges.
            foreach (var node in nodes)
            {
                tempEdges.Clear();
                foreach (var edge in edges)
                {
                    if (edge.source == node.id)
                    {
                        tempEdges.Add(edge);
                    }
                }

                node.edges = tempEdges.ToArray();
            }

            foreach (var edge in edges)
            {
                // First throws if no node has the target id; with duplicate ids, the earliest node
                // in the array wins.
                edge.targetNode = nodes.First((node) => edge.target == node.id);
            }
        }

        /// <summary>
        /// Nodes not reachable from the Start node are never visited. With no Start node, the
        /// callback is never called.
        /// </summary>
        public void Traverse(TraverseNodeDelegate callback, object arg)
        {
            Node startNode = null;
            foreach (var node in nodes)
            {
                if (node.type == "Start")
                {
                    startNode = node;
                    break;
                }
            }

            if (startNode == null)
            {
                return;
            }

            startNode.Traverse(callback, arg);
        }
    }
} //end namespace Dravilix.Morton3D.Player

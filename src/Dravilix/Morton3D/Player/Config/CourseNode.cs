/*
 * Builds one node of a course graph from config and provides graph walks and share-node skip
 * checks over it. The constructor maps nodeType to Start, End or Scene, reads the scene fields
 * only for Scene nodes, and turns a finish-class script into a Scene.Event that raises the
 * finishFlag system command. Nodes link through the children list, which GetAllPath and
 * GetAllNodes walk with an explicit stack. A node with a positive shareNodeId follows another
 * node's unlock state: ShouldBeSkipped looks that node up through the Course, SkipNodeIfNeeded
 * dispatches a skip event when it is locked, and CreateShareNodeEvents builds the matching
 * senseOver event separately.
 */
using System;
using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Runtime;
using JetBrains.Annotations;

using LitJson;

namespace Dravilix.Morton3D.Player.Config
{
    public class CourseNode
    {
        public enum Type
        {
            Start,
            Scene,
            End
        }

        public readonly int id;
        public float progress;
        public readonly Type nodeType;

        //<!-- 场景节点 -->
        public string nodeName;
        public readonly int sceneId;
        public Scene scene;
        /// <summary>
        /// Stays Int32.MaxValue when the key is absent; if the key is present but its text does not
        /// parse, TryParse sets it to 0.
        /// </summary>
        public int sequenceNo = Int32.MaxValue;
        [CanBeNull] public OnlineRes sceneIcon;

        public bool isSelection;
        public bool hideInSelectList;
        public bool achievementButton;

        public Scene.Event finishClassEvent = null;

        public readonly List<CourseNode> children = new List<CourseNode>();

        /// <summary> 共享节点id, >0表示该节点与共享节点id建立共享关系，因此当共享节点的场景开启状态是false，该节点需要跳过 </summary>
        public int shareNodeId ;

        public Scene.Event evtSkipNode;

        public CourseNode(IConfig config)
        {
            // A key holding null reads as an empty string, and any value other than Start or End
            // becomes Scene; a missing key throws.
            switch (config.ReadString("nodeType"))
            {
                case "Start":
                    this.nodeType = Type.Start;
                    break;
                case "End":
                    this.nodeType = Type.End;
                    break;
                default:
                    this.nodeType = Type.Scene;
                    break;
            }

            this.id = config.ReadInt("nodeId");

            // Zero when the key is absent or null, so by default the node is not a share node.
            this.shareNodeId = config.ReadInt("shareTargetNodeId", 0);
            this.progress = config.ReadSingle("nodeProgress");

            if (config.Has("sequenceNo"))
            {
                Int32.TryParse(config.ReadString("sequenceNo"), out this.sequenceNo);
            }

            if (this.nodeType == Type.Scene)
            {
                this.nodeName = config.ReadString("nodeName", "");
                this.sceneId = config.ReadInt("senseId");
                //沉浸式需求没有图标。加个空检查
                if(config.Has("nodeUrl")){
                    // Builds the icon from the nested object, which must carry httpPre,
                    // relativePath and suffix, and registers it in OnlineRes's static tables.
                    this.sceneIcon = new OnlineRes(config.Read("nodeUrl"));
                }
                this.isSelection = config.ReadBool("isSelection", false);
                this.hideInSelectList = config.ReadBool("hideInSelectList", false);
                this.achievementButton = config.ReadBool("achievementButton", false);
            }

            #region 结束课程触发语句处理
            // The null default means a missing key gives no finish event, and so does an empty
            // string.
            var finishClassScriptStr = config.ReadString("finishClassConditionCodeScript", null);
            
            if (!string.IsNullOrEmpty(finishClassScriptStr))
            {
                // Depends on shareNodeId having been read earlier in this constructor; share nodes
                // never get a finish event.
                if (this.isShareNode)
                {
                    Dravilix.Morton3D.Runtime.MortonLog.Debug("[ShareNode]FinishClass is not for share node!");
                }
                else
                {
                    // finishClassListenVars is required once a finish script exists; a missing key
                    // throws here.
                    var finishClassListenVars = config.ReadStringArray("finishClassListenVars");
                    var finishClassScript = config.ReadString("finishClassConditionCodeScript");

                    // Wraps the fields in the JSON shape that is read through JsonConfig:
                    // listenVars, conditionCodeScript and an execLogic system command.
                    JsonData eventConfig = new JsonData();
                    eventConfig["listenVars"] = new JsonData();
                    foreach (var varStr in finishClassListenVars)
                    {
                        eventConfig["listenVars"].Add(varStr);
                    }

                    eventConfig["conditionCodeScript"] = finishClassScript;
                    eventConfig["execLogic"] = new JsonData();
                    eventConfig["execLogic"]["commandType"] = "SystemCommand";
                    eventConfig["execLogic"]["funcKey"] = "finishFlag";

                    this.finishClassEvent = new Scene.Event(new JsonConfig(eventConfig));                    
                }
            }
            #endregion
        }

        /// <summary> 获取所有从开始节点到目标节点的所有路径 </summary>
        [CanBeNull]
        public static List<List<CourseNode>> GetAllPath(CourseNode root, CourseNode endNode = null)
        {
            // Returns null, not an empty list, when root is null or has no children.
            if (root == null || root.children == null || root.children.Count == 0) return null;
            List<List<CourseNode>> paths = new List<List<CourseNode>>();

            // Each stack entry carries its own copy of the path, so sibling branches never share a
            // list; later children are popped first.
            var stack = new Stack<(CourseNode node, List<CourseNode> path)>();
            stack.Push((root, new List<CourseNode>() {root}));

            while (stack.TryPop(out var top))
            {
                var node = top.node;
                var path = top.path;

                // Matched by id, and the target itself is dropped: for 1 → 2 → 3 with endNode 3,
                // the stored path is [1, 2].
                if (endNode != null && node.id == endNode.id)
                {
                    path.RemoveAt(path.Count - 1);
                    paths.Add(path);
                } //找到目标点了
                else if (node.nodeType == Type.End)
                {
                    paths.Add(path);
                } //遇到结束点
                else
                {
                    // There is no visited set, so the walk assumes no cycles reachable from root;
                    // a node reached by two routes is expanded once per route.
                    foreach (var child in node.children)
                    {
                        var newPath = new List<CourseNode>(path);
                        newPath.Add(child);
                        stack.Push((child, newPath));
                    }
                }
            }

            return paths;
        }

        /// <summary> 获取所有节点 </summary>
        [CanBeNull]
        public static HashSet<CourseNode> GetAllNodes(CourseNode root)
        {
            // The set drops repeats, but a shared child is pushed and expanded again for each
            // parent, so this walk also assumes no cycles.
            HashSet<CourseNode> virtualList = new HashSet<CourseNode>();
            var stack = new Stack<CourseNode>();

            stack.Push(root);
            while (stack.TryPop(out var node))
            {
                virtualList.Add(node);
                foreach (var child in node.children)
                {
                    stack.Push(child);
                }
            }

            return virtualList;
        }

        /// <summary>
        /// Only a positive id counts; zero or negative means an ordinary node.
        /// </summary>
        public bool isShareNode => shareNodeId > 0;

        /// <summary> 节点是否已解锁(如果是共享节点，判断目标节点是否解锁) </summary>
        public bool IsNodeUnlocked(Course course)
        {
            if (!isShareNode)
            {
                // An ordinary node is unlocked only once a scene has been attached and reports
                // isUnlocked.
                return this.scene != null && this.scene.isUnlocked;
            }
            else
            {
                // Follows the share link recursively, so a chain resolves to the scene of the
                // first non-share node; a missing target counts as locked.
                var shareNode = course.GetNodeById(this.shareNodeId);
                if (shareNode == null) return false;
                
                return shareNode.IsNodeUnlocked(course);
            }
        }

        /// <summary> 由于在json时找不到事件，所以放到加载课程时设置 </summary>
        public void CreateShareNodeEvents()
        {
            // For node 12 the event listens to var_out_ShareNode_12_isSkipped and, when that
            // becomes true, fires senseOver with skipped set to true.
            JsonData eventConfig = new JsonData();
            eventConfig["listenVars"] = new JsonData();
            eventConfig["listenVars"].Add($"var_out_ShareNode_{this.id}_isSkipped");

            eventConfig["conditionCodeScript"] = $"var_out_ShareNode_{this.id}_isSkipped == true";
            eventConfig["execLogic"] = new JsonData();
            eventConfig["execLogic"]["commandType"] = "SystemCommand";
            eventConfig["execLogic"]["funcKey"] = "senseOver";
            eventConfig["execLogic"]["skipped"] = true; //发给服务器的

            this.evtSkipNode = new Scene.Event(new JsonConfig(eventConfig));
        }

        /***
         * 共享节点跳过后，通知服务器，然后直接跳转到下一个节点
         * 如果要通知服务器，需要在事件中执行
         *以下是共享节点跳过判断流程：
         * 如果节点是共享节点，且共享的目标节点尚未解锁，则立即跳转到下一个节点
         * 这个需求需要在进入场景节点前立即判断，需要届时仅在进入节点进行判断，而不是进入场景节点后
         * 等到其他节点完成解锁后再进行判断，再跳转
        ***/
        public bool SkipNodeIfNeeded(Course course, IPlayer player)
        {
            MortonLog.Debug($"[ShareNode]Enter node id={this.id},scene id={this.sceneId},share node id={this.shareNodeId}");
            
            // Passes log=true so the reason is logged; the event name embeds the id, e.g.
            // onShareNode_12_Skip.
            if (ShouldBeSkipped(course, true))
            {
                // 有的节点没有共享事件listener，即使没有也不会报错，就不做特殊处理了
                player.EventDispatcher.DispatchEvent($"onShareNode_{this.id}_Skip", this, this);
                return true;
            }

            return false;
        }

        public bool ShouldBeSkipped(Course course, bool log = false)
        {
            if (this.isShareNode)
            {
                // Unlike IsNodeUnlocked, a missing target means no skip: the node is skipped only
                // when the target exists and is locked.
                var shareNode = course.GetNodeById(this.shareNodeId); //找到共享节点
                // 共享节点一定是场景节点，防止把开始节点的id设置为共享节点id，从而引起bug
                if (shareNode != null && !shareNode.IsNodeUnlocked(course)) //且共享节点没有开启
                {
                    if (log) MortonLog.Debug($"[ShareNode]this node={this.id}, target share node id={shareNodeId} is not unlocked, share node should be skipped!");
                    return true;
                }
            }
            return false;
        }
    }
}

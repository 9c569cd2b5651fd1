/*
 * Wraps one course node for the live classroom. The constructor inspects the node's scene objects
 * once and records which kind of page it is: a choice group, live windows with a video, a single
 * H5 page, a single video, or a composite of several media. The read-only flags then derive
 * everything else from those stored results. LiveCourseBranchNode adds root and parent links and a
 * key built from node ids, so nodes on a branching path can be told apart. The per-node answer
 * state is passed in and kept, not created here.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dravilix.Morton3D.Player.Config;
using UnityEngine;

#endregion

namespace Scripts.Hotfix.LiveCourseMorton
{
    public class LiveCourseNode
    {
        public int chapterId { get; private set; }
        public int questionStage;

        public LiveCourseNodeAnswer liveCourseNodeAnswer { get; private set; }

        /// <summary>
        /// Reads straight through to the wrapped node, so it is null whenever node is null.
        /// </summary>
        public List<CourseNode> children => node?.children;

        public SoVideo     soVideo;
        public CourseNode  node;

        public int    questionId;
        public string questionType;

        public virtual string nodeType => "singleNode";

        public bool isCompositeNode { get; private set; }
        public bool isQuizNode     => checkpointEnumType != 0;
        /// <summary>
        /// A branch can always be pushed. A composite node that also matches any interactive kind
        /// never can. Otherwise an H5, choice group, live window, quiz or personalizable video
        /// qualifies. For example, a composite node with a quiz checkpoint returns false, while the
        /// same checkpoint on a plain node returns true. Only LiveCourseBranchNode can make
        /// isBranch true.
        /// </summary>
        public bool isEnablePushNode
        {
            get
            {
                if (isBranch)
                    return true;
                if (isCompositeNode && (isH5 || isChoiceGroup || isLiveWindow || isQuizNode || isCanPublishVideo))
                    return false;

                if (isH5 || isChoiceGroup || isLiveWindow || isQuizNode) 
                    return true;
                 if( isCanPublishVideo)
                    return true;
                return false;
            }
        }
        public bool isSceneType    => isLiveWindow || isChoiceGroup || isCanPublishVideo;
        public bool isH5           { get; private set; }

        public bool isAIGCH5 { get; private set; }
        
        public bool isLiveWindow   => soLiveWindows is { Count: > 0 };
        public bool isChoiceGroup  => choiceGroups is { Count: > 0 };
        public bool isCanPublishVideo => soVideo is { allowPersonalizedReplacement: true };

        public string h5MonitorUrl => soH5?.kanbanUrl;

        public SoH5                         soH5          { get; private set; }
        public List<SoLiveWindow>           soLiveWindows { get; private set; }
        public List<ChoiceGroupItemInfo>    choiceGroups  { get; private set; }

        public bool                         IsNewTypingGame;

        /// <summary>
        /// Starts true, so a node without scene objects keeps live animation enabled.
        /// </summary>
        public bool isEnableLiveAnim { get; private set; } = true;

        public bool isScratchIDE => liveCourseIDEType is LiveCourseIDEType.SCRATCH;
        public bool isLiveIDE    => liveCourseIDEType is LiveCourseIDEType.SCRATCH or LiveCourseIDEType.PYTHON or LiveCourseIDEType.CPP;
        public bool isPyIDE      => liveCourseIDEType is LiveCourseIDEType.PYTHON or LiveCourseIDEType.CPP;
        public bool isTypingGame => questionType == "TYPING";

        public virtual bool                   isBranch    => false;
        public virtual int                    branchCount => 0;
        public virtual List<List<CourseNode>> branches    => null;
        public virtual LiveCourseBranchNode   subTreeRoot => null;

        public bool isEmpty => node == null;

        public LiveCourseCheckpointType checkpointEnumType;
        public LiveCourseQestionType    liveCourseQestionType  = LiveCourseQestionType.NONE;
        public LiveCourseIDEType        liveCourseIDEType      = LiveCourseIDEType.NONE;

        public List<QuestionAnalyze>    quizAnalysis           = new();

        public LiveCourseNode(int chapterId, CourseNode node, LiveCourseCheckpointType checkpointEnumType, LiveCourseNodeAnswer nodeAnswer)
        {
            this.node                 = node;
            this.chapterId            = chapterId;
            this.liveCourseNodeAnswer = nodeAnswer;
            this.checkpointEnumType   = checkpointEnumType;

            // Nodes with no scene or no scene objects skip all detection and keep the defaults:
            // not composite, not H5, no choice groups or live windows, and live animation on.
            if (node         != null && node.scene  != null &&
                node.scene.objects is { Length: > 0 })
            {
                isEnableLiveAnim = node.scene.isEnableLiveAnim;

                // The scene's sub-page type picks one of three detections, and only the last one
                // can mark the node composite or H5.
                if (node.scene.subPageType == "选择投票")
                {
                    // Every SoChoiceQuestion becomes one ChoiceGroupItemInfo in scene order, so
                    // the cast below cannot yield null. choiceGroups stays null when none are
                    // found, which keeps isChoiceGroup false.
                    var groupItems = node.scene.objects
                                         .Where(obj => obj is SoChoiceQuestion)
                                         .ToList();
                    if (groupItems is { Count: > 0 })
                    {
                        choiceGroups = new List<ChoiceGroupItemInfo>();

                        foreach (var item in groupItems)
                        {
                            var soChoiceQuestion = item as SoChoiceQuestion;

                            var data = new ChoiceGroupItemInfo()
                            {
                                soChoiceQuestion = soChoiceQuestion,
                                uuid             = soChoiceQuestion.uuid,
                                showType         = soChoiceQuestion.showType,
                                showName         = soChoiceQuestion.objectName,
                            };

                            choiceGroups.Add(data);
                        }
                    }
                }
                else if (node.scene.subPageType == "视频上台")
                {
                    // The list is created even when the scene has no windows, but isLiveWindow
                    // still needs at least one entry. When several videos are present, the last
                    // one wins.
                    soLiveWindows = new List<SoLiveWindow>();

                    foreach (var obj in node.scene.objects)
                    {
                        if (obj is SoLiveWindow window) soLiveWindows.Add(window);
                        if (obj is SoVideo        video) soVideo       = video;
                    }
                }
                else
                {
                    var list = node.scene.objects
                                   .Where(obj => obj is SoVideo ||
                                                 obj is SoDialogueGroup ||
                                                 obj is SoH5 ||
                                                 obj is SoCalculusBoard).ToList();
                    // More than one video, dialogue group, H5 or calculus board makes the node
                    // composite, and then soH5, isH5 and soVideo are left unset. With exactly one
                    // of them, say a single SoH5, the node becomes an H5 node.
                    isCompositeNode = list is { Count: > 1 };

                    if (!isCompositeNode)
                    {
                        var o = list.Find(obj => obj is SoH5);
                        if (o != null)
                        {
                            // An SoAIGCH5 is also an SoH5, so it takes the same path and
                            // additionally raises isAIGCH5.
                            isAIGCH5 = o is SoAIGCH5;
                            soH5     = o as SoH5;
                            isH5     = true;
                            // The H5's animation flag can only switch animation on. It cannot
                            // clear a true value taken from the scene.
                            isEnableLiveAnim |= soH5.enableAnswerQuestionAnimation;
                        }

                        // The list holds at most one item here, so an H5 node ends with soVideo
                        // null.
                        soVideo = list.Find(obj => obj is SoVideo) as SoVideo;
                    }
                }
            }
        }
    }

    public class LiveCourseBranchNode : LiveCourseNode
    {
        public override string nodeType => "branch";

        public LiveCourseBranchNode root { get; protected set; }
        public LiveCourseBranchNode parent { get; protected set; }
        /// <summary>
        /// These branch children are separate from the base children, which reads node.children.
        /// </summary>
        public List<LiveCourseBranchNode> children { get; protected set; }
        public string key { get; protected set; }

        /// <summary>
        /// One builder is shared by every instance. It is cleared before and after each key build,
        /// so no text carries over between nodes.
        /// </summary>
        private static StringBuilder sb = new();

        /// <summary>
        /// Walks parent links upward from this node, collecting node ids, and stops at the first
        /// ancestor without a node. Reversing puts the ids in top-down order, for example 3, 7, 12
        /// from ancestor to this node.
        /// </summary>
        public List<int> GetIdxListFromRootToThis()
        {
            var list = new List<int>();
            var current = this;
            
            while (current != null && current.node != null)
            {
                list.Add(current.node.id);
                current = current.parent;
            }
            
            list.Reverse();
            return list;
        }

        private List<List<CourseNode>> _branches;
        private LiveCourseBranchNode _subTree;

        /// <summary>
        /// A node counts as branching only with two or more candidate paths. A single path or a
        /// null list gives false, so isEnablePushNode falls through to its other checks.
        /// </summary>
        public override bool                          isBranch    => branchCount > 1;
        public override int                           branchCount => _branches?.Count ?? 0;
        public override List<List<CourseNode>>        branches    => _branches;
        public override LiveCourseBranchNode          subTreeRoot => _subTree;

        /// <summary>
        /// Root constructor: node must not be null, because the key is its id alone. The node is
        /// its own root and its own subtree root.
        /// </summary>
        public LiveCourseBranchNode(int chapterId, CourseNode node, LiveCourseCheckpointType checkpointEnumType, LiveCourseNodeAnswer nodeAnswer, List<List<CourseNode>> branches)
            : base(chapterId, node, checkpointEnumType, nodeAnswer)
        {
            _subTree = this;

            _branches = branches;
            children = new List<LiveCourseBranchNode>();

            root = this;

            key = node.id.ToString();
        }

        /// <summary>
        /// Child constructor: parent is assigned before the id walk below so the key covers the
        /// whole chain. With a null node no key is built and key stays null.
        /// </summary>
        public LiveCourseBranchNode(int chapterId, CourseNode node, LiveCourseCheckpointType checkpointEnumType, LiveCourseNodeAnswer nodeAnswer ,LiveCourseBranchNode parent, LiveCourseBranchNode root)
            : base(chapterId, node, checkpointEnumType, nodeAnswer)
        {
            this.root   = root;
            this.parent = parent;
            children    = new List<LiveCourseBranchNode>();

            if (node != null)
            {
                // This node's own id is always collected first, so the list is never empty and the
                // trailing-dash trim always has a character to remove. Ids 3, 7 and 12 give the
                // key 3-7-12.
                var indexList = GetIdxListFromRootToThis();

                sb.Clear();

                foreach (var i in indexList)
                {
                    sb.Append(i.ToString()).Append("-");
                }

                sb.Remove(sb.Length - 1,1);

                key = sb.ToString();

                sb.Clear();

                Debug.Log("[Live Course] Node key: " + key);
            }

        }
    }

    public class ChoiceGroupItemInfo
    {
        public SoChoiceQuestion soChoiceQuestion;
        public string                              uuid;
        public string                              showName;
        public string                              showType;
    }
}

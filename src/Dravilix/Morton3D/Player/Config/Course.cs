/*
 * Turns a course configuration into a graph of nodes, edges and scenes, and drives the learner's
 * movement from scene to scene at runtime. The constructor reads the config, sets the stage design
 * size, swaps share-node scenes in, and wires each node's children and the final nodes from the
 * edges. Build must run next, because it stores the player whose learning proxy most later methods
 * call. Entering, ending, jumping and restarting all work on currentScene, currentSceneId and
 * currentNodeId, which CurrentNode and the listener queries read. A string-keyed variable map
 * holds the event and function variables that UnlockNode evaluates in edge conditions; they are
 * loaded from stored progress and refreshed from scene variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using Scripts.Application;

namespace Dravilix.Morton3D.Player.Config;

public class Course
{
    /// <summary>
    /// Listener names that edge listenVars can contain. LoadVars registers a function variable
    /// under ListenerUserOrderGrade. BuildEffectiveLearningPercentConditions matches the two
    /// duration-percent names as substrings, so prefixed variable names also count.
    /// </summary>
    public const string ListenerUserOrderGrade = "UserOrderGrade";
    public const string ListenerEffectiveLearningDurationPercentCalculBoard = "effectiveLearningDurationPercentCalculBoard";
    public const string ListenerEffectiveLearningDurationPercentUnit = "effectiveLearningDurationPercentUnit";
    public const string ListenerServerCalCul= "ServerCalCul";
    private const string TAG = "Course";
    /// <summary>
    /// id comes from "arrangementId" and is part of every "var_out_Arrangement_{id}_Node_..." name
    /// built in Build and UpdateCourseVarsFromSceneVars, so output variables from different
    /// arrangements never share a key.
    /// </summary>
    public int id;
    public string key;
    /// <summary>The course package, course group and course of the configuration (0 when it names none).</summary>
    public int packId;
    public int groupId;
    public int courseId;
    /// <summary>
    /// nodes and edges are copied from the config as they are. Each node's children list, which
    /// navigation walks, is filled from the edges in the constructor.
    /// </summary>
    public CourseNode[] nodes;
    public bool hasFinishClassFlag;
    public CourseEdge[] edges;
    /// <summary>
    /// startNode is the last Start-type node found in the constructor loop, and stays null if there
    /// is none. finalNodes gets one entry per edge into an End node, holding that edge's source
    /// node, so a node with two End edges appears twice.
    /// </summary>
    public CourseNode startNode;
    public CourseNode[] finalNodes;
    /// <summary>
    /// scenes starts with one entry per "senses" item. InitShareNodes can replace or append
    /// entries, so after construction a scene's id may be a share node's sceneId rather than the
    /// senseId it was parsed from.
    /// </summary>
    public Scene[] scenes;
    public bool attendanceReward;
    /// <summary>The course's question bank settings ("questionBankConfig"); null when it has none.</summary>
    public IConfig questionBankConfig;
    public CourseRewardDetail attendanceRewardDetail;
    public bool completionReward;
    public CourseRewardDetail completionRewardDetail;
    public CourseReward[] rewards;
    public Checkpoint[] checkpoints;
    public string variableVersion;
    public string structureVersion;
    public string skin;
    
    /// <summary>
    /// Only EnterScene assigns currentScene. RestartScene replays it and does nothing while it is
    /// null.
    /// </summary>
    public Scene currentScene;

    /// <summary>What this course asks of the progress requests.</summary>
    public CourseLearningState LearningState { get; } = new CourseLearningState();

    /// <summary>
    /// Set to true once any node gets a second child from the edges. It selects the linear or the
    /// branching rebuild in MakeScenesContinous, and decides whether InitEventVars loads variables
    /// at all.
    /// </summary>
    public bool isBranch;

    IPlayer _player;
    /// <summary>
    /// Keyed by node id. Dictionary.Add in the constructor throws if two nodes share an id.
    /// </summary>
    private Dictionary<int, CourseNode> _nodeMap = new Dictionary<int, CourseNode>();
    
    /// <summary>Size of the code-IDE thumbnail saved as a question's snapshot (Scratch stage size, 480 x 360).</summary>
    public int CodeThumbWidth = 480;
    public int CodeThumbHeight = 360;
    /// <summary>
    /// -1 means no scene has been entered. CurrentNode treats any sceneId of 0 or less as having no
    /// current node.
    /// </summary>
    public int currentSceneId = -1;
    public int currentNodeId = -1;
    /// <summary>
    /// IsClickEnter copies IsClickNode on each EnterScene, and EnterScene then sets IsClickNode
    /// back to false, so a click flag applies to one entry only. Nothing in this class sets
    /// IsClickNode to true.
    /// </summary>
    public bool IsClickEnter;
    public bool IsClickNode = false;

    /// <summary>
    /// Maps a "senseId" to the picture URL found by InitNodePictureUrls. A duplicate senseId makes
    /// Add throw, and the per-item catch there logs it and skips that item.
    /// </summary>
    public Dictionary<int,string> NodePictureMap = new Dictionary<int,string>();
    
    /// <summary>
    /// The order of steps matters. Nodes must be in _nodeMap before InitShareNodes looks up target
    /// nodes, and scenes must already hold the share scenes before scene nodes are bound to scenes
    /// through GetScene.
    /// </summary>
    public Course(IConfig config)
    {
        // The resolution is read as "W*H". For example, "1334*750" gives a width of 1334 and a
        // height of 750. A value without exactly one '*' falls back to 1334x750, and so does a
        // non-numeric part, because int.Parse throws and the catch applies the same default.
        string resolution = config.ReadString("resolution", "1334*750");
        try
        {
            string[] whArr = resolution.Split('*');
            if (whArr.Length == 2)
            {
                int w = int.Parse(whArr[0]);
                int h = int.Parse(whArr[1]);
                AVGStage.DesignWidth = w;
                AVGStage.DesignHeight = h;
            }
            else
            {
                AVGStage.DesignWidth = 1334;
                AVGStage.DesignHeight = 750;
            }
        }
        catch (Exception e)
        {
            MortonLog.Info("resolution not found");
            AVGStage.DesignWidth = 1334;
            AVGStage.DesignHeight = 750;
        }

        // Derived after both branches. For example, 1334x750 gives a center of (667, 375).
        AVGStage.DesignCenter = new Vector2(AVGStage.DesignWidth * 0.5f, AVGStage.DesignHeight * 0.5f);

        id = config.ReadInt("arrangementId");
        key = config.ReadString("courseKey");
        packId = config.ReadInt("packId", 0);
        groupId = config.ReadInt("groupId", 0);
        courseId = config.ReadInt("courseId", 0);
        // skin stays null unless the key is present. EnterScene and RestartScene use it only when
        // a scene has no skin of its own.
        if (config.Has("skin"))
            skin = config.ReadString("skin");

        hasFinishClassFlag = false;
        nodes = config.ReadArray("nodes").Select(i => new CourseNode(i)).ToArray();
        edges = config.ReadArray("edges").Select(i =>
        {
            var edge = new CourseEdge(i);
            return edge;
        }).ToArray();

        // Scenes are read from the "senses" key, and each one is given the arrangement id.
        scenes = config.ReadArray("senses").Select(i => new Scene(i,id)).ToArray();

        // "attendance" is read without a default, while "completion" defaults to 0. Each flag is
        // true only when its value is exactly 1.
        attendanceReward = config.ReadInt("attendance") == 1;
        if (config.Has("questionBankConfig"))
        {
            questionBankConfig = config.Read("questionBankConfig");
        }
        var detailsKey = "attendanceDetails";
        if (config.Has(detailsKey))
        {
            attendanceRewardDetail = new CourseRewardDetail(config.Read(detailsKey));
        }

        completionReward = config.ReadInt("completion", 0) == 1;
        detailsKey = "completionDetails";
        if (config.Has(detailsKey))
        {
            completionRewardDetail = new CourseRewardDetail(config.Read(detailsKey));
        }

        rewards = config.ReadArray("rewards").Select(i =>
        {
            var reward = new CourseReward(i);
            return reward;
        }).ToArray();

        if (config.Has("checkpoints"))
        {
            checkpoints = config.ReadArray("checkpoints").Select(i =>
            {
                var checkpoint = new Checkpoint(i);
                return checkpoint;
            }).ToArray();
        }

        variableVersion = config.ReadString("variableVersion");
        structureVersion = config.ReadString("structureVersion");

        foreach (var node in nodes)
        {
            _nodeMap.Add(node.id,node);
        }
        // Runs before the scene-binding loop so that share nodes resolve to their replacement
        // scenes, whose ids equal the share nodes' sceneIds.
        InitShareNodes(config);
        // build nodes children nodes
        foreach (var node in nodes)
        {
            if (node.nodeType == CourseNode.Type.Start)
            {
                startNode = node;
            }
            if (node.nodeType == CourseNode.Type.Scene)
            {
                // Every Scene node needs a scene with its sceneId, because the lines that follow
                // dereference the result of GetScene without a check.
                node.scene = GetScene(node.sceneId);
                // SourceId links a scene back to its node. EnterScene copies it into
                // currentNodeId.
                node.scene.SourceId = node.id;
                node.scene.finishClass = node.finishClassEvent;
                node.scene.evtSkipNode = node.evtSkipNode;
            }

            // Any node carrying a finishClassEvent sets the flag, whatever its type.
            if (node.finishClassEvent != null)
            {
                hasFinishClassFlag = true;
            }
        }
        // build final node
        List<CourseNode> finals = new List<CourseNode>();
        // init edge and node parent children
        foreach (var edge in edges)
        {
            CourseNode from;
            // An edge that names an unknown node is logged and skipped. It adds no child, cannot
            // make the course branching, and cannot add a final node.
            if (!_nodeMap.TryGetValue(edge.from, out from))
            {
                MortonLog.Info("source node {0} is invalid", edge.from);
                continue;
            }
            CourseNode to;
            if (!_nodeMap.TryGetValue(edge.to, out to))
            {
                MortonLog.Info("target node {0} is invalid", edge.to);
                continue;
            }

            from.children.Add(to);
            // A second outgoing edge from any single node marks the whole course as branching. For
            // example, a Start with one child and a scene with two children gives isBranch true.
            if (from.children.Count > 1)
            {
                isBranch = true;
            }
            
            // The node before the End is recorded, not the End itself, so IsFinalScene compares
            // scenes against the last scenes on the way to an end.
            if (to.nodeType == CourseNode.Type.End)
            {
                finals.Add(from);
            }
        }
        finalNodes = finals.ToArray();
    }

    /// <summary>
    /// Must run after construction and before any method that reads _player. For each scene node it
    /// collects the node-prefixed output variables that any edge listens to, turns them back into
    /// scene-local names, and hands them to MergeEvents. After that, every scene in scenes is built
    /// against the player.
    /// </summary>
    public void Build(IPlayer player)
    {
        _player = player;
        // build recursively for scene children
        foreach (var node in nodes)
        {
            if(node.scene == null)
                continue;
            List<string> outList = new List<string>();
            foreach (var buildEdge in edges)
            {
                // Built once per edge but identical for a given node. For example, arrangement 7,
                // node 5, scene type T and scene 12 give "var_out_Arrangement_7_Node_5_T_12_".
                var outPrefix = string.Format("var_out_Arrangement_{0}_Node_{1}_{2}_{3}_", id, node.id, node.scene.type, node.scene.id);
                for (int i = 0; i < buildEdge.listenVars.Length; i++)
                {
                    var eventVar = buildEdge.listenVars[i];
                    if (!eventVar.StartsWith(outPrefix))
                    {
                        continue;   
                    }
                    // Removing the prefix and adding "var_out_" back gives the scene-local name.
                    // For example, "var_out_Arrangement_7_Node_5_T_12_btn_OnClick" becomes
                    // "var_out_btn_OnClick", which reverses the renaming done in
                    // UpdateCourseVarsFromSceneVars.
                    string processedVarName = "var_out_" + eventVar.Replace(outPrefix, string.Empty);
                    if (!outList.Contains(processedVarName))
                    {
                        MortonLog.Info("[MortonBranch]Select listen var from edge=>" + eventVar + ",current=>" + node.id + ", processed=>" + processedVarName);
                        outList.Add(processedVarName);
                    }

                    // A variable ending in the pre-node right-ratio name is backed by a function
                    // variable that asks the learning proxy for this node's rate each time it is
                    // read. NewFuncVar replaces any earlier entry with the same name.
                    if (eventVar.EndsWith("CurArrangementPreNodeNormalQuestionRightRatio"))
                    {
                        
                        MortonLog.Debug("[MortonBranch]create var name=" + eventVar + " ignored, node id =" + node.id + ",edge[" + buildEdge.from + "," + buildEdge.to);

                        NewFuncVar(eventVar, () =>
                            {
                                var cr = _player.GetLearningProxy() as MortonLearningProxy;
                                return cr.CalculatePreNodeRightRate(node.id);
                            })
                            .SetExport(false); // 这些变量不导入
                    }
                }
            }
            // The list has no duplicates and is empty when no edge listens to this node's outputs.
            node.scene.MergeEvents(outList.ToArray());
        }
        // Builds every scene, including share scenes and any scene that no node points to.
        foreach (var scene in scenes)
        {
            scene.Build(player);
        }
    }

    /// <summary>
    /// A linear scan that returns the first edge matching both ids, or null. If several edges join
    /// the same pair, only the first is ever returned.
    /// </summary>
    public CourseEdge GetEdge(CourseNode from,CourseNode to)
    {
        for (int i = 0; i < edges.Length; i++)
        {
            var edge = edges[i];
            if (edge.from == from.id && edge.to == to.id)
            {
                return edge;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the source of the first edge into the given node, so with several incoming edges the
    /// answer depends on edge order. Returns -1 when there is none.
    /// </summary>
    public int GetLastNodeId(int _id)
    {
        for (int i = 0; i < edges.Length; i++)
        {
            var edge = edges[i];
            if (edge.to == _id)
            {
                return edge.from;
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Exact-match search over all edges' listen variables first, then over every scene's listen
    /// events.
    /// </summary>
    public bool ExistListener(string name)
    {
        for (int i = 0; i < edges.Length; i++)
        {
            var edge = edges[i];
            if (-1 != Array.IndexOf(edge.listenVars, name))
            {
                return true;
            }
        }
        for (int j = 0; j < scenes.Length; j++)
        {
            var scene = scenes[j];
            for (int l = 0; l < scene.listenEvents.Length; l++)
            {
                var e = scene.listenEvents[l];
                if (-1 != Array.IndexOf(e.listenVars, name))
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Only edges leaving the current node are checked. true means exact match and false means
    /// substring. A scene with a Scene node must have been entered first, because target is
    /// dereferenced without a null check.
    /// </summary>
    public bool ExistListenerCurrent(string name,bool matchesOrContains = true)
    {
        CourseNode target = CurrentNode;
        for (var i = 0; i < target.children.Count; i++)
        {
            var child = target.children[i];
            var edge = GetEdge(target, child);
            if (edge != null)
            {
                if (matchesOrContains)
                {
                    if (-1 != Array.IndexOf(edge.listenVars, name))
                    {
                        return true;
                    }
                }
                else
                {
                    if (-1 != Array.FindIndex(edge.listenVars, x => x.Contains(name)))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// resultList is appended to, never cleared, and names already in it are skipped, so repeated
    /// calls add up their matches. Any type other than 0, 1 or 2 matches nothing. It has the same
    /// precondition on the current node as ExistListenerCurrent.
    /// </summary>
    public void VisitListenerCurrent(string name,int type,List<string> resultList)
    {
        //type,0 equals,1 contains,2 startswith
        CourseNode target = CurrentNode;
        for (var i = 0; i < target.children.Count; i++)
        {
            var child = target.children[i];
            var edge = GetEdge(target, child);
            if (edge != null)
            {
                for (int j = 0; j < edge.listenVars.Length; j++)
                {
                    var listenVar = edge.listenVars[j];
                    bool matched = (type == 0 && listenVar == name) || (type == 1 && listenVar.Contains(name)) ||
                                   (type == 2 && listenVar.StartsWith(name));
                    if (matched)
                    {
                        //matched here
                        if (!resultList.Contains(listenVar))
                        {
                            resultList.Add(listenVar);
                        }
                       
                    }
                }
            }
        }

    }
    
    /// <summary>
    /// Edges are always visited, and scene listen events only when visitScene is true. Each name is
    /// passed as many times as it occurs, and a null visitor just walks the lists.
    /// </summary>
    public void VisitListeners(Action<string> visitor,bool visitScene=false)
    {
        for (int i = 0; i < edges.Length; i++)
        {
            var edge = edges[i];
            for (int j = 0;j < edge.listenVars.Length; j ++)
            {
                visitor?.Invoke(edge.listenVars[j]);
            }
        }
        
        if(visitScene)
        {
            for (int j = 0; j < scenes.Length; j++)
            {
                var scene = scenes[j];
                for (int l = 0; l < scene.listenEvents.Length; l++)
                {
                    var e = scene.listenEvents[l];
                    for (int k=0;k < e.listenVars.Length;k++)
                    {
                        visitor?.Invoke(e.listenVars[k]);
                    }
                }
            }
        }
        
    }

    /// <summary>
    /// Switches the current scene and records the entry with the learning proxy. It then recomputes
    /// the remaining-node counts, gives the node a chance to skip, sends tracking, and renames
    /// visible clickable objects in order.
    /// </summary>
    void EnterScene(Scene scene, Scene.EnterType enterType)
    {
        // Exit runs on the previous scene before the swap. Re-entering the current scene calls
        // Exit and then Enter on the same object.
        currentScene?.Exit();
        currentScene = scene;
        currentScene?.Enter();
        
        currentSceneId = scene.id;
        currentNodeId = scene.SourceId;
        scene.isRestart = false;
        scene.enterType = enterType;

        var learnProvider = _player.GetLearningProxy();
        HotLog.LogTrack(TAG,$"EnterScene: nodeId:{currentNodeId} sceneId:{scene.id} scenName:{scene.name}");
        //设置evt课件皮肤
        AVGStage.Instance.dialogue.SetSkin(!string.IsNullOrEmpty(scene.skin) ? scene.skin : skin);
        AVGStage.Instance.Runner.PushTree(scene.InitTree);
        // The scene id is recorded as unlocked only when UnlockScene returns true.
        if(scene.UnlockScene())
            learnProvider.SetSceneUnlock(scene.id.ToString());
        
        // The entered scene must belong to a Scene node, because the id is read from the lookup
        // result directly.
        learnProvider.OnEnterScene(GetNodeBySceneId(scene.id).id,
             scene.id);

        // isEnd false makes PrepareEndScene compute the counts even for a final scene, as long as
        // the course is not completed.
        PrepareEndScene(scene, false);

        CourseNode courseNode = GetNodeBySceneId(scene.id);
        if (courseNode != null)
        {
            courseNode.SkipNodeIfNeeded(this, _player);
        }
        
        // IsClickNode is captured before being cleared, and tracking is told the entry was
        // automatic when it was not a click.
        IsClickEnter = IsClickNode;
        ((learnProvider as MortonLearningProxy))?.TrackMortonNodeEnterEvent(!IsClickNode, courseNode != null ? courseNode.isShareNode :  false);
        IsClickNode = false;

        // airTestId restarts at 0 on every entry and rises with each rename. Visible clickable
        // objects therefore become "ht_clickable_1", "ht_clickable_2" and so on, in listen-event
        // order. An object matched by several listen variables is renamed again with a higher
        // number each time.
        scene.airTestId = 0;
        var sceneObjects = scene.objects;
        foreach (var sceneEvent in scene.listenEvents)
        {
            foreach (var listenVar in sceneEvent.listenVars)
            {
                foreach (var o in sceneObjects)
                {
                    if (listenVar.Contains(string.Format("{0}_isOnclick", o.id)))
                    {
                        var comp = AVGStage.Instance.GetElement(o.uniqueName) as GUIElement;
                        if (comp != null &&  comp.go != null && comp.go.visible)
                        {
                            comp.go.displayObject.gameObject.name = string.Format("ht_clickable_{0}", ++scene.airTestId);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Always stops audio and tracks the leave, even when next is null. It returns true only when
    /// next is an End node. A null next returns false without entering anything, which is how
    /// JumpScene closes the current scene. Any other node's scene is entered as an automatic entry.
    /// </summary>
    public bool EndScene(CourseNode next)
    {
        // 停止当前场景所有语音
        AVGStage.Instance.StopAudioElements();
        
        (_player.GetLearningProxy() as MortonLearningProxy)?.TrackMortonNodeLeaveEvent(!IsClickNode);
        if (next == null)
        {
            return false;
        }

        if (next.nodeType == CourseNode.Type.End)
        {
            MortonLog.Info("node is end");
            return true;
        }
        EnterScene(next.scene,Scene.EnterType.Auto);
        return false;
    }

    /// <summary>
    /// 获取课程进入时第一个场景id
    /// </summary>
    /// <returns></returns>
    public int GetStartScene()
    {
        // Delegates to the overload, using the proxy of the player set by Build.
        return GetStartScene(_player.GetLearningProxy());
    }

    /// <inheritdoc cref="GetStartScene()"/>
    public int GetStartScene(ILearningProxy learningProxy)
    {
        // 直接体验课程
        if (AppModule.LaunchArgument is PrepareCourseArgument)
        {
            // In prepare-course mode, a finished chapter gives -1 and otherwise the last scene id.
            // In a live course, the last scene id is returned even when the chapter is finished.
            // Otherwise a finished chapter gives -1, and an unlock list gives its last entry: for
            // example, [3, 5, 9] gives 9. -1 lets EnterStartScene choose the start itself.
            if (learningProxy is { ChapterData: { finished: true } })
            {
                return -1;
            }
            return learningProxy.ChapterLearningProcess.lastSceneId;
        }

        if (AppModule.IsInLiveCourse)
        {
            return learningProxy.ChapterLearningProcess.lastSceneId;
        }

        if (learningProxy is { ChapterData: { finished: true } })
        {
            return -1;
        }

        if (learningProxy.ChapterLearningProcess?.unLockScenes is { Count: > 0 })
        {
            var unLockScenes = learningProxy.ChapterLearningProcess.unLockScenes;
            var index = unLockScenes.Count - 1;
            return unLockScenes[index];
        }

        return -1; // start scene
    }
 
    /// <summary>
    /// An id that resolves to a scene is entered directly. Otherwise, with a proxy available, the
    /// first unlocked scene is used; if nothing is unlocked yet, the start node's edges are
    /// evaluated through UnlockNode. The last fallback is the start node's first child.
    /// </summary>
    public void EnterStartScene(int sceneId = -1, Scene.EnterType enterType = Scene.EnterType.Start)
    {
        Scene scene = GetScene(sceneId);
        if (scene == null)
        {
            // 如果 sceneId小于0
            var learnProvider = _player?.GetLearningProxy();
            if (learnProvider != null)
            {
                if (learnProvider.ChapterLearningProcess?.unLockScenes is { Count: > 0 })
                {
                    // 获取上次解锁点
                    sceneId = learnProvider.ChapterLearningProcess.unLockScenes[0];
                }
                else
                {
                    // 未学习时，从开始节点获取下一个节点
                    var node = UnlockNode(startNode, true); // start to c1
                    // When no start edge matches, UnlockNode returns the start node itself, which
                    // has no scene, so this case falls through to the lookup and then the
                    // fallback.
                    if (node != null && node.nodeType != CourseNode.Type.End && node.scene != null)
                    {
                        if (node.scene.UnlockScene())
                            learnProvider.SetSceneUnlock(node.scene.id.ToString());
                        
                        sceneId = node.sceneId;
                    }
                }
                scene = GetScene(sceneId);
            }

            if (scene == null)
            {
                // Needs a Start node with at least one child, because both are dereferenced here
                // without a check.
                scene = startNode.children[0].scene;
            }
        }

        EnterScene(scene, enterType);
    }

    /// <summary>
    /// Returns the first scene with that id. Only a positive id logs a warning, so -1 and 0 are
    /// looked up silently.
    /// </summary>
    public Scene GetScene(int id)
    {
        foreach (Scene t in scenes)
        {
            if (t.id == id) return t;
        }

        if(id > 0)
            MortonLog.Warn("Course.GetScene({0})  is not exist.", id);
        return null;
    }

    /// <summary>
    /// A negative id means the current scene and 0 means the start node's first child. For example,
    /// JumpScene(-1) with currentSceneId 12 re-enters scene 12 as a Jump. When the scene is not
    /// found, the method returns -1 and leaves the current scene running.
    /// </summary>
    public int JumpScene(int sceneId)
    {
        if (sceneId < 0) sceneId = currentSceneId;
        var scene = sceneId == 0 ? startNode.children[0].scene : GetScene(sceneId);
        if (scene != null)
        {
            // 停止当前场景所有语音
            AVGStage.Instance.StopAudioElements();
            // The runner stack is cleared and the leave is tracked before EnterScene pushes the
            // new scene's InitTree.
            AVGStage.Instance.CleanupRunnersStack();
            EndScene(null);
            EnterScene(scene, Scene.EnterType.Jump);
            return scene.id;
        }

        return -1;
    }
    
    public CourseNode CurrentNode
    {
        // Scans nodes on every access, so loops that read CurrentNode repeatedly also repeat the
        // scan.
        get { return currentSceneId <= 0 ? null : GetNodeBySceneId(currentSceneId); }
    }

    /// <summary>
    /// Returns the first Scene-type node with that sceneId, and logs when there is none.
    /// </summary>
    public CourseNode GetNodeBySceneId(int id)
    {
        foreach (CourseNode t in nodes)
        {
            if (t.nodeType == CourseNode.Type.Scene && t.sceneId == id)
            {
                return t;
            }
        }

        MortonLog.Info("Course.GetNodeBySceneId({0})  is not exists.", id);
        return null;
    }
    //node.id to sceneId
    public int ConvertNodeIdToSceneId(int nodeId)
    {
        // Known node ids must belong to Scene nodes, since node.scene is read without a check.
        // Unknown ids come back unchanged, so the result does not show which case happened.
        CourseNode node;
        if (_nodeMap.TryGetValue(nodeId, out node))
        {
            return node.scene.id;
        }
  
        return nodeId;
    }
    
    /// <summary>
    /// Returns null for an unknown id, unlike ConvertNodeIdToSceneId.
    /// </summary>
    public CourseNode GetNodeById(int id)
    {
        CourseNode node;
        if (_nodeMap.TryGetValue(id, out node))
        {
            return node;
        }
        return null;
    }
    
    
    /// <summary>
    /// Start goes to its first child. For other nodes, the current scene's position in unLockScenes
    /// decides which child counts as already reached. For example, with [1, 2, 3, 4] and current
    /// scene 3 at index 2, a child whose scene is at index 3 (scene 4) is returned. If the current
    /// scene is missing, its index is -1, so a child holding the first unlocked scene matches. A
    /// finished chapter falls back to an End child, and otherwise the result is null.
    /// </summary>
    public CourseNode GetNextNode(CourseNode current)
    {
        if (current == null)
        {
            return null;
        }

        if (current.nodeType == CourseNode.Type.Start)
        {
            return current.children[0];
        }

        var learningProxy = _player.GetLearningProxy();
        
        // 获取当前章节已解锁场景id（学习记录中的 id > 0 的场景id）中当前场景的索引 例如： [1, 2, 3, 4] 那么 current 为 3 时， currentIndex = 2
        int currentIndex = current.scene != null
            ? learningProxy.ChapterLearningProcess?.unLockScenes is { Count: > 0 }
            ? learningProxy.ChapterLearningProcess.unLockScenes.IndexOf(current.scene.id)
            : -1
            : -1;
        
        // An End child is taken only when it is the node's only child. With other children
        // present, reaching the end is left to the unlock-order check or the finished-chapter
        // fallback.
        for (int i = 0; i < current.children.Count; i++)
        {
            var child = current.children[i];
            if (child.nodeType == CourseNode.Type.End)
            {
                // 当前场景打通 离结束只有一个分支时， 检查是否是直播课
                var hasOneBranch = current.children.Count == 1;
                if (!hasOneBranch)
                {
                    continue;
                }
                // 获取 MortonLearningProxy
                if( AppModule.IsInLiveCourse && learningProxy != null && learningProxy is MortonLearningProxy mortonLearningProxy)
                {
                    // In a live course with a non-student app handle, the current node is returned
                    // instead of the End, so the chapter is not completed from that side.
                    if( mortonLearningProxy.AppProxyHandle != null && mortonLearningProxy.AppProxyHandle.isStudent == false)   //老师底座不完成
                        return current ;
                }
                return child;
            }
            // Non-End children are assumed to have a scene here, since child.scene.id is read
            // directly.
            if (learningProxy.ChapterLearningProcess?.unLockScenes is { Count: > 0 } && learningProxy.ChapterLearningProcess.unLockScenes.IndexOf(child.scene.id) == currentIndex + 1)
            {
                // 当前节点的剩余节点中，若存在下一个已解锁场景的id ，表示当前场景已经通过，归属于当前节点的下一个节点的任意子节点的场景素材 为获取场景的第一类条件
                return child;
            }
            
        }

        // 如果章节已经完成，就取结束节点
        if (learningProxy.ChapterData is { finished: true })
        {
            // Only reached when no child matched above. It returns the first End child regardless
            // of how many children there are.
            for (int i = 0; i < current.children.Count; i++)
            {
                var child = current.children[i];
                
                if (child.nodeType == CourseNode.Type.End)
                {
                    return child;   
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Works in two passes. The first evaluates conditioned edges in child order and returns the
    /// first child whose condition is true; edges with no variables, or whose first variable is
    /// "default", are skipped. The second pass returns the first child whose edge starts with
    /// "default". When nothing matches, the current node itself comes back, which callers can
    /// compare with the input.
    /// </summary>
    public CourseNode UnlockNode(CourseNode current, bool isStart = false)
    {
        var mortonLearningProxy = (_player.GetLearningProxy() as MortonLearningProxy);
        for (int i = 0; i < current.children.Count; i++)
        {
            var child = current.children[i];
            var edge = GetEdge(current, child);
            if (edge == null || edge.listenVars.Length == 0 || edge.listenVars[0] == "default")
                continue;
            
            if (isStart)
            {
                // On the start node, only edges listening to the order grade or to a microphone or
                // camera variable are evaluated. For example, an edge listening only to a button
                // click is skipped.
                var ret = Array.FindIndex(edge.listenVars, x => x == "UserOrderGrade" || x.EndsWith("device_1_Microphone") || x.EndsWith("device_1_Camera"));
                if (-1 == ret)
                {
                    continue;//start node adapter
                }
            }
            // The context maps each listen variable to its EventVar from _varMap. A name repeated
            // within one edge makes Dictionary.Add in GetEventVars throw.
            var contexts = GetEventVars(edge.listenVars);
            var expression = new ExecutableConditionExpression(contexts, edge.conditionCodeScript);
            
            var contextValues = string.Empty;
            foreach (var ctx in contexts)
            {
                contextValues += "key=" + ctx.Key + ", value=" + ctx.Value.value;
            }
            MortonLog.Info("[MortonBranch]GetNextNode from node=" + current.id + " to=" + child.id + " with expression = " + edge.conditionCodeScript + ",context values = " + contextValues);

            // The condition is read once. The context values are then copied as strings into a
            // JSON object for branch tracking, together with the script and the result.
            var result = expression.ConditionValue;
            
            JsonData logicInfo = new JsonData();
            logicInfo.SetJsonType(JsonType.Object);
            foreach (var ctx in contexts)
            {
                logicInfo[ctx.Key] = ctx.Value.ToString();
            }

            mortonLearningProxy?.TrackJudgeBranchDataDetail(edge.from, edge.to, logicInfo,edge.conditionCodeScript,result);
            if (result)
            {
                MortonLog.Info("[MortonBranch]result == true");
                return child;
            }
            else
            {
                MortonLog.Info("[MortonBranch]result == false");
            }
        }

        for (int i = 0; i < current.children.Count; i++)
        {
            var child = current.children[i];
            var edge = GetEdge(current,child);
            if (edge != null && edge.listenVars.Length != 0 && edge.listenVars[0] == "default")
            {
                return child;
            }
        }

        // Returning the input node tells the caller that nothing moved.
        return current; // 没有可用的节点 不更新
    }

    /// <summary>
    /// Returns the scene listed right after sceneId in unLockScenes. For example, [2, 5, 8] and 5
    /// give scene 8, while 8 or an id not in the list gives null. Without an unlock list, or
    /// without a ChapterLearningProcess, the scene for sceneId itself is returned.
    /// </summary>
    public Scene GetNextScene(int sceneId)
    {
        var learnProvider = _player.GetLearningProxy();
        if (learnProvider.ChapterLearningProcess?.unLockScenes != null)
        {
            int unList = learnProvider.ChapterLearningProcess.unLockScenes.IndexOf(sceneId);
            if (-1 != unList && learnProvider.ChapterLearningProcess.unLockScenes.Count > unList + 1)
            {
                return GetScene(learnProvider.ChapterLearningProcess.unLockScenes[unList + 1]);
            }
        }
        else
        {
            return GetScene(sceneId);
        }

        return null;
    }
    
    /// <summary>
    /// An End child counts as unlocked regardless of completion, unlike IsCourseNodePassed, which
    /// asks the proxy.
    /// </summary>
    public bool IsNextSceneUnlocked()
    {
        if (CurrentNode == null)
        {
            return false;
        }
        for (int i = 0; i < CurrentNode.children.Count; i++)
        {
            var child = CurrentNode.children[i];
            if (child.nodeType == CourseNode.Type.End)
            {
                return true;
            }
            if (child.scene != null && child.scene.isUnlocked)
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// For an End child with a player set, the method returns CourseCompleted immediately and
    /// checks no later children. Without a player it moves on to the next child.
    /// </summary>
    public bool IsCourseNodePassed(CourseNode node)
    {
        if(node == null)
         return false;
        for (int i = 0; i < node.children.Count; i++)
        {
            var child = node.children[i];
            if (child.nodeType == CourseNode.Type.End)
            {
                if (_player != null)
                {
                    return _player.GetLearningProxy().CourseCompleted;
                }
            }
            
            if (child.scene != null && child.scene.isUnlocked)
            {
                return true;
            }
        }
        return false;
    }
    
    
    public bool IsCourseNodePassed(int nodeId)
    {
        CourseNode node = GetNodeById(nodeId);
        return this.IsCourseNodePassed(node);
    }

    /// <summary>
    /// morton采用线性关系 需要让场景之间连续 通关检测不能失效
    /// 处理5.7.0 播放任务后 换部署 场景id通关后未成连续 需要处理
    ///【断档特例】
    ///5月3日13点右上角开启体系化教学，学生学习到了5.11场景，并退出了。5月5日学生上课，发现右上角未开启体系化教学，重新进入也没有开启，学生新下发任务后开启。
    ///课程结构与7月21日创建的一致，学生学习记录如下
    /// 注意倒序排列
    ///[
    ///    "5.14",
    ///    "5.12",
    ///    "5.10",
    ///    "5.8",
    ///    "5.7",
    ///    "5.5",
    ///    "5.3",
    ///    "5.2",
    ///    "5.1"
    ///]
    /// </summary>
    public void MakeScenesContinous(ILearningProxy learningProxy)
    {
        // Rewrites the stored unlock list so that it forms a connected path through the graph.
        var chapterProcess = learningProxy.ChapterLearningProcess;
        // Linear course: the first walk follows first children from the start and records the last
        // node that is unlocked, either in the list or, when online, according to
        // GetSceneLockInfo. The second walk collects scene ids up to that node.
        if (!isBranch)
        {
            List<int> c = new List<int>();
            CourseNode node = startNode;
            CourseNode sceneLast = startNode;
            while (node!= null)
            {
                if(node.scene != null)
                {
                    if(chapterProcess.unLockScenes.Contains(node.scene.id) || (learningProxy.GetSceneLockInfo(node.scene.id.ToString()) && !AppDefines.IsOfflineVersion ))
                    {
                        sceneLast = node;
                    }
                }
                node = node.children.Count > 0 ? node.children[0] : null;
            }
            node = startNode;
            while (node != null)
            {
                if (node.scene != null)
                {
                    // 离线课通过学习记录 获取已学习的场景id  在线课直接获取所有已经学习的场景id
                    bool offlineCanUnLock = AppDefines.IsOfflineVersion && chapterProcess.unLockScenes.Contains(node.scene.id);
                    // For example, path scenes 1 to 5 with [1, 2, 4] unlocked give [1, 2, 3, 4]
                    // online and [1, 2, 4] offline. Either way the ids end up in path order.
                    if (!AppDefines.IsOfflineVersion || offlineCanUnLock)
                        c.Add(node.scene.id);
                }
                if (sceneLast == node) break;
                node = node.children.Count > 0 ? node.children[0] : null;
            }
            // The list is replaced as a whole, even when nothing has changed.
            chapterProcess.unLockScenes = c;
        }
        else
        {
            // Branching course: starting at index 1, each entry must be a child of the previously
            // kept scene's node. Entries that fail are removed. For example, [1, 3, 4] where 1
            // leads to 3 and 3 leads to 4 stays as it is, while [1, 4] without an edge from 1 to 4
            // loses 4. The first entry must map to a Scene node, because lastNode is read without
            // a check.
            int lastMorton = chapterProcess.unLockScenes.Count > 0 ? chapterProcess.unLockScenes[0] : -1;
            List<int> lists = new List<int>();
            for (int i = 1; i < chapterProcess.unLockScenes.Count; i++)
            {
                var id = chapterProcess.unLockScenes[i];
                var lastNode = GetNodeBySceneId(lastMorton);
                var currNode = GetNodeBySceneId(id);
                if (currNode == null)
                {
                    // Decrementing i after RemoveAt keeps the loop on the element that moved into
                    // the freed slot.
                    chapterProcess.unLockScenes.RemoveAt(i--); // 避免重复删除
                    continue;
                }
                if (AppDefines.IsOfflineVersion && lists.Contains(lastNode.sceneId)) // offline course is not acceptable to jump
                {
                    chapterProcess.unLockScenes.RemoveAt(i--); // 避免重复删除
                    continue;
                }
                lists.Add(lastNode.sceneId);
                var node = lastNode.children.Find(x => x.sceneId == id); // 需要用最后一个节点寻找储存的节点 否则会断
                if (node == null)
                {
                    chapterProcess.unLockScenes.RemoveAt(i--); // 避免重复删除
                    continue;
                }
                lastMorton = node.sceneId;
            }
        }
    }
    
    /// <summary>
    /// 初始化事件变量
    /// </summary>
    /// <param name="learningProxy"></param>
    public void InitEventVars(ILearningProxy learningProxy)
    {
        // A linear course leaves _varMap as Build left it. Only a branching course loads stored
        // values and registers the function variables.
        if (!isBranch)
        {
            // 常规课程不保存事件变量 
            return;
        }
        // 判断条件变量，需要手动创建保存位置
        LoadVars(learningProxy);
    }
    
    /// <summary>
    /// Unlike EnterScene, it does not call Exit or Enter, notify the proxy, or recompute counts. It
    /// clears the runner stack, replays the scene's InitTree, and resets local variables.
    /// </summary>
    public void RestartScene()
    {
        if (currentScene == null)
        {
            MortonLog.Debug("[RestartScene]no scene exist!");
            return;
        }
        var target = currentScene;
        HotLog.LogTrack(TAG,$"RestartScene: {target.id} {target.name}");
        //destroy everying in scene
        AVGStage.Instance.Runner.ClearStack();
        // 停止当前场景所有语音
        AVGStage.Instance.StopAudioElements();

        // isRestart true is how the replayed scene can tell a restart from a normal entry.
        // EnterScene always sets it back to false.
        target.isRestart = true;
        target.enterType = Scene.EnterType.Start;
        AVGStage.Instance.dialogue.SetSkin(!string.IsNullOrEmpty(target.skin) ? target.skin : skin);
        AVGStage.Instance.Runner.PushTree(target.InitTree);
        
        // reset local vars
        _player.GetLearningProxy().UnitLearningInfo.ResetLocalVars();
    }

    /// <summary>
    /// Compares scene references against the scenes of the nodes that lead into End nodes.
    /// </summary>
    public bool IsFinalScene(Scene scene)
    {
        for (int i = 0; i < finalNodes.Length; i++)
        {
            if (finalNodes[i].scene == scene)
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Writes into scene.ExtraEventData how many nodes remain to be completed and how many calculus
    /// boards they hold. Nothing is written unless the proxy is a MortonLearningProxy. A completed
    /// course, or an ending call on a final scene, records zeros.
    /// </summary>
    public void PrepareEndScene(Scene scene,bool isEnd = true)
    {
        var proxy = _player.GetLearningProxy() as MortonLearningProxy;

        if (proxy == null)
        {
            return;
        }

        List<CourseNode> filteredNode = new List<CourseNode>();
        int calculSum = 0;

        // Replaced on every call, so counts from an earlier entry never remain.
        scene.ExtraEventData = new JsonData();
        
        if (!proxy.CourseCompleted && (!isEnd || !IsFinalScene(scene)))
        {
            
            proxy.VisitLockedLongestPath(filteredNode, true);
            List<CourseNode> newFilteredNodes = new List<CourseNode>();
            int unLockSum = 0;
            proxy.VisitUnlockedPath(newFilteredNodes);

            // i advances only when nothing was removed, because Remove shifts the next item into
            // slot i.
            for (int i = 0; i < newFilteredNodes.Count;)
            {
                CourseNode node = newFilteredNodes[i];
                if (node.nodeType == CourseNode.Type.End)
                {
                    newFilteredNodes.Remove(node);
                    continue;
                }
                i++; //不移除则加1

                if (!node.hideInSelectList)
                {
                    unLockSum++;
                }
            }

            // Only logged. The stored count is filteredNode.Count after the insertion below.
            var toCompleteNodeCount = filteredNode.Count + unLockSum;

            // The last visible node of the unlocked path is put at the front. For example, 3
            // locked nodes plus an unlocked path [A, B, End] with B visible give a count of 4.
            CourseNode nextNode = newFilteredNodes.Count > 0 ? newFilteredNodes[^1] : null;
            if (nextNode != null && !nextNode.hideInSelectList)
            {
                filteredNode.Insert(0, newFilteredNodes[^1]);
            }

            for (var i = 0; i < filteredNode.Count; i++)
            {
                var node = filteredNode[i];
                var calculusBoards = node?.scene?.Find<SoCalculusBoard>();
                if (calculusBoards != null)
                {
                    calculSum += calculusBoards.Length;
                }
            }

            MortonLog.Debug(
                $"[MortonBranch]toCompleteNodeCount node count={filteredNode.Count}, total count={toCompleteNodeCount}");
        }
        else
        {
            MortonLog.Debug($"[MortonBranch]course is completed, no calculate information");
        }

        scene.ExtraEventData["toCompleteNodeCount"] = filteredNode.Count;
        scene.ExtraEventData["toCompleteCalculBoardCount"] = calculSum;
    }

    /// <summary>
    /// Parses a JsonLogic rule and the course details. For each "senses" item, it attaches the
    /// questions of the checkpoint linked to the item's calculus board, then applies the rule. Only
    /// string results starting with "http" are stored by senseId. A failing item is logged and
    /// skipped. A parse failure at the top level is logged and ends the whole call.
    /// </summary>
    public void InitNodePictureUrls(string logic, string details)
    {
        if (string.IsNullOrEmpty(logic))
            return;
        
        try
        {
            var e =new JsonLogic.Net.JsonLogicEvaluator(JsonLogic.Net.EvaluateOperators.Default);
            var j = Newtonsoft.Json.Linq.JObject.Parse(details);
            var rule = Newtonsoft.Json.Linq.JObject.Parse(logic);
            var data = j.GetJObject("data");
            var ckList = data.GetJArray("checkpoints");
            var qList = data.GetJArray("questions");
            var sList = data.GetJArray("senses"); 
            
            for (int i = 0; i < sList.Count; i++)
            {
              
                try
                {
                    var item = sList[i];
                    // Only the first CalculusBoard object of a scene is used. Its questions follow
                    // the order of the checkpoint's Question nodes, and a questionId with no
                    // question entry is left out.
                    var calculusBoard =
                        item["senseObjects"].FirstOrDefault(x => x["objectType"].ToString() == "CalculusBoard");
                    if (calculusBoard != null)
                    {
                        var ckItem = ckList.FirstOrDefault(x =>
                            x["checkpointKey"].ToString() == calculusBoard["calculusKey"]
                                .ToString());
                        if (ckItem != null)
                        {
                            var nodes = ckItem["nodes"].Where(x => x["nodeType"].ToString() == "Question")
                                .ToArray();
                            var newList = new Newtonsoft.Json.Linq.JArray();
                            for (int j1 = 0; j1 < nodes.Length; j1++)
                            {
                                var qItem = qList.FirstOrDefault(x =>
                                    x["questionId"].ToString() == nodes[j1]["questionId"].ToString());
                                if (qItem != null)
                                {
                                    newList.Add(qItem);
                                }
                            }
                        
                            // The item is modified in place so that the rule can read "questions"
                            // from it.
                            item["questions"] = newList;
                            

                        }
                    }
                
                   

                    var url = e.Apply(rule, item) as string;
                    if (!string.IsNullOrEmpty(url)&&url.StartsWith("http"))
                    {
                        
                        
                        NodePictureMap.Add(item.GetInt("senseId"), url);
                        
                    }
                }
                catch (Exception e1)
                {
                    HotLog.Debug($"[Course]InitNodePictureUrls failed, error={e1}");
                }
            }
        }
        catch (Exception e)
        {
            HotLog.Debug($"[Course]InitNodePictureUrls failed, error={e}");
        }
    }
    #region 全局变量

    /// <summary>
    /// Returns the live dictionary, so changes made by callers change the course's variables.
    /// </summary>
    public Dictionary<string, EventVar> VarMap
    {
        get { return _varMap; }
    }

    /// <summary>
    /// 根据变量获取本地变量
    /// </summary>
    /// <param name="vars"></param>
    /// <returns></returns>
    public Dictionary<string, EventVar> GetEventVars(string[] vars)
    {
        // A new dictionary on every call, with one entry per listed name.
        var result = new Dictionary<string, EventVar>();
        foreach (var k in vars)
        {
            //from=var_out_Node_5_GUIButton_1_OnClick;to=var_extra_Node_5_2608
            var eventVar = EventVar.GetOrCreate(_varMap, k);
                  
            result.Add(k,eventVar);
        }

        return result;
    }
    
    /// <summary>
    /// Stored variables are added in order, and the first one with a given name wins; later
    /// duplicates are only warned about. The function variables registered afterwards replace any
    /// stored entry with the same name. They evaluate through learningProxy, so the proxy has to be
    /// a MortonLearningProxy for them to work when read.
    /// </summary>
    public void LoadVars(ILearningProxy proxy)
    {
        var  chapterLearningProcess = proxy.ChapterLearningProcess;
        //从系统中载入变量
        for (int i = 0; i < chapterLearningProcess.eventVars.Count; i++)
        {
            CourseEventVar courseEventVar = chapterLearningProcess.eventVars[i];
            EventVar eventVar = EventVar.CreateVar(courseEventVar.name, courseEventVar.type,
                courseEventVar.value);
            if (!_varMap.ContainsKey(courseEventVar.name))
            {
                MortonLog.Info("[MortonBranch]LoadVar from storage, name=>" + courseEventVar.name + ",type=>" +
                               courseEventVar.type + ",value=>" + courseEventVar.value);
                _varMap.Add(courseEventVar.name, eventVar);
            }
            else
            {
                MortonLog.Warn("[MortonBranch]duplicated var=>" + courseEventVar.name);
            }
        }

        var learningProxy = proxy as MortonLearningProxy;
        NewFuncVar("UserUnitLearningDuration", () => { return learningProxy.CalculateUnitLearningDuration(); });
        NewFuncVar("RealUserUnitLearningDuration", () => { return  learningProxy.CalculateUnitRealDuration(); });
        NewFuncVar("UnitPreNodeNormalQuestionRightRatio", () => { return learningProxy.CalculatePreUnitAndPreNodeRightRate(); })
            .SetExport(false); // 这些变量不导入


        // Registered last, so edges listening to the order grade read the proxy's current grade on
        // every evaluation.
        NewFuncVar(ListenerUserOrderGrade, () => { return learningProxy.UserOrderGrade.grade; }).SetExport(false); // 订阅计算结果
        
    }

    /// <summary>
    /// Refreshes the question counters for the node, removes this node's course variables that need
    /// a reset, and then copies the scene's "var_out_" variables in under the course prefix. The
    /// player must be a MortonPlayer, and node must have a scene.
    /// </summary>
    public void UpdateCourseVarsFromSceneVars(CourseNode node, Dictionary<string, EventVar> vars)
    {
        if (node == null || vars == null)
        {
            return;
        }

        // The counter entries are keyed by proxy.CurrentNodeId, while their values are computed
        // from the node passed in.
        var player = (_player as MortonPlayer);
        var proxy = (player.GetLearningProxy() as MortonLearningProxy);
        var nodeRightInfo = proxy.UnitLearningInfo.GetOrCreateNodeQuestionRightInfo(proxy.ChapterId, proxy.CurrentNodeId);
        nodeRightInfo.value = proxy.GetExaminationsRightCount(node);

        var chapterTotalInfo = proxy.UnitLearningInfo.GetOrCreateChapterTotalQuestions(proxy.ChapterId);
        chapterTotalInfo.value = proxy.GetChapterQuestionsTotalCount(node);

        var chapterRightInfo = proxy.UnitLearningInfo.GetOrCreateChapterRightQuestions(proxy.ChapterId);
        chapterRightInfo.value = proxy.GetChapterQuestionsRightCount(node);
        MortonLog.Info("[MortonBranch] chapterRightInfo, node =" + proxy.CurrentNodeId + 
                       ", name =" + nodeRightInfo.name + ", value=" + nodeRightInfo.value 
                       + ", chapter total="+chapterTotalInfo.value +",chapter right="+chapterRightInfo.value);

        // 需要将 下一节点的 whole路径清理 才能更正设置
        var nodeVarPrefix = $"var_out_Arrangement_{id}_Node_{node.id}_";
        // The prefix covers every scene type of this node. The loop walks a snapshot list, so
        // removing entries from _varMap inside it is allowed.
        var allExistedVars = _varMap.Select(x => x.Value).ToList();
        for (int i = 0; i < allExistedVars.Count; i++)
        {
            if (allExistedVars[i].name.StartsWith(nodeVarPrefix))
            {
                if (!allExistedVars[i].NeedResetOnLoad())
                {
                    MortonLog.Info("[MortonBranch]Not reset on load var=>" + node.id + ", var=>" +
                                   allExistedVars[i].name);
                    continue;
                }

                MortonLog.Info("[MortonBranch]clear var when re-enter the same node=>" + node.id + ", var=>" +
                               allExistedVars[i].name);
              
                // A removed variable also leaves stored progress, so it is not loaded again by
                // LoadVars.
                _varMap.Remove(allExistedVars[i].name);
                proxy.ChapterLearningProcess.RemoveEventVarIfExist(allExistedVars[i].name, allExistedVars[i].typeName);
            }
        }

        // 添加场景内部变量到系统中
        foreach (var evt in vars)
        {
            var newName = evt.Value.name;
            if (newName.StartsWith("var_out_"))
            {
                // For example, "var_out_score" in arrangement 7, node 5, scene type T, scene 12
                // becomes "var_out_Arrangement_7_Node_5_T_12_score", the same form Build strips.
                newName = newName.Replace("var_out_",
                    string.Format("var_out_Arrangement_{0}_Node_{1}_{2}_{3}_", id, node.id, node.scene.type,
                        node.scene.id));
                if (!_varMap.TryGetValue(newName, out var existedVar))
                {
                    var newClonedVar = evt.Value.Clone(newName);
                    // A clone of type NotSupportedVar is dropped and never reaches the map.
                    if (newClonedVar is NotSupportedVar)
                    {
                        continue;
                    }

                    _varMap.Add(newName, newClonedVar);
                }
                else
                {
                    // Only the value is copied onto the existing variable, whose name and type
                    // stay as they were.
                    existedVar.value = evt.Value.value;
                }
            }
            else
            {
                MortonLog.Info("[MortonBranch]var name=>" + newName + " will not be treated!");
            }
        }
    }

    
    /// <summary>
    /// Collects the distinct listen variables, on edges leaving current, that contain either
    /// duration-percent name. Each one becomes a condition, in edge order. Every child got its
    /// place from an edge, so GetEdge finds one for it here.
    /// </summary>
    public EffectiveLearningPercentCondition[] BuildEffectiveLearningPercentConditions(CourseNode current)
    {
        List<EffectiveLearningPercentCondition> lists = new List<EffectiveLearningPercentCondition>();
      
        List<string> existedStrings = new List<string>();
        for (int i = 0; i < current.children.Count; i++)
        {
            var child = current.children[i];
            var edge = GetEdge(current, child);
            for (int j = 0; j < edge.listenVars.Length; j++)
            {
                if (edge.listenVars[j].Contains(ListenerEffectiveLearningDurationPercentCalculBoard) ||
                    edge.listenVars[j].Contains(ListenerEffectiveLearningDurationPercentUnit) )
                {
                    if (!existedStrings.Contains(edge.listenVars[j]))
                    {
                        existedStrings.Add(edge.listenVars[j]);
                    }
                }
            }
        }

        for (int i = 0; i < existedStrings.Count; i++)
        {
            EffectiveLearningPercentCondition condition = new EffectiveLearningPercentCondition();
            condition.FromListenVar(existedStrings[i]);
            lists.Add(condition);
        }
        return lists.ToArray();
    }

    /// <summary>
    /// Any existing variable with the same name is replaced, so the latest registration wins. The
    /// new variable is returned so SetExport can be chained.
    /// </summary>
    public FuncVar NewFuncVar(string name, Func<object> func)
    {
        if (_varMap.ContainsKey(name))
        {
            _varMap.Remove(name);
        }
        var funcVar = new FuncVar(name, func);
        _varMap.Add(name,funcVar);
        return funcVar;
    }


    #endregion


    /// <summary>
    /// Shared by LoadVars, GetEventVars, NewFuncVar and UpdateCourseVarsFromSceneVars, and exposed
    /// through VarMap.
    /// </summary>
    private Dictionary<string, EventVar> _varMap = new Dictionary<string, EventVar>();

    /// <summary>
    /// Static, so all Course instances share it. EnterTest increments it, and this class never
    /// reads it.
    /// </summary>
    static int counter = 0;
    public void EnterTest()
    {
        counter++;
    }

    /// <summary>
    /// 是否在共享节点中
    /// </summary>
    /// <returns></returns>
    public bool IsInShareNode()
    {
        // Returns false when no scene with a node is current.
        if (CurrentNode == null)
        {
            return false;
        }
        return CurrentNode.isShareNode;
    }
    /// <summary>
    /// 在课件初始化时根据共享节点的配置中的目标节点id生成对应的场景素材数据
    /// 和现有的场景节点一起加入课程总的场景节点中
    /// </summary>
    /// <param name="config"></param>
    private void InitShareNodes(IConfig config)
    {
        // The new scene takes the slot of the scene with the share node's sceneId, or is appended
        // when there is none. CreateShareNodeEvents runs only when a scene was created.
        var sceneList = new List<Scene>();
        sceneList.AddRange(scenes);
        for (int i = 0; i < nodes.Length; i++)
        {
            var node = nodes[i];
            if (node.isShareNode)
            {
                var targetNodeScene = CreateShareNodeScene(config,node);
                if (targetNodeScene != null)
                {
                    var index = sceneList.FindIndex(x => x.id == node.sceneId);
                    if (-1 != index)
                    {
                        sceneList[index] = targetNodeScene;  
                    }
                    else
                    {
                        sceneList.Add(targetNodeScene);
                    }
                    node.CreateShareNodeEvents();
                }
            }
          
        }

        scenes = sceneList.ToArray();
    }
    
    /// <summary>
    /// 根据共享节点中的共享素材节点id去和当期课程的场景链表中
    /// 寻找对应场景素材数据 共享节点scene的Id需要设置为shareNode 节点的Id 否则无法正确寻找
    /// </summary>
    /// <param name="config"></param>
    /// <param name="node"> 共享节点（shareNode==1） </param>
    /// <returns></returns>
    private Scene CreateShareNodeScene(IConfig config, CourseNode node)
    {
        // The shareNodeId must name an existing node, and that node's sceneId must match a
        // "senses" item.
        var targetNode = GetNodeById(node.shareNodeId);
        if (targetNode == null)
        {
            MortonLog.Debug(string.Format("[ShareNode]node id={0}, share node with id={1} is not found!",
                node.id,node.shareNodeId));
            return null;
        }

        // First throws when no "senses" item has the target's senseId, and the constructor does
        // not catch that exception.
        var sceneConfig = config.ReadArray("senses")
            .First(i => i.ReadInt("senseId") == targetNode.sceneId);  
        if (sceneConfig != null)
        {
            var scene =new Scene(sceneConfig,id);
            // The target's configuration is parsed anew, so the share scene is a separate object
            // from the target node's scene.
            scene.id = node.sceneId;
            return scene;
        }

        return null;


    }

}

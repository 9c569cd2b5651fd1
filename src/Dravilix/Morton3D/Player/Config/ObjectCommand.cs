/*
 * Command aimed at one scene object, or at one of its configured actions. The constructor reads
 * the object id and, from "inputParam", an action id under either the object's actions or its
 * tip's actions. BuildActionNode always first hides the capture background. It then either builds
 * the object's own tree, chosen by the object's type, or the resolved action's nodes. In both
 * cases SceneCommand's fade-out and fade-in helpers wrap that work. GetSceneObject uses the same
 * rule as BuildActionNode to decide which object the command affects.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Dravilix.Morton3D.Runtime;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;

namespace Dravilix.Morton3D.Player.Config
{
    public class ObjectCommand : SceneCommand{

        public readonly int objectId;
        public readonly ActionType actionType = ActionType.Object;
        /// <summary>
        /// Stays -1 when inputParam is missing or has neither action key; that value makes the
        /// command act on the object itself.
        /// </summary>
        public readonly int actionId = -1;
        public ObjectCommand(IConfig config) : base(config) {

            if(config.Has("inputParam")){

                IConfig inputParam = config.Read("inputParam");
                // The object's own action key is checked first, so when both keys are present the
                // tip key is ignored.
                if(inputParam.Has("actions.actionId"))
                {
                    actionId = inputParam.ReadInt("actions.actionId");
                    actionType = ActionType.Object;
                }
                else if(inputParam.Has("tip.actions.actionId")){
                    actionId = inputParam.ReadInt("tip.actions.actionId");
                    actionType = ActionType.Tips;
                }
            }
            objectId = config.ReadInt("objectId");
        }

        public override string ToString()
        {
            return string.Format("ObjectCommand({0}, {1}, {2})", objectId, actionType, actionId);
        }

        /// <summary>
        /// Resolves the action only for a positive id; if the action is not found, or there is no
        /// id, it falls back to the base result, which is false.
        /// </summary>
        public override bool IsImmediately(IPlayer player, Scene scene) {

            if (actionId > 0)
            {
                var action = scene.FindObjectAction(objectId, actionId);
                if (action != null)
                {
                    return action.IsImmediately();
                }
            }
            return base.IsImmediately(player, scene);
        }

        // 构建 ActionObject 的 BehaviorTree
        public override void BuildActionNode(IPlayer player, SceneObject source,Scene scene, BehaviorTreeBuilder builder, bool buildTransition = true)
        {
            ObjectAction action = null;
            
            if(actionId > 0)
            {
                action = scene.FindObjectAction(objectId, actionId);
            }

            // Added before any other node in both branches, so the capture background is hidden
            // before transitions or content start.
            builder.Do("HideCaptureBackground",
                () =>
                {
                    AVGStage.Instance.backgroundCapture?.SetVisible(false);
                    return BTNodeStatus.Success;
                }
                );
            
            // action 没有 构建 sobject 的动作
            // ActionType.Object 或者 ActionType.Tips 
            if (actionId < 0 || (action == null && actionId > 0))
            {
                // Reached when no action id was given or a positive id did not resolve; the object
                // itself is then the target of the transition and of the tree.
                SceneObject so = scene.FindObject(objectId);
                
                // 检测是否需要插入销毁即将过渡物操作
                InsertFadeOutNode(scene, source, so, builder, false, buildTransition);
                // 检测是否需要插入淡入黑幕操作
                var parallel = BeginFadeInNode(scene,source, so, builder, buildTransition);

                // Each supported object type builds its own tree; any other type only logs a
                // warning, but the fade nodes around it are still added.
                if (so is SoDialogueGroup dialogue)
                {
                    dialogue.BuildTree(player, builder);
                }
                else if(so is SoVideo video)
                {
                    video.BuildTree(player, builder);
                }
                else if (so is SoTransition trans)
                {
                    trans.BuildTree(player, builder);
                }
                else if (so is SoAudioComponent audio)
                {
                    audio.BuildTree(player, builder);
                }
                else if (so is SoH5 h5)
                {
                    h5.BuildTree(player, builder);
                }
                else if (so is SoChoiceQuestion choiceQuestion)
                {
                    choiceQuestion.BuildTree(player, builder);
                }
                else
                {
                    MortonLog.Warn("Unsupport ObjectCommand: {0}", so);
                }

                // Closes the Parallel node opened by BeginFadeInNode, so the object's tree runs
                // alongside the fade-in; it is skipped when no Parallel was opened.
                if (parallel)
                {
                    EndFadeInNode(source, so, builder, buildTransition);
                }
            }
            else
            {
                // An action id of 0 fails both the "< 0" and the "> 0" tests and lands here with a
                // null action, so only the transition nodes are built and target is null.
                SceneObject target = action?.obj;
                
                // 检测是否需要插入销毁即将过渡物操作
                InsertFadeOutNode(scene, source, target, builder, false, buildTransition);
                // 检测是否需要插入淡入黑幕操作
                var parallel = BeginFadeInNode(scene, source, target, builder, buildTransition);

                if (action != null)
                    action.BuildBTNode(player, builder);
                
                if (parallel)
                {
                    EndFadeInNode(source, target, builder, buildTransition);
                }
            }
        }

        /// <summary>
        /// Repeats BuildActionNode's selection: the object itself when no action id resolves,
        /// otherwise the action's owner, or null for an action id of 0.
        /// </summary>
        public override SceneObject GetSceneObject(Scene scene)
        {
            ObjectAction action = null;
            if (actionId > 0)
            {
                action = scene.FindObjectAction(objectId, actionId);
            }

            if (actionId < 0 || (action == null && actionId > 0))
            {
                return scene.FindObject(objectId);
            }
            else
                return action?.obj;
        }

        /// <summary>
        /// Records which inputParam key supplied actionId; in this class it only appears in
        /// ToString.
        /// </summary>
        public enum ActionType{

            Object,
            Tips
        }


    }
}

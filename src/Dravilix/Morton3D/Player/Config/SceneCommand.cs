/*
 * Base for the commands defined in scene config. Build picks the subclass from the "commandType"
 * string, and each subclass adds its behavior-tree nodes in BuildActionNode. The protected helpers
 * add transition nodes around that content. InsertFadeOutNode adds either a fade-out or a node
 * that discards the pending transition texture. BeginFadeInNode may open a Parallel node holding a
 * FadeInAction. EndFadeInNode closes that node. Callers must run Begin, then their content, then
 * End, and call End only when Begin returned true: End does not recheck Begin's final media-type
 * condition.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

using VeryFS.BehaviorTree.Runtime;
using VeryFS.Utilities;

using Object = UnityEngine.Object;

using Dravilix.Morton3D.Runtime;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    /// <summary>
    /// 这一层主要是为了和配置交互
    /// 执行command可能调用老的逻辑
    /// </summary>
    public abstract class SceneCommand
    {
        public readonly string commandType;

        protected SceneCommand(IConfig config)
        {
            commandType = config.ReadString("commandType");
        }

        /// <summary>
        /// Reads "commandType" again and matches it exactly; a missing or unknown value throws
        /// NotSupportedException instead of returning null.
        /// </summary>
        public static SceneCommand Build(IConfig config) {

            string commandType = config.ReadString("commandType");
            switch (commandType){

                case "ObjectCommand": return new ObjectCommand(config);
                case "SystemCommand": return new SystemCommand(config);
                case "GroupCommand" : return new GroupCommand(config);
                case "VarCommand": return new VarCommand(config);
                default: throw new NotSupportedException("Not support command type: " + commandType);
            }
        }

        public override string ToString() {
            return commandType;
        }

        // BuildActionNode的职责是创建行为树
        public virtual void BuildActionNode(IPlayer player, SceneObject source, Scene scene, BehaviorTreeBuilder builder,bool buildTransition=true )
        {

            // Logs at info level and adds no node, so a command type without an override is
            // silently empty in the tree.
            MortonLog.Info(GetType().Name + ".BuildActionNode() is not support.");
        }

        /// <summary>
        /// Defaults to false; only subclasses that override it report true.
        /// </summary>
        public virtual bool ExistRestartScene() { return false; }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public virtual bool IsImmediately(IPlayer player, Scene scene) { return false; }

        /// <summary>
        /// Chooses what to do with the outgoing visual when control moves from source to target.
        /// Setting anyway forces the fade path even without a source, and skips the two
        /// destroy-only shortcuts inside it.
        /// </summary>
        protected void InsertFadeOutNode(Scene scene, IActionObject source, IActionObject target, BehaviorTreeBuilder builder, bool anyway, bool buildTransition)
        {
            // With transitions unsupported or not requested, no node is added at all, not even the
            // texture cleanup.
            if (!AVGStage.Instance.SupportTransition)
                return;
            if (!buildTransition)
                return;
            // 源暂且理解为调用这个操作的对象
            // 目标理解为被作用者对象

            // 判断 source 和 target 是否是同一个渲染目标
            // 如果是同一个渲染目标就不需要黑幕处理了
            if (source == target)
                return;

            // 有些对象不需要黑幕通常都是程序单独控制的
            if (source is SoTransition || target is SoTransition || target is SoAudioComponent)
            {
                // When a transition or audio object is involved, only the pending fade texture is
                // discarded and no fade runs.
                builder.Do(new DestroyFadeOutTextureAction());
                return;
            }

            if (source != null || anyway)
            {

                // 特殊处理 在 stage 进入一个 scene 的情况
                // 在进入的时候强行需要黑幕结束
                if (target == scene && scene.pageType != Scene.PageType.Stage && source is not So3D)
                {
                    // Entering a scene that is not a Stage page, from any source other than So3D,
                    // fades out with senseOver set.
                    builder.Do(new FadeOutAction(scene, duration: 0.5f, delay: 0.0f)
                    {
                        senseOver = true,
                    });
                }
                else
                {
                    // destroyLast becomes true when video, H5, calculus board or dialogue content
                    // is on either side; such pairs get a real fade-out instead of a plain texture
                    // discard.
                    bool destroyLast = false;
                    // source 为 视频 , 交互动画 , 计算板 , 问答题
                    if (source is SoVideo || source is SoCalculusBoard || source is SoDialogueGroup || source is SoH5 || source is So3D)
                    {
                        destroyLast = true;
                    }

                    // target 为 视频或者交互动画 / 计算板 / 问答题
                    if (target is SoH5 || target is SoVideo || target is SoCalculusBoard || target is SoDialogueGroup)
                    {
                        destroyLast = true;
                    }

                    // A dialogue group paired with anything other than a video, calculus board or
                    // H5 only discards the texture. For example, dialogue to dialogue lands here,
                    // but dialogue to video goes on to the fade-out.
                    if (!anyway && ( (target is SoDialogueGroup && (source is not SoVideo && source is not SoCalculusBoard && source is not SoH5)) || (source is SoDialogueGroup && (target is not SoVideo && target is not SoCalculusBoard && target is not SoH5))))
                    {
                        builder.Do(new DestroyFadeOutTextureAction());
                    }
                    else if (!destroyLast && !anyway)
                    {
                        builder.Do(new DestroyFadeOutTextureAction());
                    }
                    else
                    {
                        // The fade-out is tied to the source only for video, dialogue, H5 or So3D
                        // sources; a calculus-board source passes null.
                        IActionObject soAni = null;
                        if (source is SoVideo || source is SoDialogueGroup || source is SoH5 || source is So3D)
                        {
                            soAni = source;
                        }
                        builder.Do(new FadeOutAction(soAni, duration: 0.5f, delay: 0.0f)
                        {
                            senseOver = target == scene
                        });
                    }
                    
                }
            }

            // 不存在淡出需要执行销毁去除即将过渡资源
            else
            {
                // No source and not forced: nothing fades out, but the pending fade texture is
                // still discarded.
                builder.Do(new DestroyFadeOutTextureAction());
            }
        }

        // return true 表示需要插入一个并行节点
        // 将并行节点给 builder
        protected bool BeginFadeInNode(Scene scene, IActionObject source, IActionObject target, BehaviorTreeBuilder builder, bool buildTransition)
        {
            // Returns true only after pushing a Parallel node onto the builder; the caller must
            // then add its content and call EndFadeInNode.
            if (!AVGStage.Instance.SupportTransition)
                return false;
            if (!buildTransition)
                return false;
            // 只有 source 和 target 不同时候才会有淡入黑幕节点
            if (source == null || source == target || target is SoTransition || target is SoAudioComponent)
                return false;

            // These two checks mirror the dialogue rule in InsertFadeOutNode, so a pair that only
            // discarded the texture gets no fade-in either.
            if (target is SoDialogueGroup && source is not SoVideo && source is not SoCalculusBoard && source is not SoH5)
                return false;
            if (source is SoDialogueGroup && target is not SoVideo && target is not SoCalculusBoard && target is not SoH5)
                return false;

            // A fade-in is added only when video, calculus board, dialogue or H5 content is on
            // either side. For example, two plain objects reach the final return false.
            if (source == null || source is SoVideo || source is SoCalculusBoard || source is SoDialogueGroup || source is SoH5 || target is SoH5 || target is SoVideo || target is SoCalculusBoard || target is SoDialogueGroup)
            {
                // 强行插入淡入黑幕动画
                builder.Parallel("ParallelFadeIn", ParallelNode.BehaviorMode.PendingOnEveryBusy);
                // The fade-in is tied to the target, waits 0.1 s and lasts 0.5 s, and runs inside
                // the Parallel alongside the content the caller adds next.
                builder.Do(new FadeInAction(target, duration: 0.5f, delay: 0.1f));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Repeats only Begin's early-exit checks and not its final type test, so it is called only
        /// when BeginFadeInNode returned true.
        /// </summary>
        protected void EndFadeInNode(IActionObject source, IActionObject target, BehaviorTreeBuilder builder, bool buildTransition)
        {
            if (!AVGStage.Instance.SupportTransition)
                return;
            if (!buildTransition)
                return;
            // 只有 source 和 target 不同时候才会有淡入黑幕节点
            if (source == null || source == target || target is SoTransition || target is SoAudioComponent)
                return;
            if (target is SoDialogueGroup && source is not SoVideo && source is not SoCalculusBoard && source is not SoH5)
                return;
            if (source is SoDialogueGroup && target is not SoVideo && target is not SoCalculusBoard && target is not SoH5)
                return;

            // Closes the Parallel opened in BeginFadeInNode; ending a node that was never opened
            // would unbalance the builder.
            builder.End();
        }

        /// <summary>
        /// Defaults to null, meaning the command targets no scene object.
        /// </summary>
        public virtual SceneObject GetSceneObject(Scene scene)
        {
            return null;
        }

    }
}

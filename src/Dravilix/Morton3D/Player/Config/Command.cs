/*
 * Turns configured scene commands into behavior-tree nodes. Each constructor reads its fields from
 * an IConfig, and BuildActionNode later appends Do, Condition, Sequence or Parallel nodes to the
 * shared BehaviorTreeBuilder. SystemCommand switches on funcKey to end or restart the current
 * scene, enter a calculus board's examination subtree, or mark the unit finished. GroupCommand
 * nests child commands made by SceneCommand.Build under a sequence or parallel node, and passes a
 * fade source object from one child to the next. VarCommand sets a trigger variable, gates on a
 * condition and then builds its ExecLogic, while ExistRestartScene looks through groups and var
 * commands for a senseAgain command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using UnityEngine;
using Dravilix.Morton3D.Runtime;
using Scripts.Brush;
using Scripts.Hotfix;

namespace Dravilix.Morton3D.Player.Config
{
    /**
     * 系统指令
     * 指令含义：结束场景
     */
    public class SystemCommand : SceneCommand
    {
        /// <summary>
        /// Shared by BuildActionNode and ExistRestartScene, so the restart branch and the restart
        /// query compare against the same key.
        /// </summary>
        private const string SENSE_AGAIN = "senseAgain";

        /// <summary>
        /// Stays 0 when the config has no inputParam; entryCalculus, GetSceneObject and ToString
        /// are the only readers.
        /// </summary>
        public readonly int objectId;  // 目标ID
        public readonly string funcKey;  // 指令类型标识

        // 是否可跳过
        private readonly bool isSkipped;

        /// <summary>
        /// Reads objectId only from the optional inputParam object, funcKey from the top level, and
        /// skipped with a default of false.
        /// </summary>
        public SystemCommand(IConfig config)
            : base(config)
        {
            if (config.Has("inputParam"))
            {
                this.objectId = config.Read("inputParam").ReadInt("objectId");
            }
            this.funcKey = config.ReadString("funcKey");
            this.isSkipped = config.ReadBool("skipped", false);
        }

        public override string ToString()
        {
            return base.ToString() + "_" + funcKey + " " + objectId;
        }

        /// <summary>
        /// Appends the nodes for funcKey to builder at build time; the lambdas run later when the
        /// tree ticks. An unknown funcKey logs a warning and returns before the trace log, adding
        /// nothing.
        /// </summary>
        public override void BuildActionNode(IPlayer player, SceneObject source, Scene scene, BehaviorTreeBuilder builder, bool buildTransition = true)
        {
            switch (funcKey)
            {
                case "senseOver":
                {
                    // Captured at build time so each node can compare it with the player's current
                    // scene when it actually runs.
                    int id = scene.id;

                    // Polls across ticks. While the status is None it starts PrepareEndScene and
                    // returns Running. Later ticks stay Running until the status is Finished, then
                    // reset it to None and succeed. A call from another scene fails instead.
                    builder.Do("Prepare End Scene", () =>
                    {
                        if (player.CurrentSceneId == id)
                        {
                            // 等待自动弹出的组件结束
                            if (player.PrepareEndSceneStatus != PrepareEndSceneStatus.Finished)
                            {
                                if (player.PrepareEndSceneStatus == PrepareEndSceneStatus.None)
                                {
                                    player.PrepareEndScene(scene);
                                }

                                // 返回等待。
                                return BTNodeStatus.Running;
                            }
                            else
                            {
                                // 已完成，重置状态
                                player.PrepareEndSceneStatus = PrepareEndSceneStatus.None;
                            }
                        }
                        else
                        {
                            MortonLog.Debug("[SceneCommand]SenseOver is called from different scene, ignore it!");
                            return BTNodeStatus.Failure;
                        }

                        return BTNodeStatus.Success;
                    });

                    builder.Do(new EndAction(player, scene));

                    // Only for this subPageType, the fade-out is held back while the walkie-talkie
                    // is playing or the app proxy reports a queued connection. A missing AppProxy
                    // counts as not connecting.
                    if (scene.subPageType == "H5浏览器游戏")
                    {
                        builder.Do("WaitWalkieTalkieStopBeforeSceneFadeOut", () =>
                        {
                            var appProxy =
                                VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                            bool isConnectFromQueue = appProxy != null && appProxy.IsConnectFromQueue;
                            return WalkieTalkieManager.IsPlaying || isConnectFromQueue
                                ? BTNodeStatus.Running
                                : BTNodeStatus.Success;
                        });
                    }

                    // The skipped flag is inverted here, so a skippable command passes false as
                    // the fourth argument.
                    InsertFadeOutNode(scene, source, scene, builder, !isSkipped, buildTransition);

                    // Checks the scene id again at run time, because this node runs after all the
                    // nodes before it. The status is reset before EndScene so a later end starts
                    // from None.
                    builder.Do("End Scene", () =>
                    {
                        if (player.CurrentSceneId == id)
                        {
                            player.PrepareEndSceneStatus = PrepareEndSceneStatus.None;
                            player.EndScene(id);
                        }
                        else
                        {
                            MortonLog.Debug("[SceneCommand]SenseOver is called from different scene, ignore it!");
                        }
                        return BTNodeStatus.Success;
                    });
                    break;
                }
                case "entryCalculus":
                    // A missing board or examination is only logged, and no nodes are added, so
                    // the command then does nothing at run time.
                    var cal = scene.FindObject(objectId) as SoCalculusBoard;
                    if (cal == null)
                    {
                        MortonLog.Info($"{objectId} is not exists in Scene");
                    }
                    else
                    {
                        var ex = player.GetExamination(cal.calculusKey);
                        if (ex == null)
                        {
                            MortonLog.Info($"{cal.calculusKey} is not exists in Scene");
                        }
                        else
                        {
                            //添加seq
                            if (source is SoCalculusBoard && !AVGStage.Instance.SupportTransition)
                                builder.Do(new DelayAction(0));

                            //计算版入场、退场场景先跑起来，为测试共享活动节点做的兼容
                            builder.Do("Bind Calculus Board", () =>
                            {
                                //这里加个容错及时跳转节点否则就会报错
                                var node = player.Course?.GetNodeById(scene.SourceId);
                                // A share node that the course says should be skipped fails this
                                // node instead of binding the board.
                                if (node?.isShareNode==true&&node.ShouldBeSkipped(player.Course))
                                    return BTNodeStatus.Failure;
                                player.VideoPlayerStreaming?.TryCacheNextVideo(cal);
                                AVGStage.Instance.PauseAudioElements(true);
                                // Copies the board's source and parent ids onto the examination
                                // fetched by calculusKey before OnEnterCalculus reports the entry.
                                ex.SourceId = cal.SourceId;
                                ex.ParentId = cal.ParentId;
                                player.GetLearningProxy().OnEnterCalculus(cal.calculusKey, cal.SourceId, cal.difficulty);
                                return BTNodeStatus.Success;
                            });

                            InsertFadeOutNode(scene, source, cal, builder, false, buildTransition);
                            // The returned flag decides, after the examination sequence is closed,
                            // whether EndFadeInNode is appended.
                            var hasFadeIn = BeginFadeInNode(scene, source, cal, builder, buildTransition);

                            // Opens the sequence that holds the examination subtree and the exit
                            // events. The End below closes it before any fade-in end node.
                            builder.Sequence("Examination Node");
                            // Inserts the examination's own tree, so the nodes added after it run
                            // after that subtree within this sequence.
                            builder.Splice(ex.tree);

                            //传统动画课背景音乐不停 || 退出计算版静音背景音乐
                            builder.Do("ResumeBGMusic", () =>
                            {
                                AVGStage.Instance.PauseAudioElements(true);
                                return BTNodeStatus.Success;
                            });
                            builder.Do(new EyeProtectionAction(player, cal));
                            //抛出计算版离开事件
                            builder.Do(new SendEventAction(player.EventDispatcher, "onCheckRight_" + cal.uniqueName,
                                cal.uniqueName));
                            builder.Do(new SendEventAction(player.EventDispatcher, "onCheckCalcRightCount_" + cal.uniqueName,
                                cal.uniqueName));
                            builder.Do(new SendEventAction(player.EventDispatcher, "onCheckCalcWrongCount_" + cal.uniqueName,
                                cal.uniqueName));
                            builder.Do(new SendEventAction(player.EventDispatcher, "onComplete_" + cal.uniqueName,
                                cal.uniqueName));

                            builder.End();

                            // 计算版退出回复音量
                            if (hasFadeIn)
                            {
                                EndFadeInNode(source, cal, builder, buildTransition);
                            }
                        }

                    }
                    break;
                case "finishFlag":
                {  // 课后任务完成
                    // Only a run that finds UnitFinish not equal to 1 sets it and sends the
                    // chapter end, so a repeated flag does not send it again.
                    builder.Do("Finish Flag", () =>
                    {
                        if (player.GetLearningProxy().UnitFinish != 1)
                        {
                            player.GetLearningProxy().UnitFinish = 1;
                            player.GetLearningProxy().SendChapterEnd(finish:true);
                        }
                        return BTNodeStatus.Success;
                    });
                    break;
                }
                case SENSE_AGAIN:
                {
                    int id = scene.id;

                    // RestartScene is skipped when Course is null or the scene has changed; the
                    // node succeeds either way.
                    builder.Do("Sense Again", () =>
                    {
                        if (id == player.CurrentSceneId)
                        {
                            player.Course?.RestartScene();
                        }
                        else
                        {
                            MortonLog.Debug("[SceneCommand]SenseAgain is called from different scene, ignore it!");
                        }
                        return BTNodeStatus.Success;
                    });
                    break;
                }
                default:
                    MortonLog.Warn("{0}.BuildActionNode() is not support. {1}", this.GetType().Name, funcKey);
                    return;
            }

            MortonLog.Trace("{0}.BuildActionNode. {1} {2}", this.GetType().Name, funcKey, objectId);
        }

        /// <summary>
        /// True only for senseAgain; group and var commands combine this result from their
        /// children.
        /// </summary>
        public override bool ExistRestartScene()
        {
            return funcKey == SENSE_AGAIN;
        }

        /// <summary>
        /// For entryCalculus, returns the board looked up by objectId; GroupCommand uses this
        /// result to choose fade objects. Other keys defer to the base.
        /// </summary>
        public override SceneObject GetSceneObject(Scene scene)
        {
            if (funcKey == "entryCalculus")
            {
                return scene.FindObject(this.objectId);
            }

            return base.GetSceneObject(scene);
        }
    }


    /**
     * 组仙
     * 按序执行或同步执行时间线
     */
    public class GroupCommand : SceneCommand
    {
        public enum ExecuteType  // 线类型
        {
            Sequence,
            Parallel
        }

        public ExecuteType execType;  // 线类型
        public List<SceneCommand> commands;  // 指令线

        /// <summary>
        /// execType must be "Serial" or "Parallel"; any other value throws
        /// ArgumentOutOfRangeException. Children are built by SceneCommand.Build in config order,
        /// and a config without commands gives an empty list.
        /// </summary>
        public GroupCommand(IConfig config)
            : base(config)
        {
            string et = config.ReadString("execType");
            switch (et)
            {
                case "Serial":
                    this.execType = ExecuteType.Sequence;
                    break;

                case "Parallel":
                    this.execType = ExecuteType.Parallel;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            this.commands = config.Has("commands")
                ? (from i in config.ReadArray("commands") select SceneCommand.Build(i)).ToList()
                : new List<SceneCommand>();
        }

        /// <summary>
        /// Opens one or two container nodes, builds each child into them in order, and closes what
        /// it opened. Fade-out and fade-in nodes are added only when the stage supports
        /// transitions.
        /// </summary>
        public override void BuildActionNode(IPlayer player, SceneObject source, Scene scene, BehaviorTreeBuilder builder, bool buildTransition = true)
        {
            var hasFadeIn = false;
            SceneObject fadeSo = null;

            //并行调整为串行直接过滤即可
            if (execType == ExecuteType.Sequence)
            {
                builder.Sequence("GroupCommand.Sequence");
            }
            else
            {
                // With transition support, a parallel group is wrapped in an outer sequence, so
                // fade nodes can be placed around the parallel node.
                if (AVGStage.Instance.SupportTransition && execType == ExecuteType.Parallel)
                {
                    builder.Sequence("GroupCommand.Parallel.Sequence");

                    //找到第一个需要渐黑的对象，组内多个对象的情况下不支持设置渐黑效果，暂时取第一个需要渐黑的对象
                    foreach (var command in commands)
                    {
                        var so = command.GetSceneObject(scene);

                        if (so != null)
                        {
                            if (!(so is SoTransition) && (so is SoVideo || so is SoCalculusBoard || so is SoDialogueGroup || so is SoH5))
                            {
                                fadeSo = so;
                                break;
                            }
                        }
                    }

                    if (fadeSo != null)
                    {
                        InsertFadeOutNode(scene, source, fadeSo, builder, false, buildTransition);
                        hasFadeIn = BeginFadeInNode(scene, source, fadeSo, builder, buildTransition);
                    }
                }

                builder.Parallel("GroupCommand.Parallel", ParallelNode.BehaviorMode.RequireAll);
            }

            // 记录上个命令，方便后续需要时开启下一个节点的渐黑
            SceneCommand lastCommand = null;
            // Source handed to each child. It starts as the group's source and, in sequences with
            // transition support, can be replaced by the previous child's object before a child
            // that waits.
            var so2 = source;

            for (int i = 0; i < commands.Count; i++)
            {
                var cmd = commands[i];
                // A child waits for the previous page when it is not immediate or is the last
                // child. Example: with three children where only the second is immediate, index 1
                // gives false, and indexes 0 and 2 give true.
                bool needWaitPrePage = !cmd.IsImmediately(player, scene) || i == commands.Count - 1;

                if (AVGStage.Instance.SupportTransition && needWaitPrePage && lastCommand != null && execType == ExecuteType.Sequence)
                {
                    var so = lastCommand.GetSceneObject(scene);

                    // 尽可能适配如果为空需要取播放前的对象
                    if (source == null && so2 == null)
                    {
                        if (!(so is SoTransition) && (so is SoVideo || so is SoCalculusBoard || so is SoDialogueGroup || so is SoH5))
                        {
                            so2 = so;
                        }
                    }
                    else
                    {
                        so2 = so;
                    }
                }

                // Transitions are built only for sequence children that wait; parallel children
                // always get false.
                cmd.BuildActionNode(player, so2, scene, builder, execType == ExecuteType.Sequence && needWaitPrePage);
                lastCommand = cmd;
            }

            // This branch opened an extra outer sequence, so it adds one End here; together with
            // the final End, both open nodes are closed.
            if (AVGStage.Instance.SupportTransition && execType == ExecuteType.Parallel)
            {
                if (hasFadeIn)
                {
                    EndFadeInNode(source, fadeSo, builder, buildTransition);
                }
                builder.End();
            }

            builder.End();
        }

        /// <summary>
        /// Checks the children in order and returns at the first match; an empty group returns
        /// false.
        /// </summary>
        public override bool ExistRestartScene()
        {
            foreach (var cmd in this.commands)
            {
                if (cmd.ExistRestartScene())
                {
                    return true;
                }
            }

            return false;
        }
    }

    // 为vargroup添加的变量标示
    public class VarCommand : SceneCommand
    {
        /// <summary>
        /// Built lazily on first use and then shared by every VarCommand made through
        /// CreateVarCommand. It holds only commandType.
        /// </summary>
        private static IConfig varCommandConfig;

        private EventVar _value;

        /// <summary>
        /// Wraps an existing EventVar without needing a config from the caller.
        /// </summary>
        public static VarCommand CreateVarCommand(EventVar var)
        {
            if (varCommandConfig == null)
            {
                JsonData data = new JsonData();
                data["commandType"] = "VarCommand";
                varCommandConfig = new JsonConfig(data);
            }

            return new VarCommand(var ,varCommandConfig);
        }

        public EventVar Value
        {
            get => _value;
        }

        public IConditionExpression ConditionExpression { set; get; }
        public SceneCommand ExecLogic { set;get; }

        /// <summary>
        /// A command built from config alone gets a fresh TriggerVar as its value.
        /// </summary>
        public VarCommand(IConfig config) : base(config)
        {
            _value = new TriggerVar();
        }

        public VarCommand(EventVar eventVar , IConfig config) : base(config)
        {
            _value = eventVar;
        }

        public void Reset()
        {
            _value?.Reset();
        }

        /// <summary>
        /// Builds a sequence: set the trigger, check the condition, then ExecLogic's nodes. A
        /// failed condition therefore stops the sequence before ExecLogic runs.
        /// </summary>
        public override void BuildActionNode(IPlayer player, SceneObject source, Scene scene, BehaviorTreeBuilder builder, bool buildTransition = true)
        {
            builder.Sequence();
            
            builder.Do("Set Var", () =>
            {
                // Only a TriggerVar value is set to true; other EventVar kinds are left unchanged.
                if (_value is TriggerVar trigger)
                {
                    MortonLog.Info("[MortonBranch]SetTriggerVar name=" + trigger.name);
                    _value.value = true;
                }

                return BTNodeStatus.Success;
            });

            builder.Condition("Check Condition Expression", () =>
            {
                // No expression always passes. Otherwise the player must still be in this scene
                // and the expression must be true.
                if (ConditionExpression == null)
                    return true;

                if (player.CurrentSceneId == scene.id && ConditionExpression.ConditionValue)
                    return true;

                return false;
            });

            // When ExecLogic is null, only the set and check nodes are built.
            ExecLogic?.BuildActionNode(player,source, scene,builder,buildTransition);
            
            builder.End();
        }

        /// <summary>
        /// Delegates to ExecLogic and returns false when it is null.
        /// </summary>
        public override bool ExistRestartScene()
        {
            if (ExecLogic != null)
                return ExecLogic.ExistRestartScene();
            return false;
        }
    }
}

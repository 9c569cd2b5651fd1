/*
 * Turns Spine scene-object config into a stage element plus behaviour-tree actions that show,
 * move, hide and drag it. SoSpine reads its position, scale, material list and actions.
 * CreateElements picks the material that matches materialId, puts a SpineElement on the stage and
 * hooks a click-tracking tree. BuildTreeForInit runs the default actions at start, and BuildEvent
 * attaches command trees to click hooks or to named dispatcher events. Those event names must
 * match the names the appear and move actions dispatch from their own trees, which are built from
 * uniqueName, the action id and, when set, the animation key plus a nickname.
 */
using System.Linq;
using Newtonsoft.Json;
using Scripts.Hotfix;
using Dravilix.Morton3D.Runtime;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoSpine : SceneObject
    {
        public readonly SpineMaterial[] materials;
        public int materialId;
        public string animationKey;
        public Vector2Int coordinate;
        public int scale;

        public SoSpine(IConfig config) : base(config)
        {
            // Both axes come from the same coordinate object, which is read once per axis.
            coordinate = new Vector2Int(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));
            var actionList = new System.Collections.Generic.List<ObjectAction>();
            var jobjs = config.ReadArray("actions");

            // Actions keep their config order; an unknown actionType throws with the object's
            // uniqueName in the message, so the bad entry can be found.
            foreach(var j in jobjs)
            {
                var actionName = j.ReadString("actionType");
                ObjectAction action = actionName switch
                {
                    "SpineAppear" => new SpineAppearAction(this, j),
                    "SpineMove" => new SpineMoveAction(this, j),
                    "Disappear" => new SpineDisappearAction(this, j),
                    "Drag" => new SpineEnableDragAction(this, j),
                    "NoDrag" => new SpineDisableDragAction(this, j),
                    _ => throw new System.NotSupportedException($"Not support action type: {actionName}, {uniqueName}"),
                };
                actionList.Add(action);
            }
            actions = actionList.ToArray();
            // Every material is kept, and CreateElements picks one of them by id.
            materials = config.ReadArray("materials").Select(i => {
                var m = new SpineMaterial(i);
                return m;
            }).ToArray();
            materialId = config.ReadInt("materialId");
            animationKey = config.ReadString("animationsKey");
            // scaleValue is a percentage: 150 gives a scale of 1.5 in both CreateElements and
            // BuildTreeForInit.
            scale = config.ReadInt("scaleValue");
        }

        public override void CreateElements(IPlayer player)
        {
            SpineMaterial sm = null;
            // The first material with a matching id wins, so later entries with the same id are
            // never used.
            foreach(var m in materials)
            {
                if(m.id == materialId)
                {
                    sm = m;
                    break;
                }
            }
            // With no matching material the object gets no element; the method logs and returns
            // before any click tracking or tip element is set up.
            if(sm == null)
            {
                MortonLog.Info("SoSpine.CreateElements:mat {0} is not exsits", materialId);
                return;
            }

            var elem = new SpineElement(sm.res.GetResourcePath());
            elem.name = uniqueName;
            elem.id = id;
            player.AddElementToStage(elem);
            // Position and scale are applied after the element has been added to the stage.
            elem.SetXY(coordinate.x, coordinate.y);
            elem.SetScale(scale / 100.0f);

            // 用于判断是否触发Spine的点击任务
            var tb = new BehaviorTreeBuilder($"{uniqueName}_TrackOnClick");
            // This tree goes on the same onClick list as the trees added by BuildEvent. Each click
            // sends "click_spine" with whether a tip is showing, the object id and type, and a
            // millisecond timestamp.
            tb.Do("TrackSpineClick", () => 
            {
                // is_tips	是否是气泡(0非气泡，1是气泡)	
                var dict = new System.Collections.Generic.Dictionary<string, object>();
                dict.Add("is_tips", tipShow ? 1 : 0);
                // node_object_id	被点击的Npc对象ID或Spine对象ID
                dict.Add("node_object_id", id);
                // node_object_type	被点击的Npc类型或Spine类型	
                dict.Add("node_object_type", type);
                dict.Add("eventTime", TimeUtil.GetTimestampMillisecond());
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("click_spine", dict);

                return BTNodeStatus.Success;
            });
            var t = tb.Build();
            elem.onClick.Add(t);

            // The tip element is created last, once the Spine element is on the stage.
            CreateTipElement(player, elem);
        }

        public override void BuildTreeForInit(IPlayer player, BehaviorTreeBuilder builder)
        {
            // One sequence holds the initial move and scale, then every default action, then every
            // default tip action, in that order; End closes it.
            builder.Sequence("Sequeue.Spine");
            builder.Do(new MoveAction(uniqueName, coordinate));
            builder.Do(new ScaleAction(uniqueName, scale/100.0f));

            foreach (var a in actions)
            {
                if (a.isDefault)
                {
                    a.BuildBTNode(player, builder);
                }
            }

            foreach (var a in tipActions)
            {
                if (a.isDefault)
                {
                    a.BuildBTNode(player, builder);
                }
            }
            builder.End();
        }

        public override void BuildEvent(IPlayer player, GUIElement element, string eventType, SceneCommand cmd, string conditionCode)
        {
            // The tree name joins uniqueName and the event type with an underscore; for example,
            // "spine1" and "isOnclick" give "spine1_isOnclick".
            var eventPath = $"{uniqueName}_{eventType}";
            MortonLog.Trace(eventPath);
            var tb = new BehaviorTreeBuilder(eventPath);
            cmd.BuildActionNode(player, this, scene, tb, buildTransition: true);
            var tree = tb.Build();

            switch (eventType)
            {
                case "isOnclick":
                {
                    // Clicks on the Spine element itself run the command tree.
                    element.onClick.Add(tree);

                    // 复位按钮事件
                    if (cmd.ExistRestartScene())
                    {
                        var restartTb = new BehaviorTreeBuilder($"{uniqueName}_TrackOnResetClick");
                        restartTb.Do("TrackResetSpineClick", () =>
                        {
                            VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("reset_spine_click");

                            return BTNodeStatus.Success;
                        });
                        var restartTree = restartTb.Build();
                        element.onClick.Add(restartTree);
                    }
                    break;
                }

                case "tip_isOnclick":
                {
                    // Tip clicks go to the separate tip element, looked up by the tip name derived
                    // from uniqueName. If that element is not on the stage, the tree is dropped
                    // and the method returns.
                    var tipElement = player.GetElementFromStage(SceneObject.GetTipUniqueName(uniqueName), true) as GUIElement;
                    if (tipElement == null)
                        return;
                    tipElement.onClick.Add(tree);
                    break;
                }

                default:
                    // Any other event type is looked up among the actions; when none is found, the
                    // base handling takes over.
                    ObjectAction action = FindActionByEventType(eventType);
                    if (action == null)
                    {
                        base.BuildEvent(player, element, eventType, cmd, conditionCode);
                    }
                    else if (action is SpineAppearAction aa)
                    {
                        // The listener name must equal what SpineAppearAction.BuildBTNode
                        // dispatches. Without a nickname it is "Spine.onShow_{uniqueName}_{id}";
                        // with one, CustomAnimation is appended. For example, animationsKey "idle"
                        // and nickName "2" add the suffix "_idle2".
                        if (string.IsNullOrEmpty(aa.nickName))
                        {
                            player.EventDispatcher.AddEventListener(string.Format("Spine.onShow_{0}_{1}", uniqueName, action.id), tree);
                        }
                        else
                        {
                            player.EventDispatcher.AddEventListener(string.Format("Spine.onShow_{0}_{1}_{2}", uniqueName, action.id, aa.CustomAnimation), tree);
                        }
                    }
                    else if (action is SpineDisappearAction)
                    {
                        // Disappear ends by hiding the element, so its tree runs on the hidden
                        // hook instead of on a dispatched event.
                        element.onHidden.Add(tree);
                    }
                    else if (action is SpineMoveAction sa)
                    {
                        // Matches the event that SpineMoveAction sends as the last step of its
                        // sequence, named with the same action id and CustomAnimationKey.
                        player.EventDispatcher.AddEventListener(string.Format("Spine.onMove_{0}_{1}_{2}", uniqueName, action.id, sa.CustomAnimationKey), tree);
                    }
                    else if (action is TipsAppearAction)
                    {
                        // Tips appear and disappear listeners use names built the same way, from
                        // uniqueName and the action id.
                        player.EventDispatcher.AddEventListener(string.Format("Tips.onAppear_{0}_{1}", uniqueName, action.id), tree);
                    }
                    else if (action is TipsDisappearAction)
                    {
                        player.EventDispatcher.AddEventListener(string.Format("Tips.onDisappear_{0}_{1}", uniqueName, action.id), tree);
                    }
                    else if(action is SpineEnableDragAction)
                    {
                        // Drag trees listen for the drag-end event named from uniqueName and the
                        // action id.
                        player.EventDispatcher.AddEventListener(string.Format("onDragEnd_{0}_{1}", uniqueName, action.id), tree);
                    }
                    else
                    {
                        Debug.LogErrorFormat("SoSpine.BuildEvent: unknown event type {0} with action {1} is not support", eventType, action.actionType);
                    }
                    break;
            }
        }
    }
    ////////////////////////////////////////////////////////////////////

    public class SpineMaterial
    {
        public int id;
        public string name;
        public OnlineRes res;
        public string[] animationKeys;
        /// <summary>
        /// Each material entry carries its id, which is matched against SoSpine.materialId, along
        /// with a name, the Spine resource and its animation keys.
        /// </summary>
        public SpineMaterial(IConfig config)
        {
            id = config.ReadInt("materialId");
            name = config.ReadString("spineName");
            res = new OnlineRes(config.Read("materialUrl"), false);
            animationKeys = config.ReadStringArray("animationsKey");
        }
    }

    ////////////////////////////////////////////////////////////////////
    public class SpineAppearAction : ObjectAction
    {
        public int layer;
        public int scaleValue;
        public string animationsKey;
        public bool isCycle;
        public bool isFlip;
        public int materialId;
        public bool hasInitPos;
        public Vector2Int initPos;
        public readonly int timeScale;
        /// <summary>
        /// This is the animation key with the nickname appended; without a nickname it equals
        /// animationsKey, because appending a null string adds nothing.
        /// </summary>
        public string CustomAnimation => animationsKey + nickName;
        public readonly string nickName;
        public OnlineRes audioRes;

        public int rotation;

        public SpineAppearAction(SceneObject o, IConfig config) : base(o, config)
        {
            // Defaults apply when keys are absent: layer 0, and scaleValue and timeScale 100,
            // which mean full size and normal speed.
            layer = config.ReadInt("layer", 0);
            scaleValue = config.ReadInt("scaleValue", 100);
            animationsKey = config.ReadString("animationsKey");
            isCycle = config.ReadBool("isCycle");
            isFlip = config.ReadBool("isFlip");
            materialId = config.ReadInt("materialId");
            // hasInitPos records whether a start position exists, so the move step is added only
            // when one is configured.
            hasInitPos = config.Has("initCoordinate");
            rotation = config.ReadInt("rotation");

            timeScale = config.ReadInt("timeScale", 100);

            if (hasInitPos)
            {
                var jobject = config.Read("initCoordinate");
                initPos = new Vector2Int(jobject.ReadInt("x"), jobject.ReadInt("y"));
            }
            // Audio is optional; when present, it is loaded and played on the UI channel before
            // the element is shown.
            if (config.Has("audioUrl"))
            {
                audioRes = new OnlineRes(config.Read("audioUrl"), true);
            }
            if(config.Has("nickName"))
            {
                nickName = config.ReadString("nickName");
            }
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Sequence("Sequence.SpineAppear " + id)
                ;
            if (audioRes is not null)
            {
                builder.Do(new LoadSoundAction(audioRes.GetResourcePath()));
                builder.Do(new PlaySoundAction(audioRes.GetResourcePath(), VeryFS.Framework.Runtime.AudioChannel.UI, false));
            }

            // The show step comes first, so the element is visible before scale, rotation, flip,
            // draw order and animation are applied.
            builder.Do(new ShowAction(obj.uniqueName, -1))
                .Do("OnShownCheck", () =>
                {
                    // Without a nickname the show event fires right after showing, before the
                    // animation starts. With a nickname it is sent instead at the end of the
                    // sequence, after any initial move.
                    if(string.IsNullOrEmpty(nickName))
                    {
                        player.EventDispatcher.DispatchEvent(string.Format("Spine.onShow_{0}_{1}", obj.uniqueName, id), player.EventDispatcher, obj.uniqueName);
                    }
                    return BTNodeStatus.Success;
                })
                .Do(new ScaleAction(obj.uniqueName, scaleValue / 100.0f))
                .Do(new RotateAction(obj.uniqueName, rotation))
                .Do(new FlipAction(obj.uniqueName, isFlip))
                .Do(new SetGUIOrderAction(obj.uniqueName, layer))
                .Do(new PlayAction(obj.uniqueName, animationsKey, isCycle, timeScale / 100.0f))
                ;
            if (hasInitPos)
            {
                builder.Do(new MoveAction(obj.uniqueName, initPos));
            }
            if(!string.IsNullOrEmpty(nickName))
            {
                builder.Do(new SendEventAction(player.EventDispatcher, string.Format("Spine.onShow_{0}_{1}_{2}", obj.uniqueName, id, CustomAnimation), obj.uniqueName));
            }
            builder.End()
                ;
        }

        public override void Load()
        {
            // The audio resource's reference count follows the action's load state, and Unload
            // releases it before the base unload, the reverse of this order.
            base.Load();
            audioRes?.AddRef();
        }

        public override void Unload()
        {
            audioRes?.ReleaseRef();
            base.Unload();
        }
    }

    ////////////////////////////////////
    public class SpineDisappearAction : ObjectAction
    {
        public SpineDisappearAction(SceneObject o, IConfig config) : base(o, config)
        {
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            // The animation is stopped before the element is hidden.
            builder.Sequence("Sequence.SpineDisappear " + id)
                .Do(new StopAction(obj.uniqueName))
                .Do(new HideAction(obj.uniqueName, -1, 0))
                .End();
        }
    }

    ///////////////////////////////////////////////////////////
    public class SpineMoveAction : ObjectAction
    {
        public readonly float duration;
        public int layer;
        public Vector2Int targetPos;
        public readonly int scaleValue;
        public readonly string animation;
        public readonly bool loop;
        public readonly bool flip;
        public readonly bool doFilp;
        public int materialId;
        public readonly int timeScale;
        public readonly string nickName;
        public OnlineRes audioRes;
        public int rotation;
        public string CustomAnimationKey => animation + nickName;

        public SpineMoveAction(SceneObject o, IConfig config) : base(o, config)
        {
            layer = config.ReadInt("layer");
            scaleValue = config.ReadInt("scaleValue", 100);
            animation = config.ReadString("animationsKey");
            loop = config.ReadBool("isCycle");
            // doFilp records whether isFlip is present at all, so the flip step is added only when
            // configured and otherwise the current facing is kept.
            doFilp = config.Has("isFlip");
            flip = doFilp && config.ReadBool("isFlip");
            timeScale = config.ReadInt("timeScale", 100);
            rotation = config.ReadInt("rotation");
            
            materialId = config.ReadInt("materialId");
            duration = config.ReadSingle("duration");
            if (config.Has("audioUrl"))
            {
                audioRes = new OnlineRes(config.Read("audioUrl"), true);
            }
            if (config.Has("nickName"))
            {
                nickName = config.ReadString("nickName");
            }
            // Without targetCoordinate, targetPos keeps its default of (0,0).
            if (config.Has("targetCoordinate"))
                targetPos = new Vector2Int(config.Read("targetCoordinate").ReadInt("x"), config.Read("targetCoordinate").ReadInt("y"));
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            // The steps run in this order: optional flip, rotate, scale, draw order, optional
            // animation, sound load, the timed move that also receives the audio, and then the
            // move event.
            builder.Sequence("Sequence.SpineMoveAction " + id);
            if(doFilp)
            {
                builder.Do(new FlipAction(obj.uniqueName, flip));
            }
            builder.Do(new RotateAction(obj.uniqueName, rotation));
            builder.Do(new ScaleAction(obj.uniqueName, scaleValue / 100.0f))
                .Do(new SetGUIOrderAction(obj.uniqueName, layer));
            // With an empty animation key no play step is added, so whatever animation is running
            // is left alone.
            if (!string.IsNullOrEmpty(animation))
            {
                builder.Do(new PlayAction(obj.uniqueName, animation, loop, timeScale / 100.0f));
            }
            builder.Do(new LoadSoundAction(audioRes?.GetResourcePath()));
            builder.Do(new MoveAction(obj.uniqueName, targetPos, duration, audioRes));
            // The event name ends with CustomAnimationKey, matching the listener that
            // SoSpine.BuildEvent registers for this action.
            builder.Do(new SendEventAction(player.EventDispatcher, string.Format("Spine.onMove_{0}_{1}_{2}", obj.uniqueName, id, CustomAnimationKey), obj.uniqueName));
            builder.End();
        }

        public override void Load()
        {
            base.Load();
            audioRes?.AddRef();
        }

        public override void Unload()
        {
            audioRes?.ReleaseRef();
            base.Unload();
        }

        public override bool IsImmediately()
        {
            // A duration of zero or less marks the move as immediate.
            return duration <= 0;
        }
    }
    ////////////////////////////////////////////////////////////
    public class SpineEnableDragAction : EnableDragAction
    {
        public SpineEnableDragAction(SceneObject o, IConfig config) : base(o, config)
        {
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            // The player is stored in the inherited mPlayer field before the drag step is added.
            mPlayer = player;
            // The element is looked up on the stage when the tree runs rather than when it is
            // built, so the element must be on the stage by then.
            builder.Do("Enable Drag", () =>
            {
                var stage = AVGStage.Instance;
                var element = stage.GetElement(obj.uniqueName, true) as SpineElement;
                var frameBox = element.FrameBox;

                // Dragging moves the element's frame box, and the start and end handlers keep the
                // Spine element and the box in step.
                frameBox.draggable = true;
                frameBox.onDragStart.Add(OnDragStart);
                frameBox.onDragEnd.Add(OnDragEnd);
                return BTNodeStatus.Success;
            });
        }

        void OnDragStart()
        {
            var stage = AVGStage.Instance;
            var element = stage.GetElement(obj.uniqueName, true) as SpineElement;
            // While a drag is under way, the element follows the frame box.
            element.GoFollowFrameBox();
        }

        protected override void OnDragEnd()
        {
            var stage = AVGStage.Instance;
            var element = stage.GetElement(obj.uniqueName, true) as SpineElement;
            // After the drop the frame box is moved back to follow the element, and then the base
            // drag-end handling runs.
            element.FrameBoxFollowGo();
            base.OnDragEnd();
        }
    }
    ////////////////////////////////////////////
    public class SpineDisableDragAction : ObjectAction
    {
        public SpineDisableDragAction(SceneObject o, IConfig config) : base(o, config)
        {
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Do("Spine Disable Drag", () =>
            {
                var stage = AVGStage.Instance;
                var element = stage.GetElement(obj.uniqueName, true) as SpineElement;
                // Only the draggable flag is cleared here, which stops further drags of the frame
                // box.
                element.FrameBox.draggable = false;
                return BTNodeStatus.Success;
            });
        }
    }
}

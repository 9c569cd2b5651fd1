/*
 * SoNpc is a character image on stage, built from the image of its first Appear action. The
 * constructor reads the name, a width-fit flag and a percent scale, then maps five action types.
 * CreateElements fires npc.<id>.clicked with "false", either every time the scene's node activates
 * or at once, then adds an ImageElement whose click tree reports a click_npc notification and
 * fires "true", and finally creates the tip element. BuildTreeForInit runs the object's default
 * actions and then its default tip actions in one sequence. BuildEvent attaches event trees to
 * click, shown or hidden hooks, or to named dispatcher events tied to the matching action.
 */
using System.Linq;
using Dravilix.Morton3D.Runtime;
using VeryFS.BehaviorTree.Runtime;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoNpc : SceneObject
    {
        public readonly string npcName;
        public readonly int scaleValue;
        public bool autoFitWidth = false;

        public SoNpc(IConfig config) : base(config)
        {
            npcName = config.ReadString("npcName");
            // The key is spelled "auoWidth" in config. When it is absent, autoFitWidth stays
            // false.
            if (config.Has("auoWidth"))
            {
                autoFitWidth = config.ReadBool("auoWidth");
            }
            // Percent scale. When autoFitWidth is true it is fixed at 100; otherwise config 150
            // becomes a ScaleAction of 1.5.
            scaleValue = autoFitWidth ? 100 : config.ReadInt("scaleValue", 100);
            // autoFitWidth is set before the actions are built because NpcAppearAction reads it in
            // its constructor.
            actions = config.ReadArray("actions")
                .Select<IConfig, ObjectAction>((i) =>
                {
                    var actionType = i.ReadString("actionType");
                    switch (actionType)
                    {
                        case "Appear":
                            return new NpcAppearAction(this, i);
                        case "Disappear":
                            return new NpcDisappearAction(this, i);
                        case "Change":
                            return new NpcChangeCostumeAction(this, i);
                        case "Drag":
                            return new EnableDragAction(this, i); 
                        case "NoDrag":
                            return new DisableDragAction(this, i); 
                        default:
                            throw new System.NotSupportedException("Not support action type: " + actionType);
                    }
                }).ToArray();
        }

        public override void CreateElements(IPlayer player)
        {
            Scripts.Hotfix.RuleProxy ruleProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance?.RetrieveProxy("RuleProxy") as Scripts.Hotfix.RuleProxy;
            // With a RuleProxy, "false" fires each time the activated node id equals this scene's
            // SourceId (0 if there is no scene). Without one, it fires once, right away. Either
            // way it fires only when id > 0.
            if (ruleProxy != null) {
                int myNodeId = this.scene?.SourceId ?? 0;
                ruleProxy.OnNodeActivated += (int activatedNodeId) => {
                    if (activatedNodeId == myNodeId && this.id > 0) {
                        Scripts.Hotfix.EventManager.FireEvent($"npc.{this.id}.clicked", "false");
                    }
                };
            } else {
                if (this.id > 0) {
                    Scripts.Hotfix.EventManager.FireEvent($"npc.{this.id}.clicked", "false");
                }
            }
            string url = null;
            // Only the first NpcAppearAction's picUrl becomes the initial image; later Appear
            // actions do not change it here.
            foreach (var action in actions)
            {
                if (action is NpcAppearAction npcAppear)
                {
                    url = npcAppear.res.GetResourcePath();
                    break;
                }
            }

            // With no Appear action, the method returns early: no element, click tree or tip
            // element is created.
            if (string.IsNullOrEmpty(url))
            {
                MortonLog.Info("SoNpc.CreateElements() error. no NpcAppearAction");
                return;
            }
            var element = new ImageElement(url, autoFitWidth);
            element.id = this.id;
            element.name = this.uniqueName;
            player.AddElementToStage(element);
            var builder = new BehaviorTreeBuilder(uniqueName + "_TrackOnClick");
            // On each click this sends click_npc with the tip flag, object id, type and a
            // millisecond timestamp, then fires npc.<id>.clicked with "true" when id > 0.
            builder.Do("TrackNpcClick", () =>
            {
                var trackData = new System.Collections.Generic.Dictionary<string, object>();
                trackData.Add("is_tips", tipShow ? 1 : 0);
                trackData.Add("node_object_id", id);
                trackData.Add("node_object_type", type);
                trackData.Add("eventTime", Scripts.Hotfix.TimeUtil.GetTimestampMillisecond());
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("click_npc", trackData, null);
                if (this.id > 0) {
                    Scripts.Hotfix.EventManager.FireEvent($"npc.{this.id}.clicked", "true");
                }
                return BTNodeStatus.Success;
            });
            var tree = builder.Build();
            element.onClick.Add(tree);
            CreateTipElement(player,element);
        }

        public override void BuildTreeForInit(IPlayer player, BehaviorTreeBuilder builder)
        {
            // Default tip actions are added after all the default object actions, so tips run
            // after the NPC appears.
            builder.Sequence("Sequeue.NPC");
            foreach (var action in actions)
            {
                if (action.isDefault)
                {
                    action.BuildBTNode(player, builder);
                }
            }
            
            foreach (var action in tipActions)
            {
                if (action.isDefault)
                {
                    action.BuildBTNode(player, builder);
                }
            }

            builder.End();
        }
        
        public override void BuildEvent(IPlayer player, GUIElement element, string eventType, SceneCommand cmd, string conditionCode)
        {
            MortonLog.Trace("BuildEvent: {0}, {1}", uniqueName, eventType);
            // The tree is built before the switch, so it is thrown away when the tip element is
            // missing.
            var builder = new BehaviorTreeBuilder(uniqueName + "_" + eventType);
            cmd.BuildActionNode(player, this,scene, builder, true);
            var tree = builder.Build();
            switch (eventType)
            {
                case "isOnclick":
                    element.onClick.Add(tree);
                    break;
                case "tip_isOnclick":
                    // Tip clicks bind to the separate tip element found by GetTipUniqueName. If
                    // that element is absent, the event is dropped and the base is not called.
                    var e = player.GetElementFromStage(SceneObject.GetTipUniqueName(uniqueName)) as GUIElement;
                    if (e == null)
                    {
                        return;
                    }
                    e.onClick.Add(tree);
                    break;
                default:
                    // Looks up the action linked to this event type. If none matches, the base
                    // class handles the event. A match of any other type, such as a costume change
                    // or disabling drag, registers nothing.
                    var action = FindActionByEventType(eventType);
                    if (action == null)
                    {
                        base.BuildEvent(player, element, eventType, cmd, conditionCode);
                        return;
                    }

                    if (action is NpcAppearAction)
                    {
                        element.onShown.Add(tree);
                    }
                    else if (action is NpcDisappearAction)
                    {
                        element.onHidden.Add(tree);
                    }
                    else if (action is TipsAppearAction)
                    {
                        // The listener names carry the action id, for example
                        // "Tips.onAppear_npc1_4".
                        player.EventDispatcher.AddEventListener( 
                            $"Tips.onAppear_{uniqueName}_{action.id}", tree);
                    }
                    else if (action is TipsDisappearAction)
                    {
                        player.EventDispatcher.AddEventListener( 
                            $"Tips.onDisappear_{uniqueName}_{action.id}", tree);
                    }
                    else if (action is EnableDragAction)
                    {
                        player.EventDispatcher.AddEventListener( 
                            $"onDragEnd_{uniqueName}_{action.id}", tree);
                    }
                    break;
            }
        }
    }

    public class NpcAppearAction : ObjectAction
    {
        public int layer;
        public Vector2Int pos;
        public readonly OnlineRes res;

        public NpcAppearAction(SceneObject o, IConfig config) : base(o, config)
        {
            // The layer defaults to 0; the coordinate x and y are read with no defaults.
            layer = config.ReadInt("layer", 0);
            pos = new Vector2Int(
                config.Read("coordinate").ReadInt("x"),
                config.Read("coordinate").ReadInt("y"));
            res = new OnlineRes(config.Read("picUrl"));
            // Cast to SoNpc, so the owner must be an SoNpc or this throws InvalidCastException.
            bool autoFitWidth = ((SoNpc) o).autoFitWidth;
            if (autoFitWidth)
            {
                // 宽度自适应的角色  无视角色的坐标值  固定到屏幕中间靠下的地方 
                pos = new Vector2Int((int)AVGStage.DesignCenter.x, (int)AVGStage.DesignCenter.y);
            }
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            // Show runs first, then scale, draw order and move, all within one sequence.
            builder.Sequence("Sequence.NpcAppear")
                .Do(new ShowAction(obj.uniqueName))
                .Do(new ScaleAction(obj.uniqueName, ((SoNpc)obj).scaleValue / 100f))
                .Do(new SetGUIOrderAction(obj.uniqueName, layer))
                .Do(new MoveAction(obj.uniqueName, pos))
                .End();
        }
    }
    
    public class NpcDisappearAction : ObjectAction
    {
        public NpcDisappearAction(SceneObject o, IConfig config) : base(o, config)
        {
        }
        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Do(new HideAction(obj.uniqueName));
        }
    }

    public class NpcChangeCostumeAction : ObjectAction
    {
        public int layer;
        public Vector2Int pos;
        public readonly OnlineRes res;

        public NpcChangeCostumeAction(SceneObject o, IConfig config) : base(o, config)
        {
            layer = config.ReadInt("layer", 0);
            pos = new Vector2Int(
                config.Read("coordinate").ReadInt("x"),
                config.Read("coordinate").ReadInt("y"));
            // picUrl is optional. Without it res is null, the image swap is skipped, but layer and
            // position are still applied.
            if (config.Has("picUrl"))
                res = new OnlineRes(config.Read("picUrl"));
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Sequence("Sequence.Npc Change Costume")
                .Do("switch costume", () =>
                {
                    var stage = AVGStage.Instance;
                    // Looks the element up through AVGStage.Instance rather than through the
                    // player. It skips the swap if the element is missing or is not an
                    // ImageElement.
                    var element = stage.GetElement(obj.uniqueName) as ImageElement;
                    if (res != null && element != null)
                    {
                        element.SetUrl(res.GetResourcePath());
                    }
                    return BTNodeStatus.Success;
                })
                .Do(new SetGUIOrderAction(obj.uniqueName, layer))
                .Do(new MoveAction(obj.uniqueName, pos))
                .End();
        }
    }
}

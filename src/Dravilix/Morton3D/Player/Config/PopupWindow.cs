/*
 * Builds a popup window scene object from config and connects it to the stage and to
 * behaviour-tree events. The constructor reads the style, the close-button flag and an actions
 * array, and turns each entry into an appear or disappear action. CreateElements later takes its
 * picture from the first appear action to build the window element. BuildEvent attaches trees
 * built from scene commands to the element's shown or hidden hooks. The appear action shows the
 * window and sets its draw order, and the disappear action hides it.
 */
using System.Linq;
using Dravilix.Morton3D.Runtime;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoPopupWindow : SceneObject
    {
        public enum Style
        {
            Default,
        }
        public Style style;
        public bool showClose;
        public SoPopupWindow(IConfig config) : base(config)
        {
            string typeName = config.ReadString("type");
            // Only "Default" is accepted; any other type string throws NotSupportedException, so a
            // bad config fails while the object is being constructed.
            style = typeName switch
            {
                "Default" => Style.Default,
                _ => throw new System.NotSupportedException()
            };
            showClose = config.ReadBool("button");
            // Each entry's actionType picks the action class, and the entries keep their config
            // order. "Appear" and "Disappear" are the only names allowed; anything else throws,
            // with the name in the message.
            actions = config.ReadArray("actions").Select(i => 
            {
                var actionName = i.ReadString("actionType");
                ObjectAction action = actionName switch
                {
                    "Appear" => new PopupWindowAppearAction(this, i),
                    "Disappear" => new PopupWindowDisappearAction(this, i),
                    _ => throw new System.NotSupportedException($"Not support action type: {actionName}"),
                };
                return action;
            }).ToArray();
        }

        public override void CreateElements(IPlayer player)
        {
            string picUrl = null;
            // The first appear action found supplies the picture, and any later appear actions are
            // ignored here.
            foreach (var a in actions)
            {
                if (a is PopupWindowAppearAction pa)
                {
                    picUrl = pa.picUrl.GetResourcePath();
                    break;
                }
            }
            // Without a picture path no element is made and the object stays off the stage; the
            // method logs and returns.
            if (string.IsNullOrEmpty(picUrl))
            {
                MortonLog.Info("SoPopupWindow.CreateElements() error. no PopupWindowAppearAction");
                return;
            }
            var e = new PopWindwoImage(picUrl, showClose);
            e.id = id;
            e.name = uniqueName;
            e.Center();
            player.AddElementToStage(e);
        }

        public override void BuildEvent(IPlayer player, GUIElement element, string eventType, SceneCommand cmd, string conditionCode)
        {
            MortonLog.Trace("BuildEvent: {0}, {1}", uniqueName, eventType);
            var tb = new BehaviorTreeBuilder(uniqueName + "_" + eventType);
            cmd.BuildActionNode(player, this, scene, tb, buildTransition: true);
            var tree = tb.Build();

            // "isClose" is matched before any action lookup, so closing the window runs the
            // command tree on the element's hidden hook.
            if (eventType == "isClose")
            {
                element.onHidden.Add(tree);
            }
            else
            {
                // An event type that matches no action falls back to the base handling, and the
                // tree built above is not attached by this method.
                ObjectAction action = FindActionByEventType(eventType);
                if (action == null)
                {
                    base.BuildEvent(player, element, eventType, cmd, conditionCode);
                }
                else if (action is PopupWindowAppearAction)
                {
                    element.onShown.Add(tree);
                }
                else if (action is PopupWindowDisappearAction)
                {
                    element.onHidden.Add(tree);
                }
            }
        }
    }

    public class PopWindwoImage: WindowElement
    {
        public PopWindwoImage(string imgUrl, bool closeButton) : base("PopWindowImage", "Morton", false)
        {
            _contentPane.icon = imgUrl;
            _closeButton.visible = closeButton;
        }
    }

    public class PopupWindowDisappearAction : ObjectAction
    {
        public PopupWindowDisappearAction(SceneObject o, IConfig config) : base(o, config)
        {
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Do(new HideAction(obj.uniqueName, -1, 0));
        }
    }

    public class PopupWindowAppearAction : ObjectAction
    {
        public OnlineRes picUrl;
        public int layer;

        public PopupWindowAppearAction(SceneObject o, IConfig config) : base(o, config)
        {
            picUrl = new OnlineRes(config.Read("picUrl"), false);
            // Draw order defaults to 1000 when the config has no layer.
            layer = config.ReadInt("layer", 1000);
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Sequence("Sequence")
                .Do(new ShowAction(obj.uniqueName, -1))
                .Do(new SetGUIOrderAction(obj.uniqueName, layer))
                .End();
        }
    }
}

/*
 * SoLiveWindow is a scene object for a small live-video-style window showing a virtual user. Its
 * constructor reads the user details, the display rectangle and a flag, then maps "Appear" and
 * "Disappear" entries to their action classes. CreateElements adds a LiveWindowElement sized to
 * the rectangle and keeps references to its loader, title and icon. BuildTreeForInit runs the
 * default actions in order, and BuildEvent hooks completion trees onto onComplete_<uniqueName> in
 * the same way as the H5 object.
 */
using System.Linq;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Hotfix;
using UnityEngine;
using FairyGUI;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoLiveWindow : SceneObject
    {
        public const string TypeName = "LiveWindow";
        public const string TAG = "[SoLiveWindow]";

        public override EventBuilder.MortonObjectType SourceType => EventBuilder.MortonObjectType.LiveWindow;

        /// <summary>
        /// Holds the fields read from the nested "virtualUser" config; videoRes is built from
        /// videoAssetUrl.
        /// </summary>
        public class VirtualUser
        {
            public string name;
            public string avatarUrl;
            public int coinCount;
            public string videoAssetCode;
            public string videoAssetUrl;

            public VirtualUser()
            {
            }
        }

        /// <summary>
        /// Display rectangle read from "showLocation". width and height size the element, and x and
        /// y become the Appear move target.
        /// </summary>
        public class ShowLocation
        {
            public int x;
            public int y;
            public int width;
            public int height;

            public ShowLocation()
            {
            }
        }

        public string showType = string.Empty;
        public VirtualUser virtualUser;
        public ShowLocation showLocation;
        /// <summary>
        /// Read with a default of 0 when the key is absent.
        /// </summary>
        public int senseLiveWindow;
        public string downStageType = string.Empty;
        public OnlineRes videoRes;
        /// <summary>
        /// gLoader, textField and icon stay null until CreateElements runs; after that they point
        /// at parts of the stage element.
        /// </summary>
        public GLoader gLoader;
        public GTextField textField;
        public GLoader icon;

        public SoLiveWindow(IConfig config) : base(config)
        {
            showType = config.ReadString("type");
            virtualUser = new VirtualUser();
            IConfig virtualUserCfg = config.Read("virtualUser");
            virtualUser.name = virtualUserCfg.ReadString("name");
            virtualUser.avatarUrl = virtualUserCfg.ReadString("avatarUrl");
            virtualUser.coinCount = virtualUserCfg.ReadInt("coinCount");
            virtualUser.videoAssetCode = virtualUserCfg.ReadString("videoAssetCode");
            virtualUser.videoAssetUrl = virtualUserCfg.ReadString("videoAssetUrl");
            videoRes = new OnlineRes(virtualUser.videoAssetUrl);

            downStageType = config.ReadString("downStageType");
            showLocation = new ShowLocation();
            IConfig showLocationCfg = config.Read("showLocation");
            showLocation.x = showLocationCfg.ReadInt("x");
            showLocation.y = showLocationCfg.ReadInt("y");
            showLocation.width = showLocationCfg.ReadInt("width");
            showLocation.height = showLocationCfg.ReadInt("height");

            senseLiveWindow = config.ReadInt("senseLiveWindow", 0);

            // Unknown actionType values throw NotSupportedException and stop construction.
            actions = config.ReadArray("actions")
                .Select<IConfig, ObjectAction>((i) =>
                {
                    var actionType = i.ReadString("actionType");
                    switch (actionType)
                    {
                        case "Appear":
                            return new LiveWindowAppearAction(this, i);
                        case "Disappear":
                            return new LiveWindowDisappearAction(this, i);
                        default:
                            throw new System.NotSupportedException("Not support action type: " + actionType);
                    }
                }).ToArray();
        }

        public override void CreateElements(IPlayer player)
        {
            var element = new LiveWindowElement();
            element.name = this.uniqueName;
            element.id = this.id;
            // The pivot is set to the centre before the element is sized from showLocation.
            element.go.pivot = new Vector2(0.5f, 0.5f);
            element.go.SetSize(showLocation.width, showLocation.height);
            gLoader = element.gLoader;
            textField = element.title;
            icon = element.icon;
            // The title is set once, at creation, from the virtual user's name.
            textField.text = virtualUser.name;
            player.AddElementToStage(element);
        }

        /// <summary>
        /// Both overrides are empty, so no load or unload work happens for this object when they
        /// are called.
        /// </summary>
        public override void LoadElements()
        {
        }

        public override void UnloadElements()
        {
        }

        public override void BuildTreeForInit(IPlayer player, BehaviorTreeBuilder builder)
        {
            BuildTree(player, builder);
        }

        public void BuildTree(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Sequence("Sequeue.LiveWindow");
            // Only actions marked isDefault are added, in config order, inside one sequence.
            foreach (var action in actions)
            {
                if (action.isDefault)
                {
                    action.BuildBTNode(player, builder);
                }
            }

            builder.End();
        }

        public override void BuildEvent(IPlayer player, GUIElement element, string eventType, SceneCommand cmd,
            string conditionCode)
        {
            // Same as the H5 object: both event types share the onComplete_<uniqueName> listener
            // and differ only in tree name.
            if (eventType == "isComplete" || eventType == "isClose")
            {
                string treeName = this.uniqueName + "_" + eventType;
                var builder2 = new BehaviorTreeBuilder(treeName);
                cmd.BuildActionNode(player, this, scene, builder2, true);
                var tree = builder2.Build();
                player.EventDispatcher.AddEventListener("onComplete_" + this.uniqueName, tree);
            }
            else
            {
                base.BuildEvent(player, element, eventType, cmd, conditionCode);
            }
        }

        public override JsonData GetEventData()
        {
            JsonData data = new JsonData();
            data["costSec"] = TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity);
            return data;
        }
    }

    public class LiveWindowAppearAction : ObjectAction
    {
        /// <summary>
        /// pos is overwritten every time BuildBTNode runs, using the owner's showLocation x and y.
        /// </summary>
        public int layer;
        public Vector2Int pos;
        public readonly OnlineRes res;

        public LiveWindowAppearAction(SceneObject o, IConfig config) : base(o, config)
        {
            layer = config.ReadInt("layer", 0);
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            // A direct cast, so an owner that is not an SoLiveWindow throws InvalidCastException
            // while the tree is built.
            var soLiveWindow = (SoLiveWindow) obj;
            pos = new Vector2Int(soLiveWindow.showLocation.x, soLiveWindow.showLocation.y);
            builder.Sequence("Sequence.LiveWindowAppear")
                .Do(new ShowAction(obj.uniqueName))
                .Do(new ScaleAction(obj.uniqueName, 1f))
                .Do(new SetGUIOrderAction(obj.uniqueName, layer))
                .Do(new MoveAction(obj.uniqueName, pos))
                .Do(new SendEventAction(player.EventDispatcher, $"onComplete_{obj.uniqueName}_{this.id}", obj.uniqueName))
                .End();
        }
    }

    public class LiveWindowDisappearAction : ObjectAction
    {
        public LiveWindowDisappearAction(SceneObject o, IConfig config) : base(o, config)
        {
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            // Disappear only hides the element; it does not remove it or send an event.
            builder.Do(new HideAction(obj.uniqueName));
        }
    }
}

/*
 * Defines two config-driven scene objects. The first is a stimulus object that holds reward
 * settings and three action types. The second is a text object that is placed on the stage and
 * then shown, hidden or moved by behaviour-tree actions. Both read their actions array in config
 * order and reject unknown actionType names with NotSupportedException. The text object creates a
 * TextElement in CreateElements, and BuildTreeForInit runs its default actions in one sequence;
 * TextAppearAction reads the draw layer back from the owning SoText.
 */
using System.Linq;
using Dravilix.Morton3D.Runtime;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoStimulus : SceneObject
    {
        public enum AnimatedEffect
        {
            LargeBanner,
            SmallBanner,
            All,
            OnlyShowBtn
        }
        public enum RewardType
        {
            Special,
            General,
            Secret,
            Achievement,
        }
        public AnimatedEffect animatedEffect;
        public RewardType rewardType;
        public int rewardId;
        public string rewardKey;
        public string description;
        public SoStimulus(IConfig config) : base(config)
        {
            // The effect and reward strings must exactly match one of the listed names; a string
            // that matches no arm makes the switch expression throw SwitchExpressionException
            // while the object is being constructed.
            animatedEffect = config.ReadString("animatedEffects") switch
            {
                "LargeBanner" => AnimatedEffect.LargeBanner,
                "SmallBanner" => AnimatedEffect.SmallBanner,
                "All" => AnimatedEffect.All,
                "OnlyShowBtn" => AnimatedEffect.OnlyShowBtn,
            };

            rewardType = config.ReadString("rewardType") switch
            {
                "Special" => RewardType.Special,
                "General" => RewardType.General,
                "Secret" => RewardType.Secret,
                "Achievement" => RewardType.Achievement,
            };

            // The reward id, key and description are stored as read, and nothing in this class
            // reads them again.
            rewardId = config.ReadInt("rewardId");
            rewardKey = config.ReadString("rewardKey");

            description = config.ReadString("description");

            // Only Appear, Disappear and IssueReward are accepted; each of those action classes
            // just passes its config on to the ObjectAction base.
            actions = config.ReadArray("actions").Select(i =>
            {
                var actionName = i.ReadString("actionType");
                ObjectAction action = actionName switch
                {
                    "Appear" => new StimulusAppearAction(this, i),
                    "Disappear" => new StimulusDisappearAction(this, i),
                    "IssueReward" => new StimulusIssueRewardAction(this, i),
                    _ => throw new System.NotSupportedException($"Not support action type: {actionName}"),
                };
                return action;
            }).ToArray();
        }
    }

    public class StimulusIssueRewardAction : ObjectAction
    {
        public StimulusIssueRewardAction(SceneObject o, IConfig config) : base(o, config)
        {
        }
    }

    public class StimulusDisappearAction : ObjectAction
    {
        public StimulusDisappearAction(SceneObject o, IConfig config) : base(o, config)
        {
        }
    }

    public class StimulusAppearAction : ObjectAction
    {
        public StimulusAppearAction(SceneObject o, IConfig config) : base(o, config)
        {
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    public class SoText : SceneObject
    {
        public readonly string content;
        public readonly Color color;
        public readonly int fontSize;
        public int layer;

        public SoText(IConfig config) : base(config)
        {
            // The layer is stored on the object rather than on the appear action, so
            // TextAppearAction reads it through its owner.
            layer = config.ReadInt("layer");
            fontSize = config.ReadInt("fontSize");
            content = config.ReadString("content");
            // The color comes from an HTML-style string such as "#FF8800" or a color name such as
            // "red".
            ColorUtility.TryParseHtmlString(config.ReadString("color"), out color);

            // The text accepts five action names; any other name throws NotSupportedException with
            // that name in the message.
            actions = config.ReadArray("actions").Select(i =>
            {
                var actionName = i.ReadString("actionType");
                ObjectAction action = actionName switch
                {
                    "Appear" => new TextAppearAction(this, i),
                    "Disappear" => new TextDisappearAction(this, i),
                    "Highlight" => new TextHighlightAction(this, i),
                    "CancelHighlight" => new TextCancelHighlightAction(this, i),
                    "TextMove" => new TextMoveAction(this, i),
                    _ => throw new System.NotSupportedException($"Not support action type: {actionName}"),
                };
                return action;
            }).ToArray();
        }

        public override void CreateElements(IPlayer player)
        {
            var elem = new TextElement(content, fontSize, color);
            elem.id = id;
            elem.name = uniqueName;
            // The pivot is moved to the (0,0) corner, so later moves position that corner of the
            // text.
            elem.go.pivot = new Vector2(0, 0);
            player.AddElementToStage(elem);
        }

        public override void BuildTreeForInit(IPlayer player, BehaviorTreeBuilder builder)
        {
            // Only default actions run at start, in config order, inside one sequence that End
            // closes.
            builder.Sequence("Sequeue.Text");
            foreach (var a in actions)
            {
                if (a.isDefault)
                {
                    a.BuildBTNode(player, builder);
                }
            }
            builder.End();
        }
    }

    public class TextAppearAction : ObjectAction
    {
        public Vector2Int pos;
        public TextAppearAction(SceneObject o, IConfig config) : base(o, config)
        {
            // The appear position comes from the action's own coordinate, so each appear action
            // can place the text somewhere different.
            pos = new Vector2Int(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            // The text is shown first, then given the owning SoText's draw layer, then moved to
            // pos. The cast holds because only SoText creates this action.
            builder.Sequence("Sequence.TextAppear")
                .Do(new ShowAction(obj.uniqueName, -1))
                .Do(new SetGUIOrderAction(obj.uniqueName, (obj as SoText).layer))
                .Do(new MoveAction(obj.uniqueName, pos))
                .End();
        }
    }

    public class TextDisappearAction : ObjectAction
    {
        public TextDisappearAction(SceneObject o, IConfig config) : base(o, config)
        {
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            // Disappear is a single hide step added directly, with no sequence around it.
            builder.Do(new HideAction(obj.uniqueName, -1, 0));
        }
    }
}

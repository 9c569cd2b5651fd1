/*
 * Defines three behaviour-tree steps for a scene text object: one sets its stage element's colour
 * to a configured colour, one restores the colour held by the scene object, and one tweens the
 * element to a configured position. Each looks up the element by the object's unique name when the
 * node runs, not when the tree is built, and leaves the stage untouched if no text element is
 * found. The move step keeps its progress in an instance field, so the tree sees Running until the
 * tween's completion callback sets Success.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class TextHighlightAction : ObjectAction
    {
        /// <summary>
        /// Parsed once, at construction, from an HTML-style colour string; the parse result is
        /// discarded, so a malformed string does not throw.
        /// </summary>
        public Color color;
        public TextHighlightAction(SceneObject o, IConfig config) : base(o, config)
        {
            ColorUtility.TryParseHtmlString(config.ReadString("color"), out color);
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Do("text highLight", () =>
            {
                var stage = Dravilix.Morton3D.Runtime.AVGStage.Instance;
                // The "as" cast gives null both when no element has this name and when the element
                // is not a TextElement, and both cases skip the colour change.
                var ele = stage.GetElement(obj.uniqueName) as Dravilix.Morton3D.Runtime.TextElement;
                if (null != ele)
                {
                    ele.Color = color;
                }
                return BTNodeStatus.Success;
            });
        }
    }

    public class TextCancelHighlightAction : ObjectAction
    {
        public TextCancelHighlightAction(SceneObject o, IConfig config) : base(o, config)
        {
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Do("cancel text highLight", () =>
            {
                var stage = Dravilix.Morton3D.Runtime.AVGStage.Instance;
                var ele = stage.GetElement(obj.uniqueName) as Dravilix.Morton3D.Runtime.TextElement;
                if (null != ele)
                {
                    // The original colour comes from the scene object itself, which must be a
                    // SoText for this cast to give a value.
                    SoText text = obj as SoText;
                    ele.Color = text.color;
                }
                return BTNodeStatus.Success;
            });
        }
    }

    public class TextMoveAction : ObjectAction
    {
        public float duration;
        public Vector2Int pos;
        /// <summary>
        /// Inactive means the tween has not started, Running means it is playing, and Success means
        /// it has finished; the value is kept on the instance so later ticks of this node see the
        /// same state.
        /// </summary>
        BTNodeStatus tmpstatus = BTNodeStatus.Inactive;


        public TextMoveAction(SceneObject o, IConfig config) : base(o, config)
        {
            duration = config.ReadSingle("duration");
            // Both coordinates come from the nested "coordinate" config as whole numbers, for
            // example x 120 and y 40 give (120, 40).
            pos = new Vector2Int(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Do("text move", () =>
          {
              // Only the first tick starts the tween; later ticks fall through and return the
              // stored status.
              if (tmpstatus == BTNodeStatus.Inactive)
              {
                  tmpstatus = BTNodeStatus.Running;
                  var stage = Dravilix.Morton3D.Runtime.AVGStage.Instance;
                  var ele = stage.GetElement(obj.uniqueName) as Dravilix.Morton3D.Runtime.TextElement;
                  // With no text element there is nothing to move, so the step reports Success at once.
                  if (null != ele)
                  {
                      // The tween is linear and lasts "duration"; only its completion callback
                      // moves the status from Running to Success.
                      ele.go.TweenMove(pos, duration).OnComplete(() =>
                      {
                          tmpstatus = BTNodeStatus.Success;
                      }).SetEase(EaseType.Linear);
                  }
                  else
                  {
                      tmpstatus = BTNodeStatus.Success;
                  }
              }
              return tmpstatus;
          });
        }


        /// <summary>
        /// A zero or negative duration marks the action as immediate.
        /// </summary>
        public override bool IsImmediately()
        {
            return duration <= 0;
        }
    }
}

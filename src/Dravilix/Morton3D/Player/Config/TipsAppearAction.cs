/*
 * Action that shows a tip on its object and then announces it. The constructor maps the
 * "tipPosition" and "tipType" config strings to enums. BuildBTNode adds a ShowTipAction, then a
 * node that dispatches an appear event carrying the object's unique name.
 */
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;
using Dravilix.Morton3D.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class TipsAppearAction : ObjectAction
    {
        /// <summary>
        /// Invalid when the config value is missing or unknown.
        /// </summary>
        public readonly TipType tipType;
        public readonly TipPos tipPos;

        public TipsAppearAction(SceneObject o, IConfig config) : base(o, config)
        {
            // A missing key reads as null, which falls to the default case; matching is exact and
            // case-sensitive, so "top" also yields Invalid.
            string tipPosStr = config.ReadString("tipPosition", null);
            switch (tipPosStr)
            {
                case "Top":
                    tipPos = TipPos.Top;
                    break;
                case "Bottom":
                    tipPos = TipPos.Bottom;
                    break;
                case "Left":
                    tipPos = TipPos.Left;
                    break;
                case "Right":
                    tipPos = TipPos.Right;
                    break;
                default:
                    tipPos = TipPos.Invalid;
                    break;
            }

            // Same mapping rule as the position: any string not listed, null included, becomes
            // TipType.Invalid.
            string tipstr = config.ReadString("tipType", null);
            switch (tipstr)
            {
                case "LampBulb":
                    tipType = TipType.LampBulb;
                    break;
                case "QuestionMark":
                    tipType = TipType.QuestionMark;
                    break;
                case "ExclamationMark":
                    tipType = TipType.ExclamationMark;
                    break;
                case "DynamicQuestionMark":
                    tipType = TipType.DynamicQuestionMark;
                    break;
                case "DynamicLampBulb":
                    tipType = TipType.DynamicLampBulb;
                    break;
                case "DynamicHand":
                    tipType = TipType.DynamicHand;
                    break;
                case "DynamicEnlarge":
                    tipType = TipType.DynamicEnlarge;
                    break;
                case "DynamicPhone":
                    tipType = TipType.DynamicPhone;
                    break;
                case "DynamicEllipsis":
                    tipType = TipType.DynamicEllipsis;
                    break;
                case "DynamicKnowledge":
                    tipType = TipType.DynamicKnowledge;
                    break;
                default:
                    tipType = TipType.Invalid;
                    break;
            }
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            // ShowTipAction 内部只负责显示  tip 按钮
            builder.Do(new ShowTipAction(obj, tipType, tipPos));
            // Added after the ShowTipAction node. The event name uses the object's unique name and
            // this action's id; for example, "door" and id 4 give "Tips.onAppear_door_4".
            builder.Do(new SendEventAction(player.EventDispatcher, string.Format("Tips.onAppear_{0}_{1}", obj.uniqueName, id),obj.uniqueName));
        }
    }
}

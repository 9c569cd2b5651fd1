/*
 * Hides an object's tip through HideTipAction, then dispatches
 * "Tips.onDisappear_<uniqueName>_<id>", which mirrors the naming used by TipsAppearAction.
 */
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;
using Dravilix.Morton3D.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class TipsDisappearAction : ObjectAction
    {

        public TipsDisappearAction(SceneObject o, IConfig config) : base(o, config) { }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Do(new HideTipAction(obj));
            builder.Do(new SendEventAction(player.EventDispatcher, string.Format("Tips.onDisappear_{0}_{1}", obj.uniqueName, id), obj.uniqueName));
        }

    }
}

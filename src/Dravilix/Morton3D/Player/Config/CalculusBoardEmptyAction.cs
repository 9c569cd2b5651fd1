/*
 * Defines a calculus-board object action whose tree-building step only writes a trace line with
 * its configured action type.
 */
using Dravilix.Morton3D.Runtime;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class CalculusBoardEmptyAction : ObjectAction
    {
        string _actionType;
        public CalculusBoardEmptyAction(SceneObject o, IConfig config) : base(o, config)
        {
            _actionType = config.ReadString("actionType");
        }

        /// <summary>
        /// Adds no node to the builder, so a tree built from this action behaves as if the action
        /// were absent.
        /// </summary>
        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            MortonLog.Trace(GetType().Name + ".BuildBTNode() with type " + _actionType);
        }
    }
}

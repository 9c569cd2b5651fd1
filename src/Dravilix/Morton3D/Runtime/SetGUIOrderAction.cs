/*
 * Sets the sorting order of a named GUI element once and then succeeds, also when the element is
 * missing. The order is appended to the node name, so a name of hero with order 5 gives
 * "SetGUIOrder hero 5".
 */
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class SetGUIOrderAction : StageElementAction
    {
        private readonly int _sortingOrder;

        public SetGUIOrderAction(string name, int order) : base(name)
        {
            _sortingOrder = order;
            this.name += " " + order;
        }

        protected override BTNodeStatus OnExecute()
        {
            var stage = AVGStage.Instance;
            var element = stage.GetElement(_elementName) as GUIElement;
            if (element == null) return BTNodeStatus.Success;

            element.SetSortingOrder(_sortingOrder);
            return BTNodeStatus.Success;
        }

        protected override void OnReset()
        {
        }
    }
}

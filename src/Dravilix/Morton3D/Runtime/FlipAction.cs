/*
 * Behavior-tree action that sets an element's Flip flag at once and succeeds, or succeeds quietly
 * if the named element is missing or not a GUIElement.
 */
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class FlipAction : StageElementAction
    {
        private readonly bool _flip;

        public FlipAction(string name, bool flip) : base(name)
        {
            _duration = -1;
            _flip = flip;
        }

        protected override BTNodeStatus OnExecute()
        {
            var stage = AVGStage.Instance;
            var element = stage.GetElement(_elementName) as GUIElement;
            if (element == null)
            {
                return BTNodeStatus.Succeeded;
            }

            element.Flip = _flip;
            return BTNodeStatus.Succeeded;
        }

        /// <summary>
        /// Resetting does not undo the flip.
        /// </summary>
        protected override void OnReset()
        {
        }
    }
}

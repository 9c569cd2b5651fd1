/*
 * Behavior-tree action that frees the transition element's captured screen texture, if that
 * element exists, and succeeds in the same tick either way.
 */
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class DestroyFadeOutTextureAction : StageElementAction
    {
        public DestroyFadeOutTextureAction() : base("DestroyFadeOutTexture")
        {
        }

        protected override BTNodeStatus OnExecute()
        {
            var stage = AVGStage.Instance;
            if (stage.GetElement(TransitionElement.Name) is TransitionElement element)
            {
                element.DestroyTexture();
            }

            return BTNodeStatus.Succeeded;
        }
    }
}

/*
 * Scene fade-out that runs the normal fade-out, with no capture context, only when the scene
 * enters by Jump and otherwise succeeds at once.
 */
using Dravilix.Morton3D.Player.Config;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class FadeOutSceneAction : FadeOutAction
    {
        private Scene _scene;

        public FadeOutSceneAction(Scene scene, float duration = 0.5f) :
            base(null, duration)
        {
            _scene = scene;
        }

        protected override BTNodeStatus OnExecute()
        {
            if (_scene.enterType == Scene.EnterType.Jump)
            {
                return base.OnExecute();
            }

            return BTNodeStatus.Succeeded;
        }
    }
}

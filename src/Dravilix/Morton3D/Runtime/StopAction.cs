/*
 * Stops the named element if it is playable and succeeds at once; unlike PlayAction's reset, it
 * stops whatever playback is current.
 */
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class StopAction : StageElementAction
    {
        public StopAction(string name) : base(name)
        {
            this.name = "Stop " + name;
        }

        protected override BTNodeStatus OnExecute()
        {
            AVGStage stage = AVGStage.Instance;
            if (stage.GetElement(_elementName) is IPlayable player)
            {
                player.Stop();
            }

            return BTNodeStatus.Succeeded;
        }
    }
}

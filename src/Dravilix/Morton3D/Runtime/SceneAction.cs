/*
 * Switches the stage to a new scene. It removes the element named VideoPlayer if one exists,
 * removes H5 elements, clears GUI layer 0, and then adds the named element if it exists. The node
 * always succeeds, so an empty or unknown name simply leaves a cleared stage.
 */
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class SceneAction : StageElementAction
    {
        public SceneAction(string name) : base(name)
        {
            this.name = "Scene " + name;
        }

        protected override BTNodeStatus OnExecute()
        {
            var stage = AVGStage.Instance;
            var videoPlayerElement = stage.GetElement("VideoPlayer");
            if (videoPlayerElement != null)
            {
                (videoPlayerElement as GUIElement).RemoveFromStage();
            }
            stage.RemoveH5Elements();
            stage.ClearGUILayer(0);
            if (string.IsNullOrEmpty(_elementName)) return BTNodeStatus.Success;

            var elm = stage.GetElement(_elementName) as Displayable;
            if (elm == null) return BTNodeStatus.Success;

            elm.AddToStage();
            return BTNodeStatus.Success;
        }
    }
}

/*
 * Adds a named element to the stage, either fully opaque at once or faded in from alpha 0 to 1
 * over a duration. During a fade the node returns Running until the tween's completion callback
 * sets Success. The tweener is stored so that a reset can kill it.
 */
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class ShowAction : StageElementAction
    {
        public ShowAction(string name, float duration = -1) : base(name)
        {
            _duration = duration;
        }

        protected override BTNodeStatus OnExecute()
        {
            var stage = AVGStage.Instance;
            var element = stage.GetElement(_elementName) as Displayable;
            if (element == null) return BTNodeStatus.Success;

            if (_duration > 0)
            {
                if (_tmpstatus == 0)
                {
                    _tmpstatus = BTNodeStatus.Running;
                    element.SetAlpha(0);
                    element.AddToStage();
                    _tweener = FairyGUI.GTween.To(element.Alpha, 1, _duration).OnUpdate(
                            tweener => { element.SetAlpha(tweener.value.x); }
                        )
                        .OnComplete(
                            () =>
                            {
                                _tmpstatus = BTNodeStatus.Success;
                            }
                        );
                }

                return _tmpstatus;
            }
            // An element left partly transparent, for example by an earlier fade, is restored to
            // full alpha before an instant show.
            if(element.Alpha < 1f)
                element.SetAlpha(1);
            
            element.AddToStage();
            return BTNodeStatus.Success;
        }

        protected override void OnReset()
        {
            _tweener?.Kill();
            _tweener = null;
        }
    }
}

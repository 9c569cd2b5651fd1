/*
 * Rotates a GUI element to a fixed angle. With a duration of zero or less, the default, this
 * happens at once; otherwise a linear tween keeps the action Running until its completion callback
 * sets Succeeded.
 */
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class RotateAction : StageElementAction
    {
        private readonly float _rotation;

        public RotateAction(string name, float rotation, float duration = -1) : base(name)
        {
            _duration = duration;
            _rotation = rotation;
        }

        protected override BTNodeStatus OnExecute()
        {
            var stage = AVGStage.Instance;
            var element = stage.GetElement(_elementName) as GUIElement;
            if (element == null)
            {
                return BTNodeStatus.Succeeded;
            }

            if (_duration > 0)
            {
                // The tween starts only on the first tick; later ticks just return the status.
                if (_tmpstatus == BTNodeStatus.Ready)
                {
                    _tmpstatus = BTNodeStatus.Running;
                    _tweener = element.go.TweenRotate(_rotation, _duration).SetEase(FairyGUI.EaseType.Linear).OnComplete(() =>
                    {
                        _tmpstatus = BTNodeStatus.Succeeded;
                    });
                }

                return _tmpstatus;
            }

            element.Rotation = _rotation;
            return BTNodeStatus.Succeeded;
        }

        protected override void OnReset()
        {
            // Killing the tween stops a rotation that is still running when the tree resets.
            _tweener?.Kill();
            _tweener = null;
        }
    }
}

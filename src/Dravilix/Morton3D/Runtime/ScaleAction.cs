/*
 * Sets a GUI element's uniform scale. With a duration of zero or less, the default, this happens
 * at once; otherwise a linear tween on both axes keeps the action Running until the tween's
 * callback sets Succeeded.
 */
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class ScaleAction : StageElementAction
    {
        private readonly float _scale;

        public ScaleAction(string name, float scale, float duration = -1) : base(name)
        {
            _duration = duration;
            _scale = scale;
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
                if (_tmpstatus == BTNodeStatus.Ready)
                {
                    _tmpstatus = BTNodeStatus.Running;
                    // Example: a scale of 2 tweens the element to (2, 2) over the given duration.
                    _tweener = element.go.TweenScale(new UnityEngine.Vector2(_scale, _scale), _duration).SetEase(FairyGUI.EaseType.Linear).OnComplete(() =>
                    {
                        _tmpstatus = BTNodeStatus.Succeeded;
                    });
                }

                return _tmpstatus;
            }

            element.SetScale(_scale);
            return BTNodeStatus.Succeeded;
        }

        protected override void OnReset()
        {
            // Killing the tween keeps a reset tree from scaling the element any further.
            _tweener?.Kill();
            _tweener = null;
        }
    }
}

/*
 * Removes a named stage element from the stage in one of three ways: at once, after fading its
 * alpha to zero over a duration, or after waiting a number of frames. With a positive duration the
 * node stays Running until the FairyGUI tween's completion callback removes the element and sets
 * the shared status to Success. Otherwise it reports Success immediately, even when the removal is
 * deferred to the async frame wait. A missing element also counts as success.
 */
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class HideAction : StageElementAction
    {
        private readonly int _delayFrames;

        public HideAction(string name, float duration = -1, int delayFrames = 0) : base(name)
        {
            _duration = duration;
            _delayFrames = delayFrames;
        }

        protected override BTNodeStatus OnExecute()
        {
            var stage = AVGStage.Instance;
            var element = stage.GetElement(_elementName) as Displayable;
            if (element == null) return BTNodeStatus.Success;

            if (_duration > 0)
            {
                // The base class resets _tmpstatus to 0 on enter, so the fade starts only on the
                // first tick of each run.
                if (_tmpstatus == 0)
                {
                    _tmpstatus = BTNodeStatus.Running;
                    FairyGUI.GTween.To(element.Alpha, 0, _duration).OnUpdate(
                            tweener => { element.SetAlpha(tweener.value.x); }
                        )
                        .OnComplete(
                            () =>
                            {
                                element.RemoveFromStage();
                                _tmpstatus = BTNodeStatus.Success;
                            }
                        );
                }

                return _tmpstatus;
            }

            if (_delayFrames > 0)
            {
                DelayExecute(element, _delayFrames);
            }
            else
            {
                element.RemoveFromStage();
            }

            return BTNodeStatus.Success;
        }

        private async void DelayExecute(Displayable element, int frames)
        {
            // Only video elements get the frame delay, and any other element is removed straight
            // away. The delayed removal is dropped if isInDelayHide has been cleared in the
            // meantime, which the video element does whenever it is added to or removed from the
            // stage.
            NewVideoPlayerElement video = element as NewVideoPlayerElement;
            if (video != null)
            {
                video.isInDelayHide = true;
                while (frames > 0)
                {
                    await new WaitForEndOfFrame().AsTask();
                    frames--;
                }

                MortonLog.Debug($"[Test]video is null:{video == null},is in delay:{video != null && video.isInDelayHide}");
                if (video != null && video.isInDelayHide)
                {
                    element.RemoveFromStage();
                }
            }
            else
            {
                element.RemoveFromStage();
            }

        }
    }
}

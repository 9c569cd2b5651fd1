/*
 * Runs the transition element's fade-in as a behavior-tree action and can hold it paused until
 * some content is ready. The first tick adds the element, starts the fade and pauses it when a
 * wait target exists. Later ticks poll that target's readiness, adding frame time, and unpause
 * once it is ready or the wait limit passes. The fade's completion callback removes the element
 * and sets the status to Succeeded, which later ticks return.
 */
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Runtime
{
    public class FadeInAction : StageElementAction
    {
        protected float _delay;   
        protected IActionObject _waitTarget;
        /// <summary>
        /// Kept so OnReset can restore the target that a subclass may replace for a single run.
        /// </summary>
        private IActionObject _initialWaitTarget;
        protected float _waitTime;
        /// <summary>
        /// Seconds to wait before unpausing anyway; it stays 0 unless a subclass sets it, and with
        /// 0 the first check unpauses at once.
        /// </summary>
        protected float _configWaitTime;

        public FadeInAction(IActionObject target = null, float duration = 0.5f, float delay = 0.1f) : base(
            TransitionElement.Name)
        {
            _duration = duration;
            _delay = delay;
            _waitTarget = target;
            _initialWaitTarget = target;
        }

        protected override BTNodeStatus OnExecute()
        {
            var stage = AVGStage.Instance;
            if (stage.GetElement(_elementName, false) is TransitionElement element)
            {
                if (_tmpstatus == BTNodeStatus.Ready)
                {
                    _tmpstatus = BTNodeStatus.Running;
                    // AddToStage resets the delay, elapsed time and pause flag, so it must come
                    // before FadeIn and SetPaused or it would wipe their settings.
                    element.AddToStage();

                    element.FadeIn(_duration, () =>
                    {
                        element.RemoveFromStage();
                        _tmpstatus = BTNodeStatus.Succeeded;
                    }, _delay);

                    // While paused the element's update returns early, so the fade and its delay
                    // stay frozen at the start.
                    element.SetPaused(_waitTarget != null);
                }
                else if (element.IsPaused)
                {
                    if (_waitTarget != null)
                    {
                        bool needWait = false;
                        if (_waitTarget is SoVideo)
                        {
                            var player = stage.GetElement("VideoPlayer", true) as NewVideoPlayerElement;
                            if (player != null && player.VideoPlayer != null && !player.VideoPlayer.IsPrepared)
                            {
                                needWait = true;
                            }
                        }
                        else if (_waitTarget is SoH5 h5)
                        {
                            var player = stage.GetElement(h5.uniqueName, true) as H5Element;
                            if (player != null)
                            {
                                if (!player.IsPageLoaded || player.IsWaitCapture)
                                {
                                    needWait = true;
                                }
                            }
                        }
                        else if (_waitTarget is Examination exam)
                        {
                            // Only the first question decides; an empty question list means no
                            // wait.
                            var question = exam.questions.Length > 0 ? exam.questions[0] : null;
                            if (question?.template is CreationMortonQuestionTemplate template)
                            {
                                if (!template.isCompleted)
                                {
                                    needWait = true;
                                }
                            }
                        }
                        if (needWait)
                        {
                            // Example: with a 10 second limit at 60 frames per second, about 600
                            // ticks pass before the fade resumes without the content.
                            _waitTime += Time.deltaTime;
                            if( _waitTime < _configWaitTime)
                            {
                                return BTNodeStatus.Running;
                            }
                        }
                    }

                    // Reached when nothing needs waiting or the limit has passed; the element's
                    // update then advances the fade.
                    element.SetPaused(false);
                }

                // Stays Running until the fade callback sets Succeeded.
                return _tmpstatus;
            }

            // With no transition element there is nothing to animate, so the action does not block
            // the tree.
            return BTNodeStatus.Succeeded;
        }

        /// <summary>
        /// Clears the wait state so the next run measures its timeout from zero. The wait target
        /// goes back to the one given to the constructor.
        /// </summary>
        protected override void OnReset()
        {
            _waitTime = 0;
            _waitTarget = _initialWaitTarget;
            base.OnReset();
        }
    }
}

/*
 * Scene-entry fade-in that chooses its settings on the first tick and then hands over to
 * FadeInAction. A Jump entry gets zero duration, so TransitionElement.FadeIn completes
 * synchronously, and the current learning object may become the wait target.
 */
using Dravilix.Morton3D.Player.Config;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using Dravilix.Morton3D.Player;
using Scripts.Hotfix;

namespace Dravilix.Morton3D.Runtime
{
    public class FadeInSceneAction : FadeInAction
    {
        private Scene _scene;
        private IPlayer _player;
        private float _configDuration;
        public FadeInSceneAction(IPlayer player, Scene scene, float duration = 0.5f,
            float delay = 0.1f) : base(null, duration, delay)
        {
            _scene = scene;
            _configDuration = duration;
            _player = player;
        }

        protected override BTNodeStatus OnExecute()
        {
            if (_tmpstatus == BTNodeStatus.Ready)
            {
                _duration = _scene.enterType == Scene.EnterType.Jump ? 0 : _configDuration;
                var action = _player.GetLearningProxy().ActionObject;
                if (action is SoVideo || action is SoH5)
                {
                    _waitTarget = action;
                    // Wait limits: 5 seconds for a video and 10 for an H5 page; a full-screen
                    // creation question also gets 10 seconds.
                    _configWaitTime = action is SoVideo ? 5f : 10f;
                }
                else if (action is Examination exam)
                {
                    var question = exam.questions.Length > 0 ? exam.questions[0] : null;
                    // Any other object leaves the target as restored by OnReset, so the fade is
                    // not held.
                    if (question?.template is CreationMortonQuestionTemplate && question.fullScreen)
                    {
                        _waitTarget = action;
                        _configWaitTime = 10f;
                    }
                }
            }
           
            return base.OnExecute();
        }
    }
}

/*
 * Holds the config, completion callback and right flag shared by every feedback kind, and calls
 * the kind's Init from the constructor, so creating a feedback starts it.
 */
using System;

namespace Dravilix.Morton3D.Player
{
    public abstract class FeedbackBase
    {
        protected Config.QuestionFeedback _feedbackConfig;
        protected Action<bool> _completeCallback;
        protected bool _rightFlag;

        public FeedbackBase(Config.QuestionFeedback feedbackConfig, Action<bool> completeCallback, bool rightFlag)
        {
            _feedbackConfig = feedbackConfig;
            _completeCallback = completeCallback;
            _rightFlag = rightFlag;
            Init();
        }

        protected abstract void Init();
    }
}

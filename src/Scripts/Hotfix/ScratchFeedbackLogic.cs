/*
 * Handles question feedback by showing the configured right or wrong feedback as an image-and-text
 * popup through a notification. The base class receives an empty callback, and the caller's
 * callback is kept in a field.
 */
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class ScratchFeedbackLogic : QuestionFeedbackLogic
    {
        private Action<QuestionFeedback> _completeFeedbackCallback;
        public ScratchFeedbackLogic(IQuestionElement questionElement, Dravilix.Morton3D.Player.Config.Question questionConfig, Action<QuestionFeedback> completeCallback) :
            base(questionElement, questionConfig, result => { })
        {
            _completeFeedbackCallback = completeCallback;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Stores rightFlag for InitCommon, and sends the popup only when the base check finds
        /// valid feedback for that outcome.
        /// </summary>
        public override bool Init(bool rightFlag, Dictionary<string, object> varsDic)
        {
            _rightFlag = rightFlag;

            if (rightFlag ? IsValidRightFeedback() : IsValidWrongFeedback())
            {
                InitCommon();
            }
            
            return false;
        }

        private void InitCommon()
        {
            Dravilix.Morton3D.Player.Config.Question question = _questionConfig;
            // The feedback is chosen by the _rightFlag value set in Init, so Init must run first.
            QuestionFeedback bean = _rightFlag ? question.rightQuestionFeedback : question.wrongQuestionFeedback;

            VeryFacade.Instance.SendNotificationImmediately("CMD_IMG_TXT_MIXED_POPUP", bean.BuildQuestionFeedback());
        }
    }
}

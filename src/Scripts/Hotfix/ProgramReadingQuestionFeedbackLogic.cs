/*
 * Handles the wrong-answer feedback for a program-reading question. InitWrong first asks
 * CheckFeedback for a feedback that matches the submitted variables. If there is one, it becomes a
 * prompt that is added to the prompt data, followed by the completion callback; a TIME_RANGE match
 * is instead broadcast as a notification. If there is no match, the question's
 * wrongQuestionFeedback config picks a picture, video or audio presenter, and the presenter
 * receives the callback. Any other type, or any exception, calls the callback directly.
 */
using System;
using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Config.Question;
using Dravilix.Morton3D.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class ProgramReadingQuestionFeedbackLogic : QuestionFeedbackLogic
    {
        public const string TAG = "[ProgramReadingQuestionFeedbackLogic]";
        
        public ProgramReadingQuestionFeedbackLogic(IQuestionElement questionElement, Question questionConfig, Action<bool> completeCallback) : base(questionElement, questionConfig, completeCallback) { }

        protected override void InitWrong(Dictionary<string, object> varsDic)
        {
            var questionConfig = _questionConfig;
            var feedback = CheckFeedback(varsDic);
            if (feedback != null)
            {
                if (feedback.answerType != QuestionFeedback.AnswerType.TIME_RANGE)
                {
                    Prompt prompt = Prompt.FromQuestionFeedback(_questionConfig.questionId, feedback);
                    mAppProxy.PromptDatas.AddPrompt(prompt, true);
                    // The callback runs right after the prompt is stored, so the caller moves on
                    // at once.
                    _completeCallback(_rightFlag);
                }
                else
                {
                    // This branch does not call the callback here; it only hands the feedback to
                    // whoever listens for the notification.
                    VeryFacade.Instance.SendNotification("EVT_FEEDBACK_BLANK_TIP", feedback);
                }

                return;
            }

            try
            {
                
                var feedbackConfig = questionConfig.wrongQuestionFeedback;
                if (feedbackConfig == null)
                {
                    // Throwing sends control to the catch block, so a missing config still ends
                    // with the callback being called.
                    throw new Exception("feedbackConfig is null");
                }
                switch (feedbackConfig.answerType)
                {
                    case QuestionFeedback.AnswerType.PICTURE_CONTENT:
                    {
                        // The presenter is not kept, and it receives the callback and flag instead
                        // of this method calling them.
                        new PictureContentFeedback(feedbackConfig, _completeCallback, _rightFlag);
                        break;
                    }
                    case QuestionFeedback.AnswerType.VIDEO:
                    {
                        new VideoFeedback(feedbackConfig, _completeCallback, _rightFlag);
                        break;
                    }
                    case QuestionFeedback.AnswerType.AUDIO:
                    {
                        new AudioFeedback(feedbackConfig, _completeCallback, _rightFlag);
                        break;
                    }
                    default:
                    {
                        _completeCallback(_rightFlag);
                        break;
                    }
                }
                // Runs after every switch case, including the default one that has already called
                // the callback.
                FeedbackTrack.TrackShow(-2L);
            }
            catch (Exception e)
            {
                // Calling the callback here keeps the caller from waiting forever when the config
                // is missing or a presenter fails.
                _completeCallback(_rightFlag);
                MortonLog.Info("question feedback error{0}", e.ToString());
            }
        }
    }
}

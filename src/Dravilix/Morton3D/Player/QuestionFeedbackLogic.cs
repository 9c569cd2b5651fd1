/*
 * Chooses which feedback a question shows, both after an answer and while the student works. The
 * constructor makes a trigger for each configured feedback that has a condition script. Update
 * evaluates these triggers once a second and turns the first one that fires into a prompt, or into
 * a blank-tip notification for time-range feedback. Init runs after an answer. A right answer
 * shows the right feedback. A wrong answer shows the first conditional feedback whose expression
 * holds, or else the wrong feedback. When nothing is shown, the completion callback runs at once
 * with the right flag. Otherwise the feedback object calls it when it ends.
 */
using System;
using System.Collections.Generic;
using org.matheval;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Utilities.Async;
using Scripts.Hotfix;
using Dravilix.Morton3D.Runtime;
using UnityEngine;
using FairyGUI;

namespace Dravilix.Morton3D.Player
{
    public class QuestionFeedbackLogic
    {
        protected AppProxy mAppProxy;
        /// <summary>
        /// Seconds gathered since the last trigger check in Update.
        /// </summary>
        protected float mElapsedTime = 0f;

        protected Action<bool> _completeCallback;
        protected Config.Question _questionConfig;
        protected IQuestionElement _questionElement;
        protected bool _rightFlag;

        /// <summary>
        /// Only feedbacks with a condition script get a trigger, but InitWrong still evaluates
        /// every entry in questionFeedbacks.
        /// </summary>
        protected List<QuestionFeedbackTrigger> mFeedbackTrigger = new List<QuestionFeedbackTrigger>();
        public QuestionFeedbackLogic(IQuestionElement questionElement, Config.Question questionConfig, Action<bool> completeCallback)
        {
            mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            _questionElement = questionElement;
            _questionConfig = questionConfig;
            _completeCallback = completeCallback;
			
            if (_questionConfig != null && _questionConfig.questionFeedbacks != null)
            {
                foreach (Config.QuestionFeedback f in _questionConfig.questionFeedbacks)
                {
                    // 空的代码内容，属于条件1为空的情况，这些就是保存出来的反馈数据
                    if (string.IsNullOrEmpty(f.conditionCodeScript))
                        continue;

                    QuestionFeedbackTrigger trigger = new QuestionFeedbackTrigger(f);
                    mFeedbackTrigger.Add(trigger);
                }
            }
        }

        /// <summary>
        /// Matches the id against all configured feedbacks, including those without a condition
        /// script.
        /// </summary>
        public bool Contains(long id)
        {
            if (_questionConfig.questionFeedbacks != null)
            {
                foreach (Config.QuestionFeedback f in _questionConfig.questionFeedbacks)
                {
                    if(f.id == id)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected bool IsValidRightFeedback()
        {
		    if (_questionConfig.rightQuestionFeedback == null)
                return false;
            return _questionConfig.rightQuestionFeedback.IsValidFeedback();
        }

        protected bool IsValidWrongFeedback()
        {
		    if (_questionConfig.wrongQuestionFeedback == null)
                return false;
            return _questionConfig.wrongQuestionFeedback.IsValidFeedback();
        }

        /// <summary>
        /// Returns true when InitRight or InitWrong takes over, and those call the completion
        /// callback themselves, either directly or through a feedback object. When it returns
        /// false, the callback has already run here.
        /// </summary>
        public virtual bool Init(bool rightFlag, Dictionary<string, object> varsDic)
        {
            _rightFlag = rightFlag;
            if (rightFlag)
            {
                if (IsValidRightFeedback())
                {
                    InitRight();
                    return true;
                }
                else
                {
                    _completeCallback.Invoke(_rightFlag);
                }
            }
            else
            {
                // A wrong answer goes to InitWrong when conditional feedbacks exist, even if there
                // is no wrong feedback. With no match there, the missing config goes down its
                // exception path, which still completes.
                if (IsValidWrongFeedback() || (_questionConfig.questionFeedbacks != null && _questionConfig.questionFeedbacks.Length > 0))
                {
                    InitWrong(varsDic);
                    return true;
                }
                else
                {
                    _completeCallback.Invoke(_rightFlag);
                }
            }
            return false;
        }

        protected virtual void InitRight()
        {
            var questionConfig = _questionConfig;
            var feedbackConfig = questionConfig.rightQuestionFeedback;

            switch (feedbackConfig.answerType)
            {
                case Config.QuestionFeedback.AnswerType.PICTURE_CONTENT:
                    // Creating a feedback object starts it, because FeedbackBase calls Init from
                    // its constructor, so the local is never used again.
                    var content = new PictureContentFeedback(feedbackConfig, _completeCallback, _rightFlag);
                    break;
                case Config.QuestionFeedback.AnswerType.VIDEO:
                    var videoContent = new VideoFeedback(feedbackConfig, _completeCallback, _rightFlag);
                    break;
                case Config.QuestionFeedback.AnswerType.AUDIO:
                    var audioContent = new AudioFeedback(feedbackConfig, _completeCallback, _rightFlag);
                    break;
                default:
                    _completeCallback.Invoke(_rightFlag);
                    break;
            }

            // The right feedback is tracked with index -1. InitWrong uses the 1-based position of
            // the matched entry, or -2.
            FeedbackTrack.TrackShow(-1);
        }

        protected virtual void InitWrong(Dictionary<string, object> varsDic)
        {
            var questionConfig = _questionConfig;
            var feedbackConfig = questionConfig.wrongQuestionFeedback;
            // Stays -2 when no conditional feedback matches and the plain wrong feedback is shown.
            int index = -2;

            //如果存在多条反馈,那么需要遍历来找
            if (questionConfig.questionFeedbacks != null && questionConfig.questionFeedbacks.Length > 0)
            {
                //需要绑定的变量和表达式字符串里需要的变量进行比较
                float currentTime = Time.realtimeSinceStartup;
                // The position is 1-based, so a match on the third entry gives index 3.
                int count = 0;
                foreach (Config.QuestionFeedback cfg in questionConfig.questionFeedbacks)
                {
                    count++;
                    // Each entry gets a new expression, separate from the stored triggers, so
                    // nothing Update bound carries over.
                    Expression expression = new Expression(cfg.conditionCodeScript);
                    foreach (string x in cfg.listenVars)
                    {
                        if (x.Contains("WrongNumber"))
                        {
                            // A listened name containing WrongNumber binds the wrong count under a
                            // name built from questionId, not under the listened name itself.
                            expression.Bind(string.Format("var_out_{0}_WrongNumber", questionConfig.questionId), _questionElement.WrongTimes);
                        }
                        else if (x.Contains("StayTime"))
                        {
                            expression.Bind(string.Format("var_out_{0}_StayTime", questionConfig.questionId), currentTime - _questionElement.EnterTime);
                        }
                        else if(x.Contains("Option"))
                        {
                            // Option variables default to false. varsDic is bound after them, so a
                            // value there under the same name overrides the default.
                            expression.Bind(x, false);
                        }
                        if(varsDic != null && varsDic.ContainsKey(x))
                        {
                            expression.Bind(x, varsDic[x]);
                        }
                    }
                    try{
                        // A failed or non-boolean evaluation is logged, and the loop moves on to
                        // the next entry.
                        bool match = (bool)expression.Eval();
                        if(match)
                        {
                            feedbackConfig = cfg;
                            index = count;
                            break;
                        }
                    }catch (Exception err){
                        Debug.LogError("Feedback InitWrong-"+err);
                    }
                }
            }
            try{
                // With no wrong feedback and no match, the config is null here, and the catch
                // below still calls the completion callback.
                if(feedbackConfig == null)
                {
                    throw new Exception("feedbackConfig is null");
                }
                switch (feedbackConfig.answerType)
                {
                    case Config.QuestionFeedback.AnswerType.PICTURE_CONTENT:
                        var content = new PictureContentFeedback(feedbackConfig, _completeCallback, _rightFlag);
                        break;
                    case Config.QuestionFeedback.AnswerType.VIDEO:
                        var videoContent = new VideoFeedback(feedbackConfig, _completeCallback, _rightFlag);
                        break;
                    case Config.QuestionFeedback.AnswerType.AUDIO:
                        var audioContent = new AudioFeedback(feedbackConfig, _completeCallback, _rightFlag);
                        break;
                    // Time-range feedback only sends the blank-tip notification and then completes
                    // at once.
                    case Config.QuestionFeedback.AnswerType.TIME_RANGE:
                        VeryFacade.Instance.SendNotification("EVT_FEEDBACK_BLANK_TIP", feedbackConfig);
                        _completeCallback.Invoke(_rightFlag);
                        break;
                    default:
                        _completeCallback.Invoke(_rightFlag);
                        break;
                }

                FeedbackTrack.TrackShow(index);
            }catch(Exception err){
                // Any failure while building the feedback still completes the question, so the
                // caller is not left waiting.
                _completeCallback.Invoke(_rightFlag);
                MortonLog.Info("question feedback error{0}", err.ToString());
            }
        }

        /// <summary>
        /// Goes through triggers in config order and returns the first that fires. Triggers whose
        /// flag is already set are skipped whatever their type, so each trigger fires through here
        /// at most once.
        /// </summary>
        protected virtual Config.QuestionFeedback CheckFeedback(Dictionary<string, object> varsDict)
        {
            foreach (QuestionFeedbackTrigger trigger in mFeedbackTrigger)
            {
                if (trigger.triggered)
                    continue;

                if (trigger.Trigger(_questionElement, varsDict))
                {
                    return trigger.feedback;
                }
            }
            return null;
        }

        public virtual void Update()
        {
            // For example, with 0.3 s frames the check runs on the fourth frame, at 1.2 s, and the
            // counter restarts at 0, dropping the extra 0.2 s.
            mElapsedTime += Time.deltaTime;
            // 1s检测一次是否存在提示信息
            if (mElapsedTime >= 1)
            {
                mElapsedTime = 0;
                // No outside variables are passed, so between checks only stay time, wrong count
                // and keyboard state change.
                var _questionFeedback = CheckFeedback(null);
                if (_questionFeedback != null)
                {
                    // Non-time-range feedback becomes a prompt, and time-range feedback is sent as
                    // a blank-tip notification instead.
                    if(_questionFeedback.answerType != Config.QuestionFeedback.AnswerType.TIME_RANGE){
                        var _prompt = Prompt.FromQuestionFeedback(_questionConfig.questionId, _questionFeedback);
                        mAppProxy.PromptDatas.AddPrompt(_prompt, true);
                    } else {
                        VeryFacade.Instance.SendNotification("EVT_FEEDBACK_BLANK_TIP", _questionFeedback);
                    }
                }
            }
        }
    }
}

/*
 * Question feedback logic for the new C++ course. It builds its feedback triggers from the
 * question config and lets the base update run only once the mission is marked ready and the
 * screen is not locked. All triggers share one CPPNewCommonInfo, which supplies the error counters
 * they bind.
 */
using System;
using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Config.Question;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class CppNewQuestionFeedbackLogic : QuestionFeedbackLogic
    {
        private CourseProxy _courseProxy;
        private CPPNewCommonInfo _cppNewCommonInfo;
        public CppNewQuestionFeedbackLogic(CPPNewCommonInfo cppNewCommonInfo, IQuestionElement questionElement, Question questionConfig, Action<bool> completeCallback) : base(questionElement, questionConfig, completeCallback)
        {
            _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            // The list is cleared so that only the triggers created below are evaluated.
            mFeedbackTrigger.Clear();
            _cppNewCommonInfo = cppNewCommonInfo;
            if (_questionConfig != null)
            {
                if(_questionConfig.questionFeedbacks != null)
                {
                    foreach (var feedback in _questionConfig.questionFeedbacks)
                    {
                        // A feedback without a condition script gets no trigger and can never
                        // fire.
                        if (string.IsNullOrEmpty(feedback.conditionCodeScript))
                        {
                            continue;
                        }
                        var trigger = new CppNewQuestionFeedbackTrigger(feedback,cppNewCommonInfo);
                        mFeedbackTrigger.Add(trigger);
                    }
                }
            }
        }

        protected override QuestionFeedback CheckFeedback(Dictionary<string, object> varsDict)
        {
            return  base.CheckFeedback(varsDict);
        }
        private bool missionIsReady = false;

        public void SetMissionReady(bool isReady)
        {
            missionIsReady = isReady;
        }

        public override void Update()
        {
            // SetMissionReady must be called with true before any feedback is checked; until then
            // Update does nothing.
            if(!missionIsReady) return;
            // A missing course proxy or missing lock data blocks the base update, just as a locked
            // screen does.
            if (_courseProxy != null && _courseProxy.lockScreenData != null && !_courseProxy.lockScreenData.LockScreen)
            {
                base.Update();
            }
        }
    }
}

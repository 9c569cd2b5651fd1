/*
 * Feedback trigger that binds C++ course values into its condition expression and evaluates it.
 * Each listened variable is matched by substring to a source: stay time from element.EnterTime,
 * the stage, compile and judge error counts from CPPNewCommonInfo, or the element's own wrong
 * count.
 */
using System;
using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class CppNewQuestionFeedbackTrigger:QuestionFeedbackTrigger
    {
        private CPPNewCommonInfo _cppNewCommonInfo;
        public CppNewQuestionFeedbackTrigger(QuestionFeedback feedback ,CPPNewCommonInfo cppNewCommonInfo) : base(feedback)
        {
            _cppNewCommonInfo = cppNewCommonInfo;
        }
        
        public override bool Trigger(IQuestionElement element, Dictionary<string, object> varsDic = null)
        {
            // A trigger fires once. After it has evaluated true, later calls return false.
            if (triggered)
                return false;

            // Holds the value of the last matched variable and is used only in the log line.
            float currentValue = 0;
            if (feedback != null && feedback.listenVars != null)
            {
                // Names that match none of the cases are not bound by this loop.
                foreach (var varName in feedback.listenVars)
                {
                    // Stay time is the seconds since the element was entered. With
                    // realtimeSinceStartup at 125.5 and EnterTime at 100, the bound value is 25.5.
                    if (varName.Contains("_AllStayTime"))
                    {
                        float currentTime = Time.realtimeSinceStartup;
                        expression.Bind(varName, currentTime - element.EnterTime);
                        currentValue = currentTime - element.EnterTime;
                    }
                    else if (varName.Contains("_StageJsWrongNumber"))
                    {
                        expression.Bind(varName, _cppNewCommonInfo.StageJsWrongNumber);
                        currentValue = _cppNewCommonInfo.StageJsWrongNumber;
                    }
                    else  if (varName.Contains("_CompileWrongNumber"))
                    {
                        expression.Bind(varName, _cppNewCommonInfo.CompileWrongNumber);
                        currentValue = _cppNewCommonInfo.CompileWrongNumber;
                    }
                    else  if (varName.Contains("_JudgeWrongNumber"))
                    {
                        expression.Bind(varName, _cppNewCommonInfo.JudgeWrongNumber);
                        currentValue = _cppNewCommonInfo.JudgeWrongNumber;
                    }
                    else if (varName.Contains("_StayTime"))
                    {
                        float currentTime = Time.realtimeSinceStartup;
                        expression.Bind(varName, currentTime - element.EnterTime);
                        currentValue = currentTime - element.EnterTime;
                    }
                    else if (varName.Contains("WrongNumber"))
                    {
                        expression.Bind(varName, element.WrongTimes);
                        currentValue = element.WrongTimes;
                    }
                    
                }
            }
            try
            {
                // The expression result is cast to bool. A non-bool result or an evaluation error
                // ends in the catch, which logs it and leaves the trigger unfired, so a later call
                // evaluates it again.
                this.triggered = (bool) expression.Eval();
                if (this.triggered)
                {
                    IL2Log.LogOnline(TAG + string.Format("Trigger id={0}, condition={1} 当前={2} true!", feedback.id, feedback.conditionCodeScript, currentValue));
                }
            }
            catch (Exception e)
            {
               
                IL2Log.LogOnlineTag(TAG + string.Format("Evalue condition error={0}", e));
                this.triggered = false;
            }
            return this.triggered;
        }

    }
}   

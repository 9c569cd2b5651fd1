/*
 * Runs condition-based feedback for find-error questions. Each configured feedback with a
 * condition script becomes a trigger holding a matheval Expression. That expression is bound to
 * listened variables: stay time, wrong counts, and option or blank states. About once per second,
 * Update asks CheckFeedback for the first trigger whose condition now evaluates true. A trigger
 * that fires is marked and recorded in FeedbackHistoryManager under "questionId_index", so it
 * stays suppressed for that user in later sessions. For audio feedback, current audio is
 * interrupted and new audio is created after 100 ms. The start callback then receives the
 * highlight flag.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Config.Question;
using org.matheval;
using UnityEngine;

namespace Scripts.Hotfix
{
    internal class FindErrorQuestionFeedbackLogic : QuestionFeedbackLogic
    {
        public const string TAG = "[FindErrorQuestionFeedbackLogic]";

        private class FindErrorQuestionFeedbackTrigger : QuestionFeedbackTrigger
        {
            /// <summary>
            /// The history key is passed in by the owning logic. GetStorageId returns it and
            /// ignores its argument.
            /// </summary>
            public string questionFeedbackId;
            
            private string GetStorageId(QuestionFeedback fb)
            {
                return questionFeedbackId;
            }

            public FindErrorQuestionFeedbackTrigger(QuestionFeedback feedback, string feedbackID) : base(feedback)
            {
                this.feedback = feedback;
                questionFeedbackId = feedbackID;
                // A feedback already recorded in history starts out triggered, so Trigger returns
                // false for it.
                if (FeedbackHistoryManager.IsTriggered(questionFeedbackId))
                {
                    triggered = true;
                }
                else
                {
                    triggered = false;
                }
                
                // 转化反馈条件
                string originalConditionCodeScript = feedback.conditionCodeScript;
                // The rewrite runs only when the script mentions "_Option_" or "_Blank_". Other
                // scripts are evaluated exactly as written.
                if (originalConditionCodeScript.Contains("_Option_") || originalConditionCodeScript.Contains("_Blank_"))
                {
                    string transformedConditionCodeScript = TransformConditionExpression(originalConditionCodeScript);
                    UnityEngine.Debug.Log("[QuestionFeedbackTrigger]Transform "+originalConditionCodeScript+" to "+transformedConditionCodeScript);
                    originalConditionCodeScript = transformedConditionCodeScript;
                }
                expression = new Expression(originalConditionCodeScript);
                    
                // 绑定初始值
                if (feedback.listenVars != null)
                {
                    foreach (var varName in feedback.listenVars)
                    {
                        // Initial bindings give the expression a value for every listened name
                        // before the first Eval. Stay times start at 0f, and any name containing
                        // "WrongNumber" starts at 0.
                        if (varName.Contains("_StayTime"))
                        {
                            expression.Bind(varName, 0f);
                        }
                        else if (varName.Contains("WrongNumber"))
                        {
                            expression.Bind(varName, 0);    
                        }
                        
                        if (varName.Contains("FindWrongNumber"))
                        {
                            expression.Bind(varName, 0);
                        }
                        else if (varName.Contains("_Option_") || varName.Contains("_Blank_"))
                        {
                            // The "_init" flag starts false. A rewritten condition therefore stays
                            // false until Trigger receives a real value for that variable.
                            expression.Bind(varName + "_init", false);
                            expression.Bind(varName, false);
                        }
                    }
                }
            }

            public override bool Trigger(
                IQuestionElement element,
                Dictionary<string, object> varsDic = null
            )
            {
                // A fired trigger never fires again, whether it fired in this session or was
                // loaded from history.
                if (triggered)
                {
                    return false;
                }
                if (varsDic != null)
                {
                    foreach (var varName in feedback.listenVars)
                    {
                        if (varsDic.ContainsKey(varName))
                        {
                            // Marks the variable as reported, which enables the "_init == true"
                            // guard added by TransformConditionExpression.
                            expression.Bind(varName+"_init", true);
                            expression.Bind(varName, varsDic[varName]);
                        }
                    }
                }
                if (feedback.listenVars != null)
                {
                    
                    foreach (var varName in feedback.listenVars)
                    {
                        if (varName.Contains("_StayTime"))
                        {
                            // Stay time is the number of seconds since the element's EnterTime,
                            // recomputed on every call.
                            float currentTime = Time.realtimeSinceStartup;
                            expression.Bind(varName, currentTime - element.EnterTime);
                        }
                        else if (varName.Contains("FindWrongNumber"))
                        {
                            expression.Bind(varName, (element as IFindErrorQuestionElement).FindWrongNumber);
                        }
                        else if (varName.Contains("WrongNumber"))
                        {
                            expression.Bind(varName, element.WrongTimes);
                        }
                    }
                }
                
                
                try
                {
                    // A non-bool result throws InvalidCastException. The catch below handles it,
                    // so the trigger stays untriggered and is evaluated again on the next check.
                    bool isTrigger = (bool)expression.Eval();
                    if (isTrigger)
                    {
                        HotLog.Debug($"{TAG}Trigger id={feedback.id}, condition={feedback.conditionCodeScript} true!");
                        triggered = true;
                        string id = GetStorageId(feedback);
                        // The id is persisted immediately, so the feedback stays suppressed after
                        // a restart.
                        FeedbackHistoryManager.SaveTriggeredId(id);
                        return true;
                    }
                }
                catch (Exception e)
                {
                    HotLog.Debug($"{TAG}Evalue condition error={e}");
                    triggered = false;
                }
                return false;
            }

            /// <summary>
            /// Wraps each "var_out_N_X_isRight ==/!= true/false" comparison with its "_init" guard.
            /// For example, "var_out_1_Option_A_isRight == false" becomes
            /// "(var_out_1_Option_A_isRight_init == true &amp;&amp; var_out_1_Option_A_isRight ==
            /// false)". An empty or whitespace input is returned unchanged.
            /// </summary>
            public static string TransformConditionExpression(string expression)
            {
                if (string.IsNullOrWhiteSpace(expression))
                    return expression;

                // 正则说明：
                // ( var_out_ + 数字 + _ + 任意字符(图片ID) + _isRight ) → 分组1（原表达式），图片ID → 分组2
                // ==/!= → 分组3（运算符）
                // true/false → 分组4（值）
                string pattern = @"(var_out_\d+_(\w+)_isRight)\s*(==|!=)\s*(true|false)";

                // 转化逻辑：(var_out_数字_图片ID_isRight_init == true && 原表达式 运算符 值)
                string transformed = Regex.Replace(expression, pattern, match =>
                {
                    string fullExpr = match.Groups[1].Value;
                    // Group 2 is greedy \w+ that backtracks to the last "_isRight". It therefore
                    // keeps inner underscores, such as "Option_A".
                    string imgId = match.Groups[2].Value;
                    string op = match.Groups[3].Value;
                    string value = match.Groups[4].Value;

                    // 提取变量名前缀
                    var regex = new Regex(@"(var_out_\d+_)");
                    var nameMatch = regex.Match(fullExpr);
                    if (nameMatch.Success)
                    {
                        string varName = nameMatch.Groups[1].Value;
                        string timeoutInitVar = varName + imgId + "_isRight_init == true";
                        return $"({timeoutInitVar} && {fullExpr} {op} {value})";
                    }
                    return expression;
                });

                return transformed;
        
            }
        }

        private IFindErrorQuestionElement _findErrorQuestionElement;
        protected Action<bool> _onStartCallback;
        /// <summary>
        /// Holds the audio currently playing. It is interrupted before being replaced, so two
        /// feedback clips never overlap through this field.
        /// </summary>
        private AudioFeedback _audioFeedback = null;
        
        public FindErrorQuestionFeedbackLogic(IQuestionElement element, Question config,
                                          Action<bool> completeCallback, 
                                          Action<bool> onStartCallback) 
            : base(element, config, completeCallback)
        {
            // Clear followed by Init forces a fresh read from disk, with the file path rebuilt for
            // the current user.
            FeedbackHistoryManager.Clear();
            FeedbackHistoryManager.Init();
            _questionElement = _questionElement as IFindErrorQuestionElement;
            _findErrorQuestionElement = _questionElement as IFindErrorQuestionElement;
            _onStartCallback = onStartCallback;
            
            if (_findErrorQuestionElement == null)
            {
                Debug.LogError("[FindErrorQuestionFeedbackLogic] Template does NOT implement IFindErrorQuestionElement! Check FindErrorTemplate definition.");
            }
            
            // Any triggers built by the base class are discarded in favour of find-error triggers.
            mFeedbackTrigger.Clear();
            if (config.questionFeedbacks != null)
            {
                for (int i = 0; i < config.questionFeedbacks.Length; i++)
                {
                    QuestionFeedback feedback = config.questionFeedbacks[i];
                    // Skipped feedbacks still consume their index, so ids stay tied to array
                    // position. For example, questionId 105 at index 2 gives "105_2".
                    if (string.IsNullOrEmpty(feedback.conditionCodeScript))
                    {
                        continue; 
                    }
                    string feedbackID   =config.questionId.ToString() + "_" + i.ToString();
                    var trigger = new FindErrorQuestionFeedbackTrigger(feedback, feedbackID);
                    mFeedbackTrigger.Add(trigger);
                }
            }
        }

        public void Dispose()
        {
            _audioFeedback?.Interrupt();
        }
        
        public void StopAudio()
        {
            _audioFeedback?.Interrupt();
        }
        
        private async FSTask DelayCall(QuestionFeedback questionFeedback)
        {
            await FSTask.Delay(100);
            // Creates the AudioFeedback 100 ms after the previous audio was interrupted, passing
            // the completion callback and _rightFlag.
            _audioFeedback = new AudioFeedback(questionFeedback, _completeCallback, _rightFlag);
        }
        
        public override async void Update()
        {
            // Time.deltaTime有效值量级为0.001-0.05（UPS：每秒更新次数）
            mElapsedTime += Time.deltaTime; 
            // The check runs only after about one second of accumulated frame time. Resetting to 0
            // discards any overshoot: deltas of 0.4, 0.4 and 0.3 reach 1.1, trigger a check, and
            // drop the extra 0.1.
            if (mElapsedTime >= 1)
            {
                mElapsedTime = 0;
                // With a null dictionary, only stay time and wrong counts are refreshed. Option
                // and blank variables keep their last bound values.
                var feedback = CheckFeedback(null);
                if (feedback != null)
                {
                    if (feedback.answerType == QuestionFeedback.AnswerType.AUDIO)
                    {
                        if (feedback.res != null)
                        {
                            // The stop notification is sent only when the feedback carries a
                            // resource. Any running audio is interrupted either way.
                            VeryFacade.Instance.SendNotificationImmediately("EVT_AUDIO_STOPPED", null, null);
                        }
                        _audioFeedback?.Interrupt();
                        _audioFeedback = null;
                        // Not awaited, so Update returns while the 100 ms delay runs.
                        DelayCall(feedback);
                    }
                    // Called for every fired feedback, audio or not.
                    _onStartCallback?.Invoke(feedback.isHighLightAnswer);
                }
            }
        }
        
        protected override QuestionFeedback CheckFeedback(Dictionary<string, object> varsDict)
        {            
            // Triggers are checked in configuration order. At most one feedback is returned per
            // call, and later triggers wait for the next check.
            foreach (var trigger in mFeedbackTrigger)
            {
                if (trigger.triggered)
                {
                    continue;
                }
                bool isConditionMet = trigger.Trigger(_questionElement, varsDict);
                if (isConditionMet)
                {
                    return trigger.feedback;
                }
            }
            return null;
        }
    }
}

/*
 * Watches a learner on one question and posts an interaction message to the server when a
 * configured rule's conditions are met. InitInteractionMessageRule fetches the rules for a unit
 * and stores them by node and question id. BeginCheck selects the current node and question,
 * resets input tracking, and starts a per-frame input watcher plus a one-second timer that runs
 * CheckIMRule; StopCheck runs a last check and removes both. Counts of runs, failures, submits,
 * tip clicks and found errors come from delegates the caller sets, while idle time and time to
 * first input are measured here. Each rule fires at most once per loaded config.
 */
using System;
using System.Collections.Generic;
using LitJson;
using org.matheval;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class InteractionMessageHelper
    {
        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        private static InteractionMessageHelper _instance;
        public static InteractionMessageHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new InteractionMessageHelper();
                }
                return _instance;
            }
        }

        private InteractionMessageHelper() { }

        private string TAG = "InteractionMessageHelper";
        /// <summary>
        /// Keys take the form "nodeId_questionId", so node 12 with question 3 gives "12_3". A later
        /// config with the same key replaces the earlier one.
        /// </summary>
        public Dictionary<string, InteractionMessageRuleConfig> interactionMessageRuleConfigDic = new Dictionary<string, InteractionMessageRuleConfig>();

        /// <summary>
        /// The stat sources below are write-only setters; while one is unset, its value reads as 0
        /// wherever it is used.
        /// </summary>
        private Func<float> _getStayTimeFunc;
        public Func<float> StayTimeFunc
        {
            set
            {
                _getStayTimeFunc = value;
            }
        }

        private Func<int> _codeRunTimesFunc;
        public Func<int> CodeRunTimesFunc
        {
            set
            {
                _codeRunTimesFunc = value;
            }
        }

        private Func<int> _getSuccessTimesFunc;
        public Func<int> SuccessTimesFunc
        {
            set
            {
                _getSuccessTimesFunc = value;
            }
        }

        private Func<int> _getWrongTimesFunc;
        public Func<int> WrongTimesFunc
        {
            set
            {
                _getWrongTimesFunc = value;
            }
        }

        private Func<int> _getSubmitCountFunc;
        public Func<int> SubmitCountFunc
        {
            set
            {
                _getSubmitCountFunc = value;
            }
        }

        private Func<int> _getClickTipCountFunc;
        public Func<int> ClickTipCountFunc
        {
            set
            {
                _getClickTipCountFunc = value;
            }
        }
        private Func<int> _findErrorCount;

        public Func<int> FindErrorCountFunc
        {
            set
            {
                _findErrorCount = value;
            }
        }
        // 添加规则时传入json
        public void AddIMRuleCfg(JsonData oneRuleCfg)
        {
            // Configs without a positive nodeId are dropped. A JSON entry that fails to parse is
            // logged and skipped, so one bad entry does not stop the others.
            if (oneRuleCfg == null)
                return;
            try
            {
                 InteractionMessageRuleConfig InteractionMessageRuleConfig = new InteractionMessageRuleConfig();
                 InteractionMessageRuleConfig.FromJson(oneRuleCfg);
                if(InteractionMessageRuleConfig.nodeId > 0)
                {
                    string id = $"{InteractionMessageRuleConfig.nodeId}_{InteractionMessageRuleConfig.questionId}";
                    interactionMessageRuleConfigDic[id] = InteractionMessageRuleConfig;
                }
            
            }
            catch(Exception e)
            {
                Debug.LogError(TAG + e.ToString());
            }
        }

        // 根据节点和题目id获取对应规则配置
        public InteractionMessageRuleConfig GetIMRuleCfg(int nodeId, int questionId)
        {
            // Returns null when no config was loaded for this pair, which CheckIMRule treats as
            // nothing to check.
            string id =  $"{nodeId}_{questionId}";
            if(interactionMessageRuleConfigDic.ContainsKey(id))
            {
                return interactionMessageRuleConfigDic[id];
            }
            else
            {
                return null;
            }
        }

        // 关闭ide时清空规则
        public void Dispose()
        {
            // Assigns a new dictionary rather than clearing the old one, so anyone still holding
            // the old dictionary from the public field keeps its rules.
            interactionMessageRuleConfigDic = new Dictionary<string, InteractionMessageRuleConfig>();
        }

        public async void InitInteractionMessageRule(long userId, long teacherId, int subjectId, int templateId,
            int courseLevel, int unitSequence, int unitId, int[] chapterIds)
        {
            // This is async void, so callers cannot await the load. Old rules are dropped first,
            // so there are none until the request returns, and none at all if errorCode is
            // non-zero. Each element of the response's data array becomes one config.
            Dispose();
            WebAPI webapi = WebAPI.Instance;
            await webapi.RequestIMInteractionRule(userId, teacherId, subjectId, templateId,
                courseLevel, unitSequence , unitId, chapterIds
            );
            if (webapi.errorCode == 0)
            {
                JsonData data = webapi.requestedData["data"];
                foreach (JsonData oneRuleCfg in data)
                {
                    Instance.AddIMRuleCfg(oneRuleCfg);
                }
            }
        }

        /// <summary>
        /// Set by BeginCheck; they pick which config CheckIMRule evaluates.
        /// </summary>
        private int _nodeId;
        private int _questionId;
        // 检测规则
        public void CheckIMRule()
        {
            // 根据节点和题目id获取对应规则配置
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            // Without the course's learning proxy, no rule is checked.
            if (courseProxy == null || courseProxy.LearningProxy == null)
            {
                return;
            }
            InteractionMessageRuleConfig ruleConfig = Instance.GetIMRuleCfg(_nodeId, _questionId);
            if(ruleConfig == null)
            {
                return;
            }
            foreach (InteractionMessageOneRule rule in ruleConfig.rules)
            {
                // Rules already triggered are skipped, so each fires at most once until the
                // configs are reloaded.
                if(rule.triggered)
                    continue;
                // Flags for fields the rule does not use stay false but are left out of the
                // expression, so they cannot block it.
                bool stayInIdeFlag = false;
                bool runCodeFlag = false;
                bool clickTipFlag = false;
                bool submitFlag = false;
                bool findErrorFlag = false;
                
                // The fields in use are joined with "&&" into one boolean expression for matheval.
                // A negative count, and None ("do not care") in stayInIDE or runCode, each leave
                // their field out of the AND. If every field is left out, the string stays empty
                // and the rule never fires.
                string expStr = "";
                //时长
                switch (rule.condition.stayInIDE)
                {
                    // A stayInIDE mode other than the three listed leaves stayInIdeFlag false.
                    case eStayInIDE.ShiChang:
                        stayInIdeFlag = IsShiChangReached(rule.condition.stayInIdeTime);
                        break;
                    case eStayInIDE.WuCaoZuoShiDuan:
                        stayInIdeFlag = IsWuCaoZuoShiChangReached(rule.condition.stayInIdeTime);
                        break;
                    case eStayInIDE.YouCaoZuo:
                        stayInIdeFlag = IsYouCaoZuoReached(rule.condition.stayInIdeTime);
                        break;
                }

                switch (rule.condition.runCode)
                {
                    case eRunCode.Fail:
                        runCodeFlag = IsRunFailCountReached(rule.condition.runCodeTimes);
                        break;
                    case eRunCode.Any:
                        runCodeFlag = IsRunCountReached(rule.condition.runCodeTimes);
                        break;
                    case eRunCode.Success:
                        runCodeFlag = IsRunSuccessCountReached(rule.condition.runCodeTimes);
                        break;
                }

                // Counts are compared with >=, so a required count of 0 always passes, even with
                // no delegate set.
                if (rule.condition.submitCount >= 0)
                {
                    var extra = 0;
                    if (_getSubmitCountFunc != null)
                        extra = _getSubmitCountFunc();
                    submitFlag = extra >= rule.condition.submitCount;
                    expStr += "submitFlag&&";
                }

                if (rule.condition.clickCount >= 0)
                {
                    var extra = 0;
                    if (_getClickTipCountFunc != null)
                        extra = _getClickTipCountFunc();
                    clickTipFlag = extra >= rule.condition.clickCount;
                    expStr += "clickTipFlag&&";
                }

                if (rule.condition.findErrorCount >= 0)
                {
                    var extra = 0;
                    if (_findErrorCount != null)
                        extra = _findErrorCount();
                    findErrorFlag = extra >= rule.condition.findErrorCount;
                    expStr += "findErrorFlag&&";
                }
                if (rule.condition.stayInIDE != eStayInIDE.None)
                {
                    expStr += "stayInIDEFlag&&";
                }
                if (rule.condition.runCode != eRunCode.None)
                {
                    expStr += "runCodeFlag";
                }
                if (!string.IsNullOrEmpty(expStr))
                {
                    try
                    {
                        // TrimEnd removes the trailing "&&" left when runCode is not used. A
                        // submit count of 2 with runCode Fail gives "submitFlag&&runCodeFlag",
                        // while a click count alone gives "clickTipFlag&&", trimmed to
                        // "clickTipFlag". All five flags are bound even when the string names
                        // fewer.
                        Expression expression = new Expression(expStr.TrimEnd('&'));
                        expression.Bind("stayInIDEFlag", stayInIdeFlag);
                        expression.Bind("runCodeFlag", runCodeFlag);
                        expression.Bind("clickTipFlag", clickTipFlag);
                        expression.Bind("submitFlag", submitFlag);
                        expression.Bind("findErrorFlag", findErrorFlag);
                        if ((bool) expression.Eval())
                        {
                            Instance.TriggerMessage(ruleConfig, rule);
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are caught per rule, so the remaining rules are still checked.
                        Debug.LogError("CheckIMRule exception:" + e.ToString());
                    }
                }
            }
        }

        // 根据停留触发条件检查是否达到交互消息条件(停留时长)
        private bool IsShiChangReached(int time)
        {
            // Uses the caller's stay time, or 0 when no delegate is set.
            var stayTime = _getStayTimeFunc?.Invoke() ?? 0;
            return stayTime >= time;
        }
        
        private bool IsWuCaoZuoShiChangReached(int time)
        {
            // True once the time since the last mouse, key or touch input (counted only while the
            // app has focus) strictly exceeds the configured seconds.
            return _noInputDuration > time;
        }

        private bool IsYouCaoZuoReached(int time)
        {
            // True when the first input came less than time seconds after BeginCheck. Before any
            // input, _firstInputTime is int.MaxValue, so this stays false. A first click at 4.7 s
            // is stored as 4, which passes a limit of 10.
            return time > _firstInputTime;
        }
        
        private bool IsRunFailCountReached(int count)
        {
            // Each run-count check compares its delegate's count with >=, using 0 when the
            // delegate is unset.
            var runFailCount = _getWrongTimesFunc?.Invoke() ?? 0;
            return runFailCount >= count;
        }
        
        private bool IsRunSuccessCountReached(int count)
        {
            var runSuccessCount = _getSuccessTimesFunc?.Invoke() ?? 0;
            return runSuccessCount >= count;
        }

        private bool IsRunCountReached(int count)
        {
            var runCount = _codeRunTimesFunc?.Invoke() ?? 0;
            return runCount >= count;
        }

        private void Log(string msg)
        {
            Debug.Log(TAG + " : " + msg);
        }

        private void TriggerMessage(InteractionMessageRuleConfig ruleConfig, InteractionMessageOneRule rule)
        {
            // Returns without marking the rule when the lesson has no learning unit, so the rule
            // can still fire on a later check. Otherwise the rule is marked triggered before the
            // request is sent. The payload combines the user, the config's teacher, chapter and
            // question data, the current unit, and the rule's source JSON.
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            UnitItemMoton learningUnit = lessonProxy.model.learningUnit;
            if (learningUnit == null)
                return;
            rule.triggered = true;
            JsonData data = new JsonData
            {
                ["receiver"] = appProxy.UserId,
                ["accountId"] = ruleConfig.teacherId,
                ["subjectId"] =learningUnit.subjectId,
                ["templateId"] = learningUnit.templateId,
                ["levelId"] = learningUnit.courseLevel,
                ["sequenceId"] = learningUnit.sequence,
                ["unitId"] = learningUnit.unitId,
                ["chapterId"] =ruleConfig.chapterId,
                ["questionSequence"] = ruleConfig.questionSequence,
                ["questionId"] = ruleConfig.questionId,
                ["questionType"] = ruleConfig.questionType,
                ["questionName"] = ruleConfig.questionName,
                ["rule"] = rule.sourceData 
            };
            WebAPI webapi = WebAPI.Instance;
            Log($"TriggerMessage - nodeId:{ruleConfig.nodeId},ruleId:{rule.id}");
            webapi.TriggerInteractionMessage(data);
        }
        
        // 开始检查,在进入题目时调用
        public void BeginCheck(int nodeId,int questionId)
        {
            // Each BeginCheck should be followed by StopCheck before the next BeginCheck, because
            // every call adds another update handler and another timer. Idle time restarts at 0,
            // and the first-input time goes back to its int.MaxValue marker.
            Log($"BeginCheck nodeId:{nodeId}, questionId:{questionId}");
            _nodeId = nodeId;
            _questionId = questionId;
            _noInputDuration = 0;
            _beginCheckTime = Time.realtimeSinceStartup;
            _firstInputTime = int.MaxValue;
            AppModule.onUpdate += OnUpdate;
            TimeUtil.AddUpdate(1000, UpdateOneSecond);
        }

        // 停止检查,在离开题目或触发交互消息后调用
        public void StopCheck()
        {
            // The final CheckIMRule catches conditions reached since the last one-second tick,
            // before the handlers are removed.
            Log("StopCheck");
            CheckIMRule();
            AppModule.onUpdate -= OnUpdate;
            TimeUtil.RemoveUpdate(1000, UpdateOneSecond);
        }

        private void UpdateOneSecond()
        {
            CheckIMRule();
        }
        
        // 无操作相关
        private float _noInputDuration = 0;
        /// <summary>
        /// _beginCheckTime is real time in seconds since startup. _firstInputTime holds whole
        /// seconds from BeginCheck to the first input, with int.MaxValue meaning no input yet.
        /// </summary>
        private float _beginCheckTime = 0;
        private int _firstInputTime = int.MaxValue;
        
        private void OnUpdate()
        {
            // Frames without focus are skipped, so time away from the app counts neither as idle
            // time nor as input. A press of any mouse button, any key press, or any active touch
            // resets idle time; the first one also records the time to first input, truncated to
            // whole seconds.
            if (!UnityEngine.Application.isFocused)
                return;
            _noInputDuration += Time.deltaTime;
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
            {
                _noInputDuration = 0;
                if (_firstInputTime == int.MaxValue)
                {
                    _firstInputTime = (int)(Time.realtimeSinceStartup - _beginCheckTime);
                }
            }
            if (Input.anyKeyDown)
            {
                _noInputDuration = 0;
                if (_firstInputTime == int.MaxValue)
                {
                    _firstInputTime = (int)(Time.realtimeSinceStartup - _beginCheckTime);
                }
            }
            if (Input.touchCount > 0)
            {
                _noInputDuration = 0;
                if (_firstInputTime == int.MaxValue)
                {
                    _firstInputTime = (int)(Time.realtimeSinceStartup - _beginCheckTime);
                }
            }
        }
    }
}

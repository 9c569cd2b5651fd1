/*
 * Evaluates a loaded list of rules, each holding a condition tree and a list of actions, and fires
 * a rule's actions when its condition holds. Leaf conditions read their variables from
 * EventManager, or from the GetHistoryVar callback when the variable is scoped to a node other
 * than CurrentNodeId. Actions either run at once, as an immediate EVT_RULE_ACTION notification, or
 * after a delay. A scene generation counter and a stopped flag cancel delayed actions. The
 * collection and prefix queries report which variable keys the rules read, so callers can tell
 * which variables have listeners.
 */
using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 规则触发服务（业务核心）
    /// </summary>
    public class RuleService
    {
        /// <summary>
        /// Set when the lesson exits. It blocks evaluation and pending delayed actions until
        /// LoadRules clears it.
        /// </summary>
        private bool _stopped;
        /// <summary>
        /// Incremented on every scene exit. Delayed actions compare it with the value they captured
        /// to tell whether they are stale.
        /// </summary>
        private int _sceneGeneration;
        private List<AutoRule> _rules = new List<AutoRule>();
        /// <summary>
        /// Ids of rules counted as fired. EvalAllRules adds only fireOnce rules, but
        /// PreloadFiredRecords can add any id, and the Active queries skip every listed id.
        /// </summary>
        private HashSet<string> _firedOnce = new HashSet<string>();

        public System.Action<string> OnRuleFired;
        public System.Action<string, string, Dictionary<string, string>> OnActionExecuted;
        /// <summary>
        /// Takes a node id and a resolved key, and returns that variable's value for a node other
        /// than the current one.
        /// </summary>
        public System.Func<int, string, string> GetHistoryVar;

        /// <summary>
        /// Decides whether a scoped variable is read live or from history, and is copied into each
        /// action context.
        /// </summary>
        public int CurrentNodeId { get; set; }

        public List<AutoRule> Rules => _rules;

        /// <summary>
        /// Replaces the rule list and resets the stopped flag and fired records, so any
        /// PreloadFiredRecords call must come after this one.
        /// </summary>
        public void LoadRules(RuleConfig config)
        {
            _rules    = config.rules;
            _stopped  = false;
            _firedOnce.Clear();
            HotLog.Info($"[RuleProxy] 加载规则 {_rules.Count} 条");
        }

        /// <summary>清空已触发记录</summary>
        public void ClearFiredRecords()
        {
            _firedOnce.Clear();
            HotLog.Info("[RuleService] 已触发记录已清除");
        }

        /// <summary>预填已触发记录</summary>
        public void PreloadFiredRecords(IEnumerable<string> firedIds)
        {
            foreach (var id in firedIds) _firedOnce.Add(id);
            HotLog.Info($"[RuleProxy] 预填已触发记录 {_firedOnce.Count} 条");
        }

        /// <summary>是否有任意规则引用了指定变量前缀（判断是否有活跃监听者）</summary>
        public bool IsVarUsed(string keyPrefix)
        {
            // Matches the prefix against the raw variable name, before npc. keys are expanded with
            // the object id.
            foreach (var rule in _rules)
                if (rule.condition != null && NodeUsesVar(rule.condition, keyPrefix))
                    return true;
            return false;
        }

        /// <summary>仅检查未触发规则中的变量引用（fireOnce 已触发后不再需要值初始化）</summary>
        public bool IsActiveVarUsed(string keyPrefix)
        {
            foreach (var rule in _rules)
            {
                if (_firedOnce.Contains(rule.id)) continue;
                if (rule.condition != null && NodeUsesVar(rule.condition, keyPrefix))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The changed name and value are not inspected; every change re-evaluates all rules.
        /// </summary>
        public void OnVarChanged(string variable, string value)
        {
            if (_stopped) return;
            EvalAllRules();
        }

        /// <summary>对所有规则进行评估</summary>
        public void EvalAllRules()
        {
            if (_stopped) return;

            // Rules are checked in list order. A rule that matches fires on every evaluation
            // unless it is fireOnce.
            foreach (var rule in _rules)
            {
                if (!rule.enabled) continue;
                if (rule.fireOnce && _firedOnce.Contains(rule.id)) continue;
                if (rule.condition == null) continue;

                if (!EvalNode(rule.condition)) continue;

                // The id is recorded before the actions run. A nested evaluation triggered from a
                // synchronous action handler therefore skips this fireOnce rule.
                if (rule.fireOnce) _firedOnce.Add(rule.id);
                HotLog.Info($"[RuleProxy] 规则触发: {rule.id}");
                OnRuleFired?.Invoke(rule.id);
                ExecuteActions(rule.id, rule.actions);
            }
        }

        /// <summary>场景退出时调用：推进世代号，使延迟动作失效</summary>
        public void OnSceneExit() => _sceneGeneration++;

        /// <summary>课程页面退出时调用：彻底停止</summary>
        public void OnLessonExit()
        {
            _stopped = true;
            _firedOnce.Clear();
        }

        // ==================== 条件求值 ====================

        /// <summary>递归求值条件节点树</summary>
        private bool EvalNode(ConditionNode node)
        {
            // Type matching is case-insensitive. A null or unrecognized type is logged and
            // evaluates to false.
            switch (node.type?.ToUpper())
            {
                // An AND with no children is true, and an OR with no children is false.
                case "AND":
                    foreach (var child in node.children)
                        if (!EvalNode(child)) return false;
                    return true;

                case "OR":
                    foreach (var child in node.children)
                        if (EvalNode(child)) return true;
                    return false;

                case "NOT":
                    // A NOT without a child counts as true.
                    return node.child == null || !EvalNode(node.child);

                case "COMPARE":
                    // For link.tag, the expected value may be a JSON-like fragment, and only its
                    // tagLabel string is compared.
                    string compVal = node.variable == "link.tag"
                        ? ExtractTagLabel(node.value)
                        : node.value;
                    return Compare(
                        GetVar(node), node.op, compVal);

                case "COLLECTION":
                    {
                        string val = GetVar(node);
                        bool    found = node.values.Contains(val);
                        // Any op other than NOT_IN, including a missing one, means membership.
                        string collOp = node.op?.ToUpper();
                        return collOp == "NOT_IN" ? !found : found;
                    }

                case "BETWEEN":
                    {
                        string val = GetVar(node);
                        // The range is inclusive on parsed floats, and any unparsable value makes
                        // the node false. With min "1", max "5" and a value of "5", the result is
                        // true.
                        if (!float.TryParse(val,      out float cur)) return false;
                        if (!float.TryParse(node.min, out float mn))  return false;
                        if (!float.TryParse(node.max, out float mx))  return false;
                        return cur >= mn && cur <= mx;
                    }

                case "EXISTS":
                    {
                        var val = GetVar(node);
                        return !string.IsNullOrEmpty(val);
                    }

                default:
                    HotLog.Error($"[RuleProxy] 未知条件类型: {node.type}");
                    return false;
            }
        }

        /// <summary>
        /// The key is resolved first, then the source is chosen. link.unitStatus and variables
        /// scoped to the current node come from EventManager. Variables scoped to another node come
        /// from GetHistoryVar when it is set. Everything else falls back to EventManager.
        /// </summary>
        private string GetVar(ConditionNode node)
        {
            var key = ResolveVarKey(node.variable, node.scope);

            // link.unitStatus 是课程全局变量，不受节点下钻影响
            if (IsUnitGlobalVar(node.variable))
                return EventManager.Get(key);

            if (node.scope != null)
            {
                if (node.scope.nodeId == CurrentNodeId)
                    return EventManager.Get(key);
                if (GetHistoryVar != null)
                    return GetHistoryVar(node.scope.nodeId, key);
            }
            return EventManager.Get(key);
        }

        private static bool IsUnitGlobalVar(string variable)
            => variable == "link.unitStatus";

        private static string ResolveVarKey(string variable, NodeScope scope)
        {
            // Only npc. variables with a non-zero senseObjectId are rewritten: npc.mood with id 12
            // becomes npc.12.mood. All other variables pass through unchanged.
            if (scope == null || scope.senseObjectId == 0) return variable;
            if (variable != null && variable.StartsWith("npc."))
                return $"npc.{scope.senseObjectId}.{variable.Substring(4)}";
            return variable;
        }

        private static string ExtractTagLabel(string value)
        {
            // Takes the first quoted string after the colon that follows a case-insensitive
            // "tagLabel" marker, so {"tagLabel":"Red"} yields Red. If any part is missing, the
            // whole value is returned unchanged.
            if (string.IsNullOrEmpty(value)) return value;
            const string marker = "\"tagLabel\"";
            var idx = value.IndexOf(marker, System.StringComparison.OrdinalIgnoreCase);
            if (idx < 0) return value;
            var colon = value.IndexOf(':', idx + marker.Length);
            if (colon < 0) return value;
            var open  = value.IndexOf('"', colon + 1);
            if (open < 0) return value;
            var close = value.IndexOf('"', open + 1);
            if (close < 0) return value;
            return value.Substring(open + 1, close - open - 1);
        }

        private bool Compare(string current, string op, string expected)
        {
            // A null or unknown op falls into the equality branch.
            switch (op)
            {
                case "!=":
                    return current != expected;

                // Numeric comparisons are false whenever either side fails to parse as a float.
                case "<":  { return float.TryParse(current, out float l) && float.TryParse(expected, out float r) && l < r; }
                case "<=": { return float.TryParse(current, out float l) && float.TryParse(expected, out float r) && l <= r; }
                case ">":  { return float.TryParse(current, out float l) && float.TryParse(expected, out float r) && l > r; }
                case ">=": { return float.TryParse(current, out float l) && float.TryParse(expected, out float r) && l >= r; }

                case "=":
                default:
                    // An unset or empty current value matches only an expected value of "never" or
                    // the empty string.
                    if (string.IsNullOrEmpty(current))
                        return expected == "never" || expected == string.Empty;
                    return current == expected;
            }
        }

        // ==================== 动作执行 ====================

        private void ExecuteActions(string ruleId, List<RuleAction> actions)
        {
            // One context is built per firing and shared by all of its actions, so delayed actions
            // report the node id from the moment the rule fired.
            var ctx = BuildContext();

            foreach (var action in actions)
            {
                // Zero or negative delays run inline in list order. Positive delays are started
                // without awaiting, so they run after the rest of the list.
                if (action.delaySeconds > 0f)
                    DelayExecuteAsync(ruleId, action, ctx, action.delaySeconds);
                else
                    DoExecute(ruleId, action, ctx);
            }
        }

        private async void DelayExecuteAsync(string ruleId, RuleAction action, ActionContext ctx, float seconds)
        {
            // The generation is captured before waiting. If the scene exited or the lesson stopped
            // in the meantime, the action is dropped.
            int gen = _sceneGeneration;
            // Seconds are truncated to whole milliseconds, so 1.5 becomes 1500.
            await FSTask.Delay((int)(seconds * 1000));
            if (_stopped || _sceneGeneration != gen) return; // 场景已退出，放弃执行
            DoExecute(ruleId, action, ctx);
        }

        private void DoExecute(string ruleId, RuleAction action, ActionContext ctx)
        {
            HotLog.Info($"[RuleProxy] 执行动作: ruleNodeId={ctx.nodeId} currentNodeId={CurrentNodeId} type={action.type}");
            // Listeners see the action before the notification is sent.
            OnActionExecuted?.Invoke(ruleId, action.type, action.@params);
            var body = new RuleActionBody { type = action.type, @params = action.@params, ctx = ctx, ruleId = ruleId };
            // 同步立即触发
            VeryFacade.Instance.SendNotificationImmediately("EVT_RULE_ACTION", body);
        }

        private ActionContext BuildContext()
        {
            // If AppProxy is missing, nickname and userId fall back to empty strings. classId and
            // groupId are always empty here.
            var app = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            return new ActionContext
            {
                nickname  = app?.UserInfo?.childNickname ?? string.Empty,
                userId    = app?.UserId.ToString()       ?? string.Empty,
                classId   = string.Empty,
                groupId   = string.Empty,
                nodeId    = CurrentNodeId
            };
        }

        // ==================== 收集所有引用的变量 ====================

        public HashSet<string> CollectVariables()
        {
            var set = new HashSet<string>();
            foreach (var rule in _rules)
                if (rule.condition != null)
                    CollectVarsFromNode(rule.condition, set);
            return set;
        }

        /// <summary>
        /// Unlike CollectVariables, this skips every rule whose id is in the fired records. Neither
        /// method checks the enabled flag.
        /// </summary>
        public HashSet<string> CollectActiveVariables()
        {
            var set = new HashSet<string>();
            foreach (var rule in _rules)
            {
                if (rule.condition == null) continue;
                if (_firedOnce.Contains(rule.id)) continue;
                CollectVarsFromNode(rule.condition, set);
            }
            return set;
        }

        /// <summary>
        /// Leaf types test the raw variable name. NOT follows its single child, and AND, OR or any
        /// other type walks the children list.
        /// </summary>
        private bool NodeUsesVar(ConditionNode node, string prefix)
        {
            switch (node.type?.ToUpper())
            {
                case "COMPARE":
                case "COLLECTION":
                case "BETWEEN":
                case "EXISTS":
                    return node.variable?.StartsWith(prefix) == true;
                case "NOT":
                    return node.child != null && NodeUsesVar(node.child, prefix);
                default:
                    foreach (var child in node.children)
                        if (NodeUsesVar(child, prefix)) return true;
                    return false;
            }
        }

        /// <summary>
        /// Adds resolved keys, so npc. variables appear with their object id.
        /// </summary>
        private void CollectVarsFromNode(ConditionNode node, HashSet<string> result)
        {
            switch (node.type?.ToUpper())
            {
                case "COMPARE":
                case "COLLECTION":
                case "BETWEEN":
                case "EXISTS":
                    if (!string.IsNullOrEmpty(node.variable))
                        result.Add(ResolveVarKey(node.variable, node.scope));
                    break;
                case "NOT":
                    if (node.child != null)
                        CollectVarsFromNode(node.child, result);
                    break;
                default:
                    foreach (var child in node.children)
                        CollectVarsFromNode(child, result);
                    break;
            }
        }

        /// <summary>
        /// 静态：在条件树中递归查找作用域为指定节点的所有变量名
        /// </summary>
        public static void CollectVarsReferencingNode(ConditionNode node, int targetNodeId, HashSet<string> result)
        {
            // A null node is tolerated, so a NOT without a child adds nothing.
            if (node == null) return;
            switch (node.type?.ToUpper())
            {
                case "COMPARE":
                case "COLLECTION":
                case "BETWEEN":
                case "EXISTS":
                    // link.unitStatus is left out because GetVar reads it globally whatever its
                    // scope.
                    if (node.scope != null && node.scope.nodeId == targetNodeId
                        && !string.IsNullOrEmpty(node.variable)
                        && !IsUnitGlobalVar(node.variable))
                        result.Add(ResolveVarKey(node.variable, node.scope));
                    break;
                case "NOT":
                    CollectVarsReferencingNode(node.child, targetNodeId, result);
                    break;
                default:
                    foreach (var child in node.children)
                        CollectVarsReferencingNode(child, targetNodeId, result);
                    break;
            }
        }

        /// <summary>
        /// 静态：判断条件树中是否有规则引用了指定节点上以 prefix 开头的变量
        /// </summary>
        public static bool ReferencesNodeVarPrefix(ConditionNode node, int targetNodeId, string keyPrefix)
        {
            if (node == null) return false;
            switch (node.type?.ToUpper())
            {
                case "COMPARE":
                case "COLLECTION":
                case "BETWEEN":
                case "EXISTS":
                    if (node.scope != null && node.scope.nodeId == targetNodeId
                        && !string.IsNullOrEmpty(node.variable) && !IsUnitGlobalVar(node.variable))
                    {
                        var key = ResolveVarKey(node.variable, node.scope);
                        // The prefix is tested against the resolved key, so npc.12.mood matches
                        // the prefix npc.12.
                        return key.StartsWith(keyPrefix);
                    }
                    return false;
                case "NOT":
                    return ReferencesNodeVarPrefix(node.child, targetNodeId, keyPrefix);
                default:
                    foreach (var child in node.children)
                        if (ReferencesNodeVarPrefix(child, targetNodeId, keyPrefix)) return true;
                    return false;
            }
        }
    }
}

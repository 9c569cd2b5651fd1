/*
 * Connects a cached unit strategy package to a RuleService. StoreUnitData parses the package,
 * resets per-unit state and starts a server fetch of fired-once rule ids, per-node variable
 * snapshots and the unit link status; ActivateRulesForNode waits for that fetch to finish.
 * Activation loads the node's rules plus lesson-scoped rules from other nodes, subscribes to their
 * variables through EventManager, seeds baseline values and evaluates every rule. Rule callbacks
 * record fired ids and rebuild subscriptions. Node exits snapshot variables into _nodeVarHistory,
 * which answers the service's history lookups and is uploaded once per node per unit.
 */
using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 规则引擎代理：持有单例 RuleService，负责通过 EventManager.Subscribe 驱动规则求值。
    /// 生命周期：StoreUnitData 缓存策略包，由调课流程在节点切换完成后调 ActivateRulesForNode 激活节点规则。
    /// </summary>
    public class RuleProxy : VeryProxy
    {
        /// <summary>
        /// Registration key; the class retrieves its sibling proxies the same way, through
        /// AppProxy.Name and CourseProxy.Name.
        /// </summary>
        public const string Name = "RuleProxy";
        public override string ProxyName => Name;

        // 节点变量快照（节点完成上报 + 后置节点回退判定），订单结束清空
        private Dictionary<int, Dictionary<string, string>> _nodeVarHistory = new Dictionary<int, Dictionary<string, string>>();
        // 节点级信号：本 unit 期间已经上报过变量快照的节点集合。用于「节点完成」时机的去重上报。
        // 订单结束清空，下一个 unit（含重练）是新一轮答题，可以重新上报。
        private HashSet<int> _reportedNodes = new HashSet<int>();

        // 节点变量快照读取失败码（key 不存在 = 首次进入）
        private const int NodeVarsKeyNotExist = 9001;

        /// <summary>节点规则激活完成后调用（参数为 nodeId）</summary>
        public Action<int> OnNodeActivated;

        /// <summary>连麦变量 varList 是否可能变化（规则触发后调用，供 LinkProxy 切换 varList）</summary>
        public System.Action OnActiveVarsChanged;

        /// <summary>规则服务</summary>
        public RuleService Service { get; private set; }

        /// <summary>策略是否已加载</summary>
        public bool IsLoaded { get; private set; }

        /// <summary>节点规则是否已激活</summary>
        public bool IsNodeActivated { get; private set; }

        /// <summary>命中 fireOnce 后写入（与节点解耦，随策略包一起从服务器拉取）</summary>
        private HashSet<string> _firedIds = new HashSet<string>();

        /// <summary>策略包缓存中的规则（含本节点及 scope=lesson 的跨节点规则）</summary>
        private UnitStrategyData _unitData;
        /// <summary>
        /// Zero means no node has been activated. Snapshotting, HasImGuideAction,
        /// HasUnfiredActionOfType and IsVarWatchedByOtherNodes all treat zero as having no node.
        /// StoreUnitData and OnLessonExit leave this value unchanged.
        /// </summary>
        private int _currentNodeId;
        /// <summary>当前策略包的 unitId</summary>
        private int _activeUnitId;
        /// <summary>_firedIds 是否已从服务器加载完成</summary>
        private bool _firedIdsLoaded;
        /// <summary>节点变量快照是否已成功从服务器加载（首次 / 续训）。未完成前禁止上报，
        /// 避免 GetNodeVars 失败时本地残缺快照直接覆盖服务器数据（PostRuleNodeVars 是 upsert）。</summary>
        private bool _nodeVarsLoaded;
        /// <summary>等待 _firedIds 加载完成后执行的回调</summary>
        private List<Action> _onFiredIdsReadyCallbacks;
        /// <summary>防止重复激活：节点正在走激活流程时重复进入直接拦截</summary>
        private int _activatingNodeId = -1;
        /// <summary>FiredIds 加载中暂存的待激活 nodeId（规则评估延后到加载完成后再跑）</summary>
        private int _pendingActivateNodeId = -1;
        /// <summary>当前已订阅的变量名（节点切换时清空）</summary>
        private HashSet<string> _subscribedVars = new HashSet<string>();

        /// <summary>整课连麦状态已上报标记（played 一旦置上即本 unit 终态不可逆）</summary>
        private bool _linkUnitStatusReported = false;

        /// <summary>true = 使用本地 JSON 文件加载规则，false = 从服务器拉取</summary>
        private const bool UseLocalTestData = false;

        /// <summary>跳过已触发记录与节点变量快照的拉取/上报，仅测试用</summary>
        public static bool SkipFiredRecords = false;

        /// <summary>忽略节点完成状态，强制执行规则引擎（调试用，线上不需要设置此值）</summary>
        public static bool DebugIgnoreNodePassed = false;

        /// <summary>调试模式：每次节点退出（切节点/退出 unit）都上报节点变量快照，不去重也不依赖「通过」信号</summary>
        public static bool DebugReportOnEveryExit = false;

        /// <summary>本地测试规则 JSON 文件路径（TryLoadLocalTestData 使用）</summary>
        private const string LocalTestJsonPath = "D:/Project/develop/Framework/Libraries/Sources/Unity/Hotfix.Common/Morton3D/Player/RuleEngine/TestData/strategies_8.json";

        /// <summary>节点切换前触发：此时旧节点变量还在，可安全快照旧节点引用的跨节点变量</summary>
        public Action OnNodeWillChange;

        /// <summary>记录日志（带统一前缀，便于调试。）</summary>
        public static void Log(string message)
        {
            // Writes straight to the Unity console with a fixed prefix, while the rest of the
            // class logs through HotLog.
            UnityEngine.Debug.Log("[RuleProxy]" + message);
        }

        /// <summary>
        /// Framework 在代理注册时调用
        /// </summary>
        public override void OnRegister()
        {
            // The service is created once per registration, and its three delegates are wired
            // before any rules can be loaded. Fired, action and history callbacks from the service
            // therefore come back into this proxy.
            Service = new RuleService();
            Service.OnRuleFired = OnRuleFiredCallback;
            Service.OnActionExecuted = OnActionExecutedCallback;
            // GetHistoryVar lets the service read another node's variables from _nodeVarHistory
            // rather than from the live EventManager store.
            Service.GetHistoryVar = GetHistoryVar;
            IsLoaded = false;
            IsNodeActivated = false;

            // 整课连麦状态置 played 时持久化到服务器
            EventManager.Subscribe("link.unitStatus", OnLinkUnitStatusChanged);
        }

        /// <summary>
        /// Framework 在代理移除时调用
        /// </summary>
        public override void OnRemove()
        {
            // Teardown mirrors OnRegister. The link status handler and every per-variable handler
            // are removed first, and EventManager.Reset then clears the store.
            EventManager.Unsubscribe("link.unitStatus", OnLinkUnitStatusChanged);
            UnsubscribeAll();
            EventManager.Reset();
            IsLoaded = false;
            IsNodeActivated = false;
        }

        /// <summary>
        /// 解析 JSON 数据, 缓存, 不激活任何节点。调用方在切换节点后调用 ActivateRulesForNode。
        /// 已触发记录（fireOnce）随后异步从服务器拉取。
        /// </summary>
        public void StoreUnitData(JsonData json)
        {
            // A thin public entry. TryLoadLocalTestData feeds the same internal path from a file.
            StoreUnitDataInternal(json);
        }

        void StoreUnitDataInternal(JsonData json)
        {
            // Each call builds a fresh UnitStrategyData, so rules from the previous package can no
            // longer be reached through _unitData.
            _unitData = new UnitStrategyData();
            _unitData.FromJson(json);

            // Every later fetch and post in this class uses _activeUnitId as its key, including
            // async posts that are still running when the next unit is stored.
            _activeUnitId = _unitData.unitId;

            // 清空上一单元残留状态，再异步拉取本课已触发记录
            _firedIds.Clear();
            // While this flag is false, ActivateRulesForNode parks its node and
            // HasUnfiredActionOfType queues its callback until FetchFiredIdsAsync finishes.
            _firedIdsLoaded = false;
            // Callbacks queued for the previous unit are dropped without being invoked.
            _onFiredIdsReadyCallbacks = null;
            _nodeVarHistory.Clear();
            _reportedNodes.Clear();
            // Stays false until FetchNodeVarsAsync either succeeds or gets the not-exist code.
            // Until then, snapshot uploads are refused.
            _nodeVarsLoaded = false;
            _pendingActivateNodeId = -1;
            // Resetting the flag lets OnLinkUnitStatusChanged post the first 'played' of this
            // unit.
            _linkUnitStatusReported = false;
            // IsLoaded becomes true before the fetch starts, so ActivateRulesForNode passes its
            // load check at once and then parks on _firedIdsLoaded. The 'never' baseline fired
            // below reaches OnLinkUnitStatusChanged, which ignores every value except 'played'.
            IsLoaded = true;
            // 连麦状态兜底：一课开始 = 初始 never
            EventManager.FireEvent("link.unitStatus", "never");
            // With SkipFiredRecords set, the fetch chain never runs. _nodeVarsLoaded stays false,
            // and the server link status is never read.
            HotLog.Info($"[RuleProxy] 策略包缓存完成 unitId={_unitData.unitId} version={_unitData.unitStrategyVersion}");

            // 调试模式：跳过从服务器拉已触发记录，规则不被延后激活
            if (SkipFiredRecords)
                _firedIdsLoaded = true;
            else
                FetchFiredIdsAsync();
        }

        /// <summary>
        /// Started without being awaited by StoreUnitDataInternal. The three requests run strictly
        /// in sequence, and each result is read from WebAPI.Instance's shared errorCode and
        /// requestedData right after its await. Parked work is only released after all three have
        /// finished.
        /// </summary>
        async FSTask FetchFiredIdsAsync()
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.Name) as AppProxy;
            // Without an AppProxy there is no user id. Nothing is fetched, the fired ids count as
            // loaded with an empty set, and _nodeVarsLoaded stays false.
            if (appProxy == null)
            {
                HotLog.Warn("[RuleProxy] FetchFiredIdsAsync: appProxy 为空");
                _firedIdsLoaded = true;
                return;
            }
            HotLog.Info($"[RuleProxy] FetchFiredIdsAsync 开始 userId={appProxy.UserId} unitId={_activeUnitId}");
            await WebAPI.Instance.RequestRuleFiredRecord(appProxy.UserId, _activeUnitId);
            HotLog.Info($"[RuleProxy] FetchFiredIdsAsync 返回 errorCode={WebAPI.Instance.errorCode} data={(WebAPI.Instance.requestedData == null ? "null" : WebAPI.Instance.requestedData.ToJson())}");
            // A nonzero error code or null data leaves _firedIds empty. In that case, fireOnce
            // rules recorded on the server can fire again in this unit.
            if (WebAPI.Instance.errorCode == 0 && WebAPI.Instance.requestedData != null)
            {
                // requestedData 是 WebAPI 解析好的 data 字段本身；val 是 string，再解析一次
                var ids = ParseFiredIds(WebAPI.Instance.requestedData);
                // The set collapses duplicate ids returned by the server.
                foreach (var id in ids)
                    _firedIds.Add(id);
                HotLog.Info($"[RuleProxy] 已触发记录加载完成，共 {_firedIds.Count} 条: [{string.Join(", ", _firedIds)}]");
            }
            else
            {
                HotLog.Warn($"[RuleProxy] 已触发记录加载失败或无数据 errorCode={WebAPI.Instance.errorCode}");
            }

            // 拉取已走过节点的变量快照（供规则回退引用历史变量，如 scratch.stage.check.startEventLogList）
            await FetchNodeVarsAsync(appProxy.UserId);

            // 拉取整课连麦状态（报 played 过则保持 played，没报过保持 never）
            await FetchLinkUnitStatusAsync(appProxy.UserId);

            // Set only after all three awaits. A node parked during any of them is therefore
            // evaluated with fired ids, node history and link status already in place.
            _firedIdsLoaded = true;
            // 执行等待 FiredIds 完成的回调
            if (_onFiredIdsReadyCallbacks != null)
            {
                // The list is detached before the callbacks run. A callback that calls
                // HasUnfiredActionOfType again sees _firedIdsLoaded as true and answers directly,
                // instead of appending to the list being iterated.
                var cbs = _onFiredIdsReadyCallbacks;
                _onFiredIdsReadyCallbacks = null;
                foreach (var cb in cbs)
                    cb?.Invoke();
            }
            // 补激活：FiredIds 加载期间暂存的 nodeId，此刻已触发记录已就绪，可安全评估规则
            if (_pendingActivateNodeId > 0)
            {
                // Only the most recently parked node survives, because ActivateRulesForNode
                // overwrites _pendingActivateNodeId. A node id of zero or less is never replayed.
                HotLog.Info($"[RuleProxy] FiredIds 加载完成，补激活 pending nodeId={_pendingActivateNodeId}");
                var nodeId = _pendingActivateNodeId;
                // Cleared before the call, so each parked request is activated only once.
                _pendingActivateNodeId = -1;
                ActivateRulesForNodeInternal(nodeId);
            }
        }

        /// <summary>
        /// The outcome decides whether uploads are allowed. Success replaces the history. The
        /// not-exist code means a first visit with an empty history. Any other error leaves
        /// _nodeVarsLoaded false for the rest of the unit.
        /// </summary>
        async FSTask FetchNodeVarsAsync(long userId)
        {
            HotLog.Info($"[RuleProxy] FetchNodeVarsAsync 开始 userId={userId} unitId={_activeUnitId}");
            await WebAPI.Instance.RequestRuleNodeVars(userId, _activeUnitId);
            HotLog.Info($"[RuleProxy] FetchNodeVarsAsync 返回 errorCode={WebAPI.Instance.errorCode} data={(WebAPI.Instance.requestedData == null ? "null" : WebAPI.Instance.requestedData.ToJson())}");
            int result = WebAPI.Instance.errorCode;
            if (result == 0 && WebAPI.Instance.requestedData != null)
            {
                var vars = ParseNodeVars(WebAPI.Instance.requestedData);
                // Replaces the dictionary wholesale, which discards any snapshot taken locally
                // while the request was pending.
                _nodeVarHistory = vars;
                // 根据快照构造已上报节点集合
                _reportedNodes = new HashSet<int>(vars.Keys);
                // 服务器快照加载成功，允许后续节点退出上报
                _nodeVarsLoaded = true;
                // Every node present in the server snapshot counts as already reported, so
                // TryReportNodeVars will not upload for it again in this unit.
                HotLog.Info($"[RuleProxy] 节点变量快照加载完成，共 {_nodeVarHistory.Count} 个节点，已上报节点 [{string.Join(", ", _reportedNodes)}]");
            }
            else if (result == NodeVarsKeyNotExist)
            {
                // key 不存在 = 首次进入，没有任何历史记录。客户端可安全按空记录处理，允许后续上报。
                _nodeVarHistory.Clear();
                // Both collections are emptied so a first visit starts with no history and no
                // reported nodes.
                _reportedNodes.Clear();
                _nodeVarsLoaded = true;
                HotLog.Info($"[RuleProxy] 节点变量快照首次无记录（errorCode={NodeVarsKeyNotExist}），按空记录处理，允许后续上报");
            }
            else
            {
                // 拉取失败，禁止上报以免本地空/残缺快照覆盖已存在的服务器数据
                HotLog.Warn($"[RuleProxy] 节点变量快照加载失败，本 unit 期间禁止上报 errorCode={result}");
            }
        }

        /// <summary>
        /// 按 nodeId 激活规则：只加载对应节点的规则并预填已触发记录。
        /// 已触发记录尚未加载完成时，激活延后到加载完成后执行。
        /// </summary>
        public void ActivateRulesForNode(int nodeId)
        {
            // Only blocks a node whose activation is in progress or parked. A different node id
            // overwrites _activatingNodeId and proceeds. Each finished activation resets the field
            // to -1, so the same node can be activated again later.
            if (_activatingNodeId == nodeId)
            {
                HotLog.Warn($"[RuleProxy] ActivateRulesForNode({nodeId}) 重复调用，忽略");
                return;
            }
            // Precondition: StoreUnitData must have run first. Without it there is no package to
            // take rules from.
            if (!IsLoaded || _unitData == null)
            {
                HotLog.Warn($"[RuleProxy] ActivateRulesForNode({nodeId}) 跳过：策略包未加载");
                return;
            }

            // 切节点前快照（旧节点变量还在，此时快照才准确）
            if (_currentNodeId != nodeId && _currentNodeId != 0)
                OnNodeWillChange?.Invoke();

            // OnNodeWillChange fires just above, only when moving from a real node to a different
            // one, while the old values are still present. On the parked path it fires now, and
            // the actual switch happens later. The mark is set before the parking check, so repeat
            // calls for a parked node are rejected until the fetch chain replays it.
            _activatingNodeId = nodeId;
            // FiredIds 尚未加载（首节点）：此时评估规则会把历史已触发规则误判为未触发。
            // 延后到 FetchFiredIdsAsync 完成后再激活。
            if (!_firedIdsLoaded)
            {
                HotLog.Info($"[RuleProxy] FiredIds 未就绪，nodeId={nodeId} 暂存 pending");
                // A later call for another node made while loading is still running replaces this
                // one. Only the last parked node gets activated.
                _pendingActivateNodeId = nodeId;
                return;
            }
            ActivateRulesForNodeInternal(nodeId);
        }

        /// <summary>
        /// The order of steps matters. First the old node is snapshotted and the ids are switched.
        /// Next the subscriptions are dropped and the service is told the scene exited. Node-level
        /// values are cleared before any new baseline is fired, and only then are rules loaded,
        /// subscribed, seeded and evaluated.
        /// </summary>
        void ActivateRulesForNodeInternal(int nodeId)
        {
            // If CourseProxy is missing, the passed-node check below is skipped and the node's
            // rules are activated anyway.
            var courseProxy = VeryFacade.Instance.RetrieveProxy(CourseProxy.Name) as CourseProxy;

            // 旧节点变量快照已由 OnNodeWillChange 触发完成，这里只保留安全兜底
            int oldNodeId = _currentNodeId;
            // A fallback snapshot under the old id, taken while its values are still present. When
            // oldNodeId is zero, SnapshotCurrentNodeVars returns immediately.
            if (oldNodeId != nodeId)
                SnapshotCurrentNodeVars();

            _currentNodeId = nodeId;
            // The service is told the new node before it unloads the old scene, so any history or
            // node lookups it makes from here on use the new id.
            Service.CurrentNodeId = nodeId;

            UnsubscribeAll();
            Service.OnSceneExit();

            // Read before ClearAllValues wipes it, and fired again right afterwards, so the
            // unit-wide link status survives the switch.
            string linkUnitStatus = EventManager.Get("link.unitStatus");

            // 节点切换时清空节点级变量（保留整课连麦状态）
            if (oldNodeId != 0 && oldNodeId != nodeId)
            {
                EventManager.ClearAllValues();
                // A re-fired 'played' reaches OnLinkUnitStatusChanged. Because of
                // _linkUnitStatusReported, that handler posts at most once per unit.
                EventManager.FireEvent("link.unitStatus", linkUnitStatus);
                HotLog.Info($"[RuleProxy] 节点切换 {oldNodeId}→{nodeId}，清空节点级变量");
            }

            // 该节点已经完成则不再执行规则引擎
            // DebugIgnoreNodePassed=true 跳过此检查，强制激活规则（用于调试）
            if (!DebugIgnoreNodePassed && courseProxy != null && courseProxy.IsCourseNodePassed(nodeId))
            {
                // A passed node keeps no rules subscribed, since the subscriptions were already
                // dropped above. OnNodeActivated is not raised for it.
                HotLog.Info($"[RuleProxy] nodeId={nodeId} 已完成，跳过策略激活");
                _activatingNodeId = -1;
                IsNodeActivated = false;
                return;
            }

            // 日志：服务器实际下发的节点清单（排查节点树拼接/下发问题）
            var nodeIdLog = new List<string>();
            // Walks every chapter and node in the package purely for the log line.
            foreach (var ch in _unitData.chapters)
                foreach (var n in ch.nodes)
                    nodeIdLog.Add($"{n.nodeId}(arr={n.arrangementId})");
            HotLog.Info($"[RuleProxy] ActivateRulesForNode 传入 nodeId={nodeId}，缓存节点: [{string.Join(", ", nodeIdLog)}]");

            // 加载本节点规则 + 其他节点中 scope="lesson"（全局）的规则
            var config = new RuleConfig();

            // May return null for a node the package does not contain. In that case, only
            // lesson-scoped rules from other nodes are loaded.
            var rules = _unitData.GetNodeStrategies(nodeId);
            if (rules != null)
                config.rules.AddRange(rules);

            // 扫描非当前节点的策略，加载 scope="lesson"（全局）的
            foreach (var ch in _unitData.chapters)
            {
                foreach (var n in ch.nodes)
                {
                    if (n.nodeId == nodeId) continue;
                    foreach (var rule in n.strategies)
                    {
                        // The Contains check stops a rule already in the list from being added
                        // twice. Lesson-scoped rules that belong to the current node arrive
                        // through GetNodeStrategies.
                        if (rule.scope == "lesson" && !config.rules.Contains(rule))
                            config.rules.Add(rule);
                    }
                }
            }

            // With no rules, nothing is loaded, subscribed or evaluated, and OnNodeActivated is
            // not raised.
            if (config.rules.Count == 0)
            {
                HotLog.Info($"[RuleProxy] nodeId={nodeId} 无可用规则");
                _activatingNodeId = -1;
                IsNodeActivated = false;
                return;
            }

            Service.LoadRules(config);
            HotLog.Info($"[RuleProxy] nodeId={nodeId} 规则已加载 {config.rules.Count} 条");

            // 同步预填已触发记录（对本节点规则匹配有效）
            Service.PreloadFiredRecords(_firedIds);
            HotLog.Info($"[RuleProxy] nodeId={nodeId} 预填已触发 {_firedIds.Count} 条");

            // Only the variables that CollectActiveVariables reports are subscribed. The set is
            // rebuilt after each fireOnce hit in OnRuleFiredCallback.
            SubscribeVariables();

            // 新节点规则刚加载完、评估前产出场景连麦状态基线 never
            if (ShouldProduceVarIncludingFired("link.sceneStatus"))
                EventManager.FireEvent("link.sceneStatus", "never");
            // 连麦标签：只有规则用到 link.tag 时才产出
            if (Service.IsVarUsed("link.tag"))
            {
                var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.Name) as AppProxy;
                int seq = appProxy?.GetLearningUnit()?.sequence ?? 0;
                bool highPriority = appProxy?.GetLinkPriority() == 1;
                // Example: with sequence 3 and link priority 1, the tag is lesson_tag_3. With any
                // other priority, no AppProxy, or sequence 0, the tag is an empty string.
                string tagVal = (highPriority && seq > 0) ? $"lesson_tag_{seq}" : "";
                EventManager.FireEvent("link.tag", tagVal);
                HotLog.Info($"[RuleProxy] 产出连麦标签 link.tag=[{tagVal}] (seq={seq} highPriority={highPriority})");
            }

            // 节点入口产出 failCount=0 作基线
            if (ShouldProduceVar("scratch.stage.failCount"))
                EventManager.FireEvent("scratch.stage.failCount", "0");

            // Runs once, after every baseline is in place. Later evaluations are driven by
            // OnVarChanged.
            Service.EvalAllRules();
            _activatingNodeId = -1;
            IsNodeActivated = true;
            // Raised only when rules were actually loaded and evaluated.
            OnNodeActivated?.Invoke(nodeId);
        }

        /// <summary>
        /// Accepts either a wrapper that has a data field or the data object itself. The val field
        /// is a string holding a JSON array, so val containing ["r1","r2"] yields r1 and r2. A
        /// parse error is swallowed, and whatever was collected before it is returned.
        /// </summary>
        List<string> ParseFiredIds(JsonData data)
        {
            var result = new List<string>();
            try
            {
                var jd = data.ContainsKey("data") ? data["data"] : data;
                if (jd == null) return result;

                string val = jd.ContainsKey("val") ? jd["val"]?.ToString() : null;
                if (string.IsNullOrEmpty(val)) return result;

                var arr = JsonMapper.ToObject(val);
                for (int i = 0; i < arr.Count; i++)
                    result.Add((string)arr[i]);
            }
            catch { }
            return result;
        }

        /// <summary>
        /// val is a string holding a JSON object keyed by node id text, where each entry is a flat
        /// name-to-value object. For example, {"101":{"a":"1"}} gives node 101 with a=1.
        /// Non-integer keys are skipped and null values become empty strings. An exception returns
        /// the nodes parsed before it.
        /// </summary>
        Dictionary<int, Dictionary<string, string>> ParseNodeVars(JsonData data)
        {
            var result = new Dictionary<int, Dictionary<string, string>>();
            try
            {
                var jd = data.ContainsKey("data") ? data["data"] : data;
                if (jd == null) return result;

                string val = jd.ContainsKey("val") ? jd["val"]?.ToString() : null;
                if (string.IsNullOrEmpty(val)) return result;

                var obj = JsonMapper.ToObject(val);
                foreach (string key in obj.Keys)
                {
                    // JSON 对象 key 为字符串，双端按 nodeId.ToString() 一致
                    if (!int.TryParse(key, out int nodeId)) continue;
                    var nodeVars = new Dictionary<string, string>();
                    var inner = obj[key];
                    if (inner != null)
                    {
                        foreach (string varKey in inner.Keys)
                            nodeVars[varKey] = inner[varKey]?.ToString() ?? string.Empty;
                    }
                    result[nodeId] = nodeVars;
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// 上报当前 unit 全部节点的变量快照（_nodeVarHistory 序列化为 val）
        /// reason: 本次上报触发时机描述（用于日志可读性）
        /// </summary>
        async FSTask FlushNodeVarsAsync(string reason = null)
        {
            // The posted val is the whole history rather than just the node that triggered the
            // call. This is why callers check _nodeVarsLoaded first.
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.Name) as AppProxy;
            if (appProxy == null)
            {
                HotLog.Warn($"[RuleProxy] FlushNodeVarsAsync: appProxy 为空，跳过上报 reason=[{reason}]");
                return;
            }
                
            // { "101": { "key": "val" }, ... }
            var data = new LitJson.JsonData();
            data.SetJsonType(LitJson.JsonType.Object);
            foreach (var node in _nodeVarHistory)
            {
                var vars = new LitJson.JsonData();
                vars.SetJsonType(LitJson.JsonType.Object);
                foreach (var kv in node.Value)
                    vars[kv.Key] = kv.Value;
                // Node ids are written as string keys, matching what ParseNodeVars reads back.
                data[node.Key.ToString()] = vars;
            }
            string val = data.ToJson();
            HotLog.Info($"[RuleProxy] ▶ 上报节点变量快照 reason=[{reason}] userId={appProxy.UserId} unitId={_activeUnitId} nodes={_nodeVarHistory.Count} reportedNodes=[{string.Join(", ", _reportedNodes)}] val={val}");
            // The result code is only logged. A failed post is not retried.
            await WebAPI.Instance.PostRuleNodeVars(appProxy.UserId, _activeUnitId, val);
            HotLog.Info($"[RuleProxy] ◀ 上报节点变量快照完成 reason=[{reason}] errorCode={WebAPI.Instance.errorCode}");
        }

        /// <summary>
        /// Only an exact 'played' changes anything. Any other value, a missing record or an error
        /// leaves the 'never' baseline fired by StoreUnitDataInternal.
        /// </summary>
        async FSTask FetchLinkUnitStatusAsync(long userId)
        {
            HotLog.Info($"[RuleProxy] FetchLinkUnitStatusAsync 开始 userId={userId} unitId={_activeUnitId}");
            await WebAPI.Instance.RequestRuleLinkUnitStatus(userId, _activeUnitId);
            int result = WebAPI.Instance.errorCode;
            HotLog.Info($"[RuleProxy] FetchLinkUnitStatusAsync 返回 errorCode={result} data={(WebAPI.Instance.requestedData == null ? "null" : WebAPI.Instance.requestedData.ToJson())}");
            if (result == 0 && WebAPI.Instance.requestedData != null)
            {
                string raw = ParseLinkUnitStatus(WebAPI.Instance.requestedData);
                if (raw == "played") // 报过 = 本 unit 终态不可逆，直接覆盖兜底 never
                {
                    // The flag is set before FireEvent, so OnLinkUnitStatusChanged treats the
                    // status as already reported and does not post it back to the server.
                    _linkUnitStatusReported = true;
                    EventManager.FireEvent("link.unitStatus", "played");
                    HotLog.Info("[RuleProxy] 整课连麦状态服务器已记为 played，覆盖 never 兜底");
                }
                else
                {
                    HotLog.Info($"[RuleProxy] 整课连麦状态服务器值=[{raw}]，保持 never");
                }
            }
            else
            {
                HotLog.Info($"[RuleProxy] 整课连麦状态无记录或拉取失败 errorCode={result}，保持 never");
            }
        }

        /// <summary>
        /// 解析整课连麦状态数据，返回原始值字符串（无数据返回 null）
        /// 值可能是裸 "played" 或 JSON 对象（{"status":"played",...}）
        /// </summary>
        string ParseLinkUnitStatus(JsonData data)
        {
            // val is either a JSON object with a status field, which returns that field, or
            // anything else, which is returned unchanged. Both {"status":"played"} and a bare
            // played give played. An object without a status field returns its raw JSON text.
            try
            {
                var jd = data.ContainsKey("data") ? data["data"] : data;
                if (jd == null) return null;
                string val = jd.ContainsKey("val") ? jd["val"]?.ToString() : null;
                if (string.IsNullOrEmpty(val)) return null;
                // 兼容 JSON 对象（含 status 字段）与裸字符串
                try
                {
                    var obj = JsonMapper.ToObject(val);
                    if (obj != null && obj.IsObject && obj.ContainsKey("status"))
                        return obj["status"]?.ToString();
                }
                catch { }
                return val;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 整课连麦状态变化：首次置 played 时持久化到服务器（played 一旦置上即本 unit 终态不可逆）。
        /// </summary>
        void OnLinkUnitStatusChanged(string variable, string value)
        {
            // Called for every link.unitStatus change, including the 'never' baselines and the
            // re-fires on node switches.
            if (value != "played") return;
            if (_linkUnitStatusReported) return;
            if (SkipFiredRecords)
            {
                HotLog.Info("[RuleProxy] SkipFiredRecords=true，跳过整课连麦状态上报");
                return;
            }
            // The flag is set before the async post starts, so repeated 'played' events within a
            // unit post only once.
            _linkUnitStatusReported = true;
            HotLog.Info($"[RuleProxy] 整课连麦状态首次置 played，持久化到服务器 unitId={_activeUnitId}");
            FlushLinkUnitStatusAsync();
        }

        async FSTask FlushLinkUnitStatusAsync()
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.Name) as AppProxy;
            if (appProxy == null)
            {
                HotLog.Warn("[RuleProxy] FlushLinkUnitStatusAsync: appProxy 为空，跳过上报");
                return;
            }
            HotLog.Info($"[RuleProxy] ▶ 上报整课连麦状态 userId={appProxy.UserId} unitId={_activeUnitId} val=played");
            await WebAPI.Instance.PostRuleLinkUnitStatus(appProxy.UserId, _activeUnitId, "played");
            HotLog.Info($"[RuleProxy] ◀ 上报整课连麦状态完成 errorCode={WebAPI.Instance.errorCode}");
        }

        /// <summary>
        /// Only fireOnce rules are recorded. Other rules fire without changing _firedIds or the
        /// subscriptions. A rule id missing from Service.Rules is ignored.
        /// </summary>
        void OnRuleFiredCallback(string ruleId)
        {
            var rule = Service.Rules.Find(r => r.id == ruleId);
            HotLog.Info($"[RuleProxy] OnRuleFiredCallback ruleId={ruleId} rule={(rule == null ? "null" : $"found fireOnce={rule.fireOnce}")}");
            if (rule == null || !rule.fireOnce)
                return;

            // Each upload sends the whole set, not just the new id.
            _firedIds.Add(ruleId);
            HotLog.Info($"[RuleProxy] _firedIds 已更新，共 {_firedIds.Count} 条，准备上报");

            // 调试模式：不保存服务端
            if (!SkipFiredRecords)
                FlushFiredIdsAsync();

            // Subscriptions are rebuilt from CollectActiveVariables after the hit, so the watched
            // set follows what the service now reports as active.
            SubscribeVariables();                      // 触发后切到新的变量订阅
            OnActiveVarsChanged?.Invoke();             // 通知连麦代理 varList 可能变了
        }

        /// <summary>
        /// 规则动作执行后埋点上报（coding_strategy_condition_triggered）。
        /// 每次动作执行上报一次；单次触发多个动作的场景即上报多次。
        /// </summary>
        void OnActionExecutedCallback(string ruleId, string actionType, Dictionary<string, string> actionParams)
        {
            // Exceptions are caught and logged so analytics cannot break the action flow. A
            // missing AppProxy or CourseProxy skips the event without logging.
            try
            {
                var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.Name) as AppProxy;
                var courseProxy = VeryFacade.Instance.RetrieveProxy(CourseProxy.Name) as CourseProxy;
                if (appProxy == null || courseProxy == null) return;

                // 公共字段走统一入口
                var props = appProxy.BuildCommonTrackProperties(true);
                courseProxy.FillCommonLearningProperties(props);
                props["strategy_id"] = ruleId ?? string.Empty;
                props["actiontype"] = MapActionType(actionType, actionParams);

                SensorsAnalytics.SensorsDataAPI.Track("coding_strategy_condition_triggered", props);
            }
            catch (Exception ex) { HotLog.Warn($"[RuleProxy] 埋点上报失败: {ex.Message}"); }
        }

        /// <summary>
        /// Order matters: h5.param is tested before the general h5. prefix. For example, im.send
        /// gives IM, radio.play gives radio, h5.param gives parameters and h5.show gives h5. A
        /// guide with guideType ide gives IDEnewbieguide and any other guide gives IMnewbieguide.
        /// Unknown types pass through unchanged, and null or empty gives an empty string.
        /// </summary>
        static string MapActionType(string actionType, Dictionary<string, string> actionParams = null)
        {
            if (string.IsNullOrEmpty(actionType)) return string.Empty;
            if (actionType.StartsWith("im.")) return "IM";                // im.show/im.scroll/im.send/im.congratulation
            if (actionType.StartsWith("radio.")) return "radio";
            if (actionType == "h5.param") return "parameters";            // h5.param 单独映射 parameters
            if (actionType.StartsWith("h5.")) return "h5";                // 其余 h5.show 等映射 h5
            if (actionType == "free_link.queue") return "freephone";
            if (actionType == "link.queue") return "servicephone";
            if (actionType == "guide")
            {
                string gType = null;
                // Missing params or a missing key leaves gType null, which maps to the IM guide.
                actionParams?.TryGetValue("guideType", out gType);
                return gType == "ide" ? "IDEnewbieguide" : "IMnewbieguide";
            }
            if (actionType == "predict") return "predictionnode";
            return actionType;                                              // 其余类型直通
        }

        /// <summary>
        /// Posts the full set as a JSON array string, the same shape ParseFiredIds reads back. The
        /// result code is not checked.
        /// </summary>
        async FSTask FlushFiredIdsAsync()
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.Name) as AppProxy;
            if (appProxy == null)
            {
                HotLog.Warn("[RuleProxy] FlushFiredIdsAsync: appProxy 为空，跳过上报");
                return;
            }
            var arr = new JsonData();
            arr.SetJsonType(JsonType.Array);
            foreach (var id in _firedIds)
                arr.Add(id);
            HotLog.Info($"[RuleProxy] 上报触发记录 userId={appProxy.UserId} unitId={_activeUnitId} ids={arr.ToJson()}");
            await WebAPI.Instance.PostRuleFiredRecord(appProxy.UserId, _activeUnitId, arr.ToJson());
        }

        /// <summary>
        /// 检查当前节点规则是否含 guideType=im 的 guide 动作
        /// </summary>
        public bool HasImGuideAction()
        {
            // Looks only at the current node's own strategies, not the lesson-scoped rules
            // borrowed from other nodes. It ignores whether a rule has already fired.
            if (_unitData == null || _currentNodeId == 0) return false;
            var config = _unitData.GetNodeStrategies(_currentNodeId);
            if (config == null) return false;
            foreach (var rule in config)
            {
                foreach (var action in rule.actions)
                {
                    if (action.type == "guide")
                    {
                        string gType = null;
                        action.@params?.TryGetValue("guideType", out gType);
                        if (gType == "im") return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 当前节点是否还包含未执行过的指定动作类型（fireOnce 且已记录过触发 = 视为已执行）。
        /// 已触发记录尚未加载完成时，回调延后到加载完成后执行。
        /// </summary>
        public void HasUnfiredActionOfType(string actionType, Action<bool> callback)
        {
            // Evaluated when it is called, so a deferred answer reflects the current node and
            // fired ids at the moment loading finishes, not when the question was asked.
            bool result()
            {
                if (_unitData == null || _currentNodeId == 0) return false;
                var config = _unitData.GetNodeStrategies(_currentNodeId);
                if (config == null) return false;
                foreach (var rule in config)
                {
                    // Non-fireOnce rules always count, even if they have fired before.
                    if (rule.fireOnce && _firedIds.Contains(rule.id)) continue;      // 已触发过的 fireOnce 规则跳过
                    foreach (var action in rule.actions)
                        if (action.type == actionType) return true;
                }
                return false;
            }

            if (_firedIdsLoaded)
            {
                callback(result());
                return;
            }
            // _firedIds 尚未加载完（异步），等加载完成再计算
            _onFiredIdsReadyCallbacks ??= new List<Action>();
            // Queued callbacks are drained by FetchFiredIdsAsync once all three fetches have
            // finished.
            _onFiredIdsReadyCallbacks.Add(() => callback(result()));
        }

        /// <summary>
        /// 当前节点退出时调用：快照节点变量并通知规则服务场景退出
        /// </summary>
        public void OnSceneExit()
        {
            // Snapshots under the current id without clearing it. A later activation of a
            // different node takes its fallback snapshot of this node again and overwrites this
            // one.
            SnapshotCurrentNodeVars();
            Service.OnSceneExit();
        }

        /// <summary>
        /// 调试用：清除当前 unit 下全部已触发记录（内存 + 服务器保存），清后规则可重新触发。
        /// 绑定调试面板按钮，线上不调用。
        /// </summary>
        public void DebugClearFiredRecords()
        {
            HotLog.Info($"[RuleProxy] DebugClearFiredRecords: 清除 {_firedIds.Count} 条已触发记录，unitId={_activeUnitId}");
            _firedIds.Clear();
            // Clears both the proxy's set and the service's own records, then posts an empty array
            // so the server copy is emptied too.
            Service.ClearFiredRecords();
            FlushFiredIdsAsync();
        }

        /// <summary>
        /// 出课（订单结束）时调用：立即清空所有内存状态，不能等下一个 unit 拉取时再清。
        /// 否则上一单元的 _nodeVarHistory / _firedIds 会残留，影响当前单元的规则求值。
        /// </summary>
        public void OnLessonExit()
        {
            // _unitData, IsLoaded and _activeUnitId are kept as they are until the next
            // StoreUnitData replaces them.
            Service.OnLessonExit();
            UnsubscribeAll();
            EventManager.Reset();
            // 整课连麦状态订阅随 Reset 一并清掉，这里重新订阅，供后续 unit 持久化 played
            EventManager.Subscribe("link.unitStatus", OnLinkUnitStatusChanged);
            IsNodeActivated = false;
            _firedIds.Clear();
            _firedIdsLoaded = false;
            _nodeVarHistory.Clear();
            _reportedNodes.Clear();
            _nodeVarsLoaded = false;
        }

        /// <summary>
        /// 变量快照取值：scene.event 退出时记为 "end"，其余读取当前值
        /// </summary>
        string SnapshotVarValue(string varName)
        {
            // scene.event is always recorded as 'end' regardless of its live value. A history read
            // of it therefore returns end for any node snapshotted with that variable.
            if (varName == "scene.event") return "end";
            return EventManager.Get(varName);
        }

        /// <summary>
        /// 退出当前节点时快照当前节点运行时变量，保存到 _nodeVarHistory[currentNodeId]。
        /// 包含本节点规则引用的变量，以及其他节点规则引用的本节点变量。
        /// </summary>
        void SnapshotCurrentNodeVars()
        {
            // Own variables with null or empty values are dropped, while variables watched by
            // other nodes are stored even when empty. A name that appears in both sets is stored.
            // Example: own a=5, own b empty and watched c empty gives {a:"5", c:""}.
            if (_currentNodeId == 0) return;
            var varNames = Service.CollectVariables();
            // 跨节点回退变量：其他节点规则引用了本节点的变量也要快照
            var crossNodeVarNames = new HashSet<string>();
            CollectVarsWatchedByOtherNodes(_currentNodeId, crossNodeVarNames);

            var vars = new Dictionary<string, string>();
            foreach (var varName in varNames)
            {
                string val = SnapshotVarValue(varName);
                if (!string.IsNullOrEmpty(val))
                    vars[varName] = val;
            }
            // 跨节点监听变量：无论是否有值都要记录（空值也是一条记录）
            foreach (var varName in crossNodeVarNames)
            {
                string val = SnapshotVarValue(varName) ?? string.Empty;
                vars[varName] = val;
                HotLog.Info($"[RuleProxy] [被监听变量] 节点 {_currentNodeId} 记录 {varName}={(string.IsNullOrEmpty(val) ? "<空>" : val)}");
            }
            // Replaces the node's previous snapshot entirely rather than merging into it.
            _nodeVarHistory[_currentNodeId] = vars;
            HotLog.Info($"[RuleProxy] 节点 {_currentNodeId} 变量快照已保存（内存），共 {vars.Count} 条（自身 {varNames.Count}，被监听 {crossNodeVarNames.Count}）");

            // 调试模式：每次节点退出都上报，不去重
            if (DebugReportOnEveryExit)
            {
                // In the debug mode, this node-exit path does the uploading that TryReportNodeVars
                // skips.
                if (SkipFiredRecords)
                {
                    HotLog.Info($"[RuleProxy] [退出即报] SkipFiredRecords=true，跳过节点 {_currentNodeId} 上报");
                    return;
                }
                if (!_nodeVarsLoaded)
                {
                    // 拉取未成功不上报，避免本地残缺快照覆盖服务器已有数据（PostRuleNodeVars 是覆盖式 upsert）
                    HotLog.Warn($"[RuleProxy] [退出即报] 节点变量快照未成功拉取，跳过上报以保护服务器数据 nodeId={_currentNodeId}");
                    return;
                }
                HotLog.Info($"[RuleProxy] [退出即报] 节点 {_currentNodeId} 退出，上报变量快照（调试模式，不去重）");
                FlushNodeVarsAsync($"退出即报 nodeId={_currentNodeId}");
            }
        }

        /// <summary>
        /// 节点完成信号触发的变量快照上报：
        /// 上报内存中已有的节点变量快照，不做重新快照。
        /// 本 unit 内节点只上报一次：_reportedNodes 已含 nodeId 则跳过。
        /// </summary>
        public void TryReportNodeVars(int nodeId)
        {
            // Uploads only what is already in memory. If the node has not been snapshotted yet,
            // the post carries the other nodes only, and the node still counts as reported.
            if (nodeId <= 0) return;

            if (DebugReportOnEveryExit)
            {
                // 调试模式由退出即报兜底，这里不再重复上报
                HotLog.Info($"[RuleProxy] [节点完成] DebugReportOnEveryExit=true，上报已由退出即报处理，跳过 nodeId={nodeId}");
                return;
            }
            if (SkipFiredRecords)
            {
                HotLog.Info($"[RuleProxy] [节点完成] SkipFiredRecords=true，跳过节点 {nodeId} 变量快照上报");
                return;
            }
            if (!_nodeVarsLoaded)
            {
                // 拉取未成功不上报，避免本地残缺快照覆盖服务器已有数据
                HotLog.Warn($"[RuleProxy] [节点完成] 节点变量快照未成功拉取，跳过上报以保护服务器数据 nodeId={nodeId}");
                return;
            }
            if (_reportedNodes.Contains(nodeId))
            {
                HotLog.Info($"[RuleProxy] [节点完成] 节点 {nodeId} 已上报过，跳过");
                return;
            }
            // Marked before the async post, so a failed upload is not repeated for this node
            // within the unit.
            _reportedNodes.Add(nodeId);
            HotLog.Info($"[RuleProxy] [节点完成] 节点 {nodeId} 完成，上报变量快照（本 unit 已上报 {_reportedNodes.Count} 个节点）");
            FlushNodeVarsAsync($"节点完成 nodeId={nodeId}");
        }

        /// <summary>
        /// 收集其他节点规则条件中引用了 targetNodeId 节点的变量名，加入 vars
        /// </summary>
        void CollectVarsWatchedByOtherNodes(int targetNodeId, HashSet<string> vars)
        {
            // Walks the conditions of every other node, including rules that are not currently
            // loaded. RuleService adds the names that reference targetNodeId, and names already in
            // vars are not counted again.
            if (_unitData == null) return;
            int before = vars.Count;
            foreach (var ch in _unitData.chapters)
            {
                foreach (var n in ch.nodes)
                {
                    if (n.nodeId == targetNodeId) continue;   // 只看其他节点的规则
                    foreach (var rule in n.strategies)
                    {
                        if (rule.condition != null)
                            RuleService.CollectVarsReferencingNode(rule.condition, targetNodeId, vars);
                    }
                }
            }
            int added = vars.Count - before;
            if (added > 0)
                HotLog.Info($"[RuleProxy] 节点 {targetNodeId} 被其他节点监听的变量 {added} 个，纳入快照记录");
        }

        /// <summary>
        /// 产出变量前询问：当前活动规则是否使用该变量，或被其他节点规则回退引用。
        /// </summary>
        public bool ShouldProduceVar(string keyPrefix)
        {
            // First checks the service's active-rule usage, then scans other nodes' conditions for
            // a history reference to this node. With no current node, the scan returns false.
            if (Service.IsActiveVarUsed(keyPrefix)) return true;
            return IsVarWatchedByOtherNodes(_currentNodeId, keyPrefix);
        }

        /// <summary>
        /// 与 ShouldProduceVar 相同，但自身规则判定包含已触发的规则（已加载的规则用到即算）。
        /// </summary>
        public bool ShouldProduceVarIncludingFired(string keyPrefix)
        {
            // IsVarUsed also counts rules that have already fired. This is why the
            // link.sceneStatus baseline is still produced after its rule fires.
            if (Service.IsVarUsed(keyPrefix)) return true;
            return IsVarWatchedByOtherNodes(_currentNodeId, keyPrefix);
        }

        /// <summary>
        /// 检查其他节点规则引用的本节点变量中是否包含匹配 keyPrefix 的变量名
        /// </summary>
        /// <param name="targetNodeId">当前节点 id，用于跳过自己节点的规则</param>
        /// <param name="keyPrefix">变量名前缀</param>
        public bool IsVarWatchedByOtherNodes(int targetNodeId, string keyPrefix)
        {
            // Returns on the first matching condition. With no match, every rule of every other
            // node is scanned.
            if (_unitData == null || targetNodeId == 0) return false;
            foreach (var ch in _unitData.chapters)
            {
                foreach (var n in ch.nodes)
                {
                    if (n.nodeId == targetNodeId) continue;
                    foreach (var rule in n.strategies)
                    {
                        if (rule.condition == null) continue;
                        if (RuleService.ReferencesNodeVarPrefix(rule.condition, targetNodeId, keyPrefix))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 调试：列出当前节点的快照内容，以及其他节点规则监听的本节点变量
        /// 用于排查为什么某个变量没被快照
        /// 用法：切换到目标节点后调用，无参数
        /// </summary>
        public void DebugDumpVarsWatchedByOtherNodes()
        {
            // Reads the live values and the in-memory snapshot side by side without changing
            // either.
            var currentNodeId = _currentNodeId;
            HotLog.Info($"[RuleProxy] ========== 当前节点 {currentNodeId} 被后置节点监听的记录变量 ==========");
            if (_unitData == null || currentNodeId == 0)
            {
                HotLog.Warn($"[RuleProxy] 无法输出：unitData={(_unitData == null ? "null" : "ok")} currentNodeId={currentNodeId}");
                return;
            }

            var ownVars = Service.CollectVariables();
            _nodeVarHistory.TryGetValue(currentNodeId, out var hist);
            if (hist == null || hist.Count == 0)
                HotLog.Info($"[RuleProxy]   [快照] 节点 {currentNodeId} 当前无任何快照内容（内存 _nodeVarHistory 为空）");
            else
                foreach (var kv in hist)
                    HotLog.Info($"[RuleProxy]   [快照] {kv.Key} = {kv.Value}");
            int watchCount = 0;
            // Counts references whose variable the current node's own rules never collect.
            int watchOnlyCount = 0;   // 仅被后置节点监听、本节点自身不使用的变量数

            foreach (var ch in _unitData.chapters)
            foreach (var n in ch.nodes)
            {
                if (n.nodeId == currentNodeId) continue;
                foreach (var rule in n.strategies)
                {
                    if (rule.condition == null) continue;
                    var refs = new HashSet<string>();
                    RuleService.CollectVarsReferencingNode(rule.condition, currentNodeId, refs);
                    foreach (var v in refs)
                    {
                        var nowVal = EventManager.Get(v);
                        string histVal = (hist != null && hist.TryGetValue(v, out var hv)) ? hv : null;
                        bool inOwnRules = ownVars.Contains(v);
                        if (!inOwnRules) watchOnlyCount++;
                        HotLog.Info($"[RuleProxy]   后置节点 {n.nodeId} 规则 {rule.id} 监听变量 {v} "
                            + $"当前值={(string.IsNullOrEmpty(nowVal) ? "<空>" : nowVal)} "
                            + $"快照值={(string.IsNullOrEmpty(histVal) ? "<无>" : histVal)} "
                            + $"本节点自身是否使用={(inOwnRules ? "是" : "否(数据源可能未启动!)")}");
                        // Counted per rule reference, so a variable watched by two rules counts
                        // twice.
                        watchCount++;
                    }
                }
            }
            if (watchCount == 0)
                HotLog.Info($"[RuleProxy]   (无) 没有后置节点监听节点 {currentNodeId} 的变量");
            HotLog.Info($"[RuleProxy] ========== 共 {watchCount} 条监听，其中 {watchOnlyCount} 条仅后置节点监听（数据源由 ShouldProduceVar 启动产值）（节点 {currentNodeId}）==========");
        }

        /// <summary>
        /// RuleService 查询指定节点的历史变量（如 scratch.stage.check.startEventLogList）
        /// </summary>
        string GetHistoryVar(int nodeId, string variable)
        {
            // Returns null both for an unknown node and for a variable missing from that node's
            // snapshot, logging a warning each time. An own variable that was empty at snapshot
            // time was never stored, so it also reads as null.
            if (_nodeVarHistory.TryGetValue(nodeId, out var vars) && vars.TryGetValue(variable, out var val))
                return val;
            HotLog.Warn($"[RuleProxy] GetHistoryVar nodeId={nodeId} variable={variable} 无历史记录");
            return null;
        }

        /// <summary>
        /// 订阅当前活动规则引用的所有变量（直接用 EventManager.Subscribe API）
        /// </summary>
        void SubscribeVariables()
        {
            // Starts from a clean slate, so repeated calls do not stack handlers.
            UnsubscribeAll();
            var vars = Service.CollectActiveVariables();
            foreach (var v in vars)
            {
                EventManager.Subscribe(v, OnVarChanged);
                _subscribedVars.Add(v);
                HotLog.Debug($"[RuleProxy] 订阅变量: {v}");
            }
        }

        /// <summary>
        /// 取消所有变量订阅
        /// </summary>
        void UnsubscribeAll()
        {
            foreach (var v in _subscribedVars)
            {
                EventManager.Unsubscribe(v, OnVarChanged);
            }
            // The set mirrors exactly what SubscribeVariables registered, so it is emptied once
            // those handlers are removed.
            _subscribedVars.Clear();
        }

        /// <summary>
        /// 变量变化回调（通过 EventManager 直接订阅）
        /// </summary>
        void OnVarChanged(string variable, string value)
        {
            HotLog.Debug($"[RuleProxy] 变量变化 {variable}={value}，开始求值");
            // The service re-evaluates its rules from here, and may in turn call
            // OnRuleFiredCallback and OnActionExecutedCallback.
            Service.OnVarChanged(variable, value);
        }

        /// <summary>
        /// Reads the fixed local path and sends the parsed JSON through the same
        /// StoreUnitDataInternal used for server data. A missing file is ignored without logging,
        /// and parse failures are logged as errors.
        /// </summary>
        void TryLoadLocalTestData()
        {
            if (!System.IO.File.Exists(LocalTestJsonPath))
                return;
            try
            {
                var content = System.IO.File.ReadAllText(LocalTestJsonPath);
                var json = JsonMapper.ToObject(content);
                StoreUnitDataInternal(json);
                HotLog.Info($"[RuleProxy] [TEST] 本地测试规则已缓存，等待 ActivateRulesForNode 激活");
            }
            catch (Exception e)
            {
                HotLog.Error($"[RuleProxy] [TEST] 本地规则加载失败: {e.Message}");
            }
        }

    }
}

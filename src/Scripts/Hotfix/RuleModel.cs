/*
 * Parses JSON strategy data with LitJson into rule objects: RuleConfig picks a format,
 * UnitStrategyData walks chapters and then nodes, each NodeStrategyData builds AutoRule instances,
 * and each rule builds its condition and its RuleAction list. Every FromJson clears its own lists
 * before filling them, so calling it again on the same object replaces the data rather than
 * appending to it. Missing keys fall back to the defaults passed to the ReadString, ReadInt,
 * ReadFloat and ReadBool calls. Rules without an id get one made from their position.
 */
using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One action of a rule, with its type and delay plus a flat string map of parameters.
    /// </summary>
    public class RuleAction
    {
        public string type;
        public float delaySeconds;
        public Dictionary<string, string> @params;

        public void FromJson(JsonData json)
        {
            type = json.ReadString("type", string.Empty);
            delaySeconds = json.ReadFloat("delaySeconds", 0f);
            // The map is rebuilt on each call, so parameters from an earlier parse never carry
            // over.
            @params = new Dictionary<string, string>();

            // 读取params子对象
            if (json.ContainsKey("params"))
            {
                // Each value in the params object is stored as its ToString text, and a null value
                // becomes an empty string.
                var pJson = json["params"];
                foreach (string k in pJson.Keys)
                    @params[k] = pJson[k]?.ToString() ?? string.Empty;
            }

            // 顶层直接字段也视为params
            var reserved = new HashSet<string> { "type", "delaySeconds", "params" };
            // Runs after the params object, so a top-level field with the same key overwrites it.
            // For example, params {"x":"1"} with a top-level "x":2 leaves x = "2".
            foreach (string k in json.Keys)
            {
                if (reserved.Contains(k)) continue;
                var v = json[k];
                // Only string, int and double values are copied; booleans, longs, arrays and
                // objects at the top level are skipped.
                if (v != null && (v.GetJsonType() == JsonType.String || v.GetJsonType() == JsonType.Int || v.GetJsonType() == JsonType.Double))
                    @params[k] = v.ToString();
            }
        }
    }

    /// <summary>
    /// A rule with its priority, enabled and fire-once flags, scope, optional condition tree and
    /// ordered actions.
    /// </summary>
    public class AutoRule
    {
        public string id;
        public string name;               // *** 规则名称
        public int priority;
        public bool enabled = true;
        public bool fireOnce = true;
        public string scope = "scene";
        public ConditionNode condition;
        public List<RuleAction> actions = new List<RuleAction>();

        public void FromJson(JsonData json)
        {
            // 兼容 uuid / id 两种字段
            id = json.ReadString("uuid", null) ?? json.ReadString("id", null);
            name = json.ReadString("name", string.Empty);
            scope = json.ReadString("scope", "scene");
            priority = json.ReadInt("priority", 0);
            enabled = json.ReadBool("enabled", true);
            fireOnce = json.ReadBool("fireOnce", true);

            // Stays null when "condition" is absent or null, so code that reads the rule must
            // handle a rule with no condition.
            condition = null;
            if (json.ContainsKey("condition") && json["condition"] != null)
            {
                condition = new ConditionNode();
                condition.FromJson(json["condition"]);
            }

            actions.Clear();
            if (json.ContainsKey("actions"))
            {
                var arr = json["actions"];
                for (int i = 0; i < arr.Count; i++)
                {
                    var a = new RuleAction();
                    a.FromJson(arr[i]);
                    actions.Add(a);
                }
            }
        }
    }

    /// <summary>
    /// The rules of one node, kept in the same order as the JSON array.
    /// </summary>
    public class NodeStrategyData
    {
        public int nodeId;
        public int arrangementId;
        public int version;
        public List<AutoRule> strategies = new List<AutoRule>();

        public void FromJson(JsonData json)
        {
            nodeId = json.ReadInt("nodeId", 0);
            arrangementId = json.ReadInt("arrangementId", 0);
            version = json.ReadInt("version", 0);
            strategies.Clear();
            if (json.ContainsKey("strategies"))
            {
                var arr = json["strategies"];
                for (int i = 0; i < arr.Count; i++)
                {
                    var rule = new AutoRule();
                    rule.FromJson(arr[i]);
                    // A missing or empty id becomes nodeId_index. For example, nodeId 12 at index
                    // 3 gives "12_3".
                    if (string.IsNullOrEmpty(rule.id)) rule.id = $"{nodeId}_{i}";
                    strategies.Add(rule);
                }
            }
        }
    }

    public class ChapterStrategyData
    {
        public int chapterId;
        public List<NodeStrategyData> nodes = new List<NodeStrategyData>();

        public void FromJson(JsonData json)
        {
            chapterId = json.ReadInt("chapterId", 0);
            nodes.Clear();
            if (json.ContainsKey("nodes"))
            {
                var arr = json["nodes"];
                for (int i = 0; i < arr.Count; i++)
                {
                    var nd = new NodeStrategyData();
                    nd.FromJson(arr[i]);
                    nodes.Add(nd);
                }
            }
        }
    }

    /// <summary>
    /// The root of the unit-format table, holding resource-zip metadata and the chapter list.
    /// </summary>
    public class UnitStrategyData
    {
        public int unitId;
        public int unitStrategyVersion;
        public string zipUrl;
        public string zipMd5;
        public int zipSize;
        public List<ChapterStrategyData> chapters = new List<ChapterStrategyData>();

        public void FromJson(JsonData json)
        {
            unitId = json.ReadInt("unitId", 0);
            unitStrategyVersion = json.ReadInt("unitStrategyVersion", 0);

            // When "resourceZip" is missing or null, the three zip fields keep their previous
            // values and are not reset.
            if (json.ContainsKey("resourceZip"))
            {
                var rz = json["resourceZip"];
                if (rz != null)
                {
                    zipUrl = rz.ReadString("zipUrl", string.Empty);
                    zipMd5 = rz.ReadString("zipMd5", string.Empty);
                    zipSize = rz.ReadInt("zipSize", 0);
                }
            }

            chapters.Clear();
            if (json.ContainsKey("chapters"))
            {
                var arr = json["chapters"];
                for (int i = 0; i < arr.Count; i++)
                {
                    var ch = new ChapterStrategyData();
                    ch.FromJson(arr[i]);
                    chapters.Add(ch);
                }
            }
        }

        /// <summary>
        /// Searches chapters in order and then the nodes in each chapter, and returns the first
        /// matching node's own list rather than a copy. It returns null when no node matches.
        /// </summary>
        public List<AutoRule> GetNodeStrategies(int nodeId)
        {
            foreach (var ch in chapters)
            {
                foreach (var nd in ch.nodes)
                {
                    if (nd.nodeId == nodeId) return nd.strategies;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// 规则配置 (运行时聚合后的所有规则集合)
    /// 兼容两种格式:
    ///  1) 单元条件策略表 (含 unitId)
    ///  2) 扁平列表 { "rules": [...] }
    /// </summary>
    public class RuleConfig
    {
        public List<AutoRule> rules = new List<AutoRule>();

        public void FromJson(JsonData json)
        {
            rules.Clear();
            // A null input leaves the list empty.
            if (json == null) return;

            // ---- 单元条件策略表 ----
            if (json.ContainsKey("unitId"))
            {
                // The presence of "unitId" selects this format, and it wins even when a "rules"
                // key is also present.
                var unitData = new UnitStrategyData();
                unitData.FromJson(json);

                foreach (var ch in unitData.chapters)
                {
                    foreach (var nd in ch.nodes)
                    {
                        // Rules are flattened in chapter, node and array order, and they keep the
                        // node-based ids given while parsing.
                        rules.AddRange(nd.strategies);
                    }
                }
                return;
            }

            // ---- 扁平列表 ----
            if (json.ContainsKey("rules"))
            {
                // Array order is kept here as well; priority does not reorder the rules.
                var arr = json["rules"];
                for (int i = 0; i < arr.Count; i++)
                {
                    var r = new AutoRule();
                    r.FromJson(arr[i]);
                    // Flat-list rules without an id get "rule_" plus their index, for example
                    // "rule_0".
                    if (string.IsNullOrEmpty(r.id)) r.id = $"rule_{i}";
                    rules.Add(r);
                }
            }
        }
    }
}

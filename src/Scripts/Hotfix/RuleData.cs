/*
 * Parses rule condition trees from LitJson data. ConditionNode.FromJson fills one node, recurses
 * into the "children" array and the single "child" object, and reads an optional scope through
 * NodeScope.FromJson. Missing keys leave empty strings, zeros, nulls or empty lists.
 */
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class NodeScope
    {
        public int unitId;
        public int chapterId;
        public int nodeId;
        public int senseObjectId;

        public static NodeScope FromJson(JsonData json)
        {
            // Null or None-typed JSON yields a null scope, which ConditionNode keeps as
            // "unspecified"; missing fields inside a present scope read as 0.
            if (json == null || json.GetJsonType() == JsonType.None) return null;
            return new NodeScope
            {
                unitId          = json.ReadInt("unitId", 0),
                chapterId       = json.ReadInt("chapterId", 0),
                nodeId          = json.ReadInt("nodeId", 0),
                senseObjectId   = json.ReadInt("senseObjectId", 0),
            };
        }
    }

    public class ConditionNode
    {
        /// <summary>
        /// 节点类型
        /// </summary>
        public string type;

        /// <summary>
        /// 参与比较的变量名
        /// </summary>
        public string variable;

        /// <summary>
        /// 比较运算符（对应 JSON 中的 operator）
        /// </summary>
        public string op;

        /// <summary>比较用的值（布尔值转为 "true"/"false"）</summary>
        public string value;

        /// <summary>
        /// 单个子节点（对应 JSON 中的 child 对象）
        /// </summary>
        public ConditionNode child;

        /// <summary>多值列表</summary>
        public List<string> values = new List<string>();

        /// <summary>范围最小值</summary>
        public string min;

        /// <summary>范围最大值</summary>
        public string max;

        /// <summary>scope 域：条件判断所在的单元/章节/节点（未指定时为 null）</summary>
        public NodeScope scope;

        /// <summary>
        /// The lists start empty and FromJson only appends to them, so calling FromJson twice on
        /// the same node duplicates children and values.
        /// </summary>
        public List<ConditionNode> children = new List<ConditionNode>();

        public void FromJson(JsonData json)
        {
            type     = json.ReadString("type", string.Empty);
            variable = json.ReadString("variable", string.Empty);
            op       = json.ReadString("operator", string.Empty);

            // Each element is parsed recursively into a fresh node, so nesting depth follows the
            // JSON.
            if (json.ContainsKey("children"))
            {
                var childrenJson = json["children"];
                for (int i = 0; i < childrenJson.Count; i++)
                {
                    ConditionNode newNode = new ConditionNode();
                    newNode.FromJson(childrenJson[i]);
                    children.Add(newNode);
                }
            }

            if (json.ContainsKey("child") && json["child"] != null)
            {
                child = new ConditionNode();
                child.FromJson(json["child"]);
            }

            if (json.ContainsKey("value") && json["value"] != null)
            {
                var jd = json["value"];
                // Non-boolean values use JsonData.ToString, so a number 5 becomes "5".
                value = jd.GetJsonType() == JsonType.Boolean ? ((bool)jd ? "true" : "false") : jd.ToString();
            }

            if (json.ContainsKey("values") && json["values"] != null)
            {
                var valArr = json["values"];
                for (int i = 0; i < valArr.Count; i++) values.Add(valArr[i]?.ToString() ?? string.Empty);
            }

            // Unlike type, variable and op, which default to empty strings, min and max stay null
            // when their keys are absent.
            min  = json.ContainsKey("min")  ? json["min"]?.ToString()  : null;
            max  = json.ContainsKey("max")  ? json["max"]?.ToString()  : null;
            scope = json.ContainsKey("scope") ? NodeScope.FromJson(json["scope"]) : null;
        }
    }
}

/*
 * Parses a LitJson object into question rules and bonus rules, and answers weight and coin lookups
 * on them. The root's FromJson hands each element of the questionRuleCfgs and bonusRuleCfgs arrays
 * to that type's own FromJson. QuestionRuleCfg passes its behaviorWeights object on to
 * BehaviorWeights.FromJson. A section the null check finds missing leaves its list or dictionary
 * null rather than empty, and each lookup method treats that null as no match. Weight lookups fall
 * back to 1.0, so an unlisted difficulty or level leaves a product unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 规则配置根对象
    /// </summary>
    public class RuleConfigRoot
    {
        public List<QuestionRuleCfg> questionRuleCfgs { get; set; }
        public List<BonusRuleCfg> bonusRuleCfgs { get; set; }

        /// <summary>
        /// 根据优化类型获取奖励规则
        /// </summary>
 public BonusRuleCfg GetBonusRuleByType(string ruleType)
        {
            // Returns null both for an empty rule type and when no bonusRuleCfgs list was parsed,
            // so callers cannot tell the two cases apart.
            if (string.IsNullOrEmpty(ruleType) || bonusRuleCfgs == null)
            {
                return null;
            }

            // The string comparison is exact and ordinal. When several entries share a ruleType,
            // the earliest one in the JSON array wins. An entry parsed without a ruleType holds
            // null and never matches, because an empty argument has already returned above.
            return bonusRuleCfgs.FirstOrDefault(cfg => cfg.ruleType == ruleType);
        }
        /// <summary>
        /// 从JSON解析RuleConfigRoot
        /// </summary>
        public static RuleConfigRoot FromJson(LitJson.JsonData jsonData)
        {
            if (jsonData == null)
                return null;

            var root = new RuleConfigRoot();

            // 解析题目规则
            if (jsonData["questionRuleCfgs"] != null)
            {
                // A present but empty array yields an empty list, while a section that fails the
                // null check leaves the list null.
                root.questionRuleCfgs = new List<QuestionRuleCfg>();
                foreach (LitJson.JsonData questionCfgJson in jsonData["questionRuleCfgs"])
                {
                    root.questionRuleCfgs.Add(QuestionRuleCfg.FromJson(questionCfgJson));
                }
            }

            // 解析奖励规则
            if (jsonData["bonusRuleCfgs"] != null)
            {
                root.bonusRuleCfgs = new List<BonusRuleCfg>();
                foreach (LitJson.JsonData bonusCfgJson in jsonData["bonusRuleCfgs"])
                {
                    root.bonusRuleCfgs.Add(BonusRuleCfg.FromJson(bonusCfgJson));
                }
            }

            return root;
        }
    }

    /// <summary>
    /// 题目规则配置
    /// </summary>
    public class QuestionRuleCfg
    {
        public string questionType { get; set; }
        public string ruleType { get; set; }
        public Dictionary<string, double> difficultyWeights { get; set; }
        public BehaviorWeights behaviorWeights { get; set; }

        /// <summary>
        /// 获取指定难度的权重倍率（用于爱心+金币推导）
        /// </summary>
        public double GetDifficultyWeight(int difficulty)
        {
            // Keys are strings, so difficulty 3 is looked up as "3". With difficultyWeights {"3":
            // 1.5} this returns 1.5, while difficulty 4 or a null dictionary returns 1.0.
            if (difficultyWeights != null && difficultyWeights.TryGetValue(difficulty.ToString(), out var weight))
            {
                return weight;
            }
            return 1.0;
        }

        /// <summary>
        /// These initial values stay only when FromJson finds no value for the key. A value that is
        /// present is read through ReadDouble with a fallback of 0.
        /// </summary>
        public double baseCoin { get; set; } = 5.0;
        public double baseWeight { get; set; } = 1.0;

        /// <summary>
        /// 从JSON解析QuestionRuleCfg
        /// </summary>
        public static QuestionRuleCfg FromJson(LitJson.JsonData jsonData)
        {
            if (jsonData == null)
                return null;

            var cfg = new QuestionRuleCfg();

            if (jsonData["questionType"] != null)
                cfg.questionType = jsonData.ReadString("questionType");

            if (jsonData["ruleType"] != null)
                cfg.ruleType = jsonData.ReadString("ruleType");

            if (jsonData["baseCoin"] != null)
                cfg.baseCoin = jsonData.ReadDouble("baseCoin", 0);

            if (jsonData["baseWeight"] != null)
                cfg.baseWeight = jsonData.ReadDouble("baseWeight", 0);

            // 解析难度权重
            if (jsonData["difficultyWeights"] != null)
            {
                cfg.difficultyWeights = new Dictionary<string, double>();
                var weightsJson = jsonData["difficultyWeights"];
                foreach (var key in weightsJson.Keys)
                {
                    // Each value is converted through its string form and double.Parse, so a
                    // non-numeric entry throws FormatException and the whole FromJson call fails.
                    cfg.difficultyWeights[key] = double.Parse(weightsJson[key].ToString());
                }
            }

            // 解析行为权重（可选）
            if (jsonData["behaviorWeights"] != null)
            {
                cfg.behaviorWeights = BehaviorWeights.FromJson(jsonData["behaviorWeights"]);
            }

            return cfg;
        }
    }

    /// <summary>
    /// 行为权重配置（展开为独立字段，JSON 驱动）
    /// </summary>
    public class BehaviorWeights
    {
        /// <summary>
        /// FromJson assigns all four fields unconditionally, so these defaults hold only for
        /// instances built directly. A parsed instance gets whatever ReadDouble returns, with 0
        /// passed as its fallback.
        /// </summary>
        public double baseWeight { get; set; } = 1.0;
        public double withinHalfOnHourWeight { get; set; } = 2.0;
        public double firstTryPassWeight { get; set; } = 1.2;
        public double allCorrectWeight { get; set; } = 1.2;

        /// <summary>
        /// 转换为JSON对象（用于日志上报）
        /// </summary>
        public LitJson.JsonData ToJson()
        {
            var jsonData = new LitJson.JsonData();
            // The keys are the same four names that FromJson reads.
            jsonData["baseWeight"] = baseWeight;
            jsonData["withinHalfOnHourWeight"] = withinHalfOnHourWeight;
            jsonData["firstTryPassWeight"] = firstTryPassWeight;
            jsonData["allCorrectWeight"] = allCorrectWeight;
            return jsonData;
        }

        /// <summary>
        /// 转换为JSON字符串（用于日志上报）
        /// </summary>
        public string ToJsonString()
        {
            // The inner ToJson builds the JsonData object, and LitJson's own ToJson then
            // serializes it to a JSON string.
            return ToJson().ToJson();
        }

        /// <summary>
        /// 从JSON反序列化
        /// </summary>
        public static BehaviorWeights FromJson(LitJson.JsonData jsonData)
        {
            if (jsonData == null)
                return null;

            var weights = new BehaviorWeights();
            weights.baseWeight = jsonData.ReadDouble("baseWeight", 0);
            weights.withinHalfOnHourWeight = jsonData.ReadDouble("withinHalfOnHourWeight", 0);
            weights.firstTryPassWeight = jsonData.ReadDouble("firstTryPassWeight", 0);
            weights.allCorrectWeight = jsonData.ReadDouble("allCorrectWeight", 0);
            return weights;
        }
    }

    /// <summary>
    /// 奖励优化配置
    /// </summary>
    public class BonusRuleCfg
    {
        public string ruleType { get; set; }
        /// <summary>
        /// There are no initial values here, unlike QuestionRuleCfg. A config parsed without
        /// baseCoin or baseWeight keeps 0, and GetCoin then returns 0 for every level.
        /// </summary>
        public double baseCoin { get; set; }
        public double baseWeight { get; set; }
        public Dictionary<string, double> itemsWeights { get; set; }

        /// <summary>
        /// 获取物品权重（用于爱心+金币推导）
        /// </summary>
        public double GetItemWeight(string bonusLevel)
        {
            // GetCoin calls this with the level's decimal string. With baseCoin 10, baseWeight 2
            // and itemsWeights {"2": 1.5}, GetCoin(2) gives 10 × 1.5 × 2 = 30. GetCoin(5) has no
            // entry, so it gives 10 × 1.0 × 2 = 20.
            if (itemsWeights != null && itemsWeights.TryGetValue(bonusLevel, out var weight))
            {
                return weight;
            }
            return 1.0; // 默认权重
        }

        /// <summary>
        /// 计算金币数量
        /// </summary>
        public double GetCoin(int level)
        {
            // 金币数 = baseCoin * itemWeight * baseWeight
            return baseCoin * GetItemWeight(level.ToString()) * baseWeight; 
        }

        /// <summary>
        /// 从JSON解析BonusRuleCfg
        /// </summary>
        public static BonusRuleCfg FromJson(LitJson.JsonData jsonData)
        {
            if (jsonData == null)
                return null;

            var cfg = new BonusRuleCfg();

            // Without a ruleType the config still joins bonusRuleCfgs, but GetBonusRuleByType can
            // never return it.
            if (jsonData["ruleType"] != null)
                cfg.ruleType = jsonData.ReadString("ruleType");

            if (jsonData["baseCoin"] != null)
                cfg.baseCoin = jsonData.ReadDouble("baseCoin", 0);

            if (jsonData["baseWeight"] != null)
                cfg.baseWeight = jsonData.ReadDouble("baseWeight", 0);

            // 解析物品权重
            if (jsonData["itemsWeights"] != null)
            {
                cfg.itemsWeights = new Dictionary<string, double>();
                var itemsJson = jsonData["itemsWeights"];
                foreach (var key in itemsJson.Keys)
                {
                    // Parsed the same way as QuestionRuleCfg's difficulty weights, through the
                    // string form and then double.Parse, so a non-numeric value throws.
                    cfg.itemsWeights[key] = double.Parse(itemsJson[key].ToString());
                }
            }

            return cfg;
        }
    }
}

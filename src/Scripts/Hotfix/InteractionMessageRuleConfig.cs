/*
 * Parses the interaction rules for one step of a lesson. The root holds question details and a
 * list of rules read from "ruleList". Each rule keeps its raw JSON and an id, and builds a
 * MesssageCondition from a free-text "conditions" string by looking for key:number pairs with
 * regular expressions. InteractionMessage reads a single message and its feedback strings. None of
 * the FromJson methods fill a rule's messages list or set its triggered flag.
 */
using LitJson;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class InteractionMessage
    {
        public int id;
        public int number;
        public int delayTime;
        public int isRemind;
        public string[] feedbackInfo;

        public void FromJson(JsonData jsonData)
        {
            id = jsonData.ReadInt("id");
            number = jsonData.ReadInt("number");
            delayTime = jsonData.ReadInt("delayTime");
            isRemind = jsonData.ReadInt("isRemind");
            // feedbackInfo stays null when the key is missing. Each element becomes its ToString
            // text, and an element that is not JsonData becomes a null entry.
            if (jsonData.ContainsKey("feedbackInfo"))
            {
                var xx = jsonData["feedbackInfo"];
                if (xx != null)
                {
                    feedbackInfo = new string[xx.Count];
                    int index = 0;
                    foreach (var x in xx)
                    {
                        feedbackInfo[index++] = (x as JsonData)?.ToString();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fields that default to None or -1 mean "not checked", as their doc comments say.
    /// stayInIdeTime, runCodeTimes and findErrorCount default to 0 instead.
    /// </summary>
    public class MesssageCondition
    {
        public int stayInIdeTime;//停留时间，单位：秒数
        public int runCodeTimes;//运行代码次数
        public int findErrorCount;//默认 EN 有三个编译错误。只有小于 3 个代表有找到错误
        public eStayInIDE stayInIDE = eStayInIDE.None;
        /// <summary>
        /// 进入编辑器时运行状态，none是表示不关心
        /// </summary>
        public eRunCode runCode = eRunCode.None;
        /// <summary>
        ///提交的次数：-1不考虑，0代表提交1次，大于0代表提交多次
        /// </summary>
        public int submitCount = -1;
        /// <summary>
        ///次数：-1不考虑，0代表点击1次，大于0代表点击多次
        /// </summary>
        public int clickCount = -1;
    }

    public class InteractionMessageOneRule
    {
        public int id;
        public List<InteractionMessage> messages;
        /// <summary>
        /// The condition always exists, even for a rule with no conditions text, so readers never
        /// see null here.
        /// </summary>
        public MesssageCondition condition = new MesssageCondition();
        public bool triggered;
        /// <summary>
        /// 消息的源数据
        /// </summary>
        public JsonData sourceData;

        public void FromJson(JsonData jsonData)
        {
            sourceData = jsonData;
            id = jsonData.ReadInt("id");
            // A missing or empty conditions string leaves every condition field at its default.
            var conditionString = jsonData.ReadString("conditions");
            if (!string.IsNullOrEmpty(conditionString))
            {
                //examples: get(ruleId=11,condition=(number/count,examSetting/ret/cnt,result,clicked:8,residenceTime:120),
                //get(ruleId=12,condition=(clicked:7,clickCount:2))
                string pattern = @"clicked:(\d+)";
                Regex regex = new Regex(pattern);
                Match match = regex.Match(conditionString);
                if (match.Success)
                {
                    string constant = match.Groups[1].Value; // 提取括号内的常量
                    // Enum.Parse takes the digits as the numeric value, so clicked:8 gives value 8
                    // even if no member is defined for it. Digits too large for the enum type
                    // throw instead.
                    condition.stayInIDE = (eStayInIDE) System.Enum.Parse(typeof(eStayInIDE), constant);
                }

                pattern = @"residenceTime:(\d+)";
                regex = new Regex(pattern);
                match = regex.Match(conditionString);
                if (match.Success)
                {
                    string time = match.Groups[1].Value; // 提取括号内的常量
                    // This is in seconds. If parsing fails, for example on overflow, TryParse
                    // writes 0.
                    int.TryParse(time, out condition.stayInIdeTime);
                }

                pattern = @"result:(\d+)";
                regex = new Regex(pattern);
                match = regex.Match(conditionString);
                if (match.Success)
                {
                    string constant = match.Groups[1].Value;
                    // This maps the same way as clicked: result:2 gives eRunCode value 2.
                    condition.runCode = (eRunCode) System.Enum.Parse(typeof(eRunCode), constant);
                }

                pattern = @"number:(\d+)";
                regex = new Regex(pattern);
                match = regex.Match(conditionString);
                if (match.Success)
                {
                    string constant = match.Groups[1].Value;
                    int.TryParse(constant, out condition.runCodeTimes);
                }

                pattern = @"submitCount:(\d+)";
                regex = new Regex(pattern);
                match = regex.Match(conditionString);
                if (match.Success)
                {
                    string constant = match.Groups[1].Value;
                    // When the key is present, it overwrites the -1 default. submitCount:0 means
                    // one submission.
                    int.TryParse(constant, out condition.submitCount);
                }
                
                pattern = @"clickCount:(\d+)";
                regex = new Regex(pattern);
                match = regex.Match(conditionString);
                if (match.Success)
                {
                    string constant = match.Groups[1].Value;
                    // In the second example, clickCount:2 sets 2, which means several clicks by
                    // the field's rule.
                    int.TryParse(constant, out condition.clickCount);
                }

                pattern = @"findErrorCount:(\d+)";
                regex = new Regex(pattern);
                match = regex.Match(conditionString);
                if (match.Success)
                {
                    string constant = match.Groups[1].Value;
                    // Per the field's comment, a value below 3 means that some of the default
                    // errors were found.
                    int.TryParse(constant, out condition.findErrorCount);
                }
            }
        }
    }

    /// <summary>
    /// 一张环节的所有规则信息
    /// </summary>
    public class InteractionMessageRuleConfig
    {
        public int nodeId;
        public int teacherId;
        public int chapterId;
        public int questionId;
        public int questionSequence;
        public string questionType;
        public string questionName;
        public List<InteractionMessageOneRule> rules = new List<InteractionMessageOneRule>();

        public void FromJson(JsonData jsonData)
        {
            nodeId = jsonData.ReadInt("nodeId");
            // The teacher id comes from the "accountId" key.
            teacherId = jsonData.ReadInt("accountId");
            chapterId = jsonData.ReadInt("chapterId");
            questionId = jsonData.ReadInt("questionId");
            questionSequence = jsonData.ReadInt("questionSequence");
            questionType = jsonData.ReadString("questionType");
            questionName = jsonData.ReadString("questionName");
            if (jsonData.ContainsKey("ruleList"))
            {
                // Rules are appended, not replaced, so calling FromJson twice on one instance
                // duplicates every rule.
                foreach (JsonData fact in jsonData["ruleList"])
                {
                    InteractionMessageOneRule rule = new InteractionMessageOneRule();
                    rule.FromJson(fact);
                    rules.Add(rule);
                }
            }
        }
    }
}

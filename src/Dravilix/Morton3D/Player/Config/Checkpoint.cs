/*
 * Builds a level configuration from an IConfig: pass and fail rules, scoring thresholds, and a
 * graph of start, end and question nodes joined by edges, plus optional hint boxes and groups. The
 * Checkpoint constructor reads scalar settings with fallback defaults and parses the two rule
 * enums from strings. It hands each array entry to the node factory or to the edge, tip and group
 * constructors, which read their own keys from the sub-config. Everything is read once at
 * construction; the objects expose public fields and hold no further logic.
 */
using System.Linq;
using System;
using UnityEngine;
using static Dravilix.Morton3D.Player.Config.Checkpoint;

namespace Dravilix.Morton3D.Player.Config
{
    /// <summary>
    /// 关卡系统配置
    /// </summary>
    public class Checkpoint
    {
        /// <summary>
        /// 通关规则类型
        /// </summary>
        public enum PassType
        {
            /// <summary>
            /// 倒计时，当倒计时结束后到达结束节点，即为通关 
            /// </summary>
            LIMIT_TIME,

            /// <summary>
            /// 有限次，根据 targetRightNum 答对次数，如果对的次数小于 reachRightNum 则判定为不通关。
            /// </summary>
            LIMIT_NUMBER,

            /// <summary>
            /// 连续正确，根据 targetRightNum 连续答对数，如果对的次数小于 reachRightNum 则判定为不通关。
            /// </summary>
            CONTINUOUS_RIGHT_NUMBER,

            /// <summary>
            /// 升级，依据 upGradeStarBaseNum 每回答对 upGradeStarWrongNum 道题，就会升级一颗星，5 颗星为通关。
            /// </summary>
            UPGRADE,

            /// <summary>
            /// 无规则
            /// </summary>
            NO_RULE
        }

        /// <summary>
        /// 不通关判定方式
        /// </summary>
        public enum NoPassType
        {
            /// <summary>
            /// 无规则
            /// </summary>
            NO_RULE,

            /// <summary>
            /// 连续回答错误次数，根据 noPassCondition 来判断不通关
            /// </summary>
            CONTINUOUS_WRONG_NUMBER,
        }

        /// <summary>
        /// 关卡编号
        /// </summary>
        public int id;

        /// <summary>
        /// 自定义关卡的key
        /// </summary>
        public string key;

        /// <summary>
        /// 关卡名称
        /// </summary>
        public string name;

        /// <summary>
        /// 通关规则
        /// </summary>
        public PassType passType = PassType.NO_RULE;

        /// <summary>
        /// 倒计时时间（单位：秒）
        /// </summary>
        public float limitTime = 0;

        /// <summary>
        /// 需要答对的目标题目数量
        /// </summary>
        public int targetRightNum;

        /// <summary>
        /// 通关需要答对的最小次数（仅在有限次或者连续正确方式下生效）
        /// </summary>
        public int reachRightNum;

        /// <summary>
        /// 升级基础值（答对多少道题升级一颗星星）
        /// </summary>
        public int upGradeStarBaseNum;

        /// <summary>
        /// 升级难度（答错多少道题降低一颗星星）
        /// </summary>
        public int upGradeStarWrongNum;

        /// <summary>
        /// 不通关判定方式
        /// </summary>
        public NoPassType noPassType = NoPassType.NO_RULE;

        /// <summary>
        /// 不通关计数（例如连续错几次则不通过，或者多少次错误题目后不通过）
        /// </summary>
        public int noPassCondition;

        /// <summary>
        /// 总共可以做题的次数（新增的规则，_2022.11.21，目前只有【连续正确】模式中才使用了此参数
        /// </summary>
        public int errorCount;

        /// <summary>
        /// 关卡难度
        /// </summary>
        public int difficulty;

        /// <summary>
        /// 关卡描述
        /// </summary>
        public string description;

        /// <summary>
        /// 关卡节点组成：开始节点，结束节点，问题节点
        /// </summary>
        public CheckpointNode[] nodes;

        /// <summary>
        /// 关卡路线组成：节点A->节点B 通过节点A完成题目跳转到节点B
        /// </summary>
        public CheckpointEdge[] edges;

        /// <summary>
        /// 提示框
        /// </summary>
        public AssistTip[] assistTips;

        /// <summary>
        /// 组
        /// </summary>
        public Group[] groups;


        /// <summary>
        /// Initialized empty and re-read from config at the end of the constructor, again with an
        /// empty default.
        /// </summary>
        public string writeCheckpointType = "";

        public Checkpoint(IConfig config)
        {
            // A missing checkpointId yields -1.
            id = config.ReadInt("checkpointId", -1);
            key = config.ReadString("checkpointKey");
            name = config.ReadString("name");
            // passType keeps its NO_RULE initializer when the key is absent or empty. Enum.Parse
            // is case-sensitive here, so a value like "upgrade" throws, is logged, and also falls
            // back to NO_RULE.
            if (config.Has("passType"))
            {
                var passTypeString = config.ReadString("passType");
                if (!string.IsNullOrEmpty(passTypeString))
                {
                    try
                    {
                        passType = (PassType) Enum.Parse(typeof(PassType), passTypeString);
                    }
                    catch (Exception ex)
                    {
                        Debug.Log("Error=>" + ex);
                        passType = PassType.NO_RULE;
                    }
                }
            }
            // Read as an integer and stored as float seconds, defaulting to 30.
            limitTime = config.ReadInt("limitTime", 30);
            // Defaults when keys are missing: 6 target right answers, 2 required right answers,
            // and 1 for both star upgrade values.
            targetRightNum = config.ReadInt("targetRightNum", 6);
            reachRightNum = config.ReadInt("reachRightNum", 2);
            upGradeStarBaseNum = config.ReadInt("upGradeStarBaseNum", 1);
            upGradeStarWrongNum = config.ReadInt("upGradeStarWrongNum", 1);
            // Same fallback scheme as passType: an absent, empty or unparsable value leaves or
            // resets noPassType to NO_RULE.
            if (config.Has("noPassType"))
            {
                var noPassTypeString = config.ReadString("noPassType");
                if (!string.IsNullOrEmpty(noPassTypeString))
                {
                    try
                    {
                        noPassType = (NoPassType) Enum.Parse(typeof(NoPassType), noPassTypeString);
                    }
                    catch (Exception ex)
                    {
                        Debug.Log("Error=>" + ex);
                        noPassType = NoPassType.NO_RULE;
                    }
                }
            }
            // Defaults: noPassCondition 2, errorCount 3, difficulty 1, and an empty description.
            noPassCondition = config.ReadInt("noPassCondition", 2);
            errorCount = config.ReadInt("errorCount", 3);
            difficulty = config.ReadInt("difficulty", 1);
            description = config.ReadString("description", "");
            // CheckpointNode.Build turns each entry into its concrete subclass, keyed on nodeType;
            // nodes and edges are read unconditionally, unlike tips and groups.
            nodes = config.ReadArray("nodes").Select(i => CheckpointNode.Build(i)).ToArray();
            // Edges hold node ids in from/to, not references, so following a route means matching
            // them against each node's id.
            edges = config.ReadArray("edges").Select(i =>
            {
                var edge = new CheckpointEdge(i);

                return edge;
            }).ToArray();

            // When the key is absent, assistTips stays null rather than empty, so callers must
            // null-check it; groups below behaves the same way.
            if (config.Has("assistTips"))
            {
                assistTips = config.ReadArray("assistTips").Select(i =>
                {
                    var tip = new AssistTip(i);

                    return tip;
                }).ToArray();
            }

            if (config.Has("groups"))
            {
                groups = config.ReadArray("groups").Select(i =>
                {
                    var g = new Group(i);

                    return g;
                }).ToArray();
            }

            writeCheckpointType = config.ReadString("writeCheckpointType", "");
        }
    }

    /// <summary>
    /// 关卡节点
    /// </summary>
    public abstract class CheckpointNode
    {
        /// <summary>
        /// 节点编号
        /// </summary>
        public int id;

        /// <summary>
        /// 题目编号
        /// </summary>
        public readonly int questionId;

        /// <summary>
        /// questionId stays 0 when the key is absent; being readonly, it can be set only here.
        /// </summary>
        protected CheckpointNode(IConfig config)
        {
            id = config.ReadInt("id");

            if (config.Has("questionId"))
            {
                questionId = config.ReadInt("questionId");
            }
        }

        /// <summary>
        /// Factory keyed on the exact nodeType string; any value other than "Start", "End" or
        /// "Question" matches no arm, so the switch expression throws SwitchExpressionException.
        /// </summary>
        public static CheckpointNode Build(IConfig config)
        {
            var nodeType = config.ReadString("nodeType");

            return nodeType switch
            {
                "Start" => new CheckpointStartNode(config),
                "End" => new CheckpointEndNode(config),
                "Question" => new CheckpointQuestionNode(config)
            };
        }
    }

    /// <summary>
    /// 开始节点
    /// </summary>
    public class CheckpointStartNode : CheckpointNode
    {
        public CheckpointStartNode(IConfig config) : base(config) { }
    }

    /// <summary>
    /// 结束节点
    /// </summary>
    public class CheckpointEndNode : CheckpointNode
    {
        public CheckpointEndNode(IConfig config) : base(config) { }
    }

    /// <summary>
    /// 题目节点
    /// </summary>
    public class CheckpointQuestionNode : CheckpointNode
    {
        public string name;
        /// <summary>
        /// Hides the base field with new. This field is always read, while the base copy is set
        /// only if questionId exists. Code holding a CheckpointNode reference therefore reads the
        /// base field, not this one.
        /// </summary>
        public new int questionId;

        public CheckpointQuestionNode(IConfig config) : base(config)
        {
            name = config.ReadString("nodeName");
            questionId = config.ReadInt("questionId");
        }
    }

    /// <summary>
    /// 关卡连线
    /// </summary>
    public class CheckpointEdge
    {
        /// <summary>
        /// Node ids read from the "source" and "target" keys.
        /// </summary>
        public int from;
        public int to;
        public string label;

        public CheckpointEdge(IConfig config)
        {
            from = config.ReadInt("source");
            to = config.ReadInt("target");
            label = config.ReadString("label");
        }
    }

    /// <summary>
    /// 提示框
    /// </summary>
    public class AssistTip
    {
        public enum AnswerType
        {
            /// <summary>
            /// 图片加文本
            /// </summary>
            PICTURE_CONTENT,

            /// <summary>
            /// 视频
            /// </summary>
            VIDEO,
        }

        public AnswerType answerType;
        public OnlineRes res;
        public OnlineRes audioRes;
        public string content;
        public string id;
        public string name;

        public AssistTip(IConfig config)
        {
            // Only the two exact strings map to values; anything else throws
            // ArgumentOutOfRangeException, which nothing here catches, so it aborts building the
            // whole Checkpoint.
            answerType = config.ReadString("answerType") switch
            {
                "PICTURE_CONTENT" => AnswerType.PICTURE_CONTENT,
                "VIDEO" => AnswerType.VIDEO,
                _ => throw new ArgumentOutOfRangeException()
            };
            // The main resource and the audio resource are built through different OnlineRes paths
            // (constructor vs BuildOnlineRes), and each stays null when its key is missing.
            if (config.Has("url"))
            {
                res = new OnlineRes(config.Read("url"));
            }
            if (config.Has("audioUrl"))
            {
                audioRes = OnlineRes.BuildOnlineRes(config.Read("audioUrl"));
            }
            // content defaults to empty, while id and name are read without a default.
            content = config.ReadString("content","");
            id = config.ReadString("id");
            name = config.ReadString("name");
        }
    }

    /// <summary>
    /// 组
    /// </summary>
    public class Group
    {
        public string name;
        public string[] tips;

        public Group(IConfig config)
        {
            name = config.ReadString("name");
            // tips is read as a plain string array; nothing here links its entries to AssistTip
            // objects.
            tips = config.ReadStringArray("tips");
        }
    }
}

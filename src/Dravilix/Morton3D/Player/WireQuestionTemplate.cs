/*
 * Describes matching questions in which items from two groups are joined by lines. The constructor
 * reads line style, group mode, width and colour from questionItem, then builds both groups of
 * WireOption. Only after that does it walk each group to set indexes, resolve connectAnswerList
 * into references to options in either group, and set the resource folder. Resolving needs both
 * arrays complete, which is why it runs last. BuildAnswerFromJson rebuilds a WireQuestionAnswer
 * from a stored answer of type connect.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using UnityEngine;
using LitJson;

namespace Dravilix.Morton3D.Player
{
    public class WireQuestionTemplate : QuestionTemplate
    {
        public enum LineType
        {
            STRAIGHT, // 直线
            CURVE, // 曲线
        }

        public enum GroupMode
        {
            SAME_GROUP_NOT_CONNECT,
            SAME_GROUP_CONNECT
        }

        /// <summary>
        /// lineType and groupMode are parsed with Enum.Parse, so the config text must equal a
        /// member name exactly.
        /// </summary>
        public LineType lineType;
        public GroupMode groupMode;
        /// <summary>
        /// Read from the lineWeight key.
        /// </summary>
        public int lineWidth;
        public Color lineColor;

        /// <summary>
        /// First group, from connectGroupFirst; each option's idx is its position in this array.
        /// </summary>
        public readonly WireOption[] options1;
        public readonly WireOption[] options2;

        /// <summary>
        /// One connectable item, either text or an image, plus the options it should be joined to.
        /// </summary>
        public class WireOption
        {
            /// <summary>
            /// Passed in by the template: 1 for connectGroupFirst, 2 for connectGroupSecond.
            /// </summary>
            public int group;
            public int idx;
            public string text;
            public int fontSize;
            public Color textColor = Color.black;
            public Vector2 pos;
            public float scale = 1;
            public IOnlineRes image;
            public bool isAnd;
            public WireOption[] answers;
            public string[] answerStrings;

            public WireOption(IConfig config, int g)
            {
                group = g;
                pos = new Vector2(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));

                // A missing connectWay counts as AND; any other text makes isAnd false.
                isAnd = "AND" == config.ReadString("connectWay", "AND");
                // v2.1多图配置直接传answerList
                answerStrings = config.ReadStringArray("connectAnswerList");

                // 初始化问题类型
                var connectType = config.ReadString("connectType");
                // Only connectType CONTENT gives a text option; any other value is treated as an
                // image and reads scaleValue instead.
                if ("CONTENT" == connectType)
                {
                    fontSize = config.ReadInt("fontSize", 0);
                    text = config.ReadString("content", "");
                    // When rgb is absent, the default string is parsed instead.
                    ColorUtility.TryParseHtmlString(config.ReadString("rgb", "#91583b"), out textColor);
                }
                else
                {
                    // scaleValue is a percentage, so 120 gives 1.2. Text options keep the scale of
                    // 1.
                    scale = config.ReadInt("scaleValue") / 100f;
                    // 初始化图/立体图
                    if (config.Has("connectPictureUrl"))
                        image = new OnlineRes(config.Read("connectPictureUrl"));
                    // 兼容就样本数据
                    else if (config.Has("webConnectPictureUrl") && !config.isNull("webConnectPictureUrl"))
                        image = new WebRes(config.ReadString("webConnectPictureUrl"));
                }
            }

            /// <summary>
            /// Must run after both groups are built. Each entry has the form group-number with a
            /// 1-based number, so "2-3" adds options2[2]. Entries that do not split into exactly
            /// two integers, or that name a group other than 1 or 2, are skipped. The number must
            /// lie within that group's length.
            /// </summary>
            public void InitAnswers(WireOption[] options1, WireOption[] options2)
            {
                var adsList = new List<WireOption>();
                foreach (var target in answerStrings)
                {
                    var answerRawData = target.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    if (answerRawData.Length == 2 && int.TryParse(answerRawData[0], out int g) && int.TryParse(answerRawData[1], out int c))
                    {
                        if (g == 1)
                        {
                            adsList.Add(options1[c - 1]);
                        }
                        else if (g == 2)
                        {
                            adsList.Add(options2[c - 1]);
                        }
                    }
                }
                // answers keeps the order of connectAnswerList, minus any skipped entries.
                answers = adsList.ToArray();
            }

            /// <summary>
            /// Only the image, if any, gets the folder; text options ignore it.
            /// </summary>
            public void SetQuestionResDirName(string name)
            {
                if (image != null)
                    image.questionDirName = name;
            }
        }

        /// <summary>
        /// 该构造函数用于初始化 WireQuestionTemplate 类的新实例
        /// </summary>
        /// <param name="config">包含题模数据的配置对象</param>
        public WireQuestionTemplate(IConfig config) : base(config)
        {
            name = "WireQuestion";
            
            // 获取当前题模的问题项目配置
            IConfig dnd = config.Read("questionItem");
            
            // 获取线条类型: 直线或曲线
            lineType = (LineType)Enum.Parse(typeof(LineType), dnd.ReadString("lineType"));
            // 获取分组模式
            groupMode = (GroupMode)Enum.Parse(typeof(GroupMode), dnd.ReadString("answerSetting"));
            
            // 获取线条宽度
            lineWidth = dnd.ReadInt("lineWeight");
            // 将线条颜色从 HTML 格式字符串解析为 Color 对象
            ColorUtility.TryParseHtmlString(dnd.ReadString("lineRgb"), out lineColor);
            
            // 初始化分组1的选项数组
            options1 = dnd.ReadArray("connectGroupFirst").Select((i) => new WireOption(i, 1)).ToArray();
            // 初始化分组2的选项数组
            options2 = dnd.ReadArray("connectGroupSecond").Select((i) => new WireOption(i, 2)).ToArray();

            // isRecommend comes from the top-level config and selects the question id as the
            // resource folder, or an empty name otherwise.
            var isRecommend = config.ReadBool("isRecommend", false);
            // 为每个选项设置索引和引用关系
            for (int i = 0; i < options1.Length; i++)
            {
                var o = options1[i];
                // idx is 0-based, while the numbers in connectAnswerList are 1-based.
                o.idx = i;
                o.InitAnswers(options1, options2);
                o.SetQuestionResDirName(isRecommend?$"{commonConfig.questionId}":"");
            }

            // 为每个选项设置索引和引用关系
            for (int i = 0; i < options2.Length; i++)
            {
                var o = options2[i];
                o.idx = i;
                o.InitAnswers(options1, options2);
                o.SetQuestionResDirName(isRecommend ?$"{commonConfig.questionId}":"");
            }
        }

        /// <summary>
        /// Pairs this template with the wire content view, passing every argument through.
        /// </summary>
        public override ExamQuestionContent CreateExamQuestionContent(GComponent root, Question q, EQuestionContentMode mode)
        {
            return new WireExamQuestionContent(root, q, mode);
        }

        /// <summary>
        /// 从 OpenAPI 答案 JSON 构建连线题答案
        /// </summary>
        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            // isRight is required up front, and only the first answer entry is read. Any type but
            // connect, or an empty data array, returns null.
            int isRight = (int)answerJson["isRight"];
            if (answerJson.ContainsKey("answer") && answerJson["answer"].IsArray && answerJson["answer"].Count > 0)
            {
                var answerItem = answerJson["answer"][0];
                string type = (string)answerItem["type"];
                if (type == "connect" && answerItem["data"].IsArray && answerItem["data"].Count > 0)
                {
                    // 解析多个connect数组并从0开始存储
                    var dataList = new List<List<string>>();
                    for (int i = 0; i < answerItem["data"].Count; i++)
                    {
                        // Each data element is JSON text holding a string array and is parsed
                        // again. For example, ["[\"a\",\"b\"]"] becomes [["a","b"]].
                        var dataArray = JsonMapper.ToObject((string)answerItem["data"][i]);
                        var stringList = new List<string>();
                        for (int j = 0; j < dataArray.Count; j++)
                        {
                            stringList.Add((string)dataArray[j]);
                        }
                        dataList.Add(stringList);
                    }
                    
                    // 构建 dataDetails 为 List<int>
                    List<int> detailsList = null;
                    // dataDetails is kept only when it is a non-empty array, giving one isRight
                    // per entry in order.
                    if (answerItem.ContainsKey("dataDetails") && 
                        answerItem["dataDetails"].IsArray && 
                        answerItem["dataDetails"].Count > 0)
                    {
                        detailsList = new List<int>();
                        for (int i = 0; i < answerItem["dataDetails"].Count; i++)
                        {
                            detailsList.Add((int)answerItem["dataDetails"][i]["isRight"]);
                        }
                    }
                    
                    // Run count is 0, and the timing fields are copied only when their keys exist.
                    var answer = new WireQuestionAnswer(
                        isRight == 1,
                        dataList,
                        detailsList,
                        0
                    );
                    
                    if (answerJson.ContainsKey("beginTime"))
                    {
                        answer.BeginTime = (long)answerJson["beginTime"];
                    }
                    if (answerJson.ContainsKey("costSec"))
                    {
                        answer.CostSec = (long)answerJson["costSec"];
                    }
                    if (answerJson.ContainsKey("timestamp"))
                    {
                        answer.Timestamp = (long)answerJson["timestamp"];
                    }
                    
                    return answer;
                }
            }
            
            return null;
        }
    }

}

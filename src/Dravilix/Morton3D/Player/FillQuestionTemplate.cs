/*
 * Describes fill-in-the-blank questions. The template reads questionItem into a sequence-number
 * flag, one BlankOption per completionBlankList entry and one OptionDefine per options entry, plus
 * the top-level keyBoardSkin. BuildAnswerFromJson rebuilds a CompletionQuestionAnswer from a
 * stored answer whose first item has type input. That answer writes itself back out in the same
 * shape through ToEventAnswerJson, so the two must stay in step. ToHomework emits only the typed
 * strings.
 */
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using UnityEngine;
using System.Linq;
using LitJson;

namespace Dravilix.Morton3D.Player
{
    public class CompletionQuestionTemplate : QuestionTemplate
    {
        /// <summary>
        /// Settings for one blank: where it sits, how its text looks, which answers count and how
        /// input is limited.
        /// </summary>
        public class BlankOption
        {
            public Vector2 pos;
            public int fontSize;
            public Color textColor = Color.black;
            public Vector2 size;
            public string[] answers;
            public string[] relationAnswer;
            public string relationType;
            public string answerType;
            public string displayFormat;
            public string relationShip;  // AND 所有答案几内容相同 OR
            public bool lockEnglishInput;
            public string answerRegex;
            public InputBoxStyleType styleType;   // 0 右侧按钮 1无 2 聚焦的时候
            public ChangeLineType changeLineType = ChangeLineType.NoWrap;
            public int lockedLines = 0; //  只有WrapLimitedLines才用到,强制换行的设置

            public BlankOption(IConfig config)
            {
                pos = new Vector2(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));
                fontSize = config.ReadInt("fontSize", 0);
                // rgb must be an HTML colour string that ColorUtility can parse; if it cannot, the
                // colour stays black.
                if (ColorUtility.TryParseHtmlString(config.ReadString("rgb"), out Color parsedColor)) textColor = parsedColor;

                // Unset keys fall back to option answers, style 2 and option-number display.
                answerType = config.ReadString("answerType", ANSWER_TYPE_OPTION);
                styleType = (InputBoxStyleType)config.ReadInt("styleType", 2);
                displayFormat = config.ReadString("displayFormat", DISPLAY_FORMAT_OPTIONNUMBER);
                // The width is read from the weight key, and both sides default to 100.
                size = new Vector2(config.ReadInt("weight", 100), config.ReadInt("height", 100));

                // Both arrays stay null when their keys are missing.
                relationAnswer = config.ReadStringArray("relationAnswer", null);
                answers = config.ReadStringArray("blankAnswer", null);
                relationShip = config.ReadString("relationship", RELATION_SHIP_AND);
                lockEnglishInput = config.ReadBool("lockEnglishInput", false);
                answerRegex = config.ReadString("answerRegex", "");
                // changeLineType, like styleType, arrives as an int and is cast to its enum
                // without a range check, so the number must match a declared value.
                changeLineType = (ChangeLineType)config.ReadInt("changeLineType", 0);
                lockedLines = config.ReadInt("lockedLines", 0);

                // For the two wrapping modes, a double semicolon in a stored answer becomes a
                // newline. For example, "ab;;cd" turns into "ab" and "cd" on two lines.
                if (changeLineType == ChangeLineType.FreeWrap || changeLineType == ChangeLineType.LockLines)
                {
                    if (answers != null)
                    {
                        answers = answers.Select(s => s.Replace(";;", "\n")).ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Values for BlankOption.answerType; OPTION is the default.
        /// </summary>
        public const string ANSWER_TYPE_OPTION = "OPTION";
        public const string ANSWER_TYPE_CONTENT = "CONTENT";

        /// <summary>
        /// Values for BlankOption.relationShip; AND is the default.
        /// </summary>
        public const string RELATION_SHIP_AND = "AND";
        public const string RELATION_SHIP_OR = "OR";

        // 按选项序号：AB
        public const string DISPLAY_FORMAT_OPTIONNUMBER = "OPTIONNUMBER";
        // 按选项内容 光明
        public const string DISPLAY_FORMAT_OPTIONCONTENT = "OPTIONCONTENT";

        public readonly BlankOption[] completionBlanks;
        public readonly OptionDefine[] options;
        public bool showSequenceNumber;

        /// <summary>
        /// Read from the top-level config rather than questionItem, defaulting to OLD.
        /// </summary>
        public string keyBoardSkin = "";    // NEW OLD

        public CompletionQuestionTemplate(IConfig config) : base(config)
        {
            name = "CompletionQuestion";
            IConfig dnd = config.Read("questionItem");
            keyBoardSkin = config.ReadString("keyBoardSkin", "OLD");
            showSequenceNumber = dnd.ReadBool("displayNumber");
            completionBlanks = dnd.ReadArray("completionBlankList").Select((i) => new BlankOption(i)).ToArray();
            options = dnd.ReadArray("options").Select((i) => new OptionDefine(i)).ToArray();
        }

        public override ExamQuestionContent CreateExamQuestionContent(GComponent root, Question q, EQuestionContentMode mode)
        {
            return new CompletionExamQuestionContent(root, q, mode);
        }

        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            // isRight is required up front, and only the first answer entry is read. Anything but
            // a non-empty input data array returns null.
            int isRight = (int)answerJson["isRight"];
            if (answerJson.ContainsKey("answer") && answerJson["answer"].IsArray && answerJson["answer"].Count > 0)
            {
                var answerItem = answerJson["answer"][0];
                string type = (string)answerItem["type"];
                if (type == "input" && answerItem["data"].IsArray && answerItem["data"].Count > 0)
                {
                    var dataList = new List<string>();
                    for (int i = 0; i < answerItem["data"].Count; i++)
                    {
                        // Unlike the drag and wire answers, each data element is a plain string,
                        // not nested JSON text.
                        dataList.Add((string)answerItem["data"][i]);
                    }
                    
                    List<int> detailsList = null;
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
                    
                    // Run count is 0, and the timing fields below are set only when their keys
                    // exist.
                    var answer = new CompletionQuestionAnswer(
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

    /// <summary>
    /// An answer to a fill-in question: the typed strings, plus an optional right-or-wrong flag per
    /// blank.
    /// </summary>
    public class CompletionQuestionAnswer : BaseQuestionAnswer
    {
        protected override string AnswerType => "input";

        private List<string> _answer;
        private List<int> _answerCheck;

        public CompletionQuestionAnswer(bool isRight, List<string> answer, List<int> answerCheck, int runCount)
        {
            // Stored as 1 or 0 rather than as a bool.
            _isRight = isRight ? 1 : 0;
            _answer = answer;
            _answerCheck = answerCheck;
            _questionType = "COMPLETION";
            _runTimes = runCount;
            IsCompleted = true;
        }

        /// <summary>
        /// SetJsonType makes an empty answer list still serialise as an empty array.
        /// </summary>
        protected override JsonData BuildAnswerData()
        {
            var dataList = new JsonData();
            dataList.SetJsonType(JsonType.Array);
            foreach(var s in _answer)
            {
                dataList.Add(s);
            }
            return dataList;
        }

        public override JsonData ToEventAnswerJson()
        {
            var json = new JsonData(){
                ["type"] = AnswerType,
                ["data"] = BuildAnswerData()
            };
            
            // dataDetails is written only when there is one check per answer. Answers ["3","5"]
            // with checks [1,0] give [{uid:0,isRight:1},{uid:1,isRight:0}], while a length
            // mismatch drops the key entirely.
            if (_answerCheck != null && _answerCheck.Count == _answer.Count)
            {
                var dataDetailsList = new JsonData();
                dataDetailsList.SetJsonType(JsonType.Array);
                for (int i = 0; i < _answer.Count; i++)
                {
                    dataDetailsList.Add(new JsonData(){
                        ["uid"] = i,
                        ["isRight"] = _answerCheck[i]
                    });
                }
                json["dataDetails"] = dataDetailsList;
            }
            
            return json;
        }

        /// <summary>
        /// Returns an empty string when no answers are held or the index is past the end.
        /// </summary>
        public string GetAnswer(int index)
        {
            if (_answer != null && index < _answer.Count)
                return _answer[index];
            else
                return "";
        }

        /// <summary>
        /// Serialises only the data array, e.g. ["3","5"], without type or details.
        /// </summary>
        public override string ToHomework()
        {
            return BuildAnswerData().ToJson();
        }
    }
}

/*
 * Turns question configuration into template objects for choice and assessment (scale) questions,
 * and turns stored answer JSON back into answer objects that can serialize themselves again. The
 * QuestionTemplate constructor reads the shared parts first: common question data, text fields,
 * pictures, the backgroundImage resource and HTML rich texts. Each subclass constructor then reads
 * its own questionItem block. ChoiceQuestionTemplate.BuildAnswerFromJson and
 * ChoiceQuestionAnswer.BuildAnswerData are inverses: one-based option strings become zero-based
 * indices and back again. AssessQuestionTemplate.BuildAnswerFromJson and AssessQuestionAnswer do
 * the same for lists of selected scale options per item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using LitJson;
using Dravilix.Morton3D.Player.Config;
using VeryFS.Framework.App;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Base for question templates. Its constructor fills the display data every question shares,
    /// and subclasses set name and read their own options afterwards.
    /// </summary>
    public abstract class QuestionTemplate : GamePlayTemplate
    {
        /// <summary>
        /// 背景音频资源
        /// </summary>
        public IOnlineRes backgroundImage;
        
        /// <summary>
        /// 图片定义
        /// </summary>
        public ImageDefine[] images;
        
        /// <summary>
        /// Holds only entries whose type is exactly "HTML". The constructor never leaves it null,
        /// because it falls back to an empty array when richTexts is absent or null.
        /// </summary>
        public RichTextDefine[] richTexts;
        /// <summary>
        /// 文本定义
        /// </summary>
        public TextDefine[] textFields;
        

        /// <summary>
        /// Order matters here: commonConfig must be built before the picture loop and the bgmUrl
        /// branch, because both read commonConfig.questionId.
        /// </summary>
        protected QuestionTemplate(IConfig config)
        {
            // When isRecommend is true, every OnlineRes resource below gets its questionId as a
            // directory name, for example "1024". Otherwise the directory name is an empty string.
            bool hasQuestionDirName = config.ReadBool("isRecommend", false);
            commonConfig = new Config.Question(config);
            // Each entry of the contexts array becomes one TextDefine, in array order.
            textFields = config.ReadArray("contexts").Select(i => new TextDefine(i))
                .ToArray();
            images = config.ReadArray("pictures").Select(i => new ImageDefine(i)).ToArray();
            // Applies the directory name to each picture. ImageDefine skips pictures whose url was
            // never set.
            foreach (var v in images)
            {
                v.SetQuestionResDirName(hasQuestionDirName ? $"{commonConfig.questionId}" : "");
            }
            // bgmUrl takes precedence over webBgmUrl. If neither key is present with a non-null
            // value, backgroundImage stays null.
            if (config.Has("bgmUrl") && !config.isNull("bgmUrl"))
            {
                backgroundImage = new OnlineRes(config.Read("bgmUrl"));
                backgroundImage.questionDirName = hasQuestionDirName ? $"{commonConfig.questionId}" : "";
            }
            else if (config.Has("webBgmUrl") && !config.isNull("webBgmUrl"))
            {
                // A WebRes background resource gets no questionDirName, unlike the OnlineRes
                // branch above.
                backgroundImage = new WebRes(config.ReadString("webBgmUrl"));
            }
            if(config.Has("richTexts") && !config.isNull("richTexts"))
            {
                // Every richTexts entry is parsed, and then non-HTML entries are dropped.
                richTexts = config.ReadArray("richTexts")
                    .Select((i) => { 
                        var item = new RichTextDefine(i); 
                        return item; }).
                    Where(x=>x.type=="HTML").ToArray();
            }
            else
            {
                richTexts = Array.Empty<RichTextDefine>();
            }
        }

        /// <summary>
        /// 创建题目Action
        /// </summary>
        /// <param name="q"></param>
        /// <param name="errorCount"></param>
        /// <param name="player"></param>
        /// <returns></returns>
        public virtual QuestionRenderAction CreateActiono(Question q, int errorCount, IPlayer player)
        {
            // The element name is the template name plus "Element". ChoiceQuestionTemplate, for
            // example, yields "ChoiceQuestionElement".
            return new QuestionRenderAction(q, errorCount, name + "Element", player);
        }

        /// <summary>
        /// Sends EVT_SKIP_QUESTION immediately, with null body and type, and always reports the
        /// skip as handled by returning true.
        /// </summary>
        public override bool SkipQuestion()
        {
            VeryFacade.Instance.SendNoLogNotificationImmediately("EVT_SKIP_QUESTION", null, null);
            return true;
        }
        
        /// <summary>
        /// One positioned, scaled picture. Its url can be an OnlineRes, a WebRes or null.
        /// </summary>
        public class ImageDefine
        {
            public IOnlineRes url;
            public Vector2 pos;
            public float scale;

            public ImageDefine(IConfig config)
            {
                // pictureUrl wins whenever the key exists. webPictureUrl is used only when it is
                // present and not null, and with neither one url stays null.
                if (config.Has("pictureUrl"))
                {
                    url = new OnlineRes(config.Read("pictureUrl"));
                }
                else if (config.Has("webPictureUrl") && !config.isNull("webPictureUrl"))
                {
                    url = new WebRes(config.ReadString("webPictureUrl"));
                }
                // The coordinate block is read twice, once for x and once for y, and both are read
                // as integers.
                pos = new Vector2(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));
                // scaleValue is a percentage: 150 becomes 1.5f, and 75 becomes 0.75f because the
                // division is by the float 100.0f.
                scale = config.ReadInt("scaleValue") / 100.0f;
            }

            /// <summary>
            /// The null check is needed because the constructor can leave url unset.
            /// </summary>
            public void SetQuestionResDirName(string name)
            {
                if (url != null)
                    url.questionDirName = name;
            }
        }

        /// <summary>
        /// 富文本定义
        /// </summary>
        public class RichTextDefine
        {
            public string content;
            public string type;
            public Vector2 pos;
            public Vector2 size;
            public bool autoHeight;

            /// <summary>
            /// content and type default to empty strings. An entry without type therefore fails the
            /// "HTML" filter in QuestionTemplate.
            /// </summary>
            public RichTextDefine(IConfig config)
            {
                content = config.ReadString("content", string.Empty);
                type = config.ReadString("type", string.Empty);
                // Without a non-null showLocation, pos and size stay zero vectors and autoHeight
                // stays false. With it, a missing width or height defaults to 10 and a missing x
                // or y to 0.
                if (config.Has("showLocation") && !config.isNull("showLocation"))
                {
                    var showLocation = config.Read("showLocation");
                    autoHeight = showLocation.ReadBool("autoHeight", false);
                    pos = new Vector2(showLocation.ReadInt("x", 0), showLocation.ReadInt("y", 0));
                    size = new Vector2(showLocation.ReadInt("width", 10), showLocation.ReadInt("height", 10));
                }
            }
        }
        
        public class TextDefine
        {
            public string text;
            public int fontSize;
            public Color color;
            public Vector2 pos;

            /// <summary>
            /// A plain text label. Its text defaults to an empty string, and its size comes from
            /// the size key without a default.
            /// </summary>
            public TextDefine(IConfig config)
            {
                text = config.ReadString("content", "");
                fontSize = config.ReadInt("size");
                pos = new Vector2(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));
                // The rgb value defaults to "#9f765b", and the success result of
                // TryParseHtmlString is not checked.
                ColorUtility.TryParseHtmlString(config.ReadString("rgb", "#9f765b"), out color);
            }
        }

        /// <summary>
        /// One selectable option. It holds text, an optional image and audio, a layout position and
        /// size, and whether it is a correct answer.
        /// </summary>
        public class OptionDefine
        {
            public string text;
            public int fontSize;
            public Vector2 pos;
            public IOnlineRes image;
            public IOnlineRes audio;
            public float scale;
            public Color textColor = Color.black;
            public Vector2 size;
            public bool isAnswer;

            public OptionDefine(IConfig config)
            {
                isAnswer = config.ReadBool("answer");
                // text defaults to null rather than an empty string, so consumers may see null for
                // image-only options.
                text = config.ReadString("content", null);
                // Same precedence as the picture: optionUrl only needs to exist, while
                // webOptionUrl must also be non-null.
                if (config.Has("optionUrl"))
                {
                    image = new OnlineRes(config.Read("optionUrl"));
                }
                else if (config.Has("webOptionUrl") && !config.isNull("webOptionUrl"))
                {
                    image = new WebRes(config.ReadString("webOptionUrl"));
                }
                // Audio follows the same rule, with audioUrl before webAudioUrl. audio stays null
                // when neither applies.
                if (config.Has("audioUrl"))
                {
                    audio = new OnlineRes(config.Read("audioUrl"));
                }
                else if (config.Has("webAudioUrl") && !config.isNull("webAudioUrl"))
                {
                    audio = new WebRes(config.ReadString("webAudioUrl"));
                }
                pos = new Vector2(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));
                scale = config.ReadInt("scaleValue") / 100.0f;
                // Unlike TextDefine, a missing fontSize here falls back to 28.
                fontSize = config.ReadInt("fontSize", 28);
                // textColor keeps its Color.black initializer unless rgb is present.
                if (config.Has("rgb"))
                    ColorUtility.TryParseHtmlString(config.ReadString("rgb"), out textColor);
                // The box size comes from displayBoxWeight and displayBoxHeight. Both default to
                // 0, which gives a zero vector.
                size =  new Vector2(
                    config.ReadInt("displayBoxWeight", 0),
                    config.ReadInt("displayBoxHeight", 0));
            }

            /// <summary>
            /// Sets the directory name on whichever of image and audio exist, so either or both can
            /// be null.
            /// </summary>
            public void SetQuestionResDirName(string name)
            {
                if (image != null)
                    image.questionDirName = name;
                if(audio != null)
                    audio.questionDirName = name;
            }
        }
    }

    /// <summary>
    /// Multiple-choice question. Its options and display flags come from questionItem, on top of
    /// the shared data read by QuestionTemplate.
    /// </summary>
    public class ChoiceQuestionTemplate : QuestionTemplate
    {
        /// <summary>
        /// 是否显示序号
        /// </summary>
        public bool showSequenceNumber;

        /// <summary>
        /// 题目边框
        /// </summary>
        public bool showBorder;

        /// <summary>
        /// 答案
        /// </summary>
        public int answer;
        /// <summary>
        /// 选项
        /// </summary>
        public OptionDefine[] options;

        /// <summary>
        /// The base constructor has already run at this point, so commonConfig.questionId is
        /// available for the option directory names.
        /// </summary>
        public ChoiceQuestionTemplate(IConfig config) : base(config)
        {
            name = "ChoiceQuestion";
            
            var questionItem = config.Read("questionItem");
            // isRecommend is read again here with the same default as in the base constructor, so
            // options get the same directory rule as pictures.
            bool hasQuestionDirName = config.ReadBool("isRecommend", false);
            
            //值可能为 True 与 True (视觉秀) | False
            showSequenceNumber = questionItem.ReadBool("displayNumber");
            //showBorder 在 真人场景中 默认为false,所以加上这个判断逻辑; 而动漫视觉秀场景默认为true; 
            showBorder = questionItem.ReadBool("newDisplayBox", true);
            
            // Option order follows the options array, and that position is the zero-based index
            // used by ChoiceQuestionAnswer.
            options = questionItem.ReadArray("options").Select(i => new OptionDefine(i)).ToArray();
            foreach (var v in options)
            {
                v.SetQuestionResDirName(hasQuestionDirName ? $"{commonConfig.questionId}" : "");
            }
        }

        /// <summary>
        /// The same content class is used for every EQuestionContentMode, unlike the assessment
        /// template.
        /// </summary>
        public override ExamQuestionContent CreateExamQuestionContent(GComponent root, Question q, EQuestionContentMode mode) => new ChoiceExamQuestionContent(root, q, mode);

        /// <summary>
        /// Only the first element of answer is examined, and only a "sequence" entry with a
        /// non-empty data array produces an answer. Every other shape returns null.
        /// </summary>
        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            var isRight = (int)answerJson["isRight"];
            if (answerJson.ContainsKey("answer") && answerJson["answer"].IsArray && answerJson["answer"].Count > 0)
            {
                var firstAnswer = answerJson["answer"][0];
                var type = (string)firstAnswer["type"];

                if (type == "sequence" && firstAnswer["data"].IsArray && firstAnswer["data"].Count > 0)
                {
                    var optionData = new List<int>();
                    for (var i = 0; i < firstAnswer["data"].Count; i++)
                    {
                        // Each data entry is a one-based option string. "3" becomes index 2, and
                        // strings that do not parse as int are skipped silently.
                        var data = (string)firstAnswer["data"][i];
                        if (int.TryParse(data, out int option))
                        {
                            optionData.Add(option - 1);
                        }
                    }

                    List<int> answerCheck = null;
                    // Per-option correctness is optional. When dataDetails is missing or empty,
                    // answerCheck stays null and ChoiceQuestionAnswer omits dataDetails on output.
                    if (firstAnswer.ContainsKey("dataDetails") && firstAnswer["dataDetails"].IsArray &&
                        firstAnswer["dataDetails"].Count > 0)
                    {
                        answerCheck = new List<int>();
                        for (int i = 0; i < firstAnswer["dataDetails"].Count; i++)
                        {
                            answerCheck.Add((int)firstAnswer["dataDetails"][i]["isRight"]);
                        }
                    }

                    // isRight is treated as correct only when it equals 1. The run count restored
                    // here is always 0.
                    var answer = new ChoiceQuestionAnswer(isRight == 1, optionData, answerCheck, 0);

                    // 获取时间字段
                    if (answerJson.ContainsKey("beginTime"))
                        answer.BeginTime = (long)answerJson["beginTime"];
                    
                    // beginTime, costSec and timestamp are each optional and copied only when
                    // present.
                    if (answerJson.ContainsKey("costSec"))
                        answer.CostSec = (long)answerJson["costSec"];
                    
                    if (answerJson.ContainsKey("timestamp"))
                        answer.Timestamp = (long)answerJson["timestamp"];

                    return answer;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Answer to a choice question. It holds zero-based selected indices and, optionally, a
    /// matching list of per-option correctness values.
    /// </summary>
    public class ChoiceQuestionAnswer : BaseQuestionAnswer
    {
        private List<int> _answerIndex;
        private List<int> _answerCheck;

        protected override string AnswerType => "sequence";

        /// <summary>
        /// answerIndex is stored as given, not copied. IsCompleted is always true for this answer
        /// type.
        /// </summary>
        public ChoiceQuestionAnswer(bool isRight, List<int> answerIndex, List<int> answerCheck, int runCount) : base()
        {
            _isRight = isRight ? 1 : 0;
            _answerIndex = answerIndex;
            _answerCheck = answerCheck;
            _questionType = "CHOICE";
            _runTimes = runCount;
            this.IsCompleted = true;
        }

        /// <summary>
        /// Converts indices back to one-based strings, the inverse of the parse in
        /// ChoiceQuestionTemplate. For example, [0, 2] becomes ["1", "3"].
        /// </summary>
        protected override JsonData BuildAnswerData()
        {
            var answerData = new JsonData();
            answerData.SetJsonType(JsonType.Array);
            foreach (var index in _answerIndex)
            {
                answerData.Add((index + 1).ToString());
            }

            return answerData;
        }

        public override JsonData ToEventAnswerJson()
        {
            var answer = new JsonData
            {
                ["type"] = AnswerType,
                ["data"] = BuildAnswerData()
            };

            // dataDetails is written only when there is one check value per selected index. Each
            // entry's uid is its position i, not the option index.
            if (_answerCheck != null && _answerCheck.Count == _answerIndex.Count)
            {
                var dataDetails = new JsonData();
                dataDetails.SetJsonType(JsonType.Array);
                for (var i = 0; i < _answerIndex.Count; i++)
                {
                    dataDetails.Add(new JsonData
                    {
                        ["uid"] = i,
                        ["isRight"] = _answerCheck[i]
                    });
                }

                answer["dataDetails"] = dataDetails;
            }

            return answer;
        }
        
        /// <summary>
        /// Expects a zero-based option index, the same form stored in _answerIndex.
        /// </summary>
        public bool HasOption(int index)
        {
            return _answerIndex.Contains(index);
        }

        /// <summary>
        /// The homework form is only the data array, for example ["1","3"], without the type
        /// wrapper.
        /// </summary>
        public override string ToHomework()
        {
            return BuildAnswerData().ToJson();
        }
    }

    /// <summary>
    /// 评估题目
    /// </summary>
    public class AssessQuestionTemplate : QuestionTemplate
    {
        /// <summary>
        /// 评估选项的数量
        /// </summary>
        public int optionCount;

        /// <summary>
        /// 是否为单选
        /// </summary>
        public bool isSingleAnswer;

        /// <summary>
        /// 是否自动播放audio
        /// </summary>
        public bool autoPlay;

        /// <summary>
        /// 音频路径
        /// </summary>
        public OnlineRes markAudio;
        
        //题目取摘要字段值.
        public string titleContent;


        /// <summary>
        /// One entry per scale item from questionItem.items. This stays null if the constructor
        /// throws before reaching it.
        /// </summary>
        public AssessOptionDefine[] options;

        /// <summary>
        /// All parsing sits inside one try block. On an exception the error is logged, and every
        /// field not yet assigned keeps its default.
        /// </summary>
        public AssessQuestionTemplate(IConfig config) : base(config)
        {
            name = "AssessQuestion";
            try
            {
                // stem is optional. Without it, titleContent stays null and markAudio is never
                // set.
                if (config.Has("stem"))
                {
                    var stemConfig = config.Read("stem");
                    titleContent = stemConfig.ReadString("content", string.Empty);
                    
                    //解析音频
                    if (stemConfig.Has("descriptionRichText"))
                    {
                        // Each descriptionRichText entry of type AUDIO holds a JSON string in
                        // content. A missing content defaults to "{}", which yields an empty url
                        // and is skipped.
                        var descConfigs = stemConfig.ReadArray("descriptionRichText");
                        foreach (var descConfig in descConfigs)
                        {
                            string type = descConfig.ReadString("type", string.Empty);
                            
                            if (type == "AUDIO")
                            {
                                string desContent = descConfig.ReadString("content", "{}");
                                var audioJsonData = LitJson.JsonMapper.ToObject(desContent);
                                string url = audioJsonData.ReadString("url", string.Empty);
                                
                                if (!string.IsNullOrEmpty(url))
                                {
                                    // The first AUDIO entry with a non-empty url wins. The break
                                    // stops any later entry from replacing markAudio or autoPlay.
                                    markAudio = new OnlineRes(url);
                                    //取bool值，没有默认为false
                                    this.autoPlay = audioJsonData.ReadBool("autoPlay", false);
                                    break;
                                }
                            }
                        }
                    }
                }
                
                var questionItem = config.Read("questionItem");
                // scaleNumber defaults to 3 when absent.
                this.optionCount = questionItem.ReadInt("scaleNumber", 3);
                this.options = questionItem.ReadArray("items")
                    .Select((i) =>
                    {
                        var item = new AssessOptionDefine(i);
                        return item;
                    }).ToArray();
            }
            catch (Exception ex)
            {
                Log.Error("AssessQuestionTemplate ctor: "+ex);
            }
        }

        /// <summary>
        /// Returns null in ExamAnswer mode, so callers in that mode receive no content object and
        /// must allow for null.
        /// </summary>
        public override ExamQuestionContent CreateExamQuestionContent(GComponent root, Question q, EQuestionContentMode mode)
        {
            if (mode == EQuestionContentMode.ExamAnswer)
            {
                return null;
            }
            else
            {
                return new AssessExamQuestionContent(root, q, mode);
            }
        }

        /// <summary>
        /// Any failure while reading or casting is logged and turned into a null return, instead of
        /// being thrown.
        /// </summary>
        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            try
            {
                var isRight = (int)answerJson["isRight"];
                if (answerJson.ContainsKey("answer") && answerJson["answer"].IsArray && answerJson["answer"].Count > 0)
                {
                    var firstAnswer = answerJson["answer"][0];
                    var type = (string)firstAnswer["type"];

                    // Each data entry describes one scale item with itemIndex and the selected
                    // options.
                    if (firstAnswer["data"].IsArray && firstAnswer["data"].Count > 0)
                    {
                        var options = new List<List<int>>();
                        for (var i = 0; i < firstAnswer["data"].Count; i++)
                        {
                            var itemData = firstAnswer["data"][i];
                            // An entry may be an object or a JSON string holding that object. The
                            // string form is parsed first, so {"itemIndex":0,"options":[1]} works
                            // either way.
                            if (itemData.IsString)
                            {
                                itemData = JsonMapper.ToObject((string)itemData);
                            }
                            var itemIndex = (int)itemData["itemIndex"];
                            var selectOptions = itemData["options"];
                            var selectedOptions = new List<int>();
                            for (var j = 0; j < selectOptions.Count; j++)
                            {
                                selectedOptions.Add((int)selectOptions[j]);
                            }

                            // The outer list follows the order of the data array, and
                            // AssessQuestionAnswer later reports that order as itemIndex.
                            options.Add(selectedOptions);
                        }

                        // The run count restored here is always 0. Completion is worked out in the
                        // AssessQuestionAnswer constructor.
                        var answer = new AssessQuestionAnswer(0, options);

                        // 获取时间字段
                        if (answerJson.ContainsKey("beginTime"))
                            answer.BeginTime = (long)answerJson["beginTime"];
                        
                        if (answerJson.ContainsKey("costSec"))
                            answer.CostSec = (long)answerJson["costSec"];
                        
                        if (answerJson.ContainsKey("timestamp"))
                            answer.Timestamp = (long)answerJson["timestamp"];

                        return answer;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Error("AssessQuestionTemplate.BuildAnswerFromJson " + ex);
                return null;
            }
        }

        /// <summary>
        /// One scale item. It has a title, its score choices, and optional audio for the title and
        /// for the label.
        /// </summary>
        public class AssessOptionDefine
        {
            public string title;
            public bool isWrap;
            public AssessScoreDefine[] scoreArray;
            public OnlineRes markAudio;
            public bool autoPlay;
            public OnlineRes optionMarkAudio;
            
            public AssessOptionDefine(IConfig config)
            {
                //题目标题.
                this.title = config.ReadString("title");
                this.isWrap = config.ReadBool("isWrap", false);
                // Each options entry becomes an AssessScoreDefine holding a label and an integer
                // score, in array order.
                this.scoreArray = config.ReadArray("options")
                    .Select((i) =>
                    {
                        var item = new AssessScoreDefine(i);
                        return item;
                    }).ToArray();
                
                // Same rule as the stem: the first AUDIO entry with a non-empty url sets markAudio
                // and autoPlay, and autoPlay defaults to false.
                if (config.Has("titleRichText"))
                {
                    var richText = config.ReadArray("titleRichText");
                    foreach (var item in richText)
                    {
                        string type = item.ReadString("type", string.Empty);
                            
                        if (type == "AUDIO")
                        {
                            string desContent = item.ReadString("content", "{}");
                            var audioJsonData = LitJson.JsonMapper.ToObject(desContent);
                            string url = audioJsonData.ReadString("url", string.Empty);
                            if (!string.IsNullOrEmpty(url))
                            {
                                this.markAudio = new OnlineRes(url);
                                //取bool值，没有默认为false
                                this.autoPlay = audioJsonData.ReadBool("autoPlay", false);
                                break;
                            }
                        }
                    }
                }
                
                //选项文本部分
                if (config.Has("labelRichText"))
                {
                    var richText = config.ReadArray("labelRichText");
                    foreach (var item in richText)
                    {
                        string type = item.ReadString("type", string.Empty);
                            
                        if (type == "AUDIO")
                        {
                            string desContent = item.ReadString("content", "{}");
                            var audioJsonData = LitJson.JsonMapper.ToObject(desContent);
                            string url = audioJsonData.ReadString("url", string.Empty);
                            
                            if (!string.IsNullOrEmpty(url))
                            {
                                this.optionMarkAudio = new OnlineRes(url);
                                //一个label 只有一个音频，直接break
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 选项评估定义
        /// </summary>
        public class AssessScoreDefine
        {
         
            /// <summary>
            /// 评估文案定义
            /// </summary>
            public string label;
            /// <summary>
            /// 评估分数定义
            /// </summary>
            public int score;

            /// <summary>
            /// label and score are read without defaults.
            /// </summary>
            public AssessScoreDefine(IConfig config)
            {
                this.label = config.ReadString("label");
                this.score = config.ReadInt("score");
            }
        }


    }
    
        
    /// <summary>
    /// Answer to an assessment question. It holds one list of selected option values per scale
    /// item.
    /// </summary>
    public class AssessQuestionAnswer : BaseQuestionAnswer
    {
        List<List<int>> optionData;

        protected override string AnswerType => "SCALE";

        /// <summary>
        /// The data list is stored as given. IsCompleted turns false as soon as any item has an
        /// empty selection, and an empty outer list stays completed.
        /// </summary>
        public AssessQuestionAnswer(int runCount, List<List<int>> data) : base()
        {
            optionData = data;
            _questionType = "SCALE";
            _runTimes = runCount;
            this.IsCompleted = true;
            foreach (var v in optionData)
            {
                if (v.Count == 0)
                {
                    this.IsCompleted = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Writes each item as an object. For example, [[2],[0,1]] becomes
        /// [{"itemIndex":0,"options":[2]},{"itemIndex":1,"options":[0,1]}].
        /// </summary>
        protected override JsonData BuildAnswerData()
        {
            var answerData = new JsonData();
            answerData.SetJsonType(JsonType.Array);
            foreach (var v in optionData)
            {
                var data = new JsonData();
                var dt = new JsonData();
                dt.SetJsonType(JsonType.Array);
                foreach (var v2 in v)
                {
                    dt.Add(v2);
                }
                // itemIndex is the position of the item's list, found by IndexOf on the outer
                // list.
                data["itemIndex"] = optionData.IndexOf(v);
                data["options"] = dt;
                answerData.Add(data);
            }

            return answerData;
        }

        /// <summary>
        /// The event JSON pairs type "SCALE" with the item array and has no dataDetails part.
        /// </summary>
        public override JsonData ToEventAnswerJson()
        {
            var answer = new JsonData()
            {
                ["type"] = AnswerType,
                ["data"] = BuildAnswerData()
            };
            return answer;
        }

        /// <summary>
        /// The homework form is only the item array, without the type wrapper.
        /// </summary>
        public override string ToHomework()
        {
            return this.BuildAnswerData().ToJson();
        }

        /// <summary>
        /// Returns the stored list itself, so changes made by callers change this answer too.
        /// </summary>
        public List<List<int>> GetOptions()
        {
            return optionData;
        }
    }
    
}

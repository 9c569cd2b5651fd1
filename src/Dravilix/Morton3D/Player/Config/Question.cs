/*
 * Turns one question's configuration, read through IConfig, into an object tree: Question owns its
 * stem, text contexts, pictures, feedbacks, auxiliary tips and analysis, and each part parses its
 * own sub-object in its constructor. After construction, Question passes a resource directory name
 * down through each part's SetQuestionResDirName to the resources it holds. QuestionFeedback also
 * turns its condition script text into OR-groups of range conditions. The second half holds event
 * variables: EventVar.GetOrCreate picks a subclass from patterns in the variable name and caches
 * the instance in the caller's map, while CreateVar builds one from a type string.
 * EffectiveLearningPercentCondition reads ids out of an underscore-separated variable name and
 * writes them back as JsonData.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using System.Linq;
using System.Text.RegularExpressions;
using Scripts.Hotfix;
using Dravilix.Morton3D.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    /// <summary>
    /// Fully built by its constructor. Optional children that hold resources stay null when their
    /// key is absent or explicitly null, so readers of rightQuestionFeedback,
    /// wrongQuestionFeedback, auxiliaryTips, analyze and stem must check for null.
    /// </summary>
    public class Question
    {
        public enum AnswerFeedbackType
        {
            ALL,
            STEP
        }

        public enum LayOutType
        {
            Default = 1,
            HORIZONTAL,
            VERTICAL
        }

        public int questionId;
        public string name;
        public QuestionStem stem;
        public QuestionContext[] contexts;
        public QuestionPicture[] pictures;
        public string[] knowledge;
        public int difficulty;
        public AnswerFeedbackType answerFeedbackType;
        public QuestionFeedback rightQuestionFeedback;
        public QuestionFeedback wrongQuestionFeedback;
        public QuestionFeedback[] questionFeedbacks;
        public OnlineRes[] objectUrls;
        public AuxiliaryTips auxiliaryTips;
        public QuestionAnalyze analyze;

        public LayOutType layOutType = LayOutType.Default;

        public bool resetOptionsOnError;
        
        public Question(IConfig config)  
        {
            // When isRecommend is true, every resource-bearing child gets the question id as its
            // directory name: questionId 42 gives "42". Otherwise it gets an empty string.
            // Contexts hold no resources, so they get no such call.
            bool isRecommend = config.ReadBool("isRecommend", false); // 推题中的题目
            questionId = config.ReadInt("questionId");
            name = config.ReadString("name");
            if (config.Has("stem"))
            {
                stem = new QuestionStem(config.Read("stem"));
                // On the stem, only the audio resource takes this name. The rich text entries are
                // left untouched.
                stem.SetQuestionResDirName(isRecommend ? $"{questionId}" : "");
            }
            contexts = config.ReadArray("contexts").Select(i =>
            {
                QuestionContext picture = new QuestionContext(i);
                return picture;
            }).ToArray();
            pictures = config.ReadArray("pictures").Select(i =>
            {
                QuestionPicture picture = new QuestionPicture(i);
                picture.SetQuestionResDirName(isRecommend ? $"{questionId}" : "");
                return picture;
            }).ToArray();
            knowledge = config.ReadStringArray("knowledge");
            difficulty = config.ReadInt("difficulty", 1);
            // answerFeedbackType is required. Enum.Parse is case-sensitive here, so any text that
            // does not parse as an AnswerFeedbackType name (for example "all") throws and aborts
            // the whole question.
            answerFeedbackType = (AnswerFeedbackType) Enum.Parse(typeof(AnswerFeedbackType), config.ReadString("answerFeedbackType"));

            // Both checks are needed: a key that is present but null is skipped, so the feedback
            // stays null instead of being built from a null config.
            if (config.Has("rightQuestionFeedback") && !config.isNull("rightQuestionFeedback"))
            {
                rightQuestionFeedback = new QuestionFeedback(config.Read("rightQuestionFeedback"));
                rightQuestionFeedback.SetQuestionResDirName(isRecommend ? $"{questionId}" : "");
            }

            if (config.Has("wrongQuestionFeedback") && !config.isNull("wrongQuestionFeedback"))
            {
                wrongQuestionFeedback = new QuestionFeedback(config.Read("wrongQuestionFeedback"));
                wrongQuestionFeedback.SetQuestionResDirName(isRecommend ? $"{questionId}" : "");
            }

            questionFeedbacks = config.ReadArray("questionFeedbacks").Select(i =>
            {
                QuestionFeedback questionFeedback = new QuestionFeedback(i);
                questionFeedback.SetQuestionResDirName(isRecommend ? $"{questionId}" : "");
                return questionFeedback;
            }).ToArray();
            objectUrls = config.ReadArray("objectUrls").Select(i =>
            {
                OnlineRes res = new OnlineRes(i, true);
                res.questionDirName = isRecommend ? $"{questionId}" : "";
                return res;
            }).ToArray();
            if (config.Has("auxiliaryTips") && !config.isNull("auxiliaryTips"))
            {
                auxiliaryTips = new AuxiliaryTips(config.Read("auxiliaryTips"));
                auxiliaryTips.SetQuestionResDirName(isRecommend ? $"{questionId}" : "");
            }

            if (config.Has("analyze") && !config.isNull("analyze"))
            {
                analyze = new QuestionAnalyze(config.Read("analyze"));
                analyze.SetQuestionResDirName(isRecommend ? $"{questionId}" : "");
            }
            
            if (config.Has("layout") && !config.isNull("layout"))
            {
                // The integer is cast directly to the enum. Because Default is 1 and the later
                // members count up from it, 2 gives HORIZONTAL and 3 gives VERTICAL. Other numbers
                // are cast unchanged, and a missing or null key keeps Default.
                layOutType = (LayOutType)config.ReadInt("layout", 1);
            }

            // questionItem is null-checked before use. resetOptionsOnError keeps its default of
            // false unless the nested object explicitly carries a non-null value.
            var questionItem = config.Read("questionItem");
            if (questionItem != null && questionItem.Has("resetOptionsOnError") && !questionItem.isNull("resetOptionsOnError"))
            {
                resetOptionsOnError = questionItem.ReadBool("resetOptionsOnError");
            }
        }
    }
    
    /// <summary>
    /// Text content (empty string by default), an optional audio resource and an optional array of
    /// rich text segments.
    /// </summary>
    public class QuestionStem
    {
        public string content;
        public OnlineRes audioRes;
        public DetailDescriptionRichText[] detailDescriptionRichText;
        
        public QuestionStem(IConfig config)
        {
            content = config.ReadString("content", "");
            // Only the key's presence is checked here, not whether its value is null.
            if (config.Has("audioUrl"))
            {
                audioRes = new OnlineRes(config.Read("audioUrl"), true);
            }

            if (config.Has("detailDescriptionRichText") && !config.isNull("detailDescriptionRichText"))
            {
                detailDescriptionRichText = config.ReadArray("detailDescriptionRichText").Select(i =>
                {
                    DetailDescriptionRichText text = new DetailDescriptionRichText(i);
                    return text;
                }).ToArray();
            }
        }

        public void SetQuestionResDirName(string name)
        {
            if (audioRes != null) audioRes.questionDirName = name;
        }
    }

    /// <summary>
    /// One positioned text label. content, size and coordinate are all read without defaults, and
    /// the coordinate object is read twice, once for x and once for y.
    /// </summary>
    public class QuestionContext
    {
        public string content;
        public int fontSize;
        public Vector2Int pos;

        public QuestionContext(IConfig config)
        {
            content = config.ReadString("content");
            fontSize = config.ReadInt("size");
            pos = new Vector2Int(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));
        }
    }

    /// <summary>
    /// A local OnlineRes from pictureUrl takes precedence over a WebRes from webPictureUrl. If
    /// neither key is usable, pictureRes stays null and the later SetQuestionResDirName call skips
    /// it.
    /// </summary>
    public class QuestionPicture
    {
        public IOnlineRes pictureRes;
        public Vector2Int pos;
        public int scale;

        public QuestionPicture(IConfig config)
        {
            if (config.Has("pictureUrl"))
            {
                pictureRes = new OnlineRes(config.Read("pictureUrl"));
            }
            else if (config.Has("webPictureUrl") && !config.isNull("webPictureUrl"))
            {
                pictureRes = new WebRes(config.ReadString("webPictureUrl"));
            }
            pos = new Vector2Int(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));
            scale = config.ReadInt("scaleValue");
        }
        
        public void SetQuestionResDirName(string name)
        {
            if (pictureRes != null) pictureRes.questionDirName = name;
        }
    }

    /// <summary>
    /// One comparison parsed out of a feedback's condition script by
    /// QuestionFeedback.InitConditions: the variable name, the two numbers found after '=' signs,
    /// and the operator text that joins it to the next parenthesized condition.
    /// </summary>
    public class ConditionStruct
    {
        public string varName;
        public long minValue;
        public long maxValue;
        public string operatorName;
    }
    
    /// <summary>
    /// One feedback entry. Its media resource, optional picture audio, text and condition data are
    /// parsed once in the constructor; BuildQuestionFeedback later turns the text and resource into
    /// display elements.
    /// </summary>
    public class QuestionFeedback
    {
        public enum AnswerType
        {
            NULL,
            // 图文
            PICTURE_CONTENT,
            // 视频
            VIDEO,
            // 音频
            AUDIO,
            // 富文本
            RICHTEXT,
            // 时间区间
            TIME_RANGE
        }
        public long id;
        public AnswerType answerType = AnswerType.NULL;
        public IOnlineRes res = null;
        public IOnlineRes picAudioRes = null;
        public string content = null;
        public string[] listenVars;
        public string conditionCodeScript;
        public List<List<ConditionStruct>> conditionStructs;
        public JsonData conditionScriptParams; // 传给conditionScript中全局方法的参数
        public string coverImageUrl; // 答案区音频题或视频题的封面图
        public bool triggerEffect; // 触发特效
        public bool autoPlayAudio; // 自动播放音频
        public int timeRangeBlankIndex; // 时间区间题对应的填空序号
        public bool isHighLightAnswer;

        public QuestionFeedback(IConfig config)
        {
            // answerType is required and parsed by exact name, so a missing or misspelled value
            // throws.
            answerType = (AnswerType) Enum.Parse(typeof(AnswerType), config.ReadString("answerType"));
            // In both resource pairs below, a local url wins over its web counterpart, and the web
            // key is also skipped when it is present but null.
            if (config.Has("url"))
            {
                res = new OnlineRes(config.Read("url"));
            }
            else if (config.Has("webUrl") && !config.isNull("webUrl"))
            {
                res = new WebRes(config.ReadString("webUrl"));
            }
            if (config.Has("audioUrl"))
            {
                picAudioRes = new OnlineRes(config.Read("audioUrl"));
            }
            else if (config.Has("webAudioUrl") && !config.isNull("webAudioUrl"))
            {
                picAudioRes = new WebRes(config.ReadString("webAudioUrl"));
            }
            if (config.Has("content"))
            {
                content = config.ReadString("content");
            }

            if (config.Has("listenVars"))
            {
                listenVars = config.ReadStringArray("listenVars");
            }
            // InitConditions reads conditionCodeScript, so it has to run right after that field is
            // set.
            if (config.Has("conditionCodeScript"))
            {
                conditionCodeScript = config.ReadString("conditionCodeScript");
                InitConditions();
            }
            // The params node is turned back into text and reparsed by LitJson. A missing node or
            // an empty string leaves conditionScriptParams null.
            if(config.Has("params"))
            {
                var param = config.Read("params")?.ToString();
                if (!string.IsNullOrEmpty(param))
                {
                    conditionScriptParams = JsonMapper.ToObject(param);
                }
            }

            if (config.Has("id"))
            {
                id = config.ReadLong("id");
            }

            // When these keys are absent, triggerEffect and autoPlayAudio default to true,
            // highlighting defaults to false, and the blank index defaults to 0.
            triggerEffect = config.ReadBool("triggerEffect", true);
            coverImageUrl = config.ReadString("coverImageUrl", string.Empty);
            autoPlayAudio = config.ReadBool("autoPlayAudio", true);
            isHighLightAnswer = config.ReadBool("isHighLightAnswer", false);
            timeRangeBlankIndex = config.ReadInt("timeRangeBlankIndex", 0);
        }

        /// <summary>
        /// PICTURE_CONTENT and RICHTEXT count as valid with either text or a resource; AUDIO and
        /// VIDEO need a resource. NULL and TIME_RANGE always return false.
        /// </summary>
        public bool IsValidFeedback()
        {
            if (answerType == AnswerType.PICTURE_CONTENT || answerType == AnswerType.RICHTEXT)
            {
                return content != null || res != null;
            }
            else if (answerType == AnswerType.AUDIO || answerType == AnswerType.VIDEO)
            {
                return res != null;
            }
            return false;
        }

        /// <summary>
        /// Removes all spaces, then splits on "||" so that each piece is one OR-group. Inside a
        /// group, each "(...)" is one condition: the name is the text between
        /// "var_out_&lt;digits&gt;_" and "&gt;=", and exactly two numbers following '=' become min
        /// and max; otherwise the condition is skipped. Text between ")" and "(" becomes the
        /// operator, assigned in order. Example:
        /// "(var_out_1_a&gt;=10&amp;&amp;var_out_1_a&lt;=20)&amp;&amp;(var_out_2_b&gt;=5&amp;&amp;var_out_2_b&lt;=9)"
        /// gives a:10..20 with operator "&amp;&amp;", and b:5..9 with no operator. If an exception
        /// is thrown, the groups already finished are kept and the current group is dropped.
        /// </summary>
        private void InitConditions()
        {
            conditionStructs = new List<List<ConditionStruct>>();
            string op = conditionCodeScript.Replace(" ", "");
            string[] orStrs = op.Split("||");
                
            string expstr1 = @"\(.*?\)";
            string expstr2 = "(?<=var_out_\\d*?_).*?(?=>=)";
            string expstr3 = "(?<==)\\d*";
            string expstr4 = "(?<=\\)).*?(?=\\()";
            try
            {
                foreach (string orStr in orStrs)
                {
                    List<ConditionStruct> conditionStructList = new List<ConditionStruct>();
                    foreach (Match match in Regex.Matches(orStr, expstr1))
                    {
                        ConditionStruct conditionStruct = new ConditionStruct();
                        conditionStruct.varName = Regex.Match(match.Value, expstr2).Value;
                        MatchCollection mc = Regex.Matches(match.Value, expstr3);
                        if(mc.Count!=2)
                        {
                            continue;
                        }
                        conditionStruct.minValue = long.Parse(mc[0].Value);
                        conditionStruct.maxValue = long.Parse(mc[1].Value);
                        conditionStructList.Add(conditionStruct);
                    }
                    int count = 0;
                    foreach (Match match in Regex.Matches(orStr, expstr4))
                    {
                        int index = count++;
                        if (conditionStructList.Count > index) conditionStructList[index].operatorName = match.Value;
                    }
                    conditionStructs.Add(conditionStructList);
                }
            }
            catch(Exception ex)
            {
                Debug.LogError("InitConditions exception : " + ex);
            }
        }


        //创建问题互动展示Elements
        public List<MixElement> BuildQuestionFeedback()
        {
            // Builds at most two elements: the text first, then the main resource. Order indexes
            // start at 1 and advance only when an element is added, so text plus a VIDEO resource
            // gives Txt at 1 and Video at 2, while a resource alone gets 1. Any answer type other
            // than AUDIO or VIDEO shows the resource as Img, and picAudioRes is never included.
            var rsp = new List<MixElement>();
            var orderIndex = 1;
            if (!string.IsNullOrEmpty(content))
            {
                rsp.Add(new MixElement(EImgTxtElementType.Txt, orderIndex, content));
                ++orderIndex;
            }

            if (res != null)
            {
                EImgTxtElementType resType = EImgTxtElementType.Img;
                switch (answerType)
                {
                    case AnswerType.AUDIO:
                        resType = EImgTxtElementType.Audio;
                        break;
                    case AnswerType.VIDEO:
                        resType = EImgTxtElementType.Video;
                        break;
                }

                rsp.Add(new MixElement(resType, orderIndex, res.GetURL()));
                ++orderIndex;
            }

            return rsp;
        }
        
        /// <summary>
        /// Both resources get the directory name; a null one is skipped.
        /// </summary>
        public void SetQuestionResDirName(string name)
        {
            if (res != null ) res.questionDirName = name;
            if (picAudioRes != null ) picAudioRes.questionDirName = name;
        }
    }

    /// <summary>
    /// Groups the tips, detailed explanations and interactive experiments. Each array is built from
    /// its own config array, and one SetQuestionResDirName call forwards the directory name to
    /// every entry.
    /// </summary>
    public class AuxiliaryTips
    {
        public AuxiliaryTip[] tips; // 小贴士
        public AuxiliaryParse[] parses; // 详细讲解
        public AuxiliaryExperiment[] experiments; // 互动实验

        public AuxiliaryTips(IConfig config)
        {
            tips = config.ReadArray("tips").Select(i =>
            {
                AuxiliaryTip tips = new AuxiliaryTip(i);
                return tips;
            }).ToArray();
            parses = config.ReadArray("parses").Select(i =>
            {
                AuxiliaryParse parse = new AuxiliaryParse(i);
                return parse;
            }).ToArray();
            experiments = config.ReadArray("experiments").Select(i =>
            {
                AuxiliaryExperiment experiment = new AuxiliaryExperiment(i);
                return experiment;
            }).ToArray();
        }
        
        public void SetQuestionResDirName(string name)
        {
            if (tips != null)
            {
                foreach (var tip in tips)
                {
                    tip.SetQuestionResDirName(name);
                }
            }

            if (parses != null)
            {
                foreach (var parse in parses)
                {
                    parse.SetQuestionResDirName(name);
                }
            }

            if (experiments != null)
            {
                foreach (var experiment in experiments)
                {
                    experiment.SetQuestionResDirName(name);
                }
            }
        }
    }

    /// <summary>
    /// The resource key depends on the type. A VIDEO tip with no usable video URL leaves res null,
    /// but a PICTURE_POP_WINDOWS tip with no picture URL throws NotSupportedException, which also
    /// aborts the whole question being built.
    /// </summary>
    public class AuxiliaryTip
    {
        public enum AuxiliaryTipType
        {
            PICTURE_POP_WINDOWS, // 图片弹窗
            VIDEO // 视频（闯关中）
        }

        public AuxiliaryTipType type;
        public string content;
        public IOnlineRes res;
        public IOnlineRes audioRes;

        public AuxiliaryTip(IConfig config)
        {
            // Content defaults to an empty string. Audio is optional for either type, with local
            // audioUrl taking precedence over webAudioUrl.
            type = (AuxiliaryTipType) Enum.Parse(typeof(AuxiliaryTipType), config.ReadString("type"));
            content = config.ReadString("content", "");
            switch (type)
            {
                case AuxiliaryTipType.VIDEO:
                    if (config.Has("videoUrl"))
                    {
                        res = new OnlineRes(config.Read("videoUrl"));
                    }
                    else if (config.Has("webVideoUrl") && !config.isNull("webVideoUrl"))
                    {
                        res = new WebRes(config.ReadString("webVideoUrl"));
                    }
                    break;
                case AuxiliaryTipType.PICTURE_POP_WINDOWS:
                    if (config.Has("pictureUrl"))
                    {
                        res = new OnlineRes(config.Read("pictureUrl"));
                    }
                    else if (config.Has("webPictureUrl") && !config.isNull("webPictureUrl"))
                    {
                        res = new WebRes(config.ReadString("webPictureUrl"));
                    }
                    else
                    {
                        throw new NotSupportedException($"Not support object type {type}");
                    }
                    break;
            }

            if (config.Has("audioUrl"))
            {
                audioRes = new OnlineRes(config.Read("audioUrl"));
            }
            else if (config.Has("webAudioUrl") && !config.isNull("webAudioUrl"))
            {
                audioRes = new WebRes(config.ReadString("webAudioUrl"));
            }
        }
        
        public void SetQuestionResDirName(string name)
        {
            if (res != null ) res.questionDirName = name;
            if (audioRes != null ) audioRes.questionDirName = name;
        }
    }

    /// <summary>
    /// Follows the same rules as AuxiliaryTip, except that a picture entry with no picture URL
    /// leaves res null instead of throwing.
    /// </summary>
    public class AuxiliaryParse
    {
        public enum AuxiliaryParseType
        {
            PICTURE_POP_WINDOWS,
            VIDEO
        }

        public AuxiliaryParseType type;
        public string content;
        public IOnlineRes res;
        public IOnlineRes audioRes;

        public AuxiliaryParse(IConfig config)
        {
            type = (AuxiliaryParseType) Enum.Parse(typeof(AuxiliaryParseType), config.ReadString("type"));
            content = config.ReadString("content", "");
            switch (type)
            {
                case AuxiliaryParseType.VIDEO:
                    if (config.Has("videoUrl"))
                    {
                        res = new OnlineRes(config.Read("videoUrl"));
                    }
                    else if (config.Has("webVideoUrl") && !config.isNull("webVideoUrl"))
                    {
                        res = new WebRes(config.ReadString("webVideoUrl"));
                    }
                    break;
                case AuxiliaryParseType.PICTURE_POP_WINDOWS:
                    if (config.Has("pictureUrl"))
                    {
                        res = new OnlineRes(config.Read("pictureUrl"));
                    }
                    else if (config.Has("webPictureUrl") && !config.isNull("webPictureUrl"))
                    {
                        res = new WebRes(config.ReadString("webPictureUrl"));
                    }
                    break;
            }

            if (config.Has("audioUrl"))
            {
                audioRes = new OnlineRes(config.Read("audioUrl"));
            }
            else if (config.Has("webAudioUrl") && !config.isNull("webAudioUrl"))
            {
                audioRes = new WebRes(config.ReadString("webAudioUrl"));
            }
        }
        
        public void SetQuestionResDirName(string name)
        {
            if (res != null ) res.questionDirName = name;
            if (audioRes != null ) audioRes.questionDirName = name;
        }
    }

    /// <summary>
    /// SPINE is the only type, and its spineUrl is read with no presence check. Audio is optional,
    /// and the position falls back to (0,0) when coordinate is absent, or per axis when x or y is
    /// missing.
    /// </summary>
    public class AuxiliaryExperiment
    {
        public enum AuxiliaryExperimentType
        {
            SPINE
        }

        public AuxiliaryExperimentType type;
        public IOnlineRes res;
        public IOnlineRes audioRes;
        public Vector2Int pos;

        public AuxiliaryExperiment(IConfig config)
        {
            type = (AuxiliaryExperimentType) Enum.Parse(typeof(AuxiliaryExperimentType), config.ReadString("type"));
            if (type == AuxiliaryExperimentType.SPINE) res = new OnlineRes(config.Read("spineUrl"));
            if (config.Has("audioUrl"))
            {
                audioRes = new OnlineRes(config.Read("audioUrl"));
            }
            else if (config.Has("webAudioUrl") && !config.isNull("webAudioUrl"))
            {
                audioRes = new WebRes(config.ReadString("webAudioUrl"));
            }

            if (config.Has("coordinate"))
            {
                pos = new Vector2Int(config.Read("coordinate").ReadInt("x", 0), config.Read("coordinate").ReadInt("y", 0));
            }
            else
            {
                pos = new Vector2Int(0, 0);
            }
        }
        
        public void SetQuestionResDirName(string name)
        {
            if (res != null ) res.questionDirName = name;
            if (audioRes != null ) audioRes.questionDirName = name;
        }
    }

    /// <summary>
    /// A positioned, colored text line for the analysis panel. fontSize defaults to 18 and rgb
    /// defaults to "#000000". The bool returned by ColorUtility.TryParseHtmlString is ignored.
    /// </summary>
    public class AnalyzeContent
    {
        public string content;
        public int fontSize;
        public Vector2Int pos;
        public Color color;

        public AnalyzeContent(IConfig config)
        {
            content = config.ReadString("content");
            fontSize = config.ReadInt("fontSize", 18);
            if (config.Has("coordinate"))
            {
                pos = new Vector2Int(config.Read("coordinate").ReadInt("x", 0), config.Read("coordinate").ReadInt("y", 0));
            }
            else
            {
                pos = new Vector2Int(0, 0);
            }

            ColorUtility.TryParseHtmlString(config.ReadString("rgb", "#000000"), out color);
        }
    }

    /// <summary>
    /// An image for the analysis panel. scaleValue is a percentage divided by 100, so 150 gives
    /// 1.5, and an absent value (100) gives 1.0. The resource follows the same local-before-web
    /// rule as the other types.
    /// </summary>
    public class AnalyzeImage
    {
        public IOnlineRes pictureRes;
        public Vector2Int pos;
        public float scale;

        public AnalyzeImage(IConfig config)
        {
            if (config.Has("imageUrl"))
            {
                pictureRes = new OnlineRes(config.Read("imageUrl"));
            }
            else if (config.Has("webImageUrl") && !config.isNull("webImageUrl"))
            {
                pictureRes = new WebRes(config.ReadString("webImageUrl"));
            }
            if (config.Has("coordinate"))
            {
                pos = new Vector2Int(config.Read("coordinate").ReadInt("x", 0), config.Read("coordinate").ReadInt("y", 0));
            }
            else
            {
                pos = new Vector2Int(0, 0);
            }
            // scaleValue 100表示原始大小
            scale = config.ReadInt("scaleValue", 100) / 100f;
        }
        
        public void SetQuestionResDirName(string name)
        {
            if (pictureRes != null) pictureRes.questionDirName = name;
        }
    }

    /// <summary>
    /// Builds its resource through OnlineRes.BuildOnlineRes, handing it the whole videoUrl node.
    /// </summary>
    public class AnalyzeVideo
    {
        public IOnlineRes videoRes;

        public AnalyzeVideo(IConfig config)
        {
            videoRes = OnlineRes.BuildOnlineRes(config);
        }
    }

    /// <summary>
    /// Holds optional audio, a list of text lines, a list of images and an optional video.
    /// SetQuestionResDirName reaches the audio, the video's resource and each image; text lines
    /// have no resource.
    /// </summary>
    public class QuestionAnalyze
    {
        public IOnlineRes audioUrl;
        public AnalyzeContent[] contents;
        public AnalyzeImage[] images;
        public AnalyzeVideo video;

        public QuestionAnalyze(IConfig config)
        {
            if (config.Has("audioUrl"))
            {
                // The local audio goes through OnlineRes.BuildOnlineRes rather than the OnlineRes
                // constructor used elsewhere in this file.
                audioUrl = OnlineRes.BuildOnlineRes(config.Read("audioUrl"));
            }
            else if (config.Has("webAudioUrl") && !config.isNull("webAudioUrl"))
            {
                audioUrl = new WebRes(config.ReadString("webAudioUrl"));
            }
            contents = config.ReadArray("contents").Select((i) =>
            {
                AnalyzeContent res = new AnalyzeContent(i);
                return res;
            }).ToArray();
            images = config.ReadArray("images").Select((i) =>
            {
                AnalyzeImage res = new AnalyzeImage(i);
                return res;
            }).ToArray();
            if (config.Has("videoUrl") && !config.isNull("videoUrl"))
            {
                video = new AnalyzeVideo(config.Read("videoUrl"));
            }
        }
        
        public void SetQuestionResDirName(string name)
        {
            if (audioUrl != null) audioUrl.questionDirName = name;
            if (video != null && video.videoRes != null) video.videoRes.questionDirName = name;
            if (images != null)
            {
                foreach (var image in images)
                {
                    image.SetQuestionResDirName(name);
                }
            }
        }
    }

    /// <summary>
    /// Ids parsed from a listened variable name by FromListenVar and serialized by ToJsonData. Ids
    /// that were not found keep their previous values, which are 0 on a new instance.
    /// </summary>
    public class EffectiveLearningPercentCondition
    {
        public string fullName;
        public int arrangementId;
        public string conditionName;
        public int nodeId;
        public int sourceId;
        public int unitId;

        /// <summary>
        /// conditionName is always written. Each id is written only when it is positive, so a zero
        /// id is left out of the JSON.
        /// </summary>
        public LitJson.JsonData ToJsonData()
        {
            var result = new LitJson.JsonData();
            result["conditionName"] = conditionName;
            if (unitId > 0)
            {
                result["unitId"] = unitId;
            }
            if (arrangementId > 0)
            {
                result["arrangementId"] = arrangementId;
            }
            if (nodeId > 0)
            {
                result["nodeId"] = nodeId;
            }
            if (sourceId > 0)
            {
                result["sourceId"] = sourceId;
            }
            return result;
        }

        /// <summary>
        /// Splits the name on '_'. The last token is conditionName, and the token after the first
        /// "Unit" becomes unitId. Unless the condition is effectiveLearningDurationPercentUnit, the
        /// tokens after "Arrangement", after "Node" and after the first matching source type are
        /// also read. Example:
        /// "var_out_Unit_7_Arrangement_3_Node_12_Video_55_effectiveLearningDurationPercent" gives
        /// unitId 7, arrangementId 3, nodeId 12 and sourceId 55. int.Parse throws if a token that
        /// follows one of these labels is not numeric.
        /// </summary>
        public void FromListenVar(string varName)
        {
            var splits = varName.Split("_");
            fullName = varName;
            conditionName = splits[splits.Length - 1];
            var unitIdIndex = Array.IndexOf(splits, "Unit");
            if (-1 != unitIdIndex && unitIdIndex + 1 < splits.Length)
            {
                this.unitId = int.Parse(splits[unitIdIndex + 1]);
            }

            if (conditionName != "effectiveLearningDurationPercentUnit")
            {
                var index = Array.IndexOf(splits, "Arrangement");
                if (-1 != index && index + 1 < splits.Length)
                {
                    this.arrangementId = int.Parse(splits[index + 1]);
                }

                index = Array.IndexOf(splits, "Node");
                if (-1 != index && index + 1 < splits.Length)
                {
                    this.nodeId = int.Parse(splits[index + 1]);
                }

                // 搜索支持类型
                foreach (var type in sourceTypes)
                {
                    // Source types are tried in list order, and the first one present sets
                    // sourceId and stops the search.
                    index = Array.IndexOf(splits, type);
                    if (-1 != index && index + 1 < splits.Length)
                    {
                        this.sourceId = int.Parse(splits[index + 1]);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// The order of this list decides which label wins when a name contains more than one
        /// source type.
        /// </summary>
        private static List<string> sourceTypes = new List<string> { "CalculusBoard", "DialogueGroup", "Video", };
    }

    public class EffectiveLearningPercentContext
    {
        public int chapterId;
        public int arrangementId;
        public int nodeId;
        public int sourceId;
        public int unitId;
        public int tenantId;
        public LitJson.JsonData events;
    }

    public class ServerCalculContext
    {
        public int chapterId;
        public int nodeId;
        public int sourceId;
        public string sourceType;
        public string businessKey;
        public LitJson.JsonData parameters;
        public LitJson.JsonData variables;
    }

    /// <summary>
    /// Base of all event variables. The value is stored untyped as an object, and each subclass
    /// decides how to reset it, how to parse it from text and whether it is exported.
    /// </summary>
    public abstract class EventVar
    {
        public abstract string typeName { get; }

        public readonly string name;
        //可以扩展为泛型
        protected object _value;

        /// <summary>
        /// 开始课时重置状态
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// 类型->默认值
        /// </summary>
        /// <param name="val"></param>
        public abstract void FromValue(string val);

        /// <summary>
        /// 是否需要存储
        /// </summary>
        /// <returns></returns>
        public abstract bool ShouldExport();

        public virtual object value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public const string realTimeVarKey = "RealUserUnitLearningDuration";

        /// <summary>
        /// By default a variable is reset on load; subclasses can override this.
        /// </summary>
        public virtual bool NeedResetOnLoad()
        {
            return true;
        }

        public EventVar(string name)
        {
            this.name = name;
        }

        public virtual object GetExportValue()
        {
            return value;
        }

        /// <summary>
        /// Copies the variable by turning its value into text and passing it through CreateVar with
        /// this typeName. Only "trigger" and "func" types come back as their own class; any other
        /// type comes back as a NotSupportedVar. Example: a TriggerVar holding true becomes "True",
        /// and bool.TryParse turns that back into true.
        /// </summary>
        public virtual EventVar Clone(string newName)
        {
            return CreateVar(newName, this.typeName, string.Format("{0}", value));
        }

        /// <summary>
        /// 通常是事件触发时调用
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static EventVar CreateVar(string name, string type, string value)
        {
            // The type string picks the class, and FromValue then parses the text into it. An
            // unknown type gives a NotSupportedVar, whose FromValue does nothing.
            EventVar val;
            switch (type)
            {
                case TriggerVar.TypeName:
                    val = new TriggerVar(name);
                    break;
                case "func":
                    val = new FuncVar(name);
                    break;
                //强封闭掌控每个对象
                default:
                    val = new NotSupportedVar(name);
                    break;
            }

            val.FromValue(value);
            return val;
        }

        /// <summary>
        /// 通常是变量引用时调用
        /// </summary>
        /// <param name="varMap"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static EventVar GetOrCreate(Dictionary<string, EventVar> varMap, string name)
        {
            // Looks up the course proxy on every call, even when the name is already cached. For a
            // new name the checks run in this order, and the first match wins: server-calculated
            // names, then other-unit variables, then trigger keywords, then device variables, then
            // the PreCalculBoardsStayTime prefix, and finally NotSupportedVar. For example, a name
            // containing both "ServerCalCul" and "isComplete" becomes a ServerVar. After a name
            // has been added, later calls return the same instance.
            var courseProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;
            if (!varMap.ContainsKey(name))
            {
                if (name.Contains("effectiveLearningDurationPercentCalculBoard") || name.Contains("effectiveLearningDurationPercentUnit") || name.Contains("ServerCalCul"))
                {
                    varMap.Add(name, new ServerVar(name));
                }
                else if (courseProxy != null && courseProxy.LearningProxy.OtherUnitVars.Contains(name))
                {
                    varMap.Add(name, new OtherUnitCourseVar(name));
                }
                else if (name.Contains("isComplete")
                    || name.Contains("isClose")
                    || name.Contains("isOnclick")
                    || name.Contains("_actions")
                    || name.Contains("isSkipped")
                    || name.Contains("Select"))
                {
                    varMap.Add(name, new TriggerVar(name));
                }
                else if (DeviceVar.IsDeviceVar(name))
                {
                    varMap.Add(name, new DeviceVar(name));
                }
                else if (name.StartsWith("var_out_PreCalculBoardsStayTime_NodeList_"))
                {
                    varMap.Add(name, new PreCalculBoardsStayTimeVar(name));
                }
                else
                {
                    varMap.Add(name, new NotSupportedVar(name));
                }
            }
            return varMap[name];
        }

        public override string ToString()
        {
            return string.Format("{0}", value);
        }
    }

    /// <summary>
    /// A boolean flag variable that starts as false, goes back to false on Reset, and is exported
    /// only while it is true.
    /// </summary>
    public class TriggerVar : EventVar
    {
        public const string TypeName = "trigger";

        public override string typeName
        {
            get
            {
                return TypeName;
            }
        }

        /// <summary>
        /// The parameterless form uses "_" as the name.
        /// </summary>
        public TriggerVar() : this("_")
        {

        }

        public TriggerVar(string name) : base(name)
        {
            this.value = false;
        }

        public override void Reset()
        {
            value = false;
        }

        /// <summary>
        /// bool.TryParse ignores case, so "true" and "TRUE" both give true. Null, empty or any
        /// other text sets the value to false rather than keeping the old value.
        /// </summary>
        public override void FromValue(string val)
        {
            if (!bool.TryParse(val, out var result))
            {
                value = false;
            }
            else
            {
                value = result;
            }
        }

        /// <summary>
        /// This cast needs the value to hold a bool, which the constructor, Reset and FromValue all
        /// ensure.
        /// </summary>
        public override bool ShouldExport()
        {
            return (bool)value == true;
        }
    }

    /// <summary>
    /// Placeholder for names and types that match no known variable kind. It logs its name when
    /// created, ignores Reset and FromValue, is never exported, and its value stays null unless
    /// something sets it directly.
    /// </summary>
    public class NotSupportedVar : EventVar
    {
        public const string TypeName = "notsupported";
        public override string typeName
        {
            get
            {
                return TypeName;
            }
        }

        public NotSupportedVar(string name) : base(name)
        {
            MortonLog.Info($"[MortonBranch]NotSupportedVar name={name}");
        }

        public override void Reset()
        {
            
        }

        public override void FromValue(string val)
        {
            
        }

        public override bool ShouldExport()
        {
            return false;
        }

    }
}

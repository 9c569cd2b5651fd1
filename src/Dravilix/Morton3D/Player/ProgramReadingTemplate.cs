/*
 * Parses a program-reading question, which is code reading answered by choosing options or filling
 * blanks, and holds both its definition and the learner's current answer. The constructor reads
 * "questionItem" for the mode, options, blanks, time marks, judge condition, project and
 * highlights. It reads "stem" for the rich-text description and its narration audio. A render
 * action calls InitAnswer before the view opens. The view then records clicks, time and commits
 * through the Add and Commit methods. Every one of these writes into the single
 * ProgramReadingAnswer exposed as Answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player
{
    public class ProgramReadingTemplate : QuestionTemplate, IQuestionElement
    {
        public const string TAG = "[ProgramReadingTemplate]";

        public SubDescriptionRichText[] subDescriptionRichText = Array.Empty<SubDescriptionRichText>(); // 副题干（主题干用描述表示）
        public PBOptionDefine[] pBOptionDefines = Array.Empty<PBOptionDefine>(); // 选项列表
        public PBBlankOption[] pBBlankOptions = Array.Empty<PBBlankOption>(); // 填空题填空列表
        
        public readonly IOnlineRes markAudio;   // 文本内容的讲解音频
        public readonly bool autoPlay;           // 讲解音频是否自动播放
        public readonly string projectUrl;       // 编程代码对应的配置文件地址
        public readonly int projectFontSizeType; // 代码的字体大小
        public readonly PlaybackVideo playbackVideo; // 回放视频
        public readonly int questionReadCode;           // 对照组的值：0不隐藏，1半隐藏，2完全隐藏
        public readonly Highlight[] highlights;        // 主题高亮区域
        public readonly string descriptionRichText;      // 题干富文本内容（JsonArray字符串）
        public readonly TimeRangeMark[] marks;                // 需要标注的时间片段
        public readonly MarkConfig markConfig;          // 标注笔相关配置
        public readonly string jsonMarks;             // markConfig的Json文本

        // 题目完成方式
        public eAnswerMode answerMode;

        // 判断是否答对的关系式
        public string judgeCondition;

        // 选项布局方式
        public OptionsArrangementType optionsArrangementType;

        // 答错时是否重置选项
        public bool resetOptionsOnError;

        /// <summary>
        /// True only when exactly one option is marked correct. With two correct options, or none,
        /// it is false.
        /// </summary>
        public bool IsSingleChoice
        {
            get
            {
                var correctCount = 0;
                foreach (var optionDefine in pBOptionDefines)
                {
                    if (optionDefine.answer)
                    {
                        correctCount++;
                    }
                }

                return correctCount == 1;
            }
        }

        /// <summary>
        /// Linear search that returns the first blank with a matching uuid, or null when there is
        /// none.
        /// </summary>
        public PBBlankOption GetPBBlankOption(string uuid)
        {
            foreach (var blankOption in pBBlankOptions)
            {
                if (blankOption.uuid == uuid)
                {
                    return blankOption;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the first sub-description's content as the title, and an empty string when there
        /// are none.
        /// </summary>
        public string GetQuestionTitleHtml()
        {
            return subDescriptionRichText.Length > 0 ? subDescriptionRichText[0].content : string.Empty;
        }

        public ProgramReadingAnswer Answer
        {
            get => mAnswer;
        }

        public float EnterTime { get; set; }
        public int WrongTimes { get; set; }
        public int SuccessTimes { get; set; }
        /// <summary>
        /// The constructor never sets maxErrorCount or calculusName; the render actions fill them
        /// in before the view is shown.
        /// </summary>
        public int maxErrorCount;
        public string calculusName;
        
        /// <summary>
        /// One answer record is reused for every attempt, and InitAnswer resets it in place.
        /// </summary>
        private ProgramReadingAnswer mAnswer = new ProgramReadingAnswer();

        public ProgramReadingTemplate(IConfig config) : base(config)
        {
            {
                // A fixed name, which CreateActiono extends to "ProgramReadingTemplateElement".
                name = "ProgramReadingTemplate";
                // Decides whether option images are placed under the question id's directory.
                var isRecommend = config.ReadBool("isRecommend", false);

                // Without "questionItem" none of this runs. markConfig, marks, jsonMarks and
                // optionsArrangementType stay null, and the option and blank arrays stay empty.
                if (config.Has("questionItem"))
                {
                    var questionInfo = config.Read("questionItem");
                    
                    //读取标注配置
                    markConfig = new MarkConfig();
                    if (questionInfo.Has("markConfig"))
                    {
                        markConfig.Read(questionInfo.Read("markConfig"));
                    }
                    
                    //读取时间区间标注
                    if (questionInfo.Has("timeRanges") && !questionInfo.isNull("timeRanges"))
                    {
                        marks = questionInfo.ReadArray("timeRanges").Select(x => new TimeRangeMark(x)).ToArray();
                        // Keeps the raw JSON text of the same ranges alongside the parsed marks.
                        jsonMarks = questionInfo.Read("timeRanges").ToString();
                    }
                    else
                    {
                        marks = Array.Empty<TimeRangeMark>();
                        jsonMarks = "[]";
                    }
                    
                    judgeCondition = questionInfo.ReadString("judgeCondition", "");

                    var answerModeStr = questionInfo.ReadString("answerMode", string.Empty);
                    // A missing or unknown answerMode throws, which stops the whole question from
                    // being built.
                    answerMode = answerModeStr switch
                    {
                        "COMPLETION" => eAnswerMode.COMPLETION,
                        "CHOICE" => eAnswerMode.CHOICE,
                        "COMPLETION-ONE" => eAnswerMode.COMPLETION_ONE,
                        _ => throw new ArgumentOutOfRangeException()
                    };
                    subDescriptionRichText = questionInfo.ReadArray("subDescriptionRichText").Select(i =>
                    {
                        var data = new SubDescriptionRichText(i);
                        return data;
                    }).ToArray();
                    pBOptionDefines = questionInfo.ReadArray("options").Select(i =>
                    {
                        var option = new PBOptionDefine(i);
                        // Recommended questions pass their questionId as the image directory; all
                        // others pass an empty name.
                        option.SetQuestionResDirName(isRecommend ? $"{commonConfig.questionId}" : "");
                        return option;
                    }).ToArray();
                    // When Read yields null for an absent key, the layout keeps its default of 1.
                    optionsArrangementType = new OptionsArrangementType(questionInfo.Read("optionsArrangementType"));
                    pBBlankOptions = questionInfo.ReadArray("completionBlankList").Select(i =>
                    {
                        var option = new PBBlankOption(i);
                        return option;
                    }).ToArray();

                    //填空题判定规则特殊处理（问题标题带有空：X，这里替换为"var_blank_X"）
                    if (!string.IsNullOrEmpty(judgeCondition))
                    {
                        for (int i = 0; i < pBBlankOptions.Length; i++)
                        {
                            judgeCondition = judgeCondition.Replace($"空{i + 1}", $"var_blank_{i + 1}");
                        }
                    }

                    // Options are reset after a wrong answer unless the key sets this to false.
                    resetOptionsOnError = questionInfo.ReadBool("resetOptionsOnError", true);
                }
            }

            // Reads "questionItem" a second time for the project, video and highlights. Without
            // it, highlights stays null and projectUrl stays null.
            if (config.Has("questionItem"))
            {
                var questionItem = config.Read("questionItem");
                projectUrl = questionItem.ReadString("projectUrl", string.Empty);
                // An unset size type falls back to 1, the smallest font.
                projectFontSizeType = questionItem.ReadInt("projectFontSizeType", 1);
                if (questionItem.Has("playbackVideo"))
                {
                    playbackVideo = new PlaybackVideo(questionItem.Read("playbackVideo"));
                }
                
                var highlights = new List<Highlight>();
                if (questionItem.Has("projectExtend"))
                {
                    var projectExtend = questionItem.Read("projectExtend");
                    var extendContent = projectExtend.ReadString("content", string.Empty);
                    // The content is a JSON array text of highlight objects. A parse failure is
                    // only logged, and any highlights added before the failure are kept.
                    if (!string.IsNullOrEmpty(extendContent))
                    {
                        try
                        {
                            JsonData str = JsonMapper.ToObject(extendContent);
                            for (int i = 0; i < str.Count; i++)
                            {
                                JsonData jd = str[i];
                                highlights.Add(new Highlight(new JsonConfig(jd)));
                            }
                        }
                        catch (Exception e)
                        {
                            HotLog.Debug($"{TAG}Parse highlight failed, error={e}");
                        }
                    }
                }

                this.highlights = highlights.ToArray();
            }

            descriptionRichText = string.Empty;
            if (config.Has("stem"))
            {
                var stem = config.Read("stem");

                // 读取题干讲解音频信息
                if (stem.Has("descriptionRichText"))
                {
                    var rich1 = stem.ReadArray("descriptionRichText");
                    // Takes the first AUDIO item whose content has a non-empty url and stops
                    // there. Audio items without a url are skipped, and later ones are ignored.
                    foreach (var t in rich1)
                    {
                        var type1 = t.ReadString("type", string.Empty);
                        if (type1 == "AUDIO")
                        {
                            // The item's content is itself JSON text. The "{}" default has no url,
                            // so no audio is set.
                            var content = t.ReadString("content", "{}");
                            JsonData jsonData = JsonMapper.ToObject(content);

                            var url = jsonData.ReadString("url", string.Empty);
                            if (!string.IsNullOrEmpty(url))
                            {
                                markAudio = new OnlineRes(url);
                                autoPlay = jsonData.ReadBool("autoPlay", false);
                                break;
                            }
                        }
                    }

                    // The full raw array text is stored whether or not an audio item was found.
                    descriptionRichText = stem.Read("descriptionRichText").ToString();
                }
            }

            // A missing stem or an empty description becomes "[]", so readers can always parse an
            // array.
            descriptionRichText = string.IsNullOrEmpty(descriptionRichText) ? "[]" : descriptionRichText;
            // Clears the condition structs of every feedback in commonConfig after parsing
            // finishes.
            foreach (var questionFeedback in commonConfig.questionFeedbacks)
            {
                questionFeedback.conditionStructs.Clear();
            }
        }

        /// <summary>
        /// Size type 1 gives 20, 2 gives 26, and any other value gives 32; for example, 3 gives 32.
        /// </summary>
        public int GetFontSize()
        {
            switch (projectFontSizeType)
            {
                case 1:
                    return 20;
                case 2:
                    return 26;
                default:
                    return 32;
            }
        }

        /// <summary>
        /// Uses the same mapping as GetFontSize: 1 gives 17, 2 gives 20, and any other value gives
        /// 27.
        /// </summary>
        public int GetLineSpacing()
        {
            switch (projectFontSizeType)
            {
                case 1:
                    return 17;
                case 2:
                    return 20;
                default:
                    return 27;
            }
        }

        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            throw new NotImplementedException();
        }

        public override QuestionRenderAction CreateActiono(Question q, int errorCount, IPlayer player)
        {
            return new ProgramReadingRenderAction(q, errorCount, name + "Element", player);
        }

        public void InitAnswer(eAnswerMode mode)
        {
            mAnswer.Init(mode);
        }

        /// <summary>
        /// Each call counts as one attempt and restarts the cost timing for the next one.
        /// </summary>
        public void CommitAnswer(JsonData answerData, bool isRight)
        {
            mAnswer.SetAnswer(answerData, isRight);
        }

        public void AddTipClickCount()
        {
            mAnswer.tipClickCount++;
        }

        /// <summary>
        /// Seconds add up as a float and are truncated only when the event JSON is built.
        /// </summary>
        public void AddTipPageCostSec(float sec)
        {
            Debug.Log($"{TAG}AddTipPageCostSec, previous={mAnswer.tipPageCostSec}, add={sec}");
            mAnswer.tipPageCostSec += sec;
        }

        public void AddStemClickCount()
        {
            mAnswer.stemClickCount++;
        }

        public void AddPlaybackVideoClickCount()
        {
            mAnswer.playbackVideoClickCount++;
        }

        public void AddAnalyzeAudioClickCount()
        {
            mAnswer.analyzeAudioClickCount++;
        }

        /// <summary>
        /// Sends the skip notification and always reports the question as skipped.
        /// </summary>
        public override bool SkipQuestion()
        {
            //跳过问题
            VeryFacade.Instance.SendNoLogNotificationImmediately("EVT_SKIP_QUESTION");
            return true;
        }

        /// <summary>
        /// Starts interaction checking for the current node and question, but only when the course
        /// proxy has a current question. OnQuestionViewDisappear stops it.
        /// </summary>
        public override void OnQuestionViewAppear()
        {
            base.OnQuestionViewAppear();
            var proxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            var l = proxy.LearningProxy;
            if (proxy.CurQuestion != null)
            {
                InteractionMessageHelper.Instance.BeginCheck(l.CurrentNodeId, proxy.CurQuestion.id);
            }
        }

        public override void OnQuestionViewDisappear()
        {
            base.OnQuestionViewDisappear();
            InteractionMessageHelper.Instance.StopCheck();
        }
    }
}

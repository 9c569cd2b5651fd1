/*
 * Models a hint ("prompt") shown during a question. Each hint has trigger rules and a JSON info
 * payload. A Prompt is built either from a server JSON record (TryParse, marked as a CRM hint) or
 * from a question's feedback config (FromQuestionFeedback). Both paths put the media link under
 * info["url"] and the text under info["content"]. ToH5Content and ToHtml read those keys back to
 * render the hint. The rules list holds groups of Rule objects: TryParse adds a single group, and
 * FromQuestionFeedback adds one group per condition set.
 */
using System.Collections.Generic;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using VeryFS.Framework.App;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One trigger condition: the kind of measurement and the threshold number for it.
    /// </summary>
    public class Rule
    {
        public RuleType ruleType;
        public long ruleNum;
    }

    public class Prompt
    {
        public string id;
        /// <summary>
        /// 题目Id
        /// </summary>
        public int projectId;
        public ContentType contentType;
        /// <summary>
        /// May be a JSON object or a JSON array. ToH5Content handles both, but ToHtml reads keys
        /// directly from it.
        /// </summary>
        public JsonData info;    //此字段在客户端较多使用 需要返回JsonData类型
        public string description;
        public bool isCrmPrompt;   //是否是CRM提示
        public bool isAnswer;
        public string json;
        public int deleted;
        public string contentTypeStr;
        public string infoStr;
        public int tutorId; 
        public string typeStr;
    
        /// <summary>
        /// Returns null on null input or on any exception, such as a missing "rules" or "prompt"
        /// key, a value of the wrong JSON type, an unknown enum name or an "info" string that is
        /// not valid JSON. Errors are logged and never thrown.
        /// </summary>
        public static Prompt TryParse(JsonData jsonData)
        {
            try
            {
                if (jsonData == null)
                    return null;
                
                var prompt = new Prompt();
                prompt.isCrmPrompt = true;
                
                var rule = new List<Rule>();
                // The group is added before it is filled, so every rule from "rules" lands in this
                // one group.
                prompt.rules.Add(rule);
            
                foreach (JsonData item in jsonData["rules"])
                {
                    var t = new Rule();
                    t.ruleType = (RuleType)System.Enum.Parse(typeof(RuleType), (string)item["ruleType"]);
                    t.ruleNum = (long)item["ruleNum"];
                    rule.Add(t);
                }

                var promptJson = jsonData["prompt"];
                // The server id is read as an int and kept as a string, so it matches the string
                // ids that FromQuestionFeedback builds.
                prompt.id = ((int)promptJson["id"]).ToString();
                prompt.projectId = (int)promptJson["projectId"];
                prompt.contentType =
                    (ContentType)System.Enum.Parse(typeof(ContentType), (string)promptJson["contentType"]);
                // "info" arrives as a JSON string and is parsed into a JsonData tree here.
                prompt.info = JsonMapper.ToObject((string)promptJson["info"]);
                prompt.description = (string)promptJson["description"];

                prompt.isAnswer = (string)promptJson["type"] == "ANSWER";
                // "deleted" and "tutorId" are optional and stay 0 when absent.
                if (promptJson.ContainsKey("deleted"))
                {
                    prompt.deleted = (int) promptJson["deleted"];
                }

                if (promptJson.ContainsKey("tutorId"))
                {
                    prompt.tutorId = (int) promptJson["tutorId"];
                }
                if(prompt.contentType == ContentType.TEXT)
                {
                    // 文本型提示
                    prompt.info["content"] = (string)prompt.info["alertSection"];
                    if (prompt.info.ContainsKey("additionalState"))
                    {
                        var str = (string) prompt.info["additionalState"];
                        if (!string.IsNullOrEmpty(str))
                        {
                            prompt.info["additionalState"] = str;
                        }
                    }
                }
                else if (prompt.contentType == ContentType.VIDEO)
                {
                    // 视频型提示，如果提示中包含了url说明是新配置且采用阿里云视频，否则按照提示定义中的四七牛视频url解析
                    if (prompt.info.ContainsKey("url"))
                    {
                        prompt.info["url"] = (string)prompt.info["url"];
                    }
                    else if (prompt.info.ContainsKey("aliVideoUrl"))
                    {
                        prompt.info["url"] = (string)prompt.info["aliVideoUrl"];
                    }
                    else if (prompt.info.ContainsKey("qiniuUrl"))
                    {
                        prompt.info["url"] = (string)prompt.info["qiniuUrl"];
                    }
                }

                return prompt;
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("Prompt TryParse {0}", e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Builds a non-CRM hint from a question's feedback config. It maps condition sets to rule
        /// groups and the answer type to a content type. Answer types not handled below leave
        /// contentType at its default and info empty apart from an optional cover image.
        /// </summary>
        public static Prompt FromQuestionFeedback(int questionId, QuestionFeedback feedback)
        {
            var prompt = new Prompt();

            prompt.projectId = questionId;
            // Small feedback ids are made unique by adding the question id as a prefix. Example:
            // question 12 with feedback 3 gives "12_3", while feedback 1500 gives "1500".
            if (feedback.id < 1000)
                prompt.id = $"{questionId}_{feedback.id}";
            else
                prompt.id = $"{feedback.id}";

            var info = new JsonData();
            prompt.info = info;
            prompt.isCrmPrompt = false;
            var conditions = feedback.conditionStructs;
            if (conditions != null)
            {
                // Each inner condition collection becomes its own rule group, in order.
                foreach (var c in conditions)
                {
                    var rs = new List<Rule>();
                    prompt.rules.Add(rs);
                    foreach (var cs in c)
                    {
                        var r = new Rule();
                        rs.Add(r);
                        // Only minValue becomes the rule threshold.
                        r.ruleNum = cs.minValue;
                        if (cs.minValue == cs.maxValue)
                            cs.maxValue = int.MaxValue;

                        // An unrecognised varName leaves ruleType at its enum default, while the
                        // rule is still added with its threshold.
                        if (cs.varName == "StayTime")
                        {
                            r.ruleType = RuleType.STOPTIME;
                        }
                        else if (cs.varName == "WrongNumber")
                        {
                            r.ruleType = RuleType.WRONG_TIMES;
                        }
                        else if (cs.varName == "NoDragBlockDuration")
                        {
                            r.ruleType = RuleType.NO_DRAG_BLOCK_DURATION;
                        }
                        else if (cs.varName == "NoClickFlagDuration")
                        {
                            r.ruleType = RuleType.NO_CLICK_FLAG_DURATION;
                        }
                    }
                }
            }

            if (feedback.answerType ==
                QuestionFeedback.AnswerType.PICTURE_CONTENT)
            {
                prompt.contentType = ContentType.IMG_TXT_MIX;

                if (!string.IsNullOrEmpty(feedback.content))
                    info["content"] = feedback.content;

                // Image and audio are both optional here. autoPlay is written only when an audio
                // resource exists.
                if (feedback.res != null)
                {
                    info["url"] = feedback.res.GetURL();
                }

                if (feedback.picAudioRes != null)
                {
                    info["audioUrl"] = feedback.picAudioRes?.GetURL();
                    info["autoPlay"] = feedback.autoPlayAudio;
                }

                prompt.info = info;
            }
            else if (feedback.answerType ==
                     QuestionFeedback.AnswerType.AUDIO)
            {
                prompt.contentType = ContentType.AUDIO;

                // The audio and video branches call GetURL on res without a null check, so these
                // feedback types need a resource.
                info["url"] = feedback.res.GetURL();
                info["autoPlay"] = feedback.autoPlayAudio;
            }
            else if (feedback.answerType ==
                     QuestionFeedback.AnswerType
                         .VIDEO)
            {
                prompt.contentType = ContentType.VIDEO;
                info["url"] = feedback.res.GetURL();
            }
            else if (feedback.answerType ==
                     QuestionFeedback.AnswerType
                         .RICHTEXT)
            {
                prompt.contentType = ContentType.RICHTEXT;
                info["content"] = feedback.content;
            }

            if (!string.IsNullOrEmpty(feedback.coverImageUrl)) {
                info["coverImageUrl"] = feedback.coverImageUrl;
            }
            // Copies the feedback's triggerEffect over the default of true.
            prompt.tipAnim = feedback.triggerEffect;
            return prompt;
        }

        /// <summary>
        /// Flattens info into the flat shape used by the H5 page: url, audioUrl, content,
        /// coverImageUrl, id and answerType. For an array, only the first element is read, and
        /// exceptions while reading it are logged rather than thrown.
        /// </summary>
        public JsonData ToH5Content()
        {
            var content = new JsonData();

            QuestionFeedback.AnswerType answerType;
            if (info.IsArray)
            {
                try
                {
                    if (info[0] != null)
                    {
                        content["url"] = info[0].ReadString("url");
                        content["audioUrl"] = info[0].ReadString("audioUrl");
                        content["content"] = info[0].ReadString("content");
                        content["content"] = info[0].ReadString("content");
                        content["coverImageUrl"] = info[0].ReadString("coverImageUrl");
                    }
                }
                catch (System.Exception e)
                {
                    IL2Log.LogError(e.Message, "PromptData.ToH5Content");
                }
            }
            else
            {
                content["url"] = info.ReadString("url");
                content["audioUrl"] = info.ReadString("audioUrl");
                content["content"] = info.ReadString("content");
                content["coverImageUrl"] = info.ReadString("coverImageUrl");
            }
            content["id"] = id;

            // TEXT and any content type without a case keep this PICTURE_CONTENT default.
            answerType = QuestionFeedback.AnswerType.PICTURE_CONTENT;
            switch(contentType)
            {
                case ContentType.IMAGES:
                case ContentType.IMG_TXT_MIX:
                    answerType = QuestionFeedback.AnswerType.PICTURE_CONTENT;
                    break;
                case ContentType.VIDEO:
                    answerType = QuestionFeedback.AnswerType.VIDEO;
                    break;
                case ContentType.AUDIO:
                    answerType = QuestionFeedback.AnswerType.AUDIO;
                    break;
                case ContentType.RICHTEXT:
                    answerType = QuestionFeedback.AnswerType.RICHTEXT;
                    break;
            }

            // The enum is written by name, for example "VIDEO", not as its number.
            content["answerType"] = string.Format("{0}", answerType);
            return content;
        }

        /// <summary>
        /// Builds an HTML fragment. Non-empty content becomes a leading paragraph, and each content
        /// type then appends its media. Example: content "Hi" with IMG_TXT_MIX and url "a.png"
        /// gives &lt;p&gt;Hi&lt;/p&gt;&lt;img src="a.png"&gt;. Values are concatenated in as they
        /// are.
        /// </summary>
        public string ToHtml()
        {
            string html=string.Empty;

            string description=info.ReadString("content","");

            if(!string.IsNullOrEmpty(description))
            {
                html+="<p>"+description+"</p>";
            }

            switch (contentType)
            {
                case ContentType.IMG_TXT_MIX:
                     string str=info.ReadString("url",string.Empty);
                     if (!string.IsNullOrEmpty(str))
                     {                        
                        html += "<img src=\"" + str + "\">";
                     }
                     break;
                case ContentType.VIDEO:
                     // The cover image becomes the video poster, and the source is always declared
                     // as video/mp4.
                     html+="<p><video poster=\""+info.ReadString("coverImageUrl",string.Empty)+
                     "\" controls=\"true\">"+"<source src=\""+info.ReadString("url",string.Empty)+"\" type=\"video/mp4\"/>"+ "</video></p>";                            
                     break;
                case ContentType.RICHTEXT:
                     // Rich text content is already HTML, so it replaces the leading paragraph
                     // that wraps it.
                     html=description;
                     break;
                default:
                     // Other types never return an empty string: with no content they yield an
                     // empty paragraph.
                     if(string.IsNullOrEmpty(html))
                     {
                         html+="<p></p>";
                     }
                     break;
            }

            return html;

        }

        /// <summary>
        /// Outer list = groups of rules, inner list = the rules in one group.
        /// </summary>
        public List<List<Rule>> rules = new List<List<Rule>>();
        public bool tipAnim = true;
    }
}

/*
 * Turns a recording-question config into read-only settings, per-group feedback entries and
 * pass-condition keywords. It holds one shared RecordAnswer that the other methods mutate and pass
 * on. ShowQuestionUI resets that answer and opens the speaking window. Submit uploads the recorded
 * media with retries and auto-saves the result. BuildAnswerFromJson and RequestDraft refill the
 * answer from saved JSON. Each change is forwarded through CommitAnswer to the course's current
 * question, tagged with an event type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

using FairyGUI;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using VeryFS.BehaviorTree.Runtime;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Raw recording handed to Submit. FinishAnswer uploads bytes under ext and copies time and
    /// duration into the answer even when no upload is made.
    /// </summary>
    public class AVUploadInfo
    {
        public byte[] bytes;
        public int duration;
        public DateTime time;
        public string ext;
    }

    /// <summary>
    /// One entry per element of keyWordGroups. picUrls can contain null slots where an image had no
    /// usable URL.
    /// </summary>
    public class RecordQustionFeedBack
    {
        /// 反馈内容
        public string content;
        public string audioUrl;
        public string[] picUrls;
        public string videoUrl;
        public bool isPassCondition;
    }

    public class RecordQuestionTemplate : QuestionTemplate
    {
        /// <summary>
        /// Overwritten from config in the constructor, then raised to at least 1 and capped by a
        /// positive maxDurationSeconds.
        /// </summary>
        public readonly int minDurationSeconds = 1;
        /// <summary>
        /// 总时限
        /// </summary>
        public readonly int maxDurationSeconds = 600;
        public readonly bool displayCloseButton;
        public readonly bool displayMask;
        /// <summary>
        /// 录制限时
        /// </summary>
        public readonly int durationSeconds;
        public readonly bool videoFrameAllow = false;
        public readonly string videoFrameCover = "";

        /// <summary>
        /// Config stores a percentage, so 100 becomes 1.0 and 150 becomes 1.5.
        /// </summary>
        public readonly float videoFrameCoverScale = 1.0f;
        public readonly Vector2Int videoFrameCoordinate = Vector2Int.zero;

        /// <summary>
        /// The single answer instance shared by every method here; BuildAnswerFromJson returns this
        /// same object rather than a new one.
        /// </summary>
        public readonly RecordAnswer answer;
        /// <summary>
        /// Set to 600 at the end of the constructor regardless of config.
        /// </summary>
        public readonly float skipSeconds;
        public readonly string tipAudioUrl;
        public readonly string tipContent;
        /// <summary>
        /// Read from the config key timeTipShow.
        /// </summary>
        public readonly bool show321;
        public readonly bool autoNext;
        public readonly int videoFrameCoverLayer;
        /// 通过条件在feedBack索引中的第几位
        public readonly int passConditionIndex = -1;
        /// <summary>
        /// Read from videoTriggerEnabled, default true. When false, FinishAnswer records time and
        /// duration but uploads nothing, so the answer URLs stay empty.
        /// </summary>
        public readonly bool needSaveUrl;
        public readonly string videoUrl;
        public readonly float videoScale = 1f;
        public readonly Vector2Int videoCoordinate = Vector2Int.zero;
        public readonly bool separateRecordBtn;
        public readonly bool disableGreatAnim;
        public readonly bool disableGreatAudio;
        /// <summary>
        /// Initially the question-level keyWords array, but replaced by the merged keywords of
        /// pass-condition groups when any exist. It is null if neither source is present.
        /// </summary>
        public readonly Config.IConfig[] keyWords;
        /// <summary>
        /// Empty array, not null, when keyWordGroups is missing or null.
        /// </summary>
        public readonly RecordQustionFeedBack[] feedBacks;

        public RecordQuestionTemplate(Config.IConfig config)
            : base(config)
        {
            name = "RecordQuestion";
            answer = new RecordAnswer();
            Config.IConfig questionItem = config.Read("questionItem");
            displayCloseButton = questionItem.ReadBool("displayCloseButton", false);
            displayMask = questionItem.ReadBool("displayMask", false);
            durationSeconds = questionItem.ReadInt("durationSeconds", 35);
            videoFrameAllow = questionItem.ReadBool("videoFrameAllow", false);
            videoFrameCover = questionItem.ReadString("videoFrameCover", "");
            videoFrameCoverLayer = questionItem.ReadInt("videoFrameCoverLayer", 0);

            show321 = questionItem.ReadBool("timeTipShow", false);
            autoNext = questionItem.ReadBool("autoNext", false);
            needSaveUrl = questionItem.ReadBool("videoTriggerEnabled", true);
            // Read raw here and corrected by the clamp further down.
            minDurationSeconds = questionItem.ReadInt("minDurationSeconds", 1);
            maxDurationSeconds = questionItem.ReadInt("maxDurationSeconds", 600);

            videoUrl = questionItem.ReadString("videoUrl", "");
            int videoScaleValue = questionItem.ReadInt("videoScale", 100);
            videoScale = videoScaleValue * 0.01f;
            if (questionItem.Has("coordinate"))
                videoCoordinate = new Vector2Int(questionItem.Read("coordinate").ReadInt("x"), questionItem.Read("coordinate").ReadInt("y"));


            separateRecordBtn = questionItem.ReadBool("separateRecordBtn", false);
            disableGreatAnim = questionItem.ReadBool("disableAnim", false);
            disableGreatAudio = questionItem.ReadBool("disableAudio", false);


            // Worked cases: min 0 becomes 1; min 20 with max 10 becomes 10; min 5 with max 0 stays
            // 5, because a non-positive max skips the cap.
            if (minDurationSeconds < 1)
                minDurationSeconds = 1;
            if (minDurationSeconds > maxDurationSeconds && maxDurationSeconds > 0)
                minDurationSeconds = maxDurationSeconds;

            // Has and isNull are both checked so an explicit null in the config leaves keyWords
            // unset.
            if (questionItem.Has("keyWords") && questionItem.isNull("keyWords") == false)
            {
                keyWords = questionItem.ReadArray("keyWords");
            }

            int videoFrameCoverScaleValue = questionItem.ReadInt("videoFrameCoverScale", 100);
            videoFrameCoverScale = videoFrameCoverScaleValue * 0.01f;
            if (questionItem.Has("videoFrameCoordinate") && questionItem.isNull("videoFrameCoordinate") == false)
            {
                videoFrameCoordinate = new Vector2Int(
                     questionItem.Read("videoFrameCoordinate").ReadInt("x"),
                     questionItem.Read("videoFrameCoordinate").ReadInt("y"));
            }


            // When analyze is absent, tipAudioUrl and tipContent are never assigned and remain
            // null rather than empty.
            if (config.Has("analyze") && config.isNull("analyze") == false)
            {
                Config.IConfig analyze = config.Read("analyze");

                // 处理音频URL
                if (analyze.Has("audioUrl"))
                {
                    tipAudioUrl = BuildMediaUrl(analyze.Read("audioUrl"));
                }
                else
                {
                    tipAudioUrl = string.Empty;
                }

                // 处理内容
                if (analyze.Has("contents"))
                {
                    Config.IConfig[] contents = analyze.ReadArray("contents");
                    if (contents.Length == 0)
                    {
                        tipContent = string.Empty;
                    }
                    else
                    {
                        // 只取第一个content
                        System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                        // The bound of 1 reads only contents[0], so the newline separator is never
                        // appended. tipContent is that single text, or empty when it is null or
                        // empty.
                        for (int i = 0; i < 1; i++)
                        {
                            Config.IConfig content = contents[i];
                            string contentStr = content.ReadString("content");
                            if (!string.IsNullOrEmpty(contentStr))
                            {
                                if (strBuilder.Length > 0)
                                    strBuilder.Append('\n');
                                strBuilder.Append(contentStr);
                            }
                        }
                        tipContent = strBuilder.ToString();
                    }
                }
                else
                {
                    tipContent = string.Empty;
                }
            }

            // Each group yields one feedback entry at the same index, so feedBacks[i] lines up
            // with keyWordGroups[i] and with passConditionIndex.
            if (questionItem.Has("keyWordGroups") && questionItem.isNull("keyWordGroups") == false)
            {
                Config.IConfig[] keyWordGroups = questionItem.ReadArray("keyWordGroups");
                feedBacks = new RecordQustionFeedBack[keyWordGroups.Length];
                // Collect conditions from all passConditions
                List<Config.IConfig> conditionsList = new List<Config.IConfig>();
                for (int i = 0; i < keyWordGroups.Length; i++)
                {
                    Config.IConfig recordOption = keyWordGroups[i];
                    RecordQustionFeedBack feedBack = new RecordQustionFeedBack
                    {
                        content = string.Empty,
                        audioUrl = string.Empty,
                        videoUrl = string.Empty,
                        isPassCondition = recordOption.ReadBool("isPassCondition", false),
                    };
                    // Only pass-condition groups contribute keywords; their arrays are
                    // concatenated in group order into conditionsList.
                    if (feedBack.isPassCondition)
                    {
                        passConditionIndex = i;

                        if (recordOption.Has("keyWords") && recordOption.isNull("keyWords") == false)
                        {
                            Config.IConfig[] kws = recordOption.ReadArray("keyWords");
                            if (kws.Length > 0)
                            {
                                conditionsList.AddRange(kws);
                            }
                        }
                    }

                    if (recordOption.Has("feedback") && recordOption.isNull("feedback") == false)
                    {
                        Config.IConfig feedbackObj = recordOption.Read("feedback");
                        if (feedbackObj.Has("contents") && feedbackObj.isNull("contents") == false)
                        {
                            Config.IConfig[] feedbackObjContents = feedbackObj.ReadArray("contents");
                            for (int j = 0; j < feedbackObjContents.Length; j++)
                            {
                                Config.IConfig item = feedbackObjContents[j];
                                // The first non-empty content text wins and later ones are
                                // ignored; if none qualifies, content stays empty.
                                string text = item.ReadString("content", string.Empty);
                                if (!string.IsNullOrEmpty(text))
                                {
                                    feedBack.content = text;
                                    break;
                                }
                            }
                        }

                        if (feedbackObj.Has("audioUrl") && feedbackObj.isNull("audioUrl") == false)
                        {
                            feedBack.audioUrl = BuildMediaUrl(feedbackObj.Read("audioUrl"));
                        }

                        if (feedbackObj.Has("videoUrl") && feedbackObj.isNull("videoUrl") == false)
                        {
                            feedBack.videoUrl = BuildMediaUrl(feedbackObj.Read("videoUrl"));
                        }

                        if (feedbackObj.Has("images") && feedbackObj.isNull("images") == false)
                        {
                            Config.IConfig[] images = feedbackObj.ReadArray("images");
                            // Sized to the image count so indices match the config. Images with a
                            // missing, null or unresolvable imageUrl leave a null slot.
                            feedBack.picUrls = new string[images.Length];
                            if (images.Length > 0)
                            {
                                for (int j = 0;
                                     j < images.Length;
                                     j++)
                                {
                                    if (images[j].Has("imageUrl") == false || images[j].isNull("imageUrl"))
                                        continue;

                                    string imageUrl = BuildMediaUrl(images[j].Read("imageUrl"));
                                    if (string.IsNullOrEmpty(imageUrl))
                                    {
                                        continue;
                                    }
                                    feedBack.picUrls[j] = imageUrl;

                                }
                            }
                        }
                    }
                    feedBacks[i] = feedBack;
                }

                // Merge all passConditions' conditions into keyWords
                if (conditionsList.Count > 0)
                {
                    // Overrides any question-level keyWords read earlier, but only when at least
                    // one pass-condition keyword was found.
                    keyWords = conditionsList.ToArray();
                }
            }
            else
            {
                feedBacks = Array.Empty<RecordQustionFeedBack>();
            }

            // Assigned last, after all config parsing.
            skipSeconds = 600;
        }

        /// <summary>
        /// Resolves a media object to a URL. A non-empty url starting with "http" is returned as
        /// is. Otherwise httpPre and relativePath are joined with exactly one slash and a dotted
        /// suffix is appended. Example: httpPre "p/", relativePath "/a", suffix "mp3" gives
        /// "p/a.mp3". It returns empty when either httpPre or relativePath is empty.
        /// </summary>
        private static string BuildMediaUrl(Config.IConfig urlObj)
        {
            if (urlObj == null) return string.Empty;

            string httpPre = urlObj.ReadString("httpPre", "");
            string relativePath = urlObj.ReadString("relativePath", "");
            string suffix = urlObj.ReadString("suffix", "");
            string url = urlObj.ReadString("url", "");

            // 优先使用url
            if (!string.IsNullOrEmpty(url))
            {
                if (url.StartsWith("http"))
                    return url;
            }

            // 拼接URL: httpPre + relativePath + suffix
            if (!string.IsNullOrEmpty(httpPre) && !string.IsNullOrEmpty(relativePath))
            {
                string result = httpPre.TrimEnd('/') + "/" + relativePath.TrimStart('/');
                if (!string.IsNullOrEmpty(suffix))
                {
                    // suffix可能已经包含点号，也可能没有
                    string ext = suffix.StartsWith(".") ? suffix : "." + suffix;
                    result += ext;
                }
                return result;
            }

            return string.Empty;
        }


        /// <summary>
        /// The node name is the template name plus "Element", which is "RecordQuestionElement"
        /// given the name set in the constructor.
        /// </summary>
        public override QuestionRenderAction CreateActiono(Question q, int errorCount, global::Dravilix.Morton3D.Player.IPlayer player)
        {
            return new RecordQuestionRenderAction(q, errorCount, name + "Element", player);
        }



        public override ExamQuestionContent CreateExamQuestionContent(GComponent root, Question q,
            EQuestionContentMode mode)
        {
            return new RecordQuestionContent(root, q, mode);
        }

        #region BuildAnswerFromJson

        /// <summary>
        /// Reads only the first entry of the answer array, and loads its data[0] only when its type
        /// is "record". beginTime, costSec and timestamp are copied whenever present. It returns
        /// null when there is no non-empty answer array.
        /// </summary>
        public override IQuestionAnswer BuildAnswerFromJson(LitJson.JsonData answerJson)
        {
            if (answerJson.ContainsKey("answer") && answerJson["answer"].IsArray && answerJson["answer"].Count > 0)
            {
                var js = answerJson["answer"];
                if (js.IsArray && js.Count > 0)
                {
                    var firstAnswer = js[0];
                    if (firstAnswer["type"].ToString() == "record" && firstAnswer.ContainsKey("data"))
                    {
                        answer.FromJson(firstAnswer["data"][0]);
                    }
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
        #endregion

        /// <summary>
        /// Counts as answered when either the audio or the video URL is non-empty; a recording kept
        /// only locally does not count.
        /// </summary>
        public bool IsAnswerValid()
        {
            // Valid if there's actual user content (audio or video recording)
            if (string.IsNullOrEmpty(answer.audio.url) && string.IsNullOrEmpty(answer.video.url))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Clears the media and pass state without marking the answer skipped, then commits a
        /// SnapShot event.
        /// </summary>
        public void InvalidateAnswer()
        {
            answer.label.isSkipped = false;
            answer.video.url = "";
            answer.audio.url = "";
            answer.video.recordCaptureUrl = "";
            answer.IsPasssed = false;

            // Record invalidation delta
            CommitAnswer(answer, EventBuilder.EventType.SnapShot);
        }

        /// <summary>
        /// Marks the answer skipped with its media cleared and commits it with the default None
        /// event type.
        /// </summary>
        public void SkipAnswer()
        {
            answer.label.isSkipped = true;
            answer.video.url = "";
            answer.audio.url = "";
            answer.video.recordCaptureUrl = "";
            answer.IsPasssed = false;
            CommitAnswer(answer);
        }

        /// <summary>
        /// Builds a separate answer bound to the course's current question with IsRight set to 0.
        /// The shared answer field is left untouched.
        /// </summary>
        public void WrongAnswer(EventBuilder.EventType eventType)
        {
            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            RecordAnswer wrongAnswer = new RecordAnswer();
            wrongAnswer.SetQuestion(courseProxy.CurQuestion);
            wrongAnswer.label.isSkipped = false;
            wrongAnswer.video.url = "";
            wrongAnswer.audio.url = "";
            wrongAnswer.video.recordCaptureUrl = "";
            wrongAnswer.IsRight = 0;
            CommitAnswer(wrongAnswer, eventType);
        }

        /// <summary>
        /// Commits the shared answer in its current state with the default None event type.
        /// </summary>
        public void CommitBegin()
        {
            CommitAnswer(answer);
        }



        /// <summary>
        /// Clears both URLs first so that FinishAnswer uploads each provided recording. The whole
        /// call takes at least 0.5 seconds; for example, finishing in 0.2 s adds a 0.3 s wait.
        /// </summary>
        public async FSTask Submit(AVUploadInfo video, AVUploadInfo audio)
        {

            const float MIN_DISPLAY_TIME = 0.5f;

            var startTime = Time.realtimeSinceStartup;
            {
                bool done = false;
                int retryCount = 3;
                answer.video.url = string.Empty;
                answer.audio.url = string.Empty;
                while (!done && retryCount > 0)
                {
                    retryCount--;
                    // Up to three attempts. A media part uploaded in an earlier attempt already
                    // has a URL, so a retry re-sends only what failed. After three failures Submit
                    // throws.
                    done = await FinishAnswer(video, audio, this.needSaveUrl);
                }

                if (!done)
                {
                    throw new Exception("Failed to commit myworks");
                }
            }

            var elapsed = Time.realtimeSinceStartup - startTime;
            var remaining = Math.Max(MIN_DISPLAY_TIME - elapsed, 0);

            if (remaining > 0)
            {
                await new WaitForSeconds(remaining).AsTask();
            }
        }

        /// <summary>
        /// Returns false as soon as an upload yields an empty URL, without committing. Otherwise it
        /// commits the answer as an AutoSave event and returns true. Media with a null wrapper or
        /// null bytes is skipped.
        /// </summary>
        async FSTask<bool> FinishAnswer(AVUploadInfo video, AVUploadInfo audio, bool needSaveUrl)
        {
            var app = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            // 必须上传成功video & audio才commit
            if (video != null && video.bytes != null && string.IsNullOrEmpty(answer.video.url))
            {
                if (needSaveUrl)
                {
                    var videoUrl = await WebAPI.Instance.UploadToOss(app.UserId, video.bytes, video.ext, "/record/video");
                    if (string.IsNullOrEmpty(videoUrl))
                        return false;

                    answer.video.url = videoUrl;
                }

                answer.video.time = video.time;
                answer.video.duration = video.duration;
            }

            if (audio != null && audio.bytes != null && string.IsNullOrEmpty(answer.audio.url))
            {
                if (needSaveUrl)
                {
                    var audioUrl = await WebAPI.Instance.UploadToOss(app.UserId, audio.bytes, audio.ext, "/record/audio");
                    if (string.IsNullOrEmpty(audioUrl))
                        return false;

                    answer.audio.url = audioUrl;
                }
                answer.audio.time = audio.time;
                answer.audio.duration = audio.duration;
            }

            answer.IsPasssed = answer.IsPasssed;
            answer.label.isSkipped = false;
            CommitAnswer(answer, EventBuilder.EventType.AutoSave);
            return true;
        }

        /// <summary>
        /// async void, so callers cannot await it. It resets the answer, waits 100 ms once if
        /// PopupRecordMediator is still registered, then opens the speaking window without waiting
        /// for it.
        /// </summary>
        public async void ShowQuestionUI()
        {
            this.answer.Reset();

            // waiting for recording insatace to be released
            var recordMediator = VeryFacade.Instance.RetrieveMediator("PopupRecordMediator");
            if (recordMediator != null)
            {
                await FSTask.Delay(100);
            }

            VeryFacade.Instance.ShowWindowAsync("PopupSpeaking.Morton", null, false);
        }

        /// <summary>
        /// The parameter shadows the answer field, so whatever answer is passed is what gets
        /// committed. Nothing happens when the course has no current question.
        /// </summary>
        async void CommitAnswer(IQuestionAnswer answer, EventBuilder.EventType type = EventBuilder.EventType.None)
        {
            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            var app = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            {
                courseProxy.CurQuestion?.CommitAnswer(answer, type);
            }
        }

        #region Draft

        /// <summary>
        /// Restores this question's answer from the latest draft of the current calculus. It
        /// returns false only when the request was canceled, after shutting the course down; a
        /// missing or unparsable draft still returns true.
        /// </summary>
        public async FSTask<bool> RequestDraft()
        {
            LitJson.JsonData data = null;
            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            {
                data = await courseProxy.LearningProxy.GetDraft(courseProxy.LearningProxy.CurrentCalculusId, false);
            }

            if (WebAPI.Instance.IsRequestCanceled)
            {
                await courseProxy.Shutdown(false);
                return false;
            }

            if (data != null)
            {
                try
                {
                    LitJson.JsonData saveData = data;
                    // A draft list uses its last element as the newest save; an empty list means
                    // there is nothing to restore.
                    if (data != null && data.IsArray)
                    {
                        // 取最后一个元素
                        if (data.Count > 0)
                        {
                            saveData = data[data.Count - 1];
                        }
                        else
                        {
                            saveData = null;
                        }
                    }

                    if (saveData != null && saveData.ContainsKey("contentJson"))
                    {
                        // contentJson holds JSON as a string, so it is parsed a second time to
                        // reach questionList.
                        LitJson.JsonData draftJson = LitJson.JsonMapper.ToObject((string)saveData["contentJson"]);
                        if (draftJson.ContainsKey("questionList") && draftJson["questionList"].IsArray)
                        {
                            foreach (LitJson.JsonData item in draftJson["questionList"])
                            {
                                // Matches entries by questionId; entries without an id are
                                // skipped.
                                if (item.ContainsKey("id") && commonConfig.questionId == (int)item["id"])
                                {
                                    if (item.ContainsKey("answerList") && item["answerList"].IsArray && item["answerList"].Count > 0)
                                    {
                                        var answerListItem = item["answerList"][0];
                                        var js = answerListItem["answer"];
                                        if (js.IsArray && js.Count > 0)
                                        {
                                            // Timing fields are copied before the type check, so
                                            // they are restored even when the first answer is not
                                            // a record.
                                            if (answerListItem.ContainsKey("timestamp"))
                                            {
                                                this.answer.Timestamp = (long)answerListItem["timestamp"];
                                            }
                                            if (answerListItem.ContainsKey("beginTime"))
                                            {
                                                this.answer.BeginTime = (long)answerListItem["beginTime"];
                                            }
                                            if (answerListItem.ContainsKey("costSec"))
                                            {
                                                this.answer.CostSec = (long)answerListItem["costSec"];
                                            }
                                            var firstAnswer = js[0];
                                            if (firstAnswer["type"].ToString() == "record" && firstAnswer.ContainsKey("data"))
                                            {
                                                // Only data[0] is loaded. The UpdateDraft commit and
                                                // the break then stop at the first matching question
                                                // with record data.
                                                this.answer.FromJson(firstAnswer["data"][0]);

                                                // 触发deltaSync更新，确保一致
                                                CommitAnswer(this.answer, EventBuilder.EventType.UpdateDraft);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Parse errors are only logged, and the method still returns true.
                    Debug.LogErrorFormat("parse draft has e {0} \n {1}", e.Message, e.StackTrace);
                }
            }
            return true;
        }
        #endregion
    }
}

/*
 * Stores a recording answer (video, audio, a label and a few counters) and moves it to and from
 * LitJson data. FromJson restores the fields from a saved object. BuildAnswerData writes them out
 * again, together with user, class and course details taken from the facade's "AppProxy" and
 * "CourseProxy". The nested AVData and LabelData structs each do their own half of that
 * conversion. The right/wrong code in _isRight is recomputed whenever IsPasssed is assigned, from
 * the pass flag and whichever media URLs are present at that moment.
 */
using System;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;

namespace Dravilix.Morton3D.Player
{
    public class RecordAnswer : BaseQuestionAnswer
    {
        /// <summary>
        /// Returned as AnswerType, so it names this answer kind to the base class.
        /// </summary>
        public const string Type = "record";

        public AVData video;
        public AVData audio;
        public LabelData label;

        /// <summary>
        /// Written out and read back as "finishTimes"; Reset sets it to zero.
        /// </summary>
        public int finishTimes;
        
        private bool _isPassed;
        public bool IsPasssed
        {
            get => _isPassed;
            set
            {
                _isPassed = value;
                // The check reads the media URLs as they are at assignment time. Any later change
                // to audio or video does not update _isRight until IsPasssed is set again.
                this._isRight = IsPasssed ? 1 : (string.IsNullOrEmpty(audio.url) && string.IsNullOrEmpty(video.url) ? 2 : 0);
            }
        }

        
        
        /// <summary>
        /// Must be given through SetQuestion before BuildAnswerData runs, because question.id is
        /// read there.
        /// </summary>
        Question question;

        protected override string AnswerType => Type;

        public string txtContent;

        public int lastfeedbackIndex = -1;

        public RecordAnswer()
        {
            // Starts at 2, the same code the IsPasssed setter gives when there is no pass and no
            // media.
            _isRight = 2;
            _questionType = "RECORD";
            _runTimes = 1;
            this.IsCompleted = true;
        }

        public void SetQuestion(Question q)
        {
            question = q; 
        }

        /// <summary>
        /// Reset leaves IsPasssed, lastfeedbackIndex and txtContent as they were; only the
        /// counters, media, label and times go back to defaults.
        /// </summary>
        /// <summary>The answer as a homework commit carries it: its answer data as JSON.</summary>
        public override string ToHomework()
        {
            return BuildAnswerData().ToJson();
        }

        public void Reset()
        {
            _isRight = 2;
            finishTimes = 0;
            // A defaulted AVData has null URLs, and the IsNullOrEmpty checks in the setter and in
            // BuildAnswerData accept null.
            video = default;
            audio = default;
            label = default;
            
            Timestamp = 0;
            BeginTime = 0;
        }

        public void FromJson(JsonData jsonData)
        {
            finishTimes = jsonData.ReadInt("finishTimes");
            if (jsonData.ContainsKey("video"))
            {
                // video is a field, so calling FromJson on it changes the stored struct itself and
                // not a copy.
                video.FromJson(jsonData["video"]);
            }

            if (jsonData.ContainsKey("audio"))
            {
                audio.FromJson(jsonData["audio"]);
            }

            if (jsonData.ContainsKey("label"))
            {
                label.FromJson(jsonData["label"]);
            }

            // This comes after the media is loaded, so the setter sees the restored URLs when it
            // recomputes _isRight. A missing "isPassed" key leaves both the flag and _isRight
            // unchanged.
            if (jsonData.ContainsKey("isPassed"))
            {
                IsPasssed = jsonData.ReadBool("isPassed");
            }

            if (jsonData.ContainsKey("lastfeedbackIndex"))
            {
                lastfeedbackIndex = jsonData.ReadInt("lastfeedbackIndex");
            }

            if (jsonData.ContainsKey("txtContent"))
            {
                txtContent = jsonData.ReadString("txtContent");
            }
        }
        /// <summary>
        /// Builds a JSON array holding a single answer object. Video and audio are included only
        /// when their URL is non-empty, while the label, user and course blocks are always
        /// included.
        /// </summary>
        protected override JsonData BuildAnswerData()
        {   
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            
            var data = new JsonData();
            data.SetJsonType(JsonType.Array);
            
            var json = new JsonData();

            json["finishTimes"] = finishTimes;

            json["isPassed"] = IsPasssed;
            json["lastfeedbackIndex"] = lastfeedbackIndex;
            json["txtContent"] = txtContent;
            
            if (!String.IsNullOrEmpty(video.url))
            {
                json["video"] = video.ToJson();
            }

            if (!String.IsNullOrEmpty(audio.url))
            {
                json["audio"] = audio.ToJson();
            }

            json["label"] = label.ToJson();
            
            json["user"] = new JsonData()
            {
                ["name"] = appProxy.UserInfo != null && !string.IsNullOrEmpty(appProxy.UserInfo.nickname) ? appProxy.UserInfo.nickname : "小创客",
                ["id"] = appProxy.UserId,
                ["classInfo"] = BuildClassInfo(appProxy._classInfo)
            };
        
            json["courseInfo"] = new JsonData()
            {
                ["questionId"] = question.id,
                ["nodeId"] = courseProxy.LearningProxy != null ? courseProxy.LearningProxy.CurrentNodeId : -1,
                ["nodeName"] = courseProxy.GetCurrnetNodeName()
            };
        
            data.Add(json);
            return data;
        }

        /// <summary>
        /// Without class info, the result carries only classId -1.
        /// </summary>
        private JsonData BuildClassInfo(Scripts.Hotfix.ClassInfo classInfo)
        {
            JsonData data = new JsonData();
            if (classInfo != null)
            {
                data["classId"] = classInfo.classId;
                data["className"] = classInfo.className;
                data["teacherId"] = classInfo.teacherId;
                data["teacherNickName"] = classInfo.teacherNickName;
                data["teacherAvatarUrl"] = classInfo.teacherAvatarUrl;
                data["termId"] = classInfo.termId;
            }
            else
            {
                data["classId"] = -1;
            }

            return data;
        }

        public struct AVData
        {
            public string url;
            public int duration;
            public DateTime time;
            public string recordCaptureUrl;

            public JsonData ToJson()
            {
                var data = new JsonData();
                // Any URL not starting with "http" is written as an empty string. BuildAnswerData
                // calls this only when url is non-empty, so url is never null here.
                data["url"] = url.StartsWith("http")? url :  string.Empty;
                data["duration"] = duration;
                data["time"] = time.ToString();
                // recordCaptureUrl is left out entirely when it is null, and written as empty when
                // it is not an http URL.
                if (recordCaptureUrl != null) data["recordCaptureUrl"] = recordCaptureUrl.StartsWith("http")? recordCaptureUrl :  string.Empty;
                return data;
            }

            public void FromJson(JsonData jsonData)
            {
                url = jsonData.ReadString("url");
                // Keeps only URLs that start with "http" and clears any other value.
                url = url.StartsWith("http")? url :  string.Empty;
                duration = jsonData.ReadInt("duration");
                recordCaptureUrl = jsonData.ReadString("recordCaptureUrl");
                recordCaptureUrl = recordCaptureUrl.StartsWith("http")? recordCaptureUrl :  string.Empty;
                // If parsing fails, TryParse leaves time as DateTime.MinValue.
                DateTime.TryParse(jsonData.ReadString("time"), out time);
            }
        }

        public struct LabelData
        {
            public bool isSkipped;
            public int audioStatus;
            public int videoStatus;

            public JsonData ToJson()
            {
                var data = new JsonData();
                // The JSON key is "skip", not the field name, and FromJson reads the same key.
                data["skip"] = isSkipped;
                data["audioStatus"] = audioStatus;
                data["videoStatus"] = videoStatus;
                return data;
            }

            public void FromJson(JsonData jsonData)
            {
                isSkipped = jsonData.ReadBool("skip");
                audioStatus = jsonData.ReadInt("audioStatus");
                videoStatus = jsonData.ReadInt("videoStatus");
            }
        }
    }
}

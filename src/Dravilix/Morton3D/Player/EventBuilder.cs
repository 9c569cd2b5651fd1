using LitJson;
using UnityEngine;
using Scripts.Hotfix;
namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Builds the JSON records a player sends to the learning-event report, as plain LitJson
    /// objects that the caller hands on.
    /// </summary>
    public class EventBuilder
    {
        public enum RunCodeErrorType
        {
            errorReg = 0,
            notErrorReg = 1,
            None = 2,
            // The kinds below go out by name (AnswerBuildParam.Builder.SetRunErrorType), so their
            // numbers carry no meaning.
            errorRegBefore,     // a rule check before the run failed
            errorRegAfter,      // a rule check after the run failed
            notErrorCpp,        // a C++ run passed the after-run check
            pythonError,        // the runtime itself failed
            Code,               // the code raised the error
            UA,                 // the error came from outside the code
            RuntimeError,       // a board run failed
            RegexBeforePlayError, // a board rule check before play failed
            ParseCppError,      // the C++ code did not parse
        }

        /// <summary>
        /// Save kinds of a hardware answer, sent as save_type. The server's numbers for these are
        /// not known here: the members keep their declaration order.
        /// </summary>
        public enum SaveType
        {
            Save,
            Snapshot,
            Manual,
            CommitState,    // the C++ IDE's save of the commit state
        }

        public enum EventType
        {
            None = 0,
            Begin = 1,
            Quit = 2,
            AutoSave = 3,
            SnapShot = 4,
            End = 5,
            Homework = 6,
            HeartBeat = 7,
            BusinessRecord = 8,
            DeviceInfo = 9,
            BeginLeaveLearning = 10,
            EndLeaveLearning = 11,
            LoadSuccess = 12,	// 资源加载完成上报
            RunCodeError = 13,	//AI编程,执行失败
            Answering = 14,		//回答中心题库互动问题
            HardwareInfo = 15,	//硬件设备信息
            QuestionEnd = 16,	//实时推荐提交结束
            UpdateDraft = 17,   //更新草稿
            Action = 18,        //行为
            TemporaryEnd,       // an interim end that carries a snapshot
            ForceEnd,           // an end forced by leaving the course
            ChapterEnd,         // a chapter finished
            ChapterPause,       // a chapter left before its end
            EndExam,            // an exam ended after its result was shown
            Exit,               // an exam left before its result
            // Commit kinds of the code IDEs: they only travel with an answer, never by number.
            Save,
            SaveAndExit,
            UserSave,
            Submit,
            SubmitAnswer,
            EditCourse,
            Back,
            Finish,
            TrackOJ,
            STATIC_COMMIT,
            CppQuestionFinished,
            Running,
            ProgramReady,
            FreeTry,
            CloseWithoutSave,   // the Python IDE left with changes its learner did not save
            AnswerCompareSameResultNotSubmit, // the C++ IDE left a question without handing it in
        }

        public enum MortonObjectType
        {
            Unit = 0,
            Chapter,
            ChapterList,
            Arrangement,
            Scene,
            Video,
            CalculusBoard,
            EditHomework,
            H5, // h5课件
            Dialog, // 对话框
            Question,
            Type3D,
            ScratchExam, //为了记录运行代码使用
            Unknown,
            ChoiceQuestion, //动态配置的题目
            LiveWindow, //直播窗
            UserAddVideo, // a video put on stage by a user
            Student,
            Teacher,
        }

        /// <summary>
        /// Several event types share one wire name. Quit, AutoSave, SnapShot, End, QuestionEnd,
        /// Homework and the ends of a snapshot, a forced leave, a chapter (finished or paused) and an
        /// exam (ended or left) all map to "end", and RunCodeError, UpdateDraft and None map to
        /// "unknown". The receiving side can only tell the "end" kinds apart by eventData.state.
        /// </summary>
        public static string EventType2String(EventType eventType)
        {
            if (eventType == EventType.Begin)
            {
                return "begin";
            }
            if (eventType == EventType.Quit || eventType == EventType.AutoSave || eventType == EventType.SnapShot ||
                eventType == EventType.End || eventType == EventType.QuestionEnd)
            {
                return "end";
            }
            if (eventType == EventType.Homework)
            {
                return "end";
            }
            if (eventType == EventType.TemporaryEnd || eventType == EventType.ForceEnd || eventType == EventType.ChapterEnd ||
                eventType == EventType.ChapterPause || eventType == EventType.EndExam || eventType == EventType.Exit)
            {
                return "end";
            }
            if (eventType == EventType.HeartBeat)
            {
                return "heartBeat";
            }

            if (eventType == EventType.BusinessRecord)
            {
                return "businessRecord";
            }

            if (eventType == EventType.DeviceInfo)
            {
                return "deviceInfo";
            }
            
            if (eventType == EventType.BeginLeaveLearning)
            {
                return "beginLeaveLearning";
            }
            
            if (eventType == EventType.EndLeaveLearning)
            {
                return "endLeaveLearning";
            }
            
            if (eventType == EventType.LoadSuccess)
            {
                return "loadSuccess";
            }
            
            if (eventType == EventType.Answering)
            {
                return "answering";
            }
            
            if (eventType == EventType.HardwareInfo)
            {
                return "hardwareInfo";
            }
            
            if (eventType == EventType.Action)
            {
                return "action";
            }

            return "unknown";
        }

        /// <summary>
        /// EditHomework, ScratchExam and Unknown have no case here, so they are sent as "unknown".
        /// The spelling "calculBoard" is what gets reported.
        /// </summary>
        public static string SourceType2String(MortonObjectType mortonObjectType)
        {
            switch (mortonObjectType)
            {
                case MortonObjectType.Unit:
                    return "unit";
                case MortonObjectType.Chapter:
                    return "chapter";
                case MortonObjectType.ChapterList:
                    return "chapterList";
                case MortonObjectType.Arrangement:
                    return "arrangement";
                case MortonObjectType.Scene:
                    return "scene";
                case MortonObjectType.Video:
                    return "video";
                case MortonObjectType.CalculusBoard:
                    return "calculBoard";
                case MortonObjectType.H5:
                    return "H5";
                case MortonObjectType.Dialog:
                    return "dialog";
                case MortonObjectType.Question:
                    return "question";
                case MortonObjectType.Type3D:
                    return "3D";
                case MortonObjectType.ChoiceQuestion:
                    return "choiceQuestion";
                case MortonObjectType.LiveWindow:
                    return "liveWindow";
                case MortonObjectType.UserAddVideo:
                    return "userAddVideo";
                case MortonObjectType.Student:
                    return "student";
                case MortonObjectType.Teacher:
                    return "teacher";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Builds a learning-event record. The top-level businessKey is always present: it is
        /// copied from eventDetail when that has one, otherwise it is an empty string.
        /// </summary>
        public static JsonData BuildEventJson(EventType eventType, MortonObjectType mortonObjectType, int sourceId, MortonObjectType parentType, int parentId, JsonData eventDetail = null)
        {
            JsonData jsonObject = new JsonData();
            string eventName = EventType2String(eventType);
            jsonObject["eventType"] = eventName;
            jsonObject["sourceId"] = sourceId;
            jsonObject["sourceType"] = SourceType2String(mortonObjectType);
            // This block only logs. The JSON is the same with or without it.
            if (eventName == "end")
            {
                if (mortonObjectType == MortonObjectType.CalculusBoard)
                {
                    Debug.LogFormat("jdoe--- send cal build calculus data");
                }

                if (mortonObjectType == MortonObjectType.Question)
                {
                    Debug.LogFormat("jdoe--- send cal build question data");
                }
            }

            jsonObject["parentSourceId"] = parentId;
            jsonObject["parentSourceType"] = SourceType2String(parentType);


            jsonObject["businessKey"] = "";
            if (eventDetail != null)
            {
                // eventDetail is used directly rather than copied, so the flags and state added
                // below also appear in the caller's object.
                jsonObject["eventData"] = eventDetail;
                if (eventDetail.ContainsKey("businessKey"))
                {
                    jsonObject["businessKey"] = eventDetail["businessKey"];
                }
            }
            else
            {
                // eventData must be an object even when there are no details, because keys are
                // added to it below.
                jsonObject["eventData"] = new JsonData();
                jsonObject["eventData"].SetJsonType(JsonType.Object);
            }
            
            // Chapter begin events, and Chapter, Scene or CalculusBoard end events, carry
            // excludeHideNode=true.
            if ( (eventName == "begin" && mortonObjectType == MortonObjectType.Chapter) || (eventName == "end" && (mortonObjectType == MortonObjectType.Chapter || mortonObjectType == MortonObjectType.Scene || mortonObjectType == MortonObjectType.CalculusBoard)))
            {
                jsonObject["eventData"]["excludeHideNode"] = true;
            }
            
            // A state the caller supplied always wins. Otherwise End and QuestionEnd get 1, Quit
            // 0, AutoSave 2 and SnapShot 3. Other types get no state.
            if (jsonObject["eventData"].ContainsKey("state") == false)
            {
                if (eventType == EventType.End || eventType == EventType.QuestionEnd)
                {
                    jsonObject["eventData"]["state"] = 1;
                }
                else if (eventType == EventType.Quit)
                {
                    jsonObject["eventData"]["state"] = 0;
                }
                else if (eventType == EventType.AutoSave)
                {
                    jsonObject["eventData"]["state"] = 2;
                }
                else if (eventType == EventType.SnapShot)
                {
                    jsonObject["eventData"]["state"] = 3;
                }
            }

            return jsonObject;
        }

        /// <summary>
        /// A variant for IDE actions that carries a fixed eventDataVersion and attaches
        /// questionData under eventData.question. It has no businessKey and no state defaulting.
        /// </summary>
        public static JsonData BuildIDEActionJson(EventType eventType, MortonObjectType mortonObjectType, int sourceId, MortonObjectType parentType, int parentId, JsonData eventDetail,JsonData questionData)
        {
            JsonData jsonObject = new JsonData();
            string eventName = EventType2String(eventType);
            jsonObject["eventType"] = eventName;
            jsonObject["sourceId"] = sourceId;
            jsonObject["sourceType"] = SourceType2String(mortonObjectType);
            
            jsonObject["eventDataVersion"] = "2020603";
            
            jsonObject["parentSourceId"] = parentId;
            jsonObject["parentSourceType"] = SourceType2String(parentType);
            if (eventDetail != null)
            {
                jsonObject["eventData"] = eventDetail;
                // This overwrites any "question" key already present in the caller's eventDetail
                // object.
                jsonObject["eventData"]["question"] = questionData;
                 
            }
            else
            {
                jsonObject["eventData"] = new JsonData();
                jsonObject["eventData"].SetJsonType(JsonType.Object);
                jsonObject["eventData"]["question"] =  questionData;
            }

            
            return jsonObject;
        }
    }
}

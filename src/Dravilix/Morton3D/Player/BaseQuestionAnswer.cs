/*
 * Holds one answer to a question: its right, wrong or skip state, its timing, its capture URL and
 * its project-extension strings, and turns them into JSON payloads for reporting.
 * ToEventAnswerJson wraps the subclass's AnswerType and BuildAnswerData in one envelope.
 * ToEventCommonJson adds timing and click counts. CommitHomework writes course and unit data into
 * a request body taken from the course proxy. Subclasses supply the answer type, the answer data
 * and the homework URL.
 */
using System;
using UnityEngine;
using Scripts.Application;
using Scripts.Hotfix;
using VeryFS.Framework.Runtime.MVC;
using LitJson;
using Scripts.Hotfix.Proxies;

using HotLogger = Scripts.Hotfix.HotLog;
using HttpRequest = VeryFS.Framework.App.HttpRequest;

namespace Dravilix.Morton3D.Player
{
    public abstract class BaseQuestionAnswer : IQuestionAnswer
    {
        /// <summary>
        /// Holds RESULT_STATE values as plain ints: 1 is right, 0 is wrong and 2 is skip.
        /// </summary>
        protected int _isRight;
        protected string _captureUrl;
        protected bool _isCommitHomeWork=false;
        /// <summary>
        /// Question.QuestionData calls CommitHomework only for C++ or Python answers that have this
        /// flag set.
        /// </summary>
        public bool IsHomework { get;  set; } = false;
        /// <summary>
        /// Reported as ideRunCount and shortcutkeyClickCount. Nothing in this class raises them, so
        /// they stay 0 unless a subclass changes them.
        /// </summary>
        protected int _runTimes = 0;
        protected int shortcutkeyClickCount = 0;

        ///正误状态
        public enum RESULT_STATE
        {
            //正确
            RIGHT = 1,

            //错误
            WRONG = 0,

            //跳过
            SKIP = 2
        }

        protected string _questionType;

        /// <summary>
        /// The project-extension strings stay null unless a subclass sets their backing fields.
        /// </summary>
        public virtual LitJson.JsonData ToEventAnswerJson()
        {
            JsonData data = new JsonData()
            {
                ["type"] = AnswerType,
                ["data"] = BuildAnswerData(),
                ["projectExtendJson"] = projectExtendJson,
                ["projectExtendJsonMD5"] = projectExtendJsonMD5
            };
            return data;
        }

        public int IsRight { get => _isRight; set => _isRight = value; }
        public string CaptureUrl { get => _captureUrl; }
        /// <summary>
        /// Question.CommitAnswer fills these three in milliseconds: BeginTime is when the answer
        /// started, CostSec is the active time spent on it, and Timestamp is the commit time.
        /// </summary>
        public long BeginTime { get; set; }
        public long CostSec { get; set; }
        public long Timestamp { get; set; }

        protected JsonData _customInfo = null;
        protected string _projectExtendJson;
        protected string _projectExtendJsonMD5;

        public string projectExtendJson { get => _projectExtendJson; }
        public string projectExtendJsonMD5 { get => _projectExtendJsonMD5; }

        protected abstract string AnswerType { get; }

        
        public string QuestionType { get => _questionType; }

        protected abstract LitJson.JsonData BuildAnswerData();

        public abstract string ToHomework();

        /// <summary>
        /// invalidSec is wall time minus active time, clamped at zero. For example, BeginTime 1000,
        /// Timestamp 61000 and CostSec 45000 give 15000. CostSec of 70000 would give 0. dragTimes
        /// is always sent as 0.
        /// </summary>
        public virtual LitJson.JsonData ToEventCommonJson(int feedbackClickCount, int analyzeClickCount)
        {
            JsonData answerData = new JsonData()
            {
                ["captureUrl"] = CaptureUrl,
                ["isRight"] = IsRight,
                ["timestamp"] = Timestamp,
                ["feedbackClickCount"] = feedbackClickCount,
                ["analyzeClickCount"] = analyzeClickCount,
                ["dragTimes"] = 0,          // int 积木拖拽次数
                ["ideRunCount"] = _runTimes,                             // int ide运行次数
                ["shortcutkeyClickCount"] = shortcutkeyClickCount,                           // int 快捷键操作积木次数
                ["costSec"] = CostSec,              // long 纯解题耗时(ms) (ms)
                ["invalidSec"] = Math.Max(0, Timestamp - BeginTime - CostSec),          // long 挂机耗时(ms) (ms)
                ["beginTime"] = BeginTime,          // 开始做本题的时间
            };

            return answerData;
        }

        public virtual LitJson.JsonData GetCustomInfo()
        {
            return _customInfo;
        }

        /// <summary>
        /// By default the homework payload uses the same custom info as GetCustomInfo, which is
        /// null unless a subclass sets it.
        /// </summary>
        public virtual LitJson.JsonData GetHomeWorkCustomInfo()
        {
            return _customInfo;
        }
        /// <summary>
        /// Fills the given body in place and returns that same object. Fields are added only when
        /// the course proxy exists and yields a non-null learning unit; otherwise the body comes
        /// back unchanged. An exception is logged and the body is still returned, possibly partly
        /// filled.
        /// </summary>
        public virtual LitJson.JsonData CommitHomework(JsonData body, string url, string questionType,int questionId)
        {
            try
            {
                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                MortonLearningProxy mortonLearningProxy = null;
                UnitItemMoton levelData = null;
                if (courseProxy != null)
                {
                    mortonLearningProxy = courseProxy.LearningProxy;
                    levelData = mortonLearningProxy.AppProxyHandle.GetLearningUnit();
                }
                if (levelData != null)
                {
                    string paidCharacterIds = ScratchIDEProxy.GetPaidCharacterIds();
                    // The paid-material flag is 1 whenever the comma-separated id string is
                    // non-empty.
                    var isUsePaidMaterial = !string.IsNullOrEmpty(paidCharacterIds);
                    body["unitShowType"] = levelData.unitShowType;
                    body["unitContentSubjectIdTag"] = levelData.unitContentSubjectIdTag;
                    body["url"] = url;
                    body["courseId"] = levelData.levelId;
                    body["courseLevel"] = levelData.courseLevel;
                    body["unitSequence"] = levelData.sequence;
                    body["sceneId"] = mortonLearningProxy.CurrentSceneId;
                    body["calculusKey"] = mortonLearningProxy.CurrentCalculusKey; //当前激活算板key
                    // The custom info goes in as a serialized JSON string, not as a nested object.
                    body["customInfo"] = HttpRequest.GetJsonString(GetCustomInfo());
                    body["questionId"] = questionId;
                    body["questionType"] = questionType;
                    body["paidMaterialIdList"] = paidCharacterIds; //微积木字符串用,分割
                    body["usePaidMaterial"] = isUsePaidMaterial?1:0; //0不使用 1使用 
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "Question.CommitHomework");
            }

            return body;
        }

        /// <summary>
        /// When QuestionData is called with mustComplete true, it skips answers whose flag is
        /// false.
        /// </summary>
        public bool IsCompleted { get; set; }
    }
}

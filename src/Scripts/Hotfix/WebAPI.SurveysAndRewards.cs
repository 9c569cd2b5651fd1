/*
 * Each method sends one request to a learning-platform backend: surveys and questionnaires,
 * extended-course lookups, report-card and graded-lesson data, reward and treasure-box checks, and
 * course-variable calculation. Most build the URL from the shared strHost field;
 * RequestBtcCourseData alone uses a fixed absolute URL chosen by IsTesting. Arguments go either
 * into a LitJson JsonData body for POST or into the query string for GET, and are sent through the
 * HttpRequest.Instance singleton. Every method then hands the raw result to CommonResultHandler
 * with the URL and false, and returns an FSTask with no value, so the caller gets no response data
 * from the return value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using LitJson;
using Aliyun.OSS;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// 上报课后用户反馈
        /// </summary>
        /// <param name="_userId">用户ID</param>
        /// <param name="_classId">班级id</param>
        /// <param name="_optionId">选项id</param>
        /// <param name="_surveyId">调查id</param>
        /// <param name="_problemId">问题id</param>
        /// <param name="_examId">考卷id</param>
        public async FSTask PushUserFeedback(long _userId, int _classId, int _optionId, int _surveyId,
            int _problemId, int _examId,string _live_id = null)
        {
            // The body is always sent as application/json; the trailing true passed to SendRequest
            // is used only by this method.
            string url = $"{strHost}/einstein-logic/v1/survey/submit";
            JsonData jsonData = new JsonData();
            jsonData["userId"] = _userId;
            jsonData["classId"] = _classId;
            jsonData["optionId"] = _optionId;
            jsonData["surveyId"] = _surveyId;
            jsonData["problemId"] = _problemId;
            jsonData["examId"] = _examId;
            // liveId is left out of the body entirely when the argument is null or empty, rather
            // than being sent as an empty value.
            if (!string.IsNullOrEmpty(_live_id))  jsonData["liveId"] = _live_id;
            var result = await HttpRequest.Instance.SendRequest(url, jsonData, "POST", false, "application/json", true);
            CommonResultHandler(result, url, false);
          
            return;
        }
        
        /// <summary>
        /// 提交小火苗问卷答案
        /// </summary>
        public async FSTask PushNewQuestionAnswer(long _userId, int _questionnaireId, string _requestId,
            List<JsonData> answers,LiveCourseInfo _course)
        {
            string url = $"{strHost}/learning-business-gateway/content/questionnaire/saveAnswer";
            JsonData jsonData = new JsonData();
            jsonData["userId"] = _userId;
            jsonData["questionnaireId"] = _questionnaireId;
            jsonData["requestId"] = _requestId;
            // _course must not be null: reading classId here throws before any request is sent.
            jsonData["classId"] = _course.classId;
            jsonData["templateId"] = _course.templateId;
            // The course level goes to the server under the key levelSequence, not courseLevel.
            jsonData["levelSequence"] = _course.courseLevel;
            jsonData["unitSequence"] = _course.unitSequence;
            jsonData["unitId"] = _course.unitId;
            // Setting the type to Array explicitly makes questionAnswers an array even when
            // answers is empty; a null answers list throws at the foreach below.
            jsonData["questionAnswers"] = new JsonData();
            jsonData["questionAnswers"].SetJsonType(JsonType.Array);
            foreach (var answer in answers)
            {
                // Each answer object is added as given, so callers choose the fields of each
                // entry.
                jsonData["questionAnswers"].Add(answer);
            }
            // Logs the full request body before it is sent.
            Debug.LogFormat("SendNewQuestionData {0}", jsonData.ToJson());
            var result = await HttpRequest.Instance.SendRequest(url, jsonData, "POST", false, "application/json");
            CommonResultHandler(result, url, false);
            return;
        }

        //国际版拓展课请求
        public async FSTask RequestBtcCourseData(long userId, int classId, int templateId, int courseLevel, int unitSequence)
        {
            // Unlike the other methods, this URL does not use strHost; it is a fixed absolute
            // address.
            string url = "https://api.online-course.example/einstein-logic/uauth/v1/extended/studentQueryLiveExtendedLessons";//国际版拓展课请求
            // When IsTesting is true, the testing host replaces the URL; otherwise the first URL
            // is used.
            if (IsTesting)
            {
                //切换测试环境
                url = "https://api.testing.online-course.example/einstein-logic/uauth/v1/extended/studentQueryLiveExtendedLessons";//国际版拓展课请求
            }

            JsonData jsonData = new JsonData();
            jsonData["userId"] = userId;
            jsonData["classId"] = classId;
            jsonData["templateId"] = templateId;
            jsonData["courseLevel"] = courseLevel;
            jsonData["unitSequence"] = unitSequence;
            Debug.Log("RequestBtcCourseData: " + jsonData.ToJson());
            var result = await HttpRequest.Instance.SendRequest(url, jsonData, "POST", false, "application/json");
            CommonResultHandler(result, url, false);
            return;
        }

        /// <summary>
        /// 获取拓展课信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="subjectId"></param>
        /// <param name="templateId"></param>
        /// <param name="courseLevel"></param>
        public async FSTask GetExtendedCourseData(long userId, int subjectId, int templateId, int courseLevel)
        {
            // All four values are numbers, so they can go straight into the query string without
            // escaping.
            string url = $"{strHost}/einstein-logic/v1/relatedExtendedLesson?userId={userId}&subjectId={subjectId}&templateId={templateId}&courseLevel={courseLevel}";
            // Casting null to JsonData tells the compiler which SendRequest overload to call;
            // RequestGmdData and GetOrderGradeData cast to string instead.
            var result = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", false);
            CommonResultHandler(result, url, false);
            return;
        }

        /// <summary>
        /// 获取成绩单数据
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="ccid"></param>
        /// <param name="subjectId"></param>
        /// <param name="templateId"></param>
        /// <param name="levelSequence"></param>
        /// <param name="unitSequence"></param>
        /// <param name="isFinish"></param>
        /// <param name="appId"></param>
        public async FSTask RequestGmdData(long userId, int subjectId, int ccid, int templateId, int levelSequence, int unitSequence, bool isFinish, string appId)
        {
            // bool.ToString gives "True" or "False", so ToLower sends "true" or "false". The ccid
            // argument is sent as courseCategoryId, and levelSequence is sent as courseLevel.
            string url = $"{strHost}/einstein-logic/v1/userNextLessonRecommend?userId={userId}&subjectId={subjectId}&templateId={templateId}&courseCategoryId={ccid}&courseLevel={levelSequence}&unitSequence={unitSequence}&isFinish={isFinish.ToString().ToLower()}&appId={appId}";
            // This GET passes a timeout of 5 to SendRequest; other calls here pass no timeout or
            // pass 3.
            var result = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", false, timeout: 5);
            CommonResultHandler(result, url, false);
            return;
        }

        /// <summary>
        /// 获取可以领取的奖状
        /// </summary>
        public async FSTask GetTimelyRewards(long userId, int subjectId, int classId, int unitId, string keyName, string businessKey = null)
        {
            string url = $"{strHost}/achievement/v2/timely/rules_check";
            var jsonData = new JsonData();
            jsonData["keyName"] = keyName;
            jsonData["userId"] = userId;
            jsonData["classId"] = classId;
            jsonData["subjectId"] = subjectId;
            jsonData["unitId"] = unitId;
            // businessKey is sent only when it is non-empty, so the server sees no key at all
            // rather than null.
            if (!string.IsNullOrEmpty(businessKey))
            {
                jsonData["businessKey"] = businessKey;
            }
            // No content type is passed here, unlike the survey and course methods that pass
            // application/json.
            var result = await HttpRequest.Instance.SendRequest(url, jsonData, "POST", false, timeout:3);
            CommonResultHandler(result, url, false);
            return;
        }

        /// <summary>
        /// 批量获取可以领取的奖状
        /// </summary>
        public async FSTask GetTimelyRewardsBatch(JsonData bodyData)
        {
            string url = $"{strHost}/achievement/v2/timely/rules_check_batch";
            var jsonData = new JsonData();
            // The caller's bodyData is nested unchanged under a single params key, so any batch
            // layout the caller builds is sent as is.
            jsonData["params"] = bodyData;
            var result = await HttpRequest.Instance.SendRequest(url, jsonData, "POST", false, timeout: 3);
            CommonResultHandler(result, url, false);
            return;
        }

        /// <summary>
        /// 获取精听6节课汇总数据
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="classId"></param>
        /// <param name="unitId"></param>
        public async FSTask GetOrderGradeData(long userId, int classId, int unitId)
        {
            string url = $"{strHost}/einstein-logic/v1/userOrderGrade?userId={userId}&unitId={unitId}&classId={classId}";
            var result = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", false);
            CommonResultHandler(result, url, false);
            return;
        }

        /// <summary>
        /// 请求宝箱计数
        /// </summary>
        public async FSTask RequestBoxRewardData(int tenantId, int subjectId, long userId, int templateId,
            int classId, int unitId, int arrangementId, int chapterId, int nodeId, int sourceId, JsonData condition, JsonData events)
        {
            // Despite the method name, this POST goes to the learning-duration-percent endpoint.
            string url = $"{strHost}/einstein-logic/uauth/v1/learning/analyse/getLearningDurationPercent";
            var jsonData = new JsonData();
            jsonData["tenantId"] = tenantId;
            jsonData["subjectId"] = subjectId;
            jsonData["userId"] = userId;
            jsonData["templateId"] = templateId;
            jsonData["classId"] = classId;
            jsonData["unitId"] = unitId;
            jsonData["arrangementId"] = arrangementId;
            jsonData["chapterId"] = chapterId;
            jsonData["nodeId"] = nodeId;
            jsonData["sourceId"] = sourceId;
            // condition and events are attached as the caller passed them, with no checks or
            // copying here.
            jsonData["condition"] = condition;
            jsonData["events"] = events;
            var result = await HttpRequest.Instance.SendRequest(url, jsonData, "POST", false, timeout: 3);
            CommonResultHandler(result, url, false);
            return;
        }

        /// <summary>
        /// 请求课程变量计算请求
        /// </summary>
        public async FSTask RequestExpressionCalculate(long userId, int templateId,
            int classId, int unitId, int chapterId, int nodeId, int sourceId, string sourceType, string businessKey, JsonData parameters, JsonData variables)
        {
            string url = $"{strHost}/einstein-logic/gwpub/expression/v1/calculate";
            var jsonData = new JsonData();
            jsonData["userId"] = userId;
            jsonData["templateId"] = templateId;
            jsonData["classId"] = classId;
            jsonData["unitId"] = unitId;
            jsonData["chapterId"] = chapterId;
            jsonData["nodeId"] = nodeId;
            jsonData["sourceId"] = sourceId;
            // sourceType and businessKey are always set, even when null, unlike GetTimelyRewards,
            // which leaves businessKey out when it is empty.
            jsonData["sourceType"] = sourceType;
            jsonData["businessKey"] = businessKey;
            // The parameters argument is sent under the key params and variables under
            // expressionList, so the argument names differ from the body keys.
            jsonData["params"] = parameters;
            jsonData["expressionList"] = variables;
            var result = await HttpRequest.Instance.SendRequest(url, jsonData, "POST", false, timeout: 3);
            // This method ends without an explicit return, which behaves the same as the return
            // statements in the other methods.
            CommonResultHandler(result, url, false);
        }
    }
}

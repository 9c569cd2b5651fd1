/*
 * Sends the learner's Python/C++ code to comparison endpoints, reads and saves per-user learning
 * events, fetches exam paper lists and requests a coin exchange, all as members of the partial
 * WebAPI class. Each method builds a URL on strHost, optionally fills a JsonData body, awaits
 * HttpRequest.Instance.SendRequest and hands the response string to CommonResultHandler. Methods
 * that use the reply then read the shared errorCode and requestedData with no await in between, so
 * that check must stay right after CommonResultHandler. Replies reach the rest of the app as a
 * notification, a returned string or ScratchIDEProxy guide data.
 */
using System;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using LitJson;
using Scripts.Application.Models;
using VeryFS.Framework.App;
using Scripts.Hotfix.Proxies;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Scripts.Application;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        public async FSTask UpdatePythonCppHistoryTip(string userAnswerTxt, string answerUrl, string reqId, string errorMsg)
        {
            string url = strHost + "/einstein-logic/v1/gwpub/hw_compare/pythonAndCpp/tips";

            // The as casts give null if the proxy is missing or of another type, and the member
            // reads below would then throw NullReferenceException.
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            Scripts.Hotfix.Proxies.CourseProxy proxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;

            // moton supplies the class, level, subject and unit ids of the current learning unit.
            var moton = appProxy.GetLearningUnit();


            JsonData sendData = new JsonData();
            sendData["userAnswerTxt"] = userAnswerTxt;
            sendData["answerUrl"] = answerUrl;
            sendData["userId"] = appProxy.UserId;
            sendData["classId"] = moton.classId;
            // The server's courseId field is filled from the unit's levelId, not from a field
            // named courseId.
            sendData["courseId"] = moton.levelId;
            sendData["subjectId"] = moton.subjectId;
            sendData["unitId"] = moton.unitId;
            sendData["chapterId"] = proxy.CurChapterId;
            sendData["questionId"] = proxy.CurQuestion.id;
            sendData["nodeProduct"] = TrackSettings.ProductName;
            sendData["platform"] = appProxy.platform;
            sendData["nodeOsVersion"] = appProxy.osVersion;
            sendData["clientVersion"] = AppDefines.AppVersion.ToString();
            // reqId is the only field this body adds to the one PythonCodeToFlowChart builds; the
            // other fields are filled the same way.
            sendData["reqId"] = reqId;


            string respString = await HttpRequest.Instance.SendRequest(url, sendData, "POST", true, "application/json", false, 30);
            CommonResultHandler(respString, url, false);
            // The notification goes out only when errorCode is 0, so on a failed request listeners
            // get nothing at all.
            if (errorCode == 0)
            {
                // The whole data node is forwarded as the notification body without being parsed
                // here.
                var data = requestedData["data"];
                VeryFacade.Instance.SendNotification("EVT_PYTHON_AND_CPP_RUN_ERROR_TIP_BACK", data, null);
            }
        }

        /// <summary>
        /// The IDEs' name for <see cref="UpdatePythonCppHistoryTip"/>: asks for tips on a run error
        /// of the code; they come back as EVT_PYTHON_AND_CPP_RUN_ERROR_TIP_BACK with the reqId.
        /// </summary>
        public FSTask SendCppPythonRunError(string userAnswerTxt, string answerUrl, string reqId, string errorMsg)
        {
            return UpdatePythonCppHistoryTip(userAnswerTxt, answerUrl, reqId, errorMsg);
        }

        /// <summary>
        /// The IDEs' name for <see cref="PythonCodeToFlowChart"/>: sends the code to be compared
        /// with the answer at answerUrl (when a question is skipped).
        /// </summary>
        public FSTask SendCppPythonAnswerTxtCompare(string userAnswerTxt, string answerUrl)
        {
            return PythonCodeToFlowChart(userAnswerTxt, answerUrl);
        }

        /// <summary>
        /// Python代码转成伪代码图片
        /// </summary>
        public async FSTask PythonCodeToFlowChart(string userAnswerTxt, string answerUrl)
        {
            string url = strHost + "/einstein-logic/v1/gwpub/hw_compare/pythonAndCpp";

            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            Scripts.Hotfix.Proxies.CourseProxy proxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;

            var moton = appProxy.GetLearningUnit();

            JsonData sendData = new JsonData();
            sendData["userAnswerTxt"] = userAnswerTxt;
            sendData["answerUrl"] = answerUrl;
            sendData["userId"] = appProxy.UserId;
            sendData["classId"] = moton.classId;
            sendData["courseId"] = moton.levelId;
            sendData["subjectId"] = moton.subjectId;
            sendData["unitId"] = moton.unitId;
            sendData["chapterId"] = proxy.CurChapterId;
            sendData["questionId"] = proxy.CurQuestion.id;
            sendData["nodeProduct"] = TrackSettings.ProductName;
            sendData["platform"] = appProxy.platform;
            sendData["nodeOsVersion"] = appProxy.osVersion;
            sendData["clientVersion"] = AppDefines.AppVersion.ToString();

            // The body matches the tips request minus reqId and goes to the endpoint without the
            // /tips suffix.
            string respString = await HttpRequest.Instance.SendRequest(url, sendData, "POST", true, "application/json", false, 30);
            // Unlike the tips request, the result is neither checked nor forwarded.
            CommonResultHandler(respString, url, false);
        }


        /// <summary>
        /// 记录用户行为(异步)
        /// </summary>
        public async FSTask<string> RecordUserActionAsync(long userId, string eventName)
        {
            string url = strHost + string.Format("/einstein-logic/v1/user/learning_event/record?userId={0}&eventName={1}&appClient=u3d", userId, eventName);
            // The null is cast to JsonData to pick that SendRequest overload; the parameters
            // travel in the query string.
            string respString = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", false, "application/json", false, -1);
            CommonResultHandler(respString, url, false);
            string result = "";
            if (errorCode == 0)
            {
                // The value sits two levels down, at data.data, and each level is checked before
                // it is read.
                if (requestedData.ContainsKey("data"))
                {
                    JsonData data = requestedData["data"];
                    if (data != null && data.ContainsKey("data"))
                    {
                        result = data["data"].ToJson();
                        // ToJson wraps a string value in quotes, so a stored abc comes back as
                        // "abc" and leaves here as abc. Every double quote is removed, not only
                        // the outer pair, so an object value {"a":1} is returned as {a:1}.
                        result = result.Replace("\"", "");
                    }
                }
            }

            // Returns an empty string when errorCode is not 0 or when either data key is absent.
            return result;
        }


        /// <summary>
        /// 保存用户数据
        /// </summary>
        public async FSTask SaveUserDataAsync(long userId, string eventName, string data)
        {
            // The counterpart of RecordUserActionAsync: what is saved here under a userId and
            // eventName is what that method reads back. data is sent as one string value.
            string url = strHost + "/einstein-logic/v1/user/learning_event/save";
            JsonData sendJsonData = new JsonData();
            sendJsonData["userId"] = userId;
            sendJsonData["eventName"] = eventName;
            sendJsonData["appClient"] = "u3d";
            sendJsonData["data"] = data;
           
            string respString = await HttpRequest.Instance.SendRequest(url, sendJsonData, "POST", true, "application/json", false, -1);
            CommonResultHandler(respString, url, false);
        }
        public async FSTask PollRequestStudyRatingWeek(long userId)
        {
            // The event name is fixed to MaterialGuide, the same name SaveGuideData writes, so
            // this reads back the saved guide data.
            string url = strHost + string.Format("/einstein-logic/v1/user/learning_event/record?userId={0}&eventName=MaterialGuide&appClient=u3d", userId);
            string respString = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", false, "application/json", false, -1);
            CommonResultHandler(respString, url, false);
            if (errorCode == 0)
            {
                string content = "";
                if (requestedData.ContainsKey("data"))
                {
                    JsonData data = requestedData["data"];
                    if (data != null && data.ContainsKey("data"))
                    {
                        content = data["data"].ToJson();
                        content = content.Replace("\"", "");
                    }
                }
                // Runs whenever errorCode is 0, so ParseGuideData receives an empty string when
                // the data keys are absent; on a failed request it is not called.
                ScratchIDEProxy.DataManagerInstance().IDEData.ParseGuideData(content);
            }
        }

        public async FSTask SaveGuideData(long userId, string data)
        {
            string url = strHost + "/einstein-logic/v1/user/learning_event/save";
            JsonData sendJsonData = new JsonData();
            sendJsonData["userId"] = userId;
            sendJsonData["eventName"] = "MaterialGuide";
            sendJsonData["appClient"] = "u3d";
            sendJsonData["data"] = data;
            // The guide data is logged before it is sent.
            Debug.Log("[PaidCharacter] SaveGuideData data = "+ data);
            string respString = await HttpRequest.Instance.SendRequest(url, sendJsonData, "POST", true, "application/json", false, -1);
            CommonResultHandler(respString, url, false);
        }

        public async FSTask GetExamPapaerGroups(long userId, int[] limitSubjectIds)
        {
            // The ids are joined with commas, so [1, 2, 3] becomes limitSubjectIds=1,2,3 and an
            // empty array leaves the value empty. String.Join throws ArgumentNullException on a
            // null array.
            string url = string.Format($"{strHost}/einstein-logic/v1/examPaper/groups?userId={userId}&limitSubjectIds={String.Join(",", limitSubjectIds)}&appId=u3d");
            string respString = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", false, -1);
            CommonResultHandler(respString, url, false);
        }

        public async FSTask GetLastedExamPapaers(long userId, int[] limitSubjectIds)
        {
            string url = string.Format($"{strHost}/einstein-logic/v1/examPaper/latest?userId={userId}&limitSubjectIds={String.Join(",", limitSubjectIds)}&appId=u3d");
            // This list call uses the JsonData overload with the false flag, while the groups and
            // list calls use the string overload with true.
            string respString = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", false, "application/json", false, -1);
            CommonResultHandler(respString, url, false);
        }

        public async FSTask GetAllExamPapaers(long userId, int subjectId, string examPaperType)
        {
            // examPaperType is inserted into the query as given.
            string url = string.Format($"{strHost}/einstein-logic/v1/examPaper/list?userId={userId}&subjectId={subjectId}&examPaperTypes={examPaperType}&appId=u3d");
            string respString = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", false, -1);
            CommonResultHandler(respString, url, false);
        }


        public async FSTask DoExchange(long userId, long productId)
        {
            // Goes to the mall-service path rather than einstein-logic, names Coin as the currency
            // and identifies the client as IDE rather than u3d.
            string url = strHost + "/mall-service/v1/goodsExchange";
            JsonData sendData = new JsonData();
            sendData["productId"] = productId;
            sendData["userId"] = userId;
            sendData["currencyType"] = "Coin";
            sendData["appClient"] = "IDE";
            string respString = await HttpRequest.Instance.SendRequest(url, sendData, "POST", false, "application/json", false, 30);
            CommonResultHandler(respString, url, false);
        }

    }
}

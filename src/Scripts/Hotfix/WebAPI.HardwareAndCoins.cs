/*
 * Wraps backend HTTP endpoints as awaitable calls on the shared WebAPI partial class. Each method
 * builds a URL from strHost or PyApiHost and sends it through the FrameworkHttpRequest singleton.
 * It then passes the raw response and the path to CommonResultHandler, with false as the third
 * argument in every case. The methods return no value, so callers read outcomes from state left
 * behind after the await, such as errorCode. GET calls put their parameters in the query string,
 * while POST calls send a LitJson object or a serialized parameter object as the body.
 */
using System;
using System.Collections.Generic;

using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using FrameworkHttpRequest = VeryFS.Framework.App.HttpRequest;
using LitJson;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// 获取小鹅节点图规则配置url
        /// </summary>
        public async FSTask GetNodePictureRuleUrl()
        {
            var path = strHost + $"/einstein-logic/v1/mortonConfig/get?key=nodePictureRuleUrl";
            var content = await FrameworkHttpRequest.Instance.SendRequest(path, (string)null, "GET", false, "application/json", false, 5);
            CommonResultHandler(content, path, false);
            // After the handler runs, a 200 code is rewritten to 0 so callers testing for 0 see
            // success; for example 200 becomes 0, while 404 or 500 stay as they are.
            errorCode = errorCode == 200 ? 0 : errorCode;
        }

        /// <summary>
        /// 推荐习题
        /// </summary>
        public async FSTask RecommendExamQuestion(RecommendExamQuestionParams eqParams)
        {
            var path = strHost + $"/einstein-logic/v1/userPersonalizedQuestion";
            // The parameter object is turned into a JSON string and sent as the POST body.
            var content = await FrameworkHttpRequest.Instance.SendRequest(path, eqParams.ToJson(), "POST", true, "application/json");
            CommonResultHandler(content, path, false);
        }

        /// <summary>
        /// 获取推荐习题的详细信息
        /// </summary>
        public async FSTask GetRecommendExamQuestionInfo(List<int> questionIds)
        {
            // The query string is filled in by the loop below, so the URL ends with '?' here.
            var path = strHost + $"/learning-business-gateway/common/unit/v2/question/listByQuestionIds?";
            foreach (var queId in questionIds)
            {
                // Each id becomes a repeated key: ids [3, 7] give "questionIds=3&questionIds=7&".
                path += string.Format("questionIds={0}&", queId);
            }
            // Only the trailing '&' is removed, so an empty id list leaves the URL ending in '?'.
            path = path.TrimEnd('&');

            // POST with a null body; every parameter travels in the query string.
            var content = await FrameworkHttpRequest.Instance.SendRequest(path, (string)null, "POST", true, "application/json", true, 10, MsgBoxType.DebugOnly);
            CommonResultHandler(content, path, false);
        }

        /// <summary>
        /// 获取小鹅学院-计算工具-课次状态
        /// </summary>
        public async FSTask queryUnitProcess(int tenantId, long userId, int subjectId, int classId, int templateId, int unitId, int chapterId)
        {
            // Values are interpolated in the order shown, with templateId before classId, and
            // sourceType is always calculBoard.
            var path = strHost + string.Format(
                $"/learning-business-gateway/common/v1/queryUnitProcess?tenantId={tenantId}&userId={userId}&subjectId={subjectId}&templateId={templateId}&classId={classId}&unitId={unitId}&chapterId={chapterId}&sourceType=calculBoard"
            );

            var content = await FrameworkHttpRequest.Instance.SendRequest(path, (string)null, "GET", true, "application/json");
            CommonResultHandler(content, path, false);
        }
        /// <summary>
        /// 学院猫发金币结果查询
        /// </summary>
        public async FSTask GetIssueGoldResult(long userId, int subjectId, int classId, int templateId, int unitId, List<int> eventTypes)
        {
            var path = strHost + $"/achievement/v2/userReward/rewardRecord";
            var param = new JsonData();
            // Setting the type to Array first makes the body a JSON array even when eventTypes is
            // empty and Add is never called.
            param.SetJsonType(JsonType.Array);
            foreach (var eventType in eventTypes)
            {
                // Each event type gets its own object that repeats userId, subjectId, classId and
                // unitId; eventTypes [1, 2] give two objects that differ only in eventType.
                var data = new JsonData();
                data["userId"] = userId;
                data["subjectId"] = subjectId;
                data["classId"] = classId;
                data["unitId"] = unitId;
                data["eventType"] = eventType;
                param.Add(data);
            }
            var content = await FrameworkHttpRequest.Instance.SendRequest(path, param, "POST", true, "application/json", false, 10);
            CommonResultHandler(content, path, false);
        }
        /// <summary>
        /// 学院猫发金币配置
        /// </summary>
        public async FSTask GetIssueGoldConfig()
        {
            var path = strHost + $"/achievement/v2/userReward/goldRule/cfg";
            var content = await FrameworkHttpRequest.Instance.SendRequest(path, (string)null, "GET", true, "application/json");
            CommonResultHandler(content, path, false);
        }

        /// <summary>
        /// Formats the five values into the query string in the order userId, templateId,
        /// courseLevel, unitSequence, classId, and sends a GET with no body.
        /// </summary>
        public async FSTask GetIssueGoldCodingTaskEventType(long userId, int templateId, int courseLevel, int unitSequence, int classId)
        {
            var path = strHost + $"/einstein-logic/v1/gwpub/task/user/get?";
            path += string.Format(
                "userId={0}&templateId={1}&courseLevel={2}&unitSequence={3}&classId={4}",
                userId, templateId, courseLevel, unitSequence, classId
            );
            var content = await FrameworkHttpRequest.Instance.SendRequest(path, (string)null, "GET", true, "application/json");
            CommonResultHandler(content, path, false);
        }

        /// <summary>
        /// 针对于 输入框文字检测接口
        /// </summary>
        public async FSTask SendTextWatchRequest(long userId, string content)
        {
            // This call and the hardware calls below use PyApiHost, not strHost.
            var path = PyApiHost + $"/third-proxy-service/v1/sensitive/hit_rule";
            var param = new JsonData();
            param["userId"] = userId;
            param["content"] = content;

            // The response goes into ret because the name content already holds the text being
            // checked.
            var ret = await FrameworkHttpRequest.Instance.SendRequest(path, param, "POST", false, "application/json", false, -1);
            CommonResultHandler(ret, path, false);
        }

        public async FSTask GetHMAddressStatus(long userId, long unitId, long unitVersion)
        {
            var path = PyApiHost + $"/hardware-gateway/v1/gwpub/uauth/device/status?userId={userId}";
            // The unit id and version are appended after userId, which is already in the base
            // query.
            path += $"&unitId={unitId}&unitVersion={unitVersion}";

            // The JsonData cast selects the overload that takes a JSON object, here with no body.
            var content = await FrameworkHttpRequest.Instance.SendRequest(path, (JsonData)null, "GET", false, "application/json", false, -1);
            CommonResultHandler(content, path, false);
        }

        /// <summary>
        /// 1.7 绑定硬件
        /// </summary>
        public async FSTask GetHMAddressBind(long userId, string macAddress, string boardName)
        {
            var path = PyApiHost + $"/hardware-gateway/v1/gwpub/uauth/device/bind";
            var postData = new JsonData();
            postData["userId"] = userId;
            postData["macAddress"] = macAddress;
            // boardName is sent under the key hardwareName.
            postData["hardwareName"] = boardName;

            var content = await FrameworkHttpRequest.Instance.SendRequest(path, postData, "POST", true, "application/json", false, -1);
            CommonResultHandler(content, path, false);
        }

        /// <summary>
        /// 1.8 积木上传
        /// </summary>
        public async FSTask UpCodeFileToServer(long userId, int unitId, int questionId, string codeUrl,
            string md5Str, string macAddress, string fileName)
        {
            var path = PyApiHost + $"/hardware-gateway/v1/gwpub/uauth/code/upload";
            var postdata = new JsonData();
            postdata["userId"] = userId;
            postdata["macAddress"] = macAddress;
            postdata["unitId"] = unitId;
            postdata["questionId"] = questionId;
            // codeUrl is sent under codeContent and md5Str under sign, so the body keys differ
            // from the parameter names.
            postdata["codeContent"] = codeUrl;
            postdata["fileName"] = fileName;
            postdata["sign"] = md5Str;

            var content = await FrameworkHttpRequest.Instance.SendRequest(path, postdata, "POST", true, "application/json", false, -1);
            CommonResultHandler(content, path, false);
        }

        /// <summary>
        /// 查询积木上传状态
        /// </summary>
        public async FSTask GetUpCodeStatusForServer(long userId, int codeId)
        {
            // Both ids go in the query string, and the GET carries no body.
            var path = PyApiHost + $"/hardware-gateway/v1/gwpub/uauth/code/syncStatus?userId={userId}&codeId={codeId}";

            var content = await FrameworkHttpRequest.Instance.SendRequest(path, (JsonData)null, "GET", false, "application/json", false, -1);
            CommonResultHandler(content, path, false);
        }
    }
}

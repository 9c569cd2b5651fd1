/*
 * Client methods for a set of HTTP endpoints. Each method builds a URL from one of the shared
 * hosts (strHost, LiveHost, logHost), sometimes with a LitJson request body, and awaits
 * HttpRequest.Instance.SendRequest. Most of the course and live-list calls pass the response to
 * CommonResultHandler and report the round-trip time in milliseconds through RecordDelay. Two
 * log-server calls sign their query with an MD5 of the parameters plus secretKey. TellServer
 * instead parses the reply itself into the shared requestedData, errorCode and errorMsg fields.
 */
using System;
using System.Text;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Scripts.Application;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        //挑战实验课程配置
        public async FSTask GetChallengeCourseState(long userId)
        {

            // The userId goes straight into the query string, and CommonResultHandler gets an
            // empty context string here instead of the URL.
            string url = strHost + string.Format("/einstein-logic/v1/challengeGameEnter?userId={0}", userId);
            // Time.time is in seconds, so the difference times 1000 gives whole milliseconds after
            // the cast truncates. For example, 0.2537 s is reported as 253.
            var fRefreshTime = Time.time;

            var result = await HttpRequest.Instance.SendRequest(url, null, "GET", true);
            Debug.LogFormat("GetChallengeCourseState response : {0}", result);
            CommonResultHandler(result, "" );

            // When nothing is subscribed to RecordDelay, the null-conditional call skips the
            // report and the request still completes.
            RecordDelay?.Invoke((long)((Time.time - fRefreshTime) * 1000));
        }

        //拉取直播二级列表(备课)
        public async FSTask UPGetLiveStudyTwoList(long userId, string nickName, string avatar, int[] classIds)
        {
            string url = LiveHost + "/live-api/v1/auth/live/userLiveInfo";
            JsonData jd = new JsonData();
            jd["userId"] = userId;
            jd["role"] = 2;
            jd["mod"] = 2;
            jd["nickName"] = nickName;
            jd["avatar"] = avatar;
            jd["supportInteraction"] = 1;
            jd["futureContainPre"] = 1;
            jd["supportCommonXiaoban"] = 1;
            jd["supportCommonDaban"] = 1;

            JsonData jsonClassIds = new JsonData();
            // Typing the node as an array first means classIds serializes as a JSON array even
            // when the argument is null or empty and nothing is added.
            jsonClassIds.SetJsonType(JsonType.Array);
            // add class ids
            if (classIds != null)
            {
               foreach (var classId in classIds)
                {
                    jsonClassIds.Add(classId);
                }
                   
            }
            jd["classIds"] = jsonClassIds;


            jd["future"] = 1;
            //添加学科过滤
            JsonData jsonFilterSubjects = new JsonData();
            jsonFilterSubjects.SetJsonType(JsonType.Array);
            // Every subject in SubjectsDefine.Subjects is added unconditionally, so the filter
            // list is fixed regardless of the caller's arguments.
            foreach (var info in SubjectsDefine.Subjects)
            {
                jsonFilterSubjects.Add(info.id);
            }
            jd["filterSubjectList"] = jsonFilterSubjects;
            // The timer starts only after the body is built, so the reported delay covers just the
            // request.
            var fRefreshTime = Time.time;
            var result = await HttpRequest.Instance.SendRequest(url, jd, "POST", true);
            CommonResultHandler(result, url);

            RecordDelay?.Invoke((long)((Time.time - fRefreshTime) * 1000));
        }

        //开课前拉取二级列表
        public async FSTask UPGetLiveTwoListByOpenState(long userId, string nickName, string avatar, int subjectId, int courseCategoryId,
        int level, int templateId)
        {

            string url = LiveHost + "/live-api/v1/auth/live/unitListLive";
            JsonData jd = new JsonData();
            jd["userId"] = userId;
            jd["role"] = 2;
            jd["nickName"] = nickName;
            jd["avatar"] = avatar;
            jd["subject"] = subjectId;
            jd["courseCategoryId"] = courseCategoryId;
            jd["courseLevel"] = level;
            jd["templateId"] = templateId;
            jd["futureContainPre"] = 1;
            jd["supportCommonXiaoban"] = 1;
            jd["supportCommonDaban"] = 1;
            var fRefreshTime = Time.time;

            var result = await HttpRequest.Instance.SendRequest(url, jd, "POST", true);
            CommonResultHandler(result, url);


            RecordDelay?.Invoke((long)((Time.time - fRefreshTime) * 1000));

        }

        //推荐模板
        public async FSTask RecommendedUnit(long userId, SubjectItemDefine[] subjects, int templateId, int levelId)
        {

            JsonData jsonSubjectIdCCIDs = new JsonData();
            foreach (var subject in subjects)
            {
                jsonSubjectIdCCIDs[subject.id.ToString()] = new JsonData();
                jsonSubjectIdCCIDs[subject.id.ToString()].SetJsonType(JsonType.Array);
                int[] ccids = subject.ccids;
                for (int j = 0; j < ccids.Length; j++)
                {
                    int ccid = ccids[j];
                    jsonSubjectIdCCIDs[subject.id.ToString()].Add(ccid);
                }
            }

            JsonData jd = new JsonData();
            jd["userId"] = userId;
            // Only positive templateId and levelId values are sent; zero or negative leaves the
            // key out of the body entirely.
            if (templateId > 0)
                jd["templateId"] = templateId;
            if (levelId > 0)
                jd["levelId"] = levelId;
            jd["subjectIdCCID"] = jsonSubjectIdCCIDs;

            jd["version"] = 2;
            jd["appId"] = "u3d";

            string url = strHost + "/einstein-logic/v1/recommendUnit";
            var fRefreshTime = Time.time;

            var result = await HttpRequest.Instance.SendRequest(url, jd, "POST", true, ignoreResultCheck: true);
            CommonResultHandler(result, url);

            RecordDelay?.Invoke((long)((Time.time - fRefreshTime) * 1000));

        }

        //拉取草稿
        public async FSTask GetDraft(long userId, int subjectId, int templateId, int classId, int unitId, int chapterId, int sourceId)
        {

            // The tenant id falls back to 1 when the proxy or its current class info is missing. A
            // PrepareCourseArgument launch then overrides whatever was found.
            AppProxy appProxy = (AppProxy)VeryFacade.Instance?.RetrieveProxy("AppProxy");
            int tenantId = appProxy?.CurLiveClassInfo?.liveTenantId ?? 1;
            var launch = AppModule.LaunchArgument;
            if (launch is PrepareCourseArgument pca)
            {
                tenantId = pca.data.tenantId;
            }

            string url = strHost + "/learning-business-gateway/common/v1/listUnitDraft";
            JsonData jd = new JsonData();
            jd["chapterId"] = chapterId;
            jd["classId"] = classId;
            jd["sourceId"] = sourceId;
            jd["sourceType"] = "calculBoard";
            jd["subjectId"] = subjectId;
            jd["templateId"] = templateId;
            jd["tenantId"] = tenantId;
            jd["unitFinishFlag"] = 1;
            jd["unitId"] = unitId;
            jd["userId"] = userId;
            var fRefreshTime = Time.time;
            // The full request body is logged before sending, including userId and tenantId.
            Debug.Log("[Req draft] url: " + url + "  data: " + jd.ToJson());

            var result = await HttpRequest.Instance.SendRequest(url, jd, "POST", true, ignoreResultCheck: true);
            CommonResultHandler(result, url);

            RecordDelay?.Invoke((long)((Time.time - fRefreshTime) * 1000));
        }

        //// 获取log server config ////
        public async FSTask<string> GetLogServerConfig(long userId)
        {
            // The signature is the MD5 of exactly the query text followed by secretKey. With ts
            // 100 and userId 5, the hashed text is "ts=100&userId=5" plus the key, so the
            // parameter order must match the query appended below.
            var ts = TimeSource.UnixTime();
            var parms = string.Format("ts={0}&userId={1}", ts, userId);
            var sign = UtilityHelper.GetMD5(System.Text.Encoding.UTF8.GetBytes(parms + secretKey));
            string url = logHost + "/pangu3d-log-api/v1/conf/get?" + parms + "&sign=" + sign;
            var result = await HttpRequest.Instance.SendRequest(url, null, "GET", true);
            // The raw response string is returned without CommonResultHandler, leaving parsing to
            // the caller.
            return result;
        }


        public async FSTask TellServer(long userId, string ossUrl)
        {
            // A null or empty ossUrl sends nothing and leaves the shared error fields unchanged.
            if (string.IsNullOrEmpty(ossUrl))
            {
                return;
            }

            var ts = TimeSource.UnixTime();
            var parms = string.Format("ts={0}&userId={1}", ts, userId);
            var sign = UtilityHelper.GetMD5(System.Text.Encoding.UTF8.GetBytes(parms + secretKey));
            string url = logHost + "/pangu3d-log-api/v1/log/notify?" + parms + "&sign=" + sign;

            var jd = new JsonData();
            jd["url"] = ossUrl;
            // The body's ts comes from a second UnixTime call, so it can differ from the signed ts
            // in the query.
            jd["ts"] = TimeSource.UnixTime();

            var response = await HttpRequest.Instance.SendRequest(url, jd, "POST", false, ignoreResultCheck: true);
            // An empty response skips parsing, so errorCode and errorMsg keep whatever an earlier
            // request left in them.
            if (!string.IsNullOrEmpty(response))
            {
                try
                {
                    requestedData = JsonMapper.ToObject(response);
                    // Precedence is "code" first, then "errcode" overwrites it if present,
                    // otherwise "errCode"; for the message, "errmsg" wins over "errMsg".
                    if (requestedData.ContainsKey("code"))
                    {
                        // The explicit LitJson cast throws when the value is not an int. That
                        // exception lands in the catch below rather than escaping.
                        errorCode = (int)requestedData["code"];
                    }
                    if (requestedData.ContainsKey("errcode")) errorCode = (int)requestedData["errcode"];
                    else if (requestedData.ContainsKey("errCode")) errorCode = (int)requestedData["errCode"];
                    if (requestedData.ContainsKey("errmsg")) errorMsg = (string)requestedData["errmsg"];
                    else if (requestedData.ContainsKey("errMsg")) errorMsg = (string)requestedData["errMsg"];
                }
                catch (Exception e)
                {
                    // Any parse or cast failure collapses to errorCode -1 and the localized
                    // "RequestFailed" message.
                    Log.Error("WebAPI.TellServer: {0}", e.Message);
                    errorCode = -1;
                    errorMsg = I18NEx.Str("RequestFailed");
                }
            }
        }

        //// 配置日志上传 ////
        public async FSTask<string> SetUploadConfigs(string userId, int interval, int reportFlag)
        {
            // Unlike the signed log calls above, this query carries no ts and its sign is a
            // constant string rather than an MD5.
            string url = logHost + "/pangu3d-log-api" + string.Format("/v1/conf/set?userId={0}&interval={1}&reportFlag={2}&sign={3}", userId, interval, reportFlag, "<LOG_API_SIGN>");
            var result = await HttpRequest.Instance.SendRequest(url, null, "GET", true);
            return result;
        }

        public async FSTask<string> GetUploadConfigs(string userId)
        {
            // This uses the same constant sign and no ts, with only userId varying.
            string url = logHost + "/pangu3d-log-api" + string.Format("/v1/log/list?userId={0}&sign={1}",userId, "<LOG_API_SIGN>");
            var result = await HttpRequest.Instance.SendRequest(url, null, "GET",true);
            // The response goes through CommonResultHandler and is also returned raw, so callers
            // get both the shared handling and the text.
            CommonResultHandler(result, "");
            return result;
        }

        private async FSTask GetOwnCategory(int _type, int _subjectId, int category)
        {
            // The body asks for page 1 with a limit of 100, so at most one page of resources is
            // requested.
            string url = LiveHost + "/liveapi/interfaces/user/center/library/resources";
            JsonData jd = new JsonData();
            jd["limit"] = 100;
            jd["resourceType"] = "supplymentary_classroom";
            jd["topic"] = 3;
            jd["unitType"] = _type;
            jd["subjectId"] = _subjectId;
            jd["page"] = 1;
            // A category of 0 leaves the key out; any other value, including negatives, is sent.
            if (category != 0)
                jd["category"] = category;
            var fRefreshTime = Time.time;
            var result = await HttpRequest.Instance.SendRequest(url, jd, "POST", true);
            RecordDelay?.Invoke((long)((Time.time - fRefreshTime) * 1000));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The calls and switches that the proxies and pages ask of WebAPI and that no other piece
    /// holds: switches set from the A/B batches, the login service's error codes, and requests
    /// for exams, mistakes, the mall, the OJ code and the C++ error explanation. Each request
    /// leaves its answer in errorCode, errorMsg and requestedData, as the other calls do.
    /// </summary>
    public partial class WebAPI
    {
        #region Switches
        /// <summary>Whether the live mode's data may be read from the local store instead of asked for again.</summary>
        public static bool IsUsingCache;

        /// <summary>When the learner last studied each subject's course category (set by <see cref="GetLatestMistakeSubject"/>).</summary>
        public static LatestCourseInfo[] LatestCourseTime;

        /// <summary>Whether the app runs in a cloud-rendered session (drawing is then done in step, not spread over frames).</summary>
        public bool isCloudRender;
        #endregion

        #region The login service's error codes
        /// <summary>The request got no answer in time.</summary>
        public const int PROTO_ERROR_FAILED_TIMEOUT = -2;

        /// <summary>The session is gone: the user must log in again.</summary>
        public const int PROTO_ERROR_NEED_LOGIN = 401;

        /// <summary>The account was logged out by a login elsewhere.</summary>
        public const int PROTO_ERROR_OUTLINE = 402;

        /// <summary>The account may not use this service.</summary>
        public const int PROTO_ERROR_PROPHET_NOT_ALLOWED = 403;
        #endregion

        /// <summary>GET a URL and keep its answer (errorCode is -1 when none came).</summary>
        private async FSTask GetAndHandle(string url)
        {
            string respString = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", false, -1);
            CommonResultHandler(respString, url, false);
        }

        /// <summary>POST a JSON body to a URL and keep its answer.</summary>
        private async FSTask PostAndHandle(string url, JsonData body)
        {
            string respString = await HttpRequest.Instance.SendRequest(url, body, "POST", true, "application/json", false, -1);
            CommonResultHandler(respString, url, false);
        }

        /// <summary>The IM service's current time (data, a Unix time in ms); 0 when it could not be had.</summary>
        public async FSTask<long> ServerSystemTime()
        {
            await GetCurrentServerTime();
            long time = 0;
            if (errorCode == 0 && requestedData != null && requestedData.ContainsKey("data") && requestedData["data"] != null)
            {
                long.TryParse(requestedData["data"].ToString(), out time);
            }
            return time;
        }

        /// <summary>Marks the user's messages from the target user read (or their audio played); true when the service took it.</summary>
        public async FSTask<bool> SetMsgReadStatus(string[] msgIds, string user, string targetUser, MsgReadStatus status)
        {
            await SendMsgReadStatus(msgIds, user, targetUser, status);
            return errorCode == 0;
        }

        /// <summary>The code of the course category of the OJ banner (data.code).</summary>
        public FSTask GetOJCode()
        {
            return GetAndHandle($"{strHost}/einstein-logic/v1/oj/code?appId=u3d");
        }

        /// <summary>The C++ IDE's name for <see cref="PostRunCodeNew"/>: sends the code to be run against the problem; returns the session key.</summary>
        public FSTask<string> RunCppOJCodeSessionKey(string userId, string userName, int problemId, string code, string language, string userStdin, bool noWait, bool showRetry = true, int timeOut = -1, bool isNewOJJudge = false, bool isClassCenter = false)
        {
            return PostRunCodeNew(userId, userName, problemId, code, language, userStdin, noWait, showRetry, timeOut, isNewOJJudge, isClassCenter);
        }

        /// <summary>The C++ IDE's name for <see cref="GetRunCodeResultEx"/>: asks for the result of the run with that session key.</summary>
        public FSTask RunCppOJCode(string sessionKey, bool noWait, bool showRetry = true, int timeOut = -1, bool isNewOJJudge = false)
        {
            return GetRunCodeResultEx(sessionKey, noWait, showRetry, timeOut, isNewOJJudge);
        }

        /// <summary>The C++ IDE's name for <see cref="PostSubmissionNew"/>: submits the code to be judged; returns the session key.</summary>
        public FSTask<string> SubmitOJCode(string userId, string userName, int problemId, string code, string language, bool noWait, bool showRetry = true, int timeOut = -1, bool isNewOJJudge = false, bool isClassCenter = false)
        {
            return PostSubmissionNew(userId, userName, problemId, code, language, noWait, showRetry, timeOut, isNewOJJudge, isClassCenter);
        }

        /// <summary>The C++ IDE's name for <see cref="GetJudgementResultEx"/>: asks for the judgement of the submission with that session key.</summary>
        public FSTask CheckOJSubmit(string sessionKey, bool noWait, bool showRetry = true, int timeOut = -1, bool isNewOJJudge = false)
        {
            return GetJudgementResultEx(sessionKey, noWait, showRetry, timeOut, isNewOJJudge);
        }

        /// <summary>The staff account logged in with the current token (data.userId).</summary>
        public FSTask GetTeacherLogin()
        {
            return GetAndHandle($"{strHost}/login/v1/account/teacher/login?token={Uri.EscapeDataString(Token ?? "")}");
        }

        /// <summary>The detail of one unit of a level's exam items (data: the unit's sections and progress).</summary>
        public FSTask GetExamUnitItemDetail(long userId, int subjectId, int unitId, int courseCategoryId)
        {
            return GetAndHandle($"{strHost}/einstein-logic/v1/exam/unit/item/detail?userId={userId}&subjectId={subjectId}&unitId={unitId}&courseCategoryId={courseCategoryId}&appId=u3d");
        }

        /// <summary>
        /// The units of a subject's course category with mistakes, grouped by template id
        /// (data: { templateId: [ { levelId, … } ] }); python keeps only the Python/hardware units.
        /// </summary>
        public FSTask GetSubjectUnit(int subjectId, int courseCategoryId, bool python)
        {
            return GetAndHandle($"{strHost}/enhanced-learning/v1/paper/mistakeQuestionStatic/subjectUnit?subjectId={subjectId}&courseCategoryId={courseCategoryId}&python={(python ? 1 : 0)}");
        }

        /// <summary>
        /// The exam papers' mistakes book with filters by name ("levelId", "unitId"; a missing
        /// filter is no filter), as <see cref="LoadPaperMistakeQuestionBookByFilterAsync"/>.
        /// </summary>
        public FSTask GetExamPaperMistakeQuestionListFilter(long userId, int courseCategoryId, int subjectId, string mistakeType, int page, int pageSize, Dictionary<string, int> filters)
        {
            int levelId = 0;
            int unitId = 0;
            if (filters != null)
            {
                filters.TryGetValue("levelId", out levelId);
                filters.TryGetValue("unitId", out unitId);
            }
            return LoadPaperMistakeQuestionBookByFilterAsync(userId, courseCategoryId, subjectId, mistakeType, page, pageSize, levelId, unitId);
        }

        /// <summary>The user's subjects that have exam papers, among the given ones, for a client (data: list).</summary>
        public FSTask GetExamPaperUserSubjectsExam(long userId, int[] subjectIds, string appId)
        {
            return GetAndHandle($"{strHost}/einstein-logic/v1/examPaper/userSubjectsExam?userId={userId}&subjectIds={string.Join(",", subjectIds ?? new int[0])}&appId={appId}");
        }

        /// <summary>The mall's buy sites of the subjects for the class terms (data: { subjectId: [ course categories ] }).</summary>
        public FSTask GetMallBuySitesBySubject2(long userId, int[] subjectIds, int[] termIds)
        {
            return GetAndHandle($"{strHost}/mall-service/v2/buySites/subject?userId={userId}&subjectIds={string.Join(",", subjectIds ?? new int[0])}&termIds={string.Join(",", termIds ?? new int[0])}");
        }

        /// <summary>The mall's buy sites of the units of a template the user holds (data.sites).</summary>
        public FSTask GetMalleBuySitesUserTemplateUnits(long userId, int templateId)
        {
            return GetAndHandle($"{strHost}/mall-service/v1/buySites/userTemplateUnits?userId={userId}&templateId={templateId}");
        }

        /// <summary>Saves the address of the user's portrait capture.</summary>
        public FSTask SavePortraitCapture(long userId, string imgUrl)
        {
            JsonData body = new JsonData();
            body["userId"] = userId;
            body["url"] = imgUrl;
            return PostAndHandle($"{strHost}/mall-service/v1/avatar/portraitCapture", body);
        }

        /// <summary>
        /// The text of a JSON file on a web host (host and path joined by one '/'), or null when
        /// it could not be had.
        /// </summary>
        public async FSTask<string> GetJSToJsonFromWeb(string host, string jsPath)
        {
            string url = (host ?? "").TrimEnd('/') + "/" + (jsPath ?? "").TrimStart('/');
            string text = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", false, -1, ignoreResultCheck: true);
            return string.IsNullOrEmpty(text) ? null : text;
        }

        /// <summary>
        /// The explanation of a C++ error by its block id, with the same contract as
        /// <see cref="PostCppErrorTranslateData(long, string, string, int, int, CancellationToken)"/>:
        /// errorCode 0 and the text in data, -1 on timeout or failure, -2 when cancelled; each
        /// failed attempt is retried up to retryCount attempts.
        /// </summary>
        public async FSTask<CppErrorRequestData> CppErrorExplanation(long userId, string token, string blockId, int timeOut = 30, int retryCount = 1, CancellationToken cancellationToken = default)
        {
            string resultText = string.Empty;
            string url = $"{PyApiHost}/third-proxy-service/v1/uauth/cpp/error/explain";
            JsonData data = new JsonData();
            data["blockId"] = blockId;
            data["userId"] = userId;
            for (int i = 0; i < retryCount; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return ParseErrorTranslateData(resultText, -2, true);
                }
                using (UnityWebRequest www = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST))
                {
                    www.SetRequestHeader("Content-Type", "application/json");
                    www.SetRequestHeader("Authorization", token);
                    www.timeout = timeOut;
                    www.uploadHandler = new UploadHandlerRaw(HttpRequest.GetUploadBytes(url, data));
                    www.downloadHandler = new DownloadHandlerBuffer();
                    var operation = www.SendWebRequest();
                    float timer = 0;
                    while (!operation.isDone && timer < timeOut)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return new CppErrorRequestData { errorCode = -2, errorMsg = "" };
                        }
                        await FSTask.Delay(300);
                        timer += Time.deltaTime;
                    }
                    if (timer >= timeOut)
                    {
                        return new CppErrorRequestData { errorCode = -1, errorMsg = "" };
                    }
                    if (www.result == UnityWebRequest.Result.Success)
                    {
                        return ParseErrorTranslateData(www.downloadHandler.text, -1, true);
                    }
                    Log.Error("CppErrorExplanation: " + www.error);
                }
            }
            return ParseErrorTranslateData(resultText, -1, true);
        }
    }
}

/*
 * Wraps the server's HTTP endpoints as async methods on the partial WebAPI class, covering course
 * and unit data, face and gesture recognition, speech-to-text tokens, chat sessions, treasure
 * boxes and learning statistics. Each method joins GlobalSetting.s_APIServerURL (or a caller-given
 * host) with an endpoint path and puts its inputs either in the query string, through
 * DalvoniaAPI.Inst.HttpRequestWithParam, HttpRequestWithUserId or string interpolation, or in a
 * JSON body built with LitJson. It then awaits ApiRequestGet or ApiRequestPost, handing over a
 * fresh JsonData that the code reads afterward as the response. Some methods pull a value out of
 * that response and return it, while others return nothing. CheckChannelsync is the only method
 * here that writes shared state, the requestedData field.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using BestHTTP;


using Scripts.Application;
using LitJson;

using VeryFS.Utilities.Async;

namespace Scripts.Hotfix {
    public partial class WebAPI {
        public async FSTask CheckChannelsync(string userid, string channelCode, Dictionary<string, string> extraHeader = null) {
            // The query string comes from HttpRequestWithParam rather than interpolation, so
            // encoding and formatting of userId and channel are left to DalvoniaAPI.
            string url_base = GlobalSetting.s_APIServerURL;
            string uri = "/dubbing-api/open/channel/issuccess";
            string userId = userid;
            string channel = channelCode;

            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("userId", userId);
            param.Add("channel", channel);
            string requestBase = url_base + uri;
            string url = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase, param);
            // The same JsonData is awaited on, then published and inspected, so it has to be the
            // object the request call fills in place.
            JsonData json = new JsonData();

            await ApiRequestGet(url, json, extraHeader);
            // The caller (AppProxy) reads the answer from requestedData.
            requestedData = json;


            // The response is only logged here, and nothing is thrown or returned. A missing
            // "code" key leaves code at 0, and a "msg" that is not a string or is empty suppresses
            // the log line entirely.
            if (json != null) {
                int code = 0;
                string message = string.Empty;
                if (json.ContainsKey("code")) {
                    // LitJson's explicit int conversion throws when the value is not held as an
                    // int, so a "code" sent as a string or a long would fault here rather than
                    // fall back to 0.
                    code = (int)(json["code"]);
                }
                if ((json.ContainsKey("msg")) && (json["msg"].IsString)) {
                    message = ((string)json["msg"]);
                    if (message.Length > 0) {
                        Debug.Log("[DalvoniaAPI] Request url :" + url + " code :" + code + "message :" + message);
                    }
                }
            }
            return;
        }

        //获取Cocos模板数据
        public async FSTask<JsonData> GetCodeByToken(string token) {
            string url_base = GlobalSetting.s_APIServerURL;
            string url_Path = "/dubbing-api/open/editor/getCodeByToken";
            string url = url_base + url_Path;
            // The body is built by string concatenation, so the token goes into the JSON text
            // verbatim. For example, token abc gives {"token":"abc"}.
            string jsondata = "{\"token\":\"" + token + "\"}";
            JsonData json = new JsonData();
            
            await ApiRequestPost(url, json, jsondata);
            

            // The raw response object is returned without checking code or result, so callers must
            // inspect its keys themselves.
            return json;
        }

        public async FSTask<JsonData> GetOnlineCompileResult(string sessionKey) {
            string url_base = GlobalSetting.s_APIServerURL;
            string url_Path = "/dubbing-api/v1/programming/result";
            string url = url_base + url_Path;
            JsonData requestData = new JsonData();
            // Unlike GetCodeByToken, this body is built as a JsonData and serialized with ToJson,
            // so LitJson handles quoting of sessionKey.
            requestData["sessionKey"] = sessionKey;
            JsonData res = new JsonData();
            await ApiRequestPost(url, res, requestData.ToJson());
            return res;
        }

        public async FSTask<(long, string)> GenTestToken() {
            string url_base = GlobalSetting.s_APIServerURL;
            string url_Path = "/dubbing-api/v1/exam/gen";
            string url = url_base + url_Path;
            JsonData res = new JsonData();
            await ApiRequestGet(url, res);
            // Both values are indexed without ContainsKey checks. A response lacking "result",
            // "internalUserId" or "token" makes LitJson throw instead of returning defaults, so
            // callers should be ready for an exception.
            long userId = (long)res["result"]["internalUserId"];
            string token = (string)res["result"]["token"];
            return (userId, token);
        }

        public async FSTask GetDraftsInChapter(
            int chapterId,
            int classId,
            int subjectId,
            int templateId,
            int tenantId,
            int unitId,
            long userId
        ) {

            // All query values are interpolated straight into the path without
            // HttpRequestWithParam. The order appId, chapterId, classId, subjectId, templateId,
            // tenantId, unitId, userId is fixed by this string.
            var appId = GlobalSetting.s_AppId;

            string url_base = GlobalSetting.s_APIServerURL;
            string url_Path = $"/dubbing-api/v1/courseware/drafts?appId={appId}&chapterId={chapterId}&classId={classId}&subjectId={subjectId}&templateId={templateId}&tenantId={tenantId}&unitId={unitId}&userId={userId}";
            string url = url_base + url_Path;
            JsonData res = new JsonData();
            await ApiRequestGet(url,res);
            // The response is only printed, and only when the API debug flag is set. The method
            // returns nothing to its caller.
            if(DEBUG_SETTING.API_DEBUG) {
                Debug.Log("draftsRes: " + res.ToJson());
            }
            return;
        }

        public async FSTask<string> GetAliAudio2TxtToken() {
            string url_base = GlobalSetting.s_APIServerURL;
            string url_Path = "/dubbing-api/v1/asr/gen/token";
            string url = url_base + url_Path;
            JsonData res = new JsonData();
            await ApiRequestGet(url, res);

            // Reads result.Token.Id with no key checks, so any missing level throws. ToString
            // returns the token text for use as the token argument of GetAliAudio2Txt.
            return res["result"]["Token"]["Id"].ToString();
        }

        public async FSTask<string> GetAliAudio2Txt(
            string audioUrl, string token, string format = "wav") {
            string url_base = GlobalSetting.s_APIServerURL;
            string url_Path = "/dubbing-api/v1/asr/audio2Txt";
            string url = url_base + url_Path;
            JsonData requestData = new JsonData();
            // The keys are capitalized (Format, Token, AudioUrl), unlike the camelCase bodies
            // elsewhere in this class. Format defaults to wav when the caller passes nothing.
            requestData["Format"] = format;
            requestData["Token"] = token;
            requestData["AudioUrl"] = audioUrl;
            JsonData response = new JsonData();
            await ApiRequestPost(url, response, requestData.ToJson());
            // On success the "result" node is re-serialized to a JSON string rather than returned
            // as JsonData. A response without "result" gives null, so callers must null-check.
            if (response.ContainsKey("result")) {
                return response["result"].ToJson();
            } else {
                return null;
            }

        }

        //7.RequestUserLiveInfo
        public async FSTask RequestUserLiveInfoWithLiveInfo(long userId, int classId, int unitId, int templateId, int subjectId) {
            string requestBase = "/dubbing-api/v1/course/getUserLiveCourseDetail";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("userId", userId.ToString());
            param.Add("classId", classId.ToString());
            param.Add("unitId", unitId.ToString());
            // -1 works as a sentinel meaning "not given": for example, templateId -1 with
            // subjectId 3 sends userId, classId, unitId and subjectId=3, with no templateId at
            // all.
            if (templateId != -1)
                param.Add("templateId", templateId.ToString());
            if (subjectId != -1)
                param.Add("subjectId", subjectId.ToString());
            string requestBase2 = GlobalSetting.s_APIServerURL + requestBase;
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase2, param);
            JsonData json = new JsonData();

            await ApiRequestGet(requestUrl, json);
        }

        public async FSTask RequestUnitInfo(long userId, int subjectId, int templateId, int unitId) {
            string requestBase = "/dubbing-api/v1/course/getUnitInfo";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("userId", userId.ToString());
            param.Add("subjectId", subjectId.ToString());
            param.Add("templateId", templateId.ToString());
            param.Add("unitId", unitId.ToString());
            string requestBase2 = GlobalSetting.s_APIServerURL + requestBase;
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase2, param);
            JsonData json = new JsonData();
            await ApiRequestGet(requestUrl, json);
        }

        //21.请求广告配置
        public async FSTask RequestAdCampaignConfig() {
            
            string requestUri = "/dubbing-api/v1/adCampaign/getConfig";
            
            // An empty parameter dictionary is still passed through HttpRequestWithParam, so the
            // URL is built the same way as calls that carry parameters.
            Dictionary<string, string> param = new Dictionary<string, string>();
            string requestBase = GlobalSetting.s_APIServerURL + requestUri;
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase, param);
            JsonData json = new JsonData();
            await ApiRequestGet(requestUrl, json);
        }

        public async FSTask PostFaceImgData(long userId, string base64Img) {
            string requestBase = "/dubbing-api/v1/user/faceManage/addQRFaceTemplate";
            string requestBase2 = GlobalSetting.s_APIServerURL + requestBase;
            // HttpRequestWithUserId is used here instead of a parameter dictionary. The image
            // itself travels in the POST body as base64Img, not in the URL.
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithUserId(requestBase2, userId);
            JsonData requestBodyData = new JsonData();
            requestBodyData["base64Img"] = base64Img;
            JsonData json = new JsonData();
            await ApiRequestPost(requestUrl, json, requestBodyData.ToJson());
        }

        //10.RequestCheckHasFaceImg
        public async FSTask CheckHasHeadPhoto(long userId) {
            string requestBase = "/dubbing-api/v1/user/user/isBindingAvatar";
            string requestBase2 = GlobalSetting.s_APIServerURL + requestBase;
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithUserId(requestBase2, userId);
            JsonData json = new JsonData();
            await ApiRequestGet(requestUrl, json);
        }

        public async FSTask GetQrCodeUrl(long userId, long workId) {
            string appId = GlobalSetting.s_AppId;
            // appId, userId and workId are interpolated directly into the query. The response is
            // fetched into a local and not returned.
            string uri = $"/dubbing-api/v1/user/user/getShareWorkWebsite?appId={appId}&userId={userId}&workId={workId}";
            string url = GlobalSetting.s_APIServerURL + uri;
            JsonData res = new JsonData();
            await ApiRequestGet(url, res);
            return;

        }

        //13.RequestPostWorkData
        public async FSTask PostWorkData(JsonData body) {
            string requestBase = "/dubbing-api/v1/user/userScratch/add";
            string requestBase2 = GlobalSetting.s_APIServerURL + requestBase;
            // The caller supplies the whole body, and it is serialized as-is with ToJson, so its
            // shape is entirely the caller's responsibility.
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase2, new Dictionary<string, string>());
            JsonData json = new JsonData();
            await ApiRequestPost(requestUrl, json, body.ToJson());
        }

        public async FSTask<JsonData> GetFeatureToken(long userId, string feature) {
            // Query arguments are appended by hand after a literal "?", so feature is inserted
            // unencoded. For example, userId 7 and feature x give ...gsm/gen?userId=7&feature=x.
            string args = $"userId={userId}&feature={feature}";
            string uri = $"/dubbing-api/v1/internal/avatar/gsm/gen";
            string url = GlobalSetting.s_APIServerURL + uri + "?" + args;
            JsonData res = new JsonData();
            // Only this method, GetChatSessionID and PostChat pass ignoreDomainError: true. The
            // response is returned raw for the caller to inspect.
            await ApiRequestGet(url, res, ignoreDomainError: true);
            return res;
        }

        public async FSTask<string> GetChatSessionID(long userId) {
            string uri = $"/dubbing-api/v1/agent/session";
            string url = GlobalSetting.s_APIServerURL + uri;
            JsonData body = new JsonData();
            // userId is sent as a string rather than a number, and the agent identifier is a fixed
            // constant in the body.
            body["userId"] = userId.ToString();
            body["agentId"] = "SILI_CHAT_HX";
            JsonData res = new JsonData();
            await ApiRequestPost(url, res, jsonData: body.ToJson(), ignoreDomainError: true);
            // A missing or null "result" yields null. When "result" is present but lacks
            // "sessionId", the indexer throws instead.
            if(res.ContainsKey("result") && res["result"] != null) {
                return (string)(res["result"]["sessionId"]);
            }
            return null;
        }

        public async FSTask<JsonData> PostChat(long userId, string prompt) {
            string uri = $"/dubbing-api/v1/agent/chat";
            string url = GlobalSetting.s_APIServerURL + uri;
            JsonData body = new JsonData();
            body["userId"] = userId.ToString();
            // prompt is nested under "params", so the body looks like
            // {"userId":"7","params":{"prompt":"..."}}.
            body["params"] = new JsonData();
            body["params"]["prompt"] = prompt;
            JsonData res = new JsonData();
            await ApiRequestPost(url, res, jsonData: body.ToJson(), ignoreDomainError: true);
            return res;
        }

        public async FSTask<bool> PostFaceMatch(long userId, string base64Imgs) {
            // This endpoint sits under a different path prefix from the rest of the class and
            // carries its own signed headers instead of only the common request path.
            string requestBase = "/dubbing-open-api/open/face/anti_spoofing/FaceDetect";
            string requestBase2 = GlobalSetting.s_APIServerURL + requestBase;
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase2, new Dictionary<string, string>());
            JsonData json = new JsonData();
            JsonData requestBodyData = new JsonData();
            requestBodyData["img"] = base64Imgs;

            // The timestamp and a 32-character random nonce are made fresh for each call and are
            // fed, along with app id, app key and API version, into GetSign. The same timestamp
            // and nonce must then go into the headers, or the signature would not match them.
            long newTimestamp = DalvoniaAPI.Inst.GetSystemTimestamp();
            string nonce = DalvoniaAPI.Inst.getRandomString(32);
            string signature = DalvoniaAPI.Inst.GetSign(
                nonce,
                newTimestamp,
                GlobalSetting.s_AppId,
                GlobalSetting.s_AppKey,
                GlobalSetting.s_API_GlobalVersion
            );
            Dictionary<string, string> newHeader = new Dictionary<string, string>();
            newHeader.Add("timestamp", newTimestamp.ToString());
            newHeader.Add("appId", GlobalSetting.s_AppId);
            //signature
            newHeader.Add("signature", signature);
            //nonce
            newHeader.Add("nonce", nonce);
            // The version header comes from GetGlobalAPIVersionString, while the signature was
            // computed from s_API_GlobalVersion directly. Both come from GlobalSetting.
            newHeader.Add("version", GlobalSetting.GetGlobalAPIVersionString());
            newHeader.Add("signType", DalvoniaAPI.Inst.getSignType());


            await ApiRequestPost(requestUrl, json, requestBodyData.ToJson(), extraHeader: newHeader);
            if (json.ContainsKey("result")) {
                // Only isLive equal to 1 counts as live, so 0, 2 and every other value return
                // false, as does a response with no "result". A non-int isLive makes the cast
                // throw.
                return (int)(json["result"]["isLive"]) == 1;
            } else {
                return false;
            }

        }

        // 14.RequestPostFaceImagesVerified
        public async FSTask<JsonData> PostRecognizeFaceAction(long userId, List<string> base64Imgs) {
            string requestUri = "/dubbing-api/v1/user/face/extractValidFaceImages";
            string requestBase = GlobalSetting.s_APIServerURL + requestUri;
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithUserId(requestBase, userId);
            JsonData requestBodyData = new JsonData();
            string images = string.Empty;
            // The images are joined with commas into one string. For example, ["a","b"] becomes
            // "a,b," and then "a,b" once the trailing comma is cut, while an empty list stays "".
            foreach (var base64Img in base64Imgs) {
                images += base64Img + ",";
            }
            if (images.Length > 0) {
                images = images.Substring(0, images.Length - 1);
            }
            requestBodyData["imgs"] = images;
            JsonData json = new JsonData();
            JsonData resultData = new JsonData();
            await ApiRequestPost(requestUrl, json, requestBodyData.ToJson());
            if (json.ContainsKey("result")) {
                resultData = json["result"];
            }
            // Without a "result" key the caller receives a new, empty JsonData rather than null.
            return resultData;

        }

        public async FSTask<JsonData> PostRecognizeGesture(string url, string base64Imgs) {
            // The host comes from the caller's url argument, not from s_APIServerURL, and the path
            // has no dubbing-api prefix. The app id is sent as clientId in the query.
            string requestUri = "/v1/gesture/recognizeGesture";
            string requestBase = url + requestUri;
            JsonData requestBodyData = new JsonData();
            JsonData json = new JsonData();
            requestBodyData["img"] = base64Imgs;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("clientId", GlobalSetting.s_AppId);
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase, parameters);
            await ApiRequestPost(requestUrl, json, requestBodyData.ToJson());
            return json;
        }

        public async FSTask<JsonData> PostRecognizeFaceExpression(string url, string base64Imgs) {
            // This mirrors PostRecognizeGesture, differing only in the endpoint path, and likewise
            // returns the raw response.
            string requestUri = "/v1/face/recognizeFaceExpression";
            string requestBase = url + requestUri;
            JsonData requestBodyData = new JsonData();
            JsonData json = new JsonData();
            requestBodyData["img"] = base64Imgs;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("clientId", GlobalSetting.s_AppId);
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase, parameters);
            await ApiRequestPost(requestUrl, json, requestBodyData.ToJson());
            return json;
        }

        //18.RequestUserProfile
        public async FSTask RequestProfileData(long userId, string subjectIds, Dictionary<int, string> subjectCCIDMap, Dictionary<int, string> mistakeSubjectCCIDMap, string zyczSubjectIds, Dictionary<int, string> subjectUnitContentTypesMap, Dictionary<int, string> mistakeUnitContentTypesMap) {
            //user.profile
            string requestUri = "/dubbing-api/v1/user/profile";
            string requestBase = GlobalSetting.s_APIServerURL + requestUri;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("userId", userId.ToString());
            // withNextUnit is always sent as "1". subjectIds is sent only when it is non-empty, so
            // null and "" both omit it.
            param.Add("withNextUnit", 1.ToString());
            if (!string.IsNullOrEmpty(subjectIds)) {
                param.Add("subjectIds", subjectIds);
            }

            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase, param);
            JsonData json = new JsonData();
            await ApiRequestGet(requestUrl, json);
        }

        //20.RequestVipEntranceInfo
        public async FSTask RequestVipEntranceData(long userId, string subjectIds) {
            string requestUri = "/dubbing-api/v1/user/purchasedetail/entrance";
            string requestBase = GlobalSetting.s_APIServerURL + requestUri;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("userId", userId.ToString());
            // Unlike RequestProfileData, subjectIds is added without an emptiness check, so
            // whatever the caller passes goes to HttpRequestWithParam.
            param.Add("subjectIds", subjectIds);

            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase, param);
            JsonData json = new JsonData();
            await ApiRequestGet(requestUrl, json);
        }
        
        // 21.RequestLeaveClassRecommendUnitInfo
        public async FSTask RequestLeaveClassRecommendUnit(long userId, int subjectId, int ccid, int levelSequence, int[] supportCCIDs) {
            string requestUri = "/dubbing-api/v1/course/selectLeaveClassCourse";
            string requestBase = GlobalSetting.s_APIServerURL + requestUri;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("userId", userId.ToString());
            param.Add("subjectId", subjectId.ToString());
            param.Add("ccid", ccid.ToString());
            param.Add("levelSequence", levelSequence.ToString());
            JsonData ids = new JsonData();
            // Setting the array type first makes an empty supportCCIDs still serialize as "[]".
            // The list goes as one query parameter holding JSON text: for example, {3,5} becomes
            // supportCCIDs=[3,5].
            ids.SetJsonType(JsonType.Array);
            for (int i = 0; i < supportCCIDs.Length; i++) {
                ids[i] = supportCCIDs[i];
            }

            param.Add("supportCCIDs", ids.ToJson());
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase, param);
            JsonData json = new JsonData();
            await ApiRequestGet(requestUrl, json);
        }
        
        /// <summary>
        /// 获取多个学科的红点信息
        /// </summary>
        public async FSTask RequestRedDotSearch(long userId, SubjectRequest[] subjectRequests, bool noWait = false) {
            string requestUri = "/dubbing-api/v1/reddot/search";
            string requestBase = GlobalSetting.s_APIServerURL + requestUri;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("userId", userId.ToString());

            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase, param);
            JsonData json = new JsonData();
            // The POST body is a JSON array with one object per subject, carrying classId,
            // subjectId and templateId in the order the caller gave them. An empty input posts
            // "[]".
            json.SetJsonType(JsonType.Array);
            int idx = 0;
            foreach (SubjectRequest subjectRequest in subjectRequests)
            {
                JsonData jsonData = new JsonData();
                jsonData["classId"] = subjectRequest.classId;
                jsonData["subjectId"] = subjectRequest.subjectId;
                jsonData["templateId"] = subjectRequest.templateId;
                json[idx] = jsonData;
                ++idx;
            }
            // With noWait the POST goes through ApiRequestPostNoWait, which takes no response
            // object. Otherwise a throwaway JsonData is passed and then dropped, so in either case
            // this method does not read the reply.
            if (noWait)
            {
                await ApiRequestPostNoWait(requestUrl, json.ToJson());
            }
            else
            {
                await ApiRequestPost(requestUrl, new JsonData(), json.ToJson());
            }
        }

        //14.RquestUnitContent
        public async FSTask RequestQuestionData(long _userId, int _subjectId, int _templateId, int _courseLevel, int _unitSequence) {
            // This overload locates a unit by template, course level and unit sequence through a
            // GET query. The overload below locates it by ccid through a POST body.
            string requestBase = "/dubbing-api/v1/course/enterUnit";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("userId", _userId.ToString());
            param.Add("subjectId", _subjectId.ToString());
            param.Add("templateId", _templateId.ToString());
            param.Add("courseLevel", _courseLevel.ToString());
            param.Add("unitSequence", _unitSequence.ToString());
            string urlStr = GlobalSetting.s_APIServerURL + requestBase;
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(urlStr, param);
            JsonData json = new JsonData();
            await ApiRequestGet(requestUrl, json);
        }
        
        public async FSTask RequestQuestionData(long _userId, int _unitId, int _subjectId) {
            string requestBase = "/dubbing-api/v1/course/enterByCCID";
            JsonData requestBodyData = new JsonData();
            requestBodyData["userId"] = _userId;
            // The caller's _unitId is sent under the key "ccid", and all three values go as JSON
            // numbers, not strings.
            requestBodyData["ccid"] = _unitId;
            requestBodyData["subjectId"] = _subjectId;

            string urlStr = GlobalSetting.s_APIServerURL + requestBase;
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(urlStr, new Dictionary<string, string>());
            JsonData json = new JsonData();
            await ApiRequestPost(requestUrl, json, requestBodyData.ToJson());
        }

        public async FSTask RequestLiveQuestionData(long _userId, int _subjectId, int _liveType, int _classId) {
            string requestUri = "/dubbing-api/v1/course/enterLiveUnit";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("userId", _userId.ToString());
            param.Add("subjectId", _subjectId.ToString());
            // liveType and classId are passed through as given, with no -1 sentinel handling like
            // RequestUserLiveInfoWithLiveInfo has.
            param.Add("liveType", _liveType.ToString());
            param.Add("classId", _classId.ToString());
            string requestBase = GlobalSetting.s_APIServerURL + requestUri;
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase, param);
            JsonData json = new JsonData();
            await ApiRequestGet(requestUrl, json);
        }

        /// <summary>
        /// 提交课程数据
        /// </summary>
        /// <param name="_userId">User identifier.</param>
        /// <param name="_classId">Class identifier.</param>
        /// <param name="_optionId">Option identifier.</param>
        /// <param name="_surveyId">Survey identifier.</param>
        /// <param name="_problemId">Problem identifier.</param>
        /// <param name="_examId">Exam identifier.</param>
        /// <param name="_live_id">Live identifier.</param>
        public async FSTask SendQuestionData(long _userId, int _classId, int _optionId, int _surveyId, int _problemId, int _examId, string _live_id) {
            string requestUri = "/dubbing-api/v1/course/unit/submit";
            string requestBase = GlobalSetting.s_APIServerURL + requestUri;

            JsonData requestBodyData = new JsonData();
            // Every id is converted to a string in the body, and the live course id goes as the
            // caller's string, so null becomes a JSON null.
            requestBodyData["userId"] = _userId.ToString();
            requestBodyData["classId"] = _classId.ToString();
            requestBodyData["optionId"] = _optionId.ToString();
            requestBodyData["surveyId"] = _surveyId.ToString();
            requestBodyData["problemId"] = _problemId.ToString();
            requestBodyData["examId"] = _examId.ToString();
            requestBodyData["liveCourseId"] = _live_id;
            JsonData json = new JsonData();

            // The body is posted to the full URL directly, without HttpRequestWithParam, unlike
            // the other POSTs in this class.
            await ApiRequestPost(requestBase, json, requestBodyData.ToJson());



            if (json != null) {
                int code = 0;
                string message = string.Empty;
                if (json.ContainsKey("code")) {
                    code = (int)(json["code"]);
                }
                if ((json.ContainsKey("msg")) && (json["msg"].IsString)) {
                    message = ((string)json["msg"]);
                    if (message.Length > 0) {
                        // The log shows only the endpoint path, not the full URL, and it runs only
                        // when "msg" is a non-empty string.
                        Debug.Log("[DalvoniaAPI] Request url :" + requestUri + " code :" + code + "message :" + message);
                    }

                }
            }
        }
        
        public async FSTask SendNewQuestionData(long _userId, int _questionnaireId, string _requestId, List<JsonData> answers, LiveCourseInfo _course) {
            string requestUri = "/dubbing-api/v1/course/submitCourseScores";
            string requestBase = GlobalSetting.s_APIServerURL + requestUri;

            JsonData answersToPost = new JsonData();
            // answers are copied into a typed array so that zero answers still serialize as "[]".
            // Each element is a caller-built JsonData placed into the body unchanged.
            answersToPost.SetJsonType(JsonType.Array);
            for (int i = 0; i < answers.Count; ++i) {
                answersToPost[i] = answers[i];
            }
            JsonData requestBodyData = new JsonData();
            requestBodyData["userId"] = _userId.ToString();
            requestBodyData["questionnaireId"] = _questionnaireId.ToString();
            requestBodyData["requestId"] = _requestId;
            requestBodyData["answers"] = answersToPost;
            // _course is dereferenced without a null check, so a null course throws before any
            // request is sent.
            requestBodyData["courseCategoryId"] = _course.courseCategoryId;
            JsonData json = new JsonData();

            await ApiRequestPost(requestBase, json, requestBodyData.ToJson());
        }
        
        public async FSTask RequestNewQuestionData(long _userId, string _scene, int _unitId, int _subjectId, int _templateId, int _classId, int _levelSequence, int _unitSequence, int _liveType, int _courseCategoryId) {
            // Negative liveType and courseCategoryId are clamped to 0 before sending. For example,
            // liveType -1 goes out as liveType=0.
            if(_liveType < 0)
                _liveType = 0;
            if(_courseCategoryId < 0)
                _courseCategoryId = 0;
            // The device's system language picks the endpoint. Simplified Chinese uses getTask and
            // any other language uses getTaskV2, with identical parameters in both branches.
            if(UnityEngine.Application.systemLanguage == SystemLanguage.ChineseSimplified) {
                var baseURL = GlobalSetting.s_APIServerURL + "/dubbing-api/v1/course/getTask";
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("userId", _userId.ToString());
                // _scene.ToString() throws on a null scene, so callers must pass a string.
                param.Add("scene", _scene.ToString());
                param.Add("unitId", _unitId.ToString());
                param.Add("subjectId", _subjectId.ToString());
                param.Add("templateId", _templateId.ToString());
                param.Add("classId", _classId.ToString());
                param.Add("levelSequence", _levelSequence.ToString());
                param.Add("unitSequence", _unitSequence.ToString());
                param.Add("liveType", _liveType.ToString());
                param.Add("courseCategoryId", _courseCategoryId.ToString());
                var requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(baseURL, param);
                JsonData json = new JsonData();
                await ApiRequestGet(requestUrl, json);
            }
            else {
                var baseURL = GlobalSetting.s_APIServerURL + "/dubbing-api/v1/course/getTaskV2";
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("userId", _userId.ToString());
                param.Add("scene", _scene.ToString());
                param.Add("unitId", _unitId.ToString());
                param.Add("subjectId", _subjectId.ToString());
                param.Add("templateId", _templateId.ToString());
                param.Add("classId", _classId.ToString());
                param.Add("levelSequence", _levelSequence.ToString());
                param.Add("unitSequence", _unitSequence.ToString());
                param.Add("liveType", _liveType.ToString());
                param.Add("courseCategoryId", _courseCategoryId.ToString());
                var requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(baseURL, param);
                JsonData json = new JsonData();
                await ApiRequestGet(requestUrl, json);
            }
        }
        
        public async FSTask RequestRelatedExtendLesson(long userId, int subjectId, int templateId, int courseLevel) {
            string uri = "/dubbing-api/v1/course/extendLesson";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("userId", userId.ToString());
            param.Add("subjectId", subjectId.ToString());
            param.Add("templateId", templateId.ToString());
            param.Add("courseLevel", courseLevel.ToString());
            string requestBase = GlobalSetting.s_APIServerURL + uri;
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase, param);
            JsonData json = new JsonData();
            await ApiRequestGet(requestUrl, json);
        }
        
        // 获取当前用户下一个推荐的lesson
        public async FSTask RequestNextRecommendUnit(long userId, int subjectId, int ccid, int templateId, int levelSequence, int unitSequence, bool isFinish, string appId) {
            string uri = "/dubbing-api/v1/course/selectNextCourse";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("userId", userId.ToString());
            param.Add("subjectId", subjectId.ToString());
            param.Add("ccid", ccid.ToString());
            param.Add("templateId", templateId.ToString());
            param.Add("levelSequence", levelSequence.ToString());
            param.Add("unitSequence", unitSequence.ToString());
            // bool.ToString gives "True" or "False" with a capital letter, so the query carries
            // isFinish=True rather than true.
            param.Add("isFinish", isFinish.ToString());
            // appId comes from the caller here, not from GlobalSetting.s_AppId as in
            // GetDraftsInChapter and GetQrCodeUrl.
            param.Add("appId", appId);
            string requestBase = GlobalSetting.s_APIServerURL + uri;
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestBase, param);
            JsonData json = new JsonData();
            await ApiRequestGet(requestUrl, json);
        }
        
        public async FSTask RequestTreasureBoxData(long userId, int subjectId, int classId, int unitId, string keyName, string businessKey) {
            string requestBase = "/dubbing-api/v1/user/userTreasureBox/open";
            JsonData requestBodyData = new JsonData();
            // The body keeps numeric ids as JSON numbers, unlike SendQuestionData, which
            // stringifies them.
            requestBodyData["userId"] = userId;
            requestBodyData["subjectId"] = subjectId;
            requestBodyData["classId"] = classId;
            requestBodyData["unitId"] = unitId;
            requestBodyData["keyName"] = keyName;
            requestBodyData["businessKey"] = businessKey;

            string requestUri = GlobalSetting.s_APIServerURL + requestBase;
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestUri, new Dictionary<string, string>());
            JsonData json = new JsonData();
            await ApiRequestPost(requestUrl, json, requestBodyData.ToJson());
        }
        
        public async FSTask RequestTreasureBoxDataBatch(JsonData bodyData) {
            string requestBase = "/dubbing-api/v1/user/userTreasureBox/batchOpen";
            string requestUri = GlobalSetting.s_APIServerURL + requestBase;
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestUri, new Dictionary<string, string>());
            JsonData json = new JsonData();
            // The caller builds the whole batch body, and it is posted unchanged to the batchOpen
            // endpoint.
            await ApiRequestPost(requestUrl, json, bodyData.ToJson());
        }
        
        /// <summary>
        /// 获取User的年级排名信息。
        /// </summary>
        /// <param name="userId"> User identifier.</param> 
        /// <param name="classId"> Class identifier.</param> 
        /// <param name="unitId"> Unit identifier.</param>
        
        public async FSTask RequestUserOrderGrade(long userId, int classId, int unitId) {
            string requestBase = "/dubbing-api/v1/user/userOrderGrade/result";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("userId", userId.ToString());
            param.Add("classId", classId.ToString());
            param.Add("unitId", unitId.ToString());
            string requestUri = GlobalSetting.s_APIServerURL + requestBase;
            // The three ids go as query parameters on a GET, and the response is not returned to
            // the caller.
            string requestUrl = DalvoniaAPI.Inst.HttpRequestWithParam(requestUri, param);
            JsonData json = new JsonData();
            await ApiRequestGet(requestUrl, json);
        }
        
        public async FSTask RequestLearningDurationPercent(int tenantId, int subjectId, long userId, int templateId, int classId, int unitId, int arrangementId, int chapterId, int nodeId, int sourceId, JsonData condition, JsonData events) {
            // Null condition and events are replaced with a fresh JsonData, so both keys are
            // always present in the body when it is serialized.
            if(condition is null) {
                condition = new JsonData();
            }
            if(events is null) {
                events = new JsonData();
            }
            
            string requestBase = "/dubbing-api/v1/user/learningStatistics/learningDurationPercent";
            JsonData requestBodyData = new JsonData();
            // All ten ids go as JSON numbers, and the caller's condition and events objects are
            // embedded as they are.
            requestBodyData["tenantId"] = tenantId;
            requestBodyData["subjectId"] = subjectId;
            requestBodyData["userId"] = userId;
            requestBodyData["templateId"] = templateId;
            requestBodyData["classId"] = classId;
            requestBodyData["unitId"] = unitId;
            requestBodyData["arrangementId"] = arrangementId;
            requestBodyData["chapterId"] = chapterId;
            requestBodyData["nodeId"] = nodeId;
            requestBodyData["sourceId"] = sourceId;
            requestBodyData["condition"] = condition;
            requestBodyData["events"] = events;
            string url = GlobalSetting.s_APIServerURL + requestBase;
            string requestUri = DalvoniaAPI.Inst.HttpRequestWithParam(url, new Dictionary<string, string>());
            JsonData json = new JsonData();
            await ApiRequestPost(requestUri, json, requestBodyData.ToJson());
        }
    }
}

/*
 * Stores and reads small per-user records in a key-value gateway, and makes two requests to an IM
 * service. Each upload builds a key from user, unit and other ids, posts a body of key, an empty
 * parentKey and val to the same commit endpoint, then waits one frame at a time until the request
 * callback has run, returning true only for errCode 0. Each retrieval rebuilds the matching key
 * format and fetches it by key, passing the raw response to CommonResultHandler instead of
 * returning it. The IM methods post JSON bodies and also pass responses to CommonResultHandler.
 */
using System;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// Uploads lesson progress under one key and waits, a frame at a time, until the request
        /// callback fires. The result is true only when the request succeeds and the server
        /// answers with errCode 0.
        /// </summary>
        public async FSTask<bool> PostUnitLearningInfo(long userId, int subjectId, int classId, int templateId, int unitId, string info, string versionKey, string module = null)
        {
            // The ids go in a fixed order, so userId 7, subjectId 1, classId 2, templateId 3 and
            // unitId 4 give "unit_learning_info_7_1_2_3_4".
            var strKey = string.Format("unit_learning_info_{0}_{1}_{2}_{3}_{4}", userId, subjectId, classId, templateId, unitId);
            if (!String.IsNullOrEmpty(module))
            {
                // The module suffix goes before the version suffix, so module "m" and versionKey
                // "v2" give "..._4_m_v2". Changing this order changes the key the record is stored
                // under.
                strKey += "_" + module;
            }

            if (!String.IsNullOrEmpty(versionKey))
            {
                // A versionKey both changes the key and switches the payload to compressed form.
                // Without one, info is posted unchanged under the shorter key.
                strKey += "_" + versionKey;
                var strOriginInfo = info;
                // The original text is kept in strOriginInfo only so the log lines can compare
                // lengths before and after compression.
                info = GeneralUtils.CompressToGZip(info);
                var compressJson = new LitJson.JsonData();
                // The compressed string is wrapped in a one-element JSON array, so val holds JSON
                // array text with the compressed data as its only element, not the bare compressed
                // string.
                compressJson.SetJsonType(JsonType.Array);
                compressJson.Add(info);
                info = compressJson.ToJson();
                // In testing, both the original and the compressed payload are logged in full.
                // Otherwise only their lengths are logged.
                if (IsTesting)
                {
                    Debug.Log($"[AppProxy]PostUnitLearningInfo with key={versionKey},{strOriginInfo.Length}->{info.Length}\norigin={strOriginInfo}\ncompressed={info}");
                }
                else
                {
                    Debug.Log($"[AppProxy]PostUnitLearningInfo with key={versionKey},{strOriginInfo.Length}->{info.Length}");
                }
            }
            else
            {
                Debug.Log($"[AppProxy]PostUnitLearningInfo with key={versionKey}");
            }


            // Every upload method in this class posts to this same commit endpoint. Only the key
            // and the val format differ.
            var strURL = strHost + "/learning-business-gateway/common/gwpub/asyncCommitKeyVal";
            var data = new LitJson.JsonData();
            data["key"] = strKey;
            // parentKey is sent empty, and the retrieval methods also query with an empty
            // parentKey.
            data["parentKey"] = "";
            data["val"] = info;

            bool isCompleted = false;
            bool isSuccess = false;
            // The callback checks the request's outcome, so a failed upload reports failure to the
            // caller.
            var reqData = HttpRequest.Instance.PostRequest(strURL, (HttpRequest.RequestData data) =>
            {
                // The completion flag is set before any parsing. A failed request or a parse
                // exception still ends the wait loop below, and the result stays false.
                isCompleted = true;
                try
                {
                    if (data.IsError)
                    {
                        Debug.LogWarning("[AppProxy]PostUnitLearningInfo error: " + data.request.error);
                    }
                    else
                    {
                        var json = LitJson.JsonMapper.ToObject(data.response);
                        // errCode may come back as a JSON string or as a number. Both forms are
                        // converted to int, and "0" and 0 both count as success.
                        var errCode = json["errCode"].IsString ? int.Parse((string)json["errCode"]) : (int)json["errCode"];
                        isSuccess = errCode == 0;
                        if (!isSuccess) Debug.LogWarning($"[AppProxy]PostUnitLearningInfo errCode={errCode}");
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"[AppProxy]PostUnitLearningInfo exception: {e}");
                }
            }, data);
            if (reqData != null)
            {
                // PostRequest may return null, so the null check comes before turning off the
                // request's own logging.
                reqData.outputLog = false;
            }
            // Polling resumes once per frame at end of frame and exits only after the callback
            // above has set isCompleted.
            while (!isCompleted)
            {
                await new WaitForEndOfFrame().AsTask();
            }

            return isSuccess;
        }

        /// <summary>
        /// 上传触发过的规则 ID 列表(用户+单位维度),rule_fired_{userId}_{unitId}
        /// </summary>
        /// <param name="firedIdsJson">已触发的规则 id[] 的 JSON 字符串</param>
        public async FSTask<bool> PostRuleFiredRecord(long userId, int unitId, string firedIdsJson)
        {
            // Uses the same key format as RetrievalRuleFiredRecord, so userId 7 and unitId 4 write
            // "rule_fired_7_4", the key that method reads.
            var key = string.Format("rule_fired_{0}_{1}", userId, unitId);
            var url = strHost + "/learning-business-gateway/common/gwpub/asyncCommitKeyVal";
            var body = new LitJson.JsonData();
            body["key"] = key;
            body["parentKey"] = "";
            // The caller's JSON text is stored as val unchanged, with no compression or wrapping,
            // unlike a versioned PostUnitLearningInfo.
            body["val"] = firedIdsJson;

            HotLog.Info("[RuleProxy] 上报触发记录 key=" + key + " val=" + firedIdsJson);

            bool isCompleted = false;
            bool isSuccess = false;
            var reqData = HttpRequest.Instance.PostRequest(url, (HttpRequest.RequestData data) =>
            {
                // As in PostUnitLearningInfo, the flag is set first so the wait below ends
                // whatever the outcome.
                isCompleted = true;
                try
                {
                    if (data.IsError)
                    {
                        HotLog.Warn("[RuleProxy] PostRuleFiredRecord error: " + data.request.error);
                    }
                    else
                    {
                        var json = LitJson.JsonMapper.ToObject(data.response);
                        // Accepts errCode either as a string or as a number.
                        var errCode = json["errCode"].IsString ? int.Parse((string)json["errCode"]) : (int)json["errCode"];
                        isSuccess = errCode == 0;
                        if (!isSuccess) HotLog.Warn($"[RuleProxy] PostRuleFiredRecord errCode={errCode}");
                    }
                }
                catch (Exception e)
                {
                    HotLog.Error($"[RuleProxy] PostRuleFiredRecord exception: {e}");
                }
            }, body);
            if (reqData != null) reqData.outputLog = false;

            while (!isCompleted)
            {
                await new WaitForEndOfFrame().AsTask();
            }
            return isSuccess;
        }

        /// <summary>
        /// 规则节点变量运行时快照(单位维度) rule_node_vars_{userId}_{unitId}
        /// </summary>
        public async FSTask<bool> PostRuleNodeVars(long userId, int unitId, string nodeVarsJson)
        {
            // Paired with RetrievalRuleNodeVars through the shared
            // "rule_node_vars_{userId}_{unitId}" key.
            var key = string.Format("rule_node_vars_{0}_{1}", userId, unitId);
            var url = strHost + "/learning-business-gateway/common/gwpub/asyncCommitKeyVal";
            var body = new LitJson.JsonData();
            body["key"] = key;
            body["parentKey"] = "";
            // The snapshot JSON is stored verbatim and also logged in full just above the request.
            body["val"] = nodeVarsJson;

            HotLog.Info("[RuleProxy] 上报节点变量快照 key=" + key + " val=" + nodeVarsJson);

            bool isCompleted = false;
            bool isSuccess = false;
            var reqData = HttpRequest.Instance.PostRequest(url, (HttpRequest.RequestData data) =>
            {
                // Completion is flagged before parsing, so the await loop ends even if parsing
                // fails.
                isCompleted = true;
                try
                {
                    if (data.IsError)
                    {
                        HotLog.Warn("[RuleProxy] PostRuleNodeVars error: " + data.request.error);
                    }
                    else
                    {
                        var json = LitJson.JsonMapper.ToObject(data.response);
                        var errCode = json["errCode"].IsString ? int.Parse((string)json["errCode"]) : (int)json["errCode"];
                        isSuccess = errCode == 0;
                        if (!isSuccess) HotLog.Warn($"[RuleProxy] PostRuleNodeVars errCode={errCode}");
                    }
                }
                catch (Exception e)
                {
                    HotLog.Error($"[RuleProxy] PostRuleNodeVars exception: {e}");
                }
            }, body);
            if (reqData != null) reqData.outputLog = false;

            while (!isCompleted)
            {
                await new WaitForEndOfFrame().AsTask();
            }
            return isSuccess;
        }

        /// <summary>
        /// 上传整课连麦模式状态(用户+单位维度) rule_link_unit_{userId}_{unitId}
        /// </summary>
        public async FSTask<bool> PostRuleLinkUnitStatus(long userId, int unitId, string status)
        {
            // Paired with RetrievalRuleLinkUnitStatus through the shared
            // "rule_link_unit_{userId}_{unitId}" key.
            var key = string.Format("rule_link_unit_{0}_{1}", userId, unitId);
            var url = strHost + "/learning-business-gateway/common/gwpub/asyncCommitKeyVal";
            // The plain status string is wrapped in a JSON object before upload, so status "on" is
            // stored as the text {"status":"on"}, not as the bare string.
            var statusWrapper = new LitJson.JsonData();
            // SetJsonType makes the wrapper an object before its field is assigned.
            statusWrapper.SetJsonType(JsonType.Object);
            statusWrapper["status"] = status;
            var statusJson = statusWrapper.ToJson();
            var body = new LitJson.JsonData();
            body["key"] = key;
            body["parentKey"] = "";
            body["val"] = statusJson;

            HotLog.Info("[RuleProxy] 上报整课连麦状态 key=" + key + " val=" + statusJson);

            bool isCompleted = false;
            bool isSuccess = false;
            var reqData = HttpRequest.Instance.PostRequest(url, (HttpRequest.RequestData data) =>
            {
                // Set before any parsing, so a failure still releases the wait loop with false.
                isCompleted = true;
                try
                {
                    if (data.IsError)
                    {
                        HotLog.Warn("[RuleProxy] PostRuleLinkUnitStatus error: " + data.request.error);
                    }
                    else
                    {
                        var json = LitJson.JsonMapper.ToObject(data.response);
                        var errCode = json["errCode"].IsString ? int.Parse((string)json["errCode"]) : (int)json["errCode"];
                        isSuccess = errCode == 0;
                        if (!isSuccess) HotLog.Warn($"[RuleProxy] PostRuleLinkUnitStatus errCode={errCode}");
                    }
                }
                catch (Exception e)
                {
                    HotLog.Error($"[RuleProxy] PostRuleLinkUnitStatus exception: {e}");
                }
            }, body);
            if (reqData != null) reqData.outputLog = false;

            // The caller gets its bool only after the callback has run.
            while (!isCompleted)
            {
                await new WaitForEndOfFrame().AsTask();
            }
            return isSuccess;
        }

        /// <summary>
        /// 拉取触发过的规则 ID 列表(用户+单位维度),rule_fired_{userId}_{unitId}
        /// </summary>
        public async FSTask RetrievalRuleFiredRecord(long userId, int unitId)
        {
            var key = string.Format("rule_fired_{0}_{1}", userId, unitId);
            // Reads back what PostRuleFiredRecord stored. The key is concatenated into the query
            // string as is, and parentKey is left empty to match the upload.
            var strURL = strHost + "/learning-business-gateway/common/v1/getByKey?key=" + key + "&parentKey=";
            var strResponse = await HttpRequest.Instance.SendRequest(strURL);
            // The method itself returns no data. The outcome is passed to CommonResultHandler with
            // an empty URL and false.
            CommonResultHandler(strResponse, "", false);
        }

        /// <summary>
        /// 拉取节点变量运行时快照(单位维度) rule_node_vars_{userId}_{unitId}
        /// </summary>
        public async FSTask RetrievalRuleNodeVars(long userId, int unitId)
        {
            // Fetches the snapshot that PostRuleNodeVars stored under the same key format.
            var key = string.Format("rule_node_vars_{0}_{1}", userId, unitId);
            var strURL = strHost + "/learning-business-gateway/common/v1/getByKey?key=" + key + "&parentKey=";
            var strResponse = await HttpRequest.Instance.SendRequest(strURL);
            // Passes the response on the same way as the other retrieval methods, with an empty
            // URL and false.
            CommonResultHandler(strResponse, "", false);
        }

        /// <summary>
        /// 拉取整课连麦状态(用户+单位维度) rule_link_unit_{userId}_{unitId}
        /// </summary>
        public async FSTask RetrievalRuleLinkUnitStatus(long userId, int unitId)
        {
            // Fetches the wrapped {"status":...} text that PostRuleLinkUnitStatus stored.
            var key = string.Format("rule_link_unit_{0}_{1}", userId, unitId);
            var strURL = strHost + "/learning-business-gateway/common/v1/getByKey?key=" + key + "&parentKey=";
            var strResponse = await HttpRequest.Instance.SendRequest(strURL);
            CommonResultHandler(strResponse, "", false);
        }

        public async FSTask PostGetRtcToken(long _user, string _channel, string _appName)
        {

            // Uses IMHost, not strHost, so this goes to the IM service rather than the key-value
            // gateway.
            var strURL = IMHost + "/im-business/v1/rtc/token";
            var data = new LitJson.JsonData();
            data["appName"] = _appName;
            data["userId"] = _user;
            data["channel"] = _channel;
            // Sent as a JSON POST with appName, userId and channel in the body. The response goes
            // to CommonResultHandler along with the URL.
            var strResponse = await HttpRequest.Instance.SendRequest(strURL, data, "POST", false, "application/json", false);
            CommonResultHandler(strResponse, strURL);
        }

        public async FSTask IMGetTeachingAssistantInfo(long userId, long teacherId, int subjectId, int templateId, int levelSequence, int unitSequnce, int unitId, int[] chapterIds)
        {
            var strURL = IMHost + "/im-business/v1/external/list";
            var body = new LitJson.JsonData();
            // The service receives teacherId as accountId. The body field names differ from the
            // parameter names: levelSequence is sent as levelId and unitSequnce as sequenceId.
            body["accountId"] = teacherId;
            body["userId"] = userId;
            body["subjectId"] = subjectId;
            body["templateId"] = templateId;
            body["levelId"] = levelSequence;
            body["sequenceId"] = unitSequnce;
            body["unitId"] = unitId;
            var chapteridsData = new LitJson.JsonData();
            // Setting the array type first means an empty chapterIds still serializes as an empty
            // array. chapterIds itself must not be null, since the foreach would throw.
            chapteridsData.SetJsonType(JsonType.Array);
            foreach (int chapterId in chapterIds)
            {
                chapteridsData.Add(chapterId);
            }
            body["chapterIdList"] = chapteridsData;

            // This call passes true as the fourth argument, where PostGetRtcToken passes false.
            // Otherwise both requests are JSON POSTs whose responses go to CommonResultHandler.
            var strResponse = await HttpRequest.Instance.SendRequest(strURL, body, "POST", true, "application/json", false);
            CommonResultHandler(strResponse, strURL);
        }
    }
}

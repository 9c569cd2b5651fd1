/*
 * Sends classroom trigger requests to the IM, CRM and live-room hosts and uploads tracking events.
 * Each trigger method builds a URL from a host field plus query values or a JSON body, awaits
 * HttpRequest.Instance.SendRequest, and hands the result and URL to CommonResultHandler.
 * SendTrackData instead registers a callback with PostRequest and polls once per frame until that
 * callback marks completion, then reports whether the reply body carried code 200. QuitTrackU3D
 * sets _isQuitting and waits a bounded time for _isQuitted to turn true.
 */
using VeryFS.Utilities.Async;
using LitJson;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using VeryFS.Utilities;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// 调用im接口进行行为触发
        /// </summary>
        public async FSTask TriggerNotify(JsonData body)
        {
            // A null body returns before any request is made, so CommonResultHandler is never
            // called for it.
            if (body == null)
            {
                 return;
            }
               
            var url = IMHost + "/im-business/v1/external/triggerNotify";
            var result = await HttpRequest.Instance.SendRequest(url, body, "POST");
            CommonResultHandler(result, url);
        }
        /// <summary>
        /// 切换课件切片 
        /// </summary>
        public async FSTask ChangeCourseware(int classId, int unitId)
        {
            var url = $"{IMHost}/im-business/v1/external/screen/lock?classId={classId}&unitId={unitId}";
            // No body is sent; the class and unit ids travel only in the query string.
            var result = await HttpRequest.Instance.SendRequest(url, null);
            CommonResultHandler(result, url);
        }
        /// <summary>
        /// 查询己方是否成功投屏
        /// </summary>
        public async FSTask QueryDistributeInfo(long userId, int classId, int unitId, int chapterId, int nodeId)
        {
            var url = $"{IMHost}/im-business/v1/external/distribute/info?userId={userId}&classId={classId}&unitId={unitId}&chapterId={chapterId}&nodeId={nodeId}";
            // This call spells out every request option, ending with MsgBoxType.None; NodeDispatch
            // passes the same list except false in the sixth position and no message-box argument.
            var result = await HttpRequest.Instance.SendRequest(url, null, "GET", true, "application/json", true, 10, MsgBoxType.None);
            CommonResultHandler(result, url);
        }
        /// <summary>
        /// 下发当前节点信息
        /// </summary>
        public async FSTask NodeDispatch(int classId, int unitId, int chapterId, long teacherId)
        {
            var url = $"{IMHost}/im-business/v1/external/node/dispatch?classId={classId}&unitId={unitId}&chapterId={chapterId}&teacherId={teacherId}";
            var result = await HttpRequest.Instance.SendRequest(url, null, "GET", true, "application/json", false, 10);
            CommonResultHandler(result, url);
        }

        // 触发闭式莫顿完成, 收集回答(包括回答和成功基数)
        public async FSTask TriggerCompleted(long userId, int classId, int unitId, int questionId)
        {
            var url = $"{CrmHost}/crm-teaching-preparation/v1/prompt/api/project/{questionId}/closedMortonPrompt?userId={userId}&classId={classId}&unitId={unitId}";
            var result = await HttpRequest.Instance.SendRequest(url, null);
            CommonResultHandler(result, url);
        }
        

        /// <summary>
        /// 触发策划预设的行为, 实时触发
        /// </summary>
        public async FSTask StrategyTrigger(long userId, int teacherId, int classId, int unitId, string action, Dictionary<string, string> extraParams, int nodeId = -1, string strategyUuid = null)
        {
            var url = $"{IMHost}/im-business/v1/gwpub/strategy/trigger";
            var body = new JsonData();
            body["userId"] = userId;               // 用户ID
            body["teacherId"] = teacherId;         // 教师ID
            body["classId"] = classId;             // 班级ID
            body["unitId"] = unitId;               // 单元ID
            body["action"] = action;               // 触发动作
            // nodeId is added only when positive, so the default -1 and also 0 leave the key out
            // entirely.
            if (nodeId > 0)                        
                body["nodeId"] = nodeId;           // 节点id
            // A null or empty strategyUuid likewise omits its key.
            if (!string.IsNullOrEmpty(strategyUuid))
                body["strategyUuid"] = strategyUuid;//任务标识uuid
            // 额外参数
            if (extraParams != null && extraParams.Count > 0)
            {
                // Reached only for a non-empty dictionary; each pair becomes a string property of
                // a nested params object, e.g. the pair a to 1 gives params.a = 1 as a string.
                var paramsData = new JsonData();
                foreach (var kvp in extraParams)
                {
                    paramsData[kvp.Key] = kvp.Value;
                }
                body["params"] = paramsData;
            }
            var result = await HttpRequest.Instance.SendRequest(url, body, "POST");
            CommonResultHandler(result, url);
        }
        /// <summary>
        /// 触发策划预设的行为
        /// </summary>
        public async FSTask StrategyReportTrigger(string uuid, long userId, int nodeId, int unitId, string liveId, int questionStage)
        {
            // Posts to LiveRoomHost rather than IMHost, and every field is always written into the
            // body.
            var url = LiveRoomHost + "/live-service/v1/gwpub/strategy/reportTrigger";
            var body = new JsonData();
            body["uuid"] = uuid;
            body["userId"] = userId;
            body["nodeId"] = nodeId;
            body["unitId"] = unitId;
            body["liveId"] = liveId;
            body["questionStage"] = questionStage;
            var result = await HttpRequest.Instance.SendRequest(url, body, "POST");
            CommonResultHandler(result, url);
        }
        
        /// <summary>
        /// 触发powerlink插入标记, 收到push之后解析内容刷新数据
        /// </summary>
        /// <param name="userId">发起人提供, teacherId和userId应相同</param>
        public async FSTask TriggerLinkTag(int classId, long userId)
        {
            var url = $"{IMHost}/onlineclass-teacher-side/v1/gwpub/linkTag?classId={classId}&userId={userId}";
            // Only the URL is passed, so all request options come from SendRequest's defaults.
            var result = await HttpRequest.Instance.SendRequest(url);
            CommonResultHandler(result, url);
        }

        public async FSTask SelfIntroductionVideo(int classId)
        {
            var url = $"{IMHost}/onlineclass-teacher-side/v1/gwpub/teacher/selfIntroductionVideo?classId={classId}";
            var result = await HttpRequest.Instance.SendRequest(url);
            CommonResultHandler(result, url);
        }

        #region U3D数据上传

        public async FSTask<bool> SendTrackData(JsonData _json)
        {
            // The JSON text is kept in s so the callback can include it in the error log.
            var s = _json.ToJson();
            if (enableU3DEventDebug)
            {
                Debug.Log("[WebAPI]TrackData = " + s);
            }
            // These locals are captured by the callback; the method reads result only after the
            // polling loop sees isCompleted become true.
            var isCompleted = false;
            var result = false;
            // Whitespace-only JSON text sends a null payload instead of empty bytes.
            var postData = string.IsNullOrWhiteSpace(s) ? null : System.Text.Encoding.UTF8.GetBytes(s);
            var request = HttpRequest.Instance.PostRequest(_uploadUrl, data =>
            {
                isCompleted = true;
                var msg = string.Empty;
                // code starts at -1 so a network error, an empty response or a body without a code
                // key all count as failure at the check below.
                long code = -1;
                //如果请求报错
                if (data.IsError)
                {
                    //直接取网络请求返回的错误
                    msg = data.request.error;
                }
                else
                {
                    var responseMsg = data.response;
                    //API如果没有报错
                    if (!string.IsNullOrEmpty(responseMsg))
                    {
                        try
                        {
                            // Parsing or cast failures land in the catch, which resets code to -1
                            // and logs the exception text as the message.
                            var json = JsonMapper.ToObject(responseMsg);
                            if (json.ContainsKey("code"))
                            {
                                code = (int) json["code"];
                                msg = json.ContainsKey("msg") ? (string) json["msg"] : string.Empty;
                            }
                        }
                        catch (Exception e)
                        {
                            code = -1L;
                            msg = e.ToString();
                        }
                    }
                    else
                    {
                        msg = "response data is empty";
                    }
                }
                // Only code 200 in the response body sets result true; a reply whose body carries
                // code 500 still returns false.
                if (code != 200)
                {
                    //向上发送错误提示
                    Debug.LogFormat("WebAPI.TrackU3D-Error: {0} to {1} has error code {2} with info {3}", s, _uploadUrl, code, msg);
                }
                else
                {
                    result = true;
                }
            }, postData, "POST", "application/json", false, 5);
            // The loop ends only once the callback has run, checking again after each frame ends.
            while (isCompleted == false)
            {
                await new WaitForEndOfFrame().AsTask();
            }
            return result;
        }

        public async FSTask QuitTrackU3D()
        {
            // In the editor the method returns at once and never sets _isQuitting.
            if (!UnityEngine.Application.isEditor)
            {
                var qt = Time.time;
                _isQuitting = true;
                // Waits frame by frame until _isQuitted is true or ten seconds of Time.time have
                // passed since qt, whichever comes first.
                while (!_isQuitted && Time.time - qt < 10)
                {
                    await new WaitForEndOfFrame().AsTask();
                }
                if (enableU3DEventDebug)
                {
                    Debug.Log("[WebAPI]Quit TrackU3D");
                }
            }
        }
        #endregion
    }
}

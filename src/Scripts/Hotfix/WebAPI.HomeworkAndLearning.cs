/*
 * Builds HTTP requests against strHost for homework, chapter, learning-progress, exam-history,
 * avatar, user-info, upload-token and gesture-recognition endpoints, and awaits
 * HttpRequest.Instance.SendRequest for each. Every method except PersonRecognized passes the
 * response string to CommonResultHandler instead of returning it, so results reach callers through
 * that handler. PersonRecognized hands the raw response straight back to its caller. All methods
 * except GetRobotWork and PersonRecognized time the round trip with Time.time and report the
 * elapsed milliseconds through RecordDelay. The host prefix and the delay callback are shared
 * state from the rest of the partial class.
 */
using System;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        public async FSTask GetHomeworksNew(long userId,int unitId)
        {
            // The filter object is serialized with LitJson and used as the filter query value.
            // With userId 5 and unitId 3 it carries user_id 5, unitId 3, status PUBLISHED and type
            // 0.
            JsonData jsonData = new JsonData();
            jsonData["user_id"] = userId;
            jsonData["unitId"] = unitId;
            jsonData["status"] = "PUBLISHED";
            jsonData["type"] = 0;//任务类型 0: 单元 1关卡 2 小游戏
            string queryJson = jsonData.ToJson();
            // userId is sent twice, inside the filter and as its own parameter. pageSize is fixed
            // at 0. t is the current Unix time in milliseconds, so calls made in different
            // milliseconds get different URLs.
            string url = strHost + string.Format("/einstein-logic/v1/homeworksByFilter?filter={0}&pageSize=0&userId={1}&t={2}", 
                queryJson, userId,TimeSource.UnixTimeMilliseconds());
            // Time.time is Unity's scaled game clock in seconds, so the measured delay follows the
            // game clock and its time scale, not wall time.
            var time = Time.time;
            string json= await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", false, "application/json", false,-1,MsgBoxType.Blocked,true);
            CommonResultHandler(json);
            // Example: a start of 12.5 and an end of 12.8 gives 0.3 × 1000 = 300. The cast
            // truncates, so float error can yield 299. The ?. skips the report when nothing is
            // subscribed.
            RecordDelay?.Invoke((long)((Time.time-time)*1000));
        }
        
      
        public async FSTask GetRobotWork(long userId,string workId)
        {
            // EscapeURL keeps characters in workId such as & or spaces from splitting the query.
            // userId is numeric and needs no escaping.
            string url = strHost + string.Format("/einstein-logic/uauth/v1/robot-dog/work?userId={0}&workId={1}", userId, UnityWebRequest.EscapeURL(workId));
            string json = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", false, "application/json", true,-1,MsgBoxType.Blocked,true);
            // No delay is recorded here, unlike most neighbouring calls.
            CommonResultHandler(json);
        }
        /// <summary>
        /// 人像识别
        /// </summary>
        /// <param name="base64Img">图片base64 字符串</param>
        /// <param name="timeout">接口超时时间，单位ms</param>
        /// <returns></returns>
        public async FSTask<string> PersonRecognized(string base64Img,int timeout)
        {
            // Uses a separate hand-detect path on the same host, not the einstein-logic paths.
            string url = strHost + "/hand-detect/recognize_gesture";
            JsonData data = new JsonData();
            data["image_base64"] = base64Img;
            // The caller's timeout is passed through here. The other calls that pass a timeout use
            // -1.
            string json =
                await HttpRequest.Instance.SendRequest(url, data, "POST", true, "application/json", false, timeout,
                    MsgBoxType.Blocked, true);
            // The response is returned unparsed and does not go through CommonResultHandler, so
            // the caller must interpret it.
            return json;
        }
        /// <summary>
        /// 获取本单元的下所有章节
        /// </summary>
        /// <param name="unitId"></param>
        /// <param name="userId"></param>
        /// <param name="subjectId"></param>
        /// <param name="courseCategoryId"></param>
        /// <returns></returns>
        public async FSTask GetHomeList(long userId, int unitId,int subjectId,int courseCategoryId)
        {
            // The placeholders are filled in the order unitId, userId, subjectId,
            // courseCategoryId. This differs from the parameter order, so check each index when
            // editing.
            string url = strHost + string.Format("/einstein-logic/v2/chapters?unitId={0}&userId={1}&subjectId={2}&courseCategoryId={3}",unitId,userId,subjectId,courseCategoryId);
            var time = Time.time;
            string json = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", false,-1,MsgBoxType.Blocked,true);
            CommonResultHandler(json);
            RecordDelay?.Invoke((long)((Time.time-time)*1000));
        }
        

        /// <summary>
        /// 获取学习进度
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="courseId"></param>
        /// <returns></returns>
        public async FSTask GetLearningProgress(long userId,int courseId,int unitId,int courseCategoryId)
        {
            JsonData jsonData = new JsonData();
            jsonData["user_id"] = userId;
            jsonData["course_id"] = courseId;
            jsonData["unitId"] = unitId;
            jsonData["courseCategoryId"] = courseCategoryId;
            string queryJson = jsonData.ToJson();
            // The query becomes filter={json}&t={ms}. For example, user 5 and course 2 give
            // filter={"user_id":5,"course_id":2,...}&t= followed by the current milliseconds.
            queryJson = string.Format("filter={0}&t={1}", queryJson,TimeSource.UnixTimeMilliseconds());
            string url = strHost + "/einstein-logic/v1/user/learningProgressByFilter?" + queryJson;
            var time = Time.time;
            string json = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", true,-1,MsgBoxType.Blocked,true);
            CommonResultHandler(json);
            RecordDelay?.Invoke((long)((Time.time-time)*1000));
        }
        /// <summary>
        ///     获取作业
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="subjectId">课本Id</param>
        /// <param name="unitId">单元id</param>
        /// <param name="projectId">关卡id</param>
        /// <param name="type">
        /// </param>
        /// <returns></returns>
        public async FSTask GetHomework(long userId, int subjectId, int unitId, int projectId, int type = 1)
        {
            // The format arguments run userId, projectId, unitId, subjectId, type, which does not
            // match the method's parameter order. type defaults to 1 when omitted.
            string url = strHost + string.Format("/einstein-logic/v1/lastCommitHomework?userId={0}&projectId={1}&unitId={2}&subjectId={3}&type={4}", userId, projectId, unitId, subjectId, type);
            var time = Time.time;
            // Only the first five arguments are given. Timeout, message-box type and the last flag
            // fall back to SendRequest's defaults, unlike the explicit -1 and MsgBoxType.Blocked
            // above.
            string json = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json");
            CommonResultHandler(json);
            RecordDelay?.Invoke((long)((Time.time-time)*1000));
        }

        /// <summary>
        /// 提交学习记录
        /// </summary>
        /// <param name="postData"></param>
        public async FSTask PostProgressRecord(JsonData postData)
        {
            string url = strHost + "/einstein-logic/v1/user/learningProgress";
            var time = Time.time;
            // postData is sent as the body as the caller built it. Nothing is added here.
            string json = await HttpRequest.Instance.SendRequest(url, postData, "POST", true);
            CommonResultHandler(json);
            RecordDelay?.Invoke((long)((Time.time-time)*1000));
        }

        /// <summary>
        /// 获取是否做过错题库练习
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="externalId"></param>
        public async FSTask GetIsOjExamHistory(long userId, int externalId)
        {
            // Built by concatenation rather than string.Format. filterEnum is always 1.
            string url = strHost + "/einstein-logic/v1/userOjExamHistory?externalId=" + externalId + "&userId=" + userId + "&filterEnum=1";
            var time = Time.time;
            // Only the URL and a null body are passed, so the HTTP method and every other option
            // come from SendRequest's defaults.
            string json = await HttpRequest.Instance.SendRequest(url, (JsonData)null);
            CommonResultHandler(json);
            RecordDelay?.Invoke((long)((Time.time-time)*1000));
        }

        /// <summary>
        /// 提交错题本题目数据
        /// </summary>
        /// <param name="bodyData"></param>
        public async FSTask PostUserExamAnswer(JsonData bodyData)
        {
            string url = strHost + "/einstein-logic/v2/userExamAnswer";
            var time = Time.time;
            // POSTs the caller's body, with every option after the method left at its default.
            string json = await HttpRequest.Instance.SendRequest(url, bodyData, "POST");
            CommonResultHandler(json);
            RecordDelay?.Invoke((long)((Time.time-time)*1000));
        }

        /// <summary>
        /// 头像列表
        /// </summary>
        /// <param name="userId"></param>
        public async FSTask GetAvatarList(long userId)
        {
            string url = strHost + string.Format("/einstein-logic/v1/user/childAvatar?userId={0}", userId);
            var time = Time.time;
            // A GET with no body. Only the fourth flag is set explicitly.
            string json = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", true);
            CommonResultHandler(json);
            RecordDelay?.Invoke((long)((Time.time-time)*1000));
        }

        /// <summary>
        /// 更新用户信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="bodyData"></param>
        public async FSTask UpdateUserInfo(long userId, JsonData bodyData)
        {
            // userId goes in the path rather than the query, and bodyData is sent unchanged with
            // PUT.
            string url = strHost + string.Format("/einstein-logic/v1/users/{0}", userId);
            var time = Time.time;
            string json = await HttpRequest.Instance.SendRequest(url, bodyData, "PUT");
            CommonResultHandler(json);
            RecordDelay?.Invoke((long)((Time.time-time)*1000));
        }

        /// <summary>
        /// 获取OSS上传Token
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="bucketName">桶的名称（存储空间名称）</param>
        public async FSTask GetOssUptoken(long userId, string bucketName)
        {
            // bucketName is placed into the query exactly as given.
            string url = strHost + string.Format("/einstein-logic/v1/oss/uptoken?userId={0}&bucket={1}", userId, bucketName);
            var time = Time.time;
            string json = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true);
            CommonResultHandler(json);
            RecordDelay?.Invoke((long)((Time.time-time)*1000));
        }
    }
}

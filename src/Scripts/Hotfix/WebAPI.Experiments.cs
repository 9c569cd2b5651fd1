/*
 * Adds request methods to WebAPI for course units, mistake subjects, coursework and file uploads,
 * experiment grouping, shop materials and the coin balance. Each method builds a URL, and
 * sometimes a JSON body, on strHost or ServerTcpUrl, awaits HttpRequest.Instance.SendRequest, then
 * passes the reply text to CommonResultHandler or CommonResultHandlerEx. Methods that use the
 * reply read the shared errorCode and requestedData fields right after that handler call, so those
 * fields describe only the latest reply. Most methods also report elapsed milliseconds through
 * RecordDelay when a listener is attached.
 */
using System;
using System.Collections.Generic;
using Hotfix;
using LitJson;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using IDEGUI.Data;
using Application = UnityEngine.Application;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 联网访问
    /// </summary>
    public partial class WebAPI
    {
        #region InnerClass

        /// <summary>
        /// 单元作业api.
        /// </summary>
        public async FSTask RequestTileList(int userId, int courseId, int subjectId, int courseCategoryId)
        {
            // The t parameter appends the current Unix time in milliseconds, so successive calls
            // produce different URLs.
            string url = $"{strHost}/einstein-logic/v2/units?userId={userId}&courseId={courseId}&subjectId={subjectId}&courseCategoryId={courseCategoryId}&t={TimeSource.UnixTimeMilliseconds()}";
        
            // Time.time is Unity's frame-based clock in seconds, so the measured delay runs to the
            // frame on which the await resumes.
            float time1 = UnityEngine.Time.time;
            string result = await HttpRequest.Instance.SendRequest(url);
            string data = result;
            result = null;
            CommonResultHandler(data, url,false);
            // Seconds are scaled to milliseconds and truncated by the int cast; a start of 10.0
            // and an end of 10.2505 report 250.
            RecordDelay?.Invoke((int) ((UnityEngine.Time.time - time1) * 1000));
        }
        /// <summary>
        /// 获取latestMistakeSubject api.
        /// </summary>
        public async FSTask SubjectCCIDMap(long userId, SubjectItemDefine[] subjects)
        {
            // 构建 URL
            string url = $"{strHost}/enhanced-learning/v1/morton/latestMistakeSubject?userId={userId}";
            // Each subject adds one key of the form subjectCCIDMap[id]= followed by its ccids
            // joined with commas.
            foreach (SubjectItemDefine subject in subjects)
            {
                url += $"&subjectCCIDMap[{subject.id}]=";
                string ccidStr = string.Empty;
                foreach (int ccid in subject.ccids) 
                {
                    // Only ccids after the first are preceded by a comma. For example, id 3 with
                    // ccids 7 and 9 yields &subjectCCIDMap[3]=7,9, and a subject with no ccids
                    // still sends &subjectCCIDMap[3]= with an empty value.
                    if (ccidStr != string.Empty)
                    {
                        ccidStr += ",";
                    }
                    ccidStr += ccid.ToString();
                }
                url += ccidStr;
            }
            float time1 = UnityEngine.Time.time;
            string result = await HttpRequest.Instance.SendRequest(url);
            string data = result;
            result = null;
            CommonResultHandler(data, url,false);
            RecordDelay?.Invoke((int) ((UnityEngine.Time.time - time1) * 1000));
        }

        /// <summary>
        /// 上传作品.
        /// </summary>
        public async FSTask RequestUploadWork(JsonData bodyData)
        {
            string url = strHost + "/einstein-logic/v4/courseworks";

            float time1 = UnityEngine.Time.time;
            // The caller supplies the whole POST body, and the method only forwards it as JSON.
            string result = await HttpRequest.Instance.SendRequest(url, bodyData, "POST", false, "application/json");
            string data = result;
            result = null;
            CommonResultHandler(data, url, false);
            RecordDelay?.Invoke((int)((UnityEngine.Time.time - time1) * 1000));
        }

        /// <summary>
        /// 批量文件是否存在
        /// </summary>
        public async FSTask RequestBatchFileExist(string[] filenames)
        {
            string url = ServerTcpUrl + "/pangu3d-file-api/v1/exist/verify";
            JsonData data = new JsonData();
            // The filename key is typed as an array before any item is added, so an empty input
            // still sends filename as an empty array instead of leaving the key out.
            data["filename"] = new JsonData();
            data["filename"].SetJsonType(JsonType.Array);
            if (filenames.Length > 0)
            {
                for (int i = 0; i < filenames.Length; i++)
                {
                    data["filename"].Add(filenames[i]);
                }
            }
            float time1 = UnityEngine.Time.time;
            string result = await HttpRequest.Instance.SendRequest(url, data, "POST", false, "application/json", true);
            string data1 = result;
            result = null;
            // This reply goes through CommonResultHandlerEx, not CommonResultHandler, like the
            // getFileUrl request further down.
            CommonResultHandlerEx(data1, url, false);
            RecordDelay?.Invoke((int)((UnityEngine.Time.time - time1) * 1000));
        }

        /// <summary>
        /// 上传文件.
        /// </summary>
        public async FSTask RequestUploadFile(string fileName, byte[] data)
        {
            // 构建 URL
            string url = ServerTcpUrl + "/pangu3d-file-api/v1/upload?filename=" + fileName + ".sb3.tmp";
            float time1 = UnityEngine.Time.time;
            // The bytes are passed through JsonMapper.ToJson before sending, and the server
            // filename gets ".sb3.tmp" appended to the given name.
            string result = await HttpRequest.Instance.SendRequest(url, JsonMapper.ToJson(data), "PUT", false, "application/octet-stream", true);
            string data1 = result;
            result = null;
            CommonResultHandler(data1, url, false);
            RecordDelay?.Invoke((int)((UnityEngine.Time.time - time1) * 1000));
        }
        /// <summary>
        /// 获取文件地址.
        /// </summary>
        public async FSTask RequestUploadFile(string taskId)
        {
            // This overload keeps the name RequestUploadFile but takes only a task id and requests
            // the file's address with GET and no body.
            string url = ServerTcpUrl + "/pangu3d-file-api/v1/getFileUrl?taskId=" + taskId;
            float time1 = UnityEngine.Time.time;
            string result = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", false, "application/json");
            string data = result;
            result = null;
            CommonResultHandlerEx(data, url, false);
            RecordDelay?.Invoke((int)((UnityEngine.Time.time - time1) * 1000));
        }

        /// <summary>
        /// 获得实验
        /// </summary>
        public async FSTask<bool> RequestExperiments(int[] classIds, long userId, int[] experimentIds, int[] dynamicIds, Action<int[], int[]> callback)
        {
            // 构建 URL
            string url = strHost + "/sampling-service/v1/grayscale/batch/group";

            JsonData attributes = new JsonData();
            // A classId attribute is added only when class ids are given, each written as a
            // string.
            if (classIds != null && classIds.Length > 0)
            {
                attributes["classId"] = new JsonData();
                attributes["classId"].SetJsonType(JsonType.Array);
                for (int i = 0; i < classIds.Length; i++)
                {
                    attributes["classId"].Add(classIds[i].ToString());
                }
            }
            // The userId attribute is always sent as a one-element array of the id as a string.
            attributes["userId"] = new JsonData();
            attributes["userId"].SetJsonType(JsonType.Array);
            attributes["userId"].Add(userId.ToString());

            JsonData jsonData = new JsonData();
            jsonData["experimentIds"] = new JsonData();
            jsonData["experimentIds"].SetJsonType(JsonType.Array);
            foreach (var experimentId in experimentIds)
            {
                jsonData["experimentIds"].Add(experimentId);
            }
            jsonData["attributes"] = attributes;

            // dynamicExperimentIds is left out of the body entirely when the array is null or
            // empty.
            if (dynamicIds != null && dynamicIds.Length > 0)
            {
                jsonData["dynamicExperimentIds"] = new JsonData();
                jsonData["dynamicExperimentIds"].SetJsonType(JsonType.Array);
                foreach (var dynamicId in dynamicIds)
                {
                    jsonData["dynamicExperimentIds"].Add(dynamicId);
                }
            }
            string result = await HttpRequest.Instance.SendRequest(url, jsonData, "POST", false, "application/json", true);
            string data = result;
            result = null;
            CommonResultHandler(data, url, false);

            // The outcome is read from the WebAPI.Instance singleton's errorCode and
            // requestedData, not from this instance's fields.
            if (WebAPI.Instance.errorCode == 0)
            {
                var data1 = WebAPI.Instance.requestedData["data"];
                if (data1 != null)
                {
                    // A missing errcode counts as -1, so the reply is accepted only when the
                    // server explicitly sends 0.
                    int errCode = data1.ContainsKey("errcode") ? data1.ReadInt("errcode", 0) : -1;
                    if (errCode == 0)
                    {
                        List<int> experimentIdList = new List<int>();
                        List<int> groupIdList = new List<int>();

                        JsonData experimentRespArr = data1["experimentResp"];
                        if (experimentRespArr != null && experimentRespArr.Count > 0)
                        {
                            foreach (JsonData expResp in experimentRespArr)
                            {
                                // Entries are filtered one by one. An entry counts only if its own
                                // errcode is 0, experimentId is above 0 and a group object is
                                // present.
                                int expErrCode = expResp.ContainsKey("errcode") ? expResp.ReadInt("errcode", 0) : -1;
                                if (expErrCode == 0)
                                {
                                    int expId = expResp.ContainsKey("experimentId") ? expResp.ReadInt("experimentId", 0) : 0;
                                    if (expId > 0 && expResp.ContainsKey("group") && expResp["group"] != null)
                                    {
                                        // A group with no groupId records 0. The two lists grow
                                        // together, so index i of each describes the same
                                        // experiment.
                                        int groupId = expResp["group"].ReadInt("groupId", 0);
                                        experimentIdList.Add(expId);
                                        groupIdList.Add(groupId);
                                    }
                                }
                            }

                            // For example, the entries {errcode 0, experimentId 12, group {groupId
                            // 3}} and {errcode 5} produce callback([12],[3]) and a result of true.
                            if (experimentIdList.Count > 0)
                            {
                                callback(experimentIdList.ToArray(), groupIdList.ToArray());
                            }
                        }

                        // The method returns true only when at least one experiment was accepted,
                        // which is also the only case in which the callback runs.
                        return experimentIdList.Count > 0;
                    }
                }
            }
            // Any failure in the request, the reply, or the reply's own errcode returns false
            // without calling the callback.
            return false;
        }

        /// <summary>
        /// 获得在商店中的材料
        /// </summary>
        public async FSTask InitShelfInfo(long userId)
        {
            // 构建 URL
            string url = strHost + $"/mall-service/v1/userShelfInfo?userId={userId}&userCourse=Scratch&shelfType=Material";
            string result = await HttpRequest.Instance.SendRequest(url);
            string data = result;
            result = null;
            CommonResultHandler(data, url,false);
            // The materials manager is touched only when the reply succeeded, so a failed request
            // leaves the current material data as it was.
            if (errorCode == 0)
            {
                var data1 = requestedData["data"];
                // InitShelfInfo passes the data to ParseProduct, while UpdateShelfInfo sends the
                // same URL and passes the result to UpdateProducts.
                ScratchIDEProxy.DataManagerInstance().Materials.ParseProduct(data1);
            }
        }
        /// <summary>
        /// 获得在商店中的材料
        /// </summary>
        public async FSTask UpdateShelfInfo(long userId)
        {
            // 构建 URL
            string url = strHost + $"/mall-service/v1/userShelfInfo?userId={userId}&userCourse=Scratch&shelfType=Material";
            string result = await HttpRequest.Instance.SendRequest(url);
            string data = result;
            result = null;
            CommonResultHandler(data, url, false);
            if (errorCode == 0)
            {
                var data1 = requestedData["data"];
                // The only difference from InitShelfInfo is this call to UpdateProducts.
                ScratchIDEProxy.DataManagerInstance().Materials.UpdateProducts(data1);
            }
        }
        /// <summary>The pages' name for <see cref="InitTotalCoin"/>: refreshes the user's coin total.</summary>
        public FSTask GetTotalCoin(long userId)
        {
            // The call delegates directly and returns InitTotalCoin's task, so callers await the
            // same request.
            return InitTotalCoin(userId);
        }

        /// <summary>
        /// 获得金币总数
        /// </summary>
        public async FSTask InitTotalCoin(long userId)
        {
            // 构建 URL
            string url = strHost + $"/bill-service/v1/billAccount?userId={userId}&currency=Coin";
            string result = await HttpRequest.Instance.SendRequest(url);
            string data = result;
            result = null;
            CommonResultHandler(data, url, false);
            if (errorCode == 0)
            {
                var data1 = requestedData["data"];
                // A reply without num sets the global total to 0. A failed request leaves
                // GlobalTotalCoin unchanged.
                DataUser.GlobalTotalCoin = data1.ReadInt("num", 0);
            }
        }
        #endregion
    }
}

/*
 * Sends code to a hardware device, loads and pages live-class lists, refreshes the active live
 * classes with their upcoming counts, fills a course level's live classes per unit, and checks
 * code text against a sensitive-word service. Most requests go through the shared WebAPI
 * singleton: each awaits a call, then reads that singleton's errorCode and requestedData for the
 * result. RequestLiveList instead builds its own UnityWebRequest and reads the response headers
 * for paging. GetLiveClassInfo and RequestUnitLiveList clear proxy state, refill it from the
 * response, then send a Facade notification so listeners can refresh.
 */
#pragma warning disable 649
using UnityEngine;
using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using PureMVC.Interfaces;
using Scripts.Hotfix;
using LitJson;
using UnityEngine.Networking;
using System;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using Newtonsoft.Json;
using VeryFS.Utilities.Async;
using VeryFS.Utilities;
using Scripts.Application;
using System.Text;
using Hetu.IDE;


namespace Scripts.Hotfix
{
    using OnCheckCallback = System.Action<bool>;
    public partial class AppProxy : VeryProxy,IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Returns the server's codeId on success, otherwise a negative code: -1 when no device
        /// address is given, -2 when the upload returns no URL, -3 when the device request fails.
        /// The callback gets 1 once the upload is done and 2 once the server accepts the device
        /// download.
        /// </summary>
        public async FSTask<int> TryDownLoadFileToDevice(int unitId, int questionId, string macAddress, string pyCode, Action<int> callback)
        {
            // Checked before any network work, so a missing device costs no upload.
            if(string.IsNullOrEmpty(macAddress))
            {
                Debug.LogFormat($"hwdev--- try download file but no device online");
                return -1;
            }
            var webApi = WebAPI.Instance;
            var codeByte =  System.Text.Encoding.UTF8.GetBytes(pyCode);
            // The MD5 is taken over the same UTF-8 bytes that are uploaded, so the hash sent with
            // the URL matches the stored file's content.
            var hashSum = UtilityHelper.GetMD5(codeByte);
            var downloadUrl = await webApi.UploadToOss(UserId, codeByte,".py","/appUploads");
            if (string.IsNullOrWhiteSpace(downloadUrl))
                return -2;
            callback?.Invoke(1);
            await webApi.DownloadCodeToHardware(UserId, unitId, questionId, downloadUrl, hashSum, macAddress,HARDWARE_WIFI_FILENAME);
            if (webApi.errorCode == 0)
            {
                var data = webApi.requestedData["data"];
                // A success response without codeId falls back to -3, the same value the error
                // branch returns.
                var codeId = data.ReadInt("codeId", -3);
                callback?.Invoke(2);
                return codeId;
            }
            else
            {
                Debug.LogFormat("hwdev--- {0} download to device {1} has error {2}:{3}", UserId, macAddress, webApi.errorCode, webApi.errorMsg);
                return -3;
            }
           
        }

        /// <summary>
        /// Posts one page request and advances the caller's page info in place. For example,
        /// current 0 and pageSize 10 with 10 items returned leaves current at 10 and totalCount set
        /// from the X-total-count header. A non-success HTTP result returns an empty list and
        /// leaves the page info untouched.
        /// </summary>
        public async FSTask<List<LiveClassInfo>> RequestLiveList(eLiveType type, LiveClassPageInfo liveClassPageInfo)
        {
            var url = $"{WebAPI.Instance.LiveHost}/live-api/v1/auth/live/userLiveList";
            var resultInfos = new List<LiveClassInfo>();

            var body = new JsonData();
            HttpRequest httpRequest = HttpRequest.Instance;
            body["userId"] = UserId;
            body["btype"] = (int)type;
            body["mustCourse"] = 1;
            body["supportCommonXiaoban"] = 1;
            body["supportCommonDaban"] = 1;

            JsonData filterArray = new JsonData();
            filterArray.SetJsonType(JsonType.Array);
            // Every subject id from SubjectsDefine.Subjects is sent as the subject filter.
            foreach (var subject in SubjectsDefine.Subjects)
            {
                filterArray.Add(subject.id);
            }
            body["filterSubjectList"] = filterArray;
            try {
                body["current"] = liveClassPageInfo.current;
                body["pageSize"] = liveClassPageInfo.pageSize;
                Debug.Log("Request liveList data " + body.ToJson() );
                UnityWebRequest www = httpRequest.GetRequest(url, body, "POST", "application/json");
                await www.SendWebRequest().AsTask();
                if (www.result == UnityWebRequest.Result.Success)
                {
                    var text = www.downloadHandler.text;
                    var headerCount = www.GetResponseHeader("X-total-count");
                    var headerDate = www.GetResponseHeader("Date");
                    // Both header parses throw when the header is missing or malformed. The catch
                    // below logs the error and rethrows it, so the caller sees the exception
                    // instead of an empty list.
                    var serverTime =  DateTime.Parse(headerDate);
                    var totalCount = int.Parse(headerCount);
                    Debug.Log("Request liveList response " + headerCount +" "+ text);
                    var json = JsonMapper.ToObject(text);
                    int errcode = (int)json["errcode"];
                    if (errcode == 0)
                    {
                        var dataArray = json["data"];
                        if (dataArray != null && dataArray.IsArray && dataArray.Count > 0)
                        {
                            for(int i = 0; i < dataArray.Count; i++)
                            {
                                var info = dataArray[i];
                                LiveClassInfo liveClassInfo = new LiveClassInfo(info);
                                resultInfos.Add(liveClassInfo);
                            }
                        }
                    }
                    else
                    {
                        HotLog.Error("Request liveList error with code: " + errcode);
                    }
                    // This also runs when errcode is nonzero; current then grows by 0 while
                    // totalCount is still updated.
                    liveClassPageInfo.current += resultInfos.Count;
                    liveClassPageInfo.totalCount = totalCount;
                }
                www.Dispose();
                www = null;
                return resultInfos;
            } catch (Exception e)
            {
                HotLog.Error("Request liveList error: " + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Captured at the start of GetLiveClassInfo; if it differs once the request returns, the
        /// response is dropped without touching state or notifying.
        /// </summary>
        int _session;
        const string NOTI_UPDATED = "EVENT_LIVE_CLASSES_UPDATED";
        /// <summary>
        /// Loads ClassIds first through InitClassesData when they are empty. If they are still
        /// empty, it notifies listeners with the cached lists unchanged. On success, it replaces
        /// the active classes, the future counts and today's count. A server error becomes an
        /// exception that is logged and rethrown.
        /// </summary>
        public async FSTask GetLiveClassInfo()
        {
            var session = _session;
            var webApi = WebAPI.Instance;
            try
            {
                if (ClassIds == null || ClassIds.Length == 0)
                {
                    await InitClassesData();
                    if(ClassIds == null || ClassIds.Length == 0)
                    {
                        Debug.LogError("[AppProxy_Live]: ClassIds is null");
                        Facade.SendNotification(NOTI_UPDATED);
                        return;
                    }
                }
                // The child's nickname and avatar are sent along with the class ids.
                await webApi.GetLiveClassInfo(UserId, UserInfo.childNickname, UserInfo.childAvatar, ClassIds);
                if (session != _session)
                    return;
                if (webApi.errorCode == 0)
                {
                    // State is cleared only after a successful response, so a failed request keeps
                    // the previous lists.
                    _activeLiveClasses.Clear();
                    _futureLiveCounts.Clear();
                    _todayFutureCount = 0;
                    var data = webApi.requestedData["data"];
                    if (data != null)
                    {
                        // active lives
                        if (data.ContainsKey("lives"))
                        {
                            var liveList = data["lives"];
                            if (liveList != null && liveList.Count > 0)
                            {
                                for (int i = 0; i < liveList.Count; i++)
                                {
                                    var liveItem = liveList[i];
                                    var info = liveItem["info"];
                                    var liveClass = new LiveClassInfo(info);
                                    // Only the first entry of courses is attached to the live
                                    // class; any further entries are ignored.
                                    _activeLiveClasses.Add(liveClass);
                                    // Live course class info
                                    if (liveItem.ContainsKey("courses"))
                                    {
                                        var courses = liveItem["courses"];
                                        if (courses != null && courses.Count > 0)
                                        {
                                            var courseInfo = new LiveCourseInfo(courses[0]);
                                            liveClass.courseInfo = courseInfo;
                                        }
                                    }
                                }// end foreach
                            }
                        }
                        // future counts
                        if (data.ContainsKey("futures"))
                        {
                            var futures = data["futures"];
                            if (futures != null && futures.Count > 0)
                            {
                                for (int i = 0; i < futures.Count; i++) {
                                    // These casts throw when bType or count is missing or not an
                                    // int; the outer catch logs the error and rethrows it.
                                    int btype = (int)futures[i]["bType"];
                                    int count = (int)futures[i]["count"];
                                    _futureLiveCounts.Add(btype, count);
                                }
                            }
                        }
                        // today future count
                        if (data.ContainsKey("todayFuture"))
                        {
                            _todayFutureCount = (int)data["todayFuture"];
                        }
                    }// end of data
                    // Sent even when data is null, in which case listeners see the emptied lists
                    // and a zero today count.
                    Facade.SendNotification(NOTI_UPDATED);
                }
                else
                {
                    throw new Exception(string.Format("errorCode:{0}, errMsg：{1}",webApi.errorCode, webApi.errorMsg));
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("[AppProxy_Live]:GetLiveClassInfo exception : {0}", e.ToString());
                throw e;
            }
        }

        //自由练习课程列表
        public async FSTask RequestUnitLiveList(int subjectId, int courseCategoryId, CourseLevel level)
        {
            // Replaces level.LiveClasses with the server's live classes grouped by unit. Unlike
            // GetLiveClassInfo, errors and exceptions are only logged, so callers never see a
            // failure.
            var webApi = WebAPI.Instance;
            try
            {
                await webApi.GetUnitLiveList(UserId, UserInfo.childNickname, UserInfo.childAvatar, subjectId,
                    courseCategoryId, level.sequence, level.templateId);
                if (webApi.errorCode == 0)
                {
                    // Cleared only on a success response; an error keeps the previous grouping.
                    level.LiveClasses.Clear();
                    var data = webApi.requestedData["data"];
                    if (data != null)
                    {
                        if (data.ContainsKey("infos"))
                        {
                            var lives = data["infos"];
                            if (lives != null && lives.Count > 0)
                            {
                                for (int i = 0; i < lives.Count; i++)
                                {
                                    var infos = lives[i]["info"];
                                    var liveClass = new LiveClassInfo(infos);
                                    // Entries without unitSequence, or whose sequence matches no
                                    // unit in level.units, are dropped.
                                    if (lives[i].ContainsKey("unitSequence"))
                                    {
                                        var unitSeq = (int)lives[i]["unitSequence"];
                                        foreach (var unit in level.units)
                                        {
                                            if (unit.sequence == unitSeq)
                                            {
                                                List<LiveClassInfo> liveClasses;
                                                // Groups by unitId, not by sequence. For example,
                                                // two lives with unitSequence 3, where the unit with
                                                // sequence 3 has unitId 12, both end up in
                                                // LiveClasses[12].
                                                if (level.LiveClasses.TryGetValue(unit.unitId, out liveClasses))
                                                {
                                                    liveClasses.Add(liveClass);
                                                }
                                                else
                                                {
                                                    liveClasses = new List<LiveClassInfo>();
                                                    liveClasses.Add(liveClass);
                                                    level.LiveClasses.Add(unit.unitId, liveClasses);
                                                }
                                                // Stops at the first unit with a matching sequence,
                                                // so a live class is added to at most one unit.
                                                break;
                                            }
                                        }
                                    }
                                }// end foreach
                            }
                            // Sent only when data contains infos, including when infos is empty; a
                            // response without infos clears the grouping but sends no
                            // notification.
                            Facade.SendNotification("EVT_LIVE_UNIT_LIST_UPDATED");
                        }
                    }
                }
                else
                {
                    Debug.LogErrorFormat("RequestUnitLiveList errorCode:{0}, errMsg：{1}", webApi.errorCode, webApi.errorMsg);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("RequestUnitLiveList exception: " + e.Message);
            }
        }

        /// <summary>
        /// Returns false when any chunk is flagged or the API reports an error, and true when every
        /// chunk passes. Empty or null code counts as passing.
        /// </summary>
        private async FSTask<bool> SensitiveWordCheck(string code)
        {
            if (string.IsNullOrEmpty(code)) return true;
            var webApi = WebAPI.Instance;
            try
            {
                int start = 0;
                // Code is checked in chunks of at most 500 characters. For example, 1234
                // characters become the ranges 0–500, 500–1000 and 1000–1234, sent one after
                // another.
                int splitCount = 500;
                int end = start;
                List<string> splitCodes = new List<string>();
                while (start < code.Length)
                {
                    end = Mathf.Min(start + splitCount, code.Length);
                    var splitCode = code.Substring(start, end - start);
                    splitCodes.Add(splitCode);
                    start = end;
                }
                // 分批检查
                foreach (var scode in splitCodes)
                {
                    await webApi.PostHardwareSensitiveWordTest(UserId, scode);
                    if (webApi.errorCode == 0)
                    {
                        var data = webApi.requestedData["data"];
                        // The first flagged chunk ends the check, so later chunks are not sent.
                        var hit = data.ReadBool("hit", false);
                        if (hit)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        Debug.Log("SensitiveWordCheck ExecTask WebAPI Error:" + webApi.errorCode);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception is logged and then falls through to return true.
                Debug.LogErrorFormat("SensitiveWordCheck exception: {0}", e.ToString());
            }
            // Reached when all chunks pass or after a caught exception.
            return true;
        }
    }
}

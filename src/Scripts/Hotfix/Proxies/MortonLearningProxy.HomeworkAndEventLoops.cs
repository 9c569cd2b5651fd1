/*
 * Sends learning data to the server: file uploads, fetching and submitting homework for the
 * current learning unit, and two long-running loops that build heartbeat events and drain the
 * cached learning-event queue. Debug mode short-circuits the request methods with fixed results.
 * Results of WebAPI calls are read from its shared errorCode and requestedData right after each
 * await, so they reflect whichever request finished last. SendLearningEventLoop sends one cached
 * event at a time, while SendLearningEvent sends one batch per call and adapts the batch size;
 * both pop entries only once the server accepts or rejects them with a parse-error code.
 */
using VeryFS.Framework.App;
using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using VeryFS.Utilities.Async;
using UnityEngine;
using System;
using LitJson;
using TweenSettingsExtensions = DG.Tweening.TweenSettingsExtensions;

namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy : ILearningProxy
    {
        /// <summary>
        /// Returns the uploaded file's URL, or an empty string in debug mode without uploading
        /// anything.
        /// </summary>
        public async FSTask<string> ReportUploadFile(string fileExt, byte[] fileData, Action<string> progressCallback = null,
            Action<string> failCallback = null, string fileName = null)
        {
            if (IsDebug)
            {
                return "";
            }

            var uploadType = MultiCdnUpload.SceneId.Project;
            // Only the extension selects the CDN scene: ".png" and ".jpg" use OnlineClass, and
            // every other extension, listed or not, keeps the initial Project scene (for example
            // ".txt" uploads as Project).
            switch (fileExt)
            {
                case ".png":
                case ".jpg":
                    uploadType = MultiCdnUpload.SceneId.OnlineClass;
                    break;
                case ".sb3":
                case ".zip":
                case ".cpp":
                case ".py":
                    uploadType = MultiCdnUpload.SceneId.Project;
                    break;
                default:
            break;
            }

            var url = await WebAPI.Instance.UploadToOss(AppProxyHandle.UserId, fileData, fileExt, "/appUploads", uploadType, progressCallback, failCallback, fileName);
            // A null or empty URL counts as a failed upload and toggles the shared
            // AppDefines.isOldSDKUpload flag; the empty value is still returned to the caller.
            if (string.IsNullOrEmpty(url))
            {
                AppDefines.isOldSDKUpload = !AppDefines.isOldSDKUpload;
            }
            return url;
        }

        /// <summary>
        /// Returns null in debug mode, when no learning unit is set, when the request reports a
        /// nonzero error code, or when the "data" field fails to parse.
        /// </summary>
        public async FSTask<MortonHomework> MortonHomework(int homeworkId)
        {
            if (IsDebug)
            {
                return null;
            }

            var unit = AppProxyHandle.GetLearningUnit();
            if (unit == null)
            {
                return null;
            }

            var api = WebAPI.Instance;
            // The call's own result is not used; the outcome is read from api.errorCode and
            // api.requestedData afterwards. CourseProxy.CurQuestion must be set, because its id is
            // read here.
            await api.MortonListHomewrok(AppProxyHandle.UserId, unit.subjectId, unit.unitId, unit.classId, unit.templateId, homeworkId, unit.categoryId, CourseProxy.CurQuestion.id, 1);
            if (api.errorCode == 0)
            {
                var homeworkArray = new MortonHomework();
                if (homeworkArray.TryParse(api.requestedData["data"]))
                {
                    return homeworkArray;
                }
            }

            return null;
        }

        public async FSTask<bool> SubmitHomework(int homeworkId, string answer, string questionType, LitJson.JsonData customInfo, int questionId, int chaptedId)
        {
            if (IsDebug)
            {
                return true;
            }

            var learningUnitInfo = AppProxyHandle.GetLearningUnit();
            if (learningUnitInfo == null)
            {
                return false;
            }

            var levelItem = AppProxyHandle.GetLearningLevel();
            var subjectIdTag = learningUnitInfo.unitContentSubjectIdTag;
            var api = WebAPI.Instance;
            // The extended-lesson ids are always attached to the submission, whether or not the
            // caller passed customInfo.
            var extJson = new JsonData
            {
                ["extendedLessonCategoryId"] = learningUnitInfo.extendedLessonCategoryId,
                ["extendedLessonId"] = learningUnitInfo.extendedLessonId
            };
            // The caller's customInfo object is modified in place, and matching keys are
            // overwritten with the extended-lesson values; when it is null, extJson itself is
            // sent.
            if (customInfo != null)
            {
                foreach (var key in extJson.Keys)
                {
                    customInfo[key] = extJson[key];
                }
            }
            else
            {
                customInfo = extJson;
            }

            // customInfo is sent as a serialized JSON string together with the current node, scene
            // and calculus key of this proxy.
            await api.MortonCommitHomework(AppProxyHandle.UserId, learningUnitInfo.subjectId, learningUnitInfo.classId, learningUnitInfo.templateId, homeworkId, learningUnitInfo.unitId, answer,
                CurrentNodeId, CurrentSceneId, CurrentCalculusKey, HttpRequest.GetJsonString(customInfo),
                learningUnitInfo.categoryId, learningUnitInfo.levelId, learningUnitInfo.courseLevel, learningUnitInfo.sequence, questionId, chaptedId, learningUnitInfo.unitContentType,
                questionType, learningUnitInfo.unitShowType, subjectIdTag);

            if (api.errorCode == 0)
            {
                // Only when an existing homework is being edited: if the server answers with a
                // different positive id, the submission created a new record. For example, editing
                // id 12 and receiving 15 marks 15 as new and makes it the target; receiving 12 or
                // 0 leaves the context unchanged.
                if (AppProxyHandle.editHomeworkContext != null && AppProxyHandle.editHomeworkContext.homeworkInfo != null)
                {
                    var homeworkItem = new MortonHomeworkItem();
                    homeworkItem.TryParse(api.requestedData["data"]);
                    Debug.Log($"[ViewHomework]Submit homework id={AppProxyHandle.editHomeworkContext.homeworkInfo.id}, answer homework id={homeworkItem.homeworkId}");
                    if (homeworkItem.homeworkId > 0 && homeworkItem.homeworkId != AppProxyHandle.editHomeworkContext.homeworkInfo.id)
                    {
                        AppProxyHandle.MarkHomeworkNew(homeworkItem.homeworkId, true);
                        AppProxyHandle.editHomeworkContext.targetHomeworkId = homeworkItem.homeworkId;
                    }
                }
                // Success is reported even if the response data did not parse.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Never returns; while _actionObject is null it just polls every second.
        /// </summary>
        public async FSTask SendHeartbeat()
        {
            var checkCount = 0;

            WebAPI.Instance.RecordDelay = RecordDelay;
            while (true)
            {
                if (_actionObject != null)
                {
                    try
                    {
                        RecordPerformance();
                        // While offline, the first four checks only wait 5 s; on the fifth, the
                        // counter resets to 0 and a heartbeat is built anyway, so one is queued
                        // about every 25 s without a network.
                        if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
                        {
                            Debug.LogWarning("devlog--- in send heart beat loop check UnityEngine.Application.internetReachability == NetworkReachability.NotReachable");
                            checkCount += 1;
                            if (checkCount >= 5)
                            {
                                checkCount = 0;
                            }
                            else
                            {
                                await FSTask.Delay(5000);
                                continue;
                            }
                        }

                        var ext = new JsonData();
                        ext["chapterId"] = ChapterId;
                        // The round times come from the action object, and the unit-level times
                        // come from the course begin fields.
                        ext["costSec"] = TimeUtil.GetActiveTimeCostMillisecond(_actionObject.StartTimeActivity);
                        ext["arrangementId"] = CourseId;

                        ext["currentRoundBeginTime"] = _actionObject.StartTimestamp;
                        ext["currentRoundUnitBeginTime"] = _courseBeginTimestamp;
                        ext["currentRoundUnitCostSec"] = TimeUtil.GetActiveTimeCostMillisecond(_courseBeginTimeActivity);
                        // flush is false, so the heartbeat is only handed to ReportLearningEvent
                        // and not forced out immediately.
                        ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.HeartBeat, _actionObject.SourceType, _actionObject.SourceId, _actionObject.ParentType, _actionObject.ParentId, ext),
                            flush: false);
                        await FSTask.Delay(5000);
                    }
                    catch (Exception e)
                    {
                        // The delay after logging keeps a repeating exception from spinning the
                        // loop without pause.
                        Debug.LogErrorFormat("devlog--- in send heart beat has e {0}", e.ToString());
                        await FSTask.Delay(5000);
                    }
                }
                else
                {
                    await FSTask.Delay(1000);
                }
            }
        }

        public async FSTask SendLearningEventLoop()
        {
            string sendData = null;
            var startTime = Time.time;
            while (true)
            {
                // If UserLearningEventCacheUtil is null, sendData is null and the loop just waits
                // 5 s.
                sendData = UserLearningEventCacheUtil?.GetNextData();
                if (!string.IsNullOrWhiteSpace(sendData) && UnityEngine.Application.internetReachability != NetworkReachability.NotReachable)
                {
                    try
                    {
                        startTime = Time.time;
                        await WebAPI.Instance.MortonSendLearningEventAsync(sendData);
                        // Time.time is in seconds, so an elapsed time of 0.35 is recorded as 350
                        // ms.
                        RecordDelay((int)((Time.time - startTime) * 1000));
                        if (WebAPI.Instance.errorCode == 0)
                        {
                            // The event is removed only after a successful send, then the next one
                            // follows after 100 ms.
                            UserLearningEventCacheUtil.PopData();
                            await FSTask.Delay(100);
                        }
                        else if (WebAPI.Instance.errorCode == 1100) // 该条事件被异常解析过导致的解析出错, 可以考虑忽略掉
                        {
                            Debug.LogWarningFormat("devlog--- send {0} has error {1}", sendData, WebAPI.Instance.errorMsg);
                            // Dropping the event keeps one unparseable entry from blocking the
                            // queue forever.
                            UserLearningEventCacheUtil.PopData();
                            await FSTask.Delay(100);
                        }
                        else
                        {
                            // For any other error the event stays at the head of the cache and is
                            // retried after 10 s.
                            await FSTask.Delay(10000);
                        }
                    }
                    catch (Exception exception)
                    {
                        Debug.LogWarningFormat("devlog--- has e {0} with stack {1}", exception.Message, exception.StackTrace);
                        await FSTask.Delay(10000);
                    }
                }
                else
                {
                    await FSTask.Delay(5000);
                }
            }
        }

        /// <summary>
        /// True for the duration of a SendLearningEvent call; the finally block always clears it.
        /// </summary>
        private bool _sendingLearningEvent = false;
        /// <summary>
        /// The batch size runs from 1 to 10; the timeout is 40 while the size is 1 after a failure
        /// and 20 after any success.
        /// </summary>
        private int _sendRange = 1;
        private int _sendTimeout = 40;
        /// <summary>
        /// Sends one batch per call rather than looping; it stamps _lastSendLearningEventTime and
        /// clears _hasWaitTime before sending.
        /// </summary>
        public async FSTask SendLearningEvent()
        {
            _sendingLearningEvent = true;
            _lastSendLearningEventTime = Time.time;
            _hasWaitTime = 0;
            try
            {
                var startTime = Time.time;
                var sendDataList = UserLearningEventCacheUtil.GetRangeData(_sendRange);
                // With an empty cache it returns early, and the finally block resets the flag
                // again.
                if (sendDataList.Count < 1)
                {
                    _sendingLearningEvent = false;
                    return;
                }
                // Joins the raw cached JSON strings into an array by hand: the loop stops before
                // the last entry so that it gets "]" instead of ",". Three entries a, b, c give
                // "[a,b,c]"; a single entry gives "[a]".
                var sendData = "[";
                int idx;
                for (idx = 0; idx < sendDataList.Count - 1; idx++)
                {
                    sendData += sendDataList[idx] + ",";
                }

                sendData += sendDataList[idx] + "]";
                var (code, msg) = await WebAPI.Instance.MortonSendLearningEventListAsync(sendData, _sendTimeout);
                RecordDelay((int)((Time.time - startTime) * 1000));
                if (code == 0)
                {
                    // Pops exactly the number of entries sent, then grows the batch by one, capped
                    // at 10; for example, a size of 3 becomes 4.
                    UserLearningEventCacheUtil.PopRangeData(sendDataList.Count);
                    if (_sendRange < 10)
                    {
                        _sendRange += 1;
                        _sendTimeout = 20;
                        Debug.LogFormat("devlog--- send learning event success range change to {0}", _sendRange);
                    }
                }
                else if (code == 1100 || code == 1001) // 该条事件被异常解析过导致的解析出错, 可以考虑忽略掉
                {
                    Debug.LogWarningFormat("devlog--- send {0} has error {1}", sendData, msg);
                    UserLearningEventCacheUtil.PopRangeData(sendDataList.Count);
                    TrackIdeStageCommonWithParams("coding_morton_httpRequestError", new Dictionary<string, object> {{ "httpStatus", code }, { "errorCode", code }, {"errorMsg", msg }});
                }
                else
                {
                    // On any other code nothing is popped, so the same events are retried on the
                    // next call; a batch larger than 1 drops back to size 1 with the longer
                    // timeout, and only that drop is tracked.
                    if (_sendRange > 1)
                    {
                        Debug.LogFormat("devlog--- send learning event fail range change from {0} to 1", _sendRange);
                        _sendRange = 1;
                        _sendTimeout = 40;
                        TrackIdeStageCommonWithParams("coding_morton_httpRequestError", new Dictionary<string, object> {{ "httpStatus", code }, { "errorCode", code }, {"errorMsg", msg }});
                    }
                }

                sendDataList = null;
                sendData = null;
            }
            catch (Exception e)
            {
                // An exception pops nothing and leaves the batch size unchanged.
                Debug.LogWarningFormat("devlog--- SendLearningEvent has e {0} with stack {1}", e.Message, e.StackTrace);
            }
            finally
            {
                _sendingLearningEvent = false;
            }
        }
    }
}

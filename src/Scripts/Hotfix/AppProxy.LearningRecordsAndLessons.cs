/*
 * Handles learning-related server calls for the app proxy: it fetches a node-picture rule file,
 * saves unit learning progress, sends questionnaire answers, refreshes related extended lessons
 * and loads class ids. Each method awaits a call on WebAPI.Instance and then reads that same
 * instance's errorCode and requestedData. The results are stored in proxy state such as
 * _nodePictureUrlData and ClassIds, in the current learning level, or in proxies retrieved from
 * Facade. Most methods log exceptions instead of rethrowing them. InitClassesData is the exception
 * and lets errors reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;
using NativePlatformPlugin;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Looks up the rule URL once and caches it, then downloads the file and decodes it as
        /// UTF-8. It returns an empty string when there is no URL, when the download yields null or
        /// when anything throws.
        /// </summary>
        async FSTask<string> RequestNodePictureRuleUrl()
        {
            try
            {
                if (null == _nodePictureUrlData)
                {
                    var web = WebAPI.Instance;
                    await web.RequestNodePictureRuleUrl();
                    // The cache object is created even when errorCode is nonzero. A failed lookup
                    // therefore leaves configUrl empty, and later calls return empty without
                    // asking the server again.
                    _nodePictureUrlData = new NodePictureUrlData();
                    if (web.errorCode == 0)
                    {
                        LitJson.JsonData data = web.requestedData["data"];
                        string configUrl = data.ReadString("nodePictureRuleUrl");
                        _nodePictureUrlData.configUrl = configUrl;
                    }
                }
                if (!string.IsNullOrEmpty(_nodePictureUrlData.configUrl))
                {
                    var contents = await WebRequestUtil.DownLoadFile(_nodePictureUrlData.configUrl, null, true, "appFiles/nodePictureRules");
                    return contents != null ? System.Text.Encoding.UTF8.GetString(contents) : string.Empty;
                }
                else
                {
                    return string.Empty;
                }

            }
            catch (Exception ex)
            {
                // Clearing the cache after an exception makes the next call request the URL again.
                _nodePictureUrlData = null;
                HotLog.Debug($"[AppProxy]RequestNodePictureRule error={ex}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns silently when info is null, when there is no learning unit or when UserId is
        /// negative. Otherwise it writes the info locally through CourseProxy before posting it.
        /// </summary>
        public async FSTask SaveUnitLearningInfo(UnitLearningInfo info)
        {
            if (null == info)
                return;
            var unit = GetLearningUnit();
            if (null == unit || UserId < 0)
                return;
            try
            {
                var cp = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                cp.LearningProxy.WriteUnitLearningInfo(info);
                var web = WebAPI.Instance;
                var qModule = QuestManager.BuildQuestModule();
                var ok = await web.PostUnitLearningInfo(UserId,
                    unit.subjectId,
                    unit.classId,
                    unit.templateId,
                    unit.unitId,
                    info.ToJson().ToJson(),
                    UnitInfoVersionKey,qModule);
                // The version is bumped only when the post reports success. On failure or an
                // exception it stays as it was.
                if (ok)
                    info.version++;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AppProxy]SaveUnitLearningInfo failed, error={ex}");
            }
        }

        //新的问题上报
        public async FSTask SendQuestionData(long _userId, int _questionnaireId, string _requestId, List<JsonData> answers)
        {
            try
            {
                var api = WebAPI.Instance;
                // A nonzero errorCode or an exception is only logged, so the caller cannot tell
                // whether the send failed.
                await api.SendNewQuestionData(_userId, _questionnaireId, _requestId, answers, m_send_question_data);

                if (api.errorCode != 0)
                {
                    Debug.LogErrorFormat("[{0}] SendQuestionData errorCode: {1}", Name, api.errorCode);
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("[{0}] SendQuestionData exception: {1}", Name, ex.ToString());
            }
        }

        public async FSTask RequestRelatedExtendLesson(long userId, int subjectId, int templateId, int levelId)
        {
            try
            {
                var api = WebAPI.Instance;
                await api.RequestRelatedExtendLesson(userId, subjectId, templateId, levelId);
                if (api.errorCode == 0)
                {
                    var data = api.requestedData["data"];
                    if (data != null && data.ContainsKey("extendedLesson"))
                    {
                        var level = GetLearningLevel();
                        if (level == null)
                            return;
                        var extendeds = data["extendedLesson"];
                        if (extendeds != null && extendeds.IsArray)
                        {
                            var learningUnit = GetLearningUnit();
                            var relatedKeys = new List<int>();
                            foreach (var lesson in extendeds)
                            {
                                var data2 = lesson as LitJson.JsonData;
                                var lessonData = new LessonData();
                                lessonData.Parse(data2);
                                // A lesson from the unit being learned is forced to DONE once that
                                // unit is finished, whatever status the server sent.
                                if (learningUnit != null && lessonData.unitId == learningUnit.unitId && learningUnit.finishFlag)
                                {
                                    lessonData.cardStatus = "DONE";
                                }
                                // Lessons with a unitId of 0 or less are ignored. The others are
                                // keyed by relatedUnitSequence and replace any existing entry. For
                                // example, if the stored keys are {1,2} and the server returns
                                // sequences {2,3}, then entry 2 is replaced, 3 is added and 1 is
                                // marked DONE below.
                                if (lessonData.unitId > 0)
                                {
                                    relatedKeys.Add(lessonData.relatedUnitSequence);
                                    if (level.relatedExtendLesson.ContainsKey(lessonData.relatedUnitSequence))
                                        level.relatedExtendLesson[lessonData.relatedUnitSequence] = lessonData;
                                    else level.relatedExtendLesson.Add(lessonData.relatedUnitSequence, lessonData);
                                }
                            }
                            foreach (var key in level.relatedExtendLesson.Keys)
                            {
                                if (!relatedKeys.Contains(key))
                                {
                                    // Only a field of the stored value changes, not the dictionary
                                    // itself, so enumerating Keys stays valid.
                                    level.relatedExtendLesson[key].cardStatus = "DONE";
                                }
                            }
                        }
                        else if (extendeds == null)
                        {
                            // A null extendedLesson means no related lessons remain, so every
                            // stored entry is marked DONE. A non-null value that is not an array
                            // changes nothing.
                            foreach (var key in level.relatedExtendLesson.Keys)
                            {
                                level.relatedExtendLesson[key].cardStatus = "DONE";
                            }
                        }
                        // The notification is sent whenever extendedLesson is present and a level
                        // exists, even if nothing changed.
                        Facade.SendNotification("EVT_RELATED_EXTENDED_LESSON_UPDATED", null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("[{0}] RequestRelatedExtendLesson exception: {1}", Name, ex.ToString());
            }
        }

        private async FSTask<bool> InitObsAuthToken()
        {
            // Always returns false without awaiting anything.
            return false;
        }

        async FSTask InitClassesData()
        {
            var web = WebAPI.Instance;
            int[] classids = new int[0];
            string subjectStr = "";
            // Builds a comma-separated list of subject ids. For example, ids 1, 2 and 3 give
            // "1,2,3".
            foreach (var m in SubjectsDefine.Subjects)
            {
                if (subjectStr.Length == 0)
                    subjectStr += m.id.ToString();
                else
                    subjectStr += "," + m.id.ToString();
            }

            await web.RequestClassesDataAsync(UserId, subjectStr);
            if (web.errorCode == 0)
            {
                LitJson.JsonData data = web.requestedData ["data"];
                if (null != data && data.Count > 0)
                {
                    classids = new int[data.Count];
                    for (int i = 0; i < data.Count; i++)
                    {
                        var m = data [i];
                        // The class ids keep the order of the response array, and the same array
                        // is also parsed into LessonProxy's class data.
                        int cid = (int)m ["classId"];
                        classids [i] = cid;
                    }

                    LessonProxy lp = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                    lp.model.classData.TryParse(data);
                }
            }
            // ClassIds becomes an empty array when the request fails or returns no data. If
            // anything throws, ClassIds is left unchanged.
            ClassIds = classids;
        }
    }
}

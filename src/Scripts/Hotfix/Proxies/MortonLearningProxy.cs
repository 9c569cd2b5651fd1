using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Scripts.Application;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using LitJson;
using ScratchIDE.Proxy;
using SensorsAnalytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using Random = System.Random;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy : ILearningProxy
    {
        private string TAG = "[MortonLearningProxy]-";

        // Time spent on the code of the current question: StartCodeCheckTime starts counting
        // (again), StopCodeCheckTime stops it, GetCodeCheckTime reads the seconds counted so far.
        private float _codeCheckStartTime = -1f;
        private float _codeCheckSeconds;

        public void StartCodeCheckTime()
        {
            _codeCheckSeconds = 0f;
            _codeCheckStartTime = Time.realtimeSinceStartup;
        }

        public void StopCodeCheckTime()
        {
            if (_codeCheckStartTime >= 0f)
            {
                _codeCheckSeconds += Time.realtimeSinceStartup - _codeCheckStartTime;
                _codeCheckStartTime = -1f;
            }
        }

        /// <summary>Whole seconds counted, including the running stretch if not stopped.</summary>
        public int GetCodeCheckTime()
        {
            float seconds = _codeCheckSeconds;
            if (_codeCheckStartTime >= 0f)
            {
                seconds += Time.realtimeSinceStartup - _codeCheckStartTime;
            }
            return (int)seconds;
        }

        public MortonLearningProxy(bool isExam = false)
        {
            _appProxy = null;
            _courseProxy = null;
            Reset();

            if (!isExam)
            {
                WebAPI.Instance.RecordDelay = RecordDelay;
                AppModule.onUpdate += SendHeartBeatOnceAsync;
                AppModule.onUpdate += SendPerformanceDataPerScecond;
                HardwareManager.Instance.HardwareErrorHandler = TrackHardwareErrorEvent;
                HardwareManager.Instance.HardwareInfoUpdatedHandler = UploadHardwareInfo;
            }
            AppModule.onUpdate += SendLearningEventOnce;
            AppModule.onUpdate += SendQuestLearningEventOnce;
            AppModule.onUpdate += SendLearningIDEActionEventOnce;
        }

        public void ResetData()
        {
            _userCache = null;
            ChangeActionObject(null);
            _lastNodeId = -1;
            CurrentNodeId = -1;
            CurrentSceneId = -1;
            CurrentCalculusKey = "";
            CurrentCalculusId = 0;
            ChapterId = -1;
            ChapterType = "";
            CourseId = -1;
            _unitFinish = 0;
            _courseCompleted = 0;
            draftDic.Clear();
            _trackedError.Clear();
            nodesLearnPercent = new NodesLearnPercentData();
            lastExamination = null;
            HasShownExp = false;
        }

        public void Reset()
        {
            _userLearningEventCacheUtil = null;
            _sendingLearningEvent = false;
            _lastSendLearningEventTime = 0;
            
            _userQuestLearningEventCacheUtil = null;
            _sendingQuestLearningEvent = false;
            _lastSendQuestLearningEventTime = 0;
            
            ResetData();
            _actionObject = null;
            HasShownExp = false;
        }

        public void EnterHomework(int nodeId, int sceneId, string calculusKey)
        {
            CurrentNodeId = nodeId;
            CurrentSceneId = sceneId;
            CurrentCalculusKey = calculusKey;
        }

        private string BuildUserCacheKey(string id)
        {
            UnitItemMoton unitItemMoton = AppProxyHandle.GetLearningUnit();
            if (unitItemMoton == null)
            {
                return id;
            }
            else
            {
                return $"{unitItemMoton.classId}_{unitItemMoton.unitId}_{ChapterId}_{id}";
            }
        }

        private string BuildUserCacheKeyNoChapter(string id)
        {
            UnitItemMoton unitItemMoton = AppProxyHandle.GetLearningUnit();
            if (unitItemMoton == null)
            {
                return id;
            }
            else if (AppModule.LaunchArgument is PrepareCourseArgument)
            {
                return unitItemMoton.classId.ToString() + "_" + unitItemMoton.unitId.ToString() + "_" + id;
            }
            else
            {
                return unitItemMoton.unitId.ToString() + "_" + id;
            }
        }

        public bool GetSceneLockInfo(string sceneId)
        {
            if (IsDebug || IsPreparingCourse)
                return true;
            string key = BuildUserCacheKey(sceneId);
            return UserCache.GetBool(key);
        }

        public void SetSceneUnlock(string sceneId)
        {
            if (IsDebug || IsPreparingCourse)
                return;
            string key = BuildUserCacheKey(sceneId);
            UserCache.SetBool(key, true);

            int inId;
            if (int.TryParse(sceneId,out inId)) {
                 if (!ChapterLearningProcess.unLockScenes.Contains(inId)) {
                    ChapterLearningProcess.unLockScenes.Add(inId);
                }
            }
        }

        public int GetCacheSceneId()
        {
            if (IsDebug || IsPreparingCourse)
                return -1;
            string key = BuildUserCacheKey("CurrentScene");
            if (key == "CurrentScene")
                return -1;
            return UserCache.GetInt(key, -1);
        }

        /// <summary>Keeps a state of the current chapter under <paramref name="key"/> in the user's cache.</summary>
        public void WriteCacheState(string key, JsonData currentState)
        {
            UserCache.SetJson(BuildUserCacheKey(key), currentState);
        }

        /// <summary>The state kept under <paramref name="key"/> for the current chapter (null if none).</summary>
        public JsonData ReadCacheState(string key)
        {
            return UserCache.GetJson(BuildUserCacheKey(key));
        }

        /// <summary>Keeps a file of the current chapter in the user's cache folder.</summary>
        public void WriteCacheFile(string fileName, byte[] fileData)
        {
            string path = Path.Combine(UserCache.Folder, BuildUserCacheKey(fileName));
            Directory.CreateDirectory(UserCache.Folder);
            File.WriteAllBytes(path, fileData ?? new byte[0]);
        }

        /// <summary>A file of the current chapter from the user's cache folder (null if none).</summary>
        public byte[] ReadCacheFile(string fileName)
        {
            string path = Path.Combine(UserCache.Folder, BuildUserCacheKey(fileName));
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public void SetCacheSceneId(int sceneId)
        {
            string key = BuildUserCacheKey("CurrentScene");
            UserCache.SetInt(key, sceneId);
            ChapterLearningProcess.lastSceneId = sceneId;
        }

        public void SetUnitLearningInfo(UnitLearningInfo info)
        {
            UnitLearningInfo lastInfo = GetUnitLearningInfo();

            if (info == null || lastInfo.version > info.version)
            {
                HotLog.Debug(
                    $"{TAG}SetUnitLearningInfo,Local learning info is newer than kv server, local version: {lastInfo.version}, kv version: {(info == null ? "null" : info.version.ToString())}");
                UnitLearningInfo = lastInfo;
                AppProxyHandle?.SaveUnitLearningInfo(lastInfo);
            }
            else
            {
                UnitLearningInfo = info;
                WriteUnitLearningInfo(info);
            }

            InitUnitLearningInfo = UnitLearningInfo.Clone();
        }

        public void WriteUnitLearningInfo(UnitLearningInfo info)
        {
            if (IsPreparingCourse)
            {
                //预览课时不能进行数据读写，直接返回
                return;
            }

            string key = "UnitLearningInfo";
            key = BuildUserCacheKeyNoChapter(key);
            UserCache.SetJson(key, info.ToJson());
        }

        public UnitLearningInfo GetUnitLearningInfo()
        {
            if (IsPreparingCourse)
            {
                //预览课时不能进行数据读写，直接返回
                return new UnitLearningInfo();
            }

            string key = "UnitLearningInfo";
            key = BuildUserCacheKeyNoChapter(key);
            if (key == "UnitLearningInfo")
            {
                return new UnitLearningInfo();
            }

            JsonData jd = UserCache.GetJson(key);
            if (jd != null)
            {
                try
                {
                    UnitLearningInfo ret = new UnitLearningInfo();
                    ret.FromJson(jd);
                    return ret;
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log($"[MortonLearningProxy] GetUnitLearningInfo with error={ex}");
                    return new UnitLearningInfo();
                }
            }

            return new UnitLearningInfo();
        }

        public void ReportLearningEvent(JsonData eventData, bool flush = false, Action<JsonData> overrideCommonData = null)
        {
            if (IsDebug)
                return;
            
            if (AppProxyHandle.QuestManager.IsInWeeklyQuest())
            {
                ReportQuestLearningEvent(eventData, flush, overrideCommonData);
                return;
            }
            
            var eventType = eventData.ReadString("eventType", "");

            if (CourseProxy.IsInShareNode())
            {
                var sourceType = eventData.ReadString("sourceType", "");
                if (sourceType == "calculBoard" && eventType != "heartBeat")
                {
                    MortonLog.Debug($"[ShareNode]learning event {eventType} for calculBoard is ignored in share node!");
                    UnityEngine.Debug.Log($"[ShareNode]ignored event data: {eventData.ToJson()}");
                    return;
                }
                UnityEngine.Debug.Log($"[ShareNode]learning event data:{eventData.ToJson()}");
            }
            
            if (flush || IsDebug)
            {
                WebAPI.Instance.MortonSendLearningEvent(AddCommon(eventData, eventType, eventType != "heartBeat",
                    overrideCommonData: overrideCommonData));
            }
            else
            {
                try
                {
                    UserLearningEventCacheUtil.PushNewData(AddCommon(eventData, eventType,
                        eventType != "heartBeat",
                        overrideCommonData: overrideCommonData).GetJsonString());
                }
                catch (Exception)
                {
                    WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_tech_common_error",
                        new LitJson.JsonData
                        {
                            ["errorCode"] = 1001,
                            ["errorInfo"] = "morton learning event cache is over 10k"
                        }));
                }
            }
        }

        public void TrackEvent(int elementId, string elementType, bool isEnter, bool isInnerScene = true)
        {
            if (CourseProxy.IsDebug) return;
            try
            {
                Dictionary<string, object> properties = _appProxy.BuildCommonTrackProperties();
                long durationTime = 0;
                if (elementId < 0 && elementType == "Scene")
                {
                    if (!isEnter)
                    {
                        durationTime = TimeUtil.GetTimestampMillisecond() - _appProxy.sensorStartTime;
                        properties["detail_value"] = durationTime;
                        _appProxy.sensorStartTime = TimeUtil.GetTimestampMillisecond();
                        _appProxy.firstEnterCurScene = true; //重新进入的标志
                    }
                    else
                    {
                        if (_appProxy.firstEnterCurScene)
                        {
                            durationTime = TimeUtil.GetTimestampMillisecond() - _appProxy.sensorStartTime;
                            properties["detail_value"] = durationTime;
                            // 更新开始时间
                            _appProxy.sensorStartTime = TimeUtil.GetTimestampMillisecond();
                            _appProxy.firstEnterCurScene = false;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                else
                {
                    durationTime = 0;
                }

                UnitItemDetailInfo detail = _appProxy.GetLearningUnitDetailItem();
                MortonUnitChapter chapter = detail?.GetChapter(_chapterId);

                CourseProxy.FillCommonLearningTrackProperties(properties, chapter, isInnerScene);
                
                properties["element_id"] = elementId;
                properties["element_type"] = elementType;
                properties["elevel"] = "info";
                if (isEnter && durationTime >= 10000L)
                {
                    properties["elevel"] = "warn";
                }
                SensorsDataAPI.Track(isEnter? "u3d_tech_key_enter": "u3d_tech_key_leave", properties);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("jdoe--- track event {1} {2} {3} has e {0}", e.ToString(), elementId,
                    elementType, isEnter);
            }
        }

        public void TrackError(int elementId, string elementType, int errorCode, string errorInfo,
            bool isInnerScene = true)
        {
            if (CourseProxy.IsDebug) return;
            try
            {
                UnitItemDetailInfo detail = _appProxy.GetLearningUnitDetailItem();
                MortonUnitChapter chapter = detail?.GetChapter(_chapterId);
                Dictionary<string, object> properties = _appProxy.BuildCommonTrackProperties();
                CourseProxy.FillCommonLearningTrackProperties(properties, chapter, isInnerScene);
                
                if (elementId > 0)
                {
                    properties["element_id"] = elementId;
                    properties["element_type"] = elementType;
                }
                
                properties["errorCode"] = errorCode;
                properties["errorInfo"] = errorInfo;
                properties["elevel"] = "error";
                
                SensorsDataAPI.Track("u3d_tech_key_error", properties);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat(
                    "jdoe--- track error {1} {2} {3} {4} has e {0}", e.ToString(), elementId, elementType, errorCode,
                    errorInfo);
            }
        }

        public void FillCommonProperties(Dictionary<string, object> properties)
        {
            try
            {
                FillCourseCommonProperties(properties);
                FillMortonUnitCommonProperties(properties);
                FillMortonChapterCommonProperties(properties);
                FillMortonNodeCommonProperties(properties);
                FillMortonElementCommonProperties(properties);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("FillCommonProperties Error:" + e.Message);
            }
        }

        public void FillCourseCommonProperties(Dictionary<string, object> properties)
        {
            properties["subject_id"] = AppProxyHandle.GetLearningSubjectId();
            properties["class_id"] = ClassId;
            if (AppProxyHandle.CurLiveClassInfo != null)
                properties["live_id"] = AppProxyHandle.CurLiveClassInfo.liveId;
        }

        public void FillMortonUnitCommonProperties(Dictionary<string, object> properties)
        {
            UnitItemMoton unitItemMoton = AppProxyHandle.GetLearningUnit();
            properties["course_id"] = LevelId;
            properties["unit_id"] = UnitId;
            properties["unit_type"] = UnitType.ToString();
            properties["unit_content_type"] = UnitContentType;
            if (unitItemMoton != null && unitItemMoton.detailInfo != null)
            {
                properties["unit_version"] = unitItemMoton.detailInfo.unitVersion > -1
                    ? unitItemMoton.detailInfo.unitVersion
                    : -1;
                properties["unit_content_subject_id"] = unitItemMoton.unitContentSubjectIdTag;
            }
            else
            {
                properties["unit_version"] = -1;
            }

            properties["currentRoundUnitBeginTime"] = AppProxyHandle.GetLearningUnitBeginTime();
        }

        public void FillMortonChapterCommonProperties(Dictionary<string, object> properties)
        {
            properties["chapter_id"] = ChapterId;
            properties["chapter_type"] = ChapterType;
            properties["arrangement_id"] = CourseId;
            properties["currentRoundChapterBeginTime"] = CourseId > 0 ? _courseBeginTimestamp : 0;
        }

        public void FillMortonNodeCommonProperties(Dictionary<string, object> properties)
        {
            properties["node_id"] = CurrentNodeId;
            properties["source_node_id"] = _lastNodeId;
            properties["currentRoundNodeBeginTime"] = CurrentNodeBeginTime;
            properties["scene_id"] = CurrentSceneId;
            properties["currentRoundCalculBoardBeginTime"] =
                _actionObject != null && _actionObject.SourceType == EventBuilder.MortonObjectType.CalculusBoard
                    ? _actionObject.StartTimestamp
                    : -1;
            if (CourseProxy.Player != null)
            {
                Course course = CourseProxy.Player.Course;
                if (course != null)
                {
                    if (course.GetScene(CurrentSceneId) != null)
                    {
                        properties["scene_type"] = course.GetScene(CurrentSceneId).pageType.ToString();
                        properties["node_type"] = course.GetScene(CurrentSceneId).pageType.ToString();
                    }
                    else
                    {
                        properties["scene_type"] = "";
                        properties["node_type"] = "";
                    }
                }
            }
        }

        public void FillMortonElementCommonProperties(Dictionary<string, object> prop)
        {
            if (_actionObject != null && (_actionObject.SourceType == EventBuilder.MortonObjectType.Student ||
                _actionObject.SourceType == EventBuilder.MortonObjectType.Teacher))
            {
                prop["node_object_id"] = _actionObject.SourceId;
                prop["node_object_type"] = _actionObject.SourceType.ToString();
            }
            else
            {
                if (!prop.ContainsKey("node_object_id"))
                {
                    prop["node_object_id"] = -1;
                }

                if (!prop.ContainsKey("node_object_type"))
                {
                    prop["node_object_type"] = "-1";
                }
            }

            if (CourseProxy.CurQuestion != null)
            {
                prop["question_id"] = CourseProxy.CurQuestion.id;

                if (CourseProxy.CurQuestion.template is CustomQuestionTemplate)
                {
                    CustomQuestionTemplate template = CourseProxy.CurQuestion.template as CustomQuestionTemplate;
                    prop["question_type"] = "CUSTOM:" + template.CustomType;
                }
                else
                {
                    prop["question_type"] = CourseProxy.CurQuestion.attributes.GetStringValue("questionType");
                }
            }
            else
            {
                prop["question_id"] = -1;
                prop["question_type"] = "-1";
            }
        }

        public void FillMortonUnitEnterProperties(Dictionary<string, object> properties)
        {
            FillCourseCommonProperties(properties);
            FillMortonUnitCommonProperties(properties);
        }

        public void FillMortonUnitLeaveProperties(Dictionary<string, object> properties, bool isAuto = false)
        {
            FillCourseCommonProperties(properties);
            FillMortonUnitCommonProperties(properties);
            properties["method"] = isAuto ? "automatic" : "manual";
        }

        public void FillMortonChapterLeaveProperties(Dictionary<string, object> properties, bool isAuto = false)
        {
            FillCourseCommonProperties(properties);
            FillMortonUnitCommonProperties(properties);
            FillMortonChapterCommonProperties(properties);
            properties["method"] = isAuto ? "automatic" : "manual";
        }

        public void FillAssistTipsPropertys(Dictionary<string, object> properties, long tipId, string tipType)
        {
            properties["tipNum"] = tipId;
            properties["tipType"] = tipType;
        }

        public void TrackAssistTipsRecieveEvent(long tipId, string tipType)
        {
            Dictionary<string, object> properties = AppProxyHandle.BuildCommonTrackProperties();
            FillAssistTipsPropertys(properties, tipId, tipType);
            SensorsDataAPI.Track("learning_assist_tips_recieve", properties);
        }

        public void TrackCompleteExamEvent()
        {
            Dictionary<string, object> properties = AppProxyHandle.BuildCommonTrackProperties();
            if (_appProxy.GetLearningUnit() != null)
            {
                properties["unit_type"] = _appProxy.GetLearningUnit().unitType;
                properties["unit_content_type"] = _appProxy.GetLearningUnit().unitContentType;
            }

            SensorsDataAPI.Track("coding_morton_s3_exam_doneButton_click", properties);
        }

        public void TrackAssistTipsCheckEvent(long tipId, string tipType)
        {
            Dictionary<string, object> properties = AppProxyHandle.BuildCommonTrackProperties();
            FillAssistTipsPropertys(properties, tipId, tipType);
            SensorsDataAPI.Track("learning_assist_tips_check", properties);
        }

        public void TrackMortonNodeEnterEvent(bool isAuto = false, bool isShareNode = false)
        {
            Dictionary<string, object> properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["method"] = isAuto ? "automatic" : "manual";
            properties["isShare"] = isShareNode;
            SensorsDataAPI.Track("coding_morton_node_enter", properties);
            
            TrackClassNodeClickEventPerformance();
        }

        public void TrackMortonNodeLeaveEvent(bool isAuto = false)
        {
            Dictionary<string, object> properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["method"] = isAuto ? "automatic" : "manual";
            SensorsDataAPI.Track("coding_morton_node_leave", properties);
        }
        
        public void TrackClassNodeListClickEvent()
        {
            Dictionary<string, object> properties = AppProxyHandle.BuildCommonTrackProperties();
            SensorsDataAPI.Track("learning_class_nodeList_click", properties);
        }

        public void TrackClassNodeClickEvent(int clickNodeId)
        {
            Dictionary<string, object> properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["contentId"] = clickNodeId;
            SensorsDataAPI.Track("learning_class_Node_click", properties);
            
            // 记录时间戳
            AppProxyHandle.SetStartEnterNodeTime();
        }
        
        public async FSTask TrackClassNodeClickEventPerformance(int index = 0)
        {
            MortonClassInfo morton3DClassInfo = AppProxyHandle.GetMorton3DClassInfo();
            if (morton3DClassInfo != null)
            {
                (int nodeId, long chapterId) = AppProxyHandle.GetPreRestoreNodeIdAndChapterId();
                if (nodeId < 0)
                {
                    // 默认0位置
                    MortonChapterNodeInfo chapterNodeInfo = AppProxyHandle.GetCurArrangement().data.GetChapterNodeInfoByIndex(index);
                    if (chapterNodeInfo != null && morton3DClassInfo.unitInfos != null)
                    {
                        nodeId = chapterNodeInfo.nodeId;
                        chapterId = chapterNodeInfo.chapterId;
                    }
                }
                UnitItemMoton learnMortonUnit = AppProxyHandle.GetLearningUnit();
                if (learnMortonUnit != null)
                {
                    MortonUnitChapter mortonUnitChapter = await this.AppProxyHandle.GetUnitChapter();
                    if (mortonUnitChapter == null)
                    {
                        return;
                    }

                    MortonUnitNode node = mortonUnitChapter.GetNodeById(nodeId);
                    if (node == null)
                    {
                        return;
                    }

                    bool canEnter = true;
                    int errCode = 0;
                    string errMsg = string.Empty;
                    bool isNeedPrerpareRes = CourseProxy.IsNeedPrepareRes(node);
                    bool isCache = File.Exists(Path.Combine(SandPathProvider.persistentDataPath, "cache.zip"));
                    UserUnitTime userUnitTime = AppProxyHandle.GetUserUnitTime();
                    string juid = userUnitTime.juid.ToString();
                    string classId = userUnitTime.classId.ToString();
                    string unitId = userUnitTime.unitId.ToString();
                    string arrId = userUnitTime.arrId.ToString();
                    string chapterGroup = userUnitTime.chapterGroup.ToString();
                    CourseArrangement courseArrangement = AppProxyHandle.GetCurArrangement().data;
                    Dictionary<int, MortonChapterNodeInfo> nodeDict = courseArrangement.currActualCourse.GetNodeDict();
                    if (nodeDict.TryGetValue(node.nodeId, out MortonChapterNodeInfo chapterNodeInfo))
                    {
                        juid = chapterNodeInfo.juId.ToString();
                        classId = chapterNodeInfo.classId.ToString();
                        unitId = chapterNodeInfo.unitId.ToString();
                        arrId = chapterNodeInfo.courseId.ToString();
                        chapterGroup = chapterNodeInfo.chapterGroup.ToString();
                    }

                    Dictionary<string, object> properties = new Dictionary<string, object>()
                    {
                        ["nodeFetch"] = isNeedPrerpareRes ? "0" : "1",
                        ["courseCache"] = isCache ? "1" : "0",
                        ["juid"] = juid,
                        ["classid"] = classId,
                        ["unitid"] = unitId,
                        ["arrid"] = arrId,
                        ["scratchtextid"] = courseArrangement.scratchTextId,
                        ["chaptergroup"] = chapterGroup,
                        ["start_enter_time"] = AppProxyHandle.GetStartEnterNodeTime(),
                        ["enter_success_time"] = TimeUtil.GetTimestampMillisecond()
                    };
                    SensorsDataAPI.Track(canEnter ? "course_Performance_enter" : "course_enter_error", properties);
                    WebAPI.Instance.TrackMorton3DClassNodePerformanceRequest(learnMortonUnit.classId, learnMortonUnit.unitId,
                        nodeId, canEnter, errCode, errMsg, isNeedPrerpareRes, CourseProxy.CourseFiles != null && CourseProxy.CourseFiles.LoadOnlyNeededRes);
                    
                    // 记录时间戳
                    AppProxyHandle.SetStartEnterNodeTime();
                }
            }
        }

        private int _courseId;
        private long _courseBeginTimestamp;
        private float _courseBeginTimeActivity;
        private static readonly string sceneSourceType = "scene";
        /// <summary>
        /// The learning events that carry a live quiz's fields: those of the scene and of the parts
        /// that make a node a live quiz (AppProxy.LiveCourseNodeIsQuizNode) and of its questions.
        /// </summary>
        private static readonly Dictionary<string, bool> uploadLiveMortonCourseQuizSourceTypes = new Dictionary<string, bool>
        {
            { sceneSourceType, true }, { "calculBoard", true }, { "question", true }, { "H5", true }, { "choiceQuestion", true }, { "liveWindow", true },
        };
        private int _chapterId;
        private UserOrderGrade _userOrderGrade;
        private int _courseCompleted;
        private AppProxy _appProxy;
        private CourseProxy _courseProxy;
        private UserCacheUtil _userCache;
        private UserCacheUtil _questUserCache;
        private LearningEventCacheUtil _userLearningEventCacheUtil;
        private int _lastNodeId;
        private string _lastNodeType;
        private int _lastSceneId;
        private long _currentSceneBeginTime;
        private int _currentNodeId;
        private EffectiveLearningPercentEventsCollector _elpEventCollector;

        private const uint DefaultHeartBeatReportInterval = 5;

        private int _unitFinish = 0;

        public int UnitCounter = 0;

        public NodesLearnPercentData nodesLearnPercent = new NodesLearnPercentData();

        public readonly Dictionary<int, UnitLearningInfo> OtherUnitsLearningInfo =
            new Dictionary<int, UnitLearningInfo>();

        public readonly List<string> OtherUnitVars = new List<string>();

        private string lastIdeMode = "";

        private JsonData _hardwareInfo = null;

        public UnitLearningInfo InitUnitLearningInfo { private set; get; }

        public UnitLearningInfo UnitLearningInfo { private set; get; }

        public ChapterLearningProcess ChapterLearningProcess
        {
            set { _chapterLearningProcess = value; }
            get
            {
                if (_chapterLearningProcess == null)
                {
                    _chapterLearningProcess = new ChapterLearningProcess();
                }

                return _chapterLearningProcess;
            }
        }

        public int CourseId
        {
            get => _courseId;
            set
            {
                _courseId = value;
                _courseBeginTimestamp = TimeUtil.GetTimestampMillisecond();
                _courseBeginTimeActivity = TimeUtil.GetActiveTimeSecond();
            }
        }

        public long CourseBeginTimestamp => _courseBeginTimestamp;

        public string ChapterSessionKey { get; private set; }

        public UserOrderGrade UserOrderGrade
        {
            get
            {
                if (_userOrderGrade == null)
                {
                    return UserOrderGrade.Default;
                }

                return _userOrderGrade;
            }
            set => _userOrderGrade = value;
        }
        public int ChapterId
        {
            get => _chapterId;
            set
            {
                if (_chapterId == value)
                {
                    return;
                }

                _chapterId = value;
                ChapterSessionKey = Guid.NewGuid().ToString();
                if (IsDebug || IsPreparingCourse)
                    return;
                if (_chapterId > 0)
                {
                    _unitFinish = UserCache.GetInt(BuildUserCacheKey("UnitFinish"), 0);
                }

                HasShownExp = false;
            }
        }

        public MortonUnitChapter ChapterData { get; set; }
        public string ChapterType { get; set; }
        
        public int UnitId
        {
            get => !IsDebug && AppProxyHandle.GetLearningUnit() != null ? AppProxyHandle.GetLearningUnit().unitId : -1;
        }

        public int LevelId
        {
            get => !IsDebug && AppProxyHandle.GetLearningUnit() != null ? AppProxyHandle.GetLearningUnit().levelId : -1;
        }

        public int ClassId
        {
            get => !IsDebug && AppProxyHandle.GetLearningUnit() != null ? AppProxyHandle.GetLearningUnit().classId : -1;
        }

        public int UnitType
        {
            get => !IsDebug && AppProxyHandle.GetLearningUnit() != null ? AppProxyHandle.GetLearningUnit().unitType : -1;
        }

        public string UnitContentType
        {
            get => !IsDebug && AppProxyHandle.GetLearningUnit() != null
                ? AppProxyHandle.GetLearningUnit().unitContentType
                : "-1";
        }

        public int UnitVersion
        {
            get => !IsDebug && AppProxyHandle.GetLearningUnit() != null
                ? AppProxyHandle.GetLearningUnit().unitVersion
                : -1;
        }

        

        public string TrackItemType { get; set; }

        public string ReferNodeUrl { get; set; }

        

        public List<string> NodePath { get; set; }


        public int UnitFinish
        {
            get => _unitFinish;
            set
            {
                if (IsDebug || IsPreparingCourse)
                    return;

                if (value > _unitFinish)
                {
                    WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_unit_finish", (JsonData)UnitId));
                    _unitFinish = value;
                    UserCache.SetInt(BuildUserCacheKey("UnitFinish"), value);
                }
            }
        }

        public bool CourseCompleted
        {
            get => _courseCompleted > 0;
            set
            {
                if (IsDebug || IsPreparingCourse)
                    return;
                _courseCompleted = value ? 1 : 0;
                UserCache.SetInt(BuildUserCacheKey("CourseCompleted"), _courseCompleted);
            }
        }


        public AppProxy AppProxyHandle
        {
            get =>
                _appProxy != null
                    ? _appProxy
                    : _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            set => _appProxy = value;
        }

        private CourseProxy CourseProxy
        {
            get => _courseProxy != null
                ? _courseProxy
                : _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
        }


        private UserCacheUtil UserCache
        {
            get
            {
                if (AppProxyHandle.QuestManager.IsInWeeklyQuest())
                {
                    if (_questUserCache == null)
                    {
                        UnitItemMoton currUnit = AppProxyHandle.GetLearningUnit();
                        string classStr = Path.DirectorySeparatorChar + $"class_{currUnit?.classId ?? 0}";
                        string unitStr = Path.DirectorySeparatorChar + $"unit_{currUnit?.unitId ?? 0}";
                        this._questUserCache = new UserCacheUtil(AppProxyHandle.UserId.ToString(),
                            $"morton3d/quest_{AppProxyHandle.QuestManager.CurrentWeeklyStudyQuest.Id}{classStr}{unitStr}");

                    }
                    return this._questUserCache;
                }
                else
                {
                    if (_userCache == null)
                    {
                        UnitItemMoton currUnit = AppProxyHandle.GetLearningUnit();
                        var classStr = Path.DirectorySeparatorChar + $"class_{currUnit?.classId ?? 0}";
                        var unitStr = Path.DirectorySeparatorChar + $"unit_{currUnit?.unitId ?? 0}";
                        _userCache = new UserCacheUtil(AppProxyHandle.UserId.ToString(), "morton3d" + classStr + unitStr);
                    }

                    return _userCache;
                }
            }
        }

        private LearningEventCacheUtil UserLearningEventCacheUtil
        {
            get
            {
                if (_userLearningEventCacheUtil == null && AppProxyHandle.UserId > 0)
                {
                    _userLearningEventCacheUtil =
                        new LearningEventCacheUtil(AppProxyHandle.UserId.ToString(), "learningEvent");
                }

                return _userLearningEventCacheUtil;
            }
        }

        public int CurrentNodeId
        {
            get => _currentNodeId;
            private set
            {
                if (_currentNodeId != value)
                {
                    _currentNodeId = value;
                    _currentSceneBeginTime = TimeUtil.GetTimestampMillisecond();
                }
            }
        }

        public int CurrentSceneId { get; private set; }
        public float ChapterStartTime = 0;
        public float SceneStartTime = 0;
        public long CurrentNodeBeginTime = 0;
        public int courseLoadTime = 0;
        
        public int CurrentCalculusId { get; private set; }
        public string CurrentCalculusKey { get; private set; }
        public int CurrentCalculusDifficulty { get; private set; }
        public bool IsDebug { get; set; } = false;
        public bool IsPreparingCourse => false;
        private string _appId
        {
            get
            {
                bool isOnline = true;
#if DEVELOPMENT_BUILD || UNITY_EDITOR
                isOnline = false;
#endif

                return isOnline ? "com.solvonor.mac.CyroVo" : "com.solvonor.mac.CodingApp";
            }
        }

        private readonly Dictionary<int, List<int>> _trackedError = new Dictionary<int, List<int>>();

        ChapterLearningProcess _chapterLearningProcess;

        private uint _heartBeatReportInterval = DefaultHeartBeatReportInterval;

        private uint HeartBeatReportInterval
        {
            get => _heartBeatReportInterval;
            set => _heartBeatReportInterval = Math.Max(DefaultHeartBeatReportInterval, value);
        }

        public int LeaveLearningStatus => _leaveLearningStatus;


        float _lastSendPerformanceTime = 0;
        private float _lastSendHeartBeatTime = 0;
        private float _lastSendLearningEventTime = 0;
        private float _hasWaitTime = 0;
        private readonly List<int> _fpsCollect = new List<int>();
        double _lastRecordTime = -1;
        int _lastFrameCount = -1;
        private List<int> _memCollect = new List<int>();
        int _lastMiddleMem = 0;
        private int _leaveLearningStatus = 0;

        Dictionary<int, LitJson.JsonData> draftDic = new Dictionary<int, LitJson.JsonData>();
        private IActionObject _actionObject = null;
        private IActionObject _lastActionObject = null;
        private bool _applicationPaused = false;
        private Queue<long> _delayQueue = new Queue<long>();
        public Examination lastExamination { get; set; }
        private float _lastSendQuestLearningEventTime = 0;
        private bool _sendingQuestLearningEvent = false;
        private float _hasQuestWaitTime = 0;
        private int _sendQuestRange = 10;
        private int _sendQuestTimeout = 20;
        private LearningEventCacheUtil _userQuestLearningEventCacheUtil;

        private bool _hasShownExp = false;
     
        public bool HasShownExp
        {
            get => _hasShownExp;
            set
            {
                _hasShownExp = value;
                IDEProxy.HasShownExp = value;
            }
        }

        public ExamDistributeData examDistributeData;
        public OfflineClassData offlineClassData = new OfflineClassData();
        public long currentRoundCalculBoardBeginTime = -1;
    }
}

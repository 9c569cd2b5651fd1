using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Text.RegularExpressions;
using LitJson;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Framework.App;
using Cysharp.Threading.Tasks;
using ScratchIDE.VM;
using VeryFS.Utilities.Log;
using UnityEngine.Events;
using VeryFS.Utilities.Async;
using System.Net.Http;


#if BEST_HTTP
using BestHTTP;
#endif



namespace Scripts.Hotfix
{
    /// <summary>
    /// 统一Web API接口。在线请求通过协程饿异步方式实现。
    /// </summary>
    public partial class WebAPI
    {

        private static WebAPI s_instance = null;

        private static readonly Regex RemoveNumSeg = new Regex("/\\d+(?=/|$)", RegexOptions.Compiled);

        /// <summary> 带错误码的异常消息 </summary>
        public partial struct WebAPIErrorData
        {
            /// <summary> 错误代码,比如401或404 </summary>
            public long errorcode;
            /// <summary> 错误信息，比如Invalid key or token or timestamp or verb path. (or both are empty), error 401 invalid auth header. </summary>
            public string error;

            public WebAPIErrorData(long errorcode, string error) : this()
            {
                this.errorcode = errorcode;
                this.error = error;
            }
        }

        // 用于问题缓存多久没回答自动调用加入server缓存多少道题
        /// <summary>
        /// 算式题目key position
        /// 用于问题缓存多久没回答自动调用加入server缓存多少道题
        /// </summary>
        public class CalculusKeyQuestion
        {
            public int questionId;
            public string recommendId;
            public long startTime;
            public long questionDuration;
            public int isRight;

            public JsonData ToJson()
            {
                var json = new JsonData();
                json["questionId"] = questionId;
                json["recommendId"] = recommendId;
                json["startTime"] = startTime;
                json["questionDuration"] = questionDuration;
                json["isRight"] =isRight;

                return json;
            }
        }
        /// <summary>
        /// 多算式题目key position
        /// </summary>
        public class RecommendExamQuestionParams
        {
            public long userId;
            public int classId;
            public int subjectId;
            public int ccId;
            public int templateId;
            public int courseLevel;
            public int unitSequence;
            public int courseId;
            public int unitId;
            public int chapterId;
            public int nodeId;
            public int sceneId;
            public string calculusKey;
            public string lastCalculusKey;

            public List<CalculusKeyQuestion> calculusKeyQuestions = new List<CalculusKeyQuestion>();

            public JsonData ToJson()
            {
                var json = new JsonData();

                json["userId"] = userId;
                json["classId"] = classId;
                json["subjectId"] = subjectId;
                json["courseCategoryId"] = ccId;
                json["templateId"] = templateId;
                json["courseLevel"] = courseLevel;
                json["unitSequence"] = unitSequence;
                json["courseId"] = courseId;
                json["unitId"] = unitId;
                json["chapterId"] = chapterId;
                json["nodeId"] = nodeId;
                json["sceneId"] = sceneId;
                json["calculusKey"] = calculusKey;
                json["lastCalculusKey"] = lastCalculusKey;

                JsonData calculusArray = new JsonData();
                calculusArray.SetJsonType(JsonType.Array);
                foreach (var calculusKeyQuestion in calculusKeyQuestions)
                {
                    calculusArray.Add(calculusKeyQuestion.ToJson());
                }


                json["calculusKeyQuestion"] = calculusArray;

                    
                return json;
            }
        }

        /// <summary>
        /// CPP错误码请求数据包
        /// </summary>
        public class CppErrorRequestData
        {
            /// <summary>
            /// 调用失败的错误码
            /// 0 成功
            /// 1 工程内找不到实体
            /// 2 API调用失败，超时或是接口返回错误
            /// 3 解析失败， 解析json数据失败或是转换回ts结构体失败
            /// 4 参数错误， 参数数量实例不对或是类型不对
            /// 5 不是photon player
            /// 6 template不支持
            /// </summary>
            public int errorCode = -1;
            /// <summary>
            /// 错误信息
            /// </summary>
            public string errorMsg = "";
            /// <summary>
            /// 附带数据
            /// </summary>
            public string data = "";
        }

        /// <summary>
        /// 当接口请求失败，是否记录失败时间，若不是真实延迟499 记录的是失败耗时-500
        /// </summary>
        public Action<long> RecordDelay = null;
        /// <summary>
        /// 错误码
        /// >0表示 success  
        /// </summary>
        public int errorCode = 0;
        public Dictionary<string, string> cookies = new Dictionary<string, string>();
        
        private bool _isQuitting = false;
        private bool _isQuitted = false;

        public FSTask GetOnlineStatus(string user, string[] targetUsers, JsonData myStatusInfos)
        {
            var logJsonData = new JsonData();
            logJsonData["user"] = user;
            logJsonData["myStatusInfos"] = myStatusInfos;
            logJsonData["targetUsers"] = ScratchValueUtil.CastListToJsonData<string>(targetUsers);
            
            var jsonData = new JsonData();

            return SendGetBusiOnlineStatus(user, targetUsers, myStatusInfos);
        }
        // 忘记 获取提示词
        public FSTask RequestProjectPromptConfig(
            long userId, int classId, int projectId, int unitId)
        {
            var logJsonData = new JsonData();

            var jsonData = new JsonData();

            return GetProjectPrompt(userId, classId, projectId, unitId);
        }
        
        /// <summary>
        /// 通知多端撤回消息
        /// </summary>
        /// <param name="replyMessageId"></param>
        /// <param name="sender"></param>
        /// <param name="targets"></param>
        /// <returns></returns>
        public FSTask SendRecallMessage(
            long replyMessageId,
            string sender,
            string[] targets)
        {
            var logJsonData = new JsonData();
            var jsonData = new JsonData();
            logJsonData["sender"] = sender;
            logJsonData["targets"] = ScratchValueUtil.CastListToJsonData<string>(targets);
            logJsonData["replyMessageId"] = replyMessageId;
            
            return default;
        }
        

        /// <summary>
        /// 发送指令
        ///     ☆☆☆ cmd已枚举
        /// </summary>
        /// <param name="replyMessageId"></param>
        /// <param name="sender"></param>
        /// <param name="targets"></param>
        /// <param name="cmdType"></param>
        /// <param name="ossUrl"></param>
        /// <param name="jsonUrl"></param>
        /// <param name="hasErrorCode"></param>
        /// <returns></returns>
        public FSTask SendCmdMessage(
            long replyMessageId,
            string sender,
            string[] targets,
            string cmdType,
            string ossUrl,
            string jsonUrl = null,
            int hasErrorCode = 0)
        {
            var logJsonData = new JsonData();


            var jsonData = new JsonData();
            logJsonData["replyMessageId"] = replyMessageId;
            logJsonData["sender"] = sender;
            logJsonData["targets"] = ScratchValueUtil.CastListToJsonData<string>(targets);
            logJsonData["cmdType"] = cmdType;
            logJsonData["ossUrl"] = ossUrl;
            if (jsonUrl != null)
            {
                logJsonData["jsonUrl"] = jsonUrl;
            }

            logJsonData["hasErrorCode"] = hasErrorCode;
            
            return default;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="targets"></param>
        /// <param name="msgBody"></param>
        /// <returns></returns>
        public async FSTask SendCmdMessage(
            string sender,
            string[] targets,
            JsonData msgBody)
        {
            var logJsonData = new JsonData();
            
            var jsonData = new JsonData();
            // A command message goes out as the other IM messages do (msgSend of the online class).
            var url = IMHost + "/im-business/v1/msgSend";
            jsonData["sender"] = sender;
            JsonData targetUsers = new JsonData();
            targetUsers.SetJsonType(JsonType.Array);
            foreach (var target in targets)
            {
                targetUsers.Add(target);
            }
            jsonData["receivers"] = targetUsers;
            jsonData["business"] = "online_class";
            jsonData["appId"] = "im-business";
            jsonData["msgBody"] = msgBody;

            var result = await HttpRequest.Instance.SendRequest(url, jsonData, "POST", true, "application/json", false,
                type: MsgBoxType.Loading);
            CommonResultHandler(result, url, false);
        }


        /// <summary>
        /// 知道师生是否在im 场控里面开始上下课，学生收否到课程在线课程。
        /// </summary>
        /// <returns></returns>
        /// 
        public FSTask RequestIMIdentity(long userId,
                                                          int teacherId,
                                                          int subjectId,
                                                          string imStatus = "stop")
        {
            var logJsonData = new JsonData();

            var jsonData = new JsonData();


            return GetTeacherIdentity(userId, teacherId, subjectId, imStatus);
        }

        /// <summary>
        /// 跳关
        /// endPointUrl = /activity/log-upload/v2/cmd/send
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="targets"></param>
        /// <param name="classInfo"></param>
        /// <param name="learningInfo"></param>
        /// <param name="replyMessageId"></param>
        /// <returns></returns>
        public FSTask SendSkipChallengeCmdMessage(
            string sender,
            string[] targets,
            string classInfo,
            LearningInfo learningInfo,
            long replyMessageId,
            int errorCode
            )
        {

            var logJsonData = new JsonData();

            var jsonData = new JsonData();


            return default;
        }
        
        
        /// <summary>
        ///  (课程设置) 根据周 版本 获取课程
        /// </summary>
        /// <param name="userId">当前登录用户唯一身份ID</param>
        /// <param name="classId">当前班级ID</param>
        /// <param name="subjectId">学科ID</param>
        /// <param name="templateId">课程模板ID</param>
        /// <param name="chapterIds">章节ID列表</param>
        public FSTask RequestUnitLearningProgress(
                long userId,
                int subjectId,
                int classId,
                int templateId,
                string[] sourceTypes,
                int[] unitIds,
                int[] chapterIds,
                bool reqOnErr,
                int tenantId = -1,
                bool extendLesson = false)
        {
            var logJsonData = new JsonData();
            var jsonData = new JsonData();
            return default;
        }

        /// <summary>
        /// 预设音视频接口
        /// </summary>
        /// <param name="classId">用户所在的班级ID</param>
        /// <param name="unitId">直通车中unit的Id</param>
        /// <param name="userId">A设备的用户ID</param>
        public FSTask RequestPresetVoiceAndVideo(int classId, int unitId, long userId)
        {
            var logJsonData = new JsonData();

            var jsonData = new JsonData();


            return default;

        }

        /// <summary>
        /// 请求Unit信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="classId"></param>
        /// <param name="subjectId"></param>
        /// <param name="templateId"></param>
        /// <param name="unitId"></param>
        /// <param name="module">module: all/module API返回的体积可能会超过5MB，采用按模块拉取，具体参考下表; module则需要传，module all时不用传</param>
        /// <returns></returns>
        public FSTask RequestUnitLearningInfo(
                long userId,
                int subjectId,
                int classId,
                int templateId,
                int unitId,
                string versionKey,
                string module = "")
        {
            var jsonData = new JsonData();

            LitJson.JsonData logJsonData = new LitJson.JsonData();
            logJsonData["userId"] = userId;
            logJsonData["subjectId"] = subjectId;
            logJsonData["classId"] = classId;
            logJsonData["templateId"] = templateId;
            logJsonData["unitId"] = unitId;

            return default;
        }

        
        /// <summary>
        /// 查询某个单元的触发条件规则触发记录
        /// </summary>
        /// <param name="userId">用户id</param>
        /// <param name="unitId"> 单元id</param>
        /// <returns>如果为空，表示请求失败</returns>
        public FSTask RequestRuleFiredRecord(
            long userId,
            int unitId)
        {
            var jsonData = new JsonData();


            LitJson.JsonData logJsonData = new LitJson.JsonData();
            logJsonData["userId"] = userId;
            logJsonData["unitId"] = unitId;
            
            return RetrievalRuleFiredRecord(userId, unitId);
        }

        
        
        /// <summary>
        /// 查询某个单元的全局变量
        /// </summary>
        /// <param name="userId">用户id</param>
        /// <param name="unitId"> 单元id</param>
        /// <returns>如果为空，表示请求失败，变量结构请查询接口文档，下面会拿到Dictionary数据结构</returns>
        public FSTask RequestRuleNodeVars(
            long userId,
            int unitId)
        {
            var jsonData = new JsonData();
            
            LitJson.JsonData logJsonData = new LitJson.JsonData();
            logJsonData["userId"] = userId;
            logJsonData["unitId"] = unitId;
            
            return RetrievalRuleNodeVars(userId, unitId);
        }
        
        
        /// <summary>
        /// 查询章节/Unit状态
        /// starting：表示启动；finished：表示完成，ignored：表示丢弃
        /// </summary>
        /// <param name="userId">f</param>
        /// <param name="unitId">g</param>
        public FSTask RequestRuleLinkUnitStatus(long userId, int unitId)
        {
            var jsonData = new JsonData();
            
            LitJson.JsonData logJsonData = new LitJson.JsonData();
            logJsonData["userId"] = userId;
            logJsonData["unitId"] = unitId;
            
            return RetrievalRuleLinkUnitStatus(userId, unitId);
        }
        
        

        
        
        /// <summary>
        /// 保存条件变量
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="unitId"></param>
        /// <param name="nodeVarsJson"></param>



        /// <summary>
        /// A设备将干系人最新的麦克风权限信息上报后端
        /// </summary>
        /// <param name="_user">A确定机器ID,json后确保纯数字</param>
        /// <param name="_channel">频道</param>
        /// <param name="_appName">appName</param>
        /// <returns></returns>
        /// 
        public FSTask GetConnectMicphoneData(long _user, string _channel, string _appName= "onlineclass")
        {
            var logJsonData = new JsonData();

            var jsonData = new JsonData();


            return PostGetRtcToken(_user, _channel, _appName);
        }



        // 1. 接收到IM触发的请求，获取需要IM软互动脚本。RequestIMInteractionRule
        // 2. IM软互动触发上报，TriggerInteractionMessage 
        // 3. 请求课程锁屏数据。RequestLockScreenData

        /// <summary>
        /// 1. 接收到IM触发的请求，获取需要IM软互动脚本。
        /// </summary>
        /// <returns></returns>
        /// 
        public FSTask RequestIMInteractionRule(
                                    long userId,
                                    long teacherId,
                                    int subjectId,
                                    int templateId,
                                    int levelSequence,
                                    int unitSequnce,
                                    int unitId,
                                    int[] chapterIds)
        {

            var logJsonData = new JsonData();


            return IMGetTeachingAssistantInfo(userId, teacherId, subjectId, templateId, levelSequence, unitSequnce, unitId, chapterIds);
        }



        /// <summary>
        /// 2. IM软互动触发上报，
        /// </summary>
        /// <param name="body">
        /// userId 用户ID
        /// teacherId IM老师唯一code
        /// actionId 课程互动动作id
        /// appType app类型
        /// sessionId 老师IM sessionId
        /// type 上报类型：soft（软互动）、hard（硬互动）
        /// time 触发时间
        /// subjectId 学科id
        /// chargerType 当前使用服务
        /// teachingTemplate 教案模版
        /// templateId 课程模板ID
        /// unitSequnce 单元序号
        /// pgridId Unit ID
        /// levelSequence 级别序号
        /// chapterIds 章节ID
        /// </param>
        public  FSTask TriggerInteractionMessage(JsonData body)
        {
            var jsonData = new JsonData();

            return TriggerNotify(body);
        }

        /// <summary>
        ///  3.请求课程锁屏数据。
        /// </summary>
        /// <returns></returns>
        /// 
        public  FSTask RequestLockScreenData(int classId, int unitId)
        {

            var logJsonData = new JsonData();

            var jsonData = new JsonData();

            return default;
        }


        /// <summary>
        /// 请求获取课程试题列表
        /// </summary>
        public FSTask RequestExamDistributeData(long userId, int classId, int unitId, int chapterId, int nodeId)
        {
            var logJsonData = new JsonData();

            logJsonData["userId"] = userId;
            logJsonData["classId"] = classId;
            logJsonData["unitId"] = unitId;
            logJsonData["chapterId"] = chapterId;
            logJsonData["nodeId"] = nodeId;

            return default;
        }

        /// <summary>
        /// 考试数据分发
        /// </summary>
        /// <param name="classId">当前班级id</param>
        /// <param name="unitId">直通车中Unit的id</param>
        public FSTask RequestJumpToNodeData(int classId, int unitId, int chapterId, long teacherId)
        {
            var jsonData = new JsonData();


            var logJsonData = new JsonData();
            logJsonData["classId"] = classId;
            logJsonData["unitId"] = unitId;
            logJsonData["chapterId"] = chapterId;
            logJsonData["teacherId"] = teacherId;

            return default;
        }


        /// <summary>
        /// 查询临时预置信息接口 莫顿场景为了能被访问到的节点
        /// </summary>
        /// <param name="classId">班级id</param>
        /// <param name="unitId">单元id</param>
        public FSTask RequestDisabledMortonPromptIds(long userId, int classId, int unitId, int questionId)
        {
            var logJsonData = new JsonData();
            logJsonData["userId"] = userId;
            logJsonData["classId"] = classId;
            logJsonData["unitId"] = unitId;
            logJsonData["questionId"] = questionId;

            var jsonData = new JsonData();

            return TriggerCompleted(userId, classId, unitId, questionId);
        }


        /// <summary>
        /// 教案直通车策略触发统一接口
        /// </summary>
        public FSTask TriggerStrategy(
            long userId,
            int teacherId,
            int classId,
            int unitId,
            string action,
            Dictionary<string, string> extraParams = null,
            int nodeId = 0,
            string strategyUuid = null)
        {
            void logWarning(string content)
            {
                LogMan.Instance.Warning(Log.Event.Natural.Requests, content);
            }


            var logJsonData = new JsonData();
            logJsonData["userId"] = userId;
            logJsonData["teacherId"] = teacherId;
            logJsonData["classId"] = classId;
            logJsonData["unitId"] = unitId;
            logJsonData["action"] = action;
            logJsonData["nodeId"] = nodeId;

            return StrategyTrigger(userId, teacherId, classId, unitId, action, extraParams, nodeId, strategyUuid);
        }

                        
        /// <summary>
        /// 广播系统内部消息，此接口只在学生侧使用
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="userId"></param>
        /// <param name="nodeId"></param>
        /// <param name="unitId"></param>
        /// <param name="liveId"></param>
        /// <param name="questionStage"></param>
        /// <returns></returns>
        public FSTask TriggerLiveBroadcast(
            string uuid, long userId, int nodeId,int unitId, string liveId, int questionStage)
        {
            var jsonData = new JsonData();

            var logJsonData = new JsonData();
            logJsonData["uuid"] = uuid;
            logJsonData["userId"] = userId;
            logJsonData["nodeId"] = nodeId;
            logJsonData["unitId"] = unitId;
            logJsonData["liveId"] = liveId;
            logJsonData["questionStage"] = questionStage;
            
            return StrategyReportTrigger(uuid, userId, nodeId, unitId, liveId, questionStage);
        }
        
        
        /// <summary>
        /// 获取友链version String
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public FSTask RequestLinkTag(int classId, long userId)
        {
            var logJsonData = new JsonData();

            logJsonData["classId"] = classId;
            logJsonData["userId"] = userId;

            var jsonData = new JsonData();

            return TriggerLinkTag(classId, userId);
        }

        public FSTask RequestClassMasterVideo(int classId)
        {
            var jsonData = new JsonData();

            var logJsonData = new JsonData();
            logJsonData["classId"] = classId;
            
            return default;
        }

        private string _uploadUrl
        {
            get
            {
                return IsTesting ? $"https://log-api.testing.example/pangu3d-log-api/v1/log/report" : $"https://log-api.example/pangu3d-log-api/v1/log/report";
            }
        }
        
private async FSTask<bool> SendTrackDataAsync(JsonData _json)
        {
            var result = false;

            

            return result;
        }

        private bool enableU3DEventDebug = false;
        /// <summary>
        /// 上报埋点数据
        /// </summary>
        protected void InitTrackU3D()
        {
            BatchCommit();
        }

        private List<BatchItem> _pendingData = new List<BatchItem>();
        private List<BatchItem> _avaiableBatchItem = new List<BatchItem>();

        public void TrackU3D(JsonData eventJson)
        {
            JsonData trackJsonData = eventJson[0];
            trackJsonData["retry_times"] = 0;

            AddEventData(trackJsonData);
        }

        private void AddEventData(JsonData jsonData)
        {
            BatchItem batchItem = (_pendingData.Count > 0) ? (_pendingData[_pendingData.Count - 1]) : null;
            if (batchItem == null || batchItem.numItems == BatchItem.BatchCount)
            {
                if (_avaiableBatchItem.Count > 0)
                {
                    if (enableU3DEventDebug)
                    {
                        Debug.Log("[WebAPI]create batch item from queue");
                    }

                    batchItem = _avaiableBatchItem[0];
                    _avaiableBatchItem.RemoveAt(0);
                }
                else
                {
                    if (enableU3DEventDebug)
                    {
                        Debug.Log("[WebAPI]new batch item");
                    }
                    batchItem = new BatchItem();
                }

                _pendingData.Add(batchItem);
            }

            batchItem.AddItem(jsonData);

            if (enableU3DEventDebug)
            {
                Debug.Log("[WebAPI]Batch item add item, item count=" + batchItem.numItems);
            }
        }
        private async void BatchCommit()
        {
            _isQuitted = false;
            while (!_isQuitting || _pendingData.Count > 0)
            {
                if (_pendingData.Count > 0)
                {
                    BatchItem request = _pendingData[0];
                    _pendingData.RemoveAt(0);

                    bool result = await SendTrackDataAsync(request.Bundle());

                    if (result)
                    {
                        request.Clear();
                    }
                    else
                    {
                        var data = request.Pop();
                        while(data != null)
                        {
                            data["retry_times"] = (int)data["retry_times"] + 1;
                            AddEventData(data);
                            data = request.Pop();
                        }
                    }
                    _avaiableBatchItem.Add(request);
                }

                if (_isQuitting)
                {
                    await UnityAsyncExtensions.AsTask(new UnityEngine.WaitForEndOfFrame());
                }
                else
                {
                    await UnityAsyncExtensions.AsTask(new UnityEngine.WaitForSeconds(2));
                }
            }
            _isQuitted = true;
        }

        /// <summary>
        /// 用以整合一些的埋点，当向cpp传数据时一次性传过去而不是一个个传，以规避cpp与unity跨平台通信的开销
        /// </summary>
        private class BatchItem
        {
            public const int BatchCount = 10;
            public int numItems => items.Count;

            private List<JsonData> items = new List<JsonData>();

            public void AddItem(JsonData jsonData)
            {
                items.Add(jsonData);
            }

            public JsonData Bundle()
            {
                var arrayJsonData = new JsonData();
                for (int i = 0; i < items.Count; i++)
                {
                    arrayJsonData.Add(items[i]);
                }
                return arrayJsonData;
            }

            public JsonData Pop()
            {
                if (items.Count > 0)
                {
                    var data = items[0];
                    items.RemoveAt(0);
                    return data;
                }

                return null;
            }

            public void Clear()
            {
                items.Clear();
            }
        }


        public FSTask ForceSendAllTrackDataAsync()
        {
            var jsonData = new JsonData();


            return default;
        }
    } // end of class WebAPI
} // end of namespace

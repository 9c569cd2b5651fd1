#if UNITY_DEV
#define USE_TIMER_DEBUG
#endif
using System;
using System.Text;
using FairyGUI;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.AI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.FSS;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Tools;
using VeryFS.Utilities.Async;
using VeryFS.Utilities.Extension;
using static Common;
using StringBuilder = System.Text.StringBuilder;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        public async FSTask<string> RequestLiveRoomUserConfig(string _roomId,string _groupId)
        {
            try
            {
                WebAPI webAPI = WebAPI.Instance;
                await webAPI.RequestLiveRoomUserConfig(UserId, _roomId, _groupId);
                if (webAPI.errorCode == 0)
                {
                    var data = webAPI.requestedData["data"];
                    if (data != null && data.ContainsKey("config"))
                    {
                        var config = data["config"];

                        LiveUserConfig.UserConfig.Clear();

                        foreach (string key in config.Keys)
                        {
                            if(!LiveUserConfig.UserConfig.ContainsKey(key))
                            {
                                LiveUserConfig.UserConfig.Add(key, config[key]);
                            }
                        }
                    }

                    //是否有rtc数据
                    var RtcData = webAPI.requestedData["data"];
                    if(RtcData != null && RtcData.ContainsKey("rtcType"))
                    {
                        var rtcType = RtcData.ReadString("rtcType","");
                        if(rtcType == "ShengWang")
                        {
                            LivePlayerManager.Instance.StudentRtcType = eStudentRtcType.eStudentRtcType_Agora;
                        }
                        else if(rtcType == "Tencent")
                        {
                            LivePlayerManager.Instance.StudentRtcType = eStudentRtcType.eStudentRtcType_Tencent;
                        }
                        else
                        {
                            UnityEngine.Debug.LogFormat("没有rtcType数据1");
                            return "请求直播数据失败：没有rtcType";
                        }
                        
                        RtcAppKey = RtcData["tokens"]["video"][0].ReadString("appKey","");
                        RtcToken = RtcData["tokens"]["video"][0].ReadString("token","");
                        UnityEngine.Debug.LogFormat("RequestLiveRoomUserConfig RtcAppKey {0} RtcToken received: {1}", RtcAppKey, !string.IsNullOrEmpty(RtcToken));
                    }else if(RtcData != null && !RtcData.ContainsKey("rtcType"))
                    {
                        LivePlayerManager.Instance.StudentRtcType = eStudentRtcType.eStudentRtcType_Agora;
                        UnityEngine.Debug.LogFormat("没有rtcType数据 用声网");
                    }

                    //聊天发送间隔
                    if (RtcData != null && RtcData.ContainsKey("config"))
                    {
                        var config = RtcData["config"];
                        if (config != null)
                        {
                            if (config.ContainsKey("dabanxiaozu_send_chat_interval_second"))
                            {
                                LiveDataChat.s_DaBanXiaoZuSendChatIntervalSecond = config.ReadInt("dabanxiaozu_send_chat_interval_second", 5);
                            }
                            if(config.ContainsKey("defaule_send_chat_interval_second"))
                            {
                                LiveDataChat.s_DefaultSendChatIntervalSecond = config.ReadInt("defaule_send_chat_interval_second", 3);
                            }
                        }
                    }

                    UnityEngine.Debug.LogFormat("使用RTC {0}", LivePlayerManager.Instance.StudentRtcType);
                }
                else
                {
                    Debug.LogErrorFormat("RequestLiveRoomUserConfig errorCode: {0} msg: {1}", webAPI.errorCode, webAPI.errorMsg);
                    return string.Format("请求直播数据失败：{0} {1}", webAPI.errorCode, webAPI.errorMsg);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("RequestLiveRoomUserConfig exception: {0}", e.Message);
                return string.Format("请求直播数据失败：{0}", e.Message);
            }
            return null;
        }

        public async FSTask RequestLiveStickerConfig()
        {
            try
            {
                Debug.LogFormat("拉取视频贴花数据");
                await WebAPI.Instance.RequestLiveStickerConfig();
                if (WebAPI.Instance.errorCode == 0 && WebAPI.Instance.requestedData.ContainsKey("data"))
                {
                    m_agora_sticker_zip_url = WebAPI.Instance.requestedData["data"].ReadString("stickerZipUrl", "");
                    m_tencent_sticker_zip_url = WebAPI.Instance.requestedData["data"].ReadString("tencentStickerZipUrl", "");
                    LiveStickerStudentData.LoadConfigs(WebAPI.Instance.requestedData["data"]["list"]);
                }
                else
                {
                    UnityEngine.Debug.LogWarningFormat("没有视频贴花数据");
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("RequestLiveStickerConfig error {0} {1}", e.ToString(), e.StackTrace);
            }
        }

        public async FSTask RequestLiveQuestionData(long _userId, string _scene, int _unitId, int _subjectId, int _templateId, int _classId, int _levelSequence, int _unitSequence, int _liveType, int _courseCategoryId)
        {
            try
            {
                if (_liveType == 0 && RequestQuestionCount > 0)
                {
                    return;
                }
                RequestQuestionCount++;
                UnityEngine.Debug.LogFormat("RequestQuestionData");
                WebAPI webAPI = WebAPI.Instance;
                LiveQuestionData = null;
                await webAPI.RequestNewQuestionData(_userId, _scene, _unitId, _subjectId, _templateId, _classId, _levelSequence, _unitSequence, _liveType, _courseCategoryId);
                if (webAPI.errorCode == 0)
                {
                    var allQuestionnairesData = webAPI.requestedData["data"];
                    if (allQuestionnairesData != null && allQuestionnairesData["questionnaires"].Count > 0)
                    {
                        m_send_question_data = new LiveCourseInfo();
                        m_send_question_data.unitId = _unitId;
                        m_send_question_data.subject = _subjectId;
                        m_send_question_data.templateId = _templateId;
                        m_send_question_data.classId = _classId;
                        m_send_question_data.courseLevel = _levelSequence;
                        m_send_question_data.unitSequence = _unitSequence;
                        m_send_question_data.courseCategoryId = _courseCategoryId;
                        if (_scene == "live")
                        {
                            LiveQuestionData = allQuestionnairesData;
                        }
                        else
                        {
                            Facade.SendNotification("EVENT_QUESTION_SHOW", allQuestionnairesData);
                        }
                    }
                }
                else
                {
                    UnityEngine.Debug.LogErrorFormat("[{0}] RequestLiveQuestionData errorCode: {1}", Name, webAPI.errorCode);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("[{0}] RequestLiveQuestionData exception: {1}", Name, e.ToString());
            }
        }
        public async FSTask<string> GetTeacherIntroVideo(int classId, int unitSequence, int courseLevel)
        {
            try
            {
                if (classId == 0)
                    return string.Empty;

                WebAPI webAPI = WebAPI.Instance;
                await webAPI.GetTeacherIntroVideo(classId, unitSequence, courseLevel);
                if (webAPI.errorCode == 0 && webAPI.requestedData != null)
                {
                    var data = webAPI.requestedData["data"];
                    if (data != null && data.ContainsKey("videoUrl") && data["videoUrl"] != null)
                    {
                        return data["videoUrl"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"GetTeacherIntroVideo exception: {e}");
            }
            return string.Empty;
        }
        public async FSTask RequestGotGiftInfo()
        {
            LiveDataChat chatData = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.Chat);
            string url = $"{WebAPI.Instance.roomHost}/live-service/v1/users/{UserId}/room/{CurLiveClassInfo.liveId}/redenvelope";
            try
            {
                using (UnityWebRequest request = HttpRequest.Instance.GetRequest(url))
                {
                    await request.SendWebRequest().AsTask();
                    if (request.result == UnityWebRequest.Result.Success)
                    {
                        string res = request.downloadHandler.text;
                        JsonData jsonData = JsonMapper.ToObject(res);

                        int errcode = (int)jsonData["errcode"];
                        if (errcode == 0)
                        {
                            JsonData red_envelope = jsonData["data"];
                            if (red_envelope != null && red_envelope.IsArray)
                            {
                                chatData.Chat.GotGiftIds.Clear();
                                for (int i = 0; i < red_envelope.Count; ++i)
                                {
                                    string redPacketId = red_envelope[i].ToString();
                                    chatData.Chat.GotGiftIds.Add(redPacketId);
                                }
                            }
                        }
                        else
                        {
                            HotLog.Error("RequestGotGiftInfo error with code: " + errcode);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HotLog.Error("RequestGotGiftInfo error: " + e.Message);
                throw e;
            }
        }

        public async FSTask RequestBtcCourseData()
        {
            LiveCourseInfo courseInfo = CurLiveClassInfo.courseInfo;
            //课程结束之后再请求
            if (CurLiveClassInfo.liveOverGoBtcClass)
            {
                try
                {
                    WebAPI webAPI = WebAPI.Instance;

                    m_LiveOverGoBtcLessonData = null;
                    await webAPI.RequestBtcCourseData(UserId, courseInfo.classId, courseInfo.templateId, courseInfo.courseLevel, courseInfo.unitSequence);
                    if (webAPI.errorCode == 0)
                    {
                        JsonData all_data = webAPI.requestedData["data"];
                        if (all_data != null && all_data.IsArray && all_data.Count > 0)
                        {
                            JsonData max_id_log = null;
                            long max_id = -1;
                            for (int i = 0; i < all_data.Count; ++i)
                            {
                                JsonData logData = all_data[i];
                                long userExtendedLogId = logData.ReadLong("userExtendedLogId", 0);
                                if (userExtendedLogId > max_id)
                                {
                                    max_id = userExtendedLogId;
                                    max_id_log = logData;
                                }

                            }

                            if (max_id_log != null)
                            {
                                LessonData data = new LessonData();
                                data.id = max_id_log.ReadInt("extendedLessonId", 0);
                                data.unitId = max_id_log.ReadInt("unitId", 0);
                                data.classId = max_id_log.ReadInt("classId", 0);
                                data.categoryId = max_id_log.ReadInt("categoryId", 0);
                                data.subjectId = max_id_log.ReadInt("subjectId", 0);
                                data.relatedCourseLevel = max_id_log.ReadInt("relatedCourseLevel", 0);
                                data.relatedUnitSequence = max_id_log.ReadInt("relatedUnitSequence", 0);
                                data.relatedTemplateId = max_id_log.ReadInt("templateId", 0);
                                m_LiveOverGoBtcLessonData = data;

                                //请求课程解锁数据
                                await RequestUnitUnlockInfo(data);
                            }
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogErrorFormat($"RequestBtcCourseData errorCode: {webAPI.errorCode}");
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogErrorFormat("RequestBtcCourseData exception: " + e.ToString());
                }
            }
        }

        public async FSTask RequestUnitUnlockInfo(LessonData data)
        {
            m_BtcCourseLocked = true; //初始化为不可直接上课

            int courseCategoryType = 1; //直播课程

            string url = $"{WebAPI.Instance.AipHostNew}/einstein-logic/uauth/v1/extended/lesson?userId={UserId}&subjectId={data.subjectId}&categoryType={courseCategoryType}&categoryId={data.categoryId}&extendedLessonId={data.id}&classId={data.classId}";
            try
            {
                using (UnityWebRequest request = HttpRequest.Instance.GetRequest(url))
                {
                    await request.SendWebRequest().AsTask();
                    if (request.result == UnityWebRequest.Result.Success)
                    {
                        string res = request.downloadHandler.text;
                        JsonData jsonData = JsonMapper.ToObject(res);

                        int errcode = (int)jsonData["errcode"];
                        if (errcode == 0)
                        {
                            JsonData jsonBase = jsonData["data"];
                            if (jsonBase != null)
                            {
                                if (jsonBase.ContainsKey("unitUser"))
                                {
                                    JsonData unitUser = jsonBase["unitUser"];
                                    if (unitUser != null)
                                    {
                                        m_BtcCourseLocked = unitUser.ReadBool("locked", true);
                                    }
                                }
                            }
                        }
                        else
                        {
                            HotLog.Error("RequestUnitUnlockInfo error with code: " + errcode);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HotLog.Error("RequestUnitUnlockInfo error: " + e.Message);
                throw e;
            }
        }

        public async FSTask<ClassInfo> GetClassInfo(int classId, bool reRequest = false)
        {
            if (!reRequest && _classInfo != null)
                return _classInfo;
            
            var url = $"/live-api/v1/crm/teacherInfo?classId={classId}";
            var response = await ViewTaskQueue.Instance.RequestAsync(url, WebAPI.Instance.ClassInfoHost);
            if (response.errorCode == 0)
            {
                _classInfo = new ClassInfo();
                var classInfo = response.data["classInfo"];
                _classInfo.classId = (int) classInfo["classId"];
                _classInfo.className = (string) classInfo["className"];
                _classInfo.teacherId = (int) classInfo["counselorId"];
                var teacherInfo = response.data["teacherInfo"];
                _classInfo.teacherNickName = (string) teacherInfo["nickname"];
                _classInfo.teacherAvatarUrl = (string) teacherInfo["avatarUrl"];
                _classInfo.termId = (int) classInfo["termId"];
                
                return _classInfo;
            }

            return null;
        }
    }
}

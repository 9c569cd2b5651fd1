#if UNITY_DEV
#define USE_TIMER_DEBUG
#endif
using System;
using System.Text;
using FairyGUI;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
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

    }
}

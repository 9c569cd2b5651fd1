/*
 * Handles AppProxy's live-room traffic: analytics labels for the live type and mode, a polled
 * current-question request and a gift-info request (each cut off by a one-second FairyGUI timer
 * after about six seconds), and chat-room or peer messages for votes, brushes, hand-ups and gifts
 * sent through LivePlayerManager. After a lesson it fetches unit unlock info, using
 * CurLiveClassInfo, ClassId, TimeKeyWord, m_LiveOverGoBtcLessonData and m_BtcCourseLocked, which
 * the "go to btc" getters also read. It also plays broadcast strategy audio for this student and
 * looks up the student's nickname for it. InitLog hooks a per-frame check that uploads zipped logs
 * once EnableLogUpload is on. Per-session texture caches and two course data endpoints finish the
 * file.
 */
using UnityEngine;
using LitJson;
using FairyGUI;
using UnityEngine.Networking;
using System.Net.Sockets;
using System;
using System.Collections.Generic;
using System.IO;
using Storage;
using Spine.Unity;
using Common;
using System.Threading;
using System.IO.Compression;
using System.Linq;
using SensorsAnalytics;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BestHTTP;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>The class whose live lessons are asked for; 0 until known (then the current live class's).</summary>
        public int ClassId;

        /// <summary>The timer that polls for the live question (null while none runs).</summary>
        private FairyGUI.TimerCallback LastPollingQuestionTimer;

        /// <summary>
        /// Turns the class's btype into a tracking label. DaBan is the only type that also looks at
        /// another flag: DaBan with isBigClassLive false yields "xiaoban_class_live", and with it
        /// true yields "daban_class_live". Any type not listed, including ChuTi or ChangGui, yields
        /// "none".
        /// </summary>
        public string _getLiveTypeTrackName(LiveClassInfo _info)
        {

            eLiveType _type = _info.btype;

            switch (_type)
            {
                case eLiveType.XiangMu:
                    return "project_live";;
                case eLiveType.JieDuan:
                    return "stage_live";
                case eLiveType.KaiYing:
                    return "start_class_live";
                case eLiveType.JieYing:
                    return "end_class_live";
                case eLiveType.SaiShi:
                    return "compete_live";
                case eLiveType.KeQian:
                    return "before_class_live";
                case eLiveType.XiaoZao:
                    return "stove_class_live";
                case eLiveType.DaBan:
                    return _info.isBigClassLive ? "daban_class_live" : "xiaoban_class_live";
                case eLiveType.JianMianHui:
                    return "meeting_live";
                default:
                    return "none";
            }

        }

        /// <summary>
        /// The order of checks decides the label. A class flagged both big-class and adaptive
        /// returns "daban", because the big-class test comes first. An adaptive class splits on
        /// isSmallClassUp30p into "zishiying_100" or "zishiying_30". Every other class falls
        /// through to "small_30".
        /// </summary>
        string _getLiveModeTrackName(LiveClassInfo _info)
        {

            if (_info.isBigClassLive)
            {

                return "daban";

            }

            if (_info.isAdaptSmallClassLive)
            {

                return _info.isSmallClassUp30p ? "zishiying_100" : "zishiying_30";

            }

            return "small_30";

        }

        /// <summary>
        /// Returns one of two fixed app ids, chosen only by WebAPI.IsTesting, so the test switch
        /// also decides which Agora app id the RTC side is given.
        /// </summary>
        public string GetAgoraAppId()
        {
            return WebAPI.IsTesting ? "YOUR_AGORA_TEST_APP_ID" : "YOUR_AGORA_APP_ID";
        }

        /// <summary>
        /// The result is true only when CheckIsLiveHardwareEncode is set and the stored
        /// "LiveHardwareEncode" pref equals 1. The pref defaults to 1, so a device that never saved
        /// it is enabled. A stored 0, or any other value such as 2, disables it. The log line is
        /// written on every call, whichever branch runs.
        /// </summary>
        public bool IsLiveHardwareEncode()
        {
            if (CheckIsLiveHardwareEncode)
            {
                var hardwareEncodeSetting = PlayerPrefs.GetInt("LiveHardwareEncode", 1); //设置测试后台默认开启
                if (hardwareEncodeSetting == 1)
                {
                    Debug.Log("开启直播硬件解码");
                }
                else
                {
                    Debug.Log("关闭直播硬件解码");
                }
                return hardwareEncodeSetting == 1;
            }
            else
            {
                Debug.Log("关闭直播硬件解码");
                return false;
            }
        }

        /// <summary>
        /// Asks the middle host for the current live question and reports the outcome through
        /// REQUEST_QUESTION_DETAIL: the grade as a float on success, null on a timeout or an empty
        /// response. In cache mode with stored LiveModeInfo it hands the whole job to
        /// RequestQuestionDataV2 and returns. The BEHAVIOR_COLLECT notification at the end runs
        /// after a finished or failed request, but not after the early returns.
        /// </summary>
        public async FSTask RequestQuestionData(long _userId, string _scene, int _unitId, int _subjectId, int _templateId, int _classId, int _levelSequence, int _unitSequence, int _liveType, int _courseCategoryId)
        {
            try
            {
                if (WebAPI.IsUsingCache && mAppLocalStorageUtil.IsExistsData(InternalStoragePath.LIVE_MODE_INFO, "LiveModeInfo"))
                {
                    await RequestQuestionDataV2(_userId, _scene, _unitId, _subjectId, _templateId, _classId, _levelSequence, _unitSequence, _liveType, _courseCategoryId);
                    return;
                }
                // Throttle on real time since startup. If the last accepted call was at 100 s, a
                // call at 150 s returns silently and a call at 161 s proceeds. The timestamp is
                // stored before the request is sent, so a request that fails or times out still
                // blocks the next one for 60 s.
                if (Time.realtimeSinceStartup - lastRequestQuestionTime < 60)
                {
                    return;
                }
                lastRequestQuestionTime = Time.realtimeSinceStartup;

                // userId goes out as a string while the other ids stay numeric, and scene and
                // realScene both carry _scene.
                LitJson.JsonData _param = new LitJson.JsonData();
                _param["userId"] = _userId.ToString();
                _param["scene"] = _scene;
                _param["realScene"] = _scene;
                _param["unitId"] = _unitId;
                _param["subjectId"] = _subjectId;
                _param["templateId"] = _templateId;
                _param["classId"] = _classId;
                _param["level"] = _levelSequence;
                _param["unitSequence"] = _unitSequence;

                var _info = CurLiveClassInfo;

                // How liveType is chosen. When courseInfo exists its flags decide and the
                // _liveType argument is ignored: btclass is checked before teklass, then a
                // positive category id sends 11, and anything else sends ChangGui. Without
                // courseInfo, a nonzero _liveType is passed through unless classCategory is 2 or
                // 102, which forces JingPin. For example, _liveType 5 with classCategory 102 sends
                // JingPin. With no courseInfo and _liveType 0, ChangGui is sent.
                if (_info.courseInfo != null)
                {

                    if (_info.courseInfo.btclass)
                    {

                        _param["liveType"] = (int)LiveClassInfo.eLiveType.ChuTi;

                    }
                    else if (_info.courseInfo.teklass)
                    {

                        _param["liveType"] = (int)LiveClassInfo.eLiveType.Tek;

                    }
                    else if (_courseCategoryId > 0)
                    {

                        _param["liveType"] = 11;

                    }
                    else
                    {

                        _param["liveType"] = (int)LiveClassInfo.eLiveType.ChangGui;
                    }

                    UnityEngine.Debug.Log($"-------liveType--------:{_param["liveType"]}");

                }
                else if (_liveType != 0)
                {
                    _param["liveType"] = _liveType;
                    //填写精品课标记
                    if (_info.classCategory == 2 || _info.classCategory == 102)
                        _param["liveType"] = (int)LiveClassInfo.eLiveType.JingPin;
                    UnityEngine.Debug.Log($"-------liveType--------:{_param["liveType"]}");
                }
                else
                {
                    _param["liveType"] = (int)LiveClassInfo.eLiveType.ChangGui;
                }

                // super_params always carries grade and isCademyChallengeClassLive. The adaptive
                // small-class fields are added only for adaptive classes, with stageId only when
                // courseInfo exists, and isCoachLive is added only when it is true.
                LitJson.JsonData _super_params = new LitJson.JsonData();
                _super_params["grade"] = _info.gradeId;
                if (_info != null)
                {

                    if (_info.isAdaptSmallClassLive)
                    {

                        _super_params["isAdaptSmallClassLive"] = _info.isAdaptSmallClassLive;
                        _super_params["isSmallClassUp30p"] = _info.isSmallClassUp30p;
                        _super_params["unitId"] = _unitId;

                        if (_info.courseInfo != null)
                        {

                            _super_params["stageId"] = _info.courseInfo.stageId;

                        }

                    }

                    if (_info.isCoachLive)
                    {

                        _super_params["isCoachLive"] = _info.isCoachLive;

                    }

                    _super_params["isCademyChallengeClassLive"] = _info.isCademyChallengeClassLive;

                }

                _param["super_params"] = _super_params;

                var _url = $"{WebAPI.Instance.middleHost}live-question/burro/v1/fn/current-question";
                // cts is the only way the timeout can stop the await below. The timer closes over
                // it and over time.
                System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource();
                var request = HttpRequest.Instance.PostJsonRequestToUniTask(_url, _param.ToJson(), null, -1, false);
                float time = 0;
                // Timers.inst.Add with repeat 0 ticks every second until it is removed. time
                // reaches 6 on the sixth tick, and 6 > 5, so after roughly six seconds the
                // callback cancels the request, removes itself and sends REQUEST_QUESTION_DETAIL
                // with null. The handle is kept in LastPollingQuestionTimer so the normal path can
                // remove it.
                LastPollingQuestionTimer = Timers.inst.Add(1f, 0, (nt) =>
                {
                    time += 1f;
                    if (time > 5f)
                    {
                        cts.Cancel();
                        Timers.inst.Remove(nt);
                        //超时就停止本次请求
                        Facade.SendNotification(LiveRoomCommandName.REQUEST_QUESTION_DETAIL, null);
                    }

                });
                // AttachExternalCancellation ends the await when cts is cancelled. The
                // cancellation surfaces as an exception, which the catch below only logs, because
                // the timer has already sent the null notification.
                var response = await request.AttachExternalCancellation(cts.Token);
                // Removing the timer once the response arrives keeps a late tick from cancelling a
                // finished request or sending a second, null notification.
                Timers.inst.Remove(LastPollingQuestionTimer);
                if (response != null && response.m_Result != null)
                {
                    LitJson.JsonData rootData = response.m_Result;
                    // The whole response is saved under the QUESTION path as "QuestionInfo". The
                    // notification sent afterwards carries only the grade, not the question
                    // itself.
                    mAppLocalStorageUtil.UpdateData(InternalStoragePath.QUESTION, "QuestionInfo", rootData.ToJson());

                    BackGarvirixAudioDataSend();

                    //新加点刷新上衣次ui，避免show状态下，不刷新ui删除数据
                    if (BaseLiveView.Instance != null && BaseLiveView.Instance.IsShowExist)
                        Facade.SendNotification(LiveRoomCommandName.UPDATE_DIRECTOR_COMMAND_UI);

                    // The grade is read back out of the request's own super_params and cast to
                    // float, so listeners can tell success (a number) from failure (null).
                    Facade.SendNotification(LiveRoomCommandName.REQUEST_QUESTION_DETAIL, (float)_param["super_params"]["grade"]);
                }
                else
                {
                    Facade.SendNotification(LiveRoomCommandName.REQUEST_QUESTION_DETAIL, null);
                }

            }
            catch (Exception exception)
            {
                Debug.LogError(exception.Message);
            }

            Facade.SendNotification(ApplicationCommandName.BEHAVIOR_COLLECT, new object[] { BehaviorCollect.QuestionDataRefreshSuccess, null, true });

        }

        /// <summary>
        /// Fetches the collectible gift info from the room host and always answers with
        /// GOT_GIFT_INFO. With no roomHost it sends null at once. Otherwise it uses the same
        /// one-second timer pattern as the question request, which sends null after about six
        /// seconds. Unlike the question request, this method has no try/catch.
        /// </summary>
        public async FSTask RequestGotGiftInfo()
        {
            if (string.IsNullOrEmpty(WebAPI.Instance.roomHost))
            {
                Facade.SendNotification(LiveRoomCommandName.GOT_GIFT_INFO, null);
                return;
            }

            LitJson.JsonData _param = new LitJson.JsonData();

            _param["role"] = 2;
            _param["classModule"] = 0;

            var _url = $"{WebAPI.Instance.roomHost}/live-service/v2/gw/courseware/reward-gift?tag=collect";
            System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource();
            System.Threading.CancellationTokenSource socketCancellationTokenSource = new System.Threading.CancellationTokenSource();
            var request = HttpRequest.Instance.PostJsonRequestToUniTask(_url, _param.ToJson());
            float time = 0;
            // Same timeout rule as the question poll: the sixth tick pushes time above 5 and
            // cancels the request. socketCancellationTokenSource is cancelled here and again once
            // the response arrives.
            var giftTimer = Timers.inst.Add(1f, 0, (nt) =>
            {
                time += 1f;
                if (time > 5f)
                {
                    cts.Cancel();
                    socketCancellationTokenSource.Cancel();
                    Timers.inst.Remove(nt);
                    //超时就停止本次请求
                    Facade.SendNotification(LiveRoomCommandName.GOT_GIFT_INFO, null);
                }

            });
            var response = await request.AttachExternalCancellation(cts.Token);
            socketCancellationTokenSource.Cancel();
            Timers.inst.Remove(giftTimer);
            if (response != null && response.m_Result != null)
            {
                LitJson.JsonData rootData = response.m_Result;
                // The "data" field holds JSON as text, so it is read as a string and parsed again
                // before it is handed to listeners.
                string data = rootData.ReadString("data");
                Facade.SendNotification(LiveRoomCommandName.GOT_GIFT_INFO, JsonMapper.ToObject(data));
            }
            else
            {
                Facade.SendNotification(LiveRoomCommandName.GOT_GIFT_INFO, null);
            }
        }

        /// <summary>
        /// Builds a "collect" status message for msgId and sends it to the whole chat room. The
        /// message type is the numeric value 28, cast as it stands.
        /// </summary>
        public void SendGetGiftMsg(string msgId)
        {
            LitJson.JsonData _data = new LitJson.JsonData();
            _data["status"] = "collect";
            _data["msgId"] = msgId;
            _data["math"] = 0;
            _data["role"] = 1;

            LivePlayerManager.Instance.SendLiveMsg(ConversationType.CHATROOM, (MsgType)28, _data);
        }

        /// <summary>
        /// 发起投票
        /// </summary>
        /// <param name="voteId"></param>
        public void SendOpenVoteMsg(string voteId)
        {
            // Open and commit vote messages share type 16 and are told apart only by "status".
            LitJson.JsonData _data = new LitJson.JsonData();
            _data["status"] = "openVote";
            _data["voteId"] = voteId;

            LivePlayerManager.Instance.SendLiveMsg(ConversationType.CHATROOM, (MsgType)16, _data);
        }

        /// <summary>
        /// 投票
        /// </summary>
        /// <param name="voteId"></param>
        public void SendCommitVoteMsg(string voteId, List<int> answerIds)
        {
            // Each answer id is turned into a character by LiveVoteData.Int2Char and stored as a
            // one-character string, in the list's order. An empty list adds nothing to answers.
            LitJson.JsonData answers = new LitJson.JsonData();
            for (int i = 0; i < answerIds.Count; i++)
            {
                answers.Add(LiveVoteData.Int2Char(answerIds[i]).ToString());
            }

            LitJson.JsonData _data = new LitJson.JsonData();
            _data["status"] = "commitVote";
            _data["voteId"] = voteId;
            _data["answers"] = answers;

            LivePlayerManager.Instance.SendLiveMsg(ConversationType.CHATROOM, (MsgType)16, _data);
        }

        /// <summary>
        /// 获取投票结果
        /// </summary>
        /// <param name="voteId"></param>
        public void SendGetVoteDetailMsg(string voteId)
        {
            // The detail query nests its body under the key "16", the same number as the vote
            // message type, and always asks with page 5. It goes out as LIVEMESSAGE with the extra
            // flags this overload takes.
            JsonData _data = new LitJson.JsonData();
            _data["16"] = new JsonData();
            _data["16"]["page"] = 5;
            _data["16"]["voteId"] = voteId;

            LivePlayerManager.Instance.SendLiveMsg(ConversationType.CHATROOM, MsgType.LIVEMESSAGE, _data, "", false, "", true, true);
        }

        /// <summary>
        /// With authorize true the list holds one user. With authorize false nobody is added. The
        /// list is serialized to a JSON string and nested as text under
        /// config.authorizebrushesUsers, then sent peer-to-peer as Course_PPT.
        /// </summary>
        public void SendAuthorizeDrawMsg(bool authorize, string userId = "", string nickName = "")
        {
            LitJson.JsonData authorizebrushesUsersJsonData = new JsonData();
            if (authorize)
            {
                authorizebrushesUsersJsonData.Add(
                    new JsonData()
                    {
                        ["userId"] = userId,
                        ["nickName"] = nickName,
                    }
                );
            }

            LitJson.JsonData _data = new JsonData();
            _data["config"] = new JsonData();
            _data["config"]["authorizebrushesUsers"] = JsonMapper.ToJson(authorizebrushesUsersJsonData);
            LivePlayerManager.Instance.SendLiveMsg(ConversationType.P2P, MsgType.Course_PPT, _data);
        }

        /// <summary>
        /// Sends one brush event peer-to-peer as type 32. Position, operation, time and canvas size
        /// are always sent. MouseDown adds the brush style, MouseUp adds the full stroke data, and
        /// MouseDrag adds nothing more. Any other mouseStatus returns without sending. The
        /// editor-only log prints every argument.
        /// </summary>
        public void SendBrushMsg(string targetId, int mouseStatus, Vector2 pos, int operateType, int brushType = 0, int shapeType = 0, string brushColor = "", int brushSize = 0, long createTime = 0, string fullData = "", int canvasWidth = 0, int canvasHeight = 0)
        {
            if (UnityEngine.Application.isEditor)
            {
                Debug.Log($"SendBrushMsg {mouseStatus} {pos.x} {pos.y} {operateType} {brushType} {shapeType} {brushColor} {brushSize} {createTime} {fullData} {canvasWidth}*{canvasHeight}");
            }

            LitJson.JsonData brushData = new JsonData();
            brushData["MS"] = mouseStatus;
            brushData["X"] = pos.x;
            brushData["Y"] = pos.y;
            brushData["OT"] = operateType;
            brushData["CT"] = createTime;
            brushData["CW"] = canvasWidth;
            brushData["CH"] = canvasHeight;
            if (mouseStatus == (int)MouseStatus.MouseDown)
            {
                brushData["BT"] = brushType;
                brushData["ST"] = shapeType;
                brushData["BC"] = brushColor;
                brushData["BS"] = brushSize;
            }
            else if (mouseStatus == (int)MouseStatus.MouseDrag)
            {

            }
            else if (mouseStatus == (int)MouseStatus.MouseUp)
            {
                brushData["FD"] = fullData;
            }
            else { return; }
            bool flowControl = false;
            LivePlayerManager.Instance.SendC2CMessage(targetId, ConversationType.P2P, (MsgType)32, brushData, "", flowControl);
        }

        public void SendHandUpMsg(string id, string name, int times, bool quickHandUp)
        {
            // quickHandUp only changes the key under which the count is nested:
            // "quickHandUpUserStatus" or "handUpUserStatus".
            var statusStr = quickHandUp ? "quickHandUpUserStatus" : "handUpUserStatus";
            LitJson.JsonData _data = new LitJson.JsonData()
            {
                ["id"] = id,
                ["name"] = name,
                ["status"] = "partake",
                [statusStr] = new LitJson.JsonData()
                {
                    ["num"] = times,
                },
            };

            LivePlayerManager.Instance.SendLiveMsg(ConversationType.CHATROOM, (MsgType)33, _data);

            // After the chat-room send, the hand-up count is tracked as "over_raise_hand" under
            // the key "hande_number", spelled as the receiving side reads it.
            Dictionary<string, object> dic = BuildLiveTrackProperties();
            dic["hande_number"] = times;
            SensorsDataAPI.Track("over_raise_hand", dic);


        }

        /// <summary>
        /// Asks for the hand-up list in a single request nested under "33". unHandUpList is the
        /// inverse of handUp, so handUp true sends false. cursor is passed through unchanged.
        /// </summary>
        public void SendGetStudentHandUpInfoMsg(string name, string id, int cursor, bool handUp)
        {
            LitJson.JsonData _data = new LitJson.JsonData()
            {
                ["33"] = new LitJson.JsonData()
                {
                    ["id"] = id,
                    ["name"] = name,
                    ["cursor"] = cursor,
                    ["handUpParam"] = new LitJson.JsonData()
                    {
                        ["unHandUpList"] = !handUp,
                    }
                },
            };
            // Big-class rooms send to the chat room, and every other room sends peer-to-peer.
            ConversationType userType = CurLiveClassInfo.isBigClassLive ? ConversationType.CHATROOM : ConversationType.P2P;
            LivePlayerManager.Instance.SendLiveMsg(userType, MsgType.LIVEMESSAGE, _data);//一次性请求

        }

        public void SendChatShowMsg(string maskChatId)
        {
            LitJson.JsonData _data = new LitJson.JsonData();
            _data["status"] = "show";
            _data["id"] = maskChatId;
            LivePlayerManager.Instance.SendLiveMsg(ConversationType.CHATROOM, MsgType.OverChat, _data);
        }

        /// <summary>
        /// Allows the jump to the btc course only when all four conditions hold: class info exists,
        /// liveOverGoBtcClass is set, the lesson data has been fetched, and the course is not
        /// locked. The state is logged first so a refused jump can be traced.
        /// </summary>
        public bool LiveOverGoBtcCourse()
        {
            if (CurLiveClassInfo != null)
            {
                Debug.Log($"AppProxy LiveOverGoBtcCourse, liveOverGoBtcClass: {CurLiveClassInfo.liveOverGoBtcClass}, " +
                    $"LiveOverGoBtcLessonData: {m_LiveOverGoBtcLessonData != null}, BtcCourseLockStatus: {m_BtcCourseLocked}");
            }
            return CurLiveClassInfo != null && CurLiveClassInfo.liveOverGoBtcClass && m_LiveOverGoBtcLessonData != null && !m_BtcCourseLocked;
        }

        public LessonData GetLiveOverGoBtcLessonData()
        {
            // Uses the same gate without the data check, so a locked course or a class without the
            // flag yields null even when lesson data is stored.
            return (CurLiveClassInfo != null && CurLiveClassInfo.liveOverGoBtcClass && !m_BtcCourseLocked) ? m_LiveOverGoBtcLessonData : null;
        }

        public void ResetLiveOverGoBtcLessonData()
        {
            m_LiveOverGoBtcLessonData = null;
        }

        /// <summary>
        /// Passes null, so RequestUnitUnlockInfo uses the gated stored lesson when there is one and
        /// otherwise looks the class up by id.
        /// </summary>
        public async FSTask CheckNeedRequestBtcCourseData()
        {
            if (CurLiveClassInfo != null && CurLiveClassInfo.liveOverGoBtcClass)
            {
                await RequestUnitUnlockInfo(null);
            }
        }

        //请求单课解锁信息
        public async FSTask RequestUnitUnlockInfo(LessonData data)
        {
            // Without WebAPI or a roomHost nothing is requested and nothing is reported.
            if (WebAPI.Instance == null || string.IsNullOrEmpty(WebAPI.Instance.roomHost))
            {
                return;
            }

            // Two routes to the same unlock endpoint. With neither gated stored data nor an
            // argument, it asks by class id and may send dayStart. Otherwise it asks by the
            // lesson's classId and always sends a timestamp.
            if (GetLiveOverGoBtcLessonData() == null && data == null)
            {
                //玩游戏的时候去直播中的话
                var jsonData = new LitJson.JsonData();
                // ClassId is filled from CurLiveClassInfo only while it is 0. Once set, later
                // calls reuse it even if the live class changes.
                if (ClassId == 0)
                {
                    if (CurLiveClassInfo != null)
                    {
                        ClassId = CurLiveClassInfo.classId;  //体验课没有这个 classId
                    }
                    else
                    {
                        Debug.LogError("LiveOverGoBtcLessonData or LiveOverAIClassLessonData is nil，CurLiveClassInfo == nil");
                        return;
                    }
                }

                jsonData["classId"] = ClassId.ToString();
                // A negative TimeKeyWord sends a timestamp, taken from the class info or from
                // local time formatted yyyyMMddHHmm. Any other value is sent as dayStart, so
                // TimeKeyWord 3 sends "dayStart":"3" and no timestamp.
                if (TimeKeyWord < 0)
                {
                    jsonData["timestamp"] = CurLiveClassInfo == null ? System.DateTime.Now.ToString("yyyyMMddHHmm") : CurLiveClassInfo.timestamp;
                }
                else
                {
                    jsonData["dayStart"] = TimeKeyWord.ToString();
                }

                var rootData = await HttpRequest.Instance.PostJsonRequest(WebAPI.Instance.roomHost + "/live-service/v2/gw/courseware/unit-unlock-info", jsonData.ToJson());
                if (rootData == null)
                {
                    SymevexLogBehavior.Log_SymevexLog_Error("unit-unlock-info 请求失败");
                    return;
                }

                // "data" is JSON text. It is parsed a second time, and a failed parse logs and
                // stops before the success handler.
                var realData = rootData.ReadString("data");
                var jsonObject = LitJson.JsonMapper.ToObject(realData) as LitJson.JsonData;
                if (jsonObject == null)
                {
                    SymevexLogBehavior.Log_SymevexLog_Error("unit-unlock-info json解析失败");
                    return;
                }

                // dayStart is passed on only when it was sent, and an empty string is passed
                // otherwise. classId goes as the JsonData string built above.
                await _requestUnitUnlockInfoSuccess(jsonObject, TimeKeyWord < 0 ? "" : jsonData["dayStart"], jsonData["classId"]);
            }
            else
            {
                //直播中,，现在是一课结束的时候去请求

                //这里存的是最近的一课的数据，接下来这里会更新最近三课的状态，但是LiveOverGoBtcLessonData可以作为判断是否需要弹跳的条件
                var lessonData = (data == null ? GetLiveOverGoBtcLessonData() : data);
                // The argument takes precedence over the stored lesson. Reaching here with neither
                // means the gate changed between the two reads, so the error is logged and the
                // method stops.
                if (lessonData == null)
                {
                    SymevexLogBehavior.Log_SymevexLog_Error("上一课的课程数据应该存在");
                    return;
                }

                var jsonData = new LitJson.JsonData();
                jsonData["classId"] = lessonData.classId.ToString();
                // This route ignores TimeKeyWord and always sends a timestamp, which is why an
                // empty dayStart is passed on below.
                jsonData["timestamp"] = CurLiveClassInfo == null ? DateTime.Now.ToString("yyyyMMddHHmm") : CurLiveClassInfo.timestamp;
                var rootData = await HttpRequest.Instance.PostJsonRequest(WebAPI.Instance.roomHost + "/live-service/v2/gw/courseware/unit-unlock-info", jsonData.ToJson());
                if (rootData == null)
                {
                    SymevexLogBehavior.Log_SymevexLog_Error("unit-unlock-info 请求失败,据说服务器配置了一下问题");
                    return;
                }

                var realData = rootData.ReadString("data");
                var jsonObject = LitJson.JsonMapper.ToObject(realData) as LitJson.JsonData;
                if (jsonObject == null)
                {
                    SymevexLogBehavior.Log_SymevexLog_Error("unit-unlock-info json解析失败,据说服务器配置了一下问题");
                    return;
                }

                await _requestUnitUnlockInfoSuccess(jsonObject, "", jsonData["classId"]);
            }
        }


        /// <summary>
        /// PPT场景触发广播主导教学策略
        /// </summary>
        public void UpdateBroadcastStrategy(Msg msg, JsonData expand)
        {
            // Acts only in live, non-recorded classes, and only for a "triggerPlay" status with a
            // non-empty strategyUuids array.
            if (CurLiveClassInfo == null) return;
            if (CurLiveClassInfo.IsRecord) return;

            // status为"triggerPlay"时触发广播主导教学策略
            string status = expand.ReadString("status");
            if (status != "triggerPlay") return;

            // 获取策略UUID列表
            JsonData strategyUuids = expand.ContainsKey("strategyUuids") ? expand["strategyUuids"] : null;
            if (strategyUuids == null || !strategyUuids.IsArray || strategyUuids.Count <= 0) return;

            int nodeId = expand.ReadInt("nodeId");

            for (int i = 0; i < strategyUuids.Count; i++)
            {
                JsonData item = strategyUuids[i];
                // 检查该策略下是否包含当前学生
                JsonData userIds = item.ContainsKey("userIds") ? item["userIds"] : null;
                if (userIds == null || !userIds.IsArray || userIds.Count <= 0) continue;

                for (int j = 0; j < userIds.Count; j++)
                {
                    // Ids are compared as text, so numeric and string entries in userIds both
                    // match UserId.
                    string userIdStr = userIds[j].ToString();
                    if (userIdStr == UserId.ToString()) //匹配到该学生所在策略，播放音频
                    {
                        string uuid = item.ReadString("strategyUuid");

                        //type必须传"IM"播策略数字人语音
                        string type = "IM";
                        string content = item.ReadString("content");

                        //埋点-接受话术广播
                        Dictionary<string, object> dic = BuildLiveTrackProperties();
                        dic["question_id"] = nodeId;
                        dic["tactic_content"] = content;
                        SensorsDataAPI.Track("accept_tactic_broadcast", dic);

                        //策略音频播放
                        if (content.Contains("{nickname}"))
                        {
                            // A content with a "{nickname}" placeholder needs a name. Without a
                            // stored nickname it plays with "同学". With one it plays with the
                            // nickname, and the error callback replays it with "同学".
                            if (string.IsNullOrEmpty(UserWeChatName))
                            {
                                AudioStreamManager.Instance.Play(content, "同学", CurLiveClassInfo.userId.ToString(), type, null, null);
                            }
                            else
                            {
                                AudioStreamManager.Instance.Play(content, UserWeChatName, CurLiveClassInfo.userId.ToString(), type, (errorCode) =>
                                {
                                    AudioStreamManager.Instance.Play(content, "同学", CurLiveClassInfo.userId.ToString(), type, null, null);
                                }, null);
                            }
                        }
                        else
                        {
                            // Without the placeholder, the nickname is passed as it is, even when
                            // empty.
                            AudioStreamManager.Instance.Play(content, UserWeChatName, CurLiveClassInfo.userId.ToString(), type, null, null);
                        }

                        // break ends the scan of this strategy's userIds only. The outer loop goes
                        // on, so a student listed in two strategies hears both.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 学生微信昵称
        /// </summary>
        public string UserWeChatName { get; private set; }
        /// <summary>
        /// 获取学生微信昵称
        /// </summary>
        public async void RequestUserWeChatName()
        {
            // Runs as async void, so callers cannot await it, and errors are only logged. Recorded
            // playback or missing class info skips the lookup.
            if (CurLiveClassInfo == null)
                return;

            if (CurLiveClassInfo.IsRecord)
                return;

            // 按照接口要求传classId字段
            int classId = CurLiveClassInfo.courseInfo != null ? CurLiveClassInfo.courseInfo.classId : 0;
            classId = classId > 0 ? classId : CurLiveClassInfo.classId;

            string url = string.Format("{0}/live-service/v1/gwpub/strategy/name?userId={1}&classId={2}", WebAPI.Instance.roomHost, UserId, classId);
            try
            {
                var req = HttpRequest.Instance.GetRequest(url, null, "GET", "application/json");
                await req.SendWebRequest().AsTask();
                if (req.result == UnityWebRequest.Result.Success)
                {
                    string response = req.downloadHandler.text;
                    JsonData resData = JsonMapper.ToObject(response);
                    // A missing or non-integer errcode throws at this cast and lands in the catch.
                    // A nonzero code leaves the previous name unchanged.
                    int errcode = (int)resData["errcode"];
                    if (errcode == 0)
                    {
                        JsonData data = resData["data"];
                        // A null data object clears the name to empty, so the strategy audio falls
                        // back to "同学".
                        UserWeChatName = data != null ? data.ReadString("name") : string.Empty;
                        Debug.Log("RequestUserWeChatName success, name: " + UserWeChatName);
                    }
                    else
                    {
                        Debug.Log(string.Format("RequestUserWeChatName error with code: {0}", errcode));
                    }
                }
                req.Dispose();
            }
            catch (Exception e)
            {
                Debug.Log("RequestUserWeChatName error: " + e.Message);
            }
        }

        #region 日志上传

        /// <summary>
        /// Gates CheckUploadLog. InitLog turns it off, and only this class can turn it on.
        /// </summary>
        public bool EnableLogUpload { get; private set; }

        public void InitLog()
        {
            // The folder name uses UTC+8 clock time. A UTC time of 01:30:00 becomes 09-30-00 in
            // UserLogs/{UserId}/… .
            var now = System.DateTime.UtcNow;
            now = now.AddHours(8);
            var time = now.ToString("yyyy-MM-dd_HH-mm-ss");
            uploadPath = string.Format("UserLogs/{0}/{1}", UserId, time);
            // Each InitLog starts a new folder, and the zip names restart at Log_1.
            uploadSeq = 0;
            lastUploadTime = Time.realtimeSinceStartup;
            EnableLogUpload = false;

            // Removing before adding keeps a single subscription when InitLog runs more than once.
            AppModule.onUpdate -= CheckUploadLog;
            AppModule.onUpdate += CheckUploadLog;
        }

        /// <summary>
        /// Zips the text from LogHelper.Log into an in-memory archive with a single entry named
        /// playerLog. It returns null for an empty log or on any exception.
        /// </summary>
        byte[] GetLogContent()
        {
            try
            {
                string logContent = LogHelper.Log;

                if (!string.IsNullOrEmpty(logContent))
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // leaveOpen true keeps the MemoryStream usable after the archive is
                        // disposed. Disposing the archive is what finishes the zip, so ToArray
                        // must come after this block.
                        using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create,true))
                        {
                            var entry = archive.CreateEntry(playerLog);

                            using (var writer = new StreamWriter(entry.Open()))
                            {
                                writer.Write(logContent);
                            }
                        }
                        var fileBytes = stream.ToArray();
                        return fileBytes;
                    }
                }
                return null;
            }
            catch (Exception e) {
                Debug.LogError("GetLogContent Exception " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Runs as async void, so the caller does not wait for the upload. Every non-empty log
        /// bumps uploadSeq, giving Log_1.zip, Log_2.zip and so on under the same uploadPath.
        /// Nothing is sent when GetLogContent returns null.
        /// </summary>
        public async void UploadLog()
        {
            AppProxy appProxy = (AppProxy)(Facade.RetrieveProxy(Name));

            WebAPI api = WebAPI.Instance;
            var content = GetLogContent();

            if (content != null)
            {
                uploadSeq++;
                string fileName = "Log_" + uploadSeq + ".zip";

                var uploadUrl = await api.UploadToOss(appProxy.UserId, content, fileName, uploadPath,MultiCdnUpload.SceneId.Log);
                // Stamped again after the upload finishes, so the next interval counts from the
                // end of the upload.
                lastUploadTime = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// Runs every frame through AppModule.onUpdate. deltaTime accumulates, and the upload
        /// condition is tested only once checkTime passes 5 s. It uploads when uploadDuration has
        /// passed since the last upload, or when LogHelper has seen an error.
        /// </summary>
        public void CheckUploadLog()
        {
            if (EnableLogUpload)
            {
                checkTime += Time.deltaTime;
                if (checkTime > 5.0f)
                {
                    checkTime = 0;
                    if (Time.realtimeSinceStartup - lastUploadTime > uploadDuration || LogHelper.HasError)
                    {
                        // lastUploadTime is set before UploadLog starts, so the checks that run
                        // while the upload is still going do not start another one.
                        lastUploadTime = Time.realtimeSinceStartup;
                        UploadLog();
                    }
                }
            }
        }

        #endregion
        #region 每局暂存的数据
        /// <summary>
        /// Byte caches keep the first value stored for a key and ignore later adds. Any other
        /// TextureDataType does nothing.
        /// </summary>
        public void AddTexturesBytes(TextureDataType type, string key, byte[] value)
        {
            if (type == TextureDataType.textureBytes)
            {
                if (texturesBytes.ContainsKey(key) == false)
                {
                    texturesBytes.Add(key, value);
                }
            }
            else if (type == TextureDataType.bigTextureBytes)
            {
                if (bigTexturesBytes.ContainsKey(key) == false)
                {
                    bigTexturesBytes.Add(key, value);
                }
            }
        }
        /// <summary>
        /// Texture caches replace the stored asset when the key already exists. Types other than
        /// texture and bigTexture are ignored.
        /// </summary>
        public void AddTextures(TextureDataType type, string key, TextureAsset value)
        {
            if (type == TextureDataType.texture)
            {

                if (textures.ContainsKey(key) == false)
                {
                    textures.Add(key, value);
                }
                else
                {
                    textures[key] = value;
                }
            }
            else if (type == TextureDataType.bigTexture)
            {
                if (bigTextures.ContainsKey(key) == false)
                {
                    bigTextures.Add(key, value);
                }
                else
                {
                    bigTextures[key] = value;
                }
            }
        }
        /// <summary>
        /// Returns null for a missing key or for a type other than the two byte kinds.
        /// </summary>
        public byte[] GetTexturesBytes(TextureDataType type, string key)
        {
            if (type == TextureDataType.textureBytes)
            {
                if (texturesBytes.ContainsKey(key) == true)
                {
                    return texturesBytes[key];
                }
            }
            else if (type == TextureDataType.bigTextureBytes)
            {
                if (bigTexturesBytes.ContainsKey(key) == true)
                {
                    return bigTexturesBytes[key];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for a missing key or for a type other than the two texture kinds.
        /// </summary>
        public Storage.TextureAsset GetTexturesData(TextureDataType type, string key)
        {
            if (type == TextureDataType.texture)
            {
                if (textures.ContainsKey(key) == true)
                {
                    return textures[key];
                }
            }
            else if (type == TextureDataType.bigTexture)
            {
                if (bigTextures.ContainsKey(key) == true)
                {
                    return bigTextures[key];
                }
            }
            return null;
        }
        /// <summary>
        /// Disposes every cached TextureAsset in both maps and then clears all four dictionaries.
        /// The byte arrays are simply dropped.
        /// </summary>
        public void DestroyAllRoleImageData()
        {
            if (textures != null && textures.Count > 0)
            {
                foreach (KeyValuePair<string, Storage.TextureAsset> kvp in textures)
                {
                    kvp.Value.Dispose();
                }
            }
            textures.Clear();
            texturesBytes.Clear();

            if (bigTextures != null && bigTextures.Count > 0)
            {
                foreach (KeyValuePair<string, Storage.TextureAsset> kvp in bigTextures)
                {
                    kvp.Value.Dispose();
                }
            }
            bigTextures.Clear();
            bigTexturesBytes.Clear();
        }

        #endregion
        #region 数据接口
        public async FSTask<ClassInfo> GetClassInfoV2(int classId, bool reRequest = false)
        {
            // Sends the id as a small JSON body, so classId 42 sends {"id":42}. A null response
            // yields null, and otherwise the "data" text is read into ClassInfo.
            var rootData = await HttpRequest.Instance.GetRequest(WebAPI.Instance.roomHost + "/live-service/v2/gwpub/class/info", $"{{\"id\":{classId}}}");
            if (rootData == null)
            {
                return null;
            }
            string data = rootData.ReadString("data");
            return JsonSerializationExtension.ReadToClass<ClassInfo>(data, null);
        }

        public async FSTask<UnitItemDetailInfo> GetUnitItemDetailInfoV2(int subjectId, int templateId, int levelId, int unitId, int categoryId)
        {
            JsonData _info = new LitJson.JsonData();
            _info["subjectId"] = subjectId;
            _info["templateId"] = templateId;
            _info["levelId"] = levelId;
            _info["unitId"] = unitId;
            // categoryId is sent only when it is positive. A zero or negative value leaves the key
            // out of the request.
            if (categoryId > 0)
            {
                _info["categoryId"] = categoryId;
            }
            var _response = await HttpRequest.Instance.PostJsonRequest(WebAPI.Instance.roomHost + "/live-service/v2/gwpub/course/unit-item-fetch", _info.ToJson());
            if (null == _response)
            {
                return null;
            }
            // "data" is JSON text, read into UnitItemDetailInfo. A null response yields null.
            string _str = _response.ReadString("data");
            return JsonSerializationExtension.ReadToClass<UnitItemDetailInfo>(_str, null);
        }
        #endregion
    }
}

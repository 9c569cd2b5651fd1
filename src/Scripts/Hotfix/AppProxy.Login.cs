/*
 * Handles live-course quiz bookkeeping and the login and session flow for the app proxy. The
 * live-course helpers replay quiz messages cached per chapter and turn server strings into
 * checkpoint, question and status enums. They also build a branch tree from course config nodes
 * with a stack walk that registers every node in shared dictionaries. The login code turns WebAPI
 * results into LoginInfo, UserId and AccessToken, copies the token and id into PlayerPrefs under
 * both the normal and teacher-mode keys, writes CurUserData.json, then raises EVENT_LOGIN_RESULT
 * and sends analytics events. WebAPI.Instance holds the state of the last request (errorCode,
 * IsRequestCanceled, requestedData), so each result must be read right after its own await.
 */
using Spine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Scripts.Application.Models;
using Common;
using FairyGUI;
using Dravilix.Morton3D.Runtime;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CPP;
using Hotfix;
using LitJson;
using SensorsAnalytics;
using UnityEngine;
using VeryFS;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Framework.Runtime;
using static VeryFS.Framework.Runtime.UIModule;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using Console = System.Console;
using Debug = UnityEngine.Debug;
using OperatingSystem = System.OperatingSystem;
using Scripts.Hotfix.LiveCourseMorton;
using System.Linq;
using Platforms;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine.EventSystems;
/// <summary>
/// 应用代理，管理游戏的综合逻辑
/// </summary>
namespace Scripts.Hotfix
{
    using Application = UnityEngine.Application;

    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        #region LiveCourse

        /// <summary>
        /// Replays the quiz messages held for one chapter in list order. Each first tuple item is
        /// cast to LiveCourseCachedQuizMsgType, and the second item goes to the heartbeat or status
        /// handler. A chapter with no entry returns at once; unknown types are only logged.
        /// </summary>
        void LiveCourseProcessChachedQuizMsg(int chapterId)
        {
            if (!cachedLiveCourseQuizMsg.ContainsKey(chapterId))
                return;
            foreach (var msg in cachedLiveCourseQuizMsg[chapterId])
            {
                var type = (LiveCourseCachedQuizMsgType)msg.Item1;
                switch (type)
                {
                    case LiveCourseCachedQuizMsgType.Heartbeat:
                        LiveCourseDealQuizHeartBeat(msg.Item2);
                        break;
                    case LiveCourseCachedQuizMsgType.Status:
                        LiveCourseDealQuizStatus(msg.Item2);
                        break;
                    default:
                        Debug.Log($"[Live Course] Cahced quiz msgType: {type} is not implemented!");
                        break;
                }
            }
            // The key stays in the dictionary with an empty list, so a second call for this
            // chapter replays nothing instead of repeating the same messages.
            cachedLiveCourseQuizMsg[chapterId].Clear();
        }

        /// <summary>
        /// Students take the version from the current quiz node and fall back to an empty string
        /// when there is no node or no version. Anyone else gets MORTON_V3, or MORTON_V4_BIG_CLASS
        /// for a big class, stored as the enum's integer text.
        /// </summary>
        void LiveCourseInitLiveDataVersion(bool isBranch, bool isBigClass)
        {
            if (isStudent)
            {
                liveCourseDataVersion = currentQuizNode == null
                    || currentQuizNode.dataVersion == null ? "" : currentQuizNode.dataVersion;
            }
            else
            {
                var initVersion = LiveCourseMortonDataVersion.MORTON_V3;
                if (isBigClass)
                    initVersion = LiveCourseMortonDataVersion.MORTON_V4_BIG_CLASS;
                liveCourseDataVersion = ((int)initVersion).ToString();
            }
        }

        /// <summary>
        /// Overload that resolves the node against the chapter currently held in learningData.
        /// </summary>
        public (string skillName, string skillDesc, int skillStaminaConsume)
            LiveCourseGetNodeCheckPointInfo(int nodeId)
        {
            return LiveCourseGetNodeCheckPointInfo(learningData.chapterId, nodeId);
        }
        public (string skillName, string skillDesc, int skillStaminaConsume)
            LiveCourseGetNodeCheckPointInfo(int chapterId, int nodeId)
        {
            // Returns the stored (skillName, skillDesc, skillStaminaConsume) tuple, or ("", "", 0)
            // when the chapter or node has no entry, so callers never hit a missing-key exception.
            return LiveCourseHasNodeCheckPoint(chapterId, nodeId) ?
                allChaptersNodeCheckpointsDic[chapterId][nodeId]
                : ("", "", 0);
        }
        bool LiveCourseHasChapterCheckPoint(int chapterId)
        {
            return allChaptersNodeCheckpointsDic.ContainsKey(chapterId);
        }
        bool LiveCourseHasNodeCheckPoint(int chapterId, int nodeId)
        {
            // The chapter check runs first, so the inner lookup never indexes a chapter that is
            // missing from the outer dictionary.
            return LiveCourseHasChapterCheckPoint(chapterId)
                && allChaptersNodeCheckpointsDic[chapterId].ContainsKey(nodeId);
        }
        /// <summary>
        /// Maps exact, case-sensitive server strings to checkpoint types. Any other text, including
        /// null or different casing such as "ide", falls through to NONE.
        /// </summary>
        public LiveCourseCheckpointType LiveCourseConvertString2CheckpointType(string str)
        {
            switch (str)
            {
                case "IDE":
                    return LiveCourseCheckpointType.IDE;
                case "CLASS_EXAM":
                    return LiveCourseCheckpointType.CLASS_EXAM;
                case "NORMAL":
                    return LiveCourseCheckpointType.NORMAL;
                case "SUB_PROBLEMS_1_QUESTIONS":
                    return LiveCourseCheckpointType.SUB_PROBLEMS_1_QUESTIONS;
            }
            return LiveCourseCheckpointType.NONE;
        }
        LiveCourseCheckpointType LiveCourseGetNodeCheckPointType(int chapterId, int nodeId)
        {
            // The checkpoint type text is read from the skillDesc slot of the tuple, so a node
            // with no entry gives "" and therefore NONE.
            var skillInfo = LiveCourseGetNodeCheckPointInfo(chapterId, nodeId);
            return LiveCourseConvertString2CheckpointType(skillInfo.skillDesc);
        }

        private LiveCourseCheckpointType LiveCourseGetNodeCheckPointType(int nodeId)
            => LiveCourseGetNodeCheckPointType(learningData.chapterId, nodeId);

        /// <summary>
        /// Only "CHOICE" is recognised; every other string, null included, is reported as OTHERS.
        /// </summary>
        LiveCourseQestionType LiveCourseConvertString2QustionType(string str)
        {
            switch (str)
            {
                case "CHOICE":
                    return LiveCourseQestionType.CHOICE;
            }
            return LiveCourseQestionType.OTHERS;
        }

        LiveCourseQuizStatus LiveCourseConvertString2QuizStatus(string str)
        {
            // Both start variants and scene start map to InProgress, and the matching stop
            // variants map to Completed; any unlisted status text reads as Unstart.
            switch (str)
            {
                case "start":
                case "startBranch":
                case "startScene":
                    return LiveCourseQuizStatus.InProgress;
                case "stopBranch":
                case "stop":
                case "stopScene":
                    return LiveCourseQuizStatus.Completed;
            }
            return LiveCourseQuizStatus.Unstart;
        }

        /// <summary>
        /// The checks run in order and the first matching template type wins. Both Scratch template
        /// kinds give SCRATCH, and null or an unlisted type gives NONE.
        /// </summary>
        LiveCourseIDEType LiveCourseConvertTeamplate2IDEType(object t)
        {
            if (t == null) return LiveCourseIDEType.NONE;
            if (t is Scratch2DMortonQuestionTemplate) return LiveCourseIDEType.SCRATCH;
            if (t is HardwareScratchMortonQuestionTemplate) return LiveCourseIDEType.SCRATCH;
            if (t is PythonQuestionTemplate) return LiveCourseIDEType.PYTHON;
            if (t is CPPQuestionTemplate) return LiveCourseIDEType.CPP;
            if (t is RabbitRobotPythonTemplate) return LiveCourseIDEType.PYTHON_HARD;
            return LiveCourseIDEType.NONE;
        }

        /// <summary>
        /// Builds the branch tree depth-first with an explicit stack, so deep courses do not
        /// recurse. Every popped non-empty node gets one child per config child. A child that is an
        /// End node or matches endNode becomes an empty leaf that is never pushed, so the walk
        /// stops there; every other child is registered and pushed. A null root returns null.
        /// </summary>
        LiveCourseBranchNode CreateLiveCourseBranchRoot(int chapterId,
            Dravilix.Morton3D.Player.Config.CourseNode root,
            Dravilix.Morton3D.Player.Config.CourseNode endNode,
            List<List<Dravilix.Morton3D.Player.Config.CourseNode>> branches)
        {
            if (root == null) return null;
            var rootNodeType = LiveCourseGetNodeCheckPointType(chapterId, root.id);
            var rootNodeAnswer = GetLiveCourseNodeAnswer(chapterId, root.id);
            var rootNode = new LiveCourseBranchNode(chapterId, root, rootNodeType, rootNodeAnswer, branches);
            var q = new Stack<LiveCourseBranchNode>();
            q.Push(rootNode);
            LiveCourseBranchNode node = default;
            while (true)
            {
                if (!q.TryPop(out node))
                    break;
                // Empty leaves carry no config node, so expanding them would dereference a null
                // node.
                if (node.isEmpty)
                {//empty node
                    continue;
                }
                foreach (var childNode in node.node.children)
                {
                    // endNode may be null, in which case only End-type nodes close a branch.
                    if (childNode.nodeType == Dravilix.Morton3D.Player.Config.CourseNode.Type.End
                        || (endNode != null && childNode.id == endNode.id))
                    {
                        node.children.Add(new LiveCourseBranchNode(chapterId, null,
                            LiveCourseCheckpointType.NONE, null, node, rootNode));
                    }
                    else
                    {
                        var checkpintType = LiveCourseGetNodeCheckPointType(chapterId, childNode.id);
                        var childNodeAnswer = GetLiveCourseNodeAnswer(chapterId, childNode.id);
                        var newNode = new LiveCourseBranchNode(chapterId, childNode, checkpintType,
                            childNodeAnswer, node, rootNode);
                        // liveCourseBranchNodes is keyed by each branch node's key, so a later
                        // node with an equal key overwrites the earlier one.
                        liveCourseBranchNodes[newNode.key] = newNode;
                        node.children.Add(newNode);
                        q.Push(newNode);
                        // liveCourseAllNodesDic keeps only the first branch node created for a
                        // config id. When one course node is reachable along several paths, later
                        // copies are not stored here.
                        if (!liveCourseAllNodesDic.ContainsKey(childNode.id))
                        {
                            liveCourseAllNodesDic[childNode.id] = newNode;
                        }
                    }
                }
            }
            // The root is registered only after the walk. liveCourseAllNodesDic holds it only if
            // it also appeared as some node's child.
            liveCourseBranchNodes[rootNode.key] = rootNode;
            return rootNode;
        }

        /// <summary>
        /// Seeks the current quiz node's teacher video to the seconds elapsed since a recorded
        /// start. The start is kept in PlayerPrefs as
        /// "userId,liveId,chapterId,nodeId,startSeconds". A cached start is reused only when all
        /// four ids match and the class is not a recording; otherwise a new start is chosen and
        /// written.
        /// </summary>
        public void SetClassTeacherVideoProgress(bool fromStartQuiz = false)
        {
            LiveCourseNode node = GetLiveCourseNode(currentQuizNodeId);
            if (node == null)
                return;
            if (node.isCanPublishVideo)
            {
                var curTime = TimeUtil.GetTimestampSecond();
                long recordedVideoTime = 0;
                var cacheKey = "LiveCourse_StartVideoTime";
                var value = PlayerPrefs.GetString(cacheKey, "");
                bool needSetRecordedVideoTime = false;
                if (!string.IsNullOrEmpty(value))
                {
                    // A value that does not split into exactly five parts is ignored, so
                    // needSetRecordedVideoTime stays false and a fresh start overwrites it.
                    var valueArr = value.Split(',');
                    if(valueArr.Length == 5){
                        var cacheUserId = valueArr[0];
                        var cahceLiveId = valueArr[1];
                        var cacheChapterId = 0;
                        int.TryParse(valueArr[2], out cacheChapterId);
                        var cacheNodeId = 0;
                        int.TryParse(valueArr[3], out cacheNodeId);
                        long.TryParse(valueArr[4], out recordedVideoTime);

                        needSetRecordedVideoTime = !CurLiveClassInfo.IsRecord 
                            && cacheUserId == UserId.ToString() 
                            && cahceLiveId == CurLiveClassInfo.liveId
                            && cacheChapterId == node.chapterId
                            && cacheNodeId == node.node.id;
                    }
                }
                // 在首次进入视频节点开始教学时就做了标记，所以刷新页面进来是不会被进入的
                if (!needSetRecordedVideoTime)
                {
                    //如果是从startQuiz调用后，比较一下老师进来视频播放时点startQuiz之前记录的时间和启动时间，如果老师是点startQuiz之前进的，则开始值以老师教学为准
                    bool useTeacherEnterTime = true;
                    // When called while starting the quiz, the answer's startTime is used only if
                    // the teacher entered the room at or before it. A later EnterLiveTime makes
                    // useTeacherEnterTime false, and the current time is taken instead.
                    if (fromStartQuiz)
                    {
                        LiveDataRoomStatus roomStatus = LivePlayerManager.Instance.GetLiveData<LiveDataRoomStatus>(MsgType.RoomStatus, true);
                        useTeacherEnterTime = node.liveCourseNodeAnswer != null
                            && !(roomStatus.EnterLiveTime > node.liveCourseNodeAnswer.startTime);
                    }
                    // Worked example: answer startTime is 1000, curTime is 1030 and the teacher
                    // entered at 990, so 1000 is recorded and the video seeks to 30 seconds.
                    recordedVideoTime = useTeacherEnterTime && node.liveCourseNodeAnswer != null ? node.liveCourseNodeAnswer.startTime : curTime;
                    value = $"{UserId},{CurLiveClassInfo.liveId},{node.chapterId},{node.node.id},{recordedVideoTime}";
                    PlayerPrefs.SetString(cacheKey, value);
                }
                else
                {
                    // With a matching cache, the later of the cached start and the answer's
                    // startTime wins. For example, a cached 1000 and a startTime of 1020 give
                    // 1020.
                    if (node.liveCourseNodeAnswer != null)
                    {
                        recordedVideoTime = Math.Max(recordedVideoTime,
                            node.liveCourseNodeAnswer.startTime);
                    }
                }
                // A recording always plays from zero, because the start is reset to now after any
                // cached or computed value.
                if (CurLiveClassInfo.IsRecord)
                {
                    recordedVideoTime = curTime;
                }
                // The value is clamped at 0, so a recorded start later than now never gives a
                // negative seek.
                var startVideoTime = Mathf.Max((int)(curTime - recordedVideoTime), 0);
                if (node.soVideo != null)
                {
                    node.soVideo.SetVideoSeek(startVideoTime);
                }

                // Exposure is tracked only when a new start was written, so reopening a node that
                // reuses the cached start does not count a second exposure.
                if (!needSetRecordedVideoTime && !CurLiveClassInfo.IsRecord)
                {
                    Dictionary<string, object> props = BuildLiveTrackProperties();
                    props["button"] = "exposure";
                    SensorsAnalytics.SensorsDataAPI.Track("teacher_video_exposure", props);
                }
            }
        }

        public void ReplayVideo()
        {
            // Replays only when the stage's VideoPlayer element is a NewVideoPlayerElement; the
            // null-conditional call skips an element without a player.
            if (AVGStage.Instance.GetElement("VideoPlayer", true) is NewVideoPlayerElement videoPlayerElement)
            {
                videoPlayerElement.VideoPlayer?.Replay();
            }
        }

        #endregion

        #region ClassStudent

        #endregion

        #region Platforms

        /// <summary>
        /// Creates the bridge on first access and returns the same instance afterwards.
        /// </summary>
        public Platforms.PlatformBridge PlatformBridge
        {
            get {
                if (platformBridge == null)
                {
                    platformBridge = new Platforms.PlatformBridge();
                }

                return platformBridge;
            }
        }

        #endregion

        #region 登陆

        /// <summary>
        /// 登陆信息
        /// </summary>
        public LoginInfo LoginInfo { get; private set; }

        public User UserInfo
        {
            get
            {
                // Returns null until a LoginInfo has been set by a login or DoAccessLogin.
                if (LoginInfo != null)
                {
                    return LoginInfo.user;
                }
                return null;
            }
        }

        /// <summary>
        /// 用户Id
        /// </summary>
        public long UserId
        {
            get { return userid; }
            // Setting a positive id also logs that id into the analytics library; zero or negative
            // ids are stored without that call.
            private set
            {
                userid = value;
                if (userid > 0)
                {
                    SensorsDataAPI.Login(userid.ToString());
                }
            }
        }



        
        /// <summary>
        /// 国家名字(授权登录失败时需要)
        /// </summary>
        public string CountryName { get; set; }

        /// <summary>
        /// 用户令牌
        /// </summary>
        public string AccessToken { get; private set; }


        /// <summary>
        /// 上一次手机登陆时的手机号码
        /// </summary>
        public string LastLoginPhone
        {
            // Returns null when the key was never written, which callers can tell apart from an
            // empty string stored earlier.
            get
            {
                if (PlayerPrefs.HasKey("LAST_LOGIN_PHONE"))
                {
                    var result = PlayerPrefs.GetString("LAST_LOGIN_PHONE", "");
                    return result;
                }
                return null;
            }
            set
            {
                PlayerPrefs.SetString("LAST_LOGIN_PHONE", value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// 是否是新用户
        /// </summary>
        public bool IsNewUser
        {
            // The flag is stored inverted: 0 means a new user and 1 means not. A missing key also
            // counts as new.
            get
            {
                if (PlayerPrefs.HasKey("PROTOCOL_SHOWN"))
                {
                    var result = PlayerPrefs.GetInt("PROTOCOL_SHOWN", 0);
                    return result == 0;
                }
                return true;
            }
            set { PlayerPrefs.SetInt("PROTOCOL_SHOWN", value ? 0 : 1); }
        }

        /// <summary>
        /// 是否同意协议
        /// </summary>
        public bool AgreeProtocol
        {
            // A missing key reads as not agreed, and only a stored 1 reads as agreed.
            get
            {
                if (PlayerPrefs.HasKey("PROTOCOL_AGREE"))
                {
                    var result = PlayerPrefs.GetInt("PROTOCOL_AGREE", 0);
                    return result == 1;
                }
                return false;
            }
            set { PlayerPrefs.SetInt("PROTOCOL_AGREE", value ? 1 : 0); }
        }

        public static bool IsChecking { get => isChecking; set => isChecking = value; }

        /// <summary>
        /// Phone login: shows the modal wait, awaits LoginAsync and lets ProcessLoginRes set
        /// success and hint. It then closes the wait, raises EVENT_LOGIN_RESULT with (succeed,
        /// hint) and runs onLoginResult. On the non-code path it first checks the result already
        /// held by WebAPI, and a cancelled request ends the flow there with failure and an empty
        /// hint. Hints set in that first check are replaced by ProcessLoginRes.
        /// </summary>
        public async void VerifyPhone(string phone, string authCode, bool isVerifyCode, string countryCode = "86")
        {
            UIModule.ShowModalWait();
            bool succeed = false;
            string hint = "";
            try
            {
                var api = WebAPI.Instance;

                if (!isVerifyCode)
                {
                    if (api.IsRequestCanceled)
                    {
                        UIModule.CloseModalWait();
                        SendNotification(EVENT_LOGIN_RESULT, false, "");
                        onLoginResult(false);
                        return;
                    }
                    // An error code of -2 and having no network both give LoginError1; any other
                    // nonzero code with a network gives LoginError2.
                    if (api.errorCode != 0)
                    {
                        if (api.errorCode == -2)
                        {
                            hint = I18NEx.Str("LoginError1");
                        }
                        else
                        {
                            if (Application.internetReachability == NetworkReachability.NotReachable)
                            {
                                hint = I18NEx.Str("LoginError1");
                            }
                            else
                            {
                                hint = I18NEx.Str("LoginError2");
                            }
                        }
                        Debug.LogFormat("Verify phone failed, errorCode: {0}, {1}",
                            api.errorCode, api.errorMsg);
                    }
                    else
                    {
                        // A zero or absent userId in the held response gives LoginError3.
                        long userId = api.requestedData.ReadLong("userId", 0);
                        if (userId == 0)
                        {
                            hint = I18NEx.Str("LoginError3");
                        }
                    }
                }



                await api.LoginAsync(phone, authCode, isVerifyCode, countryCode, GetExtraHeaders());
                var (res_success, res_hint) = ProcessLoginRes();
                succeed = res_success;
                hint = res_hint;



                // The phone is stored under LOGINPHONE only after a successful login.
                if (succeed)
                {
                    UtilityHelper.SetString(LOGINPHONE, phone);
                }
            }
            catch (Exception e)
            {
                // An exception from the request or from parsing is reported to listeners as
                // failure with LoginError3.
                Debug.Log("login fail " + e.Message);

                UIModule.CloseModalWait();

                hint = I18NEx.Str("LoginError3");
            }

            UIModule.CloseModalWait();

            SendNotification(EVENT_LOGIN_RESULT, succeed, hint);
            onLoginResult(succeed);

            // After a successful code login, the current CountryName is saved under
            // LOGINEDARECODEKEY.
            if (isVerifyCode && succeed)
            {
                UtilityHelper.SetString(LOGINEDARECODEKEY, this.CountryName);
            }
        }

        /// <summary>
        /// Fills the given dictionary in place with device and app fields for analytics. Memory is
        /// systemMemorySize divided by 1024, so 8192 becomes "8.0". The bridge memory and storage
        /// values are divided by 1024 three times, so 4294967296 becomes "4.0". If the bridge
        /// throws, the error is logged and keys not yet written stay absent.
        /// </summary>
        public void FillDeviceInfoPropertys(Dictionary<string, object> propertys)
        {
            propertys["product"] = TrackSettings.ProductName;
            propertys["platform"] = platform;
            propertys["os"] = os;
            propertys["os_version"] = osVersion;
            propertys["device_id"] = deviceId;
            propertys["client_version"] = AppDefines.AppVersion.ToString();
            propertys["model"] = SystemInfo.deviceModel;
            propertys["memory"] = (SystemInfo.systemMemorySize / 1024f).ToString("F1");
            propertys["graphic"] = "GPU: " + SystemInfo.graphicsDeviceName
                + " - " + SystemInfo.graphicsDeviceVendor
                + " - " + SystemInfo.graphicsDeviceVersion
                + " - " + SystemInfo.graphicsMemorySize.ToString() + "MB"
                + " - " + SystemInfo.maxTextureSize.ToString();
            propertys["cpu"] = SystemInfo.processorType;
            DeviceStateHelper.FillMicAndCamState(propertys);

            try
            {
                propertys["availableMemory"] = ((float)PlatformBridge.GetBridge().GetAvaiableMemorySize() / 1024 / 1024 / 1024).ToString("F1");
                propertys["totalStorage"] = ((float)PlatformBridge.GetBridge().GetTotalStorageSize() / 1024 / 1024 / 1024).ToString("F1");
                propertys["availableStorage"] = ((float)PlatformBridge.GetBridge().GetFreeStorageSize() / 1024 / 1024 / 1024).ToString("F1");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e.Message);
            }
        }

        /// <summary>
        /// A success sends the device-information and availability events and writes
        /// CurUserData.json. The login-result event is sent for success or failure unless the
        /// channel equals the default Channels value.
        /// </summary>
        void onLoginResult(bool isSucced)
        {
            if (isSucced == true)
            {
                UnityEngine.Debug.Log("onLoginResult " + isSucced.ToString());

                {
                    var props = BuildCommonTrackProperties(true);
                    FillDeviceInfoPropertys(props);
                    SensorsDataAPI.Track("coding_equipment_information", props);
                }

                {
                    var props = BuildCommonTrackProperties(true);
                    var reasons = new List<string>();
                    reasons.Add(getAvailableStatus());
                    props["reason"] = reasons.ToArray();
                    SensorsDataAPI.Track("coding_equipment_available_status", props);
                }

                _saveCurUserData();
            }


            if (!AppDefines.Channel.Equals(default(VeryFS.Framework.App.Channels)))
            {
                var props = BuildCommonTrackProperties(false);
                props["is_success"] = isSucced;
                SensorsDataAPI.Track("coding_app_login_result", props);
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins. An operating system name containing
        /// "xp" is unavailable. Memory of 2 GB or less is unavailable, and up to 3 GB is at risk. A
        /// GPU name containing "Adapter", or equal to the basic render driver, is at risk. For
        /// example, 3072 MB gives 3.0 and the at-risk memory result.
        /// </summary>
        string getAvailableStatus()
        {
            if (SystemInfo.operatingSystem.ToLower().Contains("xp"))
            {
                return "all-all-不可用-设备不可用(系统版本不支持)";
            }

            // 检查内存
            if (SystemInfo.systemMemorySize / 1024f <= 2)
            {
                return "all-all-不可用-设备不可用(内存不足)";
            }

            if (SystemInfo.systemMemorySize / 1024f <= 3)
            {
                return "all-all-有风险-设备有风险(内存不足)";
            }

            // GPU是否能获取
            if (SystemInfo.graphicsDeviceName.Contains("Adapter") || SystemInfo.graphicsDeviceName.Equals("Microsoft Basic Render Driver"))
            {
                return "all-all-有风险-设备有风险(检测不到GPU)";
            }

            return "all-all-可用-设备暂无问题";
        }

        (bool, string) ProcessLoginRes()
        {
            // Reads the response WebAPI holds after LoginAsync. Listed codes map to fixed hints,
            // or pass through the server's errorMsg when it is not empty. For other codes, no
            // network gives LoginError1; otherwise the server message is used, or LoginError2 when
            // it is empty. Code 0 parses "data" into a new LoginInfo, and OnAccessLogin stores the
            // session.
            var api = WebAPI.Instance;
            string msg = string.Empty;
            bool result = false;

            // A cancelled request returns failure with an empty hint, which VerifyPhone passes
            // straight to EVENT_LOGIN_RESULT.
            if (api.IsRequestCanceled)
                return (false, "");

            if (api.errorCode != 0)
            {
                if (api.errorCode == 1015)
                {
                    msg = I18NEx.Str("LoginError4");

                }
                else if (api.errorCode == 9210)
                {
                    msg = I18NEx.Str("LoginError5");
                }
                else if (api.errorCode == -2)
                {
                    msg = I18NEx.Str("LoginError1");
                }
                else if (api.errorCode == 1030 && !string.IsNullOrEmpty(api.errorMsg))
                {
                    msg = api.errorMsg;
                }
                else if (api.errorCode == 2002 && !string.IsNullOrEmpty(api.errorMsg))
                {
                    msg = api.errorMsg;
                }
                else if (api.errorCode == 5100 && !string.IsNullOrWhiteSpace(api.errorMsg))
                {
                    msg = api.errorMsg;
                }
                else
                {
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        msg = I18NEx.Str("LoginError1");
                    }
                    else
                    {
                        msg = string.IsNullOrEmpty(api.errorMsg) ? I18NEx.Str("LoginError2") : api.errorMsg;
                    }
                }

                Debug.LogFormat("Verify phone failed, errorCode: {0}, {1}",
                    api.errorCode, api.errorMsg);
            }
            else
            {
                // LoginInfo is replaced before parsing, so a parse failure leaves a fresh unparsed
                // instance instead of the previous login's data.
                LoginInfo = new LoginInfo();
                var data = api.requestedData["data"];
                if (!LoginInfo.TryParse(data))
                {
                    HotLog.Error("Login 解析数据错误");
                    msg = I18NEx.Str("LoginError2");
                }
                else
                {
                    OnAccessLogin();

                    result = true;
                }
            }

            return (result, msg);

        }

        /// <summary>
        /// Sets the session from a given id and token without a server call, and resets LoginInfo
        /// to a new instance. With cacheLogin false nothing goes to PlayerPrefs or
        /// CurUserData.json, so the session lives only in memory.
        /// </summary>
        public void DoAccessLogin(long userId, string token, bool cacheLogin = true)
        {
            // Assigning UserId also triggers the analytics login for a positive id.
            UserId = userId;
            AccessToken = token;

            LoginInfo = new LoginInfo();

            WebAPI.Instance.Token = AccessToken;
            if (cacheLogin)
            {
                PlayerPrefs.SetString(TokenKey, AccessToken);
                PlayerPrefs.SetString(TeacherModeTokenKey, AccessToken);
                PlayerPrefs.SetString("USERID", UserId.ToString());
                PlayerPrefs.SetString(TeacherModeUserID, UserId.ToString());
                PlayerPrefs.Save();
                _saveCurUserData();
            }
        }

        /// <summary>
        /// Loads the arena config, syncs the CURRENT_UNIT key with the configured course id, then
        /// fetches a staff token for staffUserId. The token becomes the active session and is
        /// stored under the token and user id keys. Returns false on a request error, cancellation,
        /// null data, an empty token or any exception, and true otherwise.
        /// </summary>
        public async FSTask<bool> EnsureTeacherModeStaffAuth(long staffUserId = 1000000000001)
        {
            try
            {
                var resouceUrl = await SubjectArenaModule.Instance.LoadSubjectArenaResourceConfig();
                var curUnitDemoCourse = resouceUrl.IsArenaFinish.ReadInt("CurrentAssistantCourseID");
                int tempUnitDemoCourse = KeysProvider.KeyProvider.Instance.GetKeyIntValue(Providers.Key.CURRENT_UNIT); ;
                // A nonzero configured course id overrides both the static UnitDemoCourseId and
                // the stored key, and the change is saved to the user.
                if (curUnitDemoCourse != 0)
                {
                    SubjectArenaModule.UnitDemoCourseId = curUnitDemoCourse;
                    KeysProvider.KeyProvider.Instance.SetKey(Providers.Key.CURRENT_UNIT, curUnitDemoCourse);
                    UnclearProgressCacheHelper.SaveModificationToUser();
                }

                // tempUnitDemoCourse was read before the override above. A key that started at 0
                // is filled from the static id whenever that id is nonzero.
                if (tempUnitDemoCourse == 0 && SubjectArenaModule.UnitDemoCourseId != 0)
                {
                    Debug.Log(SubjectArenaModule.UnitDemoCourseId);
                    KeysProvider.KeyProvider.Instance.SetKey(Providers.Key.CURRENT_UNIT, SubjectArenaModule.UnitDemoCourseId);
                    UnclearProgressCacheHelper.SaveModificationToUser();
                }

                var staffUserUIDApi = WebAPI.Instance;
                await staffUserUIDApi.GetMortonStaffTokenAsync(staffUserId);
                if (staffUserUIDApi.errorCode != 0 || staffUserUIDApi.IsRequestCanceled || staffUserUIDApi.requestedData == null)
                {
                    return false;
                }
                var data = staffUserUIDApi.requestedData["data"];
                if (data == null)
                {
                    return false;
                }
                string token = data.ReadString("token");
                if (string.IsNullOrEmpty(token))
                {
                    return false;
                }
                PlayerPrefs.SetString(AppProxy.TokenKey, token);
                PlayerPrefs.SetString(AppProxy.TeacherModeTokenKey, token);
                PlayerPrefs.SetString("USERID", staffUserId.ToString());
                PlayerPrefs.SetString(AppProxy.TeacherModeUserID, staffUserId.ToString());
                staffUserUIDApi.Token = token;
                AppProxy.Instance.AccessToken = token;
                AppProxy.Instance.UserId = staffUserId;
                FreeshoppingModule.Instance.GetMemberRightInfo();
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.Log(exception);
                return false;
            }
            return true;
        }

        void OnAccessLogin()
        {
            // Applies a parsed LoginInfo. It keeps the previous LastLoginPhone when the new phone
            // is empty, sets UserId and AccessToken, and points WebAPI at the token. It stores
            // token and id under both normal and teacher-mode keys, then writes CurUserData.json
            // and requests the agreement.
            string lastPhone = LoginInfo.user.phoneNumber;
            if (!string.IsNullOrEmpty(lastPhone))
                LastLoginPhone = lastPhone;
            HotLog.Debug("phoneNumber" + LoginInfo.user.phoneNumber);
            UserId = LoginInfo.user.id;
            AccessToken = LoginInfo.token;

            WebAPI.Instance.Token = AccessToken;
            PlayerPrefs.SetString(TokenKey, AccessToken);
            PlayerPrefs.SetString(TeacherModeTokenKey, AccessToken);
            PlayerPrefs.SetString("USERID", UserId.ToString());
            PlayerPrefs.SetString(TeacherModeUserID, UserId.ToString());
            PlayerPrefs.Save();
            _saveCurUserData();
            RequestAgreement();
        }

        /// <summary>
        /// Returns quietly when offline. errorCode is reset first, so a stale code from an earlier
        /// request cannot trigger the risk prompt. Codes 401, 9450 or 5100 after the check lead to
        /// HandleAccountRisk, and exceptions are only logged.
        /// </summary>
        public async Task ChckTonken()
        {
            try
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                    return;
                var api = WebAPI.Instance;
                api.errorCode = 0;
                await api.CheckToken(UserId.ToString(), api.Token );
                var errocode = api.errorCode;
                if (errocode == 401 ||
                    errocode == 9450 ||
                    errocode == 5100)
                {
                    await HandleAccountRisk();
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }

        }


        public async Task HandleAccountRisk()
        {
            // Only a dialog result of 0 logs out and returns to the login screen; any other result
            // leaves the session in place.
            int ret = await UIModule.MsgBox("提示", "检测到您的账号有风险，请重新登录", default(VeryFS.Framework.Runtime.MsgBoxType), "default");
            if (ret == 0)
            {
                Logout();
                UIUtil.NavigateLogin();
            }
        }

        /// <summary>
        /// Writes CurUserData.json to persistentDataPath with user id, client version and app id.
        /// On macOS and Windows it also writes the OS tag and the install folder with the app file
        /// name. Other platforms get only the first three fields, and errors are logged instead of
        /// thrown.
        /// </summary>
        public void _saveCurUserData()
        {
            string path = System.IO.Path.Combine(Application.persistentDataPath, "CurUserData.json");
            Debug.Log(path);
            try
            {
                JsonData json = new JsonData();
                json["UserId"] = UserId.ToString();
                json["X-Client-Version"] = AppDefines.AppVersion.ToString();
                json["X-AppID"] = MergeDefine.GetParams(GlobalSettings.AppName, Application.platform).Item1;
                if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
                {
                    json["X-AppOS"] = "darwin";
                    var p = Application.dataPath;
                    // Two cuts strip the last two path segments of dataPath, for example
                    // /Apps/Game.app/Contents becomes /Apps.
                    p = p.Substring(0, p.LastIndexOf('/'));
                    p = p.Substring(0, p.LastIndexOf('/'));
                    json["Path"] = p;
                    json["App"] = Application.productName + ".app";
                }
                else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                {
                    if (VeryFS.Framework.App.DeviceInfo.Is32Bit)
                        json["X-AppOS"] = "win32";
                    else
                        json["X-AppOS"] = "win64";
                    var p = Application.dataPath;
                    // One cut strips the data folder, for example C:/Game/Game_Data becomes
                    // C:/Game.
                    p = p.Substring(0, p.LastIndexOf('/'));
                    json["Path"] = p;
                    json["App"] = Application.productName + ".exe";
                }
                System.IO.File.WriteAllText(path, json.ToJson().ConvertUnicodeToUtf8());
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
        }
        /// <summary>
        /// Exchanges the current AccessToken for a new one. Cancellation,
        /// PROTO_ERROR_FAILED_TIMEOUT, PROTO_ERROR_NEED_LOGIN, PROTO_ERROR_OUTLINE and
        /// PROTO_ERROR_PROPHET_NOT_ALLOWED return false and leave stored tokens unchanged. Every
        /// other code reads data.token, stores it under both token keys and returns true. Any
        /// exception returns false.
        /// </summary>
        public async FSTask<bool> ChanageToken()
        {


            try
            {
                var api = WebAPI.Instance;
                api.errorCode = 0;
                // IsWXNumber is cleared before the request, so it is false whatever the outcome.
                WXLoginModify.IsWXNumber = false;
                await api.ChangeTokenAsync(this.AccessToken);
                if (api.IsRequestCanceled)
                    return false;
                var errocode = api.errorCode;
                if (errocode == WebAPI.PROTO_ERROR_FAILED_TIMEOUT)
                    return false;


                if (errocode == WebAPI.PROTO_ERROR_NEED_LOGIN ||
                    errocode == WebAPI.PROTO_ERROR_OUTLINE)
                {
                    return false;
                }
                else if (errocode == WebAPI.PROTO_ERROR_PROPHET_NOT_ALLOWED)
                {
                    return false;
                }
                else
                {
                    var data = api.requestedData.ReadJson("data");
                    var token = data.ReadString("token");
                    PlayerPrefs.SetString(TokenKey, token);
                    PlayerPrefs.SetString(TeacherModeTokenKey, token);
                    PlayerPrefs.Save();
                    WebAPI.Instance.Token = token;
                    return true;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                return false;
            }
        }

        /// <summary>
        /// With changeToken false the stored session is accepted as is. A failed refresh logs out
        /// and reports LoginError6. In both cases EVENT_LOGIN_RESULT and onLoginResult run exactly
        /// once.
        /// </summary>
        public async void VerfyUser(bool changeToken = true)
        {
            bool succeed = false;
            if (changeToken)
            {
                succeed = await ChanageToken();
            }
            else
            {
                succeed = true;
            }

            if(!succeed)
            {
                Logout();

                SendNotification(EVENT_LOGIN_RESULT, false, I18NEx.Str("LoginError6"));
                onLoginResult(false);
                return;
            }

            SendNotification(EVENT_LOGIN_RESULT, true, "");
            onLoginResult(true);
        }

        /// <summary>
        /// Kept between calls, so the verification window is created only on the first call and
        /// reshown afterwards.
        /// </summary>
        FairyGUI.Window _verifyMediator;
        /// <summary>
        /// 显示人机校验
        /// </summary>
        async FSTask<int> ShowVerifyMediator()
        {
            // Opens the modal verification window, resets the shared _variables tuple, binds its
            // four items to the web view's data vars and reloads the verify page. Returns -1 when
            // the window fails to load, after unloading the bundle and showing an error; otherwise
            // returns 0. The verification outcome arrives later through HandleRes.
            if (_verifyMediator == null)
            {
                var wnd = await UIModule.CreateWindow("登陆/MsgVerify", "VerifyWindow", false, UILayer.WINDOW);
                if (wnd == null)
                {
                    await AssetModule.UnloadAssetBundle("登陆/MsgVerify", true);
                    await UIModule.ShowMessageError("人机校验资源加载失败，请重新登陆，或者联系老师", LoginState.Instance.ShowLoginScene);
                    return -1;
                }
                _verifyMediator = wnd;
                _verifyMediator.modal = true;
            }

            _verifyMediator.Show();

            // Reset on every show, so a ticket or randstr from an earlier run is not sent again.
            _variables = ("", "", "", ""); // ticket randstr ProObjt FirstInit

            //检查网络
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                _variables.Item3 = "-3"; //-3表示检查到无网
            }

            _variables.Item4 = "false";

            // The getters are lambdas over _variables, so values that HandleRes writes later are
            // read on the next data update without rebinding.
            VueResource.VueWindow.SetData(()=>
            {
                VueResource.VueWindow.SetDataVar(AppConstants.YDVerifyCodeVarName, () => _variables.Item1, null);
                VueResource.VueWindow.SetDataVar(AppConstants.YDVerifyRandstrVarName, () => _variables.Item2, null);
                VueResource.VueWindow.SetDataVar(AppConstants.YDVerifyIdVarName, () => _variables.Item3, null);
                VueResource.VueWindow.SetDataVar(AppConstants.YDVerifyFirstInitVarName, () => _variables.Item4, null);
            }, 0);

            var url = VerifyHelper.ModifyVerifyUrl("登陆/MsgVerify", AppConstants.YDVerifyID);
            _verifyMediator.Reload(url, true);

            VerifyHelper.CallVerifyWebStartFunc(VeryFS.Framework.Web.Browser.WebBrowserModule.SharedWebBrowser);
            WebAPI.Instance.UploadQuickLoginLog(1);
            VueResource.VueWindow.Update(true);
            Context.RegisterMediator(this);

            return 0;
        }



        /// <summary>
        /// WebBrowser的回调数据
        /// </summary>
        public void HandleRes(string json)
        {
            // Accepts either a JSON object or an array whose first element is the result; an empty
            // array leaves data null and reports -1. A ret of 0 stores ticket and randstr for the
            // bound getters. An errorCode of 1001 or 1004 shows a hint and reports 2. WEBCALLBACK
            // is sent for every non-empty input.
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            Debug.LogFormat("AppProxy HandleRes {0}", json);

            int ret = -1;
            JsonData data = null;
            var jd = JsonMapper.ToObject(json);
            if(jd != null)
            {
                if (jd.IsArray)
                {
                    if (jd.Count > 0)
                    {
                        data = jd[0];
                    }
                }
                else
                {
                    data = jd;
                }
            }

            if (data != null)
            {
                int.TryParse(data["ret"].ToString(), out ret);
                Debug.Log(data.ToString());

                if (ret == 0)
                {
                    // 验证通过
                    _variables.Item1 = data["ticket"].ToString();
                    _variables.Item2 = data["randstr"].ToString();
                }
                else if (data.ContainsKey("errorCode") && ((int)data["errorCode"] == 1001 || (int)data["errorCode"] == 1004))
                {
                    Facade.ShowHint("验证码模块初始化失败，请检查网络", false);
                    ret = 2;
                }
            }

            SendNotification(WEBCALLBACK, ret, null);
        }
        #endregion
    }
}

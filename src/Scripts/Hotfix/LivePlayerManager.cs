/*
 * Keeps one shared instance that runs the student side of a live class. It builds the RTC player
 * variant chosen by class type and RTC vendor, two long-connection message clients, one data
 * holder per message type and the list of student records. InitAll must run before messages flow:
 * it hooks _onUpdate into the app update loop. Each frame that loop sends heartbeats and status
 * messages, handles messages queued from SDK threads and raises network-error notifications on
 * silence. Incoming messages are deduplicated by id and routed to their holder, teacher commands
 * update LiveStudentData and re-evaluate which streams are muted, and UnInit resets all of it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;
using LitJson;
using Google.Protobuf;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using Scripts.Hotfix.Proxies;
using VeryFS.Utilities.Async;
using trtc;
using Scripts.Application.Models;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Apart from the queue guarded by m_thread_lock, the state here is read and written from the
    /// Unity main thread; SDK callbacks reach it only by queueing through _addThreadMsg, which
    /// _onUpdate drains once per frame.
    /// </summary>
    public class LivePlayerManager
    {
        /// <summary>
        /// One shared instance, created when the type loads. The field is public and writable, and
        /// several methods here call Instance.SendLiveMsg, Instance.OnErrorMsg or
        /// Instance.GetStudentData rather than going through this, so replacing the field changes
        /// which object those calls reach.
        /// </summary>
        public static LivePlayerManager Instance = new LivePlayerManager();

        // Notifications about the teacher in the live room (the names the live-room mediators
        // listen for).
        public const string EVENT_LIVE_ROOM_TEACHER_STATE = "EVENT_LIVE_ROOM_TEACHER_STATE";
        /// <summary>
        /// Notification names are plain strings, so a listener must match them exactly. The names
        /// below are copied from HotEvents, so both spellings reach the same listeners.
        /// </summary>
        public const string EVENT_LIVE_ROOM_CAMERA = "EVENT_LIVE_ROOM_CAMERA";
        public const string EVENT_LIVE_ROOM_TEACHER_MIC_STATE = "EVENT_LIVE_ROOM_TEACHER_MIC_STATE";
        public const string EVENT_LIVE_ROOM_MAIN_SCREEN = "EVENT_LIVE_ROOM_MAIN_SCREEN";
        public const string EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME = "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME";
        public const string EVENT_STUDENT_CAMERA_PLAY = "EVENT_STUDENT_CAMERA_PLAY";
        public const string EVENT_STUDENT_CAMERA_STOP = "EVENT_STUDENT_CAMERA_STOP";

        // rtc类型
        public eStudentRtcType StudentRtcType;

        // Notifications about the students, the room's video file and voice levels.
        public const string EVENT_LIVE_ROOM_UPDATE_STUDENT = HotEvents.EVENT_LIVE_ROOM_UPDATE_STUDENT;
        /// <summary>
        /// The constant keeps its own spelling, but its value is the HotEvents name, so listeners
        /// registered under the HotEvents constant receive it.
        /// </summary>
        public const string EVENT_LIVE_ROOM_BROCER_STUDENT_LEAVE = HotEvents.EVENT_LIVE_ROOM_BROADCASTER_STUDENT_LEAVE;
        public const string EVENT_LIVE_ROOM_MP4_OFFLINE = HotEvents.EVENT_LIVE_ROOM_MP4_OFFLINE;
        public const string EVENT_LIVE_ROOM_REMOTE_MIC_VOLUME = HotEvents.EVENT_LIVE_ROOM_REMOTE_MIC_VOLUME;

        /// <summary>
        /// Backing field of CurLivePlayer. It is null between UnInit or UnitAgora and the next
        /// InitAll or InitAgora. Both init methods create a player only while this is null, so a
        /// repeated init keeps the existing player and only calls Init on it if it is not yet
        /// Inited.
        /// </summary>
        private ILivePlayer m_live_player;
        public ILivePlayer CurLivePlayer
        {
            get
            {
                return m_live_player;
            }
            private set
            {
                m_live_player = value;
            }
        }
        /// <summary>
        /// Backing field of LiveReport. InitAll and InitAgora each replace it with a fresh report.
        /// OnMicSwitch and OnCameraSwitch return early while it is null, and UnInit calls OnLiveEnd
        /// on it but leaves the field set.
        /// </summary>
        private LivePlayerReport m_live_report;
        public LivePlayerReport LiveReport
        {
            get
            {
                return m_live_report;
            }
            private set
            {
                m_live_report = value;
            }
        }

        /// <summary>
        /// One holder per message type, created lazily by GetLiveData when _create is true (see
        /// _createLiveData). A holder's Version is echoed in outgoing messages and reported in
        /// heartbeats. InitAll, ClearLiveData and UnInit empty the dictionary; the last two also
        /// call Clear on each holder first.
        /// </summary>
        private Dictionary<Common.MsgType, LiveDataBase> m_live_datas = new Dictionary<Common.MsgType, LiveDataBase>();

        /// <summary>
        /// Two message clients run side by side: a LiveMsgRongCloud here and a LiveMsgTencentCloud
        /// in CurLiveMsg2. Connect and room joins go to both. SendC2CMessage always uses the second
        /// and the first only when bothSend is set. _checkMsgConnectState reports an error only
        /// when neither client is connected.
        /// </summary>
        private ILiveMsg CurLiveMsg;
        private ILiveMsg CurLiveMsg2;
        /// <summary>
        /// Must be set before InitAll for the special and big-class types, because InitAll builds
        /// the sub-room channel id from its liveId. Methods such as UpdateCurPageVideoStream,
        /// _sendStatusMsg and the status branches of OnStudentMsg read it directly, so they require
        /// it. _sendLiveMsgJson and message handling return early while it is null. UnInit sets it
        /// to null.
        /// </summary>
        public LiveClassInfo CurLiveClassInfo;
        /// <summary>
        /// Page size of the local, index-based paging over LiveStudentDatas used outside adapt
        /// small classes. AdaptSmallClassMaxStudentNumPage is instead the window size taken from
        /// the teacher's user list in syncUserList.
        /// </summary>
        public const int MaxStudentNumPage = 4;
        public const int AdaptSmallClassMaxStudentNumPage = 8;
        /// <summary>
        /// Index into LiveStudentDatas of the first student on the current page. With a value of 4,
        /// students at indices 4 to 7 count as on-page. TurnStudentPage and OnStudentOffline move
        /// it and keep it at 0 or above, and UnInit resets it to 0.
        /// </summary>
        private int m_student_page_first_index = 0;
        public int StudentPageFirstIndex
        {
            get { return m_student_page_first_index; }
        }

        /// <summary>
        /// When true, remote student video and the teacher camera are muted whatever the page or
        /// drag state. MuteAllVideoStreams sets it and reapplies the stream state. OnStudentJoined
        /// and OnTeacherJoined read it, so a student or teacher who joins later is muted as well.
        /// </summary>
        public bool MuteAllVideoStream = false;

        // 当前学机直播的类型
        private eLivePlayerType m_live_player_type;

        /// <summary>
        /// Record of the local student. InitAll hands the same object to AppProxy. GetStudentData
        /// and GetStudentDataBySdkId return it for the local user id or uid before they search
        /// LiveStudentDatas. OnStudentJoined fills in its ChannelId but does not add it to the
        /// list.
        /// </summary>
        public LiveStudentData SelfStudentData = new LiveStudentData();
        public LiveStudentData TeacherData = new LiveStudentData();

        /// <summary>
        /// Students that joined the RTC channel, in join order, and that order drives the index
        /// paging. Details from server "users" arrays for ids not found in this list are cached in
        /// m_server_student_data. OnStudentJoined copies them into the new record when that student
        /// joins the channel.
        /// </summary>
        public List<LiveStudentData> LiveStudentDatas = new List<LiveStudentData>();
        private Dictionary<string, LiveStudentData> m_server_student_data = new Dictionary<string, LiveStudentData>();

        public string[] CurSelectDevice = new string[] { string.Empty, string.Empty, string.Empty };

        /// <summary>
        /// Playback volume value starting at 100; it is a plain public field and no method here
        /// applies it to the player.
        /// </summary>
        public int CurSound = 100;

        /// <summary>
        /// Set when the server echoes this student's own ENTER status in OnStudentMsg, and cleared
        /// by UnInit.
        /// </summary>
        public bool IsEnterLiveRoom = false;
        /// <summary>
        /// Uid of the teacher's screen-share stream, set by OnTeacherScreenCaptureJoined. A value
        /// of 0 means no screen share is known, and the MuteRemote wrappers ignore uid 0.
        /// </summary>
        public uint TeacherScreenCaptureId;

        /// <summary>
        /// A new GUID string is generated for each InitAll.
        /// </summary>
        public string SessionId;

        public bool IsPause;

        /// <summary>
        /// User ids the teacher currently shows, filled from syncUserList in adapt small classes.
        /// List position is the video slot. When IsSelfVideoInFirst is set, the local id is forced
        /// into slot 0 and the page keeps the teacher's length.
        /// </summary>
        public List<string> TeacherCurPageStudentUsers = new List<string>();

        /// <summary>
        /// True when the local id is in the teacher's latest syncUserList page;
        /// isInTeacherAllMember is true when it is in the syncUserListV2 publish list. Both feed
        /// IsNeedPushlishSelfVideoStreamInMain, and the second also decides whether the sub room is
        /// joined.
        /// </summary>
        public bool IsInTeacherCurPage = false;
        public bool isInTeacherAllMember = false;

        /// <summary>
        /// True while a startLook request keeps the local camera published. It lapses on endLook,
        /// or 15 seconds after the last startLook (see _checkViewByMonitorTime).
        /// </summary>
        public bool IsViewByMonitor = false;
        public bool IsSelfVideoInFirst = false;

        /// <summary>
        /// Payload of the periodic status message, built once on first use in _sendStatusMsg and
        /// then reused unchanged.
        /// </summary>
        private JsonData m_status_expand;

        // 小班课学生互动房间
        public Agora.Rtc.RtcConnection SubLiveRoomRc = new Agora.Rtc.RtcConnection();

        /// <summary>
        /// Connection descriptor for the group room. InitAll gives it the same "5"-prefixed local
        /// uid as the sub room but no channel id. SubLiveRoomRc, by contrast, gets a channel id
        /// built from liveId by turning "rc" into "sc".
        /// </summary>
        public Agora.Rtc.RtcConnection GroupLiveRoomRc = new Agora.Rtc.RtcConnection();

        #region Thread
        /// <summary>
        /// Time of the last message handled on the main thread, not only the last heartbeat. A
        /// value of 0 disables the 38-second silence check in _onUpdate, which is why UnInit resets
        /// it to 0 and InitAll starts it.
        /// </summary>
        private float m_last_rec_heart_time = 0.0f;
        /// <summary>
        /// Time of the latest startLook aimed at this student; _checkViewByMonitorTime measures the
        /// 15-second lapse from it.
        /// </summary>
        private float m_view_by_monitor_time = 0.0f;

        /// <summary>
        /// Pairs a message with its parsed expand payload while it waits in the queue for the main
        /// thread.
        /// </summary>
        class ThreadMsg
        {
            public Common.Msg Msg;
            public JsonData Expand;
        }
        /// <summary>
        /// SDK callbacks append here under m_thread_lock. _onThreadMsg moves the whole contents
        /// into m_thread_snapshot under the lock and handles them after releasing it. Producers are
        /// therefore never blocked by message handling, and anything that arrives meanwhile waits
        /// for the next frame.
        /// </summary>
        private List<ThreadMsg> m_thread_msgs = new List<ThreadMsg>();
        private List<ThreadMsg> m_thread_snapshot = new List<ThreadMsg>();
        /// <summary>
        /// Guards m_thread_msgs only. The snapshot list is read outside the lock, so only the main
        /// thread may touch it.
        /// </summary>
        private readonly object m_thread_lock = new System.Object();
        #endregion

        #region Heat Beat
        /// <summary>
        /// Real-time moment of the last heartbeat. Starting at 0 means the first heartbeat goes out
        /// on the first frame once the app has run 15 seconds. If fewer than 15 seconds have passed
        /// since startup, it goes out when 15 seconds is reached.
        /// </summary>
        private float m_last_send_heart_time = 0;
        /// <summary>
        /// Message type numbers whose holder Version is reported in every heartbeat. Each is sent
        /// under its number as a string key, for example "3".
        /// </summary>
        private int[] m_heart_beat_type = new int[] { 3, 8, 10, 12, 13, 14, 15, 16, 17, 19, 20, 21, 22, 24, 25, 28, 30, 31, 33, 34 };
        /// <summary>
        /// Both objects are reused from one heartbeat to the next, so keys set in one send, such as
        /// keepInfo or chapterId, stay in later sends until overwritten. InitAll replaces them so
        /// that nothing carries over from an earlier session.
        /// </summary>
        private JsonData m_heart_beat_expand = new JsonData();
        private JsonData m_heart_beat_keep_info = new JsonData();
        #endregion

        #region Missed Heat Beat
        /// <summary>
        /// Millisecond timestamps of the heartbeats sent since the last heartbeat was received.
        /// Each send appends its own time and ships the whole list as missedHeartbeats. Receiving a
        /// LiveHeartbeat clears it: three sends without a reply carry lists of one, two and three
        /// times. UnInit also clears it.
        /// </summary>
        private List<long> m_heart_beat_times = new List<long>();
        #endregion
        #region 大班课 视频上课流发送
        /// <summary>
        /// Set of user ids named in the latest allowStream command; each new command replaces the
        /// whole set.
        /// </summary>
        private Dictionary<string, bool> m_need_push_camera_students = new Dictionary<string, bool>();
        /// <summary>
        /// Big-class broadcaster/audience flag that is changed only by SetBigClassPlayerRole. It is
        /// separate from IsAudience, which allowStream commands flip.
        /// </summary>
        private bool m_bigclass_audience = true;

        /// <summary>
        /// Time of the newest syncUserList that was applied. Older messages are dropped, so late
        /// delivery cannot roll the page back; a message with the same time is still applied.
        /// </summary>
        private long m_new_sync_user_list_time;
        /// <summary>
        /// Uid of the teacher camera from OnTeacherJoined, where 0 means not yet known.
        /// MuteAllVideoStreams only touches it when it is non-zero.
        /// </summary>
        private uint m_teacher_camera_uid;
        #endregion
        // 学生角色发送状态信息
        private float m_last_send_status_time = 0.0f;

        /// <summary>
        /// Last run of _checkMsgConnectState. InitAll sets it to the start time, so the first check
        /// happens 30 seconds later.
        /// </summary>
        private float m_last_check_time = 0.0f;

        // 消息去重
        private Dictionary<string, bool> m_msg_received = new Dictionary<string, bool>();
        /// <summary>
        /// Whether this class treats the local client as an RTC audience member. Each time InitAll
        /// or InitAgora creates a player it is true for normal and big-class players and false for
        /// special ones. allowStream commands flip it. While it is true, the big-class branch of
        /// CheckSelfVideoEnable leaves the local video mute state alone.
        /// </summary>
        public bool IsAudience;

        // 大班课角色
        public bool BigClassAudience
        {
            get { return m_bigclass_audience; }
        }

        /// <summary>
        /// Set by OnJoinChannelSuccess and cleared by UnInit. SetBigClassPlayerRole does nothing
        /// until it is true.
        /// </summary>
        private bool m_is_join_channel = false;

        /// <summary>
        /// Reused buffer for camera snapshots in GetSelfCameraTextureData. It is recreated only
        /// when the frame size changes, so repeated snapshots at the same size allocate no new
        /// texture.
        /// </summary>
        private Texture2D m_texture;

        /// <summary>
        /// Returns the surface type that matches StudentRtcType. When neither vendor is set it logs
        /// and returns null, so callers must handle null.
        /// </summary>
        public RtcVideoSurface CreateVideoSurface()
        {
            if (StudentRtcType == eStudentRtcType.eStudentRtcType_Agora)
                return new RtcAgoraVideoSurface();
            else if (StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                return new RtcTencentVideoSurface();
            else
            {
                Debug.LogFormat("CreateVideoSurface Error");
                return null;
            }
        }

        /// <summary>
        /// Prepares a session of the given type. CurLiveClassInfo and StudentRtcType must already
        /// be set. The player and both message clients are created only if absent and initialised
        /// only if not Inited, so a repeated call reuses them. The update hook is added with +=, so
        /// each call without a matching UnInit adds one more subscription and _onUpdate then runs
        /// that many times per frame.
        /// </summary>
        public void InitAll(eLivePlayerType _type)
        {
            Debug.Log("LivePlayerManager Init()");
            m_live_player_type = _type;

            // 特殊的自己的默认用户信息
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            if (_type == eLivePlayerType.eLivePlayerTypeSpecial || _type == eLivePlayerType.eLivePlayerTypeBigClass)
            {
                // The RTC uid is the digit string "5" followed by the user id, parsed as a uint:
                // user id 1234 gives uid 51234. OnStudentJoined reverses this by dropping the
                // first digit. A user id long enough that the prefixed number passes 4294967295
                // makes uint.Parse throw.
                SelfStudentData.Uid = uint.Parse("5" + appProxy.UserId);
                SelfStudentData.UserId = appProxy.UserId.ToString();
                // Falls back to the fixed default nickname when the profile has none;
                // _sendLiveMsgJson and SendC2CMessage use the same fallback for outgoing messages.
                SelfStudentData.Name = !string.IsNullOrEmpty(appProxy.UserInfo.nickname) ? appProxy.UserInfo.nickname : "小创客";
                SelfStudentData.Avatar = !string.IsNullOrEmpty(appProxy.UserInfo.childAvatar) ? appProxy.UserInfo.childAvatar : appProxy.DefaultHeadIcon;
                // The student list is cleared only for these two types; a normal-type init keeps
                // whatever list it finds.
                LiveStudentDatas.Clear();

                if (_type == eLivePlayerType.eLivePlayerTypeBigClass)
                {
                    // A big-class student starts with the microphone muted. UnInit sets AudioMute
                    // back to false only when the last init was a big class.
                    SelfStudentData.AudioMute = true;
                }
                SelfStudentData.VideoLock = false;

                SubLiveRoomRc.localUid = uint.Parse("5" + appProxy.UserId);
                // String.Replace changes every occurrence: liveId "rc100" gives sub channel
                // "sc100", and "rc1rc" gives "sc1sc".
                SubLiveRoomRc.channelId = CurLiveClassInfo.liveId.Replace("rc", "sc");

                GroupLiveRoomRc.localUid = uint.Parse("5" + appProxy.UserId);
            }
            // AppProxy gets the same object, not a copy, so later changes to SelfStudentData are
            // seen through AppProxy too.
            appProxy.SelfStudentData = SelfStudentData;

            m_live_datas.Clear();
            // Both queue lists are emptied without taking m_thread_lock, so any SDK message that
            // is queued at this moment may be lost or kept.
            m_thread_msgs.Clear();
            m_thread_snapshot.Clear();

            // Starting the receive clock here gives the server 38 seconds before the first
            // network-error notice; the connection-state check likewise waits its first 30
            // seconds.
            m_last_rec_heart_time = Time.realtimeSinceStartup;
            m_last_check_time = Time.realtimeSinceStartup;

            // Picks the player class from the live type and, for special and big classes, the RTC
            // vendor. An unknown vendor only logs, leaving CurLivePlayer null.
            if (CurLivePlayer == null)
            {
                // Every newly created player starts in the audience role except the special one,
                // which is set to false below.
                IsAudience = true;
                if (m_live_player_type == eLivePlayerType.eLivePlayerTypeNormal)
                {
                    CurLivePlayer = new LivePlayerAgora();
                }
                else if (m_live_player_type == eLivePlayerType.eLivePlayerTypeSpecial)
                {
                    IsAudience = false;
                    if (StudentRtcType == eStudentRtcType.eStudentRtcType_Agora)
                        CurLivePlayer = new LivePlayerAgoraSpecial();
                    else if (StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                        CurLivePlayer = new LivePlayerTencentSpecial();
                    else
                        Debug.LogError("LivePlayerManager InitAll Error StudentRtcType None");
                }
                else if (m_live_player_type == eLivePlayerType.eLivePlayerTypeBigClass)
                {
                    if (StudentRtcType == eStudentRtcType.eStudentRtcType_Agora)
                        CurLivePlayer = new LivePlayerAgoraBigClass();
                    else if (StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                        CurLivePlayer = new LivePlayerTencentBigClass();
                    else
                        Debug.LogError("LivePlayerManager InitAll Error StudentRtcType None");
                }
            }
            // A player must exist by this point. When a special or big class arrives with no
            // vendor set, the branches above log an error and leave CurLivePlayer null.
            if (!CurLivePlayer.Inited)
            {
                CurLivePlayer.Init();
                // The user configuration from AppProxy is applied only together with Init, so an
                // already initialised player keeps its earlier configuration.
                CurLivePlayer.SetUserConfig((VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).LiveUserConfig);
            }


            // Both message clients are created on first use and initialised only if not Inited,
            // just like the player.
            if (CurLiveMsg == null)
                CurLiveMsg = new LiveMsgRongCloud();
            if (!CurLiveMsg.Inited)
                CurLiveMsg.Init();

            if (CurLiveMsg2 == null)
                CurLiveMsg2 = new LiveMsgTencentCloud();
            if (!CurLiveMsg2.Inited)
                CurLiveMsg2.Init();

            // From now on _onUpdate runs every frame until UnInit removes it.
            AppModule.onUpdate += _onUpdate;

            // Sets the facade that the data holders use; it is static, so it is shared by all
            // holders.
            LiveDataBase.Facade = VeryFacade.Instance;

            SessionId = Guid.NewGuid().ToString();
            // A new report for every init means that open-mic and drag times start from zero for
            // each session.
            LiveReport = new LivePlayerReport();

            IsPause = false;

            // Fresh heartbeat objects drop keys such as keepInfo or chapterId that were left from
            // an earlier session.
            m_heart_beat_expand = new JsonData();
            m_heart_beat_keep_info = new JsonData();
        }

        /// <summary>
        /// Lighter init that only creates and initialises the RTC player and a new report. It
        /// creates no message clients, adds no update hook and sets up no student state. When
        /// _force_type is not None it first overrides StudentRtcType. Unlike InitAll, a special
        /// type with no vendor leaves the player null without logging, and the Inited check below
        /// then needs a player.
        /// </summary>
        public void InitAgora(eLivePlayerType _type, eStudentRtcType _force_type = eStudentRtcType.eStudentRtcType_None)
        {
            if (_force_type != eStudentRtcType.eStudentRtcType_None)
                StudentRtcType = _force_type;
            m_live_player_type = _type;
            if (CurLivePlayer == null)
            {
                IsAudience = true;
                if (m_live_player_type == eLivePlayerType.eLivePlayerTypeNormal)
                {
                    CurLivePlayer = new LivePlayerAgora();
                }
                else if (m_live_player_type == eLivePlayerType.eLivePlayerTypeSpecial)
                {
                    if (StudentRtcType == eStudentRtcType.eStudentRtcType_Agora)
                        CurLivePlayer = new LivePlayerAgoraSpecial();
                    else if (StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                        CurLivePlayer = new LivePlayerTencentSpecial();
                    IsAudience = false;
                }
                else if (m_live_player_type == eLivePlayerType.eLivePlayerTypeBigClass)
                {
                    if (StudentRtcType == eStudentRtcType.eStudentRtcType_Agora)
                        CurLivePlayer = new LivePlayerAgoraBigClass();
                    else if (StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                        CurLivePlayer = new LivePlayerTencentBigClass();
                    else
                        Debug.LogError("LivePlayerManager InitAgora Error StudentRtcType None");
                }
            }
            if (!CurLivePlayer.Inited)
            {
                CurLivePlayer.Init();
                CurLivePlayer.SetUserConfig((VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).LiveUserConfig);
            }
            LiveReport = new LivePlayerReport();
        }

        /// <summary>
        /// Counterpart of InitAgora: uninitialises the player and drops it, so the next init builds
        /// a new one; the message clients and the update hook are left alone.
        /// </summary>
        public void UnitAgora()
        {
            if (CurLivePlayer != null && CurLivePlayer.Inited)
            {
                CurLivePlayer.UnInit();
            }
            CurLivePlayer = null;
        }

        /// <summary>
        /// Tears down a session. The update hook is removed first, so no heartbeat or queued
        /// message runs during the reset. Next the report is ended, paging, page and monitor flags
        /// and timers are reset, and every data holder is cleared. Last, the player and both
        /// message clients are uninitialised and dropped, so the next InitAll builds new ones.
        /// </summary>
        public void UnInit()
        {
            Debug.Log("LivePlayerManager UnInit()");
            // Empties the list of unanswered heartbeat times, so the next session's first
            // heartbeat carries only its own time.
            m_heart_beat_times.Clear();

            AppModule.onUpdate -= _onUpdate;
            LiveReport?.OnLiveEnd();
            m_is_join_channel = false;
            m_bigclass_audience = true;
            IsEnterLiveRoom = false;
            m_student_page_first_index = 0;
            LiveStudentDatas.Clear();
            TeacherCurPageStudentUsers.Clear();
            m_server_student_data.Clear();
            m_need_push_camera_students.Clear();
            IsSelfVideoInFirst = false;
            IsInTeacherCurPage = false;
            isInTeacherAllMember = false;
            IsViewByMonitor = false;
            // Undoes the microphone mute that InitAll forced for big classes, using the type still
            // stored from the last init.
            if (m_live_player_type == eLivePlayerType.eLivePlayerTypeBigClass)
            {
                SelfStudentData.AudioMute = false;
            }
            MuteAllVideoStream = false;
            CurLiveClassInfo = null;
            // Forgets every message id seen this session, so ids are only deduplicated within one
            // session.
            m_msg_received.Clear();
            m_thread_msgs.Clear();
            m_thread_snapshot.Clear();
            // A send time of 0 lets the next session's first heartbeat go out at once. A receive
            // time of 0 turns the silence check off until InitAll restarts it.
            m_last_send_heart_time = 0.0f;
            m_last_rec_heart_time = 0.0f;
            m_last_send_status_time = 0.0f;
            m_teacher_camera_uid = 0;
            TeacherScreenCaptureId = 0;
            // Each holder is cleared before the dictionary is emptied; ClearLiveData does the
            // same.
            foreach (var data in m_live_datas.Values)
            {
                data.Clear();
            }
            m_live_datas.Clear();

            if (CurLivePlayer != null && CurLivePlayer.Inited)
            {
                CurLivePlayer.UnInit();
            }
            CurLivePlayer = null;

            if (CurLiveMsg != null && CurLiveMsg.Inited)
            {
                CurLiveMsg.UnInit();
            }
            CurLiveMsg = null;

            if (CurLiveMsg2 != null && CurLiveMsg2.Inited)
            {
                CurLiveMsg2.UnInit();
            }
            CurLiveMsg2 = null;

            // UnityEngine.Object.Destroy removes the object at the end of the current frame, not
            // at this call.
            UnityEngine.Object.Destroy(JSWebAPI.Instance);
            // Clears the on-stage flag of the local record, which outlives the session because it
            // is created only once.
            SelfStudentData.IsShowInDrag = false;
            (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).UnInitVideoGroup();
            Debug.Log("LivePlayerManager UnInit() end");
        }

        /// <summary>
        /// 显示视频
        /// </summary>
        /// <param name="_main"></param>
        /// <param name="_sub"></param>
        public void SetVideoSurface(GLoader _main, GLoader _sub)
        {
            // Like the other forwarding wrappers below, this does nothing without an initialised
            // player, so UI code may call it before init or after UnInit.
            if (CurLivePlayer == null || !CurLivePlayer.Inited)
                return;
            CurLivePlayer.SetVideoSurface(_main, _sub);
        }

        /// <summary>
        /// Binds the local view and the student slot views to the player; the list order matches
        /// the page slots used by AddNewStudentVideoSurface and SetStudentForUser.
        /// </summary>
        public void SetStudentVideoSurface(GLoader _self, List<GLoader> _students)
        {
            if (CurLivePlayer == null || !CurLivePlayer.Inited)
                return;
            CurLivePlayer.SetStudentVideoSurface(_self, _students);
        }

        /// <summary>
        /// 加入视频聊天房间
        /// </summary>
        /// <param name="_channelId"></param>
        /// <param name="_id"></param>
        public void JoinLiveRoom(string _channelId, uint _id)
        {
            // Joins the RTC channel through the player; OnJoinChannelSuccess is the follow-up step
            // once the join succeeds.
            if (CurLivePlayer == null || !CurLivePlayer.Inited)
                return;
            CurLivePlayer.JoinLiveRoom(_channelId, _id);
        }

        /// <summary>
        /// Leaves the RTC channel, and only when an initialised player exists.
        /// </summary>
        public void ExitLiveRoom()
        {
            if (CurLivePlayer == null || !CurLivePlayer.Inited)
                return;
            CurLivePlayer.ExitLiveRoom();
        }

        /// <summary>
        /// Forwards the playback volume to the player; no range check is done here, so the player
        /// decides how to treat out-of-range values.
        /// </summary>
        public void AdjustVolume(int _volume)
        {
            if (CurLivePlayer == null || !CurLivePlayer.Inited)
                return;
            CurLivePlayer.AdjustVolume(_volume);
        }

        /// <summary>
        /// Forwards the microphone recording volume; like AdjustVolume, it passes the value through
        /// unchecked.
        /// </summary>
        public void AdjustRecordingVolume(int _volume)
        {
            if (CurLivePlayer == null || !CurLivePlayer.Inited)
                return;
            CurLivePlayer.AdjustRecordingVolume(_volume);
        }

        #region Message 长连接消息处理

        /// <summary>
        /// 加入接受消息的用户和群
        /// </summary>
        /// <param name="roomid"></param>
        /// <param name="groupid"></param>
        public async FSTask MsgConnect(string roomid, string groupid)
        {
            // The clients connect one after the other: the second starts only after the first's
            // Connect completes, and an exception from the first ends the method before the second
            // connects. A client that is missing or not Inited is skipped.
            if (CurLiveMsg != null && CurLiveMsg.Inited)
                await CurLiveMsg.Connect(roomid, groupid);
            if (CurLiveMsg2 != null && CurLiveMsg2.Inited)
                await CurLiveMsg2.Connect(roomid, groupid);
        }

        /// <summary>
        /// 加入接受消息的群
        /// </summary>
        /// <param name="roomId"></param>
        public void JoinLiveMsgRoom(string roomId)
        {
            // Joins the message room on both clients, skipping any that is missing or not Inited;
            // unlike MsgConnect, there is no waiting here.
            if (CurLiveMsg != null && CurLiveMsg.Inited)
                CurLiveMsg.JoinLiveMsgRoom(roomId);
            if (CurLiveMsg2 != null && CurLiveMsg2.Inited)
                CurLiveMsg2.JoinLiveMsgRoom(roomId);
        }

        /// <summary>
        /// 发送直播消息
        /// </summary>
        /// <param name="_type"></param>
        /// <param name="_msgType"></param>
        /// <param name="_expand"></param>
        /// <param name="_msgText"></param>
        public void SendLiveMsg(Common.ConversationType _type, Common.MsgType _msgType, JsonData _expand, string _msgText = "", bool _noWait = false, string _to = "", bool retry = false, bool withGroupId = true)
        {
            // Thin public entry. _noWait and retry go to the web API unchanged, _to replaces the
            // default target, and withGroupId decides whether the class group is added to the
            // message.
            _sendLiveMsgJson(_type, _msgType, _expand, _msgText, _noWait, _to, retry, withGroupId);
        }

        /// <summary>
        /// 发送消息，不不关接收者是否属于本房间
        /// </summary>
        /// <param name="_type"></param>
        /// <param name="_msgType"></param>
        /// <param name="_expand"></param>
        /// <param name="_msgText"></param>
        /// <param name="_noWait"></param>
        /// <param name="_to"></param>
        private void _sendLiveMsgJson(Common.ConversationType _type, Common.MsgType _msgType, JsonData _expand,
            string _msgText = "", bool _noWait = false, string _to = "", bool retry = false, bool withGroupId = true)
        {
            // Nothing is sent while there is no class info. Heartbeats and status messages are
            // therefore dropped silently once UnInit has cleared it.
            if (CurLiveClassInfo == null)
                return;
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            JsonData jsonData = new JsonData();
            // Echoes the local holder's Version for this message type, or "0" when no holder
            // exists yet; no holder is created here.
            LiveDataBase ld = GetLiveData<LiveDataBase>(_msgType);
            jsonData["Version"] = ld == null ? "0" : ld.Version;
            jsonData["conversationType"] = (int)_type;
            jsonData["msgType"] = (int)_msgType;
            jsonData["msgText"] = _msgText;
            // The user id is turned into a string, so the JSON always carries "from" as text.
            jsonData["from"] = string.Format("{0}", appProxy.UserId);
            jsonData["nickName"] = !string.IsNullOrEmpty(appProxy.UserInfo.nickname) ? appProxy.UserInfo.nickname : "小创客";
            jsonData["avatar"] = !string.IsNullOrEmpty(appProxy.UserInfo.childAvatar) ? appProxy.UserInfo.childAvatar : appProxy.DefaultHeadIcon;
            // The target defaults to the live id; a whitespace-only _to counts as empty.
            jsonData["to"] = string.IsNullOrWhiteSpace(_to) ? CurLiveClassInfo.liveId : _to;
            jsonData["time"] = TimeUtil.GetTimestampMillisecond();
            // Role is always 2 in messages built here, as in the JSON of SendC2CMessage.
            jsonData["role"] = 2;
            if (_expand != null)
                jsonData["expand"] = _expand.ToJson();
            // im is always 0 here, which OnReceivedLiveMsg reads back as the ImSdkType with value
            // 0.
            jsonData["im"] = 0;
            if (withGroupId)
            {
                jsonData["group"] = CurLiveClassInfo.group;
            }

            // SendLiveMsgJson is async void, so this returns before the request finishes; failures
            // come back only through OnErrorMsg.
            SendLiveMsgJson(jsonData, _noWait, retry);
        }

        /// <summary>
        /// 以protobuf发送消息
        /// </summary>
        /// <param name="_msg"></param>
        public async void SendLiveMsg(Common.Msg _msg)
        {
            // Async void: the caller cannot await it, and every exception is caught below, so none
            // escapes to the caller.
            WebAPI api = WebAPI.Instance;
            try
            {
                await api.SendLiveMsg(_msg.ToByteArray());
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("SendLiveMsg Exception: {0} {1}", e.Message, e.StackTrace);
                // A failed send is broadcast to every existing data holder as an empty JsonData,
                // so holders cannot tell which message failed.
                Instance.OnErrorMsg(new JsonData());
            }
        }

        /// <summary>
        /// 以Json发送消息
        /// </summary>
        /// <param name="_json"></param>
        public async void SendLiveMsgJson(JsonData _json, bool _noWait = false, bool retry = false)
        {
            // Same pattern as the protobuf overload: fire and forget, and failures are reported
            // through OnErrorMsg on the shared Instance.
            WebAPI api = WebAPI.Instance;
            try
            {
                Debug.Log("[Student Live Course] SendLiveMsgJson: " + _json.ToJson());
                // _noWait and retry are passed on to WebAPI unchanged; heartbeats use _noWait
                // true.
                await api.SendLiveMsgByJson(_json, _noWait, retry);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("SendLiveMsg Exception: {0} {1}", e.Message, e.StackTrace);
                Instance.OnErrorMsg(new JsonData());
            }
        }
        /// <summary>
        /// 获得类型的对应数据类
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_type"></param>
        /// <param name="_create"></param>
        /// <returns></returns>
        public T GetLiveData<T>(Common.MsgType _type, bool _create = false) where T : LiveDataBase
        {
            // Returns the holder for the type cast to T. The "as" cast yields null when the stored
            // holder has another type, even with _create true, because an existing entry is never
            // replaced. With _create false and no entry, the result is null.
            if (m_live_datas.ContainsKey(_type))
            {
                return m_live_datas[_type] as T;
            }
            else if (_create)
            {
                // _createLiveData never returns null, so with _create true a LiveDataBase request
                // always gets a holder.
                LiveDataBase ld = _createLiveData(_type);

                m_live_datas.Add(_type, ld);
                return ld as T;
            }
            else
                return null;
        }
        /// <summary>
        /// Clears each holder, then empties the dictionary; the next GetLiveData with _create true
        /// builds new holders.
        /// </summary>
        public void ClearLiveData()
        {
            foreach (var data in m_live_datas.Values)
            {
                data.Clear();
            }
            m_live_datas.Clear();
        }

        /// <summary>
        /// Maps message types to holder classes. Any type not listed, including an unknown numeric
        /// type from the wire, gets a LiveDataCommon, so message routing always has a holder.
        /// </summary>
        private LiveDataBase _createLiveData(Common.MsgType _type)
        {
            switch (_type)
            {
                case Common.MsgType.LiveHeartbeat:
                    return new LiveDataHeartbeat();
                case Common.MsgType.LivePptslide:
                    return new LiveDataPPT();
                case Common.MsgType.LineBoard:
                    return new LiveDataWhiteBoard();
                case Common.MsgType.RoomStatus:
                    return new LiveDataRoomStatus();
                case Common.MsgType.LetterContent:
                    return new LiveDataChat();
                case Common.MsgType.LiveTalk:
                    return new LiveDataChatMembers();
                case Common.MsgType.LiveOffence:
                    return new LiveDataSilence();
                case Common.MsgType.LiveOffenceDel:
                    return new LiveDataRemoveChat();
                case Common.MsgType.LiveConnected:
                    return new LiveDataStatus();
                case Common.MsgType.LiveQuestion:
                    return new LiveDataQuestion();
                case Common.MsgType.LiveAward:
                    return new LiveDataRedEnvelope();
                case Common.MsgType.InteractionQuestion:
                    // The interactive-question holder is the only one built with an argument, the
                    // AppDefines.IsTesting flag.
                    return new LiveDataInteractiveQuestions(AppDefines.IsTesting);
                // 发送礼物
                case Common.MsgType.GiveAGift:
                    return new LiveDataGiveGift();
                case Common.MsgType.ControlVideoWatch:
                    return new LiveDataVideoShow();
                case Common.MsgType.ChatDpList:
                    return new LiveDataRoomConfig();
                case Common.MsgType.DrawLine:
                    return new LiveDataBrush();
                case Common.MsgType.SpeakAndEngagement:
                    return new LiveDataEngagement();
                // 视频展示柜
                case Common.MsgType.BulletinBoardStatus:
                    return new LiveDataShowCase();
            }
            return new LiveDataCommon();
        }

        #endregion

        /// <summary>
        /// Runs every frame while hooked. Sends come before queued messages are handled, so a
        /// heartbeat reply that arrives this frame clears m_heart_beat_times only after this
        /// frame's send. More than 38 seconds without a handled message raises
        /// EVENT_LIVE_ROOM_NET_ERROR with 1 and restarts the clock, so the notice repeats about
        /// every 38 seconds while the silence lasts.
        /// </summary>
        private void _onUpdate()
        {
            _sendHeartBeat();
            _sendStatusMsg();
            _onThreadMsg();
            _checkMsgConnectState();
            if (m_last_rec_heart_time != 0.0f)
            {
                if (Time.realtimeSinceStartup - m_last_rec_heart_time > 38.0f)
                {
                    m_last_rec_heart_time = Time.realtimeSinceStartup;
                    VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_NET_ERROR", 1);
                }
            }
            _checkViewByMonitorTime();
        }

        #region Thread
        /// <summary>
        /// Moves the queued SDK messages to the snapshot under the lock, then handles them outside
        /// it. The handlers call OnReceivedLiveMsg with _from_sdk false, so the messages go through
        /// deduplication and routing instead of being queued again.
        /// </summary>
        private void _onThreadMsg()
        {
            lock (m_thread_lock)
            {
                // An empty queue returns at once, so the lock is held only briefly on quiet
                // frames.
                if (m_thread_msgs.Count == 0)
                    return;

                m_thread_snapshot.Clear();
                m_thread_snapshot.AddRange(m_thread_msgs);
                m_thread_msgs.Clear();
            }

            // The snapshot is not cleared after the loop; it is cleared at the next non-empty
            // drain, and by InitAll and UnInit.
            for (int i = 0; i < m_thread_snapshot.Count; ++i)
            {
                OnReceivedLiveMsg(m_thread_snapshot[i].Msg, m_thread_snapshot[i].Expand);
            }
        }

        /// <summary>
        /// Called from SDK threads. Only the list append is locked; the ThreadMsg is built outside
        /// the lock.
        /// </summary>
        private void _addThreadMsg(Common.Msg _msg, JsonData _expand)
        {
            ThreadMsg tm = new ThreadMsg();
            tm.Msg = _msg;
            tm.Expand = _expand;

            lock (m_thread_lock)
            {
                m_thread_msgs.Add(tm);
            }
        }
        #endregion

        /// <summary>
        /// Sends at most one heartbeat per 15 seconds of real time. The timer is reset and the
        /// versions are collected before the class-info check, so without class info the interval
        /// passes and nothing is sent.
        /// </summary>
        private void _sendHeartBeat()
        {
            if (Time.realtimeSinceStartup - m_last_send_heart_time < 15.0f)
                return;
            m_last_send_heart_time = Time.realtimeSinceStartup;

            for (int i = 0; i < m_heart_beat_type.Length; ++i)
            {
                var data = GetLiveData<LiveDataBase>((Common.MsgType)m_heart_beat_type[i]);
                // Versions are sent as ints. A missing holder or an empty version gives 0, and so
                // does a non-numeric version, because TryParse leaves ver at 0 when it fails: "12"
                // gives 12, "abc" gives 0.
                if (data == null || string.IsNullOrEmpty(data.Version))
                    m_heart_beat_expand[m_heart_beat_type[i].ToString()] = 0;
                else
                {
                    int ver = 0;
                    int.TryParse(data.Version, out ver);
                    m_heart_beat_expand[m_heart_beat_type[i].ToString()] = ver;
                }
            }
            if (CurLiveClassInfo == null)
                return;

            // For isMortonLive classes the chapter id, live type and btype are added. They stay in
            // the reused object for later heartbeats of the session.
            if (CurLiveClassInfo.isMortonLive)
            {
                m_heart_beat_expand["chapterId"] = CurLiveClassInfo.ChapterId;
                m_heart_beat_expand["liveType"] = CurLiveClassInfo.liveType;
                m_heart_beat_expand["btype"] = (int)CurLiveClassInfo.btype;
            }

            // Big class: liveClassType 1 and a keepInfo block are sent every time. The status is
            // taken from the learning proxy while in the isInMortonCourse course, and is null
            // otherwise.
            if (m_live_player_type == eLivePlayerType.eLivePlayerTypeBigClass)
            {
                m_heart_beat_expand["liveClassType"] = 1;

                // startTime is the current whole second in milliseconds and endTime is 15000 ms
                // later, the same length as the send interval. At 1000 s that gives 1000000 and
                // 1015000.
                var time = TimeUtil.DateTimeToTimeStampSeconds(DateTime.Now) * 1000;
                m_heart_beat_keep_info["startTime"] = time;
                m_heart_beat_keep_info["endTime"] = time + 15 * 1000;
                m_heart_beat_keep_info["device"] = SystemInfo.operatingSystem;
                m_heart_beat_keep_info["deviceInfo"] = FormatDeviceDeviceInfo();
                m_heart_beat_keep_info["duid"] = SystemInfo.deviceUniqueIdentifier;

                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                if (appProxy.isInMortonCourse)
                {
                    var courseProxy = (CourseProxy)VeryFacade.Instance.RetrieveProxy("CourseProxy");
                    m_heart_beat_keep_info["status"] = courseProxy.LearningProxy.LeaveLearningStatus;
                }
                else
                    m_heart_beat_keep_info["status"] = null;
                m_heart_beat_expand["keepInfo"] = m_heart_beat_keep_info;
            }
            else if (CurLiveClassInfo.isSmallClassLive)
            {
                // Small class: keepInfo is sent only when isInMortonCourse or isRegularClassLive
                // is true. The regular-class block below puts the same object back, now also
                // holding times and device data. Any status set by an earlier heartbeat stays in
                // that object.
                m_heart_beat_expand["liveClassType"] = 0;
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                if (appProxy.isInMortonCourse)
                {
                    var courseProxy = (CourseProxy)VeryFacade.Instance.RetrieveProxy("CourseProxy");
                    m_heart_beat_keep_info["status"] = courseProxy.LearningProxy.LeaveLearningStatus;
                    m_heart_beat_expand["keepInfo"] = m_heart_beat_keep_info;
                }
                else
                {
                    m_heart_beat_expand["keepInfo"] = null;
                }
                if (CurLiveClassInfo.isRegularClassLive)
                {
                    var time = TimeUtil.DateTimeToTimeStampSeconds(DateTime.Now) * 1000;
                    m_heart_beat_keep_info["startTime"] = time;
                    m_heart_beat_keep_info["endTime"] = time + 15 * 1000;
                    m_heart_beat_keep_info["device"] = SystemInfo.operatingSystem;
                    m_heart_beat_keep_info["deviceInfo"] = FormatDeviceDeviceInfo();
                    m_heart_beat_keep_info["duid"] = SystemInfo.deviceUniqueIdentifier;
                    m_heart_beat_expand["keepInfo"] = m_heart_beat_keep_info;
                }
            }

            // This send's time joins the list of heartbeats that have no reply yet, and the whole
            // list goes out as missedHeartbeats.
            m_heart_beat_times.Add(TimeUtil.GetTimestampMillisecond());
            JsonData missed = new JsonData();
            missed.SetJsonType(JsonType.Array);
            for (int i = 0; i < m_heart_beat_times.Count; ++i)
            {
                missed.Add(m_heart_beat_times[i]);
            }
            m_heart_beat_expand["missedHeartbeats"] = missed;

            // Heartbeats go to the chatroom with _noWait set and the default target and group.
            SendLiveMsg(Common.ConversationType.ChatroomType, Common.MsgType.LiveHeartbeat, m_heart_beat_expand, string.Empty, true);
        }

        /// <summary>
        /// Only special-type sessions send this, at most once every 30 seconds. The payload is
        /// built once and never changes after that.
        /// </summary>
        private void _sendStatusMsg()
        {
            if (m_live_player_type != eLivePlayerType.eLivePlayerTypeSpecial)
                return;
            if (Time.realtimeSinceStartup - m_last_send_status_time < 30.0f)
                return;
            if (m_status_expand == null)
            {
                m_status_expand = new JsonData();
                m_status_expand["8"] = 0;
                m_status_expand["role"] = 2;
                m_status_expand["math"] = 0;
            }
            m_last_send_status_time = Time.realtimeSinceStartup;

            // The group id is left out only when the class is both a regular class and a small
            // class; for a small class that is not regular, or a regular class that is not small,
            // it is included.
            bool useGroupId = !(CurLiveClassInfo.isRegularClassLive && CurLiveClassInfo.isSmallClassLive);

            SendLiveMsg(Common.ConversationType.ChatroomType, Common.MsgType.LiveConnected, m_status_expand, "", false, "", false, useGroupId);
        }

        /// <summary>
        /// Announces entry with the local mute and device flags as 0 or 1; videoSwitch repeats
        /// VideoMute. Special classes send it as a group message. Other classes send it to the
        /// chatroom and, for big classes, add a score based on memory from GetDeviceScore. The
        /// server echo with status ENTER is handled in OnStudentMsg.
        /// </summary>
        public void SendEnterMsg()
        {
            JsonData ext = new JsonData();
            ext["status"] = "ENTER";
            ext["audioMute"] = SelfStudentData.AudioMute ? 1 : 0;
            ext["videoMute"] = SelfStudentData.VideoMute ? 1 : 0;
            ext["audioWork"] = SelfStudentData.AudioWork ? 1 : 0;
            ext["videoWork"] = SelfStudentData.VideoWork ? 1 : 0;
            ext["videoSwitch"] = SelfStudentData.VideoMute ? 1 : 0;
            ext["deviceUniqueIdentifier"] = SystemInfo.deviceUniqueIdentifier;
            if (m_live_player_type == eLivePlayerType.eLivePlayerTypeSpecial)
            {
                Instance.SendLiveMsg(Common.ConversationType.GroupType, Common.MsgType.LiveTalk, ext, "", false, "", false, true);
            }
            else
            {
                if (CurLiveClassInfo.isBigClassLive)
                    ext["deviceScore"] = Instance.GetDeviceScore();
                Instance.SendLiveMsg(Common.ConversationType.ChatroomType, Common.MsgType.LiveTalk, ext, "", false, "", false, true);
            }
        }

        /// <summary>
        /// Tells the group whether the local camera is open, but only in small classes. Open is 1
        /// only when the video is neither locked by the teacher nor muted locally.
        /// CheckSelfVideoEnable calls it after every special-player video change.
        /// </summary>
        private void _sendStudentVideoSwitch()
        {
            if (CurLiveClassInfo.isSmallClassLive)
            {
                int open = 0;
                if (SelfStudentData.VideoLock || SelfStudentData.VideoMute)
                {
                    open = 0;
                }
                else
                {
                    open = 1;
                }

                JsonData ext = new JsonData();
                ext["role"] = 2;
                ext["math"] = 0;
                ext["status"] = "switchVideo";
                ext["open"] = open;
                SendLiveMsg(Common.ConversationType.GroupType, Common.MsgType.LiveTalk, ext, "", false, "", false, true);
            }
        }

        /// <summary>
        /// Big classes skip this request. Other classes ask for the first page of data under key
        /// "28" in a LiveConnected chatroom message, sent with _noWait.
        /// </summary>
        public void SendGetAllStudentPraiseMsg()
        {
            if (CurLiveClassInfo.isBigClassLive)
                return;
            JsonData status = new JsonData();
            JsonData data = new JsonData();
            data["page"] = 1;
            status["28"] = data;
            SendLiveMsg(Common.ConversationType.ChatroomType, Common.MsgType.LiveConnected, status, string.Empty, true, "", false, true);
        }

        /// <summary>
        /// Only adapt small classes send the askSyncShowedHead request as a group message.
        /// </summary>
        public void SendGetAllStudentPos()
        {
            if (!CurLiveClassInfo.isAdaptSmallClassLive)
                return;
            JsonData jd = new JsonData();
            jd["status"] = "askSyncShowedHead";
            SendLiveMsg(Common.ConversationType.GroupType, Common.MsgType.LiveTalk, jd, string.Empty, true, "", false, true);
        }

        /// <summary>
        /// Runs every 30 seconds. It raises EVENT_LIVE_ROOM_NET_ERROR with 2 only when both clients
        /// report disconnected; if either client object is null, nothing is checked.
        /// </summary>
        private void _checkMsgConnectState()
        {
            if (Time.realtimeSinceStartup - m_last_check_time < 30.0f)
                return;
            m_last_check_time = Time.realtimeSinceStartup;

            if (CurLiveMsg != null && CurLiveMsg2 != null)
            {
                if (!CurLiveMsg.IsConnected() && !CurLiveMsg2.IsConnected())
                    VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_NET_ERROR", 2);
            }
        }


        /// <summary>
        /// 收到直播消息
        /// </summary>
        /// <param name="_json"></param>
        public void OnReceivedLiveMsg(JsonData _json, bool _from_sdk = false)
        {
            // Rebuilds a Common.Msg from the wire JSON field by field. A missing key becomes an
            // empty string or 0, so a message without msgType is routed as type 0.
            Common.Msg msg = new Common.Msg();
            msg.Version = _json.ContainsKey("Version") ? (string)_json["Version"] : string.Empty;
            msg.ConversationType = (Common.ConversationType)(_json.ContainsKey("conversationType") ? (int)_json["conversationType"] : 0);
            msg.MsgType = (Common.MsgType)(_json.ContainsKey("msgType") ? (int)_json["msgType"] : 0);
            msg.MsgText = _json.ContainsKey("msgText") ? (string)_json["msgText"] : string.Empty;
            msg.From = _json.ContainsKey("from") ? (string)_json["from"] : string.Empty;
            msg.NickName = _json.ContainsKey("nickName") ? (string)_json["nickName"] : string.Empty;
            msg.Avatar = _json.ContainsKey("avatar") ? (string)_json["avatar"] : string.Empty;
            msg.To = _json.ContainsKey("to") ? (string)_json["to"] : string.Empty;
            msg.Time = _json.ContainsKey("time") ? (long)_json["time"] : 0;
            msg.Role = (Common.Role)(_json.ContainsKey("role") ? (int)_json["role"] : 0);
            msg.Im = (Common.ImSdkType)(_json.ContainsKey("im") ? (int)_json["im"] : 0);
            msg.Group = _json.ContainsKey("group") ? (string)_json["group"] : string.Empty;
            msg.MsgId = _json.ContainsKey("msgId") ? (string)_json["msgId"] : string.Empty;
            JsonData expand = null;
            if (_json.ContainsKey("expand"))
            {
                // The expand string is parsed back into JSON here. Without an expand key, the
                // holder receives null.
                expand = JsonMapper.ToObject((string)_json["expand"]);
            }
            OnReceivedLiveMsg(msg, expand, _from_sdk);
        }

        /// <summary>
        /// 收到直播消息
        /// </summary>
        /// <param name="_msg"></param>
        /// <param name="_expand"></param>
        public void OnReceivedLiveMsg(Common.Msg _msg, JsonData _expand, bool _from_sdk = false)
        {
            // With _from_sdk true the message is only queued. It is handled on a later frame by
            // _onThreadMsg, which calls back here with _from_sdk false.
            if (_from_sdk)
            {
                // 来自sdk的消息处理需要在unity线程进行
                _addThreadMsg(_msg, _expand);
            }
            else
            {
                // Without class info, messages are dropped; any message that gets past this resets
                // the 38-second silence clock, not only heartbeats.
                if (CurLiveClassInfo == null) return;
                m_last_rec_heart_time = Time.realtimeSinceStartup;

                try
                {
                    // Messages with an id are handled once. Ids are kept until UnInit, so the set
                    // grows for the whole session, and messages without an id are never
                    // deduplicated. The id is stored before the holder runs, so a message whose
                    // handler throws is not handled again if it arrives a second time.
                    if (!string.IsNullOrEmpty(_msg.MsgId))
                    {
                        if (m_msg_received.ContainsKey(_msg.MsgId))
                            return;
                        m_msg_received.Add(_msg.MsgId, true);
                    }

                    Common.MsgType _type = _msg.MsgType;

                    // The holder is created on demand, so every message type that arrives gets one
                    // and later shows its Version in outgoing messages.
                    LiveDataBase ld = GetLiveData<LiveDataBase>(_type, true);
                    ld.UpdateLiveData(_msg, _expand);

                    // Any received heartbeat counts as the reply to all the heartbeats still
                    // waiting, so the missed list starts again from empty.
                    if (_type == Common.MsgType.LiveHeartbeat)
                    {
                        m_heart_beat_times.Clear();
                    }
                }
                catch (Exception exc)
                {
                    // Handler exceptions are logged and swallowed, so one bad message does not
                    // stop the rest of the snapshot.
                    HotLog.Error("[LivePlayerManager]OnReceivedLiveMsg error=" + exc);
                }
            }
        }

        /// <summary>
        /// Passes the error to every holder that exists now; no holders are created here.
        /// </summary>
        public void OnErrorMsg(JsonData _json)
        {
            Debug.LogErrorFormat("收到LiveMsgError {0}", _json.ToJson());
            foreach (var ld in m_live_datas.Values)
            {
                ld.OnErrorMsg(_json);
            }
        }

        /// <summary>
        /// Applies teacher commands and roster data from a message's expand. Normal-type sessions
        /// ignore it. The room lock flags are handled first, then one status command, then any
        /// "users" array. Some status branches return early and so skip the users step and the
        /// request-time reset at the end.
        /// </summary>
        public void OnStudentMsg(Common.Msg _msg, JsonData _expand)
        {
            if (m_live_player_type == eLivePlayerType.eLivePlayerTypeNormal)
                return;
            Debug.LogFormat("OnStudentMsg {0} {1}", _expand.ToJson(), _msg.Time);
            // roomAudioLock 1 means locked. The static AllAudioLock changes only when the value
            // differs, so a repeated state causes no notifications and no mute re-check.
            if (_expand.ContainsKey("roomAudioLock"))
            {
                bool b = (_expand.ReadInt("roomAudioLock") == 1);
                if (b != LiveStudentData.AllAudioLock)
                {
                    LiveStudentData.AllAudioLock = b;
                    Debug.LogFormat("全员麦克风关闭 {0}", b);
                    VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT");
                    VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");

                    CheckSelfAudioEnable();
                }
            }
            // Same handling for the room video lock, followed by a re-check of the local camera.
            if (_expand.ContainsKey("roomVideoLock"))
            {
                bool b = (_expand.ReadInt("roomVideoLock") == 1);
                if (b != LiveStudentData.AllVideoLock)
                {
                    LiveStudentData.AllVideoLock = b;
                    Debug.LogFormat("全员摄像头关闭 {0}", b);
                    VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");
                    VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT");

                    CheckSelfVideoEnable();
                }
            }
            if (_expand.ContainsKey("status"))
            {
                string status = _expand.ReadString("status");
                // openAudio with "all" clears the room lock and every student's lock, including
                // the local one, then unmutes the local mic unless it is muted. If it is muted,
                // the student is asked to open it instead.
                if (status == "openAudio")
                {
                    if (_expand.ContainsKey("all"))
                    {
                        LiveStudentData.AllAudioLock = false;
                        for (int i = 0; i < LiveStudentDatas.Count; ++i)
                        {
                            LiveStudentDatas[i].AudioLock = false;
                        }
                        SelfStudentData.AudioLock = false;

                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT");
                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");
                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TOAST_TIPS", "指导师打开了大家的麦克风!");

                        CheckSelfAudioEnable();
                        if (SelfStudentData.AudioMute)
                        {
                            // The accept callback clears the local mute, reapplies the mic state
                            // and records the acceptance.
                            Action _openCB = () =>
                            {
                                SelfStudentData.AudioMute = false;
                                CheckSelfAudioEnable();
                                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT", SelfStudentData);
                                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");

                                var custom = new JsonData();
                                custom["liveId"] = CurLiveClassInfo.liveId;
                                custom["uid"] = SelfStudentData.UserId;
                                custom["request_pop_type"] = "mic";
                                custom["button_name"] = "agree";
                                custom["live_type"] = "stove_class_live";
                                (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).TrackSensorsEvent("u3d_live_request_pop_click", custom);

                                var p = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).BuildLiveTrackProperties();
                                SensorsAnalytics.SensorsDataAPI.Track("coding_live_mic_start", p);
                            };
                            // The refuse callback sends a "refuse" group message naming
                            // CurLiveClassInfo.userId and records the refusal; the mic stays
                            // muted.
                            Action refuseCB = () =>
                            {
                                JsonData jsonData = new JsonData();
                                jsonData["status"] = "refuse";
                                jsonData["type"] = "audio";
                                jsonData["user"] = CurLiveClassInfo.userId.ToString();
                                SendLiveMsg(Common.ConversationType.GroupType, Common.MsgType.LiveTalk, jsonData, "", false, "", false, true);

                                var custom = new JsonData();
                                custom["liveId"] = CurLiveClassInfo.liveId;
                                custom["uid"] = SelfStudentData.UserId;
                                custom["request_pop_type"] = "mic";
                                custom["button_name"] = "refuse";
                                custom["live_type"] = "stove_class_live";
                                (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).TrackSensorsEvent("u3d_live_request_pop_click", custom);
                            };

                            // The prompt is recorded as shown before the notification goes out.
                            var tc = new JsonData();
                            tc["liveId"] = CurLiveClassInfo.liveId;
                            tc["uid"] = SelfStudentData.UserId;
                            tc["request_pop_type"] = "mic";
                            tc["live_type"] = "stove_class_live";
                            (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).TrackSensorsEvent("u3d_live_request_pop_show", tc);

                            // The payload order is: prompt text, accept callback, the two button
                            // labels, the kind ("audio"), and the refuse callback.
                            VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TIPS",
                            new object[] { "指导师请求打开你的麦克风，是否打开？", _openCB, "打开", "拒绝", "audio", refuseCB });
                        }
                    }
                    // A "user" key targets one student; with both "all" and "user", both parts
                    // run.
                    if (_expand.ContainsKey("user"))
                    {
                        string user = _expand.ReadString("user");
                        LiveStudentData data = GetStudentData(user);
                        if (data != null)
                        {
                            // For the local student the lock is lifted first. OnMicSwitch then
                            // starts the open-mic timer if the mic is not muted, and the mic state
                            // is reapplied before the student is prompted or told.
                            if (data == SelfStudentData)
                            {
                                data.AudioLock = false;
                                OnMicSwitch();
                                CheckSelfAudioEnable();
                                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT", data);
                                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");
                                if (data.AudioMute)
                                {
                                    Action _openCB = () =>
                                    {
                                        data.AudioMute = false;
                                        OnMicSwitch();
                                        CheckSelfAudioEnable();
                                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT", data);
                                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");

                                        var custom = new JsonData();
                                        custom["liveId"] = CurLiveClassInfo.liveId;
                                        custom["uid"] = SelfStudentData.UserId;
                                        custom["request_pop_type"] = "mic";
                                        custom["button_name"] = "agree";
                                        custom["live_type"] = "stove_class_live";
                                        (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).TrackSensorsEvent("u3d_live_request_pop_click", custom);

                                        var p = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).BuildLiveTrackProperties();
                                        SensorsAnalytics.SensorsDataAPI.Track("coding_live_mic_start", p);
                                    };
                                    Action refuseCB = () =>
                                    {
                                        JsonData jsonData = new JsonData();
                                        jsonData["status"] = "refuse";
                                        jsonData["type"] = "audio";
                                        jsonData["user"] = CurLiveClassInfo.userId.ToString();
                                        SendLiveMsg(Common.ConversationType.GroupType, Common.MsgType.LiveTalk, jsonData, "", false, "", false, true);

                                        var custom = new JsonData();
                                        custom["liveId"] = CurLiveClassInfo.liveId;
                                        custom["uid"] = SelfStudentData.UserId;
                                        custom["request_pop_type"] = "mic";
                                        custom["button_name"] = "refuse";
                                        custom["live_type"] = "stove_class_live";
                                        (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).TrackSensorsEvent("u3d_live_request_pop_click", custom);
                                    };

                                    var tc = new JsonData();
                                    tc["liveId"] = CurLiveClassInfo.liveId;
                                    tc["uid"] = SelfStudentData.UserId;
                                    tc["request_pop_type"] = "mic";
                                    tc["live_type"] = "stove_class_live";
                                    (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).TrackSensorsEvent("u3d_live_request_pop_show", tc);

                                    VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TIPS",
                                    new object[] { "指导师请求打开你的麦克风，是否打开？", _openCB, "打开", "拒绝", "audio", refuseCB });
                                }
                                else
                                    VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TOAST_TIPS", "指导师打开了你的麦克风");
                            }
                            else
                            {
                                // For another student only the lock flag changes; that student's
                                // own client applies the audio.
                                data.AudioLock = false;
                                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT", data);
                            }
                        }
                    }
                }
                else if (status == "closeAudio")
                {
                    // closeAudio with "all" locks every record, mutes the local mic through
                    // CheckSelfAudioEnable, and records a teacher-ended mic session.
                    if (_expand.ContainsKey("all"))
                    {
                        LiveStudentData.AllAudioLock = true;
                        for (int i = 0; i < LiveStudentDatas.Count; ++i)
                        {
                            LiveStudentDatas[i].AudioLock = true;
                        }
                        SelfStudentData.AudioLock = true;

                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT");
                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");
                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TOAST_TIPS", "指导师关闭了大家的麦克风，请认真听讲哦！");

                        CheckSelfAudioEnable();

                        var p = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).BuildLiveTrackProperties();
                        p["end_type"] = "teacher_end";
                        SensorsAnalytics.SensorsDataAPI.Track("coding_live_mic_end", p);
                    }
                    // The targeted student is locked whether local or not. Only the local student
                    // gets the mic re-check, the notice and the tracking event.
                    if (_expand.ContainsKey("user"))
                    {
                        string user = _expand.ReadString("user");
                        LiveStudentData data = GetStudentData(user);
                        if (data != null)
                        {
                            data.AudioLock = true;
                            VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT", data);
                            if (data == SelfStudentData)
                            {
                                CheckSelfAudioEnable();
                                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");
                                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TOAST_TIPS", "指导师暂时关掉了你的麦克风");

                                var p = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).BuildLiveTrackProperties();
                                p["end_type"] = "teacher_end";
                                SensorsAnalytics.SensorsDataAPI.Track("coding_live_mic_end", p);
                            }
                        }
                    }
                }
                else if (status == "openVideo")
                {
                    // openVideo with "all" clears only the room lock; unlike openAudio,
                    // per-student video locks are left as they are.
                    if (_expand.ContainsKey("all"))
                    {
                        LiveStudentData.AllVideoLock = false;

                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT");
                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");
                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TOAST_TIPS", "指导师打开了大家的摄像头!");

                        CheckSelfVideoEnable();
                    }
                    if (_expand.ContainsKey("user"))
                    {
                        string user = _expand.ReadString("user");
                        LiveStudentData data = GetStudentData(user);
                        if (data != null)
                        {
                            // For the local student the lock is cleared. A muted camera leads to a
                            // prompt; otherwise the camera state is reapplied at once.
                            if (data == SelfStudentData)
                            {
                                data.VideoLock = false;
                                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT", data);
                                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");
                                if (data.VideoMute)
                                {
                                    // The accept callback clears the local video mute and
                                    // reapplies the camera state, then records the acceptance.
                                    Action _openCB = () =>
                                    {
                                        data.VideoMute = false;
                                        CheckSelfVideoEnable();
                                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT", data);
                                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");

                                        var custom = new JsonData();
                                        custom["liveId"] = CurLiveClassInfo.liveId;
                                        custom["uid"] = SelfStudentData.UserId;
                                        custom["request_pop_type"] = "Camera";
                                        custom["button_name"] = "agree";
                                        custom["live_type"] = "stove_class_live";
                                        (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).TrackSensorsEvent("u3d_live_request_pop_click", custom);

                                        var p = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).BuildLiveTrackProperties();
                                        SensorsAnalytics.SensorsDataAPI.Track("coding_live_camera_start", p);
                                    };
                                    // The refuse callback sends a "refuse" message of type "video"
                                    // and records the refusal; the camera stays muted.
                                    Action refuseCB = () =>
                                    {
                                        JsonData jsonData = new JsonData();
                                        jsonData["status"] = "refuse";
                                        jsonData["type"] = "video";
                                        jsonData["user"] = CurLiveClassInfo.userId.ToString();
                                        SendLiveMsg(Common.ConversationType.GroupType, Common.MsgType.LiveTalk, jsonData, "", false, "", false, true);

                                        var custom = new JsonData();
                                        custom["liveId"] = CurLiveClassInfo.liveId;
                                        custom["uid"] = SelfStudentData.UserId;
                                        custom["request_pop_type"] = "Camera";
                                        custom["button_name"] = "refuse";
                                        custom["live_type"] = "stove_class_live";
                                        (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).TrackSensorsEvent("u3d_live_request_pop_click", custom);
                                    };

                                    var tc = new JsonData();
                                    tc["liveId"] = CurLiveClassInfo.liveId;
                                    tc["uid"] = SelfStudentData.UserId;
                                    tc["request_pop_type"] = "Camera";
                                    tc["live_type"] = "stove_class_live";
                                    (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).TrackSensorsEvent("u3d_live_request_pop_show", tc);

                                    VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TIPS",
                                    new object[] { "指导师请求打开你的摄像头，是否打开？", _openCB, "打开", "拒绝", "video", refuseCB });
                                }
                                else
                                {
                                    CheckSelfVideoEnable();
                                    VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TOAST_TIPS", "指导师打开了你的摄像头");
                                }
                            }
                            else
                            {
                                data.VideoLock = false;
                                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT", data);
                            }
                        }
                    }
                }
                else if (status == "closeVideo")
                {
                    // closeVideo with "all" sets only the room lock and re-checks the local
                    // camera.
                    if (_expand.ContainsKey("all"))
                    {
                        LiveStudentData.AllVideoLock = true;

                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT");
                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");
                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TOAST_TIPS", "指导师关闭了大家的摄像头，请认真听讲哦！");

                        CheckSelfVideoEnable();
                    }
                    if (_expand.ContainsKey("user"))
                    {
                        string user = _expand.ReadString("user");
                        LiveStudentData data = GetStudentData(user);
                        if (data != null)
                        {
                            // The targeted student's video is locked; for the local student the
                            // camera is re-checked and a teacher-ended camera session is recorded.
                            data.VideoLock = true;
                            VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT", data);
                            if (data == SelfStudentData)
                            {
                                CheckSelfVideoEnable();
                                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");
                                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TOAST_TIPS", "指导师暂时关掉了你的摄像头");

                                var p = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).BuildLiveTrackProperties();
                                p["end_type"] = "teacher_end";
                                SensorsAnalytics.SensorsDataAPI.Track("coding_live_camera_end", p);
                            }
                        }
                    }
                }
                else if (status == "refuse")
                {
                    // Shows the refusal notice only when the message names the local user.
                    if (_expand.ContainsKey("user"))
                    {
                        string user = _expand.ReadString("user");
                        if (user == SelfStudentData.UserId)
                        {
                            VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TOAST_TIPS", "指导师拒绝了你的请求！");
                        }
                    }
                }
                else if (status == "muteChange")
                {
                    ;
                }
                else if (status == "ENTER")
                {
                    // Only this student's own ENTER echo is handled, and role 1 entries are
                    // ignored. Both cases return, skipping the users step below.
                    if (_msg.From != SelfStudentData.UserId)
                        return;
                    if (_expand.ContainsKey("role") && _expand.ReadInt("role") == 1)
                        return;
                    IsEnterLiveRoom = true;
                    if (_expand.ContainsKey("audioLock"))
                        SelfStudentData.AudioLock = _expand.ReadInt("audioLock") == 1;
                    if (_expand.ContainsKey("videoLock"))
                        SelfStudentData.VideoLock = _expand.ReadInt("videoLock") == 1;
                    VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");

                    // A device id in the echo that differs from this device raises
                    // EVENT_LIVE_ROOM_EMPTY. The check is skipped when either side has no id.
                    if (!string.IsNullOrEmpty(SystemInfo.deviceUniqueIdentifier))
                    {
                        if (_expand.ContainsKey("deviceUniqueIdentifier"))
                        {
                            string deviceUniqueIdentifier = _expand.ReadString("deviceUniqueIdentifier");
                            if (deviceUniqueIdentifier != SystemInfo.deviceUniqueIdentifier)
                            {
                                Debug.LogFormat("mine: {0} server: {1}", SystemInfo.deviceUniqueIdentifier, deviceUniqueIdentifier);
                                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_EMPTY");
                            }
                        }
                    }
                }
                else if (status == "syncUserList")
                {
                    // Drops sync messages older than the newest one applied; see
                    // m_new_sync_user_list_time.
                    if (_msg.Time < m_new_sync_user_list_time)
                        return;
                    m_new_sync_user_list_time = _msg.Time;
                    List<string> newStudent = new List<string>();
                    int startIndex = _expand.ReadInt("startIndex");
                    JsonData array = _expand["userList"];
                    // Takes up to 8 ids from startIndex and wraps to the start of the list only
                    // when it holds more than 8. With 10 users and startIndex 6, that is indices 6
                    // to 9 then 0 to 3. With 5 users and startIndex 2, it is only 2, 3 and 4, with
                    // no wrap.
                    for (int i = startIndex; i < startIndex + AdaptSmallClassMaxStudentNumPage; ++i)
                    {
                        if (i < array.Count)
                            newStudent.Add((string)array[i]);
                        else if (array.Count > AdaptSmallClassMaxStudentNumPage)
                        {
                            newStudent.Add((string)array[i - array.Count]);
                        }
                    }
                    // The page is replaced when its length changes or any position differs; the
                    // same ids in a new order count as a change.
                    bool needUpdate = false;
                    if (newStudent.Count != TeacherCurPageStudentUsers.Count)
                    {
                        TeacherCurPageStudentUsers.Clear();
                        TeacherCurPageStudentUsers.AddRange(newStudent);
                        needUpdate = true;
                    }
                    else
                    {
                        for (int i = newStudent.Count - 1; i >= 0; --i)
                        {
                            if (TeacherCurPageStudentUsers[i] != newStudent[i])
                            {
                                TeacherCurPageStudentUsers.Clear();
                                TeacherCurPageStudentUsers.AddRange(newStudent);
                                needUpdate = true;
                                break;
                            }
                        }
                    }
                    // Even when the teacher's page is unchanged, a refresh is forced if the local
                    // id should be first and is not.
                    if (IsSelfVideoInFirst && TeacherCurPageStudentUsers.Count > 0 && TeacherCurPageStudentUsers[0] != SelfStudentData.UserId)
                        needUpdate = true;
                    if (needUpdate)
                    {
                        // Moves the local id to slot 0. If it was not on the page, the page grew
                        // by one, so the last id is dropped to keep the teacher's length: [a, b,
                        // c] without the local id becomes [self, a, b].
                        if (IsSelfVideoInFirst)
                        {
                            TeacherCurPageStudentUsers.Remove(SelfStudentData.UserId);
                            TeacherCurPageStudentUsers.Insert(0, SelfStudentData.UserId);
                            if (TeacherCurPageStudentUsers.Count != newStudent.Count)
                            {
                                TeacherCurPageStudentUsers.RemoveAt(TeacherCurPageStudentUsers.Count - 1);
                            }
                        }
                        UpdateCurPageVideoStream();
                        VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT");
                    }
                    // Page membership is judged on the teacher's own list, not on the reordered
                    // one; a change re-evaluates whether the local camera is published to the main
                    // channel.
                    bool inteachercurpage = newStudent.Contains(SelfStudentData.UserId);
                    if (IsInTeacherCurPage != inteachercurpage)
                    {
                        IsInTeacherCurPage = inteachercurpage;
                        CheckNeedPushlishSelfVideoStreamInMain();
                    }
                }
                else if (status == "syncUserListV2")
                {
                    // Only isSmallClassUp30p classes use the publish list. isInTeacherAllMember is
                    // reset first, so a list without the local id clears it.
                    if (!CurLiveClassInfo.isSmallClassUp30p)
                        return;
                    var userList = _expand["publishTempList"];
                    isInTeacherAllMember = false;
                    for (int i = 0; i < userList.Count; ++i)
                    {
                        if ((string)userList[i] == SelfStudentData.UserId)
                        {
                            isInTeacherAllMember = true;
                            // Under Tencent the main-channel publish state is always re-evaluated
                            // when the local id is listed. Under Agora it is re-evaluated only
                            // when IsInTeacherCurPage is cleared.
                            if (StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                            {
                                if (IsInTeacherCurPage)
                                {
                                    IsInTeacherCurPage = false;
                                }
                                CheckNeedPushlishSelfVideoStreamInMain();
                            }
                            else
                            {
                                if (IsInTeacherCurPage)
                                {
                                    IsInTeacherCurPage = false;
                                    CheckNeedPushlishSelfVideoStreamInMain();
                                }
                            }
                        }
                    }

                    // The join-or-leave decision for the sub room runs from an FSTimer callback
                    // after a delay of 100, not straight away.
                    FSTimer.Create(100, _ =>
                    {
                        _checkIsJoinOrLeaveSub();
                    });
                }
                else if (status == "startLook")
                {
                    // startLook applies only in small classes and only when it names the local
                    // user. Each one refreshes the 15-second window. If the student is already
                    // being viewed, nothing else happens; otherwise the local video is unmuted
                    // unless it is locked or muted.
                    if (!CurLiveClassInfo.isSmallClassLive)
                        return;

                    string _tUid = _expand.ReadString("user");
                    if (_tUid != SelfStudentData.UserId)
                        return;
                    m_view_by_monitor_time = Time.realtimeSinceStartup;
                    if (IsViewByMonitor)
                        return;
                    if (!SelfStudentData.VideoLock && !SelfStudentData.VideoMute)
                    {
                        CurLivePlayer.MuteLocalVideoStream(false);
                        IsViewByMonitor = true;
                    }
                }
                else if (status == "endLook")
                {
                    // endLook ends the viewing and reapplies the normal camera rules through
                    // CheckSelfVideoEnable.
                    if (!CurLiveClassInfo.isSmallClassLive)
                        return;

                    string _tUid = _expand.ReadString("user");
                    if (_tUid != SelfStudentData.UserId)
                        return;
                    IsViewByMonitor = false;
                    CheckSelfVideoEnable();
                }
            }

            // Roster update. Role 1 entries only update the teacher's AudioWork. Other entries
            // need an "id", are matched against LiveStudentDatas, and also update SelfStudentData
            // when the id is the local one.
            if (_expand.ContainsKey("users"))
            {
                JsonData usersData = _expand["users"];
                if (usersData != null && usersData.IsArray)
                {
                    for (int i = 0; i < usersData.Count; ++i)
                    {
                        JsonData user = usersData[i];
                        if (!user.IsObject)
                        {
                            continue;
                        }
                        if (user.ContainsKey("role") && user.ReadInt("role") == 1)
                        {
                            if (user.ContainsKey("audioWork"))
                            {
                                TeacherData.AudioWork = user.ReadInt("audioWork") == 1;
                                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_TEACHER_MIC_STATE", TeacherData.AudioMute);
                            }
                            continue;
                        }
                        if (!user.ContainsKey("id"))
                            continue;
                        string id = user.ReadString("id");

                        bool hit = false;
                        for (int j = 0; j < LiveStudentDatas.Count; ++j)
                        {
                            if (LiveStudentDatas[j].UserId == id)
                            {
                                hit = true;
                                LiveStudentDatas[j].ReadData(user, false);
                                break;
                            }
                        }
                        if (SelfStudentData.UserId == id)
                        {
                            SelfStudentData.ReadData(user, true);
                            VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STATE");
                        }
                        // An id not found in LiveStudentDatas, the local id included, is cached in
                        // m_server_student_data so that OnStudentJoined can copy its details
                        // later.
                        if (!hit)
                        {
                            LiveStudentData stuData = null;
                            if (m_server_student_data.ContainsKey(id))
                                stuData = m_server_student_data[id];
                            else
                            {
                                stuData = new LiveStudentData();
                                m_server_student_data.Add(id, stuData);
                            }
                            stuData.UserId = id;
                            stuData.ReadData(user, false);
                        }
                    }
                    VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT");
                }
            }
            // Runs for every message that gets this far: the static mic and camera request times
            // are reset whenever the local student is not locked.
            if (!SelfStudentData.AudioLock)
                LiveStudentData.MicRequestTime = 0;
            if (!SelfStudentData.VideoLock)
                LiveStudentData.CameraRequestTime = 0;
        }

        /// <summary>
        /// Re-applies the "local video first" rule to the current teacher page, in the same way
        /// syncUserList does, for callers that toggle IsSelfVideoInFirst. Nothing happens when the
        /// page is empty or the local id is already first.
        /// </summary>
        public void CheckSelfVideoInFirst()
        {
            if (IsSelfVideoInFirst && TeacherCurPageStudentUsers.Count > 0 && TeacherCurPageStudentUsers[0] != SelfStudentData.UserId)
            {
                int count = TeacherCurPageStudentUsers.Count;
                TeacherCurPageStudentUsers.Remove(SelfStudentData.UserId);
                TeacherCurPageStudentUsers.Insert(0, SelfStudentData.UserId);
                if (count != TeacherCurPageStudentUsers.Count)
                    TeacherCurPageStudentUsers.RemoveAt(TeacherCurPageStudentUsers.Count - 1);
                UpdateCurPageVideoStream();
                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT");
            }
        }

        /// <summary>
        /// Ends a monitor view 15 seconds after the last startLook and reapplies the camera rules.
        /// </summary>
        private void _checkViewByMonitorTime()
        {
            if (IsViewByMonitor)
            {
                if (Time.realtimeSinceStartup - m_view_by_monitor_time > 15.0f)
                {
                    IsViewByMonitor = false;
                    CheckSelfVideoEnable();
                }
            }
        }

        /// <summary>
        /// After the main channel join: unmutes every mp4 stream that is known, whose keys are
        /// parsed as uints, and lets the show-case and engagement holders react. Both holders are
        /// created if they are missing.
        /// </summary>
        public void OnJoinChannelSuccess()
        {
            m_is_join_channel = true;
            var cameraData = GetLiveData<LiveDataShowCase>(Common.MsgType.BulletinBoardStatus, true);
            var mp4 = cameraData.CameraData.Mp4Videos;
            foreach (var video in mp4)
            {
                MuteRemoteVideoStream(uint.Parse(video.Key), false);
                MuteRemoteAudioStream(uint.Parse(video.Key), false);
            }
            cameraData.CameraData.MuteMultiActiveInGroupAudioAndVideo();

            LiveDataEngagement leaderData = GetLiveData<LiveDataEngagement>(Common.MsgType.SpeakAndEngagement, true);
            leaderData.FakeSpeechData.OnJoinChannelSuccess();
        }

        /// <summary>
        /// Remembers the teacher camera uid so that MuteAllVideoStreams can reach it later, and
        /// applies the current mute-all state at once.
        /// </summary>
        public void OnTeacherJoined(string _chanelId, uint _uId)
        {
            m_teacher_camera_uid = _uId;
            CurLivePlayer.MuteRemoteVideoStream(_uId, MuteAllVideoStream);
        }

        /// <summary>
        /// The teacher's screen share is muted, audio and video, while in the isInMortonCourse
        /// course, and unmuted otherwise.
        /// </summary>
        public void OnTeacherScreenCaptureJoined(uint _uId)
        {
            TeacherScreenCaptureId = _uId;
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            if (appProxy.isInMortonCourse)
            {
                Debug.LogFormat("禁用老师屏幕共享");
                MuteRemoteVideoStream(TeacherScreenCaptureId, true);
                MuteRemoteAudioStream(TeacherScreenCaptureId, true);
            }
            else
            {
                Debug.LogFormat("打开老师屏幕共享");
                MuteRemoteVideoStream(TeacherScreenCaptureId, false);
                MuteRemoteAudioStream(TeacherScreenCaptureId, false);
            }
        }

        /// <summary>
        /// Special type only. It updates an existing record's channel, or builds a new record and
        /// fills in cached server details. Outside adapt classes it then mutes or unmutes the
        /// student's video by page. The local uid only records its channel and reapplies the local
        /// mic and camera state.
        /// </summary>
        public void OnStudentJoined(string _chanelId, uint _uId)
        {
            if (m_live_player_type != eLivePlayerType.eLivePlayerTypeSpecial)
                return;
            bool exists = false;
            for (int i = 0; i < LiveStudentDatas.Count; ++i)
            {
                if (LiveStudentDatas[i].Uid == _uId)
                {
                    LiveStudentDatas[i].ChannelId = _chanelId;
                    exists = true;
                    // Under Tencent, a remote student's AudioMute flag is set to true on join,
                    // both here and for new records below.
                    if (StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                    {
                        LiveStudentDatas[i].AudioMute = true;
                    }
                    break;
                }
            }
            if (_uId == SelfStudentData.Uid)
            {
                SelfStudentData.ChannelId = _chanelId;
                exists = true;
            }

            bool isVideoOnStage = false;
            if (!exists)
            {
                LiveStudentData stuData = new LiveStudentData();
                string us = _uId.ToString();
                // Drops the leading digit of the uid to get the user id: uid 51234 gives "1234",
                // the reverse of InitAll's "5" prefix.
                stuData.UserId = us.Substring(1, us.Length - 1);
                stuData.Uid = _uId;
                stuData.ChannelId = _chanelId;
                if (m_server_student_data.ContainsKey(stuData.UserId))
                {
                    LiveStudentData ssd = m_server_student_data[stuData.UserId];
                    stuData.Name = ssd.Name;
                    stuData.Avatar = ssd.Avatar;
                    stuData.AudioWork = ssd.AudioWork;
                    stuData.AudioLock = ssd.AudioLock;
                    stuData.VideoWork = ssd.VideoWork;
                    stuData.VideoLock = ssd.VideoLock;
                }

                // A student already in the video show list is marked as on stage; outside adapt
                // classes, that keeps their video unmuted even when they are off the page.
                var videoData = GetLiveData<LiveDataVideoShow>(Common.MsgType.ControlVideoWatch);
                if (videoData != null && videoData.Datas.ContainsKey(stuData.UserId))
                {
                    stuData.IsShowInDrag = true;
                    isVideoOnStage = true;
                }
                if (StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                {
                    stuData.AudioMute = true;
                }

                LiveStudentDatas.Add(stuData);
                if (isVideoOnStage)
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE", stuData);
            }

            // In adapt classes the stream state here is left alone; it is set when the next
            // syncUserList runs UpdateCurPageVideoStream.
            if (!CurLiveClassInfo.isAdaptSmallClassLive)
            {
                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT");
                if (IsStudentInCurPage(_uId))
                {
                    if (_uId != SelfStudentData.Uid)
                    {
                        if (MuteAllVideoStream)
                            CurLivePlayer.MuteRemoteVideoStream(_uId, true);
                        else
                            CurLivePlayer.MuteRemoteVideoStream(_uId, false);
                    }
                }
                else
                {
                    if (_uId != SelfStudentData.Uid)
                    {
                        CurLivePlayer.MuteRemoteVideoStream(_uId, !isVideoOnStage);
                    }
                }
            }

            if (_uId == SelfStudentData.Uid)
            {
                CheckSelfAudioEnable();
                CheckSelfVideoEnable();
            }
        }

        /// <summary>
        /// Special type only. Before removal, index records where the student was: its position in
        /// the list while on the current page, -2 after the page, -1 before it or when not found.
        /// Outside adapt classes, the page then shifts and the freed slots are rebound.
        /// </summary>
        public void OnStudentOffline(uint _uId)
        {
            if (m_live_player_type != eLivePlayerType.eLivePlayerTypeSpecial)
                return;
            int index = -1;
            for (int i = 0; i < LiveStudentDatas.Count; ++i)
            {
                if (LiveStudentDatas[i].Uid == _uId)
                {
                    if (i >= m_student_page_first_index && i < m_student_page_first_index + MaxStudentNumPage)
                    {
                        index = i;
                    }
                    else if (i >= m_student_page_first_index + MaxStudentNumPage)
                    {
                        index = -2;
                    }
                    LiveStudentDatas.RemoveAt(i);
                    break;
                }
            }

            if (!CurLiveClassInfo.isAdaptSmallClassLive)
            {
                int pageIndex = 0;
                // A departure before the page, or from its first slot, moves the page start back
                // by one so the remaining students keep their places. With start 4, removing index
                // 1 or index 4 both give start 3.
                if (index == -1)
                {
                    m_student_page_first_index--;
                }
                else
                {
                    pageIndex = index - m_student_page_first_index;
                    if (pageIndex == 0)
                        m_student_page_first_index--;
                }
                if (m_student_page_first_index < 0)
                    m_student_page_first_index = 0;
                UpdateCurPageVideoStream();
                VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT");
                if (index == -1 || index == -2)
                    return;


                // Slots from the freed one to the end are rebuilt and rebound: with start 4 and
                // index 6 removed, slots 2 and 3 get the students now at indices 6 and 7.
                for (int i = pageIndex; i < MaxStudentNumPage; ++i)
                {
                    CurLivePlayer?.AddNewStudentVideoSurface(i);

                    index = m_student_page_first_index + i;
                    if (index < LiveStudentDatas.Count)
                    {
                        LiveStudentData sd = LiveStudentDatas[index];
                        CurLivePlayer?.SetStudentForUser(i, sd.Uid, sd.ChannelId);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the page by _page entries and keeps it within range, so the last page stays full
        /// when there are enough students. With 10 students and start 4, _page +4 gives 8, which is
        /// clamped to 6; _page -8 gives -4, which is clamped to 0.
        /// </summary>
        public void TurnStudentPage(int _page)
        {
            for (int i = m_student_page_first_index; i < m_student_page_first_index + MaxStudentNumPage; ++i)
            {
                if (i < LiveStudentDatas.Count)
                {
                    CurLivePlayer.MuteRemoteVideoStream(LiveStudentDatas[i].Uid, true);
                }
            }
            int pageIndex = m_student_page_first_index + _page;
            if (pageIndex < 0)
                pageIndex = 0;
            if (LiveStudentDatas.Count <= pageIndex + MaxStudentNumPage)
                pageIndex = LiveStudentDatas.Count - MaxStudentNumPage;
            if (pageIndex < 0)
                pageIndex = 0;
            m_student_page_first_index = pageIndex;
            for (int i = 0; i < MaxStudentNumPage; ++i)
            {
                CurLivePlayer?.AddNewStudentVideoSurface(i);
                if (i < LiveStudentDatas.Count)
                {
                    CurLivePlayer.MuteRemoteVideoStream(LiveStudentDatas[i].Uid, true);
                }
            }
            UpdateCurPageVideoStream();
            VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_STUDENT");

        }

        /// <summary>
        /// Applies the video mute rules to every remote student. On-page students are unmuted
        /// unless MuteAllVideoStream is set. Off-page students are unmuted only when on stage and
        /// MuteAllVideoStream is off. Adapt classes judge page membership by
        /// TeacherCurPageStudentUsers; the others by index. Only adapt classes skip the local id.
        /// </summary>
        public void UpdateCurPageVideoStream()
        {
            if (CurLiveClassInfo.isAdaptSmallClassLive)
            {
                for (int i = 0; i < LiveStudentDatas.Count; ++i)
                {
                    if (LiveStudentDatas[i].UserId == SelfStudentData.UserId)
                        continue;
                    if (TeacherCurPageStudentUsers.Contains(LiveStudentDatas[i].UserId))
                    {
                        if (MuteAllVideoStream)
                            CurLivePlayer.MuteRemoteVideoStream(LiveStudentDatas[i].Uid, true);
                        else
                            CurLivePlayer.MuteRemoteVideoStream(LiveStudentDatas[i].Uid, false);
                    }
                    else
                    {
                        if (LiveStudentDatas[i].IsShowInDrag && !MuteAllVideoStream)
                            CurLivePlayer.MuteRemoteVideoStream(LiveStudentDatas[i].Uid, false);
                        else
                            CurLivePlayer.MuteRemoteVideoStream(LiveStudentDatas[i].Uid, true);
                    }
                }
            }
            else
            {
                for (int i = 0; i < LiveStudentDatas.Count; ++i)
                {
                    if (i >= m_student_page_first_index && i < m_student_page_first_index + MaxStudentNumPage)
                    {
                        if (MuteAllVideoStream)
                            CurLivePlayer.MuteRemoteVideoStream(LiveStudentDatas[i].Uid, true);
                        else
                            CurLivePlayer.MuteRemoteVideoStream(LiveStudentDatas[i].Uid, false);
                    }
                    else
                    {
                        if (LiveStudentDatas[i].IsShowInDrag && !MuteAllVideoStream)
                            CurLivePlayer.MuteRemoteVideoStream(LiveStudentDatas[i].Uid, false);
                        else
                            CurLivePlayer.MuteRemoteVideoStream(LiveStudentDatas[i].Uid, true);
                    }
                }
            }

        }

        /// <summary>
        /// Sets the flag, reapplies the student rules and, once the teacher camera uid is known,
        /// mutes or unmutes it too.
        /// </summary>
        public void MuteAllVideoStreams(bool _mute)
        {
            MuteAllVideoStream = _mute;
            UpdateCurPageVideoStream();
            if (m_teacher_camera_uid != 0)
            {
                CurLivePlayer.MuteRemoteVideoStream(m_teacher_camera_uid, MuteAllVideoStream);
            }
        }

        //视角切换
        public void MuteRemoteVideoStream(uint _id, bool _mute)
        {
            // Uid 0 stands for "no stream" here and is ignored; unlike the SDK forwarding
            // wrappers, a missing player is not guarded against.
            if (_id != 0)
            {
                CurLivePlayer.MuteRemoteVideoStream(_id, _mute);
            }
        }

        //学生的声音（视频画面）的播放
        public void MuteRemoteAudioStream(uint _id, bool _mute)
        {
            // Same uid-0 rule as MuteRemoteVideoStream, for audio.
            if (_id != 0)
            {
                CurLivePlayer.MuteRemoteAudioStream(_id, _mute);
            }
        }

        /// <summary>
        /// Only students in LiveStudentDatas can be on the page. Adapt classes use the teacher's
        /// list, the others the index window. A uid not in the list gives false.
        /// </summary>
        public bool IsStudentInCurPage(uint _uId)
        {
            if (CurLiveClassInfo.isAdaptSmallClassLive)
            {
                for (int i = 0; i < LiveStudentDatas.Count; ++i)
                {
                    if (LiveStudentDatas[i].Uid == _uId)
                    {
                        return TeacherCurPageStudentUsers.Contains(LiveStudentDatas[i].UserId);
                    }
                }
            }
            else
            {
                for (int i = 0; i < LiveStudentDatas.Count; ++i)
                {
                    if (LiveStudentDatas[i].Uid == _uId)
                    {
                        return i >= m_student_page_first_index && i < m_student_page_first_index + MaxStudentNumPage;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the slot index of the student on the current page, or int.MaxValue when the
        /// student is not on it. In adapt classes the local student can have a slot, because
        /// GetStudentDataBySdkId also returns SelfStudentData.
        /// </summary>
        public int GetStudentInCurPageIndex(uint _uId)
        {
            if (CurLiveClassInfo.isAdaptSmallClassLive)
            {
                LiveStudentData student = GetStudentDataBySdkId(_uId);
                if (student != null)
                {
                    for (int i = 0; i < TeacherCurPageStudentUsers.Count; ++i)
                    {
                        if (student.UserId == TeacherCurPageStudentUsers[i])
                            return i;
                    }
                }
            }
            else
            {
                for (int i = 0; i < LiveStudentDatas.Count; ++i)
                {
                    if (LiveStudentDatas[i].Uid == _uId)
                    {
                        if (i >= m_student_page_first_index && i < m_student_page_first_index + MaxStudentNumPage)
                        {
                            return i - m_student_page_first_index;
                        }
                        break;
                    }
                }
            }
            return int.MaxValue;
        }

        /// <summary>
        /// Returns the record for a page slot, or null for an empty or out-of-range slot. Outside
        /// adapt classes a negative slot fails the range check: start 4 and slot -1 gives index 3,
        /// which is below 4.
        /// </summary>
        public LiveStudentData GetStudentData(int _index)
        {
            if (CurLiveClassInfo.isAdaptSmallClassLive)
            {
                if (_index < TeacherCurPageStudentUsers.Count)
                {
                    return GetStudentData(TeacherCurPageStudentUsers[_index]);
                }
            }
            else
            {
                int index = m_student_page_first_index + _index;
                if (index >= m_student_page_first_index && index < m_student_page_first_index + MaxStudentNumPage)
                {
                    if (index < LiveStudentDatas.Count)
                        return LiveStudentDatas[index];
                }
            }
            return null;
        }

        /// <summary>
        /// The local user id always resolves to SelfStudentData before the list is searched; an
        /// unknown id gives null.
        /// </summary>
        public LiveStudentData GetStudentData(string _userId)
        {
            if (_userId == SelfStudentData.UserId)
                return SelfStudentData;
            for (int i = 0; i < LiveStudentDatas.Count; ++i)
            {
                if (LiveStudentDatas[i].UserId == _userId)
                {
                    return LiveStudentDatas[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetStudentData, but by RTC uid.
        /// </summary>
        public LiveStudentData GetStudentDataBySdkId(uint _uid)
        {
            if (_uid == SelfStudentData.Uid)
                return SelfStudentData;
            for (int i = 0; i < LiveStudentDatas.Count; ++i)
            {
                if (LiveStudentDatas[i].Uid == _uid)
                {
                    return LiveStudentDatas[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Reapplies local camera state for special and big-class players; other player types do
        /// nothing. Locked or muted video stops the preview. Otherwise special players publish to
        /// the main channel only when required or while being viewed, and always also update the
        /// sub channel and send the video switch message.
        /// </summary>
        public void CheckSelfVideoEnable()
        {
            Debug.LogFormat("CheckSelfVideoEnable {0} {1}", SelfStudentData.VideoLock, SelfStudentData.VideoMute);
            if (CurLivePlayer is LivePlayerAgoraSpecial || CurLivePlayer is LivePlayerTencentSpecial)
            {
                if (SelfStudentData.VideoLock || SelfStudentData.VideoMute)
                {
                    CurLivePlayer.StopPreview();
                    CurLivePlayer.MuteLocalVideoStream(true);
                    CurLivePlayer.SetSelfVideoEnabled(false);
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", false);
                }
                else
                {
                    CurLivePlayer.StartPreview();
                    if (IsNeedPushlishSelfVideoStreamInMain() || IsViewByMonitor)
                        CurLivePlayer.MuteLocalVideoStream(false);
                    else
                        CurLivePlayer.MuteLocalVideoStream(true);
                    CurLivePlayer.SetSelfVideoEnabled(true);
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", true);
                }
                CheckNeedPushlishSelfVideoStreamInSub();
                _sendStudentVideoSwitch();
            }
            else if (CurLivePlayer is LivePlayerAgoraBigClass || CurLivePlayer is LivePlayerTencentBigClass)
            {
                if (SelfStudentData.VideoLock || SelfStudentData.VideoMute)
                {
                    CurLivePlayer.StopPreview();
                    // While the client is an audience member, big-class players only start or stop
                    // the preview and leave the local stream mute alone.
                    if (!IsAudience)
                        CurLivePlayer.MuteLocalVideoStream(true);
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", false);
                }
                else
                {
                    CurLivePlayer.StartPreview();
                    if (!IsAudience)
                        CurLivePlayer.MuteLocalVideoStream(false);
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", true);
                }

                // For big classes the group room stream follows the same lock and mute flags,
                // through CheckNeedPushlishSelfVideoStreamInGroup.
                CheckNeedPushlishSelfVideoStreamInGroup();
            }
        }
        /// <summary>
        /// The local mic stream is muted when it is locked or muted, for any player type, so a
        /// player must exist. The group-room audio is then updated as well, which only acts for
        /// big-class players.
        /// </summary>
        public void CheckSelfAudioEnable()
        {
            Debug.LogFormat("CheckSelfAudioEnable {0} {1}", SelfStudentData.AudioLock, SelfStudentData.AudioMute);
            if (SelfStudentData.AudioLock || SelfStudentData.AudioMute)
            {
                CurLivePlayer.MuteLocalAudioStream(true);
            }
            else
            {
                CurLivePlayer.MuteLocalAudioStream(false);
            }

            CheckNeedPushlishSelfAudioStreamInGroup();
        }

        /// <summary>
        /// Device lists are null when there is no player; CheckDeviceWork relies on its catch block
        /// to handle that.
        /// </summary>
        public Agora.Rtc.DeviceInfo[] GetSoundDevice()
        {
            return CurLivePlayer?.GetSoundDevice();
        }
        public Agora.Rtc.DeviceInfo[] GetVideoDevice()
        {
            return CurLivePlayer?.GetVideoDevice();
        }
        public Agora.Rtc.DeviceInfo[] GetMicDevice()
        {
            return CurLivePlayer?.GetMicDevice();
        }

        /// <summary>
        /// The preview and device-test wrappers below do nothing when there is no player.
        /// </summary>
        public void EnableVideo()
        {
            CurLivePlayer?.EnableVideo();
        }

        public void StartPreview()
        {
            CurLivePlayer?.StartPreview();
        }

        public void StopPreview()
        {
            CurLivePlayer?.StopPreview();
        }

        public void StartRecordingDeviceTest()
        {
            CurLivePlayer?.StartRecordingDeviceTest();
        }

        public void StopRecordingDeviceTest()
        {
            CurLivePlayer?.StopRecordingDeviceTest();
        }

        public void StartPlaybackDeviceTest(string _path)
        {
            CurLivePlayer?.StartPlaybackDeviceTest(_path);
        }

        public void StopPlaybackDeviceTest()
        {
            CurLivePlayer?.StopPlaybackDeviceTest();
        }

        /// <summary>
        /// Sets the local work flags from the device counts. A null list throws and is caught,
        /// setting VideoWork and AudioWork to false while SoundWork keeps its last value. With a
        /// mic present, AudioWork is only ever set to true, and only when AudioPermission is
        /// granted; otherwise it keeps its previous value.
        /// </summary>
        public void CheckDeviceWork(bool _form_device = false)
        {
            try
            {
                var devices = GetSoundDevice();
                if (devices.Length == 0)
                    SelfStudentData.SoundWork = false;
                else
                    SelfStudentData.SoundWork = true;
                devices = GetVideoDevice();
                Debug.LogFormat("VideoDevice count {0}", devices.Length);
                if (devices.Length == 0)
                    SelfStudentData.VideoWork = false;
                else
                    SelfStudentData.VideoWork = true;

                devices = GetMicDevice();
                Debug.LogFormat("MicDevice count {0}", devices.Length);
                if (devices.Length == 0)
                    SelfStudentData.AudioWork = false;
                else
                {
                    //麦克风设备在手机设置未打开的情况下无法获得真实的有效麦克风权限
                    //如果权限有效则设置AudioWork为真
                    if (Instance.SelfStudentData.AudioPermission)
                        SelfStudentData.AudioWork = true;
                }
            }
            catch
            {
                SelfStudentData.VideoWork = false;
                SelfStudentData.AudioWork = false;
            }
        }

        /// <summary>
        /// Call after the mic mute or lock changes. Closing the mic adds the open time to the
        /// report and tracks it: a start at 100 s and a close at 130 s add 30 and report 30.0,
        /// rounded to two decimals. Opening the mic starts the timers, including the on-stage timer
        /// when the student is on stage.
        /// </summary>
        public void OnMicSwitch()
        {
            if (m_live_report == null)
                return;
            if (SelfStudentData.AudioMute || SelfStudentData.AudioLock)
            {
                m_live_report.OpenMicTime += Time.realtimeSinceStartup - m_live_report.OpenMicBeginTime;

                var p = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).BuildLiveTrackProperties();
                p["coding_live_open_mic_start"] = Mathf.Round((Time.realtimeSinceStartup - m_live_report.OpenMicBeginTime) * 100) / 100f;
                SensorsAnalytics.SensorsDataAPI.Track("time_live_mic", p);

                if (SelfStudentData.IsShowInDrag)
                {
                    m_live_report.DragOpenMicTime += Time.realtimeSinceStartup - m_live_report.DragOpenMicBeginTime;
                }
            }
            else if (!SelfStudentData.AudioMute && !SelfStudentData.AudioLock)
            {
                m_live_report.OpenMicBeginTime = Time.realtimeSinceStartup;
                if (SelfStudentData.IsShowInDrag)
                {
                    m_live_report.DragOpenMicBeginTime = Time.realtimeSinceStartup;
                }
            }
        }

        /// <summary>
        /// Same timing as OnMicSwitch for the camera, but only VideoMute counts; a teacher lock
        /// does not end the timed period here.
        /// </summary>
        public void OnCameraSwitch()
        {
            if (m_live_report == null)
                return;
            if (SelfStudentData.VideoMute)
            {
                m_live_report.OpenVideoTime += Time.realtimeSinceStartup - m_live_report.OpenVideoBeginTime;

                var p = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).BuildLiveTrackProperties();
                p["coding_live_open_cam_start"] = Mathf.Round((Time.realtimeSinceStartup - m_live_report.OpenVideoBeginTime) * 100) / 100f;
                SensorsAnalytics.SensorsDataAPI.Track("time_live_cam", p);
            }
            else if (!SelfStudentData.VideoMute)
            {
                m_live_report.OpenVideoBeginTime = Time.realtimeSinceStartup;
            }
        }

        //自定义权限请求
        public bool RequestUserAuthorizedPermission(string _type)
        {
            bool state = false;
            return state;
        }
        /// <summary>
        /// Permission callbacks: both re-check the devices and notify the UI so it can update
        /// device state.
        /// </summary>
        private void _permissionCallbackOk(string _s)
        {
            CheckDeviceWork();
            VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_DEVICE");
        }

        private void _permissionCallbackOk(AsyncOperation _a)
        {
            CheckDeviceWork();
            VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_UPDATE_DEVICE");
        }

        /// <summary>
        /// Returns app name, platform and version joined with dashes; heartbeats send it as
        /// deviceInfo.
        /// </summary>
        public string FormatDeviceDeviceInfo()
        {
            return string.Format("{0}-{1}-{2}", GlobalSettings.AppName, (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).platform, AppDefines.AppVersion.ToString());
        }

        #region 大班课 视频上课流发送
        /// <summary>
        /// Big classes only. An allowStream command replaces the allowed set with its users list; a
        /// duplicate id in that list makes Dictionary.Add throw. Without a working camera the role
        /// is left as it is. Otherwise a listed student becomes a broadcaster with the mic muted,
        /// an unlisted one becomes an audience member, and the camera state is reapplied.
        /// </summary>
        public void OnRecNeedPushVideoStudentMsg(Common.Msg _msg, JsonData _expand)
        {
            if (!CurLiveClassInfo.isBigClassLive)
                return;
            Debug.LogFormat("OnRecNeedPushCameraStudentMsg {0}", _expand.ToJson());
            //current 听众接收允许推流指令
            //switch 老师会引导听众和主播, 听众需要切换的时候, 上传信令, 
            //主播这边判断收到的信令是否满足和自己的相关, 则切换状态
            if (_expand.ContainsKey("status") && _expand.ReadString("status") == "allowStream")
            {
                if (_expand.ContainsKey("users"))
                {
                    m_need_push_camera_students.Clear();
                    JsonData users = _expand["users"];
                    for (int i = 0; i < users.Count; ++i)
                    {
                        m_need_push_camera_students.Add((string)users[i], true);
                    }

                    if (!SelfStudentData.VideoWork)
                        return;
                    if (m_need_push_camera_students.ContainsKey(SelfStudentData.UserId))
                    {
                        if (IsAudience)
                        {
                            // The role changes before IsAudience is cleared and the camera is
                            // re-checked, so CheckSelfVideoEnable already sees the new role.
                            CurLivePlayer.SetClientRole(Agora.Rtc.CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
                            IsAudience = false;
                            CheckSelfVideoEnable();
                            CurLivePlayer.MuteLocalAudioStream(true);
                            Debug.LogFormat("LivePlayerManager 切换成主播");
                        }
                    }
                    else
                    {
                        if (!IsAudience)
                        {
                            CurLivePlayer.SetClientRole(Agora.Rtc.CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
                            IsAudience = true;
                            CheckSelfVideoEnable();
                            Debug.LogFormat("LivePlayerManager 切换成听众");
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Ignored before the channel is joined, when the role would not change, or outside big
        /// classes. A broadcaster gets local audio enabled and the mic unmuted with video kept
        /// muted; an audience member has both muted.
        /// </summary>
        public void SetBigClassPlayerRole(bool _audience)
        {
            if (!m_is_join_channel)
                return;
            if (m_bigclass_audience == _audience)
                return;

            if (!CurLiveClassInfo.isBigClassLive)
                return;

            if (!_audience)
            {
                CurLivePlayer.EnableLocalAudio(true);
                CurLivePlayer.SetClientRole(Agora.Rtc.CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
                m_bigclass_audience = false;
                CurLivePlayer.MuteLocalAudioStream(false);
                CurLivePlayer.MuteLocalVideoStream(true);
                Debug.LogFormat("SetBigClassPlayerRole 切换成主播");
            }
            else
            {
                CurLivePlayer.SetClientRole(Agora.Rtc.CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
                m_bigclass_audience = true;
                CurLivePlayer.MuteLocalAudioStream(true);
                CurLivePlayer.MuteLocalVideoStream(true);
                Debug.LogFormat("SetBigClassPlayerRole 切换成听众");
            }
        }
        #endregion

        /// <summary>
        /// Marks a student as on or off stage. For the local student it re-checks the main-channel
        /// publishing and sub-room membership and records stage timing. For another student, the
        /// video is unmuted on stage when the student is off the page and mute-all is off, and
        /// muted again when the student leaves the stage while off the page.
        /// </summary>
        public void SetStudentInDrag(bool _b, string _id, bool _isMaskCamera = false)
        {
            LiveStudentData studentData = Instance.GetStudentData(_id);
            if (studentData != null)
            {
                studentData.IsShowInDrag = _b;
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_STUDENT", studentData);
                if (studentData == SelfStudentData)
                {
                    CheckNeedPushlishSelfVideoStreamInMain();
                    _checkIsJoinOrLeaveSub();
                    if (studentData.IsShowInDrag)
                    {
                        // Stage timing starts here; the open-mic stage timer starts only if the
                        // mic is open at this point.
                        m_live_report.DragBeginTime = Time.realtimeSinceStartup;
                        if (!SelfStudentData.AudioMute && !SelfStudentData.AudioLock)
                        {
                            m_live_report.DragOpenMicBeginTime = Time.realtimeSinceStartup;
                        }
                        if (!_isMaskCamera)
                            (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).TrackSelfVideoUpType("real_on_stage");
                    }
                    else
                    {
                        if (!_isMaskCamera)
                        {
                            var p = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).BuildLiveTrackProperties();
                            p["on_stage_time"] = Mathf.Round((Time.realtimeSinceStartup - m_live_report.DragBeginTime) * 100) / 100f;
                            // Reported open-mic stage time is the total from earlier intervals
                            // plus the current one: 12 s banked, and now 50 s with a begin of 40
                            // s, gives 22.0.
                            p["coding_live_open_mic_start"] = Mathf.Round((m_live_report.DragOpenMicTime + Time.realtimeSinceStartup - m_live_report.DragOpenMicBeginTime) * 100) / 100f;
                            p["coding_live_speak_start"] = m_live_report.DragSpeakTime;
                            SensorsAnalytics.SensorsDataAPI.Track("video_on_stage", p);
                        }
                        // Stage totals are reset when the student leaves the stage, even when
                        // _isMaskCamera skipped the report.
                        m_live_report.DragOpenMicTime = 0;
                        m_live_report.DragSpeakTime = 0;
                    }
                }
                else if (_b)
                {
                    if (!IsStudentInCurPage(studentData.Uid) && !MuteAllVideoStream)
                        CurLivePlayer.MuteRemoteVideoStream(studentData.Uid, false);
                }
                else
                {
                    if (!IsStudentInCurPage(studentData.Uid))
                        CurLivePlayer.MuteRemoteVideoStream(studentData.Uid, true);
                }
            }
        }

        /// <summary>
        /// Whether the local camera should be published to the main channel. Only special sessions
        /// ever publish. In isSmallClassUp30p classes, Agora publishes when the student is on stage
        /// or on the teacher's page, and Tencent also when listed in the all-member publish list.
        /// In other classes both always publish.
        /// </summary>
        public bool IsNeedPushlishSelfVideoStreamInMain()
        {
            if (m_live_player_type == eLivePlayerType.eLivePlayerTypeSpecial)
            {
                if (StudentRtcType == eStudentRtcType.eStudentRtcType_Agora)
                {
                    if (CurLiveClassInfo.isSmallClassUp30p)
                    {
                        return SelfStudentData.IsShowInDrag || IsInTeacherCurPage;
                    }
                    else
                    {
                        return true;
                    }
                }
                else if (StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                {
                    if (CurLiveClassInfo.isSmallClassUp30p)
                    {
                        return SelfStudentData.IsShowInDrag || IsInTeacherCurPage || isInTeacherAllMember;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Agora special players only change the main-stream mute. Tencent special players also
        /// start or stop the preview together with it.
        /// </summary>
        public void CheckNeedPushlishSelfVideoStreamInMain()
        {
            if (CurLivePlayer is LivePlayerAgoraSpecial)
            {
                if (SelfStudentData.VideoLock || SelfStudentData.VideoMute)
                {
                    CurLivePlayer.MuteLocalVideoStream(true);
                }
                else
                {
                    if (IsNeedPushlishSelfVideoStreamInMain())
                        CurLivePlayer.MuteLocalVideoStream(false);
                    else
                        CurLivePlayer.MuteLocalVideoStream(true);
                }
            }
            else if (CurLivePlayer is LivePlayerTencentSpecial)
            {
                if (SelfStudentData.VideoLock || SelfStudentData.VideoMute)
                {
                    CurLivePlayer.StopPreview();
                    CurLivePlayer.MuteLocalVideoStream(true);
                }
                else
                {
                    if (IsNeedPushlishSelfVideoStreamInMain())
                    {
                        CurLivePlayer.StartPreview();
                        CurLivePlayer.MuteLocalVideoStream(false);
                    }
                    else
                    {
                        CurLivePlayer.StopPreview();
                        CurLivePlayer.MuteLocalVideoStream(true);
                    }
                }
            }
        }
        /// <summary>
        /// Only Agora special players have a separate sub stream. It follows the lock and mute
        /// flags alone, not the page rules.
        /// </summary>
        public void CheckNeedPushlishSelfVideoStreamInSub()
        {
            if (CurLivePlayer is LivePlayerAgoraSpecial)
            {
                if (SelfStudentData.VideoLock || SelfStudentData.VideoMute)
                {
                    CurLivePlayer.StopPreview();
                    CurLivePlayer.MuteLocalVideoStreamSub(true);
                }
                else
                {
                    CurLivePlayer.StartPreview();
                    CurLivePlayer.MuteLocalVideoStreamSub(false);
                }
            }
        }
        /// <summary>
        /// isSmallClassUp30p classes only. The sub room is joined when the student is in the
        /// all-member list and not on stage, and left when not in the list. A member who is on
        /// stage causes neither a join nor a leave.
        /// </summary>
        private void _checkIsJoinOrLeaveSub()
        {
            if (!CurLiveClassInfo.isSmallClassUp30p)
                return;
            if (!SelfStudentData.IsShowInDrag && isInTeacherAllMember)
            {
                CurLivePlayer.JoinLiveRoomSub(SubLiveRoomRc);
            }
            else if (!isInTeacherAllMember)
            {
                CurLivePlayer.LeaveLiveRoomSub(SubLiveRoomRc);
            }
        }
        /// <summary>
        /// Once the sub room is joined, the sub stream mute is reapplied.
        /// </summary>
        public void OnStudentJoinedSub(string _chanelId, uint _uId)
        {
            CheckNeedPushlishSelfVideoStreamInSub();
        }

        /// <summary>
        /// Joins or leaves the group room to match AppProxy's InEnterVideoGroup flag; nothing
        /// happens without a player.
        /// </summary>
        public void CheckIsJoinOrLeaveGroup()
        {
            if (CurLivePlayer == null)
                return;
            AppProxy proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            if (proxy.InEnterVideoGroup)
            {
                CurLivePlayer.JoinLiveRoomGroup(GroupLiveRoomRc);
            }
            else
            {
                CurLivePlayer.LeaveLiveRoomGroup(GroupLiveRoomRc);
            }
        }
        /// <summary>
        /// After the group room join, the local mic is unmuted and enabled, then both group streams
        /// are reapplied.
        /// </summary>
        public void OnStudentJoinedGroup(string _chanelId, uint _uId)
        {
            SelfStudentData.AudioMute = false;
            CurLivePlayer.EnableLocalAudio(true);
            CheckNeedPushlishSelfAudioStreamInGroup();
            CheckNeedPushlishSelfVideoStreamInGroup();
        }

        /// <summary>
        /// Big-class players only: group-room audio is muted when the local mic is locked or muted.
        /// </summary>
        public void CheckNeedPushlishSelfAudioStreamInGroup()
        {
            if (CurLivePlayer is LivePlayerAgoraBigClass || CurLivePlayer is LivePlayerTencentBigClass)
            {
                if (SelfStudentData.AudioLock || SelfStudentData.AudioMute)
                {
                    CurLivePlayer.MuteLocalAudioStreamGroup(true);
                }
                else
                {
                    CurLivePlayer.MuteLocalAudioStreamGroup(false);
                }
            }
        }

        /// <summary>
        /// Big-class players only: group-room video follows the lock and mute flags, and AppProxy
        /// is told the new state.
        /// </summary>
        public void CheckNeedPushlishSelfVideoStreamInGroup()
        {
            if (CurLivePlayer is LivePlayerAgoraBigClass || CurLivePlayer is LivePlayerTencentBigClass)
            {
                if (SelfStudentData.VideoLock || SelfStudentData.VideoMute)
                {
                    CurLivePlayer.StopPreview();
                    CurLivePlayer.MuteLocalVideoStreamGroup(true);
                    (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).OnGroupUserVideoEnable(0, false);
                }
                else
                {
                    CurLivePlayer.StartPreview();
                    CurLivePlayer.MuteLocalVideoStreamGroup(false);
                    (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).OnGroupUserVideoEnable(0, true);
                }
            }
        }
        /// <summary>
        /// Builds the name of the GameObject that holds a camera TextureManager. Id "0", an empty
        /// channel, primary camera and RGBA frames give
        /// "TextureManager_0__VIDEO_SOURCE_CAMERA_PRIMARY_FRAME_TYPE_RGBA".
        /// </summary>
        private string _getCameraTextureName(string id, string _channelId, Agora.Rtc.VIDEO_SOURCE_TYPE _sourceType, Agora.Rtc.VIDEO_OBSERVER_FRAME_TYPE _frameType)
        {
            return "TextureManager_" + id + "_" + _channelId + "_" + _sourceType.ToString() + "_" + _frameType.ToString();
        }
        /// <summary>
        /// Returns the current local camera frame as JPG bytes, or null when no frame is available,
        /// on an exception, or when neither RTC vendor is set.
        /// </summary>
        public byte[] GetSelfCameraTextureData()
        {
            if (StudentRtcType == eStudentRtcType.eStudentRtcType_Agora)
            {
                try
                {
                    string name = _getCameraTextureName("0", string.Empty, Agora.Rtc.VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY, Agora.Rtc.VIDEO_OBSERVER_FRAME_TYPE.FRAME_TYPE_RGBA);
                    // GameObject.Find returns only active objects, so the Agora snapshot is null
                    // while the local texture object is missing or inactive.
                    GameObject go = GameObject.Find(name);
                    if (go == null)
                        return null;
                    Agora.Rtc.TextureManager texture = go.GetComponent<Agora.Rtc.TextureManager>();
                    if (texture == null)
                        return null;
                    if (texture.Texture == null)
                        return null;
                    if (texture.Texture.width == 0 || texture.Texture.height == 0)
                        return null;
                    // The buffer is rebuilt with the source size, format and mip count only when
                    // its size differs, so the raw data always fits.
                    if (m_texture == null || texture.Texture.width != m_texture.width || texture.Texture.height != m_texture.height)
                        m_texture = new Texture2D(texture.Texture.width, texture.Texture.height, texture.Texture.format, texture.Texture.mipmapCount, false);

                    m_texture.LoadRawTextureData(texture.Texture.GetRawTextureData());
                    m_texture.Apply(false);
                    return m_texture.EncodeToJPG();
                }
                catch (Exception exc)
                {
                    Debug.LogErrorFormat("GetSelfCameraTextureData error {0} {1}", exc.ToString(), exc.StackTrace);
                    return null;
                }
            }
            else if (StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
            {
                try
                {
                    var renderer = RtcTencentVideoSurface.GetRender(string.Empty);
                    if (renderer != null)
                    {
                        var bytes = renderer.GetTextureByte();
                        if (bytes == null || bytes.Length == 0)
                            return null;
                        TRTCVideoFrame frame = renderer.GetTRTCVideoFrame();
                        // The Tencent path sizes the buffer from the frame and converts the frame
                        // format to a texture format; the buffer is rebuilt only when the size
                        // changes.
                        if (m_texture == null || m_texture.width != (int)frame.width || m_texture.height != (int)frame.height)
                        {
                            m_texture = new Texture2D((int)frame.width, (int)frame.height, TRTCUnityVideoRender.TRTCVideoFormatToTextureFormat(frame.videoFormat),
                                false);
                            m_texture.filterMode = FilterMode.Trilinear;
                        }
                        m_texture.LoadRawTextureData(bytes);
                        m_texture.Apply(false);
                        return m_texture.EncodeToJPG();
                    }
                    return null;
                }
                catch (Exception exc)
                {
                    Debug.LogErrorFormat("Tencent GetSelfCameraTextureData error {0} {1}", exc.ToString(), exc.StackTrace);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Rates the device by system memory in MB: 1024 or less gives 50, then one step of 10 for
        /// each doubling up to 16384, and 100 above that. 3000 MB gives 70.
        /// </summary>
        public int GetDeviceScore()
        {
            int memory = SystemInfo.systemMemorySize;

            if (memory <= 1024)
                return 50;
            else if (memory <= 2048)
                return 60;
            else if (memory <= 4096)
                return 70;
            else if (memory <= 8192)
                return 80;
            else if (memory <= 16384)
                return 90;
            else
                return 100;
        }

        /// <summary>
        /// Only special players support stickers; others show a hint and do nothing.
        /// </summary>
        public void SetVideoEffectObj(string _name)
        {
            if (CurLivePlayer is LivePlayerAgoraSpecial || CurLivePlayer is LivePlayerTencentSpecial)
            {
                CurLivePlayer.SetVideoEffectObj(_name);
            }
            else
            {
                VeryFacade.Instance.ShowHint("当前直播不支持贴纸效果", true);
            }
        }

        /// <summary>
        /// In replay mode, media players come from the replay player; otherwise from the live
        /// player. Returns null when there is no class info in AppProxy or no live player.
        /// </summary>
        public Agora.Rtc.IMediaPlayer CreateAgoraMediaPlayer(LiveReplayMediaPlayer _player, string _name)
        {
            AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            if (appProxy.CurLiveClassInfo == null)
            {
                return null;
            }

            if (appProxy.CurLiveClassInfo.IsRecord)
                return LiveReplayManager.Instance.ReplayPlayer.CreateAgoraMediaPlayer(_player, _name);
            else
                return CurLivePlayer?.CreateAgoraMediaPlayer(_player, _name);
        }

        /// <summary>
        /// Uses the same replay or live routing as CreateAgoraMediaPlayer, so a player is destroyed
        /// by the side that created it.
        /// </summary>
        public void DestroyAgoraMediaPlayer(Agora.Rtc.IMediaPlayer _player)
        {
            AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            if (appProxy.CurLiveClassInfo == null)
            {
                return;
            }

            if (appProxy.CurLiveClassInfo.IsRecord)
                LiveReplayManager.Instance.ReplayPlayer.DestroyAgoraMediaPlayer(_player);
            else
                CurLivePlayer?.DestroyAgoraMediaPlayer(_player);
        }

        /// <summary>
        /// Sends one message to a single target. Both copies share a new msgId and time. With
        /// bothSend, a protobuf copy, Base64-encoded, goes through the first client; the JSON copy
        /// always goes through the second. expand must not be null, because it is serialised before
        /// the branch.
        /// </summary>
        public void SendC2CMessage(string targetId, Common.ConversationType conversationType, Common.MsgType msgType, JsonData expand, string msgText = "", bool bothSend = false)
        {
            AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            string msgId = Guid.NewGuid().ToString();
            long time = TimeUtil.GetTimestampMillisecond();
            string expandString = expand.ToJson();
            string nickName = !string.IsNullOrEmpty(appProxy.UserInfo.nickname) ? appProxy.UserInfo.nickname : "小创客";
            string avatar = !string.IsNullOrEmpty(appProxy.UserInfo.childAvatar) ? appProxy.UserInfo.childAvatar : appProxy.DefaultHeadIcon;
            if (bothSend)
            {
                Common.Msg msg = new Common.Msg
                {
                    ConversationType = conversationType,
                    MsgType = msgType,
                    MsgText = msgText,
                    Time = time,
                    Expand = Google.Protobuf.ByteString.CopyFromUtf8(expandString),
                    NickName = nickName,
                    Avatar = avatar,
                    Role = Common.Role.Stu,
                    From = string.Format("{0}", appProxy.UserId),
                    To = CurLiveClassInfo.liveId,
                    MsgId = msgId,
                };
                // Expand is stored as UTF-8 bytes of its JSON text in the protobuf copy, while the
                // JSON copy below carries the same text as a string.
                CurLiveMsg.SendMessage(targetId, Convert.ToBase64String(msg.ToByteArray()));
            }

            JsonData jsonData = new JsonData
            {
                ["conversationType"] = (int)conversationType,
                ["msgType"] = (int)msgType,
                ["msgText"] = msgText,
                ["time"] = time,
                ["expand"] = expandString,
                ["nickName"] = nickName,
                ["avatar"] = avatar,
                ["role"] = 2,
                ["from"] = string.Format("{0}", appProxy.UserId),
                ["to"] = CurLiveClassInfo.liveId,
                ["msgId"] = msgId,
            };
            CurLiveMsg2.SendMessage(targetId, jsonData.ToJson());
        }
    }
}

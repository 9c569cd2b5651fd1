/*
 * Connects the app to a web-hosted IM client through a JS bridge, and to an AI-tutor websocket,
 * and owns the chat message list they both fill. Init registers frame callbacks, hands a key to
 * the bridge and, after a delay, runs Connect, which fetches a token and polls for a result that
 * the bridge's status callback writes. Incoming text messages are queued by the bridge callback
 * and drained each frame in OnUpdate, parsed by CreateRCMessage and CreateMsgBody, then either
 * passed to the class controller or stored through AddMsg. In AI-teacher mode StartWSClient opens
 * a websocket whose streamed start, message and end frames fill placeholder messages kept in
 * curAIWaitMessageDict, while OnUpdateAI manages the AI session and times out stalled answers.
 * Destroy detaches everything, and Init sets up the bridge again only after Destroy has run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Scripts.Hotfix;

using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;
using Vector2 = UnityEngine.Vector2;
using FairyGUI;
using Hetu.Block;
using System.IO;
using Best.WebSockets;
using VeryFS.Utilities.Async;
using SensorsAnalytics;
using Debug = UnityEngine.Debug;
using VeryFS.Framework.App;
using Cysharp.Threading.Tasks;
using UnityEngine.Networking;
using Scripts.Application.Models;
namespace Scripts.Hotfix
{
    public class IMHelper
    {
        const string TAG = "IMHelper";
        /// <summary>
        /// Seconds between online-status polls in OnUpdate, compared against _heartBeatTime, which
        /// grows by each frame's delta.
        /// </summary>
        float HeartBeatInterval = 30;

        private static IMHelper _instance = null;

        /// <summary>
        /// Unix time in seconds, taken when Init gets past the live-course check; OnUpdate ignores
        /// command-type messages stamped earlier than this, and Destroy resets it to 0.
        /// </summary>
        private long _initTime;
        /// <summary>
        /// Seconds spent in a non-connecting status while initialised; OnUpdate starts Connect once
        /// this reaches 15, and Connect sets it back to 0 at every attempt.
        /// </summary>
        private float _offlineDuration;
        /// <summary>
        /// Starts at 5 and grows only while SendHeartBeat is true, so the first status poll comes
        /// about 25 s after it is enabled (30 minus 5); clearing the flag sets this to 0.
        /// </summary>
        private float _heartBeatTime = 5;
        private bool _initialized = false;
        /// <summary>
        /// The one shared chat list: MessagesData returns this same instance, AddMsg appends to it
        /// and dedupes by msgId, and the tail-scanning helpers expect the newest entries at the
        /// end.
        /// </summary>
        private List<IMMessage> _messages = new List<IMMessage>();
        private bool _sendHeartBeat = false;
        private bool _pauseReceiveMsg = false;
        /// <summary>
        /// Cached IM token reused across Connect attempts; Connect clears it after a failed attempt
        /// so that the next attempt fetches a fresh one.
        /// </summary>
        private string _token;
        private AppProxy _appProxy;
        /// <summary>
        /// Class id passed to the periodic online-status poll in OnUpdate.
        /// </summary>
        private int _classId;
        private IMData _imData;

        /// <summary>
        /// Called on every ConnectStatus assignment, repeats of the same value included, so
        /// listeners can see Unknown followed at once by another state.
        /// </summary>
        public Action<ConnectionStatus> ConnectCallback;

        public string Token => _token;
        public int ClassId
        {
            get
            {
                return _classId;
            }
            set
            {
                _classId = value;
            }
        }

        public int UnitId { get; set; }

        public List<IMMessage> MessagesData
        {
            get
            {
                return _messages;
            }
        }

        public bool SendHeartBeat
        {
            get => _sendHeartBeat;
            // Clearing the flag also zeroes the timer, so turning it on again waits a full 30 s
            // interval before the first poll.
            set
            {
                _sendHeartBeat = value;
                if(!_sendHeartBeat)
                {
                    _heartBeatTime = 0;
                }
            }
        }

        public IMData IMData => _imData;

        public bool PauseReceiveMsg
        {
            get => _pauseReceiveMsg;
            set {
                _pauseReceiveMsg = value;
            }
        }

        /// <summary>
        /// Filled by the bridge's message callback and emptied on the frame loop by OnUpdate; the
        /// concurrent queue carries raw JSON strings between the two sides with no lock in this
        /// class.
        /// </summary>
        private readonly ConcurrentQueue<string> _msgQueue = new ConcurrentQueue<string>();
        public ConcurrentQueue<string> MsgQueue => _msgQueue;

        private ConnectionStatus _connectionStatus = ConnectionStatus.Unknown;
        public ConnectionStatus ConnectStatus
        {
            get
            {
                return _connectionStatus;
            }
            set
            {
                _connectionStatus = value;
                ConnectCallback?.Invoke(_connectionStatus);
            }
        }

        private MsgDataBase _msgDatabase;
        public MsgDataBase MsgDatabase => _msgDatabase;

        /// <summary>
        /// Gate for OnUpdate: while false no queued message is processed, and the status poll and
        /// reconnect checks are skipped.
        /// </summary>
        private bool _ready = false;
        public bool Ready
        {
            get => _ready;
            set
            {
                _ready = value;
            }
        }

        private OnlineClass? _onlineClass;
        /// <summary>
        /// Creates the class controller on first access and fetches the app proxy from the facade
        /// if Init has not supplied one; Init builds the controller the same way when none exists
        /// yet.
        /// </summary>
        public OnlineClass OnlineClassInstance { get
            {
                if (_onlineClass == null)
                {
                    if (_appProxy == null)
                    {
                        _appProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                    }
                    _onlineClass = new OnlineClass(_appProxy);
                }

                return _onlineClass;
            }
        }

        private string _rongYunKey;
        /// <summary>
        /// Stored online flag for a human teacher; IsTeacherOnline ignores it while the AI teacher
        /// is active.
        /// </summary>
        private bool _teacherOnline = false;
        /// <summary>
        /// Private, so Instance is the only way to get the helper; IMData is built once here and
        /// re-initialised on each Init.
        /// </summary>
        IMHelper()
        {
            _imData = new IMData();
        }

        public static IMHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new IMHelper();
                }
                return _instance;
            }
        }
        /// <summary>
        /// For the AI teacher the answer depends only on network reachability; for any other type
        /// it is the stored flag. The setter always writes the flag, even in AI mode, so a value
        /// set then applies after a switch to a human teacher.
        /// </summary>
        public bool IsTeacherOnline { 
            get {
                if (teacherType == IMTeacherType.AITeacher)
                {
                    if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    return _teacherOnline;
                }
            }
            set
            {
                _teacherOnline = value;
            }
        }

        /// <summary>
        /// Written by the bridge status callback and polled by Connect: 0 while waiting, 1 after
        /// CONNECTED, 2 after CONNECT_FAILED. Any other status leaves 0, so Connect keeps waiting
        /// until its 30 s timeout.
        /// </summary>
        private int _connectRet = 0;

        /// <summary>
        /// Async void, so callers cannot await it and exceptions end in the catch below. The emoji
        /// table check runs on every call, but the rest runs only when not yet initialised. In a
        /// live course that is not a replay it stops after resetting data and before _initialized
        /// is set, so the next call repeats the setup.
        /// </summary>
        public async void Init(AppProxy appProxy)
        {
            try
            {
                if (IMMainView.emojiDic == null) IMMainView.InitEmojiDic();

                if (_initialized)
                {
                    return;
                }

                _appProxy = appProxy;
                if (_onlineClass == null)
                {
                    _onlineClass = new OnlineClass(_appProxy);
                }
                IsClosed = false;
                // OnUpdate and OnUpdateAI are detached before they are attached, so neither a
                // repeated Init in a live course (which never sets _initialized) nor Init after
                // Destroy double-subscribes.
                VeryFS.Framework.App.AppModule.onUpdate -= OnUpdate;
                VeryFS.Framework.App.AppModule.onUpdate -= OnUpdateAI;
                VeryFS.Framework.App.AppModule.onUpdate += OnUpdate;
                VeryFS.Framework.App.AppModule.onUpdate += OnUpdateAI;
                // Resets IM data, opens a message database for the current user and empties the
                // list before any message can arrive; setting ConnectStatus to Unknown fires the
                // callback.
                _imData.Init();
                _msgDatabase = new MsgDataBase(_appProxy.UserId);
                _messages.Clear();
                ConnectStatus = ConnectionStatus.Unknown;
            
                // In a live course that is not a replay, the frame callbacks and data are ready
                // but no IM connection is made.
                if (appProxy.isInLiveCourse && !appProxy.IsInLiveReplay)
                {
                    return;
                }
                // Taken before connecting, so OnUpdate can compare command timestamps against the
                // moment this session began.
                _initTime = TimeUtil.GetTimestampSecond();
                HotLog.LogTrack(TAG, $"IM init - timeStamp: {_initTime}");
                string rongYunKey = WebAPI.IsTesting ? GlobalSettings.RongYunKeyDev : GlobalSettings.RongYunKey;
                Debug.Log("IMHelper rongYunKey:"+rongYunKey);
                SetupRCIMWeb(rongYunKey);
                // Set before the 2 s wait so that a Destroy during the wait clears it, and the
                // check below then skips Connect.
                _initialized = true;
                //网页端很小，网页端资源初始化需要预留更多时间
                await VeryFS.Utilities.Async.FSTask.Delay(2000);
                if (_initialized)
                {
                   // Connect can run for about two and a half minutes at most: five attempts of up
                   // to 30 s each, plus a 2 s pause whenever the bridge was replaced.
                   await Instance.Connect();
                }
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("IM init exception {0}",e.ToString());
            }

        }

        /// <summary>
        /// The frame callbacks are detached and the websocket is stopped with isClosed true (so
        /// StartWSClient refuses until Init clears IsClosed) even when not initialised. The bridge
        /// teardown and state reset run only after an Init got far enough to set _initialized.
        /// </summary>
        public void Destroy()
        {
            VeryFS.Framework.App.AppModule.onUpdate -= OnUpdate;
            VeryFS.Framework.App.AppModule.onUpdate -= OnUpdateAI;
            StopWSClient(true);
            if (!_initialized)
                return;

            // The JS side is told to destroy itself before the bridge component is destroyed; a
            // recreated bridge has a new instance id, which Connect compares against
            // _rongYunWebId.
            JSWebAPI.Instance.CallFunction("destroy");
            UnityEngine.Object.Destroy(JSWebAPI.Instance);
            _initialized = false;
            _ready = false;
            _token = string.Empty;
            _sendHeartBeat = false;
            // Goes through the property setter, which only writes the stored flag.
            IsTeacherOnline = false;
            _initTime = 0L;
            // Switching to Unknown clears the AI session and stops the websocket; when the type is
            // already Unknown, SetTeacherType returns without doing anything.
            SetTeacherType(IMTeacherType.Unknown);
            HotLog.LogTrack(TAG, $"IM Destroy");
        }

        private int _rongYunWebId = 0;
        /// <summary>
        /// Stores the key and the bridge's instance id so that Connect can spot a replaced bridge
        /// and repeat this setup. Then it registers two bridge callbacks: batches of incoming
        /// messages go to OnMessageReceived, and connection states go to the lambda that maps them
        /// onto ConnectStatus.
        /// </summary>
        void SetupRCIMWeb(string rongYunKey)
        {
            _rongYunKey = rongYunKey;
            JSWebAPI.Instance.InitRCIM(rongYunKey);
            _rongYunWebId = JSWebAPI.Instance.GetInstanceID();
            JSWebAPI.Instance.RegisterFunction("unityOnMessageReceived", OnMessageReceived);
            JSWebAPI.Instance.RegisterFunction("rcConnectStatus", args =>
            {
                string status = (string)args[0];
                HotLog.LogTrack("web connect callback", status);
                // Reset to Unknown first, so listeners always see Unknown and then the mapped
                // state; a status not listed below stays Unknown, which OnUpdate counts as offline
                // time.
                ConnectStatus = ConnectionStatus.Unknown;
                // Every status is also sent as a tracking event tagged with the platform name and
                // the raw status.
                WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_rong_cloud",
                    UnityEngine.Application.platform.ToString() +　"_" + status, 0));
                switch (status)
                {
                    case "DISCONNECT":
                        ConnectStatus = ConnectionStatus.DisConnected;
                        break;
                    case "CONNECTED": 
                        ConnectStatus = ConnectionStatus.Connected;
                        // Setting 1 ends Connect's poll on its next 100 ms tick, and Connect then
                        // leaves its retry loop.
                        _connectRet = 1;
                        break;
                    case "CONNECTING":
                        ConnectStatus = ConnectionStatus.Connecting;
                        break;
                    case "KICKED_OFFLINE_BY_OTHER_CLIENT":
                        ConnectStatus = ConnectionStatus.KickedByOtherClient;
                        break;
                    case "CONNECT_FAILED":
                        ConnectStatus = ConnectionStatus.CONNECT_FAILED;
                        // Setting 2 ends the poll early, and Connect counts the attempt as failed.
                        _connectRet = 2;
                        break;
                }
            });
        }

        /// <summary>
        /// Does nothing in a live course that is not a replay. Each attempt reuses the cached token
        /// or fetches one, asks the bridge to connect, then polls _connectRet every 100 ms for up
        /// to 300 ticks (30 s). A success ends the loop; otherwise the token is dropped, the bridge
        /// is set up again if its instance changed, and up to five attempts run while initialised.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask Connect()
        {
            if (_appProxy.isInLiveCourse && !_appProxy.IsInLiveReplay)
            {
                return;
            }
            int retryCount = 0;
            do
            {
                // Reset for each attempt so that an earlier result cannot end this poll. Zeroing
                // the offline time and switching to RequetingToken keep OnUpdate from starting a
                // second Connect while this one runs.
                _connectRet = 0;
                _offlineDuration = 0;
                ConnectStatus = ConnectionStatus.RequetingToken;
                string tokenStr = _token;
                if (string.IsNullOrEmpty(tokenStr))
                {
                    tokenStr = await _appProxy.GetIMToken(); 
                }

                if (string.IsNullOrEmpty(tokenStr))
                {
                    HotLog.LogTrack(TAG, $"im token is null or empty.");
                    retryCount++;
                    // In a do-while, continue jumps to the loop condition, so a missing token
                    // still counts toward the five attempts and skips the connect step.
                    continue;
                }

                HotLog.LogTrack(TAG, "Begin Connect");
                _token = tokenStr;
                ConnectStatus = ConnectionStatus.Connecting;
                JSWebAPI.Instance.ConnectRCIM(tokenStr);
                int count = 0;
                // Also stops early when Destroy clears _initialized, which then ends the outer
                // loop as well.
                while (_initialized && _connectRet == 0 && count < (300))
                {
                    await VeryFS.Utilities.Async.FSTask.Delay(100);
                    count++;
                }

                HotLog.LogTrack(TAG,
                    $"connect result :  connected:{_connectRet == 1}, connectRet:{_connectRet}, retryCount:{retryCount}");

                if (_connectRet == 1)
                {
                    break;
                }
                retryCount++;
                // A failed attempt discards the token, so the next attempt asks the proxy for a
                // new one.
                _token = string.Empty;
                int instanceId = JSWebAPI.Instance.GetInstanceID();
                // A different id means the bridge component was recreated; the key and callbacks
                // are registered again, with the same 2 s settle time Init allows.
                if (instanceId != _rongYunWebId)
                {
                    Debug.Log(TAG + 
                        $" JSWebAPI instance changed({_rongYunWebId} -> {instanceId}), re-init RCIM before retry. key:{_rongYunKey}");
                    SetupRCIMWeb(_rongYunKey);
                    await VeryFS.Utilities.Async.FSTask.Delay(2000);
                }
            } while (retryCount < 5 && _initialized);

            // This is only reached when the last attempt obtained no token. A connect that times
            // out with a valid token leaves the last status from the JS callback.
            if (_connectionStatus == ConnectionStatus.RequetingToken)
            {
                ConnectStatus = ConnectionStatus.TokenFailed;
            }
        }


        /// <summary>
        /// Asks the proxy for the room id of the class and unit and joins that room through the
        /// bridge; an empty id is only logged. Skipped in a live course that is not a replay.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask JoinBroadcastRoom(int classId, int unitId)
        {
            if (_appProxy.isInLiveCourse && !_appProxy.IsInLiveReplay)
            {
                return;
            }
            HotLog.LogTrack(TAG, $"Begin JoinBroadcastRoom classId:{classId}, unitId:{unitId}");
            var roomId = await _appProxy.GetClassRoomId(classId, unitId);
            if (!string.IsNullOrEmpty(roomId))
            {
                JSWebAPI.Instance.JoinRCRoom(roomId);
            }
            else
            {
                HotLog.Error("Cannot join broadcast room, roomId is null");
            }

        }

        /// <summary>
        /// Runs from the bridge callback with a batch of messages. Only entries with receivedStatus
        /// 1 and type RC:TxtMsg are kept, and their raw JSON is queued for OnUpdate instead of
        /// being parsed here. An exception on one entry abandons the rest of that batch.
        /// </summary>
        void OnMessageReceived(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            try
            {
                
                var messages = args[0]["messages"];
                for (int i = 0; i < messages.Count; i++)
                {
                    var message = messages[i];
                    int receivedStatus = (int)message["receivedStatus"];

                    if (receivedStatus != 1)
                        continue;

                    string messageType = (string)message["messageType"];

                    if (messageType != "RC:TxtMsg")
                        continue;

                    string json = message.AsJSON;
                    //当你收到第一条消息的时候，可能onlineclass界面还没有初始化好
                    _msgQueue.Enqueue(json);

                }
            }
            catch(Exception e)
            {
                HotLog.Error($"IMHelper.OnMessageReceived parse exception: {e.Message}");
            }
        }

        /// <summary>
        /// Runs every frame through AppModule.onUpdate. The class controller updates first, even in
        /// a live course, where everything else is skipped. After that it drains the message queue,
        /// runs the status-poll timer and watches for a long disconnection.
        /// </summary>
        public void OnUpdate()
        {
            _onlineClass?.Update();
            
            if (_appProxy.isInLiveCourse && !_appProxy.IsInLiveReplay)
            {
                return;
            }
            if (!_msgQueue.IsEmpty)
            {
                while (true)
                {
                    if (!_msgQueue.TryDequeue(out var msgJsonStr))
                    {
                        break;
                    }
                    // Ready is checked after each dequeue; while it is false the method returns
                    // for this frame and the remaining strings stay queued.
                    if (!_ready)
                        return;
                    // A parse failure gives null, which is only logged.
                    IMMessage imMessage = CreateRCMessage(msgJsonStr);
                  
                    Debug.Log($"IMHelper ReceiveMsg " + (imMessage != null ? $"id:{imMessage.msgId} time:{imMessage.msgTime}" : "msg is null"));
                    if (imMessage != null)
                    {
                        if (imMessage.msgBody != null)
                        {
                            if (imMessage.msgBody is CmdMsgBody cmd)
                            {
                                // A view_communicate command is answered with code 10 during a
                                // guide or code 11 while walkie-talkie audio plays. Returning here
                                // ends this frame's processing, so this message gets no
                                // notification and the rest of the queue waits a frame.
                                if (cmd.type == "view_communicate")
                                {
                                    if (_appProxy.curGuideType != GeneGuideType.None)
                                    {
                                        Debug.Log("ConnectMicphoneMediator OnRegister InGuide hang up");
                                        _appProxy.SendConnectMicphoneCmdMsg(10);
                                        return;
                                    }

                                    if (WalkieTalkieManager.IsPlaying)
                                    {
                                        Debug.Log("ConnectMicphoneMediator OnRegister WalkieTalkie Playing hang up");
                                        _appProxy.SendConnectMicphoneCmdMsg(11);
                                        return;
                                    }
                                }
                            }

                            //只告诉C#消息到达了，C#收到消息后， 保存到数据库并传回到WebView/WebGL 让WebView触发msgJson相关的display动作
                            VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("EVT_IM_NATIVE_VIEW_MESSAGE_ARRIVED", msgJsonStr);
                            // These body types are class-control commands: they go to the class
                            // controller and are not stored in the chat list.
                            if (imMessage.msgBody is CmdMsgBody
                                || imMessage.msgBody is BroadcastAudioMsg
                                || imMessage.msgBody is BroadcastVideoMsg
                                || imMessage.msgBody is PromptTipMsg
                                || imMessage.msgBody is OfflineClassCmdMsg
                                || imMessage.msgBody is DistributeQuestionMsg
                                || imMessage.msgBody is JumpToNodeMsg
                            )
                            {
                                // Once server time is adjusted, a command stamped before Init (for
                                // example msgTime 990 against _initTime 1000) is ignored, and
                                // returning leaves the rest of the queue for the next frame. A
                                // msgTime of 0 is never filtered.
                                if (TimeUtil.ServerTimeAdjusted && imMessage.msgTime > 0 && imMessage.msgTime < _initTime)
                                {
                                    return;
                                }
                                _onlineClass?.HandleIMMessage(imMessage);
                            }
                            else if (_appProxy.IsCurrentTeacherMsg(imMessage.sender))
                            {
                                // A new teacher message hides quick replies on every earlier
                                // message and clears the AI start marker and the tail retry button
                                // before it is appended.
                                foreach (var m in _messages)
                                {
                                    m.quickReplyShowed = true;
                                }

                                RemoveAIStartMessages();
                                //AI返回了消息则移除消息尾部的重试按钮
                                RemoveTailMessageRetryBtn();
                                AddMsg(new IMMessage[] { imMessage });
                                _appProxy.SendNotification("EVT_IM_MESSAGE_ARRIVED", imMessage);
                                // Phone, split-bar, AI start, AI end and AI answer-wait entries do
                                // not raise the unread count; every other type adds one.
                                if (imMessage.messageType != IMMessage.MessageType.Phone &&
                                    imMessage.messageType != IMMessage.MessageType.SplitBar && imMessage.messageType != IMMessage.MessageType.AIStart && imMessage.messageType != IMMessage.MessageType.AIEnd
                                    && imMessage.messageType != IMMessage.MessageType.AIAnswerWait)
                                {
                                    _appProxy.UnreadMessageCount += 1;
                                }
                            }

                        }

                    }
                }
            }
            // The poll and reconnect checks below are skipped while not ready, and also on frames
            // where queue processing returned early.
            if (!_ready)
                return;

            if(_sendHeartBeat)
            {
                _heartBeatTime += Time.deltaTime;

                // With the 30 s interval the poll fires on the first frame after the total passes
                // 30. The timer resets even when the network is unreachable, so the next attempt
                // waits another full interval.
                if (_heartBeatTime > HeartBeatInterval)
                {
                    _heartBeatTime = 0;
                    if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable)
                    {
                        return;
                    }
                    _appProxy.GetOnlineStatus(ClassId);
                }
            }
            if(_initialized)
            {
                // These three states count as online; every other state, Unknown included, adds to
                // the offline time.
                if(_connectionStatus == ConnectionStatus.Connecting ||
                   _connectionStatus == ConnectionStatus.RequetingToken ||
                   _connectionStatus == ConnectionStatus.Connected)
                {
                    _offlineDuration = 0;
                }
                else
                {
                    _offlineDuration += Time.deltaTime;
                    // After 15 s offline Connect is started without being awaited; it resets the
                    // counter and sets RequetingToken at once, so one offline spell starts one
                    // Connect.
                    if (_offlineDuration >= 15)
                    {
                        Connect();
                    }
                }
            }

        }

        /// <summary>
        /// Maps the contentType string onto the message type enum; any string not listed, null
        /// included, gives Unknown.
        /// </summary>
        public IMMessage.MessageType GetMessageType(string contentType)
        {
            switch (contentType)
            {
                case "TXT":
                    return IMMessage.MessageType.Text;
                case "IMG":
                    return IMMessage.MessageType.Image;
                case "AUDIO":
                    return IMMessage.MessageType.Voice;
                case "CMD":
                    return IMMessage.MessageType.Cmd;
                case "CUSTOM":
                    return IMMessage.MessageType.Custom;
                case "PHONE":
                    return IMMessage.MessageType.Phone;
                case "VIDEO":
                    return IMMessage.MessageType.Video;
                case "CODE":
                    return IMMessage.MessageType.Code;
                case "SPLIT_BAR":
                    return IMMessage.MessageType.SplitBar;
                case "AI_HELLO":
                    return IMMessage.MessageType.AIHello;
                case "AI_END":
                    return IMMessage.MessageType.AIEnd;
                case "AI_ANSWER_WAIT":
                    return IMMessage.MessageType.AIAnswerWait;
                case "AI_START":
                    return IMMessage.MessageType.AIStart;
            }

            return IMMessage.MessageType.Unknown;
        }

        /// <summary>
        /// Builds the body object for a contentType. An unlisted type, a VIDEO without videoMsg, or
        /// a CUSTOM subtype that is not handled gives null. A missing required field throws, and
        /// the caller's catch handles it. After the switch, recall and extra are copied onto any
        /// body that was built.
        /// </summary>
        public MsgBody CreateMsgBody(JsonData msgBody)
        {
            string contentType = (string)msgBody["contentType"];
            MsgBody body = null;
            switch (contentType)
            {
                case "TXT":
                    body = new TextMsgBody((string)msgBody["txtMsg"]["txt"]);
                    break;
                case "IMG":
                {
                    ImageMsgBody image = new ImageMsgBody();
                    if (msgBody["imgMsg"]["url"] != null)
                        image.ossUrl = (string)msgBody["imgMsg"]["url"];
                    body = image;
                    break;
                }
                case "VIDEO":
                {
  
                    if (msgBody.ContainsKey("videoMsg"))
                    {
                        body = VideoMsgBody.FromJson(msgBody["videoMsg"]);
                    }

                    break;
                }
                case "AUDIO":
                {
                    AudioMsgBody audio = new AudioMsgBody();
                    if (msgBody["audioMsg"]["url"] != null)
                        audio.ossUrl = (string)msgBody["audioMsg"]["url"];
                    if (msgBody.ContainsKey("extra"))
                    {
                        JsonData lenObj = msgBody["extra"]["audioLen"];
                        audio.length = 0;
                        // audioLen can arrive as a numeric string, a double or an int: "3.5" and
                        // 3.5 both give 3.5 and 4 gives 4; any other form leaves 0.
                        if (lenObj.GetJsonType() == JsonType.String && float.TryParse((string)lenObj, out var outFloat))
                            audio.length = outFloat;
                        else if (lenObj.GetJsonType() == JsonType.Double)
                            audio.length = (float)(double)lenObj;
                        else if (lenObj.GetJsonType() == JsonType.Int)
                            audio.length = (int)lenObj;
                    }
                    body = audio;
                    break;
                }
                case "CMD":
                {
                    var cmdBody = new CmdMsgBody(0);
                    cmdBody.type = (string)msgBody["cmdMsg"]["type"];
                    
                    if (msgBody.ContainsKey("projectId"))
                    {
                        cmdBody.projectId = (int)msgBody["projectId"];
                    }
                    
                    // The top-level messageId is taken only when it is stored as a long. A
                    // cmdMsg.msgId overrides it below, and a non-numeric msgId makes long.Parse
                    // throw, so no message is built.
                    if (msgBody.ContainsKey("messageId") && msgBody["messageId"].IsLong)
                    {
                        cmdBody.messageId = (long)msgBody["messageId"];
                    }

                    // Check if msgId is inside cmdMsg
                    if (msgBody["cmdMsg"].ContainsKey("msgId"))
                    {
                        string msgIdStr = msgBody["cmdMsg"].ReadString("msgId", "");
                        cmdBody.messageId = long.Parse(msgIdStr);
                    }
                    
                    if (msgBody["cmdMsg"].ContainsKey("channel"))
                    {
                        cmdBody.channel = msgBody["cmdMsg"].ReadString("channel", "");
                    }
                    
                    if (msgBody["cmdMsg"].ContainsKey("mediaType"))
                    {
                        cmdBody.mediaType = msgBody["cmdMsg"].ReadString("mediaType", "");
                    }
                    
                    // Any failure while reading extra is swallowed, leaving the fields read so
                    // far; for example, a non-numeric userId stops the appId, type and mode reads
                    // that follow it.
                    if (msgBody.ContainsKey("extra"))
                    {
                        try
                        {
                            var ext = msgBody["extra"];
                            if (ext != null)
                            {
                                if (ext.ContainsKey("userId"))
                                {
                                    cmdBody.userId = int.Parse((string)ext["userId"]);
                                }
                                if (ext.ContainsKey("appId"))
                                {
                                    cmdBody.appId = (int)ext["appId"];
                                }
                                if (ext.ContainsKey("type"))
                                {
                                    cmdBody.extraType = ext.ReadString("type", "");
                                }
                                if (ext.ContainsKey("mode"))
                                {
                                    string mode = ext.ReadString("mode", "");
                                    // isFromQueue is true only for mode free or service; any other
                                    // mode sets it false.
                                    cmdBody.isFromQueue = (mode == "free" || mode == "service");
                                }
                            }
                        }
                        catch { }
                    }
                    
                    body = cmdBody;
                    break;
                }
                case "CUSTOM":
                    JsonData custom = msgBody["customMsg"]["msg"];
                    // The numeric msgType chooses the subtype. A PromptTip without expand, or any
                    // type not listed, leaves the body null, and msgType is written only onto a
                    // body that was built.
                    CustomMsgType type = (CustomMsgType)(int)custom["msgType"];
                    CustomMsgBody customMsgBody = null;
                    Debug.LogFormat("[IMHelper] CreateMsgBody MessageContentType.CUSTOM {0}", custom.ToJson());
                    switch (type)
                    {
                        case CustomMsgType.BroadcastVoice:
                        {
                            var it = new BroadcastAudioMsg();
                            it.url = (string)custom["msgText"];
                            customMsgBody = it;
                            break;
                        }
                        case CustomMsgType.BroadcastVideo:
                        {
                            var it = new BroadcastVideoMsg();
                            it.url = (string)custom["msgText"];
                            customMsgBody = it;
                            break;
                        }
                        case CustomMsgType.PromptTip:
                            if (custom.ContainsKey("expand"))
                            {
                                var it = new PromptTipMsg();
                                it.prompt = Prompt.TryParse(custom["expand"]);
                                // The raw expand JSON is kept next to the parsed prompt, but only
                                // when parsing succeeded.
                                if (it.prompt != null) it.prompt.json = custom["expand"].ToJson();
                                customMsgBody = it;
                            }
                            break;
                        case CustomMsgType.OfflineClassCmd:
                        {
                            var it = new OfflineClassCmdMsg();
                            // Missing fields default to 0 for screenType and to -1 for the others.
                            it.screenType = custom.ReadInt("screenType", 0);
                            it.screenLock = custom.ReadInt("screenLock", -1);
                            it.chapterId = custom.ReadInt("chapterId", -1);
                            it.nodeId = custom.ReadInt("nodeId", -1);
                            customMsgBody = it;
                            break;
                        }
                        case CustomMsgType.OfflineCalss_DistributeQuestion:
                        {
                            var it = new DistributeQuestionMsg();
                            it.FromJson(custom);
                            customMsgBody = it;
                            break;
                        }
                        case CustomMsgType.OfflineClass_JumpToNode:
                        {
                            var it = new JumpToNodeMsg();
                            it.FromJson(custom);
                            customMsgBody = it;
                            break;
                        }
                        default:
                            break;
                    }

                    body = customMsgBody;
                    if (body != null)
                        customMsgBody.msgType = (int)type;
                                          
                    break;
                case "PHONE":
                {
                    PhoneMsgBody phone = new PhoneMsgBody();
                    // Each phone field is read only when present; absent fields keep their
                    // defaults.
                    if (msgBody["phoneMsg"]["status"] != null)
                        phone.status = msgBody["phoneMsg"].ReadInt("status", 0);
                    if (msgBody["phoneMsg"]["info"] != null)
                        phone.info = msgBody["phoneMsg"].ReadString("info", "");
                    if (msgBody["phoneMsg"]["duration"] != null)
                        phone.duration = msgBody["phoneMsg"].ReadInt("duration", 0);
                    if (msgBody["phoneMsg"].ContainsKey("type"))
                        phone.type = msgBody["phoneMsg"].ReadString("type", "");
                    body = phone;
                    break;
                }
                case "CODE":
                {
                    var code = new CodeMsgBody();
                    code.FromJson(msgBody["codeMsg"]);
                    body = code;
                    break;
                }                
                case "SPLIT_BAR":
                {
                    body = new AISplitBarMsgBody(msgBody["title"].ToString());
                    break;
                }
                case "AI_END":
                {
                    body = new AIEndMsgBody(false);
                    break;
                }
                    
            }

            // recall is applied after the type switch, so it works for every built body type.
            if (msgBody.ContainsKey("recall") && body != null)
            {
                var recallStatus = msgBody.ReadInt("recall");
                body.recallStatus = recallStatus;
            }

            if (msgBody.ContainsKey("extra") && body != null)
            {
                // The whole extra object is kept for later readers, alongside the fields some
                // cases parsed out of it.
                body.extraData = msgBody["extra"];
            }

            return body;
        }

        /// <summary>
        /// Parses a live message in layers: the outer JSON holds content.content, which is itself a
        /// JSON string; inside it, sender and msgBody are Base64 strings that are decoded, and
        /// msgBody is parsed again as JSON. An exception at any layer is logged and gives null.
        /// </summary>
        public IMMessage CreateRCMessage(string msgJsonStr)
        {
            Debug.Log("IMHelper CreateRCMessage " + msgJsonStr);
            try
            {
                JsonData messageContent = null;
                JsonData rcMessageJson = JsonMapper.ToObject(msgJsonStr);
                messageContent = JsonMapper.ToObject((string)rcMessageJson["content"]["content"]);
                string sender = (string)messageContent["sender"];
                string bodyOri = (string)messageContent["msgBody"];
                bodyOri = Base64Decoder.Decode(bodyOri);
                sender = Base64Decoder.Decode(sender);
                
                JsonData messageBody = JsonMapper.ToObject(bodyOri);
                string contentType = (string)messageBody["contentType"];
                 
                
                
                IMMessage message = new IMMessage();
                message.messageType = GetMessageType(contentType);
                // A missing isRemind gives "-1", so remindType becomes -1; a non-numeric value
                // makes TryParse write 0.
                var isRemindStr = messageBody.ReadString("isRemind", "-1");
                if (!string.IsNullOrEmpty(isRemindStr))
                    int.TryParse(isRemindStr,out message.remindType);
                if (rcMessageJson.ContainsKey("isOffLineMessage"))
                {
                    message.isOffLineMessage = rcMessageJson.ReadBool("isOffLineMessage", false);
                }

                if (messageContent.ContainsKey("msgId"))
                {
                    message.msgId = (string)messageContent["msgId"];
                }

                if (messageContent.ContainsKey("msgTime"))
                {
                    message.msgTime = (long)messageContent["msgTime"];
                }
                
                if (messageContent.ContainsKey("msgTimeMs"))
                {
                    message.msgTimeMs = (long)messageContent["msgTimeMs"];
                }
                
                if (messageContent.ContainsKey("sessionId"))
                {
                    message.sessionId = messageContent["sessionId"].ToString();
                }

                if (messageContent.ContainsKey("showLeaveMsg"))
                {
                    message.showLeaveMsg  = (bool)messageContent["showLeaveMsg"];
                }

                message.sender = sender;
                // A sender containing the substring teacher counts as incoming from a teacher;
                // every other sender is treated as the local user.
                message.fromMe = !sender.Contains("teacher");

                message.msgBody = CreateMsgBody(messageBody);
                message.readStatus = 0;
                message.rendered = false;
                message.quickReplyShowed = false;
                message.flowStatus = 0;
                
                //flowStatus =1 waiting, 2 answering, 3 answered
                if (messageBody.ContainsKey("flowStatus"))
                {
                    message.flowStatus = (int)messageBody["flowStatus"];
                    if(message.flowStatus == 1 && !curAIWaitMessageDict.ContainsKey(message.msgId)) {
                        message.msgBody = new AIAnswerWaitMsgBody(message.msgId, message.messageType);
                        message.messageType = IMMessage.MessageType.AIAnswerWait;

                        message.showRetryBtn = true;
                        AddAIWaitMessage(message);
                    }
                    else if (message.flowStatus == 1 && curAIWaitMessageDict.ContainsKey(message.msgId))//已经有等待消息
                    {
                        message.messageType = curAIWaitMessageDict[message.msgId].messageType;
                        message.showRetryBtn = true;
                        message.msgBody = curAIWaitMessageDict[message.msgId].msgBody;
                        curAIWaitMessageDict[message.msgId] = message;//flowstatus改为等待状态的消息

                    }
                }
                
                if (messageContent.ContainsKey("score"))
                {
                    // A negative score means not yet evaluated; zero or more means evaluated.
                    message.evalStatus = (int)messageContent["score"] < 0
                        ? IMMessage.EvalStatus.UnEvaluated
                        : IMMessage.EvalStatus.Evaluated;
                }

                if (messageBody.ContainsKey("ttsUrl"))
                {
                    string ttsUrl = messageBody["ttsUrl"].ToString();
                    if (!string.IsNullOrEmpty(ttsUrl))
                    {
                        message.audioRes = new AudioRes(ttsUrl);
                    }
                }

                return message;
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("RCCreateMessage {0} {1}", e.ToString(), e.StackTrace);
                return null;
            }

        }

        /// <summary>
        /// Parses a stored history record. Unlike a live message, msgBody is already a JSON object
        /// and nothing is Base64-decoded. msgId, msgTime and readStatus are required, so a missing
        /// one throws and gives null, and a null body also gives null.
        /// </summary>
        public IMMessage CreateHistoryMessage(string msgJsonStr)
        {
            try
            {
                var messageJson = JsonMapper.ToObject(msgJsonStr);
                string sender = (string)messageJson["sender"];
                var messageBody = messageJson["msgBody"];
                string contentType = (string)messageBody["contentType"];
                IMMessage message = new IMMessage();
                message.messageType = GetMessageType(contentType);
                message.msgId = (string)messageJson["msgId"];
                message.msgTime = (long)messageJson["msgTime"];
                if (messageJson.ContainsKey("msgTimeMs"))
                {
                    message.msgTimeMs = (long)messageJson["msgTimeMs"];
                }
                message.sender = sender;
                message.fromMe = !sender.Contains("teacher");

                message.msgBody = CreateMsgBody(messageBody);
                if(message.msgBody == null)
                {
                    Debug.LogErrorFormat("CreateHistoryMessage msgBody is null, contentType:{0}, msgJsonStr:{1}", contentType, msgJsonStr);
                    return null;
                }
                message.readStatus = (int)messageJson["readStatus"];
                message.recallStatus = message.msgBody.recallStatus;
                
                Debug.LogFormat("Create HistoryMessage msgId:{0}, time:{1}, type:{2}, recallStatus:{3}",
                    message.msgId, message.msgTime, message.messageType, message.recallStatus);
                
                if (messageJson.ContainsKey("sessionId"))
                {
                    message.sessionId = messageJson["sessionId"].ToString();
                }

                if (messageJson.ContainsKey("showLeaveMsg"))
                {
                    message.showLeaveMsg  = (bool)messageJson["showLeaveMsg"];
                }

                if (messageBody.ContainsKey("flowStatus"))
                {
                    message.flowStatus = (int)messageBody["flowStatus"];

                    // Every history record with flowStatus 1 becomes a wait placeholder and is
                    // registered through Dictionary.Add, which throws when that id is already
                    // waiting; the catch then returns null for the record.
                    if (message.flowStatus == 1)
                    {
                        message.msgBody = new AIAnswerWaitMsgBody(message.msgId, message.messageType);
                        message.messageType = IMMessage.MessageType.AIAnswerWait;

                        message.showRetryBtn = true;

                        AddAIWaitMessage(message);
                    }
                }

                if (messageJson.ContainsKey("score"))
                {
                    message.evalStatus = (int)messageJson["score"] < 0
                        ? IMMessage.EvalStatus.UnEvaluated
                        : IMMessage.EvalStatus.Evaluated;
                }

                if (messageBody.ContainsKey("ttsUrl"))
                {
                    string ttsUrl = messageBody["ttsUrl"].ToString();
                    if (!string.IsNullOrEmpty(ttsUrl))
                    {
                        message.audioRes = new AudioRes(ttsUrl);
                    }
                }

                // extra.userNote, when present, overrides the top-level showLeaveMsg read above.
                if (messageBody.ContainsKey("extra"))
                {
                    var ext = messageBody["extra"];
                    if (ext.ContainsKey("userNote"))
                    {
                        var showLeaveMsg = (bool)ext["userNote"];
                        message.showLeaveMsg = showLeaveMsg;
                    }
                }
                
                var isRemindStr = messageBody.ReadString("isRemind", "-1");
                if (!string.IsNullOrEmpty(isRemindStr))
                    int.TryParse(isRemindStr,out message.remindType);

                return message;
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("HistoryCreateMessage {0}", e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Removes only the first entry with this id; an id that is not found changes nothing.
        /// </summary>
        public void RemoveMsgById(string msgId)
        {
            for(int i = 0; i < _messages.Count; ++i)
            {
                if (_messages[i].msgId == msgId)
                {
                    _messages.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Looks back from the newest message, skipping AI end markers, and returns true only when
        /// the first other message has this id; an empty list gives false.
        /// </summary>
        public bool IsLastReceiveMsg(string msgId)
        {
            if (_messages.Count == 0)
            {
                return false;
            }

            int curIndex = 1;
            IMMessage curMsg = _messages[_messages.Count - curIndex];
            while (curMsg.msgId != msgId)
            {
                if(curMsg.messageType == IMMessage.MessageType.AIEnd) {
                    curIndex++;
                    curMsg = _messages[_messages.Count - curIndex];
                }
                else if(curMsg.msgDir == IMMessage.MessageDir.Send)
                {
                    return false;
                }
                else
                {
                    return false;
                }
            }

            return true;
           
        }

        /// <summary>As <see cref="AddMsg(IMMessage[], bool)"/> for one message.</summary>
        public void AddMsg(IMMessage msg, bool sort = false)
        {
            AddMsg(new IMMessage[] { msg }, sort);
        }

        /// <summary>
        /// For each non-null message, an entry with the same msgId is kept; if its type differs,
        /// type, body, flow status, retry flag and evaluation are copied onto it, which is how a
        /// waiting placeholder becomes the finished answer. New messages are appended, and received
        /// ones get Text and Code marked loaded and their id recorded in the database. Exceptions
        /// are logged, and messages added before the failure stay.
        /// </summary>
        public void AddMsg(IMMessage[] msgs, bool sort = false)
        {
            try
            {
                bool added = false;
                foreach(var msg in msgs)
                {
                    if (msg == null)
                    {
                        continue;
                    }
                    bool found = false;
                    foreach(var m in _messages)
                    {
                        if (m.msgId == msg.msgId)
                        {
                            if (m.messageType != msg.messageType)
                            {
                                m.messageType = msg.messageType;
                                m.msgBody = msg.msgBody;
                                m.flowStatus = msg.flowStatus;
                                m.showRetryBtn = msg.showRetryBtn;
                                m.evalStatus = msg.evalStatus;
                            }

                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        continue;
                    }
                    _messages.Add(msg);
                    added = true;
                    if (msg.msgDir == IMMessage.MessageDir.Receive)
                    {
                        if (msg.messageType == IMMessage.MessageType.Text || msg.messageType == IMMessage.MessageType.Code)
                        {
                            msg.loadingStatus = IMMessage.MessageLoadingStatus.Success; 
                        }
                        if (!MsgDatabase.HaveMsgId(msg.msgId))
                        {
                            Instance.MsgDatabase.AddMsgId(msg.msgId);
                        }
                    }
                }
                // Sorting runs only when the caller asked for it and at least one message was
                // appended.
                if (sort & added) SortMsgDataList();
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("ImHelper AddMsg exception : {0}", e.ToString());
            }
        }

        /// <summary>
        /// Orders by milliseconds when both messages have them, otherwise by seconds; for example A
        /// (0 ms, 100 s) and B (100500 ms, 100 s) compare equal. List.Sort is not stable, so equal
        /// entries may swap places.
        /// </summary>
        public void SortMsgDataList()
        {
            _messages?.Sort((msg1, msg2) =>
            {
                if (msg1.msgTimeMs > 0 && msg2.msgTimeMs > 0)
                {
                    if (msg1.msgTimeMs < msg2.msgTimeMs)
                        return -1;
                    else if (msg1.msgTimeMs == msg2.msgTimeMs)
                        return 0;
                    else
                        return 1;
                }
                else
                {
                    if (msg1.msgTime < msg2.msgTime)
                        return -1;
                    else if (msg1.msgTime == msg2.msgTime)
                        return 0;
                    else
                        return 1;
                }
            });
        }

        /// <summary>
        /// Sets the read status on the first entry with this id; when there is none, nothing
        /// changes.
        /// </summary>
        public void SetMessageReadStatus(string msgId, MsgReadStatus status)
        {
            foreach(var im in _messages)
            {
                if (im.msgId == msgId)
                {
                    im.readStatus = (int)status;
                    break;
                }
            }
        }

        #region websocket
        private const string logTag = "[WSClient] [IMHelper] ";
        public WSClient wsClient { get; private set; }
        /// <summary>
        /// 最大重试次数
        /// </summary>
        readonly int maxReconnectedTimes = 4;
        /// <summary>
        /// 重试了多少次
        /// </summary>
        int reconnectedTimes = 0;
        /// <summary>
        /// 停止WebSocket重试计时器
        /// </summary>
        /// <param name="isResetTryTimes">是否重置重试次数</param>
        void StopWsReconnecting(bool isResetTryTimes = true)
        {
            // Cancels the pending 5 s reconnect check. The attempt count is reset by default and
            // kept when ReconnectingWS chains another check.
            wsReconnectOnPlayTimer?.Cancel();
            wsReconnectOnPlayTimer = null;
            if (isResetTryTimes)
            {
                reconnectedTimes = 0;
            }
        }

        /// <summary>
        /// Starts a local session whose id is the current millisecond timestamp, tied to the
        /// current learning subject.
        /// </summary>
        public void CreateNewSession()
        {
            curIMAISession = new IMAISession(NewSessionID(), _appProxy.CourseData.LearningSubjectId);
        }

        public void CreateNewSession(string sessionId, long createTime, long updateTime, bool isActive, int subjectId)
        {
            curIMAISession = new IMAISession(sessionId, createTime, updateTime, isActive, subjectId);
        }
        
        /// <summary>
        /// Null means there is no known session; OnUpdateAI then asks the proxy to fetch the latest
        /// one from history.
        /// </summary>
        public IMAISession? curIMAISession;
        // 存储AI发出的消息ID和对应的消息，如果AI消息较久未返回就显示重试的按钮
        public Dictionary<string, IMMessage> curAIWaitMessageDict = new Dictionary<string, IMMessage>();

        /// <summary>
        /// Dictionary.Add throws on an id already present, so callers must check first, as
        /// CreateRCMessage does.
        /// </summary>
        public void AddAIWaitMessage(IMMessage a)
        {
            curAIWaitMessageDict.Add(a.msgId, a);
        }

        /// <summary>
        /// An id that is not waiting is ignored.
        /// </summary>
        public void RemoveAIWaitMessage(string messageId)
        {
            if (curAIWaitMessageDict.ContainsKey(messageId))
            {
                curAIWaitMessageDict.Remove(messageId);
            }
        }
        
        /// <summary>
        /// Static, so it persists across Destroy and Init; this class only ever sets it to true.
        /// </summary>
        public static bool IsShowedAIHint = false;

        /// <summary>
        /// 检查一下intakehint有没有超过24小时
        /// </summary>
        /// <returns></returns>
        public static bool IsShowAIHintExpired()
        {
            // The stored value is the Unix second of the last AI hello. A missing key gives 0, the
            // epoch, which always counts as expired; otherwise the hint expires once the stored
            // calendar day is earlier than today.
            float time = 0;
            if (PlayerPrefs.HasKey("IMLastShowedAIHintTime"))
            {
                time = PlayerPrefs.GetFloat("IMLastShowedAIHintTime");
            }
            
            DateTime dt2 = DateTimeOffset.FromUnixTimeSeconds((long)(time)).DateTime;
            var nowDt = DateTime.Now;
            if (dt2.Date < nowDt.Date)
            {
                return true;
            }

            return false;
            
        }

        /// <summary>
        /// Current teacher mode; SetTeacherType is its only writer, and the websocket and
        /// AI-session logic run only while it is AITeacher.
        /// </summary>
        private IMTeacherType teacherType = IMTeacherType.Unknown;
        /// <summary>
        /// Learning subject recorded on entering AI mode; -1 until then.
        /// </summary>
        private int CurrentSubjectId = -1;
        /// <summary>
        /// When true, switching from the AI teacher to an online human teacher shows a top tip.
        /// </summary>
        public bool IsGray = true;
        /// <summary>
        /// When true, StartWSClient does nothing and OnUpdateAI returns at once.
        /// </summary>
        public bool UseNativeIM = false;

        /// <summary>
        /// Async void, so callers cannot await it. Repeating the current type only refreshes AI
        /// mode: StartWSClient does nothing while a client exists, and the subject id is brought up
        /// to date. A real change stores the new type before any await, then tears down or starts
        /// the AI side to match.
        /// </summary>
        public async void SetTeacherType(IMTeacherType type)
        {
            if (type == teacherType)
            {
                if (type == IMTeacherType.AITeacher)
                {
                    StartWSClient();
                    if (!(CurrentSubjectId == _appProxy.CourseData.LearningSubjectId))
                    {
                        CurrentSubjectId = _appProxy.CourseData.LearningSubjectId;
                    }
                    
                }
                return;
            }
            // The old type is kept so the tip below fires only on a switch from AI to human.
            var oldType = teacherType;
            teacherType = type;
            
            if (type == IMTeacherType.HumanTeacher)
            {
                RemoveAIEndMessages();
                RemoveAIStartMessages();

                string name = _appProxy._classInfo.teacherNickName;
                if (!string.IsNullOrEmpty(name))
                {
                    // The suffix is stripped because the tip text below appends the same suffix
                    // after the name.
                    if (name.EndsWith("老师"))
                    {
                        name = name.Substring(0, name.Length - "老师".Length);

                    }
                }
                //如果是人类老师，则先结束掉AI的session
                if (curIMAISession != null &&
                    curIMAISession.IsActive() &&!curIMAISession.IsTimeout() && curIMAISession.sessionId != "0")
                {
                    // Ends the server session only when it is active, not timed out and has a real
                    // id other than "0"; the local session is cleared either way.
                    await _appProxy.SendIMSessionEnd(true);
                }

                curIMAISession = null;
                // Called without isClosed, so IsClosed is false and a later switch back to AI can
                // open the websocket again.
                StopWSClient();

                if (oldType == IMTeacherType.AITeacher && IsGray && IsTeacherOnline)
                {
                    string tipMsg = $"{name}老师已上线，快跟老师聊一聊吧";
                    _appProxy.SendNotification("EVT_IM_SHOW_TOP_TIP", tipMsg);
                }
            }
            else if (type == IMTeacherType.AITeacher)
            {
                int subjectId = _appProxy.CourseData.LearningSubjectId;
                CurrentSubjectId = subjectId;
                StartWSClient();
            }
            else
            {
                // Any other type, Unknown included, clears the session and stops the websocket.
                curIMAISession = null;
                StopWSClient();
            }
        }

        public IMTeacherType GetTeacherType()
        {
            return teacherType;
        }

        /// <summary>
        /// Captures the web view while the message box is up and returns the box's button result;
        /// an exception is logged and gives 0.
        /// </summary>
        private async VeryFS.Utilities.Async.FSTask<int> ShowCCMsgBoxWithWebCapture(string title, string msg, VeryFS.Framework.Runtime.MsgBoxType type)
        {
            try
            { 
                //使用WebCaptureView，解决拖起MsgBox之后webview卡顿的问题。
                await UIUtil.BeginCaptureWebView(logTag, true, true);
                int result = await VeryFS.Framework.Runtime.UIModule.MsgBox(title??"",msg??"",type);
                UIUtil.EndCaptureWebView(logTag);
                return result;
            }
            catch (Exception ex)
            {
                Debug.LogError($"{logTag}ShowCCMsgBoxWithWebCapture Exception: {ex}");
                return 0;
            }
        }
        
        /// <summary>
        /// 去掉消息队列尾部的AI消息结束按钮
        /// </summary>
        public void RemoveAIEndMessages() {

            // Looks at up to 8 positions from the tail and removes every AI end marker among them.
            // After a removal the index is lowered and raised again, so the same offset from the
            // end now names the next older message; for example [A, E, E] becomes [A] and then the
            // scan stops at A. Removals do not use up any of the 8 positions.
            if (_messages.Count == 0) return;
            int curIndex = 1;
            IMMessage curMsg = _messages[_messages.Count - curIndex];
            while(curIndex <= 8)
            {
                if(curMsg.messageType == IMMessage.MessageType.AIEnd)
                {
                    this.RemoveMsgById(curMsg.msgId);
                    curIndex--;
                }
                curIndex++;
                if (curIndex > _messages.Count) return;
                curMsg = _messages[_messages.Count - curIndex];
            }

        }

        /// <summary>
        /// True only when the newest entry is an AI end marker; an empty list gives false.
        /// </summary>
        public bool IsTailMessageAIEnd()
        {
            if (_messages.Count == 0) return false;
            if(_messages[_messages.Count - 1].messageType == IMMessage.MessageType.AIEnd)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 生成MsgBox，需要指示确认、取消按钮文本
        /// </summary>
        /// <param name="style">MsgBoxStyle7.Common为弹框</param>
        /// <param name="title">MsgBox 标题</param>
        /// <param name="msg">MsgBox 内容</param>
        /// <param name="okName">确认按钮的标题</param>
        /// <param name="cancleName">取消按钮的标题</param>
        /// <param name="type">MsgBox渲染类型：HTTPS、HTML</param>
        private async VeryFS.Utilities.Async.FSTask<int> ShowCCMsgBoxWithWebCapture(string style,string title, string msg,string okName,string cancleName, VeryFS.Framework.Runtime.MsgBoxType type)
        {
            // This overload shows msg as a hint, and only while an IM popup is open; it yields 0
            // in every case.
            try
            {
                if (IMPopupIsOpen() == false) return 0;
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.ShowHint(msg,false);
                return 0;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message + "\n" + ex.StackTrace);
                return 0;
            }
        }
        
        #endregion
        /// <summary>
        /// Path appended to the IM host to form the websocket address.
        /// </summary>
        public static string WS_URL = "/im-business/v1/ws";

        /// <summary>
        /// 开始连接WS
        /// </summary>
        public async void StartWSClient()
        {
            // Starts only when there is no client yet, native IM is off, the teacher is the AI
            // teacher and the helper is not closed; any other case returns at once.
            if(!(wsClient == null && !UseNativeIM && teacherType == IMTeacherType.AITeacher) || IsClosed)
                return;
            
            string wsUrl = WebAPI.Instance.IMHost + WS_URL;
            //WSS->wss,HTTPS->wss
            wsUrl = wsUrl.Replace("https://", "wss://").Replace("http://", "ws://");
            Debug.Log($"{logTag}Starting WebSocket client. URL: {wsUrl}");

            wsClient = new WSClient(wsUrl, _appProxy.UserId, _appProxy.AccessToken, maxRecvBuffer: 5000);
            

            wsClient.OnRecievedMessage += HandleWsMessage;
            wsClient.OnConnected += OnWsConnect;
            wsClient.OnDisconnected += OnWsDisconnected;
            wsClient.OnUpdate += UpdateWs;
            wsClient.OnMsgCacheOverFlow += OnWsMsgCacheOverFlow;
            // Event handlers are attached before Connect, so OnWsConnect can send the user info as
            // soon as the socket opens.
            wsClient.Connect();
        }
        
        /// <summary>
        /// 停止WS
        /// </summary>
        /// <param name="isClosed"></param>
        public void StopWSClient(bool isClosed = false)
        {
            // isClosed true (used by Destroy) blocks StartWSClient until Init clears IsClosed
            // again. Handlers are detached and the client dropped, then the reconnect timer is
            // cancelled with its count reset and the AI session cleared.
            IsClosed = isClosed;
            if (wsClient != null)
            {
                wsClient.Close("StopWSClient called");
                wsClient.OnRecievedMessage -= HandleWsMessage;
                wsClient.OnConnected -= OnWsConnect;
                wsClient.OnDisconnected -= OnWsDisconnected;
                wsClient.OnUpdate -= UpdateWs;
                wsClient.OnMsgCacheOverFlow -= OnWsMsgCacheOverFlow;
                wsClient = null;
            }
            StopWsReconnecting();
            curIMAISession = null;
        }
        
        /// <summary>
        /// Every frame carries a type and a body. Heartbeats only refresh the receive time,
        /// MessageFlow drives the AI answer stream, and errors are shown as a hint; SetUserInfoAck
        /// reads code and msg from the top level rather than from body.
        /// </summary>
        private void HandleWsMessage(string msg)
        {
            var preResult = JsonMapper.ToObject(msg);
            var messgaeType = preResult["type"].ToString();
            JsonData body = preResult["body"];

            switch (messgaeType)
            {
                case "HeartbeatAck"://心跳后的ack
                case "Heartbeat"://server心跳
                    // Both the server's own heartbeat and the ack of ours count as signs of life
                    // for the 30 s timeout in UpdateWsHeartBeat.
                    lastHeartBeatReceiveTime = Time.realtimeSinceStartup;
                    break;
                case "MessageFlow":
                    HandleWsMessageFlow(body);
                    break;
                case "Error":
                    string errCode = body["code"].ToString();
                    string errorMsg = body["msg"].ToString();
                    Debug.LogWarning($"{logTag}WebSocket Error received. Code: {errCode}, Message: {errorMsg}");
                    // Not awaited; the hint appears only while an IM popup is open.
                    ShowCCMsgBoxWithWebCapture("MsgBoxStyle7.Common", "错误", errorMsg, "确定", "", VeryFS.Framework.Runtime.MsgBoxType.NONE);
                    break;
                case "SetUserInfoAck":
                    int setUserInfoCode = (int)preResult["code"];
                    string setUserInfoMsg = preResult["msg"].ToString();
                    
                    if (setUserInfoCode != 0)
                    {
                        Debug.LogWarning($"{logTag}SetUserInfoAck error. Code: {setUserInfoCode}, Message: {setUserInfoMsg}");
                        ShowCCMsgBoxWithWebCapture("MsgBoxStyle7.Common", "错误", setUserInfoMsg, "确定", "", VeryFS.Framework.Runtime.MsgBoxType.NONE);
                    }
                    break;
                default:
                    Debug.LogWarning($"{logTag}Unknown WebSocket message type: {messgaeType}");
                    break;
            }
        }

        /// <summary>
        /// Drives one streamed AI answer, keyed by message_id in curAIWaitMessageDict. start
        /// empties the text and sets flowStatus 2, each message frame appends a chunk, and end sets
        /// flowStatus 3, removes the entry and announces the message. For example start, then
        /// chunks "Hel" and "lo", gives the text "Hello".
        /// </summary>
        private void HandleWsMessageFlow(JsonData body)
        {
            if (body == null)
                return;

            var cmd = body["cmd"].ToString();
            JsonData content = body["content"];
            
            switch (cmd)
            {
                case "start":
                    // A known placeholder is turned into an empty text message in place, so the
                    // object already in the chat list shows the stream.
                    var startMessageId = content["message_id"].ToString();
                    var startMsg = curAIWaitMessageDict.ContainsKey(startMessageId)?curAIWaitMessageDict[startMessageId]:null;
                    if (startMsg != null)
                    {
                        startMsg.msgId = startMessageId;
                        if (!(startMsg.msgBody is TextMsgBody))
                        {
                            startMsg.msgBody = new TextMsgBody("");
                        }
                        ((TextMsgBody)startMsg.msgBody).content = "";
                        startMsg.messageType = IMMessage.MessageType.Text;
                        startMsg.flowStatus = 2;
                        startMsg.showRetryBtn = false;
                        startMsg.flowLastUpdateTime = Time.realtimeSinceStartup;
                        _appProxy.SendNotification("EVT_IM_MESSAGE_UPDATE", true);
                    }
                    else
                    {
                        // Without a placeholder a new received message is only registered as
                        // waiting; it enters the chat list once end announces it.
                        startMsg = new IMMessage();
                        startMsg.msgId = startMessageId;
                        startMsg.msgBody = new TextMsgBody("");
                        startMsg.messageType = IMMessage.MessageType.Text;
                        startMsg.flowStatus = 2;
                        startMsg.msgDir = IMMessage.MessageDir.Receive;
                        startMsg.sessionId = GetCurrentSessionId();
                        startMsg.showRetryBtn = false;
                        startMsg.flowLastUpdateTime = Time.realtimeSinceStartup;
                        AddAIWaitMessage(startMsg);
                    }
                    break;
                case "message":
                    // Chunks for an id that is not waiting are dropped.
                    var chunk = content["chunk"].ToString();
                    var msgId = content["message_id"].ToString();
                    var chunkMsg = curAIWaitMessageDict.ContainsKey(msgId)?curAIWaitMessageDict[msgId]:null;
                    if (chunkMsg != null)
                    {
                        if (!(chunkMsg.msgBody is TextMsgBody))
                        {
                            chunkMsg.msgBody = new TextMsgBody("");
                        }
                        ((TextMsgBody)chunkMsg.msgBody).content += chunk;
                        chunkMsg.messageType = IMMessage.MessageType.Text;
                        chunkMsg.flowStatus = 2;
                        chunkMsg.flowLastUpdateTime = Time.realtimeSinceStartup;
                        _appProxy.SendNotification("EVT_IM_MESSAGE_UPDATE", true);
                    }
                    break;
                case "end":
                    var endMsgId = content["message_id"].ToString();
                    // show_leave_msg is read before the lookup, so a missing field throws even for
                    // an unknown id.
                    var showLeaveMsg = (bool)content["show_leave_msg"];
                    var endMsg = curAIWaitMessageDict.ContainsKey(endMsgId)?curAIWaitMessageDict[endMsgId]:null;
                    if (endMsg != null)
                    {
                        if (endMsg.msgBody is AIAnswerWaitMsgBody) {
                            ((AIAnswerWaitMsgBody)endMsg.msgBody).isWaiting = false;
                        }
                        endMsg.flowStatus = 3;
                        endMsg.showRetryBtn = false;
                        endMsg.showLeaveMsg = showLeaveMsg;
                        curAIWaitMessageDict.Remove(endMsgId);
                        // With the popup closed the answer counts as unread and will render again;
                        // with it open, only the read status is reset.
                        if (IMPopupIsOpen() == false)
                        {
                            _appProxy.UnreadMessageCount += 1;
                            endMsg.readStatus = 0;
                            endMsg.rendered = false;
                        }
                        else
                        {
                            endMsg.readStatus = 0;//重置消息的已读状态
                        }
                        _appProxy.SendNotification("EVT_IM_MESSAGE_ARRIVED", endMsg);
                    }
                    break;
                default:
                    Debug.LogWarning($"{logTag}Unknown WebSocket message flow type: {cmd}");
                    break;
            }
        }

        /// <summary>
        /// Counting the timeout from the moment of connecting keeps UpdateWsHeartBeat from closing
        /// a socket that is new, then the user info is sent first.
        /// </summary>
        private void OnWsConnect(bool b)
        {
            Debug.Log($"{logTag}WebSocket connected.");
            lastHeartBeatReceiveTime = Time.realtimeSinceStartup;
            SendWsUserInfo();
        }

        /// <summary>
        /// Sends the user id, access token and teacher id as a SetUserInfo frame; the server
        /// answers with SetUserInfoAck.
        /// </summary>
        private void SendWsUserInfo()
        {
            JsonData userInfoBody = new JsonData();
            userInfoBody["user_id"] = _appProxy.UserId;
            userInfoBody["access_token"] = _appProxy.AccessToken;
            userInfoBody["teacher_id"] = _appProxy._classInfo.teacherId;

            JsonData userInfoMsg = GenWsMsg("SetUserInfo", userInfoBody);
            wsClient.SendMsg(userInfoMsg, false);
        }

        /// <summary>
        /// Any disconnect starts the 5 s reconnect check cycle, unless one is already running.
        /// </summary>
        private void OnWsDisconnected(WebSocketStatusCodes code, string msg)
        {
            Debug.Log($"{logTag}WebSocket disconnected.");
            ReconnectingWS();
        }
        
        /// <summary>
        /// 心跳维护轮询间隔（秒）：用于决定多久检查一次是否需要发送心跳
        /// </summary>
        private readonly float heartBeatInterval = 15f;
        /// <summary>
        /// 记录最后执行轮询检查心跳的时间
        /// </summary>
        float lastHeartBeatTime = 0;
        /// <summary>
        /// 最后接收到服务器Pong心跳信号的时间
        /// </summary>
        float lastHeartBeatReceiveTime = 0;
        /// <summary>
        /// 心跳超时时间（秒）：超过此时间未收到Pong则判断连接断开，触发重连机制
        /// </summary>
        readonly float heartBeatTimeout = 30f;
        /// <summary>
        /// 用于 websocket ping pong
        /// </summary>
        private void UpdateWs()
        {
            // Called by the client's update event. Heartbeats go out every 15 s, and when none has
            // been received for more than 30 s the socket is closed and reconnected.
            UpdateWsHeartBeat();
        }
        
        private void OnWsMsgCacheOverFlow()
        {
            Debug.LogWarning($"{logTag}WebSocket message cache overflow.");
        }

        private JsonData GenWsMsg(string msgType, JsonData body)
        {
            JsonData msg = new JsonData();
            msg["type"] = msgType;
            msg["body"] = body;
            return msg;
        }

        private void SendWsHeartbeat()
        {
            JsonData body = new JsonData();
            body["ts"] = TimeUtil.GetTimestampMillisecond();
            JsonData msg = GenWsMsg("Heartbeat", body);
            wsClient.SendMsg(msg, false);
        }

        bool isWsReconnectingOnPlay = false;
        private FSTimer? wsReconnectOnPlayTimer;
        private FSTimer? wsReconectedTimer;
        private void UpdateWsHeartBeat()
        {
            // Does nothing without an open socket.
            if (wsClient == null || wsClient.isOpen == false) return;

            //this is the first time
            if (lastHeartBeatTime < 0.1f)
            {
                // The first call only stamps the send clock, so the first heartbeat goes out about
                // 15 s after this.
                lastHeartBeatTime = Time.realtimeSinceStartup;
            }
            //heart beat time out check
            else if (Time.realtimeSinceStartup - lastHeartBeatReceiveTime > this.heartBeatTimeout)
            {
                //心跳维护：在发送Ping的时候检查连接是否断开
                //for some reason the heart beat could fail then stop
                if (wsClient != null)
                {
                    // Closing before TryReconnect drops the socket that stopped answering, so a
                    // fresh one is opened.
                    Debug.Log("心跳超时，尝试重连...");
                    wsClient.Close("Heartbeat Timeout close");
                    wsClient.TryReconnect(WebSocketStatusCodes.Reserved);
                }

            }
            //check if its time to send the next heart beat
            else if (Time.realtimeSinceStartup - lastHeartBeatTime >= this.heartBeatInterval)
            {
                // The send clock moves on whether or not a heartbeat is sent, so an unreachable
                // network is retried every 15 s.
                lastHeartBeatTime = Time.realtimeSinceStartup;
                //检查网络连接
                if (UnityEngine.Application.internetReachability != NetworkReachability.NotReachable && wsClient.isOpen)
                {
                    SendWsHeartbeat();
                }
                else
                {
                    if (isWsReconnectingOnPlay)
                    {
                        return;
                    }
                    Debug.Log("连接异常 心跳检测，尝试重连...");
                    wsClient.TryReconnect(WebSocketStatusCodes.Reserved);
                }
            }
            
        }
        /// <summary>
        /// Runs at most one reconnect cycle: it returns when a timer is pending or no client
        /// exists. It tries to reconnect at once if needed, then checks again after 5 s. On the
        /// fourth failed check (about 20 s) the count is reset, a failure hint is shown and the
        /// cycle starts over; an open socket ends the cycle.
        /// </summary>
        private void ReconnectingWS()
        {
            if (wsReconnectOnPlayTimer != null || wsClient == null)
            {
                return;
            }

            if (!wsClient.isOpen)
            {
                wsClient.TryReconnect(WebSocketStatusCodes.Reserved);
            }
            
            wsReconnectOnPlayTimer = FSTimer.Create(5000, async (isSuccess) =>
            {
                // Connected: the timer is dropped and the count reset, ending the cycle.
                if (wsClient.isOpen)//连接成功
                {
                    StopWsReconnecting();
                    return;
                }
                reconnectedTimes++;
                Debug.Log($"[IMHelper] WebSocket ReconnectingWS try times: {reconnectedTimes}");
                if (reconnectedTimes >= maxReconnectedTimes)//重连了4次以上
                {
                    StopWsReconnecting();
                    await ShowCCMsgBoxWithWebCapture("MsgBoxStyle7.Common", "服务器连接失败", "无法连接到IM服务器", "联系老师", "", VeryFS.Framework.Runtime.MsgBoxType.NONE);
                    ReconnectingWS();
                }
                else//触发websocket重连
                {
                    // Keeps the count but drops the timer, so the recursive call passes its guard
                    // and schedules the next check.
                    StopWsReconnecting(false);
                    ReconnectingWS();
                }
            });
        }
        

        #region

        /// <summary>
        /// 老师切换时触发
        /// </summary>
        /// <param name="messageId">如果是kt老师切ai老师的话，需要展示messageId对应的一条公屏上的对话</param>
        public async VeryFS.Utilities.Async.FSTask UpdateSwitchTeacher(string messageId)
        {
            // Refreshes the IM identity with start or stop depending on whether a live course is
            // running, and for a human teacher refreshes online status. switch_teacher is sent in
            // every case, even without a proxy.
            if (this._appProxy != null)
            {
                await this._appProxy.RefreshIMIdentity(this._appProxy.UserId, this._appProxy._classInfo.teacherId,
                    this._appProxy.CourseData.LearningSubjectId, this._appProxy.isInLiveCourse ? "start" : "stop");
                if (this.teacherType == IMTeacherType.HumanTeacher)
                {
                    await this._appProxy.GetOnlineStatus(this._appProxy._classInfo.classId);
                }
            }
            VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("switch_teacher", messageId);
        }
        
        public string NewID()
        {
            // A new Guid in N format: 32 hex digits without hyphens, used as a local message id.
            string uid = System.Guid.NewGuid().ToString("N");
            return uid;
        }

        public string NewSessionID()
        {
            // Two calls within the same millisecond give the same id.
            string uid = $"{TimeUtil.GetTimestampMillisecond()}";
            return uid;
        }
        
        public void RemoveTailMessageRetryBtn()
        {
            // Only the newest entry is checked; older retry buttons stay as they are.
            if (_messages.Count == 0) return;
            IMMessage msg = _messages[_messages.Count - 1];
            if (msg.showRetryBtn)
            {
                msg.showRetryBtn = false;
                
            }
        }

        private async void OnUpdateAI()
        {
            // Async void run every frame beside OnUpdate. Because calls overlap across frames,
            // each awaited step is guarded by a flag so that only one runs at a time.
            if (UseNativeIM) return;
            
            // The daily AI hello takes priority and ends this frame's pass; AddAIHelloMsg does
            // nothing while the popup is closed, so this check repeats each frame until it opens.
            if (!IsShowedAIHint && IsShowAIHintExpired() && GetTeacherType() == IMTeacherType.AITeacher)
            {
                this.AddAIHelloMsg();
                return;
            }

            // Session upkeep in AI mode: fetch a session when none is known, offer a new one when
            // it is inactive, and end and replace it when it has timed out or the subject has
            // changed.
            if (teacherType == IMTeacherType.AITeacher && !isGetingHistoryAISession)
            {
                if (curIMAISession == null)
                {
                    //如果当session为null，先尝试重新获取当前session
                    isGetingHistoryAISession = true;
                    await _appProxy.GetHistoryAISession();
                    isGetingHistoryAISession = false;

                }
                else if (!curIMAISession.IsActive() && !HasAIStartMessage() && !isWaitCreateNewSessionMsg)
                {
                    // An inactive session with no start marker near the tail gets a
                    // create-new-session marker; the flag blocks repeats while the server time
                    // request is pending.
                    isWaitCreateNewSessionMsg = true;
                    await AddAICreateNewSessionMsg();
                    isWaitCreateNewSessionMsg = false;
                }
                else if (((curIMAISession.IsTimeout() && curIMAISession.IsActive()) || curIMAISession.GetSubjectId() != _appProxy.CourseData.LearningSubjectId) && !isSessionTimeoutEnd)
                {
                    //这时候session已经超时了，需要重新创建session的时候
                    isSessionTimeoutEnd = true;
                    // The old start marker is removed before the session is ended, so the chat
                    // does not offer a session that is ending.
                    if (HasAIStartMessage())
                    {
                        var msg = GetLastAIStartMessage();
                        if (msg != null)
                        {
                            RemoveMsgById(msg.msgId);
                        }
                        
                    }
                    // Passes true when the subject has changed and false for a plain timeout, then
                    // starts a fresh local session.
                    await _appProxy.SendIMSessionEnd(curIMAISession.GetSubjectId() == _appProxy.CourseData.LearningSubjectId? false : true);
                    CreateNewSession();
                    //重置状态值
                    isSessionTimeoutEnd = false;
                }

            }

            //这里是用来检查AImessage的等待状态的
            foreach(var pair in curAIWaitMessageDict)
            {
                // Scans the waiting answers. A placeholder waiting more than 15 s stops waiting
                // and may count as unread; a streaming text with no chunk for 15 s gets a retry
                // button. Each removal is followed by break, because changing a dictionary during
                // foreach invalidates the enumerator, so at most one entry is removed per frame.
                if(pair.Value.msgBody is AIAnswerWaitMsgBody waitBody)
                {
                    if(waitBody.isWaiting && waitBody.IsTimeout(15))
                    {
                        waitBody.isWaiting = false;
                        if (IMPopupIsOpen() == false)
                        {
                            _appProxy.UnreadMessageCount += 1;
                            pair.Value.readStatus = 0;
                            pair.Value.rendered = false;
                        }
                        // A timed-out placeholder is removed only once it has a renderer bound to
                        // message data; until then it stays registered but no longer waiting.
                        if (pair.Value.rendererObj != null 
                            && pair.Value.rendererObj.data is IMMessage msgData)
                        {
                            _appProxy.SendNotification("EVT_IM_MESSAGE_UPDATE");
                            curAIWaitMessageDict.Remove(pair.Key);
                            
                            break;
                        }
                    }
                }
                else if(pair.Value.msgBody is TextMsgBody textBody)
                {
                    // flowLastUpdateTime is refreshed by each start and chunk frame, so 15 s of
                    // silence mid-stream counts as a stall.
                    if (UnityEngine.Time.realtimeSinceStartup - pair.Value.flowLastUpdateTime > 15f)
                    {
                        Debug.Log($"[IMHelperAI] AI Message Timeout msgId:{pair.Key} content:{textBody.content} curTime:{Time.realtimeSinceStartup} lastUpdate:{pair.Value.flowLastUpdateTime}");
                        pair.Value.showRetryBtn = true;
                        if (IMPopupIsOpen() == false)
                        {
                            _appProxy.UnreadMessageCount += 1;
                            pair.Value.readStatus = 0;
                            pair.Value.rendered = false;
                        }
                        _appProxy.SendNotification("EVT_IM_MESSAGE_UPDATE");
                        curAIWaitMessageDict.Remove(pair.Key);
                        break;
                    }
                }
            }
        }

        public bool IMPopupIsOpen()
        {
            // Treated as open when either IM popup mediator is registered with the facade.
            var mediator01 = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveMediator("PopupIMPCMediator");
            var mediator02 = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveMediator("PopupIMMediator");
            if (mediator02 != null || mediator01 != null)
            {
                return true;
            }
            return false;
        }

        public bool HasAIStartMessage()
        {
            // Checks only the newest four entries, or fewer when the list is shorter.
            if (_messages.Count == 0) return false;
            int curIndex = 1;
            IMMessage curMsg = _messages[_messages.Count - curIndex];
            while (curIndex <= 4)
            {
                if (curMsg.messageType == IMMessage.MessageType.AIStart)
                {
                    return true;
                }
                curIndex++;
                if (curIndex > _messages.Count)
                {
                    break;
                }
                curMsg = _messages[_messages.Count - curIndex];
            }
            return false;
        }

        public bool HasAIEndMessage()
        {
            // Same tail scan as HasAIStartMessage, over the newest five entries.
            if (_messages.Count == 0) return false;
            int curIndex = 1;
            IMMessage curMsg = _messages[_messages.Count - curIndex];
            while (curIndex <= 5)
            {
                if (curMsg.messageType == IMMessage.MessageType.AIEnd)
                {
                    return true;
                }
                curIndex++;
                if (curIndex > _messages.Count)
                {
                    break;
                }
                curMsg = _messages[_messages.Count - curIndex];
            }
            return false;
        }

        public void RemoveAIStartMessages()
        {
            // Removes the start marker found within the newest four entries, if there is one.
            var a = GetLastAIStartMessage();
            if (a != null)
            {
                RemoveMsgById(a.msgId);
            }
        }

        public IMMessage GetLastAIStartMessage()
        {
            // Returns the newest AI start marker among the last four entries, or null.
            if (_messages.Count == 0) return null;

            int curIndex = 1;
            IMMessage curMsg = _messages[_messages.Count - curIndex];
            while (curIndex <= 4)
            {
                if (curMsg.messageType == IMMessage.MessageType.AIStart)
                {
                    return curMsg;
                }
                curIndex++;
                if (curIndex > _messages.Count)
                {
                    break;
                }
                curMsg = _messages[_messages.Count - curIndex];
            }

            return null;
        }

        public IMMessage GetEarliestMessageId()
        {
            // Walks from the front and returns the first entry that is not an AI start or end
            // marker; it is the oldest only when the list is sorted.
            if (_messages.Count == 0) return null;
            for (int i = 0; i < _messages.Count; i++)
            {
                IMMessage msg = _messages[i];
                if (msg.messageType != IMMessage.MessageType.AIStart && msg.messageType != IMMessage.MessageType.AIEnd)
                {
                    return msg;
                }
            }

            return null;
        }

        /// <summary>
        /// Flags that keep OnUpdateAI's awaited steps from starting again on later frames while one
        /// is still pending.
        /// </summary>
        bool isGetingHistoryAISession = false;
        bool isSessionTimeoutEnd = false;
        bool isWaitCreateNewSessionMsg = false;
        public async VeryFS.Utilities.Async.FSTask CheckAndSendSessionIdToServer()
        {
            // An inactive AI session is activated by sending the last start marker to the server;
            // without a marker near the tail nothing is sent.
            if (curIMAISession != null && teacherType == IMTeacherType.AITeacher && !curIMAISession.IsActive())
            {
                var aiStartMsg = GetLastAIStartMessage();
                if (aiStartMsg != null)
                {
                    await _appProxy.SendStartAIMessage(aiStartMsg, false);
                }
            }
            
        }
        public string GetCurrentSessionId()
        {
            // Empty unless the AI teacher is active and the session is active, not timed out and
            // has an id other than "0".
            if (curIMAISession != null && curIMAISession.IsActive() && !curIMAISession.IsTimeout() && curIMAISession.sessionId != "0" && GetTeacherType() == IMTeacherType.AITeacher)
            {
                return curIMAISession.sessionId;
            }
            return "";
        }

        public void UpdateCurrentSessionActiveTime(string id)
        {
            // Refreshes the session time only when the id matches the current live session.
            if (!string.IsNullOrEmpty(id) && curIMAISession != null && curIMAISession.sessionId == id && curIMAISession.IsActive() && !curIMAISession.IsTimeout())
            {
                curIMAISession.UpdateTime();
            }
        }
        public bool isOperatorLocked = false;
        public long lastMaxId = 0;

        public IMMessage GetLastReceivedTeacherMessage()
        {
            // Walks back from the newest entry and returns the first received message from a
            // teacher; a sent message met first ends the search with null.
            if (_messages.Count == 0) return null;
            int curIndex = 1;
            //我所接受的、发给HV老师并展示到消息列表中的消息（包括老师发的和GPT发的）
            IMMessage curMsg = _messages[_messages.Count - curIndex];
            while(curIndex <= _messages.Count)
            {
                if (curMsg.msgDir == IMMessage.MessageDir.Receive && curMsg.sender.Contains("teacher"))
                {
                    return curMsg;
                }
                else if (curMsg.msgDir == IMMessage.MessageDir.Send)
                {
                    return null;
                }
                curIndex++;
                if (curIndex > _messages.Count)
                {
                    break;
                }
                curMsg = _messages[_messages.Count - curIndex];
            }
            return null;
        }

        /// <summary>
        /// Set by StopWSClient and cleared by Init; while true, StartWSClient does nothing.
        /// </summary>
        public bool IsClosed = false;

        public List<string> GetAllWaitingAIMsgIds()
        {
            // Copies the keys so callers can change the dictionary while using the list.
            List<string> messageIds = new List<string>();
            foreach (var pair in curAIWaitMessageDict)
            {
                messageIds.Add(pair.Key);
            }
            return messageIds;
        }

        public IMMessage AddSplitBarMsg(string text)
        {
            // Local split-bar entry stamped with the current time; it is received-direction, so
            // AddMsg also records its id in the database.
            List<IMMessage> msgs = new List<IMMessage>();
            IMMessage clsMessage = new IMMessage();
            clsMessage.msgId = NewID();
            clsMessage.messageType = IMMessage.MessageType.SplitBar;
            clsMessage.msgBody = new AISplitBarMsgBody(text);
            clsMessage.msgTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            clsMessage.msgTimeMs = TimeUtil.GetTimestampMillisecond();
            clsMessage.sender = "";
            msgs.Add(clsMessage);
            clsMessage.msgDir = IMMessage.MessageDir.Receive;
            AddMsg(msgs.ToArray());
            _appProxy.SendNotification("EVT_IM_MESSAGE_ARRIVED", clsMessage);
            return clsMessage;
        }

        public void AddAIHelloMsg()
        {
            if (IMPopupIsOpen() == false) return;
            // Subject 19 gives python and 21 gives c++; every other subject falls back to python.
            string curLanType = "python";
            if (_appProxy.CourseData.LearningSubjectId == 19)
            {
                curLanType = "python";
            }
            else if (_appProxy.CourseData.LearningSubjectId == 21)
            {
                curLanType = "c++";
            }
            List<IMMessage> msgs = new List<IMMessage>();
            IMMessage curMessage = new IMMessage();
            curMessage.msgId = NewID();
            curMessage.messageType = IMMessage.MessageType.AIHello;
            curMessage.msgBody = new TextMsgBody(curLanType);
            // Stamped one second early, perhaps so it sorts ahead of anything created in the same
            // second; the shown time is then stored so the hint stays hidden until the next
            // calendar day.
            curMessage.msgTime = TimeUtil.GetTimestampSecond() - 1;
            curMessage.msgTimeMs = TimeUtil.GetTimestampMillisecond();
            curMessage.sender = "";
            msgs.Add(curMessage);
            curMessage.msgDir = IMMessage.MessageDir.Receive;
            AddMsg(msgs.ToArray());
            _appProxy.SendNotification("EVT_IM_MESSAGE_ARRIVED", curMessage);
            IsShowedAIHint = true;
            PlayerPrefs.SetFloat("IMLastShowedAIHintTime", TimeUtil.GetTimestampSecond());
        }

        public bool NeedAddAIEndMsg()
        {
            // An AI end button is needed only when the session is live, the tail is not already an
            // end marker, and the newest entry is a received message in the current session.
            if (curIMAISession == null) return false;
            if (curIMAISession.IsActive() == false || curIMAISession.IsTimeout()) return false;
            if (IsTailMessageAIEnd()) return false;
            if (_messages.Count == 0) return false;

            IMMessage curMessage = _messages[_messages.Count - 1];
            if (curMessage.sessionId != GetCurrentSessionId()) return false;
            if (curMessage.msgDir == IMMessage.MessageDir.Send) return false;
            return true;
        }

        public void AddAIEndBtnMsg(bool bottom = true)
        {
            
            // Does nothing while the popup is closed or when the tail is already an end marker, so
            // repeated calls add one marker at most.
            if (IMPopupIsOpen() == false) return;
            if (IsTailMessageAIEnd())
            {
                return;
            }
            Debug.Log("Add End btn");
            List<IMMessage> msgs = new List<IMMessage>();
            IMMessage curMessage = new IMMessage();
            curMessage.msgId = NewID();
            curMessage.messageType = IMMessage.MessageType.AIEnd;
            curMessage.msgBody = new AIEndMsgBody(false);
            curMessage.msgTime = TimeUtil.GetTimestampSecond();
            curMessage.msgTimeMs = TimeUtil.GetTimestampMillisecond();
            curMessage.sender = "";
            msgs.Add(curMessage);
            curMessage.msgDir = IMMessage.MessageDir.Receive;
            AddMsg(msgs.ToArray());
            _appProxy.SendNotification("EVT_IM_MESSAGE_UPDATE", bottom);
        }
        

        public void AddAIAnswerWaitingMsg()
        {
            // A local placeholder whose body gets its own new id; it is not registered in
            // curAIWaitMessageDict, so stream frames never update it.
            List<IMMessage> msgs = new List<IMMessage>();
            IMMessage curMessage = new IMMessage();
            curMessage.msgId = NewID();
            curMessage.messageType = IMMessage.MessageType.AIAnswerWait;
            curMessage.msgBody = new AIAnswerWaitMsgBody(NewID(), IMMessage.MessageType.Text);
            curMessage.msgTime = TimeUtil.GetTimestampSecond();
            curMessage.msgTimeMs = TimeUtil.GetTimestampMillisecond();
            curMessage.sender = "";
            msgs.Add(curMessage);
            curMessage.msgDir = IMMessage.MessageDir.Receive;
            AddMsg(msgs.ToArray());
            _appProxy.SendNotification("EVT_IM_MESSAGE_ARRIVED", curMessage);
        }

        public async VeryFS.Utilities.Async.FSTask AddAICreateNewSessionMsg()
        {
            // Uses server time in milliseconds, falling back to the local clock when it returns 0;
            // for example 12345 ms gives msgTime 12. Nothing is added while the popup is closed.
            if (IMPopupIsOpen() == false) return;
            long timeMs = await _appProxy.GetServerTimeStamp();
            if (timeMs == 0) timeMs = TimeUtil.GetTimestampMillisecond();
            Debug.Log("[IMHelperAI] AddAICreateNewSessionMsg ");
            this.RemoveAIEndMessages();
            if(this.teacherType == IMTeacherType.HumanTeacher)
            {
                curIMAISession = null;
                return;
            }
            List<IMMessage> msgs = new List<IMMessage>();
            IMMessage curMessage = new IMMessage();
            curMessage.msgId = NewID();
            // clientMsgId matches msgId, and the send direction means AddMsg does not record it in
            // the database.
            curMessage.clientMsgId = curMessage.msgId;
            curMessage.sessionId = GetCurrentSessionId();
            curMessage.messageType = IMMessage.MessageType.AIStart;
            curMessage.msgBody = new TextMsgBody("create_new_session");
            curMessage.msgTime = timeMs / 1000;
            curMessage.msgTimeMs = timeMs;
            curMessage.sender = "";
            msgs.Add(curMessage);
            curMessage.msgDir = IMMessage.MessageDir.Send;
            AddMsg(msgs.ToArray());
            _appProxy.SendNotification("EVT_IM_MESSAGE_UPDATE", true);
        }

        public void AddAINewRound(long timeMs)
        {
            // Same as the session marker but with a caller-supplied time and the new-round type;
            // it does not check the popup or the teacher type.
            List<IMMessage> msgs = new List<IMMessage>();
            IMMessage curMessage = new IMMessage();
            curMessage.msgId = NewID();
            curMessage.clientMsgId = curMessage.msgId;
            curMessage.sessionId = GetCurrentSessionId();
            curMessage.messageType = IMMessage.MessageType.AINewRound;
            curMessage.msgBody = new TextMsgBody("create_new_round");
            curMessage.msgTime = timeMs / 1000;
            curMessage.msgTimeMs = timeMs;
            curMessage.sender = "";
            msgs.Add(curMessage);
            curMessage.msgDir = IMMessage.MessageDir.Send;
            AddMsg(msgs.ToArray());
            _appProxy.SendNotification("EVT_IM_MESSAGE_UPDATE", true);
        }
        public void AddAIStartTempleAnswerMsg(string str)
        {
            // A canned answer shown as if from the teacher, already evaluated and with no rating
            // controls.
            List<IMMessage> msgs = new List<IMMessage>();
            IMMessage curMessage = new IMMessage();
            curMessage.msgId = NewID();
            curMessage.messageType = IMMessage.MessageType.Text;
            curMessage.msgBody = new TextMsgBody(str);
            curMessage.msgTime = TimeUtil.GetTimestampSecond();
            curMessage.msgTimeMs = TimeUtil.GetTimestampMillisecond();
            curMessage.showEvalGroup = false;
            curMessage.evalStatus = IMMessage.EvalStatus.Evaluated;
            // The sender contains teacher, so CreateRCMessage's fromMe rule and
            // GetLastReceivedTeacherMessage treat it as a teacher message.
            curMessage.sender = $"teacher:{_appProxy._classInfo.teacherId}";
            msgs.Add(curMessage);
            curMessage.msgDir = IMMessage.MessageDir.Receive;
            AddMsg(msgs.ToArray());
            _appProxy.SendNotification("EVT_IM_MESSAGE_ARRIVED", curMessage);
        }

        #endregion
    }
}

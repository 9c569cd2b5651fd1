/*
 * Routes in-class instant messages to the app. Command messages drive screenshots, draft views,
 * call invitations, walkie-talkie clips, teacher switches and H5 popups. Custom messages feed
 * broadcast voice and video, prompts, screen locks, distributed questions and node jumps.
 * EnterClass builds the audio source, listener, AudioPlayer, BroadcastVoice and
 * WalkieTalkieManager, and EnterIDE builds BroadcastVideo; the Exit methods release the voice,
 * walkie-talkie and video objects. Handlers reach these through null-conditional calls, so a
 * message arriving outside those windows has no effect on them. Several command handlers act only
 * when the sender is the current teacher, and the owner must call Update every frame.
 */
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using Scripts.Application.Models;
using Scripts.Hotfix.Proxies;
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class OnlineClass
    {
        private const string TAG = "[OnlineClass]";

        private AppProxy _appProxy;
        private AudioSource AudioSource { get; set; }
        private AudioListener AudioListener { get; set; }
        public AudioPlayer AudioPlayer { get; set; }

        private BroadcastVoice _broadcastVoice;
        private BroadcastVideo _broadcastVideo;
        private WalkieTalkieManager _walkieTalkieManager;
        public WalkieTalkieManager WalkieTalkieManager => _walkieTalkieManager;

        public BroadcastVideo BroadcastVideoInstance => _broadcastVideo;
        public BroadcastVoice BroadcastVoiceInstance => _broadcastVoice;

        private int _priority = 0;

        /// <summary>
        /// Collects frame time so that UpdateOneSecond runs about once per second.
        /// </summary>
        private float _oneSecondTimer;

        public OnlineClass(AppProxy appProxy)
        {
            _appProxy = appProxy;
        }

        public void EnterClass()
        {
            // AudioPlayer wraps this source and is then passed to BroadcastVoice, so these objects
            // must be created in this order.
            AudioSource = InitAudioSource();
            AudioListener = InitAudioLisener();
            AudioPlayer = new AudioPlayer(AudioSource);
            _broadcastVoice = new BroadcastVoice(_appProxy,AudioPlayer);
            _walkieTalkieManager = new WalkieTalkieManager();
        }

        /// <summary>
        /// The audio source, listener and AudioPlayer are kept after the class ends; BroadcastVideo
        /// is released by ExitIDE instead.
        /// </summary>
        public void ExitClass()
        {
            _broadcastVoice?.Destroy();
            _broadcastVoice = null;
            _walkieTalkieManager?.Destroy();
            _walkieTalkieManager = null;
        }

        public void EnterIDE()
        {
            _broadcastVideo = new BroadcastVideo();
            _broadcastVideo.OnCreate();
        }

        /// <summary>
        /// Leaving the IDE clears broadcast voices and stops any playing audio, but keeps the
        /// BroadcastVoice object for the rest of the class.
        /// </summary>
        public void ExitIDE()
        {
            _broadcastVoice?.Clear();
            AudioPlayer?.Stop();
            _broadcastVideo?.OnRemove();
            _broadcastVideo = null;
        }

        /// <summary>
        /// Message types other than Cmd and Custom are ignored.
        /// </summary>
        public void HandleIMMessage(IMMessage message)
        {
            switch (message.messageType)
            {
                case IMMessage.MessageType.Cmd:
                    HandleCmdMsg(message);
                    break;
                case IMMessage.MessageType.Custom:
                    HandleCustomMsg(message);
                    break;
            }
        }

        private void HandleCmdMsg(IMMessage message)
        {
            // A body of any other type ends handling before anything is logged.
            var msgBody = message.msgBody as CmdMsgBody;
            if (msgBody == null)
                return;
            Debug.LogFormat("HandleCmdMsg {0}", msgBody.type);
            switch (msgBody.type)
            {
                // The screenshot and skip-challenge cases pass on the whole body; the draft,
                // light-draft and recall cases pass only messageId.
                case "capture_screenshots":
                    _appProxy.SendNotification(msgBody.type, msgBody);
                    break;
                case "view_draft":
                    _appProxy.SendNotification(msgBody.type, msgBody.messageId);
                    break;
                case "view_light_draft":
                    _appProxy.SendNotification(msgBody.type, msgBody.messageId);
                    break;
                case "direct_skip_challenge":
                    _appProxy.SendNotification(msgBody.type, msgBody);
                    break;
                case "recall":
                    _appProxy.SendNotification(msgBody.type, msgBody.messageId);
                    break;
                case "view_communicate":
                    Debug.LogFormat("000000 ONLINE_CLASS_CMD_COMMUNICATE {0} {1} {2} {3} {4}, useNative:{5}, nativeMic:{6}", 
                        _appProxy.CodeIdeType, _appProxy.Status, _appProxy.IsInRQRecordQuestion,
                        _appProxy.ConnectMicphoneChannelName,
                        PopupFullH5Mediator.IsVisible,
                        IMHelper.Instance.UseNativeIM,
                        _appProxy.UseNativeMic);
                    // While a question is being recorded, an invite is answered with status 4,
                    // which declines the call. The offline-message and sender checks are not
                    // applied in this branch.
                    if (_appProxy.IsInRQRecordQuestion)//收到视频邀约,做出回应
                    {
                        SendConnectMicphoneCmdMsg(4);
                    }
                    else
                    {
                        if (message.isOffLineMessage)// ignore offline msg
                            break;
                        Debug.LogFormat("000000 view_communicate {0} {1}",
                            msgBody.channel,
                            msgBody.mediaType
                        );
                        // An invite with no channel is dropped, and so is any invite that arrives
                        // while a channel is already set, so only one call is active at a time.
                        if (string.IsNullOrEmpty(msgBody.channel) || !string.IsNullOrEmpty(_appProxy.ConnectMicphoneChannelName))
                            break;
                        if (!_appProxy.IsCurrentTeacherMsg(message.sender))
                            break;
                        // mediaType "video" selects the video popup, and any other value,
                        // including null, selects the audio popup. IsConnectFromQueue can be true
                        // only for video invites.
                        var popupView = "ConnectMicphone.Morton";
                        if (msgBody.mediaType == "video")
                            popupView = "ConnectVideo.Morton";
                        // The channel is stored before the popup is shown, so a second invite that
                        // arrives in the meantime is rejected by the check above.
                        _appProxy.ConnectMicphoneChannelName = msgBody.channel;
                        _appProxy.IsConnectFromQueue = msgBody.mediaType == "video" && msgBody.isFromQueue;

                        // While a loading popup is registered, showing the call popup waits until
                        // loading ends.
                        if (VeryFacade.Instance.HasMediator("PopupLoadingMediator"))
                        {
                            _appProxy.WaitLoadingEndToShowConnectMicphone(popupView);
                        }
                        else
                        {
                            // Only the ConnectMicphone view is looked up. The chosen popup is
                            // shown when that view doesn't exist or has no parent in the UI tree.
                            var view = VeryFacade.Instance.GetView("ConnectMicphone.Morton");
                            if (view == null)
                            {
                                VeryFacade.Instance.ShowMediators(popupView);
                            }
                            else if (((GObject)view.Object.Component).parent == null)
                            {
                                VeryFacade.Instance.ShowMediators(popupView);
                            }
                        }
                    }
                    break;
                case "view_communicate_lose":
                    if (message.isOffLineMessage)// ignore offline msg
                        break;
                    Debug.LogFormat("111111 view_communicate_lose");
                    if (!_appProxy.IsCurrentTeacherMsg(message.sender))
                        break;
                    // Posted immediately, so its handlers run before the channel name is cleared
                    // and the video-leave callback fires.
                    VeryFacade.Instance.SendNotificationImmediately(msgBody.type, msgBody.messageId);
                    _appProxy.ConnectMicphoneChannelName = string.Empty;
                    IDEProxy.OnConnectVideoLeave?.Invoke();
                    break;
                case "radio":
                    if (!_appProxy.IsCurrentTeacherMsg(message.sender)) 
                        break;
                    var data = msgBody.extraData;
                    // A missing extraData or url key gives null, and that null is still passed to
                    // Play.
                    var url = data != null && data.ContainsKey("url") ? (string) data["url"] : null;
                    _walkieTalkieManager?.Play(url);
                    break;
                case "switch_teacher":
                    Debug.Log("HandleCmdMsg ONLINE_CLASS_CMD_SWITCH_TEACHER:" + message.sender);
                    if (!_appProxy.IsCurrentTeacherMsg(message.sender))
                        break;
                    IMHelper.Instance.UpdateSwitchTeacher(message.msgId);

                    break;
                case "h5":
                    if (!_appProxy.IsCurrentTeacherMsg(message.sender))
                        break;
                    // Unlike the radio case, a missing or empty url leads to no popup at all.
                    var urlStr = msgBody.extraData != null &&
                                 msgBody.extraData.ContainsKey("url")
                        ? (string)msgBody.extraData["url"]
                        : null;
                    if (!string.IsNullOrEmpty(urlStr))
                    {
                        urlStr = RuleActionMediator.BuildH5ParamUrl(urlStr, VeryFacade.Instance, null);
                        RuleActionMediator.OpenH5Popup(VeryFacade.Instance, urlStr);
                    }

                    break;
            }
        }

        private void HandleCustomMsg(IMMessage message)
        {
            var msgBody = message.msgBody as CustomMsgBody;
            if (msgBody == null)
                return;
            Debug.LogFormat("HandleCustomMsg msgType {0}", msgBody.msgType);

            // Broadcast voice, prompts and video are handled only inside the IDE, and in the
            // question status only type 6 prompts are handled. The offline-class types below are
            // handled in every status.
            if (_appProxy.Status == AppStatus.InIDE)
            {
                switch ((CustomMsgType) msgBody.msgType)
                {
                    case CustomMsgType.BroadcastVoice:
                        // Each case relies on the body's concrete type matching msgType.
                        var audioMsg = msgBody as BroadcastAudioMsg;
                        _broadcastVoice?.AddBroadVoice(audioMsg.url);
                        break;
                    case CustomMsgType.PromptTip:
                        var promptMsg=msgBody as PromptTipMsg;
                        _appProxy.PromptDatas?.AddPrompt(promptMsg.prompt,true);
                        break;
                    case CustomMsgType.BroadcastVideo:
                        var videoMsg = msgBody as BroadcastVideoMsg;
                        PresetVideoItem item = new PresetVideoItem();
                        item.video = videoMsg.url;
                        item.displayType = 0;
                        _broadcastVideo?.EnqueueVideoToPlay(item);
                        break;
                }
                
            }
            else if (_appProxy.Status == AppStatus.DramenixQuestion)
            {
                if (msgBody.msgType == 6)
                {
                    var promptMsg=msgBody as PromptTipMsg;
                    _appProxy.PromptDatas?.AddPrompt(promptMsg.prompt,true);
                }
            }

            if (msgBody.msgType == (int) CustomMsgType.OfflineClassCmd)
            {
                HandleOfflineClassCmdMsg(message);
            }
            else if (msgBody.msgType == (int) CustomMsgType.OfflineCalss_DistributeQuestion)
            {
                HandleDistributeQuestionMsg(message);
            }
            else if (msgBody.msgType == (int)CustomMsgType.OfflineClass_JumpToNode)
            {
                HandleOfflineClassJumpToNodeMsg(message);
            }
        }

        /// <summary>
        /// Builds a OneExamDistribute record from the message, using the message time as its time.
        /// The record is appended to the learning proxy's list only when isToMe is set.
        /// </summary>
        public void HandleDistributeQuestionMsg(IMMessage message)
        {
            Debug.Log($"{TAG}HandleDistributeQuestionMsg " + message.msgId);

            var body = message.msgBody as DistributeQuestionMsg;
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            var learning = courseProxy.LearningProxy;
            int classId = body.classId;
            int unitId = body.unitId;
            int chapterId = body.chapterId;
            int nodeId = body.nodeId;
            string calculusKey = body.calculusKey;
            var distributeData = new OneExamDistribute(classId, unitId, chapterId, nodeId, calculusKey, body.distributeType);
            distributeData.questionIds = body.questionIds;
            distributeData.time = message.msgTime;
            if (body.isToMe)
                learning.examDistributeData.Add(distributeData);

        }

        /// <summary>
        /// Finds or creates a GameObject by a fixed name. The first call creates a
        /// DontDestroyOnLoad object with an AudioSource that doesn't play on awake; later calls
        /// return that same component, so all callers share one source.
        /// </summary>
        public static AudioSource InitAudioSource()
        {
            var go = GameObject.Find(GameObjectNameDefine.OnlineClassAudioSource);
            if (go)
                return go.GetComponent<AudioSource>();
            go = new GameObject();
            go.name = GameObjectNameDefine.OnlineClassAudioSource;
            UnityEngine.Object.DontDestroyOnLoad(go);
            var audioSource = go.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            return audioSource;
        }

        /// <summary>
        /// Looks first for the named object, then, when anyListener is true, for any AudioListener
        /// in the scene, and only creates a persistent listener if neither is found.
        /// </summary>
        public static AudioListener InitAudioLisener(bool anyListener = true)
        {
            var go = GameObject.Find(GameObjectNameDefine.AudioListener);
            if (go)
                return go.GetComponent<AudioListener>();
            //主场景中只允许有一个音频监听器。
            if (anyListener)
            {
                go = UnityEngine.Object.FindObjectOfType<AudioListener>()?.gameObject;
                if (null != go)
                {
                    return go.GetComponent<AudioListener>();
                }
            }
            go = new GameObject();
            go.name = GameObjectNameDefine.AudioListener;
            UnityEngine.Object.DontDestroyOnLoad(go);
            return go.AddComponent<AudioListener>();
        }

        public void Update()
        {
            AudioPlayer?.Update();
            _walkieTalkieManager?.Update();

            // Subtracting 1 keeps the remainder instead of resetting it, so ticks don't drift; for
            // example, 1.02 s leaves 0.02 s. At most one tick fires per frame, even after a long
            // frame.
            _oneSecondTimer += Time.deltaTime;
            if (_oneSecondTimer > 1)
            {
                _oneSecondTimer -= 1;
                UpdateOneSecond();
            }
        }

        private void UpdateOneSecond()
        {
        }

        /// <summary>
        /// screenType 1 sets the full-screen lock and 2 adds or removes a locked node; screenLock 1
        /// locks and 0 unlocks. Any other value is logged and the message is dropped.
        /// </summary>
        public void HandleOfflineClassCmdMsg(IMMessage message)
        {
            var body = message.msgBody as OfflineClassCmdMsg;
            if (body.screenType != 1 && body.screenType != 2)
            {
                Debug.Log("HandleOfflineClassCmdMsg invalid lock type:" + body.screenType);
                return;
            }

            if (body.screenLock != 0 && body.screenLock != 1)
            {
                Debug.Log("HandleOfflineClassCmdMsg invalid lock value:" + body.screenLock);
                return;
            }

            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            var lockScreenData = courseProxy.lockScreenData;
            if (body.screenType == 1)
            {
                // The lock changes only when the stored lock time is earlier than this message's
                // time. An older message, or one with an equal time, leaves the state unchanged.
                if(lockScreenData.ScreenLockMsgTime < message.msgTime) 
                    lockScreenData.LockFullScreen = body.screenLock == 1;
            }

            // A node lock also needs positive chapter and node ids.
            if (body.screenType == 2 && body.chapterId > 0 && body.nodeId > 0)
            {
                if (lockScreenData.NodeLockMsgTime < message.msgTime)
                {
                    if (body.screenLock == 1)
                        lockScreenData.AddLockNode(body.chapterId, body.nodeId);
                    else
                        lockScreenData.RemoveLockNode(body.chapterId, body.nodeId);
                }
            }

            // CMD_LOCK_SCREEN is posted after every message that passes validation, even if the
            // time checks left the data unchanged.
            VeryFacade.Instance.SendNotification("CMD_LOCK_SCREEN");
        }

        /// <summary>
        /// Callers can't await this async void method, so every failure is caught and logged here.
        /// The command sent to the teacher always has type view_communicate_lose with the given
        /// status, and its messageId is the current Unix time in milliseconds.
        /// </summary>
        public async void SendConnectMicphoneCmdMsg(int _status)
        {
            try
            {
                if (_status == 4)
                {
                    VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_TEACHER_LEAVE");
                }

                var api = WebAPI.Instance;
                var classInfo = _appProxy._classInfo;
                JsonData json = new JsonData();
                json["messageId"] = (long)TimeSource.UnixTimeMilliseconds();
                json["contentType"] = "CMD";
                JsonData sub = new JsonData();
                sub["type"] = "view_communicate_lose";
                sub["status"] = _status;
                sub["errorCode"] = 0;
                json["cmdMsg"] = sub;
                // The sender id is the configured IM prefix plus the user id, and the only
                // recipient is the teacher of the current class. errorCode is read from the shared
                // WebAPI instance after the await.
                await api.SendCmdMessage($"{GlobalSettings.IMReveiverPrefix}:{_appProxy.UserId}",
                    new[] {$"teacher:{classInfo.teacherId}"}, json);
                if (api.errorCode == 0)
                {
                }
                else
                {
                    Debug.LogErrorFormat("SendConnectMicphoneCmdMsg errorCode: {0}  {1}", api.errorCode, api.errorMsg);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("SendConnectMicphoneCmdMsg exception: {0}", e.ToString());
            }
        }

        /// <summary>
        /// 处理查看题目自由跳转请求
        /// </summary>
        /// <param name="message"></param>
        public void HandleOfflineClassJumpToNodeMsg(IMMessage message)
        {
            Debug.Log($"{TAG}HandleOfflineClassJumpToNodeMsg " + message.msgId);
            var body = message.msgBody as JumpToNodeMsg;
            // A body that isn't a JumpToNodeMsg, or whose nodeId is 0 or less, is ignored. The
            // jump is also dropped when offlineClassData is null.
            if (body != null && body.nodeId > 0)
            {
                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                var learning = courseProxy.LearningProxy;
                var jumpData =
                    new JumpToNodeData(body.classId, body.unitId, body.chapterId, body.nodeId, body.time);
                learning.offlineClassData?.SetJumpToNode(jumpData);
            }
        }
    }
}

/*
 * Drives an instant-messaging chat panel built with FairyGUI. It renders the shared message list
 * in IMHelper.Instance.MessagesData through a virtual list, choosing a render routine by message
 * type, and sends text, voice and screenshots through an AppProxy. The constructor wires
 * controllers and then calls the OnCreate hook. OnRegister runs when the panel is shown, OnUpdate
 * advances by Time.deltaTime to poll connection state, animate GIFs and flush batched read
 * receipts, and OnRemove releases audio, textures and failed outgoing messages. Static helpers
 * download and cache images, GIF first frames, thumbnails and WAV clips under persistentDataPath,
 * with a small audio-clip queue shared by every instance. Pull-to-refresh pages history through a
 * header controller whose indexes encode the refresh states.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using FairyGUI;
using System;
using System.Globalization;
using System.IO;
using System.Net.Mime;
using System.Text;
using GifDecoder;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix.Proxies;
using System.Linq;
using static Dravilix.Morton3D.Player.Config.Scene;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using SensorsAnalytics;
using Object = UnityEngine.Object;
using RuntimePlatform = UnityEngine.RuntimePlatform;

namespace Scripts.Hotfix
{
    public class IMMainView
    {
        protected const string TAG = "IMMainView";
        /// <summary>
        /// Toast text with an inline FairyGUI image tag. It is shown after a send comes back
        /// flagged sensitive, and again when the failed-state icon of such a message is tapped.
        /// </summary>
        const string SenstiveToast = "[img]ui://PCIM/warning[/img]您发送的信息涉及违规，请修改后再发送";
        protected GComponent _mainView;
        protected GComponent emojiMenu;
        protected GComponent _msgViewCom;
        /// <summary>
        /// This is the view's grandparent (view.parent.parent). CloseView hides it as a
        /// PopupWindow, and the async renderers check its visibility after each await so they stop
        /// once the window has closed.
        /// </summary>
        protected GComponent _popupWindow;//打开view的容器
        protected GButton modeBtn;
        protected GButton emojiBtn;
        protected GButton voiceBtn;
        protected GButton screenShotBtn;
        protected GButton closeBtn;
        protected GButton sendBtn;
        protected GButton _newMsgBar;
        protected GButton leaveMsgBtn;
        protected GButton newQuestionBtn;
        protected GTextInput input;
        protected GList emojiList;
        protected GList contentList;
        protected Controller chatMode;
        protected Controller teacherState;
        protected Controller bottomTeacherState;
        protected Controller emojisPanelCtl;
        protected Controller _emptyMsgCtl;
        protected GComponent _imToastCom;
        protected List<GButton> gifButtons = new List<GButton>();
        /// <summary>
        /// RenderListItem reads this to select the "lowAge" controller page on every list item that
        /// has that controller.
        /// </summary>
        protected bool _useLowAgeUI;
        protected Vector2 InitPos;
        /// <summary>
        /// A static FIFO of decoded clips keyed by audio URL and shared by all instances. LoadClip
        /// and PushClipCache evict and destroy the oldest entry once the count exceeds four, which
        /// keeps at most five clips. OnRemove destroys and empties all of them.
        /// </summary>
        static protected Queue<ClipData> clipCache = new Queue<ClipData>();
        /// <summary>
        /// Item names in the form "index-hex", filled by InitEmojiDic. RenderEmoji turns the hex
        /// part into the character placed on each emoji button.
        /// </summary>
        public static string[] emojiNames = new string[0];
        /// <summary>
        /// Maps a Unicode code point to an emoji image. It is built once, by the first constructor
        /// that finds it null, and is assigned to rich text fields so matching characters draw as
        /// images.
        /// </summary>
        public static Dictionary<uint, Emoji> emojiDic;
        public static bool IMViewOpen = false;
        /// <summary>
        /// The countdown used by DoWaitForSeconds. Each tick replaces it, and OnRemove cancels it.
        /// </summary>
        protected FSTimer timer;
        /// <summary>
        /// Holds only the most recent hide timer created by ShowIMToast, so OnRemove can cancel it
        /// and hide the toast.
        /// </summary>
        protected FSTimer _imToastTimer;
        BlurFilter filter;
        protected AppProxy _appProxy;
        protected IMRecorder recorder;
        protected AudioPlayer _audioPlayer;
        protected bool focusOnVoiceBtn;
        /// <summary>
        /// While set, OnRemove and OnApplicationPause stop the recorder so a press on the voice
        /// button does not keep recording in the background.
        /// </summary>
        protected bool touchOnVoiceBtn;
        /// <summary>
        /// A scratch property bag reused for analytics events. Every use clears it first so keys
        /// from an earlier event are not sent again.
        /// </summary>
        protected readonly Dictionary<string, object> tempDic = new Dictionary<string, object>();
        /// <summary>
        /// Relative to persistentDataPath. PrepareImgMessage stores full images here and thumbnails
        /// in its "thumb/" subfolder, both named after the last URL segment.
        /// </summary>
        protected const string ScreenshotDir = "/im/screenshot/";
        /// <summary>
        /// Voice files live here. SendVoice writes a GUID-named WAV and then renames it to the
        /// uploaded file name, which is the name PrepareAudioMessage and GetAudioClip look up.
        /// </summary>
        protected const string AudioDir = "/im/audio/";
        protected const string PaiZhaoSound = "audio/paizhao.mp3";
        public const int PageSize = 15;//历史消息每页的大小
        /// <summary>
        /// Starts at 1 and is raised by one on each NORMAL result in HandlePullMsgEnd. PullMsg
        /// sends this value as the requested page.
        /// </summary>
        protected int CurPage = 1;

        /// <summary>
        /// Index 0 is the resting state and 1 means the header is pulled taller than its design
        /// height. Index 2 is set while a history request runs. Indexes 3 to 6 show a pull result
        /// for one second from HandlePullMsgEnd, and OnSizeChanged leaves 2 to 6 untouched.
        /// </summary>
        protected Controller _headerController;
        protected GComponent _header;
        protected bool _multiTouchEnabled;
        /// <summary>
        /// Guards OnClickCaptureScreen against starting a second capture while one is in progress.
        /// </summary>
        private bool _captureScreening = false;
        /// <summary>
        /// True while this view has started playback on _audioPlayer. ShowWalkieTalkieAnim and
        /// OnRemove check it before stopping the player.
        /// </summary>
        private bool _isAudioPlaying;
        private bool _walkieTalkiePlaying;
        /// <summary>
        /// Taken from IMViewArgs.ShowMixTip in OnRegister. It enables the tab badge updates on the
        /// 500 ms tick and makes screenshots use ScreenCapture.CaptureScreenshotAsTexture.
        /// </summary>
        private bool _mixTip;
        protected GComponent _quickReplyCom;
        protected Controller _quickReplyController;
        /// <summary>
        /// The message whose quick replies are on screen. UpdateMsgItemShowTime only picks a new
        /// one while this is null, so at most one set is shown; SetQuickReplyVisible(false) clears
        /// it.
        /// </summary>
        private IMMessage _quickReplyMsg;
        private IMPrompTipsView _promptTipsView;
        protected LowAgeRecordVoice _lowAgeRecordVoice;
        private Controller _contentTypeCtl;
        private GButton _tabBtnMsg;
        private GButton _tabBtnTip;
        private MsgCntWidget _tabMsgCnt;
        private MsgCntWidget _tabTipCnt;
        /// <summary>
        /// Starts at 2 so the first OnUpdate already exceeds the threshold and refreshes connection
        /// state at once, instead of waiting two seconds.
        /// </summary>
        protected float _twoSeconds = 2f;
        /// <summary>
        /// Every list item object that completed RenderListItem. The virtual list recycles objects,
        /// so entries are reused views rather than one per message, and UpdateMsgItemShowTime
        /// checks which of them are in view.
        /// </summary>
        protected List<GObject> _msgItemViews = new List<GObject>();
        /// <summary>
        /// Ids of messages marked read locally. OnUpdate sends them in one SetMsgReadStatus call on
        /// every tenth frame and then clears the list.
        /// </summary>
        List<string> _msgIdsToSetReaded = new List<string>();
        /// <summary>
        /// The Unix epoch in UTC. Second-based message timestamps are added to it and then
        /// converted to local time.
        /// </summary>
        DateTime _date197011 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        GComponent topTipCom;
        GTextField topTipText;
        Controller _walkieTalkieCtl;
        /// <summary>
        /// The text-to-speech resource currently loading or playing. OnVoiceClick uses it to refuse
        /// a second load and to stop the previous playback before starting another.
        /// </summary>
        private AudioRes _currentAudioRes = null;
        /// <summary>
        /// The id of the last text message whose speech was requested. OnVoiceClick compares it
        /// after each await so an older request that finishes late does not start playing.
        /// </summary>
        private string _lastAudioMsgId = "";
        /// <summary>
        /// Re-entry guard for OnPullDownToRefresh. OnRegisterCommon resets it.
        /// </summary>
        private bool _isPullingDown = false;

        /// <summary>
        /// Badge wrapper around a component with a "cnt" text field and an "increase" transition.
        /// The two content tabs use it for their unread counts.
        /// </summary>
        public class MsgCntWidget
        {
            private int _cnt;
            private GComponent _view;

            /// <summary>
            /// The setter plays the "increase" transition only when the value grows. It shows "99+"
            /// above 99 (for example, 120 displays "99+") and hides the badge when the value is 0
            /// or below.
            /// </summary>
            public int Count
            {
                get => _cnt;
                set
                {

                    if (value > _cnt)
                    {
                        _view.GetTransition("increase").Play();
                    }

                    _cnt = value;
                    _view.GetChild("cnt").asTextField.text = _cnt > 99 ? "99+" : _cnt.ToString();
                    _view.visible = value > 0;
                }
            }

            public MsgCntWidget(GComponent view)
            {
                _view = view;
                // Going through the setter initialises the text and hides the badge. Because 0 is
                // not greater than the starting field value, no transition plays.
                Count = 0;
            }
        }

        /// <summary>
        /// Requires that the view sits two levels below its popup window. Controllers and children
        /// are looked up once here and kept for the view's lifetime, and OnCreate is called only
        /// after every field here has been assigned.
        /// </summary>
        public IMMainView(AppProxy proxy, GComponent view, IMRecorder recorder)
        {
            _popupWindow = view.parent.parent;
            _appProxy = proxy;
            _mainView = view;
            _msgViewCom = _mainView.GetChild("msgView").asCom;
            chatMode = _msgViewCom.GetController("mode");
            InitPos = _mainView.position;
            if (emojiDic == null) InitEmojiDic();
            focusOnVoiceBtn = false;
            filter = new BlurFilter();
            filter.blurSize = 0.5f;
            this.recorder = recorder;
            // Both tab-switch transitions rebuild FairyGUI batching on every frame while they
            // play, so children moved by the transition are redrawn at their new positions.
            _mainView.GetTransition("msg2tip").invalidateBatchingEveryFrame = true;
            _mainView.GetTransition("tip2msg").invalidateBatchingEveryFrame = true;
            _emptyMsgCtl = _msgViewCom.GetController("emptyMsg");
            _contentTypeCtl = _mainView.GetController("contentType");
            _promptTipsView = new IMPrompTipsView(_mainView.GetChild("tipView").asCom);
            _contentTypeCtl.onChanged.Add(OnContentTabChanged);
            _tabBtnMsg = _mainView.GetChild("btnMsg").asButton;
            _tabBtnTip = _mainView.GetChild("btnTip").asButton;
            _tabMsgCnt = new MsgCntWidget(_tabBtnMsg.GetChild("cnt").asCom);
            _tabTipCnt = new MsgCntWidget(_tabBtnTip.GetChild("cnt").asCom);
            _walkieTalkieCtl = _mainView.GetController("wave");
            // The top tip is optional in the layout. When it is absent, ShowTopTip returns without
            // doing anything.
            var topTip = _mainView.GetChild("topTip");

            if (topTip != null)
            {
                topTipCom = topTip.asCom;
                topTipText = topTipCom.GetChild("text").asTextField;
            }

            OnCreate();
            SwitchChatMask(true, "IsNew");
        }

        public void ShowTopTip(string tip)
        {
            if (topTipCom == null || topTipText == null)
                return;

            topTipText.text = tip;
            _mainView.GetTransition("topTipShow").Play();
        }

        /// <summary>
        /// Runs each time the panel is shown. It resets to the message-only page, clears prompt
        /// tips when the project changed, shows the AI-only buttons for an AI teacher, sends any
        /// preset text, and matches the walkie-talkie animation to the current playback.
        /// </summary>
        public virtual void OnRegister(IMViewArgs args)
        {
            _mixTip = args != null && args.ShowMixTip;
            _contentTypeCtl.SetSelectedPage("onlyMsg");
            var promptData = _appProxy.PromptDatas;

            // The prompt view is cleared only when the project id differs, so reopening within the
            // same project keeps its tips.
            if (promptData != null && _promptTipsView != null && !(promptData.projectId == _promptTipsView.ProjectId))
            {
                _promptTipsView.ProjectId = promptData.projectId;
                _promptTipsView?.Clear();
            }

            leaveMsgBtn.visible = IMHelper.Instance.GetTeacherType() == IMTeacherType.AITeacher;
            newQuestionBtn.visible = IMHelper.Instance.GetTeacherType() == IMTeacherType.AITeacher;

            // Preset text goes through SendText, which still drops empty input and returns while
            // another operation holds the lock.
            if (!string.IsNullOrEmpty(args?.SendText))
            {
                SendText(args.SendText);
            }

            if (WalkieTalkieManager.IsPlaying)
            {
                ShowWalkieTalkieAnim();
            }
            else
            {
                StopWalkieTalkieAnim();
            }
        }

        /// <summary>
        /// Marks walkie-talkie playback and shows its wave page. If this view was playing a
        /// message, it waits one millisecond and then stops the IM audio player.
        /// </summary>
        public async void ShowWalkieTalkieAnim()
        {
            _walkieTalkiePlaying = true;
            _walkieTalkieCtl?.SetSelectedPage("on");
            if (_isAudioPlaying)
            {
                await FSTask.Delay(1);
                _audioPlayer.Stop();
            }
        }
        
        public void StopWalkieTalkieAnim()
        {
            _walkieTalkiePlaying = false;
            _walkieTalkieCtl?.SetSelectedPage("off");
        }

        protected virtual void InitTopTeacherInfo()
        {
        }

        /// <summary>
        /// Teardown runs in a fixed order. It unregisters the 500 ms tick, hides quick replies,
        /// stops audio and the toast, and cancels timers. Inside a guarded block it then frees
        /// cached clips, recording, image textures and failed outgoing messages. An exception there
        /// is logged, so the close analytics event is still sent.
        /// </summary>
        public virtual void OnRemove()
        {
            _lastAudioMsgId = "";
            TimeUtil.RemoveUpdate(500, Update500Millisecond);
            SetQuickReplyVisible(false);
            if (_isAudioPlaying)
            {
                _audioPlayer.Stop();
            }

            _isAudioPlaying = false;
            emojisPanelCtl?.SetSelectedPage("false");
            if (_imToastTimer != null)
            {
                if (_imToastCom != null)
                {
                    _imToastCom.visible = false;
                }

                _imToastTimer.Cancel();
            }

            if (timer != null) timer.Cancel();

            try
            {
                if (clipCache.Count > 0)
                {
                    // The count is captured before the loop because each Dequeue shrinks the
                    // queue; comparing against the live Count would stop halfway.
                    for (int i = 0, max = clipCache.Count; i < max; i++) Object.Destroy(clipCache.Dequeue().clip);
                }

                clipCache.Clear();

                // Recording is stopped only when the recorder reports it is recording and its
                // CheckAuth call returns true.
                if (recorder.isRecording && recorder.CheckAuth())
                {
                    recorder.StopRecord();
                    if (touchOnVoiceBtn)//reset state
                    {
                        recorder.StopRecord();
                    }
                }

                // Frees the textures that PrepareImgMessage and the GIF playback created for image
                // messages. Unity objects compare equal to null once destroyed, so
                // RenderImageMsg's thumbTexture null check reloads them on the next open.
                foreach (var message in IMHelper.Instance.MessagesData)
                {
                    if (message.messageType == IMMessage.MessageType.Image)
                    {
                        var body = message.msgBody as ImageMsgBody;

                        if (body != null)
                        {
                            if (body.thumbTexture != null)
                            {
                                Object.Destroy(body.thumbTexture);
                            }
                            
                            if (body.gifInfo != null)
                            {
                                body.gifInfo.gifStream?.Dispose();
                                if (body.gifInfo.frameTexture2D != null)
                                {
                                    Object.Destroy(body.gifInfo.frameTexture2D);
                                }
                            }
                        }
                    }
                }

                var messages = IMHelper.Instance.MessagesData;

                // Failed outgoing messages are dropped from the shared list. After RemoveAt, j is
                // decremented so the element that shifted into slot j is not skipped; for example,
                // two failed messages at indexes 3 and 4 are both removed.
                for (var j = 0; j < messages.Count; j++)
                {
                    if (messages[j].msgDir == IMMessage.MessageDir.Send &&
                        messages[j].loadingStatus == IMMessage.MessageLoadingStatus.Fail)
                    {
                        messages.RemoveAt(j);
                        j--;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("[IMMainView] OnRemove exception : {0}", e.ToString());
            }

            SensorsDataAPI.Track("app_learning_assist_IM_contactTeacher_close");
        }

        /// <summary>
        /// Only items the list has currently instantiated are visited. RenderImageMsg stores the
        /// ImageMsgBody in the loader's data, and a frame advances once more real time has passed
        /// than the current frame's delay. The first frame wraps the texture in an NTexture, and
        /// later frames Reload that same NTexture.
        /// </summary>
        public void OnUpdateGif()
        {
            var children = contentList.GetChildren();

            foreach (var item in children)
            {
                if (item.asCom.GetChild("img") == null)
                {
                    continue;
                }

                GLoader icon = item.asCom.GetChild("img").asLoader;
                ImageMsgBody msgBody = icon.data as ImageMsgBody;
                
                if (msgBody != null && msgBody.gifInfo != null && msgBody.gifInfo.frameTexture2D != null)
                {
                    if (Time.realtimeSinceStartup - msgBody.gifInfo.lastUpdateTime >
                        msgBody.gifInfo.frameDelayTime)
                    {
                        msgBody.gifInfo.lastUpdateTime = Time.realtimeSinceStartup;
                        GetNextFrame(msgBody.gifInfo);

                        if (icon.texture == null)
                            icon.texture = new NTexture(msgBody.gifInfo.frameTexture2D);
                        else
                            icon.texture.Reload(msgBody.gifInfo.frameTexture2D, null);
                    }
                }
            }
        }

        /// <summary>
        /// Reads tokens until the next image and writes it into the existing frameTexture2D,
        /// recording that frame's delay. SetPixels32 needs the color array to match the texture
        /// size, so frameTexture2D must have the GIF's dimensions.
        /// </summary>
        public void GetNextFrame(GifImageInfo gifInfo)
        {
            GifStream gifStream = gifInfo.gifStream;
            
            while (gifStream.HasMoreData)
            {
                switch (gifStream.CurrentToken)
                {
                    case GifStream.Token.Image:
                        GifImage image = gifStream.ReadImage();
                        gifInfo.frameDelayTime = image.DelaySeconds;
                        gifInfo.frameTexture2D.SetPixels32(image.colors);
                        gifInfo.frameTexture2D.Apply();
                        return;
                    // Comment blocks are read only to move past them.
                    case GifStream.Token.Comment:
                        string comment = gifStream.ReadComment();
                        break;
                    default:
                        gifStream.SkipToken();
                        break;
                }
            }
            
            // At the end of the data the stream is rewound and the method calls itself to read the
            // first frame again, so the animation loops.
            gifStream.Reset();
            GetNextFrame(gifInfo);
        }

        /// <summary>
        /// An empty hook, called last in the constructor, for subclasses to look up their own
        /// children and handlers.
        /// </summary>
        public virtual void OnCreate()
        {
        }

        /// <summary>
        /// Does nothing to the avatar without class info. An AI teacher gets the default AI avatar,
        /// plus a fixed name for each of two subject ids. A human teacher gets the class avatar or
        /// the default one, and a nickname capped at 300 px.
        /// </summary>
        public void RefreshIMAvatar()
        {
            if (_appProxy._classInfo != null)
            {
                GLabel avatar = _mainView.GetChild("teacherAvatar").asLabel;

                if (IMHelper.Instance.GetTeacherType() == IMTeacherType.AITeacher)
                {
                    avatar.icon = OnlineClassConst.DefaultAIAvatarUrl;
                    GTextField aiName = _mainView.GetChild("TeacherName").asTextField;

                    if (_appProxy.CourseData.LearningSubjectId == 19)
                    {
                        aiName.text = "Python小助手";
                    }
                    else if (_appProxy.CourseData.LearningSubjectId == 21)
                    {
                        aiName.text = "C++小助手";
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(_appProxy._classInfo.teacherAvatarUrl))
                    {
                        avatar.icon = _appProxy._classInfo.teacherAvatarUrl;
                    }
                    else
                    {
                        avatar.icon = OnlineClassConst.DefaultTeachrAvatarUrl;
                    }

                    GTextField teacherName = _mainView.GetChild("TeacherName").asTextField;
                    // Auto-size first lets the field take its natural width. If that exceeds 300
                    // px, the width is clamped and the field switches to ellipsis, so a 420 px
                    // name shows as 300 px with a trailing ellipsis.
                    teacherName.autoSize = AutoSizeType.Both;
                    teacherName.text = _appProxy._classInfo.teacherNickName;

                    if (teacherName.width > 300f)
                    {
                        teacherName.width = 300f;
                        teacherName.autoSize = AutoSizeType.Ellipsis;
                    }

                    UpdateTeacherState();
                }
            }

            // Button visibility is refreshed even when class info is missing, because it depends
            // only on the teacher type.
            leaveMsgBtn.visible = IMHelper.Instance.GetTeacherType() == IMTeacherType.AITeacher;
            newQuestionBtn.visible = IMHelper.Instance.GetTeacherType() == IMTeacherType.AITeacher;
        }
        
        protected void SwitchChatMask(bool open, string state = "IsNew")
        {
            return;
        }

        /// <summary>
        /// Skipped while the tip tab is selected. The scroll position is measured before numItems
        /// changes, so the list can tell whether the user was already near the bottom. It
        /// auto-scrolls when forced, when already at the bottom, or when within 100 px of it.
        /// </summary>
        protected void UpdateMsgListView(bool toBottomMost = false)
        {
            try
            {
                if (_contentTypeCtl.selectedPage == "tabTip")
                    return;

                _emptyMsgCtl.SetSelectedPage(IMHelper.Instance.MessagesData.Count > 0 ? "false" : "true");
                
                //渲染msg的时间
                ProcessMsgTimeData();

                //检测是否从底部往上滑
                var p_contentHeight = contentList.scrollPane.contentHeight;
                var p_scrollPosMaxY = contentList.height;
                // The distance between the viewport's lower edge and the content's end. For
                // example, content height 2000, list height 800 and posY 1150 leave 50, which is
                // under 100, so the list counts as near the bottom.
                var is_scrollToStart = p_contentHeight - (p_scrollPosMaxY + contentList.scrollPane.posY) < 100f;
                var is_scrollToEnd = contentList.scrollPane.isBottomMost;
                // Setting numItems makes the virtual list call the item renderer again for visible
                // rows. It has to come after the measurements above, because the content height
                // changes with it.
                contentList.numItems = IMHelper.Instance.MessagesData.Count;
                
                if (toBottomMost || is_scrollToEnd || is_scrollToStart)
                {
                    contentList.scrollPane.ScrollBottom();

                    // Once the list is at the bottom every message counts as seen, so
                    // UpdateNewMsgTip hides the new-message bar.
                    foreach (var msg in IMHelper.Instance.MessagesData)
                    {
                        msg.rendered = true;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("AddMsg exception : {0}", e.ToString());
            }
        }

        private string GetListItemResource(int index)
        {
            IMMessage msg = IMHelper.Instance.MessagesData[index];

            string packageURL = "ui://IM/chat";
            packageURL += msg.fromMe ? "Right" : "Left";
            packageURL += msg.messageType.ToString();
            
            return packageURL;
        }

        /// <summary>
        /// Item renderer for the virtual list. An index past the data is logged and ignored.
        /// Recalled messages get only the recall layout. Phone and the AI hello, start, end and
        /// wait types return before the time label and before being tracked in _msgItemViews, so
        /// they never take part in quick-reply timing.
        /// </summary>
        protected void RenderListItem(int index, GObject obj)
        {
            if (!(index < IMHelper.Instance.MessagesData.Count))
            {
                Debug.LogFormat("RenderListItem index out of range : {0}", index);
                return;
            }
            
            var msgData = IMHelper.Instance.MessagesData;
            // Marking the message rendered here is what stops UpdateNewMsgTip from counting it as
            // new.
            msgData[index].rendered = true;

            if (msgData[index].recallStatus == 1)
            {
                RenderRecallMsg(obj, msgData[index]);
                return;
            }

            //[处理] 低龄化/蓝色皮肤
            var lowAge = obj.asCom.GetController("lowAge");
            lowAge?.SetSelectedPage(_useLowAgeUI ? "true" : "false");

            switch (msgData[index].messageType)
            { 
                case IMMessage.MessageType.Unknown:
                    RenderUnknowMsg(obj, msgData[index]);
                    break;
                case IMMessage.MessageType.Text:
                    RenderTextMsg(obj, msgData[index]);
                    break;
                case IMMessage.MessageType.Image:
                    RenderImageMsg(obj, msgData[index]);
                    break;
                case IMMessage.MessageType.Voice:
                    RenderVoiceMsg(obj, msgData[index]);
                    break;
                case IMMessage.MessageType.Video:
                    RenderVideoMsg(obj, msgData[index]);
                    break;
                case IMMessage.MessageType.Code:
                    RenderCodeMsg(obj, msgData[index]);
                    break;
                case IMMessage.MessageType.Phone:
                    RenderPhoneMsg(obj, msgData[index]);
                    return;
                case IMMessage.MessageType.SplitBar:
                    RenderSplitBarMsg(obj, msgData[index]);
                    break;
                case IMMessage.MessageType.AIHello:
                    RenderAIHelloMsg(obj, msgData[index]);
                    return;
                case IMMessage.MessageType.AIStart:
                    RenderAICreateSessionMsg(obj, msgData[index]);
                    return;
                case IMMessage.MessageType.AIEnd:
                    RenderAIEndMsg(obj, msgData[index]);
                    return;
                case IMMessage.MessageType.AIAnswerWait:
                    RenderAIAnswerWaitMsg(obj, msgData[index]);
                    return;
                case IMMessage.MessageType.AINewRound:
                    RenderAINewRoundMsg(obj, msgData[index]);
                    break;
            }

            RenderMsgTime(index, msgData[index].msgTime, obj);

            // The virtual list hands back recycled objects, so the Contains check keeps each view
            // in the list once.
            if (!_msgItemViews.Contains(obj))
            {
                _msgItemViews.Add(obj);
            }
        }

        /// <summary>
        /// Shows the code message title. Long titles are clamped to 240 px with an ellipsis, and
        /// anything narrower is fixed at 160 px.
        /// </summary>
        private void RenderCodeMsg(GObject obj, IMMessage msg)
        {
            Debug.Log("RenderCodeMsg " + msg.msgId);

            RenderMsgCommon(obj, msg);

            GButton chat = (GButton)(obj);
            obj.data = msg;

            GObject normalMsgStateView = obj.asCom.GetChild("normalMsgState");
            // The loadingStatus enum value is used directly as the controller index, so the enum
            // order has to match the "msgState" pages.
            int normalMsgState = (int)msg.loadingStatus;

            if (normalMsgStateView != null)
            {
                normalMsgStateView.asCom.GetController("msgState").selectedIndex = normalMsgState;
            }

            int maxWidth = 240;
            int minWidth = 160;
            GRichTextField Label = chat.GetChild("msg").asRichTextField;
            Label.autoSize = AutoSizeType.Both;
            // Angle brackets are turned into entities so the rich text field shows user text
            // literally instead of parsing it as markup tags.
            Label.text = (msg.msgBody as CodeMsgBody).title.Replace("<", "&lt;").Replace(">", "&gt;");
            
            if (Label.width > maxWidth)
            {
                Label.width = maxWidth;
                Label.autoSize = AutoSizeType.Ellipsis;
            }
            else
            {
                // 文本一行时，解决不能显示出截图（控件被压成一条线）的问题
                Label.autoSize = AutoSizeType.None;
                // For example, a title 100 px wide becomes 160 px with auto-size off; a 300 px
                // title instead takes the clamp-and-ellipsis branch above.
                Label.width = minWidth;
            }
        }

        /// <summary>
        /// Unknown types get the common render, and their state controller is fixed at index 1
        /// whatever the loading status is.
        /// </summary>
        private void RenderUnknowMsg(GObject obj, IMMessage msg)
        {
            RenderMsgCommon(obj, msg);

            GButton chat = (GButton)(obj);
            obj.data = msg;

            GObject normalMsgStateView = obj.asCom.GetChild("normalMsgState");
            int normalMsgState = (int)msg.loadingStatus;

            if (normalMsgStateView != null)
            {
                normalMsgStateView.asCom.GetController("msgState").selectedIndex = 1;
            }
        }

        /// <summary>
        /// Messages from the user are left unchanged. Teacher messages use the proxy's avatar URL,
        /// or fall back to the avatar component's "teacher" page when that URL is empty.
        /// </summary>
        protected async void RenderAvatar(int index, GObject obj)
        {
            GLoader avatar = obj.asCom.GetChildByPath("avatar.icon").asLoader;
            IMMessage message = IMHelper.Instance.MessagesData[index];

            if (message.fromMe)
            {
            }
            else
            {
                if (!string.IsNullOrEmpty(_appProxy.TeacherAvatar)) avatar.url = _appProxy.TeacherAvatar;
                else obj.asCom.GetChild("avatar").asCom.GetController("type").SetSelectedPage("teacher");
            }
        }
        
        /// <summary>
        /// The recall notice shows the teacher's name followed by fixed text. The first render of
        /// an unread recall sends its own read call at once instead of joining the batch.
        /// </summary>
        protected void RenderRecallMsg(GObject obj, IMMessage msg)
        {
            GButton chat = (GButton)(obj);
            obj.data = msg;

            GRichTextField Label = chat.GetChild("msg").asRichTextField;
            Label.text = _appProxy.TeacherName + "    撤回了一条消息";

            if (msg.readStatus == 0)
            {
                // readStatus is set locally before the request, so re-rendering the same message
                // does not send the read call again.
                msg.readStatus = 1;
                _appProxy.SetMsgReadStatus(new[] { msg.msgId }, null, null, MsgReadStatus.READED);
            }
        }

        /// <summary>
        /// Maps status codes 1 to 4 to fixed labels, and chooses controller page 1 for "video"
        /// calls and 0 for any other type. A received unread call is marked read with an immediate
        /// request.
        /// </summary>
        protected void RenderPhoneMsg(GObject obj, IMMessage msg)
        {
            GButton chat = (GButton)(obj);
            obj.data = msg;
            msg.rendererObj = obj;
            var text = chat.GetChild("msg").asRichTextField;
            var body = msg.msgBody as PhoneMsgBody;

            switch (body.status)
            {
                case 1:
                    text.text = "老师已取消";
                    break;
                case 2:
                    text.text = "学生已挂断";
                    break;
                case 3:
                    text.text = "学生无应答";
                    break;
                case 4:
                    // The duration is multiplied by 1000 for the formatter, so a 75-second call is
                    // passed as 75000.
                    text.text = $"通话结束:{TimeUtil.FormatTimeStr(body.duration * 1000)}";
                    break;
            }

            if (body.type == "video")
                chat.GetController("type").selectedIndex = 1;
            else
                chat.GetController("type").selectedIndex = 0;

            if (!msg.fromMe && msg.readStatus == 0)
            {
                msg.readStatus = 1;
                _appProxy.SetMsgReadStatus(new[] { msg.msgId }, null, null, MsgReadStatus.READED);
            }
        }

        /// <summary>
        /// Split bars show only an escaped title. They skip the common render, so they have no
        /// remind state.
        /// </summary>
        protected void RenderSplitBarMsg(GObject obj, IMMessage msg)
        {
            msg.rendererObj = obj;
            obj.data = msg;

            GTextField Label = obj.asCom.GetChild("text").asTextField;
            Label.text = (msg.msgBody as AISplitBarMsgBody).title.Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Chooses a title image by comparing the trimmed, lowercased content with two language
        /// names. Any other content leaves the loader's current icon as it is.
        /// </summary>
        protected void RenderAIHelloMsg(GObject obj, IMMessage msg)
        {
            obj.data = msg;
            msg.rendererObj = obj;
            GLoader loader = obj.asCom.GetChild("loader").asLoader;
            var title = (msg.msgBody as TextMsgBody).content.Replace("<", "&lt;").Replace(">", "&gt;");

            if (title.ToLower().Trim().Equals("c++"))
            {
                loader.icon = "ui://PCIM/im_cdd_helper_title";
            }
            else if (title.ToLower().Trim().Equals("python"))
            {
                loader.icon = "ui://PCIM/im_python_helper_title";
            }
        }

        /// <summary>
        /// Both buttons answer the AI session prompt under the shared isOperatorLocked flag, the
        /// same one SendText uses, so only one operation runs at a time. Each one sends the start
        /// request with its accept flag, removes the prompt message, adds a template answer and
        /// refreshes the list.
        /// </summary>
        protected void RenderAICreateSessionMsg(GObject obj, IMMessage msg)
        {
            obj.data = msg;
            msg.rendererObj = obj;
            var okBtn = obj.asCom.GetChild("okBtn").asButton;
            var cancelBtn = obj.asCom.GetChild("cancelBtn").asButton;

            // onClick.Set replaces any earlier handler, which matters because recycled list items
            // would otherwise pile up handlers from other messages.
            okBtn.onClick.Set(async () =>
            {
                if (IMHelper.Instance.isOperatorLocked)
                    return;
                IMHelper.Instance.isOperatorLocked = true;
                await _appProxy.SendStartAIMessage(msg, true);
                IMHelper.Instance.RemoveMsgById(msg.msgId);
                IMHelper.Instance.AddAIStartTempleAnswerMsg("好的，请描述一下你在本关遇到的问题吧");
                UpdateMsgListView();
                IMHelper.Instance.isOperatorLocked = false;
            });

            cancelBtn.onClick.Set(async () =>
            {
                if (IMHelper.Instance.isOperatorLocked)
                    return;
                IMHelper.Instance.isOperatorLocked = true;
                await _appProxy.SendStartAIMessage(msg, false);
                IMHelper.Instance.RemoveMsgById(msg.msgId);
                IMHelper.Instance.AddAIStartTempleAnswerMsg("告诉我你遇到的问题吧~");
                UpdateMsgListView();
                IMHelper.Instance.isOperatorLocked = false;
            });
        }

        /// <summary>
        /// The loading state is kept on the message body, so a re-render of a recycled item still
        /// shows it. After a failed session-end request, both the body and the button go back to
        /// normal.
        /// </summary>
        protected void RenderAIEndMsg(GObject obj, IMMessage msg)
        {
            obj.data = msg;
            msg.rendererObj = obj;
            var btn = obj.asCom.GetChild("btn").asButton;
            var stateCtl = btn.asCom.GetController("state");
            var body = msg.msgBody as AIEndMsgBody;
            stateCtl.SetSelectedPage(body.isLoading ? "loading" : "normal");

            btn.onClick.Set(async () =>
            {
                if (IMHelper.Instance.isOperatorLocked)
                    return;
                IMHelper.Instance.isOperatorLocked = true;

                body.isLoading = true;
                stateCtl.SetSelectedPage("loading");
                IMEventTrack.TrackLearningAssistIMAITeacherNewClickEvent();
                var succ = await _appProxy.SendIMSessionEnd(false);

                if (!succ)
                {
                    body.isLoading = false;
                    stateCtl.SetSelectedPage("normal");
                }

                IMHelper.Instance.isOperatorLocked = false;
            });
        }
        
        /// <summary>
        /// The state is "timeout" once IsTimeout(15) returns true, and "waiting" otherwise. Retry
        /// restarts the wait clock and shows waiting, and it goes back to timeout if the resend
        /// fails. The message is always queued as read in the batch.
        /// </summary>
        protected void RenderAIAnswerWaitMsg(GObject obj, IMMessage msg)
        {
            obj.data = msg;
            msg.rendererObj = obj;
            var stateCtl = obj.asCom.GetController("state");
            var body = msg.msgBody as AIAnswerWaitMsgBody;
            stateCtl.SetSelectedPage(body.IsTimeout(15) ? "timeout" : "waiting");
            var retryBtn = obj.asCom.GetChild("retryBtn").asButton;
            retryBtn.onClick.Set(async () =>
            {
                body.ResetWaitStartTime();
                stateCtl.SetSelectedPage("waiting");
                var succ = await _appProxy.RetrySendIMMessage(msg);
                
                if (!succ)
                {
                    body.isWaiting = false;
                    stateCtl.SetSelectedPage("timeout");
                }
            });

            // The retry button is shown only on the last received message, with an AI teacher,
            // when the message allows retry and is not still waiting.
            if (IMHelper.Instance.IsLastReceiveMsg(msg.msgId) && 
                IMHelper.Instance.GetTeacherType() == IMTeacherType.AITeacher)
            {
                retryBtn.visible = msg.showRetryBtn && !body.isWaiting;
            }
            else
            {
                retryBtn.visible = false;
            }

            msg.readStatus = 1;
            _msgIdsToSetReaded.Add(msg.msgId);
        }
        
        protected void RenderAINewRoundMsg(GObject obj, IMMessage msg)
        {
            obj.data = msg;
            msg.rendererObj = obj;
        }        

        /// <summary>
        /// Records which view shows the message. The remind controller is optional, so layouts
        /// without it are left alone.
        /// </summary>
        protected void RenderMsgCommon(GObject obj, IMMessage msg)
        {
            msg.rendererObj = obj;
            obj.asCom.GetController("isRemind")?.SetSelectedPage(msg.remindType == 1 ? "true" : "false");
        }

        /// <summary>
        /// Renders a text bubble with emoji images and escaped content, then sets the send-state
        /// icon. Received AI messages also get the evaluate, speech, leave-message and retry
        /// controls. Qualifying received messages are queued as read.
        /// </summary>
        protected void RenderTextMsg(GObject obj, IMMessage msg)
        {
            RenderMsgCommon(obj, msg);
            GButton chat = (GButton)(obj);
            obj.data = msg;
            GRichTextField Label = chat.GetChild("msg").asRichTextField;
            // With the shared dictionary set, any code point in emojiDic is drawn as its emoji
            // image inside the text.
            Label.emojies = emojiDic;
            Label.text = (msg.msgBody as TextMsgBody).content.Replace("<", "&lt;").Replace(">", "&gt;");

            //显示错误码
            GObject normalMsgStateView = obj.asCom.GetChild("normalMsgState");
            int normalMsgState = (int)msg.loadingStatus;

            if (normalMsgStateView != null)
            {
                normalMsgStateView.asCom.GetController("msgState").selectedIndex = normalMsgState;
            }

            var showExtraBtnCtl = obj.asCom.GetController("showExtraBtn");

            // Extra controls apply only to received messages that IsAiMessage reports as AI
            // messages; every other text item gets the "none" page below.
            if (showExtraBtnCtl != null && !msg.fromMe && msg.IsAiMessage())
            {
                // Page choice for the last received message: with flowStatus 0 or 3, the eval
                // group enabled and an AI teacher, it shows the leave-message page or eval. With
                // flowStatus 2 and retry allowed, it shows retry. Anything else shows eval only
                // when speech audio exists, and "none" otherwise.
                if (IMHelper.Instance.IsLastReceiveMsg(msg.msgId) && (msg.flowStatus == 0 || msg.flowStatus == 3) &&
                    msg.showEvalGroup && IMHelper.Instance.GetTeacherType() == IMTeacherType.AITeacher)
                {
                    if (msg.showLeaveMsg)
                    {
                        showExtraBtnCtl.SetSelectedPage("levalMsg");
                    }
                    else
                    {
                        showExtraBtnCtl.SetSelectedPage("eval");
                    }
                }
                else if (IMHelper.Instance.IsLastReceiveMsg(msg.msgId) && msg.flowStatus == 2 && msg.showRetryBtn)
                {
                    showExtraBtnCtl.SetSelectedPage("retryBtn");
                }
                else
                {
                    if (msg.audioRes != null)
                    {
                        showExtraBtnCtl.SetSelectedPage("eval");
                    }
                    else
                    {
                        showExtraBtnCtl.SetSelectedPage("none");
                    }
                }

                var evalGroup = obj.asCom.GetChild("eval").asCom;
                var likeBtn = evalGroup.GetChild("like").asButton;
                var dontLikeBtn = evalGroup.GetChild("dontLike").asButton;
                var audioBtn = evalGroup.GetChild("audio").asButton;
                var leaveMsgBtn = obj.asCom.GetChild("levalMsgBtn").asButton;
                var retryBtn = obj.asCom.GetChild("retryBtn").asButton;
                var showEvalCtl = evalGroup.GetController("showEval");
                // The like and dislike choice is offered only while the message is unevaluated and
                // is the last received one. The selected states still reflect any earlier
                // evaluation.
                showEvalCtl.SetSelectedPage(msg.evalStatus == IMMessage.EvalStatus.None && 
                                            IMHelper.Instance.IsLastReceiveMsg(msg.msgId) ? "true" : "false");
                likeBtn.selected = msg.evalStatus == IMMessage.EvalStatus.Like;
                dontLikeBtn.selected = msg.evalStatus == IMMessage.EvalStatus.Dislike;

                // The button is selected before the request and cleared again if the server
                // rejects it. StopPropagation keeps the click from also reaching the list item.
                likeBtn.onClick.Set(async context =>
                {
                    context.StopPropagation();
                    likeBtn.selected = true;
                    var succ = await _appProxy.SendIMMessageEval(msg, true);
                    VeryFacade.Instance.ShowHint(succ ? "提交成功" : "提交失败", false);

                    if (!succ)
                    {
                        likeBtn.selected = false;
                    }
                    
                    IMEventTrack.TrackLearningAssistIMAnswerClickEvent(1);
                });

                dontLikeBtn.onClick.Set(async context =>
                {
                    context.StopPropagation();
                    dontLikeBtn.selected = true;
                    var succ = await _appProxy.SendIMMessageEval(msg, false);
                    VeryFacade.Instance.ShowHint(succ ? "提交成功" : "提交失败", false);

                    if (!succ)
                    {
                        dontLikeBtn.selected = false;
                    }
                    
                    IMEventTrack.TrackLearningAssistIMAnswerClickEvent(0);
                });

                audioBtn.data = msg;
                var audioStateCtl = audioBtn.asCom.GetController("state");

                // The speech button shows "playing" only when this message is the last one
                // requested. A recycled button therefore does not show playback that belongs to
                // another message.
                if (msg.audioRes != null && msg.audioRes.IsLoading)
                {
                    audioStateCtl.SetSelectedPage("loading");
                }
                else if (msg.audioRes != null && msg.audioRes.IsPrepared && msg.audioRes.IsPlaying && 
                         _lastAudioMsgId == msg.msgId)
                {
                    audioStateCtl.SetSelectedPage("playing");
                }
                else
                {
                    audioStateCtl.SetSelectedPage("normal");
                }

                audioBtn.onClick.Set(context =>
                {
                    context.StopPropagation();
                    OnVoiceClick(audioBtn, msg);
                }); 
                
                // Leaving a message hides the extra controls, waits for the request, scrolls to
                // the bottom and closes quick replies.
                leaveMsgBtn.onClick.Set(async context =>
                {
                    context.StopPropagation();
                    showExtraBtnCtl.SetSelectedPage("none");
                    await _appProxy.SendIMLeaveMessageToTeacher();
                    UpdateMsgListView(true);
                    OnSendMsgFinish();
                });

                retryBtn.onClick.Set(async context =>
                {
                    context.StopPropagation();
                    showExtraBtnCtl.SetSelectedPage("none");
                    await _appProxy.RetrySendIMMessage(msg);
                    UpdateMsgListView(true);
                });
            }
            else if (showExtraBtnCtl != null)
            {
                showExtraBtnCtl.SetSelectedPage("none");
            }

            // Only received text messages with flowStatus other than 1 or 2 are queued as read
            // here. Messages in those two states stay unread.
            if (!msg.fromMe && msg.readStatus == 0 && msg.messageType == IMMessage.MessageType.Text &&
                msg.flowStatus != 2 && msg.flowStatus != 1)
            {
                msg.readStatus = 1;
                _msgIdsToSetReaded.Add(msg.msgId);
            }

            // On a failed send, tapping the state icon shows the sensitive-content toast if the
            // message was flagged; for other failures the tap does nothing.
            if (msg.loadingStatus == IMMessage.MessageLoadingStatus.Fail)
            {
                var stateView = chat.GetChild("normalMsgState").asCom;

                stateView.onClick.Set(() =>
                {
                    if (msg.sensitive)
                    {
                        ShowIMToast(SenstiveToast);
                    }
                });

            }
        }

        /// <summary>
        /// The isRendering flag stops a second concurrent load for the same message. A missing
        /// thumbnail is downloaded first. After the await, the code checks that the item still
        /// holds this message and the window is open, and only then applies the texture and the
        /// click handler.
        /// </summary>
        protected async void RenderImageMsg(GObject obj, IMMessage msg)
        {
            RenderMsgCommon(obj, msg);

			ImageMsgBody msgBody = msg.msgBody as ImageMsgBody;
            GLoader icon = obj.asCom.GetChild("img").asLoader;
            obj.data = msg;
            // A repeated render that comes in during a load only updates obj.data and the common
            // state; the running load does the rest.
            if (msg.isRendering)
                return;
            msg.isRendering = true;

            GObject normalMsgStateView = obj.asCom.GetChild("normalMsgState");

            if (normalMsgStateView != null)
            {
                Controller msgStateCtl = normalMsgStateView.asCom.GetController("msgState");

                // Sent messages show their loading status. Received ones are fixed at index 1.
                if (msg.msgDir == IMMessage.MessageDir.Send)
                {
                    int normalMsgState = (int)msg.loadingStatus;
                    msgStateCtl.selectedIndex = normalMsgState;

                    if (msg.loadingStatus == IMMessage.MessageLoadingStatus.Fail)
                    {
                        // Setting an empty handler removes any handler a recycled item carried
                        // over from another message.
                        normalMsgStateView.onClick.Set(() =>
                        {
                        });
                    }
                }
                else
                {
                    msgStateCtl.selectedIndex = 1;
                }
            }

            Controller isNewCtl = obj.asCom.GetController("isNew");
			string unreadFlag = msg.readStatus == 0 ? "true" : "false";
            isNewCtl.SetSelectedPage(unreadFlag);
            var downloadState = obj.asCom.GetController("downloadState");

            try
            {
                if (msgBody.thumbTexture == null)
                {
                    downloadState.selectedIndex = 0;
                    await PrepareImgMessage(msgBody);
                }

                // During the await the virtual list may have reused this object for another
                // message, which the obj.data check detects. A closed window also stops the
                // render, and the flag is reset so a later render can load again.
                if (msg.msgId != (obj.data as IMMessage).msgId || !_popupWindow.visible)
                {
                    msg.isRendering = false;
                    return;
                }

                if (msgBody.thumbTexture != null)
                {
                    icon.texture = new NTexture(msgBody.thumbTexture);
                    icon.data = msgBody;
                    await FSTask.Delay(100);
                    // downloadState 1 shows the loaded image; index 2 below is used when loading
                    // produced no texture.
                    downloadState.selectedIndex = 1;

                    if (msg.readStatus == 0 && !msg.fromMe)
                    {
                        _msgIdsToSetReaded.Add(msg.msgId);
                        isNewCtl.SetSelectedPage("false");
                    }
                }
                else
                {
                    downloadState.selectedIndex = 2;
                }

                GLoader chatBG = obj.asCom.GetChild("chatBg").asLoader;
                // The handler is cleared before being added, because onClick.Add on a recycled
                // item would otherwise stack handlers from earlier messages.
                chatBG.onClick.Clear();
                chatBG.onClick.Add(async () =>
                {
                    await VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", msgBody, msg.msgId);

                    if (!string.IsNullOrEmpty(msgBody.ossUrl))
                    {
                        tempDic.Clear();
                        tempDic.Add("context_url", msgBody.ossUrl.ToString());
                        SensorsDataAPI.Track("app_learning_assist_IM_pictureOpen_click", tempDic);
                    }
                });
            }
            catch (Exception e)
            {
                Debug.LogError("RenderImageMsg exception " + e.ToString());
            }

            msg.isRendering = false;
        }

        /// <summary>
        /// Video bubbles load a resized cover image and play the video in a popup. Playback is
        /// refused while walkie-talkie audio plays or while the course page is itself a video.
        /// Starting playback marks the message read with an immediate request.
        /// </summary>
        private void RenderVideoMsg(GObject obj, IMMessage msg)
        {
            RenderMsgCommon(obj, msg);

            GButton chat = (GButton)(obj);
            obj.data = msg;
            obj.name = msg.msgId;
            obj.asCom.GetController("isNew").SetSelectedPage("false");
            VideoMsgBody msgBody = msg.msgBody as VideoMsgBody;

            Controller isNewCtl = obj.asCom.GetController("isNew");
            string unreadFlag = msg.readStatus == 0 ? "true" : "false";
            isNewCtl.SetSelectedPage(unreadFlag);
            chat.GetController("downloadState").SetSelectedPage("downloading");
            CustomGLoader icon = chat.GetChild("img").asLoader as CustomGLoader;
            // The cover URL appends a resize query built from the loader size. For example, a 200
            // by 120 loader gives "...?x-oss-process=image/resize,w_200,h_120".
            string urlLoad = string.Format("{0}?x-oss-process=image/resize,w_{1},h_{2}", msgBody.backgroundImage, icon.width, icon.height);
            icon.DownloadCallback = (bool isOk,Texture2D texture) =>
            {
                chat.GetController("downloadState").SetSelectedPage("downloadSuccess");
            };
            // The icon is cleared first because a FairyGUI loader ignores an assignment of the
            // same URL. A recycled item that shows the same cover would otherwise never reload it
            // or fire the download callback.
            icon.icon = "";
            icon.icon = urlLoad;
            chat.GetChild("btnPlay").asButton.onClick.Set(() =>
            {
                if (WalkieTalkieManager.IsPlaying)
                {
                    ShowIMToast("当前播放对讲机中");
                    return;
                }
                
                CourseProxy courseProxy = (CourseProxy)VeryFacade.Instance.RetrieveProxy("CourseProxy");
                
                if (courseProxy.ScenePageType == PageType.Video)
                {
                    VeryFacade.Instance.ShowHint("请先学习完当前视频，再看老师的视频消息吧~");
                    return;
                }
                
                    VeryFacade.Instance.ShowWindowAsync("PopupVideo.Morton", msgBody.videoUrl);
                    msg.readStatus = 1;
                    isNewCtl.SetSelectedPage("false");
                _appProxy.SetMsgReadStatus(new[] { msg.msgId }, null, null, MsgReadStatus.READED);
            });
        }

        /// <summary>
        /// Sets the duration label and the state icon. It downloads the audio when there is no
        /// local file or the length is unknown, then checks again that the item still belongs to
        /// this message. Finally it shows "playing" if the player is currently on this message's
        /// URL.
        /// </summary>
        protected virtual async void RenderVoiceMsg(GObject obj, IMMessage msg)
        {
            RenderMsgCommon(obj, msg);

            GButton chat = (GButton)(obj);
            obj.data = msg;
            obj.name = msg.msgId;
            obj.asCom.GetController("isNew").SetSelectedPage("false");
            AudioMsgBody msgBody = msg.msgBody as AudioMsgBody;

            if (msgBody.length > 0f)
            {
                // Rounded to one decimal and followed by a double quote; a length of 3.46 shows as
                // 3.5".
                chat.GetChild("text").text = Math.Round(msgBody.length, 1).ToString() + "\"";
            }

            GLoader chatBG = chat.GetChild("chatBG").asLoader;
            chatBG.onClick.Set(OnVoiceBtnClicked);

            GObject normalMsgStateView = obj.asCom.GetChild("normalMsgState");
            int normalMsgState = (int)msg.loadingStatus;

            if (normalMsgStateView != null)
            {
                normalMsgStateView.asCom.GetController("msgState").selectedIndex = normalMsgState;
            }

            // OnVoiceBtnClicked sets readStatus to 11 after the first play. So the unread dot
            // stays until the voice is actually played, not merely shown.
            string unreadFlag = msg.readStatus != 11 ? "true" : "false";
            obj.asCom.GetController("isNew").SetSelectedPage(unreadFlag);

            if (string.IsNullOrEmpty(msgBody.localUrl) || msgBody.length == 0f)
            {
                // On low-memory devices force_load is false, so only the local path is resolved
                // and nothing is downloaded. Passing destory true frees the clip right after its
                // length is read.
                await PrepareAudioMessage(msgBody, !DeviceInfo.LowMemoryDevice, true);
            }

            if (msg.msgId != (obj.data as IMMessage).msgId || !_popupWindow.visible)
            {
                Debug.Log("audio set delayed!!");
                return;
            }

            if (msg.msgDir == IMMessage.MessageDir.Receive)
            {
                if (string.IsNullOrEmpty(msgBody.localUrl))
                {
                    if (normalMsgStateView != null)
                    {
                        // For a received voice with no local file, the state index depends on the
                        // device class: 1 on low-memory devices, which fetch on tap, and 2
                        // otherwise.
                        if (DeviceInfo.LowMemoryDevice)
                        {
                            normalMsgStateView.asCom.GetController("msgState").selectedIndex = 1;
                        }
                        else
                        {
                            normalMsgStateView.asCom.GetController("msgState").selectedIndex = 2;
                        }
                    }

                    return;
                }
                else
                {
                    if (normalMsgStateView != null)
                    {
                        normalMsgStateView.asCom.GetController("msgState").selectedIndex = 1;
                    }
                }
            }

            if (_audioPlayer.IsPlaying && (msg.msgBody as AudioMsgBody).ossUrl == _audioPlayer.PlayingVoiceName)
            {
                obj.asCom.GetController("state").SetSelectedPage("playing");
            }
            else
            {
                obj.asCom.GetController("state").SetSelectedPage("ready");
            }
        }

        /// <summary>
        /// The sender is the chatBG loader, and its parent is the list item button that carries the
        /// message. This first handles the walkie-talkie, local-file and low-memory checks, then
        /// marks the voice played the first time. After that it toggles between playing and stopped
        /// based on the item's state page.
        /// </summary>
        protected async void OnVoiceBtnClicked(EventContext context)
        {
            if (WalkieTalkieManager.IsPlaying)
            {
                ShowIMToast("当前播放对讲机中");
                return;
            }
            
            var chat = ((GLoader)context.sender).parent.asButton;
            IMMessage message = (IMMessage)chat.data;
            AudioClip clip = null;

            // Without a local file, other devices return immediately. Low-memory devices instead
            // download on tap, one download at a time.
            if (!DeviceInfo.LowMemoryDevice)
            {
                if (!File.Exists((message.msgBody as AudioMsgBody).localUrl))
                    return;
            }
            else
            {
                if (!File.Exists((message.msgBody as AudioMsgBody).localUrl))
                {
                    // 只能播放时异步加载音频
                    if (m_clip_loading) return;
                    // ------ 释放UnityObject资源，类似Destroy ------
                    Resources.UnloadUnusedAssets();
                    // ------ 释放C#对象 ------
                    System.GC.Collect();
                    m_clip_loading = true;
                    clip = await PrepareAudioMessage((message.msgBody as AudioMsgBody), true, false);
                    m_clip_loading = false;
                    // 音频下载有时间，这时可能PopupIMMediator已经关闭了
                    if (!PopupIMMediator.IsVisible)
                    {
                        Debug.Log("PopupIMMediator已关闭");
                        return;
                    }
                    PushClipCache((message.msgBody as AudioMsgBody).ossUrl, clip);
                }
            }

            Controller isNew = chat.GetController("isNew");

            // The first play sends AUDIO_PLAYED and sets readStatus to 11, which is the value
            // RenderVoiceMsg checks to hide the unread dot.
            if (isNew.selectedPage == "true")
            {
                isNew.SetSelectedPage("false");
                _appProxy.SetMsgReadStatus(new[] { message.msgId }, null, null, MsgReadStatus.AUDIO_PLAYED);
                message.readStatus = 11;
            }

            Controller chatState = chat.GetController("state");
            AudioMsgBody msgBody = message.msgBody as AudioMsgBody;

            Debug.Log(chatState.selectedPage);

            switch (chatState.selectedPage)
            {
                case "ready":
                    // A clip downloaded on the low-memory path is reused; otherwise LoadClip reads
                    // it from the cache or from the local file.
                    if (clip == null) clip = await LoadClip(msgBody);
                    if (clip == null)
                    {
                        Debug.LogError("auclip is null");
                    }
                    _audioPlayer.Play(msgBody.ossUrl, clip);
                    _isAudioPlaying = true;
                    VeryFacade.Instance.SendNotification("EVT_ON_IM_AUDIO_PLAY", null);

                    if (!string.IsNullOrEmpty(msgBody.ossUrl))
                    {
                        tempDic.Clear();
                        tempDic.Add("context_url", msgBody.ossUrl);
                        SensorsDataAPI.Track("app_learning_assist_IM_voiceListen_click", tempDic);
                    }

                    chatState.SetSelectedPage("playing");
                    break;
                case "playing":
                    _audioPlayer.Stop();
                    _isAudioPlaying = false;
                    VeryFacade.Instance.SendNotification("EVT_ON_IM_AUDIO_PLAY_END", null);
                    chatState.SetSelectedPage("ready");
                    break;
            }
        }

        /// <summary>
        /// Given to AudioRes as its playing check. It is true only while the shared player is
        /// playing exactly this clip.
        /// </summary>
        private bool IsAudioPlaying(AudioClip clip)
        {
            return _audioPlayer != null && _audioPlayer.IsPlaying && _audioPlayer.Clip == clip;
        }

        /// <summary>
        /// Plays text-to-speech for a text message. A tap on the message that is playing stops it.
        /// A tap while another message is loading is refused, and a different message that is
        /// playing is stopped first. The speech is fetched once per message, decoded, and played
        /// only if this is still the latest request and the button still shows this message.
        /// </summary>
        protected async void OnVoiceClick(GObject btn,IMMessage message)
        {
            if (message.audioRes != null && message.audioRes.IsPlaying)
            {
                _audioPlayer.Stop();
                _isAudioPlaying = false;

                if (message.audioRes != null)
                {
                    message.audioRes.Stop();
                }

                _currentAudioRes = null;
                return;
            }

            if (_currentAudioRes != null && _currentAudioRes.IsLoading)
            {
                VeryFacade.Instance.ShowHint("有语音正在加载中，请稍后再试");
                return;
            }

            if (_currentAudioRes != null && _currentAudioRes.IsPlaying)
            {
                _audioPlayer.Stop();
                _currentAudioRes.Stop();
                _currentAudioRes = null;
            }

            // Recorded before any await, so a later tap on another message makes this request
            // stale in the checks below.
            _lastAudioMsgId = message.msgId;
            var stateCtl = btn.asCom.GetController("state");

            if (message.audioRes == null)
            {
                message.audioRes = new AudioRes();
                _currentAudioRes = message.audioRes;
                message.audioRes.isPlayingDelegate = IsAudioPlaying;
                message.audioRes.onStopCallBack = () =>
                {
                    // The callbacks compare the button's current message id, so a button recycled
                    // for another message is not switched to this message's state.
                    if ((btn.data as IMMessage).msgId == message.msgId)
                    {
                        _isAudioPlaying = false;
                        stateCtl.SetSelectedPage("normal");
                    }

                    _currentAudioRes = null;
                };
                message.audioRes.onStateChanged = () =>
                {
                    if ((btn.data as IMMessage).msgId != message.msgId)
                        return;

                    if (message.audioRes.IsLoading)
                    { 
                        stateCtl.SetSelectedPage("loading");
                    }  
                    else if (message.audioRes.IsPrepared && message.audioRes.IsPlaying)
                    {
                        stateCtl.SetSelectedPage("playing");
                    }
                    else
                    {
                        stateCtl.SetSelectedPage("normal");
                    }
                };
                // Setting IsLoading and invoking the callback right away shows the loading page
                // before the network request starts.
                message.audioRes.IsLoading = true;
                message.audioRes.onStateChanged?.Invoke();
                var audioResponse =await _appProxy.GetTextToAudioUrl(message.msgId, (message.msgBody as TextMsgBody).content);
                var isSucc = false;

                // A returned URL takes priority. Otherwise a non-empty buffer with a file name is
                // stored directly. If neither is present, the fetch has failed.
                if (!string.IsNullOrEmpty(audioResponse.ossUrl))
                {
                    message.audioRes.ossUrl = audioResponse.ossUrl;
                    isSucc = true;
                }
                else if (!string.IsNullOrEmpty(audioResponse.fileName) &&
                         audioResponse.buffer != null &&
                         audioResponse.buffer.Length > 0)
                {
                    message.audioRes.SetAudioData(audioResponse.buffer, audioResponse.fileName);
                    isSucc = true;
                }
                message.audioRes.IsLoading = false;
                message.audioRes.onStateChanged?.Invoke();

                if (!isSucc)
                {
                    // Dropping the resource on failure lets the next tap fetch again instead of
                    // reusing an empty result.
                    message.audioRes = null;
                    return;
                }
            } 
            else
            {
                // An existing resource is rebound to the current button and state controller,
                // because the button that created it may since have been recycled.
                _currentAudioRes = message.audioRes;
                message.audioRes.isPlayingDelegate = IsAudioPlaying;
                message.audioRes.onStopCallBack = () =>
                {
                    if ((btn.data as IMMessage).msgId == message.msgId)
                    {
                        _isAudioPlaying = false;
                        stateCtl.SetSelectedPage("normal");
                    }

                    _currentAudioRes = null;
                };
                message.audioRes.onStateChanged = () =>
                {
                    if ((btn.data as IMMessage).msgId != message.msgId)
                        return;

                    if (message.audioRes.IsLoading)
                    {
                        stateCtl.SetSelectedPage("loading");
                    }
                    else if (message.audioRes.IsPrepared && message.audioRes.IsPlaying)
                    {
                        stateCtl.SetSelectedPage("playing");
                    }
                    else
                    {
                        stateCtl.SetSelectedPage("normal");
                    }
                };
            }

            // ------ 释放UnityObject资源，类似Destroy ------
            Resources.UnloadUnusedAssets();
            // ------ 释放C#对象 ------
            System.GC.Collect();
            // m_clip_loading is raised during preparation, which makes OnVoiceBtnClicked's
            // low-memory download path return early.
            m_clip_loading = true;
            message.audioRes.PrepareAudio();
            await FSTask.When(() => message.audioRes.IsPrepared);
            var clip = message.audioRes.GetAudioClip();
            m_clip_loading = false;

            if (clip == null)
            {
                Debug.LogError("auclip is null");
                return;
            }

            // The popup may have closed, the button may now show another message, or a newer
            // message may have been tapped; in any of these cases the prepared speech is stopped
            // and dropped.
            if (!IMHelper.Instance.IMPopupIsOpen() || (btn.data as IMMessage).msgId != message.msgId || 
                message.msgId != _lastAudioMsgId)
            {
                _currentAudioRes.Stop();
                _currentAudioRes = null;
                return;
            }

            _audioPlayer.Play(message.audioRes.localUrl, clip);
            // The audio resource is told to play only after the player reports playback, and the
            // staleness checks run again because that wait can also outlast the popup or another
            // tap.
            await FSTask.When(() => _audioPlayer.IsPlaying);

            if (!IMHelper.Instance.IMPopupIsOpen() || (btn.data as IMMessage).msgId != message.msgId || 
                message.msgId != _lastAudioMsgId)
            {
                _audioPlayer.Stop();
                _currentAudioRes = null;
                return;
            }

            message.audioRes.Play();
            _isAudioPlaying = true;
        }

        /// <summary>
        /// Looks up the clip by the message's audio URL. On a cache miss it loads the clip from the
        /// local file. It evicts and destroys the oldest entry when more than four are cached (for
        /// example, five become four and then five again), and it does not cache a null result.
        /// </summary>
        async static public FSTask<AudioClip> LoadClip(AudioMsgBody msgBody)
        {
            AudioClip auclip = null;
            bool loaded = false;

            if (clipCache.Count > 0)
            {
                foreach (ClipData data in clipCache)
                    if (data.url == msgBody.ossUrl)
                    {
                        auclip = data.clip;
                        loaded = true;
                        Debug.Log("已缓存clip");
                        break;
                    }
            }

            if (!loaded)
            {
                auclip = await GetAudioClip(msgBody);
                if (clipCache.Count > 4)
                {
                    Object.Destroy(clipCache.Dequeue().clip);
                }
                if (auclip != null)
                    clipCache.Enqueue(new ClipData(msgBody.ossUrl, auclip));
            }
            return auclip;
        }

        /// <summary>
        /// Adds a clip unless its URL is already cached, and evicts the oldest entry under the same
        /// five-entry cap as LoadClip.
        /// </summary>
        public static void PushClipCache(string _url, AudioClip _clip)
        {
            if (clipCache.Count > 0)
            {
                foreach (ClipData clipdata in clipCache)
                    if (clipdata.url == _url) return;
            }
            if (clipCache.Count > 4) // 缓存条数余量
            {
                Object.Destroy(clipCache.Dequeue().clip);
            }
            clipCache.Enqueue(new ClipData(_url, _clip));
        }

        protected class ClipData
        {
            public string url;
            public AudioClip clip;
            public ClipData(string url, AudioClip clip)
            {
                this.url = url;
                this.clip = clip;
            }
        }

        /// <summary>
        /// Emoji item names are "index-hex". The hex part is parsed in base 16 and converted to its
        /// character, which is a surrogate pair above 0xFFFF; for example, "12-1f600" becomes code
        /// point 0x1F600.
        /// </summary>
        protected void RenderEmoji(int index, GObject obj)
        {
            GButton button = obj.asButton;
            var title = button.GetChild("title").asRichTextField;
            title.emojies = emojiDic;
            button.title = Char.ConvertFromUtf32(Convert.ToInt32(emojiNames[index].Split('-')[1], 16));
            button.onClick.Set((EventContext content) => { ClickEmoji(content); });
        }

        /// <summary>
        /// Re-sorts the shared list and re-renders the visible rows without changing the item
        /// count.
        /// </summary>
        private void RefreshMessageList()
        {
            IMHelper.Instance.SortMsgDataList();
            contentList?.RefreshVirtualList();
        }

        /// <summary>
        /// Empty text means the input field is used. One trailing newline, as left by the Return
        /// key, is removed. The message is built locally with a "send_" plus milliseconds id, added
        /// and scrolled into view before the server call, and the operation lock is released
        /// afterwards.
        /// </summary>
        protected async void SendText(string text = "")
        {
            string msg = text == "" ? input.text : text;

            if (msg.EndsWith("\n"))
                msg = msg.Substring(0, msg.Length - 1);

            // Input made only of newlines is dropped. For example, "\n\n" becomes "\n" after the
            // trim and then empty once newlines are removed.
            if (msg.Length == 0 || String.IsNullOrEmpty(msg.Replace("\n", "")))
                return;

            // A locked send returns before the input is cleared, so the typed text stays in the
            // field.
            if (IMHelper.Instance.isOperatorLocked)
                return;

            IMHelper.Instance.isOperatorLocked = true;
            var newMsg = new IMMessage();
            newMsg.messageType = IMMessage.MessageType.Text;
            newMsg.msgBody = new TextMsgBody(msg);
            newMsg.fromMe = true;
            newMsg.msgTime = TimeUtil.GetTimestampSecond();
            newMsg.msgTimeMs = TimeUtil.GetTimestampMillisecond();
            newMsg.msgId = $"send_{TimeSource.UnixTimeMilliseconds()}";
            newMsg.clientMsgId = newMsg.msgId;
            newMsg.msgDir = IMMessage.MessageDir.Send;
            // The input is cleared before the await so the user can type the next message while
            // this one is sending.
            input.text = "";
            IMHelper.Instance.AddMsg(newMsg);
            UpdateMsgListView(true);
            await _appProxy.SendTextMessage(newMsg);

            if (newMsg.sensitive)
            {
                ShowIMToast(SenstiveToast);
            }

            RefreshMessageList();
            OnSendMsgFinish();
            IMHelper.Instance.isOperatorLocked = false;
        }

        /// <summary>
        /// Writes the recorded clip as a GUID-named WAV under the audio dir, adds a local voice
        /// message, and destroys the clip once its bytes have been taken. After a successful send
        /// the file is renamed to the uploaded name so later loads find it by URL. Any exception is
        /// only logged.
        /// </summary>
        protected async void SendVoice(AudioClip clip)
        {
            try
            {
                Debug.Log("IMMainView SendVoice function begin");
                VeryFacade.Instance.SendNotification("EVT_IM_RECORD_END");
                byte[] bytes = AudioUtil.GetSoundData(clip);
                string fileName = Guid.NewGuid().ToString("N") + ".wav";
                string dir = UnityEngine.Application.persistentDataPath + AudioDir;

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                string path = dir + fileName;
                Debug.Log("IMMainView SendVoice write local file");
                File.WriteAllBytes(path, bytes);

                IMMessage msg = new IMMessage();
                msg.messageType = IMMessage.MessageType.Voice;
                AudioMsgBody audioBody = new AudioMsgBody();
                // The recorded length is capped at 60 seconds, so a 72.4-second clip is shown as
                // 60.
                audioBody.length = Mathf.Min(60, clip.length);
                msg.msgBody = audioBody;
                audioBody.localUrl = path;
                msg.fromMe = true;
                msg.msgId = $"send_{TimeSource.UnixTimeMilliseconds()}";
                msg.clientMsgId = msg.msgId;
                msg.msgTime = TimeUtil.GetTimestampSecond();
                msg.msgTimeMs = TimeUtil.GetTimestampMillisecond();
                msg.msgDir = IMMessage.MessageDir.Send;
                Object.Destroy(clip);
                IMHelper.Instance.AddMsg(msg);
                UpdateMsgListView(true);
                SwitchChatMask(false, "IsNew");
                Debug.Log("IMMainView SendVoice begin send");
                var result = await _appProxy.SendAudioMessage(msg);
                Debug.LogFormat("发送音频完毕 {0}", result);
                // The local file takes the name derived from ossUrl, which is the name that
                // PrepareAudioMessage and GetAudioClip compute when they look for a cached file.
                fileName = audioBody.ossUrl.GetOssUrlFileName();
                
                if (result && !string.IsNullOrEmpty(fileName))
                {
                    audioBody.localUrl = dir + fileName;
                    File.Move(path, audioBody.localUrl);    
                }
                
                RefreshMessageList();
                OnSendMsgFinish();
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("IMMainView SendVoice exception : {0}", e.ToString());
            }
        }

        /// <summary>
        /// Closes the emoji panel, switches to text mode, inserts the emoji at the selection and
        /// moves the caret to the end. It then tracks the button's gameObjectName and completes the
        /// IM guide step when that guide is active.
        /// </summary>
        private void ClickEmoji(EventContext context)
        {
            emojisPanelCtl.SetSelectedPage("false");
            GButton button = (GButton)(context.sender);
            chatMode.SetSelectedPage("Text");
            input.ReplaceSelection(button.title);
            input.keyboardInput = false;
            input.caretPosition = input.text.Length;
            string uuid = button.gameObjectName;
            tempDic.Clear();
            tempDic.Add("uuid", uuid);
            SensorsDataAPI.Track("app_learning_assist_IM_emojiChoice_click", tempDic);

            if (_appProxy.curGuideType == GeneGuideType.IM)
            {
                GeneGuideStep geneIMGuideClickEmoji = new GeneGuideStep();
                geneIMGuideClickEmoji.stepType = GeneGuideStep.GeneGuideStepType.ClickFace;
                VeryFacade.Instance.SendNoLogNotification("EVT_GENE_GUIDE_COMPLETE_STEP", geneIMGuideClickEmoji);
            }
        }

        /// <summary>
        /// Every key press is tracked, and only Return sends.
        /// </summary>
        protected void OnInputKeyDown(EventContext context)
        {
            SensorsDataAPI.Track("app_learning_assist_IM_words_click");

            if (context.inputEvent.keyCode == KeyCode.Return) SendText();
        }

        /// <summary>
        /// Stage 0 scrolls to the newly added screenshot message, and stage 1 re-sorts the list
        /// once sending is done. Both stages close quick replies.
        /// </summary>
        public void HandleSendScreenCapture(int stage)
        {
            if (stage == 0)
            {
                UpdateMsgListView(true);
            }
            else if (stage == 1)
            {
                RefreshMessageList();
            }

            OnSendMsgFinish();
        }

        /// <summary>
        /// Plays the shutter sound and waits 300 ms. It then hides the panel and waits for the end
        /// of the frame so the capture does not include it. After capturing, it restores the panel
        /// and opens the send-image popup with the texture. On an exception the texture is
        /// destroyed.
        /// </summary>
        protected async void OnClickCaptureScreen()
        {
            Texture2D fullTexture = null;

            try
            {
                if (_captureScreening)
                    return;
                _captureScreening = true;
                emojisPanelCtl.SetSelectedPage("false");
                AudioModule.PlaySound(PaiZhaoSound);
                await FSTask.Delay(300);
                _mainView.visible = false;
                await new WaitForEndOfFrame().AsTask();
                var courseProxy = (CourseProxy)VeryFacade.Instance.RetrieveProxy("CourseProxy");

                // iOS with a web view, and the mixed-tip layout, use
                // ScreenCapture.CaptureScreenshotAsTexture. Low-memory devices use TextureUtil.
                // All others read the whole screen into an RGB24 texture, which works only after
                // WaitForEndOfFrame.
                if ((UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer && courseProxy.UseWebView) || _mixTip)
                {
                    fullTexture = ScreenCapture.CaptureScreenshotAsTexture();
                }
                else
                {
                    if (DeviceInfo.LowMemoryDevice)
                    {
                        fullTexture = TextureUtil.ScreenCapture(true);
                    }
                    else
                    {
                        fullTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
                        fullTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
                        fullTexture.Apply();
                    }
                }

                _mainView.visible = true;
                await VeryFacade.Instance.ShowWindowAsync("PopupSendImageView.PCIM", fullTexture);
                _captureScreening = false;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("OnClickCaptureScreen exception : {0}", e.ToString());

                if (fullTexture != null)
                {
                    Object.Destroy(fullTexture);
                }
            }
        }

        /// <summary>
        /// Builds the emoji dictionary and the ordered name list from the "Emoji" package. The loop
        /// covers the first Count - 1 items. Each name "index-hex" stores the name at names[index]
        /// and keys the 34 by 34 emoji by its parsed code point, so an index must be below Count -
        /// 1. For example, "7-1f60a" fills names[7] and key 0x1F60A.
        /// </summary>
        public static void InitEmojiDic()
        {
            emojiDic = new Dictionary<uint, Emoji>();
            var emojyPkg = UIModule.FindPackage("Emoji").package;
            var i = 0;
            var arr = emojyPkg.GetItems();
            var names = new string[arr.Count - 1];

            for (int j = 0; j < names.Length; j++)
            {
                if (String.IsNullOrEmpty(arr[j].name)) continue;
                var itemName = arr[j].name;
                string uuidx = "";

                if (itemName.Contains("-"))
                {
                    string[] logName = itemName.Split('-');
                    uuidx = logName[1];
                    var index = int.Parse(logName[0]);

                    if (!String.IsNullOrEmpty(uuidx))
                    {
                        var uuid = "U+" + uuidx.ToUpper();

                        // Blacklisted code points are skipped before being placed in either
                        // collection.
                        if (EmojiBlacklist.ContainsUnicode(uuid))
                        {
                            continue;
                        }
                    }

                    if (!String.IsNullOrEmpty(itemName))
                        names[index] = itemName;
                }

                // Names without a "-" never get a hex part, so they are skipped for the dictionary
                // too.
                if (string.IsNullOrEmpty(uuidx)) continue;
                var url = UIPackage.GetItemURL(emojyPkg.name, arr[j].name);

                // Only items that resolve through a registered package URL are added; Add throws
                // on a repeated code point.
                if (UIPackage.GetItemByURL(url) != null)
                {
                    emojiDic.Add(Convert.ToUInt32(uuidx, 16), new Emoji(url, 34, 34));
                    i++;
                }
            }

            // Empty slots, left by skipped or blacklisted items, are dropped. One fixed name is
            // removed from the list, and one fixed key from the dictionary.
            emojiNames = names.Where(n => n != "1375-2a" && !String.IsNullOrEmpty(n)).ToArray();
            emojiDic.Remove(42);
        }

        /// <summary>
        /// Tracks the incoming message type, hides quick replies and refreshes the list without
        /// forcing a scroll. A reader who has scrolled up stays in place and sees the new-message
        /// bar instead.
        /// </summary>
        public void HandleIMMsgArrived(IMMessage message)
        {
            try
            {
                tempDic.Clear();
                tempDic.Add("context_msgType", message.messageType.ToString());
                SensorsDataAPI.Track("app_learning_assist_IM_msgReceive", tempDic);
                SetQuickReplyVisible(false);
                UpdateMsgListView();
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("HandleIMMsgArrived  exception {0}", e.ToString());
            }
        }
        public void UpdateIMMsgList(bool bottom = false)
        {
            UpdateMsgListView(bottom);
        }
        /// <summary>
        /// With no messages only the empty page is shown; otherwise the list is rebuilt in place.
        /// </summary>
        public void HandleHistoryMsg()
        {
            try
            {
                if (IMHelper.Instance.MessagesData.Count == 0)
                    _emptyMsgCtl.SetSelectedPage("true");
                else
                {
                    UpdateMsgListView();
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("IMMainView HandleHistoryMsg exception : {0}", e.ToString());
            }
        }

        /// <summary>
        /// Reads tokens until the first image and returns it as an ARGB32 texture sized from the
        /// GIF header, or null if there is no image. The stream is left after that frame, so later
        /// GetNextFrame calls continue from the second frame.
        /// </summary>
        public static Texture2D GetGifFirstFrame(GifStream gifStream)
        {
            Texture2D gifFrame = null;
            
            while (gifStream.HasMoreData)
            {
                switch (gifStream.CurrentToken)
                {
                    case GifStream.Token.Image:
                        GifImage image = gifStream.ReadImage();
                        if (gifFrame == null)
                        {
                            gifFrame = new Texture2D(gifStream.Header.width, gifStream.Header.height, TextureFormat.ARGB32, false);
                        }

                        gifFrame.SetPixels32(image.colors);
                        gifFrame.Apply();
                        return gifFrame;
                    case GifStream.Token.Comment:
                        string comment = gifStream.ReadComment();
                        Debug.Log(comment);
                        break;
                    default:
                        gifStream.SkipToken();
                        break;
                }
            }

            return gifFrame;
        }

        /// <summary>
        /// URLs ending in ".gif" download raw bytes and return the first frame together with the
        /// stream and bytes. Other URLs request a texture, except that a LocalInResource result is
        /// checked for a GIF signature. Requests are polled every 20 ms. Failures and exceptions
        /// call the callback with nulls.
        /// </summary>
        async static private FSTask LoadTexture2DEx(string imgUrl, Action<Texture2D,GifStream,byte[]> callback)
        {
            Debug.LogFormat("LoadTexture2D imgUrl {0}", imgUrl);
            WebRequestBase uwr = null;

            try
            {
                if (imgUrl.EndsWith(".gif"))
                {
                    uwr = WebRequestBase.Get(imgUrl);
                    uwr.certificateHandler = new AppWebRequestCert();
                    uwr.SendWebRequest();
                    while (!uwr.isDone)
                    {
                        await FSTask.Delay(20);
                    }

                    if (uwr.result == WebRequestBase.Result.Success)
                    {
                        var www = uwr;
                        var bytes = www.downloadHandler.data;
                        GifStream gifStream = new GifStream(bytes);
                        var texture = GetGifFirstFrame(gifStream);
                        callback(texture, gifStream, bytes);
                        www.Dispose();
                    }
                    else
                    {
                        Debug.LogErrorFormat("LoadTexture2D uwr.result {0}", uwr.result);
                        callback(null, null, null);
                    }
                }
                else
                {
                    uwr = WebRequestBase.Get(imgUrl);
                    uwr.isTexture = true;
                    uwr.certificateHandler = new AppWebRequestCert();
                    uwr.SendWebRequest();
                    while (!uwr.isDone)
                    {
                        await FSTask.Delay(20);
                    }

                    if (uwr.result == WebRequestBase.Result.Success)
                    {
                        var texture = DownloadHandlerTexture.GetContent(uwr.request);
                        callback(texture, null, null);
                        uwr.Dispose();
                    }
                    else if(uwr.result == WebRequestBase.Result.LocalInResource)
                    {
                        var bytes = uwr.downloadHandler?.data;
                        if (bytes != null && bytes.Length >= 6)
                        {
                            var header = Encoding.ASCII.GetString(bytes, 0, 6);
                            // GIF data begins with the ASCII signature "GIF87a" or "GIF89a", so
                            // the first six bytes are enough to tell a GIF from other formats.
                            if (header.StartsWith("GIF87a") || header.StartsWith("GIF89a"))
                            {
                                Debug.Log("IMMainViewThe file is a GIF.");
                                GifStream gifStream = new GifStream(bytes);
                                var texture = GetGifFirstFrame(gifStream);
                                callback(texture, gifStream, bytes);
                                uwr.Dispose();
                            }
                            else
                            {
                                Debug.Log("IMMainViewThe file is a unspported file format");
                            }
                        }
                        else
                        {
                            Debug.LogErrorFormat("IMMainViewLoadTexture2D uwr.result {0}", uwr.result);
                            callback(null, null, null);
                        }
                    }
                    else
                    {
                        Debug.LogErrorFormat("IMMainViewLoadTexture2D uwr.result {0}", uwr.result);
                        callback(null, null, null);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("LoadTexture2D exception : {0}", e.ToString());
                callback(null, null, null);
            }
        }

        /// <summary>
        /// A plain Unity texture request with the app certificate handler. It passes the texture on
        /// success, and null on failure or exception.
        /// </summary>
        async static private FSTask LoadTexture2D(string imgUrl, Action<Texture2D> callback)
        {
            Debug.LogFormat("LoadTexture2D imgUrl {0}", imgUrl);

            try
            {
                var uwr = UnityWebRequestTexture.GetTexture(imgUrl);
                uwr.certificateHandler = new AppWebRequestCert();
                await uwr.SendWebRequest().AsTask();

                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    var texture = DownloadHandlerTexture.GetContent(uwr);
                    callback(texture);
                    uwr.Dispose();
                }
                else
                {
                    Debug.LogFormat("LoadTexture2D-Error uwr.result {0}", uwr.result);
                    callback(null);
                }
            }
            catch (Exception e)
            {
                Debug.LogFormat("LoadTexture2D-Exception : {0}", e.ToString());
                callback(null);
            }
        }

        /// <summary>
        /// The source is ossUrl, or localUrl when that is empty, and its last path segment names
        /// the cached files. A cached thumbnail is loaded directly. Otherwise the full image is
        /// loaded from disk or network, saved, and scaled into a thumbnail, which is saved too.
        /// With force_load false only paths are resolved.
        /// </summary>
        async static public FSTask PrepareImgMessage(ImageMsgBody imgMsgBody, bool force_load = true)
        {
            try
            {
                #region init texture from imgMessage

                string ossUrl;
                string fileName;
                string savedImagePath;
                string savedImageThumbPath;
                string thumbPath;

                if (string.IsNullOrEmpty(imgMsgBody.ossUrl) && string.IsNullOrEmpty(imgMsgBody.localUrl))
                {
                    return;
                }

                ossUrl = imgMsgBody.ossUrl;
                if (string.IsNullOrEmpty(ossUrl)) ossUrl = imgMsgBody.localUrl;
                thumbPath = ossUrl;
                int index = ossUrl.LastIndexOf("/");
                if (index < 0)
                {
                    return;
                }

                fileName = ossUrl.Substring(index + 1);
                savedImagePath = UnityEngine.Application.persistentDataPath + ScreenshotDir;
                savedImageThumbPath = savedImagePath + "thumb/";

                if (!Directory.Exists(savedImagePath))
                {
                    Directory.CreateDirectory(savedImagePath);
                }
                if (!Directory.Exists(savedImageThumbPath))
                {
                    Directory.CreateDirectory(savedImageThumbPath);
                }

                bool isExist = false;
                string filePath = savedImagePath + fileName;
                isExist = File.Exists(filePath);
                bool thumbExist = false;
                string thumbFilePath = savedImageThumbPath + fileName;
                thumbExist = File.Exists(thumbFilePath);

                if (thumbExist)
                {
                    thumbPath = "file://" + thumbFilePath;

                    if (force_load)
                    {
                        //读取
                        await LoadTexture2DEx(thumbPath, (tex, gifStream, gifDatas) =>
                        {
                            imgMsgBody.thumbTexture = tex;
                            if (gifStream != null)
                            {
                                imgMsgBody.gifInfo = new GifImageInfo(gifStream);
                            }
                        });
                    }
                    if (isExist)
                    {
                        imgMsgBody.localUrl = filePath;
                    }
                }
                else
                {
                    if (isExist)
                    {
                        // With neither file cached, thumbPath is still the remote URL, so the
                        // image is downloaded.
                        thumbPath = "file://" + filePath;
                    }
                    if (force_load)
                    {
                        await LoadTexture2DEx(thumbPath, (tex, gifStream, gifDatas) =>
                        {
                            if (tex == null)
                            {
                                imgMsgBody.thumbTexture = null;
                                return;
                            }

                            if (gifStream != null)
                            {
                                imgMsgBody.gifInfo = new GifImageInfo(gifStream);
                            }

                            //写入文件
                            if (!isExist)
                            {
                                // GIFs are saved as their original bytes so they stay animated;
                                // other images are re-encoded as PNG from the texture.
                                if (gifDatas != null)
                                {
                                    //保存GIF原图
                                    File.WriteAllBytes(filePath, gifDatas);
                                }
                                else
                                {
                                    File.WriteAllBytes(filePath, tex.EncodeToPNG());
                                }
                            }

                            imgMsgBody.localUrl = filePath;
                            //同时生成缩略图并保存到本地
                            var scale1 = tex.width / 128f;
                            var scale2 = tex.height / 72f;
                            var scale = Mathf.Max(scale1, scale2);
                            var frameTexture2D = TextureUtil.Resize(tex, (int)(tex.width / scale),
                                (int)(tex.height / scale));
                            imgMsgBody.thumbTexture = frameTexture2D;

                            if (!thumbExist)
                            {
                                if (gifDatas != null)
                                {
                                    TextureUtil.SetGifSizeAndSaveToDisk(gifDatas, thumbFilePath);
                                }
                                else
                                {
                                    File.WriteAllBytes(thumbFilePath, frameTexture2D.EncodeToPNG());
                                }
                            }
                        });
                    }
                }

                #endregion
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("AddImgMessage exception : {0}", e.ToString());
            }
        }

        /// <summary>
        /// Turns ossUrl into the local cache path when localUrl is empty, then decodes the WAV only
        /// if that file exists. It never downloads, so a missing file returns null.
        /// </summary>
        async static private FSTask<AudioClip> GetAudioClip(AudioMsgBody audioMsgBody)
        {
            try
            {
                if (string.IsNullOrEmpty(audioMsgBody.localUrl))
                {
                    if (string.IsNullOrEmpty(audioMsgBody.ossUrl))
                    {
                        return null;
                    }

                    var index = audioMsgBody.ossUrl.LastIndexOf("/");

                    if (index < 0)
                    {
                        return null;
                    }

                    string fileName = audioMsgBody.ossUrl.Substring(index + 1);
                    string savedAudioPath = UnityEngine.Application.persistentDataPath + AudioDir;
                    audioMsgBody.localUrl = savedAudioPath + fileName;
                }

                bool isExist = File.Exists(audioMsgBody.localUrl);

                if (isExist)
                {
                    var audioPath = "file://" + audioMsgBody.localUrl;
                    var auClip = await WebRequestUtil.GetAudioClip(audioPath, AudioType.WAV);
                    return auClip;
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("AddAudioMessage exception : {0}", e.ToString());
            }

            return null;
        }

        /// <summary>
        /// Returns null early when the file is already cached and the length is known. Otherwise it
        /// decodes from the cached file, or downloads and saves the raw bytes, and fills in length
        /// and localUrl. With destory true the clip is destroyed before it is returned, so callers
        /// that need it pass false, as OnVoiceBtnClicked does.
        /// </summary>
        async static public FSTask<AudioClip> PrepareAudioMessage(AudioMsgBody audioMsgBody, bool force_load = true, bool destory = true)
        {
            try
            {
                #region init audio from audioMessage

                if (string.IsNullOrEmpty(audioMsgBody.ossUrl))
                {
                    return null;
                }

                var path = audioMsgBody.ossUrl;
                var index = path.LastIndexOf("/");

                if (index < 0)
                {
                    return null;
                }

                string fileName = path.Substring(index + 1);
                string savedAudioPath = UnityEngine.Application.persistentDataPath + AudioDir;

                if (!Directory.Exists(savedAudioPath))
                {
                    Directory.CreateDirectory(savedAudioPath);
                }

                string filePath = savedAudioPath + fileName;
                bool isExist = File.Exists(filePath);

                if (isExist)
                {
                    path = "file://" + filePath;

                    audioMsgBody.localUrl = filePath;

                    if (audioMsgBody.length > 0f)
                    {
                        return null;
                    }
                }

                Debug.LogFormat("prepare audio {0}", path);

                if (force_load)
                {
                    var auClip = await WebRequestUtil.GetAudioClip(path, AudioType.WAV, true, dlHandler =>
                    {
                        if (!isExist)
                        {
                            File.WriteAllBytes(filePath, dlHandler.data);
                        }
                    });

                    if (auClip != null)
                    {
                        // The length is taken from the decoded clip only when it is still unknown,
                        // so a length set by the sender is kept.
                        if (audioMsgBody.length == 0f) audioMsgBody.length = auClip.length;

                        audioMsgBody.localUrl = filePath;

                        if (destory) Object.DestroyImmediate(auClip);
                    }

                    return auClip;
                }

                #endregion
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("AddAudioMessage exception : {0}", e.ToString());
            }

            return null;
        }

        /// <summary>
        /// Indexes 2 to 6 belong to a running refresh or its result banner and are left alone.
        /// Otherwise the header goes to 1 once it is pulled taller than its design height, and back
        /// to 0 when it is not.
        /// </summary>
        protected void OnSizeChanged()
        {
            switch (_headerController.selectedIndex)
            {
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                    break;
                default:
                    if (_header.height > _header.sourceHeight)
                        _headerController.selectedIndex = 1;
                    else
                        _headerController.selectedIndex = 0;
                    break;
            }
        }

        public bool ReadyToRefresh
        {
            get
            {
                return _headerController.selectedIndex == 1;
            }
        }

        bool ScrollUp2Fresh
        {
            get
            {
                // Any mouse wheel movement counts, in either direction, unless a refresh is
                // already running at index 2.
                return Input.mouseScrollDelta.sqrMagnitude > 0 && _headerController.selectedIndex != 2;
            }
        }

        public void SetRefreshStatus(int value)
        {
            _headerController.selectedIndex = value;
        }

        /// <summary>
        /// Sets loading state 2 and locks the header at its design height so the indicator stays
        /// visible. After one second it requests history. The guard drops once the request returns,
        /// and HandlePullMsgEnd restores the header.
        /// </summary>
        protected async void OnPullDownToRefresh()
        {
            if (_isPullingDown)
                return;

            if (ReadyToRefresh || ScrollUp2Fresh)
            {
                _isPullingDown = true;
                SetRefreshStatus(2);
                contentList.scrollPane.LockHeader(_header.sourceHeight);
                await FSTask.Delay(1000);
                await PullMsg();
                _isPullingDown = false;
            }
        }

        protected async FSTask PullMsg(bool toBottom = false)
        {
            var count = IMHelper.Instance.MessagesData.Count;
            var page = count / PageSize + 1;
            page = page > CurPage ? page : CurPage;
            Debug.LogFormat("OnPullDownToRefresh curCount {0}   page {1}", IMHelper.Instance.MessagesData.Count, page);
            var earliestMsg = IMHelper.Instance.GetEarliestMessageId();
            var earliestMsgId = "";
            int sessionFirstMsg = 0;

            if (earliestMsg != null)
            {
                earliestMsgId = earliestMsg.msgId;

                // sessionFirstMsg becomes 1 when the earliest message belongs to a real session
                // (non-empty and not "0") and is not a split bar.
                if (!String.IsNullOrEmpty(earliestMsg.sessionId) && earliestMsg.sessionId != "0" &&
                    earliestMsg.messageType != IMMessage.MessageType.SplitBar)
                {
                    sessionFirstMsg = 1;
                }
            }

            await _appProxy.GetHistoryIMMessage(CurPage, PageSize, earliestMsgId, IMHelper.Instance.lastMaxId,
                sessionFirstMsg);

            if (toBottom)
            {
                contentList.scrollPane.ScrollBottom();
            }
        }

        /// <summary>
        /// Resets the header and handles the pull result. The first NORMAL result, which raises
        /// CurPage to 2, ends there without a banner. Later results show state 3, 4, 5 or 6 for one
        /// second with the header locked at 35 px, then reset.
        /// </summary>
        public async void HandlePullMsgEnd(MsgPullEndType pullResult)
        {
            SetRefreshStatus(0);
            contentList.scrollPane.LockHeader(0);

            if (pullResult == MsgPullEndType.NORMAL)
            {
                CurPage++;

                if (CurPage == 2)
                    return;

                SetRefreshStatus(3);
            }
            else if (pullResult == MsgPullEndType.MOST_90_DAYS)
            {
                SetRefreshStatus(5);
            }
            else if (pullResult == MsgPullEndType.NO_EARLIER_MSG)
            {
                SetRefreshStatus(6);
            }
            else
            {
                SetRefreshStatus(4);
            }

            contentList.scrollPane.LockHeader(35);
            await FSTask.Delay(1000);
            SetRefreshStatus(0);
            contentList.scrollPane.LockHeader(0);
            Debug.LogFormat("pull end ms count {0}", IMHelper.Instance.MessagesData.Count);
        }

        public void OnApplicationPause()
        {
            Debug.LogFormat("IMMainView OnApplicationPause {0}", touchOnVoiceBtn);
            // A press held on the voice button when the app pauses ends the recording.
            if (touchOnVoiceBtn)
            {
                recorder.StopRecord();
            }
        }

        /// <summary>
        /// A recursive one-second countdown. For sec 3, the ticks report 2, 1 and 0 and then call
        /// onEnd, about three seconds in total. A tick whose flag r is true is ignored, and each
        /// call cancels the previous timer.
        /// </summary>
        protected void DoWaitForSeconds(int sec, Action onEnd, Action<int> onEverySec = null)
        {
            if (timer != null)
            {
                timer.Cancel();
                timer = null;
            }

            sec -= 1;
            timer = FSTimer.Create(1000, (r) =>
            {
                if (r)
                    return;

                if (onEverySec != null) onEverySec(sec);

                if (sec > 0)
                    DoWaitForSeconds(sec, onEnd, onEverySec);
                else
                    onEnd();
            });
        }

        /// <summary>
        /// Raised during clip preparation in OnVoiceClick and during low-memory downloads in
        /// OnVoiceBtnClicked. The download path returns early while it is set.
        /// </summary>
        bool m_clip_loading = false;

        /// <summary>
        /// Every two seconds it refreshes the teacher state and the connection page; with no
        /// internet it returns early and skips the rest of that frame. It then animates GIFs. Every
        /// tenth frame it sends all queued read ids in one call.
        /// </summary>
        public virtual void OnUpdate()
        {
            _twoSeconds += Time.deltaTime;

            if (_twoSeconds > 2f)
            {
                _twoSeconds = 0;
                Controller connectStateCtl = _msgViewCom.GetController("connectStatus");
                UpdateTeacherState();

                if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
                {
                    connectStateCtl.SetSelectedPage("unavailable");
                    return;
                }

                switch (IMHelper.Instance.ConnectStatus)
                {
                    case ConnectionStatus.Connecting:
                        connectStateCtl.SetSelectedPage("connecting");
                        break;
                    case ConnectionStatus.NetworkUnavailable:
                        connectStateCtl.SetSelectedPage("unavailable");
                        break;
                    case ConnectionStatus.KickedByOtherClient:
                        connectStateCtl.SetSelectedPage("kicked");
                        break;
                    case ConnectionStatus.Connected:
                        connectStateCtl.SetSelectedPage("connected");
                        break;
                    case ConnectionStatus.DisConnected:
                        connectStateCtl.SetSelectedPage("diconnect");
                        break;
                    case ConnectionStatus.RequetingToken:
                        connectStateCtl.SetSelectedPage("requestingtoken");
                        break;
                    case ConnectionStatus.TokenFailed:
                        connectStateCtl.SetSelectedPage("tokenfailed");
                        break;
                    case ConnectionStatus.CONNECT_FAILED:
                        connectStateCtl.SetSelectedPage("connectfailed");
                        break;
                    case ConnectionStatus.TokenIncorrect:
                    case ConnectionStatus.UserBlocked:
                    // Statuses without a page keep the connection controller on its current page.
                    default:
                        break;
                }
            }

            OnUpdateGif();

            if (Time.frameCount % 10 == 0 && _msgIdsToSetReaded.Count > 0)
            {
                _appProxy.SetMsgReadStatus(_msgIdsToSetReaded.ToArray(), null, null, MsgReadStatus.READED);
                _msgIdsToSetReaded.Clear();
            }
        }

        protected virtual void UpdateTeacherState()
        {
        }

        /// <summary>
        /// Converts the second-based timestamp to local time and formats it by the timeType that
        /// ProcessMsgTimeData assigned. A type of None hides the date.
        /// </summary>
        protected virtual void RenderMsgTime(int index, long timeStamp, GObject obj)
        {
            var data = IMHelper.Instance.MessagesData[index];
            var textView = obj.asCom.GetChild("time").asTextField;

            var date = _date197011.AddSeconds(timeStamp);
            date = date.GetLocalTime();

            obj.asCom.GetController("showDate").SetSelectedPage("true");

            if (data.timeType == IMMessage.MessageTimeType.Today)
            {
                var dateStr = date.ToString("HH:mm");
                textView.SetVar("date", dateStr).FlushVars();
            }
            else if (data.timeType == IMMessage.MessageTimeType.Yestarday)
            {
                var dateStr = "昨天 " + date.ToString("HH:mm");
                textView.SetVar("date", dateStr).FlushVars();
            }
            else if (data.timeType == IMMessage.MessageTimeType.BeforeYestarday)
            {
                var dateStr = date.ToString("MM-dd HH:mm");
                textView.SetVar("date", dateStr).FlushVars();
            }
            else if (data.timeType == IMMessage.MessageTimeType.FormerYears)
            {
                var dateStr = date.ToString("yyyy-MM-dd HH:mm");
                textView.SetVar("date", dateStr).FlushVars();
            }
            else
            {
                obj.asCom.GetController("showDate").SetSelectedPage("false");
            }
        }

        /// <summary>
        /// Walks messages in list order. A new time section starts when the calendar day changes or
        /// more than 180 s have passed since the section's first message, and only that first
        /// message gets a label. For example, 10:00:00, 10:02:00 and 10:03:30 label the first and
        /// the third (210 s after 10:00).
        /// </summary>
        private void ProcessMsgTimeData()
        {
            // Clearing cached culture data makes the local-time conversions below pick up a
            // time-zone change made while the app is running.
            CultureInfo.CurrentCulture.ClearCachedData();
            var localDateTimeNow = DateTime.UtcNow.GetLocalTime();
            var dateTimeFuture = _date197011;
            var dateTimePast = _date197011;
            dateTimeFuture = dateTimeFuture.GetLocalTime();
            long disTime = 0;
            IMMessage msgData;
            var isTimeSectionChange = false;

            for (int i = 0; i < IMHelper.Instance.MessagesData.Count; i++)
            {
                msgData = IMHelper.Instance.MessagesData[i];
                isTimeSectionChange = false;
                dateTimePast = _date197011.AddSeconds(msgData.msgTime);
                dateTimePast = dateTimePast.GetLocalTime();
                msgData.timeType = IMMessage.MessageTimeType.None;

                if (dateTimePast.Year != dateTimeFuture.Year || dateTimePast.DayOfYear != dateTimeFuture.DayOfYear ||
                    msgData.msgTime - disTime > 180)
                {
                    disTime = msgData.msgTime;
                    dateTimeFuture = dateTimePast;
                    isTimeSectionChange = true;
                }

                if (isTimeSectionChange)
                {
                    // The label is relative to now: a different year gives FormerYears, two or
                    // more days back in the year gives BeforeYestarday, one day back gives
                    // Yestarday, and anything else gives Today.
                    if (dateTimePast.Year != localDateTimeNow.Year)
                    {
                        msgData.timeType = IMMessage.MessageTimeType.FormerYears;
                    }
                    else if ((localDateTimeNow.DayOfYear - dateTimePast.DayOfYear) > 1)
                    {
                        msgData.timeType = IMMessage.MessageTimeType.BeforeYestarday;
                    }
                    else if ((localDateTimeNow.DayOfYear - dateTimePast.DayOfYear) == 1)
                    {
                        msgData.timeType = IMMessage.MessageTimeType.Yestarday;
                    }
                    else
                    {
                        msgData.timeType = IMMessage.MessageTimeType.Today;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the open flag. It then either slides the panel right by the screen width over
        /// 0.25 s and hides the popup when the tween completes, or hides the popup at once.
        /// </summary>
        public void CloseView(bool anim = true)
        {
            IMViewOpen = false;

            if (anim)
                _mainView.TweenMoveX(GRoot.inst.width, 0.25f).OnComplete(() => { (_popupWindow as PopupWindow).Hide(); });
            else
                (_popupWindow as PopupWindow).Hide();
        }

        /// <summary>
        /// An "EventAudio" start stops IM playback; any other name is ignored.
        /// </summary>
        public void HandleAudioPlay(string audioName)
        {
            if (audioName == "EventAudio")
            {
                _audioPlayer.Stop();
            }
        }

        /// <summary>
        /// Ignores "EventAudio". Any other stop resets every visible voice item still showing
        /// "playing" and sends the playback-end notification for it.
        /// </summary>
        public void HandleAudioStopped(string audioName)
        {
            if (audioName == "EventAudio")
            {
                return;
            }

            var children = contentList.GetChildren();
            IMMessage msgItem;

            foreach (var item in children)
            {
                msgItem = item.data as IMMessage;

                if (msgItem.messageType == IMMessage.MessageType.Voice)
                {
                    if (item.asCom.GetController("state") != null &&
                        item.asCom.GetController("state").selectedPage == "playing")
                    {
                        StopAudioPlay(item.asCom, msgItem);
                        _isAudioPlaying = false;
                        VeryFacade.Instance.SendNotification("EVT_ON_IM_AUDIO_PLAY_END", null);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the player only when the instantiated voice item for this message id is on its
        /// "playing" page.
        /// </summary>
        public void HandleAudioStopByMsgId(string msgId)
        {
            var children = contentList.GetChildren();
            IMMessage msgItem;

            foreach (var item in children)
            {
                msgItem = item.data as IMMessage;

                if (msgItem.messageType == IMMessage.MessageType.Voice)
                {
                    if (msgItem.msgId == msgId)
                    {
                        if (item.asCom.GetController("state").selectedPage == "playing")
                        {
                            _audioPlayer.Stop();
                        }
                    }
                }
            }
        }

        protected virtual void StopAudioPlay(GComponent item, IMMessage msg)
        {
            SetAudioPlayState(item, "ready");
        }

        protected void SetAudioPlayState(GComponent item, string state)
        {
            item.GetController("state").SetSelectedPage(state);
        }

        /// <summary>
        /// Fetches the toast child on first use, then shows the text and hides it after 2000 ms.
        /// Each call creates a new timer, and only the latest is kept for OnRemove.
        /// </summary>
        public void ShowIMToast(string toast)
        {
            if (_imToastCom == null)
            {
                _imToastCom = _msgViewCom.GetChild("IMToastItem").asCom;
            }

            _imToastCom.visible = true;
            _imToastCom.GetChild("title").asTextField.text = toast;
            _imToastTimer = FSTimer.Create(2000, (result) => { _imToastCom.visible = false; });
        }

        /// <summary>
        /// Null or empty input hides the panel. Otherwise up to three replies are shown and the
        /// controller page is their count. After 200 ms for layout, the list scrolls down by the
        /// panel height in scroll steps; a 120 px panel with a 40 px step scrolls 3 steps.
        /// </summary>
        public async void ShowQuickReplyTxt(string[] replies)
        {
            if (replies == null || replies.Length == 0)
            {
                SetQuickReplyVisible(false);
                return;
            }

            SetQuickReplyVisible(true);
            int length = replies.Length <= 3 ? replies.Length : 3;
            _quickReplyCom.GetController("cnt").SetSelectedPage($"{length}");

            for (var j = 0; j < length; j++)
            {
                _quickReplyCom.GetChild($"txt{j + 1}").asButton.title = replies[j];
            }

            await FSTask.Delay(200);

            var replyHeight = _quickReplyCom.height;
            var itemHeight = contentList.scrollPane.scrollStep;

            contentList.scrollPane.ScrollDown(replyHeight / itemHeight, true);
        }

        /// <summary>
        /// Wires the three quick-reply buttons and the new-message bar. A reply sends its button
        /// title, marks the source message so it is not offered again, and tracks the click. The
        /// bar scrolls to the bottom and marks every message rendered.
        /// </summary>
        protected void OnCreateCommon()
        {
            _quickReplyCom = _msgViewCom.GetChild("quickReply").asCom;
            _quickReplyController = _msgViewCom.GetController("quickReply");

            for (int i = 0; i < 3; i++)
            {
                _quickReplyCom.GetChild($"txt{i + 1}").asButton.onClick.Set((context) =>
                {
                    var txtBtn = (context.sender as GButton);
                    SendText(txtBtn.title);

                    if (_quickReplyMsg != null)
                    {
                        _quickReplyMsg.quickReplyShowed = true;
                        IMEventTrack.TrackAssistIMQuickReplyClickEvent(_quickReplyMsg.msgId,
                            _quickReplyMsg.remindType);
                    }

                    SetQuickReplyVisible(false);
                });
            }

            _newMsgBar = _msgViewCom.GetChild("newMsgBar").asButton;
            _newMsgBar.onClick.Set(() =>
            {
                contentList.scrollPane.ScrollBottom();

                foreach (var msg in IMHelper.Instance.MessagesData)
                {
                    msg.rendered = true;
                }

                IMEventTrack.TrackAssistIMNewMsgClickEvent();
            });
        }

        protected void OnRegisterCommon()
        {
            // Registers the 500 ms tick that OnRemove unregisters, and resets the pull guard so a
            // refresh left running when the panel closed does not block the next one.
            TimeUtil.AddUpdate(500, Update500Millisecond);
            _isPullingDown = false;
        }

        void Update500Millisecond()
        {
            UpdateNewMsgTip();
            UpdateMsgItemShowTime();

            if (_mixTip)
            {
                UpdateTabBtnMsgCnt();
            }
        }

        /// <summary>
        /// On content page 0 with triggered prompts, it selects the message tab button when there
        /// are no unread tips or any unread messages, and the tip button otherwise. On pages 1 and
        /// 2 it updates both badges only when the counts changed, and on page 2 it also updates the
        /// tip list.
        /// </summary>
        protected void UpdateTabBtnMsgCnt()
        {
            if (_appProxy.PromptDatas == null)
                return;

            if (_appProxy.PromptDatas.promptsTriggered.Count > 0 && _contentTypeCtl.selectedIndex == 0)
            {
                if (_appProxy.UnreadPrompTipCount == 0 || _appProxy.UnreadMessageCount > 0)
                    _tabBtnMsg.selected = true;
                else
                    _tabBtnTip.selected = true;
            }

            if (_contentTypeCtl.selectedIndex == 1 || _contentTypeCtl.selectedIndex == 2)
            {
                if (_appProxy.UnreadMessageCount != _tabMsgCnt.Count)
                {
                    _tabMsgCnt.Count = _appProxy.UnreadMessageCount;
                }

                if (_appProxy.UnreadPrompTipCount != _tabTipCnt.Count)
                {
                    _tabTipCnt.Count = _appProxy.UnreadPrompTipCount;
                }

                if (_contentTypeCtl.selectedIndex == 2)
                    _promptTipsView?.Update();
            }
        }

        /// <summary>
        /// Counts messages whose recallStatus is -1 and that are not yet rendered, and shows the
        /// bar with that count, displayed as "99+" above 99.
        /// </summary>
        protected void UpdateNewMsgTip()
        {
            int count = 0;

            foreach (IMMessage msg in IMHelper.Instance.MessagesData)
            {
                if (msg.recallStatus == -1 && !msg.rendered)
                {
                    count++;
                }
            }

            _newMsgBar.visible = count > 0;

            if (_newMsgBar.visible)
            {
                _newMsgBar.GetChild("title").asTextField.SetVar("count", count <= 99 ? count.ToString() : "99+")
                    .FlushVars();
            }
        }

        /// <summary>
        /// Each 500 ms tick adds 0.5 to showTime for visible items whose message has remindType 0
        /// or above and has not offered replies. After three ticks (1.5) the first message with
        /// replies becomes _quickReplyMsg, which blocks the rest of the pass.
        /// </summary>
        protected void UpdateMsgItemShowTime()
        {
            foreach (GObject item in _msgItemViews)
            {
                if (contentList.IsChildInView(item))
                {
                    IMMessage msg = item.data as IMMessage;

                    if (_quickReplyMsg == null && msg.remindType >= 0 && !msg.quickReplyShowed)
                    {
                        msg.showTime += 0.5f;
                    
                        if (msg.showTime >= 1.5f)
                        {
                            var quickReply = msg.GetQuickReply();
                    
                            if (quickReply != null)
                            {
                                _quickReplyMsg = msg;
                                ShowQuickReplyTxt(quickReply);
                                IMEventTrack.TrackAssistIMQuickReplyShowUpEvent(msg.msgId, msg.remindType);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sending anything marks the current quick-reply message as shown, so its replies are not
        /// offered again.
        /// </summary>
        protected void OnSendMsgFinish()
        {
            if (_quickReplyMsg != null)
            {
                _quickReplyMsg.quickReplyShowed = true;
            }

            SetQuickReplyVisible(false);
        }

        void SetQuickReplyVisible(bool visible)
        {
            _quickReplyController.SetSelectedPage(visible ? "true" : "false");

            // Hiding also forgets the source message, so UpdateMsgItemShowTime may pick another
            // one on a later tick.
            if (!visible && _quickReplyMsg != null)
            {
                _quickReplyMsg = null;
            }
        }

        /// <summary>
        /// The message tab rebuilds the list, because UpdateMsgListView does nothing while the tip
        /// tab is selected. The tip tab cancels voice input and reloads the prompt list.
        /// </summary>
        void OnContentTabChanged()
        {
            if (_contentTypeCtl.selectedPage == "onlyMsg")
            {
            }
            else if (_contentTypeCtl.selectedPage == "tabMsg")
            {
                UpdateMsgListView(false);
            }
            else if (_contentTypeCtl.selectedPage == "tabTip")
            {
                CancelVoice();
                _promptTipsView.UpdatePromptList();
            }
        }

        /// <summary>
        /// An empty hook for subclasses, called when the tip tab is selected.
        /// </summary>
        protected virtual void CancelVoice(bool toText = true)
        {
        }
    }
}

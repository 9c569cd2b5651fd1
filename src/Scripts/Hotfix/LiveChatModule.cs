/*
 * Runs a live-room chat panel that is built from one FairyGUI component. The constructor finds the
 * child objects and wires the text input, the emoji/GIF popup, the six quick-emoji buttons, the
 * user list and the virtual chat list. Each use of the panel is bracketed by Register and
 * UnRegister, which fetch the app proxy, create and shut down the image provider, and add and
 * remove the stage touch hook. Incoming history from LivePlayerManager's LiveDataChat is filtered
 * into _chatContents and drawn by the item provider and renderer. Outgoing text, quick emojis and
 * preset GIFs pass CheckBeforeSend, are serialized with LitJson, sent through
 * LivePlayerManager.SendLiveMsg and tracked in Sensors analytics. _lastSendTime is shared by every
 * send path to throttle them.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using DG.Tweening;
using LitJson;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using UnityEngine;
using SensorsAnalytics;
using Common;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 将这部分抽取出来是为了方便多个界面引用它
    /// </summary>
    public class LiveChatModule
    {
        /// <summary>Sent when a popup of the live room opens or closes (arguments: visible, the popup).</summary>
        private const string EVENT_LIVE_ROOM_TOGGLE_WINDOW = NotificationConst.EVENT_LIVE_ROOM_TOGGLE_WINDOW;

        /// <summary>
        /// Selecting page 1 sends a room-login request and a tracking event (see OnTabCtrlChanged).
        /// </summary>
        private Controller _tabCtrl;
        /// <summary>
        /// Pages set by SetSilence: 0 when chat is open, 1 when this user is banned, 2 for any
        /// other ban.
        /// </summary>
        private Controller _silenceTypeCtrl;
        /// <summary>
        /// Page 0 while the input is within MAX_CHAT_INPUT characters, page 1 once it exceeds it.
        /// </summary>
        private Controller _chatLimitCtrl;
        private Controller _noUserListCtrl;
        private GList _userList;
        private GList _chatList;
        /// <summary>
        /// Filled with PresetGifs.Length items only when the popup's tab 1 is shown, and emptied
        /// again in UnRegister.
        /// </summary>
        private GList _imageList;
        private GTextInput _chatInput;
        private GTextField _chatLimitText;//字数限制（50）
        private GComponent _chatEmojisPopup;
        private Transition _chatEmptyAnim;
        private Transition _chatFrequentAnim;
        private Transition _chatBanned;
        private GButton _btnUsers;
        private GObject _btnEmoji;
        private GTextField _titleText;//用于双师大班的聊天区域标题
        private ChatMsgFilterItem m_ChatMsgFilterItem;

        private VeryFacade _facade;
        private AppProxy _appProxy;
        /// <summary>
        /// Replaced as a whole by UpdateChatUser; OnFillChatUserItem indexes into it, so the list's
        /// item count must match its length.
        /// </summary>
        private ChatUser[] _chatUsers;
        /// <summary>
        /// Snapshot of the filtered chat, rebuilt by RefreshChatList and read by index from both
        /// the chat list's provider and its renderer.
        /// </summary>
        private ChatInfo[] _chatContents;
        private ImageProvider _imageProvider;

        /// <summary>
        /// Realtime seconds of the last send; it starts at 0, so the first send is only throttled
        /// if it comes within the interval after startup.
        /// </summary>
        private float _lastSendTime;
        /// <summary>
        /// UIConfig.inputCaretSize is global; Register saves it here before overriding it and
        /// UnRegister puts it back.
        /// </summary>
        private float _oldCaretSize;

        public ImageProvider ImageProvider { get { return _imageProvider; } }
        /// <summary>
        /// Reset to false by Register; while it is true, CheckBeforeSend rejects every send with a
        /// hint.
        /// </summary>
        public bool LiveEnd;

        /// <summary>
        /// Input length is not hard-capped: typing 53 characters shows "53/50", switches
        /// _chatLimitCtrl to page 1, and CheckBeforeSend refuses the send without a hint.
        /// </summary>
        private const int MAX_CHAT_INPUT = 50;//可输入的最大字符数

        /// <summary>
        /// Every child, controller and transition name looked up here must exist in moduleChat,
        /// since each result is dereferenced straight away. The shared emoji dictionary is built
        /// once, on first construction, before it is handed to the input.
        /// </summary>
        public LiveChatModule(GComponent moduleChat)
        {
            if (null == IMMainView.emojiDic)
            {
                IMMainView.InitEmojiDic();
            }

            _facade = VeryFacade.Instance;
            _chatEmptyAnim = moduleChat.GetTransition("chatEmpty");
            _chatFrequentAnim = moduleChat.GetTransition("chatFrequent");
            _chatBanned = moduleChat.GetTransition("chatBanned");

            _btnUsers = moduleChat.GetChild("btnUsers").asButton;
            _noUserListCtrl = moduleChat.GetController("noUserList");
            _titleText = moduleChat.GetChild("title").asTextField;
            _chatInput = moduleChat.GetChild("chatInput").asTextInput;
            // Keeps the character counter in step with every edit, including text inserted from
            // the emoji popup.
            _chatInput.onChanged.Add(() =>
            {
                RefreshChatLimit();
            });
            // Turns keyboardInput back on, since OnClickEmojiItem turns it off after inserting an
            // emoji.
            _chatInput.onFocusIn.Add(() =>
            {
                _chatInput.keyboardInput = true;
            });
            _chatInput.onSubmit.Add(OnButtonSendClicked);
            _chatInput.emojies = IMMainView.emojiDic;
            InitQuickEmjioBtns(moduleChat);

            _chatLimitText = moduleChat.GetChild("txtChatLimit").asTextField;

            _chatEmojisPopup = moduleChat.GetChild("chatEmojis").asCom;
            // The GIF list is filled lazily, each time tab 1 is selected; setting numItems again
            // re-runs OnFillImageItem, which requests each image from the provider.
            _chatEmojisPopup.GetController("tab").onChanged.Add(() =>
            {
                if (_chatEmojisPopup.GetController("tab").selectedIndex == 1)
                    _imageList.numItems = LiveDataChat.PresetGifs.Length;
            });

            _userList = moduleChat.GetChild("listUsers").asList;
            _userList.itemRenderer = OnFillChatUserItem;


            // The chat list mixes left/right and text/image layouts, so a provider picks the
            // resource per item before the renderer fills it.
            _chatList = moduleChat.GetChild("listChats").asList;
            _chatList.itemProvider = OnProvideChatContentItem;
            _chatList.itemRenderer = OnFillChatContentItem;
            _chatList.SetVirtual();

            _tabCtrl = moduleChat.GetController("tab");
            _tabCtrl.onChanged.Add(OnTabCtrlChanged);

            _silenceTypeCtrl = moduleChat.GetController("silenceType");
            _chatLimitCtrl = moduleChat.GetController("chatLimit");
            _btnEmoji = moduleChat.GetChild("btnEmoji");
            // Toggles the popup and announces its new visibility. HandleTouchStage skips touches
            // on this button, because otherwise the touch would first hide the popup and this
            // click would show it again.
            _btnEmoji.onClick.Add(() =>
             {
                 Debug.Log($"Click Btn emoji at {Time.frameCount}");
                 _chatEmojisPopup.visible = !_chatEmojisPopup.visible;
                 _facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { _chatEmojisPopup.visible, _chatEmojisPopup });
                 if (_chatEmojisPopup.visible && _chatEmojisPopup.GetController("tab").selectedIndex == 1)
                     _imageList.numItems = LiveDataChat.PresetGifs.Length;
             });

            // Emoji cells are the same for every session, so this list is filled once here.
            var emojisList = _chatEmojisPopup.GetChild("emojisList").asList;
            emojisList.SetVirtual();
            emojisList.itemRenderer = OnFillEmojiItem;
            emojisList.onClickItem.Add(OnClickEmojiItem);
            emojisList.numItems = IMMainView.emojiNames.Length;

            var imageList = _chatEmojisPopup.GetChild("imagesList").asList;
            imageList.itemRenderer = OnFillImageItem;
            imageList.onClickItem.Add(OnClickImageItem);
            _imageList = imageList;

            // The send button and the input's submit event share one handler, so both paths run
            // the same checks.
            moduleChat.GetChild("btnSend").onClick.Add(OnButtonSendClicked);

            m_ChatMsgFilterItem = new ChatMsgFilterItem();
            // The filter item is created once here, then entered and left together with Register
            // and UnRegister.
            m_ChatMsgFilterItem.OnCreate( moduleChat.GetChild("chatFilterItem").asCom);
        }

        /// <summary>
        /// Wires buttons btnSmallEmjo1 to btnSmallEmjo6. Each lambda captures its own copy of i, so
        /// button 3 sends index 3. onClick.Set replaces earlier handlers rather than adding to
        /// them.
        /// </summary>
        private void InitQuickEmjioBtns(GComponent moduleChat)
        {
            for (int i = 1; i <= 6; ++i)
            {
                var btnEmjio = moduleChat.GetChild($"btnSmallEmjo{i}").asButton;
                var copy = i;
                btnEmjio.onClick.Set(() =>
                {
                   SendQuickEmijo(copy);
                });
            }


        }

        /// <summary>
        /// Must run before any send, because _appProxy is only fetched here and CheckBeforeSend and
        /// SendLiveMsg dereference it.
        /// </summary>
        public void Register()
        {
            _appProxy = _facade.RetrieveProxy(AppProxy.Name) as AppProxy;

            _oldCaretSize = UIConfig.inputCaretSize;
            UIConfig.inputCaretSize = 3;

            // Clears the previous session's users until UpdateChatUser supplies the new list.
            _userList.numItems = 0;
            // A fresh provider per Register, made before the history fills its image items;
            // UnRegister shuts it down, so image items must not be filled between the two calls.
            _imageProvider = new ImageProvider();
            // Passing true scrolls straight to the newest message whatever the old scroll position
            // was.
            RefreshChatList(true, LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.kMsgTypeRoomChattingMsg, true));
            _chatEmojisPopup.visible = false;

            _tabCtrl.selectedIndex = 0;
            _silenceTypeCtrl.selectedIndex = 0;

            _chatInput.text = string.Empty;
            _chatInput.enabled = true;

            LiveEnd = false;

            RefreshChatLimit();
            LiveClassInfo curLiveInfo = LivePlayerManager.Instance.CurLiveClassInfo;
            // Falls back to showing the user list when no class info is present.
            SetNoUserList(curLiveInfo?.hideUserList ?? false);

            // Added on every Register and removed in UnRegister, so the two calls must stay paired
            // or the handler runs more than once.
            Stage.inst.onTouchBegin.Add(HandleTouchStage);

            m_ChatMsgFilterItem.OnEnter();
        }
        /// <summary>
        /// Empties the GIF list before shutting down the provider its items hold images from, then
        /// restores the caret size and detaches the stage hook.
        /// </summary>
        public void UnRegister()
        {
            _imageList.numItems = 0;
            UIConfig.inputCaretSize = _oldCaretSize;
            _imageProvider.Shutdown();
            Stage.inst.onTouchBegin.Remove(HandleTouchStage);
            m_ChatMsgFilterItem.OnExit();
        }


        /// <summary>
        /// Same as the one-argument overload, and also sets the chat area's title text.
        /// </summary>
        public void SetNoUserList(bool noUserList, string title)
        {
            SetNoUserList(noUserList);
            _titleText.text = title;
        }

        /// <summary>
        /// A null array throws here; with 12 users the button reads 用户列表（12）.
        /// </summary>
        public void UpdateChatUser(ChatUser[] users)
        {
            _chatUsers = users;
            _userList.numItems = _chatUsers.Length;
            _btnUsers.title = $"用户列表（{_chatUsers.Length}）";
        }

        /// <summary>
        /// isBottomMost is read before numItems changes. A reader who has scrolled up therefore
        /// keeps their place, while one at the bottom, or any call with scrollToBottom set, follows
        /// the newest message.
        /// </summary>
        public void RefreshChatList(bool scrollToBottom, LiveDataChat chat)
        {
            bool autoScroll = scrollToBottom || _chatList.scrollPane.isBottomMost;

            _chatContents = chat.Chat.GetFilterContents().ToArray();
            _chatList.numItems = _chatContents.Length;
            if (autoScroll)
            {
                _chatList.scrollPane.ScrollBottom();
            }
        }

        /// <summary>
        /// The page and the input's enabled state are worked out from the current chat data: not
        /// banned gives page 0 with input enabled, self-banned gives page 1, any other ban gives
        /// page 2 with input disabled.
        /// </summary>
        public void SetSilence(bool silence)
        {
            var chat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.kMsgTypeRoomChattingMsg);
            _silenceTypeCtrl.selectedIndex = chat.Chat.IsBanned ? (chat.Chat.IsSelfBanned ? 1 : 2) : 0;
            _chatInput.enabled = !chat.Chat.IsBanned;
        }
        /// <summary>
        /// Only plays the banned animation; it does nothing when banned is false.
        /// </summary>
        public void SetChatBanned(bool banned)
        {
            if (banned)
            {
                _chatBanned.Play();
            }
        }
        public void RefreshChatLimit()
        {
            _chatLimitText.text = $"{_chatInput.text.Length}/{MAX_CHAT_INPUT}";
            _chatLimitCtrl.selectedIndex = (_chatInput.text.Length <= MAX_CHAT_INPUT) ? 0 : 1;
        }



        public void SetNoUserList(bool noUserList)
        {
            _noUserListCtrl.SetSelectedPage(noUserList ? "yes" : "no");
        }

        /// <summary>
        /// Hides the popup when a touch begins outside it and not on the emoji button. A touch with
        /// no target also counts as outside. The hide is announced so listeners see the popup
        /// close.
        /// </summary>
        private void HandleTouchStage()
        {
            var target = Stage.inst.touchTarget;
            if (_chatEmojisPopup.visible && (null == target || (!_chatEmojisPopup.IsAncestorOf(target.gOwner) && target.gOwner != _btnEmoji)))
            {
                _chatEmojisPopup.visible = false;
                _facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { false, _chatEmojisPopup });
            }
        }

        /// <summary>
        /// Only tab 1 acts: it sends a room-login command on the chat-room conversation and tracks
        /// "click_list_student". The group id is left off only when the class is both a regular and
        /// a small-class live.
        /// </summary>
        private void OnTabCtrlChanged()
        {
            if (_tabCtrl.selectedIndex == 1)
            {

                var cmd = new JsonData();
                cmd["8"] = "0";
                var isSpecialLeape = LivePlayerManager.Instance.CurLiveClassInfo.isRegularClassLive && LivePlayerManager.Instance.CurLiveClassInfo.isSmallClassLive;
                LivePlayerManager.Instance.SendLiveMsg(ConversationType.kConversationTypeChatRoom,
                                           MsgType.kMsgTypeLoginRoom,
                                           cmd,
                                           "",
                                           _noWait: false,
                                           withGroupId: !isSpecialLeape);

                var param = _appProxy.BuildCommonTrackProperties();
                param["live_id"] = LivePlayerManager.Instance.CurLiveClassInfo.liveId;
                param["scene_type"] = (int)LivePlayerManager.Instance.CurLiveClassInfo.btype;

                SensorsDataAPI.Track("click_list_student", param);
            }
        }

        /// <summary>
        /// A role past the controller's pages falls back to page 0; with 4 pages, role 5 shows page
        /// 0.
        /// </summary>
        private void OnFillChatUserItem(int index, GObject obj)
        {
            var item = obj.asCom;
            var user = _chatUsers[index];
            var ctrl = item.GetController("role");
            ctrl.selectedIndex = (user.role < ctrl.pageCount) ? user.role : 0;
            item.GetChild("avatar").icon = user.avatar;
            item.GetChild("name").text = user.nickName;
        }

        /// <summary>
        /// Image messages and quick emojis use the image layouts and every other message uses the
        /// text layout. The author's side (chat.me) picks Right or Left, which gives four
        /// resources.
        /// </summary>
        private string OnProvideChatContentItem(int index)
        {
            var chat = _chatContents[index];
            if (chat.me)
            {
                return chat.type == "image" || chat.isQuickMsg ? "ui://Main/LiveChatItemRight_image" : "ui://Main/LiveChatItemRight";
            }
            else
            {
                return chat.type == "image" || chat.isQuickMsg ? "ui://Main/LiveChatItemLeft_image" : "ui://Main/LiveChatItemLeft";
            }
        }

        /// <summary>
        /// Plain text gets a max width of 280 for own messages and 242 for others. UBB and HTML are
        /// off, so message text is shown as typed apart from emoji substitution.
        /// </summary>
        private void OnFillChatContentItem(int index, GObject obj)
        {
            var item = obj.asCom;
            var chat = _chatContents[index];
            if (chat.type == "text" && !chat.isQuickMsg)
            {
                var rich = item.GetChild("msg").asRichTextField;
                rich.maxWidth = chat.me ? 280 : 242;
                rich.emojies = IMMainView.emojiDic;
                rich.UBBEnabled = false;
                rich.HtmlDisabled = true;
                rich.templateVars = null;
                rich.text = chat.text;
            }
            else if (chat.type == "text" && chat.isQuickMsg)
            {
                // A quick emoji shows a 60×60 texture taken from the Main package under the name
                // in chat.text. Because list items are recycled, a TextureUpdateRegister left on
                // the loader's data by an earlier image message is unregistered first.
                var image = item.GetChild("image").asLoader;
                image.fill = FillType.ScaleFree;
                image.SetSize(60, 60);
                var loadingCtrl = item.GetController("loadingState");
                if (null != loadingCtrl)
                    loadingCtrl.selectedIndex = 1;
                if (null != image.data && image.data is TextureUpdateRegister texRegister)
                {
                    texRegister.Unregister();
                }
                image.texture = UIPackage.GetItemAsset("Main", chat.text) as NTexture;
                image.parent.data = "quickMsg";
            }
            else if (chat.type == "image")
            {
                // A GIF message shows at 120×120. A new TextureUpdateRegister binds the loader to
                // the provider's resource, and Touch is called on that resource.
                var image = item.GetChild("image").asLoader;
                image.fill = FillType.Scale;
                image.SetSize(120, 120);
                var imageRes = _imageProvider.RequireImage(chat.text);
                var updateRegister = new TextureUpdateRegister();
                updateRegister.Register(image, imageRes);
                imageRes.Touch();
            }
            else
            {
                HotLog.Error($"[LiveChatMediator]Unknown content type={chat.type}");
            }

            // Only other people's messages get an avatar, a role badge and a timestamp header.
            if (!chat.me)
            {
                var msgTime = TimeUtil.TimeStampMillisecondsToDateTime(chat.time);
                var localTime = SystemUtil.GetLocalTime(DateTime.UtcNow);
                item.GetChild("avatar").icon = chat.avatar;

                // Role 2 shows badge page 2 and role 5 shows page 3. Any other role shows page 0
                // in SaiShi lives and page 1 otherwise.
                if (chat.role == 2) //老师
                    item.GetController("roleType").selectedIndex = 2;
                else if (chat.role == 5) //助教
                    item.GetController("roleType").selectedIndex = 3;
                else
                {

                    if (LivePlayerManager.Instance.CurLiveClassInfo?.btype == eLiveType.SaiShi)
                        item.GetController("roleType").selectedIndex = 0;
                    else
                        item.GetController("roleType").selectedIndex = 1;

                }

                // A message from today is labelled "label HH:mm"; an older one is labelled "label
                // MM/dd HH:mm". Today means the local date derived from DateTime.UtcNow.
                if (msgTime.Date == localTime.Date)
                {
                    item.GetChild("title").asTextField.SetVar("varName", $"{chat.ChatLabel()} {msgTime.Hour.ToString("D2")}:{msgTime.Minute.ToString("D2")}").FlushVars();
                }
                else
                {
                    item.GetChild("title").asTextField.SetVar("varName", $"{chat.ChatLabel()} {msgTime.Month.ToString("D2")}/{msgTime.Day.ToString("D2")} {msgTime.Hour.ToString("D2")}:{msgTime.Minute.ToString("D2")}").FlushVars();
                }
            }
        }




        /// <summary>
        /// Checks run in this order: live ended, self banned, all banned, not yet started (only for
        /// regular adapt-small-class lives), sending too fast, too long. Every failure except the
        /// length check shows a hint. With a 3-second interval and a last send at 100.0, an attempt
        /// at 102.5 gives 2.5 &lt; 3, so it is rejected and the frequency animation plays.
        /// </summary>
        private bool CheckBeforeSend()
        {
            if (LiveEnd)//直播结束不能发消息
            {
                _facade.ShowHint("直播已结束，不能再发消息了！");
                return false;
            }

            var liveChat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.kMsgTypeRoomChattingMsg);

            if (liveChat.Chat.IsSelfBanned)
            {
                _facade.ShowHint("主讲老师已经禁用你的发言功能！", true);
                return false;
            }
            else if (liveChat.Chat.IsAllBanned)
            {
                _facade.ShowHint("主讲老师已关闭聊天区！", true);
                return false;
            }
            else
            {


                if (_appProxy.CurLiveClassInfo.isRegularClassLive && _appProxy.CurLiveClassInfo.isAdaptSmallClassLive)
                {
                    var roomStatus = LivePlayerManager.Instance.GetLiveData<LiveDataRoomStatus>(MsgType.kMsgTypeRoomStatus);
                    if (!roomStatus.IsLiveBegin)
                    {
                        _facade.ShowHint("直播开始后可以发言哦！", true);
                        return false;
                    }
                }

                var sendIntervalSeond = _appProxy.CurLiveClassInfo.isBigClassSmallGroup ? LiveDataChat.s_DaBanXiaoZuSendChatIntervalSecond : LiveDataChat.s_DefaultSendChatIntervalSecond;
                if (Time.realtimeSinceStartup - _lastSendTime < sendIntervalSeond)//发言频率过快
                {
                    _facade.ShowHint("消息发送频率过快，请稍后再发哦！", true);
                    _chatFrequentAnim.Play();
                    return false;
                }

                if (_chatInput.text.Length > MAX_CHAT_INPUT)
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Empty input only plays the empty animation and skips the checks, so it does not start
        /// the throttle.
        /// </summary>
        private void OnButtonSendClicked()
        {
            if (string.IsNullOrEmpty(_chatInput.text))
            {
                _chatEmptyAnim.Play();
                return;
            }

            if (!CheckBeforeSend())
                return;

            SendLiveMsg(_chatInput.text, "text");
        }

        /// <summary>
        /// Records _lastSendTime before sending, so a send that throws still counts toward the
        /// throttle. The input is cleared on every path, quick emojis included, and the typed text
        /// comes back only if SendLiveMsg throws.
        /// </summary>
        private void SendLiveMsg(string content, string type, bool isQuickMsg = false, int quickEmijoIndex = 0)
        {
            _lastSendTime = Time.realtimeSinceStartup;
            var chat = new JsonData();
            chat["author"] = "me";
            chat["type"] = type;
            chat["data"] = new JsonData()
            {
                ["text"] = content,
                ["isQuickMsg"] = isQuickMsg
            };
            chat["name"] = _appProxy.UserInfo?.nickname;


            chat["avatar"] = !string.IsNullOrEmpty(_appProxy.UserInfo.childAvatar) ?
                _appProxy.UserInfo.childAvatar : _appProxy.DefaultHeadIcon;

            if (isQuickMsg)
            {
                // Quick emojis also carry the source at the same index in QuickEmijoSrc as their
                // text.
                chat["data"]["src"] = LiveDataChat.QuickEmijoSrc[quickEmijoIndex];
               
            }
            var cmd = new JsonData();
            cmd["math"] = 0;
            var msg = _chatInput.text;
            _chatInput.text = string.Empty;
            RefreshChatLimit();

            try
            {
                LivePlayerManager.Instance.SendLiveMsg(ConversationType.kConversationTypePublic,
                                  MsgType.kMsgTypeRoomChattingMsg,
                                  cmd,
                                  chat.ToJson(),
                                  _noWait: false,
                                  withGroupId: true);

                // The event is tracked as "text" for quick emojis too, since they are sent with
                // type "text".
                var param = (VeryFacade.Instance.RetrieveProxy(AppProxy.Name) as AppProxy).BuildLiveTrackProperties();
                param["message_type"] = "text";
                SensorsDataAPI.Track("coding_live_message", param);
            }
            catch
            {
                _facade.ShowHint("直播间异常，请尝试刷新再试！");
                _chatInput.text = msg;
                RefreshChatLimit();
            }
        }

        /// <summary>
        /// The emoji text is looked up before the checks, so an index outside QuickEmijoText throws
        /// even when sending would be refused.
        /// </summary>
        public void SendQuickEmijo(int index)
        {
            var emojiText = LiveDataChat.QuickEmijoText[index];
            if (!CheckBeforeSend())
                return;
            SendLiveMsg(emojiText, "text", true, index);

            LiveDataChat.SendQuickEmijoSensorEvent(index);

            
        }

        /// <summary>
        /// The part of an emoji name after its first dash is read as a hex code point; for example,
        /// a second part of 1f600 gives code point 128512, which becomes the button's title.
        /// </summary>
        private void OnFillEmojiItem(int index, GObject obj)
        {
            var button = obj.asButton;
            button.GetChild("title").asRichTextField.emojies = IMMainView.emojiDic;
            button.title = char.ConvertFromUtf32(Convert.ToInt32(IMMainView.emojiNames[index].Split('-')[1], 16));
        }

        /// <summary>
        /// Closes the popup and inserts the emoji at the current selection. The caret is then moved
        /// to the end of the input. keyboardInput stays off until the input gains focus again.
        /// </summary>
        private void OnClickEmojiItem(EventContext context)
        {
            if (_chatEmojisPopup.visible)
            {
                _chatEmojisPopup.visible = false;
                _facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { false, _chatEmojisPopup });
            }

            var button = (GButton)context.data;
            _chatInput.ReplaceSelection(button.title);
            _chatInput.keyboardInput = false;
            _chatInput.caretPosition = _chatInput.text.Length;
        }

        /// <summary>
        /// Each GIF cell binds its loader to the provider's resource for the preset source, in the
        /// same way as image messages in the chat list.
        /// </summary>
        private void OnFillImageItem(int index, GObject obj)
        {
            GifItem gif = LiveDataChat.PresetGifs[index];
            var resource = _imageProvider.RequireImage(gif.src);
            var image = obj.asCom.GetChild("icon").asLoader;
            var updateRegister = new TextureUpdateRegister();
            updateRegister.Register(image, resource);
            resource.Touch();
        }

        /// <summary>
        /// The popup closes before the checks, so a refused GIF send still dismisses it. The
        /// throttle time is set before the index lookup.
        /// </summary>
        private void OnClickImageItem(EventContext context)
        {
            if (_chatEmojisPopup.visible)
            {
                _chatEmojisPopup.visible = false;
                _facade.SendNotificationImmediately(EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { false, _chatEmojisPopup });
            }

            if (!CheckBeforeSend())
                return;

            _lastSendTime = Time.realtimeSinceStartup;
            // The GIF list is not virtual, so a clicked cell's child index equals its PresetGifs
            // index.
            var index = _imageList.GetChildIndex((GObject)context.data);
            if (-1 == index) return;

            GifItem gif = LiveDataChat.PresetGifs[index];
            var chat = new JsonData();
            chat["author"] = "me";
            chat["type"] = "image";
            chat["data"] = new JsonData()
            {
                ["name"] = gif.name,
                ["id"] = gif.id,
                ["src"] = gif.src
            };
            chat["name"] = _appProxy.UserInfo?.nickname;
            chat["avatar"] = !string.IsNullOrEmpty(_appProxy.UserInfo.childAvatar) ?
                _appProxy.UserInfo.childAvatar : _appProxy.DefaultHeadIcon;
            var cmd = new JsonData();
            cmd["math"] = 0;
            LivePlayerManager.Instance.SendLiveMsg(ConversationType.kConversationTypePublic,
                                       MsgType.kMsgTypeRoomChattingMsg,
                                       cmd,
                                       chat.ToJson(),
                                       _noWait: false,
                                       withGroupId: true);

            var param = (VeryFacade.Instance.RetrieveProxy(AppProxy.Name) as AppProxy).BuildLiveTrackProperties();
            param["message_type"] = "image";
            SensorsDataAPI.Track("coding_live_message", param);
        }
    }
}

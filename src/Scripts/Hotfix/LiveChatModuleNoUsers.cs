/*
 * Runs the live room chat panel: a virtual list of messages, a text input with a length counter,
 * six quick emoji buttons, and a popup with an emoji tab and a preset GIF tab. The constructor
 * only wires widgets and handlers. Register and UnRegister bracket each session by swapping the
 * global caret size, creating and shutting down an ImageProvider, hooking stage touches and
 * entering and leaving the filter item. Incoming data arrives through RefreshChatList as a
 * snapshot array that drives the list's item provider and renderer. Outgoing text, quick emoji and
 * GIF messages pass through CheckBeforeSend, then LivePlayerManager.SendLiveMsg and a
 * SensorsDataAPI track call, sharing _lastSendTime for rate limiting.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using Time = UnityEngine.Time;

namespace Scripts.Hotfix
{
    public class LiveChatModuleNoUsers
    {
        /// <summary>
        /// Compared with string.Length, which counts UTF-16 units, so an emoji above U+FFFF counts
        /// as 2. Longer input is not cut off; RefreshChatLimit flags it and CheckBeforeSend refuses
        /// it.
        /// </summary>
        private const int MAX_CHAT_INPUT = 50;

        private Controller _silenceTypeCtrl;

        private Controller _chatLimitCtrl;

        private GList _chatList;
        private GList _imageList;

        private GTextInput _chatInput;
        private GTextField _chatLimitText;
        private GComponent _chatEmojisPopup;

        private Transition _chatEmptyAnim;

        private Transition _chatFrequentAnim;

        private Transition _chatBanned;

        private GObject _btnEmoji;

        private ChatMsgFilterItem m_ChatMsgFilterItem;

        private VeryFacade _facade;

        private AppProxy _appProxy;

        /// <summary>
        /// Snapshot used by the virtual list; indexes passed to the provider and renderer point
        /// into it, so it is replaced together with numItems.
        /// </summary>
        private ChatInfo[] _chatContents;

        private ImageProvider _imageProvider;

        public ImageProvider ImageProvider => _imageProvider;

        public bool LiveStart = true;

        /// <summary>
        /// Value of Time.realtimeSinceStartup at the last send, compared against the send interval
        /// in CheckBeforeSend.
        /// </summary>
        private float _lastSendTime;

        /// <summary>
        /// UIConfig.inputCaretSize is global, so Register saves it here and UnRegister puts it
        /// back.
        /// </summary>
        private float _oldCaretSize;
        public bool LiveEnd = false;
        
        /// <summary>
        /// Cached in Register and used to cap message text widths.
        /// </summary>
        private float _listWidth;

        public LiveChatModuleNoUsers(GComponent moduleChat)
        {
            // The emoji dictionary is static and shared, and it is built only on first use.
            if (IMMainView.emojiDic == null)
            {
                IMMainView.InitEmojiDic();
            }
            
            _facade = VeryFacade.Instance;

            _chatEmptyAnim = moduleChat.GetTransition("chatEmpty");
            _chatFrequentAnim = moduleChat.GetTransition("chatFrequent");
            _chatBanned = moduleChat.GetTransition("chatBanned");

            _chatInput = moduleChat.GetChild("chatInput").asTextInput;
            _chatInput.onChanged.Add(() =>
            {
                RefreshChatLimit();
            });

            _chatInput.onFocusIn.Add(() =>
            {
                // Focusing turns keyboard input back on after OnClickEmojiItem has turned it off.
                _chatInput.keyboardInput = true;
            });
            _chatInput.onSubmit.Add(OnButtonSendClicked);
            _chatInput.emojies = IMMainView.emojiDic;

            InitQuickEmjioBtns(moduleChat);
            
            _chatLimitText = moduleChat.GetChild("txtChatLimit").asTextField;

            _chatEmojisPopup = moduleChat.GetChild("chatEmojis").asCom;
            // The GIF list is filled only when tab 1 is selected, so GIF images are requested only
            // once that tab is shown.
            _chatEmojisPopup.GetController("tab").onChanged.Add(()=>
            {
                if(_chatEmojisPopup.GetController("tab").selectedIndex == 1)
                    _imageList.numItems = LiveDataChat.PresetGifs.Length;
            });

            _chatList = moduleChat.GetChild("listChats").asList;
            _chatList.itemProvider = OnProvideChatContentItem;
            _chatList.itemRenderer = OnFillChatContentItem;
            // Virtual mode recycles item objects and asks OnProvideChatContentItem for the
            // template of each index.
            _chatList.SetVirtual();

            _silenceTypeCtrl = moduleChat.GetController("silenceType");

            _chatLimitCtrl = moduleChat.GetController("chatLimit");

            _btnEmoji           = moduleChat.GetChild("btnEmoji");
            _btnEmoji.onClick.Add(() =>
            {
                Debug.Log($"Click Btn emoji at {Time.frameCount}");
                
                _chatEmojisPopup.visible = !_chatEmojisPopup.visible;
                // Listeners receive [isVisible, popup] so they can track the open window.
                _facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { _chatEmojisPopup.visible, _chatEmojisPopup });

                if (_chatEmojisPopup.visible && _chatEmojisPopup.GetController("tab").selectedIndex == 1)
                    _imageList.numItems = LiveDataChat.PresetGifs.Length;
            });
            // The emoji count is fixed by emojiNames, so this list is filled once and never
            // refreshed.
            var emojisList = _chatEmojisPopup.GetChild("emojisList").asList;
            emojisList.SetVirtual();
            emojisList.itemRenderer = OnFillEmojiItem;
            emojisList.onClickItem.Add(OnClickEmojiItem);
            emojisList.numItems     = IMMainView.emojiNames.Length;

            var imagesList = _chatEmojisPopup.GetChild("imagesList").asList;
            imagesList.itemRenderer = OnFillImageItem;
            imagesList.onClickItem.Add(OnClickImageItem);
            _imageList = imagesList;
            
            moduleChat.GetChild("btnSend").onClick.Add(OnButtonSendClicked);

            m_ChatMsgFilterItem = new ChatMsgFilterItem();
            m_ChatMsgFilterItem.OnCreate(moduleChat.GetChild("chatFilterItem").asCom);
        }

        private void InitQuickEmjioBtns(GComponent moduleChat)
        {
            
            // Buttons btnSmallEmjo1 to btnSmallEmjo6. j copies i so each closure captures its own
            // index. onClick.Set replaces any earlier handler instead of stacking another one.
            for (var i = 1; i <= 6; i++)
            {
                var com = moduleChat.GetChild($"btnSmallEmjo{i}").asButton;
                var j = i;
                com.onClick.Set(() =>
                {
                    SendQuickEmijo(j);
                });
            }
        }

        public void Register()
        {
            // The width is read at register time, after layout, rather than in the constructor.
            _listWidth = _chatList.width;
            _appProxy = _facade.RetrieveProxy("AppProxy") as AppProxy;
            _oldCaretSize = UIConfig.inputCaretSize;
            UIConfig.inputCaretSize = 3;
            // A fresh provider is made for each session and shut down in UnRegister.
            _imageProvider           = new ImageProvider();
            // Passing true always scrolls to the newest message when the panel opens.
            RefreshChatList(true, LivePlayerManager.Instance.GetLiveData<LiveDataChat>(Common.MsgType.Text));
            _chatEmojisPopup.visible = false;
            _silenceTypeCtrl.selectedIndex = 0;
            _chatInput.text = string.Empty;
            _chatInput.enabled = true;

            LiveEnd = false;

            RefreshChatLimit();

            var liveClassInfo = LivePlayerManager.Instance.CurLiveClassInfo;

            Stage.inst.onTouchBegin.Add(HandleTouchStage);

            m_ChatMsgFilterItem.OnEnter();
        }

        public void UnRegister()
        {
            // Emptying both lists before Shutdown stops renderers from using the provider after it
            // closes.
            _chatList.numItems = 0;
            _imageList.numItems = 0;
            UIConfig.inputCaretSize = _oldCaretSize;
            _imageProvider?.Shutdown();
            // The handler must be the same delegate that was added in Register, or the removal
            // does nothing.
            Stage.inst.onTouchBegin.Remove(HandleTouchStage);

            m_ChatMsgFilterItem.OnExit();
        }

        public void RefreshChatList(bool scrollToBottom, LiveDataChat chat)
        {
            // The bottom state is read before numItems changes, because adding rows moves the view
            // away from the bottom. A reader who has scrolled up into history stays in place,
            // while one already at the bottom follows new messages.
            var scrollBottom = scrollToBottom || _chatList.scrollPane.isBottomMost;
            _chatContents      = chat.Chat.GetFilterContents().ToArray();
            _chatList.numItems = _chatContents.Length;
            if (scrollBottom)
            {
                _chatList.scrollPane.ScrollBottom();
            }
        }

        public void SetSilence(bool silence)
        {
            var chat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(Common.MsgType.Text);
            // Index 0 means not banned, 1 means this user is banned and 2 means banned in any
            // other way. The input is disabled in both banned cases.
            _silenceTypeCtrl.selectedIndex = chat.Chat.IsBanned ? (chat.Chat.IsSelfBanned ? 1 : 2) : 0;
            _chatInput.enabled             = !chat.Chat.IsBanned;
        }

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
            // For example, 51 typed characters show "51/50" and select index 1.
            _chatLimitCtrl.selectedIndex = _chatInput.text.Length <= MAX_CHAT_INPUT ? 0 : 1;
        }

        private void HandleTouchStage()
        {
            var target = Stage.inst.touchTarget;
            // The popup closes on a touch outside it (a null target is empty stage). Touches on
            // the emoji button are skipped, since its own click handler toggles the popup and
            // would reopen it.
            if (_chatEmojisPopup.visible && (target == null ||
                                             !(_chatEmojisPopup.IsAncestorOf(target.gOwner) ||
                                               target.gOwner == _btnEmoji)))
            {
                _chatEmojisPopup.visible = false;
                _facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, _chatEmojisPopup });
            }
        }

        private string OnProvideChatContentItem(int index)
        {
            var chat = _chatContents[index];
            // Four templates are chosen by sender side; images and quick messages both use the
            // image variant.
            if (chat.me)
            {
                if(chat.type == "image" || chat.isQuickMsg)
                    return UIPackage.GetItemURL("Main", "LiveChatItemRight_image");
                return UIPackage.GetItemURL("Main", "LiveChatItemRight");
            }
            else
            {
                if(chat.type == "image" || chat.isQuickMsg)
                    return UIPackage.GetItemURL("Main", "LiveChatItemLeft_image");
                return UIPackage.GetItemURL("Main", "LiveChatItemLeft");
            }
        }

        private void OnFillChatContentItem(int index, GObject obj)
        {
            var com = obj.asCom;
            var chatInfo = _chatContents[index];
            if (chatInfo.type == "text" && !chatInfo.isQuickMsg)
            {
                var textField = com.GetChild("msg").asRichTextField;
                // Own messages get 68 px less than the list width and others' messages 105 px
                // less; a 400 px list gives 332 or 295.
                textField.maxWidth  = chatInfo.me ? (int) (_listWidth - 68) : (int)(_listWidth-105);
                textField.emojies   = IMMainView.emojiDic;
                // UBB, HTML and template variables are turned off so user text is shown literally,
                // with only emoji substitution.
                textField.UBBEnabled = false;
                textField.HtmlDisabled = true;
                textField.templateVars = null;
                textField.text      = chatInfo.text;
            }
            else if(chatInfo.type == "text" && chatInfo.isQuickMsg )
            {
                // For a quick message, text holds the name of an asset in the "Main" package,
                // shown at a fixed 60×60.
                var loader = com.GetChild("image").asLoader;
                loader.fill = FillType.ScaleFree;
                loader.SetSize(60, 60);
                var controller = com.GetController("loadingState");
                if (controller != null)
                    controller.selectedIndex = 1;

                // A recycled item may still hold a TextureUpdateRegister in loader.data;
                // unregistering it first stops that earlier binding from driving this loader.
                if (loader.data != null && loader.data is TextureUpdateRegister register)
                {
                    register.Unregister();
                }

                loader.texture = UIPackage.GetItemAsset("Main", chatInfo.text) as NTexture;
                loader.parent.data = "quickMsg";
            }
            else if (chatInfo.type == "image")
            {
                // _imageProvider is null until Register runs; the row is then left without an
                // image.
                if (_imageProvider == null)
                    return;
                var loader = com.GetChild("image").asLoader;
                loader.fill = FillType.Scale;
                loader.SetSize(120, 120);
                // For image messages, text holds the image source passed to the provider.
                var resource = _imageProvider.RequireImage(chatInfo.text);
                TextureUpdateRegister register = new TextureUpdateRegister();
                register.Register(loader, resource);
                resource.Touch();
            }
            else
            {
                HotLog.Error($"[LiveChatMediator]Unknown content type={chatInfo.type}");
            }

            // Avatar, role badge and time label are shown only on others' messages.
            if (!chatInfo.me)
            {
                var date = TimeUtil.TimeStampMillisecondsToDateTime(chatInfo.time);
                var systemNow = SystemUtil.GetLocalTime(DateTime.UtcNow);
                com.GetChild("avatar").icon = chatInfo.avatar;

                // Role 2 maps to state 2 and role 5 to state 3. Any other role gets 0 in
                // SaiShi-type lives and 1 otherwise.
                if (chatInfo.role == 2)
                    com.GetController("roleType").selectedIndex = 2;
                else if (chatInfo.role == 5)
                    com.GetController("roleType").selectedIndex = 3;
                else{
                    if(LivePlayerManager.Instance.CurLiveClassInfo?.btype == eLiveType.SaiShi)
                        com.GetController("roleType").selectedIndex = 0;
                    else
                        com.GetController("roleType").selectedIndex = 1;
                }

                // A message from the same day shows "Label 09:05"; otherwise the month and day are
                // added, as "Label 03/14 09:05".
                if (date.Day == systemNow.Day)
                {
                    com.GetChild("title").asTextField.SetVar("varName",
                        $"{chatInfo.ChatLabel()} {date.Hour:D2}:{date.Minute:D2}").FlushVars();
                }
                else
                {
                    com.GetChild("title").asTextField.SetVar("varName",
                        $"{chatInfo.ChatLabel()} {date.Month:D2}/{date.Day:D2} {date.Hour:D2}:{date.Minute:D2}").FlushVars();
                }
            }
        }

        private bool CheckBeforeSend()
        {
            // Checks run in a fixed order: ended, not started, self banned, all banned, rate,
            // length. The first failure shows its hint and stops.
            if (LiveEnd)
            {
                _facade.ShowHint("直播已结束，不能再发消息了！", true);
                return false;
            }
            
            if (!LiveStart)
            {
                _facade.ShowHint("直播开始后可以发言哦！", true);
                return false;
            }
            
            var chat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(Common.MsgType.Text);
            if (chat.Chat.IsSelfBanned)
            {
                _facade.ShowHint("主讲老师已经禁用你的发言功能！", true);
                return false;
            }

            if (chat.Chat.IsAllBanned)
            {
                _facade.ShowHint("主讲老师已关闭聊天区！", true);
                return false;
            }

            var triggerInterval = _appProxy.CurLiveClassInfo.isBigClassSmallGroup
                ? LiveDataChat.s_DaBanXiaoZuSendChatIntervalSecond
                : LiveDataChat.s_DefaultSendChatIntervalSecond;
            // With a 3 s interval and a last send at 10.0 s, a send at 12.5 s fails (2.5 < 3) and
            // plays the too-frequent animation.
            if (Time.realtimeSinceStartup - _lastSendTime < triggerInterval)
            {
                _facade.ShowHint("消息发送频率过快，请稍后再发哦！", true);
                _chatFrequentAnim.Play();
                return false;
            }

            // Too-long input fails with no hint; the counter's limit state already shows it.
            if (_chatInput.text.Length > MAX_CHAT_INPUT)
                return false;

            return true;
        }

        private void OnButtonSendClicked()
        {
            // Empty input plays an animation and returns before any check, so no hint is shown.
            if (string.IsNullOrEmpty(_chatInput.text))
            {
                _chatEmptyAnim.Play();
                return;
            }

            if (!CheckBeforeSend())
                return;
            SendLiveMsg(_chatInput.text, "text");
        }

        private void SendLiveMsg(string text, string type, bool isQuickMsg = false, int quickEmjoIndex = 0)
        {
            // The time is stamped before sending, so a send that throws still counts toward the
            // interval.
            _lastSendTime = Time.realtimeSinceStartup;
            // Payload: author "me", a type, data holding text and the isQuickMsg flag, the
            // nickname, and the child avatar, falling back to DefaultHeadIcon when it is empty.
            var content = new JsonData
            {
                ["author"] = "me",
                ["type"] = type,
                ["data"] = new JsonData
                {
                    ["text"] = text,
                    ["isQuickMsg"] = isQuickMsg
                },
                ["name"] = _appProxy.UserInfo?.nickname,
                ["avatar"] = string.IsNullOrEmpty(_appProxy.UserInfo.childAvatar) ? _appProxy.DefaultHeadIcon : _appProxy.UserInfo.childAvatar
            };

            if (isQuickMsg)
            {
                content["data"]["src"] = LiveDataChat.QuickEmijoSrc[quickEmjoIndex];
            }

            var extra = new JsonData
            {
                ["math"] = 0
            };
            // The input is cleared before sending and restored in the catch block if SendLiveMsg
            // throws.
            var input = _chatInput.text;
            _chatInput.text = string.Empty;
            RefreshChatLimit();

            try
            {
                LivePlayerManager.Instance.SendLiveMsg(Common.ConversationType.Chatroom, Common.MsgType.Text, extra, content.ToJson(), false);
                
                var props = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).BuildLiveTrackProperties();
                props["message_type"] = "text";
                // Tracking runs only if the send returns. message_type stays "text" for quick
                // emoji too.
                SensorsDataAPI.Track("coding_live_message", props);
            }
            catch
            {
                _facade.ShowHint("直播间异常，请尝试刷新再试！", false);
                _chatInput.text = input;
                RefreshChatLimit();
            }
        }

        public void SendQuickEmijo(int index)
        {
            // Indexes 1 to 6 come from the quick buttons and index the text array directly; the
            // same index selects QuickEmijoSrc.
            var text = LiveDataChat.QuickEmijoText[index];
            if(!CheckBeforeSend()) return;
            
            SendLiveMsg(text, "text", true, index);
            LiveDataChat.SendQuickEmijoSensorEvent(index);
        }

        private void OnFillEmojiItem(int index, GObject obj)
        {
            var button = obj.asButton;
            button.GetChild("title").asRichTextField.emojies = IMMainView.emojiDic;
            // The part after the first '-' in the emoji name is read as a hex code point. For
            // example, "x-1f600" gives U+1F600, a two-unit string.
            button.title = char.ConvertFromUtf32(Convert.ToInt32(IMMainView.emojiNames[index].Split('-')[1], 16));
        }

        private void OnClickEmojiItem(EventContext context)
        {
            if (_chatEmojisPopup.visible)
            {
                _chatEmojisPopup.visible = false;
                _facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, _chatEmojisPopup });
            }

            var button = (GButton) context.data;
            // The emoji replaces any selected text, and the caret is then moved to the end of the
            // input.
            _chatInput.ReplaceSelection(button.title);
            _chatInput.keyboardInput = false;
            _chatInput.caretPosition = _chatInput.text.Length;
        }

        private void OnFillImageItem(int index, GObject obj)
        {
            var gif = LiveDataChat.PresetGifs[index];
            // Each preset GIF is requested from the session's provider and bound to the item's
            // icon loader.
            var resource = _imageProvider.RequireImage(gif.src);
            TextureUpdateRegister register = new TextureUpdateRegister();
            var loader = obj.asCom.GetChild("icon").asLoader;
            register.Register(loader, resource);
            resource.Touch();
        }

        private void OnClickImageItem(EventContext context)
        {
            if (_chatEmojisPopup.visible)
            {
                _chatEmojisPopup.visible = false;
                _facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[] { false, _chatEmojisPopup });
            }

            if (!CheckBeforeSend())
                return;
            // Stamped before the index lookup, so the interval starts even when no GIF is found.
            _lastSendTime = Time.realtimeSinceStartup;

            // imagesList is not virtual, so a child's index equals its index in PresetGifs; -1
            // means the clicked object is not a child of the list.
            var index = _imageList.GetChildIndex((GObject) context.data);
            if (-1 == index) return;

            var gif = LiveDataChat.PresetGifs[index];
            // Unlike text messages, data carries the GIF's name, id and src. The message is still
            // sent as MsgType.Text.
            var content = new JsonData
            {
                ["author"] = "me",
                ["type"] = "image",
                ["data"] = new JsonData
                {
                    ["name"] = gif.name,
                    ["id"] = gif.id,
                    ["src"] = gif.src
                },
                ["name"] = _appProxy.UserInfo?.nickname,
                ["avatar"] = string.IsNullOrEmpty(_appProxy.UserInfo.childAvatar) ? _appProxy.DefaultHeadIcon : _appProxy.UserInfo.childAvatar
            };
            var extra = new JsonData
            {
                ["math"] = 0
            };
            LivePlayerManager.Instance.SendLiveMsg(Common.ConversationType.Chatroom, Common.MsgType.Text, extra, content.ToJson(), false);

            var props = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).BuildLiveTrackProperties();
            props["message_type"] = "image";
            // Unlike SendLiveMsg, there is no try/catch here, so a failing send skips tracking and
            // the exception propagates.
            SensorsDataAPI.Track("coding_live_message", props);
        }
    }
}

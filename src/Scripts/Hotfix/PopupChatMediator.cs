/*
 * Runs a full-screen live-room chat popup. It passes chat users, silence, ban and list refreshes
 * to a LiveChatModule, and while the panel is closed it shows at most three short-lived bubbles
 * for new messages. OnCreate wires the UI children, OnRegister resets state and subscribes to the
 * per-frame update, and OnRemove unsubscribes. _chatHistory records messages already seen so
 * UpdateChatBubble can pick out new ones, and _chatBubbleData backs the bubble list through its
 * provider and renderer callbacks. Opening or closing the panel plays a transition and sends one
 * toggle notification per entry in chatObjects.
 */
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using FairyGUI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using Common;
using Scripts.Application;

namespace Scripts.Hotfix
{
	[View("PopupLiveChat.Main")]
	public class PopupChatMediator : VeryMediator
    {
		/// <summary>
		/// Notification names this mediator handles; each one has a branch in HandleNotification.
		/// </summary>
		private static readonly string[] notificationInterests = new[] {
			ApplicationKey.EVENT_LIVE_ROOM_UPDATE_CHATUSERS,
            ApplicationKey.EVENT_LIVE_ROOM_UPDATE_CHATLIST,
            ApplicationKey.EVENT_LIVE_ROOM_UPDATE_CHATSILENCE,
            ApplicationKey.EVENT_LIVE_ROOT_CHAT_BANNED,
            ApplicationKey.EVENT_LIVE_ROOM_SHOWPOPUPCHATLIST,
            ApplicationKey.EVENT_LIVE_ROOM_HIDEPOPUPCHAT,
            ApplicationKey.EVENT_LIVE_ROOM_INIT_CHATLIST,
            ApplicationKey.EVENT_LIVE_ROOM_LEAVE,
            ApplicationKey.EVT_LIVE_COURSE_SET_STAGE_VIEW_ENABLE,
            ApplicationKey.EVT_LIVE_COURSE_START_QUIZ,
            ApplicationKey.EVT_LIVE_COURSE_STOP_QUIZ,
			ApplicationKey.EVT_QUICK_HAND_UP_STATUS_CHANGE,
		};

        public override string MediatorName => "PopupChatMediator";
		
		private PopupWindow Window => ViewComponent as PopupWindow;

		private LiveChatModule _chatModule;
        private GComponent _chatComponent;
		private GObject _chatBg;
		private Controller _typeCtrl;
        private Controller _showBigQuickCtrl;
		private GList _chatBubbleList;
		private List<ChatInfo> _chatHistory;
		private List<BubbleData> _chatBubbleData;
		private GGroup _emojiNode;
        /// <summary>
        /// Holds the chat component, the background and the close button, the objects reported in
        /// toggle notifications when the panel opens or closes.
        /// </summary>
        List<GObject> chatObjects = new List<GObject>();


		private Transition _showChatAnim;
		private Transition _hideChatAnim;

		/// <summary>
		/// Background height captured in OnCreate; OnUpdate only ever shrinks the background from
		/// this value.
		/// </summary>
		private float _originHeight;
        /// <summary>
        /// Set by OnRegister when it receives more than one argument; while true, UpdateChatBubble
        /// shows no bubbles.
        /// </summary>
        private bool m_is_replay;
		
		public override string[] ListNotificationInterests()
		{
			return notificationInterests;
		}
		
		/// <summary>
		/// Each branch casts the body to the type it expects, so a body of another type throws
		/// InvalidCastException.
		/// </summary>
		public override void HandleNotification(INotification notification)
		{
			if (notification.Name == ApplicationKey.EVENT_LIVE_ROOM_UPDATE_CHATUSERS)
			{
				_chatModule.UpdateChatUser((ChatUser[])notification.Body);
			}
			else if (notification.Name == ApplicationKey.EVENT_LIVE_ROOM_INIT_CHATLIST)
			{
				// Replaces the seen history with the current filtered messages without showing
				// bubbles, so messages already present are not treated as new later.
				var live_data = LivePlayerManager.Instance
					.GetLiveData<LiveDataChat>(MsgType.LIVE_DATA_TYPE_CHAT, true);
				
				_chatHistory.Clear();
				_chatHistory.AddRange(live_data.Chat.GetFilterContents());
			}
			else if (notification.Name == ApplicationKey.EVENT_LIVE_ROOM_UPDATE_CHATLIST)
			{
				_chatModule.RefreshChatList(false, LivePlayerManager.Instance
					.GetLiveData<LiveDataChat>(MsgType.LIVE_DATA_TYPE_CHAT, true));

				// The list is refreshed either way, but bubbles are only computed when the body is
				// true.
				bool update_chat = (bool)notification.Body;
				if (update_chat)
				{
					UpdateChatBubble();
				}
			}
			else if (notification.Name == ApplicationKey.EVENT_LIVE_ROOM_UPDATE_CHATSILENCE)
			{
				_chatModule.SetSilence((bool)notification.Body);
			}
			else if (notification.Name == ApplicationKey.EVENT_LIVE_ROOT_CHAT_BANNED)
			{
				_chatModule.SetChatBanned(true);
			}
			else if (notification.Name == ApplicationKey.EVENT_LIVE_ROOM_SHOWPOPUPCHATLIST)
			{
				_chatModule.RefreshChatList(true, LivePlayerManager.Instance
					.GetLiveData<LiveDataChat>(MsgType.LIVE_DATA_TYPE_CHAT, true));
				ShowChatWindow();
			}
			else if (notification.Name == ApplicationKey.EVENT_LIVE_ROOM_HIDEPOPUPCHAT)
			{
				var is_hide_immediately = (bool)notification.Body;
				if (is_hide_immediately)
				{
					Window.HideImmediately();
				}
				else
				{
					CloseChatWindow(false);
				}
			}
			else if (notification.Name == ApplicationKey.EVENT_LIVE_ROOM_LEAVE)
			{
				_chatModule.LiveEnd = true;
			}
			else if (notification.Name == ApplicationKey.EVT_LIVE_COURSE_SET_STAGE_VIEW_ENABLE)
			{
				bool enable = (bool)notification.Body;
				if (!enable) CloseChatWindow(false);
			}
			else if (notification.Name == ApplicationKey.EVT_LIVE_COURSE_START_QUIZ)
			{
				// Starting a quiz switches the big quick-emoji page off; OnRegister and
				// CloseChatWindow also set this page to false while isInQuizStatus is set.
				_showBigQuickCtrl.SetSelectedPage("false");
			}
			else if (notification.Name == ApplicationKey.EVT_LIVE_COURSE_STOP_QUIZ)
			{
				CloseChatWindow(false);
			}
			else if (notification.Name == ApplicationKey.EVT_QUICK_HAND_UP_STATUS_CHANGE)
			{
				RefreshWhenQuickHandUpStatusChange();
			}
		}

		/// <summary>
		/// The fields assigned here are used by OnRegister and by every handler, so this must run
		/// before them.
		/// </summary>
		public override void OnCreate()
        {
            Debug.Log("[PopupChatMediator]OnCreate");
            ViewComponent.MakeFullScreen();

            Window.onShowAnimation = win => 
            {
            };

            _typeCtrl = Window.contentPane.GetController("type");
            _showBigQuickCtrl = Window.contentPane.GetController("showBigQuick");

            var chat = Window.contentPane.GetChild("chat").asCom;
            _chatModule = new LiveChatModule(chat);
            _chatComponent = chat;
            chatObjects.Add(chat);
            
            _chatBg = Window.contentPane.GetChild("bg");
            // Captured before any keyboard adjustment, so it is the full height OnUpdate restores.
            _originHeight = _chatBg.height;
            chatObjects.Add(_chatBg);
            
            _chatBubbleList = Window.contentPane.GetChild("listChatBubble").asList;
            // The provider picks a text or image bubble resource per index, and the renderer then
            // fills that item from _chatBubbleData.
            _chatBubbleList.itemRenderer = OnFillChatBubble;
            _chatBubbleList.itemProvider = OnProvideBubbleItem;
            _chatBubbleList.onClickItem.Add(OnClickBubbleItem);

            _emojiNode = Window.contentPane.GetChild("emojiNode").asGroup;

            _showChatAnim = Window.contentPane.GetTransition("show");
            _hideChatAnim = Window.contentPane.GetTransition("hide");

            Window.contentPane.GetChild("layer").onClick.Add(OnCloseChatList);
            Window.contentPane.GetChild("btnClose").onClick.Add(OnCloseChatList);
            chatObjects.Add(Window.contentPane.GetChild("btnClose"));

            _chatBubbleData = new List<BubbleData>();
            _chatHistory = new List<ChatInfo>();

            InitBigBtnEmijos();
        }

        /// <summary>
        /// Wires buttons btnBigEmjio1 to btnBigEmjio6 and stops at the first missing one, so
        /// buttons after a gap are not wired.
        /// </summary>
        void InitBigBtnEmijos()
        {
            for (var i = 1; i <= 6; ++i)
            {
                var btn = Window.contentPane.GetChild($"btnBigEmjio{i}");
                if (btn == null) return ;
                // A per-iteration copy, so each closure sends its own number instead of the loop
                // variable's final value.
                var index = i;
                var btnEmoji = btn.asButton;

                // Set replaces any earlier handler, so running this again does not stack sends.
                btnEmoji.onClick.Set(()=>
                {
                    _chatModule.SendQuickEmijo(index);
                });
            }
        }

        public override void OnRegister(object[] args)
        {
            // args[0] picks the layout and any second argument marks replay, whatever its value.
            // For example {true} gives pad layout and live mode, and {false, x} gives normal
            // layout and replay.
            bool vertical = args.Length != 0 && (bool)args[0];
            if (args.Length > 1)
                m_is_replay = true;
            else
                m_is_replay = false;

            Window.contentPane.GetChild("chat").asCom.GetController("is_replay").selectedIndex =
                m_is_replay ? 1 : 0;

            _typeCtrl.SetSelectedPage(vertical ? "pad" : "normal");
            _chatModule.LiveEnd = false;
            _chatBubbleData.Clear();
            _chatHistory.Clear();
            
            _chatModule.Register();
            _chatBubbleList.numItems = 0;
            // Plays from totalDuration to the end, so the panel jumps straight to its hidden state
            // without animating.
            _hideChatAnim.Play(1, 0, _hideChatAnim.totalDuration, -1, null);

            AppProxy app_proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            // Quick buttons show only in adapted-small or big class lives that are not recordings
            // and not in a quiz; CloseChatWindow applies the same rule.
            if ((app_proxy.CurLiveClassInfo.isAdaptSmallClassLive || app_proxy.CurLiveClassInfo.isBigClassLive) && !app_proxy.CurLiveClassInfo.IsRecord && !app_proxy.isInQuizStatus)
            {
                _showBigQuickCtrl.SetSelectedPage("true");
            }
            else
            {
                _showBigQuickCtrl.SetSelectedPage("false");
            }

            // Paired with the removal in OnRemove; registering again without OnRemove would run
            // OnUpdate twice per frame.
            AppModule.onUpdate += OnUpdate;
            _chatModule.SetNoUserList(true, "对话列表");
            RefreshWhenQuickHandUpStatusChange();
        }

        public override void OnRemove()
        {
            AppModule.onUpdate -= OnUpdate;
            _chatModule.UnRegister();
        }

        /// <summary>
        /// While the chat is visible, shrinks the background so its bottom stays above the keyboard
        /// value. For example, with view height 1000 and a local keyboard y of 400, h3 is 600. With
        /// bg.y 100 and original height 700, h4 is 800, h5 is -200 and the height becomes 500.
        /// Min(0, …) means it never grows past the original.
        /// </summary>
        void OnUpdate()
        {
            try
            {
                if (_chatComponent.visible)
                {
                    KeyboardHeightDetector.Update();
                    var h1 = KeyboardHeightDetector.Value;

                    Vector2 pt = ViewComponent.GlobalToLocal(new Vector2(0, h1));
                    float h2 = pt.y;
                    float h3 = ViewComponent.height - h2;
                    float h4 = _chatBg.y + _originHeight;
                    float h5 = Mathf.Min(0, h3 - h4);
                    _chatBg.height = _originHeight + h5;
                }
                else
                {
                    _chatBg.height = _originHeight;
                }
            }
            catch (System.Exception e)
            {
                HotLog.Debug("[PopupChatMediator]OnUpdate error=" + e);
            }
        }

        /// <summary>
        /// Scans the current messages from the end for the last one already in _chatHistory;
        /// everything after it is new. With history {A,B} and current {A,B,C,D}, index is 1 and C
        /// and D are added. If none match, or the history is empty, index stays -1 and every
        /// current message counts as new.
        /// </summary>
        void UpdateChatBubble()
		{
            if (m_is_replay)
                return;

			var live_data = LivePlayerManager.Instance
				.GetLiveData<LiveDataChat>(MsgType.LIVE_DATA_TYPE_CHAT, true);

			var currentHistory = live_data.Chat.GetFilterContents();
			if (currentHistory.Count == 0)
			{
				return;
			}

			var index = -1;
			if (_chatHistory.Count > 0)
			{
				for (var i = currentHistory.Count - 1; i >= 0; --i)
				{
					// List.Contains compares with ChatInfo's Equals, so matching depends on how
					// ChatInfo defines equality.
					if (_chatHistory.Contains(currentHistory[i]))
					{
						index = i;
						break;
					}
				}
			}

			bool newMsg = false;

			for (var i = index + 1; i < currentHistory.Count; ++i)
			{
				_chatHistory.Add(currentHistory[i]);
				// Drops the oldest bubble so at most three are kept.
				if (_chatBubbleData.Count == 3)
				{
					_chatBubbleData.RemoveAt(0);
				}
				// The timestamp lets OnFillChatBubble fade each bubble five seconds after it
				// arrived, even when it is redrawn later.
				_chatBubbleData.Add(new BubbleData { time = Time.time, info = currentHistory[i] });
				newMsg = true;
			}

			// History and bubble data are updated even when bubbles are not allowed; only the list
			// rebuild is skipped.
			if (newMsg && IsBubbleAllowed())
			{
				// The children are pooled and recreated first, so UpdateListHeight measures the
				// new items.
				_chatBubbleList.RemoveChildrenToPool();
				_chatBubbleList.numItems = _chatBubbleData.Count;
				UpdateListHeight();

				var index2 = _chatBubbleData.Count - 1;
				if (index2 >= 0)
				{
					// The last index is the newest bubble, the only one that plays its entry
					// transition.
					_chatBubbleList.GetChildAt(index2).asCom.GetTransition("show").Play();
				}
			}
		}

		private bool IsBubbleAllowed()
		{
			if (UnityEngine.Application.isMobilePlatform)
			{
				// On mobile platforms, bubbles are suppressed while the static webview flag on
				// LiveRoomSpecialBaseMediator is set.
				return !LiveRoomSpecialBaseMediator.m_webview_visible;
			}

			return true;
		}
		
		/// <summary>
		/// Fills an item by message kind: plain text, quick message or image. Any other type gets
		/// no content, only the fade set-up at the end.
		/// </summary>
		void OnFillChatBubble(int index, GObject obj)
		{
			var objCom = obj.asCom;

			var data = _chatBubbleData[index];
			if (data.info.type == "text" && !data.info.isQuickMsg)
            {
				var name = objCom.GetChild("name").asTextField;
				name.text = data.info.fromName;
                
                var msg = objCom.GetChild("msg").asRichTextField;
                msg.maxWidth = 324;
				msg.minWidth = (int)name.textWidth;
				msg.emojies = IMMainView.emojiDic;
                string content = data.info.text;
				// Texts of 40 or more characters are cut to 39 characters plus "...". For example,
				// a 45-character text becomes 42 characters.
				if (content.Length >= 40)
				{
					content = content.Substring(0, 39) + "...";
				}
                // Shows the text literally, with no UBB or HTML parsing.
                msg.UBBEnabled = false;
                msg.HtmlDisabled = true;
                msg.templateVars = null;
                msg.text = content;
			}
			else if (data.info.type == "text" && data.info.isQuickMsg)
			{
				var name = objCom.GetChild("name").asTextField;
				name.text = data.info.fromName;
                
                var image = objCom.GetChild("image").asCom;
				var resLoader = image.GetChild("image").asLoader;
                image.SetSize(60, 60);
                resLoader.fill = FillType.ScaleFree;
                var controller = image.GetController("loadingState");
                if(controller != null) controller.selectedIndex = 1;
                var controller2 = image.GetController("noDi");
                if(controller2 != null) controller2.selectedIndex = 1;
                // A pooled item may still carry a registration from an earlier image bubble; it is
                // removed before the texture is replaced.
                if (resLoader.data is TextureUpdateRegister)
                {
                    var register = resLoader.data as TextureUpdateRegister;
                    register.Unregister();
                }

                resLoader.texture = null;
				// A quick message's text is used as an asset name in the Main package; the texture
				// is cleared first.
				resLoader.texture = UIPackage.GetItemAsset("Main",data.info.text) as NTexture;
                resLoader.parent.data = "quickMsg";
			}
			else if (data.info.type == "image")
			{
				var name = objCom.GetChild("name").asTextField;
				name.text = data.info.fromName;
				
				var image = objCom.GetChild("image").asCom;
				var resLoader = image.GetChild("image").asLoader;

                image.SetSize(101, 101);
				resLoader.fill = FillType.Scale;

				// Requests the image named by the message text and registers the loader to receive
				// its texture.
				var res = _chatModule.ImageProvider.RequireImage(data.info.text);
				var respRegister = new TextureUpdateRegister();
                var controller = image.GetController("noDi");
                if(controller != null) controller.selectedIndex = 0;
                respRegister.Register(resLoader, res);
				res.Touch();

            }

			// A recycled item may still have a fade running from its last use; it is killed so it
			// cannot hide the new content.
			if (objCom.data != null)
			{
				var tween = objCom.data as GTweener;
				tween?.Kill();
				objCom.data = null;
			}

			// The delay is five seconds minus the bubble's age. A bubble 2 s old fades after 3 s;
			// Max only guards against a negative age. The fade lasts 0.25 s, then the item is
			// hidden.
			objCom.data = objCom.TweenFade(0, 0.25f)
				.SetDelay(5 - Mathf.Max(0, Time.time - data.time))
				.OnComplete(() =>
				{
					objCom.data = null;
					objCom.visible = false;
				});

			// Reset because an earlier fade may have left the recycled item hidden and
			// transparent.
			objCom.visible = true;
			objCom.alpha = 1;
		}

		string OnProvideBubbleItem(int index)
		{
			var data = _chatBubbleData[index];
			// Quick messages use the image bubble whatever their type.
			if (data.info.type == "image" || data.info.isQuickMsg)
			{
				return "ui://Main/LiveChatBubbleImage";
			}
			
			return "ui://Main/LiveChatBubbleText";
		}

		void OnClickBubbleItem(EventContext context)
		{
			ShowChatWindow();
		}

		/// <summary>
		/// Hides the big quick buttons while the panel is open and tells listeners that each chat
		/// object is now showing.
		/// </summary>
		void ShowChatWindow()
		{
			_showChatAnim.Play();
			_showBigQuickCtrl.SetSelectedPage("false");

            for (var i = 0; i < chatObjects.Count; ++i)
            {
                Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[]
                {
                    true,
                    chatObjects[i],
                });
            }
		}

		/// <summary>
		/// Reseeds _chatHistory with every current message, so messages that arrived while the
		/// panel was open are not shown as bubbles after it closes. With anim, the toggle
		/// notifications wait for the hide transition to finish; without it, the transition jumps
		/// to its end and they are sent at once.
		/// </summary>
		void CloseChatWindow(bool anim=true)
		{
            AppProxy app_proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            if ((app_proxy.CurLiveClassInfo.isAdaptSmallClassLive || app_proxy.CurLiveClassInfo.isBigClassLive) && !app_proxy.CurLiveClassInfo.IsRecord && !app_proxy.isInQuizStatus)
            {
                _showBigQuickCtrl.SetSelectedPage("true");
            }
            else
            {
                _showBigQuickCtrl.SetSelectedPage("false");
            }

            var live_data = LivePlayerManager.Instance
					.GetLiveData<LiveDataChat>(MsgType.LIVE_DATA_TYPE_CHAT, true);

			_chatBubbleData.Clear();
			_chatHistory.Clear();
			_chatHistory.AddRange(live_data.Chat.GetFilterContents());
			_chatBubbleList.numItems = 0;

			UpdateListHeight();

			if (anim)
			{
				_hideChatAnim.Play(() =>
				{
                    for (var i = 0; i < chatObjects.Count; ++i)
                    {
                        Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[]
                        {
                            false,
                            chatObjects[i],
                        });
                    }
				});
			}
			else
			{
				// Start and end are both totalDuration, so the panel is placed in its hidden state
				// instantly.
				_hideChatAnim.Play(1, 0, _hideChatAnim.totalDuration, _hideChatAnim.totalDuration, null);
                for (var i = 0; i < chatObjects.Count; ++i)
                {
                    Facade.SendNotificationImmediately("EVENT_LIVE_ROOM_TOGGLE_WINDOW", new object[]
                    {
                        false,
                        chatObjects[i],
                    });
                }
			}
		}

        void OnCloseChatList()
		{
			CloseChatWindow();
		}

		/// <summary>
		/// Sums the child heights plus the gaps between them. Three items of 40, 60 and 40 with a
		/// lineGap of 5 give 150. With no items the height is set to 0, which also keeps the gap
		/// term from going negative.
		/// </summary>
		void UpdateListHeight()
		{
			if (_chatBubbleList.numItems == 0)
			{
				_chatBubbleList.height = 0;
                return;
			}
			
			var height = 0f;
			for (var i = 0; i < _chatBubbleList.numItems; ++i)
            {
				// Maps each item index to its child index before reading its height.
				var index = _chatBubbleList.ItemIndexToChildIndex(i);
				var child = _chatBubbleList.GetChildAt(index);
				height += child.height;
			}

			height += (_chatBubbleList.numItems - 1) * _chatBubbleList.lineGap;
			_chatBubbleList.height = height;
		}

        /// <summary>
        /// During a quick hand-up the emoji node is hidden. The bubble list is made transparent
        /// during a hand-up or when the showBigQuick controller is at index 0.
        /// </summary>
        private void RefreshWhenQuickHandUpStatusChange()
        {
	        var liveData = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.LIVE_DATA_TYPE_ENGAGEMENT, true);
	        _emojiNode.visible = !liveData.QuickHandUpData.IsInHandUp;
	        _chatBubbleList.alpha = liveData.QuickHandUpData.IsInHandUp || _showBigQuickCtrl.selectedIndex == 0 ? 0 : 1;
        }
        
        /// <summary>
        /// Compares the screen's width-to-height ratio with 14/9 (1.5555556). 1440x1080 gives 1.33
        /// and returns true; 1920x1080 gives 1.78 and returns false.
        /// </summary>
        public static bool IsLessOrEqual14_9()
        {
	        var aspectRatio = Screen.width * 1.0f / Screen.height;
            return aspectRatio <= 1.5555556f;
        }
    }
}

/*
 * Shows the PC layout of a small-class replay and adds a chat panel to the shared base mediator.
 * Chat messages are in a virtual list. Each EVENT_LIVE_ROOM_UPDATE_CHATLIST notification copies
 * the filtered chat from LivePlayerManager into an array, sets the item count and scrolls to the
 * bottom. The list then asks OnProvideChatContentItem for a template per row and
 * OnFillChatContentItem to fill it. An ImageProvider, created on register and shut down on
 * removal, supplies pictures for image messages.
 */
using Common;
using DG.Tweening;
using FairyGUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PureMVC.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using static PureMVC.Patterns.Facade.Facade;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    [View("LiveReplaySmallClassPC.Main", ViewStackOrder=0)]
    public class LiveReplaySmallClassPCMediator : LiveReplaySmallClassMediator
    {
        public override string MediatorName => "LiveReplaySmallClassPCMediator";
        private GList m_chat_list;
        private ChatMsgFilterItem m_ChatMsgFilterItem;
        private ChatInfo[] _chatContents;
        private ImageProvider _imageProvider;
        /// <summary>
        /// The chat list and filter item are set up before base.OnCreate runs.
        /// </summary>
        public override void OnCreate()
        {
            m_chat_list = ViewComponent.GetChild("listChats").asList;
            m_chat_list.itemProvider = OnProvideChatContentItem;
            m_chat_list.itemRenderer = OnFillChatContentItem;
            m_chat_list.SetVirtual();

            m_ChatMsgFilterItem = new ChatMsgFilterItem();
            m_ChatMsgFilterItem.OnCreate(ViewComponent.GetChild("chatFilterItem").asCom);
            base.OnCreate();
        }

        public override void OnRegister(object[] args)
        {
            _imageProvider = new ImageProvider();
            base.OnRegister(args);
            // The filter item is entered but starts hidden.
            m_ChatMsgFilterItem.OnEnter();
            m_ChatMsgFilterItem.SetVisible(false);
        }

        /// <summary>
        /// The item count is zeroed before the array is dropped, so the list keeps no rows that
        /// index into it.
        /// </summary>
        public override void OnRemove()
        {
            _imageProvider.Shutdown();
            m_chat_list.numItems = 0;
            _chatContents = null;
            m_ChatMsgFilterItem.OnExit();
            base.OnRemove();
        }

        /// <summary>
        /// Own messages use the Right templates and others the Left ones, with the _image variant
        /// for image or quick messages; for example, another user's quick message maps to
        /// LiveChatItemLeft_image.
        /// </summary>
        private string OnProvideChatContentItem(int index)
        {
            var chatInfo = _chatContents[index];
            if(chatInfo.me)
            {
                return ((chatInfo.type == "image") || chatInfo.isQuickMsg)?
                    "ui://Main/LiveChatItemRight_image" : "ui://Main/LiveChatItemRight";
            }
            else
            {
                return ((chatInfo.type == "image") || chatInfo.isQuickMsg)?
                    "ui://Main/LiveChatItemLeft_image" : "ui://Main/LiveChatItemLeft";
            }
        }

        private void OnFillChatContentItem(int index, GObject obj)
        {
            var item = obj.asCom;
            var chatInfo = _chatContents[index];

            if(chatInfo.type == "text" && !chatInfo.isQuickMsg)
            {
                var msgItem = item.GetChild("msg").asRichTextField;
                // Own plain-text messages wrap at 220 and others at 182; with UBB and HTML off,
                // tags in the message are not interpreted, while emoji still map through emojiDic.
                msgItem.maxWidth = chatInfo.me ? 220 : 182;
                msgItem.emojies = IMMainView.emojiDic;
                msgItem.UBBEnabled = false;
                msgItem.HtmlDisabled = true;
                msgItem.templateVars = null;
                msgItem.text = chatInfo.text;
            }
            
            // A quick message's text is an asset name; its texture is taken from the Main package
            // and drawn at a fixed 60x60.
            if(chatInfo.type == "text" && chatInfo.isQuickMsg)
            {
                var image = item.GetChild("image").asLoader;
                image.fill = FillType.ScaleFree;
                image.SetSize(60, 60);
                var loadingstate = item.GetController("loadingState");
                if (loadingstate != null) loadingstate.selectedIndex = 1;

                // The virtual list reuses rows, so a register left on this loader by an earlier
                // image row is detached before the package texture is set.
                if (image.data is TextureUpdateRegister registry)
                {
                    registry.Unregister();
                }
                image.texture = UIPackage.GetItemAsset("Main" , chatInfo.text) as NTexture;
                image.parent.data = "quickMsg";
            }
            else if(chatInfo.type == "image")
            {
                var image = item.GetChild("image").asLoader;
                image.fill = FillType.Scale;
                image.SetSize(120, 120);

                // The text is used as the image key; the register binds the 120x120 loader to the
                // returned handle, and Touch is called on that handle.
                var showSync = _imageProvider.RequireImage(chatInfo.text);
                TextureUpdateRegister registry = new TextureUpdateRegister();
                registry.Register(image, showSync);
                showSync.Touch();
            }
            else
            {
                Scripts.Hotfix.HotLog.Error($"[LiveChatMediator]{"Unknown content type=" + chatInfo.type}" );
            }
            // Only other people's messages get an avatar, role badge and timestamped title.
            if (!chatInfo.me)
            {
                item.GetChild("title").asTextField.width = 200;
                item.GetChild("title").asTextField.autoSize = FairyGUI.AutoSizeType.Shrink;

                var chatTime = TimeUtil.TimeStampMillisecondsToDateTime(chatInfo.time);
                var nowTime = SystemUtil.GetLocalTime(DateTime.UtcNow);

                item.GetChild("avatar").icon = chatInfo.avatar;

                // roleType pages are 2 for admin and 3 for teacher. Any other role gets 0 during a
                // SaiShi class, and 1 for other types or when no class info is set.
                if (chatInfo.role == (int)LiveCheckJoinRoomRole.Admin)
                {
                    item.GetController("roleType").selectedIndex = 2;
                }
                else if(chatInfo.role == (int)LiveCheckJoinRoomRole.Teacher)
                {
                    item.GetController("roleType").selectedIndex = 3;
                }
                else
                {
                    if (LivePlayerManager.Instance.CurLiveClassInfo?.btype == eLiveType.SaiShi)
                        item.GetController("roleType").selectedIndex = 0;
                    else
                        item.GetController("roleType").selectedIndex = 1;
                }

                // When the day of month matches local today, the title shows only the time, e.g. a
                // message at 9:05 reads "<label> 09:05"; otherwise month/day is inserted before
                // the time.
                if (chatTime.Day == nowTime.Day)
                {
                    item.GetChild("title").asTextField.SetVar("varName", chatInfo.ChatLabel() + " " + chatTime.Hour.ToString("D2") + ":" + chatTime.Minute.ToString("D2")).FlushVars();
                }
                else
                {
                    item.GetChild("title").asTextField.SetVar("varName", chatInfo.ChatLabel() + " " + chatTime.Month.ToString("D2") + "/" + chatTime.Day.ToString("D2") + " " + chatTime.Hour.ToString("D2") + ":" + chatTime.Minute.ToString("D2")).FlushVars();
                }
            }
        }

        /// <summary>
        /// Built once for the type and shared by all instances: the base interests plus the extra
        /// names, without duplicates.
        /// </summary>
        private static string[] notificationInterestsMerged;
        private static readonly string[] notificationInterestsEx = new string[]{
            "EVENT_LIVE_ROOM_UPDATE_CHATLIST",
        };
        public override string[] ListNotificationInterests()
        {
            if(notificationInterestsMerged == null)
            {
                var merged = new List<string>(base.ListNotificationInterests());
                foreach (string name in notificationInterestsEx)
                {
                    if (merged.Contains(name))
                        continue;
                    merged.Add(name);
                }
                notificationInterestsMerged = merged.ToArray();
            }
            return notificationInterestsMerged;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVENT_LIVE_ROOM_UPDATE_CHATLIST":
                    var chatList = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(Common.MsgType.Chat);
                    var needScrollToBottom = true;

                    // The array is a snapshot, so row callbacks index a stable copy until the next
                    // update.
                    _chatContents = chatList.Chat.GetFilterContents().ToArray();
                    m_chat_list.numItems = _chatContents.Length;
                    if (needScrollToBottom)
                    {
                        m_chat_list.scrollPane.ScrollBottom();
                    }
                    break;
            }

            // Base handling runs for every notification, including the chat update.
            base.HandleNotification(notification);
        }

    }
}

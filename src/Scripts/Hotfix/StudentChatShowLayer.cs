/*
 * Mirrors the show-case chat list as StudentChatShowItem cards laid over the stage. Refresh
 * compares the list with the current items: it recycles items whose ids are gone, repositions
 * items that remain, and creates new ones from a pool. ChangeItemSizeAndPos maps each entry's
 * stage coordinates onto the letterboxed area of the "screen1" loader's texture. A change
 * notification repositions one item and raises it; add, delete and clear notifications re-run
 * Refresh. OnEnter creates the ImageProvider that all items share, and OnExit recycles the items
 * before shutting the provider down.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;
using VeryFS.Framework.Runtime.MVC;
using System.Linq;
using Common;
using NativePlatformPlugin;

namespace Scripts.Hotfix
{
    public class StudentChatShowLayer : UIBase
    {
        /// <summary>
        /// Only the first four names are acted on in HandleNotification; the last two are accepted
        /// and ignored.
        /// </summary>
        private static readonly string[] notificationInterests = new string[] {
            "EVT_CHAT_SHOW_CHANGE",
            "EVT_CHAT_SHOW_ADD",
            "EVT_CHAT_SHOW_DELETE",
            "EVT_CHAT_SHOW_CLEAR",
            "EVT_STUDENT_CHAT_SHOW",
            "EVT_CHAT_SHOW_COUNT",
        };

        [UIName]
        private GLabel nameInfo;

        GLoader m_Loader;

        private StudentNameInfo m_NameInfo;

        private List<StudentChatShowItem> m_Items;

        private List<StudentChatShowItem> m_Pool;

        private AppProxy m_Proxy;
        private LiveDataShowCase m_ShowCaseData;

        private ImageProvider m_ImageProvider;

        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
            // The loader is looked up by name two levels up, at create time only. If either parent
            // is missing then, m_Loader stays null and ChangeItemSizeAndPos leaves every item at
            // its default size and position.
            if (Component.parent != null)
            {
                if (Component.parent.parent != null)
                {
                    m_Loader = Component.parent.parent.GetChild("screen1").asLoader;
                }
            }
            m_NameInfo = new StudentNameInfo();
            // Passing true to OnEnter below turns on the tooltip's touch-outside auto-hide.
            m_NameInfo.OnCreate(nameInfo);
            m_Items = new List<StudentChatShowItem>();
            m_Pool = new List<StudentChatShowItem>();
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);
            m_NameInfo.OnEnter(true);
            m_NameInfo.SetVisible(false, false);
            m_Proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_ShowCaseData = LivePlayerManager.Instance.GetLiveData<LiveDataShowCase>(MsgType.ChatShare);
            // A new provider is made on each enter. It is handed to every item in Refresh and shut
            // down in OnExit after the items have unsubscribed.
            m_ImageProvider = new ImageProvider();
        }

        public override void OnExit()
        {
            base.OnExit();
            m_NameInfo.OnExit();
            RecycleAllItems();
            m_ImageProvider.Shutdown();
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            TimerSystem.Instance.ClearAll(this);
        }


        public override void Refresh(params object[] Datas)
        {
            base.Refresh(Datas);

            m_Proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_ShowCaseData = LivePlayerManager.Instance.GetLiveData<LiveDataShowCase>(MsgType.ChatShare);

            List<ChatShowData> chatShowDatas = m_ShowCaseData.ChatData.ChatShowDatas;

            bool flag;
            // Runs backwards because RecycleItem removes entries from m_Items while the loop runs.
            for (int i = m_Items.Count-1; i >= 0; i--)
            {
                flag = chatShowDatas.Find(item => item.id == m_Items[i].Data.id) == null;
                if (flag)
                {
                    RecycleItem(m_Items[i]);
                }
            }

            for (int i = 0; i < chatShowDatas.Count; i++)
            {
                ChatShowData data = chatShowDatas[i];
                // An existing item is only resized and moved here; its content is not refreshed.
                StudentChatShowItem item = m_Items.Find(showItem => showItem.Data.id == data.id);
                if (item != null)
                {
                    ChangeItemSizeAndPos(item);
                    continue;
                }

                // Masked entries are created only when an earlier chat resolves for their
                // timestamp. Otherwise they are skipped now and tried again on the next Refresh.
                // Unmasked entries are always created.
                flag=data.IsMaskChat()?m_ShowCaseData.ChatData.GetChatInfo30SecondAgo(data.timestamp)!=null:true;
                if (flag)
                {
                    item = CreateItem();
                    // The argument order must match the positional reads in
                    // StudentChatShowItem.Refresh.
                    item.Refresh(data, m_ImageProvider, new Action<StudentChatShowItem>(ItemHover));
                    ChangeItemSizeAndPos(item,true);
                }
            }
        }

        void ChangeItemSizeAndPos(StudentChatShowItem item,bool create=false)
        {
            if (m_Loader == null)
            {
                return;
            }
            float w = Component.width, h = Component.height;
            Vector2 startPos = Vector2.zero;

            // Fits the texture into the component while keeping its aspect ratio. For a 1600x900
            // component and a 1600x1200 texture, the ratio is 1.33, below 1.78, so h=900, w=1200
            // and startPos.x=200. A 2000x800 texture (ratio 2.5) gives w=1600, h=640 and
            // startPos.y=130.
            if (m_Loader.texture != null)
            {
                float contentRatio = (float)m_Loader.texture.width / m_Loader.texture.height;
                float curRatio = w / h;
                if (contentRatio >= curRatio)
                {
                    w = Component.width;
                    h = w / contentRatio;
                    startPos.y = (Component.height - h) / 2;
                    if (startPos.y < 0)
                    {
                        startPos.y = 0;
                    }
                }
                else
                {
                    h = Component.height;
                    w = h * contentRatio;
                    startPos.x = (Component.width - w) / 2;
                    if (startPos.x < 0)
                    {
                        startPos.x = 0;
                    }
                }
            }

            // Scales the entry's stage coordinates to the fitted area. With stageWidth 1920 and w
            // 1200, rW is 0.625, so x 960 becomes 600 + 200 = 800.
            float rW = w / item.Data.stageWidth;
            float rH = h / item.Data.stageHeight;
            float height = item.Data.height;

            // Masked image and quick-message cards use the fixed StudentChatShowItem.s_MaxHeight
            // of 248 instead of the height stored in the entry.
            if (item.Data.IsMaskChat())
            {
                if(item.ChatInfo != null && (item.ChatInfo.type== "image" || item.ChatInfo.isQuickMsg))
                {
                    height = StudentChatShowItem.s_MaxHeight;
                }
            }
            // The scaled height never drops below 145. For example, 200 × 0.625 = 125 is raised to
            // 145.
            item.Component.size = new Vector2(item.Data.width * rW, Mathf.Max(height*rH,145));
            item.Component.position = new Vector2(item.Data.x * rW + startPos.x, item.Data.y * rH + startPos.y);
        }

        StudentChatShowItem CreateItem()
        {
            StudentChatShowItem item = null;
            if (m_Pool.Count > 0)
            {
                // Pooled items are taken from the end of the list. Their components were never
                // removed from Component, so only newly built items need AddChild.
                item = m_Pool[^1];
                m_Pool.RemoveAt(m_Pool.Count - 1);
            }
            else
            {
                GObject go = UIPackage.CreateObject("Main", "ChatShowItem");
                Component.AddChild(go);
                item = new StudentChatShowItem();
                item.OnCreate(go.asCom);
            }
            m_Items.Add(item);
            // Every created or reused item is moved to the top of the display order.
            Component.SetChildIndex(item.Component, Component.numChildren - 1);
            item.OnEnter();
            return item;
        }

        void RecycleItem(StudentChatShowItem item)
        {
            // The item's component stays a child of Component, so CreateItem can reuse it later
            // without adding it again.
            m_Items.Remove(item);
            item.OnExit();
            m_Pool.Add(item);
        }

        void RecycleAllItems()
        {
            for (int i = m_Items.Count-1; i >= 0; i--)
            {
                RecycleItem(m_Items[i]);
            }
        }

        void ItemHover(StudentChatShowItem item)
        {
            // Passing the item as the target means touches on the card itself do not auto-hide the
            // tooltip.
            m_NameInfo.SetVisible(true, false);
            GComponent itemCom = item.Component;
            if (item.ChatInfo != null)
            {
                m_NameInfo.RefreshContent(item.ChatInfo.text, itemCom);
            }
            // The tooltip is placed 20 px inside the card's bottom-right corner and raised above
            // all the cards.
            Vector3 position = new Vector3(itemCom.x + itemCom.width - 20, itemCom.y + itemCom.height - 20, 0);
            Component.SetChildIndex(m_NameInfo.Component, Component.numChildren - 1);
            m_NameInfo.Component.SetPosition(position.x, position.y, position.z);
        }

        public string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public void HandleNotification(INotification notification)
        {
            bool hasShowData;
            switch (notification.Name)
            {
                case "EVT_CHAT_SHOW_CHANGE":
                    // Bodies that are null or not a ChatShowData are ignored.
                    hasShowData = notification.Body!=null?(notification.Body as ChatShowData)!=null:false;
                    if (hasShowData)
                    {
                        ChatShowData data = notification.Body as ChatShowData;
                        for (int i = m_Items.Count-1; i >= 0; i--)
                        {
                            // The first item with a matching id is repositioned and brought to the
                            // front, and the loop stops there.
                            if (m_Items[i].Data.id == data.id)
                            {
                                ChangeItemSizeAndPos(m_Items[i]);
                                Component.SetChildIndex(m_Items[i].Component, Component.numChildren - 1);
                                break;
                            }
                        }
                    }
                    break;
                case "EVT_CHAT_SHOW_ADD":
                case "EVT_CHAT_SHOW_DELETE":
                case "EVT_CHAT_SHOW_CLEAR":
                    Refresh();
                    break;
                case "EVT_STUDENT_CHAT_SHOW":
                    break;
                case "EVT_CHAT_SHOW_COUNT":
                    break;
            }
        }
    }
}

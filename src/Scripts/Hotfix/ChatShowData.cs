/*
 * Holds the chat items shown in a live showcase area and keeps them in step with server messages.
 * ChatShowData is one displayed item parsed from JSON: its kind ("chat" or "maskchat"), the chat
 * message it shows and its on-stage rectangle. LiveShowCaseChatData owns the list of these items.
 * It applies incremental updates selected by a "status" field, or replaces the whole list from a
 * heartbeat snapshot. After each change it sends a VeryFacade notification so views can redraw.
 * Lookups separate the two kinds by their type string and match an item back to a chat message by
 * sender and message id.
 */
using System.Collections.Generic;
using LitJson;
using Common;
using VeryFS.Framework.App;
using SensorsAnalytics;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One displayed showcase item; the same instance is created for "add" and later updated in
    /// place by "change" payloads.
    /// </summary>
    public class ChatShowData
    {
        public string type;
        public string id;
        public ChatInfo chatInfo;
        public string chatUserId;
        public string chatMsgId; 
        public float x;
        public float y;
        public float width;
        public float height;
        public float stageWidth;
        public float stageHeight;
        public long timestamp;
        /// <summary>
        /// Exact, case-sensitive comparison; any type other than "maskchat" counts as not masked.
        /// </summary>
        public bool IsMaskChat()
        {
            return type == "maskchat";
        }

        /// <summary>
        /// Each section is guarded by ContainsKey, so a partial payload (such as a "change"
        /// carrying only "position") leaves the other fields as they were.
        /// </summary>
        public void UpdateData(JsonData data)
        {
            if (data.ContainsKey("type"))
            {
                type = data.ReadString("type", "");
            }

            if (data.ContainsKey("id"))
            {
                id = data.ReadString("id", "");
            }

            if (data.ContainsKey("info"))
            {
                JsonData info = data["info"];
                if (info != null)
                { 
                    if(info.ContainsKey("chatMsgText"))
                    {
                        chatInfo = new ChatInfo();
                        // The "chatMsgText" value is itself JSON text, so it is converted to a
                        // string and parsed a second time before ChatInfo.OnCreate builds the
                        // message.
                        LitJson.JsonData JD = LitJson.JsonMapper.ToObject(info["chatMsgText"].ToString());
                        chatInfo = ChatInfo.OnCreate(JD);
                    }
                    // These two are read whenever "info" exists, with "" as the fallback, while
                    // timestamp below is only touched when its own key is present.
                    chatUserId = info.ReadString("chatMsgUser", "");
                    chatMsgId = info.ReadString("chatMsgId", "");
                    if(info.ContainsKey("clickTimestamp"))
                    {
                        timestamp = info.ReadLong("clickTimestamp", 0);
                    }
                }
            }

            // Any missing coordinate falls back to 0; the stage size is stored alongside the
            // rectangle the position was measured against.
            if (data.ContainsKey("position"))
            {
                JsonData info = data["position"];
                x = info.ReadFloat("x", 0f);
                y = info.ReadFloat("y", 0f);
                width = info.ReadFloat("width", 0f);
                height = info.ReadFloat("height", 0f);
                stageWidth = info.ReadFloat("stageWidth", 0f);
                stageHeight = info.ReadFloat("stageHeight", 0f);
            }
        }
    }

    /// <summary>
    /// Owns the showcase list and applies server updates to it; every mutation is followed by an
    /// immediate notification.
    /// </summary>
    public class LiveShowCaseChatData
    {
        /// <summary>
        /// Both kinds live in one list in arrival order; only UpdateData and
        /// UpdateStateDataByHeartbeat change it.
        /// </summary>
        public List<ChatShowData> ChatShowDatas { get; private set; }
        /// <summary>
        /// Set only by a payload with no "status" that carries "num"; it is not derived from the
        /// list size.
        /// </summary>
        public int ShowCount { get; private set; }
        public const int MaxShowCount = 30; // 一个展示区能够显示的最大聊天数量

        public LiveShowCaseChatData()
        {
            ChatShowDatas = new List<ChatShowData>();
        }

        public List<ChatShowData> GetChatShowDatas()
        {
            // FindAll builds a new list on every call, so callers may keep or change it without
            // touching ChatShowDatas.
            return ChatShowDatas.FindAll((item) => { return item.type == "chat"; });
        }

        public ChatShowData GetMaskChatShowData()
        {
            // Returns the first mask item in list order, or null when none is on stage.
            return ChatShowDatas.Find((item) => { return item.type == "maskchat"; });
        }

        /// <summary>
        /// Linear scan matching sender (from) and message id; returns null when no item shows that
        /// message, and needs a non-null chatInfo.
        /// </summary>
        public ChatShowData GetChatShowDataByChatInfo(ChatInfo chatInfo)
        {
            for(int i = 0; i < ChatShowDatas.Count; i++)
            {
                ChatShowData chatShowData = ChatShowDatas[i];
                if (chatShowData.chatUserId == chatInfo.from && chatShowData.chatMsgId == chatInfo.msgId)
                {
                    return chatShowData;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the chat history newest-first and returns the latest own message (me) sent within
        /// 30 seconds before millisecond that is not already on stage. Example: millisecond 100000
        /// and info.time 75000 give during 25000, so it qualifies; info.time 60000 gives 40000 and
        /// is skipped; a time after millisecond gives a negative value and is skipped. Returns null
        /// when nothing matches.
        /// </summary>
        public ChatInfo GetChatInfo30SecondAgo(long millisecond)
        {
            LiveDataChat dataChat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(Common.MsgType.MsgTypeTextChat, true);
            List<ChatInfo> chats = dataChat.Chat.Contents;
            for(int i = chats.Count - 1; i >= 0; i--)
            {
                ChatInfo info = chats[i];
                if(info.me)
                {
                    long during =  millisecond - info.time;
                    if(during>= 0 && during <= 30000)
                    {
                        if(GetChatShowDataByChatInfo(info) == null)
                        {
                            ChatShowData chatShowData = GetChatShowDataByChatInfo(info);
                            if(chatShowData == null)
                            {
                                return info;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public void UpdateData(Msg msg, JsonData expand)
        {
            UnityEngine.Debug.LogFormat("LiveShowCaseChatData UpdateData {0}", expand.ToJson());
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            // A non-empty status selects the action; an empty one falls through to the "num" count
            // update.
            string status = expand.ReadString("status", "");
            if (!string.IsNullOrEmpty(status))
            {
                if (status == "add")
                {
                    // Items with any other type are ignored, ids are not checked for duplicates,
                    // and EVT_CHAT_SHOW_ADD fires once after the loop even when no item was added.
                    JsonData data = expand["list"];
                    if (data != null && data.IsArray)
                    {
                        for (int i = 0; i < data.Count; i++)
                        {
                            JsonData item = data[i];
                            string type = item.ReadString("type", "");
                            if (type == "chat" || type == "maskchat")
                            {
                                ChatShowData chatShowData = new ChatShowData();
                                chatShowData.UpdateData(item);
                                ChatShowDatas.Add(chatShowData);
                                var properties = appProxy.BuildLiveTrackProperties();
                                // Each added item is tracked on its own, with real chats and mask
                                // chats told apart.
                                properties["type_on_stage"] = type == "chat" ? "real_pl_on_stage" : "fake_pl_on_stage";
                                SensorsDataAPI.Track("st_video_on_stage", properties);
                            }
                        }

                        VeryFacade.Instance.SendNotificationImmediately("EVT_CHAT_SHOW_ADD");
                    }
                }
                else if (status == "change")
                { 
                    // Matches by "id" at the top level of expand, and then passes the whole expand
                    // to UpdateData, so fields on the same level are applied directly.
                    ChatShowData chatShowData = ChatShowDatas.Find((item) => { return item.id == expand.ReadString("id", ""); });
                    if (chatShowData != null)
                    {
                        chatShowData.UpdateData(expand);
                        VeryFacade.Instance.SendNotificationImmediately("EVT_CHAT_SHOW_CHANGE", chatShowData);
                    }
                }
                else if (status == "del")
                {
                    if (expand.ContainsKey("ids"))
                    {
                        JsonData idsData = expand["ids"];
                        if(idsData.IsArray)
                        {
                            for(int i = 0; i < idsData.Count; i++)
                            {
                                // RemoveAll drops every item with that id; EVT_CHAT_SHOW_DELETE is
                                // sent after the loop even when nothing matched.
                                string id = idsData[i].ToString();
                                ChatShowDatas.RemoveAll((item) => { return item.id == id; });
                            }
                            VeryFacade.Instance.SendNotificationImmediately("EVT_CHAT_SHOW_DELETE");
                        }
                    }
                }
                else if (status == "clear")
                {
                    ChatShowDatas.Clear();
                    VeryFacade.Instance.SendNotificationImmediately("EVT_CHAT_SHOW_CLEAR");
                }
                else if (status == "show")
                {
                    VeryFacade.Instance.SendNotificationImmediately("EVT_STUDENT_CHAT_SHOW");
                }
            }
            else
            {
                if (expand.ContainsKey("num"))
                {
                    ShowCount = expand.ReadInt("num", 0);
                    VeryFacade.Instance.SendNotificationImmediately("EVT_CHAT_SHOW_COUNT");
                }
            }
        }

        /// <summary>
        /// Replaces the list with the heartbeat snapshot. The list is cleared first, so a missing
        /// or non-array "list" leaves it empty and sends no notification. Unlike "add", no tracking
        /// event is recorded.
        /// </summary>
        public void UpdateStateDataByHeartbeat(Msg msg, JsonData expand)
        {
            UnityEngine.Debug.LogFormat("LiveShowCaseChatData UpdateStateDataByHeartbeat {0}", expand.ToJson());
            ChatShowDatas.Clear();
            JsonData dataArr = expand["list"];
            if (dataArr != null && dataArr.IsArray)
            {
                for (int i = 0; i < dataArr.Count; i++)
                {
                    JsonData item = dataArr[i];
                    string type = item.ReadString("type", "");
                    if (type == "chat" || type == "maskchat")
                    {
                        ChatShowData chatShowData = new ChatShowData();
                        chatShowData.UpdateData(item);
                        ChatShowDatas.Add(chatShowData);
                    }
                }
                VeryFacade.Instance.SendNotificationImmediately("EVT_CHAT_SHOW_ADD");
            }
        }
    }
}

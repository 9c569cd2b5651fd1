/*
 * Keeps the client-side chat state for a live class: message records, timed gift entries and
 * per-user praise totals. ChatInfo is built either from a network Msg plus an expand JSON object
 * or from a looped-back JSON object, and ToJson writes that second layout back, with the message
 * body stored as a JSON string under "msgText". LivePlayerChat holds the raw messages and applies
 * a viewer-chosen filter that is saved in PlayerPrefs per liveId. Gifts are kept in arrival order
 * with strictly increasing local timestamps and expire 15 seconds after their own timestamp. The
 * filter only takes effect once InitFilterType finds a non-empty liveId, which both the FilterType
 * getter and GetFilterContents try on every call.
 */
using System.Collections.Generic;
using Common;
using LitJson;
using UnityEngine;
using UnityEngine.Video;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using SensorsAnalytics;

namespace Scripts.Hotfix
{
    public class ChatUser
    {
        public long id;
        public string nickName;
        public string avatar;

        public byte role;

        public ChatUser()
        {
        }

        public ChatUser(long id, string name)
        {
            this.id = id;
            this.nickName = name;
        }
    }

    public class ChatInfo
    {
        /// <summary>
        /// True only when the sender id equals the current user id and the sender role equals the
        /// current live role, so the same account in another role is not treated as self.
        /// </summary>
        public bool me;
        public string from;
        public string fromName;

        public string avatar;

        /// <summary>
        /// GetFilterContents compares this against a cutoff taken from
        /// TimeUtil.GetTimestampMillisecond, so it is read in that unit.
        /// </summary>
        public long time;

        public string type;

        /// <summary>
        /// Holds the message text for plain messages, but the "src" value for image or quick
        /// messages.
        /// </summary>
        public string text;

        public long version;

        public byte role;

        public string groupId;
        public string msgId;

        public string ChatLabel()
        {
            return fromName;
        }

        /// <summary>
        /// Sender fields come from msg and version from expand; MsgText is parsed as JSON shaped
        /// like {type, data:{text, isQuickMsg, src}}, and text is read first and then replaced by
        /// src for images or quick messages.
        /// </summary>
        public static ChatInfo OnCreate(Msg msg, JsonData expand)
        {
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var chat = new ChatInfo();
            chat.avatar = msg.Avatar;
            chat.avatar = AppProxy.AvatarAddSuffix(chat.avatar);
            chat.from = msg.From;
            chat.fromName = msg.NickName;
            chat.time = msg.Time;
            chat.version = expand.ReadLong("version");
            chat.role = (byte) msg.Role;
            chat.me = chat.from == appProxy.UserId.ToString() &&
                      chat.role == (byte) appProxy.CurLiveClassInfo.LiveRole;

            JsonData jsonData = JsonMapper.ToObject(msg.MsgText);
            chat.type = jsonData.ReadString("type");
            chat.text = jsonData["data"].ReadString("text");
            chat.isQuickMsg = jsonData["data"].ReadBool("isQuickMsg");
            if (chat.type == "image" || chat.isQuickMsg)
            {
                chat.text = jsonData["data"].ReadString("src");
            }

            chat.groupId = msg.Group;
            chat.msgId = msg.MsgId;
            return chat;
        }

        //当前玩家发消息 回环
        public static ChatInfo OnCreate(JsonData content)
        {
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var chat = new ChatInfo();
            if (content.ContainsKey("msgText"))
            {
                JsonData jsonData = JsonMapper.ToObject(content.ReadString("msgText"));
                chat.type = jsonData.ReadString("type");
                chat.text = jsonData["data"].ReadString("text");
                chat.isQuickMsg = jsonData["data"].ReadBool("isQuickMsg");
                if (chat.type == "image" || chat.isQuickMsg)
                {
                    chat.text = jsonData["data"].ReadString("src");
                }
            }

            chat.avatar = content.ReadString("avatar");
            chat.avatar = AppProxy.AvatarAddSuffix(chat.avatar);
            chat.from = content.ReadString("from");
            chat.fromName = content.ReadString("nickName");
            chat.time = content.ReadLong("time");
            chat.version = content.ReadLong("version");
            chat.role = (byte) content.ReadInt("role");
            chat.me = chat.from == appProxy.UserId.ToString() &&
                      chat.role == (byte) appProxy.CurLiveClassInfo.LiveRole;

            if (content.ContainsKey("groupId")) chat.groupId = content.ReadString("groupId");
            if (content.ContainsKey("msgId")) chat.msgId = content.ReadString("msgId");
            return chat;
        }

        /// <summary>
        /// Writes the layout the JSON overload of OnCreate reads; for example an image with text
        /// "a.png" gives data {text:"a.png", isQuickMsg:false, src:"a.png"}.
        /// </summary>
        public static JsonData ToJson(ChatInfo info)
        {
            JsonData jsonData = new JsonData();
            jsonData["avatar"] = info.avatar;
            jsonData["from"] = info.from;
            jsonData["nickName"] = info.fromName;
            jsonData["time"] = info.time;
            jsonData["version"] = info.version;
            jsonData["role"] = (int) info.role;

            JsonData type = new JsonData();
            type["type"] = info.type;

            JsonData text = new JsonData();
            text["text"] = info.text;
            text["isQuickMsg"] = info.isQuickMsg;
            if (info.type == "image" || info.isQuickMsg)
            {
                text["src"] = info.text;
            }

            // For a quick message text holds the src, so the readable text is looked up in
            // QuickEmijoSrcToText by that src and written back under "text".
            if (info.isQuickMsg)
            {
                text["text"] = LiveDataChat.QuickEmijoSrcToText[info.text];
            }

            type["data"] = text;
            // Stored as a serialized string rather than a nested object, because OnCreate reads it
            // with ReadString and parses it again.
            jsonData["msgText"] = type.ToJson();

            if (!string.IsNullOrEmpty(info.groupId))
            {
                jsonData["groupId"] = info.groupId;
            }

            if (!string.IsNullOrEmpty(info.msgId))
            {
                jsonData["msgId"] = info.msgId;
            }

            return jsonData;
        }

        public bool isQuickMsg = false;
    }

    public class GiftInfo
    {
        public string msgId;
        public long msgTime;
        public int count;

        public long time;

        /// <summary>
        /// Remaining lifetime in seconds; with time 100, now 110 gives 15 - 10 = 5, and now 116
        /// gives -1, which CheckGiftInfoValid treats as expired (&lt;= 0).
        /// </summary>
        public int Indate()
        {
            return (int) (s_OutOfDate - (TimeUtil.GetTimestampSecond() - time));
        }

        private static int s_OutOfDate = 15;
    }

    public class PraiseInfo
    {
        public static int PraiseForCoinNum = 5;
        public static int MaxPraiseNum;
        public string UserId;
        public int CoinNum;
        public int PraiseNum;
    }

    public class LivePlayerChat
    {
        private ChatMsgFilterType m_FilterType;
        /// <summary>
        /// Messages whose time is below this value are dropped by GetFilterContents; 0 keeps
        /// everything.
        /// </summary>
        private long m_LastSetFilterTypeTime;
        /// <summary>
        /// Set only once a non-empty liveId is found, so InitFilterType retries until then.
        /// </summary>
        private bool m_FilterTypeInited;

        public bool IsBanned => IsAllBanned || IsSelfBanned;

        /// <summary>
        /// 是否全体禁言
        /// </summary>
        public bool IsAllBanned { get; private set; }

        /// <summary>
        /// 是否被老师禁言
        /// </summary>
        public bool IsSelfBanned { get; private set; }

        public ChatMsgFilterType FilterType
        {
            get
            {
                InitFilterType();
                return m_FilterType;
            }
            private set
            {
                m_FilterType = value;
            }
        }

        /// <summary>
        /// GetFilterContents assumes this is ordered oldest first with ascending time.
        /// </summary>
        public readonly List<ChatInfo> Contents = new List<ChatInfo>();
        /// <summary>
        /// Reused buffer: every GetFilterContents call returns this same list instance and
        /// overwrites its contents.
        /// </summary>
        readonly List<ChatInfo> m_FilterContents = new List<ChatInfo>();
        public readonly List<ChatUser> Users = new List<ChatUser>();
        public readonly List<GiftInfo> GiftInfos = new List<GiftInfo>();
        public readonly List<string> GotGiftIds = new List<string>();
        public readonly Dictionary<string, PraiseInfo> PraiseInfos = new Dictionary<string, PraiseInfo>();

        /// <summary>
        /// The filter type, its cutoff time and the init flag are left as they are.
        /// </summary>
        public void Clear()
        {
            Contents.Clear();
            Users.Clear();
            GiftInfos.Clear();
            GotGiftIds.Clear();
            PraiseInfos.Clear();
            IsAllBanned = false;
            IsSelfBanned = false;
        }

        /// <summary>
        /// 设置自己被禁言
        /// </summary>
        /// <param name="banned"></param>
        public void SetSelfBanned(bool banned)
        {
            IsSelfBanned = banned;
        }

        /// <summary>
        /// 设置全体禁言
        /// </summary>
        /// <param name="banned"></param>
        public void SetAllBanned(bool banned)
        {
            IsAllBanned = banned;
        }
        
        /// <summary>
        /// Restores the saved filter only when the saved liveId matches the current one; for
        /// recorded classes the cache is read as empty, which never equals the non-empty liveId, so
        /// recordings always start with All and no cutoff.
        /// </summary>
        public void InitFilterType()
        {
            if (m_FilterTypeInited) return;

            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            string liveId = appProxy.CurLiveClassInfo.liveId;
            if (string.IsNullOrEmpty(liveId)) return;

            m_FilterTypeInited = true;
            FilterType = ChatMsgFilterType.All;
            m_LastSetFilterTypeTime = 0;
            string cacheLiveId = appProxy.CurLiveClassInfo.IsRecord ? string.Empty :
                PlayerPrefs.GetString("ChatMsgFilterLiveId", string.Empty);
            if (liveId == cacheLiveId)
            {
                int filterType = PlayerPrefs.GetInt("ChatMsgFilterType", 0);
                FilterType = (ChatMsgFilterType)filterType;
                string filterTime = PlayerPrefs.GetString("ChatMsgFilterTime", string.Empty);
                if (string.IsNullOrEmpty(filterTime))
                {
                    m_LastSetFilterTypeTime = 0;
                }
                else
                {
                    // On a parse failure TryParse writes 0, which means no cutoff.
                    long.TryParse(filterTime, out m_LastSetFilterTypeTime);
                }
            }
        }

        /// <summary>
        /// 设置聊天信息过滤器
        /// </summary>
        /// <param name="filterType">过滤类型</param>
        public void SetFilterType(string liveId, ChatMsgFilterType filterType)
        {
            // All stores 0 so nothing is hidden; other filters store the current millisecond time,
            // so a switch to Teacher at 1,000,000 hides a message timed 999,999 and keeps later
            // ones.
            long lastTime = filterType == ChatMsgFilterType.All ? 0L : TimeUtil.GetTimestampMillisecond();
            PlayerPrefs.SetString("ChatMsgFilterLiveId",liveId);
            PlayerPrefs.SetInt("ChatMsgFilterType", (int)filterType);
            PlayerPrefs.SetString("ChatMsgFilterTime", lastTime.ToString());
            FilterType = filterType;
            m_LastSetFilterTypeTime = lastTime;
        }

        /// <summary>
        /// 获取当前过滤后的聊天内容，顺序为由老到新
        /// </summary>
        /// <returns></returns>
        public List<ChatInfo> GetFilterContents()
        {
            // Walks from newest to oldest so it can stop at the first message older than the
            // cutoff, then reverses to return oldest first.
            InitFilterType();
            m_FilterContents.Clear();
            bool add = false;
            for (int i = Contents.Count - 1; i >= 0; i--)
            {
                //如果消息已经过期，则当前消息到所有消息遍历结束都不需要
                if (Contents[i].time < m_LastSetFilterTypeTime)
                {
                    break;
                }
                add = false;
                if (FilterType == ChatMsgFilterType.All)
                {
                    add = true;
                }
                else if (FilterType == ChatMsgFilterType.Teacher)
                {
                    // Keeps the viewer's own messages and those whose role is 1 or 5.
                    add = Contents[i].me || Contents[i].role == 1 ||
                        Contents[i].role == 5;
                }
                else if (FilterType == ChatMsgFilterType.Nothing)
                {
                    // Keeps only the viewer's own messages.
                    add = Contents[i].me;
                }
                if (add)
                {
                    m_FilterContents.Add(Contents[i]);
                }
            }

            m_FilterContents.Reverse();
            return m_FilterContents;
        }

        /// <summary>
        /// Returns null and adds nothing when an entry with the same msgId already exists.
        /// </summary>
        public GiftInfo AddGiftInfo(string msgId, long msgTime, int count)
        {
            if (GiftInfos.Find(item => item.msgId == msgId) == null)
            {
                var info = new GiftInfo();
                info.msgId = msgId;
                info.msgTime = msgTime;
                info.count = count;
                long curTime = TimeUtil.GetTimestampSecond();
                if (GiftInfos.Count > 0)
                {
                    var lastCoinInfoTime = GiftInfos[GiftInfos.Count - 1].time;
                    // Forces strictly increasing times; if the last entry has time 200 and now is
                    // 200, the new entry gets 201, so gifts expire in the order they arrived.
                    if (curTime <= lastCoinInfoTime)
                    {
                        curTime = lastCoinInfoTime + 1;
                    }
                }

                info.time = curTime;
                GiftInfos.Add(info);
                return info;
            }

            return null;
        }

        public void RemoveGiftInfo(GiftInfo info)
        {
            GiftInfos.Remove(info);
        }

        public void RemoveGiftInfo(string msgId)
        {
            GiftInfo info = GetGiftInfo(msgId);
            if (info != null)
                GiftInfos.Remove(info);
        }

        public GiftInfo GetGiftInfo(string msgId)
        {
            var item = GiftInfos.Find(giftInfo => giftInfo.msgId == msgId);
            return item;
        }

        public bool GiftIsGot(string msgId)
        {
            bool isGot = GotGiftIds.Contains(msgId);
            return isGot;
        }

        /// <summary>
        /// Removes at most one expired entry per call, the first one found, and reports its count
        /// to analytics before stopping.
        /// </summary>
        void CheckGiftInfoValid()
        {
            for (int i = 0; i < GiftInfos.Count; i++)
            {
                if (GiftInfos[i].Indate() <= 0)
                {
                    GiftInfo gi = GiftInfos[i];
                    GiftInfos.RemoveAt(i);
                    AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                    var trackProperties = appProxy.BuildLiveTrackProperties();
                    trackProperties["obtained_amount"] = gi.count;
                    SensorsDataAPI.Track("coding_live_hongbao_end", trackProperties);
                    break;
                }
            }
        }

        /// <summary>
        /// Prunes first, then returns the oldest remaining gift, or null when none remain.
        /// </summary>
        public GiftInfo GetCurGiftInfo()
        {
            CheckGiftInfoValid();
            if (GiftInfos.Count > 0)
                return GiftInfos[0];
            return null;
        }

        public GiftInfo GetLastestGiftInfo()
        {
            if (GiftInfos.Count > 0)
                return GiftInfos[GiftInfos.Count - 1];
            return null;
        }

        /// <summary>
        /// Returns null for an unknown user id.
        /// </summary>
        public PraiseInfo GetUserPraiseInfo(string _id)
        {
            if (PraiseInfos.ContainsKey(_id))
                return PraiseInfos[_id];
            else
                return null;
        }

        public void AddUserPraiseInfo(LitJson.JsonData _data)
        {
            var info = new PraiseInfo();
            info.UserId = _data.ReadString("userId");
            info.CoinNum = _data.ReadInt("coin");
            info.PraiseNum = _data.ReadInt("praise");
            // Dictionary.Add throws ArgumentException when the same userId is added twice.
            PraiseInfos.Add(info.UserId, info);
        }
    }
}

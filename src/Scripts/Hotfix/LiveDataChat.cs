/*
 * Holds a live room's chat list and keeps it in step with incoming messages. A heartbeat with a
 * changed version replaces the whole list from its chats array, and any other message adds a
 * single entry parsed from its JSON text. Entries are deduplicated by version, the list is
 * re-sorted by version whenever it changes, and facade notifications tell the UI to refresh.
 * Replay messages take a separate path that adds entries without sorting or notifying. Static
 * tables hold the preset GIFs and quick-emoji mappings, along with a tracking call for quick-emoji
 * clicks.
 */
using System;
using System.Collections.Generic;
using Common;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class LiveDataChat : LiveDataBase
    {
        /// <summary>
        /// Preset GIF stickers. AddTestChatMessage picks one at random for its image messages, and
        /// the chosen src becomes the chat text.
        /// </summary>
        public static readonly GifItem[] PresetGifs = new[]
        {
            new GifItem()
            {
                name = "加油",
                id = "refuel",
                src = "//img.example/live-front/static/media/refuel.bb5ef48b.gif"
            },
            new GifItem()
            {
                name = "好棒",
                id = "cool",
                src = "//img.example/live-front/static/media/cool.76d94ff4.gif"
            },
            new GifItem()
            {
                name = "信心",
                id = "faith",
                src = "//img.example/live-front/static/media/faith.b6360aa7.gif"
            },
            new GifItem()
            {
                name = "有趣",
                id = "funTime",
                src = "//img.example/live-front/static/media/funTime.ac5ce0f1.gif"
            },
            new GifItem()
            {
                name = "点赞",
                id = "giveAlike",
                src = "//img.example/live-front/static/media/giveALike.6108fe29.gif"
            },
            new GifItem()
            {
                name = "鼓掌",
                id = "handleClap",
                src = "//img.example/live-front/static/media/handClap.dfab9c53.gif"
            },
            new GifItem()
            {
                name = "休息一下",
                id = "rest",
                src = "//img.example/live-front/static/media/rest.f2a076d0.gif"
            },
            new GifItem()
            {
                name = "吃饭",
                id = "rice",
                src = "//img.example/live-front/static/media/rice.b775b8c4.gif"
            }
        };

        /// <summary>
        /// Index 0 holds an empty string, so indices 1 to 6 line up with emoji1 to emoji6.
        /// QuickEmijoText follows the same layout.
        /// </summary>
        public static readonly string[] QuickEmijoSrc = new[]
        {
            "","emoji1", "emoji2", "emoji3", "emoji4", "emoji5", "emoji6"
        };

        public static readonly string[] QuickEmijoText = new[]
        {
            "", "1", "2", "赞", "耶", "ok", "go"
        };
        
        /// <summary>
        /// Maps the same source-to-text pairs as the two arrays above, without the empty slot.
        /// </summary>
        public static readonly Dictionary<string, string> QuickEmijoSrcToText =new Dictionary<string, string>
        {
            {"emoji1","1"},
            {"emoji2","2"},
            {"emoji3","赞"},
            {"emoji4","耶"},
            {"emoji5","ok"},
            {"emoji6","go"},
        };

        /// <summary>
        /// Tracks a quick_interact_click event using the app's common tracking properties, with the
        /// clicked index added under button_type.
        /// </summary>
        public static void SendQuickEmijoSensorEvent(int index)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var properties = appProxy.BuildCommonTrackProperties(false);
            properties["button_type"] = index;
            SensorsAnalytics.SensorsDataAPI.Track("quick_interact_click", properties);
        }
        /// <summary>
        /// Every add path ends in AddChatMessage(ChatInfo), which rejects an entry whose version is
        /// already in Contents.
        /// </summary>
        public readonly LivePlayerChat Chat = new LivePlayerChat();
        /// <summary>
        /// Version of the last heartbeat whose chats array was applied. It starts at -1, so the
        /// first heartbeat with a chats array and any other version rebuilds the list.
        /// </summary>
        private long _chatHeartbeatVersion = -1;

        public LiveDataChat()
        {
        }

        public LiveDataChat(string _version) : base(_version)
        {
        }

        public static int s_DaBanXiaoZuSendChatIntervalSecond = 5;
        public static int s_DefaultSendChatIntervalSecond = 3;

        private static int testVersion = 0;

        public void AddTestChatMessage()
        {
            UnityEngine.Debug.Log("[LiveDataChat]AddTestChatMessage");
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            string[] texts = new string[] { "很少的", "很多的是不是就是说吧你说吧我说什么呢就是这样的可能会有很长的文本", "..." };
            // The next test version is one past the version of the last entry, or 0 for an empty
            // list. For example, if the last entry has version 7, the message gets version 8 and
            // the text texts[8 % 3] followed by 8.
            testVersion = Chat.Contents.Count <= 0 ? 0 : (int)(Chat.Contents[Chat.Contents.Count - 1].version + 1);

            ChatInfo info = new ChatInfo
            {
                text = string.Format("{0}{1}", texts[testVersion % texts.Length], testVersion),
                type = "text",
                version = testVersion,
                avatar = !string.IsNullOrEmpty(_appProxy.UserInfo.childAvatar) ? _appProxy.UserInfo.childAvatar : _appProxy.DefaultHeadIcon
            };

            // Every third version (0, 3, 6, ...) is replaced by an image message whose text is a
            // random preset GIF src.
            if (testVersion % 3 == 0)
            {
                info = new ChatInfo
                {
                    type = "image",
                    text = PresetGifs[UnityEngine.Random.Range(0, PresetGifs.Length)].src,
                    version = testVersion,
                    avatar = !string.IsNullOrEmpty(_appProxy.UserInfo.childAvatar) ? _appProxy.UserInfo.childAvatar : _appProxy.DefaultHeadIcon
                };
            }
            testVersion++;

            // Only a newly added entry triggers the sort and the chat-list update; a duplicate
            // version is just logged.
            if (AddChatMessage(info))
            {
                UnityEngine.Debug.Log("[LiveDataChat]AddTestChatMessage 1");
                // The shared static Facade is assigned here, before it is used on the next lines.
                Facade = VeryFacade.Instance;
                Chat.Contents.Sort((x, y) => x.version.CompareTo(y.version));
                Facade.SendNotification("EVENT_LIVE_ROOM_UPDATE_CHATLIST", true);
            } else
            {
                UnityEngine.Debug.Log("[LiveDataChat]AddTestChatMessage 2");
            }
        }

        /// <summary>
        /// Resets the version string to "0" and the heartbeat version to -1, so the next heartbeat
        /// with chats rebuilds the list. It then empties the chat and the base expand data.
        /// </summary>
        public override void Clear()
        {
            Version = "0";
            _chatHeartbeatVersion = -1;
            this.Chat.Clear();
            base.Clear();
        }

        /// <summary>
        /// A heartbeat can only rebuild the list, and only when it carries a chats array and a
        /// version that differs from the last one applied. Any other message type adds one entry,
        /// using the version from the expand data.
        /// </summary>
        public override void UpdateLiveData(Msg _msg, JsonData _expand)
        {
            if (_expand == null)
            {
                return;
            }

            bool needChangeData = false;
            if (_msg.MsgType == MsgType.HEART_BEAT)
            {
                if (_expand.ContainsKey("chats"))
                {
                    var heartVersion = _expand.ReadLong("version");
                    // An unchanged heartbeat version means the list is already current, so nothing
                    // is parsed again.
                    if (heartVersion != _chatHeartbeatVersion)
                    {
                        var jContents = _expand["chats"];
                        // The heartbeat version is recorded only when chats is an array, so a
                        // heartbeat with a non-array chats value leaves the next one free to
                        // rebuild.
                        if (jContents.IsArray)
                        {
                            _chatHeartbeatVersion = heartVersion;
                            Version = string.Format("{0}", heartVersion);
                            // The list is cleared before entries are added back. Entries that fail
                            // to parse are logged and skipped, and the update still goes out even
                            // if no entry was added.
                            this.Chat.Contents.Clear();
                            needChangeData = true;

                            for (int i = 0; i < jContents.Count; i++)
                            {
                                // Each element goes to AddChatMessage(JsonData), which reads that
                                // element's own version field.
                                AddChatMessage(jContents[i]);
                            }
                            //发送聊天列表全部更新事件
                            Facade.SendNotification("EVENT_LIVE_ROOM_INIT_CHATLIST");
                        }
                    }
                }
            }
            else
            {
                var version = _expand.ReadLong("version");
                Version = string.Format("{0}", version);
                // needChangeData is true only if the message parsed and its version was new.
                needChangeData = AddChatMessage(_msg, version);
            }

            if(needChangeData)
            {
                // Sorting by version makes the display order independent of arrival order; for
                // example, versions 5, 3, 4 become 3, 4, 5.
                Chat.Contents.Sort((x, y) => x.version.CompareTo(y.version));
                //需要更新数据
                Facade.SendNotification("EVENT_LIVE_ROOM_UPDATE_CHATLIST", true);
            }

            base.UpdateLiveData(_msg, _expand);
        }

        /// <summary>
        /// Replay path: it sets Version and adds the entry, but neither sorts the list nor sends a
        /// notification here.
        /// </summary>
        public void UpdateLiveDataForReplay(Msg _msg, JsonData _expand)
        {
            if (_expand == null)
            {
                return;
            }

            var version = _expand.ReadLong("version");
            Version = string.Format("{0}", version);
            
            AddChatMessage(_msg, version);

            base.UpdateLiveData(_msg, _expand);
        }

        /// <summary>
        /// Only error code 1104 is handled, by sending the chat-banned notification; all other
        /// codes are ignored.
        /// </summary>
        public override void OnErrorMsg(JsonData _json)
        {
            int errcode = _json.ReadInt("errcode");
            if (errcode == 1104)
            {
                Facade.SendNotification("EVENT_LIVE_ROOT_CHAT_BANNED");
            }
        }

        /// <summary>
        /// Deduplicates by version alone, so a second entry with an existing version is dropped
        /// even if its content differs. The check is a linear scan of the list.
        /// </summary>
        private bool AddChatMessage(ChatInfo info)
        {
            if (Chat.Contents.Exists(x => x.version == info.version))
            {
                return false;
            }
            else
            {
                Chat.Contents.Add(info);
                return true;
            }
        }

        /// <summary>
        /// Builds an entry from a live message: sender fields come from the message, and type and
        /// text come from the JSON in MsgText. Any exception, such as invalid JSON or a missing
        /// data object, is logged and reported as not added.
        /// </summary>
        private bool AddChatMessage(Msg msg, long version)
        {
            try
            {
                ChatInfo info = new ChatInfo();
                info.avatar = msg.Avatar;
                info.from = msg.From;
                info.fromName = msg.NickName;
                info.time = msg.Time;
                info.version = version;
                info.role = (byte)msg.Role;
                // An entry counts as the local user's only when the sender id equals the current
                // user id and the role byte is 2.
                info.me = info.from == _appProxy.UserId.ToString() && info.role == 2;

                info.msgId = msg.MsgId;

                var jContent = JsonMapper.ToObject(msg.MsgText);
                info.type = jContent.ReadString("type");
                info.text = jContent["data"].ReadString("text");
                info.isQuickMsg = jContent["data"].ReadBool("isQuickMsg");
                // Image and quick messages carry their content in data.src, which then replaces
                // the text.
                if (info.type == "image" || info.isQuickMsg) 
                {
                    info.text = jContent["data"].ReadString("src");
                }

                // When the message leaves the avatar empty, it falls back to the avatar field in
                // the message JSON. If it is still empty and the role is 1, a fixed UI package
                // icon is used.
                if (string.IsNullOrEmpty(info.avatar))
                {
                    info.avatar = jContent.ReadString("avatar");
                }

                if (string.IsNullOrEmpty(info.avatar))
                {
                    if (info.role == 1) info.avatar = "ui://oo1pc344gzdoay";//老师 仅用于补救异常消息
                }



                // The suffix is applied after all the fallbacks, so it also reaches avatars taken
                // from the JSON.
                info.avatar = AppProxy.AvatarAddSuffix(info.avatar);

                // An empty nickname likewise falls back to the name field in the message JSON.
                if (string.IsNullOrEmpty(info.fromName))
                {
                    info.fromName = jContent.ReadString("name");
                }
                var hasAdd = AddChatMessage(info);
                return hasAdd;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[LiveDataChat]AddChatMessage exception, e=" + e);
                return false;
            }
        }

        /// <summary>
        /// Builds an entry from one element of a heartbeat's chats array. Unlike the message path,
        /// msgText is optional here. Without it the entry has no type or text, and its avatar is
        /// kept exactly as read, without the suffix.
        /// </summary>
        private bool AddChatMessage(JsonData content)
        {

            try
            {
                ChatInfo info = new ChatInfo();
                info.avatar = content.ReadString("avatar");
                info.role = (byte)content.ReadInt("role");

                if (content.ContainsKey("msgText"))
                {
                    JsonData json = JsonMapper.ToObject(content.ReadString("msgText"));
                    info.type = json.ReadString("type");
                    info.text = json["data"].ReadString("text");
                    info.isQuickMsg = json["data"].ReadBool("isQuickMsg");
                    if (info.type == "image" || info.isQuickMsg)
                    {
                        info.text = json["data"].ReadString("src");
                    }

                    if (string.IsNullOrEmpty(info.avatar))
                    {
                        info.avatar = json.ReadString("avatar");
                    }

                    if (string.IsNullOrEmpty(info.avatar))
                    {
                        if (info.role == 1) info.avatar = "ui://oo1pc344gzdoay";//老师 仅用于补救异常消息
                    }

                    info.avatar = AppProxy.AvatarAddSuffix(info.avatar);
                }

                info.from = content.ReadString("from");

                info.fromName = content.ReadString("nickName");
                info.time = content.ReadLong("time");
                // Deduplication uses each chat's own version, not the heartbeat version.
                info.version = content.ReadLong("version");
                info.me = info.from == _appProxy.UserId.ToString() && info.role == 2;
                // msgId is optional in heartbeat elements; when it is absent, the field keeps its
                // default value.
                if (content.ContainsKey("msgId"))
                {
                    info.msgId = content.ReadString("msgId");
                }
                var hasAdd = AddChatMessage(info);
                return hasAdd;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[LiveDataChat]AddChatMessage exception, e=" + e);
                return false;
            }
        }
    }
}

/*
 * Keeps the chat room's member list in step with versioned server messages and reacts to side
 * signals carried in the same payloads. A teacher message with an unseen version sends a chat-list
 * delete request outside big classes, and sends ENTER again when the server reports this student
 * offline. Any other message can replace the whole member list, is passed on to the student
 * handler, and is checked for stream and notice signals. The member list lives in the shared
 * LiveDataChat instance fetched lazily from LivePlayerManager, and _lastVersion is the only state
 * kept between calls.
 */
using System;
using System.Linq;
using Common;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class LiveDataChatMembers : LiveDataBase
    {
        /// <summary>
        /// Cached on the first call; every member update writes into its Chat.Users list, so it
        /// must be resolved before any other step.
        /// </summary>
        private LiveDataChat _liveDataChat;
        /// <summary>
        /// Version of the last accepted non-teacher message. It starts at -1 so the first message
        /// with any other version counts as new. Only the non-teacher branch writes it, so teacher
        /// messages are compared against the last student-side version.
        /// </summary>
        private long _lastVersion = -1;

        public override void UpdateLiveData(Msg _msg, JsonData _expand)
        {
            if (_liveDataChat == null)
            {
                _liveDataChat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.CHAT);
            }

            // The chat cache is resolved before this check, so it is set even for empty payloads;
            // a null payload also skips base.UpdateLiveData.
            if (_expand == null)
            {
                return;
            }

            if (_msg.MsgType == MsgType.TEACHER)
            {
                long _serverTime = _expand.ReadLong("version");
                if (_lastVersion != _serverTime)
                {
                    //先发delall
                    if (!LivePlayerManager.Instance.CurLiveClassInfo.isBigClassLive)
                    {
                        JsonData jsonData = new JsonData();
                        jsonData["8"] = "0";
                        // Both flags must hold for isClassLive; its negation is passed as the last
                        // SendLiveMsg argument.
                        bool isClassLive = LivePlayerManager.Instance.CurLiveClassInfo.isRegularClassLive && LivePlayerManager.Instance.CurLiveClassInfo.isSmallClassLive;
                        LivePlayerManager.Instance.SendLiveMsg(ConversationType.CHATROOM, MsgType.DEL_CHAT_LIST, jsonData, "", false, "", false, !isClassLive);
                    }

                    if (_expand.ContainsKey("selfonline"))
                    {
                        int selfOnline = _expand.ReadInt("selfonline");
                        if (selfOnline == 0)
                        {
                            // 学生重连重新发ENTER
                            LivePlayerManager.Instance.SendEnterMsg();
                        }
                    }
                }
            }
            else
            {
                long _serverTime = _expand.ReadLong("version");
                // Computed before _lastVersion is overwritten below, so one message can count as
                // newer and also become the new baseline. Example: _lastVersion 5 and version 6
                // gives true, _lastVersion becomes 6, and a repeat of 6 is then ignored.
                bool hasNewerVersion = _serverTime != _lastVersion;
                if (_expand.ContainsKey("status") && (_expand.ReadString("status") == "ENTER"))
                {
                    //不采用，老师发批量留言ENTER，会导致用户列表错乱
                }
                else
                {
                    _lastVersion = _serverTime;
                }

                // The list is rebuilt only for a new version that carries users; a null or
                // non-array users value leaves the current list untouched.
                if (hasNewerVersion && _expand.ContainsKey("users"))
                {
                    JsonData users = _expand["users"];
                    if (users != null && users.IsArray)
                    {
                        // Cleared first so the payload fully replaces the list instead of merging
                        // with it.
                        _liveDataChat.Chat.Users.Clear();
                        for (int i = 0; i < users.Count; ++i)
                        {
                            AddChatUser(users[i]);
                        }

                        // The local user is appended with role 2 if the server list lacks them, so
                        // self is always listed; the avatar falls back to DefaultHeadIcon when
                        // childAvatar is empty.
                        if (_liveDataChat.Chat.Users.Find(x => x.id == _appProxy.UserId) == null)
                        {
                            AddChatUser(new ChatUser()
                            {
                                id = _appProxy.UserId,
                                nickName = _appProxy.UserInfo.nickname,
                                avatar = !string.IsNullOrEmpty(_appProxy.UserInfo.childAvatar) ? _appProxy.UserInfo.childAvatar : _appProxy.DefaultHeadIcon,
                                role = 2,
                            });
                        }

                        // Ascending by role. List.Sort is not stable, so members who share a role
                        // may not keep the payload's order.
                        _liveDataChat.Chat.Users.Sort((x, y) => { return x.role.CompareTo(y.role); });

                        // Subscribers receive an array copy rather than the live list.
                        Facade.SendNotification("EVENT_LIVE_ROOM_UPDATE_CHATUSERS", _liveDataChat.Chat.Users.ToArray());
                    }
                }

                //最后收到的msg包直接检查一下，不是界面直接索取
                // 加载完用户列表才收消息包
                if (hasNewerVersion && _expand.ContainsKey("users"))
                    LivePlayerManager.Instance.OnStudentMsg(_msg, _expand);
                else LivePlayerManager.Instance.OnStudentMsg(_msg, _expand);

                // allowStream is handled in addition to the normal student handling above, not
                // instead of it.
                if (_expand.ContainsKey("status") && (_expand.ReadString("status") == "allowStream"))
                    LivePlayerManager.Instance.OnRecNeedPushVideoStudentMsg(_msg, _expand);

                // Called for every non-teacher message; the method itself only reacts to DEL_CHAT.
                _checkSeverNoticeMsg(_msg, _expand);
            }
            base.UpdateLiveData(_msg, _expand);
        }

        /// <summary>
        /// Maps one server user object to a ChatUser, passing the avatar through AvatarAddSuffix.
        /// The result is always true because the overload below never refuses a user.
        /// </summary>
        private bool AddChatUser(JsonData content)
        {
            ChatUser user = new ChatUser();
            user.avatar = content.ReadString("avatar");
            user.avatar = AppProxy.AvatarAddSuffix(user.avatar);
            // A missing id reads as "0"; a non-numeric id fails TryParse and leaves user.id
            // unassigned instead of throwing.
            if (int.TryParse(content.ReadString("id", "0"), out int _id))
            {
                user.id = _id;
            }

            user.nickName = content.ReadString("nickName");
            // In an unchecked context the byte cast keeps only the low 8 bits, so role 258 becomes
            // 2.
            user.role = (byte)content.ReadInt("role");
            return AddChatUser(user);
        }

        /// <summary>
        /// Appends with no duplicate check, so the same id appears twice if the payload repeats it.
        /// </summary>
        private bool AddChatUser(ChatUser user)
        {
            _liveDataChat.Chat.Users.Add(user);
            return true;
        }

        /// <summary>
        /// Only a DEL_CHAT message with status notice and noticeType reEnterLive has any effect. It
        /// shows a tip whose callback raises EVENT_LIVE_ROOM_QUIT, so the quit happens only when
        /// the tip handler invokes that callback.
        /// </summary>
        private void _checkSeverNoticeMsg(Msg _msg, JsonData _expand)
        {
            if (_msg.MsgType == MsgType.DEL_CHAT)
            {
                if (_expand.ContainsKey("status"))
                {
                    string status = _expand.ReadString("status");
                    if (status == "notice")
                    {
                        string noticeType = _expand.ReadString("noticeType");
                        {
                            if (noticeType == "reEnterLive")
                            {
                                Action acttion = () =>
                                {
                                    VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("EVENT_LIVE_ROOM_QUIT");
                                }
                                ;
                                // The text and the quit action are packed together as an object
                                // array and sent without delay.
                                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately(
                                    "EVENT_LIVE_ROOM_TIPS", new object[] { "第三方直播服务异常，请重新进入直播间", acttion });
                            }
                        }
                    }
                }
            }
        }
    }
}

/*
 * Tracks the coins a student earns during a live class: teacher-dispatched gifts that must be
 * collected, praise rewards, red packets and exam boxes, plus the class-wide praise table. An
 * incoming message can update LiveCoin, the pending and collected gift sets in the shared
 * LiveDataChat, or the home profile's coin count, and then raises UI notifications and analytics
 * events. Dependencies are resolved lazily, which is why UpdateLiveData and OnErrorMsg both check
 * for them. ResetLastGift is driven from outside with a playback position and clears the duplicate
 * guard that AddGiftInfo relies on.
 */
using System;
using Common;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class LiveDataGiveGift : LiveDataBase
    {
        /// <summary>
        /// Shared chat state holding pending gifts, collected gift ids and per-user praise info;
        /// resolved on first use.
        /// </summary>
        private LiveDataChat m_LiveDataChat;
        private AppProxy m_AppProxy;
        private HomepageProxy m_HomeProxy;
        /// <summary>
        /// Home profile whose coin field is credited when a gift is collected. It is fetched
        /// together with m_HomeProxy, so it is looked up only once.
        /// </summary>
        private HomepageUserProfile m_Profile;
        /// <summary>
        /// Most recently added gift. AddGiftInfo refuses a second gift with the same msgId, and
        /// ResetLastGift clears this when the playback position leaves its window.
        /// </summary>
        public GiftInfo LastGift { get; set; }
        /// <summary>
        /// Coin total for the current class. The coinUpdate paths only ever raise it through
        /// Math.Max, while PRAISE_OPT overwrites it directly.
        /// </summary>
        public int LiveCoin { get; private set; }
        
        
        public override void UpdateLiveData(Msg _msg, JsonData _expand)
        {
            // A null payload ends processing before any dependency is resolved.
            if (_expand == null)
            {
                return;
            }

            if (m_LiveDataChat == null)
            {
                m_LiveDataChat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.CHAT);
            }

            if (m_AppProxy == null)
            {
                m_AppProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            }

            if (m_HomeProxy == null)
            {
                m_HomeProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
                m_Profile = m_HomeProxy.model.Get<HomepageUserProfile>();
            }

            if (_msg.MsgType == MsgType.PRAISE_OPT)
            {
                if (_expand.ContainsKey("coin"))
                {
                    // Taken as-is from the payload, so this is the one path that can lower
                    // LiveCoin.
                    LiveCoin = _expand.ReadInt("coin");
                    VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_COIN_UPDATE", null);
                }
            }

            //夸夸信息
            else if (_msg.MsgType == MsgType.GET_ALL_STUDENT_PRAISE_INFO_RESULT)
            {
                if (_expand.ContainsKey("praiseMaxCount"))
                {
                    // These values are static on PraiseInfo and shared by every student's entry;
                    // praiseCoin is read only when praiseMaxCount is present.
                    PraiseInfo.MaxPraiseNum = _expand.ReadInt("praiseMaxCount");
                    PraiseInfo.PraiseForCoinNum = _expand.ReadInt("praiseCoin");
                    var userList = _expand["userList"];
                    if (userList != null)
                    {
                        Debug.LogFormat("收到{0}个学生的金币", userList.IsArray ? (object)userList.Count : "null");
                        // Existing entries have their coin and praise values overwritten, and
                        // unknown users are added from the raw item so that late joiners appear in
                        // the table.
                        for (int i = 0; i < userList.Count; ++i)
                        {
                            JsonData _stuData = userList[i];
                            string userId = _stuData.ReadString("userId");
                            PraiseInfo info = m_LiveDataChat.Chat.GetUserPraiseInfo(userId);
                            if (info == null)
                            {
                                //新进入的学生数据
                                m_LiveDataChat.Chat.AddUserPraiseInfo(_stuData);
                            }
                            else
                            {
                                info.CoinNum = _stuData.ReadInt("coin");
                                info.PraiseNum = _stuData.ReadInt("praise");
                            }
                        }

                        VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_PRAISE_UPDATE");
                    }
                }
            }

            // Checked for every message type, after the branches above and independently of them.
            if (_expand.ContainsKey("status"))
            {
                string status = _expand.ReadString("status");
                // liveId is compared with the current class below so that totals from another
                // class never raise LiveCoin.
                string liveId = _expand.ReadString("liveId");
                if (status == "dispatch")
                {
                    bool modifiedGift = false;
                    if (_expand.ContainsKey("coin"))
                    {
                        int coin = _expand.ReadInt("coin");
                        // replay_pos and replay_offset both default to 0; with an offset of 0,
                        // AddGiftInfo skips the time window and treats the gift as active.
                        long posTime = 0;
                        if (_expand.ContainsKey("replay_pos"))
                        {
                            posTime = _expand.ReadLong("replay_pos");
                        }

                        long coinTime = 0;
                        if (_expand.ContainsKey("replay_offset"))
                        {
                            coinTime = _expand.ReadLong("replay_offset");
                        }

                        // With userIds present the gift is targeted, and only an entry equal to
                        // this user's id adds it; without the field every recipient takes it.
                        if (_expand.ContainsKey("userIds"))
                        {
                            JsonData userIds = _expand["userIds"];
                            if (userIds != null && userIds.IsArray)
                            {
                                for (int j = 0; j < userIds.Count; j++)
                                {
                                    string userId3 = userIds[j].ToString();
                                    if (userId3 == m_AppProxy.UserId.ToString())
                                    {
                                        // Each match overwrites modifiedGift, and a repeated id is
                                        // stopped by the LastGift check. The start event is
                                        // tracked on every match, even when nothing was added.
                                        modifiedGift = AddGiftInfo(_msg.MsgId, posTime, coinTime, coin);
                                        var properties2 = m_AppProxy.BuildLiveTrackProperties();
                                        properties2["receive_amount"] = coin;
                                        SensorsAnalytics.SensorsDataAPI.Track("coding_live_hongbao_start", properties2);
                                    }
                                }
                            }
                        }
                        else
                        {
                            modifiedGift = AddGiftInfo(_msg.MsgId, posTime, coinTime, coin);
                            var properties2 = m_AppProxy.BuildLiveTrackProperties();
                            properties2["receive_amount"] = coin;
                            SensorsAnalytics.SensorsDataAPI.Track("coding_live_hongbao_start", properties2);
                        }

                        // EVT_RECEIVE_GIFT fires only when a gift was actually stored.
                        if (modifiedGift)
                        {
                            VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("EVT_RECEIVE_GIFT");
                        }
                    }
                }
                else if (status == "collect")
                {
                    if (_expand.ContainsKey("msgId"))
                    {
                        string msgId = _expand.ReadString("msgId");
                        // GotGiftIds stops the same gift from being credited twice if the collect
                        // message repeats.
                        if (!m_LiveDataChat.Chat.GotGiftIds.Contains(msgId))
                        {
                            GiftInfo info = m_LiveDataChat.Chat.GetGiftInfo(msgId);
                            if (info != null)
                            {
                                if (m_Profile != null)
                                {
                                    // Coins are credited only if the gift was still pending. An
                                    // unknown msgId is still marked as collected and reported with
                                    // an amount of 0.
                                    m_Profile.coin += info.count;
                                }
                            }

                            m_LiveDataChat.Chat.RemoveGiftInfo(msgId);
                            m_LiveDataChat.Chat.GotGiftIds.Add(msgId);
                            VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("EVT_GET_GIFT");
                            var properties2 = m_AppProxy.BuildLiveTrackProperties();
                            properties2["obtained_amount"] = info != null ? info.count : 0;
                            SensorsAnalytics.SensorsDataAPI.Track("coding_live_hongbao_end", properties2);
                        }
                    }
                }
                else if (status == "coinUpdate")
                {
                    // originType picks the payload: 1 reads praiseInfo, 2 reads redPacketInfo and
                    // 3 reads examBoxInfo. Any other value skips the switch but still triggers the
                    // refresh request at the end.
                    int originType = _expand.ReadInt("originType");
                    switch (originType)
                    {
                        case 1:
                        {
                            JsonData praiseInfo = _expand["praiseInfo"];
                            // With praiseAll set, the whole userList is walked for this user;
                            // otherwise the scene decides whether the list is searched or only its
                            // first item is read.
                            bool _praiseAll = praiseInfo.ReadBool("praiseAll");
                            JsonData coinList = praiseInfo["userList"];
                            bool inList = false;
                            if (_praiseAll)
                            {
                                Debug.LogFormat("收到{0}个学生的金币", coinList != null && coinList.IsArray ? (object)coinList.Count : "null");
                                // A null or empty list just skips the loop, and
                                // EVENT_LIVE_ROOM_UPDATE_STUDENT is still sent afterwards.
                                for (int i = 0; coinList != null && i < coinList.Count; i++)
                                {
                                    JsonData coinItem = coinList[i];
                                    string userId = coinItem.ReadString("userId");
                                    int coin = coinItem.ReadInt("coin");
                                    // t feeds LiveCoin through Math.Max, while coin is the amount
                                    // reported to tracking and in the praise notification.
                                    int coinNum = coinItem.ReadInt("t");

                                    if (userId == m_AppProxy.UserId.ToString())
                                    {
                                        inList = true;
                                        if (liveId == _appProxy.CurLiveClassInfo.liveId)
                                        {
                                            // Example: with LiveCoin at 30, t of 25 leaves it at
                                            // 30 and t of 40 raises it to 40, so updates arriving
                                            // out of order cannot lower the total.
                                            LiveCoin = Math.Max(LiveCoin, coinNum);
                                        }

                                        {
                                            //埋点-夸夸同学
                                            var properties = m_AppProxy.BuildLiveTrackProperties();
                                            properties["praise_type"] = "praise_all";
                                            SensorsAnalytics.SensorsDataAPI.Track("get_praise", properties);

                                            // up_amount is tracked only for a positive award,
                                            // while get_praise is tracked every time.
                                            if (coin > 0)
                                            {
                                                var properties2 = m_AppProxy.BuildLiveTrackProperties();
                                                properties2["obtained_amount"] = coin;
                                                SensorsAnalytics.SensorsDataAPI.Track("up_amount", properties2);
                                            }
                                        }

                                        VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_PRAISE_STUDENT", new object[] { LivePlayerManager.Instance.SelfStudentData, coin });
                                        VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_COIN_UPDATE");
                                    }
                                }

                                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_STUDENT");
                            }
                            else
                            {
                                // A missing scene reads as 0, which is outside 1-4 and so takes
                                // the path that reads only the first item.
                                int _scene = 0;
                                if (praiseInfo.ContainsKey("scene"))
                                {
                                    _scene = praiseInfo.ReadInt("scene");
                                }

                                const int type_code = 1;
                                const int type_homework = 2;
                                const int type_paper = 3;
                                const int type_activity = 4;
                                // 是否为一对多场景
                                if (_scene == type_code || _scene == type_homework || _scene == type_paper || _scene == type_activity)
                                {
                                    int coin = 0;
                                    int coinNum = 0;
                                    // Stops at the first entry for this user. If the user is
                                    // absent, coin and t stay 0 and nothing is raised.
                                    for (int i = 0; i < coinList.Count; i++)
                                    {
                                        JsonData coinItem = coinList[i];
                                        string userId = coinItem.ReadString("userId");
                                        if (userId == m_AppProxy.UserId.ToString())
                                        {
                                            inList = true;
                                            //金币数
                                            coin = coinItem.ReadInt("coin");
                                            coinNum = coinItem.ReadInt("t");
                                            break;
                                        }
                                    }

                                    //可能因为老师那边下发的时候，学生在不在线的原因，所以这里的数据可能不是最新的
                                    if (inList)
                                    {
                                        if (liveId == _appProxy.CurLiveClassInfo.liveId)
                                        {
                                            LiveCoin = Math.Max(LiveCoin, coinNum);
                                        }

                                        {
                                            //埋点-夸夸同学
                                            var properties = m_AppProxy.BuildLiveTrackProperties();
                                            properties["praise_type"] = "praise_single";
                                            SensorsAnalytics.SensorsDataAPI.Track("get_praise", properties);

                                            if (coin > 0)
                                            {
                                                var properties2 = m_AppProxy.BuildLiveTrackProperties();
                                                properties2["obtained_amount"] = coin;
                                                SensorsAnalytics.SensorsDataAPI.Track("up_amount", properties2);
                                            }
                                        }

                                        VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_PRAISE_STUDENT", new object[] { LivePlayerManager.Instance.SelfStudentData, coin });
                                        VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_COIN_UPDATE");
                                    }
                                }
                                else
                                {
                                    // Only the first entry is considered here. If it is this user
                                    // it is handled like the cases above; otherwise
                                    // EVENT_LIVE_ROOM_PRAISE_STUDENT is sent with that student's
                                    // data, but only if LivePlayerManager knows them.
                                    JsonData coinItem = coinList[0];
                                    string userId = coinItem.ReadString("userId");
                                    int coin = coinItem.ReadInt("coin");
                                    int coinNum = coinItem.ReadInt("t");

                                    if (userId == m_AppProxy.UserId.ToString())
                                    {
                                        inList = true;
                                        if (liveId == _appProxy.CurLiveClassInfo.liveId)
                                        {
                                            LiveCoin = Math.Max(LiveCoin, coinNum);
                                        }
                                        
                                        {
                                            //埋点-夸夸同学
                                            var properties = m_AppProxy.BuildLiveTrackProperties();
                                            properties["praise_type"] = "praise_single";
                                            SensorsAnalytics.SensorsDataAPI.Track("get_praise", properties);
                                    
                                            if (coin > 0)
                                            {
                                                var properties2 = m_AppProxy.BuildLiveTrackProperties();
                                                properties2["obtained_amount"] = coin;
                                                SensorsAnalytics.SensorsDataAPI.Track("up_amount", properties2);
                                            }
                                        }
                                        
                                        VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_PRAISE_STUDENT", new object[] { LivePlayerManager.Instance.SelfStudentData, coin });
                                        VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_COIN_UPDATE");
                                    }
                                    else
                                    {
                                        LiveStudentData _stuData = LivePlayerManager.Instance.GetStudentData(userId);
                                        if (_stuData != null) VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_PRAISE_STUDENT", new object[] { _stuData, coin });
                                    }
                                }
                            }

                            // accept_praise is tracked once per message when this user was found,
                            // with user_id left empty for praise-all.
                            if (inList)
                            {
                                var coinProperties = m_AppProxy.BuildLiveTrackProperties();
                                coinProperties["praise_type"] = _praiseAll ? "praise_all" : "praise_single";
                                coinProperties["user_id"] = _praiseAll ? string.Empty : _appProxy.UserId.ToString();
                                SensorsAnalytics.SensorsDataAPI.Track("accept_praise", coinProperties);
                            }

                            break;
                        }
                        case 2:
                        {
                            if (_expand.ContainsKey("redPacketInfo"))
                            {
                                // Red packets carry only the t value, which raises LiveCoin when
                                // the liveId matches; the coin update event is sent in either
                                // case.
                                int _coin = _expand["redPacketInfo"].ReadInt("t");
                                if (liveId == _appProxy.CurLiveClassInfo.liveId)
                                {
                                    LiveCoin = Math.Max(LiveCoin, _coin);
                                }

                                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_COIN_UPDATE");
                            }

                            break;
                        }
                        case 3:
                        {
                            if (_expand.ContainsKey("examBoxInfo"))
                            {
                                // Same handling as the red packet case, using examBoxInfo.
                                int _coin = _expand["examBoxInfo"].ReadInt("t");
                                if (liveId == _appProxy.CurLiveClassInfo.liveId)
                                {
                                    LiveCoin = Math.Max(LiveCoin, _coin);
                                }

                                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_COIN_UPDATE");
                            }

                            break;
                        }
                    }

                    //ui关闭，因为没跟ui通信，还是需要查服务器
                    LivePlayerManager.Instance.SendGetAllStudentPraiseMsg();
                }
            }
        }

        /// <summary>
        /// Handles error replies for gift requests. A reply without errcode is treated as a network
        /// failure and gets a one-button message box plus EVT_GET_GIFT_ERROR. Code 0, and any code
        /// other than 1104, is ignored.
        /// </summary>
        public override void OnErrorMsg(JsonData _json)
        {
            if (m_AppProxy == null)
            {
                // Resolved here as well, because an error can arrive before any UpdateLiveData
                // call.
                m_AppProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            }

            if (m_LiveDataChat == null)
            {
                m_LiveDataChat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.CHAT);
            }

            if (!_json.ContainsKey("errcode"))
            {
                VeryFS.Framework.Runtime.UIModule.MsgBoxMultiMian("网络错误", "网络出小差了\n请检查网络正常后重试", VeryFS.Framework.Runtime.MsgBoxType.OneButton, "networkError");
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("EVT_GET_GIFT_ERROR");
            }
            else
            {
                int _errorCode = _json.ReadInt("errcode");
                if (_errorCode != 0)
                {
                    switch (_errorCode)
                    {
                        case 1104:
                        {
                            VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("EVT_GIFT_HAS_GOT");
                            // The collected-id set is requested from the server only while nothing
                            // is cached, so later 1104 replies do not repeat the request.
                            if (m_LiveDataChat.Chat.GotGiftIds.Count <= 0)
                            {
                                m_AppProxy.RequestGotGiftInfo();
                            }

                            break;
                        }
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores a dispatched gift in the shared chat state when it is inside its time window and
        /// is not a repeat of LastGift. With coinTime above 0, the gift is active only while
        /// coinTime &lt;= posTime &lt;= coinTime + 60000: for coinTime 100000, posTime 130000 is
        /// accepted but 170000 and 90000 are rejected. Returns true only if Chat.AddGiftInfo
        /// returned a gift, which then becomes LastGift.
        /// </summary>
        private bool AddGiftInfo(string msgId, long posTime, long coinTime, int coin)
        {
            bool active = true;
            if (coinTime > 0)
            {
                active = posTime >= coinTime && !(posTime > coinTime + 60 * 1000);
            }

            // Only the latest gift is compared, so an older msgId arriving again is not caught by
            // this check.
            bool duplicated = LastGift != null && LastGift.msgId == msgId;
            if (active && !duplicated)
            {
                GiftInfo info = m_LiveDataChat.Chat.AddGiftInfo(msgId, coinTime, coin);
                if (info != null)
                {
                    LastGift = info;
                }

                return info != null;
            }

            return false;
        }

        /// <summary>
        /// Clears LastGift when pos leaves [msgTime, msgTime + 60000]. For msgTime 100000, pos
        /// 150000 keeps it, while 160001 or 99999 clears it and lets the same msgId be added again.
        /// </summary>
        public void ResetLastGift(long pos)
        {
            if (LastGift != null)
            {
                long lastGiftTime = LastGift.msgTime;
                if (pos > lastGiftTime + 60 * 1000 || pos < lastGiftTime)
                {
                    LastGift = null;
                }
            }
        }
    }
}

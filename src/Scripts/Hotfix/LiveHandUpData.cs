/*
 * Holds the client-side state of a live room hand-up round in a normal and a quick variant, chosen
 * by IsQuickHandUp, and turns room messages and heartbeats into notifications for the view.
 * UpdateData first applies the status message (start, stop or partake) and then the student list
 * payload, so a start message clears the lists before new ones are filled. Heartbeats go through
 * UpdateStateDataByHeartbeat, which resets only the per-user counters and keeps the lists. Hand-up
 * counts per student live both in the private dictionary and in StudentHandUpDatas, and
 * GetHandUpTimes reconciles the two.
 */
using System;
using System.Collections.Generic;
using Common;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class LiveHandUpData
    {
        public enum HandUpState
        {
            //未开始
            NotStart = 0,
            //开启
            Start = 1,
            //关闭
            Stop = 2,
        }

        public class StudentHandUpData
        {
            public string Id;
            public string Name;
            //序号
            public int HandUpOrder;
            //举手次数
            public int HandUpTimes;
            //出画次数
            public int VideoShowCount;

            /// <summary>
            /// Reads one userList entry: the keys user, nickName, index, handUpNum and
            /// videoShowCount map onto the fields.
            /// </summary>
            public void UpdateData(JsonData data)
            {
                Id = data.ReadString("user");
                Name = data.ReadString("nickName");
                HandUpOrder = data.ReadInt("index");
                HandUpTimes = data.ReadInt("handUpNum");
                VideoShowCount = data.ReadInt("videoShowCount");
            }
        }

        /// <summary>
        /// Hand-up count per user id. Partake messages increment it and list payloads overwrite it;
        /// quick mode stores 1 for every listed user.
        /// </summary>
        private Dictionary<string, int> m_StudentHandUpTimesDic;

        public LiveHandUpData()
        {
            // -1 marks that no list page cursor has been received yet.
            Cursor = -1;
            StudentHandUpDatas = new List<StudentHandUpData>();
            StudentNoHandUpDatas = new List<StudentHandUpData>();
            m_StudentHandUpTimesDic = new Dictionary<string, int>();
        }

        /// <summary>
        /// Set only from heartbeats, and sent out with the status change event.
        /// </summary>
        public int HandUpTimes { get; private set; }
        //我的剩余举手次数
        public int StudentHandUpTimes { get; private set; }

        //举手ID
        public string Id { get; private set; }
        //举手状态
        public HandUpState State { get; private set; }

        public bool IsInHandUp => State == HandUpState.Start;

        //是否是快速举手
        public bool IsQuickHandUp { get; set; }

        //当前举手列表游标，下一页需要将游标带过去
        public int Cursor { get; set; }

        //举手学员数据
        public List<StudentHandUpData> StudentHandUpDatas { get; private set; }

        //未举手学员数据
        public List<StudentHandUpData> StudentNoHandUpDatas { get; private set; }

        //学生总数
        public int TotalStudentCount { get; private set; }

        //正在举手的学生人数
        public int HandUpStudentCount { get; private set; }

        //举手人Id
        public string CurHandUpStudentId { get; private set; }
        //举手人昵称
        public string CurHandUpStudentName { get; private set; }

        /// <summary>
        /// Local time in seconds when the round was seen to start, taken from TimeUtil rather than
        /// from the message.
        /// </summary>
        public long StartHandUpTime { get; private set; }


        /// <summary>
        /// A heartbeat reset keeps the lists and totals so a reconnect does not blank the view; a
        /// start message clears everything.
        /// </summary>
        private void Reset(bool frmHeartBeat)
        {
            StudentHandUpTimes = 0;
            Cursor = -1;
            if (!frmHeartBeat)
            {
                StudentHandUpDatas.Clear();
                StudentNoHandUpDatas.Clear();
                m_StudentHandUpTimesDic.Clear();
                TotalStudentCount = 0;
                HandUpStudentCount = 0;
            }
        }

        /// <summary>
        /// Order matters: state runs first so a start reset happens before UpdateStudentData fills
        /// the lists.
        /// </summary>
        public void UpdateData(Msg msg, JsonData expand)
        {
            UpdateStateData(msg, expand);
            UpdateStudentData(msg, expand);
        }

        public void UpdateHandUpTimesByHeartbeat(int times)
        {
            HandUpTimes = times;

            VeryFacade.Instance.SendNotificationImmediately(
                IsQuickHandUp ? "EVT_QUICK_HAND_UP_STATUS_CHANGE" : HotEvents.EVT_HAND_UP_STATUS_CHANGE);
        }

        public void UpdateStateDataByHeartbeat(JsonData data)
        {
            // The heartbeat always marks the round as started and restamps StartHandUpTime,
            // whatever the earlier state was.
            Reset(true);
            if (data.ContainsKey("id"))
            {
                Id = data.ReadString("id");
            }

            State = HandUpState.Start;
            StartHandUpTime = TimeUtil.GetTimestampSecond();
            // Quick mode reads its remaining count from a separate key.
            var key = IsQuickHandUp ? "quickHandUpUserStatus" : "handUpUserStatus";
            if (data.ContainsKey(key))
            {
                StudentHandUpTimes = data[key].ReadInt("num");
            }

            if (IsQuickHandUp)
            {
                // Quick mode gets an extra reconnect event before the common status change event.
                VeryFacade.Instance.SendNotificationImmediately("EVT_QUICK_HAND_UP_RECONNECTED");
            }

            VeryFacade.Instance.SendNotificationImmediately(
                IsQuickHandUp ? "EVT_QUICK_HAND_UP_STATUS_CHANGE" : HotEvents.EVT_HAND_UP_STATUS_CHANGE);
        }

        private void UpdateStateData(Msg msg, JsonData expand)
        {
            var proxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            string state = string.Empty;
            if (expand.ContainsKey("status"))
            {
                state = expand.ReadString("status");
            }

            // An absent or unknown status changes nothing here except Id, and sends no status
            // event.
            if (state == "start")
            {
                Reset(false);
                State = HandUpState.Start;
                StartHandUpTime = TimeUtil.GetTimestampSecond();
            }
            else if (state == "stop")
            {
                State = HandUpState.Stop;
            }
            else if (state == "partake")
            {
                // The message sender is recorded as the current hand-up student, whoever it is.
                CurHandUpStudentId = msg.From;
                CurHandUpStudentName = msg.NickName;
                var key = IsQuickHandUp ? "quickHandUpUserStatus" : "handUpUserStatus";

                if (expand.ContainsKey(key))
                {
                    // Only the local user's own partake message updates StudentHandUpTimes. A
                    // status event is then sent at once, in addition to the one at the end of this
                    // method.
                    if (CurHandUpStudentId == proxy.UserInfo.id.ToString())
                    {
                        StudentHandUpTimes =
                            expand[key].ReadInt("num");

                        VeryFacade.Instance.SendNotificationImmediately(
                            IsQuickHandUp ? "EVT_QUICK_HAND_UP_STATUS_CHANGE" : HotEvents.EVT_HAND_UP_STATUS_CHANGE);
                    }
                }

                if (!m_StudentHandUpTimesDic.ContainsKey(msg.From))
                {
                    m_StudentHandUpTimesDic.Add(msg.From, 0);
                }

                // Counts every partake from this sender; for example, three partake messages from
                // one user give 3 even before any list arrives.
                m_StudentHandUpTimesDic[msg.From]++;
                VeryFacade.Instance.SendNotificationImmediately(HotEvents.EVT_STUDENT_PARTAKE_HAND_UP);
            }

            if (expand.ContainsKey("id"))
            {
                Id = expand.ReadString("id");
            }

            if (!string.IsNullOrEmpty(state))
            {
                // The bool payload is true only for start, which lets listeners tell a fresh round
                // from stop or partake.
                VeryFacade.Instance.SendNotificationImmediately(
                    IsQuickHandUp ? "EVT_QUICK_HAND_UP_STATUS_CHANGE" : HotEvents.EVT_HAND_UP_STATUS_CHANGE, state == "start");
            }
        }

        private void UpdateStudentData(Msg msg, JsonData expand)
        {
            if (IsQuickHandUp)
            {
                if (expand.ContainsKey("quickHandUpResult"))
                {
                    var tmpData = expand["quickHandUpResult"];
                    if (tmpData.ContainsKey("count"))
                    {
                        HandUpStudentCount = tmpData.ReadInt("count");
                    }
                    if (tmpData.ContainsKey("total"))
                    {
                        TotalStudentCount = tmpData.ReadInt("total");
                    }

                    // The quick list replaces StudentHandUpDatas entirely; count and total are
                    // updated even when userList is missing.
                    var list = tmpData["userList"];

                    if (list != null && list.IsArray)
                    {
                        var datas = StudentHandUpDatas;
                        datas.Clear();
                        m_StudentHandUpTimesDic.Clear();
                        for (int i = 0; i < list.Count; i++)
                        {
                            var item = list[i];

                            var tmp = new StudentHandUpData();
                            tmp.UpdateData(item);

                            datas.Add(tmp);
                            // 快速举手这一块的手举次数不处理，因为快速举手不看手举次数
                            m_StudentHandUpTimesDic[tmp.Id] = 1;
                        }

                        VeryFacade.Instance.SendNotificationImmediately("EVT_QUICK_HAND_UP_STUDENT_LIST_CHANGE");
                    }
                }
            }
            else
            {
                // Without handUpParam, the payload is taken as the list of students who raised
                // hands.
                var isHandUpList = true;
                if (expand.ContainsKey("handUpParam"))
                {
                    isHandUpList = !expand["handUpParam"].ReadBool("unHandUpList");
                }

                if (expand.ContainsKey("cursor"))
                {
                    // Cursor is stored before the change check, so the next page request uses it
                    // even when the list is unchanged.
                    Cursor = expand.ReadInt("cursor");
                }

                var isChange = false;
                if (expand.ContainsKey("change"))
                {
                    isChange = expand.ReadBool("change");
                }

                // An unchanged page leaves both lists and the dictionary untouched and sends no
                // list event.
                if (!isChange)
                {
                    return;
                }

                if (expand.ContainsKey("handUpResult"))
                {
                    var list = expand["handUpResult"]["userList"];
                    if (list != null && list.IsArray)
                    {
                        // unHandUpList selects which list is replaced. Only the hand-up list
                        // rewrites the dictionary, using each entry's handUpNum.
                        var datas = isHandUpList ? StudentHandUpDatas : StudentNoHandUpDatas;
                        datas.Clear();

                        if (isHandUpList)
                        {
                            m_StudentHandUpTimesDic.Clear();
                        }

                        for (int i = 0; i < list.Count; i++)
                        {
                            var item = list[i];
                            var tmp = new StudentHandUpData();
                            tmp.UpdateData(item);
                            datas.Add(tmp);
                            if (isHandUpList)
                            {
                                m_StudentHandUpTimesDic[tmp.Id] = tmp.HandUpTimes;
                            }
                        }

                        VeryFacade.Instance.SendNotificationImmediately(HotEvents.EVT_HAND_UP_STUDENT_LIST_CHANGE);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the larger of the dictionary count and the list entry's HandUpTimes, or 0 if
        /// neither knows the user. For example, a dictionary count of 3 from partakes and a list
        /// value of 2 give 3.
        /// </summary>
        public int GetHandUpTimes(string userId)
        {
            m_StudentHandUpTimesDic.TryGetValue(userId, out var value1);

            int value = 0;
            var value2 = StudentHandUpDatas.Find(item => item.Id == userId);
            if (value2 != null)
            {
                value = value2.HandUpTimes;
            }

            return Math.Max(value1, value);
        }
    }
}

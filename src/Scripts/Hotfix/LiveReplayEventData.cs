/*
 * Wraps one server event from a live replay, built from its JSON record. The constructor reads the
 * message type and offset, and parses the "expand" field, which is itself a JSON string, into a
 * second JsonData. The query methods branch on MsgType for red packet, vote and question events.
 * Question events are further split by expand.courseInfo.businessType, where "IDE" marks a
 * programming question. StartEvent and EndEvent are not filled here, but IsImportantEvent reads
 * StartEvent to decide whether a question event counts.
 */
using Common;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 回放服务端事件
    /// 原始数据有无偏移量无法确定，这里的offset已经是去除过偏移量之后的数值
    /// </summary>
    public class LiveReplayEventData
    {
        public bool IsTrigger = false;  //当前服务端事件是否被触发过

        public MsgType MsgType;
        public long Offset;
        public JsonData Expand;
        public LiveReplayEventData StartEvent;  //练习题开始事件
        public LiveReplayEventData EndEvent;  //练习题结束事件
        public JsonData All;

        public LiveReplayEventData()
        {
            
        }

        public LiveReplayEventData(JsonData _data)
        {
            // Keeps the whole record in All. When "expand" is absent, Expand stays null, and every
            // query method checks for null before reading it.
            All = _data;
            MsgType = (MsgType)_data.ReadInt("msgType");
            Offset = _data.ReadLong("offset");
            if (_data.ContainsKey("expand"))
                Expand = JsonMapper.ToObject(_data.ReadString("expand"));
        }

        /// <summary>
        /// 是不是回放的重要事件
        /// </summary>
        public bool IsImportantEvent()
        {
            // Red packets always count. Votes count only when expand status is "startVote", so
            // other vote statuses are not marked. Question events count only as their own start
            // event.
            if (MsgType == MsgType.Msg_Red_Packet)//红包
                return true;
            else if (MsgType == MsgType.Msg_Vote)//投票
            {
                if (Expand != null && Expand.ContainsKey("status"))
                {
                    var spanTime = Expand.ReadString("status");
                    if (spanTime == "startVote")  //startVote
                    {
                        return true;
                    }
                }
            }
            else if (MsgType == MsgType.Msg_Question)//登台答题
            {
                // This is a reference comparison, so it is true only when StartEvent points to
                // this very instance; a question event whose StartEvent is null or another object
                // is not important.
                if (StartEvent == this)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 事件名字
        /// </summary>
        public string GetEventName()
        {
            if (MsgType == MsgType.Msg_Red_Packet)//红包
                return "红包";
            else if (MsgType == MsgType.Msg_Vote)//投票
                return "投票";
            else if (MsgType == MsgType.Msg_Question)//登台答题
            {
                // Same courseInfo.businessType check as IsIdeQuestion and GetEventTrackName: "IDE"
                // gives the programming-question name, while any other value or a missing key
                // falls back to the practice-question name.
                if (Expand != null && Expand.ContainsKey("courseInfo"))
                {
                    JsonData courseInfo = Expand["courseInfo"];
                    if (courseInfo.ContainsKey("businessType"))
                    {
                        string businessType = courseInfo.ReadString("businessType");
                        if (businessType == "IDE")
                            return "编程题";
                    }
                }
                return "练习题";
            }
            // Any message type other than the three handled above gets an empty name.
            return string.Empty;
        }

        /// <summary>
        /// 用IDE编程
        /// </summary>
        public bool IsIdeQuestion()
        {
            if (MsgType == MsgType.Msg_Question)//登台答题
            {
                if (Expand != null && Expand.ContainsKey("courseInfo"))
                {
                    JsonData courseInfo = Expand["courseInfo"];
                    if (courseInfo.ContainsKey("businessType"))
                    {
                        string businessType = courseInfo.ReadString("businessType");
                        if (businessType == "IDE")
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the tracking key for a click on this event, following the same branches as
        /// GetEventName: a question event with businessType "IDE" gives "ide_click", and any other
        /// question event gives "question_click".
        /// </summary>
        public string GetEventTrackName()
        {
            if (MsgType == MsgType.Msg_Red_Packet)//红包
                return "hongbao_click";
            else if (MsgType == MsgType.Msg_Vote)//投票
                return "toupiao_click";
            else if (MsgType == MsgType.Msg_Question)//登台答题
            {
                if (Expand != null && Expand.ContainsKey("courseInfo"))
                {
                    JsonData courseInfo = Expand["courseInfo"];
                    if (courseInfo.ContainsKey("businessType"))
                    {
                        string businessType = courseInfo.ReadString("businessType");
                        if (businessType == "IDE")
                            return "ide_click";
                    }
                }
                return "question_click";
            }
            return string.Empty;
        }
    }
}

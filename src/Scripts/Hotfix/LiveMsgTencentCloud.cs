using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The live room's second message channel, meant to run over Tencent Cloud IM. No IM SDK (nor
    /// a stand-in for it) is in this build, so the channel initialises, never connects and drops
    /// what it is asked to send: IsConnected stays false and ConnectStatus ends DisConnected after
    /// a Connect attempt.
    /// </summary>
    public class LiveMsgTencentCloud : ILiveMsg
    {
        private const string TAG = "LiveMsgTencentCloud";

        public bool Inited { get; set; }

        public ConnectionStatus ConnectStatus { get; set; } = ConnectionStatus.Unknown;

        /// <summary>The room given to Connect or JoinLiveMsgRoom last, or null.</summary>
        public string RoomId { get; private set; }

        /// <summary>The group given to Connect last, or null.</summary>
        public string GroupId { get; private set; }

        public void Init()
        {
            if (Inited)
            {
                return;
            }
            ConnectStatus = ConnectionStatus.Unknown;
            Inited = true;
        }

        public void UnInit()
        {
            if (!Inited)
            {
                return;
            }
            Inited = false;
            ConnectStatus = ConnectionStatus.Unknown;
            RoomId = null;
            GroupId = null;
        }

        /// <summary>
        /// Records the room and group and reports no connection (there is no IM service here).
        /// </summary>
        public FSTask Connect(string roomid, string groupid)
        {
            if (Inited)
            {
                RoomId = roomid;
                GroupId = groupid;
                ConnectStatus = ConnectionStatus.DisConnected;
                HotLog.LogTrack(TAG, "no IM service; not connected");
            }
            return FSTask.CompletedTask;
        }

        public void JoinLiveMsgRoom(string roomId)
        {
            if (!Inited)
            {
                return;
            }
            RoomId = roomId;
        }

        public bool IsConnected()
        {
            return Inited && ConnectStatus == ConnectionStatus.Connected;
        }

        /// <summary>Drops the message when not connected, which is always the case here.</summary>
        public void SendMessage(string targetId, string content)
        {
            if (!IsConnected())
            {
                Debug.LogFormat("{0} SendMessage dropped, not connected: {1}", TAG, targetId);
            }
        }
    }
}

using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The live room's second message channel, over Tencent Cloud IM. Connect asks the app's
    /// server for the room's Tencent IM login token, as the first channel does for its own; the
    /// IM service itself (its SDK) is not in this build and stands in as never reachable: with a
    /// token the login fails (CONNECT_FAILED), without one the channel stays DisConnected.
    /// IsConnected stays false, and what it is asked to send is dropped.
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
        /// Records the room and group, fetches the room's Tencent IM token and logs in with it,
        /// which fails here (there is no IM service).
        /// </summary>
        public async FSTask Connect(string roomid, string groupid)
        {
            if (!Inited)
            {
                return;
            }
            RoomId = roomid;
            GroupId = groupid;
            ConnectStatus = ConnectionStatus.Connecting;
            var proxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            string token = proxy == null ? null : await proxy.GetLiveRoomTencentToken(roomid, groupid);
            if (!Inited)
            {
                return;
            }
            ConnectStatus = string.IsNullOrEmpty(token) ? ConnectionStatus.DisConnected : ConnectionStatus.CONNECT_FAILED;
            HotLog.LogTrack(TAG, string.IsNullOrEmpty(token) ? "token is null or empty." : "no IM service; login failed");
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

using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The live room's second message channel, over Tencent Cloud IM. No IM SDK is in this build:
    /// with the room's IM token (<see cref="AppProxy.GetLiveRoomTencentToken"/>) the channel opens
    /// the room's socket on the live room host (<see cref="SocketPath"/>&lt;roomId&gt;), which
    /// carries the room's messages as JSON text, one message a frame, both ways; received ones go
    /// to the live player as the SDK's messages do. It is connected while that socket is open.
    /// </summary>
    public class LiveMsgTencentCloud : ILiveMsg
    {
        private const string TAG = "LiveMsgTencentCloud";

        /// <summary>The path of the rooms' IM sockets on the live room host.</summary>
        public const string SocketPath = "/live-service/v1/im/";

        private WSClient _socket;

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
            _socket?.DestroyWSClient();
            _socket = null;
        }

        /// <summary>
        /// Takes the room's IM token and opens the room's socket; without a token the channel
        /// stays unconnected.
        /// </summary>
        public async FSTask Connect(string roomid, string groupid)
        {
            if (!Inited)
            {
                return;
            }
            RoomId = roomid;
            GroupId = groupid;
            var proxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            var token = await proxy.GetLiveRoomTencentToken(roomid, groupid);
            if (string.IsNullOrEmpty(token) || !Inited)
            {
                HotLog.LogTrack(TAG, "no IM token; not connected");
                ConnectStatus = ConnectionStatus.DisConnected;
                return;
            }
            ConnectStatus = ConnectionStatus.Connecting;
            string url = (WebAPI.Instance.LiveRoomHost + SocketPath + roomid).Replace("https://", "wss://");
            _socket = new WSClient(url, proxy.UserId, token);
            _socket.OnConnected += reconnect => ConnectStatus = ConnectionStatus.Connected;
            _socket.OnDisconnected += (code, message) => ConnectStatus = ConnectionStatus.DisConnected;
            _socket.OnRecievedMessage += OnMessage;
            _socket.Connect();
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

        /// <summary>Sends the message's JSON text into the room; dropped when not connected.</summary>
        public void SendMessage(string targetId, string content)
        {
            if (!IsConnected())
            {
                Debug.LogFormat("{0} SendMessage dropped, not connected: {1}", TAG, targetId);
                return;
            }
            _socket.SendMsg(content, false, false);
        }

        private void OnMessage(string text)
        {
            LivePlayerManager.Instance.OnReceivedLiveMsg(JsonMapper.ToObject(text), true);
        }
    }
}

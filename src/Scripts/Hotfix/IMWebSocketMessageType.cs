/*
 * Holds the string constants that name each WebSocket message type, pairing user-info reports and
 * heartbeats with their acknowledgement names.
 */
namespace Scripts.Hotfix
{
    /// <summary>
    /// WebSocket 消息类型定义
    /// </summary>
    public class IMWebSocketMessageType
    {
        public const string SetUserInfo = "SetUserInfo";                    //上报自己基本信息
        public const string SetUserInfoAck = "SetUserInfoAck";              //上报自己基本信息响应
        /// <summary>
        /// The string values spell "Heartbeat" with a lowercase b, unlike the field names HeartBeat
        /// and HeartBeatAck.
        /// </summary>
        public const string HeartBeat = "Heartbeat";                        //心跳包
        public const string HeartBeatAck = "HeartbeatAck";                  //心跳包响应
        public const string MessageFlow = "MessageFlow";                    //消息下行
        public const string Error = "Error";                                //错误消息
    }
}

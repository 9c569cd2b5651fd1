using LitJson;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The live class's message socket: live and replay messages go over the room's socket
    /// client as { "type", "data" } text frames.
    /// </summary>
    public static class WebSocketSys
    {
        /// <summary>Whether, on a carrier network, messages that need no answer go over HTTP instead of the socket.</summary>
        public static bool IsHeartbeatWithHttp;

        /// <summary>The live room's socket client (none until a room connects one).</summary>
        public static WSClient Client;

        /// <summary>
        /// Sends a message of the given kind over the socket; a message that needs no answer
        /// (noWait) is not kept for resending. False when no socket is open or the send failed.
        /// </summary>
        public static FSTask<bool> SendMessageAsync(string data, EMessageType type, bool noWait)
        {
            bool sent = false;
            if (Client == null || !Client.isOpen)
            {
                Log.Warning("WebSocketSys: no open live socket for a " + type + " message, not sent: " + data);
            }
            else
            {
                JsonData message = new JsonData();
                message["type"] = (int)type;
                message["data"] = data;
                sent = Client.SendMsg(message, !noWait);
            }
            return FSTask.FromResult(sent);
        }
    }
}

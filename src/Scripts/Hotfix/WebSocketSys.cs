using LitJson;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The live class's message socket: live and replay messages go over the user's socket on the
    /// live room host (<see cref="SocketPath"/>) as { "type", "data" } text frames; the first send
    /// opens it. Each frame received is one live message's JSON and goes to the live player as the
    /// room's IM messages do.
    /// </summary>
    public static class WebSocketSys
    {
        /// <summary>The path of the live message socket on the live room host.</summary>
        public const string SocketPath = "/live-service/v1/message";

        /// <summary>Whether, on a carrier network, messages that need no answer go over HTTP instead of the socket.</summary>
        public static bool IsHeartbeatWithHttp;

        /// <summary>The live socket's client: null until a send opens it, and null again once it closes.</summary>
        public static WSClient Client;

        /// <summary>
        /// Sends a message of the given kind over the socket, opening it when none is; a message
        /// sent before it is open waits for it, except one that needs no answer (noWait). False
        /// when the message was not sent at once.
        /// </summary>
        public static FSTask<bool> SendMessageAsync(string data, EMessageType type, bool noWait)
        {
            if (Client == null)
            {
                var proxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
                string url = (WebAPI.Instance.LiveRoomHost + SocketPath).Replace("https://", "wss://");
                WSClient client = new WSClient(url, proxy.UserId, proxy.AccessToken);
                client.OnConnected += reconnect => client.ResendCachedMessages();
                client.OnDisconnected += (code, message) =>
                {
                    client.DestroyWSClient();
                    if (Client == client)
                    {
                        Client = null;
                    }
                };
                client.OnRecievedMessage += text => LivePlayerManager.Instance.OnReceivedLiveMsg(JsonMapper.ToObject(text), true);
                Client = client;
                client.Connect();
            }
            JsonData message = new JsonData();
            message["type"] = (int)type;
            message["data"] = data;
            return FSTask.FromResult(Client.SendMsg(message, !noWait, false));
        }
    }
}

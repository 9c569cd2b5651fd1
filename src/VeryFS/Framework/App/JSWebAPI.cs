using System;
using System.Collections.Generic;
using Best.WebSockets;
using UnityEngine;
using VeryFS.Framework.Runtime;
using ZenFulcrum.EmbeddedBrowser;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// The hidden web page that runs the web IM client (init, connect, join a room, send text).
    /// It is a behaviour of its own game object; once destroyed, <see cref="Instance"/> makes a
    /// new one. There is no web engine here: calls are kept as the page's script
    /// (<see cref="Page"/>), and the page's answers come only through the functions registered
    /// with <see cref="RegisterFunction"/>, played by whoever calls
    /// <see cref="EmbeddedBrowser.InvokeFunction"/> on <see cref="Page"/>, and by the stand-in of
    /// the page's IM service (<see cref="ConnectRCIM"/>).
    /// </summary>
    public class JSWebAPI : MonoBehaviour
    {
        private static JSWebAPI _instance;
        private EmbeddedBrowser _page;
        private WebSocket _service;

        /// <summary>The page (made on first use, and again after it was destroyed).</summary>
        public static JSWebAPI Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject holder = new GameObject("JSWebAPI");
                    DontDestroyOnLoad(holder);
                    _instance = holder.AddComponent<JSWebAPI>();
                }
                return _instance;
            }
        }

        /// <summary>The web view of the page.</summary>
        public EmbeddedBrowser Page
        {
            get { return _page ?? (_page = new EmbeddedBrowser(null, true)); }
        }

        /// <summary>Lets the page call <paramref name="functionName"/>.</summary>
        public void RegisterFunction(string functionName, Browser.JSCallback callback)
        {
            Page.RegisterFunction(functionName, callback);
        }

        /// <summary>Calls the page function <paramref name="functionName"/>.</summary>
        public void CallFunction(string functionName, params object[] args)
        {
            Page.CallFunction(functionName, args);
        }

        /// <summary>Starts the IM client with the app key.</summary>
        public void InitRCIM(string appKey)
        {
            CallFunction("initRCIM", appKey);
        }

        /// <summary>
        /// Connects the IM client with the user's token. Its IM service is not here: the page's
        /// client opens the socket /rcim/&lt;token&gt; of the server stand-in (HOTFIX_SERVER) and reports
        /// rcConnectStatus "CONNECTED" once it is open, "CONNECT_FAILED" when there is no such
        /// socket or no server; each line the service sends is one message, handed to the page's
        /// unityOnMessageReceived as a list of one.
        /// </summary>
        public void ConnectRCIM(string token)
        {
            CallFunction("connectRCIM", token);
            _service?.Close();
            string server = Environment.GetEnvironmentVariable("HOTFIX_SERVER");
            if (string.IsNullOrEmpty(server))
            {
                Page.InvokeFunction("rcConnectStatus", JSONNode.Parse("[\"CONNECT_FAILED\"]"));
                return;
            }
            WebSocket service = new WebSocket(new Uri(new Uri(server.Replace("http", "ws")), "/rcim/" + Uri.EscapeDataString(token)));
            bool opened = false;
            service.OnOpen = socket =>
            {
                opened = true;
                Page.InvokeFunction("rcConnectStatus", JSONNode.Parse("[\"CONNECTED\"]"));
            };
            service.OnMessage = (socket, message) => Page.InvokeFunction("unityOnMessageReceived", JSONNode.Parse("[{\"messages\": [" + message + "]}]"));
            service.OnClosed = (socket, code, reason) =>
            {
                if (_service == socket)
                {
                    Page.InvokeFunction("rcConnectStatus", JSONNode.Parse(opened ? "[\"DISCONNECT\"]" : "[\"CONNECT_FAILED\"]"));
                }
            };
            _service = service;
            service.Open();
        }

        /// <summary>Joins a chat room.</summary>
        public void JoinRCRoom(string roomId)
        {
            CallFunction("joinRCRoom", roomId);
        }

        /// <summary>Sends a text message to <paramref name="targetId"/> (<paramref name="conversationType"/>: the IM's kind of conversation).</summary>
        public void SendTxtMessage(string targetId, string content, int conversationType)
        {
            CallFunction("sendTxtMessage", targetId, content, conversationType);
        }

        private void OnDestroy()
        {
            _service?.Close();
            _service = null;
            if (_page != null)
            {
                _page.Dispose();
                _page = null;
            }
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}

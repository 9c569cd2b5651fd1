// Stand-in for Best HTTP's Best.WebSockets.WebSocket (the library is not here): a WebSocket client
// on System.Net.WebSockets.ClientWebSocket (this machine, or the server stand-in: LoopbackGuard); its events come on the engine's
// main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Best.HTTP;
using Best.HTTP.Shared.PlatformSupport.Memory;
using UnityEngine;

namespace Best.WebSockets
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);

    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);

    public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, BufferSegment buffer);

    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, WebSocketStatusCodes code, string message);

    /// <summary>A WebSocket connection.</summary>
    public class WebSocket
    {
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private ClientWebSocket socket;
        private CancellationTokenSource cancel;
        private bool closedReported;

        public WebSocket(Uri uri)
        {
            Uri = uri;
        }

        /// <summary>The server address.</summary>
        public Uri Uri { get; private set; }

        /// <summary>True while the connection is open.</summary>
        public bool IsOpen
        {
            get { return socket != null && socket.State == WebSocketState.Open; }
        }

        public OnWebSocketOpenDelegate OnOpen;

        public OnWebSocketMessageDelegate OnMessage;

        public OnWebSocketBinaryDelegate OnBinary;

        public OnWebSocketClosedDelegate OnClosed;

        /// <summary>Called with the handshake request before it is sent (its headers are used).</summary>
        public Action<WebSocket, HTTPRequest> OnInternalRequestCreated;

        /// <summary>Starts connecting; OnOpen or OnClosed follows on the main thread.</summary>
        public void Open()
        {
            closedReported = false;
            cancel = new CancellationTokenSource();
            socket = new ClientWebSocket();
            HTTPRequest handshake = new HTTPRequest(Uri, HTTPMethods.Get, null);
            Action<WebSocket, HTTPRequest> created = OnInternalRequestCreated;
            if (created != null)
            {
                created(this, handshake);
            }
            foreach (KeyValuePair<string, string> h in handshake.HeadersForHandshake())
            {
                socket.Options.SetRequestHeader(h.Key, h.Value);
            }
            ClientWebSocket s = socket;
            CancellationToken token = cancel.Token;
            Task.Run(() => Run(s, token));
        }

        /// <summary>Closes with NormalClosure.</summary>
        public void Close()
        {
            Close(WebSocketStatusCodes.NormalClosure, "Bye!");
        }

        /// <summary>Closes the connection; OnClosed follows.</summary>
        public void Close(WebSocketStatusCodes code, string message)
        {
            ClientWebSocket s = socket;
            if (s == null)
            {
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    if (s.State == WebSocketState.Open)
                    {
                        await s.CloseAsync((WebSocketCloseStatus)(int)code, message, CancellationToken.None);
                    }
                }
                catch (Exception)
                {
                }
                ReportClosed(code, message);
                if (cancel != null)
                {
                    cancel.Cancel();
                }
            });
        }

        /// <summary>Sends a text frame.</summary>
        public void Send(string message)
        {
            SendFrame(Encoding.UTF8.GetBytes(message ?? ""), WebSocketMessageType.Text);
        }

        /// <summary>Sends a binary frame.</summary>
        public void Send(byte[] buffer)
        {
            SendFrame(buffer ?? new byte[0], WebSocketMessageType.Binary);
        }

        private void SendFrame(byte[] data, WebSocketMessageType type)
        {
            ClientWebSocket s = socket;
            if (s == null || s.State != WebSocketState.Open)
            {
                return;
            }
            Task.Run(async () =>
            {
                await sendLock.WaitAsync();
                try
                {
                    await s.SendAsync(new ArraySegment<byte>(data), type, true, CancellationToken.None);
                }
                catch (Exception)
                {
                }
                finally
                {
                    sendLock.Release();
                }
            });
        }

        private async Task Run(ClientWebSocket s, CancellationToken token)
        {
            try
            {
                await s.ConnectAsync(LoopbackGuard.Route(Uri, s.Options.SetRequestHeader), token);
            }
            catch (Exception e)
            {
                ReportClosed(WebSocketStatusCodes.ClosedAbnormally, e.Message);
                return;
            }
            EngineLoop.Post(() =>
            {
                OnWebSocketOpenDelegate h = OnOpen;
                if (h != null)
                {
                    h(this);
                }
            });
            byte[] buf = new byte[16 * 1024];
            MemoryStream frame = new MemoryStream();
            try
            {
                while (!token.IsCancellationRequested && s.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult r = await s.ReceiveAsync(new ArraySegment<byte>(buf), token);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        ReportClosed(r.CloseStatus.HasValue ? (WebSocketStatusCodes)(ushort)r.CloseStatus.Value : WebSocketStatusCodes.NoStatusCode,
                            r.CloseStatusDescription ?? "");
                        return;
                    }
                    frame.Write(buf, 0, r.Count);
                    if (!r.EndOfMessage)
                    {
                        continue;
                    }
                    byte[] data = frame.ToArray();
                    frame.SetLength(0);
                    if (r.MessageType == WebSocketMessageType.Text)
                    {
                        string text = Encoding.UTF8.GetString(data);
                        EngineLoop.Post(() =>
                        {
                            OnWebSocketMessageDelegate h = OnMessage;
                            if (h != null)
                            {
                                h(this, text);
                            }
                        });
                    }
                    else
                    {
                        EngineLoop.Post(() =>
                        {
                            OnWebSocketBinaryDelegate h = OnBinary;
                            if (h != null)
                            {
                                h(this, new BufferSegment(data, 0, data.Length));
                            }
                        });
                    }
                }
            }
            catch (Exception e)
            {
                ReportClosed(WebSocketStatusCodes.ClosedAbnormally, e.Message);
            }
        }

        private void ReportClosed(WebSocketStatusCodes code, string message)
        {
            lock (sendLock)
            {
                if (closedReported)
                {
                    return;
                }
                closedReported = true;
            }
            EngineLoop.Post(() =>
            {
                OnWebSocketClosedDelegate h = OnClosed;
                if (h != null)
                {
                    h(this, code, message);
                }
            });
        }
    }
}

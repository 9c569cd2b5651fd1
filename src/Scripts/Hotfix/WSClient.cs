/*
 * Wraps a Best.WebSockets socket so network callbacks only queue incoming text and binary frames.
 * The app's late-update hook drains that queue every 0.1 seconds, raising OnRecievedMessage or
 * OnRecievedBinary for at most a set number of messages per pass. Every outgoing send goes through
 * one path: it checks the session id, sends at once while the socket is open and not recovering,
 * and otherwise may queue the message for ResendCachedMessages. Connect builds a fresh socket each
 * time, and Close drops it along with any unread received messages. The two reconnect methods
 * retry after delays, with isReconnecting preventing overlapping attempts.
 */
using Best.HTTP.Shared.PlatformSupport.Memory;
using Best.WebSockets;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class WSClient
    {
        public  string      serverUrl { get; private set; }
        public  string      token     { get; private set; }
        public  long        userId    { get; private set; }
        public string sessionId { get; set; }
        /// <summary>
        /// Set while a reconnect attempt is pending. OnOpen passes its value to OnConnected and
        /// then clears it.
        /// </summary>
        public bool isReconnecting { get; set; } = false;
        /// <summary>
        /// 恢复的时候不能开新线程发送消息
        /// </summary>
        public bool   isRecovering { get; set; } = false;
        /// <summary>
        /// Becomes true only in OnOpen. Close, DestroyWSClient and the constructor's default leave
        /// it false.
        /// </summary>
        public bool   wasConnected { get; private set; } = false;
        
        public event Action<bool>                                 OnConnected;
        public event Action<WebSocketStatusCodes, string> OnDisconnected;
        public event Action<string>                               OnRecievedMessage;
        public event Action<byte[]>                                   OnRecievedBinary;
        public event Action OnUpdate;
        public event Action OnMsgCacheOverFlow;



        private Best.WebSockets.WebSocket webSocket;

        public const    string                             logTag     = "[WSClient]";
        /// <summary>
        /// Holds strings and byte arrays that could not be sent. It is emptied only by
        /// ResendCachedMessages, ClearMsg or ClearWsData, so it survives Close.
        /// </summary>
        private         Queue<object>                      sendMsgCache    = new();
        /// <summary>
        /// Written by the socket callbacks and read by ConsumeMessages from the late-update hook.
        /// </summary>
        private         Queue<object>                      receivedMsgCache = new();
        private Dictionary<string, string> headers = new();

        private              int   reconnectDelay     = 5000;
        /// <summary>
        /// Starting at float.MaxValue keeps the elapsed time negative, so Update consumes nothing
        /// until OnOpen stores the real time.
        /// </summary>
        private              float lastUpdateTime = float.MaxValue;
        /// <summary>
        /// Seconds between consume passes. With the default of 10 messages per pass, at most about
        /// 100 messages are delivered per second, whatever the frame rate.
        /// </summary>
        private const        float interval           = 0.1f;
        private readonly int   maxProcessMsgPerFrame = 10;
        /// <summary>
        /// The overflow check uses "greater than", so with 100 the queue can hold 101 entries
        /// before the next message is dropped.
        /// </summary>
        private readonly int MaxRecvBuffer = 100;

        public bool isOpen => webSocket?.IsOpen ?? false;


        public WSClient(string url, long userId, string token, int reconnectDelay = 5000,
            Dictionary<string, string> headers = null, int maxRecvBuffer = 100, int processPerFrame = 10)
        {
            serverUrl        = url;
            this.userId      = userId;
            this.token       = token;
            this.reconnectDelay = reconnectDelay;
            this.MaxRecvBuffer = maxRecvBuffer;
            this.maxProcessMsgPerFrame = processPerFrame;
            // Entries are copied into this instance's own dictionary, so later changes to the
            // caller's dictionary have no effect.
            if (headers != null && headers.Count > 0)
            {
                
                foreach (var kv in headers)
                {
                    this.headers[kv.Key] = kv.Value;
                }
            }

            // Every instance stays hooked into the late update until DestroyWSClient unsubscribes
            // it.
            VeryFS.Framework.App.AppModule.onLateUpdate += Update;
        }


        public void DestroyWSClient()
        {
            // Subscribers are detached before Close runs, so closing here never reaches outside
            // handlers.
            OnConnected           = null;
            OnDisconnected        = null;
            OnRecievedMessage     = null;
            OnRecievedBinary      = null;
            OnUpdate              = null;
            OnMsgCacheOverFlow    = null;
            if (webSocket != null)
            {
                // The socket's own callbacks are also cleared before Close, so the OnClosed lambda
                // set in Connect cannot fire and raise OnDisconnected.
                webSocket.OnOpen           = null;
                webSocket.OnMessage        = null;
                webSocket.OnBinary         = null;
                webSocket.OnClosed         = null;
            }
            Close();
            ClearWsData();
            wasConnected = false;
            VeryFS.Framework.App.AppModule.onLateUpdate -= Update;
        }

        public void Connect()
        {
            // A new socket object is created on every call. Any earlier one is not closed here, so
            // callers use Close first, as TryReconnect does.
            webSocket = new Best.WebSockets.WebSocket(new Uri(serverUrl));

            // 设置请求头
            if (headers != null && headers.Count > 0)
            {
                // The lambda reads the headers dictionary each time a request is created. If
                // ClearWsData runs later, that request goes out with no headers.
                webSocket.OnInternalRequestCreated += (ws, req) =>
                {
                    foreach (var h in headers)
                    {
                        req.SetHeader(h.Key, h.Value);
                    }
                };
            }

            webSocket.OnOpen += (ws) =>
            {
                Debug.Log($"{logTag} WebSocket连接成功: {serverUrl}");
                wasConnected = true;
                lastUpdateTime = Time.realtimeSinceStartup;
                // Subscribers receive true when this open finishes a TryReconnect attempt, and
                // false on a first connect.
                OnConnected?.Invoke(isReconnecting);
                isReconnecting = false;

            };

            webSocket.OnMessage += (ws, message) =>
            {
                // For example, with MaxRecvBuffer at 100: a count of 100 still enqueues, making
                // 101, and the next message is discarded.
                if (receivedMsgCache.Count > MaxRecvBuffer)
                {
                    HandleCacheOverflow();
                    return;
                }
                receivedMsgCache.Enqueue(message);
            };

            webSocket.OnBinary += (ws, buffer) =>
            {
                // Empty binary frames are ignored and never reach OnRecievedBinary.
                if (buffer.Count <= 0) return;
                if (receivedMsgCache.Count > MaxRecvBuffer)
                {
                    HandleCacheOverflow();
                    return;
                }
                // The queued array is sized to exactly Count bytes, so the listener gets only the
                // frame's data.
                byte[] data = new byte[buffer.Count];
                buffer.CopyTo(data);
                receivedMsgCache.Enqueue(data);
                
            };

            webSocket.OnClosed += (ws, code, msg) =>
            {
                Debug.LogWarning($" {logTag} {sessionId ?? "null"} WebSocket 连接关闭: {code}, {msg}");
                OnDisconnected?.Invoke(code, msg);
            };
            Debug.Log($"{logTag} WebSocket开始连接: {serverUrl}");
            webSocket.Open();
        }


        /// <summary>
        /// 尝试重新开启连接
        /// 当前已经断开连接
        /// </summary>
        public async void TryReconnect(WebSocketStatusCodes code, bool recreateSession = false)
        {
            // An attempt is already waiting; that attempt clears the flag either when the open
            // succeeds or after its timeout.
            if (isReconnecting)
            {
                return;
            }
            // Without a session there is nothing to resume unless the caller asks for a new
            // session.
            if (!recreateSession && sessionId == null)
            {
                return;
            }
            // A normal closure, which Close itself produces, is not retried.
            if (code == WebSocketStatusCodes.NormalClosure) return;

            isReconnecting = true;

            await FSTask.Delay(1000);

            Debug.Log($"{logTag} {code} {recreateSession} 重连中...");
            Close();
            Connect();
            // For example, with the default of 5000 ms, an attempt takes 1 second plus 5 seconds
            // before it is judged.
            await FSTask.Delay(reconnectDelay);
            // On success, OnOpen has already cleared isReconnecting. On failure, the flag is
            // cleared here so the next call can try again.
            if (webSocket != null && !webSocket.IsOpen)
            {
                Close();
                isReconnecting = false;
                Debug.Log($"{logTag} {code} {recreateSession} 重连失败 等待重试...");
            }
        }
        /// <summary>
        /// Reopens the existing socket object instead of building a new one. After Close or
        /// DisposeWS the field is null, so this only logs a warning and returns.
        /// </summary>
        public async FSTask TryReconnectWithoutNewSocket(int delay = 2000)
        {
            if (webSocket == null)
            {
                Debug.LogWarning($"[WSClient] 无法重连：webSocket 为 null");
                return;
            }

            if (webSocket.IsOpen)
            {
                Debug.Log($"[WSClient] WebSocket 已连接，无需重连");
                return;
            }


            try
            {
                isReconnecting = true;
                // isReconnecting is set before Open so that OnOpen reports a reconnect to
                // OnConnected.
                webSocket.Open();
            }
            catch (Exception e)
            {
                Debug.LogError($"[WSClient] StartOpen 重连失败: {e.Message}");
                isReconnecting = false;
                return;
            }

            // A successful open clears isReconnecting through OnOpen. Otherwise it is cleared here
            // once the delay expires.
            await FSTask.Delay(delay);
            if (!webSocket.IsOpen)
            {
                isReconnecting = false;
                Debug.Log($"[WSClient] 无实例重连失败，等待下次尝试");
            }
        }
        /// <summary>
        /// 关闭链接 
        /// 1000 NormalClosure raise OnClosed
        /// </summary>
        /// <param name="msg"></param>
        public void Close(string msg = "Client Close")
        {
            if (webSocket != null)
            {
                // 防止 Close 触发 OnDisconnected -> TryReconnect -> 递归 Close
                wasConnected = false;
                webSocket.Close(WebSocketStatusCodes.NormalClosure, msg);
                // DisposeWS also empties the received queue, so closing drops unread received
                // messages. Messages cached for resend are kept.
                DisposeWS();
            }
        }

        /// <summary>
        /// 发消息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cache">如果当前没有连接，是否要发送，来恢复之后发送消息</param>
        public bool SendMsg(string msg, bool cache = true, bool checkSession = true)
        {
            // Returns true only when the message was sent immediately. A message that was cached,
            // and one that was refused, both return false.
            return SendBuffered(msg, cache, checkSession);
        }

        public bool SendMsg(JsonData msg, bool cache = true, bool checkSession = true)
        {
            // A null JsonData is refused before serialisation and is never cached.
            if (msg == null) return false;
            return SendBuffered(msg.ToJson(), cache, checkSession);
        }

        /// <summary>
        /// 发送二进制数据
        /// </summary>
        /// <param name="data">字节流数据</param>
        /// <param name="cache">如果当前没有连接，是否要发送，来恢复之后发送消息</param>
        public bool SendBinary(byte[] data, bool cache = true, bool checkSession = true)
        {
            if (data == null) return false;
            return SendBuffered(data, cache, checkSession);
        }

        /// <summary>
        /// Resets the session state and both queues but leaves wasConnected and the socket
        /// untouched.
        /// </summary>
        public void ClearWsData()
        {
            isReconnecting = false;
            isRecovering = false;
            sessionId = null;
            headers.Clear();
            ClearMsg();
        }
        public void ClearMsg()
        {
            receivedMsgCache.Clear();
            sendMsgCache.Clear();
        }

        /// <summary>
        /// Drains the whole queue in order and calls webSocket.Send directly, with no check for an
        /// open socket or for isRecovering. Each message is dequeued before it is sent.
        /// </summary>
        public void ResendCachedMessages()
        {
            while (sendMsgCache.Count > 0)
            {
                object message = sendMsgCache.Dequeue();
                if (message is byte[] bytes)
                {
                    webSocket.Send(bytes);
                    Debug.Log($"{logTag} 重发字节流: {bytes.Length}");
                }
                else if (message is string str)
                {
                    webSocket.Send(str);
                    Debug.Log($"{logTag} 重发消息: {str}");
                }
                else
                {
                    Debug.LogWarning($"{logTag} 重发消息 跳过未知消息类型: {message.GetType().Name}");
                }
            }
        }



        #region 内部函数
        private void Update()
        {
            // Uses real time, so the pacing is not affected by the game's time scale.
            if (Time.realtimeSinceStartup - lastUpdateTime >= interval)
            {
                lastUpdateTime = Time.realtimeSinceStartup;
                ConsumeMessages();
            }
            // Fires on every late update, including frames where no messages are consumed.
            OnUpdate?.Invoke();
        }

        private void ConsumeMessages()
        {
            try
            {
                int count = 0;
                // Null entries are skipped without counting toward the per-pass limit.
                while (receivedMsgCache.Count > 0 && count < maxProcessMsgPerFrame)
                {
                    object msg = receivedMsgCache.Dequeue();
                    if (msg == null)
                        continue;

                    switch (msg)
                    {
                        case byte[] bytes:
                            OnRecievedBinary?.Invoke(bytes);
                            break;
                        case string text:
                            OnRecievedMessage?.Invoke(text);
                            break;
                        default:
                            Debug.LogWarning($"{logTag} 未知消息类型: {msg.GetType().Name}");
                            break;
                    }

                    count++;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"{logTag} ConsumeMessages 异常: {e.Message}\n{e.StackTrace}");
            }
        }

        #region 消息缓存和发送
        private bool SendBuffered(string json, bool cache = true, bool checkSession = true)
        {
            return SendBufferedCore(
                () => webSocket.Send(json),
                cache,
                () =>
                {
                    sendMsgCache.Enqueue(json);
                    Debug.Log($"{logTag} 消息已缓存等待重发: {json}");
                },
                checkSession);
        }
        private bool SendBuffered(byte[] data, bool cache = true, bool checkSession = true)
        {
            return SendBufferedCore(
                () => webSocket.Send(data),
                cache,
                () =>
                {
                    sendMsgCache.Enqueue(data);
                    Debug.Log($"{logTag} 字节流已缓存等待重发 data.Length: {data.Length}");
                },
                checkSession);
        }
        /// <summary>
        /// 通用发送逻辑
        /// </summary>
        private bool SendBufferedCore(
            Action sendAction,
            bool cache = true,
            Action cacheAction = null,
            bool checkSession = true)
        {
            // The session check comes first, so with checkSession set and no session, the message
            // is neither sent nor cached.
            if (checkSession && string.IsNullOrEmpty(sessionId))
            {
                Debug.LogWarning($"{logTag} session 尚未建立，无法发送字节流");
                return false;
            }
            // While isRecovering is true, messages go to the cache even if the socket is open. For
            // example, with cache true, SendMsg("a") queues "a" and returns false.
            if (webSocket != null && webSocket.IsOpen && !isRecovering)
            {
                sendAction?.Invoke();
                return true;
            }

            if (cache)
            {
                cacheAction?.Invoke();
                return false;
            }

            return false;
        }
        private void HandleCacheOverflow()
        {
            try
            {
                // Overflow on a socket that is not open is ignored. The incoming message is still
                // dropped by the caller.
                if (webSocket != null && webSocket.IsOpen)
                {
                    if (OnMsgCacheOverFlow != null)
                    {
                        OnMsgCacheOverFlow.Invoke();
                    }
                    else 
                    {
                        // With no overflow handler, the client closes itself. DisposeWS then
                        // empties the received queue.
                        Close("消息缓存溢出");
                    }
                    Debug.LogWarning($"{logTag} HandleCacheOverflow called due to cache overflow.");
                } 
            }
            catch (Exception e)
            {
                Debug.LogError($"{logTag} HandleCacheOverflow 异常: {e.Message}");
            }
        }
        #endregion

        private void DisposeWS()
        {
            // Nulling the field is what makes isOpen false and blocks further direct sends until
            // Connect runs again.
            webSocket = null;
            receivedMsgCache.Clear();
        }
        #endregion
    }
}

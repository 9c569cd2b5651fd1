/*
 * Keeps one shared WebSocket to a gesture-recognition endpoint, sends JPEG frames as binary
 * messages and hands each incoming text reply to the oldest waiting request through a FIFO queue
 * of completion sources. ConnectAsync builds the URL from an access token and an
 * environment-dependent host, opens the socket and waits until OnWsOpen, OnWsClosed or a timer
 * settles _openTcs. DetectAsync only sends once connected; each request ends on its reply, its own
 * timer, a close or Disconnect, whichever comes first, because every path uses TrySetResult.
 * OnWsClosed fails all waiting requests and, unless Disconnect set _disposing, schedules
 * spaced-out reconnects for every close code except 1008.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using Best.WebSockets;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 常连 ws 客户端：/hand-detect/ws/recognize_gesture_stream
    /// token 取自 AppProxy，host 由 WebAPI 的测试/正式环境决定。
    /// 每发送一帧 JPG（二进制），服务端回一条 JSON；响应按发送顺序与等待队列一一对应。
    /// 关闭码 1008 视为 token 无效，不再重连；其余关闭码退避后重连。
    /// </summary>
    public class HandGestureWsClient
    {
        const string TAG = "[HandGestureWs] ";

        // 手势推断 WebSocket 路径
        const string WS_PATH = "/hand-detect/ws/recognize_gesture_stream";

        // ---------- 重连（指数退避） ----------
        private const int RECONNECT_BASE_MS = 1000;
        private const int RECONNECT_MAX_MS = 8000;
        /// <summary>
        /// Counts consecutive failed reconnects; the counter goes back to zero only after a
        /// successful reconnect or a Disconnect call.
        /// </summary>
        private const int RECONNECT_MAX_ATTEMPTS = 8;
        private const int DEFAULT_TIMEOUT_MS = 3000;
        private const int CONNECT_TIMEOUT_MS = 5000;

        // ---------- 单例 ----------
        private static HandGestureWsClient s_instance;
        /// <summary>
        /// Created on first access and then reused, so every caller shares one socket, one queue
        /// and one reconnect state.
        /// </summary>
        public static HandGestureWsClient Instance => s_instance ?? (s_instance = new HandGestureWsClient());

        private WebSocket _ws;
        /// <summary>
        /// Replies carry nothing this class matches on, so pairing relies purely on order: the
        /// first reply always settles the earliest entry still in the queue.
        /// </summary>
        private readonly Queue<FSTaskCompletionSource<HandGestureResult>> _pending =
            new Queue<FSTaskCompletionSource<HandGestureResult>>();
        /// <summary>
        /// Guards only the queue; the flags and _ws are read and written without it.
        /// </summary>
        private readonly object _pendingLock = new object();
        private string _url;
        private bool _connected;
        private bool _disposing;
        /// <summary>
        /// Non-null only while ConnectAsync is waiting; OnWsOpen, OnWsClosed, Disconnect and the
        /// connect timer race to settle it, and the first TrySetResult wins.
        /// </summary>
        private FSTaskCompletionSource<bool> _openTcs;

        private int _reconnectAttempts;
        /// <summary>
        /// Keeps a second backoff loop from starting while one is already sleeping.
        /// </summary>
        private bool _reconnectScheduled;

        // 调用方可感知的连接状态（外部别直接读 _connected，
        // 因为内部会重连/清空队列，状态瞬时不稳）
        public bool IsConnected => _connected;

        /// <summary>
        /// 主动建一次连接以便后续 DetectAsync 直接发 frame（不返回当前结果）。
        /// 已连通则立即返 true；超时或失败返 false。
        /// </summary>
        public async FSTask<bool> ConnectAsync(int timeoutMs = CONNECT_TIMEOUT_MS)
        {
            if (_connected) return true;

            var creds = GetUserCredentials();
            string token = creds.Token;
            string host = GetGestureHost();
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(host))
            {
                HotLog.Warn($"{TAG}连接失败: token 或 host 为空 (token_len={token?.Length ?? 0}, host={host})");
                return false;
            }
            string wsBase = host.Replace("https://", "wss://").Replace("http://", "ws://");
            _url = $"{wsBase}{WS_PATH}?token={Uri.EscapeDataString(token)}";

            HotLog.Info($"{TAG}Open");
            _connected = false;
            // Cleared so that a client stopped by Disconnect can connect again.
            _disposing = false;
            _openTcs = new FSTaskCompletionSource<bool>();

            try
            {
                _ws = new WebSocket(new Uri(_url));
                _ws.OnOpen = (_) => OnWsOpen();
                _ws.OnMessage = (_, msg) => OnWsMessage(msg);
                _ws.OnClosed = (_, code, reason) => OnWsClosed(code, reason);
                _ws.Open();
            }
            catch (Exception ex)
            {
                HotLog.Warn($"{TAG}构造/打开异常: {ex.Message}");
                // No timer is started on this path, so the method returns false at once.
                _openTcs = null;
                return false;
            }

            // Not awaited; after timeoutMs it settles this particular source with false, so a late
            // timer cannot affect a later connect attempt that has its own source.
            TimeoutConnectAsync(_openTcs, timeoutMs);
            bool opened = false;
            try
            {
                opened = await _openTcs.Task;
            }
            catch (Exception ex)
            {
                HotLog.Warn($"{TAG}等待 OnOpen 异常: {ex.Message}");
            }
            finally
            {
                // 等待结束即清空
                _openTcs = null;
            }
            if (!opened)
            {
                HotLog.Warn($"{TAG}连接超时/失败 (url={wsBase}{WS_PATH})");
                // The socket is detached from this client first, so a late OnOpen cannot mark the
                // client connected; if it opens anyway it closes itself. Its close still reaches
                // OnWsClosed (and so the reconnect) while no newer socket has replaced it.
                var stale = _ws;
                if (stale != null)
                {
                    stale.OnOpen = (ws) => ws.Close(WebSocketStatusCodes.NormalClosure, "connect timeout");
                    stale.OnMessage = null;
                    stale.OnClosed = (ws, code, reason) => { if (ws == _ws) OnWsClosed(code, reason); };
                }
                // TryClose only closes a socket that is already open; the next step covers one
                // that is still handshaking.
                TryClose(WebSocketStatusCodes.NormalClosure, "connect timeout");
                try
                {
                    // A socket that is still connecting is closed as well.
                    if (stale != null && !stale.IsOpen) stale.Close(WebSocketStatusCodes.NormalClosure, "connect timeout");
                }
                catch (Exception ex) { HotLog.Warn($"{TAG}关闭异常: {ex.Message}"); }
                _connected = false;
            }
            return opened;
        }

        /// <summary>
        /// 发送一张 JPEG 字节 → 等服务端返回。
        /// ws.Send(jpgBytes) 直接发 binary 帧；响应由 HandGestureRemoteClient.ParseResponse 转换成 HandGestureResult。
        /// </summary>
        public async FSTask<HandGestureResult> DetectAsync(byte[] jpgBytes, int timeoutMs = DEFAULT_TIMEOUT_MS)
        {
            // Bad input and a missing connection return a failed result instead of throwing; the
            // size limit is 2 * 1024 * 1024 = 2,097,152 bytes.
            if (jpgBytes == null || jpgBytes.Length == 0)
                return HandGestureResult.Fail(HandDetectStatus.NetworkError, "empty jpg bytes");
            if (!_connected || _ws == null)
                return HandGestureResult.Fail(HandDetectStatus.NetworkError, "ws not connected");
            // 防止超大帧（上限 2MB）
            if (jpgBytes.Length > 2 * 1024 * 1024)
                return HandGestureResult.Fail(HandDetectStatus.NetworkError, "jpg too large >2MB");

            var tcs = new FSTaskCompletionSource<HandGestureResult>();
            // Enqueued before Send, so a reply that arrives right away still finds its entry.
            lock (_pendingLock) _pending.Enqueue(tcs);
            try
            {
                _ws.Send(jpgBytes);
            }
            catch (Exception ex)
            {
                // Clearing removes every queued source, including other callers' sources; those
                // then end only through their own timers, with Timeout status.
                lock (_pendingLock) _pending.Clear();
                tcs.TrySetResult(HandGestureResult.Fail(HandDetectStatus.NetworkError, $"send failed: {ex.Message}"));
            }
            // Started even after a failed send; the later TrySetResult is then ignored because the
            // source is already settled.
            TimeoutDetectAsync(tcs, timeoutMs);

            HandGestureResult r;
            try
            {
                r = await tcs.Task;
            }
            catch (Exception ex)
            {
                r = HandGestureResult.Fail(HandDetectStatus.NetworkError, ex.Message);
            }
            return r;
        }

        /// <summary>
        /// 主动关闭连接并停止重连。
        /// 关闭后队列里所有等待中的 detect 会落到 NetworkError。
        /// </summary>
        public void Disconnect()
        {
            // Set first so the OnClosed raised by TryClose does not schedule a reconnect, and a
            // reconnect already sleeping stops when it checks _disposing after its delay.
            _disposing = true;
            _reconnectScheduled = false;
            _reconnectAttempts = 0;
            TryClose(WebSocketStatusCodes.NormalClosure, "client disconnect");
            FailAllPending("disconnected");
            // Releases a ConnectAsync that is still waiting, so it returns false.
            _openTcs?.TrySetResult(false);
            _connected = false;
        }

        // ============================ 内部实现 ============================

        private void OnWsOpen()
        {
            _connected = true;
            HotLog.Info($"{TAG}{(_reconnectAttempts > 0 ? $"重连成功 (attempts={_reconnectAttempts})" : "连接已建立")}");
            _openTcs?.TrySetResult(true);
        }

        private void OnWsMessage(string msg)
        {
            // 每条消息对应队列中最早等待的一帧
            var resp = HandGestureRemoteClient.ParseResponse(msg);
            FSTaskCompletionSource<HandGestureResult> tcs = null;
            lock (_pendingLock)
            {
                if (_pending.Count > 0) tcs = _pending.Dequeue();
            }
            tcs?.TrySetResult(resp);
        }

        private void OnWsClosed(WebSocketStatusCodes code, string reason)
        {
            _connected = false;
            HotLog.Warn($"{TAG}连接关闭 code={code} reason={reason}");
            // Waiting requests fail before any reconnect starts, so no old request can be paired
            // with a reply on the new socket.
            FailAllPending($"ws closed code={code}");
            _openTcs?.TrySetResult(false);

            // 客户端主动断开后触发的 OnClosed 不再重连
            if (_disposing) return;

            // 关闭码分级处理，token 失效时不反复重试
            switch (code)
            {
                case WebSocketStatusCodes.NormalClosure:
                    ScheduleReconnect();
                    break;
                // Only this code ends reconnecting; every other code, including normal closure,
                // goes through the same backoff.
                case (WebSocketStatusCodes)1008: // Policy Violation = token 无效
                    // 不再自动重连：token 无效时重连无意义，应提示调用方重新登录
                    HotLog.Warn($"{TAG}token 无效，不再重连，请重新登录");
                    break;
                case (WebSocketStatusCodes)1011: // 服务器内部错误
                    // 退避后重连
                    ScheduleReconnect();
                    break;
                case (WebSocketStatusCodes)1013: // Try Again Later = 服务器过载
                    ScheduleReconnect();
                    break;
                default:
                    ScheduleReconnect();
                    break;
            }
        }

        /// <summary>
        /// Fire-and-forget; the delay always runs its full length, and settling an already-finished
        /// source does nothing.
        /// </summary>
        private async void TimeoutConnectAsync(FSTaskCompletionSource<bool> tcs, int timeoutMs)
        {
            if (tcs == null) return;
            await FSTask.Delay(timeoutMs);
            tcs.TrySetResult(false);
        }

        private async void TimeoutDetectAsync(FSTaskCompletionSource<HandGestureResult> tcs, int timeoutMs)
        {
            if (tcs == null) return;
            await FSTask.Delay(timeoutMs);
            tcs.TrySetResult(HandGestureResult.Fail(HandDetectStatus.Timeout, "ws detect timeout"));
        }

        private async void ScheduleReconnect()
        {
            if (_reconnectScheduled) return;
            // After 8 failed attempts further closes also stop here until a success or Disconnect
            // resets the counter.
            if (_reconnectAttempts >= RECONNECT_MAX_ATTEMPTS)
            {
                HotLog.Warn($"{TAG}已达最大重连次数 {RECONNECT_MAX_ATTEMPTS}，停止重连");
                return;
            }
            _reconnectScheduled = true;
            _reconnectAttempts++;

            // Doubles per attempt and is capped: attempts 1 to 5 wait 1000, 2000, 4000, 8000 and
            // 8000 ms.
            int delay = Math.Min(RECONNECT_MAX_MS, RECONNECT_BASE_MS << (_reconnectAttempts - 1));
            HotLog.Info($"{TAG}将在 {delay}ms 后重连 (attempt={_reconnectAttempts})");
            await FSTask.Delay(delay);
            // Cleared before connecting so that a failed attempt can schedule the next one, either
            // through the recursive call below or through OnWsClosed.
            _reconnectScheduled = false;
            if (_disposing) return;
            // ConnectAsync returns true at once if a socket has already opened in the meantime.
            bool ok = await ConnectAsync();
            if (!ok)
            {
                ScheduleReconnect();
            }
            else
            {
                _reconnectAttempts = 0;
            }
        }

        private void TryClose(WebSocketStatusCodes code, string reason)
        {
            try
            {
                // Sockets that are not open are left untouched; exceptions are logged, not
                // rethrown.
                if (_ws != null && _ws.IsOpen) _ws.Close(code, reason);
            }
            catch (Exception ex) { HotLog.Warn($"{TAG}关闭异常: {ex.Message}"); }
        }

        private void FailAllPending(string reason)
        {
            lock (_pendingLock)
            {
                // Settles every waiter with NetworkError under the lock, leaving the queue empty.
                while (_pending.Count > 0)
                {
                    var tcs = _pending.Dequeue();
                    tcs?.TrySetResult(HandGestureResult.Fail(HandDetectStatus.NetworkError, reason));
                }
            }
        }

        private struct UserCredentials
        {
            public string Token;
        }

        /// <summary>
        /// Returns an empty token when the proxy is missing, is not an AppProxy, or the lookup
        /// throws; ConnectAsync then refuses to connect.
        /// </summary>
        private static UserCredentials GetUserCredentials()
        {
            var creds = new UserCredentials { Token = "" };
            try
            {
                var proxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance
                    .RetrieveProxy("AppProxy") as AppProxy;
                if (proxy != null) creds.Token = proxy.AccessToken ?? "";
            }
            catch (Exception ex) { HotLog.Warn($"{TAG}取 token 异常: {ex.Message}"); }
            return creds;
        }

        /// <summary>
        /// gestureflow 基础域名（按测试/正式环境区分）。
        /// </summary>
        private static string GetGestureHost()
        {
            try
            {
                // The host depends only on WebAPI.IsTesting; if reading it throws, the empty
                // string returned below makes ConnectAsync fail.
                return WebAPI.IsTesting
                    ? "https://gestureflow.testing.example"
                    : "https://gestureflow.example";
            }
            catch (Exception ex) { HotLog.Warn($"{TAG}取 gestureflow host 异常: {ex.Message}"); }
            return "";
        }
    }
}

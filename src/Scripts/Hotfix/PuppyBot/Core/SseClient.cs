/*
 * Implements a Server-Sent Events client on top of BestHTTP that opens a GET or POST request,
 * decodes response bytes as UTF-8 as they arrive, cuts the text into blank-line-separated frames
 * and raises OnEvent, OnComment, OnOpen, OnError and OnComplete. Segments are pulled from the
 * response stream on the download-started and download-progress callbacks, so parsing runs inside
 * those library callbacks. When the request finishes, the client either schedules a new request
 * that resends the last event id, or waits a short delay and then disposes the detached stream and
 * clears its request state. The _request field doubles as the busy marker that makes repeated
 * Start calls no-ops.
 */
using Best.HTTP;
using Scripts.Application.PluginExtend; // LenientDownloadContentStream
using System;
using System.IO;
using System.Text;
using Best.HTTP.Response; // DownloadContentStream
using Best.HTTP.Shared.PlatformSupport.Memory; // BufferSegment, BufferPool
using UnityEngine;
using VeryFS.Utilities.Async; // FSTimer

namespace Scripts.Hotfix.PuppyBot.Core
{
    /// <summary>
    /// 使用 BestHTTP 的自定义 Server-Sent Events 客户端实现
    /// </summary>
    public sealed class SseClient : IDisposable
    {
        private readonly Uri _uri;
        private HTTPRequest _request;
        /// <summary>
        /// Carries an incomplete multi-byte UTF-8 sequence from one segment into the next; it is
        /// reset only on reconnect and in cleanup.
        /// </summary>
        private readonly Decoder _utf8Decoder = Encoding.UTF8.GetDecoder(); // .NET Decoder 支持持续解码
        /// <summary>
        /// Holds decoded text after the last complete frame, i.e. everything not yet followed by a
        /// blank line.
        /// </summary>
        private readonly StringBuilder _buffer = new StringBuilder();
        private bool _disposed;
        private bool _stopping;
        /// <summary>
        /// Kept across restarts so a reconnect can resume through the Last-Event-ID header; an
        /// empty id from the server clears it in effect, because empty values are not sent.
        /// </summary>
        private string _lastEventId;

        private byte[] _postBody;
        private bool _usePost;

        /// <summary>
        /// A null delegate counts as false, so the client never reconnects unless this is set.
        /// </summary>
        public Func<bool> ShouldReconnect;
        private FSTimer _reconnectTimer;
        private FSTimer _streamDisposeTimer;   // dispose 延迟，防止请求仍在线程中 TryAdd
        private const int StreamDisposeDelayMs = 500;
        private Best.HTTP.Response.DownloadContentStream _detachedStream; // 脱离管理后保存的流引用

        public Action<string, string> OnEvent;   // (eventType, data)
        public Action<string> OnComment;         // 注释
        public Action<string> OnError;           // 错误消息
        public Action OnOpen;                    // 响应头到达时调用
        public Action OnComplete;                // 连接正常关闭

        // 连接超时，可外部调整
        public TimeSpan ConnectTimeout = TimeSpan.FromSeconds(30);
        // 总请求超时，SSE 是长连接
        public TimeSpan OverallTimeout = TimeSpan.FromDays(1);
        /// <summary>
        /// Zero or a negative value makes ScheduleReconnect start the new request synchronously
        /// inside OnFinished.
        /// </summary>
        public int ReconnectDelayMs = 1000;
        // 类型为 Action<HTTPRequest>，用于附加请求头（如用户态、应用标识）
        public Action<HTTPRequest> ConfigureRequest;

        // 标识完成已处理，防止超时/错误路径重复触发 OnComplete
        private bool _finishedHandled;

        public SseClient(string url) : this(new Uri(url)) { }

        public SseClient(Uri uri)
        {
            _uri = uri;
        }

        public void StartGet()
        {
            // A non-null _request means a connection is active or still awaiting its delayed
            // cleanup, so the call is ignored.
            if (_disposed || _request != null) return;
            _usePost = false;
            _postBody = null;
            InternalStart();
        }

        public void StartPost(byte[] bodyBytes)
        {
            if (_disposed || _request != null) return;
            _usePost = true;
            // StartPost(null) sends an empty POST body, whereas Start(null) chooses GET instead.
            _postBody = bodyBytes ?? Array.Empty<byte>();
            InternalStart();
        }

        public void Start(byte[] postBody = null)
        {
            if (_disposed || _request != null) return;
            // Null selects GET and any array, even an empty one, selects POST.
            if (postBody == null) StartGet(); else StartPost(postBody);
        }

        private void InternalStart()
        {
            _stopping = false;
            _finishedHandled = false;
            _buffer.Clear(); // 保留解码器路径
            _detachedStream = null;

            var method = _usePost ? HTTPMethods.Post : HTTPMethods.Get;
            _request = new HTTPRequest(_uri, method, OnFinished);

            _request.DownloadSettings.DownloadStreamFactory = (req, resp, handler) =>
                    new LenientDownloadContentStream(resp, req.DownloadSettings.ContentStreamMaxBuffered, handler);

            // 强制非压缩响应体，避免 gzip(zlib) 与内部/SSE 流切分产生中间缓冲，加快逐事件派发
            _request.SetHeader("Accept", "text/event-stream");
            _request.SetHeader("Cache-Control", "no-cache");
            _request.SetHeader("Connection", "keep-alive");
            // _lastEventId is only set by HandleFrame, so the first connection never sends this
            // header.
            if (!string.IsNullOrEmpty(_lastEventId)) _request.SetHeader("Last-Event-ID", _lastEventId);
            _request.RemoveHeader("Accept-Encoding"); // 明确禁用压缩

            // 更宽松的超时设置
            _request.TimeoutSettings.ConnectTimeout = ConnectTimeout; // 与环境配合
            // Both timeouts are read on every start, so changing them affects the next reconnect,
            // not the running request.
            _request.TimeoutSettings.Timeout = OverallTimeout;     // 长连接期望值

            _request.RetrySettings.MaxRetries = 0; // 在此自定义重连

            _request.DownloadSettings.DisableCache = true;

            // 仅在 POST 时启用请求体上传
            if (_usePost)
            {
                _request.SetHeader("Content-Type", "application/json");
                _request.UploadSettings.UploadStream = new MemoryStream(_postBody);
            }

            // 允许外部补充头（如 uid / X-Bot-Uid / X-App-Id）
            ConfigureRequest?.Invoke(_request);

            // 响应头到达时分离增量流，防止 Abort 或库自动释放干扰数据
            _request.DownloadSettings.OnHeadersReceived = (req, resp, hdrs) =>
            {
                if (_disposed) return;
                // 关键: 宣称所有权，使得 BestHTTP 的 close/abort 流程不会在后台线程自动 Dispose 流
                if (resp?.DownStream != null && !resp.DownStream.IsDetached)
                {
                    resp.DownStream.IsDetached = true;      // 所有权交给客户端
                    // Only the first non-detached stream is recorded; InternalStart clears this
                    // reference for each new request.
                    _detachedStream = resp.DownStream;      // 后续流程可直接访问
                }
                OnOpen?.Invoke();
            };
            _request.DownloadSettings.OnDownloadStarted = (req, resp, stream) =>
            {
                if (_disposed) return;
                // Draining here as well as on progress lets data already buffered when the body
                // starts be parsed without waiting for the next progress tick.
                DrainAvailableSegments();
            };
            _request.DownloadSettings.OnDownloadProgress = (req, downloaded, contentLength) =>
            {
                if (_disposed) return;
                DrainAvailableSegments();
            };
            // 取消请求时不在此处释放流，由延迟释放流程统一处理
            _request.OnCancellationRequested = r =>
            {
            };

            // OnFinished is passed to the constructor, so it is the completion callback for this
            // request object.
            _request.Send();
        }

        /// <summary>直接从响应流中消费已到达的数据段。</summary>
        private void DrainAvailableSegments()
        {
            // Prefers the stream claimed in OnHeadersReceived and falls back to the response's own
            // stream if the header callback did not detach one.
            var stream = _detachedStream ?? _request?.Response?.DownStream;
            if (stream == null) return;

            BufferSegment seg;
            while (stream.TryTake(out seg))
            {
                try
                {
                    // A failure in one segment is logged and the loop continues with the next
                    // segment, so one bad chunk does not stop the stream.
                    AppendIncrement(seg.Data, seg.Offset, seg.Count);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError("[SSE] Decode segment error: " + e.Message);
                }
                finally
                {
                    BufferPool.Release(seg); // 无论解析是否成功都归还缓冲区
                }
            }
        }

        /// <summary>使用持久化解码器将增量字节追加到缓冲区。</summary>
        private void AppendIncrement(byte[] bytes, int offset, int count)
        {
            if (bytes == null || count <= 0) return;
            if (offset < 0 || count < 0 || offset + count > bytes.Length)
            {
                UnityEngine.Debug.LogWarning($"[SSE] Invalid decode range offset={offset} count={count} len={bytes.Length}");
                return;
            }
            // The character count is computed first so the temporary array fits exactly; GetChars
            // then consumes the bytes and advances the decoder state.
            int charCount = _utf8Decoder.GetCharCount(bytes, offset, count);
            if (charCount == 0) return;
            char[] tmp = new char[charCount];
            _utf8Decoder.GetChars(bytes, offset, count, tmp, 0);
            _buffer.Append(tmp);
            ParseFrames();
        }

        private void ParseFrames()
        {
            // The whole buffer is normalised each time, so a CRLF split across two segments
            // becomes one newline once both halves arrive. Example: "data: a\n\ndata: b" yields
            // frame "data: a", idx becomes 9 and "data: b" stays buffered.
            string all = _buffer.ToString().Replace("\r\n", "\n");
            int idx = 0;
            while (true)
            {
                int splitIdx = all.IndexOf("\n\n", idx, StringComparison.Ordinal);
                if (splitIdx < 0) break;
                string frame = all.Substring(idx, splitIdx - idx);
                idx = splitIdx + 2;
                HandleFrame(frame);
            }
            // The buffer is only rewritten when at least one frame was consumed; otherwise it
            // keeps its raw text unchanged.
            if (idx > 0)
            {
                _buffer.Clear();
                int remain = all.Length - idx;
                if (remain > 0) _buffer.Append(all, idx, remain);
            }
        }

        private void HandleFrame(string frame)
        {
            // Empty frames come from runs of extra blank lines and are skipped.
            if (string.IsNullOrEmpty(frame)) return;
            string eventType = "message";
            StringBuilder dataBuilder = new StringBuilder();
            string id = null;
            var lines = frame.Split(new[] { '\n' }, StringSplitOptions.None);
            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line)) continue;
                // The comment text is passed without its leading colon and without trimming, so ":
                // ping" gives " ping".
                if (line[0] == ':') { OnComment?.Invoke(line.Substring(1)); continue; }
                int colon = line.IndexOf(':');
                string field, value;
                // The field name is trimmed and all leading whitespace of the value is removed; a
                // line without a colon is a field with an empty value. Unknown fields such as
                // retry are ignored.
                if (colon >= 0) { field = line.Substring(0, colon).Trim(); value = line.Substring(colon + 1).TrimStart(); }
                else { field = line.Trim(); value = string.Empty; }
                switch (field)
                {
                    case "event": if (!string.IsNullOrEmpty(value)) eventType = value; break;
                    // Each data line adds Environment.NewLine, so "data: x" and "data: y" join to
                    // "x", newline, "y". A bare "data:" still makes the builder non-empty, so an
                    // event with empty data is raised.
                    case "data": dataBuilder.AppendLine(value); break;
                    case "id": id = value; break;
                }
            }
            if (id != null) _lastEventId = id;
            if (dataBuilder.Length > 0)
            {
                // Only the newline after the final data line is removed.
                string data = dataBuilder.ToString().TrimEnd('\n', '\r');
                OnEvent?.Invoke(eventType, data);
            }
        }

        private void OnFinished(HTTPRequest req, HTTPResponse resp)
        {
            if (_disposed || _finishedHandled) return;
            _finishedHandled = true; // OnFinished 为请求生命周期唯一入口
            // A 2xx response that ends normally reports completion. An exception, a missing
            // response or any other status reports an error, with the exception message taking
            // priority over the status text.
            if (req.Exception != null || resp == null || resp.StatusCode < 200 || resp.StatusCode >= 300)
                OnError?.Invoke(req.Exception?.Message ?? (resp != null ? "SSE HTTP status " + resp.StatusCode : "SSE connection closed"));
            else
                OnComplete?.Invoke();

            // A closing caused by Stop or Dispose never reconnects, even if ShouldReconnect would
            // allow it.
            if (_stopping)
            {
                BeginDelayedStreamDispose();
                return;
            }

            if (ShouldReconnect?.Invoke() == true && !_disposed)
            {
                _utf8Decoder.Reset();
                _buffer.Clear();
                CancelReconnectTimer();
                // Clearing the request here is what lets InternalStart pass the busy check when
                // the reconnect fires.
                _request = null; // OnFinished 后请求对象已失效
                ScheduleReconnect();
            }
            else
            {
                BeginDelayedStreamDispose();
            }
        }

        /// <summary>延迟释放 detached 流，确保 OnDownloadProgress 等回调已全部完成。</summary>
        private void BeginDelayedStreamDispose()
        {
            // Only one delayed dispose can be pending; later calls while it waits are ignored.
            if (_streamDisposeTimer != null) return;
            _streamDisposeTimer = FSTimer.Create((int)StreamDisposeDelayMs, _ =>
            {
                _streamDisposeTimer = null;
                SafeDisposeStream();
                // The request is only cleared here, so once a connection ends without
                // reconnecting, Start stays ignored for about StreamDisposeDelayMs.
                CleanupRequestObjects();
            });
        }

        /// <summary>安全释放 detached 的响应流。</summary>
        private void SafeDisposeStream()
        {
            try
            {
                _detachedStream?.Dispose();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("[SSE] Stream dispose warning: " + ex.Message);
            }
            _detachedStream = null;
        }

        /// <summary>清理请求相关对象。</summary>
        private void CleanupRequestObjects()
        {
            CancelReconnectTimer();
            _request = null;
            _utf8Decoder.Reset();
            _buffer.Clear();
        }

        private void ScheduleReconnect()
        {
            // While this timer waits, _request is null, so Stop only cancels the timer and Start
            // may begin a new connection directly.
            if (ReconnectDelayMs > 0)
            {
                _reconnectTimer = FSTimer.Create((int)ReconnectDelayMs, _ =>
                {
                    _reconnectTimer = null;
                    if (_disposed) return;
                    InternalStart();
                });
            }
            else
            {
                InternalStart();
            }
        }

        public void Stop()
        {
            // A pending reconnect is cancelled; otherwise stop before start or after a finish is
            // ignored; the actual cleanup happens in OnFinished once the abort completes.
            CancelReconnectTimer();
            if (_disposed || _request == null) return;
            _stopping = true;
            _request.Abort();
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _stopping = true;
            // A request that is still running is aborted; otherwise the detached stream is
            // scheduled for delayed disposal. The _disposed flag set above stops any further
            // parsing and callbacks.
            if (_request != null && _request.State < HTTPRequestStates.Finished)
                _request.Abort();
            else
                BeginDelayedStreamDispose();
        }

        private void CancelReconnectTimer()
        {
            if (_reconnectTimer != null)
            {
                _reconnectTimer.Cancel();
                _reconnectTimer = null;
            }
        }
    }
}

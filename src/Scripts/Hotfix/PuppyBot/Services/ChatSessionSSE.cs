/*
 * Streams one chat reply over server-sent events. StartSse posts a JSON body with the user,
 * session and prompt to the chat endpoint, copies cached HTTP headers onto the request, and
 * forwards assistant text fragments to the message callback as they arrive. Completion goes to the
 * done callback, and transport errors go to the error callback. Stop tears down the client.
 * Dispose also drops the callbacks, so nothing fires afterwards.
 */
using System;
using System.Text;
using LitJson;
using Scripts.Hotfix.PuppyBot.Core;
using VeryFS.Framework.App;

namespace Scripts.Hotfix.PuppyBot.Services
{
    public class ChatSessionSSE : IDisposable
    {
        private SseClient _sseClient;

        private readonly long _userId;
        private string _prompt;
        private readonly string _sessionId;
        private Action<string> _onMsg;
        private Action _onDone;
        private Action<string> _onError;
        private string _businessKey;
    
          // 增加重连计数器与限制
        private int _reconnectAttempts = 0;
        /// <summary>
        /// With the limit at 0, ShouldReconnect raises the counter to 1 on its first call and
        /// returns false, so a dropped stream is not retried.
        /// </summary>
        private const int MaxReconnectAttempts = 0; // 可按需调整
        public ChatSessionSSE(long userId,string sessionId, string prompt, Action<string> onMsg, Action onDone, Action<string> onError, string businessKey)
        {
            _userId = userId;
            _sessionId = sessionId;
            _prompt = prompt;
            _onMsg = onMsg;
            _onDone = onDone;
            _onError = onError;
            _businessKey = businessKey;
        }
        public void Start()
        {
            StartSse();
        }
        public void Stop()
        {
            _sseClient?.Stop();
            _sseClient?.Dispose();
            _sseClient = null;
        }
        private void StartSse()
        {
            // Blocks a second Start from opening a parallel stream; Stop sets the field back to
            // null, so Start can reopen afterwards.
            if (_sseClient != null) return;
            var url = BuildSseUrl();
            var bodyJson = BuildBodyJson();
            var bytes = System.Text.Encoding.UTF8.GetBytes(bodyJson);
            // 获取缓存的 header
            var cacheHeaders = HttpRequest.Instance.GetCachedHeader();
            _sseClient = new SseClient(url)
            {
                OnOpen = () =>
                {
                    // A successful open resets the retry count, so each later drop gets the full
                    // allowance again.
                    _reconnectAttempts = 0;
                },
                OnEvent = (evt, data) =>
                {
                    // Events with any other name are ignored.
                    if (evt != "message" && evt != "delta") return;
                    try
                    {
                        var json = JsonMapper.ToObject(data);
                        if (json.ContainsKey("content"))
                        {
                            var c = json["content"];
                            var role = c.ReadString("role", "");
                            var text = c.ReadString("content", "");
                            // Fragments from other roles and the [DONE] marker are filtered out,
                            // so only assistant text reaches the caller.
                            if (role == "assistant" && text != "[DONE]")
                            {
                                _onMsg?.Invoke(text);
                            }
                        }
                    }
                    catch
                    {
                        // Error strings follow a "code : message" form; an unparseable payload is
                        // reported with its raw data and does not stop the stream.
                        _onError?.Invoke("401 : 消息解析错误 " + data);
                    }
                   
                },
                OnComment = _ => {  },
                OnError = err =>
                {
                    _onError?.Invoke("1 : " + err);
                },
                OnComplete = () => _onDone?.Invoke(),

                
                ShouldReconnect = () =>
                {
                    // 未超过最大重连次数
                    _reconnectAttempts++;
                    return _reconnectAttempts <= MaxReconnectAttempts;
                },
                ConfigureRequest = (req) =>
                {
                    // cacheHeaders was fetched when StartSse ran, and ConfigureRequest reuses that
                    // result rather than asking again.
                    if (cacheHeaders != null)
                    {
                        foreach (var kv in cacheHeaders)
                        {
                            req.SetHeader(kv.Key, kv.Value);
                        }
                    }
                }
            };
            
            _sseClient.Start(bytes);
        }

        private string BuildSseUrl()
        {
            var url = WebAPI.Instance.PyApiHost + "/third-proxy-service/v1/ai/streamChat";
            return url;
        }

        private string BuildBodyJson()
        {
            // A null prompt is sent as an empty string, and business is added only when a key was
            // supplied.
            var prompt = _prompt ?? string.Empty;
            var json = new JsonData
            {
                ["sessionId"] = _sessionId,
                ["userId"] = _userId,
                ["prompt"] = prompt
            };
            if (!string.IsNullOrEmpty(_businessKey))
                json["business"] = _businessKey;

            if (!string.IsNullOrEmpty(_sessionId))
                json["sessionId"] = _sessionId;

            return json.ToJson();
        }

        public void Dispose()
        {
            Stop();
            _onMsg = null;
            _onDone = null;
            _onError = null;
            _prompt = null;
        }
    }
}

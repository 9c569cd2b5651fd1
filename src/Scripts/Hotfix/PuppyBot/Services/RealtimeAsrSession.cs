/*
 * Runs one streaming speech-recognition task over a WebSocket. Start connects; the first
 * connection sends a StartTranscription request under a fresh task id. Audio passed to AppendAudio
 * is cached until the server answers TranscriptionStarted, then flushed, and later chunks are sent
 * live. Server messages for that task drive the begin, partial and sentence callbacks. Finish
 * sends StopTranscription, and a TranscriptionCompleted message, a handling exception or an
 * explicit Dispose tears the connection down and drops the callbacks.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using static UnityEngine.Networking.UnityWebRequest;

namespace Scripts.Hotfix.PuppyBot.Services
{
    public class RealtimeAsrSession : IDisposable
    {
        private WSClient ws;
        private string _taskId;
        private readonly long _userId;
        private readonly string _token;
        private readonly string _appkey = "YOUR_ALIYUN_APPKEY";
        private readonly int _sampleRate;
        private readonly string _audioFormat;
        /// <summary>
        /// Sentence-ending silence in milliseconds, sent as max_sentence_silence; the constructor
        /// always overwrites this default.
        /// </summary>
        private readonly int _maxSilenceMs = 1000;
        /// <summary>
        /// Holds chunks appended before the server confirmed the start; they are flushed on
        /// TranscriptionStarted and emptied on SentenceBegin or Dispose.
        /// </summary>
        private List<byte[]> _cacheAudioList = new List<byte[]>();
        private bool _isBegin = false;

        public event Action _begin;
        public event Action<string> _partial;
        public event Action<string> _sentence;
        public event Action<string> _err;

        public RealtimeAsrSession(
            long userId,
            string token,
            int sampleRate,
            string audioFormat,
            int maxSilenceMs,
            Action begin,
            Action<string> partial,
            Action<string> sentence,
            Action<string> err)
        {
            _userId = userId;
            _token = token;
            _sampleRate = sampleRate;
            _audioFormat = audioFormat;
            _maxSilenceMs = maxSilenceMs;
            _begin = begin;
            _partial = partial;
            _sentence = sentence;
            _err = err;
        }

        public void Start()
        {
            var aip_host = WebAPI.Instance.AipHost.Replace("https://", "wss://");
            var url = $"{aip_host}/aliasr/ws/v1?feature=asr&uid={_userId}&token={_token}";
            
            ws = new WSClient(url, _userId, _token);
            ws.OnRecievedMessage += OnWsMessage;
            ws.OnConnected += OnWsConnect;
            ws.OnDisconnected += OnWsDisconnected;
            ws.Connect();
        }

        void OnWsConnect(bool isReconnecting)
        {
            // Reconnects keep the existing task id and send no new start request, so only the
            // first connection opens a transcription task.
            if (isReconnecting) return;
            // The "N" format gives 32 hex digits without hyphens; every later message must carry
            // this id, or OnWsMessage drops it.
            _taskId = Guid.NewGuid().ToString("N");
            ws.sessionId = _taskId;

            var startInfo = new JsonData
            {
                ["header"] = new JsonData
                {
                    ["appkey"] = _appkey,
                    ["message_id"] = Guid.NewGuid().ToString("N"),
                    ["task_id"] = _taskId,
                    ["namespace"] = "SpeechTranscriber",
                    ["name"] = "StartTranscription"
                },
                ["payload"] = new JsonData
                {
                    ["format"] = _audioFormat,
                    ["sample_rate"] = _sampleRate,
                    ["max_sentence_silence"] = _maxSilenceMs,
                    ["disfluency"] = true,
                    ["enable_intermediate_result"] = true,
                    ["enable_punctuation_prediction"] = true,
                    ["enable_inverse_text_normalization"] = true
                }
            };
            Debug.Log($"asr start info {startInfo.ToJson()}");
            ws.SendMsg(startInfo);
        }


        void OnWsMessage(string msg)
        {
            try
            {
                var data = JsonMapper.ToObject(msg);
                if (data.ContainsKey("header"))
                {
                    var header = data["header"];
                    var name = header.ReadString("name");
                    var id = header.ReadString("task_id");
                    // Messages for any other task id are logged and ignored.
                    if (id != _taskId)
                    {
                        Debug.LogError($"[PuppyBotAPI] ASR OnWsMessage taskId: {_taskId} error: {msg}, taskId error!");
                        return;
                    }

                    // 解析 payload
                    string text = "";
                    if (data.ContainsKey("payload"))
                    {
                        // Text stays empty when the message has no payload.
                        text = data["payload"].ReadString("result");
                    }

                    switch (name)
                    {
                        case "TranscriptionStarted":
                            _isBegin = true;
                            // Audio appended before the server confirmed the start is sent here
                            // so the opening of the utterance is not lost; those chunks were only
                            // cached when appended.
                            foreach (var item in _cacheAudioList)
                                ws.SendBinary(item);
                            break;
                        case "SentenceBegin":
                            // After TranscriptionStarted, AppendAudio no longer caches, so the
                            // list only holds chunks that were already flushed; clearing it here
                            // keeps it from being kept for the whole session.
                            _cacheAudioList.Clear();
                            _begin?.Invoke();
                            break;
                        case "TranscriptionResultChanged":
                            _partial?.Invoke(text);
                            break;
                        case "SentenceEnd":
                            _sentence?.Invoke(text);
                            break;
                        case "TranscriptionCompleted":
                            // The session disposes itself here, and later AppendAudio or Finish
                            // calls return early because ws is null.
                            Dispose();
                            break;
                        default:
                            Debug.Log("[PuppyBotAPI] ASR OnWsMessage skip: " + name);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or callback exception reports a generic code-1 error first, because
                // Dispose, called next, clears the error callback.
                Debug.LogError("[PuppyBotAPI] ASR OnWsMessage 异常: " + ex.Message);
                _err?.Invoke("1 : ASR异常");
                Dispose();
            }
        }

        /// <summary>
        /// Must be called after Start; audio appended while ws is null is ignored.
        /// </summary>
        public void AppendAudio(byte[] audio)
        {
            if (ws == null) return;
            // For example, three chunks appended during the handshake are cached and then sent in
            // the same order once the start is confirmed.
            if (!_isBegin)
            {
                _cacheAudioList.Add(audio);
                return;
            }
            ws.SendBinary(audio);
        }

        public void Finish()
        {
            SendStop();
        }


        void SendStop()
        {
            // Before Start or after Dispose, nothing is sent.
            if (ws == null) return;
            var stopInfo = new JsonData
            {
                ["header"] = new JsonData
                {
                    ["appkey"] = _appkey,
                    ["message_id"] = Guid.NewGuid().ToString("N"),
                    ["task_id"] = _taskId,
                    ["namespace"] = "SpeechTranscriber",
                    ["name"] = "StopTranscription"
                }
            };
            Debug.Log($"asr stop info {stopInfo.ToJson()}");
            ws.SendMsg(stopInfo);
        }
        

        void OnWsDisconnected(Best.WebSockets.WebSocketStatusCodes code, string reason)
        {
            // A normal closure is silent; any other status code reaches the error callback
            // together with the close reason.
            if (code == Best.WebSockets.WebSocketStatusCodes.NormalClosure) return;
            _err?.Invoke("1 : ASR连接断开" + reason);
        }

        public void Dispose()
        {
            if (ws != null)
            {
                // Handlers are detached before the client is destroyed, so no late message or
                // disconnect reaches this object.
                ws.OnRecievedMessage -= OnWsMessage;
                ws.OnConnected -= OnWsConnect;
                ws.OnDisconnected -= OnWsDisconnected;
                ws.DestroyWSClient();
                ws = null;
            }
            _begin = null;
            _partial = null;
            _sentence = null;
            _err = null;
            // With _isBegin reset and the cache emptied, a later Start on this object caches audio
            // again until a new TranscriptionStarted arrives.
            _isBegin = false;
            _cacheAudioList.Clear();
        }
    }
}

/*
 * Streams text to a speech-synthesis service over a WebSocket and hands the synthesized audio
 * bytes back to the caller. BuildSession picks the protocol by model name; Start opens the socket,
 * the connect handler sends a start message, and when the server acknowledges it the initial
 * prompt goes out and the start callback fires. Further text goes out through AppendPrompt,
 * FinishPrompt asks the server to end the task, and binary frames are passed straight to the PCM
 * callback. Errors reach the caller as strings of the form code : message, with 1, 403 and 404 as
 * the codes used here.
 */
using Best.WebSockets;
using LitJson;
using Scripts.Hotfix.PuppyBot.Core;
using System;
using System.Threading.Tasks;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix.PuppyBot.Services
{
    public class TtsSession : IDisposable
    {
        /// <summary>
        /// Null before Start and after Dispose; the sending paths that use ws?. drop their messages
        /// while it is null.
        /// </summary>
        protected WSClient ws;

        /// <summary>
        /// Set to a fresh GUID on each first connect; every base-protocol message carries it as
        /// task_id, and replies with any other task_id are dropped.
        /// </summary>
        protected string _taskId;
        protected readonly long _userId;
        protected readonly string _token;
        protected readonly string _prompt;
        protected readonly string _voiceName;
        protected readonly string _modelName;
        protected readonly int _sampleRate;
        protected readonly int _voiceVolume;
        protected readonly Action _start;
        protected readonly Action _fin;
        protected readonly Action<byte[]> _pcm;
        protected readonly Action<string> _err;
        protected readonly string _feature;

        protected virtual string Url
        {
            get
            {
                var scheme = WebAPI.Instance.AipHost.Replace("https://", "wss://");
                return $"{scheme}/alitts/api-ws/v1/inference?feature={_feature}&uid={_userId}&token={_token}";
            }
        }

        /// 工厂方法：根据音色选模式
        public static TtsSession BuildSession(long userId, string token, string prompt, string voiceName, string modelName,
                                            int sampleRate, int voiceVolume, Action start, Action fin, Action<string> err, Action<byte[]> pcm, string feature = "tts")
        {
            // Exact, case-sensitive match on modelName: the two listed strings choose their
            // subclasses, and any other value, null included, uses this base protocol. Only the
            // base session receives feature; the subclasses are always built with tts.
            if (modelName == "baidu-clone")
            {
                return new TtsSessionBaiduClone(userId, token, prompt, voiceName, modelName, sampleRate, voiceVolume, start, fin, err, pcm);
            }
            else if (modelName == "baidu-tts")
            {
                return new TtsSessionBaidu(userId, token, prompt, voiceName, modelName, sampleRate, voiceVolume, start, fin, err, pcm);
            }
            else
            {
                return new TtsSession(userId, token, prompt, voiceName, modelName, sampleRate, voiceVolume, start, fin, err, pcm, feature);
            }
        }

        protected TtsSession(long userId, string token, string prompt, string voiceName, string modelName, int sampleRate, int voiceVolume, Action start, Action fin, Action<string> err, Action<byte[]> pcm, string feature = "tts")
        {
            _userId = userId;
            _token = token;
            _prompt = prompt;
            _voiceName = voiceName;
            _modelName = modelName;
            _sampleRate = sampleRate;
            _voiceVolume = voiceVolume;
            _start = start; _fin = fin; _pcm = pcm; _err = err;
            _feature = feature;
        }

        public void Start()
        {
            // Handlers are attached before Connect so the first connect event reaches OnWsConnect,
            // which sends the opening message.
            ws = new WSClient(Url, _userId, _token, 5000, null, 100, 10);
            ws.OnRecievedMessage += OnWsMessage;
            ws.OnConnected += OnWsConnect;
            ws.OnDisconnected += OnWsDisconnected;
            ws.OnRecievedBinary += OnWsBinary;
            ws.Connect();
        }

        /// <summary>
        /// 追加文本
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="prompt"></param>
        public void AppendPrompt(long userId, string prompt)
        {
            // Text for another user is refused with a 404-prefixed error and nothing is sent.
            if (userId != _userId)
            {
                _err?.Invoke("404 : userId异常");
                return;
            }
            SendPrompt(prompt);
        }

        /// <summary>
        /// 完成文本
        /// </summary>
        public virtual void FinishPrompt()
        {
            // Sends finish-task with an empty input object under the current task id; the
            // task-finished reply handled in OnWsMessage is what fires the finish callback.
            JsonData finishPayload = new JsonData();
            finishPayload.SetJsonType(JsonType.Object);
            var finishDic = new JsonData
            {
                ["header"] = new JsonData
                {
                    ["action"] = "finish-task",
                    ["task_id"] = _taskId,
                    ["streaming"] = "duplex"
                },
                ["payload"] = new JsonData
                {
                    ["input"] = finishPayload,
                }
            };
            UnityEngine.Debug.Log("ali tts finish");
            ws.SendMsg(finishDic, true, true);
        }

        public void Dispose()
        {
            // Unhooks the message, connect and disconnect handlers and destroys the client; a
            // second call finds ws null and does nothing.
            if (ws != null)
            {
                ws.OnRecievedMessage -= OnWsMessage;
                ws.OnConnected -= OnWsConnect;
                ws.OnDisconnected -= OnWsDisconnected;
                ws.DestroyWSClient();
                ws = null;
            }
        }

        protected virtual void OnWsConnect(bool isReconnecting)
        {
            // A reconnect keeps the existing task: no new id and no second run-task, so only a
            // fresh connect starts synthesis.
            if (isReconnecting) return;
            _taskId = Guid.NewGuid().ToString();
            // The same id is stored on the client and sent as task_id, which OnWsMessage checks on
            // every reply.
            ws.sessionId = _taskId;

            JsonData continuePayload = new JsonData();
            continuePayload.SetJsonType(JsonType.Object);
            // All voice settings are sent once here: voice, sample rate and volume from the
            // caller, format, rate and pitch from PuppyBotConfig; later continue-task messages
            // carry only the task id and text.
            var startDic = new JsonData
            {
                ["header"] = new JsonData
                {
                    ["action"] = "run-task",
                    ["task_id"] = ws.sessionId,
                    ["streaming"] = "duplex"
                },
                ["payload"] = new JsonData
                {
                    ["task_group"] = "audio",
                    ["task"] = "tts",
                    ["function"] = "SpeechSynthesizer",
                    ["model"] = _modelName,
                    ["parameters"] = new JsonData
                    {
                        ["text_type"] = "PlainText",
                        ["voice"] = _voiceName,
                        // model:pcm_8000、pcm_16000、wav_8000、wav_16000
                        ["sample_rate"] = _sampleRate,
                        // [0,100]
                        ["volume"] = _voiceVolume,
                        ["format"] = PuppyBotConfig.VOICE_FORM,
                        ["rate"] = PuppyBotConfig.RATE,
                        ["pitch"] = PuppyBotConfig.PITCH,
                    },
                    ["input"] = continuePayload, // 先置空对象，发送时再添加text
                }
            };
            UnityEngine.Debug.Log("ali tts start info " + startDic.ToJson());
            ws.SendMsg(startDic, true, true);
        }

        protected virtual void OnWsMessage(string msg)
        {
            try
            {
                JsonData jd = JsonMapper.ToObject(msg);
                // Messages without a header, and replies whose task_id differs from the current
                // one, are skipped, so a reply tagged for another task cannot trigger this
                // session's callbacks.
                if (jd.ContainsKey("header"))
                {
                    var header = jd["header"];
                    string evt = header.ReadString("event", "");
                    var t_id = header.ReadString("task_id", "");
                    if (t_id != _taskId)
                    {
                        UnityEngine.Debug.LogError($"[PuppyBotAPI] TTS OnWsMessage error: {msg}, taskId error!");
                        return;
                    }
                    switch (evt)
                    {
                        case "task-started":
                            // The initial prompt is sent only once the server confirms the task,
                            // and only then does the start callback fire; text given to
                            // AppendPrompt goes out whenever it is called.
                            SendPrompt(_prompt);
                            _start?.Invoke();
                            break;
                        case "result-generated":
                            // No action here; synthesized audio arrives as binary frames through
                            // OnWsBinary.
                            break;
                        case "task-finished":
                            _fin?.Invoke();
                            // The session closes itself when finished or failed. A later Append is
                            // then dropped; a later Finish call reaches a null ws.
                            Dispose();
                            break;
                        case "task-failed":
                            // Reports the server's error_message with code 1, then closes the
                            // socket the same way task-finished does.
                            string e = header.ReadString("error_message", "");
                            _err?.Invoke($"1 : {e}");
                            Dispose();
                            UnityEngine.Debug.LogError($"[PuppyBotAPI] TTS Task failed: {e}");
                            break;
                        default:
                            UnityEngine.Debug.Log($"[PuppyBotAPI] TTS OnWsMessage skip: {evt}");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing or from the callbacks are only logged; the caller's
                // error callback is not told.
                UnityEngine.Debug.LogError($"[PuppyBotAPI] TTS OnWsMessage 异常: {ex.Message}");
            }
        }

        // 发送的文本片段
        protected virtual void SendPrompt(string prompt)
        {
            var continueDic = new JsonData
            {
                ["header"] = new JsonData
                {
                    ["action"] = "continue-task",
                    ["task_id"] = _taskId,
                    ["streaming"] = "duplex"
                },
                ["payload"] = new JsonData
                {
                    ["input"] = new JsonData
                    {
                        ["text"] = prompt
                    }
                }
            };

            UnityEngine.Debug.Log("ali tts send" + continueDic.ToJson());
            // With ws null after Dispose the text is dropped without an error.
            ws?.SendMsg(continueDic, true, true);
        }

        protected virtual void OnWsDisconnected(WebSocketStatusCodes code, string reason)
        {
            // A normal closure is not treated as an error; any other close code is reported with
            // code 1 and the close reason.
            if (code == WebSocketStatusCodes.NormalClosure) return;
            _err?.Invoke($"1 : {reason}");
        }

        /// <summary>
        /// 返回 pcm 数据
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnWsBinary(byte[] data)
        {
            // Each binary frame is forwarded as received, with no buffering or format conversion
            // here.
            _pcm?.Invoke(data);
        }
    }

    /// <summary>
    /// 公版tts2Clone
    /// </summary>
    public class TtsSessionBaiduClone : TtsSession
    {
        protected override string Url
        {
            get
            {
                var scheme = WebAPI.Instance.AipHost.Replace("https://", "wss://");
                // Built with the voice name as voice_id and a fixed feature of tts2; the feature
                // and model name stored in the base class do not appear in this URL.
                return $"{scheme}/baidu/ws/2.0/speech/publiccloudspeech/v1/voice/clone/tts?feature=tts2&uid={_userId}&token={_token}&voice_id={_voiceName}";
            }
        }

        public TtsSessionBaiduClone(long userId, string token, string prompt, string voiceName, string modelName, int sampleRate, int voiceVolume, Action start, Action fin, Action<string> err, Action<byte[]> pcm) : base(userId, token, prompt, voiceName, modelName, sampleRate, voiceVolume, start, fin, err, pcm, "tts")
        {
        }

        protected override void OnWsConnect(bool isReconnecting)
        {
            if (isReconnecting) return;
            // A task id is still generated and stored on the client, but this protocol's messages
            // neither send nor check it.
            _taskId = Guid.NewGuid().ToString();
            ws.sessionId = _taskId;

            JsonData finishPayload = new JsonData();
            finishPayload.SetJsonType(JsonType.Object);
            // The start message uses pcm output and fixed speed, pitch and volume of 5; of the
            // caller's settings only the sample rate is sent, so the volume given to StartTTS has
            // no effect here.
            var startDic = new JsonData
            {
                ["type"] = "system.start",
                ["payload"] = new JsonData
                {
                    // 支持string/array
                    ["media_type"] = "pcm",
                    // 16000/24000/48000
                    ["sample_rate"] = _sampleRate,
                    // 语速1-9
                    ["speed"] = 5,
                    // 语调1-9
                    ["pitch"] = 5,
                    // 音量1-15
                    ["volume"] = 5,
                }
            };
            UnityEngine.Debug.Log("baidu tts clone start info " + startDic.ToJson());
            ws.SendMsg(startDic, true, true);
        }

        protected override void OnWsMessage(string msg)
        {
            try
            {
                JsonData jd = JsonMapper.ToObject(msg);
                // Replies are told apart by their top-level type field; messages without one are
                // ignored, and unlike the base protocol no task id filtering is done.
                if (jd.ContainsKey("type"))
                {
                    string evt = jd.ReadString("type", "");
                    switch (evt)
                    {
                        // pcm开始事件
                        case "system.started":
                            SendPrompt(_prompt);
                            _start?.Invoke();
                            break;
                        // 监听错误信息
                        case "system.error":
                            string error_msg = jd.ReadString("message", "");
                            int error_code = jd.ReadInt("code", 0);
                            // Code 216604 maps to a 403 prefix and every other code to 1; unlike
                            // the base protocol, an error does not close the socket.
                            if (error_code == 216604) // 合成字符数超限
                            {
                                _err?.Invoke($"403 : {error_msg}");
                            }
                            else
                            {
                                _err?.Invoke($"1 : {error_msg}");
                            }
                            break;
                        // 监听返回事件
                        case "system.finished":
                            int error_code1 = jd.ReadInt("code", 0);
                            // A finished event with code 0 fires the finish callback and any other
                            // code becomes a 1-prefixed error; in both cases the socket stays open
                            // until StopTTS or the next StartTTS disposes it.
                            if (error_code1 == 0)
                            {
                                _fin?.Invoke();
                            }
                            else
                            {
                                _err?.Invoke($"1 : {jd.ReadString("message", "")}");
                            }
                            break;
                        default:
                            UnityEngine.Debug.Log($"[PuppyBotAPI] TTS OnWsMessage skip: {evt}");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"[PuppyBotAPI] TTS OnWsMessage 异常: {ex.Message}");
            }
        }

        protected override void SendPrompt(string prompt)
        {
            // Text goes out as a message of type text with no task id; ws?. drops it after
            // Dispose.
            var continueDic = new JsonData
            {
                ["type"] = "text",
                ["payload"] = new JsonData
                {
                    ["text"] = prompt
                }
            };
            UnityEngine.Debug.LogFormat("baidu tts clone send {0}", prompt);
            ws?.SendMsg(continueDic, true, true);
        }

        public override void FinishPrompt()
        {
            JsonData finishPayload = new JsonData();
            finishPayload.SetJsonType(JsonType.Object);
            // system.finish ends the text stream; the system.finished reply handled above then
            // reports success or failure.
            var finishDic = new JsonData
            {
                ["type"] = "system.finish",
                ["payload"] = new JsonData
                {
                    ["input"] = finishPayload,
                }
            };
            UnityEngine.Debug.Log("baidu tts clone finish");
            ws?.SendMsg(finishDic, true, true);
        }
    }
}

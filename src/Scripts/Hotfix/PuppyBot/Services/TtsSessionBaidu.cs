/*
 * Speech-synthesis session over a WebSocket, built on TtsSession. On the first connect it sends
 * system.start with fixed speed, pitch, volume and audio format. When the server replies
 * system.started, it sends the prompt text and invokes the start callback. FinishPrompt sends
 * system.finish. A system.finished reply with code 0 invokes the finish callback, and any error
 * reply goes to the error callback as a "code : message" string.
 */
using System;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix.PuppyBot.Services
{
    public class TtsSessionBaidu : TtsSession    {

        /// <summary>
        /// Rebuilt on each read from the current AipHost, with the scheme changed from https to wss
        /// and the voice name passed as per.
        /// </summary>
        protected override string Url
        {
            get {
                string aip_host = WebAPI.Instance.AipHost.Replace("https://", "wss://");
                return $"{aip_host}/baidu/ws/2.0/speech/publiccloudspeech/v1/tts?feature=tts2&per={_voiceName}&uid={_userId}&token={_token}";
            }
        }

        public TtsSessionBaidu(
            long userId,
            string token,
            string prompt,
            string voiceName,
            string modelName,
            int sampleRate,
            int voiceVolume,
            System.Action start,
            System.Action fin,
            System.Action<string> err,
            System.Action<byte[]> pcm) : base(userId,token,prompt,voiceName,modelName,sampleRate,voiceVolume,start,fin,err,pcm,"tts")
        { }
       

        protected override void OnWsConnect(bool isReconnecting)
        {

            // Reconnects skip the start message, so a reconnect does not restart synthesis.
            if (isReconnecting) return;
            _taskId = Guid.NewGuid().ToString();
            ws.sessionId = _taskId;
            // Speed, volume and pitch are each sent as 5. aue 4 selects PCM output, per the inline
            // note. audio_ctrl is a JSON object serialized into a string, not a nested object.
            var ttsRate = 5;
            var voiceVol = 5;
            var voicePit = 5;
            var aue = 4;
            JsonData startInfo = new JsonData();
            startInfo.SetJsonType(JsonType.Object);
            var msg = new JsonData
            {
                ["type"] = "system.start",
                ["payload"] = new JsonData
                {
                    ["spd"] = ttsRate,
                    ["pit"] = voicePit,
                    ["vol"] = voiceVol,
                    ["aue"] = aue,   // 音频格式 3:mp3audio/mpeg 4=pcm16m 
                    ["audio_ctrl"] = "{\"sampling_rate\":16000}"
                }
            };
            Debug.Log($"baidu tts start info {msg.ToJson()}");
            ws.SendMsg(msg);
        }

        protected override void OnWsMessage(string msg)
        {
            try
            {
                var data = JsonMapper.ToObject(msg);
                if (data.ContainsKey("type"))
                {
                    var type = data.ReadString("type");
                    switch (type)
                    {
                        // The prompt is sent only after the server confirms the start, and _start
                        // fires right after it is sent.
                        case "system.started":
                            SendPrompt(_prompt);
                            _start?.Invoke();
                            break;

                        case "system.error":
                            {
                                var error = data.ReadString("message");
                                var code = data.ReadInt("code");
                                // Error code 216604 is reported with a 403 prefix; every other
                                // code is reported with a 1 prefix.
                                if (code == 216604)
                                {
                                    _err?.Invoke("403 : " + error);
                                }
                                else
                                {
                                    _err?.Invoke("1 : " + error);
                                }
                              
                                break;
                            }

                        case "system.finished":

                            var code2 = data.ReadInt("code");
                            // A finished message with a nonzero code counts as an error: code 5,
                            // for example, sends "1 : " plus the message instead of calling _fin.
                            if (code2 == 0)
                            {
                                _fin?.Invoke();
                            }
                            else
                            {
                                _err?.Invoke("1 : " + data.ReadString("message"));
                            }
                            break;

                        default:
                            Debug.Log("[PuppyBotAPI] TTS OnWsMessage skip: " + type);
                            break;
                    }
                }
               
            }
            catch (Exception ex)
            {
                // Exceptions are only logged: the error callback is not invoked and the session is
                // not disposed here, unlike in the recognition session.
                Debug.LogError("[PuppyBotAPI] TTS OnWsMessage 异常: " + ex.Message);
            }


        }

        protected override void SendPrompt(string prompt)
        {
            var msg = new JsonData
            {
                ["type"] = "text",
                ["payload"] = new JsonData
                {
                    ["text"] = prompt
                }
            };
            Debug.LogFormat("dalneria--- baidu tts send msg {0}", prompt);
            ws.SendMsg(msg);
        }

        public override void FinishPrompt()
        {
            JsonData startInfo = new JsonData();
            // Typed as an object, so the input field carries an empty object.
            startInfo.SetJsonType(JsonType.Object);
            var msg = new JsonData
            {
                ["type"] = "system.finish",
                ["payload"] = new JsonData
                {
                    ["input"] = startInfo
                }
            };
            Debug.Log("baidu tts finish");
            ws.SendMsg(msg);
        }
    }
}

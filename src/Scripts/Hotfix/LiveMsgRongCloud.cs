/*
 * Connects the client to an IM service through JSWebAPI script calls and forwards its room text
 * messages to the live player. Init registers the script callbacks once; the status callback
 * updates ConnectStatus and _connectRet, which Connect polls after passing a token to ConnectRCIM.
 * Each incoming message carries a base64 protobuf Msg whose Expand bytes hold JSON, and both are
 * passed to LivePlayerManager. UnInit resets the flags and calls destroy, after which Connect
 * stops at its next Inited check.
 */
using System;
using System.Text;
using static Base64Decoder;
using Common;
using Google.Protobuf;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.App;
using ZenFulcrum.EmbeddedBrowser;
using LitJson;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class LiveMsgRongCloud : ILiveMsg
    {
        private const string TAG = "LiveMsgRongCloud";

        /// <summary>
        /// Set only after all callbacks are registered. An exception in Init leaves it false, so
        /// Init can be tried again.
        /// </summary>
        public bool Inited { get; set; }

        //2 链接失败  0未知  1链接成功
        int _connectRet = 0;

        public ConnectionStatus ConnectStatus { get; set; }


        public void Init()
        {
            if (Inited)
            {
                return;
            }

            try
            {
                ConnectStatus = ConnectionStatus.Unknown;

                JSWebAPI.Instance.InitRCIM(WebAPI.IsTesting ? "YOUR_RONGCLOUD_TEST_APP_KEY" : "YOUR_RONGCLOUD_APP_KEY");
                JSWebAPI.Instance.RegisterFunction("unityOnMessageReceived", OnMessageReceived);
                // Unknown strings leave ConnectStatus as Unknown. Only CONNECTED and
                // CONNECT_FAILED change _connectRet, which ends Connect's wait.
                JSWebAPI.Instance.RegisterFunction("rcConnectStatus", (args) =>
                {
                    var status = (string)args[0];
                    HotLog.LogTrack(TAG, "web connect callback " + status);
                    ConnectStatus = ConnectionStatus.Unknown;
                    switch (status)
                    {
                        case "DISCONNECT":
                            ConnectStatus = ConnectionStatus.DisConnected;
                            break;
                        case "CONNECTED":
                            ConnectStatus = ConnectionStatus.Connected;
                            _connectRet = 1;
                            break;
                        case "CONNECTING":
                            ConnectStatus = ConnectionStatus.Connecting;
                            break;
                        case "KICKED_OFFLINE_BY_OTHER_CLIENT":
                            ConnectStatus = ConnectionStatus.KickedByOtherClient;
                            break;
                        case "CONNECT_FAILED":
                            ConnectStatus = ConnectionStatus.CONNECT_FAILED;
                            _connectRet = 2;
                            break;
                    }
                });
                JSWebAPI.Instance.RegisterFunction("sendMessageResult", (args) =>
                {
                    var code = (int)args[0];
                    // The id arrives as a script number; it is read as a float, truncated to long,
                    // and used only in the failure log.
                    var msgId = (long)((float)args[1]);
                    if (code != 0)
                    {
                        Debug.Log($"LiveMsgRongCloud Code:{code}, msgId:{msgId}");
                    }
                });
                Inited = true;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("LiveMsgRongCloud init exception {0}", e.ToString());
            }
        }

        public void UnInit()
        {
            if (!Inited)
            {
                return;
            }

            Inited = false;
            ConnectStatus = ConnectionStatus.Unknown;
            // A Connect loop already waiting keeps polling until its time limit, then stops at its
            // next Inited check.
            _connectRet = 0;
            JSWebAPI.Instance.CallFunction("destroy");
        }

        public async FSTask Connect(string roomid, string groupid)
        {
            if (!Inited)
            {
                return;
            }

            // Allows up to 5 attempts. An empty token counts as an attempt without any waiting, so
            // five empty tokens end the loop without connecting.
            var max = 5;
            var count = 0;
            var proxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            while (count < max)
            {
                // Reset so that a result from an earlier attempt is not mistaken for this one.
                _connectRet = 0;
                var token = await proxy.GetLiveRoomToken(roomid, groupid);
                if (string.IsNullOrEmpty(token))
                {
                    HotLog.LogTrack(TAG, "token is null or empty.");
                    count++;
                    continue;
                }

                // UnInit may run while the token request is awaited, so the loop stops here
                // instead of connecting.
                if (!Inited)
                {
                    break;
                }

                HotLog.LogTrack(TAG, "Begin Connect");

                JSWebAPI.Instance.ConnectRCIM(token);

                var tryCount = 0;
                // Polls every 500 ms up to 60 times, about 30 seconds, for the status callback. A
                // timeout and a failure both move on to the next attempt.
                while (_connectRet == 0 && tryCount < 60)
                {
                    await FSTask.Delay(500);
                    tryCount++;
                }

                HotLog.LogTrack(TAG, "Connect ret " + _connectRet);

                if (_connectRet == 1)
                {
                    break;
                }

                count++;
            }
        }

        public void JoinLiveMsgRoom(string roomId)
        {
            if (string.IsNullOrEmpty(roomId))
            {
                HotLog.LogTrack(TAG, "Cannot join live room, roomId is null");
                return;
            }

            JSWebAPI.Instance.JoinRCRoom(roomId);
        }

        public bool IsConnected()
        {
            return Inited && ConnectStatus == ConnectionStatus.Connected;
        }

        private void OnMessageReceived(JSONNode args)
        {
            try
            {
                // Any exception stops the rest of the batch, because the catch is outside the
                // loop.
                var list = args[0]["messages"];
                for (int i = 0; i < list.Count; i++)
                {
                    var item = list[i];
                    var type = (string)item["messageType"];
                    // Only text messages are handled; their inner content is a base64-encoded
                    // protobuf Msg.
                    if (type == "RC:TxtMsg")
                    {
                        var str = (string)item["content"]["content"];
                        if (!string.IsNullOrEmpty(str))
                        {
                            var msg = Common.Msg.Parser.ParseFrom(ByteString.FromBase64(str));
                            JsonData json = null;
                            // An empty Expand leaves json null for the receiver. Otherwise its
                            // bytes are re-encoded to base64, decoded by Base64Decoder, and parsed
                            // as UTF-8 JSON.
                            if (msg.Expand != ByteString.Empty)
                            {
                                var bytes1 = Base64Decoder.Decoder.GetDecoded(msg.Expand.ToBase64());
                                var str1 = System.Text.Encoding.UTF8.GetString(bytes1);
                                json = JsonMapper.ToObject(str1);
                            }

                            LivePlayerManager.Instance.OnReceivedLiveMsg(msg, json, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HotLog.Error($"LiveMsgRongCloud OnMessageReceived parse exception: {e.Message} {e.StackTrace}");
            }
        }

        public void SendMessage(string targetId, string content)
        {
            JSWebAPI.Instance.SendTxtMessage(targetId, content, 0);
        }
    }
}

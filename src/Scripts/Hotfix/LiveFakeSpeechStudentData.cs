/*
 * Tracks which users may speak during a live room's fake speech mode, and switches the local
 * player role and remote audio mutes to match. Room messages arrive through UpdateData and
 * heartbeats through UpdateStateDataByHeartbeat; both record Id, pass the fakeSpeechInfo payload
 * to CheckMic, and send the fake speech state as 1 or 0. CheckMic owns the Users list: it fills
 * the list when the mode opens from an empty state, and it undoes the same actions over the list
 * when the mode closes. OnJoinChannelSuccess reapplies the stored list after the player joins a
 * channel.
 */
using System.Collections.Generic;
using Common;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class LiveFakeSpeechStudentData
    {
        /// <summary>
        /// Current session id. An empty value means no session is active, and the heartbeat path
        /// tests for that before starting one.
        /// </summary>
        public string Id;

        /// <summary>
        /// Users granted speech in the session now applied. They are kept so that closing or
        /// rejoining can undo or redo the same per-user actions.
        /// </summary>
        public List<string> Users = new List<string>();

        public void UpdateData(Msg _msg, JsonData _data)
        {
            Debug.LogFormat("LiveFakeSpeechStudentData UpdateData {0}", _data.ToJson());

            // A missing status, or any status other than start or stop, leaves all state unchanged
            // and sends no notification.
            if (_data.ContainsKey("status") && (string)_data["status"] == "start")
            {
                Id = (string)_data["id"];

                // Without fakeSpeechInfo, CheckMic is not called on start, so Users keeps its
                // previous contents.
                if (_data.ContainsKey("fakeSpeechInfo")) CheckMic(_data["fakeSpeechInfo"]);

                VeryFacade.Instance.SendNotification(ApplicationConstDefine.EVENT_LIVE_ROOM_FAKE_SPEECH_STATE, 1);
            }
            else if (_data.ContainsKey("status") && (string)_data["status"] == "stop")
            {
                Id = string.Empty;
                CheckMic(null);
                VeryFacade.Instance.SendNotification(ApplicationConstDefine.EVENT_LIVE_ROOM_FAKE_SPEECH_STATE, 0);
            }
        }

        public void UpdateStateDataByHeartbeat(JsonData _data)
        {
            UnityEngine.Debug.LogFormat("LiveFakeSpeechStudentData UpdateStateDataByHeartbeat {0}", _data.ToJson());

            var id = (string)_data["id"];
            // Acts only when no session is known locally and the heartbeat reports one, so
            // repeated heartbeats for the same session do nothing.
            if (string.IsNullOrEmpty(Id) && !string.IsNullOrEmpty(id))
            {
                Id = (string)_data["id"];
                if (_data.ContainsKey("fakeSpeechInfo")) CheckMic(_data["fakeSpeechInfo"]);
                else CheckMic(null);
                VeryFacade.Instance.SendNotification(ApplicationConstDefine.EVENT_LIVE_ROOM_FAKE_SPEECH_STATE, 1);
            }
        }

        /// <summary>
        /// Clears the id and reports state 0 without touching Users or the player.
        /// </summary>
        public void Clear()
        {
            Id = string.Empty;
            VeryFacade.Instance.SendNotification(ApplicationConstDefine.EVENT_LIVE_ROOM_FAKE_SPEECH_STATE, 0);
        }

        public void CheckMic(JsonData _json)
        {
            var proxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            // 是否是关闭互动模式的
            var isCloseFakeSpeek = false;
            JsonData users = null;
            // 如果数据不并存在， 则代表是关闭互动模式
            if (_json == null)
                isCloseFakeSpeek = true;
            else
            {
                // 如果没有授权用户，则代表是关闭互动模式
                if (_json.ContainsKey("publishUsers"))
                {
                    users = _json["publishUsers"];
                    if (users == null || users.Count == 0) isCloseFakeSpeek = true;
                }
                else
                {
                    isCloseFakeSpeek = true;
                }
            }

            // Closing walks the previous Users: the local user gets SetBigClassPlayerRole(true),
            // every other user's audio is muted, and then the list is emptied.
            if (isCloseFakeSpeek)
            {
                // 自己是授权用户，则退出授权模式
                foreach (var user in Users)
                {
                    if (user == proxy.UserId.ToString())
                    {
                        LivePlayerManager.Instance.SetBigClassPlayerRole(true);
                    }
                    else
                    {
                        // The numeric id is built by prefixing "5", so user "123" becomes 5123;
                        // ids whose result does not parse as a uint are skipped.
                        var agoraId = "5" + user;
                        uint uid = 0;
                        if (uint.TryParse(agoraId, out uid))
                        {
                            LivePlayerManager.Instance.CurLivePlayer?.MuteRemoteAudioStream(uid, true);
                        }
                    }
                }

                Users.Clear();
            }
            else
            {
                // 上一次为关闭状态，本次为开启状态，才进行授权串流处理。
                if (Users.Count != 0) return;

                // 进来为开启互动模式
                if (users.IsArray)
                    for (int i = 0; i < users.Count; i++)
                    {
                        // Each entry is recorded in Users before acting on it; a publishUsers
                        // value that is not an array adds nothing.
                        var user = (string)users[i];
                        Users.Add((string)users[i]);
                        // 自己是授权用户
                        if (user == proxy.UserId.ToString())
                        {
                            LivePlayerManager.Instance.SetBigClassPlayerRole(false);
                        }
                        else
                        {
                            var agoraId = "5" + user;
                            uint uid = 0;
                            if (uint.TryParse(agoraId, out uid))
                                LivePlayerManager.Instance.CurLivePlayer?.MuteRemoteAudioStream(uid, false);
                        }
                    }
            }
        }

        /// <summary>
        /// Reapplies the open-mode actions for every stored user, using the same "5"-prefixed uid
        /// as CheckMic.
        /// </summary>
        public void OnJoinChannelSuccess()
        {
            var proxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;

            for (int i = 0; i < Users.Count; i++)
            {
                var user = Users[i];
                if (user == proxy.UserId.ToString())
                    LivePlayerManager.Instance.SetBigClassPlayerRole(false);
                else
                {
                    var agoraId = "5" + user;
                    uint uid = 0;
                    if (uint.TryParse(agoraId, out uid))
                        LivePlayerManager.Instance.CurLivePlayer?.MuteRemoteAudioStream(uid, false);
                }
            }
        }
    }
}

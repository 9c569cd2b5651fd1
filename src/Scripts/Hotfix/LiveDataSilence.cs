/*
 * Applies the local student's mute state from teacher state snapshots and per-user ban messages.
 * The state is written into the shared LiveDataChat, and the chat UI is notified with the self-ban
 * flag.
 */
using Common;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class LiveDataSilence : LiveDataBase
    {
        private LiveDataChat _liveDataChat;

        public override void UpdateLiveData(Msg _msg, JsonData _expand)
        {
            if (_expand == null) return;

            Debug.Log("[LiveDataChat]msg type=" + _msg.MsgType + ",data=" + _expand.ToJson());

            if (_liveDataChat == null)
            {
                _liveDataChat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.CHAT);
            }

            bool oldBannedStatus = _liveDataChat.Chat.IsBanned;

            if (_msg.MsgType == MsgType.TEACHER)
            {
                // Missing ban and open fields default to the current state, so a partial snapshot
                // leaves those flags unchanged; any positive open value counts as all-banned.
                _liveDataChat.Chat.SetSelfBanned(_expand.ReadBool("ban", _liveDataChat.Chat.IsBanned));
                _liveDataChat.Chat.SetAllBanned(_expand.ReadInt("open", _liveDataChat.Chat.IsAllBanned ? 1 : 0) > 0);
                // Compared against the value captured before the update, so the notification fires
                // only on an actual change.
                if (oldBannedStatus != _liveDataChat.Chat.IsBanned)
                {
                    //这个跟随状态刷新只通知一次
                    Facade.SendNotification("EVENT_LIVE_ROOM_UPDATE_CHATSILENCE",
                        _liveDataChat.Chat.IsBanned);
                }
            }
            else if (_msg.MsgType == MsgType.O_USER_BAN)
            {
                string action = _expand.ReadString("status");
                if (action == "addban")
                {
                    // addban carries its target inside a nested user object, whereas delban reads
                    // id from the top level.
                    JsonData user = _expand["user"];
                    if (user.ReadString("id") == _appProxy.UserId.ToString())
                    {
                        _liveDataChat.Chat.SetSelfBanned(true);
                        
                        //埋点收到禁言消息     
                        var properties = (VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).BuildLiveTrackProperties();
                        SensorsAnalytics.SensorsDataAPI.Track("coding_live_message_silence", properties);
                    }
                }
                else if (action == "delban")
                {
                    if (_expand.ReadString("id") == _appProxy.UserId.ToString())
                    {
                        _liveDataChat.Chat.SetSelfBanned(false);
                    }
                }
                else if (action == "allban")
                {
                    int open = _expand.ReadInt("open", _liveDataChat.Chat.IsAllBanned ? 1 : 0);
                    // Here only open == 1 sets the all-ban flag, whereas the teacher branch
                    // accepts any positive value.
                    _liveDataChat.Chat.SetAllBanned(open == 1);
                    if (open == 1)
                    {
                        //埋点收到禁言消息     
                        var properties = (VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).BuildLiveTrackProperties();
                        SensorsAnalytics.SensorsDataAPI.Track("coding_live_message_silence", properties);
                    }
                }

                // Sent for every O_USER_BAN message, including actions aimed at other users. It
                // always carries the self-ban flag, not the all-ban flag.
                Facade.SendNotification("EVENT_LIVE_ROOM_UPDATE_CHATSILENCE",
                    _liveDataChat.Chat.IsBanned);
            }

            base.UpdateLiveData(_msg, _expand);
        }
    }
}

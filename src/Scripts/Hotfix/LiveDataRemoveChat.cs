/*
 * Removes one chat entry when the server reports a deleted message, matching on the version each
 * ChatInfo carries, and then tells the chat list view to refresh.
 */
using System.Collections.Generic;
using Common;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class LiveDataRemoveChat : LiveDataBase
    {
        private LiveDataChat _liveDataChat;
        
        public override void UpdateLiveData(Msg _msg, JsonData _expand)
        {
            if (_expand == null)
            {
                return;
            }
            Debug.Log("[LiveDataChat]msg type=" + _msg.MsgType + ",json=" + _expand.ToJson());
            
            if (_liveDataChat == null)
            {
                _liveDataChat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.CHAT);
            }

            long _version = _expand.ReadLong("version");
            List<ChatInfo> allChats = _liveDataChat.Chat.Contents;
            // Find returns the first match only. If no entry has that version, nothing changes and
            // no refresh is sent.
            var finds = allChats.Find(x => x.version == _version);
            if (finds != null)
            {
                allChats.Remove(finds);
                Facade.SendNotification("EVENT_LIVE_ROOM_UPDATE_CHATLIST", false);
            }
            
            base.UpdateLiveData(_msg, _expand);
        }
    }
}

/*
 * Tracks whether the live room is open and sends enter or leave notifications only when the "open"
 * flag changes. The previous payload is kept in m_expand_data. A first open=1 enters, and a later
 * open=1 while already open does nothing. open=0 leaves when nothing was stored or the stored flag
 * was 1.
 */
namespace Scripts.Hotfix  {
    using Common;
    using LitJson;
    using UnityEngine;
    using VeryFS.Framework.App;

    public class LiveDataRoomStatus : LiveDataBase {
		public LiveDataRoomStatus() {}
		public LiveDataRoomStatus(string _version) : base(_version) {}
        public bool IsLiveBegin = false;

        public long EnterLiveTime = 0;
        public override void UpdateLiveData(Common.Msg _msg, LitJson.JsonData _expand) {
            if (_expand != null && _expand.ContainsKey("open") && _expand.ReadInt("open") == 0) {
                // A close addressed to another live id returns early, so it neither triggers leave
                // nor replaces the stored payload.
                if (_msg != null && !string.IsNullOrEmpty(_msg.To) &&
                    _appProxy.CurLiveClassInfo != null && _msg.To != _appProxy.CurLiveClassInfo.liveId) {
                    UnityEngine.Debug.Log("直播间ID不匹配 return");
                    // 不是本直播间消息
                    return;
                }
                if (m_expand_data == null || (m_expand_data.ContainsKey("open") && m_expand_data.ReadInt("open") == 1)) Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_LEAVE);
            }
            if (_expand != null && _expand.ContainsKey("open") && _expand.ReadInt("open") == 1) {
                if (m_expand_data == null || (m_expand_data.ContainsKey("open") && m_expand_data.ReadInt("open") == 0)) {
                    Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_ENTER);
                    EnterLiveTime = TimeUtil.GetTimestampSecond();
                    _appProxy.RequestUserWeChatName();
                } 
                IsLiveBegin = true;
            }
            if (_expand != null) m_expand_data = _expand;
            base.UpdateLiveData(_msg, _expand);
        }
	}
}

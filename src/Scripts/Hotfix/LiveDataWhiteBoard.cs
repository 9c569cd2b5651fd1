/*
 * Forwards whiteboard drawing to the view. A heartbeat with a new version is stored and posted as
 * a full shapes list with an empty status. Other messages whose version differs from the last
 * stored heartbeat post their status and single shape without being stored. base.UpdateLiveData is
 * not called.
 */
namespace Scripts.Hotfix  {
	/// <summary>
	/// 组合数据
	/// </summary>
	public class LiveDataWhiteBoard : LiveDataBase {
		public LiveDataWhiteBoard() {}
		public LiveDataWhiteBoard(string _version) : base(_version) {}

		public override void UpdateLiveData(Common.Msg _msg, LitJson.JsonData _expand) {
			if (_msg.MsgType == Common.MsgType.Heartbeat) {
				if (m_expand_data == null || (int)m_expand_data["version"] != (int)_expand["version"]) {
					m_expand_data = _expand;
					Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_UPDATE_WHITEBOARD, new object[]{string.Empty, _expand["shapes"].ToJson()});
				}
			}   else {
				if (m_expand_data == null || (int)m_expand_data["version"] != (int)_expand["version"]){
					if (_expand.ContainsKey("status")) {
						if (_expand.ContainsKey("shape"))
							Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_UPDATE_WHITEBOARD, new object[] {(string)_expand["status"],_expand["shape"].ToJson()});
						else
							Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_UPDATE_WHITEBOARD, new object[] {(string)_expand["status"],string.Empty});
					}
				}
			}
		}
	}
}

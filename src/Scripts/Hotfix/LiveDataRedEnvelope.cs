/*
 * Shows a red-envelope result to the current user. On a LotteryClaim message it looks up the
 * user's id among the keys of the payload's "info" object and, if found, posts that count with the
 * sender's avatar and nickname. Other message types only reach the base update.
 */
namespace Scripts.Hotfix  {
    using UnityEngine;

    public class LiveDataRedEnvelope : LiveDataBase {
		public LiveDataRedEnvelope() {}
		public LiveDataRedEnvelope(string _version) : base(_version) {}

		public override void UpdateLiveData(Common.Msg _msg, LitJson.JsonData _expand) {
			if (_expand == null) return;
			Debug.Log("[LiveDataRedEnvelope]_msg type=>"+_msg.MsgType + ", expand=>"+_expand.ToJson());
			if (_msg.MsgType == Common.MsgType.LotteryClaim) {
				var _data = _expand["info"];
				bool _flag = false;
				int _num = 0;
				string _user_id = _appProxy.UserId.ToString();
				foreach(string key in _data.Keys) {
					if (key == _user_id) {
						_flag = true;
						_num = (int)_data[key];
						break;
					}
				}

				if (_flag) {
					LRRedEnvelopeData _red_envelope_info;
					_red_envelope_info.avatar = _msg.Avatar;
					_red_envelope_info.name = _msg.NickName;
					_red_envelope_info.num = _num; 
					Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_OPEN_REDENVELOPE, _red_envelope_info);
				}
			}
			base.UpdateLiveData(_msg, _expand);
		}
	}
}

/*
 * Unpacks a combined heartbeat: each top-level key that parses as an integer is treated as a
 * MsgType, and its sub-object is forwarded to that type's handler from LivePlayerManager, still
 * paired with the outer message.
 */
namespace Scripts.Hotfix  {
	/// <summary>
	/// 组合数据
	/// </summary>
	public class LiveDataHeartbeat : LiveDataBase {
		public LiveDataHeartbeat() {}
		public LiveDataHeartbeat(string _version) : base(_version) {}

		public override void UpdateLiveData(Common.Msg _msg, LitJson.JsonData _expand) {
			if (_expand == null) return;

			var _keys = _expand.Keys;
			foreach (var _key in _keys) {
				int _type_int;
				if (int.TryParse(_key, out _type_int)) {
					LiveDataBase _data = LivePlayerManager.Instance.GetLiveData<LiveDataBase>((Common.MsgType)_type_int, true);
					_data.UpdateLiveData(_msg, _expand[_key]);
				}
			}

			base.UpdateLiveData(_msg, _expand);
		}
	}
}

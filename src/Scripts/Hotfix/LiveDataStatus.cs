/*
 * Unpacks a combined status payload by treating each integer key as a MsgType and passing its
 * sub-object, with the outer message unchanged, to that type's handler; non-numeric keys are
 * skipped.
 */
namespace Scripts.Hotfix  {
	/// <summary>
	/// 组合数据
	/// </summary>
	public class LiveDataStatus : LiveDataBase {
		public LiveDataStatus() {}
		public LiveDataStatus(string _version) : base(_version) {}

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

/*
 * Applies room configuration. On heartbeats with a new version it stores the payload and updates
 * whether the user's own video is shown first. On every message it parses the brush-authorization
 * list. The state in IsAuthorizeInDraw, IsDrawUserId and IsDrawUserNickname feeds IsSelfDraw,
 * which compares the authorized user id with the proxy's UserId.
 */
namespace Scripts.Hotfix  {
	using LitJson;
	using VeryFS.Framework.App;
	using VeryFS.Framework.Runtime.MVC;

	public class LiveDataRoomConfig : LiveDataBase {
		public LiveDataRoomConfig() {}
		public LiveDataRoomConfig(string _version) : base(_version) {}

		public bool IsAuthorizeInDraw { get; private set; }
		public string IsDrawUserId { get; private set; }
        public string IsDrawUserNickname { get; private set; }

		public bool IsSelfDraw
		{
			get
			{
				return IsAuthorizeInDraw && (IsDrawUserId ==_appProxy.UserId.ToString());
			}
		}

		public override void UpdateLiveData(Common.Msg _msg, LitJson.JsonData _expand)
		{
			UnityEngine.Debug.LogFormat("LiveDataRoomConfig {0} {1}", _msg, _expand != null ? _expand.ToJson() : "null");
		 	if (_msg.MsgType == Common.MsgType.Heartbeat)
			{
				if (m_expand_data == null || (int)m_expand_data["version"] != (int)_expand["version"]) {
					m_expand_data = _expand;
					if (m_expand_data.ContainsKey("config")) {
						JsonData _config = m_expand_data["config"];
						// headFirst must be the string "1"; any other value, or a missing one,
						// turns the setting off.
						LivePlayerManager.Instance.IsSelfVideoInFirst = _config.ReadString("headFirst") == "1";
						LivePlayerManager.Instance.CheckSelfVideoInFirst();
					}
				}
			}
			// Runs for all message types, not just heartbeats, and even when the version is
			// unchanged.
			ParseBrushData(_expand);
		}

		private void ParseBrushData(JsonData expand)
        {
            if(expand == null)
            {
                return;
            }

            if(expand.ContainsKey("config"))
            {
                var config = expand["config"];
                if(config.ContainsKey("authorizebrushesUsers"))
                {
                    // The user list arrives as a JSON string and is parsed separately; only its
                    // first entry is used.
                    var users = config.ReadString("authorizebrushesUsers");
                    var hasAuth = false;
                    if (!string.IsNullOrEmpty(users))
                    {
                        var jd = JsonMapper.ToObject(users);
                        if (jd != null && jd.IsArray && jd.Count > 0)
                        {
                            hasAuth = true;
                            IsAuthorizeInDraw = true;

                            var drawData = jd[0];
                            if(drawData.ContainsKey("userId"))
                            {
                                IsDrawUserId = drawData.ReadString("userId");
                            }
                            if(drawData.ContainsKey("nickName"))
                            {
                                IsDrawUserNickname = drawData.ReadString("nickName");
                            }

                            // Sent on every message with a non-empty list, even when the same user
                            // was already authorized.
                            VeryFacade.Instance.SendNotificationImmediately("EVT_BRUSH_REMOTE_OPERATE_AUTHORIZE_START");
                        }
                    }

                    // STOP is sent only on a change from authorized to unauthorized, meaning an
                    // empty string or empty array; a config without the key leaves the state as it
                    // was.
                    if(!hasAuth && IsAuthorizeInDraw)
                    {
                        IsAuthorizeInDraw = false;
                        VeryFacade.Instance.SendNotificationImmediately("EVT_BRUSH_REMOTE_OPERATE_AUTHORIZE_STOP");
                        IsDrawUserId = string.Empty;
                        IsDrawUserNickname = string.Empty;
                    }
                }
            }
        }
	}
}

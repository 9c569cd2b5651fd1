/*
 * Gets IM login tokens and the live broadcast room id from the WebAPI singleton. Each method
 * awaits a request and then reads errorCode and requestedData from that singleton. The three token
 * methods parse in the same way: they take data[0].loginData, which is itself a JSON string, parse
 * it again and return its token. On failure they log and return "", and the live room variants
 * also send EVENT_LIVE_ROOM_NET_ERROR. GetClassRoomId resolves the teacher through GetClassInfo,
 * then asks for the room id and returns null on any failure.
 */
namespace Scripts.Hotfix
{
	using FairyGUI;

	using System;

	using LitJson;

	using UnityEngine;

	using Scripts.Application.Models;

	using VeryFS.Framework.Runtime.MVC;
	using VeryFS.Utilities.Async;

	public partial class AppProxy : VeryProxy
	{
		/// <summary>
		/// 获取登录IM的Token
		/// </summary>
		public async FSTask<string> GetIMToken()
		{
			var outStringToken = "";
			try
			{
				var webApi = WebAPI.Instance;
				// The receiver id has the same "<prefix>:<UserId>" form that GetOnlineStatus uses.
				await webApi.RequestIMToken(GlobalSettings.IMAppID, $"{GlobalSettings.IMReveiverPrefix}:{UserId}");
				if (webApi.errorCode == 0)
				{
					var data = webApi.requestedData["data"];
					// If data is null or not an array, no exception is raised and "" is returned
					// without any log.
					if (data != null && data.IsArray)
					{
						if (data.Count > 0)
						{
							var c0 = data[0];
							if (c0 != null)
							{
								// loginData holds JSON text, so it is parsed a second time; for
								// example {"loginData":"{\"token\":\"abc\"}"} yields "abc".
								var loginData = JsonMapper.ToObject((String)c0["loginData"]);
								if (loginData != null)
								{
									outStringToken = (String)loginData["token"];
								}
							}
						}
						else
						{
							// An empty array is thrown so it reaches the logging in the catch.
							throw new Exception("data count = 0, no token info");
						}
					}
				}
				else
				{
					throw new Exception(string.Format("errorCode:{0}, errMsg：{1}", webApi.errorCode, webApi.errorMsg));
				}
				// This can still be "" when data was not an array or the first entry was null.
				return outStringToken;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogFormat("GetIMToken exception : {0}", e.ToString());
				return outStringToken;
			}
		}



		/// <summary>
		/// 获取登录IM的直播课堂Token
		/// </summary>
		public async FSTask<string> GetLiveRoomToken(string roomid, string groupid)
		{
			var outStringToken = "";
			try
			{
				var webApi = WebAPI.Instance;
				// Unlike GetIMToken, this passes the plain UserId together with the room and group
				// ids.
				await webApi.RequestLiveRoomToken(UserId, roomid, groupid);
				if (webApi.errorCode == 0)
				{
					var data = webApi.requestedData["data"];
					if (data != null && data.IsArray)
					{
						if (data.Count > 0)
						{
							var c0 = data[0];
							if (c0 != null)
							{
								var loginData = JsonMapper.ToObject((String)c0["loginData"]);
								if (loginData != null)
								{
									outStringToken = (String)loginData["token"];
								}
							}
						}
						else
						{
							throw new Exception("data count = 0, no token info");
						}
					}
				}
				else
				{
					throw new Exception(string.Format("errorCode:{0}, errMsg：{1}", webApi.errorCode, webApi.errorMsg));
				}
				return outStringToken;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogErrorFormat("GetLiveRoomToken exception : {0}", e.ToString());
				// The notification is sent for every failure caught here, including error codes
				// and an empty data array, before "" is returned.
				VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_NET_ERROR");
				return outStringToken;
			}
		}

		/// <summary>
		/// 获取腾讯登录IM的直播课堂Token
		/// </summary>
		public async FSTask<string> GetLiveRoomTencentToken(string roomid, string groupid)
		{
			var outStringToken = "";
			try
			{
				var webApi = WebAPI.Instance;
				// The parsing matches GetLiveRoomToken, but failures are logged at info level, not
				// error level.
				await webApi.RequestLiveRoomTencentToken(UserId, roomid, groupid);
				if(webApi.errorCode == 0)
				{
					var data = webApi.requestedData["data"];
					if (data != null && data.IsArray)
					{
						if (data.Count > 0)
						{
							var c0 = data[0];
							if (c0 != null)
							{
								var loginData = JsonMapper.ToObject((String)c0["loginData"]);
								if (loginData != null)
								{
									outStringToken = (String)loginData["token"];
								}
							}
						}
						else
						{
							throw new Exception("data count = 0, no token info");
						}
					}
				}
				else
				{
					throw new Exception(string.Format("errorCode:{0}, errMsg：{1}", webApi.errorCode, webApi.errorMsg));
				}
				return outStringToken;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogFormat("GetLiveRoomTencentToken exception : {0}", e.ToString());
				VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_NET_ERROR");
				return outStringToken;
			}
		}

		//获取直播间id
		public async FSTask<String> GetClassRoomId(int classId, int unitId)
		{
			try
			{
				var webApi = WebAPI.Instance;
				// The teacher id from the class info is part of the room request.
				var classInfo = await GetClassInfo(classId, false);
				await webApi.GetIMBroadcastRoomID(classId, UserId, unitId, classInfo.teacherId);
				if (webApi.errorCode == 0)
				{
					var data = webApi.requestedData["data"];
					// A missing data or roomId field, or a non-string roomId, throws into the
					// catch, so the method returns null.
					var roomid = (String)data["roomId"];

					return roomid;
				}
				else
				{
					// A nonzero error code is only logged, and control falls through to return
					// null.
					HotLog.Debug(string.Format("GetIMBroadcastRoomID return {0}, {1}", webApi.errorCode, webApi.errorMsg));
				}
			}
			catch (Exception e)
			{
				HotLog.Debug("GetIMBroadcastRoomID exception: " + e.Message);
			}

			return null;
		}
    }
}

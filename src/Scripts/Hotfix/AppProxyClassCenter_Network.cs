/*
 * Asks the web API whether the class teacher, or other given users, is online, and stores the
 * answer in IMHelper.Instance.IsTeacherOnline. It sends a one-element JSON array that describes a
 * chapter heartbeat, with optional extension data from getOnlineStatusExtentionFunc. It then reads
 * data.statusInfo[0].imStatus.status from the reply. A nonzero error code, a missing reply field
 * or any exception sets the flag to false, and exceptions are logged instead of rethrown.
 */
namespace Scripts.Hotfix
{
	using System;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	using LitJson;


	using UnityEngine;
	using UnityEngine.Networking;

	using VeryFS.Framework.Runtime.MVC;
	using VeryFS.Utilities;
	using VeryFS.Utilities.Async;

	using Scripts.Application.Models;

	partial class AppProxy : VeryProxy
	{
		/// <summary> 获取老师在线状态 </summary>
		public async FSTask GetOnlineStatus(int classId, bool? forceReload = false, string user = null, String[] targetUsers = null)
		{
			try
			{
				var webApi = WebAPI.Instance;

				if (user == null)
				{
					// The default sender id is the IM prefix joined to UserId, such as
					// "<prefix>:42" for user 42.
					user = String.Format("{0}:{1}", GlobalSettings.IMReveiverPrefix, UserId);
				}

				// Class info is loaded even when targetUsers is given, so a failure here also sets
				// the flag to false.
				var classInfo = await GetClassInfo(classId, false);

				if (targetUsers == null)
				{
					targetUsers = new String[1] { String.Format("teacher:{0}", classInfo.teacherId) };
				}

				var data = new LitJson.JsonData();
				data["business"] = "chapter";
				data["eventTime"] = TimeUtil.GetTimestampMillisecond();
				data["heartbeatInterval"] = 5;
				// If the hook is null or it returns null, the "extension" key is left out.
				if (getOnlineStatusExtentionFunc != null)
				{
					var ext = getOnlineStatusExtentionFunc();
					if (ext != null)
					{
						data["extension"] = ext.ToJsonData();
					}
				}

				var extArr = new LitJson.JsonData();
				extArr.SetJsonType(LitJson.JsonType.Array);
				extArr.Add(data);

				await webApi.GetOnlineStatus(user, targetUsers, extArr);
				if (webApi.errorCode == 0)
				{
					if (webApi.requestedData != null)
					{
						var dataObj = webApi.requestedData["data"];
						if (dataObj != null)
						{
							var statusInfoArr = dataObj["statusInfo"];
							if (statusInfoArr != null && statusInfoArr.IsArray && statusInfoArr.Count > 0)
							{
								// Only the first status entry is read, so with several target
								// users the first one alone decides the flag.
								var status = statusInfoArr[0]["imStatus"];
								if (status != null)
								{
									// Only a status of 1 counts as online, and any other integer
									// gives false.
									IMHelper.Instance.IsTeacherOnline = ((int)status["status"] == 1 ? true : false);
									return;
								}
							}
						}
					}
					// This is reached when the call succeeded but the reply lacks data, statusInfo
					// or imStatus, or statusInfo is empty.
					IMHelper.Instance.IsTeacherOnline = false;
				}
				else
				{
					// Throwing sends error codes to the catch below, so they also clear the flag
					// and get logged.
					throw new Exception($"GetOnlineStatus errorCode {webApi.errorCode}, errorMsg {webApi.errorMsg}");
				}
			}
			catch (Exception e)
			{
                IMHelper.Instance.IsTeacherOnline = false;

                UnityEngine.Debug.LogFormat("AppProxyClassCenter GetOnlineStatus exception : {0}", e.ToString());
			}
		}
    }
}

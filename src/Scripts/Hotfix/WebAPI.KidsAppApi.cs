/*
 * Builds and sends requests to three backend hosts: GetWebUrl, the MortonBackendHost property and
 * the fixed logHost. Most GET calls pass a userId header and a dictionary that HttpHelper.Get
 * turns into query data. Most POST calls serialize a LitJson JsonData body and pass a null header.
 * Each call carries a MortonHttpOptions built for VTMHttpApplicationCode.KidsApp, and the response
 * goes to CheckError or CommonResultHandler, is parsed into shared state, or is only logged. The
 * two live-message senders choose between an HTTP POST and WebSocketSys depending on network type
 * and flags.
 */
using LitJson;
using VeryFS.Utilities.Async;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;
using Log = VeryFS.Framework.App.Log;
using System.Text;
using System.Linq;
using BestHTTP;
using NativePlatformPlugin;

namespace Scripts.Hotfix
{
	public partial class WebAPI
	{
		//应用内微信扫描二维码绑定回调
		public async FSTask<string> BindWechatQRCodeCheckLoginAsync(string sessionId,Dictionary<string,string> extraHeader)
		{
			// The session id travels as the eventbus_id query value. The options turn on both the
			// retry and the throw flags. The raw response is returned to the caller only after
			// CheckError has seen it.
			var url = $"{GetWebUrl}/api/v1/user/bind/wx?eventbus_id={sessionId}";
			string json = await HttpHelper.Get(url, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.16")._ShouldRetry(true)._ShouldThrow(true), extraHeader);
			CheckError(json, url);
			return json;
		}

		//拉取区号
		public async FSTask<string> GetcountryCodeAsync(string Areacode)
        {
            // The area code is a path segment rather than a query value, so the same URL is
            // rebuilt for CheckError. For example, "abc" becomes ".../area_code/list/abc".
            string json = await HttpHelper.Get($"{GetWebUrl}/api/v1/user/area_code/list/{Areacode}");
            CheckError(json, $"{GetWebUrl}/api/v1/user/area_code/list/{Areacode}");
            return json;
        }

		/// <summary>
		/// Returns the response's "data" array with each element changed in place. The locale names
		/// are copied out, and "name" is replaced by one display string.
		/// </summary>
		public async FSTask<JsonData> GetAreaCodeAsync()
		{
			string json = await HttpHelper.Get($"{GetWebUrl}/api/v1/user/area_code/list");
            CheckError(json,$"{GetWebUrl}/api/v1/user/area_code/list");
			// Each element must carry a "name" object with zh-CN, en-US and zh-HK entries and an
			// entry for the current I18NEx.Language, or the indexing here fails.
			JsonData data = JsonMapper.ToObject(json)["data"];
		    foreach (JsonData d in data)
		    {
			    JsonData nameData = d["name"];
			    // These copies are taken before "name" is overwritten with a plain string below.
			    // Doing that assignment first would lose the locale object that these reads depend
			    // on.
			    d["cnName"] = nameData["zh-CN"];
			    d["enName"] = nameData["en-US"];
			    d["hkName"] = nameData["zh-HK"];
			    // The display name is picked by I18NEx.Language, while cnName, enName and
			    // hkName keep all three variants whatever the current language is.
			    string name = nameData[VeryFS.Utilities.I18NEx.Language].ToString();
			    // Only names of exactly four UTF-16 characters are reformatted. "ABCD" becomes "A
			    // B      C D", with one space inside each pair and six spaces between the pairs.
			    // Every other length is kept unchanged.
			    if (name.Length == 4)
			    {
				    string firstStr = name.Substring(0, 1);
				    string secondStr = name.Substring(1, 1);
				    string thirdStr = name.Substring(2, 1);
				    string fourthStr = name.Substring(3, 1);
				    name = $"{firstStr} {secondStr}      {thirdStr} {fourthStr}";
			    }
			    d["name"] = name;
		    }
		    return data;
		}

		/// <summary>
		/// The user id goes in a header and levelId in the query data. The response only reaches
		/// CheckError; nothing is returned.
		/// </summary>
		public async FSTask RequestUnitScore(long userId, int levelId)
		{
			var url = $"{GetWebUrl}/api/v1/app/user/record/unit";
			var header = new Dictionary<string, string>()
			{
				{"userId", userId.ToString()}
			};
			var data = new Dictionary<string, int>()
			{
				{"levelId", levelId}
			};
			string log = await HttpHelper.Get(url, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.10"), header, data);
			var isSuccess = CheckError(log, url);
		}

		/// <summary>
		/// levelId and unitId default to -1 and are always sent, so a caller that omits them sends
		/// -1 for both. The type argument is sent under the key timeType.
		/// </summary>
		public async FSTask RequestRankingList(long userId, int subjectId, int tenantId, string type, int offset, int size, int levelId = -1, int unitId = -1)
		{
			var url = $"{GetWebUrl}/api/v1/app/user/ranking/list";
			var header = new Dictionary<string, string>()
			{
				{"userId", userId.ToString()}
			};
			var data = new Dictionary<string, object>()
			{
				{"subjectId", subjectId},
				{"tenantId", tenantId},
				{"timeType", type},
				{"unitId", unitId},
				{"levelId", levelId},
				{"offset", offset},
				{"size", size}
			};
			string log = await HttpHelper.Get(url, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.10"), header, data);
			var isSuccess = CheckError(log, url);
		}

		/// <summary>
		/// Sends the user id as a header and the subject and template ids as query data. The
		/// response only reaches CheckError.
		/// </summary>
		public async FSTask ReqeustTemplateConfig(long userId, int subjectId, int templateId)
		{
			var url = $"{GetWebUrl}/api/v1/app/course/template/config";
			var header = new Dictionary<string, string>()
			{
				{"userId", userId.ToString()}
			};
			var data = new Dictionary<string, object>()
			{
				{"subjectId", subjectId},
				{"templateId", templateId}
			};
			string log = await HttpHelper.Get(url, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.0"), header, data);
			var isSuccess = CheckError(log, url);
		}

		/// <summary>
		/// Unlike the single-argument overload, this one uses the unversioned path and also sends
		/// subjectId. Neither overload sends a userId header; both pass null.
		/// </summary>
		public async FSTask RequestUnitConfig(int subjectId, int unitId)
        {
            string url = $"{GetWebUrl}/api/v1/app/course/unit/config";
            var data = new Dictionary<string, object>
            {
                {"subjectId", subjectId},
                {"unitId", unitId}
            };
            string json = await HttpHelper.Get(url, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.0"), null,data);
            var isSuccess = CheckError(json, url);
        }

		/// <summary>
		/// Same unit-config request, but on the v2 path, where only unitId is sent.
		/// </summary>
		public async FSTask RequestUnitConfig(int unitId)
		{
			string url = $"{GetWebUrl}/api/v1/app/course/unit/config/v2";
			var data = new Dictionary<string, object>
			{
				{"unitId", unitId}
			};
			string json = await HttpHelper.Get(url, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.0"), null,data);
			var isSuccess = CheckError(json, url);
		}

		/// <summary>
		/// Recomputed on every read, so changing IsTesting or UseT0 affects the next request. The
		/// nested conditional gives "testing." when IsTesting and UseT0 are both true, and
		/// "testing1." when IsTesting is true but UseT0 is false. When IsTesting is false there is
		/// no prefix.
		/// </summary>
		public string MortonBackendHost
		{
			get
			{
				var prefix = IsTesting ? UseT0 ? "testing." : "testing1." : "";
				var host = $"https://morton.{prefix}sample-edu.example";
				return host;
			}
		}

		/// <summary>
		/// Sends the current Token as query data and the user id as a header. The response is only
		/// logged by its length. A null response logs an empty length because of the
		/// null-conditional access.
		/// </summary>
		public async FSTask RequestStaffToken(long userId)
		{
			var url = $"{MortonBackendHost}";

			url += "/offline-evaluation/user/token_exchange";

			
			var header = new Dictionary<string, string>();
			header.Add("userId", userId.ToString());

			var data = new Dictionary<string, string>();
			data.Add("token", Token);
			
			var responseJson = await HttpHelper.Get(url,MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp,"2.2.0"),header, data);
			
			Log.Debug($"ResponseJson length: {responseJson?.Length}");
		}

		/// <summary>
		/// Sends only the userId header, then hands the response to CheckError with a third
		/// argument of true, which none of the other calls here pass.
		/// </summary>
		public async FSTask CheckUpdate(long userId)
		{
			string url = $"{MortonBackendHost}/debug-tool/update";

			var header = new Dictionary<string, string>
			{
				{"userId", userId.ToString()}
			};

			string json = await HttpHelper.Get(url, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp,"2.2.1"),header);
			CheckError(json, url, true);
		}

		#region 直播数据接口
		/// <summary>
		/// Class ids are sent under the key courseIds. When classIds is null, the node is still
		/// added but no ids are put in it.
		/// </summary>
		public async FSTask GetLiveClassInfo(long userId, string nickName, string avatar, int[] classIds)
		{
			// 可能为null
			if (nickName == null)
			{
				nickName = "";
			}
			// 可能为空，默认值
			if (string.IsNullOrEmpty(avatar))
			{
				avatar = "http://qzapp.qlogo.cn/qzapp/APP_ID/USER_OPEN_ID/100";
			}
			
			var url = $"{MortonBackendHost}/kids-app-api/v2/live.info";
			var data = new JsonData();
			data["userId"] = userId;
			data["nickName"] = nickName;
			data["avatar"] = avatar;

			JsonData ids = new JsonData();
			if (classIds != null)
			{
				for (int i = 0; i < classIds.Length; i++)
				{
					ids.Add(classIds[i]);
				}
			}
			
			data["courseIds"] = ids;

			var json = data.ToJson();
			
			// The request body and the response are logged only after the await, and then the
			// response goes to CommonResultHandler.
			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.24"));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
			CommonResultHandler(responseJson, url);
		}

		/// <summary>
		/// Uses the same nickname and avatar defaulting as GetLiveClassInfo, followed by flat
		/// course fields in the body.
		/// </summary>
		public async FSTask GetUnitLiveList(long userId, string nickName, string avatar, int subjectId, int courseCategoryId, int level, int templateId)
		{
			// 可能为null
			if (nickName == null)
			{
				nickName = "";
			}
			// 可能为空，默认值
			if (string.IsNullOrEmpty(avatar))
			{
				avatar = "http://qzapp.qlogo.cn/qzapp/APP_ID/USER_OPEN_ID/100";
			}
			
			var url = $"{MortonBackendHost}/kids-app-api/v2/course.unit.live.list";
			var data = new JsonData();
			data["userId"] = userId;
			data["nickName"] = nickName;
			data["avatar"] = avatar;
			data["subjectId"] = subjectId;
			data["courseCategoryId"] = courseCategoryId;
			data["level"] = level;
			data["templateId"] = templateId;

			var json = data.ToJson();
			
			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.37"));

			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
			CommonResultHandler(responseJson, url);
		}
		#endregion
		//首页作品推荐
		public async FSTask RequestRecommendedUnit(long userId,SubjectItemDefine[] subjects,int templateId,int levelId)
		{
			// Each subject becomes {"subjectId": id, "courseCategoryId": [ccids...]}. For example,
			// id 3 with ccids {5, 7} gives {"subjectId":3,"courseCategoryId":[5,7]}. When subjects
			// is null, the "subjects" key is left out.
			string url = $"{MortonBackendHost}/kids-app-api/v2/course.recommend.unit";
			var data = new JsonData();
			data["userId"] = userId;
			if (subjects != null) {
				var courseCategories = new JsonData();
				for (var i = 0; i < subjects.Length; i++) {
					var courseCategory = new JsonData();
					var allData = new JsonData();
					// Forcing the array type makes a subject with no ccids serialize as an empty
					// array rather than an untyped node.
					allData.SetJsonType(JsonType.Array);
					// ccids must not be null for any subject, or this loop throws.
					for (var j = 0; j < subjects[i].ccids.Length; j++) {
						var item = subjects[i].ccids[j];
						allData.Add(item);
					}
					courseCategory["subjectId"] = subjects[i].id;
					courseCategory["courseCategoryId"] = allData;
					courseCategories.Add(courseCategory);
				}
				data["subjects"] = courseCategories;
			}
			data["templateId"] = -1;
			data["level"] = -1;;

			string json = data.ToJson();
			
			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.0"));
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
			CommonResultHandler(responseJson, url);
		}

		/// <summary>
		/// Every id is converted to a string before it goes into the query data. The user id is
		/// sent separately as a header.
		/// </summary>
		public async FSTask RequestCalculusDraft(long userId, int subjectId, int templateId, int classId, int unitId, int chapterId,int sourceId)
		{
			var url = $"{GetWebUrl}/api/v1/app/code/user/draft";
			var header = new Dictionary<string, string>()
			{
				{"userId", userId.ToString()}
			};
			var data = new Dictionary<string, string>()
			{
				{"subjectId", subjectId.ToString()},
				{"templateId", templateId.ToString()},
				{"classId", classId.ToString()},
				{"unitId", unitId.ToString()},
				{"chapterId", chapterId.ToString()},
				{"sourceId", sourceId.ToString()},
			};

			string log = await HttpHelper.Get(url, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "3.2.0"), header, data);
			var isSuccess = CheckError(log, url);
		}
		

		/// <summary>
		/// A fixed host used only by the three log-timer methods below, apart from GetWebUrl and
		/// MortonBackendHost.
		/// </summary>
		private string logHost => "https://log-api.sample-edu.example";


		/// <summary>
		/// Posts the body {"data":{}} with a userId header and no options. It then returns
		/// data.value from the response as a string.
		/// </summary>
		public async FSTask<string> GetLogCMDInfo(long userId)
		{
			string url = $"{logHost}/v1/log/timer";
			var header = new Dictionary<string, string>
			{
				{"userId", userId.ToString()},
			};

			var data = new Dictionary<string, object>
			{
				{"data", new Dictionary<string, string>()},
			};

			var json = JsonMapper.ToJson(data);

			string dataJson = await HttpHelper.Post(url, json, header);
			CheckError(dataJson, url);

			// This line throws if the response lacks the "data" or "value" node. CheckError above
			// runs first either way.
			var cmdString = JsonMapper.ToObject(dataJson)["data"]["value"].ToString();

			Log.Debug($"DebugRobotConnector_LocalMoveDirection GetLogCMDInfo dataJson = {dataJson}");

			return cmdString;
		}

		// 设置上传间隔和开关
		public async FSTask<string> SetCmdLogTimeIntervalAndFlag(string userId,int interval,int flag)
		{
			// Writes the upload policy with a PUT of {"interval": n, "flag": n}. The user id here
			// is already a string, and the raw response is returned.
			var url = $"{logHost}/v1/log/timer-policy";

			var header = new Dictionary<string, string>()
			{
				{"userId", userId}
			};

			var data = new Dictionary<string, object>()
			{
				{ "interval", interval },
				{ "flag",flag }
			};

			string json = JsonMapper.ToJson(data);
			string dataJson = await HttpHelper.Put(url, json, header);
			CheckError(dataJson,url);

			return dataJson;
		}

		// 获取上传间隔和开关
		public async FSTask<string> GetCmdLog(string userId)
		{
			// Reads the same timer-policy path that SetCmdLogTimeIntervalAndFlag writes, but with
			// a GET. The device is identified by SystemInfo.deviceUniqueIdentifier, and type is
			// the integer value of NetworkTimerType.Upload.
			var url = $"{logHost}/v1/log/timer-policy";

			var header = new Dictionary<string, string>
			{
				{"userId", userId},
            };

			var data = new Dictionary<string, object>
            {
                { "clientId", SystemInfo.deviceUniqueIdentifier },
                { "type", (int)NetworkTimerType.Upload },
            };

			string dataJson = await HttpHelper.Get(url, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.17"), header, data);
			CheckError(dataJson,url);

			return dataJson;
		}

		// 自由创作list
		public async FSTask RequestFreeCreationOtherList(int _type, int _subjectId,int category = 0)
		{
			// Always asks for page 1 with 32 items. category defaults to 0 when the caller omits
			// it.
			var url = $"{MortonBackendHost}/kids-app-api/v2/free.creation.others.v3";
			var data = new JsonData();
			data["type"] = _type;
			data["subjectId"] = _subjectId;
			data["page"] = 1;
			data["pageSize"] = 32;
			data["category"] = category;
			
			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "3.2.0"));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
			CommonResultHandler(responseJson, url);
		}


		// 基础作品类型list(红楼、添画等)
		public async FSTask RequestFreeCreationTypeList(long _userId, int _subjectId)
		{
			// A POST whose options set GetRetry to true and PostRetry to false. Paging is fixed at
			// page 1 with 32 items.
			var url = $"{MortonBackendHost}/kids-app-api/v3/free.creation.list";
			var data = new JsonData();
			data["userId"] = _userId;
			data["subjectId"] = _subjectId;
			data["page"] = 1;
			data["pageSize"] = 32;
			
			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.4.1")._GetRetry(true)._PostRetry(false));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
			CommonResultHandler(responseJson, url);
		}

		/// <summary>
		/// The same retry settings as the type list, but the caller picks the page. pageSize
		/// defaults to 32.
		/// </summary>
		public async FSTask RequestFreeCreationMineList(long _userId, int _subjectId ,int category, int page, int pageSize = 32)
		{
			var url = $"{MortonBackendHost}/kids-app-api/v2/free.creation.mine.list";
			var data = new JsonData();
			data["userId"] = _userId;
			data["subjectId"] = _subjectId;
			data["category"] = category;
			data["page"] = page;
			data["pageSize"] = pageSize;
			
			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.4.1")._GetRetry(true)._PostRetry(false));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
			CommonResultHandler(responseJson, url);
		}

		/// <summary>
		/// Copies every argument one-to-one into the body. paidMaterialIdList goes in as a single
		/// string value, not a JSON array.
		/// </summary>
		public async FSTask CommitFreeCreation(int _type,string _status,long _userId,string _url,
			int _subjectId,string _keyboardType,int _id,string _title,string _language,string _videoCover,string paidMaterialIdList,int category = 0)
		{
			var url = $"{MortonBackendHost}/kids-app-api/v2/free.creation.commit_final";
			var data = new JsonData();
			data["type"] = _type;
			data["status"] = _status;
			data["userId"] = _userId;
			data["url"] = _url;
			data["subjectId"] = _subjectId;
			data["keyboardType"] = _keyboardType;
			data["id"] = _id;
			data["title"] = _title;
			data["language"] = _language;
			data["videoCover"] = _videoCover;
			data["paidMaterialIdList"] = paidMaterialIdList;
			data["category"] = category;

			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "3.2.0"));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
			CommonResultHandler(responseJson, url);
		}

		/// <summary>
		/// deleted defaults to false. The response is only logged and is not passed to
		/// CommonResultHandler.
		/// </summary>
		public async FSTask UpdateFreeCreation(int _id, bool _deleted = false)
		{
			var url = $"{MortonBackendHost}/kids-app-api/v2/free.creation.update";
			var data = new JsonData();
			data["id"] = _id;
			data["deleted"] = _deleted;
			
			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.19"));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
		}

		/// <summary>
		/// Posts the raw protobuf bytes with a protobuf content type and no options. The response
		/// is not used.
		/// </summary>
		public async FSTask SendLiveMsg(byte[] _protobuf)
		{
			string url = MortonBackendHost + "/kids-app-api/v2/live.message";
			var header = new Dictionary<string, string>()
			{
				{"Content-Type", "application/protobuf"},
			};

			await HttpHelper.Post(url,_protobuf,header);
		}

		/// <summary>
		/// The retry flag drives both the HUD option and PostRetry. ShouldThrow is off, so failures
		/// surface through the options rather than as exceptions from the POST.
		/// </summary>
		public async FSTask SendLiveMsgByJson(JsonData _json, bool _noWait = false, bool retry = false)
		{
			try
			{
				var data = _json.ToJson();
			
				Log.Debug("回答直播SendLiveMsgByJson = " + data);

				var url = MortonBackendHost + "/kids-app-api/v2/live.message";
				var header = new Dictionary<string, string>()
				{
					{"Content-Type", "application/json"},
				};
				var option = MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.24");
				option._IsShowHud(retry);
				option.ShouldThrow = false;
				option.PostRetry = retry;
			
				// Uses HTTP only when all three conditions hold: a telephony network, _noWait set,
				// and WebSocketSys.IsHeartbeatWithHttp. In every other case the message goes
				// through WebSocketSys as LiveMsg.
				if (NetworkUtils.isTelephonyNetwork && _noWait && WebSocketSys.IsHeartbeatWithHttp) {
					Log.Debug("telephone type sendLiveMsg with http");
					var responseJson = await HttpHelper.Post(url, data, header, option);
					Log.Debug($"responseJson: {responseJson}");
					return ;
				}
			
				WebSocketSys.SendMessageAsync(data, EMessageType.LiveMsg, _noWait);
			}
			catch (Exception e)
			{
				// Any exception thrown inside the try is logged, reported through BuglyAgent and
				// makes the console visible. It is not rethrown.
				Log.Error(e.Message);
				BuglyAgent.ReportException(e, "u3d_bsync_web");
				ConsoleUISys.Instance.ShowConsole = true;
			}
		}

		/// <summary>
		/// Follows the same transport choice as SendLiveMsgByJson, but on the replay heartbeat path
		/// with EMessageType.ReplayMsg. It has no try/catch, so exceptions reach the caller.
		/// </summary>
		public async FSTask SendLiveReplayHeartbeat(JsonData _json, bool _noWait = false, bool retry = false)
		{
			var data = _json.ToJson();
			
			Log.Debug($"回答直播SendLiveMsgByJson = {data}");
			
			var url = $"{MortonBackendHost}/kids-app-api/v2/live.replay.heartbeat";
			var header = new Dictionary<string, string>()
			{
				{"Content-Type", "application/json"},
			};
			var option = MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.29")
				._IsShowHud(retry);
			option.ShouldThrow = false;
			option.PostRetry = retry;
			
			if (NetworkUtils.isTelephonyNetwork && _noWait && WebSocketSys.IsHeartbeatWithHttp) {
				Log.Debug("telephone type sendLiveMsg with http");
				var responseJson = await HttpHelper.Post(url, data, header, option);
				Log.Debug($"responseJson: {responseJson}");
				return ;
			}
			
			WebSocketSys.SendMessageAsync(data, EMessageType.ReplayMsg, _noWait);
		}
		
		/// <summary>
		/// Both the user id and the token travel as headers. Nothing goes in the query data.
		/// </summary>
		public async FSTask CheckToken(string userId, string token)
        {
            string url = $"{GetWebUrl}/api/v1/app/user/token/check";
            var header = new Dictionary<string, string>() {
                { "userId", userId },
                { "token", token },
            };
            string responseJson = await HttpHelper.Get(url, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.27"), header);
            var isSuccess = CheckError(responseJson, url);
        }

        /// <summary>
        /// Stores a hash of the two agreement version strings in AgreementData.AgreementHash, so
        /// the hash changes when either version changes.
        /// </summary>
        public async FSTask RequestAgreement(long userId)
		{
			var url = $"{MortonBackendHost}/kids-app-api/v2/user.agreements";
			var data = new JsonData();
			data["userId"] = userId;

			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.1"));

			var sb = new StringBuilder();
			// The response must contain data.userAgreementVersion and
			// data.privacyAgreementVersion, or the indexing fails. There is no CheckError call
			// before this parse.
			JsonData agreements = JsonMapper.ToObject(responseJson)["data"];
			sb.AppendLine(agreements["userAgreementVersion"].ToString());
			sb.AppendLine(agreements["privacyAgreementVersion"].ToString());
			// AppendLine adds Environment.NewLine after each version, so the versions "a" and "b"
			// hash the string "a" + newline + "b" + newline.
			AgreementData.AgreementHash = sb.ToString().GetHashCode();

			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
		}

		/// <summary>
		/// filters must be non-null, because it is enumerated directly. Each entry becomes a key of
		/// the "filters" object, for example {"grade": 2} gives "filters":{"grade":2}.
		/// </summary>
		public async FSTask GetMistakeQuestionList(long userId, int courseCategoryId, int subjectId, string mistakeType, int page, int pageSize, Dictionary<string, int> filters)
        {
            var url = $"{MortonBackendHost}/kids-app-api/v2/student.wrongset.question.list";
            var data = new JsonData();
            data["userId"] = userId;
            data["courseCategoryId"] = courseCategoryId;
            data["subjectId"] = subjectId;
            data["mistakeType"] = mistakeType;
            data["page"] = page;
            data["pageSize"] = pageSize;
            var filtersData = new JsonData();
            foreach (var d in filters)
                 filtersData[d.Key] = d.Value;
            data["filters"] = filtersData;
            
            var json = data.ToJson();

            var responseJson = await HttpHelper.Post(url, json, null
	            , MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.1"));
			
            Log.Debug($"json : {json}");
            Log.Debug($"responseJson: {responseJson}");
		}

		/// <summary>
		/// Both arrays must be non-null, because they are enumerated without a check. Each is sent
		/// as a JSON list of ids.
		/// </summary>
		public async FSTask GetMistakeCount(long userId, int[] subjectIds, int[] courseCategoryIds)
		{
			var url = $"{MortonBackendHost}/kids-app-api/v2/student.wrongset.subject.count";
			var data = new JsonData();
			data["userId"] = userId;
			var subjectIdsDate = new JsonData();
			foreach (var d in subjectIds)
				subjectIdsDate.Add(d);
			var courseCategoryIdsData = new JsonData();
			foreach (var d in courseCategoryIds)
				courseCategoryIdsData.Add(d);
			data["subjectIds"] = subjectIdsDate;
			data["courseCategoryIds"] = courseCategoryIdsData;
            
			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.1"));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
			CommonResultHandler(responseJson, url);
		}

		/// <summary>
		/// The new answer and correctness go under the keys updatedUserAnswer and updatedIsRight,
		/// next to the task id and task group.
		/// </summary>
		public async FSTask ModifyMistake(int id, int isRight, string answer,int taskId,string taskGroup)
		{
			var url = $"{MortonBackendHost}/kids-app-api/v2/student.wrongset.question.mark";
			var data = new JsonData();
			data["id"] = id;
			data["updatedUserAnswer"] = answer;
			data["updatedIsRight"] = isRight;
			data["taskId"] = taskId;
			data["taskGroup"] = taskGroup;
            
			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.1"));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
			CommonResultHandler(responseJson, url);
		}

		// 是否有练习错题权限
		public async FSTask GetUserSubjectsExam(long userId)
		{
			// Sends only the user id. The response is logged and goes to no handler.
			var url = $"{MortonBackendHost}/kids-app-api/v2/user.subjects.exam";
			var data = new JsonData();
			data["userId"] = userId;
            
			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.1"));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
		}

		/// <summary>
		/// The POST form of the phase catalogue request. The response is only logged.
		/// </summary>
		public async FSTask GetMistakeLevelCatalogue(long userId, int subjectId, int courseCategoryId)
		{
			var url = $"{MortonBackendHost}/kids-app-api/v2/student.wrongset.phase.catalogue";
			var data = new JsonData();
			data["userId"] = userId;
			data["subjectId"] = subjectId;
			data["courseCategoryId"] = courseCategoryId;
            
			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.1"));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
		}
		
		/// <summary>
		/// The GET form of the same catalogue request on GetWebUrl. The user id goes in a header
		/// and the ids as string query data, and the response goes to CheckError.
		/// </summary>
		public async FSTask GetMistakeLevelCatalogueV2(long userId, int subjectId, int courseCategoryId)
		{
			var url = $"{GetWebUrl}/api/v1/app/student/wrongset/phase/catalogue";
            
			var header = new Dictionary<string, string>()
			{
				{"userId", userId.ToString()}
			};

			var data = new Dictionary<string, string>
			{
				{"subjectId", subjectId.ToString()},
				{"courseCategoryId", courseCategoryId.ToString()},
			};

			string json = await HttpHelper.Get(url, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.1"), header, data);
			CheckError(json,url);
		}

		/// <summary>
		/// The unitId node is always present and stays empty when unitId is null. ccid is sent
		/// under the key courseCategoryId.
		/// </summary>
		public async FSTask GetCourseWork(long userId, int subjectId, int[] unitId, int classId, int templateId, int homeworkId, int ccid,int questionId)
		{
			var url = $"{MortonBackendHost}/kids-app-api/v2/mixcase.course.work";
			var data = new JsonData();
			data["userId"] = userId;
			data["unitId"] = new JsonData();
			if (unitId != null)
			{
				foreach (var id in unitId)
				{
					data["unitId"].Add(id);
				}
			}
			data["subjectId"] = subjectId;
			data["courseCategoryId"] = ccid;
			data["classId"] = classId;
			data["templateId"] = templateId;
			data["homeworkId"] = homeworkId;
			// A questionId of -1 leaves the key out, while 12 adds "questionId":12.
			if (questionId != -1) {
				data["questionId"] = questionId;
			}
			

			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.51"));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
			CommonResultHandler(responseJson, url);
		}
		
		/// <summary>
		/// 作业作品加载
		/// </summary>
		/// <param name="subjectId"></param>
		/// <param name="courseCategoryId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		public async FSTask GetCourseWorkEx(int userId, int subjectId, int courseCategoryId)
		{
			// The user id is an int here, not a long. The response is only logged.
			var url = $"{MortonBackendHost}/kids-app-api/v2/all-category/mixcourse.data";
			var data = new JsonData();
			data["userId"] = userId;
			data["subjectId"] = subjectId;
			data["courseCategoryId"] = courseCategoryId;

			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.47"));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
		}
		
		/// <summary>
		/// Shares its path with GetCourseWorkByClassId but sends templateId and level. Only this
		/// variant passes the response to CommonResultHandler.
		/// </summary>
		public async FSTask GetCourseWorkByClassIdEx(long userId,int subjectId,int templateId,int levelId)
		{
			var url = $"{MortonBackendHost}/kids-app-api/v2/course/template/coursefilter.byId";
			var data = new JsonData();
			data["userId"] = userId;
			data["subjectId"] = subjectId;
			data["templateId"] = templateId;
			data["level"] = levelId;


			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.47"));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
			CommonResultHandler(responseJson, url);
		}

		/// <summary>
		/// Sends courseId and courseCategoryId to the same coursefilter path. The response is only
		/// logged.
		/// </summary>
		public async FSTask GetCourseWorkByClassId(int userId,int courseId,int subjectId,int courseCategoryId)
		{
			var url = $"{MortonBackendHost}/kids-app-api/v2/course/template/coursefilter.byId";
			var data = new JsonData();
			data["userId"] = userId;
			data["courseId"] = courseId;
			data["subjectId"] = subjectId;
			data["courseCategoryId"] = courseCategoryId;

			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.1.51"));
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
		}

		public async FSTask GetLatestMistakeSubject(long userId, SubjectItemDefine[] subjects)
		{
			// Builds the subject list the same way as RequestRecommendedUnit. The parsed
			// LatestCourseInfo array then overwrites WebAPI.LatestCourseTime on every call.
			string url = $"{MortonBackendHost}/kids-app-api/v2/student.wrongset.courses.replay";
			var data = new JsonData();
			data["userId"] = userId;
			if (subjects != null) {
				var courseCategories = new JsonData();
				for (var i = 0; i < subjects.Length; i++) {
					var courseCategory = new JsonData();
					var allData = new JsonData();
					allData.SetJsonType(JsonType.Array);
					for (var j = 0; j < subjects[i].ccids.Length; j++) {
						var item = subjects[i].ccids[j];
						allData.Add(item);
					}
					courseCategory["subjectId"] = subjects[i].id;
					courseCategory["courseCategoryId"] = allData;
					courseCategories.Add(courseCategory);
				}
				data["subjects"] = courseCategories;
			}

			var json = data.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.3.1"));

			var latestTime = webResult<LatestCourseInfo[]>.Parse(responseJson);
			WebAPI.LatestCourseTime = latestTime;
			
			Log.Debug($"json : {json}");
			Log.Debug($"responseJson: {responseJson}");
		}
		
		/// <summary>
		/// The caller builds the whole body. This method only serializes it, posts it and hands the
		/// response on.
		/// </summary>
		public async FSTask GetLatestHomework(JsonData bodyData)
		{
			string url = $"{MortonBackendHost}/kids-app-api/v2/latest.homework";
			var json = bodyData.ToJson();

			var responseJson = await HttpHelper.Post(url, json, null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.0"));
			
			Log.Debug($"json : { json}");
			Log.Debug($"responseJson:  { responseJson}");
			CommonResultHandler(responseJson, url);
		}

		/// <summary>
		/// filenames must be non-null. Each name is added in order to nameList, and both log lines
		/// print the response.
		/// </summary>
		public async FSTask CheckFileExsit(string[] filenames)
		{
			
			string url = $"{WebAPI.GetWebUrl}/f/api/app/check_file_exist";
			
			var nameList = new JsonData();
			for (var i = 0; i < filenames.Length; i++)
			{
				nameList.Add(filenames[i]);
			}

			var data = new JsonData();
			data["nameList"] = nameList;
			
			string json = await HttpHelper.Post(url, data.ToJson(), null
				, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.0"));
			Log.Debug($"json : { json}");
			Log.Debug($"responseJson:  { json}");
		}

		/// <summary>
		/// Passes the file name, a fixed "UpFileData" label and the bytes to the HttpHelper.Post
		/// overload that takes bytes. Throwing and GET retry are turned off, and the main-thread
		/// flag is false.
		/// </summary>
		public async FSTask UpFileToServer(string fileName, byte[] data)
        {
            string url = $"{GetWebUrl}/f/api/app/up_file_to_server";
			var option = MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.0")._ShouldThrow(false)
				._GetRetry(false)._IsMainThread(false);
            var responseJson = await HttpHelper.Post(url,fileName,"UpFileData",data,option);
			Log.Debug($"json : { responseJson}");
		}
        /// <summary>
        /// The task id is sent as query data without a userId header. The response is only logged.
        /// </summary>
        public async FSTask GetFileUrl(string taskId)
        {
	        string url = $"{GetWebUrl}/f/api/app/file_down_url";
	        var data = new Dictionary<string, string>
	        {
		        {"taskId", taskId}
	        };
	        var reponseJson = await HttpHelper.Get(url, MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.0"), null, data);
	        Log.Debug($"json : { reponseJson}");
        }


		/// <summary>
		/// ABTest分批组接口
		/// </summary>
		/// <param name="classIds">用户课程id集合</param>
		/// <param name="userId">用户id</param>
		/// <param name="experimentIds">实验id集合,为空访问全部批次</param>
		/// <param name="dynamicIds">动态配置id集合,为空访问全部批次</param>
		/// <param name="callback">动态配置id,实验id 回调</param>
		/// <returns>配给的批次状态数据 boolean[] 0 false 1 true</returns>
		public async FSTask<bool> IsInABTestBatchGroup(int[] classIds, long userId, int[] experimentIds, int[] dynamicIds, Action<int[], int[]> callback)
        {
            // classIds must be non-null, because its Length is read without a check. experimentIds
            // and dynamicIds are left out of the body when they are null.
            string url = $"{GetWebUrl}/api/v1/app/abtest/batch/group";
            var data = new JsonData();
            var courseIds = new JsonData();
            courseIds.SetJsonType(JsonType.Array);
            for (int i = 0; i < classIds.Length; i++)
	            courseIds.Add(classIds[i]);
            
            if (experimentIds != null)
            {
	            var ids = new JsonData();
	            ids.SetJsonType(JsonType.Array);
	            for (int i = 0; i < experimentIds.Length; i++)
		            ids.Add(experimentIds[i]);
	            data["experimentIds"] = ids;
            }
            
            if (dynamicIds != null)
            {
	            var ids = new JsonData();
	            ids.SetJsonType(JsonType.Array);
	            for (int i = 0; i < dynamicIds.Length; i++)
		            ids.Add(dynamicIds[i]);
	            data["dynamicIds"] = ids;
            }
            
            data["courseIds"] = courseIds;
            data["userId"] = userId;
            data["osType"] = "1";
            data["osVersion"] = NativePlatform.PhoneOS;
            data["screenPpi"] = NativePlatform.ScreenPpi;

            string json = JsonMapper.ToJson(data);
            string result = await HttpHelper.Post(url, json, null,MortonHttpOptions.Create(VTMHttpApplicationCode.KidsApp, "2.2.1")._IsMainThread(true));

            // An empty or null response returns false without invoking the callback.
            if (!string.IsNullOrEmpty(result))
            {
	            JsonData dataJson = JsonMapper.ToObject(result)["data"];
	            // callback must be non-null. It receives the response's "dynamicId" array and its
	            // "experimentIds" array, in that order.
	            callback.Invoke(JsonMapper.ToObject<int[]>(dataJson["dynamicId"].ToJson()), JsonMapper.ToObject<int[]>(dataJson["experimentIds"].ToJson()));
	            bool limitNormalUser = limitNormalPeopleIds.Contains(userId);
	            // The result is the first "group" flag unless the user is in limitNormalPeopleIds.
	            // For example, [true, false] returns true for other users and false for a listed
	            // one. An empty group array makes First() throw.
	            return JsonMapper.ToObject<bool[]>(dataJson["group"].ToJson()).First() && !limitNormalUser;
            }
            else
            {
	            return false;
            }
        }
	}
}

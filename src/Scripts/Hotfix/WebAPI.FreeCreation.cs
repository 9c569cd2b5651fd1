/*
 * Implements asynchronous web calls for the partial WebAPI class. Most calls build a URL on
 * strHost, send GET, POST or PUT through HttpRequest.Instance.SendRequest, and pass the reply to
 * CommonResultHandler. Several time the round trip with Time.time and report elapsed milliseconds
 * through the optional RecordDelay callback. The live-service calls instead pick one of three room
 * hosts from IsTesting and UseT0, and hand their replies to LivePlayerManager. The commit and
 * update calls read the class's errorCode and errorMsg only after CommonResultHandler has run.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
	public partial class WebAPI
	{
		async FSTask GetCourseGroupImpl(long _userId, int _subjectId)
		{
			var start = Time.time;

			var url = string.Format("{0}/einstein-logic/v1/hasCourseGroup?userId={1}&subjectId={2}", strHost, _userId, _subjectId);
			var sJson = await HttpRequest.Instance.SendRequest(url, (LitJson.JsonData)null, "GET", false);
			CommonResultHandler(sJson, "", false);
			// Elapsed seconds are scaled to milliseconds and truncated, so 0.2374 s becomes 237.
			// Time.time only advances per frame, so the figure has frame resolution.
			RecordDelay?.Invoke((long)((Time.time - start) * 1000));
		}

		async FSTask GetCreativeListImpl(long _userId, int _subjectId, int category, int page, int pageSize)
		{
			var url = string.Format("{0}/einstein-logic/v1/creatives?userId={1}&subjectId={2}&current={3}&pageSize={4}", strHost, _userId, _subjectId, page, pageSize);
            // A category of zero or below leaves the parameter out, so the server receives no
            // category filter.
            if (category > 0)
            {
                url += string.Format("&category={0}", category);
            }
			var start = Time.time;
			var sJson = await HttpRequest.Instance.SendRequest(url, (LitJson.JsonData)null, "GET", false);
			CommonResultHandler(sJson, "", false);
			RecordDelay?.Invoke((long)((Time.time - start) * 1000));
		}

		async FSTask GetExampleListImpl(int _type, int _subjectId, int category)
		{
            var _json = new LitJson.JsonData();
            _json["type"] = _type;
            _json["subjectId"] = _subjectId;
            if(category > 0)
                _json["category"] = category;
			var filter = _json.ToJson();
            // Page is fixed at 1 with 32 items. The filter JSON text, for example
            // {"type":2,"subjectId":5}, is appended to the query string as is.
            var url = string.Format("{0}/einstein-logic/v1/homeworkExamplesByFilter?current={1}&pageSize={2}&filter={3}", strHost, 1, 32, filter);
			var start = Time.time;
			var sJson = await HttpRequest.Instance.SendRequest(url, (LitJson.JsonData)null, "GET", false);
			// Unlike the two calls above, the request URL is passed as the handler's second
			// argument.
			CommonResultHandler(sJson, url, false);
			RecordDelay?.Invoke((long)((Time.time - start) * 1000));
		}

		async FSTask CommitFreeCreationImpl(int _type, string _status, long _userId, string _url, int _subjectId, string _keyboardType, int _id, string _title, string _language, string _videoCover, string paidMaterialIdList, int category)
		{
			// Any non-empty id list sets usePaidMaterial to 1. The list itself is sent either way,
			// including when it is null or empty.
			var usePaidMaterial = !string.IsNullOrEmpty(paidMaterialIdList);
			var start = Time.time;
			var url = strHost;
			url = url + "/einstein-logic/v1/creativeHomeworks";
			// The create marker is added only when publishing a record that has no id yet. Drafts,
			// and updates to an existing id, post to the bare path.
			if (_status == "PUBLISHED" && _id == 0)
			{
				url = url + "?type=create";
			}

			var _json = new LitJson.JsonData();
			_json["type"] = _type;
			_json["status"] = _status;
			_json["userId"] = _userId;
			_json["url"] = _url;
			_json["subjectId"] = _subjectId;
			_json["keyboardType"] = _keyboardType;
			// Only a positive id goes into the body. With 0, the server receives no id field.
			if (_id > 0)
				_json["id"] = _id;
			_json["title"] = _title;
			_json["language"] = _language;

			_json["usePaidMaterial"] = usePaidMaterial ? 1 : 0;
			_json["paidMaterialIdList"] = paidMaterialIdList;

            if (category > 0)
            {
                _json["category"] = category;
            }
			if (!string.IsNullOrEmpty(_videoCover))
				_json["videoCover"] = _videoCover;
            Debug.Log(string.Format("发送自由创作{0}", _json.ToJson()));

			var sJson = await HttpRequest.Instance.SendRequest(url, _json, "POST", false, "application/json");
			CommonResultHandler(sJson, url, false);
			RecordDelay?.Invoke((long)((Time.time - start) * 1000));

            // This check must follow CommonResultHandler, because errorCode is read after it runs.
            if (errorCode != 0)
            {
                Debug.LogErrorFormat("CommitFreeCreation error {0} {1} {2} {3}", errorCode, errorMsg, _json.ToJson(), url);
            }
		}

		async FSTask UpdateFreeCreationImpl(int _id, bool _deleted)
		{
			var start = Time.time;
			var url = strHost;
			url = url + string.Format("/einstein-logic/v1/creativeHomeworks/{0}", _id);

			var _json = new LitJson.JsonData();
			// When _deleted is false, the body carries only keyboardType.
			if (_deleted)
			{
				_json["deleted"] = 1;
			}
			// keyboardType is always sent as GAMEPAD, whatever the caller passed.
			_json["keyboardType"] = "GAMEPAD";
			var sJson = await HttpRequest.Instance.SendRequest(url, _json, "PUT", false, "application/json");
			CommonResultHandler(sJson, url, false);
			RecordDelay?.Invoke((long)((Time.time - start) * 1000));

			if (errorCode != 0)
			{
				Debug.LogErrorFormat("UpdateFreeCreation error {0} {1} {2} {3}", errorCode, errorMsg, _json.ToJson(), url);
			}
		}

		async FSTask ReceiveLiveMsgPbImpl(string _protobuf)
		{
			var start = Time.time;
			// Production is used unless IsTesting is set. In testing, UseT0 selects the first
			// testing host, otherwise the second.
			var host = (IsTesting ? (UseT0 ? "https://room.testing.learning-platform.example" : "https://room.testing1.learning-platform.example") : "https://room.learning-platform.example");
			var url = host + "/live-service/v1/message";
			var sJson = await HttpRequest.Instance.SendRequest(url, _protobuf, "POST", false, "application/json");
			// A null reply returns early, so no delay is recorded and LivePlayerManager is not
			// called.
			if (sJson == null)
				return;
			// The reply string is turned back into UTF-8 bytes and parsed as a Common.Msg
			// protobuf.
			var msg = Common.Msg.Parser.ParseFrom(System.Text.Encoding.UTF8.GetBytes(sJson));
			LitJson.JsonData expand = null;
			// Expand is converted to Base64, decoded, read as UTF-8 and parsed as JSON. An empty
			// Expand leaves expand null for the receiver.
			if (msg.Expand != Google.Protobuf.ByteString.Empty)
			{
				var _bExpand = global::Base64Decoder.Decoder.GetDecoded(msg.Expand.ToBase64());
				var _expand = System.Text.Encoding.UTF8.GetString(_bExpand);
				expand = LitJson.JsonMapper.ToObject(_expand);
			}
			LivePlayerManager.Instance.OnReceivedLiveMsg(msg, expand, false);
			RecordDelay?.Invoke((long)((Time.time - start) * 1000));
		}

		async FSTask UserTokenAuthJsonImpl(LitJson.JsonData _json, bool _noWait, bool retry)
		{
			var start = Time.time;
			var host = (IsTesting ? (UseT0 ? "https://room.testing.learning-platform.example" : "https://room.testing1.learning-platform.example") : "https://room.learning-platform.example");
			var url = host + "/live-service/v1/user/auth/json";
            var sJson = await HttpRequest.Instance.SendRequest(url, _json, "POST", _noWait, "application/json", retry);
			if (sJson != null)
			{
				var jsonData = LitJson.JsonMapper.ToObject(sJson);
				// A reply containing errcode goes to OnErrorMsg, and any other reply goes to
				// OnReceivedLiveMsg. The delay is recorded only when a reply arrived.
				if (jsonData.ContainsKey("errcode"))
				{
					LivePlayerManager.Instance.OnErrorMsg(jsonData);
				}
				else
				{
					LivePlayerManager.Instance.OnReceivedLiveMsg(jsonData, false);
				}
				RecordDelay?.Invoke((long)((Time.time - start) * 1000));
			}
		}

		async FSTask UserHeartbeatImpl(LitJson.JsonData _json, bool _noWait, bool retry)
		{
			var start = Time.time;
			var host = (IsTesting ? (UseT0 ? "https://room.testing.learning-platform.example" : "https://room.testing1.learning-platform.example") : "https://room.learning-platform.example");
			var url = host + "/live-service/v1/record/heartbeat";
			// The reply is not inspected; only the delay is reported.
			var sJson = await HttpRequest.Instance.SendRequest(url, _json, "POST", _noWait, "application/json", retry);
			RecordDelay?.Invoke((long)((Time.time - start) * 1000));
		}

		private async FSTask CheckEntranceImpl(string userId, string token)
		{
			// Token and userId are concatenated into the query. The request uses the no-wait flag
			// and no delay is recorded.
			string url = strHost + "/login/v2/token/check?token=" + token + "&userId=" + userId;
			var retj = await HttpRequest.Instance.SendRequest(url, (LitJson.JsonData)null, "GET", true);
			CommonResultHandler(retj, url, false);
		}

        async FSTask GetMultiAgentImpl(long userId)
        {
            var url = string.Format("{0}/einstein-logic/v1/nirvana/userMultiAgent?userId={1}", strHost, userId);
            // This uses the string-body overload with a null body, and the call is not timed.
            var sJson = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", false);
            CommonResultHandler(sJson, url, false);
        }

        async FSTask GetMistakesImpl(long userId, int courseCategoryId, int subjectId, string mistakeType, int page, int pageSize, Dictionary<string, int> filters)
        {
            var url = $"{strHost}/einstein-logic/v2/misconversions/{userId}/mistakes?current={page}&pageSize={pageSize}&mistakeType={mistakeType}&subjectId={subjectId}";

            // courseCategoryId is always present. Entries from filters are written after it, so a
            // filters key named courseCategoryId replaces it. With 3 and {lesson:7}, the filter
            // holds courseCategoryId 3 and lesson 7.
            var filter = new JsonData();
            filter["courseCategoryId"] = courseCategoryId;
            if (filters != null && filters.Count > 0)
            {
                foreach (var item in filters)
                {
                    filter[item.Key] = item.Value;
                }
            }
            url = $"{url}&filter={filter.ToJson()}";

            var start = Time.time;
            var sJson = await HttpRequest.Instance.SendRequest(url, (LitJson.JsonData)null, "GET", false);
            CommonResultHandler(sJson, url, false);
            RecordDelay?.Invoke((long)((Time.time - start) * 1000));
        }
    }
}

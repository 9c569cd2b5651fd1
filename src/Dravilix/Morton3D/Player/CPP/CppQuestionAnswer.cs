/*
 * Packages a C++ answer into LitJson objects for answer events, homework submission and reporting.
 * The answer is a single project URL, plus snapshot, IDE type, run and error details. The
 * constructor copies every input into base and local fields, and each override then builds fresh
 * JSON from those fields without changing them. The optional CPPCommonInfo adds video and run
 * state only when a study report exists, and adds error type and version data whenever it is
 * present. The project extension JSON is added to homework info only when non-empty.
 */
using System;
using LitJson;

namespace Dravilix.Morton3D.Player.CPP
{
	public class CppQuestionAnswer:BaseQuestionAnswer
	{
		/// <summary>
		/// Reported as the "type" field by ToEventAnswerJson, telling consumers that the data array
		/// holds a URL.
		/// </summary>
		protected override string AnswerType { get => "url";}

		private string _url;

		protected string _title;
		protected Scripts.Hotfix.PythonSoftIdeType _ideType;
		protected string _webH5SnapshotUrl;
		protected string _errorInfo;
		protected Scripts.Hotfix.CPPCommonInfo _cppCommonInfo;
		protected int _blockCnt;

		public CppQuestionAnswer(bool isHomework,string url, string _webH5SnapshotUrl, string captureUrl,int runClickTimes,string title, Scripts.Hotfix.PythonSoftIdeType ideType, int isRight, string errorInfo, string projectExtendJson, string projectExtendJsonMD5,int blockCnt,Scripts.Hotfix.CPPCommonInfo cppCommonInfo,int shortcutkeyClickCount)
		{
			IsHomework = isHomework;
			this._captureUrl = captureUrl;
			_url = url;
			this._isRight = isRight;
			this._title = title;
			this._questionType = "CPP";
			this._ideType = ideType;
			this._runTimes = runClickTimes;
			// The parameter shares the field's name, so `this.` is required here; without it the
			// parameter would be assigned to itself and the field would keep its default.
			this._webH5SnapshotUrl = _webH5SnapshotUrl;
			this.shortcutkeyClickCount = shortcutkeyClickCount;
			this._errorInfo = errorInfo;
			_projectExtendJson = projectExtendJson;
			_projectExtendJsonMD5 = projectExtendJsonMD5;
			this._cppCommonInfo = cppCommonInfo;
			this._blockCnt = blockCnt;
		}

		/// <summary>
		/// Wraps the single project URL in a one-element JSON array, e.g. url "u" becomes ["u"].
		/// </summary>
		protected override JsonData BuildAnswerData()
		{
			JsonData data = new JsonData();
			data.SetJsonType(JsonType.Array);
			data.Add(_url);
			
			return data;
		}

		public override JsonData ToEventAnswerJson()
		{
			JsonData jsonData = new JsonData()
			{
				["type"] = AnswerType,
				["data"] = BuildAnswerData(),
				["projectExtendJson"] = projectExtendJson,
				["projectExtendJsonMD5"] = projectExtendJsonMD5,
			};
			
			return jsonData;
		}

		/// <summary>
		/// Builds the same keys as GetCustomInfo and also carries the project extension JSON and
		/// its MD5, each added only when non-empty.
		/// </summary>
		public override JsonData GetHomeWorkCustomInfo()
		{
			var introCourseSnapshotUrl = new LitJson.JsonData()
			{
				["snapshotURL"] = _webH5SnapshotUrl
			};
			JsonData jsonData = new JsonData
			{			
				["ideType"] = _ideType.ToString(),
				["introCourseSnapshot"] = introCourseSnapshotUrl,
			};
			// 有些题型是无项目扩展JSON的
			if (!String.IsNullOrEmpty(_projectExtendJson))
			{
				jsonData["projectExtensionJson"] = _projectExtendJson;
			}
			if (!String.IsNullOrEmpty(_projectExtendJsonMD5))
			{
				jsonData["projectExtensionJsonMD5"] = _projectExtendJsonMD5;
			}

			// Video URL and run state are written only if a study report exists; without
			// CPPCommonInfo neither key is written.
			if (_cppCommonInfo != null)
			{
				if (_cppCommonInfo.IsExistStudyReport)
				{
					jsonData["videoUrl"] = _cppCommonInfo.runResultVideoUrl;
					jsonData["runState"] = (int)_cppCommonInfo.cppCodeRunInfo.cppCodeRunState;
				}
			}
			return jsonData;
		}

		public override JsonData GetCustomInfo()
		{
			var introCourseSnapshotUrl = new LitJson.JsonData()
			{
				["snapshotURL"] = _webH5SnapshotUrl
			};
			JsonData jsonData = new JsonData
			{			
				["ideType"] = _ideType.ToString(),
				["introCourseSnapshot"] = introCourseSnapshotUrl,
			};
			if (_cppCommonInfo != null)
			{
				if (_cppCommonInfo.IsExistStudyReport)
				{
					jsonData["videoUrl"] = _cppCommonInfo.runResultVideoUrl;
					jsonData["runState"] = (int)_cppCommonInfo.cppCodeRunInfo.cppCodeRunState;
				}
			}
			return jsonData;
		}

		public override JsonData ToEventCommonJson(int feedbackClickCount,int analyzeClickCount)
		{
			var commonJson = base.ToEventCommonJson(feedbackClickCount, analyzeClickCount);
			// The null-conditional short-circuits the whole chain when _cppCommonInfo is null, so
			// errorInfo is then written as null.
			string st = _cppCommonInfo?.cppCodeRunInfo.ErrorInfo;
			// Caps the message at 1200 characters, e.g. a 1500-character error keeps only its
			// first 1200.
			if (st != null && st.Length > 1200)
			{
				st = st.Substring(0, 1200);
			}
			commonJson["errorInfo"] = st;
			if (_cppCommonInfo != null)
			{
				commonJson["errorType"] = _cppCommonInfo.cppCodeRunInfo.GetErrorType().ToString();
				commonJson["baseVersion"] = _cppCommonInfo.ideActionBaseVersion.ToString();
				commonJson["contentVersion"] = _cppCommonInfo.ideActionContentVersion.ToString();
			}
			// A zero block count is treated as absent and the key is omitted.
			if (_blockCnt != 0)
			{
				commonJson["blockCnt"] = _blockCnt;
			}

			return commonJson;
		}

		/// <summary>
		/// Homework submission uses the bare URL rather than the JSON wrapper built for events.
		/// </summary>
		public override string ToHomework()
		{
			return _url;
		}
	}
}

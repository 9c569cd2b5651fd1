/*
 * Wraps a Python IDE submission as a "url" answer. The constructor stores the submitted URL,
 * snapshot, error and AI session details, and the JSON builders read them back. BuildAnswerData
 * and ToHomework both yield the project URL, and the custom-info methods describe the IDE type and
 * snapshot. ToEventCommonJson adds error, version, block-count and AI-session fields to the base
 * event JSON.
 */
using System;
using LitJson;

namespace Dravilix.Morton3D.Player
{
    public class PythonSoftAnswer : BaseQuestionAnswer
    {
        protected override string AnswerType => "url";
        private string _url;
        protected string _title;
        protected string _ideType;
        protected string _webH5SnapshotUrl;
        protected string _errorInfo;
        protected string _errorType;
        protected int _blockCnt;
        protected string _aiSessionId;

        private Scripts.Hotfix.PythonCommonInfo _pythonCommonInfo;
        public PythonSoftAnswer(bool ishomework, string url, string _webH5SnapshotUrl, string captureUrl, int runClickTimes,
            string qType, string title, Scripts.Hotfix.PythonSoftIdeType ideType, int isRight, string errorInfo, string projectExtendJson, string projectExtendJsonMD5,string errorType,int blockCnt,string aiSessionId,Scripts.Hotfix.PythonCommonInfo pythonCommonInfo)
        {
            this._pythonCommonInfo=pythonCommonInfo;
            IsHomework = ishomework;
            _captureUrl = captureUrl;
            _url = url;
            _isRight = isRight;
            _title = title;
            _questionType = "PYTHON";
            _ideType = "";
            _runTimes = runClickTimes;
            this._webH5SnapshotUrl = _webH5SnapshotUrl;
            // Only Skulpt and Normal get a name. The OJ and AIDog types, and any other value,
            // leave _ideType as the empty string.
            if (ideType == Scripts.Hotfix.PythonSoftIdeType.Skulpt)
            {
                _ideType = "SKULPT";
            }
            else if (ideType == Scripts.Hotfix.PythonSoftIdeType.Normal)
            {
                _ideType = "turtlepy";
            }

            _errorInfo = errorInfo;
            _projectExtendJson = projectExtendJson;
            _projectExtendJsonMD5 = projectExtendJsonMD5;
            _errorType = errorType;
            _blockCnt = blockCnt;
            _aiSessionId = aiSessionId;

        }

        protected override JsonData BuildAnswerData()
        {
            JsonData data = new JsonData();
            // The URL is sent as a one-element JSON array rather than a plain string.
            data.SetJsonType(JsonType.Array);
            data.Add(_url);
            return data;
        }
        public override JsonData GetHomeWorkCustomInfo()
        {
            var snapshotSData = new JsonData
            {
                ["snapshotURL"] = _webH5SnapshotUrl
            };
            var custom = new JsonData
            {
                ["ideType"] = _ideType,
                ["introCourseSnapshot"] = snapshotSData
            };
            // The homework version differs from GetCustomInfo only in these two project-extension
            // fields, and each is added only when non-empty.
            if (!string.IsNullOrEmpty(_projectExtendJson))
            {
                custom["projectExtensionJson"] = _projectExtendJson;
            }
            if (!string.IsNullOrEmpty(_projectExtendJsonMD5))
            {
                custom["projectExtensionJsonMD5"] = _projectExtendJsonMD5;
            }
            return custom;
        }

        public override JsonData GetCustomInfo()
        {
            var snapshotSData = new JsonData
            {
                ["snapshotURL"] = _webH5SnapshotUrl
            };
            var custom = new JsonData
            {
                ["ideType"] = _ideType,
                ["introCourseSnapshot"] = snapshotSData
            };
            return custom;
        }

        public override string ToHomework()
        {
            return _url;
        }

        public override JsonData ToEventCommonJson(int feedbackClickCount, int analyzeClickCount)
        {
            var ret = base.ToEventCommonJson(feedbackClickCount, analyzeClickCount);
            // errorInfo is always written, even when null or empty, while errorType is written
            // only when it has text.
            ret["errorInfo"] = _errorInfo;
            if (!string.IsNullOrEmpty(_errorType)) ret["errorType"] = _errorType;

            if (_pythonCommonInfo != null)
            {
                // Both versions are sent as strings, and only when a common info object was given
                // to the constructor.
                ret["baseVersion"] = _pythonCommonInfo.ideActionBaseVersion.ToString();
                ret["contentVersion"] = _pythonCommonInfo.ideActionContentVersion.ToString();
            }

            // A zero block count is never sent, and any blockCnt key already in the base JSON is
            // removed.
            if (_blockCnt!=0)
            {
                ret["blockCnt"] = _blockCnt;
            }
            else
            {
                if(ret.ContainsKey("blockCnt")) {
                    ret.Remove("blockCnt");
                }
               
            }

            // The session ids are always sent as a one-element array holding _aiSessionId,
            // whatever its value.
            ret["aiSesssionIds"] = new JsonData();
            ret["aiSesssionIds"].SetJsonType(JsonType.Array);
            ret["aiSesssionIds"].Add(_aiSessionId);
            return ret;
        }

    }


}

/*
 * Packages a finished new-C++ answer for reporting. The constructor stores the answer URL,
 * snapshot, run count, correctness, project extension JSON, block count and the shared
 * CPPNewCommonInfo. The answer payload is just the URL. Custom info adds IDE type, snapshot,
 * version, and video URL plus run state when a study report exists. The event JSON adds error
 * details, block count, breakpoint lists and tip and click statistics read from the common info at
 * call time, and ToHomework returns the URL.
 */
using LitJson;
using Scripts.Hotfix;

namespace Dravilix.Morton3D.Player.CppNew
{
    public class CppNewQuestionAnswer : BaseQuestionAnswer
    {
        /// <summary>
        /// The single value used both in the answer data array and in ToHomework.
        /// </summary>
        string _url;

        protected string _title;
        protected PythonSoftIdeType _ideType;
       
        /// <summary>
        /// Written as the "type" field of the event answer JSON.
        /// </summary>
        protected override string AnswerType { get { return "url"; } }
        protected string _webH5SnapshotUrl;
        protected string _errorInfo;


        protected CPPNewCommonInfo _cppNewCommonInfo;
        /// <summary>
        /// Zero means the "blockCnt" key is left out of the event JSON.
        /// </summary>
        protected int _blockCnt = 0;
        public CppNewQuestionAnswer(bool ishomeWork, string url, string _webH5SnapshotUrl, string captureUrl, int runClickTimes, string title, PythonSoftIdeType ideType, int isRight, string errorInfo, string projectExtendJson, 
            string projectExtendJsonMD5, int blockCnt, CPPNewCommonInfo cppNewCommonInfo)
        {
            IsHomework = ishomeWork;
            _captureUrl = captureUrl;
            _url = url;
            _isRight = isRight;
            _title = title;
            _questionType = "CPP";
            _ideType = ideType;
            _runTimes = runClickTimes;
            this._webH5SnapshotUrl = _webH5SnapshotUrl;
            this._errorInfo = errorInfo;
            this._projectExtendJson = projectExtendJson;
            this._projectExtendJsonMD5 = projectExtendJsonMD5;
            // Kept as a reference, so statistics and breakpoints reflect the common info when the
            // JSON is built, not when the answer was created.
            this._cppNewCommonInfo = cppNewCommonInfo;
            this._blockCnt = blockCnt;
        }
        
        /// <summary>
        /// Wraps the URL in a one-element array: url "a" gives ["a"].
        /// </summary>
        protected override JsonData BuildAnswerData()
        {
            JsonData dataJson = new JsonData();
            dataJson.SetJsonType(JsonType.Array);
            dataJson.Add(_url);
            return dataJson;
        }

        /// <summary>
        /// Combines type, URL array and project extension data so the answer can be restored later.
        /// </summary>
        public override JsonData ToEventAnswerJson()
        {
            JsonData dataJson = new JsonData
            {
                ["type"] = AnswerType,
                ["data"] = BuildAnswerData(),
                ["projectExtendJson"] = projectExtendJson,         //为了答题结果包提测后用来恢复当时作答
                ["projectExtendJsonMD5"] = projectExtendJsonMD5    //为了答题结果包提测后用来恢复当时作答
            };
            
            return dataJson;
        }

        /// <summary>
        /// Like GetCustomInfo, but also adds "projectExtensionJson" and "projectExtensionJsonMD5",
        /// each only when non-empty.
        /// </summary>
        public override JsonData GetHomeWorkCustomInfo()
        {
            JsonData snapshotJson = new JsonData
            {
                ["snapshotURL"] = _webH5SnapshotUrl
            };

            JsonData customJson = new JsonData
            {
                ["ideType"] = _ideType.ToString(),
                ["introCourseSnapshot"] = snapshotJson,
                ["version"] = _cppNewCommonInfo.version
            };
            if (!string.IsNullOrEmpty(_projectExtendJson))
            {
                customJson["projectExtensionJson"] = _projectExtendJson;
            }
            if (!string.IsNullOrEmpty(_projectExtendJsonMD5))
            {
                customJson["projectExtensionJsonMD5"] = _projectExtendJsonMD5;
            }

            if (_cppNewCommonInfo != null)
            {
                //存在讲评视频
                if (_cppNewCommonInfo.IsExistStudyReport)
                {
                    customJson["videoUrl"] = _cppNewCommonInfo.runResultVideoUrl;
                    // The run state enum is stored as its integer value.
                    customJson["runState"] = (int)_cppNewCommonInfo.cppCodeRunInfo.cppCodeRunState;
                }
            }

            return customJson;
        }

        /// <summary>
        /// Same structure as the homework version, without the project extension keys.
        /// </summary>
        public override JsonData GetCustomInfo()
        {
            JsonData snapshotJson = new JsonData
            {
                ["snapshotURL"] = _webH5SnapshotUrl
            };

            JsonData customJson = new JsonData
            {
                ["ideType"] = _ideType.ToString(),
                ["introCourseSnapshot"] = snapshotJson,
                ["version"] = _cppNewCommonInfo.version
            };
            
            if (_cppNewCommonInfo != null)
            {
                //存在讲评视频
                if (_cppNewCommonInfo.IsExistStudyReport)
                {
                    customJson["videoUrl"] = _cppNewCommonInfo.runResultVideoUrl;
                    customJson["runState"] = (int)_cppNewCommonInfo.cppCodeRunInfo.cppCodeRunState;
                }
            }

            return customJson;
        }
        /// <summary>
        /// Extends the base event JSON. The error type and the base and content versions are added
        /// only when common info exists.
        /// </summary>
        public override JsonData ToEventCommonJson(int feedbackClickCount, int analyzeClickCount)
        {
            JsonData eventJson = base.ToEventCommonJson(feedbackClickCount, analyzeClickCount);
            eventJson["errorInfo"] = _cppNewCommonInfo.cppCodeRunInfo.ErrorInfo;
            if (_cppNewCommonInfo != null)
            {
                eventJson["errorType"] = _cppNewCommonInfo.cppCodeRunInfo.GetErrorType().ToString();
                eventJson["baseVersion"] = _cppNewCommonInfo.ideActionBaseVersion.ToString();
                eventJson["contentVersion"] = _cppNewCommonInfo.ideActionContentVersion.ToString();
            }
            if (_blockCnt != 0)
            {
                eventJson["blockCnt"] = _blockCnt;
            }
            // Breakpoints are reported only when debug mode is on and not in all-lines mode. Each
            // array is typed up front, so an empty list still produces an array value.
            if (_cppNewCommonInfo.isEnableDebugMode && !_cppNewCommonInfo.isAllLineDebugMode)
            {
                JsonData debugPointsJson = new JsonData();

                debugPointsJson["teacher"] = new JsonData();
                debugPointsJson["teacher"].SetJsonType(JsonType.Array);

                debugPointsJson["student"] = new JsonData();
                debugPointsJson["student"].SetJsonType(JsonType.Array);

                debugPointsJson["disable"] = new JsonData();
                debugPointsJson["disable"].SetJsonType(JsonType.Array);

                foreach (var breakPoint in _cppNewCommonInfo.ccDebugTeacherBreakPoints)
                {
                    debugPointsJson["teacher"].Add(breakPoint);
                }
                
                foreach (var breakPoint in _cppNewCommonInfo.ccDebugStudentBreakPoints)
                {
                    debugPointsJson["student"].Add(breakPoint);
                }
                
                foreach (var breakPoint in _cppNewCommonInfo.ccDebugDisableBreakPoints)
                {
                    debugPointsJson["disable"].Add(breakPoint);
                }
                
                eventJson["debugPoints"] = debugPointsJson;
                // Falls back to "0" when the default breakpoint MD5 is null or empty.
                eventJson["defaultDebugPointsMd5"] = !string.IsNullOrEmpty(_cppNewCommonInfo.defaultDebugPointsMd5) ? _cppNewCommonInfo.defaultDebugPointsMd5 : "0";
            }
            if (_cppNewCommonInfo != null)
            {
                eventJson["tipClickCount"] = _cppNewCommonInfo.tipClickCount;
                // The seconds are truncated, not rounded: 12.9 becomes 12.
                eventJson["tipPageCostSec"] = (int)(_cppNewCommonInfo.tipPageCostSec);
                eventJson["stemClickCount"] = _cppNewCommonInfo.stemClickCount;
                eventJson["playbackVideoClickCount"] = _cppNewCommonInfo.playbackVideoClickCount;
                eventJson["analyzeAudioClickCount"] = _cppNewCommonInfo.analyzeAudioClickCount;
            }
            return eventJson;
        }

        /// <summary>
        /// Homework submission uses only the answer URL.
        /// </summary>
        public override string ToHomework()
        {
            return _url;
        }
        
    }
}

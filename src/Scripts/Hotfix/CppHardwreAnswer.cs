/*
 * Holds the answer to a C++ hardware question: the submitted draft URL together with the
 * correctness flag, error text, block count and run count. The answer data is a one-element JSON
 * array holding the URL, the homework form is the URL itself, and the event JSON adds errorInfo
 * and, when it is non-zero, blockCnt.
 */
using System;
using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;

namespace Scripts.Hotfix {
    public class CppHardwreAnswer : BaseQuestionAnswer {
        string _url = "";

        public CppHardwreAnswer(string url, string customType, LitJson.JsonData customInfo, int isRight,
            string errorInfo,int blockCnt, int runCount) {
            _url = url;
            _isRight = isRight;
            _customInfo = customInfo;
            // The custom type gets a prefix, e.g. "abc" becomes "CUSTOM:abc".
            _questionType = "CUSTOM:" + customType;

            _errorInfo = errorInfo;
            _blockCnt = blockCnt;
            _runTimes = runCount;
        }

        protected int _blockCnt = 0;

        protected override string AnswerType {
            get => CppHardwareQuestionTemplate.TemplateName;
        }

        protected string _errorInfo;

        protected override LitJson.JsonData BuildAnswerData() {
            var jd = new LitJson.JsonData();
            jd.SetJsonType(LitJson.JsonType.Array);
            jd.Add(_url);
            return jd;
        }

        public override string ToHomework() {
            return _url;
        }

        public override LitJson.JsonData ToEventCommonJson(int feedbackClickCount, int analyzeClickCount) {
            var json = base.ToEventCommonJson(feedbackClickCount, analyzeClickCount);
            json["errorInfo"] = _errorInfo;
            // A block count of zero removes any blockCnt key the base JSON may contain, so the
            // event leaves that field out.
            if (_blockCnt != 0) {
                json["blockCnt"] = _blockCnt;
            }
            else {
                if (json.ContainsKey("blockCnt")) {
                    json.Remove("blockCnt");
                }
            }

            return json;
        }
    }
}

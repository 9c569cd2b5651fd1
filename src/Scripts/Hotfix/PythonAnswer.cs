/*
 * Represents a Python answer as a single project URL. BuildAnswerData wraps that URL in a
 * one-element JSON array, and ToHomework returns it bare. ToEventCommonJson adds the error text to
 * the base event JSON, plus the block count when it is not zero.
 */
using Dravilix.Morton3D.Player;
using LitJson;

namespace Scripts.Hotfix
{
    public class PythonAnswer : BaseQuestionAnswer
    {
        private string _url;
        private string _errorInfo;

        protected override string AnswerType
        {
            get { return RabbitRobotPythonTemplate.TemplateName; }
        }

        private int _blockCnt = 0;

        public PythonAnswer(string url, string customType, JsonData customInfo, int isRight, string errorInfo, int blockCnt, int downloadTimes)
        {
            _url = url;
            _isRight = isRight;
            _customInfo = customInfo;
            // The custom type gets a "CUSTOM:" prefix, so a customType of "abc" becomes
            // "CUSTOM:abc".
            _questionType = "CUSTOM:" + customType;
            _errorInfo = errorInfo;
            _blockCnt = blockCnt;
            _runTimes = downloadTimes;
        }

        protected override JsonData BuildAnswerData()
        {
            var data = new JsonData();
            data.SetJsonType(JsonType.Array);
            data.Add(_url);
            return data;
        }

        public override string ToHomework()
        {
            return _url;
        }

        public override JsonData ToEventCommonJson(int feedbackClickCount, int analyzeClickCount)
        {
            var result = base.ToEventCommonJson(feedbackClickCount, analyzeClickCount);
            result["errorInfo"] = _errorInfo;
            // A block count of zero is left out of the event JSON rather than written as 0.
            if (_blockCnt != 0)
            {
                result["blockCnt"] = _blockCnt;
            }

            return result;
        }        
    }
}

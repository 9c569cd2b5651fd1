/*
 * Records a find-the-error answer, which is the error index and whether it was right, and turns it
 * into event JSON and homework JSON. SetAnswer fills both values. ToEventAnswerJson wraps
 * BuildAnswerData's array with the answer type and a single dataDetails entry.
 */
using System;
using org.matheval;

namespace Dravilix.Morton3D.Player
{
    public class FindErrorAnswer : BaseQuestionAnswer
    {
        private string _answerType = "index";
        protected override string AnswerType => _answerType;
        /// <summary>
        /// Stays -1 until SetAnswer runs.
        /// </summary>
        public int errorIndex = -1;
        public LitJson.JsonData answer;
        public override LitJson.JsonData ToEventCommonJson(int feedbackClickCount, int analyzeClickCount)
        {
            LitJson.JsonData jsonData = base.ToEventCommonJson(feedbackClickCount, analyzeClickCount);
            return jsonData;
        }

        public override LitJson.JsonData ToEventAnswerJson()
        {
            LitJson.JsonData answerData = new LitJson.JsonData
            {
                ["type"] = AnswerType,
                ["data"] = BuildAnswerData()
            };

            LitJson.JsonData dataDetails = new LitJson.JsonData();
            dataDetails.SetJsonType(LitJson.JsonType.Array);
            // The uid carries errorIndex only when _isRight is 1 and is an empty string otherwise,
            // so restoring a wrong answer gives index -1.
            dataDetails.Add(new LitJson.JsonData
            {
                ["uid"] = _isRight == 1 ? new LitJson.JsonData(errorIndex) : new LitJson.JsonData(""),
                ["isRight"] = _isRight
            });

            answerData["dataDetails"] = dataDetails;
            return answerData;
        }

        /// <summary>The answer as a homework commit carries it: its answer data as JSON.</summary>
        public override string ToHomework()
        {
            // BuildAnswerData ignores errorIndex, so every answer's homework JSON is the
            // one-element array [0].
            return BuildAnswerData().ToJson();
        }

        public void SetAnswer(int index, int isRight)
        {
            _isRight = isRight;
            errorIndex = index;
        }

        protected override LitJson.JsonData BuildAnswerData()
        {
            LitJson.JsonData dataArray = new LitJson.JsonData();
            dataArray.SetJsonType(LitJson.JsonType.Array);

            // uid 标识主观题id，目前只支持一个
            dataArray.Add(0);

            return dataArray;
        }
    }
}

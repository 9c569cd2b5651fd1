/*
 * Records a wire-matching answer: the connections chosen for each graded option plus a matching
 * list of 1/0 results. These are serialized for homework commits and for question events.
 */
using System.Collections.Generic;
using LitJson;

namespace Dravilix.Morton3D.Player
{
    public class WireQuestionAnswer : BaseQuestionAnswer
    {
        private List<List<string>> _answer;
        private List<int> _answerCheck;
        protected override string AnswerType
        {
            get { return "connect";}
        }

        public List<List<string>> Answer
        {
            get { return _answer; }
        }

        /// <summary>
        /// runCount is stored as the attempt count, and the answer is marked completed as soon as
        /// it is built.
        /// </summary>
        public WireQuestionAnswer(bool isRight, List<List<string>>  answer, List<int> answerCheck, int runCount)
        {
            _isRight = isRight ? 1: 0;
            _answer = answer;
            _answerCheck = answerCheck;
            _questionType = "CONNECT";
            _runTimes = runCount;
            IsCompleted = true;
        }

        /// <summary>
        /// Each inner list becomes its own JSON string inside the outer array. For example,
        /// [["1","3"],[]] becomes ["[\"1\",\"3\"]","[]"].
        /// </summary>
        protected override JsonData BuildAnswerData()
        {
            var answer = new JsonData();
            answer.SetJsonType(JsonType.Array);
            foreach (var item in _answer)
            {
                var a = new JsonData();
                a.SetJsonType(JsonType.Array);
                foreach (var value in item)
                {
                    a.Add(value);
                }
                answer.Add(a.ToJson());
            }
            return answer;
        }
        public override JsonData ToEventAnswerJson()
        {
            JsonData item = new JsonData()
            {
                ["type"] = AnswerType,
                ["data"] = BuildAnswerData(),
            };
            // Details are added only when answerCheck has one entry per answer row; each uid is
            // the row index and isRight is the matching 1 or 0 from answerCheck.
            if (_answerCheck != null && _answerCheck.Count == _answer.Count)
            {
                JsonData details = new JsonData();
                details.SetJsonType(JsonType.Array);
                for (int i = 0; i < _answer.Count; i++)
                {
                    details.Add(new JsonData
                    {
                        ["uid"] = i,
                        ["isRight"] = _answerCheck[i]
                    });
                }
                item["dataDetails"] = details;
            }

            return item;
        }

        public override string ToHomework()
        {
            return BuildAnswerData().ToJson();
        }
    }
}

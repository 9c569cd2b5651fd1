/*
 * Records a finished drag answer as a list of int sequences and turns it into JSON for events and
 * homework. BuildAnswerData makes the shared "data" array, and both ToEventAnswerJson and
 * ToHomework build on it. Per-item correctness is added only when the check list matches the
 * answers one to one.
 */
using LitJson;
using System.Collections.Generic;

namespace Dravilix.Morton3D.Player
{
    public class DragQuestionAnswer : BaseQuestionAnswer
    {
        private List<int[]> _answer;
        private List<int> _answerCheck;

        protected override string AnswerType => "sequence";

        public List<int[]> Answer => _answer;

        /// <summary>
        /// isRight is stored as 1 or 0, and the answer is marked completed as soon as it is built.
        /// </summary>
        public DragQuestionAnswer(bool isRight, List<int[]> answer, List<int> answerCheck, int runCount)
        {
            _isRight = isRight ? 1 : 0;
            _answer = answer;
            _answerCheck = answerCheck;
            _questionType = "DRAG";
            _runTimes = runCount;
            IsCompleted = true;
        }

        protected override JsonData BuildAnswerData()
        {
            JsonData data = new JsonData();
            data.SetJsonType(JsonType.Array);
            foreach (var ans in _answer)
            {
                var ansData = new JsonData();
                ansData.SetJsonType(JsonType.Array);
                foreach (var item in ans)
                {
                    ansData.Add(item);
                }
                // Each inner sequence is added as a JSON text string, not as a nested array; for
                // example [[1,2],[3]] becomes ["[1,2]","[3]"].
                data.Add(ansData.ToJson());
            }
            return data;
        }

        public override JsonData ToEventAnswerJson()
        {
            var answerJson = new JsonData
            {
                ["type"] = AnswerType,
                ["data"] = BuildAnswerData()
            };
            // Details are written only when the check list is non-null and the same length as the
            // answers. uid is the answer's position, so the first answer gets uid 0 with isRight
            // taken from _answerCheck[0].
            if (_answerCheck != null && _answerCheck.Count == _answer.Count)
            {
                var arrayCheck = new JsonData();
                arrayCheck.SetJsonType(JsonType.Array);
                for (var i = 0; i < _answer.Count; i++)
                {
                    arrayCheck.Add(new JsonData()
                    {
                        ["uid"] = i,
                        ["isRight"] = _answerCheck[i],
                    });
                }
                answerJson["dataDetails"] = arrayCheck;
            }
            return answerJson;
        }

        /// <summary>
        /// Returns the same array as the event's "data" field, serialized to text.
        /// </summary>
        public override string ToHomework()
        {
            return BuildAnswerData().ToJson();
        }
    }
} //end namespace Dravilix.Morton3D.Player

/*
 * Answer record for DEBUG questions that holds a raw JSON answer and reports it as the event
 * answer once set. It starts with _isRight at 2, a value SetSuccess replaces with 1 or 0.
 */
using LitJson;
using System;

namespace Dravilix.Morton3D.Player
{
    public class DebugQuestionAnswer : BaseQuestionAnswer
    {
        public const string ANSWER_TYPE = "DEBUG";

        protected override string AnswerType => ANSWER_TYPE;

        private JsonData answer;

        public DebugQuestionAnswer() : base()
        {
            _questionType = ANSWER_TYPE;
            _isRight = 2;
        }

        public bool IsValidAnswer()
        {
            return answer != null;
        }

        /// <summary>
        /// Each call marks the answer completed and adds one to _runTimes, so repeated submissions
        /// are counted.
        /// </summary>
        public void SetAnswer(JsonData answer)
        {
            this.answer = answer;
            IsCompleted = true;
            _runTimes++;
        }

        public void SetSuccess(bool success)
        {
            this._isRight = success ? 1 : 0;
        }

        /// <summary>
        /// Before SetAnswer is called, the base class's event JSON is used instead.
        /// </summary>
        public override JsonData ToEventAnswerJson()
        {
            if (answer == null)
                return base.ToEventAnswerJson();
            return answer;
        }

        /// <summary>
        /// The answer data is always an empty JSON array.
        /// </summary>
        protected override JsonData BuildAnswerData()
        {
            var data = new JsonData();
            data.SetJsonType(JsonType.Array);
            return data;
        }

        public override string ToHomework()
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Records a learner's result for one program-reading question and builds its event and answer
 * JSON. Init must run first: it picks the type string for the mode, zeroes the counters and starts
 * the timing. Each SetAnswer then stamps the commit, measures the cost since the last Init or
 * SetAnswer, and counts the attempt. Clone copies every field into a new record.
 */
using System;
using LitJson;
using Scripts.Hotfix;

namespace Dravilix.Morton3D.Player
{
    public class ProgramReadingAnswer : BaseQuestionAnswer
    {
        /// <summary>
        /// Set only by Init, so AnswerType returns null before Init has run.
        /// </summary>
        private string _answerType;      // 问题类型

        // 提示点击几次
        public int tipClickCount;

        // 提示页面停留的秒数
        public float tipPageCostSec;

        // 题干点击几次
        public int stemClickCount;

        // 回放视频点击次数
        public int playbackVideoClickCount;

        // 讲解音频点击次数
        public int analyzeAudioClickCount;

        // 答案列表
        // 填空题答案格式
        // [
        // {"uuid":"liiaa4","blanks":["a","b"],"lineNumber":1},
        // {"uuid":"qi2iib","blanks":["ab"],"lineNumber":3}
        // ]
        // 
        // 
        // 选择题答案格式
        //[
        // "a3icla", "saasax",             // 正在选中的所有选项
        // "a3icla", "saasax",               // 选中并且正确的所有选项
        // "d6dd12",                   // 选中但是错误的所有选项
        // "sdwaxw"                // 阅读全部选项
        //]
        public JsonData answer;

        /// <summary>
        /// Active-time mark from which the next SetAnswer measures its cost.
        /// </summary>
        private float _lastSetAnswerTime;

        protected override string AnswerType
        {
            get => _answerType;
        }

        public override string ToHomework()
        {
            throw new NotImplementedException();
        }

        public override LitJson.JsonData ToEventCommonJson(int feedbackClickCount, int analyzeClickCount)
        {
            LitJson.JsonData dict = base.ToEventCommonJson(feedbackClickCount, analyzeClickCount);
            dict["tipClickCount"] = tipClickCount;
            // The seconds are truncated to whole numbers, so 12.8 is reported as 12.
            dict["tipPageCostSec"] = (int)tipPageCostSec;
            dict["stemClickCount"] = stemClickCount;
            dict["playbackVideoClickCount"] = playbackVideoClickCount;
            dict["analyzeAudioClickCount"] = analyzeAudioClickCount;
            return dict;
        }

        public void Init(eAnswerMode mode)
        {
            // Any mode other than CHOICE or COMPLETION_ONE, including COMPLETION itself, maps to
            // "COMPLETION".
            switch (mode)
            {
                case eAnswerMode.CHOICE:
                    _answerType = "CHOICE";
                    break;
                case eAnswerMode.COMPLETION_ONE:
                    _answerType = "COMPLETION-ONE";
                    break;
                default:
                    _answerType = "COMPLETION";
                    break;
            }
            
            // 2 is the value held before any commit. SetAnswer replaces it with 1 for a right
            // answer or 0 for a wrong one.
            _isRight = 2;

            tipClickCount = 0;
            tipPageCostSec = 0;
            stemClickCount = 0;
            playbackVideoClickCount = 0;
            analyzeAudioClickCount = 0;
            answer = null;
            IsCompleted = false;
            _lastSetAnswerTime = TimeUtil.GetActiveTimeSecond();
            Timestamp = TimeUtil.GetTimestampMillisecond();
            _runTimes = 0;
        }

        public void SetAnswer(JsonData answer, bool isRight)
        {
            // BeginTime takes the previous Timestamp, from Init or the last commit, before that
            // Timestamp is overwritten, so these two lines must stay in this order.
            BeginTime = Timestamp;
            _isRight = isRight ? 1 : 0;
            IsCompleted = true;
            Timestamp = TimeUtil.GetTimestampMillisecond();
            // Measured from the mark set by Init or the previous commit. The mark is reset two
            // lines below, so each attempt counts only its own time.
            CostSec = TimeUtil.GetActiveTimeCostMillisecond(_lastSetAnswerTime); 
            this.answer = answer;
            _lastSetAnswerTime = TimeUtil.GetActiveTimeSecond();
            _runTimes++;
        }

        public ProgramReadingAnswer Clone()
        {
            var clone = new ProgramReadingAnswer();
            clone._answerType = _answerType;
            clone.tipClickCount = tipClickCount;
            clone.tipPageCostSec = tipPageCostSec;
            clone.stemClickCount = stemClickCount;
            clone.playbackVideoClickCount = playbackVideoClickCount;
            clone.analyzeAudioClickCount = analyzeAudioClickCount;
            // The same JsonData object is assigned, so changes made to its contents show in both
            // records.
            clone.answer = answer;
            clone.IsCompleted = IsCompleted;
            clone.Timestamp = Timestamp;
            clone.CostSec = CostSec;
            clone._lastSetAnswerTime = _lastSetAnswerTime;
            clone._runTimes = _runTimes;
            clone.BeginTime = BeginTime;
            clone._isRight = _isRight;
            
            return clone;
        }

        protected override JsonData BuildAnswerData()
        {
            var jsonData = new JsonData();
            jsonData.SetJsonType(JsonType.Array);
            
            // A null answer yields an empty JSON array rather than null.
            if (answer != null)
            {
                for (int i = 0; i < answer.Count; i++)
                {
                    jsonData.Add(answer[i]);
                }
            }

            return jsonData;
        }
    }
}

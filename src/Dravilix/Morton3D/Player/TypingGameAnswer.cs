/*
 * Turns the outcome of one typing-game round into an answer that the question base class can
 * commit. FromGameState copies a GameState into the nested AnswerData, sets the right/wrong flag
 * from the round's success and marks the answer completed. BuildAnswerData then wraps that single
 * data object in a one-element JSON array, which ToHomework serializes to a string. AnswerData
 * lives in one field that each FromGameState call overwrites, so the JSON reflects whichever state
 * was copied last.
 */
using LitJson;
using System;
using System.Collections.Generic;
using static Dravilix.Morton3D.Player.TypingGameTemplate;

namespace Dravilix.Morton3D.Player
{
    public class TypingGameAnswer : BaseQuestionAnswer
    {
        public const string ANSWER_TYPE = "typing";

        protected override string AnswerType
        {
            get { return ANSWER_TYPE; }
        }
        /// <summary>
        /// Returns the live object held in the field, so changes made through it show up in the
        /// next BuildAnswerData result.
        /// </summary>
        public AnswerData Data { get { return mAnswerData; } }

        private AnswerData mAnswerData = new AnswerData();

        /// <summary>
        /// One error entry: an identifier in code and how many times it was missed; ToJson writes
        /// count under the key errorCount.
        /// </summary>
        public class ErrorInfo
        {
            public string code;
            public int count;
        }
        public class AnswerData
        {
            public int enterTimes;          //进入次数
            public int retryTimes;          //重试次数
            public int letterRightRatePercent;//字母命中率
            public int letterSpeedPerMinute;  //字母速度
            public int remainingTimes;      //剩余次数
            public int stars;               //星星数量
            public int costSec;             //耗时, 毫秒
            public int stageId;             //关卡id;
            public int captureState;        //游戏状态若出现异常点击手机home键被截屏上传为1,正常状态下为0
            public List<ErrorInfo> letterErrors = new List<ErrorInfo>(); //字母错误情况
            public List<ErrorInfo> wordErrors = new List<ErrorInfo>();   //单词错误情况
            public string captureUrl = "";

            /// <summary>
            /// Builds a flat JSON object of the counters, with the two error lists as arrays of
            /// {code, errorCount}. Each array's type is set before any item is added, so an empty
            /// list still serializes as an empty array.
            /// </summary>
            public JsonData ToJson()
            {
                var cost = new JsonData();

                cost["enterTimes"] = enterTimes;
                cost["retryTimes"] = retryTimes;
                cost["letterRightRatePercent"] = letterRightRatePercent;
                cost["letterSpeedPerMinute"] = letterSpeedPerMinute;
                cost["remainingTimes"] = remainingTimes;
                cost["stars"] = stars;
                cost["costSec"] = costSec;
                cost["captureUrl"] = captureUrl;

                var jdErrorLetters = new JsonData();
                jdErrorLetters.SetJsonType(JsonType.Array);
                for (var i = 0; i < letterErrors.Count; ++i)
                {
                    var item = letterErrors[i];
                    jdErrorLetters.Add(new JsonData()
                    {
                        ["code"] = item.code,
                        ["errorCount"] = item.count
                    });
                }
                cost["letterErrors"] = jdErrorLetters;

                var jdErrorWords = new JsonData();
                jdErrorWords.SetJsonType(JsonType.Array);
                for (var i = 0; i < wordErrors.Count; ++i)
                {
                    var item = wordErrors[i];
                    jdErrorWords.Add(new JsonData()
                    {
                        ["code"] = item.code,
                        ["errorCount"] = item.count
                    });
                }
                cost["wordErrors"] = jdErrorWords;

                cost["stageId"] = stageId;
                cost["captureState"] = captureState;

                return cost;
            }
        }

        public TypingGameAnswer()
        {
            _questionType = "TYPING";
        }

        /// <summary>The answer as a homework commit carries it: its answer data as JSON.</summary>
        public override string ToHomework()
        {
            return BuildAnswerData().ToJson();
        }

        public void FromGameState(GameState state)
        {
            mAnswerData.enterTimes = state.enterTimes;
            mAnswerData.retryTimes = state.retryTimes;
            mAnswerData.letterRightRatePercent = state.correctRate;
            mAnswerData.letterSpeedPerMinute = (int)state.speed;
            mAnswerData.remainingTimes = state.lives;
            mAnswerData.stars = state.stars;
            // Pause time is subtracted and the result is truncated to whole seconds before scaling
            // to milliseconds; a negative difference is clamped to 0. For example, gameDuration
            // 12.7 and gamePauseDuration 2.3 give (int)10.4 = 10, stored as 10000.
            mAnswerData.costSec = Math.Max(0, (int)(state.gameDuration - state.gamePauseDuration)) * 1000;
            // Each list is cleared before it is refilled, so repeated calls keep only the latest
            // round's errors; the ErrorInfo objects themselves are shared with the state.
            mAnswerData.letterErrors.Clear();
            mAnswerData.letterErrors.AddRange(state.letterErrors);
            mAnswerData.wordErrors.Clear();
            mAnswerData.wordErrors.AddRange(state.wordErrors);
            _isRight = state.isSuccess ? 1 : 0;
            mAnswerData.stageId = state.stageId;
            mAnswerData.captureState = state.captureState;
            IsCompleted = true;
        }

        protected override JsonData BuildAnswerData()
        {
            var answer = new JsonData();
            // The array holds exactly one element: this answer's data object.
            answer.SetJsonType(JsonType.Array);
            answer.Add(mAnswerData.ToJson());
            return answer;
        }
    }
}

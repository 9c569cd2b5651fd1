/*
 * Builds timestamped code-question answers and collects tracked ones in a single list.
 * AnswerBuilder only creates an answer, and AddTrackInfo is the one step that stores it, so a
 * caller must call both to keep an answer.
 */
using System.Collections.Generic;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Builds the answers of a code question and keeps them: the answers given, and those also
    /// tracked for an IDE mission.
    /// </summary>
    public class QuestionObjectiveProxy
    {
        public List<IQuestionAnswer> TrackedAnswers { get; } = new List<IQuestionAnswer>();

        /// <summary>
        /// The built answer is returned without being stored, and extraParams stays null when it is
        /// omitted.
        /// </summary>
        public IQuestionAnswer AnswerBuilder(string projectUrl, string code, int actionType, int softType, int isRight,
            int errorCount, string line, string actualCode, string codeAnalyze, string extraParams = null)
        {
            // Timestamp is taken at build time as Unix milliseconds in UTC; for example, a build
            // 1.5 s after the epoch gives 1500.
            return new CodeQuestionAnswer
            {
                projectUrl = projectUrl,
                template = code,
                actionType = actionType,
                softType = softType,
                IsRight = isRight,
                errorCount = errorCount,
                line = line,
                actual_code = actualCode,
                codeAnalyze = codeAnalyze,
                extraParams = extraParams,
                Timestamp = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };
        }

        public void AddTrackInfo(IQuestionAnswer answer)
        {
            // Nothing is checked before adding, so the same answer added twice is tracked twice
            // and a null answer is kept as is.
            TrackedAnswers.Add(answer);
        }
    }
}

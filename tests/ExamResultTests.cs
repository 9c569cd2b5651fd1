/*
 * Checks that ExaminationQuestionResults keeps per-question gold and first-try flags through
 * ToJsonString, LitJson parsing and FromJson. Setting question 12 twice keeps only the second
 * result, so the total is 2 + 4 = 6, not 9.
 */
using LitJson;
using Scripts.Hotfix;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>Class practice results: gold per question, kept in a saved record and read back.</summary>
    public class ExamResultTests
    {
        [Fact]
        public void PracticeResultsSurviveSaveAndLoad()
        {
            var results = new ExaminationQuestionResults(nodeId: 7, sourceId: 3) { businessKey = "unit-1" };
            results.SetQuestionResult(11, new QuestionResult(11, 2, isFirstTryCorrect: true));
            results.SetQuestionResult(12, new QuestionResult(12, 3));
            results.SetQuestionResult(12, new QuestionResult(12, 4));
            Assert.Equal(6, results.TotalGoldEarned);

            ExaminationQuestionResults loaded = ExaminationQuestionResults.FromJson(JsonMapper.ToObject(results.ToJsonString()));

            Assert.Equal(7, loaded.NodeId);
            Assert.Equal(3, loaded.SourceId);
            Assert.Equal(6, loaded.TotalGoldEarned);
            Assert.True(loaded.GetQuestionResult(11).IsFirstTryCorrect);
            // Question 12 was never given the first-try flag, so it loads as false.
            Assert.False(loaded.GetQuestionResult(12).IsFirstTryCorrect);
            // An id with no result gives back an object with zero gold, not null.
            Assert.Equal(0, loaded.GetQuestionResult(99).GoldEarned);
        }
    }
}

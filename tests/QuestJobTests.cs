using System.IO;
using System.Linq;
using Scripts.Hotfix;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Weekly quests from the start: the quest home page (the EnableQuestHomepage experiment, as the
    /// launcher's switcher file gives it), a mistake-correction quest done in the mistakes book, its
    /// finish popup with the quest's coins, and the home page once the server reports it paid.
    /// </summary>
    public class QuestJobTests
    {
        /// <summary>Writes the launcher's switcher file with the experiments given switched on.</summary>
        internal static void SwitchOn(AppRun app, params AppProxy.EABTestBatchType[] experiments)
        {
            var group = new bool[System.Enum.GetValues(typeof(AppProxy.EABTestBatchType)).Length];
            foreach (var experiment in experiments)
            {
                group[(int)experiment] = true;
            }
            string folder = Path.Combine(app.RunData, "persistent");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "version-switcher.json"),
                "{\"abTestBatchGroup\": [" + string.Join(", ", group.Select(b => b ? "true" : "false")) + "]}");
        }

        [Fact]
        public void AMistakeQuestIsFinishedInTheMistakesBookAndPaidAsTheServerReports()
        {
            using (var app = new AppRun("quests"))
            {
                SwitchOn(app, AppProxy.EABTestBatchType.EnableQuestHomepage);
                app.Start();
                app.SignIn();
                app.WaitFor("cnt [GTextField] \"+30\"");

                app.Do("click HomepageView.Universal/root/contentList/ContentHomepageQuest/course/normal/container/#2/HomepageBigCardItem/btnGoto");
                string book = app.WaitFor("txtStem [GTextField] \"Which block moves the sprite 10 steps?\"");
                Assert.Contains("QuestWidget [GComponent]", book);
                Assert.Contains(app.Requests, r => r.Contains("/enhanced-learning/v1/paper/mistakeQuestionBookByFilter?courseCategoryId=10&type=unCorrect"));

                // The server now counts the quest done and its coins paid.
                File.WriteAllText(Path.Combine(app.Data, "einstein-logic", "v5", "gwpub", "recommendHomeWithTasks.json"),
                    File.ReadAllText(Path.Combine(app.Data, "einstein-logic", "v5", "gwpub", "recommendHomeWithTasks.json")).Replace("\"finished\": 0", "\"finished\": 1"));
                Directory.CreateDirectory(Path.Combine(app.Data, "einstein-logic", "v1", "gwpub"));
                File.WriteAllText(Path.Combine(app.Data, "einstein-logic", "v1", "gwpub", "getUserCoinSumByTimeRange.json"), "{\"errcode\": 0, \"data\": {\"sum\": 30}}");
                File.WriteAllText(Path.Combine(app.Data, "bill-service", "v1", "billAccount.json"), "{\"errcode\": 0, \"data\": {\"num\": 150}}");

                app.Do("click Mistakes.Universal/content/ExamQuestionTemplete/#4");
                app.Do("click Mistakes.Universal/btn_commit");
                string mark = app.WaitForRequest("/kids-app-api/v2/student.wrongset.question.mark");
                Assert.Contains("\"updatedIsRight\":1", mark);
                Assert.Contains("\"taskId\":9,\"taskGroup\":\"POST\"", mark);
                // The popup counts the quest's coins up to what it pays.
                string finished = app.WaitFor("gold [GTextField] \"30\"");
                Assert.Contains("PopupQuestFinished.Universal [", finished);

                string home = app.WaitFor("coin [GTextField] \"30\"", 40);
                Assert.Contains("userCoin [GTextField] \"150\"", home);
                Assert.DoesNotContain("Mistakes.Universal", home);
            }
        }
    }
}

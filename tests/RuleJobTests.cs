using System.Collections.Generic;
using System.IO;
using LitJson;
using Scripts.Hotfix;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Rules: entering a unit from the home page or a weekly quest fetches its strategy file (the
    /// chapters answer's strategyData.publishedUrl.configUrl, tests/data/rules laid over the
    /// player's unit), and the stage judges the rules of the node it enters; a strategy read into
    /// rules, each judged on the variables it reads when one changes.
    /// </summary>
    public class RuleJobTests
    {
        private readonly List<string> fired = new List<string>();
        private readonly List<string> actions = new List<string>();

        [Fact]
        public void EnteringAUnitFetchesItsStrategyAndTheStageFiresTheRuleOfItsNodeThatHolds()
        {
            using (var app = new AppRun("player"))
            {
                AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "rules"), app.Data);
                app.Start();
                app.SignIn();
                app.WaitForRequest("GET cdn.example /course/601/morton.json");
                app.Do("click HomepageView.Universal/root/contentList/n0/recommend/btnStart");

                // The scene's first second (scene.stayDuration 1 <= 30) opens the rule's page.
                app.WaitFor("  PopupWebViewBare.Common [", 90);
                Assert.Contains(app.Requests, r => r.StartsWith("GET api.eduapp.example /einstein-logic/v3/chapters?") && r.Contains("&unitId=501&") && r.Contains("getStrategy=true"));
                Assert.Contains(app.Requests, r => r.StartsWith("GET cdn.example /strategy/501.json"));
                app.WaitForRequest("GET cdn.example /hint/star-map.html?userId=10001&");
                Assert.Contains("[RuleProxy] 规则触发: hint-in-the-first-half-minute", app.Output);
                // Its im.text rule asks the IM service to send the teacher's message.
                Assert.Contains("\"action\":\"im.text\",\"nodeId\":2,\"strategyUuid\":\"cheer-by-im\",\"params\":{\"content\":\"Find the brightest star!\"}",
                    app.WaitForRequest("POST im.school.example /im-business/v1/gwpub/strategy/trigger"));
                Assert.DoesNotContain("[RuleProxy] 规则触发: hint-after-the-scene-ends", app.Output);
                Assert.DoesNotContain(app.Requests, r => r.Contains("/hint/too-late.html"));
            }
        }

        [Fact]
        public void AWeeklyQuestsUnitFetchesItsStrategyToo()
        {
            using (var app = new AppRun("player"))
            {
                AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "rules"), app.Data);
                QuestJobTests.SwitchOn(app, AppProxy.EABTestBatchType.EnableQuestHomepage);
                app.Start();
                app.SignIn();
                app.WaitFor("cnt [GTextField] \"+20\"");
                app.Do("click HomepageView.Universal/root/contentList/ContentHomepageQuest/course/normal/container/#2/HomepageBigCardItem/btnGoto");

                // The quest's unit (its chapter the quest's own, 12) asks the chapters route for its
                // strategy, whose rules its stage then fires.
                app.WaitFor("  PopupWebViewBare.Common [", 90);
                Assert.Contains(app.Requests, r => r.StartsWith("GET api.eduapp.example /einstein-logic/v3/chapters?") && r.Contains("getStrategy=true"));
                Assert.Contains(app.Requests, r => r.StartsWith("GET cdn.example /strategy/501.json"));
                Assert.Contains("[AppTrack]-LessonProxy:EnterChapter id:12-", app.Output);
            }
        }

        private RuleService Load()
        {
            var config = new RuleConfig();
            config.FromJson(JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppRun.Root, "tests", "data", "rules", "strategy.json"))));
            var service = new RuleService();
            service.OnRuleFired = id => fired.Add(id);
            service.OnActionExecuted = (id, type, parameters) => actions.Add(type + " " + string.Join(",", parameters.Values));
            service.LoadRules(config);
            EventManager.Reset();
            return service;
        }

        private static void Set(RuleService service, string variable, string value)
        {
            EventManager.FireEvent(variable, value);
            service.OnVarChanged(variable, value);
        }

        [Fact]
        public void ARuleIsJudgedFalseUntilAllItsConditionsHoldThenTrueOnce()
        {
            RuleService service = Load();
            Assert.Equal(2, service.Rules.Count);

            Set(service, "question.tries", "1");
            Set(service, "question.score", "60");
            Assert.Empty(fired);

            Set(service, "question.score", "90");
            Assert.Equal(new[] { "praise-good-score" }, fired);
            Assert.Equal(new[] { "showTip Well done!" }, actions);

            // Fired once: a later change judges it no more.
            Set(service, "question.score", "95");
            Assert.Single(fired);
        }

        [Fact]
        public void ARepeatingRangeRuleFiresOnEveryChangeInsideItsRangeAndNeverOnTextOrOutside()
        {
            RuleService service = Load();

            Set(service, "question.tries", "2");
            Set(service, "question.tries", "many");
            Assert.Empty(fired);

            Set(service, "question.tries", "3");
            Set(service, "question.tries", "5");
            Assert.Equal(new[] { "help-after-three-tries", "help-after-three-tries" }, fired);
            Assert.Equal("openWeb https://help.example/hint", actions[0]);

            Set(service, "question.tries", "6");
            Assert.Equal(2, fired.Count);

            // A stopped service (the lesson left) judges nothing.
            service.OnLessonExit();
            Set(service, "question.tries", "4");
            Assert.Equal(2, fired.Count);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using Scripts.Hotfix;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Rules: the strategy of a unit (tests/data/rules, as the chapters answer's strategy file gives
    /// it) read into rules, and each judged on the variables it reads when one changes.
    /// </summary>
    public class RuleJobTests
    {
        private readonly List<string> fired = new List<string>();
        private readonly List<string> actions = new List<string>();

        private RuleService Load()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Hotfix.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            var config = new RuleConfig();
            config.FromJson(JsonMapper.ToObject(File.ReadAllText(Path.Combine(root, "tests", "data", "rules", "strategy.json"))));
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

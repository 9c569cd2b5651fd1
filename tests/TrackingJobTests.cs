using System.Linq;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>Event tracking: the events the profile tab raises, with their properties, and the log upload.</summary>
    public class TrackingJobTests
    {
        [Fact]
        public void TheProfileTabsEventsAreTrackedWithTheirPropertiesAndTheAppLogIsUploaded()
        {
            using (var app = new AppRun("tracking"))
            {
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/tabCom/tabList/#3");
                app.Do("click HomepageView.Universal/root/contentList/n3/btnSettings/icon");
                app.WaitFor("  PopupSettings.Main [");

                string[] events = app.Output.Split('\n').Where(l => l.Contains("[SensorsData] ")).ToArray();
                Assert.Contains(events, e => e.Contains("[SensorsData] coding_mine_show {") && e.Contains("\"userId\":10001"));
                string click = events.Single(e => e.Contains("[SensorsData] coding_mine_element_click {"));
                Assert.Contains("\"elementName\":\"set\"", click);
                Assert.Contains("\"nickName\":\"Lin Xiaoyu\"", click);

                // The log service asked for a report: the log goes to the upload address the app is given.
                app.WaitForRequest("PUT logs.example /player-logs/10001.zip");
                Assert.Contains(app.Requests, r => r.StartsWith("POST ") && r.Contains(" /api/scratch/sys/player_error {") && r.Contains("\"logFile\":\"player-logs/10001.zip\""));
                Assert.Contains("zip上传成功", app.Output);
            }
        }
    }
}

using System.Threading;
using Scripts.Hotfix;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Commands as HotEvents.RegisterCommands registers them run when their notification is sent:
    /// the engine's pause and resume (APP_PAUSE / APP_RESUME) stop and restart the active learning time.
    /// </summary>
    public class CommandTests
    {
        [Fact]
        public void TimeInTheBackgroundBetweenPauseAndResumeIsNotCountedAsActive()
        {
            if (!VeryFacade.Instance.HasCommand("APP_PAUSE"))
            {
                HotEvents.RegisterCommands();
            }
            float before = TimeUtil.GetActiveTimeSecond();

            // As the engine tells the app it goes to the background and comes back.
            AppModule.OnApplicationPause(true);
            Thread.Sleep(400);
            float whilePaused = TimeUtil.GetActiveTimeSecond();
            AppModule.OnApplicationPause(false);
            float after = TimeUtil.GetActiveTimeSecond();

            Assert.True(whilePaused - before < 0.2f, "active time ran on in the background: " + (whilePaused - before));
            Assert.True(after - before < 0.2f, "the background span was counted: " + (after - before));
            Thread.Sleep(300);
            Assert.True(TimeUtil.GetActiveTimeSecond() - after >= 0.25f, "active time did not run on after resume");
        }
    }
}

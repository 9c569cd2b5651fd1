/*
 * Each test simulates an app start with Recount: it loads a three-row achievement table, registers
 * the proxies through TestApp plus a LoginProxy with IsPayMember set, runs LoadAchievementConfig
 * and drives EngineLoop for five frames until that task is done. Saved achievement state is kept
 * per user under the persistent data folder, and ForgetSavedAchievements deletes it first so
 * earlier runs cannot leak in. The second test calls Recount twice and relies on whatever the
 * first start wrote being read back by the second.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>Achievements: the table loaded through Entry.LoadTable, the recount that reads which are
    /// unlocked, and which are seen or unlocked as remembered for the next start.</summary>
    public class AchievementTests
    {
        /// <summary>
        /// Rows 101 and 102 share PID 1, so group 1 has totalCount 2; row 201 is alone in group 2,
        /// and no row has PID 3. Only 101 has the UserVIP condition; the two HomeworkUploaded rows
        /// are expected to stay locked.
        /// </summary>
        private const string Table = "[{\"ID\":101,\"PID\":1,\"GroupName\":\"会员\",\"ConditionType\":\"UserVIP\"},"
            + "{\"ID\":102,\"PID\":1,\"GroupName\":\"其他\",\"ConditionType\":\"HomeworkUploaded\",\"ConditionValue\":\"7\",\"ConditionValueTest\":\"7\"},"
            + "{\"ID\":201,\"PID\":2,\"GroupName\":\"作业\",\"ConditionType\":\"HomeworkUploaded\",\"ConditionValue\":\"8|9\",\"ConditionValueTest\":\"8|9\"}]";

        /// <summary>A fresh start: the table loaded, the proxies registered (the signed-out user 0), and a recount.</summary>
        private static AppProxy Recount(bool saveUnlocks)
        {
            Entry.LoadTable("AchievementData", Encoding.UTF8.GetBytes(Table));
            AppProxy app = TestApp.Register();
            // IsPayMember = true is what the first test relies on to see row 101 (UserVIP)
            // unlocked.
            VeryFacade.Instance.RegisterProxy(new LoginProxy { IsPayMember = true });
            if (saveUnlocks)
            {
                // Only the first start in the remembering test passes true here, and its later
                // wasUnlock check on 101 depends on that.
                app.SetAchievementUnlockDirty();
            }
            Task recount = app.LoadAchievementConfig().AsTask();
            // Five frames of 1/30 s are all the recount gets: if it needs more, the IsCompleted
            // assert fails instead of the test hanging.
            for (int i = 0; i < 5; i++)
            {
                EngineLoop.Tick(1f / 30f);
            }
            Assert.True(recount.IsCompleted);
            return app;
        }

        private static void ForgetSavedAchievements()
        {
            // PersistentDataPath is joined to "UserCache" by plain concatenation, not
            // Path.Combine, so its trailing separator decides the folder; "0" is the signed-out
            // user. A missing folder is skipped and an existing one is deleted with all its
            // contents.
            string folder = Path.Combine(ResourceModule.PersistentDataPath + "UserCache", "0", "Achievement");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MemberAchievementUnlocksAndTheGroupCountsIt()
        {
            ForgetSavedAchievements();
            AppProxy app = Recount(false);

            Assert.True(app.GetAchievement(101).unlock);
            Assert.False(app.GetAchievement(102).unlock);
            Assert.False(app.GetAchievement(201).unlock);
            AppProxy.AchievementGroup members = app.GetAchievementGroup(1);
            Assert.Equal("会员", members.name);
            Assert.Equal(2, members.totalCount);
            Assert.Equal(1, members.curCount);
            // Group 2 holds only 201, which stays locked, so its count is 0; PID 3 has no rows, so
            // the next lookup gives null.
            Assert.Equal(0, app.GetAchievementGroup(2).curCount);
            Assert.Null(app.GetAchievementGroup(3));
        }

        [Fact]
        public void SeenAndUnlockedAchievementsAreRememberedForTheNextStart()
        {
            ForgetSavedAchievements();
            AppProxy first = Recount(true);
            Assert.True(first.GetAchievement(101).isNew);
            first.VisitAchievement(101);
            first.VisitGroup(1);

            // A second start without the dirty flag: it reloads the table and proxies, and its
            // expectations hold only if it reads back what the first start saved.
            AppProxy next = Recount(false);

            // 101 was visited in the first start and so is no longer new, while 102 was never
            // visited and stays new; groups 1 and 2 follow the same split through VisitGroup(1).
            Assert.False(next.GetAchievement(101).isNew);
            Assert.True(next.GetAchievement(101).wasUnlock);
            Assert.True(next.GetAchievement(102).isNew);
            Assert.False(next.GetAchievement(102).wasUnlock);
            Assert.False(next.GetAchievementGroup(1).isNew);
            Assert.True(next.GetAchievementGroup(2).isNew);
        }
    }
}

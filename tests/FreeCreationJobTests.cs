using Scripts.Hotfix;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>Free creation from the home page's creation row: a new work made in the block IDE, published and uploaded.</summary>
    public class FreeCreationJobTests
    {
        [Fact]
        public void ANewBlockWorkIsUploadedCommittedWithItsTitleAndItsSharingCodeShown()
        {
            using (var app = new AppRun("freecreation"))
            {
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/contentList/n0/creation/list/#0");
                string workshop = app.WaitFor("title [GTextField] \"Maze runner\"");
                Assert.Contains("  FreeCreation.Universal [", workshop);
                Assert.Contains("title [GTextField] \"Little piano\"", workshop);

                app.Do("click FreeCreation.Universal/create_item");
                string ide = app.WaitFor("  PopupScratch2DMorton.Morton [");
                Assert.Contains("inputTitle [GTextInput] \"Lin Xiaoyu的作品\"", ide);
                app.Do("type PopupScratch2DMorton.Morton/PopupScratch2DMorton/inputTitle My Rocket");
                app.Do("click PopupScratch2DMorton.Morton/PopupScratch2DMorton/btnSubmit");

                // The project (a new, empty .sb3) goes to the bucket the token names, then the work is committed.
                string upload = app.WaitForRequest("PUT works.oss.example /appUploads/10001/");
                Assert.Contains(" bytes>", upload);
                string commit = app.WaitForRequest("/kids-app-api/v2/free.creation.commit_final");
                Assert.Contains("\"status\":\"PUBLISHED\"", commit);
                Assert.Contains("\"url\":\"https://works.example/appUploads/10001/\"", commit);
                Assert.Contains("\"title\":\"My Rocket\"", commit);
                Assert.Contains("\"language\":\"Scratch3\"", commit);

                string finish = app.WaitFor("  PopupFreeCreationFinish.Morton [");
                Assert.Contains("qrcode [CustomGLoader]", finish);
                Assert.Contains("二维码=https://m.example/works/57", app.Output);
            }
        }

        /// <summary>
        /// The old home page's free creation (its experiment switched on): the chosen kind's samples
        /// and, on the mine tab, the user's works of the answers; a work clicked opens in the block IDE.
        /// </summary>
        [Fact]
        public void TheOldHomePagesFreeCreationListsSamplesAndWorksAndOpensAWork()
        {
            using (var app = new AppRun("freecreation"))
            {
                QuestJobTests.SwitchOn(app, AppProxy.EABTestBatchType.UseOldHomePage);
                app.Start();
                CourseJobTests.SignInToTheOldHomePage(app);
                app.Do("click Main.Main/btn_free_creation");

                string samples = app.WaitFor("title [GTextField] \"Little piano\"");
                Assert.Contains("  FreeCreation.Main [", samples);
                Assert.Contains("title [GTextField] \"Maze runner\"", samples);
                Assert.Contains("{\"type\":0,\"subjectId\":1,\"page\":1,\"pageSize\":32,\"category\":0}",
                    app.WaitForRequest("/kids-app-api/v2/free.creation.others.v3"));

                app.Do("click FreeCreation.Main/mine_tab");
                app.WaitFor("title [GTextField] \"Cat dance\"");
                Assert.Contains("\"userId\":10001,\"subjectId\":1", app.WaitForRequest("/kids-app-api/v2/free.creation.mine.list"));

                app.Do("click FreeCreation.Main/mine_list/#0/click");
                string ide = app.WaitFor("  PopupScratch2DMorton.Morton [");
                Assert.Contains("inputTitle [GTextInput] \"Cat dance\"", ide);
                app.WaitForRequest("GET works.example /10001/cat.sb3");
            }
        }
    }
}

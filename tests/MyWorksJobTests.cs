using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// My works from the lesson tab's statistics: the works page lists the units of the latest
    /// homework's level and the works of the committed unit, and plays the one clicked.
    /// </summary>
    public class MyWorksJobTests
    {
        [Fact]
        public void TheLessonTabsWorksListsTheUnitsWorksAndPlaysTheOneClicked()
        {
            using (var app = new AppRun("myworks"))
            {
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/tabCom/tabList/n1");
                app.WaitFor("statistics [GComponent]");
                app.Do("click HomepageView.Universal/root/contentList/n1/statistics/homework");

                // The newest work of the only unit with a commit is opened in the player first.
                app.WaitForRequest("GET cdn.example /works/5002/dance.sb3");
                string works = app.WaitFor("time [GTextField] \"");
                Assert.Contains("  MyWorks.Universal [", works);
                Assert.Contains("btn_changeLevel [GButton] \"Scratch-L1\"", works);
                Assert.Contains("MyWorksUnitItem [GButton] \"Unit 1\"", works);
                Assert.Contains("MyWorksUnitItem [GButton] \"Unit 3\"", works);
                Assert.Equal(2, works.Split("MyWorksWorkItem [").Length - 1);
                string query = app.WaitForRequest("/api/v2/homework/subject");
                Assert.Contains("subjectId=17&unitIds=1001,1002,1003", query);

                app.Do("click MyWorks.Universal/mywork_content/analyze_list/#1");
                app.WaitForRequest("GET cdn.example /works/5001/dance.sb3");
            }
        }

        [Fact]
        public void AUnitsHomeworkCardOpensTheWorksPopupWithTheTeachersRemark()
        {
            using (var app = new AppRun("myworks"))
            {
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/tabCom/tabList/n1");
                app.WaitFor("unitName [GTextField] \"Unit 2\"");
                app.Do("click HomepageView.Universal/root/contentList/n1/listCom/common/NormalLesson/listCom/#1/list/#1");
                app.WaitFor("  PopupLessonChapterView.Universal [", 60);
                app.Do("click PopupLessonChapterView.Universal/PopupLessonChapterView/homework");

                string body = app.WaitForRequest("/kids-app-api/v2/mixcase.course.work");
                Assert.Contains("\"unitId\":[1002]", body);
                app.WaitForRequest("GET cdn.example /works/5002/dance.sb3");
                string popup = app.WaitFor("msg [GRichTextField] \"Great dance moves! Try adding music next time.\"");
                Assert.Contains("  PopupMyWorks.Universal [PopupWindow]", popup);
                Assert.Equal(2, popup.Split("MyWorksWorkItem [").Length - 1);
            }
        }
    }
}

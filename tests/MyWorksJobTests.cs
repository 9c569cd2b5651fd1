using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// My works from the lesson tab's statistics: the works page lists the units of the latest
    /// homework's level and the works of the committed unit, plays the one clicked, and reloads
    /// the works of a level picked in its level picker, and opens empty with no latest homework;
    /// a unit's works of two questions are chosen by question in its combo; a unit with no works
    /// that carries the red dot is picked; a unit's homework card opens them in a popup; a work
    /// edited opens in the block IDE with its question and is submitted again.
    /// </summary>
    public class MyWorksJobTests
    {
        [Fact]
        public void TheLessonTabsWorksListsTheUnitsWorksPlaysTheOneClickedAndReloadsThePickedLevel()
        {
            using (var app = new AppRun("myworks"))
            {
                app.Start();
                OpenTheWorks(app);

                // The newest work of the only unit with a commit is opened in the player first.
                app.WaitForRequest("GET cdn.example /works/5002/dance.sb3");
                string works = app.WaitFor("time [GTextField] \"");
                Assert.Contains("  MyWorks.Universal [", works);
                Assert.Contains("btn_changeLevel [GButton] \"Scratch-L1\"", works);
                Assert.Contains("MyWorksUnitItem [GButton] \"Unit 1\"", works);
                Assert.Contains("MyWorksUnitItem [GButton] \"Unit 3\"", works);
                Assert.Equal(2, works.Split("MyWorksWorkItem [").Length - 1);
                // Each work shows its own stars; the newest one, shown first, its teacher's remark.
                Assert.Contains("stars [GTextField] \"3星作品\"", works);
                Assert.Contains("stars [GTextField] \"5星作品\"", works);
                Assert.Contains("msg [GRichTextField] \"Great dance moves! Try adding music next time.\"", works);
                string query = app.WaitForRequest("/api/v2/homework/subject");
                Assert.Contains("subjectId=17&unitIds=1001,1002,1003", query);

                app.Do("click MyWorks.Universal/mywork_content/analyze_list/#1");
                app.WaitForRequest("GET cdn.example /works/5001/dance.sb3");
                // That work has no remark: it shows the default remark's text.
                app.WaitFor("msg [GRichTextField] \"老师还没有点评这个作品哦\"");

                // The level picker lists the templates' levels of the answer; picking one reloads its works.
                app.Do("click MyWorks.Universal/btn_changeLevel");
                string picker = app.WaitFor("levelItem [GButton] \"Scratch Basics L2\"");
                Assert.Contains("templateItem [GButton] \"Scratch Basics\"", picker);
                int worksQueries = app.Requests.Length;
                app.Do("click PopupMyWorksSelectLevel.Universal/PopupMyWorksSelectLevel/templateLevelList/#1");
                WaitForRequestAfter(app, worksQueries, "/courseware/v5/course/list-unit {\"userId\":10001,\"levelId\":101}");
                Assert.Contains("subjectId=17&unitIds=1001,1002,1003",
                    WaitForRequestAfter(app, worksQueries, "/api/v2/homework/subject"));
            }
        }

        [Fact]
        public void WithNoLatestHomeworkTheWorksPageOpensEmptyWithoutAnError()
        {
            using (var app = new AppRun("myworks"))
            {
                // The server has no latest homework: its answer holds no data.
                File.WriteAllText(Path.Combine(app.Data, "kids-app-api", "v2", "latest.homework.json"), "{\"errcode\":0}");
                app.Start();
                OpenTheWorks(app);

                app.WaitForRequest("/kids-app-api/v2/latest.homework");
                app.WaitFor("  MyWorks.Universal [");
                Thread.Sleep(2000);
                Assert.DoesNotContain("MyWorksUnitItem [", app.Tree());
                Assert.DoesNotContain("PopupMyWorksBase.GetLatestHomework", app.Output);
            }
        }

        [Fact]
        public void AUnitsWorksOfTwoQuestionsAreChosenByQuestionFromTheWorksCombo()
        {
            using (var app = new AppRun("myworks"))
            {
                // Unit 2's two works answer two questions of its homework.
                AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "myworks-questions"), app.Data);
                app.Start();
                OpenTheWorks(app);

                // The first question's work is listed and played.
                app.WaitForRequest("GET cdn.example /works/5002/dance.sb3");
                string works = app.WaitFor("stars [GTextField] \"5星作品\"");
                Assert.Contains("myworksCombo [GComboBox] \"作品1\"", works);
                Assert.Equal(1, works.Split("MyWorksWorkItem [").Length - 1);

                app.Do("click MyWorks.Universal/mywork_content/myworksCombo");
                string choices = app.WaitFor("  dropdown [");
                Assert.Contains("[GButton] \"作品1\"", choices);
                Assert.Contains("[GButton] \"作品2\"", choices);
                app.Do("click dropdown/list/#1");

                app.WaitForRequest("GET cdn.example /works/5001/dance.sb3");
                string second = app.WaitFor("stars [GTextField] \"3星作品\"");
                Assert.Contains("myworksCombo [GComboBox] \"作品2\"", second);
                Assert.Equal(1, second.Split("MyWorksWorkItem [").Length - 1);
                Assert.DoesNotContain("  dropdown [", second);
            }
        }

        [Fact]
        public void AUnitWithNoWorksThatCarriesTheNewHomeworksRedDotIsPickedFromTheWorksList()
        {
            using (var app = new AppRun("myworks"))
            {
                // Unit 3's homework came back with no works, and the newest homework news is for it.
                AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "myworks-reddot"), app.Data);
                app.Start();
                OpenTheWorks(app);

                app.WaitForRequest("/api/v2/homework/subject");
                string works = app.WaitFor("btn_changeLevel [GButton] \"Scratch-L1\"");
                Assert.Contains("MyWorksUnitItem [GButton] \"Unit 3\"", works);
                Assert.Matches("u3d_hwSys_selectUnit_click [^\\n]*\"unitId\":1003}", app.Output);
                Assert.DoesNotContain("ArgumentOutOfRangeException", app.Output);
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

                // The teacher's picture remark opens in the image viewer from its downloaded file.
                app.WaitForRequest("GET cdn.example /works/remarks/star.png");
                app.Do("click PopupMyWorks.Universal/PopupMyWorks/mywork_content/remark_com/List/#1/btn_get_more_image");
                string viewer = app.WaitFor("  PopupViewImageView.Common [PopupWindow]");
                Assert.Contains("loader [CustomGLoader]", viewer);
            }
        }

        [Fact]
        public void AnEditedWorkOpensInTheBlockIdeWithItsProjectAndQuestionAndIsSubmitted()
        {
            using (var app = new AppRun("myworks"))
            {
                // What the learner makes of the work in the block IDE.
                string edited = Path.Combine(app.Data, "edited.sb3");
                Environment.SetEnvironmentVariable("HOTFIX_SB3_EDIT", edited);
                try
                {
                    app.Start();
                }
                finally
                {
                    Environment.SetEnvironmentVariable("HOTFIX_SB3_EDIT", null);
                }
                OpenTheWorks(app);
                app.WaitFor("time [GTextField] \"");

                int opened = app.Requests.Length;
                app.Do("click MyWorks.Universal/mywork_content/sb3window/btn_edithomework");
                string ide = app.WaitFor("  PopupScratch2DMorton.Morton [", 60);
                Assert.Contains("  EditHomework.Morton [", ide);
                Assert.Contains("btnTask [GButton] \"Make the cat dance\"", ide);
                WaitForRequestAfter(app, opened, "/learning-business-gateway/common/unit/v2/question/listByQuestionIds?questionIds=7002");
                WaitForRequestAfter(app, opened, "GET cdn.example /works/5002/dance.sb3");

                // The changed project is uploaded and the works page comes back.
                app.Do("click PopupScratch2DMorton.Morton/PopupScratch2DMorton/btnHomeworkSubmit");
                Assert.EndsWith(" <" + new FileInfo(edited).Length + " bytes>", WaitForRequestAfter(app, opened, "PUT "));
                Assert.DoesNotContain("EditHomework.Morton", app.WaitFor("  MyWorks.Universal [", 60));
            }
        }

        /// <summary>The first request after the first <paramref name="skip"/> ones that contains <paramref name="text"/>.</summary>
        private static string WaitForRequestAfter(AppRun app, int skip, string text)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            do
            {
                string line = app.Requests.Skip(skip).FirstOrDefault(r => r.Contains(text));
                if (line != null)
                {
                    return line;
                }
                Thread.Sleep(200);
            }
            while (DateTime.UtcNow < end);
            Assert.Fail("no request \"" + text + "\" after the first " + skip);
            return null;
        }

        /// <summary>Signs in and opens the works from the lesson tab's statistics.</summary>
        private static void OpenTheWorks(AppRun app)
        {
            app.SignIn();
            app.Do("click HomepageView.Universal/root/tabCom/tabList/n1");
            app.WaitFor("statistics [GComponent]");
            app.Do("click HomepageView.Universal/root/contentList/n1/statistics/homework");
        }
    }
}

using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The mistakes book from the start: opened from the lesson tab's statistics, it shows the
    /// mistakes still to fix as questions; one answered right again is sent to the server and
    /// leaves none to fix.
    /// </summary>
    public class MistakeJobTests
    {
        [Fact]
        public void AMistakeIsRedoneRightFromTheLessonTabsMistakeBook()
        {
            using (var app = new AppRun("mistakes"))
            {
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/tabCom/tabList/n1");
                app.WaitFor("statistics [GComponent]");
                app.Do("click HomepageView.Universal/root/contentList/n1/statistics/mistake");
                string book = app.WaitFor("txtStem [GTextField] \"Which block moves the sprite 10 steps?\"");
                Assert.Contains("EQOption_auto [GButton] \"move 10 steps\"", book);
                // The fixed mistake of the list is not shown to be fixed again.
                Assert.DoesNotContain("Which block repeats forever?", book);

                app.Do("click Mistakes.Universal/content/ExamQuestionTemplete/#4");
                app.Do("click Mistakes.Universal/btn_commit");
                string mark = app.WaitForRequest("/kids-app-api/v2/student.wrongset.question.mark");
                Assert.Contains("\"id\":6001", mark);
                Assert.Contains("\"updatedIsRight\":1", mark);
                Assert.Contains("\\\"data\\\":[\\\"2\\\"]", mark);

                string after = app.WaitFor("left_txt [GTextField] \"剩余0个\"");
                Assert.Contains("isEmpty [GComponent]\n", after.Replace("\r", ""));
            }
        }
    }
}

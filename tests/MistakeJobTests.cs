using System.IO;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The mistakes book from the start: opened from the lesson tab's statistics, it shows the
    /// mistakes still to fix as questions and counts them from the mistake statistics; each one
    /// answered right again is sent to the server and lowers the count, and the last ends the book.
    /// A course chosen from its drop-down has its mistakes asked for.
    /// On the old home page the book (Mistake.Morton) opens from its own button.
    /// </summary>
    public class MistakeJobTests
    {
        [Fact]
        public void AMistakeIsRedoneRightFromTheLessonTabsMistakeBook()
        {
            using (var app = new AppRun("mistakes"))
            {
                OpenTheMistakeBook(app);
                string book = app.WaitFor("txtStem [GTextField] \"Which block moves the sprite 10 steps?\"");
                Assert.Contains("EQOption_auto [GButton] \"move 10 steps\"", book);
                // The fixed mistake of the list is not shown to be fixed again; two are left.
                Assert.DoesNotContain("Which block repeats forever?", book);
                Assert.Contains("left_txt [GTextField] \"剩余2个\"", book);

                app.Do("click Mistakes.Universal/content/ExamQuestionTemplete/#4");
                app.Do("click Mistakes.Universal/btn_commit");
                string mark = app.WaitForRequest("/kids-app-api/v2/student.wrongset.question.mark");
                Assert.Contains("\"id\":6001", mark);
                Assert.Contains("\"updatedIsRight\":1", mark);
                Assert.Contains("\\\"data\\\":[\\\"2\\\"]", mark);

                // One right answer leaves one, and the book moves on to the other unfixed mistake.
                string next = app.WaitFor("txtStem [GTextField] \"Which block turns the sprite?\"");
                Assert.Contains("left_txt [GTextField] \"剩余1个\"", next);
                Assert.Contains("isEmpty [GComponent] hidden", next);

                app.Do("click Mistakes.Universal/content/ExamQuestionTemplete/#3");
                app.Do("click Mistakes.Universal/btn_commit");
                Assert.Contains("\"updatedIsRight\":1", app.WaitForRequest("\"id\":6003"));
                string after = app.WaitFor("left_txt [GTextField] \"剩余0个\"");
                Assert.Contains("isEmpty [GComponent]\n", after.Replace("\r", ""));
            }
        }

        [Fact]
        public void ACourseChosenFromTheDropDownHasItsMistakesAskedFor()
        {
            using (var app = new AppRun("mistakes"))
            {
                OpenTheMistakeBook(app);
                app.WaitFor("course_combox [GComboBox] \"Python-Main course\"");
                Assert.DoesNotContain(app.Requests, r => r.Contains("subject_id=17"));

                // The drop-down lists each course under its subject: Python, its main course, Scratch, its main course.
                app.Do("click Mistakes.Universal/course_combox");
                app.WaitFor("170010 [GButton] \"Main course\"");
                app.Do("click MistakeComboxPopup/list/#3");
                Assert.Contains("{\"unit_state\":\"unCorrect\"}", app.WaitForRequest("/API30/api/stu/mistake/list?ccid=0&userID=10001&subject_id=17"));
                app.WaitForRequest("/v3/hetu/readquest/catalogues/for/mistakes?ccId=10&subjectId=17");
                string book = app.WaitFor("course_combox [GComboBox] \"Scratch-Main course\"");
                Assert.DoesNotContain("MistakeComboxPopup", book);
            }
        }

        [Fact]
        public void ARedoTheServerRefusesIsNotCountedAsFixed()
        {
            using (var app = new AppRun("mistakes"))
            {
                File.WriteAllText(Path.Combine(app.Data, "kids-app-api", "v2", "student.wrongset.question.mark.json"), "{\"errcode\": 5001, \"errmsg\": \"busy\"}");
                OpenTheMistakeBook(app);
                app.WaitFor("txtStem [GTextField] \"Which block moves the sprite 10 steps?\"");

                app.Do("click Mistakes.Universal/content/ExamQuestionTemplete/#4");
                app.Do("click Mistakes.Universal/btn_commit");
                app.WaitForRequest("/kids-app-api/v2/student.wrongset.question.mark");
                // The book moves on to the next mistake, but the count of mistakes left is not lowered.
                string after = app.WaitFor("txtStem [GTextField] \"Which block turns the sprite?\"");
                Assert.Contains("left_txt [GTextField] \"剩余2个\"", after);
            }
        }

        [Fact]
        public void OnTheOldHomePageTheMistakeBookOfALearnerWithoutExamsSaysSo()
        {
            using (var app = new AppRun("mistakes"))
            {
                // The launcher's A/B results for this user: the old home page (experiment 5).
                bool[] batch = new bool[80];
                batch[5] = true;
                Directory.CreateDirectory(Path.Combine(app.RunData, "persistent"));
                File.WriteAllText(Path.Combine(app.RunData, "persistent", "version-switcher.json"),
                    "{\"abTestBatchGroup\": [" + string.Join(",", System.Array.ConvertAll(batch, b => b ? "true" : "false")) + "]}");
                app.Start();
                app.WaitFor("PopupProtocol.Common [PopupWindow]");
                app.Do("click PopupProtocol.Common/PopupProtocol/agreeButton");
                app.Do("type Login.Universal/loginInput/inputPhone 13800001111");
                app.Do("click Login.Universal/loginInput/checkAgree");
                app.Do("type Login.Universal/loginInput/inputVeryfyCode 123456");
                app.Do("click Login.Universal/loginInput/btnLoginWithCode");
                app.WaitFor("  Main.Main [GComponent]", 60);

                app.Do("click Main.Main/btn_daigonggu");
                string book = app.WaitFor("  Mistake.Morton [GComponent]");
                Assert.Contains(app.Requests, r => r.StartsWith("POST morton.sample-edu.example /kids-app-api/v2/user.subjects.exam {\"userId\":10001}"));
                // No exam subjects: the book says the learner has no lessons.
                Assert.Contains("no_lesson [GComponent]", book);
                Assert.DoesNotContain("no_lesson [GComponent] hidden", book);
            }
        }

        /// <summary>Starts the app, signs in and opens the lesson tab's mistake book.</summary>
        private static void OpenTheMistakeBook(AppRun app)
        {
            app.Start();
            app.SignIn();
            app.Do("click HomepageView.Universal/root/tabCom/tabList/n1");
            app.WaitFor("statistics [GComponent]");
            app.Do("click HomepageView.Universal/root/contentList/n1/statistics/mistake");
        }
    }
}

/*
 * Drives the whole app through AppRun with the "exams" data set, clicking UI paths and waiting for
 * text in the dumped UI tree, to check the exam paper flow end to end. OpenPaper must run before
 * any paper action: it puts course 7101 under the run's persistent folder before Start, then signs
 * in and walks from the home page entry through the paper list and its continue popup to the first
 * question. The answer, quit and assessment tests build on it, while the records test starts from
 * the home page alone. Checks read both the tree text that WaitFor or Tree returns and the logged
 * request bodies.
 */
using System.IO;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Exam papers from the start: the paper list of the home page's exam entry, a paper whose
    /// course is on the device, answered and handed in with the score of its answers shown; and a
    /// quit in the middle of a paper, which asks first.
    /// </summary>
    public class ExamJobTests
    {
        /// <summary>Starts, signs in and opens the paper "Motion quiz" (its course, as the CDN serves it, already on the device).</summary>
        private static void OpenPaper(AppRun app)
        {
            // Copying before Start means the course is on the device from the app's first frame.
            // File.Copy does not overwrite, so calling OpenPaper twice on one AppRun would throw.
            string course = Path.Combine(app.RunData, "persistent", "course", "7101");
            Directory.CreateDirectory(course);
            File.Copy(Path.Combine(app.Data, "course", "7101", "morton.json"), Path.Combine(course, "morton.json"));
            app.Start();
            app.SignIn();
            app.Do("click HomepageView.Universal/root/contentList/n0/special/icon");
            app.WaitFor("title [GTextField] \"Motion quiz\"");
            // Item #0 is the first paper of the list, the one whose title was just waited for.
            app.Do("click PaperList.Exam/center_content/item_list/#0/btn_start");
            // Ending the pattern with " [" matches the popup's node line whatever its type.
            app.WaitFor("PopupContinueExam.Exam [");
            app.Do("click PopupContinueExam.Exam/PopupContinueExam/btn_start");
            app.WaitFor("txtStem [GTextField] \"Which block moves the sprite 10 steps?\"");
        }

        [Fact]
        public void APaperIsAnsweredHandedInAndItsScoreShown()
        {
            using (var app = new AppRun("exams"))
            {
                OpenPaper(app);
                // Answers the first question, then btn_down moves to the second.
                app.Do("click ExamPaper.Exam/question_panel/content/ExamQuestionTemplete/#4");
                app.Do("click ExamPaper.Exam/question_panel/btn_down");
                app.WaitFor("txtStem [GTextField] \"Which block repeats forever?\"");
                // The wrong option: the paper ends half right.
                app.Do("click ExamPaper.Exam/question_panel/content/ExamQuestionTemplete/#3");
                // The submit-ahead button counts answered questions, so 2/2 shows that both
                // answers registered before hand-in.
                app.WaitFor("btn_submit_ahead [GButton] \"提前交卷 [size=19]2/2[/size]\"");

                // Hand-in asks "确认交卷吗？" first, and okButton on the common message box accepts it.
                app.Do("click ExamPaper.Exam/btn_submit");
                app.WaitFor("prompt [GTextField] \"确认交卷吗？\"");
                app.Do("click MsgBox.Common/MsgBox/okButton");
                // One right of two answered gives 50, with the percent sign in size markup. The
                // returned tree also carries the answer count.
                string result = app.WaitFor("CorrectValue [GTextField] \"50[size=40]%[/size]\"");
                Assert.Contains("QuestionCount [GTextField] \"答题数量：2/2\"", result);

                // The confirm body carries user 10001 and the paper's unit 9101.
                Assert.Contains("{\"userId\":10001,\"unitId\":9101}", app.WaitForRequest("/game/v1/homework/confirm"));
                // The board's end event carries the answers of the paper.
                string answers = app.WaitForRequest("\\\"questionList\\\":[{\\\"id\\\":5101");
                // Request bodies are logged with their inner quotes escaped, so the patterns
                // escape them too. This paper sends EXAM_PAPER, where the assessment below sends
                // TEST_PAPER.
                Assert.Contains("\\\"businessType\\\":\\\"EXAM_PAPER\\\"", answers);
                // Question 5102 got the wrong option, so its isRight is 0.
                Assert.Contains("\\\"id\\\":5102,\\\"isRight\\\":0", answers);
            }
        }

        [Fact]
        public void AHandedInPapersRecordsAreListedWithTheirScore()
        {
            using (var app = new AppRun("exams"))
            {
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/contentList/n0/special/icon");
                // The paper's submitted records, read per unit, offer its analysis and its records.
                string list = app.WaitFor("title [GTextField] \"作答记录\"");
                Assert.Contains("title [GTextField] \"查看解析\"", list);
                // Records are read a page of one at a time: current=1, pageSize=1, for user 10001,
                // subject 17 and unit 9102.
                Assert.Contains(app.Requests, r => r.Contains("/enhanced-learning/v1/paper/userExamAnswer?userId=10001&subjectId=17&unitId=9102&current=1&pageSize=1"));

                // Toolset button #1 of the list's second item opens that paper's records.
                app.Do("click PaperList.Exam/center_content/item_list/#1/list_toolset/#1");
                string records = app.WaitFor("QuestionCount [GTextField] \"答题数量：2/2\"");
                // Here the accuracy is plain text, "正确率：50%", not the size-tagged value of the
                // result popup.
                Assert.Contains("CorrectValue [GTextField] \"正确率：50%\"", records);
                Assert.Contains("HighScore [GComponent]", records);
            }
        }

        [Fact]
        public void AQuitInTheMiddleOfAPaperAsksFirst()
        {
            using (var app = new AppRun("exams"))
            {
                OpenPaper(app);
                // One answer leaves the paper half done when close is pressed.
                app.Do("click ExamPaper.Exam/question_panel/content/ExamQuestionTemplete/#4");

                app.Do("click ExamPaper.Exam/close");
                app.WaitFor("prompt [GTextField] \"离开后会保存当前答题进度\"");
                // Cancel keeps the paper open, and Tree() takes the UI tree as it stands right
                // after.
                app.Do("click MsgBox.Common/MsgBox/cancelButton");
                string stayed = app.Tree();
                Assert.Contains("ExamPaper.Exam [", stayed);

                app.Do("click ExamPaper.Exam/close");
                app.WaitFor("prompt [GTextField] \"离开后会保存当前答题进度\"");
                // OK this time leaves for the paper list.
                app.Do("click MsgBox.Common/MsgBox/okButton");
                string list = app.WaitFor("PaperList.Exam [");
                Assert.DoesNotContain("ExamPaper.Exam [", list);
                // Leaving is not handing in, so no confirm request has gone out.
                Assert.DoesNotContain(app.Requests, r => r.Contains("/game/v1/homework/confirm"));
            }
        }

        [Fact]
        public void AnAssessmentPaperHandedInOffersItsReportAndAnalysisInsteadOfTheScore()
        {
            using (var app = new AppRun("exams"))
            {
                // The first paper is a rigorous exam (an assessment) in this run.
                string list = Path.Combine(app.Data, "einstein-logic", "v1", "examPaper", "list.json");
                string papers = File.ReadAllText(list);
                int type = papers.IndexOf("\"HOMEWORK\"");
                File.WriteAllText(list, papers.Substring(0, type) + "\"RIGOROUS_EXAM\"" + papers.Substring(type + "\"HOMEWORK\"".Length));
                OpenPaper(app);
                app.Do("click ExamPaper.Exam/question_panel/content/ExamQuestionTemplete/#4");
                app.Do("click ExamPaper.Exam/question_panel/btn_down");
                app.WaitFor("txtStem [GTextField] \"Which block repeats forever?\"");
                app.Do("click ExamPaper.Exam/question_panel/content/ExamQuestionTemplete/#3");

                app.Do("click ExamPaper.Exam/btn_submit");
                app.WaitFor("prompt [GTextField] \"确认交卷吗？\"");
                app.Do("click MsgBox.Common/MsgBox/okButton");
                // An assessment ends on its own finish popup, and neither the result popup nor the
                // plain finish popup appears.
                string assess = app.WaitFor("PopupExamPaperAssessFinish.Exam [");
                Assert.DoesNotContain("PopupExamPaperResult.Exam [", assess);
                Assert.DoesNotContain("PopupExamPaperFinish.Exam [", assess);
                string answers = app.WaitForRequest("\\\"questionList\\\":[{\\\"id\\\":5101");
                Assert.Contains("\\\"businessType\\\":\\\"TEST_PAPER\\\"", answers);

                // Its analysis opens the paper again with the right answers marked.
                app.Do("click PopupExamPaperAssessFinish.Exam/PopupExamPaperAssessFinish/analysisBtn");
                // The analysis view marks option B as the right answer.
                string analysis = app.WaitFor("index [GTextField] \"B 正确答案\"");
                Assert.Contains("txtStem [GTextField] \"Which block moves the sprite 10 steps?\"", analysis);
                // The analysis fetches the course work with the unit given as a list, [9101].
                Assert.Contains(app.Requests, r => r.Contains("/kids-app-api/v2/mixcase.course.work {\"userId\":10001,\"unitId\":[9101]"));
            }
        }
    }
}

using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The coding lessons from the start: a course previewed as a teacher's preview link opens it,
    /// its question opening the lesson's IDE, whose web page plays its part through the browser
    /// stand-in's page side.
    /// </summary>
    public class CodingLessonTests
    {
        [Fact]
        public void APythonQuestionOpensItsIdeAndARunShowsWhatTheProgramPrinted()
        {
            using (var lesson = new CodingLesson("coding-python"))
            {
                lesson.Serve("project", "python/501/project.zip");
                lesson.Answers("turtle.html", "{\"pageStatus\":\"loaded\"}");
                lesson.Answers("ide.html", "{\"pageStatus\":\"loaded\"}");
                lesson.Answers("TaskTargetWeb/index.html", "{\"window.PageStatus\":\"loaded\"}");
                lesson.Preview(9001);

                lesson.App.WaitFor("PopupPythonSoftIDE.PythonIDE [");
                lesson.App.WaitForRequest("GET cdn.eduapp.example /python/501/project.zip");
                string ide = lesson.WaitForGone("PopupLoading.Common");
                Assert.Contains("courseName [GTextField] \"Lesson\"", ide);

                // The user's code is what the editor page holds; the page runs it and prints.
                lesson.Answers("ide.html", "{\"GetEditorValue\":\"print(\\\"hello\\\")\"}");
                lesson.App.Do("click PopupPythonSoftIDE.PythonIDE/PopupPythonSoftIDE/btn_run");
                lesson.Calls("ide.html", "window.SetOutput", "[\"hello\"]");
                lesson.Calls("ide.html", "window.ExcuteFinish", "[]");

                string ran = lesson.App.WaitFor("text [GRichTextField] \"hello\"");
                Assert.Contains("outputList [GList]", ran);
            }
        }
    }
}

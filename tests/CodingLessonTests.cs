using System;
using System.IO;
using System.Linq;
using System.Threading;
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

        [Fact]
        public void ASkulptPythonQuestionListsItsProjectInTheFileTreeAndOpensAnImageInTheImageView()
        {
            using (var lesson = new CodingLesson("coding-python-skulpt"))
            {
                // No earlier session left the IDE's pages: the IDE fetches its package (and the
                // task page's) from the server; the project is a zip of files.
                lesson.Serve("project", "python/502/project.zip");
                lesson.Serve("ide", "u3d/test/python/dist.zip");
                lesson.Serve("target", "u3d/test/target/dist.zip");
                lesson.Answers("ide.html", "{\"pageStatus\":\"loaded\"}");
                lesson.Answers("webview.html", "{\"pageStatus\":\"loaded\"}");
                lesson.Answers("TaskTargetWeb/index.html", "{\"window.PageStatus\":\"loaded\"}");
                lesson.Preview(9001);

                lesson.App.WaitForRequest("GET static.example /u3d/test/python/dist.zip", 60);
                lesson.App.WaitFor("PopupFileSystemTree.PythonIDE [", 90);
                lesson.App.Do("click PopupFileSystemTree.PythonIDE/PopupFileSystemTree/btnExpand");
                string tree = lesson.App.WaitFor("PopupFileSystemTreeItem [GButton] \"cat.png\"");
                string[] items = tree.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("PopupFileSystemTreeItem [GButton]")).ToArray();
                Assert.Equal(2, items.Length);
                Assert.Contains("PopupFileSystemTreeItem [GButton] \"main.py\"", items);

                int image = Array.IndexOf(items, "PopupFileSystemTreeItem [GButton] \"cat.png\"");
                lesson.App.Do("click PopupFileSystemTree.PythonIDE/PopupFileSystemTree/directoryTree/tree/#" + image);
                string view = lesson.App.WaitFor("PopupFileSystemImageView.PythonIDE [");
                Assert.Contains("title [GTextField] \"cat\"", view);
            }
        }

        [Fact]
        public void ASkulptPythonQuestionOpensWithTheFilesOfItsDraftZip()
        {
            using (var lesson = new CodingLesson("coding-python-skulpt"))
            {
                // The learner's draft of the question (tests/data/coding-python-skulpt-draft) names a
                // zip of the workspace, which holds dance.py.
                AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "coding-python-skulpt-draft"), lesson.App.Data);
                lesson.Serve("draft", "appUploads/draft-7c2a.zip");
                lesson.Serve("project", "python/502/project.zip");
                lesson.Serve("ide", "u3d/test/python/dist.zip");
                lesson.Serve("target", "u3d/test/target/dist.zip");
                lesson.Answers("ide.html", "{\"pageStatus\":\"loaded\"}");
                lesson.Answers("webview.html", "{\"pageStatus\":\"loaded\"}");
                lesson.Answers("TaskTargetWeb/index.html", "{\"window.PageStatus\":\"loaded\"}");
                lesson.Preview(9001);

                lesson.App.WaitFor("PopupFileSystemTree.PythonIDE [", 90);
                lesson.App.WaitForRequest("GET cdn.eduapp.example /appUploads/draft-7c2a.zip");
                lesson.App.Do("click PopupFileSystemTree.PythonIDE/PopupFileSystemTree/btnExpand");
                lesson.App.WaitFor("PopupFileSystemTreeItem [GButton] \"dance.py\"");
            }
        }

        [Fact]
        public void APythonRunThatEndsInAnErrorShowsItInTheIdesErrorBox()
        {
            using (var lesson = new CodingLesson("coding-python"))
            {
                lesson.Serve("project", "python/501/project.zip");
                lesson.Answers("turtle.html", "{\"pageStatus\":\"loaded\"}");
                lesson.Answers("ide.html", "{\"pageStatus\":\"loaded\"}");
                lesson.Answers("TaskTargetWeb/index.html", "{\"window.PageStatus\":\"loaded\"}");
                lesson.Preview(9001);

                lesson.App.WaitFor("PopupPythonSoftIDE.PythonIDE [");
                lesson.WaitForGone("PopupLoading.Common");
                lesson.Answers("ide.html", "{\"GetEditorValue\":\"print(c)\"}");
                lesson.App.Do("click PopupPythonSoftIDE.PythonIDE/PopupPythonSoftIDE/btn_run");
                lesson.Calls("ide.html", "window.SetError", "[\"NameError: name 'c' is not defined on line 1\"]");

                // The error box, not the judge's boxes, shows what the page reported.
                string box = lesson.App.WaitFor("context [GRichTextField] \"报错信息：NameError: name 'c' is not defined on line 1\"");
                Assert.Contains("PopupSoftPythonMsgBox.PythonIDE [", box);
                Assert.Contains("ojErrorBox [GComponent] hidden", box);
            }
        }

        /// <summary>A stage of the Python IDE that keeps whether it was told to use the IDE's own keyboard.</summary>
        private sealed class Stage : Scripts.Hotfix.AbstractStageView
        {
            public Stage() : base(new FairyGUI.GComponent())
            {
            }

            public bool DiyKeyboard => useDiyKeyboard;
        }

        [Fact]
        public void AKeyboardTypeChangeBeforeThePythonIdesQuickInputIsMadeLeavesTheStageAsItWas()
        {
            TestApp.Register();
            var stage = new Stage();
            stage.SetUseDiyKeyboard(true);
            var ide = new Scripts.Hotfix.PythonMortonSoftViewController(new FairyGUI.GComponent(), null) { StageView = stage };

            ide.HandleNotification(new PureMVC.Patterns.Observer.Notification("EVT_UPDATE_KEYBOARD_TYPE", false));
            Assert.True(stage.DiyKeyboard);
        }

        [Fact]
        public void ACppRunThroughTheCloudCompilerShowsItsCompileErrorOnTheUsersLine()
        {
            using (var lesson = new CodingLesson("coding-cpp"))
            {
                lesson.Answers("ide.html", "{\"pageStatus\":\"loaded\",\"GetEditorValue\":\"\"}");
                lesson.Answers("TaskTargetWeb/index.html", "{\"window.PageStatus\":\"loaded\"}");
                lesson.Preview(9002);

                lesson.App.WaitFor("PopupCppNewCodeIDE.CppNewIDE [");
                lesson.WaitForGone("PopupLoading.Common");

                // The compile service is not up yet: the IDE keeps trying it. Right after a try has
                // failed and settled, the user runs the code in the editor page; the service then
                // answers the run it is sent with a compile error.
                const string socket = "WS gateway.example /hyper-gateway/ws";
                int tries = lesson.App.Requests.Count(r => r.StartsWith(socket));
                DateTime end = DateTime.UtcNow.AddSeconds(30);
                while (lesson.App.Requests.Count(r => r.StartsWith(socket)) == tries && DateTime.UtcNow < end)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(4000);
                const string code = "#include <iostream>\\nusing namespace std;\\nint main() {\\n    int a = 1;\\n    cout << a + x << endl;\\n    return 0;\\n}\\n";
                lesson.Answers("ide.html", "{\"GetEditorValue\":\"" + code + "\"}");
                lesson.Calls("ide.html", "window.RunCodeClick", "[]");
                Thread.Sleep(300);
                Directory.CreateDirectory(Path.Combine(lesson.App.Data, "hyper-gateway"));
                File.WriteAllLines(Path.Combine(lesson.App.Data, "hyper-gateway", "ws.ws"), new[]
                {
                    "{\"type\":\"auth\",\"body\":{\"data\":{\"authed\":true,\"sessionId\":\"s1\"}}}",
                    "{\"type\":\"message\",\"seqId\":1,\"msgId\":\"s:1\",\"body\":{\"data\":{\"event\":\"code_status_compile\",\"runErrCode\":7,"
                        + "\"runErrMsg\":\"/tmp/cc/main.cpp:5:17: error: 'x' was not declared in this scope\"}}}",
                });

                string run = lesson.App.WaitFor("title [GRichTextField] \"[color=#FF4646]");
                string shown = run.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("title [GRichTextField]") && l.Contains("was not declared"));
                Assert.Equal("title [GRichTextField] \"[color=#FF4646]5:17: error: 'x' was not declared in this scope[/color]\"", shown);
                string sent = lesson.App.WaitForRequest("WS> gateway.example /hyper-gateway/ws {\"type\":\"message\"");
                Assert.Contains("\"event\":\"code_run\"", sent);
                Assert.Contains("cout << a + x << endl;", sent);
                // The run saves first: the uploaded .cpp is the editor's code, the text a draft is read back as.
                Assert.EndsWith(" " + code, lesson.App.WaitForRequest("/appUploads/"));
            }
        }

        [Fact]
        public void ACppOJRunAndSubmitSendTheEditorsCodeToTheJudgeAndShowItsVerdict()
        {
            using (var lesson = new CodingLesson("coding-cpp-oj"))
            {
                const string code = "#include <iostream>\\nint main() { int a, b; std::cin >> a >> b; std::cout << a - b; }\\n";
                lesson.Answers("ide.html", "{\"pageStatus\":\"loaded\",\"GetEditorValue\":\"" + code + "\",\"GetEditableData\":\"{}\"}");
                lesson.Answers("TaskTargetWeb/index.html", "{\"window.PageStatus\":\"loaded\"}");
                lesson.Preview(9002);

                lesson.App.WaitFor("PopupCppNewCodeIDE.CppNewIDE [");
                lesson.WaitForGone("PopupLoading.Common");
                lesson.App.Do("click PopupCppNewCodeIDE.CppNewIDE/PopupCppNewCodeIDE/Code-Area/CodeTerminal/ojRunCode");

                string sent = lesson.App.WaitForRequest("POST api.eduapp.example /online-judge-service/self/oj/v1/async/runCode ");
                Assert.Contains("\"code\":\"" + code + "\"", sent);
                lesson.App.WaitForRequest("GET api.eduapp.example /online-judge-service/self/oj/v1/async/runCodeResult?sessionKey=k1");
                // The judge answers the session's poll: a wrong answer; the terminal shows its verdict.
                lesson.App.WaitFor("title [GTextField] \"答案错误\"");

                // Run again: this time the judge answers a compile error on the user's line.
                File.WriteAllText(Path.Combine(lesson.App.Data, "online-judge-service", "self", "oj", "v1", "async", "runCodeResult.json"),
                    "{\"code\":0,\"msg\":\"success\",\"data\":{\"result\":7,\"runResult\":7,"
                    + "\"errorMsg\":\"main.cpp: In function 'int main()':\\nmain.cpp:2:52: error: 'c' was not declared in this scope\"}}");
                lesson.App.Do("click PopupCppNewCodeIDE.CppNewIDE/PopupCppNewCodeIDE/Code-Area/CodeTerminal/ojRunCode");
                lesson.App.WaitFor("title [GTextField] \"编译错误\"");
                lesson.App.WaitFor("[color=#FF4646]main.cpp: In function 'int main()':\\nmain.cpp:2:52: error: 'c' was not declared in this scope[/color]\"");

                // The question shows errors in explain mode: the error's explain button asks for its
                // explanation, and the terminal shows the server's.
                lesson.App.Do("click PopupCppNewCodeIDE.CppNewIDE/PopupCppNewCodeIDE/Code-Area/CodeTerminal/TranslateExplainBtn");
                lesson.App.WaitForRequest("POST pyapi.eduapp.example /third-proxy-service/v1/uauth/cpp/error/explain ");
                lesson.App.WaitFor("title [GRichTextField] \"Line 2 uses c, which was never declared: declare it before you use it.\\n\"");
                // With no explanation to be had, the failure head shows over the error's own text.
                File.Delete(Path.Combine(lesson.App.Data, "third-proxy-service", "v1", "uauth", "cpp", "error", "explain.json"));
                lesson.App.Do("click PopupCppNewCodeIDE.CppNewIDE/PopupCppNewCodeIDE/Code-Area/CodeTerminal/TranslateExplainBtn");
                string failed = lesson.App.WaitFor("错误解释获取失败，请检查网络后重试", 60);
                Assert.Contains("title [GRichTextField] \"main.cpp: In function 'int main()':\\nmain.cpp:2:52: error: 'c' was not declared in this scope\\n\"", failed);
                Assert.DoesNotContain("Line 2 uses c", failed);

                // Submitted, the code is judged on the problem's cases: the result box lists them.
                lesson.App.Do("click PopupCppNewCodeIDE.CppNewIDE/PopupCppNewCodeIDE/Code-Area/CodeTitleBar/CommitBtn");
                lesson.App.WaitForRequest("GET api.eduapp.example /online-judge-service/self/oj/v1/async/judgeResult?sessionKey=s1");
                string box = lesson.App.WaitFor("state [GTextField] \"Wrong Answer\"");
                Assert.Contains("PopupCppNewIDEMsgBox.CppNewIDE [", box);
                Assert.Contains("passResult [GTextField] \"[color=#EA2144]未通过[/color]\"", box);
                Assert.Contains("state [GTextField] \"Accepted\"", box);
            }
        }

        [Fact]
        public void ACppOJQuestionOfACourseResetsToItsProjectsCodeAndOncePassedGoesOnToTheNextQuestion()
        {
            using (var lesson = new CodingLesson("player"))
            {
                // The home page's course, whose first scene now holds a C++ OJ question and then a
                // choice question (tests/data/coding-cpp-course, the judge passing it), with the
                // judge's other answers and the IDE's pages of tests/data/coding-cpp-oj.
                StartWithTheCppIde(lesson, PassingCode, "coding-cpp-course");
                lesson.App.WaitForRequest("GET cdn.example /course/601/morton.json");
                lesson.App.Do("click HomepageView.Universal/root/contentList/n0/recommend/btnStart");
                lesson.App.WaitFor("PopupCppNewCodeIDE.CppNewIDE [", 90);
                lesson.WaitForGone("PopupLoading.Common");

                // Reset, outside a share node: the editor gets the project file's code as it arrives.
                lesson.Calls("ide.html", "window.ResetClick", "[]");
                lesson.App.WaitFor("prompt [GTextField] \"要恢复到预置代码吗？\"");
                lesson.App.Do("click MsgBox.Common/MsgBox/okButton");
                string preset = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(lesson.App.Data, "cpp", "1003", "main.cpp")));
                lesson.WaitForOutput("BackfillStudentCode-----IDE-----" + preset, 5);

                // Run, then submit: the judge passes it, and the box's next leaves for the scene's next question.
                RunAndSubmitAPass(lesson);
                string next = lesson.App.WaitFor("txtStem [GTextField] \"Which planet is nearest to the Sun?\"");
                Assert.DoesNotContain("PopupCppNewCodeIDE.CppNewIDE [", next);
                Assert.Contains(lesson.App.Requests, r => r.Contains("{\"eventType\":\"end\",\"sourceId\":1003,\"sourceType\":\"question\"") && r.Contains("\\\"isRight\\\":1"));
                lesson.App.WaitForRequest("{\"eventType\":\"begin\",\"sourceId\":1001,\"sourceType\":\"question\"");
            }
        }

        [Fact]
        public void ACppQuestionOfACourseOpensWithTheCodeItsDraftSaved()
        {
            using (var lesson = new CodingLesson("player"))
            {
                // The home page's course, whose first scene now holds a C++ question with a draft
                // naming the code the learner saved (tests/data/coding-cpp-draft), with the IDE's
                // pages of tests/data/coding-cpp-oj.
                StartWithTheCppIde(lesson, "", "coding-cpp-draft");
                lesson.App.WaitForRequest("GET cdn.example /course/601/morton.json");
                lesson.App.Do("click HomepageView.Universal/root/contentList/n0/recommend/btnStart");
                lesson.App.WaitFor("PopupCppNewCodeIDE.CppNewIDE [", 90);

                // The saved file is read back and put in the editor.
                lesson.App.WaitForRequest("GET sb2-tx.ossfiles.example /u3dProgramMortonWindows/appUploads/draft-5e1f.cpp");
                string saved = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(lesson.App.Data, "u3dProgramMortonWindows", "appUploads", "draft-5e1f.cpp")));
                lesson.WaitForOutput("BackfillStudentCode-----IDE-----" + saved);
            }
        }

        [Fact]
        public void ACppOJQuestionMarkedByTheTeacherIsHandedInOncePassedAndGoesOnToTheNextQuestion()
        {
            using (var lesson = new CodingLesson("player"))
            {
                // The course of tests/data/coding-cpp-course, its C++ OJ question marked by the teacher
                // (correctType MANUAL, tests/data/coding-cpp-homework).
                StartWithTheCppIde(lesson, PassingCode, "coding-cpp-course", "coding-cpp-homework");
                lesson.App.WaitForRequest("GET cdn.example /course/601/morton.json");
                lesson.App.Do("click HomepageView.Universal/root/contentList/n0/recommend/btnStart");
                lesson.App.WaitFor("PopupCppNewCodeIDE.CppNewIDE [", 90);
                lesson.WaitForGone("PopupLoading.Common");

                // Run, then submit: once passed, the box's next hands it in, the capture and the code
                // uploaded and named by the learning event as homework.
                RunAndSubmitAPass(lesson);
                lesson.App.Do("click PopupCppNewIDEMsgBox.CppNewIDE/PopupCppNewIDEMsgBox/ojCommit/BottomBtnGroup/nextLevel");
                string handedIn = lesson.App.WaitForRequest(".jpg\\\",");
                Assert.Contains("\\\"isHomework\\\":1", handedIn);
                string[] uploads = lesson.App.Requests.Where(r => r.StartsWith("PUT ") && r.Contains(" //")).Select(r => r.Split(" //")[1].Split('?')[0]).ToArray();
                Assert.Equal(new[] { ".jpg", ".cpp" }, uploads.Select(Path.GetExtension));
                Assert.All(uploads, upload => Assert.Contains("//" + upload, handedIn));

                // The success box counts down and goes on to the scene's next question.
                lesson.App.WaitForRequest("{\"eventType\":\"begin\",\"sourceId\":1001,\"sourceType\":\"question\"");
                string next = lesson.App.WaitFor("txtStem [GTextField] \"Which planet is nearest to the Sun?\"");
                Assert.DoesNotContain("PopupCppNewCodeIDE.CppNewIDE [", next);
            }
        }

        [Fact]
        public void AHardwarePythonQuestionOpensThePythonIdeWithItsIdePackage()
        {
            using (var lesson = new CodingLesson("coding-python-hardware"))
            {
                lesson.Serve("ide", "python/release/win7/1.8/project.zip");
                lesson.Preview(9003);

                // The IDE fetches its offline package and unpacks it into the persistent folder.
                lesson.App.WaitFor("PopupPythonIDE.PythonIDE [");
                lesson.App.WaitForRequest("GET res.example /python/release/win7/1.8/project.zip");
                string unpacked = Path.Combine(lesson.App.RunData, "persistent", "python", "python_ide", "project.json");
                DateTime end = DateTime.UtcNow.AddSeconds(20);
                while (!File.Exists(unpacked) && DateTime.UtcNow < end)
                {
                    Thread.Sleep(200);
                }
                Assert.True(File.Exists(unpacked));

                // With no editor page to answer, setting the font size waits for nothing: the loading screen goes.
                lesson.WaitForGone("PopupLoading.Common", 30);
            }
        }

        [Fact]
        public void AHardwarePythonQuestionWhoseIdePackageIsNotThereTakesItsLoadingScreenDown()
        {
            using (var lesson = new CodingLesson("coding-python-hardware"))
            {
                lesson.Preview(9003);

                // No package, no project: the IDE stops loading and its loading screen goes.
                lesson.App.WaitFor("PopupPythonIDE.PythonIDE [");
                lesson.App.WaitForRequest("GET res.example /python/release/win7/1.8/project.zip");
                lesson.WaitForGone("PopupLoading.Common", 30);
            }
        }

        [Fact]
        public void AClassicCppQuestionOpensTheCppCodeIde()
        {
            using (var lesson = new CodingLesson("coding-cpp-classic"))
            {
                lesson.Answers("ide.html", "{\"pageStatus\":\"loaded\"}");
                lesson.Preview(9005);

                string ide = lesson.App.WaitFor("courseName [GTextField] \"Lesson\"");
                Assert.Contains("PopupCppCodeIDE.PythonIDE [", ide);
                Assert.Contains("InputSample [GComboBox] \"一键输入样例\"", ide);

                // A run sends the user's code to the judge once the IDE page is up.
                lesson.WaitForOutput("[CodeTimer]--[End] Cpp old InitProjectData");
                Thread.Sleep(5000);
                lesson.Answers("ide.html", "{\"GetEditorValue\":\"int main(){return 0;}\"}");
                lesson.App.Do("click PopupCppCodeIDE.PythonIDE/PopupCppCodeIDE/btn_run");
                string run = lesson.App.WaitForRequest("POST api.eduapp.example /online-judge-service/self/oj/v1/codeAndConfig");
                Assert.Contains("\"code\":\"int main(){return 0;}\"", run);

                // Done: the question's finish shows the gold popup (no coins in a preview), which closes itself.
                lesson.App.Do("click PopupCppCodeIDE.PythonIDE/PopupCppCodeIDE/titleBar/btn_homework");
                string gold = lesson.App.WaitFor("  PopupGoldReward.QuestionGold [");
                Assert.Contains("questionGold [GComponent]", gold);
                lesson.WaitForOutput("[AppTrack]-PopupGoldRewardMediator:OnRemove");
            }
        }

        [Fact]
        public void AClassicCppRunEndsOnTheJudgesAnswerSoASecondRunIsSentToo()
        {
            using (var lesson = new CodingLesson("coding-cpp-classic"))
            {
                lesson.Answers("ide.html", "{\"pageStatus\":\"loaded\"}");
                lesson.Preview(9005);
                lesson.App.WaitFor("courseName [GTextField] \"Lesson\"");
                lesson.WaitForOutput("[CodeTimer]--[End] Cpp old InitProjectData");
                Thread.Sleep(5000);
                lesson.Answers("ide.html", "{\"GetEditorValue\":\"int main(){return 0;}\"}");

                const string run = "POST api.eduapp.example /online-judge-service/self/oj/v1/codeAndConfig";
                lesson.App.Do("click PopupCppCodeIDE.PythonIDE/PopupCppCodeIDE/btn_run");
                lesson.App.WaitForRequest(run);

                // The judge has answered, so the run is over: the next click runs the code again.
                Thread.Sleep(4000);
                lesson.App.Do("click PopupCppCodeIDE.PythonIDE/PopupCppCodeIDE/btn_run");
                DateTime end = DateTime.UtcNow.AddSeconds(30);
                while (lesson.App.Requests.Count(r => r.Contains(run)) < 2 && DateTime.UtcNow < end)
                {
                    Thread.Sleep(200);
                }
                Assert.Equal(2, lesson.App.Requests.Count(r => r.Contains(run)));
            }
        }

        [Fact]
        public void AClassicCppSaveUploadsTheEditorsCode()
        {
            using (var lesson = new CodingLesson("coding-cpp-classic"))
            {
                lesson.Answers("ide.html", "{\"pageStatus\":\"loaded\"}");
                lesson.Preview(9005);
                lesson.WaitForOutput("[CodeTimer]--[End] Cpp old InitProjectData");
                Thread.Sleep(5000);
                lesson.Answers("ide.html", "{\"GetEditorValue\":\"int main(){return 0;}\"}");

                // The save uploads the code as a new .cpp file (the cloud storage's PUT).
                lesson.App.Do("click PopupCppCodeIDE.PythonIDE/PopupCppCodeIDE/titleBar/btn_save");
                string put = lesson.App.WaitForRequest("PUT ");
                Assert.Contains(".cpp?", put);
                Assert.EndsWith("int main(){return 0;}", put);
            }
        }

        [Fact]
        public void AFindTheErrorAnswerIsJudgedWrongOffTheErrorAndRightOnIt()
        {
            using (var lesson = new CodingLesson("coding-finderror"))
            {
                lesson.Preview(9003);
                const string popup = "PopupFindError.FindError/PopupFindError/canvas/content/ContentContainer/scaler/root/";
                string question = lesson.App.WaitFor("PopupFindError.FindError [");
                Assert.Contains("inputText [GTextInput] hidden \"a = 1\\nb = 2\\nprint(a + c)\"", question);
                // The code editor shows it coloured.
                Assert.Contains("txtHighlight [GRichTextField] \"a <font color=#687687>=</font> <font color=#0000FF>1</font>\\n", question);

                // A tap on the line numbers is off the error: the question stays open.
                lesson.App.Do("click " + popup + "FESourceCode/lineBg");
                Thread.Sleep(1000);
                Assert.Contains("[PopupFindError] 没点中错误区域哦", lesson.App.Output);
                Assert.DoesNotContain("[PopupFindError] 找到了", lesson.App.Output);
                Assert.Contains("PopupFindError.FindError [", lesson.App.Tree());

                // A tap on the wrong variable finds the error: the question is done, right after one
                // wrong try, and its screen closes.
                lesson.App.Do("click " + popup + "FESourceCode/code/HotArea");
                string output = lesson.WaitForOutput("[AppTrack]-PopupFindError:OnRemove");
                Assert.Contains("[PopupFindError] 找到了 1 处错误！z1", output);
                Assert.Contains("isRight=1,wrongCount=1", output);
                Assert.True(output.IndexOf("找到了 1 处错误", StringComparison.Ordinal) < output.IndexOf("[AppTrack]-PopupFindError:OnRemove", StringComparison.Ordinal));
            }
        }

        [Fact]
        public void AFindTheErrorQuestionShowingAnswersAtOnceKeepsTheWholeCodeWhenAnErrorIsCorrected()
        {
            using (var lesson = new CodingLesson("coding-finderror-immediate"))
            {
                lesson.Preview(9003);
                const string popup = "PopupFindError.FindError/PopupFindError/canvas/content/ContentContainer/scaler/root/";
                lesson.App.WaitFor("inputText [GTextInput] hidden \"a = 1\\nb = 2\\nprint(a + c)\"");

                // The wrong variable is found and shown corrected at once, the other error still to
                // find; the code is rebuilt around it up to its last character.
                lesson.App.Do("click " + popup + "FESourceCode/code/HotArea");
                lesson.App.WaitFor("inputText [GTextInput] hidden \"a = 1\\nb = 2\\nprint(a + b)\"");
            }
        }

        [Fact]
        public void AFindTheErrorQuestionsStageButtonListsTheLessonsScenes()
        {
            using (var lesson = new CodingLesson("coding-finderror"))
            {
                lesson.Preview(9003);
                lesson.App.WaitFor("PopupFindError.FindError [");

                lesson.App.Do("click PopupFindError.FindError/PopupFindError/topbar/btnChooseStage");
                string menu = lesson.App.WaitFor("PopupScratchJumpScene.Main [");
                Assert.Contains("itemName [GTextField] \"Lesson\"", menu);
            }
        }

        [Fact]
        public void AQuickAnswerCheckpointOpensItsFindTheErrorQuestionAndJudgesIt()
        {
            using (var lesson = new CodingLesson("coding-quickqa"))
            {
                lesson.Preview(9006);
                const string code = "PopupQuickQA.FindError/PopupQuickQA/QuickQAView/canvas/content/ContentContainer/scaler/root/FESourceCode/";

                // A quick-answer checkpoint opens its question in the quick-answer screen, timed.
                string question = lesson.App.WaitFor("PopupQuickQA.FindError [");
                question = lesson.App.WaitFor("inputText [GTextInput] hidden \"a = 1\\nb = 2\\nprint(a + c)\"");
                Assert.Contains("timeText [GTextField]", question);

                // A tap off the error is wrong; one on it is right, after one wrong try; the
                // checkpoint is left and the screen closes.
                lesson.App.Do("click " + code + "lineBg");
                lesson.WaitForOutput("[QuickQAController] 没点中错误区域哦");
                lesson.App.Do("click " + code + "code/HotArea");
                string output = lesson.WaitForOutput("[AppTrack]-PopupQuickQA:OnRemove");
                Assert.Contains("[QuickQAController] 找到了 1 处错误！z1", output);
                Assert.Contains("isRight=1,wrongCount=1", output);
            }
        }

        [Fact]
        public void AProgramReadingAnswerIsJudgedWrongThenRight()
        {
            using (var lesson = new CodingLesson("coding-reading"))
            {
                lesson.Preview(9005);
                const string frame = "PopupProgramReading.Morton/PopupProgramReading/rightContainer/question/frame/";

                // The question shows the program it downloads, highlighted, and its options.
                lesson.App.WaitForRequest("GET cdn.eduapp.example /reading/901/main.cpp");
                string question = lesson.App.WaitFor("txtHighlight [GRichTextField] \"<font color=#0000FF>#include</font>");
                Assert.Contains("inputText [GTextInput] \"#include <iostream>\\nusing namespace std;", question);
                Assert.Contains("title [GTextField] \"[color=#000000]What does it print?[/color]\"", question);
                Assert.Contains("btn_2 [GButton] \"[color=#000000]4[/color]\"", question);

                // Its replay button opens the question's playback video, fetched from the server in
                // the stored quality (SD) with the player's quality list; the video plays to its
                // end (HOTFIX_VIDEO_SECONDS), when the popup shows its own replay button.
                lesson.App.Do("click PopupProgramReading.Morton/PopupProgramReading/leftContainer/topBar/btnReplay");
                string video = lesson.App.WaitFor("PopupVideo.Morton [");
                lesson.App.WaitForRequest("GET cdn.eduapp.example /reading/901/replay-SD.mp4");
                Assert.Contains("urlPC [GTextField] \"https://cdn.eduapp.example/reading/901/replay.mp4\"", video);
                Assert.Contains("qualityList [GComponent]\n              OD [GButton]\n              SD [GButton]\n              HD [GButton]", video);
                Assert.Contains("btnQuality [GButton] \"SD\"", video);
                Assert.Contains("\n        btnReplay [GButton] hidden\n", video);
                lesson.App.WaitFor("\n        btnReplay [GButton]\n");
                lesson.App.Do("click PopupVideo.Morton/PopupVideo/video/closeButton");

                // The wrong option is judged wrong; the question stays open.
                lesson.App.Do("click " + frame + "content/content/btn_2");
                lesson.App.Do("click " + frame + "btnCommit");
                lesson.WaitForOutput("\"question_id\":901,\"question_type\":\"READCODE\",\"content\":\"[{\\\"uuid\\\":\\\"o2\\\"");
                Thread.Sleep(3000);
                Assert.Contains("\"isCorrect\":false,\"quiztype\":\"choice\"", lesson.App.Output);
                Assert.DoesNotContain("[AppTrack]-PopupProgramReading:OnRemove", lesson.App.Output);

                // The right one is judged right after that one wrong try; the question is done and
                // its screen closes.
                lesson.App.Do("click " + frame + "content/content/btn_1");
                lesson.App.Do("click " + frame + "btnCommit");
                string output = lesson.WaitForOutput("[AppTrack]-PopupProgramReading:OnRemove");
                Assert.Contains("\"isCorrect\":true,\"quiztype\":\"choice\"", output);
                Assert.Contains("isRight=1,wrongCount=1", lesson.WaitForOutput("[AppTrack]-Examination:Exit CalculusKey cp1"));
            }
        }

        [Fact]
        public void AScratchQuestionOpensItsProjectInTheBlockIdeAndCompletes()
        {
            using (var lesson = new CodingLesson("coding-scratch"))
            {
                lesson.Preview(9004);

                // The block IDE's scene opens the question's project; the IDE's window follows.
                string ide = lesson.App.WaitFor("PopupScratch2DMorton.Morton [");
                lesson.App.WaitForRequest("GET cdn.eduapp.example /scratch/801/project.sb3");
                Assert.Contains("btnTask [GButton] \"Make the cat walk\"", ide);
                lesson.WaitForGone("PopupLoading.Common");

                // Done: the question finishes, its window closes and the checkpoint is left.
                lesson.App.Do("click PopupScratch2DMorton.Morton/PopupScratch2DMorton/btnComplete");
                string output = lesson.WaitForOutput("[AppTrack]-Examination:Exit CalculusKey cp1");
                int finished = output.IndexOf("[AppTrack]-GamePlayTemplate:OnQuestionFinish scratch2DDravilix", StringComparison.Ordinal);
                Assert.True(finished > 0);
                Assert.True(output.IndexOf("[AppTrack]-PopupScratch2DMorton:OnRemove", finished, StringComparison.Ordinal) > 0);
            }
        }

        [Fact]
        public void AScratchQuestionWhoseProjectIsNotThereQuitsTheIdeFromTheError()
        {
            using (var lesson = new CodingLesson("coding-scratch"))
            {
                File.Delete(Path.Combine(lesson.App.Data, "scratch", "801", "project.sb3"));
                lesson.Preview(9004);

                // The IDE reports the error instead of opening an empty project: the course stage
                // quits the IDE and the course for the main scene; the IDE's window never opens.
                lesson.App.WaitForRequest("GET cdn.eduapp.example /scratch/801/project.sb3");
                string output = lesson.WaitForOutput("[AppTrack]-CourseProxy:Shutdown finish=False");
                Assert.Contains("SceneManager.LoadScene: LoadingScene (Single)\n[Log] SceneManager.LoadScene: main (Single)", output.Replace("\r", ""));
                Assert.DoesNotContain("PopupScratch2DMorton", output);
            }
        }

        [Fact]
        public void AScratchQuestionsSaveUploadsItsProjectAndReportsTheOutcome()
        {
            using (var lesson = new CodingLesson("coding-scratch"))
            {
                lesson.Preview(9004);
                lesson.App.WaitFor("PopupScratch2DMorton.Morton [");
                lesson.WaitForGone("PopupLoading.Common");

                // Save: with the upload token the project goes to the bucket's root folder under a
                // fresh name; the bucket keeps it, so the save reports its success (the second
                // bucket is never tried) and the notice closes.
                lesson.App.Do("click PopupScratch2DMorton.Morton/PopupScratch2DMorton/btnSave");
                lesson.App.WaitForRequest("GET api.eduapp.example /api/oss?userId=0&bucketName=sb2-assets");
                Assert.Contains(".sb3 <264 bytes>", lesson.App.WaitForRequest("PUT sb2-assets.oss-accelerate.aliyuncs.com //"));
                string output = lesson.WaitForOutput("[AppTrack]-PopupUploadResultMediator:OnRemove");
                int shown = output.IndexOf("[AppTrack]-PopupUploadMediator:OnRegister", StringComparison.Ordinal);
                int result = output.IndexOf("[AppTrack]-PopupUploadResultMediator:OnRegister", StringComparison.Ordinal);
                Assert.True(shown > 0 && result > shown);
                Assert.True(output.IndexOf("[AppTrack]-PopupUploadMediator:OnRemove", result, StringComparison.Ordinal) > 0);
                Assert.DoesNotContain("[Exception]", output.Substring(shown));
                Assert.DoesNotContain(lesson.App.Requests, r => r.StartsWith("PUT sb2-your_app_id"));
                Assert.Single(Directory.GetFiles(lesson.App.Data, "*.sb3"));
            }
        }

        [Fact]
        public void AnSb3PreviewOpensItsProjectInTheBlockIde()
        {
            using (var app = new AppRun("coding-scratch"))
            {
                app.Start("{\"type\":\"PreviewSB3\",\"url\":\"https://cdn.eduapp.example/scratch/801/project.sb3\",\"mode\":1}");

                app.WaitForRequest("GET cdn.eduapp.example /scratch/801/project.sb3");
                DateTime end = DateTime.UtcNow.AddSeconds(20);
                while (!app.Output.Contains("[AppTrack]-PopupLoadingMediator:OnRemove") && DateTime.UtcNow < end)
                {
                    Thread.Sleep(200);
                }
                // The IDE's loading screen shows while the project loads and goes once it is open.
                string output = app.Output;
                int scene = output.IndexOf("SceneManager.LoadScene: LoadingScene", StringComparison.Ordinal);
                Assert.True(scene > 0);
                Assert.True(output.IndexOf("[AppTrack]-PopupLoadingMediator:OnRegister", scene, StringComparison.Ordinal) > 0);
                Assert.Contains("[AppTrack]-PopupLoadingMediator:OnRemove", output);
            }
        }

        /// <summary>The learner's code that the judge of tests/data/coding-cpp-course passes (as the editor page gives it).</summary>
        private const string PassingCode = "#include <iostream>\\nint main() { int a, b; std::cin >> a >> b; std::cout << a + b; }\\n";

        /// <summary>
        /// Lays the judge's answers and the IDE's pages (tests/data/coding-cpp-oj), then the data of
        /// <paramref name="jobs"/>, over the lesson's; the editor page holds <paramref name="code"/>.
        /// Starts the app and signs in.
        /// </summary>
        private static void StartWithTheCppIde(CodingLesson lesson, string code, params string[] jobs)
        {
            AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "coding-cpp-oj"), lesson.App.Data);
            foreach (string job in jobs)
            {
                AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", job), lesson.App.Data);
            }
            AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "coding-cpp-oj", "persistent"), Path.Combine(lesson.App.RunData, "persistent"));
            lesson.Answers("ide.html", "{\"pageStatus\":\"loaded\",\"GetEditableData\":\"\",\"BackfillStudentCode\":\"\",\"GetEditorValue\":\"" + code + "\"}");
            lesson.Answers("TaskTargetWeb/index.html", "{\"window.PageStatus\":\"loaded\"}");
            lesson.App.Start();
            lesson.App.SignIn();
        }

        /// <summary>Runs the OJ question's code, then submits it; the judge's box shows it passed.</summary>
        private static void RunAndSubmitAPass(CodingLesson lesson)
        {
            lesson.App.Do("click PopupCppNewCodeIDE.CppNewIDE/PopupCppNewCodeIDE/Code-Area/CodeTerminal/ojRunCode");
            // The run judges the reference answer, then the learner's code; the submit waits for both.
            const string ran = "OJ-RunAnswer-";
            int first = lesson.App.WaitForOutput(ran).IndexOf(ran, StringComparison.Ordinal);
            lesson.App.WaitForOutput(ran, 30, first + ran.Length);
            lesson.App.Do("click PopupCppNewCodeIDE.CppNewIDE/PopupCppNewCodeIDE/Code-Area/CodeTitleBar/CommitBtn");
            lesson.App.WaitFor("passState [GTextField] \"通过\"");
        }
    }
}
